namespace QUAREVIA.Trader.Domain.OrderRouting.Position
{
    /// <summary>
    /// Kind of position changes that update a sorted position collection.
    /// </summary>
    public enum PositionCollectionUpdateType : byte
    {
        /// <summary>
        /// No update.
        /// </summary>
        None = 0,

        /// <summary>
        /// Update on net position change.
        /// </summary>
        NetPositionChange = 1,

        /// <summary>
        /// Update on instrument change.
        /// </summary>
        InstrumentChange = 2,

        /// <summary>
        /// Update on any change.
        /// </summary>
        Any = 3
    }
}
