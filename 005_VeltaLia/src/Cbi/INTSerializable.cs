/*
 * Internal contract: a type reports its ClassId and version and serializes itself into Bytes at a
 * given version.
 */
using VeltaLia.Data;

namespace VeltaLia.Cbi
{
    internal interface INTSerializable
    {
        ClassId ClassId { get; }
        void Serialize(Bytes bytes, int version);
        int Version { get; set; }
    }
}
