namespace VeltaLia.Cbi
{
	/// <summary>
	/// A connection options class used to provide connection settings to TELTABEX
	/// connections.
	/// </summary>
	public class TeltabexOptions : ConnectOptions
	{
		/// <summary>
		/// Gets or sets the Account used to login with.
		/// </summary>
		public string Account
		{
			get { return account; }
			// The value goes to account first and then to User, so the two match after any write
			// through Account. Writing User directly leaves account, and so this getter,
			// unchanged.
			set { User = account = value; }
		}

		/// <summary>
		/// Gets or sets the block id used for login.
		/// </summary>
		public string BlockId { get { return blockId; } set { blockId = value; } }

		/// <summary>
		/// Gets or sets the Minute Port's IP.
		/// </summary>
		public string MinuteIPAddress { get { return minuteIPAddress; } set { minuteIPAddress = value; } }

		/// <summary>
		/// Gets or sets the Minute Port.
		/// </summary>
		public int MinutePort { get { return minutePort; } set { minutePort = value; } }
		
		/// <summary>
		/// Gets or sets the Tick Port's IP.
		/// </summary>
		public string TickIPAddress { get { return tickIPAddress; } set { tickIPAddress = value; } }

		/// <summary>
		/// Gets or sets the Tick Port.
		/// </summary>
		public int TickPort { get { return tickPort; } set { tickPort = value; } }

		/// <summary>
		/// Gets or sets the Trade Server IP.
		/// </summary>
		public string TradeIPAddress { get { return tradeIPAddress; } set { tradeIPAddress = value; } }

		/// <summary>
		/// Gets or sets the Trade Server Port.
		/// </summary>
		public int TradePort { get { return tradePort; } set { tradePort = value; } }
			
		#region Private Properties

		/// <summary>
		/// Account, block id and the trade address start empty rather than null, so their getters
		/// return a string before any login data is set.
		/// </summary>
		private string account = string.Empty;
		private string blockId = string.Empty;
		private string minuteIPAddress = "38.115.151.243";
		/// <summary>
		/// The minute and tick feeds share a port number on different hosts. Trade and quotes
		/// likewise share one.
		/// </summary>
		private int minutePort = 9002;
		private string tickIPAddress = "38.115.151.248";
		private int tickPort = 9002;
		private string tradeIPAddress = string.Empty;
		private int tradePort = 2000;
		private string quotesIPAddress = "38.115.151.220";
		private int quotesPort = 2000;


		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="TeltabexOptions" /> class.
		/// </summary>
		public TeltabexOptions()
		{
			// This runs after the ConnectOptions constructor, so Mode and Provider replace its
			// presets.
			Mode = Mode.Live;
			Provider = Provider.Provider1;
		}

        /// <summary>
        /// Gets or sets a value indicating whether to reroute to HD servers.
        /// </summary>
        public bool UseHistoricalDataServers { get { return useHistoricalDataServers; } set { useHistoricalDataServers = value; } }

        /// <summary>
        /// Gets or sets the Quotes IP.
        /// </summary>
        public string QuotesIPAddress { get { return quotesIPAddress; } set { quotesIPAddress = value; } }

        /// <summary>
        /// Gets or sets the Quotes Port.
        /// </summary>
        public int QuotesPort { get { return quotesPort; } set { quotesPort = value; } }
			
		/// <summary>
		/// Gets or sets a value indicating whether there are multiple currency accounts.
		/// </summary>
		public bool TradeCurrencies { get { return tradeCurrencies; } set { tradeCurrencies = value; } }

		/// <summary>
		/// Both switches start on. Unlike most flags in these classes, they need an explicit false
		/// to be turned off.
		/// </summary>
		private bool tradeCurrencies = true;
		private bool useHistoricalDataServers = true; 
	}
}
