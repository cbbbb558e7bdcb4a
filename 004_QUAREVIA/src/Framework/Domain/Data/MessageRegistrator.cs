/*
 * Registers the MetricValue type with SerializationFactory under MessageType.MetricValue in one
 * static call.
 */
using QUAREVIA.Framework.Domain.Data.Metrics;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Framework.Domain.Data
{
    public static class MessageRegistrator
    {
        public static void RegisterMessages()
        {
            SerializationFactory.RegisterMessage(MessageType.MetricValue, typeof(MetricValue));
        }
    }
}
