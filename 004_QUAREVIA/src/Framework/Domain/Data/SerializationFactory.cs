using System;
using System.Collections.Generic;
using System.Reflection;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Framework.Domain.Data
{
    /// <summary>
    /// Registry of the serializable messages by type and subtype, and the framing they travel in:
    /// the message type (6 bits), the serialization version (2 bits, or the value 3 followed by
    /// an 8-bit version), the subtype (8 bits), then the message's own bytes.
    /// </summary>
    public static class SerializationFactory
    {
        /// <summary>
        /// Reads one optional field whose id was just read; returns false for an unknown id.
        /// </summary>
        public delegate bool OptionalFieldHandler(uint fieldId, IBitReader reader);

        private static readonly object _syncRoot = new object();
        private static readonly Dictionary<KeyValuePair<MessageType, byte>, Type> _typesByKey = new Dictionary<KeyValuePair<MessageType, byte>, Type>();
        private static readonly Dictionary<Type, KeyValuePair<MessageType, byte>> _keysByType = new Dictionary<Type, KeyValuePair<MessageType, byte>>();

        public static void RegisterMessage(MessageType messageType, Type type)
        {
            RegisterMessage(messageType, 0, type);
        }

        public static void RegisterMessage(MessageType messageType, byte messageSubtype, Type type)
        {
            var key = new KeyValuePair<MessageType, byte>(messageType, messageSubtype);
            lock (_syncRoot)
            {
                _typesByKey[key] = type;
                _keysByType[type] = key;
            }
        }

        /// <summary>
        /// Wraps a message with the type and subtype it was registered under.
        /// </summary>
        public static ISerializationObject NewSerializationObject(ISerializable message)
        {
            KeyValuePair<MessageType, byte> key;
            lock (_syncRoot)
            {
                if (!_keysByType.TryGetValue(message.GetType(), out key))
                {
                    throw new ArgumentException("Message type is not registered: " + message.GetType(), "message");
                }
            }
            return new SerializationObject(key.Key, key.Value, message);
        }

        public static IBitWriter SerializeObject(byte serializationVersion, ISerializationObject serializationObject)
        {
            IBitWriter writer = new BitWriter();
            writer.WriteUInt((uint)serializationObject.MessageType, SerializationObject.MESSAGE_TYPE_WIDTH);
            if (serializationVersion < SerializationObject.SIGN_OF_NEW_SERIALIZATION_VERSION)
            {
                writer.WriteUInt(serializationVersion, SerializationObject.SERIALIZATION_VERSION_WIDTH);
            }
            else
            {
                writer.WriteUInt(SerializationObject.SIGN_OF_NEW_SERIALIZATION_VERSION, SerializationObject.SERIALIZATION_VERSION_WIDTH);
                writer.WriteUInt(serializationVersion, SerializationObject.NEW_SERIALIZATION_VERSION_WIDTH);
            }
            writer.WriteByte(serializationObject.MessageSubtype);
            writer.WriteByteArray(serializationObject.SerializationData.Serialize(serializationVersion).Bytes);
            return writer;
        }

        /// <summary>
        /// Reads a framed message and creates the registered type from the rest of the reader.
        /// </summary>
        public static ISerializationObject DeserializeObject(IBitReader reader)
        {
            var messageType = (MessageType)reader.ReadUInt(SerializationObject.MESSAGE_TYPE_WIDTH);
            var version = (byte)reader.ReadUInt(SerializationObject.SERIALIZATION_VERSION_WIDTH);
            if (version == SerializationObject.SIGN_OF_NEW_SERIALIZATION_VERSION)
            {
                version = (byte)reader.ReadUInt(SerializationObject.NEW_SERIALIZATION_VERSION_WIDTH);
            }
            byte messageSubtype = reader.ReadByte();
            Type type;
            lock (_syncRoot)
            {
                if (!_typesByKey.TryGetValue(new KeyValuePair<MessageType, byte>(messageType, messageSubtype), out type))
                {
                    throw new InvalidOperationException(string.Format("No message registered for type {0}, subtype {1}.", messageType, messageSubtype));
                }
            }
            reader.Align();
            ISerializable message;
            // Messages read themselves in a (version, reader) constructor where they have one.
            ConstructorInfo reading = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null, new[] { typeof(byte), typeof(IBitReader) }, null);
            if (reading != null)
            {
                message = (ISerializable)reading.Invoke(new object[] { version, reader });
            }
            else
            {
                message = (ISerializable)Activator.CreateInstance(type, true);
                message.Deserialize(version, reader);
            }
            return new SerializationObject(messageType, messageSubtype, message);
        }

        /// <summary>
        /// Reads optional fields, each an id of <paramref name="fieldIdWidth"/> bits followed by
        /// its value, until the data ends or the handler does not know an id.
        /// </summary>
        public static void HandleOptionalFields(OptionalFieldHandler handler, int fieldIdWidth, IBitReader reader)
        {
            while (reader.AvailableBits >= fieldIdWidth)
            {
                if (!handler(reader.ReadUInt(fieldIdWidth), reader))
                {
                    return;
                }
            }
        }
    }
}
