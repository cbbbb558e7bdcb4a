namespace Microsoft.Practices.ObjectBuilder2
{
    /// <summary>
    /// An <see cref="IBuilderPolicy"/> interface that is responsible for creating an object. 
    /// </summary>
    public interface IBuildPlanPolicy : IBuilderPolicy
    {
        /// <summary>
        /// This method is responsible for invoking the creation of an object
        /// based on the current state of the <see cref="IBuilderContext"/>.
        /// </summary>
        /// <param name="context">
        /// <para>Context of the build plan.</para>
        /// </param>
        void BuildUp(IBuilderContext context);
    }
}
