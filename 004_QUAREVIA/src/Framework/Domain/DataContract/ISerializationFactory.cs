/*
 * Turns messages of BaseObjectType into byte packets and back, and names the payload type
 * produced.
 */
namespace QUAREVIA.Framework.Domain.DataContract
{
    using QUAREVIA.Framework.Domain.DataContract.Communication;
    using System;

    public interface ISerializationFactory
    {
        Type BaseObjectType { get; }
        /// <summary>
        /// Unlike Serialize, Deserialize takes only the packet bytes and no version.
        /// </summary>
        object Deserialize(byte[] packet);
        byte[] Serialize(byte serializationVersion, object message);
        PayloadDataType PayloadDataType { get; }
    }
}
