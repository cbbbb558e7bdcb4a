using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace QUAREVIA.Framework.Core.Utility
{
    /// <summary>
    /// This structure provides an explicit way to express "null" value.
    /// </summary>
    public struct NullableInt32 : IXmlSerializable
    {
        /// <summary>
        /// Value for null Nullable Int32
        /// </summary>
        public readonly static NullableInt32 Null = new NullableInt32();
        
        /// <summary>
        /// Text used by ToString for a missing value and recognised by Parse; the match is
        /// case-sensitive.
        /// </summary>
        private const string NullValueString = "null";

        /// <summary>
        /// Meaningful only while _hasValue is true; a default struct holds 0 here and false there,
        /// which is how Null is represented.
        /// </summary>
        private int _value;
        private bool _hasValue;

        /// <summary>
        /// Creates new Nullable Int32 with the specified value
        /// </summary>
        /// <param name="val">value</param>
        public NullableInt32(int val)
        {
            _value = val;
            _hasValue = true;
        }

        /// <summary>
        /// Implicit cast of int32 to NullableInt32.
        /// </summary>
        /// <param name="val">value</param>
        public static implicit operator NullableInt32(int val)
        {
            return new NullableInt32(val);
        }

        /// <summary>
        /// Implicitly casts NullableInt32 to nullable int
        /// </summary>
        /// <param name="val">value to cast</param>
        /// <returns>casted value</returns>
        public static implicit operator int? (NullableInt32 val)
        {
            // Null maps to a null int?, so round-tripping through int? keeps the null state.
            if (val._hasValue)
            {
                return val._value;
            }
            return null;
        }

        /// <summary>
        /// Converts the NullableInt32 to object value to be used with ADO.NET.
        /// Will return <see cref="DBNull"/> if the NullableInt32 is "Null"
        /// </summary>
        /// <returns>converted value</returns>
        public object ToSqlValue()
        {
            // DBNull rather than null, because ADO.NET parameters express SQL NULL with
            // DBNull.Value.
            return _hasValue ? (object)_value : (object)DBNull.Value;
        }

        /// <summary>
        /// Converts a value coming from ADO.NET to the NullableInt32.
        /// Shoud handle <see cref="DBNull"/> and will return <see cref="NullableInt32.Null"/>
        /// for this value.
        /// </summary>
        /// <param name="val">value to convert</param>
        /// <returns>nullable value</returns>
        public static NullableInt32 FromSqlValue(object val)
        {
            // Both a null reference and DBNull map to Null; any other value must be a boxed int or
            // the cast throws InvalidCastException.
            if (val == null || val == DBNull.Value)
            {
                return Null;
            }
            // An unboxing cast, so a boxed long or short also throws here rather than being
            // converted.
            return new NullableInt32((int)val);
        }

        /// <summary>
        /// Will return Nullable Int32 having Nullable Int32.Null for null values
        /// </summary>
        /// <param name="val">value to convert</param>
        /// <returns>nullable value</returns>
        public static NullableInt32 FromObjectReference(object val)
        {
            if (val == null)
            {
                return Null;
            }
            // Throws InvalidCastException unless val is a boxed int.
            return new NullableInt32((int)val);
        }

        /// <summary>
        /// Compares two nullable objects for the purpose of sorting.
        /// </summary>
        /// <param name="a">value a</param>
        /// <param name="b">value b</param>
        /// <returns>compare result</returns>
        public static int Compare(int? a, int? b)
        {
            // Nulls sort before every value: Compare(null, 5) is -1, Compare(5, null) is 1,
            // Compare(null, null) is 0.
            if (!a.HasValue && !b.HasValue)
            {
                return 0;
            }
            if (!b.HasValue)
            {
                return 1;
            }
            if (!a.HasValue)
            {
                return -1;
            }
            return a.Value.CompareTo(b.Value);
        }

        /// <summary>
        /// Extracts value from NullableInt32 structure (referencing on "Null" will throw exception).
        /// Should be used only when HasValue finished with "true"
        /// </summary>
        public int Value
        {
            get
            {
                if (!_hasValue)
                {
                    // Reading Value on Null throws rather than returning the stored 0.
                    throw new NullReferenceException("Value not set to NullableInt32 object.");
                }
                return _value;
            }
        }

        /// <summary>
        /// Tells whether the value is NULL
        /// </summary>
        public bool IsNull
        {
            get
            {
                return !_hasValue;
            }
        }

        /// <summary>
        /// Tells whether the value is not NULL
        /// </summary>
        public bool HasValue
        {
            get
            {
                return _hasValue;
            }
        }
        
        /// <summary>
        /// Returns the string representation of the value, or "null" if there is no value
        /// </summary>
        /// <returns>string representation</returns>
        public override string ToString()
        {
            if (_hasValue)
            {
                // Uses the current culture, the same as int.ToString().
                return _value.ToString();
            }
            return NullValueString;
        }

        /// <summary>
        /// Parses the nullable int32 from the specified string
        /// </summary>
        /// <param name="stringValue">String to parse</param>
        /// <returns>Parsed value</returns>
        public static NullableInt32 Parse(string stringValue)
        {
            NullableInt32 res = new NullableInt32();
            // Only the exact lowercase "null" means no value; "NULL" or an empty string go to
            // Int32.Parse and throw FormatException.
            if (String.Compare(stringValue, NullValueString) == 0)
            {
                res._hasValue = false;
            }
            else
            {
                res._hasValue = true;
                // Throws FormatException or OverflowException for text that is not an Int32; a
                // null string throws ArgumentNullException.
                res._value = Int32.Parse(stringValue);
            }
            return res;
        }

        #region IXmlSerializable Members

        /// <summary>
        /// NullableInt32 XML Schema generator
        /// </summary>
        /// <returns>Returns schema for xml serializer generator</returns>
        public XmlSchema GetSchema()
        {
            // Namespace used only as the schema identifier in the generated XSD.
            string schemaNamespace = "http://vendor.example/webservices/NullableInt32/";
            XmlSchema schema = new XmlSchema();
            schema.Namespaces.Add("xsd", "http://www.w3.org/2001/XMLSchema");
            schema.Namespaces.Add("xsi", "http://www.w3.org/2001/XMLSchema-instance");
            schema.Namespaces.Add("tns", schemaNamespace);

            schema.Id = "nullableInt32Schema";
            schema.TargetNamespace = schemaNamespace;

            XmlSchemaElement nullableInt32Element = new XmlSchemaElement();
            nullableInt32Element.Name = "nullableInt32";

            XmlSchemaComplexType nullableInt32Type = new XmlSchemaComplexType();
            XmlSchemaSequence nullableInt32Sequence = new XmlSchemaSequence();
            XmlSchemaElement valueElement = new XmlSchemaElement();
            valueElement.Name = "value";
            // Element order value then hasValue matches what WriteXml writes and ReadXml expects.
            valueElement.SchemaTypeName = new XmlQualifiedName("int", "http://www.w3.org/2001/XMLSchema");

            nullableInt32Sequence.Items.Add(valueElement);
            XmlSchemaElement hasValueElement = new XmlSchemaElement();
            hasValueElement.Name = "hasValue";
            hasValueElement.SchemaTypeName = new XmlQualifiedName("boolean", "http://www.w3.org/2001/XMLSchema");
            nullableInt32Sequence.Items.Add(hasValueElement);
            nullableInt32Type.Particle = nullableInt32Sequence;

            nullableInt32Element.SchemaType = nullableInt32Type;
            schema.Items.Add(nullableInt32Element);
            return schema;
        }

        /// <summary>
        /// NullableInt32 XML Serializer read
        /// </summary>
        /// <param name="reader">Reader from which deserializer gets the object</param>
        public void ReadXml(XmlReader reader)
        {
            // Consumes the outer wrapper element supplied by XmlSerializer, then the nullableInt32
            // element that WriteXml wrote inside it.
            reader.ReadStartElement();
            reader.ReadStartElement("nullableInt32");

            reader.ReadStartElement("value");
            // value is written even for Null (as 0), so it always parses here.
            _value = int.Parse(reader.ReadString());
            reader.ReadEndElement();

            reader.ReadStartElement("hasValue");
            // bool.Parse accepts the "True"/"False" text that bool.ToString writes in WriteXml.
            _hasValue = bool.Parse(reader.ReadString());
            reader.ReadEndElement();

            // Closes nullableInt32 and then the outer wrapper, mirroring the two starts above.
            reader.ReadEndElement();
            reader.ReadEndElement();
        }

        /// <summary>
        /// NullableInt32 XML Serializer write
        /// </summary>
        /// <param name="writer">Writer to which serializer will serialize the object</param>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("nullableInt32");

            writer.WriteStartElement("value");
            // Written in the current culture while ReadXml parses with int.Parse; both sides must
            // use the same culture to round-trip.
            writer.WriteString(_value.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("hasValue");
            // Written as "True" or "False", which bool.Parse reads back.
            writer.WriteString(_hasValue.ToString());
            writer.WriteEndElement();
            
            writer.WriteEndElement();
        }

        #endregion
    }
}
