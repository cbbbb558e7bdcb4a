using System.Diagnostics;
using System.Xml;
using QUAREVIA.Trader.Core.Utility;

namespace QUAREVIA.Trader.Core.ComponentFramework
{
    /// <summary>
    /// Raw XML element.
    /// </summary>
    public sealed class RawXmlElement : ICustomConfigurationElement
    {
        private XmlDocument _doc;

        /// <summary>
        /// Deserializes element from XmlReader.
        /// </summary>
        /// <param name="reader">XmlReader with position at the element to load.</param>
        public void DeserializeElement(XmlReader reader)
        {
            // The second argument is passed as the parameter name for the null check.
            QUAREVIAUtils.VerifyArgumentNotNull(reader, "Reader is empty");

            _doc = new XmlDocument();
            // No resolver is set, so external entities and DTDs referenced by the configuration
            // XML are not fetched.
            _doc.XmlResolver = null;
            // Reading the outer XML moves the reader past this element, so the configuration
            // parser continues after it.
            _doc.LoadXml(reader.ReadOuterXml());
        }

        /// <summary>
        /// Gets document root element.
        /// </summary>
        public XmlNode Root
        {
            // Reading Root before DeserializeElement throws, because the document is still null.
            [DebuggerStepThrough]
            get { return _doc.DocumentElement; }
        }
    }
}
