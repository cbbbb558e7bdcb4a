/*
 * Declares Win32 CloseHandle from kernel32.dll for use inside this assembly.
 * SuppressUnmanagedCodeSecurity turns off the runtime's per-call security stack walk for it.
 */
namespace QUAREVIA.Framework.Core.Utility
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.ConstrainedExecution;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Security.Permissions;

    [SuppressUnmanagedCodeSecurity, HostProtection(SecurityAction.LinkDemand, MayLeakOnAbort=true)]
    internal static class SafeNativeMethods
    {
        /// <summary>
        /// SetLastError keeps the Win32 error so Marshal.GetLastWin32Error can read it after a
        /// false return. ExactSpelling binds to the name CloseHandle exactly as written.
        /// </summary>
        [DllImport("kernel32.dll", CharSet=CharSet.Auto, ExactSpelling=true, SetLastError=true), ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        public static extern bool CloseHandle(IntPtr handle);
    }
}
