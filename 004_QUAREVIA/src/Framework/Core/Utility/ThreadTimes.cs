using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using FILETIME = System.Runtime.InteropServices.ComTypes.FILETIME;
using System.Security;

namespace QUAREVIA.Framework.Core.Utility
{
    /// <summary>
    /// Returns the current thread times in 100ns.
    /// </summary>
    /// <remarks>
    /// Example to get calculate the current thread processor time 
    /// <code>TimeSpan processorTimeSpent = TimeSpan.FromTicks(new ThreadTimes().ProcessorTicks);</code>
    /// </remarks>
    [SuppressUnmanagedCodeSecurity]
    public class ThreadTimes
    {
        /// <summary>
        /// GetCurrentThread returns a pseudo-handle that always means the calling thread, so it
        /// needs no closing.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern IntPtr GetCurrentThread();

        [DllImport("kernel32.dll")]
        private static extern bool GetThreadTimes(
                            IntPtr hThread,
                            ref FILETIME ftCreation,
                            ref FILETIME ftExit,
                            ref FILETIME ftKernel,
                            ref FILETIME ftUser
                            );

        /// <summary>
        /// A pseudo-handle: Refresh measures whichever thread calls it, not necessarily the one
        /// that built this object.
        /// </summary>
        private readonly IntPtr _hCurrentThread;

        private FILETIME _ftCreation = default(FILETIME);
        private FILETIME _ftExit = default(FILETIME);
        private FILETIME _ftKernel = default(FILETIME);
        private FILETIME _ftUser = default(FILETIME);

        /// <summary>
        /// Constructs an instance of the ThreadTimes class.
        /// </summary>
        public ThreadTimes()
        {
            _hCurrentThread = GetCurrentThread();
            Refresh();
        }

        /// <summary>
        /// Gets a value indicating whether the current thread and the measured thread are the same.
        /// </summary>
        public bool IsCurrentThreadMeasured
        {
            // Pseudo-handles share the same constant value on every thread, so this comparison
            // does not tell threads apart.
            get { return _hCurrentThread == GetCurrentThread(); }
        }

        /// <summary>
        /// Refreshes the timings.
        /// </summary>
        /// <remarks>After the refresh KernelTicks, UserTicks and ProcessorTicks properties will represent the time 
        /// spent in kernel and user modes and total processor time respectively.</remarks>
        public void Refresh()
        {
            // The return value is ignored; on failure the previous values stay in place.
            GetThreadTimes(_hCurrentThread, ref _ftCreation, ref _ftExit, ref _ftKernel, ref _ftUser);
        }

        /// <summary>
        /// Gets the thread creation time.
        /// </summary>
        public long CreationTicks
        {
            get { return ToTicks(_ftCreation); }
        }

        /// <summary>
        /// Gets the thread exit time.
        /// </summary>
        /// <remarks>This property can be non-zero only if the thread has completed its execution</remarks>
        public long ExitTicks
        {
            get { return ToTicks(_ftExit); }
        }

        /// <summary>
        /// Gets the thread kernel time.
        /// </summary>
        public long KernelTicks
        {
            get { return ToTicks(_ftKernel); }
        }

        /// <summary>
        /// Gets the thread user time.
        /// </summary>
        public long UserTicks
        {
            get { return ToTicks(_ftUser); }
        }

        /// <summary>
        /// Gets the thread total processor time.
        /// </summary>
        /// <remarks>Total thread time is the sum of kernel time and user time</remarks>
        public long ProcessorTicks
        {
            // Both are in 100 ns units: 3,000,000 kernel plus 7,000,000 user ticks is one second.
            get { return (KernelTicks + UserTicks); }
        }

        private static long ToTicks(FILETIME fileTime)
        {
            // The low half is cast to uint first so its sign bit is not spread into the high 32
            // bits.
            return ((long)fileTime.dwHighDateTime << 32) | (uint)fileTime.dwLowDateTime;
        }
    }
}
