namespace QUAREVIA.Trader.Domain.Instruments.Units
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// Provides instrument units related methods.
    /// </summary>
    public static class UnitsUtilities
    {
        /// <summary>
        /// Lots to units.
        /// </summary>
        /// <param name="sizeInLots">Size in lots.</param>
        /// <param name="conversionRate">The unit conversion rate.</param>
        /// <returns>Converted units size.</returns>
        [DebuggerStepThrough]
        public static double LotsToUnits(double sizeInLots, int conversionRate)
        {
            // A zero rate yields zero instead of dividing by zero.
            var d = conversionRate != 0 ? sizeInLots / conversionRate : 0;
            // Rounds to two decimals with midpoint away from zero, so 1 lot at a rate of 8 gives
            // 0.13.
            return Math.Round(d, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Units to lots.
        /// </summary>
        /// <param name="sizeInUnits">Size in units.</param>
        /// <param name="conversionRate">The unit conversion rate.</param>
        /// <returns>Converted lots size.</returns>
        [DebuggerStepThrough]
        public static double UnitsToLots(double sizeInUnits, int conversionRate)
        {
            // Rounds to a whole number of lots, so 0.13 units at a rate of 8 give 1 lot, not 1.04.
            return Math.Round(sizeInUnits * conversionRate, MidpointRounding.AwayFromZero);
        }
    }
}
