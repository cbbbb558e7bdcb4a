/*
 * Turns a GatewayEnvironmentChange received from the gateway into a read-only response message.
 * RegisterFactory puts a nested MessageFactory into the shared type-to-factory dictionary, and
 * that factory builds the message from the raw data. The constructor converts the change-type
 * string to EnvironmentChangeType and copies the message id, the last-chunk flag and the
 * additional data. It also flattens every FCM's accounts into one AccountData list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.EventArgs;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol
{
    public sealed class EnvironmentChangeMessage : GatewayResponseMessage
    {
        private readonly EnvironmentChangeType _environmentChangeType;
        private readonly IEnumerable<AccountData> _accounts;

        /// <summary>
        /// Hands the dictionary to a new MessageFactory, whose base class performs the registration
        /// for the GatewayEnvironmentChange type.
        /// </summary>
        internal static void RegisterFactory(IDictionary<Type, IGatewayResponseMessageFactory> factories)
        {
            new MessageFactory().Register(factories);
        }

        internal EnvironmentChangeMessage(GatewayEnvironmentChange data)
        {
            _environmentChangeType = convertToEnvironmentChangeType(data.ChangeType);
            MessageId = data.MessageId;
            // The gateway sends the flag in its own boolean form; ToBoolean turns it into a bool.
            IsLastChunk = data.IsLastChunk.ToBoolean();
            AdditionalData = data.AdditionalData;
            // Accounts are read last, so a parse failure there throws after the other fields are
            // set; no message object is returned in that case.
            _accounts = getAccounts(data);
        }

        public string MessageId { get; private set; }

        public bool IsLastChunk { get; private set; }

        public IEnumerable<AccountData> Accounts
        {
            [DebuggerStepThrough]
            get { return _accounts; }
        }

        /// <summary>
        /// Projected again on every enumeration, so it always reflects the same stored list.
        /// </summary>
        public IEnumerable<Int32> AccountIds
        {
            get { return _accounts.Select(account => account.AccountID); }
        }

        public EnvironmentChangeType EnvChangeType
        {
            [DebuggerStepThrough]
            get { return _environmentChangeType; }
        }

        public GatewayDataList[] AdditionalData { get; private set; }

        /// <summary>
        /// Matching ignores case: "Current_Day_Balance" lowers to "current_day_balance" and gives
        /// CURRENT_DAY_BALANCE. Null, empty and unrecognised strings give UNSUPPORTED rather than
        /// throwing.
        /// </summary>
        private static EnvironmentChangeType convertToEnvironmentChangeType(string ecType)
        {
            if (string.IsNullOrEmpty(ecType))
                return EnvironmentChangeType.UNSUPPORTED;
            switch (ecType.ToLowerInvariant())
            {
                case "statement_event":
                    return EnvironmentChangeType.STATEMENT_EVENT;
                case "statement_event_ex":
                    return EnvironmentChangeType.STATEMENT_EVENT_EX;
                case "current_day_position":
                    return EnvironmentChangeType.CURRENT_DAY_POSITION;
                case "current_day_balance":
                    return EnvironmentChangeType.CURRENT_DAY_BALANCE;
                case "current_day_statement":
                    return EnvironmentChangeType.CURRENT_DAY_STATEMENT;
                case "current_day_currency":
                    return EnvironmentChangeType.CURRENT_DAY_CURRENCY;
                case "account_authorization":
                    return EnvironmentChangeType.ACCOUNT_AUTHORIZATION;
                default:
                    return EnvironmentChangeType.UNSUPPORTED;
            }
        }

        /// <summary>
        /// Returns an empty sequence when FCMs is null; otherwise it returns a list ordered by FCM,
        /// then by account. For example, an FCM holding accounts A and B adds two entries, each
        /// carrying that FCM's id, name and type.
        /// </summary>
        private static IEnumerable<AccountData> getAccounts(GatewayEnvironmentChange data)
        {
            if (data.FCMs == null)
                return Enumerable.Empty<AccountData>();

            var accounts = new List<AccountData>();
            
            foreach (var fcm in data.FCMs)
            {
                foreach (var account in fcm.Accounts)
                {
                    var accountId = account.AccountId;
                    // The gateway id is a string. int.Parse with the invariant culture throws if
                    // it is not an integer in Int32 range, e.g. "12345" parses but "12a" does not.
                    var acd = new AccountData(
                        int.Parse(accountId.Value, CultureInfo.InvariantCulture),
                        account.FcmAccountId,
                        account.Name,
                        account.PreviousCloseDate.ToGatewayDateTime(),
                        fcm.FcmId,
                        fcm.FcmName,
                        fcm.FcmType);
                    accounts.Add(acd);
                }
            }
            return accounts;
        }

        private class MessageFactory : GatewayResponseMessageFactoryBase<GatewayEnvironmentChange>
        {
            /// <summary>
            /// Called by the factory base with already-typed data; it simply runs the internal
            /// constructor.
            /// </summary>
            protected override GatewayResponseMessage GetMessage(GatewayEnvironmentChange data)
            {
                return new EnvironmentChangeMessage(data);
            }
        }
    }
}
