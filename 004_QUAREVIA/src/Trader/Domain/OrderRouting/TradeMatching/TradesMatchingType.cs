using System;

namespace QUAREVIA.Trader.Domain.OrderRouting.TradeMatching
{
    /// <summary>
    /// Enum to determine way of trades matching.
    /// </summary>
    [Serializable]
    public enum TradesMatchingType
    {
        /// <summary>
        /// First-in-first-out matching.
        /// </summary>
        FIFO,

        /// <summary>
        /// First-in-first-out matching within the current date first.
        /// </summary>
        FIFOIntradayFirst
    }
}
