/*
 * Indexed read-only collection that reports whole replacements and single-item operations through
 * events.
 */
namespace QUAREVIA.Framework.Domain.DataContract.Collections
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Shares its name with the generic interface in System.Collections.Generic. Inside this
    /// namespace this one is found first, even where that namespace is imported.
    /// </summary>
    public interface IReadOnlyCollection<T> : ICollection, IEnumerable<T>, IEnumerable
    {
        event EventHandler<CollectionReplacedEventArgs> CollectionReplaced;
        event EventHandler<ItemOperationCompletedEventArgs<T>> ItemOperationCompleted;

        int IndexOf(T item);
        T this[int index] { get; }
    }
}
