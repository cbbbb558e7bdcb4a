namespace QUAREVIA.Trader.Domain.OrderRouting.Utility
{
    /// <summary>
    /// Represents user setting of quantity representation.
    /// </summary>
    public enum QuantityFormatKind
    {
        /// <summary>
        /// Standard
        /// </summary>
        DOMQuantity = 0,
        /// <summary>
        /// Defines always whole-numbered increments.
        ///  </summary>
        Volume = 1,
        /// <summary>
        /// Tells view to hide fractions of quantity.
        /// </summary>
        OrderSize = 2,
        /// <summary>
        /// Units.
        /// </summary>
        Units = 3
    }
}
