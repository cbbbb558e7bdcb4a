using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace QUAREVIA.Framework.Core.Utility.Xml
{
    /// <summary>
    /// Object to XML text and back through XmlSerializer.
    /// </summary>
    public static class XmlUtility
    {
        /// <summary>
        /// The object as XML text without the declaration; namespaces may be null.
        /// </summary>
        public static string SerializeObject(object value, XmlSerializerNamespaces namespaces)
        {
            var builder = new StringBuilder();
            using (var writer = XmlWriter.Create(builder, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                new XmlSerializer(value.GetType()).Serialize(writer, value, namespaces);
            }
            return builder.ToString();
        }

        /// <summary>
        /// The object the XML text holds. Text that can't be read throws when
        /// <paramref name="throwOnError"/> is set, and gives null otherwise.
        /// </summary>
        public static object DeserializeObject(Type type, string xml, bool throwOnError)
        {
            try
            {
                using (var reader = new StringReader(xml))
                {
                    return new XmlSerializer(type).Deserialize(reader);
                }
            }
            catch (InvalidOperationException)
            {
                if (throwOnError)
                {
                    throw;
                }
                Log.Warn("The XML data of type {0} could not be read.", type);
                return null;
            }
        }
    }
}
