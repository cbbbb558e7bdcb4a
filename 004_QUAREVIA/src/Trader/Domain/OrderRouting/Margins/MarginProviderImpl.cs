/*
 * Keeps one MarginInfoProxy per account id and fills it from account risk parameter queries sent
 * through the gateway session. The request methods record accounts in _requestedAccounts and then
 * send the query. The completion callback is posted to the synchronization context captured at
 * construction. There, each response row either applies a new MarginInfo, built from the account's
 * non-final orders, the currency rates and the shared MarginInfoQueue, or releases the proxy.
 * Proxies are created lazily on any lookup, so callers can hold one before data arrives. Balance
 * changes and collateral responses go to the matching proxies, and Stop stops and drops them all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.Domain.OrderRouting.Account;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.Currency;
using QUAREVIA.Trader.Domain.OrderRouting.EnvironmentChange;
using QUAREVIA.Trader.Domain.OrderRouting.Order;
using QUAREVIA.Trader.Domain.OrderRouting.Utility;

using Microsoft.Practices.Unity;
using System.Runtime.CompilerServices;

using QUAREVIA.Trader.Domain.OrderRouting.TradeMatching;
using GatewayOrderState = QUAREVIA.Trader.DataAccess.Gateway.GatewayOrderState;
using DependencyAttribute = Microsoft.Practices.Unity.DependencyAttribute;
#pragma warning disable 67

namespace QUAREVIA.Trader.Domain.OrderRouting.Margins
{
    /// <summary>
    /// Implements <see cref="IMarginProvider" />
    /// </summary>
    internal sealed class MarginProviderImpl
        : IMarginProviderInternal
    {
        #region Constants

        /// <summary>
        /// Prefix for the log message written when the risk query reports an error. The verbatim
        /// string keeps its line breaks and leading spaces in the logged text.
        /// </summary>
        private const string ACCOUNT_RISK_MESSAGE = @"Unable to process account risk parameters response.
                                                      All accounts will be marked as disabled for margins.
                                                      See details in GW message: ";

        #endregion

        #region Private Data Members

        private readonly ILogger _logger;
        private readonly IGatewaySession _gatewaySession;
        /// <summary>
        /// Captured in the constructor. Query completions are posted here, so rows are processed on
        /// that context rather than on the gateway's callback thread.
        /// </summary>
        private readonly SynchronizationContext _syncronizationContext;
        /// <summary>
        /// Replaced on every RequestMarginInfo call. It stays null if RequestMarginInfoForAccount
        /// is used first, and MarginInfo objects built then receive null.
        /// </summary>
        private ICurrencyRates _currencyRates;
        private readonly Dictionary<int, MarginInfoProxy> _marginInfoCache = new Dictionary<int, MarginInfoProxy>();
        /// <summary>
        /// Only response rows whose account id is in this map are applied.
        /// </summary>
        private readonly Dictionary<int, IAccount> _requestedAccounts = new Dictionary<int, IAccount>();
        private readonly IOrderManager _orderManager;
        private readonly IOrderRoutingSettings _orderRoutingSettings;
        /// <summary>
        /// Built with this provider and passed to every MarginInfo this class creates.
        /// </summary>
        private readonly MarginInfoQueue _marginInfoQueue;

        #endregion

        #region ctors

        [InjectionConstructor]
        public MarginProviderImpl(
            [Dependency("Logger")] ILogger logger,
            [Dependency("GatewaySession")] IGatewaySession gatewaySession,
            [Dependency("OrderManager")] IOrderManager orderManager,
            [Dependency("OrderRoutingSettings")] IOrderRoutingSettings orderRoutingSettings)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(logger, "logger");
            QUAREVIAUtils.VerifyArgumentNotNull(gatewaySession, "gatewaySession");
            QUAREVIAUtils.VerifyArgumentNotNull(orderManager, "orderManager");
            QUAREVIAUtils.VerifyArgumentNotNull(orderRoutingSettings, "orderRoutingSettings");

            _logger = logger;
            _gatewaySession = gatewaySession;
            _orderManager = orderManager;
            _orderRoutingSettings = orderRoutingSettings;
            _syncronizationContext = QUAREVIA.Trader.Core.ComponentFramework.Synchronizer.Context;
            _marginInfoQueue = new MarginInfoQueue(_gatewaySession, _logger, this);
        }

        #endregion

        #region IMarginProvider Implementation

        /// <see cref="IMarginProvider.GetMarginInfoByAccountId" />
        public IMarginInfo GetMarginInfoByAccountId(int accountId)
        {
            // Never returns null. An unknown id gets a new empty proxy, which is also added to the
            // cache.
            return getMarginInfoProxyByAccountId(accountId);
        }

        /// <see cref="IMarginProvider.RequestMarginInfo" />
        public void RequestMarginInfo(IEnumerable<IAccount> accountIdList, ICurrencyRates currencyRates)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(accountIdList, "accountIdList");
            QUAREVIAUtils.VerifyArgumentNotNull(currencyRates, "currencyRates");

            _currencyRates = currencyRates;
            foreach (var account in accountIdList)
            {
                // The indexer is used so that repeated or re-requested accounts overwrite their
                // entry instead of throwing.
                _requestedAccounts[account.AccountId] = account;
            }
            // The query covers all accounts. Rows for accounts not recorded above are logged and
            // skipped.
            _gatewaySession.ExecuteCommand(AccountRiskParametersQuery.CreateQueryForAllAccounts(
                processAccountRisksParameterQueryCompleted, processErrorOccurredAccountRiskParameter));
        }

        /// <see cref="IMarginProvider.RemoveMarginInfo" />
        public void RemoveMarginInfo(IAccount account)
        {
            MarginInfoProxy marginInfo;
            // The proxy is cleaned before removal. Removing a key that is absent from either map
            // does nothing.
            if (_marginInfoCache.TryGetValue(account.AccountId, out marginInfo))
            {
                marginInfo.Clean();
            }
            _marginInfoCache.Remove(account.AccountId);
            _requestedAccounts.Remove(account.AccountId);
        }

        /// <see cref="IMarginProvider.RequestMarginInfoForAccount" />
        public void RequestMarginInfoForAccount(IAccount account)
        {
            // The account is registered before the query is sent, so its response row is accepted.
            _requestedAccounts[account.AccountId] = account;
            _gatewaySession.ExecuteCommand(AccountRiskParametersQuery.CreateQueryForOneAccount(
                    account.AccountId,
                    processAccountRisksParameterQueryCompleted,
                    processErrorOccurredAccountRiskParameter
                ));
            // The proxy is created before the event is raised, so handlers can fetch it by id. The
            // event fires straight away, before any response arrives.
            getMarginInfoProxyByAccountId(account.AccountId);
            onNewMarginInfoCreated(account.AccountId);
        }

        public event Action<int> NewMarginInfoCreated;

        #endregion

        #region Internal API

        /// <see cref="IMarginProviderInternal.ProcessMarginDataResponse"/>
        public void ProcessMarginDataResponse(
            int accountId,
            decimal? totalMargin,
            decimal? purchasingPower,
            decimal? profitLoss,
            string currency)
        {
            // Creates a proxy if none exists, even for an account that was never requested.
            MarginInfoProxy marginInfo = getMarginInfoProxyByAccountId(accountId);
            marginInfo.ApplyCollateralResponse(totalMargin, purchasingPower, profitLoss, currency);
        }

        /// <see cref="IMarginProviderInternal.GetMarginInfoCollection"/>
        public IEnumerable<IMarginInfo> GetMarginInfoCollection()
        {
            // The cast is lazy over the live dictionary. Changing the cache while a caller
            // enumerates the result makes the enumeration throw.
            return _marginInfoCache.Values.Cast<IMarginInfo>();
        }

        #endregion

        #region IRunnableComponent Implementation

        public void Start()
        {
        }

        public void Stop()
        {
            // Proxies are stopped and then dropped. _requestedAccounts is left as it is.
            foreach (var pair in _marginInfoCache)
            {
                pair.Value.Stop();
            }
            _marginInfoCache.Clear();
        }

        #endregion

        #region Private Methods

        private void processAccountRisksParameterQueryCompleted(IEnumerable<GatewayAccountRiskParameters.ResponseRow> responseRows)
        {
            // Post is asynchronous, so rows are handled later on the captured context rather than
            // inside the gateway callback.
            _syncronizationContext.Post(args => syncronizedAccountRisksParameterQueryCompleted(responseRows), null);
        }

        private void syncronizedAccountRisksParameterQueryCompleted(IEnumerable<GatewayAccountRiskParameters.ResponseRow> responseRows)
        {
            foreach (var responseRow in responseRows)
            {
                var orderRoutingMarginSettings = new OrderRoutingSettingsMarginImpl(responseRow.MarginSubsystemEnabledForAccount,
                    getCalculationType(responseRow.CalculateMvoUsingBestBidAsk), responseRow.MvoInPurchasingPower,
                    getCalculationType(responseRow.CalculateOteUsingBestBidAsk), responseRow.OteInPurchasingPower, _orderRoutingSettings);


                IAccount responseAccount;
                if (!_requestedAccounts.TryGetValue(responseRow.AccountId, out responseAccount))
                {
                    processErrorOccurred("Response received for account that was not requested. AccountId=" + responseRow.AccountId);
                    continue;
                }
                // A proxy is obtained only for requested accounts. It may be a new, empty one.
                var marginInfoProxy = getMarginInfoProxyByAccountId(responseRow.AccountId);
                // When margins are disabled for the account the proxy releases its margin info, so
                // no earlier figures remain; its listeners wait for margins to be enabled again.
                if (orderRoutingMarginSettings.MarginEnabled)
                {
                    // The orders are current-day, not-final orders of this account that also pass
                    // OrderLegsFilter. The three filters are combined with &.
                    var orders = _orderManager.GetOrderBizCollection(
                        new GatewayCurrentDayOrderStateFilter(GatewayOrderState.NotFinal)
                        & new AccountIdOrderFilter(responseAccount.AccountId)
                        & new OrderLegsFilter());
                    // Each row builds a fresh MarginInfo from the current currency rates and
                    // settings.
                    marginInfoProxy.Apply(new MarginInfo(responseAccount, orderRoutingMarginSettings, orders, _currencyRates, _marginInfoQueue));
                }
                else
                {
                    marginInfoProxy.Release();
                }
            }
        }

        private static CalculationType getCalculationType(bool isBbaUsed)
        {
            // True selects best bid/ask and false selects last trade. Both MVO and OTE use this
            // mapping.
            return isBbaUsed ? CalculationType.BestBidAsk : CalculationType.LastTrade;
        }

        private void processErrorOccurredAccountRiskParameter(string errorMessage)
        {
            const string data = ACCOUNT_RISK_MESSAGE + "";
            processErrorOccurred(data + errorMessage);
        }

        private void processErrorOccurred(string errorMessage)
        {
            // Null or empty messages are not logged.
            if (!string.IsNullOrEmpty(errorMessage))
            {
                _logger.Info(errorMessage);
            }
        }

        private MarginInfoProxy getMarginInfoProxyByAccountId(int accountId)
        {
            MarginInfoProxy marginInfo;
            if (!_marginInfoCache.TryGetValue(accountId, out marginInfo))
            {
                marginInfo = new MarginInfoProxy();
                _marginInfoCache.Add(accountId, marginInfo);
            }
            return marginInfo;
        }

        private void onNewMarginInfoCreated(int accountId)
        {
            if (NewMarginInfoCreated != null)
            {
                NewMarginInfoCreated(accountId);
            }
        }

        #endregion

        #region IEnvironmentChangeProcessor methods

        /// <see href="IEnvironmentChangeProcessor.ProcessAggregatedEnvironmentChangeEvent"/>
        public void ProcessAggregatedEnvironmentChangeEvent(
            EnvironmentChangeMask environmentChangeMask,
            List<int> accountIdentifiersList)
        {
            // Only the Balance bit of the mask triggers work. Intersect limits it to accounts that
            // already have a cached proxy, so unknown ids create nothing.
            if ((environmentChangeMask & EnvironmentChangeMask.Balance) == EnvironmentChangeMask.Balance)
            {
                foreach (var accountId in _marginInfoCache.Keys.Intersect(accountIdentifiersList))
                {
                    _marginInfoCache[accountId].ProcessEnvironmentChangeEvent();
                }
            }
        }

        /// <see href="IEnvironmentChangeProcessor.ProcessStatementEvent"/>
        public void ProcessStatementEvent(StatementExData data, HashSet<string> orders)
        {
        }

        /// <see href="IEnvironmentChangeProcessor.ProcessCurrentDayCurrencyEvent"/>
        public void ProcessCurrentDayCurrencyEvent(int fcm)
        {
        }


        /// <see cref="IEnvironmentChangeProcessor.ProcessAccountAuthorization"/>
        public void ProcessAccountAuthorization(AccountAuthorizationData accountAuthData)
        {
        }
        #endregion
    }
}
