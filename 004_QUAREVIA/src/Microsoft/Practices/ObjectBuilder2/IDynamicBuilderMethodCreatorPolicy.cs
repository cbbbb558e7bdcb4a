using System;
using System.Reflection.Emit;

namespace Microsoft.Practices.ObjectBuilder2
{
    /// <summary>
    /// An <see cref="IBuilderPolicy"/> interface that is responsible for creating a dynamic object builder method.
    /// </summary>
    public interface IDynamicBuilderMethodCreatorPolicy : IBuilderPolicy
    {
        /// <summary>
        /// Create a dynamic build method for the specified <paramref name="typeToBuild">type</paramref>.
        /// </summary>
        /// <param name="typeToBuild">Type of object that the method should build.</param>
        /// <param name="methodName">Name to use for the dynamic method.</param>
        /// <returns>The dynamic method.</returns>
        DynamicMethod CreateBuilderMethod(Type typeToBuild, string methodName);
    }
}
