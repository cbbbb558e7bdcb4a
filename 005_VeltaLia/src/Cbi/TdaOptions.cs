namespace VeltaLia.Cbi
{
    /// <summary>
    /// A connection options class used to provide connection settings to TD Ameritrade
    /// connections.
    /// </summary>
    public class TdaOptions : ConnectOptions
    {
        /// <summary>
        /// Gets or sets the server used for login.
        /// </summary>
        public string LoginSite { get { return loginSite; } set { loginSite = value; } }

        /// <summary>
        /// Gets or sets the log level.
        /// </summary>
        public int LogLevel { get { return logLevel; } set { logLevel = value; } }
		
        /// <summary>
        /// Gets or sets the HTTP port that is used if the API connects through a proxy server.
        /// </summary>
        public int ProxyHttpPort { get { return proxyHttpPort; } set { proxyHttpPort = value; } }

        /// <summary>
        /// Gets or sets the IP address of the proxy server used for HTTP-based communications
        /// </summary>
        public string ProxyHttpUrl { get { return proxyHttpUrl; } set { proxyHttpUrl = value; } }

        /// <summary>
        /// Gets or sets the HTTPS port that is used if the API connects through a proxy server.
        /// </summary>
        public int ProxyHttpsPort { get { return proxyHttpsPort; } set { proxyHttpsPort = value; } }

        /// <summary>
        /// Gets or sets the IP address of the proxy server used for HTTPs-based communications
        /// </summary>
        public string ProxyHttpsUrl { get { return proxyHttpsUrl; } set { proxyHttpsUrl = value; } }

        /// <summary>
        /// Gets or sets the password used when authenticating to a server that is using User 
        /// Authentication.
        /// </summary>
        public string ProxyPassword { get { return proxyPassword; } set { proxyPassword = value; } }

        /// <summary>
        /// Gets or sets the username used when authenticating to a server that is using User Authentication.
        /// </summary>
        public string ProxyUser { get { return proxyUser; } set { proxyUser = value; } }

        /// <summary>
        /// Gets or sets a boolean that indicates if the connection should be made via a SOCKS proxy.
        /// </summary>
        public bool ProxyUseSocks { get { return proxyUseSocks; } set { proxyUseSocks = value; } }

		/// <summary>
		/// Gets or sets a value indicating whether to use the historical data servers.
		/// </summary>
		public bool UseHistoricalDataServers { get { return useHistoricalDataServers; } set { useHistoricalDataServers = value; } }
	
		/// <summary>
		/// Gets or sets a value indicating whether to use a proxy.
		/// </summary>
		public bool UseProxy { get { return useProxy; } set { useProxy = value; } }



		#region Private Properties

        /// <summary>
        /// Proxy ports start at 0 and proxy strings start empty. UseProxy and ProxyUseSocks start
        /// off.
        /// </summary>
        private int logLevel = 1;
        /// <summary>
        /// This is the default host for login, and it can be replaced through LoginSite.
        /// </summary>
        private string loginSite = "apis.tdameritrade.com";
        private int proxyHttpPort;
        private string proxyHttpUrl = string.Empty;
        private int proxyHttpsPort;
        private string proxyHttpsUrl = string.Empty;
        private string proxyPassword = string.Empty;
        private string proxyUser = string.Empty;
        private bool proxyUseSocks;
		private bool useProxy;
		/// <summary>
		/// The historical data servers are on by default and need an explicit false to be turned
		/// off.
		/// </summary>
		private bool useHistoricalDataServers = true;

		#endregion

        /// <summary>
        /// This runs after the ConnectOptions constructor, so Mode and Provider replace its
        /// presets.
        /// </summary>
        public TdaOptions()
        {
            Mode = Mode.Live;
            Provider = Provider.Tda;
        }
    }
}
