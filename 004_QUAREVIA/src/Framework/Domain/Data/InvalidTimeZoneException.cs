using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Diagnostics.CodeAnalysis;

namespace QUAREVIA.Framework.Domain.Data
{
    /// <summary>
    /// Exception class for QUAREVIA time zones.
    /// </summary>
    /// <remarks>
    /// Exceptions thrown outside of QUAREVIA code must be converted into exceptions thrown by QUAREVIA code before rethrow from QUAREVIA code.
    /// </remarks>
    [Serializable]
    [SuppressMessage("Microsoft.Design", "CA1064:ExceptionsShouldBePublic", Justification = "Must be public.")]
    [SuppressMessage("Microsoft.Design", "CA1032:ImplementStandardExceptionConstructors", Justification = "ReSharper auto-generated methods.")]
    public class InvalidTimeZoneException : Exception
    {
        /// <summary>
        /// Empty exception construcor.
        /// </summary>
        public InvalidTimeZoneException()
        {
        }
        /// <summary>
        /// Exception construcor with message.
        /// </summary>
        public InvalidTimeZoneException(string message)
            : base(message)
        {
        }
        /// <summary>
        /// Exception construcor with message and inner exception.
        /// </summary>
        public InvalidTimeZoneException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
        /// <summary>
        /// Constructor used for deserialization.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        protected InvalidTimeZoneException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
