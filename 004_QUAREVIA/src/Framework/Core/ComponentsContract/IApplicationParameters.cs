/*
 * Exposes process-wide settings: system id, type and ROM, a byte serialization version of the same
 * type as ISerializable's version parameter, a help URL, and a string indexer for named values.
 */
namespace QUAREVIA.Framework.Core.ComponentsContract
{
    public interface IApplicationParameters
    {
        byte SerializationVersion { get; }
        int SystemId { get; }
        int SystemRom { get; }
        SystemTypeCode SystemType { get; }
        string this[string index] { get; }

        string BaseHelpURL { get; }
    }
}
