#region Using declarations
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Net.Mail;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;
#endregion

namespace VeltaLia.Cbi
{
	/// <summary>
	/// Process wide settings and objects of the core: connections, accounts, configuration,
	/// trace switch and the addresses of the servers the program talks to. Not static, so that
	/// Gui.Globals can derive from it and code in VeltaLia.Gui reaches these members through the
	/// same name.
	/// </summary>
	public class Globals
	{
		#region Variables
		private static AccountCollection			accounts			= new AccountCollection();
		private static AlertCollection				alerts				= new AlertCollection();
		private static AssemblyCollection			assemblies			= null;
		private static AtiServer					atiServer			= new AtiServer();
		private static InstrumentTypeCommissionDictionary commission	= new InstrumentTypeCommissionDictionary();
		private static ConnectOptionsCollection		connectOptions		= null;
		private static ConnectionCollection			connections			= new ConnectionCollection();
		private static CultureInfo					currentCulture		= new CultureInfo("en-US", false);
		private static TimeZoneInfo					est					= null;
		private static Server.DataServer			dataServer			= null;
		private static XmlDocument					remoteConfigFile	= null;
		private static SynchronizeInvoke			synchronizeInvoke	= null;
		private static NTTraceSwitch				traceSwitch			= new NTTraceSwitch("VeltaLia", "VeltaLia trace switch");

		internal static Delegate					eventArgsHandler	= new Connection.WorkerArgs1(ProcessEventArgsNow);
		internal static bool						GettingConnected	= false;
		public static bool							KinetickCmeWaiver	= false;
		internal static int							linkGenerationGlobal = 0;
		internal static readonly double				maxNumeric			= 1E+15;
		public static Connection					ReplayConnection	= null;
		public static bool							SupportSubSecond	= true;
		#endregion

		protected Globals()
		{}

		#region Properties
		/// <summary>
		/// All accounts of all connections.
		/// </summary>
		public static AccountCollection Accounts
		{
			get { return accounts; }
		}

		public static AlertCollection Alerts
		{
			get { return alerts; }
		}

		/// <summary>
		/// The assemblies whose types the program looks up by name: the core itself (under the
		/// product name) and the compiled custom/vendor assemblies.
		/// </summary>
		public static AssemblyCollection Assemblies
		{
			get
			{
				lock (typeof(AssemblyCollection))
				{
					if (assemblies == null)
					{
						assemblies = new AssemblyCollection();
						assemblies[ProductName] = typeof(Globals).Assembly;

						// The custom assembly an earlier start compiled, loaded from a copy as the
						// compiler does, since Assembly.LoadFrom keeps its file locked.
						string custom = Core.UserDataDir + "bin\\Custom\\";
						if (File.Exists(custom + "VeltaLia.Custom.dll"))
							try
							{
								string copy = custom + "Tmp\\" + Guid.NewGuid().ToString("N") + ".dll";
								Directory.CreateDirectory(custom + "Tmp");
								File.Copy(custom + "VeltaLia.Custom.dll", copy);
								assemblies["VeltaLia.Custom"] = Assembly.LoadFrom(copy);
							}
							catch (Exception ex)
							{
								LogEventArgs.ProcessEventArgs(new LogEventArgs(ProductName + " failed to load 'VeltaLia.Custom.dll': " + ex.Message, LogLevel.Error, LogCategory.Default));
							}
					}
					return assemblies;
				}
			}
		}

		public static AtiServer AtiServer
		{
			get { return atiServer; }
		}

		/// <summary>
		/// Global commission table: instrument type, then provider.
		/// </summary>
		public static InstrumentTypeCommissionDictionary Commission
		{
			get { return commission; }
		}

		public static string CompanyName
		{
			get { return Core.ProductName; }
		}

		public static XmlDocument ConfigFile
		{
			get { return Core.ConfigFile; }
		}

		/// <summary>
		/// The configured connections (Config.xml Options/ConnectOptions). Setting null makes the
		/// next read load them again.
		/// </summary>
		public static ConnectOptionsCollection ConnectOptions
		{
			get
			{
				lock (typeof(ConnectOptionsCollection))
				{
					if (connectOptions == null)
						try
						{
							connectOptions = (ConnectOptionsCollection) new ConfigDeserializer(new string[] { "Options", "ConnectOptions" }, typeof(ConnectOptionsCollection)).Deserialize();
						}
						catch
						{
							connectOptions = new ConnectOptionsCollection();
						}
					return connectOptions;
				}
			}
			set { connectOptions = value; }
		}

		public static ConnectionCollection Connections
		{
			get { return connections; }
		}

		public static DateTime ContinousContractExpiry
		{
			get { return new DateTime(2099, 12, 1); }
		}

		/// <summary>
		/// Culture of everything the core writes and parses (files, config, protocols).
		/// </summary>
		public static CultureInfo CurrentCulture
		{
			get { return currentCulture; }
		}

		public static Server.DataServer DataServer
		{
			get { return dataServer; }
			set { dataServer = value; }
		}

		/// <summary>
		/// Eastern time, the zone of the data server's times.
		/// </summary>
		public static TimeZoneInfo Est
		{
			get
			{
				if (est == null)
					try { est = TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time"); }
					catch { est = TimeZoneInfo.FindSystemTimeZoneById("America/New_York"); }
				return est;
			}
		}

		public static DateTime MaxDate
		{
			get { return new DateTime(2099, 12, 31); }
		}

		public static DateTime MinDate
		{
			get { return new DateTime(1800, 1, 1); }
		}

		/// <summary>
		/// Host of the product's own web services; a setting in Config.xml (Servers/PrimaryServer).
		/// </summary>
		public static string PrimaryServer
		{
			get { return Server2Address("PrimaryServer"); }
		}

		public static string PrimaryLicenseServer
		{
			get { return Server2Address("PrimaryLicenseServer"); }
		}

		public static int ProcessorsEnabled
		{
			get { return Math.Max(1, Environment.ProcessorCount); }
		}

		public static string ProductName
		{
			get { return Core.ProductName; }
		}

		/// <summary>
		/// The settings the product's servers hand out (data server hosts and ports):
		/// RemoteConfig.xml of the user data folder, else the data servers at the address of
		/// Config.xml's Servers/DataServer (this machine by default).
		/// </summary>
		public static XmlDocument RemoteConfigFile
		{
			get
			{
				lock (typeof(Core))
				{
					if (remoteConfigFile == null)
					{
						remoteConfigFile = new XmlDocument();
						if (File.Exists(Core.UserDataDir + "RemoteConfig.xml"))
							remoteConfigFile.Load(Core.UserDataDir + "RemoteConfig.xml");
						else
						{
							XmlElement root = remoteConfigFile.CreateElement(ProductName);
							remoteConfigFile.AppendChild(root);
							foreach (string name in new string[] { "DataServersNT7", "DataServersNT7Quarevia", "DataServersNT7Fxcm" })
							{
								XmlElement servers	= remoteConfigFile.CreateElement(name);
								XmlElement server	= remoteConfigFile.CreateElement("DataServer");
								server.SetAttribute("Host", Server2Address("DataServer"));
								servers.AppendChild(server);
								root.AppendChild(servers);
							}
						}
					}
					return remoteConfigFile;
				}
			}
			set { remoteConfigFile = value; }
		}

		public static string SecondaryLicenseServer
		{
			get { return Server2Address("SecondaryLicenseServer"); }
		}

		/// <summary>
		/// Marshals calls to the thread that first asked for it (the UI thread).
		/// </summary>
		public static SynchronizeInvoke SynchronizeInvoke
		{
			get
			{
				lock (typeof(SynchronizeInvoke))
				{
					if (synchronizeInvoke == null)
						synchronizeInvoke = new SynchronizeInvoke();
					return synchronizeInvoke;
				}
			}
		}

		public static NTTraceSwitch TraceSwitch
		{
			get { return traceSwitch; }
		}

		public static string WebSite
		{
			get { return "http://" + Server2Address("WebSite") + "/"; }
		}
		#endregion

		#region Methods
		/// <summary>
		/// Key material of Encrypt/Decrypt: the key text hashed to 24 bytes for triple DES.
		/// </summary>
		private static TripleDES CreateCipher(string key)
		{
			TripleDES	des		= TripleDES.Create();
			byte[]		hash	= new SHA256Managed().ComputeHash(Encoding.UTF8.GetBytes(key == null ? string.Empty : key));
			byte[]		desKey	= new byte[24];
			byte[]		iv		= new byte[8];
			Array.Copy(hash, 0, desKey, 0, 24);
			Array.Copy(hash, 24, iv, 0, 8);
			des.Key	= desKey;
			des.IV	= iv;
			return des;
		}

		/// <summary>
		/// Reverses Encrypt with the same key; an empty text stays empty.
		/// </summary>
		public static string Decrypt(string text, string key)
		{
			if (text == null || text.Length == 0)
				return string.Empty;
			byte[] bytes = Convert.FromBase64String(text);
			using (TripleDES des = CreateCipher(key))
				return Encoding.UTF8.GetString(des.CreateDecryptor().TransformFinalBlock(bytes, 0, bytes.Length));
		}

		/// <summary>
		/// Encrypts a text with a key, as base 64; an empty text stays empty.
		/// </summary>
		public static string Encrypt(string text, string key)
		{
			if (text == null || text.Length == 0)
				return string.Empty;
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			using (TripleDES des = CreateCipher(key))
				return Convert.ToBase64String(des.CreateEncryptor().TransformFinalBlock(bytes, 0, bytes.Length));
		}

		/// <summary>
		/// True when type is baseType, derives from it or implements it.
		/// </summary>
		public static bool IsType(Type type, Type baseType)
		{
			return type != null && baseType != null && baseType.IsAssignableFrom(type);
		}

		/// <summary>
		/// The provider whose brand name Provider2Brand gives; Unknown for any other text.
		/// </summary>
		public static Provider Brand2Provider(string brand)
		{
			foreach (Provider provider in Enum.GetValues(typeof(Provider)))
				if (Provider2Brand(provider) == brand)
					return provider;
			return Provider.Unknown;
		}

		/// <summary>
		/// The name a provider is shown under, which is also the name of its adapter assembly
		/// (VeltaLia.&lt;brand&gt;) for the providers served by a plug-in.
		/// </summary>
		public static string Provider2Brand(Provider provider)
		{
			switch (provider)
			{
				case Provider.Provider1:			return "Teltabex";
				case Provider.Provider2:			return "BarChart";
				case Provider.Provider5:			return "Fxcm1";
				case Provider.Provider6:			return "Gft";
				case Provider.Provider8:			return "QUAREVIA";
				case Provider.Provider10:			return "Fxcm";
				case Provider.Provider11:			return "BigTick";
				case Provider.Provider12:			return "Continuum";
				case Provider.Provider13:			return "Clear";
				case Provider.Provider14:			return "Rithmic";
				case Provider.Provider16:			return "SharpPoint";
				case Provider.Provider18:			return "VeltaLiaQUAREVIA";
				case Provider.Provider19:			return "VeltaLiaRithmic";
				case Provider.Provider21:			return "VeltaLiaFxcm";
				case Provider.TradingTechnologies:	return "TT";
				default:							return provider.ToString();
			}
		}

		/// <summary>
		/// Takes a Config.xml restored from a backup into use: the configuration and the settings
		/// read from it are read again on their next use.
		/// </summary>
		public static void MigrateConfigFile()
		{
			Core.ConfigFile		= null;
			connectOptions		= null;
			remoteConfigFile	= null;
		}

		/// <summary>
		/// A backup made before version 7 holds its database as an Access file (VeltaLia.mdb).
		/// Its rows replace those of the same tables and columns in the database this
		/// installation uses; the file is then renamed VeltaLia.Old.mdb, so it is taken in once.
		/// </summary>
		public static void MigrateDatabaseEngineToNT7()
		{
			string mdb = Core.DbDir + "VeltaLia.mdb";
			if (!File.Exists(mdb) || Db.Globals.Dbms == Db.Dbms.Access)
				return;

			Db.Globals.Reset();
			Wilson.ORMapper.ObjectSpace target = Db.Globals.Engine;
			using (System.Data.OleDb.OleDbConnection source = new System.Data.OleDb.OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;User ID=Admin;Data Source=" + mdb))
			{
				source.Open();
				System.Data.DataTable tables = source.GetOleDbSchemaTable(System.Data.OleDb.OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });
				foreach (System.Data.DataRow table in tables.Rows)
				{
					string name = (string) table["TABLE_NAME"];
					if (name == "nt_version")
						continue;

					System.Data.DataTable targetColumns;
					try { targetColumns = target.GetDataSet("select * from " + name + " where 1 = 0").Tables[0]; }
					catch { continue; }		// a table this version no longer has

					System.Data.DataTable rows = new System.Data.DataTable();
					new System.Data.OleDb.OleDbDataAdapter("select * from [" + name + "]", source).Fill(rows);

					ArrayList columns = new ArrayList();
					foreach (System.Data.DataColumn column in rows.Columns)
						if (targetColumns.Columns.Contains(column.ColumnName))
							columns.Add(column.ColumnName);
					if (columns.Count == 0)
						continue;

					string insert = "insert into " + name + " (" + string.Join(",", (string[]) columns.ToArray(typeof(string))) + ") values (";
					for (int i = 0; i < columns.Count; i++)
						insert += (i > 0 ? "," : string.Empty) + "@p" + i;
					insert += ")";

					target.ExecuteCommand("delete from " + name);
					foreach (System.Data.DataRow row in rows.Rows)
					{
						Wilson.ORMapper.SelectProcedure procedure = new Wilson.ORMapper.SelectProcedure(typeof(object), insert);
						for (int i = 0; i < columns.Count; i++)
							procedure.AddParameter("@p" + i, row[(string) columns[i]]);
						target.ExecuteCommand(procedure);
					}
				}
			}

			if (File.Exists(Core.DbDir + "VeltaLia.Old.mdb"))
				File.Delete(Core.DbDir + "VeltaLia.Old.mdb");
			File.Move(mdb, Core.DbDir + "VeltaLia.Old.mdb");
		}

		/// <summary>
		/// Takes the hidden _Workspaces workspace of a restored backup into use: the copy held in
		/// memory is dropped and read again from the restored file, and its Market Analyzer
		/// columns are brought to this version's names.
		/// </summary>
		public static void MigrateDefaultWorkspace()
		{
			XmlDocument document = Gui.WorkspaceOptions.GetWorkspacesDocument();
			lock (document)
				document.RemoveAll();

			string fileName = Core.UserDataDir + @"workspaces\_Workspaces.xml";
			if (!File.Exists(fileName))
				return;

			document = Gui.WorkspaceOptions.GetWorkspacesDocument();
			MigrateXmlMAColumns(document);
			document.Save(fileName);
		}

		/// <summary>
		/// Brings the Market Analyzer columns a workspace saved under older names to this
		/// version's: colour conditions became cell conditions and the instrument column's value
		/// is the instrument's name.
		/// </summary>
		public static void MigrateXmlMAColumns(XmlDocument document)
		{
			ArrayList columnsNodes = new ArrayList();
			foreach (XmlNode columns in document.GetElementsByTagName("Columns"))
				columnsNodes.Add(columns);
			foreach (XmlNode columns in columnsNodes)
			{
				columns.InnerXml = columns.InnerXml.Replace("ColorConditions", "CellConditions").Replace("ColorCondition", "CellCondition").Replace("InstrumentColumn", "Instrument");
				foreach (XmlNode column in columns.ChildNodes)
					if (column["Column"] != null && column["Column"]["Instrument"] != null && column["Column"]["Instrument"]["DataTypeSerializable"] != null)
						column["Column"]["Instrument"]["DataTypeSerializable"].InnerText = "string";
			}
		}

		/// <summary>
		/// Writes an indicator file of a restored backup again with the wrapper region this
		/// version generates for it.
		/// </summary>
		public static void GenerateNSWrapper(string fileName)
		{
			string code;
			using (StreamReader reader = new StreamReader(fileName))
				code = reader.ReadToEnd();
			code = Code.Editor.GenerateWrapperCode(new ArrayList() { code }, false);
			using (StreamWriter writer = new StreamWriter(fileName, false))
				writer.Write(code);
		}

		private static void ProcessEventArgsNow(object e)
		{
			((NTEventArgs) e).Process();
		}

		/// <summary>
		/// Reads a whole file, also while another process writes it.
		/// </summary>
		public static byte[] ReadAllBytes(string fileName)
		{
			using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				byte[]	bytes	= new byte[stream.Length];
				int		read	= 0;
				while (read < bytes.Length)
				{
					int count = stream.Read(bytes, read, bytes.Length - read);
					if (count <= 0)
						break;
					read += count;
				}
				return bytes;
			}
		}

		/// <summary>
		/// Rounds a positive value up to the next 1, 2 or 5 times a power of ten (axis steps).
		/// </summary>
		public static double RoundUpTo125(double value)
		{
			if (value <= 0 || double.IsNaN(value) || double.IsInfinity(value))
				return value;
			double magnitude = Math.Pow(10, Math.Floor(Math.Log10(value)));
			double fraction = value / magnitude;
			if (fraction <= 1 + 1E-9)	return magnitude;
			if (fraction <= 2 + 1E-9)	return 2 * magnitude;
			if (fraction <= 5 + 1E-9)	return 5 * magnitude;
			return 10 * magnitude;
		}

		/// <summary>
		/// Sends a mail through the SMTP server of Config.xml (Servers/MailServer, port
		/// Servers/MailPort, default 25), attaching the given files.
		/// </summary>
		public static void SendMailNow(bool isHtml, string from, string to, string cc, string subject, string body, string[] files)
		{
			using (MailMessage message = new MailMessage(from, to, subject, body))
			{
				message.IsBodyHtml = isHtml;
				if (cc != null && cc.Length > 0)
					message.CC.Add(cc);
				if (files != null)
					foreach (string file in files)
						message.Attachments.Add(new Attachment(file));

				int port = 25;
				XmlElement servers = ConfigFile[ProductName] == null ? null : ConfigFile[ProductName]["Servers"];
				if (servers != null && servers["MailPort"] != null)
					port = Convert.ToInt32(servers["MailPort"].InnerText, CultureInfo.InvariantCulture);
				new SmtpClient(Server2Address("MailServer"), port).Send(message);
			}
		}

		/// <summary>
		/// Address of a server as set in Config.xml under Servers; this machine by default.
		/// </summary>
		internal static string Server2Address(string name)
		{
			XmlElement servers = ConfigFile[ProductName] == null ? null : ConfigFile[ProductName]["Servers"];
			if (servers != null && servers[name] != null && servers[name].InnerText.Length > 0)
				return servers[name].InnerText;
			return "127.0.0.1";
		}

		/// <summary>
		/// Copies a file into the current entry of a zip stream.
		/// </summary>
		public static void Write2ZipStream(ZipOutputStream stream, string fileName)
		{
			using (FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				byte[]	buffer	= new byte[4096];
				int		count;
				while ((count = fileStream.Read(buffer, 0, buffer.Length)) > 0)
					stream.Write(buffer, 0, count);
			}
		}
		#endregion
	}

	/// <summary>
	/// Assemblies by name, and type look-up across them.
	/// </summary>
	public class AssemblyCollection
	{
		private Hashtable assemblies = new Hashtable();

		public Assembly this[string name]
		{
			get { lock (assemblies) return (Assembly) assemblies[name]; }
			set { lock (assemblies) assemblies[name] = value; }
		}

		public void Add(string name, Assembly assembly)
		{
			this[name] = assembly;
		}

		public void Clear()
		{
			lock (assemblies)
				assemblies.Clear();
		}

		/// <summary>
		/// A type by full name from any of the assemblies; null when none holds it.
		/// </summary>
		public Type GetType(string typeName)
		{
			if (string.IsNullOrEmpty(typeName))
				return null;
			lock (assemblies)
				foreach (Assembly assembly in assemblies.Values)
				{
					Type type = assembly.GetType(typeName, false);
					if (type != null)
						return type;
				}
			return null;
		}

		/// <summary>
		/// The non-abstract types of all assemblies that are, derive from or implement baseType.
		/// </summary>
		public Type[] GetTypes(Type baseType)
		{
			ArrayList types = new ArrayList();
			lock (assemblies)
				foreach (Assembly assembly in assemblies.Values)
				{
					Type[] assemblyTypes;
					try { assemblyTypes = assembly.GetTypes(); }
					catch (ReflectionTypeLoadException ex) { assemblyTypes = ex.Types; }
					foreach (Type type in assemblyTypes)
						if (type != null && !type.IsAbstract && Globals.IsType(type, baseType) && !types.Contains(type))
							types.Add(type);
				}
			return (Type[]) types.ToArray(typeof(Type));
		}
	}

	/// <summary>
	/// The automated trading interface's server: its clients (the ATI's DLL) send one line a call
	/// on 127.0.0.1 (Config.xml Servers/AtiPort, 36973 by default) and get one line back. ASK, BID
	/// and LAST (instrument;price;size[;yyyyMMddHHmmss]) feed the external data feed,
	/// SUBSCRIBEMARKETDATA and UNSUBSCRIBEMARKETDATA (instrument) publish an instrument's prices,
	/// GETVALUE (key) reads a published value (order states, positions, account values, prices, by
	/// key such as "OrderStatus|orderId"), any other line is an order instruction (OIF).
	/// </summary>
	public class AtiServer
	{
		private System.Net.Sockets.TcpListener listener;
		private Hashtable values = new Hashtable();

		public void Close()
		{
			if (listener != null)
				listener.Stop();
			listener = null;
		}

		public void Connect()
		{
			XmlElement servers	= Globals.ConfigFile[Globals.ProductName] == null ? null : Globals.ConfigFile[Globals.ProductName]["Servers"];
			listener			= new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, servers != null && servers["AtiPort"] != null ? Convert.ToInt32(servers["AtiPort"].InnerText, CultureInfo.InvariantCulture) : 36973);
			listener.Start();
			new System.Threading.Thread(delegate()
				{
					try
					{
						while (true)
						{
							System.Net.Sockets.TcpClient client = listener.AcceptTcpClient();
							new System.Threading.Thread(delegate() { Serve(client); }).Start();
						}
					}
					catch (Exception) {}	// closed
				}) { IsBackground = true, Name = "ATI server" }.Start();
		}

		internal string Process(string line)
		{
			string[] args = line.Split(';');
			switch (args[0].ToUpper())
			{
				case "ASK":
				case "BID":
				case "LAST":
					Data.ExternalAdapter.OnMarketData(args[1], (Data.MarketDataType) Enum.Parse(typeof(Data.MarketDataType), args[0], true), Convert.ToDouble(args[2], CultureInfo.InvariantCulture), Convert.ToInt32(args[3], CultureInfo.InvariantCulture),
						args.Length > 4 && args[4].Length > 0 ? DateTime.ParseExact(args[4], "yyyyMMddHHmmss", CultureInfo.InvariantCulture) : Globals.MinDate);
					return "0";
				case "SUBSCRIBEMARKETDATA":		Data.MarketData.Subscribe(args[1], true); return "0";
				case "UNSUBSCRIBEMARKETDATA":	Data.MarketData.Subscribe(args[1], false); return "0";
				case "GETVALUE":				return GetValue(args[1]);
			}
			// as an instruction file is processed: on the program's thread
			Globals.SynchronizeInvoke.Invoke(new Connection.WorkerArgs1(delegate(object oif) { AutoTrade.ProcessOif((string) oif); }), new object[] { line });
			return "0";
		}

		private void Serve(System.Net.Sockets.TcpClient client)
		{
			using (client)
			using (StreamReader reader = new StreamReader(client.GetStream()))
			using (StreamWriter writer = new StreamWriter(client.GetStream()))
				try
				{
					for (string line = reader.ReadLine(); line != null; line = reader.ReadLine())
					{
						string reply;
						try { reply = Process(line); }
						catch (Exception ex) { reply = "-1 " + ex.Message; }
						writer.WriteLine(reply);
						writer.Flush();
					}
				}
				catch (IOException) {}
		}

		public string GetValue(string key)
		{
			lock (values)
				return (string) values[key];
		}

		public void SetValue(string key, string value)
		{
			lock (values)
				values[key] = value;
		}
	}
}
