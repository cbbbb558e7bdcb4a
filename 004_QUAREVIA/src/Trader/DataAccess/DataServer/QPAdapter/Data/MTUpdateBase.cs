/*
 * Holds the master table updates of an instrument. MTUpdateBase keeps the instrument id, the
 * truncated UTC time, the trading date and the day offset, and it compares updates by all four. It
 * also defines marker values that subclasses use for fields carrying nothing. ClearData adds a
 * byte of flags naming what to clear. MtClearField lists the fields an update sets or clears
 * explicitly, and IndicativeOpen is a separate immutable record of an indicative opening price and
 * volume.
 */
using System;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Data
{
    /// <summary>
    /// Base of the master table updates of an instrument: its id and the time of the update, with
    /// the values that mark a field as not set.
    /// </summary>
    public abstract class MTUpdateBase
    {
        /// <summary>
        /// A real value equal to one of these markers cannot be told apart from "not set".
        /// </summary>
        public const double PriceNotSet = -1e+28;
        public const uint VolumeNotSet = 0u;
        public const ulong OpenInterestNotSet = 0ul;
        public const uint TicksCountNotSet = 0u;
        public const int TimeNotSet = 0;
        /// <summary>No BATE byte: out of the byte range.</summary>
        public const uint BateNotSet = uint.MaxValue;

        protected MTUpdateBase(int instrumentId, DateTime utcDateTime)
        {
            InstrumentId = instrumentId;
            // The time is stored after TimeUtilities.Truncate, and Equals and GetHashCode compare
            // this stored value.
            UtcDateTime = TimeUtilities.Truncate(utcDateTime);
            // TradingDate starts invalid until it is set. DayOffset keeps its default, Today,
            // because Today is 0.
            TradingDate = QUAREVIAEpoch.INVALID_TIME;
        }

        protected MTUpdateBase(MTUpdateBase copy)
        {
            // Copies the stored, already truncated time without truncating it again.
            InstrumentId = copy.InstrumentId;
            UtcDateTime = copy.UtcDateTime;
            TradingDate = copy.TradingDate;
            DayOffset = copy.DayOffset;
        }

        public int InstrumentId { get; set; }

        public DateTime UtcDateTime { get; set; }

        public DateTime TradingDate { get; set; }

        /// <summary>The trading day the update is for.</summary>
        public DayOffsetType DayOffset { get; set; }

        public override string ToString()
        {
            return new ToStringUtility(typeof(MTUpdateBase))
                .Append("InstrumentId", InstrumentId)
                .Append("UtcDateTime", UtcDateTime.ToString("yyyy-MM-dd HH:mm:ss.fff"))
                .Append("TradingDate", TradingDate.ToString("yyyy-MM-dd HH:mm:ss.fff"))
                .Append("DayOffset", DayOffset)
                .ToString();
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
                return true;
            var other = obj as MTUpdateBase;
            // Every field the copy constructor copies takes part here, so a copy equals its
            // source.
            return other != null
                && InstrumentId == other.InstrumentId
                && UtcDateTime == other.UtcDateTime
                && TradingDate == other.TradingDate
                && DayOffset == other.DayOffset;
        }

        public override int GetHashCode()
        {
            // Uses only fields that Equals also compares, so equal updates always hash alike.
            return InstrumentId ^ UtcDateTime.GetHashCode();
        }
    }

    /// <summary>The trading day an update is for; Unknown is 255 so it fits a byte.</summary>
    public enum DayOffsetType
    {
        Today,
        Yesterday,
        TwoDaysAgo,
        Unknown = 255
    }

    /// <summary>An update that clears data of an instrument for a trading day.</summary>
    public sealed class ClearData : MTUpdateBase
    {
        [Flags]
        public enum ClearObjectType
        {
            Unknown = 0,
            Close = 1,
            Open = 2,
            Trade = 4,
            /// <summary>
            /// 71 is 1 + 2 + 4 + 64, so DataCleared needs Close, Open, Trade and bit 64 all set.
            /// Flags of 7 make the first three properties true but leave DataCleared false.
            /// </summary>
            ClearData = 71,
            ClearVIO = 128
        }

        private ClearObjectType _clearFlags;

        public ClearData(int instrumentId, DateTime utcDateTime)
            : base(instrumentId, utcDateTime)
        {
        }

        public void SetClearFlags(byte clearFlags)
        {
            // The byte is cast as is, so bits with no named member are kept and take part in
            // Equals.
            _clearFlags = (ClearObjectType)clearFlags;
        }

        public bool TradeCleared { get { return (_clearFlags & ClearObjectType.Trade) == ClearObjectType.Trade; } }
        public bool OpenCleared { get { return (_clearFlags & ClearObjectType.Open) == ClearObjectType.Open; } }
        public bool CloseCleared { get { return (_clearFlags & ClearObjectType.Close) == ClearObjectType.Close; } }
        public bool DataCleared { get { return (_clearFlags & ClearObjectType.ClearData) == ClearObjectType.ClearData; } }
        public bool VIOCleared { get { return (_clearFlags & ClearObjectType.ClearVIO) == ClearObjectType.ClearVIO; } }

        public override bool Equals(object obj)
        {
            var other = obj as ClearData;
            // base.Equals(obj) compares the shared fields, and the flags must also match.
            return other != null && base.Equals(obj) && _clearFlags == other._clearFlags;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode() ^ (int)_clearFlags;
        }

        public override string ToString()
        {
            return new ToStringUtility(typeof(ClearData)).AppendBase(base.ToString()).Append("ClearFlags", _clearFlags).ToString();
        }
    }

    /// <summary>Fields a master table update explicitly clears or sets, even to the not-set value.</summary>
    [Flags]
    public enum MtClearField
    {
        None = 0,
        Open = 1,
        High = 2,
        Low = 4,
        Close = 8,
        Settlement = 16,
        TimeOfSettlement = 32,
        TotalVolume = 64,
        LastTrade = 128,
        LastBid = 256,
        LastAsk = 512,
        LastDate = 1024,
        IndicativeOpenPrice = 2048,
        IndicativeOpenVolume = 4096,
        IndicativeOpenStatus = 8192
    }

    public static class MtClearFieldExtensions
    {
        /// <summary>True when every field of <paramref name="field"/> is in <paramref name="flags"/>.</summary>
        public static bool HasFlag(MtClearField flags, MtClearField field)
        {
            // This has no this parameter, so it is called as MtClearFieldExtensions.HasFlag(flags,
            // field). A field of None always gives true, and a field with several bits needs every
            // one of them.
            return (flags & field) == field;
        }
    }

    /// <summary>The indicative opening price and volume of an instrument.</summary>
    public sealed class IndicativeOpen
    {
        /// <summary>
        /// Applies TimeUtilities.Truncate to the time as MTUpdateBase does. All values are fixed
        /// here because the setters are private.
        /// </summary>
        public IndicativeOpen(int instrumentId, DateTime utcDateTime, double price, ulong volume, bool valid)
        {
            InstrumentId = instrumentId;
            UtcDateTime = TimeUtilities.Truncate(utcDateTime);
            Price = price;
            Volume = volume;
            Valid = valid;
        }

        public int InstrumentId { get; private set; }

        public DateTime UtcDateTime { get; private set; }

        public double Price { get; private set; }

        public ulong Volume { get; private set; }

        public bool Valid { get; private set; }

        public override string ToString()
        {
            return new ToStringUtility(typeof(IndicativeOpen))
                .Append("InstrumentId", InstrumentId)
                .Append("UtcDateTime", UtcDateTime.ToString("yyyy-MM-dd HH:mm:ss.fff"))
                .Append("Price", Price)
                .Append("Volume", Volume)
                .Append("Valid", Valid)
                .ToString();
        }
    }
}
