using System;
using System.Globalization;
using System.Xml.Serialization;

namespace QUAREVIA.Framework.Domain.DataContract
{
    /// <summary>
    /// A time span that XML serialization writes as text ("1:00:00"), which TimeSpan itself
    /// can't be; it converts to and from TimeSpan.
    /// </summary>
    [Serializable]
    public struct SerializableTimeSpan
    {
        private TimeSpan _value;

        [XmlText]
        public string Value
        {
            get { return _value.ToString("c", CultureInfo.InvariantCulture); }
            set { _value = TimeSpan.Parse(value, CultureInfo.InvariantCulture); }
        }

        public static explicit operator SerializableTimeSpan(TimeSpan value)
        {
            return new SerializableTimeSpan { _value = value };
        }

        public static explicit operator TimeSpan(SerializableTimeSpan value)
        {
            return value._value;
        }

        public override string ToString()
        {
            return Value;
        }
    }
}
