/*
 * Client-side quote model for one symbol, with one property per separately pushed part. Unlike the
 * OMS Quote, it carries no channel, stock type or volume extremes, and it keeps price bands in a
 * mutable Dictionary.
 */
using System.Collections.Generic;

namespace Modal.OpenApi.Models
{
    /// <summary>
    /// 報價資訊: 每個部分可各自推播，未有資料的部分為 null
    /// </summary>
    public class Quote
    {
        public string Symbol { get; set; }

        public QuoteStatus Status { get; set; }

        public QuoteOpenInterest OpenInterest { get; set; }

        public QuoteSettlement Settlement { get; set; }

        public Trade LastTrade { get; set; }

        public TheoreticalOpening TheoreticalOpening { get; set; }

        public OpeningPrice Opening { get; set; }

        public QuoteVolume Volume { get; set; }

        public HighPrice High { get; set; }

        public LowPrice Low { get; set; }

        public VWAPPrice VWAP { get; set; }

        public AuctionInbalance Auction { get; set; }

        public ClosingPrice Closing { get; set; }

        public AskOfferStats Ask { get; set; }

        public BidOfferStats Bid { get; set; }

        /// <summary>
        /// Maps band names to bands in a mutable Dictionary, so entries can be changed in place.
        /// </summary>
        public Dictionary<string, PriceBand> PriceBands { get; set; }

        public PreviousClosingPrice PreviousClosing { get; set; }
    }
}
