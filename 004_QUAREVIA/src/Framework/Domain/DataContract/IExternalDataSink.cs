/*
 * Saves data for a named source, either as a whole dictionary of key and value pairs or as one
 * pair.
 */
namespace QUAREVIA.Framework.Domain.DataContract
{
    using System.Collections.Generic;

    public interface IExternalDataSink
    {
        void SaveData(string dataSourceID, Dictionary<string, object> data);
        void SaveData(string dataSourceID, string key, object value);
    }
}
