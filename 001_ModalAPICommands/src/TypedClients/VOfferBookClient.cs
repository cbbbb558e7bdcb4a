/*
 * Publishes and follows an order book for each symbol. Update, Reset and ChannelReset events go
 * out as pulses on BaseClient. Price levels are stored as PriceOffer state on StateClient under
 * channel/symbol/Prices/side/price. StateClient may be a different client from the pulse client.
 * Subscribers can follow either the event pulses or the price-level state. Wildcards come from
 * ToKey when an argument is left empty.
 */
using System;
using System.Threading.Tasks;
using V.DB;
using V.DB.PubSub;
using Modal.OMS.Models;
using Modal.OMS.Enums;

namespace Modal.API.Commands.TypedClients
{
    public class VOfferBookClient : VTypedClient
        , IVValueSubscriberClient<BookUpdate, string>
        , IVValueSubscriberClient<BookReset, string>
        , IVValueSubscriberClient<BookChannelReset>
    {
        const string Prices = nameof(Prices);

        public VOfferBookClient(
            IVClient pulseClient,
            string publishChannel = null,
            string subscribeChannel = null
        ) : this(pulseClient, null, publishChannel, subscribeChannel)
        {
        }


        public VOfferBookClient(
            IVClient pulseClient,
            IVClient stateClient = null,
            string publishChannel = null,
            string subscribeChannel = null
        ) : base(pulseClient, publishChannel, subscribeChannel)
        {
            // With no separate state client, state and pulses share one connection.
            StateClient = stateClient ?? pulseClient;
        }

        public override VHubType Type => VHubType.OfferBook;

        public IVClient StateClient { get; }


        public void ChannelReset()
        {
            // The payload is the default value; the event only signals that the whole channel was
            // reset.
            BaseClient.Pulse<BookChannelReset>(default, "ChannelReset", PublishChannel);
        }

        public void Update(string symbol, string pricePrecision, BookUpdate part)
        {
            // The pulse goes out first. When AffectedPrices is null, only the pulse is sent and no
            // state is written.
            BaseClient.Pulse<BookUpdate>(part, "Update", PublishChannel, symbol);
            if (part.AffectedPrices == null)
            {
                return;
            }
            for (int ix = 0; ix < part.AffectedPrices.Length; ++ix)
            {
                var poffer = new PriceOffer
                {
                    EntryDate = DateTime.UtcNow,
                    Price = part.AffectedPrices[ix].Price,
                    Qty = part.AffectedPrices[ix].Qty,
                    Side = part.Side
                };

                // The price, formatted with pricePrecision, is the last key segment. A level seen
                // again in a later update overwrites its earlier state, and EntryDate records the
                // write time in UTC. For example, if pricePrecision is "F2", a price of 10.5
                // becomes the key "10.50".
                StateClient.State<PriceOffer>(poffer, PublishChannel, symbol, Prices, part.Side.ToString(), part.AffectedPrices[ix].Price.ToString(pricePrecision));
            }
        }

        public void BookReset(string symbol, BookReset reset)
        {
            BaseClient.Pulse<BookReset>(reset, "Reset", PublishChannel, symbol);
            // Writes null state at the Ask and Bid paths for the symbol. These are the parent
            // segments under which Update stores its per-price entries.
            StateClient.State<object>(null, PublishChannel, symbol, Prices, OfferSides.Ask.ToString());
            StateClient.State<object>(null, PublishChannel, symbol, Prices, OfferSides.Bid.ToString());
        }

        #region Subscriptions

        public Task<IVSubscription<PriceOffer>> Subscribe(Func<Token<PriceOffer>, Task> dataHandler, string symbol = "*", OfferSides side = OfferSides.None)
        {
            // ToKey turns a side equal to the enum's zero value into "*", and any other side into
            // its name. The trailing "*" matches every price level.
            return BaseClient.Subscribe.ToAsyncValue(VTypes.State, dataHandler,
                SubscribeChannel, symbol.ToKey(), Prices,
                side.ToKey("*"), "*");
        }

        public Task<IVSubscription<BookUpdate>> Subscribe(Func<Token<BookUpdate>, Task> dataHandler, string symbol = "*")
        {
            return BaseClient.Subscribe.ToAsyncValue(VTypes.Pulse, dataHandler,
                "Update", SubscribeChannel, symbol.ToKey());
        }

        public Task<IVSubscription<BookChannelReset>> Subscribe(Func<Token<BookChannelReset>, Task> dataHandler)
        {
            return BaseClient.Subscribe.ToAsyncValue(VTypes.Pulse, dataHandler,
                "ChannelReset", SubscribeChannel);
        }

        public Task<IVSubscription<BookReset>> Subscribe(Func<Token<BookReset>, Task> dataHandler, string symbol = "*")
        {
            return BaseClient.Subscribe.ToAsyncValue(VTypes.Pulse, dataHandler,
                "Reset", SubscribeChannel, symbol.ToKey());
        }
        #endregion
    }
}
