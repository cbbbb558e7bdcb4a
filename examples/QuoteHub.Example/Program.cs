// Runs every job of the quote hub client (003) against the QuoteHub stand-in, which must be running:
//   dotnet run --project stubs/QuoteHub -- 5080
//   dotnet run --project examples/QuoteHub.Example -- http://127.0.0.1:5080
using Microsoft.AspNetCore.SignalR.Client;
using Modal.OpenApi.Client;
using Modal.OpenApi.Client.Buffer;
using Modal.OpenApi.Models;
using Modal.OpenApi.Models.Requests;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

var url = args.Length > 0 ? args[0] : "http://127.0.0.1:5080";

// A second connection publishes stocks and quotes to the stand-in, which keeps them and pushes each change.
var publisher = new HubConnectionBuilder().WithUrl(url.TrimEnd('/') + "/hubs/stockquote").Build();
await publisher.StartAsync();
Task Publish(string method, object value) => publisher.InvokeAsync(method, value).ContinueWith(_ => Task.Delay(300)).Unwrap();
await Publish("PublishStock", new Stock { Symbol = "2330", Name = "TSMC" });
await Publish("PublishStock", new Stock { Symbol = "2317", Name = "Hon Hai" });
await Publish("PublishQuote", new Quote
{
    Symbol = "2330", Status = new QuoteStatus { State = "Open" }, LastTrade = new Trade { Price = 600, Volume = 3 },
    High = new HighPrice { Price = 605 }, Low = new LowPrice { Price = 596 }, Volume = new QuoteVolume { Volume = 1200 },
    PriceBands = new Dictionary<string, PriceBand> { ["Limit"] = new PriceBand { Upper = 660, Lower = 540 } },
});

Task Print(string what, string symbol, object value)
{
    Console.WriteLine($"  {what} {symbol}: {JsonSerializer.Serialize(value)}");
    return Task.CompletedTask;
}

var factory = new OpenApiFactory(url);
var hub = await factory.CreateStockQuoteHub();
var live = await factory.CreateStockQuoteHub();
Console.WriteLine($"connect through the factory: {hub.HubConnection.State}, {live.HubConnection.State}");

Console.WriteLine("get all stocks: " + string.Join(", ", (await hub.GetAllStocks()).Value.Select(s => s.Symbol + " " + s.Name)));
Console.WriteLine("get chosen stocks (2317, 9999): " + string.Join(", ", (await hub.GetStocks("2317", "9999")).Value.Select(s => s.Symbol + " " + s.Name)));

Console.WriteLine("subscribe all stocks with snapshot (hub) and without (live):");
hub.Subscribe((Stock s) => Print("hub stock", s.Symbol, s.Name));
live.Subscribe((Stock s) => Print("live stock", s.Symbol, s.Name));
await hub.SubscribeAllStocks();
await live.SubscribeAllStocks(false);
await Publish("PublishStock", new Stock { Symbol = "1101", Name = "TCC" });

Console.WriteLine("get one quote: " + JsonSerializer.Serialize((await hub.GetQuote("2330")).Value.Single()));

Console.WriteLine("add quote subscription with snapshot (hub, every part), without snapshot (live, Trade):");
hub.Subscribe((Quote q) => Print("hub Quote", q.Symbol, q.LastTrade));
hub.Subscribe((string s, QuoteStatus v) => Print("hub Status", s, v));
hub.Subscribe((string s, QuoteOpenInterest v) => Print("hub OpenInterest", s, v));
hub.Subscribe((string s, QuoteSettlement v) => Print("hub Settlement", s, v));
hub.Subscribe((string s, Trade v) => Print("hub Trade", s, v));
hub.Subscribe((string s, TheoreticalOpening v) => Print("hub TheoreticalOpening", s, v));
hub.Subscribe((string s, OpeningPrice v) => Print("hub Opening", s, v));
hub.Subscribe((string s, QuoteVolume v) => Print("hub Volume", s, v));
hub.Subscribe((string s, HighPrice v) => Print("hub High", s, v));
hub.Subscribe((string s, LowPrice v) => Print("hub Low", s, v));
hub.Subscribe((string s, VWAPPrice v) => Print("hub VWAP", s, v));
hub.Subscribe((string s, AuctionInbalance v) => Print("hub Auction", s, v));
hub.Subscribe((string s, ClosingPrice v) => Print("hub Closing", s, v));
hub.Subscribe((string s, AskOfferStats v) => Print("hub Ask", s, v));
hub.Subscribe((string s, BidOfferStats v) => Print("hub Bid", s, v));
hub.Subscribe((string s, Dictionary<string, PriceBand> v) => Print("hub PriceBands", s, v));
hub.Subscribe((string s, PreviousClosingPrice v) => Print("hub PreviousClosing", s, v));
live.Subscribe((string s, Trade v) => Print("live Trade", s, v));
var every = Enum.GetValues<QuoteSubscribeType>().Aggregate((a, b) => a | b);
Console.WriteLine("  hub added: " + (await hub.AddQuote(new QuoteRequest { Symbols = new[] { "2330" }, Type = every })).Ok);
Console.WriteLine("  live added: " + (await live.AddQuote(new QuoteRequest { Symbols = new[] { "2330" }, Type = QuoteSubscribeType.Trade }, false)).Ok);
var unknown = await hub.AddQuote(new QuoteRequest { Symbols = new[] { "9999" }, Type = QuoteSubscribeType.Trade });
Console.WriteLine($"  unknown symbol: Ok={unknown.Ok} {unknown.Message}");
Console.WriteLine("publish a trade and a settlement:");
await Publish("PublishQuote", new Quote { Symbol = "2330", LastTrade = new Trade { Price = 601, Volume = 2 }, Settlement = new QuoteSettlement { Price = 598 } });

Console.WriteLine("remove hub's quote subscription: " + (await hub.RemoveQuote(new QuoteRequest { Symbols = new[] { "2330" }, Type = every })).Ok + "; publish a trade (live only):");
await Publish("PublishQuote", new Quote { Symbol = "2330", LastTrade = new Trade { Price = 602, Volume = 1 } });

Console.WriteLine("per-buffer metrics from GetMessages (hub, buffers that received or delivered):");
foreach (var metric in factory.GetMessages()[hub].Where(m => ((BufferMetrics)m.Value).Delivered > 0))
    Print(metric.Key, "", metric.Value);

hub.Dispose();
live.Dispose();
Console.WriteLine($"dispose: {hub.HubConnection.State}, hubs left in the factory: {factory.GetMessages().Count}");
await publisher.DisposeAsync();
