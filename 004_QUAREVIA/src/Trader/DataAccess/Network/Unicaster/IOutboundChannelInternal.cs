using QUAREVIA.Trader.DataAccess.Network.Unicaster.Configuration;

namespace QUAREVIA.Trader.DataAccess.Network.Unicaster
{
	/// <summary>
	/// This interface is for internal usage
	/// </summary>
	internal interface IOutboundChannelInternal : IOutboundChannel
	{
		/// <summary>
		/// Sets configuration for service
		/// </summary>
		/// <param name="configuration">Service configuration</param>
		void SetConfiguration(ChannelConfiguration configuration);

		/// <summary>
		/// Forces changing current service to other
		/// </summary>
		/// <param name="emulateConnectionTimeout">If true then it forces
		/// closing connection with current service (other actions will close
		/// connection with service before changing to other. If false connection
		/// with current service will be closed when the service was changed to
		/// other.</param>
		void ForceChannelFailover(bool emulateConnectionTimeout);

		/// <summary>
		/// Disables reconnection attempts.
		/// </summary>
		void StopReconnectingChannel();
	}
}
