/*
 * Builds one QuoteToken per symbol out of separate state subscriptions, one for each quote member.
 * ConfigureSupport registers the members. GetPath places each member at
 * Quote/channel/symbol/member, except WorkingPrice, which lives at Price/channel/symbol. GetKey
 * reads the symbol back from a token path. GetNew seeds an empty token for a newly seen symbol.
 * Create is how a ready instance is obtained: the constructor only stores arguments, and Create
 * then awaits Setup so that subscriptions are opened before the instance is returned.
 */
using Modal.API.Commands.Models;
using Modal.OMS.Enums;
using Modal.OMS.Models;
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using V.DB;
using V.DB.PubSub;

namespace Modal.API.Commands.Util
{
    public class QuoteMemberSubscription : SubMemberSubscription<string, QuoteToken>
    {
        internal QuoteMemberSubscription(IVClient baseClient, Func<string[], QuoteToken, Task> dataHandler, Type[] types, string channel, string symbol) : base(baseClient, dataHandler, types, channel, symbol)
        {
        }

        internal static async Task<QuoteMemberSubscription> Create(IVClient baseClient, Func<string[], QuoteToken, Task> dataHandler, Type[] types, string channel, string symbol)
        {
            var quoteSub = new QuoteMemberSubscription(baseClient, dataHandler, types, channel, symbol);
            await quoteSub.Setup();
            return quoteSub;
        }

        protected override void ConfigureSupport()
        {
            // Registrations are keyed by the member's value type. Setup subscribes only to those
            // whose type appears in the Types array passed in.
            AddSupport<AskOfferStats>(token => token.Ask);
            AddSupport<AskOfferStats>(token => token.Ask);
            AddSupport<BidOfferStats>(token => token.Bid);
            AddSupport<ClosingPrice>(token => token.Closing);
            AddSupport<QuoteOpenInterest>(token => token.OpenInterest);
            AddSupport<ImmutableDictionary<string, PriceBand>>(token => token.PriceBands);
            AddSupport<LowVolumeStats>(token => token.VolumeLow);
            AddSupport<HighVolumeStats> (token => token.VolumeHigh);
            AddSupport<QuoteVolume>(token => token.Volume);
            AddSupport<Trade>(token => token.LastTrade);
            AddSupport<VWAPPrice>(token => token.VWAP);
            AddSupport<LowPrice>(token => token.Low);
            AddSupport<HighPrice>(token => token.High);
            AddSupport<PreviousClosingPrice>(token => token.PreviousClosing);
            AddSupport<TheoreticalOpening>(token => token.TheoreticalOpening);
            AddSupport<OpeningPrice>(token => token.Opening);
            AddSupport<AuctionInbalance>(token => token.Auction);
            AddSupport<QuoteStatus>(token => token.Status);
            AddSupport<QuoteSettlement>(token => token.Settlement);
            AddSupport<StockTypes>(token => token.StockType);
            // WorkingPrice is the member that GetPath sends to the Price path and not to the Quote
            // path.
            AddSupport<double>(token => token.WorkingPrice);
        }

        protected override string[] GetPath(string propName, params string[] keys)
        {
            if (keys.Length < 2)
            {
                // Pads missing keys with wildcards. For example, ["ch"] becomes ["ch", "*"], and
                // an empty array becomes ["*", "*"].
                keys = keys.Concat(Enumerable.Repeat("*", 2 - keys.Length)).ToArray();
            }

            if (propName == nameof(QuoteToken.WorkingPrice))
            {
                return new[] { "Price", keys[0], keys[1] };
            }
            return new[] { "Quote", keys[0], keys[1], propName };
        }

        protected override string GetKey(string[] path)
        {
            // Index 2 holds the symbol in both layouts, Quote/ch/SYM/member and Price/ch/SYM.
            return path[2];
        }

        protected override QuoteToken GetNew(string key)
        {
            // Only Symbol is set here. Other members stay unset until an update for that member
            // arrives.
            return new QuoteToken { Symbol = key };
        }
    }
}
