/*
 * Holds two shared read-only strings for the component manager: a framework configuration
 * identifier and an application parameters name.
 */
namespace QUAREVIA.Framework.Core.ComponentsContract
{
  public static class ComponentManagerConstants
  {
    public static readonly string FrameworkUri = "http://www.quarevia.com/ComponentManager/FrameworkConfiguration";
    public static readonly string ApplicationParametersName = "ApplicationParameters";
  }
}
