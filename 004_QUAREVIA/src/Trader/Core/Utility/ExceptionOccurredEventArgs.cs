using System;

namespace QUAREVIA.Trader.Core.Utility
{
	/// <summary>
	/// Carries an exception and the last meaningful message.
	/// </summary>
	public sealed class ExceptionOccurredEventArgs : EventArgs
	{
		/// <summary>
		/// The exception that occurred.
		/// </summary>
		public readonly Exception Exception;

		/// <summary>
		/// The last meaningful message.
		/// </summary>
		public readonly String LastMessage;

		/// <summary>
		/// Initializes a new instance of the <see cref="ExceptionOccurredEventArgs"/> class.
		/// </summary>
		/// <param name="exception">The exception that occurred.</param>
		/// <param name="lastMessage">The last meaningful message.</param>
		public ExceptionOccurredEventArgs(Exception exception, String lastMessage)
		{
			// Values are stored as given, and null is accepted for both.
			Exception = exception;
			LastMessage = lastMessage;
		}
	}
}
