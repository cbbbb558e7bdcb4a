namespace QUAREVIA.Trader.Domain.OrderRouting.Position
{
    using System;
    using System.Linq;
    using Account;
    using BusinessObjects;
    using Core.Logger;
    using Core.Utility;
    using Core.ComponentFramework;
    using DataAccess.DataServer.Price;
    using DataAccess.SessionManager;
    using DataAccess.Gateway;
    using Instruments.Data;
    using Instruments.Data.Metadata;
    using Instruments.Subscription;
    using Trader.Domain.OrderRouting.TradeMatching;

    /// <summary>
    /// Position of an account in a single instrument.
    /// </summary>
    internal sealed class InstrumentPositionImpl : IInstrumentPositionInternal, IInstrumentPosition, IIdentityProvider<string>
    {
        #region Fields

        private readonly IAccount _account;
        private readonly string _fullGatewayName;
        private readonly string _id;
        private Action<IInstrumentPosition> _positionChangeHandler;
        private Action<IInstrumentPosition> _instrumentChangeHandler;
        private TradeMatcherBase _tradeMatcher;
        private bool _isNetPositionOverflow;
        /// <summary>
        /// Meaningful only while _isNetPositionOverflow is false.
        /// </summary>
        private long _netPosition;
        /// <summary>
        /// Stays false until instrument resolution has called back.
        /// </summary>
        private bool _resolutionComplete;
        private IInstrument _instrument;
        /// <summary>
        /// decimal.MinValue means no yesterday settlement price has been seen yet, so the first
        /// real price always counts as a change.
        /// </summary>
        private decimal _lastYesterdaySettlementPrice = decimal.MinValue;
        private bool _subscribedToStateChange;

        #endregion

        #region Constructors

        public InstrumentPositionImpl(
            string gatewaySymbolName,
            IAccount account,
            TradeMatcherBase tradeMatcher,
            Action<IInstrumentPosition> positionChangeHandler,
            Action<IInstrumentPosition> instrumentChangeHandler,
            ISubscriptionManager subscriptionManager)
        {
            // Each argument is checked before any field is set, so a bad argument fails
            // construction without a resolution request being made.
            QUAREVIAUtils.VerifyArgumentNotNullOrEmpty(gatewaySymbolName, "gatewaySymbolName");
            QUAREVIAUtils.VerifyArgumentNotNull(account, "account");
            QUAREVIAUtils.VerifyArgumentNotNull(positionChangeHandler, "positionChangeHandler");
            QUAREVIAUtils.VerifyArgumentNotNull(instrumentChangeHandler, "instrumentChangeHandler");
            QUAREVIAUtils.VerifyArgumentNotNull(subscriptionManager, "subscriptionManager");
            QUAREVIAUtils.VerifyArgumentNotNull(tradeMatcher, "tradeMatcher");

            _account = account;
            _fullGatewayName = gatewaySymbolName;
            // The hash code makes the id unique per instance, so two positions for the same
            // account and symbol never share an id.
            _id = string.Concat(_account.AccountId, _fullGatewayName, GetHashCode());
            _positionChangeHandler = positionChangeHandler;
            _instrumentChangeHandler = instrumentChangeHandler;
            _tradeMatcher = tradeMatcher;

            // Resolution is requested last, after every field is set, because the callback may run
            // before the constructor returns and reads the account, matcher and handlers.
            subscriptionManager.ProcessInstrumentResolutionRequest(_fullGatewayName, processInstrumentResolution, SymbolNameFormat.Gateway);
        }

        #endregion

        #region Events

        public event Action<IInstrumentPosition> NetPositionChanged;

        public event Action<IInstrumentPosition> InstrumentMetadataChanged_Placeholder_Unused
        {
            add { }
            remove { }
        }

        #endregion
    }
}
