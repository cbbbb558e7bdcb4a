/*
 * Byte codes for price kinds and day offsets; Bate's four defined kinds differ only in the top two
 * bits of the byte.
 */
namespace QUAREVIA.Market.Domain.QPAdapter.Data
{
    public enum Bate : byte
    {
        Trade = 0,
        Bid = 64,
        Ask = 128,
        Settlement = 192,
        Undefined = 255
    }

    public enum DayOffsetType
    {
        Today,
        Yesterday,
        TwoDaysAgo,
        Unknown = 255
    }
}
