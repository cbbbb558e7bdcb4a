using System;
using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.DataAccess.SessionManager.ConnectionState
{
	/// <summary>
	/// Servers quality status
	/// </summary>
	public enum ConnectionQuality
	{
		/// <summary>
		/// There is no any connection
		/// </summary>
		None = 0,
		/// <summary>
		/// Connection is normal
		/// </summary>
		Normal,
		/// <summary>
		/// Connection timeout is elapsed or data can not be sent in
		/// </summary>
		Slow,
		/// <summary>
		/// Unavailable connection, service can not be used
		/// </summary>
		Unavailable
	}

	/// <summary>
	/// Monitors service quality
	/// </summary>
	[ComponentName("ConnectionStatusMonitor")]
	public interface IConnectionStatusMonitor
	{
		/// <summary>
		/// Occurs when quality is changed.
		/// </summary>
		event EventHandler<ConnectionStatusEventArgs> ConnectionStatusChanged;

		/// <summary>
		/// Property returns list of available service connections
		/// </summary>
		ConnectionQualityInfo[] ConnectionsQualityInfo { get; }
		
		/// <summary>
		/// Property allow to know are the network connection with a quote server okay
		/// </summary>
		bool HasApplicationLevelCommunicationErrors { get; set; }

		/// <summary>
		/// A worse quality, from ConnectionsQualityInfo
		/// </summary>
		ConnectionQuality WorstQuality { get;}

		/// <summary>
		/// Reports status about service from any of that services.
		/// </summary>
		/// <param name="serviceName">Name of that service which status will be reported.</param>
		/// <param name="hostName">Host which status will be reported.</param>
		/// <param name="quality">Quality that will be reported.</param>
		void ReportStatus(string serviceName, string hostName, ConnectionQuality quality);

		/// <summary>
		/// By server name, returns the quality information
		/// </summary>
		ConnectionQualityInfo GetConnectionQualityForService(string serviceName);
	}
}
