/*
 * Pairs a client system id with a metric value. An instance is built either directly or from a bit
 * reader. Serialize writes the id as a variable-length number, then the metric's own serialized
 * bytes as a length-prefixed block. Deserialize reads the same two items in the same order, and it
 * always turns the block into a MetricValue through a counted sub-reader. Equality and hashing use
 * both fields.
 */
using System;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Framework.Domain.DataContract.Metrics;

namespace QUAREVIA.Framework.Domain.Data.Metrics
{
    /// <summary>
    /// Implementation of IClientMetricValue interface. Encapsulated client Id and metric value.
    /// </summary>
    public sealed class ClientMetricValue : IClientMetricValue, ISerializable
    {
        /// <summary>
        /// These fields are not readonly because Deserialize assigns them after construction.
        /// </summary>
        private IMetricValue _metricValue;
        private int _clientSystemId;

        public ClientMetricValue(int systemId, IMetricValue metricValue)
        {
            _clientSystemId = systemId;
            _metricValue = metricValue;
        }

        public ClientMetricValue(byte serializationVersion, IBitReader reader)
        {
            Deserialize(serializationVersion, reader);
        }

        #region IClientMetricValue members

        public int ClientSystemId
        {
            get { return _clientSystemId; }
        }

        public IMetricValue MetricValue
        {
            get { return _metricValue; }
        }
        #endregion

        #region ISerializable Members
        public IBitWriter Serialize(byte serializationVersion)
        {
            IBitWriter writer = new BitWriter();
            // The write order must match the read order in Deserialize: id first, then the metric
            // block.
            writer.WriteVarByteLong(_clientSystemId);
            // The metric is serialized on its own with the same version, and then embedded with
            // its byte count. This lets the reader bound exactly the bytes that belong to it.
            writer.WriteCountedByteArray(_metricValue.Serialize(serializationVersion).Bytes);
            return writer;
        }

        public void Deserialize(byte serializationVersion, IBitReader reader)
        {
            _clientSystemId = (int) reader.ReadVarByteLong();
            // Reads the counted block written by WriteCountedByteArray and passes only that block
            // to the MetricValue constructor.
            _metricValue = new MetricValue(serializationVersion, reader.GetCountedReader());
        }
        #endregion

        public override string ToString()
        {
            return new ToStringUtility(typeof(ClientMetricValue))
                .Append("ClientSystemId", ClientSystemId)
                .Append("MetricBase", _metricValue)
                .ToString();
        }

        public override bool Equals(object obj)
        {
            var clientData = obj as ClientMetricValue;
            if(clientData == null)
            {
                return false;
            }

            if (_clientSystemId != clientData._clientSystemId)
            {
                return false;
            }

            if (!_metricValue.Equals(clientData._metricValue))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Combines the same two fields that Equals compares, so equal instances hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            var result = 0;
            result = result.hash(_clientSystemId);
            result = result.hash(_metricValue);
            return result;
        }
    }
}
