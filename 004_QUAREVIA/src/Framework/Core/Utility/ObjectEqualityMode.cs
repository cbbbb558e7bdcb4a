/*
 * Ways to compare objects for equality; ByPublicProperties, value 0, is the only one.
 */
namespace QUAREVIA.Framework.Core.Utility
{
    public enum ObjectEqualityMode
    {
        ByPublicProperties
    }
}
