/*
 * Holds one shared integer constant for components; the class has no other members.
 */
namespace QUAREVIA.Framework.Core.ComponentsContract
{
  public sealed class ComponentConstants
  {
    public const int SHUTDOWN_JOIN_TIMEOUT = 1000;
  }
}
