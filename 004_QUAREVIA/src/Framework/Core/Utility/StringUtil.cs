using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;

namespace QUAREVIA.Framework.Core.Utility
{    
    /// <summary>
    /// Static string utility methods.
    /// </summary>
    public static class StringUtil
    {
        /// <summary>
        /// Representing null string.
        /// </summary>
        public const string NullStringCaption = "(null)";

        /// <summary>
        /// Representing empty string.
        /// </summary>
        public const string EmptyStringCaption = "(empty)";

        /// <summary>
        /// Implements safe substring.
        /// </summary>
        /// <param name="source">Source string.</param>        
        /// <param name="index">Starting character position of a substring.</param>                
        /// <param name="length">Maximum number of characters to take.</param>
        /// <returns>
        /// At most <paramref name="length"/> characters of <paramref name="source"/> starting at
        /// <paramref name="index"/>. For example substring(ABC, 0, 3) and substring(ABC, 0, 100)
        /// return "ABC", substring(ABC, 3, 5) returns an empty string.
        /// </returns>
        public static string SafeSubstring(string source, int index, int length)
        {            
            // A negative start index is clamped to zero before the null check, so a null source
            // still returns null for any index.
            index = index < 0 ? 0 : index;
            if (source == null)
            {
                return null;
            }

            // Clamping the index to the length makes a start past the end yield an empty string
            // instead of throwing; for "ABC" with index 5 the index becomes 3 and the length
            // becomes Max(0, Min(len, 0)) = 0.
            index = Math.Min(index, source.Length);
            // Min keeps the take inside the string and Max turns a negative requested length into
            // zero, so Substring never sees an out-of-range argument.
            return source.Substring(index, Math.Max(0, Math.Min(length, source.Length - index)));
        }

        /// <summary>
        /// Give string representation of the object wrapped in the parenthesis.
        /// </summary>
        /// <param name="obj">Object to be represented.</param>
        /// <returns>Wrapped string.</returns>
        public static string ToDisplayString(object obj)
        {
            if (obj == null)
            {
                return NullStringCaption;
            }

            // Only empty strings get the caption; whitespace-only strings fall through and are
            // shown as they are.
            if (obj is string && string.IsNullOrEmpty((string)obj))
            {
                return EmptyStringCaption;
            }

            // Strings are IEnumerable too, so the string check must stay before this branch or a
            // non-empty string would be dumped character by character.
            var enumerable = obj as IEnumerable;
            if (enumerable != null)
            {
                return DumpToStringUtil.DumpItems(enumerable);
            }

            return String.Format("{0}", obj);
        }

        /// <summary>
        /// Resulting string will have the quote symbol before and after the provided string.
        /// </summary>
        /// <param name="s">String to be wrapped.</param>
        /// <returns>Wrapped string.</returns>
        public static string Quote(string s)
        {
            return String.Format("\"{0}\"", s);
        }

        /// <summary>
        /// Gets SecureString by provided regular .NET string
        /// </summary>
        /// <param name="aString">string value</param>
        /// <returns>SecureString</returns>
        public static SecureString GetSecureString(string aString)
        {
            // Null is rejected here, while the reverse conversion below returns null for null
            // input, so the two methods are not symmetric on null.
            QUAREVIAUtils.VerifyArgumentNotNull(aString, "aString");

            var result = new SecureString();
            foreach (char ch in aString)
            {
                result.AppendChar(ch);
            }
            return result;
        }

        /// <summary>
        /// Gets .NET string by provided SecureString
        /// </summary>
        /// <param name="secureString">SecureString value</param>
        /// <returns>.NET string</returns>
        public static string GetStringFromSecureString(SecureString secureString)
        {
            if (secureString == null)
            {
                return null;
            }

            // Starting at IntPtr.Zero lets the finally block run even when allocation throws
            // before ptr is assigned.
            var ptr = IntPtr.Zero;
            try
            {
                ptr = Marshal.SecureStringToGlobalAllocUnicode(secureString);
                // The buffer is Unicode, so the Auto variant reads it as UTF-16 on Windows, where
                // this runs.
                return Marshal.PtrToStringAuto(ptr);
            }
            finally
            {
                // The unmanaged copy holds the secret in clear text, so it is zeroed and freed on
                // every exit path, including when reading the string throws.
                Marshal.ZeroFreeGlobalAllocUnicode(ptr);
            }
        }

        #region GetFadeSubstring

        /// <summary>
        /// String used to terminate faded substring.
        /// </summary>
        public static string FadeTerminator = "...";

        /// <summary>
        /// Truncates a string to maximal length and outputs the first specified number of
        /// characters from this string and the terminator - <seealso cref="FadeTerminator"/>.
        /// </summary>
        /// <param name="value">String to check.</param>
        /// <param name="targetLength">Max target length.</param>
        /// <returns>Truncated string.</returns>
        public static string GetFadeSubstring(string value, int targetLength)
        {
            // Null and empty input come back unchanged before targetLength is checked, so a
            // negative length throws only for non-empty values.
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            if (targetLength < 0)
            {
                throw new ArgumentOutOfRangeException("targetLength");
            }

            // A value that already fits is never given the terminator.
            if (value.Length <= targetLength)
            {
                return value;
            }

            // The terminator is used only when targetLength leaves room for at least one real
            // character. With "..." and targetLength 10, a 20-character value becomes 7 characters
            // plus "...", 10 in all; with targetLength 3 it is cut to 3 characters and gets no
            // terminator.
            if (value.Length > FadeTerminator.Length &&
                targetLength > FadeTerminator.Length)
            {
                return string.Format("{0}{1}",
                    value.Substring(0, targetLength - FadeTerminator.Length),
                    FadeTerminator);
            }

            // This plain cut still keeps the result at exactly targetLength characters.
            return value.Substring(0, targetLength);
        }
        #endregion

        #region Guid

        /// <summary>
        /// Determines whether a string is a Guid or not.
        /// </summary>
        /// <param name="s">String to check.</param>
        /// <returns>Flag which indicates whether a string is a Guid or not.</returns>
        public static bool IsGuid(string s)
        {
            // Only the 36-character hyphenated form (8-4-4-4-12) is accepted; braced,
            // parenthesized or plain 32-digit forms return false.
            if (s == null || s.Length != 36)
                return false;

            // The hyphens are checked first so each hex group can be parsed on its own.
            if (s[8] != '-' || s[13] != '-' || s[18] != '-' || s[23] != '-')
                return false;

            uint i32Dummy;
            ushort i16Dummy;
            ulong i64Dummy;

            // HexNumber has no sign and no prefix, so each group must be pure hex digits that fit
            // the target type: 8 digits fit uint, 4 fit ushort, 12 fit ulong.
            return uint.TryParse(s.Substring(0, 8), NumberStyles.HexNumber, null, out i32Dummy) &&
                   ushort.TryParse(s.Substring(9, 4), NumberStyles.HexNumber, null, out i16Dummy) &&
                   ushort.TryParse(s.Substring(14, 4), NumberStyles.HexNumber, null, out i16Dummy) &&
                   ushort.TryParse(s.Substring(19, 4), NumberStyles.HexNumber, null, out i16Dummy) &&
                   ulong.TryParse(s.Substring(24, 12), NumberStyles.HexNumber, null, out i64Dummy);
        }

        #endregion

        /// <summary>
        /// Fixes strings where not all occurrences of newline characters
        /// have '\r' character before '\n'.
        /// </summary>
        /// <param name="input">Original string.</param>
        /// <returns>Processed string.</returns>
        public static string FixNewLineCharacters(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }

            // The negative lookbehind leaves existing "\r\n" pairs alone, so "a\nb\r\nc" becomes
            // "a\r\nb\r\nc" and is not doubled to "\r\r\n".
            return Regex.Replace(input, "(?<!\r)\n", Environment.NewLine);
        }

        #region Split and Trim Methods

        /// <summary>
        /// Splits a text by the lines and trims them.
        /// </summary>
        /// <param name="s">The text to split.</param>
        /// <returns>The array of trimmed and nonempty (wothout empty strings) lines.</returns>
        public static string[] SplitAndTrimLines(string s)
        {
            return SplitAndTrimLines(s, true);
        }

        /// <summary>
        /// Splits a text by the lines and trims them.
        /// </summary>
        /// <param name="s">The text to split.</param>
        /// <param name="removeDuplicates">If <see langword="true"/> then removes the duplicates.</param>
        /// <returns>The array of trimmed and nonempty (wothout empty strings) lines.</returns>
        public static string[] SplitAndTrimLines(string s, bool removeDuplicates)
        {
            // Splitting on "\n" alone already splits "\r\n" lines; the leftover '\r' is then
            // removed by Trim in SplitAndTrim.
            return StringUtil.SplitAndTrim(s, new[] { "\n", "\r\n" },
                true, removeDuplicates);
        }

        /// <summary>
        /// Splits a string to an array by the separator and trims each split string.
        /// </summary>
        /// <remarks>The duplicates will be removed.</remarks>
        /// <param name="s">Source string.</param>
        /// <param name="separators">Separators used for the split.</param>
        /// <param name="ignoreCase">
        /// If <see langword="true"/> then duplicate strings are detected ignoring the case.
        /// Uses <see cref="StringComparer.InvariantCultureIgnoreCase"/> in this case.
        /// </param>
        /// <returns>Trimmed split string array.</returns>
        public static string[] SplitAndTrim(string s, string[] separators, bool ignoreCase)
        {
            return SplitAndTrim(s, separators, ignoreCase, true);
        }

        /// <summary>
        /// Splits a string to an array by the separator and trims each split string.
        /// </summary>
        /// <remarks>The duplicates will be removed.</remarks>
        /// <param name="s">Source string.</param>
        /// <param name="separators">Separators used for the split.</param>
        /// <param name="ignoreCase">
        /// If <see langword="true"/> then duplicate strings are detected ignoring the case.
        /// Uses <see cref="StringComparer.InvariantCultureIgnoreCase"/> in this case.
        /// </param>
        /// <param name="removeDuplicates">If <see langword="true"/> then removes the duplicates.</param>
        /// <returns>Trimmed split string array.</returns>
        public static string[] SplitAndTrim(string s, string[] separators, bool ignoreCase, bool removeDuplicates)
        {
            StringComparer comparer = ignoreCase
                                  ? StringComparer.InvariantCultureIgnoreCase
                                  : StringComparer.InvariantCulture;

            List<string> result = new List<string>();

            // A null input is treated as empty and yields an empty array, not an exception.
            foreach (string line in (s ?? string.Empty).Split(separators, StringSplitOptions.RemoveEmptyEntries))
            {
                string trimmedLine = line.Trim();
                // RemoveEmptyEntries drops only zero-length pieces, so pieces made only of
                // whitespace become empty here after trimming and are skipped.
                if (!string.IsNullOrEmpty(trimmedLine))
                {
                    // The duplicate search is linear over the lines kept so far, so removing
                    // duplicates is quadratic in the number of distinct lines. The first spelling
                    // seen is the one kept.
                    if (removeDuplicates &&
                        result.FindIndex((string s1) => comparer.Compare(s1, trimmedLine) == 0) >= 0)
                    {
                        continue;
                    }

                    result.Add(trimmedLine);
                }
            }

            return result.ToArray();
        }

        #endregion

        #region Filename Manipulation

        /// <summary>
        /// Strip quotes from the filename.
        /// </summary>
        /// <param name="filename">The original file name to strip quotes from.</param>
        /// <returns>The file name without quotes.</returns>
        public static string StripQuotes(string filename)
        {
            // Trim removes every leading and trailing quote, so an unbalanced value such as '"a'
            // also loses its quote.
            return filename == null ? null : filename.Trim(new char[] { '"' });
        }

        #endregion

        #region Command Line Manipulation

        /// <summary>
        /// Concatenates all of the arguments into a single, properly formatted,
        /// string.
        /// </summary>
        /// <param name="args">The arguments array to join.</param>
        /// <returns>Formatted arguments string.</returns>
        public static string ArgumentsToString(string[] args)
        {
            if (args == null)
            {
                return null;
            }

            List<string> formattedArgs = new List<string>(args.Length);
            foreach (string arg in args)
            {
                // Null and empty arguments are dropped entirely rather than passed as "".
                if (!string.IsNullOrEmpty(arg))
                {
                    string formattedArg;
                    // Only arguments that contain whitespace are quoted; embedded quote characters
                    // are left as they are.
                    if (arg.IndexOfAny(WhitespaceChars) != -1)
                    {
                        // A trailing backslash is doubled before the closing quote is added, so
                        // "C:\my dir\" becomes "C:\my dir\\" in quotes and the backslash does not
                        // escape that quote.
                        formattedArg = Quote(arg.EndsWith(@"\") ? arg + @"\" : arg);
                    }
                    else
                    {
                        formattedArg = arg;
                    }
                    formattedArgs.Add(formattedArg);
                }
            }

            return String.Join(" ", formattedArgs.ToArray());
        }
        #endregion

        #region Join Methods

        /// <summary>
        /// Uses format provider to concatenate together collection values using
        /// the specified separator between them.
        /// </summary>
        /// <param name="separator">Separator between concatenated strings.</param>
        /// <param name="collection">Generic collection.</param>
        /// <returns>Joined string.</returns>
        public static string Join<T>(string separator, IList<T> collection)
        {
            if (CollectionsUtil.IsEmpty(collection))
            {
                return string.Empty;
            }

            // The first item is written without a separator; concatenating it with "" turns a null
            // item into an empty string.
            StringBuilder sb = new StringBuilder("" + collection[0]);

            for (int count = 1; count < collection.Count; count++)
            {
                sb.Append(separator);
                // Unlike the List overload, this one keeps null and empty items, so it can produce
                // adjacent separators.
                sb.AppendFormat("{0}", collection[count]);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Uses its own format provider to concatenate together collection values using 
        /// the specified separator between them. Skips all empty items wchis not only make resulting
        /// string better readble but also guarantees a resulting string basic syntax contract 
        /// according to the email spec:
        /// “Strings divided by a separator shouldn't contain empty values as their 
        /// parts"
        /// </summary>
        /// <param name="separator">Separator between concatenated strings.</param>
        /// <param name="listItems">Generic collection: T - type that in fact 
        /// provides its own "ToString" format.</param>
        /// <returns></returns>
        public static string Join<T>(string separator, List<T> listItems)
        {
            // Overload resolution picks this method over the IList one when a List<T> is passed,
            // so List callers always get empty items skipped.
            if ((listItems == null) || (listItems.Count == 0))
            {
                return string.Empty;
            }

            // item.ToString() throws on a null element; only items whose string form is null or
            // empty are skipped.
            return String.Join(
              separator,
              // skip empty items since "IsNullOrEmpty" is a most rational criterion
                Array.FindAll<string>(
                    Array.ConvertAll<T, string>(listItems.ToArray(), 
                        (item) => item.ToString()),
                        item => !string.IsNullOrEmpty(item)));
        }

        /// <summary>
        /// Uses its own format provider to concatenate together given items values using 
        /// the specified separator between them. Skips all empty items wchis not only make resulting
        /// string better readble but also guarantees a resulting string basic syntax contract 
        /// according to the email spec:
        /// “Strings divided by a separator shouldn't contain empty values as their 
        /// parts"
        /// </summary>
        /// <param name="separator">Separator between concatenated strings.</param>
        /// <param name="items">List items: T - type that in fact 
        /// provides its own "ToString" format.</param>
        /// <returns></returns>
        public static string Join<T>(string separator, params T[] items)
        {
            // Passing a null array through params makes the List constructor throw.
            return Join<T>(separator, new List<T>(items));
        }
        #endregion

        /// <summary>
        /// Determines whether string is null or empty.
        /// </summary>
        /// <param name="s">
        /// Source string to check.
        /// </param>
        /// <returns>
        /// Returns true if s either null or equal to or Empty caption, otherwise returns false.
        /// </returns>
        /// <remarks>
        /// Extends simple empty string check with Empty caption equal check, which trivializes
        /// appropriate manipulations with UI string properties.
        /// </remarks>
        public static bool IsNullOrEmpty(string s)
        {
            // The "(null)" and "(empty)" captions count as empty, so values that went through
            // ToDisplayString round-trip as empty. The comparison is ordinal and case-sensitive.
            return string.IsNullOrEmpty(s)
            || s.Equals(NullStringCaption)
            || s.Equals(EmptyStringCaption);
        }

        /// <summary>
        /// Handles null string checking and automatically trim a string.
        /// </summary>
        /// <param name="s">String to trim.</param>
        /// <returns>Trimmed string.</returns>
        public static string Trim(string s)
        {
            // A null input yields string.Empty, never null.
            return (s ?? string.Empty).Trim();
        }

        /// <summary>
        /// Capitalize first letter
        /// </summary>
        /// <param name="s">Source string</param>
        /// <returns>Result string if not empty. Source - empty</returns>
        public static string CapitalizeFirstLetter(string s)
        {
            if (!string.IsNullOrEmpty(s))
            {
                // ToUpper uses the current culture, so the result can depend on the thread's
                // culture (for example the Turkish 'i').
                return s.Substring(0, 1).ToUpper() + s.Substring(1);
            }

            return s;
        }

        /// <summary>
        /// Returns a new string in which all occurrences of a specified
        /// string in the current instance are replaced with another specified string.
        /// </summary>
        /// <param name="source">Original string.</param>
        /// <param name="oldValue">String to be replaced.</param>
        /// <param name="newValue">String to replace all occurrences of oldValue.</param>
        /// <param name="ignoreCase">
        /// specifies case-sensitive or insensitive search.
        /// </param>
        /// <returns>New string.</returns>
        public static string Replace(string source, string oldValue, string newValue, bool ignoreCase)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(source, "source");
            QUAREVIAUtils.VerifyArgumentNotNullOrEmpty(oldValue, "oldValue");
            RegexOptions regexOptions = ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None;

            // Escaping makes oldValue match literally; newValue is not escaped, so a '$' in it is
            // read as a substitution token.
            return Regex.Replace(source, Regex.Escape(oldValue), newValue, regexOptions);
        }

        /// <summary>
        /// Array of chars which are considered whitespaces.
        /// </summary>
        public static readonly char[] WhitespaceChars = new char[] 
            {
                '\u0009', '\u000A', '\u000B', '\u000C', '\u000D', '\u0020', '\u0085',
                '\u00A0', '\u1680', '\u2000', '\u2001', '\u2002', '\u2003', '\u2004',
                '\u2005', '\u2006', '\u2007', '\u2008', '\u2009', '\u200A', '\u200B',
                '\u2028', '\u2029', '\u3000', '\uFEFF'
            };
    }
}
