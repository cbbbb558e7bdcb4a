/*
 * Holds three sets of change flags for an instrument: its state, today's bar and yesterday's bar.
 */
namespace QUAREVIA.Trader.Domain.Instruments.Data
{
    /// <summary>
    /// Holds the results of the instrument's metadata and state changes.
    /// </summary>
    public struct InstrumentProperties
    {
        #region Public Properties
        public InstrumentStatePropertyType StateProperties;
        public InstrumentBarPropertyType TodayBarProperties;
        public InstrumentBarPropertyType YesterdayBarProperties;

        /// <summary>
        /// True when any of the three sets is non-zero, that is, when at least one flag of any kind
        /// is set.
        /// </summary>
        public bool IsSomethingChanged
        {
            get
            {
                return StateProperties != 0 ||
                    TodayBarProperties != 0 ||
                    YesterdayBarProperties != 0;
            }
        }
        #endregion
    }
}
