/*
 * Fixed hub names for identity, committed and projected flow and valuation, orders, stock quotes,
 * trade ticks, offer book and partners; each constant's string equals its own identifier.
 */
namespace Modal.API.Commands
{
    public static class VHubTypes
    {
        public const string Identity = "Identity";

        public const string CommittedFlow = "CommittedFlow";
        public const string ProjectedFlow = "ProjectedFlow";
        public const string CommittedValuation = "CommittedValuation";
        public const string ProjectedValuation = "ProjectedValuation";
        public const string Order = "Order";
        public const string StockQuote = "StockQuote";
        public const string TradeTick = "TradeTick";
        public const string OfferBook = "OfferBook";
        public const string Partners = "Partners";
    }
}
