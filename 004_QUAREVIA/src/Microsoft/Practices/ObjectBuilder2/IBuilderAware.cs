namespace Microsoft.Practices.ObjectBuilder2
{
    /// <summary>
    /// An interface that indicates that a type being constructed
    /// wants to participate in the build process.
    /// </summary>
    public interface IBuilderAware
    {
        /// <summary>
        /// This method will be invoked once the object has been built as part of an initialization
        /// pipeline.
        /// </summary>
	    /// <param name="buildKey">
	    /// <para>The build key used to initiate the current build operation.</para>
	    /// </param>
		void OnBuiltUp(NamedTypeBuildKey buildKey);

        /// <summary>
        /// This method will be invoked when the object is being removed from
        /// the build context as part of teardown.
        /// </summary>
        void OnTearingDown();
    }
}
