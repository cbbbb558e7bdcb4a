using System;
using System.Text;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.Core.Utility
{
	/// <summary>
	/// This class processes exceptions that were thrown from myriad parts of
	/// .NET, component framework, and our client code.
	/// </summary>
	public sealed class ExceptionProcessor
	{
        /// <summary>
        /// The private constructor makes Instance the only object that raises these events.
        /// </summary>
        private ExceptionProcessor()
		{
		}

		/// <summary>
		/// Exception occurred event handler description.
		/// </summary>
		public delegate void ExceptionOccurredEventHandler(object sender, ExceptionOccurredEventArgs ea);
        /// <summary>
        /// Exception occurred event handler description.
        /// </summary>
        public delegate void AbnormalApplicationStateEventHandler(object sender, AbnormalApplicationStateEventArgs ea);

		/// <summary>
		/// Global instance.
		/// </summary>
		public static ExceptionProcessor Instance = new ExceptionProcessor();

		/// <summary>
		/// Add a delegate to be called when an exception is handled.
		/// </summary>
		public event ExceptionOccurredEventHandler UnhandledExceptionOccurred;

        /// <summary>
        /// Fires when last application error is fatal - is leading to application crash.
        /// </summary>
        public event AbnormalApplicationStateEventHandler AbnormalApplicationState;

        /// <summary>
        /// Fires when we've detected bug or unexpected behavior. We should automatically sent usage report in this case.
        /// </summary>
        public event Action<ReportRequestEventArgs> SendReportRequest;

        /// <summary>
        /// Fires when we've detected bug or unexpected behavior with localized content.
        /// </summary>
        public event Action<String> LocalizedExceptionOccurred;


		/// <summary>
		/// Submit an exception to be handled and the associated message.
		/// </summary>
		/// <param name="e">Exception to process.</param>
		/// <param name="lastMessage">The last meaningful message.</param>
		public void ExceptionOccurred(Exception e, String lastMessage)
		{
			// With no subscriber the exception is dropped without being logged.
			if (UnhandledExceptionOccurred == null)
			{
				return;
			}

			// A throwing handler must not escape, because this method is itself called from error
			// paths.
			try
			{
				ExceptionOccurredEventArgs eventArgs = new ExceptionOccurredEventArgs(e, lastMessage);
				UnhandledExceptionOccurred(this, eventArgs);
			}
			catch (Exception handlerException)
			{
				try
				{
					// If getting the logger or logging fails too, that failure is swallowed so
					// nothing is rethrown.
					ComponentFramework.ComponentHome<ILogger>.GetComponent().Error("Caught exception in ExceptionOccurred", handlerException);
				}
				catch
				{
					// Egregious.
				}
			}
		}

        /// <summary>
        /// Submit when app states is in fatal error.
        /// </summary>
        /// <param name="userExplanation">Localized explanation to user.</param>
        /// <param name="developerExplanation">Developers' explanation.</param>
        public void AbnormalApplicationStateOccured(String userExplanation, String developerExplanation)
        {
            // This overload always asks for a crash report.
            AbnormalApplicationStateOccured(userExplanation, developerExplanation, true);
        }

        /// <summary>
        /// Submit when app states is in fatal error.
        /// </summary>
        /// <param name="userExplanation">Localized explanation to user.</param>
        /// <param name="developerExplanation">Developers' explanation.</param>
        /// <param name="doSendCrashReport"></param>
        public void AbnormalApplicationStateOccured(String userExplanation, String developerExplanation, bool doSendCrashReport)
        {
            String message = "Abnormal application state occured: " + developerExplanation;
            // The state is logged every time, even with no subscribers, before any handler runs.
            ComponentHome<ILogger>.GetComponent().Error(message);
            if (AbnormalApplicationState != null)
            {
                AbnormalApplicationState(this, new AbnormalApplicationStateEventArgs(userExplanation, developerExplanation, doSendCrashReport));
            }
        }

		/// <summary>
		/// Submit an exception to be handled and the associated message bytes.
		/// </summary>
		/// <param name="e">Exception to process.</param>
		/// <param name="lastMessageBytes">The last meaningful message bytes.</param>
		public void ExceptionOccurred(Exception e, Byte[] lastMessageBytes)
		{
			// Bytes are written as decimal values, e.g. {1, 255} becomes "1, 255, " with the
			// trailing separator kept. Null or empty input gives an empty message.
			StringBuilder sb = new StringBuilder();
			if (null != lastMessageBytes)
			{
				foreach (Byte b in lastMessageBytes)
				{
					sb.AppendFormat("{0}, ", b);
				}
			}
			String lastMessage = sb.ToString();
			ExceptionOccurred(e, lastMessage);
		}

	    /// <summary>
	    /// Sends message to server.
	    /// </summary>
	    /// <param name="message">Usage information.</param>
	    public void SendReport(String message)
	    {
            SendReport(message, ReportLevel.Info);
	    }

        /// <summary>
        /// Sends message to server.
        /// </summary>
        /// <param name="message">Usage information.</param>
        /// <param name="reportLevel"></param>
        public void SendReport(String message, ReportLevel reportLevel)
        {
            // With no subscriber the report is dropped.
            if (SendReportRequest != null)
            {
                SendReportRequest(new ReportRequestEventArgs(message, reportLevel));
            }
        }

        public void ReportLocalizedMessage(String localizedMessage)
        {
            // Copying to a local keeps an unsubscribe between the check and the call from leaving
            // the handler null.
            var handler = LocalizedExceptionOccurred;
            if (handler != null)
                handler(localizedMessage);
        }
	}
}
