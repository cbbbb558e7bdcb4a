/*
 * Exception raised by a configurator that always carries a class name. Both constructors require
 * the name and store it in a read-only field, and one also wraps an inner exception.
 */
using System;
using QUAREVIA.Framework.Domain.DataContract.Exceptions;

namespace QUAREVIA.Framework.Core.ComponentsContract
{
  [Serializable]
	public class ConfiguratorException : QUAREVIAException
	{
		public readonly string ClassName;

		public ConfiguratorException(string className, string message) : base(message)
		{
			ClassName = className;
		}

		public ConfiguratorException(string className, string message, Exception innerException) 
																																				: base(message, innerException)
		{
			ClassName = className;
		}
	}
}
