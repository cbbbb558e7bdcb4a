/*
 * Event arguments that carry a BestBidAsk quote together with its instrument, which the base class
 * holds.
 */
using QUAREVIA.Market.Domain.Data.Quote;

namespace QUAREVIA.Trader.Domain.Instruments.Data
{
  public sealed class BestBidAskArrivedEventArgs : InstrumentEventArgs
  {
    public readonly BestBidAsk BestBidAsk;

    public BestBidAskArrivedEventArgs(IInstrument instrument, BestBidAsk bestBidAsk) : base(instrument)
    {
      BestBidAsk = bestBidAsk;
    }
  }
}
