/*
 * Holds the header fields of one decoded data-feed packet and turns them into a UTC timestamp. The
 * packet's time is split across two inputs. The calendar date comes from _qpTime, which
 * AddSecondsToQPTime replaces whenever a time message arrives. The time of day comes from
 * SecondsSinceMidnight and Milliseconds. GenerateUtcRTTimestamp joins the two in line time and
 * converts the result to UTC, so a time message should be applied before headers that rely on its
 * date.
 */
using System;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Trader.Core.Logger;

namespace QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Messages
{
    internal class QUAREVIA2005PacketHeader : IPacketHeader
    {
        private LineColor _lineColor = Messages.LineColor.None;
        private LineType _lineType;
        private int _secondsSinceMidnight;
        /// <summary>
        /// Starts at -1 until a sequence number is assigned.
        /// </summary>
        private int _sequenceNumber = -1;
        private DateTime _timestamp = QUAREVIA.Framework.Domain.DataContract.QUAREVIAEpoch.EARLIEST_TIME;
        private int _milliseconds;
        /// <summary>
        /// Until AddSecondsToQPTime runs, the date used by GenerateUtcRTTimestamp is the date in
        /// line time at construction.
        /// </summary>
        private DateTime _qpTime = TimeConverter.ConvertUtcToLineTime(DateTime.UtcNow);
        private readonly ILogger _logger;

        internal QUAREVIA2005PacketHeader(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Epoch that AddSecondsToQPTime counts seconds from; its Unspecified kind keeps _qpTime in
        /// line time rather than UTC or local.
        /// </summary>
        public static readonly DateTime QPBaseTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Unspecified);

        public DateTime Timestamp
        {
            get { return _timestamp; }
            internal set { _timestamp = value; }
        }

        public override string ToString()
        {
            ToStringUtility utility = new ToStringUtility(typeof(QUAREVIA2005PacketHeader));

            return utility
                .Append("LineColor", _lineColor)
                .Append("LineType", _lineType)
                .Append("SequenceNumber", _sequenceNumber)
                .Append("Timestamp", _timestamp.ToString("yyyy-MM-dd HH:mm:ss.fff"))
                .ToString();
        }

        /// <summary>
        /// Builds the offset in time atoms with integer arithmetic, then scales it to ticks. For
        /// example, SecondsSinceMidnight 3600 and Milliseconds 128 give 3600000 + (128000 / 256 =
        /// 500) = 3600500 atoms. Only the date part of _qpTime is kept, and the offset is added in
        /// line time before the conversion to UTC.
        /// </summary>
        internal DateTime GenerateUtcRTTimestamp()
        {
            double fractionalTicks = ((SecondsSinceMidnight * 1000) + (Milliseconds * 1000 / 256)) * QUAREVIAEpoch.TICKS_PER_TIMEATOM;
            DateTime dateOnly = _qpTime.Date;
            DateTime lineTimeUnspecified = DateTime.SpecifyKind(dateOnly, DateTimeKind.Unspecified);
            DateTime tempTime = lineTimeUnspecified.AddTicks((long)fractionalTicks);
            return TimeConverter.ConvertLineTimeToUtc(tempTime);
        }

        /// <summary>
        /// Replaces _qpTime with QPBaseTime plus the given seconds; it does not add to the previous
        /// value.
        /// </summary>
        internal void AddSecondsToQPTime(uint seconds)
        {
            _qpTime = QPBaseTime.AddSeconds(seconds);
            if(_logger.IsVerboseEnabled)
                _logger.Verbose(string.Format("QPAdapter: Received Time Message {0}", _qpTime.ToString("yyyy-MM-dd HH:mm:ss.fff")));
        }

        #region IPacketHeader Members

        internal LineColor LineColor
        {
            get { return _lineColor; }
            set { _lineColor = value; }
        }

        internal LineType LineType
        {
            get { return _lineType; }
            set { _lineType = value; }
        }

        internal int SecondsSinceMidnight
        {
            get { return _secondsSinceMidnight; }
            set { _secondsSinceMidnight = value; }
        }

        internal int SequenceNumber
        {
            get { return _sequenceNumber; }
            set { _sequenceNumber = value; }
        }

        internal int Milliseconds
        {
            get { return _milliseconds; }
            set { _milliseconds = value; }
        }

        #endregion
    } 
} 
