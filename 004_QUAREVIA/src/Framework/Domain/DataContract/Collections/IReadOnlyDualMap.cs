/*
 * A read-only two-way map: each lookup exists from key to value and from value to key, as a Get
 * method, a Try form and an indexer.
 */
namespace QUAREVIA.Framework.Domain.DataContract.Collections
{
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;

    [SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix")]
    public interface IReadOnlyDualMap<TKey, TValue>
    {
        TKey GetKey(TValue value);
        TValue GetValue(TKey key);
        ICollection<TKey> Keys { get; }
        bool TryGetKey(TValue value, out TKey key);
        bool TryGetValue(TKey key, out TValue value);
        ICollection<TValue> Values { get; }
        /// <summary>
        /// The two indexers differ only by parameter type. When TKey and TValue are the same type,
        /// this[x] is ambiguous and won't compile, so use GetKey or GetValue instead.
        /// </summary>
        TKey this[TValue value] { get; }
        TValue this[TKey key] { get; }
    }
}
