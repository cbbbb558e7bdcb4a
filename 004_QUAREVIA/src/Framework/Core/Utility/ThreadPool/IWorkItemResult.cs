/*
 * Handle to a queued work item: it can be cancelled, its completion and state can be checked, and
 * its result can be fetched.
 */
namespace QUAREVIA.Framework.Core.Utility.ThreadPool
{
    using System;
    using System.Threading;

    public interface IWorkItemResult
    {
        bool Cancel();
        object GetResult();
        /// <summary>
        /// The GetResult overloads combine three choices: no timeout, or one given as int
        /// milliseconds or as a TimeSpan; an optional cancelWaitHandle; and an out Exception or
        /// none. exitContext has the same role as in WaitHandle.WaitOne.
        /// </summary>
        object GetResult(int millisecondsTimeout, bool exitContext);
        object GetResult(TimeSpan timeout, bool exitContext);
        object GetResult(int millisecondsTimeout, bool exitContext, WaitHandle cancelWaitHandle);
        object GetResult(TimeSpan timeout, bool exitContext, WaitHandle cancelWaitHandle);
        object GetResult(out Exception e);
        object GetResult(int millisecondsTimeout, bool exitContext, out Exception e);
        object GetResult(TimeSpan timeout, bool exitContext, out Exception e);
        object GetResult(int millisecondsTimeout, bool exitContext, WaitHandle cancelWaitHandle, out Exception e);
        object GetResult(TimeSpan timeout, bool exitContext, WaitHandle cancelWaitHandle, out Exception e);
        bool IsCanceled { get; }
        bool IsCompleted { get; }
        object State { get; }
    }
}
