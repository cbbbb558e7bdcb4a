/*
 * Exception for component instantiation failures that adds nothing to QUAREVIAException beyond the
 * four usual constructors. The public SerializationInfo constructor hands its state to the base
 * for deserialization.
 */
using System;
using System.Runtime.Serialization;
using QUAREVIA.Framework.Domain.DataContract.Exceptions;

namespace QUAREVIA.Framework.Core.ComponentsContract
{
  public class ComponentInstantiationException : QUAREVIAException
  {
    public ComponentInstantiationException() { }

    public ComponentInstantiationException(string message) : base(message) { }

    public ComponentInstantiationException(string message, Exception innerException) : base(message, innerException) { }

    public ComponentInstantiationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
  }
}
