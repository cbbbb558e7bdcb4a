// Stand-in for the stock-quote hub server: the methods StockQuoteHub invokes, and the publishing calls
// (PublishStock, PublishQuote) that feed it. Each push carries Transport<T> with the symbol in Parameters[0].
using Microsoft.AspNetCore.SignalR;
using Modal.OpenApi.Models;
using Modal.OpenApi.Models.Protocols;
using Modal.OpenApi.Models.Requests;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace QuoteHub
{
    /// <summary>The stocks and quotes the stand-in has been given.</summary>
    public class QuoteStore
    {
        /// <summary>
        /// QuoteStore is registered as a singleton, so it keeps the state while SignalR creates hub
        /// instances per call. PublishStock and PublishQuote update it under its lock and push to
        /// the groups that AddQuote and RemoveQuote join and leave: "Stock" for all stocks, or
        /// "symbol|part" for a quote part. Every Wrap takes the next sequence number.
        /// </summary>
        public readonly Dictionary<string, Stock> Stocks = new Dictionary<string, Stock>();
        public readonly Dictionary<string, Quote> Quotes = new Dictionary<string, Quote>();
        private long _seqNum;

        public Transport<T> Wrap<T>(T value, string symbol) => Transport<T>.Create(value, Interlocked.Increment(ref _seqNum), symbol);
    }

    public class StockQuoteHubServer : Hub
    {
        private const string AllStocks = "Stock";

        /// <summary>Each subscribable quote part: its flag, the Quote property it is kept in, the event it is pushed with.</summary>
        private static readonly (QuoteSubscribeType Type, PropertyInfo Property, string Event)[] Parts = new (QuoteSubscribeType, string, string)[]
        {
            (QuoteSubscribeType.Status, "Status", "ReceiveQuoteStatus"),
            (QuoteSubscribeType.OpenInterest, "OpenInterest", "ReceiveQuoteOpenInterest"),
            (QuoteSubscribeType.Settlement, "Settlement", "ReceiveQuoteSettlement"),
            (QuoteSubscribeType.Trade, "LastTrade", "ReceiveLastTrade"),
            (QuoteSubscribeType.TheoreticalOpening, "TheoreticalOpening", "ReceiveTheoreticalOpening"),
            (QuoteSubscribeType.Opening, "Opening", "ReceiveOpeningPrice"),
            (QuoteSubscribeType.QuoteVolume, "Volume", "ReceiveQuoteVolume"),
            (QuoteSubscribeType.High, "High", "ReceiveHighPrice"),
            (QuoteSubscribeType.Low, "Low", "ReceiveLowPrice"),
            (QuoteSubscribeType.VWAP, "VWAP", "ReceiveVWAPPrice"),
            (QuoteSubscribeType.Auction, "Auction", "ReceiveAuctionInbalance"),
            (QuoteSubscribeType.Closing, "Closing", "ReceiveClosingPrice"),
            (QuoteSubscribeType.Ask, "Ask", "ReceiveAskOfferStats"),
            (QuoteSubscribeType.Bid, "Bid", "ReceiveBidOfferStats"),
            (QuoteSubscribeType.PriceBand, "PriceBands", "ReceivePriceBands"),
            (QuoteSubscribeType.PreviousClosing, "PreviousClosing", "ReceivePreviousClosingPrice"),
        }.Select(p => (p.Item1, typeof(Quote).GetProperty(p.Item2), p.Item3)).ToArray();

        private readonly QuoteStore _store;

        public StockQuoteHubServer(QuoteStore store)
        {
            _store = store;
        }

        public ResponseMessage<Transport<Stock>[]> GetAllStocks()
        {
            lock (_store)
                return ResponseMessage<Transport<Stock>[]>.Create(_store.Stocks.Values.Select(s => _store.Wrap(s, s.Symbol)).ToArray());
        }

        public ResponseMessage<Stock[]> GetInStocks(string[] symbols)
        {
            lock (_store)
                return ResponseMessage<Stock[]>.Create(symbols.Where(_store.Stocks.ContainsKey).Select(s => _store.Stocks[s]).ToArray());
        }

        public async Task<ResponseMessage<bool>> SubscribeAllStocks()
        {
            await Groups.AddToGroupAsync(Context.ConnectionId, AllStocks);
            return ResponseMessage<bool>.Create(true);
        }

        public ResponseMessage<Transport<Quote>[]> GetQuote(string[] symbols)
        {
            lock (_store)
                return ResponseMessage<Transport<Quote>[]>.Create(symbols.Where(_store.Quotes.ContainsKey).Select(s => _store.Wrap(_store.Quotes[s], s)).ToArray());
        }

        public Task<ResponseMessage<bool>> AddQuote(QuoteRequest request) => ChangeGroups(request, Groups.AddToGroupAsync);

        public Task<ResponseMessage<bool>> RemoveQuote(QuoteRequest request) => ChangeGroups(request, Groups.RemoveFromGroupAsync);

        /// <summary>Joins or leaves the group of each requested symbol and part; unknown symbols are refused.</summary>
        private async Task<ResponseMessage<bool>> ChangeGroups(QuoteRequest request, Func<string, string, CancellationToken, Task> change)
        {
            string[] unknown;
            lock (_store)
                unknown = request.Symbols.Where(s => !_store.Quotes.ContainsKey(s)).ToArray();
            if (unknown.Length > 0)
                return ResponseMessage<bool>.Create(false, "Unknown symbol: " + string.Join(",", unknown));

            foreach (var symbol in request.Symbols)
                foreach (var type in Enum.GetValues<QuoteSubscribeType>().Where(t => t != QuoteSubscribeType.None && request.Type.HasFlag(t)))
                    await change(Context.ConnectionId, symbol + "|" + type, default);
            return ResponseMessage<bool>.Create(true);
        }

        /// <summary>Keeps the stock and pushes it to the all-stocks subscribers.</summary>
        public Task PublishStock(Stock stock)
        {
            lock (_store)
                _store.Stocks[stock.Symbol] = stock;
            return Clients.Group(AllStocks).SendAsync("ReceiveStock", _store.Wrap(stock, stock.Symbol));
        }

        /// <summary>Merges the non-null parts of the quote into the kept one and pushes each to its subscribers, then the whole quote.</summary>
        public async Task PublishQuote(Quote quote)
        {
            var pushes = new List<(string Group, string Event, object Value)>();
            Quote kept;
            lock (_store)
            {
                if (!_store.Quotes.TryGetValue(quote.Symbol, out kept))
                    _store.Quotes[quote.Symbol] = kept = new Quote { Symbol = quote.Symbol };
                foreach (var part in Parts)
                {
                    var value = part.Property.GetValue(quote);
                    if (value == null)
                        continue;
                    part.Property.SetValue(kept, value);
                    pushes.Add((quote.Symbol + "|" + part.Type, part.Event, value));
                }
                pushes.Add((quote.Symbol + "|" + QuoteSubscribeType.Quote, "ReceiveQuote", kept));
            }
            foreach (var push in pushes)
                await Clients.Group(push.Group).SendAsync(push.Event, _store.Wrap(push.Value, quote.Symbol));
        }
    }
}
