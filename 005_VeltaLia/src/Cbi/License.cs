#region Using declarations
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
#endregion

namespace VeltaLia.Cbi
{
	/// <summary>
	/// The licence the program runs under. It starts as the default LicenseData (simulation
	/// only); Verify asks the licence server (Globals.PrimaryLicenseServer, then the secondary
	/// one) about the key kept in Config.xml (License/Key) and takes the licence data the server
	/// returns. Without a key, or when the server does not answer with a licence, the default
	/// licence stays in force.
	/// </summary>
	public static class License
	{
		#region Variables
		private static LicenseData		data			= new LicenseData();
		private static EventHandler		licenseChanged;
		private static string			machineId		= null;
		#endregion

		#region Properties
		private static string Edition
		{
			get { return data.Id.IndexOf('-') > 0 ? data.Id.Substring(0, data.Id.IndexOf('-')).ToUpperInvariant() : string.Empty; }
		}

		public static string Id
		{
			get { return data.Id; }
		}

		public static bool IsAdmin
		{
			get { return Array.IndexOf(LicensedFeatures, LicensedFeature.LicenseManagement) >= 0; }
		}

		/// <summary>
		/// A licence restricted to CME instruments.
		/// </summary>
		public static bool IsCme
		{
			get { return Edition == "CME"; }
		}

		public static bool IsDirect
		{
			get { return Array.IndexOf(LicensedFeatures, LicensedFeature.DirectEdition) >= 0; }
		}

		/// <summary>
		/// A direct edition licence of before the restriction to standard scripts.
		/// </summary>
		public static bool IsDirectLegacy
		{
			get { return IsDirect && Array.IndexOf(LicensedFeatures, LicensedFeature.OnlyStandardNinjaScriptAllowed) < 0; }
		}

		/// <summary>
		/// A licence restricted to Eurex instruments.
		/// </summary>
		public static bool IsEurex
		{
			get { return Edition == "EUREX"; }
		}

		public static bool IsLorbezaTrader
		{
			get { return Edition == "LORBEZA"; }
		}

		public static bool IsMultiBroker
		{
			get { return LicenseType == LicenseType.Regular && !IsDirect; }
		}

		public static bool IsServer
		{
			get { return Array.IndexOf(LicensedFeatures, LicensedFeature.Server) >= 0; }
		}

		public static LicensedFeature[] LicensedFeatures
		{
			get { return data.LicensedFeatures; }
		}

		public static Provider[] LicensedProviders
		{
			get { return data.LicensedProviders; }
		}

		public static LicenseType LicenseType
		{
			get { return data.LicenseType; }
		}

		/// <summary>
		/// Identifies this machine to the licence and data servers: a hash of machine and user
		/// name, as 32 hex digits.
		/// </summary>
		public static string MachineId
		{
			get
			{
				if (machineId == null)
				{
					byte[]			hash	= MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "|" + Environment.UserName));
					StringBuilder	text	= new StringBuilder();
					foreach (byte b in hash)
						text.Append(b.ToString("X2"));
					machineId = text.ToString();
				}
				return machineId;
			}
		}

		public static string[] ServerHosts			{ get { return data.ServerHosts; } }
		public static string[] ServerHostsFxcm		{ get { return data.ServerHostsFxcm; } }
		public static string[] ServerHostsQuarevia	{ get { return data.ServerHostsQuarevia; } }
		public static int ServerPort				{ get { return data.ServerPort; } }
		public static int ServerPortFxcm			{ get { return data.ServerPortFxcm; } }
		public static int ServerPortQuarevia		{ get { return data.ServerPortQuarevia; } }

		public static string VendorCode
		{
			get { return data.Key; }
		}
		#endregion

		#region Events
		public static event EventHandler LicenseChanged
		{
			add		{ lock (typeof(License)) licenseChanged += value; }
			remove	{ lock (typeof(License)) licenseChanged -= value; }
		}
		#endregion

		#region Methods
		/// <summary>
		/// Notes the use of a licensed part of the program in the trace.
		/// </summary>
		public static void Log(string feature)
		{
			if (Globals.TraceSwitch.All)
				Trace.WriteLine("Cbi.License.Log: " + feature + " licenseType=" + LicenseType);
		}

		/// <summary>
		/// The licence server's certificate must be valid for this machine's trust chain.
		/// </summary>
		public static bool VerifyCertificate(X509Certificate certificate)
		{
			if (certificate == null)
				return false;
			try { return new X509Certificate2(certificate).Verify(); }
			catch { return false; }
		}

		/// <summary>
		/// Asks the licence servers about the configured key; keeps the current licence when
		/// there is no key or no server grants one.
		/// </summary>
		public static void Verify()
		{
			XmlElement node = Globals.ConfigFile[Globals.ProductName] == null ? null : Globals.ConfigFile[Globals.ProductName]["License"];
			if (node == null || node["Key"] == null || node["Key"].InnerText.Length == 0)
				return;

			foreach (string server in new string[] { Globals.PrimaryLicenseServer, Globals.SecondaryLicenseServer })
				try
				{
					HttpWebRequest request = (HttpWebRequest) WebRequest.Create("https://" + server + "/license/" + Uri.EscapeDataString(node["Key"].InnerText) + "/" + MachineId + ".xml");
					request.Timeout = 10000;
					using (HttpWebResponse response = (HttpWebResponse) request.GetResponse())
					{
						if (response.StatusCode != HttpStatusCode.OK || !VerifyCertificate(request.ServicePoint.Certificate))
							continue;
						XmlDocument document = new XmlDocument();
						using (Stream stream = response.GetResponseStream())
							document.Load(stream);
						data = (LicenseData) new Deserializer(document, new string[] { "License" }, typeof(LicenseData)).Deserialize();
					}
					if (licenseChanged != null)
						licenseChanged(null, EventArgs.Empty);
					return;
				}
				catch (Exception ex)
				{
					Trace.WriteLine("Cbi.License.Verify: licence server '" + server + "' refused: " + ex.Message);
				}
		}
		#endregion
	}
}
