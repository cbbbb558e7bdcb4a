using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace QUAREVIA.Framework.Domain.Data
{
    /// <summary>
    /// Serializable SortedList implementation
    /// </summary>
    /// <typeparam name="TKey">Type of key.</typeparam>
    /// <typeparam name="TValue">Type of value.</typeparam>
    [Serializable]
    [XmlRoot("dictionary")]
    public class SerializableSortedList<TKey, TValue> : SortedList<TKey, TValue>, IXmlSerializable
    {
        /// <summary>
        /// Reading and writing XML is delegated to a serializer that wraps this very list, so
        /// entries read are inserted in sorted order by this list's comparer.
        /// </summary>
        private readonly IXmlSerializable _serializer;

        /// <summary>
        /// Initializes a new instance of the SortedList&lt;TKey,TValue&gt; class that is empty, has the default initial capacity,
        /// and uses the default IComparer&lt;T&gt;.
        /// </summary>
        public SerializableSortedList()
        {
            // Every constructor has to create the serializer; an instance without one would fail
            // on the first XML call.
            _serializer = new DictionarySerializer<TKey, TValue>(this);
        }

        /// <summary>
        /// Initializes a new instance of the SortedList&lt;TKey,TValue&gt; class that contains elements copied from the specified
        /// SortedList&lt;TKey,TValue&gt; and uses the default IComparer&lt;T&gt;.
        /// </summary>
        /// <param name="dictionary">The IDictionary&lt;TKey,TValue&gt; implementation to copy to a new SortedList&lt;TKey,TValue&gt; object.</param>
        public SerializableSortedList(IDictionary<TKey, TValue> dictionary) : base(dictionary)
        {
            // The base constructor has already copied the entries before the serializer wraps this
            // instance.
            _serializer = new DictionarySerializer<TKey, TValue>(this);
        }
        /// <summary>
        /// Initializes a new instance of the SortedList&lt;TKey,TValue&gt; class that is empty, has the default initial capacity, and
        /// uses the specified IComparer&lt;T&gt;.
        /// </summary>
        /// <param name="comparer">
        /// The IComparer&lt;T&gt; implementation to use when comparing keys, or null to use the default Comparer&lt;T&gt; for the type of key.
        /// </param>
        public SerializableSortedList(IComparer<TKey> comparer) : base(comparer)
        {
            _serializer = new DictionarySerializer<TKey, TValue>(this);
        }

        #region IXmlSerializable Members
        /// <exclude />
        public XmlSchema GetSchema()
        {
            return _serializer.GetSchema();
        }
        /// <exclude />
        public void ReadXml(XmlReader reader)
        {
            _serializer.ReadXml(reader);
        }
        /// <exclude />
        public void WriteXml(XmlWriter writer)
        {
            _serializer.WriteXml(writer);
        }
        #endregion
    }
}
