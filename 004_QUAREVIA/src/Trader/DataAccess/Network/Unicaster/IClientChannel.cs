using System;

namespace QUAREVIA.Trader.DataAccess.Network.Unicaster
{
	/// <summary>
	/// The connection state
	/// </summary>
	public enum ConnectionStatus : byte
	{		
		/// <summary>
        /// Channel was created but not connected.
        /// </summary>
        Uninitialized = 0,
		/// <summary>
		/// At least one target is connected.
		/// </summary>
		Connected,
		/// <summary>
		/// Client has initiated a closed and the channel is no longer in a connected state.
		/// </summary>
		Disconnected,
		/// <summary>
		/// A user or administrator on the Server has closed a channel.
		/// </summary>
		ForcedClosed,
		/// <summary>
		/// All of the network interfaces are currently offline. It is likely that all active physical links
		/// are down or that a remote access connection is not active.
		/// </summary>
		NetworkUnavailable,
        /// <summary>
        /// Server reported that this channel does not have a server-side component.
        /// </summary>
        RequiresReconfiguration
    }

	/// <summary>
	/// Common interface for all channels and adapters to channels.
	/// </summary>
	public interface IClientChannel : IDisposable
	{
		/// <summary>
		/// Sends binary payload.
		/// </summary>
		/// <param name="payloadType">Type of payload.</param>
		/// <param name="payloadData">The payload.</param>
		/// <returns>True if the message is sent successfully.</returns>
		bool Send(PayloadDataType payloadType, byte[] payloadData);

		/// <summary>
		/// Subscribes to a type of packet
		/// </summary>
		/// <param name="payloadDataType">Packet type to subscribe to</param>
		/// <param name="subscriber">Subscribing delegate</param>
		void Subscribe(PayloadDataType payloadDataType, Action<PayloadBase> subscriber);

		/// <summary>
		/// Unsubscribes from a type of packet
		/// </summary>
		/// <param name="payloadDataType">Packet type to unsubscribe from</param>
		/// <param name="subscriber">Subscriber to remove</param>
		void Unsubscribe(PayloadDataType payloadDataType, Action<PayloadBase> subscriber);

		/// <summary>
		/// Checks whether we have a valid session or it expired
		/// </summary>
		bool HasValidSession { get; }
	}
}
