/*
 * Value key pairing a gateway transaction id with an account id, equal only when both match and
 * ordered first by transaction id, then by account.
 */
using System;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;

namespace QUAREVIA.Trader.Domain.OrderRouting.Transaction
{
    public struct TransactionKey : IComparable<TransactionKey>, IEquatable<TransactionKey>
    {
        public readonly GatewayId TransactionId;
        public readonly int AccountId;
        
        public TransactionKey(GatewayId transactionId, int accountId)
        {
            TransactionId = transactionId;
            AccountId = accountId;
        }

        public bool Equals(TransactionKey other)
        {
            return other.TransactionId == TransactionId && other.AccountId == AccountId;
        }

        public int CompareTo(TransactionKey other)
        {
            var transactionCompare = GatewayIdComparer.Instance.Compare(TransactionId, other.TransactionId);

            // Account id only breaks ties: (T, 5) against (T, 7) gives a transaction comparison of
            // 0, then 5.CompareTo(7), a negative value.
            return transactionCompare == 0 ? AccountId.CompareTo(other.AccountId) : transactionCompare;
        }

        public override string ToString()
        {
            return new ToStringUtility(GetType()).Append("TransactionId", TransactionId).Append("AccountId", AccountId).ToString();
        }
    }
}
