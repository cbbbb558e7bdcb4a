/*
 * Flags for when a post-execute callback runs. Always is 3, the union of WhenWorkItemCanceled (1)
 * and WhenWorkItemNotCanceled (2).
 */
namespace QUAREVIA.Framework.Core.Utility.ThreadPool
{
    using System;

    [Flags]
    public enum CallToPostExecute
    {
        Never = 0,
        WhenWorkItemCanceled = 1,
        WhenWorkItemNotCanceled = 2,
        Always = 3
    }
}
