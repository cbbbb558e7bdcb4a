using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Network.Unicaster.Configuration;

namespace QUAREVIA.Trader.DataAccess.Network.Unicaster
{
    /// <summary>
    /// Provides the default implementation of the unicaster framework.
    /// </summary>
    internal sealed class UnicasterFramework : IUnicasterFramework, IRunnableComponent
    {
        /// <summary>
        /// Compares unicaster channels for the sorted list of unicaster channels instances.
        /// </summary>
        private sealed class KeysComparer : IComparer<UnicasterChannels>
        {
            #region IComparer<UnicasterChannels> members

            /// <summary>
            /// Compares two <see cref="UnicasterChannels"/> values.
            /// </summary>
            /// <param name="x"> The <see cref="UnicasterChannels"/> value to compare. </param>
            /// <param name="y"> The other <see cref="UnicasterChannels"/> value to compare with. </param>
            /// <returns>
            /// Less than zero, if <paramref name="x"/> is less than <paramref name="y"/>; zero, if <paramref name="x"/> is
            /// equal to <paramref name="y"/>; or greater than zero, if <paramref name="x"/> is greater than
            /// <paramref name="y"/>.
            /// </returns>
            public int Compare(UnicasterChannels x, UnicasterChannels y)
            {
                // Subtracting the byte values orders channels by their underlying numeric value;
                // because both operands widen to int, the difference cannot overflow.
                return (byte)x - (byte)y;
            }

            #endregion //IComparer<UnicasterChannels> members
        }

        /// <summary>
        /// Unicaster configuration.
        /// </summary>
        private readonly ConfigurationImpl _configuration;

        /// <summary>
        /// The subsystems cache.
        /// </summary>
        private readonly SubsystemsCache _subsystemsCache;

        /// <summary>
        /// Determines whether object has already been disposed.
        /// </summary>
        private bool _isDisposed;

        /// <summary>
        /// The map of unicast channels that doesn't depend on used channel type and it's actual implementation.
        /// </summary>
        private readonly IDictionary<UnicasterChannels, IOutboundChannelInternal> _channelsInstancesList =
            new SortedList<UnicasterChannels, IOutboundChannelInternal>(EnumHelper<UnicasterChannels>.Size,
                                                                        new KeysComparer());

        /// <summary>
        /// Initializes a new instance of <see cref="UnicasterFramework" /> object.
        /// </summary>
        /// <param name="channels"> An optional channels configuration block. </param>
        /// <param name="pathProvider"> The path provider. </param>
        public UnicasterFramework(UnicasterConfigurationSection channels, IPathProvider pathProvider)
        {
            // The callback is handed over before the subsystems cache is built, so a change that
            // fires here finds no channels and is ignored by getChannel with autoCreate false.
            _configuration = new ConfigurationImpl(channels, pathProvider, configurationChangedCallback);
            _subsystemsCache = new SubsystemsCache(_configuration.Parameters);
            // ProcessExit is hooked so that channels get disposed even when the host never calls
            // Dispose; dispose unhooks it again.
            AppDomain.CurrentDomain.ProcessExit += domainUnloadHandler;
        }

        /// <summary>
        /// A callback for changing configuration.
        /// </summary>
        /// <param name="channel"> A channel which has been changed. </param>
        /// <param name="value"> A new configuration value. </param>
        private void configurationChangedCallback(UnicasterChannels channel, ChannelConfiguration value)
        {
            // autoCreate is false because a configuration change must not create a channel; only
            // channels that already exist receive the new value.
            IOutboundChannelInternal outboundChannel = getChannel(channel, false);
            if (outboundChannel != null)
                outboundChannel.SetConfiguration(value);
        }

        #region IDisposable members

        /// <summary>
        /// Dispose all the unmanaged and managed resources used by the <see cref="UnicasterFramework"/>.
        /// </summary>
        public void Dispose()
        {
            dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion //IDisposable members

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources used by the instance of <see cref="UnicasterFramework"/>.
        /// </summary>
        /// <param name="disposing">True to release both unmanaged and managed resources; false to release only managed resources.</param>
        private void dispose(bool disposing)
        {
            // Repeated calls, including the ProcessExit handler running after an explicit Dispose,
            // return here without stopping twice.
            if (_isDisposed)
                return;

            if (disposing)
            {
                // _isDisposed is set only on the managed path, since the unmanaged path does no
                // work.
                Stop();
                AppDomain.CurrentDomain.ProcessExit -= domainUnloadHandler;
                _isDisposed = true;
            }
        }

        #region IUnicasterFramework members

        /// <summary>
        /// Returns a channel of the given type is such exists, or null otherwise.
        /// </summary>
        /// <param name="channel"> A category of a channel. </param>
        /// <returns> Channel instance. </returns>
        [DebuggerStepThrough]
        public IOutboundChannel GetChannel(UnicasterChannels channel)
        {
            return getChannel(channel, true);
        }

        /// <summary>
        /// Returns a channel of the given type.
        /// </summary>
        /// <param name="channel"> A category of a channel. </param>
        /// <param name="autoCreate"> Specifies, whether to create a new instance of outbound channel. </param>
        /// <returns> Channel instance. </returns>
        [DebuggerStepThrough]
        public IOutboundChannel GetChannel(UnicasterChannels channel, bool autoCreate)
        {
            return getChannel(channel, autoCreate);
        }

        /// <summary>
        /// Configures a broadcast channel.
        /// </summary>
        /// <param name="channel"> A broadcast channel category. </param>
        /// <param name="targetConfigurations"> A list of tagret configurations  for the channel. </param>
        /// <param name="securityId"> A securty Id for the channel. </param>
        /// <param name="securityToken"> A security token for all targets. </param>
        [DebuggerStepThrough]
        public void ConfigureChannel(UnicasterChannels channel,
                                     IList<TargetConfiguration> targetConfigurations,
                                     uint securityId,
                                     byte[] securityToken)
        {
            _configuration.ConfigureChannel(channel, securityId, securityToken, targetConfigurations);
        }

        /// <summary>
        /// Configures a broadcast channel.
        /// </summary>
        /// <param name="channel">The broadcast channel category.</param>
        /// <param name="targetConfigurations">The list of target configurations for the channel.</param>
        /// <param name="securityId">The security Id for the channel.</param>
        /// <param name="securityToken">The security token for all targets.</param>
        /// <param name="subsystemId">The channel subsystem id.</param>
        public void ConfigureChannel(UnicasterChannels channel,
                                     IList<TargetConfiguration> targetConfigurations,
                                     uint securityId,
                                     byte[] securityToken,
                                     int subsystemId)
        {
            _configuration.ConfigureChannel(channel, securityId, securityToken, targetConfigurations, subsystemId);
        }

        /// <summary>
        /// Creates a server channel.
        /// </summary>
        /// <returns> Server channel. </returns>
        public IServerChannel CreateServerChannel()
        {
            return new ServerChannelImpl(_subsystemsCache, ComponentHome<ILogger>.GetComponent());
        }

        /// <summary>
        /// Stops all reconnecting channels.
        /// </summary>
        public void StopReconnectingChannels()
        {
            // The lock keeps getChannel from adding a channel while the values are being
            // enumerated, which would invalidate the enumerator.
            lock (_channelsInstancesList)
                foreach (var channel in _channelsInstancesList.Values)
                    channel.StopReconnectingChannel();
        }

        /// <summary>
        /// Handles domain unloading/closing. Frees up all network and other resources acquired by us.
        /// </summary>
        /// <param name="sender"> The source of the event. </param>
        /// <param name="e"> The event arguments. </param>
        private void domainUnloadHandler(object sender, EventArgs e)
        {
            Dispose();
        }

        /// <summary>
        /// Returns a channel of the given type.
        /// </summary>
        /// <param name="channel"> A category of a channel. </param>
        /// <param name="autoCreate"> The flag specifies, whether to create a new instance of outbound channel. </param>
        /// <returns> Channel instance. </returns>
        private IOutboundChannelInternal getChannel(UnicasterChannels channel, bool autoCreate)
        {
            lock (_channelsInstancesList)
            {
                IOutboundChannelInternal value;
                // The lookup and the Add share one lock, so two callers asking for the same
                // missing channel create only one instance.
                if (_channelsInstancesList.TryGetValue(channel, out value) == false)
                {
                    if (autoCreate)
                    {
                        var channelConfiguration = _configuration[channel];
                        value = new OutboundChannelImpl(channel, channelConfiguration, _subsystemsCache,
                                                        ComponentHome<ILogger>.GetComponent());
                        // A channel created here takes the configuration current at creation time;
                        // later changes reach it through configurationChangedCallback.
                        _channelsInstancesList.Add(channel, value);
                    }
                }
                // When the channel is missing and autoCreate is false, value stays at its default,
                // so the caller receives null.
                return value;
            }
        }

        #endregion //IUnicasterFramework members

        #region IRiunnableComponent members

        /// <summary>
        /// Starts the unicaster service.
        /// </summary>
        public void Start()
        {
        }

        /// <summary>
        /// Stops the unicaster service.
        /// </summary>
        public void Stop()
        {
            // The values are copied first because disposing a channel while enumerating the live
            // collection could change it mid-loop. They are disposed outside the lock: disposing
            // waits for the subsystem threads, whose messages ask getChannel (this lock) for
            // their channel.
            IOutboundChannelInternal[] instances;
            lock (_channelsInstancesList)
                instances = _channelsInstancesList.Values.ToArray();
            foreach (var instance in instances)
                instance.Dispose();

            lock (_channelsInstancesList)
            {
                // With no channels the subsystems cache is left undisposed, so Stop on an unused
                // framework does nothing.
                if (_channelsInstancesList.Count > 0)
                {
                    _channelsInstancesList.Clear();
                    // The cache is disposed after the channels that use it, and it is not
                    // recreated here.
                    _subsystemsCache.Dispose();
                }
            }
        }

        #endregion //IRiunnableComponent members
    }
}
