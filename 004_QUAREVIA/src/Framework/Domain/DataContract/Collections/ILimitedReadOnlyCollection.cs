/*
 * A read-only collection capped at MaximumCount.
 */
namespace QUAREVIA.Framework.Domain.DataContract.Collections
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;

    public interface ILimitedReadOnlyCollection<T> : IReadOnlyCollection<T>, ICollection, IEnumerable<T>, IEnumerable
    {
        /// <summary>
        /// Raised with CancelEventArgs in connection with overflowing MaximumCount; a handler
        /// answers by setting Cancel.
        /// </summary>
        event EventHandler<CancelEventArgs> CancelOverflow;

        int MaximumCount { get; }
    }
}
