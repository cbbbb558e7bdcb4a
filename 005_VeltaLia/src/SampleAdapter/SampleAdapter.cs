using System;
using System.Diagnostics;
using System.Threading;
using VeltaLia.Adapter;
using VeltaLia.Cbi;
using VeltaLia.Data;

namespace VeltaLia.SampleAdapter
{
	/// <summary>
	/// This is a ready-to-go sample adapter. The purpose of this adapter is to show you the main concepts of how to fetch and display data into VeltaLia.
	/// </summary>
	/// <remarks>
	/// Following capabilities have been implemented:
	/// - order execution
	/// - historical data downloads
	/// </remarks>
	public class SampleAdapter : IAdapter, IMarketData, IMarketDepth, IBars, IFundamentalData, Adapter.IOrder, IOrderChange
	{
		private LegacyApi		api;
		private Connection		connection;
		private Bars			requestedBars;
		
		// ------------------------------------------------------------------
		// IAdapter interface implementations
		// ------------------------------------------------------------------
		#region IAdapter Members

		/// <summary>
		/// Cancels an order
		/// </summary>
		///
		public void Cancel(Order order)
		{
			if (Globals.TraceSwitch.Order)
				Trace.WriteLine("(" +connection.Name +") SampleAdapter.Adapter.Cancel: " +order.ToString());

			// A successful cancel is reported only as PendingCancel; the final Cancelled state is
			// expected later through OnOrderStateChanged. A failed cancel keeps the order's
			// current state.
			if (api.Cancel(order))
				connection.ProcessEventArgs(new OrderStatusEventArgs(order, ErrorCode.NoError, string.Empty, order.OrderId, order.LimitPrice, order.StopPrice, order.Quantity, order.AvgFillPrice, order.Filled, OrderState.PendingCancel, connection.Now));
			else
				connection.ProcessEventArgs(new OrderStatusEventArgs(order, ErrorCode.UnableToCancelOrder, "Unable to cancel order '" +order.OrderId +"'", order.OrderId, order.LimitPrice, order.StopPrice, order.Quantity, order.AvgFillPrice, order.Filled, order.OrderState, connection.Now));
		}

		/// <summary>
		/// Changes an order
		/// </summary>
		///
		public void Change(Order order)
		{
			if (Globals.TraceSwitch.Order)
				Trace.WriteLine("(" +connection.Name +") SampleAdapter.Adapter.Change: " +order.ToString());

			if (api.Change(order))
				connection.ProcessEventArgs(new OrderStatusEventArgs(order, ErrorCode.NoError, string.Empty, order.OrderId, order.LimitPrice, order.StopPrice, order.Quantity, order.AvgFillPrice, order.Filled, OrderState.PendingChange, connection.Now));
			else
			{
				double limitPrice = order.LimitPrice;
				double stopPrice = order.StopPrice;
				int quantity = order.Quantity;

				// With no history yet there is nothing to roll back to, so the order's own current
				// values are reported instead.
				if (order.History.Count > 0)
				{
					// A failed change must not leave the requested values on screen, so the report
					// rolls limit, stop and quantity back to the last status the order actually
					// had; order.LimitPrice and the others may already hold the rejected new
					// values.
					limitPrice = ((OrderStatusEventArgs)order.History[order.History.Count - 1]).LimitPrice;
					stopPrice = ((OrderStatusEventArgs)order.History[order.History.Count - 1]).StopPrice;
					quantity = ((OrderStatusEventArgs)order.History[order.History.Count - 1]).Quantity;
				}

				// The state stays order.OrderState, so a refused change leaves the order in
				// whatever state it was already in, with only the error code marking the failure.
				connection.ProcessEventArgs(new OrderStatusEventArgs(order, ErrorCode.UnableToChangeOrder, "Unable to change order '" +order.OrderId +"'", order.OrderId, limitPrice, stopPrice, quantity, order.AvgFillPrice, order.Filled, order.OrderState, connection.Now));
			}
		}
		
		/// <summary>
		/// Connects to the broker
		/// </summary>
		///
		public void Connect()
		{
			SampleAdapterOptions options = (SampleAdapterOptions)this.connection.Options;
			
			if (Globals.TraceSwitch.Connect)
				Trace.WriteLine("(" +connection.Name +") SampleAdapter.Adapter.Connect: user='" +options.User +"' mode=" +options.Mode);

			api = new LegacyApi();
			
			// this is for the sample adapter application to initialize.
			if (api.Init() == false)
			{
				// Init failure is reported as Panic and login failure as LoginFailed, so the
				// platform can tell a broken API apart from bad credentials.
				connection.ProcessEventArgs(new ConnectionStatusEventArgs(connection, ErrorCode.Panic, "Unable to initialize sample API.", ConnectionStatus.Disconnected, ConnectionStatus.Disconnected));
				return;
			}
			
			// this is for VeltaLia just connecting to the sample application.
			if (api.Connect(options.User, options.Password) == false)
			{
				connection.ProcessEventArgs(new ConnectionStatusEventArgs(connection, ErrorCode.LoginFailed, "Unable to login. User/password are not correct.", ConnectionStatus.Disconnected, ConnectionStatus.Disconnected));
				return;
			}
			
			// These capability lists must be set before the account loop below, because that loop
			// walks connection.AccountItems and the block is gated on connection.Features.
			connection.AccountItems = new AccountItem[4] {AccountItem.TotalCashBalance, AccountItem.CashValue, AccountItem.ExcessEquity, AccountItem.InitialMargin};
			connection.Actions = new OrderAction[4] {OrderAction.Buy, OrderAction.BuyToCover, OrderAction.Sell, OrderAction.SellShort};
			connection.Currencies = new Currency[2] {Currency.Unknown, Currency.UsDollar};
			connection.Exchanges = new Exchange[1] {Exchange.Default};
			connection.Features = new Feature[7] {Feature.FundamentalData, Feature.MarketData, Feature.MarketDepth, Feature.News, Feature.InstrumentLookup, Feature.Order, Feature.OrderChange};
			connection.FundamentalDataTypes = new FundamentalDataType[2] {FundamentalDataType.AverageDailyVolume, FundamentalDataType.Beta};
			connection.InstrumentTypes = new InstrumentType[3] {InstrumentType.Future, InstrumentType.Index, InstrumentType.Stock};
			connection.MarketDataTypes = new MarketDataType[8] {MarketDataType.Ask, MarketDataType.Bid, MarketDataType.DailyHigh, MarketDataType.DailyLow, MarketDataType.DailyVolume, MarketDataType.Last, MarketDataType.LastClose, MarketDataType.Opening};
			connection.MarketPositions = new MarketPosition[3] {MarketPosition.Flat, MarketPosition.Long, MarketPosition.Short};
			connection.NewsProviders = new NewsProvider[1] {NewsProvider.Reuters};
			connection.OrderStates = new OrderState[10] {OrderState.Cancelled, OrderState.Filled, OrderState.Initialized, OrderState.PartFilled, OrderState.PendingChange, OrderState.PendingCancel, OrderState.PendingSubmit, OrderState.Accepted, OrderState.Rejected, OrderState.Working};
			connection.OrderTypes = new OrderType[4] {OrderType.Limit, OrderType.Market, OrderType.Stop, OrderType.StopLimit};
			connection.TimeInForces = new TimeInForce[3] {TimeInForce.Day, TimeInForce.Gtc, TimeInForce.Gtd};
			
			// Accounts are loaded first because the open orders, fills and positions that follow
			// refer to accounts by object, and each account is looked up by name only after its
			// AccountEventArgs has been processed.
			if (Array.IndexOf(connection.Features, Feature.Order) >= 0)
			{
				string accountName = string.Empty;
				while ((accountName = api.GetNextAccountName()) != null)
				{
					// Processing this event registers the account with the connection, so the
					// FindByName call just after it is expected to succeed; the assert only traces
					// if it does not.
					connection.ProcessEventArgs(new AccountEventArgs(connection, ErrorCode.NoError, string.Empty, accountName, connection.Options.Mode));

					Account account = connection.Accounts.FindByName(accountName);
					Trace.Assert(account != null, "SampleAdapter.Connect");

					foreach (AccountItem accountItem in connection.AccountItems)
					{
						// Every item in connection.AccountItems is requested for each account, so
						// adding an item to the list above also adds a request here.
						AccountValue accountValue = api.GetAccountItem(account, accountItem);
						Trace.Assert(accountValue != null, "SampleAdapter.Connect");
					
						connection.ProcessEventArgs(new AccountUpdateEventArgs(connection, ErrorCode.NoError, string.Empty, account, accountItem, accountValue.Currency, accountValue.Value, connection.Now));
					}
				}
			
				Order order = null;
				while ((order = api.GetNextOpenOrder()) != null)
				{
					// the Order object just read here is no NT order, but a bucket for read information.
					// Therefore it needs to be assigned explicitly to a real NT order.
					order = order.Account.CreateOrder(order.Instrument, order.OrderAction, order.OrderType, order.TimeInForce, order.Quantity, order.LimitPrice, order.StopPrice, 0, 0, OrderState.Initialized, string.Empty, order.Oco, null, null, true, "External", null, false, OrderEntry.Manual);
				
					OrderStatusEventArgs orderState = null;
					// History is read against the newly created order, not against the object the
					// API returned, so the status events land on the order the platform knows.
					while ((orderState = api.GetNextOrderHistoryItem(order)) != null)
						connection.ProcessEventArgs(orderState);
				}
				
				Execution execution = null;
				while ((execution = api.GetNextExecution()) != null)
				{
					// Fills read at connect are always inserted, never updated; OnExecutionUpdate
					// is the path that tells an insert from an update.
					connection.ProcessEventArgs(new ExecutionUpdateEventArgs(connection, ErrorCode.NoError, string.Empty, Operation.Insert, execution.ExecutionId, execution.Account, execution.Instrument, execution.Exchange, execution.Time, execution.MarketPosition, execution.OrderId, execution.Quantity, execution.Price, false));
				}
				
				Position position = null;
				while ((position = api.GetNextOpenPosition()) != null)
				{
					connection.ProcessEventArgs(new PositionUpdateEventArgs(connection, ErrorCode.NoError, string.Empty, Operation.Insert, position.Account, position.Instrument, position.MarketPosition, position.Quantity, position.Currency, position.AvgPrice));
				}
			}
			
			// check last, so that news can be inserted right away
			if (Array.IndexOf(connection.Features, Feature.News) >= 0)
			{
				NewsEventArgs news = null;
			
				// News is pushed through the static NewsEventArgs handler rather than through the
				// connection.
				while ((news = api.GetNextNewsFromProviderRepository()) != null)
					NewsEventArgs.ProcessEventArgs(news);
			}
			
			// Connected is reported only after every load loop above has run; any early return on
			// a failed init or login leaves the status as Disconnected.
			connection.ProcessEventArgs(new ConnectionStatusEventArgs(connection, ErrorCode.NoError, string.Empty, ConnectionStatus.Connected, ConnectionStatus.Connected));
		}

		/// <summary>
		/// Disconnects from the broker
		/// </summary>
		///
		public void Disconnect()
		{
			if (Globals.TraceSwitch.Connect)
				Trace.WriteLine("(" +connection.Name +") SampleAdapter.Adapter.Disconnect");

			// Disconnect and Reset are called before the reference is cleared; any later call that
			// uses api before the next Connect will throw a NullReferenceException.
			api.Disconnect();
			api.Reset();
			api = null;

			connection.ProcessEventArgs(new ConnectionStatusEventArgs(connection, ErrorCode.NoError, string.Empty, ConnectionStatus.Disconnected, ConnectionStatus.Disconnected));
		}

		/// <summary>
		/// Looks up instrument information.
		/// If feature SynchronousInstrumentLookup is missing, the connection is pulsed from the thread pool when the lookup fails.
		/// </summary>
		/// <param name="instrumentTemplate">Instrument to be looked up</param>
		public void InstrumentLookup(Instrument instrumentTemplate)
		{
			Instrument instrument = null;

			try
			{
				if (Globals.TraceSwitch.InstrumentLookup)
					Trace.WriteLine("(" +connection.Name +") SampleAdapter.Adapter.InstrumentLookup: '" +instrumentTemplate.FullName +"'");

				Instrument instr = this.api.InstrumentLookup(instrumentTemplate);
				
				if (instr == null)
				{
					if (Globals.TraceSwitch.InstrumentLookup)
						Trace.WriteLine("(" +connection.Name +") SampleAdapter.Adapter.InstrumentLookup: '" +instrumentTemplate.FullName +"' not found");

					// Without synchronous lookup the platform waits for a pulse, so a failed
					// lookup must still pulse the connection or the caller keeps waiting. The
					// pulse is queued on the thread pool rather than called inline.
					if (Array.IndexOf(connection.Features, Feature.SynchronousInstrumentLookup) < 0)
						ThreadPool.QueueUserWorkItem(new WaitCallback(PulseNow));

					return;
				}
				
				instrument = connection.CreateInstrument(instr.MasterInstrument.Name, instr.MasterInstrument.InstrumentType, instr.Exchange, instr.Expiry, instr.StrikePrice, instr.Right);
			}
			catch
			{
				// Any exception from the lookup or from CreateInstrument counts as not found and
				// takes the same pulse path.
				if (Array.IndexOf(connection.Features, Feature.SynchronousInstrumentLookup) < 0)
					ThreadPool.QueueUserWorkItem(new WaitCallback(PulseNow));

				return;
			}

			// These master-instrument settings are fixed sample values and are set outside the try
			// block, so an exception from here on is not turned into a pulse.
			instrument.MasterInstrument.Currency = Currency.UsDollar;
			instrument.MasterInstrument.Description = "Some description";
			instrument.MasterInstrument.Exchanges = new Exchange[2] {Exchange.Default, Exchange.Nasdaq};
			instrument.MasterInstrument.PointValue = 1;
			instrument.MasterInstrument.SessionTemplate = Session.SystemDefault;
			instrument.MasterInstrument.TickSize = 0.01;
			instrument.MasterInstrument.Url = "www.some-link-to-a-site-where-this-instrument-is-defined.com";
			instrument.MasterInstrument.Dividends.Add(new Dividend(DateTime.Now.Date, 1));
			instrument.MasterInstrument.Splits.Add(new Split(DateTime.Now.Date, 1));

			// The changes are persisted only after all fields are set, so the stored master
			// instrument gets them in one write.
			Db.Globals.Engine.PersistChanges(instrument.MasterInstrument);
			
			if (Globals.TraceSwitch.InstrumentLookup)
				Trace.WriteLine("(" +connection.Name +") SampleAdapter.Adapter.InstrumentLookup: '" +instrumentTemplate.FullName +"' found");
		}
		
		/// <summary>
		/// Pulse the connection immediately
		/// </summary>
		///
		private void PulseNow(object action)
		{
			this.connection.Pulse();
		}

		/// <summary>
		/// Reassigns an order variable
		/// </summary>
		///
		public void Remap(Order oldOrder, Order newOrder)
		{
			// no-op in this sample adapter.
		}

		/// <summary>
		/// Requests historical bar data
		/// </summary>
		///
		public void Request(Bars bars)
		{
			if (Globals.TraceSwitch.Bars)
				Trace.WriteLine("(" +connection.Name +") SampleAdapter.Adapter.Request: " +bars.ToString());

			// Only one bar request is tracked at a time; a new request replaces the previous one,
			// and OnBars fills whichever request is current.
			requestedBars = bars;
			
			if (api.RequestBars(requestedBars) == false)
			{
				// On failure the request is closed out with an insert covering index 0 to Count -
				// 1 of what the bars already hold. For empty bars that range is 0 to -1.
				Bars.ProcessEventArgs(new BarUpdateEventArgs(ErrorCode.Panic, "Some meaningful error message", Operation.Insert, requestedBars, 0, requestedBars.Count -1));
				requestedBars = null;
				
				return;
			}

			// The progress display is started only after the request succeeds; OnBars updates its
			// message and ends it.
			Gui.Globals.Progress.Initialize(0, false, null);
			Gui.Globals.Progress.Message = "Loading data... " +bars.Instrument.FullName +"  (" +bars.From.ToString(Globals.CurrentCulture.DateTimeFormat.ShortDatePattern) +" - " +bars.To.ToString(Globals.CurrentCulture.DateTimeFormat.ShortDatePattern) +") ";
		}

		#endregion
		// ------------------------------------------------------------------
		// IAdapter interface implementations
		// ------------------------------------------------------------------


		// ------------------------------------------------------------------
		// SampleAdapter implementation
		// ------------------------------------------------------------------
		#region SampleAdapter Members

		internal SampleAdapter(Connection connection)
		{
			api = null;
			this.connection = connection;
			this.requestedBars = null;
		}

		/// <summary>
		/// Submits an order
		/// </summary>
		///
		public void Submit(Order order)
		{
			if (Globals.TraceSwitch.Order)
				Trace.WriteLine("(" +connection.Name +") SampleAdapter.Adapter.Submit: " +order.ToString());

			// A failed submit is reported as Rejected at once, while a successful one is only
			// PendingSubmit until the API reports more.
			if (api.Submit(order))
				connection.ProcessEventArgs(new OrderStatusEventArgs(order, ErrorCode.NoError, string.Empty, order.OrderId, order.LimitPrice, order.StopPrice, order.Quantity, order.AvgFillPrice, order.Filled, OrderState.PendingSubmit, connection.Now));
			else
				connection.ProcessEventArgs(new OrderStatusEventArgs(order, ErrorCode.OrderRejected, "Unable to submit order '" +order.OrderId +"'", order.OrderId, order.LimitPrice, order.StopPrice, order.Quantity, order.AvgFillPrice, order.Filled, OrderState.Rejected, connection.Now));
		}

		#endregion
		// ------------------------------------------------------------------
		// SampleAdapter implementation
		// ------------------------------------------------------------------
		
		
		// --------------------------------------------------------------
		// IMarketData interface implementations
		// --------------------------------------------------------------
		#region IMarketData Members

		/// <summary>
		/// Subscribes to fundamental data
		/// </summary>
		/// <param name="fundamentalData">Fundamental data object for which fundamental data is required</param>
		public void Subscribe(FundamentalData fundamentalData)
		{
			if (Globals.TraceSwitch.FundamentalData)
				Trace.WriteLine("(" +connection.Name +") SampleAdapter.Adapter.Subscribe.FundamentalData: '" +fundamentalData.Instrument.FullName +"'");

			if (api.SubscribeFundamentalData(fundamentalData.Instrument) == false)
				LogEventArgs.ProcessEventArgs(new LogEventArgs("Unable to subscribe to fundamental data for instrument '" +fundamentalData.Instrument.FullName +"'", LogLevel.Error));
		}

		/// <summary>
		/// Subscribes to market data
		/// </summary>
		/// <param name="marketData">Market data object for which market data is required</param>
		public void Subscribe(MarketData marketData)
		{
			if (Globals.TraceSwitch.MarketData)
				Trace.WriteLine("(" +connection.Name +") SampleAdapter.Adapter.Subscribe.MarketData: '" +marketData.Instrument.FullName +"'");

			if (api.SubscribeMarketData(marketData.Instrument) == false)
				LogEventArgs.ProcessEventArgs(new LogEventArgs("Unable to subscribe to market data for instrument '" +marketData.Instrument.FullName +"'", LogLevel.Error));
		}
		
		/// <summary>
		/// Unsubscribes to fundamental data
		/// </summary>
		/// <param name="fundamentalData">Fundamental data object for which fundamental data is no longer required</param>
		public void Unsubscribe(FundamentalData fundamentalData)
		{
			if (Globals.TraceSwitch.FundamentalData)
				Trace.WriteLine("(" +connection.Name +") SampleAdapter.Adapter.Unsubscribe.FundamentalData: '" +fundamentalData.Instrument.FullName +"'");

			api.UnsubscribeFundamentalData(fundamentalData.Instrument);
		}

		/// <summary>
		/// Unsubscribes to market data
		/// </summary>
		/// <param name="marketData">Market data object for which market data is no longer required</param>
		public void Unsubscribe(MarketData marketData)
		{
			if (Globals.TraceSwitch.MarketData)
				Trace.WriteLine("(" +connection.Name +") SampleAdapter.Adapter.Unsubscribe.MarketData: '" +marketData.Instrument.FullName +"'");

			api.UnsubscribeMarketData(marketData.Instrument);
		}

		#endregion
		// --------------------------------------------------------------
		// IMarketData interface implementations
		// --------------------------------------------------------------

			
		// --------------------------------------------------------------
		// IMarketDepth interface implementations
		// --------------------------------------------------------------
		#region IMarketDepth Members

		/// <summary>
		/// Subscribes to market depth
		/// </summary>
		/// <param name="marketDepth">Market depth object for which market depth is required</param>
		public void Subscribe(MarketDepth marketDepth)
		{
			if (Globals.TraceSwitch.MarketDepth)
				Trace.WriteLine("(" +connection.Name +") SampleAdapter.Adapter.Subscribe.MarketDepth: '" +marketDepth.Instrument.FullName +"'");

			if (api.SubscribeMarketDepth(marketDepth.Instrument) == false)
				LogEventArgs.ProcessEventArgs(new LogEventArgs("Unable to subscribe to market depth data for instrument '" +marketDepth.Instrument.FullName +"'", LogLevel.Error));
		}

		/// <summary>
		/// Unsubscribes to market depth
		/// </summary>
		/// <param name="marketDepth">Market depth object for which market depth is no longer required</param>
		public void Unsubscribe(MarketDepth marketDepth)
		{
			if (Globals.TraceSwitch.MarketDepth)
				Trace.WriteLine("(" +connection.Name +") SampleAdapter.Adapter.Unsubscribe.MarketDepth: '" +marketDepth.Instrument.FullName +"'");

			api.UnsubscribeMarketDepth(marketDepth.Instrument);
		}

		#endregion
		// --------------------------------------------------------------
		// IMarketDepth interface implementations
		// --------------------------------------------------------------


		// --------------------------------------------------------------
		// API event handlers
		// --------------------------------------------------------------
		#region API event handlers implementation

		/// <summary>
		/// Fires upon arrival of an account update
		/// </summary>
		/// <param name="account">Account to which this update has occurred</param>
		/// <param name="itemType">Updated account item</param>
		/// <param name="currency">Currency of the value</param>
		/// <param name="newValue">New value of the account item</param>
		internal void OnAccountUpdate(Account account, AccountItem itemType, Currency currency, double newValue)
		{
			// Each API callback catches and logs its own exceptions, so a bad update is only
			// logged and does not reach the API's calling thread.
			try
			{
				if (Globals.TraceSwitch.Order)
					Trace.WriteLine("(" +connection.Name +") SampleAdapter.Adapter.OnAccountUpdate: account='" +account +"' itemType=" +itemType +" currency=" +currency +" value=" +newValue);
				
				connection.ProcessEventArgs(new AccountUpdateEventArgs(connection, ErrorCode.NoError, string.Empty, account, itemType, currency, newValue, connection.Now));
			}
			catch (Exception ex) { LogEventArgs.ProcessEventArgs(new LogEventArgs("SampleAdapter.OnAccountUpdateAdapter: " +ex.Message, LogLevel.Error)); }
		}
		
		/// <summary>
		/// Fires upon arrival of a historical bar
		/// </summary>
		internal void OnBars(double open, double high, double low, double close, DateTime time, long volume, bool lastBar)
		{
			try
			{
				if (Globals.TraceSwitch.Bars)
					Trace.WriteLine("(" +connection.Name +") SampleAdapter.Adapter.OnBars: " +requestedBars.ToString() +" open=" +open +" high=" +high +" low=" +low +" close=" +close +" time=" +time +" volume=" +volume +" lastBar=" +lastBar);

				// Bars outside the requested From..To dates are dropped by date only, so a bar at
				// any time on the To date is still kept.
				bool inRange = !(time.Date < requestedBars.From || time.Date > requestedBars.To);
				if (!inRange && lastBar == false)
					return;
				
				// A zero or negative volume is stored as 1, so every kept bar has a volume of at
				// least one.
				if (volume <= 0)
					volume = 1;
				
				// A bar is kept only if low is the smallest and high the largest of the four
				// prices. For example, open 10, high 12, low 9, close 11 passes, but a close of 13
				// with high 12 is dropped. A dropped bar that is the last one still closes the
				// request.
				if (inRange && open >= low && high >= low && close >= low && open <= high && low <= high && close <= high)
				{
					requestedBars.Add(open, high, low, close, time, volume, 0, false);
		
					Gui.Globals.Progress.Message = requestedBars.Instrument.FullName +" " +time;

					// An abort from the progress dialog delivers the bars gathered so far, exactly
					// as a normal finish does, and then releases the request.
					if (Gui.Globals.Progress.Aborted == true)
					{
						Bars.ProcessEventArgs(new BarUpdateEventArgs(ErrorCode.NoError, string.Empty, Operation.Insert, requestedBars, 0, requestedBars.Count -1));
						Gui.Globals.Progress.Terminate();
						
						requestedBars = null;
					}
					else if (lastBar == true)
					{
						Bars.ProcessEventArgs(new BarUpdateEventArgs(ErrorCode.NoError, string.Empty, Operation.Insert, requestedBars, 0, requestedBars.Count -1));
						Gui.Globals.Progress.Terminate();
						
						requestedBars = null;
					}
				}
				else if (lastBar == true)
				{
					Bars.ProcessEventArgs(new BarUpdateEventArgs(ErrorCode.NoError, string.Empty, Operation.Insert, requestedBars, 0, requestedBars.Count -1));
					Gui.Globals.Progress.Terminate();
					
					requestedBars = null;
				}
			}
			catch (Exception ex) { LogEventArgs.ProcessEventArgs(new LogEventArgs("SampleAdapter.OnBars: " +ex.Message, LogLevel.Error)); }
		}
		
		/// <summary>
		/// Fires upon connection status change
		/// </summary>
		/// <param name="status">New connection status</param>
		/// <param name="priceStatus">New price status</param>
		internal void OnConnectionStatusChanged(ConnectionStatus status, ConnectionStatus priceStatus)
		{
			try
			{
				if (Globals.TraceSwitch.Connect)
					Trace.WriteLine("(" +connection.Name +") SampleAdapter.Adapter.OnConnectionStatusChanged: " +status +" " +priceStatus);
	
				connection.ProcessEventArgs(new ConnectionStatusEventArgs(connection, ErrorCode.NoError, string.Empty, status, priceStatus));
			}
			catch (Exception ex) { LogEventArgs.ProcessEventArgs(new LogEventArgs("SampleAdapter.OnConnectionStatusChanged: " +ex.Message, LogLevel.Error)); }
		}

		/// <summary>
		/// Fires upon arrival of an execution
		/// </summary>
		/// <param name="account">Account for which the execution has arrived for</param>
		/// <param name="instrument">Instrument for which the execution has arrived for</param>
		/// <param name="executionId">Id of the execution</param>
		internal void OnExecutionUpdate(Account account, Instrument instrument, string executionId, Exchange exchange, MarketPosition marketPosition, string orderId, int quantity, double price)
		{
			try
			{
				if (Globals.TraceSwitch.Order)
					Trace.WriteLine("(" +connection.Name +") SampleAdapter.Adapter.OnExecutionUpdate: account='" +account +"' instrument='" +instrument.ToString() +"' executionId='" +executionId +"' exchange=" +exchange +" marketPosition=" +marketPosition);

				// A repeated execution id turns into an Update rather than a second Insert, so a
				// resent fill is not counted twice. Its time is the connection's current time, not
				// a time from the API.
				Execution execution = account.Executions.FindByExecId(executionId);

				if (execution == null)
					connection.ProcessEventArgs(new ExecutionUpdateEventArgs(connection, ErrorCode.NoError, string.Empty, Operation.Insert, executionId, account, instrument, exchange, connection.Now, marketPosition, orderId, quantity, price, false));
				else
					connection.ProcessEventArgs(new ExecutionUpdateEventArgs(connection, ErrorCode.NoError, string.Empty, Operation.Update, executionId, account, instrument, exchange, connection.Now, marketPosition, orderId, quantity, price, false));
			}
			catch (Exception ex) { LogEventArgs.ProcessEventArgs(new LogEventArgs("SampleAdapter.OnExecutionUpdate: " +ex.Message, LogLevel.Error)); }
		}

		/// <summary>
		/// Fires upon arrival of a fundamental data
		/// </summary>
		/// <param name="fundamentalData">Fundamental data object this fundamental data is for</param>
		/// <param name="fundamentalDataType">Type of data that was received</param>
		/// <param name="data">Fundamental data</param>
		internal void OnFundamentalData(FundamentalData fundamentalData, FundamentalDataType fundamentalDataType, object data)
		{
			try
			{
				if (Globals.TraceSwitch.FundamentalData)
					Trace.WriteLine("(" +connection.Name +") SampleAdapter.Adapter.OnFundamentalData: '" +fundamentalData.Instrument.FullName +"' fundamentalDataType=" +fundamentalDataType +" data=" +data);

				switch (fundamentalDataType)
				{
					case FundamentalDataType.AverageDailyVolume:
						// An event goes out only when the value differs from the one already on
						// the master instrument, which keeps repeated identical values from being
						// reported. The data is unboxed as double, so a value boxed as any other
						// type throws and is logged.
						if (fundamentalData.Instrument.MasterInstrument.AverageDailyVolume != (double)data)
							connection.ProcessEventArgs(new FundamentalDataEventArgs(fundamentalData, ErrorCode.NoError, string.Empty, fundamentalDataType, (double)data));
						break;
					case FundamentalDataType.Beta:
						if (fundamentalData.Instrument.MasterInstrument.Beta != (double)data)
							connection.ProcessEventArgs(new FundamentalDataEventArgs(fundamentalData, ErrorCode.NoError, string.Empty, fundamentalDataType, (double)data));
						break;
				}
			}
			catch (Exception ex) { LogEventArgs.ProcessEventArgs(new LogEventArgs("SampleAdapter.OnFundamentalData: " +ex.Message, LogLevel.Error)); }
		}

		/// <summary>
		/// Fires upon arrival of a market data
		/// </summary>
		/// <param name="marketData">Market data object this market data is for</param>
		/// <param name="marketDataType">Type of data that was received</param>
		/// <param name="price">Price of data that was received</param>
		/// <param name="volume">Volume of data that was received</param>
		/// <param name="time">Time of data that was received</param>
		internal void OnMarketData(MarketData marketData, MarketDataType marketDataType, double price, long volume, DateTime time)
		{
			try
			{
				if (Globals.TraceSwitch.MarketData)
					Trace.WriteLine("(" +connection.Name +") SampleAdapter.Adapter.OnMarketData: '" +marketData.Instrument.FullName +"' marketDataType=" +marketDataType +" price=" +price +" volume=" +volume +" time=" +time);
			
				// Rounding happens before the checks, so a price that rounds to zero is also
				// dropped.
				price = marketData.Instrument.MasterInstrument.Round2TickSize(price);
				
				switch (marketDataType)
				{
					// Price-bearing types with a zero or negative price are dropped. DailyVolume
					// is not in this list, so its price is never checked.
					case MarketDataType.Ask:			if (price <= 0) return; break;
					case MarketDataType.Bid:			if (price <= 0) return; break;
					case MarketDataType.Last:			if (price <= 0) return; break;
					case MarketDataType.DailyHigh:		if (price <= 0) return; break;
					case MarketDataType.DailyLow:		if (price <= 0) return; break;
					case MarketDataType.LastClose:		if (price <= 0) return; break;
					case MarketDataType.Opening:		if (price <= 0) return; break;
				}

				// Index instruments carry no traded volume, so volume is checked only for other
				// instruments; an index tick with volume 0 is still passed on.
				if (marketData.Instrument.MasterInstrument.InstrumentType != InstrumentType.Index)
				{
					switch (marketDataType)
					{
						case MarketDataType.Ask:			if (volume <= 0) return; break;
						case MarketDataType.Bid:			if (volume <= 0) return; break;
						case MarketDataType.Last:			if (volume <= 0) return; break;
						case MarketDataType.DailyVolume:	if (volume <= 0) return; break;
					}
				}
				connection.ProcessEventArgs(new MarketDataEventArgs(marketData, ErrorCode.NoError, string.Empty, marketDataType, price, volume, time));
			}
			catch (Exception ex) { LogEventArgs.ProcessEventArgs(new LogEventArgs("SampleAdapter.OnMarketData: " +ex.Message, LogLevel.Error)); }
		}

		/// <summary>
		/// Fires upon arrival of a market depth
		/// </summary>
		/// <param name="marketDepth">Market depth object this market data is for</param>
		/// <param name="marketDataType">Type of data that was received</param>
		/// <param name="position">Depth level</param>
		/// <param name="marketMaker">Market maker for this level</param>
		/// <param name="operation">Operation that occured on this level</param>
		/// <param name="price">Price for this level</param>
		/// <param name="volume">Volume for this level</param>
		/// <param name="time">Time of data that was received</param>
		internal void OnMarketDepth(MarketDepth marketDepth, MarketDataType marketDataType, int position, string marketMaker, Operation operation, double price, long volume, DateTime time)
		{
			try
			{
				if (Globals.TraceSwitch.MarketDepth)
					Trace.WriteLine("(" +connection.Name +") SampleAdapter.Adapter.OnMarketDepth: '" +marketDepth.Instrument.FullName +"' marketDataType=" +marketDataType +" position=" +position +" marketMaker=" +marketMaker +" operation=" +operation +" price=" +price +" volume=" +volume +" time=" +time);
	
				price = marketDepth.Instrument.MasterInstrument.Round2TickSize(price);

				// Only Add and Update must carry a positive price and volume. A Remove goes
				// through with whatever values came in, so a zero-volume removal still clears its
				// level.
				if (operation == Operation.Insert || operation == Operation.Update)
				{				
					switch (marketDataType)
					{
						case MarketDataType.Ask:	if (price <= 0 || volume <= 0) return; break;
						case MarketDataType.Bid:	if (price <= 0 || volume <= 0) return; break;
					}
				}
				
				connection.ProcessEventArgs(new MarketDepthEventArgs(marketDepth, ErrorCode.NoError, string.Empty, position, marketMaker, operation, marketDataType, price, volume, time));
			}
			catch (Exception ex) { LogEventArgs.ProcessEventArgs(new LogEventArgs("SampleAdapter.OnMarketDepth: " +ex.Message, LogLevel.Error)); }
		}

		/// <summary>
		/// Fires upon arrival of a news
		/// </summary>
		/// <param name="news">News object with which to update VeltaLia</param>
		internal void OnNews(NewsEventArgs news)
		{
			try
			{
				if (Globals.TraceSwitch.News)
					Trace.WriteLine("(" +connection.Name +") SampleAdapter.Adapter.OnNews: " +news.ToString());

				NewsEventArgs.ProcessEventArgs(news);
			}
			catch (Exception ex) { LogEventArgs.ProcessEventArgs(new LogEventArgs("SampleAdapter.OnNews: " +ex.Message, LogLevel.Error)); }
		}
		
		/// <summary>
		/// Fires upon discovery of an open order
		/// </summary>
		/// <param name="brokerOrder">Order as reported by the broker</param>
		internal void OnOpenOrder(Order brokerOrder)
		{
			try
			{
				if (Globals.TraceSwitch.Order)
					Trace.WriteLine("(" +connection.Name +") SampleAdapter.Adapter.OnOpenOrder: order=" +brokerOrder.ToString());

				Account account = connection.Accounts.FindByName(brokerOrder.Account.Name);
				
				// An order for an account not loaded at connect is logged and dropped rather than
				// creating the account.
				if (account == null)
				{
					LogEventArgs.ProcessEventArgs(new LogEventArgs("Unknown account '" +brokerOrder.Account.Name +"' for order '" +brokerOrder.OrderId +"'", LogLevel.Error));
					return;
				}
				
				// An order already known by its id is left as it is; only orders the platform has
				// not seen are created, with the same External settings used at connect.
				Order order = account.Orders.FindByOrderId(brokerOrder.OrderId);
				
				if (order == null)
				{
					order = account.CreateOrder(brokerOrder.Instrument, brokerOrder.OrderAction, brokerOrder.OrderType, brokerOrder.TimeInForce, brokerOrder.Quantity, brokerOrder.LimitPrice, brokerOrder.StopPrice, 0, 0, OrderState.Initialized, string.Empty, brokerOrder.Oco, null, null, true, "External", null, false, OrderEntry.Manual);
				}
			}
			catch (Exception ex) { LogEventArgs.ProcessEventArgs(new LogEventArgs("SampleAdapter.OnOpenOrder: " +ex.Message, LogLevel.Error)); }
		}

		/// <summary>
		/// Fires upon an order state change
		/// </summary>
		/// <param name="orderState">OrderStatus object with which to update VeltaLia</param>
		internal void OnOrderStateChanged(OrderStatusEventArgs orderState)
		{
			try
			{
				if (Globals.TraceSwitch.Order)
					Trace.WriteLine("(" +connection.Name +") SampleAdapter.Adapter.OnOrderStateChanged: orderState=" +orderState.ToString());

				// The status is rebuilt with NoError and the connection's current time, so any
				// error code or time carried by the incoming args is not passed on.
				connection.ProcessEventArgs(new OrderStatusEventArgs(orderState.Order, ErrorCode.NoError, string.Empty, orderState.OrderId, orderState.LimitPrice, orderState.StopPrice, orderState.Quantity, orderState.AvgFillPrice, orderState.Filled, orderState.OrderState, connection.Now));
			}
			catch (Exception ex) { LogEventArgs.ProcessEventArgs(new LogEventArgs("SampleAdapter.OnOrderStateChanged: " +ex.Message, LogLevel.Error)); }
		}
		
		/// <summary>
		/// Fires upon arrival of a position update
		/// </summary>
		/// <param name="account">Account for which the position update has arrived for</param>
		/// <param name="instrument">Instrument for which the position update has arrived for</param>
		/// <param name="position">Market position of the update</param>
		internal void OnPositionUpdate(Account account, Instrument instrument, MarketPosition position, int quantity, Currency currency, double avgPrice)
		{
			try
			{
				if (Globals.TraceSwitch.Order)
					Trace.WriteLine("(" +connection.Name +") SampleAdapter.Adapter.OnPositionUpdate: account='" +account.Name +"' instrument='" +instrument.ToString() +" marketPosition=" +position +" quantity=" +quantity +" currency=" +currency +" avgPrice=" +avgPrice);

				// The event is chosen by whether the account already has a position in this
				// instrument: no position means Insert, and an existing one means Update or
				// Remove.
				Position pos = account.Positions.FindByInstrument(instrument);

				// An incoming quantity of zero with no existing position is still inserted, not
				// ignored.
				if (pos == null)
					connection.ProcessEventArgs(new PositionUpdateEventArgs(connection, ErrorCode.NoError, string.Empty, Operation.Insert, account, instrument, position, quantity, currency, avgPrice));
				else
				{
					// A quantity of zero closes the position. The Remove carries the stored
					// position's values, not the incoming ones, so it matches what is being
					// removed.
					if (quantity == 0)
						connection.ProcessEventArgs(new PositionUpdateEventArgs(connection, ErrorCode.NoError, string.Empty, Operation.Remove, pos.Account, pos.Instrument, pos.MarketPosition, pos.Quantity, pos.Currency, pos.AvgPrice));
					else
						connection.ProcessEventArgs(new PositionUpdateEventArgs(connection, ErrorCode.NoError, string.Empty, Operation.Update, account, instrument, position, quantity, currency, avgPrice));
				}
			}
			catch (Exception ex) { LogEventArgs.ProcessEventArgs(new LogEventArgs("SampleAdapter.OnPositionUpdate: " +ex.Message, LogLevel.Error)); }
		}

		/// <summary>
		/// Fires on timer trigger
		/// </summary>
		internal void OnTimerEvent(DateTime apiTime)
		{
			try
			{
				if (Globals.TraceSwitch.Timer)
					Trace.WriteLine("(" +connection.Name +") SampleAdapter.Adapter.OnTimerEvent: " +apiTime);

				// The flag passed with the API time is always true here.
				connection.ProcessEventArgs(new TimerEventArgs(connection, ErrorCode.NoError, string.Empty, apiTime, true));
			}
			catch (Exception ex) { LogEventArgs.ProcessEventArgs(new LogEventArgs("SampleAdapter.OnTimerEvent: " +ex.Message, LogLevel.Error)); }
		}
		#endregion
		// --------------------------------------------------------------
		// API event handlers
		// --------------------------------------------------------------
	}
}
