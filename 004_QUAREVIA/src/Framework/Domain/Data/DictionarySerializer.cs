using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using QUAREVIA.Framework.Core.Utility;

namespace QUAREVIA.Framework.Domain.Data
{
    /// <summary>
    /// Dictionary&lt;TKey, TValue&gt; serializer (custom implementation)
    /// </summary>
    /// <typeparam name="TKey">Type of key.</typeparam>
    /// <typeparam name="TValue">Type of value.</typeparam>
    public class DictionarySerializer<TKey, TValue> : IXmlSerializable
    {
        /// <summary>
        /// Constructs the Dictionary serializer wrapper
        /// </summary>
        /// <param name="dictionary">Dictionary instance to be serialized</param>
        public DictionarySerializer(IDictionary<TKey, TValue> dictionary)
        {
            // The dictionary is wrapped by reference; reads add to it and writes enumerate it
            // live.
            dictionary.VerifyArgumentNotNull("dictionary");
            _dictionary = dictionary;
        }

        #region IXmlSerializable members
        /// <summary>
        /// Method is reserved for future, now it returns null.
        /// </summary>
        /// <returns>Always null.</returns>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads dictionary instance to given XmlReader
        /// </summary>
        /// <param name="reader">XmlReader to be read</param>
        public void ReadXml(XmlReader reader)
        {
            reader.VerifyArgumentNotNull("reader");

            // The serializers are created before the empty-element check, so they are built even
            // for an element with no content.
            var keySer = new XmlSerializer(typeof(TKey));
            var valueSer = new XmlSerializer(typeof(TValue));

            // For an empty element there is nothing to read, and the reader is advanced past
            // it.
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }

            // This moves past the wrapper's start element onto the first item, or onto the end
            // element when there are no items.
            reader.Read();

            while (reader.NodeType != XmlNodeType.EndElement)
            {
                reader.ReadStartElement("item");

                reader.ReadStartElement("key");
                var k = (TKey)keySer.Deserialize(reader);
                reader.ReadEndElement();

                reader.ReadStartElement("value");
                var v = (TValue)valueSer.Deserialize(reader);
                reader.ReadEndElement();

                // Add throws on a duplicate key, so XML with a repeated key fails part-way,
                // leaving the items read so far in the dictionary.
                _dictionary.Add(k, v);

                reader.ReadEndElement();
                // This skips whitespace between items so the loop test sees the next item or the
                // closing element.
                reader.MoveToContent();
            }

            // This consumes the wrapper's end tag, leaving the reader after the element, as
            // XmlSerializer expects of ReadXml.
            reader.ReadEndElement();
        }

        /// <summary>
        /// Writes dictionary instance to given XmlWriter
        /// </summary>
        /// <param name="writer">XmlWriter to write</param>
        public void WriteXml(XmlWriter writer)
        {
            writer.VerifyArgumentNotNull("writer");

            var keySer = new XmlSerializer(typeof(TKey));
            var valueSer = new XmlSerializer(typeof(TValue));

            foreach (KeyValuePair<TKey, TValue> kvp in _dictionary)
            {
                // Each entry is written as item/key/value, matching the element names ReadXml
                // expects. The wrapper element itself is written by the caller.
                writer.WriteStartElement("item");

                writer.WriteStartElement("key");
                keySer.Serialize(writer,kvp.Key);
                writer.WriteEndElement();

                writer.WriteStartElement("value");
                valueSer.Serialize(writer, kvp.Value);
                writer.WriteEndElement();

                writer.WriteEndElement();
            }
        }
        #endregion

        #region Private members
        private readonly IDictionary<TKey, TValue> _dictionary;
        #endregion
    }

}
