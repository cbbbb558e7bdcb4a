/*
 * Holds one quote's market data for a channel and symbol, with each part wrapped in its own Token,
 * and derives prices from those parts. Unwrap calls Unwrap on every part at once.
 * ResolveWorkingPrice and ClosingPrice read the parts' Value fields, try their sources in a fixed
 * order, and give 0 when no source has a nonzero price.
 */
using Modal.OMS.Enums;
using Modal.OMS.Models;
using System.Collections.Immutable;
using V.DB;
namespace Modal.API.Commands.Models
{
    public class QuoteToken
    {
        public string Channel { get; set; }

        public string Symbol { get; set; }

        public Token<StockTypes> StockType { get; set; }

        public Token<AskOfferStats> Ask { get; set; }

        public Token<BidOfferStats> Bid { get; set; }

        public Token<ClosingPrice> Closing { get; set; }

        public Token<QuoteOpenInterest> OpenInterest{ get; set; }

        public Token<ImmutableDictionary<string, PriceBand>> PriceBands { get; set; }

        public Token<LowVolumeStats> VolumeLow { get; set; }

        public Token<HighVolumeStats> VolumeHigh { get; set; }

        public Token<QuoteVolume> Volume { get; set; }

        public Token<Trade> LastTrade { get; set; }

        public Token<VWAPPrice> VWAP { get; set; }

        public Token<LowPrice> Low { get; set; }

        public Token<HighPrice> High { get; set; }

        public Token<PreviousClosingPrice> PreviousClosing { get; set; }

        public Token<TheoreticalOpening> TheoreticalOpening { get; set; }

        public Token<OpeningPrice> Opening { get; set; }

        public Token<AuctionInbalance> Auction { get; set; }

        public Token<QuoteStatus> Status { get; set; }

        public Token<QuoteSettlement> Settlement { get; set; }

        public Token<double> WorkingPrice { get; set; }



        /// <summary>
        /// Every Token property must be non-null here, because each one is dereferenced without a
        /// check. A single null part raises NullReferenceException, and the parts listed after it
        /// are not unwrapped.
        /// </summary>
        public void Unwrap()
        {
            Settlement.Unwrap();
            TheoreticalOpening.Unwrap();
            Opening.Unwrap();
            Auction.Unwrap();
            Status.Unwrap();
            Ask.Unwrap();
            Bid.Unwrap();
            Closing.Unwrap();
            OpenInterest.Unwrap();
            PriceBands.Unwrap();
            VolumeLow.Unwrap();
            VolumeHigh.Unwrap();
            Volume.Unwrap();
            LastTrade.Unwrap();
            VWAP.Unwrap();
            Low.Unwrap();
            High.Unwrap();
            PreviousClosing.Unwrap();
            StockType.Unwrap();
            WorkingPrice.Unwrap();
        }

        /// <summary>
        /// A nonzero WorkingPrice is returned at once. Otherwise the sources are tried in this
        /// order until one is nonzero: last trade, previous close, close, previous settlement, then
        /// current settlement.
        /// </summary>
        public double ResolveWorkingPrice()
        {
            double price = WorkingPrice.Value;
            if (price != 0)
                return price;

            // A missing token value counts as 0 through ?. and ??. For example, WorkingPrice 0, no
            // last trade, PreviousClosing 0 and Closing 12.5 gives 12.5, while all sources missing
            // gives 0.
            price = LastTrade.Value?.Price ?? 0;
            if (price == 0)
            {
                price = PreviousClosing.Value?.Price ?? 0;
                if (price == 0)
                    price = Closing.Value?.Price ?? 0;

                if (price == 0)
                    price = Settlement.Value?.Previous?.Price ?? 0;

                if (price == 0)
                    price = Settlement.Value?.Current?.Price ?? 0;

            }
            return price;
        }

        /// <summary>
        /// Tries Closing first and falls back to PreviousClosing, which is the reverse of the order
        /// in ResolveWorkingPrice; gives 0 when neither has a price.
        /// </summary>
        public double ClosingPrice 
        {
            get 
            {
                double price = Closing.Value?.Price ?? 0;
                if (price == 0)
                    price = PreviousClosing.Value?.Price ?? 0;
                return price;
            }
        }
    }
}
