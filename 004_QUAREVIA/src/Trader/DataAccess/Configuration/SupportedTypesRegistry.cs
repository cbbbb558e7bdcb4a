using System;
using System.Collections.Generic;

namespace QUAREVIA.Trader.DataAccess.Configuration
{
	/// <summary>
	/// Provides information about the configurable types, 
    /// that are located within the DataAccess library
	/// </summary>
	public static class SupportedTypesRegistry
	{
        /// <summary>
        /// A linked list keeps types in registration order; duplicates are not filtered and
        /// registering the same type twice yields it twice.
        /// </summary>
        private static readonly LinkedList<Type> _registeredTypes = new LinkedList<Type>();

        /// <summary>
        /// Registers configurable type to be used within configurations save/restore operations
        /// </summary>
        /// <param name="configurabeType"></param>
        public static void AddConfigurableType(Type configurabeType)
        {
            // Not synchronized, so registration should happen before any concurrent enumeration.
            _registeredTypes.AddLast(configurabeType);
        }

        /// <summary>
        /// Provides enumarable collection of registered types
        /// </summary>
        /// <returns>Registered configurable types</returns>
        public static IEnumerable<Type> GetRegisteredTypes()
        {
            // Returns the live list, so callers see later registrations and must not enumerate
            // while types are being added.
            return _registeredTypes;
        }
    }
}
