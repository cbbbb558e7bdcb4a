using System;
using System.Collections;
using System.IO;
using System.Reflection;
using VeltaLia.Cbi;
using VeltaLia.Tests.Core;
using Xunit;
using DbGlobals = VeltaLia.Db.Globals;

namespace VeltaLia.Tests.Db
{
	/// <summary>
	/// The program's database on MariaDB, through Db.Globals and its job thread.
	/// </summary>
	public class DbTests
	{
		private static object Call(string name, params object[] args)
		{
			try { return typeof(DbGlobals).GetMethod(name, BindingFlags.Static | BindingFlags.NonPublic, null, Array.ConvertAll(args, a => a.GetType() == typeof(Account) ? typeof(Account) : a.GetType().GetInterface("IJob") ?? a.GetType()), null).Invoke(null, args); }
			catch (TargetInvocationException e) { throw e.InnerException; }
		}

		private static object Job(string name, object arg)
		{
			return Activator.CreateInstance(typeof(DbGlobals).Assembly.GetType("VeltaLia.Db." + name), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { arg }, null);
		}

		private static int Count(string sql)
		{
			return Convert.ToInt32(DbGlobals.Engine.ExecuteScalar(sql));
		}

		/// <summary>
		/// Starts the program's database on a new MariaDB database twice (a first and a second
		/// start), then returns to the tests' database with its caches as they were.
		/// </summary>
		[Fact]
		public void NewDatabaseIsUpgradedAndInitializedOnceAcrossTwoStarts()
		{
			TestEnvironment.Start();
			const string name = "veltalia_t11";
			using (var connection = new MySql.Data.MySqlClient.MySqlConnection("Server=127.0.0.1;Port=3306;Uid=veltalia;Pwd=veltalia"))
			{
				connection.Open();
				new MySql.Data.MySqlClient.MySqlCommand("DROP DATABASE IF EXISTS " + name + "; CREATE DATABASE " + name, connection).ExecuteNonQuery();
			}
			using (Stream resource = typeof(DbGlobals).Assembly.GetManifestResourceStream("VeltaLia.Db.Instruments.txt"))
			using (FileStream file = File.Create(Cbi.Core.DbDir + "Instruments.txt"))
				resource.CopyTo(file);

			string[] statics = { "Db.Globals.engine", "Cbi.Instrument.cache", "Cbi.Instrument.cacheLoaded", "Cbi.InstrumentList.cache", "Cbi.InstrumentList.cacheLoaded", "Cbi.MasterInstrument.cache", "Cbi.MasterInstrument.cacheLoaded" };
			FieldInfo[] fields = Array.ConvertAll(statics, s => typeof(DbGlobals).Assembly.GetType("VeltaLia." + s.Substring(0, s.LastIndexOf('.'))).GetField(s.Substring(s.LastIndexOf('.') + 1), BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public));
			object[] saved = Array.ConvertAll(fields, f => f.GetValue(null));
			var setting = Cbi.Core.ConfigFile["VeltaLia"]["Db"]["ConnectionString"];
			try
			{
				setting.InnerText = TestEnvironment.DbConnectionString.Replace("veltalia_test", name);
				DbGlobals.Reset();
				int[] versions = (int[]) typeof(DbGlobals).GetField("versions", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
				Assert.NotNull(DbGlobals.Engine);
				Assert.Equal(versions.Length, Count("select count(*) from nt_version"));
				Assert.Equal(0, Count("select count(*) from nt_order"));	// every table of the last version is there
				Assert.Equal(50, MasterInstrument.GetObject("ES", InstrumentType.Future).PointValue);
				Assert.NotNull(Instrument.GetObject("FDAX 03-27"));
				Assert.Equal(6, InstrumentList.GetObject("Futures").Instruments.Count);
				Assert.False(File.Exists(Cbi.Core.DbDir + "Instruments.txt"));
				Assert.Equal(3, Count("select count(*) from nt_account"));

				DbGlobals.Reset();	// the second start
				Assert.NotNull(DbGlobals.Engine);
				foreach (string account in new string[] { Connection.BacktestAccountName, Connection.ReplayAccountName, Connection.SimulationAccountName })
					Assert.Equal(1, Count("select count(*) from nt_account where name = '" + account + "'"));
			}
			finally
			{
				setting.InnerText = TestEnvironment.DbConnectionString;
				DbGlobals.Reset();
				for (int i = 0; i < fields.Length; i++)
					fields[i].SetValue(null, saved[i]);
			}
		}
	}
}
