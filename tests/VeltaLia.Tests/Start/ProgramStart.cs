using System;
using System.Collections;
using System.Reflection;
using System.Windows.Forms;
using VeltaLia.Cbi;
using VeltaLia.Gui;
using VeltaLia.Tests.Gui;

namespace VeltaLia.Tests.Start
{
	/// <summary>
	/// The program's start, once a test run: VeltaLia.Core.exe's Main, run on the program's UI
	/// thread (TestEnvironment's) after the tests' user folder and database are set up; its
	/// message loop runs there until the Control Center closes.
	/// </summary>
	internal static class ProgramStart
	{
		private static ControlCenterForm controlCenter;
		private static Exception failed;

		/// <summary>The Getting Started window open once Main has shown the Control Center.</summary>
		public static GettingStarted GettingStartedAtStart;

		/// <summary>The connections listed, with their status, for a failing test's message.</summary>
		public static string Connections()
		{
			string text = string.Empty;
			lock (global::VeltaLia.Cbi.Globals.Connections)
				foreach (Connection connection in global::VeltaLia.Cbi.Globals.Connections)
					text += connection.Name + ": " + connection.Status + "; ";
			return text;
		}

		public static ControlCenterForm ControlCenter
		{
			get
			{
				lock (typeof(ProgramStart))
				{
					if (controlCenter != null)
						return controlCenter;
					if (failed != null)
						throw new Exception("the start failed before", failed);
					TestEnvironment.Start();
					// A fresh process has read no workspace yet: the screens of earlier tests have.
					SortedList workspaces = (SortedList) typeof(WorkspaceOptions).GetProperty("Filename2Document", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
					lock (workspaces)
						workspaces.Clear();

					Exception error = null;
					MethodInfo main = typeof(global::VeltaLia.Cbi.Core).Assembly.EntryPoint;
					global::VeltaLia.Cbi.Globals.SynchronizeInvoke.AsyncInvoke(new MethodInvoker(delegate
					{
						try { main.Invoke(null, new object[0]); }
						catch (Exception ex) { error = ex; }
					}), new object[0]);
					if (!TestEnvironment.WaitFor(() => error != null || (global::VeltaLia.Gui.Globals.MainForm is ControlCenterForm && global::VeltaLia.Gui.Globals.MainForm.Visible), 30000))
					{
						string forms = string.Empty;
						failed = new TimeoutException();
						TestEnvironment.OnUiThread(delegate { foreach (Form form in Application.OpenForms) forms += form.GetType().Name + (form.Visible ? "+" : "-") + (form.Modal ? "m " : " "); });
						throw new TimeoutException("the Control Center did not open: " + global::VeltaLia.Gui.Globals.MainForm + "; " + forms);
					}
					if ((failed = error) != null)
						throw new Exception("Main: " + error.InnerException.Message, error.InnerException);
					GettingStartedAtStart = GettingStarted.Current;
					// The tests after this one run the news timer and read the install folder for
					// themselves: the start's news timer stops, its install folder is read again.
					((System.Timers.Timer) main.DeclaringType.GetField("newsTimer", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Stop();
					typeof(global::VeltaLia.Cbi.Core).GetField("installDir", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, string.Empty);
					return controlCenter = (ControlCenterForm) global::VeltaLia.Gui.Globals.MainForm;
				}
			}
		}

		/// <summary>
		/// Runs a test's steps on the UI thread (Ui.Run) once the program has started; the
		/// simulated feeds are disconnected after, as other tests connect their own.
		/// </summary>
		public static void Run(Action action)
		{
			ControlCenterForm started = ControlCenter;
			try { Ui.Run(action); }
			finally { Ui.Run(DisconnectSimulators); }
		}

		/// <summary>
		/// Connects the simulated feed afresh from File > Connect (after File > Disconnect of the
		/// simulated feeds earlier tests left connected); returns it once Sim101 is there.
		/// </summary>
		public static Connection ConnectSimulator()
		{
			// the simulated feed's connection, as the connection wizard adds it
			if (global::VeltaLia.Cbi.Globals.ConnectOptions.FindByName("Simulated Data Feed") == null)
			{
				SimulatorOptions options = new SimulatorOptions();
				options.Name = "Simulated Data Feed";
				global::VeltaLia.Cbi.Globals.ConnectOptions.Add(options);
				new ConfigSerializer(new string[] { "Options", "ConnectOptions" }, global::VeltaLia.Cbi.Globals.ConnectOptions).Serialize();
			}

			DisconnectSimulators();
			Click("File", "Connect", "Simulated Data Feed");
			Connection connection = null;
			if (!Ui.Until(() => (connection = global::VeltaLia.Cbi.Globals.Connections.GetConnectionByName("Simulated Data Feed")) != null
				&& connection.Status == ConnectionStatus.Connected && connection.Accounts.FindByName(Connection.SimulationAccountName) != null, 10000))
				throw new TimeoutException("connect: " + Connections());
			return connection;
		}

		/// <summary>Disconnects the simulated feeds from File > Disconnect.</summary>
		internal static void DisconnectSimulators()
		{
			for (int left; (left = Simulators().Count) > 0; )
			{
				Click("File", "Disconnect", ((Connection) Simulators()[0]).Name);
				if (!Ui.Until(() => Simulators().Count < left, 10000))
					throw new TimeoutException("disconnect: " + Connections());
			}
		}

		private static ArrayList Simulators()
		{
			ArrayList simulators = new ArrayList();
			lock (global::VeltaLia.Cbi.Globals.Connections)
				foreach (Connection connection in global::VeltaLia.Cbi.Globals.Connections)
					if (connection.Options.Provider == Provider.Simulator)
						simulators.Add(connection);
			return simulators;
		}

		/// <summary>Clicks a menu item of the Control Center by its texts, opening each menu on the way.</summary>
		public static void Click(params string[] path)
		{
			ToolStripItemCollection items = ControlCenter.MainMenuStrip.Items;
			ToolStripMenuItem item = null, root = null;
			foreach (string text in path)
			{
				// a menu opens afresh, so that its opening fills it as it is now
				if (item != null)
				{
					item.HideDropDown();
					item.ShowDropDown();
				}
				item = null;
				foreach (ToolStripItem candidate in items)
					if (candidate.Text == text)
						item = (ToolStripMenuItem) candidate;
				if (item == null)
					throw new ArgumentException("no menu item " + text);
				items = item.DropDownItems;
				root = root ?? item;
			}
			if (!item.Enabled)
				throw new ArgumentException("menu item " + item.Text + " disabled");
			item.PerformClick();
			root.HideDropDown();
		}
	}
}
