using System;
using QUAREVIA.Market.Domain.Data;
using QUAREVIA.Market.Service.QPAdapterContract.InstrumentConfiguration;

namespace QUAREVIA.Market.Service.QPAdapter
{
    /// <summary>
    /// Turns the integer prices of the data feed into prices of the current instrument: a
    /// field of a given width is signed when the instrument's prices can be negative, and the
    /// integer is scaled by the instrument's display scale.
    /// </summary>
    internal sealed class InstrumentPriceConverter
    {
        /// <summary>
        /// The instrument whose prices are read; set before a message's prices are converted.
        /// </summary>
        public IInstrumentParser InstrumentParser { get; set; }

        /// <summary>
        /// The field as a two's complement number of <paramref name="bits"/> bits.
        /// </summary>
        public static long SignPrice(long value, int bits)
        {
            long signBit = 1L << (bits - 1);
            return (value & signBit) != 0 ? value - (signBit << 1) : value;
        }

        /// <summary>
        /// The field as signed when the instrument's prices can be negative, else as it is.
        /// </summary>
        public long SignInstrumentPrice(long value, int bits)
        {
            return InstrumentParser.PriceCanBeNegative ? SignPrice(value, bits) : value;
        }

        /// <summary>
        /// The price the integer stands for: ten or two to the minus n, or a fraction of a
        /// thirty-second or sixty-fourth, per unit.
        /// </summary>
        public double ScalePrice(long price)
        {
            return price * GetScaleFactor(InstrumentParser.DisplayScale);
        }

        public static double GetScaleFactor(DisplayScale displayScale)
        {
            int scale = (int)displayScale;
            if (scale <= (int)DisplayScale.TenMinusFifteen)
            {
                return Math.Pow(10, -scale);
            }
            if (scale <= (int)DisplayScale.TwoMinusTen)
            {
                return Math.Pow(2, -(scale - 100));
            }
            switch (displayScale)
            {
                case DisplayScale.HalfThirtySeconds:
                    return 1.0 / 64;
                case DisplayScale.QuarterThirtySeconds:
                case DisplayScale.HalfSixtyFourths:
                    return 1.0 / 128;
                case DisplayScale.EighthThirtySeconds:
                case DisplayScale.QuarterSixtyFourths:
                    return 1.0 / 256;
                default:
                    throw new ArgumentOutOfRangeException("displayScale", displayScale, "Unknown display scale.");
            }
        }
    }
}
