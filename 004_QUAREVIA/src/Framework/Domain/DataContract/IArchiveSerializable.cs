/*
 * An object that writes itself to an IBitWriter and reads itself back from an IBitReader.
 */
namespace QUAREVIA.Framework.Domain.DataContract
{
    public interface IArchiveSerializable
    {
        void Deserialize(IBitReader archive);
        void Serialize(IBitWriter archive);
    }
}
