using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using MySql.Data.MySqlClient;
using VeltaLia.Cbi;

// The core keeps its state in statics (Globals, Db, connections): its tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace VeltaLia.Tests
{
	/// <summary>
	/// The shared start of every test, done as the program's start does it: the user data folder
	/// (Cbi.Core.UserDataDir, under the temporary HOME that the csproj's obj/test.runsettings
	/// sets) emptied, Config.xml pointing the database at veltalia_test_N on this machine's
	/// MariaDB, the instrument list in the db folder, Cbi.Globals.SynchronizeInvoke made on a
	/// thread that pumps messages, and automated trading started there. Call Start() first.
	/// </summary>
	public static class TestEnvironment
	{
		/// <summary>
		/// veltalia_test_&lt;the HOME folder's number&gt;: each checkout's tests have their own database.
		/// </summary>
		public static readonly string DbName = "veltalia_test_" + Path.GetFileName(Environment.GetEnvironmentVariable("HOME")).Replace("veltalia-tests-", string.Empty).Replace('-', '_');
		public static readonly string DbConnectionString = "Server=127.0.0.1;Port=3306;Database=" + DbName + ";Uid=veltalia;Pwd=veltalia";
		private static bool started;

		/// <summary>
		/// The last exception the UI thread's message loop met (Ui.Run fails the test running with
		/// it). Unhandled, Mono's loop closes every window and ends, and the tests after wait on it.
		/// </summary>
		public static Exception UiException;

		public static string UserDataDir
		{
			get { return global::VeltaLia.Cbi.Core.UserDataDir.Replace('\\', '/'); }
		}

		public static void Start()
		{
			lock (typeof(TestEnvironment))
			{
				if (started)
					return;
				// obj/test.runsettings sets HOME to a temporary folder: never empty a real user's folder.
				if (!UserDataDir.StartsWith(Path.GetTempPath()))
					throw new InvalidOperationException("The user data folder is not a temporary one (run through obj/test.runsettings): " + UserDataDir);
				if (Directory.Exists(UserDataDir))
					Directory.Delete(UserDataDir, true);

				using (MySqlConnection connection = new MySqlConnection("Server=127.0.0.1;Port=3306;Uid=veltalia;Pwd=veltalia"))
				{
					connection.Open();
					// A fresh database for a fresh user folder: the program creates its tables on first use.
					new MySqlCommand("DROP DATABASE IF EXISTS " + DbName + "; CREATE DATABASE " + DbName, connection).ExecuteNonQuery();
				}
				new ConfigSerializer(new string[] { "Db", "Provider" }, "MySql").Serialize();
				new ConfigSerializer(new string[] { "Db", "ConnectionString" }, DbConnectionString).Serialize();
				// The simulated feed's one-time warning, answered as the user answers it.
				new ConfigSerializer(new string[] { "Message", "Id" }, "47C765E4-5D02-4bf0-BC9B-7BDD5DC49228").Serialize();

				Directory.CreateDirectory(global::VeltaLia.Cbi.Core.DbDir);
				using (Stream resource = typeof(global::VeltaLia.Cbi.Core).Assembly.GetManifestResourceStream("VeltaLia.Db.Instruments.txt"))
				using (FileStream file = File.Create(global::VeltaLia.Cbi.Core.DbDir + "Instruments.txt"))
					resource.CopyTo(file);

				Application.ThreadException += (sender, e) => UiException = e.Exception;
				// Adapters hand their events to Globals.SynchronizeInvoke, the UI thread of the program.
				ManualResetEvent ready = new ManualResetEvent(false);
				// Automated trading watches the connections from the start (its setting read there).
				Thread ui = new Thread(() => { SynchronizeInvoke unused = global::VeltaLia.Cbi.Globals.SynchronizeInvoke; bool enabled = AutoTrade.Enabled; ready.Set(); Application.Run(); });
				ui.IsBackground = true;
				ui.SetApartmentState(ApartmentState.STA);
				ui.Start();
				ready.WaitOne();

				if (global::VeltaLia.Db.Globals.Engine == null)
					throw new InvalidOperationException("Db.Globals.Engine is null: " + DbConnectionString);
				started = true;
			}
		}

		/// <summary>
		/// Returns once the events handed to Globals.SynchronizeInvoke before this call are processed.
		/// </summary>
		public static void Flush()
		{
			global::VeltaLia.Cbi.Globals.SynchronizeInvoke.Invoke(new MethodInvoker(delegate { }), new object[0]);
		}

		/// <summary>
		/// Runs the action on the program's UI thread (Globals.SynchronizeInvoke), as a menu would.
		/// </summary>
		public static void OnUiThread(MethodInvoker action)
		{
			global::VeltaLia.Cbi.Globals.SynchronizeInvoke.Invoke(action, new object[0]);
		}

		/// <summary>
		/// Waits up to the timeout for the condition, processing the UI thread's events meanwhile.
		/// </summary>
		public static bool WaitFor(Func<bool> condition, int milliseconds = 5000)
		{
			DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
			while (true)
			{
				Flush();
				if (condition())
					return true;
				if (DateTime.Now > end)
					return false;
				Thread.Sleep(20);
			}
		}
	}
}
