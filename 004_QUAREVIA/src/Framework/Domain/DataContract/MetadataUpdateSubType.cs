/*
 * Kinds of metadata update, starting at 1; the default 0 names nothing.
 */
namespace QUAREVIA.Framework.Domain.DataContract
{
    public enum MetadataUpdateSubType
    {
        InstrumentMetadata = 1,
        SessionMetadata = 2
    }
}
