/*
 * Mutable settings object whose properties read and write six private fields. The two timing
 * fields and the tick offset start at fixed defaults, the flag starts false, and the two enum
 * fields start at their zero value. ToString writes all six as space-separated name=value pairs on
 * one line.
 */
namespace VeltaLia.Server
{
    /// <summary>
    /// TradeStation specific order entry adaptor settings
    /// </summary>
    public class TSOptions
    {
        #region Properties

        public int ConvertSeconds
        {
            get { return convertSeconds; }
            set { convertSeconds = value; }
        }
        public int LimitPriceOffsetTicks
        {
            get { return limitPriceOffsetTicks; }
            set { limitPriceOffsetTicks = value; }
        }
        public bool MarketOrderIfStopRejected
        {
            get { return marketOrderIfStopRejected; }
            set { marketOrderIfStopRejected = value; }
        }
        public TSOrderHandling OrderHandling
        {
            get { return orderHandling; }
            set { orderHandling = value; }
        }
        public TSStopOrderHandling StopOrderHandling
        {
            get { return stopOrderHandling; }
            set { stopOrderHandling = value; }
        }
        public int SyncTimoutSeconds
        {
            get { return syncTimoutSeconds; }
            set { syncTimoutSeconds = value; }
        }
        #endregion
        public override string ToString()
        {
            return "orderHandling=" + orderHandling + " stopOrderHandling=" + stopOrderHandling + " marketOrderIfStopRejected="
                + marketOrderIfStopRejected + " convertSeconds=" + convertSeconds + " limitPriceOffsetTicks=" + limitPriceOffsetTicks + " syncTimoutSeconds=" + syncTimoutSeconds;
        }

        #region PrivateVars
        /// <summary>
        /// Field initializers run at construction, so a new TSOptions holds 10, 10 and 20 for the
        /// numeric settings until a setter replaces them.
        /// </summary>
        private int convertSeconds = 10; // [s]
        private int limitPriceOffsetTicks = 10; // [Price] Ticks
        private bool marketOrderIfStopRejected = false;
        /// <summary>
        /// With no initializer, both enum fields start as the enum value 0.
        /// </summary>
        private TSOrderHandling orderHandling;
        private TSStopOrderHandling stopOrderHandling;
        private int syncTimoutSeconds = 20; // [s]
        #endregion
    }
}
