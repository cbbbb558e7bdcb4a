#region Using declarations
using System;
using VeltaLia.Data;
#endregion

namespace VeltaLia.Cbi
{
	/// <summary>
	/// Used as an interworking wrapper to handle MBT options
	/// </summary>
	public class MbtOptions : ConnectOptions
	{
		public MbtOptions()
		{
			this.Mode		= Mode.Live;
			this.Provider	= Provider.MBTrading;
		}
		
		/// <summary>
		/// Account specific forex lot value to be used
		/// </summary>
		public int LotSize
		{
			get { return lotSize; }
			// Values below 1 are clamped: assigning 0 stores 1. The default is 10000, a tenth of
			// GainOptions' default.
			set { lotSize = Math.Max(1, value); }
		}
		private int lotSize = 10000;
		
		/// <summary>
		/// Show MBT navigator option
		/// </summary>
		public bool ShowMbtNavigator
		{
			get { return showMbtNavigator; }
			set { showMbtNavigator = value; }
		}
		private bool showMbtNavigator = false;

		public bool UseHistoricalDataServers
		{
			get { return useHistoricalDataServers; }
			set { useHistoricalDataServers = value; }
		}
		/// <summary>
		/// Historical data servers are on by default, and snapshot data and the navigator are off.
		/// </summary>
		private bool useHistoricalDataServers = true;

		public bool UseSnapShotData
		{
			get { return useSnapShotData; }
			set { useSnapShotData = value; }
		}
		private bool useSnapShotData = false;
	} // class MbtOptions
} // namespace VeltaLia.Cbi
