using System;

namespace QUAREVIA.Trader.DataAccess.Network.Unicaster
{
	/// <summary>
	/// Represents a client Unicaster channel
	/// </summary>
	public interface IOutboundChannel : IClientChannel, IDisposable
	{
		/// <summary>
		/// Connection quality estimated
		/// </summary>
		event Action<ConnectionQualityEstimatedEventArgs> ConnectionQualityEstimated;

		/// <summary>
		/// Channel failover
		/// </summary>
		event Action<ChannelFailoverEventArgs> ChannelFailover;

        /// <summary>
        /// Whether the channel has been fully connected and there is a valid session and can send messages.
        /// <seealso cref="IClientChannel.HasValidSession"/>
        /// </summary>
        bool IsConnectedAndHasValidSession { get; }

		/// <summary>
		/// Sets the failover strategy of the channel.
		/// </summary>
		void SetFailoverStrategy(Unicaster.FailoverStrategy.IFailoverStrategyFactory failoverStrategyFactory);
	}
}
