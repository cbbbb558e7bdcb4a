/*
 * Holds the single shared ObjectSpace for the trading database. On first access, the Engine getter
 * reads the provider from the config file, creates nt_version and runs Update for each version
 * that is missing. It then opens the full mapping, trims old order history and runs Init to import
 * Instruments.txt and create the special accounts. Writes either run at once through NewJob in a
 * serializable transaction, or wait in jobQueue for a background thread that merges them and runs
 * each batch together. Recover rebuilds an account by reconciling what the broker reports with
 * what the database holds, all under the Engine lock.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using VeltaLia.Cbi;
using Wilson.ORMapper;
using VeltaLia.Data;
using VeltaLia.Gui;
using CP = VeltaLia.Cbi.Provider;
using Exchange = VeltaLia.Cbi.Exchange;
using Instrument = VeltaLia.Cbi.Instrument;
using Provider = Wilson.ORMapper.Provider;
using Session = VeltaLia.Data.Session;

namespace VeltaLia.Db
{
	/// <summary>
	/// Every member is static. The Engine lock serializes database writes across the caller
	/// threads, the DB thread and Recover.
	/// </summary>
	public sealed class Globals
	{
		#region Private Properties

		/// <summary>
		/// When true, NewJob queues jobs for the background DB thread. When false, every job runs
		/// synchronously on the caller's thread.
		/// </summary>
		private static bool asyncJobs = true;
		/// <summary>
		/// Stays empty until the ConnectionString getter builds a SQL Server CE file path, or until
		/// the Engine getter copies a value from the config file. Reset empties it again, so the
		/// next access rebuilds it.
		/// </summary>
		internal static string connectionString = string.Empty;
		/// <summary>
		/// Set by the Engine getter from providerStr. Create and DropIndexCmd choose their SQL
		/// dialect from this value.
		/// </summary>
		internal static Dbms dbms = Dbms.SqlServerCe;
		/// <summary>
		/// Size of the SQL Server CE file in whole megabytes. ConnectionString measures it once and
		/// Reset clears it.
		/// </summary>
		internal static long dbFileSize;
		/// <summary>
		/// Thread that runs DBThreadProc. The first queued job creates it, and ApplicationExit
		/// aborts it and sets it back to null.
		/// </summary>
		private static Thread dbThread;
		/// <summary>
		/// Backing field of Engine. During start-up it holds temporary ObjectSpaces built on the
		/// empty and version mappings. Update cases 650 and 700 also swap it out for a while, so
		/// code reading the field directly may see one of those.
		/// </summary>
		internal static ObjectSpace engine;
		/// <summary>
		/// Cache that the Exchange2TimeZone getter fills once. Its own instance is used as the
		/// lock.
		/// </summary>
		private static Hashtable exchange2TimeZone = new Hashtable();
		/// <summary>
		/// Jobs added by NewJob that the DB thread has not yet taken. DBThreadProc removes them in
		/// batches while it holds the lock on this list.
		/// </summary>
		private static ArrayList jobQueue = new ArrayList();
		/// <summary>
		/// The batch the DB thread is running now. It is replaced by an empty array after each
		/// pass, and PendingJobs counts it together with the queue.
		/// </summary>
		private static IJob[] jobs2Process = new IJob[] {};
		private static CustomProvider mySqlProvider;
		/// <summary>
		/// Number of days of order history to keep. The Engine getter deletes older rows from
		/// nt_orderhistory at start-up.
		/// </summary>
		private static int orderHistoryMaintained = 30;
		/// <summary>
		/// Provider name that the config file can override. Only Access, MsSql, MySql and
		/// SqlServerCe are accepted; any other value makes the Engine getter fail.
		/// </summary>
		internal static string providerStr = "SqlServerCe";
        	private static CustomProvider sqlCeProvider;
		/// <summary>
		/// Monitor object the DB thread waits on while the queue is empty. NewJob pulses it, and
		/// ApplicationExit takes it before aborting the thread.
		/// </summary>
		private static object[] syncJobQueue = new object[] {};
        /// <summary>
        /// Every NewJob call locks this object. While a synchronous job waits for the queue to
        /// drain, no asynchronous job can be queued at the same time.
        /// </summary>
        internal static object[] syncNewJobs = new object[] { };
		/// <summary>
		/// Cache of TimeZoneInfo objects keyed by Windows zone id, filled on the first read of
		/// TimeZoneInfos.
		/// </summary>
		private static Hashtable timeZoneInfos = new Hashtable();
		/// <summary>
		/// Schema versions in the order they are applied. The Engine getter runs Update for each
		/// entry that has no nt_version row. A database whose highest version is above the last
		/// entry is refused.
		/// </summary>
		private static int[] versions = new int[] { 500, 501, 502, 600, 602, 603, 604, 605, 606, 607, 650, 651, 700, 701, 702, 703, 704, 705, 706, 707, 708, 709, 710, 711, 712 };

		#endregion

		#region Internal Methods

		/// <summary>
		/// Applies one schema step and records it in nt_version. Statements with %…% placeholders
		/// go through Create to get the dialect's types; plain statements go straight to
		/// Engine.ExecuteCommand. If a step throws, its version row is never written, so the step
		/// is tried again on the next start.
		/// </summary>
		internal static void Update(int version)
		{
			switch (version)
			{
				case 601:
					break;

				// Adds one column to orders. Rows that already exist keep a null value here,
				// because no update follows.
				case 600:
					Create("alter table nt_order add column submitiftouched %bit%");
					break;

				// Rebuilds the strategy tables so the single instrument column of nt_strategy
				// moves into the join table nt_strategy2instrument. Each table is first copied
				// into a _tmp table, then dropped, recreated and refilled from that copy.
				case 602:
					Create("create table nt_strategy_tmp(id %guid%,account %guid%,assembly %varchar%(250) not null,category %int%,classname %varchar%(250) not null,instrument %guid%,name %varchar%(50) not null,running %bit%,startedat datetime,stoppedat datetime,template %varchar%(50) not null,userdata %binary%)");
					Engine.ExecuteCommand("insert into nt_strategy_tmp(id, account, assembly, category, classname, instrument, name, running, startedat, stoppedat, template, userdata) select id, account, assembly, category, classname, instrument, name, running, startedat, stoppedat, template, userdata from nt_strategy");
					Create("create table nt_strategy2execution_tmp(execution %guid% not null,strategy %guid% not null)");
					Engine.ExecuteCommand("insert into nt_strategy2execution_tmp(execution, strategy) select execution, strategy from nt_strategy2execution");
					Create("create table nt_strategy2order_tmp(orderref %guid% not null,strategy %guid% not null)");
					Engine.ExecuteCommand("insert into nt_strategy2order_tmp(orderref, strategy) select orderref, strategy from nt_strategy2order");
					Create("create table nt_strategy2strategy_tmp(strategymaster %guid% not null,strategydetail %guid% not null)");
					Engine.ExecuteCommand("insert into nt_strategy2strategy_tmp(strategymaster, strategydetail) select strategymaster, strategydetail from nt_strategy2strategy");
					// MySql skips the explicit index drops before dropping a table. The other
					// dialects drop each index by name first.
					if (Dbms != Dbms.MySql)
						Create(DropIndexCmd("nt_strategy2execution", "nt_strategy2execution_i0"));
					// The link tables are dropped before nt_strategy because their foreign keys
					// reference it.
					Engine.ExecuteCommand("drop table nt_strategy2execution");
					if (Dbms != Dbms.MySql)
						Create(DropIndexCmd("nt_strategy2order", "nt_strategy2order_i0"));
					Engine.ExecuteCommand("drop table nt_strategy2order");
					if (Dbms != Dbms.MySql)
						Create(DropIndexCmd("nt_strategy2strategy", "nt_strategy2strategy_i0"));
					Engine.ExecuteCommand("drop table nt_strategy2strategy");
					if (Dbms != Dbms.MySql)
					{
						Create(DropIndexCmd("nt_strategy", "nt_strategy_i0"));
						Create(DropIndexCmd("nt_strategy", "nt_strategy_i1"));
					}
					Engine.ExecuteCommand("drop table nt_strategy");
					// The new nt_strategy has no instrument column and no foreign key to
					// nt_instrument.
					Create("create table nt_strategy(id %guid%,account %guid%,assembly %varchar%(250) not null,category %int%,classname %varchar%(250) not null,name %varchar%(50) not null,running %bit%,startedat datetime,stoppedat datetime,template %varchar%(50) not null,userdata %binary%,foreign key(account) references nt_account(id),primary key(id))");
					Create("create index nt_strategy_i0 on nt_strategy(name)");
					Create("create index nt_strategy_i1 on nt_strategy(template)");
					Engine.ExecuteCommand("insert into nt_strategy(id, account, assembly, category, classname, name, running, startedat, stoppedat, template, userdata) select id, account, assembly, category, classname, name, running, startedat, stoppedat, template, userdata from nt_strategy_tmp");
					// The child tables are recreated only after nt_strategy exists, because their
					// foreign keys point to it.
					Create("create table nt_strategy2execution(execution %guid% not null,strategy %guid% not null,primary key(strategy, execution),foreign key(execution) references nt_execution(token) on delete cascade,foreign key(strategy) references nt_strategy(id) on delete cascade)");
					Create("create index nt_strategy2execution_i0 on nt_strategy2execution(execution)");
					Engine.ExecuteCommand("insert into nt_strategy2execution(execution, strategy) select execution, strategy from nt_strategy2execution_tmp");
					Create("create table nt_strategy2instrument(instrument %guid% not null,strategy %guid% not null,primary key(strategy, instrument),foreign key(instrument) references nt_instrument(id) on delete cascade,foreign key(strategy) references nt_strategy(id) on delete cascade)");
                    Engine.ExecuteCommand("create index nt_strategy2instrument_i0 on nt_strategy2instrument(instrument)");
					// Each saved strategy yields one join row with its id and old instrument, so a
					// strategy with a null instrument would give a row that the not-null column
					// rejects.
					Engine.ExecuteCommand("insert into nt_strategy2instrument(strategy, instrument) select id, instrument from nt_strategy_tmp");                    
					Create("create table nt_strategy2order(orderref %guid% not null,strategy %guid% not null,primary key(strategy, orderref),foreign key(orderref) references nt_order(token) on delete cascade,foreign key(strategy) references nt_strategy(id) on delete cascade)");
					Create("create index nt_strategy2order_i0 on nt_strategy2order(orderref)");
					Engine.ExecuteCommand("insert into nt_strategy2order(orderref, strategy) select orderref, strategy from nt_strategy2order_tmp");
					Create("create table nt_strategy2strategy(strategymaster %guid% not null,strategydetail %guid% not null,primary key(strategymaster, strategydetail),foreign key(strategydetail) references nt_strategy(id) on delete cascade,foreign key(strategymaster) references nt_strategy(id))");
					Create("create index nt_strategy2strategy_i0 on nt_strategy2strategy(strategydetail)");
					Engine.ExecuteCommand("insert into nt_strategy2strategy(strategymaster, strategydetail) select strategymaster, strategydetail from nt_strategy2strategy_tmp");
					// The temporary copies are dropped only after every table has been refilled
					// from them.
					Engine.ExecuteCommand("drop table nt_strategy2execution_tmp");
					Engine.ExecuteCommand("drop table nt_strategy2order_tmp");
					Engine.ExecuteCommand("drop table nt_strategy2strategy_tmp");
					Engine.ExecuteCommand("drop table nt_strategy_tmp");
					break;

				case 603:
					// The two new columns are set to 1 on every existing execution so that they
					// are not left null.
					Create("alter table nt_execution add column multiplier %double%");
					Create("alter table nt_execution add column rate %double%");
					Engine.ExecuteCommand("update nt_execution set multiplier = 1");
					Engine.ExecuteCommand("update nt_execution set rate = 1");
					break;

				case 604:
					// On MySql this runs without placeholders. Any column drop depends on the
					// dialect supporting "drop column".
					Create("alter table nt_masterinstrument drop column slippage");
					break;

				case 605:
					// Existing executions get bar index 0 in place of null.
					Create("alter table nt_execution add column barindex %int%");
					Engine.ExecuteCommand("update nt_execution set barindex = 0");
					break;

				case 606:
					// The daily bars are dropped, not converted. The new table keys rows by year
					// (y) and instrument and stores one binary blob per row, which case 700 later
					// reads.
					Engine.ExecuteCommand("drop table nt_barsdaily");
					Create("create table nt_barsdaily(y %int% not null,instrument %guid% not null,bars %binary%,primary key(y, instrument),foreign key(instrument) references nt_instrument(id) on delete cascade)");
					break;

				case 607:
					// This widens the oco column. On MySql, %alter% becomes modify, which gives
					// "alter table nt_order modify column oco varchar(100)".
					Create("alter table nt_order %alter% column oco %varchar%(100)");
					break;

				case 500:
					// Creates the full base schema for a new database. Every table keyed by guid
					// uses a 36-character string column.
					Create("create table nt_account(id %guid%,name %varchar%(50) not null,provider %int% not null,mode %int%,simulation %bit%,userdata %binary%,primary key(id))");
					Create("create unique index nt_account_ui on nt_account(name, provider, mode)");
					Create("create table nt_accountgroup(id %guid%,name %varchar%(50) not null,userdata %binary%,primary key(id))");
					Create("create unique index nt_accountgroup_ui on nt_accountgroup(name)");
					Create("create table nt_account2accountgroup(account %guid% not null,accountgroup %guid% not null,primary key(account, accountgroup),foreign key(account) references nt_account(id) on delete cascade,foreign key(accountgroup) references nt_accountgroup(id) on delete cascade)");
					Create("create table nt_masterinstrument(id %guid%,userdata %binary%,averagedailyvolume %double%,beta %double%,calenderyearhigh %double%,calenderyearhighdate datetime,calenderyearlow %double%,calenderyearlowdate datetime,currentyearsearningspershare %double%,description %varchar%(250),fiveyearsgrowthpercentage %double%,high52weeks %double%,high52weeksdate datetime,historicalvolatility %double%,low52weeks %double%,low52weeksdate datetime,margin %double%,mergepolicy %int%,name %varchar%(50) not null,nextyearsearningspershare %double%,percentheldbyinstitutions %double%,priceearningsratio %double%,pointvalue %double%,pricelevel %double%,rollovermonths %int%,sessiontemplate %varchar%(50),sharesoutstanding %long%,slippage %double%,instrumentcurrency %int%,ticksize %double%,type %int% not null,url %varchar%(250),primary key(id))");
					Create("create unique index nt_masterinstrument_ui on nt_masterinstrument(name, type)");
					Create("create table nt_instrument(id %guid%,exchange %int%,expiry datetime,optionright %int%,strikeprice %double%,masterinstrument %guid% not null,primary key(id),foreign key(masterinstrument) references nt_masterinstrument(id) on delete cascade)");
					Create("create unique index nt_instrument_ui on nt_instrument(masterinstrument, exchange, expiry, strikeprice, optionright)");
					Create("create table nt_execution(executionid %varchar%(100) not null,account %guid% not null,commission %double%,counterid %int%,entry %bit%,exchange %int%,executiontime datetime,instrument %guid% not null,ext %bit%,marketposition %int%,maxprice %double%,minprice %double%,name %varchar%(50) not null,orderid %varchar%(50),ordertime datetime,pos %int%,provider %int%,quantity %int%,price %double%,token %guid% not null,primary key(token),foreign key(instrument) references nt_instrument(id) on delete cascade,foreign key(account) references nt_account(id) on delete cascade)");
					Create("create index nt_execution_i0 on nt_execution(executionid)");
					Create("create table nt_order(actiontype %int%,account %guid% not null,avgfillprice %double%,instrument %guid% not null,filled %int%,gtd datetime,name %varchar%(50) not null,limitprice %double%,oco %varchar%(50),orderid %varchar%(50),ordertype %int%,orderstate %int%,provider %int%,quantity %int%,stopprice %double%,updatetime datetime,timeinforce %int%,token %guid% not null,userdata %binary%,primary key(token),foreign key(account) references nt_account(id) on delete cascade,foreign key(instrument) references nt_instrument(id) on delete cascade)");
					Create("create index nt_order_i0 on nt_order(orderid)");
					Create("create table nt_orderhistory(id %guid%,avgfillprice %double%,error %int%,filled %int%,limitprice %double%,nativeerror %varchar%(200),orderref %guid%,orderid %varchar%(50),orderstate %int%,quantity %int%,stopprice %double%,updatetime datetime,primary key(id),foreign key(orderref) references nt_order(token) on delete cascade)");
					Create("create table nt_barsdaily(barsdate datetime not null,instrument %guid% not null,o %double%,h %double%,l %double%,c %double%,v %int%,primary key(instrument, barsdate),foreign key(instrument) references nt_instrument(id) on delete cascade)");
					Create("create table nt_barsintraday(barsdate datetime not null,instrument %guid% not null,tick %bit% not null,o %double%,h %double%,l %double%,c %double%,v %int%,bars %binary%,primary key(instrument, barsdate, tick),foreign key(instrument) references nt_instrument(id) on delete cascade)");
					Create("create table nt_strategy(id %guid%,account %guid%,assembly %varchar%(250) not null,category %int%,classname %varchar%(250) not null,instrument %guid%,name %varchar%(50) not null,running %bit%,startedat datetime,stoppedat datetime,template %varchar%(50) not null,userdata %binary%,foreign key(instrument) references nt_instrument(id),foreign key(account) references nt_account(id),primary key(id))");
					Create("create index nt_strategy_i0 on nt_strategy(name)");
					Create("create index nt_strategy_i1 on nt_strategy(template)");
					Create("create table nt_strategy2execution(execution %guid% not null,strategy %guid% not null,primary key(strategy, execution),foreign key(execution) references nt_execution(token) on delete cascade,foreign key(strategy) references nt_strategy(id) on delete cascade)");
					Create("create index nt_strategy2execution_i0 on nt_strategy2execution(execution)");
					Create("create table nt_strategy2order(orderref %guid% not null,strategy %guid% not null,primary key(strategy, orderref),foreign key(orderref) references nt_order(token) on delete cascade,foreign key(strategy) references nt_strategy(id) on delete cascade)");
					Create("create index nt_strategy2order_i0 on nt_strategy2order(orderref)");
					Create("create table nt_strategy2strategy(strategymaster %guid% not null,strategydetail %guid% not null,primary key(strategymaster, strategydetail),foreign key(strategydetail) references nt_strategy(id) on delete cascade,foreign key(strategymaster) references nt_strategy(id))");
					Create("create index nt_strategy2strategy_i0 on nt_strategy2strategy(strategydetail)");
					Create("create table nt_instrumentlist(id %guid%,userdata %binary%,name %varchar%(50),primary key(id))");
					Create("create unique index nt_instrumentlist_ui on nt_instrumentlist(name)");
					Create("create table nt_instrument2instrumentlist(instrument %guid% not null,instrumentlist %guid% not null,primary key(instrumentlist, instrument),foreign key(instrument) references nt_instrument(id) on delete cascade,foreign key(instrumentlist) references nt_instrumentlist(id) on delete cascade)");
					Create("create table nt_journalentry(id %guid%,entrytext %binary%,entrytime datetime,primary key(id))");
					Create("create index nt_journalentry_i0 on nt_journalentry(entrytime)");
					// The columns that steps 701, 703 and 707 add already exist in this schema, so
					// those versions are recorded here and the Engine loop skips them. Steps such
					// as 604 and 711 still run, because this schema has the columns they drop.
					foreach (int v in new int[]{701, 703, 707})
						{
							NtVersion ver = new NtVersion();
							ver.Version = v;
							Engine.StartTracking(ver, InitialState.Inserted);
							Engine.PersistChanges(ver);
						}
					break;

				case 501:
					// Makes counterid not null. Existing rows must already hold a value, or the
					// alter can fail.
					Create("alter table nt_execution %alter% column counterid %int% not null");
					break;

				case 502:
					// The unique index covers name, so it is dropped before the column is widened
					// and rebuilt afterwards.
					Create(DropIndexCmd("nt_account", "nt_account_ui"));
					Create("alter table nt_account %alter% column name %varchar%(250) not null");
					Create("create unique index nt_account_ui on nt_account(name, provider, mode)");
					break;

				case 700:
					// Moves bar blobs out of the database into per-instrument files. The current
					// engine is kept in os, and the 65 mapping is used to read the old bar tables.
					ObjectSpace os = engine;
					engine = CreateEngine("VeltaLia.Db.VeltaLia65.config");
					Instrument instrument = null;
					SortedList ids = new SortedList();
							
					ObjectReader reader = null;
					// Loads the instrument cache that the loops below search by id.
					Instrument.GetObjects();
							
					// Collects each instrument that has intraday rows, mapping its full name to
					// its id. Ids that are not in the cache are skipped. Because ids is a
					// SortedList keyed by full name, instruments are migrated in name order.
					foreach (DataRow row in Engine.GetDataSet("select distinct instrument from nt_barsintraday").Tables[0].Rows)
					{
						Instrument instr = null;
						// The last match is reused when the next row carries the same id, which
						// avoids a scan of the whole cache.
						if (instrument != null && instrument.Id == (string) row[0])
							instr = instrument;
						else
							foreach (Instrument instrument2 in Instrument.cache.Values)
								if (instrument2.Id == (string) row[0])
								{
									instr = instrument2;
									break;
								}
						if (instr != null)
						{
							instrument = instr;
							ids[instrument.FullName] = instrument.Id;
						}
					}
							
					instrument = null;
					foreach (string s in ids.Values)
					{
						SelectProcedure barsIntradayProcedure = new SelectProcedure(typeof(BarsIntraday),
							"select instrument, bars, barsdate, tick, o, h, l, c, v from nt_barsintraday where instrument = @instrument order by instrument, barsdate");
						barsIntradayProcedure.AddParameter("@instrument", s);
						reader = (ObjectReader) Engine.GetObjectReader(barsIntradayProcedure);

						instrument = null;
						while (reader.Read())
						{
							BarsIntraday barsIntraday = (BarsIntraday) reader.Current();
							Instrument instr = null;
							if (instrument != null && instrument.Id == barsIntraday.instrumentId)
								instr = instrument;
							else
								foreach (Instrument instrument2 in Instrument.cache.Values)
									if (instrument2.Id == barsIntraday.instrumentId)
									{
										instr = instrument2;
										break;
									}
							// Rows whose instrument is not in the cache are skipped without an
							// error.
							if (instr == null)
								continue;
							instrument = instr;
							try
							{
								Gui.Globals.Progress.Message = "Migrating chart data for " + instr.FullName + " on " + barsIntraday.Date.ToString(Cbi.Globals.CurrentCulture.DateTimeFormat.ShortDatePattern);
								// The target directory depends on the period: tick rows go under
								// the tick directory, the others under the minute directory.
								if (!Directory.Exists(BarsBytes.GetDataDir(barsIntraday.Tick ? PeriodType.Tick : PeriodType.Minute, instr)))
									Directory.CreateDirectory(BarsBytes.GetDataDir(barsIntraday.Tick ? PeriodType.Tick : PeriodType.Minute, instr));
								// Tick rows are decoded through BarsBytes into a one-tick Bars
								// object for that day and saved through it. Minute rows are
								// written raw, one file per day named yyyyMMdd.Last.ntd.
								if (barsIntraday.Tick)
								{
									Bars bars = new Bars(instr, new Period(PeriodType.Tick, 1, MarketDataType.Last), barsIntraday.Date, barsIntraday.Date, false, false);
									BarsBytes barsBytes = new BarsBytes(new Period(PeriodType.Tick, 1, MarketDataType.Last), instr, true);
									barsBytes.FromBytes(new Bytes(new byte[][]{barsIntraday.Bars}), false, bars, Cbi.Globals.MinDate, false);
									bars.Save();
									bars.Dispose();
								}
								else
									File.WriteAllBytes(BarsBytes.GetDataDir(PeriodType.Minute, instr) + "\\" + barsIntraday.Date.ToString("yyyyMMdd") + ".Last.ntd", barsIntraday.Bars);
							}
							catch {}
						}
						// The reader is closed before the daily query opens a new one on the same
						// engine.
						reader.Close();
						
						instrument = null;
						// Daily rows are keyed by year, so each one becomes a file named after the
						// year followed by ".Last.ntd".
						SelectProcedure barsDailyProcedure = new SelectProcedure(typeof(BarsDaily),
							"select y, instrument, bars from nt_barsdaily where instrument = @instrument order by instrument");
						barsDailyProcedure.AddParameter("@instrument", s);
						reader = (ObjectReader) Engine.GetObjectReader(barsDailyProcedure);

						while (reader.Read())
						{
							BarsDaily barsDaily = (BarsDaily) reader.Current();
							Instrument instr = null;
							if (instrument != null && instrument.Id == barsDaily.instrumentId)
								instr = instrument;
							else
								foreach (Instrument instrument2 in Instrument.cache.Values)
									if (instrument2.Id == barsDaily.instrumentId)
									{
										instr = instrument2;
										break;
									}
							if (instr == null)
								continue;
							instrument = instr;
							try
							{
								Gui.Globals.Progress.Message = "Migrating chart data for " + instr.FullName + " in " + barsDaily.Year;
								if (!Directory.Exists(BarsBytes.GetDataDir(PeriodType.Day, instr)))
									Directory.CreateDirectory(BarsBytes.GetDataDir(PeriodType.Day, instr));
								// The stored blob is written unchanged. Any error on a row is
								// swallowed, so one bad row does not stop the migration.
								File.WriteAllBytes(BarsBytes.GetDataDir(PeriodType.Day, instr) + "\\" + barsDaily.Year.ToString() + ".Last.ntd", barsDaily.Bars);
							}
							catch {}
						}
						reader.Close();
					}

					// On a server license the old bar rows stay in the database. Otherwise both
					// tables are emptied once every instrument has been migrated.
					if (!License.IsServer)
					{
						engine.ExecuteScalar("delete from nt_barsintraday");
						engine.ExecuteScalar("delete from nt_barsdaily");
					}
					// The temporary engine is disposed and the saved one restored. The instrument
					// caches filled under the old mapping are cleared so they reload under the
					// current one.
					engine.Dispose();
					engine = os;
					Instrument.cacheLoaded = false;
					Instrument.cache.Clear();
					MasterInstrument.cacheLoaded = false;
					MasterInstrument.cache.Clear();
					try
					{
						// Compaction reclaims the space of the deleted blobs. The file extension
						// follows the dialect: .sdf for SQL Server CE and .mdb otherwise.
						string providerExt = Dbms == Dbms.SqlServerCe ? ".sdf" : ".mdb";
						Compact(Cbi.Core.DbDir + "VeltaLia" + providerExt, false);
					}
					catch (Exception e)
					{
						// A failure here is logged with the innermost exception message. The step
						// still counts as done, because the break below leads to the version
						// insert.
						string error7 = string.Empty;
						Exception ex7 = e;
						// Walks to the innermost exception, so error7 ends up holding the deepest
						// message.
						while (ex7 != null)
						{
							error7 = ex7.Message;
							ex7 = ex7.InnerException;
						}
						Gui.Globals.Progress.Terminate();
						LogEventArgs.ProcessEventArgs(new LogEventArgs("Failed to compact DB. Old database is preserved at '" + Cbi.Core.DbDir + "VeltaLia.Old.mdb'. You need to restore manually. Error: " + e.Message + ": " + error7, LogLevel.Alert, LogCategory.Default));
					}
					break;
					
				case 701:
					// Master instruments that already exist get merge policy 3 in place of null.
					Create("alter table nt_masterinstrument add column mergepolicy %int%");
					Engine.ExecuteCommand("update nt_masterinstrument set mergepolicy = 3");
					break;

				case 702:
					// Session templates are keyed by name and store their sessions of the day as a
					// binary column.
					Create("create table nt_sessiontemplate(templatename %varchar%(250) not null,timezone %varchar%(250),sessionsofday %binary%,primary key(templatename))");
					Create("create unique index nt_session_ui on nt_sessiontemplate(templatename)");
					break;

				case 703:
					Create("alter table nt_masterinstrument add column sessiontemplate %varchar%(50)");
					// Every existing master instrument is pointed at the template named Default.
					Engine.ExecuteCommand("update nt_masterinstrument set sessiontemplate = 'Default'");
					break;
					
				case 704:
					// Both indexes cover columns that are about to be widened, so they are dropped
					// first and rebuilt afterwards.
					Create(DropIndexCmd("nt_strategy", "nt_strategy_i0"));
					Create(DropIndexCmd("nt_strategy", "nt_strategy_i1"));
					Create("alter table nt_strategy %alter% column name %varchar%(250)");
					Create("alter table nt_strategy %alter% column template %varchar%(250)");
					Create("create index nt_strategy_i0 on nt_strategy(name)");
					Create("create index nt_strategy_i1 on nt_strategy(template)");
					break;

				case 705:
					// The unique index on name, provider and mode is dropped while one fixed old
					// backtest name is renamed to Cbi.Connection.BacktestAccountName, and then
					// rebuilt.
					Create(DropIndexCmd("nt_account", "nt_account_ui"));
					Engine.ExecuteCommand("update nt_account set name = '" + Cbi.Connection.BacktestAccountName + "' where name = '" + "Back101" + "'");
					Create("create unique index nt_account_ui on nt_account(name, provider, mode)");
					break;
					
				case 706:
					Create("alter table nt_strategy add column terminal %bit%");
					// terminal takes each row's running value. Recover later loads only rows whose
					// terminal is false.
					Engine.ExecuteCommand("update nt_strategy set terminal = running");
					break;
					
				case 707:
					Create("alter table nt_masterinstrument add column averagedailyvolume %double%");
					Create("alter table nt_masterinstrument add column beta %double%");
					Create("alter table nt_masterinstrument add column calenderyearhigh %double%");
					Create("alter table nt_masterinstrument add column calenderyearhighdate datetime");
					Create("alter table nt_masterinstrument add column calenderyearlow %double%");
					Create("alter table nt_masterinstrument add column calenderyearlowdate datetime");
					Create("alter table nt_masterinstrument add column currentyearsearningspershare %double%");
					Create("alter table nt_masterinstrument add column fiveyearsgrowthpercentage %double%");
					Create("alter table nt_masterinstrument add column high52weeks %double%");
					Create("alter table nt_masterinstrument add column high52weeksdate datetime");
					Create("alter table nt_masterinstrument add column historicalvolatility %double%");
					Create("alter table nt_masterinstrument add column low52weeks %double%");
					Create("alter table nt_masterinstrument add column low52weeksdate datetime");
					Create("alter table nt_masterinstrument add column nextyearsearningspershare %double%");
					Create("alter table nt_masterinstrument add column percentheldbyinstitutions %double%");
					Create("alter table nt_masterinstrument add column priceearningsratio %double%");
					Create("alter table nt_masterinstrument add column sharesoutstanding %long%");
					break;
					
				case 708:
					Create("alter table nt_strategy add column workspace %varchar%(250)");
					// Existing strategies get an empty workspace in place of null.
					Engine.ExecuteCommand("update nt_strategy set workspace = ''");
					break;

				case 709:
					Create("alter table nt_strategy add column unmanaged %int%");
					// Existing strategies get -1 in the new unmanaged column.
					Engine.ExecuteCommand("update nt_strategy set unmanaged = -1");
					break;
					
				case 710:
					Create("alter table nt_order add column orderaction %int%");
					// The action is copied into the new column before the old one is dropped, so
					// no order loses it.
					Engine.ExecuteCommand("update nt_order set orderaction = actiontype");
					Create("alter table nt_order drop column actiontype");
					break;
				
				case 711:
					// Roll-over data is no longer stored in this column. Import keeps it in each
					// master instrument's RollOverCollection instead.
					Create("alter table nt_masterinstrument drop column rollovermonths");
					break;

				case 712:
					// Accounts flagged as simulation are switched to Mode.Simulation before the
					// flag column is dropped.
					Engine.ExecuteCommand("update nt_account set mode = " + (int) Mode.Simulation + " where simulation = 1");
					Create("alter table nt_account drop column simulation");
					break;
					
				case 650:
					// Loads every master instrument through the 65 mapping and persists each one
					// again. It then restores the engine and clears the cache that was filled
					// under that mapping.
					ObjectSpace previousEngine = engine;
					engine = CreateEngine("VeltaLia.Db.VeltaLia65.config");
					foreach (MasterInstrument masterInstrument in MasterInstrument.GetObjects())
						Engine.PersistChanges(masterInstrument);
					
					engine.Dispose();
					engine = previousEngine;
					MasterInstrument.cacheLoaded = false;
					MasterInstrument.cache.Clear();
					break;

				case 651:
					// Deletes every stored backtest strategy. The cascading foreign keys then also
					// remove their link rows.
					Engine.ExecuteScalar("delete from nt_strategy where category = " + (int) VeltaLia.Strategy.Category.BackTest);
					break;
			}
		
			// Records the version. The Engine getter treats any row in nt_version as a step
			// already applied.
			NtVersion ntVersion = new NtVersion();
			ntVersion.Version = version;
			Engine.StartTracking(ntVersion, InitialState.Inserted);
			Engine.PersistChanges(ntVersion);
		}

		/// <summary>
		/// Aborts the DB thread while holding syncJobQueue, the object it waits on. An abort during
		/// that wait makes DBThreadProc return. Clearing dbThread lets a later NewJob start a new
		/// thread.
		/// </summary>
		internal static void ApplicationExit()
		{
			lock (syncJobQueue)
			{
				if (dbThread != null)
					dbThread.Abort();
				dbThread = null;
			}
		}

		/// <summary>
		/// Switches NewJob between queuing on the DB thread and running jobs synchronously. It does
		/// not stop a DB thread that is already running.
		/// </summary>
		public static bool AsyncJobs
		{
			get { return asyncJobs; }
			set { asyncJobs = value; }
		}

		/// <summary>
		/// Both paths first copy the live file to VeltaLia.Old, which is left in place as the
		/// fallback if compaction fails. The lock on Engine keeps DB jobs from writing during the
		/// swap.
		/// </summary>
		public static void Compact(string db, bool deleteChartData)
		{
			// Access path: the file is compacted into VeltaLia.Tmp.mdb through the JRO.JetEngine
			// COM object, which is bound late by its ProgID. The compacted copy then replaces the
			// original.
			if (Dbms == Dbms.Access)
			{
				lock (Engine)
				{
					if (File.Exists(Cbi.Core.DbDir + "VeltaLia.Old.mdb"))
						File.Delete(Cbi.Core.DbDir + "VeltaLia.Old.mdb");
					File.Copy(db, Cbi.Core.DbDir + "VeltaLia.Old.mdb");
					if (File.Exists(Cbi.Core.DbDir + "VeltaLia.Tmp.mdb"))
						File.Delete(Cbi.Core.DbDir + "VeltaLia.Tmp.mdb");
					if (deleteChartData)
					{
						// With deleteChartData, backtest strategies are deleted through a separate
						// ObjectSpace opened on the Access file before compaction.
						ObjectSpace os = new ObjectSpace(Assembly.GetExecutingAssembly().GetManifestResourceStream("VeltaLia.Db.VeltaLia.config"), "Provider=Microsoft.Jet.OLEDB.4.0;User ID=Admin;Data Source=" + db, Provider.Access);
						os.ExecuteScalar("delete from nt_strategy where category = " + (int) VeltaLia.Strategy.Category.BackTest);
						os = null;
					}
					object compactObject = Activator.CreateInstance(Type.GetTypeFromProgID("JRO.JetEngine"));
					compactObject.GetType().InvokeMember("CompactDatabase", BindingFlags.InvokeMethod, null, compactObject, new object[]{"Provider=Microsoft.Jet.OLEDB.4.0;User ID=Admin;Data Source=" + db, "Provider=Microsoft.Jet.OLEDB.4.0;User ID=Admin;Data Source=" + Cbi.Core.DbDir + "VeltaLia.Tmp.mdb"});
					// The original is deleted only after CompactDatabase has returned. If the call
					// throws, the live file and the .Old copy both stay in place.
					if (File.Exists(db))
						File.Delete(db);
					File.Move(Cbi.Core.DbDir + "VeltaLia.Tmp.mdb", db);
					// The COM object is released explicitly, so the Jet engine does not keep the
					// file open.
					System.Runtime.InteropServices.Marshal.ReleaseComObject(compactObject);
					compactObject = null;
				}
			}
			else if (Dbms == Dbms.SqlServerCe)
			{
				lock (Engine)
				{
					if (File.Exists(Cbi.Core.DbDir + "VeltaLia.Old.sdf"))
						File.Delete(Cbi.Core.DbDir + "VeltaLia.Old.sdf");
					// SQL Server CE path: the live .sdf is copied to VeltaLia.Old.sdf first, as
					// with Access.
					File.Copy(db, Cbi.Core.DbDir + "VeltaLia.Old.sdf");
					if (File.Exists(Cbi.Core.DbDir + "VeltaLia.Tmp.sdf"))
						File.Delete(Cbi.Core.DbDir + "VeltaLia.Tmp.sdf");
					if (deleteChartData)
					{
						ObjectSpace os = CreateEngine("VeltaLia.Db.VeltaLia.config");
						os.ExecuteScalar("delete from nt_strategy where category = " + (int) VeltaLia.Strategy.Category.BackTest);
						os = null;
					}
					// The local variable named engine shadows the static field of the same name
					// inside this block. It is built on VeltaLia.sdf in the database directory,
					// and ConnectionString is passed to Compact.
					System.Data.SqlServerCe.SqlCeEngine engine = new System.Data.SqlServerCe.SqlCeEngine("Data Source = " + Cbi.Core.DbDir + "VeltaLia.sdf");
					engine.Compact(ConnectionString);
				}
			}
		}

		/// <summary>
		/// Builds a SQL Server CE connection string on first use. A non-empty value, such as one
		/// copied from the config file, is returned unchanged.
		/// </summary>
		public static string ConnectionString
		{
			get
			{
				if (connectionString == string.Empty)
				{
					string path = Cbi.Core.DbDir + "VeltaLia.sdf";
					// A path containing a double quote is wrapped in single quotes. A path
					// containing both kinds of quote triggers an assertion.
					if (path.IndexOf('"') >= 0)
					{
						if (path.IndexOf("'") >= 0)
							Trace.Assert(false, "Your user name holds single and double quotes. Unfortunately '" + Cbi.Globals.ProductName + "' is unable to handle that. Please create a different user name.");
						connectionString = "Data Source='" + path + "'";
					}
					else
						connectionString = "Data Source=\"" + path + "\"";

					// The file size is measured only once and truncated to whole megabytes, so a
					// 300.7 MB file counts as 300.
					if (dbFileSize == 0)
						dbFileSize = (long) (new FileInfo(path).Length / 1024.0 / 1024.0);

					// Files over 250 MB get a Max Database Size of one and a half times their
					// size, capped at 4090. For example, 300 MB gives 450, while 3000 MB gives
					// 4500, which is capped to 4090.
					if (dbFileSize > 250)
						connectionString += string.Format("; Max Database Size = {0}", Math.Min(4090, (int) (dbFileSize * 1.5)));

					Trace.WriteLine("(Db) Db.Globals.get_ConnectionString: >" + connectionString + "<");
				}
				return connectionString;
			}
		}

		/// <summary>
		/// Replaces the type placeholders with the current dialect's names and runs the statement
		/// through Engine. For example, "%guid%" becomes varchar(36) on Access and MySql, and
		/// nvarchar(36) on MsSql and SQL Server CE.
		/// </summary>
		internal static void Create(string cmdString)
		{
			switch (dbms)
			{
				// An unknown dialect only asserts and returns, so the statement is never run.
				default:
					Trace.Assert(false, "Db.Globals.Create: unknown connection type " + (int) dbms);
					return;
				case Dbms.Access:
					cmdString = cmdString.Replace("%alter%", "alter");
					cmdString = cmdString.Replace("%binary%", "image");
					cmdString = cmdString.Replace("%bit%", "bit");
					cmdString = cmdString.Replace("%double%", "double");
					// Access uses long for both %int% and %long%.
					cmdString = cmdString.Replace("%int%", "long");
					cmdString = cmdString.Replace("%guid%", "varchar(36)");
					cmdString = cmdString.Replace("%long%", "long");
					cmdString = cmdString.Replace("%varchar%", "varchar");
					break;
				case Dbms.MsSql:
					cmdString = cmdString.Replace("%alter%", "alter");
					cmdString = cmdString.Replace("%binary%", "image");
					cmdString = cmdString.Replace("%bit%", "bit");
					cmdString = cmdString.Replace("%double%", "float");
					cmdString = cmdString.Replace("%int%", "int");
					cmdString = cmdString.Replace("%guid%", "nvarchar(36)");
					cmdString = cmdString.Replace("%long%", "bigint");
					cmdString = cmdString.Replace("%varchar%", "nvarchar");
					break;
				case Dbms.MySql:
					// MySql writes column changes as "modify column", so every %alter% becomes
					// modify.
					cmdString = cmdString.Replace("%alter%", "modify");
					cmdString = cmdString.Replace("%binary%", "longblob");
					cmdString = cmdString.Replace("%bit%", "bit");
					cmdString = cmdString.Replace("%double%", "double");
					cmdString = cmdString.Replace("%int%", "int");
					cmdString = cmdString.Replace("%guid%", "varchar(36)");
					cmdString = cmdString.Replace("%long%", "bigint");
					cmdString = cmdString.Replace("%varchar%", "varchar");
					// A plain MySql datetime drops the fraction of a second, so an order's updates
					// within one second would read back out of order; datetime(6) keeps it.
					cmdString = cmdString.Replace(" datetime", " datetime(6)");
					break;
				case Dbms.SqlServerCe:
					cmdString = cmdString.Replace("%alter%", "alter");
					cmdString = cmdString.Replace("%binary%", "image");
					cmdString = cmdString.Replace("%bit%", "bit");
					cmdString = cmdString.Replace("%double%", "float");
					cmdString = cmdString.Replace("%int%", "int");
					cmdString = cmdString.Replace("%guid%", "nvarchar(36)");
					cmdString = cmdString.Replace("%long%", "bigint");
					cmdString = cmdString.Replace("%varchar%", "nvarchar");
					break;
			}

			// The statement runs through the Engine property. During start-up this is whichever
			// temporary engine is current.
			Engine.ExecuteCommand(cmdString);
		}

		/// <summary>
		/// Opens a new ObjectSpace with the named embedded mapping, using the provider chosen by
		/// providerStr. An unrecognized providerStr returns null. A constructor failure shows a
		/// message box, asserts and also returns null.
		/// </summary>
		internal static ObjectSpace CreateEngine(string cfg)
		{
			try
			{
				if (providerStr == "Access")
					return new ObjectSpace(Assembly.GetExecutingAssembly().GetManifestResourceStream(cfg), ConnectionString, Provider.Access);
				else if (providerStr == "MsSql")
					return new ObjectSpace(Assembly.GetExecutingAssembly().GetManifestResourceStream(cfg), ConnectionString, Provider.MsSql);
				else if (providerStr == "MySql")
					return new ObjectSpace(Assembly.GetExecutingAssembly().GetManifestResourceStream(cfg), ConnectionString, mySqlProvider);
				else if (providerStr == "SqlServerCe")
					return new ObjectSpace(Assembly.GetExecutingAssembly().GetManifestResourceStream(cfg), ConnectionString, Globals.CreateSqlCeProvider());
			}
			catch (Exception e)
			{
				MessageBox.Show("Unable to connect to database '" + ConnectionString + "': " + e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				Trace.Assert(false, "Db.Globals.CreateEngine");
				return null;
			}
			return null;
		}

		/// <summary>
		/// Makes sure the master instrument has an Instrument on each of its exchanges, inserting
		/// any that GetObject cannot find within the given transaction. Existing instruments are
		/// left untouched.
		/// </summary>
		internal static void CreateInstruments(Transaction transaction, MasterInstrument masterInstrument)
		{
			Instrument instr;
			foreach (Exchange exchange in masterInstrument.Exchanges)
			{
				instr = null;
				// With roll-overs, an instrument is created for each roll-over's contract month
				// plus one continuous-contract instrument per exchange.
				if (masterInstrument.RollOverCollection.Count > 0)
				{
					foreach (RollOver rollOver in masterInstrument.RollOverCollection)
					{
						instr = Instrument.GetObject(masterInstrument.Name, masterInstrument.InstrumentType, exchange, rollOver.ContractMonth, 0, Right.Unknown);
						if (instr != null)
							continue;
						instr = new Instrument(masterInstrument, exchange, rollOver.ContractMonth, 0, Right.Unknown);
						Engine.StartTracking(instr, InitialState.Inserted);
						transaction.PersistChanges(instr, PersistDepth.ObjectGraph);
					}

					// The continuous contract uses Cbi.Globals.ContinousContractExpiry as its
					// expiry and is created only if it is missing.
					instr = Instrument.GetObject(masterInstrument.Name, masterInstrument.InstrumentType, exchange, Cbi.Globals.ContinousContractExpiry, 0, Right.Unknown);
					if (instr == null)
					{
						instr = new Instrument(masterInstrument, exchange, Cbi.Globals.ContinousContractExpiry, 0, Right.Unknown);
						Engine.StartTracking(instr, InitialState.Inserted);
						transaction.PersistChanges(instr, PersistDepth.ObjectGraph);
					}
				}	
				else
				{
					// Without roll-overs there is one instrument per exchange. Futures and options
					// get the continuous-contract expiry, and every other type gets
					// Cbi.Globals.MaxDate.
					instr = Instrument.GetObject(masterInstrument.Name, masterInstrument.InstrumentType, exchange, (masterInstrument.InstrumentType == InstrumentType.Future || masterInstrument.InstrumentType == InstrumentType.Option) ? Cbi.Globals.ContinousContractExpiry : Cbi.Globals.MaxDate, 0, Right.Unknown);
					if (instr == null)
					{
						instr = new Instrument(masterInstrument, exchange, (masterInstrument.InstrumentType == InstrumentType.Future || masterInstrument.InstrumentType == InstrumentType.Option) ? Cbi.Globals.ContinousContractExpiry : Cbi.Globals.MaxDate, 0, Right.Unknown);
						Engine.StartTracking(instr, InitialState.Inserted);
						transaction.PersistChanges(instr, PersistDepth.ObjectGraph);
					}
				}
			}
		}

		private static CustomProvider CreateSqlCeProvider()
		{
			return new CustomProvider("System.Data.SqlServerCe", "System.Data.SqlServerCe.SqlCeConnection", "System.Data.SqlServerCe.SqlCeDataAdapter")
				{ StartDelimiter="[", EndDelimiter="]", IdentityQuery="SELECT @@IDENTITY", SelectPageQuery=null};
		}
		
		/// <summary>
		/// Read-only. It is correct only after the Engine getter has run, because that getter is
		/// what sets dbms from the config file.
		/// </summary>
		public static Dbms Dbms
		{
			get { return dbms; }
		}

		/// <summary>
		/// Body of the DB thread. Each pass waits for jobs, merges the queued jobs into one batch
		/// and runs that batch in a single transaction. If the batch fails, each job is retried on
		/// its own. It then sleeps one second before the next pass.
		/// </summary>
		private static void DBThreadProc()
		{
			while (true)
			{
				lock (syncJobQueue)
				{
					if (jobQueue.Count == 0)
					{
						// The thread ends only when the queue is empty and the application is
						// exiting, so jobs queued before shutdown are still written.
						if (Gui.Globals.ApplicationExiting)
							return;
						try
						{
							// Monitor.Wait releases syncJobQueue until NewJob pulses it. If
							// ApplicationExit aborts the thread during this wait, the loop ends.
							Monitor.Wait(syncJobQueue);
						}
						catch (ThreadAbortException)
						{
							return;
						}
					}
				}

				// joblist of obtained jobs is prepared to be processed
				StringCollection accountProcessed = new StringCollection();
				ArrayList executions = new ArrayList();
				ArrayList executionUpdates = new ArrayList();
				MasterInstrumentUpdateJob masterInstrumentUpdateJob = null;
				Hashtable orderUpdatesProcessed = new Hashtable();
				ArrayList strategyProcessed = new ArrayList();
                    
				// Holding jobQueue keeps NewJob from adding jobs while the batch is merged and
				// moved out.
				lock (jobQueue)
				{
					// i advances only when the job at i stays in the queue. When a job is removed,
					// the next one shifts into slot i and is examined there.
					for (int i = 0; i <= jobQueue.Count - 1; )
					{
						// merge multiple account data request jobs to one job
						if (jobQueue[i] is AccountUpdateJob)
						{
							// Only the first AccountUpdateJob for each account id stays in the
							// batch. Later ones for the same account are dropped.
							if (!accountProcessed.Contains( (( AccountUpdateJob) jobQueue[i]).account.Id) )
							{
								accountProcessed.Add(((AccountUpdateJob) jobQueue[i]).account.Id);
								i ++;
							}
							else
								jobQueue.RemoveAt(i);
						}
						// insert can always be processed
						else if (jobQueue[i] is ExecutionInsertJob)
						{
							executions.Add(jobQueue[i]);
							i ++;
						}
						// update must only be processed if inserts have not been processed before
						else if (jobQueue[i] is ExecutionUpdateJob)
						{
							// An update is dropped when this batch already holds an update for the
							// same execution, or an insert of it.
							bool hasUpdates = false;

							foreach (ExecutionUpdateJob executionUpdateJob in executionUpdates)
								if (executionUpdateJob.Execution == (jobQueue[i] as ExecutionUpdateJob).Execution)
									hasUpdates = true;														

							if (!hasUpdates)
							{
								foreach (ExecutionInsertJob executionInsertJob in executions)
									if (executionInsertJob.Execution == (jobQueue[i] as ExecutionUpdateJob).Execution)
										hasUpdates = true;														
							}

							if (!hasUpdates)
							{
								executionUpdates.Add(jobQueue[i]);
								i ++;
							}
							else
								jobQueue.RemoveAt(i);

						}
						// merge multiple master instrument update jobs to one job
						else if (jobQueue[i] is MasterInstrumentUpdateJob)
						{
							// The first master-instrument job stays in place and absorbs every
							// later one. The later job's master instruments are added when their
							// id is not yet present, and the later job is then removed.
							if (masterInstrumentUpdateJob == null)
							{
								masterInstrumentUpdateJob = (MasterInstrumentUpdateJob) jobQueue[i];
								i ++;
								continue;
							}

							// copy mi's
							foreach (MasterInstrument masterInstrument in ((MasterInstrumentUpdateJob) jobQueue[i]).masterInstruments.Values)
							{
								if (!masterInstrumentUpdateJob.masterInstruments.Contains(masterInstrument.Id))
									masterInstrumentUpdateJob.masterInstruments.Add(masterInstrument.Id, masterInstrument);
							}

							jobQueue.RemoveAt(i);
						}
						else if (jobQueue[i] is OrderUpdateJob)
						{
							// Order updates are keyed by the Token of each job's first object. A
							// repeat token appends its job's second object to the first job's list
							// and removes the repeat. For example, three jobs for one order become
							// one job whose list ends with the second objects of the other two.
							OrderUpdateJob orderUpdateJob = (OrderUpdateJob) orderUpdatesProcessed[((Cbi.Order) ((OrderUpdateJob) jobQueue[i]).objects[0]).Token];
							if (orderUpdateJob == null)
							{
								orderUpdatesProcessed.Add(((Cbi.Order) ((OrderUpdateJob) jobQueue[i]).objects[0]).Token, jobQueue[i]);
								i ++;
							}
							else
							{
								orderUpdateJob.objects.Add(((OrderUpdateJob) jobQueue[i]).objects[1]);
								jobQueue.RemoveAt(i);
							}
						}
						else if (jobQueue[i] is StrategyUpdateJob)
						{
							// Every StrategyUpdateJob leaves the queue. The first one for each
							// strategy is kept aside and placed after all other jobs, so strategy
							// rows are written last in the batch.
							bool contains = false;
							foreach (StrategyUpdateJob strategyUpdateJob in strategyProcessed)
								if (strategyUpdateJob.Strategy == (jobQueue[i] as StrategyUpdateJob).Strategy)
									contains = true;

							if (!contains)
								strategyProcessed.Add(jobQueue[i]);
							jobQueue.RemoveAt(i);
						}
						else
							i ++;
					}
                    

					// move to new process list
					jobs2Process = new IJob[jobQueue.Count + strategyProcessed.Count];
					jobQueue.CopyTo(jobs2Process);
					strategyProcessed.CopyTo(jobs2Process, jobQueue.Count);
					jobQueue.Clear();
				}
                

				// execute jobs in db
				bool errorDetected = false;
				Transaction transaction;
				lock (Engine)
				{
					// The whole batch runs in one serializable transaction under the Engine lock.
					// The first job that throws stops the loop, and nothing from the batch is
					// committed.
					transaction = Engine.BeginTransaction(System.Data.IsolationLevel.Serializable);
					try
					{
						foreach (IJob job in jobs2Process)
						{
							try
							{
								job.Run(transaction);
							}
							catch
							{
								errorDetected = true;
								break;
							}
						}
						if (!errorDetected)
							transaction.Commit();
					}
					finally
					{					
						transaction.Dispose();   
					}
				}
                
				// if we had a problem in one job, process all job again and catch it up this time
				if (errorDetected)
				{
					// After a failure, each job of the batch runs again in its own transaction, so
					// one bad job no longer holds back the others. A job that still fails has its
					// messages, inner ones joined by ": ", written to the trace and to the log.
					foreach (IJob job in jobs2Process)
					{
						try
						{
							lock (Engine)
							{
								transaction = engine.BeginTransaction(System.Data.IsolationLevel.Serializable);
								try
								{
									job.Run(transaction);
									transaction.Commit();
								}
								finally
								{					
									transaction.Dispose();   
								}
							}
						}
						catch (Exception ex)
						{
							string details = ex.Message;
							while (ex.InnerException != null)
							{
								ex = ex.InnerException;
								details += ": " + ex.Message;
							}

							string error = "Failed to execute DB job '" + job.GetType().Name + "': " + details;
							System.Diagnostics.Trace.WriteLine(error);
							LogEventArgs.ProcessEventArgs(new LogEventArgs(error, LogLevel.Alert, LogCategory.Default));
						}
					}					
				}
				// Clearing the batch lets PendingJobs fall to the size of the queue.
				jobs2Process = new IJob[0];
                
				// The one-second pause lets jobs pile up, so the next pass can merge more of them.
				Thread.Sleep(1000);
			}
		}

		/// <summary>
		/// Repair runs in three steps: delete executions without a provider, compact the file, and
		/// then rebuild executions for every account and instrument pair. It returns false only
		/// when compaction fails, and reports that failure through the progress window or the log.
		/// </summary>
		internal static bool DoRepairDB(bool showGui)
		{
			string providerExt = Dbms == Dbms.SqlServerCe ? ".sdf" : ".mdb";

			try
			{
				// A failure in this cleanup is ignored, so repair goes on to compaction.
				Engine.ExecuteCommand("delete from nt_execution where provider is null");
			}
			catch {}

			try
			{
				Compact(Cbi.Core.DbDir + "VeltaLia" + providerExt, false);
			}
			catch (Exception e)
			{
				// error1 ends up holding the innermost exception's message, which is appended
				// after the outer one.
				string error1 = string.Empty;
				Exception ex1 = e;
				while (ex1 != null)
				{
					error1 = ex1.Message;
					ex1 = ex1.InnerException;
				}
				Trace.WriteLine("ERROR: Failed to compact DB. Error: " + e.Message + ": " + error1);

				if (showGui)
				{
					Gui.Globals.Progress.Terminate();
					Application.DoEvents();
					LogEventArgs.ProcessEventArgs(new LogEventArgs("Failed to compact DB. Old database is preserved at '" + Cbi.Core.DbDir + "VeltaLia.Old" + providerExt + "'. You need to restore manually. Error: " + e.Message + ": " + error1, LogLevel.Alert, LogCategory.Default));
				}
				else
					LogEventArgs.ProcessEventArgs(new LogEventArgs("ERROR: Failed to compact DB. Error: " + e.Message + ": " + error1, LogLevel.Error, LogCategory.Default));
					
				// Nothing is rebuilt after a failed compaction.
				return false;
			}

			if (showGui)
			{
				Gui.Globals.Progress.Message = "Loading instruments...";
				Application.DoEvents();
			}
			
			ArrayList instruments = new ArrayList();
			// Every instrument that has at least one execution is loaded by id.
			foreach (DataRow row in Engine.GetDataSet("select distinct instrument from nt_execution").Tables[0].Rows)
				instruments.Add(Engine.GetObject(typeof(Instrument), row[0]));
			
			if (showGui)
			{
				Gui.Globals.Progress.Message = "Loading accounts...";
				Application.DoEvents();
			}

			ArrayList accounts = new ArrayList();
			foreach (Account account in Engine.GetObjectSet(typeof(Account), ""))
				accounts.Add(account);
	
			// SQL Server CE gets a fixed early date that its datetime type accepts. Other dialects
			// start from Cbi.Globals.MinDate.
			DateTime minDate = Dbms == Dbms.SqlServerCe ? new DateTime(1753, 1, 1) : Cbi.Globals.MinDate;
			// Executions are rebuilt for every account and instrument pair, each call starting
			// with an empty collection. For example, 3 accounts and 4 instruments give 12 calls.
			foreach (Account account in accounts)
				foreach (Instrument instrument in instruments)
					Execution.DbUpdateExecutions(account, instrument, minDate, new ExecutionCollection());
			// Simulation accounts are resynchronized once all their executions are rebuilt.
			foreach (Account account in accounts)
				if (account.Mode == Mode.Simulation)
					account.SimulationSynchronize();
			return true;
		}

		/// <summary>
		/// Returns the drop-index statement in the dialect's syntax. For SQL Server CE,
		/// ("nt_account","nt_account_ui") gives "drop index nt_account.nt_account_ui"; other
		/// dialects give "drop index nt_account_ui on nt_account".
		/// </summary>
		internal static string DropIndexCmd(string tablename, string indexname)
		{
			if (dbms == Dbms.SqlServerCe)
				return "drop index " + tablename + "." + indexname;
			else return "drop index " + indexname + " on " + tablename;
		}

		/// <summary>
		/// Builds the engine on first use and returns it. Construction opens the empty mapping,
		/// creates nt_version, switches to the version mapping and applies missing updates. It then
		/// opens the full mapping, trims order history and runs Init.
		/// </summary>
		public static ObjectSpace Engine
		{
			get
			{
				// Locking the type makes construction happen once. The lock is reentrant, so
				// Create, Update and Init re-enter it on this thread and receive the engine field
				// while it is still being built.
				lock (typeof(Globals))
				{
					if (engine == null)
					{
						try
						{
							// A missing config section or node leaves the defaults in place, and
							// read errors are ignored.
							if (Cbi.Globals.ConfigFile[Cbi.Globals.ProductName] != null && Cbi.Globals.ConfigFile[Cbi.Globals.ProductName]["Db"] != null && Cbi.Globals.ConfigFile[Cbi.Globals.ProductName]["Db"]["Provider"] != null)
								providerStr = Cbi.Globals.ConfigFile[Cbi.Globals.ProductName]["Db"]["Provider"].InnerText;
						}
						catch {}

						try
						{
							if (Cbi.Globals.ConfigFile[Cbi.Globals.ProductName] != null && Cbi.Globals.ConfigFile[Cbi.Globals.ProductName]["Db"] != null && Cbi.Globals.ConfigFile[Cbi.Globals.ProductName]["Db"]["ConnectionString"] != null)
								connectionString = Cbi.Globals.ConfigFile[Cbi.Globals.ProductName]["Db"]["ConnectionString"].InnerText;
						}
						catch {}
						
						// The first engine uses the Empty.config mapping and is only needed to
						// create nt_version below.
						try
						{
							if (providerStr == "Access")
							{
								dbms = Dbms.Access;
								engine = new ObjectSpace(Assembly.GetExecutingAssembly().GetManifestResourceStream("VeltaLia.Db.Empty.config"), ConnectionString, Provider.Access);
							}	
							else if (providerStr == "MsSql")
							{
								dbms = Dbms.MsSql;
								engine = new ObjectSpace(Assembly.GetExecutingAssembly().GetManifestResourceStream("VeltaLia.Db.Empty.config"), ConnectionString, Provider.MsSql);
							}
							else if (providerStr == "MySql")
							{
								dbms = Dbms.MySql;
								// MySql is reached through a CustomProvider that uses backtick
								// delimiters, @ parameters, LAST_INSERT_ID for identities and
								// LIMIT/OFFSET paging.
								mySqlProvider = new CustomProvider("MySql.Data", "MySql.Data.MySqlClient.MySqlConnection", "MySql.Data.MySqlClient.MySqlDataAdapter");
								mySqlProvider.StartDelimiter="`";
								mySqlProvider.EndDelimiter="`";
								mySqlProvider.ParameterPrefix="@";
								mySqlProvider.IdentityQuery="SELECT LAST_INSERT_ID()";
								mySqlProvider.SelectPageQuery="SELECT * LIMIT {0} OFFSET {1}";
								engine = new ObjectSpace(Assembly.GetExecutingAssembly().GetManifestResourceStream("VeltaLia.Db.Empty.config"), ConnectionString, mySqlProvider);
							}
							else if (providerStr == "SqlServerCe")
							{
								dbms = Dbms.SqlServerCe;
								sqlCeProvider = Globals.CreateSqlCeProvider();
                                engine = new ObjectSpace(Assembly.GetExecutingAssembly().GetManifestResourceStream("VeltaLia.Db.Empty.config"), ConnectionString, sqlCeProvider);
							}
							else
								throw new ArgumentException("Unknown DBMS provider '" + providerStr + "'");
						}
						catch (Exception e)
						{
							// A connection failure shows the connection string and returns null.
							// The engine field stays null, so the next access tries again.
							MessageBox.Show("Unable to connect to database '" + ConnectionString + "': " + e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
							Trace.Assert(false, "Db.Globals.Engine1: " + e);
							return null;
						}

						try
						{
							// create version table
							Create("create table nt_version(version %int% not null,updated datetime,primary key(version))");
						}
						catch {}

						try
						{
							// The Version.config mapping makes NtVersion rows readable, for the
							// max query and the per-version lookups below.
							if (providerStr == "Access")
								engine = new ObjectSpace(Assembly.GetExecutingAssembly().GetManifestResourceStream("VeltaLia.Db.Version.config"), ConnectionString, Provider.Access);
							else if (providerStr == "MsSql")
								engine = new ObjectSpace(Assembly.GetExecutingAssembly().GetManifestResourceStream("VeltaLia.Db.Version.config"), ConnectionString, Provider.MsSql);
							else if (providerStr == "MySql")
								engine = new ObjectSpace(Assembly.GetExecutingAssembly().GetManifestResourceStream("VeltaLia.Db.Version.config"), ConnectionString, mySqlProvider);
							else if (providerStr == "SqlServerCe")
								engine = new ObjectSpace(Assembly.GetExecutingAssembly().GetManifestResourceStream("VeltaLia.Db.Version.config"), ConnectionString, sqlCeProvider);
						}
						catch (Exception e)
						{
							MessageBox.Show("Unable to connect to database '" + ConnectionString + "': " + e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
							Trace.Assert(false, "Db.Globals.Engine2");
							return null;
						}
						
						// get version of the db
						object databaseVersion = engine.ExecuteScalar("select max(version) from nt_version");
						// An empty nt_version returns DBNull, which counts as version 0. A new
						// database therefore runs every step, starting with 500.
						int currentVersion = databaseVersion is DBNull ? 0 : Convert.ToInt32(databaseVersion, Cbi.Globals.CurrentCulture);
						if (currentVersion > versions[versions.Length - 1])
							throw new Exception("Database must be used with a more current version of " + Cbi.Globals.ProductName);

						// update the db
						Gui.Globals.Progress.Initialize(versions.Length, false, null);
						// Versions without an nt_version row are applied in array order. The first
						// failing step shows an error and ends the loop, so the remaining steps
						// wait for the next start.
						foreach (int v in versions)
						{
							if (engine.GetObject(typeof(NtVersion), v) == null)
							{
								try
								{
									Trace.WriteLine("(Db) Db.Globals.get_Engine: updating version=" + v);
									Update(v);
									Trace.WriteLine("(Db) Db.Globals.get_Engine: done");
								}
								catch (Exception e)
								{
									string error = "Error on updating DB: " + (e.InnerException != null ? e.InnerException.Message : e.Message);
									Trace.WriteLine(error);
									MessageBox.Show(error, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
									break;
								}
							} 
						}
						Gui.Globals.Progress.Terminate();
						// The full mapping is loaded only after all updates and replaces the
						// version engine. From here on, Init and all callers use it.
						engine = CreateEngine("VeltaLia.Db.VeltaLia.config");
						// Deletes history rows whose updatetime falls before midnight of the day
						// that lies OrderHistoryMaintained days back. With the default of 30, rows
						// older than the start of the day 30 days ago are removed.
						if (OrderHistoryMaintained > 0)
						{
							SelectProcedure selectProcedure = new SelectProcedure(typeof(OrderStatusEventArgs), "delete from nt_orderhistory where updatetime < @time");
							selectProcedure.AddParameter("@time", DateTime.Now.AddDays(-OrderHistoryMaintained).Date);
							engine.ExecuteCommand(selectProcedure);
						}
						
						// do post update initialization
						Init();
					}
					return engine;
				}
			}
		}

		/// <summary>
		/// Maps each exchange to the TimeZoneInfo of its Windows zone id. The table is filled on
		/// the first read and then returned unchanged.
		/// </summary>
		internal static Hashtable Exchange2TimeZone
		{
			get
			{
				lock (exchange2TimeZone)
				{
					if (exchange2TimeZone.Count > 0)
						return exchange2TimeZone;

					// An id that TimeZoneInfos lacks triggers GetTimeZoneInfo's assertion and is
					// stored with a null value.
					exchange2TimeZone.Add(Exchange.Amex, GetTimeZoneInfo("Eastern Standard Time"));
					exchange2TimeZone.Add(Exchange.Arca, GetTimeZoneInfo("Eastern Standard Time"));
					exchange2TimeZone.Add(Exchange.Asx, GetTimeZoneInfo("AUS Eastern Standard Time"));
					exchange2TimeZone.Add(Exchange.Belfox, GetTimeZoneInfo("Central Europe Standard Time"));
					exchange2TimeZone.Add(Exchange.Box, GetTimeZoneInfo("Eastern Standard Time"));
					exchange2TimeZone.Add(Exchange.Brut, GetTimeZoneInfo("Eastern Standard Time"));
					exchange2TimeZone.Add(Exchange.Cboe, GetTimeZoneInfo("Central Standard Time"));
					exchange2TimeZone.Add(Exchange.Cme, GetTimeZoneInfo("Central Standard Time"));
					exchange2TimeZone.Add(Exchange.ECbot, GetTimeZoneInfo("Central Standard Time"));
					exchange2TimeZone.Add(Exchange.Eurex, GetTimeZoneInfo("Central Europe Standard Time"));
					exchange2TimeZone.Add(Exchange.EurexSW, GetTimeZoneInfo("Central Europe Standard Time"));
					exchange2TimeZone.Add(Exchange.EurexUS, GetTimeZoneInfo("Eastern Standard Time"));
					exchange2TimeZone.Add(Exchange.Globex, GetTimeZoneInfo("Central Standard Time"));
					exchange2TimeZone.Add(Exchange.Hkex, GetTimeZoneInfo("China Standard Time"));
					exchange2TimeZone.Add(Exchange.Hkfe, GetTimeZoneInfo("China Standard Time"));
					exchange2TimeZone.Add(Exchange.IBIdeal, GetTimeZoneInfo("Eastern Standard Time"));
					exchange2TimeZone.Add(Exchange.IBIdealPro, GetTimeZoneInfo("Eastern Standard Time"));
					exchange2TimeZone.Add(Exchange.Ice, GetTimeZoneInfo("GMT Standard Time"));
					exchange2TimeZone.Add(Exchange.Idem, GetTimeZoneInfo("Central Europe Standard Time"));
					exchange2TimeZone.Add(Exchange.Ipe, GetTimeZoneInfo("Central Europe Standard Time"));
					exchange2TimeZone.Add(Exchange.Ise, GetTimeZoneInfo("Eastern Standard Time"));
					exchange2TimeZone.Add(Exchange.Island, GetTimeZoneInfo("Eastern Standard Time"));
					exchange2TimeZone.Add(Exchange.Kse, GetTimeZoneInfo("Korea Standard Time"));
					exchange2TimeZone.Add(Exchange.Liffe, GetTimeZoneInfo("GMT Standard Time"));
					exchange2TimeZone.Add(Exchange.LiffeCommodities, GetTimeZoneInfo("GMT Standard Time"));
					exchange2TimeZone.Add(Exchange.Lse, GetTimeZoneInfo("GMT Standard Time"));
					exchange2TimeZone.Add(Exchange.Matif, GetTimeZoneInfo("Central Europe Standard Time"));
					exchange2TimeZone.Add(Exchange.Me, GetTimeZoneInfo("Eastern Standard Time"));
					exchange2TimeZone.Add(Exchange.Meff, GetTimeZoneInfo("Central Europe Standard Time"));
					exchange2TimeZone.Add(Exchange.Monep, GetTimeZoneInfo("Central Europe Standard Time"));
					exchange2TimeZone.Add(Exchange.Nasdaq, GetTimeZoneInfo("Eastern Standard Time"));
					exchange2TimeZone.Add(Exchange.Nybot, GetTimeZoneInfo("Eastern Standard Time"));
					exchange2TimeZone.Add(Exchange.Nymex, GetTimeZoneInfo("Eastern Standard Time"));
					exchange2TimeZone.Add(Exchange.Nyse, GetTimeZoneInfo("Eastern Standard Time"));
					exchange2TimeZone.Add(Exchange.One, GetTimeZoneInfo("Central Standard Time"));
					exchange2TimeZone.Add(Exchange.Ose, GetTimeZoneInfo("Tokyo Standard Time"));
					exchange2TimeZone.Add(Exchange.Phlx, GetTimeZoneInfo("Eastern Standard Time"));
					exchange2TimeZone.Add(Exchange.Pse, GetTimeZoneInfo("Eastern Standard Time"));
					exchange2TimeZone.Add(Exchange.Sbf, GetTimeZoneInfo("Central Europe Standard Time"));
					exchange2TimeZone.Add(Exchange.Sgx, GetTimeZoneInfo("Singapore Standard Time"));
					exchange2TimeZone.Add(Exchange.Snfe, GetTimeZoneInfo("AUS Eastern Standard Time"));
					exchange2TimeZone.Add(Exchange.Soes, GetTimeZoneInfo("Eastern Standard Time"));
					exchange2TimeZone.Add(Exchange.Swb, GetTimeZoneInfo("Central Europe Standard Time"));
					exchange2TimeZone.Add(Exchange.Tse, GetTimeZoneInfo("Tokyo Standard Time"));
					exchange2TimeZone.Add(Exchange.Tsx, GetTimeZoneInfo("Eastern Standard Time"));
					exchange2TimeZone.Add(Exchange.VirtX, GetTimeZoneInfo("Central Europe Standard Time"));
					exchange2TimeZone.Add(Exchange.Xetra, GetTimeZoneInfo("Central Europe Standard Time"));

					return exchange2TimeZone;
				}
			}
		}

		/// <summary>
		/// An empty id means local time. Any other id is looked up in TimeZoneInfos and asserted to
		/// exist, and a missing one still returns null.
		/// </summary>
		internal static TimeZoneInfo GetTimeZoneInfo(string timeZone)
		{
			if (timeZone.Length == 0)
				return TimeZoneInfo.Local;

			TimeZoneInfo tzi = (TimeZoneInfo) TimeZoneInfos[timeZone];
			Trace.Assert(tzi != null, "Db.Globals.GetTimeZoneInfo: timeZone='" + timeZone + "'");
			return tzi;
		}

		/// <summary>
		/// Imports Instruments.txt when it exists and then makes sure the backtest, replay and
		/// simulation accounts exist. The file may contain session lines, master instrument lines,
		/// roll-over lines and instrument list lines, and each kind is recognized by its field
		/// count or leading keyword. The file is deleted only after a run without errors.
		/// </summary>
		internal static void Init()
		{
			if (File.Exists(Cbi.Core.DbDir + "Instruments.txt"))
			{
				// The master instrument lines run in one transaction. The first roll-over line
				// commits it and starts another (trans), and the first list line does the same
				// after creating instruments (beforeUpdate).
				bool beforeUpdate = true;
				bool trans = true;
				bool fileError = false;

				Hashtable masterInstruments = new Hashtable();

				string line = null;
				StreamReader reader = File.OpenText(Cbi.Core.DbDir + "Instruments.txt");
				Gui.Globals.Progress.Initialize(0, true, null);
				Transaction transaction = null;
				try
				{
					transaction = engine.BeginTransaction(IsolationLevel.Serializable);
					while ((line = reader.ReadLine()) != null)
					{
						// Leading and trailing spaces and tabs are stripped. Blank lines and lines
						// starting with '#' are then skipped.
						line = Regex.Replace(line, "^[\\ \\t]*", "");
						line = Regex.Replace(line, "[\\ \\t]*$", "");

						if (line.Length == 0 || line[0] == '#')
							continue;

						string[] fields = line.Split(';');
						try
						{
							// A roll-over line has exactly four fields, the first being
							// "@rollover" in any case. The first such line commits the master
							// instruments read so far, so the roll-overs can find them.
							if (fields.Length == 4 && fields[0].Trim().ToLower() == "@rollover")
							{
								if (trans)
								{
									transaction.Commit();
									transaction.Dispose();
									transaction = engine.BeginTransaction(IsolationLevel.Serializable);
									trans = false;
								}
								ProcessRollOver(masterInstruments, transaction, fields);
								continue;
							}

							// A session line needs at least four fields. Its time zone in the
							// third field must be a system zone id, or the line is skipped and
							// counted as an error.
							if (fields.Length >= 4 && fields[0].Trim().ToLower() == "@session")
							{
								try
								{
									TimeZoneInfo.FindSystemTimeZoneById(fields[2].Trim());
								}
								catch
								{
									fileError = true;
									Trace.WriteLine("ERROR on processing 'Instruments.txt' file, timezone definition doesn't exist for timezone '" + fields[2].Trim() + "'.");
									continue;
								}
								ProcessSession(transaction, fields);
								continue;
							}
							
							// A two-field line assigns a list name to a comma-separated set of
							// instruments. The first such line creates instruments for every
							// master instrument still in masterInstruments and commits.
							if (fields.Length == 2)
							{
								if (beforeUpdate)
								{
									foreach (MasterInstrument instr in masterInstruments.Values)
										CreateInstruments(transaction, instr);
									transaction.Commit();
									transaction.Dispose();
									transaction = engine.BeginTransaction(IsolationLevel.Serializable);
									beforeUpdate = false;
								}
								ProcessInstrumentList(transaction, fields[0], fields[1]);
								continue;
							}
							
							// Any other line must be a master instrument with 13 fields. A line
							// failing any mandatory-field check is traced, counted as an error and
							// skipped.
							if (fields.Length != 13)
							{
								fileError = true;
								Trace.WriteLine("ERROR on processing 'Instruments.txt' file, wrong number of fields (" + fields.Length + "): " + line);
								continue;
							}
							
							if (fields[0].Length == 0)
							{
								fileError = true;
								Trace.WriteLine("ERROR on processing 'Instruments.txt' file, instrument name field is mandatory: " + line);
								continue;
							}
							
							if (!MasterInstrument.IsValidName(fields[0].Trim()))
							{
								fileError = true;
								Trace.WriteLine("ERROR on processing 'Instruments.txt' file, instrument name only can hold letters and digits and underscore: " + line);
								continue;
							}
							
							if (fields[3].Length == 0)
							{
								fileError = true;
								Trace.WriteLine("ERROR on processing 'Instruments.txt' file, instrument type field is mandatory: " + line);
								continue;
							}

							if (fields[6].Length == 0)
							{
								fileError = true;
								Trace.WriteLine("ERROR on processing 'Instruments.txt' file, currency field is mandatory: " + line);
								continue;
							}

							if (fields[7].Length == 0)
							{
								fileError = true;
								Trace.WriteLine("ERROR on processing 'Instruments.txt' file, pointvalue field is mandatory: " + line);
								continue;
							}

							if (fields[8].Length == 0)
							{
								fileError = true;
								Trace.WriteLine("ERROR on processing 'Instruments.txt' file, ticksize field is mandatory: " + line);
								continue;
							}

							if (fields[10].Length == 0)
							{
								fileError = true;
								Trace.WriteLine("ERROR on processing 'Instruments.txt' file, exchanges is mandatory: " + line);
								continue;
							}

							// The master instrument is found or created by name and numeric type,
							// and the remaining fields then overwrite its properties.
							MasterInstrument masterInstrument = MasterInstrument.GetObject(fields[0].Trim(), (InstrumentType) Convert.ToInt32(fields[3].Trim(), CultureInfo.InvariantCulture));
							if (masterInstrument == null)
							{
								masterInstrument = new MasterInstrument(fields[0].Trim(), (InstrumentType) Convert.ToInt32(fields[3].Trim(), CultureInfo.InvariantCulture));
								Engine.StartTracking(masterInstrument, InitialState.Inserted);
							}

							masterInstrument.Description = fields[1].Trim().Length == 0 ? "" : fields[1].Trim();
							masterInstrument.Currency = (Currency) Convert.ToInt32(fields[6].Trim(), CultureInfo.InvariantCulture);
							masterInstrument.PriceLevel = fields[11].Trim().Length == 0 ? 0 : Convert.ToDouble(fields[11].Trim(), CultureInfo.InvariantCulture);
							masterInstrument.PointValue = Convert.ToDouble(fields[7].Trim(), CultureInfo.InvariantCulture);
							masterInstrument.SessionTemplate = fields[2].Trim();
							masterInstrument.Url = fields[9].Trim().Length == 0 ? "" : fields[9].Trim();
							// Currency tick sizes are divided by the sub-pip setting. For example,
							// 0.0001 becomes 0.00001 with TenthPip and 0.00005 with HalfPip.
							if (masterInstrument.InstrumentType == InstrumentType.Currency && MasterInstrument.SubPipSupport == SubPipSupport.TenthPip)
								masterInstrument.TickSize = Convert.ToDouble(fields[8].Trim(), CultureInfo.InvariantCulture) / 10.0;
							else if (masterInstrument.InstrumentType == InstrumentType.Currency && MasterInstrument.SubPipSupport == SubPipSupport.HalfPip)
								masterInstrument.TickSize = Convert.ToDouble(fields[8].Trim(), CultureInfo.InvariantCulture) / 2.0;
							else 
								masterInstrument.TickSize = Convert.ToDouble(fields[8].Trim(), CultureInfo.InvariantCulture);

                            int i = 0;
                            string exchanges = fields[10].Trim();
                            string[] providerSymbols = fields[12].Trim().Length == 0 ? null : fields[12].Trim().Split(',');

                            // Exchange names are parsed with Enum.Parse, so one unknown name
                            // throws and the whole line is skipped by the catch below.
                            masterInstrument.Exchanges = new Exchange[exchanges.Split(',').Length];
							foreach (string exchange in exchanges.Split(','))
								masterInstrument.Exchanges[i++] = (Exchange) Enum.Parse(typeof(Exchange), exchange);
							// A stock that lists no Exchange.Default gets it appended as an extra
							// exchange.
							if (masterInstrument.InstrumentType == InstrumentType.Stock && Array.IndexOf(masterInstrument.Exchanges, Exchange.Default) < 0)
							{
								Exchange[] temp = new Exchange[masterInstrument.Exchanges.Length + 1];
								masterInstrument.Exchanges.CopyTo(temp, 0);
								temp[temp.Length - 1] = Exchange.Default;
								masterInstrument.Exchanges = temp;
							}
							// The key is name + '|' + type. Only the first line for a given master
							// instrument is stored, and ProcessRollOver removes entries it
							// handles.
							if (!masterInstruments.Contains(masterInstrument.Name + '|' + masterInstrument.InstrumentType))
								masterInstruments.Add(masterInstrument.Name + '|' + masterInstrument.InstrumentType, masterInstrument);

							// The twelfth field holds comma-separated provider symbols. Each
							// position maps to one or more providers in the switch, and positions
							// past the last case are ignored.
							for (int index = 0; providerSymbols != null && index < providerSymbols.Length; ++index)
							{
								// An empty entry means the instrument's own name, and "-" stores
								// an empty symbol. For example, ",-,XYZ" gives the name, "" and
								// "XYZ" for the first three positions.
								string symbol = providerSymbols[index].Length == 0 ? masterInstrument.Name : (providerSymbols[index] == "-" ? "" : providerSymbols[index]);
								
								switch (index)
								{
									case 0: masterInstrument.SetProviderName(CP.InteractiveBrokers, symbol); break;
									case 1: masterInstrument.SetProviderName(CP.MBTrading, symbol); break;
									case 2: masterInstrument.SetProviderName(CP.Patsystems, symbol); break;
									case 3: masterInstrument.SetProviderName(CP.TrackData, symbol); break;
									case 4: masterInstrument.SetProviderName(CP.Dtn, symbol); masterInstrument.SetProviderName(CP.Provider7, symbol); break;
									case 5: masterInstrument.SetProviderName(CP.ESignal, symbol); break;
									case 6: masterInstrument.SetProviderName(CP.Yahoo, symbol); break;
									case 7: masterInstrument.SetProviderName(CP.CyberTrader, symbol); break;
									case 8: masterInstrument.SetProviderName(CP.Photon, symbol); break;
									case 9: masterInstrument.SetProviderName(CP.TradingTechnologies, symbol); break;
									case 10: masterInstrument.SetProviderName(CP.External, symbol); break;
						            case 11: masterInstrument.SetProviderName(CP.Hosted, symbol); masterInstrument.SetProviderName(CP.Provider14, symbol); masterInstrument.SetProviderName(CP.Provider19, symbol); masterInstrument.SetProviderName(CP.Provider4, symbol); masterInstrument.SetProviderName(CP.Provider5, symbol); break;
									case 12: masterInstrument.SetProviderName(CP.Gain, symbol); break;
									case 13: masterInstrument.SetProviderName(CP.FFastFill, symbol); break;
									case 14: masterInstrument.SetProviderName(CP.RolfeAndNolan, symbol); break;
									case 15: masterInstrument.SetProviderName(CP.OpenTick, symbol); break;
									case 16: masterInstrument.SetProviderName(CP.Tda, symbol); break;
									case 17: masterInstrument.SetProviderName(CP.Collective2, symbol); break;
									case 18: masterInstrument.SetProviderName(CP.Provider1, symbol); break;
									case 19: masterInstrument.SetProviderName(CP.Provider2, symbol); break;
									case 20: masterInstrument.SetProviderName(CP.Provider3, symbol); break;
									case 21: masterInstrument.SetProviderName(CP.Provider6, symbol); break;
									case 22: masterInstrument.SetProviderName(CP.Provider8, symbol); masterInstrument.SetProviderName(CP.Provider12, symbol); masterInstrument.SetProviderName(CP.Provider18, symbol); break;
									case 23: masterInstrument.SetProviderName(CP.Provider10, symbol); masterInstrument.SetProviderName(CP.Provider21, symbol); break;
									case 24: masterInstrument.SetProviderName(CP.Provider11, symbol); break;
									case 25: masterInstrument.SetProviderName(CP.Provider13, symbol); break;
									case 26: masterInstrument.SetProviderName(CP.Provider16, symbol); break;
								}
							}

							// The master instrument is written with its object graph inside the
							// current import transaction.
							transaction.PersistChanges(masterInstrument, PersistDepth.ObjectGraph);
							// An abort from the progress window stops reading. The work done so
							// far is still committed below.
							if (Gui.Globals.Progress.Aborted)
								break;
						}
						catch (Exception e)
						{
							// A failing line is only traced, so fileError is not set by it.
							Trace.WriteLine("ERROR on processing 'Instruments.txt' file, exception caught: " + line + ": " + e.Message);
						}
					}
					// Commits whatever phase is open. Any exception outside a line's own catch
					// rolls back only that phase, because earlier phases are already committed.
					transaction.Commit();
				}
				catch (Exception e)
				{
					transaction.Rollback();
					throw e;
				}
				finally
				{
					transaction.Dispose();
				}

				reader.Close();
				
				// Every master instrument whose session template does not resolve counts as a file
				// error.
				foreach (MasterInstrument instrument in MasterInstrument.GetObjects())
					if (Session.String2Session(instrument.SessionTemplate) == null)
					{
						fileError = true;
						Trace.WriteLine("ERROR on processing 'Instruments.txt' file, instrument '" + instrument.Name + "' has no existing session: " + instrument.SessionTemplate);
					}
					
				// The file is kept after any error or abort, so it is read again on the next
				// start.
				if (!fileError && !Gui.Globals.Progress.Aborted)
					File.Delete(Cbi.Core.DbDir + "Instruments.txt");

				// create default instrument list
				if (Cbi.InstrumentList.GetObject("Default") == null)
				{
					// The Default list holds the front contracts of six futures. Each is added
					// only when its instrument exists for the computed expiry.
					InstrumentList defaultInstrumentList = new InstrumentList("Default");
					Engine.StartTracking(defaultInstrumentList, InitialState.Inserted);

					DateTime now = DateTime.Now;
					DateTime nextMonth = new DateTime(now.Year, now.Month, now.Day).AddMonths(1);
					DateTime refDate;
					Instrument instrument = null;
					MasterInstrument masterInstrument = null;
					
					// refDate is the last day of the current month. On day 15 of a 30-day month,
					// the first day of next month minus one day gives day 30.
					refDate = new DateTime(nextMonth.Year, nextMonth.Month, 1).AddDays(-1);
				
					masterInstrument = MasterInstrument.GetObject("ES", InstrumentType.Future);
					instrument = Instrument.GetObject("ES", InstrumentType.Future, Exchange.Globex, masterInstrument.NextExpiry(refDate), 0, Right.Unknown);
					if (instrument != null)
						defaultInstrumentList.Instruments.Add(instrument);

					masterInstrument = MasterInstrument.GetObject("FDAX", InstrumentType.Future);
					instrument = Instrument.GetObject("FDAX", InstrumentType.Future, Exchange.Eurex, masterInstrument.NextExpiry(refDate), 0, Right.Unknown);
					if (instrument != null)
						defaultInstrumentList.Instruments.Add(instrument);

					masterInstrument = MasterInstrument.GetObject("NQ", InstrumentType.Future);
					instrument = Instrument.GetObject("NQ", InstrumentType.Future, Exchange.Globex, masterInstrument.NextExpiry(refDate), 0, Right.Unknown);
					if (instrument != null)
						defaultInstrumentList.Instruments.Add(instrument);

					masterInstrument = MasterInstrument.GetObject("TF", InstrumentType.Future);
					instrument = Instrument.GetObject("TF", InstrumentType.Future, Exchange.Nybot, masterInstrument.NextExpiry(refDate), 0, Right.Unknown);
					if (instrument != null)
						defaultInstrumentList.Instruments.Add(instrument);

					masterInstrument = MasterInstrument.GetObject("YM", InstrumentType.Future);
					instrument = Instrument.GetObject("YM", InstrumentType.Future, Exchange.Globex, masterInstrument.NextExpiry(refDate), 0, Right.Unknown);
					if (instrument != null)
						defaultInstrumentList.Instruments.Add(instrument);

					masterInstrument = MasterInstrument.GetObject("ZB", InstrumentType.Future);
					instrument = Instrument.GetObject("ZB", InstrumentType.Future, Exchange.Globex, masterInstrument.NextExpiry(refDate), 0, Right.Unknown);
					if (instrument != null)
						defaultInstrumentList.Instruments.Add(instrument);
					
					Engine.PersistChanges(defaultInstrumentList, PersistDepth.ObjectGraph);
				}

				if (Cbi.InstrumentList.GetObject("RSS") == null)
				{
					// An empty RSS list is created when none exists.
					InstrumentList defaultRssInstrumentList = new InstrumentList("RSS");
					Engine.StartTracking(defaultRssInstrumentList, InitialState.Inserted);
					Engine.PersistChanges(defaultRssInstrumentList, PersistDepth.ObjectGraph);
				}

				Gui.Globals.Progress.Terminate();
			}

			// create special accounts
			IList accounts;
			// Each special account is looked up in Simulation mode, the mode it is created in, so a
			// later start finds it instead of inserting it again.
			accounts = Engine.GetObjectSet(typeof(Account), "name = '" + Cbi.Connection.BacktestAccountName + "' and provider = " + (int) CP.Simulator + " and mode = " + (int) Mode.Simulation);
			if (accounts.Count == 0)
			{
				Account account = new Account();
				account.Mode = Mode.Simulation;
				account.Name = Cbi.Connection.BacktestAccountName;
				account.Provider = CP.Simulator;
				Engine.StartTracking(account, InitialState.Inserted);
				Engine.PersistChanges(account);
			}
			accounts = Engine.GetObjectSet(typeof(Account), "name = '" + Cbi.Connection.ReplayAccountName + "' and provider = " + (int) CP.Simulator + " and mode = " + (int) Mode.Simulation);
			if (accounts.Count == 0)
			{
				Account account = new Account();
				account.Mode = Mode.Simulation;
				account.Name = Cbi.Connection.ReplayAccountName;
				account.Provider = CP.Simulator;
				Engine.StartTracking(account, InitialState.Inserted);
				Engine.PersistChanges(account);
			}
			accounts = Engine.GetObjectSet(typeof(Account), "name = '" + Cbi.Connection.SimulationAccountName + "' and provider = " + (int) CP.Simulator + " and mode = " + (int) Mode.Simulation);
			if (accounts.Count == 0)
			{
				Account account = new Account();
				account.Mode = Mode.Simulation;
				account.Name = Cbi.Connection.SimulationAccountName;
				account.Provider = CP.Simulator;
				Engine.StartTracking(account, InitialState.Inserted);
				Engine.PersistChanges(account);
			}
		}

		/// <summary>
		/// Queues the job when asynchronous jobs are enabled.
		/// </summary>
		internal static void NewJob(IJob job)
		{
			NewJob(job, false);
		}

		/// <summary>
		/// Runs a job either on the DB thread or synchronously. With forceSync, with AsyncJobs off,
		/// or while the application exits, the job runs on the caller's thread after the queue has
		/// drained. This keeps it ordered after every job queued before it.
		/// </summary>
		internal static void NewJob(IJob job, bool forceSync)
		{
			// During exit, jobs run synchronously, because the DB thread returns once it sees exit
			// with an empty queue.
			if (AsyncJobs && !forceSync && !Gui.Globals.ApplicationExiting)
			{
				lock (syncNewJobs)
				{
					lock (jobQueue)
					{
						jobQueue.Add(job);
						// The DB thread is started lazily by the first queued job, and again after
						// ApplicationExit cleared it.
						if (dbThread == null)
						{
							dbThread = new Thread(new ThreadStart(DBThreadProc));
							dbThread.Name = "DB thread";
							dbThread.Start();
						}
					}
					// The pulse wakes the DB thread if it is waiting on an empty queue.
					lock (syncJobQueue)
						Monitor.Pulse(syncJobQueue);
				}
				return;
			}

			lock (Engine)
			{
				lock (syncNewJobs)
				{
					// The wait gives up Engine (a caller's hold too, as Recover's): the DB thread may
					// have taken a batch that it writes under Engine before it takes the queue again.
					while (jobQueue.Count > 0)
						Monitor.Wait(Engine, 10);
					
					// The job gets its own serializable transaction. It is committed only if Run
					// returns, and disposed in every case.
					Transaction transaction = Engine.BeginTransaction(System.Data.IsolationLevel.Serializable);
					try
					{	
						job.Run(transaction);
						transaction.Commit();
					}
					finally
					{					
						transaction.Dispose();   
					}
				}
			}
		}

		/// <summary>
		/// Values above 1000 are cut to 1000. Zero or a negative value turns off the start-up trim.
		/// </summary>
		public static int OrderHistoryMaintained
		{
			get { return orderHistoryMaintained; }
			set { orderHistoryMaintained = Math.Min(value, 1000); }
		}

		/// <summary>
		/// Counts both the queued jobs and the batch the DB thread is running.
		/// </summary>
		internal static int PendingJobs
		{
			get { return jobs2Process.Length + jobQueue.Count; }
		}

		/// <summary>
		/// Replaces the members of the named list with the instruments named on the line, creating
		/// the list when it does not exist.
		/// </summary>
		private static void ProcessInstrumentList(Transaction transaction, string listName, string instruments)
		{
			listName = listName.Trim();
			InstrumentList instrList = null;

			if ((instrList = InstrumentList.GetObject(listName)) == null)
			{
				instrList = new InstrumentList(listName);
				Engine.StartTracking(instrList, InitialState.Inserted);
			}
			// The list is cleared first, so the line defines its whole membership.
			instrList.Instruments.Clear();

			foreach (string instrument in instruments.Trim().Split(','))
			{
				// Names that do not resolve to an instrument are traced and left out, while the
				// rest of the list is still saved.
				Instrument instr = Instrument.GetObject(instrument.Trim());
				if (instr != null)
					instrList.Instruments.Add(instr);
                else
                    Trace.WriteLine("ERROR on processing 'Instruments.txt' file, instrument '" + instrument.Trim() + "' can't be added to list '" + listName + "', since it does not exist");
			}

			transaction.PersistChanges(instrList, PersistDepth.ObjectGraph);
		}

		/// <summary>
		/// Replaces a master instrument's roll-overs with those on the line, then creates the
		/// matching instruments. fields[1] is the name, fields[2] the numeric type, and fields[3]
		/// holds the entries separated by spaces or tabs.
		/// </summary>
		private static void ProcessRollOver(Hashtable masterInstruments, Transaction transaction, string[] fields)
		{
			MasterInstrument masterInstrument = MasterInstrument.GetObject(fields[1].Trim(), (InstrumentType) Convert.ToInt32(fields[2].Trim()));
			if (masterInstrument == null)
			{
				Trace.WriteLine("ERROR on processing 'Instruments.txt' file, roll over date can't be added, since " + ((InstrumentType) Convert.ToInt32(fields[2].Trim())).ToString().ToLower() + " '" + fields[1].Trim() + "' does not exist");
				return;
			}
			
			// Taking the master instrument out of masterInstruments keeps Init from creating its
			// instruments a second time.
			if (masterInstruments.Contains(masterInstrument.Name + '|' + masterInstrument.InstrumentType))
				masterInstruments.Remove(masterInstrument.Name + '|' + masterInstrument.InstrumentType);

			RollOverCollection rollOvers = new RollOverCollection();
			foreach (string rollOver in fields[3].Trim().Split(' ', '\t'))
			{
				try
				{
					string[] rollOverData = rollOver.Trim().Split(',');
					// An entry is either "yyyyMMdd" or "M-YY,yyyyMMdd". The date part is the roll
					// date. The contract month is the roll date itself, or the first day of month
					// M in year 2000 + YY.
					DateTime date = DateTime.ParseExact((rollOverData.Length == 1 ? rollOverData[0] : rollOverData[1]), "yyyyMMdd", CultureInfo.InvariantCulture);
					DateTime contractMonth = date;
					if (rollOverData.Length > 1)
					{
						string[] temp = rollOverData[0].Trim().Split('-');
						contractMonth = new DateTime(2000 + Convert.ToInt32(temp[1]), Convert.ToInt32(temp[0]), 1);
					}
					rollOvers.Add(new RollOver(contractMonth, date, double.NaN));
				}
				catch (Exception e)
				{
					Trace.WriteLine("ERROR on processing roll over date '" + rollOver + "' for " + ((InstrumentType) Convert.ToInt32(fields[2].Trim())).ToString().ToLower() + " '" + fields[1].Trim() + "' could not be parsed: " + e.Message);
					// One unparsable entry ends the whole line, so the master instrument keeps its
					// old roll-overs.
					return;
				}
			}

			// Roll-overs are matched by Date. Existing ones missing from the line are removed, and
			// new ones are added once; a date already present keeps its existing contract month.
			lock (masterInstrument.RollOverCollection)
			{
				ArrayList toBeRemoved = new ArrayList();
				foreach (RollOver r in masterInstrument.RollOverCollection)
				{
					bool contains = false;
					foreach (RollOver rollOver in rollOvers)
					{
						if (rollOver.Date == r.Date)
							contains = true;
					}

					if (!contains)
						toBeRemoved.Add(r);
				}
				
				foreach (RollOver r in toBeRemoved)
					masterInstrument.RollOverCollection.Remove(r);

				foreach (RollOver rollOver in rollOvers)
				{
					bool contains = false;
					foreach (RollOver r in masterInstrument.RollOverCollection)
					{
						if (r.Date == rollOver.Date)
							contains = true;
					}

					if (!contains)
						masterInstrument.RollOverCollection.Add(rollOver);
				}
			}

			lock (Engine)
				transaction.PersistChanges(masterInstrument, PersistDepth.ObjectGraph);
			// Instruments are created for every contract month now present, plus the continuous
			// contract.
			CreateInstruments(transaction, masterInstrument);
		}

		/// <summary>
		/// Creates or updates the session template named in fields[1]. Init has already confirmed
		/// that the time zone in fields[2] exists.
		/// </summary>
		private static void ProcessSession(Transaction transaction, string[] fields)
		{
			Session session = (Session) Engine.GetObject(typeof(Session), fields[1].Trim());
			if (session == null)
			{
				session = new Session();
				session.TemplateName = fields[1].Trim();
				Engine.StartTracking(session, InitialState.Inserted);
			}
			
			session.TimeZone = fields[2].Trim();
			// The sessions of day (the fields from the fourth on, each ';' separated) are parsed with a
			// leading "@" and only their SessionsOfDay is kept.
			session.SessionsOfDay = Session.String2Session("@" + string.Join(";", fields, 3, fields.Length - 3).Trim()).SessionsOfDay;
			transaction.PersistChanges(session, PersistDepth.SingleObject);
		}

		/// <summary>
		/// Reconciles one account with the database after a connection. Executions and orders
		/// reported by the broker are merged with the stored rows, and missing rows and status
		/// updates are written in one transaction. The stored non-terminal strategies are then
		/// restored. Anything tied to an instrument type the connection does not support is
		/// collected and reported once.
		/// </summary>
		internal static void Recover(Cbi.Account account)
		{
            Hashtable pendingInstruments = new Hashtable();
			if (Cbi.Globals.TraceSwitch.Connect)
				Trace.WriteLine("(Db) Db.Globals.Recover1: '" + account.Name + "'");

			Transaction transaction;
			SelectProcedure selectProcedure;
			ExecutionCollection dbExecutions;
			ExecutionCollection tempExecutions, accountExecutions;
			OrderCollection accountHistoryOrders;
			// The Engine lock covers the whole recovery, including the synchronous strategy jobs
			// further down. Those jobs re-enter the lock.
			lock (Engine)
			{
				transaction = Engine.BeginTransaction(System.Data.IsolationLevel.Serializable);
				// an exception before the commit rolls the transaction back and closes it
				try
				{
				selectProcedure = new SelectProcedure(typeof(Execution), "select * from nt_execution where account = @account and executiontime >= @mintime and executiontime <= @maxtime order by executiontime, counterid");
				selectProcedure.AddParameter("@account", account.Id);
				// Executions are read from midnight one day back, or three days back with
				// ExtendedExecutionsLookback, up to midnight two days ahead, ordered by time and
				// counter id.
				selectProcedure.AddParameter("@mintime", account.Connection.Now.AddDays((Array.IndexOf(account.Connection.Features, Feature.ExtendedExecutionsLookback) >= 0) ? -3 : -1).Date);
				selectProcedure.AddParameter("@maxtime", account.Connection.Now.AddDays(2).Date);
				dbExecutions = new ExecutionCollection();
				foreach (Execution execution in Engine.GetObjectSet(selectProcedure))
				{
                    // Executions named "Virtual Entry Execution" are left out of recovery.
                    if (execution.Name == "Virtual Entry Execution")
                        continue;
					execution.Account = account;
					// Only instrument types the connection supports are recovered. The rest are
					// noted for the warning at the end.
					if (Array.IndexOf(account.Connection.InstrumentTypes, execution.Instrument.MasterInstrument.InstrumentType) >= 0)
						dbExecutions.Add(execution);
					else
					{
						if (!pendingInstruments.Contains(execution.Instrument.Id))
							pendingInstruments.Add(execution.Instrument.Id, execution.Instrument);
					}
				}

				tempExecutions = new ExecutionCollection();
				tempExecutions.PositionsEnabled = false;
				foreach (Execution execution in account.Executions)
					tempExecutions.Add(execution);
				// Broker executions are walked in counter-id order, so each new fill sees the
				// position left by the fills before it.
				tempExecutions.Sort(new Execution.CompareCounterId());
				foreach (Execution execution in tempExecutions)
				{
					// An execution already stored, matched by ExecutionId, is kept as loaded.
					if (dbExecutions.FindByExecId(execution.ExecutionId) != null)
						continue;

					// A start-of-day execution is the position itself: long 3 gives +3 and short 3
					// gives -3.
					if (execution.Sod)
						execution.Position = ((execution.MarketPosition == MarketPosition.Long ? 1 : -1) * execution.Quantity);
					else
					{
						bool foundPrev = false;
						// The scan goes backwards, so the latest execution of the same instrument
						// defines the prior position.
						for (int i = dbExecutions.Count - 1; i >= 0; --i)
						{
							if (dbExecutions[i].Instrument.FullName != execution.Instrument.FullName)
								continue;

							// This classifies the fill against the prior position. If the prior
							// position is flat or the fill is on the same side, it is an entry. If
							// it is opposite and larger than the prior position, it is both an
							// entry and an exit. Otherwise it is an exit. For example, with a
							// prior position of +2 and sell 5, the new position is -3.
							if (dbExecutions[i].Position == 0)
								execution.Entry = true;
							else if (dbExecutions[i].Position > 0 && execution.MarketPosition == MarketPosition.Long
								|| dbExecutions[i].Position < 0 && execution.MarketPosition == MarketPosition.Short)
								execution.Entry = true;
							else if (dbExecutions[i].Position > 0 && execution.MarketPosition == MarketPosition.Short && execution.Quantity > dbExecutions[i].Position
								|| dbExecutions[i].Position < 0 && execution.MarketPosition == MarketPosition.Long && execution.Quantity > Math.Abs(dbExecutions[i].Position))
							{
								execution.Entry = true;
								execution.Exit = true;
							}
							else
								execution.Exit = true;
							execution.Position = dbExecutions[i].Position + ((execution.MarketPosition == MarketPosition.Long) ? 1 : -1) * execution.Quantity;
							foundPrev = true;
							break;
						}

						if (!foundPrev)
						{
							// Without an earlier fill, a live connection that reports start-of-day
							// executions takes the position from them. With a start-of-day long 3
							// and a sell of 1, the fill is an exit and the position becomes 2.
							if (account.Mode != Mode.Simulation && Array.IndexOf(account.Connection.Features, Feature.StartOfDayExecutions) >= 0) 	// retrieve running position from a potential sod execution
							{
								foreach (Execution svrExecution in account.Executions)
								{
									if (svrExecution.Sod && svrExecution.Instrument.FullName == execution.Instrument.FullName)
									{
										foundPrev = true;
										execution.Entry = (execution.MarketPosition == svrExecution.MarketPosition);
										execution.Exit = (execution.MarketPosition != svrExecution.MarketPosition);
										execution.Position =  (int) (((svrExecution.MarketPosition == MarketPosition.Long) ? 1 : -1) * svrExecution.Quantity + ((execution.MarketPosition == MarketPosition.Long) ? 1 : -1) * execution.Quantity);
										break;
									}
								}

								if (!foundPrev)
								{
									execution.Entry = true;
									execution.Position =  (int) ((execution.MarketPosition == MarketPosition.Long ? 1 : -1) * execution.Quantity);
								}
							}
							else
							{
								execution.Entry = true;
								execution.Exit = false;
								execution.Position =  (int) ((execution.MarketPosition == MarketPosition.Long ? 1 : -1) * execution.Quantity);
							}
						}

						// Only new fills that are not start-of-day are inserted. Start-of-day
						// executions join the list but are not stored.
						Engine.StartTracking(execution, InitialState.Inserted);
						transaction.PersistChanges(execution);
					}

					if (execution.Instrument.MasterInstrument.InstrumentType == InstrumentType.Currency)
						Trace.WriteLine("ERROR: Unable to calculate conversation rate for new execution " + execution);

					dbExecutions.Add(execution);
				}

				dbExecutions.Sort(new Execution.CompareTimeCounterId());

				// backtested or orphaned executions can still have minimum values, which are not good
				DateTime lastDate = Cbi.Globals.MinDate;
				// Times are made strictly increasing by one tick each. For example, three
				// executions all at time T become T, T+1 tick and T+2 ticks.
				foreach (Execution execution in dbExecutions)
				{
					if (execution.Time <= lastDate)
						execution.Time = lastDate.AddTicks(1);
					lastDate = execution.Time;
				}

				// The account keeps the executions the broker reported now, together with all
				// stored executions from today.
				account.Executions.Clear();
				foreach (Execution execution in dbExecutions)
				{
					if (tempExecutions.FindByExecId(execution.ExecutionId) != null || execution.Time.Date == account.Connection.Now.Date)
						account.Executions.Add(execution);
				}

				// The broker's orders are set aside as accountHistoryOrders. account.Orders is
				// then rebuilt from the reconciliation below.
				accountHistoryOrders = new OrderCollection();
				foreach (Cbi.Order order in account.Orders)
					accountHistoryOrders.Add(order);
				account.Orders.Clear();

				// Stored orders updated between midnight one day back and midnight two days ahead
				// are loaded.
				selectProcedure = new SelectProcedure(typeof(Cbi.Order), "select * from nt_order where account = @account and updatetime >= @mintime and updatetime <= @maxtime order by updatetime");
				selectProcedure.AddParameter("@account", account.Id);
				selectProcedure.AddParameter("@mintime", account.Connection.Now.AddDays(-1).Date);
				selectProcedure.AddParameter("@maxtime", account.Connection.Now.AddDays(2).Date);
				OrderCollection headerOrders = new OrderCollection();
				foreach (Cbi.Order order in Engine.GetObjectSet(selectProcedure))
				{
					order.Account = account;
					if (Array.IndexOf(account.Connection.InstrumentTypes, order.Instrument.MasterInstrument.InstrumentType) >= 0)
					{
						order.Account = account;
						headerOrders.Add(order);
					}
					else
					{
						if (!pendingInstruments.Contains(order.Instrument.Id))
							pendingInstruments.Add(order.Instrument.Id, order.Instrument);
					}
				}

				// Simulation accounts also recover older orders that are still working: every
				// stored order before yesterday's midnight that is not cancelled, filled, rejected
				// or unknown.
				if (account.Mode == Mode.Simulation)
				{
					selectProcedure = new SelectProcedure(typeof(Cbi.Order), "select * from nt_order where account = @account and updatetime < @maxtime and orderstate <> " + (int) OrderState.Cancelled + " and orderstate <> " + (int) OrderState.Filled + " and orderstate <> " + (int) OrderState.Rejected + " and orderstate <> " + (int) OrderState.Unknown + " order by updatetime");
					selectProcedure.AddParameter("@account", account.Id);
					selectProcedure.AddParameter("@maxtime", account.Connection.Now.AddDays(-1).Date);
					foreach (Cbi.Order order in Engine.GetObjectSet(selectProcedure))
					{
						order.Account = account;
						if (Array.IndexOf(account.Connection.InstrumentTypes, order.Instrument.MasterInstrument.InstrumentType) >= 0)
						{
							order.Account = account;
							headerOrders.Add(order);
						}
						else
						{
							if (!pendingInstruments.Contains(order.Instrument.Id))
								pendingInstruments.Add(order.Instrument.Id, order.Instrument);
						}
					}
				}

				// Each broker order is matched to a stored order by OrderId. With no match, the
				// order is new and is stored together with its history.
				foreach (Cbi.Order accountHistoryOrder in accountHistoryOrders)
				{
					Cbi.Order headerOrder = headerOrders.FindByOrderId(accountHistoryOrder.OrderId, false);

					if (headerOrder == null)
					{
						// A match from the second lookup means the broker order is skipped
						// entirely and not added to account.Orders.
						headerOrder = headerOrders.FindByOrderId(accountHistoryOrder.OrderId, true);
						if (headerOrder != null)
							continue;

						headerOrder = accountHistoryOrder;
						foreach (OrderStatusEventArgs orderStatusEventArgs in headerOrder.History)
						{
							Engine.StartTracking(orderStatusEventArgs, InitialState.Inserted);
							orderStatusEventArgs.Order = headerOrder;
						}

						transaction.PersistChanges(headerOrder, PersistDepth.ObjectGraph);
					}
					else
					{
						// The broker's copy is no longer tracked, and its values are copied onto
						// the stored header order.
						Engine.EndTracking(accountHistoryOrder);
						bool updateOrderHeader = false;
						bool unknown = headerOrder.TerminatedState;

						// Limit and stop prices are copied only when both orders have the same
						// order type.
						if (headerOrder.LimitPrice != accountHistoryOrder.LimitPrice && headerOrder.OrderType == accountHistoryOrder.OrderType)
						{
							headerOrder.LimitPrice = accountHistoryOrder.LimitPrice;
							updateOrderHeader = true;
						}

						if (headerOrder.StopPrice != accountHistoryOrder.StopPrice && headerOrder.OrderType == accountHistoryOrder.OrderType)
						{
							headerOrder.StopPrice = accountHistoryOrder.StopPrice;
							updateOrderHeader = true;
						}

						if (headerOrder.OrderAction != accountHistoryOrder.OrderAction)
						{
							headerOrder.OrderAction = accountHistoryOrder.OrderAction;
							updateOrderHeader = true;
						}

						if (headerOrder.OrderState != accountHistoryOrder.OrderState)
						{
							headerOrder.OrderState = accountHistoryOrder.OrderState;
							updateOrderHeader = true;
						}

						if (headerOrder.Quantity != accountHistoryOrder.Quantity)
						{
							headerOrder.Quantity = accountHistoryOrder.Quantity;
							updateOrderHeader = true;
						}

						if (headerOrder.TimeInForce != accountHistoryOrder.TimeInForce)
						{
							headerOrder.TimeInForce = accountHistoryOrder.TimeInForce;
							updateOrderHeader = true;
						}

						// The order type is copied for every provider except one.
						if (account.Connection.Options.Provider != CP.TradingTechnologies && headerOrder.OrderType != accountHistoryOrder.OrderType)
						{
							headerOrder.OrderType = accountHistoryOrder.OrderType;
							updateOrderHeader = true;
						}

						// The adapter link moves to the stored order, and the connection remaps
						// its references from the broker copy to it.
						headerOrder.AdapterLink = accountHistoryOrder.AdapterLink;
	                    if (account.Connection.order != null)
	                        account.Connection.order.Remap(accountHistoryOrder, headerOrder);

						bool addHeaderHistory = false;
						foreach (OrderStatusEventArgs orderStatusEventArgs in accountHistoryOrder.History)
						{
							bool foundHistoryItem = false;

							// A fill entry counts as present when the stored history has the same
							// state and filled amount, with an average price within half a tick.
							// With a tick of 0.25, prices 0.125 or more apart count as different.
							// Two providers skip the price check.
							if (orderStatusEventArgs.OrderState == OrderState.Filled || orderStatusEventArgs.OrderState == OrderState.PartFilled)
							{
								foreach (OrderStatusEventArgs headerHistoryItem in headerOrder.History)
								{
									if (headerHistoryItem.OrderState == orderStatusEventArgs.OrderState && headerHistoryItem.Filled == orderStatusEventArgs.Filled)
										if (account.Provider == CP.Patsystems || account.Provider == CP.Provider1 || Math.Abs(headerHistoryItem.AvgFillPrice - orderStatusEventArgs.AvgFillPrice) < orderStatusEventArgs.Order.Instrument.MasterInstrument.TickSize / 2.0)
											foundHistoryItem = true;
								}
							}
							else if (orderStatusEventArgs.OrderState == OrderState.Cancelled || orderStatusEventArgs.OrderState == OrderState.Rejected)
							{
								foreach (OrderStatusEventArgs headerHistoryItem in headerOrder.History)
								{
									if (headerHistoryItem.OrderState == orderStatusEventArgs.OrderState)
										foundHistoryItem = true;
								}
							}
							else
								foundHistoryItem = true;

							// A history entry that is missing is added to the stored order and
							// applied through Update. If the order had already terminated, an
							// alert asks the user to reconnect.
							if (!foundHistoryItem)
							{
								if (unknown)
								{
									LogEventArgs.ProcessEventArgs(new LogEventArgs(Cbi.Globals.ProductName + " could not properly syncronize to your broker. Please shut down VeltaLia and reconnect. Affected order: " + accountHistoryOrder.ToString(), LogLevel.Alert, LogCategory.Connection));

									if (Cbi.Globals.TraceSwitch.Order)
										Trace.WriteLine("Cbi.Globals.Recovery: could not properly syncronize: " + orderStatusEventArgs.ToString());
								}

								OrderStatusEventArgs orderStatusEventArgs2 = new OrderStatusEventArgs(headerOrder, orderStatusEventArgs.Error, orderStatusEventArgs.NativeError, orderStatusEventArgs.OrderId, orderStatusEventArgs.LimitPrice, orderStatusEventArgs.StopPrice, orderStatusEventArgs.Quantity, orderStatusEventArgs.AvgFillPrice, orderStatusEventArgs.Filled, orderStatusEventArgs.OrderState, orderStatusEventArgs.Time);
								Engine.StartTracking(orderStatusEventArgs2, InitialState.Inserted);
								orderStatusEventArgs.Order = headerOrder;
								transaction.PersistChanges(orderStatusEventArgs2); 
								headerOrder.Update(orderStatusEventArgs2);

								addHeaderHistory = true;
							}
						}

						// The header is written only if a field or history entry changed.
						if (updateOrderHeader || addHeaderHistory)
							transaction.PersistChanges(headerOrder);
					}

					account.Orders.Add(headerOrder);
				}

				// Stored orders the broker did not report are settled from executions or marked as
				// cancelled or unknown. Orders that have already terminated are left as they are.
				foreach (Cbi.Order headerOrder in headerOrders)
				{
					Cbi.Order accountOrder = accountHistoryOrders.FindByOrderId(headerOrder.OrderId);

					if (accountOrder == null)
					{
						if (!headerOrder.TerminatedState)
						{
							double avgFillPrice = 0;
							bool update = false;
							OrderStatusEventArgs orderStatusEventArgs = null;
							int filled = 0;
							DateTime time = account.Connection.Now;
							foreach (Execution execution in account.Executions)
								if (execution.OrderId == headerOrder.OrderId)
								{
									// This is a running average price. Fills of 2 at 100 and then
									// 1 at 103 give (100×2 + 103×1) / 3 = 101. Once filled equals
									// the order quantity, a Filled status is written.
									avgFillPrice = (avgFillPrice * filled + execution.Price * execution.Quantity) / (filled + execution.Quantity);
									filled += execution.Quantity;
									time = execution.Time;
									if (filled == headerOrder.Quantity)
									{
										orderStatusEventArgs = new OrderStatusEventArgs(headerOrder, ErrorCode.NoError, "", headerOrder.OrderId, headerOrder.LimitPrice, headerOrder.StopPrice, headerOrder.Quantity, avgFillPrice, filled, OrderState.Filled, time);
										Engine.StartTracking(orderStatusEventArgs, InitialState.Inserted);
										orderStatusEventArgs.Order = headerOrder;
										headerOrder.Update(orderStatusEventArgs);
										transaction.PersistChanges(new object[]{orderStatusEventArgs, headerOrder});
										update = true;
										break;
									}
								}
							if (!update)
							{
								orderStatusEventArgs = null;
								// On a live account, a pending-submit entry from today turns the
								// order into Cancelled.
								foreach (OrderStatusEventArgs orderStatusEventArgs2 in headerOrder.History)
								{
									if (orderStatusEventArgs2.OrderState == OrderState.PendingSubmit && orderStatusEventArgs2.Time.Date >= account.Connection.Now.Date && account.Mode != Mode.Simulation)
									{
										orderStatusEventArgs = new OrderStatusEventArgs(headerOrder, ErrorCode.NoError, "", headerOrder.OrderId, headerOrder.LimitPrice, headerOrder.StopPrice, headerOrder.Quantity, headerOrder.AvgFillPrice, headerOrder.Filled, OrderState.Cancelled, account.Connection.Now);
									}
								}
								// Otherwise a live order that is not submit-if-touched becomes
								// Unknown. Simulation orders keep their state.
								if (orderStatusEventArgs == null && account.Mode != Mode.Simulation && !headerOrder.SubmitIfTouched)
									orderStatusEventArgs = new OrderStatusEventArgs(headerOrder, ErrorCode.NoError, "Order unrecoverable. Probably cancelled by broker", headerOrder.OrderId, headerOrder.LimitPrice, headerOrder.StopPrice, headerOrder.Quantity, headerOrder.AvgFillPrice, headerOrder.Filled, OrderState.Unknown, account.Connection.Now);

								if (orderStatusEventArgs != null)
								{
									Engine.StartTracking(orderStatusEventArgs, InitialState.Inserted);
									orderStatusEventArgs.Order = headerOrder;
									headerOrder.Update(orderStatusEventArgs);
									transaction.PersistChanges(new object[]{orderStatusEventArgs, headerOrder});
								}
							}
						}

						// && binds tighter than ||, so the order is listed when it is a working
						// simulation order, or when its time is today.
						if (account.Mode == Mode.Simulation && !headerOrder.TerminatedState || headerOrder.Time.Date == account.Connection.Now.Date)
							account.Orders.Add(headerOrder);
					}
				}

				// Without native OCO support, every still-working order in a group where another
				// order has terminated is cancelled.
				if (Array.IndexOf(account.Connection.Features, Feature.NativeOcoOrders) < 0)
				{
					// end oco pair if one of 2
					ArrayList finishedOcoPairs = new ArrayList();
					foreach (Cbi.Order o in account.Orders)
						if (o.Oco.Length > 0 && o.TerminatedState)
							finishedOcoPairs.Add(o.Oco);

					foreach (Cbi.Order o in account.Orders)
					{
						if (o.Oco.Length > 0)
						{
							foreach (string ocoOrder in finishedOcoPairs)
							{
								if (o.Oco == ocoOrder && o.OrderState != OrderState.Cancelled && o.OrderState != OrderState.Filled && o.OrderState != OrderState.Initialized && o.OrderState != OrderState.PendingCancel && o.OrderState != OrderState.Rejected && o.OrderState != OrderState.Unknown)
								{
									LogEventArgs.ProcessEventArgs(new LogEventArgs("order '" + o.OrderId + "' cancelled, since an order of the OCA group '" + o.Oco + "' has been closed", LogLevel.Warning, LogCategory.Order));
									if (Cbi.Globals.TraceSwitch.Order)
										Trace.WriteLine("Cbi.Globals.Recovery: cancel order: " + o.ToString());
									o.Cancel();
								}
							}
						}
					}
				}

				// For one provider, orders are also cancelled when another order of their group is
				// filled or part filled.
				if (account.Connection.Options.Provider == VeltaLia.Cbi.Provider.TrackData)
				{
					// end oco pair if one of 2
					ArrayList filledOcoPairs = new ArrayList();
					foreach (Cbi.Order o in account.Orders)
						if (o.Oco.Length > 0 && (o.OrderState == OrderState.Filled || o.OrderState == OrderState.PartFilled))
							filledOcoPairs.Add(o.Oco);

					foreach (Cbi.Order o in account.Orders)
					{
						if (o.Oco.Length > 0)
						{
							foreach (string ocoOrder in filledOcoPairs)
							{
								if (o.Oco == ocoOrder && o.OrderState != OrderState.Cancelled && o.OrderState != OrderState.Filled && o.OrderState != OrderState.Initialized && o.OrderState != OrderState.PendingCancel && o.OrderState != OrderState.Rejected && o.OrderState != OrderState.Unknown)
								{
									LogEventArgs.ProcessEventArgs(new LogEventArgs("order '" + o.OrderId + "' cancelled, since an of the OCA group '" + o.Oco + "' has been filled", LogLevel.Warning, LogCategory.Order));
									if (Cbi.Globals.TraceSwitch.Order)
										Trace.WriteLine("Cbi.Globals.Recovery: cancel order: " + o.ToString());
									o.Cancel();
								}
							}
						}
					}
				}

	            // Orders and executions are committed before the strategies are restored.
	            transaction.Commit();
				}
				finally
				{
	            transaction.Dispose();
				}

				Cbi.StrategyCollection strategies = new Cbi.StrategyCollection();
				// Only regular, non-terminal strategies of this account are loaded.
				selectProcedure = new SelectProcedure(typeof(VeltaLia.Strategy.StrategyData), "select * from nt_strategy where account = @account and terminal = @terminal and category = " + (int) VeltaLia.Strategy.Category.Regular);
				selectProcedure.AddParameter("@account", account.Id);
				selectProcedure.AddParameter("@terminal", false);
				foreach (VeltaLia.Strategy.StrategyData strategyData in Engine.GetObjectSet(selectProcedure))
				{
					if (strategyData.Strategy != null  && !strategyData.Strategy.IsNinjaScript)
					{
						if (strategyData.Strategy.Instruments.Length > 0 && strategyData.Strategy.Instruments[0] != null && Array.IndexOf(account.Connection.InstrumentTypes, strategyData.Strategy.Instrument.MasterInstrument.InstrumentType) >= 0)
	                        strategies.Add(strategyData.Strategy);
	                    else if (strategyData.Strategy.Instruments.Length > 0 && strategyData.Strategy.Instruments[0] != null)
	                    {
	                        if (!pendingInstruments.Contains(strategyData.Strategy.Instrument.Id))
	                            pendingInstruments.Add(strategyData.Strategy.Instrument.Id, strategyData.Strategy.Instrument);
	                    }
	                    else
	                    {
	                        // A strategy without an instrument is marked terminal in the database
	                        // right away, so it is not offered again.
	                        LogEventArgs.ProcessEventArgs(new LogEventArgs("Strategy '" + strategyData.ClassName + "' could not be recovered, since no valid instrument was assigned. Most likely assigned instruments were removed via instrument manager.", LogLevel.Warning, LogCategory.Strategy));
	                        SelectProcedure selectProcedure2 = new SelectProcedure(typeof(VeltaLia.Strategy.StrategyData), "update nt_strategy set terminal = @terminal where id = @id");
	                        selectProcedure2.AddParameter("@terminal", true);
	                        selectProcedure2.AddParameter("@id", strategyData.Id);
	                        Engine.ExecuteCommand(selectProcedure2);
	                    }
					}
				}

				// sort strategies on dependencies
	            ArrayList terminatedStrategies = new ArrayList();
				foreach (VeltaLia.Strategy.StrategyBase strategy in strategies)
				{
					strategy.Account = null;
					// Each strategy first restores its data against the account and the full list.
					strategy.StrategyData.Recover(account, strategies);

					// An ATM strategy survives only if it has a working order, meaning one that
					// has not terminated and is not pending cancel. On a live account that order
					// must also have been reported by the broker, or be submit-if-touched.
					if (strategy is VeltaLia.Strategy.AtmStrategy)
					{
						bool liveOrder = false;
						bool terminateRequest = false;
						foreach (Cbi.Order order in strategy.Orders)
						{
							if (!order.TerminatedState && order.OrderState != OrderState.PendingCancel)
							{							
	                            if (account.Mode != Mode.Simulation && accountHistoryOrders.FindByOrderId(order.OrderId) == null && !order.SubmitIfTouched)
	                            {
	                                terminateRequest = true;
					                if (Cbi.Globals.TraceSwitch.Order)
						                Trace.WriteLine("Cbi.Globals.Recovery: terminate strategy, since order no longer is live: " + order.ToString());
	                            }

								liveOrder = true;
								break;
							}
						}

						// A strategy that ends is marked terminal together with its helper
						// strategies. The update jobs run synchronously, so they are written
						// before recovery goes on.
						if (!liveOrder || terminateRequest)
						{
							strategy.StrategyData.Running = false;
							strategy.StrategyData.Terminal = true;
							// its AutoTrail and AutoChase helpers end with it
							foreach (VeltaLia.Strategy.StrategyBase helper in strategy.Strategies)
							{
								helper.StrategyData.Terminal = true;
								NewJob(new StrategyUpdateJob(helper), true);
							}
							NewJob(new StrategyUpdateJob(strategy), true);
	                        terminatedStrategies.Add(strategy);
						}
					}
					else if (!strategy.IsNinjaScript)
						strategy.StrategyData.Running = false;
				}

				// Strategies that ended are removed so they are not restarted below.
				foreach (VeltaLia.Strategy.StrategyBase strategy in terminatedStrategies)
					strategies.Remove(strategy);

				foreach (VeltaLia.Strategy.StrategyBase strategy in strategies)
				{
					// Only top-level strategies, or those that do not inherit their running state,
					// are started here.
					if (strategy.TopLevel || !strategy.InheritRunning)
					{
						if (!strategy.StrategyData.Terminal)
						{
							if (strategy.IsNinjaScript)
							{
								strategy.Running = false;
								account.Strategies.Add(strategy);
							}
							else
							{
								// The stored running flag is cleared before Running is set to
								// true.
								strategy.StrategyData.Running = false;
								strategy.Running = true;
							}
						}
					}
				}

				// Instrument names for the warning are joined with "/", for example "A/B".
				if (pendingInstruments.Count > 0)
				{
					string prints = string.Empty;
					foreach(string id in pendingInstruments.Keys)
					{
						if (prints.Length > 0)
							prints += "/";
						prints += (pendingInstruments[id] as Instrument).FullName;
					}
		
					LogEventArgs.ProcessEventArgs(new LogEventArgs("Unable to recover orders/executions/strategies for instrument(s) '" + prints + "' since provider does not support these instrument types.", LogLevel.Warning, LogCategory.Connection));
				}
			}
            
            if (Cbi.Globals.TraceSwitch.Connect)
                Trace.WriteLine("(Db) Db.Globals.Recover2: '" + account.Name + "'");
        }

		/// <summary>
		/// Waits until the job queue is empty, pumping window messages meanwhile. It then drops the
		/// engine and the instrument caches, so the next Engine access rebuilds everything from the
		/// config file.
		/// </summary>
		public static void Reset()
		{
			while (jobQueue.Count > 0)
			{
				Thread.Sleep(10);
				Application.DoEvents();
			}

			engine = null;
			// Clearing the size and the connection string makes ConnectionString measure the file
			// again.
			dbFileSize = 0;
			connectionString = string.Empty;
			Instrument.cache = new Hashtable();
			Instrument.cacheLoaded = false;
			Cbi.InstrumentList.cache = new Hashtable();
			Cbi.InstrumentList.cacheLoaded = false;
			MasterInstrument.cache = new Hashtable();
			MasterInstrument.cacheLoaded = false;
		}

		internal static Hashtable TimeZoneInfos
		{
			get
			{
		        // Each entry is a serialized TimeZoneInfo string whose first field is the Windows
		        // zone id. It is used only when the system does not know that id.
		        string[] simpleTimeZones = new string[]
		        {
				    "Dateline Standard Time;-720;(GMT-12:00) International Date Line West;Dateline Standard Time;Dateline Daylight Time;;",
				    "Samoa Standard Time;-660;(GMT-11:00) Midway Island, Samoa;Samoa Standard Time;Samoa Daylight Time;;",
				    "Hawaiian Standard Time;-600;(GMT-10:00) Hawaii;Hawaiian Standard Time;Hawaiian Daylight Time;;",
				    "Alaskan Standard Time;-540;(GMT-09:00) Alaska;Alaskan Standard Time;Alaskan Daylight Time;[01:01:0001;12:31:2006;60;[0;02:00:00;4;1;0;];[0;02:00:00;10;5;0;];][01:01:2007;12:31:9999;60;[0;02:00:00;3;2;0;];[0;02:00:00;11;1;0;];];",
				    "Pacific Standard Time;-480;(GMT-08:00) Pacific Time (US & Canada);Pacific Standard Time;Pacific Daylight Time;[01:01:0001;12:31:2006;60;[0;02:00:00;4;1;0;];[0;02:00:00;10;5;0;];][01:01:2007;12:31:9999;60;[0;02:00:00;3;2;0;];[0;02:00:00;11;1;0;];];",
				    "Pacific Standard Time (Mexico);-480;(GMT-08:00) Tijuana, Baja California;Pacific Standard Time (Mexico);Pacific Daylight Time (Mexico);[01:01:0001;12:31:9999;60;[0;02:00:00;4;1;0;];[0;02:00:00;10;5;0;];];",
			    
				    "US Mountain Standard Time;-420;(GMT-07:00) Arizona;US Mountain Standard Time;US Mountain Daylight Time;;",
				    "Mountain Standard Time (Mexico);-420;(GMT-07:00) Chihuahua, La Paz, Mazatlan - New;Mountain Standard Time (Mexico);Mountain Daylight Time (Mexico);[01:01:0001;12:31:9999;60;[0;02:00:00;4;1;0;];[0;02:00:00;10;5;0;];];",
				    "Mexico Standard Time 2;-420;(GMT-07:00) Chihuahua, La Paz, Mazatlan - Old;Mexico Standard Time 2;Mexico Daylight Time 2;[01:01:0001;12:31:9999;60;[0;02:00:00;4;1;0;];[0;02:00:00;10;5;0;];];",
				    "Mountain Standard Time;-420;(GMT-07:00) Mountain Time (US & Canada);Mountain Standard Time;Mountain Daylight Time;[01:01:0001;12:31:2006;60;[0;02:00:00;4;1;0;];[0;02:00:00;10;5;0;];][01:01:2007;12:31:9999;60;[0;02:00:00;3;2;0;];[0;02:00:00;11;1;0;];];",
			    
				    "Central America Standard Time;-360;(GMT-06:00) Central America;Central America Standard Time;Central America Daylight Time;;",
				    "Central Standard Time;-360;(GMT-06:00) Central Time (US & Canada);Central Standard Time;Central Daylight Time;[01:01:0001;12:31:2006;60;[0;02:00:00;4;1;0;];[0;02:00:00;10;5;0;];][01:01:2007;12:31:9999;60;[0;02:00:00;3;2;0;];[0;02:00:00;11;1;0;];];",
				    "Central Standard Time (Mexico);-360;(GMT-06:00) Guadalajara, Mexico City, Monterrey - New;Central Standard Time (Mexico);Central Daylight Time (Mexico);[01:01:0001;12:31:9999;60;[0;02:00:00;4;1;0;];[0;02:00:00;10;5;0;];];",
				    "Mexico Standard Time;-360;(GMT-06:00) Guadalajara, Mexico City, Monterrey - Old;Mexico Standard Time;Mexico Daylight Time;[01:01:0001;12:31:9999;60;[0;02:00:00;4;1;0;];[0;02:00:00;10;5;0;];];",
				    "Canada Central Standard Time;-360;(GMT-06:00) Saskatchewan;Canada Central Standard Time;Canada Central Daylight Time;;",
			    
				    "SA Pacific Standard Time;-300;(GMT-05:00) Bogota, Lima, Quito, Rio Branco;SA Pacific Standard Time;SA Pacific Daylight Time;;",
				    "Eastern Standard Time;-300;(GMT-05:00) Eastern Time (US & Canada);Eastern Standard Time;Eastern Daylight Time;[01:01:0001;12:31:2006;60;[0;02:00:00;4;1;0;];[0;02:00:00;10;5;0;];][01:01:2007;12:31:9999;60;[0;02:00:00;3;2;0;];[0;02:00:00;11;1;0;];];",
				    "US Eastern Standard Time;-300;(GMT-05:00) Indiana (East);US Eastern Standard Time;US Eastern Daylight Time;;",
			    
				    "Venezuela Standard Time;-270;(GMT-04:30) Caracas;Venezuela Standard Time;Venezuela Daylight Time;;",
			    
				    "Central Brazilian Standard Time;-240;(GMT-04:00) Manaus;Central Brazilian Standard Time;Central Brazilian Daylight Time;[01:01:0001;12:31:2006;60;[0;00:00:00;11;1;0;];[0;02:00:00;2;2;0;];][01:01:2007;12:31:2007;60;[0;00:00:00;10;2;0;];[0;00:00:00;2;5;0;];][01:01:2008;12:31:9999;60;[0;00:00:00;10;2;0;];[0;00:00:00;2;3;0;];];",
				    "Atlantic Standard Time;-240;(GMT-04:00) Atlantic Time (Canada);Atlantic Standard Time;Atlantic Daylight Time;[01:01:0001;12:31:2006;60;[0;02:00:00;4;1;0;];[0;02:00:00;10;5;0;];][01:01:2007;12:31:9999;60;[0;02:00:00;3;2;0;];[0;02:00:00;11;1;0;];];",
				    "SA Western Standard Time;-240;(GMT-04:00) La Paz;SA Western Standard Time;SA Western Daylight Time;;",
				    "Pacific SA Standard Time;-240;(GMT-04:00) Santiago;Pacific SA Standard Time;Pacific SA Daylight Time;[01:01:0001;12:31:9999;60;[0;23:59:59.999;10;2;6;];[0;23:59:59.999;3;2;6;];];",
			    
				    "Newfoundland Standard Time;-210;(GMT-03:30) Newfoundland;Newfoundland Standard Time;Newfoundland Daylight Time;[01:01:0001;12:31:2006;60;[0;00:01:00;4;1;0;];[0;00:01:00;10;5;0;];][01:01:2007;12:31:9999;60;[0;00:01:00;3;2;0;];[0;00:01:00;11;1;0;];];",
			    
				    "E. South America Standard Time;-180;(GMT-03:00) Brasilia;E. South America Standard Time;E. South America Daylight Time;[01:01:0001;12:31:2006;60;[0;00:00:00;11;1;0;];[0;02:00:00;2;2;0;];][01:01:2007;12:31:2007;60;[0;00:00:00;10;2;0;];[0;00:00:00;2;5;0;];][01:01:2008;12:31:9999;60;[0;00:00:00;10;2;0;];[0;00:00:00;2;3;0;];];",
				    "SA Eastern Standard Time;-180;(GMT-03:00) Buenos Aires, Georgetown;SA Eastern Standard Time;SA Eastern Daylight Time;;",
				    "Greenland Standard Time;-180;(GMT-03:00) Greenland;Greenland Standard Time;Greenland Daylight Time;[01:01:0001;12:31:9999;60;[0;02:00:00;4;1;0;];[0;02:00:00;10;5;0;];];",
				    "Montevideo Standard Time;-180;(GMT-03:00) Montevideo;Montevideo Standard Time;Montevideo Daylight Time;[01:01:0001;12:31:9999;60;[0;02:00:00;10;1;0;];[0;02:00:00;3;2;0;];];",
			    
				    "Mid-Atlantic Standard Time;-120;(GMT-02:00) Mid-Atlantic;Mid-Atlantic Standard Time;Mid-Atlantic Daylight Time;[01:01:0001;12:31:9999;60;[0;02:00:00;3;5;0;];[0;02:00:00;9;5;0;];];",
			    
				    "Cape Verde Standard Time;-60;(GMT-01:00) Cape Verde Is.;Cape Verde Standard Time;Cape Verde Daylight Time;;",
				    "Azores Standard Time;-60;(GMT-01:00) Azores;Azores Standard Time;Azores Daylight Time;[01:01:0001;12:31:9999;60;[0;02:00:00;3;5;0;];[0;03:00:00;10;5;0;];];",
			    
				    "Coordinated Universal Time;0;(GMT) Coordinated Universal Time;Coordinated Universal Time;Coordinated Universal Time;;",
				    "Greenwich Standard Time;0;(GMT) Casablanca, Monrovia, Reykjavik;Greenwich Standard Time;Greenwich Daylight Time;;",
				    "GMT Standard Time;0;(GMT) Greenwich Mean Time : Dublin, Edinburgh, Lisbon, London;GMT Standard Time;GMT Daylight Time;[01:01:0001;12:31:9999;60;[0;01:00:00;3;5;0;];[0;02:00:00;10;5;0;];];",
				    "Morocco Standard Time;0;(GMT) Casablanca;Morocco Standard Time;Morocco Daylight Time;[01:01:2008;12:31:2008;60;[0;23:59:59.999;5;5;6;];[0;23:59:59.999;8;5;0;];][01:01:2009;12:31:2009;60;[0;23:59:59.999;5;5;0;];[0;23:59:59.999;8;3;4;];];",
				    "UTC;0;UTC;UTC;UTC;;",
			    
				    "W. Europe Standard Time;60;(GMT+01:00) Amsterdam, Berlin, Bern, Rome, Stockholm, Vienna;W. Europe Standard Time;W. Europe Daylight Time;[01:01:0001;12:31:9999;60;[0;02:00:00;3;5;0;];[0;03:00:00;10;5;0;];];",
				    "Central Europe Standard Time;60;(GMT+01:00) Belgrade, Bratislava, Budapest, Ljubljana, Prague;Central Europe Standard Time;Central Europe Daylight Time;[01:01:0001;12:31:9999;60;[0;02:00:00;3;5;0;];[0;03:00:00;10;5;0;];];",
				    "Romance Standard Time;60;(GMT+01:00) Brussels, Copenhagen, Madrid, Paris;Romance Standard Time;Romance Daylight Time;[01:01:0001;12:31:9999;60;[0;02:00:00;3;5;0;];[0;03:00:00;10;5;0;];];",
				    "Central European Standard Time;60;(GMT+01:00) Sarajevo, Skopje, Warsaw, Zagreb;Central European Standard Time;Central European Daylight Time;[01:01:0001;12:31:9999;60;[0;02:00:00;3;5;0;];[0;03:00:00;10;5;0;];];",
				    "W. Central Africa Standard Time;60;(GMT+01:00) West Central Africa;W. Central Africa Standard Time;W. Central Africa Daylight Time;;",

				    "Jordan Standard Time;120;(GMT+02:00) Amman;Jordan Standard Time;Jordan Daylight Time;[01:01:0001;12:31:2006;60;[0;00:00:00;3;5;4;];[0;01:00:00;9;5;5;];][01:01:2007;12:31:9999;60;[0;23:59:59.999;3;5;4;];[0;01:00:00;10;5;5;];];",
				    "GTB Standard Time;120;(GMT+02:00) Athens, Bucharest, Istanbul;GTB Standard Time;GTB Daylight Time;[01:01:0001;12:31:9999;60;[0;03:00:00;3;5;0;];[0;04:00:00;10;5;0;];];",
				    "Middle East Standard Time;120;(GMT+02:00) Beirut;Middle East Standard Time;Middle East Daylight Time;[01:01:0001;12:31:9999;60;[0;00:00:00;3;5;0;];[0;23:59:59.999;10;5;6;];];",
				    "Egypt Standard Time;120;(GMT+02:00) Cairo;Egypt Standard Time;Egypt Daylight Time;[01:01:0001;12:31:2006;60;[0;23:59:59;4;5;4;];[0;23:59:59;9;5;4;];][01:01:2007;12:31:2007;60;[0;23:59:59;4;5;4;];[0;23:59:59;9;1;4;];][01:01:2008;12:31:9999;60;[0;23:59:59;4;5;4;];[0;23:59:59;9;5;4;];];",
				    "South Africa Standard Time;120;(GMT+02:00) Harare, Pretoria;South Africa Standard Time;South Africa Daylight Time;;",
				    "FLE Standard Time;120;(GMT+02:00) Helsinki, Kyiv, Riga, Sofia, Tallinn, Vilnius;FLE Standard Time;FLE Daylight Time;[01:01:0001;12:31:9999;60;[0;03:00:00;3;5;0;];[0;04:00:00;10;5;0;];];",
				    "Israel Standard Time;120;(GMT+02:00) Jerusalem;Jerusalem Standard Time;Jerusalem Daylight Time;[01:01:2005;12:31:2005;60;[1;02:00:00;4;1;];[1;02:00:00;10;9;];][01:01:2006;12:31:2006;60;[1;02:00:00;3;31;];[1;02:00:00;10;1;];][01:01:2007;12:31:2007;60;[1;02:00:00;3;30;];[1;02:00:00;9;16;];][01:01:2008;12:31:2008;60;[1;02:00:00;3;28;];[1;02:00:00;10;5;];][01:01:2009;12:31:2009;60;[1;02:00:00;3;27;];[1;02:00:00;9;27;];][01:01:2010;12:31:2010;60;[1;02:00:00;3;26;];[1;02:00:00;9;12;];][01:01:2011;12:31:2011;60;[1;02:00:00;4;1;];[1;02:00:00;10;2;];][01:01:2012;12:31:2012;60;[1;02:00:00;3;30;];[1;02:00:00;9;23;];][01:01:2013;12:31:2013;60;[1;02:00:00;3;29;];[1;02:00:00;9;8;];][01:01:2014;12:31:2014;60;[1;02:00:00;3;28;];[1;02:00:00;9;28;];][01:01:2015;12:31:2015;60;[1;02:00:00;3;27;];[1;02:00:00;9;20;];][01:01:2016;12:31:2016;60;[1;02:00:00;4;1;];[1;02:00:00;10;9;];][01:01:2017;12:31:2017;60;[1;02:00:00;3;31;];[1;02:00:00;9;24;];][01:01:2018;12:31:2018;60;[1;02:00:00;3;30;];[1;02:00:00;9;16;];][01:01:2019;12:31:2019;60;[1;02:00:00;3;29;];[1;02:00:00;10;6;];][01:01:2020;12:31:2020;60;[1;02:00:00;3;27;];[1;02:00:00;9;27;];][01:01:2021;12:31:2021;60;[1;02:00:00;3;26;];[1;02:00:00;9;12;];][01:01:2022;12:31:2022;60;[1;02:00:00;4;1;];[1;02:00:00;10;2;];];",
				    "E. Europe Standard Time;120;(GMT+02:00) Minsk;E. Europe Standard Time;E. Europe Daylight Time;[01:01:0001;12:31:9999;60;[0;02:00:00;3;5;0;];[0;03:00:00;10;5;0;];];",
				    "Namibia Standard Time;120;(GMT+02:00) Windhoek;Namibia Standard Time;Namibia Daylight Time;[01:01:0001;12:31:9999;-60;[0;02:00:00;4;1;0;];[0;02:00:00;9;1;0;];];",

				    "Arabic Standard Time;180;(GMT+03:00) Baghdad;Arabic Standard Time;Arabic Daylight Time;[01:01:0001;12:31:2006;60;[0;03:00:00;4;1;0;];[0;04:00:00;10;1;0;];][01:01:2007;12:31:2007;60;[0;03:00:00;4;1;0;];[0;04:00:00;10;1;1;];][01:01:2008;12:31:2008;60;[0;03:00:00;4;1;2;];[0;04:00:00;10;1;3;];][01:01:2009;12:31:2009;60;[0;03:00:00;4;1;3;];[0;04:00:00;10;1;4;];][01:01:2010;12:31:9999;60;[0;03:00:00;4;1;0;];[0;04:00:00;10;1;0;];];",
				    "Arab Standard Time;180;(GMT+03:00) Kuwait, Riyadh;Arab Standard Time;Arab Daylight Time;;",
				    "Russian Standard Time;180;(GMT+03:00) Moscow, St. Petersburg, Volgograd;Russian Standard Time;Russian Daylight Time;[01:01:0001;12:31:9999;60;[0;02:00:00;3;5;0;];[0;03:00:00;10;5;0;];];",
				    "E. Africa Standard Time;180;(GMT+03:00) Nairobi;E. Africa Standard Time;E. Africa Daylight Time;;",
				    "Georgian Standard Time;180;(GMT+03:00) Tbilisi;Georgian Standard Time;Georgian Daylight Time;;",
					"Iran Standard Time;210;(GMT+03:30) Tehran;Iran Standard Time;Iran Daylight Time;[01:01:0001;12:31:2005;60;[0;02:00:00;3;1;0;];[0;02:00:00;9;4;2;];];",

					"Arabian Standard Time;240;(GMT+04:00) Abu Dhabi, Muscat;Arabian Standard Time;Arabian Daylight Time;;",
					"Azerbaijan Standard Time;240;(GMT+04:00) Baku;Azerbaijan Standard Time;Azerbaijan Daylight Time;[01:01:0001;12:31:9999;60;[0;04:00:00;3;5;0;];[0;05:00:00;10;5;0;];];",
					"Caucasus Standard Time;240;(GMT+04:00) Caucasus Standard Time;Caucasus Standard Time;Caucasus Daylight Time;;",
					"Armenian Standard Time;240;(GMT+04:00) Yerevan;Armenian Standard Time;Armenian Daylight Time;[01:01:0001;12:31:9999;60;[0;02:00:00;3;5;0;];[0;03:00:00;10;5;0;];];",

					"Afghanistan Standard Time;270;(GMT+04:30) Kabul;Afghanistan Standard Time;Afghanistan Daylight Time;;",

					"Ekaterinburg Standard Time;300;(GMT+05:00) Ekaterinburg;Ekaterinburg Standard Time;Ekaterinburg Daylight Time;[01:01:0001;12:31:9999;60;[0;02:00:00;3;5;0;];[0;03:00:00;10;5;0;];];",
					"West Asia Standard Time;300;(GMT+05:00) Islamabad, Karachi, Tashkent;West Asia Standard Time;West Asia Daylight Time;;",

					"India Standard Time;330;(GMT+05:30) Chennai, Kolkata, Mumbai, New Delhi;India Standard Time;India Daylight Time;;",
					"Sri Lanka Standard Time;330;(GMT+05:30) Sri Jayawardenepura;Sri Lanka Standard Time;Sri Lanka Daylight Time;;",

					"Nepal Standard Time;345;(GMT+05:45) Kathmandu;Nepal Standard Time;Nepal Daylight Time;;",

					"N. Central Asia Standard Time;360;(GMT+06:00) Almaty, Novosibirsk;N. Central Asia Standard Time;N. Central Asia Daylight Time;[01:01:0001;12:31:9999;60;[0;02:00:00;3;5;0;];[0;03:00:00;10;5;0;];];",
					"Central Asia Standard Time;360;(GMT+06:00) Astana, Dhaka;Central Asia Standard Time;Central Asia Daylight Time;;",

					"Myanmar Standard Time;390;(GMT+06:30) Yangon (Rangoon);Myanmar Standard Time;Myanmar Daylight Time;;",

					"SE Asia Standard Time;420;(GMT+07:00) Bangkok, Hanoi, Jakarta;SE Asia Standard Time;SE Asia Daylight Time;;",
					"North Asia Standard Time;420;(GMT+07:00) Krasnoyarsk;North Asia Standard Time;North Asia Daylight Time;[01:01:0001;12:31:9999;60;[0;02:00:00;3;5;0;];[0;03:00:00;10;5;0;];];",

					"China Standard Time;480;(GMT+08:00) Beijing, Chongqing, Hong Kong, Urumqi;China Standard Time;China Daylight Time;;",
					"North Asia East Standard Time;480;(GMT+08:00) Irkutsk, Ulaan Bataar;North Asia East Standard Time;North Asia East Daylight Time;[01:01:0001;12:31:9999;60;[0;02:00:00;3;5;0;];[0;03:00:00;10;5;0;];];",
					"Singapore Standard Time;480;(GMT+08:00) Kuala Lumpur, Singapore;Malay Peninsula Standard Time;Malay Peninsula Daylight Time;;",
					"W. Australia Standard Time;480;(GMT+08:00) Perth;W. Australia Standard Time;W. Australia Daylight Time;[01:01:2006;12:31:2006;60;[1;02:00:00;12;1;];[1;00:00:00;1;1;];][01:01:2007;12:31:9999;60;[0;02:00:00;10;5;0;];[0;03:00:00;3;5;0;];];",

					"Taipei Standard Time;480;(GMT+08:00) Taipei;Taipei Standard Time;Taipei Daylight Time;;",

					"Tokyo Standard Time;540;(GMT+09:00) Osaka, Sapporo, Tokyo;Tokyo Standard Time;Tokyo Daylight Time;;",
					"Korea Standard Time;540;(GMT+09:00) Seoul;Korea Standard Time;Korea Daylight Time;;",
					"Yakutsk Standard Time;540;(GMT+09:00) Yakutsk;Yakutsk Standard Time;Yakutsk Daylight Time;[01:01:0001;12:31:9999;60;[0;02:00:00;3;5;0;];[0;03:00:00;10;5;0;];];",

					"Cen. Australia Standard Time;570;(GMT+09:30) Adelaide;Cen. Australia Standard Time;Cen. Australia Daylight Time;[01:01:0001;12:31:2007;60;[0;02:00:00;10;5;0;];[0;03:00:00;3;5;0;];][01:01:2008;12:31:9999;60;[0;02:00:00;10;1;0;];[0;03:00:00;4;1;0;];];",
					"AUS Central Standard Time;570;(GMT+09:30) Darwin;AUS Central Standard Time;AUS Central Daylight Time;;",

					"E. Australia Standard Time;600;(GMT+10:00) Brisbane;E. Australia Standard Time;E. Australia Daylight Time;;",
					"AUS Eastern Standard Time;600;(GMT+10:00) Canberra, Melbourne, Sydney;AUS Eastern Standard Time;AUS Eastern Daylight Time;[01:01:0001;12:31:2007;60;[0;02:00:00;10;5;0;];[0;03:00:00;3;5;0;];][01:01:2008;12:31:9999;60;[0;02:00:00;10;1;0;];[0;03:00:00;4;1;0;];];",
					"West Pacific Standard Time;600;(GMT+10:00) Guam, Port Moresby;West Pacific Standard Time;West Pacific Daylight Time;;",
					"Tasmania Standard Time;600;(GMT+10:00) Hobart;Tasmania Standard Time;Tasmania Daylight Time;[01:01:0001;12:31:2007;60;[0;02:00:00;10;1;0;];[0;03:00:00;3;5;0;];][01:01:2008;12:31:9999;60;[0;02:00:00;10;1;0;];[0;03:00:00;4;1;0;];];",
					"Vladivostok Standard Time;600;(GMT+10:00) Vladivostok;Vladivostok Standard Time;Vladivostok Daylight Time;[01:01:0001;12:31:9999;60;[0;02:00:00;3;5;0;];[0;03:00:00;10;5;0;];];",

					"Central Pacific Standard Time;660;(GMT+11:00) Magadan, Solomon Is., New Caledonia;Central Pacific Standard Time;Central Pacific Daylight Time;;",

					"New Zealand Standard Time;720;(GMT+12:00) Auckland, Wellington;New Zealand Standard Time;New Zealand Daylight Time;[01:01:0001;12:31:2006;60;[0;02:00:00;10;1;0;];[0;03:00:00;3;3;0;];][01:01:2007;12:31:2007;60;[0;02:00:00;9;5;0;];[0;03:00:00;3;3;0;];][01:01:2008;12:31:9999;60;[0;02:00:00;9;5;0;];[0;03:00:00;4;1;0;];];",
					"Fiji Standard Time;720;(GMT+12:00) Fiji, Kamchatka, Marshall Is.;Fiji Standard Time;Fiji Daylight Time;;",

					"Tonga Standard Time;780;(GMT+13:00) Nuku'alofa;Tonga Standard Time;Tonga Daylight Time;;"
				};
			    
				lock (timeZoneInfos)
				{
					// The table is filled once. For each entry, the system zone is tried first and
					// the serialized string second.
					if (timeZoneInfos.Count == 0)
					{
						foreach (String d in simpleTimeZones)
						{
							string[] e = d.Split(';');
							TimeZoneInfo tzi = null;

							try
							{ tzi = TimeZoneInfo.FindSystemTimeZoneById(e[0]); }
							catch { }

							if (tzi == null)
							{
								try
								{ tzi = TimeZoneInfo.FromSerializedString(d); }
								catch { }
							}

							// An entry that fails both ways is left out, so lookups for it return
							// null.
							if (tzi != null)
								timeZoneInfos.Add(e[0], tzi);
						}
					}
				}
				return timeZoneInfos;
			}
		}
		#endregion
	}
}
