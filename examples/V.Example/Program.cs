// Runs every job of the V pub/sub client (002_V, 001_ModalAPICommands) against a V.DB hub, by
// default the VDbHub stand-in on http://127.0.0.1:5080/, and prints what came back. The example
// plays the host's publishers (identity, flow, valuation, quotes, book, tick feed) itself.
using System;
using System.Linq;
using System.Threading.Tasks;
using Modal.API.Commands;
using Modal.API.Commands.TypedClients;
using Modal.OMS.Enums;
using Modal.OMS.Models;
using Newtonsoft.Json;
using V.DB;
using V.DB.DataRequests;
using V.DB.Messages;
using V.Http.Client;

var uri = new Uri(args.Length > 0 ? args[0] : "http://127.0.0.1:5080/");
Task<VHttpClient> Connect(string hub) => VHttpClient.Create(uri, new UserCredentials { User = "demo", Password = "demo", ConnectionName = "example", TargetHubName = hub }, e => Console.WriteLine($"  ! {e}"));
Task Show<T>(string what, Token<T> token) => Print($"{what} at {string.Join("/", token.Path)}", token.Value);
Task Print(string what, object value)
{
    Console.WriteLine($"{what}: {JsonConvert.SerializeObject(value)}");
    return Task.CompletedTask;
}
Task Settle() => Task.Delay(300);

// Connect and authenticate; state, pulse and request write, peek and delete; subscribe and unsubscribe.
using var v = await Connect("Example");
Console.WriteLine($"connected to {v.BaseAddress} as {v.User}");
v.State("hello", "greeting", "en");
var greetings = await v.Subscribe.ToAsyncValue<string>(VTypes.State, t => Show("state", t), "greeting", "*");
await v.Subscribe.ToAsyncValue<int>(VTypes.Pulse, t => Show("pulse", t), "beat");
await greetings.SnapshotComplete();
v.State("olá", "greeting", "pt");
v.Pulse(1, "beat");
v.Request("job-1", "jobs");
await Print("peek state", await v.PeekState<string>("greeting", "pt"));
await Print("peek request", await v.PeekRequest<string>("jobs"));
v.Dequeue(1, "jobs");
await Print("after dequeue", await v.PeekRequest<string>("jobs"));
v.DeleteState("greeting", "en");
await Settle();
await greetings.Unsubscribe();
v.State("hallo", "greeting", "de");
await Print("VCommandHelper.Peek", await VCommandHelper.Peek<string>(async () => await Connect("Example"), "greeting", "de"));

// Identity: managed accounts and traders.
var identity = new VIdentityClient(await Connect(VHubType.Identity));
identity.BaseClient.State(new UserManagedAccounts { User = "DEMO", Accounts = new[] { 10, 11 } }, "User", "ManagedAccounts", "DEMO");
await Print("managed accounts", await identity.PeekAccounts("demo"));
await identity.Subscribe(t => Show("trader", t), 0);
identity.Send(10, new Trader { Account = 10, Name = "Demo Trader" });

// Partners.
var partners = new VPartnersClient(await Connect(VHubType.Partners));
partners.BaseClient.State(new PartnerManagedAccount { Partner = "P1", ProductCode = 5, Account = 10 }, "P1", "5", "10");
await Print("partner account", await partners.PeekManagedAccount("P1"));
await partners.Subscribe(t => Show("partner", t), "P1");
await Settle();

// Committed and projected flow and valuation (the host writes them at channel/account/symbol).
var committedFlow = new VCommittedFlowClient(await Connect(VHubType.CommittedFlow));
var projectedFlow = new VProjectedFlowClient(await Connect(VHubType.ProjectedFlow));
var committedValuation = new VCommittedValuationClient(await Connect(VHubType.CommittedValuation));
var projectedValuation = new VProjectedValuationClient(await Connect(VHubType.ProjectedValuation));
await committedFlow.Subscribe(t => Show("committed flow", t), 10);
await projectedFlow.Subscribe(t => Show("projected flow", t), 10);
await committedValuation.Subscribe(t => Show($"{committedValuation.Type}", t), 10);
await projectedValuation.Subscribe(t => Show($"{projectedValuation.Type}", t), 10);
committedFlow.BaseClient.State(new CommittedPositionSummary { Account = 10, Symbol = "PETR4", Qty = 100, AveragePrice = 30 }, "1", "10", "PETR4");
projectedFlow.BaseClient.State(new ProjectedPositionSummary { Account = 10, Symbol = "PETR4", Qty = 200, AveragePrice = 30.5 }, "1", "10", "PETR4");
committedValuation.BaseClient.State(new CommittedValuationSummary { Account = 10, Symbol = "PETR4", Value = 3000 }, "1", "10", "PETR4");
projectedValuation.BaseClient.State(new ProjectedValuationSummary { Account = 10, Symbol = "PETR4", Value = 6100 }, "1", "10", "PETR4");
await Settle();

// Orders: the hub's executor answers each request with the order's state.
var orders = new VOrderClient<ClientOrderRequest>(await Connect(VHubType.Order));
await orders.OrderMonitorSetup("OMS", 10, (request, result) => Show("order result", result), (request, state) => Show($"order {request.OrderID} state", state));
await orders.Subscribe(t => Show("order list", t), 10);
var order = new ClientOrderRequest { Account = 10, OrderID = "A1", Symbol = "PETR4", Side = OrderSides.Buy, Qty = 100, Price = 30 };
await Print("send", await orders.SendOrderAsync(order, 3000));
order.Price = 31;
await Print("update", await orders.UpdateOrderAsync(order, 3000));
await Print("cancel", await orders.CancelOrderAsync(order, 3000));
orders.ClearOrder("1", 10, "A1", "PETR4");
orders.ClearMonitor();
await Settle();

// Offer book: channel reset, update, book reset, price levels.
var book = new VOfferBookClient(await Connect(VHubType.OfferBook), stateClient: null);
await book.Subscribe((Token<BookChannelReset> t) => Show("channel reset", t));
await book.Subscribe((Token<BookUpdate> t) => Show("book update", t), "PETR4");
await book.Subscribe((Token<BookReset> t) => Show("book reset", t), "PETR4");
await book.Subscribe((Token<PriceOffer> t) => Show("price level", t), "PETR4", OfferSides.Bid);
book.ChannelReset();
book.Update("PETR4", "F2", new BookUpdate { Side = OfferSides.Bid, AffectedPrices = new[] { new PriceLevel { Price = 30.1, Qty = 500 }, new PriceLevel { Price = 30, Qty = 800 } } });
await Settle();
book.BookReset("PETR4", new BookReset());
await Settle();

// Stock quotes: each part, the working price, and the members merged into one QuoteToken.
var quotes = new VStockQuoteClient(await Connect(VHubType.StockQuote));
await quotes.Subscribe((Token<Stock> t) => Show("stock", t), "PETR4");
await quotes.Subscribe((Token<Quote> t) => Show("quote", t), "PETR4");
await quotes.Subscribe((Token<Trade> t) => Show("last trade", t), "PETR4");
var members = await quotes.SubscribeQuoteMembers((path, token) => Print($"QuoteToken after {string.Join("/", path)}", new { token.Symbol, Bid = token.Bid?.Value?.Price, Last = token.LastTrade?.Value?.Price, Working = token.WorkingPrice == null ? (double?)null : token.ResolveWorkingPrice() }),
    new[] { typeof(BidOfferStats), typeof(Trade), typeof(double) }, "PETR4");
quotes.Send(new Stock { Channel = "1", Symbol = "PETR4", Type = StockTypes.Stock });
quotes.StockClosingPrice("PETR4", new QuotePrice { Price = 29.9 });
quotes.Send("PETR4", new QuoteStatus { Phase = "Open" });
quotes.Send("PETR4", new BidOfferStats { Price = 30.1, Qty = 500 });
quotes.Send("PETR4", new AskOfferStats { Price = 30.2, Qty = 300 });
quotes.Send("PETR4", new Trade { Price = 30.15, Qty = 100, Time = DateTime.UtcNow });
quotes.PriceBand("PETR4", "Hard", new PriceBand { Low = 27, High = 33 });
quotes.Send("PETR4", 30.12);
await Settle();

// Trade ticks and history: the feed serves the HistoryRequest queue; it has ticks and candles
// only before today, so the reader's retry steps back to an earlier session.
var feed = new VTradeTickClient(await Connect(VHubType.TradeTick));
var reader = new VTradeTickClient(await Connect(VHubType.TradeTick));
await reader.Subscribe((Token<TradeTick> t) => Show("tick", t), "PETR4");
feed.Send("PETR4", new TradeTick { Time = DateTime.UtcNow, Price = 30.15, Qty = 100 });
await feed.Subscribe((Token<DataRequest<MDHistoryRequest>> token) =>
{
    var request = token.Value.Data;
    Console.WriteLine($"feed asked for {request.Type} {request.From:u} - {request.To:u}");
    var has = request.To < DateTime.UtcNow.Date;
    if (request.Type == MDHistoryType.Tick)
        feed.SendHistoryTick(token.Path[0], request.Symbol, new DataResponsePart<MDHistoryTick[]> { Id = token.Value.Id, Count = 1,
            Data = has ? new[] { new MDHistoryTick(new DateTimeOffset(request.To).ToUnixTimeMilliseconds(), 30, 30.2, 29.9, 100, 0), new MDHistoryTick(1000, 0.05, 0, 0, 200, 0) } : new MDHistoryTick[0] });
    else
        feed.SendHistoryCandle(token.Path[0], request.Symbol, new DataResponsePart<Candle[]> { Id = token.Value.Id, Count = 1,
            Data = has ? new[] { new Candle { Time = request.To, Open = 30, High = 30.5, Low = 29.8, Close = 30.2, Volume = 10000 } } : new Candle[0] });
    return Task.CompletedTask;
}, "PETR4");
await Print("history ticks", (await reader.GetHistoryTicks("PETR4", MDHistoryType.Tick, DateTime.UtcNow, 5000)).SelectMany(x => x));
await Print("history candles", (await reader.GetHistoryCandles("PETR4", MDHistoryType.Minute, DateTime.UtcNow, 5000)).SelectMany(x => x));
Console.WriteLine("done");
