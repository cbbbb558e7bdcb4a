using System;

namespace QUAREVIA.Trader.DataAccess.Network.Unicaster.FailoverStrategy
{
	/// <summary>
	/// Creates failover strategies for channels.
	/// </summary>
	public interface IFailoverStrategyFactory
	{
		/// <summary>
		/// Creates a failover strategy.
		/// </summary>
		/// <param name="addressListCount">Number of failover addresses.</param>
		/// <param name="channelName">Name of the channel.</param>
		/// <param name="callback">Called when the next address is selected.</param>
		IFailoverStrategy CreateFailoverStrategy(int addressListCount, string channelName, Action<NextAddressEventArgs> callback);
	}
}
