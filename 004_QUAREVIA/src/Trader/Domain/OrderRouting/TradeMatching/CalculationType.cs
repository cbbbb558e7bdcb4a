using System;

namespace QUAREVIA.Trader.Domain.OrderRouting.TradeMatching
{
    /// <summary>
    /// Price used for OTE and MVO calculation.
    /// </summary>
    [Serializable]
    public enum CalculationType
    {
        /// <summary>
        /// Last trade price.
        /// </summary>
        LastTrade = 0,

        /// <summary>
        /// Best bid or ask price.
        /// </summary>
        BestBidAsk = 1
    }
}
