using System;
using System.Collections.Generic;
using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.Domain.Instruments.Subscription
{
	/// <summary>
	/// Calculator of delay after which next request should be send
	/// </summary>
	internal sealed class RequestFrequencyEvaluator
	{
		#region Private Properties

		/// <summary>
		/// Keyed by message ID, so the first value in enumeration order belongs to the lowest
		/// pending ID, not necessarily the oldest send time.
		/// </summary>
		private readonly SortedDictionary<uint, DateTime> _pendingRequestDateTimeList =
			new SortedDictionary<uint, DateTime>();

		/// <summary>
		/// Only replaced by a response to a request sent later than the one it holds, so a late
		/// reply to an older request cannot shorten or stretch the estimate.
		/// </summary>
		private RequestTimePair _lastProcessedRequestTime;

		#endregion

		#region Private Class

		private sealed class RequestTimePair
		{
			#region Public Properties

			public DateTime RequestDateTime { get; set; }

			public DateTime ResponseDateTime { get; set; }

			public TimeSpan ProcessingTime
			{
				get { return ResponseDateTime - RequestDateTime; }
			}

			#endregion
		}

		#endregion

		#region Private Constants

		private const int RESOLUTION_REQUEST_PROCESSING_TIME_DEFAULT = 100; //MS
		private const int RESOLUTION_REQUEST_PROCESSING_TIME_MAX = 3000; //MS

		#endregion

		#region Throttling Constants

		private const int OUTBOUND_RESOLUTION_REQUEST_THROTTLING_INTERVAL_MIN = 100; //MS
		private const int OUTBOUND_RESOLUTION_REQUEST_THROTTLING_INTERVAL_MAX = 500; //MS

		#endregion

		#region Public Methods

		/// <summary>
		/// Called when response to resolution request is received
		/// Is used for resolution request processing time calculation
		/// </summary>
		/// <param name="messageId">Response message ID</param>
		public void ProcessResponseMessage(uint messageId)
		{
			DateTime responceDateTime = DateTime.UtcNow;

			lock (_pendingRequestDateTimeList)
			{
				DateTime requestDateTime;
				if (_pendingRequestDateTimeList.TryGetValue(messageId, out requestDateTime))
				{
					_pendingRequestDateTimeList.Remove(messageId);
					// Responses can arrive out of order; keeping the newest request's timing
					// reflects the server's current load.
					if ((_lastProcessedRequestTime == null) || (requestDateTime > _lastProcessedRequestTime.RequestDateTime))
					{
						_lastProcessedRequestTime = new RequestTimePair()
						                            	{
						                            		RequestDateTime = requestDateTime,
						                            		ResponseDateTime = responceDateTime
						                            	};
					}
				}
				// else response for resolution request sent before last logout
			}
		}

		/// <summary>
		/// Called when resolution request is send
		/// </summary>
		/// <param name="messageId">Request message ID</param>
		public void ProcessRequestMessage(uint messageId)
		{
			DateTime requestDateTime = DateTime.UtcNow;

			lock (_pendingRequestDateTimeList)
			{
				// A reused ID overwrites the earlier send time rather than adding a second entry.
				_pendingRequestDateTimeList[messageId] = requestDateTime;
			}
		}

		/// <summary>
		/// Gets delay after which next request should be send
		/// </summary>
		/// <returns>Delay after which next request should be send</returns>
		public int GetDelayToNextRequest()
		{
			DateTime currentTime = DateTime.UtcNow;
			double result = RESOLUTION_REQUEST_PROCESSING_TIME_DEFAULT;

			RequestTimePair lastPair = null;
			DateTime? earlierPendingRequestTime = null;
			TimeSpan? earlierPendingGap = null;

			lock (_pendingRequestDateTimeList)
			{
				if (_lastProcessedRequestTime != null)
				{
					// A measurement older than RESOLUTION_REQUEST_PROCESSING_TIME_MAX (3000 ms) is
					// treated as stale and ignored.
					TimeSpan relativeTime = currentTime - _lastProcessedRequestTime.ResponseDateTime;
					if (relativeTime.TotalMilliseconds < RESOLUTION_REQUEST_PROCESSING_TIME_MAX)
					{
						lastPair = _lastProcessedRequestTime;
					}
				}

				// Takes the first pending request still under 3000 ms old; requests that never got
				// an answer drop out of the estimate once they age past that.
				foreach (DateTime pendingRequestDateTime in _pendingRequestDateTimeList.Values)
				{
					TimeSpan pendingGap = currentTime - pendingRequestDateTime;
					if (pendingGap.TotalMilliseconds < RESOLUTION_REQUEST_PROCESSING_TIME_MAX)
					{
						earlierPendingRequestTime = pendingRequestDateTime;
						earlierPendingGap = pendingGap;
						break;
					}
				}
			}

			if (earlierPendingRequestTime != null && lastPair != null)
			{
				// A request still pending after the last response shows the server is at least
				// that slow now, so its waiting time wins; otherwise the last measured round trip
				// is used.
				result = earlierPendingRequestTime > lastPair.ResponseDateTime
				         	? earlierPendingGap.Value.TotalMilliseconds
				         	: lastPair.ProcessingTime.TotalMilliseconds;
			}
			else if (earlierPendingRequestTime != null)
			{
				result = earlierPendingGap.Value.TotalMilliseconds;
			}
			else if (lastPair != null)
			{
				result = lastPair.ProcessingTime.TotalMilliseconds;
			}

			// Subtracts the 100 ms default, then clamps to 100..500 ms. Example: a 450 ms round
			// trip gives 350 ms; 80 ms gives 100; 2000 ms gives 500. With no data the result is
			// 100 - 100, clamped up to 100.
			return Math.Min(Math.Max((int) result - RESOLUTION_REQUEST_PROCESSING_TIME_DEFAULT,
			                OUTBOUND_RESOLUTION_REQUEST_THROTTLING_INTERVAL_MIN), OUTBOUND_RESOLUTION_REQUEST_THROTTLING_INTERVAL_MAX);
		}

		/// <summary>
		/// Clears processing time calculator state 
		/// Should be called BEFORE logout at LogoutRequested event receive 
		/// to handle correctly requests/responses received BEFORE logout call
		/// </summary>
		public void ClearRequestList()
		{
			// Only pending requests are dropped; the last measured pair stays and expires through
			// the 3000 ms staleness check.
			lock (_pendingRequestDateTimeList)
			{
				_pendingRequestDateTimeList.Clear();
			}
		}

		#endregion
	}
}
