using System;
using System.Diagnostics;
using QUAREVIA.Trader.Core.Utility;

namespace QUAREVIA.Trader.DataAccess.DataServer.Price
{
	/// <summary>
	/// Represents a price instance in the DataServer scale, largest decimal value has the same scale as incoming price.
	/// </summary>
	[DebuggerDisplay("{DecimalPrice}")]
	public sealed class ScaledPrice : IEquatable<ScaledPrice>
	{
		/// <summary>
		/// Decimal.MinValue is reserved as the null price; the decimal constructor refuses it.
		/// </summary>
		private static readonly decimal _nullValue = Decimal.MinValue;
		
		/// <summary>
		/// Returns an unique decimal internet (null) price in case the given ScaledPrice instance is null.
		/// </summary>
		/// <param name="scaledPrice">A ScaledPrice instance possibly null.</param>
		/// <returns>A decimal representation of the given ScaledPrice instance or if null an unique decimal 'internet (null) price'.</returns>
		public static decimal GetDecimalPriceSafe(ScaledPrice scaledPrice)
		{
			return scaledPrice == null ? _nullValue : scaledPrice.DecimalPrice;
		}

		/// <summary>
		/// Returns an unique double internet (null) price in case the given ScaledPrice instance is null.
		/// </summary>
		/// <param name="scaledPrice">A ScaledPrice instance possibly null.</param>
		/// <returns>A double representation of the given ScaledPrice instance or if null an unique double 'internet (null) price'.</returns>
		public static double GetDoublePriceSafe(ScaledPrice scaledPrice)
		{
			// Both a null reference and the sentinel value map to INVALID_PRICE.
			return scaledPrice == null || scaledPrice.DecimalPrice == _nullValue
								? DataServerConstants.INVALID_PRICE : (double)scaledPrice.DecimalPrice;
		}

		/// <summary>
		/// Creates the scaled price safe from double.
		/// </summary>
		/// <param name="doublePrice">The double price.</param>
		/// <returns></returns>
		public static ScaledPrice CreateScaledPriceSafeFromDouble(double doublePrice)
		{
			// Null when the double is not set; otherwise the scale comes from the decimal places
			// of the converted value.
			return doublePrice.IsValueSet() ? new ScaledPrice((decimal)doublePrice) : null;
		}

		/// <summary>
		/// Returns price as integer
		/// </summary>
		/// <returns>Price instance as long</returns>
		public long IntegerPrice
		{
			get { return unscale(DecimalPrice, DecimalScale); }
		}

		/// <summary>
		/// Indexed by scale, so only scales 0 to 7 work; a larger scale throws
		/// IndexOutOfRangeException.
		/// </summary>
		private static readonly decimal[] EXPONENTS = new decimal[]
		{
			new decimal(1),        new decimal(10),        new decimal(100),
			new decimal(1000),     new decimal(10000),     new decimal(100000),
			new decimal(1000000),  new decimal(10000000)
		};
		public readonly decimal DecimalPrice = Decimal.MinValue;
		public readonly DecimalPriceScale DecimalScale;

		/// <summary>
		/// Creates a ScaledPrice instance that corresponds the decimal price given, if the given decimal is one of the
		/// unique decimal internet (null) prices then null is returned.
		/// </summary>
		/// <param name="decimalPrice">A decimal instance to be converted and scaled.</param>
		/// <returns>A new ScaledPrice instance or if the given value is the unique 'internet (null) price' returns null.</returns>
		public static ScaledPrice CreateScaledPriceSafe(decimal decimalPrice)
		{
			return decimalPrice == _nullValue ? null : new ScaledPrice(decimalPrice);
		}

		/// <summary>
		/// Creates a new instance of a ScaledPrice with the given DecimalPriceScale and long base value.
		/// </summary>
		/// <param name="scale">The desired scale for the new ScaledPrice instance.</param>
		/// <param name="longBase">This value is the 'scaled' up-to-integer price value</param>
		/// <exception cref="OverflowException">If the given DecimalPriceScale is not one of specified values.</exception>
		public ScaledPrice(DecimalPriceScale scale, long longBase)
		{
			DecimalScale = scale;
			// longBase counts units of 10^-scale: scale 2 and 12345 give 123.45.
			DecimalPrice = longBase / exponent((int)scale);
		}

		/// <summary>
		/// Copy constructor. Shallow copy.
		/// </summary>
		/// <param name="other">Another ScaledPrice object.</param>
		public ScaledPrice(ScaledPrice other)
		{
			DecimalScale = other.DecimalScale;
			DecimalPrice = other.DecimalPrice;
		}

		/// <summary>
		/// Constructs a price given some long offset from the value being copied, value offset depends on the
		/// specified increment and if isAscending is false, then value offset decreases otherwise increases.
		/// </summary>
		/// <param name="other"> Another ScaledPrice object </param>
		/// <param name="offset"> Absolute value how far this price to be with regards to other </param>
		/// <param name="isAscending"> Indicates whether the book this price belongs to is ascending (asks are) or not (bids are not) </param>
		public ScaledPrice(ScaledPrice other, ulong offset, bool isAscending)
		{
			DecimalScale = other.DecimalScale;
			decimal decimalOffset = offset;
			if (!isAscending)
				decimalOffset *= -1;
			// offset counts units of the scale: scale 2, offset 5 gives +0.05 for an ascending
			// book and -0.05 otherwise.
			DecimalPrice = other.DecimalPrice + (decimalOffset / exponent((int)DecimalScale));
		}

        /// <summary>
        /// The result is other minus offset units: offset 3 at scale 2 gives other - 0.03, offset
        /// -3 gives other + 0.03. Math.Abs throws OverflowException for long.MinValue.
        /// </summary>
        public ScaledPrice(ScaledPrice other, long offset)
            : this(other, (ulong)Math.Abs(offset), (offset <= 0))
        {
        }

        /// <summary>
		/// Constructs a price given some decimal price.
		/// </summary>
		/// <param name="price">Decimal price, which suppose to be scaled.</param>
		/// <exception cref="ArgumentException">Thrown in case if price is equal to Decimal.MinValue -
		/// this value is used internally to check price to be null.
		/// </exception>
		private ScaledPrice(decimal price)
		{
			if (price == _nullValue)
			{
				throw new ArgumentException(
					"Can't construct a ScaledPrice from Decimal.MinValue, use the static factory method CreateScaledPriceSafe instead.");
			}

			DecimalScale = determineScale(price);
			DecimalPrice = price;
			// The result is discarded; the call only throws OverflowException when the price does
			// not fit a long at its scale.
			unscale(DecimalPrice, DecimalScale);
		}

		public long OffsetFrom(ScaledPrice basePrice, DecimalPriceScale offsetScale)
		{
			// Result is in offsetScale units, truncated toward zero: 100.25 from 100.00 at scale 2
			// gives 25.
			decimal delta = DecimalPrice - basePrice.DecimalPrice;
			return unscale(delta, offsetScale);
		}

		/// <summary>
		/// Each comparison is false when either side is null, so !(a &lt; b) does not imply a &gt;=
		/// b.
		/// </summary>
		public static bool operator <(ScaledPrice lhs, ScaledPrice rhs)
		{
			return checkPricesNotNull(lhs, rhs) && lhs.DecimalPrice < rhs.DecimalPrice;
		}

		public static bool operator >(ScaledPrice lhs, ScaledPrice rhs)
		{
			return checkPricesNotNull(lhs, rhs) && lhs.DecimalPrice > rhs.DecimalPrice;
		}

		public static bool operator >=(ScaledPrice lhs, ScaledPrice rhs)
		{
			return checkPricesNotNull(lhs, rhs) && lhs.DecimalPrice >= rhs.DecimalPrice;
		}

		public static bool operator <=(ScaledPrice lhs, ScaledPrice rhs)
		{
			return checkPricesNotNull(lhs, rhs) && lhs.DecimalPrice <= rhs.DecimalPrice;
		}

		public static ScaledPrice operator -(ScaledPrice lhs, ScaledPrice rhs)
		{
			if (lhs == null || rhs == null)
			{
				return null;
			}

			// The result takes the finer scale: 1.5 (scale 1) - 0.25 (scale 2) gives 1.25 at scale
			// 2.
			DecimalPriceScale scale = lhs.DecimalScale;
			if (scale < rhs.DecimalScale)
			{
				scale = rhs.DecimalScale;
			}
			return new ScaledPrice(scale, unscale(lhs.DecimalPrice + (-rhs.DecimalPrice), scale));
		}

		public static ScaledPrice operator +(ScaledPrice lhs, ScaledPrice rhs)
		{
			if (lhs == null || rhs == null)
			{
				return null;
			}

			DecimalPriceScale scale = lhs.DecimalScale;
			if (scale < rhs.DecimalScale)
			{
				scale = rhs.DecimalScale;
			}
			return new ScaledPrice(scale, unscale(lhs.DecimalPrice + rhs.DecimalPrice, scale));
		}

		/// <summary>
		/// Compares two price instances, returns true if both refer to the same object or contain same value.
		/// </summary>
		/// <param name="lhs">Left operand</param>
		/// <param name="rhs">Right operand</param>
		/// <returns>Returns true they are equal, false otherwise</returns>
		public static bool operator ==(ScaledPrice lhs, ScaledPrice rhs)
		{
			return equals(lhs, rhs);
		}

		/// <summary>
		/// Compares two price instances, returns true if both refer to different objects or contain different value.
		/// </summary>
		/// <param name="lhs">Left operand</param>
		/// <param name="rhs">Right operand</param>
		/// <returns>Returns false they are equal, true otherwise</returns>
		public static bool operator !=(ScaledPrice lhs, ScaledPrice rhs)
		{
			return !equals(lhs, rhs);
		}

		public override int GetHashCode()
		{
			// Equal instances share scale and decimal value, so they share a hash code.
			return (DecimalScale.GetHashCode() ^ DecimalPrice.GetHashCode());
		}

		public override bool Equals(object right)
		{
			return equals(this, right as ScaledPrice);
		}

		#region IEquatable<ScaledPrice> Members

		public bool Equals(ScaledPrice right)
		{
			return equals(this, right);
		}

		#endregion IEquatable<ScaledPrice> Members

		public override string ToString()
		{
			return new ToStringUtility(GetType())
					.Append("DecimalScale", DecimalScale.ToString())
					.Append("DecimalPrice", DecimalPrice)
					.ToString();
		}

		private static bool equals(ScaledPrice left, ScaledPrice right)
		{
			// Scale is part of equality: 1.5 at scale 1 and 1.50 at scale 2 are not equal although
			// their decimals compare equal.
			return ReferenceEquals(left, right) || (checkPricesNotNull(left, right) &&
				   left.DecimalScale == right.DecimalScale && left.DecimalPrice == right.DecimalPrice);
		}

		private static bool checkPricesNotNull(ScaledPrice lhs, ScaledPrice rhs)
		{
			return !ReferenceEquals(lhs, null) && !ReferenceEquals(rhs, null);
		}

		private static DecimalPriceScale determineScale(decimal originalDecimal)
		{
			int scale = 0;
			decimal decimalVal = originalDecimal;
			// Counts decimal places until the value is whole, capped at 7: 1.25 gives 2;
			// 0.123456789 gives 7 and loses digits when unscaled.
			while (Decimal.Floor(decimalVal) != decimalVal)
			{
				decimalVal *= 10;
				scale++;
				if (scale > 7)
				{
					scale = 7;
					break;
				}
			}
			return (DecimalPriceScale)scale;
		}

		private static long unscale(decimal val, DecimalPriceScale scale)
		{
			// The cast truncates toward zero and throws OverflowException outside the long range:
			// 1.239 at scale 2 gives 123.
			return (long)(val * exponent((int)scale));
		}

		private static decimal exponent(int scale)
		{
			return EXPONENTS[scale];
		}
	}
}
