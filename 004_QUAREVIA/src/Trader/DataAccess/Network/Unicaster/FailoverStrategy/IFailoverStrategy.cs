using System;

namespace QUAREVIA.Trader.DataAccess.Network.Unicaster.FailoverStrategy
{
	/// <summary>
	/// Defines behaviour of selecting next failover address.
	/// </summary>
	public interface IFailoverStrategy : IDisposable
	{
		/// <summary>
		/// Getter/setter for state indicating whether network is available or not.
		/// </summary>
		bool NetworkAvailable { get; set; }

		/// <summary>
		/// Indicates whether any reconnection attempts are allowed or not.
		/// </summary>
		bool AllowReconnection { get; }

		/// <summary>
		/// Gets index of next address.
		/// </summary>
		/// <returns>Index of new address to use for connection.</returns>
		int GetNextAddressIndex();

		/// <summary>
		/// Notifies about starting of channel tracking.
		/// </summary>
		void StartChannelTracking();

		/// <summary>
		/// Notifies about stoping of channel tracking.
		/// </summary>
		void StopChannelTracking();		

		/// <summary>
		/// Reports an event occurred during failover.
		/// </summary>
		/// <param name="eventName">Event name.</param>
		void ReportFailoverEvent(string eventName);

		/// <summary>
		/// Indicates that service type configuration is needed in order to continue service usage.
		/// </summary>
		bool RequiresConfiguration { get; }
	}
}
