/*
 * Flush modes numbered 0 to 5, following the order of zlib's flush constants from no flush to
 * block.
 */
namespace QUAREVIA.Framework.Core.Utility.DotZLib
{
    public enum FlushTypes
    {
        None = 0,
        Partial = 1,
        Sync = 2,
        Full = 3,
        Finish = 4,
        Block = 5
    }
}
