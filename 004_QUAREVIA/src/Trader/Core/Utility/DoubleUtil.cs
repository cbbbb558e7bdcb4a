using QUAREVIA.Framework.Core.Utility;

namespace QUAREVIA.Trader.Core.Utility
{
    /// <summary>
    /// Tells whether a price carries a value: it is neither NaN nor the null marker that
    /// unset prices hold (<see cref="DoubleUtility.NullValue"/>).
    /// </summary>
    public static class DoubleUtil
    {
        public static bool IsValueSet(this double value)
        {
            return !double.IsNaN(value) && !DoubleUtility.IsNull(value);
        }

        public static bool IsValueSet(this double? value)
        {
            return value.HasValue && IsValueSet(value.Value);
        }
    }
}
