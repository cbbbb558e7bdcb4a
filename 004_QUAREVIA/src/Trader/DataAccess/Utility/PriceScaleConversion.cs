using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.Core.Utility;

namespace QUAREVIA.Trader.DataAccess.Utility
{
	/// <summary>
	/// Provides utoilties for converting prices between fraction and decimal formats
	/// </summary>
	public sealed class PriceScaleConversion
	{
		/// <summary>
		/// Used in place of 0.5 so that adding it and flooring rounds halves down in magnitude: 2.5
		/// gives 2, 2.500001 gives 3.
		/// </summary>
		private const decimal ALMOST_HALF = 0.499999M;

		private enum FractionalPriceScale
		{
			Halves = 1,
			Quarters = 2,
			HalfSixtyFourths = 12,
			QuarterThirtySeconds = 14,
			HalfThirtySeconds = 15
		}

		//using decimals here but they are actually the scales
		// everything is done in decimal notation not binary
		private static readonly decimal[] _decimalDivisors = new decimal[] {
			1.0M, 
			0.1M, 
			0.01M, 
			0.001M, 
			0.0001M,
			0.00001M, 
			0.000001M, 
			0.0000001M, 
			0.00000001M, 
			0.000000001M,
			0.0000000001M, 
			0.00000000001M, 
			0.000000000001M, 
			0.0000000000001M, 
			0.00000000000001M, 
			0.000000000000001M
		};

		/// <summary>
		/// Indexed by priceScale minus 16. Entries 12, 14 and 15 pair with _scaleFractionBinary,
		/// e.g. index 12 gives 2/64 and index 14 gives 8/32.
		/// </summary>
		private static readonly uint[] _scaleBaseBinary = new uint[] { 1, 2, 4, 8, 16, 32, 64, 128, 256, 512, 1, 1, 64, 32, 32, 32 };
		private static readonly uint[] _scaleFractionBinary = new uint[] { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 2, 8, 4, 2 };
		/// <summary>
		/// Denominator of the displayed fraction per fractional scale, e.g. 32 at index 15. An
		/// entry of 1 at indexes 9-11 and 13 yields a zero-width fractional part.
		/// </summary>
		private static readonly int[] _fractionalMultipliers = new int[] { 1, 2, 4, 8, 16, 32, 64, 128, 256, 1, 1, 1, 64, 1, 32, 32 };
		/// <summary>
		/// Finest step used when rounding a double: index 12 rounds to 1/128, index 15 to 1/64.
		/// </summary>
		private static readonly int[] _fullFractMultipliers = new int[] { 1, 2, 4, 8, 16, 32, 64, 128, 256, 1, 1, 1, 128, 1, 128, 64 };

		/// <summary>
		/// This maps the scale index to the width(in digits) of the fractional part
		/// </summary>
		private static readonly int[] _fractionalWidth = new int[] { 0, 1, 1, 1, 2, 2, 2, 3, 3, 0, 0, 0, 3, 0, 3, 3 };

		/// <summary>
		/// Maps a single entered digit to its quarter value, so 2 and 3 give 0.25 and 7 to 9 give
		/// 0.75.
		/// </summary>
		private static readonly decimal[] _intToQuarters = new decimal[] {
			0.0M, 0.0M, 0.25M, 0.25M, 0.50M, 0.50M, 0.50M, 0.75M, 0.75M, 0.75M
		};

		/// <summary>
		/// Each of these tables maps one tenths digit (0-9) to the displayed halves or quarters
		/// digit. A result of 10 is carried into the integral part by checkOverflow.
		/// </summary>
		private static readonly long[] _halvesRounded = new long[] { 0, 0, 0, 5, 5, 5, 5, 5, 10, 10 };
		private static readonly long[] _halvesTruncated = new long[] { 0, 0, 0, 0, 0, 5, 5, 5, 5, 5 };
		private static readonly long[] _quartersRounded = new long[] { 0, 0, 2, 2, 5, 5, 5, 7, 7, 10 };
		private static readonly long[] _quartersTruncated = new long[] { 0, 0, 2, 2, 2, 5, 5, 7, 7, 7 };
		/// <summary>
		/// Maps eighths of a tick (0-7) to the trailing display digit, e.g. 4 eighths (a half tick)
		/// becomes 5.
		/// </summary>
		private static readonly long[] _eightsConverted = new long[] { 0, 1, 2, 4, 5, 6, 7, 9 };

		/// <summary>
		/// Converts double price to decimal price by tick size.
		/// </summary>
		public static decimal ConvDoublePriceToDecimalByTickSize(double dblPrice, decimal tickSize)
		{
			double absDoublePriceValue = Math.Abs(dblPrice);
			// Rounds the magnitude so that negative prices round symmetrically. For example, -1.26
			// with tick 0.25 gives -1.25.
			return (decimal) Math.Round(absDoublePriceValue / (double)tickSize) * tickSize * Math.Sign(dblPrice);
		}

		/// <summary>
		/// Converts double price to decimal price by price scale.
		/// </summary> 
		public static decimal ConvDoublePriceToDecimalByScale(double dblPrice, int priceScale)
		{
			double absDoublePriceValue = Math.Abs(dblPrice);
			if (priceScale < _decimalDivisors.Length)
			{
				// Rounds one digit beyond the scale and then truncates. At scale 2, 1.2349 becomes
				// 1.235 and then 1.23.
				decimal priceScaleDec = Decimal.Truncate(
					Math.Round((decimal)absDoublePriceValue, priceScale + 1) / _decimalDivisors[priceScale]);
				return priceScaleDec * _decimalDivisors[priceScale] * Math.Sign(dblPrice);
			}
			else
			{
				// Scales 16 and above are fractional. Their table index is the scale minus 16.
				int fractPriceScale = priceScale - _decimalDivisors.Length;
				int divider = _fullFractMultipliers[fractPriceScale];
				return (decimal)Math.Round(absDoublePriceValue * divider) / divider * Math.Sign(dblPrice);
			}
		}

		/// <summary>
		/// Convert a scaled price to a string using the standard fraction/decimal representation
		/// </summary>
		/// <param name="roundingAllowed">if true, round to the nearest integer when in fraction format.  otherwise truncate when in fraction format</param>
		[SuppressMessage("Microsoft.Globalization", "CA1304:SpecifyCultureInfo", MessageId = "System.Int64.ToString(System.String)"), SuppressMessage("Microsoft.Globalization", "CA1305:SpecifyIFormatProvider", MessageId = "System.Int64.ToString(System.String)")]
		public static string ToDisplayPrice(ScaledPrice price, int priceScale, decimal minTickSize, bool roundingAllowed)
		{
			return ToDisplayIntegerPrice(price, priceScale, minTickSize, roundingAllowed).ToString(
				CultureInfo.InvariantCulture);
		}

		public static long ToDisplayIntegerPrice(ScaledPrice price, int priceScale, decimal minTickSize, bool roundingAllowed)
		{
			// Checked up front because the fractional tables hold only 16 entries, covering scales
			// 16 to 31.
			if (priceScale < 0 || priceScale > 31)
				throw new ArgumentOutOfRangeException("priceScale", "priceScale must be between 0 and 31");

			if (priceScale < _decimalDivisors.Length)
			{
				decimal divisor = _decimalDivisors[priceScale];
				decimal decimalPrice = ScaledPrice.GetDecimalPriceSafe(price) / divisor;
				// Applies when the tick is an odd half of the scale unit, e.g. tick 0.005 at scale
				// 2 (0.01) gives 0.5. The price then snaps to half units before it is truncated.
				if (!DecimalUtilities.IsNull(minTickSize) && 
					isMinTickSizeHalvesOfPriceScale(minTickSize, divisor))
				{
					minTickSize = minTickSize / divisor;
					decimalPrice = Decimal.Truncate(roundDecimal(decimalPrice / minTickSize) * minTickSize);
				}
				return roundOrTruncate(decimalPrice, roundingAllowed);
			}
			else
			{
				// These scales have fractional width 0 and multiplier 1.
				if ((priceScale >= 25 && priceScale <= 27) || priceScale == 29)
					throw new ArgumentOutOfRangeException(
						"priceScale", "Price Scales 25-27, 29 are never used.");

				return formatFractionalPart(price, priceScale - _decimalDivisors.Length, roundingAllowed);
			}
		}

		/// <summary>
		/// Using the scale index, report the binary representation of the scale, not the equivalent decimal representation
		/// </summary>
		public static void ScaleToFractional(int priceScale, out uint scaleFraction, out uint scaleBase)
		{
			if (priceScale < 0 || priceScale > 31)
			{
				scaleFraction = 1;
				scaleBase = 1;
			}
			else
			{
				if (priceScale >= _decimalDivisors.Length) // 16
				{
					int fractIndex = priceScale - _decimalDivisors.Length;
					scaleFraction = _scaleFractionBinary[fractIndex];
					scaleBase = _scaleBaseBinary[fractIndex];
				}
				else
				{
					decimal divisor = _decimalDivisors[priceScale];
					scaleFraction = 1;
					// At decimal scale n this gives 10^n. Scales above 9 exceed uint range.
					scaleBase = (uint)(1 / divisor);
				}
			}
		}

		/// <summary>
		/// Convert a formatted price in standard QUAREVIA format to an absolute decimal value
		/// </summary>
		/// <param name="priceScale">scale used to interpret the displayed price</param>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes"), SuppressMessage("Microsoft.Globalization", "CA1305:SpecifyIFormatProvider", MessageId = "System.Decimal.Parse(System.String)")]
		public static ScaledPrice ToScaledPrice(string entered, int priceScale)
		{
			if (priceScale < 0 || priceScale > 31)
				throw new ArgumentOutOfRangeException("priceScale", "priceScale must be between 0 and 31");

			decimal decimalPrice;
			try
			{
				if (priceScale < _decimalDivisors.Length)
				{
					decimal multiplier = _decimalDivisors[priceScale];
					decimal absoluteScaledPrice = Decimal.Parse(entered);
					decimalPrice = absoluteScaledPrice * multiplier;
				}
				else
				{
					int fractionalScale = priceScale - _decimalDivisors.Length;
					bool isNegative = false;
					// Parses the sign separately, because the fraction digits are taken from the
					// right end of the remaining text.
					entered = entered.Trim();
					if (entered.StartsWith("-"))
					{
						entered = entered.Substring(1, entered.Length - 1);
						entered = entered.TrimStart();
						isNegative = true;
					}

					int fractionWidth = _fractionalWidth[fractionalScale];
					int multiplier = _fractionalMultipliers[fractionalScale];

					// The last fractionWidth characters are the numerator. Shorter input is
					// treated entirely as the fraction, e.g. at width 3 "1245" gives integral 1
					// and fraction 245.
					int fractionalPart = (fractionWidth == 0) ? 
                        0 : 
					        (entered.Length <= fractionWidth ? 
					         int.Parse(entered) : 
					         int.Parse(entered.Substring(entered.Length - fractionWidth, fractionWidth)));

					int integralPart = 0;
					if (entered.Length > fractionWidth)
					{
						integralPart = int.Parse(entered.Substring(0, entered.Length - fractionWidth));
					}

					// Passes fractionalPart / 10 because the last digit of these formats encodes a
					// sub-tick (half or quarter), not whole ticks.
					if (IsInvalidNumberOfTicks(fractionalPart / 10, fractionalScale))
						throw new Exception("Invalid number of ticks in fractional part of price");

					if (fractionalScale == (int)FractionalPriceScale.Halves)
					{
						decimalPrice = lastDigitToHalves(fractionalPart);
					}
					else if (fractionalScale == (int)FractionalPriceScale.Quarters)
					{
						decimalPrice = lastDigitToQuarters(fractionalPart);
					}
					else if ((fractionalScale == (int)FractionalPriceScale.HalfThirtySeconds ||
						      fractionalScale == (int)FractionalPriceScale.HalfSixtyFourths))
					{
						// For example, "245" at HalfThirtySeconds means 24.5/32, which is
						// 0.765625.
						decimalPrice = ((lastDigitToHalves(fractionalPart % 10) + (decimal)(fractionalPart / 10))
						                /  multiplier);
					}
					else if (fractionalScale == (int)FractionalPriceScale.QuarterThirtySeconds)
					{
						decimalPrice = ((lastDigitToQuarters(fractionalPart % 10) + (decimal)(fractionalPart / 10)) 
						                /  multiplier);
					}
					else
					{
						decimalPrice = fractionalPart / (decimal)multiplier;
					}

					decimalPrice += integralPart;
					if (isNegative)
						decimalPrice = Decimal.Negate(decimalPrice);
				}
			}
			catch (Exception exc)
			{
				// Any parse or range failure, including a null entered value, is reported as
				// InvalidPriceInputException.
				throw new InvalidPriceInputException(
					String.Format(CultureInfo.InvariantCulture, "Entered price {0} does not conform to price format specification for this instrument: {1}",
					              entered, exc.Message));
			}

			ScaledPrice scaledPrice = ScaledPrice.CreateScaledPriceSafe(decimalPrice);
			if (scaledPrice == (ScaledPrice)null)
				throw new InvalidPriceInputException(
					String.Format(CultureInfo.InvariantCulture, "{0} was translated to a null.", entered));

			return scaledPrice;
		}

		/// <summary>
		/// Converts textual representation of scaled price to a <see cref="ScaledPrice"/> 
		/// object using minimum tick size factor.
		/// </summary>
		/// <param name="entered">Textual representation of the price.</param>
		/// <param name="priceScale">A scale of the textual price.</param>
		/// <param name="minTickSize">Instrument's minimum tick size.</param>
		/// <returns><see cref="ScaledPrice"/> instance.</returns>
		/// <exception cref="InvalidPriceInputException">
		/// Thrown when <paramref name="entered"/> cannot be converted to a <see cref="ScaledPrice"/>
		/// object instance.
		/// </exception>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		public static ScaledPrice ToScaledPrice(string entered, int priceScale, decimal minTickSize)
		{
			// check last decimal place of the tick size, if it is equal to 5, then add one more decimal place
			// to original entered price, since the minimum tick size may have additional precision for half values

			if (priceScale < _decimalDivisors.Length - 1)
				if (isMinTickSizeHalvesOfPriceScale(minTickSize, _decimalDivisors[priceScale]))
					if (entered.EndsWith("2") || entered.EndsWith("7"))
					{
						// An entry ending in 2 or 7 stands for a half tick. Appending 5 at one
						// more scale turns 1.02 with tick 0.005 into 1.025.
						entered = entered + "5";
						priceScale++;
					}

			ScaledPrice scaledPrice = ToScaledPrice(entered, priceScale);
			decimal scaledPriceDecimalValueAbs = Math.Abs(ScaledPrice.GetDecimalPriceSafe(scaledPrice));
			decimal quotient = scaledPriceDecimalValueAbs / minTickSize;
			// Rejects prices that are not whole multiples of the tick. A minTickSize of zero
			// throws DivideByZeroException here.
			if (Decimal.Floor(quotient) != quotient)
				throw new InvalidPriceInputException(String.Format(CultureInfo.InvariantCulture, "{0} cannot be represented evenly using the minimum tick size of {1}",
					                          ScaledPrice.GetDecimalPriceSafe(scaledPrice), minTickSize));

			return scaledPrice;
		}

		private static long roundOrTruncate(decimal value, bool roundingAllowed)
		{
			return (long)(roundingAllowed ? roundDecimal(value) : Decimal.Truncate(value));
		}

		private static decimal roundDecimal(decimal value)
		{
			// Rounds the magnitude so that negative values mirror positive ones.
			return Math.Sign(value) * Decimal.Floor(Math.Abs(value) + ALMOST_HALF);
		}

		/// <summary>
		/// Converts fractional part of the price to the string representation
		/// </summary>
		/// <param name="roundingAllowed">if true, round to the nearest integer when in fraction format.  otherwise truncate when in fraction format</param>
		private static long formatFractionalPart(ScaledPrice price, int fractionalScale, bool roundingAllowed)
		{
			decimal value = ScaledPrice.GetDecimalPriceSafe(price);

			// rounding for fractional scales is a bit odd.  If numerator is 5 in halves it means .5 of tick , but then
			// denominator can be changed to eights(it is half of one tick). So then 5 means .5 of one tick or .25 of next
			long integral, numerator;
			roundAndSplitScaledPrice(Math.Abs(value), fractionalScale, roundingAllowed, out integral, out numerator);

			long result;
			if (integral != 0)
			{
				// Combines integral and numerator into a single number, e.g. 99 and 245 at width 3
				// give 99245.
				result = (fractionalScale != 0) ? 
                    (long)((decimal)integral / PriceScaleConversion._decimalDivisors[_fractionalWidth[fractionalScale]] + (decimal)numerator) :
				                   integral;
			}
			else
			{
				result = numerator;
			}

			// The split runs on the absolute value, and the sign is restored here.
			return Math.Sign(value) * result;
		}

		private static bool isMinTickSizeHalvesOfPriceScale(decimal minTickSize, decimal priceScale)
		{
			decimal remainder = minTickSize/priceScale;
			// True only when the ratio has a fractional part of exactly .5, e.g. 1.5 but not 0.25.
			return ((remainder - Decimal.Floor(remainder)) == 0.5M);
		}

		private static decimal lastDigitToHalves(int lastDigit)
		{
			return lastDigit < 5 ? _intToQuarters[0] : 0.5M;
		}

		private static decimal lastDigitToQuarters(int lastDigit)
		{
			return _intToQuarters[lastDigit];
		}

		/// <summary>
		/// checks for invalid number of ticks in HalfThirtyTwoths
		/// and HalfSixtyFourths
		/// Returns true if ticks is + or -.
		/// If ticks is zero, returns false.
		/// </summary>
		/// <param name="fractionalSize">Ticks. Unit for these ticks is HalfThirtyTwoths
		/// for 1/32 and Half64ths for 1/64</param>
		private static bool IsInvalidNumberOfTicks(int fractionalSize, int fractionalScale)
		{
			return IsInvalidNumberOfTicksInThirtySeconds(fractionalSize, fractionalScale) ||
				   IsInvalidNumberOfTicksInSixtyFourths(fractionalSize, fractionalScale);
		}

		private static bool IsInvalidNumberOfTicksInThirtySeconds(int fractionalSize, int fractionalScale)
		{
			return ((fractionalScale == (int)FractionalPriceScale.QuarterThirtySeconds ||
					 fractionalScale == (int)FractionalPriceScale.HalfThirtySeconds) &&
					!(fractionalSize / 32 < 1));
		}

		private static bool IsInvalidNumberOfTicksInSixtyFourths(int numberoOfTicks, int fractionalScale)
		{
			return (fractionalScale == (int)FractionalPriceScale.HalfSixtyFourths && 
					!(numberoOfTicks / 64 < 1));
		}

		private static void roundAndSplitScaledPrice(decimal absolutePrice, int scale, bool isRounding, out long integral, out long numerator)
		{
			Debug.Assert(absolutePrice >= 0);
			integral = (long)Decimal.Floor(absolutePrice);
			decimal remainder = absolutePrice - integral;
			switch(scale)
			{
				case (int)FractionalPriceScale.Halves:
					numerator = getFractionalPartForHalvesOrQuarters(
						ref integral, roundOrTruncate(remainder * 10, isRounding), isRounding, scale == (int)FractionalPriceScale.Halves);
					break;
				case (int)FractionalPriceScale.Quarters:
					numerator = getFractionalPartForHalvesOrQuarters(
						ref integral, roundOrTruncate(remainder * 10, isRounding), isRounding, scale == (int)FractionalPriceScale.Halves);
					break;
				case (int)FractionalPriceScale.HalfSixtyFourths :
				case (int)FractionalPriceScale.HalfThirtySeconds :
				case (int)FractionalPriceScale.QuarterThirtySeconds :
					numerator = getFractionalPartForHalvesOrQuartersOfParts(scale, ref integral, remainder, isRounding, true);
					break;
				default :
					numerator = getFractionalPartForHalvesOrQuartersOfParts(scale, ref integral, remainder, isRounding, false);
					break;
			}
		}

		private static long getFractionalPartForHalvesOrQuarters(ref long integral, long numerator,
			bool isRounding, bool isHalves)
		{
			checkOverflow(ref integral, ref numerator, (long)10);
			numerator = isHalves ? (isRounding ? _halvesRounded[numerator] : _halvesTruncated[numerator]) :
				(isRounding ? _quartersRounded[numerator] : _quartersTruncated[numerator]);
			checkOverflow(ref integral, ref numerator, (long)10);
			return numerator;
		}

		private	static long getFractionalPartForHalvesOrQuartersOfParts(int scale,
			ref long integral, decimal remainder, bool isRounding, bool hasParts)
		{
			int multiplier = _fractionalMultipliers[scale];
			remainder *= multiplier;
			long result;
			if(hasParts)
			{
				decimal parts = remainder - Decimal.Truncate(remainder);	     	
				// Rounds the sub-tick remainder to eighths. A full 8 carries into the next tick.
				parts = Decimal.Truncate(8 * parts + ALMOST_HALF);
				if(parts >= 8)
				{          	
					parts = 0;
					++remainder;
				}
				result = (long)Decimal.Truncate(remainder);
				// The carry is taken before the sub-tick digit is appended, so the comparison uses
				// whole ticks only.
				checkOverflow(ref integral, ref result, multiplier);
				result = result * 10 + _eightsConverted[(int)Decimal.Truncate(parts)];
			}
			else
			{
				result = roundOrTruncate(remainder, isRounding);
				checkOverflow(ref integral, ref result, multiplier);
			}
			return result;
		}

		private static void checkOverflow(ref long integral, ref long fractional, long numberOfParts)
		{
			// Carries any whole units out of the fractional part, e.g. 10 halves-digit with 10
			// parts adds 1 to integral.
			while(fractional >= numberOfParts)
			{
				fractional = fractional - numberOfParts;
				integral = integral + 1;
			}
		}
	}
}
