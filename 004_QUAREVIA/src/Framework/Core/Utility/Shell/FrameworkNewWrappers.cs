/*
 * Three independent helper areas sit in two namespaces, and none of them keeps state between calls
 * apart from constants. ProcessUtil builds WQL queries against the WMI Win32_Process class to list
 * processes, find ids and parents, and kill a process together with its descendants; it also
 * decides from the interactive flag and command-line switches whether the process runs as a
 * service. EnumUtil reads enum fields by reflection to map members to and from their
 * DescriptionAttribute text, parses names without throwing, and does flag arithmetic through
 * 64-bit integers. FtpPath splits an ftp URL or rooted path with one regular expression into
 * immutable parts and offers static helpers for joining paths and building ftp URIs.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.Management;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using QUAREVIA.Framework.Core;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Core.Utility.Shell;

namespace QUAREVIA.Framework.Core.Utility.Shell
{
    /// <summary>
    /// Encapsulates process-level routines
    /// </summary>
    public static class ProcessUtil
    {
        private const string PROCESS_QUERY_TEMPLATE = "SELECT {0} FROM Win32_Process";
        private const string PROCESS_QUERY_WITH_WHERE_TEMPLATE = "SELECT {0} FROM Win32_Process WHERE {1} = {2}";
        private const string QUERY_PARAM_PROCESS_NAME = "Name";
        private const string QUERY_PARAM_PROCESS_EXECUTABLE_PATH = "ExecutablePath";
        private const string QUERY_PARAM_PROCESS_ID = "ProcessId";

        /// <summary>
        /// Sentinel returned by GetProcessId when no process matches; callers such as IsExeRunning
        /// compare against it instead of testing for zero.
        /// </summary>
        public static readonly uint INVALID_PROCESS_ID = UInt32.MaxValue;

        /// <summary>
        /// Switches read by IsCurrentProcessRunningAsService to override what
        /// Environment.UserInteractive alone would say.
        /// </summary>
        public const string ConsoleModeCommandLineSwitch = "/console";
        public const string ServiceModeCommandLineSwitch = "/service";

        #region Public

        /// <summary>
        /// Formats process for logging.
        /// </summary>
        public static string ToString(Process process)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(process, "process");

            // Result has the form "name[id]", using the start-info file name and the live process
            // id.
            return string.Format("{0}[{1}]", process.StartInfo.FileName, process.Id);
        }

        public static Process GetParentProcess(Process process)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(process, "process");

            // The id is an integer, so it is concatenated without quoting into the WHERE clause.
            ManagementObjectSearcher mosProcess = new ManagementObjectSearcher("select * from Win32_Process where ProcessId="
                                                            + process.Id);
            try
            {
                // At most one row is expected for a process id, so the first row decides the
                // result; with no rows the loop is skipped and null is returned.
                foreach (ManagementObject moProces in mosProcess.Get())
                {
                    // The WMI property comes back as a boxed uint, which must be unboxed to uint
                    // before it can be converted to the int that GetProcessById takes. If the
                    // parent has already exited, GetProcessById throws, and that failure is logged
                    // and turned into null.
                    return Process.GetProcessById((int)(uint)moProces["ParentProcessId"]);
                }
            }
            catch (Exception ex)
            {
                Log.Verbose(ex, "Failed to get parent process.");
            }

            return null;
        }

        public static void KillProcessTree(Process process)
        {
            // Process ids are non-negative, so the cast to UInt32 keeps the value.
            KillProcessTree((UInt32)process.Id);
        }

        public static void KillProcessTree(UInt32 rootProcessID)
        {
            // never kill current process/tree!
            if (rootProcessID == System.Diagnostics.Process.GetCurrentProcess().Id) return;

            try
            {
                // The root is killed before its children are searched for. Each failure here is
                // only logged at Info level, so the child search below still runs when the root is
                // gone or cannot be opened.
                Process processById = Process.GetProcessById((Int32)rootProcessID);
                if (!processById.HasExited)
                {
                    Log.Debug("Killing process {0}", ToString(processById));
                    processById.Kill();
                }
                else
                {
                    Log.Debug("Process {0} has exited, killing its child processes", ToString(processById));
                }

            }
            catch (Exception exception)
            {
                Log.Info(exception, "Failed to kill [{0}] process", rootProcessID);
            }

            // kill children
            try
            {
                // Children are found by their ParentProcessId, which still holds the root's id
                // after the root has been killed or has exited. Each child's subtree is killed
                // depth-first through recursion.
                ManagementObjectSearcher processes = new ManagementObjectSearcher("select * from Win32_Process where ParentProcessId=" + rootProcessID);
                foreach (ManagementObject process in processes.Get())
                {
                    KillProcessTree((UInt32)process[QUERY_PARAM_PROCESS_ID]);
                }
            }
            catch(Exception exception)
            {
                Log.Info(exception, "Failed to kill child processes for parent process [{0}]", rootProcessID);
            }
        }

        public static void KillProcessTree(string processName)
        {
            try
            {
                // Backslashes and single quotes are escaped for the quoted WQL string literal, and
                // a null name becomes an empty string so that the query can still be built. For
                // example, O'Brien.exe becomes O\'Brien.exe.
                string escapedProcessName = (processName ?? string.Empty).Replace(@"\", @"\\").Replace("'", @"\'");
                ManagementObjectSearcher processes = new ManagementObjectSearcher(String.Format("select ProcessId from Win32_Process where Name = '{0}'", escapedProcessName));
                // Every process with this name is treated as a separate root and has its whole
                // tree killed. A failure partway through stops the remaining roots and is logged
                // once.
                foreach (ManagementObject process in processes.Get())
                {
                    KillProcessTree((UInt32)process[QUERY_PARAM_PROCESS_ID]);
                }
            }
            catch(Exception exception)
            {
                Log.Info(exception, "Failed to kill processes [{0}]", processName);
            }
        }

        public static IList<ProcessInfo> GetProcessInfoList()
        {
            var result = new List<ProcessInfo>();

            // This gives the query "SELECT Name, ExecutablePath FROM Win32_Process".
            string query = string.Format(PROCESS_QUERY_TEMPLATE, string.Format("{0}, {1}", QUERY_PARAM_PROCESS_NAME, QUERY_PARAM_PROCESS_EXECUTABLE_PATH));
            ObjectQuery objectQuery = new ObjectQuery(query);
            ManagementObjectSearcher processes = new ManagementObjectSearcher(objectQuery);
            foreach (ManagementObject process in processes.Get())
            {
                // Concatenating with an empty string turns a null WMI property into an empty
                // string, so every ProcessInfo receives non-null text.
                string processName = process[QUERY_PARAM_PROCESS_NAME] + string.Empty;
                string executablePath = process[QUERY_PARAM_PROCESS_EXECUTABLE_PATH] + string.Empty;

                result.Add(new ProcessInfo(processName, executablePath));
            }

            return result;
        }

        /// <summary>
        /// Returns the list of process paths by specified process name.
        /// </summary>
        /// <param name="processName"></param>
        /// <returns></returns>
        public static IList<ProcessInfo> GetProcessInfoListByName(string processName)
        {
            var result = new List<ProcessInfo>();

            QUAREVIAUtils.VerifyArgumentNotNullOrEmpty(processName, "processName");

            // The result is a query of the form SELECT ExecutablePath FROM Win32_Process WHERE
            // Name = followed by the value from StringUtil.Quote. Only the path column is fetched,
            // because the name is already known.
            string query = string.Format(
                PROCESS_QUERY_WITH_WHERE_TEMPLATE,
                QUERY_PARAM_PROCESS_EXECUTABLE_PATH,
                QUERY_PARAM_PROCESS_NAME,
                StringUtil.Quote(processName));

            ObjectQuery objectQuery = new ObjectQuery(query);
            ManagementObjectSearcher processes = new ManagementObjectSearcher(objectQuery);
            foreach (ManagementObject process in processes.Get())
            {
                string executablePath = process[QUERY_PARAM_PROCESS_EXECUTABLE_PATH] + string.Empty;

                // The caller's processName is stored rather than the name WMI reports, so its
                // casing is the caller's.
                result.Add(new ProcessInfo(processName, executablePath));
            }

            return result;
        }

        public static IList<ProcessInfo> GetProcessInfoListByDir(string directoryPath)
        {
            QUAREVIAUtils.VerifyArgumentNotNullOrEmpty(directoryPath, "directoryPath");

            var result = new List<ProcessInfo>();


            // Backslashes are doubled because WQL string literals treat the backslash as an
            // escape. For example, C:\App becomes C:\\App, which matches paths that start with
            // C:\App.
            directoryPath = directoryPath.Replace(@"\", @"\\");
            // A trailing % turns the LIKE into a prefix match, so processes in subfolders of the
            // directory are returned as well.
            string query = string.Format(
                "SELECT {0}, {1} FROM Win32_Process WHERE {1} LIKE \"{2}%\"",
                QUERY_PARAM_PROCESS_NAME,                
                QUERY_PARAM_PROCESS_EXECUTABLE_PATH,
                directoryPath);

            ObjectQuery objectQuery = new ObjectQuery(query);
            using (ManagementObjectSearcher processes = new ManagementObjectSearcher(objectQuery))
            {
                using (ManagementObjectCollection collection = processes.Get())
                {
                    foreach (ManagementObject process in collection)
                    {
                        string processName = process[QUERY_PARAM_PROCESS_NAME] + string.Empty;
                        string executablePath = process[QUERY_PARAM_PROCESS_EXECUTABLE_PATH] + string.Empty;

                        result.Add(new ProcessInfo(processName, executablePath));
                    }
                }
            }
            return result;
        }

        public static bool IsCurrentProcessRunningAsService()
        {
            var commandLineArgs = new HashSet<string>(
                EnvironmentUtil.GetCommandLineArgs(false),
                StringComparer.InvariantCultureIgnoreCase);

            // Each combination works out as follows: interactive with /service gives true,
            // interactive without it gives false, non-interactive without /console gives true, and
            // non-interactive with /console gives false. The switches are compared without regard
            // to case.
            return 
                (Environment.UserInteractive && commandLineArgs.Contains(ProcessUtil.ServiceModeCommandLineSwitch)) ||
                (!Environment.UserInteractive && !commandLineArgs.Contains(ProcessUtil.ConsoleModeCommandLineSwitch));
        }

        public static bool IsExeRunning(string executablePath)
        {
            uint processId = GetProcessId(executablePath);

            return processId != ProcessUtil.INVALID_PROCESS_ID;
        }

        /// <summary>
        /// Returns Id of process for executable. If process is not running 
        /// returns INVALID_PROCESS_ID.
        /// </summary>
        /// <param name="executablePath"></param>
        /// <returns></returns>
        public static uint GetProcessId(string executablePath)
        {
            QUAREVIAUtils.VerifyArgumentNotNullOrEmpty(executablePath, "executablePath");

            // Backslashes are doubled for the WQL literal before StringUtil.Quote wraps the value,
            // matching the escaping used in GetProcessInfoListByDir.
            executablePath = executablePath.Replace(@"\", @"\\");
            string query = string.Format(
                PROCESS_QUERY_WITH_WHERE_TEMPLATE,
                QUERY_PARAM_PROCESS_ID,
                QUERY_PARAM_PROCESS_EXECUTABLE_PATH,
                StringUtil.Quote(executablePath));

            ObjectQuery objectQuery = new ObjectQuery(query);
            using (ManagementObjectSearcher processes = new ManagementObjectSearcher(objectQuery))
            {
                using (ManagementObjectCollection collection = processes.Get())
                {
                    foreach (ManagementObject process in collection)
                    {
                        // When several processes run the same executable, only the first row's id
                        // is returned.
                        return (uint)process[QUERY_PARAM_PROCESS_ID];
                    }

                    return INVALID_PROCESS_ID;
                } 
            }         
        }

        #endregion Public
    }
}
namespace QUAREVIA.Framework.Core.Utility
{
    public static class EnumUtil
    {
        #region Public Methods

        /// <summary>
        /// The enum value's string form is used as the field name, so a combined flags value such
        /// as "A, B", or an undefined number such as "5", names no field and makes the Verify below
        /// fail.
        /// </summary>
        public static object[] GetAttributes(Enum aEnum, bool inherit)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(aEnum, "aEnum");

            string memberName = String.Format("{0}", aEnum);
            Type enumType = aEnum.GetType();
            FieldInfo fieldInfo = enumType.GetField(memberName);
            QUAREVIAUtils.Verify(fieldInfo != null,
                "Element with name {0} not found in enum {1}.", memberName, enumType);

            return fieldInfo.GetCustomAttributes(inherit);
        }

        public static string GetEnumDescription(Enum aEnum)
        {
            // A null enum returns null here, whereas the Type overload rejects null arguments
            // through verification.
            if (aEnum == null)
                return null;

            string memberName = String.Format("{0}", aEnum);
            return GetEnumDescription(aEnum.GetType(), memberName);
        }

        public static string GetEnumDescription(Type enumType, string fieldName)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(enumType, "enumType");
            QUAREVIAUtils.VerifyArgumentNotNullOrEmpty(fieldName, "fieldName");

            if (enumType.IsEnum)
            {
                FieldInfo fi = enumType.GetField(fieldName);
                QUAREVIAUtils.Verify(fi != null,
                    "Element with name {0} not found in enum {1}.", fieldName, enumType);

                // Only the first DescriptionAttribute is used, and inherited attributes are not
                // searched. Without one, the method falls through to return the field name itself.
                object[] attrs = fi.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);
                if (attrs.Length > 0)
                {
                    System.ComponentModel.DescriptionAttribute aa = attrs[0] as System.ComponentModel.DescriptionAttribute;
                    return aa.Description;
                }
            }
            else
            {
                throw new ArgumentException("Type must be Enum", "enumType");
            }
            return fieldName;
        }


        public static object GetEnumByDescription(Type type, string description)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(type, "type");
            QUAREVIAUtils.VerifyArgumentNotNullOrEmpty(description, "description");
            
            if (type.IsEnum)
            {
                Array enumValues = Enum.GetValues(type);

                // The search runs in Enum.GetValues order and returns the first match. Because
                // GetEnumDescription falls back to the member name, a member without a
                // DescriptionAttribute matches on its own name. The comparison is exact and
                // case-sensitive.
                foreach (Enum val in enumValues)
                {
                    if (description.Equals(EnumUtil.GetEnumDescription(val)))
                    {
                        return val;
                    }
                }
            }
            else
            {
                throw new ArgumentException("Type must be Enum", "type");
            }
            // Null means that no member matched the description.
            return null;
        }

        public static string ToUpperString(Enum aEnum)
        {
            // ToUpper uses the current culture, and a null enum formats as an empty string.
            return String.Format("{0}", aEnum).ToUpper();
        }

        public static T EnumSafeParse<T>(string enumStringValue, T valueToReturnOnFailure, bool ignoreCase) where T : struct
        {
            // The generic constraint only demands a struct, so this runtime check is what rejects
            // non-enum types such as int.
            QUAREVIAUtils.VerifyArgument(valueToReturnOnFailure is Enum, "SafeParse generic type must be Enum");

            if (String.IsNullOrEmpty(enumStringValue))
                return valueToReturnOnFailure;

            try
            {
                // Enum.Parse also accepts numeric text, so "42" succeeds even when no member has
                // that value. Any parse failure returns the fallback instead of throwing.
                return (T)Enum.Parse(typeof(T), enumStringValue, ignoreCase);
            }
            catch
            {
                return valueToReturnOnFailure;
            }
        }

        public static bool TryParse(Type enumType, string name, out Enum value)
        {
            return TryParse(enumType, name, out value, true);
        }

        public static bool TryParse(Type enumType, string name, out Enum value, bool ignoreCase)
        {
            try
            {
                // A null or unknown name makes Enum.Parse throw; this is caught, and the method
                // returns false with a null value.
                value = Enum.Parse(enumType, name, ignoreCase) as Enum;
                return true;
            }
            catch (Exception)
            {
                value = null;
                return false;
            }
        }

        public static bool TryParse<T>(string name, out T value, bool ignoreCase = true) where T : struct
        {
            try
            {
                // On failure the value is default(T), which for an enum is the member with value
                // zero, or an unnamed zero when no such member exists.
                value = (T)Enum.Parse(typeof(T), name, ignoreCase);
                return true;
            }
            catch (Exception)
            {
                value = default(T);
                return false;
            }
        }

        public static T EnumSafeParse<T>(string enumStringValue, T valueToReturnOnFailure) where T : struct
        {
            // This overload always ignores case.
            return EnumSafeParse<T>(enumStringValue, valueToReturnOnFailure, true);
        }

        public static bool Contains(Enum variableWithFlags, Enum flag)
        {
            // True when any bit is shared. For example, with A=1 and B=2, Contains(A|B, B) is
            // true, and a zero flag always gives false.
            return (Convert.ToInt64(variableWithFlags) & Convert.ToInt64(flag)) != 0;
        }

        public static bool ContainsAll(Enum variableWithFlags, Enum flags)
        {
            // The two arguments are boxed Enum objects, so == compares references, not numeric
            // values.
            if (variableWithFlags == flags)
                return true;

            long checkedFlags = Convert.ToInt64(flags);
            // All bits of flags must be present, and an empty flag set counts as not contained.
            // For example, with A=1, B=2 and C=4, ContainsAll(A|B, A|C) gives (3 & 5) = 1, which
            // is not equal to 5, so the result is false.
            return checkedFlags != 0 && (Convert.ToInt64(variableWithFlags) & checkedFlags) == checkedFlags;
        }

        public static T SetFlag<T>(T variableWithFlags, T flag)
        {
            return SetFlag<T>(variableWithFlags, flag, true);
        }

        public static T SetFlag<T>(T variableWithFlags, T flag, bool state)
        {
            QUAREVIAUtils.VerifyArgument(variableWithFlags is Enum, "SetFlag generic type must be Enum");

            // Values are widened to long so that every underlying enum type shares one bit path. A
            // ulong value above long.MaxValue makes Convert.ToInt64 throw OverflowException.
            long variable = Convert.ToInt64(variableWithFlags);
            long checkedFlag = Convert.ToInt64(flag);
            if (state)
            {
                // For example, SetFlag(A, B) with A=1 and B=2 gives 1|2 = 3.
                variable |= checkedFlag;
            }
            else
            {
                // Clearing is an AND with the complement. For example, SetFlag(A|B, A, false)
                // gives 3 & ~1 = 2, which is B.
                variable &= (~checkedFlag);
            }

            // Enum.ToObject converts the combined number back to T, even when no member has that
            // exact value.
            return (T)Enum.ToObject(typeof(T), variable);
        }

        public static IEnumerable<KeyValuePair<Enum, string>> GetEnumValuesAndDescriptions(Type enumType)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(enumType, "enumType");
            QUAREVIAUtils.VerifyArgument(enumType.IsEnum, "'enumType' must be type of enum.");

            List<KeyValuePair<Enum, string>> enumValueToDescriptiomMap = new List<KeyValuePair<Enum, string>>();
            foreach (Enum enumValue in Enum.GetValues(enumType))
            {
                // Each value gets its DescriptionAttribute text, or its member name when it has
                // none.
                string description = EnumUtil.GetEnumDescription(enumValue);
                enumValueToDescriptiomMap.Add(new KeyValuePair<Enum, string>(enumValue, description));
            }

            return enumValueToDescriptiomMap;
        }

        public static List<TEnum> GetValues<TEnum>()
        {
            List<TEnum> result = new List<TEnum>();
            // TEnum has no constraint, so a non-enum type is rejected only when Enum.GetValues
            // throws.
            foreach (TEnum val in Enum.GetValues(typeof(TEnum)))
            {
                result.Add(val);
            }

            return result;
        }

        public static List<EnumDisplayItem> GetEnumDisplayItems(Type enumType)
        {
            var result = new List<EnumDisplayItem>();
            foreach (var pair in GetEnumValuesAndDescriptions(enumType))
            {
                // Convert.ToInt32 throws OverflowException for enum values outside the int range.
                result.Add(new EnumDisplayItem() { Id = Convert.ToInt32(pair.Key), DisplayText = pair.Value });
            }

            return result;
        }

        #endregion
    }

    /// <summary>
    /// Provides Id and Display text property for displaying enumeration list to the user
    /// </summary>
    public class EnumDisplayItem
    {
        public int Id { get; set; }
        public string DisplayText { get; set; }
    }
}
namespace QUAREVIA.Framework.Core.Utility
{
    /// <summary>
    /// Wraps ftp path to easily extract segments.
    /// Supported formats:
    ///     ftp://ftpServerName/dir1/file1
    ///     /dir1/file1
    /// </summary>
    public class FtpPath
    {
        public const string FTP_PREFIX = "ftp://";
        private readonly string _server;
        private readonly string _directory;
        private readonly string _file;
        private readonly string _fullPath;

        public FtpPath(string fullPath)
        {
            QUAREVIAUtils.VerifyArgumentNotNullOrEmpty(fullPath, "fullPath");

            Match match =
                Regex.Match(
                    fullPath,
                    @"^(ftp://([^:@]+:[^:@]+@)?(?<server>[^:/@]+))?/(?<dir>([^:/]+/)*)(?<file>[^:/]+)$", RegexOptions.IgnoreCase);

            QUAREVIAUtils.Verify(match.Success, "Invalid FTP was specified '{0}'", fullPath);

            // The server is empty for rooted paths such as "/dir1/file1". Credentials are matched
            // but not stored.
            _server = match.Groups["server"].Value;
            // The directory group ends with a slash, which is trimmed here. A file directly under
            // the root gives an empty directory.
            _directory = RemoveTrailingSlash(match.Groups["dir"].Value);
            _file = match.Groups["file"].Value;
            _fullPath = fullPath;
        }

        public string FullPath
        {
            get { return _fullPath; }
        }

        public string Server
        {
            get { return _server; }
        }

        public string Directory
        {
            get { return _directory; }
        }

        public string FileName
        {
            get { return _file; }
        }

        public string FilePath
        {
            // For example, the directory "a/b" and the file "f.txt" give "a/b/f.txt". An empty
            // directory yields "/f.txt", because Combine always prefixes a separator to a segment
            // that does not start with one.
            get { return Combine(Directory, FileName); }
        }

        public static string Combine(string firstPath, params string[] paths)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(RemoveTrailingSlash(firstPath));
            foreach (string path in paths)
            {
                // A segment that already starts with "/" is appended as it is, so no double slash
                // appears. For example, Combine("a/", "/b/", "c") gives "a" + "/b" + "/c", which
                // is "a/b/c".
                if (path.StartsWith("/"))
                {
                    sb.AppendFormat("{0}", RemoveTrailingSlash(path));
                }
                else
                {
                    sb.AppendFormat("/{0}", RemoveTrailingSlash(path));
                }
            }
            return sb.ToString();
        }

        public static string AddTrailingSlash(string ftpServer)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(ftpServer, "ftpServer");

            if (ftpServer.EndsWith("/"))
            {
                return ftpServer;
            }

            return ftpServer + "/";
        }

        public static string RemoveTrailingSlash(string ftpServer)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(ftpServer, "ftpServer");

            if (ftpServer.EndsWith("/"))
            {
                // Only one trailing slash is removed, so "a//" becomes "a/".
                return ftpServer.Remove(ftpServer.Length - 1);
            }

            return ftpServer;
        }

        public static string ComposeUri(string ftpServerName)
        {
            return AddTrailingSlash(FTP_PREFIX + ftpServerName);
        }

        public static string ComposeUri(string ftpServerName, string ftpUserId, string fptPassword)
        {
            if (!String.IsNullOrEmpty(ftpUserId))
            {
                ftpServerName = String.Format("{0}:{1}@{2}", ftpUserId, fptPassword, ftpServerName);
            }
            return ComposeUri(ftpServerName);
        }
    }
}
