#region Using declarations
using System.ComponentModel;
using System.Xml.Serialization;
#endregion

namespace VeltaLia.Cbi
{
	/// <summary>
	/// A connection options class used to provide connection settings to Rithmic connections.
	/// </summary>
	public class RithmicOptions : ConnectOptions, IHostedOptions
	{
		/// <summary>
		/// Gets or sets the Admin Point used to establish the connection.
		/// </summary>
		[XmlIgnore]
		public string AdmPoint { get { return admPoint; } set { admPoint = value; } }

		/// <summary>
		/// Gets or sets the Broker Server Address used to establish the connection.
		/// </summary>
		[XmlIgnore]
		public string BrokerServerAddress { get { return brokerServerAddress; } set { brokerServerAddress = value; } }

		/// <summary>
		/// Gets or sets the alternative Broker Server Address used to establish the connection.
		/// </summary>
		[XmlIgnore]
		public string BrokerServerAddress2 { get { return brokerServerAddress2; } set { brokerServerAddress2 = value; } }

		/// <summary>
		/// Gets or sets the Broker Server Port used to establish the connection.
		/// </summary>
		[XmlIgnore]
		public int BrokerServerPort { get { return brokerServerPort; } set { brokerServerPort = value; } }

		/// <summary>
		/// Gets or sets the alternative Broker Server Port used to establish the connection.
		/// </summary>
		[XmlIgnore]
		public int BrokerServerPort2 { get { return brokerServerPort2; } set { brokerServerPort2 = value; } }

		/// <summary>
		/// Gets or sets a value indicating whether Compression is enabled.
		/// </summary>
		[XmlIgnore]
		public bool Compressed { get { return compressed; } set { compressed = value; } }

		/// <summary>
		/// Gets or sets the Domain Name used to establish the connection.
		/// </summary>
		[XmlIgnore]
		public string DomainName { get { return domainName; } set { domainName = value; } }

		/// <summary>
		/// Gets or sets the Domain Server Address used to establish the connection.
		/// </summary>
		[XmlIgnore]
		public string DomainServerAddress { get { return domainServerAddress; } set { domainServerAddress = value; } }

		/// <summary>
		/// Gets or sets the alternative Domain Server Address used to establish the connection.
		/// </summary>
		[XmlIgnore]
		public string DomainServerAddress2 { get { return domainServerAddress2; } set { domainServerAddress2 = value; } }

		/// <summary>
		/// Gets or sets the Domain Server Port used to establish the connection.
		/// </summary>
		[XmlIgnore]
		public int DomainServerPort { get { return domainServerPort; } set { domainServerPort = value; } }

		/// <summary>
		/// Gets or sets the alternative Domain Server Port used to establish the connection.
		/// </summary>
		[XmlIgnore]
		public int DomainServerPort2 { get { return domainServerPort2; } set { domainServerPort2 = value; } }

		/// <summary>
		/// Gets or sets the Ih Point used to establish the connection.
		/// </summary>
		[XmlIgnore]
		public string IHPoint { get { return ihPoint; } set { ihPoint = value; } }

		/// <summary>
		/// Gets or sets a value indicating whether to enable Legacy API connectivity.
		/// </summary>
		[XmlIgnore]
		public bool LegacyApi { get { return legacyApi; } set { legacyApi = value; } }

		/// <summary>
		/// Gets or sets the License Server Address used to establish the connection.
		/// </summary>
		[XmlIgnore]
		public string LicenseServerAddress { get { return licenseServerAddress; } set { licenseServerAddress = value; } }

		/// <summary>
		/// Gets or sets the alternative License Server Address used to establish the connection.
		/// </summary>
		[XmlIgnore]
		public string LicenseServerAddress2 { get { return licenseServerAddress2; } set { licenseServerAddress2 = value; } }

		/// <summary>
		/// Gets or sets the License Server Port used to establish the connection.
		/// </summary>
		[XmlIgnore]
		public int LicenseServerPort { get { return licenseServerPort; } set { licenseServerPort = value; } }

		/// <summary>
		/// Gets or sets the alternative License Server Port used to establish the connection.
		/// </summary>
		[XmlIgnore]
		public int LicenseServerPort2 { get { return licenseServerPort2; } set { licenseServerPort2 = value; } }

		/// <summary>
		/// Gets or sets the Logger Server Address used to establish the connection.
		/// </summary>
		[XmlIgnore]
		public string LoggerServerAddress { get { return loggerServerAddress; } set { loggerServerAddress = value; } }

		/// <summary>
		/// Gets or sets the alternative Logger Server Address used to establish the connection.
		/// </summary>
		[XmlIgnore]
		public string LoggerServerAddress2 { get { return loggerServerAddress2; } set { loggerServerAddress2 = value; } }

		/// <summary>
		/// Gets or sets the Logger Server Port used to establish the connection.
		/// </summary>
		[XmlIgnore]
		public int LoggerServerPort { get { return loggerServerPort; } set { loggerServerPort = value; } }

		/// <summary>
		/// Gets or sets the alternative Logger Server Port used to establish the connection.
		/// </summary>
		[XmlIgnore]
		public int LoggerServerPort2 { get { return loggerServerPort2; } set { loggerServerPort2 = value; } }
		
		/// <summary>
		/// Gets or sets the Md Point used to establish the connection.
		/// </summary>
		[XmlIgnore]
		public string MDPoint { get { return mdPoint; } set { mdPoint = value; } }

		/// <summary>
		/// Converts the options to a readable string.
		/// </summary>
		public override string ToString()
		{
			// A null string prints as nothing between its quotes. Ports and the alternate
			// addresses are never part of this text.
			return "User='" + User +
				"' RithmicConnection=" + RithmicConnection +
				" Compressed=" + Compressed +
				" DomainName='" + DomainName +
				"' AdmPoint='" + admPoint +
				"' IhPoint='" + ihPoint +
				"' MdPoint='" + mdPoint +
				"' TsPoint='" + tsPoint +
				"' BrokerAddress='" + BrokerServerAddress +
				"' DomainAddress='" + DomainServerAddress +
				"' LicenseAddress='" + LicenseServerAddress +
				"' LoggerAddress='" + LoggerServerAddress +
				"' LegacyApi=" + LegacyApi;

		}

		/// <summary>
		/// Gets or sets the TS Point used to establish the connection.
		/// </summary>
		[XmlIgnore]
		public string TSPoint { get { return tsPoint; } set { tsPoint = value; } }

		/// <summary>
		/// Initializes a new instance of the <see cref="RithmicOptions" /> class.
		/// </summary>
		public RithmicOptions()
		{
			// This runs after the ConnectOptions constructor, so these four settings replace its
			// presets.
			DataConnection = true;
			Mode = Mode.Live;
			Provider = Provider.Provider14;
            // RithmicConnection is the only property in this class without XmlIgnore, so it is the
            // only setting of its own that XmlSerializer writes and reads back.
            RithmicConnection = RithmicConnection.Rithmic01; 
		}
        
        /// <summary>
        /// Gets or sets the Rithmic connection to be used.
        /// </summary>
        public RithmicConnection RithmicConnection { get; set; }	
			
		#region Private Properties

		/// <summary>
		/// Every default here equals the one in VeltaLiaRithmicOptions, so changing one here leaves
		/// the two classes apart. These fields are reached only through XmlIgnore properties, so a
		/// deserialized instance keeps them.
		/// </summary>
		private string admPoint = "dd_admin_sslc";
		private string brokerServerAddress = "ritpz01000.01.rithmic.com";
		/// <summary>
		/// The broker alternate starts with no address and, below, port 0. The domain and license
		/// alternates start on the same port number as their primaries.
		/// </summary>
		private string brokerServerAddress2 = string.Empty;
		private int brokerServerPort = 64100;
		private bool compressed = true;
		private string domainName = "rithmic_prod_01_dmz_domain";
		private string domainServerAddress = "ritpz01001.01.rithmic.com";
		private string domainServerAddress2 = "ritpz01001.01.rithmic.net";
		private int domainServerPort = 65000;
		private int domainServerPort2 = 65000;
		private string ihPoint = "login_agent_historyc";
		private string licenseServerAddress = "ritpz01000.01.rithmic.com";
		private string licenseServerAddress2 = "ritpz01001.01.rithmic.net";
		private int licenseServerPort = 56000;
		private int licenseServerPort2 = 56000;
		private string loggerServerAddress = "ritpz01000.01.rithmic.com";
		private string loggerServerAddress2 = "ritpz01000.01.rithmic.net";
		private int loggerServerPort = 45454;
		/// <summary>
		/// This and loggerServerPort2 are left at the int default of 0.
		/// </summary>
		private int brokerServerPort2;
		private string mdPoint = "login_agent_tp_r01c";
		private bool legacyApi;
		private int loggerServerPort2;
		private string tsPoint = "login_agent_prodc";

		#endregion
	}
}
