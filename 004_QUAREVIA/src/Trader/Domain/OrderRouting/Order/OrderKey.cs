/*
 * An immutable value key that pairs a client order GUID with an account id, so lookups match only
 * when both agree. The operators and both Equals overloads share the same field comparison.
 */
using System;
using QUAREVIA.Trader.Core.Utility;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
    /// <summary>
    /// Identifies an order by the GUID the client gave it and its account, so the same GUID under
    /// two accounts gives two keys.
    /// </summary>
    public struct OrderKey : IEquatable<OrderKey>
    {
        public readonly Guid OrderGuid;
        public readonly int AccountId;

        public OrderKey(Guid orderGuid, int accountId)
        {
            OrderGuid = orderGuid;
            AccountId = accountId;
        }

        public bool Equals(OrderKey other)
        {
            return other.OrderGuid == OrderGuid && other.AccountId == AccountId;
        }

        public override bool Equals(object obj)
        {
            // A null or any boxed value of another type yields false before the cast is tried.
            return obj is OrderKey && Equals((OrderKey) obj);
        }

        public override int GetHashCode()
        {
            // Equal keys always hash alike because both fields feed the XOR; differing keys may
            // collide, and Equals separates them.
            return OrderGuid.GetHashCode() ^ AccountId;
        }

        public static bool operator ==(OrderKey left, OrderKey right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(OrderKey left, OrderKey right)
        {
            return !left.Equals(right);
        }

        public override string ToString()
        {
            return new ToStringUtility(GetType()).Append("OrderGuid", OrderGuid).Append("AccountId", AccountId).ToString();
        }
    }
}
