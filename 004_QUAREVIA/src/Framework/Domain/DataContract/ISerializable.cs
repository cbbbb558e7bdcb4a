/*
 * Versioned serialization through the bit reader and writer; it shares its name with
 * System.Runtime.Serialization.ISerializable.
 */
namespace QUAREVIA.Framework.Domain.DataContract
{
    public interface ISerializable
    {
        void Deserialize(byte version, IBitReader reader);
        IBitWriter Serialize(byte version);
    }
}
