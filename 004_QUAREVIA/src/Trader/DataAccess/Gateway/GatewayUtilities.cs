/*
 * Converts gateway protocol values (strings, enums and nested message objects) into the trading
 * SDK's types and back, and checks that incoming gateway messages carry their mandatory fields. No
 * member holds state, so the static methods can be called in any order. Most enum converters are
 * switches that throw ApplicationException on a value without a case. The optional parsers,
 * ConvertTSTransactionTypeFromGWFormat, ConvertFutureOrOptionFromGWFormat and the trailing peg
 * converters instead return a sentinel, null or an Undefined or Unknown value. Validation of an
 * order status runs top-down: CheckOSStructure checks the envelope and the order item, then hands
 * each transaction to CheckTSStructure, each compound entry to CheckCORDERStructure and the
 * business day range to CheckBDRangeStructure. The first missing field raises an ArgumentException
 * naming its element path.
 */
using System;
using System.Linq;
using System.Globalization;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;

namespace QUAREVIA.Trader.DataAccess.Gateway
{
    /*
     * XSD defines some simple types separately as well as in place inside complex types definitions.
     * This class has some methods with duplication of functionality just because of this structure.
     */
    internal static class GatewayUtilities
    {
        /// <summary>
        /// Custom numeric format with eight '#' placeholders on each side of the point. '#' prints
        /// only significant digits, so 12.5 formats as "12.5" with no padding zeros, and digits
        /// past the eighth decimal place are rounded off.
        /// </summary>
        public const string XML_PRICE_FORMAT = "########.########";

        #region Methods
        #region Conversion of Order protocol into QUAREVIA.Sdk

        #region Misc
        /// <summary>
        /// Parses a gateway timestamp through ToGatewayDateTime, whose DateTime.MinValue result
        /// this code treats as failure and turns into an ArgumentException. A timestamp that really
        /// equals MinValue is therefore rejected too. Used below for the GTD and GTT good-till
        /// dates.
        /// </summary>
        public static DateTime ConvertDateTimeFromGWFormat(string gwDateTime)
        {
            DateTime result = StringExtensions.ToGatewayDateTime(gwDateTime);
            if (result == DateTime.MinValue)
            {
                // The parameter name is passed as the exception message, not as ParamName.
                throw new ArgumentException("gwDateTime");
            }
            return result;
        }

        /// <summary>
        /// Inverse of ConvertDateTimeFromGWFormat; the string layout is whatever ToGatewayString
        /// produces.
        /// </summary>
        public static string ConvertDateTimeToGWFormat(DateTime dateTime)
        {
            return DateTimeExtensions.ToGatewayString(dateTime);
        }

        #region Int conversions
        /// <summary>
        /// Optional variant: returns int.MinValue instead of throwing when the text is null, empty
        /// or not a plain digit string. Because parsing uses NumberStyles.None, a negative number
        /// can never be parsed, so int.MinValue cannot collide with a real value. For example "42"
        /// gives 42, while "-42", " 42" and the overflowing "2147483648" all give int.MinValue.
        /// </summary>
        public static int ConvertIntFromGWFormatOptional(string gatewayInt32)
        {
            int result;
            if (!parseGatewayInt32(gatewayInt32, out result))
            {
                return int.MinValue;
            }

            return result;
        }

        /// <summary>
        /// Required variant of the same parse: every input that yields int.MinValue in the optional
        /// method raises ArgumentException here.
        /// </summary>
        public static int ConvertIntFromGWFormat(string gatewayInt32)
        {
            int result;
            if (!parseGatewayInt32(gatewayInt32, out result))
            {
                throw new ArgumentException("gatewayInt32");
            }

            return result;
        }
        #endregion

        #region Decimal conversions

        /// <summary>
        /// Returns null for a null or empty price and otherwise parses it as a double with
        /// invariant culture, so "101.25" is read with a dot whatever the machine's locale. A
        /// whitespace-only or non-numeric string passes the emptiness test and makes double.Parse
        /// throw FormatException.
        /// </summary>
        public static ScaledPrice ConvertPriceFromGWFormatOptional(string GWPrice)
        {
            ScaledPrice oResult = null;

            if (string.IsNullOrEmpty(GWPrice) == false)
            {
                oResult = ScaledPrice.CreateScaledPriceSafeFromDouble(double.Parse(GWPrice, CultureInfo.InvariantCulture));
            }
            return oResult;
        }

        /// <summary>
        /// Required variant: the optional method returns null only for null or empty input, and
        /// both cases are reported as ArgumentNullException, even when the string was empty rather
        /// than null.
        /// </summary>
        public static ScaledPrice ConvertPriceFromGWFormat(string GWPrice)
        {
            ScaledPrice oResult = ConvertPriceFromGWFormatOptional(GWPrice);
            if (oResult == null)
            {
                throw new ArgumentNullException("GWPrice");
            }
            return oResult;
        }

        /// <summary>
        /// Bypasses ScaledPrice and goes from string to double to decimal, so the value passes
        /// through binary floating point before becoming decimal. A value outside decimal's range,
        /// such as "1e30", makes the cast throw OverflowException.
        /// </summary>
        public static decimal ConvertPriceFromGWFormatToDecimal(string GWPrice)
        {
            if (string.IsNullOrEmpty(GWPrice))
            {
                throw new ArgumentNullException("GWPrice");
            }
            double price = double.Parse(GWPrice, CultureInfo.InvariantCulture);
            return (decimal)price;
        }
        #endregion
        /// <summary>
        /// Translates an optional duration element into the SDK duration and expiry date. A missing
        /// element yields Day with goodTillDate at DateTime.MinValue, and MinValue stays the expiry
        /// for every type except GTD and GTT. Those two parse GoodTill and let its
        /// ArgumentException through if the timestamp is missing or malformed. An enum value with
        /// no case throws ApplicationException.
        /// </summary>
        public static void ConvertDurationFromGWFormat(GatewayDuration GWDuration, out OrderDuration duration, out System.DateTime goodTillDate)
        {
            // Defaults are assigned first so that both out parameters are set on the null path, as
            // the compiler requires before the method returns.
            duration = OrderDuration.Day;
            goodTillDate = DateTime.MinValue;

            if (GWDuration != null)
            {
                switch (GWDuration.Type)
                {
                    case GatewayDurationType.DAY:
                        {
                            duration = OrderDuration.Day;
                            break;
                        }
                    case GatewayDurationType.FAK:
                        {
                            duration = OrderDuration.FillAndKill;
                            break;
                        }
                    case GatewayDurationType.FOK:
                        {
                            duration = OrderDuration.FillOrKill;
                            break;
                        }
                    case GatewayDurationType.GTC:
                        {
                            duration = OrderDuration.GoodTillCancelled;
                            break;
                        }
                    case GatewayDurationType.GTD:
                        {
                            duration = OrderDuration.GoodTillDate;
                            goodTillDate = ConvertDateTimeFromGWFormat(GWDuration.GoodTill);
                            break;
                        }
                    case GatewayDurationType.OPG:
                        {
                            duration = OrderDuration.AtTheOpen;
                            break;
                        }
                    case GatewayDurationType.CLO:
                        {
                            duration = OrderDuration.AtTheClose;
                            break;
                        }
                    case GatewayDurationType.GTT:
                        {
                            duration = OrderDuration.GoodTillTime;
                            goodTillDate = ConvertDateTimeFromGWFormat(GWDuration.GoodTill);
                            break;
                        }
                    default:
                        {
                            throw new ApplicationException("Unknown Duration");
                        }
                }// switch
            }
        }

        /// <summary>
        /// Maps the four compound order kinds one to one; any other value falls out of the switch
        /// and throws ApplicationException.
        /// </summary>
        public static CompoundOrderType ConvertOrderCompoundTypeFromGWFormat(GatewayCompoundOrderType PCOCotype)
        {
            switch (PCOCotype)
            {
                case GatewayCompoundOrderType.OBYO:
                    return CompoundOrderType.OrderPlacesOrder;
                case GatewayCompoundOrderType.OBYX:
                    return CompoundOrderType.OrderCancelsOrder;
                case GatewayCompoundOrderType.SPREAD:
                    return CompoundOrderType.Spread;
                case GatewayCompoundOrderType.BATCH:
                    return CompoundOrderType.Batch;
            }

            throw new ApplicationException("Unknown CompoundOrderType");
        }

        /// <summary>
        /// One-to-one mapping of the eight order action kinds; an unmatched value falls out of the
        /// switch and throws ApplicationException.
        /// </summary>
        public static OrderActionType ConvertOrderActiondTypeFromGWFormat(OATYPE OAType)
        {
            switch (OAType)
            {
                case OATYPE.ACTIVATE:
                    return OrderActionType.ActivateOrder;
                case OATYPE.ACTIVATEALL:
                    return OrderActionType.ActivateAllOrders;
                case OATYPE.CANCEL:
                    return OrderActionType.CancelOrder;
                case OATYPE.CANCELALL:
                    return OrderActionType.CancellAllOrders;
                case OATYPE.MODCO:
                    return OrderActionType.ModifyCompoundOrder;
                case OATYPE.MOD:
                    return OrderActionType.ModifyOrder;
                case OATYPE.PLACE:
                    return OrderActionType.PlaceOrder;
                case OATYPE.SETUSRATTR:
                    return OrderActionType.SetUserAttribute;
            }

            throw new ApplicationException("Unknown CompoundOrderType");
        }

        /// <summary>
        /// NumberStyles.None accepts only decimal digits: no sign, no surrounding whitespace, no
        /// thousands separator and no decimal point, so "1,000" and "1.0" both fail. Null or empty
        /// input also returns false.
        /// </summary>
        private static bool parseGatewayInt32(string gatewayInt32, out int parsedInt32)
        {
            return Int32.TryParse(gatewayInt32, NumberStyles.None, CultureInfo.InvariantCulture, out parsedInt32);
        }
        #endregion
        #region OS is Order Status
        /// <summary>
        /// Check whether all mandatory fields are present
        /// </summary>
        /// <param name="order">GatewayOrderStatusMessage object to be checked</param>
        public static void CheckOSStructure(GatewayOrderStatusMessage order)
        {
            // The three reference checks come first because every later check dereferences
            // order.PlaceOrder and its Source. The checks run in sequence and stop at the first
            // missing element, whose path appears in the exception message.
            if (order == null)
            {
                throw new ArgumentException("Missing element: OS");
            }
            if (order.PlaceOrder == null)
            {
                throw new ArgumentException("Missing element: OS.PO");
            }
            if (order.PlaceOrder.Source == null)
            {
                throw new ArgumentException("Missing element: OS.PO.SRC");
            }

            // The labels are element paths used only in the error text; for example, an empty
            // OrderId produces "Missing element: OS.orderid".
            checkArgumentOnNullOrEmpty(order.PlaceOrder.PlaceOrderGuid, "OS.PO.poguid");
            checkArgumentOnNullOrEmpty(order.OrderId, "OS.orderid");
            checkArgumentOnNullOrEmpty(order.PlaceOrder.UserName, "OS.PO.ue_name");

            // Each order item type has its own mandatory fields. Market needs a size; limit adds a
            // limit price and the iceberg check; stop adds a stop price plus the trailing and
            // trigger-quantity checks; stop-limit needs both prices plus the same two checks. Any
            // other item type, including a null item, is rejected with ApplicationException.
            if (order.PlaceOrder.OrderItem is GatewayMarketOrder)
            {
                var typePO = (GatewayMarketOrder)order.PlaceOrder.OrderItem;
                checkArgumentOnNullOrEmpty(typePO.Size, "OS.PO(MKT).sz");
            }
            else if (order.PlaceOrder.OrderItem is GatewayLimitOrder)
            {
                var typePO = (GatewayLimitOrder)order.PlaceOrder.OrderItem;
                checkArgumentOnNullOrEmpty(typePO.Size, "OS.PO(LMT).sz");
                checkArgumentOnNullOrEmpty(typePO.LimitPrice, "OS.PO(LMT).limitprice");
                checkIcebergOrder(order.PlaceOrder, typePO);
            }
            else if (order.PlaceOrder.OrderItem is GatewayStopOrder)
            {
                var typePO = (GatewayStopOrder)order.PlaceOrder.OrderItem;
                checkArgumentOnNullOrEmpty(typePO.Size, "OS.PO(STP).sz");
                checkArgumentOnNullOrEmpty(typePO.StopPrice, "OS.PO(STP).stopprice");
                checkTrailingOrder(order, typePO.TrailOffset);
                checkQTSOrder(order, typePO.TriggerQuantity);
            }
            else if (order.PlaceOrder.OrderItem is GatewayStopLimitOrder)
            {
                var typePO = (GatewayStopLimitOrder)order.PlaceOrder.OrderItem;
                checkArgumentOnNullOrEmpty(typePO.Size, "OS.PO(STPLMT).sz");
                checkArgumentOnNullOrEmpty(typePO.StopPrice, "OS.PO(STPLMT).stopprice");
                checkArgumentOnNullOrEmpty(typePO.LimitPrice, "OS.PO(STPLMT).limitprice");
                checkTrailingOrder(order, typePO.TrailOffset);
                checkQTSOrder(order, typePO.TriggerQuantity);
            }
            else
            {
                throw new ApplicationException("Unknown OrderType");
            }

            // The common fields are checked only after the item-type branch, so an unknown item
            // type is reported before any missing symbol or account.
            checkArgumentOnNullOrEmpty(order.PlaceOrder.FullGatewayName, "OS.PO.sym");
            checkArgumentOnNullOrEmpty(order.PlaceOrder.AccountId.Value, "OS.PO.ACCTID.gwacctid");

            checkArgumentOnNullOrEmpty(order.PlaceOrder.Source.QuareviaId, "OS.PO.SRC.cqgid");
            checkArgumentOnNullOrEmpty(order.PlaceOrder.Source.UserName, "OS.PO.SRC.username");
            checkArgumentOnNullOrEmpty(order.PlaceOrder.When, "OS.PO.when");
            checkArgumentOnNullOrEmpty(order.TimeFirst, "OS.timefirst");
            checkArgumentOnNullOrEmpty(order.TimeLast, "OS.PO.timelast");
            checkArgumentOnNullOrEmpty(order.FillSize, "OS.PO.fillsz");
            checkArgumentOnNullOrEmpty(order.FillsCount, "OS.PO.fillcnt");
            checkArgumentOnNullOrEmpty(order.AverageFillPrice, "OS.PO.avfillprice");

            // Transactions are optional, but each one present must pass the full TS check. The
            // first failing transaction aborts the whole order status check.
            if (order.Transactions != null)
            {
                foreach (var transaction in order.Transactions)
                {
                    CheckTSStructure(transaction);
                }//foreach
            }

            // A compound order section, when present, must list at least one CORDER, and each
            // entry is checked for its position and item.
            if (order.PlaceCompoundOrder != null)
            {
                if (order.PlaceCompoundOrder.CompoundOrders == null || order.PlaceCompoundOrder.CompoundOrders.Length == 0)
                {
                    throw new ArgumentException("Missing element: OS.PCO.CORDER+");
                }

                foreach (var corder in order.PlaceCompoundOrder.CompoundOrders)
                {
                    CheckCORDERStructure(corder);
                }
            }
            // The business day range is validated last, and only its From value is required.
            CheckBDRangeStructure(order.BusinessDayRange);
        }

        /// <summary>
        /// Returns OrderState based on input GatewayOrderState.
        /// </summary>
        /// <param name="ostat">GatewayOrderState value</param>
        public static OrderState ConvertOSOrderStateFromGWFormat(Protocol.GatewayOrderState ostat)
        {
            // Translates the state of an order into the SDK state: Placed maps to InOrderBook and
            // FilledOCO to Filled. Any enum value without a case here throws ApplicationException.
            switch (ostat)
            {
                case Protocol.GatewayOrderState.InTransit:
                    return OrderState.InTransit;
                case Protocol.GatewayOrderState.RejT:
                    return OrderState.RejectedByGateway;
                case Protocol.GatewayOrderState.RejF:
                    return OrderState.RejectedByFCM;
                case Protocol.GatewayOrderState.Placed:
                    return OrderState.InOrderBook;
                case Protocol.GatewayOrderState.InTransitTimeout:
                    return OrderState.InTransitTimeout;
                case Protocol.GatewayOrderState.Expired:
                    return OrderState.Expired;
                case Protocol.GatewayOrderState.InCancel:
                    return OrderState.InCancel;
                case Protocol.GatewayOrderState.InModify:
                    return OrderState.InModify;
                case Protocol.GatewayOrderState.Cancelled:
                    return OrderState.Cancelled;
                case Protocol.GatewayOrderState.FilledOCO:
                    return OrderState.Filled;
                case Protocol.GatewayOrderState.Parked:
                    return OrderState.ParkedByGateway;
                case Protocol.GatewayOrderState.LiffeDisconnect:
                    return OrderState.LiffeDisconnect;
                case Protocol.GatewayOrderState.Contingent:
                    return OrderState.Contingent;
                case Protocol.GatewayOrderState.Busted:
                    return OrderState.Busted;
                case Protocol.GatewayOrderState.Activeat:
                    return OrderState.ActiveAt;
            }
            throw new ApplicationException("Unknown OrderState");
        }

        /// <summary>
        /// Maps the seven order-state filters used in queries one to one; an unmatched value throws
        /// ApplicationException.
        /// </summary>
        public static GatewayQueryFilter.OrderStatusFilter ConvertOrderFilterToGWFormat(GatewayOrderState gatewayOrderState)
        {
            switch (gatewayOrderState)
            {
                case GatewayOrderState.All:
                    return GatewayQueryFilter.OrderStatusFilter.All;
                case GatewayOrderState.Cancelled:
                    return GatewayQueryFilter.OrderStatusFilter.Cancelled;
                case GatewayOrderState.Exception:
                    return GatewayQueryFilter.OrderStatusFilter.Exception;
                case GatewayOrderState.Filled:
                    return GatewayQueryFilter.OrderStatusFilter.Filled;
                case GatewayOrderState.Final:
                    return GatewayQueryFilter.OrderStatusFilter.Final;
                case GatewayOrderState.NotFinal:
                    return GatewayQueryFilter.OrderStatusFilter.NotFinal;
                case GatewayOrderState.Parked:
                    return GatewayQueryFilter.OrderStatusFilter.Parked;
            }

            throw new ApplicationException("Unknown OrderFilter");
        }

        /// <summary>
        /// Null-checked shortcut that reads OrderStatus and applies
        /// ConvertOSOrderStateFromGWFormat, so it throws the same ApplicationException for unmapped
        /// states.
        /// </summary>
        public static OrderState GetOrderStateFromOS(GatewayOrderStatusMessage order)
        {
            if (order == null)
            {
                throw new ArgumentNullException("order");
            }
            return ConvertOSOrderStateFromGWFormat(order.OrderStatus);
        }

        /// <summary>
        /// An iceberg limit order, marked by an execution instruction of type "ICBRG" anywhere in
        /// the list, must carry a visible size. With no instruction array, nothing is checked.
        /// </summary>
        private static void checkIcebergOrder(GatewayPlaceOrder po, GatewayLimitOrder typePO)
        {
            if (po.ExecutionInstructions == null)
            {
                return;
            }

            bool exec_inst_found = po.ExecutionInstructions.Any((execInst) => execInst.Type == "ICBRG");
            if (exec_inst_found)
            {
                checkArgumentOnNullOrEmpty(typePO.VisibleSize, "OS.PO.LIMITORDERType.visible_sz");
            }
        }

        /// <summary>
        /// A "QT" execution instruction anywhere in the list makes the trigger quantity mandatory
        /// for stop and stop-limit orders. A null instruction array skips the check.
        /// </summary>
        private static void checkQTSOrder(GatewayOrderStatusMessage order, string triggerqty)
        {
            if (order.PlaceOrder.ExecutionInstructions == null)
            {
                return;
            }

            bool exec_inst_found = order.PlaceOrder.ExecutionInstructions.Any((execInst) => execInst.Type == "QT");
            if (exec_inst_found)
            {
                checkArgumentOnNullOrEmpty(triggerqty, "OS.PO.(ORDERTYPE).triggerqty");
            }
        }

        /// <summary>
        /// Requires a trail offset when the first execution instruction has type "TRAIL"; a null
        /// instruction array skips the check.
        /// </summary>
        private static void checkTrailingOrder(GatewayOrderStatusMessage order, string trailOffset)
        {
            if(order.PlaceOrder.ExecutionInstructions == null)
            {
                return;
            }

            foreach (GatewayExecutionInstructions exeInst in order.PlaceOrder.ExecutionInstructions)
            {
                if (exeInst.Type == "TRAIL")
                {
                    checkArgumentOnNullOrEmpty(trailOffset, "OS.PO.(ORDERTYPE).trailoffset");
                }
                break;
            }
        }

        #endregion
        #region LWORDERMOD is Leading Order Modification
        /// <summary>
        /// Checks an LWORDERMOD element for its placement GUID, order id, gateway account id and
        /// new stop price. Unlike CheckOSStructure, it has no nested elements to walk.
        /// </summary>
        public static void CheckLWORDERMODStructure(LWORDERMODType trailingPrice)
        {
            if (trailingPrice == null)
            {
                throw new ArgumentException("Missing element: LWORDERMOD");
            }
            checkArgumentOnNullOrEmpty(trailingPrice.poguid, "LWORDERMOD.poguid");
            checkArgumentOnNullOrEmpty(trailingPrice.orderid, "LWORDERMOD.orderid");
            checkArgumentOnNullOrEmpty(trailingPrice.gwacctid, "LWORDERMOD.gwacctid");
            checkArgumentOnNullOrEmpty(trailingPrice.newstpprice, "LWORDERMOD.newstpprice");
        }

        #endregion
        #region TS is Transaction State
        /// <summary>
        /// Check whether all mandatory fields are present
        /// </summary>
        /// <param name="transaction">GatewayTransactionState object to be checked</param>
        public static void CheckTSStructure(GatewayTransactionState transaction)
        {
            // Every transaction needs a timestamp and a transaction id. Further requirements
            // depend on the transaction state, and states without a case here need nothing more.
            if (transaction == null)
            {
                throw new ArgumentException("Missing element: TS");
            }
            checkArgumentOnNullOrEmpty(transaction.TimeStamp, "TS.when");
            checkArgumentOnNullOrEmpty(transaction.TransactionId, "TS.transid");
            switch (transaction.TransactionState)
            {
                // A fill must state its size and price and carry trade or strategy-leg detail.
                // Only trades are walked here. Trades may be null when only strategy legs are
                // present, hence the empty-sequence fallback in the loop.
                case TSTypeTstat.FILL:
                {
                    checkArgumentOnNullOrEmpty(transaction.FillSize, "TS.fillsz");
                    checkArgumentOnNullOrEmpty(transaction.FillPrice, "TS.fillprice");
                    if (transaction.Trades.IsNullOrEmpty() && transaction.StrategyLegs.IsNullOrEmpty())
                    {
                        throw new ArgumentException("Missing element: TS.TRADE or TS.STRATEGYLEGFILL");
                    }

                    foreach (GatewayTransactionTrade trade in transaction.Trades ?? Enumerable.Empty<GatewayTransactionTrade>())
                    {
                        CheckTradeStructure(trade);
                    }
                    break;
                }
                // Fill corrections must name the fill they change through reftransid. Only
                // FILLMODIFY may bring replacement trades, and those are checked when present.
                case TSTypeTstat.FILLCANCELED:
                case TSTypeTstat.FILLBUSTED:
                case TSTypeTstat.FILLMODIFY:
                {
                    checkArgumentOnNullOrEmpty(transaction.ReferenceTransactionId, "TS.reftransid");
                    if (transaction.TransactionState == TSTypeTstat.FILLMODIFY && transaction.Trades.IsNullOrEmpty() == false)
                    {
                        foreach (GatewayTransactionTrade trade in transaction.Trades)
                        {
                            CheckTradeStructure(trade);
                        }
                    }
                    break;
                }
            }
        }


        /// <summary>
        /// Only the starting business day of the range is required.
        /// </summary>
        public static void CheckBDRangeStructure(GatewayBusinessDaysRange range)
        {
            checkArgumentOnNullOrEmpty(range.From, "BDRANGE.bd_from");
        }
        /// <summary>
        /// Same rule as CheckBDRangeStructure, applied to the business-days-to-current filter.
        /// </summary>
        public static void CheckBDToCurStructure(GatewayQueryFilter.BusinessDaysToCurrent range)
        {
            checkArgumentOnNullOrEmpty(range.BusinessDayFrom, "BDTOCUR.bd_from");
        }

        /// <summary>
        /// Each trade needs a statement date, contract type, currency and gateway trade id.
        /// </summary>
        public static void CheckTradeStructure(GatewayTransactionTrade trade)
        {
            checkArgumentOnNullOrEmpty(trade.StatementDate, "TRADE.stmtdate");
            checkArgumentOnNullOrEmpty(trade.ContractType, "TRADE.ctype");
            checkArgumentOnNullOrEmpty(trade.Currency, "TRADE.currency");
            checkArgumentOnNullOrEmpty(trade.TradeId, "TRADE.gwtradeid");
        }
        #endregion
        /// <summary>
        /// Converts TSTypeTstat value into OrderTransactionType value.
        /// </summary>
        /// <param name="tstat">TSTypeTstat value to be converted.</param>
        /// <returns>OrderTransactionType value</returns>
        public static OrderTransactionType ConvertTSTransactionTypeFromGWFormat(TSTypeTstat tstat)
        {
            // Unlike the other enum converters, an unknown state does not throw. It is logged as
            // an error through the logger component and returned as Undefined, so the caller gets
            // a value instead of an exception. Placed maps to AckPlaced here, not to an order
            // state.
            switch (tstat)
            {
                case TSTypeTstat.INTRANSIT:
                    return OrderTransactionType.InTransit;
                case TSTypeTstat.RejT:
                    return OrderTransactionType.RejectedByGateway;
                case TSTypeTstat.Placed:
                    return OrderTransactionType.AckPlaced;
                case TSTypeTstat.INTRANSITTIMEOUT:
                    return OrderTransactionType.InTransitTimeout;
                case TSTypeTstat.RejF:
                    return OrderTransactionType.RejectedByFCM;
                case TSTypeTstat.EXPIRED:
                    return OrderTransactionType.Expired;
                case TSTypeTstat.INCANCEL:
                    return OrderTransactionType.InCancel;
                case TSTypeTstat.INMODIFY:
                    return OrderTransactionType.InModify;
                case TSTypeTstat.AMOD:
                    return OrderTransactionType.AckModified;
                case TSTypeTstat.ACAN:
                    return OrderTransactionType.AckCancelled;
                case TSTypeTstat.FILL:
                    return OrderTransactionType.Fill;
                case TSTypeTstat.MODREJ:
                    return OrderTransactionType.ModifyRejected;
                case TSTypeTstat.CANREJ:
                    return OrderTransactionType.CancelRejected;
                case TSTypeTstat.FILLED:
                    return OrderTransactionType.ParkedByGateway;
                case TSTypeTstat.OCOCHANGE:
                    return OrderTransactionType.LinkedOrderChange;
                case TSTypeTstat.FILLMODIFY:
                    return OrderTransactionType.FillModified;
                case TSTypeTstat.DISCONNECTEDLIFFEDISCONNECT:
                    return OrderTransactionType.DisconnectedLiffeDisconnect;
                case TSTypeTstat.FILLCANCELED:
                    return OrderTransactionType.FillCancelled;
                case TSTypeTstat.FILLBUSTED:
                    return OrderTransactionType.FillBusted;
                case TSTypeTstat.AACT:
                    return OrderTransactionType.AckActiveAt;
                case TSTypeTstat.SYNTH:
                    return OrderTransactionType.SyntheticActivated;
                case TSTypeTstat.OCORej: 
                    return OrderTransactionType.LinkedChangeRejected;
                case TSTypeTstat.NOPS:
                    return OrderTransactionType.NotOperational;
                case TSTypeTstat.SPEC:
                    return OrderTransactionType.SpecialFixServiceStatusResponse;
                case TSTypeTstat.MODTIMEOUT:
                    return OrderTransactionType.InModifyTimeout;
                case TSTypeTstat.CANTIMEOUT:
                    return OrderTransactionType.InCancelTimeout;
                case TSTypeTstat.SYNTHFAIL:
                    return OrderTransactionType.SyntheticFailed;
                case TSTypeTstat.SYNTHHANG:
                    return OrderTransactionType.SyntheticHang;
                case TSTypeTstat.SYNTHOVERFILL:
                    return OrderTransactionType.SyntheticOverfill;
                case TSTypeTstat.SETUSRATTR:
                    return OrderTransactionType.SetUserAttributes;
                case TSTypeTstat.CHANGED:
                    return OrderTransactionType.InformationChanged;
                case TSTypeTstat.INFORM:
                    return OrderTransactionType.InformationMessage;
                default:
                    // The formatted enum shows its name, or its number when the value has no named
                    // member.
                    string message = string.Format("Unknown or unexpected OrderTransactionType: '{0}'", tstat);

                    ComponentHome<ILogger>.GetComponent().Error(message);
                    return OrderTransactionType.Undefined;
            }
        }

        /// <summary>
        /// Converts some string to FutureOrOption value.
        /// </summary>
        /// <param name="flag">String value to be converted.</param>
        /// <returns>FutureOrOption value</returns>
        public static FutureOrOption ConvertFutureOrOptionFromGWFormat(string flag)
        {
            // Single-letter, case-sensitive flags: "F" is future, "O" option, "T" or "W" fixed
            // income, "X" cash spot. Anything else, including null or a lowercase "f", yields
            // Unknown rather than an error.
            FutureOrOption oResult;
            if (flag == "F")
            {
                oResult = FutureOrOption.Future;
            }
            else if (flag == "O")
            {
                oResult = FutureOrOption.Option;
            }
            else if (flag == "T" || flag == "W")
            {
                oResult = FutureOrOption.FixedIncome;
            }
            else if (flag == "X")
            {
                oResult = FutureOrOption.CashSpot;
            }
            else
            {
                oResult = FutureOrOption.Unknown;
            }

            return oResult;
        }

        /// <summary>
        /// Null-checked shortcut over ConvertTSTransactionTypeFromGWFormat, so an unknown state
        /// comes back as Undefined.
        /// </summary>
        public static OrderTransactionType GetTransactionTypeFromTS(GatewayTransactionState transaction)
        {
            if (transaction == null)
            {
                throw new ArgumentNullException("transaction");
            }
            return ConvertTSTransactionTypeFromGWFormat(transaction.TransactionState);
        }
        
        /// <summary>
        /// The old order type is optional, so OldOrderTypeSpecified must be true before
        /// OldOrderType is read. An absent value raises ArgumentOutOfRangeException, while a
        /// present but unmapped type raises ApplicationException.
        /// </summary>
        public static OrderType GetPreviousOrderTypeFromTS(GatewayTransactionState transaction)
        {
            if (transaction == null)
            {
                throw new ArgumentNullException("transaction");
            }

            if (!transaction.OldOrderTypeSpecified)
            {
                throw new ArgumentOutOfRangeException("transaction", "Previous Order Type is n/a");
            }

            switch (transaction.OldOrderType)
            {
                case GatewayOrderType.MKT:
                    return OrderType.Market;
                case GatewayOrderType.LMT:
                    return OrderType.Limit;
                case GatewayOrderType.STP:
                    return OrderType.Stop;
                case GatewayOrderType.STPLMT:
                    return OrderType.StopLimit;
            }

            throw new ApplicationException("Unknown OrderType");
        }

        /// <summary>
        /// Same rules as GetPreviousOrderTypeFromTS, applied to NewOrderTypeSpecified and
        /// NewOrderType.
        /// </summary>
        public static OrderType GetNewOrderTypeFromTS(GatewayTransactionState transaction)
        {
            if (transaction == null)
            {
                throw new ArgumentNullException("transaction");
            }

            if (!transaction.NewOrderTypeSpecified)
            {
                throw new ArgumentOutOfRangeException("transaction", "New Order Type is n/a");
            }
            
            switch (transaction.NewOrderType)
            {
                case GatewayOrderType.MKT:
                    return OrderType.Market;
                case GatewayOrderType.LMT:
                    return OrderType.Limit;
                case GatewayOrderType.STP:
                    return OrderType.Stop;
                case GatewayOrderType.STPLMT:
                    return OrderType.StopLimit;
            }
            
            throw new ApplicationException("Unknown OrderType");
        }

        /// <summary>
        /// Converts an SDK peg to a gateway peg: BestAsk becomes LastBestAsk and BestBid becomes
        /// LastBestBid. An unmatched value falls back to Undefined instead of throwing, as in the
        /// inverse below, so the four known values survive a round trip.
        /// </summary>
        public static GatewayLimitOrder.TrailPeg ConvertTrailingPegToGWFormat(TrailingPeg trailingPeg)
        {
            switch (trailingPeg)
            {
                case TrailingPeg.BestAsk:
                    return GatewayLimitOrder.TrailPeg.LastBestAsk;
                case TrailingPeg.BestBid:
                    return GatewayLimitOrder.TrailPeg.LastBestBid;
                case TrailingPeg.LastTrade:
                    return GatewayLimitOrder.TrailPeg.LastTrade;
                case TrailingPeg.Undefined:
                    return GatewayLimitOrder.TrailPeg.Undefined;
            }
            return GatewayLimitOrder.TrailPeg.Undefined;
        }
        /// <summary>
        /// Inverse mapping; any value without a case also gives Undefined.
        /// </summary>
        public static TrailingPeg ConvertTrailingPegFromGWFormat(GatewayLimitOrder.TrailPeg trailPegType)
        {
            switch (trailPegType)
            {
                case GatewayLimitOrder.TrailPeg.LastBestAsk:
                    return TrailingPeg.BestAsk;
                case GatewayLimitOrder.TrailPeg.LastBestBid:
                    return TrailingPeg.BestBid;
                case GatewayLimitOrder.TrailPeg.LastTrade:
                    return TrailingPeg.LastTrade;
                case GatewayLimitOrder.TrailPeg.Undefined:
                    return TrailingPeg.Undefined;
            }
            return TrailingPeg.Undefined;
        }
        #endregion

        /// <summary>
        /// Shared guard for required string fields: null or empty fails, but whitespace-only text
        /// passes. The label is used both in the message and as ParamName, so a missing
        /// "TRADE.currency" yields ParamName "TRADE.currency".
        /// </summary>
        private static void checkArgumentOnNullOrEmpty(string argumentValue, string argumentName)
        {
            if (string.IsNullOrEmpty(argumentValue))
            {
                throw new ArgumentException(string.Format("Missing element: {0}", argumentName), argumentName);
            }
        }

        #region PCO is Place compound order
        /// <summary>
        /// Check whether all mandatory fields are present
        /// </summary>
        /// <param name="pco">GatewayPlaceCompoundOrder object to be checked</param>
        public static void CheckPCOStructure(GatewayPlaceCompoundOrder pco)
        {
            // Checks only the place-compound-order envelope: its GUID and a non-empty
            // CompoundOrders array. The individual CORDER entries are not checked here, whereas
            // CheckOSStructure checks them through CheckCORDERStructure.
            if (pco == null)
            {
                throw new ArgumentException("Missing element: PCO");
            }
            checkArgumentOnNullOrEmpty(pco.PlaceCompoundOrderGuid, "pcoguid");

            if (pco.CompoundOrders == null || pco.CompoundOrders.Length == 0)
            {
                throw new ArgumentException("There are no CORDERS");
            }
        }

        /// <summary>
        /// Each compound order entry needs a position and a non-null order item; the item's own
        /// fields are not examined.
        /// </summary>
        public static void CheckCORDERStructure(CORDERType order)
        {
            if (order == null)
            {
                throw new ArgumentException("Missing element: CORDER");
            }

            checkArgumentOnNullOrEmpty(order.pos, "pos");

            if (order.Item == null)
            {
                throw new ArgumentException("Missing element: OrderItem");
            }
        }
        #endregion

        #region REJECT message check
        /// <summary>
        /// Checks the message text, reject code and action GUID in that order, so the first missing
        /// one is reported. Unlike checkArgumentOnNullOrEmpty, these exceptions carry no ParamName.
        /// </summary>
        public static void CheckREJECTStructure(GatewayReject message)
        {
            if (string.IsNullOrEmpty(message.Message))
            {
                throw new ArgumentException("Missing element: REJECT.MSG");
            }
            if (string.IsNullOrEmpty(message.RejectCode))
            {
                throw new ArgumentException("Missing element: REJECT.rejectcode");
            }
            if (string.IsNullOrEmpty(message.OrderActionGuid))
            {
                throw new ArgumentException("Missing element: REJECT.oa_guid");
            }
        }
        #endregion
        #endregion
    }
}
