/*
 * Exception for a component that failed to load, with the component's name held in a read-only
 * field that each constructor sets once.
 */
using System;
using QUAREVIA.Framework.Domain.DataContract.Exceptions;

namespace QUAREVIA.Framework.Core.ComponentsContract
{
  [Serializable]
  public class ComponentLoadException : QUAREVIAException
  {
    public readonly string ComponentName;

    public ComponentLoadException(string message, Exception innerException)
      : base(message, innerException)
    {
      // This overload takes no name, so the field is set to an empty string instead of being left
      // null.
      ComponentName = string.Empty;
    }

    /// <summary>
    /// The name comes first here, while the two-argument overload above takes (message, inner).
    /// </summary>
    public ComponentLoadException(string componentName, string message)
      : base(message)
    {
      ComponentName = componentName;
    }

    public ComponentLoadException(string componentName, 
                                  string message, Exception innerException)
      : base(message, innerException)
    {
      ComponentName = componentName;
    }
  }
}
