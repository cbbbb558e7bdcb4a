/*
 * Represents one trade fill as a persistable object, and holds the static routines that rebuild
 * stored execution history. SynchronizeLog compares a tab-separated executions log file with the
 * nt_execution table. It inserts rows the database lacks, then calls DbUpdateExecutions once for
 * each account/instrument pair it touched. DbUpdateExecutions takes a starting counter id from
 * GetCounterId and loads the stored fills from that point. It then recomputes entry/exit flags,
 * running position and sequential counter ids, and writes them back in one serializable
 * transaction. The persistence engine reads and writes fields through the string indexer and the
 * transactional callbacks. Work against the engine is done while holding a lock on
 * Db.Globals.Engine.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Xml.Serialization;
using Wilson.ORMapper;
using VeltaLia.Cbi;
using VeltaLia.Db;
using VeltaLia.Gui;
using VeltaLia.Strategy;
using System.IO;

namespace VeltaLia.Cbi
{
    /// <summary>
    /// A trade execution
    /// </summary>
    public class Execution : IObjectHelper, IObjectNotification, IExecution
    {
        internal Execution _nextExecution;
        internal Order		_exitOrder;
        internal VeltaLia.Strategy.StrategyBase nsStrategy;
        /// <summary>
        /// Process-wide flag, so that License.Log("InjectLostExecution") runs at most once, however
        /// many fills SynchronizeLog injects.
        /// </summary>
        private static bool logged;
        
        /// <summary>
        /// Parameterless constructor used when rebuilding fills from the log file. It fills account
        /// and instrument with fresh placeholder objects that SynchronizeLog later overwrites, and
        /// gives the fill a new 32-hex-digit token so that DbUpdateExecutions can find it again by
        /// token.
        /// </summary>
        internal Execution() 	
		{
			account 		= new Account();
			executionId 	= string.Empty; 
			instrument		= new Instrument();
			token			= Guid.NewGuid().ToString("N");
		}
        /// <summary>
        /// Leaves the token empty, unlike the other two constructors, so a fill built this way
        /// cannot be matched by ExecutionCollection.FindByToken until a token is assigned.
        /// </summary>
        internal Execution(Account account, Instrument instrument)
        {
            this.account	= account;
            this.executionId= string.Empty; 
            this.instrument = instrument;
			this.token		= string.Empty;
        }

        /// <summary>
        /// Null execution and order ids become empty strings. The provider is chosen the same way
        /// as in CommissionProvider: the live connection's provider, else the account's stored
        /// provider, else Unknown when there is no account. Both the order time and the fill time
        /// take the same time argument.
        /// </summary>
        public Execution(string executionId, Account account, Instrument instrument, Exchange exchange, DateTime time, MarketPosition marketPosition, string orderId, int quantity, double price)
        {
            this.account            = account;
            this.exchange           = exchange;
            this.executionId        = executionId == null ? "" : executionId;
            this.instrument         = instrument;
            this.marketPosition     = marketPosition;
            this.orderId            = orderId == null ? "" : orderId;
            this.orderTime          = time;
            this.price              = price;
            this.provider           = account == null || account.Connection == null ? (account != null ? account.Provider : Provider.Unknown) : account.Connection.Options.Provider;
            this.quantity           = quantity;
            this.time               = time;
			this.token				= Guid.NewGuid().ToString("N");
        }

		/// <summary>
		/// Runs under Connection.syncExecutionsLog for the whole call, so file rotation and reading
		/// cannot overlap another holder of that lock. If Executions.txt is missing, the method
		/// only creates it with a timestamp line and returns. Otherwise it rotates the file to
		/// Executions.old.txt, reads it, and injects fills the database lacks. Any failure in
		/// deleting, moving or reading is logged as an alert and ends the call.
		/// </summary>
		internal static void SynchronizeLog()
		{
			lock (Connection.syncExecutionsLog)
			{
				// With no log yet there is nothing to compare against. Writing the current time as
				// the first line gives the next run its cutoff time.
				if (!File.Exists(Core.UserDataDir + @"\log\Executions.txt"))
				{
					try { File.AppendAllText(Core.UserDataDir + @"\log\Executions.txt", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff\r\n", CultureInfo.InvariantCulture)); }
					catch (Exception e) { LogEventArgs.ProcessEventArgs(new LogEventArgs("Failed to write to executions log file: " + e.Message, LogLevel.Alert)); }
					return;
				}

				//delete a possible old file
				if (File.Exists(Core.UserDataDir + @"\log\Executions.old.txt"))
				{
					// A stale Executions.old.txt must go first, because File.Move fails if the
					// target exists. If the delete fails, the method returns and leaves the
					// current log untouched.
					try { File.Delete(Core.UserDataDir + @"\log\Executions.old.txt"); }
					catch (Exception e) { LogEventArgs.ProcessEventArgs(new LogEventArgs("Failed to delete old executions log file: " + e.Message, LogLevel.Alert)); return; }
				}

				//move log file, so we can read it
				try { File.Move(Core.UserDataDir + @"\log\Executions.txt", Core.UserDataDir + @"\log\Executions.old.txt"); }
				catch (Exception e) { LogEventArgs.ProcessEventArgs(new LogEventArgs("Failed to move executions log file: " + e.Message, LogLevel.Alert)); return; }

				// Any parse or database error inside this block abandons the sync.
				// Executions.old.txt stays on disk, and no new timestamp line is appended.
				try
				{
					using (StreamReader sr = new StreamReader(Core.UserDataDir + @"\log\Executions.old.txt"))
					{
						#region  check where we should start our search by using the time of the last execution in the db
						// Holds the ids of stored fills at or after the cutoff time on the first
						// line. Each later line is checked against this set first, and the
						// database is only queried per id on a miss.
						ArrayList executionIds = new ArrayList();
						bool firstLine = true;
						#endregion

						string line = string.Empty;
						ArrayList executionsMissing = new ArrayList();

						#region iterate through all lines in backup file
						// Every line begins with a timestamp in yyyy-MM-dd HH:mm:ss:fff form. The
						// first line holds only that timestamp. Each later line has 16
						// tab-separated fields: time, execution id, account id, commission, entry,
						// exchange, instrument, exit, market position, name, order id, order time,
						// provider, quantity, price and token.
						while ((line = sr.ReadLine()) != null)
						{
							string[] props = line.Split(new char[] { '\t' });
							DateTime executionTime = DateTime.ParseExact(props[0], "yyyy-MM-dd HH:mm:ss:fff", CultureInfo.InvariantCulture);

							//first line contains info until which time (based on now) we should fetch all data for the comparison
							if (firstLine)
							{
								// Fetches every stored id at or after the first line's time. For
								// example, with a cutoff of 2000-01-01 10:00:00:000, a fill stored
								// at 09:59 is not in the set and will be checked again by the
								// per-id query below.
								SelectProcedure proc = new SelectProcedure(typeof(Execution), "select executionid from nt_execution where executiontime >= @maxtime");
								proc.AddParameter("@maxtime", executionTime);
								foreach (System.Data.DataRow r in Db.Globals.Engine.GetDataSet(proc).Tables[0].Rows)
									executionIds.Add(r[0]);
								firstLine = false;
							}
							else
							{
								// An id missing from the preloaded set may still exist, for
								// example when it is older than the cutoff. So the single-id query
								// below decides whether to skip the line.
								string executionId = props[1];
								if (!executionIds.Contains(executionId))
								{
									SelectProcedure proc = new SelectProcedure(typeof(Execution), "select executionid from nt_execution where executionid = @executionid");
									proc.AddParameter("@executionid", executionId);

									//do not permit saving of duplicates, just make sure we don't already have it - there might be a strange race condition
									if (Db.Globals.Engine.GetDataSet(proc).Tables[0].Rows.Count > 0)
										continue;

									//the execution does not exist
									Execution execution = new Execution();

									// Enum fields are parsed by name and numbers with the
									// invariant culture, so the values must be in the same text
									// form the log writer produced. A malformed line throws and
									// ends the whole sync through the outer catch.
									execution.Time = executionTime;
									execution.ExecutionId = executionId;
									execution.Account = (Account)Db.Globals.Engine.GetObject(typeof(Account), props[2]);
									execution.Commission = Convert.ToDouble(props[3], CultureInfo.InvariantCulture);
									execution.Entry = Convert.ToBoolean(props[4]);
									execution.Exchange = (Exchange)Enum.Parse(typeof(Exchange), props[5]);
									execution.Instrument = Instrument.GetObject(props[6]);
									execution.Exit = Convert.ToBoolean(props[7]);
									execution.MarketPosition = (MarketPosition)Enum.Parse(typeof(MarketPosition), props[8]);
									execution.Name = props[9];
									execution.OrderId = props[10];
									execution.OrderTime = DateTime.ParseExact(props[11], "yyyy-MM-dd HH:mm:ss:fff", CultureInfo.InvariantCulture);
									execution.Provider = (Provider)Enum.Parse(typeof(Provider), props[12]);
									execution.Quantity = Convert.ToInt32(props[13]);
									execution.Price = Convert.ToDouble(props[14], CultureInfo.InvariantCulture);
									execution.Token = props[15];

									// Lines whose account or instrument cannot be resolved are
									// logged at information level and skipped, not inserted.
									if (execution.Account == null)
										LogEventArgs.ProcessEventArgs(new LogEventArgs("Execution couldn't be injected into the db, since account '" + props[2] + "' does not exist. Likely the database has been removed/replaced: " + execution.ToString(), LogLevel.Information, LogCategory.Order));
									else if (execution.Instrument == null)
										LogEventArgs.ProcessEventArgs(new LogEventArgs("Execution couldn't be injected into the db, since instrument '" + props[6] + "' does not exist. Likely the database has been removed/replaced: " + execution.ToString(), LogLevel.Information, LogCategory.Order));
									else
									{
										// Uses the smallest counter id at or after this fill's
										// time, or 0 if none exists. DbUpdateExecutions later
										// renumbers the whole sequence, so this value only has to
										// place the row near its neighbours.
										execution.counterId = GetCounterId(execution.Account, execution.Instrument, executionTime, false);

										// StartTracking as Inserted followed by PersistChanges
										// writes a new row. On success, OnCreated sets persisted.
										Db.Globals.Engine.StartTracking(execution, InitialState.Inserted);
										Db.Globals.Engine.PersistChanges(execution);

										LogEventArgs.ProcessEventArgs(new LogEventArgs("Injected execution from log:" + execution.ToString(), LogLevel.Information, LogCategory.Order));
										// Locks on the comparer type as a shared monitor, so the
										// once-only license log is checked and set atomically
										// across threads.
										lock (typeof(CompareCounterId))
											if (!logged)
											{
												License.Log("InjectLostExecution");
												logged = true;
											}

										//get a list of accounts / instruments whos pos we should sync
										bool alreadyHave = false;
										// Keeps only one fill per account/instrument pair,
										// compared by Id. Each pair then triggers exactly one
										// recomputation below.
										foreach (Execution e in executionsMissing)
											if (e.Account.Id == execution.Account.Id && e.Instrument.Id == execution.Instrument.Id)
											{
												alreadyHave = true;
												break;
											}
										if (!alreadyHave)
											executionsMissing.Add(execution);
									}
								}
							}
						}
						#endregion

						#region propage the exexutions to GUI
						// The earliest date is used as the recompute start, so GetCounterId finds
						// no earlier fill and DbUpdateExecutions rebuilds the whole history of
						// each pair. SqlServerCe gets 1753-01-01 as its floor.
						DateTime minDate = Db.Globals.Dbms == Dbms.SqlServerCe ? new DateTime(1753, 1, 1) : Globals.MinDate;
						foreach (Execution e in executionsMissing)
							DbUpdateExecutions(e.Account, e.Instrument, minDate, new ExecutionCollection());
						#endregion
					}

					//we are done reading, add new line to log file, indicating that we did the sync
					File.AppendAllText(Core.UserDataDir + @"\log\Executions.txt", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff\r\n", CultureInfo.InvariantCulture));
				}
				catch (Exception e) { LogEventArgs.ProcessEventArgs(new LogEventArgs("Failed to read executions log file: " + e.Message, LogLevel.Alert)); return; }
			}
		}
        [XmlIgnore]
        public Account Account
        {
            get { return account; }
            set { account = value; }
        }
        private Account account;
        private string  accountId = string.Empty;
        public int BarIndex
        {
            get { return barIndex; }
            set { barIndex = value; }
        }
        private int     barIndex = -1;
        public int BarsInProgress
        {
            get { return barsInProgress; }
            set { barsInProgress = value; }
        }
        private int barsInProgress;
        public double Commission
        {
            get { return commission; }
            set { commission = value; }
        }
        private double commission;
        internal int    chartBarIndex = -1;
        internal int    counterId;
        [XmlIgnore]
        internal Provider CommissionProvider
        {
            get
            {
                if (Account == null)
                    return Provider.Unknown;

                // if there's no connection yet for this account we return what was assigned to this account upon creation
                if (Account.Connection == null)
                    return Account.Provider;
                return Account.Connection.Options.Provider;
            }
        }
        /// <summary>
        /// Removes this fill from the database and then renumbers the rest of the history. A fill
        /// not yet tracked is first attached as Updated, because MarkForDeletion needs a tracked
        /// object. The following DbUpdateExecutions call starts at this fill's Time, so only fills
        /// from the last earlier one onward are recalculated.
        /// </summary>
        internal void DbRemove(ExecutionCollection executions2Update)
        {
            lock (Db.Globals.Engine)
            {
                if (!Db.Globals.Engine.IsTracked(this))
                    Db.Globals.Engine.StartTracking(this, InitialState.Updated);
                Db.Globals.Engine.MarkForDeletion(this);
                Db.Globals.Engine.PersistChanges(this);
            }

            DbUpdateExecutions(Account, Instrument, Time, executions2Update);
        }
        /// <summary>
        /// Rebuilds Entry, Exit, Position and counterId for all stored fills of one account and
        /// instrument from a given time on, and commits them in one transaction. Entry and Exit are
        /// copied onto matching fills in executions2Update by token. The caller must pass a
        /// non-null account, instrument and collection, since all three are dereferenced. The GUI
        /// progress indicator is initialized here and terminated at the end.
        /// </summary>
        internal static void DbUpdateExecutions(Account account, Instrument instrument, DateTime time, ExecutionCollection executions2Update)
        {
            Gui.Globals.Progress.Initialize(0, false, null);
            Gui.Globals.Progress.Message = account.Name + " / " + instrument.ToString() + ": Browsing existing execution data...";

            // Returns the highest counter id strictly before the time, or 0 if there is none.
            // Because the query below uses counterid >= this value, the last earlier fill is
            // loaded as element 0. It is left unchanged and acts as the anchor whose Position
            // carries into the rest.
            int counterId = GetCounterId(account, instrument, time, true);

            #region iterate through new executions
            // The instrument is matched by master name, instrument type, option right, strike and
            // expiry, not by instrument id. So all instrument rows with those attributes share one
            // counter sequence. Rows are ordered by execution time, then counter id, and that
            // order sets the running position.
            SelectProcedure proc = new SelectProcedure(typeof(Execution), 
                "select nt_execution.executionid, nt_execution.account, nt_execution.barindex, nt_execution.commission, nt_execution.counterid" +
                ", nt_execution.entry, nt_execution.exchange, nt_execution.executiontime, nt_execution.instrument, nt_execution.ext" +
                ", nt_execution.marketposition, nt_execution.maxprice, nt_execution.minprice, nt_execution.multiplier, nt_execution.name" +
                ", nt_execution.orderid, nt_execution.ordertime, nt_execution.pos, nt_execution.provider, nt_execution.quantity, nt_execution.price, nt_execution.rate, nt_execution.token" +
                " from nt_execution, nt_instrument, nt_masterinstrument, nt_account" +
                " where nt_execution.instrument = nt_instrument.id" +
                " and nt_execution.account = nt_account.id" +
                " and nt_account.name = @accountname" +
                " and nt_instrument.masterinstrument = nt_masterinstrument.id" +
                " and nt_masterinstrument.name = @mastername" +
                " and nt_masterinstrument.type = " + (int)instrument.MasterInstrument.InstrumentType +
                " and nt_instrument.optionright = " + (int)instrument.Right + 
                " and nt_instrument.strikeprice = @strikeprice" +
                " and nt_instrument.expiry = @expiry" +
                " and counterid >= @counterid" +
                " order by executiontime, counterid");
            proc.AddParameter("@accountname", account.Name);
            proc.AddParameter("@mastername", instrument.MasterInstrument.Name);
            proc.AddParameter("@expiry", instrument.Expiry);
            proc.AddParameter("@strikeprice", instrument.StrikePrice);
            proc.AddParameter("@counterid", counterId);

            // Fills named "Virtual Entry Execution" are dropped from the list. They stay in the
            // database, but they take no part in the recomputed positions or counter ids.
            ExecutionCollection executions = new ExecutionCollection();
            lock (Db.Globals.Engine)
            {
                foreach (Execution e in Db.Globals.Engine.GetObjectSet(proc))
                {
                    // we remove the 'virtual entries' since they are not needed anymore, 
                    // but they are still stored in the db - they won't disturb the position calculation
                    // and pnl from close calculation when we ignore them here
                    if (e.Name == "Virtual Entry Execution")
                        continue;

                    //for IB we need to get the commissions from the IB executions (see Executions.Add for more information)
                    Execution exec = null;
                    // For each stored fill, the live accounts of connected or connection-lost
                    // connections are searched for the same execution id. When a match is found,
                    // that in-memory object replaces the database copy. Its flags are then updated
                    // and persisted, and its commission is the one kept.
                    lock (Globals.Connections)
                        {
                            foreach (Connection oCon in Globals.Connections)
                        {
                            if (oCon.Status == ConnectionStatus.Connected || oCon.Status == ConnectionStatus.ConnectionLost)
                            {
                                lock (oCon.Accounts)
                                {
                                    foreach (Account acct in oCon.Accounts)
                                    {
                                        exec = acct.Executions.FindByExecId(e.ExecutionId);
                                        if (exec != null)
                                            break;
                                    }
                                }
                            }
                            if (exec != null) //we found the execution
                                break;
                        }
                    }

                    //use IB execution instead of db execution if you have it, since the comission is wrong for the db execution
                    executions.Add(exec == null ? e : exec);
                }
            }
            #endregion

            #region set entry/exit and position for all executions
            // Walks the ordered fills and derives each one's role from the previous Position.
            // Example: previous Position 2, then a Short fill of 3. Because 3 > 2 this is a
            // reversal, so Entry and Exit are both true and Position becomes 2 - 3 = -1. A Short
            // fill of 1 would instead be a scale-out with Position 1.
            for (int i = 0; i < executions.Count; i++)
            {
                if (i == 0)
                {
                    // When counterId is 0, the first row is a fresh start rather than an anchor.
                    // It becomes counter 1, an entry, with a signed position: Long 3 gives 3,
                    // Short 3 gives -3. Otherwise element 0 keeps its stored values.
                    if (counterId == 0)
                    {
                        executions[i].counterId = counterId = 1;
                        executions[i].Entry = true;
                        executions[i].Exit = false;
                        executions[i].Position = (executions[i].MarketPosition == MarketPosition.Long ? 1 : -1) * executions[i].Quantity;
                    }
                }
                else
                {
                    // A flat previous position means this fill opens a new position, whatever its
                    // side.
                    if (executions[i - 1].Position == 0)											// initial entry
                    {
                        executions[i].Entry = true;
                        executions[i].Exit = false;
                    }
                    else if (executions[i - 1].Position > 0 && executions[i].MarketPosition == MarketPosition.Long
                        || executions[i - 1].Position < 0 && executions[i].MarketPosition == MarketPosition.Short)
                    {
                        executions[i].Entry = true; // scale in
                        executions[i].Exit = false;
                    }
                    else if (executions[i - 1].Position > 0 && executions[i].MarketPosition == MarketPosition.Short && executions[i].Quantity > executions[i - 1].Position
                        || executions[i - 1].Position < 0 && executions[i].MarketPosition == MarketPosition.Long && executions[i].Quantity > Math.Abs(executions[i - 1].Position))
                    {
                        // The fill's quantity is larger than the open position on the opposite
                        // side, so it closes that position and opens the other side in one fill.
                        executions[i].Entry = true; // market reversal
                        executions[i].Exit = true;
                    }
                    else																			// scale out
                    {
                        executions[i].Entry = false;
                        executions[i].Exit = true;
                    }

                    // Counter ids are renumbered as a dense sequence after the anchor. Example:
                    // anchor 7 gives 8, 9, 10 to the following fills, whatever values they held
                    // before.
                    executions[i].counterId = ++counterId;
                    // Long adds the quantity and Short subtracts it, so Position is the signed net
                    // quantity after this fill.
                    executions[i].Position = executions[i - 1].Position + (executions[i].MarketPosition == MarketPosition.Long ? 1 : -1) * executions[i].Quantity;
                }
            }
            #endregion

            #region persist execution / execution stats changes
            lock (Db.Globals.Engine)
            {
                // The serializable transaction is committed only after every fill is persisted. If
                // any PersistChanges throws, Commit is skipped and the finally block disposes the
                // transaction.
                Transaction transaction = Db.Globals.Engine.BeginTransaction(System.Data.IsolationLevel.Serializable);
                try
                {
                    for (int i = 0; i < executions.Count; i++)
                    {
                        // Updates the progress text on every tenth fill only, e.g. "Verifying
                        // stored executions 10 of 25...".
                        if ((i + 1) % 10 == 0)
                            Gui.Globals.Progress.Message = "Verifying stored executions " + (i + 1) + " of " + executions.Count + "...";

                        // PersistDepth.ObjectGraph also persists the objects this fill references.
                        transaction.PersistChanges(executions[i], PersistDepth.ObjectGraph);

                        // also update them in memory
                        Execution found = executions2Update.FindByToken(executions[i].Token);
                        // Only Entry and Exit are copied to the caller's in-memory copy. Its
                        // Position and counterId stay as they were.
                        if (found != null)
                        {
                            found.Entry = executions[i].Entry;
                            found.Exit = executions[i].Exit;
                        }
                    }
                    transaction.Commit();
                }
                finally { if (transaction != null) transaction.Dispose(); }
            }
            #endregion
            // Terminate is reached only when no exception escapes, since it is not in a finally
            // block.
            Gui.Globals.Progress.Terminate();
        }
        public bool Entry
        {
            get { return entry; }
            set { entry = value; }
        }
        private bool entry;
        public Exchange Exchange
        {
            get { return exchange; }
            set { exchange = value; }
        }
        private Exchange exchange;
        public string ExecutionId
        {
            get { return executionId; }
            set { executionId = value; }
        }
        private string executionId;
        public bool Exit
        {
            get { return exit; }
            set { exit = value; }
        }
        private bool exit;
        internal string fromEntrySignal = string.Empty;
        /// <summary>
        /// With maxOfSmaller set, returns max(counterid) over matching fills strictly before time.
        /// Otherwise it returns min(counterid) over fills at or after time. Instruments are matched
        /// on the same attributes as DbUpdateExecutions, and the call locks the engine for the
        /// query.
        /// </summary>
        internal static int GetCounterId(Account account, Instrument instrument, DateTime time, bool maxOfSmaller)
        {
            SelectProcedure proc = new SelectProcedure(typeof(Execution), 
                "select " + (maxOfSmaller ? "max" : "min") + "(nt_execution.counterid)" +
                " from nt_execution, nt_instrument, nt_masterinstrument, nt_account" +
                " where nt_execution.instrument = nt_instrument.id" +
                " and nt_execution.account = nt_account.id" +
                " and nt_account.name = @accountname" +
                " and nt_instrument.masterinstrument = nt_masterinstrument.id" +
                " and nt_masterinstrument.name = @mastername" +
                " and nt_masterinstrument.type = " + (int)instrument.MasterInstrument.InstrumentType + 
                " and nt_instrument.optionright = " + (int)instrument.Right +
                " and nt_instrument.strikeprice = @strikeprice" +
                " and nt_instrument.expiry = @expiry" +
                " and executiontime " + (maxOfSmaller ? "<" : ">=") + " @maxtime");
            proc.AddParameter("@accountname", account.Name);
            proc.AddParameter("@mastername", instrument.MasterInstrument.Name);
            proc.AddParameter("@expiry", instrument.Expiry);
            proc.AddParameter("@strikeprice", instrument.StrikePrice);
            proc.AddParameter("@maxtime", time);

            int counterId = 0;
            lock (Db.Globals.Engine)
            {
                System.Data.DataSet s = Db.Globals.Engine.GetDataSet(proc);
                // The aggregate always yields one row. When no fills match, its value is not an
                // int, and the method returns 0.
                object o = s.Tables[0].Rows[0][0];
                if (o is int) counterId = (int)o;
            }
            return counterId;
        }
        #region InitialEntry
        /// <summary>
        /// True for a reversal, or for an entry whose quantity equals the absolute position,
        /// meaning this fill opened the position alone. Example: flat, buy 2 gives Position 2 and
        /// Quantity 2, so true. A later buy of 1 gives Position 3 with Quantity 1, so false.
        /// </summary>
        public bool InitialEntry
        {
            get 
            {
                if (Entry && Exit)
                    return true;
                
                // this is needed for splitted orders
                if (Entry && quantity == Math.Abs(Position))
                    return true;

                return false;
            }
        }
        #endregion
        [XmlIgnore]
        public Instrument Instrument
        {
            get { return instrument; }
            set { instrument = value; }
        }
        private Instrument instrument;
        private string instrumentId = string.Empty;
        private IOrder iOrder;
        #region LastExit
        /// <summary>
        /// True for a reversal, or for an exit that leaves the position flat. Example: long 2, sell
        /// 2 gives Position 0, so true. Selling 1 leaves 1, so false.
        /// </summary>
        public bool LastExit
        {
            get 
            {
                if (Entry && Exit)
                    return true;
                
                if (Exit && Position == 0) 
                    return true;
                
                return false;
            }
        }
        #endregion
        public MarketPosition MarketPosition
        {
            get { return marketPosition; }
            set { marketPosition = value; }
        }
        private MarketPosition marketPosition;
        public double MaxPrice
        {
            get { return maxPrice; }
            set { maxPrice = value; }
        }
        private double maxPrice;
        public double MinPrice
        {
            get { return minPrice; }
            set { minPrice = value; }
        }
        private double minPrice;
        public double Multiplier
        {
            get { return multiplier; }
            set { multiplier = value; }
        }
        /// <summary>
        /// Defaults to 1, the same value ToString treats as neutral.
        /// </summary>
        private double multiplier = 1;

        /// <summary>
        /// The multiplier a connection's fill of the instrument gets in ExecutionUpdateEventArgs
        /// (Gain's own aside): a currency's tick size over the sub-pip setting, else 1.
        /// </summary>
        internal static double CurrencyMultiplier(Instrument instrument)
        {
            // Returns 1 for anything but a non-CFD currency. Otherwise it divides the tick size by
            // 1, 5 or 10 according to the sub-pip setting. Example: tick size 0.0001 with HalfPip
            // gives 0.0001 / 5 = 0.00002.
            if (instrument.MasterInstrument.InstrumentType != InstrumentType.Currency || instrument.MasterInstrument.IsCfd)
                return 1;
            return instrument.MasterInstrument.TickSize / (MasterInstrument.SubPipSupport == SubPipSupport.TenthPip ? 1 : MasterInstrument.SubPipSupport == SubPipSupport.HalfPip ? 5 : 10);
        }
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        private string name = string.Empty;
        /// <summary>
        /// Returns the cached order when one is set. Otherwise it looks up OrderId in the account's
        /// orders and caches either the order's own proxy or a new OrderProxy. A failed lookup
        /// returns null without caching, so the next read tries again.
        /// </summary>
        public IOrder Order
        {
            get
            {
                if (iOrder != null) return iOrder;
                if (Account != null && orderId.Length != 0)
                {
                    iOrder = null;
                    Order ord = Account.Orders.FindByOrderId(orderId);
                    if (ord == null)
                        return null;

                    return iOrder = ord.Proxy == null ? new OrderProxy(ord) : ord.Proxy;
                }
                return null;
            }
            set { iOrder = value; }
        }
        public string OrderId
        {
            get { return orderId; }
            set { orderId = value; }
        }
        private string orderId;
        internal DateTime OrderTime
        {
            get { return orderTime; }
            set { orderTime = value; }
        }
        private DateTime orderTime;
        internal bool   persisted;
        public int Position
        {
            get { return position; }
            set { position = value; }
        }
        private int position;
        public double Price
        {
            get { return price; }
            set { price = value; }
        }
        private double price;
        public Provider Provider
        {
            get { return provider; }
            set { provider = value; }
        }
        private Provider provider = Provider.Unknown;
        public int Quantity
        {
            get { return quantity; }
            set { quantity = value; }
        }
        private int quantity;
        internal int    quantityClosed;    
        public double Rate
        {
            get { return rate; }
            set { rate = value; }
        }
        /// <summary>
        /// Defaults to 1, which ToString leaves out of its output.
        /// </summary>
        private double rate = 1;
        public bool RealTime
        {
            get { return realTime; }
            set { realTime = value; }
        }
        /// <summary>
        /// True unless set otherwise. The indexer does not expose this field, nor Sod, StrategyName
        /// or BarsInProgress.
        /// </summary>
        private bool    realTime = true;
        internal int    remaining;
        public bool Sod
        {
            get { return sod; }
            set { sod = value; }
        }
        public string StrategyName
        {
            get { return strategyName; }
            set { strategyName = value; }
        }
        private string strategyName = string.Empty;
        public DateTime Time
        {
            get { return time; }
            set { time = value; }
        }
        public string Token 
        {
            get { return token; }
            set { token = value; }
        }

        /// <summary>
        /// Multiplier and Rate are added to the text only when they differ from 1.
        /// </summary>
        public override string ToString()
        {
            return "Execution='" + executionId + "' Instrument='" + (instrument != null ? instrument.FullName : "(null)") + 
                "' Account='" + (account == null ? "(null)" : account.Name) + 
                "' Name='" + name + "' Exchange=" + exchange + " Price=" + price + " Quantity=" + Gui.Globals.FormatQuantity(quantity, false) + " Market position=" + marketPosition + 
                " Commission=" + commission + " Order='" + orderId + "' Time='" + time + "'" +
                (multiplier != 1 ? " Multiplier=" + multiplier : string.Empty) + (rate != 1 ? " Rate=" + rate : string.Empty);
        }

        /// <summary>
        /// Copies a fill update's values onto this object. OrderTime and Time both take the event's
        /// Time, and Commission, ids, account and instrument stay unchanged.
        /// </summary>
        internal void Update(ExecutionUpdateEventArgs eventArgs)
        {
            price				= eventArgs.Price;
            marketPosition		= eventArgs.MarketPosition;
            multiplier			= eventArgs.Multiplier;
            orderTime			= eventArgs.Time;
            quantity			= eventArgs.Quantity;
            rate				= eventArgs.Rate;
            sod					= eventArgs.Sod;
            time				= eventArgs.Time;
        }

        #region IOrmObject indexer
        /// <summary>
        /// Name-based access used by the persistence engine. Unknown names throw. Exchange,
        /// MarketPosition and Provider are read as ints, while the setter casts the incoming value
        /// straight to the enum. accountId and instrumentId reach into the referenced objects, so
        /// Account or Instrument must be non-null when those names are used.
        /// </summary>
        public object this[string memberName]
        {
            get
            {
                switch (memberName)
                {
                    case "Account": return account;
                    case "BarIndex": return BarIndex;
                    case "accountId": return account.id;
                    case "Commission": return commission;
                    case "counterId": return counterId;
                    case "Entry": return entry;
                    case "Exchange": return (int)exchange;
                    case "ExecutionId": return executionId;
                    case "Exit": return exit;
                    case "Instrument": return instrument;
                    case "instrumentId": return instrument.id;
                    case "OrderId": return orderId;
                    case "MarketPosition": return (int)marketPosition;
                    case "MaxPrice": return maxPrice;
                    case "MinPrice": return minPrice;
                    case "Multiplier": return multiplier;
                    case "Name": return name;
                    case "OrderTime": return orderTime;
                    case "Quantity": return quantity;
                    case "Position": return position;
                    case "Price": return price;
                    case "Provider": return (int)provider;
                    case "Rate": return rate;
                    case "Time": return time;
                    case "Token": return token;
                    default: throw new Exception("Cbi.Execution: Invalid Member '" + memberName + "'");
                }
            }
            set
            {
                switch (memberName)
                {
                    case "Account": account = (Account)value; return;
                    case "BarIndex": BarIndex = (int)value; return;
                    case "accountId": account.id = (string)value; return;
                    case "Commission": commission = (double)value; return;
                    case "counterId": counterId = (int)value; return;
                    case "Entry": entry = (bool)value; return;
                    case "Exchange": exchange = (Exchange)value; return;
                    case "ExecutionId": executionId = (string)value; return;
                    case "Exit": exit = (bool)value; return;
                    case "Instrument": instrument = (Instrument)value; return;
                    case "instrumentId": instrument.id = (string)value; return;
                    case "OrderId": orderId = (string)value; return;
                    case "MarketPosition": marketPosition = (MarketPosition)value; return;
                    case "MaxPrice": maxPrice = (double)value; return;
                    case "MinPrice": minPrice = (double)value; return;
                    case "Multiplier": multiplier = (double)value; return;
                    case "Name": name = (string)value; return;
                    case "OrderTime": orderTime = (DateTime)value; return;
                    case "Quantity": quantity = (int)value; return;
                    case "Position": position = (int)value; return;
                    case "Price": price = (double)value; return;
                    case "Provider": provider = (Provider)value; return;
                    case "Rate": rate = (double)value; return;
                    case "Time": time = (DateTime)value; return;
                    case "Token": token = (string)value; return;
                    default: throw new Exception("Cbi.Execution: Invalid Member '" + memberName + "'");
                }
            }
        }
        #endregion

        #region ITransactionalObject

        /// <summary>
        /// Invoked right after the persistence service has created the instance in the underlying data store.
        /// </summary>
        public void OnCreated(Transaction transaction)
        {
            // Marks that a database row now exists for this fill.
            persisted = true;
        }

        /// <summary>
        /// Invoked right after the persistence service hase created a representation of the instance in the underlying data store.
        /// </summary>
        public void OnCreating(Transaction transaction)
        {
        }

        /// <summary>
        /// Invoked right after the persistence service has deleted the instance from the underlying data store.
        /// </summary>
        public void OnDeleted(Transaction transaction)
        {
        }

        /// <summary>
        /// Invoked right after the persistence service has marked the instance for deletion in the underlying data store.
        /// </summary>
        public void OnDeleting(Transaction transaction)
        {
        }

        /// <summary>
        /// Invoked right after the persistence service has loaded data from the underlying data store, and potentially a dependent item has been created.
        /// </summary>
        public void OnMaterialized(System.Data.IDataRecord dataRecord)
        {
            // Fills loaded from the database count as persisted too.
            persisted = true;
        }

        /// <summary>
        /// Invoked when an error occured with persisting the instance.
        /// </summary>
        public void OnPersistError(Transaction transaction, Exception exception)
        {
        }

        /// <summary>
        /// Invoked right after the persistence service has updated the instance in the underlying data store.
        /// </summary>
        public void OnUpdated(Transaction transaction)
        {
        }

        /// <summary>
        /// Invoked right after the persistence service has marked the instance for update in the underlying data store.
        /// </summary>
        public void OnUpdating(Transaction transaction)
        {
        }
        #endregion
        
        private bool    sod;
        private DateTime	time;
        private string          token;

        /// <summary>
        /// Orders fills by Time, and uses counterId to break ties between fills with equal times.
        /// This matches the order by executiontime, counterid in DbUpdateExecutions.
        /// </summary>
        internal class CompareTimeCounterId : IComparer
        {
            public int Compare(object x, object y)
            {
                int time = ((Execution)x).Time.CompareTo(((Execution)y).Time);
                return time != 0 ? time : ((Execution)x).counterId.CompareTo(((Execution)y).counterId);
            }
        }
        /// <summary>
        /// Orders fills by counterId alone, ignoring Time.
        /// </summary>
        internal class CompareCounterId : IComparer
        {
            public int Compare(object x, object y)
            {
                return ((Execution)x).counterId.CompareTo(((Execution)y).counterId);
            }
        }
        [XmlIgnore]
        public object UserLink
        {
            get { return userLink; }
            set { userLink = value; }
        }
        private object userLink;
    }
}
