/*
 * Holds a fixed record of how a connection performs: a service name, a host name and a
 * ConnectionQuality value. ToString turns these into a log sentence. The constructor checks both
 * names for null, and nothing changes the fields afterwards. So the properties never return null
 * and the shared static instance can be reused freely.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace QUAREVIA.Trader.DataAccess.SessionManager.ConnectionState
{
	/// <summary>
	/// Encapsulates the quality with which a connection is currently performing.
	/// </summary>
	public sealed class ConnectionQualityInfo
	{
		#region Static members

		/// <summary>
		/// Not exactly up or down. It can or cannot prevent functionality - depends on the case.
		/// </summary>
		public static readonly ConnectionQualityInfo ApplicationLevelCommunicationError = new ConnectionQualityInfo(
			"ApplicationLevelCommunicationError", 
			String.Empty, 
			ConnectionQuality.Unavailable);

		#endregion

		#region Construction

		/// <param name="serviceName">Can be a gateway, streaming service, etc.</param>
		public ConnectionQualityInfo(string serviceName, string hostName, ConnectionQuality quality)
		{
			// A null name throws ArgumentNullException with the argument's name. An empty string
			// is accepted, and the static ApplicationLevelCommunicationError instance depends on
			// that for its empty host name.
			verifyArgumentNotNull(serviceName, "serviceName");
			verifyArgumentNotNull(hostName, "hostName");

			_serviceName = serviceName;
			_hostName = hostName;
			_quality = quality;
		}
		#endregion

		#region Properties

		public string ServiceName
		{
			get { return _serviceName; }
		}

		public string HostName
		{
			get { return _hostName; }
		}

		public ConnectionQuality Quality
		{
			get { return _quality; }
		}
		#endregion

		#region Methods

		[SuppressMessage("Microsoft.Globalization", "CA1304:SpecifyCultureInfo", 
			MessageId = "System.String.ToLower"), 
		SuppressMessage("Microsoft.Globalization", "CA1305:SpecifyIFormatProvider", 
			MessageId = "System.Int64.ToString")]
		public override string ToString()
		{
			// Invariant culture and the lower-cased quality make the text the same on every
			// machine. For example, service "Gateway" on host "h1" with Unavailable gives:
			// Connection to 'Gateway' at 'h1' is 'unavailable'.
			return String.Format(System.Globalization.CultureInfo.InvariantCulture,
									"Connection to '{0}' at '{1}' is '{2}'.",
									_serviceName,
									_hostName,
									_quality.ToString().ToLower(System.Globalization.CultureInfo.InvariantCulture));
		}
		#endregion

		#region Misc

		private static void verifyArgumentNotNull(object value, string argumentName)
		{
			if (value == null)
			{
				throw new ArgumentNullException(argumentName,
					String.Format(System.Globalization.CultureInfo.InvariantCulture,
							      "'{0}' must be specified",
							      argumentName));
			}
		}
		#endregion

		#region Member fields

		readonly string _serviceName;
		readonly string _hostName;
		readonly ConnectionQuality _quality;

		#endregion
	}
}
