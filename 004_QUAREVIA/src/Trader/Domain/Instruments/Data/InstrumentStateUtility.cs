/*
 * Rounds quote prices to an instrument tick size through DataServerPriceUtility. The list overload
 * adjusts each pair and re-keys the list for each price that changed.
 */
using QUAREVIA.Market.Domain.Data.Basic;
using QUAREVIA.Market.Domain.Data.Quote;
using QUAREVIA.Trader.DataAccess.DataServer.Price;

namespace QUAREVIA.Trader.Domain.Instruments.Data
{
  internal static class InstrumentStateUtility
  {
    public static void AdjustByTickSize(PriceVolumeList priceVolumeList, decimal tickSize)
    {
      if (priceVolumeList != null)
      {
        foreach (PriceVolumePair priceVolumePair in priceVolumeList.List)
        {
          double oldPrice = priceVolumePair.Price;
          AdjustByTickSize(priceVolumePair, tickSize);
          // The old entry is removed using a pair rebuilt with the pre-adjustment price, and the
          // adjusted pair is added again.
          if (oldPrice != priceVolumePair.Price)
          {
            priceVolumeList.Remove(new PriceVolumePair(priceVolumePair.ClearPrice, oldPrice, priceVolumePair.Volume));
            priceVolumeList.Add(priceVolumePair);
          }
        }
      }
    }

    public static void AdjustByTickSize(PriceVolumePair priceVolumePair, decimal tickSize)
    {
      // Null pairs and pairs whose price is PriceNotSet are left untouched.
      if (priceVolumePair != null && priceVolumePair.Price != QuoteBase.PriceNotSet)
      {
        priceVolumePair.SetPrice(DataServerPriceUtility.AdjustByTickSize(priceVolumePair.Price, tickSize));
      }
    }
  }
}
