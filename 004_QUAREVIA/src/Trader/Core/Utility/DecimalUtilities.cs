/*
 * decimal.MinValue serves as a null marker; CheckAndDivide returns that marker unless both
 * operands are non-null.
 */
namespace QUAREVIA.Trader.Core.Utility
{
    public static class DecimalUtilities
    {
        private const decimal _nullValue = decimal.MinValue;

        public static decimal NullValue { get { return _nullValue; } }
        public static bool IsNull(this decimal number)
        {
            return (number == _nullValue);
        }

        public static decimal CheckAndDivide(decimal left, decimal right)
        {
            // A zero divisor still throws DivideByZeroException from the division.
            if ((left != _nullValue) && (right != _nullValue))
            {
                return (left / right);
            }
            return _nullValue;
        }

    }
}
