/*
 * Builds one account from the gateway's account record and keeps it current as order routing
 * passes in authorization changes, historical balances, fills and historical positions. Balances
 * are grouped by upper-cased currency, and each currency gets one AccountSummaryImpl in a
 * filtered, currency-sorted collection. Trades are filtered to this account and handed to the
 * position manager, which owns the positions. Position collections are fetched lazily and cached
 * per update type, and their DataComplete flag follows two flags set by the fill and historical
 * position responses. Initialize must run before position changes reach the summaries;
 * DetachFromEvents undoes it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.Accounts;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enablements;
using QUAREVIA.Trader.Domain.OrderRouting.AccountSummary;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.InstrumentPosition;
using QUAREVIA.Trader.Domain.OrderRouting.Margins;
using QUAREVIA.Trader.Domain.OrderRouting.Position;
using QUAREVIA.Trader.Domain.OrderRouting.TradeMatching;
using QUAREVIA.Trader.Domain.OrderRouting.Utility;

namespace QUAREVIA.Trader.Domain.OrderRouting.Account
{
	/// <summary>
	/// The account object: identity from the gateway's account list, historical balances per
	/// currency with one summary each, and the account's positions, which it fills from the
	/// gateway's fills and historical positions through the position manager.
	/// </summary>
	internal sealed class AccountImpl : IAccountInternal, IComparable
	{
		#region Fields

		private readonly AccountData _accountData;
		private readonly IOrderRoutingSettings _orderRoutingSettings;
		private readonly IPositionManagerInternal _positionManager;
		private readonly int _fcmId;
		private readonly string _uniqueIdentifier;

		/// <summary>
		/// Balance rows per currency, keyed by the upper-cased symbol so that "usd" and "USD" share
		/// one list.
		/// </summary>
		private readonly Dictionary<string, List<HistoricalBalanceData>> _historicalBalances = new Dictionary<string, List<HistoricalBalanceData>>();
		/// <summary>
		/// One summary per balance currency, plus any currency of a traded position; keys are
		/// upper-cased the same way.
		/// </summary>
		private readonly Dictionary<string, AccountSummaryImpl> _summariesByCurrency = new Dictionary<string, AccountSummaryImpl>();
		private readonly AccountSummaryCollection _accountSummaryCollection;

		/// <summary>
		/// Each of these three caches holds at most one collection per update type, built on first
		/// request by getPositions.
		/// </summary>
		private readonly Dictionary<PositionCollectionUpdateType, ActiveCollectionBase<IRealtimeInstrumentPosition, string>> _allPositions = new Dictionary<PositionCollectionUpdateType, ActiveCollectionBase<IRealtimeInstrumentPosition, string>>();
		private readonly Dictionary<PositionCollectionUpdateType, ActiveCollectionBase<IRealtimeInstrumentPosition, string>> _matchedPositions = new Dictionary<PositionCollectionUpdateType, ActiveCollectionBase<IRealtimeInstrumentPosition, string>>();
		private readonly Dictionary<PositionCollectionUpdateType, ActiveCollectionBase<IRealtimeInstrumentPosition, string>> _unmatchedPositions = new Dictionary<PositionCollectionUpdateType, ActiveCollectionBase<IRealtimeInstrumentPosition, string>>();
		/// <summary>
		/// Set by Initialize and cleared by DetachFromEvents; a non-null value means
		/// processPositionsChanged is subscribed.
		/// </summary>
		private IActiveCollection<IRealtimeInstrumentPosition> _watchedPositions;

		private DateTime _lastStatementDate;
		private TradingInterfaceEnablements _tradingInterfaceEnablements = TradingInterfaceEnablements.None;
		/// <summary>
		/// Starts true; RevokeAuthorization sets it false, and SetTradingInterfaceEnablements or
		/// UpdateLastStatementDate set it back.
		/// </summary>
		private bool _isAuthorized = true;
		/// <summary>
		/// Position collections are marked complete only when this and the next flag are both true.
		/// </summary>
		private bool _fillsComplete;
		private bool _historicalPositionsComplete;

		#endregion

		public AccountImpl(AccountData accountData, IOrderRoutingSettings orderRoutingSettings, IPositionManagerInternal positionManager)
		{
			QUAREVIAUtils.VerifyArgumentNotNull(accountData, "accountData");
			QUAREVIAUtils.VerifyArgumentNotNull(orderRoutingSettings, "orderRoutingSettings");
			QUAREVIAUtils.VerifyArgumentNotNull(positionManager, "positionManager");

			_accountData = accountData;
			_orderRoutingSettings = orderRoutingSettings;
			_positionManager = positionManager;
			// The gateway sends the clearing firm id as text.
			int.TryParse(accountData.FCMID, NumberStyles.Integer, CultureInfo.InvariantCulture, out _fcmId);
			// When FCMID is not an integer, TryParse leaves _fcmId at 0, so "12" gives 12 but
			// "12A" gives 0; the identifier is the account id in invariant form, so 1234 becomes
			// "1234".
			_uniqueIdentifier = accountData.AccountID.ToString(CultureInfo.InvariantCulture);
			_lastStatementDate = accountData.PreviousCloseDate;
			// Only summaries of this account id enter the collection, and they are kept sorted by
			// currency symbol.
			_accountSummaryCollection = new AccountSummaryCollection(new AccountSummaryByAccountIdFilter(accountData.AccountID), AccountSummaryByCurrencySymbolSort.Instance);
		}

		#region Events

		public event Action<IAccount> Changed;

		/// <summary>
		/// The account's summaries became complete.
		/// </summary>
		public event Action AccountDataCompleteChanged;

		/// <summary>
		/// Both the fills and the historical positions of the account have arrived.
		/// </summary>
		public event Action<IAccountInternal> PositionsDataCompleteChanged;

		public event Action HistoricalBalancesUpdated;

		public event Action CurrencyUpdated;

		public event Action FillsUpdated;

		#endregion

		#region IAccount

		public string UniqueIdentifier
		{
			get { return _uniqueIdentifier; }
		}

		public int AccountId
		{
			get { return _accountData.AccountID; }
		}

		public int FcmId
		{
			get { return _fcmId; }
		}

		public string AccountDisplayName
		{
			// Falls back to the FCM account id when the name is null or empty.
			get { return string.IsNullOrEmpty(_accountData.AccountName) ? _accountData.FCMAccountID : _accountData.AccountName; }
		}

		public string BaseCurrencySymbol
		{
			get { return _orderRoutingSettings.BaseCurrencySymbol; }
		}

		public DateTime LastStatementDate
		{
			get { return _lastStatementDate; }
		}

		public bool IsAuthorized
		{
			get { return _isAuthorized; }
		}

		public bool IsAccountSummaryDataComplete
		{
			get { return _accountSummaryCollection.DataComplete; }
		}

		public IActiveCollection<IAccountSummary> GetAccountSummaryBizCollection()
		{
			return _accountSummaryCollection;
		}

		public IActiveCollection<IRealtimeInstrumentPosition> GetAllPositions(PositionCollectionUpdateType updateType)
		{
			return getPositions(_allPositions, new InstrumentPositionByAccountIdFilter(AccountId), updateType);
		}

		public bool CheckEnabledForTradingInterface(TradingInterfaceEnablements interfaceFlag, bool allInterfaces)
		{
			var enabled = _tradingInterfaceEnablements & interfaceFlag;
			// With enablements A|B and flag A|C, enabled is A: requiring all interfaces gives
			// false because A is not A|C, and requiring any gives true.
			return allInterfaces ? enabled == interfaceFlag : enabled != TradingInterfaceEnablements.None;
		}

		public int CompareTo(IAccount other)
		{
			// A null other sorts this account after it.
			if (other == null)
				return 1;
			int result = string.Compare(AccountDisplayName, other.AccountDisplayName, StringComparison.CurrentCultureIgnoreCase);
			// Names compare case-insensitively in the current culture and the account id breaks
			// ties, so accounts named "Main" and "main" are ordered by id.
			return result != 0 ? result : AccountId.CompareTo(other.AccountId);
		}

		int IComparable.CompareTo(object obj)
		{
			// Any object that is not an IAccount becomes null and so compares as smaller.
			return CompareTo(obj as IAccount);
		}

		#endregion

		#region IAccountInternal

		public decimal? BalanceForSort { get; private set; }

		public decimal? UplForSort { get; private set; }

		public decimal? OteMvoForSort { get; private set; }

		public decimal? MarginExcessForSort { get; private set; }

		public void RefreshFieldsForDelayedSorting()
		{
			var totals = _accountSummaryCollection.GetTotals(ComponentHome<IMarginProvider>.GetComponent());
			BalanceForSort = totals.Balance;
			UplForSort = totals.UPL;
			OteMvoForSort = totals.OteMvo;
			// Nullable arithmetic: if either total is null the excess is null; otherwise net
			// liquidity 10000 less margin 2500 gives 7500.
			MarginExcessForSort = totals.NetLiquidity - totals.TotalMarginValue;
		}

		public void Initialize()
		{
			// The guard keeps a repeated call from subscribing twice, while manual fills are
			// loaded on every call.
			if (_watchedPositions == null)
			{
				// Every position change of the account changes its summaries.
				_watchedPositions = GetAllPositions(PositionCollectionUpdateType.Any);
				_watchedPositions.Changed += processPositionsChanged;
			}
			_positionManager.LoadManualFillsForAccount(this);
		}

		public void RevokeAuthorization()
		{
			_isAuthorized = false;
			// With no enablements left, CheckEnabledForTradingInterface returns false for any
			// non-empty flag.
			_tradingInterfaceEnablements = TradingInterfaceEnablements.None;
			onChanged();
		}

		public void SetTradingInterfaceEnablements(TradingInterfaceEnablements enablements)
		{
			// Set again on each authorization, which also restores a revoked account.
			_tradingInterfaceEnablements = enablements;
			_isAuthorized = true;
			onChanged();
		}

		public void UpdateLastStatementDate(DateTime lastStatementDate)
		{
			// Unlike the notifying variant, this raises no Changed event and leaves manual fills
			// alone, but it does mark the account authorized.
			_lastStatementDate = lastStatementDate;
			_isAuthorized = true;
		}

		public void UpdateLastStatementDateAndNotify(DateTime lastStatementDate)
		{
			// An unchanged date returns early, so no fills are cleared and no Changed event fires.
			if (_lastStatementDate == lastStatementDate)
				return;

			_lastStatementDate = lastStatementDate;
			// Manual fills older than the new statement are in it now.
			foreach (var position in _positionManager.GetAllRealtimeInstrumentPositionsByAccountId(AccountId))
				((IInstrumentPositionInternal) position.Position).ClearOutdatedManualFills();
			onChanged();
		}

		public void UpdateHistoricalBalances(HistoricalBalanceResponse response, bool isFirst, bool isComplete)
		{
			if (isFirst)
			{
				// A first batch starts the history over, but keys and summaries stay, so a
				// currency missing from the new data keeps an empty list and its summary.
				foreach (var balances in _historicalBalances.Values)
					balances.Clear();
			}

			// Rows of other accounts in the same response are skipped.
			foreach (var balance in response.GetData().Where(data => data.AccountId == AccountId))
			{
				string currency = balance.CurrencySymbol.ToUpper(CultureInfo.InvariantCulture);
				List<HistoricalBalanceData> balances;
				if (!_historicalBalances.TryGetValue(currency, out balances))
				{
					balances = new List<HistoricalBalanceData>();
					_historicalBalances.Add(currency, balances);
				}
				balances.Add(balance);
				// Ensures that each currency with balances has a summary; the returned summary is
				// not used here.
				getOrCreateSummary(currency);
			}

			var handler = HistoricalBalancesUpdated;
			if (handler != null)
				handler();

			if (isComplete)
			{
				// DataComplete is set on every complete batch, but the event fires only on the
				// first change from false to true.
				bool wasComplete = _accountSummaryCollection.DataComplete;
				_accountSummaryCollection.DataComplete = true;
				if (!wasComplete)
				{
					var completeHandler = AccountDataCompleteChanged;
					if (completeHandler != null)
						completeHandler();
				}
			}
			// Changed is raised for every batch, complete or not.
			onChanged();
		}

		public void UpdateFillsSinceLastStatement(FillsSinceLastStatementResponse response, bool isComplete)
		{
			dispatchTrades(response.GetData());

			var handler = FillsUpdated;
			// FillsUpdated fires for every batch, even one with no trades for this account.
			if (handler != null)
				handler();

			if (isComplete)
			{
				_fillsComplete = true;
				// Completion is reported only once the historical positions have also finished.
				checkPositionsComplete();
			}
		}

		public void UpdateHistoricalPosition(HistoricalPositionsResponse response, bool isComplete)
		{
			dispatchTrades(response.GetData());

			if (isComplete)
			{
				_historicalPositionsComplete = true;
				// Completion is reported only once the fills have also finished.
				checkPositionsComplete();
			}
		}

		public void ResetPositionUpdateCompleteness()
		{
			_fillsComplete = false;
			_historicalPositionsComplete = false;
			// No event is raised; the cached collections report incomplete until both flags are
			// set again.
			setPositionsDataComplete(false);
		}

		public void ProcessCurrencyChanges()
		{
			var handler = CurrencyUpdated;
			if (handler != null)
				handler();
		}

		public IActiveCollection<IRealtimeInstrumentPosition> GetPositionsWithMatchedTrades(PositionCollectionUpdateType updateType)
		{
			return getPositions(_matchedPositions,
				new InstrumentPositionByAccountIdFilter(AccountId) & InstrumentPositionByHasMatchedTradesFilter.Instance, updateType);
		}

		public IActiveCollection<IRealtimeInstrumentPosition> GetPositionsWithUnmatchedTrades(PositionCollectionUpdateType updateType)
		{
			// "Unmatched" here means the positions the open-position filter admits.
			return getPositions(_unmatchedPositions,
				new InstrumentPositionByAccountIdFilter(AccountId) & InstrumentPositionByIsOpenPositionFilter.Instance, updateType);
		}

		public void DetachFromEvents()
		{
			if (_watchedPositions != null)
			{
				// Nulling the field lets a later Initialize subscribe again.
				_watchedPositions.Changed -= processPositionsChanged;
				_watchedPositions = null;
			}
			foreach (var summary in _summariesByCurrency.Values)
				summary.DetachFromEvents();
		}

		#endregion

		#region For the account summaries

		public IEnumerable<IRealtimeInstrumentPosition> GetAllInstrumentPositions()
		{
			return _positionManager.GetAllRealtimeInstrumentPositionsByAccountId(AccountId);
		}

		public IEnumerable<HistoricalBalanceData> GetHistoricalBalances(string currencySymbol)
		{
			List<HistoricalBalanceData> balances;
			// Returns null for a null symbol or an unknown currency; the lookup upper-cases the
			// symbol, so "eur" finds "EUR".
			return currencySymbol != null && _historicalBalances.TryGetValue(currencySymbol.ToUpper(CultureInfo.InvariantCulture), out balances)
				? balances
				: null;
		}

		#endregion

		public override string ToString()
		{
			return new ToStringUtility(GetType())
				.Append("AccountId", AccountId)
				.Append("FcmId", FcmId)
				.Append("Name", AccountDisplayName)
				.ToString();
		}

		#region Private

		private ActiveCollectionBase<IRealtimeInstrumentPosition, string> getPositions(
			Dictionary<PositionCollectionUpdateType, ActiveCollectionBase<IRealtimeInstrumentPosition, string>> cache,
			IFilter<IRealtimeInstrumentPosition> filter, PositionCollectionUpdateType updateType)
		{
			ActiveCollectionBase<IRealtimeInstrumentPosition, string> result;
			// The filter is used only when the collection is first built; later calls for the same
			// update type get the cached collection.
			if (!cache.TryGetValue(updateType, out result))
			{
				result = (ActiveCollectionBase<IRealtimeInstrumentPosition, string>) _positionManager.GetRealtimeInstrumentPositions(
					filter, InstrumentPositionByFullSymbolSort.Instance, updateType, GetAllInstrumentPositions());
				// A collection built after both responses have finished starts complete;
				// setPositionsDataComplete keeps the cached ones in step after that.
				result.DataComplete = _fillsComplete && _historicalPositionsComplete;
				cache.Add(updateType, result);
			}
			return result;
		}

		private void dispatchTrades(IEnumerable<TradeData> trades)
		{
			var tradeList = trades
				.Where(trade => trade.AccountID == AccountId)
				.Select(trade => (ITrade) new TradeImpl(trade, _orderRoutingSettings))
				.ToList();
			// An empty list after filtering is not sent to the position manager.
			if (tradeList.Count > 0)
				_positionManager.DispatchTrades(tradeList, AccountId);
		}

		private void checkPositionsComplete()
		{
			// Once both flags are set, every later completing response raises
			// PositionsDataCompleteChanged again, not only the first.
			if (!_fillsComplete || !_historicalPositionsComplete)
				return;

			setPositionsDataComplete(true);
			var handler = PositionsDataCompleteChanged;
			if (handler != null)
				handler(this);
		}

		private void setPositionsDataComplete(bool value)
		{
			// Covers every cached collection in all three caches.
			foreach (var collection in _allPositions.Values.Concat(_matchedPositions.Values).Concat(_unmatchedPositions.Values))
				collection.DataComplete = value;
		}

		private AccountSummaryImpl getOrCreateSummary(string currency)
		{
			AccountSummaryImpl summary;
			if (!_summariesByCurrency.TryGetValue(currency, out summary))
			{
				summary = new AccountSummaryImpl(this, currency, _orderRoutingSettings);
				_summariesByCurrency.Add(currency, summary);
				// The account hears each summary change through processSummaryChanged;
				// DetachFromEvents detaches the summaries themselves.
				summary.Changed += processSummaryChanged;
				_accountSummaryCollection.AddOrUpdate(summary);
			}
			return summary;
		}

		private void processSummaryChanged(IAccountSummary summary)
		{
			// Adding the summary again updates its entry in the sorted collection.
			_accountSummaryCollection.AddOrUpdate(summary);
			onChanged();
		}

		private void processPositionsChanged(CollectionChangedEventArgs<IRealtimeInstrumentPosition> args)
		{
			// The summaries of a position's currency are marked for recalculation; a position in
			// a currency without balance gets its own summary.
			var changed = args.ChangedItem;
			// The currency is upper-cased to match the balance keys, so a traded position in "gbp"
			// with no balances creates a "GBP" summary.
			if (changed != null && changed.Position.HasTrades && !string.IsNullOrEmpty(changed.Position.Currency))
				getOrCreateSummary(changed.Position.Currency.ToUpper(CultureInfo.InvariantCulture));

			// Every summary is told about the change, not only the one for the changed position's
			// currency.
			foreach (var summary in _summariesByCurrency.Values)
				summary.InstrumentPositionDataChanged(true);
		}

		private void onChanged()
		{
			var handler = Changed;
			if (handler != null)
				handler(this);
		}

		#endregion
	}
}
