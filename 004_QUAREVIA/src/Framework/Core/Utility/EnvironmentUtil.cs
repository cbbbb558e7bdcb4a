/*
 * Converts between Windows version strings (a platform id, a space, then version digits) and
 * display names. It also caches the user's default culture and wraps a few process and OS calls:
 * suppressing the critical-error dialog, backing up an event log and reading command line
 * arguments. GetOSDisplayName splits its input and passes the platform id and the version digits,
 * with spaces removed, to getOsName; GetFullOSName builds that same input form from a display
 * name. The culture is built lazily from the Win32 user default locale id under a shared lock. A
 * static UserPreferenceChanged subscription clears it on locale changes, so the next read rebuilds
 * it.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Management;
using System.Runtime.InteropServices;
using Microsoft.Win32;

#endregion

namespace QUAREVIA.Framework.Core.Utility
{
    /// <summary>
    /// Provides methods for obtaining information of the environment the computer is running on.
    /// </summary>
    public static class EnvironmentUtil
    {
        /// <summary>
        /// Separates the platform id from the version part in a version string, and is also
        /// stripped from the version part so the digits sit side by side.
        /// </summary>
        private const char DELIMITER = ' ';

        /// <summary>
        /// Identifier of platform type (see MSDN 'Platform Identifiers'). This
        /// identifier indicates that a 32-bit Windows-based application is running under Win32s on Win16. 
        /// This identifier will not be returned beginning with Windows 95 and is included only for 
        /// compatibility with 16-bit Windows-based version of Visual Basic.
        /// </summary>
        private const string WIN32_S_PLATFORM_ID = "VER_PLATFORM_WIN32s";

        /// <summary>
        /// Identifier of platform type (see MSDN 'Platform Identifiers'). This 
        /// identifier indicates that a 32-bit Windows-based application is running under Windows.
        /// </summary>
        private const string WIN32_WINDOWS_PLATFORM_ID = "VER_PLATFORM_WIN32_WINDOWS";

        /// <summary>
        /// Identifier of platform type (see MSDN 'Platform Identifiers'). This
        /// identifier indicates a 32-bit Windows-based application is running under Windows NT.
        /// </summary>
        private const string WIN32_NT_PLATFORM_ID = "VER_PLATFORM_WIN32_NT";

        /// <summary>
        /// Platform id, major and minor version, separated by the same space that GetOSDisplayName
        /// splits on, so its output can be parsed back.
        /// </summary>
        private const string FULL_OS_NAME_FORMAT = "{0} {1} {2}";

        private const string WIN_32_S_DISPLAY_NAME = "Win32s on Windows 3.1";
        private const string WIN_95_DISPLAY_NAME = "Windows 95";
        private const string WIN_98_DISPLAY_NAME = "Windows 98";
        private const string WIN_ME_DISPLAY_NAME = "Windows ME";
        private const string WIN_NT_30_DISPLAY_NAME = "Windows NT 3.0";
        private const string WIN_NT_31_DISPLAY_NAME = "Windows NT 3.1";
        private const string WIN_NT_35_DISPLAY_NAME = "Windows NT 3.5";
        private const string WIN_NT_40_DISPLAY_NAME = "Windows NT 4.0";
        private const string WIN_2000_DISPLAY_NAME = "Windows 2000";
        private const string WIN_XP_DISPLAY_NAME = "Windows XP";
        private const string WIN_SERVER_2003_DISPLAY_NAME = "Windows .NET Server 2003";
        private const string WIN_VISTA_DISPLAY_NAME = "Windows Vista";
        private const string WIN_7_DISPLAY_NAME = "Windows 7";

        /// <summary>
        /// Display name followed by the build digits taken from the version part.
        /// </summary>
        private const string OS_DISPLAY_NAME_WITH_BUILD_FORMAT = "{0} (build {1})";

        /// <summary>
        /// Cached culture; null means it has not been built yet or was reset by a locale change.
        /// </summary>
        private static CultureInfo _systemCulture;
        /// <summary>
        /// Guards both the lazy build of the culture and its reset from the preference-change
        /// handler.
        /// </summary>
        private static readonly object _syncObj;

        [DllImport("kernel32.dll", ExactSpelling = true, EntryPoint = "GetUserDefaultLCID")]
        public static extern int GetUserDefaultLCID();

        /// <summary>
        /// Runs once per process, before the first use of the class, so the locale-change handler
        /// is in place before any culture is cached.
        /// </summary>
        static EnvironmentUtil()
        {
            _syncObj = new object();
            // Static events keep this handler attached for the life of the process; without it a
            // locale change would keep returning the old cached culture.
            SystemEvents.UserPreferenceChanged += onSystemEventsUserPreferenceChanged;
        }

        public static CultureInfo SystemCulture
        {
            get
            {
                // The field is copied into a local so that a reset by the handler between the null
                // check and the return cannot turn the fast path into a null result.
                CultureInfo culture = _systemCulture;
                if (culture != null)
                {
                    return culture;
                }

                lock (_syncObj)
                {
                    // Checked again inside the lock so that threads racing past the first check
                    // build the culture only once.
                    if (_systemCulture == null)
                    {
                        _systemCulture = new CultureInfo(GetUserDefaultLCID());
                    }
                }

                return _systemCulture;
            }
        }

        /// <summary>
        /// Gets OS display name.
        /// </summary>
        /// <param name="versionString">OS version string.</param>
        /// <param name="displayBuild">Boolean flag indicating whether include the build
        /// number of operating system or no.</param>
        /// <returns>Operating system name.</returns>
        public static string GetOSDisplayName(string versionString, bool displayBuild)
        {
            // Null and empty input both give an empty name rather than an exception.
            if (string.IsNullOrEmpty(versionString))
            {
                return string.Empty;
            }

            int index = versionString.IndexOf(DELIMITER);
            if (index < 0)
            {
                // Input without a space cannot be split, so it is returned as it was given.
                return versionString;
            }

            string platformId = versionString.Substring(0, index);
            // Removes every space from the rest of the string, so "VER_PLATFORM_WIN32_NT 6 1 7601"
            // gives the version "617601": major 6, minor 1, then build digits.
            string version = versionString.Substring(index + 1).Replace(DELIMITER.ToString(), string.Empty);

            // An unknown platform id or version falls back to the whole input string.
            string osName = getOsName(platformId, version) ?? versionString;

            // More than four digits are needed before a build is shown. "617601" becomes "Windows
            // 7 (build 7601)" by skipping the two major and minor digits, while "61" has no build
            // and gives just "Windows 7".
            if (displayBuild && version.Length > 4)
            {
                return string.Format(OS_DISPLAY_NAME_WITH_BUILD_FORMAT, osName, version.Substring(2));
            }
            
            return osName;
        }

        /// <summary>
        /// Suppresses the display of the Windows critical-error-handler message box that by
        /// default is displayed whenever a critical error occurs.
        /// Rcommended to be called from the scope of program or test start.
        /// </summary>
        public static void SuppressWindowsErrorDialogsForCurrentProcess()
        {
            // SetErrorMode -- bitfield
            NativeMethods.SetErrorModes uErrorMode = NativeMethods.SetErrorModes.SEM_FAILCRITICALERRORS | NativeMethods.SetErrorModes.SEM_NOOPENFILEERRORBOX;
            // SetErrorMode returns the mode it replaced; that mode is OR-ed back in so flags set
            // earlier in the process are kept along with the two new ones.
            NativeMethods.SetErrorModes oldErrorMode = NativeMethods.SetErrorMode(uErrorMode);
            NativeMethods.SetErrorMode(oldErrorMode | uErrorMode);
        }

        /// <param name="osName">OS short name</param>
        /// <returns> OS full name</returns>
        public static string GetFullOSName(string osName)
        {
            // Reverses getOsName. For example, "Windows XP" becomes "VER_PLATFORM_WIN32_NT 5 1",
            // and GetOSDisplayName maps that back to "Windows XP". Names not listed are returned
            // unchanged.
            switch (osName)
            {
                case WIN_32_S_DISPLAY_NAME:
                    // Win32s maps to the bare platform id with no version numbers.
                    return WIN32_S_PLATFORM_ID;
                case WIN_95_DISPLAY_NAME:
                    return string.Format(FULL_OS_NAME_FORMAT, WIN32_WINDOWS_PLATFORM_ID, 4, 0);
                case WIN_98_DISPLAY_NAME:
                    return string.Format(FULL_OS_NAME_FORMAT, WIN32_WINDOWS_PLATFORM_ID, 4, 1);
                case WIN_ME_DISPLAY_NAME:
                    return string.Format(FULL_OS_NAME_FORMAT, WIN32_WINDOWS_PLATFORM_ID, 4, 9);
                case WIN_NT_30_DISPLAY_NAME:
                    return string.Format(FULL_OS_NAME_FORMAT, WIN32_NT_PLATFORM_ID, 3, 0);
                case WIN_NT_31_DISPLAY_NAME:
                    return string.Format(FULL_OS_NAME_FORMAT, WIN32_NT_PLATFORM_ID, 3, 1);
                case WIN_NT_35_DISPLAY_NAME:
                    return string.Format(FULL_OS_NAME_FORMAT, WIN32_NT_PLATFORM_ID, 3, 5);
                case WIN_NT_40_DISPLAY_NAME:
                    return string.Format(FULL_OS_NAME_FORMAT, WIN32_NT_PLATFORM_ID, 4, 0);
                case WIN_2000_DISPLAY_NAME:
                    return string.Format(FULL_OS_NAME_FORMAT, WIN32_NT_PLATFORM_ID, 5, 0);
                case WIN_XP_DISPLAY_NAME:
                    return string.Format(FULL_OS_NAME_FORMAT, WIN32_NT_PLATFORM_ID, 5, 1);
                case WIN_SERVER_2003_DISPLAY_NAME:
                    return string.Format(FULL_OS_NAME_FORMAT, WIN32_NT_PLATFORM_ID, 5, 2);
                case WIN_VISTA_DISPLAY_NAME:
                    return string.Format(FULL_OS_NAME_FORMAT, WIN32_NT_PLATFORM_ID, 6, 0);
                case WIN_7_DISPLAY_NAME:
                    return string.Format(FULL_OS_NAME_FORMAT, WIN32_NT_PLATFORM_ID, 6, 1);
                default:
                    return osName;
            }
        }

        public static void BackupEventLog(string logName, string backupFilePath)
        {
            IntPtr eventLog = IntPtr.Zero;

            try
            {
                // A null server name opens the log on the local computer.
                eventLog = NativeMethods.OpenEventLog(null, logName);

                // Covers two failures: the log could not be opened, or the backup call reported
                // failure.
                if (eventLog == IntPtr.Zero || !NativeMethods.BackupEventLog(eventLog, backupFilePath))
                {
                    // The parameterless constructor reads the last Win32 error code, so it must be
                    // created right after the failing call.
                    throw new Win32Exception();
                }
            }
            finally
            {
                // The handle is closed whether the backup succeeded or threw, and only if opening
                // it succeeded.
                if (eventLog != IntPtr.Zero)
                {
                    NativeMethods.CloseEventLog(eventLog);
                }
            }
        }

        public static string[] GetCommandLineArgs(bool includeProgramName = false)
        {
            // The first element returned by Environment.GetCommandLineArgs is the program name.
            var args = new List<string>(Environment.GetCommandLineArgs());
            // The empty check keeps RemoveAt(0) from running on a list with no elements.
            if (!includeProgramName && !CollectionsUtil.IsEmpty(args))
            {
                args.RemoveAt(0);
            }

            return args.ToArray();
        }

        public static bool TryGetCommandLineArgumentValue(string argumentName, out string argumentValue, string nameValueDelimiter = "=")
        {
            // The program name is dropped, so only real arguments are searched.
            string[] args = GetCommandLineArgs();
            return TryGetCommandLineArgumentValue(args, argumentName, out argumentValue, nameValueDelimiter);
        }

        /// <summary>
        /// Find first command line argument and get its value.
        /// </summary>
        /// <returns>True if the argument is found.</returns>
        public static bool TryGetCommandLineArgumentValue(
            string[] args,
            string argumentName,
            out string argumentValue,
            string nameValueDelimiter = "=")
        {
            QUAREVIAUtils.VerifyArgumentNotNullOrEmpty(argumentName, "argumentName");
            QUAREVIAUtils.VerifyArgumentNotNullOrEmpty(nameValueDelimiter, "nameValueDelimiter");

            // The match needs the name and delimiter together, so "-mode" with "=" does not match
            // "-modeX=1" or a bare "-mode".
            string argumentStart = argumentName + nameValueDelimiter;
            // The first match wins, the comparison ignores case, and null entries are skipped. For
            // example, "-MODE=fast" with name "-mode" gives "fast".
            string arg = Array.Find(
                args,
                s => s != null && s.StartsWith(argumentStart, StringComparison.InvariantCultureIgnoreCase));
            if (string.IsNullOrEmpty(arg) || arg.Length < argumentStart.Length)
            {
                // On failure the out value is empty rather than null, so callers can use it
                // without a null check.
                argumentValue = string.Empty;
                return false;
            }

            // An argument such as "-mode=" matches with an empty value and still returns true.
            argumentValue = arg.Substring(argumentStart.Length);
            return true;
        }

        private static void onSystemEventsUserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
        {
            // Only locale changes make the cached culture stale; other preference categories are
            // ignored.
            if (e.Category != UserPreferenceCategory.Locale)
            {
                return;
            }

            lock (_syncObj)
            {
                // Setting the cache to null makes the next SystemCulture read build a new culture
                // from the current user locale id.
                _systemCulture = null;
            }
        }

        private static string getOsName(string platformId, string version)
        {
            switch (platformId)
            {
                case WIN32_S_PLATFORM_ID:
                    return WIN_32_S_DISPLAY_NAME;
                case WIN32_WINDOWS_PLATFORM_ID:
                    // Both the major and minor digits are read below, so shorter versions give
                    // null instead of an index error.
                    if (string.IsNullOrEmpty(version) || version.Length < 2)
                    {
                        return null;
                    }

                    // This platform is known only with major version 4, with minor 0, 1 or 9.
                    // Anything else gives null, and the caller falls back to the raw string.
                    if (version[0] == '4')
                    {
                        switch (version[1])
                        {
                            case '0':
                                return WIN_95_DISPLAY_NAME;
                            case '1':
                                return WIN_98_DISPLAY_NAME;
                            case '9':
                                return WIN_ME_DISPLAY_NAME;
                        }
                    }

                    return null;
                case WIN32_NT_PLATFORM_ID:
                    if (string.IsNullOrEmpty(version) || version.Length < 2)
                    {
                        return null;
                    }

                    switch (version[0])
                    {
                        // Any minor digit other than 1 or 5 is treated as NT 3.0.
                        case '3':
                            switch (version[1])
                            {
                                case '1':
                                    return WIN_NT_31_DISPLAY_NAME;
                                case '5':
                                    return WIN_NT_35_DISPLAY_NAME;
                                default:
                                    return WIN_NT_30_DISPLAY_NAME;
                            }
                        case '4':
                            // For major version 4 the minor digit is not checked.
                            return WIN_NT_40_DISPLAY_NAME;
                        case '5':
                            switch (version[1])
                            {
                                case '0':
                                    return WIN_2000_DISPLAY_NAME;
                                case '1':
                                    return WIN_XP_DISPLAY_NAME;
                                case '2':
                                    return WIN_SERVER_2003_DISPLAY_NAME;
                            }
                            // Unknown minor digits for majors 5 and 6 leave the switch and give
                            // null.
                            break;
                        case '6':
                            switch (version[1])
                            {
                                case '0':
                                    return WIN_VISTA_DISPLAY_NAME;
                                case '1':
                                    return WIN_7_DISPLAY_NAME;
                            }
                            break;
                    }

                    return null;
            }

            // Reached only for platform ids not listed above.
            return null;
        }
    }
}
