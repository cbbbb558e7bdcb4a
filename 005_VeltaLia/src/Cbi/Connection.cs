#region Using declarations
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Timers;
using VeltaLia.Adapter;
using VeltaLia.Data;
#endregion

namespace VeltaLia.Cbi
{
	/// <summary>
	/// One connection to a provider: its options, status, what its adapter supports, its accounts
	/// and market data streams. Adapters report everything through ProcessEventArgs, which
	/// applies the event to the core's objects (accounts, orders, executions, positions) on the
	/// UI thread and then hands it to the subscribers.
	/// </summary>
	public class Connection
	{
		#region Delegates
		public delegate void WorkerArgs0();
		public delegate void WorkerArgs1(object arg0);
		public delegate void WorkerArgs2(object arg0, object arg1);
		public delegate void WorkerArgs3(object arg0, object arg1, object arg2);
		public delegate void WorkerArgs4(object arg0, object arg1, object arg2, object arg3);
		public delegate void WorkerArgs5(object arg0, object arg1, object arg2, object arg3, object arg4);
		#endregion

		#region Variables
		public static readonly string			BacktestAccountName		= "Backtest";
		public static readonly string			ReplayAccountName		= "Replay101";
		public static readonly string			SimulationAccountName	= "Sim101";
		private static EventHandler				realTimeDataUpdated;

		private AccountCollection				accounts				= new AccountCollection();
		internal Hashtable						account2PositionExecutions = new Hashtable();
		internal IAdapter						adapter;
		internal ConnectionStatusEventHandler	connectionStatus;
		internal ExecutionCollection			executions2Update		= new ExecutionCollection();
		internal IFundamentalData				fundamentalData;
		private FundamentalDataDictionary		fundamentalDataStreams;
		private IBars							iBars;
		internal IMarketData					marketData;
		private MarketDataDictionary			marketDataStreams;
		internal IMarketDepth					marketDepth;
		private MarketDepthDictionary			marketDepthStreams;
		private DateTime						now						= Globals.MinDate;
		private ConnectOptions					options;
		internal Adapter.IOrder					order;
		internal IOrderChange					orderChange;
		internal ArrayList						orders2Cancel			= new ArrayList();
		internal ArrayList						orders2Change			= new ArrayList();
		private ConnectionStatus				priceStatus				= Cbi.ConnectionStatus.Disconnected;
		internal System.Timers.Timer			recorderTimer;
		private ConnectionStatus				status					= Cbi.ConnectionStatus.Disconnected;
		private object							syncLookup				= new object();
		internal static readonly object			syncExecutionsLog		= new object();
		internal System.Windows.Forms.Timer		timer;
		internal TimerEventHandler				timerEventHandler;
		internal PositionCollection				trackedPositions		= new PositionCollection();
		internal Hashtable						trackOrderCancel		= new Hashtable();
		internal Hashtable						trackOrderChange		= new Hashtable();
		internal Hashtable						trackOrderSubmit		= new Hashtable();

		// capabilities, filled in by the adapter when it connects
		public AccountItem[]					AccountItems			= new AccountItem[0];
		public OrderAction[]					Actions					= new OrderAction[0];
		public Currency[]						Currencies				= new Currency[0];
		public bool								ECbotSupportsStops		= true;
		public Exchange[]						Exchanges				= new Exchange[0];
		public Feature[]						Features				= new Feature[0];
		public FundamentalDataType[]			FundamentalDataTypes	= new FundamentalDataType[0];
		public Connection						HistoricalDataConnection = null;
		public InstrumentType[]					InstrumentTypes			= new InstrumentType[0];
		public MarketDataType[]					MarketDataTypes			= new MarketDataType[0];
		public MarketPosition[]					MarketPositions			= new MarketPosition[0];
		public NewsProvider[]					NewsProviders			= new NewsProvider[0];
		public OrderState[]						OrderStates				= new OrderState[0];
		public OrderType[]						OrderTypes				= new OrderType[0];
		public TimeInForce[]					TimeInForces			= new TimeInForce[0];
		#endregion

		internal Connection(ConnectOptions options)
		{
			this.options			= options;
			fundamentalDataStreams	= new FundamentalDataDictionary(this);
			marketDataStreams		= new MarketDataDictionary(this);
			marketDepthStreams		= new MarketDepthDictionary(this);
		}

		#region Properties
		public AccountCollection Accounts
		{
			get { return accounts; }
		}

		public FundamentalDataDictionary FundamentalDataStreams
		{
			get { return fundamentalDataStreams; }
		}

		/// <summary>
		/// The adapter's historical bars service; null when it has none.
		/// </summary>
		public IBars IBars
		{
			get { return iBars; }
		}

		public MarketDataDictionary MarketDataStreams
		{
			get { return marketDataStreams; }
		}

		public MarketDepthDictionary MarketDepthStreams
		{
			get { return marketDepthStreams; }
		}

		public string Name
		{
			get { return options.Name.Length > 0 ? options.Name : Globals.Provider2Brand(options.Provider); }
		}

		/// <summary>
		/// The connection's time: the replay time on a market replay connection, else the time
		/// of this machine.
		/// </summary>
		public DateTime Now
		{
			get { return now == Globals.MinDate ? DateTime.Now : now; }
			set { now = value; }
		}

		public ConnectOptions Options
		{
			get { return options; }
		}

		public ConnectionStatus PriceStatus
		{
			get { return priceStatus; }
		}

		public ConnectionStatus Status
		{
			get { return status; }
		}
		#endregion

		#region Events
		public event ConnectionStatusEventHandler ConnectionStatus
		{
			add		{ lock (this) connectionStatus += value; }
			remove	{ lock (this) connectionStatus -= value; }
		}

		/// <summary>
		/// Occurs on each tick of a connected connection's timer, so views of real-time data can
		/// refresh.
		/// </summary>
		public static event EventHandler RealTimeDataUpdated
		{
			add		{ lock (typeof(Connection)) realTimeDataUpdated += value; }
			remove	{ lock (typeof(Connection)) realTimeDataUpdated -= value; }
		}
		#endregion

		#region Connect/Disconnect
		/// <summary>
		/// Creates the connection, adds it to Globals.Connections and connects its adapter: the
		/// simulated feed, market replay or the external feed, else the provider's plug-in
		/// (class VeltaLia.&lt;brand&gt;.Loader in assembly VeltaLia.&lt;brand&gt;).
		/// </summary>
		public static Connection Connect(ConnectOptions options)
		{
			if (Array.IndexOf(License.LicensedProviders, options.Provider) < 0)
				throw new ArgumentException("Your license does not allow connecting to " + Globals.Provider2Brand(options.Provider) + ".");

			Connection connection = new Connection(options);
			lock (Globals.Connections)
				Globals.Connections.Add(connection);
			connection.ConnectionStatus += new ConnectionStatusEventHandler(Globals.Connections.ConnectionStatusEvent);
			connection.ProcessEventArgs(new ConnectionStatusEventArgs(connection, ErrorCode.NoError, string.Empty, Cbi.ConnectionStatus.Connecting, Cbi.ConnectionStatus.Connecting));

			try
			{
				switch (options.Provider)
				{
					case Provider.Simulator:	connection.adapter = new SimulationAdapter(connection);	break;
					case Provider.Replay:		connection.adapter = new ReplayAdapter(connection);		break;
					case Provider.External:		connection.adapter = new ExternalAdapter(connection);		break;
					default:					connection.adapter = CreateLoader(options.Provider).Create(connection); break;
				}
				connection.fundamentalData	= connection.adapter as IFundamentalData;
				connection.iBars			= connection.adapter as IBars;
				connection.marketData		= connection.adapter as IMarketData;
				connection.marketDepth		= connection.adapter as IMarketDepth;
				connection.order			= connection.adapter as Adapter.IOrder;
				connection.orderChange		= connection.adapter as IOrderChange;
				connection.adapter.Connect();
			}
			catch (Exception ex)
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs("Unable to connect '" + connection.Name + "': " + ex.Message, LogLevel.Alert, LogCategory.Connection));
				if (connection.Status != Cbi.ConnectionStatus.Disconnected)
					connection.ProcessEventArgs(new ConnectionStatusEventArgs(connection, ErrorCode.Panic, ex.Message, Cbi.ConnectionStatus.Disconnected, Cbi.ConnectionStatus.Disconnected));
			}
			return connection;
		}

		private static ILoader CreateLoader(Provider provider)
		{
			string		name		= "VeltaLia." + Globals.Provider2Brand(provider);
			Assembly	assembly	= Globals.Assemblies[name];
			if (assembly == null)
			{
				string file = Path.Combine(Path.GetDirectoryName(typeof(Connection).Assembly.Location), name + ".dll");
				if (!File.Exists(file))
					throw new ArgumentException("No adapter installed for " + Globals.Provider2Brand(provider) + " (" + name + ".dll)");
				Globals.Assemblies[name] = assembly = Assembly.LoadFrom(file);
			}
			Type type = assembly.GetType(name + ".Loader", true);
			return (ILoader) Activator.CreateInstance(type);
		}

		public void Disconnect()
		{
			if (Globals.TraceSwitch.Connect)
				Trace.WriteLine("(" + Name + ") Cbi.Connection.Disconnect");
			if (timer != null)			{ timer.Stop(); timer = null; }
			if (recorderTimer != null)	{ recorderTimer.Stop(); RecorderTimerElapsed(this, null); recorderTimer = null; }

			if (adapter != null && Status != Cbi.ConnectionStatus.Disconnected)
				adapter.Disconnect();
			else if (Status != Cbi.ConnectionStatus.Disconnected)
				ProcessEventArgs(new ConnectionStatusEventArgs(this, ErrorCode.NoError, string.Empty, Cbi.ConnectionStatus.Disconnected, Cbi.ConnectionStatus.Disconnected));
		}
		#endregion

		#region Instruments
		/// <summary>
		/// The instrument from the repository, created (with its master instrument when that is
		/// new) when it is missing.
		/// </summary>
		public Instrument CreateInstrument(string name, InstrumentType instrumentType, Exchange exchange, DateTime expiry, double strikePrice, Right right)
		{
			Instrument instrument = Instrument.GetObject(name, instrumentType, exchange, expiry, strikePrice, right);
			if (instrument != null)
				return instrument;

			MasterInstrument masterInstrument = MasterInstrument.GetObject(name, instrumentType);
			lock (Db.Globals.Engine)
			{
				if (masterInstrument == null)
				{
					masterInstrument			= new MasterInstrument(name, instrumentType);
					masterInstrument.Exchanges	= new Exchange[] { exchange };
					Db.Globals.Engine.StartTracking(masterInstrument, Wilson.ORMapper.InitialState.Inserted);
					Db.Globals.Engine.PersistChanges(masterInstrument);
				}
				instrument = new Instrument(masterInstrument, exchange, expiry, strikePrice, right);
				Db.Globals.Engine.StartTracking(instrument, Wilson.ORMapper.InitialState.Inserted);
				instrument.MasterInstrument = masterInstrument;
				Db.Globals.Engine.PersistChanges(instrument);
			}
			return instrument;
		}

		/// <summary>
		/// The instrument from the repository; when missing, the adapter looks it up (waiting up
		/// to 30 seconds for an adapter that answers later through Pulse).
		/// </summary>
		public Instrument GetInstrument(string name, InstrumentType instrumentType, Exchange exchange, DateTime expiry, double strikePrice, Right right)
		{
			Instrument instrument = Instrument.GetObject(name, instrumentType, exchange, expiry, strikePrice, right);
			if (instrument != null || adapter == null || Array.IndexOf(Features, Feature.InstrumentLookup) < 0)
				return instrument;

			MasterInstrument template = new MasterInstrument(name, instrumentType);
			lock (syncLookup)
			{
				adapter.InstrumentLookup(new Instrument(template, exchange, expiry, strikePrice, right));
				if (Array.IndexOf(Features, Feature.SynchronousInstrumentLookup) < 0)
					Monitor.Wait(syncLookup, 30000);
			}
			return Instrument.GetObject(name, instrumentType, exchange, expiry, strikePrice, right);
		}

		/// <summary>
		/// Rate that converts amounts in the instrument's currency into US dollars, from the
		/// currency pair streamed on any connection; 1 when none is.
		/// </summary>
		public static double GetConversionRate(Instrument instrument, MarketDataType marketDataType)
		{
			string code;
			switch (instrument.MasterInstrument.Currency)
			{
				case Currency.AustralianDollar:	code = "AUD"; break;
				case Currency.BritishPound:		code = "GBP"; break;
				case Currency.CanadianDollar:	code = "CAD"; break;
				case Currency.Euro:				code = "EUR"; break;
				case Currency.JapaneseYen:		code = "JPY"; break;
				case Currency.SwissFranc:		code = "CHF"; break;
				default:						return 1;
			}
			foreach (Connection connection in (ConnectionCollection) Globals.Connections.Clone())
				lock (connection.marketDataStreams)
					foreach (MarketData data in connection.marketDataStreams.Values)
					{
						MarketDataEventArgs price = marketDataType == MarketDataType.Ask ? data.Ask : marketDataType == MarketDataType.Bid ? data.Bid : data.Last;
						if (price == null || price.Price <= 0)
							continue;
						if (data.Instrument.MasterInstrument.Name == code + "USD")
							return price.Price;
						if (data.Instrument.MasterInstrument.Name == "USD" + code)
							return 1 / price.Price;
					}
			return 1;
		}

		/// <summary>
		/// Wakes a GetInstrument that waits for the adapter's answer.
		/// </summary>
		public void Pulse()
		{
			lock (syncLookup)
				Monitor.PulseAll(syncLookup);
		}
		#endregion

		#region Events processing
		/// <summary>
		/// Applies an adapter's event on the UI thread and hands it on; returns when done.
		/// </summary>
		public void ProcessEventArgs(NTEventArgs e)
		{
			Globals.SynchronizeInvoke.Invoke(new WorkerArgs1(ProcessEventArgsNow), new object[] { e });
		}

		private void ProcessEventArgsNow(object arg)
		{
			NTEventArgs e = (NTEventArgs) arg;
			try
			{
				if (e is ConnectionStatusEventArgs)
					ProcessConnectionStatus((ConnectionStatusEventArgs) e);
				else if (e is AccountEventArgs)
				{
					Account	account	= ((AccountEventArgs) e).Account;
					bool	added	= false;
					account.Connection = this;
					lock (accounts)
						if (accounts.FindByName(account.Name) == null)
						{
							accounts.Add(account);
							added = true;
						}
					// the account of an earlier connection with the same record gives way to this one
					lock (Globals.Accounts)
					{
						int index = 0;
						while (index < Globals.Accounts.Count && Globals.Accounts[index].Id != account.Id)
							index++;
						if (index < Globals.Accounts.Count)
							((IList) Globals.Accounts)[index] = account;
						else
							Globals.Accounts.Add(account);
					}
					// the stored orders and executions merged with the broker's, then the executions
					// that make up the open positions, which realized P/L is computed from; a
					// simulation account's values come as stored, its positions from the executions
					// of those it stored open (of earlier days too), and its simulator works its
					// recovered orders again
					if (added)
					{
						Db.Globals.Recover(account);
						account.RestorePositionExecutions(account.Mode == Mode.Simulation ? account.SimulationRestore() : new ArrayList());
						if (account.Mode == Mode.Simulation)
						{
							foreach (Position position in ((ExecutionCollection) account2PositionExecutions[account.Name]).Positions)
								ProcessEventArgs(new PositionUpdateEventArgs(this, ErrorCode.NoError, string.Empty, Operation.Insert, account, position.Instrument, position.MarketPosition, position.Quantity, position.Currency, position.AvgPrice));
							account.UpdateProfitLoss();
							foreach (Order order in new ArrayList(account.Orders))
								if (order.OrderState == OrderState.Accepted || order.OrderState == OrderState.Working)
									(order.simulator = new Simulator(order)).Watch();
						}
					}
					e.Process();
				}
				else if (e is AccountUpdateEventArgs)
				{
					AccountUpdateEventArgs update = (AccountUpdateEventArgs) e;
					update.Account.GetAccountValue(update.ItemType, update.Currency).Value = update.Value;
					e.Process();
				}
				else if (e is OrderStatusEventArgs)
					ProcessOrderStatus((OrderStatusEventArgs) e);
				else if (e is ExecutionUpdateEventArgs)
					ProcessExecution((ExecutionUpdateEventArgs) e);
				else if (e is PositionUpdateEventArgs)
					ProcessPosition((PositionUpdateEventArgs) e);
				else if (e is TimerEventArgs && ((TimerEventArgs) e).Sync)
				{
					// an adapter's time stamp sets the connection's clock (Now)
					now = ((TimerEventArgs) e).Time;
					e.Process();
				}
				else
					e.Process();
			}
			catch (Exception ex)
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs("Cbi.Connection.ProcessEventArgs: exception caught: " + ex.Message + " (" + e.GetType().Name + ")", LogLevel.Error));
			}
		}

		private void ProcessConnectionStatus(ConnectionStatusEventArgs e)
		{
			if (e.Error != ErrorCode.NoError)
				LogEventArgs.ProcessEventArgs(new LogEventArgs(Name + ": " + e.NativeError, LogLevel.Alert, LogCategory.Connection));

			status		= e.Status;
			priceStatus	= e.PriceStatus;
			if (e.Status == Cbi.ConnectionStatus.Disconnected)
			{
				if (timer != null)			{ timer.Stop(); timer = null; }
				if (recorderTimer != null)	{ recorderTimer.Stop(); RecorderTimerElapsed(this, null); recorderTimer = null; }
			}
			// Every connection trades the simulation account (the replay account on market
			// replay) next to its own accounts; it is there when the status's subscribers hook the
			// connection's accounts.
			if (e.Status == Cbi.ConnectionStatus.Connected && e.OldStatus == Cbi.ConnectionStatus.Connecting)
				ProcessEventArgs(new AccountEventArgs(this, ErrorCode.NoError, string.Empty, options.Provider == Provider.Replay ? ReplayAccountName : SimulationAccountName, Mode.Simulation));
			e.Process();

			// bars whose connection went away go on with this one's data (or reload from it)
			if (e.Status == Cbi.ConnectionStatus.Connected && e.OldStatus == Cbi.ConnectionStatus.Connecting)
				Data.Bars.OnConnect(this);
		}

		private void ProcessExecution(ExecutionUpdateEventArgs e)
		{
			Account		account		= e.Account;
			Execution	execution	= account.Executions.FindByExecId(e.ExecutionId);
			switch (e.Operation)
			{
				case Operation.Insert:
					if (execution != null)
						break;
					execution = new Execution(e.ExecutionId, account, e.Instrument, e.Exchange, e.Time, e.MarketPosition, e.OrderId, e.Quantity, e.Price);
					execution.Update(e);
					account.Executions.CalculateCommission(execution);
					account.Executions.Add(execution);
					// realized P/L is computed from the executions since the positions opened
					lock (account2PositionExecutions)
						if (account2PositionExecutions[account.Name] != null)
							((ExecutionCollection) account2PositionExecutions[account.Name]).Add(execution);
					// stored at once, after the account's last stored fill of the instrument, and
					// given its entry/exit, running position and counter as an added execution is
					// (recalculated from a second before it, since the database may keep whole
					// seconds only)
					if (account.Name != ReplayAccountName)
					{
						execution.counterId = Execution.GetCounterId(account, e.Instrument, Globals.MaxDate, true) + 1;
						Db.Globals.NewJob(new Db.ExecutionInsertJob(execution), true);
						Execution.DbUpdateExecutions(account, e.Instrument, execution.Time.AddSeconds(-1), account.Executions);
					}
					break;
				case Operation.Update:
					if (execution == null)
						break;
					execution.Update(e);
					if (account.Name != ReplayAccountName)
						Db.Globals.NewJob(new Db.ExecutionUpdateJob(execution));
					break;
				case Operation.Remove:
					if (execution != null)
						account.Executions.Remove(execution);
					break;
			}
			e.execution = execution;
			e.Process();

			// Simulation accounts keep their positions and realized P/L from their own
			// executions; brokers report those of live accounts.
			if (account.Mode == Mode.Simulation && execution != null)
			{
				Position	computed	= ((ExecutionCollection) account2PositionExecutions[account.Name]).Positions.FindByInstrument(e.Instrument);
				Position	current		= account.Positions.FindByInstrument(e.Instrument);
				if (computed == null || computed.Quantity == 0)
				{
					if (current != null)
						ProcessEventArgs(new PositionUpdateEventArgs(this, ErrorCode.NoError, string.Empty, Operation.Remove, account, e.Instrument, MarketPosition.Flat, 0, current.Currency, 0));
				}
				else
					ProcessEventArgs(new PositionUpdateEventArgs(this, ErrorCode.NoError, string.Empty, current == null ? Operation.Insert : Operation.Update, account, e.Instrument, computed.MarketPosition, computed.Quantity, computed.Currency, computed.AvgPrice));
				// the fill's realized profit moves the cash value, and buying power and excess
				// equity stay twice the cash value, as SimulationReset sets them; they are stored
				double realized = account.GetAccountValue(AccountItem.RealizedProfitLoss, Currency.Unknown).Value;
				account.UpdateProfitLoss();
				realized = account.GetAccountValue(AccountItem.RealizedProfitLoss, Currency.Unknown).Value - realized;
				double cash = account.GetAccountValue(AccountItem.CashValue, Currency.Unknown).Value + realized;
				ProcessEventArgs(new AccountUpdateEventArgs(this, ErrorCode.NoError, string.Empty, account, AccountItem.CashValue, Currency.Unknown, cash, Now));
				ProcessEventArgs(new AccountUpdateEventArgs(this, ErrorCode.NoError, string.Empty, account, AccountItem.BuyingPower, Currency.Unknown, 2 * cash, Now));
				ProcessEventArgs(new AccountUpdateEventArgs(this, ErrorCode.NoError, string.Empty, account, AccountItem.ExcessEquity, Currency.Unknown, 2 * cash, Now));
				account.SimulationAccountUpdate();
			}
		}

		private void ProcessOrderStatus(OrderStatusEventArgs e)
		{
			Order order = e.Order;
			e.Process();

			if (order.OrderState != OrderState.PendingSubmit)	lock (trackOrderSubmit) trackOrderSubmit.Remove(order);
			if (order.OrderState != OrderState.PendingChange)	lock (trackOrderChange) trackOrderChange.Remove(order);
			if (order.OrderState != OrderState.PendingCancel)	lock (trackOrderCancel) trackOrderCancel.Remove(order);

			if (order.Account.Name != ReplayAccountName)
				Db.Globals.NewJob(new Db.OrderUpdateJob(e));

			// Changes and cancels asked for while the order was pending go out once it is not.
			if (order.OrderState == OrderState.PendingSubmit || order.OrderState == OrderState.PendingChange || order.OrderState == OrderState.PendingCancel)
				return;
			bool cancel, change;
			lock (orders2Cancel) { cancel = orders2Cancel.Contains(order); orders2Cancel.Remove(order); }
			lock (orders2Change) { change = orders2Change.Contains(order); orders2Change.Remove(order); }
			if (order.TerminatedState)
				return;
			if (cancel)
				order.Cancel();
			else if (change)
				order.Change();
		}

		private void ProcessPosition(PositionUpdateEventArgs e)
		{
			Position position = e.Account.Positions.FindByInstrument(e.Instrument);
			if (e.Operation == Operation.Remove || e.Quantity == 0)
			{
				if (position != null)
					e.Account.Positions.Remove(position);
			}
			else if (position == null)
				e.Account.Positions.Add(position = new Position(e.Account, e.Instrument, e.MarketPosition, e.Quantity, e.Currency, e.AvgPrice));
			else
				position.Update(e);
			e.Position = position;
			e.Process();
		}
		#endregion

		#region Timers
		/// <summary>
		/// Timer of a connected connection: raises the connection's timer event and
		/// RealTimeDataUpdated, and traces orders that stay pending for over a minute.
		/// </summary>
		internal void OnTimerTick(object sender, EventArgs e)
		{
			new TimerEventArgs(this, ErrorCode.NoError, string.Empty, Now, true).Process();

			EventHandler handler = realTimeDataUpdated;
			if (handler != null)
				handler(this, EventArgs.Empty);

			if (Globals.TraceSwitch.Strict)
				foreach (Hashtable track in new Hashtable[] { trackOrderSubmit, trackOrderChange, trackOrderCancel })
					lock (track)
						foreach (DictionaryEntry entry in track)
							if (DateTime.Now.Subtract((DateTime) entry.Value).TotalSeconds > 60)
								Trace.WriteLine("(" + Name + ") Cbi.Connection.OnTimerTick: order still pending: " + entry.Key);
		}

		/// <summary>
		/// Writes the recorded market data of the streams that record for replay.
		/// </summary>
		internal void RecorderTimerElapsed(object sender, ElapsedEventArgs e)
		{
			try
			{
				ArrayList streams = new ArrayList();
				lock (marketDataStreams)
					streams.AddRange(marketDataStreams.Values);
				foreach (MarketData data in streams)
					data.SaveRecordedData();
			}
			catch (Exception ex)
			{
				Trace.WriteLine("(" + Name + ") Cbi.Connection.RecorderTimerElapsed: " + ex.Message);
			}
		}
		#endregion

		public override string ToString()
		{
			return Name;
		}
	}
}
