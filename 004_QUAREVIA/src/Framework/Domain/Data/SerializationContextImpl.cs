/*
 * Exposes a configuration's Arguments dictionary as an ISerializationContext. All members are
 * explicit interface implementations, so callers reach them only through that interface. Values
 * are returned as raw strings, or parsed as bools on request.
 */
using System;
using System.Collections.Generic;
using QUAREVIA.Framework.Core.ComponentsContract;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Framework.Domain.Data
{
    /// <summary>
    /// The class <see cref="SerializationContextImpl"/> common serialization context based on
    /// arguments collection
    /// </summary>
    internal class SerializationContextImpl : ISerializationContext
    {
        #region Private members
        private readonly IDictionary<string, string> _arguments;
        #endregion

        #region Public events/properties/methods

        /// <summary>
        /// Constructs SerializationContext instance
        /// </summary>
        /// <param name="configuration">Initial configuration</param>
        public SerializationContextImpl(IInstanceConfiguration configuration) {
            configuration.VerifyArgumentNotNull("IInstanceConfiguration");
            _arguments = configuration.Arguments;
        }
        #endregion

        #region ISerializationContext members

        bool ISerializationContext.Contains(string parameter) {
            return _arguments.ContainsKey(parameter);
        }

        string ISerializationContext.this[string parameter] {
            // Missing parameters get no default here; callers can check with Contains first.
            get { return _arguments[parameter]; }
        }

        bool ISerializationContext.GetOptionalBoolArgument(string parameter, bool defaultValue) {
            bool result;
            // A missing parameter gives defaultValue. A present one goes through bool.Parse, which
            // accepts "true" or "false" in any case: "True" gives true. A value such as "yes" or
            // "1" fails to parse.
            if (_arguments.ContainsKey(parameter))
            {
                try
                {
                    result = bool.Parse(_arguments[parameter]);
                }
                catch (Exception ex)
                {
                    // The error is logged with the parameter and its raw value, then rethrown so
                    // the caller still sees the parse failure.
                    Log.Error(ex, "Expected a bool 'true' or 'false' setting in the configuration for component SerializationContextImpl for argument {0} but found '{1}'.",
                              parameter, _arguments[parameter]);
                    throw;
                }

            }
            else
            {
                return defaultValue;
            }

            return result;
        }
        #endregion
    }
}
