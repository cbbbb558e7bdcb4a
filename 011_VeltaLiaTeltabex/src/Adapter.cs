/*
 * Links a platform connection to the broker through one API object shared by all adapters in the
 * process. Connect creates that object when no adapter holds it, counts itself in, hooks a fresh
 * Callback to its events, then logs on to the trade server and then the quotes server; Disconnect
 * logs off, unhooks and drops the object once the count reaches zero. Market data and depth share
 * one Quotes entry per broker description. Orders, bars and subscriptions first resolve a
 * Commodity from commodities and are refused or logged when none matches.
 */
#region Using declarations
using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using VeltaLia.Adapter;
using VeltaLia.Cbi;
using VeltaLia.Data;
#endregion

namespace VeltaLia.Teltabex
{
	/// <summary>
	/// Teltabex broker: orders, fills, accounts and positions on the trade and refresh channels,
	/// level 1 prices and depth on the quotes channel and minute, day and tick history, all through
	/// the broker's API object PFGTRADEAPI, whose events Callback handles. The API object is one
	/// per process (teltabexServer), shared by the connections that use it (activeConnections).
	/// Instruments are named to the broker by their Provider1 (Teltabex) symbol, the part before
	/// '|', followed for futures by the contract month as in the instrument's full name.
	/// </summary>
	public class Adapter : IAdapter, IMarketData, IMarketDepth, IBars, VeltaLia.Adapter.IOrder, IOrderChange
	{
		/// <summary>
		/// Counts adapters between Connect and Disconnect. Whenever Connect creates the server it
		/// resets this to 0 before its increment, so a count that went below zero does not carry
		/// over.
		/// </summary>
		internal static int			activeConnections		= 0;
		/// <summary>
		/// Typed as object and cast by Server. It is null before the first Connect and after the
		/// last Disconnect, and Server then returns null, which is why Disconnect and Unfeed test
		/// this field first.
		/// </summary>
		internal static object		teltabexServer			= null;

		/// <summary>
		/// A new Callback on every Connect. Wire hooks its handlers, so it must exist before
		/// Wire(true), and Disconnect unhooks only when it is set.
		/// </summary>
		private Callback			callback				= null;
		/// <summary>broker symbol → Commodity, from the "^RC^" commodity list</summary>
		internal Hashtable			commodities				= new Hashtable();
		internal Connection			connection;
		/// <summary>
		/// Set false in Connect and true at the start of Disconnect, before the timers stop and the
		/// log-offs run.
		/// </summary>
		internal bool				disconnecting			= false;
		/// <summary>description (the quotes records' key) → Quotes</summary>
		internal Hashtable			feeds					= new Hashtable();
		/// <summary>
		/// The one outstanding bars request. A second Request before the first is done overwrites
		/// these three fields.
		/// </summary>
		internal Bars				requestedBars			= null;
		internal Commodity			requestedBarsCommodity	= null;
		/// <summary>
		/// One file per connection name in the temp folder, reused by every tick request of that
		/// connection.
		/// </summary>
		internal string				tickFileName			= null;

		/// <summary>
		/// A contract as the broker lists it. Prices travel as text in the broker's units; the
		/// instrument's price is that value times digits (the part after '|' of the instrument's
		/// Provider1 name, 1 without it).
		/// </summary>
		internal class Commodity
		{
			/// <summary>
			/// Scale from broker units to instrument price: with digits 0.01, the text "123.45"
			/// becomes 1.2345, and ToText turns 1.2345 back into "123.45".
			/// </summary>
			internal double		digits;
			internal string		key;
			internal int		multiplier;
			internal string		name;
			internal char		priceFormat;
			internal string		symbol;
			internal double		tickSize;
			internal double		value;

			internal Commodity(string symbol, string name, int multiplier, double value, double tickSize, char priceFormat, double digits, string key)
			{
				this.symbol			= symbol;
				this.name			= name;
				this.multiplier		= multiplier;
				this.value			= value;
				this.tickSize		= tickSize;
				this.priceFormat	= priceFormat;
				this.digits			= digits;
				this.key			= key;
			}

			/// <summary>
			/// The instrument's price of a broker price; rounded to the tick size when asked (fill
			/// prices and averages are kept as they are).
			/// </summary>
			internal double ToDouble(Instrument instrument, string text, bool round2TickSize)
			{
				// The invariant culture keeps '.' as the decimal point whatever the user's
				// culture. text must be non-null because Trim is called on it, and non-numeric
				// text throws FormatException.
				double price = Convert.ToDouble(text.Trim(), CultureInfo.InvariantCulture) * digits;
				// Rounds to the master instrument's tick size, not to this commodity's tickSize
				// field.
				return round2TickSize ? instrument.MasterInstrument.Round2TickSize(price) : price;
			}

			internal string ToText(double price)
			{
				// Up to ten decimals, with no trailing zeros or group separators: 1500 with digits
				// 1 gives "1500", and 1.2345 with digits 0.01 gives "123.45".
				return (price / digits).ToString("0.##########", CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// A subscribed quotes feed: the market data and depth that its records update.
		/// </summary>
		internal class Quotes
		{
			internal Commodity		commodity;
			internal Instrument		instrument;
			/// <summary>
			/// Null while no one subscribes to that side. Unfeed removes the whole entry once both
			/// sides are null.
			/// </summary>
			internal MarketData		marketData		= null;
			internal MarketDepth	marketDepth		= null;

			internal Quotes(Commodity commodity, Instrument instrument)
			{
				this.commodity	= commodity;
				this.instrument	= instrument;
			}

			internal double ToDouble(string text)
			{
				return commodity.ToDouble(instrument, text, true);
			}
		}

		/// <summary>
		/// Only keeps the connection. Nothing talks to the broker before Connect.
		/// </summary>
		internal Adapter(Connection connection)
		{
			this.connection = connection;
		}

		private PFGTRADEAPI.PFGAPIClass Server
		{
			// Returns null when teltabexServer is null, so a member call through it would throw.
			get { return (PFGTRADEAPI.PFGAPIClass) teltabexServer; }
		}

		#region IAdapter Members
		/// <summary>
		/// Logs on to the trade server (which hands on the refresh server) and the quotes server.
		/// The connection turns Connected in Callback.EventuallyConnected, once all three channels
		/// are up and the accounts, commodities, orders, fills and positions have come in.
		/// </summary>
		public void Connect()
		{
			// The options must be TeltabexOptions, or the cast throws InvalidCastException.
			TeltabexOptions options = (TeltabexOptions) connection.Options;

			if (Globals.TraceSwitch.Connect)
				Trace.WriteLine("(" + connection.Name + ") Teltabex.Adapter.Connect: account='" + options.Account + "' trade='" + options.TradeIPAddress + ":" + options.TradePort + "' quotes='" + options.QuotesIPAddress + ":" + options.QuotesPort + "'");

			disconnecting = false;
			// Emptied so that ToCommodity returns null for every instrument until commodities is
			// filled again.
			commodities.Clear();
			// Locked like Feed and Unfeed, which also read and change feeds.
			lock (feeds)
				feeds.Clear();

			// For example, on the first Connect the field is null, so a new object is created and
			// the count goes from 0 to 1; a second adapter reuses that object and raises the count
			// to 2.
			if (teltabexServer == null || activeConnections <= 0)
			{
				teltabexServer		= new PFGTRADEAPI.PFGAPIClass();
				activeConnections	= 0;
			}
			activeConnections++;

			// Hooked before LogOn and QuotesLogOn are called, so the handlers are in place for any
			// event from then on.
			callback = new Callback(this);
			Wire(true);
			callback.timerQuotesServer.Tick		+= new EventHandler(callback.OnTimerQuotesServerTick);
			callback.timerRefreshServer.Tick	+= new EventHandler(callback.OnTimerRefreshServerTick);

			connection.AccountItems		= new AccountItem[] { AccountItem.CashValue, AccountItem.NetLiquidation };
			connection.Actions			= new OrderAction[] { OrderAction.Buy, OrderAction.Sell };
			connection.Currencies		= new Currency[] { Currency.UsDollar };
			connection.Features			= new Feature[] { Feature.Bars1Minute, Feature.BarsDaily, Feature.BarsTick, Feature.MarketData, Feature.MarketDepth, Feature.Order, Feature.OrderChange };
			// Currencies are offered as an instrument type only when options.TradeCurrencies is
			// set.
			connection.InstrumentTypes	= options.TradeCurrencies ? new InstrumentType[] { InstrumentType.Future, InstrumentType.Currency } : new InstrumentType[] { InstrumentType.Future };
			connection.MarketDataTypes	= new MarketDataType[] { MarketDataType.Ask, MarketDataType.Bid, MarketDataType.DailyHigh, MarketDataType.DailyLow, MarketDataType.Last, MarketDataType.LastClose, MarketDataType.Opening };
			connection.MarketPositions	= new MarketPosition[] { MarketPosition.Long, MarketPosition.Short };
			connection.OrderStates		= new OrderState[] { OrderState.Accepted, OrderState.Cancelled, OrderState.Filled, OrderState.Initialized, OrderState.PartFilled, OrderState.PendingCancel, OrderState.PendingChange, OrderState.PendingSubmit, OrderState.Rejected, OrderState.Working };
			connection.OrderTypes		= new OrderType[] { OrderType.Limit, OrderType.Market, OrderType.Stop, OrderType.StopLimit };
			connection.TimeInForces		= new TimeInForce[] { TimeInForce.Day, TimeInForce.Gtc };

			// The API takes every argument by ref, hence the locals. The port is passed as
			// invariant text.
			string tradeIP		= options.TradeIPAddress;
			string tradePort	= options.TradePort.ToString(CultureInfo.InvariantCulture);
			string account		= options.Account;
			string password		= options.Password;
			string blockId		= options.BlockId;
			// The trade log-on is called before the quotes log-on.
			Server.LogOn(ref tradeIP, ref tradePort, ref account, ref password, ref blockId);

			string quotesIP		= options.QuotesIPAddress;
			string quotesPort	= options.QuotesPort.ToString(CultureInfo.InvariantCulture);
			Server.QuotesLogOn(ref quotesIP, ref quotesPort);
		}

		public void Disconnect()
		{
			if (Globals.TraceSwitch.Connect)
				Trace.WriteLine("(" + connection.Name + ") Teltabex.Adapter.Disconnect");

			disconnecting = true;
			if (callback != null)
			{
				// The timers stop before the log-offs, so no tick handler runs during them.
				callback.timerQuotesServer.Stop();
				callback.timerRefreshServer.Stop();
			}

			// Skipped when no server exists, for example on a Disconnect after the last one
			// dropped it. The Disconnected status at the end is still sent.
			if (teltabexServer != null)
			{
				Server.QuotesLogOff();
				Server.LogOff();
				if (callback != null)
					Wire(false);
				// With two adapters, the count goes from 2 to 1 and the server stays; the last
				// Disconnect takes it to 0 and drops it, so the next Connect creates a new one.
				if (--activeConnections <= 0)
				{
					activeConnections	= 0;
					teltabexServer		= null;
				}
			}
			lock (feeds)
				feeds.Clear();

			// Sent in every case, whether or not a server existed.
			connection.ProcessEventArgs(new ConnectionStatusEventArgs(connection, ErrorCode.NoError, string.Empty, ConnectionStatus.Disconnected, ConnectionStatus.Disconnected));
		}

		/// <summary>
		/// The broker has no look-up: a caller that still asks is released at once.
		/// </summary>
		public void InstrumentLookup(Instrument instrumentTemplate)
		{
			connection.Pulse();
		}
		#endregion

		#region IBars Members
		/// <summary>
		/// One request at a time: minute and day bars come back as text through
		/// Callback.OnHistoricQuotesNow, ticks are written to tickFileName and read from there.
		/// </summary>
		public void Request(Bars bars)
		{
			if (Globals.TraceSwitch.Bars)
				Trace.WriteLine("(" + connection.Name + ") Teltabex.Adapter.Request: " + bars.ToString());

			// Null when the Provider1 symbol is missing from commodities, as it is right after
			// Connect cleared them.
			Commodity commodity = ToCommodity(bars.Instrument);
			if (commodity == null)
			{
				// Fails the whole range 0 to Count - 1 and leaves the request fields untouched.
				Bars.ProcessEventArgs(new BarUpdateEventArgs(ErrorCode.Panic, "Unknown instrument '" + bars.Instrument.FullName + "'", Operation.Insert, bars, 0, bars.Count - 1));
				return;
			}

			requestedBars			= bars;
			requestedBarsCommodity	= commodity;
			// Day goes as "D", Tick as "T", and every other period as "M".
			string period			= bars.Period.Id == PeriodType.Day ? "D" : bars.Period.Id == PeriodType.Tick ? "T" : "M";
			// For a connection named "Sim", this is Teltabex.Sim.ticks in the temp folder.
			tickFileName			= Path.Combine(Path.GetTempPath(), "Teltabex." + connection.Name + ".ticks");

			Gui.Globals.Progress.Initialize(0, false, null);
			Gui.Globals.Progress.Message = "Loading data... " + bars.Instrument.FullName + "  (" + bars.From.ToString(Globals.CurrentCulture.DateTimeFormat.ShortDatePattern) + " - " + bars.To.ToString(Globals.CurrentCulture.DateTimeFormat.ShortDatePattern) + ") ";

			// From and To go as eight invariant digits (year, month, day), and the instrument goes
			// by its broker description.
			Server.RequestHistoricQuotes(ToDescription(bars.Instrument), period, bars.From.ToString("yyyyMMdd", CultureInfo.InvariantCulture), bars.To.ToString("yyyyMMdd", CultureInfo.InvariantCulture), tickFileName);
		}
		#endregion

		#region IMarketData, IMarketDepth Members
		public void Subscribe(MarketData marketData)
		{
			if (Globals.TraceSwitch.MarketData)
				Trace.WriteLine("(" + connection.Name + ") Teltabex.Adapter.Subscribe.MarketData: '" + marketData.Instrument.FullName + "'");

			// Null for an unknown instrument, which Feed has already logged. A later subscriber
			// for the same description replaces an earlier one here.
			Quotes quote = Feed(marketData.Instrument);
			if (quote != null)
				quote.marketData = marketData;
		}

		public void Subscribe(MarketDepth marketDepth)
		{
			if (Globals.TraceSwitch.MarketDepth)
				Trace.WriteLine("(" + connection.Name + ") Teltabex.Adapter.Subscribe.MarketDepth: '" + marketDepth.Instrument.FullName + "'");

			Quotes quote = Feed(marketDepth.Instrument);
			if (quote != null)
				quote.marketDepth = marketDepth;
		}

		public void Unsubscribe(MarketData marketData)
		{
			if (Globals.TraceSwitch.MarketData)
				Trace.WriteLine("(" + connection.Name + ") Teltabex.Adapter.Unsubscribe.MarketData: '" + marketData.Instrument.FullName + "'");

			// true clears the market-data side only.
			Unfeed(marketData.Instrument, true);
		}

		public void Unsubscribe(MarketDepth marketDepth)
		{
			if (Globals.TraceSwitch.MarketDepth)
				Trace.WriteLine("(" + connection.Name + ") Teltabex.Adapter.Unsubscribe.MarketDepth: '" + marketDepth.Instrument.FullName + "'");

			// false clears the depth side. The quotes stop only if market data is gone too.
			Unfeed(marketDepth.Instrument, false);
		}
		#endregion

		#region IOrder, IOrderChange Members
		public void Cancel(Order order)
		{
			if (Globals.TraceSwitch.Order)
				Trace.WriteLine("(" + connection.Name + ") Teltabex.Adapter.Cancel: " + order.ToString());

			// PendingCancel is reported before the broker is asked. The broker knows the order as
			// the account name, '-' and the order id, for example "A1-42", the same form Submit
			// and Change use.
			connection.ProcessEventArgs(new OrderStatusEventArgs(order, ErrorCode.NoError, string.Empty, order.OrderId, order.LimitPrice, order.StopPrice, order.Quantity, order.AvgFillPrice, order.Filled, OrderState.PendingCancel, connection.Now));
			Server.CancelOrder(order.Account.Name, order.Account.Name + "-" + order.OrderId);
		}

		/// <summary>
		/// The requested prices and quantity stay in AdapterLink until the broker's modify ack,
		/// which Callback.OnOrderStatusNow reports with them.
		/// </summary>
		public void Change(Order order)
		{
			if (Globals.TraceSwitch.Order)
				Trace.WriteLine("(" + connection.Name + ") Teltabex.Adapter.Change: " + order.ToString());

			Commodity commodity = ToCommodity(order.Instrument);
			if (commodity == null)
			{
				// Only logged: no status is sent, so the order keeps its current state.
				LogEventArgs.ProcessEventArgs(new LogEventArgs("Unable to change order '" + order.OrderId + "': Unknown instrument '" + order.Instrument.FullName + "'", LogLevel.Error));
				return;
			}

			OrderStatusEventArgs change = new OrderStatusEventArgs(order, ErrorCode.NoError, string.Empty, order.OrderId, order.LimitPrice, order.StopPrice, order.Quantity, order.AvgFillPrice, order.Filled, OrderState.PendingChange, connection.Now);
			// Set before ProcessEventArgs and ModifyOrder, so AdapterLink is already in place when
			// either returns.
			order.AdapterLink = change;
			connection.ProcessEventArgs(change);
			// Quantity and price are converted as in Submit, with the price text chosen by the
			// order type.
			Server.ModifyOrder(order.Account.Name, order.Account.Name + "-" + order.OrderId, ToQuantity(order, order.Quantity), ToPrice(order, commodity));
		}

		public void Remap(Order oldOrder, Order newOrder)
		{
		}

		public void Submit(Order order)
		{
			if (Globals.TraceSwitch.Order)
				Trace.WriteLine("(" + connection.Name + ") Teltabex.Adapter.Submit: " + order.ToString());

			Commodity commodity = ToCommodity(order.Instrument);
			if (commodity == null)
			{
				// Rejected at once, with no broker call.
				connection.ProcessEventArgs(new OrderStatusEventArgs(order, ErrorCode.OrderRejected, "Unknown instrument '" + order.Instrument.FullName + "'", order.OrderId, order.LimitPrice, order.StopPrice, order.Quantity, order.AvgFillPrice, order.Filled, OrderState.Rejected, connection.Now));
				return;
			}

			// Any type other than Market, Limit or Stop goes as "STOP / LIMIT". Of the types
			// Connect advertises, that is StopLimit.
			string oType = order.OrderType == OrderType.Market ? "MARKET" : order.OrderType == OrderType.Limit ? "LIMIT" : order.OrderType == OrderType.Stop ? "STOP" : "STOP / LIMIT";
			connection.ProcessEventArgs(new OrderStatusEventArgs(order, ErrorCode.NoError, string.Empty, order.OrderId, order.LimitPrice, order.StopPrice, order.Quantity, order.AvgFillPrice, order.Filled, OrderState.PendingSubmit, connection.Now));
			// Buy and BuyToCover go as a buy and every other action as a sell. Day goes as "DAY"
			// and every other time in force as "GTC".
			Server.SendOrder(order.Account.Name, order.Account.Name + "-" + order.OrderId, order.OrderAction == OrderAction.Buy || order.OrderAction == OrderAction.BuyToCover ? PFGTRADEAPI.teltabexTradeSide.teltabexBuy : PFGTRADEAPI.teltabexTradeSide.teltabexSell,
				ToQuantity(order, order.Quantity), ToDescription(order.Instrument), oType, ToPrice(order, commodity), order.TimeInForce == TimeInForce.Day ? "DAY" : "GTC");
		}
		#endregion

		#region Implementation
		private Quotes Feed(Instrument instrument)
		{
			Commodity commodity = ToCommodity(instrument);
			if (commodity == null)
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs("Unable to subscribe to market data: Unknown instrument '" + instrument.FullName + "'", LogLevel.Error));
				return null;
			}

			string	description	= ToDescription(instrument);
			Quotes	quote;
			// Get or create under the lock, so market data and depth for one description share a
			// single Quotes.
			lock (feeds)
			{
				quote = (Quotes) feeds[description];
				if (quote == null)
					feeds.Add(description, quote = new Quotes(commodity, instrument));
			}
			// Called on every Feed, even when the entry already existed, and outside the lock.
			Server.RequestQuotes(description);
			return quote;
		}

		private void Unfeed(Instrument instrument, bool marketData)
		{
			string description = ToDescription(instrument);
			lock (feeds)
			{
				Quotes quote = (Quotes) feeds[description];
				if (quote == null)
					return;
				if (marketData)
					quote.marketData = null;
				else
					quote.marketDepth = null;
				// For example, with data and depth both subscribed, unsubscribing data keeps the
				// entry; unsubscribing depth then removes it and stops the quotes.
				if (quote.marketData != null || quote.marketDepth != null)
					return;
				feeds.Remove(description);
			}
			// Runs outside the lock and is skipped once the shared server has been dropped.
			if (teltabexServer != null)
				Server.StopQuotes(description);
		}

		private Commodity ToCommodity(Instrument instrument)
		{
			// The key is the Provider1 name up to '|', so "XY|0.01" gives "XY"; a name without '|'
			// is used whole.
			return (Commodity) commodities[instrument.MasterInstrument.GetProviderName(Provider.Provider1).Split('|')[0]];
		}

		/// <summary>
		/// "ES 12-26" for the futures contract ES 12-26, the broker symbol alone otherwise.
		/// </summary>
		internal static string ToDescription(Instrument instrument)
		{
			// Broker symbol plus whatever follows the master name in the full name: master "ES"
			// with Provider1 name "EP|1" gives "EP" followed by the same month suffix.
			return instrument.MasterInstrument.GetProviderName(Provider.Provider1).Split('|')[0] + instrument.FullName.Substring(instrument.MasterInstrument.Name.Length);
		}

		/// <summary>
		/// The instrument of a broker description (see ToDescription); null when unknown.
		/// </summary>
		internal Instrument ToInstrument(string description)
		{
			// The first word is the broker symbol. The types are tried in this order, and the
			// first master instrument found wins.
			string[]	parts	= description.Trim().Split(' ');
			foreach (InstrumentType instrumentType in new InstrumentType[] { InstrumentType.Future, InstrumentType.Currency, InstrumentType.Stock, InstrumentType.Index })
			{
				MasterInstrument masterInstrument = MasterInstrument.GetByProviderName(parts[0], instrumentType, Provider.Provider1);
				if (masterInstrument != null)
					return Instrument.GetObject(masterInstrument.Name + description.Trim().Substring(parts[0].Length));
			}
			return null;
		}

		private static string ToPrice(Order order, Commodity commodity)
		{
			switch (order.OrderType)
			{
				case OrderType.Limit:		return commodity.ToText(order.LimitPrice);
				case OrderType.Stop:		return commodity.ToText(order.StopPrice);
				// Stop first, then limit: with digits 1, stop 1500 and limit 1499.5 give
				// "1500/1499.5".
				case OrderType.StopLimit:	return commodity.ToText(order.StopPrice) + "/" + commodity.ToText(order.LimitPrice);
				// Market orders, and any other type, carry no price text.
				default:					return string.Empty;
			}
		}

		// currencies trade in lots of 10000 units
		private static string ToQuantity(Order order, int quantity)
		{
			// 25000 units of a currency go as "2.5". Futures quantities pass through unchanged.
			return (order.Instrument.MasterInstrument.InstrumentType == InstrumentType.Currency ? quantity / 10000.0 : quantity).ToString(CultureInfo.InvariantCulture);
		}

		private void Wire(bool add)
		{
			// Read once. Disconnect calls Wire(false) before it drops teltabexServer, so this is
			// the same object the handlers were added to.
			PFGTRADEAPI.PFGAPIClass server = Server;
			if (add)
			{
				server.CancelStatus						+= new PFGTRADEAPI.CancelStatusEventHandler(callback.OnCancelStatus);
				server.ConnectionStatusChanged			+= new PFGTRADEAPI.ConnectionStatusEventHandler(callback.OnConnectionStatusChanged);
				server.FillMessage						+= new PFGTRADEAPI.FillMessageEventHandler(callback.OnFillMessage);
				server.HistoricQuotes					+= new PFGTRADEAPI.TextEventHandler(callback.OnHistoricQuotes);
				server.LastError						+= new PFGTRADEAPI.LastErrorEventHandler(callback.OnLastError);
				server.OrderStatus						+= new PFGTRADEAPI.OrderStatusEventHandler(callback.OnOrderStatus);
				server.QuotesConnectionStatusChanged	+= new PFGTRADEAPI.ConnectionStatusEventHandler(callback.OnQuotesConnectionStatusChanged);
				server.QuotesRecievedData				+= new PFGTRADEAPI.TextEventHandler(callback.OnQuotesRecievedData);
				server.QuotesRecievedQuote				+= new PFGTRADEAPI.TextEventHandler(callback.OnQuotesRecievedQuote);
				server.QuotesServerConnected			+= new PFGTRADEAPI.QuotesServerConnectedEventHandler(callback.OnQuotesServerConnected);
				server.ReceivedData						+= new PFGTRADEAPI.TextEventHandler(callback.OnReceivedData);
				server.RefreshAddressRecieved			+= new PFGTRADEAPI.TextEventHandler(callback.OnRefreshAddressRecieved);
				server.RefreshConnectionStatusChanged	+= new PFGTRADEAPI.ConnectionStatusEventHandler(callback.OnRefreshConnectionStatusChanged);
				server.RefreshData						+= new PFGTRADEAPI.TextEventHandler(callback.OnRefreshData);
				server.StatusMessage					+= new PFGTRADEAPI.TextEventHandler(callback.OnStatusMessage);
			}
			else
			{
				server.CancelStatus						-= new PFGTRADEAPI.CancelStatusEventHandler(callback.OnCancelStatus);
				server.ConnectionStatusChanged			-= new PFGTRADEAPI.ConnectionStatusEventHandler(callback.OnConnectionStatusChanged);
				server.FillMessage						-= new PFGTRADEAPI.FillMessageEventHandler(callback.OnFillMessage);
				server.HistoricQuotes					-= new PFGTRADEAPI.TextEventHandler(callback.OnHistoricQuotes);
				server.LastError						-= new PFGTRADEAPI.LastErrorEventHandler(callback.OnLastError);
				server.OrderStatus						-= new PFGTRADEAPI.OrderStatusEventHandler(callback.OnOrderStatus);
				server.QuotesConnectionStatusChanged	-= new PFGTRADEAPI.ConnectionStatusEventHandler(callback.OnQuotesConnectionStatusChanged);
				server.QuotesRecievedData				-= new PFGTRADEAPI.TextEventHandler(callback.OnQuotesRecievedData);
				server.QuotesRecievedQuote				-= new PFGTRADEAPI.TextEventHandler(callback.OnQuotesRecievedQuote);
				server.QuotesServerConnected			-= new PFGTRADEAPI.QuotesServerConnectedEventHandler(callback.OnQuotesServerConnected);
				server.ReceivedData						-= new PFGTRADEAPI.TextEventHandler(callback.OnReceivedData);
				server.RefreshAddressRecieved			-= new PFGTRADEAPI.TextEventHandler(callback.OnRefreshAddressRecieved);
				server.RefreshConnectionStatusChanged	-= new PFGTRADEAPI.ConnectionStatusEventHandler(callback.OnRefreshConnectionStatusChanged);
				server.RefreshData						-= new PFGTRADEAPI.TextEventHandler(callback.OnRefreshData);
				server.StatusMessage					-= new PFGTRADEAPI.TextEventHandler(callback.OnStatusMessage);
			}
		}
		#endregion
	}
}
