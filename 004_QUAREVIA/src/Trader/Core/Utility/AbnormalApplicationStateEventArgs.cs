using System;

namespace QUAREVIA.Trader.Core.Utility
{
	/// <summary>
	/// Carries information about a fatal application state.
	/// </summary>
	public sealed class AbnormalApplicationStateEventArgs : EventArgs
	{
		/// <summary>
		/// Localized explanation to user.
		/// </summary>
		public readonly String UserExplanation;

		/// <summary>
		/// Developers' explanation.
		/// </summary>
		public readonly String DeveloperExplanation;

		/// <summary>
		/// Whether a crash report should be sent.
		/// </summary>
		public readonly Boolean DoSendCrashReport;

		/// <summary>
		/// Initializes a new instance of the <see cref="AbnormalApplicationStateEventArgs"/> class.
		/// </summary>
		/// <param name="userExplanation">Localized explanation to user.</param>
		/// <param name="developerExplanation">Developers' explanation.</param>
		/// <param name="doSendCrashReport">Whether a crash report should be sent.</param>
		public AbnormalApplicationStateEventArgs(String userExplanation, String developerExplanation, Boolean doSendCrashReport)
		{
			// Both texts are stored as given. The flag tells handlers whether to send a crash
			// report.
			UserExplanation = userExplanation;
			DeveloperExplanation = developerExplanation;
			DoSendCrashReport = doSendCrashReport;
		}
	}
}
