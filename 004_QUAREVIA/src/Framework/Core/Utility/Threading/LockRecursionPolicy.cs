/*
 * Says whether a lock may be re-entered by the thread that holds it.
 */
namespace QUAREVIA.Framework.Core.Utility.Threading
{
    using System.Threading;

    /// <summary>
    /// Shares its name and members with System.Threading.LockRecursionPolicy, which is imported
    /// above. Inside this namespace the local enum is found first, but a file that imports both
    /// namespaces must qualify the name.
    /// </summary>
    public enum LockRecursionPolicy
    {
        NoRecursion,
        SupportsRecursion
    }
}
