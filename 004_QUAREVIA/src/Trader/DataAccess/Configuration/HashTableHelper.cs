using System.Collections;
using System.Collections.Generic;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enablements;

namespace QUAREVIA.Trader.DataAccess.Configuration
{
    /// <summary>
    /// Keeps a table in the local configurator as an array of key/value entries, the form its XML
    /// serializer can write.
    /// </summary>
    public static class HashTableHelper
    {
        static HashTableHelper()
        {
            SupportedTypesRegistry.AddConfigurableType(typeof(HashtableEntry[]));
            // The value type of the table kept today: trading interface enablements by FCM id.
            SupportedTypesRegistry.AddConfigurableType(typeof(TradingInterfaceEnablements));
        }

        /// <summary>Replaces the saved table of the section with the entries of the given one.</summary>
        public static void UpdateHashtable(StorageType storage, string section, IDictionary table)
        {
            var entries = new List<HashtableEntry>(table.Count);
            foreach (DictionaryEntry entry in table)
            {
                entries.Add(new HashtableEntry { Key = entry.Key, Value = entry.Value });
            }
            ComponentHome<ILocalConfigurator>.GetComponent().Save(storage, section, entries.ToArray());
        }

        /// <summary>The saved table of the section; empty when none was saved or it could not be read.</summary>
        public static Hashtable LoadHashtable(StorageType storage, string section)
        {
            var table = new Hashtable();
            var entries = ComponentHome<ILocalConfigurator>.GetComponent().Load(storage, section) as HashtableEntry[];
            if (entries != null)
            {
                foreach (HashtableEntry entry in entries)
                {
                    if (entry != null && entry.Key != null)
                        table[entry.Key] = entry.Value;
                }
            }
            return table;
        }
    }

    /// <summary>One key and value of a table kept by <see cref="HashTableHelper"/>.</summary>
    public sealed class HashtableEntry
    {
        public object Key { get; set; }

        public object Value { get; set; }
    }
}
