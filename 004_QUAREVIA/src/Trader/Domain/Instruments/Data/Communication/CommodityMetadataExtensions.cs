/*
 * Extension that treats a commodity as a future-style option when its OptionStyle equals
 * OptionStyle.FutureSpecific cast to short.
 */
using QUAREVIA.Market.Domain.Metadata.Instrument.Enums;
using QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces;

namespace QUAREVIA.Trader.Domain.Instruments.Data.Communication
{
  public static class CommodityMetadataExtensions
  {
    public static bool IsFutureStyleOption(this ICommodityMetadata commodityMetadata)
    {
      return commodityMetadata.OptionStyle == (short) OptionStyle.FutureSpecific;
    }
  }
}
