using System;
using System.IO;

namespace QUAREVIA.Framework.Core.Utility
{
    /// <summary>
    /// The folders the applications keep their settings and logs in.
    /// </summary>
    public static class ApplicationFolders
    {
        private const string FOLDER_NAME = "QUAREVIA";

        /// <summary>
        /// The user's roaming application data folder for the applications; created when missing.
        /// </summary>
        public static string RoamingApplicationDataFolderPath
        {
            get
            {
                string path = RoamingApplicationDataFolderPathSafe;
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>
        /// The same folder, without creating it.
        /// </summary>
        public static string RoamingApplicationDataFolderPathSafe
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), FOLDER_NAME); }
        }
    }
}
