/*
 * Holds the client-side state of one order. The order is built either from the client's place
 * request or from a gateway order status, and is then kept current by gateway status and
 * trailing-price updates. ApplyOrder overwrites the order's fields only when
 * gatewayDataIsMoreRecent judges the update newer. It always merges the update's transactions into
 * a dictionary and raises Changed. Modify, cancel, activate and chain-modify requests pass through
 * UpdateState methods, which check the matching Can property and set a request flag. A non-query
 * gateway update or a rejected action clears those flags, while StartAction and RejectAction save
 * and restore the state around a pending action identified by a Guid.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction;
using QUAREVIA.Trader.DataAccess.SessionManager;
using QUAREVIA.Trader.Domain.OrderRouting.Order.Chain;
using QUAREVIA.Trader.Domain.OrderRouting.Transaction;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
    internal sealed class OrderImpl : IOrderInternal
    {
        #region Constant fields

        /// <summary>
        /// isOrderFromCAST compares this name, ignoring case, with NameFromClient; a match makes
        /// CanBeModified and CanBeCancelled return false.
        /// </summary>
        private const string _castOrderUEName = "CAST";
        /// <summary>
        /// Sentinel meaning "size not changed", equal to int.MinValue so no valid size can collide
        /// with it. UpdateStateModify skips its size check for it, and ModifyRequestNewSize returns
        /// it when no modify is pending.
        /// </summary>
        private const int NO_MODIFIED_SIZE = -2147483648;

        #endregion

        #region Fields

        private OrderKey _orderKey;
        private string _nameFromClient;
        private OrderType _type;
        private OrderModifier _modifier;
        private OrderState _state;
        /// <summary>
        /// State to restore if the action held in _orderAction is rejected; StartAction sets it,
        /// and so does every non-query gateway update.
        /// </summary>
        private OrderState _savedState;
        /// <summary>
        /// Guid of the action awaiting a gateway answer, or Guid.Empty when none. RejectAction acts
        /// only when its argument equals this value.
        /// </summary>
        private Guid _orderAction;
        private OrderSide _side;
        private int _size;

        private ScaledPrice _stopPrice;
        private ScaledPrice _limitPrice;
        private OrderDuration _duration;
        private DateTime _goodTillDate;
        private string _symbol;
        private int _accountId;

        private int _sourceSystemID;
        private string _sourceUserID;

        private DateTime _placedOrderTimeFromClient;
        private DateTime _firstTransactionTimeFromGW;
        private DateTime _lastTransactionTimeFromGW;

        private int _currentFillSize;
        private int _currentFillCount;
        private ScaledPrice _averageFillPrice;

        private bool _hasException;

        private DateTime _timeForActivateAtOrder;

        private DateTime _firstBusinessDay;
        private DateTime _lastBusinessDay;

        private ScaledPrice _trailOffset;

        private TrailingPeg _trailingPeg;
        private DateTime _lastTrailing;
        private ScaledPrice _trailStpPrice;
        private ScaledPrice _trailLmtPrice;

        private int _triggerQty;
        private int _visibleSize;

        /// <summary>
        /// Transactions of this order keyed by transaction id plus account id. updateTransactions
        /// fills it, and gatewayDataIsMoreRecent reads the highest applied transaction id from it.
        /// </summary>
        private readonly IDictionary<TransactionKey, ITransaction> _transactionsByKey = new Dictionary<TransactionKey, ITransaction>();

        /// <summary>
        /// Parameters of the outstanding modify; null when none is pending, which the ModifyRequest
        /// getters report as the size sentinel or null prices.
        /// </summary>
        private ModifiedOrderParameters _requestedModifiedOrderParameters;
        /// <summary>
        /// Stays empty for an order built from a place request until a newer gateway status
        /// supplies it.
        /// </summary>
        private GatewayId _originalIdFromGateway = GatewayId.Empty;
        private GatewayId _newIDFromGW = GatewayId.Empty;
        private string _iDFromExchange = string.Empty;

        /// <summary>
        /// Defaults to true; only the two-argument constructor can set it false, and while it is
        /// false ApplyClientSideOrder may rewrite prices and size.
        /// </summary>
        private readonly bool _sent = true;

        #endregion

        /// <summary>
        /// Assigning a chain raises Changed, so listeners learn when the order joins or leaves a
        /// compound chain.
        /// </summary>
        public IOrderChain OrderChain
        {
            get
            {
                return _compoundChain;
            }
            set
            {
                _compoundChain = value;
                onChanged();
            }
        }

        #region Ctors

        /// <summary>
        /// Builds an order from the client's place request before any gateway answer; _state is not
        /// assigned here, and the gateway-only fields keep their defaults.
        /// </summary>
        public OrderImpl(PlaceOrderMessage placeOrder)
        {
            IsLegOfSyntheticOrder = false;

            if (placeOrder == null)
            {
                throw new ArgumentNullException("placeOrder", "Trying to construct an OrderBiz with a null placeOrder.");
            }

            // The action guid also serves as the order guid in the key, so GuidFromClient equals
            // the request's ActionGuid until a gateway update rebuilds the key.
            _orderKey = new OrderKey(placeOrder.ActionGuid, placeOrder.AccountId);
            // The place is the order's action until the gateway answers it; its reject rolls back to None.
            _orderAction = placeOrder.ActionGuid;
            _nameFromClient = placeOrder.OrderName;
            _type = placeOrder.Type;
            _modifier = placeOrder.Modifier;
            _side = placeOrder.Side;
            _size = placeOrder.Size;
            _placedOrderTimeFromClient = placeOrder.OrderTime;
            _stopPrice = placeOrder.StopPrice;
            _limitPrice = placeOrder.LimitPrice;
            _trailOffset = placeOrder.TrailOffset;
            _trailingPeg = placeOrder.TrailingPeg;
            _duration = placeOrder.Duration;
            _goodTillDate = placeOrder.GoodTillDate;
            _symbol = placeOrder.Symbol;
            _accountId = placeOrder.AccountId;
            Synthetic = placeOrder.Synthetic;

            ManualOrder = placeOrder.ManualOrder;
            _triggerQty = placeOrder.TriggerQty;
            this.Comment = placeOrder.GetOrderComment();
            // Visible size is capped at the order size: Size 10 with VisibleSize 25 gives 10,
            // while Size 10 with VisibleSize 4 gives 4.
            _visibleSize = placeOrder.Size < placeOrder.VisibleSize ? placeOrder.Size : placeOrder.VisibleSize;

            // The source user comes from the current session rather than the message; a null user
            // name is stored as an empty string.
            var sessionManager = ComponentHome<ISessionManager>.GetComponent();
            var userName = sessionManager.UserName;
            _sourceUserID = userName ?? string.Empty;
        }

        /// <summary>
        /// Builds an order from a gateway status. LastTransactionTimeFromGateway is still
        /// DateTime.MinValue at this point, so gatewayDataIsMoreRecent returns true and every field
        /// is copied from the status.
        /// </summary>
        public OrderImpl(GatewayOrderStatus orderEvent)
        {
            IsLegOfSyntheticOrder = false;
            if (orderEvent == null)
            {
                throw new ArgumentNullException("orderEvent", "Trying to construct an OrderBiz with a null orderEvent.");
            }

            ApplyOrder(orderEvent, false);
        }

        /// <summary>
        /// Runs the place-request constructor first, then records whether the order was sent and
        /// marks it InClientOnly.
        /// </summary>
        public OrderImpl(PlaceOrderMessage placeOrder, bool sent) : this(placeOrder)
        {
            this._sent = sent;
            _state = OrderState.InClientOnly;
        }

        #endregion

        #region IOrder Members

        #region Simple get props

        public Guid GuidFromClient
        {
            get { return _orderKey.OrderGuid; }
        }

        public GatewayId OriginalIdFromGateway
        {
            get { return _originalIdFromGateway; }
        }

        public GatewayId NewIdFromGateway
        {
            get { return _newIDFromGW; }
        }

        public string IdFromExchange
        {
            get { return _iDFromExchange; }
        }

        public string NameFromClient
        {
            get { return _nameFromClient; }
        }

        public OrderType Type
        {
            get { return _type; }
        }

        public OrderModifier Modifier
        {
            get { return _modifier; }
        }

        public OrderState State
        {
            get { return _state; }
            set { _state = value; }
        }

        public DateTime TimeForActivateAtOrder
        {
            get { return _timeForActivateAtOrder; }
        }

        public OrderSide Side
        {
            get { return _side; }
        }

        public int Size
        {
            get { return _size; }
        }

        public ScaledPrice StopPrice
        {
            get { return _stopPrice; }
        }

        public ScaledPrice LimitPrice
        {
            get { return _limitPrice; }
        }

        public ScaledPrice TrailOffset
        {
            get { return _trailOffset; }
        }

        public TrailingPeg TrailingPeg
        {
            get { return _trailingPeg; }
        }

        public ScaledPrice TrailStpPrice
        {
            get { return _trailStpPrice; }
        }

        public ScaledPrice TrailLmtPrice
        {
            get { return _trailLmtPrice; }
        }

        public DateTime LastTrailing
        {
            get { return _lastTrailing; }
        }

        public int TriggerQty
        {
            get { return _triggerQty; }
        }

        public int VisibleSize
        {
            get { return _visibleSize; }
        }

        public OrderDuration Duration
        {
            get { return _duration; }
        }

        public DateTime GoodTillDate
        {
            get { return _goodTillDate; }
        }

        public string Symbol
        {
            get { return _symbol; }
        }

        public int AccountId
        {
            get { return _accountId; }
        }

        public int SourceSystemId
        {
            get { return _sourceSystemID; }
        }

        public string SourceUserId
        {
            get { return _sourceUserID; }
        }

        public DateTime PlacedOrderTimeFromClient
        {
            get { return _placedOrderTimeFromClient; }
        }

        public DateTime FirstTransactionTimeFromGateway
        {
            get { return _firstTransactionTimeFromGW; }
        }

        public DateTime LastTransactionTimeFromGateway
        {
            get { return _lastTransactionTimeFromGW; }
        }

        public int CurrentFillSize
        {
            get { return _currentFillSize; }
        }

        public int CurrentFillCount
        {
            get { return _currentFillCount; }
        }

        public ScaledPrice AverageFillPrice
        {
            get { return _averageFillPrice; }
        }

        public bool HasException
        {
            get { return _hasException; }
        }

        public DateTime FirstBusinessDay
        {
            get { return _firstBusinessDay; }
        }

        public DateTime LastBusinessDay
        {
            get { return _lastBusinessDay; }
        }

        public bool Synthetic { get; private set; }

        public bool ManualOrder { get; private set; }

        public bool IsLegOfSyntheticOrder { get; private set; }

        #endregion

        #region Extended properties

        public bool ModifyRequestSent { get; private set; }

        public bool CancelRequestSent { get; private set; }

        public bool ActivateRequestSent { get; private set; }

        public bool ModifyCompoundChainRequestSent { get; private set; }

        /// <summary>
        /// Returns NO_MODIFIED_SIZE when no modify is pending. A pending modify that kept the size
        /// also returns that sentinel, because it is stored as passed.
        /// </summary>
        public int ModifyRequestNewSize
        {
            get
            {
                if (_requestedModifiedOrderParameters == null)
                {
                    return NO_MODIFIED_SIZE;
                }
                return _requestedModifiedOrderParameters.ModifyRequestNewSize;
            }
        }

        public ScaledPrice ModifyRequestNewStopPrice
        {
            get
            {
                if (_requestedModifiedOrderParameters == null)
                {
                    return null;
                }
                return _requestedModifiedOrderParameters.ModifyRequestNewStopPrice;
            }
        }

        public ScaledPrice ModifyRequestNewLimitPrice
        {
            get
            {
                if (_requestedModifiedOrderParameters == null)
                {
                    return null;
                }
                return _requestedModifiedOrderParameters.ModifyRequestNewLimitPrice;
            }
        }

        public ScaledPrice ModifyRequestNewTrailOffset
        {
            get
            {
                if (_requestedModifiedOrderParameters == null)
                {
                    return null;
                }

                return _requestedModifiedOrderParameters.ModifyRequestNewOffset;
            }
        }

        public bool Sent
        {
            get { return _sent; }
        }

        #endregion

        #region Aggregation

        public OrderKey UniqueIdentifier
        {
            get { return _orderKey; }
        }

        public IEnumerable<ITransaction> Transactions
        {
            get { return _transactionsByKey.Values; }
        }

        #endregion
        #endregion

        #region Properties

        /// <summary>
        /// A modify is allowed only for an InOrderBook order with no modify pending that is not a
        /// CAST order. The first item (position 0) of an OPO compound is also refused; for that
        /// check the chain's parent is cast to CompoundChain.
        /// </summary>
        public bool CanBeModified
        {
            get
            {
                if (ModifyRequestSent)
                {
                    return false;
                }

                if (State != OrderState.InOrderBook)
                {
                    return false;
                }

                if (OrderChain != null)
                {
                    var compoundChain = (CompoundChain) OrderChain.Parent;
                    if (compoundChain.Type == CompoundItemType.OPOCompound && OrderChain.Position == 0)
                    {
                        return false;
                    }
                }

                if (isOrderFromCAST())
                    return false;

                return true;
            }
        }

        /// <summary>
        /// A cancel is allowed from any of the six listed resting or parked states, provided no
        /// cancel is pending and the order is not a CAST order.
        /// </summary>
        public bool CanBeCancelled
        {
            get
            {
                if (CancelRequestSent)
                {
                    return false;
                }

                if (State != OrderState.InOrderBook
                    && State != OrderState.ActiveAt
                    && State != OrderState.ParkedByGateway
                    && State != OrderState.Contingent
                    && State != OrderState.ParkedBracketOrder
                    && State != OrderState.LiffeDisconnect)
                {
                    return false;
                }

                if (isOrderFromCAST())
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Only a ParkedByGateway order with no activation pending can be activated.
        /// </summary>
        public bool CanBeActivated
        {
            get
            {
                if (ActivateRequestSent)
                {
                    return false;
                }

                return State == OrderState.ParkedByGateway;
            }
        }

        /// <summary>
        /// Chain changes are blocked while a chain modify is pending, or while the chain or its
        /// parent is PendingComplete. Otherwise they need a working order that is not in None,
        /// InModify, InTransit or InCancel.
        /// </summary>
        public bool CanOrderChainBeChanged
        {
            get
            {
                if (ModifyCompoundChainRequestSent)
                    return false;

                if (OrderChain != null)
                {
                    if (OrderChain.State == CompoundItemState.PendingComplete || OrderChain.Parent.State == CompoundItemState.PendingComplete)
                        return false;
                }

                return this.IsWorkingOrder()
                       && (State != OrderState.None
                       && State != OrderState.InModify
                       && State != OrderState.InTransit
                       && State != OrderState.InCancel);
            }
        }

        /// <summary>
        /// Limit orders report the limit price, and Stop and StopLimit orders report the stop
        /// price, so a StopLimit never yields its limit here. Every other type yields null.
        /// </summary>
        public ScaledPrice PrimaryPrice
        {
            get
            {
                ScaledPrice result = null;

                if (Type == OrderType.Limit)
                {
                    result = LimitPrice;
                }
                else if (Type == OrderType.Stop || Type == OrderType.StopLimit)
                {
                    result = StopPrice;
                }
                return result;
            }
        }

        public string Comment { get; private set; }

        public GatewayOrderStatusMessage LatestOrderStatusFromGateway { get; private set; }

        #endregion

        #region IOrderInternal Members

        #region Events

        public event Action<IOrder> Changed;

        #endregion

        #endregion

        #region Overrides

        /// <summary>
        /// Equality compares the full key (order guid plus account), while the hash uses only the
        /// guid. Equal orders share a guid, so their hash codes match.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is OrderImpl)) return false;
            var orderBiz = (OrderImpl)obj;
            return Object.Equals(UniqueIdentifier, orderBiz.UniqueIdentifier);
        }

        public override int GetHashCode()
        {
            return GuidFromClient.GetHashCode();
        }

        #endregion

        #region IOrderInternal Members

        /// <summary>
        /// The last gateway status whose fields were copied; the next update calls
        /// CheckChangesInOrderStateSince with it to detect changes beyond the state value.
        /// </summary>
        private GatewayOrderStatus _lastAppliedGWOrderStatus;

        // ReSharper disable once CyclomaticComplexity
        public bool ApplyOrder(GatewayOrderStatus orderUpdate, bool isOrderFromQueryResponse)
        {
            // Applies one gateway status and returns whether the order state changed. A null
            // status throws before anything is touched.
            if (orderUpdate == null)
            {
                throw new ArgumentException("Calling ApplyOrder with a null GatewayOrderStatus.", "orderUpdate");
            }

            // This is recorded from every update, including stale ones whose fields are skipped
            // below.
            LatestOrderStatusFromGateway = orderUpdate.OriginalOrderStatusFromGateway;

            var stateChanged = false;
            // The order's fields are overwritten only for a newer update; a stale one still goes
            // through flag clearing, transaction merging and Changed.
            if (gatewayDataIsMoreRecent(orderUpdate))
            {
                if (_state != orderUpdate.State)
                    stateChanged = true;
                // stateChanged ends up true if the state value differs or the status itself
                // reports changes since the last applied status.
                stateChanged |= orderUpdate.CheckChangesInOrderStateSince(_lastAppliedGWOrderStatus);

                _lastAppliedGWOrderStatus = orderUpdate;
                // The key is rebuilt from the gateway's guid and account, replacing the key made
                // from the place request's action guid.
                _orderKey = new OrderKey(orderUpdate.GuidFromClient, orderUpdate.AccountID);
                _originalIdFromGateway = orderUpdate.OriginalIDFromGW;
                _newIDFromGW = orderUpdate.NewIDFromGW;
                _iDFromExchange = orderUpdate.IDFromExchange;
                _nameFromClient = orderUpdate.NameFromClient;
                _type = orderUpdate.Type;
                _modifier = orderUpdate.Modifier;
                _state = orderUpdate.State;
                // Taking the gateway's state ends any pending action, so a later RejectAction for
                // it has no match.
                _savedState = _state;
                _orderAction = Guid.Empty;
                _side = orderUpdate.Side;
                _size = orderUpdate.Size;
                _stopPrice = orderUpdate.StopPrice;
                _limitPrice = orderUpdate.LimitPrice;
                _trailOffset = orderUpdate.TrailOffset;
                _trailingPeg = orderUpdate.TrailingPeg;
                _duration = orderUpdate.Duration;
                _goodTillDate = orderUpdate.GoodTillDate;
                _symbol = orderUpdate.Symbol;
                _accountId = orderUpdate.AccountID;
                _sourceSystemID = orderUpdate.SourceSystemID;
                _sourceUserID = orderUpdate.SourceUserID;
                _placedOrderTimeFromClient = orderUpdate.PlacedOrderTimeFromClient;
                _firstTransactionTimeFromGW = orderUpdate.FirstTransactionTimeFromGW;
                _lastTransactionTimeFromGW = orderUpdate.LastTransactionTimeFromGW;
                _currentFillSize = orderUpdate.CurrentFillSize;
                _currentFillCount = orderUpdate.CurrentFillCount;
                _averageFillPrice = orderUpdate.AverageFillPrice;
                _hasException = orderUpdate.HasException;
                _timeForActivateAtOrder = orderUpdate.TimeToActivate;
                _firstBusinessDay = orderUpdate.FirstBusinessDate;
                _lastBusinessDay = orderUpdate.LastBusinessDate;
                Synthetic = orderUpdate.Synthetic;
                ManualOrder = orderUpdate.ManualOrder;
                _trailStpPrice = orderUpdate.TrailStpPrice;
                _trailLmtPrice = orderUpdate.TrailLmtPrice;
                _lastTrailing = orderUpdate.LastTrailing;
                _triggerQty = orderUpdate.TriggerQty;
                _visibleSize = orderUpdate.VisibleSize;
                this.Comment = orderUpdate.Comment;
                this.IsLegOfSyntheticOrder = orderUpdate.IsLegOfSyntheticOrder;
            }

            // For an update that is not a query response, the request flags and any pending action
            // are cleared, so a new modify, cancel or activate can be requested. Query responses
            // leave them as they are.
            if (!isOrderFromQueryResponse)
            {
                clearRequestFlags();
                _savedState = _state;
                _orderAction = Guid.Empty;
            }

            // Transactions are merged even when the order's fields were judged stale.
            updateTransactions(orderUpdate, isOrderFromQueryResponse);

            OrderPerformanceTracker.TrackOrder(this);

            onChanged();

            return stateChanged;
        }

        /// <summary>
        /// Applies a trailing price update to an order whose modifier carries the trailing flag;
        /// any other order throws. The new prices overwrite the stop and limit prices, not
        /// _trailStpPrice or _trailLmtPrice, and no recency check is made.
        /// </summary>
        public void ApplyOrder(GatewayTrailingPrice gatewayTrailingPrice)
        {
            if (gatewayTrailingPrice == null)
            {
                throw new ArgumentException("Calling ApplyOrder with a null GatewayTrailingPrice.", "gatewayTrailingPrice");
            }

            if (!Modifier.HasTrailingPriceFlag)
                throw new InvalidOperationException("Order is neither Trailing Stop nor Trailing Stop/Limit");

            _lastTrailing = gatewayTrailingPrice.When;
            _stopPrice = gatewayTrailingPrice.TrailingStopPrice;
            _limitPrice = gatewayTrailingPrice.TrailingLimitPrice;

            OrderPerformanceTracker.TrackOrder(this);

            onChanged();
        }

        /// <summary>
        /// Rewrites prices and size of an order not yet sent, and silently ignores sent orders.
        /// Visible size only ever shrinks here: visible 5 with new size 3 becomes 3, and a later
        /// size of 8 keeps it at 3.
        /// </summary>
        public void ApplyClientSideOrder(ScaledPrice limitPrice, ScaledPrice stopPrice, int size, ScaledPrice trailOffset)
        {
            if (Sent)
                return;

            _stopPrice = stopPrice;
            _limitPrice = limitPrice;
            _size = size;
            _trailOffset = trailOffset;
            _visibleSize = Math.Min(_size, _visibleSize);
        }

        /// <summary>
        /// Validates a modify and records it without sending anything. It sets ModifyRequestSent
        /// and stores the new values for the ModifyRequest getters; a rejected action or a
        /// non-query gateway update clears both.
        /// </summary>
        public void UpdateStateModify(int size, ScaledPrice stopPrice, ScaledPrice limitPrice, ScaledPrice trailOffset, string orderComment)
        {
            // Check if we can modify order - OrderImpl must be in InOrderBook state
            if (!CanBeModified)
            {
                throw new ChangeOrderException("UpdateStateModify: order can not be modified");
            }

            // Check if order modified legally (we can modify stop price only if it set on original order, same with  limit price)
            if ((StopPrice == null && stopPrice != null) || (LimitPrice == null && limitPrice != null))
            {
                throw new ArgumentException("UpdateStateModify: wrong price modified");
            }

            // NO_MODIFIED_SIZE skips the check; any other new size must be at least 1.
            if (size != NO_MODIFIED_SIZE)
            {
                if (size <= 0)
                {
                    throw new ArgumentException("UpdateStateModify: zero or negative new size");
                }
            }

            // Each flag is true when that field would stay the same. A price counts as unchanged
            // when the order type does not use it, when null is passed, or when it equals the
            // current value. For example, a Limit order of size 10 given size 10, the same limit
            // and the same comment throws NotModifiedOrderException.
            bool sizeNotModified = (size == NO_MODIFIED_SIZE) || (size == Size);
            bool stopNotModified = ((Type != OrderType.Stop) && (Type != OrderType.StopLimit)) ||
                                     (stopPrice == null) || (stopPrice == StopPrice);
            bool limitNotModified = ((Type != OrderType.Limit) && (Type != OrderType.StopLimit)) ||
                                      (limitPrice == null) || (limitPrice == LimitPrice);
            bool offsetNotModified = (Modifier.HasTrailingPriceFlag == false) ||
                                       (trailOffset == null) || (trailOffset == TrailOffset);
            // String.Equals treats two nulls as equal, so a null comment on an order with no
            // comment counts as unchanged.
            bool isOrderCommentNotModified = String.Equals(orderComment, this.Comment);

            // When nothing would change, the call throws before any flag is set, so the order
            // stays modifiable.
            if (sizeNotModified && isOrderCommentNotModified && stopNotModified && limitNotModified && offsetNotModified)
            {
                throw new NotModifiedOrderException();
            }


            ModifyRequestSent = true;

            _requestedModifiedOrderParameters = new ModifiedOrderParameters(size, stopPrice, limitPrice, trailOffset, orderComment);
        }

        /// <summary>
        /// Sets CancelRequestSent, which makes CanBeCancelled false and so blocks a second cancel
        /// until the flags are cleared.
        /// </summary>
        public void UpdateStateCancel()
        {
            if (!CanBeCancelled)
            {
                throw new ChangeOrderException("UpdateStateCancel: order can not be cancelled");
            }
            CancelRequestSent = true;
        }

        public void UpdateStateActivate()
        {
            if (!CanBeActivated)
            {
                throw new ChangeOrderException("UpdateStateActivate:  order can not be activated");
            }

            ActivateRequestSent = true;
        }

        /// <summary>
        /// Unlike the other UpdateState methods, this one does not consult CanOrderChainBeChanged
        /// before setting its flag.
        /// </summary>
        public void UpdateStateModifyChain()
        {
            ModifyCompoundChainRequestSent = true;
        }

        #endregion

        #region Overrides

        public override string ToString()
        {
            return new ToStringUtility(GetType())
                .Append("OrderKey", _orderKey)
                .Append("OriginalIdFromGateway", _originalIdFromGateway)
                .Append("NewIdFromGateway", _newIDFromGW)
                .Append("IdFromExchange", _iDFromExchange)
                .Append("NameFromClient", _nameFromClient)
                .Append("Type", _type)
                .Append("State", _state)
                .Append("Side", _side)
                .Append("Size", _size)
                .Append("StopPrice", _stopPrice)
                .Append("LimitPrice", _limitPrice)
                .Append("TrailOffset", _trailOffset)
                .Append("Duration", _duration)
                .Append("GoodTillDate", _goodTillDate)
                .Append("Symbol", _symbol)
                .Append("AccountId", _accountId)
                .Append("SourceSystemId", _sourceSystemID)
                .Append("PlacedOrderTimeFromClient", _placedOrderTimeFromClient)
                .Append("FirstTransactionTimeFromGateway", _firstTransactionTimeFromGW)
                .Append("LastTransactionTimeFromGateway", _lastTransactionTimeFromGW)
                .Append("CurrentFillSize", _currentFillSize)
                .Append("CurrentFillCount", _currentFillCount)
                .Append("AverageFillPrice", _averageFillPrice)
                .Append("HasException", _hasException)
                .Append("TimeForActivateAtOrder", _timeForActivateAtOrder)
                .Append("FirstBusinessDay", _firstBusinessDay)
                .Append("LastBusinessDay", _lastBusinessDay)
                .Append("Synthetic", Synthetic)
                .Append("ManualOrder", ManualOrder)
                .Append("ModifyRequestSent", ModifyRequestSent)
                .Append("RequestedModifiedOrderParameters", _requestedModifiedOrderParameters)
                .Append("CancelRequestSent", CancelRequestSent)
                .Append("ActivateRequestSent", ActivateRequestSent)
                .ToString();
        }

        #endregion

        #region Auxiliary functions

        /// <summary>
        /// Saves the current state, records the action guid and moves the order to InModify
        /// whatever the action is. A matching RejectAction restores the saved state, and a
        /// non-query gateway update discards the action.
        /// </summary>
        public void StartAction(Guid orderActionGuid)
        {
            _savedState = _state;
            _orderAction = orderActionGuid;
            _state = OrderState.InModify;
        }

        /// <summary>
        /// Undoes only the matching action and returns false for any other guid, leaving the order
        /// untouched. If the restored state is None, the order is instead marked as having an
        /// exception and set to RejectedByGateway. The request flags are cleared and Changed is
        /// raised.
        /// </summary>
        public bool RejectAction(Guid orderActionGuid)
        {
            if (orderActionGuid == _orderAction)
            {
                this._state = _savedState;
                this._orderAction = Guid.Empty;
                if (_state == OrderState.None)
                {
                    _hasException = true;
                    _state = OrderState.RejectedByGateway;
                }
                clearRequestFlags();
                onChanged();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Immutable record of one modify request, created by UpdateStateModify and dropped by
        /// clearRequestFlags.
        /// </summary>
        private sealed class ModifiedOrderParameters
        {
            public readonly int ModifyRequestNewSize;
            public readonly ScaledPrice ModifyRequestNewStopPrice;
            public readonly ScaledPrice ModifyRequestNewLimitPrice;
            public readonly ScaledPrice ModifyRequestNewOffset;
            public readonly string ModifyRequestNewOrderComment;

            public ModifiedOrderParameters(int newSize, ScaledPrice newStopPrice, ScaledPrice newLimitPrice, ScaledPrice newOffset, string newOrderComment)
            {
                ModifyRequestNewSize = newSize;
                ModifyRequestNewStopPrice = newStopPrice;
                ModifyRequestNewLimitPrice = newLimitPrice;
                ModifyRequestNewOffset = newOffset;
                ModifyRequestNewOrderComment = newOrderComment;
            }
        }

        #endregion

        #region Auxiliary functions

        /// <summary>
        /// Resets all four request flags and discards any stored modify parameters together, so the
        /// ModifyRequest getters return the sentinel or null afterwards.
        /// </summary>
        private void clearRequestFlags()
        {
            ModifyRequestSent = false;
            _requestedModifiedOrderParameters = null;
            CancelRequestSent = false;
            ActivateRequestSent = false;
            ModifyCompoundChainRequestSent = false;
        }

        /// <summary>
        /// Invariant-culture comparison that ignores case; a null NameFromClient never matches.
        /// </summary>
        private bool isOrderFromCAST()
        {
            return string.Compare(_castOrderUEName, NameFromClient, true, CultureInfo.InvariantCulture) == 0;
        }

        /// <summary>
        /// A newer gateway timestamp wins and an older one loses. If nothing has been applied yet
        /// (MinValue), the update counts as newer. Equal timestamps fall through to the transaction
        /// ids below.
        /// </summary>
        private bool gatewayDataIsMoreRecent(GatewayOrderStatus incomingOrder)
        {
            if (LastTransactionTimeFromGateway == DateTime.MinValue)
            {
                return true;
            }

            if (incomingOrder.LastTransactionTimeFromGW > LastTransactionTimeFromGateway)
            {
                return true;
            }

            if (incomingOrder.LastTransactionTimeFromGW < LastTransactionTimeFromGateway)
            {
                return false;
            }

            var incomingTransactions = incomingOrder.Transactions;

            // At an equal timestamp, an update without transactions carries nothing newer.
            if (incomingTransactions == null || incomingTransactions.Length == 0)
            {
                return false;
            }

            // Equal timestamp, but no transactions applied yet, so any incoming transaction counts
            // as new.
            if (_transactionsByKey.Count == 0)
                return true;

            var latestAppliedTransactionId = _transactionsByKey.Values.Select(transaction => transaction.TransactionId).MaxOrDefault(GatewayIdComparer.Instance);
            var latestIncomingTransactionId = incomingTransactions.Select(transaction => transaction.TransactionID).MaxOrDefault(GatewayIdComparer.Instance);

            // The update is newer only if its highest transaction id ranks strictly above the
            // highest applied one under GatewayIdComparer, so a resent identical set is treated as
            // stale.
            return GatewayIdComparer.Instance.Compare(latestIncomingTransactionId, latestAppliedTransactionId) > 0;
        }

        // ReSharper disable once CyclomaticComplexity
        private void updateTransactions(GatewayOrderStatus orderUpdate, bool isOrderFromQueryUpdate)
        {
            // A status with a null transaction list merges nothing.
            if (orderUpdate.Transactions == null)
                return;

            foreach (GatewayTransaction gatewayTransaction in orderUpdate.Transactions)
            {
                // The key takes the account from the status, matching how the order key is built
                // in ApplyOrder.
                var transactionKey = new TransactionKey(gatewayTransaction.TransactionID, orderUpdate.AccountID);
                ITransaction transaction;
                if (_transactionsByKey.TryGetValue(transactionKey, out transaction))
                {
                    // A known transaction is updated in place only if it implements
                    // ITransactionInternal; otherwise it is left unchanged.
                    if (transaction is ITransactionInternal)
                    {
                        ((ITransactionInternal)transaction).ApplyTransaction(gatewayTransaction, this);
                    }
                }
                else
                {
                    // A new transaction keeps the query-response flag it arrived with, and is
                    // stored so that later statuses update it instead of creating a copy.
                    transaction = new TransactionImpl(gatewayTransaction, this, isOrderFromQueryUpdate);

                    _transactionsByKey.Add(transactionKey, transaction);
                }

                // Runs for both existing and new transactions, linking each one with the
                // transactions it references across the whole dictionary.
                ReferencedTransactionsHelper.ApplyTransactionByReferenceTransactionId(_transactionsByKey, transaction);
            }
        }

        #endregion

        #region IOrderChainOwner

        /// <summary>
        /// Backing field of OrderChain; it is null when the order belongs to no chain, which the
        /// Can properties check before reading it.
        /// </summary>
        private IOrderChain _compoundChain;

        /// <summary>
        /// The delegate is copied to a local first, so a handler removed between the null check and
        /// the call cannot cause a null invocation.
        /// </summary>
        private void onChanged()
        {
            var changed = Changed;
            if (changed != null)
            {
                changed(this);
            }
        }
        #endregion
    }
}
