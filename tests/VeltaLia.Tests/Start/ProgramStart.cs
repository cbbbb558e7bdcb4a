using System;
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
	/// message loop runs there until the Control Center closes. The user folder has the simulated
	/// feed's connection, as the connection wizard adds it.
	/// </summary>
	internal static class ProgramStart
	{
		private static ControlCenterForm controlCenter;

		public static ControlCenterForm ControlCenter
		{
			get
			{
				lock (typeof(ProgramStart))
				{
					if (controlCenter != null)
						return controlCenter;
					TestEnvironment.Start();
					if (global::VeltaLia.Cbi.Globals.ConnectOptions.FindByName("Simulated Data Feed") == null)
					{
						SimulatorOptions options = new SimulatorOptions();
						options.Name = "Simulated Data Feed";
						global::VeltaLia.Cbi.Globals.ConnectOptions.Add(options);
						new ConfigSerializer(new string[] { "Options", "ConnectOptions" }, global::VeltaLia.Cbi.Globals.ConnectOptions).Serialize();
					}

					Exception error = null;
					MethodInfo main = typeof(global::VeltaLia.Cbi.Core).Assembly.EntryPoint;
					global::VeltaLia.Cbi.Globals.SynchronizeInvoke.AsyncInvoke(new MethodInvoker(delegate
					{
						try { main.Invoke(null, new object[0]); }
						catch (Exception ex) { error = ex; }
					}), new object[0]);
					if (!TestEnvironment.WaitFor(() => error != null || (global::VeltaLia.Gui.Globals.MainForm is ControlCenterForm && global::VeltaLia.Gui.Globals.MainForm.Visible), 30000))
						throw new TimeoutException("the Control Center did not open");
					if (error != null)
						throw new Exception("Main: " + error.InnerException.Message, error.InnerException);
					return controlCenter = (ControlCenterForm) global::VeltaLia.Gui.Globals.MainForm;
				}
			}
		}

		/// <summary>Runs a test's steps on the UI thread (Ui.Run) once the program has started.</summary>
		public static void Run(Action action)
		{
			ControlCenterForm started = ControlCenter;
			Ui.Run(action);
		}

		/// <summary>Clicks a menu item of the Control Center by its texts, opening each menu on the way.</summary>
		public static void Click(params string[] path)
		{
			ToolStripItemCollection items = ControlCenter.MainMenuStrip.Items;
			ToolStripMenuItem item = null, root = null;
			foreach (string text in path)
			{
				if (item != null)
					item.ShowDropDown();
				item = null;
				foreach (ToolStripItem candidate in items)
					if (candidate.Text == text)
						item = (ToolStripMenuItem) candidate;
				if (item == null)
					throw new ArgumentException("no menu item " + text);
				items = item.DropDownItems;
				root = root ?? item;
			}
			item.PerformClick();
			root.HideDropDown();
		}
	}
}
