using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using VeltaLia.Cbi;
using Globals = VeltaLia.Cbi.Globals;

namespace VeltaLia.Tests.Gui
{
	/// <summary>
	/// Runs a screen's test on an STA thread (as the program's UI thread), pumps its messages,
	/// and answers the message boxes it shows, keeping their texts.
	/// </summary>
	internal static class Ui
	{
		/// <summary>Texts of the message boxes closed by the last Run.</summary>
		public static readonly List<string> Messages = new List<string>();

		/// <summary>
		/// Runs the action on the program's UI thread (TestEnvironment's, to which the adapters hand
		/// their events), answering message boxes meanwhile.
		/// </summary>
		public static void Run(Action action)
		{
			TestEnvironment.Start();
			Exception error = null;
			Messages.Clear();
			TestEnvironment.UiException = null;
			global::VeltaLia.Cbi.Globals.SynchronizeInvoke.Invoke(new MethodInvoker(delegate
			{
				System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
				timer.Tick += delegate { CloseMessageBoxes(); };
				timer.Start();
				List<Form> before = new List<Form>(FormsOpen());
				try { action(); DisconnectAll(); }
				catch (Exception ex) { error = ex; }
				if (error == null)
					error = TestEnvironment.UiException;
				// a failed test's windows are closed: left open, a chart goes on painting and
				// updating for the tests after it, and its finalizer hangs the host's exit
				if (error != null)
					foreach (Form form in new List<Form>(FormsOpen()))
						if (!before.Contains(form) && form != global::VeltaLia.Gui.Globals.MainForm)
							try { form.Close(); }
							catch (Exception) { }
				timer.Dispose();
			}), new object[0]);
			if (error != null)
				throw new Exception(error.Message, error);
		}

		/// <summary>Pumps messages until the condition holds or the time is up.</summary>
		public static bool Until(Func<bool> condition, int milliseconds = 5000)
		{
			DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
			while (!condition())
			{
				if (DateTime.Now > end)
					return false;
				Application.DoEvents();
				Thread.Sleep(20);
			}
			return true;
		}

		/// <summary>With VELTALIA_SCREENSHOTS set to a folder, saves the screen there (xwd) to look at.</summary>
		public static void Capture(string name)
		{
			string folder = Environment.GetEnvironmentVariable("VELTALIA_SCREENSHOTS");
			if (string.IsNullOrEmpty(folder))
				return;
			Until(() => false, 500);
			System.Diagnostics.Process.Start("xwd", "-root -silent -out " + folder + "/" + name + ".xwd").WaitForExit();
		}

		/// <summary>A screen's control or member, by its field name.</summary>
		public static T Field<T>(object owner, string name)
		{
			for (Type type = owner.GetType(); type != null; type = type.BaseType)
			{
				FieldInfo field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly);
				if (field != null)
					return (T) field.GetValue(owner);
			}
			throw new MissingFieldException(owner.GetType().Name, name);
		}

		/// <summary>
		/// Connects the simulated data feed afresh (as the Control Center's File/Connect does), so
		/// that screens opened before see its accounts arrive; returns once Sim101 is there. The
		/// connections earlier tests left connected are disconnected first: screens take the first
		/// connection that offers an instrument.
		/// </summary>
		public static Connection ConnectSimulator()
		{
			DisconnectAll();
			SimulatorOptions options = new SimulatorOptions();
			options.Name = "Simulated Data Feed";
			Connection connection = Connection.Connect(options);
			if (!Until(() => connection.Status == ConnectionStatus.Connected && connection.Accounts.FindByName(Connection.SimulationAccountName) != null, 30000))
				throw new TimeoutException("connect: " + connection.Status + ", " + connection.Accounts.Count + " accounts");
			return connection;
		}

		/// <summary>Disconnects every connection that is not disconnected, and waits for it.</summary>
		private static void DisconnectAll()
		{
			List<Connection> connected = new List<Connection>();
			lock (Globals.Connections)
				foreach (Connection connection in Globals.Connections)
					if (connection.Status != ConnectionStatus.Disconnected)
						connected.Add(connection);
			foreach (Connection connection in connected)
				connection.Disconnect();
			if (!Until(() => connected.TrueForAll(c => c.Status == ConnectionStatus.Disconnected)))
				throw new TimeoutException("disconnect");
		}

		/// <summary>
		/// Message boxes are answered OK (their texts kept in Messages); other dialogs shown modal,
		/// such as the order confirmation, Yes.
		/// </summary>
		private static void CloseMessageBoxes()
		{
			foreach (Form form in new List<Form>(FormsOpen()))
				if (form.GetType().Name == "MessageBoxForm")
				{
					FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
					Messages.Add(text == null ? form.Text : (string) text.GetValue(form));
					form.DialogResult = DialogResult.OK;
					form.Close();
				}
				else if (form.Modal)
				{
					Messages.Add(form.Text);
					form.DialogResult = DialogResult.Yes;
				}
		}

		private static IEnumerable<Form> FormsOpen()
		{
			foreach (Form form in Application.OpenForms)
				yield return form;
		}
	}
}
