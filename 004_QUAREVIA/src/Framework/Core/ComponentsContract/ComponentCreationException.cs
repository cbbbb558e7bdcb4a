/*
 * Exception for a failed component creation that also records a class name. The parameterless
 * constructor leaves ClassName null, and the other two store it alongside the message.
 */
using System;
using QUAREVIA.Framework.Domain.DataContract.Exceptions;

namespace QUAREVIA.Framework.Core.ComponentsContract
{
  [Serializable]
  public class ComponentCreationException : QUAREVIAException
  {
    public readonly string ClassName;

    public ComponentCreationException() { }

    public ComponentCreationException(string className, string message) : base(message) 
    {
      ClassName = className;
    }

    public ComponentCreationException(string className, string message, Exception innerException)
      : base(message, innerException)
    {
      ClassName = className;
    }
  }
}
