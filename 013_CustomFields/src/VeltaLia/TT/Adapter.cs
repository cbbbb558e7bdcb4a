/*
 * Serves as the broker adapter that drives a TT connection through a FixApi object and turns its
 * callbacks into connection events. Connect publishes the connection's capabilities and then
 * creates and connects the api. Submit, Change and Cancel report a pending order state before
 * handing the order to the api. Market data, depth, order status, execution, position and timer
 * callbacks come back through the internal On methods. Executions are folded per account into
 * positions, and OnTimerEvent clears that store at the configured reset time. Submit, Change and
 * Subscribe use the api without a null check, so they rely on Connect having run first.
 */
#region Using declarations
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using VeltaLia.Cbi;
using VeltaLia.Data;
#endregion

namespace VeltaLia.TT
{
    public class Adapter : VeltaLia.Adapter.IAdapter, VeltaLia.Adapter.IMarketData, VeltaLia.Adapter.IMarketDepth, VeltaLia.Adapter.IOrder, VeltaLia.Adapter.IOrderChange
    {
        /// <summary>
        /// Signature used to queue CancelOrderNow through Globals.SynchronizeInvoke with one
        /// untyped argument.
        /// </summary>
        internal delegate void Process(object param);
        /// <summary>
        /// Keyed by account name, each value is an ExecutionCollection of that account's executions
        /// since the last reset; every access here locks the table itself.
        /// </summary>
        internal Hashtable account2Executions;
        /// <summary>
        /// Null until Connect and again after Disconnect; the methods that check it return quietly
        /// while it is null.
        /// </summary>
        private FixApi api;
        internal Connection connection;
        /// <summary>
        /// Set by Connect to a "fix" folder under Core.UserDataDir, which is created if absent.
        /// </summary>
        internal string fixFolder;
        /// <summary>
        /// The last time OnTimerEvent saw, or the local clock at Connect, used to detect when a
        /// tick crosses the reset time.
        /// </summary>
        private DateTime lastTimerEvent;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal Adapter(Connection connection)
        {
            this.connection     = connection;
            account2Executions  = new Hashtable();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Cancel(Order order)
        {
            if (Globals.TraceSwitch.Order)
                Trace.WriteLine("(" + connection.Name + ") TT.Adapter.Cancel: " + order.ToString());

            // The cancel is posted to run later, with the order as the single element of the
            // argument array, rather than run on the caller's thread.
            Globals.SynchronizeInvoke.AsyncInvoke(new Process(CancelOrderNow), new object[] { order });
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CancelOrderNow(object order)
        {
            // The adapter may have disconnected before the queued cancel runs; the cancel is then
            // dropped with no status sent.
            if (api == null)
                return;
            Order myOrder = (Order) order;
            // The id is read before anything else so the cancel names the order's most recent
            // client order id as the api tracks it.
            string origClOrdId = api.LastClOrdId(myOrder);
            // PendingCancel is reported with the order's current prices, quantities and fills
            // before the request reaches the api.
            OnOrderStatus(myOrder, ErrorCode.NoError, string.Empty, myOrder.OrderId, myOrder.LimitPrice, myOrder.StopPrice, myOrder.Quantity, myOrder.AvgFillPrice, myOrder.Filled, OrderState.PendingCancel, connection.Now);
            api.Cancel(myOrder, origClOrdId);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Change(Order order)
        {
            if (Globals.TraceSwitch.Order)
                Trace.WriteLine("(" + connection.Name + ") TT.Adapter.Change: " + order.ToString());

            // Unlike Cancel, a change runs at once on the caller's thread.
            string origClOrdId = api.LastClOrdId(order);
            OnOrderStatus(order, ErrorCode.NoError, string.Empty, order.OrderId, order.LimitPrice, order.StopPrice, order.Quantity, order.AvgFillPrice, order.Filled, OrderState.PendingChange, connection.Now);
            api.Change(order, origClOrdId);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Connect()
        {
            TTOptions options = (TTOptions) connection.Options;

            if (Globals.TraceSwitch.Connect)
                Trace.WriteLine("(" + connection.Name + ") TT.Adapter.Connect: orders='" + options.OrdersSenderCompId + "@" + options.OrdersHost + ":" + options.OrdersPort + "' price='" + options.PriceSenderCompId + "@" + options.PriceHost + ":" + options.PricePort + "'");

            fixFolder = Path.Combine(Core.UserDataDir, "fix");
            // CreateDirectory does nothing when the folder already exists, so reconnecting is
            // harmless.
            Directory.CreateDirectory(fixFolder);

            // The capability lists are set before the api exists, so they are in place before any
            // status arrives.
            connection.Actions          = new OrderAction[] { OrderAction.Buy, OrderAction.Sell };
            connection.Currencies       = new Currency[] { Currency.UsDollar, Currency.Euro };
            connection.Features         = new Feature[] { Feature.MarketData, Feature.MarketDepth, Feature.Order, Feature.OrderChange };
            connection.InstrumentTypes  = new InstrumentType[] { InstrumentType.Future };
            connection.MarketDataTypes  = new MarketDataType[] { MarketDataType.Ask, MarketDataType.Bid, MarketDataType.Last };
            connection.MarketPositions  = new MarketPosition[] { MarketPosition.Long, MarketPosition.Short };
            connection.OrderStates      = new OrderState[] { OrderState.Accepted, OrderState.Cancelled, OrderState.Filled, OrderState.Initialized, OrderState.PartFilled, OrderState.PendingCancel, OrderState.PendingChange, OrderState.PendingSubmit, OrderState.Rejected, OrderState.Working };
            connection.OrderTypes       = new OrderType[] { OrderType.Limit, OrderType.Market, OrderType.Stop, OrderType.StopLimit };
            connection.TimeInForces     = new TimeInForce[] { TimeInForce.Day, TimeInForce.Gtc };

            // Seeding with the local clock means the first timer event clears executions only if
            // the reset time falls between Connect and that event.
            lastTimerEvent = DateTime.Now;
            // The api receives this adapter so it can call the On methods back.
            api = new FixApi(this, options);
            api.Connect();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Disconnect()
        {
            if (Globals.TraceSwitch.Connect)
                Trace.WriteLine("(" + connection.Name + ") TT.Adapter.Disconnect");

            if (api != null)
                api.Disconnect();
            // The api is dropped even when it was already null, and Disconnected is then reported
            // for both the orders and the price status.
            api = null;
            connection.ProcessEventArgs(new ConnectionStatusEventArgs(connection, ErrorCode.NoError, string.Empty, ConnectionStatus.Disconnected, ConnectionStatus.Disconnected));
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InstrumentLookup(Instrument instrumentTemplate)
        {
            // the FIX sessions have no look-up: a caller that still asks is released at once
            connection.Pulse();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Remap(Order oldOrder, Order newOrder)
        {
            // Remapping is ignored while disconnected.
            if (api != null)
                api.Remap(oldOrder, newOrder);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Submit(Order order)
        {
            if (Globals.TraceSwitch.Order)
                Trace.WriteLine("(" + connection.Name + ") TT.Adapter.Submit: " + order.ToString());

            // PendingSubmit is reported before the api sends the order.
            OnOrderStatus(order, ErrorCode.NoError, string.Empty, order.OrderId, order.LimitPrice, order.StopPrice, order.Quantity, order.AvgFillPrice, order.Filled, OrderState.PendingSubmit, connection.Now);
            api.Submit(order);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Subscribe(MarketData marketData)
        {
            // Market data and market depth both subscribe by instrument alone, so the api is given
            // the same call for either.
            api.Subscribe(marketData.Instrument);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Subscribe(MarketDepth marketDepth)
        {
            api.Subscribe(marketDepth.Instrument);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Unsubscribe(MarketData marketData)
        {
            // Unsubscribing is tolerated after Disconnect, when api is null.
            if (api != null)
                api.Unsubscribe(marketData.Instrument);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Unsubscribe(MarketDepth marketDepth)
        {
            if (api != null)
                api.Unsubscribe(marketDepth.Instrument);
        }

        #region  TT Event Callbacks 
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void OnConnectionStatusChanged(ConnectionStatus status, ConnectionStatus priceStatus, ErrorCode err, string errMsg)
        {
            if (Globals.TraceSwitch.Connect)
                Trace.WriteLine("(" + connection.Name + ") TT.Adapter.OnConnectionStatusChanged: status=" + status + " priceStatus=" + priceStatus + " err=" + err + " errMsg='" + errMsg + "'");

            // the accounts the options name trade on the orders session
            if (status == ConnectionStatus.Connected)
                foreach (string name in ((TTOptions) connection.Options).Accounts)
                    if (connection.Accounts.FindByName(name) == null)
                        connection.ProcessEventArgs(new AccountEventArgs(connection, ErrorCode.NoError, string.Empty, name, connection.Options.Mode));
            // Both the orders status and the price status travel in one event.
            connection.ProcessEventArgs(new ConnectionStatusEventArgs(connection, err, errMsg, status, priceStatus));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void OnExecutionUpdate(Account account, Instrument instrument, string executionId, Exchange exchange, MarketPosition marketPosition, string orderId, int quantity, double price, DateTime time, bool realFill)
        {
            if (Globals.TraceSwitch.Order)
                Trace.WriteLine("(" + connection.Name + ") TT.Adapter.OnExecutionUpdate: account='" + account.Name + "' instrument='" + instrument.FullName + "' executionId='" + executionId + "' " + marketPosition + " " + quantity + " @ " + price + " realFill=" + realFill);

            // a fill that is not real (a position carried into the day) only counts for the position
            if (account.Executions.FindByExecId(executionId) == null)
                connection.ProcessEventArgs(new ExecutionUpdateEventArgs(connection, ErrorCode.NoError, string.Empty, Operation.Insert, executionId, account, instrument, exchange, time, marketPosition, orderId, quantity, price, !realFill));
            // The execution is looked up again to get the object either just inserted or already
            // there; if it is still missing, no position is sent.
            Execution execution = account.Executions.FindByExecId(executionId);
            if (execution == null)
                return;

            // the position is folded from the account's executions of the day
            ExecutionCollection executions;
            // The lock matters because OnTimerEvent clears the same table; an account's collection
            // is created on its first execution.
            lock (account2Executions)
            {
                executions = (ExecutionCollection) account2Executions[account.Name];
                if (executions == null)
                    account2Executions.Add(account.Name, executions = new ExecutionCollection());
                executions.Add(execution);
            }
            Position position = executions.Positions.FindByInstrument(instrument);
            // No net position for the instrument is sent as Flat, zero quantity and zero price in
            // the master instrument's currency.
            if (position == null)
                OnPositionUpdate(account, instrument, MarketPosition.Flat, 0, instrument.MasterInstrument.Currency, 0);
            else
                OnPositionUpdate(account, instrument, position.MarketPosition, position.Quantity, position.Currency, position.AvgPrice);
        }



        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void OnMarketData(Instrument instrument, MarketDataType marketDataType, double price, int volume, DateTime time)
        {
            // the indexer would create a stream nobody asked for
            if (connection.MarketDataStreams.Contains(instrument))
                connection.ProcessEventArgs(new MarketDataEventArgs(connection.MarketDataStreams[instrument], ErrorCode.NoError, string.Empty, marketDataType, price, volume, time));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void OnMarketDepth(Instrument instrument, MarketDataType marketDataType, int position, Operation operation, double price, int volume, DateTime time)
        {
            // The same guard as for market data keeps a depth update from creating an unrequested
            // stream.
            if (connection.MarketDepthStreams.Contains(instrument))
                connection.ProcessEventArgs(new MarketDepthEventArgs(connection.MarketDepthStreams[instrument], ErrorCode.NoError, string.Empty, position, string.Empty, operation, marketDataType, price, volume, time));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void OnOrderStatus(Order order, ErrorCode errorCode, string nativeError, string orderId, double limitPrice, double stopPrice, int quantity, double avgFillPrice, int filled, OrderState orderState, DateTime time)
        {
            // Wraps the given values unchanged into one status event; Submit, Change and Cancel
            // use it for their pending states.
            connection.ProcessEventArgs(new OrderStatusEventArgs(order, errorCode, nativeError, orderId, limitPrice, stopPrice, quantity, avgFillPrice, filled, orderState, time));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void OnPositionUpdate(Account account, Instrument instrument, MarketPosition marketPosition, int quantity, Currency currency, double avgPrice)
        {
            // Insert, Update or Remove is chosen from whether the account already holds a
            // position: none and quantity 2 gives Insert, one held and quantity 2 gives Update.
            Position existing = account.Positions.FindByInstrument(instrument);
            if (quantity == 0)
            {
                // Zero with no position held sends nothing; zero with one held sends a Remove
                // reporting Flat with zero quantity and price.
                if (existing != null)
                    connection.ProcessEventArgs(new PositionUpdateEventArgs(connection, ErrorCode.NoError, string.Empty, Operation.Remove, account, instrument, MarketPosition.Flat, 0, currency, 0));
            }
            else
                connection.ProcessEventArgs(new PositionUpdateEventArgs(connection, ErrorCode.NoError, string.Empty, existing == null ? Operation.Insert : Operation.Update, account, instrument, marketPosition, quantity, currency, avgPrice));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void OnTimerEvent(DateTime apiTime)
        {
            // at the options' reset time the day ends: without roll-over the next day's positions
            // are folded from its own fills only
            DateTime reset = apiTime.Date + ((TTOptions) connection.Options).ResetAtLocalTime.TimeOfDay;
            // Example with a 17:00 reset: the last tick at 16:59:58 and this one at 17:00:01 give
            // 16:59:58 < 17:00 <= 17:00:01, so the table is cleared; the next tick starts after
            // 17:00 and clears nothing.
            if (lastTimerEvent < reset && reset <= apiTime && !((TTOptions) connection.Options).PositionRollOver)
                lock (account2Executions)
                    account2Executions.Clear();
            // Updated on every tick, not only on a clear, so each crossing of the reset time
            // clears at most once.
            lastTimerEvent = apiTime;
        }
        #endregion
    }
}
