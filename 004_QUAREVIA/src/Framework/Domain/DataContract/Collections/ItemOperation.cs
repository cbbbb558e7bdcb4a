/*
 * Kinds of change to one collection item: insert 0, replace 1, remove 2.
 */
namespace QUAREVIA.Framework.Domain.DataContract.Collections
{
    public enum ItemOperation
    {
        Insert,
        Replace,
        Remove
    }
}
