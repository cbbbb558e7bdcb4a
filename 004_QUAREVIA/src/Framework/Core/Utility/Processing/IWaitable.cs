/*
 * Exposes an array of wait handles that a caller can block on, for example with
 * WaitHandle.WaitAny.
 */
namespace QUAREVIA.Framework.Core.Utility.Processing
{
    using System.Threading;

    public interface IWaitable
    {
        WaitHandle[] WaitHandles { get; }
    }
}
