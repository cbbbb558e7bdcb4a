using System;
using System.Collections.Generic;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.Network.Unicaster.Configuration;

namespace QUAREVIA.Trader.DataAccess.Network.Unicaster
{
	/// <summary>
	/// Represents unicaster known target channels.
	/// </summary>
	public enum UnicasterChannels : byte
	{
		/// <summary>
        /// Channel used for the gateway.
        /// </summary>
        Gateway = 0,
		/// <summary>
		/// Channel used for the instrument metadata server.
		/// </summary>
		InstrumentMetadataServer,
		/// <summary>
		/// Channel used for the data server.
		/// </summary>
		DataServer,
		/// <summary>
		/// Channel used for SecBuf.
		/// </summary>
		SecBuf,
		/// <summary>
        /// Serves to determine activity state of session and can shutdown it if needed.
		/// Do not need any configuration for this channel.
		/// </summary>
		LoginServer
	}

	/// <summary>
	/// Represents a Unicaster framework. 
	/// </summary>
	[ComponentName("Unicaster")]
	public interface IUnicasterFramework : QUAREVIA.Trader.Core.ComponentFramework.IRunnableComponent, IDisposable
	{
		/// <summary>
		/// Gets a client channel instance that can be used for communciation with the server.
		/// Channel is created if it does not exist.
		/// </summary>
		IOutboundChannel GetChannel(UnicasterChannels channel);

		/// <summary>
		/// Gets a client channel instance that can be used for communciation with the server.
		/// Creates channel if autoCreate is true and it is not exists. Returns <see langword="null" /> 
		/// if autoCreate is false and channel was not created before.
		/// <para/> Note that <paramref name ="autoCreate"/> = <see langword="true"/> should be specified 
		/// only if the caller intends to call <see cref="IUnicasterFramework.ConfigureChannel(UnicasterChannels, IList{TargetConfiguration}, uint, byte[])"/> after 
		/// receiving the channel.
		/// </summary>
		IOutboundChannel GetChannel(UnicasterChannels channel, bool autoCreate);

		/// <summary>
		/// Configures the client channel with given targets for:
		///		1. changing the web service type (Trade vs Data vs MetadataInstrument vs SecBuf)
		///		2. Configure/Reconfigure an uninstantiated channel in a lazy fashion.
		/// This call will throw exception if the client channel had a connection.
		/// Any custom failover strategy that was set up previously will be lost.
		/// If a channel was previously configured and had any failover strategies for channel or failover targets, then 
		/// there is no need to call this method after receiving error with status <see cref="ConnectionStatus.RequiresReconfiguration"/>
		/// to obtain the balancing information.
		/// </summary>
		/// <param name="channel">The channel.</param>
		/// <param name="targetConfigurations">Collection of possible failover connections.</param>
		/// <param name="securityId">The application-level security identifier.</param>
		/// <param name="securityToken">The security token, an opaque token that binds client with the connection identified by securityId
		/// and provides caller-specific memory, transmitted to peer on a connection open.</param>
		void ConfigureChannel(UnicasterChannels channel, IList<TargetConfiguration> targetConfigurations, uint securityId, byte[] securityToken);

		/// <summary>
		/// Configures the client channel with given targets for:
		///		1. changing the web service type (Trade vs Data vs MetadataInstrument vs SecBuf)
		///		2. Configure/Reconfigure an uninstantiated channel in a lazy fashion.
		/// This call will throw exception if the client channel had a connection.
		/// Any custom failover strategy that was set up previously will be lost.
		/// If a channel was previously configured and had any failover strategies for channel or failover targets, then 
		/// there is no need to call this method after receiving error with status <see cref="ConnectionStatus.RequiresReconfiguration"/>
		/// to obtain the balancing information.
		/// </summary>
		/// <param name="channel">The channel.</param>
		/// <param name="targetConfigurations">Collection of possible failover connections.</param>
		/// <param name="securityId">The application-level security identifier.</param>
		/// <param name="securityToken">The security token, an opaque token that binds client with the connection identified by securityId
		/// and provides caller-specific memory, transmitted to peer on a connection open.</param>
		/// <param name="subsystemId">Identifies the application subsystem</param>
		void ConfigureChannel(UnicasterChannels channel, IList<TargetConfiguration> targetConfigurations, uint securityId, byte[] securityToken, int subsystemId);

		/// <summary>
		/// Creates a server channel to listen for client connections.
		/// </summary>
		IServerChannel CreateServerChannel();

		/// <summary>
		/// Allows the chance to stop the reconnection loop.
		/// </summary>
		void StopReconnectingChannels();
	}
}
