/*
 * Turns the native library's callbacks into updates of the program's data. Each callback copies
 * native arrays and structs into managed values with Read and posts them, with a matching ...Now
 * method, through AsyncInvoke. The ...Now methods look up the adapter's request tables (the
 * requested bars, market data and depth by symbol, orders by client id), taking the locks they
 * share with the adapter, and raise event args on the connection. Order acknowledgements and
 * transactions keep order ids and states in step, while positions and balances overwrite the
 * account's values. GotLastOrderStatus alone writes into the adapter directly on the library's
 * thread.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;
using VeltaLia.Cbi;
using VeltaLia.Data;

namespace VeltaLia.Tda
{
	/// <summary>
	/// Receives the native library's callbacks for one Adapter. The library calls on its own
	/// threads with data that is valid only during the call: each handler copies it out and hands
	/// it to the program's thread without waiting, where the ...Now handler processes it.
	/// </summary>
	internal class Callback
	{
		/// <summary>
		/// The adapter whose tables (requested bars, symbol maps, order maps) the handlers read and
		/// change; it also supplies the session, Cleanup, OnLoggedIn and RequestAccounts.
		/// </summary>
		private Adapter		adapter;
		/// <summary>
		/// Taken from the adapter once, in the constructor; every event below is raised on this
		/// connection.
		/// </summary>
		private Connection	connection;

		/// <summary>
		/// Signatures for AsyncInvoke, one per ...Now method: the posted arguments must match these
		/// in order and type.
		/// </summary>
		private delegate void BarsDelegate(string symbol, ArrayList items, string err);
		private delegate void ObjectDelegate(object value);
		private delegate void PandLDelegate(string account, double realizedPnL);
		private delegate void StatusDelegate(Api.Status oldStatus, Api.Status newStatus);
		private delegate void TextDelegate(string type, string text);
		private delegate void TransactionsDelegate(Api.Transaction[] transactions, Api.Fill[] fills);
		private delegate void DepthDelegate(string symbol, ArrayList bids, ArrayList asks);

		internal Callback(Adapter adapter)
		{
			this.adapter	= adapter;
			this.connection	= adapter.connection;
		}

		/// <summary>
		/// The native thread does not wait here, so every argument must already be a managed copy
		/// that stays valid after the callback returns.
		/// </summary>
		private static void AsyncInvoke(Delegate method, params object[] args)
		{
			Globals.SynchronizeInvoke.AsyncInvoke(method, args);
		}

		/// <summary>
		/// Copies count structs of the given type, laid out back to back from ptr, stepping
		/// Marshal.SizeOf(type) bytes each time; e.g. with a 40-byte struct, item 2 is read at ptr
		/// + 80. A null pointer, or a count of zero or less, gives an empty list, never null. The
		/// offset is computed in 64 bits, so large arrays do not overflow int.
		/// </summary>
		private static ArrayList Read(IntPtr ptr, int count, Type type)
		{
			ArrayList items = new ArrayList();
			for (int i = 0; ptr != IntPtr.Zero && i < count; i++)
				items.Add(Marshal.PtrToStructure(new IntPtr(ptr.ToInt64() + (long) i * Marshal.SizeOf(type)), type));
			return items;
		}

		/// <summary>
		/// Turns a fixed-size native char buffer into a string cut at the first NUL; e.g.
		/// {'A','B','\0','x'} gives "AB". A null array gives an empty string, and a buffer with no
		/// NUL is taken whole.
		/// </summary>
		private static string Text(char[] chars)
		{
			if (chars == null)
				return string.Empty;
			string text = new string(chars);
			return text.IndexOf('\0') >= 0 ? text.Substring(0, text.IndexOf('\0')) : text;
		}

		/// <summary>
		/// The value of key in a key=value~key=value message.
		/// </summary>
		private static string Field(string message, string key)
		{
			// Returns the first pair whose text starts with key followed by '='. For
			// "orderid=5~clientorderid=7", "clientorderid" gives "7" and "orderid" gives "5",
			// because a key only matches at the start of a pair. A missing key gives an empty
			// string.
			foreach (string pair in message.Split('~'))
				if (pair.StartsWith(key + "="))
					return pair.Substring(key.Length + 1);
			return string.Empty;
		}

		#region Native callbacks
		/// <summary>
		/// Intraday bars go to BarsNow as Api.BfItem values; BarsNow tells them apart from daily
		/// Api.HistItem values by their type.
		/// </summary>
		internal void GotBackfill(int passback1, int passback2, string symbol, int tot, IntPtr bfItemsPtr, string err)
		{
			AsyncInvoke(new BarsDelegate(BarsNow), symbol, Read(bfItemsPtr, tot, typeof(Api.BfItem)), err);
		}

		/// <summary>
		/// The struct arrives by ref and is boxed here, which makes a copy that stays valid after
		/// the callback returns.
		/// </summary>
		internal void GotBalances(int passback1, int passback2, ref Api.Balances balances)
		{
			AsyncInvoke(new ObjectDelegate(BalancesNow), balances);
		}

		/// <summary>
		/// Daily bars share BarsNow with GotBackfill; only the item type differs.
		/// </summary>
		internal void GotHistBackfill(int passback1, int passback2, string symbol, int tot, IntPtr histItemsPtr, string err)
		{
			AsyncInvoke(new BarsDelegate(BarsNow), symbol, Read(histItemsPtr, tot, typeof(Api.HistItem)), err);
		}

		/// <summary>
		/// Unlike the other handlers, this one runs on the library's thread. It stores the latest
		/// status text per account under the table's own lock, and a later status for the same
		/// account replaces the earlier one.
		/// </summary>
		internal void GotLastOrderStatus(int passback1, int passback2, string account, string lastOrderStatus)
		{
			lock (adapter.accountId2LastOrderStatus)
				adapter.accountId2LastOrderStatus[account] = lastOrderStatus;
		}

		/// <summary>
		/// Posted with an empty type; MessageNow logs it at information level.
		/// </summary>
		internal void GotMessage(int passback1, int passback2, string msg)
		{
			AsyncInvoke(new TextDelegate(MessageNow), string.Empty, msg);
		}

		/// <summary>
		/// No news subscription is made (Feature.News is not offered); items are logged.
		/// </summary>
		internal void GotNews(int passback1, int passback2, string symbol, int tot, IntPtr newsItemPtr, string err)
		{
			// Each headline is posted as its own log message; when the pointer is null or the
			// count is zero, nothing is posted.
			foreach (Api.NewsItem item in Read(newsItemPtr, tot, typeof(Api.NewsItem)))
				AsyncInvoke(new TextDelegate(MessageNow), string.Empty, "News " + symbol + ": " + Text(item.Headline));
		}

		/// <summary>
		/// Only the realized figure is passed on to the program's thread.
		/// </summary>
		internal void GotPandL(int passback1, int passback2, string account, double PnL, double realizedPnL, double unrealizedPnL)
		{
			AsyncInvoke(new PandLDelegate(PandLNow), account, realizedPnL);
		}

		/// <summary>
		/// Both lists become typed arrays before posting, so TransactionsNow always gets
		/// Api.Transaction[] and Api.Fill[], which are empty when a pointer is null.
		/// </summary>
		internal void GotTransaction(int passback1, int passback2, int totTransactions, IntPtr transactionPtr, int tot, IntPtr fillPtr)
		{
			AsyncInvoke(new TransactionsDelegate(TransactionsNow), (Api.Transaction[]) Read(transactionPtr, totTransactions, typeof(Api.Transaction)).ToArray(typeof(Api.Transaction)),
				(Api.Fill[]) Read(fillPtr, tot, typeof(Api.Fill)).ToArray(typeof(Api.Fill)));
		}

		/// <summary>
		/// The quote is boxed as a copy; QuoteNow later uses its change mask to choose which fields
		/// to raise.
		/// </summary>
		internal void L1Data(int passback1, int passback2, ref Api.Quote quote)
		{
			AsyncInvoke(new ObjectDelegate(QuoteNow), quote);
		}

		/// <summary>
		/// Bids and asks are read as Api.L2Record into separate lists, in the library's order,
		/// which DepthNow takes as book positions 0, 1, 2 and so on.
		/// </summary>
		internal void L2Data(int passback1, int passback2, string symbol, int numBidRows, int numBids, int numAskRows, int numAsks, IntPtr bidsPtr, IntPtr asksPtr)
		{
			AsyncInvoke(new DepthDelegate(DepthNow), symbol, Read(bidsPtr, numBids, typeof(Api.L2Record)), Read(asksPtr, numAsks, typeof(Api.L2Record)));
		}

		/// <summary>
		/// Passes straight to OnOrderAck, which other code can also call with the same msgType and
		/// msg text.
		/// </summary>
		internal void OrderAck(int passback1, int passback2, string msgType, string msg)
		{
			OnOrderAck(msgType, msg);
		}

		internal void OnOrderAck(string msgType, string msg)
		{
			AsyncInvoke(new TextDelegate(OrderAckNow), msgType, msg);
		}

		/// <summary>
		/// Returns at once; nothing is posted to the program's thread.
		/// </summary>
		internal void Ping(int passback1, int passback2, char value)
		{
		}

		/// <summary>
		/// Posts the ArrayList itself; PositionsNow casts the object back to a list of
		/// Api.Position.
		/// </summary>
		internal void Positions(int passback1, int passback2, int tot, IntPtr positionPtr)
		{
			AsyncInvoke(new ObjectDelegate(PositionsNow), Read(positionPtr, tot, typeof(Api.Position)));
		}

		/// <summary>
		/// StatusChangeNow decides on newStatus only; oldStatus appears only in its trace line.
		/// </summary>
		internal void StatusChange(int passback1, int passback2, Api.Status oldStatus, Api.Status newStatus)
		{
			AsyncInvoke(new StatusDelegate(StatusChangeNow), oldStatus, newStatus);
		}

		/// <summary>
		/// Rows arrive as Api.LIIRecordNew and are converted to Api.L2Record before posting, so
		/// DepthNow handles this book the same way as L2Data.
		/// </summary>
		internal void TVLIIData(int passback1, int passback2, string symbol, int numBids, int numAsks, IntPtr bidsPtr, IntPtr asksPtr, IntPtr noiiPtr)
		{
			ArrayList bids = new ArrayList(), asks = new ArrayList();
			foreach (Api.LIIRecordNew row in Read(bidsPtr, numBids, typeof(Api.LIIRecordNew)))
				bids.Add(ToL2Record(row));
			foreach (Api.LIIRecordNew row in Read(asksPtr, numAsks, typeof(Api.LIIRecordNew)))
				asks.Add(ToL2Record(row));
			AsyncInvoke(new DepthDelegate(DepthNow), symbol, bids, asks);
		}

		/// <summary>
		/// Copies only MMID, Price and Size; the other fields of the new record keep their default
		/// values.
		/// </summary>
		private static Api.L2Record ToL2Record(Api.LIIRecordNew row)
		{
			Api.L2Record record = new Api.L2Record();
			record.MMID		= row.MMID;
			record.Price	= row.Price;
			record.Size		= row.Size;
			return record;
		}
		#endregion

		#region Processing on the program's thread
		private void BalancesNow(object value)
		{
			try
			{
				Api.Balances	balances	= (Api.Balances) value;
				// The account is found by the name in the native buffer; balances for an account
				// the connection does not have are dropped.
				Account			account		= connection.Accounts.FindByName(Text(balances.Account));
				if (account == null)
					return;
				// Three values are raised: stock buying power, cash balance, and account value as
				// net liquidation.
				AccountValue(account, AccountItem.BuyingPower, balances.StockBuyingPower);
				AccountValue(account, AccountItem.CashValue, balances.CashBalance);
				AccountValue(account, AccountItem.NetLiquidation, balances.AccountValue);
			}
			catch (Exception ex) { LogEventArgs.ProcessEventArgs(new LogEventArgs("Tda.Balances: " + ex.Message, LogLevel.Error)); }
		}

		private void AccountValue(Account account, AccountItem item, double value)
		{
			// One account update in US dollars, stamped with the connection's current time.
			connection.ProcessEventArgs(new AccountUpdateEventArgs(connection, ErrorCode.NoError, string.Empty, account, item, Currency.UsDollar, value, connection.Now));
		}

		/// <summary>
		/// Ends the adapter's bars request with the bars between its From and To dates.
		/// </summary>
		private void BarsNow(string symbol, ArrayList items, string err)
		{
			Bars bars = adapter.requestedBars;
			// Only the pending request is served. Items for another symbol, or items that arrive
			// when no request is pending, are ignored and leave the request in place.
			if (bars == null || Adapter.ToNativeSymbol(bars.Instrument) != symbol)
				return;
			// Cleared before the items are read, so a later callback for the same symbol cannot
			// add to these bars again, even if parsing fails.
			adapter.requestedBars = null;
			try
			{
				foreach (object item in items)
				{
					DateTime time;
					double open, high, low, close;
					long volume;
					if (item is Api.BfItem)
					{
						Api.BfItem bf = (Api.BfItem) item;
						// Date and Time are zero-padded to yyyyMMdd and HHmmss and read as UTC,
						// then shown in local time; e.g. Time 93000 pads to 093000, which is
						// 09:30:00 UTC.
						time = DateTime.ParseExact(bf.Date.ToString("00000000") + bf.Time.ToString("000000"), "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal).ToLocalTime();
						open = bf.Open; high = bf.High; low = bf.Low; close = bf.Close; volume = bf.Volume;
					}
					else
					{
						Api.HistItem hist = (Api.HistItem) item;
						// Daily items carry a date only, read as midnight with no time zone
						// conversion.
						time = DateTime.ParseExact(hist.Date.ToString("00000000"), "yyyyMMdd", CultureInfo.InvariantCulture);
						open = hist.Open; high = hist.High; low = hist.Low; close = hist.Close; volume = hist.Volume;
					}
					// Compared by calendar date only, so bars on both the From day and the To day
					// are kept.
					if (time.Date < bars.From.Date || time.Date > bars.To.Date)
						continue;
					bars.Add(open, high, low, close, time, volume, 0, false);
				}
			}
			catch (Exception ex) { err = ex.Message; }
			// A parse error replaces the library's err, and any error is reported as Panic with
			// the prefixed message; bars added before the error stay in. The range ends at Count -
			// 1, which is -1 when no bar was added.
			Bars.ProcessEventArgs(new BarUpdateEventArgs(err == null || err.Length == 0 ? ErrorCode.NoError : ErrorCode.Panic, err == null || err.Length == 0 ? string.Empty : "TDA: " + err, Operation.Insert, bars, 0, bars.Count - 1));
		}

		/// <summary>
		/// Rows of a book snapshot: rows that are there are updated, new ones inserted and those
		/// beyond the snapshot removed.
		/// </summary>
		private void DepthNow(string symbol, ArrayList bids, ArrayList asks)
		{
			MarketDepth marketDepth;
			// The depth table is shared with the adapter, so only the lookup is locked; the events
			// below are raised outside the lock. A symbol with no depth entry is ignored.
			lock (adapter.symbol2MarketDepth)
				marketDepth = (MarketDepth) adapter.symbol2MarketDepth[symbol];
			if (marketDepth == null)
				return;
			try
			{
				Depth(marketDepth, MarketDataType.Bid, marketDepth.Bid, bids);
				Depth(marketDepth, MarketDataType.Ask, marketDepth.Ask, asks);
			}
			catch (Exception ex) { LogEventArgs.ProcessEventArgs(new LogEventArgs("Tda.L2Data: " + ex.Message, LogLevel.Error)); }
		}

		/// <summary>
		/// Compares the snapshot with the rows already held, row by row. Row i with the same
		/// rounded price and size is skipped, a differing row is updated, and a row past rows.Count
		/// is inserted. Held rows beyond the snapshot are removed. E.g. with 3 rows held and a
		/// 2-row snapshot in which row 1 changed: row 1 is updated and row 2 is removed.
		/// </summary>
		private void Depth(MarketDepth marketDepth, MarketDataType marketDataType, MarketDepthRowCollection rows, ArrayList records)
		{
			for (int i = 0; i < records.Count; i++)
			{
				Api.L2Record	record	= (Api.L2Record) records[i];
				// Rounded to tick size before the comparison, so a price that differs only below
				// one tick counts as unchanged.
				double			price	= marketDepth.Instrument.MasterInstrument.Round2TickSize(record.Price);
				if (i < rows.Count && rows[i].Price == price && rows[i].Volume == record.Size)
					continue;
				connection.ProcessEventArgs(new MarketDepthEventArgs(marketDepth, ErrorCode.NoError, string.Empty, i, Text(record.MMID), i < rows.Count ? Operation.Update : Operation.Insert, marketDataType, price, record.Size, connection.Now));
			}
			// Removed from the highest index down, so removing one row does not shift the index of
			// the rows still to be removed.
			for (int i = rows.Count - 1; i >= records.Count; i--)
				connection.ProcessEventArgs(new MarketDepthEventArgs(marketDepth, ErrorCode.NoError, string.Empty, i, rows[i].MarketMaker, Operation.Remove, marketDataType, rows[i].Price, rows[i].Volume, connection.Now));
		}

		private void MessageNow(string type, string text)
		{
			// Every text is logged at information level with the TDA prefix, whatever its type.
			LogEventArgs.ProcessEventArgs(new LogEventArgs("TDA: " + text, LogLevel.Information));
		}

		/// <summary>
		/// An acknowledged order gets TDA's order number as its id; a changed one the number of the
		/// order that replaces it. Refusals leave the order as it was (a change goes back to the
		/// order's last values); a rejected order ends as Rejected.
		/// </summary>
		internal void OrderAckNow(string msgType, string msg)
		{
			try
			{
				if (Globals.TraceSwitch.Order)
					Trace.WriteLine("(" + connection.Name + ") Tda.Adapter.OrderAck: " + msgType + " '" + msg + "'");

				int		clientId;
				Order	order	= null;
				// A missing or non-numeric clientorderid leaves clientId at 0, so the lookup can
				// only find an order stored under 0.
				int.TryParse(Field(msg, "clientorderid"), out clientId);
				// The order is taken out of clientId2Order under the adapter's order lock, so each
				// client id is handled once: a second message for the same id finds nothing and
				// returns.
				lock (adapter.syncOrders[0])
				{
					order = (Order) adapter.clientId2Order[clientId];
					adapter.clientId2Order.Remove(clientId);
				}
				if (order == null)
					return;

				// Both are empty strings when the message lacks these fields.
				string orderId	= Field(msg, "orderid");
				string error	= Field(msg, "error");
				switch (msgType)
				{
					case "OrderAck":
						// The order takes the library's order number as its id and becomes
						// Accepted, keeping its own prices and quantities.
						connection.ProcessEventArgs(new OrderStatusEventArgs(order, ErrorCode.NoError, string.Empty, orderId, order.LimitPrice, order.StopPrice, order.Quantity, order.AvgFillPrice, order.Filled, OrderState.Accepted, connection.Now));
						break;
					case "ModifyAck":
						lock (adapter.syncOrders[0])
						{
							// Under the same lock, maps the new number back to the old id and
							// records the old order's state, before the event below gives the
							// order the new number.
							adapter.newOrder2OldOrderId[orderId] = order.OrderId;
							adapter.oldOrderOrderStates[order.OrderId] = order.OrderState;
						}
						connection.ProcessEventArgs(new OrderStatusEventArgs(order, ErrorCode.NoError, string.Empty, orderId, order.LimitPrice, order.StopPrice, order.Quantity, order.AvgFillPrice, order.Filled, OrderState.Accepted, connection.Now));
						break;
					// No event is raised here; the cancelled state is set by TransactionsNow when
					// a transaction shows Canceled.
					case "CancelAck":
						break;
					case "CancelReject":
						// The order keeps its id and returns to the last state that was neither
						// pending cancel nor pending change.
						connection.ProcessEventArgs(new OrderStatusEventArgs(order, ErrorCode.UnableToCancelOrder, "TDA: " + error, order.OrderId, order.LimitPrice, order.StopPrice, order.Quantity, order.AvgFillPrice, order.Filled, LastState(order), connection.Now));
						break;
					case "ModifyReject":
						double	limitPrice	= order.LimitPrice;
						double	stopPrice	= order.StopPrice;
						int		quantity	= order.Quantity;
						// Prices and quantity come from the newest history entry when there is
						// one, otherwise from the order itself.
						if (order.History.Count > 0)
						{
							OrderStatusEventArgs last = (OrderStatusEventArgs) order.History[order.History.Count - 1];
							limitPrice	= last.LimitPrice;
							stopPrice	= last.StopPrice;
							quantity	= last.Quantity;
						}
						connection.ProcessEventArgs(new OrderStatusEventArgs(order, ErrorCode.UnableToChangeOrder, "TDA: " + error, order.OrderId, limitPrice, stopPrice, quantity, order.AvgFillPrice, order.Filled, LastState(order), connection.Now));
						break;
					default:
						// Any other message type ends the order as Rejected, with the error text.
						connection.ProcessEventArgs(new OrderStatusEventArgs(order, ErrorCode.OrderRejected, "TDA: " + error, order.OrderId, order.LimitPrice, order.StopPrice, order.Quantity, order.AvgFillPrice, order.Filled, OrderState.Rejected, connection.Now));
						break;
				}
			}
			catch (Exception ex) { LogEventArgs.ProcessEventArgs(new LogEventArgs("Tda.OrderAck: " + ex.Message, LogLevel.Error)); }
		}

		/// <summary>
		/// The state the order had before the pending cancel or change that TDA refused.
		/// </summary>
		private static OrderState LastState(Order order)
		{
			// Walks the history from newest to oldest; e.g. Accepted, Working, PendingChange gives
			// Working. With no such entry, or no history at all, the result is Working.
			for (int i = order.History.Count - 1; i >= 0; i--)
			{
				OrderState state = ((OrderStatusEventArgs) order.History[i]).OrderState;
				if (state != OrderState.PendingCancel && state != OrderState.PendingChange)
					return state;
			}
			return OrderState.Working;
		}

		private void PandLNow(string accountName, double realizedPnL)
		{
			// Values for an unknown account name are dropped.
			Account account = connection.Accounts.FindByName(accountName);
			if (account != null)
				AccountValue(account, AccountItem.RealizedProfitLoss, realizedPnL);
		}

		/// <summary>
		/// The account's positions: each reported one is inserted or updated, the account's other
		/// positions are removed.
		/// </summary>
		private void PositionsNow(object value)
		{
			try
			{
				// Maps each account to the instruments reported for it in this batch; the removals
				// below depend on it.
				Hashtable seen = new Hashtable();
				foreach (Api.Position native in (ArrayList) value)
				{
					Account		account		= connection.Accounts.FindByName(Text(native.Account));
					Instrument	instrument	= adapter.ToInstrument(Text(native.Symbol));
					if (account == null || instrument == null)
						continue;
					// Creates the account's list the first time the account appears.
					seen[account] = seen[account] == null ? new ArrayList() : seen[account];
					((ArrayList) seen[account]).Add(instrument);

					// Any position type other than SHORT, in any letter case, counts as long.
					// Quantity is made positive, so -200 becomes 200.
					MarketPosition	marketPosition	= Text(native.PositionType).ToUpper() == "SHORT" ? MarketPosition.Short : MarketPosition.Long;
					Position		position		= account.Positions.FindByInstrument(instrument);
					connection.ProcessEventArgs(new PositionUpdateEventArgs(connection, ErrorCode.NoError, string.Empty, position == null ? Operation.Insert : Operation.Update, account, instrument, marketPosition, (int) Math.Abs(native.Quantity), Currency.UsDollar, native.AveragePrice));
				}
				// Walks copies of the collections, so the loops still work if the Remove events
				// change them. Any position not in the report is removed, including every position
				// when the report is empty.
				foreach (Account account in new ArrayList(connection.Accounts))
					foreach (Position position in new ArrayList(account.Positions))
						if (seen[account] == null || !((ArrayList) seen[account]).Contains(position.Instrument))
							connection.ProcessEventArgs(new PositionUpdateEventArgs(connection, ErrorCode.NoError, string.Empty, Operation.Remove, account, position.Instrument, position.MarketPosition, position.Quantity, position.Currency, position.AvgPrice));
			}
			catch (Exception ex) { LogEventArgs.ProcessEventArgs(new LogEventArgs("Tda.Positions: " + ex.Message, LogLevel.Error)); }
		}

		/// <summary>
		/// A level 1 quote: each field whose bit is set in the change mask.
		/// </summary>
		private void QuoteNow(object value)
		{
			try
			{
				Api.Quote	quote	= (Api.Quote) value;
				MarketData	marketData;
				// The table is shared with the adapter, so the lookup is locked; a symbol with no
				// market data entry is ignored.
				lock (adapter.symbol2MarketData)
					marketData = (MarketData) adapter.symbol2MarketData[Text(quote.Symbol)];
				if (marketData == null)
					return;

				// TradeTime is taken as Unix seconds in UTC and shown in local time; zero or less
				// falls back to the connection's clock.
				DateTime time = quote.TradeTime > 0 ? new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(quote.TradeTime).ToLocalTime() : connection.Now;
				// Fields are raised only when their bit is set, in the order last, bid, ask, high,
				// low, open, previous close, volume. Price-only fields pass volume 0, and volume
				// passes price 0.
				long mask = quote.ChangeFieldMask;
				if ((mask & (long) Api.QuoteMask.Last) != 0)		MarketData(marketData, MarketDataType.Last, quote.Last, quote.Lastsize, time);
				if ((mask & (long) Api.QuoteMask.Bid) != 0)			MarketData(marketData, MarketDataType.Bid, quote.Bid, quote.BidSize, time);
				if ((mask & (long) Api.QuoteMask.Ask) != 0)			MarketData(marketData, MarketDataType.Ask, quote.Ask, quote.AskSize, time);
				if ((mask & (long) Api.QuoteMask.High) != 0)		MarketData(marketData, MarketDataType.DailyHigh, quote.High, 0, time);
				if ((mask & (long) Api.QuoteMask.Low) != 0)			MarketData(marketData, MarketDataType.DailyLow, quote.Low, 0, time);
				if ((mask & (long) Api.QuoteMask.Open) != 0)		MarketData(marketData, MarketDataType.Opening, quote.Open, 0, time);
				if ((mask & (long) Api.QuoteMask.PrevClose) != 0)	MarketData(marketData, MarketDataType.LastClose, quote.PrevClose, 0, time);
				if ((mask & (long) Api.QuoteMask.Volume) != 0)		MarketData(marketData, MarketDataType.DailyVolume, 0, quote.Volume, time);
			}
			catch (Exception ex) { LogEventArgs.ProcessEventArgs(new LogEventArgs("Tda.L1Data: " + ex.Message, LogLevel.Error)); }
		}

		private void MarketData(MarketData marketData, MarketDataType marketDataType, double price, long volume, DateTime time)
		{
			// Every price except daily volume's is rounded to tick size and dropped when it is
			// zero or negative after rounding.
			if (marketDataType != MarketDataType.DailyVolume)
			{
				price = marketData.Instrument.MasterInstrument.Round2TickSize(price);
				if (price <= 0)
					return;
			}
			// Last, bid, ask and daily volume also need a positive volume, except for index
			// instruments.
			if ((marketDataType == MarketDataType.Ask || marketDataType == MarketDataType.Bid || marketDataType == MarketDataType.Last || marketDataType == MarketDataType.DailyVolume)
					&& volume <= 0 && marketData.Instrument.MasterInstrument.InstrumentType != InstrumentType.Index)
				return;
			connection.ProcessEventArgs(new MarketDataEventArgs(marketData, ErrorCode.NoError, string.Empty, marketDataType, price, volume, time));
		}

		/// <summary>
		/// A failed log-in ends the connection with the adapter's message; a running session
		/// brings the accounts in; a dead one is reported lost.
		/// </summary>
		private void StatusChangeNow(Api.Status oldStatus, Api.Status newStatus)
		{
			try
			{
				if (Globals.TraceSwitch.Connect)
					Trace.WriteLine("(" + connection.Name + ") Tda.Adapter.StatusChange: " + oldStatus + " -> " + newStatus);

				switch (newStatus)
				{
					case Api.Status.LoginFailed:
						// Adapter state is cleaned up before the connection is reported
						// disconnected with a log-in error.
						adapter.Cleanup();
						connection.ProcessEventArgs(new ConnectionStatusEventArgs(connection, ErrorCode.LoginFailed, "Unable to log in to TDA. User name or password are not correct.", ConnectionStatus.Disconnected, ConnectionStatus.Disconnected));
						break;
					case Api.Status.Running:
						// Log-in completes only once: a Running status does nothing when the
						// connection is already connected or the adapter has no session.
						if (connection.Status != ConnectionStatus.Connected && adapter.session != 0)
							adapter.OnLoggedIn();
						break;
					case Api.Status.ConnectionDied:
					case Api.Status.KeepAliveInvalid:
					case Api.Status.SystemTemporarilyUnavailable:
						// Only a connected connection is torn down, so a repeated failure status
						// is ignored; the status name becomes the error text.
						if (connection.Status == ConnectionStatus.Connected)
						{
							adapter.Cleanup();
							connection.ProcessEventArgs(new ConnectionStatusEventArgs(connection, ErrorCode.ServerConnectionIsBroken, "TDA: " + newStatus, ConnectionStatus.Disconnected, ConnectionStatus.Disconnected));
						}
						break;
				}
			}
			catch (Exception ex) { LogEventArgs.ProcessEventArgs(new LogEventArgs("Tda.StatusChange: " + ex.Message, LogLevel.Error)); }
		}

		/// <summary>
		/// Order states and fills: the order (found by its TDA number) takes the state TDA shows,
		/// and each fill not seen yet becomes an execution. An open order the program does not
		/// know (placed elsewhere) is created as external; a replaced order's own state is passed
		/// over, as the order that replaces it carries on. New fills bring the positions and
		/// account values up to date.
		/// </summary>
		private void TransactionsNow(Api.Transaction[] transactions, Api.Fill[] fills)
		{
			try
			{
				foreach (Api.Transaction transaction in transactions)
				{
					string	status	= Text(transaction.DisplayStatus);
					string	orderId	= Text(transaction.OrderNumber);
					Account	account	= connection.Accounts.FindByName(Text(transaction.Account));
					if (account == null || status == "Replaced")
						continue;

					// Matched by the library's order number, which OrderAckNow set as the order's
					// id.
					Order order = account.Orders.FindByOrderId(orderId);
					if (order == null)
					{
						Instrument instrument = adapter.ToInstrument(Text(transaction.Symbol));
						// Unknown orders are created only while Open; finished ones are skipped.
						// Action B is a buy and anything else a sell. Type L, S and SL map to
						// limit, stop and stop-limit, and anything else to market. The order is
						// day-only and marked External.
						if (instrument == null || status != "Open")
							continue;
						string type = Text(transaction.OrderType);
						order = account.CreateOrder(instrument, Text(transaction.Action) == "B" ? OrderAction.Buy : OrderAction.Sell,
							type == "L" ? OrderType.Limit : type == "S" ? OrderType.Stop : type == "SL" ? OrderType.StopLimit : OrderType.Market,
							TimeInForce.Day, (int) transaction.InitialQuantity, transaction.LimitPrice, transaction.StopPrice, 0, 0, OrderState.Initialized, string.Empty, string.Empty, null, null, true, "External", null, false, OrderEntry.Manual);
					}

					OrderState state;
					switch (status)
					{
						case "Filled":		state = OrderState.Filled;		break;
						case "Canceled":	state = OrderState.Cancelled;	break;
						case "Rejected":	state = OrderState.Rejected;	break;
						// Any other status counts as part filled once some quantity has filled,
						// and as working otherwise.
						default:			state = transaction.FilledQuantity > 0 ? OrderState.PartFilled : OrderState.Working; break;
					}
					// While a cancel is pending, a plain Working report is skipped so the order
					// stays PendingCancel; part fills and final states still go through.
					if (order.OrderState == OrderState.PendingCancel && state == OrderState.Working)
						continue;
					connection.ProcessEventArgs(new OrderStatusEventArgs(order, ErrorCode.NoError, string.Empty, orderId, transaction.LimitPrice, transaction.StopPrice, (int) transaction.InitialQuantity, transaction.AverageFillPrice, (int) transaction.FilledQuantity, state, connection.Now));
				}

				bool filled = false;
				foreach (Api.Fill fill in fills)
				{
					Account		account		= connection.Accounts.FindByName(Text(fill.Account));
					Instrument	instrument	= adapter.ToInstrument(Text(fill.Symbol));
					string		executionId	= Text(fill.ID);
					// A fill whose id the account already has is skipped, so a fill sent again
					// does not create a second execution.
					if (account == null || instrument == null || account.Executions.FindByExecId(executionId) != null)
						continue;
					// The stamp is read as yyyyMMddHHmmss in UTC and shown in local time. A badly
					// formed stamp throws into the catch, so the remaining fills in the batch are
					// not processed.
					DateTime time = DateTime.ParseExact(Text(fill.TimeStamp), "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal).ToLocalTime();
					// Action B becomes Long and any other action Short; the fill's order number
					// links the execution to its order.
					connection.ProcessEventArgs(new ExecutionUpdateEventArgs(connection, ErrorCode.NoError, string.Empty, Operation.Insert, executionId, account, instrument, Exchange.Default, time,
						Text(fill.Action) == "B" ? MarketPosition.Long : MarketPosition.Short, Text(fill.OrderNumber), (int) fill.Quantity, fill.Price, false));
					filled = true;
				}
				// positions and account values change with a fill
				if (filled && adapter.session != 0)
					adapter.RequestAccounts(false);
			}
			catch (Exception ex) { LogEventArgs.ProcessEventArgs(new LogEventArgs("Tda.GotTransaction: " + ex.Message, LogLevel.Error)); }
		}
		#endregion
	}
}
