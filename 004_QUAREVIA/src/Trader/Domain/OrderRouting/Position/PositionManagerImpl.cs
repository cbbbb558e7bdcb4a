/*
 * Keeps per-account instrument positions and their realtime wrappers up to date from fill
 * transactions and manual fills, and tells listeners about changes. Fill transactions come in
 * through the order manager's TransactionReceived event and are applied to positions that
 * PositionCollection creates on demand. While an account's positions reload from the gateway, old
 * positions are kept in suspended copies and new fills are queued. When loading completes, the old
 * objects are released and the queued fills are replayed. Position changes are recorded by two
 * PositionThrottler instances that share one throttle timer, and each timer tick flushes the
 * recorded changes as collection events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.Unity;

using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;

using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.Domain.Instruments.Subscription;
using QUAREVIA.Trader.Domain.OrderRouting.Account;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.Margins;
using QUAREVIA.Trader.Domain.OrderRouting.Order;
using QUAREVIA.Trader.Domain.OrderRouting.Transaction;
using QUAREVIA.Trader.Domain.OrderRouting.TradeMatching;
using QUAREVIA.Trader.Domain.OrderRouting.Utility;

namespace QUAREVIA.Trader.Domain.OrderRouting.Position
{
	/// <summary>
	/// Position service behind IPositionManagerInternal. Its methods read and write the shared
	/// dictionaries below and the nested PositionCollection without any locking, so callers have to
	/// serialize access.
	/// </summary>
	internal sealed class PositionManagerImpl : IPositionManagerInternal
	{
		private readonly PositionCollection _positionCollection;
		private readonly IOrderManager _orderManager;
		private readonly IOrderRoutingSettings _orderRoutingSettings;
		private readonly IManualFillsAdapter _manualFillsAdapter;
		private readonly ILogger _logger;

		/// <summary>
		/// Both throttlers share _throttleTimer, so a change on either kind of position starts the
		/// same timer, and one tick flushes both through processPositions.
		/// </summary>
		private readonly PositionThrottler<IInstrumentPosition> _instrumentPositionThrottler;
		private readonly PositionThrottler<IRealtimeInstrumentPosition> _realtimePositionThrottler;
		private readonly IThrottleTimer _throttleTimer;

		/// <summary>
		/// Holds, per account being reloaded from the gateway, the positions that existed before
		/// the reload, keyed by UniqueIdentifier. An account id present here means new fills for
		/// that account are queued in _collectedTransaction instead of being applied.
		/// </summary>
		private readonly Dictionary<int, Dictionary<string, IInstrumentPosition>> _suspendedPositionsCopy = new Dictionary<int, Dictionary<string, IInstrumentPosition>>();
		/// <summary>
		/// Fill transactions received while their account was suspended, in arrival order, replayed
		/// by ProcessLoadingFromGatewayCompleted.
		/// </summary>
		private readonly Dictionary<int, LinkedList<ITransaction>> _collectedTransaction = new Dictionary<int, LinkedList<ITransaction>>();
		private readonly Dictionary<int, Dictionary<string, IRealtimeInstrumentPosition>> _suspendedRealtimePositionsCopy = new Dictionary<int, Dictionary<string, IRealtimeInstrumentPosition>>();

		/// <summary>
		/// Accounts whose stored manual fills were already dispatched. A gateway reload or a
		/// revocation removes the id so the fills are applied again to the new positions.
		/// </summary>
		private readonly HashSet<int> _initializedWithManualFillsAccounts = new HashSet<int>();

		/// <summary>
		/// The order of the steps matters. The timer is created first because both throttlers need
		/// it. The throttlers must exist before PositionCollection, which hands their change
		/// delegates to every position it creates. loadTransactions runs before the
		/// TransactionReceived subscription, so fills already held by the order manager are applied
		/// from its collection and later ones arrive through the event.
		/// </summary>
		[InjectionConstructor]
		public PositionManagerImpl([Dependency("OrderRoutingSettings")] IOrderRoutingSettings orderRoutingSettings,
								   [Dependency("ManualFillsAdapter")] IManualFillsAdapter manualFillsAdapter,
								   [Dependency("OrderManager")] IOrderManager orderManager,
								   [Dependency("SubscriptionManager")] ISubscriptionManager subscriptionManager,
								   [Dependency("MarginProvider")] IMarginProvider marginProvider,
								   [Dependency("ThrottleTimerFactory")] IThrottleTimerFactory throttleTimerFactory,
								   [Dependency("Logger")] ILogger logger)
		{
			QUAREVIAUtils.VerifyArgumentNotNull(orderManager, "orderManager");
			QUAREVIAUtils.VerifyArgumentNotNull(manualFillsAdapter, "manualFillsAdapter");
			QUAREVIAUtils.VerifyArgumentNotNull(logger, "logger");
			QUAREVIAUtils.VerifyArgumentNotNull(throttleTimerFactory, "throttleTimerFactory");

			// The timer calls processPositions when it fires, which flushes the changes both
			// throttlers recorded.
			_throttleTimer = throttleTimerFactory.GetThrottleTimer(processPositions);
			_instrumentPositionThrottler = new PositionThrottler<IInstrumentPosition>(_throttleTimer, (position) => position.Account);
			_realtimePositionThrottler = new PositionThrottler<IRealtimeInstrumentPosition>(_throttleTimer, (realtimePosition) => realtimePosition.Position.Account);

			_orderRoutingSettings = orderRoutingSettings;
			_manualFillsAdapter = manualFillsAdapter;
			_logger = logger;

			_orderManager = orderManager;

			// PositionCollection will raise PositionCreated event.
			_positionCollection = new PositionCollection(_orderRoutingSettings, subscriptionManager, marginProvider, logger, _instrumentPositionThrottler, _realtimePositionThrottler, onPositionCreated);

			// Process transactions that are already received
			loadTransactions();

			// From here on, every live fill goes through processTransactionReceived.
			_orderManager.TransactionReceived += processTransactionReceived;
		}

		/// <summary>
		/// Raised once for each newly created realtime position, from inside
		/// PositionCollection.GetPosition, after the position and its realtime wrapper are stored.
		/// </summary>
		public event Action<IRealtimeInstrumentPosition> PositionCreated;

		#region Implementation of IPositionManager

		public IInstrumentPosition GetInstrumentPosition(IAccount account, string gatewaySymbolName)
		{
			// Passing false selects the plain instrument position. A missing position is created
			// together with its realtime wrapper, and PositionCreated fires.
			return _positionCollection.GetPosition<IInstrumentPositionInternal>(account, gatewaySymbolName, false);
		}

		public ICollection<IInstrumentPosition> GetAllInstrumentPositions()
		{
			return _positionCollection.GetAllInstrumentPositions();
		}

		/// <summary>
		/// Builds a filtered, sorted view over baseCollection. updateType picks which throttler
		/// listener manager the view is attached to, and so which flushed changes reach it.
		/// </summary>
		public IActiveCollection<IInstrumentPosition> GetInstrumentPositions<TBaseCollection>(IFilter<IInstrumentPosition> filters,
																							  ISort<IInstrumentPosition> sortCriterion,
																							  PositionCollectionUpdateType updateType,
																							  TBaseCollection baseCollection)
			where TBaseCollection : IEnumerable<IInstrumentPosition>
		{
			switch (updateType)
			{
				case PositionCollectionUpdateType.None:
					// None passes a null manager, so the view is attached to none of the
					// throttler's managers.
					return new InstrumentPositionCollection<TBaseCollection>(filters, sortCriterion, baseCollection,
																			 (WeakEventListenerManager<IInstrumentPosition>)null);
				case PositionCollectionUpdateType.InstrumentChange:
					return new InstrumentPositionCollection<TBaseCollection>(filters, sortCriterion, baseCollection,
																			 _instrumentPositionThrottler.CollectionChangedByInstrument);
				case PositionCollectionUpdateType.NetPositionChange:
					return new InstrumentPositionCollection<TBaseCollection>(filters, sortCriterion, baseCollection,
																			 _instrumentPositionThrottler.CollectionChangedByNetPosition);
				case PositionCollectionUpdateType.Any:
					return new InstrumentPositionCollection<TBaseCollection>(filters, sortCriterion, baseCollection,
																			 _instrumentPositionThrottler.CollectionChangedByAny);
			}

			// Reached only for an enum value not handled above. The error is logged and then
			// checked through Verify(false); the null return is reached only if Verify returns.
			var error = "Unexpected updateType: " + updateType;
			_logger.Error(error);
			QUAREVIAUtils.Verify(false, error);
			return null;
		}

		public IRealtimeInstrumentPosition GetRealtimeInstrumentPosition(IAccount account, string gatewaySymbolName)
		{
			// Passing true returns the realtime wrapper. Looking it up also creates the plain
			// instrument position if it is missing.
			return _positionCollection.GetPosition<IRealtimeInstrumentPosition>(account, gatewaySymbolName, true);
		}

		public ICollection<IRealtimeInstrumentPosition> GetAllRealtimeInstrumentPositions()
		{
			return _positionCollection.GetAllRealtimeInstrumentPositions();
		}

		public ICollection<IRealtimeInstrumentPosition> GetAllRealtimeInstrumentPositionsByAccountId(int accountId)
		{
			// Returns the collection's stored list for the account, or a shared empty list when
			// the account has none.
			return _positionCollection.GetRealtimeInstrumentPositionsByAccountId(accountId);
		}

		/// <summary>
		/// Starts a gateway reload for the given accounts. Their current positions are snapshotted,
		/// the throttlers are told to hold back updates for them, and the live positions are
		/// detached. Later lookups and fills then build fresh position objects while the old ones
		/// stay referenced until ProcessLoadingFromGatewayCompleted or RevokeAuthorization releases
		/// them.
		/// </summary>
		public void ProcessLoadingFromGatewayStarted(ICollection<IAccountInternal> accounts)
		{
			foreach (var account in accounts)
			{
				var accountId = account.AccountId;
				Dictionary<string, IInstrumentPosition> accountOldPositions;
				// An account already suspended by an earlier, still unfinished call keeps its
				// dictionary. The current positions are added to it, overwriting entries with the
				// same identifier.
				if (!_suspendedPositionsCopy.TryGetValue(accountId, out accountOldPositions))
				{
					accountOldPositions = new Dictionary<string, IInstrumentPosition>();
					_suspendedPositionsCopy.Add(accountId, accountOldPositions);
				}

				Dictionary<string, IRealtimeInstrumentPosition> accountOldRealtimePositions;
				if (!_suspendedRealtimePositionsCopy.TryGetValue(accountId, out accountOldRealtimePositions))
				{
					accountOldRealtimePositions = new Dictionary<string, IRealtimeInstrumentPosition>();
					_suspendedRealtimePositionsCopy.Add(accountId, accountOldRealtimePositions);
				}

				// Each live realtime position carries its instrument position, so one pass fills
				// both snapshots.
				foreach (var realtimePosition in _positionCollection.GetRealtimeInstrumentPositionsByAccountId(accountId))
				{
					accountOldRealtimePositions[realtimePosition.UniqueIdentifier] = realtimePosition;
					accountOldPositions[realtimePosition.Position.UniqueIdentifier] = realtimePosition.Position;
				}

				account.ResetPositionUpdateCompleteness();
			}

			// The whole copy dictionaries are passed, so every suspended account's throttler list
			// is rebuilt, including accounts suspended by an earlier call.
			_instrumentPositionThrottler.SuspendCollectionsUpdate(_suspendedPositionsCopy);
			_realtimePositionThrottler.SuspendCollectionsUpdate(_suspendedRealtimePositionsCopy);

			// Must come after the snapshot loop: that loop enumerates the account's stored list,
			// and this call drops the list from the collection.
			_positionCollection.RemovePositionsForAccounts(accounts);

			// Clears the manual-fills flag so LoadManualFillsForAccount will dispatch the stored
			// manual fills to the new positions.
			clearManualFillsForAccount(accounts);
		}

		/// <summary>
		/// Ends the reload for one account. Old objects are released and removed from every
		/// business collection, throttling resumes, queued fills are replayed onto the new
		/// positions, and the changes pending for the account are flushed. Accounts that were never
		/// suspended skip the release steps and only get the flush.
		/// </summary>
		public void ProcessLoadingFromGatewayCompleted(IAccountInternal account)
		{
			var accountId = account.AccountId;

			Dictionary<string, IInstrumentPosition> accountOldPositions;
			// The dictionary is cleared here but the entry stays until after the replay. Until it
			// is removed, processTransactionReceived keeps queuing fills for the account.
			if (_suspendedPositionsCopy.TryGetValue(accountId, out accountOldPositions))
			{
				foreach (var oldPosition in accountOldPositions.Values)
				{
					((InstrumentPositionImpl)oldPosition).Release();
					BizCollectionBridge<IInstrumentPosition>.RemoveBizObjectFromAllCollections(oldPosition);
				}
				accountOldPositions.Clear();
			}

			Dictionary<string, IRealtimeInstrumentPosition> accountOldRealtimePositions;
			if (_suspendedRealtimePositionsCopy.TryGetValue(accountId, out accountOldRealtimePositions))
			{
				foreach (var oldPosition in accountOldRealtimePositions.Values)
				{
					((RealtimeInstrumentPositionImpl)oldPosition).Release();
					BizCollectionBridge<IRealtimeInstrumentPosition>.RemoveBizObjectFromAllCollections(oldPosition);
				}
				accountOldRealtimePositions.Clear();
			}

			// Resume before the replay and before UpdateCollectionsForAccount, because resuming
			// removes pending changes keyed by the old positions. Changes made by the replay below
			// are recorded afterwards and therefore survive.
			_instrumentPositionThrottler.ResumeCollectionsUpdate(accountId);
			_realtimePositionThrottler.ResumeCollectionsUpdate(accountId);

			// Replays the queued fills in arrival order. For example, fills F1 and F2 queued for
			// account 7 go through addTransaction as F1 then F2, creating positions on demand
			// through PositionCollection.
			if (_collectedTransaction.ContainsKey(accountId))
			{
				foreach (var transaction in _collectedTransaction[accountId])
				{
					addTransaction(transaction, accountId);
				}
			}
			// Dropping the queue and then the suspended copies ends queuing, so later fills for
			// the account are applied directly.
			_collectedTransaction.Remove(accountId);

			_suspendedPositionsCopy.Remove(accountId);
			_suspendedRealtimePositionsCopy.Remove(accountId);

			// Sends the changes recorded for this account, including those produced by the replay.
			// UpdateCollectionsThrottled held them back while the account was suspended.
			_instrumentPositionThrottler.UpdateCollectionsForAccount(accountId);
			_realtimePositionThrottler.UpdateCollectionsForAccount(accountId);
		}

		public void SaveManualFills()
		{
			_manualFillsAdapter.SaveFillsCollection();
		}

		/// <summary>
		/// Dispatches the account's stored manual fills once. A repeated call is ignored until a
		/// reload or a revocation clears the flag.
		/// </summary>
		public void LoadManualFillsForAccount(IAccount account)
		{
			if (_initializedWithManualFillsAccounts.Contains(account.AccountId))
			{
				return;
			}

			_manualFillsAdapter.Filter(account);

			// Filter runs first on the adapter for this account. The fills read afterwards are
			// grouped by symbol and applied to positions.
			DispatchTrades(_manualFillsAdapter.GetFillsForAccount(account.AccountId), account.AccountId);

			_initializedWithManualFillsAccounts.Add(account.AccountId);
		}

		/// <summary>
		/// Drops everything held for the account: suspended snapshots, live positions and their
		/// realtime wrappers, the manual-fills flag and any queued fills. Each position object is
		/// released and removed from all business collections.
		/// </summary>
		public void RevokeAuthorization(IAccountInternal account)
		{
			var accountId = account.AccountId;

			Dictionary<string, IInstrumentPosition> accountOldPositions;
			if (_suspendedPositionsCopy.TryGetValue(accountId, out accountOldPositions))
			{
				foreach (var position in accountOldPositions.Values)
				{
					((InstrumentPositionImpl)position).Release();
					BizCollectionBridge<IInstrumentPosition>.RemoveBizObjectFromAllCollections(position);
				}

				_suspendedPositionsCopy.Remove(accountId);
			}

			Dictionary<string, IRealtimeInstrumentPosition> accountOldRealtimePositions;
			if (_suspendedRealtimePositionsCopy.TryGetValue(accountId, out accountOldRealtimePositions))
			{
				foreach (var position in accountOldRealtimePositions.Values)
				{
					((RealtimeInstrumentPositionImpl)position).Release();
					BizCollectionBridge<IRealtimeInstrumentPosition>.RemoveBizObjectFromAllCollections(position);
				}

				_suspendedRealtimePositionsCopy.Remove(accountId);
			}

			// Enumerates the collection's stored list itself. Removal therefore has to wait until
			// RemovePositionsForAccounts below, or the list would change during the loop.
			foreach (var realtimePosition in _positionCollection.GetRealtimeInstrumentPositionsByAccountId(accountId))
			{
				((InstrumentPositionImpl)realtimePosition.Position).Release();
                BizCollectionBridge<IInstrumentPosition>.RemoveBizObjectFromAllCollections(realtimePosition.Position);
				((RealtimeInstrumentPositionImpl)realtimePosition).Release();
                BizCollectionBridge<IRealtimeInstrumentPosition>.RemoveBizObjectFromAllCollections(realtimePosition);
			}

			// Clears the account's entries from all four lookup dictionaries of the collection.
			_positionCollection.RemovePositionsForAccounts(new[] { account });
			_initializedWithManualFillsAccounts.Remove(account.AccountId);
			// Without its queue and suspended copies, later fills for the account go straight to
			// addTransaction again.
			_collectedTransaction.Remove(account.AccountId);
		}

		/// <summary>
		/// Same as GetInstrumentPositions, but for realtime positions and attached to the realtime
		/// throttler's managers. A null manager is passed for None.
		/// </summary>
		public IActiveCollection<IRealtimeInstrumentPosition> GetRealtimeInstrumentPositions<TBaseCollection>(IFilter<IRealtimeInstrumentPosition> filters, ISort<IRealtimeInstrumentPosition> sortCriterion,
																											 PositionCollectionUpdateType updateType, TBaseCollection baseCollection)
				where TBaseCollection : IEnumerable<IRealtimeInstrumentPosition>
		{
			switch (updateType)
			{
				case PositionCollectionUpdateType.None:
					return new RealtimeInstrumentPositionCollection<TBaseCollection>(filters, sortCriterion, baseCollection, null);
				case PositionCollectionUpdateType.InstrumentChange:
					return new RealtimeInstrumentPositionCollection<TBaseCollection>(filters, sortCriterion, baseCollection,
																					 _realtimePositionThrottler.CollectionChangedByInstrument);
				case PositionCollectionUpdateType.NetPositionChange:
					return new RealtimeInstrumentPositionCollection<TBaseCollection>(filters, sortCriterion, baseCollection,
																					 _realtimePositionThrottler.CollectionChangedByNetPosition);
				case PositionCollectionUpdateType.Any:
					return new RealtimeInstrumentPositionCollection<TBaseCollection>(filters, sortCriterion, baseCollection,
																					 _realtimePositionThrottler.CollectionChangedByAny);
			}

			var error = "Unexpected updateType: " + updateType;
			_logger.Error(error);
			QUAREVIAUtils.Verify(false, error);
			return null;
		}

		/// <summary>
		/// Stores the manual trade with the adapter first, then applies it to the position for
		/// fullSymbol. If no position can be found or created, the trade is kept but not applied,
		/// and an error is logged.
		/// </summary>
		public void AddManualTrade(int accountId, DateTime fillTime, string fullSymbol, int longValue, int shortValue, decimal tradePrice, string currencySymbol, string displayPrice)
		{
			var trade = new ManualTrade(fillTime, fullSymbol, longValue, shortValue, tradePrice, accountId, currencySymbol, displayPrice, fillTime, _orderRoutingSettings);
			_manualFillsAdapter.AddFill(trade);

			DispatchTrades(new[] { trade }, accountId);
		}

		/// <summary>
		/// Removes the fill from the adapter, then asks every instrument position of the account to
		/// delete that local trade id.
		/// </summary>
		public void RemoveManualTrade(int accountId, int localTradeId)
		{
			_manualFillsAdapter.RemoveFill(localTradeId);

			foreach (var realtimePosition in GetAllRealtimeInstrumentPositionsByAccountId(accountId))
			{
				((IInstrumentPositionInternal)realtimePosition.Position).DeleteManualFill(localTradeId);
			}
		}

		public IEnumerable<ITrade> GetManualFillsForAccount(int accountId)
		{
			return _manualFillsAdapter.GetFillsForAccount(accountId);
		}

		/// <summary>
		/// GroupBy keeps the input order within each group. For example, trades on symbols A, B, A
		/// give A's position both A trades in one ProcessTrades call, in their original order, and
		/// B's position a single trade. Symbols with no position and no way to create one are
		/// logged and skipped.
		/// </summary>
		public void DispatchTrades(IEnumerable<ITrade> trades, int accountId)
		{
			var tradesByFullSymbol = trades.GroupBy(trade => trade.FullSymbol);
			foreach (var tradeGroup in tradesByFullSymbol)
			{
				// Creates the position on demand, but only when the account exists and is
				// authorized; otherwise this returns null.
				var position = _positionCollection.GetInstrumentPosition(accountId, tradeGroup.Key);
				if (position != null)
				{
					position.ProcessTrades(tradeGroup);
				}
				else
				{
					_logger.Error(string.Format("Trades was not applied because there is no position for AccountId={0} and Symbol={1}", accountId, tradeGroup.Key));
				}
			}
		}

		/// <summary>
		/// Hands the set of known account ids to the adapter, which clears stored fills for
		/// accounts not in the set.
		/// </summary>
		public void FilterManualFillsByInitialAccountList(HashSet<int> accounts)
		{
			QUAREVIAUtils.VerifyArgumentNotNull(accounts, "accounts");
			_manualFillsAdapter.ClearFillsForNonexistentAccounts(accounts);
		}

		/// <summary>
		/// Empties the positions and both throttlers' pending changes and suspended lists. The
		/// manager's own suspended copies, queued fills and manual-fill flags are left as they are.
		/// </summary>
		public void Clear()
		{
			_positionCollection.Clear();

			_instrumentPositionThrottler.Clear();
			_realtimePositionThrottler.Clear();
		}
		#endregion

		#region Private methods

		/// <summary>
		/// Handles live fill transactions only. Historical transactions and types other than the
		/// four fill kinds are ignored.
		/// </summary>
		private void processTransactionReceived(ITransaction transaction)
		{
			if (!transaction.IsHistorical)
			{
				if (transaction.Type == OrderTransactionType.Fill ||
					transaction.Type == OrderTransactionType.FillModified ||
					transaction.Type == OrderTransactionType.FillCancelled ||
					transaction.Type == OrderTransactionType.FillBusted)
				{
					var accountId = transaction.AccountId;

					// A suspended account has its fills queued instead of applied, because its
					// positions are being rebuilt.
					if (_suspendedPositionsCopy.ContainsKey(accountId))
					{
						LinkedList<ITransaction> suspendedTransactions;
						if (!_collectedTransaction.TryGetValue(accountId, out suspendedTransactions))
						{
							suspendedTransactions = new LinkedList<ITransaction>();

							_collectedTransaction[accountId] = suspendedTransactions;
						}
						suspendedTransactions.AddLast(transaction);
					}
					else
					{
						addTransaction(transaction, accountId);
					}
				}
			}
		}

		/// <summary>
		/// Applies a fill transaction to positions. Any trade it references is removed first. A
		/// single leg is applied directly, several legs become trades dispatched by symbol, and an
		/// empty leg list changes nothing beyond that removal.
		/// </summary>
		private void addTransaction(ITransaction transaction, int accountId)
		{
			// Runs before the legs are applied. For a modified fill, the old trade is deleted and
			// its replacement legs, if any, are then added.
			removeReferencedTransaction(transaction, accountId);
			var enumerator = transaction.TransactionLegs.GetEnumerator();

			if (!enumerator.MoveNext()) return; // We do nothing for a transaction that has empty TransactionLegs

			var currentLeg = enumerator.Current;
			if (!enumerator.MoveNext()) // TransactionLegs contains only 1 leg
			{
				applyTransactionTrade(transaction, accountId, currentLeg);
			}
			else
			{
				// The multi-leg path needs the account for the statement-date filter. If the
				// account is unknown, no legs are applied.
				var account = ComponentHome<IAccountManager>.GetComponent().GetAccount(transaction.AccountId);
				if (account != null)
				{
					// Keeps only legs strictly after the account's last statement date. A leg
					// dated exactly on that date is dropped, as in applyTransactionTrade.
					var trades = transaction.TransactionLegs
						.Where(item => item.StatementDate > account.LastStatementDate)
						.Select(transactionLeg => TradeImpl.CreateFromTransactionLeg(transactionLeg, transaction.TransactionId, accountId, _positionCollection.OrderRoutingSettings))
						.ToList();
					DispatchTrades(trades, accountId);
				}
			}
		}

		/// <summary>
		/// Builds a trade from one leg and applies it to the position for the trade's symbol. The
		/// position is created on demand for an authorized account.
		/// </summary>
		private void applyTransactionTrade(ITransaction transaction, int accountId, ITransactionLeg currentLeg)
		{
			var trade = TradeImpl.CreateFromTransactionLeg(currentLeg, transaction.TransactionId, accountId, _positionCollection.OrderRoutingSettings);

			var position = _positionCollection.GetInstrumentPosition(accountId, trade.FullSymbol);
			if (position != null)
			{
				// Strict comparison: a trade on the same statement date as the account is rejected
				// with a warning.
				if (trade.StatementDate > position.Account.LastStatementDate)
				{
					position.ProcessTrade(trade);
				}
				else
				{
					_logger.Warn(string.Format("Trade was not applied because trade statement date ({0}) is less than statement date of account({1})", trade.StatementDate, position.Account.LastStatementDate));
				}
			}
			else
			{
				_logger.Error(string.Format("Trade was not applied because there is no position for AccountId={0} and Symbol={1}", accountId, trade.FullSymbol));
			}
		}

		/// <summary>
		/// For busted, modified or cancelled fills with a valid reference id, asks every instrument
		/// position of the account to delete the referenced trade.
		/// </summary>
		private void removeReferencedTransaction(ITransaction transaction, int accountId)
		{
			if (transaction.Type == OrderTransactionType.FillBusted ||
				transaction.Type == OrderTransactionType.FillModified ||
				transaction.Type == OrderTransactionType.FillCancelled)
			{
				// Positions of other accounts are not touched. The reference id is matched only
				// within this transaction's account.
				if (transaction.ReferenceTransactionId.IsValid)
				{
					foreach (IInstrumentPositionInternal position in _positionCollection.GetInstrumentPositionsByAccountId(accountId))
					{
						position.DeleteTrade(transaction.ReferenceTransactionId);
					}
				}
			}
		}

		/// <summary>
		/// Applies the non-historical fills the order manager already holds, at construction time,
		/// through the same addTransaction path as live fills.
		/// </summary>
		private void loadTransactions()
		{
			// The filter combines a fill-type filter and a non-historical filter with the &
			// operator, mirroring the checks in processTransactionReceived.
			var transactionCollection = _orderManager.GetTransactionBizCollection(new TransactionTypeTransactionFilter(TransactionType.Fill) & new HistoricalTransactionFilter(false));
			if (transactionCollection.Count > 0)
			{
				if (ComponentHome<ILogger>.GetComponent().IsGWLoggingEnabled)
				{
					ComponentHome<ILogger>.GetComponent().Debug(String.Format("AccountBiz.Initialize: There are already {0} fills received before account created. Starting to process it.", transactionCollection.Count));
				}

				foreach (var transaction in transactionCollection)
				{
					addTransaction(transaction, transaction.AccountId);
				}
			}
		}

		/// <summary>
		/// The delegate is copied into a local first, so a handler removed between the null check
		/// and the call cannot lead to a null invocation.
		/// </summary>
		private void onPositionCreated(IRealtimeInstrumentPosition realtimeInstrumentPosition)
		{
			var positionCreated = PositionCreated;
			if (positionCreated != null) positionCreated(realtimeInstrumentPosition);
		}

		/// <summary>
		/// Timer callback. It flushes the instrument throttler before the realtime throttler on
		/// every tick.
		/// </summary>
		private void processPositions() //Called on timer updates.
		{
			_instrumentPositionThrottler.UpdateCollectionsThrottled();
			_realtimePositionThrottler.UpdateCollectionsThrottled();
		}
		/// <summary>
		/// Only clears the dispatched flag; stored fills stay with the adapter.
		/// </summary>
		private void clearManualFillsForAccount(IEnumerable<IAccountInternal> accounts)
		{
			foreach (var account in accounts)
			{
				_initializedWithManualFillsAccounts.Remove(account.AccountId);
			}
		}

		#endregion

		/// <summary>
		/// Collects position changes between timer ticks and sends them as collection events.
		/// Changes are keyed by UniqueIdentifier, so three fills on one position before a tick
		/// yield one notification. Any fires once per position per flush, even when both an
		/// instrument change and a net position change are pending.
		/// </summary>
		private sealed class PositionThrottler<TPosition> where TPosition : IIdentityProvider<string>
		{
			private readonly IThrottleTimer _throttleTimer;
			private readonly GetAccountProperty _getAccountPropertyDelegate;
			/// <summary>
			/// The two pending sets can both hold the same position. The send methods check both so
			/// the combined case fires Any only once.
			/// </summary>
			private readonly Dictionary<string, TPosition> _changedByInstrument = new Dictionary<string, TPosition>();
			private readonly Dictionary<string, TPosition> _changedByNetPosition = new Dictionary<string, TPosition>();
			/// <summary>
			/// Old positions of accounts being reloaded. While any account is here, ticks hold back
			/// the pending changes of that account's new positions.
			/// </summary>
			private readonly Dictionary<int, LinkedList<TPosition>> _suspendedPositions = new Dictionary<int, LinkedList<TPosition>>();

			public PositionThrottler(IThrottleTimer throttleTimer, GetAccountProperty getAccountPropertyDelegate)
			{
				_throttleTimer = throttleTimer;
				_getAccountPropertyDelegate = getAccountPropertyDelegate;
				CollectionChangedByAny = new WeakEventListenerManager<TPosition>();
				CollectionChangedByInstrument = new WeakEventListenerManager<TPosition>();
				CollectionChangedByNetPosition = new WeakEventListenerManager<TPosition>();
				// Positions receive these delegates and call them on change. Each call records the
				// position and starts the timer.
				PositionChangedByInstrument = changedByInstrument;
				PositionChangedByNetPosition = changeByNetPosition;
			}

			public Action<TPosition> PositionChangedByInstrument { get; private set; }

			public Action<TPosition> PositionChangedByNetPosition { get; private set; }

			public WeakEventListenerManager<TPosition> CollectionChangedByAny { get; private set; }

			public WeakEventListenerManager<TPosition> CollectionChangedByInstrument { get; private set; }

			public WeakEventListenerManager<TPosition> CollectionChangedByNetPosition { get; private set; }

			/// <summary>
			/// With no suspension, every pending change is sent and both sets are cleared.
			/// Otherwise the old positions are flushed first, then positions of accounts that are
			/// not suspended, and the rest stay pending.
			/// </summary>
			public void UpdateCollectionsThrottled()
			{
				if (_suspendedPositions.Count > 0)
				{
					sendSuspendedPositions();
					sendPositionsForNotSuspendedAccounts();
				}
				else
				{
					sendAllPositions();
				}
			}

			/// <summary>
			/// Called after an account's suspension ends, so its held-back changes go out without
			/// waiting for the next tick.
			/// </summary>
			public void UpdateCollectionsForAccount(int accountId)
			{
				sendPositionsUpdateForAccount(accountId);
			}

			public void Clear()
			{
				_changedByInstrument.Clear();
				_changedByNetPosition.Clear();
				_suspendedPositions.Clear();
			}

			/// <summary>
			/// Rebuilds each listed account's old-position list from the copy. A list that already
			/// exists is cleared first, so repeated calls do not duplicate entries.
			/// </summary>
			public void SuspendCollectionsUpdate(IDictionary<int, Dictionary<string, TPosition>> oldPositionsCopy)
			{
				foreach (var accountId in oldPositionsCopy.Keys)
				{
					LinkedList<TPosition> accountOldPositions;
					if (!_suspendedPositions.TryGetValue(accountId, out accountOldPositions))
					{
						accountOldPositions = new LinkedList<TPosition>();
						_suspendedPositions.Add(accountId, accountOldPositions);
					}
					else
					{
						accountOldPositions.Clear();
					}

					foreach (var oldPosition in oldPositionsCopy[accountId].Values)
					{
						accountOldPositions.AddLast(oldPosition);
					}
				}
			}

			/// <summary>
			/// Drops pending changes of the account's old positions and ends its suspension.
			/// Accounts that are not suspended are left unchanged.
			/// </summary>
			public void ResumeCollectionsUpdate(int accountId)
			{
				LinkedList<TPosition> accountOldPositions;
				if (_suspendedPositions.TryGetValue(accountId, out accountOldPositions))
				{
					foreach (var position in accountOldPositions)
					{
						_changedByInstrument.Remove(position.UniqueIdentifier);
						_changedByNetPosition.Remove(position.UniqueIdentifier);
					}

					_suspendedPositions.Remove(accountId);
				}
			}

			/// <summary>
			/// Maps a position to its account. The manager passes Account for instrument positions
			/// and Position.Account for realtime ones.
			/// </summary>
			public delegate IAccount GetAccountProperty(TPosition position);

			/// <summary>
			/// The indexer overwrites an existing entry, so the latest position object for an
			/// identifier is the one sent.
			/// </summary>
			private void changedByInstrument(TPosition position)
			{
				_changedByInstrument[position.UniqueIdentifier] = position;
				_throttleTimer.TryStart();
			}

			private void changeByNetPosition(TPosition position)
			{
				_changedByNetPosition[position.UniqueIdentifier] = position;
				_throttleTimer.TryStart();
			}

			private void onCollectionChangedByAny(TPosition position)
			{
				CollectionChangedByAny.SendEvent(position);
			}

			private void onCollectionChangedByInstrument(TPosition position)
			{
				CollectionChangedByInstrument.SendEvent(position);
			}

			private void onCollectionChangedByNetPosition(TPosition position)
			{
				CollectionChangedByNetPosition.SendEvent(position);
			}

			/// <summary>
			/// For an old position with both changes pending, Any, Instrument and NetPosition each
			/// fire once. The net entry is removed inside the first branch, so the second check is
			/// false.
			/// </summary>
			private void sendSuspendedPositions()
			{
				foreach (var position in _suspendedPositions.Values.SelectMany(list => list))
				{
					if (_changedByInstrument.ContainsKey(position.UniqueIdentifier))
					{
						onCollectionChangedByAny(position);
						onCollectionChangedByInstrument(position);
						_changedByInstrument.Remove(position.UniqueIdentifier);

						if (_changedByNetPosition.ContainsKey(position.UniqueIdentifier))
						{
							onCollectionChangedByNetPosition(position);
							_changedByNetPosition.Remove(position.UniqueIdentifier);
						}
					}

					if (_changedByNetPosition.ContainsKey(position.UniqueIdentifier))
					{
						onCollectionChangedByAny(position);
						onCollectionChangedByNetPosition(position);
						_changedByNetPosition.Remove(position.UniqueIdentifier);
					}
				}
			}

			/// <summary>
			/// Sends and removes changes whose position belongs to an account that is not
			/// suspended. Changes for suspended accounts stay in both sets.
			/// </summary>
			private void sendPositionsForNotSuspendedAccounts()
			{
				// ToArray snapshots the entries because the loop removes from the dictionary it
				// walks.
				foreach (var changeValue in _changedByInstrument.ToArray())
				{
					if (!_suspendedPositions.ContainsKey(_getAccountPropertyDelegate(changeValue.Value).AccountId))
					{
						onCollectionChangedByAny(changeValue.Value);
						onCollectionChangedByInstrument(changeValue.Value);

						if (_changedByNetPosition.ContainsKey(changeValue.Key))
						{
							_changedByNetPosition.Remove(changeValue.Key);
							onCollectionChangedByNetPosition(changeValue.Value);
						}

						_changedByInstrument.Remove(changeValue.Key);
					}
				}

				// Handles positions that have only a net position change left, since combined
				// changes were consumed by the first loop.
				foreach (var changeValue in _changedByNetPosition.Values.ToArray())
				{
					if (!_suspendedPositions.ContainsKey(_getAccountPropertyDelegate(changeValue).AccountId))
					{
						onCollectionChangedByAny(changeValue);
						onCollectionChangedByNetPosition(changeValue);
						_changedByNetPosition.Remove(changeValue.UniqueIdentifier);
					}
				}
			}

			/// <summary>
			/// The first loop reads _changedByInstrument without removing from it and only removes
			/// from the other dictionary. The net loop then sends what remains, and Clear empties
			/// both sets and the suspended lists.
			/// </summary>
			private void sendAllPositions()
			{
				foreach (var instrumentChangedPosition in _changedByInstrument)
				{
					onCollectionChangedByAny(instrumentChangedPosition.Value);
					onCollectionChangedByInstrument(instrumentChangedPosition.Value);

					if (_changedByNetPosition.ContainsKey(instrumentChangedPosition.Key))
					{
						_changedByNetPosition.Remove(instrumentChangedPosition.Key);
						onCollectionChangedByNetPosition(instrumentChangedPosition.Value);
					}
				}

				foreach (var netPositionChangedPosition in _changedByNetPosition.Values)
				{
					onCollectionChangedByAny(netPositionChangedPosition);
					onCollectionChangedByNetPosition(netPositionChangedPosition);
				}

				Clear();
			}

			/// <summary>
			/// Same ordering as the other send methods, limited to one account's positions.
			/// </summary>
			private void sendPositionsUpdateForAccount(int accountId)
			{
				foreach (var position in getPositionsFilteredByAccount(_changedByInstrument, accountId))
				{
					onCollectionChangedByAny(position);
					onCollectionChangedByInstrument(position);

					if (_changedByNetPosition.ContainsKey(position.UniqueIdentifier))
					{
						_changedByNetPosition.Remove(position.UniqueIdentifier);
						onCollectionChangedByNetPosition(position);
					}

					_changedByInstrument.Remove(position.UniqueIdentifier);
				}

				foreach (var position in getPositionsFilteredByAccount(_changedByNetPosition, accountId))
				{
					onCollectionChangedByAny(position);
					onCollectionChangedByNetPosition(position);
					_changedByNetPosition.Remove(position.UniqueIdentifier);
				}
			}

			private IEnumerable<TPosition> getPositionsFilteredByAccount(Dictionary<string, TPosition> dictionary, int accountId)
			{
				// ToList materializes the matches so callers can remove entries from the
				// dictionary while looping.
				return dictionary.Values.Where(position => _getAccountPropertyDelegate(position).AccountId == accountId).ToList();
			}
		}

		/// <summary>
		/// Owns every position pair. _instrumentPositions and _realtimeInstrumentPositions share
		/// keys from getPositionKey, and the two per-account lists hold the same positions grouped
		/// by account id. Creation, removal and Clear update all four together.
		/// </summary>
		private sealed class PositionCollection
		{
			/// <summary>
			/// Shared empty results for accounts without positions. They are returned to callers,
			/// so adding to them would affect every later lookup for a missing account.
			/// </summary>
			private static readonly LinkedList<IInstrumentPosition> EMPTY_INSTRUMENT_COLLECTION = new LinkedList<IInstrumentPosition>();
			private static readonly LinkedList<IRealtimeInstrumentPosition> EMPTY_REALTIME_COLLECTION = new LinkedList<IRealtimeInstrumentPosition>();

			private readonly IOrderRoutingSettings _orderRoutingSettings;
			private readonly ISubscriptionManager _subscriptionManager;
			private readonly IMarginProvider _marginProvider;
			private readonly ILogger _logger;

			private readonly PositionThrottler<IInstrumentPosition> _instrumentPositionThrottler;
			private readonly PositionThrottler<IRealtimeInstrumentPosition> _realtimePositionThrottler;

			private readonly Action<IRealtimeInstrumentPosition> _positionCreatedHandler;

			/// <summary>
			/// Per-account lists. The lookup methods return these lists themselves, not copies.
			/// </summary>
			private readonly Dictionary<int, LinkedList<IInstrumentPosition>> _positionsByAccountId = new Dictionary<int, LinkedList<IInstrumentPosition>>();
			private readonly Dictionary<int, LinkedList<IRealtimeInstrumentPosition>> _realtimePositionsByAccountId = new Dictionary<int, LinkedList<IRealtimeInstrumentPosition>>();

			private readonly Dictionary<string, IInstrumentPosition> _instrumentPositions = new Dictionary<string, IInstrumentPosition>();
			private readonly Dictionary<string, IRealtimeInstrumentPosition> _realtimeInstrumentPositions = new Dictionary<string, IRealtimeInstrumentPosition>();

			public PositionCollection(IOrderRoutingSettings orderRoutingSettings, ISubscriptionManager subscriptionManager, IMarginProvider marginProvider, ILogger logger,
									  PositionThrottler<IInstrumentPosition> instrumentPositionThrottler, PositionThrottler<IRealtimeInstrumentPosition> realtimePositionThrottler,
									  Action<IRealtimeInstrumentPosition> positionCreatedHandler)
			{
				QUAREVIAUtils.VerifyArgumentNotNull(orderRoutingSettings, "orderRoutingSettings");
				QUAREVIAUtils.VerifyArgumentNotNull(subscriptionManager, "subscriptionManager");
				QUAREVIAUtils.VerifyArgumentNotNull(marginProvider, "marginProvider");

				_orderRoutingSettings = orderRoutingSettings;
				_realtimePositionThrottler = realtimePositionThrottler;
				_positionCreatedHandler = positionCreatedHandler;
				_instrumentPositionThrottler = instrumentPositionThrottler;
				_logger = logger;
				_marginProvider = marginProvider;
				_subscriptionManager = subscriptionManager;

				// Both setting changes trigger the same rebuild of trade matchers.
				_orderRoutingSettings.TradesMatchingTypeChanged += processTradeMatchingTypeChanged;
				_orderRoutingSettings.UseYesterdaySettlementPriceChanged += processTradeMatchingTypeChanged;
			}

			/// <summary>
			/// Replaces every instrument position's trade matcher with one built for its account
			/// and the current matching type.
			/// </summary>
			private void processTradeMatchingTypeChanged()
			{
				foreach (var position in _instrumentPositions.Values)
				{
					((IInstrumentPositionInternal)position).ChangeTradeMatcher(TradeMatcherFactory.GetTradeMatcher(position.Account, _orderRoutingSettings.TradesMatchingType));
				}
			}

			public IOrderRoutingSettings OrderRoutingSettings
			{
				get { return _orderRoutingSettings; }
			}

			/// <summary>
			/// Get-or-create. A missing key creates both the instrument position and its realtime
			/// wrapper, stores them under the same key and in the per-account lists, and then
			/// raises the creation handler. isRealtimePosition chooses which of the two is cast to
			/// TPosition, so a mismatched TPosition fails the cast.
			/// </summary>
			public TPosition GetPosition<TPosition>(IAccount account, string gatewaySymbolName, bool isRealtimePosition)
			{
				QUAREVIAUtils.VerifyArgumentNotNull(account, "account");
				QUAREVIAUtils.VerifyArgumentNotNullOrEmpty(gatewaySymbolName, "gatewaySymbolName");

				var key = getPositionKey(account.AccountId, gatewaySymbolName);

				IInstrumentPosition resultPosition;
				IRealtimeInstrumentPosition realtimePosition;

				// The instrument dictionary decides whether the pair exists. The realtime lookup
				// below runs only for an existing position.
				if (!_instrumentPositions.TryGetValue(key, out resultPosition))
				{
					var tradeMatcher = TradeMatcherFactory.GetTradeMatcher(account, _orderRoutingSettings.TradesMatchingType);

					resultPosition = new InstrumentPositionImpl(gatewaySymbolName, account, tradeMatcher, _instrumentPositionThrottler.PositionChangedByNetPosition,
																_instrumentPositionThrottler.PositionChangedByInstrument, _subscriptionManager);

					_instrumentPositions.Add(key, resultPosition);

					// The realtime wrapper wraps the instrument position just created and reads
					// order routing settings from the account's margin info.
					realtimePosition = new RealtimeInstrumentPositionImpl((IInstrumentPositionInternal)resultPosition, _orderRoutingSettings, _marginProvider.GetMarginInfoByAccountId(account.AccountId).OrderRoutingSettings,
																		  _realtimePositionThrottler.PositionChangedByNetPosition,
																		  _realtimePositionThrottler.PositionChangedByInstrument);

					_realtimeInstrumentPositions.Add(key, realtimePosition);

					LinkedList<IInstrumentPosition> accountPositions;
					if (!_positionsByAccountId.TryGetValue(account.AccountId, out accountPositions))
					{
						accountPositions = new LinkedList<IInstrumentPosition>();
						_positionsByAccountId.Add(account.AccountId, accountPositions);
					}
					accountPositions.AddLast(resultPosition);

					LinkedList<IRealtimeInstrumentPosition> realtimeAccountPositions;
					if (!_realtimePositionsByAccountId.TryGetValue(account.AccountId, out realtimeAccountPositions))
					{
						realtimeAccountPositions = new LinkedList<IRealtimeInstrumentPosition>();
						_realtimePositionsByAccountId.Add(account.AccountId, realtimeAccountPositions);
					}
					realtimeAccountPositions.AddLast(realtimePosition);

					// Runs after every dictionary holds the new pair, so handlers that look the
					// position up will find it.
					_positionCreatedHandler(realtimePosition);
				}
				else if (!_realtimeInstrumentPositions.TryGetValue(key, out realtimePosition))
				{
					// An instrument position without its realtime wrapper breaks the
					// paired-storage rule; it is logged and checked through Verify.
					var error = "Could not find realtime position for" + key;
					_logger.Error(error);
					QUAREVIAUtils.Verify(false, error);
				}

				// false returns the instrument position. Anything else returns the realtime
				// wrapper, which may be null only when the check above did not stop execution.
				if (!isRealtimePosition)
				{
					return (TPosition)resultPosition;
				}

				return (TPosition) realtimePosition;
			}

			/// <summary>
			/// Returns the stored list, not a copy. Changing it changes the collection's state.
			/// </summary>
			public ICollection<IInstrumentPosition> GetInstrumentPositionsByAccountId(int accountId)
			{
				LinkedList<IInstrumentPosition> result;
				return _positionsByAccountId.TryGetValue(accountId, out result)
					       ? result
					       : EMPTY_INSTRUMENT_COLLECTION;
			}

			public ICollection<IRealtimeInstrumentPosition> GetRealtimeInstrumentPositionsByAccountId(int accountId)
			{
				LinkedList<IRealtimeInstrumentPosition> result;
				return _realtimePositionsByAccountId.TryGetValue(accountId, out result)
					       ? result
					       : EMPTY_REALTIME_COLLECTION;
			}

			public void Clear()
			{
				_instrumentPositions.Clear();
				_realtimeInstrumentPositions.Clear();

				_positionsByAccountId.Clear();
				_realtimePositionsByAccountId.Clear();
			}

			/// <summary>
			/// Removes each account's positions from both keyed dictionaries, then drops both
			/// per-account lists. Accounts with no positions are skipped.
			/// </summary>
			public void RemovePositionsForAccounts(IEnumerable<IAccountInternal> accountList)
			{
				foreach (var account in accountList)
				{
					var accountId = account.AccountId;
					if (_positionsByAccountId.TryGetValue(accountId, out var instrumentPositions))
					{
						foreach (var position in instrumentPositions)
						{
							// The key is rebuilt from the position's own account and FullSymbol,
							// matching how GetPosition stored it.
							var key = getPositionKey(position.Account.AccountId, position.FullSymbol);
							_instrumentPositions.Remove(key);
							_realtimeInstrumentPositions.Remove(key);
						}

						_positionsByAccountId.Remove(accountId);
						_realtimePositionsByAccountId.Remove(accountId);
					}
				}
			}

			public ICollection<IInstrumentPosition> GetAllInstrumentPositions()
			{
				return _instrumentPositions.Values;
			}

			public ICollection<IRealtimeInstrumentPosition> GetAllRealtimeInstrumentPositions()
			{
				return _realtimeInstrumentPositions.Values;
			}

			/// <summary>
			/// Unlike GetPosition, this creates a missing position only for a known, authorized
			/// account, and returns null otherwise, which fill handling logs and skips.
			/// </summary>
			public IInstrumentPositionInternal GetInstrumentPosition(int accountId, string fullSymbol)
			{
				string key = getPositionKey(accountId, fullSymbol);

				if (_instrumentPositions.TryGetValue(key, out var position))
				{
					return (IInstrumentPositionInternal)position;
				}

				// The account comes from the component registry, because only the account id is
				// available here.
				var account = ComponentHome<IAccountManager>.GetComponent().GetAccount(accountId);
				if (account != null && account.IsAuthorized)
				{
					return (IInstrumentPositionInternal)GetPosition<IInstrumentPosition>(account, fullSymbol, false);
				}

				return null;
			}

			private static string getPositionKey(int accountId, string gatewaySymbolName)
			{
				// Key is the account id, a ':' separator and the symbol, so account 1 with "2AB"
				// and account 12 with "AB" give different keys. Every lookup, insert and
				// removal must build the key here so the three dictionaries stay in step.
				return accountId + ":" + gatewaySymbolName;
			}
		}
	}
}
