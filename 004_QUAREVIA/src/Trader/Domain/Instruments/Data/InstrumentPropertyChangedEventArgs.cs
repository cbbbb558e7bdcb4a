namespace QUAREVIA.Trader.Domain.Instruments.Data
{
    /// <summary>
    /// Provides data for event when some property of instrument changed
    /// </summary>
    public sealed class InstrumentPropertyChangedEventArgs : InstrumentEventArgs
    {
        /// <summary>
        /// Properties that has changed
        /// </summary>
        public readonly InstrumentProperties ChangedProperties;

        /// <summary>
        /// Initializes a new instance of InstrumentPropertyChangedEventArgs class
        /// </summary>
        /// <param name="instrument">changed instrument</param>
        /// <param name="changedProperties">properties which are changed</param>
        public InstrumentPropertyChangedEventArgs(IInstrument instrument, InstrumentProperties changedProperties) : base(instrument)
        {
            // Flags value; several properties can be reported in one event.
            ChangedProperties = changedProperties;
        }
    }
}
