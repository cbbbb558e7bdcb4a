using System;
using QUAREVIA.Market.Domain.Data;

namespace QUAREVIA.Trader.DataAccess.DataServer.QPAdapter
{
    /// <summary>
    /// Turns the price fields of a data line message into prices of the instrument the message is
    /// for: signed when its prices can be negative, and scaled by its display scale.
    /// </summary>
    internal sealed class InstrumentPriceConverter
    {
        /// <summary>The instrument of the message being parsed.</summary>
        public IInstrumentParseData InstrumentParseData { get; set; }

        /// <summary>The field as a two's complement number of <paramref name="bits"/> bits.</summary>
        public static long SignPrice(long value, int bits)
        {
            long signBit = 1L << (bits - 1);
            return (value & signBit) != 0 ? value - (signBit << 1) : value;
        }

        /// <summary>The field as signed when the instrument's prices can be negative, else as it is.</summary>
        public long SignInstrumentPrice(long value, int bits)
        {
            return InstrumentParseData.PriceCanBeNegative ? SignPrice(value, bits) : value;
        }

        /// <summary>The price the integer stands for in the instrument's display scale.</summary>
        public double ScalePrice(long price)
        {
            return price * QUAREVIA.Market.Service.QPAdapter.InstrumentPriceConverter.GetScaleFactor(InstrumentParseData.DisplayScale);
        }
    }
}
