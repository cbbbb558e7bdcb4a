/*
 * Tracks which trading accounts the gateway session authorizes and brings each one through
 * initialization. An account is initialized, and its balances, positions and margin requested,
 * only after both its FCM's trading-interface enablements and its own order enablements have
 * arrived. The first account list adds every account and sends one combined enablement request
 * whose completion finishes logon. Any later list is handled as failover and reconciled against
 * the authorized set, with balance and position requests held until no account is still pending.
 * Incremental authorizations and revocations use per-FCM enablement requests with timeouts that
 * fall back to locally cached enablements, and logoff, close or Stop clears the account state.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Linq;
using System.Collections.Generic;
using QUAREVIA.Trader.Core.Config;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.SessionManager.ConnectionState;
using QUAREVIA.Trader.DataAccess.SessionManager.FeatureEnablement;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enablements;
using System.Globalization;
using QUAREVIA.Trader.DataAccess.Configuration;
using QUAREVIA.Trader.DataAccess.SessionManager.Session;
using QUAREVIA.Trader.Domain.Instruments.Subscription;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.EnvironmentChange;
using QUAREVIA.Trader.Domain.OrderRouting.Margins;
using QUAREVIA.Trader.Domain.OrderRouting.OrderEnablement;
using QUAREVIA.Trader.Domain.OrderRouting.InstrumentPosition;
using QUAREVIA.Trader.Domain.OrderRouting.Currency;
using QUAREVIA.Trader.Domain.OrderRouting.Order;
using QUAREVIA.Trader.Domain.OrderRouting.Position;
using QUAREVIA.Trader.Domain.OrderRouting.TradeMatching;
using QUAREVIA.Trader.Domain.OrderRouting.Utility;
using Microsoft.Practices.ObjectBuilder2;
using Microsoft.Practices.Unity;

namespace QUAREVIA.Trader.Domain.OrderRouting.Account
{
    /// <summary>
    /// Start must run before any account list can arrive, because it subscribes to the session
    /// events. Until the first list is processed, the aggregate position collections and the sorted
    /// account collection are null.
    /// </summary>
    internal sealed class AccountManagerImpl : IAccountManager, IRunnableComponent, IEnvironmentChangeProcessor
    {
        /// <summary>
        /// Passed to PendingCalls.Add as the timeout for both the initial enablement request and
        /// each per-FCM enablement request.
        /// </summary>
        private const int ENABLEMENTS_TIMEOUT = 60;
        /// <summary>
        /// Section name used for both saving and loading per-FCM trading-interface enablements in
        /// the cached-enablements storage, so reads and writes must use the same string.
        /// </summary>
        private const string TRADING_INTERFACE_ENABLEMENT_SECTION = "Trading Interface";

        /// <summary>
        /// While set, processNewAuthorization and processAllEnablementsReady skip their own data
        /// requests, and checkFailoverCompletion clears it and issues one bulk request once no
        /// account is pending.
        /// </summary>
        private bool _holdOnAccountDataRequestsForFailover; //indicates that failover has occurred, so the balances & positions are to be requested manually

        /// <summary>
        /// Returns the dictionary's key view rather than a copy, so a caller that enumerates it
        /// while accounts are added or removed would fail; RequestForCurrentDayTrades copies it
        /// with ToArray first.
        /// </summary>
        public IEnumerable<int> GetAuthorizedAccounts()
        {
            return _authorizedAccounts.Keys;
        }

        /// <summary>
        /// Raised after an incrementally authorized account finishes initialization and after an
        /// authorization is revoked; accounts added from the initial list do not raise it.
        /// </summary>
        public event Action<IAccount> AccountAuthorizationChanged;

        /// <summary>
        /// Every account seen in the current session, authorized or revoked. Revocation does not
        /// remove an entry, so a re-authorized account reuses the same object; only the full
        /// cleanup empties this.
        /// </summary>
        private readonly IDictionary<int, IAccount> _allAccountsByAccountId = new Dictionary<int, IAccount>();
        /// <summary>
        /// An account enters this set as soon as its authorization arrives, before its enablements,
        /// so an account here may be authorized but not yet initialized.
        /// </summary>
        private readonly IDictionary<int, IAccountInternal> _authorizedAccounts = new Dictionary<int, IAccountInternal>();
        /// <summary>
        /// Pending initializations by account id, each tracking which of the two enablement kinds
        /// has arrived. An entry leaves when both have arrived, on revocation, or when failover or
        /// cleanup cancels all pending work.
        /// </summary>
        private readonly Dictionary<int, AuthorizationProcessData> _waitingForInitialization = new Dictionary<int, AuthorizationProcessData>();

        /// <summary>
        /// Last known trading-interface enablements per FCM id; a newly authorized account of an
        /// FCM found here reuses them without a gateway query.
        /// </summary>
        private readonly Dictionary<int, TradingInterfaceEnablements> _tradingInterfaceEnablementsByFcms = new Dictionary<int, TradingInterfaceEnablements>();
        /// <summary>
        /// This same set instance is passed to CurrencyRatesImpl in the constructor, and it also
        /// defines which FCMs the initial enablement request covers.
        /// </summary>
        private readonly HashSet<int> _knownFcm = new HashSet<int>();
        /// <summary>
        /// Fixed key for the initial enablement timeout; composeKeyForInterfaceEnablementsRequest
        /// derives the per-FCM timeout keys from it so the two kinds of timeout keys stay distinct.
        /// </summary>
        private readonly Guid _enablementsTimeoutCallbackKey = Guid.NewGuid();
        /// <summary>
        /// Outstanding per-FCM enablement queries by message id. A response or timeout whose id is
        /// no longer here is ignored, so whichever of the two arrives first is the one applied.
        /// </summary>
        private readonly Dictionary<Guid, int> _requestedTradingInterfaceEnablements = new Dictionary<Guid, int>();

        private readonly CurrencyRatesImpl _currencyRates;
        /// <summary>
        /// Aggregate position collections; their DataComplete flags are recomputed across all
        /// authorized accounts in processPositionsDataCompleteChanged.
        /// </summary>
        private ActiveCollectionBase<IRealtimeInstrumentPosition, string> _allUnmatchedPositionCollection;
        private ActiveCollectionBase<IRealtimeInstrumentPosition, string> _allMatchedPositionCollection;
        private AccountCollection _allAccounts;
        /// <summary>
        /// False until the first account list arrives; any list received while it is true is
        /// treated as failover. Session cleanup resets it.
        /// </summary>
        private bool _initialAccountListReceived;
        private readonly IOrderRoutingSettings _localOrderRoutingSettings;
        private readonly IPositionManagerInternal _positionManager;
        private readonly IMarginProviderInternal _marginProvider;
        private readonly CurrentDayFillAsynchronousQuery _currentDayFillQuery;
        private readonly HistoricalBalanceAsynchronousQuery _historicalBalanceQuery;
        private readonly HistoricalPositionsAsynchronousQuery _historicalPositionsQuery;
        private readonly IFrameworkLifecycle _frameworkLifecycle;
        private readonly IAccountAuthorizationNotifier _accountAthorizationNotifier;
        private readonly ILogger _logger;
        private readonly IGatewaySession _gatewaySession;
        private readonly IOrderEnablementProvider _orderEnablementProvider;
        /// <summary>
        /// Logon completes only when this and the next flag are both true;
        /// requestInitialEnablements resets both.
        /// </summary>
        private bool _tradingInterfaceEnablementsAreReceived;
        private bool _orderEnablementsAreReceived;
        /// <summary>
        /// Set at the end of notifyAccountsCompleted. Afterwards late enablement arrivals are only
        /// logged, and a NotConnected session state no longer triggers cleanup.
        /// </summary>
        private bool _logonCompleted;

        /// <summary>
        /// Reconciles a repeated account list with current state. Example: authorized {1,2},
        /// account 3 still pending (pending accounts are also in the authorized set), new list
        /// {2,3,4}. Account 2 is left alone, 3 restarts because its initialization was cancelled, 4
        /// is new, and 1 is revoked because it is missing from the list.
        /// </summary>
        private void updateAccountsListOnFailover(AccountData[] accountList)
        {
            _holdOnAccountDataRequestsForFailover = true;

            //re-init account collection
            //compare account lists
            var accountsChanged = new HashSet<int>(accountList.Select(data => data.AccountID));
            var old = new HashSet<int>(_authorizedAccounts.Keys);
            // The symmetric difference only feeds the log count; in the example above it is {1,4},
            // so the count is 2.
            accountsChanged.SymmetricExceptWith(old);
            _logger.Info(string.Format("AccAuth: Received list of accounts on failover. {0} authorization changes need to process.", accountsChanged.Count));
            // Every outstanding balance, fill and position query is dropped here;
            // checkFailoverCompletion later reissues them for all authorized accounts at once.
            cancelAllAccountsBalancesAndPositionsRequests();
            // The pending ids are copied before the next call clears the pending dictionary, so
            // the loop below can restart exactly those accounts.
            var cancelledAccounts = new HashSet<int>(_waitingForInitialization.Keys);
            cancelNewAuthorizedAccountsRequest();
            
            // Currency requests stop here and are requested again by checkFailoverCompletion;
            // while the hold flag is set, new FCMs do not request rates either.
            _currencyRates.StopRequest();
            foreach (var accountData in accountList)
            {
                IAccount account;
                // Accounts that are still authorized and initialized are left alone; only ids not
                // seen before, seen but revoked earlier, or whose initialization was cancelled
                // above, go through the authorization process again.
                if (!_allAccountsByAccountId.TryGetValue(accountData.AccountID, out account) || !account.IsAuthorized || cancelledAccounts.Contains(accountData.AccountID))
                {
                    processNewAuthorization(accountData);
                }
            }
            // ToDictionary throws if the list contains the same account id twice.
            var accountsDictionary = accountList.ToDictionary(data => data.AccountID, data => data);
            var accountsIdsToRemove = _authorizedAccounts.Keys.Where(authorizedAccountId => !accountsDictionary.ContainsKey(authorizedAccountId)).ToList();
            foreach (var accountIdToRemove in accountsIdsToRemove)
            {
                processRemovedAuthorization(accountIdToRemove);
            }
            // Once every pending account has its trading-interface enablements, this forces logoff
            // when no authorized account can use any order interface.
            checkTradingInterfaceEnablementsForForcedLogoffCase();
            // If nothing is pending now, for example when the list only removed accounts, the bulk
            // request happens here; otherwise it waits for the last processAllEnablementsReady.
            checkFailoverCompletion();
        }

        /// <summary>
        /// Called after every completed initialization and every revocation. It returns outside
        /// failover or while any account is pending, and clears the flag before requesting, so the
        /// bulk request is issued once per failover.
        /// </summary>
        private void checkFailoverCompletion()
        {
            if (!_holdOnAccountDataRequestsForFailover || _waitingForInitialization.Count != 0)
            {
                return;
            }
            _logger.Info("AccAuth: Request Balances & Positions + Currency Rates after failover.");
            _holdOnAccountDataRequestsForFailover = false;
            _currencyRates.RequestData();
            requestPositionsAndBalances();
        }

        /// <summary>
        /// A known account is reused: its previous close date is refreshed and it is put back into
        /// the authorized set without attaching handlers again. A new account is created, stored in
        /// both dictionaries and subscribed to collection, account-data and position-data change
        /// events. The concrete type is returned so callers can read FcmId and the display name.
        /// </summary>
        private AccountImpl addAuthorizedAccount(AccountData accountData)
        {
            IAccount account;
            if (_allAccountsByAccountId.TryGetValue(accountData.AccountID, out account))
            {
                IAccountInternal accInternal = (IAccountInternal) account;
                accInternal.UpdateLastStatementDate(accountData.PreviousCloseDate);
                _authorizedAccounts[account.AccountId] = accInternal;
                return (AccountImpl) account;
            }

            var result = new AccountImpl(accountData, _localOrderRoutingSettings, _positionManager);
            _allAccountsByAccountId[result.AccountId] = result;
            _authorizedAccounts[result.AccountId] = result;
            result.Changed += BizCollectionBridge<IAccount>.ProcessAllBaseCollectionChanged;
            result.AccountDataCompleteChanged += processAccountDataCompleteChanged;
            result.PositionsDataCompleteChanged += processPositionsDataCompleteChanged;
            return result;
        }

        /// <summary>
        /// Registers the account as pending, requests currency rates for an FCM not seen before
        /// unless failover holds requests, then either applies the FCM's stored enablements or
        /// queries them, and always asks the order enablement provider for the account's
        /// enablements. Whichever of applyAdditionalInterfaceEnablements and
        /// processAdditionalOrderEnablementsReceived completes the pair calls
        /// processAllEnablementsReady.
        /// </summary>
        private void processNewAuthorization(AccountData accountData)
        {
            var newAccount = addAuthorizedAccount(accountData);
            _logger.Info(string.Format("AccAuth: New account authorized. Starting initialization. {0}:{1} - {2}", newAccount.FcmId, newAccount.AccountId, newAccount.AccountDisplayName));

            // A repeated authorization for an account that is already pending does not restart it,
            // although addAuthorizedAccount above has already refreshed the account.
            if (_waitingForInitialization.ContainsKey(newAccount.AccountId))
            {
                _logger.Warn(string.Format("AccAuth: Initialization for account {0} already in progress", newAccount.AccountDisplayName));
                return;
            }

            AuthorizationProcessData enablementData = new AuthorizationProcessData(newAccount);
            _waitingForInitialization.Add(newAccount.AccountId, enablementData);
            if (!_knownFcm.Contains(newAccount.FcmId))
            {
                _knownFcm.Add(newAccount.FcmId);
                if (!_holdOnAccountDataRequestsForFailover) // do not apply, when failover occurs
                {
                    _currencyRates.RequestData();
                }
            }
            
            // With stored FCM enablements the trading-interface half is marked as received at
            // once, so the account completes as soon as its order enablements arrive.
            if (_tradingInterfaceEnablementsByFcms.ContainsKey(newAccount.FcmId))
            {
                var enablements = _tradingInterfaceEnablementsByFcms[newAccount.FcmId];
                _logger.Info(string.Format("AccAuth: Applying existing Trading Interface Enablement for fcm {0} to account {1}. Enablement {2}", newAccount.FcmId, newAccount.AccountDisplayName, enablements));
                enablementData.SetTradingInterfaceEnablementsReceived();
                newAccount.SetTradingInterfaceEnablements(enablements);
            }
            else
            {
                // Deduplicated per FCM: when several accounts of one FCM arrive together, one
                // query serves all of them through applyAdditionalInterfaceEnablements.
                requestAdditionalInterfaceEnablementsForFcm(newAccount.FcmId);
            }
            _orderEnablementProvider.RequestAdditionalEnablements(newAccount, processAdditionalOrderEnablementsReceived);
        }

        /// <summary>
        /// Final step of incremental initialization. The pending entry is removed first because
        /// checkFailoverCompletion, called below, requires the pending dictionary to be empty. The
        /// aggregate collections are marked incomplete so that they report completion again only
        /// after their data-complete handlers recompute it with the new account included.
        /// </summary>
        private void processAllEnablementsReady(IAccountInternal account)
        {
            _waitingForInitialization.Remove(account.AccountId);
            account.Initialize();
            _marginProvider.RequestMarginInfoForAccount(account);
            _allAccounts.DataComplete = false;
            _allMatchedPositionCollection.DataComplete = false;
            _allUnmatchedPositionCollection.DataComplete = false;
            ComponentHome<ISubscriptionManager>.GetComponent().ResetResolutionExceptionsList();

            // Outside failover the balance is requested now and fills and positions after the
            // configured delay; during failover the bulk request in checkFailoverCompletion covers
            // this account.
            if (_holdOnAccountDataRequestsForFailover == false)
            {
                _logger.Info("AccAuth: Requesting Balances & Positions for account " + account.AccountDisplayName);
                _historicalBalanceQuery.RequestOneAccountData(account);
                _positionManager.ProcessLoadingFromGatewayStarted(new[] { account });
                _currentDayFillQuery.RequestOneAccountDataDelayed(account, Configuration.PositionRequestDelay);
                _historicalPositionsQuery.RequestOneAccountDataDelayed(account, Configuration.PositionRequestDelay);
            }
            else
            {
                _logger.Info("AccAuth: Postpone requesting Balances & Positions for account "+account.AccountDisplayName+" due to failover.");
            }
            
            // Must come after the removal above: if this was the last pending account during
            // failover, this call issues the bulk data request.
            checkFailoverCompletion();
            onAccountAuthorizationChanged(account);
            BizCollectionBridge<IOrder>.AuthorizedAccountAdded(account.AccountId);

            _accountAthorizationNotifier.ProcessAccountAthorizationFinished(account);
        }

        /// <summary>
        /// Ids that are not authorized are ignored. The account is revoked in every collaborating
        /// component and its per-account queries are cancelled, but the account object stays in the
        /// all-accounts dictionary so it can be reused later.
        /// </summary>
        private void processRemovedAuthorization(int accountId)
        {
            IAccountInternal account;
            if (_authorizedAccounts.TryGetValue(accountId, out account))
            {
                account.RevokeAuthorization();
                _positionManager.RevokeAuthorization(account);
                _orderEnablementProvider.RevokeAuthorization(account);
                _historicalBalanceQuery.CancelOneAccountDataRequest(accountId);
                _currentDayFillQuery.CancelOneAccountDataRequest(accountId);
                _historicalPositionsQuery.CancelOneAccountDataRequest(accountId);
                _authorizedAccounts.Remove(accountId);
                _waitingForInitialization.Remove(accountId);
                _marginProvider.RemoveMarginInfo(account);

                _accountAthorizationNotifier.ProcessAccountRemovalFinished(account);

                // If no pending account of the same FCM remains, its outstanding enablement query
                // is abandoned by removing both the timeout and the message id, so a late response
                // is ignored. If, in addition, no authorized account uses the FCM, the FCM and its
                // stored enablements are forgotten, so a later authorization queries them again.
                if (_waitingForInitialization.All(pair => pair.Value.Account.FcmId != account.FcmId))
                {
                    // The message-id entry is cleared only when PendingCalls.Remove yields a
                    // non-null result for this FCM's timeout key.
                    if (PendingCalls.Remove(composeKeyForInterfaceEnablementsRequest(account.FcmId)) != null)
                    {
                        var removeRequest = _requestedTradingInterfaceEnablements.FirstOrDefault(pair => pair.Value == account.FcmId);
                        // FirstOrDefault on a dictionary returns a default pair whose key is
                        // Guid.Empty when nothing matches, so this check skips the removal in that
                        // case.
                        if (removeRequest.Key != Guid.Empty)
                        {
                            _requestedTradingInterfaceEnablements.Remove(removeRequest.Key);
                        }
                    } 
                    if (_authorizedAccounts.All(pair => pair.Value.FcmId != account.FcmId))
                    {
                        _knownFcm.Remove(account.FcmId);
                        _tradingInterfaceEnablementsByFcms.Remove(account.FcmId);
                    }
                }
                onAccountAuthorizationChanged(account);
                checkFailoverCompletion();
            }
        }

        /// <summary>
        /// The handler is copied to a local so an unsubscribe between the null check and the call
        /// cannot lead to a null invocation.
        /// </summary>
        private void onAccountAuthorizationChanged(IAccountInternal account)
        {
            var handler = AccountAuthorizationChanged;
            if (null != handler) handler(account);
        }

        /// <summary>
        /// Skipped while any pending account still lacks trading-interface enablements, since the
        /// answer could change when they arrive. Otherwise it forces logoff when no authorized
        /// account passes the check for the three order interfaces, or else reports any single
        /// interface that lost coverage.
        /// </summary>
        private void checkTradingInterfaceEnablementsForForcedLogoffCase()
        {
            if (_waitingForInitialization.Values.Any(data => !data.IsTradingInterfaceEnablementsReceived))
            {
                return;
            }
            if (GetAccountForTradingInterface(supportedInterfaces, false) == null)
            {
                _logger.Info("AccAuth: There are no accounts enabled to trade by DT or OT. Logoff forced.");
                _accountAthorizationNotifier.ProcessForcedLogoff();
            }
            else
            {
                checkOrderPlacementInterfaceStillEnabled();
            }
        }

        /// <summary>
        /// Remember that an unavailability notification was already sent, so each loss of coverage
        /// is reported once instead of on every check.
        /// </summary>
        private bool _notificationSentDomTraderUnavailable;
        private bool _notificationSentOrderTicketUnavailable;

        /// <summary>
        /// Example: DomTrader coverage is lost while its flag is false, so a notification is sent
        /// and the flag is set. The next check, still without coverage, sends nothing. Once
        /// coverage returns, the AND below clears the flag, so a later loss is reported again. A
        /// notification always carries both current booleans, even if one of them was reported
        /// before.
        /// </summary>
        private void checkOrderPlacementInterfaceStillEnabled()
        {
            var notEnablesDomTrader = GetAccountForTradingInterface(TradingInterfaceEnablements.ResponsiveDOMTrader | TradingInterfaceEnablements.DynamicDOMTrader, false) == null;
            var notEnablesOrderTicket = GetAccountForTradingInterface(TradingInterfaceEnablements.OrderView, false) == null;
            if (((notEnablesDomTrader && !_notificationSentDomTraderUnavailable) || (notEnablesOrderTicket && !_notificationSentOrderTicketUnavailable)))
            {
                _notificationSentDomTraderUnavailable |= notEnablesDomTrader;
                _notificationSentOrderTicketUnavailable |= notEnablesOrderTicket;
                _logger.Info(string.Format("AccAuth: There are no accounts enabled to trade by: {0} {1}",
                    notEnablesDomTrader ? "DomTrader" : String.Empty,
                    notEnablesOrderTicket ? "OrderTicket" : String.Empty));

                _accountAthorizationNotifier.ProcessNoEnablementsForOrderPlacementInterfaces(notEnablesDomTrader, notEnablesOrderTicket);
            }
            _notificationSentDomTraderUnavailable &= notEnablesDomTrader;
            _notificationSentOrderTicketUnavailable &= notEnablesOrderTicket;
        }

        #region Dependency injection constructor

        /// <summary>
        /// The container resolves each dependency under the given name. The position manager and
        /// margin provider are cast to their internal interfaces, so an implementation lacking them
        /// makes the cast throw. The three account queries share the session, lifecycle and logger.
        /// </summary>
        [InjectionConstructor]
        public AccountManagerImpl(
            [Dependency("GatewaySession")] IGatewaySession gatewaySession,
            [Dependency("OrderRoutingSettings")] IOrderRoutingSettings localOrderRoutingSettings,
            [Dependency("PositionManager")] IPositionManager positionManager,
            [Dependency("MarginProvider")] IMarginProvider marginProvider,
            [Dependency("FrameworkLifecycle")] IFrameworkLifecycle frameworkLifecycle,
            [Dependency("AccountAuthorizationNotifier")] IAccountAuthorizationNotifier accountAthorizationNotifier,
            [Dependency("EnablementProvider")] IOrderEnablementProvider orderEnablementProvider,
            [Dependency("Logger")] ILogger logger)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(localOrderRoutingSettings, "localOrderRoutingSettings");
            QUAREVIAUtils.VerifyArgumentNotNull(positionManager, "positionManager");
            QUAREVIAUtils.VerifyArgumentNotNull(marginProvider, "marginProvider");
            QUAREVIAUtils.VerifyArgumentNotNull(frameworkLifecycle, "frameworkLifecycle");
            QUAREVIAUtils.VerifyArgumentNotNull(orderEnablementProvider, "orderEnablementProvider");
            QUAREVIAUtils.VerifyArgumentNotNull(logger, "logger");
            QUAREVIAUtils.VerifyArgumentNotNull(gatewaySession, "gatewaySession");
            QUAREVIAUtils.VerifyArgumentNotNull(accountAthorizationNotifier, "accountAthorizationNotifier");

            ComponentHome<ILogger>.GetComponent().Debug("AccountManager Instance Created");

            _localOrderRoutingSettings = localOrderRoutingSettings;
            _positionManager = (IPositionManagerInternal)positionManager;
            _marginProvider = (IMarginProviderInternal) marginProvider;
            _currencyRates = new CurrencyRatesImpl(_knownFcm);
            _frameworkLifecycle = frameworkLifecycle;
            _accountAthorizationNotifier = accountAthorizationNotifier;
            _orderEnablementProvider = orderEnablementProvider;
            _logger = logger;
            _gatewaySession = gatewaySession;

            _currentDayFillQuery = new CurrentDayFillAsynchronousQuery(_gatewaySession, _frameworkLifecycle, _logger);
            _historicalPositionsQuery = new HistoricalPositionsAsynchronousQuery(_gatewaySession, _frameworkLifecycle, _logger);
            _historicalBalanceQuery = new HistoricalBalanceAsynchronousQuery(_gatewaySession, _frameworkLifecycle, _logger);
        }

        #endregion Dependency injection constructor

        #region Logon process

        /// <summary>
        /// Entry point for the session's account list. A list arriving after the first one is
        /// delegated to failover reconciliation. The flag is set before the emptiness check, so
        /// after an empty first list throws, the next list is handled as failover.
        /// </summary>
        private void processAccountsReceived(AccountData[] accountList)
        {
            var mode = _initialAccountListReceived ? "failover" : "initial logon";
            // Each account becomes one padded log row: FCM id right-aligned in 4 characters,
            // account id left-aligned in 9, name left-aligned in 25, then FCM and FCM account id
            // in parentheses.
            var accounts = accountList.Select(data => string.Format("      {0,4}:{1,-9} - {2,-25} ({3}:{4})", data.FCMID.ToString(CultureInfo.InvariantCulture), data.AccountID.ToString(CultureInfo.InvariantCulture), data.AccountName, data.FCM, data.FCMAccountID)).JoinStrings(Environment.NewLine);
            _logger.Info(string.Format("AccAuth: After {0} Trader is authorized for {1} accounts:{2}{3}", mode, accountList.Length, Environment.NewLine, accounts));

            if (_initialAccountListReceived)
            {
                updateAccountsListOnFailover(accountList);
                return;
            }

            _initialAccountListReceived = true;

            if (accountList == null || accountList.Length == 0)
            {
                throw new ArgumentException("accountList is null or empty");
            }
            // Built with no parent collection; the public filtered getters later pass these to the
            // position manager as parent collections.
            _allMatchedPositionCollection = getRealtimeInstrumentPositions(InstrumentPositionByHasMatchedTradesFilter.Instance);
            _allUnmatchedPositionCollection = getRealtimeInstrumentPositions(InstrumentPositionByIsOpenPositionFilter.Instance);
            // Rebuilt from this list, so the initial enablement request covers exactly the FCMs of
            // the received accounts.
            _knownFcm.Clear();
            foreach (var accountData in accountList)
            {
                var addedAccount = addAuthorizedAccount(accountData);
                _knownFcm.Add(addedAccount.FcmId);
            }
            // The position manager receives a copy of all received account ids, which it uses to
            // filter manual fills.
            _positionManager.FilterManualFillsByInitialAccountList(new HashSet<int>(_allAccountsByAccountId.Keys));
            _allAccounts = new AccountCollection(AccountByDataCompleteFilter.Instance, new AccountByAccountDisplayNameSort(), _allAccountsByAccountId.Values);

            // Logon finishes in notifyAccountsCompleted once both enablement kinds have arrived.
            requestInitialEnablements();
        }

        /// <summary>
        /// Each change recomputes both aggregate flags across all authorized accounts; an aggregate
        /// is complete only when every account's collection is complete, and with no authorized
        /// accounts All yields true.
        /// </summary>
        private void processPositionsDataCompleteChanged(IAccountInternal changedAccount)
        {
            _allMatchedPositionCollection.DataComplete = _authorizedAccounts.Values.All(account => account.GetPositionsWithMatchedTrades(PositionCollectionUpdateType.Any).DataComplete);
            _allUnmatchedPositionCollection.DataComplete = _authorizedAccounts.Values.All(account => account.GetPositionsWithUnmatchedTrades(PositionCollectionUpdateType.Any).DataComplete);
            _positionManager.ProcessLoadingFromGatewayCompleted(changedAccount);
        }

        /// <summary>
        /// The aggregate flag is only recomputed while the sorted collection holds as many accounts
        /// as the dictionary; it is then complete when every account summary collection is
        /// complete.
        /// </summary>
        private void processAccountDataCompleteChanged()
        {
            if (_allAccounts.Count == _allAccountsByAccountId.Count)
            {
                _allAccounts.DataComplete = _allAccountsByAccountId.Values.All(account => account.GetAccountSummaryBizCollection().DataComplete);
            }
        }


        #endregion Logon process

        #region IAccountManagerInternal interface implementation

        #region Account Management

        /// <summary>
        /// Null until the first account list has been processed.
        /// </summary>
        public IActiveCollection<IRealtimeInstrumentPosition> GetPositionsWithUnmatchedTrades()
        {
            return _allUnmatchedPositionCollection;
        }

        /// <summary>
        /// A derived view built by the position manager with the aggregate unmatched collection as
        /// its parent; it always uses update type Any, unlike the matched overload, which takes it
        /// from the caller.
        /// </summary>
        public IActiveCollection<IRealtimeInstrumentPosition> GetPositionsWithUnmatchedTrades(IFilter<IRealtimeInstrumentPosition> filters, ISort<IRealtimeInstrumentPosition> sorts)
        {
            return _positionManager.GetRealtimeInstrumentPositions<ActiveCollectionBase<IRealtimeInstrumentPosition, string>>(
                filters
                , sorts
                , PositionCollectionUpdateType.Any
                , _allUnmatchedPositionCollection);
        }

        public IActiveCollection<IRealtimeInstrumentPosition> GetPositionsWithMatchedTrades(IFilter<IRealtimeInstrumentPosition> filters, ISort<IRealtimeInstrumentPosition> sorts, PositionCollectionUpdateType collectionUpdateType)
        {
            return _positionManager.GetRealtimeInstrumentPositions<ActiveCollectionBase<IRealtimeInstrumentPosition, string>>(
                filters
                , sorts
                , collectionUpdateType
                , _allMatchedPositionCollection);
        }

        public IActiveCollection<IAccount> GetAccounts()
        {
            return _allAccounts;
        }

        /// <summary>
        /// Builds a new collection on every call and marks it complete immediately, unlike
        /// GetAccounts, whose completeness follows the account summaries.
        /// </summary>
        public IActiveCollection<IAccount> GetSortedAccounts(ISort<IAccount> sorts)
        {
            return new AccountCollection(AccountByDataCompleteFilter.Instance, sorts, _allAccountsByAccountId.Values)
            {
                DataComplete = true
            };
        }

        /// <summary>
        /// Returns null for unknown ids; revoked accounts are still returned, so callers must check
        /// IsAuthorized.
        /// </summary>
        public IAccount GetAccount(int accountId)
        {
            return _allAccountsByAccountId.ContainsKey(accountId) ? _allAccountsByAccountId[accountId] : null;
        }

        /// <summary>
        /// Before the first list it logs a warning and returns the empty values view instead of
        /// throwing.
        /// </summary>
        public IEnumerable<IAccount> GetAccountList()
        {
            if (!_initialAccountListReceived)
            {
                _logger.Warn("IAccountManager.GetAccountList() called before Initialize call - empty list returned.");
            }
            return _allAccountsByAccountId.Values;
        }

        public ICurrencyRates CurrencyRates
        {
            [DebuggerStepThrough]
            get
            {
                return _currencyRates;
            }
        }

        public bool QuantityOfAccountsIsOverLimit
        {
            // True at the limit, not only above it: with a limit of 10, ten authorized accounts
            // already count as over the limit.
            get { return _authorizedAccounts.Count >= Configuration.AccountQuantityLimit; }
        }

        #endregion Account Management

        #endregion IAccountManagerInternal interface implementation

        /// <summary>
        /// Cancels all three account queries; used by failover reconciliation and by the full
        /// cleanup.
        /// </summary>
        private void cancelAllAccountsBalancesAndPositionsRequests()
        {
            _historicalBalanceQuery.Cancel();
            _currentDayFillQuery.Cancel();
            _historicalPositionsQuery.Cancel();
        }

        /// <summary>
        /// Abandons every pending initialization: drops each per-FCM enablement timeout and revokes
        /// the account's order-enablement request. An FCM is then forgotten only if no account in
        /// the authorized set uses it; the pending accounts themselves stay in the authorized set.
        /// </summary>
        private void cancelNewAuthorizedAccountsRequest()
        {
            foreach (var pair in _waitingForInitialization)
            {
                var fcmId = pair.Value.Account.FcmId;
                PendingCalls.Remove(composeKeyForInterfaceEnablementsRequest(fcmId));
                _orderEnablementProvider.RevokeAuthorization(pair.Value.Account);
            }
            foreach (var fcmId in _waitingForInitialization.Select(pair => pair.Value.Account.FcmId).Distinct())
            {
                var tempFcmId = fcmId;
                if (!_authorizedAccounts.Any(pair => pair.Value.FcmId == tempFcmId))
                {
                    _knownFcm.Remove(fcmId);
                    _tradingInterfaceEnablementsByFcms.Remove(fcmId);
                }
            }
            // Clearing the message ids makes any late per-FCM response or timeout a no-op, since
            // both check this dictionary first.
            _requestedTradingInterfaceEnablements.Clear();
            _waitingForInitialization.Clear();
        }

        /// <summary>
        /// Warns and returns when nothing is authorized; otherwise it requests balances and
        /// positions for a snapshot list of all authorized accounts, flagged as covering every
        /// account.
        /// </summary>
        private void requestPositionsAndBalances()
        {
            if (_authorizedAccounts.Count == 0)
            {
                _logger.Warn("AccountManager: no authorized accounts to load positions and balanses");
                return;
            }
            
            var accounts = _authorizedAccounts.Values.ToList();
            requestBalances(accounts, true);
            requestPosition(accounts, true);
        }

        /// <summary>
        /// The position manager is told that loading started before the fill and position queries
        /// are scheduled after the configured delay; its completion counterpart is called from
        /// processPositionsDataCompleteChanged.
        /// </summary>
        private void requestPosition(ICollection<IAccountInternal> accounts, bool forAllAccounts)
        {
            _positionManager.ProcessLoadingFromGatewayStarted(accounts);
            _currentDayFillQuery.ExecuteDelayed(accounts, forAllAccounts, Configuration.PositionRequestDelay);
            _historicalPositionsQuery.ExecuteDelayed(accounts, forAllAccounts, Configuration.PositionRequestDelay);
        }

        private void requestBalances(IEnumerable<IAccountInternal> accounts, bool forAllAccounts)
        {
            _historicalBalanceQuery.Execute(accounts, forAllAccounts);
        }

        /// <summary>
        /// The result is cast to the concrete collection type so that DataComplete can be set on it
        /// here; no parent collection is passed.
        /// </summary>
        private ActiveCollectionBase<IRealtimeInstrumentPosition, string> getRealtimeInstrumentPositions(IFilter<IRealtimeInstrumentPosition> filter)
        {
            return (ActiveCollectionBase<IRealtimeInstrumentPosition, string>)_positionManager.GetRealtimeInstrumentPositions<IActiveCollection<IRealtimeInstrumentPosition>>(
                filter
                , InstrumentPositionByAccountAndFullSymbolSort.Instance
                , PositionCollectionUpdateType.Any
                , null);
        }

        /// <summary>
        /// A null account means all authorized accounts. An account that is not authorized gets an
        /// empty list immediately through the callback, while the callback itself must not be null.
        /// </summary>
        public void RequestForCurrentDayTrades(IAccount account, Action<List<ITrade>> callback)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(callback, "callback");

            if (account == null) // null as argument means You need get all accounts
            {
                TradeCollection.RequestForAllAccounts(GetAuthorizedAccounts().ToArray(), _localOrderRoutingSettings, _frameworkLifecycle, _logger, callback);
                return;
            }

            if (account.IsAuthorized)
            {
                TradeCollection.RequestForAccount(account.AccountId, _localOrderRoutingSettings, _frameworkLifecycle, _logger, callback);
                return;
            }
            callback(new List<ITrade>()); //не наш счет
        }

        #region IRunnableComponent implementation

        /// <summary>
        /// Subscribes to session and currency events; Stop removes the same handlers.
        /// </summary>
        public void Start()
        {
            _gatewaySession.AccountsReceived += processAccountsReceived;
            _gatewaySession.StateChanged += processGatewaySessionStateChanged;
            _gatewaySession.ConnectionFailed += processGatewaySessionConnectionFailed;
            _currencyRates.Changed += processCurrencyRatesChanged;
        }

        /// <summary>
        /// Unsubscribes first so no session event arrives during cleanup, saves manual fills, then
        /// clears the account state. The logon flags are left unchanged here.
        /// </summary>
        public void Stop()
        {
            _gatewaySession.AccountsReceived -= processAccountsReceived;
            _gatewaySession.StateChanged -= processGatewaySessionStateChanged;
            _gatewaySession.ConnectionFailed -= processGatewaySessionConnectionFailed;
            _currencyRates.Changed -= processCurrencyRatesChanged;

            _positionManager.SaveManualFills();
            fullCleanupOfInternalData();
        }
        
        #endregion

        /// <summary>
        /// Called only from notifyAccountsCompleted when a tradable account exists; it initializes
        /// every known account, then requests balances and positions for the authorized ones.
        /// </summary>
        private void initializeAccountsAndRequestBalancesAndPositions()
        {
            foreach (IAccountInternal account in _allAccountsByAccountId.Values)
            {
                account.Initialize();
            }
            requestPositionsAndBalances();
        }

        private void processGatewaySessionStateChanged(object sender, DataAccess.SessionManager.Session.StateChangedEventArgs stateChangedEventArgs)
        {
            processSessionStateChanged(stateChangedEventArgs.State);
        }

        private void processGatewaySessionConnectionFailed(object sender, ConnectionFailedEventArgs e)
        {
            // A sender that is not a BaseLogicalSession is ignored.
            var session = sender as BaseLogicalSession;
            if (session != null)
            {
                processSessionStateChanged(session.State);
            }
        }

        /// <summary>
        /// Cleanup resets both logon flags, so the next account list is handled as an initial
        /// logon, and also stops the order enablement provider's requests.
        /// </summary>
        private void processSessionStateChanged(LogicalSessionStates state)
        {
            var prefix = string.Format("Processing of gateway session state change in Account Manager. State={0}, InititialAccountsListReceived={1}, LogonComplete={2}. Action: ", state, _initialAccountListReceived, _logonCompleted);
            if (!isCleanupRequired(state))
            {
                _logger.Info(prefix + "Ignoring");
                return;
            }
            _logger.Info(prefix + "Clear internal data");
            _initialAccountListReceived = false;
            _logonCompleted = false;
            fullCleanupOfInternalData();
            _orderEnablementProvider.StopRequestsAndClearData();
        }

        /// <summary>
        /// Before the first list there is nothing to clean. LoggingOff and Closed always clean up;
        /// NotConnected cleans up only while logon is incomplete, so a disconnect after logon keeps
        /// state for failover reconciliation of the next list.
        /// </summary>
        private bool isCleanupRequired(LogicalSessionStates state)
        {
            if (!_initialAccountListReceived)
            {
                return false;
            }
            if (state == LogicalSessionStates.LoggingOff || state == LogicalSessionStates.Closed)
            {
                return true;
            }
            return !_logonCompleted && state == LogicalSessionStates.NotConnected;
        }

        /// <summary>
        /// Forwarded to every known account, including revoked ones.
        /// </summary>
        private void processCurrencyRatesChanged()
        {
            foreach (IAccountInternal account in _allAccountsByAccountId.Values)
            {
                account.ProcessCurrencyChanges();
            }
        }

        /// <summary>
        /// Queries, pending initializations and timeouts are cancelled before accounts are touched,
        /// so later enablement callbacks find no pending entry or message id and return. Revoked
        /// accounts are only detached from events; authorized ones are also revoked in the position
        /// manager and margin provider. The known FCM set is rebuilt on the next initial list.
        /// </summary>
        private void fullCleanupOfInternalData()
        {
            cancelAllAccountsBalancesAndPositionsRequests();
            cancelNewAuthorizedAccountsRequest();
            _currencyRates.StopRequest();
            PendingCalls.Remove(_enablementsTimeoutCallbackKey);
            _tradingInterfaceEnablementsByFcms.Clear();
            foreach (IAccountInternal account in _allAccountsByAccountId.Values)
            {
                account.DetachFromEvents();
                if (account.IsAuthorized)
                {
                    account.RevokeAuthorization();
                    _positionManager.RevokeAuthorization(account);
                    _marginProvider.RemoveMarginInfo(account);
                }
            }
            _allAccountsByAccountId.Clear();
            _authorizedAccounts.Clear();
        }

        #region IEnvironmentChangeProcessor

        /// <summary>
        /// Only authorized ids are used. Example: authorized {1,2,3}, list {2,3,9}: changed
        /// accounts are {2,3}, a mismatch warning is logged because 2 differs from 3, and
        /// forAllAccounts is false. Balance and Position bits are tested separately, so a mask with
        /// both sets both requests.
        /// </summary>
        public void ProcessAggregatedEnvironmentChangeEvent(EnvironmentChangeMask environmentChangeMask, List<int> accountIdentifiersList)
        {
            var changedAccounts = new LinkedList<IAccountInternal>();
            foreach (var accountId in accountIdentifiersList)
            {
                IAccountInternal account;
                if (_authorizedAccounts.TryGetValue(accountId, out account))
                {
                    changedAccounts.AddLast(account);
                }
            }
            if (changedAccounts.Count != accountIdentifiersList.Count)
            {
                _logger.Warn("AccountManager: List of accounts for Aggregated Environment Change Event not matches with list of currently authorized accounts");
            }
            if (!changedAccounts.Any()) //no our accounts changed
            {
                return;
            }

            var forAllAccounts = _authorizedAccounts.Count == changedAccounts.Count;
            if ((environmentChangeMask & EnvironmentChangeMask.Balance) == EnvironmentChangeMask.Balance)
            {
                requestBalances(changedAccounts, forAllAccounts);
            }

            if ((environmentChangeMask & EnvironmentChangeMask.Position) == EnvironmentChangeMask.Position)
            {
                requestPosition(changedAccounts, forAllAccounts);
            }
        }

        /// <summary>
        /// Statement events for accounts that are not authorized are ignored.
        /// </summary>
        public void ProcessStatementEvent(StatementExData data, HashSet<string> orders)
        {
            IAccountInternal account;
            if (_authorizedAccounts.TryGetValue(data.AccountId, out account))
            {
                account.UpdateLastStatementDateAndNotify(data.StatementDate);
            }
        }

        public void ProcessCurrentDayCurrencyEvent(int fcm)
        {
            _currencyRates.RequestData();
        }

        /// <summary>
        /// Authorizations run before removals, so an id present in both lists ends up revoked. The
        /// forced-logoff check runs once after both loops.
        /// </summary>
        public void ProcessAccountAuthorization(AccountAuthorizationData accountAuthData)
        {
            foreach (var accountData in accountAuthData.AuthorizedAcccounts)
            {
                processNewAuthorization(accountData);
            }
            foreach (var accountData in accountAuthData.RemovedAcccounts)
            {
                processRemovedAuthorization(accountData.AccountID);
            }
            checkTradingInterfaceEnablementsForForcedLogoffCase();
        }
        #endregion

        #region TradingInterface enablments

        /// <summary>
        /// Passes true for allInterfaces.
        /// </summary>
        public IAccount GetAccountForTradingInterface(TradingInterfaceEnablements interfaceFlag)
        {
            return GetAccountForTradingInterface(interfaceFlag, true);
        }

        /// <summary>
        /// Sorts a copy of the authorized accounts with the default comparer, so the chosen account
        /// depends only on the set, not on dictionary order. Returns null when no account passes
        /// the check.
        /// </summary>
        public IAccount GetAccountForTradingInterface(TradingInterfaceEnablements interfaceFlag, bool allInterfaces)
        {
            var authorizedAccountsSorted = _authorizedAccounts.Values.Select(account => (IAccount) account).ToList();
            authorizedAccountsSorted.Sort();
            var accountForTradingInterface = authorizedAccountsSorted.FirstOrDefault(account => account.CheckEnabledForTradingInterface(interfaceFlag, allInterfaces));
            return accountForTradingInterface;
        }

        /// <summary>
        /// Returns the dictionary itself, so callers see later changes to it.
        /// </summary>
        public IEnumerable<KeyValuePair<int, TradingInterfaceEnablements>> GetTradingInterfaceEnablements()
        {
            return _tradingInterfaceEnablementsByFcms;
        }

        /// <summary>
        /// Both flags are reset before either request is sent, so notifyAccountsCompleted waits for
        /// the answers to this round.
        /// </summary>
        private void requestInitialEnablements()
        {
            _tradingInterfaceEnablementsAreReceived = false;
            _orderEnablementsAreReceived = false;

            requestInitialTradingInterfaceEnablements();
            _orderEnablementProvider.RequestInitialEnablements(processInitialOrderEnablements);
        }

        /// <summary>
        /// One query covers every known FCM. The timeout is registered before the query is sent, so
        /// even an immediate response can remove it.
        /// </summary>
        private void requestInitialTradingInterfaceEnablements()
        {
            var request = new TradingInterfaceEnablementsMessage(_knownFcm.ToArray());
            
            PendingCalls.Add(_enablementsTimeoutCallbackKey, new Action(processInitialTradingInterfaceEnablementsTimeout), Synchronizer.Context, new object[0], ENABLEMENTS_TIMEOUT);
            _gatewaySession.Query(request, processInitialTradingInterfaceEnablements);
        }

        /// <summary>
        /// On timeout the communication error flag is raised and enablements are applied from the
        /// local cache as if the query manager were broken. If the real response arrives later it
        /// is applied again, and notifyAccountsCompleted then only logs a warning if logon has
        /// already completed.
        /// </summary>
        private void processInitialTradingInterfaceEnablementsTimeout()
        {
            if (!_tradingInterfaceEnablementsAreReceived)
            {
                ComponentHome<IConnectionStatusMonitor>.GetComponent().HasApplicationLevelCommunicationErrors = true;
                applyInitialTradingInterfaceEnablements(true, null);
            }
        }

        private void processInitialTradingInterfaceEnablements(S2CQueryResponse response)
        {
            PendingCalls.Remove(_enablementsTimeoutCallbackKey);
            applyInitialTradingInterfaceEnablements(response.IsQueryManagerBroken, response.DList);
        }

        /// <summary>
        /// On the normal path the response is parsed for the known FCMs, each value passes through
        /// getEnablementFromDictionary, is stored per FCM and, when a local configurator exists,
        /// saved to the cache. On the broken path only the cache is read and the per-FCM map is
        /// left untouched. Either way every known FCM gets an entry, so the per-account lookup
        /// below finds a key for each account from the initial list.
        /// </summary>
        private void applyInitialTradingInterfaceEnablements(bool isQueryManagerBroken, GatewayDataList list)
        {
            var configuratorAllowed = ComponentHome<ILocalConfigurator>.IsComponentConfigured();
            Dictionary<int, TradingInterfaceEnablements> cache;
            if (!isQueryManagerBroken)
            {
                cache = TradingInterfaceEnablementsResponse.Parse(list, _knownFcm);
                foreach (var fcmId in _knownFcm)
                {
                    var enablement = getEnablementFromDictionary(cache, fcmId);
                    _tradingInterfaceEnablementsByFcms[fcmId] = enablement;
                    cache[fcmId] = enablement;
                }
                if (configuratorAllowed)
                {
                    // Saves the whole per-FCM map, not only the FCMs in this response.
                    HashTableHelper.UpdateHashtable(StorageType.CachedEnablements, TRADING_INTERFACE_ENABLEMENT_SECTION, _tradingInterfaceEnablementsByFcms);
                }
            }
            else
            {
                cache = readTradingInterfaceEnablementsFromCache(configuratorAllowed);
                foreach (var fcmId in _knownFcm)
                {
                    cache[fcmId] = getEnablementFromDictionary(cache, fcmId);
                }
            }
            foreach (IAccountInternal account in _authorizedAccounts.Values)
            {
                account.SetTradingInterfaceEnablements(cache[account.FcmId]);
            }
            // Currency rates are requested only after the enablements are applied, on both paths.
            _currencyRates.RequestData();

            _tradingInterfaceEnablementsAreReceived = true;
            notifyAccountsCompleted();
        }

        private void processInitialOrderEnablements()
        {
            _orderEnablementsAreReceived = true;
            notifyAccountsCompleted();
        }

        /// <summary>
        /// Proceeds only when both flags are true, so whichever answer arrives second triggers it.
        /// If no account can trade by the supported interfaces, accounts are neither initialized
        /// nor loaded, but the session is still notified with false. The completion flag is set
        /// last.
        /// </summary>
        private void notifyAccountsCompleted()
        {
            if (!_tradingInterfaceEnablementsAreReceived || !_orderEnablementsAreReceived)
            {
                return;
            }
            if (_logonCompleted)
            {
                ComponentHome<ILogger>.GetComponent().Warn("Enablements have been received after timeout");
                return;
            }
            var accountsForTradingExist = GetAccountForTradingInterface(supportedInterfaces, false) != null;
            _logger.Info("AccAuth: Logon process in AccountManager completed. " + (accountsForTradingExist
                ? "Trader has account(s) for trading by DT / OT."
                : "Trader has no accounts for trading by DT / OT."));

            if (accountsForTradingExist)
            {
                initializeAccountsAndRequestBalancesAndPositions();
                _marginProvider.RequestMarginInfo(_allAccountsByAccountId.Values, CurrencyRates);
            }
            _gatewaySession.NotifyAccountsDataIsReady(accountsForTradingExist);
            _logonCompleted = true;
        }

        /// <summary>
        /// Union of the three order-placement interfaces; an account enabled for none of them does
        /// not count as tradable.
        /// </summary>
        private TradingInterfaceEnablements supportedInterfaces
        {
            get
            {
                return TradingInterfaceEnablements.OrderView |
                       TradingInterfaceEnablements.ResponsiveDOMTrader |
                       TradingInterfaceEnablements.DynamicDOMTrader;
            }
        }

        /// <summary>
        /// Skips the request when an outstanding query already targets this FCM. The message id
        /// maps to the FCM so that both the response and the per-FCM timeout can find it.
        /// </summary>
        private void requestAdditionalInterfaceEnablementsForFcm(int fcmId)
        {
            if (_requestedTradingInterfaceEnablements.ContainsValue(fcmId))
            {
                _logger.Info(string.Format("AccAuth: Trading Interface Enablement request for fcm {0} is already in progress.", fcmId));
                return;
            }
            _logger.Info("AccAuth: Requesting Trading Interface Enablement for fcm " + fcmId);
            var request = new TradingInterfaceEnablementsMessage(new[] {fcmId});
            _requestedTradingInterfaceEnablements[request.MessageId] = fcmId;

            PendingCalls.Add(composeKeyForInterfaceEnablementsRequest(fcmId), new Action<int, Guid>(processAdditionalInterfaceEnablementsTimeout), Synchronizer.Context, new object[] {fcmId, request.MessageId}, ENABLEMENTS_TIMEOUT);
            _gatewaySession.Query(request, processAdditionalInterfaceEnablements);
        }

        /// <summary>
        /// The key is the timeout key's text, then "-fcm-", then the FCM id, so each FCM has its
        /// own key.
        /// </summary>
        private string composeKeyForInterfaceEnablementsRequest(int fcmId)
        {
            return _enablementsTimeoutCallbackKey + "-fcm-" + fcmId;
        }

        /// <summary>
        /// When the testing switch is on, the response is dropped and the timeout path applies the
        /// cached value instead. An id that is no longer recorded was already handled by its
        /// timeout. Otherwise the timeout and the id are removed, and the parsed or cached
        /// enablement is applied; the broken path does not update the per-FCM map.
        /// </summary>
        private void processAdditionalInterfaceEnablements(S2CQueryResponse response)
        {
            if (EnablementsRequestTestingParameters.IgnoreAdditionalInterfaceEnablements)
            {
                return;
            }
            int fcmId;
            if (!_requestedTradingInterfaceEnablements.TryGetValue(response.MessageId, out fcmId))
            {
                return; // this query was processed by timeout
            }
            PendingCalls.Remove(composeKeyForInterfaceEnablementsRequest(fcmId));
            _requestedTradingInterfaceEnablements.Remove(response.MessageId);
            TradingInterfaceEnablements enablement;
            if (!response.IsQueryManagerBroken)
            {
                var list = response.DList;
                var fcmSet = new HashSet<int> {fcmId};
                var enablements = TradingInterfaceEnablementsResponse.Parse(list, fcmSet);
                enablement = getEnablementFromDictionary(enablements, fcmId);
                _tradingInterfaceEnablementsByFcms[fcmId] = enablement;
                if (ComponentHome<ILocalConfigurator>.IsComponentConfigured())
                {
                    HashTableHelper.UpdateHashtable(StorageType.CachedEnablements, TRADING_INTERFACE_ENABLEMENT_SECTION, _tradingInterfaceEnablementsByFcms);
                }
            }
            else
            {
                _logger.Warn("AccAuth: Trying load Trading Interface enablements from cache for fcm " + fcmId);
                var cache = readTradingInterfaceEnablementsFromCache(ComponentHome<ILocalConfigurator>.IsComponentConfigured());
                enablement = getEnablementFromDictionary(cache, fcmId);
            }
            applyAdditionalInterfaceEnablements(fcmId, enablement);
        }

        /// <summary>
        /// Returns when the response has already been handled. Otherwise it removes the id so a
        /// late response is ignored, raises the communication error flag and applies the cached
        /// enablement for this FCM.
        /// </summary>
        private void processAdditionalInterfaceEnablementsTimeout(int fcmId, Guid queryId)
        {
            if (!_requestedTradingInterfaceEnablements.ContainsKey(queryId))
            {
                return; //query already processed
            }
            _requestedTradingInterfaceEnablements.Remove(queryId);
            ComponentHome<IConnectionStatusMonitor>.GetComponent().HasApplicationLevelCommunicationErrors = true;
            _logger.Warn("AccAuth: Timeout on getting Trading Interface enablements for fcm " + fcmId);
            var cache = readTradingInterfaceEnablementsFromCache(ComponentHome<ILocalConfigurator>.IsComponentConfigured());
            var enablement = getEnablementFromDictionary(cache, fcmId);
            applyAdditionalInterfaceEnablements(fcmId, enablement);
        }

        /// <summary>
        /// Applies the enablement to every pending account of the FCM. Completed accounts are
        /// collected first and finished after the loop, because processAllEnablementsReady removes
        /// entries from the dictionary being enumerated. The forced-logoff check runs while those
        /// accounts still count as pending, but already marked as received.
        /// </summary>
        private void applyAdditionalInterfaceEnablements(int fcmId, TradingInterfaceEnablements enablement)
        {
            var completedAccounts = new List<IAccountInternal>();
            foreach (AuthorizationProcessData data in _waitingForInitialization.Values)
            {
                var account = data.Account;
                if (account.FcmId == fcmId)
                {
                    _logger.Info(string.Format("AccAuth: Applying received Trading Interface Enablement for fcm {0} to account {1}. Enablement {2}",fcmId, account.AccountDisplayName, enablement));
                    account.SetTradingInterfaceEnablements(enablement);
                    data.SetTradingInterfaceEnablementsReceived();
                    if (data.AreAllEnablementsReceived) //other enablements are received earlier
                    {
                        completedAccounts.Add(data.Account);
                    }
                }
            }
            checkTradingInterfaceEnablementsForForcedLogoffCase();
            foreach (var account in completedAccounts)
            {
                processAllEnablementsReady(account);
            }
        }

        /// <summary>
        /// Accounts that are no longer pending, because they were revoked or cancelled, are
        /// ignored.
        /// </summary>
        private void processAdditionalOrderEnablementsReceived(int accountId)
        {
            AuthorizationProcessData data;
            if (_waitingForInitialization.TryGetValue(accountId, out data))
            {
                _logger.Info("AccAuth: Applying Order & Instrument Enablements to account " + data.Account.AccountDisplayName);
                data.SetOrderInstrumentEnablementsReceived();
                if (data.AreAllEnablementsReceived) //other enablements are received earlier
                {
                    processAllEnablementsReady(data.Account);
                }
            }
        }

        /// <summary>
        /// Returns a new empty dictionary when no local configurator exists or when a cached entry
        /// cannot be cast to an int key and enablement value; getEnablementFromDictionary then
        /// supplies a value per FCM.
        /// </summary>
        private Dictionary<int, TradingInterfaceEnablements> readTradingInterfaceEnablementsFromCache(bool configuratorAllowed)
        {
            if (!configuratorAllowed)
            {
                return new Dictionary<int, TradingInterfaceEnablements>();
            }
            Hashtable table = HashTableHelper.LoadHashtable(StorageType.CachedEnablements,
                TRADING_INTERFACE_ENABLEMENT_SECTION);
            try
            {
                return table.Cast<DictionaryEntry>().ToDictionary(entry => (int) entry.Key,
                    entry => (TradingInterfaceEnablements) entry.Value);
            }
            catch (InvalidCastException exception)
            {
                _logger.Warn("Cannot read cached Trading Interface enablements: " + exception.Message);
                return new Dictionary<int, TradingInterfaceEnablements>();
            }
        }

        /// <summary>
        /// When found in simple mode, DOM Trader flags are cleared: OrderView combined with
        /// ResponsiveDOMTrader becomes OrderView alone. When missing, the result is None with a
        /// logged error if a local configurator exists, and All otherwise.
        /// </summary>
        private TradingInterfaceEnablements getEnablementFromDictionary(Dictionary<int, TradingInterfaceEnablements> cache, int fcmId)
        {
            TradingInterfaceEnablements enablement;
            if (cache.TryGetValue(fcmId, out enablement))
            {
                if (ComponentHome<IFeatureEnablementsManager>.GetComponent().IsSimpleModeEnabled)
                {
                    //clear DOMTrader enablements in simple mode to prevent orders submitting from DomTrader
                    enablement &= ~(TradingInterfaceEnablements.ResponsiveDOMTrader | TradingInterfaceEnablements.DynamicDOMTrader);
                }
            }
            else
            {
                var realMode = ComponentHome<ILocalConfigurator>.IsComponentConfigured();
                if (realMode)
                {
                    _logger.Error("No Trading Interface enablements were found for FCM " + fcmId);
                }
                enablement = realMode ? TradingInterfaceEnablements.None : TradingInterfaceEnablements.All;
            }
            return enablement;
        }

        #endregion
    }
}
