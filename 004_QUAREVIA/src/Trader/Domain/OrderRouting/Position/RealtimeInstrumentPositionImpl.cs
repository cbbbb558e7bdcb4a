/*
 * Wraps an instrument position so it can report realtime values. One RealtimeData object is shared
 * by two RealtimePositionInfo views: one built with the account routing settings and one with the
 * local routing settings. The constructor seeds the shared data from the position's instrument and
 * subscribes to the position's metadata and net-position events. Those events re-assign the
 * instrument when the position has trades, then raise PositionChanged and the injected position
 * handler. The info views are given onRealtimeDataChanged as their callback, which raises
 * RealtimeDataChanged and the injected instrument handler. Release detaches all of this.
 */
using System;
using System.Diagnostics;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.Domain.Instruments.Data;
using QUAREVIA.Trader.Domain.OrderRouting.Account;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.InstrumentPosition;
using QUAREVIA.Trader.Domain.OrderRouting.Utility;

namespace QUAREVIA.Trader.Domain.OrderRouting.Position
{
    internal sealed class RealtimeInstrumentPositionImpl: IRealtimeInstrumentPosition, IIdentityProvider<string>
    {
        #region Fields

        private readonly IInstrumentPositionInternal m_instrumentPosition;
        private readonly RealtimePositionInfo m_gatewayRealtimePositionInfo;
        private readonly RealtimePositionInfo m_localRealtimePositionInfo;

        /// <summary>
        /// Owned by this object and shared by both info views, so both read the same instrument
        /// data; it is released together with them.
        /// </summary>
        private readonly RealtimeData m_realtimeData;

        private readonly string m_id;

        /// <summary>
        /// Both handlers are cleared in Release, so notifications arriving after teardown reach
        /// neither of them.
        /// </summary>
        private Action<IRealtimeInstrumentPosition> m_positionChangeHandler;
        private Action<IRealtimeInstrumentPosition> m_instrumentChangeHandler;

        #endregion

        #region Properties

        public string UniqueIdentifier
        {
            [DebuggerStepThrough]
            get { return m_id; }
        }

        public IInstrumentPosition Position
        {
            [DebuggerStepThrough]
            get { return m_instrumentPosition; }
        }

        public RealtimePositionInfo GatewayRealtimeInfo
        {
            [DebuggerStepThrough]
            get { return m_gatewayRealtimePositionInfo; }
        }

        public RealtimePositionInfo LocalRealtimeInfo
        {
            [DebuggerStepThrough]
            get { return m_localRealtimePositionInfo; }
        }

        public bool CanHaveOte
        {
            [DebuggerStepThrough]
            get { return m_realtimeData.CanHaveOte; }
        }

        public bool CanHaveMvo
        {
            [DebuggerStepThrough] 
            get { return m_realtimeData.CanHaveMvo; }
        }

        public bool CanHaveUpl
        {
            [DebuggerStepThrough]
            get { return m_realtimeData.CanHaveUpl; }
        }

        /// <summary>
        /// Set only by RefreshFieldsForDelayedSorting, so both sort values stay null until that
        /// method first runs.
        /// </summary>
        public decimal? OteOrMvoForSort { get; private set; }
        public decimal? UplForSort { get; private set; }

        #endregion

        #region Events

        public event Action<IRealtimeInstrumentPosition> PositionChanged;
        public event Action<IRealtimeInstrumentPosition> RealtimeDataChanged;
        public event Action<IRealtimeInstrumentPosition> Released;

        #endregion

        #region Ctor

        public RealtimeInstrumentPositionImpl(
            IInstrumentPositionInternal instrumentPosition, IOrderRoutingSettings localOrderRoutingSettings,
            IOrderRoutingSettings accountOrderRoutingSettings, Action<IRealtimeInstrumentPosition> positionChangeHandler,
            Action<IRealtimeInstrumentPosition> instrumentChangeHandler)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(instrumentPosition, "instrumentPosition");
            QUAREVIAUtils.VerifyArgumentNotNull(localOrderRoutingSettings, "localOrderRoutingSettings");
            QUAREVIAUtils.VerifyArgumentNotNull(accountOrderRoutingSettings, "accountOrderRoutingSettings");
            QUAREVIAUtils.VerifyArgumentNotNull(positionChangeHandler, "positionChangeHandler");
            QUAREVIAUtils.VerifyArgumentNotNull(instrumentChangeHandler, "instrumentChangeHandler");

            // Appending this object's hash code lets wrappers over the same position carry
            // different ids, e.g. position "ABC" with hash 42 gives "ABC#42".
            m_id = instrumentPosition.UniqueIdentifier + "#" + GetHashCode();
            m_realtimeData = new RealtimeData();
            m_instrumentPosition = instrumentPosition;
            m_positionChangeHandler = positionChangeHandler;
            m_instrumentChangeHandler = instrumentChangeHandler;

            // Metadata is updated unconditionally. The instrument itself is assigned only for a
            // position that has trades and an instrument, the only path here that checks the
            // instrument for null.
            m_realtimeData.UpdateMetadata(m_instrumentPosition.Instrument);
            if (m_instrumentPosition.HasTrades && m_instrumentPosition.Instrument != null)
            {
                m_realtimeData.AssignInstrument(m_instrumentPosition.Instrument);    
            }
            // Subscriptions are made after the shared data is seeded, so a handler never runs
            // against unseeded metadata.
            m_instrumentPosition.InstrumentMetadataChanged += processMetadataChanged;
            m_instrumentPosition.NetPositionChanged += processNetPositionChanged;

            m_gatewayRealtimePositionInfo = new RealtimePositionInfo(
                m_realtimeData, accountOrderRoutingSettings, instrumentPosition, onRealtimeDataChanged);
            m_localRealtimePositionInfo = new RealtimePositionInfo(
                m_realtimeData, localOrderRoutingSettings, instrumentPosition, onRealtimeDataChanged);
        }

        #endregion

        #region Methods

        public void RefreshFieldsForDelayedSorting()
        {
            // Converts values from the position's currency to the account base currency, using the
            // rate looked up by FCM id. For example, an OTE of 100 at a rate of 1.25 sorts as 125;
            // a null operand leaves the sort value null.
            var currencyRates = ComponentHome<IAccountManager>.GetComponent().CurrencyRates;
            var rateToAccountBaseCurrency = currencyRates.GetCurrencyRate(
                Position.Account.FcmId, Position.Currency, Position.Account.BaseCurrencySymbol);
            OteOrMvoForSort = this.GetOteOrMvo() * rateToAccountBaseCurrency;
            UplForSort = m_localRealtimePositionInfo.UPL * rateToAccountBaseCurrency;
        }

        public void Release()
        {
            // Handlers are dropped and event subscriptions removed before the owned objects are
            // released. Released is raised last, once this object is fully detached.
            m_positionChangeHandler = null;
            m_instrumentChangeHandler = null;
            m_instrumentPosition.InstrumentMetadataChanged -= processMetadataChanged;
            m_instrumentPosition.NetPositionChanged -= processNetPositionChanged;
            m_gatewayRealtimePositionInfo.Release();
            m_localRealtimePositionInfo.Release();
            m_realtimeData.Release();
            var handler = Released;
            if (handler != null)
            {
                handler(this);
            }
        }

        #endregion

        #region Handlers

        /// <summary>
        /// Metadata is refreshed from the position's current instrument, while the assignment uses
        /// the instrument passed with the event. Either way, listeners are told the position
        /// changed.
        /// </summary>
        private void processMetadataChanged(IInstrument instrument)
        {
            m_realtimeData.UpdateMetadata(m_instrumentPosition.Instrument);
            if (m_instrumentPosition.HasTrades)
            {
                m_realtimeData.AssignInstrument(instrument);    
            }
            onPositionChanged();
        }

        /// <summary>
        /// The instrument is only (re)assigned while the position has trades; with no trades the
        /// notification still goes out.
        /// </summary>
        private void processNetPositionChanged(IInstrumentPosition position)
        {
            if (position.HasTrades)
            {
                m_realtimeData.AssignInstrument(position.Instrument);
            }
            onPositionChanged();
        }

        /// <summary>
        /// Runs when an info view reports new realtime data. Event subscribers are notified before
        /// the injected handler, which is skipped after Release.
        /// </summary>
        private void onRealtimeDataChanged()
        {
            var handler = RealtimeDataChanged;
            if (handler != null)
            {
                handler(this);
            }
            if (m_instrumentChangeHandler != null)
            {
                m_instrumentChangeHandler(this);
            }
        }

        /// <summary>
        /// Event subscribers are notified before the injected handler; the handler is null after
        /// Release.
        /// </summary>
        private void onPositionChanged()
        {
            var handler = PositionChanged;
            if (handler != null)
            {
                handler(this);
            }
            if (m_positionChangeHandler != null)
            {
                m_positionChangeHandler(this);
            }
        }

        #endregion
    }
}
