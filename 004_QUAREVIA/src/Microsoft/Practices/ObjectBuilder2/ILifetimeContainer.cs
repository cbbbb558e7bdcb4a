using System;
using System.Collections.Generic;

namespace Microsoft.Practices.ObjectBuilder2
{
    /// <summary>
    /// Represents a container that holds the lifetime of one or more object instances
    /// managed by <see cref="SingletonLifetimePolicy"/>.
    /// </summary>
    public interface ILifetimeContainer : IEnumerable<object>, IDisposable
    {
        /// <summary>
        /// Gets the number of items in the container.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Add an item to the container. The item will be released when
        /// the container is disposed.
        /// </summary>
        /// <param name="item">The item to include in the container's lifetime.</param>
        void Add(object item);

        /// <summary>
        /// Determines if the specified item is contained in the lifetime container.
        /// </summary>
        /// <param name="item">The item to find in the container.</param>
        /// <returns><see langword="true"/> if the item is found; <see langword="false"/> otherwise.</returns>
        bool Contains(object item);

        /// <summary>
        /// Removes an item from the lifetime. This method does not cause the item to be
        /// released as part of the container's <see cref="IDisposable.Dispose()"/>
        /// implementation.
        /// </summary>
        /// <param name="item">Item to remove.</param>
        void Remove(object item);
    }
}
