/*
 * Turns a gateway order-status message into a flat order snapshot that the rest of the trader can
 * read without knowing the gateway's wire formats. The message constructor first validates the
 * message's structure, then copies and converts the shared fields through GatewayUtilities. It
 * then picks a reader by the runtime class of the order item to fill the type-specific size and
 * price fields. It also forces an error flag for failure states and wraps every transaction state
 * and any compound order. A second constructor builds the same snapshot from plain values, and
 * CheckChangesInOrderStateSince compares two snapshots to decide whether anything relevant moved.
 * GatewayTransaction does the same conversion for single transaction records, and GatewayGuid
 * pairs a client Guid with its kind.
 */
using System;
using System.Linq;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol
{
    public sealed class GatewayOrderStatus
    {
        /// <summary>
        /// The raw message is kept as received so callers can reach gateway fields that are not
        /// copied into this snapshot; it stays null when the value-based constructor is used.
        /// </summary>
        private readonly GatewayOrderStatusMessage _originalOrderStatusFromGateway;

        public readonly GatewayId OriginalIDFromGW;
        public readonly GatewayId NewIDFromGW;
        public readonly Int32 AccountID;
        public readonly String Symbol;
        public readonly String IDFromExchange;
        public readonly String NameFromClient;
        /// <summary>
        /// Derived from the whole message by GatewayUtilities.GetOrderStateFromOS, not read from a
        /// single field.
        /// </summary>
        public readonly OrderState State;

        public readonly OrderModifier Modifier;

        public readonly String SourceUserID;
        public readonly Int32 SourceSystemID;
        public readonly DateTime PlacedOrderTimeFromClient;
        public readonly DateTime FirstTransactionTimeFromGW;
        public readonly DateTime LastTransactionTimeFromGW;
        public readonly DateTime TimeToActivate;
        public readonly Int32 CurrentFillSize;
        public readonly Int32 CurrentFillCount;
        public readonly ScaledPrice AverageFillPrice;
        /// <summary>
        /// Starts as the gateway's Error flag, but the message constructor may force it to true for
        /// failure states even when the gateway left the flag unset.
        /// </summary>
        public readonly Boolean HasException;
        public readonly DateTime LastBusinessDate;
        public readonly DateTime FirstBusinessDate;
        public readonly Boolean Synthetic;
        public readonly Boolean ManualOrder;
        /// <summary>
        /// The message constructor never leaves this null: a message without transactions yields an
        /// empty array. The value constructor stores whatever array it is given.
        /// </summary>
        public readonly GatewayTransaction[] Transactions;
        public readonly GatewayCompoundOrder CompoundOrder;
        public readonly String Comment;
        public readonly Boolean IsLegOfSyntheticOrder;
        /// <summary>
        /// Unlike the other public fields this one is not readonly, so it can be reassigned after
        /// construction.
        /// </summary>
        public Guid GuidFromClient;


        /// <summary>
        /// These backing fields are written by exactly one of the four type-specific readers. A
        /// field that a reader does not touch keeps its default value; for example, a market order
        /// leaves _trailOffset null and _trailingPeg at the enum's default.
        /// </summary>
        private OrderType _type;
        private OrderSide _side;
        private Int32 _size;
        private ScaledPrice _stopPrice;
        private ScaledPrice _limitPrice;
        private ScaledPrice _trailOffset;
        private TrailingPeg _trailingPeg;
        /// <summary>
        /// Duration and good-till date are readonly and receive their values through out
        /// parameters, which C# allows only inside a constructor.
        /// </summary>
        private readonly OrderDuration _duration;
        private readonly DateTime _goodTillDate;
        private Int32 _visibleSize;
        private OrderAggressive _aggressive;
        private ScaledPrice _trailStpPrice;
        private ScaledPrice _trailLmtPrice;
        private DateTime _lastTrailing;
        private Int32 _triggerQty;

        public OrderType Type
        {
            get { return _type; }
        }
        public OrderSide Side
        {
            get { return _side; }
        }
        public Int32 Size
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

        public OrderDuration Duration
        {
            get { return _duration; }
        }
        public DateTime GoodTillDate
        {
            get { return _goodTillDate; }
        }
        public Int32 VisibleSize
        {
            get { return _visibleSize; }
        }
        public OrderAggressive Aggressive
        {
            get { return _aggressive; }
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
        public Int32 TriggerQty
        {
            get { return _triggerQty; }
        }
        public GatewayOrderStatusMessage OriginalOrderStatusFromGateway
        {
            get { return _originalOrderStatusFromGateway; }
        } 

        /// <summary>
        /// Throws ArgumentNullException when the message or its PlaceOrder part is null, because
        /// nearly every field below is read through PlaceOrder.
        /// </summary>
        public GatewayOrderStatus(GatewayOrderStatusMessage order)
        {
            if (order == null || order.PlaceOrder == null)
                throw new ArgumentNullException("order");
            
            // Structural validation runs before any field is read, so a malformed message fails
            // here rather than partway through the copying.
            GatewayUtilities.CheckOSStructure(order);
            _originalOrderStatusFromGateway = order;
            // Modifier must be assigned before readOrderTypeSpecificFieldsFromOS runs, because the
            // readers test its trailing-price and quantity-triggered flags to choose which prices
            // to read.
            Modifier = (OrderModifier)order.PlaceOrder.ExecutionInstructions;
            GuidFromClient = new Guid(order.PlaceOrder.PlaceOrderGuid);
            AccountID = GatewayUtilities.ConvertIntFromGWFormat(order.PlaceOrder.AccountId.Value);
            Symbol = order.PlaceOrder.FullGatewayName;
            OriginalIDFromGW = order.OrderId;
            NewIDFromGW = order.NewOrderId;
            // A missing exchange confirmation number becomes an empty string, so IDFromExchange is
            // never null on this path.
            IDFromExchange = order.ConfirmationNumber ?? string.Empty;
            NameFromClient = order.PlaceOrder.UserName;
            State = GatewayUtilities.GetOrderStateFromOS(order);
            SourceSystemID = GatewayUtilities.ConvertIntFromGWFormat(order.PlaceOrder.Source.QuareviaId);
            SourceUserID = order.PlaceOrder.Source.UserName;
            PlacedOrderTimeFromClient = GatewayUtilities.ConvertDateTimeFromGWFormat(order.PlaceOrder.When);
            FirstTransactionTimeFromGW = GatewayUtilities.ConvertDateTimeFromGWFormat(order.TimeFirst);
            LastTransactionTimeFromGW = GatewayUtilities.ConvertDateTimeFromGWFormat(order.TimeLast);
            CurrentFillSize = GatewayUtilities.ConvertIntFromGWFormat(order.FillSize);
            CurrentFillCount = GatewayUtilities.ConvertIntFromGWFormat(order.FillsCount);
            // The optional converter is used because an order with no fills may carry no average
            // fill price.
            AverageFillPrice = GatewayUtilities.ConvertPriceFromGWFormatOptional(order.AverageFillPrice);
            HasException = order.Error.ToBoolean();
            TimeToActivate = order.TimeActiveAt.ToGatewayDateTime();
            FirstBusinessDate = GatewayUtilities.ConvertDateTimeFromGWFormat(order.BusinessDayRange.From);
            LastBusinessDate = GatewayUtilities.ConvertDateTimeFromGWFormat(order.BusinessDayRange.Till);
            Synthetic = order.PlaceOrder.Synthetic.ToBoolean();
            ManualOrder = order.PlaceOrder.ManualOrder.ToBoolean();
            // The comment is looked up by attribute name through the PlaceOrder indexer, not read
            // from a dedicated field.
            Comment = order.PlaceOrder[GatewayUserAttribute.OrderCommentAttributeName];
            IsLegOfSyntheticOrder = order.PlaceOrder.IsLegOfSyntheticOrder;

            // One gateway duration value produces two results: the duration kind and the good-till
            // date that goes with it.
            GatewayUtilities.ConvertDurationFromGWFormat(order.PlaceOrder.Duration, out _duration, out _goodTillDate);
            // This call may throw ApplicationException for an unrecognised order item. When it
            // does, the transactions and compound order below are never built.
            readOrderTypeSpecificFieldsFromOS(order);

            // The gateway is expected to flag these six failure states as errors. If it does not,
            // the mismatch is logged and HasException is set anyway. For example, State Expired
            // with Error not set produces one logged error and HasException = true, so consumers
            // still treat the order as failed.
            if (!HasException)
            {
                if (State == OrderState.RejectedByFCM || State == OrderState.RejectedByGateway || State == OrderState.Busted || 
                    State == OrderState.LiffeDisconnect || State == OrderState.Expired || State == OrderState.InTransitTimeout)
                {
                    String error = String.Format("Every order with a state of {0} should always be marked as Order.Error = Y by the Gateway.  This order, with id {1} has Order.Error not equal to Y.", State, OriginalIDFromGW);
                    ComponentHome<ILogger>.GetComponent().Error(error);
                    HasException = true;
                }
            }
            if (order.Transactions != null)
            {
                // Transactions are wrapped one for one, in the order the message lists them. Each
                // GatewayTransaction runs its own structural check, so one bad transaction fails
                // the whole status.
                Transactions = new GatewayTransaction[order.Transactions.Length];
                Int32 i = 0;
                foreach (GatewayTransactionState item in order.Transactions)
                {
                    Transactions[i] = new GatewayTransaction(item);
                    ++i;
                }
            }
            else Transactions = new GatewayTransaction[0];
            // CompoundOrder stays null unless the message carries a compound placement, in which
            // case a new wrapper is built on every construction.
            CompoundOrder = null;
            if (null != order.PlaceCompoundOrder)
                CompoundOrder = new GatewayCompoundOrder(order.PlaceCompoundOrder);
        }


        /// <summary>
        /// Copies the supplied values directly, with no validation, no format conversion and no
        /// error-state enforcement. Comment, IsLegOfSyntheticOrder, the trailing-peg, trail stop
        /// and trail limit prices, last trailing time, trigger quantity and the original message
        /// are not parameters, so they keep their defaults (null, false, 0 or MinValue).
        /// </summary>
        public GatewayOrderStatus(
          Int32 accountId,
          OrderAggressive agressive,
          ScaledPrice averageFillPrice, 
          Int32 currentFillCount, 
          Int32 currentFillSize, 
          OrderDuration duration, 
          DateTime firstBusinessDate, 
          DateTime firstTransactionTimeFromGw, 
          DateTime goodTillDate, 
          Guid guidFromClient, 
          Boolean hasException, 
          String iDFromExchange, 
          DateTime lastBisnessDate, 
          DateTime lastTransactionTimeFromGw, 
          ScaledPrice limitPrice, 
		      Boolean manualOrder,
          String nameFromClient, 
          GatewayId newIdFromGw, 
          GatewayId originalIdFromGw, 
          DateTime placedOrderTimeFromClient, 
          OrderSide side, 
          Int32 size, 
          Int32 sourceSystemId, 
          String sourceUserId, 
          OrderState state, 
          ScaledPrice stopPrice, 
          String symbol, 
          Boolean synthetic, 
          DateTime timeToActivate, 
          ScaledPrice trailOffset, 
          GatewayTransaction[] transactions, 
          GatewayCompoundOrder compoundOrder,
          OrderType type,
          Int32 visibleSize,
          OrderModifier modifier
          )
        {
            AccountID = accountId;
            _aggressive = agressive;
            AverageFillPrice = averageFillPrice;
            CurrentFillCount = currentFillCount;
            CurrentFillSize = currentFillSize;
            _duration = duration;
            FirstBusinessDate = firstBusinessDate;
            FirstTransactionTimeFromGW = firstTransactionTimeFromGw;
            _goodTillDate = goodTillDate;
            GuidFromClient = guidFromClient;
            HasException = hasException;
            IDFromExchange = iDFromExchange;
            LastBusinessDate = lastBisnessDate;
            LastTransactionTimeFromGW = lastTransactionTimeFromGw;
            _limitPrice = limitPrice;
            NameFromClient = nameFromClient; 
            NewIDFromGW = newIdFromGw;
            OriginalIDFromGW = originalIdFromGw;
            PlacedOrderTimeFromClient = placedOrderTimeFromClient;
            _side = side;
            _size = size;
            SourceSystemID = sourceSystemId;
            SourceUserID = sourceUserId;
            State = state;
            _stopPrice = stopPrice;
            Symbol = symbol;
            Synthetic = synthetic;
		        ManualOrder = manualOrder;
            TimeToActivate = timeToActivate;
            _trailOffset = trailOffset;
            Transactions = transactions;
            _type = type;
            _visibleSize = visibleSize;
            CompoundOrder = compoundOrder;
            Modifier = modifier;
        }

        /// <summary>
        /// Dispatches on the runtime class of the order item. Only market, limit, stop and
        /// stop-limit items are handled; any other class throws ApplicationException, which escapes
        /// the constructor.
        /// </summary>
        private void readOrderTypeSpecificFieldsFromOS(GatewayOrderStatusMessage order)
        {
            if (order.PlaceOrder.OrderItem is GatewayMarketOrder)
            {
                readMKTOrder((GatewayMarketOrder)order.PlaceOrder.OrderItem);
            }
            else if (order.PlaceOrder.OrderItem is GatewayLimitOrder)
            {
                readLIMITOrder((GatewayLimitOrder)order.PlaceOrder.OrderItem);
            }
            else if (order.PlaceOrder.OrderItem is GatewayStopOrder)
            {
                readSTOPOrder((GatewayStopOrder)order.PlaceOrder.OrderItem);
            }  
            else if (order.PlaceOrder.OrderItem is GatewayStopLimitOrder)
            {
                readSTOPLIMITOrder((GatewayStopLimitOrder)order.PlaceOrder.OrderItem);
            }  
            else
            {
                throw new ApplicationException("Unknown OrderType");
            }
        }

        /// <summary>
        /// Market orders carry no stop, limit or trailing prices, so those fields are nulled, the
        /// trigger quantity is 0 and the last trailing time is DateTime.MinValue.
        /// </summary>
        private void readMKTOrder(GatewayMarketOrder MKTOrder)
        {
            _type = OrderType.Market;
            // Buy maps to enum value 0 and every other gateway side maps to 1. The same mapping is
            // repeated in each reader.
            _side = (OrderSide)(MKTOrder.Side == GatewayOrderSide.Buy ? 0 : 1);
            _size = GatewayUtilities.ConvertIntFromGWFormat(MKTOrder.Size);
            _stopPrice = null;
            _limitPrice = null;
            _trailStpPrice = null;
            _trailLmtPrice = null;
            _lastTrailing = DateTime.MinValue;
            _triggerQty = 0;
            // Visible size goes through the optional converter because an order need not show a
            // partial size.
            _visibleSize = GatewayUtilities.ConvertIntFromGWFormatOptional(MKTOrder.VisibleSize);
            // An Aggressive flag read as true maps to enum value 0 and false maps to 1; every
            // reader uses this mapping.
            _aggressive = (OrderAggressive)(MKTOrder.Aggressive.ToBoolean() ? 0 : 1);
        }

        private void readLIMITOrder(GatewayLimitOrder LIMITOrder)
        {
            _type = OrderType.Limit;
            _side = (OrderSide)(LIMITOrder.Side == GatewayOrderSide.Buy ? 0 : 1);
            _size = GatewayUtilities.ConvertIntFromGWFormat(LIMITOrder.Size);
            // With the trailing flag set, the trail offset, last trail update time and limit peg
            // are read from the order. Otherwise they are cleared to null, MinValue and
            // TrailingPeg.Undefined.
            if (Modifier.HasTrailingPriceFlag)
            {
                _trailOffset = GatewayUtilities.ConvertPriceFromGWFormat(LIMITOrder.TrailOffset);
                _lastTrailing = LIMITOrder.LastTrailUpdateTime.ToGatewayDateTime();
                _trailingPeg = GatewayUtilities.ConvertTrailingPegFromGWFormat(LIMITOrder.TrailLimitPeg);
            }
            else
            {
                _trailOffset = null; 
                _lastTrailing = DateTime.MinValue;
                _trailingPeg = TrailingPeg.Undefined;
            }  
            _trailStpPrice = null;
            _stopPrice = null; 
            _trailStpPrice = null;
            _trailLmtPrice = null;
            _triggerQty = 0;
            // For limit orders LimitPrice always comes from the order's LimitPrice, even when
            // trailing. TrailLmtPrice is never filled for this type.
            _limitPrice = GatewayUtilities.ConvertPriceFromGWFormat(LIMITOrder.LimitPrice);
            _visibleSize = GatewayUtilities.ConvertIntFromGWFormatOptional(LIMITOrder.VisibleSize);
            _aggressive = (OrderAggressive)(LIMITOrder.Aggressive.ToBoolean() ? 0 : 1);
        }

        /// <summary>
        /// Stop orders never carry a limit price, so both limit fields are nulled up front.
        /// </summary>
        private void readSTOPOrder(GatewayStopOrder STOPOrder)
        {
            _type = OrderType.Stop;
            _side = (OrderSide)(STOPOrder.Side == GatewayOrderSide.Buy ? 0 : 1);
            _size = GatewayUtilities.ConvertIntFromGWFormat(STOPOrder.Size);
            _limitPrice = null;
            _trailLmtPrice = null;
            // When trailing, StopPrice reports the last trailed stop level instead of the order's
            // original StopPrice, so StopPrice and TrailStpPrice hold the same value.
            if (Modifier.HasTrailingPriceFlag)
            {
                _trailOffset = GatewayUtilities.ConvertPriceFromGWFormat(STOPOrder.TrailOffset);
                _trailStpPrice = GatewayUtilities.ConvertPriceFromGWFormat(STOPOrder.LastTrailStopPrice);
                _lastTrailing = STOPOrder.LastTrailUpdateTime.ToGatewayDateTime();
                _stopPrice = _trailStpPrice;
            }
            else
            {
                _trailOffset = null;
                _trailStpPrice = null;
                _lastTrailing = DateTime.MinValue;
                _stopPrice = GatewayUtilities.ConvertPriceFromGWFormat(STOPOrder.StopPrice);
            }     
            // The trigger quantity is read only when the quantity-triggered flag is set; otherwise
            // it is 0, even if the order carries a value.
            _triggerQty = Modifier.HasQuantityTriggeredFlag ? GatewayUtilities.ConvertIntFromGWFormat(STOPOrder.TriggerQuantity) : 0;
            _visibleSize = GatewayUtilities.ConvertIntFromGWFormatOptional(STOPOrder.VisibleSize);
            _aggressive = (OrderAggressive)(STOPOrder.Aggressive.ToBoolean() ? 0 : 1);
        }

        /// <summary>
        /// Works like the stop reader, but trails both prices. When trailing, StopPrice and
        /// LimitPrice mirror the last trailed stop and limit levels.
        /// </summary>
        private void readSTOPLIMITOrder(GatewayStopLimitOrder STOPLIMITOrder)
        {
            _type = OrderType.StopLimit;
            _side = (OrderSide)(STOPLIMITOrder.Side == GatewayOrderSide.Buy ? 0 : 1);
            _size = GatewayUtilities.ConvertIntFromGWFormat(STOPLIMITOrder.Size);
            if (Modifier.HasTrailingPriceFlag)
            {
                _trailOffset = GatewayUtilities.ConvertPriceFromGWFormat(STOPLIMITOrder.TrailOffset);
                _trailStpPrice = GatewayUtilities.ConvertPriceFromGWFormat(STOPLIMITOrder.LastTrailStopPrice);
                // The trailed limit price uses the optional converter, unlike the trailed stop
                // price.
                _trailLmtPrice = GatewayUtilities.ConvertPriceFromGWFormatOptional(STOPLIMITOrder.LastTrailLimitPrice);
                _lastTrailing = STOPLIMITOrder.LastTrailUpdateTime.ToGatewayDateTime();
                _stopPrice = _trailStpPrice;
                _limitPrice = _trailLmtPrice;
            }
            else
            {
                _trailOffset = null;
                _trailStpPrice = null;
                _lastTrailing = DateTime.MinValue;
                _trailLmtPrice = null;
                _stopPrice = GatewayUtilities.ConvertPriceFromGWFormat(STOPLIMITOrder.StopPrice);
                // Without trailing, both prices come straight from the order's stop and limit
                // fields, and both trail-price fields stay null.
                _limitPrice = GatewayUtilities.ConvertPriceFromGWFormat(STOPLIMITOrder.LimitPrice); 
            }     
            _triggerQty = Modifier.HasQuantityTriggeredFlag ? GatewayUtilities.ConvertIntFromGWFormat(STOPLIMITOrder.TriggerQuantity) : 0;
            _visibleSize = GatewayUtilities.ConvertIntFromGWFormatOptional(STOPLIMITOrder.VisibleSize);
            _aggressive = (OrderAggressive)(STOPLIMITOrder.Aggressive.ToBoolean() ? 0 : 1);
        }

        /// <summary>
        /// Returns true when there is no previous snapshot, or when any of the listed fields
        /// differs from it. Side, VisibleSize, TrailOffset, Transactions and the identity fields
        /// are not compared, so a change limited to those fields returns false. For example, two
        /// snapshots that differ only in CurrentFillSize (5 versus 10) return true.
        /// </summary>
        public bool CheckChangesInOrderStateSince(GatewayOrderStatus previousState)
        {
            return previousState == null ||
                        LimitPrice != previousState.LimitPrice ||
                        Size != previousState.Size ||
                        StopPrice != previousState.StopPrice ||
                        TrailLmtPrice != previousState.TrailLmtPrice ||
                        TrailStpPrice != previousState.TrailStpPrice ||
                        CurrentFillCount != previousState.CurrentFillCount ||
                        CurrentFillSize != previousState.CurrentFillSize ||
                        HasException != previousState.HasException ||
                        State != previousState.State ||
                        !Object.ReferenceEquals(CompoundOrder, previousState.CompoundOrder) ||
                        TimeToActivate != previousState.TimeToActivate ||
                        AverageFillPrice != previousState.AverageFillPrice ||
                        Duration != previousState.Duration ||
                        GoodTillDate != previousState.GoodTillDate ||
                        Type != previousState.Type ||
                        Comment != previousState.Comment;
        }
    }

    /// <summary>
    /// A converted copy of one gateway transaction record: timestamps, fills, price and size
    /// amendments, order-type changes, the reject information and its trades.
    /// </summary>
    public class GatewayTransaction
    {
        public readonly GatewayId TransactionID;
        public readonly DateTime When;
        public readonly OrderTransactionType Type;
        public readonly GatewayId ReferenceTransactionID;

        public readonly Int32 FillSize;
        public readonly ScaledPrice FillPrice;
        public readonly Int32 PreviousFillSize;
        public readonly ScaledPrice PreviousFillPrice;
      
        public readonly ScaledPrice PreviousStopPrice;
        public readonly ScaledPrice NewStopPrice;
        public readonly ScaledPrice PreviousLimitPrice;
        public readonly ScaledPrice NewLimitPrice;

        public readonly ScaledPrice NewTrailOffset;
        public readonly ScaledPrice PreviousTrailOffset;

        public readonly Int32 PreviousOrderSize;
        public readonly Int32 NewOrderSize;
        public readonly String PreviousOrderType;
        public readonly String NewOrderType;
        public readonly String Message;
        public readonly Int32 RejectCode;
        /// <summary>
        /// Nullable, so "no duration change in this transaction" can be told apart from a real
        /// duration value.
        /// </summary>
        public Nullable<GatewayDurationType> OldOrderDuration { get; private set; }
        public Nullable<GatewayDurationType> NewOrderDuration { get; private set; }
        /// <summary>
        /// Unlike GatewayOrderStatus.Transactions, this stays null when the source has no trades,
        /// rather than becoming an empty array.
        /// </summary>
        public readonly GatewayTrade[] Trades;
        public readonly string AlgorithmId;
        public readonly string AlgorithmDescription;

        /// <summary>
        /// Validates the transaction state first, then converts each field. Most numeric and price
        /// fields use the optional converters because a given transaction type fills only some of
        /// them.
        /// </summary>
        public GatewayTransaction(GatewayTransactionState transaction)
        {
            GatewayUtilities.CheckTSStructure(transaction);
            TransactionID = transaction.TransactionId;
            When = GatewayUtilities.ConvertDateTimeFromGWFormat(transaction.TimeStamp);          
            Type = GatewayUtilities.GetTransactionTypeFromTS(transaction);
            ReferenceTransactionID = transaction.ReferenceTransactionId;

            FillSize = GatewayUtilities.ConvertIntFromGWFormatOptional(transaction.FillSize);
            FillPrice = GatewayUtilities.ConvertPriceFromGWFormatOptional(transaction.FillPrice);
            PreviousFillSize = GatewayUtilities.ConvertIntFromGWFormatOptional(transaction.OldFillSize);
            PreviousFillPrice = GatewayUtilities.ConvertPriceFromGWFormatOptional(transaction.OldFillPrice);

            PreviousOrderSize = GatewayUtilities.ConvertIntFromGWFormatOptional(transaction.OldOrderSize);
            NewOrderSize = GatewayUtilities.ConvertIntFromGWFormatOptional(transaction.NewOrderSize);

            PreviousStopPrice = GatewayUtilities.ConvertPriceFromGWFormatOptional(transaction.OldStopPrice);
            NewStopPrice = GatewayUtilities.ConvertPriceFromGWFormatOptional(transaction.NewStopPrice);
            PreviousLimitPrice = GatewayUtilities.ConvertPriceFromGWFormatOptional(transaction.OldLimitPrice);
            NewLimitPrice = GatewayUtilities.ConvertPriceFromGWFormatOptional(transaction.NewLimitPrice);
            // The old and new order types are converted only when their "specified" flags are set.
            // They are stored as the converted value's ToString text, or an empty string when
            // absent.
            PreviousOrderType = (transaction.OldOrderTypeSpecified) ? GatewayUtilities.GetPreviousOrderTypeFromTS(transaction).ToString(): String.Empty;
            NewOrderType = (transaction.NewOrderTypeSpecified) ? GatewayUtilities.GetNewOrderTypeFromTS(transaction).ToString() : String.Empty;
            // Message is cast to String and a null result becomes an empty string, so Message is
            // never null on this path.
            Message = ((String)transaction.Message) ?? String.Empty;
            RejectCode = GatewayUtilities.ConvertIntFromGWFormatOptional(transaction.RejectCode);
            PreviousTrailOffset = GatewayUtilities.ConvertPriceFromGWFormatOptional(transaction.OldTrailOffset);
            NewTrailOffset = GatewayUtilities.ConvertPriceFromGWFormatOptional(transaction.NewTrailOffset);
            OldOrderDuration = transaction.GetOldOrderDuration();
            NewOrderDuration = transaction.GetNewOrderDuration();
            // Each gateway trade is wrapped in a GatewayTrade; the resulting array keeps the
            // source order.
            if (!EnumerableUtility.IsNullOrEmpty(transaction.Trades))
                Trades = transaction.Trades.Select(trade => new GatewayTrade(trade)).ToArray();
            this.AlgorithmId = transaction.AlgorithmId;
            this.AlgorithmDescription = transaction.AlgorithmDescription;
        }

        /// <summary>
        /// Internal value-based constructor that copies its arguments as given. RejectCode,
        /// OldOrderDuration and NewOrderDuration are not parameters, so they stay 0 and null, and
        /// Trades and Message may be null if null is passed.
        /// </summary>
        internal GatewayTransaction(GatewayId transactionId,
            DateTime when,
            OrderTransactionType type,
            GatewayId referenceTransactionId,
            Int32 fillSize,
            ScaledPrice fillPrice,
            Int32 previousFillSize,
            ScaledPrice previousFillPrice,
            ScaledPrice previousStopPrice,
            ScaledPrice newStopPrice,
            ScaledPrice previousLimitPrice,
            ScaledPrice newLimitPrice,
            ScaledPrice previousTrailOffset,
            ScaledPrice newTrailOffset,
            Int32 previousOrderSize,
            Int32 newOrderSize,
            String previousOrderType,
            String newOrderType,
            String message,
            GatewayTrade[] trades,
            string algorithmId,
            string algorithmDescription)
        {
            TransactionID = transactionId;
            When = when;
            Type = type;
            ReferenceTransactionID = referenceTransactionId;
            FillSize = fillSize;
            FillPrice = fillPrice;
            PreviousFillSize = previousFillSize;
            PreviousFillPrice = previousFillPrice;

            PreviousStopPrice = previousStopPrice;
            NewStopPrice = newStopPrice;
            PreviousLimitPrice = previousLimitPrice;
            NewLimitPrice = newLimitPrice;
            PreviousTrailOffset = previousTrailOffset;
            NewTrailOffset = newTrailOffset;

            PreviousOrderSize = previousOrderSize;
            NewOrderSize = newOrderSize;
            PreviousOrderType = previousOrderType;
            NewOrderType = newOrderType;
            Message = message;
            Trades = trades;
            this.AlgorithmId = algorithmId;
            this.AlgorithmDescription = algorithmDescription;
        }
    }

    /// <summary>
    /// Pairs a client-supplied Guid with a GatewayGuidType so both travel together; both are set
    /// once in the constructor.
    /// </summary>
    public class GatewayGuid
    {
        public readonly Guid GuidFromClient;
        public readonly GatewayGuidType GuidType;

        public GatewayGuid(GatewayGuidType type, Guid guidFromClient)
        {
            GuidFromClient = guidFromClient;
            GuidType = type;
        }
    }
}
