#region Using declarations
using System.Xml.Serialization;
#endregion

namespace VeltaLia.Cbi
{
	/// <summary>
	/// Used as an interworking wrapper to handle Rithmic02 options
	/// </summary>
	public class FxcmOptions1 : ConnectOptions, IHostedOptions
	{	
		public FxcmOptions1()
		{			
			// Defaults are a data connection, demo mode and Rithmic01 as the connection.
			DataConnection			= true;
			this.Mode				= Mode.Demo;
			this.Provider			= Provider.Provider5;
			this.RithmicConnection	= RithmicConnection.Rithmic01;
		}
		
		/// <summary>
		/// Admin point
		/// </summary>
		[XmlIgnore]
		public string AdmPoint
		{
			// Every endpoint, name and switch in this class is marked XmlIgnore, so after loading
			// they return to the defaults below. RithmicConnection is the only member that is
			// saved.
			get { return admPoint; }
			set { admPoint = value; }
		}
		private string admPoint		= "dd_admin_sslc";
		
		/// <summary>
		/// Rithmic broker address
		/// </summary>
		[XmlIgnore]
		public string BrokerServerAddress
		{
			get { return brokerServerAddress; }
			set { brokerServerAddress = value; }
		}
		/// <summary>
		/// Broker, domain, license and logger each have a primary and a secondary address and port.
		/// </summary>
		private string brokerServerAddress	= "ritpz01000.01.rithmic.com";

		/// <summary>
		/// Rithmic broker address
		/// </summary>
		[XmlIgnore]
		public string BrokerServerAddress2
		{
			get { return brokerServerAddress2; }
			set { brokerServerAddress2 = value; }
		}
		/// <summary>
		/// The second broker address is empty and its port (brokerServerPort2) is 0, so there is no
		/// second broker endpoint unless one is assigned.
		/// </summary>
		private string brokerServerAddress2	= string.Empty;
		
		/// <summary>
		/// Rithmic broker port
		/// </summary>
		[XmlIgnore]
		public int BrokerServerPort
		{
			get { return brokerServerPort; }
			set { brokerServerPort = value; }
		}
		private int brokerServerPort	= 64100;
		
		/// <summary>
		/// Rithmic broker server port
		/// </summary>
		[XmlIgnore]
		public int BrokerServerPort2
		{
			get { return brokerServerPort2; }
			set { brokerServerPort2 = value; }
		}
		private int brokerServerPort2;
		
		/// <summary>
		/// Rithmic data compression
		/// </summary>
		[XmlIgnore]
		public bool Compressed
		{
			get { return compressed; }
			set { compressed = value; }
		}
		private bool compressed = true;
		
		/// <summary>
		/// Rithmic domain name
		/// </summary>
		[XmlIgnore]
		public string DomainName
		{
			get { return domainName; }
			set { domainName = value; }
		}
		private string domainName	= "rithmic_prod_01_dmz_domain";

		/// <summary>
		/// Rithmic domain server address
		/// </summary>
		[XmlIgnore]
		public string DomainServerAddress
		{
			get { return domainServerAddress; }
			set { domainServerAddress = value; }
		}
		private string domainServerAddress	= "ritpz01001-eth1.01.rithmic.com";

		/// <summary>
		/// Rithmic domain server address
		/// </summary>
		[XmlIgnore]
		public string DomainServerAddress2
		{
			get { return domainServerAddress2; }
			set { domainServerAddress2 = value; }
		}
		private string domainServerAddress2	= "ritpz01000.01.rithmic.com";

		/// <summary>
		/// Rithmic domain server port
		/// </summary>
		[XmlIgnore]
		public int DomainServerPort
		{
			get { return domainServerPort; }
			set { domainServerPort = value; }
		}
		/// <summary>
		/// Both domain ports default to 65000, and both license ports to 56000.
		/// </summary>
		private int domainServerPort	= 65000;
		
		/// <summary>
		/// Rithmic domain server port
		/// </summary>
		[XmlIgnore]
		public int DomainServerPort2
		{
			get { return domainServerPort2; }
			set { domainServerPort2 = value; }
		}
	    private int domainServerPort2	= 65000;
		
		/// <summary>
		/// IH point
		/// </summary>
		[XmlIgnore]
		public string IHPoint
		{
			get { return ihPoint; }
			set { ihPoint = value; }
		}
		private string ihPoint		= string.Empty;

		/// <summary>
		/// Legacy api switch
		/// </summary>
		[XmlIgnore]
		public bool LegacyApi
		{
			get { return legacyApi; }
			set { legacyApi = value; }
		}
		private bool legacyApi = false;

		/// <summary>
		/// Rithmic license server address
		/// </summary>
		[XmlIgnore]
		public string LicenseServerAddress
		{
			get { return licenseServerAddress; }
			set { licenseServerAddress = value; }
		}
		private string licenseServerAddress		= "ritpz01000.01.rithmic.com";

		/// <summary>
		/// Rithmic license server address
		/// </summary>
		[XmlIgnore]
		public string LicenseServerAddress2
		{
			get { return licenseServerAddress2; }
			set { licenseServerAddress2 = value; }
		}
		private string licenseServerAddress2	= "ritpz01001.01.rithmic.com";

		/// <summary>
		/// Rithmic license server port
		/// </summary>
		[XmlIgnore]
		public int LicenseServerPort
		{
			get { return licenseServerPort; }
			set { licenseServerPort = value; }
		}

		private int		licenseServerPort		= 56000;

		/// <summary>
		/// Rithmic license server port
		/// </summary>
		[XmlIgnore]
		public int LicenseServerPort2
		{
			get { return licenseServerPort2; }
			set { licenseServerPort2 = value; }
		}
		private int	licenseServerPort2	= 56000;
		
		/// <summary>
		/// Rithmic logger server address
		/// </summary>
		[XmlIgnore]
		public string LoggerServerAddress
		{
			get { return loggerServerAddress; }
			set { loggerServerAddress = value; }
		}
		private string loggerServerAddress	= "ritpz01000.01.rithmic.com";

		/// <summary>
		/// Rithmic logger server address
		/// </summary>
		[XmlIgnore]
		public string LoggerServerAddress2
		{
			get { return loggerServerAddress2; }
			set { loggerServerAddress2 = value; }
		}
		/// <summary>
		/// The second logger address is empty and its port is 0, unlike HostedOptions, which fills
		/// both logger pairs.
		/// </summary>
		private string loggerServerAddress2	= string.Empty;

		/// <summary>
		/// Rithmic logger server port
		/// </summary>
		[XmlIgnore]
		public int LoggerServerPort
		{
			get { return loggerServerPort; }
			set { loggerServerPort = value; }
		}
		private int loggerServerPort		= 45454;

		/// <summary>
		/// Rithmic logger server port
		/// </summary>
		[XmlIgnore]
		public int LoggerServerPort2
		{
			get { return loggerServerPort2; }
			set { loggerServerPort2 = value; }
		}
		private int loggerServerPort2;

		/// <summary>
		/// MD point
		/// </summary>
		[XmlIgnore]
		public string MDPoint
		{
			get { return mdPoint; }
			set { mdPoint = value; }
		}
		/// <summary>
		/// These point names differ from HostedOptions' defaults. IHPoint starts empty in both
		/// classes.
		/// </summary>
		private string mdPoint		= "login_agent_ninjac";
		
		public RithmicConnection RithmicConnection
		{
			get;
			set;
		}

		/// <summary>
		/// Updated for Rithmic1
		/// </summary>
		public override string ToString()
		{
			// Builds a one-line summary from the user and the primary endpoints only. Secondary
			// addresses, ports and passwords do not appear. The point values come from backing
			// fields, which give the same values as the properties because the accessors do not
			// change them.
			return "User='" + User + "'" + " RithmicConnection=" + RithmicConnection + " Compressed=" + Compressed + " DomainName='" + DomainName + "'" + " AdmPoint='" + admPoint + "'" + " IhPoint='" + ihPoint + "'" + " MdPoint='" + mdPoint + "'" + " TsPoint='" + tsPoint + "'" + " BrokerAddress='" + BrokerServerAddress + "'" + " DomainAddress='" + DomainServerAddress + "'" +" LicenseAddress='" + LicenseServerAddress + "'" + " LoggerAddress='" + LoggerServerAddress + "'" + " LegacyApi=" + LegacyApi;
		}
		
		/// <summary>
		/// TS point
		/// </summary>
		[XmlIgnore]
		public string TSPoint
		{
			get { return tsPoint; }
			set { tsPoint = value; }
		}
		private string tsPoint		= "login_agent_prodc";		
	} // class FxcmOptions1
} // namespace VeltaLia.Cbi
