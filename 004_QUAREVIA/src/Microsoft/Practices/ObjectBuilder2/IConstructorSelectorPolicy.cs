namespace Microsoft.Practices.ObjectBuilder2
{
    /// <summary>
    ///   This interface defines how an object can select the constructor to be
    ///   used for building an object.
    /// </summary>
    public interface IConstructorSelectorPolicy : IBuilderPolicy
    {
        /// <summary>
        ///   Implementors perform the constructor selection on this method.
        /// </summary>
        /// <param name="context">Context of the build operation.</param>
        /// <param name="resolverPolicyDestination">
        ///   List of policies that must be set if the constructor selected requires dependency
        ///   resolution.
        /// </param>
        /// <returns>The selected constructor.</returns>
        SelectedConstructor SelectConstructor(IBuilderContext context, IPolicyList resolverPolicyDestination);
    }
}
