using System;
using System.Text;

namespace QUAREVIA.Framework.Core.Utility
{
    /// <summary>
    /// SafeFormatter provides helper method for safe string formatting
    /// in a sense that it won't throw exception if format parameters do not
    /// match placeholders.
    /// It builds on top of String.Format method that does format string in
    /// culture-specific way.
    /// </summary>
    public static class SafeFormatter
    {
        /// <summary>
        /// "Safe" variant of String.Format method that takes array of objects.
        /// Replaces all format placeholders with string representations of the
        /// corresponding objects.
        /// If format string or arguments are invalid in whatever way this method
        /// won't throw exception but return "safe"/invalid string instead.
        /// </summary>
        public static string SafeFormat(string format, params object[] args)
        {
            // With no arguments the format is returned as is, so braces in a plain message are not
            // treated as placeholders.
            if (args == null || args.Length == 0)
            {
                return format;
            }

            const string invalidStringFormat = "Unable to format \"{0}\" with args: {1}, reason: {2}";
            try
            {
                // Throws FormatException on a bad placeholder or an index beyond args; a null
                // format throws ArgumentNullException.
                return String.Format(format, args);
            }
            catch (Exception e)
            {
                // The fallback keeps the raw format, the arguments and the error text, so the log
                // still shows what was meant.
                return String.Format(
                    invalidStringFormat,
                    format,
                    arrayToCsvString(args),
                    safeMessage(e));
            }
        }

        private static string arrayToCsvString(params object[] args)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < args.Length; i++)
            {
                if (i != 0)
                {
                    sb.Append(", ");
                }
                // A null element throws inside safeToString and appears as an "<error: ...>" entry
                // rather than failing.
                sb.Append(safeToString(args[i]));
            }

            // Doubled braces are literals: items "a" and "b" produce "{a, b}".
            return String.Format("{{{0}}}", sb);
        }

        private static string safeToString(object obj)
        {
            try
            {
                // Catches exceptions thrown by a faulty ToString override.
                return obj.ToString();
            }
            catch(Exception e)
            {
                return "<error: " + safeMessage(e) + ">";
            }
        }
        
        private static string safeMessage(Exception e)
        {
            try
            {
                // A Message getter can itself throw; this keeps the fallback from failing.
                return e.Message;
            }
            catch
            {
                return "unknown exception message";
            }
        }
    }
}
