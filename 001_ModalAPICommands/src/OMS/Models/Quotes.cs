/*
 * Quote model for one symbol, split into small typed parts so that each part can be sent and
 * stored on its own. Most parts derive from QuotePrice and add at most a quantity or a time. The
 * many empty subclasses exist so that the type, not a field, tells which price a value is. Stock
 * pairs a symbol with its kind and its closing price.
 */
using System;
using System.Collections.Immutable;
using Modal.OMS.Enums;

namespace Modal.OMS.Models
{
    /// <summary>
    /// A stock's quote; each part is also published on its own under the member's name.
    /// </summary>
    public class Quote
    {
        public string Channel { get; set; }
        public string Symbol { get; set; }
        public StockTypes StockType { get; set; }
        public QuoteStatus Status { get; set; }
        public AskOfferStats Ask { get; set; }
        public BidOfferStats Bid { get; set; }
        public Trade LastTrade { get; set; }
        public TheoreticalOpening TheoreticalOpening { get; set; }
        public OpeningPrice Opening { get; set; }
        public PreviousClosingPrice PreviousClosing { get; set; }
        public ClosingPrice Closing { get; set; }
        public HighPrice High { get; set; }
        public LowPrice Low { get; set; }
        public VWAPPrice VWAP { get; set; }
        public AuctionInbalance Auction { get; set; }
        /// <summary>
        /// Maps band names to low and high limits. Because the dictionary is immutable, a band set
        /// is replaced as a whole: adding a band yields a new dictionary and leaves this one
        /// unchanged.
        /// </summary>
        public ImmutableDictionary<string, PriceBand> PriceBands { get; set; }
        public QuoteVolume Volume { get; set; }
        public LowVolumeStats VolumeLow { get; set; }
        public HighVolumeStats VolumeHigh { get; set; }
        public QuoteOpenInterest OpenInterest { get; set; }
        public QuoteSettlement Settlement { get; set; }
    }

    public class Stock
    {
        public string Channel { get; set; }
        public string Symbol { get; set; }
        public StockTypes Type { get; set; }
        /// <summary>
        /// The property is typed as the base QuotePrice, so it accepts any price subclass, not only
        /// ClosingPrice.
        /// </summary>
        public QuotePrice ClosingPrice { get; set; }
    }

    public class QuotePrice
    {
        public double Price { get; set; }
    }

    public class ClosingPrice : QuotePrice { }
    public class PreviousClosingPrice : QuotePrice { }
    public class HighPrice : QuotePrice { }
    public class LowPrice : QuotePrice { }
    public class VWAPPrice : QuotePrice { }
    public class OpeningPrice : QuotePrice { }

    public class TheoreticalOpening : QuotePrice
    {
        public long Qty { get; set; }
    }

    public class Trade : QuotePrice
    {
        public long Qty { get; set; }
        public DateTime Time { get; set; }
    }

    /// <summary>
    /// Adds a quantity to the price. The Ask and Bid subclasses below mark the side by their type
    /// only.
    /// </summary>
    public class OfferStats : QuotePrice
    {
        public long Qty { get; set; }
    }

    public class AskOfferStats : OfferStats { }
    public class BidOfferStats : OfferStats { }

    public class QuoteStatus
    {
        public string Phase { get; set; }
    }

    public class QuoteVolume
    {
        public long Qty { get; set; }
        public double Financial { get; set; }
    }

    public class LowVolumeStats : QuoteVolume { }
    public class HighVolumeStats : QuoteVolume { }

    public class QuoteOpenInterest
    {
        public long Qty { get; set; }
    }

    /// <summary>
    /// Keeps the previous and the current settlement price side by side; either one may be null
    /// while it is unset.
    /// </summary>
    public class QuoteSettlement
    {
        public QuotePrice Previous { get; set; }
        public QuotePrice Current { get; set; }
    }

    public class PriceBand
    {
        public double Low { get; set; }
        public double High { get; set; }
    }

    public class AuctionInbalance
    {
        public long Qty { get; set; }
        public OfferSides Side { get; set; }
    }
}
