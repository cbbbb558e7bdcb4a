using System;
using System.Globalization;
using System.Resources;

namespace QUAREVIA.Trader.Core.Exceptions
{
	/// <summary>
	/// Represents internal localizable exception in application.
	/// </summary>
	/// <remarks>Use <see cref="ExceptionProcessor.Instance.ExceptionOccurred"/> to notify exception.</remarks>
	public class QUAREVIALocalizableException : QUAREVIAException
	{
		/// <summary>
		/// Localized message.
		/// </summary>
		public readonly String LocalizedMessage;

		/// <summary>
		/// Initializes an instance of the <see cref="QUAREVIALocalizableException"/> class with localized colletion and its identifier.
		/// </summary>
		/// <param name="messageId">Message id in localized collection.</param>
		/// <param name="rm">Localized collection.</param>
		public QUAREVIALocalizableException(String messageId, ResourceManager rm)
			: base(rm.GetString(messageId, CultureInfo.InvariantCulture))
		{
			// Message holds the invariant-culture text for logs. LocalizedMessage uses the current
			// UI culture for display.
			LocalizedMessage = rm.GetString(messageId);
		}

		/// <summary>
		/// Initializes an instance of the <see cref="QUAREVIALocalizableException"/> class with localized colletion, its identifier, additional info for inserting.
		/// </summary>
		/// <param name="messageId">Message id in localized collection.</param>
		/// <param name="rm">Localized collection.</param>
		/// <param name="strings">Additional information for message to be inserted in.</param>
		public QUAREVIALocalizableException(String messageId, ResourceManager rm, params String[] strings)
			: base(String.Format(rm.GetString(messageId, CultureInfo.InvariantCulture), strings))
		{
			// The same strings are formatted into both resource versions, so both must take the
			// same placeholders.
			LocalizedMessage = String.Format(rm.GetString(messageId), strings);
		}

		/// <summary>
		/// Initializes an instance of the <see cref="QUAREVIALocalizableException"/> class with localized colletion, its identifier and inner exception.
		/// </summary>
		/// <param name="messageId">Message id in localized collection.</param>
		/// <param name="rm">Localized collection.</param>
		/// <param name="innerException">Inner exception.</param>
		public QUAREVIALocalizableException(String messageId, ResourceManager rm, Exception innerException)
			: base(rm.GetString(messageId, CultureInfo.InvariantCulture), innerException)
		{
			LocalizedMessage = rm.GetString(messageId);
		}

		/// <summary>
		/// Initializes an instance of the <see cref="QUAREVIALocalizableException"/> class with localized colletion, its identifier, additional info for inserting, and inner exception.
		/// </summary>
		/// <param name="messageId">Message id in localized collection.</param>
		/// <param name="rm">Localized collection.</param>
		/// <param name="strings">Additional information for message to be inserted in.</param>
		/// <param name="innerException">Inner exception.</param>
		public QUAREVIALocalizableException(String messageId, ResourceManager rm, Exception innerException, params String[] strings)
			: base(String.Format(rm.GetString(messageId, CultureInfo.InvariantCulture), strings), innerException)
		{
			LocalizedMessage = String.Format(rm.GetString(messageId), strings);
		}

		/// <summary>
		/// Initializes an instance of the <see cref="QUAREVIALocalizableException"/> class with pre-localized message.
		/// </summary>
		/// <param name="message">Message.</param>
		/// <param name="localizedMessage">Localized message.</param>
		public QUAREVIALocalizableException(String message, String localizedMessage)
			: base(message)
		{
			// Both texts are taken as given and no resource lookup is done.
			LocalizedMessage = localizedMessage;
		}

		/// <summary>
		/// Initializes an instance of the <see cref="QUAREVIALocalizableException"/> class with pre-localized message.
		/// </summary>
		/// <param name="message">Message.</param>
		/// <param name="localizedMessage">Localized message.</param>
		/// <param name="innerException">Inner exception.</param>
		public QUAREVIALocalizableException(String message, String localizedMessage, Exception innerException)
			:base(message, innerException)
		{
			LocalizedMessage = localizedMessage;
		}

		/// <summary>
		/// Extract localized version of ex.Message.
		/// </summary>
		/// <param name="exc"></param>
		///<returns>localized message</returns>
		public static String ExtractLocalizedMessage(Exception exc)
		{
			// Exceptions of other types fall back to their plain Message. A null exc throws
			// NullReferenceException.
			QUAREVIALocalizableException localizedException = exc as QUAREVIALocalizableException;
			return localizedException == null ? exc.Message : localizedException.LocalizedMessage;
		}
	}
}
