/*
 * Message carrying a data feed group id and a time range; it serializes to the group id in a
 * 32-bit field sized by EXCHANGE_ID, followed by the range's start and end date-times, and reads
 * them back in that order.
 */
using QUAREVIA.Framework.Core.Utility;
using System;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Framework.Domain.Data.Communication
{
    public class RebroadcastComplete : ISerializable
    {
        private int _dataFeedGroupId;
        private ITimeRange _range;
        /// <summary>
        /// Settable, but not written by Serialize, read by Deserialize or compared by Equals, so it
        /// exists only on this instance.
        /// </summary>
        private int _multicastGroupId;

        /// <summary>
        /// The range is stored as given; Serialize and ToString dereference it.
        /// </summary>
        public RebroadcastComplete(int dataFeedGroupId, ITimeRange range)
        {
            _dataFeedGroupId = dataFeedGroupId;
            _range = range;
        }
        
        public RebroadcastComplete(byte serializationVersion, IBitReader reader)
        {
            // Deserialize is public and not virtual here, so the reader constructor calls it
            // directly.
            Deserialize(serializationVersion, reader);
        }

        public int DataFeedGroupId
        {
            get { return _dataFeedGroupId; }
        }
        
        public ITimeRange Range
        {
            get { return _range; }
            set { _range = value; }
        }

        public int MulticastGroupId
        {
            get { return _multicastGroupId; }
            set { _multicastGroupId = value; }
        }

        public IBitWriter Serialize(byte serializationVersion)
        {
            IBitWriter writer = new BitWriter();
            writer.WriteULong((ulong)_dataFeedGroupId, CommunicationWidths.EXCHANGE_ID);
            writer.WriteQUAREVIADateTime(_range.Start);
            writer.WriteQUAREVIADateTime(_range.End);
            return writer;
        }

        public void Deserialize(byte serializationVersion, IBitReader reader)
        {
            _dataFeedGroupId = (int)reader.ReadULong(CommunicationWidths.EXCHANGE_ID);
            DateTime start = reader.ReadQUAREVIADateTime();
            DateTime end = reader.ReadQUAREVIADateTime();
            // Deserializing replaces the range with a new TimeRange built from the two values
            // read.
            _range = new TimeRange(start, end);
        }

        public override string ToString()
        {
            return new ToStringUtility(typeof(RebroadcastComplete))
                .Append("DataFeedGroupID", _dataFeedGroupId)
                .Append("TimeSeriesRange", _range.ToString())
                .ToString();
        }

        public override bool Equals(object obj)
        {
            var rebroadcastCompleteMessage = obj as RebroadcastComplete;
            if(rebroadcastCompleteMessage == null)
                return false;

            if(DataFeedGroupId != rebroadcastCompleteMessage.DataFeedGroupId)
                return false;

            // Equality rests on the group id and on the range's own Equals.
            if (!Range.Equals(rebroadcastCompleteMessage.Range))
                return false;

            return true;
        }
    }
}
