/*
 * Keeps bracket groups, each a first leg order plus client-only target and/or stop loss legs
 * parked in an And compound chain keyed by the first leg's client GUID. Gateway updates for a
 * first leg move the parked legs' prices and sizes. Each new fill on the first leg, grouped by
 * fill price, either enlarges an already placed working pair through modify messages or places new
 * target/stop loss orders, as one OCO compound when both legs exist. The dictionaries are shared
 * state kept in step: chains and FirstLeg objects per first leg, a reverse map from second leg
 * GUIDs to their first leg, placed leg GUIDs, processed transaction ids and fill size deferred
 * while a placed leg cannot be resized. A bracket must be created before its updates are
 * recognized, and structural changes raise BracketOrderChanged with the affected chain.
 */
#region Namespace Imports

using System;
using System.Collections.Generic;
using System.Linq;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enablements;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction;
using QUAREVIA.Trader.Domain.Instruments.Data;
using QUAREVIA.Trader.Domain.OrderRouting.Order.Chain;
using QUAREVIA.Trader.Domain.OrderRouting.Order.ClientSideOrderUtility;
using QUAREVIA.Trader.Domain.OrderRouting.Order;
using QUAREVIA.Trader.Domain.OrderRouting.OrderEnablement;

#endregion

namespace QUAREVIA.Trader.Domain.OrderRouting.Order.Bracket
{
	/// <summary>
	/// Implementation of the <see cref="IBracketOrdersController"/>
	/// </summary>
	internal sealed class BracketOrderControllerImpl : IBracketOrdersController
	{
		#region Private Fields
		/// <summary>
		/// Resolves algorithm descriptions into ids inside updateAlgorithmId.
		/// </summary>
		private readonly AlgorithmIdEngine _algorithmIdEngine;
		/// <summary>
		/// Root And chain per first leg GUID; its items are the parked client-only legs, which act
		/// as templates for the orders really placed on fills.
		/// </summary>
		private readonly Dictionary<Guid, IOrderChain> _collectionBracketOrderChainRootsByGuid = new Dictionary<Guid, IOrderChain>();
		/// <summary>
		/// ActionGuids of second legs sent to the gateway, per first leg GUID; the list is created
		/// lazily on the first placement and only ever appended to.
		/// </summary>
		private readonly Dictionary<Guid, IList<Guid>> _collectionBracketPlacedOrderByFirstLegGuid = new Dictionary<Guid, IList<Guid>>();
		/// <summary>
		/// Reverse map from every second leg GUID, parked or placed, to its first leg GUID;
		/// UpdateBracketOrders uses it to tell second leg updates apart from unrelated orders.
		/// </summary>
		private readonly Dictionary<Guid, Guid> _collectionBracketFirstLegBySecondLegGuid = new Dictionary<Guid, Guid>();
		/// <summary>
		/// Keyed exactly like the chain roots; both entries are added in CreateBracketOrderChain
		/// and removed together.
		/// </summary>
		private readonly Dictionary<Guid, FirstLeg> _collectionBracketOrders = new Dictionary<Guid, FirstLeg>();
		/// <summary>
		/// Transaction ids already handled (first leg fills and second leg modify rejects), so a
		/// repeated order update carrying the same transactions does not place or resize orders
		/// twice.
		/// </summary>
		private readonly Dictionary<GatewayId, Transaction.ITransaction> _collectionBracketOrderTransaction = new Dictionary<GatewayId, Transaction.ITransaction>();
		/// <summary>
		/// Fill size waiting to be applied, keyed by the parent chain GUID of a placed leg whose
		/// size cannot be modified yet; drained by processPendingModificationOrderChanaged.
		/// </summary>
		private readonly Dictionary<Guid, int> _collectionNotAppliedFillSize = new Dictionary<Guid, int>();
		#endregion Private Fields

		#region Constructors
		/// <summary>
		/// Initializes a new instance of <see cref="BracketOrderControllerImpl"/>.
		/// </summary>
		/// <param name="algorithmIdEngine">The algorithm id engine.</param>
		public BracketOrderControllerImpl(AlgorithmIdEngine algorithmIdEngine)
		{
			// The engine is required because every placement or modification resolves its
			// algorithm id through it.
			QUAREVIAUtils.VerifyArgumentNotNull(algorithmIdEngine, "algorithmIdEngine");
			_algorithmIdEngine = algorithmIdEngine;
		}
		#endregion Constructors

		#region Events
		/// <summary>
		/// Indicates that changes occur on the bracket order chain.
		/// </summary>
		public event Action<IOrderChain> BracketOrderChanged;
		#endregion Events

		#region Properties
		/// <summary>
		/// Gets bracket order chains.
		/// </summary>
		public IEnumerable<IOrderChain> BracketOrderChainCollection
		{
			// Returns the live value collection of the dictionary, not a snapshot, so it reflects
			// later creations and cancellations.
			get { return _collectionBracketOrderChainRootsByGuid.Values; }
		}
		#endregion Properties
		#region Public Methods
		/// <summary>
		/// Method for creating orders in the chain for bracket group.
		/// </summary>
		/// <param name="firstLeg">object of new order.</param>
		/// <param name="currency">The currency.</param>
		/// <param name="stopLossOrderDistance">The stop loss order distance.</param>
		/// <param name="targetOrderDistance">The target order distance.</param>
		/// <param name="offsetTicks">The offset ticks.</param>
		/// <param name="stopLossOrderType">Type of the stop loss order.</param>
		/// <param name="stopLossOrderModifier">The stop loss order modifier.</param>
		/// <param name="targetOrderModifier">The target order modifier.</param>
		/// <param name="hasStopLossOrder">if set to <c>true</c> group has stop loss order.</param>
		/// <param name="hasTargetOrder">if set to <c>true</c> group has target order.</param>
		/// <param name="threshold">size of the bracket threshold size.</param>
		public void CreateBracketOrderChain(FirstLeg firstLeg, string currency, int stopLossOrderDistance, int targetOrderDistance, int offsetTicks, OrderType stopLossOrderType, OrderModifier stopLossOrderModifier, OrderModifier targetOrderModifier, bool hasStopLossOrder, bool hasTargetOrder, int threshold, int visibleSize)
		{
			// The root uses the first leg's GUID so later updates for that order find this chain
			// and its FirstLeg.
			IOrderChain mainChain = new CompoundChain(firstLeg.GuidFromClient, CompoundItemType.And);
			// The target leg is added before the stop loss leg; with both flags false the chain is
			// registered with no legs.
			if (hasTargetOrder)
			{
				PlaceOrderMessage placeOrderMessage = BracketOrderUtils.GetPlaceMessageForTargetOrder(firstLeg, currency, targetOrderDistance, targetOrderModifier, visibleSize);
				createSecondLegOrderForOrderChain(firstLeg, placeOrderMessage, mainChain);
			}
			if (hasStopLossOrder)
			{
				PlaceOrderMessage placeOrderMessage = BracketOrderUtils.GetPlaceMessageForStopLossOrder(firstLeg, currency, stopLossOrderDistance, offsetTicks, stopLossOrderType, stopLossOrderModifier, threshold);
				createSecondLegOrderForOrderChain(firstLeg, placeOrderMessage, mainChain);
			}
			
			// Dictionary.Add throws on a GUID that is already bracketed; by then the second legs
			// have already been entered in the reverse map.
			_collectionBracketOrderChainRootsByGuid.Add(firstLeg.GuidFromClient, mainChain);
			_collectionBracketOrders.Add(firstLeg.GuidFromClient, firstLeg);
			
			// Subscribers are notified only once both dictionaries hold the new bracket.
			bracketOrderChanged(mainChain);
		}

		/// <summary>
		/// Updates the bracket orders.
		/// </summary>
		/// <param name="orders">The orders.</param>
		public void UpdateBracketOrders(IList<IOrder> orders)
		{
			// A null or empty list does nothing.
			if (!orders.IsNullOrEmpty()) 
			{
				foreach (IOrder order in orders)
				{
					// First legs are recognized by their own GUID, second legs through the reverse
					// map; orders matching neither are ignored.
					if (_collectionBracketOrders.ContainsKey(order.GuidFromClient))
					{
						updateBracketOrder(order);
					}
					else if(_collectionBracketFirstLegBySecondLegGuid.ContainsKey(order.GuidFromClient))
					{
						// A gateway or FCM rejection of any second leg marks every parked leg of
						// the chain RejectedByGateway on the client side.
						if(order.State == OrderState.RejectedByGateway || order.State == OrderState.RejectedByFCM)
						{
							Guid firstLegOrderGuid = _collectionBracketFirstLegBySecondLegGuid[order.GuidFromClient];
							IOrderChain chain = _collectionBracketOrderChainRootsByGuid[firstLegOrderGuid];
							IEnumerable<IOrder> placedChainOrder = chain.GetAllOrdersList();
							foreach (IOrder secondLegOrder in placedChainOrder)
							{
								secondLegOrder.UpdateClientOnlyOrderState(OrderState.RejectedByGateway);
							}

							bracketOrderChanged(chain);
						}
						else
						{
							// Other second leg updates are inspected only for new ModifyRejected
							// transactions.
							updateModifiedTransaction(order);
						}
					}
				}
			}
		}

		/// <summary>
		/// Updates the second leg price.
		/// </summary>
		/// <param name="trailingPrice">The trailing price.</param>
		public void UpdateSecondLegPrice(IEnumerable<GatewayTrailingPrice> trailingPrice)
		{
			if (!trailingPrice.IsNullOrEmpty())
			{
				foreach (GatewayTrailingPrice price in trailingPrice)
				{
					// Trailing prices are matched by first leg GUID; prices for unknown orders are
					// skipped.
					if (_collectionBracketOrderChainRootsByGuid.ContainsKey(price.GuidFromClient))
					{
						updateBracketOrder(price);
					}
				}
			}
		}

		/// <summary>
		/// Converts to market.
		/// </summary>
		/// <param name="newGuid">The new guid.</param>
		/// <param name="oldGuid">The old guid.</param>
		public void ConvertToMarket(Guid newGuid, Guid oldGuid)
		{
			// Re-keys a bracket from oldGuid to newGuid: the same FirstLeg object is renamed and
			// turned into a Market order, and the parked legs move to a new root under the new
			// GUID. An unknown oldGuid does nothing.
			if (_collectionBracketOrders.ContainsKey(oldGuid))
			{
				FirstLeg firstLeg = _collectionBracketOrders[oldGuid];
				firstLeg.GuidFromClient = newGuid;
				firstLeg.Type = OrderType.Market;
				var secondLegs = _collectionBracketOrderChainRootsByGuid[oldGuid].GetAllOrdersList();
				IOrderChain chain = new CompoundChain(firstLeg.GuidFromClient, CompoundItemType.And);
				foreach (var secondLeg in secondLegs)
				{
					// The existing chain items are reused, so the parked legs keep their objects
					// and GUIDs.
					chain.AddOrReplace(secondLeg.OrderChain);
				}
				_collectionBracketOrderChainRootsByGuid.Add(firstLeg.GuidFromClient, chain);
				_collectionBracketOrders.Add(firstLeg.GuidFromClient, firstLeg);
				// The matching keys are copied with ToList before their values are reassigned, so
				// the query is not enumerating the dictionary it writes to.
				foreach (Guid legGuid in _collectionBracketFirstLegBySecondLegGuid.Where(pair => pair.Value == oldGuid).Select(pair => pair.Key).ToList())
				{
					_collectionBracketFirstLegBySecondLegGuid[legGuid] = newGuid;
				}
				IList<Guid> placedChainOrder;
				// Placed legs move to the new key, so later fills of the converted order still
				// find and enlarge them.
				if (_collectionBracketPlacedOrderByFirstLegGuid.TryGetValue(oldGuid, out placedChainOrder))
				{
					_collectionBracketPlacedOrderByFirstLegGuid.Remove(oldGuid);
					_collectionBracketPlacedOrderByFirstLegGuid[newGuid] = placedChainOrder;
				}
				// The event carries the new chain; the old entries are dropped only afterwards.
				bracketOrderChanged(chain);
				
				_collectionBracketOrderChainRootsByGuid.Remove(oldGuid);
				_collectionBracketOrders.Remove(oldGuid);
			}
		}

		/// <summary>
		/// Gets the bracket order chain.
		/// </summary>
		/// <param name="guidFromClient">The GUID from client of the main chain item.</param>
		public IEnumerable<IOrder> GetSecondLegs(Guid guidFromClient)
		{
			// Returns the parked client-only legs, not the placed orders; an unknown GUID yields
			// an empty list.
			if (_collectionBracketOrderChainRootsByGuid.ContainsKey(guidFromClient))
			{
				return _collectionBracketOrderChainRootsByGuid[guidFromClient].GetAllOrdersList();
			}
			
			return new List<IOrder>(0);
		}
		/// <summary>
		/// Gets the first leg identifier.
		/// </summary>
		/// <param name="guidFromClient">The unique identifier.</param>
		public Guid GetFirstLegId(Guid guidFromClient)
		{
			// Works for both parked and placed leg GUIDs; after CancelSecondLegsOrder the mappings
			// are gone and Guid.Empty is returned.
			if (_collectionBracketFirstLegBySecondLegGuid.ContainsKey(guidFromClient))
			{
				return _collectionBracketFirstLegBySecondLegGuid[guidFromClient];
			}
			return Guid.Empty;
		}

		/// <summary>
		/// Gets the placed order in Bracket order chain.
		/// </summary>
		/// <param name="guidFromClient">The unique identifier of the first leg.</param>
		public IEnumerable<Guid> GetPlacedOrderId(Guid guidFromClient)
		{
			IList<Guid> placedChainOrder;
			if (_collectionBracketPlacedOrderByFirstLegGuid.TryGetValue(guidFromClient, out placedChainOrder))
			{
				// Returns the live list that later placements keep appending to.
				return placedChainOrder;
			}
			
			return new List<Guid>();
		}
		
		/// <summary>
		/// Cancels the second legs order.
		/// </summary>
		/// <param name="guidFromClient">The unique identifier.</param>
		public void CancelSecondLegsOrder(Guid guidFromClient)
		{
			// Marks the parked legs Cancelled (unless they already are) before unregistering. The
			// GUID must name a registered bracket, because the indexer below throws otherwise.
			cancelSecondLegsOrder(guidFromClient);
			IOrderChain chain = _collectionBracketOrderChainRootsByGuid[guidFromClient];
			IEnumerable<IOrder> placedChainOrder = _collectionBracketOrderChainRootsByGuid[guidFromClient].GetAllOrdersList();
			foreach (IOrder secondLeg in placedChainOrder)
			{
				// Unmapping parked and placed legs stops UpdateBracketOrders from routing their
				// later updates here.
				_collectionBracketFirstLegBySecondLegGuid.Remove(secondLeg.GuidFromClient);
			}
			IList<Guid> placedLegGuids;
			if (_collectionBracketPlacedOrderByFirstLegGuid.TryGetValue(guidFromClient, out placedLegGuids))
			{
				foreach (Guid placedLegGuid in placedLegGuids)
				{
					_collectionBracketFirstLegBySecondLegGuid.Remove(placedLegGuid);
				}
			}

			// The placed GUID list stays in its dictionary; only the chain and FirstLeg are
			// dropped.
			_collectionBracketOrderChainRootsByGuid.Remove(guidFromClient);
			_collectionBracketOrders.Remove(guidFromClient);
			
			// Subscribers may be notified twice for one cancel: once from cancelSecondLegsOrder
			// and once here.
			bracketOrderChanged(chain);
		}

		public void cancelSecondLegsOrder(Guid guidFromClient)
		{
			// Skips a missing chain or one whose legs are all Cancelled already, so repeated calls
			// raise no duplicate event.
			if(isSecondsLegCancelled(guidFromClient)) return;
			IOrderChain chain = _collectionBracketOrderChainRootsByGuid[guidFromClient];
			IEnumerable<IOrder> placedChainOrder = _collectionBracketOrderChainRootsByGuid[guidFromClient].GetAllOrdersList();
			// Only the client-side state of the parked legs changes; no message goes to the
			// gateway and the registrations stay.
			foreach (IOrder secondLeg in placedChainOrder)
			{
				secondLeg.UpdateClientOnlyOrderState(OrderState.Cancelled);
			}

			bracketOrderChanged(chain);
		}
		#endregion Public Methods

		#region Private Methods
		/// <summary>
		/// Creates the order for the order chain which represent the building part of the bracket.
		/// </summary>
		/// <param name="firstLeg"><see cref="IOrder"/> that has been sent to the server.</param>
		/// <param name="placeOrderMessage"><see cref="PlaceOrderMessage"/>, used to create <see cref="IOrder"/>, that is part of the order chain with <see cref="IOrder">order</see>.</param>
		/// <param name="mainChain">Represent all bracket orders: <see cref="IOrder">first leg</see>, <see cref="IOrder">target</see> leg, <see cref="IOrder">stop loss</see> leg.</param>
		private void createSecondLegOrderForOrderChain(FirstLeg firstLeg, PlaceOrderMessage placeOrderMessage, IOrderChain mainChain)
		{
			// The leg starts as a client-only order in ParkedBracketOrder state and is not sent
			// until fills arrive.
			IOrder leg = ClientSideOrderFactory.CreateClientOnlyOrder(placeOrderMessage);
			leg.UpdateClientOnlyOrderState(OrderState.ParkedBracketOrder);
			leg.OrderChain = new OrderChainItem(leg, false);
			mainChain.AddOrReplace(leg.OrderChain);
			// Add throws if the leg GUID is already mapped.
			_collectionBracketFirstLegBySecondLegGuid.Add(leg.GuidFromClient, firstLeg.GuidFromClient);
		}

		/// <summary>
		/// Changed handler attached to a placed leg whose size could not be modified when a fill
		/// arrived; it applies the accumulated fill size once the leg can take it.
		/// </summary>
		private void processPendingModificationOrderChanaged(IOrder secondLegOrder)
		{
			if (secondLegOrder == null) return;
			int notAppliedFillSize;
			// Keyed by the leg's parent chain GUID; if no size is pending there (it was consumed
			// elsewhere), the handler simply detaches.
			if (!_collectionNotAppliedFillSize.TryGetValue(secondLegOrder.OrderChain.Parent.GuidFromClient, out notAppliedFillSize))
			{
				secondLegOrder.Changed -= processPendingModificationOrderChanaged;
				return;
			}
			// While a modify request is in flight the handler stays attached and waits for the
			// next change.
			if(secondLegOrder.ModifyRequestSent) return;
			// Detached first, so each path below either re-attaches explicitly or finishes.
			secondLegOrder.Changed -= processPendingModificationOrderChanaged;
			IOrder targetLeg = secondLegOrder.GetTargetOrder();
			IOrder stopLossLeg = secondLegOrder.GetStopLossOrder();
			ScaledPrice marketPrice = InstrumentUtilities.GetMarketPrice(secondLegOrder.Symbol, secondLegOrder.Side);
			// The pair is modified only if every existing leg is working, unfilled and priced away
			// from the current market price; otherwise the pending size is placed as a new pair at
			// the old legs' prices.
			if ((targetLeg == null || (targetLeg.InWorkingState() && targetLeg.CurrentFillSize == 0 && targetLeg.PrimaryPrice.DecimalPrice != marketPrice.DecimalPrice)) && (stopLossLeg == null || (stopLossLeg.InWorkingState() && stopLossLeg.CurrentFillSize == 0 && stopLossLeg.PrimaryPrice.DecimalPrice != marketPrice.DecimalPrice)))
			{
				// A leg that still cannot be resized takes over the handler, and the pending size
				// stays stored.
				if (targetLeg != null && !targetLeg.SizeCanBeModified())
				{
					targetLeg.Changed += processPendingModificationOrderChanaged;
					return;
				}

				if (stopLossLeg != null && !stopLossLeg.SizeCanBeModified())
				{
					stopLossLeg.Changed += processPendingModificationOrderChanaged;
					return;
				}

				// The pending entry is cleared before sending; if the leg is no longer in the
				// reverse map the size is dropped.
				_collectionNotAppliedFillSize.Remove(secondLegOrder.OrderChain.Parent.GuidFromClient);
				Guid firstLegGuid;
				if (!_collectionBracketFirstLegBySecondLegGuid.TryGetValue(secondLegOrder.GuidFromClient, out firstLegGuid))
				{
					return;
				}

				FirstLeg firstLeg = _collectionBracketOrders[firstLegGuid];
				int? visibleSize = null;
				// A visible size is passed only when the target leg is an iceberg order; the stop
				// loss never gets one.
				if (targetLeg != null && targetLeg.Modifier.HasIcebergOrderFlag)
				{
					visibleSize = firstLeg.VisibleSizeTargetOrder;
				}

				AlgorithmId algorithmId = updateAlgorithmId(firstLeg);
				// Both legs receive the accumulated size and share one algorithm id.
				sendModifyPlacedBracketOrderChain(targetLeg, notAppliedFillSize, visibleSize, algorithmId);
				sendModifyPlacedBracketOrderChain(stopLossLeg, notAppliedFillSize, null, algorithmId);
				return;
			}
			_collectionNotAppliedFillSize.Remove(secondLegOrder.OrderChain.Parent.GuidFromClient);
			// Reached when a leg is filled, not working or at market: the stored size becomes a
			// fresh pair instead of a modification.
			placeBracketOrderChainByOldChain(secondLegOrder, notAppliedFillSize);
		}

		/// <summary>
		/// Handles one fill price group of a first leg: it enlarges a matching placed pair or
		/// places a new one; nothing happens once the parked legs are cancelled.
		/// </summary>
		private void placeBracketOrderChainByFill(decimal fillPrice, int fillSize, Guid firstLegGuid)
		{
		    if(isSecondsLegCancelled(firstLegGuid)) return;
			IEnumerable<IOrder> secondLegOrders = _collectionBracketOrderChainRootsByGuid[firstLegGuid].GetAllOrdersList();
			FirstLeg firstLeg = _collectionBracketOrders[firstLegGuid];
			IOrder targetLeg = secondLegOrders.GetTargetOrder();
			IOrder stopLossLeg = secondLegOrders.GetStopLossOrder();
			// The fill price is the reference. For a fill at 100.00 with target distance 0.50 and
			// stop distance 0.25, a Sell target is 100.50 and a Sell stop 99.75; Buy legs mirror
			// these to 99.50 and 100.25.
			ScaledPrice targetPrice = ScaledPrice.CreateScaledPriceSafe(fillPrice);
			ScaledPrice targetLimitPrice = targetLeg == null ? null : targetLeg.Side == OrderSide.Buy ? targetPrice - firstLeg.DistanceTargetOrder : targetPrice + firstLeg.DistanceTargetOrder;
			ScaledPrice stopLossPrice = stopLossLeg == null ? null : stopLossLeg.Side == OrderSide.Buy ? targetPrice + firstLeg.DistanceStopLossOrder : targetPrice - firstLeg.DistanceStopLossOrder;
			IList<Guid> placedChainOrder;
			// Created here so the search below always has a list and later placements share it.
			if (!_collectionBracketPlacedOrderByFirstLegGuid.TryGetValue(firstLeg.GuidFromClient, out placedChainOrder))
			{
				placedChainOrder = new List<Guid>(2);
				_collectionBracketPlacedOrderByFirstLegGuid.Add(firstLeg.GuidFromClient, placedChainOrder);
			}

			// Looks for a placed pair whose working, unfilled legs sit exactly at the prices this
			// fill would produce; fills at other prices get their own pair.
			foreach (Guid guid in placedChainOrder)
			{
				IOrder secondLeg = ComponentHome<IOrderManager>.GetComponent().GetOrderBiz(new OrderKey(guid, firstLeg.AccountId));
				if (secondLeg != null)
				{
					IOrder placedtargetLeg = secondLeg.GetTargetOrder(), placedstopLossLeg = secondLeg.GetStopLossOrder();
					if ((placedtargetLeg == null || targetLimitPrice == null ||
						 (placedtargetLeg.PrimaryPrice.DecimalPrice == targetLimitPrice.DecimalPrice &&
						  placedtargetLeg.InWorkingState() && placedtargetLeg.CurrentFillSize == 0)) &&
						(placedstopLossLeg == null || stopLossPrice == null ||
						 (placedstopLossLeg.PrimaryPrice.DecimalPrice == stopLossPrice.DecimalPrice &&
						  placedstopLossLeg.InWorkingState() && placedstopLossLeg.CurrentFillSize == 0)))
					{
						// If the matching leg cannot be resized now, the fill size is added to its
						// pending entry and the handler waits; two blocked fills of 2 and 3 at one
						// price accumulate to 5.
						if (placedtargetLeg != null && !placedtargetLeg.SizeCanBeModified())
						{
							int notAppliedFillSize;
							_collectionNotAppliedFillSize.TryGetValue(placedtargetLeg.OrderChain.Parent.GuidFromClient, out notAppliedFillSize);
							notAppliedFillSize += fillSize;
							_collectionNotAppliedFillSize[placedtargetLeg.OrderChain.Parent.GuidFromClient] = notAppliedFillSize;
							placedtargetLeg.Changed += processPendingModificationOrderChanaged;
							return;
						}

						if (placedstopLossLeg != null && !placedstopLossLeg.SizeCanBeModified())
						{
							int notAppliedFillSize;
							_collectionNotAppliedFillSize.TryGetValue(placedstopLossLeg.OrderChain.Parent.GuidFromClient, out notAppliedFillSize);
							notAppliedFillSize += fillSize;
							_collectionNotAppliedFillSize[placedstopLossLeg.OrderChain.Parent.GuidFromClient] = notAppliedFillSize;
							placedstopLossLeg.Changed += processPendingModificationOrderChanaged;
							return;
						}

						// A placed entry without target or stop loss ends the search and falls
						// through to a new placement.
						if (placedtargetLeg == null && placedstopLossLeg == null)
						{
							break;
						}
						int? visibleSize = null;
						if (placedtargetLeg != null && placedtargetLeg.Modifier.HasIcebergOrderFlag)
						{
							visibleSize = firstLeg.VisibleSizeTargetOrder;
						}

						// A match is enlarged by this fill's size with modify messages, and no new
						// order is placed.
						AlgorithmId algorithmId = updateAlgorithmId(firstLeg);
						sendModifyPlacedBracketOrderChain(placedtargetLeg, fillSize, visibleSize, algorithmId);
						sendModifyPlacedBracketOrderChain(placedstopLossLeg, fillSize, null, algorithmId);
						return;
					}
				}
			}
			// No matching placed pair: new orders sized to the fill are placed at the computed
			// prices.
			placeBracketOrderChain(targetLeg, stopLossLeg, firstLeg, targetLimitPrice, stopLossPrice, fillSize);
		}

		private void placeBracketOrderChainByOldChain(IOrder order, int size)
		{
			// Reuses the current prices of the given order's legs; the order's GUID must be in the
			// reverse map, otherwise nothing is placed.
			var targetLeg = order.GetTargetOrder();
			var stopLossLeg = order.GetStopLossOrder();
			Guid firstLegGuid;
			if (!_collectionBracketFirstLegBySecondLegGuid.TryGetValue(order.GuidFromClient, out firstLegGuid))
			{
				return;
			}
			
			FirstLeg firstLeg = _collectionBracketOrders[firstLegGuid];
			placeBracketOrderChain(targetLeg, stopLossLeg, firstLeg, targetLeg != null ? targetLeg.PrimaryPrice : null, stopLossLeg != null ? stopLossLeg.PrimaryPrice : null, size);
		}

		private void placeBracketOrderChain(IOrder targetLeg, IOrder stopLossLeg, FirstLeg firstLeg, ScaledPrice targetPrice, ScaledPrice stopLossPrice, int size)
		{
			// Once any placed leg of the bracket is RejectedByGateway, no more orders are placed
			// for it.
			if (hasSecondLegRejectedOrders(firstLeg))
			{
				return;
			}
			// Missing legs give null messages, which addSecondLegOrderToOrderChain skips.
			PlaceOrderMessage targetLegPlaceMessage = targetLeg == null ? null : BracketOrderUtils.GetPlaceMessageForTargetOrder(targetLeg.AccountId, targetLeg.Symbol, size, targetLeg.Side, false, targetPrice, targetLeg.Duration, targetLeg.GoodTillDate, targetLeg.Modifier, targetLeg.VisibleSize, firstLeg.TrailingPeg, firstLeg.PlaceOrderMetrics);
			PlaceOrderMessage stopLossLegPlaceMessage = stopLossLeg == null ? null : BracketOrderUtils.GetPlaceMessageForStopLossOrder(stopLossLeg.AccountId, stopLossLeg.Symbol, size, stopLossLeg.Side, false, stopLossPrice, stopLossLeg.Duration, stopLossLeg.GoodTillDate, stopLossLeg.Type, stopLossLeg.Modifier, firstLeg.OffsetTick, stopLossLeg.TriggerQty, firstLeg.PlaceOrderMetrics);

			IList<Guid> placedChainOrder;
			if (!_collectionBracketPlacedOrderByFirstLegGuid.TryGetValue(firstLeg.GuidFromClient, out placedChainOrder))
			{
				placedChainOrder = new List<Guid>(2);
				_collectionBracketPlacedOrderByFirstLegGuid.Add(firstLeg.GuidFromClient, placedChainOrder);
			}
			// GUIDs are recorded before sending, so the new orders' updates already route back
			// through the reverse map.
			addSecondLegOrderToOrderChain(placedChainOrder, firstLeg, targetLegPlaceMessage);
			addSecondLegOrderToOrderChain(placedChainOrder, firstLeg, stopLossLegPlaceMessage);
			AlgorithmId algorithmId = updateAlgorithmId(firstLeg);
			// Two legs go out as one OrderCancelsOrder compound, so a fill of one cancels the
			// other.
			if (targetLegPlaceMessage != null && stopLossLegPlaceMessage != null) 
			{
				targetLegPlaceMessage.AlgorithmId = algorithmId;
				stopLossLegPlaceMessage.AlgorithmId = algorithmId;
				ComponentHome<IOrderManager>.GetComponent().PlaceCompoundOrder(CompoundOrderType.OrderCancelsOrder, default(Guid), new[] { targetLegPlaceMessage, stopLossLegPlaceMessage }, algorithmId);
				return;
			}
			// With a single leg it is sent as a BracketSingleLegOrder; callers supply at least one
			// leg.
			PlaceOrderMessage messageToSend = targetLegPlaceMessage ?? stopLossLegPlaceMessage;
			messageToSend.AlgorithmId = algorithmId;
			ComponentHome<IOrderManager>.GetComponent().PlaceCompoundOrder(CompoundOrderType.BracketSingleLegOrder, default(Guid), new[] { messageToSend }, algorithmId);
		}

		private bool hasSecondLegRejectedOrders(FirstLeg firstLeg)
		{
			IList<Guid> placedChainOrder;
			if (!_collectionBracketPlacedOrderByFirstLegGuid.TryGetValue(firstLeg.GuidFromClient, out placedChainOrder))
			{
				return false;
			}
			
			foreach (Guid guid in placedChainOrder)
			{
				IOrder placedChainRejectedOrder = ComponentHome<IOrderManager>.GetComponent().GetOrderBiz(new OrderKey(guid, firstLeg.AccountId));
				// Only gateway rejections block placement; FCM rejections are not counted here.
				if (placedChainRejectedOrder != null && placedChainRejectedOrder.State == OrderState.RejectedByGateway)
				{
					return true;
				}
			}
			return false;
		}

		private void addSecondLegOrderToOrderChain(IList<Guid> placedChainOrder, FirstLeg firstLeg, PlaceOrderMessage placeOrderMessage)
		{
			// Null messages mean the bracket has no such leg.
			if (placeOrderMessage == null)
			{
				return;
			}
			placedChainOrder.Add(placeOrderMessage.ActionGuid);
			_collectionBracketFirstLegBySecondLegGuid.Add(placeOrderMessage.ActionGuid, firstLeg.GuidFromClient);
		}

		private void updateBracketOrder(GatewayTrailingPrice trailingPrice)
		{
			FirstLeg firstLeg = _collectionBracketOrders[trailingPrice.GuidFromClient];
			// Limit first legs follow the trailing limit price; other types follow the trailing
			// stop price.
			ScaledPrice trailingFirstLegPrice = firstLeg.Type == OrderType.Limit ? trailingPrice.TrailingLimitPrice : trailingPrice.TrailingStopPrice;
			updateBracketOrderPrice(trailingPrice.GuidFromClient, trailingFirstLegPrice);
			bracketOrderChanged(_collectionBracketOrderChainRootsByGuid[trailingPrice.GuidFromClient]);
		}
		
		private void updateBracketOrder(IOrder order)
		{
			// Sizes are synced first, passing total size and unfilled remainder; a size of 10 with
			// 4 filled gives parked legs 6 when the size changed.
			updateBracketOrderSize(order.GuidFromClient, order.Size, order.Size - order.CurrentFillSize);
			// In a final state, remaining fills are still turned into second legs before the
			// parked legs are cancelled, unless a market conversion is pending.
			if (order.State == OrderState.RejectedByGateway ||
				order.State == OrderState.RejectedByFCM ||
				order.State == OrderState.Expired ||
				order.State == OrderState.Cancelled ||
				order.State == OrderState.Busted ||
				order.State == OrderState.Filled)
			{
				updateTransaction(order);
			    removeBracketOrders(order.GuidFromClient, order.AccountId);
			}
			else
			{
				// Order types not listed keep a zero price.
				ScaledPrice price = new ScaledPrice(DecimalPriceScale.None, 0);
				switch (order.Type)
				{
					case OrderType.Limit:
						price = order.LimitPrice;
						break;
					case OrderType.Stop:
					case OrderType.StopLimit:
						price = order.StopPrice;
						break;
					case OrderType.Market:
						price = InstrumentUtilities.GetMarketPrice(order.Symbol, order.Side);
						break;
				}

				updateBracketOrderPrice(order.GuidFromClient, price);
				// Parked prices are updated before fills are processed; placed orders take their
				// prices from the fill, not from the parked legs.
				updateTransaction(order);
				bracketOrderChanged(_collectionBracketOrderChainRootsByGuid[order.GuidFromClient]);
			}
		}

		private void updateBracketOrderPrice(Guid guidFromClient, ScaledPrice price)
		{
			FirstLeg firstLegOrder = _collectionBracketOrders[guidFromClient];
			// A null price keeps the first leg's current primary price.
			price = price ?? firstLegOrder.PrimaryPrice;
			firstLegOrder.PrimaryPrice = price;
			IEnumerable<IOrder>secondLegOrders = _collectionBracketOrderChainRootsByGuid[guidFromClient].GetAllOrdersList();
			IOrder targetLeg = secondLegOrders.GetTargetOrder();
			IOrder stopLossLeg = secondLegOrders.GetStopLossOrder();
			if (targetLeg != null)
			{
				// Buy targets sit below the reference price and sell targets above; stop losses
				// are the reverse.
				ScaledPrice primaryPrice = targetLeg.Side == OrderSide.Buy ? price - firstLegOrder.DistanceTargetOrder : price + firstLegOrder.DistanceTargetOrder;
				ScaledPrice trailOffset = targetLeg.TrailOffset;
				// Trail offsets are recomputed only for trailing legs; others keep their current
				// offset.
				if (targetLeg.Modifier.HasTrailingPriceFlag)
				{
					trailOffset = InstrumentUtilities.GetTrailLimitOffset(targetLeg.Symbol, targetLeg.Side, primaryPrice.DecimalPrice, firstLegOrder.TrailingPeg);
				}

				targetLeg.ApplyClientOnlyOrder(primaryPrice, null, targetLeg.Size, trailOffset);
			}

			if (stopLossLeg != null)
			{
				ScaledPrice primaryPrice = stopLossLeg.Side == OrderSide.Buy ? price + firstLegOrder.DistanceStopLossOrder : price - firstLegOrder.DistanceStopLossOrder;
				ScaledPrice trailOffset = stopLossLeg.TrailOffset;
				if (stopLossLeg.Modifier.HasTrailingPriceFlag)
				{
					trailOffset = InstrumentUtilities.GetTrailStopOffset(stopLossLeg.Symbol, stopLossLeg.Side, primaryPrice.DecimalPrice);
				}
				// Stop-limit legs derive their limit from the first leg's offset ticks; other stop
				// legs have no limit price.
				ScaledPrice limitPrice = stopLossLeg.Type == OrderType.StopLimit ? BracketOrderUtils.GetStopLimitPrice(firstLegOrder.Symbol, firstLegOrder.OffsetTick, primaryPrice, stopLossLeg.Side) : null;
				stopLossLeg.ApplyClientOnlyOrder(limitPrice, primaryPrice, stopLossLeg.Size, trailOffset);
			}
		}

		private void updateBracketOrderSize(Guid guidFromClient, int size, int unfilledSize)
		{
			FirstLeg firstLegOrder = _collectionBracketOrders[guidFromClient];
			bool isChanged = false;
			IEnumerable<IOrder> secondLegOrders = _collectionBracketOrderChainRootsByGuid[guidFromClient].GetAllOrdersList();
			IOrder targetLeg = secondLegOrders.GetTargetOrder();
			IOrder stopLossLeg = secondLegOrders.GetStopLossOrder();
			// Parked legs are resized only when the first leg's total size changes; a fill alone
			// leaves them untouched.
			if (firstLegOrder.Size != size)
			{
				firstLegOrder.Size = size;
				isChanged = true;
			}
			if (isChanged)
			{
				if (targetLeg != null && unfilledSize != targetLeg.Size)
				{
					targetLeg.ApplyClientOnlyOrder(targetLeg.LimitPrice, null, unfilledSize, targetLeg.TrailOffset);
				}

				if (stopLossLeg != null && unfilledSize != stopLossLeg.Size)																																										
				{
					stopLossLeg.ApplyClientOnlyOrder(stopLossLeg.LimitPrice, stopLossLeg.StopPrice, unfilledSize, stopLossLeg.TrailOffset);
				}
			}
		}

		private void updateTransaction(IOrder order)
		{
			IOrderInternal orderInternal = (IOrderInternal)order;
			if (orderInternal.Transactions.IsNullOrEmpty())
			{
				return;
			}
			// Only Fill transactions not seen before are used, and they are recorded before any
			// placement so repeated updates skip them.
			var transactions = orderInternal.Transactions.Where(tran => tran.Type == OrderTransactionType.Fill && !_collectionBracketOrderTransaction.ContainsKey(tran.TransactionId)).ToList();
			foreach (Transaction.ITransaction tran in transactions)
			{
				_collectionBracketOrderTransaction.Add(tran.TransactionId, tran);
			}
			// Fills are summed per price: 3 at 100, 2 at 100 and 1 at 101 give 5 at 100 and 1 at
			// 101, two placement calls.
			var notAppliedTransactions = transactions.GroupBy(tran => tran.FillPrice.DecimalPrice).Select(group => new { DecimalPrice = group.Key, FillSize = group.Sum(grouTran => grouTran.FillSize) }).ToList();
			foreach (var transaction in notAppliedTransactions)
			{
				placeBracketOrderChainByFill(transaction.DecimalPrice, transaction.FillSize, order.GuidFromClient);
			}
		}

		private void updateModifiedTransaction(IOrder order)
		{
			IOrderInternal orderInternal = (IOrderInternal)order;
			if (orderInternal.Transactions.IsNullOrEmpty())
			{
				return;
			}
			foreach (Transaction.ITransaction tran in orderInternal.Transactions)
			{
				// Each ModifyRejected transaction is handled once.
				if (tran.Type == OrderTransactionType.ModifyRejected && !_collectionBracketOrderTransaction.ContainsKey(tran.TransactionId))
				{
					_collectionBracketOrderTransaction.Add(tran.TransactionId, tran);
					IOrder parentOrder = ComponentHome<IOrderManager>.GetComponent().GetOrderBiz(order.UniqueIdentifier);
					if (parentOrder != null)
					{
						IOrder targetLeg = parentOrder.GetTargetOrder();
						IOrder stopLossLeg = parentOrder.GetStopLossOrder();
						// Acts only when every existing leg has left working state with an
						// exception, and (below) both legs have equal size.
						if ((targetLeg == null || (!targetLeg.InWorkingState() && targetLeg.HasException)) && (stopLossLeg == null || (!stopLossLeg.InWorkingState() && stopLossLeg.HasException)))
						{
							if (targetLeg == null || stopLossLeg == null || targetLeg.Size == stopLossLeg.Size)
							{
								// Only growth is re-placed at the old prices: a reject from size 5
								// to 8 places 3; decreases are ignored.
								int sizeBracket = tran.NewOrderSize - tran.PreviousOrderSize;
								if (sizeBracket > 0)
								{
									placeBracketOrderChainByOldChain(parentOrder, sizeBracket);
								}
							}
						}
					}
				}
			}
		}

		private void removeBracketOrders(Guid guidFromClient, int accountId)
		{
		    var orderKey = new OrderKey(guidFromClient, accountId);
            // Skipped while the order awaits market conversion, since ConvertToMarket re-keys the
            // bracket, or when the legs are already cancelled.
            if (ComponentHome<IOrderManager>.GetComponent().WaitConvertToMarket(orderKey) || isSecondsLegCancelled(guidFromClient)) return;
			IOrder secondLegOrder = ComponentHome<IOrderManager>.GetComponent().GetOrderBiz(orderKey);

			if (secondLegOrder == null)
			{
				return;
			}

			// Cancels the parked legs on the client only; placed orders are not touched here.
			cancelSecondLegsOrder(guidFromClient);
		}

		private bool isSecondsLegCancelled(Guid guidFromClient)
		{
		    IOrderChain chain;
		    if (!_collectionBracketOrderChainRootsByGuid.TryGetValue(guidFromClient, out chain))
		    {
		        // A missing chain counts as cancelled, so callers stop working on it.
		        return true;
		    }
		    IEnumerable<IOrder> placedChainOrder = chain.GetAllOrdersList();
            IOrder targetLeg = placedChainOrder.GetTargetOrder();
            IOrder stopLossLeg = placedChainOrder.GetStopLossOrder();
		    // A chain without legs also counts as cancelled.
		    return (targetLeg == null || targetLeg.State == OrderState.Cancelled) && (stopLossLeg == null || stopLossLeg.State == OrderState.Cancelled);
		}

		private void sendModifyPlacedBracketOrderChain(IOrder secondLegOrder, int size, int? modifiedVisibleSize, AlgorithmId algorithmId)
		{
			// A null leg sends nothing, which lets callers pass both legs unchecked.
			if (secondLegOrder != null)
			{
				ModifyOrderMessage modifyOrderMessage = BracketOrderUtils.GetModifyBracketOrderMessage(secondLegOrder, size, modifiedVisibleSize);
				modifyOrderMessage.AlgorithmId = algorithmId;
				ComponentHome<IOrderManager>.GetComponent().SendOrderAction(modifyOrderMessage);
			}
		}
		
		private AlgorithmId updateAlgorithmId(FirstLeg firstLeg)
		{
			// The id is cached on the first leg, so every order of the bracket shares it.
			var algorithmId = firstLeg.AlgorithmId ?? createAlgorithmIdFor(firstLeg);
			if (algorithmId.IsDescription)
			{
				// A description is resolved to an id through the engine; if that yields nothing,
				// the description is cached and resolution is retried on the next call.
				string resolvedAlgorithmId = _algorithmIdEngine.GetAlgorithmId(algorithmId.Id);
				if (!string.IsNullOrEmpty(resolvedAlgorithmId))
				{
					algorithmId = AlgorithmId.CreateQuareviaGeneratedAlgorithmId(resolvedAlgorithmId);
				}
			}
			firstLeg.AlgorithmId = algorithmId;
			return algorithmId;
		}
		
		private static AlgorithmId createAlgorithmIdFor(FirstLeg firstLeg)
		{
			ContractEnablement enablement = ComponentHome<IOrderEnablementProvider>.GetComponent().GetContractEnablement(firstLeg.AccountId, firstLeg.Symbol);
			// Contracts requiring algorithm flagging get the default bracket description; others
			// get AlgorithmId.Empty.
			return enablement.IsAlgorithmFlaggingRequired
				? AlgorithmId.CreateQuareviaGeneratedAlgorithmDescription(AlgorithmIdEngine.BracketDefaultAlgorithmDescription)
				: AlgorithmId.Empty;
		}

		private void bracketOrderChanged(IOrderChain chain)
		{
			if (BracketOrderChanged != null)
			{
				BracketOrderChanged(chain);
			}
		}
		#endregion Private Methods
	}
}
