/*
 * Levels at which settings can be stored, numbered 0 to 8 with 5 and 7 unused; SystemType is 0 and
 * so the default.
 */
namespace QUAREVIA.Framework.Core.ComponentsContract
{
    public enum StorageLevel
    {
        SystemType = 0,
        Versioning = 1,
        System = 2,
        UserSystem = 3,
        UserSystemType = 4,
        User = 6,
        Service = 8,
    }
}
