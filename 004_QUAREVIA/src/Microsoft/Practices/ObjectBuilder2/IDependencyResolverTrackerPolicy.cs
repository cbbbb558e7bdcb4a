namespace Microsoft.Practices.ObjectBuilder2
{
    /// <summary>
    /// An interface that provides a mechanism to track dependency resolvers.
    /// </summary>
    /// <remarks>
    /// This interface is used by <see cref="ILifetimePolicy"/>
    /// to store additional state indicating what resolvers are being managed
    /// by the policy.
    /// </remarks>
    public interface IDependencyResolverTrackerPolicy : IBuilderPolicy
    {
        /// <summary>
        /// Adds a set of policies associated with the resolver.
        /// </summary>
        /// <param name="key">
        /// <para>The key that identifies the resolver.</para>
        /// </param>
        void AddResolverKey(object key);

        /// <summary>
        /// Removes the dependency resolvers from the list of policies.
        /// </summary>
        /// <param name="policies">
        /// <para>The policies to remove.</para>
        /// </param>
        void RemoveResolvers(IPolicyList policies);
    }
}
