namespace Microsoft.Practices.ObjectBuilder2
{
    /// <summary>
    /// A <see cref="IBuilderStrategy"/> is an object that participates in the process of
    /// creating or tearing down an object.
    /// </summary>
    public interface IBuilderStrategy
    {
        /// <summary>
        /// Called during the chain of responsibility for a build operation. The
        /// PreBuildUp method is called when the chain is being executed in the
        /// forward direction
        /// </summary>
        /// <param name="context"> 
        /// Context of the build operation.
        /// </param>
        void PreBuildUp(IBuilderContext context);

        /// <summary>
        /// Called during the chain of responsibility for a build operation. The
        /// PostBuildUp method is called when the chain has finished the PreBuildUp
        /// phase and executes in reverse order from the PreBuildUp calls.
        /// </summary>
        /// <param name="context"> 
        /// Context of the build operation.
        /// </param>
        void PostBuildUp(IBuilderContext context);

        /// <summary>
        /// Called during the chain of responsibility for a teardown operation. The
        /// PreTearDown method is called when the chain is being executed in the
        /// forward direction.
        /// </summary>
        /// <param name="context"> 
        /// Context of the build operation.
        /// </param>
        void PreTearDown(IBuilderContext context);

        /// <summary>
        /// Called during the chain of responsibility for a teardown operation. The
        /// PostTearDown method is called when the chain has finished the PreTearDown
        /// phase and executes in reverse order from the PreTearDown calls.
        /// </summary>
        /// <param name="context"> 
        /// Context of the build operation.
        /// </param>
        void PostTearDown(IBuilderContext context);
    }
}
