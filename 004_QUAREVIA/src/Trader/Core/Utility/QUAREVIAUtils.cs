using System;
using System.Diagnostics;

namespace QUAREVIA.Trader.Core.Utility
{
    /// <summary>
    /// Represents universal utility class.
    /// </summary>
    /// <seealso cref="Verify"/>
    /// <seealso cref="VerifyArgument"/>
    /// <seealso cref="VerifyArgumentNotNull"/>
    /// <seealso cref="VerifyArgumentNotNullOrEmpty"/>
    public static class QUAREVIAUtils
    {
        #region Asserts

        /// <summary>
        /// Check the condition and throw InvalidOperationException if it isn't true.
        /// </summary>
        /// <param name="condition">The condition which should be true.</param>
        /// <param name="message">The message to display if the condition isn't true..</param>
        [DebuggerStepThrough]
        public static void Verify(bool condition, string message)
        {
            // Only the given text is used. It is not passed to String.Format, so braces in it are
            // kept as written.
            if (!condition)
            {
                throw new InvalidOperationException(message);
            }
        }

        /// <summary>
        /// Check the condition and throw InvalidOperationException if it isn't true.
        /// </summary>
        /// <param name="condition">The condition which should be true.</param>
        /// <param name="messageWithInsertables">The message with insertables to display if the condition isn't true. Use argument numbers inside {} to specify insertion values. For example: "Hello, {0}.". Note, message text is passed to String.Format() method.</param>
        /// <param name="args">The array of objects to be used as insertables. See message parameter description for more information.</param>
        [DebuggerStepThrough]
        public static void Verify(bool condition, string messageWithInsertables, params object[] args)
        {
            if (!condition)
            {
                // Formatting runs only when the check fails, so a passing check costs no
                // String.Format call. A null or empty template throws ArgumentException from here
                // instead of the InvalidOperationException below.
                string message = buildMessageText(messageWithInsertables, args);
                throw new InvalidOperationException(message);
            }
        }

        /// <summary>
        /// Check argument condition and throw ArgumentException if it isn't true.
        /// </summary>
        /// <param name="argumentCondition">The condition which should be true for the passed argument.</param>
        /// <param name="messageWithInsertables">The message with insertables to display if the argumentCondition isn't true. Use argument numbers inside {} to specify insertion values. For example: "Hello, {0}." Note: message text is passed to String.Format() method.</param>
        /// <param name="args">The array of objects to be used as insertables. See message parameter description for more information.</param>
        [DebuggerStepThrough]
        public static void VerifyArgument(bool argumentCondition, string messageWithInsertables, params object[] args)
        {
            if (!argumentCondition)
            {
                // A null or empty template throws ArgumentException with a generic text, not the
                // caller's message.
                string message = buildMessageText(messageWithInsertables, args);
                throw new ArgumentException(message);
            }
        }

        /// <summary>
        /// Check argument condition and throw ArgumentException if it isn't true.
        /// </summary>
        /// <param name="argumentCondition">The condition which should be true for the passed argument.</param>
        /// <param name="message">The message to display if the argumentCondition isn't true.</param>
        [DebuggerStepThrough]
        public static void VerifyArgument(bool argumentCondition, string message)
        {
            if (!argumentCondition)
            {
                throw new ArgumentException(message);
            }
        }

        /// <summary>
        /// Check argument for null and throw ArgumentNullException if it is null.
        /// </summary>
        /// <param name="argument">The argument to check for null.</param>
        /// <param name="argumentName">The name of the argument. This parameter is passed to ArgumentNullException constructor.</param>
        [DebuggerStepThrough]
        public static void VerifyArgumentNotNull(this object argument, string argumentName)
        {
            // Only null is rejected. Empty strings and default values pass.
            if (argument == null)
            {
                throw new ArgumentNullException(argumentName);
            }
        }

        /// <summary>
        /// Check string argument for null or empty.
        /// </summary>
        /// <param name="argument">The argument to check for null or empty.</param>
        /// <param name="argumentName">The name of the argument. This parameter is passed to ArgumentNullException constructor.</param>
        [DebuggerStepThrough]
        public static void VerifyArgumentNotNullOrEmpty(this string argument, string argumentName)
        {
            // An empty string is reported as ArgumentNullException too. It derives from
            // ArgumentException, so handlers for either type catch it.
            if (string.IsNullOrEmpty(argument))
            {
                throw new ArgumentNullException(argumentName, "Value cannot be null or empty.");
            }
        }

        /// <summary>
        /// Check argument name to be valid - not empty.
        /// </summary>
        /// <param name="argumentName">Name of argument.</param>
        [Conditional("DEBUG")]
        static void debugVerifyArgumentName(string argumentName)
        {
            // Calls to this method are dropped from builds without the DEBUG symbol, so release
            // builds skip this check.
            if (string.IsNullOrEmpty(argumentName))
            {
                throw new ArgumentNullException("argumentName", "The argumentName parameter must not be null or empty.");
            }
        }

        /// <summary>
        /// Check the message text to be valid - not empty.
        /// </summary>
        /// <param name="messageWithInsertables">Message text with insertables.</param>
        /// <param name="args">Insertion values.</param>
        private static string buildMessageText(string messageWithInsertables, object[] args)
        {
            // An empty template is rejected so every thrown message says what went wrong.
            if (string.IsNullOrEmpty(messageWithInsertables))
            {
                throw new ArgumentException("The error message parameter should describe the problem if the condition is not met.");
            }

            // "Hello, {0}." with args {42} gives "Hello, 42.". A placeholder index beyond the args
            // throws FormatException instead of the intended exception.
            return string.Format(messageWithInsertables, args);
        }

        #endregion
    }
}
