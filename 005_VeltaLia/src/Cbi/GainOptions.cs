#region Using declarations
using System;
using VeltaLia.Data;
#endregion

namespace VeltaLia.Cbi
{
	/// <summary>
	/// Used as an interworking wrapper to handle Gain options
	/// </summary>
	public class GainOptions : ConnectOptions
	{
		public GainOptions()
		{
			// Defaults to live mode with no data connection.
			DataConnection		= false;
			this.Mode			= Mode.Live;
			this.Provider		= Provider.Gain;
		}
	
		/// <summary>
		/// Broker specific GAIN (Total Systems Tech (TST)) brand code required to trade their liquidity
		/// </summary>
		public string BrandCode
		{
			get { return brandCode; }
			set { brandCode = value; }
		}
		private string brandCode		= string.Empty;

		/// <summary>
		/// Account specific forex lot value to be used
		/// </summary>
		public int LotSize
		{
			get { return lotSize; }
			// Values below 1 are clamped: assigning 0 or -5 stores 1, while 50000 is stored as
			// given. The default is 100000.
			set { lotSize = Math.Max(1, value); }
		}
		private int lotSize = 100000;
		
		/// <summary>
		/// Used to toggle the use of multiple server connections for orders
		/// </summary>
		public bool UseMultipleConnections
		{
			get { return useMultipleConnections; }
			set { useMultipleConnections = value; }
		}
		private bool useMultipleConnections = false;

		public bool UseHistoricalDataServers
		{
			get { return useHistoricalDataServers; }
			set { useHistoricalDataServers = value; }
		}
		private bool useHistoricalDataServers = true;
	} // class GainOptions
} // namespace VeltaLia.Cbi
