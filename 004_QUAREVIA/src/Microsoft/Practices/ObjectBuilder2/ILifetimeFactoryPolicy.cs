using System;

namespace Microsoft.Practices.ObjectBuilder2
{
    /// <summary>
    /// An <see cref="IBuilderPolicy"/> used to create an <see cref="ILifetimePolicy"/>.
    /// </summary>
    public interface ILifetimeFactoryPolicy : IBuilderPolicy
    {
        /// <summary>
        /// Return an instance of <see cref="ILifetimePolicy"/> to use
        /// as the object's lifespan.
        /// </summary>
        /// <returns>
        /// An instance of <see cref="ILifetimePolicy"/>.
        /// </returns>
        ILifetimePolicy CreateLifetimePolicy();

        /// <summary>
        /// The <see cref="Type"/> of lifetime policy the factory is associated with.
        /// </summary>
        /// <value>
        /// The <see cref="Type"/> of the lifetime policy this factory creates and returns.
        /// </value>
        Type LifetimeType { get; }
    }
}
