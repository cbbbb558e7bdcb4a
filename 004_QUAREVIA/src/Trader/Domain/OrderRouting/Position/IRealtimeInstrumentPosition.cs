using System;
using QUAREVIA.Trader.Domain.OrderRouting.Account;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.TradeMatching;
using QUAREVIA.Trader.Domain.OrderRouting.Utility;

namespace QUAREVIA.Trader.Domain.OrderRouting.Position
{
    /// <summary>
    /// InstrumentPosition business object contains user's position/trades data for a specific account and symbol
    /// </summary>
    public interface IRealtimeInstrumentPosition : IIdentityProvider<string>
    {
        /// <summary>
        /// Gets the loaded position.
        /// </summary>
        /// <value>
        /// The position.
        /// </value>
        IInstrumentPosition Position { get; }

        /// <summary>
        /// Gets the gateway realtime info.
        /// </summary>
        /// <value>
        /// The gateway realtime info.
        /// </value>
        RealtimePositionInfo GatewayRealtimeInfo { get; }
       
        /// <summary>
        /// Gets the local realtime info.
        /// </summary>
        /// <value>
        /// The local realtime info.
        /// </value>
        RealtimePositionInfo LocalRealtimeInfo { get; }

        /// <summary>
        /// Returns whether calculating OTE is possible.
        /// </summary>
        /// <value><c>true</c> if it is possible to calculate OTE; otherwise, <c>false</c>.</value>
        bool CanHaveOte { get; }

        /// <summary>
        /// Returns whether calculating MVO is possible.
        /// </summary>
        /// <value><c>true</c> if it is Option contract; otherwise, <c>false</c>.</value>
        bool CanHaveMvo { get; }

        /// <summary>
        /// Returns whether calculating UPL is calculable.
        /// </summary>
        /// <value><c>true</c> if it is possible to calculate UPL; otherwise, <c>false</c>.</value>
        bool CanHaveUpl { get; }

        #region Public events

        /// <summary>
        /// Raised when position changed.
        /// </summary>
        event Action<IRealtimeInstrumentPosition> PositionChanged;

        /// <summary>
        /// Raised when realtime data changed.
        /// </summary>
        event Action<IRealtimeInstrumentPosition> RealtimeDataChanged;

        /// <summary>
        /// Raised when realtime instrument position is released so that is should be dispose from UI
        /// </summary>
        event Action<IRealtimeInstrumentPosition> Released;

        #endregion

        /// <summary>
        /// OTE/MVO value, taking position's direction into account (positive corresponds to long, negative to short), and nulls are converted to zero.
        /// </summary>
        decimal? OteOrMvoForSort { get; }

        /// <summary>
        /// UPL value, taking position's direction into account (positive corresponds to long, negative to short).
        /// </summary>
        decimal? UplForSort { get; }

        /// <summary>
        /// Refreshes the fields for delayed sorting.
        /// </summary>
        void RefreshFieldsForDelayedSorting();
    }

    /// <summary>
    /// Indicates error's state.
    /// </summary>
    [Flags]
    public enum InstrumentError
    {
        /// <summary>
        /// No errors occured.
        /// </summary>
        NoError = 0,
        /// <summary>
        /// Data is delayed.
        /// </summary>
        DataIsDelayed = 1,
        /// <summary>
        /// Metadata is not availiable for instrument.
        /// </summary>
        MetadataIsNotAvailable = 2,
        /// <summary>
        /// Price data is not availiable for instrument.
        /// </summary>
        PriceIsNotAvailable = 4,
        /// <summary>
        /// OTE calculation is based on yesterday settlement.
        /// </summary>
        OteCalculatedByYesterdaySettlement = 8,
        /// <summary>
        /// Yesterday settlement is not availiable for symbol.
        /// </summary>
        YesterdaySettlementIsNotAvailable = 16,
    }
}
