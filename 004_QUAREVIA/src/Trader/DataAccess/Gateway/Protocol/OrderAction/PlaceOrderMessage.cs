/*
 * Builds a gateway place-order request for one account and symbol. Typed order parameters are kept
 * in fields and mirrored into a GatewayPlaceOrder object that CreateDoc hands to the base class.
 * The constructor checks size and symbol and fills the fixed parts; after that, a New...Order
 * method sets order type, duration and the type-specific OrderItem. The modifier methods check
 * _type and the OrderItem, so they work only after that call. Each modifier ORs its flag into
 * _modifier and rebuilds ExecutionInstructions from all flags gathered so far.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Exceptions;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.UEName;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction
{
    public sealed class PlaceOrderMessage : GatewayOrderActionMessage, IOrderMessage
    {
        /// <summary>
        /// The outgoing body. OrderName, ManualOrder and the order comment read and write it
        /// directly, while the other properties return the fields below.
        /// </summary>
        private readonly GatewayPlaceOrder _placeOrderXML;
        private readonly DateTime _orderTime;
        private readonly string _symbol;
        private readonly int _size;
        private readonly OrderSide _side;
        private readonly bool _synthetic;
        /// <summary>
        /// These fields are set only by the New...Order methods and the modifiers; until then they
        /// hold their default values.
        /// </summary>
        private OrderType _type;
        private OrderModifier _modifier;
        /// <summary>
        /// Stays Undefined unless ApplyTRAILModifier sets it.
        /// </summary>
        private TrailingPeg _trailingPeg = TrailingPeg.Undefined;
        private ScaledPrice _limitPrice = null;
        private ScaledPrice _stopPrice = null;
        private OrderDuration _duration;
        private DateTime _goodTillDate;
        private ScaledPrice _trailOffset;
        private int _triggerQty;
        /// <summary>
        /// Starts equal to _size in the constructor; only ApplyICEBRGModifier changes it.
        /// </summary>
        private int _visibleSize;

        /// <summary>
        /// Time that this instance of the order was placed.
        /// </summary>
        public DateTime OrderTime
        {
            get { return _orderTime; }
        }

        public string OrderName
        {
            get { return _placeOrderXML.UserName; }
            set { _placeOrderXML.UserName = value; }
        }

        public OrderType Type
        {
            get { return _type; }
        }

        public OrderModifier Modifier
        {
            get { return _modifier; }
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
            [DebuggerStepThrough]
            get { return _trailingPeg; }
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

        public bool Synthetic
        {
            get { return _synthetic; }
        }

        public bool ManualOrder
        {
            get { return _placeOrderXML.ManualOrder.ToBoolean(); }
            set { _placeOrderXML.ManualOrder = value.ToGatewayBoolean(); }
        }

        public int TriggerQty
        {
            get { return _triggerQty; }
        }

        public int VisibleSize
        {
            get { return _visibleSize; }
        }

        /// <summary>
        /// Access to the inner message body
        /// </summary>
        object IOrderMessage.XMLItem
        {
            get { return _placeOrderXML; }
        }

        public PlaceOrderMessage(Int32 accountId, String symbol, Int32 size, OrderSide side,
            bool synthetic, bool parked, PlaceOrderMetrics metrics, DateTime orderPlacementTime, Guid placeGuid)
        {
            // Guid.Empty means none was supplied. ActionGuid then keeps the base class's value,
            // and that value is written to PlaceOrderGuid below.
            if (!placeGuid.Equals(Guid.Empty))
            {
                ActionGuid = placeGuid;
            }

            // A size of 0 or -5 throws before any order field is set.
            if (size <= 0)
                throw new ArgumentException("Can't create new order with zero/negative size", "size");
            if (String.IsNullOrEmpty(symbol))
                throw new ArgumentException("Can't create new order with empty symbol", "symbol");

            AccountId = accountId;
            _orderTime = orderPlacementTime;
            _symbol = symbol;
            _side = side;
            _size = size;
            // Invariant culture keeps the id as plain digits, e.g. 12345 becomes "12345".
            GatewayAccountId accountDestination = new GatewayAccountId {Value = accountId.ToString(CultureInfo.InvariantCulture)};

            _placeOrderXML = new GatewayPlaceOrder
                                 {
                                     AccountId = accountDestination, 
                                     When = _orderTime.ToGatewayString(), 
                                     PlaceOrderGuid = ActionGuid.ToString(), 
                                     TradingExpression = String.Empty,
                                 };

            // Only option symbols get the NetLong position-change direction; for others it is left
            // unset.
            if (SymbolInfo.IsOption(symbol))
                _placeOrderXML.PositionChangeDirection = GatewayPlaceOrder.GatewayPositionChangeDirection.NetLong;

            _placeOrderXML.Parked = parked.ToGatewayBoolean();
            // The name comes from the registered IUENameProvider, based on the metrics; setting
            // OrderName later overwrites it.
            _placeOrderXML.UserName = ComponentHome<IUENameProvider>.GetComponent().GetNewOrderName(metrics);
            _synthetic = synthetic;
            _placeOrderXML.Synthetic = _synthetic.ToGatewayBoolean();
            // Uses the property setter, so the flag is written into the body in gateway boolean
            // form.
            ManualOrder = true;
            // Visible size is the full size unless an iceberg modifier lowers it.
            _visibleSize = _size;
        }

        public PlaceOrderMessage(Int32 accountId, String symbol, Int32 size, OrderSide side,
            bool synthetic, bool parked, PlaceOrderMetrics metrics, DateTime orderPlacementTime)
            : this(accountId, symbol, size, side, synthetic, parked, metrics, orderPlacementTime, Guid.Empty)
        {
        }

        /// <summary>
        /// The body is attached only when the document is built, so setters and modifiers called
        /// before this point are included.
        /// </summary>
        protected override GatewayXmlRoot CreateDoc()
        {
            OrderActionItem = _placeOrderXML;
            return base.CreateDoc();
        }

        public void NewMarketOrder(OrderDuration duration, DateTime goodTillDate)
        {
            newMarketOrder(duration, goodTillDate);
        }

        public void NewLimitOrder(ScaledPrice limitPrice, OrderDuration duration)
        {
            // default(DateTime) equals DateTime.MinValue, so this overload accepts only durations
            // other than GoodTillDate and GoodTillTime.
            NewLimitOrder(limitPrice, duration, default(DateTime));
        }

        public void NewLimitOrder(ScaledPrice limitPrice, OrderDuration duration, DateTime goodTillDate)
        {
            newLimitOrder(limitPrice, duration, goodTillDate);
        }

        public void NewStopOrder(ScaledPrice stopPrice, OrderDuration duration, DateTime goodTillDate)
        {
            newStopOrder(stopPrice, duration, goodTillDate);
        }

        public void NewStopLimitOrder(ScaledPrice stopPrice, ScaledPrice limitPrice, OrderDuration duration,
            DateTime goodTillDate)
        {
            newStopLimitOrder(stopPrice, limitPrice, duration, goodTillDate);
        }

        /// <summary>
        /// Unlike the other modifiers, this has no order-type check and works even before a
        /// New...Order call.
        /// </summary>
        public void ApplyAONModifier()
        {
            // AllOrNone is recorded in the flags and ExecutionInstructions is rebuilt from them.
            _modifier |= OrderModifier.AllOrNone;
            _placeOrderXML.ExecutionInstructions = _modifier.ExecutionInstructionsAttribute();
        }

        public void ApplyICEBRGModifier(int visibleSize)
        {
            // For example, a Day Limit passes this check, while a GoodTillDate Limit or any Stop
            // order throws.
            if (_type == OrderType.Limit && 
                (_duration == OrderDuration.Day || _duration == OrderDuration.GoodTillCancelled))
            {
                var limitOrder = _placeOrderXML.OrderItem as GatewayLimitOrder;
                // This can fail only if _type says Limit while the current OrderItem is not a
                // GatewayLimitOrder.
                if(limitOrder == null)
                    throw new OrderModifierException("Cannot set the modifier before the order type is defined.");

                _modifier |= OrderModifier.Iceberg;
                _visibleSize = visibleSize;
                limitOrder.VisibleSize = _visibleSize.ToString(CultureInfo.InvariantCulture);
                _placeOrderXML.ExecutionInstructions = _modifier.ExecutionInstructionsAttribute();
            }
            else
                throw new OrderModifierException(
                    "The ICEBERG modifier could be applied only to a Day Limit or GTC Limit orders.");
        }

        public void ApplyQTSModifier(int triggerQty)
        {
            // Stop orders carry a GatewayStopOrder and StopLimit orders a GatewayStopLimitOrder;
            // the trigger quantity goes into whichever one is present.
            if (_type == OrderType.Stop || _type == OrderType.StopLimit)
            {
                if(_placeOrderXML.OrderItem is GatewayStopOrder)
                    ((GatewayStopOrder)_placeOrderXML.OrderItem).TriggerQuantity = triggerQty.ToString(CultureInfo.InvariantCulture);
                else if(_placeOrderXML.OrderItem is GatewayStopLimitOrder)
                    ((GatewayStopLimitOrder)_placeOrderXML.OrderItem).TriggerQuantity = triggerQty.ToString(CultureInfo.InvariantCulture);
                else
                    throw new OrderModifierException("Cannot set the modifier before the order type is defined.");

                _modifier |= OrderModifier.QuantityTriggered;
                _triggerQty = triggerQty;
                _placeOrderXML.ExecutionInstructions = _modifier.ExecutionInstructionsAttribute();
            }
            else
                throw new OrderModifierException(
                    "The QTS modifier could be applied only to a Stop or a StopLimit order only.");
        }

        public void ApplyTRAILModifier(ScaledPrice trailOffset, TrailingPeg trailingPeg)
        {
            // Limit orders are allowed here but not for QTS. The peg is stored for every type, but
            // only a limit OrderItem gets TrailLimitPeg.
            if (_type == OrderType.Stop || _type == OrderType.StopLimit || _type == OrderType.Limit)
            {
                _modifier |= OrderModifier.Trailing;
                _trailOffset = trailOffset;
                _trailingPeg = trailingPeg;
                if (_placeOrderXML.OrderItem is GatewayStopOrder)
                    ((GatewayStopOrder)_placeOrderXML.OrderItem).TrailOffset = _trailOffset.GetDecimalPriceSafe().ToString("########.########", CultureInfo.InvariantCulture);
                else if(_placeOrderXML.OrderItem is GatewayStopLimitOrder)
                    ((GatewayStopLimitOrder)_placeOrderXML.OrderItem).TrailOffset = _trailOffset.GetDecimalPriceSafe().ToString("########.########", CultureInfo.InvariantCulture);
                else if(_placeOrderXML.OrderItem is GatewayLimitOrder)
                {
                    var limitOrder = (GatewayLimitOrder) _placeOrderXML.OrderItem;
                    limitOrder.TrailOffset = _trailOffset.GetDecimalPriceSafe().ToString("########.########", CultureInfo.InvariantCulture);
                    limitOrder.TrailLimitPeg = GatewayUtilities.ConvertTrailingPegToGWFormat(trailingPeg);
                }
                else
                    throw new OrderModifierException("Cannot set the modifier before the order type is defined.");
                
                _placeOrderXML.ExecutionInstructions = _modifier.ExecutionInstructionsAttribute();
            }
            else
                throw new OrderModifierException(
                    "The TRAIL modifier could be applied only to a Stop, a StopLimit or Limit order only.");
        }

        public void SetOrderComment(string orderComment)
        {
            // The comment is stored under a named user attribute on the body, and GetOrderComment
            // reads the same key.
            _placeOrderXML[GatewayUserAttribute.OrderCommentAttributeName] = orderComment;
        }

        public string GetOrderComment()
        {
            return _placeOrderXML[GatewayUserAttribute.OrderCommentAttributeName];
        }

        /// <summary>
        /// Maps the eight supported durations one-to-one; any other value throws ArgumentException.
        /// </summary>
        private static GatewayDurationType convertDuration(OrderDuration duration)
        {
            switch (duration)
            {
                case OrderDuration.Day:
                    return GatewayDurationType.Day;
                case OrderDuration.GoodTillCancelled:
                    return GatewayDurationType.GoodTillCancelled;
                case OrderDuration.GoodTillDate:
                    return GatewayDurationType.GoodTillDate;
                case OrderDuration.FillAndKill:
                    return GatewayDurationType.FillAndKill;
                case OrderDuration.FillOrKill:
                    return GatewayDurationType.FillOrKill;
                case OrderDuration.AtTheClose:
                    return GatewayDurationType.AtTheClose;
                case OrderDuration.AtTheOpen:
                    return GatewayDurationType.AtTheOpen;
                case OrderDuration.GoodTillTime:
                    return GatewayDurationType.GoodTillTime;
                default:
                    throw new ArgumentException("Duration modification not supported:  " + duration);
            }

        }

        /// <summary>
        /// DateTime.MinValue means "no date". GoodTillDate and GoodTillTime need a real date, and
        /// all other durations need MinValue. For example, Day with MinValue gives a Day duration
        /// with no GoodTill, while GoodTillTime with a date also gets GoodTill from
        /// ToGatewayString.
        /// </summary>
        private static GatewayDuration getDurationXML(OrderDuration duration, DateTime goodTillDate)
        {
            if (duration == OrderDuration.GoodTillDate || duration == OrderDuration.GoodTillTime)
            {
                if (goodTillDate == DateTime.MinValue)
                    throw new ArgumentException("Invalid duration specification, GTD & GTC requires a date specified.");
            }
            else
            {
                if (goodTillDate != DateTime.MinValue)
                    throw new ArgumentException("Can only specify a good till date when the duration is GTD or GTT.");
            }

            var res = new GatewayDuration {Type = convertDuration(duration)};

            if (duration == OrderDuration.GoodTillDate || duration == OrderDuration.GoodTillTime)
                res.GoodTill = goodTillDate.ToGatewayString();

            return res;
        }

        private void newMarketOrder(OrderDuration duration, DateTime goodTillDate)
        {
            // The duration is checked first, so a bad duration/date pair throws before _type or
            // the body changes.
            var gatewayDuration = getDurationXML(duration, goodTillDate);
            setOrderCommon(OrderType.Market, duration, goodTillDate, null, null);
            _placeOrderXML.FullGatewayName = _symbol;
            // Any side other than Buy is sent as Sell; size is sent as invariant-culture digits.
            var marketOrder = new GatewayMarketOrder
                                  {
                                      Side =
                                          (_side == OrderSide.Buy
                                               ? GatewayOrderSide.Buy
                                               : GatewayOrderSide.Sell),
                                      Size = _size.ToString(CultureInfo.InvariantCulture)
                                  };

            _placeOrderXML.Duration = gatewayDuration;
            _placeOrderXML.OrderItem = marketOrder;
        }

        private void newLimitOrder(ScaledPrice limitPrice, OrderDuration duration, DateTime goodTillDate)
        {
            var limitOrder = new GatewayLimitOrder();
            // Here the duration is written to the body before limitPrice is checked, so a null
            // price throws after Duration has changed but before type, prices or OrderItem change.
            _placeOrderXML.Duration = getDurationXML(duration, goodTillDate);
            if (limitPrice == null)
                throw new ArgumentException("Can't create new Limit order without limitPrice", "limitPrice");
            
            setOrderCommon(OrderType.Limit, duration, goodTillDate, null, limitPrice);
            _placeOrderXML.FullGatewayName = _symbol;
            limitOrder.Side = (_side == OrderSide.Buy ? GatewayOrderSide.Buy : GatewayOrderSide.Sell);
            limitOrder.Size = _size.ToString(CultureInfo.InvariantCulture);
            // Uses the same eight-decimal, zero-trimming format as the other price fields.
            limitOrder.LimitPrice = limitPrice.GetDecimalPriceSafe().ToString("########.########", CultureInfo.InvariantCulture);

            _placeOrderXML.OrderItem = limitOrder;
        }

        private void newStopOrder(ScaledPrice stopPrice, OrderDuration duration, DateTime goodTillDate)
        {
            var gatewayDuration = getDurationXML(duration, goodTillDate);
            // The stop price is required; the duration was already checked above.
            if (stopPrice == null)
                throw new ArgumentException("Can't create new Stop order without stopPrice", "stopPrice");
            
            setOrderCommon(OrderType.Stop, duration, goodTillDate, stopPrice, null);
            _placeOrderXML.FullGatewayName = _symbol;
            var stopOrder = new GatewayStopOrder
            {
                Side = (_side == OrderSide.Buy ? GatewayOrderSide.Buy : GatewayOrderSide.Sell),
                Size = _size.ToString(CultureInfo.InvariantCulture),
                StopPrice = stopPrice.GetDecimalPriceSafe().ToString("########.########", CultureInfo.InvariantCulture)
            };
            _placeOrderXML.Duration = gatewayDuration;
            _placeOrderXML.OrderItem = stopOrder;
        }

        private void newStopLimitOrder(ScaledPrice stopPrice, ScaledPrice limitPrice, OrderDuration duration,
                                       DateTime goodTillDate)
        {
            var gatewayDuration = getDurationXML(duration, goodTillDate);

            // Both prices are required, and limitPrice is checked first, so a call with both null
            // reports limitPrice.
            if (limitPrice == null)
                throw new ArgumentException("Can't create new StopLimit order without limitPrice", "limitPrice");
            if (stopPrice == null)
                throw new ArgumentException("Can't create new StopLimit order without stopPrice", "stopPrice");

            setOrderCommon(OrderType.StopLimit, duration, goodTillDate, stopPrice, limitPrice);
            _placeOrderXML.FullGatewayName = _symbol;
            var stopLimitOrder = new GatewayStopLimitOrder 
            {
                Side = (_side == OrderSide.Buy ? GatewayOrderSide.Buy : GatewayOrderSide.Sell), 
                Size = _size.ToString(CultureInfo.InvariantCulture),
                LimitPrice = limitPrice.GetDecimalPriceSafe().ToString("########.########", CultureInfo.InvariantCulture),
                StopPrice = stopPrice.GetDecimalPriceSafe().ToString("########.########", CultureInfo.InvariantCulture) 
            };
            _placeOrderXML.Duration = gatewayDuration;
            _placeOrderXML.OrderItem = stopLimitOrder;
        }

        /// <summary>
        /// Records type, duration and date for the getters. A price is stored only when its
        /// argument is not null, so a null keeps the field's earlier value, which is null on a
        /// fresh instance.
        /// </summary>
        private void setOrderCommon(OrderType type, OrderDuration duration, DateTime goodTillDate,
                                    ScaledPrice stopPrice, ScaledPrice limitPrice)
        {
            _type = type;
            _duration = duration;
            _goodTillDate = goodTillDate;
            if (stopPrice != null)
                _stopPrice = stopPrice;

            if (limitPrice != null)
                _limitPrice = limitPrice;
        }
    }
}
