/*
 * Wraps a gateway account number so it can be compared and hashed as a value. Equality and the
 * hash code both use only GatewayAccountId, so two instances with the same number match as
 * dictionary keys. Comment always starts empty and can only be changed inside the class.
 */
using System;
using QUAREVIA.Framework.Core.Utility;

namespace QUAREVIA.Market.Domain.Data
{
    /// <summary>
    /// Identifier of a gateway account.
    /// </summary>
    public sealed class AccountId : IEquatable<AccountId>
    {
        public AccountId(int gatewayAccountId)
        {
            GatewayAccountId = gatewayAccountId;
            Comment = string.Empty;
        }

        public int GatewayAccountId { get; private set; }

        public string Comment { get; private set; }

        /// <summary>
        /// Zero and negative numbers count as invalid; for example 0 and -5 fail, and 1 passes.
        /// </summary>
        public bool IsValid()
        {
            return GatewayAccountId > 0;
        }

        public override string ToString()
        {
            return GatewayAccountId.ToString();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as AccountId);
        }

        public override int GetHashCode()
        {
            return HashCodeUtility.hash(HashCodeUtility.SEED, GatewayAccountId);
        }

        public bool Equals(AccountId other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            return other.GatewayAccountId == GatewayAccountId;
        }
    }
}
