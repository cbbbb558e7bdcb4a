using System;
using System.Diagnostics;
using TraderUtils = QUAREVIA.Trader.Core.Utility.QUAREVIAUtils;

namespace QUAREVIA.Framework.Core.Utility
{
    /// <summary>
    /// The Framework's checks: the same checks as the Trader copy, which they hand on to, callable
    /// also as extensions of the checked value, plus the Ensure forms that return the value.
    /// </summary>
    public static class QUAREVIAUtils
    {
        [DebuggerStepThrough]
        public static void Verify(this bool condition, string message)
        {
            TraderUtils.Verify(condition, message);
        }

        [DebuggerStepThrough]
        public static void Verify(this bool condition, string messageWithInsertables, params object[] args)
        {
            TraderUtils.Verify(condition, messageWithInsertables, args);
        }

        [DebuggerStepThrough]
        public static void VerifyArgument(this bool argumentCondition, string message)
        {
            TraderUtils.VerifyArgument(argumentCondition, message);
        }

        [DebuggerStepThrough]
        public static void VerifyArgument(this bool argumentCondition, string messageWithInsertables, params object[] args)
        {
            TraderUtils.VerifyArgument(argumentCondition, messageWithInsertables, args);
        }

        [DebuggerStepThrough]
        public static void VerifyArgumentNotNull(this object argument, string argumentName)
        {
            TraderUtils.VerifyArgumentNotNull(argument, argumentName);
        }

        [DebuggerStepThrough]
        public static void VerifyArgumentNotNullOrEmpty(this string argument, string argumentName)
        {
            TraderUtils.VerifyArgumentNotNullOrEmpty(argument, argumentName);
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException unless min &lt;= value &lt;= max.
        /// </summary>
        [DebuggerStepThrough]
        public static void VerifyArgumentInRange<T>(this T value, T min, T max, string argumentName) where T : IComparable<T>
        {
            if (value.CompareTo(min) < 0 || value.CompareTo(max) > 0)
            {
                throw new ArgumentOutOfRangeException(argumentName, value, string.Format("Value must be in range [{0}, {1}].", min, max));
            }
        }

        /// <summary>
        /// Throws InvalidOperationException with the formatted message when the value is null.
        /// </summary>
        [DebuggerStepThrough]
        public static void VerifyNotNull(object value, string messageWithInsertables, params object[] args)
        {
            TraderUtils.Verify(value != null, messageWithInsertables, args);
        }

        /// <summary>
        /// Returns the argument, or throws ArgumentNullException when it is null.
        /// </summary>
        [DebuggerStepThrough]
        public static T EnsureArgumentNotNull<T>(this T argument, string argumentName)
        {
            TraderUtils.VerifyArgumentNotNull(argument, argumentName);
            return argument;
        }

        [DebuggerStepThrough]
        public static T EnsureArgumentNotNull<T>(T argument)
        {
            return EnsureArgumentNotNull(argument, "value");
        }

        [DebuggerStepThrough]
        public static string EnsureArgumentNotNullOrEmpty(string argument, string argumentName)
        {
            TraderUtils.VerifyArgumentNotNullOrEmpty(argument, argumentName);
            return argument;
        }
    }
}
