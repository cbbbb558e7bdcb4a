using System;
using QUAREVIA.Framework.Core.Utility;

namespace QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Data
{
    /// <summary>
    /// A master table update of the session values of an instrument (open, high, low, close,
    /// settlement, volume); a field that is not set keeps the not-set value unless the update
    /// clears it explicitly.
    /// </summary>
    public sealed class SessionMTData : MTUpdateBase
    {
        public SessionMTData(int instrumentId, DateTime utcDateTime)
            : base(instrumentId, utcDateTime)
        {
            Open = PriceNotSet;
            High = PriceNotSet;
            Low = PriceNotSet;
            Close = PriceNotSet;
            Settlement = PriceNotSet;
            TimeOfSettlement = TimeNotSet;
            DailyVolume = VolumeNotSet;
            ExplicitUpdateFlags = MtClearField.None;
        }

        public double Open { get; set; }
        public double High { get; set; }
        public double Low { get; set; }
        public double Close { get; set; }
        public double Settlement { get; set; }

        /// <summary>Minutes of the line time of the settlement; TimeNotSet when none.</summary>
        public int TimeOfSettlement { get; set; }

        public uint DailyVolume { get; set; }

        public MtClearField ExplicitUpdateFlags { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as SessionMTData;
            return other != null && base.Equals(obj)
                && Open.Equals(other.Open) && High.Equals(other.High) && Low.Equals(other.Low) && Close.Equals(other.Close)
                && Settlement.Equals(other.Settlement) && TimeOfSettlement == other.TimeOfSettlement
                && DailyVolume == other.DailyVolume && ExplicitUpdateFlags == other.ExplicitUpdateFlags;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return new ToStringUtility(typeof(SessionMTData)).AppendBase(base.ToString())
                .Append("Open", Open).Append("High", High).Append("Low", Low).Append("Close", Close)
                .Append("Settlement", Settlement).Append("TimeOfSettlement", TimeOfSettlement)
                .Append("DailyVolume", DailyVolume).Append("ExplicitUpdateFlags", ExplicitUpdateFlags)
                .ToString();
        }
    }
}
