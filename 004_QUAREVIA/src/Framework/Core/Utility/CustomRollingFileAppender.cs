/*
 * Extends log4net's rolling file appender so each log sits under a configurable directory, flushes
 * every write, and runs log cleanup by age and then by total size whenever a footer is written.
 * Both cleanup limits are static, so a value set through any instance is what Log reads;
 * int.MinValue, equal to Log.EMPTY_VALUE, means unset and turns that cleanup off.
 * GetLogCreationTimeUTC reads a creation time back from a log's header line.
 */
using System;
using System.Globalization;
using System.IO;
using log4net.Appender;
using log4net.Core;


namespace QUAREVIA.Framework.Core.Utility
{
    internal class CustomRollingFileAppender : RollingFileAppender
    {

        #region LogDirectory property

        private string _logDirectory = ApplicationFolders.RoamingApplicationDataFolderPath;

        internal string LogDirectory
        {
            get
            {
                return _logDirectory;
            }
            set
            {
                _logDirectory = value;
            }
        }

        #endregion

        public override void ActivateOptions()
        {
            // File is taken as relative to LogDirectory, which defaults to the roaming application
            // data folder; a rooted File comes back from Path.Combine unchanged. This must precede
            // base.ActivateOptions, which opens the file.
            File = Path.Combine(LogDirectory, File);
            ImmediateFlush = true;
            base.ActivateOptions();
        }

        /// <summary>
        /// Static, so every instance shares one value and the last one set wins.
        /// </summary>
        private static int _maxTotalLogsSizeInMegabytes = int.MinValue;
        public int MaxTotalLogsSizeInMegabytes
        {
            get
            {
                return _maxTotalLogsSizeInMegabytes;
            }
            set
            {
                _maxTotalLogsSizeInMegabytes = value;
            }
        }

        private static int _maxDaysToKeepAppLog = int.MinValue;
        public int MaxDaysToKeepAppLog
        {
            get
            {
                return _maxDaysToKeepAppLog;
            }
            set
            {
                _maxDaysToKeepAppLog = value;
            }
        }

        #region Logic

        protected override void WriteFooter()
        {
            base.WriteFooter();
            // Date cleanup runs first, so size cleanup only weighs the logs that survived it.
            Log.CleanLogsByDate();
            Log.CleanLogsBySize();        }

        internal const string LOG_HEADER_PREFIX = "[HEADER] Log creation time: ";
        internal const string LOG_HEADER_DATE_FORMAT = "yyyy-MM-dd HH:mm:ss";
        internal static DateTime GetLogCreationTimeUTC(string file)
        {
            using (var reader = new StreamReader(file))
            {
                string firstLine = reader.ReadLine();
                // The text after the prefix is parsed as UTC in the fixed format; a first line
                // without the prefix throws IncompatibleLogHeaderException.
                if (firstLine.StartsWith(LOG_HEADER_PREFIX))
                {
                    var creationTime = DateTime.ParseExact(firstLine.Remove(0, LOG_HEADER_PREFIX.Length),
                                                LOG_HEADER_DATE_FORMAT, CultureInfo.InvariantCulture,
                                                DateTimeStyles.AllowWhiteSpaces
                                                | DateTimeStyles.AllowInnerWhite
                                                | DateTimeStyles.AssumeUniversal);
                    return creationTime.ToUniversalTime();
                }
                throw new IncompatibleLogHeaderException("Application log doesn't have correct header");
            }
        }


        #endregion
    }
}
