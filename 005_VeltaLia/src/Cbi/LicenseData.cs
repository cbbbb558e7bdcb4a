using System;
using System.Collections;
using System.Xml;

namespace VeltaLia.Cbi
{
	/// <summary>
	/// Represents the combined license.
	/// </summary>
	public class LicenseData
	{
		#region Fields

		/// <summary>
		/// Measured in minutes, so 300 means a check every five hours.
		/// </summary>
		private int		checkForMessages = 300;
		private string	error = string.Empty;
		private string[]serverHosts  = new string[0];
		private string[] serverHostsQuarevia = new string[0];
		private string[] serverHostsFxcm = new string[0];
		private string	id = string.Empty;
		private string	key = string.Empty;
		private LicenseType	licenseType = LicenseType.SimulationOnly;
		private int		serverPort = -1;
		private int		serverPortQuarevia = -1;
		private int		serverPortFxcm = -1;

		private DateTime	endDate = Globals.MaxDate;
		private LicensedFeature[]	licensedFeatures;
		internal Provider[]	licensedProviders;
		private DateTime	startDate = Globals.MinDate;
		private bool		volumeBased;

		#endregion

		#region Constructor

		/// <summary>
		/// Creates an instance of LicenseData.
		/// </summary>
		public LicenseData()
		{
			// These defaults are replaced outright by the LicensedFeatures setter, unlike
			// providers, which are only ever added to.
			licensedFeatures = new LicensedFeature[] { LicensedFeature.AdvancedStrategyManagement, default(LicensedFeature),
				LicensedFeature.BasicEntry, LicensedFeature.Charting, LicensedFeature.SuperDom};

			// Defaults that every license has; the LicensedProviders setter appends to this list
			// rather than replacing it.
			licensedProviders = new Provider[] { Provider.Collective2, Provider.Dtn, Provider.ESignal,
				Provider.External, Provider.Provider2, Provider.Provider3, Provider.Provider7, Provider.Replay,
				Provider.Simulator, Provider.Yahoo};
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets a value indicating how often the license should be checked during runtime. Measured in
		/// minutes.
		/// </summary>
		public int CheckForMessages
		{
			get { return checkForMessages; }
			set { checkForMessages = value; }
		}

		/// <summary>
		/// Gets or sets the end date of the license.
		/// </summary>
		public DateTime EndDate
		{
			get { return endDate; }
			set { endDate = value; }
		}

		/// <summary>
		/// Gets or sets the error message for the license.
		/// </summary>
		public string Error
		{
			get { return error; }
			set { error = value; }
		}

		/// <summary>
		/// Gets or sets the user ID used in the license.
		/// </summary>
		public string Id
		{
			get { return id; }
			set { id = value; }
		}

		/// <summary>
		/// Gets or sets the license key.
		/// </summary>
		public string Key
		{
			get { return key; }
			set { key = value; }
		}

		/// <summary>
		/// Gets or sets the array of features that are licensed.
		/// </summary>
		public LicensedFeature[] LicensedFeatures
		{
			get { return licensedFeatures; }
			set { licensedFeatures = value; }
		}

		/// <summary>
		/// Gets or sets the array of providers that are licensed. Providers are added to the defaults.
		/// </summary>
		public Provider[] LicensedProviders
		{
			get { return licensedProviders; }
			set
			{
				// rebuild is true when the provider is already in the list, so the value is
				// skipped; the setter only appends and never removes, even for an empty array.
				bool rebuild;
				Provider[] updatedLicensedProviders;

				// A null value throws here before anything is changed.
				foreach (Provider p in value)
				{
					// FFastFill and OpenTick are always dropped from the incoming array and never
					// added here.
					if (p == Provider.FFastFill) continue;
					if (p == Provider.OpenTick) continue;

					rebuild = false;
					foreach (Provider q in licensedProviders)
						if (q == p)
							rebuild = true;

					if (!rebuild) 
					{
						// The array grows by one slot per new provider, so the existing entries
						// keep their order and the new one goes last. For example, the ten
						// defaults plus one unseen provider give eleven entries.
						updatedLicensedProviders 
							= new Provider[licensedProviders.Length + 1];
						licensedProviders.CopyTo(updatedLicensedProviders, 0);
						updatedLicensedProviders[updatedLicensedProviders.Length - 1] = p;
						licensedProviders = updatedLicensedProviders;
					}
				}//end foreach
			}
		}

		/// <summary>
		/// Gets or sets the license type.
		/// </summary>
		public LicenseType LicenseType
		{
			get { return licenseType; }
			set { licenseType = value; }
		}

		/// <summary>
		/// Gets or sets the array of server hosts.
		/// </summary>
		public string[] ServerHosts
		{
			get
			{
				// An empty array means the hosts have not been loaded yet, so assigning an empty
				// array makes the next get read the remote configuration again.
				if (serverHosts.Length == 0)
				{
					try
					{
						ArrayList newServerHosts = new ArrayList();
						if (Globals.RemoteConfigFile != null && Globals.RemoteConfigFile[Globals.ProductName]["DataServersNT7"] != null)
							foreach (XmlNode child in Globals.RemoteConfigFile[Globals.ProductName]["DataServersNT7"].ChildNodes)
								if (child.Name == "DataServer") 
									newServerHosts.Add(child.Attributes.GetNamedItem("Host").InnerText);

						// When the config lists no DataServer hosts, a single fallback host is
						// used, so the getter never returns an empty array.
						if (newServerHosts.Count == 0) newServerHosts.Add("203.0.113.10");

						serverHosts = new string[newServerHosts.Count];
						newServerHosts.CopyTo(serverHosts);
					}
					catch {serverHosts = new string[]{"203.0.113.10"};}
				}
				return serverHosts;
			}
			set { serverHosts = value; }
		}
		public string[] ServerHostsQuarevia
		{
			get
			{
				if (serverHostsQuarevia.Length == 0)
				{
					try
					{
						ArrayList newServerHosts = new ArrayList();
						if (Globals.RemoteConfigFile != null && Globals.RemoteConfigFile[Globals.ProductName]["DataServersNT7Quarevia"] != null)
							foreach (XmlNode child in Globals.RemoteConfigFile[Globals.ProductName]["DataServersNT7Quarevia"].ChildNodes)
								if (child.Name == "DataServer") 
									newServerHosts.Add(child.Attributes.GetNamedItem("Host").InnerText);

						if (newServerHosts.Count == 0) newServerHosts.Add("203.0.113.10");

						serverHostsQuarevia = new string[newServerHosts.Count];
						newServerHosts.CopyTo(serverHostsQuarevia);
					}
					catch {serverHostsQuarevia = new string[]{"203.0.113.10"};}
				}
				return serverHostsQuarevia;
			}
			set { serverHostsQuarevia = value; }
		}
		public string[] ServerHostsFxcm
		{
			get
			{
				if (serverHostsFxcm.Length == 0)
				{
					try
					{
						ArrayList newServerHosts = new ArrayList();
						if (Globals.RemoteConfigFile != null && Globals.RemoteConfigFile[Globals.ProductName]["DataServersNT7Fxcm"] != null)
							foreach (XmlNode child in Globals.RemoteConfigFile[Globals.ProductName]["DataServersNT7Fxcm"].ChildNodes)
								if (child.Name == "DataServer") 
									newServerHosts.Add(child.Attributes.GetNamedItem("Host").InnerText);

						// The FXCM feed falls back to a different host than the other two feeds,
						// but it shares the same fallback port.
						if (newServerHosts.Count == 0) newServerHosts.Add("203.0.113.20");

						serverHostsFxcm = new string[newServerHosts.Count];
						newServerHosts.CopyTo(serverHostsFxcm);
					}
					catch {serverHostsFxcm = new string[]{"203.0.113.20"};}
				}
				return serverHostsFxcm;
			}
			set { serverHostsFxcm = value; }
		}

		/// <summary>
		/// Gets or sets the server port.
		/// </summary>
		public int ServerPort
		{
			get
			{
				// A negative port means it has not been resolved yet; the field starts at -1.
				if (serverPort < 0) 
				{
					try
					{
						if (Globals.RemoteConfigFile != null && Globals.RemoteConfigFile[Globals.ProductName]["DataServersNT7"] != null)
							foreach (XmlNode child in Globals.RemoteConfigFile[Globals.ProductName]["DataServersNT7"].ChildNodes)
								if (child.Name == "Port") return serverPort = Convert.ToInt32(child.InnerText);

						// With no Port child, or no config, the port falls back to 31654.
						if (serverPort < 0) serverPort = 31654;
					}
					catch {serverPort = 31654;}
				}
				return serverPort;
			}
			set { serverPort = value; }
		}
		public int ServerPortQuarevia
		{
			get
			{
				if (serverPortQuarevia < 0) 
				{
					try
					{
						if (Globals.RemoteConfigFile != null && Globals.RemoteConfigFile[Globals.ProductName]["DataServersNT7Quarevia"] != null)
							foreach (XmlNode child in Globals.RemoteConfigFile[Globals.ProductName]["DataServersNT7Quarevia"].ChildNodes)
								if (child.Name == "Port") return serverPortQuarevia = Convert.ToInt32(child.InnerText);

						if (serverPortQuarevia < 0) serverPortQuarevia = 31654;
					}
					catch {serverPortQuarevia = 31654;}
				}
				return serverPortQuarevia;
			}
			set { serverPortQuarevia = value; }
		}
		public int ServerPortFxcm
		{
			get
			{
				if (serverPortFxcm < 0) 
				{
					try
					{
						if (Globals.RemoteConfigFile != null && Globals.RemoteConfigFile[Globals.ProductName]["DataServersNT7Fxcm"] != null)
							foreach (XmlNode child in Globals.RemoteConfigFile[Globals.ProductName]["DataServersNT7Fxcm"].ChildNodes)
								if (child.Name == "Port") return serverPortFxcm = Convert.ToInt32(child.InnerText);

						if (serverPortFxcm < 0) serverPortFxcm = 31654;
					}
					catch {serverPortFxcm = 31654;}
				}
				return serverPortFxcm;
			}
			set { serverPortFxcm = value; }
		}

		/// <summary>
		/// Gets or sets the start date of the license.
		/// </summary>
		public DateTime StartDate
		{
			get { return startDate; }
			set { startDate = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the license is volume or non-volume based.
		/// </summary>
		public bool VolumeBased
		{
			get { return volumeBased; }
			set { volumeBased = value; }
		}

		#endregion
	}
}
