/*
 * Deletes old date-rolled log files for log4net appenders whose exact type is RollingFileAppender
 * and that are not size-rolled. For each one it builds a wildcard mask from the file name and the
 * date pattern. It then deletes matching files in the log directory created before a cut-off
 * MaxSizeRollBackups days before today.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;
using log4net.Appender;

namespace QUAREVIA.Trader.Core.Logger
{
    /// <summary>
    /// Task, removing obsolete log files
    /// </summary>
    internal sealed class LogFileCleanupTask
    {
        private readonly IEnumerable<IAppender> _appenders;
        private static readonly Regex _datePatternParts = new Regex("[ymd]", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// Initializes a new instance of the <see cref="LogFileCleanupTask"/> class.
        /// </summary>
        /// <param name="appenders">The appenders.</param>
        public LogFileCleanupTask(IEnumerable<IAppender> appenders)
        {
            _appenders = appenders;
        }

        /// <summary>
        /// Executes this instance.
        /// </summary>
        public void Execute()
        {
            //we cleanup only date rolled files
            foreach (var a in _appenders.Where(x => x.GetType() == typeof(RollingFileAppender))
                .Cast<RollingFileAppender>()
                .Where(a => a.RollingStyle != RollingFileAppender.RollingMode.Size && a.MaxSizeRollBackups > 0 && !string.IsNullOrEmpty(a.DatePattern) && !string.IsNullOrEmpty(a.File)))
            {
                string dir = Path.GetDirectoryName(a.File);
                string fileName = Path.GetFileName(a.File);
                // Each y, m or d, in any case, becomes '?', so the mask keeps the pattern's
                // length.
                string pattern = _datePatternParts.Replace(a.DatePattern, "?");
                // Swaps the name's last pattern.Length characters for the mask and appends '*'.
                // For example, "app.yyyyMMdd" with pattern "yyyyMMdd" becomes "app.????????*". A
                // name shorter than the pattern makes Substring throw.
                fileName = fileName.Substring(0, fileName.Length - pattern.Length) + pattern + "*";

                // MaxSizeRollBackups counts days here. A value of 7 removes files created before
                // midnight seven days ago.
                var cutOffDate = DateTime.Today.AddDays(-a.MaxSizeRollBackups);
                var logDirectory = new DirectoryInfo(dir);
                if (logDirectory.Exists)
                {
                    // Age is judged by creation time, not last write time.
                    bool files(FileInfo info) { return info.CreationTime < cutOffDate; }
                    foreach (var d in logDirectory.GetFiles(fileName).Where(files))
                        d.Delete();
                }
            }
        }
    }
}
