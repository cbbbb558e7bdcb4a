using System;

namespace QUAREVIA.Trader.DataAccess.Network.Unicaster
{
	/// <summary>
	/// Represents a server channel that listens for client connections.
	/// </summary>
	public interface IServerChannel : IDisposable
	{
		/// <summary>
		/// Starts listening with the given configuration.
		/// </summary>
		/// <param name="configuration">Server channel configuration.</param>
		void Start(ServerChannelConfiguration configuration);

		/// <summary>
		/// Stops listening.
		/// </summary>
		void Stop();

		/// <summary>
		/// Raised when a new inbound connection has been accepted.
		/// </summary>
		event Action<IInboundChannel> NewChannelAccepted;
	}

	/// <summary>
	/// Represents an accepted inbound unicaster channel.
	/// 
	/// <para/> After a <see cref="IServerChannel"/> has been started, it will notify its owner
	/// of a new inbound accepted connection, which is represented by this interface.
	/// </summary>
	public interface IInboundChannel : IClientChannel, IDisposable
	{
		/// <summary>
		/// Identifies whether this is a channel constructed for the local IPC connection,
		/// or it is a TCP connection.
		/// </summary>
		bool IsIpcChannel { get; }

		/// <summary>
		/// The id of the channel.
		/// </summary>
		uint ChannelId { get; }

		/// <summary>
		/// Raised when the inbound channel/connection is closed.
		/// <para/> Unexpected disconnections are also reported via this event.
		/// </summary>
		event Action<IInboundChannel> ChannelClosed;

		/// <summary>
		/// Closed this connection.
		/// </summary>
		/// <param name="code">Close code.</param>
		void Close(QUAREVIA.DotNets.NetsDisconnectCode code);
	}
}
