using System;
using QUAREVIA.Market.Domain.Data;
using QUAREVIA.Market.Domain.Data.Basic;
using QUAREVIA.Market.Service.QPAdapter;
using QUAREVIA.Trader.DataAccess.DataServer.Price;

namespace QUAREVIA.Trader.Domain.Instruments.Data
{
	/// <summary>
	/// Turns the data server's prices into the instrument's prices: raw master table integers
	/// are signed and scaled by the instrument's display scale, and every price is rounded to the
	/// nearest multiple of the instrument's tick size.
	/// </summary>
	public static class DataServerPriceUtility
	{
		/// <summary>
		/// Rounds the price to the nearest tick (half away from zero); an unset price stays unset.
		/// For example 100.13 with a tick of 0.25 gives 100.25.
		/// </summary>
		public static double AdjustByTickSize(this double price, decimal tickSize)
		{
			if (price == PriceVolumePair.PriceNotSet || double.IsNaN(price) || tickSize <= 0)
				return price;
			return (double) roundToTick((decimal) price, tickSize);
		}

		/// <summary>
		/// The price rounded to the tick as a ScaledPrice; null for an unset price.
		/// </summary>
		public static ScaledPrice ConvertToScaledPrice(this double price, decimal tickSize)
		{
			if (price == PriceVolumePair.PriceNotSet || double.IsNaN(price) || double.IsInfinity(price))
				return null;
			decimal value = (decimal) price;
			return ScaledPrice.CreateScaledPriceSafe(tickSize > 0 ? roundToTick(value, tickSize) : value);
		}

		/// <summary>
		/// A raw master table price as a ScaledPrice rounded to the tick; null when the display
		/// scale is unknown.
		/// </summary>
		public static ScaledPrice ConvertToScaledPrice(long rawPrice, bool priceCanBeNegative, DisplayScale scale, decimal tickSize, bool is32BitPrices)
		{
			double price;
			return TryConvertToDoublePrice(rawPrice, priceCanBeNegative, scale, tickSize, is32BitPrices, out price)
				? price.ConvertToScaledPrice(tickSize)
				: null;
		}

		/// <summary>
		/// A raw master table or DOM price as a double rounded to the tick. A 32-bit field is read
		/// as signed when the instrument's prices can be negative. False when the display scale is
		/// unknown.
		/// </summary>
		public static bool TryConvertToDoublePrice(long rawPrice, bool priceCanBeNegative, DisplayScale scale, decimal tickSize, bool is32BitPrices, out double price)
		{
			price = PriceVolumePair.PriceNotSet;
			double factor;
			try
			{
				factor = InstrumentPriceConverter.GetScaleFactor(scale);
			}
			catch (ArgumentOutOfRangeException)
			{
				return false;
			}

			long value = priceCanBeNegative ? InstrumentPriceConverter.SignPrice(rawPrice, is32BitPrices ? 32 : 64) : rawPrice;
			price = (value * factor).AdjustByTickSize(tickSize);
			return true;
		}

		private static decimal roundToTick(decimal price, decimal tickSize)
		{
			return Math.Round(price / tickSize, MidpointRounding.AwayFromZero) * tickSize;
		}
	}
}
