#region Using declarations
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using VeltaLia.Cbi;
using VeltaLia.Data;
#endregion

namespace VeltaLia.TT
{
    /// <summary>
    /// The platform reaches this class only through these five adapter interfaces, so every public
    /// method here implements one of their members.
    /// </summary>
    public class Adapter : VeltaLia.Adapter.IAdapter, VeltaLia.Adapter.IMarketData, VeltaLia.Adapter.IMarketDepth, VeltaLia.Adapter.IOrder, VeltaLia.Adapter.IOrderChange
    {
        /// <summary>
        /// Takes a single object so that handlers such as CancelOrderNow, which accept object, can
        /// be passed as a Process.
        /// </summary>
        internal delegate void Process(object param);
        /// <summary>
        /// Hashtable is untyped, so keys and values come back as object and must be cast by every
        /// reader.
        /// </summary>
        internal Hashtable account2Executions;
        private FixApi api;
        internal Connection connection;
        internal string fixFolder;

        /// <summary>
        /// NoInlining keeps each method as its own JIT frame, so it always appears in stack traces
        /// and is never merged into a caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal Adapter(Connection connection)
        {
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Cancel(Order order)
        {
        }
        /// <summary>
        /// The parameter is object rather than Order so that this method matches the Process
        /// delegate signature.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CancelOrderNow(object order)
        {
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Change(Order order)
        {
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Connect()
        {
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Disconnect()
        {
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InstrumentLookup(Instrument instrumentTemplate)
        {
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Remap(Order oldOrder, Order newOrder)
        {
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Submit(Order order)
        {
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Subscribe(MarketData marketData)
        {
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Subscribe(MarketDepth marketDepth)
        {
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Unsubscribe(MarketData marketData)
        {
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Unsubscribe(MarketDepth marketDepth)
        {
        }

        #region  TT Event Callbacks 
        /// <summary>
        /// Two statuses are reported together, one general and one for prices, so each can change
        /// independently.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void OnConnectionStatusChanged(ConnectionStatus status, ConnectionStatus priceStatus, ErrorCode err, string errMsg)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void OnExecutionUpdate(Account account, Instrument instrument, string executionId, Exchange exchange, MarketPosition marketPosition, string orderId, int quantity, double price, DateTime time, bool realFill)
        {
        }



        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void OnMarketData(Instrument instrument, MarketDataType marketDataType, double price, int volume, DateTime time)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void OnMarketDepth(Instrument instrument, MarketDataType marketDataType, int position, Operation operation, double price, int volume, DateTime time)
        {
        }

        /// <summary>
        /// Order state, fill count and average fill price come in one call, so a single update
        /// carries them all.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void OnOrderStatus(Order order, ErrorCode errorCode, string nativeError, string orderId, double limitPrice, double stopPrice, int quantity, double avgFillPrice, int filled, OrderState orderState, DateTime time)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void OnPositionUpdate(Account account, Instrument instrument, MarketPosition marketPosition, int quantity, Currency currency, double avgPrice)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void OnTimerEvent(DateTime apiTime)
        {
        }
        #endregion
    }
}
