/*
 * Defines the strongly typed "unicaster" configuration read by System.Configuration. The section
 * holds free NETS name/value parameters and a keyed collection of channels. Each channel is a
 * remote host (host, port, target subsystem, compression and security flags) plus a name and its
 * own collection of failover hosts of the same shape.
 */
using System.Configuration;
using System.Xml;
using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.DataAccess.Network.Unicaster.Configuration
{
    /// <summary>A server of a channel in the unicaster configuration.</summary>
    public class RemoteHostConfigElement : ConfigurationElement
    {
        /// <summary>
        /// The collection key attribute name is shared with ItemCollection, so elements are
        /// identified by the attribute that collection treats as its key.
        /// </summary>
        [ConfigurationProperty(ItemCollection<RemoteHostConfigElement>.COLLECTION_KEY_PROPERTY_NAME, IsKey = true)]
        public string Key
        {
            get { return (string)this[ItemCollection<RemoteHostConfigElement>.COLLECTION_KEY_PROPERTY_NAME]; }
        }

        /// <summary>
        /// IsRequired makes loading the configuration fail when the attribute is absent; the same
        /// holds for port and targetSubsystem.
        /// </summary>
        [ConfigurationProperty("remoteHost", IsRequired = true)]
        public string RemoteHost
        {
            get { return (string)this["remoteHost"]; }
        }

        [ConfigurationProperty("port", IsRequired = true)]
        public int Port
        {
            get { return (int)this["port"]; }
        }

        [ConfigurationProperty("targetSubsystem", IsRequired = true)]
        public int TargetSubsystem
        {
            get { return (int)this["targetSubsystem"]; }
        }

        /// <summary>
        /// Optional flags that read false when omitted; secure below behaves the same way.
        /// </summary>
        [ConfigurationProperty("compressed", DefaultValue = false)]
        public bool Compressed
        {
            get { return (bool)this["compressed"]; }
        }

        [ConfigurationProperty("secure", DefaultValue = false)]
        public bool Secure
        {
            get { return (bool)this["secure"]; }
        }
    }

    /// <summary>A channel in the unicaster configuration: its name, its server and the servers to fail over to.</summary>
    public sealed class ChannelConfigElement : RemoteHostConfigElement
    {
        [ConfigurationProperty("name", IsRequired = true)]
        public string Name
        {
            get { return (string)this["name"]; }
        }

        /// <summary>
        /// Optional. When the element is absent, System.Configuration still returns an empty
        /// collection rather than null.
        /// </summary>
        [ConfigurationProperty("failoverChannels")]
        public ItemCollection<RemoteHostConfigElement> FailoverChannels
        {
            get { return (ItemCollection<RemoteHostConfigElement>)this["failoverChannels"]; }
        }
    }

    /// <summary>
    /// The "unicaster" element of the Unity configuration: NETS parameters and the channels.
    /// </summary>
    public sealed class UnicasterConfigurationSection : ConfigurationElement, ICustomConfigurationElement
    {
        [ConfigurationProperty("parameters")]
        public NameValueConfigurationCollection Parameters
        {
            get { return (NameValueConfigurationCollection)this["parameters"]; }
        }

        [ConfigurationProperty("channels")]
        public ItemCollection<ChannelConfigElement> Channels
        {
            get { return (ItemCollection<ChannelConfigElement>)this["channels"]; }
        }

        /// <summary>
        /// Publishes ConfigurationElement's protected reader-based deserialization with
        /// serializeCollectionKey set to false, so the section can be filled from an XmlReader by
        /// code outside the class.
        /// </summary>
        public void DeserializeElement(XmlReader reader)
        {
            DeserializeElement(reader, false);
        }
    }
}
