using System;

namespace QUAREVIA.Framework.Core.ComponentsContract
{
  /// <summary>
  /// Annotates constructor dependency as optional - DependencyInjector can create component even if 
  /// some optional dependencies were not resolved. <see cref="IDependencyInjector.IsPresent{TService}"/> checks
  /// if optional services are available.
  /// <remarks>"Optional" means that even if not found, injector should not throw, but set it to null (or 0 for a value type)</remarks>
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter)]
  public class OptionalDependencyAttribute : Attribute
  {
  }
}
