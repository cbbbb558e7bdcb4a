namespace QUAREVIA.Trader.Domain.Instruments.Data.Metadata
{
    /// <summary>
    /// <see cref="InstrumentType.Tradable"/> instrument metadata.
    /// </summary>
    public sealed class TradableInstrumentMetadata : InstrumentMetadata
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TradableInstrumentMetadata"/> class.
        /// </summary>
        /// <param name="instrumentMetadata">Basic instrument metadata.</param>
        public TradableInstrumentMetadata(InstrumentMetadata instrumentMetadata)
            : base(instrumentMetadata)
        {
        }

        /// <summary>
        /// Gets a value indicating whether this instance can have OTE value.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance can have OTE value; otherwise, <c>false</c>.
        /// </value>
        public override bool CanHaveOte
        {
            // Tradable instruments always report that they can carry an open trade equity value.
            get { return true; }
        }
    }
}
