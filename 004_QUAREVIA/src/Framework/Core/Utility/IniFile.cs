#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

#endregion

namespace QUAREVIA.Framework.Core.Utility
{
    /// <summary>This class helps easily manage INI files.</summary>
    /// <threadsafety static="true" instance="false" />
    public class IniFile
    {
        #region Nested Types

        private delegate int GetDataToCharBufferDelegate(char[] retVal, int size, string filePath);

        #endregion

        #region Constants and Fields

        private const string Kernel32_DLL_NAME = "kernel32.dll";

        private const int DefaultMaxReturnValueLength = 255;

        /// <remarks>';' is default comment char in INI files.</remarks>
        public static readonly char[] DefaultValueMarkers = {':'};

        public const char DefaultValueMarker = ':';

        private readonly string _iniFilePath;

        #endregion

        #region Constructors and Destructors

        /// <summary>Initializes a new instance of the <see cref="IniFile"/> class that can manage specified INI file.</summary>
        /// <param name="iniFilePath">INI file path.</param>
        /// <exception cref="FileNotFoundException">The specified file doesn't exist.</exception>
        public IniFile(string iniFilePath)
            : this(iniFilePath, false)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="IniFile"/> class that can manage specified INI file.</summary>
        /// <param name="iniFilePath">INI file path.</param>
        /// <param name="createFile"><see langword="true"/> to create the specified file if it does not exist.</param>
        /// <exception cref="FileNotFoundException">The specified file doesn't exist.</exception>
        public IniFile(string iniFilePath, bool createFile)
        {
            QUAREVIAUtils.VerifyArgumentNotNullOrEmpty(iniFilePath, "iniFilePath");
            if (createFile && !File.Exists(iniFilePath))
            {
                using (File.Create(iniFilePath))
                {
                }
            }

            var file = new FileInfo(iniFilePath);
            QUAREVIAUtils.Verify(file.Exists, "file '{0}' does not exist", iniFilePath);

            _iniFilePath = iniFilePath;
        }

        #endregion

        #region Public Properties

        public string FullName
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return _iniFilePath; }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>Writes a string value into specified section and against specified key.</summary>
        public void WriteValue(string sectionName, string keyName, string value)
        {
            if ((int)WritePrivateProfileString(sectionName, keyName, value, _iniFilePath) == 0)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }

        /// <summary>
        /// <para>Reads a string value using the specified section and key name.</para>
        /// <para>Value is ignored if it starts with <see cref="DefaultValueMarker"/>.</para>
        /// </summary>
        /// <param name="sectionName">Section name to be looked up (should not include '[' or ']')</param>
        /// <param name="keyName">Value name to be returned.</param>
        /// <param name="defaultValue">Value to be returned in case of error.</param>
        /// <param name="options">Additional manupulations with ini file should be performed.</param>
        /// <param name="maxReturnValueLength">Maximal size of buffer which size is allocated for the requested value.</param>
        /// <returns>Returns the <paramref name="defaultValue"/> if value is not found or no or empty value.</returns>
        public string ReadValue(
            string sectionName,
            string keyName,
            string defaultValue = "",
            IniFileOptions options = IniFileOptions.None,
            int maxReturnValueLength = DefaultMaxReturnValueLength)
        {
            // The buffer holds at most maxReturnValueLength - 1 characters plus the terminator;
            // longer values come back truncated without any error.
            var temp = new StringBuilder(maxReturnValueLength);
            GetPrivateProfileString(sectionName, keyName, defaultValue, temp, maxReturnValueLength, _iniFilePath);
            string value = temp.ToString();

            // A value that differs from the default and has no leading marker is a real user
            // setting and is returned as is.
            if (value != defaultValue && !value.StartsWith(DefaultValueMarker.ToString()))
            {
                return value.TrimStart(DefaultValueMarkers);
            }

            // Defaults are stored with a leading marker, e.g. default "30" is written as ":30", so
            // a later read can tell an untouched default from a user value.
            string markedDefaultValue = DefaultValueMarker + defaultValue;
            // Comparing with the marked default avoids rewriting the file on every read once the
            // default has already been written.
            if (EnumUtil.Contains(options, IniFileOptions.UpdateOrCreateDefaultsInFile) &&
                value != markedDefaultValue)
            {
                // Change default value in INI file in case:
                // 1) Value was not found in the file
                // 2) Key is empty and don't have value specified after '=' sign
                // 3) Value starts with incorrect default value marker
                try
                {
                    WriteValue(sectionName, keyName, markedDefaultValue);
                }
                catch (Exception e)
                {
                    // A failed write is only logged; the caller still gets the default so reading
                    // never fails because the file is read-only.
                    Log.Warn(
                        e, "Failed to write default value '{0}' to INI file. File path: {1}. Key: {2}.{3}.",
                        defaultValue, _iniFilePath, sectionName, keyName);
                }

                return defaultValue;
            }

            // Strips every leading marker, so ":30" and "::30" both yield "30".
            return value.TrimStart(DefaultValueMarkers);
        }

        public bool ReadBoolValue(string sectionName, string keyName, bool defaultValue, IniFileOptions options = IniFileOptions.None)
        {
            // The default is passed as "yes" or "no" so a written-back default stays readable by
            // StringToBoolean.
            return StringToBoolean(ReadValue(sectionName, keyName, defaultValue ? "yes" : "no", options), defaultValue);
        }

        public int ReadIntValue(string sectionName, string keyName, int defaultValue, IniFileOptions options = IniFileOptions.None)
        {
            string value = ReadValue(sectionName, keyName, defaultValue.ToString(), options);
            int retValue;
            // Unparsable text, including an empty value, falls back to the default instead of
            // throwing.
            if (!int.TryParse(value, out retValue))
            {
                return defaultValue;
            }

            return retValue;
        }

        /// <summary>Reads all sections from INI file.</summary>
        /// <returns>String array with list of sections names found in the INI file.</returns>
        /// <exception cref="Exception">Buffer was overflown.</exception>
        /// <exception cref="FileNotFoundException">Couldn't find INI file.</exception>
        public string[] GetSections()
        {
            return getStringArrayData(GetPrivateProfileSectionNames);
        }

        public IDictionary<string, string> GetKeysAndValues(string section)
        {
            // The section is captured by the lambda so the section-specific API fits the shared
            // buffer-growing delegate.
            string[] keysAndValues = getStringArrayData((char[] retVal, int size, string filePath) =>
                GetPrivateProfileSection(section, retVal, size, filePath));

            // Keys match case-insensitively, as INI keys usually do.
            var result = new Dictionary<string, string>(keysAndValues.Length, StringComparer.InvariantCultureIgnoreCase);
            foreach (string keyValue in keysAndValues)
            {
                // The lazy key group splits at the first '=', so "a=b=c" gives key "a" and value
                // "b=c"; lines without '=' fail the match.
                Match m = Regex.Match(keyValue, "(?<key>.+?)=(?<value>.*)");
                if (m.Success)
                {
                    string key = m.Groups["key"].Value;
                    // Only the first occurrence of a key is kept; later duplicates are logged and
                    // ignored.
                    if (result.ContainsKey(key))
                    {
                        Log.Debug("Duplicate entry '{0}' in INI file '{1}' in section '{2}'.", key, _iniFilePath, section);
                    }
                    else
                    {
                        string value = m.Groups["value"].Value;
                        result.Add(key, value);
                    }
                }
                else
                {
                    Log.Debug("Incorrect INI file entry: '{0}'.", keyValue);
                }
            }

            return result;
        }

        #endregion

        #region Methods

        /// <summary>Converts common boolean values to boolean.</summary>
        public static bool StringToBoolean(string value, bool defaultValue)
        {
            // Concat turns null into an empty string, so null falls through to the default instead
            // of throwing.
            switch (string.Concat(value).ToLowerInvariant())
            {
                case "yes":
                case "1":
                case "true":
                    return true;

                case "no":
                case "0":
                case "false":
                    return false;

                default:
                    return defaultValue;
            }
        }

        private string[] getStringArrayData(GetDataToCharBufferDelegate getDataDelegate)
        {
            // Starts at 1024 characters and doubles each pass: 1024, 2048, 4096, and so on.
            int currMaxReturnValueLength = 1024;

            char[] buffer;
            int charsCopied;

            do
            {
                buffer = new char[currMaxReturnValueLength];
                charsCopied = getDataDelegate.Invoke(buffer, buffer.Length, _iniFilePath);
                currMaxReturnValueLength *= 2;
            }
            while (charsCopied == buffer.Length - 2);

            return getNullTerminatedStrings(buffer, charsCopied);
        }

        private static string[] getNullTerminatedStrings(char[] buffer, int charsCopied)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(buffer, "buffer");
            QUAREVIAUtils.VerifyArgument(charsCopied >= 0 && charsCopied <= buffer.Length, "charsCopied value is not valid.");

            string projectNames = new string(buffer).Substring(0, charsCopied);
            // The result is a list of strings each ended by '\0' with an extra '\0' at the end;
            // trimming and dropping empty entries leaves only the names.
            return projectNames.Trim(new[] { '\0' }).Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
        }

        #endregion

        [DllImport(Kernel32_DLL_NAME, CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern long WritePrivateProfileString(
            string section,
            string key,
            string val,
            string filePath);

        [DllImport(Kernel32_DLL_NAME, CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(
            string section,
            string key,
            string def,
            StringBuilder retVal,
            int size,
            string filePath);

        [DllImport(Kernel32_DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern int GetPrivateProfileSectionNames(
            char[] retVal,
            int size,
            string filePath);

        [DllImport(Kernel32_DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern int GetPrivateProfileSection(
            string section,
            char[] retVal,
            int size,
            string filePath);
    }
}
