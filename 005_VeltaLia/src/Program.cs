#region Using declarations
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using VeltaLia.Cbi;
using VeltaLia.Gui;
#endregion

namespace VeltaLia
{
	/// <summary>
	/// The program's start: the user data folder and Config.xml, the database, the hot keys, the
	/// workspaces (which create the Control Center) and the message loop. The Control Center's
	/// closing runs the shutdown.
	/// </summary>
	internal static class Program
	{
		private static System.Timers.Timer newsTimer;

		[STAThread]
		private static void Main()
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);

			// Events of the adapters are marshalled to the thread that first asks for this.
			SynchronizeInvoke synchronizeInvoke = Cbi.Globals.SynchronizeInvoke;
			// Workspaces name the assembly of each form they restore.
			Cbi.Globals.Assemblies[typeof(Program).Assembly.GetName().Name] = typeof(Program).Assembly;

			if (!File.Exists(Core.UserDataDir + "Config.xml"))
				WriteDefaults();
			// An installed copy finds its folder (Core.InstallDir) in the registry; a run where it
			// was built registers the folder above its own, where the registry can be written, and
			// reads it at once (the machine has one registry, which another copy may write next).
			try
			{
				using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey((Core.Is64Bit ? @"SOFTWARE\Wow6432Node" : "SOFTWARE") + @"\VeltaLia\VeltaLia 7"))
					key.SetValue("InstallDir", Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\')) + Path.DirectorySeparatorChar);
				string installDir = Core.InstallDir;
			}
			catch (UnauthorizedAccessException) {}
			Directory.CreateDirectory(Core.UserDataDir + "workspaces");
			Directory.CreateDirectory(Core.UserDataDir + "tmp");
			Directory.CreateDirectory(Core.UserDataDir + "trace");
			// the trace (of the levels Config.xml sets) goes to trace\trace.yyyyMMdd.txt from here on
			TraceListener.traceListener = new TraceListener();

			License.Verify();
			if (Db.Globals.Engine == null)
				return;

			// Cbi.Globals.Assemblies holds the custom assembly of the last compile of the user's
			// scripts; a fresh folder compiles the shipped ones.
			if (!File.Exists(Core.UserDataDir + "bin\\Custom\\VeltaLia.Custom.dll"))
				Code.Compiler.Compile(false, false, null);

			Data.HotKeyMessageFilter.ApplicationStart();
			new Code.OutputWindow();
			Gui.Globals.AlertWindow = new Gui.AlertWindow();
			// the data box every chart registers with (the Strategy Analyzer's performance chart too)
			new Gui.Chart.ChartDataBox();
			RestoreWorkspaces();
			Gui.Globals.ApplicationStarted = true;

			// Automated trading reads its option, watches its folder and takes its clients' calls; the SMTP order server and the news run as set.
			if (AutoTrade.Enabled)
				Cbi.Globals.AtiServer.Connect();
			if (Server.SmtpServer.Enabled)
			{
				Server.SmtpServer smtpServer = new Server.SmtpServer();
				smtpServer.Connect();
				// the exit stops it (its thread, aborted at shutdown, logged a failure and waited 10 s to start again)
				Gui.Globals.MainForm.FormClosing += delegate { if (Gui.Globals.ApplicationExiting) smtpServer.Close(); };
			}
			// a data server licence runs the data server and shows its window
			if (License.IsServer)
			{
				Gui.Globals.ServerControlCenter	= new Server.ServerControlCenter();
				Cbi.Globals.DataServer			= new Server.DataServer();
				Cbi.Globals.DataServer.Connect();
				Gui.Globals.ServerControlCenter.Show();
			}
			newsTimer = new System.Timers.Timer(60000);
			newsTimer.Elapsed += Data.NewsEventArgs.OnNewsTimerElapsed;
			newsTimer.Start();

			foreach (ConnectOptions options in Cbi.Globals.ConnectOptions)
				if (options.ConnectOnStartup)
					try { Connection.Connect(options); }
					catch (Exception ex) { LogEventArgs.ProcessEventArgs(new LogEventArgs(ex.Message, LogLevel.Alert, LogCategory.Connection)); }

			// Getting Started opens at each start until its "Do not show again" is checked (UI.xml).
			XmlElement gettingStarted = Gui.Globals.UIFile[Cbi.Globals.ProductName]["GettingStarted"];
			if (gettingStarted == null || gettingStarted["DontShowAgain"] == null || gettingStarted["DontShowAgain"].InnerText != bool.TrueString)
				new GettingStarted().Show();

			Application.Run(Gui.Globals.MainForm);
		}

		/// <summary>
		/// Opens the workspaces _Workspaces.xml lists and switches to its active one; a fresh user
		/// folder gets Untitled1 and a new Control Center.
		/// </summary>
		private static void RestoreWorkspaces()
		{
			XmlDocument	document	= WorkspaceOptions.GetWorkspacesDocument();
			string		dir			= Core.UserDataDir + "workspaces\\";
			string		active		= WorkspaceOptions.GetCurrentFilename();

			if (document[Cbi.Globals.ProductName]["Forms"] == null)
				document[Cbi.Globals.ProductName].AppendChild(document.CreateElement("Forms"));
			if (document[Cbi.Globals.ProductName]["ActiveWorkspace"] != null)
				active = dir + document[Cbi.Globals.ProductName]["ActiveWorkspace"].InnerText;

			ArrayList files = new ArrayList();
			if (document[Cbi.Globals.ProductName]["Workspaces"] != null)
				foreach (XmlNode node in document[Cbi.Globals.ProductName]["Workspaces"])
					if (File.Exists(dir + node.InnerText))
						files.Add(dir + node.InnerText);
			foreach (string file in files)
				WorkspaceOptions.OpenWorkspace(file, false);

			if (!WorkspaceOptions.Filename2Document.Contains(active))
				WorkspaceOptions.OpenWorkspace(active, false);
			WorkspaceOptions.SwitchWorkspace(active, false);
		}

		/// <summary>
		/// Config.xml of a fresh user folder: the database on this machine's MariaDB, the
		/// simulated data feed, the external data feed and market replay; and the instrument list
		/// that Db.Globals.Init imports once.
		/// </summary>
		private static void WriteDefaults()
		{
			new ConfigSerializer(new string[] { "Db", "Provider" }, "MySql").Serialize();
			new ConfigSerializer(new string[] { "Db", "ConnectionString" }, "Server=127.0.0.1;Port=3306;Database=veltalia;Uid=veltalia;Pwd=veltalia").Serialize();

			SimulatorOptions simulator = new SimulatorOptions();
			simulator.Name = "Simulated Data Feed";
			Cbi.Globals.ConnectOptions = new ConnectOptionsCollection();
			Cbi.Globals.ConnectOptions.Add(simulator);
			// the connections the wizard leaves out: the feed of the ATI's clients and market replay
			ExternalOptions external = new ExternalOptions();
			external.Name = "External Data Feed";
			Cbi.Globals.ConnectOptions.Add(external);
			ReplayOptions replay = new ReplayOptions();
			replay.Name = "Market Replay";
			Cbi.Globals.ConnectOptions.Add(replay);
			new ConfigSerializer(new string[] { "Options", "ConnectOptions" }, Cbi.Globals.ConnectOptions).Serialize();
			// the news feeds' hosts: the RSS feeds on this machine
			foreach (string host in new string[] { "finance.yahoo.com", "finance.google.com", "www.economicnews.ca", "feeds.dailyfx.com" })
				new ConfigSerializer(new string[] { "Servers", host }, "127.0.0.1:8780").Serialize();

			// the script templates the program ships, into the user's script folder
			string templates = AppDomain.CurrentDomain.BaseDirectory + "Custom";
			if (Directory.Exists(templates))
				foreach (string file in Directory.GetFiles(templates, "*.cs", SearchOption.AllDirectories))
				{
					string target = Core.UserDataDir + "bin\\Custom\\" + file.Substring(templates.Length + 1);
					Directory.CreateDirectory(Path.GetDirectoryName(target));
					File.Copy(file, target, false);
				}

			Directory.CreateDirectory(Core.DbDir);
			// the bars folders, which the Historical Data Manager lists, the bars cache and the recordings
			foreach (string period in new string[] { "day", "minute", "tick", "cache", "data" })
				Directory.CreateDirectory(Core.DbDir + period);
			if (!File.Exists(Core.DbDir + "Instruments.txt"))
				using (Stream resource = Assembly.GetExecutingAssembly().GetManifestResourceStream("VeltaLia.Db.Instruments.txt"))
				using (FileStream file = File.Create(Core.DbDir + "Instruments.txt"))
					resource.CopyTo(file);
		}
	}
}
