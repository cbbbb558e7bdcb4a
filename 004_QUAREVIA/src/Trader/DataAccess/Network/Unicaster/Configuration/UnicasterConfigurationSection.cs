/*
 * Configuration types for the unicaster: a generic element collection keyed by a named property,
 * and a Unity section extension that registers the unicaster element.
 */
using System.Configuration;
using Microsoft.Practices.ObjectBuilder2;
using Microsoft.Practices.Unity.Configuration;
using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.DataAccess.Network.Unicaster.Configuration
{
	public sealed class ItemCollection<TConfigurationElement> : ConfigurationElementCollection
		where TConfigurationElement : ConfigurationElement, new()
	{
		#region Public constants
		public const string COLLECTION_KEY_PROPERTY_NAME = "collection_key";
		#endregion

		#region ConfigurationElementCollection overrides
		protected override ConfigurationElement CreateNewElement()
		{
			return new TConfigurationElement();
		}

		protected override object GetElementKey(ConfigurationElement element)
		{
			// Each element's key is the value of its collection_key property, so element types
			// need to define that property.
			return element.ElementInformation.Properties[COLLECTION_KEY_PROPERTY_NAME].Value;
		}
		#endregion

		#region Indexers
		public TConfigurationElement this[int index]
		{
			get
			{
				return (TConfigurationElement)BaseGet(index);
			}
			set
			{
				// Setting an index first removes any element already there, then inserts the new
				// one at the same position.
				if (BaseGet(index) != null)
				{
					BaseRemoveAt(index);
				}
				BaseAdd(index, value);
			}
		}
		#endregion
	}

	sealed class UnicasterConfigurationUnityExtension : SectionExtension
	{
		public override void AddExtensions(SectionExtensionContext context)
		{
			// Lets Unity configuration accept a unicaster element, which is read as a
			// ConfigurationValueElement of UnicasterConfigurationSection.
			context.AddElement<ConfigurationValueElement<UnicasterConfigurationSection>>("unicaster");
		}
	}
}
