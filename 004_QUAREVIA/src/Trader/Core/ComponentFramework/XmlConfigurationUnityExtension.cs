/*
 * Unity configuration section extension that registers RawXmlConfiguration under the element name
 * xmlConfiguration.
 */
using Microsoft.Practices.Unity.Configuration;

namespace QUAREVIA.Trader.Core.ComponentFramework
{
    internal sealed class XmlConfigurationUnityExtension : SectionExtension
    {
        public override void AddExtensions(SectionExtensionContext context)
        {
            context.AddElement<RawXmlConfiguration>("xmlConfiguration");
        }
    }
}
