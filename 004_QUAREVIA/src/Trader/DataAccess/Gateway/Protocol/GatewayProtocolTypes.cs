/*
 * Declares the contracts a gateway command works with: its request, the responses it may claim,
 * and the matching of the two. It also holds small protocol value types: algorithm ids, currency
 * rates, and conversions for gateway booleans and date-times. Each response message class
 * registers a private factory into a dictionary keyed by Type. That factory builds the message
 * from the deserialized gateway element. LogonAckMessage flattens the accounts of every FCM into
 * one list; S2CQueryResponse exposes a query chunk's id, error, first data list and order
 * statuses.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using QUAREVIA.Trader.DataAccess.Resources;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol
{
    /// <summary>A client request that a gateway command sends.</summary>
    public interface IGatewayRequest
    {
    }

    /// <summary>A server message that a pending gateway command may claim.</summary>
    public interface IGatewayResponse
    {
    }

    /// <summary>Matches a response with the request it answers.</summary>
    public interface IGatewayMatch<TRequest, TResponse>
    {
        /// <summary>Calls <paramref name="onMatch"/> and returns true when this response answers the request.</summary>
        bool Match(TRequest request, Action<TResponse> onMatch);
    }

    /// <summary>A request sent to the gateway whose reply the command itself handles.</summary>
    public interface IGatewayCommand
    {
        IGatewayRequest GetRequestMessage();

        /// <summary>Handles the response and returns true when it belongs to this command.</summary>
        bool DispatchResponse(IGatewayResponse response);

        void Cancel();
    }

    public enum CompoundOrderType
    {
        OrderPlacesOrder,
        OrderCancelsOrder,
        Spread,
        Batch,
        BracketSingleLegOrder
    }

    public enum OrderActionType
    {
        PlaceOrder,
        ModifyOrder,
        CancelOrder,
        CancellAllOrders,
        ActivateOrder,
        ActivateAllOrders,
        ModifyCompoundOrder,
        SetUserAttribute
    }

    public enum FutureOrOption
    {
        Unknown,
        Future,
        Option,
        FixedIncome,
        CashSpot
    }

    /// <summary>
    /// Algorithm that originated an order action: either an id (quarevia-generated or a vendor's) or
    /// a quarevia description still to be resolved into an id.
    /// </summary>
    public sealed class AlgorithmId
    {
        /// <summary>
        /// Id is null here, so IsEmpty is true and ToString gives "".
        /// </summary>
        public static readonly AlgorithmId Empty = new AlgorithmId(null, false, false);

        private AlgorithmId(string id, bool isQuareviaGeneratedId, bool isDescription)
        {
            Id = id;
            IsQuareviaGeneratedId = isQuareviaGeneratedId;
            IsDescription = isDescription;
        }

        public string Id { get; private set; }

        public bool IsQuareviaGeneratedId { get; private set; }

        public bool IsDescription { get; private set; }

        /// <summary>
        /// An id of "" is empty too, so any factory given an empty string yields an id that reports
        /// IsEmpty.
        /// </summary>
        public bool IsEmpty
        {
            get { return string.IsNullOrEmpty(Id); }
        }

        public static AlgorithmId CreateQuareviaGeneratedAlgorithmId(string id)
        {
            return new AlgorithmId(id, true, false);
        }

        /// <summary>
        /// Id holds the description text itself, with both flags set; a vendor id has both flags
        /// false.
        /// </summary>
        public static AlgorithmId CreateQuareviaGeneratedAlgorithmDescription(string description)
        {
            return new AlgorithmId(description, true, true);
        }

        public static AlgorithmId CreateVendorAlgorithmId(string id)
        {
            return new AlgorithmId(id, false, false);
        }

        public override string ToString()
        {
            return Id ?? string.Empty;
        }
    }

    /// <summary>Rate of a currency to the master currency of an FCM; sorted by FCM, currency, master currency.</summary>
    public sealed class CurrencyData : IComparable<CurrencyData>
    {
        public CurrencyData(int fcmId, string currency, string masterCurrency, decimal rateToMaster)
        {
            FcmId = fcmId;
            Currency = currency;
            MasterCurrency = masterCurrency;
            RateToMaster = rateToMaster;
        }

        public int FcmId { get; private set; }

        public string Currency { get; private set; }

        public string MasterCurrency { get; private set; }

        public decimal RateToMaster { get; private set; }

        public int CompareTo(CurrencyData other)
        {
            // Null sorts before every instance.
            if (other == null)
                return 1;
            // Example: (1, "usd", "EUR") against (1, "USD", "GBP") ties on the FCM, ties on the
            // currency ignoring case, then "EUR" before "GBP" gives a negative result.
            int result = FcmId.CompareTo(other.FcmId);
            if (result == 0)
                result = string.Compare(Currency, other.Currency, StringComparison.OrdinalIgnoreCase);
            if (result == 0)
                result = string.Compare(MasterCurrency, other.MasterCurrency, StringComparison.OrdinalIgnoreCase);
            return result;
        }
    }

    /// <summary>Conversions of the gateway's boolean type.</summary>
    public static class GatewayBooleanExtensions
    {
        public static bool ToBoolean(this GatewayBoolean value)
        {
            // Only True maps to true; every other GatewayBoolean value gives false.
            return value == GatewayBoolean.True;
        }

        public static GatewayBoolean ToGatewayBoolean(this bool value)
        {
            return value ? GatewayBoolean.True : GatewayBoolean.False;
        }
    }

    /// <summary>Reading gateway date-times.</summary>
    public static class StringExtensions
    {
        internal const string GATEWAY_DATE_TIME_FORMAT = "yyyy-MM-dd'T'HH:mm:ss.fff";

        /// <summary>
        /// TryParseExact accepts a match of any one of these formats, so the value may carry
        /// milliseconds, whole seconds only, or a date alone, which parses to midnight.
        /// </summary>
        private static readonly string[] _formats = { GATEWAY_DATE_TIME_FORMAT, "yyyy-MM-dd'T'HH:mm:ss", "yyyy-MM-dd" };

        /// <summary>The date-time a gateway string holds; DateTime.MinValue when it is empty or not one.</summary>
        public static DateTime ToGatewayDateTime(this string gatewayDateTime)
        {
            DateTime result;
            if (string.IsNullOrEmpty(gatewayDateTime)
                || !DateTime.TryParseExact(gatewayDateTime, _formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
            {
                // MinValue stands for both an empty and an unreadable string, so callers cannot
                // tell the two apart.
                return DateTime.MinValue;
            }
            return result;
        }
    }

    /// <summary>Writing gateway date-times.</summary>
    public static class DateTimeExtensions
    {
        public static string ToGatewayString(this DateTime dateTime)
        {
            // Always writes milliseconds with the first read format, so the text reads back
            // through ToGatewayDateTime. No time zone is written, and none is read back.
            return dateTime.ToString(StringExtensions.GATEWAY_DATE_TIME_FORMAT, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>The answer to a gateway logon.</summary>
    public sealed class LogonAckMessage : GatewayResponseMessage
    {
        public readonly bool Success;

        public readonly int TraderId;

        public readonly bool IsLastChunk;

        public readonly string FailureMessage;

        public readonly string LocalizableFailureMessage;

        public readonly IList<AccountData> Accounts;

        /// <summary>
        /// Hands the dictionary to a factory that builds this message from GatewayLogOnAck data;
        /// the transformer then finds it by the data's type.
        /// </summary>
        internal static void RegisterFactory(IDictionary<Type, IGatewayResponseMessageFactory> factories)
        {
            new MessageFactory().Register(factories);
        }

        private LogonAckMessage(GatewayLogOnAck data)
        {
            Success = data.Success.ToBoolean();
            TraderId = GatewayUtilities.ConvertIntFromGWFormatOptional(data.TraderId);
            IsLastChunk = data.IsLastChunk.ToBoolean();
            // A missing message becomes "", so FailureMessage is never null and the localization
            // lookup always gets a string.
            FailureMessage = (string)data.Message ?? string.Empty;
            LocalizableFailureMessage = GatewayMessagesResourceUtility.GetLocalizedMessageForLogonAckFailureMessage(FailureMessage);
            Accounts = getAccounts(data.FCMs);
        }

        private static IList<AccountData> getAccounts(GatewayFcm[] fcms)
        {
            var accounts = new List<AccountData>();
            // A null FCM array, or an FCM with a null account array, adds nothing, so an ack with
            // no FCMs gives an empty list rather than failing.
            foreach (var fcm in fcms ?? new GatewayFcm[0])
            {
                foreach (var account in fcm.Accounts ?? new GatewayAccount[0])
                {
                    // Each account is paired with its own FCM's id, name, type and class. The
                    // account id must be a decimal integer or int.Parse throws, and an unreadable
                    // previous close date becomes DateTime.MinValue.
                    accounts.Add(new AccountData(
                        int.Parse(account.AccountId.Value, CultureInfo.InvariantCulture),
                        account.FcmAccountId,
                        account.Name,
                        account.PreviousCloseDate.ToGatewayDateTime(),
                        fcm.FcmId,
                        fcm.FcmName,
                        fcm.FcmType,
                        fcm.FcmClass));
                }
            }
            return accounts;
        }

        /// <summary>
        /// Nested and private, so this message can only be created through the registered factory.
        /// </summary>
        private class MessageFactory : GatewayResponseMessageFactoryBase<GatewayLogOnAck>
        {
            protected override GatewayResponseMessage GetMessage(GatewayLogOnAck data)
            {
                return new LogonAckMessage(data);
            }
        }
    }

    /// <summary>A chunk of the response to a query.</summary>
    public sealed class S2CQueryResponse : GatewayResponseMessage
    {
        private readonly GatewayQueryResponse _response;

        internal static void RegisterFactory(IDictionary<Type, IGatewayResponseMessageFactory> factories)
        {
            new MessageFactory().Register(factories);
        }

        public S2CQueryResponse(GatewayQueryResponse response)
        {
            _response = response;
            Guid messageId;
            // Guid.TryParse fails on a missing or malformed query id, leaving Guid.Empty, which
            // matches no query.
            MessageId = Guid.TryParse(response.QueryId, out messageId) ? messageId : Guid.Empty;
            IsQueryManagerBroken = response.IsQueryManagerBroken.ToBoolean();
            ErrorCode = GatewayUtilities.ConvertIntFromGWFormatOptional(response.ErrorCode);
            FailureMessage = (string)response.Message ?? string.Empty;
            // Items may mix data lists and order statuses; the loop keeps only the first
            // GatewayDataList and ignores any later ones.
            if (response.Items != null)
            {
                foreach (var item in response.Items)
                {
                    if (DList == null)
                        DList = item as GatewayDataList;
                }
            }
        }

        /// <summary>The identifier of the query this chunk answers.</summary>
        public Guid MessageId { get; private set; }

        public bool IsQueryManagerBroken { get; private set; }

        /// <summary>The error code, Int32.MinValue when the query succeeded.</summary>
        public int ErrorCode { get; private set; }

        public string FailureMessage { get; private set; }

        /// <summary>The data list of the chunk; null when it holds none.</summary>
        public GatewayDataList DList { get; private set; }

        /// <summary>The order statuses of the chunk.</summary>
        public GatewayOrderStatusMessage[] Orders
        {
            // The array is rebuilt from the items on every get, in their document order. It is
            // empty when the chunk has no order status items.
            get
            {
                var orders = new List<GatewayOrderStatusMessage>();
                if (_response.Items != null)
                {
                    foreach (var item in _response.Items)
                    {
                        var order = item as GatewayOrderStatusMessage;
                        if (order != null)
                            orders.Add(order);
                    }
                }
                return orders.ToArray();
            }
        }

        public bool IsLastChunk()
        {
            // Read from the response on each call; GatewayLoginModule uses the same flag on
            // LogonAckMessage to wait for the last chunk before handing on the accounts.
            return _response.IsLastChunk.ToBoolean();
        }

        private class MessageFactory : GatewayResponseMessageFactoryBase<GatewayQueryResponse>
        {
            protected override GatewayResponseMessage GetMessage(GatewayQueryResponse data)
            {
                return new S2CQueryResponse(data);
            }
        }
    }
}

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol
{
    /// <summary>Reject codes of order actions.</summary>
    public static class RejectCode
    {
        /// <summary>
        /// An order action that succeeded reports this code.
        /// </summary>
        public const int Success = 0;
    }

    /// <summary>Whether an order may execute against the book at once (aggressive) or not.</summary>
    public enum OrderAggressive
    {
        /// <summary>
        /// The numeric values are explicit, so Aggressive is 0 and Passive is 1 whatever the member
        /// order.
        /// </summary>
        Aggressive = 0,
        Passive = 1
    }
}
