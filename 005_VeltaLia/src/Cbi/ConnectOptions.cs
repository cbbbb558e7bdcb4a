/*
 * Holds connection settings for two hosted data and order providers as option objects derived from
 * ConnectOptions. The first class keeps primary and secondary server addresses and ports, login
 * point names, a compression flag and an API switch in private fields with built-in defaults. It
 * exposes each of these through a plain get/set property marked XmlIgnore, and its ToString gives
 * a one-line summary for logs. The second class keeps environment and end point strings in
 * auto-properties whose defaults its constructor sets. Both constructors run after the base
 * constructor and mark the options as a live data connection with a fixed provider.
 */
#region Using declarations
using System;
using System.Xml.Serialization;
using VeltaLia.Cbi;
using VeltaLia.Gui.Design;
#endregion

namespace VeltaLia.Cbi
{
    /// <summary>
    /// Rithmic connection options
    /// </summary>    
    public class VisionOptions : ConnectOptions, IHostedOptions
    {
        #region Variables
        /// <summary>
        /// Secondary broker port defaults to 0, unlike the secondary domain and license ports,
        /// which default to the same value as their primaries.
        /// </summary>
        private int		brokerServerPort2		= 0;
        private bool	legacyApi				= false;
        /// <summary>
        /// Secondary logger port also defaults to 0, while the primary logger port has a nonzero
        /// default further down.
        /// </summary>
        private int		loggerServerPort2		= 0;
        #endregion
        
        #region Properties
        /// <summary>
        /// Every server, login point and compression property in this class carries XmlIgnore, so
        /// XmlSerializer skips them. A deserialized instance gets these values from the field
        /// initializers, while the connection property below has no XmlIgnore and is written and
        /// read.
        /// </summary>
        [XmlIgnore]
        public string AdmPoint
        {
            get { return this.admPoint; }
            set { this.admPoint = value; }
        }
        
        [XmlIgnore]
        public string BrokerServerAddress
        {
            get { return this.brokerServerAddress; }
            set { this.brokerServerAddress = value; }
        }
        
        /// <summary>
        /// Secondary broker address defaults to an empty string; it is the only secondary address
        /// without a default host.
        /// </summary>
        [XmlIgnore]
        public string BrokerServerAddress2
        {
            get { return this.brokerServerAddress2; }
            set { this.brokerServerAddress2 = value; }
        }
                
        /// <summary>
        /// Ports are plain ints with no range check, so any value, including 0 or a negative
        /// number, is stored as given.
        /// </summary>
        [XmlIgnore]
        public int BrokerServerPort
        {
            get { return this.brokerServerPort; }
            set { this.brokerServerPort = value; }
        }
        
        [XmlIgnore]
        public int BrokerServerPort2
        {
            get { return this.brokerServerPort2; }
            set { this.brokerServerPort2 = value; }
        }
        
        [XmlIgnore]
        public bool Compressed
		{
			get { return this.compressed; }
			set { this.compressed = value; }
		}
        
        [XmlIgnore]
        public string DomainName
        {
            get { return this.domainName; }
            set { this.domainName = value; }
        }
        
        [XmlIgnore]
        public string DomainServerAddress
        {
            get { return this.domainServerAddress; }
            set { this.domainServerAddress = value; }
        }
        
        [XmlIgnore]
        public string DomainServerAddress2
        {
            get { return this.domainServerAddress2; }
            set { this.domainServerAddress2 = value; }
        }
        
        [XmlIgnore]
        public int DomainServerPort
        {
            get { return this.domainServerPort; }
            set { this.domainServerPort = value; }
        }
        
        [XmlIgnore]
        public int DomainServerPort2
        {
            get { return this.domainServerPort2; }
            set { this.domainServerPort2 = value; }
        }
        
        [XmlIgnore]
        public string IHPoint
        {
            get { return this.ihPoint; }
            set { this.ihPoint = value; }
        }
        
		[XmlIgnore]
        public bool LegacyApi
        {
            get { return this.legacyApi; }
            set { this.legacyApi = value; }
        }
        
        [XmlIgnore]
        public string LicenseServerAddress
        {
            get { return this.licenseServerAddress; }
            set { this.licenseServerAddress = value; }
        }
        
        [XmlIgnore]
        public string LicenseServerAddress2
        {
            get { return this.licenseServerAddress2; }
            set { this.licenseServerAddress2 = value; }
        }
        
        [XmlIgnore]
        public int LicenseServerPort
        {
            get { return this.licenseServerPort; }
            set { this.licenseServerPort = value; }
        }
        
        [XmlIgnore]
        public int LicenseServerPort2
        {
            get { return this.licenseServerPort2; }
            set { this.licenseServerPort2 = value; }
        }
        
        [XmlIgnore]
        public string LoggerServerAddress
        {
            get { return this.loggerServerAddress; }
            set { this.loggerServerAddress = value; }
        }
        
        [XmlIgnore]
        public string LoggerServerAddress2
        {
            get { return this.loggerServerAddress2; }
            set { this.loggerServerAddress2 = value; }
        }
        
        [XmlIgnore]
        public int LoggerServerPort
        {
            get { return this.loggerServerPort; }
            set { this.loggerServerPort = value; }
        }
        
        [XmlIgnore]
        public int LoggerServerPort2
        {
            get { return this.loggerServerPort2; }
            set { this.loggerServerPort2 = value; }
        }
        
        [XmlIgnore]
        public string MDPoint
        {
            get { return this.mdPoint; }
            set { this.mdPoint = value; }
        }
        
        /// <summary>
        /// Gets or sets the Rithmic connection that data/orders will connect through
        /// </summary>
        public RithmicConnection RithmicConnection { get; set; }
        
		/// <summary>
        /// Overrides the default ToString() behavior to print a human readable object string
        /// </summary>
        public override string ToString()
        {
            // Builds a single-line summary of user, connection, compression, domain name, the four
            // login points and the primary addresses. Secondary addresses and all ports are left
            // out. Login points are read from the fields directly, while addresses go through
            // properties that return the same fields.
            return "User='" + User + "' RithmicConnection=" + RithmicConnection
                + " Compressed=" + Compressed
                + " DomainName='" + DomainName + "' AdmPoint='" + admPoint + "' IhPoint='" + ihPoint + "' MdPoint='" + mdPoint + "' TsPoint='"+tsPoint+"'"
                + " BrokerAddress='" + BrokerServerAddress + "' DomainAddress='" + DomainServerAddress
                + "' LicenseAddress='" + LicenseServerAddress + "' LoggerAddress='" + LoggerServerAddress + "' LegacyApi=" + LegacyApi;
        }
        
        /// <summary>
        /// Same plain accessor as the other login points; ToString reads tsPoint directly rather
        /// than through this property.
        /// </summary>
        [XmlIgnore]
        public string TSPoint
        {
            get { return this.tsPoint; }
            set { this.tsPoint = value; }
        }
        #endregion
        
        #region Variables
        /// <summary>
        /// Defaults for the remaining settings. The secondary domain and license ports repeat their
        /// primary ports, and compression starts on.
        /// </summary>
        private	string	admPoint				= "dd_admin_sslc";
        private	string	brokerServerAddress		= "ritpz01000.01.rithmic.com";
        private	string	brokerServerAddress2	= string.Empty;
        private	int		brokerServerPort		= 64100;
        private bool	compressed				= true;
        private	string	domainName				= "rithmic_prod_01_dmz_domain";
        private	string	domainServerAddress		= "ritpz01001.01.rithmic.com";
        private	string	domainServerAddress2	= "ritpz01001.01.rithmic.net";
        private	int		domainServerPort		= 65000;
        private	int		domainServerPort2		= 65000;
        private	string	ihPoint					= "login_agent_rothc";
        private	string	licenseServerAddress	= "ritpz01000.01.rithmic.com";
        private	string	licenseServerAddress2	= "ritpz01001.01.rithmic.net";
        private	int		licenseServerPort		= 56000;
        private	int		licenseServerPort2		= 56000;
        private	string	loggerServerAddress		= "ritpz01000.01.rithmic.com";
        private	string	loggerServerAddress2	= "ritpz01000.01.rithmic.net";
        private	int		loggerServerPort		= 45454;
        private	string	mdPoint					= "login_agent_ninjac";
        private	string	tsPoint					= "login_agent_prodc";
        #endregion
        
		#region Constructor
		/// <summary>
		/// C# runs the field initializers first, then the base constructor, then this body, so
		/// these four assignments replace whatever ConnectOptions set for the data-connection flag,
		/// mode, provider and connection.
		/// </summary>
		public VisionOptions() : base()
		{
			DataConnection		= true;
			this.Mode				= Mode.Live;
			this.Provider			= VeltaLia.Cbi.Provider.Provider4;
			this.RithmicConnection	= VeltaLia.Cbi.RithmicConnection.Rithmic01;
		}
		#endregion
    }
    
    /// <summary>
    /// Zen-Fire connection options
    /// </summary>
    public class ZenFireOptions : ConnectOptions, IBigTickOptions
    {
        #region Constructor
        /// <summary>
        /// Sets every default after the base constructor runs, so these values replace any the base
        /// assigned. The end point strings begin with a dot and end in a port after a colon, and
        /// two of them append ";SSL" after a semicolon.
        /// </summary>
        public ZenFireOptions() : base()
        {
            DataConnection			= true;
            Environment				= "prod-nt";
            MarketDataEndPoint    	= ".mirusts.com:26602";
            Mode			  		= Mode.Live;
            PrimaryEndPoint    		= ".mirusts.com:26601;SSL";
            Provider		  		= Provider.Hosted;
            TradingEndPoint     	= ".mirusts.com:26605;SSL";
            UseNativeOcoOrders		= true;
        }
        #endregion

        #region Properties
        /// <summary>
        /// These auto-properties have no XmlIgnore, so XmlSerializer includes them, unlike the
        /// server settings of the first class.
        /// </summary>
        public string Environment
        {
            get; set;
        }
        
        public string MarketDataEndPoint
        {
            get; set;
        }
        
        public string PrimaryEndPoint
        {
            get; set;
        }
        
        public string TradingEndPoint
        {
            get; set;
        }
        
        /// <summary>
        /// The constructor sets this to true; a bool auto-property would otherwise start as false.
        /// </summary>
        public bool UseNativeOcoOrders
        {
            get; set;
        }
        #endregion
    }
}
