namespace QUAREVIA.Trader.Domain.Instruments.Data
{
    /// <summary>
    /// Arguments of <code>TickArrivedEvent</code>.
    /// </summary>
    /// <remarks>It is a separate class for performance reasons.</remarks>
    public sealed class TickArrivedEventArgs : InstrumentEventArgs
    {
        /// <summary>
        /// Immutable payload: the trade is set once in the constructor.
        /// </summary>
        public readonly QUAREVIA.Market.Domain.Data.Quote.Trade Tick;

        public TickArrivedEventArgs(IInstrument instrument, QUAREVIA.Market.Domain.Data.Quote.Trade tick)
            : base(instrument)
        {
            Tick = tick;
        }
    }
}
