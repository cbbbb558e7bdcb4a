/*
 * Holds one market-data update for a single instrument: last bid, ask and trade prices with their
 * sizes and time tags, tick counts, current and previous daily volume and open interest,
 * indicative open values and explicit update flags. The first constructor marks every
 * sentinel-backed field as not set, using the NotSet values inherited from MTUpdateBase. The copy
 * constructor duplicates every field. ToString prints only fields that differ from their sentinel,
 * and Equals compares every field after the base comparison. A property added here must also be
 * added to the copy constructor, ToString and Equals, or copies and comparisons will silently drop
 * it.
 */
using System;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Framework.Domain.Data;

namespace QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Data
{
    /// <summary>
    /// The instrument id and UTC time go to the base constructor, which is also where the NotSet
    /// sentinels used throughout this class come from.
    /// </summary>
    public sealed class ContractMTData : MTUpdateBase
    {
        /// <summary>
        /// Every numeric field starts at its not-set sentinel so ToString can skip absent values,
        /// while a real zero price or volume is still printed. The three size properties are not
        /// assigned and stay null, IndicativeOpenStatus stays false, and ExplicitUpdateFlags starts
        /// as MtClearField.None.
        /// </summary>
        public ContractMTData(int instrumentId, DateTime utcDateTime) : base(instrumentId, utcDateTime)
        {
            IndicativeOpenVolume = VolumeNotSet;
            IndicativeOpenPrice = PriceNotSet;
            BidAskTime = TimeNotSet;
            TradeTime = TimeNotSet;
			BATe = BateNotSet;
            DailyVolume = VolumeNotSet;
            YesterdayDailyVolume = VolumeNotSet;
			DownTicks = TicksCountNotSet;
			UpTicks = TicksCountNotSet;
            LastAsk = PriceNotSet;
            LastBid = PriceNotSet;
            LastTrade = PriceNotSet;
            OpenInterest = OpenInterestNotSet;
            YesterdayOpenInterest = OpenInterestNotSet;
            ExplicitUpdateFlags = MtClearField.None;
        }
        /// <summary>
        /// base(copy) copies the base part first. Each property declared in this class is then
        /// copied one by one, including the nullable sizes and the flags the other constructor
        /// leaves at their defaults.
        /// </summary>
        public ContractMTData(ContractMTData copy) : base(copy)
        {
            LastTrade = copy.LastTrade;
            LastAsk = copy.LastAsk;
            LastBid = copy.LastBid;
            UpTicks = copy.UpTicks;
            DownTicks = copy.DownTicks;
            DailyVolume = copy.DailyVolume;
            YesterdayDailyVolume = copy.YesterdayDailyVolume;
		    YesterdayOpenInterest = copy.YesterdayOpenInterest;
            OpenInterest = copy.OpenInterest;
		    BATe = copy.BATe;
            LastBidSize = copy.LastBidSize;
            LastAskSize = copy.LastAskSize;
		    LastTradeSize = copy.LastTradeSize;
		    BidAskTime = copy.BidAskTime;
		    TradeTime = copy.TradeTime;
            IndicativeOpenStatus = copy.IndicativeOpenStatus;
            IndicativeOpenPrice = copy.IndicativeOpenPrice;
            IndicativeOpenVolume = copy.IndicativeOpenVolume;
            ExplicitUpdateFlags = copy.ExplicitUpdateFlags;
        }
        public override string ToString()
        {
            // The output begins with the base class's text, and each field below is appended only
            // when it holds a real value.
            ToStringUtility stringUtility = new ToStringUtility(typeof(ContractMTData)).AppendBase(base.ToString());
            if (LastTrade != PriceNotSet)
            {
                stringUtility.Append("LastTrade", LastTrade);
            }
            if (LastBid != PriceNotSet)
            {
                stringUtility.Append("LastBid", LastBid);
            }
            if (LastAsk != PriceNotSet)
            {
                stringUtility.Append("LastAsk", LastAsk);
            }
            if (DailyVolume != VolumeNotSet) 
            {
                stringUtility.Append("DailyVolume", DailyVolume);
            }
            if (UpTicks != TicksCountNotSet)
            {
                stringUtility.Append("UpTicks", UpTicks);
            }
            if (DownTicks != TicksCountNotSet)
            {
                stringUtility.Append("DownTicks", DownTicks);
            }
            if (YesterdayOpenInterest != OpenInterestNotSet)
            {
                stringUtility.Append("YesterdayOpenInterest", YesterdayOpenInterest);
            }
            if (YesterdayDailyVolume != VolumeNotSet)
            {
                stringUtility.Append("YesterdayDailyVolume", YesterdayDailyVolume);
            }
            if (OpenInterest != OpenInterestNotSet)
            {
                stringUtility.Append("OpenInterest", OpenInterest);
            }
            if (BATe != BateNotSet)
            {
                stringUtility.Append("Bate", BATe);
            }
            // Sizes use null, not a sentinel, to mean not set, so the checks here compare against
            // null.
            if (LastBidSize != null)
            {
                stringUtility.Append("LastBidSize", LastBidSize);
            }
            if (LastAskSize != null)
            {
                stringUtility.Append("LastAskSize", LastAskSize);
            }
            if (LastTradeSize != null)
            {
                stringUtility.Append("LastTradeSize", LastTradeSize);
            }
            // Time tags are ints compared with TimeNotSet, not DateTime values.
            if (BidAskTime != TimeNotSet)
            {
                stringUtility.Append("BidAskTime", BidAskTime);
            }
            if (TradeTime != TimeNotSet)
            {
                stringUtility.Append("TradeTime", TradeTime);
            }
            // IndicativeOpenStatus has no not-set state, so it is always printed: true as Active
            // and false, including on a freshly constructed update, as Expired.
            stringUtility.Append("IndicativeOpenStatus", IndicativeOpenStatus ? "Active" : "Expired");
            if (IndicativeOpenPrice != PriceNotSet)
            {
                stringUtility.Append("IndicativeOpenPrice", IndicativeOpenPrice);
            }
            if (IndicativeOpenVolume != VolumeNotSet)
            {
                stringUtility.Append("IndicativeOpenVolume", IndicativeOpenVolume);
            }
            if (ExplicitUpdateFlags != MtClearField.None)
            {
                stringUtility.Append("ExplicitUpdateFlags", ExplicitUpdateFlags);
            }
            return stringUtility.ToString();
        }
        public override bool Equals(object obj)
        {
            // The base comparison runs first, so updates whose base parts differ are unequal
            // without checking any field here.
            if (!base.Equals(obj))
            {
                return false;
            }            
            // A null argument, or one that is not a ContractMTData, gives null here and falls
            // through to false.
            ContractMTData other = obj as ContractMTData;
            if (other != null)
            {
                // Sentinels are compared like any other value, so two updates that both lack a
                // field are equal on it. Two null sizes compare equal because lifted == on int?
                // treats null == null as true. Prices are compared as exact doubles.
                if (LastTrade == other.LastTrade &&
                    LastBid == other.LastBid &&
                    LastAsk == other.LastAsk &&
                    UpTicks == other.UpTicks &&
                    DownTicks == other.DownTicks &&
                    YesterdayOpenInterest == other.YesterdayOpenInterest &&
                    YesterdayDailyVolume == other.YesterdayDailyVolume &&
                    DailyVolume == other.DailyVolume &&
                    OpenInterest == other.OpenInterest &&
                    BATe == other.BATe &&
                    LastBidSize == other.LastBidSize &&
                    LastAskSize == other.LastAskSize &&
                    LastTradeSize == other.LastTradeSize &&
                    BidAskTime == other.BidAskTime &&
                    TradeTime == other.TradeTime &&
                    IndicativeOpenStatus == other.IndicativeOpenStatus &&
                    IndicativeOpenPrice == other.IndicativeOpenPrice &&
                    IndicativeOpenVolume == other.IndicativeOpenVolume &&
                    ExplicitUpdateFlags == other.ExplicitUpdateFlags)
                {
                    return true;
                }
            }
            return false;
        }

        #region Properties
        /// <summary>
        /// Last traded price
        /// </summary>
        public double LastTrade { get; set; }

        /// <summary>
        /// Last bid price
        /// </summary>
        public double LastBid { get; set; }
 
        /// <summary>
        /// Last ask price
        /// </summary>
        public double LastAsk { get; set; }

        /// <summary>
        /// Total number of upticks
        /// </summary>
        public uint UpTicks { get; set; }

        /// <summary>
        /// Total number of downticks
        /// </summary>
        public uint DownTicks { get; set; }

        /// <summary>
        /// Settlement day price volume (what day close means). Number of contracts that changed hands between midnight of that day and Calendar.statementDate 7AM CDT
        /// </summary>
        public uint YesterdayDailyVolume { get; set; }

        /// <summary>
        /// Number of contracts that changed hands between Monday&quot;s Calendar.statementDate 7AM CDT to 10AM _ GMT (Irish) on Tuesday (over the weekend)
        /// </summary>
        public uint DailyVolume { get; set; }
        /// <summary>
        /// Best available total entered bid ask size
        /// </summary>
        public uint BATe { get; set; }

        /// <summary>
        /// Last bid size
        /// </summary>
        public int? LastBidSize { get; set; }

        /// <summary>
        /// Last ask size
        /// </summary>
        public int? LastAskSize { get; set; }

        /// <summary>
        /// Last traded size
        /// </summary>
        public int? LastTradeSize { get; set; }

        /// <summary>
        /// Time tag for last bid and ask prices in UTC Timestamp
        /// </summary>
        public int BidAskTime { get; set; }

        /// <summary>
        /// Time tag for last trade in UTC Timestamp
        /// </summary>
        public int TradeTime { get; set; }

        /// <summary>
        /// Whether this value represents an "active" or "expired" indicative open price and volume
        /// </summary>
        public bool IndicativeOpenStatus { get; set; }

        /// <summary>
        /// Uses PriceNotSet as its absent value, like the last prices, and is printed only when
        /// set.
        /// </summary>
        public double IndicativeOpenPrice { get; set; }

        /// <summary>
        /// Uses VolumeNotSet as its absent value, the same sentinel as the daily volumes.
        /// </summary>
        public uint IndicativeOpenVolume { get; set; }

        /// <summary>
        /// Both open-interest fields are 64-bit and use OpenInterestNotSet, unlike the 32-bit
        /// volumes.
        /// </summary>
        public ulong OpenInterest { get; set; }

        public ulong YesterdayOpenInterest { get; set; }
        
		/// <summary>
		/// Starts as MtClearField.None and appears in ToString only when it differs from that.
		/// </summary>
		public MtClearField ExplicitUpdateFlags { get; set; }
        #endregion
    }
}
