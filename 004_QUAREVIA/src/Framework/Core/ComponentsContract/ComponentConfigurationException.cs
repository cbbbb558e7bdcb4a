/*
 * Exception type for component configuration failures, deriving from QUAREVIAException and
 * offering the standard empty, message and message-plus-inner constructors.
 */
using System;
using System.Runtime.Serialization;
using QUAREVIA.Framework.Domain.DataContract.Exceptions;

namespace QUAREVIA.Framework.Core.ComponentsContract
{
  [Serializable]
  public class ComponentConfigurationException : QUAREVIAException
  {
    public ComponentConfigurationException() { }

    public ComponentConfigurationException(string message) : base(message) { }

    public ComponentConfigurationException(string message, Exception innerException) : base(message, innerException) { }

    /// <summary>
    /// Deserialization constructor; it passes the serialized state straight to the base class.
    /// </summary>
    protected ComponentConfigurationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
  }
}
