/*
 * Wraps a gateway id string so that null and "" both become the same invalid value, which is also
 * what default(GatewayId) holds. Equality and hashing are ordinal on that string, and ordering is
 * left to GatewayIdComparer.
 */
using System;

namespace QUAREVIA.Trader.DataAccess.Gateway
{
    /// <summary>
    /// An identifier the gateway gives to orders, transactions and trades; it converts to and from
    /// its string form. The empty id is not valid.
    /// </summary>
    [Serializable]
    public struct GatewayId : IEquatable<GatewayId>, IComparable<GatewayId>
    {
        public static readonly GatewayId Empty = new GatewayId(null);

        private readonly string _value;

        public GatewayId(string value)
        {
            // Normalizing here means new GatewayId(""), Empty and default(GatewayId) are all equal
            // and all have IsValid false.
            _value = string.IsNullOrEmpty(value) ? null : value;
        }

        public bool IsValid
        {
            get { return _value != null; }
        }

        public static implicit operator string(GatewayId id)
        {
            // An invalid id becomes "", and converting "" back gives an invalid id again, so the
            // round trip keeps validity.
            return id._value ?? string.Empty;
        }

        public static implicit operator GatewayId(string value)
        {
            return new GatewayId(value);
        }

        public static bool operator ==(GatewayId left, GatewayId right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(GatewayId left, GatewayId right)
        {
            return !left.Equals(right);
        }

        public bool Equals(GatewayId other)
        {
            // The comparison is ordinal and case-sensitive, so "A1" and "a1" are different ids.
            return string.Equals(_value, other._value, StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            return obj is GatewayId && Equals((GatewayId)obj);
        }

        public override int GetHashCode()
        {
            // Every invalid id holds null and hashes to 0, which agrees with Equals treating them
            // all as equal.
            return _value == null ? 0 : _value.GetHashCode();
        }

        /// <summary>Numeric ids compare by value, as <see cref="GatewayIdComparer"/> does.</summary>
        public int CompareTo(GatewayId other)
        {
            return GatewayIdComparer.Instance.Compare(this, other);
        }

        public override string ToString()
        {
            return _value ?? string.Empty;
        }
    }
}
