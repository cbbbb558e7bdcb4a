namespace Microsoft.Practices.ObjectBuilder2
{
	/// <summary>
	/// An <see cref="IBuilderPolicy"/> interface that is responsible for creating an <see cref="IBuildPlanPolicy"/>
	/// for building an object of the <see cref="IBuilderContext"/>. The policy created is inserted into the <see cref="IPolicyList"/>
	/// if the buildup process does not be fulfilled by an existing <see cref="IBuildPlanPolicy"/>.
	/// </summary>
	public interface IBuildPlanCreatorPolicy : IBuilderPolicy
	{
		/// <summary>
		/// This method is responsible for creating an <see cref="IBuildPlanPolicy"/>
		/// of the specified <paramref name="buildKey"/>.
		/// </summary>
		/// <param name="context">
		///   <para>
		///   To support sophisticated creation policies, the current context is provided.
		///   </para>
		/// </param>
		/// <param name="buildKey">
		///   The build key of the object being built using the policy.
		/// </param>
		/// <returns>An <see cref="IBuildPlanPolicy"/> for the context.</returns>
		IBuildPlanPolicy CreatePlan(IBuilderContext context, NamedTypeBuildKey buildKey);
	}
}
