namespace QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects
{
    /// <summary>
    /// Passes the data to the object collection subscribers about the object collection changes.
    /// </summary>
    public sealed class CollectionChangedEventArgs<T>
    {
        /// <summary>
        /// Immutable: the fields are set once in the constructor, so the same args can go to every
        /// subscriber.
        /// </summary>
        private readonly T _changedItem;
        private readonly ChangeType _changeType;
        private readonly int _changedItemIndex;

        /// <summary>
        /// The index is the position of the changed item within the collection that raised the
        /// change.
        /// </summary>
        public CollectionChangedEventArgs(T changedItem, ChangeType changeType, int changedItemIndex)
        {
            _changedItem = changedItem;
            _changeType = changeType;
            _changedItemIndex = changedItemIndex;
        }

        /// <summary>
        /// Gets a type of the changeset.
        /// </summary>
        public ChangeType ChangeType
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return _changeType; }
        }

        /// <summary>
        /// Gets a collection changed item.
        /// </summary>
        public T ChangedItem
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return _changedItem; }
        }

        /// <summary>
        /// Gets a collection changed item`s index.
        /// </summary>
        public int ChangedItemIndex
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return _changedItemIndex; }
        }
    }
}
