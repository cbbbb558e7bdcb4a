using System;

namespace QUAREVIA.Framework.Core.Utility.Threading.Jobs
{
	/// <summary>
	/// Defines job alert entity.
	/// </summary>
	/// <seealso cref="JobAlertManagerBase"/>
	public class JobAlert
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="JobAlert"/> class.
		/// </summary>
		/// <param name="job">Job which generated alert.</param>
		/// <param name="message">Alert message.</param>
		public JobAlert(JobBase job, string message)
		{
			// Both arguments are required; a null job or an empty message throws.
			Job = QUAREVIAUtils.EnsureArgumentNotNull(job, "job");
			Message = QUAREVIAUtils.EnsureArgumentNotNullOrEmpty(message, "message");

			// Starts at 1 for the occurrence that created the alert.
			RecurrenceCount = 1;
		}

		/// <summary>
		/// Gets job which generated alert.
		/// </summary>
		public JobBase Job { get; private set; }

		/// <summary>
		/// Gets alert message.
		/// </summary>
		public string Message { get; private set; }

		/// <summary>
		/// Gets or sets UTC time when last alert was send.
		/// </summary>
		public DateTime LastAlertUtcTime { get; internal set; }

		/// <summary>
		/// Gets or sets recurrence count of the alert since the last sending. The default value is 1.
		/// </summary>
		public int RecurrenceCount { get; internal set; }

		/// <summary>
		/// Determines whether this alert is mature for sending or not.
		/// </summary>
		/// <param name="utcDateTime">UTC date/time to base calculation on.</param>
		/// <param name="isNewAlert">Signals that this alert invoked due to add new alert message to alert manager.</param>
		/// <returns>True if alert is mature for sending.</returns>
		public bool IsMatureForSending(DateTime utcDateTime, bool isNewAlert)
		{
			// The configuration is read fresh on every check, so enabling, disabling or changing
			// the interval takes effect on the next alert.
			JobAlertConfiguration jobAlertConfiguration = Job.GetAlertConfiguration();

			// The comparison is strictly greater than the interval, so a zero interval still
			// suppresses repeats that arrive within the same tick.
			return jobAlertConfiguration != null &&
				   jobAlertConfiguration.AlertEnabled &&
				   (isNewAlert || (utcDateTime - LastAlertUtcTime) > (TimeSpan)jobAlertConfiguration.AlertSuppressDuplicateInterval);
		}
	}
}
