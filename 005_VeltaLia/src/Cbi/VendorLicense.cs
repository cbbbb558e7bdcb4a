/*
 * Decides whether a vendor's add-on indicator or strategy may run on this machine, with results
 * cached per vendor and module. Verify(object) returns at once for states already settled, and
 * otherwise calls the private Verify. That method checks a static cache, then a primary and a
 * secondary license server over HTTPS, then either a free-trial request (when the secondary
 * answers 404) or an encrypted copy in the config file. Every license found goes through
 * ProcessLicense, which copies its fields onto this instance, caches it and, for online results,
 * writes an encrypted copy back to Config.xml. The resulting dates and type then choose a message,
 * logged every time but shown in a dialog once per vendor/module.
 */
#region Using declarations
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using VeltaLia.Gui;
using VeltaLia.Cbi;
using VeltaLia.Xml;
using VeltaLia.Code;
using System.Xml.Schema;
using System.Xml;
#endregion

// This namespace holds all Cbi related classes (connection based implementations)
namespace VeltaLia.Cbi
{
	/// <summary>
	/// This class holds information on a users vendor license info.
	/// </summary>
	public class VendorLicense
	{
		/// <summary>
		/// Both dates start at Globals.MaxDate, so an instance whose dates were never filled from a
		/// license falls into the "not yet activated" branch of Verify(object), because today is
		/// earlier than StartDate.
		/// </summary>
		private DateTime		endDate				= Globals.MaxDate;
		/// <summary>
		/// NeedsVerification is the only state in which Verify(object) does the full check;
		/// Verified and Invalid make it return at once.
		/// </summary>
		private LicenseState	licenseState		= LicenseState.NeedsVerification;
		private LicenseType		licenseType			= LicenseType.Regular;
		private string			machineId			= string.Empty;
		/// <summary>
		/// An empty module selects the defaults: defaultProductPath in server URLs and the
		/// "_Default" element in the config file.
		/// </summary>
		private string			module				= string.Empty;
		private DateTime		startDate			= Globals.MaxDate;
		private string			userName			= string.Empty;
		private string			vendorMail 			= string.Empty;
		private string			vendorName 			= string.Empty;
		private string			vendorUrl 			= string.Empty;


		#region Properties
		/// <summary>	
		/// Gets or sets the end date of the license info.
		/// </summary>
		public DateTime EndDate
		{
			// The time part is dropped so that comparisons with DateTime.Now.Date work on whole
			// days; a value at 14:30 on some day is stored as midnight of that day.
			set { endDate = new DateTime(value.Year, value.Month, value.Day); }
			get { return endDate; }
		}
		
		/// <summary>
		/// Gets or sets the license state of the license info.
		/// </summary>
		public LicenseState LicenseState
		{
			set { licenseState = value; }
			get { return licenseState; }
		}
		
		/// <summary>
		/// Gets or sets the license type of the license info.
		/// </summary>
		public LicenseType LicenseType
		{
			set { licenseType = value; }
			get { return licenseType; }
		}

		/// <summary>	
		/// Gets or sets the machine id of the license info.
		/// </summary>
		public string MachineId
		{
			set { machineId = value; }
			get { return machineId; }
		}
		
		/// <summary>	
		/// Gets or sets the product id of the license info.
		/// </summary>
		public string Module
		{
			set { module = value; }
			get { return module; }
		}

		/// <summary>	
		/// Gets or sets the start date of the license info.
		/// </summary>
		public DateTime StartDate
		{
			// Truncated to midnight like EndDate, so a license starting today already counts as
			// active in the date check.
			set { startDate = new DateTime(value.Year, value.Month, value.Day); }
			get { return startDate; }
		}

		/// <summary>	
		/// Gets or sets the user name of the license info.
		/// </summary>
		public string UserName
		{
			set { userName = value; }
			get { return userName; }
		}
		
		/// <summary>
		/// Gets or sets the vendor mail of the license info.
		/// </summary>
		public string VendorMail
		{
			set { vendorMail = value; }
			get { return vendorMail; }
		}
		
		/// <summary>
		/// Gets or sets the vendor name of the license info.
		/// </summary>
		public string VendorName
		{
			set { vendorName = value; }
			get { return vendorName; }
		}
		
		/// <summary>
		/// Gets or sets the vendor url of the license info.
		/// </summary>
		public string VendorUrl
		{
			set { vendorUrl = value; }
			get { return vendorUrl; }
		}
		#endregion

		#region Private methods

		/// <summary>
		/// Tries three sources in turn and returns true on the first one that yields a license
		/// ProcessLicense accepts. The primary and secondary servers use the path
		/// vendor/module-or-Default/first character of the machine id/T-machineId.xml; a machine id
		/// "ABC123" gives folder "A" and file "T-ABC123.xml". Only the final source's exceptions
		/// are swallowed, which leads to false.
		/// </summary>
		private bool FreeTrial()
		{
			// first or primary license server

			try
			{
				System.Diagnostics.Trace.WriteLine(string.Format("Cbi.VendorLicense.FreeTrial.1: trying '{0}/vendorlicensenew/{1}/{2}/{3}/T-{4}.xml' ...", 
					Globals.PrimaryLicenseServer, VendorName, Module.Length > 0 ? Module : defaultProductPath, License.MachineId[0], License.MachineId));
		
				VeltaLia.Gui.Globals.Progress.Message = "Verifying free trial license '" + vendorName + "'"
					+ (Module.Length > 0 ? "/" + Module : string.Empty) + " at primary server...";
				HttpWebRequest request = (HttpWebRequest) WebRequest.Create("https://" + Globals.PrimaryLicenseServer +
					"/vendorlicensenew/" + VendorName + "/" + (Module.Length > 0 ? Module : defaultProductPath) + "/" + License.MachineId[0] + "/T-" + License.MachineId + ".xml");
				// Ten-second timeout; a timeout throws and moves control to the secondary server.
				request.Timeout = 10000;
				HttpWebResponse response = (HttpWebResponse) request.GetResponse();
				// The certificate is checked after the response arrives, and a rejected
				// certificate throws so it is handled like any other server failure.
				if (!License.VerifyCertificate(request.ServicePoint.Certificate))
					throw new Exception("A free trial could not be generated, since you're not connected to " + Globals.PrimaryLicenseServer);

				StreamReader sr = new StreamReader(response.GetResponseStream());
				string license = sr.ReadToEnd();

				XmlSerializer serializer = new XmlSerializer(typeof(VendorLicense));
				// save is true, so a trial obtained here is also cached and stored encrypted in
				// the config file.
				this.ProcessLicense((VendorLicense) serializer.Deserialize(new XmlTextReader(new StringReader(license))), true);
		
				System.Diagnostics.Trace.WriteLine("Cbi.VendorLicense.FreeTrial.1: good");
				return true;
			}
			catch (Exception exPrimary)
			{
				// second or secondary license server

				try
				{
					System.Diagnostics.Trace.WriteLine(string.Format("Cbi.VendorLicense.FreeTrial.2: {0}: trying '{1}/vendorlicensenew/{2}/{3}/{4}/T-{5}.xml' ...", exPrimary.Message,
						Globals.SecondaryLicenseServer, VendorName, Module.Length > 0 ? Module : defaultProductPath, License.MachineId[0], License.MachineId));
					
					VeltaLia.Gui.Globals.Progress.Message = "Verifying free trial license '" + vendorName + "'"
						+ (Module.Length > 0 ? "/" + Module : string.Empty) + " at secondary server...";
					HttpWebRequest request = (HttpWebRequest) WebRequest.Create("https://" + Globals.SecondaryLicenseServer
						+ "/vendorlicensenew/" + VendorName + "/" + (Module.Length > 0 ? Module : defaultProductPath) + "/" + License.MachineId[0] + "/T-" + License.MachineId + ".xml");
					request.Timeout = 10000;
					HttpWebResponse response = (HttpWebResponse) request.GetResponse();
					if (!License.VerifyCertificate(request.ServicePoint.Certificate))
						throw new Exception("A free trial could not be generated, since you're not connected to " + Globals.SecondaryLicenseServer);

					StreamReader sr = new StreamReader(response.GetResponseStream());
					string license = sr.ReadToEnd();

					XmlSerializer serializer = new XmlSerializer(typeof(VendorLicense));
					this.ProcessLicense((VendorLicense) serializer.Deserialize(new XmlTextReader(new StringReader(license))), true);
		
					System.Diagnostics.Trace.WriteLine("Cbi.VendorLicense.FreeTrial.2: good");
					return true;
				}
				catch (Exception exSecondary)
				{
					try
					{
						System.Diagnostics.Trace.WriteLine("Cbi.VendorLicense.FreeTrial.3: " + exSecondary.Message + ": vendorName='" + VendorName + "' module='" + Module + "' machineId='" + License.MachineId + "' ...");
					
						// The third source is a script on Globals.PrimaryServer, called with
						// vendor, module and machine id as query parameters and given twenty
						// seconds instead of ten.
						HttpWebRequest request = (HttpWebRequest) WebRequest.Create("https://" + Globals.PrimaryServer + "/tools/NtVendorLicense.php?&ac=ft&vd=" + VendorName
							+ "&md=" + Module + "&mc=" + License.MachineId);
						request.Timeout = 20000;
						HttpWebResponse response = (HttpWebResponse) request.GetResponse();
						if (!License.VerifyCertificate(request.ServicePoint.Certificate))
							throw new Exception("A free trial could not be generated, since you're not connected to " + Globals.PrimaryServer);

						StreamReader sr = new StreamReader(response.GetResponseStream());
						string license = sr.ReadToEnd();

						XmlSerializer serializer = new XmlSerializer(typeof(VendorLicense));
						this.ProcessLicense((VendorLicense) serializer.Deserialize(new XmlTextReader(new StringReader(license))), true);

						System.Diagnostics.Trace.WriteLine("Cbi.VendorLicense.FreeTrial.3: good");
						return true;
					}
					catch {}
				}
			}

			// Reached only when all three attempts threw.
			return false;
		}
		
		/// <summary>
		/// Builds the id used as the encryption key for the stored copy and in the R- file name. It
		/// is the machine id, plus "-" and the vendor's UserID from the config when that element
		/// exists; "ABC123" with UserID "7" gives "ABC123-7". Writing and reading the stored copy
		/// both depend on this value, so they must use the same one.
		/// </summary>
		internal string GetID()
		{
			string ret = License.MachineId;
			// Each level is checked separately because the XmlNode indexer returns null for a
			// missing child, and the next index would then throw.
			if (Globals.ConfigFile[Globals.ProductName]["VendorLicenses"] != null
				&& Globals.ConfigFile[Globals.ProductName]["VendorLicenses"][VendorName] != null
				&& Globals.ConfigFile[Globals.ProductName]["VendorLicenses"][VendorName]["UserID"] != null)
				ret += "-" + Globals.ConfigFile[Globals.ProductName]["VendorLicenses"][VendorName]["UserID"].InnerText;
			return ret;
		}

		/// <summary>
		/// Reads the copy that ProcessLicense saved, decrypts it with GetID and applies it without
		/// saving again. A missing element, a failed decryption or bad XML all end in the catch and
		/// give false, which callers treat as no usable local license.
		/// </summary>
		private bool LoadFromConfig()
		{
			try
			{
				XmlDocument document = new XmlDocument();
				document.LoadXml(Globals.Decrypt((Module.Length > 0 ? Globals.ConfigFile[Globals.ProductName]["VendorLicenses"][VendorName][Module].InnerText 
					: Globals.ConfigFile[Globals.ProductName]["VendorLicenses"][VendorName]["_Default"].InnerText), GetID()));

				Deserializer deserializer = new Deserializer(document, new string[] { "License" }, typeof(VendorLicense));
				// Root points at the product element, matching the <Product><License/></Product>
				// layout that ProcessLicense writes.
				deserializer.Root = document[Globals.ProductName];
				this.ProcessLicense((VendorLicense) deserializer.Deserialize(), false);

				return true;
			}
			catch
			{
				return false;
			}
		}
		
		/// <summary>
		/// Process the current license and ensure it hasn't been tampered with
		/// </summary>
		private void ProcessLicense(VendorLicense license, bool save)
		{
			// Only these five values are copied. Vendor name, mail, URL and module of this
			// instance stay as configured, so a downloaded license cannot change which vendor or
			// module is being checked.
			EndDate = license.EndDate;
			LicenseState = license.LicenseState;
			LicenseType = license.LicenseType;
			StartDate = license.StartDate;
			UserName = license.UserName;
			
			// The cache stores the supplied license object, not this instance, under vendor + "-"
			// + module. Every later Verify call for that key, from any instance, reuses it.
			// Config-file loads are cached too, but they return before anything is saved.
			lock (cache) cache[VendorName + "-" + Module] = license;
			if (!save)
				return;
			
			// Serializes this instance, now carrying the copied values, into a standalone document
			// whose layout LoadFromConfig expects.
			XmlDocument doc = new XmlDocument();
			doc.AppendChild(doc.CreateElement(Globals.ProductName));
			doc[Globals.ProductName].AppendChild(doc.CreateElement("License"));
			new Serializer(doc, new string[] { "License" }, this) { Root = doc[Globals.ProductName] }.Serialize();
			
			// Missing parent elements are created first so the indexer chain below never returns
			// null.
			if (Globals.ConfigFile[Globals.ProductName]["VendorLicenses"] == null)
				Globals.ConfigFile[Globals.ProductName].AppendChild(Globals.ConfigFile.CreateElement("VendorLicenses"));
			
			if (Globals.ConfigFile[Globals.ProductName]["VendorLicenses"][VendorName] == null)
				Globals.ConfigFile[Globals.ProductName]["VendorLicenses"].AppendChild(Globals.ConfigFile.CreateElement(VendorName));

			// "save" encrypted vendor license to config file
			{
				XmlElement element = Globals.ConfigFile[Globals.ProductName]["VendorLicenses"][VendorName];
			
				// An empty module is stored under "_Default", the same name LoadFromConfig reads.
				string module = Module.Length > 0 ? Module : "_Default";
				if (element[module] == null)
					element.AppendChild(Globals.ConfigFile.CreateElement(module));
				
				element = element[module];
				element.InnerText = Globals.Encrypt(doc.InnerXml, GetID());
				
				// Locking the shared config document keeps concurrent verifications of different
				// vendors from saving it at the same time.
				lock (Globals.ConfigFile)
					Globals.ConfigFile.Save(Core.UserDataDir + "Config.xml");
			}
		}

		private void Verify()
		{
			// Set to Invalid first, so any path that never reaches ProcessLicense leaves the
			// license Invalid.
			LicenseState = LicenseState.Invalid;
			
			// load cached license status
			lock (cache)
			if (cache.Contains(VendorName + "-" + Module))
			{
				// A cache hit copies the cached values without network access or saving.
				ProcessLicense((VendorLicense) cache[VendorName + "-" + Module], false);
				return;
			}
			
			// try online verification
			// NOTE: we want to ensure that a user can only verify a single license at a time
			// multiple simultaneous license verifies may cause his connection to be dropped
			lock (this)
			{
				// Every return path ends the progress display, either in its failure branch or at
				// the end of the lock block.
				VeltaLia.Gui.Globals.Progress.Initialize(0, false, null);
				try
				{
					System.Diagnostics.Trace.WriteLine(string.Format("Cbi.VendorLicense.Verify.1: trying '{0}/vendorlicensenew/{1}/{2}/{3}/R-{4}.xml", 
						Globals.PrimaryLicenseServer, VendorName, Module.Length > 0 ? Module : defaultProductPath, License.MachineId[0], GetID()));
					
					VeltaLia.Gui.Globals.Progress.Message = "Verifying vendor license '" + vendorName + "'"
						+ (Module.Length > 0 ? "/" + Module : string.Empty) + " at primary server...";
					// The regular-license file name uses GetID and an R- prefix, while the
					// free-trial file uses the bare machine id and a T- prefix.
					HttpWebRequest request = (HttpWebRequest) WebRequest.Create("https://" + Globals.PrimaryLicenseServer
						+ "/vendorlicensenew/" + VendorName + "/" + (Module.Length > 0 ? Module : defaultProductPath) + "/" + License.MachineId[0] + "/R-" + GetID() + ".xml");
					request.Timeout = 10000;
					HttpWebResponse response = (HttpWebResponse) request.GetResponse();
					if (!License.VerifyCertificate(request.ServicePoint.Certificate))
						throw new Exception("Vendor license could not be verified, since you're not connected to " + Globals.PrimaryLicenseServer);

					StreamReader sr = new StreamReader(response.GetResponseStream());
					string license = sr.ReadToEnd();

					XmlSerializer serializer = new XmlSerializer(typeof(VendorLicense));
					// If the downloaded content can't be deserialized, verification ends here with
					// an alert and the secondary server is not tried. Only failures in the
					// request, the response or the certificate fall through to the secondary
					// server.
					try
					{
						this.ProcessLicense((VendorLicense) serializer.Deserialize(new XmlTextReader(new StringReader(license))), true);
					}
					catch
					{
						VeltaLia.Gui.Globals.Progress.Terminate();
						LicenseState = LicenseState.Invalid;
						LogEventArgs.ProcessEventArgs(new LogEventArgs("Unable to verify vendor license '" + VendorName + "'. Please contact the vendor at '" + VendorMail + "'.", LogLevel.Alert));
						return;
					}
	
					System.Diagnostics.Trace.WriteLine("Cbi.VendorLicense.Verify.1: good");
				}
				catch (Exception exPrimary)
				{
					try
					{
						System.Diagnostics.Trace.WriteLine(string.Format("Cbi.VendorLicense.Verify.2: {0}: trying '{1}/vendorlicensenew/{2}/{3}/{4}/R-{5}.xml' ...", exPrimary.Message,
							Globals.SecondaryLicenseServer, VendorName, Module.Length > 0 ? Module : defaultProductPath, License.MachineId[0], GetID()));

						VeltaLia.Gui.Globals.Progress.Message = "Verifying vendor license '" + vendorName + "'"
							+ (Module.Length > 0 ? "/" + Module : string.Empty) + " at secondary server...";
						HttpWebRequest request = (HttpWebRequest) WebRequest.Create("https://" + Globals.SecondaryLicenseServer
							+ "/vendorlicensenew/" + VendorName + "/" + (Module.Length > 0 ? Module : defaultProductPath) + "/" + License.MachineId[0] + "/R-" + GetID() + ".xml");
						request.Timeout = 10000;
						HttpWebResponse response = (HttpWebResponse) request.GetResponse();
						if (!License.VerifyCertificate(request.ServicePoint.Certificate))
							throw new Exception("Vendor license could not be verified, since you're not connected to " + Globals.SecondaryLicenseServer);

						StreamReader sr = new StreamReader(response.GetResponseStream());
						string license = sr.ReadToEnd();

						XmlSerializer serializer = new XmlSerializer(typeof(VendorLicense));
						try
						{
							this.ProcessLicense((VendorLicense) serializer.Deserialize(new XmlTextReader(new StringReader(license))), true);
						}
						catch
						{
							VeltaLia.Gui.Globals.Progress.Terminate();
							LicenseState = LicenseState.Invalid;
							LogEventArgs.ProcessEventArgs(new LogEventArgs("Unable to verify vendor license '" + VendorName + "'. Please contact the vendor at '" + VendorMail + "'.", LogLevel.Alert));
							return;
						}
	
						System.Diagnostics.Trace.WriteLine("Cbi.VendorLicense.Verify.2: good");
					}
					catch (WebException weEx)
					{
						System.Diagnostics.Trace.WriteLine("Cbi.VendorLicense.Verify.3: " + weEx.Message + ": vendorName='" + vendorName + "' module='" + (Module.Length > 0 ? "/" + Module : string.Empty) + "'");
						if (weEx.Response is HttpWebResponse
							&& ((HttpWebResponse) weEx.Response).StatusCode == HttpStatusCode.NotFound)
						{
							VeltaLia.Gui.Globals.Progress.Message = "Checking vendor license '" + vendorName + "'" + (Module.Length > 0 ? "/" + Module : string.Empty) + " for free trial...";
							if (!this.FreeTrial())
							{
								VeltaLia.Gui.Globals.Progress.Terminate();
								LicenseState = LicenseState.Invalid;
								LogEventArgs.ProcessEventArgs(new LogEventArgs("Unable to verify vendor license '" + VendorName + "'. Please contact the vendor at '" + VendorMail + "'.", LogLevel.Alert));
								System.Diagnostics.Trace.WriteLine("Cbi.VendorLicense.Verify.3: no good");
								return;
							}
							System.Diagnostics.Trace.WriteLine("Cbi.VendorLicense.Verify.3: good");
						}
						else
						{
							VeltaLia.Gui.Globals.Progress.Message = "Verifying vendor license '" + vendorName + "'"
								+ (Module.Length > 0 ? "/" + Module : string.Empty) + " at local harddrive...";
							// When the local copy also fails, the state stays Invalid and the user
							// sees a connectivity alert. Progress is still ended at the bottom of
							// the block.
							if (!this.LoadFromConfig())
							{
								LicenseState = LicenseState.Invalid;
								LogEventArgs.ProcessEventArgs(new LogEventArgs(Globals.ProductName + " is unable to connect to its license servers in order to verify the vendor license '"
									+ VendorName + "'.\r\nPossible problems are a) Your firewall software is enabled and you have not authorized VeltaLia to access the internet b) Your internet service provider is having service problems or both license servers are down. Please ensure that your firewall software is not blocking " + Globals.ProductName + " and try again in a few minutes.", LogLevel.Alert));
							}
						}
					}
					catch (Exception ex)
					{
						// Non-web failures from the secondary attempt, including the exception
						// thrown for a rejected certificate, also fall back to the local copy.
						System.Diagnostics.Trace.WriteLine("Cbi.VendorLicense.Verify.4: " + ex.Message);
						VeltaLia.Gui.Globals.Progress.Message = "Verifying vendor license '" + vendorName + "'"
							+ (Module.Length > 0 ? "/" + Module : string.Empty) + " at local harddrive...";
						if (!this.LoadFromConfig())
						{
							LicenseState = LicenseState.Invalid;
							LogEventArgs.ProcessEventArgs(new LogEventArgs(Globals.ProductName + " is unable to connect to its license servers in order to verify the vendor license '"
								+ VendorName + "'.\r\nPossible problems are a) Your firewall software is enabled and you have not authorized VeltaLia to access the internet b) Your internet service provider is having service problems or both license servers are down. Please ensure that your firewall software is not blocking " + Globals.ProductName + " and try again in a few minutes.", LogLevel.Alert));
						}
					}
				}
				// Reached after success and after the config fallback; the early returns end the
				// progress display themselves.
				VeltaLia.Gui.Globals.Progress.Terminate();
			}
		}
		
		#endregion

		#region Internal methods

		static internal string	defaultModule		= "<Default>";
		static private string	defaultProductPath	= "Default";
		/// <summary>
		/// Shared by all instances for the life of the process, so each vendor/module pair is
		/// fetched online at most once while its entry stays.
		/// </summary>
		static private Hashtable cache				= new Hashtable();
		/// <summary>
		/// Keyed by vendor + "/" + module, a different separator from the cache key. An entry stops
		/// any further dialog for that pair.
		/// </summary>
		static private Hashtable notifications		= new Hashtable();

		/// <summary>
		/// Verify checks the license state of the current license and notifies
		/// the user if haen't build licenses or the license is expired.
		/// </summary>
		internal bool Verify(object obj)
		{
			// ensure we don't notify end users and log errors for already verified licenses
			// this is by intent to not flood the logging system (thanks to Amibroker we can't stop multiple simultaneous executions of the same license)
			if (LicenseState == LicenseState.Verified)
				return true;
			// an invalid license has already been reported, no need to notify again
			if (LicenseState == LicenseState.Invalid)
				return false;

			// obj is expected to be an indicator or a strategy; the assert reports any other
			// object, and the code below relies on one of the two being set.
			VeltaLia.Indicator.IndicatorBase indicatorBase = obj is VeltaLia.Indicator.IndicatorBase ? (VeltaLia.Indicator.IndicatorBase) obj : null;
			VeltaLia.Strategy.StrategyBase strategyBase = obj is VeltaLia.Strategy.StrategyBase ? (VeltaLia.Strategy.StrategyBase) obj : null;
			System.Diagnostics.Trace.Assert(indicatorBase != null || strategyBase != null);
			
			// hadException is set below whenever the license blocks the script, so later calls for
			// that script return false without checking again.
			if (indicatorBase != null && indicatorBase.hadException)
				return false;
			if (strategyBase != null && strategyBase.hadException)
				return false;
			
				// After this call LicenseState is whatever the license supplied, or Invalid. The
				// blocks that follow then apply the date rules.
				Verify();

				// check the license state
				// create an error message
				string logText = string.Empty;
				string mailText = string.Empty;
				string name = obj is VeltaLia.Indicator.IndicatorBase ? indicatorBase.Name : strategyBase.Name;
				string type = obj is VeltaLia.Indicator.IndicatorBase ? "indicator" : "strategy";
				// Stays true for the two warning cases near the end, so a license close to expiry
				// still runs.
				bool ret = true;

				// The order of this chain matters: invalid, then not yet started, then expired
				// (trial before regular), then warnings that don't block. With EndDate on day D,
				// day D-3 gives a warning because D-3+5 = D+2 is later than D, while day D+1
				// blocks as expired.
				if (LicenseState == LicenseState.Invalid)
				{
					// Marks the script so the hadException checks above stop it on later calls.
					if (indicatorBase != null)
						indicatorBase.hadException = true;
					else
						strategyBase.hadException = true;

					logText = "You don't have a valid license for " + type + " '" + name + "'. Please contact '" + VendorName + "' at '" + VendorMail
						+ "' for a license " + (Module.Length > 0 ? "for '" + Module + "' " : string.Empty) + "for your machine ID " + GetID();
					mailText = "Please contact me regarding potential purchase or license extension options.\r\n" + (Module.Length > 0 ? "Module: " + Module + "\r\n" : string.Empty);
					ret = false;
				}
				else if (DateTime.Now.Date < StartDate)
				{
					if (indicatorBase != null)
						indicatorBase.hadException = true;
					else
						strategyBase.hadException = true;

					logText = "Your license for " + type + " '" + name + "' is not yet activated. Please contact '"
						+ VendorName + "' at '" + VendorMail + "' for a license " + (Module.Length > 0 ? "for '" + Module + "' " : string.Empty)
						+ "for your machine ID " + GetID();
					mailText = "Please contact me regarding potential purchase or license extension options.\r\n" + (Module.Length > 0 ? "Module: " + Module + "\r\n" : string.Empty);
					ret = false;
				}
				else if (DateTime.Now.Date > EndDate && LicenseType == LicenseType.FreeTrial)
				{
					if (indicatorBase != null)
						indicatorBase.hadException = true;
					else
						strategyBase.hadException = true;

					logText = "Your free trial license for " + type + " '" + name + "' has expired. Please contact '"
						+ VendorName + "' at '" + VendorMail + "' for a license " + (Module.Length > 0 ? "for '" + Module + "' " : string.Empty)
						+ "for your machine ID " + GetID();
					mailText = "Please contact me regarding potential purchase or license extension options.\r\n" + (Module.Length > 0 ? "Module: " + Module + "\r\n" : string.Empty);
					ret = false;
				}
				else if (DateTime.Now.Date > EndDate)
				{
					if (indicatorBase != null)
						indicatorBase.hadException = true;
					else
						strategyBase.hadException = true;

					logText = "Your license for " + type + " '" + name + "' is expired. Please contact '"
						+ VendorName + "' at '" + VendorMail + "' for a license " + (Module.Length > 0 ? "for '" + Module + "' " : string.Empty)
						+ "for your machine ID " + GetID();
					mailText = "Please contact me regarding potential purchase or license extension options.\r\n" + (Module.Length > 0 ? "Module: " + Module + "\r\n" : string.Empty);
					ret = false;
				}
				else if ((DateTime.Now.Date.AddDays(5) > EndDate && LicenseType == LicenseType.FreeTrial))
				{
					// Warning only; ret stays true.
					logText = "Your free trial license for " + type + " '" + name + "' will expire on " + EndDate.ToString(Globals.CurrentCulture.DateTimeFormat.ShortDatePattern)
						+ ". Please contact '" + VendorName + "' at '" + VendorMail + "' for a license " + (Module.Length > 0 ? "for '" + Module + "' " : string.Empty)
						+ "for your machine ID " + GetID();
					mailText = "Please contact me to purchase.\r\n" + (Module.Length > 0 ? "Module: " + Module + "\r\n" : string.Empty);
				}
				else if (DateTime.Now.Date.AddDays(5) > EndDate)
				{
					logText = "Your license for " + type + " '" + name + "' will expire on " + EndDate.ToString(Globals.CurrentCulture.DateTimeFormat.ShortDatePattern)
						+ ". Please contact '" + VendorName + "' at '" + VendorMail + "' for a license " + (Module.Length > 0 ? "for '" + Module + "' " : string.Empty)
						+ "for your machine ID " + GetID();
					mailText = "Please contact me regarding potential purchase or license extension options.\r\n" + (Module.Length > 0 ? "Module: " + Module + "\r\n" : string.Empty);
				}

				#region Display vendor license verification error log message
				// The error is logged every time this is reached, but the dialog appears only once
				// per vendor/module for the process lifetime.
				if (logText.Length > 0)
				{
					// The lock stays held across the Invoke, and ISynchronizeInvoke.Invoke waits
					// for the delegate to finish. The key is therefore added before another thread
					// can test for it, so two dialogs for the same pair are never shown.
					lock (notifications)
					if (!notifications.Contains(VendorName + "/" + Module))
						Globals.SynchronizeInvoke.Invoke((MethodInvoker) (delegate()
						{
							notifications.Add(VendorName + "/" + Module, logText);

							VendorLicenseNotification dlg = new VendorLicenseNotification();
							dlg.txtMessage.Text = logText;
							dlg.mailText = mailText;
							// The dialog keeps a reference to this instance.
							dlg.vendorLicense = this;
							dlg.Show();
						}), null);
					
					LogEventArgs.ProcessEventArgs(new LogEventArgs(logText, LogLevel.Error));
				}
				#endregion
				
				// False only for the four blocking cases above.
				return ret;
		}
		#endregion
	}
}
