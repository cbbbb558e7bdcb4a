/*
 * Pairs a message type and byte subtype with the ISerializable data that carries the content.
 */
namespace QUAREVIA.Framework.Domain.DataContract
{
    public interface ISerializationObject
    {
        byte MessageSubtype { get; }
        MessageType MessageType { get; }
        ISerializable SerializationData { get; }
    }
}
