using System.Collections.Generic;

namespace QUAREVIA.Framework.Domain.DataContract.Metrics
{
    /// <summary>
    /// One aggregator's result in a metric: its value and the values by key.
    /// </summary>
    public class AggregatorData
    {
        public AggregatorData()
        {
            KeyValues = new Dictionary<string, double>();
        }

        public double Value { get; set; }

        public IDictionary<string, double> KeyValues { get; private set; }

        public AggregatorData Clone()
        {
            var result = new AggregatorData { Value = Value };
            foreach (KeyValuePair<string, double> pair in KeyValues)
            {
                result.KeyValues.Add(pair.Key, pair.Value);
            }
            return result;
        }
    }
}
