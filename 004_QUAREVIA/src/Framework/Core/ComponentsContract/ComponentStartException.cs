/*
 * Exception for a component that failed to start, with the component's name held in a read-only
 * field that each constructor sets once.
 */
using System;
using QUAREVIA.Framework.Domain.DataContract.Exceptions;

namespace QUAREVIA.Framework.Core.ComponentsContract
{
  [Serializable]
  public class ComponentStartException : QUAREVIAException
  {
    public readonly string ComponentName;

    public ComponentStartException(string message, Exception innerException)
      : base(message, innerException)
    {
      // No name is given here, so ComponentName becomes an empty string rather than null.
      ComponentName = string.Empty;
    }

    public ComponentStartException(string componentName, string message)
      : base(message)
    {
      ComponentName = componentName;
    }

    public ComponentStartException(string componentName,
                                   string message, Exception innerException)
      : base(message, innerException)
    {
      ComponentName = componentName;
    }
  }
}
