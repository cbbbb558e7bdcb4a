/*
 * Routes application logging through one named log4net logger and manages the files its
 * configuration produces. The static constructor publishes directory properties, picks a
 * configuration path and subscribes to repository changes before applying the file, so the change
 * handler fills the cached level flags and the list of root file appenders. The last of those
 * appenders defines the current log, whose name and directory drive listing, copying and cleanup
 * of its rolled siblings. Cleanup limits come from that appender when it is a
 * CustomRollingFileAppender, which calls the cleanup methods when it writes a footer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security;
using QUAREVIA.Framework.Domain.DataContract.Exceptions;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Repository;
using log4net.Repository.Hierarchy;

namespace QUAREVIA.Framework.Core.Utility
{
    /// <summary>
    /// Static facade over the "quarevia" log4net logger. The static constructor finds the
    /// configuration and resolves the levels, and applies the file only if it exists. The level
    /// methods below then read cached flags.
    /// </summary>
    public static class Log
    {
        #region Class FileLastModificationTimeComparer

        /// <summary>
        /// Sorts newest first: negating the comparison puts the later LastWriteTime ahead, so index
        /// 0 is the most recently written file.
        /// </summary>
        private class FileLastModificationTimeComparer : IComparer<FileInfo>
        {
            public int Compare(FileInfo x, FileInfo y)
            {
                return -DateTime.Compare(x.LastWriteTime, y.LastWriteTime);
            }
        }

        #endregion
        #region Constants

        /// <summary>
        /// Suffix of the shared copy made by MakeCurrentLogCopy; any file whose name contains it is
        /// left out of listings and so is never cleaned.
        /// </summary>
        private const string LAST_LOG_COPY_SUFFIX = ".last";
        /// <summary>
        /// Name of the log4net global property holding the log directory, always stored with a
        /// trailing separator.
        /// </summary>
        private const string LOG_DIRECTORY_PROPERTY = "LogDirectory";

        #endregion

        #region Data members

        private static readonly string _quareviaLoggerName = "quarevia";
        private static readonly string _log4NetConfigurationFilePathKey = "Log4NetConfigurationFilePath";
        private static readonly string _defaultLog4NetConfigurationFilePath = "Log4NetConfig.xml";

        private static ILogger _logger;
        private static readonly Level _levelFatal;
        /// <summary>
        /// The cached flags start false and change only in configureEnabledLogLevelCache, so level
        /// methods write nothing until the repository raises ConfigurationChanged or
        /// TEST_SwitchLogger runs.
        /// </summary>
        private static bool _isFatalEnabled;
        private static readonly Level _levelError;
        private static bool _isErrorEnabled;
        private static readonly Level _levelWarn;
        private static bool _isWarnEnabled;
        private static readonly Level _levelInfo;
        private static bool _isInfoEnabled;
        private static readonly Level _levelDebug;
        private static bool _isDebugEnabled;
        private static readonly Level _levelVerbose;
        private static bool _isVerboseEnabled;
        /// <summary>
        /// Marks an unset limit; it equals the default of both limits in CustomRollingFileAppender.
        /// </summary>
        internal const int EMPTY_VALUE = int.MinValue;

        /// <summary>
        /// Set at the end of the static constructor; PreviousLogFilename and both cleanup methods
        /// do nothing before then.
        /// </summary>
        private static readonly bool _isInitialized;
        /// <summary>
        /// Refilled from the root appenders on each repository configuration change. The last
        /// entry is the one treated as current.
        /// </summary>
        private static readonly List<FileAppender> _fileAppenders = new List<FileAppender>();
        /// <summary>
        /// Holds the chosen path even when no file exists there; Configure(Stream) empties it.
        /// </summary>
        private static string _log4NetConfigurationFilePath = string.Empty;

        #endregion

        #region Constructor

        static Log()
        {
            // Both properties are set before the configuration file is applied below, so patterns
            // in that file can use them.
            GlobalContext.Properties["ApplicationBaseDirectory"] = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
            GlobalContext.Properties[LOG_DIRECTORY_PROPERTY] = appendClosingDirectorySeparator(AppDomain.CurrentDomain.SetupInformation.ApplicationBase);

            bool applicationNameIsEmpty = string.IsNullOrEmpty(AppDomain.CurrentDomain.SetupInformation.ApplicationName);
            // Candidates in order: the app setting, ApplicationName plus .log4net,
            // Log4NetConfig.xml in the roaming folder, Log4NetConfig.xml in a folder named
            // ApplicationName, then Log4NetConfig.xml alone; the first that exists wins and later
            // ones are not tried. The two ApplicationName candidates are skipped when that name is
            // empty.
            if (!tryThisConfigFilePath(System.Configuration.ConfigurationManager.AppSettings[_log4NetConfigurationFilePathKey]) &&
                (applicationNameIsEmpty || !tryThisConfigFilePath(AppDomain.CurrentDomain.SetupInformation.ApplicationName + @".log4net")) &&
                !tryThisConfigFilePath(Path.Combine(ApplicationFolders.RoamingApplicationDataFolderPathSafe, _defaultLog4NetConfigurationFilePath)) &&
                (applicationNameIsEmpty || !tryThisConfigFilePath(Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationName, _defaultLog4NetConfigurationFilePath))))
            {
                if (!tryThisConfigFilePath(_defaultLog4NetConfigurationFilePath))
                {
                    // No candidate exists: the path where the default file would be is stored
                    // anyway, preferring the ApplicationName subfolder, then the base folder, then
                    // the bare name, so the File.Exists check below skips configuration while
                    // Log4NetConfigurationFile still reports this path.
                    string applicationFolderPath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
                    string applicationName = AppDomain.CurrentDomain.SetupInformation.ApplicationName;
                    if (!string.IsNullOrEmpty(applicationFolderPath) && !string.IsNullOrEmpty(applicationName) &&
                        Directory.Exists(Path.Combine(applicationFolderPath, applicationName)))
                    {
                        _log4NetConfigurationFilePath = Path.Combine(Path.Combine(applicationFolderPath, applicationName), _defaultLog4NetConfigurationFilePath);
                    }
                    else if (!string.IsNullOrEmpty(applicationFolderPath) && Directory.Exists(applicationFolderPath))
                    {
                        _log4NetConfigurationFilePath = Path.Combine(applicationFolderPath, _defaultLog4NetConfigurationFilePath);
                    }
                    else
                    {
                        _log4NetConfigurationFilePath = _defaultLog4NetConfigurationFilePath;
                    }
                }
            }

            _logger = LogManager.GetLogger(_quareviaLoggerName).Logger;
            // Subscribed before the file is applied below, so the handler runs for that
            // configuration.
            _logger.Repository.ConfigurationChanged += repositoryConfigurationChanged;

            // Levels are looked up by name in the repository's level map, and each result is
            // checked against null with QUAREVIAUtils.Verify.
            _levelFatal = LogManager.GetRepository().LevelMap["FATAL"];
            QUAREVIAUtils.Verify(_levelFatal != null, "Error in Log4Net.  Couldn't find the Fatal logging level");
            _levelError = LogManager.GetRepository().LevelMap["ERROR"];
            QUAREVIAUtils.Verify(_levelError != null, "Error in Log4Net.  Couldn't find the Error logging level");
            _levelWarn = LogManager.GetRepository().LevelMap["WARN"];
            QUAREVIAUtils.Verify(_levelWarn != null, "Error in Log4Net.  Couldn't find the Warn logging level");
            _levelInfo = LogManager.GetRepository().LevelMap["INFO"];
            QUAREVIAUtils.Verify(_levelInfo != null, "Error in Log4Net.  Couldn't find the Info logging level");
            _levelDebug = LogManager.GetRepository().LevelMap["DEBUG"];
            QUAREVIAUtils.Verify(_levelDebug != null, "Error in Log4Net.  Couldn't find the Debug logging level");
            _levelVerbose = LogManager.GetRepository().LevelMap["VERBOSE"];
            QUAREVIAUtils.Verify(_levelVerbose != null, "Error in Log4Net.  Couldn't find the Verbose logging level");

            // Only an existing file is applied and watched; otherwise log4net is left unconfigured
            // here.
            if (File.Exists(_log4NetConfigurationFilePath))
            {
                XmlConfigurator.ConfigureAndWatch(new FileInfo(_log4NetConfigurationFilePath));
            }

            _isInitialized = true;

            // Goes through the cached DEBUG flag, so it appears only if the applied configuration
            // enabled DEBUG.
            Debug("Log4Net configuration file: {0}.", _log4NetConfigurationFilePath);
        }

        #endregion

        #region Properties
        /// <summary>
        /// The current appender as a CustomRollingFileAppender; null when there are no file
        /// appenders or the last one is another type, which turns off both cleanups.
        /// </summary>
        private static CustomRollingFileAppender customAppender
        {
            get
            {
                if (_fileAppenders.Count == 0)
                {
                    return null;
                }
                return _fileAppenders[_fileAppenders.Count - 1] as CustomRollingFileAppender;
            }
        }
        private static long maxTotalLogsSizeInBytes
        {
            get
            {
                // No custom appender, or an unset limit, yields EMPTY_VALUE so CleanLogsBySize
                // skips.
                if (customAppender == null || customAppender.MaxTotalLogsSizeInMegabytes == EMPTY_VALUE)
                {
                    return EMPTY_VALUE;
                }
                // Megabytes to bytes in long arithmetic, e.g. 100 MB gives 104,857,600.
                return (long)customAppender.MaxTotalLogsSizeInMegabytes * 1024 * 1024;
            }
        }

        private static int maxDaysToKeepAppLog
        {
            get
            {
                if (customAppender != null)
                {
                    return customAppender.MaxDaysToKeepAppLog;
                }
                return EMPTY_VALUE;
            }
        }
        private static string baseLogName
        {
            get
            {
                // File name of the current log, used as the prefix of its rolled siblings; null
                // when there is no current log.
                return Path.GetFileName(CurrentLogFileName);
            }
        }
        public static string Log4NetConfigurationFile
        {
            get { return _log4NetConfigurationFilePath; }
        }

        public static string LogDirectory
        {
            get
            {
                // Directory of the current log as log4net resolved it, not the LogDirectory global
                // property.
                return Path.GetDirectoryName(CurrentLogFileName);
            }
        }

        /// <summary>
        /// Gets the name of the current log file.
        /// Note that a copy of the current log is not being cleaned when configured to clean logs on startup
        /// </summary>
        public static string CurrentLogFileName
        {
            get
            {
                if (_fileAppenders.Count == 0 || _fileAppenders[_fileAppenders.Count - 1] == null)
                {
                    return null;
                }
                return _fileAppenders[_fileAppenders.Count - 1].File;
            }
        }

        internal static string PreviousLogFilename
        {
            get
            {
                if (!_isInitialized)
                {
                    return null;
                }
                // Newest non-current log by last write time; null before initialization, when
                // listing fails, or when there are none.
                var sortedLogs = GetSortedLogsArray(new FileLastModificationTimeComparer(), false);
                if (sortedLogs != null && sortedLogs.Length > 0)
                {
                    return sortedLogs[0].FullName;
                }
                return null;
            }
        }

        /// <summary>
        /// These ask the logger on each call, unlike the cached flags that the level methods check.
        /// </summary>
        public static bool IsVerboseEnabled { get { return _logger.IsEnabledFor(_levelVerbose); } }
        public static bool IsDebugEnabled { get { return _logger.IsEnabledFor(_levelDebug); } }
        public static bool IsInfoEnabled { get { return _logger.IsEnabledFor(_levelInfo); } }
        public static bool IsWarnEnabled { get { return _logger.IsEnabledFor(_levelWarn); } }
        public static bool IsErrorEnabled { get { return _logger.IsEnabledFor(_levelError); } }
        public static bool IsFatalEnabled { get { return _logger.IsEnabledFor(_levelFatal); } }

        #endregion

        /// <summary>
        /// Relative paths are resolved against ApplicationBase, and a rooted path passes through
        /// Path.Combine unchanged. The stored path changes only on success, so a failed try leaves
        /// it as it was.
        /// </summary>
        private static bool tryThisConfigFilePath(string configFilePath)
        {
            if (string.IsNullOrEmpty(configFilePath))
            {
                return false;
            }

            string applicationFolderPath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
            if (!string.IsNullOrEmpty(applicationFolderPath))
            {
                configFilePath = Path.Combine(applicationFolderPath, configFilePath);
            }
            if (!File.Exists(configFilePath))
            {
                return false;
            }

            _log4NetConfigurationFilePath = configFilePath;
            return true;
        }

        /// <summary>
        /// Runs on every configuration change and after a logger switch, so level checks in between
        /// are plain field reads.
        /// </summary>
        private static void configureEnabledLogLevelCache()
        {
            _isVerboseEnabled = _logger.IsEnabledFor(_levelVerbose);
            _isDebugEnabled = _logger.IsEnabledFor(_levelDebug);
            _isInfoEnabled = _logger.IsEnabledFor(_levelInfo);
            _isWarnEnabled = _logger.IsEnabledFor(_levelWarn);
            _isErrorEnabled = _logger.IsEnabledFor(_levelError);
            _isFatalEnabled = _logger.IsEnabledFor(_levelFatal);
        }

        private static void repositoryConfigurationChanged(object sender, EventArgs e)
        {
            configureEnabledLogLevelCache();
            // As documented in log4net manual http://logging.apache.org/log4net/release/manual/configuration.html
            // repository was reconfigured.  Picking changes in the appender list ...
            var h = _logger.Repository as Hierarchy;
            try
            {
                // Built in a separate list and swapped in only after the loop, so a failure leaves
                // the previous list in place. Only root appenders are read, so file appenders
                // attached solely to the named logger are never seen.
                var current = new List<FileAppender>();
                foreach (var appender in h.Root.Appenders)
                {
                    var fa = appender as FileAppender;
                    if (fa != null)
                    {
                        current.Add(fa);
                    }
                }
                _fileAppenders.Clear();
                _fileAppenders.AddRange(current);
            }
            catch (Exception ex)
            {
                // Also reached when the repository is not a Hierarchy and h is null; it uses the
                // flags just refreshed above.
                Error("Failed changing configuration: {0}", ex);
            }

        }

        public static void Configure(string log4NetConfigurationFilePath, string logDirectoryProperty)
        {
            QUAREVIAUtils.Verify(File.Exists(log4NetConfigurationFilePath),
                "{0} does not exist, cannot reconfigure logging.", log4NetConfigurationFilePath);
            // The directory property is set before the file is read, so the new configuration can
            // use it.
            GlobalContext.Properties[LOG_DIRECTORY_PROPERTY] = appendClosingDirectorySeparator(logDirectoryProperty);
            _log4NetConfigurationFilePath = log4NetConfigurationFilePath;
            XmlConfigurator.ConfigureAndWatch(new FileInfo(log4NetConfigurationFilePath));
            Info(String.Format("[Log]: Logger was reconfigured from file {0}, logging directory property was set " +
                                " to {1}.", log4NetConfigurationFilePath, logDirectoryProperty));
        }

        public static void Configure(Stream configStream)
        {
            // No file backs a stream configuration, so the stored path is cleared and nothing is
            // watched.
            _log4NetConfigurationFilePath = string.Empty;
            XmlConfigurator.Configure(configStream);
        }

        public static void Configure()
        {
            // Uses log4net's default source, the application configuration file, and leaves the
            // stored path as it was.
            XmlConfigurator.Configure();
        }

       public static void SetLogDirectoryPropertyValue(string logDirectoryProperty)
       {
           // Only updates the property; nothing is reconfigured here.
           GlobalContext.Properties[LOG_DIRECTORY_PROPERTY] = appendClosingDirectorySeparator(logDirectoryProperty);
       }

        public static void TEST_SwitchLogger(string newLoggerName)
        {
            // LogManager.Exists returns null for a logger that has not been configured, which
            // fails the check before the switch.
            QUAREVIAUtils.Verify(LogManager.Exists(newLoggerName) != null,
                "Problem in the log4net config file.  {0} is not configured", newLoggerName);
            _logger = LogManager.GetLogger(newLoggerName).Logger;
            configureEnabledLogLevelCache();
        }

        public static string GetFileByAppenderName(string appenderName)
        {
            // Case-insensitive match on appender name among the cached file appenders; an empty
            // string, not null, means no match.
            FileAppender appender = _fileAppenders.Find(delegate (FileAppender a)
                                                            {
                                                                return string.Equals(a.Name,
                                                                    appenderName,
                                                                    StringComparison.InvariantCultureIgnoreCase);
                                                            });
            if (appender == null)
            {
                return string.Empty;
            }

            return appender.File;
        }

        public static Logger GetLogger(Type type)
        {
            return new Logger(LogManager.GetLogger(type));
        }

        /// <summary>
        /// Each level method checks its cached flag first, so disabled levels skip formatting
        /// entirely. typeof(Log) is passed as the call boundary, so log4net location data names the
        /// caller of this class rather than Log itself.
        /// </summary>
        public static void Verbose(string format, params object[] args)
        {
            if (!_isVerboseEnabled)
                return;
            _logger.Log(typeof(Log), _levelVerbose, SafeFormatter.SafeFormat(format, args), null);
        }
        public static void Verbose(Exception t, string format, params object[] args)
        {
            if (!_isVerboseEnabled)
                return;
            _logger.Log(typeof(Log), _levelVerbose, SafeFormatter.SafeFormat(format, args), t);
        }
        public static void Debug(string format, params object[] args)
        {
            if (!_isDebugEnabled)
                return;
            _logger.Log(typeof(Log), _levelDebug, SafeFormatter.SafeFormat(format, args), null);
        }
        public static void Debug(Exception t, string format, params object[] args)
        {
            if (!_isDebugEnabled)
                return;
            _logger.Log(typeof(Log), _levelDebug, SafeFormatter.SafeFormat(format, args), t);
        }
        public static void Info(string format, params object[] args)
        {
            if (!_isInfoEnabled)
                return;
            _logger.Log(typeof(Log), _levelInfo, SafeFormatter.SafeFormat(format, args), null);
        }
        public static void Info(Exception t, string format, params object[] args)
        {
            if (!_isInfoEnabled)
                return;
            _logger.Log(typeof(Log), _levelInfo, SafeFormatter.SafeFormat(format, args), t);
        }
        public static void Warn(string format, params object[] args)
        {
            if (!_isWarnEnabled)
                return;
            _logger.Log(typeof(Log), _levelWarn, SafeFormatter.SafeFormat(format, args), null);
        }
        public static void Warn(Exception t, string format, params object[] args)
        {
            if (!_isWarnEnabled)
                return;
            _logger.Log(typeof(Log), _levelWarn, SafeFormatter.SafeFormat(format, args), t);
        }
        public static void Error(string format, params object[] args)
        {
            if (!_isErrorEnabled)
                return;
            _logger.Log(typeof(Log), _levelError, SafeFormatter.SafeFormat(format, args), null);
        }
        public static void Error(Exception t, string format, params object[] args)
        {
            if (!_isErrorEnabled)
                return;
            _logger.Log(typeof(Log), _levelError, SafeFormatter.SafeFormat(format, args), t);
        }
        public static void Fatal(string format, params object[] args)
        {
            if (!_isFatalEnabled)
                return;
            _logger.Log(typeof(Log), _levelFatal, SafeFormatter.SafeFormat(format, args), null);
        }

        public static void Fatal(Exception t, string format, params object[] args)
        {
            if (!_isFatalEnabled)
                return;
            _logger.Log(typeof(Log), _levelFatal, SafeFormatter.SafeFormat(format, args), t);
        }
        /// <summary>
        /// Returns the list of ended(not current) logs.
        /// </summary>
        public static IList<string> GetAppLogsList(bool includeCurrent)
        {
            try
            {
                // Matches names formed by the current log name, a dot and anything, the shape of
                // rolled files. The current log is compared case-insensitively by full path and
                // dropped unless includeCurrent is set, and .last copies are always dropped. Any
                // failure is logged and yields null, not an empty list.
                string[] files = Directory.GetFiles(LogDirectory, string.Format("{0}.*", baseLogName));
                List<string> appLogs = new List<string>();

                foreach (string file in files)
                {
                    if((includeCurrent || !file.Equals(CurrentLogFileName, StringComparison.InvariantCultureIgnoreCase)) 
                            && !file.Contains(LAST_LOG_COPY_SUFFIX))
                    {
                        appLogs.Add(file);
                    }
                }

                return appLogs;
            }
            catch(Exception ex)
            {
                Error("Application retrieving logs exception: {0}", ex);
                return null;
            }
        }

        public static FileInfo[] GetSortedLogsArray(IComparer<FileInfo> comparer, bool includeCurrent)
        {
            // A null listing passes through as null; otherwise the FileInfo array is sorted in
            // place with the given comparer.
            var files = GetAppLogsList(includeCurrent);
            if (files != null)
            {
                var infos = new FileInfo[files.Count];
                int i = 0;
                foreach (var file in files)
                {
                    infos[i++] = new FileInfo(file);
                }
                Array.Sort(infos, comparer);
                return infos;
            }
            return null;
        }

        /// <summary>
        /// Creates a read-only shared copy of the current log.
        /// You MUST NOT write or delete the current log file because of its locking.
        /// </summary>
        /// <returns>The name of the created shared copy.</returns>
        public static string MakeCurrentLogCopy()
        {
            // Overwrites any earlier copy; the .last suffix keeps it out of listings and cleanup,
            // so it stays until the next call replaces it.
            var fullLogName = string.Format(@"{0}\{1}{2}", LogDirectory, baseLogName, LAST_LOG_COPY_SUFFIX);
            File.Copy(CurrentLogFileName, fullLogName, true);
            return fullLogName;
        }

        public static DateTime GetLogCreationTimeUtc(FileInfo fileInfo)
        {
            try
            {
                // The header is read only when the current appender is a
                // CustomRollingFileAppender; with no appenders the indexer throws, and that is
                // caught too. Any failure is logged as a warning, and the file system's creation
                // time is returned instead.
                if (_fileAppenders[_fileAppenders.Count - 1] is CustomRollingFileAppender)
                {
                    return CustomRollingFileAppender.GetLogCreationTimeUTC(fileInfo.FullName);
                }
            }
            catch (Exception ex)
            {
                Warn("Failed to extract creation time from log: {0}", ex);
            }
            return fileInfo.CreationTimeUtc;
        }

        public static void CleanLogsBySize()
        {
            try
            {
                // Skips until initialization has finished and when no size limit is set.
                if (_isInitialized && maxTotalLogsSizeInBytes != EMPTY_VALUE)
                {
                    var files = GetSortedLogsArray(new FileLastModificationTimeComparer(), false);
                    if (files != null)
                    {
                        // Keep the newest logs while their total size fits the allowed size; delete the rest
                        long logsSize = 0;
                        // The current log's size comes off the budget first; once one file
                        // overflows the budget, it and every older file are deleted. Example: a 10
                        // MB limit and a 2 MB current log leave 8 MB; rolled logs of 3, 4, 2 and 1
                        // MB, newest first, sum to 3, 7, then 9, so the 2 MB file and the 1 MB
                        // file after it are deleted.
                        bool deleteAllFiles = false;
                        long allowedLogSize = maxTotalLogsSizeInBytes;
                        if (File.Exists(CurrentLogFileName))
                        {
                            allowedLogSize -= new FileInfo(CurrentLogFileName).Length;
                        }

                        foreach (FileInfo fileInfo in files)
                        {
                            // The current log is never deleted here.
                            if (fileInfo.FullName == CurrentLogFileName)
                            {
                                continue;
                            }
                            if (deleteAllFiles)
                            {
                                File.Delete(fileInfo.FullName);
                                continue;
                            }
                            logsSize += fileInfo.Length;
                            if (logsSize > allowedLogSize)
                            {
                                File.Delete(fileInfo.FullName);
                                deleteAllFiles = true;
                                continue;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged, not thrown, so they never reach the appender's footer write
                // that calls this.
                Error("Cleaning application logs by size exception: {0}", ex);
            }
        }

        public static void CleanLogsByDate()
        {
            try
            {
                // Skips until initialization has finished and when no day limit is set; the
                // current log is left out of the list.
                if (_isInitialized && maxDaysToKeepAppLog != EMPTY_VALUE)
                {
                    var files = GetAppLogsList(false);
                    if (files != null)
                    {
                        cleanFilesByDate(files, maxDaysToKeepAppLog);
                    }
                }
            }
            catch(Exception ex)
            {
                Error("Cleaning application logs by date exception: {0}", ex);
            }
        }

        private static void cleanFilesByDate(IList<string> files, int daysToKeepFile)
        {
            foreach (string fileName in files)
            {
                FileInfo info = new FileInfo(fileName);
                // The cutoff is local midnight today minus the given days. Example: with 7, a file
                // last written 8 days ago is deleted and one written 6 days ago is kept; with 0,
                // anything last written before today is deleted.
                if (info.LastWriteTime < (DateTime.Today.AddDays(-daysToKeepFile)))
                {
                    File.Delete(fileName);
                }
            }
        }

        private static string appendClosingDirectorySeparator(string directory)
        {
            // The input must be non-empty, since its last character is read directly. Example:
            // "logs" gains one separator, while a path already ending in one is returned as is.
            if (directory[directory.Length - 1] != Path.DirectorySeparatorChar)
            {
                directory += Path.DirectorySeparatorChar;
            }
            return directory;
        }
    }
}
