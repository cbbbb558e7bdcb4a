/*
 * Holds the unicaster network settings as a string parameter map plus a per-channel
 * ChannelConfiguration map. The constructor takes parameters from the config section, lets
 * NetsConfiguration.ini in the settings folder override them, then adds defaults for the CA file
 * and keep-alive mode. Next it builds channels from the section, each with a fresh random source
 * token and a target list that puts the primary host before the failover hosts. Later
 * ConfigureChannel calls replace a channel and report it through the callback, which the
 * constructor never invokes.
 */
using System.Collections.Generic;
using System.Diagnostics;
using QUAREVIA.Trader.Core.Config;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using System;
using System.Configuration;
using System.IO;
using QUAREVIA.Trader.DataAccess.Utility;

namespace QUAREVIA.Trader.DataAccess.Network.Unicaster.Configuration
{
    internal sealed class ConfigurationImpl
    {
        /// <summary>
        /// The keep-alive value used when neither the section nor the ini file supplies one.
        /// </summary>
        private const string USE_SO_KEEP_ALIVE_MODE_PARAMETER_VALUE = "0";
        private readonly ConfigurationChangedCallback _changedCallback;
        /// <summary>
        /// Ordinal comparison makes keys case-sensitive, so "ssl_cafile" would not satisfy the
        /// SSL_CAFile default check.
        /// </summary>
        private readonly IDictionary<string, string> _parameters = new Dictionary<string, string>(StringComparer.Ordinal);
        private readonly IDictionary<UnicasterChannels, ChannelConfiguration> _channels = new Dictionary<UnicasterChannels, ChannelConfiguration>(EnumHelper<UnicasterChannels>.Size);

        private const string SSL_CAFILE_PARAMETER = "SSL_CAFile";
        private const string USE_SO_KEEP_ALIVE_MODE_PARAMETER = "UseSOKeepAliveMode";
        /// <summary>
        /// The source subsystem id for channels read from the section and for the shorter
        /// ConfigureChannel overload.
        /// </summary>
        private const int CLIENT_SUBSYSTEM_ID = 2;

        private const string CAFILE_NAME = "ca.pem";
        private const string INI_FILE_NAME = "NetsConfiguration.ini";

        public delegate void ConfigurationChangedCallback(UnicasterChannels channel, ChannelConfiguration value);

        /// <summary>
        /// changedCallback is verified first. If configuration is null, nothing is read, no
        /// defaults are added, pathProvider is never used and every indexer lookup throws.
        /// </summary>
        public ConfigurationImpl(
            UnicasterConfigurationSection configuration,
            IPathProvider pathProvider,
            ConfigurationChangedCallback changedCallback)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(changedCallback, "changedCallback");

            _changedCallback = changedCallback;

            if (configuration != null)
            {
                readNetsParameters(configuration.Parameters, pathProvider);
                if (configuration.Channels.Count != 0)
                {
                    readChannelsConfiguration(configuration.Channels);
                }
            }
        }

        private void readChannelsConfiguration(ItemCollection<ChannelConfigElement> channels)
        {
            foreach (ChannelConfigElement channel in channels)
            {
                // Parsing ignores case, so "quotes" and "Quotes" pick the same member; a name
                // matching no member throws, and a repeated name keeps the last entry.
                UnicasterChannels channelName =
                    (UnicasterChannels) Enum.Parse(typeof (UnicasterChannels), channel.Name, true);

                // Section channels use security id 0 and a new 16-byte Guid as the token, so each
                // construction produces different tokens.
                _channels[channelName] = new ChannelConfiguration(
                    new SourceConfiguration(CLIENT_SUBSYSTEM_ID, 0, Guid.NewGuid().ToByteArray()),
                    readTargetConfigurations(channel));
            }
        }

        private static TargetConfiguration[] readTargetConfigurations(ChannelConfigElement channel)
        {
            TargetConfiguration primaryTargetConfig = new TargetConfiguration(
                channel.RemoteHost,
                channel.Port,
                channel.TargetSubsystem,
                channel.Compressed,
                channel.Secure);

            // The primary target is always element 0 and failover targets follow in section order;
            // the capacity is failover count plus one.
            List<TargetConfiguration> configs = new List<TargetConfiguration>(channel.FailoverChannels.Count + 1)
                                                    {
                                                        primaryTargetConfig
                                                    };

            foreach (RemoteHostConfigElement failoverChannel in channel.FailoverChannels)
            {
                configs.Add(new TargetConfiguration(
                    failoverChannel.RemoteHost,
                    failoverChannel.Port,
                    failoverChannel.TargetSubsystem,
                    failoverChannel.Compressed,
                    failoverChannel.Secure));
            }

            return configs.ToArray();
        }

        private void readNetsParameters(NameValueConfigurationCollection parameters, IPathProvider pathProvider)
        {
            foreach (NameValueConfigurationElement parameter in parameters)
            {
                // Add throws if the section repeats a parameter name.
                _parameters.Add(parameter.Name, parameter.Value);
            }

            IniFileParser parser = new IniFileParser(
                Path.Combine(pathProvider.SettingsFolder, INI_FILE_NAME),
                ComponentHome<ILogger>.GetComponent());

            parser.Read((key, value) =>
            {
                // Indexer assignment both overrides section values and adds keys that only the ini
                // file has.
                _parameters[key] = value; //override configuration values with ini file values
                return true;
            });

            // The defaults apply only after both sources are read; the CA path points to ca.pem
            // beside the assembly.
            if (!_parameters.ContainsKey(SSL_CAFILE_PARAMETER))
            {
                _parameters.Add(SSL_CAFILE_PARAMETER, Path.Combine(QUAREVIA.Trader.Core.Config.Configuration.GetAssemblyPath(), CAFILE_NAME));
            }

            if (!_parameters.ContainsKey(USE_SO_KEEP_ALIVE_MODE_PARAMETER))
            {
                _parameters.Add(USE_SO_KEEP_ALIVE_MODE_PARAMETER, USE_SO_KEEP_ALIVE_MODE_PARAMETER_VALUE);
            }
        }

        /// <summary>
        /// Throws ArgumentException for any channel that neither the section nor ConfigureChannel
        /// has set.
        /// </summary>
        public ChannelConfiguration this[UnicasterChannels channel]
        {
            get
            {
                ChannelConfiguration result;
                if (!_channels.TryGetValue(channel, out result))
                {
                    throw new ArgumentException("Channel not configured.", "channel");
                }
                return result;
            }
        }

        public void ConfigureChannel(UnicasterChannels channel, uint securityId, byte[] securityToken, IList<TargetConfiguration> targetConfigs)
        {
            ConfigureChannel(channel, securityId, securityToken, targetConfigs, CLIENT_SUBSYSTEM_ID);
        }

        /// <summary>
        /// The map is updated before the callback runs, so the callback already sees the new entry;
        /// an exception from the callback still leaves the entry replaced.
        /// </summary>
        public void ConfigureChannel(UnicasterChannels channel, uint securityId, byte[] securityToken, IList<TargetConfiguration> targetConfigs, int sourceSSID)
        {
            ChannelConfiguration channelConfig = new ChannelConfiguration(new SourceConfiguration(sourceSSID, securityId, securityToken),
                                                                          targetConfigs);
            _channels[channel] = channelConfig;
            _changedCallback(channel, channelConfig);
        }

        /// <summary>
        /// Returns the live dictionary, so changes made by callers show up in later reads.
        /// </summary>
        public IDictionary<string, string> Parameters
        {
            [DebuggerStepThrough]
            get { return _parameters; }
        }
    }
}
