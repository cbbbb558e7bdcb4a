namespace Microsoft.Practices.ObjectBuilder2
{
    /// <summary>
    /// This interface defines a policy that provides the receipie
    /// for the resolution of the value of an object or property.
    /// </summary>
    public interface IDependencyResolverPolicy : IBuilderPolicy
    {
        /// <summary>
        /// Implementors provide their object resolution logic on this method.
        /// </summary>
        /// <param name="context">Context of the build operation.</param>
        /// <returns>
        /// The value to use for an object depenency. May return null.
        /// </returns>
        object Resolve(IBuilderContext context);
    }
}
