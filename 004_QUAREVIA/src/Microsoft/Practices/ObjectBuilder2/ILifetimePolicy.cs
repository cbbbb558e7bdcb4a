namespace Microsoft.Practices.ObjectBuilder2
{
    /// <summary>
    /// An <see cref="IBuilderPolicy"/> that controls how instances are persisted and recovered.
    /// </summary>
    public interface ILifetimePolicy : IBuilderPolicy
    {
        /// <summary>
        /// Retrieves a value from the backing store associated with this lifetime policy.
        /// </summary>
        /// <returns>The object stored, or null if none.</returns>
        object GetValue();

        /// <summary>
        /// Stores the given value into the backing store associated with this lifetime policy.
        /// </summary>
        /// <param name="newValue">The object being stored.</param>
        void SetValue(object newValue);

        /// <summary>
        /// Removes the given object from the backing store.
        /// </summary>
        void RemoveValue();
    }
}
