/*
 * Holds one instrument's depth-of-market quote as a bid book and an ask book, with a message
 * sequence and snapshot, partial and book-changed flags. Clone rebuilds the quote around cloned
 * books.
 */
using System;
using QUAREVIA.Market.Domain.Data.Quote;
using QUAREVIA.Market.Domain.Data.Basic;

namespace QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Data
{
    public sealed class DomQuote : QuoteBase
    {
        public PriceVolumeList Bids { get; set; }

        public PriceVolumeList Asks { get; set; }

        public int MessageSequence { get; set; }

        public bool IsSnapshot;

        public bool IsPartial { get; set; }

        public bool IsPriceBookChanged { get; set; }

        public DomQuote(DateTime utcDateTime, int instrumentId) : base(utcDateTime, instrumentId)
        {
            Bids = new PriceVolumeList(false);
            // The first constructor starts with two new empty books, passing false to the bid list
            // and true to the ask list.
            Asks = new PriceVolumeList(true);
        }

        /// <summary>
        /// Stores the given book instances as they are, without copying; either may be null.
        /// </summary>
        public DomQuote(DateTime utcDateTime, int instrumentId, PriceVolumeList bids, PriceVolumeList asks) : base(utcDateTime, instrumentId)
        {
            Bids = bids;
            Asks = asks;
        }

        /// <summary>A copy with copies of both books.</summary>
        protected override object Clone()
        {
            // A null book stays null in the copy; the sequence number and all three flags are set
            // through the object initializer.
            return new DomQuote(UtcDateTime, InstrumentId,
                Bids == null ? null : (PriceVolumeList)Bids.Clone(),
                Asks == null ? null : (PriceVolumeList)Asks.Clone())
            {
                MessageSequence = MessageSequence,
                IsSnapshot = IsSnapshot,
                IsPartial = IsPartial,
                IsPriceBookChanged = IsPriceBookChanged
            };
        }
    }
}
