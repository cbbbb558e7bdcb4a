using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Threading;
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
		/// <summary>
		/// Calls the internal Db.Globals method that takes these arguments.
		/// </summary>
		private static object Call(string name, params object[] args)
		{
			foreach (MethodInfo method in typeof(DbGlobals).GetMethods(BindingFlags.Static | BindingFlags.NonPublic))
				if (method.Name == name && method.GetParameters().Length == args.Length)
					try { return method.Invoke(null, args); }
					catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
			throw new MissingMethodException(name);
		}

		/// <summary>
		/// Queues a job of the job thread, as the screen or the connection that makes it does.
		/// </summary>
		private static void NewJob(string job, object arg)
		{
			Call("NewJob", Activator.CreateInstance(typeof(DbGlobals).Assembly.GetType("VeltaLia.Db." + job), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { arg }, null));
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
			string name = TestEnvironment.DbName.Replace("veltalia_test", "veltalia_t11");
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
				setting.InnerText = TestEnvironment.DbConnectionString.Replace(TestEnvironment.DbName, name);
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
	
		[Fact]
		public void JobThreadWritesOrderExecutionAccountAndMasterInstrument()
		{
			Connection connection	= SimulationTests.Connect();
			Account account			= connection.Accounts.FindByName(Connection.SimulationAccountName);
			Instrument instrument	= SimulationTests.Instrument("YM 06-27", 45000);
			Order order				= SimulationTests.Submit(account, instrument, OrderAction.Sell, OrderType.Market, 0);
			Assert.True(TestEnvironment.WaitFor(() => order.OrderState == OrderState.Filled), "order " + order.OrderState);

			Assert.True(TestEnvironment.WaitFor(() => Count("select count(*) from nt_execution where orderid = '" + order.OrderId + "'") == 1), "execution");
			Assert.True(TestEnvironment.WaitFor(() => Count("select orderstate from nt_order where token = '" + order.Token + "'") == (int) OrderState.Filled), "order state");
			Assert.True(Count("select count(*) from nt_orderhistory where orderref = '" + order.Token + "'") >= 3);	// submitted, working, filled

			Execution execution = null;
			foreach (Execution e in account.Executions)
				if (e.OrderId == order.OrderId)
					execution = e;
			execution.Commission = 4.5;
			NewJob("ExecutionUpdateJob", execution);
			instrument.MasterInstrument.Description = "Dow t11";
			NewJob("MasterInstrumentUpdateJob", instrument.MasterInstrument);
			TestEnvironment.OnUiThread(delegate { account.SimulationReset(false); });	// saves the account with its positions
			Assert.True(TestEnvironment.WaitFor(() => Count("select count(*) from nt_masterinstrument where description = 'Dow t11'") == 1), "master instrument");
			Assert.Equal(4.5, Convert.ToDouble(DbGlobals.Engine.ExecuteScalar("select commission from nt_execution where token = '" + execution.Token + "'")));
			Assert.Equal((int) MarketPosition.Short, Count("select marketposition from nt_execution where token = '" + execution.Token + "'"));
			Assert.Contains("<PositionInstrument>YM 06-27 Globex</PositionInstrument>", System.Text.Encoding.Unicode.GetString((byte[]) DbGlobals.Engine.ExecuteScalar("select userdata from nt_account where name = '" + Connection.SimulationAccountName + "'")));
		}
	
		/// <summary>
		/// A job written at once while the database lock is held, as Recover writes a finished ATM
		/// strategy on a reconnect, with the job thread holding a batch it took from the queue and
		/// another job queued behind it: the job thread gets the lock to write its batch, takes the
		/// queue, and the job is written.
		/// </summary>
		[Fact]
		public void JobWrittenAtOnceUnderTheDatabaseLockLetsTheJobThreadWriteItsBatch()
		{
			Connection connection	= SimulationTests.Connect();
			Account account			= connection.Accounts.FindByName(Connection.SimulationAccountName);
			FieldInfo batch			= typeof(DbGlobals).GetField("jobs2Process", BindingFlags.Static | BindingFlags.NonPublic);
			Thread recover			= new Thread(() =>
			{
				lock (DbGlobals.Engine)
				{
					NewJob("AccountUpdateJob", account);
					while (((Array) batch.GetValue(null)).Length == 0)	// the job thread has a batch and waits for the lock
						Thread.Sleep(10);
					NewJob("AccountUpdateJob", account);
					Call("NewJob", Activator.CreateInstance(typeof(DbGlobals).Assembly.GetType("VeltaLia.Db.AccountUpdateJob"), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { account }, null), true);
				}
			});
			recover.Start();
			bool written = recover.Join(20000);
			if (!written)
				recover.Abort();	// gives the lock back to the tests after
			Assert.True(written, "the job written at once waits for the job thread, which waits for the lock");
		}
	
		/// <summary>
		/// Executions the broker reports that the database lacks are written with their entry,
		/// exit and running position taken from the stored ones, and the account's executions are
		/// read back from the database.
		/// </summary>
		[Fact]
		public void RecoverWritesTheBrokersNewExecutionsOnTopOfTheStoredOnes()
		{
			Connection connection	= SimulationTests.Connect();
			Account account			= connection.Accounts.FindByName(Connection.SimulationAccountName);
			Instrument instrument	= SimulationTests.Instrument("TF 06-27", 2000);
			Execution buy			= new Execution("t11-1", account, instrument, Exchange.Nybot, connection.Now, MarketPosition.Long, "t11-o1", 2, 2000);
			Execution sell			= new Execution("t11-2", account, instrument, Exchange.Nybot, connection.Now.AddSeconds(1), MarketPosition.Short, "t11-o2", 3, 2001);

			TestEnvironment.OnUiThread(delegate { account.Executions.Add(buy); Call("Recover", account); });
			TestEnvironment.OnUiThread(delegate { account.Executions.Add(sell); Call("Recover", account); });

			Assert.Equal(2, Count("select pos from nt_execution where executionid = 't11-1'"));
			Assert.Equal(1, Count("select entry from nt_execution where executionid = 't11-1'"));
			Assert.Equal(-1, Count("select pos from nt_execution where executionid = 't11-2'"));
			Assert.Equal(2, Count("select entry + ext from nt_execution where executionid = 't11-2'"));
			Assert.NotNull(account.Executions.FindByExecId("t11-1"));
			Assert.NotNull(account.Executions.FindByExecId("t11-2"));
		}
	
		/// <summary>
		/// A broker's sell of 3 on a stored long of 5 (fills of 3 and 2) is an exit only: it is
		/// weighed against the position, not against the last fill.
		/// </summary>
		[Fact]
		public void RecoverTakesAPartialExitAsAnExitOnly()
		{
			Connection connection	= SimulationTests.Connect();
			Account account			= connection.Accounts.FindByName(Connection.SimulationAccountName);
			Instrument instrument	= SimulationTests.Instrument("NQ 12-27", 20000);
			int n = 0;
			foreach (MarketPosition side in new[] { MarketPosition.Long, MarketPosition.Long, MarketPosition.Short })
			{
				Execution execution = new Execution("t12-" + ++n, account, instrument, Exchange.Globex, connection.Now.AddSeconds(n), side, "t12-o" + n, n == 2 ? 2 : 3, 20000);
				TestEnvironment.OnUiThread(delegate { account.Executions.Add(execution); Call("Recover", account); });
			}

			Assert.Equal(2, Count("select pos from nt_execution where executionid = 't12-3'"));
			Assert.Equal(1, Count("select ext from nt_execution where executionid = 't12-3'"));
			Assert.Equal(0, Count("select entry from nt_execution where executionid = 't12-3'"));
		}

		/// <summary>
		/// Repair (which compacts where the provider can) rebuilds the running positions of the
		/// stored executions, which the live fills leave unset.
		/// </summary>
		[Fact]
		public void RepairRebuildsTheRunningPositionsOfStoredExecutions()
		{
			Connection connection	= SimulationTests.Connect();
			Account account			= connection.Accounts.FindByName(Connection.SimulationAccountName);
			Instrument instrument	= SimulationTests.Instrument("ZB 06-27", 110);
			Order first				= SimulationTests.Submit(account, instrument, OrderAction.SellShort, OrderType.Market, 0);
			Assert.True(TestEnvironment.WaitFor(() => first.OrderState == OrderState.Filled), "order " + first.OrderState);
			Order second			= SimulationTests.Submit(account, instrument, OrderAction.SellShort, OrderType.Market, 0);
			Assert.True(TestEnvironment.WaitFor(() => Count("select count(*) from nt_execution where orderid = '" + second.OrderId + "'") == 1), "execution");

			bool repaired = false;
			TestEnvironment.OnUiThread(delegate { repaired = (bool) Call("DoRepairDB", false); });
			Assert.True(repaired);
			Assert.Equal(-1, Count("select pos from nt_execution where orderid = '" + first.OrderId + "'"));
			Assert.Equal(-2, Count("select pos from nt_execution where orderid = '" + second.OrderId + "'"));
		}
	}
}
