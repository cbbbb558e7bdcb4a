/*
 * Compression levels numbered as zlib numbers them: -1 for its default, 0 for none, and 1 fastest
 * through 9 best.
 */
namespace QUAREVIA.Framework.Core.Utility.DotZLib
{
    public enum CompressLevel
    {
        Default = -1,
        None = 0,
        Best = 9,
        Fastest = 1,
        Level_2 = 2,
        Level_3 = 3,
        Level_4 = 4,
        Level_5 = 5,
        Level_6 = 6,
        Level_7 = 7,
        Level_8 = 8
    }
}
