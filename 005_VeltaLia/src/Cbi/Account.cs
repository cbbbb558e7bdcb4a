/*
 * Keeps one trading account's state: orders, executions, positions, strategies and account values
 * stored per currency and item. Orders are built in CreateOrder, which first checks the license
 * and what the connection supports. It then registers each order with the ORM engine, adds it to
 * Orders and passes its status events through the Connection. RestorePositionExecutions rebuilds,
 * per instrument, the chain of executions that opened the current positions, pulling older rows
 * from the database when needed. The simulation methods reset, store and restore account values in
 * the UserData XML. The OnCreating and OnUpdating hooks turn that XML into bytes for persistence,
 * and OnMaterialized reads it back.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using VeltaLia.Gui;
using VeltaLia.Db;
using VeltaLia.Strategy;
using Wilson.ORMapper;

namespace VeltaLia.Cbi
{
	/// <summary>
	/// The ORM reads and writes the persisted members through the string indexer and calls the
	/// IObjectNotification hooks around inserts, updates and loads.
	/// </summary>
	[CLSCompliant(false)]
	public class Account : IObjectHelper, IObjectNotification
	{
		/// <summary>
		/// Orders accounts by Name using String.CompareTo, which compares by the current culture;
		/// any argument that is not an Account causes an InvalidCastException.
		/// </summary>
		internal class CompareName : IComparer
		{
			public int Compare(object x, object y)
			{
				return ((Account) x).Name.CompareTo(((Account) y).Name);
			} // Compare
		} // CompareName

		/// <summary>
		/// Name of the element under the product root of UserData that holds the stored simulation
		/// values and position instruments.
		/// </summary>
		internal const string					simulationName				= "_Simulation";
		/// <summary>
		/// The handler fields are internal, so other types in the assembly can invoke them
		/// directly; the public events only add and remove handlers.
		/// </summary>
		internal AccountUpdateEventHandler		accountUpdateEventHandler;
		/// <summary>
		/// Static, so one subscription covers every account; it is raised at the very start of
		/// SimulationReset.
		/// </summary>
		private static EventHandler				beforeReset;
		/// <summary>
		/// Maps Currency to an inner Hashtable, which maps AccountItem to AccountValue; entries are
		/// created on demand by GetAccountValue.
		/// </summary>
		private Hashtable						accountItems				= new Hashtable();
		private Connection						connection					= null;
		private ExecutionCollection				executions					= new ExecutionCollection();
		internal ExecutionUpdateEventHandler	executionUpdateEventHandler;
		/// <summary>
		/// A fresh GUID in "N" format (32 hex digits, no dashes); the ORM overwrites it through the
		/// "Id" indexer case when an account is loaded.
		/// </summary>
		internal string							id							= Guid.NewGuid().ToString("N");
		/// <summary>
		/// Starts at Globals.MaxDate; within this class it is set to the current time only when
		/// SimulationReset runs without a connection.
		/// </summary>
		internal DateTime						lastUpdate					= Globals.MaxDate;
		/// <summary>
		/// Set by the constructor when a daily close time applies; otherwise it stays at
		/// Globals.MinDate.
		/// </summary>
		internal DateTime						nextTime2Flatten			= Globals.MinDate;
		private string							name						= "";
		private Mode							mode						= Mode.Demo;
		private OrderCollection					orders						= new OrderCollection();
		internal OrderStatusEventHandler		orderStatusEventHandler;
		private Provider						provider					= Provider.Unknown;
		private PositionCollection				positions					= new PositionCollection();
		internal PositionUpdateEventHandler		positionUpdateEventHandler;
		/// <summary>
		/// Filled by RestorePositionExecutions only for simulation accounts, and emptied by
		/// SimulationReset.
		/// </summary>
		internal ExecutionCollection			simulationExecutions		= new ExecutionCollection();
		private StrategyCollection				strategies					= new StrategyCollection();
		/// <summary>
		/// Static like beforeReset; raised as the last step of SimulationReset.
		/// </summary>
		private static EventHandler				reset;
		/// <summary>
		/// Root element is named Globals.ProductName; the simulation subtree below it is rebuilt by
		/// SimulationAccountUpdate and read by SimulationRestore.
		/// </summary>
		private XmlDocument						userData					= new System.Xml.XmlDocument();
		/// <summary>
		/// UTF-16 form of userData kept for the ORM; an empty array at load time makes
		/// OnMaterialized log "no user data".
		/// </summary>
		private byte[]							userDataImpl				= new byte[0];
		private object							userLink					= null;

		/// <summary>
		/// Works out the next daily flatten time only when Position.FlattenAll is set and
		/// DefaultTimeToClose is not exactly midnight. For example, with a close time of 16:00:00,
		/// a call at 09:00 gives today 16:00, while a call at 17:30 gives tomorrow 16:00.
		/// </summary>
		internal Account()
		{
			// The root element must exist, because SimulationSynchronize and the XML paths used by
			// the simulation methods index through it.
			userData.AppendChild(userData.CreateElement(Globals.ProductName));
			if (Position.FlattenAll)
				if (Position.DefaultTimeToClose.Hour != 0 || Position.DefaultTimeToClose.Minute != 0 ||Position.DefaultTimeToClose.Second != 0)
				{
					nextTime2Flatten = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, Position.DefaultTimeToClose.Hour, Position.DefaultTimeToClose.Minute, Position.DefaultTimeToClose.Second);
					if (nextTime2Flatten < DateTime.Now)
						nextTime2Flatten = nextTime2Flatten.AddDays(1);
				} // if
		} // Account

		/// <summary>
		/// Chains to the default constructor, so the root element and the flatten time are set
		/// before the fields are assigned.
		/// </summary>
		internal Account(Connection connection, string name, Mode mode, Provider provider)
			: this()
		{
			this.connection	= connection;
			this.name		= name;
			this.mode		= mode;
			this.provider	= provider;
		} // Account

		public event AccountUpdateEventHandler AccountUpdate
		{
			// The current values are replayed to the new handler alone before it joins the shared
			// delegate; the handler is added only after the Invoke call returns.
			add
			{
				// send the current account values to the new handler
				Globals.SynchronizeInvoke.Invoke(new Connection.WorkerArgs1(AccountUpdateAddNow), new object[1] { value });
				accountUpdateEventHandler += value;
			} // add
			remove
			{
				accountUpdateEventHandler -= value;
			} // remove
		} // AccountUpdate

		/// <summary>
		/// Sends every stored AccountValue to one handler, stamping each with Connection.Now. Any
		/// exception, including one thrown by the handler, is logged and stops the remaining
		/// values.
		/// </summary>
		private void AccountUpdateAddNow(object arg)
		{
			try
			{
				// The values are copied out first, so the handler runs outside the nested
				// Hashtable enumeration. If a handler added an entry, for example through
				// GetAccountValue, a live enumeration would throw.
				ArrayList							accountValues				= new ArrayList();
				foreach (Currency currency in accountItems.Keys)
					foreach (AccountItem accountItem in ((Hashtable) accountItems[currency]).Keys)
						accountValues.Add(((Hashtable) accountItems[currency])[accountItem]);

				// This local shadows the field, so only the newly added handler is called, not the
				// existing subscribers.
				AccountUpdateEventHandler	accountUpdateEventHandler	= (AccountUpdateEventHandler) arg;
				foreach (AccountValue val in accountValues)
					accountUpdateEventHandler(this, new AccountUpdateEventArgs(Connection, ErrorCode.NoError, string.Empty, this, val.AccountItem, val.Currency, val.Value, Connection.Now));
			} // try
			catch (Exception ex)
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs(String.Format("Cbi.Account.AccountUpdateAddNow: exception caught: {0}", ex.Message), LogLevel.Error));
			} // catch
		} // AccountUpdateAddNow

		public static event EventHandler BeforeReset
		{
			add
			{
				beforeReset += value;
			} // add
			remove
			{
				beforeReset -= value;
			} // remove
		} // BeforeReset

		/// <summary>
		/// A null instrument cancels orders on every instrument. When global simulation mode is on,
		/// only simulation accounts act; any other account returns without logging.
		/// </summary>
		public void CancelAllOrders(Instrument instrument)
		{
			if (SimOptions.Options.GlobalSimulationMode && Mode != Mode.Simulation)
				return;

			string		message;
			if (instrument != null)
				message = "Cancel all orders for instrument='" + instrument.FullName + "' account='" + name + "'";
			else
				message = "Cancel all orders account='" + name + "'";
			LogEventArgs.ProcessEventArgs(new LogEventArgs(message, LogLevel.Information, LogCategory.Order));

			ArrayList			ocos						= new ArrayList();
			// Cancel is called while Orders is still locked, so anything Cancel triggers that
			// needs this lock must run on the same thread or wait until the loop ends.
			lock (Orders)
				foreach (Order order in Orders)
				{
					if (order.TerminatedState)
						continue;

					if (instrument == null || order.Instrument.IsEqual(instrument))
					{
						if (Globals.TraceSwitch.Order)
							Trace.WriteLine("Cbi.Account.CancelAllOrders: cancel order: " + order);

						// If the connection supports native OCO orders, only the first live order
						// of each OCO group is cancelled and the rest are left to that native
						// handling. For example, A and B in group "x" plus C with no group give
						// cancels for A and C.
						if (order.Oco.Length > 0 && Array.IndexOf(Connection.Features, Feature.NativeOcoOrders) >= 0)
						{
							if (!ocos.Contains(order.Oco))
							{
								ocos.Add(order.Oco);
								order.Cancel();
							} // if
						} // if
						else
							order.Cancel();
					} // if
				} // foreach
		} // CancelAllOrders

		public Connection Connection
		{
			get { return connection; }
			set { connection = value; }
		} // Connection

		/// <summary>
		/// Create an order fro the given order parameters
		/// </summary>
		public Order CreateOrder(Instrument instrument, OrderAction action, OrderType orderType, TimeInForce timeInForce, int quantity, double limitPrice, double stopPrice, string oco, string name)
		{
			// Same as the longer overload, with OrderEntry.Automated.
			return CreateOrder(instrument, action, orderType, timeInForce, quantity, limitPrice, stopPrice, oco, name, OrderEntry.Automated);
		} // CreateOrder

		/// <summary>
		/// Create an order from the given order parameters, including the order entry method if needed
		/// </summary>
		public Order CreateOrder(Instrument instrument, OrderAction action, OrderType orderType, TimeInForce timeInForce, int quantity, double limitPrice, double stopPrice, string oco, string name, OrderEntry orderEntry)
		{
			// Checked here as well, so a missing connection fails before the license check in the
			// full overload.
			if (connection == null)
				throw new ArgumentNullException("Connection");

			// A new order starts unfilled and Initialized, with a generated id, no history, no
			// user link, no token, not external and without submit-if-touched.
			return CreateOrder(instrument, action, orderType, timeInForce, quantity, limitPrice, stopPrice, 0, 0, OrderState.Initialized, null, oco, null, null, false, name, null, false, orderEntry);
		} // CreateOrder

		/// <summary>
		/// Forwards with OrderEntry.Automated.
		/// </summary>
		public Order CreateOrder(Instrument instrument, OrderAction action, OrderType orderType, TimeInForce timeInForce, int quantity, double limitPrice, double stopPrice, int filled, double avgFillPrice, OrderState initialOrderState, string initialOrderId, string oco, OrderStatusEventCollection history, object userLink, bool external, string name, string token, bool submitIfTouched)
		{
			return CreateOrder(instrument, action, orderType, timeInForce, quantity, limitPrice, stopPrice, filled, avgFillPrice, initialOrderState, initialOrderId, oco, history, userLink, external, name, token, submitIfTouched, OrderEntry.Automated);
		} // CreateOrder

		/// <summary>
		/// Validation failures are thrown to the caller, but any exception inside the try block is
		/// logged and turned into a null return. Callers therefore have to handle both outcomes.
		/// </summary>
		public Order CreateOrder(Instrument instrument, OrderAction action, OrderType orderType, TimeInForce timeInForce, int quantity, double limitPrice, double stopPrice, int filled, double avgFillPrice, OrderState initialOrderState, string initialOrderId, string oco, OrderStatusEventCollection history, object userLink, bool external, string name, string token, bool submitIfTouched, OrderEntry orderEntry)
		{
			if (VeltaLia.Cbi.License.LicenseType == LicenseType.SimulationOnly && this.Mode != Mode.Simulation)
				throw new ArgumentException("You can't place orders on a live account using your " + Globals.ProductName + " simulation license. Please visit " + Globals.WebSite + " if you wish to subscribe to " + Globals.ProductName + ".");

			if (connection == null)
				throw new ArgumentNullException("Connection");
			// Simulation accounts skip the provider capability checks; live and demo accounts need
			// order support and a matching action, time-in-force and order type.
			if (Mode != Mode.Simulation && this.Connection.order == null)
				throw new ArgumentException("Provider does not support order management");
			if (Mode != Mode.Simulation && Array.IndexOf(connection.Actions, action) < 0)
				throw new ArgumentException("Action type '" + action.ToString() + "' not supported by this provider");
			if (Mode != Mode.Simulation && Array.IndexOf(connection.TimeInForces, timeInForce) < 0)
				throw new ArgumentException("Time-in-force type '" + timeInForce.ToString() + "' not supported by this provider");
			if (Mode != Mode.Simulation && Array.IndexOf(connection.OrderTypes, orderType) < 0)
				throw new ArgumentException("Order type '" + orderType.ToString() + "' not supported by this provider");
			if (quantity <= 0)
				throw new ArgumentException("Order quantity has to be greater than 0");
			if (name == null)
				name = string.Empty;

			try
			{
				// For providers that need the exact action, the action is rewritten from the sign
				// of the tracked position, and only while connected or after the connection was
				// lost. Flat with BuyToCover becomes Buy and flat with Sell becomes SellShort;
				// long with SellShort becomes Sell and long with BuyToCover becomes Buy; short
				// with Buy becomes BuyToCover and short with Sell becomes SellShort.
				if (Connection != null)
					if (Connection.Status == ConnectionStatus.Connected || Connection.Status == ConnectionStatus.ConnectionLost)
						if (Array.IndexOf(Connection.Features, Feature.RequiresExactOrderAction) >= 0)
						{
							bool		toggleActionFlag			= false;
							string		debugText					= string.Empty;
							int			positionQuantity			= 0;
							OrderAction	actionOrg					= action;

							// A missing tracked position is added as flat with quantity 0, so
							// later lookups for this account and instrument find an entry.
							lock (Connection.trackedPositions)
							{
								Position	p	= Connection.trackedPositions.FindByAccountInstrument(this, instrument);
								if (p == null)
									Connection.trackedPositions.Add(p = new Position(this, instrument, MarketPosition.Flat, 0, instrument.MasterInstrument.Currency, 0));
								// Long 2 gives +2, Short 3 gives -3, and Flat gives 0 because its
								// quantity is 0, even though the factor is -1.
								positionQuantity = (p.MarketPosition == MarketPosition.Long ? 1 : -1) * p.Quantity;
								debugText = "Cbi.Account.CreateOrder.ToggleAction: positionQuantity=" + positionQuantity + " " + p.ToString();
							} // lock (connection.trackedPositions)

							if (positionQuantity == 0 && action == OrderAction.BuyToCover)
							{
								action = OrderAction.Buy;
								toggleActionFlag = true;
							} // if
							else if (positionQuantity == 0 && action == OrderAction.Sell)
							{
								action = OrderAction.SellShort;
								toggleActionFlag = true;
							} // if
							else if (positionQuantity > 0 && action == OrderAction.SellShort)
							{
								action = OrderAction.Sell;
								toggleActionFlag = true;
							} // if
							else if (positionQuantity > 0 && action == OrderAction.BuyToCover)
							{
								action = OrderAction.Buy;
								toggleActionFlag = true;
							} // if
							else if (positionQuantity < 0 && action == OrderAction.Buy)
							{
								action = OrderAction.BuyToCover;
								toggleActionFlag = true;
							} // if
							else if (positionQuantity < 0 && action == OrderAction.Sell)
							{
								action = OrderAction.SellShort;
								toggleActionFlag = true;
							} // if
							if (Globals.TraceSwitch.Order && toggleActionFlag)
								Trace.WriteLine(debugText + " old=" + actionOrg + " new=" + action);
						} // if

				// The order keeps its own default token unless a non-empty token is passed; an
				// external order gets "EXT-" in front of whichever token it ends up with.
				Order order				= new Order();
				if (token != null && token.Length > 0)
					order.Token			= token;
				if (external)
					order.Token			= "EXT-" + order.Token;

				// Tracking starts before the properties are set, with the order marked as a new
				// insert for the ORM engine.
				VeltaLia.Db.Globals.Engine.StartTracking(order, InitialState.Inserted);
				order.OrderType			= orderType;
				order.Account			= this;
				order.OrderAction		= action;
				order.AvgFillPrice		= avgFillPrice;
				order.OrderEntry		= orderEntry;
				order.Filled			= filled;
				order.Instrument		= instrument;
				order.LimitPrice		= limitPrice;
				order.Name				= name;
				order.Oco				= oco != null ? oco : string.Empty;
				// A null or empty initial id is replaced by a fresh GUID in "N" format.
				order.OrderId			= initialOrderId != null && initialOrderId.Length > 0 ? initialOrderId : Guid.NewGuid().ToString("N");
				order.OrderState		= initialOrderState;
				order.Quantity			= quantity;
				order.SubmitIfTouched	= submitIfTouched;
				order.StopPrice			= stopPrice;
				// The timestamp comes from the connection's clock, not DateTime.Now.
				order.Time				= this.Connection.Now;
				order.TimeInForce		= timeInForce;
				order.UserLink			= userLink;
				// The order is in Orders before any status event is processed, so handlers looking
				// it up through the account can find it.
				lock (Orders)
					Orders.Add(order);

				// The first history entry goes through the Connection carrying initialOrderState,
				// and is skipped from Update when it was Initialized. Middle entries are applied
				// with order.Update only, and the last entry goes through the Connection. For
				// [Initialized, Accepted, Working], that gives a Connection event, then
				// Update(Accepted), then a Connection event for Working.
				if (history != null && history.Count > 0)
				{
					order.History.Clear();
					// Stops one before the end; with a single entry the loop does not run, and
					// only the final Connection event is sent.
					for (int i = 0; i <= history.Count - 2; i++)
					{
						OrderStatusEventArgs statusEventArg = history[i];

						if (i == 0)
						{
							// The first entry is sent with no error and an empty native error,
							// whatever the stored entry held.
							Connection.ProcessEventArgs(new OrderStatusEventArgs(order, ErrorCode.NoError, String.Empty, statusEventArg.OrderId, statusEventArg.LimitPrice, statusEventArg.StopPrice, statusEventArg.Quantity, statusEventArg.AvgFillPrice, statusEventArg.Filled, initialOrderState, statusEventArg.Time));
							if (statusEventArg.OrderState == OrderState.Initialized)
								continue;
						} // if
						order.Update(new OrderStatusEventArgs(order, statusEventArg.Error, statusEventArg.NativeError, statusEventArg.OrderId, statusEventArg.LimitPrice, statusEventArg.StopPrice, statusEventArg.Quantity, statusEventArg.AvgFillPrice, statusEventArg.Filled, statusEventArg.OrderState, statusEventArg.Time));
					} // for

					OrderStatusEventArgs lastEventArg = history[history.Count - 1];
					Connection.ProcessEventArgs(new OrderStatusEventArgs(order, lastEventArg.Error, lastEventArg.NativeError, lastEventArg.OrderId, lastEventArg.LimitPrice, lastEventArg.StopPrice, lastEventArg.Quantity, lastEventArg.AvgFillPrice, lastEventArg.Filled, lastEventArg.OrderState, lastEventArg.Time));
				} // if
				else
					Connection.ProcessEventArgs(new OrderStatusEventArgs(order, ErrorCode.NoError, string.Empty, order.OrderId, order.LimitPrice, order.StopPrice, order.Quantity, order.AvgFillPrice, order.Filled, initialOrderState, Connection.Now));

				return order;
			} // try
			catch (Exception ex)
			{
				// Logs and returns null; the order may already be in Orders and tracked by the
				// engine at this point.
				LogEventArgs.ProcessEventArgs(new LogEventArgs(ex.Message + " (" + ex.Message + ")", LogLevel.Error));
				return null;
			} // catch
		} // CreateOrder

		internal ICollection Currencies
		{
			// Returns the live key collection, so it reflects currencies that GetAccountValue adds
			// later.
			get { return accountItems.Keys; }
		} // Currencies

		public ExecutionCollection Executions
		{
			get { return executions; }
		} // Executions

		public event ExecutionUpdateEventHandler Execution
		{
			add
			{
				executionUpdateEventHandler += value;
			} // add
			remove
			{
				executionUpdateEventHandler -= value;
			} // remove
		} // Execution

		/// <summary>
		/// Three steps in order. Top-level NinjaScript strategies are disabled first. Then orders
		/// whose instrument has no position in Positions are cancelled, and finally every position
		/// is closed. Orders on instruments that do have a position are not cancelled here.
		/// </summary>
		public void Flatten()
		{
			if (connection == null)
				throw new ArgumentNullException("Connection");
			// Trace.Assert only reports when Market orders are unsupported; execution continues.
			Trace.Assert(Array.IndexOf(connection.OrderTypes, OrderType.Market) >= 0, "Cbi.Account.Flatten");
			LogEventArgs.ProcessEventArgs(new LogEventArgs("Flatten account='" + name + "'", LogLevel.Information, LogCategory.Position));

			lock (Strategies)
				foreach (StrategyBase strategy in Strategies)
					if (strategy.TopLevel && strategy.IsNinjaScript)
						strategy.Disable();

			// cancel all orders for instruments that have no positions
			ArrayList orders = new ArrayList();
			// Orders and positions are copied into lists under their locks, so Cancel and Close
			// run after the locks are released and cannot break the enumeration.
			lock (Orders)
				foreach (Order order in Orders)
					if (Positions.FindByInstrument(order.Instrument) == null)
						orders.Add(order);
			foreach (Order order in orders)
			{
				if (Globals.TraceSwitch.Order)
					Trace.WriteLine("Cbi.Account.Flatten: cancel order: " + order);
				order.Cancel();
			} // foreach

			// flatten all positions
			ArrayList positions = new ArrayList();
			lock (Positions)
				foreach (Position position in Positions)
					positions.Add(position);
			foreach (Position position in positions)
				position.Close();
		} // Flatten

		/// <summary>
		/// Never returns null: a missing currency table or item is created with value 0. A read
		/// therefore also adds an entry that later replays and updates will report. No lock is
		/// taken.
		/// </summary>
		public AccountValue GetAccountValue(AccountItem itemType, Currency currency)
		{
			Hashtable	hashtable	= (Hashtable) accountItems[currency];
			if (hashtable == null)
			{
				hashtable = new Hashtable();
				accountItems.Add(currency, hashtable);
			} // if

			AccountValue accountValue = (AccountValue) hashtable[itemType];
			if (accountValue == null)
			{
				accountValue = new AccountValue(itemType, 0, currency);
				hashtable.Add(itemType, accountValue);
			} // if

			return accountValue;
		} // GetAccountValue

		public string Id
		{
			get { return id; }
		} // Id

		public DateTime LastUpdate
		{
			get { return lastUpdate; }
		} // LastUpdate

		public Mode Mode
		{
			get { return mode; }
			set { mode = value; }
		} // Mode

		public string Name
		{
			get { return name; }
			set { name = value; }
		} // Name

		public OrderCollection Orders
		{
			get { return orders; }
		} // Orders

		public event OrderStatusEventHandler OrderStatus
		{
			add
			{
				orderStatusEventHandler += value;
			} // add
			remove
			{
				orderStatusEventHandler -= value;
			} // remove
		} // OrderStatus

		public PositionCollection Positions
		{
			get { return positions; }
		} // Positions

		public event PositionUpdateEventHandler PositionUpdate
		{
			add
			{
				positionUpdateEventHandler += value;
			} // add
			remove
			{
				positionUpdateEventHandler -= value;
			} // remove
		} // PositionUpdate

		internal Provider Provider
		{
			get { return provider; }
			set { provider = value; }
		} // Provider

		public static event EventHandler Reset
		{
			add
			{
				reset += value;
			} // add
			remove
			{
				reset -= value;
			} // remove
		} // Reset

		/// <summary>
		/// Registers a fresh collection for this account under its name in the connection's
		/// account2PositionExecutions, replacing any previous one, then fills it. In-memory
		/// executions come first; database rows are then prepended for each instrument whose
		/// history does not reach back to an execution that opened the position from flat.
		/// </summary>
		internal void RestorePositionExecutions(ArrayList additionalInstruments)
		{
			if (Globals.TraceSwitch.Connect)
				Trace.WriteLine("(" + (Connection == null ? "null" : Connection.Name) + ") Cbi.Account.RestorePositionExecutions1: account='" + Name + "'");

			// at this point we have a collection of all executions for this account
			ExecutionCollection		positionExecutions	= new ExecutionCollection();
			lock (Connection.account2PositionExecutions)
			{
				if (Connection.account2PositionExecutions.Contains(name))
					Connection.account2PositionExecutions.Remove(name);
				Connection.account2PositionExecutions.Add(name, positionExecutions);
			} // lock (Connection.account2PositionExecutions)

			// build a collection of executions that cause positions
			Hashtable	instrument2Execution	= new Hashtable();
			// Only the first execution met per instrument is kept in instrument2Execution; its
			// counterId later limits the database query to earlier rows.
			lock (executions)
				foreach (Execution execution in executions)
				{
					positionExecutions.Add(execution);
					if (!instrument2Execution.Contains(execution.Instrument.FullName))
						instrument2Execution.Add(execution.Instrument.FullName, execution);
				} // foreach

			// Trace.Assert only reports; it does not stop the method.
			Trace.Assert(connection != null);
			{
				// build a list of missing instruments by comparing to active positions
				Hashtable	missingInstruments		= new Hashtable();
				// An instrument is missing when its first execution is not an opening fill,
				// meaning a long with Position equal to Quantity or a short with -Position equal
				// to Quantity. For example, a Long execution of quantity 2 with Position 5 means
				// earlier fills are needed.
				foreach (Execution execution in instrument2Execution.Values)
					if (execution.MarketPosition != MarketPosition.Long || execution.Position != execution.Quantity)
						if (execution.MarketPosition != MarketPosition.Short || -execution.Position != execution.Quantity)
							missingInstruments.Add(execution.Instrument.FullName, execution.Instrument);
				// Open positions without any in-memory execution and any extra caller-supplied
				// instruments are also queried; duplicates are skipped by the FullName checks.
				foreach (Position position in this.Positions)
					if (!instrument2Execution.Contains(position.Instrument.FullName))
						missingInstruments.Add(position.Instrument.FullName, position.Instrument);
				if (additionalInstruments != null)
					foreach (Instrument instrument in additionalInstruments)
						if (!missingInstruments.Contains(instrument.FullName) && !instrument2Execution.Contains(instrument.FullName))
							missingInstruments.Add(instrument.FullName, instrument);

				// for each passed instrument, retrieve executions from the database
				foreach (Instrument instrument in missingInstruments.Values)
				{
					// Matches on account id, master instrument name and type, option right, strike
					// and expiry, from midnight thirty days before connection.Now. Rows are
					// ordered by execution time and then counterid, and when an in-memory
					// execution exists only rows below its counterid are included.
					SelectProcedure		selectProcedure				= new SelectProcedure(typeof(Execution), "select nt_execution.executionid, nt_execution.account, nt_execution.barindex, nt_execution.commission, nt_execution.counterid, nt_execution.entry, nt_execution.exchange, nt_execution.executiontime, nt_execution.instrument, nt_execution.ext, nt_execution.marketposition, nt_execution.maxprice, nt_execution.minprice, nt_execution.multiplier, nt_execution.name, nt_execution.orderid, nt_execution.ordertime, nt_execution.pos, nt_execution.provider, nt_execution.quantity, nt_execution.price, nt_execution.rate, nt_execution.token from nt_execution, nt_instrument, nt_masterinstrument where nt_execution.instrument = nt_instrument.id and nt_execution.account = @account and nt_instrument.masterinstrument = nt_masterinstrument.id and nt_masterinstrument.name = @mastername and nt_masterinstrument.type = " + (int) instrument.MasterInstrument.InstrumentType + " and nt_instrument.optionright = " + (int) instrument.Right + " and nt_instrument.strikeprice = @strikeprice and nt_instrument.expiry = @expiry and executiontime >= @mintime" + (instrument2Execution.Contains(instrument.FullName) ? " and counterid < @counterid" : string.Empty) + " order by executiontime, counterid");
					selectProcedure.AddParameter("@account", Id);
					selectProcedure.AddParameter("@mastername", instrument.MasterInstrument.Name);
					selectProcedure.AddParameter("@expiry", instrument.Expiry);
					selectProcedure.AddParameter("@strikeprice", instrument.StrikePrice);
					selectProcedure.AddParameter("@mintime", connection.Now.AddDays(-30).Date);
					if (instrument2Execution.Contains(instrument.FullName))
						selectProcedure.AddParameter("@counterid", (instrument2Execution[instrument.FullName] as Execution).counterId);

					ExecutionCollection		selection					= new ExecutionCollection();
					ArrayList				executionReverse			= new ArrayList();
					// Rows named "Virtual Entry Execution" are left out of the selection.
					lock (VeltaLia.Db.Globals.Engine)
						foreach (Execution execution in VeltaLia.Db.Globals.Engine.GetObjectSet(selectProcedure))
							if (execution.Name != "Virtual Entry Execution")
								selection.Add(execution);

					// The current contents are saved and then cleared, so database rows for this
					// instrument can be placed ahead of them while earlier instruments' results
					// are kept.
					ExecutionCollection		selectionReverse			= (ExecutionCollection) positionExecutions.Clone();
					positionExecutions.Clear();
					// Walks backward until it reaches an opening fill and then adds the collected
					// rows in time order. For rows E1 (opening), E2 and E3, it collects E3, E2,
					// E1, reverses them to E1, E2, E3 and adds them. If no opening row is found,
					// none of the database rows are added.
					for (int i = selection.Count - 1; i >= 0; i--)
					{
						executionReverse.Add(selection[i]);
						if (selection[i].MarketPosition == MarketPosition.Long && selection[i].Position == selection[i].Quantity)
						{
							executionReverse.Reverse();
							foreach (Execution exec in executionReverse)
								positionExecutions.Add(exec);
							break;
						} // if
						if (selection[i].MarketPosition == MarketPosition.Short && -selection[i].Position == selection[i].Quantity)
						{
							executionReverse.Reverse();
							foreach (Execution exec in executionReverse)
								positionExecutions.Add(exec);
							break;
						} // if
					} // for
					foreach (Execution exec in selectionReverse)
						positionExecutions.Add(exec);
				} // foreach

				foreach (Execution execution in positionExecutions)
				{
					if (Globals.TraceSwitch.Connect)
						Trace.WriteLine("(" + (Connection == null ? "null" : Connection.Name) + ") Cbi.Account.RestorePositionExecutions2: account='" + Name + "' instrument='" + execution.Instrument.FullName + "' executionId='" + execution.ExecutionId + "' pos=" + execution.Position);
					// For simulation accounts the rebuilt list is also appended to
					// simulationExecutions, which is not cleared here.
					if (Mode == Mode.Simulation)
						simulationExecutions.Add(execution);
				} // foreach
				if (Globals.TraceSwitch.Connect)
					Trace.WriteLine("(" + (Connection == null ? "null" : Connection.Name) + ") Cbi.Account.RestorePositionExecutions9: account='" + Name + "'");
			}
		} // RestorePositionExecutions

		/// <summary>
		/// Rebuilds the simulation subtree from scratch. RemoveAll drops every child and attribute
		/// of the product root, not only the simulation element. It stores BuyingPower, CashValue,
		/// ExcessEquity and InitialMargin under Currency.Unknown, plus one entry per open position,
		/// and then queues a database job unless this is the replay account.
		/// </summary>
		internal void SimulationAccountUpdate()
		{
			// UserData can be replaced through its setter, so the root is recreated when absent.
			if (UserData[Globals.ProductName] == null)
				UserData.AppendChild(UserData.CreateElement(Globals.ProductName));

			UserData[Globals.ProductName].RemoveAll();
			UserData[Globals.ProductName].AppendChild(UserData.CreateElement(simulationName));
			UserData[Globals.ProductName][simulationName].AppendChild(UserData.CreateElement("AccountItems"));

			XmlElement		xmlAccountItem					= UserData.CreateElement("AccountItem");
			xmlAccountItem.AppendChild(UserData.CreateElement("AccountItemType"));
			xmlAccountItem.AppendChild(UserData.CreateElement("Currency"));
			xmlAccountItem.AppendChild(UserData.CreateElement("Value"));
			// Enum values are written as integers and numbers use the invariant culture, matching
			// the parsing in SimulationRestore on any locale.
			xmlAccountItem["AccountItemType"].InnerText = ((int) AccountItem.BuyingPower).ToString(CultureInfo.InvariantCulture);
			xmlAccountItem["Currency"].InnerText		= ((int) Currency.Unknown).ToString(CultureInfo.InvariantCulture);
			xmlAccountItem["Value"].InnerText			= GetAccountValue(AccountItem.BuyingPower, Currency.Unknown).Value.ToString(CultureInfo.InvariantCulture);
			UserData[Globals.ProductName][simulationName]["AccountItems"].AppendChild(xmlAccountItem);
			
			xmlAccountItem								= UserData.CreateElement("AccountItem");
			xmlAccountItem.AppendChild(UserData.CreateElement("AccountItemType"));
			xmlAccountItem.AppendChild(UserData.CreateElement("Currency"));
			xmlAccountItem.AppendChild(UserData.CreateElement("Value"));
			xmlAccountItem["AccountItemType"].InnerText = ((int) AccountItem.CashValue).ToString(CultureInfo.InvariantCulture);
			xmlAccountItem["Currency"].InnerText		= ((int) Currency.Unknown).ToString(CultureInfo.InvariantCulture);
			xmlAccountItem["Value"].InnerText			= GetAccountValue(AccountItem.CashValue, Currency.Unknown).Value.ToString(CultureInfo.InvariantCulture);
			UserData[Globals.ProductName][simulationName]["AccountItems"].AppendChild(xmlAccountItem);

			xmlAccountItem								= UserData.CreateElement("AccountItem");
			xmlAccountItem.AppendChild(UserData.CreateElement("AccountItemType"));
			xmlAccountItem.AppendChild(UserData.CreateElement("Currency"));
			xmlAccountItem.AppendChild(UserData.CreateElement("Value"));
			xmlAccountItem["AccountItemType"].InnerText = ((int) AccountItem.ExcessEquity).ToString(CultureInfo.InvariantCulture);
			xmlAccountItem["Currency"].InnerText		= ((int) Currency.Unknown).ToString(CultureInfo.InvariantCulture);
			xmlAccountItem["Value"].InnerText			= GetAccountValue(AccountItem.ExcessEquity, Currency.Unknown).Value.ToString(CultureInfo.InvariantCulture);
			UserData[Globals.ProductName][simulationName]["AccountItems"].AppendChild(xmlAccountItem);

			xmlAccountItem								= UserData.CreateElement("AccountItem");
			xmlAccountItem.AppendChild(UserData.CreateElement("AccountItemType"));
			xmlAccountItem.AppendChild(UserData.CreateElement("Currency"));
			xmlAccountItem.AppendChild(UserData.CreateElement("Value"));
			xmlAccountItem["AccountItemType"].InnerText = ((int) AccountItem.InitialMargin).ToString(CultureInfo.InvariantCulture);
			xmlAccountItem["Currency"].InnerText		= ((int) Currency.Unknown).ToString(CultureInfo.InvariantCulture);
			xmlAccountItem["Value"].InnerText			= GetAccountValue(AccountItem.InitialMargin, Currency.Unknown).Value.ToString(CultureInfo.InvariantCulture);
			UserData[Globals.ProductName][simulationName]["AccountItems"].AppendChild(xmlAccountItem);

			// Instruments are stored by ToString and read back through Instrument.GetObject.
			UserData[Globals.ProductName][simulationName].AppendChild(UserData.CreateElement("PositionInstruments"));
			foreach (Position position in Positions)
			{
				xmlAccountItem				= UserData.CreateElement("PositionInstrument");
				xmlAccountItem.InnerText	= position.Instrument.ToString();
				UserData[Globals.ProductName][simulationName]["PositionInstruments"].AppendChild(xmlAccountItem);
			} // foreach

			if (Name != Connection.ReplayAccountName)
				VeltaLia.Db.Globals.NewJob(new AccountUpdateJob(this));
		} // SimulationAccountUpdate

		/// <summary>
		/// Sets the account values SimulationAccountUpdate stored and returns the instruments of
		/// the positions it stored; an account that has none stored gets the values
		/// SimulationReset sets from the initial cash, which are stored.
		/// </summary>
		internal ArrayList SimulationRestore()
		{
			// Stays empty when there is no stored simulation subtree.
			ArrayList		positionInstruments				= new ArrayList();
			// A missing root, simulation element or AccountItems element all lead to the default
			// values below.
			XmlElement		xmlAccountItems					= UserData[Globals.ProductName] == null || UserData[Globals.ProductName][simulationName] == null ? null : UserData[Globals.ProductName][simulationName]["AccountItems"];
			if (xmlAccountItems == null)
			{
				// With InitialCash 100000 this gives BuyingPower 200000, CashValue 100000,
				// ExcessEquity 200000 and InitialMargin 0; SimulationAccountUpdate then stores
				// them and queues the job.
				GetAccountValue(AccountItem.BuyingPower, Currency.Unknown).Value = 2 * SimOptions.Options.InitialCash;
				GetAccountValue(AccountItem.CashValue, Currency.Unknown).Value = SimOptions.Options.InitialCash;
				GetAccountValue(AccountItem.ExcessEquity, Currency.Unknown).Value = 2 * SimOptions.Options.InitialCash;
				GetAccountValue(AccountItem.InitialMargin, Currency.Unknown).Value = 0;
				SimulationAccountUpdate();
				return positionInstruments;
			} // if

			// Each stored item is written back into accountItems; the enum casts accept any
			// integer, and text that does not parse throws a FormatException to the caller.
			foreach (XmlElement xmlAccountItem in xmlAccountItems)
				GetAccountValue((AccountItem) int.Parse(xmlAccountItem["AccountItemType"].InnerText, CultureInfo.InvariantCulture), (Currency) int.Parse(xmlAccountItem["Currency"].InnerText, CultureInfo.InvariantCulture)).Value = double.Parse(xmlAccountItem["Value"].InnerText, CultureInfo.InvariantCulture);
			foreach (XmlElement xmlPositionInstrument in UserData[Globals.ProductName][simulationName]["PositionInstruments"])
				positionInstruments.Add(Instrument.GetObject(xmlPositionInstrument.InnerText));
			return positionInstruments;
		} // SimulationRestore

		/// <summary>
		/// Does nothing for accounts that are not simulation accounts. With clearAll it first tears
		/// down orders, strategies, executions, positions, stored strategy data and this account's
		/// log lines. In every case it then resets the account values from InitialCash, stores them
		/// and raises reset.
		/// </summary>
		public void SimulationReset(bool clearAll)
		{
			if (Mode != Mode.Simulation)
				return;

			if (beforeReset != null)
				beforeReset(this, new EventArgs());

			if (clearAll)
			{
				lock (Strategies)
					foreach (StrategyBase strategy in Strategies)
					{
						strategy.afterSimAccountReset = true;
						strategy.Running = false;
						strategy.DetachExecutionHandler();
					} // foreach

				lock (Orders)
					foreach (Order order in Orders)
						if (order.Account.Connection != null)
							order.Cancel();

				// Pumps the message loop up to ten times while any order is PendingCancel, with no
				// sleep between passes, and carries on after ten passes whether or not cancels
				// finished.
				for (int i = 0; i < 10; i++)
				{
					bool foundPendingCancel = false;
					lock (Orders)
						foreach (Order order in Orders)
							if (order.Account.Connection != null && order.OrderState == OrderState.PendingCancel)
							{
								foundPendingCancel = true;
								break;
							} // if
					if (!foundPendingCancel)
						break;
					Application.DoEvents();
				} // for

				if (Connection != null)
					lock (Connection.executions2Update)
					{
						// Matches are collected first and removed afterwards, because removing
						// from a collection during foreach invalidates the enumerator.
						ArrayList removeExecutions = new ArrayList();
						foreach (Execution execution in Connection.executions2Update)
							if (execution.Account.Id == Id)
								removeExecutions.Add(execution);
						foreach (Execution execution in removeExecutions)
							Connection.executions2Update.Remove(execution);
					} // lock (executions2Update)

				// delete executions/positions
				lock (Orders)
					foreach (Order order in Orders)
					{
						// Each order's simulator is disposed, and afterSimAccountReset is set on
						// every order before the collections are cleared.
						if (order.simulator != null)
						{
							order.simulator.Dispose();
							order.simulator = null;
						} // if
						order.afterSimAccountReset = true;
					} // foreach

				// send out remove position events
				if (Connection != null)
					lock (Positions)
					{
						// Remove events are raised from a clone, so changes to Positions while
						// they are processed do not affect the loop; without a connection the
						// positions are cleared directly.
						PositionCollection clonedPositions = (PositionCollection) Positions.Clone();
						foreach (Position clonedPosition in clonedPositions)
							Connection.ProcessEventArgs(new PositionUpdateEventArgs(Connection, ErrorCode.NoError, string.Empty, Operation.Remove, clonedPosition.Account, clonedPosition.Instrument, clonedPosition.MarketPosition, 0, clonedPosition.Currency, 0));
					} // lock (Positions)
				else
					Positions.Clear();

				Orders.Clear();
				Executions.Clear();
				Strategies.Clear();
				simulationExecutions.Clear();
				if (connection != null)
					lock (Connection.account2PositionExecutions)
					{
						if (Connection.account2PositionExecutions.Contains(name))
							Connection.account2PositionExecutions.Remove(name);
						// An empty collection is registered, so UpdateProfitLoss finds an entry
						// and computes zero profit.
						Connection.account2PositionExecutions.Add(name, new ExecutionCollection());
					} // lock (Connection.account2PositionExecutions)
				// Holding syncNewJobs while waiting until PendingJobs reaches zero, sleeping 10 ms
				// and pumping messages each pass, lets the strategy rows be deleted only after
				// queued jobs have finished.
				lock (VeltaLia.Db.Globals.syncNewJobs)
				{
					while (VeltaLia.Db.Globals.PendingJobs > 0)
					{
						Thread.Sleep(10);
						Application.DoEvents();
					} // while
					lock (VeltaLia.Db.Globals.Engine)
						StrategyData.DeleteStrategiesByAccount(Id);
				} // lock (Globals.syncNewJobs)

				// reset execution log file
				if (File.Exists(Core.UserDataDir + @"\log\Executions.txt"))
					lock (Connection.syncExecutionsLog)
					{
						try
						{
							string			line			= string.Empty;
							StringBuilder	sb				= new StringBuilder();
							using (StreamReader streamReader = new StreamReader(Core.UserDataDir + @"\log\Executions.txt"))
							{
								while ((line = streamReader.ReadLine()) != null)
								{
									string[] args = line.Split('\t');
									if (args.Length < 3 || args[2] != Id)
										sb.Append(line + "\r\n");
								} // while
							} // using
							File.WriteAllText(Core.UserDataDir + @"\log\Executions.txt", sb.ToString());
						} // try
						catch (Exception ex)
						{
							LogEventArgs.ProcessEventArgs(new LogEventArgs("Failed to clear log file: " + ex.Message, LogLevel.Alert));
						} // catch
					} // if
			} // if

			// With a connection, the five reset values, including RealizedProfitLoss 0, go through
			// ProcessEventArgs; without one they are set directly and lastUpdate is stamped.
			if (Connection != null)
			{
				Connection.ProcessEventArgs(new AccountUpdateEventArgs(connection, ErrorCode.NoError, "", this, AccountItem.BuyingPower, Currency.Unknown, 2 * SimOptions.Options.InitialCash, connection.Now));
				Connection.ProcessEventArgs(new AccountUpdateEventArgs(connection, ErrorCode.NoError, "", this, AccountItem.CashValue, Currency.Unknown, SimOptions.Options.InitialCash, connection.Now));
				Connection.ProcessEventArgs(new AccountUpdateEventArgs(connection, ErrorCode.NoError, "", this, AccountItem.ExcessEquity, Currency.Unknown, 2 * SimOptions.Options.InitialCash, connection.Now));
				Connection.ProcessEventArgs(new AccountUpdateEventArgs(connection, ErrorCode.NoError, "", this, AccountItem.InitialMargin, Currency.Unknown, 0, connection.Now));
				Connection.ProcessEventArgs(new AccountUpdateEventArgs(connection, ErrorCode.NoError, "", this, AccountItem.RealizedProfitLoss, Currency.Unknown, 0, connection.Now));
			} // if
			else
			{
				GetAccountValue(AccountItem.BuyingPower, Currency.Unknown).Value = 2 * SimOptions.Options.InitialCash;
				GetAccountValue(AccountItem.CashValue, Currency.Unknown).Value = SimOptions.Options.InitialCash;
				GetAccountValue(AccountItem.ExcessEquity, Currency.Unknown).Value = 2 * SimOptions.Options.InitialCash;
				GetAccountValue(AccountItem.InitialMargin, Currency.Unknown).Value = 0;
				GetAccountValue(AccountItem.RealizedProfitLoss, Currency.Unknown).Value = 0;
				lastUpdate = DateTime.Now;
			} // else

			// Runs after the values are reset, so the stored subtree holds the new starting
			// values.
			SimulationAccountUpdate();
			LogEventArgs.ProcessEventArgs(new LogEventArgs("Simulation account '" + Name + "' reset", LogLevel.Information, LogCategory.Default));

			if (reset != null)
				reset(this, new EventArgs());
		} // SimulationReset

		/// <summary>
		/// Reloads every stored execution of this simulation account, sorts them by counter id and
		/// rewrites only the stored position instruments from the positions those executions
		/// produce. The stored account values are left unchanged, and the update job is queued with
		/// the extra true flag.
		/// </summary>
		public void SimulationSynchronize()
		{
			if (Mode != Mode.Simulation)
				return;

			VeltaLia.Gui.Globals.Progress.Initialize(0, false, null);
			VeltaLia.Gui.Globals.Progress.Message = "Syncronizing sim account...";
			ExecutionCollection		executions			= new ExecutionCollection();
			// Single quotes in Id are doubled, so the value stays one SQL string literal.
			foreach (Execution execution in VeltaLia.Db.Globals.Engine.GetObjectSet(typeof(Execution), "account = '" + Id.Replace("'", "''") + "'"))
				executions.Add(execution);
			executions.Sort(new Execution.CompareCounterId());

			// Expects the product root element to exist, which the constructor creates.
			if (UserData[Globals.ProductName][simulationName] == null)
				UserData[Globals.ProductName].AppendChild(UserData.CreateElement(simulationName));
			if (UserData[Globals.ProductName][simulationName]["PositionInstruments"] == null)
				UserData[Globals.ProductName][simulationName].AppendChild(UserData.CreateElement("PositionInstruments"));
			else
				UserData[Globals.ProductName][simulationName]["PositionInstruments"].RemoveAll();

			XmlElement			xmlAccountItem					= null;
			foreach (Position position in executions.Positions)
			{
				xmlAccountItem				= UserData.CreateElement("PositionInstrument");
				xmlAccountItem.InnerText	= position.Instrument.ToString();
				UserData[Globals.ProductName][simulationName]["PositionInstruments"].AppendChild(xmlAccountItem);
			} // foreach
			VeltaLia.Db.Globals.NewJob(new AccountUpdateJob(this), true);
			VeltaLia.Gui.Globals.Progress.Terminate();
		} // SimulationSynchronize

		public StrategyCollection Strategies
		{
			get { return strategies; }
		} // Strategies

		/// <summary>
		/// Does nothing without a connection. When the provider reports realized profit natively
		/// and the account is not a simulation account, every stored value is re-sent as it stands.
		/// Otherwise cumulative realized profit is computed from this account's position executions
		/// and sent as RealizedProfitLoss under Currency.Unknown.
		/// </summary>
		internal void UpdateProfitLoss()
		{
			if (connection == null)
				return;

			if (Array.IndexOf(connection.Features, Feature.NativeRealizedProfitLoss) >= 0)
				if (this.Mode != Mode.Simulation)
				{
					foreach (Currency currency in accountItems.Keys)
						foreach (AccountItem accountItem in ((Hashtable) accountItems[currency]).Keys)
						{
							AccountValue val = (AccountValue) ((Hashtable) accountItems[currency])[accountItem];
							connection.ProcessEventArgs(new AccountUpdateEventArgs(connection, ErrorCode.NoError, string.Empty, this, accountItem, val.Currency, val.Value, connection.Now));
						} // foreach
					return;
				} // if

			double		totalProfitLoss			= 0;
			lock (Connection.account2PositionExecutions)
			{
				ExecutionCollection		positionExecutions	= (ExecutionCollection) Connection.account2PositionExecutions[Name];
				if (positionExecutions == null)
					positionExecutions = connection.Accounts.FindByName(Name).Executions; // OnExecution might get called before account2PositionExecutions exists

				// Commission is included or left out according to
				// Commission.ApplyCommissionToProfitLoss; the result is the currency CumProfit
				// over all trades.
				lock (positionExecutions)
					totalProfitLoss = SystemPerformance.Calculate(positionExecutions, Commission.ApplyCommissionToProfitLoss).AllTrades.TradesPerformance.Currency.CumProfit;
			} // lock (Connection.account2PositionExecutions)
			connection.ProcessEventArgs(new AccountUpdateEventArgs(connection, ErrorCode.NoError, string.Empty, this, AccountItem.RealizedProfitLoss, Currency.Unknown, totalProfitLoss, connection.Now));
		} // UpdateProfitLoss

		public XmlDocument UserData
		{
			get { return userData; }
			set { userData = value; }
		} // UserData

		public object UserLink
		{
			get { return userLink; }
			set { userLink = value; }
		} // UserLink

		// IObjectHelper Members

		public object this[string memberName]
		{
			// Used by the ORM to read persisted members; Provider and Mode are returned as ints,
			// and an unknown name throws.
			get
			{
				switch (memberName)
				{
					case "Id":				return id;
					case "Name":			return name;
					case "userDataImpl":	return userDataImpl;
					case "Provider":		return (int) provider;
					case "Mode":			return (int) mode;
					default:				throw new Exception("Cbi.Account: Invalid Member '" + memberName + "'");
				} // switch
			} // get
			// Values are unboxed straight into the fields, so each must arrive as the exact type,
			// or as a boxed int for the enums.
			set
			{
				switch (memberName)
				{
					case "Id":				id				= (string) value; break;
					case "Name":			name			= (string) value; break;
					case "userDataImpl":	userDataImpl	= (byte[]) value; break;
					case "Provider":		provider		= (Provider) value; break;
					case "Mode":			mode			= (Mode) value; break;
					default:				throw new Exception("Cbi.Account: Invalid Member '" + memberName + "'");
				} // switch
			} // set
		} // this

		// IObjectNotification Members

		public void OnCreated(Transaction transaction)
		{
		} // OnCreated

		/// <summary>
		/// Runs before an insert, so the stored bytes are the UTF-16 encoding of the current XML.
		/// </summary>
		public void OnCreating(Transaction transaction)
		{
			userDataImpl = new UnicodeEncoding().GetBytes(UserData.OuterXml);
		} // OnCreating

		public void OnDeleted(Transaction transaction)
		{
		} // OnDeleted

		public void OnDeleting(Transaction transaction)
		{
		} // OnDeleting

		/// <summary>
		/// Runs after the ORM fills the fields, rebuilding UserData from the stored bytes.
		/// XmlResolver is null, so no external resources are resolved while loading. On failure, or
		/// with no bytes, the error is logged and UserData keeps the root element made by the
		/// constructor.
		/// </summary>
		public void OnMaterialized(System.Data.IDataRecord dataRecord)
		{
			if (userDataImpl.Length > 0)
			{
				try
				{
					XmlTextReader xmlReader = new XmlTextReader(new StringReader(new UnicodeEncoding().GetString(userDataImpl)));
					xmlReader.XmlResolver = null;
					UserData.Load(xmlReader);
				} // try
				catch (Exception ex)
				{
					LogEventArgs.ProcessEventArgs(new LogEventArgs("Account " + Id + ": unable to deserialize user data: " + ex.Message, LogLevel.Error));
				} // catch
			} // if
			else
				LogEventArgs.ProcessEventArgs(new LogEventArgs("Account " + Id + ": no user data", LogLevel.Error));
		} // OnMaterialized

		public void OnPersistError(Transaction transaction, Exception exception)
		{
		} // OnPersistError

		public void OnUpdated(Transaction transaction)
		{
		} // OnUpdated

		/// <summary>
		/// Same serialization as OnCreating, so every update writes the current XML.
		/// </summary>
		public void OnUpdating(Transaction transaction)
		{
			userDataImpl = new UnicodeEncoding().GetBytes(UserData.OuterXml);
		} // OnUpdating
	} // Account
} // VeltaLia.Cbi
