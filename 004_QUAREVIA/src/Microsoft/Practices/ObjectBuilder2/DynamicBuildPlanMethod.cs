namespace Microsoft.Practices.ObjectBuilder2
{
    /// <summary>
    /// Delegate for a dynamically generated build plan method.
    /// </summary>
    /// <param name="context">Context of the build operation.</param>
    internal delegate void DynamicBuildPlanMethod(IBuilderContext context);
}
