namespace VeltaLia.Cbi
{
	/// <summary>
	/// A connection options class used to provide connection settings to Photon
	/// connections.
	/// </summary>
	public class PhotonOptions : ConnectOptions
	{
		/// <summary>
		/// Gets or sets the account name.
		/// </summary>
		public string AccountName { get { return accountName; } set { accountName = value; } }

		/// <summary>
		/// Gets or sets the ip address to connect to.
		/// </summary>
		public string CbotIpAddress { get { return cbotIpAddress; } set { cbotIpAddress = value; } }

        /// <summary>
        /// Gets or sets the CBOT port to connect to.
        /// </summary>
        public int CbotPort { get { return cbotPort; } set { cbotPort = value; } }

        /// <summary>
        /// Gets or sets the CBOT password.
        /// </summary>
        public string CbotPassword { get { return cbotPassword; } set { cbotPassword = value; } }

        /// <summary>
        /// Gets or sets the CBOT route.
        /// </summary>
        public string CbotRoute { get { return cbotRoute; } set { cbotRoute = value; } }

		/// <summary>
		/// Gets or sets the CBOT subnode.
		/// </summary>
        public int CbotSubnode { get { return cbotSubnode; } set { cbotSubnode = value; } }
        
        /// <summary>
		/// Gets or sets the CBOT user.
		/// </summary>
        public string CbotUser { get { return cbotUser; } set { cbotUser = value; } }
        
        /// <summary>
		/// Gets or sets the ip address to connect to.
		/// </summary>
		public string CmeIpAddress { get { return cmeIpAddress; } set { cmeIpAddress = value; } }

		/// <summary>
		/// Gets or sets the CME port to connect to.
		/// </summary>
		public int CmePort { get { return cmePort; } set { cmePort = value; } }

		/// <summary>
		/// Gets or sets the CME password.
		/// </summary>
		public string CmePassword { get { return cmePassword; } set { cmePassword = value; } }

		/// <summary>
		/// Gets or sets the CME route.
		/// </summary>
		public string CmeRoute { get { return cmeRoute; } set { cmeRoute = value; } }

		/// <summary>
		/// Gets or sets the CME subnode.
		/// </summary>
		public int CmeSubnode { get { return cmeSubnode; } set { cmeSubnode = value; } }

		/// <summary>
		/// Gets or sets the CME user.
		/// </summary>
		public string CmeUser { get { return cmeUser; } set { cmeUser = value; } }
		
		/// <summary>
		/// Gets or sets the ip address to connect to.
		/// </summary>
		public string EurexIpAddress { get { return eurexIpAddress; } set { eurexIpAddress = value; } }

		/// <summary>
		/// Gets or sets the Eurex port to connect to.
		/// </summary>
		public int EurexPort { get { return eurexPort; } set { eurexPort = value; } }

		/// <summary>
		/// Gets or sets the Eurex password.
		/// </summary>
		public string EurexPassword { get { return eurexPassword; } set { eurexPassword = value; } }

		/// <summary>
		/// Gets or sets the Eurex route.
		/// </summary>
		public string EurexRoute { get { return eurexRoute; } set { eurexRoute = value; } }

		/// <summary>
		/// Gets or sets the Eurex subnode.
		/// </summary>
		public int EurexSubnode { get { return eurexSubnode; } set { eurexSubnode = value; } }

		/// <summary>
		/// Gets or sets the Eurex user.
		/// </summary>
		public string EurexUser { get { return eurexUser; } set { eurexUser = value; } }

		/// <summary>
		/// Gets or sets the ip address to connect to.
		/// </summary>
		public string IpAddress { get { return ipAddress; } set { ipAddress = value; } }
		
		/// <summary>
		/// Gets or sets the ip address to connect to.
		/// </summary>
		public string LiffeIpAddress { get { return liffeIpAddress; } set { liffeIpAddress = value; } }

		/// <summary>
		/// Gets or sets the Liffe port to connect to.
		/// </summary>
		public int LiffePort { get { return liffePort; } set { liffePort = value; } }

		/// <summary>
		/// Gets or sets the Liffe password.
		/// </summary>
		public string LiffePassword { get { return liffePassword; } set { liffePassword = value; } }

		/// <summary>
		/// Gets or sets the Liffe route.
		/// </summary>
		public string LiffeRoute { get { return liffeRoute; } set { liffeRoute = value; } }

		/// <summary>
		/// Gets or sets the Liffe subnode.
		/// </summary>
		public int LiffeSubnode { get { return liffeSubnode; } set { liffeSubnode = value; } }

		/// <summary>
		/// Gets or sets the Liffe user.
		/// </summary>
		public string LiffeUser { get { return liffeUser; } set { liffeUser = value; } }

		/// <summary>
		/// Gets or sets the port to connect to.
		/// </summary>
		public int Port { get { return port; } set { port = value; } }

        /// <summary>
        /// Gets or sets the SLC subnode.
        /// </summary>
        public int SlcSubnode { get { return slcSubnode; } set { slcSubnode = value; } }

		/// <summary>
		/// Gets or sets a value indicating whether to enable Photon tracing.
		/// </summary>
		public bool TracingEnabled { get { return tracingEnabled; } set { tracingEnabled = value; } }
			
		#region Private Properties

		/// <summary>
		/// Only ports and subnodes start with working values. Every address, route, user, password
		/// and the account name starts empty and must be filled in before it carries anything.
		/// </summary>
		private string accountName = string.Empty;
		private string ipAddress = string.Empty;
		/// <summary>
		/// The general port and each exchange port share one default. Changing one does not move
		/// the others.
		/// </summary>
		private int port = 9030;
		/// <summary>
		/// Each subnode has its own default, and nothing here keeps them distinct or in any range.
		/// </summary>
		private int slcSubnode = 7247;
        /// <summary>
        /// Each exchange keeps its own address, port, password, route, subnode and user, so one
        /// exchange can be set up without touching the others.
        /// </summary>
        private string cbotIpAddress = string.Empty;
        private int cbotPort = 9030;
        private string cbotPassword = string.Empty;
        private string cbotRoute = string.Empty;
        private int cbotSubnode = 18217;
        private string cbotUser = string.Empty;
        private string cmeIpAddress = string.Empty;
        private int cmePort = 9030;
		private string cmePassword = string.Empty;
		private string cmeRoute = string.Empty;
		private int cmeSubnode = 18249;
		private string cmeUser = string.Empty;
		private string eurexIpAddress = string.Empty;
		private int eurexPort = 9030;
		private string eurexPassword = string.Empty;
		private string eurexRoute = string.Empty;
		private int eurexSubnode = 18263;
		private string eurexUser = string.Empty;
		private string liffeIpAddress = string.Empty;
		private int liffePort = 9030;
		private string liffePassword = string.Empty;
		private string liffeRoute = string.Empty;
		private int liffeSubnode = 12874;
		private string liffeUser = string.Empty;
		/// <summary>
		/// Tracing is off until set, since bool fields default to false.
		/// </summary>
		private bool tracingEnabled;


		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="PhotonOptions" /> class.
		/// </summary>
		public PhotonOptions()
		{
			// This runs after the ConnectOptions constructor, so Mode and Provider replace
			// whatever it presets.
			Mode = Mode.Live;
			Provider = Provider.Photon;
		}
	}
}
