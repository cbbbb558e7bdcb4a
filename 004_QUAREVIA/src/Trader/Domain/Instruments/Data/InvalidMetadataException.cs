/*
 * Error raised when an instrument's metadata has a different type than the instrument expects; the
 * second constructor keeps the underlying cause.
 */
using System;

using QUAREVIA.Trader.Core.Exceptions;

namespace QUAREVIA.Trader.Domain.Instruments.Data
{
	[Serializable]
	public sealed class InvalidMetadataException : QUAREVIAException
	{
		public InvalidMetadataException(string message)
			: base(message)
		{ }

		public InvalidMetadataException(string message, Exception innerException)
			: base(message, innerException)
		{ }
	}
}
