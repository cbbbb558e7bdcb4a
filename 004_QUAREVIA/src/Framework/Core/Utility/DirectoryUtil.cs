using System;
using System.IO;

namespace QUAREVIA.Framework.Core.Utility
{
    /// <summary>
    /// Path comparisons that treat '/' and '\' alike and ignore case, as zip entry names and
    /// Windows paths need.
    /// </summary>
    public static class DirectoryUtil
    {
        /// <summary>
        /// True when the path lies in the directory (or is the directory itself).
        /// </summary>
        public static bool PathStartsWith(string path, string directory)
        {
            string normalizedPath = normalize(path);
            string normalizedDirectory = normalize(directory);
            return normalizedPath.Equals(normalizedDirectory, StringComparison.OrdinalIgnoreCase)
                || normalizedPath.StartsWith(normalizedDirectory + "/", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The path relative to the directory it lies in; see <see cref="PathStartsWith"/>.
        /// </summary>
        public static string GetRelativePath(string path, string directory)
        {
            string normalizedPath = normalize(path);
            string normalizedDirectory = normalize(directory);
            return normalizedPath.Length <= normalizedDirectory.Length
                ? string.Empty
                : normalizedPath.Substring(normalizedDirectory.Length + 1);
        }

        private static string normalize(string path)
        {
            return path.Replace('\\', '/').Trim('/');
        }
    }
}
