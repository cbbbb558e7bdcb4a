/*
 * A serializer for T kept apart from T; Deserialize returns a T read from the archive.
 */
namespace QUAREVIA.Framework.Domain.DataContract
{
    public interface IArchiveSerializer<T>
    {
        T Deserialize(IBitReader archive);
        void Serialize(IBitWriter archive, T objectToSerialize);
    }
}
