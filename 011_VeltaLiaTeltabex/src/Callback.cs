/*
 * Receives callbacks from the trading API and turns them into connection, order, execution,
 * position, account, quote, market depth and historic bar events on the adapter's connection. Each
 * public callback that takes ref parameters copies its values and queues the matching ...Now
 * handler through Globals.SynchronizeInvoke. Only the historic quotes callback waits for its
 * handler to finish. The connection is reported Connected only once EventuallyConnected sees the
 * quotes, refresh and trade links connected and the refresh stream has ended its account,
 * commodity, position, order and fill sections. Executions gathered per account during that
 * refresh are used to reconcile positions before Connected is raised. Two Windows Forms timers
 * drive retries of the quotes logon and the refresh server logon.
 */
namespace VeltaLia.Teltabex
{
	#region Using declarations
	using System;
	using System.Collections;
	using System.Diagnostics;
	using System.Globalization;
	using System.IO;
	using System.Text;
	using System.Timers;
	using System.Threading;
	using System.Windows.Forms;
	using VeltaLia.Cbi;
	using VeltaLia.Data;
	using Action = VeltaLia.Cbi.OrderAction;
	#endregion

	partial class Callback
	{
		/// <summary>
		/// Owning adapter. Its connection receives every event raised here, and the handlers read
		/// and change its commodities, feeds, requested bars and tick file name.
		/// </summary>
		private Adapter										adapter								= null;
		/// <summary>
		/// Maps an account name to an ExecutionCollection. The collection is filled from overnight
		/// position lines, refreshed fill lines and live fills. EventuallyConnected compares the
		/// positions of these collections with the account positions. Lookups and inserts on the
		/// table lock it.
		/// </summary>
		private Hashtable									account2Executions					= new Hashtable();
		/// <summary>
		/// Collects historic data chunks, with carriage returns removed, until the text ends with
		/// the end marker and a newline. It is replaced by a new builder when a request completes
		/// or when the historic server drops.
		/// </summary>
		private StringBuilder								barsBuffer							= new StringBuilder();
		/// <summary>
		/// Exchanges named by commodity lines. The constructor seeds it with one entry, each
		/// exchange is added at most once, and the list is copied to the connection when the
		/// commodity section ends.
		/// </summary>
		private ArrayList									exchanges							= new ArrayList();
		/// <summary>
		/// Set when the refresh server address callback arrives. Until then the refresh timer asks
		/// for the address instead of logging in to the user server.
		/// </summary>
		private bool										gotRefreshIPAddress					= false;
		/// <summary>
		/// Comma separator used to split every quote, bar, refresh and order line in this class.
		/// </summary>
		private char[]										msgSeparator						= new char[]{','};
		/// <summary>
		/// Trimmed from both ends of the trade volume field, which can carry the message
		/// terminator.
		/// </summary>
		private char[]										msgTerminator						= new char[]{'|'};
		/// <summary>
		/// State of the quotes link. EventuallyConnected requires it to be Connected, together with
		/// refreshStatus and tradeStatus.
		/// </summary>
		private ConnectionStatus							quotesStatus						= ConnectionStatus.Disconnected;
		/// <summary>
		/// These five flags record which refresh sections have reported their end marker.
		/// EventuallyConnected waits for all five before it reconciles positions and reports
		/// Connected. The fills, orders and positions flags are cleared again whenever a new
		/// account is refreshed, so the connection waits for that account's data as well.
		/// </summary>
		private bool										seenAccounts						= false;
		private bool										seenCommodities						= false;
		private bool										seenFills							= false;
		private bool										seenOrders							= false;
		private bool										seenPositions						= false;
		/// <summary>
		/// Separates tick records that share one line of the tick file read for tick bar requests.
		/// </summary>
		private char[]										tickSeparator						= new char[]{'\u0001'};
		/// <summary>
		/// Retry timer for the quotes logon. OnLastErrorNow starts it with the short interval, and
		/// OnTimerQuotesServerTick raises the interval after each logon attempt.
		/// </summary>
		internal System.Windows.Forms.Timer					timerQuotesServer					= new System.Windows.Forms.Timer();
		/// <summary>
		/// Interval in milliseconds used when a failed quotes connect is retried, so the next logon
		/// attempt follows half a second later.
		/// </summary>
		private int											timerQuotesServerIncrement			= 500;
		/// <summary>
		/// Timer for the refresh server logon. It is started with an 8000 ms interval when the
		/// refresh link is lost, and it is stopped on a failed login or when its tick finds no
		/// server object.
		/// </summary>
		internal System.Windows.Forms.Timer					timerRefreshServer					= new System.Windows.Forms.Timer();
		/// <summary>
		/// Number of quotes connect retries left. It is decremented before each test, so the
		/// starting value of 500 allows 500 retries.
		/// </summary>
		private int											tryQuotesServer						= 500;
		/// <summary>
		/// State of the refresh link. It is set by OnRefreshConnectionStatusChangedNow, and it must
		/// be Connected before EventuallyConnected does anything.
		/// </summary>
		private ConnectionStatus							refreshStatus						= ConnectionStatus.Disconnected;
		/// <summary>
		/// When true at the next refresh-connected callback, the collected executions are cleared
		/// and every non-simulation account is asked again for balance, positions and orders. The
		/// flag is then reset to false.
		/// </summary>
		private bool										refreshRequestAfterReconnect		= false;
		/// <summary>
		/// One-shot guards so that repeated EventuallyConnected calls request accounts and
		/// commodities only once each.
		/// </summary>
		private bool										requestedAccounts					= false;
		private bool										requestedCommodities				= false;
		/// <summary>
		/// State of the trade link. EventuallyConnected requires it to be Connected alongside the
		/// quotes and refresh links.
		/// </summary>
		private ConnectionStatus							tradeStatus							= ConnectionStatus.Disconnected;

		/// <summary>
		/// Delegate shapes for queuing handlers through Globals.SynchronizeInvoke. One takes a
		/// single boxed argument, often an ArrayList of callback values, and the other takes two.
		/// </summary>
		private delegate void WorkerArgs1(object arg1);
		private delegate void WorkerArgs2(object arg1, object arg2);

    	/// <summary>
    	/// Keeps the adapter and seeds the exchange list with one default exchange. The list
    	/// published at the end of the commodity section therefore holds at least that entry.
    	/// </summary>
    	public Callback(Adapter adapter)
		{
			this.adapter	= adapter;
			exchanges.Add(Exchange.Comex);
		}

		/// <summary>
		/// Called after each event that may complete the login. It does nothing unless all three
		/// links are Connected. Before the connection is Connected, it requests accounts and
		/// commodities once each. After all five refresh sections have ended, it reconciles
		/// positions from the collected executions and raises Connected. When the connection is
		/// already Connected, it only raises Connected again if the trade or price status had been
		/// marked lost.
		/// </summary>
		public void EventuallyConnected()
		{
			if (Globals.TraceSwitch.Connect)
			Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.EventuallyConnected: connection.Status=" + adapter.connection.Status + " quotesStatus=" + quotesStatus + " refreshStatus=" + refreshStatus + " tradeStatus=" + tradeStatus + " seenAccounts=" + seenAccounts + " seenCommodities=" + seenCommodities + " seenFills=" + seenFills + " seenOrders=" + seenOrders + " seenPositions=" + seenPositions);

			if (quotesStatus == ConnectionStatus.Connected && refreshStatus == ConnectionStatus.Connected && tradeStatus == ConnectionStatus.Connected)
			{
				if (adapter.connection.Status != ConnectionStatus.Connected)
				{
					// Each flag is set before its request is sent, so later calls skip the request
					// even if the sections it starts have not arrived yet.
					if (!requestedAccounts)
					{
						if (Globals.TraceSwitch.Connect)
						Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.EventuallyConnected.RefreshAccounts()");
						requestedAccounts =  true;
						((PFGTRADEAPI._PFGAPI)Adapter.teltabexServer).RefreshAccounts();
					}
					if (!requestedCommodities)
					{
						if (Globals.TraceSwitch.Connect)
						Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.EventuallyConnected.RefreshCommodities()");
						requestedCommodities =  true;
						// RefreshCommodities takes its exchange argument by reference, so a local
						// variable holds the empty string that is passed.
						string exchange = string.Empty;
						((PFGTRADEAPI._PFGAPI)Adapter.teltabexServer).RefreshCommodities(ref exchange);
					}
					// Until every end marker has been seen, a call only makes the requests above
					// and returns. Positions and the Connected event wait for the last section to
					// finish.
					if (seenAccounts && seenCommodities && seenFills && seenOrders && seenPositions)
					{
						// The table is locked for the whole reconciliation, so fills or overnight
						// lines handled later cannot change it halfway through the loop.
						lock (account2Executions)
						{
							foreach (DictionaryEntry entry in account2Executions)
							{
								// Each key was added from an Account that was found on this
								// connection, so the assert expects the name lookup to succeed
								// again.
								Account account = adapter.connection.Accounts.FindByName((string)entry.Key);
								Trace.Assert(account != null, "Teltabex.Callback.EventuallyConnected: account='" + entry.Key + "'");

								// Each position taken from the collected executions is compared
								// with the account's current position for the same instrument. A
								// flat computed position removes an existing one, a missing one is
								// inserted, and a different quantity, side or average price is
								// sent as an update. Account positions whose instrument has no
								// entry in the collection are left unchanged.
								foreach (Position position in (entry.Value as ExecutionCollection).Positions)
								{
									Position position2 = account.Positions.FindByInstrument(position.Instrument);

									if (position.Quantity == 0)
									{
										if (position2 != null)
											adapter.connection.ProcessEventArgs(new PositionUpdateEventArgs(adapter.connection, ErrorCode.NoError, string.Empty, Operation.Remove, account, position2.Instrument, position2.MarketPosition, position2.Quantity, position2.Currency, position2.AvgPrice));
									}
									else if (position2 == null)
										adapter.connection.ProcessEventArgs(new PositionUpdateEventArgs(adapter.connection, ErrorCode.NoError, string.Empty, Operation.Insert, account, position.Instrument, position.MarketPosition, position.Quantity, position.Currency, position.AvgPrice));
									else if (position2.Quantity != position.Quantity || position2.MarketPosition != position.MarketPosition || position2.AvgPrice != position.AvgPrice)
										adapter.connection.ProcessEventArgs(new PositionUpdateEventArgs(adapter.connection, ErrorCode.NoError, string.Empty, Operation.Update, account, position.Instrument, position.MarketPosition, position.Quantity, position.Currency, position.AvgPrice));
								}
							}
						}
						// Connected is raised after reconciliation, so the positions are already
						// in place when the connection reports Connected for both trade and price
						// status.
						adapter.connection.ProcessEventArgs(new ConnectionStatusEventArgs(adapter.connection, ErrorCode.NoError, string.Empty, ConnectionStatus.Connected, ConnectionStatus.Connected));
					}
				}
				else if (adapter.connection.Status == ConnectionStatus.ConnectionLost || adapter.connection.PriceStatus == ConnectionStatus.ConnectionLost)
					adapter.connection.ProcessEventArgs(new ConnectionStatusEventArgs(adapter.connection, ErrorCode.NoError, string.Empty, ConnectionStatus.Connected, ConnectionStatus.Connected));
			}
		}

		/// <summary>
		/// Copies the twelve callback values into an ArrayList in a fixed order and queues
		/// OnCancelStatusNow. That handler reads them back by index, so the order here and the
		/// reads there must match.
		/// </summary>
		public void OnCancelStatus(ref PFGTRADEAPI.teltabexAckBackType msgType, ref string exchangeOrderNumber, ref string userOrderNumber, ref string modifyOrderNumber, ref string description, ref string accountNumber, ref string quantity, ref PFGTRADEAPI.teltabexTradeSide tradeSide, ref string price, ref string tradeTime, ref string message, ref string oType)
		{
			ArrayList args = new ArrayList();

			args.Add(msgType);
			args.Add(exchangeOrderNumber);
			args.Add(userOrderNumber);
			args.Add(modifyOrderNumber);
			args.Add(description);
			args.Add(accountNumber);
			args.Add(quantity);
			args.Add(tradeSide);
			args.Add(price);
			args.Add(tradeTime);
			args.Add(message);
			args.Add(oType);
			Globals.SynchronizeInvoke.AsyncInvoke(new WorkerArgs1(this.OnCancelStatusNow), new object[]{args});
		}

		/// <summary>
		/// Marks the matching order Cancelled and keeps its current prices, quantity and fill
		/// values. The order is looked up by exchange number first, then by user number, with the
		/// account prefix cut off each time.
		/// </summary>
		public void OnCancelStatusNow(object args)
		{
			try
			{
				PFGTRADEAPI.teltabexAckBackType msgType = (PFGTRADEAPI.teltabexAckBackType)(args as ArrayList)[0];
				string exchangeOrderNumber = (string)(args as ArrayList)[1];
				string userOrderNumber = (string)(args as ArrayList)[2];
				string modifyOrderNumber = (string)(args as ArrayList)[3];
				string description = (string)(args as ArrayList)[4];
				string accountNumber = (string)(args as ArrayList)[5];
				string quantity = (string)(args as ArrayList)[6];
				PFGTRADEAPI.teltabexTradeSide tradeSide = (PFGTRADEAPI.teltabexTradeSide)(args as ArrayList)[7];
				string price = (string)(args as ArrayList)[8];
				// Index 9 holds the trade time, which this handler does not read.
				string message = (string)(args as ArrayList)[10];
				string oType = (string)(args as ArrayList)[11];

				if (Globals.TraceSwitch.Order)
				Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnCancelStatusNow: msgType=" + msgType + " exchangeOrderNumber='" + exchangeOrderNumber + "' userOrderNumber='" + userOrderNumber + "' modifyOrderNumber='" + modifyOrderNumber + "' description='" + description + "' message='" + message + "' tradeSide=" + tradeSide + " quantity='" + quantity + "' price='" + price + "' accountNumber='" + accountNumber + " oType='" + oType + "'");
				Account account = adapter.connection.Accounts.FindByName(accountNumber);
				if (account == null)
				{
					LogEventArgs.ProcessEventArgs(new LogEventArgs("Unknown account '" + accountNumber + "' for order '" + exchangeOrderNumber + "'", LogLevel.Error));
					return;
				}

				// Substring skips accountNumber.Length + 1 characters, cutting off the account
				// number and one separator character. For account 'ACC', the number 'ACC-42' gives
				// '42'. A number shorter than that throws, and the catch below logs it.
				Order order = account.Orders.FindByOrderId(exchangeOrderNumber.Substring(accountNumber.Length + 1));
				if (order == null)
					order = account.Orders.FindByOrderId(userOrderNumber.Substring(accountNumber.Length + 1));
				if (order == null)
				{
					LogEventArgs.ProcessEventArgs(new LogEventArgs("Unknown order '" + userOrderNumber + "'/'" + exchangeOrderNumber + "'", LogLevel.Error));
					return;
				}

				// A PendingChange argument set held in AdapterLink means a change request is
				// outstanding. The cancel report is dropped and the order keeps its state.
				if (order.AdapterLink is OrderStatusEventArgs && (order.AdapterLink as OrderStatusEventArgs).OrderState == OrderState.PendingChange)
					return;
				adapter.connection.ProcessEventArgs(new OrderStatusEventArgs(order, ErrorCode.NoError, string.Empty, order.OrderId, order.LimitPrice, order.StopPrice, order.Quantity, order.AvgFillPrice, order.Filled, OrderState.Cancelled, adapter.connection.Now));
			}
			catch (Exception exception)
			{
				// Any failure, such as a bad cast or an order number too short to strip, is logged
				// and the callback is dropped.
				LogEventArgs.ProcessEventArgs(new LogEventArgs("Teltabex.Callback.OnCancelStatusNow: " + exception.Message, LogLevel.Error));
			}
		}

		public void OnConnectionStatusChanged(ref PFGTRADEAPI.teltabexConnectionState status)
		{
			Globals.SynchronizeInvoke.AsyncInvoke(new WorkerArgs1(this.OnConnectionStatusChangedNow), new object[]{status});
		}

		/// <summary>
		/// Copies the five fill values in order and queues OnFillMessageNow, which reads them back
		/// by the same indexes.
		/// </summary>
		public void OnFillMessage(ref string fillID, ref string fillQuantity, ref string price, ref string orderNumber, ref string account)
		{
			ArrayList args = new ArrayList();

			args.Add(fillID);
			args.Add(fillQuantity);
			args.Add(price);
			args.Add(orderNumber);
			args.Add(account);
			Globals.SynchronizeInvoke.AsyncInvoke(new WorkerArgs1(this.OnFillMessageNow), new object[]{args});
		}

		/// <summary>
		/// Applies one live fill. If needed it moves the order through Accepted and Working, then
		/// raises the fill state and a new execution, then updates the position kept in
		/// account2Executions. Failures to parse the quantity or price are traced and drop the fill
		/// without any event.
		/// </summary>
		public void OnFillMessageNow(object args)
		{
			try
			{
				string fillID = (string)(args as ArrayList)[0];
				string fillQuantity = (string)(args as ArrayList)[1];
				string price = (string)(args as ArrayList)[2];
				string orderNumber = (string)(args as ArrayList)[3];
				string account = (string)(args as ArrayList)[4];

				if (Globals.TraceSwitch.Order)
				Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnFillMessageNow: fillID='" + fillID + "' fillQuantity='" + fillQuantity + "' price='" + price + "' orderNumber='" + orderNumber + "' accountNumber='" + account + "'");

				// Fill ids that begin with five zeros are traced and skipped, so no state,
				// execution or position change follows from them.
				if (fillID.Length >= 5 && fillID.Substring(0, 5) == "00000")
				{
					Trace.WriteLine("WARNING: fill='" + fillID + "' ignored");
					return;
				}

				Account acct = adapter.connection.Accounts.FindByName(account);
				if (acct == null)
				{
					LogEventArgs.ProcessEventArgs(new LogEventArgs("Unknown account '" + account + "' for execution '" + fillID + "'", LogLevel.Error));
					return;
				}

				// The order id is the order number without the account prefix, as in the cancel
				// handler. An unknown order is logged and the fill is dropped.
				Order order = acct.Orders.FindByOrderId(orderNumber.Substring(account.Length + 1), true);
				if (order == null)
				{
					LogEventArgs.ProcessEventArgs(new LogEventArgs("Unknown order '" + orderNumber + "'", LogLevel.Error));
					return;
				}

				// Commodities are keyed by the part of the instrument's provider name before the
				// first '|'. The commodity-line branch of OnRefreshDataNow reads the part after it
				// as the digits value.
				Adapter.Commodity commodity = (Adapter.Commodity)adapter.commodities[order.Instrument.MasterInstrument.GetProviderName(Provider.Provider1).Split('|')[0]];
				if (commodity == null)
				{
					LogEventArgs.ProcessEventArgs(new LogEventArgs("Unable to process fill: Unknown instrument '" + order.Instrument.MasterInstrument + "'", LogLevel.Error));
					return;
				}

				double	qtyFilled	= 0;
				try
				{
					// For currency instruments the quantity is multiplied by 10000, as in the
					// other quantity parses of this class, so a reported 1.5 becomes 15000.
					qtyFilled = Convert.ToDouble(fillQuantity, CultureInfo.InvariantCulture);
					if (order.Instrument.MasterInstrument.InstrumentType == InstrumentType.Currency)
						qtyFilled *= 10000f;
				}
				catch (Exception exception)
				{
					Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnFillMessageNow: fillQuantity='" + fillQuantity + "':" + exception.Message);
					return;
				}

				double	fillPrice	= 0;
				try
				{
					// The price text is converted through the commodity, with the flag set to
					// false as in the average fill price parse of the order lines.
					fillPrice = commodity.ToDouble(order.Instrument, price, false);
				}
				catch (Exception exception)
				{
					Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnFillMessageNow: price='" + price + "':" + exception.Message);
					return;
				}

				// Start from the order's current values. The loop below may replace them with the
				// values the order had before its latest pending request.
				double limitPrice = order.LimitPrice;
				double stopPrice = order.StopPrice;

				int quantity = order.Quantity;

				// The history is walked from newest to oldest and stops at the first
				// PendingCancel, PendingChange or PendingSubmit entry. The entry just before it
				// supplies limit, stop and quantity. Example: history Working(limit 100),
				// PendingChange(limit 101) yields limit 100.
				for (int i = order.History.Count - 1; i >= 0; i--)
				{
					if (((OrderStatusEventArgs)order.History[i]).OrderState == OrderState.PendingCancel)
					{
						limitPrice = ((OrderStatusEventArgs)order.History[i - 1]).LimitPrice;
						stopPrice = ((OrderStatusEventArgs)order.History[i - 1]).StopPrice;
						quantity = ((OrderStatusEventArgs)order.History[i - 1]).Quantity;
						break;
					}
					else if (((OrderStatusEventArgs)order.History[i]).OrderState == OrderState.PendingChange)
					{
						limitPrice = ((OrderStatusEventArgs)order.History[i - 1]).LimitPrice;
						stopPrice = ((OrderStatusEventArgs)order.History[i - 1]).StopPrice;
						quantity = ((OrderStatusEventArgs)order.History[i - 1]).Quantity;
						break;
					}
					else if (((OrderStatusEventArgs)order.History[i]).OrderState == OrderState.PendingSubmit)
					{
						limitPrice = ((OrderStatusEventArgs)order.History[i - 1]).LimitPrice;
						stopPrice = ((OrderStatusEventArgs)order.History[i - 1]).StopPrice;
						quantity = ((OrderStatusEventArgs)order.History[i - 1]).Quantity;
						break;
					}
				}

				// The two checks run one after the other. An order still PendingSubmit or
				// PendingChange first gets Accepted, and if that event leaves the order Accepted,
				// the second check then adds Working, so the fill is applied to a working order.
				if (order.OrderState == OrderState.PendingSubmit || order.OrderState == OrderState.PendingChange)
					adapter.connection.ProcessEventArgs(new OrderStatusEventArgs(order, ErrorCode.NoError, string.Empty, order.OrderId, limitPrice, stopPrice, quantity, order.AvgFillPrice, order.Filled, OrderState.Accepted, adapter.connection.Now));

				if (order.OrderState == OrderState.Accepted)
					adapter.connection.ProcessEventArgs(new OrderStatusEventArgs(order, ErrorCode.NoError, string.Empty, order.OrderId, limitPrice, stopPrice, quantity, order.AvgFillPrice, order.Filled, OrderState.Working, adapter.connection.Now));

				// Weighted average of the earlier fills and this one. With 2 filled at 100 and a
				// new fill of 3 at 105, (2*100 + 3*105) / 5 = 103.
				double	avgFillPrice	= ((order.Filled * order.AvgFillPrice) + (qtyFilled * fillPrice)) / (order.Filled + qtyFilled);
				int		filled			= order.Filled + (int)qtyFilled;
				// The new filled count is compared with order.Quantity, not with the pre-request
				// quantity found above. With 5 filled of 5 the state is Filled, and with 4 of 5 it
				// is PartFilled.
				OrderState	state		= filled < order.Quantity ? OrderState.PartFilled : OrderState.Filled;
				adapter.connection.ProcessEventArgs(new OrderStatusEventArgs(order, ErrorCode.NoError, string.Empty, order.OrderId, limitPrice, stopPrice, quantity, avgFillPrice, filled, state, adapter.connection.Now));
				// The execution is Long for Buy and BuyToCover orders and Short for every other
				// action. It carries fillID so the lookup right after can find it on the account.
				adapter.connection.ProcessEventArgs(new ExecutionUpdateEventArgs(adapter.connection, ErrorCode.NoError, string.Empty, Operation.Insert, fillID, acct, order.Instrument, order.Instrument.Exchange, adapter.connection.Now, order.OrderAction == Action.Buy || order.OrderAction == Action.BuyToCover ? MarketPosition.Long : MarketPosition.Short, order.OrderId, (int)qtyFilled, fillPrice, false));

				Execution execution = acct.Executions.FindByExecId(fillID);
				Trace.Assert(execution != null, "fillID='" + fillID);

				ExecutionCollection executions	= null;
				// Only the table lookup and insert are locked. A collection is created the first
				// time an account has a fill or an overnight position.
				lock (account2Executions)
				{
					executions = (ExecutionCollection)account2Executions[acct.Name];
					if (executions == null)
						account2Executions.Add(acct.Name, executions = new ExecutionCollection());
				}

				// The position is read before and after the execution is added, so that the change
				// can be classified as remove, insert or update.
				Position position = executions.Positions.FindByInstrument(execution.Instrument);
				executions.Add(execution);
				Position position2 = executions.Positions.FindByInstrument(execution.Instrument);

				// A position that is flat or missing after the fill is removed. One that was flat
				// or missing before is inserted. Otherwise the existing position is updated.
				// Example: long 2 plus a sell fill of 2 leaves quantity 0, which raises Remove.
				if (position2 == null || position2.Quantity == 0)
					adapter.connection.ProcessEventArgs(new PositionUpdateEventArgs(adapter.connection, ErrorCode.NoError, string.Empty, Operation.Remove, acct, execution.Instrument, MarketPosition.Flat, 0, execution.Instrument.MasterInstrument.Currency, 0));
				else if (position == null || position.Quantity == 0)
					adapter.connection.ProcessEventArgs(new PositionUpdateEventArgs(adapter.connection, ErrorCode.NoError, string.Empty, Operation.Insert, acct, position2.Instrument, position2.MarketPosition, position2.Quantity, position2.Currency, position2.AvgPrice));
				else
					adapter.connection.ProcessEventArgs(new PositionUpdateEventArgs(adapter.connection, ErrorCode.NoError, string.Empty, Operation.Update, acct, position2.Instrument, position2.MarketPosition, position2.Quantity, position2.Currency, position2.AvgPrice));
			}
			catch (Exception exception)
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs("Teltabex.Callback.OnFillMessageNow: " + exception.Message, LogLevel.Error));
			}
		}

		/// <summary>
		/// Each chunk is passed on as it arrives. OnHistoricQuotesNow joins the chunks until it
		/// sees the end marker.
		/// </summary>
		public void OnHistoricQuotes(ref string msg)
		{
			// waits for each chunk: Mono's BeginInvoke may run queued calls out of order
			Globals.SynchronizeInvoke.Invoke(new WorkerArgs1(OnHistoricQuotesNow), new object[]{msg});
		}

		/// <summary>
		/// Buffers chunks for the request in adapter.requestedBars, and drops chunks when no
		/// request is outstanding. When the buffer ends with the end marker, it parses the buffered
		/// minute or day lines, or for tick requests the adapter's tick file. The bars are filtered
		/// to the request's date range, then the request is completed with one insert event.
		/// </summary>
		public void OnHistoricQuotesNow(object msg)
		{
			try
			{
				if (Globals.TraceSwitch.Bars)
					Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnHistoricQuotesNow: " + (string)msg);
				if (adapter.requestedBars == null)
					return;

				barsBuffer.Append(((string)msg).Replace("\r", string.Empty));
				// The buffer must be longer than six characters before the last six are read. The
				// chunk that completes the request must end with '!END!' and a newline once
				// carriage returns are removed.
				if (barsBuffer.Length > 6 && barsBuffer[barsBuffer.Length - 6] == '!' && barsBuffer[barsBuffer.Length - 5] == 'E' && barsBuffer[barsBuffer.Length - 4] == 'N' && barsBuffer[barsBuffer.Length - 3] == 'D' && barsBuffer[barsBuffer.Length - 2] == '!' && barsBuffer[barsBuffer.Length - 1] == '\n')
				{
					if (adapter.requestedBars.Period.Id != PeriodType.Tick)
						foreach (string line in barsBuffer.ToString().Split('\n'))
						{
							string[] fields = line.Split(msgSeparator);
							if (Globals.TraceSwitch.Bars)
								Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnHistoricQuotesNow.Minute: '" + line + "'");
							// A bar line needs six comma fields. The time is first, then four
							// prices passed in order to Bars.Add, then the volume. Empty lines and
							// the start and end marker lines are skipped.
							if (fields.Length == 6 && fields[0].Length > 0 && fields[0] != "!START!" && fields[0] != "!END!")
							{
								try{
									double vol = Convert.ToDouble(fields[5], CultureInfo.InvariantCulture);
									// A zero volume drops the bar for day requests. For intraday
									// requests the volume is raised to 1 and the bar is kept.
									if (vol == 0)
									{
										if (adapter.requestedBars.Period.Id == PeriodType.Day)
											continue;
										else
											vol = 1;
									}

									if (adapter.requestedBars.Instrument.MasterInstrument.InstrumentType == InstrumentType.Currency)
										vol = vol * 10000;

									// fields[0] is read by position: year at 1-4, month 5-6, day
									// 7-8, hour 10-11, minute 12-13. For intraday requests the
									// full time (the bar's start in Central time) is converted
									// from Est, shifted by one hour, and moved to the bar's end
									// by one minute. Day requests keep only the date part.
									DateTime time = adapter.requestedBars.Period.Id != PeriodType.Day ? SimpleTimeZone.Est.ToUniversalTime(new DateTime(Convert.ToInt32(fields[0].Substring(1, 4)), Convert.ToInt32(fields[0].Substring(5, 2)), Convert.ToInt32(fields[0].Substring(7, 2)), Convert.ToInt32(fields[0].Substring(10, 2)), Convert.ToInt32(fields[0].Substring(12, 2)), 0)).ToLocalTime().AddHours(1).AddMinutes(1) : new DateTime(Convert.ToInt32(fields[0].Substring(1, 4)), Convert.ToInt32(fields[0].Substring(5, 2)), Convert.ToInt32(fields[0].Substring(7, 2)));

									// Bars outside the request's From and To dates are skipped.
									// Both bounds compare whole dates and are inclusive.
									if (time.Date < adapter.requestedBars.From.Date || adapter.requestedBars.To.Date < time.Date)
										continue;

									// All four prices are converted through the request's
									// commodity, with the flag set to true.
									adapter.requestedBars.Add(adapter.requestedBarsCommodity.ToDouble(adapter.requestedBars.Instrument, fields[1], true), adapter.requestedBarsCommodity.ToDouble(adapter.requestedBars.Instrument, fields[2], true), adapter.requestedBarsCommodity.ToDouble(adapter.requestedBars.Instrument, fields[3], true), adapter.requestedBarsCommodity.ToDouble(adapter.requestedBars.Instrument, fields[4], true), time, (int)vol, 0, false);
								}
								catch (Exception exception)
								{
									// A bad line is logged and skipped, and the remaining lines of
									// the buffer are still processed.
									LogEventArgs.ProcessEventArgs(new LogEventArgs("Teltabex.Callback.OnHistoricQuotesNow: line='" + line + "': " + exception.Message, LogLevel.Error));
								}
							}
						}
					else
						using (StreamReader reader = new StreamReader(adapter.tickFileName))
						{
							string data = null;
							while ((data = reader.ReadLine()) != null)
								foreach (string dat in data.Split(tickSeparator))
								{
									if (dat.Length == 0)
										continue;

									string[] fields = dat.Split(msgSeparator);
									// A tick record must have four fields, and its first field
									// must start with 'T'. Other records are skipped.
									if (fields.Length != 4 || fields[0].Length < 1 || fields[0][0] != 'T')
										continue;

									try
									{
										// fields[3] is read by position: a two-digit year at 0-1
										// added to 2000, then month, day, hour, minute and second
										// in the following pairs. The time is converted from the
										// SimpleTimeZone.CstNdst zone to local time.
										DateTime	entry	= SimpleTimeZone.CstNdst.ToUniversalTime(new DateTime(2000 + Convert.ToInt32(fields[3].Substring(0, 2)), Convert.ToInt32(fields[3].Substring(2, 2)), Convert.ToInt32(fields[3].Substring(4, 2)), Convert.ToInt32(fields[3].Substring(6, 2)), Convert.ToInt32(fields[3].Substring(8, 2)), Convert.ToInt32(fields[3].Substring(10, 2)))).ToLocalTime();
										double		price	= adapter.requestedBarsCommodity.ToDouble(adapter.requestedBars.Instrument, fields[1], true);
										double		vol		= Convert.ToDouble(fields[2], CultureInfo.InvariantCulture);
										// Ticks with zero volume, or with a date outside the
										// request range, are skipped.
										if (vol == 0 || (entry.Date < adapter.requestedBars.From.Date || adapter.requestedBars.To.Date < entry.Date))
											continue;

										if (adapter.requestedBars.Instrument.MasterInstrument.InstrumentType == InstrumentType.Currency)
											vol = vol * 10000;

										// Each tick becomes a bar whose four prices all equal the
										// trade price.
										adapter.requestedBars.Add(price, price, price, price, entry, (int)vol, 0, false);
									}
									catch (Exception exception)
									{
										LogEventArgs.ProcessEventArgs(new LogEventArgs("Teltabex.Callback.OnHistoricQuotesNow: line='" + data + "': " + exception.Message, LogLevel.Error));
									}
								}
						}

					// The buffer is replaced, so the next request starts with empty text.
					barsBuffer = new StringBuilder();

					{
						// The request fields are cleared before the event is raised, so the
						// completed request no longer counts as outstanding while listeners run.
						Bars bars = adapter.requestedBars;
						adapter.requestedBars = null;
						adapter.requestedBarsCommodity = null;

						VeltaLia.Gui.Globals.Progress.Terminate();

						// The insert event spans every bar from index 0 to Count - 1. With no
						// bars, the last index passed is -1.
						Bars.ProcessEventArgs(new BarUpdateEventArgs(ErrorCode.NoError, string.Empty, Operation.Insert, bars, 0, bars.Count - 1));
					}
				}
			}
			catch (Exception exception)
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs("Teltabex.Callback.OnHistoricQuotesNow: " + exception.Message, LogLevel.Error));
			}
		}

		public void OnLastError(ref short errorNumber, ref string errorMessage)
		{
			// The short error number and the message are boxed into two arguments for
			// OnLastErrorNow.
			Globals.SynchronizeInvoke.AsyncInvoke(new WorkerArgs2(this.OnLastErrorNow), new object[]{errorNumber, errorMessage});
		}

		/// <summary>
		/// Handles an error reported by the API. Outside login, errors are only logged. During
		/// login, the listed connect errors retry the quotes logon, and any other error ends the
		/// login as failed.
		/// </summary>
		public void OnLastErrorNow(object errorNumber, object errorMessage)
		{
			try
			{
				if (Globals.TraceSwitch.Connect)
				Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnLastErrorNow: errorMessage='" + errorMessage + "' errorNumber=" + (short)errorNumber);
				// Error -7 is ignored while the adapter is disconnecting or the connection is
				// already Disconnected. In any other state it is handled like other errors.
				if (adapter.disconnecting || adapter.connection.Status == ConnectionStatus.Disconnected)
				{
					if ((short)errorNumber == -7)
						return;
				}
				
				if (adapter.connection.Status == ConnectionStatus.Connecting)
				{
					// During login the four listed numbers restart the quotes timer at 500 ms
					// instead of failing. Because tryQuotesServer is decremented first, the 501st
					// such error falls through to the failure below.
					if ((short)errorNumber == 11001 || (short)errorNumber == 10057 || (short)errorNumber == 10060 || (short)errorNumber == 10061)
					{
						if (--tryQuotesServer >= 0)
						{
							if (Globals.TraceSwitch.Connect)
							Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnLastErrorNow: retrying quotes server (" + tryQuotesServer + ")");
							timerQuotesServer.Interval = timerQuotesServerIncrement;
							timerQuotesServer.Start();
							return;
						}
					}
					
					
					// Any other login error, or a listed one after the retries are used up, stops
					// both timers and decrements the adapter's active connection count. It then
					// reports LoginFailed, with the message text followed by the number in
					// parentheses.
					timerQuotesServer.Stop();
					timerRefreshServer.Stop();
					Adapter.activeConnections--;
					adapter.connection.ProcessEventArgs(new ConnectionStatusEventArgs(adapter.connection, ErrorCode.LoginFailed, (string)errorMessage + " (" + (short)errorNumber + ")", ConnectionStatus.Disconnected, ConnectionStatus.Disconnected));
				}
				else
					LogEventArgs.ProcessEventArgs(new LogEventArgs((string)errorMessage + " (" + (short)errorNumber + ")", LogLevel.Error));
			}
			catch (Exception exception)
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs("Teltabex.Callback.OnLastErrorNow: " + exception.Message, LogLevel.Error));
			}
		}

		/// <summary>
		/// Copies the thirteen values and replaces null strings with empty ones, so the handler can
		/// call Substring, ToLower and Trim on them. Then queues OnOrderStatusNow. The index order
		/// here must match the reads there.
		/// </summary>
		public void OnOrderStatus(ref PFGTRADEAPI.teltabexAckBackType msgType, ref string exchangeOrderNumber, ref string userOrderNumber, ref PFGTRADEAPI.teltabexTradeSide tradeSide, ref string quantity, ref string description, ref string price, ref string accountNumber, ref string quantityRemaining, ref string tradeTime, ref string oType, ref string message, ref string timeInForce)
		{
			ArrayList args = new ArrayList();

			args.Add(msgType);
			args.Add(exchangeOrderNumber == null ? string.Empty : exchangeOrderNumber);
			args.Add(userOrderNumber == null ? string.Empty : userOrderNumber);
			args.Add(tradeSide);
			args.Add(quantity == null ? string.Empty : quantity);
			args.Add(description == null ? string.Empty : description);
			args.Add(price == null ? string.Empty : price);
			args.Add(accountNumber == null ? string.Empty : accountNumber);
			args.Add(quantityRemaining == null ? string.Empty : quantityRemaining);
			args.Add(tradeTime == null ? string.Empty : tradeTime);
			args.Add(oType == null ? string.Empty : oType);
			args.Add(message == null ? string.Empty : message);
			args.Add(timeInForce == null ? string.Empty : timeInForce);
			Globals.SynchronizeInvoke.AsyncInvoke(new WorkerArgs1(this.OnOrderStatusNow), new object[]{args});
		}

		/// <summary>
		/// Maps one order acknowledgement to an order state. An unknown order is created only from
		/// a broker accept, and that accept then just stores the exchange id. Other types map to
		/// Accepted, Working, Rejected or Cancelled. Pending cancels, and failed cancel or change
		/// requests, get special handling. The order is stepped through Accepted and Working before
		/// a later state is applied.
		/// </summary>
		public void OnOrderStatusNow(object args)
		{
			try
			{
				PFGTRADEAPI.teltabexAckBackType msgType = (PFGTRADEAPI.teltabexAckBackType)(args as ArrayList)[0];
				string exchangeOrderNumber = (string)(args as ArrayList)[1];
				string userOrderNumber = (string)(args as ArrayList)[2];
				PFGTRADEAPI.teltabexTradeSide tradeSide = (PFGTRADEAPI.teltabexTradeSide)(args as ArrayList)[3];
				string quantity = (string)(args as ArrayList)[4];
				string description = (string)(args as ArrayList)[5];
				string price = (string)(args as ArrayList)[6];
				string accountNumber = (string)(args as ArrayList)[7];
				string quantityRemaining = (string)(args as ArrayList)[8];
				string tradeTime = (string)(args as ArrayList)[9];
				string oType = (string)(args as ArrayList)[10];
				string message = (string)(args as ArrayList)[11];
				string timeInForce = (string)(args as ArrayList)[12];

				if (Globals.TraceSwitch.Order)
					Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnOrderStatusNow: msgType=" + msgType + " exchangeOrderNumber='" + exchangeOrderNumber + "' userOrderNumber='" + userOrderNumber + "' tradeSide=" + tradeSide + " quantity='" + quantity + "' description='" + description + "' price='" + price + "' accountNumber='" + accountNumber + "' quantityRemaining='" + quantityRemaining + "' tradeTime='" + tradeTime + "' oType='" + oType + "' message='" + message + "' timeInForce='" + timeInForce + "'");

				// A message of 'unfill!' in any letter case raises an alert telling the user to
				// reconnect and check the position with the broker. Nothing else is changed.
				if (message.ToLower() == "unfill!")
				{
					if (Globals.TraceSwitch.Order)
						Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnOrderStatusNow: WARNING: trade busted");
					LogEventArgs.ProcessEventArgs(new LogEventArgs("Your broker reported a busted trade. You must disconnect/reconnect " + Globals.ProductName + " to synchronize and contact your broker to verify your actual position.", LogLevel.Alert, LogCategory.Order));
					return;
				}

				Adapter.Commodity commodity = null;

				Account account = adapter.connection.Accounts.FindByName(accountNumber);
				if (account == null)
				{
					LogEventArgs.ProcessEventArgs(new LogEventArgs("Unknown account '" + accountNumber + "' for order '" + exchangeOrderNumber + "'", LogLevel.Error));
					return;
				}

				// As in the cancel handler, the exchange number is tried first and the user number
				// second, each without the account prefix.
				Order order = account.Orders.FindByOrderId(exchangeOrderNumber.Substring(accountNumber.Length + 1), true);
				if (order == null)
					order = account.Orders.FindByOrderId(userOrderNumber.Substring(accountNumber.Length + 1), true);
				if (order == null)
				{
					// An unknown order is built only from a broker accept. Any other message type
					// for it is logged and dropped.
					if (msgType != PFGTRADEAPI.teltabexAckBackType.teltabexBrokerAccept)
					{
						LogEventArgs.ProcessEventArgs(new LogEventArgs("Unknown order '" + userOrderNumber + "'/'" + exchangeOrderNumber + "'", LogLevel.Error));
						return;
					}

					Instrument instrument			= adapter.ToInstrument(description);
					if (instrument == null)
					{
						LogEventArgs.ProcessEventArgs(new LogEventArgs("Unknown instrument '" + description + "'", LogLevel.Error));
						return;
					}

					commodity = (Adapter.Commodity)adapter.commodities[instrument.MasterInstrument.GetProviderName(Provider.Provider1).Split('|')[0]];
					if (commodity == null)
					{
						LogEventArgs.ProcessEventArgs(new LogEventArgs("Unknown commodity '" + instrument.MasterInstrument.Name + "'", LogLevel.Error));
						return;
					}

					// A time in force of DAY, in any letter case, gives Day, and anything else
					// gives Gtc. A trade side value of 0 is Buy and any other value is Sell.
					TimeInForce tif	= timeInForce.ToUpper() == "DAY" ? TimeInForce.Day : TimeInForce.Gtc;
					Action		action	= (int)tradeSide == 0 ? Action.Buy : Action.Sell;
					OrderType	type	= OrderType.Unknown;
					// The order type text must match one of four exact words after trimming. Any
					// other text logs an error and creates no order.
					if (oType.Trim() == "MARKET")
						type = OrderType.Market;
					else if (oType.Trim() == "LIMIT")
						type = OrderType.Limit;
					else if (oType.Trim() == "STOP")
						type = OrderType.Stop;
					else if (oType.Trim() == "STOP / LIMIT")
						type = OrderType.StopLimit;
					else
					{
						LogEventArgs.ProcessEventArgs(new LogEventArgs("Unknown order type '" + oType.Trim() + "'", LogLevel.Error));
						return;
					}

					double	quantFloat		= 0;
					try
					{
						quantFloat = Convert.ToDouble(quantity.Trim(), CultureInfo.InvariantCulture);
						if (instrument.MasterInstrument.InstrumentType == InstrumentType.Currency)
							quantFloat = quantFloat * 10000;
					}
					catch (Exception exception)
					{
						Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnOrderStatus: quantity='" + quantity.Trim() + "':" + exception.Message);
						return;
					}

					double	qtyRemainingf	= 0;
					try
					{
						// quantityRemaining is turned into the filled count. With quantity 10 and
						// 4 remaining, qtyRemainingf becomes 6. An empty value leaves it at 0.
						if (quantityRemaining.Length > 0)
						{
							qtyRemainingf	= Convert.ToDouble(quantityRemaining.Trim(), CultureInfo.InvariantCulture);
							if (instrument.MasterInstrument.InstrumentType == InstrumentType.Currency)
								qtyRemainingf = qtyRemainingf * 10000;
							qtyRemainingf	= quantFloat - qtyRemainingf;
						}
					}
					catch (Exception exception)
					{
						Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnOrderStatus: quantityRemaining='" + quantityRemaining.Trim() + "':" + exception.Message);
						return;
					}

					
					double	limitPrice	= 0;
					double	stopPrice	= 0;
					// price holds one value, or two split by '/'. The first is the limit for Limit
					// orders and the stop for Stop and StopLimit orders, and the second is the
					// StopLimit limit. Example: '1250/1245' on a StopLimit gives stop 1250 and
					// limit 1245. Market orders keep both at 0, and a part that fails to parse
					// stays 0.
					if (price.Trim().Length > 0)
					{
						double sp	= 0;
						double lmt	= 0;
						string[] prices = price.Trim().Split('/');
						if (prices.Length > 0)
							try{
								sp	= commodity.ToDouble(instrument, prices[0].Trim(), true);
							}
							catch (Exception exception)
							{
								Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnOrderStatus: prices[0]='" + prices[0].Trim() + "':" + exception.Message);
							}

						if (prices.Length > 1)
							try{
								lmt		= commodity.ToDouble(instrument, prices[1].Trim(), true);
							}
							catch (Exception exception)
							{
								Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnOrderStatus: prices[1]='" + prices[1].Trim() + "':" + exception.Message);
							}

						if (type == OrderType.Limit)
							limitPrice	= sp;
						else if (type == OrderType.Stop)
							stopPrice	= sp;
						else if (type == OrderType.StopLimit)
						{
							limitPrice	= lmt;
							stopPrice	= sp;
						}
					}
					
					// The order is created as PendingSubmit with the stripped exchange number as
					// its id. The teltabexBrokerAccept branch below then returns without raising a
					// state.
					order = account.CreateOrder(instrument, action, type, tif, (int)quantFloat, limitPrice, stopPrice, (int)qtyRemainingf, 0, OrderState.PendingSubmit, exchangeOrderNumber.Substring(accountNumber.Length + 1), string.Empty, null, null, true, string.Empty, null, false);
				}

				// The commodity is looked up from the order's own instrument, so it is also set
				// for orders that already existed before this message.
				commodity = (Adapter.Commodity)adapter.commodities[order.Instrument.MasterInstrument.GetProviderName(Provider.Provider1).Split('|')[0]];
				if (commodity == null)
				{
					LogEventArgs.ProcessEventArgs(new LogEventArgs("Unable to process order status: Unknown instrument '" + order.Instrument.MasterInstrument + "'", LogLevel.Error));
					return;
				}

				// Every state event below uses the stripped exchange number as the order id, which
				// can differ from order.OrderId after a change.
				string		orderId		= exchangeOrderNumber.Substring(accountNumber.Length + 1);
				OrderState	ordState	= order.OrderState;
				// A broker accept only records the exchange id on the order and raises no state
				// event.
				if (msgType == PFGTRADEAPI.teltabexAckBackType.teltabexBrokerAccept)
				{
					order.OrderId = orderId;
					return;
				}
				else if (msgType == PFGTRADEAPI.teltabexAckBackType.teltabexBrokerComplete)
					ordState = OrderState.Accepted;
				else if (msgType == PFGTRADEAPI.teltabexAckBackType.teltabexBrokerModify)
					ordState = OrderState.Working;
				else if (msgType == PFGTRADEAPI.teltabexAckBackType.teltabexBrokerReject)
					ordState = OrderState.Rejected;
				else if (msgType == PFGTRADEAPI.teltabexAckBackType.teltabexBrokerCancel)
					ordState = OrderState.Cancelled;
				else if (msgType == PFGTRADEAPI.teltabexAckBackType.teltabexBrokerModifyReject)
					ordState = OrderState.Rejected;
				else if (msgType == PFGTRADEAPI.teltabexAckBackType.teltabexErrorRejectedtoexchange)
					return;
				else
				{
					// Any acknowledgement type not listed above is logged and leaves the order
					// unchanged.
					LogEventArgs.ProcessEventArgs(new LogEventArgs("Unknown order state '" + msgType + "' for order '" + exchangeOrderNumber + "'", LogLevel.Error));
					return;
				}

				// While a cancel is pending, only Cancelled or Rejected replace the state. For
				// example, a Working report leaves the order in PendingCancel.
				if (order.OrderState == OrderState.PendingCancel && ordState != OrderState.Cancelled && ordState != OrderState.Rejected)
					ordState = order.OrderState;

				// A reject for an order that is already Rejected, or for one that is already
				// Filled, is dropped.
				if (ordState == OrderState.Rejected)
				{
					if (order.OrderState == ordState)
						return;
					
					if (order.OrderState == OrderState.Filled)
					{
						if (Globals.TraceSwitch.Order)
							Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnOrderStatusNow: WARNING: ignored teltabexBrokerReject since order is filled. " + order);
						return;
					}

					// The defaults describe a rejected order: BrokerOrderError, the current values
					// and the Rejected state. The loop below turns the reject into a failed cancel
					// or change when the latest pending entry in the history is one of those.
					ErrorCode				error				= ErrorCode.BrokerOrderError;
					double					limitPrice			= order.LimitPrice;
					double					stopPrice			= order.StopPrice;
					int						orderQuantity		= order.Quantity;
					OrderState				state				= order.OrderState;
					string					id					= orderId;
					bool					changeState			= true;

					// The history is walked from newest to oldest and stops at the first
					// PendingCancel or PendingChange. The entry before it gives the prices,
					// quantity and state to return to, and changeState = false keeps that state
					// instead of Rejected. A failed change also restores the earlier order id and
					// clears AdapterLink, which holds the requested values.
					for (int i = order.History.Count - 1; i >= 0; i--)
					{
						if (((OrderStatusEventArgs)order.History[i]).OrderState == OrderState.PendingCancel)
						{
							error			= ErrorCode.UnableToCancelOrder;
							limitPrice		= ((OrderStatusEventArgs)order.History[i - 1]).LimitPrice;
							stopPrice		= ((OrderStatusEventArgs)order.History[i - 1]).StopPrice;
							orderQuantity	= ((OrderStatusEventArgs)order.History[i - 1]).Quantity;
							state			= ((OrderStatusEventArgs)order.History[i - 1]).OrderState;
							changeState		= false;
							break;
						}
						else if (((OrderStatusEventArgs)order.History[i]).OrderState == OrderState.PendingChange)
						{
							error			= ErrorCode.UnableToChangeOrder;
							limitPrice		= ((OrderStatusEventArgs)order.History[i - 1]).LimitPrice;
							stopPrice		= ((OrderStatusEventArgs)order.History[i - 1]).StopPrice;
							orderQuantity	= ((OrderStatusEventArgs)order.History[i - 1]).Quantity;
							state			= ((OrderStatusEventArgs)order.History[i - 1]).OrderState;
							id				= ((OrderStatusEventArgs)order.History[i - 1]).OrderId;
							changeState		= false;
							order.AdapterLink = null;
							break;
						}
					}

					// The broker message is the error text in every reject case. Example: a
					// rejected change from limit 100 to 101 reports UnableToChangeOrder and puts
					// the order back at 100 in its earlier state.
					adapter.connection.ProcessEventArgs(new OrderStatusEventArgs(order, error, message, id, limitPrice, stopPrice, orderQuantity, order.AvgFillPrice, order.Filled, (changeState ? ordState : state), adapter.connection.Now));
					return;
				}
				
				// A modify acknowledgement that carries a different id while the order is
				// PendingChange is ignored.
				if (order.OrderId != orderId && msgType == PFGTRADEAPI.teltabexAckBackType.teltabexBrokerModify && order.OrderState == OrderState.PendingChange)
					return;

				// check if necessary to update order in GUI
				if (order.OrderState == ordState && order.OrderId == orderId)
					return;
						
				// The values sent with the new state default to the order's own. A pending change
				// held in AdapterLink supplies the requested limit, stop and quantity instead, and
				// AdapterLink is then cleared.
				double	lastLimitPrice	= order.LimitPrice;
				int		lastQuantity	= order.Quantity;
				double	lastStopPrice	= order.StopPrice;

				if (order.AdapterLink is OrderStatusEventArgs)
				{
					lastLimitPrice	= (order.AdapterLink as OrderStatusEventArgs).LimitPrice;
					lastQuantity	= (order.AdapterLink as OrderStatusEventArgs).Quantity;
					lastStopPrice	= (order.AdapterLink as OrderStatusEventArgs).StopPrice;
					order.AdapterLink = null;
				}

				// An order in PendingSubmit or PendingChange that moves to Working, PartFilled or
				// Filled first gets an Accepted event.
				if (order.OrderState == OrderState.PendingSubmit || order.OrderState == OrderState.PendingChange)
				{
					if (ordState == OrderState.Working || ordState == OrderState.PartFilled || ordState == OrderState.Filled)
						adapter.connection.ProcessEventArgs(new OrderStatusEventArgs(order, ErrorCode.NoError, string.Empty, orderId, lastLimitPrice, lastStopPrice, lastQuantity, order.AvgFillPrice, order.Filled, OrderState.Accepted, adapter.connection.Now));
				}

				// An Accepted order that moves to PartFilled or Filled also gets a Working event
				// before the final state.
				if (order.OrderState == OrderState.Accepted)
				{
					if (ordState == OrderState.PartFilled || ordState == OrderState.Filled)
						adapter.connection.ProcessEventArgs(new OrderStatusEventArgs(order, ErrorCode.NoError, string.Empty, orderId, lastLimitPrice, lastStopPrice, lastQuantity, order.AvgFillPrice, order.Filled, OrderState.Working, adapter.connection.Now));
				}

				// The final event carries the mapped state, the stripped exchange id and the
				// current fill values.
				adapter.connection.ProcessEventArgs(new OrderStatusEventArgs(order, ordState == OrderState.Rejected ? ErrorCode.BrokerOrderError : ErrorCode.NoError, ordState == OrderState.Rejected ? message : string.Empty, orderId, lastLimitPrice, lastStopPrice, lastQuantity, order.AvgFillPrice, order.Filled, ordState, adapter.connection.Now));
			}
			catch (Exception exception)
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs("Teltabex.Callback.OnOrderStatusNow: " + exception.Message, LogLevel.Error));
			}
		}

		public void OnQuotesConnectionStatusChanged(ref PFGTRADEAPI.teltabexConnectionState status)
		{
			// The connection state enum is boxed and queued for
			// OnQuotesConnectionStatusChangedNow.
			Globals.SynchronizeInvoke.AsyncInvoke(new WorkerArgs1(this.OnQuotesConnectionStatusChangedNow), new object[]{status});
		}

		/// <summary>
		/// Tracks the quotes link. Connected only sets quotesStatus; OnQuotesServerConnectedNow is
		/// the handler that calls EventuallyConnected. A drop while the adapter is not
		/// disconnecting and no price connect is in progress becomes ConnectionLost. That loss is
		/// reported as the price status while the trade status is kept. In every other case the
		/// link is set to Disconnected.
		/// </summary>
		public void OnQuotesConnectionStatusChangedNow(object status)
		{
			try
			{
				if (Globals.TraceSwitch.Connect) 
					Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnQuotesConnectionStatusChangedNow: " + (PFGTRADEAPI.teltabexConnectionState)status);

				if ((PFGTRADEAPI.teltabexConnectionState)status == PFGTRADEAPI.teltabexConnectionState.teltabexConnected)
				{
					quotesStatus = ConnectionStatus.Connected;
				}
				else if (!adapter.disconnecting && adapter.connection.PriceStatus != ConnectionStatus.Connecting)
				{
					quotesStatus = ConnectionStatus.ConnectionLost;
					if (adapter.connection.PriceStatus != quotesStatus)
						adapter.connection.ProcessEventArgs(new ConnectionStatusEventArgs(adapter.connection, ErrorCode.NoError, string.Empty, adapter.connection.Status, quotesStatus));
				}
				else
					quotesStatus = ConnectionStatus.Disconnected;
			}
			catch (Exception exception)
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs("Teltabex.Callback.OnQuotesConnectionStatusChangedNow: " + exception.Message, LogLevel.Error));
			}
		}

		public void OnQuotesRecievedData(ref string msg)
		{
			// The raw quote text is queued unchanged for OnQuotesRecievedDataNow.
			Globals.SynchronizeInvoke.AsyncInvoke(new WorkerArgs1(this.OnQuotesRecievedDataNow), new object[]{msg});
		}

		/// <summary>
		/// Parses a comma-separated quote for the feed stored under fields[0] in adapter.feeds.
		/// Messages with fewer than nine fields, or for symbols with no feed, are ignored. Level
		/// one values update the feed's marketData when they differ from what it holds. If the feed
		/// has marketDepth, five levels per side are rebuilt and applied as insert, update and
		/// remove events.
		/// </summary>
		public void OnQuotesRecievedDataNow(object msg)
		{
			try
			{
				if (Globals.TraceSwitch.Native)
					Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnQuotesRecievedDataNow: '" + (string)msg + "'");

				string[]	fields	= ((string)msg).Trim().Split(msgSeparator);
				if (fields.Length < 9)
					return;

				Adapter.Quotes quote = (Adapter.Quotes)adapter.feeds[fields[0]];
				if (quote == null)
					return;

				double value	= 0;
				double vol		= 0;
				DateTime tim	= adapter.connection.Now;

				// Field 27 holds the time by position: year 0-3, month 4-5, day 6-7, hour 9-10,
				// minute 12-13 and second 15-16, with the characters between them skipped. Without
				// that field, the connection's current time is used.
				if (fields.Length > 27)
					tim = SimpleTimeZone.CstNdst.ToUniversalTime(new DateTime(Convert.ToInt32(fields[27].Substring(0, 4)), Convert.ToInt32(fields[27].Substring(4, 2)), Convert.ToInt32(fields[27].Substring(6, 2)), Convert.ToInt32(fields[27].Substring(9, 2)), Convert.ToInt32(fields[27].Substring(12, 2)), Convert.ToInt32(fields[27].Substring(15, 2)))).ToLocalTime();

				if (quote.marketData != null)
				{
					if (Globals.TraceSwitch.MarketData)
						Trace.WriteLine ("(" + adapter.connection.Name + ") Teltabex.Callback.OnQuotesRecievedDataNow: " + (string)msg);

					// A message whose field 26 is SNAP reports only the last close from field 28
					// and then returns. The close is raised whenever that field is not empty.
					if (fields.Length > 26 && fields[26] == "SNAP")
					{
						if (fields.Length > 28 && fields[28].Length > 0)
						{
							try{
								value	= quote.ToDouble(fields[28]);
							}
							catch (Exception exception)
							{
								Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnQuotesRecievedDataNow: fields[28]='" + fields[28] + "' msg='" + msg + "':" + exception.Message);
							}
							adapter.connection.ProcessEventArgs(new MarketDataEventArgs(quote.marketData, ErrorCode.NoError, string.Empty, MarketDataType.LastClose, value, 0, tim));
						}
						return;
					}
					
					// A zero opening price is not reported, and an unchanged one is not sent
					// again.
					if (fields[1].Length > 0)
					{
						try{
							value	= quote.ToDouble(fields[1]);
						}
						catch (Exception exception)
						{
							Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnQuotesRecievedDataNow: fields[1]='" + fields[1] + "' msg='" + msg + "':" + exception.Message);
						}

						if (value != 0)
							if (quote.marketData.Opening == null || quote.marketData.Opening.Price != value)
								adapter.connection.ProcessEventArgs(new MarketDataEventArgs(quote.marketData, ErrorCode.NoError, string.Empty, MarketDataType.Opening, value, 0, tim));
					}

					if (fields[2].Length > 0)
					{
						try{
							value	= quote.ToDouble(fields[2]);
						}
						catch (Exception exception)
						{
							Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnQuotesRecievedDataNow: fields[2]='" + fields[2] + "' msg='" + msg + "':" + exception.Message);
						}

						// The daily high and low are sent only when the parsed value differs from
						// the stored one or none is stored yet.
						if (quote.marketData.DailyHigh == null || quote.marketData.DailyHigh.Price != value)
							adapter.connection.ProcessEventArgs(new MarketDataEventArgs(quote.marketData, ErrorCode.NoError, string.Empty, MarketDataType.DailyHigh, value, 0, tim));
					}

					if (fields[3].Length > 0)
					{
						try{
							value	= quote.ToDouble(fields[3]);
						}
						catch (Exception exception)
						{
							Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnQuotesRecievedDataNow: fields[3]='" + fields[3] + "' msg='" + msg + "':" + exception.Message);
						}

						if (quote.marketData.DailyLow == null || quote.marketData.DailyLow.Price != value)
							adapter.connection.ProcessEventArgs(new MarketDataEventArgs(quote.marketData, ErrorCode.NoError, string.Empty, MarketDataType.DailyLow, value, 0, tim));
					}

					// A trade is reported only when the message has more than 29 fields and field
					// 26 is LAST. Its volume comes from field 29 with any '|' trimmed from the
					// ends. A trade is raised on every such message, not only when it changes.
					if (fields[4].Length > 0 && fields.Length > 29 && fields[26] == "LAST")
					{
						try{
							value	= quote.ToDouble(fields[4]);
						}
						catch (Exception exception)
						{
							Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnQuotesRecievedDataNow: fields[4]='" + fields[4] + "' msg='" + msg + "':" + exception.Message);
						}

						try{
							vol	= Convert.ToDouble(fields[29].Trim(msgTerminator), CultureInfo.InvariantCulture);
							if (quote.marketData.Instrument.MasterInstrument.InstrumentType == InstrumentType.Currency)
								vol = vol * 10000;
						}
						catch (Exception exception)
						{
							Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnQuotesRecievedDataNow: fields[29]='" + fields[29] + "' msg='" + msg + "':" + exception.Message);
						}

						adapter.connection.ProcessEventArgs(new MarketDataEventArgs(quote.marketData, ErrorCode.NoError, string.Empty, MarketDataType.Last, value, (int)vol, tim));
					}

					// The bid needs both a price in field 5 and a size in field 6. It is sent when
					// either one differs from the stored bid.
					if (fields[5].Length > 0 && fields[6].Length > 0)
					{
						try{
							value	= quote.ToDouble(fields[5]);
						}
						catch (Exception exception)
						{
							Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnQuotesRecievedDataNow: fields[5]='" + fields[5] + "' msg='" + msg + "':" + exception.Message);
						}

						try{
							vol	= Convert.ToDouble(fields[6], CultureInfo.InvariantCulture);
							if (quote.marketData.Instrument.MasterInstrument.InstrumentType == InstrumentType.Currency)
								vol = vol * 10000;
						}
						catch (Exception exception)
						{
							Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnQuotesRecievedDataNow: fields[6]='" + fields[6] + "' msg='" + msg + "':" + exception.Message);
						}

						if (quote.marketData.Bid == null || quote.marketData.Bid.Price != value ||  quote.marketData.Bid.Volume != vol)
							adapter.connection.ProcessEventArgs(new MarketDataEventArgs(quote.marketData, ErrorCode.NoError, string.Empty, MarketDataType.Bid, value, (int)vol, tim));
					}

					if (fields[7].Length > 0 && fields[8].Length > 0)
					{
						try{
							value	= quote.ToDouble(fields[7]);
						}
						catch (Exception exception)
						{
							Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnQuotesRecievedDataNow: fields[7]='" + fields[7] + "' msg='" + msg + "':" + exception.Message);
						}

						try{
							vol	= Convert.ToDouble(fields[8], CultureInfo.InvariantCulture);
							if (quote.marketData.Instrument.MasterInstrument.InstrumentType == InstrumentType.Currency)
								vol = vol * 10000;
						}
						catch (Exception exception)
						{
							Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnQuotesRecievedDataNow: fields[8]='" + fields[8] + "' msg='" + msg + "':" + exception.Message);
						}

						// A zero ask size is sent as 99.
						if (vol == 0)
							vol = 99;

						if (quote.marketData.Ask == null || quote.marketData.Ask.Price != value ||  quote.marketData.Ask.Volume != vol)
							adapter.connection.ProcessEventArgs(new MarketDataEventArgs(quote.marketData, ErrorCode.NoError, string.Empty, MarketDataType.Ask, value, (int)vol, tim));
					}
				}

				// Depth is rebuilt from the same message whenever the feed also subscribes to
				// market depth.
				if (quote.marketDepth != null)
				{
					if (Globals.TraceSwitch.MarketDepth)
						Trace.WriteLine ("(" + adapter.connection.Name + ") Teltabex.Callback.OnQuotesRecievedDataNow: " + (string)msg);

					// Row 0 holds the ask levels and row 1 the bid levels, five levels each.
					// Unread levels stay 0.
					double [,] values = new double[2, 5];
					double [,] volumes = new double[2, 5];
					for (int index = 0; index < 2; index++)
					{
						// The +1-1 terms cancel, so level i reads its price from field 5 + 4i +
						// sideOffset and its size from the next field. Bids use fields 5+4i and
						// 6+4i, and asks use 7+4i and 8+4i. Level 1 therefore reads fields 9/10
						// for the bid and 11/12 for the ask.
						int sideOffset = index == 0 ? 2 : 0;
						for (int i = 0; i < 5; i++)
						{
							if (fields.Length < 5 + i * 4 + sideOffset + 1 - 1 || fields[5 + i * 4 + sideOffset + 1 - 1].Length == 0 || fields[5 + i * 4 + sideOffset + 1 + 1 - 1].Length == 0)
								break;

							try{
								values[index, i]	= quote.ToDouble(fields[5 + i * 4 + sideOffset + 1 - 1]);
							}
							catch (Exception exception)
							{
								Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnQuotesRecievedDataNow: field[" + (5 + i * 4 + sideOffset + 1 - 1) + "]='" + fields[5 + i * 4 + sideOffset + 1 - 1] + "' msg='" + msg + "':" + exception.Message);
							}

							try{
								volumes[index, i]	= Convert.ToDouble(fields[5 + i * 4 + sideOffset + 1 - 1 + 1], CultureInfo.InvariantCulture);
								if (quote.marketDepth.Instrument.MasterInstrument.InstrumentType == InstrumentType.Currency)
									volumes[index, i] = volumes[index, i] * 10000;
							}
							catch (Exception exception)
							{
								Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnQuotesRecievedDataNow: field[" + (5 + i * 4 + sideOffset + 1 - 1 + 1) + "]='" + fields[5 + i * 4 + sideOffset + 1 - 1 + 1] + "' msg='" + msg + "':" + exception.Message);
							}

							// Reading a side stops at the first level with an empty field, a zero
							// price or a negative size.
							if (values[index, i] == 0 || volumes[index, i] < 0)
								break;
						}

						// When the top level has no size, the levels are shifted so that the first
						// level with a size becomes the top. Example: volumes [0, 0, 5, 7, 0] give
						// j = 2 and become [5, 7, 0, 0, 0], and the prices move the same way.
						if (volumes[index, 0] == 0)
							for (int j = 1; j < 5; j++)
								if (volumes[index, j] != 0)
								{
									for(int k = j; k < 5; k++)
									{
										values[index, k - j] = values[index, k];
										volumes[index, k - j] = volumes[index, k];
										values[index, k] = 0;
										volumes[index, k] = 0;
									}
									break;
								}
					}

					// The ask side is applied first only when the book has bids and the new best
					// ask is above the current best bid. Otherwise the bid side goes first.
					foreach(int side in (quote.marketDepth.Bid.Count > 0 && values[0, 0] > quote.marketDepth.Bid[0].Price) ? new int[]{0, 1} : new int[]{1, 0})
						if (side == 0 && quote.marketDepth.Ask.Count > 0 && values[0, 0] > quote.marketDepth.Ask[0].Price || side == 1 && quote.marketDepth.Bid.Count > 0 && values[1, 0] < quote.marketDepth.Bid[0].Price)
						{
							// Starting at level 4, trailing empty levels are removed wherever the
							// book has a row at that index, until the deepest filled level is
							// reached.
							int j = 4;
							for (; j >= 0; j--)
							{
								if (values[side, j] != 0 && volumes[side, j] >= 0)
									break;

								if (j < (side == 0 ? quote.marketDepth.Ask.Count : quote.marketDepth.Bid.Count))
									adapter.connection.ProcessEventArgs(new MarketDepthEventArgs(quote.marketDepth, ErrorCode.NoError, "", j, string.Empty, Operation.Remove, side == 0 ? MarketDataType.Ask : MarketDataType.Bid, 0, 0, tim));
							}

							// The remaining levels are then inserted or updated from the deepest
							// up to the top. Rows whose price and size already match are skipped.
							for (; j >= 0; j--)
							{
								Operation operation = Operation.Update;
								if (j >= (side == 0 ? quote.marketDepth.Ask.Count : quote.marketDepth.Bid.Count))
									operation = Operation.Insert;
								else
								{
									MarketDepthRow row = side == 0 ? quote.marketDepth.Ask[j] : quote.marketDepth.Bid[j];
									if (values[side, j] == row.Price && volumes[side, j] == row.Volume)
										continue;
								}

								// Prices are rounded to the instrument's tick size before they are
								// sent.
								adapter.connection.ProcessEventArgs(new MarketDepthEventArgs(quote.marketDepth, ErrorCode.NoError, "", j, string.Empty, operation, side == 0 ? MarketDataType.Ask : MarketDataType.Bid, quote.marketDepth.Instrument.MasterInstrument.Round2TickSize(values[side, j]), (int)volumes[side, j], tim));
							}
						}
						else
						{
							// From the top down, each level is updated, or inserted when it is
							// past the current row count, until an empty level is met. Unchanged
							// rows are skipped.
							int i = 0;
							for (; i < 5; i++)
							{
								Operation operation = Operation.Update;
								if (i >= (side == 0 ? quote.marketDepth.Ask.Count : quote.marketDepth.Bid.Count))
									operation = Operation.Insert;
								else
								{
									MarketDepthRow row = side == 0 ? quote.marketDepth.Ask[i] : quote.marketDepth.Bid[i];
									if (values[side, i] == row.Price && volumes[side, i] == row.Volume)
										continue;
								}

								if (values[side, i] == 0 || volumes[side, i] < 0)
									break;

								adapter.connection.ProcessEventArgs(new MarketDepthEventArgs(quote.marketDepth, ErrorCode.NoError, "", i, string.Empty, operation, side == 0 ? MarketDataType.Ask : MarketDataType.Bid, quote.marketDepth.Instrument.MasterInstrument.Round2TickSize(values[side, i]), (int)volumes[side, i], tim));
							}

							// Every index from the first empty level through 4 then gets a Remove
							// event for that side.
							for (; i < 5; i++)
								adapter.connection.ProcessEventArgs(new MarketDepthEventArgs(quote.marketDepth, ErrorCode.NoError, "", i, string.Empty, Operation.Remove, side == 0 ? MarketDataType.Ask : MarketDataType.Bid, 0, 0, tim));
						}
				}
			}
			catch (Exception exception)
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs("Teltabex.Callback.OnQuotesRecievedDataNow: " + exception.Message + " msg='" + msg + "'", LogLevel.Error));
			}
		}

		public void OnQuotesRecievedQuote(ref string msg)
		{
			// The raw quote text is queued unchanged for OnQuotesRecievedQuoteNow.
			Globals.SynchronizeInvoke.AsyncInvoke(new WorkerArgs1(this.OnQuotesRecievedQuoteNow), new object[]{msg});
		}

		/// <summary>
		/// Handles the second quote layout, which needs at least ten fields. The last price is in
		/// field 4 with its size in 5, the bid in 6/7 and the ask in 8/9, while the open, high, low
		/// and time fields match the other layout. Depth is applied level by level, without
		/// reordering or Remove events.
		/// </summary>
		public void OnQuotesRecievedQuoteNow(object msg)
		{
			try
			{
				if (Globals.TraceSwitch.Native)
					Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnQuotesRecievedQuoteNow: '" + (string)msg + "'");

				string[]	fields	= ((string)msg).Trim().Split(msgSeparator);
				if (fields.Length < 10)
					return;

				Adapter.Quotes quote = (Adapter.Quotes)adapter.feeds[fields[0]];
				if (quote == null)
					return;

				double value	= 0;
				double vol		= 0;
				DateTime tim	= adapter.connection.Now;

				if (fields.Length > 27)
					tim = SimpleTimeZone.CstNdst.ToUniversalTime(new DateTime(Convert.ToInt32(fields[27].Substring(0, 4)), Convert.ToInt32(fields[27].Substring(4, 2)), Convert.ToInt32(fields[27].Substring(6, 2)), Convert.ToInt32(fields[27].Substring(9, 2)), Convert.ToInt32(fields[27].Substring(12, 2)), Convert.ToInt32(fields[27].Substring(15, 2)))).ToLocalTime();

				if (quote.marketData != null)
				{
					if (Globals.TraceSwitch.MarketData)
						Trace.WriteLine ("(" + adapter.connection.Name + ") Teltabex.Callback.OnQuotesRecievedQuoteNow: " + (string)msg);

					if (fields[1].Length > 0)
					{
						try{
							value	= quote.ToDouble(fields[1]);
						}
						catch (Exception exception)
						{
							Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnQuotesRecievedQuoteNow: field[1]='" + fields[1] + "' msg='" + msg + "':" + exception.Message);
						}

						if (value != 0)
							if (quote.marketData.Opening == null || quote.marketData.Opening.Price != value)
								adapter.connection.ProcessEventArgs(new MarketDataEventArgs(quote.marketData, ErrorCode.NoError, string.Empty, MarketDataType.Opening, value, 0, tim));
					}

					if (fields[2].Length > 0)
					{
						try{
							value	= quote.ToDouble(fields[2]);
						}
						catch (Exception exception)
						{
							Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnQuotesRecievedQuoteNow: field[2]='" + fields[2] + "' msg='" + msg + "':" + exception.Message);
						}

						if (quote.marketData.DailyHigh == null || quote.marketData.DailyHigh.Price != value)
							adapter.connection.ProcessEventArgs(new MarketDataEventArgs(quote.marketData, ErrorCode.NoError, string.Empty, MarketDataType.DailyHigh, value, 0, tim));
					}

					if (fields[3].Length > 0)
					{
						try{
							value	= quote.ToDouble(fields[3]);
						}
						catch (Exception exception)
						{
							Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnQuotesRecievedQuoteNow: field[3]='" + fields[3] + "' msg='" + msg + "':" + exception.Message);
						}

						if (quote.marketData.DailyLow == null || quote.marketData.DailyLow.Price != value)
							adapter.connection.ProcessEventArgs(new MarketDataEventArgs(quote.marketData, ErrorCode.NoError, string.Empty, MarketDataType.DailyLow, value, 0, tim));
					}

					if (fields[4].Length > 0)
					{
						try{
							value	= quote.ToDouble(fields[4]);
						}
						catch (Exception exception)
						{
							Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnQuotesRecievedQuoteNow: field[4]='" + fields[4] + "' msg='" + msg + "':" + exception.Message);
						}

						// The trade size starts at 99, so it stays 99 when field 5 is empty, fails
						// to parse or holds 0.
						vol = 99;
						if (fields[5].Length > 0)
							try{
								vol	= Convert.ToDouble(fields[5]);
							}
							catch (Exception exception)
							{
								Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnQuotesRecievedQuoteNow: field[5]='" + fields[5] + "' msg='" + msg + "':" + exception.Message);
							}
						if (vol == 0)
							vol = 99;

						adapter.connection.ProcessEventArgs(new MarketDataEventArgs(quote.marketData, ErrorCode.NoError, string.Empty, MarketDataType.Last, value, (int)vol, tim));
					}

					if (fields[6].Length > 0 && fields[7].Length > 0)
					{
						try{
							value	= quote.ToDouble(fields[6]);
						}
						catch (Exception exception)
						{
							Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnQuotesRecievedQuoteNow: field[6]='" + fields[6] + "' msg='" + msg + "':" + exception.Message);
						}

						try{
							vol	= Convert.ToDouble(fields[7], CultureInfo.InvariantCulture);
							if (quote.marketData.Instrument.MasterInstrument.InstrumentType == InstrumentType.Currency)
								vol = vol * 10000;
						}
						catch (Exception exception)
						{
							Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnQuotesRecievedQuoteNow: field[7]='" + fields[7] + "' msg='" + msg + "':" + exception.Message);
						}

						if (quote.marketData.Bid == null || quote.marketData.Bid.Price != value ||  quote.marketData.Bid.Volume != vol)
							adapter.connection.ProcessEventArgs(new MarketDataEventArgs(quote.marketData, ErrorCode.NoError, string.Empty, MarketDataType.Bid, value, (int)vol, tim));
					}

					if (fields[8].Length > 0 && fields[9].Length > 0)
					{
						try{
							value	= quote.ToDouble(fields[8]);
						}
						catch (Exception exception)
						{
							Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnQuotesRecievedQuoteNow: field[8]='" + fields[8] + "' msg='" + msg + "':" + exception.Message);
						}

						try{
							vol	= Convert.ToDouble(fields[9], CultureInfo.InvariantCulture);
							if (quote.marketData.Instrument.MasterInstrument.InstrumentType == InstrumentType.Currency)
								vol = vol * 10000;
						}
						catch (Exception exception)
						{
							Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnQuotesRecievedQuoteNow: field[8]='" + fields[8] + "' msg='" + msg + "':" + exception.Message);
						}

						if (quote.marketData.Ask == null || quote.marketData.Ask.Price != value ||  quote.marketData.Ask.Volume != vol)
							adapter.connection.ProcessEventArgs(new MarketDataEventArgs(quote.marketData, ErrorCode.NoError, string.Empty, MarketDataType.Ask, value, (int)vol, tim));
					}
				}

				if (quote.marketDepth != null)
				{
					if (Globals.TraceSwitch.MarketDepth)
						Trace.WriteLine ("(" + adapter.connection.Name + ") Teltabex.Callback.OnQuotesRecievedQuoteNow: " + (string)msg);

					for (int index = 0; index < 2; index++)
					{
						int sideOffset = index == 0 ? 2 : 0;
						for (int i = 0; i < 5; i++)
						{
							// Level i reads its price from field 6 + 4i + sideOffset and its size
							// from the next field. Bids use fields 6+4i and 7+4i, and asks use
							// 8+4i and 9+4i. A level with an empty field or a parse failure is
							// skipped, and later levels are still read.
							if (fields.Length < 6 + i * 4 + sideOffset + 1 - 1)
								break;

							if (fields[6 + i * 4 + sideOffset + 1 - 1].Length == 0 || fields[6 + i * 4 + sideOffset + 1 + 1 - 1].Length == 0)
								continue;

							try{
								value	= quote.ToDouble(fields[6 + i * 4 + sideOffset + 1 - 1]);
							}
							catch (Exception exception)
							{
								Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnQuotesRecievedQuoteNow: field[" + (6 + i * 4 + sideOffset + 1 - 1) + "]='" + fields[6 + i * 4 + sideOffset + 1 - 1] + "' msg='" + msg + "':" + exception.Message);
								continue;
							}

							try{
								vol	= Convert.ToDouble(fields[6 + i * 4 + sideOffset + 1 - 1 + 1], CultureInfo.InvariantCulture);
								if (quote.marketDepth.Instrument.MasterInstrument.InstrumentType == InstrumentType.Currency)
									vol = vol * 10000;
							}
							catch (Exception exception)
							{
								Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnQuotesRecievedQuoteNow: field[" + (6 + i * 4 + sideOffset + 1 - 1 + 1) + "]='" + fields[6 + i * 4 + sideOffset + 1 - 1 + 1] + "' msg='" + msg + "':" + exception.Message);
								continue;
							}

							// An Insert is sent when i is past the last existing row of that side,
							// otherwise an Update.
							adapter.connection.ProcessEventArgs(new MarketDepthEventArgs(quote.marketDepth, ErrorCode.NoError, "", i, string.Empty, i > (index == 0 ? quote.marketDepth.Ask.Count : quote.marketDepth.Bid.Count) - 1 ? Operation.Insert : Operation.Update, index == 0 ? MarketDataType.Ask : MarketDataType.Bid, quote.marketDepth.Instrument.MasterInstrument.Round2TickSize(value), (int)vol, tim));
						}
					}
				}
			}
			catch (Exception exception)
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs("Teltabex.Callback.OnQuotesRecievedQuoteNow: " + exception.Message + " msg='" + msg + "'", LogLevel.Error));
			}
		}

		public void OnQuotesServerConnected()
		{
			// Queued with a null state argument, since this callback carries no values.
			Globals.SynchronizeInvoke.AsyncInvoke(new WorkerArgs1(this.OnQuotesServerConnectedNow), new object[]{null});
		}

		/// <summary>
		/// Marks the quotes link Connected and checks whether the login can now complete.
		/// </summary>
		public void OnQuotesServerConnectedNow(object state)
		{
			try
			{
				if (Globals.TraceSwitch.Connect)
					Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnQuotesServerConnectedNow");
				quotesStatus = ConnectionStatus.Connected;

				EventuallyConnected();
			}
			catch (Exception exception)
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs("Teltabex.Callback.OnQuotesServerConnectedNow: " + exception.Message, LogLevel.Error));
			}
		}

		public void OnReceivedData(ref string msg)
		{
			// The raw text is queued unchanged for OnReceivedDataNow.
			Globals.SynchronizeInvoke.AsyncInvoke(new WorkerArgs1(this.OnReceivedDataNow), new object[]{msg});
		}

		/// <summary>
		/// Handles free text from the trade link. A message that starts with the login message
		/// prefix ends a login in progress as failed, and a desk line requests an account balance.
		/// </summary>
		public void OnReceivedDataNow(object rawMsg)
		{
			try
			{
				if (Globals.TraceSwitch.Connect)
					Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnReceivedDataNow: '" + (string)rawMsg + "'");

				string msg = ((string)rawMsg).Trim();

				// While connecting, text that starts with '#MESSAGE:' is a login failure. Both
				// timers stop, the active connection count drops, and the text, with line breaks
				// turned into spaces and the prefix removed, becomes the LoginFailed message.
				if (adapter.connection.Status == ConnectionStatus.Connecting && msg.IndexOf("#MESSAGE:") == 0)
				{
					timerQuotesServer.Stop();
					timerRefreshServer.Stop();
					Adapter.activeConnections--;
					adapter.connection.ProcessEventArgs(new ConnectionStatusEventArgs(adapter.connection, ErrorCode.LoginFailed, msg.Replace("\r", " ").Replace("\n", " ").Replace("#MESSAGE:", string.Empty), ConnectionStatus.Disconnected, ConnectionStatus.Disconnected));
				}
				else if (msg.IndexOf("^P^") > 0 && msg.IndexOf("!DESK") == 0)
				{
					// The message starts with '!DESK' and contains '^P^' after that. The five
					// characters that follow '!DESK' name the account whose balance is requested,
					// so '!DESKAB123^P^...' gives 'AB123'.
					if (Globals.TraceSwitch.Order)
						Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnReceivedDataNow.RefreshAccountBalance: '" + msg.Substring("!DESK".Length, 5) + "'");
                    ((PFGTRADEAPI._PFGAPI)Adapter.teltabexServer).RefreshAccountBalance(msg.Substring("!DESK".Length, 5));
				}
			}
			catch (Exception exception)
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs("Teltabex.Callback.OnReceivedDataNow: " + exception.Message, LogLevel.Error));
			}
		}

		public void OnRefreshAddressRecieved(ref string ipAddress)
		{
			// The address itself is queued but not used by the handler, which only records that it
			// arrived.
			Globals.SynchronizeInvoke.AsyncInvoke(new WorkerArgs1(this.OnRefreshAddressRecievedNow), new object[]{ipAddress});
		}

		/// <summary>
		/// Setting gotRefreshIPAddress switches the refresh timer from asking for the address to
		/// logging in to the user server.
		/// </summary>
		public void OnRefreshAddressRecievedNow(object ipAddress)
		{
			try
			{
				if (Globals.TraceSwitch.Connect)
				Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnRefreshAddressRecievedNow");

				gotRefreshIPAddress = true;
			}
			catch (Exception exception)
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs("Teltabex.Callback.OnRefreshAddressRecievedNow: " + exception.Message, LogLevel.Error));
			}
		}

		public void OnRefreshConnectionStatusChanged(ref PFGTRADEAPI.teltabexConnectionState status)
		{
			// The connection state enum is boxed and queued for
			// OnRefreshConnectionStatusChangedNow.
			Globals.SynchronizeInvoke.AsyncInvoke(new WorkerArgs1(this.OnRefreshConnectionStatusChangedNow), new object[]{status});
		}

		/// <summary>
		/// Tracks the refresh link. On connect it records the state, checks whether the login can
		/// complete, and re-requests account data if a refresh was asked for after the reconnect.
		/// Any other state marks the link lost and starts the refresh timer at 8000 ms, which
		/// drives the logon again.
		/// </summary>
		public void OnRefreshConnectionStatusChangedNow(object status)
		{
			try
			{
				if (Globals.TraceSwitch.Connect) 
					Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnRefreshConnectionStatusChangedNow: " + (PFGTRADEAPI.teltabexConnectionState)status);

				if ((PFGTRADEAPI.teltabexConnectionState)status == PFGTRADEAPI.teltabexConnectionState.teltabexConnected)
				{
					refreshStatus = ConnectionStatus.Connected;
					EventuallyConnected();
					if (refreshRequestAfterReconnect)
					{
						// The collected executions are cleared, so the positions rebuilt from the
						// new fill and position lines are not added to the old ones.
						refreshRequestAfterReconnect	= false;
						account2Executions.Clear();
						lock (adapter.connection.Accounts)
						{
							foreach (Account account in adapter.connection.Accounts)
							{
								if (account.Mode == Mode.Simulation)
									continue;
								if (Globals.TraceSwitch.Connect)
									Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnRefreshConnectionStatusChangedNow.RefreshAccountBalance()/RefreshPositions()/RefreshAllOrders(): '" + account.Name + "'");

								((PFGTRADEAPI._PFGAPI)Adapter.teltabexServer).RefreshAccountBalance(account.Name);
                                ((PFGTRADEAPI._PFGAPI)Adapter.teltabexServer).RefreshPositions(account.Name);
                                ((PFGTRADEAPI._PFGAPI)Adapter.teltabexServer).RefreshAllOrders(account.Name, string.Empty, string.Empty);

								// The seen flags are cleared after EventuallyConnected has already
								// run above, so the next completion waits for the new sections of
								// every account.
								seenFills		= false;
								seenOrders		= false;
								seenPositions	= false;
							}
						}
					}
				}
				else
				{
					// The refresh link is marked lost, and its timer is started so that each tick
					// can log in again once the socket allows it.
					refreshStatus = ConnectionStatus.ConnectionLost;
					timerRefreshServer.Interval = 8000;
					timerRefreshServer.Start();
				}
			}
			catch (Exception exception)
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs("Teltabex.Callback.OnRefreshConnectionStatusChangedNow: " + exception.Message, LogLevel.Error));
			}
		}

		public void OnRefreshData(ref string msg)
		{
			// The raw refresh text is queued unchanged for OnRefreshDataNow.
			Globals.SynchronizeInvoke.AsyncInvoke(new WorkerArgs1(this.OnRefreshDataNow), new object[]{msg});
		}

		/// <summary>
		/// Dispatches each line of a refresh message by its marker. Section start and end markers
		/// set the seen flags. Account, overnight position, fill, order, commodity and balance
		/// lines update the connection or account2Executions. The marker tests use IndexOf &gt;= 0
		/// and come before the prefix tests that use IndexOf == 0, so a marker line is never parsed
		/// as data. A break exits the loop and skips the rest of the message, while a continue
		/// moves to the next line.
		/// </summary>
		public void OnRefreshDataNow(object msg)
		{
			// Carriage returns are dropped and the text is split on newlines, so each line is
			// handled on its own.
			string[] lines = ((string)msg).Replace("\r", string.Empty).Split('\n');
			foreach (string line in lines)
			{
				// Each line has its own try block, so a failing line is logged and the following
				// lines are still processed.
				try
				{
					
					// The customer and start markers both make sure the account named in the
					// connection options exists. If it is new, the account is created with zero
					// cash, and its balance, positions and orders are requested. In either case
					// the account section counts as seen.
					if (line.IndexOf("^B^!CUSTOMER!") >= 0)
					{
						if (Globals.TraceSwitch.Order)
							Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnRefreshDataNow: '" + line + "'");

						if (adapter.connection.Accounts.FindByName(((adapter.connection.Options as VeltaLia.Cbi.TeltabexOptions).Account)) == null)
						{
							adapter.connection.ProcessEventArgs(new AccountEventArgs(adapter.connection, ErrorCode.NoError, "", (adapter.connection.Options as VeltaLia.Cbi.TeltabexOptions).Account, adapter.connection.Options.Mode));
							Account account = adapter.connection.Accounts.FindByName(((adapter.connection.Options as VeltaLia.Cbi.TeltabexOptions).Account));
							Trace.Assert(account != null, "account='" + (adapter.connection.Options as VeltaLia.Cbi.TeltabexOptions).Account + "'");

							adapter.connection.ProcessEventArgs(new AccountUpdateEventArgs(adapter.connection, ErrorCode.NoError, "", account, AccountItem.CashValue, Currency.UsDollar, 0, adapter.connection.Now));
							
							if (Globals.TraceSwitch.Connect)
								Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnRefreshDataNow.RefreshAccountBalance()/RefreshPositions()/RefreshAllOrders(): '" + (adapter.connection.Options as VeltaLia.Cbi.TeltabexOptions).Account + "'");
							((PFGTRADEAPI._PFGAPI)Adapter.teltabexServer).RefreshAccountBalance((adapter.connection.Options as VeltaLia.Cbi.TeltabexOptions).Account);
                            ((PFGTRADEAPI._PFGAPI)Adapter.teltabexServer).RefreshPositions((adapter.connection.Options as VeltaLia.Cbi.TeltabexOptions).Account);
                            ((PFGTRADEAPI._PFGAPI)Adapter.teltabexServer).RefreshAllOrders((adapter.connection.Options as VeltaLia.Cbi.TeltabexOptions).Account, string.Empty, string.Empty);

							// Fills, orders and positions must be seen again for the newly
							// requested account before the connection completes.
							seenFills		= false;
							seenOrders		= false;
							seenPositions	= false;
						}
						
						seenAccounts = true;
						EventuallyConnected();
					}
					else if (line.IndexOf("^B^!START!") >= 0)
					{
						if (Globals.TraceSwitch.Order)
							Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnRefreshDataNow: '" + line + "'");

						if (adapter.connection.Accounts.FindByName(((adapter.connection.Options as VeltaLia.Cbi.TeltabexOptions).Account)) == null)
						{
							adapter.connection.ProcessEventArgs(new AccountEventArgs(adapter.connection, ErrorCode.NoError, "", (adapter.connection.Options as VeltaLia.Cbi.TeltabexOptions).Account, adapter.connection.Options.Mode));
							Account account = adapter.connection.Accounts.FindByName(((adapter.connection.Options as VeltaLia.Cbi.TeltabexOptions).Account));
							Trace.Assert(account != null, "account='" + (adapter.connection.Options as VeltaLia.Cbi.TeltabexOptions).Account + "'");

							adapter.connection.ProcessEventArgs(new AccountUpdateEventArgs(adapter.connection, ErrorCode.NoError, "", account, AccountItem.CashValue, Currency.UsDollar, 0, adapter.connection.Now));

							if (Globals.TraceSwitch.Connect)
								Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnRefreshDataNow.RefreshAccountBalance()/RefreshPositions()/RefreshAllOrders(): '" + (adapter.connection.Options as VeltaLia.Cbi.TeltabexOptions).Account + "'");
                            ((PFGTRADEAPI._PFGAPI)Adapter.teltabexServer).RefreshAccountBalance((adapter.connection.Options as VeltaLia.Cbi.TeltabexOptions).Account);
                            ((PFGTRADEAPI._PFGAPI)Adapter.teltabexServer).RefreshPositions((adapter.connection.Options as VeltaLia.Cbi.TeltabexOptions).Account);
                            ((PFGTRADEAPI._PFGAPI)Adapter.teltabexServer).RefreshAllOrders((adapter.connection.Options as VeltaLia.Cbi.TeltabexOptions).Account, string.Empty, string.Empty);

							seenFills		= false;
							seenOrders		= false;
							seenPositions	= false;
						}
						
						seenAccounts = true;
						EventuallyConnected();
					}
					else if (line.IndexOf("^B^!END!") >= 0)
					{
						// The end of the account section marks accounts as seen.
						if (Globals.TraceSwitch.Order)
							Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnRefreshDataNow: '" + line + "'");
						seenAccounts = true;
						EventuallyConnected();
					}
					else if (line.IndexOf("^C^,!START!") >= 0)
					{
						if (Globals.TraceSwitch.Order)
							Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnRefreshDataNow: '" + line + "'");
					}
					else if (line.IndexOf("^C^,!END!") >= 0)
					{
						if (Globals.TraceSwitch.Order)
							Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnRefreshDataNow: '" + line + "'");
						// The end of the overnight position section marks positions as seen.
						seenPositions = true;
						EventuallyConnected();
					}
					else if (line.IndexOf("^F^!START!") >= 0)
					{
						if (Globals.TraceSwitch.Order)
							Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnRefreshDataNow: '" + line + "'");
					}
					else if (line.IndexOf("^F^!END!") >= 0)
					{
						if (Globals.TraceSwitch.Order)
							Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnRefreshDataNow: '" + line + "'");
						// The end of the fill section marks fills as seen.
						seenFills = true;
						EventuallyConnected();
					}
					else if (line.IndexOf("^P^,!START!") >= 0)
					{
						if (Globals.TraceSwitch.Order)
							Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnRefreshDataNow: '" + line + "'");
					}
					else if (line.IndexOf("^P^,!END!") >= 0)
					{
						if (Globals.TraceSwitch.Order)
							Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnRefreshDataNow: '" + line + "'");
					}
					else if (line.IndexOf("^R^!START!") >= 0)
					{
						if (Globals.TraceSwitch.Order)
							Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnRefreshDataNow: '" + line + "'");
					}
					else if (line.IndexOf("^R^!END!") >= 0)
					{
						if (Globals.TraceSwitch.Order)
							Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnRefreshDataNow: '" + line + "'");
						// The text after the first four characters of field 0 is passed to
						// RefreshFills, so a fill request follows the order section. The order
						// section counts as seen even when the line has no second field.
						string[]	fields	= line.Split(msgSeparator);
						if (fields.Length > 1)
						{
							if (Globals.TraceSwitch.Order)
								Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnRefreshDataNow.RefreshFills(): '" + fields[0].Substring(4) + "'");
							((PFGTRADEAPI._PFGAPI)Adapter.teltabexServer).RefreshFills(fields[0].Substring(4), string.Empty, string.Empty);
						}
						seenOrders = true;
						EventuallyConnected();
					}
					else if (line.IndexOf(",^RC^,!START!") >= 0)
					{
						if (Globals.TraceSwitch.Connect)
							Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnRefreshDataNow: '" + line + "'");
					}
					else if (line.IndexOf(",^RC^,!END!") >= 0)
					{
						if (Globals.TraceSwitch.Connect)
							Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnRefreshDataNow: '" + line + "'");
						// The end of the commodity section publishes the exchanges collected so
						// far to the connection and marks commodities as seen.
						adapter.connection.Exchanges = (Exchange[])exchanges.ToArray(typeof(Exchange));
						seenCommodities = true;
						EventuallyConnected();
					}
					else if (line.IndexOf("^B^") == 0)
					{
						if (Globals.TraceSwitch.Order)
							Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnRefreshDataNow: '" + line + "'");
						// An account line names the account in field 1. An unknown account is
						// created with zero cash, and its balance, positions and orders are
						// requested. The seen flags are not reset here.
						string[]	fields	= line.Split(msgSeparator);
						if (fields.Length > 1 && adapter.connection.Accounts.FindByName(fields[1]) == null)
						{
							adapter.connection.ProcessEventArgs(new AccountEventArgs(adapter.connection, ErrorCode.NoError, "", fields[1], adapter.connection.Options.Mode));
							Account account = adapter.connection.Accounts.FindByName(fields[1]);
							Trace.Assert(account != null, "account='" + fields[1] + "'");

							adapter.connection.ProcessEventArgs(new AccountUpdateEventArgs(adapter.connection, ErrorCode.NoError, "", account, AccountItem.CashValue, Currency.UsDollar, 0, adapter.connection.Now));

							if (Globals.TraceSwitch.Connect)
								Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnRefreshDataNow.RefreshAccountBalance()/RefreshPositions()/RefreshAllOrders(): '" + fields[1] + "'");
                            ((PFGTRADEAPI._PFGAPI)Adapter.teltabexServer).RefreshAccountBalance(fields[1]);
                            ((PFGTRADEAPI._PFGAPI)Adapter.teltabexServer).RefreshPositions(fields[1]);
                            ((PFGTRADEAPI._PFGAPI)Adapter.teltabexServer).RefreshAllOrders(fields[1], string.Empty, string.Empty);
						}
					}
					else if (line.IndexOf("^C^") == 0)
					{
						if (Globals.TraceSwitch.Order)
							Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnRefreshDataNow: '" + line + "'");

						// An overnight position line needs more than eight fields: account in 1,
						// quantities in 3 and 4, instrument in 5 and price in 6. An unknown
						// account or instrument skips the line.
						string[] fields	= line.Split(msgSeparator);
						if (fields.Length > 8)
						{
							Account account	= adapter.connection.Accounts.FindByName(fields[1]);
							if (account == null)
							{
								LogEventArgs.ProcessEventArgs(new LogEventArgs("Unknown account '" + fields[1] + "' for overnight position '" + line + "'", LogLevel.Error));
								continue;
							}

							Instrument instrument	= adapter.ToInstrument(fields[5]);
							if (instrument == null)
							{
								LogEventArgs.ProcessEventArgs(new LogEventArgs("Unknown instrument '" + fields[5] + "' for overnight position '" + line + "'", LogLevel.Error));
								continue;
							}

							Adapter.Commodity commodity = (Adapter.Commodity)adapter.commodities[instrument.MasterInstrument.GetProviderName(Provider.Provider1).Split('|')[0]];
							if (commodity == null)
							{
								LogEventArgs.ProcessEventArgs(new LogEventArgs("Unknown commodity '" + fields[5] + "' for overnight position '" + line + "'", LogLevel.Error));
								// An unknown commodity logs an error, and the break ends
								// processing of the rest of this message.
								break;
							}

							ExecutionCollection executions = null;
							lock (account2Executions)
							{
								executions = (ExecutionCollection)account2Executions[account.Name];
								if (executions == null)
									account2Executions.Add(account.Name, executions = new ExecutionCollection());
							}

							double qty			= 0;
							double buyPrice		= 0;
							double sellQty		= 0;

							// A quantity or price that fails to parse is traced and stays 0.
							// Currency quantities are multiplied by 10000.
							try{qty			= Convert.ToDouble(fields[3], CultureInfo.InvariantCulture);
								if (instrument.MasterInstrument.InstrumentType == InstrumentType.Currency)
								qty	= qty	* 10000;}catch(Exception exception){Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnRefreshDataNow: fields[3]='" + fields[3] + "' line='" + line + "':" + exception.Message);}
							try{buyPrice	= commodity.ToDouble(instrument, fields[6], true);}catch(Exception exception){Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnRefreshDataNow: fields[6]='" + fields[6] + "' line='" + line + "':" + exception.Message);}
							try{sellQty		= Convert.ToDouble(fields[4], CultureInfo.InvariantCulture);
								if (instrument.MasterInstrument.InstrumentType == InstrumentType.Currency)
								sellQty	= sellQty	* 10000;}catch(Exception exception){Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnRefreshDataNow: fields[4]='" + fields[4] + "' line='" + line + "':" + exception.Message);}

							// The position enters the collection as one execution with a new GUID
							// id, the default exchange and the current time. It is Long when the
							// quantity in field 3 is above 0 and Short otherwise, and its quantity
							// is the sum of fields 3 and 4. Example: 3 and 0 give Long 3.
							executions.Add(new Execution(Guid.NewGuid().ToString("N"), account, instrument, Exchange.Comex, adapter.connection.Now, qty > 0 ? MarketPosition.Long : MarketPosition.Short, string.Empty, (int)qty + (int)sellQty, buyPrice));
						}
					}
					else if (line.IndexOf("^F^") == 0)
					{
						if (Globals.TraceSwitch.Order)
							Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnRefreshDataNow: '" + line + "'");
						// A fill line needs more than six fields. The order id in field 1 is
						// searched in every non-simulation account, and the search stops at the
						// first account that has it.
						string[] fields	= line.Split(msgSeparator);
						if (fields.Length > 6)
						{
							Order order = null;
							lock (adapter.connection.Accounts)
								foreach(Account account in adapter.connection.Accounts)
								{
									if (account.Mode == Mode.Simulation)
										continue;
									order = account.Orders.FindByOrderId(fields[1].Trim());
									if (order != null)
										break;
								}

							if (order == null)
							{
								LogEventArgs.ProcessEventArgs(new LogEventArgs("No order found for fill '" + line + "'", LogLevel.Error));
								continue;
							}

							Adapter.Commodity commodity = (Adapter.Commodity)adapter.commodities[order.Instrument.MasterInstrument.GetProviderName(Provider.Provider1).Split('|')[0]];
							if (commodity == null)
							{
								LogEventArgs.ProcessEventArgs(new LogEventArgs("Unknown commodity '" + order.Instrument.MasterInstrument.Name + "' for fill '" + line + "'", LogLevel.Error));
								break;
							}

							ExecutionCollection executions = null;
							lock (account2Executions)
							{
								executions = (ExecutionCollection)account2Executions[order.Account.Name];
								if (executions == null)
									account2Executions.Add(order.Account.Name, executions = new ExecutionCollection());
							}

							// Field 4 is the execution id. An execution is inserted only if the
							// account does not already have one with that id, with its quantity
							// from field 2 and its price from field 3.
							Execution execution = order.Account.Executions.FindByExecId(fields[4]);
							if (execution == null)
							{
								double fillPrice	= 0;
								double fillQty		= 0;

								try{fillQty		= Convert.ToDouble(fields[2], CultureInfo.InvariantCulture);
									if (order.Instrument.MasterInstrument.InstrumentType == InstrumentType.Currency)
									fillQty	= fillQty	* 10000;}catch(Exception exception){Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnRefreshDataNow: fields[2]='" + fields[2] + "' line='" + line + "':" + exception.Message);}
								try{fillPrice	= commodity.ToDouble(order.Instrument, fields[3], true);}catch(Exception exception){Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnRefreshDataNow: fields[3]='" + fields[3] + "' line='" + line + "':" + exception.Message);}

								adapter.connection.ProcessEventArgs(new ExecutionUpdateEventArgs(adapter.connection, ErrorCode.NoError, string.Empty, Operation.Insert, fields[4], order.Account, order.Instrument, order.Instrument.Exchange, adapter.connection.Now, order.OrderAction == Action.Buy || order.OrderAction == Action.BuyToCover ? MarketPosition.Long : MarketPosition.Short, order.OrderId, (int)fillQty, fillPrice, false));
							}

							execution = order.Account.Executions.FindByExecId(fields[4]);
							Trace.Assert(execution != null, "account='" + order.Account.Name + "' line='" + line + "'");
							// The execution is added to the collection whether it was just created
							// here or already known to the account.
							executions.Add(execution);
						}
					}
					else if (line.IndexOf("^P^") == 0)
					{
						if (Globals.TraceSwitch.Order)
							Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnRefreshDataNow: '" + line + "'");
					}
					else if (line.IndexOf("^R^") == 0)
					{
						if (Globals.TraceSwitch.Order)
							Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnRefreshDataNow: '" + line + "'");
						// An order line needs at least 21 fields. Field 20 holds the account
						// before its first '-'.
						string[] fields	= line.Split(msgSeparator);
						if (fields.Length < 21)
							continue;
						string[] accNum	= fields[20].Split('-');
						if (accNum.Length < 1)
							continue;
						Account account	= adapter.connection.Accounts.FindByName(accNum[0].Trim());
						if (account == null)
						{
							LogEventArgs.ProcessEventArgs(new LogEventArgs("Unknown account '" + accNum[0].Trim() + "' on order message '" + line + "'", LogLevel.Error));
							continue;
						}

						Instrument instrument			= adapter.ToInstrument(fields[4].Trim());
						if (instrument == null)
						{
							LogEventArgs.ProcessEventArgs(new LogEventArgs("Unknown instrument '" + fields[4].Trim() + "' for order message '" + line + "'", LogLevel.Error));
							continue;
						}

						Adapter.Commodity commodity = (Adapter.Commodity)adapter.commodities[instrument.MasterInstrument.GetProviderName(Provider.Provider1).Split('|')[0]];
						if (commodity == null)
						{
							LogEventArgs.ProcessEventArgs(new LogEventArgs("Unknown commodity '" + instrument.MasterInstrument.Name + "' for order message '" + line + "'", LogLevel.Error));
							break;
						}

						// The action in field 18 must be BUY or SELL. Any other value logs an
						// error and skips the line.
						Action action	= Action.Buy;
						if (fields[18].Trim() == "BUY")
							action = Action.Buy;
						else if (fields[18].Trim() == "SELL")
							action = Action.Sell;
						else
						{
							LogEventArgs.ProcessEventArgs(new LogEventArgs("Unknown order action '" + fields[18].Trim() + "' for order message '" + line + "'", LogLevel.Error));
							continue;
						}

						// The state code in field 12 maps as follows: F is Filled, W is Working, C
						// and H are Cancelled, D and P are PendingSubmit, N is PendingCancel and R
						// is Rejected. Any other code skips the line.
						OrderState state	= OrderState.Unknown;
						if (fields[12].Trim() == "F")
							state = OrderState.Filled;
						else if (fields[12].Trim() == "W")
							state = OrderState.Working;
						else if (fields[12].Trim() == "C")
							state = OrderState.Cancelled;
						else if (fields[12].Trim() == "H")
							state = OrderState.Cancelled;
						else if (fields[12].Trim() == "D")
							state = OrderState.PendingSubmit;
						else if (fields[12].Trim() == "P")
							state = OrderState.PendingSubmit;
						else if (fields[12].Trim() == "N")
							state = OrderState.PendingCancel;
						else if (fields[12].Trim() == "R")
							state = OrderState.Rejected;
						else
						{
							LogEventArgs.ProcessEventArgs(new LogEventArgs("Unknown order state '" + fields[12].Trim() + "' for order message '" + line + "'", LogLevel.Error));
							continue;
						}

						OrderType type		= OrderType.Unknown;
						if (fields[6].Trim() == "MARKET")
							type = OrderType.Market;
						else if (fields[6].Trim() == "LIMIT")
							type = OrderType.Limit;
						else if (fields[6].Trim() == "STOP")
							type = OrderType.Stop;
						else if (fields[6].Trim() == "STOP / LIMIT")
							type = OrderType.StopLimit;
						else
						{
							LogEventArgs.ProcessEventArgs(new LogEventArgs("Unknown order type '" + fields[6].Trim() + "' for order message '" + line + "'", LogLevel.Error));
							continue;
						}

						// The time in force in field 7 must be DAY or GTC, and any other value
						// skips the line.
						TimeInForce tif	= TimeInForce.Day;
						if (fields[7].Trim() == "DAY")
							tif = TimeInForce.Day;
						else if (fields[7].Trim() == "GTC")
							tif = TimeInForce.Gtc;
						else
						{
							LogEventArgs.ProcessEventArgs(new LogEventArgs("Unknown time in force '" + fields[7].Trim() + "' for order message '" + line + "'", LogLevel.Error));
							continue;
						}

						double	quantFloat		= 0;
						try
						{
							// Field 19 is the order quantity. A value that fails to parse is
							// traced and stays 0, and the line is still processed.
							quantFloat = Convert.ToDouble(fields[19].Trim(), CultureInfo.InvariantCulture);
							if (instrument.MasterInstrument.InstrumentType == InstrumentType.Currency)
								quantFloat = quantFloat * 10000;
						}
						catch (Exception exception)
						{
							Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnRefreshDataNow: fields[19]='" + fields[19].Trim() + "' line='" + line + "':" + exception.Message);
						}

						double	qtyRemainingf	= 0;
						try
						{
							// Field 17 is passed where CreateOrder and the status event take the
							// filled quantity, and it is compared with order.Filled below.
							qtyRemainingf = Convert.ToDouble(fields[17].Trim(), CultureInfo.InvariantCulture);
							if (instrument.MasterInstrument.InstrumentType == InstrumentType.Currency)
								qtyRemainingf = qtyRemainingf * 10000;
						}
						catch (Exception exception)
						{
							Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnRefreshDataNow: fields[17]='" + fields[17].Trim() + "' line='" + line + "':" + exception.Message);
						}

						
						double	limitPrice	= 0;
						double	stopPrice	= 0;
						// Field 5 holds the prices in the same one-or-two part form that
						// OnOrderStatusNow reads from its price text.
						if (fields[5].Trim().Length > 0)
						{
							double sp	= 0;
							double lmt	= 0;
							string[] prices = fields[5].Trim().Split('/');
							if (prices.Length > 0)
								try{
									sp	= commodity.ToDouble(instrument, prices[0].Trim(), true);
								}
								catch (Exception exception)
								{
									Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnRefreshDataNow: prices[0]='" + prices[0].Trim() + "' line='" + line + "':" + exception.Message);
								}

							if (prices.Length > 1)
								try{
									lmt		= commodity.ToDouble(instrument, prices[1].Trim(), true);
								}
								catch (Exception exception)
								{
									Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnRefreshDataNow: prices[1]='" + prices[1].Trim() + "' line='" + line + "':" + exception.Message);
								}

							if (type == OrderType.Limit)
								limitPrice	= sp;
							else if (type == OrderType.Stop)
								stopPrice	= sp;
							else if (type == OrderType.StopLimit)
							{
								limitPrice	= lmt;
								stopPrice	= sp;
							}
						}
						
						double	averageFillPrice	= 0;
						// An empty field 13, or one holding only '.', leaves the average fill
						// price at 0.
						if (fields[13].Trim().Length > 0 && fields[13].Trim() != ".")
						{
							try{
								averageFillPrice = commodity.ToDouble(instrument, fields[13].Trim(), false);
							}
							catch (Exception exception)
							{
								Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnRefreshDataNow: fields[13]='" + fields[13].Trim() + "' line='" + line + "':" + exception.Message);
							}
						}

						// A Filled code with less filled than ordered is reported as PartFilled.
						// Example: 3 of 5 gives PartFilled.
						if (state == OrderState.Filled && qtyRemainingf < quantFloat)
							state = OrderState.PartFilled;
						
						// An order that is found under a different id is only traced. An unknown
						// order is created in the mapped state.
						Order order = account.Orders.FindByOrderId(fields[1].Trim(), true);
						if (order != null && order.OrderId != fields[1].Trim())
							Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnRefreshDataNow: oldOrderId='" + fields[1].Trim() + "' newOrderId='" + order.OrderId + "'");
						else if (order == null)
							account.CreateOrder(instrument, action, type, tif, (int)quantFloat, limitPrice, stopPrice, (int)qtyRemainingf, averageFillPrice, state, fields[1].Trim(), string.Empty, null, null, true, string.Empty, null, false);
						else if (order.OrderState != state || System.Math.Abs(order.LimitPrice - limitPrice) > double.Epsilon || System.Math.Abs(order.StopPrice - stopPrice) > double.Epsilon || order.Quantity != quantFloat || order.Filled != qtyRemainingf || System.Math.Abs(order.AvgFillPrice - averageFillPrice) > double.Epsilon)
							adapter.connection.ProcessEventArgs(new OrderStatusEventArgs(order, ErrorCode.NoError, string.Empty, fields[1].Trim(), limitPrice, stopPrice, (int)quantFloat, averageFillPrice, (int)qtyRemainingf, state, adapter.connection.Now));
					}
					else if (line.IndexOf("^RC^") == 0)
					{
						if (Globals.TraceSwitch.Connect)
							Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnRefreshDataNow: '" + line + "'");
						// A commodity line needs more than eleven fields. The multiplier in field
						// 4, the tick in 6 and the value in 3 must parse, otherwise the line is
						// skipped.
						string[] fields	= line.Split(msgSeparator);
						if (fields.Length > 11)
						{
							int multi	= 0;
							try{multi	= Convert.ToInt32(fields[4]);}
							catch(Exception exception){Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnRefreshDataNow: field[4]='" + fields[4] + "' line='" + line + "':" + exception.Message);continue;}

							// digits defaults to 1 and is taken from the part after '|' in the
							// provider name of a master instrument found for field 1. The lookup
							// tries stock, then currency, then future.
							double digits = 1;

							try
							{
								MasterInstrument mi = MasterInstrument.GetByProviderName(fields[1], InstrumentType.Stock, Provider.Provider1);
								if (mi == null)
									mi = MasterInstrument.GetByProviderName(fields[1], InstrumentType.Currency, Provider.Provider1);
								if (mi == null)
									mi = MasterInstrument.GetByProviderName(fields[1], InstrumentType.Future, Provider.Provider1);

								if (mi != null)
								{
									string[] data = mi.GetProviderName(Provider.Provider1).Split('|');
									if (data.Length > 1 && data[1].Length > 0)
										digits = Convert.ToDouble(data[1], CultureInfo.InvariantCulture);
								}
							}
							catch (Exception exception)
							{
								Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnRefreshDataNow: unable to determine multiplier for '" + fields[1] + "':" + exception.Message);
								continue;
							}

							double tick		= 0;
							try{tick		= Convert.ToDouble(fields[6], CultureInfo.InvariantCulture);}
							catch(Exception exception){Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnRefreshDataNow: field[6]='" + fields[6] + "' line='" + line + "':" + exception.Message);continue;}
							double value		= 0;
							try{value		= Convert.ToDouble(fields[3], CultureInfo.InvariantCulture);}
							catch(Exception exception){Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnRefreshDataNow: field[3]='" + fields[3] + "' line='" + line + "':" + exception.Message);continue;}
							string key		= string.Empty;
							if (fields[5].Length > 0)
								key = fields[5];
							// The exchange name in field 9, in upper case, is mapped to an
							// exchange. Several names share one exchange, and each exchange is
							// added only once. Names not listed add nothing.
							switch (fields[9].ToUpper())
							{
								case "CBOT":		if (!exchanges.Contains(Exchange.Cbot))		exchanges.Add(Exchange.Cbot);break;
								case "CME":			if (!exchanges.Contains(Exchange.Cme))		exchanges.Add(Exchange.Cme);break;
								case "COMEX":		if (!exchanges.Contains(Exchange.Comex))	exchanges.Add(Exchange.Comex);break;
								case "COMEX-E":		if (!exchanges.Contains(Exchange.Comex))	exchanges.Add(Exchange.Comex);break;
								case "ECBOT":		if (!exchanges.Contains(Exchange.Cbot))		exchanges.Add(Exchange.Cbot);break;
								case "EUREX":		if (!exchanges.Contains(Exchange.Eurex))	exchanges.Add(Exchange.Eurex);break;
								case "EUREX (GERMAN)":if (!exchanges.Contains(Exchange.Eurex))	exchanges.Add(Exchange.Eurex);break;
								case "EUREX (A/C/E)":if (!exchanges.Contains(Exchange.EurexA))	exchanges.Add(Exchange.EurexA);break;
								case "EUREXUS":		if (!exchanges.Contains(Exchange.EurexUS))	exchanges.Add(Exchange.EurexUS);break;
								case "FOREX":		if (!exchanges.Contains(Exchange.Comex))	exchanges.Add(Exchange.Comex);break;
								case "GLOBEX":		if (!exchanges.Contains(Exchange.Cme))		exchanges.Add(Exchange.Cme);break;
								case "NYBOT":		if (!exchanges.Contains(Exchange.Nybot))	exchanges.Add(Exchange.Nybot);break;
								case "NYMEX":		if (!exchanges.Contains(Exchange.Nymex))	exchanges.Add(Exchange.Nymex);break;
								case "NYMEX-E":		if (!exchanges.Contains(Exchange.Nymex))	exchanges.Add(Exchange.Nymex);break;	
								case "ONECHICAGO":	if (!exchanges.Contains(Exchange.OneChicago))	exchanges.Add(Exchange.OneChicago);break;	
							}
							
							// The commodity for field 1 is added only once. The first character of
							// field 12, or a space when that field is missing or empty, is passed
							// with the other values.
							if (!adapter.commodities.Contains(fields[1]))
								adapter.commodities.Add(fields[1], new Adapter.Commodity(fields[1], fields[2], multi, value, tick, fields.Length > 12 && fields[12].Length > 0 ? fields[12][0] : ' ', digits, key));
						}
					}
					else if (line.IndexOf("^ts^") == 0)
					{
						// A balance line has its '|' characters and its prefix removed before
						// splitting. It needs at least eight fields, with the account name in
						// field 7. An unknown account ends processing of the rest of the message.
						string[] fields	= line.Replace("|", string.Empty).Replace("^ts^", string.Empty).Split(msgSeparator);
						if (fields.Length < 8)
							continue;
						Account account	= adapter.connection.Accounts.FindByName(fields[7]);
						if (account == null)
							break;

						double cash	= 0;
						// Field 5 is the cash value. A value that fails to parse becomes 0, and
						// that 0 is then compared and sent like any other value.
						try{cash = Convert.ToDouble(fields[5], CultureInfo.InvariantCulture);}
						catch(Exception exception){Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnRefreshDataNow: field[5]='" + fields[5] + "' line='" + line + "':" + exception.Message);}
						AccountValue item = account.GetAccountValue(AccountItem.CashValue, Currency.Unknown);
						if (item.Value != cash)
							adapter.connection.ProcessEventArgs(new AccountUpdateEventArgs(adapter.connection, ErrorCode.NoError, string.Empty, account, AccountItem.CashValue, Currency.UsDollar, cash, adapter.connection.Now));

						// Field 0 is sent as the net liquidation value when it differs from the
						// stored one.
						double target	= 0;
						try{target = Convert.ToDouble(fields[0], CultureInfo.InvariantCulture);}
						catch(Exception exception){Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnRefreshDataNow: field[0]='" + fields[0] + "' line='" + line + "':" + exception.Message);}
						item = account.GetAccountValue(AccountItem.NetLiquidation, Currency.Unknown);
						if (item.Value != target)
							adapter.connection.ProcessEventArgs(new AccountUpdateEventArgs(adapter.connection, ErrorCode.NoError, string.Empty, account, AccountItem.NetLiquidation, Currency.UsDollar, target, adapter.connection.Now));
					}
					else if (Globals.TraceSwitch.Order)
						Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnRefreshDataNow: '" + line + "'");
				}
				catch (Exception exception)
				{
					LogEventArgs.ProcessEventArgs(new LogEventArgs("Teltabex.Callback.OnRefreshDataNow: " + exception.Message, LogLevel.Error));
				}
			}
		}

		public void OnStatusMessage(ref string msg)
		{
			// The status text is queued unchanged for OnStatusMessageNow.
			Globals.SynchronizeInvoke.AsyncInvoke(new WorkerArgs1(this.OnStatusMessageNow), new object[]{msg});
		}

		/// <summary>
		/// Only the historic data server disconnect text is acted on, matched case-insensitively.
		/// Other status messages are just traced.
		/// </summary>
		public void OnStatusMessageNow(object msg)
		{
			try
			{
				if (Globals.TraceSwitch.Connect)
				Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnStatusMessageNow: '" + (string)msg + "'");

				// The historic data server dropping while a request is outstanding ends the
				// request. Whatever bars were already added are returned with an error and the
				// server text; the chunks buffered so far are dropped.
				if (((string)msg).ToLower().IndexOf("disconnected from historic data server") >= 0 && adapter.requestedBars != null)
				{
					Bars bars = adapter.requestedBars;
					adapter.requestedBars = null;
					adapter.requestedBarsCommodity = null;
					barsBuffer = new StringBuilder();

					VeltaLia.Gui.Globals.Progress.Terminate();

					Bars.ProcessEventArgs(new BarUpdateEventArgs(ErrorCode.BrokerOrderError, (string)msg, Operation.Insert, bars, 0, bars.Count - 1));
				}
			}
			catch (Exception exception)
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs("Teltabex.Callback.OnStatusMessageNow: " + exception.Message, LogLevel.Error));
			}
		}

		/// <summary>
		/// Logs on to the quotes server with the IP address and port from the connection options.
		/// No attempt is made while the adapter is disconnecting, while the quotes link is already
		/// connected, or while a quotes connection is in progress.
		/// </summary>
		public void OnTimerQuotesServerTick(object sender, EventArgs e)
		{
			if (adapter.disconnecting || ((PFGTRADEAPI._PFGAPI)Adapter.teltabexServer).QuotesConnectionStatus == PFGTRADEAPI.teltabexConnectionState.teltabexConnected || ((PFGTRADEAPI._PFGAPI)Adapter.teltabexServer).IsQuoteConnectionInProcess)
				return;

			if (Globals.TraceSwitch.Connect)
				Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnTimerQuotesServerTick.QuotesLogOn: ipAddress='" + (adapter.connection.Options as VeltaLia.Cbi.TeltabexOptions).QuotesIPAddress + "' port=" + (adapter.connection.Options as VeltaLia.Cbi.TeltabexOptions).QuotesPort);

			string ipAddr = (adapter.connection.Options as VeltaLia.Cbi.TeltabexOptions).QuotesIPAddress;
			string port = (adapter.connection.Options as VeltaLia.Cbi.TeltabexOptions).QuotesPort.ToString();
			((PFGTRADEAPI._PFGAPI)Adapter.teltabexServer).QuotesLogOn(ref ipAddr, ref port);

			// After each attempt the interval becomes 15000 ms. The first retry follows 500 ms
			// after an error, and later ticks come every 15 seconds while the timer runs.
			timerQuotesServer.Interval = 15000;
		}
		
		/// <summary>
		/// Drives the refresh server logon in two steps. It asks for the user server address until
		/// the address callback has arrived, and after that it logs in whenever the socket is
		/// connected but the refresh link reports Disconnected. The timer stops itself once there
		/// is no server object.
		/// </summary>
		public void OnTimerRefreshServerTick(object sender, EventArgs e)
		{
			if (adapter.disconnecting)
				return;

			if (gotRefreshIPAddress)
			{
				if (Adapter.teltabexServer != null)
				{
                    // The login is sent only when the socket is up and the refresh link is down,
                    // so ticks during a working refresh connection do nothing. Empty address and
                    // session strings are passed by reference.
                    if (((PFGTRADEAPI._PFGAPI)Adapter.teltabexServer).SocketIsConnected() && ((PFGTRADEAPI._PFGAPI)Adapter.teltabexServer).RefreshConnectionStatus() == PFGTRADEAPI.teltabexConnectionState.teltabexDisconnected)
					{
						if (Globals.TraceSwitch.Connect)
							Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnTimerRefreshServerTick.LogInToUserServer");
						string ipAddr = string.Empty;
						string sessionID = string.Empty;
                        ((PFGTRADEAPI._PFGAPI)Adapter.teltabexServer).LogInToUserServer(ref ipAddr, ref sessionID);
					}
				}
				else
				{
					// With the address received but no server object, the timer is stopped and no
					// further attempts are made.
					timerRefreshServer.Stop();
					return;
				}
			}
			else if (Adapter.teltabexServer != null)
			{
				// Without an address, each tick asks for the user server address again until
				// OnRefreshAddressRecievedNow sets the flag.
				if (Globals.TraceSwitch.Connect)
					Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnTimerRefreshServerTick.GetUserServerIP");
                ((PFGTRADEAPI._PFGAPI)Adapter.teltabexServer).GetUserServerIP();
			}
		}
	}
}
