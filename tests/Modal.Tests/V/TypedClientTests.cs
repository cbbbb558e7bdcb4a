/*
 * Checks the typed V clients, each wrapped around a connection that a fresh VHub hands out for one
 * hub type. Tests seed data in one of two ways: by writing state to a path with client.State, or
 * through a client's own send calls. They then read it back with peeks or subscriptions. Pushed
 * tokens collect in an Inbox and Next awaits the next one, so the assertions check arrival order.
 * A subscription is expected to deliver current state first and later changes after it, and a
 * token with a null Value marks a cleared path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Modal.API.Commands;
using Modal.API.Commands.Models;
using Modal.API.Commands.TypedClients;
using Modal.OMS.Enums;
using Modal.OMS.Models;
using V.DB;
using V.DB.DataRequests;
using V.DB.Execution;
using Xunit;

namespace Modal.Tests.V
{
    public class TypedClientTests
    {
        [Fact]
        public async Task IdentityReadsManagedAccountsAndTraders()
        {
            await using var hub = new VHub();
            using var client = await hub.Connect(VHubType.Identity);
            var identity = new VIdentityClient(client);
            // Stored under an upper-case key, yet PeekAccounts with the lower-case user is
            // expected to find it.
            client.State(new UserManagedAccounts { User = "ANA", Accounts = new[] { 10, 11 } }, "User", "ManagedAccounts", "ANA");
            Assert.Equal(new[] { 10, 11 }, (await identity.PeekAccounts("ana")).Accounts);
            var accounts = new Inbox<Token<UserManagedAccounts>>();
            // Nothing is written after subscribing, so the token awaited next must be the current
            // state the subscription delivers first.
            await identity.Subscribe(accounts.Add, "ana");
            Assert.Equal("ANA", (await accounts.Next()).Value.User);
            var traders = new Inbox<Token<Trader>>();
            // Subscribed with 0, yet expected to receive the trader sent for account 10.
            await identity.Subscribe(traders.Add, 0);
            identity.Send(10, new Trader { Account = 10, Name = "Ana" });
            var trader = await traders.Next();
            // GetKey is expected to give back the account the token was sent under.
            Assert.Equal(("Ana", 10), (trader.Value.Name, identity.GetKey(trader)));
        }

        [Fact]
        public async Task PartnersPeekAndFollowManagedAccounts()
        {
            await using var hub = new VHub();
            using var client = await hub.Connect(VHubType.Partners);
            var partners = new VPartnersClient(client);
            client.State(new PartnerManagedAccount { Partner = "P1", ProductCode = 5, Account = 10 }, "P1", "5", "10");
            // Peeked by partner alone, while the state sits under partner, product code and
            // account.
            Assert.Equal(10, (await partners.PeekManagedAccount("P1")).Account);
            var followed = new Inbox<Token<PartnerManagedAccount>>();
            await partners.Subscribe(followed.Add, "P1", "5");
            // The token carries the full three-segment path, account included, though the
            // subscription named only partner and product code.
            Assert.Equal(new[] { "P1", "5", "10" }, (await followed.Next()).Path);
        }

        [Fact]
        public async Task CommittedAndProjectedFlow()
        {
            await using var hub = new VHub();
            using var committedBase = await hub.Connect(VHubType.CommittedFlow);
            using var projectedBase = await hub.Connect(VHubType.ProjectedFlow);
            var committed = new VCommittedFlowClient(committedBase);
            var projected = new VProjectedFlowClient(projectedBase);
            // Written before subscribing, so it arrives as the subscription's first token. GetKey
            // and GetKey2 are expected to read the account and the symbol back from the token.
            committedBase.State(new CommittedPositionSummary { Account = 10, Symbol = "PETR4", Qty = 100 }, "1", "10", "PETR4");
            var c = new Inbox<Token<CommittedPositionSummary>>();
            await committed.Subscribe(c.Add, 10);
            var token = await c.Next();
            Assert.Equal((100L, 10, "PETR4"), (token.Value.Qty, committed.GetKey(token), committed.GetKey2(token)));
            var p = new Inbox<Token<ProjectedPositionSummary>>();
            // Subscribed with account 0, then state for account 11 is written. It arrives as a
            // live push, showing that 0 matches another account.
            await projected.Subscribe(p.Add, 0, "VALE3");
            projectedBase.State(new ProjectedPositionSummary { Account = 11, Symbol = "VALE3", Qty = 150 }, "1", "11", "VALE3");
            Assert.Equal(150, (await p.Next()).Value.Qty);
        }

        [Fact]
        public async Task CommittedAndProjectedValuation()
        {
            await using var hub = new VHub();
            using var committedBase = await hub.Connect(VHubType.CommittedValuation);
            using var projectedBase = await hub.Connect(VHubType.ProjectedValuation);
            var committed = new VCommittedValuationClient(committedBase);
            var projected = new VProjectedValuationClient(projectedBase);
            // Each client is expected to report the hub type of the connection it wraps.
            Assert.Equal((VHubType.CommittedValuation, VHubType.ProjectedValuation), (committed.Type, projected.Type));
            var c = new Inbox<Token<CommittedValuationSummary>>();
            var p = new Inbox<Token<ProjectedValuationSummary>>();
            await committed.Subscribe(c.Add, 10);
            await projected.Subscribe(p.Add, 10, "PETR4");
            // Both states are written after subscribing, so both tokens are live pushes.
            committedBase.State(new CommittedValuationSummary { Account = 10, Symbol = "PETR4", Value = 3000 }, "1", "10", "PETR4");
            projectedBase.State(new ProjectedValuationSummary { Account = 10, Symbol = "PETR4", Value = 3100 }, "1", "10", "PETR4");
            var token = await c.Next();
            Assert.Equal((3000.0, 10, "PETR4"), (token.Value.Value, committed.GetKey(token), committed.GetKey2(token)));
            Assert.Equal(3100, (await p.Next()).Value.Value);
        }

        [Fact]
        public async Task OrdersAreSentUpdatedCancelledAndCleared()
        {
            await using var hub = new VHub();
            using var client = await hub.Connect(VHubType.Order);
            var orders = new VOrderClient<ClientOrderRequest>(client);
            var monitored = new Inbox<(ClientOrderRequest, Token<ExchangeOrderSummary>)>();
            // The monitor handler receives each state paired with the request it belongs to.
            // Assert.Same below checks that it is the very object that was sent.
            await orders.OrderMonitorSetup("OMS", 10, (request, state) => monitored.Add((request, state)));
            var listed = new Inbox<Token<ExchangeOrderSummary>>();
            await orders.Subscribe(listed.Add, 10);
            var order = new ClientOrderRequest { Account = 10, OrderID = "A1", Symbol = "PETR4", Side = OrderSides.Buy, Qty = 100, Price = 30 };

            Assert.True((await orders.SendOrderAsync(order, 3000)).Success);
            var (request, state) = await monitored.Next();
            Assert.Same(order, request);
            Assert.Equal(OrderStatus.New, state.Value.Status);
            Assert.Equal(OrderStatus.New, (await listed.Next()).Value.Status);
            // The same request object is changed and sent again as an update. The listed state is
            // expected to turn Replaced with the new price, 31.
            order.Price = 31;
            Assert.True((await orders.UpdateOrderAsync(order, 3000)).Success);
            var updated = (await listed.Next()).Value;
            Assert.Equal((OrderStatus.Replaced, 31.0), (updated.Status, updated.Price));
            Assert.True((await orders.CancelOrderAsync(order, 3000)).Success);
            Assert.Equal(OrderStatus.Canceled, (await listed.Next()).Value.Status);

            // Clearing the order is expected to push a token with a null Value. After
            // ClearMonitor, an update is refused with a result rather than an exception.
            orders.ClearOrder("1", 10, "A1", "PETR4");
            Assert.Null((await listed.Next()).Value);
            orders.ClearMonitor();
            var refused = await orders.UpdateOrderAsync(order, 3000);
            Assert.Equal((false, "Unknown order"), (refused.Success, refused.Message));
        }

        [Fact]
        public async Task OrdersGoToTheSourceOfTheLatestSetup()
        {
            await using var hub = new VHub();
            using var client = await hub.Connect(VHubType.Order);
            var orders = new VOrderClient<ClientOrderRequest>(client);
            // A null stateHandler is accepted. A second setup under another source is expected to
            // go through without error, and an order sent after it still succeeds.
            await orders.OrderMonitorSetup("OMS", 10, stateHandler: null);
            Assert.True((await orders.SendOrderAsync(new ClientOrderRequest { Account = 10, OrderID = "A1", Symbol = "PETR4", Side = OrderSides.Buy, Qty = 100, Price = 30 }, 3000)).Success);

            await orders.OrderMonitorSetup("OMS2", 10, stateHandler: null);
            Assert.True((await orders.SendOrderAsync(new ClientOrderRequest { Account = 10, OrderID = "A2", Symbol = "PETR4", Side = OrderSides.Buy, Qty = 100, Price = 30 }, 3000)).Success);
        }

        [Fact]
        public async Task OfferBookResetsUpdatesAndPriceLevels()
        {
            await using var hub = new VHub();
            using var client = await hub.Connect(VHubType.OfferBook);
            // The same connection serves as both the book client and its state client.
            var book = new VOfferBookClient(client, stateClient: client);
            var channelResets = new Inbox<Token<BookChannelReset>>();
            var updates = new Inbox<Token<BookUpdate>>();
            var resets = new Inbox<Token<BookReset>>();
            var bids = new Inbox<Token<PriceOffer>>();
            await book.Subscribe(channelResets.Add);
            await book.Subscribe(updates.Add, "PETR4");
            await book.Subscribe(resets.Add, "PETR4");
            await book.Subscribe(bids.Add, "PETR4", OfferSides.Bid);

            book.ChannelReset();
            Assert.Equal(new[] { "ChannelReset", "1" }, (await channelResets.Next()).Path);
            // One bid update yields two tokens: the update itself and a price-level token. The
            // level token's fifth path segment is the price with two decimals, so 12.5 becomes
            // 12.50.
            book.Update("PETR4", "F2", new BookUpdate { Side = OfferSides.Bid, AffectedPrices = new[] { new PriceLevel { Price = 12.5, Qty = 300 } } });
            Assert.Equal(OfferSides.Bid, (await updates.Next()).Value.Side);
            var level = await bids.Next();
            Assert.Equal(("12.50", 300L), (level.Path[4], level.Value.Qty));
            // A book reset is expected to clear that level. After the reset token, the same level
            // path comes back with a null Value.
            book.BookReset("PETR4", new BookReset());
            await resets.Next();
            var cleared = await bids.Next();
            Assert.Equal("12.50", cleared.Path[4]);
            Assert.Null(cleared.Value);
        }

        [Fact]
        public async Task StockQuotePartsMergeIntoQuoteAndQuoteToken()
        {
            await using var hub = new VHub();
            using var client = await hub.Connect(VHubType.StockQuote);
            var quotes = new VStockQuoteClient(client);
            // Each quote part is sent on its own. The stock's closing price goes in through
            // StockClosingPrice, apart from the ClosingPrice part.
            quotes.Send(new Stock { Channel = "1", Symbol = "PETR4", Type = StockTypes.Stock });
            quotes.StockClosingPrice("PETR4", new QuotePrice { Price = 29.5 });
            quotes.Send("PETR4", new QuoteStatus { Phase = "Open" });
            quotes.Send("PETR4", new AskOfferStats { Price = 30.2, Qty = 100 });
            quotes.Send("PETR4", new BidOfferStats { Price = 30.1, Qty = 200 });
            quotes.Send("PETR4", new Trade { Price = 30.15, Qty = 100 });
            quotes.Send("PETR4", new TheoreticalOpening { Price = 30 });
            quotes.Send("PETR4", new OpeningPrice { Price = 30.05 });
            quotes.Send("PETR4", new PreviousClosingPrice { Price = 29.9 });
            quotes.Send("PETR4", new ClosingPrice { Price = 29.5 });
            quotes.Send("PETR4", new HighPrice { Price = 30.4 });
            quotes.Send("PETR4", new LowPrice { Price = 29.8 });
            quotes.Send("PETR4", new VWAPPrice { Price = 30.1 });
            quotes.Send("PETR4", new AuctionInbalance { Qty = 10, Side = OfferSides.Ask });
            quotes.PriceBand("PETR4", "Hard", new PriceBand { Low = 27, High = 33 });
            quotes.Send("PETR4", new QuoteVolume { Qty = 1000 });
            quotes.Send("PETR4", new QuoteOpenInterest { Qty = 5 });
            quotes.Send("PETR4", new QuoteSettlement { Current = new QuotePrice { Price = 30 } });
            // A bare number with no part type. The merged state later resolves its working price
            // to this 30.12 rather than to the last trade, 30.15.
            quotes.Send("PETR4", 30.12);
            // These three values are written straight to state paths under Quote, the stock's
            // channel 1 and the symbol.
            client.State(StockTypes.Stock, "Quote", "1", "PETR4", "StockType");
            client.State(new LowVolumeStats { Qty = 1 }, "Quote", "1", "PETR4", "VolumeLow");
            client.State(new HighVolumeStats { Qty = 9 }, "Quote", "1", "PETR4", "VolumeHigh");

            var stock = new Inbox<Token<Stock>>();
            await quotes.Subscribe(stock.Add, "PETR4");
            // The Stock subscription is expected to carry the closing price sent through
            // StockClosingPrice.
            Assert.Equal(29.5, (await stock.Next()).Value.ClosingPrice.Price);
            var whole = new Inbox<Token<Quote>>();
            // The Quote subscription is expected to merge the separately sent parts into one
            // value.
            await quotes.Subscribe(whole.Add, "PETR4");
            var quote = (await whole.Next()).Value;
            Assert.Equal(("Open", 30.15, 33.0, 5L), (quote.Status.Phase, quote.LastTrade.Price, quote.PriceBands["Hard"].High, quote.OpenInterest.Qty));

            // Collects the type argument of every generic property of QuoteToken, giving one
            // member type per part to subscribe to.
            var types = typeof(QuoteToken).GetProperties().Where(x => x.PropertyType.IsGenericType).Select(x => x.PropertyType.GetGenericArguments()[0]).ToArray();
            var members = await quotes.SubscribeQuoteMembers((path, token) => Task.CompletedTask, types, "PETR4");
            // Waits for every member's snapshot before the merged state is read.
            await members.SnapshotComplete();
            Assert.True(members.TryGetCurrentState("PETR4", out var merged));
            merged.Unwrap(); // throws unless every member arrived
            Assert.Equal((30.12, 30.1, 29.5), (merged.ResolveWorkingPrice(), merged.Bid.Value.Price, merged.ClosingPrice));

            var trades = new Inbox<Token<Trade>>();
            // Subscribing now is expected to replay the earlier trade, 30.15, before the live one
            // at 30.2.
            await quotes.Subscribe(trades.Add, "PETR4");
            quotes.Send("PETR4", new Trade { Price = 30.2, Qty = 300 });
            Assert.Equal(30.15, (await trades.Next()).Value.Price);
            Assert.Equal(30.2, (await trades.Next()).Value.Price);
        }

        [Fact]
        public async Task TradeTicksAndHistoryRetryAnEarlierSession()
        {
            await using var hub = new VHub();
            using var feedBase = await hub.Connect(VHubType.TradeTick);
            // Two connections of the same type. The feed connection sends ticks and answers
            // history requests, and the reader connection receives them; only the reader calls
            // DisableTickCache.
            using var readerBase = await hub.Connect(VHubType.TradeTick);
            var feed = new VTradeTickClient(feedBase);
            var reader = new VTradeTickClient(readerBase);
            reader.DisableTickCache();
            var ticks = new Inbox<Token<TradeTick>>();
            await reader.Subscribe(ticks.Add, "PETR4");
            feed.Send("PETR4", new TradeTick { Price = 30.5, Qty = 100 });
            Assert.Equal(30.5, (await ticks.Next()).Value.Price);

            // The feed has history only for sessions before the asked day, so the first asks come back empty.
            var asked = new DateTime(2026, 12, 9, 14, 0, 0, DateTimeKind.Utc);
            // Replies on the first path segment of the request token and echoes its Id. The tick's
            // UTM and the candle's Time both come from request.To, so the times asserted below pin
            // which To the reader finally asked for.
            await feed.Subscribe((Token<DataRequest<MDHistoryRequest>> token) =>
            {
                var request = token.Value.Data;
                var has = request.To < asked.Date;
                if (request.Type == MDHistoryType.Tick)
                    feed.SendHistoryTick(token.Path[0], request.Symbol, new DataResponsePart<MDHistoryTick[]> { Id = token.Value.Id, Count = 1,
                        Data = has ? new[] { new MDHistoryTick(new DateTimeOffset(request.To).ToUnixTimeMilliseconds(), 30, 30.5, 29.5, 100, 1), new MDHistoryTick(5, 0.5, 0, 0, 50, 0) } : new MDHistoryTick[0] });
                else
                    feed.SendHistoryCandle(token.Path[0], request.Symbol, new DataResponsePart<Candle[]> { Id = token.Value.Id, Count = 1, Data = has ? new[] { new Candle { Time = request.To, Close = 30 } } : new Candle[0] });
                return Task.CompletedTask;
            }, "PETR4");

            var history = await reader.GetHistoryTicks("PETR4", MDHistoryType.Tick, asked, 3000);
            var first = DateTimeOffset.FromUnixTimeMilliseconds(history[0][0].UTM).UtcDateTime;
            // The first tick carries the To of the request that got data back, expected at 21:30
            // on the day before the asked one.
            Assert.Equal(new DateTime(2026, 12, 8, 21, 30, 0), first);
            // The second tick is expected relative to the first: its UTM is the first plus the 5
            // it was given, and its quantity is 100 + 50 = 150.
            Assert.Equal((history[0][0].UTM + 5, 30.5, 150L), (history[0][1].UTM, history[0][1].Last, history[0][1].Qty));
            var candles = await reader.GetHistoryCandles("PETR4", MDHistoryType.Minute, asked, 3000);
            // Candles are expected from a day further back than the ticks, also at 21:30, so the
            // two history kinds settle on different earlier sessions.
            Assert.Equal(new DateTime(2026, 11, 27, 21, 30, 0), candles[0][0].Time);
        }
    }
}
