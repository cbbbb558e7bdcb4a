/*
 * Runs a SignalR stock-quote client against a local hub server and checks what reaches its
 * subscribers. Each test starts a fresh server, a client hub built by the factory and a second raw
 * connection that publishes stocks and quotes. Setup publishes two stocks and a full quote at 600
 * before any test runs, so snapshot requests have data to return. Handlers append short strings to
 * a concurrent queue, and Until polls that queue because live pushes arrive on other threads.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.SignalR.Client;
using Modal.OpenApi.Client;
using Modal.OpenApi.Client.Buffer;
using Modal.OpenApi.Client.Hubs;
using Modal.OpenApi.Models;
using Modal.OpenApi.Models.Protocols;
using Modal.OpenApi.Models.Requests;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Modal.Tests.StockQuote
{
    /// <summary>Each test runs StockQuoteHub, created by OpenApiFactory, against the QuoteHub stand-in on a free 127.0.0.1 port.</summary>
    public class StockQuoteHubTests : IAsyncLifetime
    {
        /// <summary>
        /// Sets the low 17 bits, one for each handler that SubscribeEachPart registers, which is
        /// why a snapshot with this type yields 17 records.
        /// </summary>
        private const QuoteSubscribeType AllParts = (QuoteSubscribeType)((1 << 17) - 1);
        private WebApplication _server;
        private OpenApiFactory _factory;
        private StockQuoteHub _hub;
        private HubConnection _publisher;
        /// <summary>
        /// xUnit builds a new instance for each test, so this queue starts empty in every test and
        /// collects only that test's pushes.
        /// </summary>
        private readonly ConcurrentQueue<string> _got = new ConcurrentQueue<string>();

        public async Task InitializeAsync()
        {
            // Port 0 lets the host pick any free port, so the real address is read back from Urls.
            _server = await global::QuoteHub.QuoteHubHost.StartAsync(0);
            _factory = new OpenApiFactory(_server.Urls.First());
            _hub = await _factory.CreateStockQuoteHub();
            // A separate raw connection to the same hub path; it only calls the server's publish
            // methods and never subscribes.
            _publisher = new HubConnectionBuilder().WithUrl(_server.Urls.First() + global::QuoteHub.QuoteHubHost.Path).Build();
            await _publisher.StartAsync();
            await _publisher.InvokeAsync("PublishStock", new Stock { Symbol = "2330", Name = "TSMC" });
            await _publisher.InvokeAsync("PublishStock", new Stock { Symbol = "2317", Name = "Hon Hai" });
            // Seeds 2330 with every part set to 600, which the snapshot assertions in later tests
            // read back.
            await Publish(FullQuote("2330", 600));
        }

        public async Task DisposeAsync()
        {
            _hub.Dispose();
            await _publisher.DisposeAsync();
            await _server.DisposeAsync();
        }

        [Fact]
        public void ConnectsThroughFactory()
        {
            Assert.Equal(HubConnectionState.Connected, _hub.HubConnection.State);
            // The factory's base address is the server URL with a trailing slash added.
            Assert.Equal(new Uri(_server.Urls.First() + "/"), _factory.BaseAddress);
        }

        [Fact]
        public async Task GetsAllAndChosenStocks()
        {
            Assert.Equal(new[] { "2317", "2330" }, (await _hub.GetAllStocks()).Value.Select(s => s.Symbol).OrderBy(s => s));
            // Unknown symbols are left out of the result instead of failing the call, so asking
            // for 2330 and 9999 returns one stock.
            Assert.Equal("TSMC", Assert.Single((await _hub.GetStocks("2330", "9999")).Value).Name);
        }

        [Fact]
        public async Task SubscribesAllStocksWithAndWithoutSnapshot()
        {
            var live = await _factory.CreateStockQuoteHub();
            var liveGot = new ConcurrentQueue<string>();
            live.Subscribe((Stock s) => Record(liveGot, s.Symbol));
            _hub.Subscribe((Stock s) => Record(_got, s.Symbol));
            // With the default snapshot, the two stocks published during setup are pushed first,
            // so together with 1101 this hub records 3.
            Assert.True((await _hub.SubscribeAllStocks()).Ok);
            // Passing false skips the snapshot, so this hub sees only stocks published after it
            // subscribed.
            Assert.True((await live.SubscribeAllStocks(false)).Ok);
            await _publisher.InvokeAsync("PublishStock", new Stock { Symbol = "1101", Name = "TCC" });
            await Until(() => _got.Count == 3 && liveGot.Count == 1);
            Assert.Equal("1101", _got.Last());
            Assert.Equal("1101", liveGot.Single());
            live.Dispose();
        }

        [Fact]
        public async Task GetsOneQuote()
        {
            var quote = Assert.Single((await _hub.GetQuote("2330")).Value);
            Assert.Equal(600, quote.LastTrade.Price);
            Assert.Equal(606, quote.PriceBands["Limit"].Upper);
        }

        [Fact]
        public async Task AddsQuoteWithSnapshotAndReceivesEachPart()
        {
            SubscribeEachPart(_hub, _got);
            // The snapshot is pushed before AddQuote's task completes, so all 17 records can be
            // asserted at once without polling.
            Assert.True((await _hub.AddQuote(new QuoteRequest { Symbols = new[] { "2330" }, Type = AllParts })).Ok);
            Assert.Equal(17, _got.Count);
            Assert.All(_got, g => Assert.EndsWith("2330 600", g));
            // Only LastTrade is set, so exactly two handlers fire: the Trade part and the whole
            // Quote, taking the count from 17 to 19.
            await Publish(new Quote { Symbol = "2330", LastTrade = new Trade { Price = 601 } });
            await Until(() => _got.Count == 19);
            Assert.Equal(new[] { "Trade 2330 601", "Quote 2330 601" }, _got.Skip(17));
        }

        [Fact]
        public async Task AddsQuoteWithoutSnapshotReceivesOnlyLiveParts()
        {
            SubscribeEachPart(_hub, _got);
            // Without a snapshot and with only Trade and High requested, nothing arrives until the
            // publish below, and then only those two parts.
            Assert.True((await _hub.AddQuote(new QuoteRequest { Symbols = new[] { "2330" }, Type = QuoteSubscribeType.Trade | QuoteSubscribeType.High }, false)).Ok);
            await Publish(new Quote { Symbol = "2330", LastTrade = new Trade { Price = 601 }, High = new HighPrice { Price = 602 } });
            await Until(() => _got.Count == 2);
            Assert.Equal(new[] { "Trade 2330 601", "High 2330 602" }, _got);
        }

        [Fact]
        public async Task RemovedSubscriptionGetsNoMoreUpdates()
        {
            SubscribeEachPart(_hub, _got);
            var request = new QuoteRequest { Symbols = new[] { "2330" }, Type = QuoteSubscribeType.Trade };
            await _hub.AddQuote(new QuoteRequest { Symbols = request.Symbols, Type = QuoteSubscribeType.Trade | QuoteSubscribeType.PreviousClosing }, false);
            Assert.True((await _hub.RemoveQuote(request)).Ok);
            // PreviousClosing is pushed after the trade, so once it is in, the trade would have been too.
            await Publish(FullQuote("2330", 700));
            await Until(() => _got.Count == 1);
            Assert.Equal("PreviousClosing 2330 700", _got.Single());
        }

        [Fact]
        public async Task RejectedOrInvalidQuoteRequestLeavesNoHeldPushes()
        {
            // A request with no Type set is refused on the client with ArgumentException, and an
            // empty symbol list with ArgumentOutOfRangeException.
            await Assert.ThrowsAsync<ArgumentException>(() => _hub.AddQuote(new QuoteRequest { Symbols = new[] { "2330" } }));
            await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => _hub.RemoveQuote(new QuoteRequest { Symbols = new string[0], Type = QuoteSubscribeType.Trade }));
            SubscribeEachPart(_hub, _got);
            var rejected = await _hub.AddQuote(new QuoteRequest { Symbols = new[] { "9999" }, Type = QuoteSubscribeType.Trade });
            Assert.False(rejected.Ok);
            Assert.Equal("Unknown symbol: 9999", rejected.Message);
            // Until waits for exactly one record, so any extra push left over from the rejected
            // request keeps the count from settling at 1 and the test fails after the timeout.
            await _hub.AddQuote(new QuoteRequest { Symbols = new[] { "2330" }, Type = QuoteSubscribeType.Trade }, false);
            await Publish(FullQuote("2330", 700));
            await Until(() => _got.Count == 1);
        }

        [Fact]
        public async Task ReportsPerBufferMetrics()
        {
            SubscribeEachPart(_hub, _got);
            await _hub.AddQuote(new QuoteRequest { Symbols = new[] { "2330" }, Type = QuoteSubscribeType.Trade });
            await Publish(FullQuote("2330", 700));
            await Until(() => _got.Count == 2);
            // The factory keeps a metrics map for each hub; the Trade entry shows the snapshot
            // item counted as delivered but not as received.
            var metrics = _factory.GetMessages()[_hub];
            Assert.Equal(18, metrics.Count);
            var trade = (BufferMetrics)metrics["Trade"];
            // Received 1 is the single live publish, Delivered 2 is that push plus the snapshot
            // trade at 600, and Held 0 means nothing is waiting behind a snapshot.
            Assert.Equal((1L, 2L, 0), (trade.Received, trade.Delivered, trade.Held));
            Assert.Equal(0L, ((BufferMetrics)metrics["High"]).Received);
        }

        [Fact]
        public async Task TwoSubscriptionsGetEachPushOnceAndADisposedOneNone()
        {
            var first = _hub.Subscribe((string s, Trade v) => Record(_got, $"first {v.Price}"));
            _hub.Subscribe((string s, Trade v) => Record(_got, $"second {v.Price}"));
            await _hub.AddQuote(new QuoteRequest { Symbols = new[] { "2330" }, Type = QuoteSubscribeType.Trade }, false);
            await Publish(FullQuote("2330", 700));
            await Until(() => _got.Count >= 2);
            // Disposing the value returned by Subscribe removes only that handler; the second one
            // still gets 701.
            first.Dispose();
            await Publish(FullQuote("2330", 701));
            await Until(() => _got.Contains("second 701"));
            Assert.Equal(new[] { "first 700", "second 700", "second 701" }, _got);
        }

        [Fact]
        public async Task SnapshotHoldsBackLivePushesUntilItIsDelivered()
        {
            using var buffer = new NoSeqNumBuffer<Trade>();
            buffer.Subscribe(t => Record(_got, t.Parameters[0] + " " + t.Value.Price));
            // From the moment CreateSnapshot is called, live items added to the buffer are held
            // back until the returned delegate is invoked with the snapshot.
            var snapshot = buffer.CreateSnapshot();
            await buffer.Add(Transport<Trade>.Create(new Trade { Price = 2 }, 2, "live"));
            Assert.Empty(_got);
            // The snapshot's items are delivered first and then the held live item, so the order
            // is snapshot 1, live 2.
            await snapshot(new[] { Transport<Trade>.Create(new Trade { Price = 1 }, 1, "snapshot") });
            Assert.Equal(new[] { "snapshot 1", "live 2" }, _got);
        }

        [Fact]
        public async Task DisposeDisconnectsAndLeavesTheFactory()
        {
            _hub.Dispose();
            Assert.Equal(HubConnectionState.Disconnected, _hub.HubConnection.State);
            // Disposing the hub also removes it from the factory's metrics map.
            Assert.Empty(_factory.GetMessages());
        }

        private Task Publish(Quote quote) => _publisher.InvokeAsync("PublishQuote", quote);

        private static Task Record(ConcurrentQueue<string> got, string item)
        {
            got.Enqueue(item);
            return Task.CompletedTask;
        }

        private static async Task Until(Func<bool> done)
        {
            // Polls up to 100 times at 50 ms, about 5 seconds; if the condition overshoots, for
            // example a count of 2 when 1 is expected, it never becomes true and the final assert
            // fails.
            for (var i = 0; i < 100 && !done(); i++)
                await Task.Delay(50);
            Assert.True(done());
        }

        /// <summary>
        /// Every part carries p, so each handler's record ends with "symbol p"; for p = 600 the
        /// band is 606 to 594.
        /// </summary>
        private static Quote FullQuote(string symbol, double p) => new Quote
        {
            Symbol = symbol, Status = new QuoteStatus { State = p.ToString() }, OpenInterest = new QuoteOpenInterest { Quantity = (long)p },
            Settlement = new QuoteSettlement { Price = p }, LastTrade = new Trade { Price = p }, TheoreticalOpening = new TheoreticalOpening { Price = p },
            Opening = new OpeningPrice { Price = p }, Volume = new QuoteVolume { Volume = (long)p }, High = new HighPrice { Price = p },
            Low = new LowPrice { Price = p }, VWAP = new VWAPPrice { Price = p }, Auction = new AuctionInbalance { Price = p },
            Closing = new ClosingPrice { Price = p }, Ask = new AskOfferStats { Count = (long)p }, Bid = new BidOfferStats { Count = (long)p },
            PriceBands = new Dictionary<string, PriceBand> { ["Limit"] = new PriceBand { Upper = p * 1.01, Lower = p * 0.99 } },
            PreviousClosing = new PreviousClosingPrice { Price = p },
        };

        /// <summary>Records "Part symbol value" from every quote part's Subscribe handler.</summary>
        private static void SubscribeEachPart(StockQuoteHub hub, ConcurrentQueue<string> got)
        {
            hub.Subscribe((Quote v) => Record(got, $"Quote {v.Symbol} {v.LastTrade.Price}"));
            hub.Subscribe((string s, QuoteStatus v) => Record(got, $"Status {s} {v.State}"));
            hub.Subscribe((string s, QuoteOpenInterest v) => Record(got, $"OpenInterest {s} {v.Quantity}"));
            hub.Subscribe((string s, QuoteSettlement v) => Record(got, $"Settlement {s} {v.Price}"));
            hub.Subscribe((string s, Trade v) => Record(got, $"Trade {s} {v.Price}"));
            hub.Subscribe((string s, TheoreticalOpening v) => Record(got, $"TheoreticalOpening {s} {v.Price}"));
            hub.Subscribe((string s, OpeningPrice v) => Record(got, $"Opening {s} {v.Price}"));
            hub.Subscribe((string s, QuoteVolume v) => Record(got, $"Volume {s} {v.Volume}"));
            hub.Subscribe((string s, HighPrice v) => Record(got, $"High {s} {v.Price}"));
            hub.Subscribe((string s, LowPrice v) => Record(got, $"Low {s} {v.Price}"));
            hub.Subscribe((string s, VWAPPrice v) => Record(got, $"VWAP {s} {v.Price}"));
            hub.Subscribe((string s, AuctionInbalance v) => Record(got, $"Auction {s} {v.Price}"));
            hub.Subscribe((string s, ClosingPrice v) => Record(got, $"Closing {s} {v.Price}"));
            hub.Subscribe((string s, AskOfferStats v) => Record(got, $"Ask {s} {v.Count}"));
            hub.Subscribe((string s, BidOfferStats v) => Record(got, $"Bid {s} {v.Count}"));
            // Dividing the upper band by 1.01 gives p back, so this record also ends in "2330 600"
            // like the other parts.
            hub.Subscribe((string s, Dictionary<string, PriceBand> v) => Record(got, $"PriceBand {s} {v["Limit"].Upper / 1.01}"));
            hub.Subscribe((string s, PreviousClosingPrice v) => Record(got, $"PreviousClosing {s} {v.Price}"));
        }
    }
}
