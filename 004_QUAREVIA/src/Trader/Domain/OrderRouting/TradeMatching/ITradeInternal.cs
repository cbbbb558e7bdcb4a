using QUAREVIA.Trader.Domain.Instruments.Data;

namespace QUAREVIA.Trader.Domain.OrderRouting.TradeMatching
{
    /// <summary>
    /// Trade interface which provides access to setter
    /// </summary>
    internal interface ITradeInternal : ITrade
    {
        /// <summary>
        /// Gets or sets the contract.
        /// </summary>
        /// <value>
        /// The contract.
        /// </value>
        IInstrument Instrument { get; set; }

        /// <summary>
        /// Gets the price.
        /// </summary>
        /// <param name="longValue">The long value.</param>
        /// <param name="shortValue">The short value.</param>
        /// <returns>
        /// ITradeInternal with specified price.
        /// </returns>
        ITradeInternal GetPrice(int longValue, int shortValue);

        /// <summary>
        /// Gets the initial display price.
        /// </summary>
        /// <value>
        /// The initial display price.
        /// </value>
        string InitialDisplayPrice { get; }

        /// <summary>
        /// Updates this instance.
        /// </summary>
        void Update();
    }
}
