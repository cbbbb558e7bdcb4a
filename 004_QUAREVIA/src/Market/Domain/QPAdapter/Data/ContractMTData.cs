/*
 * Holds the latest contract-level figures for an instrument: last trade, bid, ask and settlement
 * prices, a price indicator, tick counts, open interest and volumes. These sit on top of the
 * shared update fields. Every field starts at a not-set marker from MTUpdateBase and changes only
 * through its setter or the copy constructor. ToString lists only fields that differ from their
 * marker. Equals compares every field exactly once the base fields match.
 */
using System;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;

namespace QUAREVIA.Market.Domain.QPAdapter.Data
{
    /// <summary>
    /// Market tracking data of a contract.
    /// </summary>
    public sealed class ContractMTData : MTUpdateBase
    {
        /// <summary>
        /// Prices start at PriceNotSet, while counts and volumes start at zero-valued markers, so a
        /// real zero volume or tick count cannot be told apart from an unset one.
        /// </summary>
        private double _lastTrade = PriceNotSet;
        private double _lastBid = PriceNotSet;
        private double _lastAsk = PriceNotSet;
        private double _lastSettlement = PriceNotSet;
        /// <summary>
        /// Undefined is the unset state, and ToString omits it.
        /// </summary>
        private Bate _lastPriceIndicator = Bate.Undefined;
        private uint _upTicks = TicksCountNotSet;
        private uint _downTicks = TicksCountNotSet;
        private ulong _yesterdayOpenInterest = OpenInterestNotSet;
        private ulong _yesterdayDailyVolume = VolumeNotSet;
        private ulong _dailyVolume = VolumeNotSet;

        public ContractMTData(int instrumentId, DateTime utcDateTime)
            : base(instrumentId, utcDateTime)
        {
        }

        public ContractMTData(int instrumentId, DateTime utcDateTime, DayOffsetType dot)
            : base(instrumentId, utcDateTime, dot)
        {
        }

        /// <summary>
        /// Copies all ten of its own fields after the base copy, so a copy compares equal to its
        /// source.
        /// </summary>
        public ContractMTData(ContractMTData copy)
            : base(copy)
        {
            _lastTrade = copy._lastTrade;
            _lastAsk = copy._lastAsk;
            _lastBid = copy._lastBid;
            _lastPriceIndicator = copy._lastPriceIndicator;
            _upTicks = copy._upTicks;
            _downTicks = copy._downTicks;
            _dailyVolume = copy._dailyVolume;
            _lastSettlement = copy._lastSettlement;
            _yesterdayDailyVolume = copy._yesterdayDailyVolume;
            _yesterdayOpenInterest = copy._yesterdayOpenInterest;
        }

        /// <summary>
        /// Appends only fields that hold something other than their marker, so a freshly built
        /// instance prints just the base fields.
        /// </summary>
        public override string ToString()
        {
            ToStringUtility builder = new ToStringUtility(typeof(ContractMTData)).AppendBase(base.ToString());
            if (_lastPriceIndicator != Bate.Undefined)
            {
                builder.Append("LastPriceIndicator", _lastPriceIndicator);
            }
            if (_lastTrade != PriceNotSet)
            {
                builder.Append("LastTrade", _lastTrade);
            }
            if (_lastBid != PriceNotSet)
            {
                builder.Append("LastBid", _lastBid);
            }
            if (_lastAsk != PriceNotSet)
            {
                builder.Append("LastAsk", _lastAsk);
            }
            if (_lastSettlement != PriceNotSet)
            {
                builder.Append("LastSettlement", _lastSettlement);
            }
            if (_dailyVolume != VolumeNotSet)
            {
                builder.Append("DailyVolume", _dailyVolume);
            }
            if (_upTicks != TicksCountNotSet)
            {
                builder.Append("UpTicks", _upTicks);
            }
            if (_downTicks != TicksCountNotSet)
            {
                builder.Append("DownTicks", _downTicks);
            }
            if (_yesterdayOpenInterest != OpenInterestNotSet)
            {
                builder.Append("YesterdayOpenInterest", _yesterdayOpenInterest);
            }
            if (_yesterdayDailyVolume != VolumeNotSet)
            {
                builder.Append("YesterdayDailyVolume", _yesterdayDailyVolume);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Base fields are checked first. Prices are then compared with == rather than
        /// DoubleUtility.Compare, so two prices differing in the last bit make the updates unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!base.Equals(obj))
            {
                return false;
            }
            ContractMTData other = obj as ContractMTData;
            return other != null
                && _lastTrade == other._lastTrade
                && _lastBid == other._lastBid
                && _lastAsk == other._lastAsk
                && _lastPriceIndicator == other._lastPriceIndicator
                && _lastSettlement == other._lastSettlement
                && _upTicks == other._upTicks
                && _downTicks == other._downTicks
                && _yesterdayOpenInterest == other._yesterdayOpenInterest
                && _yesterdayDailyVolume == other._yesterdayDailyVolume
                && _dailyVolume == other._dailyVolume;
        }

        /// <summary>
        /// Setting PriceNotSet here makes the field count as unset again for ToString.
        /// </summary>
        public double LastTrade
        {
            get { return _lastTrade; }
            set { _lastTrade = value; }
        }

        public double LastBid
        {
            get { return _lastBid; }
            set { _lastBid = value; }
        }

        public double LastAsk
        {
            get { return _lastAsk; }
            set { _lastAsk = value; }
        }

        public Bate LastPriceIndicator
        {
            get { return _lastPriceIndicator; }
            set { _lastPriceIndicator = value; }
        }

        public double LastSettlement
        {
            get { return _lastSettlement; }
            set { _lastSettlement = value; }
        }

        public uint UpTicks
        {
            get { return _upTicks; }
            set { _upTicks = value; }
        }

        public uint DownTicks
        {
            get { return _downTicks; }
            set { _downTicks = value; }
        }

        /// <summary>
        /// Zero is the unset value, so a value of 0 is left out of ToString.
        /// </summary>
        public ulong YesterdayOpenInterest
        {
            get { return _yesterdayOpenInterest; }
            set { _yesterdayOpenInterest = value; }
        }

        public ulong YesterdayDailyVolume
        {
            get { return _yesterdayDailyVolume; }
            set { _yesterdayDailyVolume = value; }
        }

        /// <summary>
        /// Same rule as the other volumes: 0 means unset.
        /// </summary>
        public ulong DailyVolume
        {
            get { return _dailyVolume; }
            set { _dailyVolume = value; }
        }
    }
}
