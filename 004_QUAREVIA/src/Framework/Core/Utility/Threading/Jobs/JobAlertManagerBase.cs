using System;
using System.Collections.Generic;

namespace QUAREVIA.Framework.Core.Utility.Threading.Jobs
{
	/// <summary>
	/// Base job alert manager.
	/// <note>Make sure non-blocking <see cref="SendAlert"/> implementation.</note>
	/// </summary>
	public class JobAlertManagerBase
	{
		private readonly object _syncRoot = new object();
		private readonly List<JobAlert> _jobAlertList = new List<JobAlert>();
		
		/// <summary>
		/// Adds a new job alert with the specified message to the job alert list.
		/// If the job alert with the same combination of job and message already added,
		/// then just updates (increments matching job alert count) existing message.
		/// </summary>
		/// <param name="job">Job which generated alert.</param>
		/// <param name="message">Alert message.</param>
		public void AddJobAlert(JobBase job, string message)
		{
			if (!string.IsNullOrEmpty(message))
			{
				// Sending happens outside the lock, so a slow SendAlert never blocks other
				// callers; this variable carries the decision out of the locked section.
				JobAlert alert = null; // This variable indicates made decision to send matching alert.
				DateTime utcNow = DateTime.UtcNow;

				lock (_syncRoot)
				{
					// Alerts are deduplicated by job reference and exact message text.
					JobAlert jobAlert = _jobAlertList.Find(jobAlertItem => jobAlertItem.Job == job && jobAlertItem.Message == message);
					if (jobAlert == null)
					{
						jobAlert = new JobAlert(job, message);
						// A new alert is tracked only if alerts are enabled at that moment; if
						// they are not, nothing is stored and repeats are not counted.
						if (jobAlert.IsMatureForSending(utcNow, true))
						{
							_jobAlertList.Add(jobAlert);

							alert = jobAlert;
						}
					}
					else
					{
						// Repeats within the suppression interval are counted but not sent; the
						// count is never reset here, so it is cumulative for the alert's lifetime.
						++jobAlert.RecurrenceCount;
						if (jobAlert.IsMatureForSending(utcNow, false))
						{
							alert = jobAlert;
						}
					}
				}

				if (alert != null)
				{
					// Update matching alert
					sendAlert(alert, utcNow);
				}
			}
		}

		/// <summary>
		/// Clears all alert for <paramref name="job"/>
		/// </summary>
		/// <param name="job"><see cref="JobBase"/> instance.</param>
		/// <returns>True if removed any alert for the specified <see cref="JobBase"/>.</returns>
		public bool Clear(JobBase job)
		{
			lock (_syncRoot)
			{
				// Removing the entries also resets suppression, so the same message for this job
				// is next treated as new.
				return _jobAlertList.RemoveAll(alert => alert.Job == job) > 0;
			}
		}

		/// <summary>
		/// Clears all alert for <paramref name="job"/> and sends single 'Job is fixed' message
		/// if the specified <see cref="JobBase"/> previously had at least one alert.
		/// </summary>
		/// <param name="job"><see cref="JobBase"/> instance.</param>
		public void ClearAndSendJobIsFixedAck(JobBase job)
		{
			// The acknowledgement is sent only if there was something to clear, so it is never
			// repeated.
			if (Clear(job))
			{
				// The following alert generation excludes delay and works like forced one.
				sendAlert(new JobAlert(job, "Job is fixed."), DateTime.UtcNow);
			}
		}

		/// <summary>
		/// Sends the specified alert.
		/// </summary>
		/// <param name="alert"><see cref="JobAlert"/> instance.</param>
		/// <remarks>
		/// Override this method to send the passed in alert.
		/// </remarks>
		protected virtual void SendAlert(JobAlert alert)
		{
			// Do nothing.
		}

		private void sendAlert(JobAlert alert, DateTime utcNow)
		{
			// Send alert message
			SendAlert(alert);

			// Update last alert time
			alert.LastAlertUtcTime = utcNow;
		}
	}
}
