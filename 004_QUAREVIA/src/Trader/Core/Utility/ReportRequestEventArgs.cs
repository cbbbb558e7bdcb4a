using System;

namespace QUAREVIA.Trader.Core.Utility
{
	/// <summary>
	/// Carries a usage report request.
	/// </summary>
	public sealed class ReportRequestEventArgs : EventArgs
	{
		/// <summary>
		/// Usage information.
		/// </summary>
		public readonly String Message;

		/// <summary>
		/// Report level.
		/// </summary>
		public readonly ReportLevel Level;

		/// <summary>
		/// Initializes a new instance of the <see cref="ReportRequestEventArgs"/> class.
		/// </summary>
		/// <param name="message">Usage information.</param>
		/// <param name="level">Report level.</param>
		public ReportRequestEventArgs(String message, ReportLevel level)
		{
			// The message is stored as given, and the level travels with it to the report handler.
			Message = message;
			Level = level;
		}
	}
}
