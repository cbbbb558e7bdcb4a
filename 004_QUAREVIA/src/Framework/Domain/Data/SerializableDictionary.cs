/*
 * A dictionary that adds XML serialization on top of the base Dictionary by forwarding the three
 * IXmlSerializable calls to a DictionarySerializer built over the dictionary itself. Binary
 * serialization comes from the Serializable attribute and the base class's serialization
 * constructor. Every constructor creates that helper, so the helper field is set however the
 * instance is built.
 */
namespace QUAREVIA.Framework.Domain.Data
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics.CodeAnalysis;
  using System.Runtime.Serialization;
  using System.Xml;
  using System.Xml.Schema;
  using System.Xml.Serialization;
 
  /// <summary> 
  /// Dictionary class that can be xml- and binary- serialized
  /// </summary> 
  [SuppressMessage("Microsoft.Design", "CA1010:CollectionsShouldImplementGenericInterface")]
  [Serializable]
  [XmlRoot("dictionary")]
  public class SerializableDictionary<TKey, TValue>
    : Dictionary<TKey, TValue>, IXmlSerializable
  {
    #region Constructors -----------------------------------------------------

    public SerializableDictionary()
    {
      _serializer = new DictionarySerializer<TKey, TValue>(this);
    }

    public SerializableDictionary(IDictionary<TKey, TValue> dictionary)
      : base(dictionary)
    {
      _serializer = new DictionarySerializer<TKey, TValue>(this);
    }

    public SerializableDictionary(IEqualityComparer<TKey> comparer)
      : base(comparer)
    {
      _serializer = new DictionarySerializer<TKey, TValue>(this);
    }

    /// <summary>
    /// Called when binary deserialization rebuilds the dictionary through the base class's
    /// ISerializable support. It must still build the helper, or the XML methods would dereference
    /// null on an instance made this way.
    /// </summary>
    public SerializableDictionary(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      _serializer = new DictionarySerializer<TKey, TValue>(this);
    }

    public SerializableDictionary(
      IDictionary<TKey, TValue> dictionary,
      IEqualityComparer<TKey> comparer)
      : base(dictionary, comparer)
    {
      _serializer = new DictionarySerializer<TKey, TValue>(this);
    }

    #endregion Constructors --------------------------------------------------

    #region IXmlSerializable interface implementation

    public XmlSchema GetSchema()
    {
      return _serializer.GetSchema();
    }

    public void ReadXml(XmlReader reader)
    {
      _serializer.ReadXml(reader);
    }

    public void WriteXml(XmlWriter writer)
    {
      _serializer.WriteXml(writer);
    }

    #endregion IXmlSerializable interface implementation

    #region Fields

    /// <summary>
    /// Readonly and assigned in each constructor. A new constructor must also assign it, because
    /// GetSchema, ReadXml and WriteXml use it without a check.
    /// </summary>
    private readonly IXmlSerializable _serializer;

    #endregion
  } // class SerializableDictionary
}
