/*
 * Declares the Windows LogonUserW call, and the logon type and provider values passed to it, for
 * getting a user token from a name, domain and password.
 */
using System;
using System.Security;
using System.Runtime.InteropServices;

namespace QUAREVIA.Framework.Core.Utility
{
    [ComVisible(false), SuppressUnmanagedCodeSecurity]
    internal static class UnsafeNativeMethods
    {
        /// <summary>
        /// When the call returns zero, Marshal.GetLastWin32Error gives the failure code.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern int LogonUserW(string lpszUsername, string lpszDomain,
        string lpszPassword, int dwLogonType, int dwLogonProvider, ref System.IntPtr phToken);

        public static int LOGON32_LOGON_NEW_CREDENTIALS = 9;
        public static int LOGON32_PROVIDER_WINNT50 = 3;
    }
}
