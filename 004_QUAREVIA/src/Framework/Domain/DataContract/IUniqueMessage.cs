/*
 * Carries a byte-array key and a ushort sequence number, both settable.
 */
namespace QUAREVIA.Framework.Domain.DataContract
{
    public interface IUniqueMessage
    {
        byte[] UniqueKey { get; set; }
        ushort PtlNewsSequenceNumber { get; set; }
    }
}
