/*
 * Gathers three kinds of enablement data and answers symbol, trading, contract and price-scale
 * queries from them: market-data enablements, allowed-instrument enablements per account, and
 * order-placement enablements per fcm. Each kind is fetched by its own controller. The initial
 * load clears all state and asks the three controllers. A timer is renewed on every received chunk
 * until a fixed deadline, and on expiry it restores unfinished controllers from cache. Once all
 * three controllers complete, instrument and order data are merged into one per-account set and
 * the initial callback fires. Accounts added later are fetched through gateway query commands
 * tracked by account id or negated fcm id; an account finishes when both its instrument and its
 * fcm's order data are in, and a timeout or broken query manager marks it generated so everything
 * is allowed for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Config;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enablements;
using QUAREVIA.Trader.DataAccess.SessionManager;
using QUAREVIA.Trader.DataAccess.SessionManager.ConnectionState;
using QUAREVIA.Trader.Domain.Instruments.Data.Metadata;
using QUAREVIA.Trader.Domain.Instruments.SymbolEnablement;
using Microsoft.Practices.ObjectBuilder2;
using AA = QUAREVIA.Trader.Domain.OrderRouting.Account;

namespace QUAREVIA.Trader.Domain.OrderRouting.OrderEnablement
{
	/// <summary>
	/// Implementation of interface for accessing enablement data.
	/// </summary>
	internal sealed class OrderEnablementProviderImpl : IRunnableComponent, ISymbolEnablementProvider, IOrderEnablementProvider
	{
		/// <summary>
		/// Seconds one wait for initial enablements may last before
		/// processInitialEnablementsTimeout runs; each received chunk re-arms the wait, capped by
		/// ENABLEMENTS_TOTAL_TIMEOUT.
		/// </summary>
		private const int ENABLEMENTS_SUBREQUEST_TIMEOUT = 60;
		/// <summary>
		/// Seconds an additional per-account request may stay unfinished before
		/// processAdditionalEnablementsTimeout marks the account generated.
		/// </summary>
		private const int ADDITIONAL_ENABLEMENTS_TIMEOUT = 30;
		/// <summary>
		/// Seconds from RequestInitialEnablements after which chunks no longer extend the initial
		/// timeout.
		/// </summary>
		private const int ENABLEMENTS_TOTAL_TIMEOUT = 180;
		/// <summary>
		/// Set by RequestInitialEnablements and invoked by enablementsReceived once all three
		/// controllers are complete.
		/// </summary>
		private Action _initialEnablementsReadyCallback = null;
		/// <summary>
		/// One slot shared by all additional requests: each RequestAdditionalEnablements call that
		/// passes its guards overwrites it, so every account finishing afterwards reports through
		/// the latest callback.
		/// </summary>
		private Action<int> _additionalEnablementsReadyCallback = null;
		/// <summary>
		/// Absolute UTC deadline computed from ENABLEMENTS_TOTAL_TIMEOUT, read by
		/// enablementsChunkReceived.
		/// </summary>
		private DateTime _enablementsRequestTimeoutEnd;
		/// <summary>
		/// Key of the initial-load pending call and prefix of every per-account timeout key, so
		/// both kinds can be removed independently.
		/// </summary>
		private readonly Guid _enablementsCallbackGuid = Guid.NewGuid();
		/// <summary>
		/// Final merged data queried by every public lookup, keyed by account id and then symbol;
		/// it is filled by mergeAllowedInstrumentAndOrderEnablements and completeProcessingAccount.
		/// </summary>
		private readonly InstrumentEnablementsSet _mergedEnablementsByAccount = InstrumentEnablementsSet.CreateInstrumentEnablementsSetByAccountId();
		private readonly AllowedInstrumentEnablementsController _allowedInstrumentEnablementsController = new AllowedInstrumentEnablementsController();
		private readonly OrderPlacementEnablementsController _orderPlacementEnablementsController = new OrderPlacementEnablementsController();
		private readonly MarketDataEnablementsController _marketDataEnablementsController = new MarketDataEnablementsController();
		/// <summary>
		/// The sign of the key separates the two command kinds: a positive key is an account's
		/// instrument request, and a negated fcm id is an order request shared by every account of
		/// that fcm.
		/// </summary>
		private readonly Dictionary<int, AA.GatewayQueryCommand> _activeCommands = new Dictionary<int, AA.GatewayQueryCommand>(); //accountId (or -fcmId), command
		/// <summary>
		/// Chunks are accumulated here under the same keys as _activeCommands until the last chunk
		/// arrives. Instrument lists stay here until the fcm's order data is also available.
		/// </summary>
		private readonly Dictionary<int, List<InstrumentEnablement> > _commandResults = new Dictionary<int, List<InstrumentEnablement>>(); //accountId (or -fcmId), received enablements
		private readonly ILogger _logger = null;
		private readonly IGatewaySession _gatewaySession;

		/// <summary>
		/// Unity resolves the two named registrations "GatewaySession" and "Logger" for this
		/// constructor.
		/// </summary>
		[Microsoft.Practices.Unity.InjectionConstructor]
		public OrderEnablementProviderImpl([Microsoft.Practices.Unity.Dependency("GatewaySession")]IGatewaySession gatewaySession, [Microsoft.Practices.Unity.Dependency("Logger")]ILogger logger)
		{
			QUAREVIAUtils.VerifyArgumentNotNull(gatewaySession, "gatewaySession");
			QUAREVIAUtils.VerifyArgumentNotNull(logger, "logger");
			_gatewaySession = gatewaySession;
			_logger = logger;
		}

		#region ISymbolEnablementProvider implementation

		public string GetBaseSymbol(string symbol)
		{
			return RequestedSymbolsCache.GetBaseSymbol(symbol);
		}

		public string GetBaseSymbolForPreferences(string symbol)
		{
			return RequestedSymbolsCache.GetBaseSymbolForPreferences(symbol);
		}

		/// <summary>
		/// Four fallbacks are tried in order, returning null if all fail. First, a default symbol
		/// enabled for both realtime and trading. Second, any market-data future or FX symbol that
		/// is tradable. Third, a default symbol with realtime only. Fourth, any market-data future
		/// or FX symbol.
		/// </summary>
		public string GetAnyEnabledForRealtimeAndTradingSymbol()
		{
			return
				getDefaultSymbols().FirstOrDefault(symbol => IsSymbolEnabledForRealtimeQuotes(symbol) && IsSymbolEnabledForTrading(symbol)) ??
				_marketDataEnablementsController.Symbols.FirstOrDefault(symbol => SymbolInfo.IsFutureOrFX(symbol) && IsSymbolEnabledForTrading(symbol)) ??
				getDefaultSymbols().FirstOrDefault(IsSymbolEnabledForRealtimeQuotes) ??
				_marketDataEnablementsController.Symbols.FirstOrDefault(SymbolInfo.IsFutureOrFX);
		}

		/// <summary>
		/// Lazy iterator that yields the two configured defaults for the current demo mode, the
		/// false variant first. Demo mode is read from the session manager each time enumeration
		/// starts.
		/// </summary>
		private static IEnumerable<string> getDefaultSymbols()
		{
			var demoMode = ComponentHome<ISessionManager>.GetComponent().DemoMode;
			yield return Configuration.GetDefaultSymbol(demoMode, false);
			yield return Configuration.GetDefaultSymbol(demoMode, true);
		}
		
		public bool IsSymbolEnabledForRealtimeQuotes(string symbol)
		{
			return _marketDataEnablementsController.IsSymbolEnabledForRealtimeQuotes(symbol);
		}

		/// <summary>
		/// The last fallback is the first default symbol whatever its enablement, so a missing
		/// enablement alone never makes this return null.
		/// </summary>
		public string GetAnyEnabledForTradingSymbol()
		{   
			return
				getDefaultSymbols().FirstOrDefault(IsSymbolEnabledForTrading) ??
				_mergedEnablementsByAccount.Values.Select(e => e.Symbol).FirstOrDefault(SymbolInfo.IsFutureOrFX) ??
				getDefaultSymbols().FirstOrDefault(IsSymbolEnabledForRealtimeQuotes) ??
				getDefaultSymbols().First();
		}

		/// <summary>
		/// A single generated account makes every symbol count as tradable. Otherwise a merged
		/// enablement must exist for the symbol on some authorized account.
		/// </summary>
		public bool IsSymbolEnabledForTrading(string symbol)
		{
			return _allowedInstrumentEnablementsController.GeneratedAccounts.Count > 0 || getEnablement(symbol) != null;
		}

		/// <summary>
		/// True for a generated account, or when this account has a merged enablement for the
		/// symbol or its alternative name.
		/// </summary>
		public bool IsSymbolEnabledForTrading(int accountId, string symbol)
		{
			return _allowedInstrumentEnablementsController.GeneratedAccounts.Contains(accountId) || getEnablement(accountId, symbol) != null;
		}

		/// <summary>
		/// Real merged data wins even for a generated account. Without it, a generated account gets
		/// AllowEverything and any other account gets DisallowEverything.
		/// </summary>
		public ContractEnablement GetContractEnablement(int accountId, string symbol)
		{
			var enablement = getEnablement(accountId, symbol);
			if (enablement != null)
			{
				return enablement.GetCachedContractEnablement();
			}
			return _allowedInstrumentEnablementsController.GeneratedAccounts.Contains(accountId) ?
				ContractEnablement.AllowEverything :
				ContractEnablement.DisallowEverything;
		}

		public bool IsEverythingAllowedForTrading(int accountId)
		{
			return _allowedInstrumentEnablementsController.GeneratedAccounts.Contains(accountId);
		}

		/// <summary>
		/// Lookup order is market-data scale, then a merged enablement on any authorized account,
		/// then instrument metadata by full gateway name; null when all three miss.
		/// </summary>
		public int? GetPriceScale(string symbol)
		{
			var scale = _marketDataEnablementsController.GetPriceScale(symbol);
			// int.MinValue is the market-data controller's marker for an unknown scale.
			if(scale != int.MinValue)
				return scale;

			var enablement = getEnablement(symbol);
			if (enablement != null)
			{
				return enablement.PriceScale;
			}
			else
			{
				var meta = ComponentHome<IMetadataAccess>.GetComponent().GetInstrumentMetadataByFullGatewayName(symbol);
				if (meta != null)
				{
					return meta.PriceScale;
				}
			}
			return null;
		}

		public IList<string> GetTradeableInstruments(int[] accountIdList)
		{
			// Single-account fast path that skips building the lookup dictionary; duplicates
			// cannot occur because merged data holds one entry per account and symbol.
			if(accountIdList.Length == 1)
			{
				var accounIdToSelect = accountIdList[0];
				return _mergedEnablementsByAccount.Values.Where(enablement => enablement.AccountID == accounIdToSelect).Select(enablement => enablement.Symbol).ToList();
			}

			//Creating dictionary accountIds for faster lookup
			var idList = accountIdList.ToDictionary(accountId => accountId);

			// Distinct is needed because the same symbol can be enabled for several of the given
			// accounts.
			var instrumentList = _mergedEnablementsByAccount.Values.Where(enablement => idList.ContainsKey(enablement.AccountID))
															.Select(enablement => enablement.Symbol)
															.Distinct().ToList();

			return instrumentList;
		}

		/// <summary>
		/// Looks up the base symbol first. If that misses and the cache knows a non-empty
		/// alternative name, it retries with that name; null when both miss.
		/// </summary>
		private InstrumentEnablement getEnablement(int accountId, string symbol)
		{
			string baseSymbol = GetBaseSymbol(symbol);
			InstrumentEnablement enablement;
			if (!_mergedEnablementsByAccount.TryGetValue(accountId, baseSymbol, out enablement))
			{
				string alternativeSymbol = RequestedSymbolsCache.GetAlternativeName(baseSymbol);
				if (!string.IsNullOrEmpty(alternativeSymbol))
				{
					// looking for enablement from LNE with a full part of symbol
					_mergedEnablementsByAccount.TryGetValue(accountId, alternativeSymbol, out enablement);
				}
			}

			return enablement;
		}

		//Looks the InstrumentEnablement for any account containig pair <symbol>
		private InstrumentEnablement getEnablement(string symbol)
		{
			// Returns the match for the first account in the account manager's authorized order.
			var authorizedAccounts = ComponentHome<AA.IAccountManager>.GetComponent().GetAuthorizedAccounts();

			foreach (var accountId in authorizedAccounts)
			{
				var e = getEnablement(accountId, symbol);
				if (e != null)
				{
					return e;
				}
			}
			return null;
		}

		public event Action DataCompleteChanged;
		public event Action EnablementsChanged;

		/// <summary>
		/// True only when all three controllers report completion.
		/// </summary>
		public bool DataComplete { get { return _allowedInstrumentEnablementsController.IsCompleted && _orderPlacementEnablementsController.IsCompleted && _marketDataEnablementsController.IsCompleted; } }

		private void onEnablementsChanged()
		{
			if (EnablementsChanged != null)
			{
				EnablementsChanged();
			}
		}

		/// <summary>
		/// The order is: clear old state, store the callback, fix the total deadline, request
		/// market data, request allowed instruments per account, and request order enablements per
		/// fcm. The first subrequest timer is armed last.
		/// </summary>
		public void RequestInitialEnablements(Action enablementsReadyCallback)
		{
			QUAREVIAUtils.VerifyArgumentNotNull(enablementsReadyCallback, "enablementsAvailableCallback");
			StopRequestsAndClearData();
			_initialEnablementsReadyCallback = enablementsReadyCallback;

			_enablementsRequestTimeoutEnd = DateTime.UtcNow.AddSeconds(ENABLEMENTS_TOTAL_TIMEOUT);

			_marketDataEnablementsController.RequestEnablements();

			var accountList = ComponentHome<AA.IAccountManager>.GetComponent().GetAccountList().ToList();

			_allowedInstrumentEnablementsController.RequestEnablements(accountList.Select(a => a.AccountId));
			// Distinct because several accounts can share one fcm, which needs only one
			// order-enablements request.
			_orderPlacementEnablementsController.RequestEnablements(accountList.Select(a => a.FcmId).Distinct());

			var timeoutCallback = new Action(processInitialEnablementsTimeout);
			// Runs processInitialEnablementsTimeout on the synchronizer context after
			// ENABLEMENTS_SUBREQUEST_TIMEOUT seconds unless enablementsChunkReceived or
			// enablementsReceived removes or replaces it first.
			PendingCalls.Add(_enablementsCallbackGuid, timeoutCallback, Synchronizer.Context, new object[] {}, ENABLEMENTS_SUBREQUEST_TIMEOUT);
		}

		/// <summary>
		/// Cancels the initial timer and every in-flight command, then empties tracking data,
		/// merged data, generated accounts, the three controllers and the requested-symbols cache.
		/// </summary>
		public void StopRequestsAndClearData()
		{
			PendingCalls.Remove(_enablementsCallbackGuid);

			foreach (var commandKVP in _activeCommands)
			{
				commandKVP.Value.Cancel();
				var account = commandKVP.Value.Account;
				// Only account-keyed commands have their own timeout; fcm-keyed order commands are
				// covered by the accounts that wait for them.
				if (commandKVP.Key > 0) // account id
				{
					_logger.Info(string.Format("AccAuth: Cancel instrument enablements request for account: {0}", account.AccountId));
					PendingCalls.Remove(getPendingCallsKeyForAccount(account));
				}
				else // fcm id
				{
					_logger.Info(string.Format("AccAuth: Cancel order enablements request for fcm: {0}", account.FcmId));
				}
			}
			_activeCommands.Clear();
			_commandResults.Clear();

			_mergedEnablementsByAccount.Clear();

			_allowedInstrumentEnablementsController.Reset();
			_allowedInstrumentEnablementsController.GeneratedAccounts.Clear();

			_marketDataEnablementsController.Reset();

			_orderPlacementEnablementsController.Reset();

			RequestedSymbolsCache.Clear();
		}

		/// <summary>
		/// Rejects an account whose instrument request is already running or whose instrument
		/// enablements are already stored. When the account's fcm has no order enablements, an
		/// order request is started unless one is already in flight for that fcm. The per-account
		/// timer and the instrument request follow in every accepted case.
		/// </summary>
		public void RequestAdditionalEnablements(AA.IAccount account, Action<int> callback)
		{
			QUAREVIAUtils.VerifyArgumentNotNull(account, "account");
			QUAREVIAUtils.VerifyArgumentNotNull(callback, "callback");
			_logger.Info(string.Format("AccAuth: Processing RequestAdditionalEnablements for account {0}.", account.AccountDisplayName));

			if (_activeCommands.ContainsKey(account.AccountId))
			{
				_logger.Error(string.Format("AccAuth: Getting enablements for account {0} already in progress.", account.AccountDisplayName));
				return;
			}
			if (_allowedInstrumentEnablementsController.Enablements.Contains(account.AccountId))
			{
				_logger.Error(string.Format("AccAuth: Account {0} already has Instrument Enablements.", account.AccountDisplayName));
				return;
			}
			_additionalEnablementsReadyCallback = callback;

			if (!_orderPlacementEnablementsController.Enablements.Contains(account.FcmId))
			{
				_logger.Info(string.Format("AccAuth: No Order enablement found for fcm {0} to apply to {1}", account.FcmId, account.AccountDisplayName));
				// Dropping the fcm from GeneratedFcms makes this account's completion wait for
				// real order data instead of the allow-all fallback.
				_orderPlacementEnablementsController.GeneratedFcms.Remove(account.FcmId);

				AA.GatewayQueryCommand command;
				if (_activeCommands.TryGetValue(-account.FcmId, out command))
				{
					_logger.Info(string.Format("AccAuth: Order enablement for fcm {0} already requested by account {1}", account.FcmId, command.Account.AccountDisplayName));
				}
				else
				{
					Action<AA.IAccount, S2CQueryResponse> processAdditionalEnablements;
					// This testing switch posts the order handler to the synchronizer context,
					// deferring its processing.
					if (EnablementsRequestTestingParameters.DelayedOrderEnablements)
						processAdditionalEnablements = (a, r) => Synchronizer.Context.Post((obj) => processAdditionalOrderEnablements(a, r), null);
					else
						processAdditionalEnablements = processAdditionalOrderEnablements;

					_logger.Info(string.Format("AccAuth: Requesting Order enablement for fcm {0}, account {1}", account.FcmId, account.AccountDisplayName));
					var orderEnablementsQueryCommand = AA.GatewayQueryCommand.ForOrderEnablements(account, processAdditionalEnablements);
					_activeCommands.Add(-account.FcmId, orderEnablementsQueryCommand);
					_gatewaySession.ExecuteCommand(orderEnablementsQueryCommand);
				}
			}
			// The timer is armed even when the order request is shared with another account,
			// because each account finishes or times out on its own.
			PendingCalls.Add(getPendingCallsKeyForAccount(account), new Action<int>(processAdditionalEnablementsTimeout), Synchronizer.Context, new object[] { account.AccountId }, ADDITIONAL_ENABLEMENTS_TIMEOUT);

			_logger.Info(string.Format("AccAuth: Requesting Instrument enablement for accountId {0}, account {1}", account.AccountId, account.AccountDisplayName));
			var instrumentEnablementsQueryCommand = AA.GatewayQueryCommand.ForInstrumentEnablements(account, processAdditionalInstrumentEnablements);
			// Add cannot collide here, because the guard above returned early for an account
			// already in _activeCommands.
			_activeCommands.Add(account.AccountId, instrumentEnablementsQueryCommand);
			_gatewaySession.ExecuteCommand(instrumentEnablementsQueryCommand);
		}

		/// <summary>
		/// Produces keys such as "&lt;guid&gt;_account_42", unique per account within this
		/// instance.
		/// </summary>
		private string getPendingCallsKeyForAccount(AA.IAccount account) { return string.Format("{0}_account_{1}", _enablementsCallbackGuid, account.AccountId); }

		/// <summary>
		/// Returns early when the account has already finished or been cancelled, since those paths
		/// remove the account's command. Otherwise it cancels the request, drops partial data,
		/// releases the fcm order request if unused and marks the account generated before
		/// reporting.
		/// </summary>
		private void processAdditionalEnablementsTimeout(int accountId)
		{
			if (!_activeCommands.ContainsKey(accountId))
			{
				return;
			}

			var account = ComponentHome<AA.IAccountManager>.GetComponent().GetAccount(accountId);
			_logger.Warn(string.Format("AccAuth: Timeout while getting Instrument / Order enablements for account {0}.", account.AccountDisplayName));
			if (!_orderPlacementEnablementsController.Enablements.Contains(account.FcmId))
			{
				_logger.Warn(string.Format("AccAuth: Still no Order enablements for fcm {0}, account {1}.", account.FcmId, account.AccountDisplayName));
			}
			if (!_allowedInstrumentEnablementsController.Enablements.Contains(account.AccountId))
			{
				_logger.Warn(string.Format("AccAuth: Still no Instrument enablements for accountId {0}, account {1}.", account.AccountId, account.AccountDisplayName));
			}

			_activeCommands[accountId].Cancel();
			_activeCommands.Remove(accountId);
			_commandResults.Remove(accountId);
			_allowedInstrumentEnablementsController.Enablements.Remove(accountId);
			stopOrderEnablementsRequestIfNoOneNeedIt(account.FcmId);
			// Being generated makes IsSymbolEnabledForTrading and GetContractEnablement allow
			// everything for this account.
			_allowedInstrumentEnablementsController.GeneratedAccounts.Add(accountId);
			_additionalEnablementsReadyCallback(accountId);
		}

		/// <summary>
		/// Appends each chunk to the account's list in _commandResults. On the last chunk it stores
		/// the list in the instrument controller and completes the account if its fcm has real or
		/// generated order data; otherwise it waits.
		/// </summary>
		private void processAdditionalInstrumentEnablements(AA.IAccount account, S2CQueryResponse response)
		{
			if (EnablementsRequestTestingParameters.IgnoreAdditionalInstrumentEnablements)
				return;
			_logger.Info(string.Format("AccAuth: Instrument enablements for account {0} received.{1}", account.AccountDisplayName, response.IsLastChunk() ? " Last chunk." : string.Empty));

			if (response.IsQueryManagerBroken || EnablementsRequestTestingParameters.BrokenAdditionalInstrumentEnablements)
			{
				queryManagerBrokenForInstrumentEnablementsRequest(account);
			}
			else
			{
				var accountResponse = new AccountInstrumentsResponse(response.DList);
				var enablements = accountResponse.GetData();
				List<InstrumentEnablement> existingEnablements;
				if (!_commandResults.TryGetValue(account.AccountId, out existingEnablements))
				{
					existingEnablements = new List<InstrumentEnablement>();
					_commandResults.Add(account.AccountId, existingEnablements);
				}
				existingEnablements.AddRange(enablements);

				if (!response.IsLastChunk())
					return;

				// The list deliberately stays in _commandResults:
				// processAdditionalOrderEnablements reads it from there when the fcm's order data
				// arrives later.
				_allowedInstrumentEnablementsController.AmendAndDumpToCache(account.AccountId, existingEnablements);
				if (_orderPlacementEnablementsController.Enablements.Contains(account.FcmId) ||
					_orderPlacementEnablementsController.GeneratedFcms.Contains(account.FcmId))
				{
					completeProcessingAccount(account, existingEnablements);
				}
				else
				{
					_logger.Info("AccAuth: Still waiting for Order enablements for account " + account.AccountDisplayName);
				}
			}
		}

		/// <summary>
		/// Treats a broken query manager like a timeout: it flags a communication error, removes
		/// the account timer, cancels the command and marks the account generated. It also releases
		/// the fcm order request if nothing else needs it.
		/// </summary>
		private void queryManagerBrokenForInstrumentEnablementsRequest(AA.IAccount account)
		{
			_logger.Error(string.Format("AccAuth: Failed to request Instrument Enablements for account {0}. QM is broken", account.AccountDisplayName));
			ComponentHome<IConnectionStatusMonitor>.GetComponent().HasApplicationLevelCommunicationErrors = true;
			PendingCalls.Remove(getPendingCallsKeyForAccount(account));
			_activeCommands[account.AccountId].Cancel();
			_activeCommands.Remove(account.AccountId);
			stopOrderEnablementsRequestIfNoOneNeedIt(account.FcmId);
			_commandResults.Remove(account.AccountId);
			_mergedEnablementsByAccount.Remove(account.AccountId);
			_allowedInstrumentEnablementsController.GeneratedAccounts.Add(account.AccountId);
			_additionalEnablementsReadyCallback(account.AccountId);
			onEnablementsChanged();
		}

		/// <summary>
		/// Cancels the fcm's order command only when no positive-key account command with that fcm
		/// remains. Callers remove their own account entry first, so it is not counted as waiting.
		/// </summary>
		private void stopOrderEnablementsRequestIfNoOneNeedIt(int fcmId)
		{
			if (!_activeCommands.ContainsKey(-fcmId))
			{
				return;
			}
			// Example: accounts 10 and 11 share fcm 5; after 10 is removed, 11 still waits, so the
			// command under key -5 stays active.
			bool orderEnablementIsNeededByAnyone = _activeCommands.Any(pair => pair.Key > 0 &&
				pair.Value.Account.FcmId == fcmId);
			if (orderEnablementIsNeededByAnyone)
			{
				return;
			}
			_logger.Info(string.Format("AccAuth: Cancel Order Enablements request for fcm {0}. No accounts waiting it", fcmId));
			_activeCommands[-fcmId].Cancel();
			_activeCommands.Remove(-fcmId);
			_orderPlacementEnablementsController.Enablements.Remove(fcmId);
			_commandResults.Remove(-fcmId);
		}

		/// <summary>
		/// Accumulates order chunks under the negated fcm id. On the last chunk it stores them,
		/// retires the fcm command and completes every waiting account of that fcm whose instrument
		/// data already arrived.
		/// </summary>
		private void processAdditionalOrderEnablements(AA.IAccount account, S2CQueryResponse response)
		{
			if (EnablementsRequestTestingParameters.IgnoreAdditionalOrderEnablements)
				return;
			_logger.Info(string.Format("AccAuth: Order enablements for fcm {0} received, as it was requested for account {1}.{2}", account.FcmId, account.AccountDisplayName, response.IsLastChunk() ? " Last chunk." : string.Empty)); 
			if (response.IsQueryManagerBroken || EnablementsRequestTestingParameters.BrokenAdditionalOrderEnablements)
			{
				queryManagerBrokenForOrderEnablementsRequest(account);
			}
			else
			{
				var ordersResponse = new OrderEnablementsResponse(response.DList);
				var enablements = ordersResponse.GetData();
				List<InstrumentEnablement> existingEnablements;
				if (!_commandResults.TryGetValue(-account.FcmId, out existingEnablements))
				{
					existingEnablements = new List<InstrumentEnablement>();
					_commandResults.Add(-account.FcmId, existingEnablements);
				}
				existingEnablements.AddRange(enablements);

				if (!response.IsLastChunk())
					return;

				_orderPlacementEnablementsController.AmendAndDumpToCache(account.FcmId, existingEnablements);
				_commandResults.Remove(-account.FcmId);
				_activeCommands.Remove(-account.FcmId);
				// ToList snapshots the matches because completeProcessingAccount removes entries
				// from _activeCommands inside the loop, and changing a Dictionary while
				// enumerating it throws.
				var accountsPendingForOrderEnablements = _activeCommands.Where(item => item.Key > 0 && 
				                                                                      item.Value.Account.FcmId == account.FcmId).ToList();
				foreach (var pendingAccount in accountsPendingForOrderEnablements)
				{
					var pendingAccountData = pendingAccount.Value.Account;
					if (_allowedInstrumentEnablementsController.Enablements.Contains(pendingAccountData.AccountId))
					{
						var instrumentEnablements = _commandResults[pendingAccountData.AccountId];
						completeProcessingAccount(pendingAccountData, instrumentEnablements);
					}
					else
					{
						_logger.Info("AccAuth: Still waiting for Instrument Enablements for account " + account.AccountDisplayName);
					}
				}
			}
		}

		/// <summary>
		/// Marks the fcm generated so its accounts get all order types, then completes waiting
		/// accounts that already have instrument data; the others complete later through
		/// processAdditionalInstrumentEnablements.
		/// </summary>
		private void queryManagerBrokenForOrderEnablementsRequest(AA.IAccount account)
		{
			_logger.Error(string.Format("AccAuth: Failed to request Order Enablements for account {0}. QM is broken", account.AccountDisplayName));
			ComponentHome<IConnectionStatusMonitor>.GetComponent().HasApplicationLevelCommunicationErrors = true;

			_orderPlacementEnablementsController.GeneratedFcms.Add(account.FcmId);
			_commandResults.Remove(-account.FcmId);
			_activeCommands.Remove(-account.FcmId);
			var accountsPendingForOrderEnablements = _activeCommands.Where(item => item.Key > 0 && 
			                                                                      item.Value.Account.FcmId == account.FcmId).ToList();
			foreach (var pendingAccount in accountsPendingForOrderEnablements)
			{
				var pendingAccountData = pendingAccount.Value.Account;
				if (_allowedInstrumentEnablementsController.Enablements.Contains(pendingAccountData.AccountId))
				{
					_logger.Warn("AccAuth: There are Instrument Enablements, but Order Enablements are generated for" + account.AccountDisplayName);
					var instrumentEnablements = _commandResults[pendingAccountData.AccountId];
					completeProcessingAccount(pendingAccountData, instrumentEnablements);
				}
				else
				{
					_logger.Info("AccAuth: Order Enablements set as Generated. Waiting for Instrument Enablements for account " + account.AccountDisplayName);
				}
			}
		}

		/// <summary>
		/// Removes the account's timer and tracking entries, then merges each instrument enablement
		/// with order data. Generated fcms enable all orders; otherwise orders are copied from the
		/// fcm entry for the same symbol, or left unchanged if none exists. Then it reports through
		/// the shared callback and raises EnablementsChanged.
		/// </summary>
		private void completeProcessingAccount(AA.IAccount account, ICollection<InstrumentEnablement> instrumentEnablements)
		{
			_logger.Info("AccAuth: Order & Instrument enablements available for account " + account.AccountDisplayName);
			PendingCalls.Remove(getPendingCallsKeyForAccount(account));
			_activeCommands.Remove(account.AccountId);
			_commandResults.Remove(account.AccountId);
			foreach (var instrumentEnablement in instrumentEnablements)
			{
				if (_orderPlacementEnablementsController.GeneratedFcms.Contains(account.FcmId))
				{
					instrumentEnablement.SetAllOrdersEnabled();
				}
				else
				{
					InstrumentEnablement orderEnablement;
					if (_orderPlacementEnablementsController.Enablements.TryGetValue(account.FcmId, instrumentEnablement.Symbol, out orderEnablement))
					{
						instrumentEnablement.CopyEnabledOrdersFrom(orderEnablement);
					}
				}
				_mergedEnablementsByAccount.AddOrUpdate(instrumentEnablement);
			}
			_logger.Info(string.Format("AccAuth: Order & Instrument enablements processing completed for account {0}. {1} symbols available.", account.AccountDisplayName, instrumentEnablements.Count));
			_additionalEnablementsReadyCallback(account.AccountId);
			onEnablementsChanged();
		}

		/// <summary>
		/// Cancels any in-flight request and removes all stored data for the account. Its generated
		/// flag is also removed, so the account stops counting as allow-everything.
		/// </summary>
		public void RevokeAuthorization(AA.IAccount account)
		{
			_logger.Info(string.Format("AccAuth: Processing RevokeAuthorization by Enablement Provider for account {0}.", account.AccountDisplayName));

			if (_activeCommands.ContainsKey(account.AccountId))
			{
				_activeCommands[account.AccountId].Cancel();
				_activeCommands.Remove(account.AccountId);
				stopOrderEnablementsRequestIfNoOneNeedIt(account.FcmId);
				PendingCalls.Remove(getPendingCallsKeyForAccount(account));
			}
			_allowedInstrumentEnablementsController.Enablements.Remove(account.AccountId);
			_commandResults.Remove(account.AccountId);
			_mergedEnablementsByAccount.Remove(account.AccountId);
			_allowedInstrumentEnablementsController.GeneratedAccounts.Remove(account.AccountId);
			onEnablementsChanged();
		}

		/// <summary>
		/// Restores only the controllers that have not completed. The timer is not re-armed here.
		/// </summary>
		private void processInitialEnablementsTimeout()
		{
			_logger.Warn("Timeout while receiving enablements from Gateway. Enablements will be loaded from cache.");
			ComponentHome<IConnectionStatusMonitor>.GetComponent().HasApplicationLevelCommunicationErrors = true;
			if (!_orderPlacementEnablementsController.IsCompleted)
			{
				_orderPlacementEnablementsController.RestoreFromCache();
			}
			if (!_marketDataEnablementsController.IsCompleted)
			{
				_marketDataEnablementsController.RestoreFromCache();

			}
			if (!_allowedInstrumentEnablementsController.IsCompleted)
			{
				_allowedInstrumentEnablementsController.RestoreFromCache();
			}
		}

		/// <summary>
		/// Re-arms the initial timer to the smaller of ENABLEMENTS_SUBREQUEST_TIMEOUT and the
		/// seconds left before the deadline. Example: at 150 s elapsed, 30 s remain, giving 30; at
		/// 10 s, 170 remain, giving 60. After the deadline the timer already armed is left
		/// untouched.
		/// </summary>
		private void enablementsChunkReceived()
		{
			var now = DateTime.UtcNow;
			if(now < _enablementsRequestTimeoutEnd)
			{
				PendingCalls.Remove(_enablementsCallbackGuid);
				var newTimeout = (int)Math.Min(ENABLEMENTS_SUBREQUEST_TIMEOUT, Math.Ceiling((_enablementsRequestTimeoutEnd - now).TotalSeconds));
				PendingCalls.Add(_enablementsCallbackGuid, new Action(processInitialEnablementsTimeout), Synchronizer.Context, new object[] {}, newTimeout);
			}
		}

		/// <summary>
		/// Runs whenever any controller finishes, so it checks every completion itself. Merging
		/// happens once instrument and order data are complete, even if market data is still
		/// pending; the callback fires only after market data also completes.
		/// </summary>
		private void enablementsReceived()
		{
			//assume IL and BIL available for all authorized accounts
			if (!_allowedInstrumentEnablementsController.IsCompleted || !_orderPlacementEnablementsController.IsCompleted)
			{
				return;
			}
			mergeAllowedInstrumentAndOrderEnablements();
			if (!_marketDataEnablementsController.IsCompleted)
			{
				return;
			}
			PendingCalls.Remove(_enablementsCallbackGuid);
			if(_marketDataEnablementsController.Status == EnablementsManagerStatus.Generated)
			{
				_logger.Warn("Market Data Enablements cache was empty. Temporarily allow all markets for realtime.");
			}
			if (_orderPlacementEnablementsController.GeneratedFcms.Count > 0)
			{
				var fcms = _orderPlacementEnablementsController.GeneratedFcms.JoinStrings(", ");
				_logger.Warn("Order Placement Enablements cache was incomplete or empty. Temporarily allow all order types for fcm: " + fcms);
			}
			if (_allowedInstrumentEnablementsController.GeneratedAccounts.Count > 0)
			{
				var accountIds = _allowedInstrumentEnablementsController.GeneratedAccounts.JoinStrings(", ");
				_logger.Warn("Allowed Instrument Enablements cache was incomplete or empty. Temporarily allow all symbols for trading for accounts: " + accountIds);
			}
			_initialEnablementsReadyCallback();
			if (DataCompleteChanged != null)
			{
				DataCompleteChanged();
			}
		}

		private void mergeAllowedInstrumentAndOrderEnablements()
		{
			// Skipping a non-empty set keeps repeated enablementsReceived calls from merging
			// twice.
			if (_mergedEnablementsByAccount.IsNotEmpty)
			{
				return;
			}
			var accountFcmIds = ComponentHome<AA.IAccountManager>.GetComponent().GetAccountList().ToDictionary(a => a.AccountId, a => a.FcmId);
			foreach (var allowedInstrumentEnablement in _allowedInstrumentEnablementsController.Enablements.Values)
			{
				// Instrument enablements for accounts missing from the account list are left out
				// of the merged set.
				if (accountFcmIds.ContainsKey(allowedInstrumentEnablement.AccountID))
				{
					// The value is the account's fcm id, used to find its order enablements.
					var customerId = accountFcmIds[allowedInstrumentEnablement.AccountID];
					if (_orderPlacementEnablementsController.GeneratedFcms.Contains(customerId))
					{
						allowedInstrumentEnablement.SetAllOrdersEnabled();
					}
					else
					{
						InstrumentEnablement orderEnablement;
						if (_orderPlacementEnablementsController.Enablements.TryGetValue(customerId, allowedInstrumentEnablement.Symbol, out orderEnablement))
						{
							allowedInstrumentEnablement.CopyEnabledOrdersFrom(orderEnablement);
						}
					}
					_mergedEnablementsByAccount.AddOrUpdate(allowedInstrumentEnablement);
				}
			}
		}


		/// <summary>
		/// Must run before RequestInitialEnablements; without these subscriptions, completion and
		/// chunk renewal are never observed.
		/// </summary>
		public void Start()
		{
			_marketDataEnablementsController.EnablementsReceived += enablementsReceived;
			_orderPlacementEnablementsController.EnablementsReceived += enablementsReceived;
			_allowedInstrumentEnablementsController.EnablementsReceived += enablementsReceived;

			_marketDataEnablementsController.EnablementsChunkReceived += enablementsChunkReceived;
			_orderPlacementEnablementsController.EnablementsChunkReceived += enablementsChunkReceived;
			_allowedInstrumentEnablementsController.EnablementsChunkReceived += enablementsChunkReceived;

			EnablementsRequestTestingParameters.TurnOff();
		}

		/// <summary>
		/// Clears and cancels everything first, then unsubscribes, so controller events can no
		/// longer reach this instance.
		/// </summary>
		public void Stop()
		{
			StopRequestsAndClearData();

			_marketDataEnablementsController.EnablementsReceived -= enablementsReceived;
			_orderPlacementEnablementsController.EnablementsReceived -= enablementsReceived;
			_allowedInstrumentEnablementsController.EnablementsReceived -= enablementsReceived;

			_marketDataEnablementsController.EnablementsChunkReceived -= enablementsChunkReceived;
			_orderPlacementEnablementsController.EnablementsChunkReceived -= enablementsChunkReceived;
			_allowedInstrumentEnablementsController.EnablementsChunkReceived -= enablementsChunkReceived;
		}

		#endregion
	}
}
