/*
 * Order book messages. A BookUpdate carries one side's changed price levels and a PriceOffer is a
 * single dated offer. The two empty reset classes carry no data, so their type alone is the
 * message.
 */
using System;
using Modal.OMS.Enums;

namespace Modal.OMS.Models
{
    public class BookUpdate
    {
        public OfferSides Side { get; set; }
        public PriceLevel[] AffectedPrices { get; set; }
    }

    public class PriceLevel
    {
        public double Price { get; set; }
        public long Qty { get; set; }
    }

    public class PriceOffer
    {
        public DateTime EntryDate { get; set; }
        public double Price { get; set; }
        public long Qty { get; set; }
        public OfferSides Side { get; set; }
    }

    /// <summary>Clears one symbol's book.</summary>
    public class BookReset { }

    /// <summary>Clears every book of a channel.</summary>
    public class BookChannelReset { }
}
