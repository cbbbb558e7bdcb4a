/*
 * Wraps a SignalR hub connection for stock and quote push data. Eighteen typed buffers sit between
 * the connection's server-to-client messages and the caller's delegates, while the request methods
 * call hub methods by name. Each Subscribe overload first adds a delegate to its buffer, then
 * registers a connection handler for that buffer if none exists yet; the handler feeds every
 * received Transport into the buffer. SubscribeAllStocks and AddQuote can take snapshot handles
 * from the buffers before subscribing on the server, fetch the current state, and complete the
 * handles in a finally block. GetMessages reports each buffer's metrics, and Dispose releases the
 * base and then every buffer.
 */
using Microsoft.AspNetCore.SignalR.Client;
using Modal.OpenApi.Client.Buffer;
using Modal.OpenApi.Models;
using Modal.OpenApi.Models.Protocols;
using Modal.OpenApi.Models.Requests;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Modal.OpenApi.Client.Hubs
{
    /// <summary>
    /// 股票、報價推播服務中樞
    /// </summary>
    public abstract class StockQuoteHub : HubBase
    {
        /// <summary>
        /// One buffer per pushed payload type, eighteen in all; each pairs with one Subscribe
        /// overload, one connection message name, and one key in GetMessages. All are readonly and
        /// created in the constructor, so they are non-null for the hub's whole lifetime. A Feed
        /// connection handler is attached to a buffer only when its first Subscribe call runs.
        /// </summary>
        private readonly NoSeqNumBuffer<Stock> _stockBuffer;
        private readonly NoSeqNumBuffer<Quote> _quoteBuffer;
        private readonly NoSeqNumBuffer<QuoteStatus> _quoteStatusBuffer;
        private readonly NoSeqNumBuffer<QuoteOpenInterest> _quoteOpenInterestBuffer;
        private readonly NoSeqNumBuffer<QuoteSettlement> _quoteSettlementBuffer;
        private readonly NoSeqNumBuffer<Trade> _tradeBuffer;
        private readonly NoSeqNumBuffer<TheoreticalOpening> _theoreticalOpeningBuffer;
        private readonly NoSeqNumBuffer<OpeningPrice> _openingPriceBuffer;
        private readonly NoSeqNumBuffer<QuoteVolume> _quoteVolumeBuffer;
        private readonly NoSeqNumBuffer<HighPrice> _highPriceBuffer;
        private readonly NoSeqNumBuffer<LowPrice> _lowPriceBuffer;
        private readonly NoSeqNumBuffer<VWAPPrice> _vWAPPriceBuffer;
        private readonly NoSeqNumBuffer<AuctionInbalance> _auctionInbalanceBuffer;
        private readonly NoSeqNumBuffer<ClosingPrice> _closingPriceBuffer;
        private readonly NoSeqNumBuffer<AskOfferStats> _askOfferStatsBuffer;
        private readonly NoSeqNumBuffer<BidOfferStats> _bidOfferStatsBuffer;
        /// <summary>
        /// A single price band message carries a whole dictionary of PriceBand values keyed by
        /// string, rather than one PriceBand, so the buffer, the subscriber delegate, and the
        /// snapshot all use the dictionary type.
        /// </summary>
        private readonly NoSeqNumBuffer<Dictionary<string, PriceBand>> _priceBandBuffer;
        private readonly NoSeqNumBuffer<PreviousClosingPrice> _previousClosingPriceBuffer;

        /// <summary>
        /// HubUrl路徑
        /// 供衍生類別繼承後實作，回傳該Hub的網址路徑
        /// </summary>
        internal abstract string Segment { get; }


        /// <summary>
        /// Creates all eighteen buffers up front so every Subscribe, snapshot, metrics, and Dispose
        /// call can use them without null checks. No connection handlers are registered here; that
        /// waits until the first Subscribe call for each type.
        /// </summary>
        public StockQuoteHub(OpenApiFactory factory) : base(factory)
        {
            _stockBuffer = new NoSeqNumBuffer<Stock>();
            _quoteBuffer = new NoSeqNumBuffer<Quote>();
            _quoteStatusBuffer = new NoSeqNumBuffer<QuoteStatus>();
            _quoteOpenInterestBuffer = new NoSeqNumBuffer<QuoteOpenInterest>();
            _quoteSettlementBuffer = new NoSeqNumBuffer<QuoteSettlement>();
            _tradeBuffer = new NoSeqNumBuffer<Trade>();
            _theoreticalOpeningBuffer = new NoSeqNumBuffer<TheoreticalOpening>();
            _openingPriceBuffer = new NoSeqNumBuffer<OpeningPrice>();
            _quoteVolumeBuffer = new NoSeqNumBuffer<QuoteVolume>();
            _highPriceBuffer = new NoSeqNumBuffer<HighPrice>();
            _lowPriceBuffer = new NoSeqNumBuffer<LowPrice>();
            _vWAPPriceBuffer = new NoSeqNumBuffer<VWAPPrice>();
            _auctionInbalanceBuffer = new NoSeqNumBuffer<AuctionInbalance>();
            _closingPriceBuffer = new NoSeqNumBuffer<ClosingPrice>();
            _askOfferStatsBuffer = new NoSeqNumBuffer<AskOfferStats>();
            _bidOfferStatsBuffer = new NoSeqNumBuffer<BidOfferStats>();
            _priceBandBuffer = new NoSeqNumBuffer<Dictionary<string, PriceBand>>();
            _previousClosingPriceBuffer = new NoSeqNumBuffer<PreviousClosingPrice>();
        }

        /// <summary>
        /// Builds a new dictionary on every call, holding one metrics object per buffer. The keys
        /// are short labels that do not always match the type names: QuoteStatus is reported as
        /// "Status", AuctionInbalance as "Auction", AskOfferStats as "Ask", and so on. Callers must
        /// look up these exact strings.
        /// </summary>
        internal override Dictionary<string, object> GetMessages()
        {
            // Eighteen entries, one per buffer field. A buffer added to the class must also be
            // added here, or its metrics will be missing from the report.
            return new Dictionary<string, object>
            {
                { "Stock", _stockBuffer.GetMetrics() },
                { "Quote", _quoteBuffer.GetMetrics() },
                { "Status", _quoteStatusBuffer.GetMetrics() },
                { "OpenInterest", _quoteOpenInterestBuffer.GetMetrics() },
                { "Settlement", _quoteSettlementBuffer.GetMetrics()},
                { "Trade", _tradeBuffer.GetMetrics() },
                { "TheoreticalOpening", _theoreticalOpeningBuffer.GetMetrics() },
                { "Opening", _openingPriceBuffer.GetMetrics() },
                { "Volume", _quoteVolumeBuffer.GetMetrics() },
                { "High", _highPriceBuffer.GetMetrics() },
                { "Low", _lowPriceBuffer.GetMetrics() },
                { "VWAP", _vWAPPriceBuffer.GetMetrics() },
                { "Auction", _auctionInbalanceBuffer.GetMetrics() },
                { "Closing", _closingPriceBuffer.GetMetrics() },
                { "Ask", _askOfferStatsBuffer.GetMetrics() },
                { "Bid", _bidOfferStatsBuffer.GetMetrics() },
                { "PriceBand", _priceBandBuffer.GetMetrics() },
                { "PreviousClosing", _previousClosingPriceBuffer.GetMetrics() }
            };
        }


        #region Subscription event

        /// <summary>
        /// 訂閱股票變更事件
        /// </summary>
        /// <param name="subscription">訂閱處理委派</param>
        /// <returns>訂閱取消物件</returns>
        public IDisposable Subscribe(Func<Stock, Task> subscription)
        {
            // Each call adds another buffer subscriber; the hub handler is added once, for the
            // first. Disposing the returned handle removes its buffer subscriber, and the hub
            // handler with the last one.
            var subscribed = _stockBuffer.Subscribe(async transport => await subscription(transport));

            // The buffer subscription is made before the connection handler exists, so a delegate
            // is already in place when the first "ReceiveStock" message is handed to Add. The ??=
            // keeps one handler per buffer: with three Subscribe calls, HubConnection.On runs only
            // on the first, and the later calls reuse the stored Feed.
            _stockBuffer.Feed ??= HubConnection.On<Transport<Stock>>("ReceiveStock", async transport =>
            {
                // The handler awaits Add, so each received message is passed to the buffer exactly
                // once, whatever the number of subscribers. Delivery to the individual delegates
                // goes through the buffer's own subscriptions.
                await _stockBuffer.Add(transport);
            });
            // The caller keeps this handle; disposing it is the only way to end this delegate's
            // subscription.
            return subscribed;
        }

        /// <summary>
        /// 訂閱報價變更事件
        /// </summary>
        /// <param name="subscription">訂閱處理委派</param>
        /// <returns>訂閱取消物件</returns>
        public IDisposable Subscribe(Func<Quote, Task> subscription)
        {
            // A Transport<Quote> is passed where the delegate expects a Quote, so the transport
            // converts to its payload type. This one-argument overload and the Stock overload are
            // the only ones without a string key. The sixteen two-argument overloads differ only
            // by payload type, so a caller's lambda needs typed parameters or the call is
            // ambiguous.
            var subscribed = _quoteBuffer.Subscribe(async transport => await subscription(transport));

            // Same once-only handler pattern as for stocks, on the "ReceiveQuote" message name.
            // That name must match the server's name exactly.
            _quoteBuffer.Feed ??= HubConnection.On<Transport<Quote>>("ReceiveQuote", async transport =>
            {
                await _quoteBuffer.Add(transport);
            });
            return subscribed;
        }

        /// <summary>
        /// 訂閱狀態事件
        /// </summary>
        /// <param name="subscription">訂閱處理委派</param>
        /// <returns>訂閱取消物件</returns>
        public IDisposable Subscribe(Func<string, QuoteStatus, Task> subscription)
        {
            // The first entry of the transport's Parameters is handed to the delegate as the
            // string argument. If that entry is not a string, the as cast passes null instead of
            // throwing. The transport itself converts to the QuoteStatus payload.
            var subscribed = _quoteStatusBuffer.Subscribe(async transport => await subscription(transport.Parameters[0] as string, transport));

            // Connection message "ReceiveQuoteStatus" feeds the status buffer; the handler is
            // registered only while Feed is still null.
            _quoteStatusBuffer.Feed ??= HubConnection.On<Transport<QuoteStatus>>("ReceiveQuoteStatus", async transport =>
            {
                await _quoteStatusBuffer.Add(transport);
            });
            return subscribed;
        }

        /// <summary>
        /// 訂閱未平倉事件
        /// </summary>
        /// <param name="subscription">訂閱處理委派</param>
        /// <returns>訂閱取消物件</returns>
        public IDisposable Subscribe(Func<string, QuoteOpenInterest, Task> subscription)
        {
            // Same keyed pattern: Parameters[0] is passed as the string, or as null when it is not
            // a string, and the transport is passed as the QuoteOpenInterest payload.
            var subscribed = _quoteOpenInterestBuffer.Subscribe(async transport => await subscription(transport.Parameters[0] as string, transport));

            // Registers the "ReceiveQuoteOpenInterest" handler the first time this overload runs;
            // later calls reuse the stored Feed.
            _quoteOpenInterestBuffer.Feed ??= HubConnection.On<Transport<QuoteOpenInterest>>("ReceiveQuoteOpenInterest", async transport =>
            {
                await _quoteOpenInterestBuffer.Add(transport);
            });
            return subscribed;
        }

        /// <summary>
        /// 訂閱結算事件
        /// </summary>
        /// <param name="subscription">訂閱處理委派</param>
        /// <returns>訂閱取消物件</returns>
        public IDisposable Subscribe(Func<string, QuoteSettlement, Task> subscription)
        {
            // Keyed settlement delegate. Parameters[0] is passed as the string argument, and the
            // transport is converted to QuoteSettlement.
            var subscribed = _quoteSettlementBuffer.Subscribe(async transport => await subscription(transport.Parameters[0] as string, transport));

            // The "ReceiveQuoteSettlement" handler is attached once; every message it receives is
            // added to the settlement buffer.
            _quoteSettlementBuffer.Feed ??= HubConnection.On<Transport<QuoteSettlement>>("ReceiveQuoteSettlement", async transport =>
            {
                await _quoteSettlementBuffer.Add(transport);
            });
            return subscribed;
        }

        /// <summary>
        /// 訂閱成交資訊事件
        /// </summary>
        /// <param name="subscription">訂閱處理委派</param>
        /// <returns>訂閱取消物件</returns>
        public IDisposable Subscribe(Func<string, Trade, Task> subscription)
        {
            // Keyed trade delegate. Parameters[0] is passed as the string, and the transport is
            // passed as the Trade payload.
            var subscribed = _tradeBuffer.Subscribe(async transport => await subscription(transport.Parameters[0] as string, transport));

            // The connection message is named "ReceiveLastTrade", not "ReceiveTrade". It matches
            // the LastTrade field that AddQuoteWithSnapshot reads from each Quote.
            _tradeBuffer.Feed ??= HubConnection.On<Transport<Trade>>("ReceiveLastTrade", async transport =>
            {
                await _tradeBuffer.Add(transport);
            });
            return subscribed;
        }

        /// <summary>
        /// 訂閱集合競價理論開盤事件
        /// </summary>
        /// <param name="subscription">訂閱處理委派</param>
        /// <returns>訂閱取消物件</returns>
        public IDisposable Subscribe(Func<string, TheoreticalOpening, Task> subscription)
        {
            // Keyed theoretical-opening delegate. Parameters[0] is passed as the string and the
            // transport as TheoreticalOpening.
            var subscribed = _theoreticalOpeningBuffer.Subscribe(async transport => await subscription(transport.Parameters[0] as string, transport));

            // The "ReceiveTheoreticalOpening" handler is added once and feeds its buffer.
            _theoreticalOpeningBuffer.Feed ??= HubConnection.On<Transport<TheoreticalOpening>>("ReceiveTheoreticalOpening", async transport =>
            {
                await _theoreticalOpeningBuffer.Add(transport);
            });
            return subscribed;
        }

        /// <summary>
        /// 訂閱開盤事件
        /// </summary>
        /// <param name="subscription">訂閱處理委派</param>
        /// <returns>訂閱取消物件</returns>
        public IDisposable Subscribe(Func<string, OpeningPrice, Task> subscription)
        {
            // Keyed opening-price delegate; this type is selected by the
            // QuoteSubscribeType.Opening flag in AddQuote.
            var subscribed = _openingPriceBuffer.Subscribe(async transport => await subscription(transport.Parameters[0] as string, transport));

            // The "ReceiveOpeningPrice" handler is registered on first use only.
            _openingPriceBuffer.Feed ??= HubConnection.On<Transport<OpeningPrice>>("ReceiveOpeningPrice", async transport =>
            {
                await _openingPriceBuffer.Add(transport);
            });
            return subscribed;
        }

        /// <summary>
        /// 訂閱累計成交量事件
        /// </summary>
        /// <param name="subscription">訂閱處理委派</param>
        /// <returns>訂閱取消物件</returns>
        public IDisposable Subscribe(Func<string, QuoteVolume, Task> subscription)
        {
            // Keyed volume delegate; its snapshot data comes from the Quote's Volume field, under
            // the QuoteVolume flag.
            var subscribed = _quoteVolumeBuffer.Subscribe(async transport => await subscription(transport.Parameters[0] as string, transport));

            // Message name "ReceiveQuoteVolume" feeds the volume buffer through a single
            // registered handler.
            _quoteVolumeBuffer.Feed ??= HubConnection.On<Transport<QuoteVolume>>("ReceiveQuoteVolume", async transport =>
            {
                await _quoteVolumeBuffer.Add(transport);
            });
            return subscribed;
        }

        /// <summary>
        /// 訂閱當日最高價事件
        /// </summary>
        /// <param name="subscription">訂閱處理委派</param>
        /// <returns>訂閱取消物件</returns>
        public IDisposable Subscribe(Func<string, HighPrice, Task> subscription)
        {
            // Keyed high-price delegate, paired with the High flag and the Quote's High field.
            var subscribed = _highPriceBuffer.Subscribe(async transport => await subscription(transport.Parameters[0] as string, transport));

            // The "ReceiveHighPrice" handler is registered once.
            _highPriceBuffer.Feed ??= HubConnection.On<Transport<HighPrice>>("ReceiveHighPrice", async transport =>
            {
                await _highPriceBuffer.Add(transport);
            });
            return subscribed;
        }

        /// <summary>
        /// 訂閱當日最低價事件
        /// </summary>
        /// <param name="subscription">訂閱處理委派</param>
        /// <returns>訂閱取消物件</returns>
        public IDisposable Subscribe(Func<string, LowPrice, Task> subscription)
        {
            // Keyed low-price delegate, paired with the Low flag and the Quote's Low field.
            var subscribed = _lowPriceBuffer.Subscribe(async transport => await subscription(transport.Parameters[0] as string, transport));

            // The "ReceiveLowPrice" handler is registered once.
            _lowPriceBuffer.Feed ??= HubConnection.On<Transport<LowPrice>>("ReceiveLowPrice", async transport =>
            {
                await _lowPriceBuffer.Add(transport);
            });
            return subscribed;
        }

        /// <summary>
        /// 訂閱成交量加權平均價事件
        /// </summary>
        /// <param name="subscription">訂閱處理委派</param>
        /// <returns>訂閱取消物件</returns>
        public IDisposable Subscribe(Func<string, VWAPPrice, Task> subscription)
        {
            // Keyed VWAP delegate; the field name starts with a lowercase v, and this is the only
            // buffer named that way.
            var subscribed = _vWAPPriceBuffer.Subscribe(async transport => await subscription(transport.Parameters[0] as string, transport));

            // The "ReceiveVWAPPrice" handler is registered once.
            _vWAPPriceBuffer.Feed ??= HubConnection.On<Transport<VWAPPrice>>("ReceiveVWAPPrice", async transport =>
            {
                await _vWAPPriceBuffer.Add(transport);
            });
            return subscribed;
        }

        /// <summary>
        /// 訂閱集合競價最新揭示事件
        /// </summary>
        /// <param name="subscription">訂閱處理委派</param>
        /// <returns>訂閱取消物件</returns>
        public IDisposable Subscribe(Func<string, AuctionInbalance, Task> subscription)
        {
            // Keyed auction delegate. The type and message name are spelled "Inbalance", and the
            // hub message name must keep that spelling to match the server.
            var subscribed = _auctionInbalanceBuffer.Subscribe(async transport => await subscription(transport.Parameters[0] as string, transport));

            // The "ReceiveAuctionInbalance" handler is registered once.
            _auctionInbalanceBuffer.Feed ??= HubConnection.On<Transport<AuctionInbalance>>("ReceiveAuctionInbalance", async transport =>
            {
                await _auctionInbalanceBuffer.Add(transport);
            });
            return subscribed;
        }

        /// <summary>
        /// 訂閱收盤價事件
        /// </summary>
        /// <param name="subscription">訂閱處理委派</param>
        /// <returns>訂閱取消物件</returns>
        public IDisposable Subscribe(Func<string, ClosingPrice, Task> subscription)
        {
            // Keyed closing-price delegate, paired with the Closing flag and the Quote's Closing
            // field.
            var subscribed = _closingPriceBuffer.Subscribe(async transport => await subscription(transport.Parameters[0] as string, transport));

            // The "ReceiveClosingPrice" handler is registered once.
            _closingPriceBuffer.Feed ??= HubConnection.On<Transport<ClosingPrice>>("ReceiveClosingPrice", async transport =>
            {
                await _closingPriceBuffer.Add(transport);
            });
            return subscribed;
        }

        /// <summary>
        /// 訂閱買氣力道事件
        /// </summary>
        /// <param name="subscription">訂閱處理委派</param>
        /// <returns>訂閱取消物件</returns>
        public IDisposable Subscribe(Func<string, AskOfferStats, Task> subscription)
        {
            // Keyed AskOfferStats delegate, selected by the Ask flag and filled from the Quote's
            // Ask field.
            var subscribed = _askOfferStatsBuffer.Subscribe(async transport => await subscription(transport.Parameters[0] as string, transport));

            // The "ReceiveAskOfferStats" handler is registered once.
            _askOfferStatsBuffer.Feed ??= HubConnection.On<Transport<AskOfferStats>>("ReceiveAskOfferStats", async transport =>
            {
                await _askOfferStatsBuffer.Add(transport);
            });
            return subscribed;
        }

        /// <summary>
        /// 訂閱賣氣力道事件
        /// </summary>
        /// <param name="subscription">訂閱處理委派</param>
        /// <returns>訂閱取消物件</returns>
        public IDisposable Subscribe(Func<string, BidOfferStats, Task> subscription)
        {
            // Keyed BidOfferStats delegate, selected by the Bid flag and filled from the Quote's
            // Bid field.
            var subscribed = _bidOfferStatsBuffer.Subscribe(async transport => await subscription(transport.Parameters[0] as string, transport));

            // The "ReceiveBidOfferStats" handler is registered once.
            _bidOfferStatsBuffer.Feed ??= HubConnection.On<Transport<BidOfferStats>>("ReceiveBidOfferStats", async transport =>
            {
                await _bidOfferStatsBuffer.Add(transport);
            });
            return subscribed;
        }

        /// <summary>
        /// 訂閱檔位資訊事件
        /// </summary>
        /// <param name="subscription">訂閱處理委派</param>
        /// <returns>訂閱取消物件</returns>
        public IDisposable Subscribe(Func<string, Dictionary<string, PriceBand>, Task> subscription)
        {
            // Keyed price-band delegate. Its payload is the whole dictionary from one message, so
            // the delegate receives every band of that message at once.
            var subscribed = _priceBandBuffer.Subscribe(async transport => await subscription(transport.Parameters[0] as string, transport));

            // The message name is plural, "ReceivePriceBands", while the buffer and flag names are
            // singular.
            _priceBandBuffer.Feed ??= HubConnection.On<Transport<Dictionary<string, PriceBand>>>("ReceivePriceBands", async transport =>
            {
                await _priceBandBuffer.Add(transport);
            });
            return subscribed;
        }

        /// <summary>
        /// 訂閱昨日收盤價事件
        /// </summary>
        /// <param name="subscription">訂閱處理委派</param>
        /// <returns>訂閱取消物件</returns>
        public IDisposable Subscribe(Func<string, PreviousClosingPrice, Task> subscription)
        {
            // Keyed previous-closing delegate, paired with the PreviousClosing flag and field.
            var subscribed = _previousClosingPriceBuffer.Subscribe(async transport => await subscription(transport.Parameters[0] as string, transport));

            // The "ReceivePreviousClosingPrice" handler is registered once. It is the last of the
            // eighteen buffer feeds.
            _previousClosingPriceBuffer.Feed ??= HubConnection.On<Transport<PreviousClosingPrice>>("ReceivePreviousClosingPrice", async transport =>
            {
                await _previousClosingPriceBuffer.Add(transport);
            });
            return subscribed;
        }

        #endregion


        #region Methods

        #region Stock

        /// <summary>
        /// 取得全市場股票清單
        /// </summary>
        public async Task<ResponseMessage<Stock[]>> GetAllStocks()
        {
            // The inner call returns full transports, and the same call supplies the snapshot data
            // in SubscribeAllStocksWithSnapshot. This public method keeps only the payloads.
            var response = await GetInnerAllStocks();
            // On failure, only the server's message is carried into a new typed response, because
            // the transport array cannot be returned as a Stock array.
            if (!response.Ok)
                return ResponseMessage<Stock[]>.Create(response.Message);

            // Keeps the server's order: element i of the result is the Value of transport i. An
            // empty transport array gives an empty Stock array.
            return ResponseMessage<Stock[]>.Create(response.Value.Select(item => item.Value).ToArray());
        }

        /// <summary>
        /// 取得全市場股票清單
        /// </summary>
        private async Task<ResponseMessage<Transport<Stock>[]>> GetInnerAllStocks()
            => await HubConnection.InvokeAsync<ResponseMessage<Transport<Stock>[]>>("GetAllStocks");

        /// <summary>
        /// 取得指定代碼集合的股票清單
        /// </summary>
        public async Task<ResponseMessage<Stock[]>> GetStocks(params string[] stocks)
            => await HubConnection.InvokeAsync<ResponseMessage<Stock[]>>("GetInStocks", (object)stocks);


        /// <summary>
        /// 加入全市場股票訂閱
        /// </summary>
        /// <param name="withSnapshot">附帶送出訂閱快照</param>
        public Task<ResponseMessage<bool>> SubscribeAllStocks(bool withSnapshot = true)
        {
            // With withSnapshot true (the default), the snapshot path wraps the same live
            // subscribe call; with false, only the server subscription is made and no buffer
            // snapshot is taken.
            if (withSnapshot)
                return SubscribeAllStocksWithSnapshot();
            else
                return SubscribeAllStocksLive();
        }

        /// <summary>
        /// 加入全市場股票訂閱 (附帶訂閱快照)
        /// </summary>
        private async Task<ResponseMessage<bool>> SubscribeAllStocksWithSnapshot()
        {
            // The handle is taken before the server subscribe call, so it is already in place when
            // stock updates from the new subscription start arriving.
            var snapshot = _stockBuffer.CreateSnapshot();

            // This stays null unless the fetch succeeds. The finally block then passes an empty
            // array, so the snapshot is completed on every exit, including an early return or an
            // exception.
            Transport<Stock>[] stocks = null;
            try
            {
                // The subscription is made before the fetch, so nothing falls between the fetched
                // state and the live updates that follow it.
                var response = await SubscribeAllStocksLive();
                // If the server rejects the subscription, its response is returned unchanged, and
                // the finally block completes the snapshot with an empty array.
                if (!response.Ok)
                    return response;

                // A failed fetch turns into a false result carrying the fetch's message, even
                // though the live subscription has already succeeded on the server.
                var data = await GetInnerAllStocks();
                if (!data.Ok)
                    return ResponseMessage<bool>.Create(false, data.Message);

                // Assigned only after both calls succeed. For example, a fetch returning 1,500
                // transports hands all 1,500 to the snapshot; any failure before this point hands
                // it zero.
                stocks = data.Value;

                // The subscribe response, not the fetch response, is what the caller sees on
                // success.
                return response;
            }
            finally
            {
                // 呼叫快照
                await snapshot.Invoke((stocks ?? new Transport<Stock>[0]));
            }
        }

        /// <summary>
        /// 加入全市場股票訂閱
        /// </summary>
        private async Task<ResponseMessage<bool>> SubscribeAllStocksLive()
            => await HubConnection.InvokeAsync<ResponseMessage<bool>>("SubscribeAllStocks");

        #endregion


        #region Quote

        /// <summary>
        /// 取得報價資訊訂閱快照集合 (selector)
        /// </summary>
        /// <param name="symbols">股票代碼列表</param>
        /// <exception cref="System.ArgumentNullException">symbols is null.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">symbols 長度小於等於 0</exception>
        public async Task<ResponseMessage<Quote[]>> GetQuote(params string[] symbols)
        {
            // Validation happens before any hub call. A null array throws rather than returning a
            // failed response.
            if (symbols == null)
                throw new ArgumentNullException(nameof(symbols), $"{nameof(symbols)} is null.");

            // An empty array, for example from calling GetQuote() with no arguments, is rejected
            // the same way instead of being sent to the server.
            if (symbols.Length == 0)
                throw new ArgumentOutOfRangeException(nameof(symbols), $"{nameof(symbols)} length is less than or equal to zero.");


            // Uses the same inner fetch as AddQuoteWithSnapshot, which needs the full transports
            // for SeqNum and per-field splitting.
            var response = await GetInnerQuote(symbols);
            if (!response.Ok)
                return ResponseMessage<Quote[]>.Create(response.Message);

            // Keeps only each transport's Quote payload, in server order.
            return ResponseMessage<Quote[]>.Create(response.Value.Select(item => item.Value).ToArray());
        }

        /// <summary>
        /// 取得報價資訊訂閱快照集合 (selector)
        /// </summary>
        private async Task<ResponseMessage<Transport<Quote>[]>> GetInnerQuote(string[] symbols)
            => await HubConnection.InvokeAsync<ResponseMessage<Transport<Quote>[]>>("GetQuote", (object)symbols);


        /// <summary>
        /// 加入報價資訊訂閱 (selector)
        /// </summary>
        /// <param name="request">訂閱請求物件</param>
        /// <param name="withSnapshot">附帶送出訂閱快照</param>
        /// <exception cref="System.ArgumentNullException">Request is null.</exception>
        /// <exception cref="System.ArgumentException">Request Type is None.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">Symbols 長度小於等於 0</exception>
        public Task<ResponseMessage<bool>> AddQuote(QuoteRequest request, bool withSnapshot = true)
        {
            // All three checks run synchronously, before a Task is returned. A bad request
            // therefore throws directly at the call site instead of faulting the returned task.
            if (request == null)
                throw new ArgumentNullException(nameof(request), $"{nameof(request)} is null.");

            // Only exactly None is rejected. Any combination of flags passes, and each set flag is
            // handled separately later.
            if (request.Type == QuoteSubscribeType.None)
                throw new ArgumentException("Request Type is None", $"{nameof(request)}.{nameof(request.Type)}");

            // Symbols must hold at least one code; a zero-length array throws here.
            if (request.Symbols.Length == 0)
                throw new ArgumentOutOfRangeException($"{nameof(request)}.{nameof(request.Symbols)}", $"{nameof(request)}.{nameof(request.Symbols)} length is less than or equal to zero.");


            // The snapshot path takes buffer handles and fetches quotes around the same
            // AddQuoteLive call that the live-only path makes directly.
            if (withSnapshot)
                return AddQuoteWithSnapshot(request);
            else
                return AddQuoteLive(request);
        }

        /// <summary>
        /// 加入報價資訊訂閱 (附帶訂閱快照)
        /// </summary>
        private async Task<ResponseMessage<bool>> AddQuoteWithSnapshot(QuoteRequest request)
        {
            // One optional handle per quote-related buffer; the stock buffer is not included. A
            // handle stays null when its flag is absent, and the finally block skips null handles.
            Func<Transport<Quote>[], Task> snapshotQuote = null;
            Func<Transport<QuoteStatus>[], Task> snapshotQuoteStatus = null;
            Func<Transport<QuoteOpenInterest>[], Task> snapshotQuoteOpenInterest = null;
            Func<Transport<QuoteSettlement>[], Task> snapshotQuoteSettlement = null;
            Func<Transport<Trade>[], Task> snapshotTrade = null;
            Func<Transport<TheoreticalOpening>[], Task> snapshotTheoreticalOpening = null;
            Func<Transport<OpeningPrice>[], Task> snapshotOpeningPrice = null;
            Func<Transport<QuoteVolume>[], Task> snapshotQuoteVolume = null;
            Func<Transport<HighPrice>[], Task> snapshotHighPrice = null;
            Func<Transport<LowPrice>[], Task> snapshotLowPrice = null;
            Func<Transport<VWAPPrice>[], Task> snapshotVWAPPrice = null;
            Func<Transport<AuctionInbalance>[], Task> snapshotAuctionInbalance = null;
            Func<Transport<ClosingPrice>[], Task> snapshotClosingPrice = null;
            Func<Transport<AskOfferStats>[], Task> snapshotAskOfferStats = null;
            Func<Transport<BidOfferStats>[], Task> snapshotBidOfferStats = null;
            Func<Transport<Dictionary<string, PriceBand>>[], Task> snapshotPriceBand = null;
            Func<Transport<PreviousClosingPrice>[], Task> snapshotPreviousClosingPrice = null;

            // These lists are created before the try block, so the finally block can always turn
            // them into arrays. A list stays empty when the fetch fails or returns no data for
            // that type.
            var quotes = new List<Transport<Quote>>();
            var quoteStatus = new List<Transport<QuoteStatus>>();
            var quoteOpenInterest = new List<Transport<QuoteOpenInterest>>();
            var quoteSettlement = new List<Transport<QuoteSettlement>>();
            var trade = new List<Transport<Trade>>();
            var theoreticalOpening = new List<Transport<TheoreticalOpening>>();
            var openingPrice = new List<Transport<OpeningPrice>>();
            var quoteVolume = new List<Transport<QuoteVolume>>();
            var highPrice = new List<Transport<HighPrice>>();
            var lowPrice = new List<Transport<LowPrice>>();
            var vWAPPrice = new List<Transport<VWAPPrice>>();
            var auctionInbalance = new List<Transport<AuctionInbalance>>();
            var closingPrice = new List<Transport<ClosingPrice>>();
            var askOfferStats = new List<Transport<AskOfferStats>>();
            var bidOfferStats = new List<Transport<BidOfferStats>>();
            var priceBand = new List<Transport<Dictionary<string, PriceBand>>>();
            var previousClosingPrice = new List<Transport<PreviousClosingPrice>>();
            try
            {
                // Handles are taken before the server subscription, one for each flag set. For
                // example, Type = Quote | Trade takes two handles and leaves the other fifteen
                // null.
                if (request.Type.HasFlag(QuoteSubscribeType.Quote))
                    snapshotQuote = _quoteBuffer.CreateSnapshot();

                if (request.Type.HasFlag(QuoteSubscribeType.Status))
                    snapshotQuoteStatus = _quoteStatusBuffer.CreateSnapshot();

                if (request.Type.HasFlag(QuoteSubscribeType.OpenInterest))
                    snapshotQuoteOpenInterest = _quoteOpenInterestBuffer.CreateSnapshot();

                if (request.Type.HasFlag(QuoteSubscribeType.Settlement))
                    snapshotQuoteSettlement = _quoteSettlementBuffer.CreateSnapshot();

                if (request.Type.HasFlag(QuoteSubscribeType.Trade))
                    snapshotTrade = _tradeBuffer.CreateSnapshot();

                if (request.Type.HasFlag(QuoteSubscribeType.TheoreticalOpening))
                    snapshotTheoreticalOpening = _theoreticalOpeningBuffer.CreateSnapshot();

                if (request.Type.HasFlag(QuoteSubscribeType.Opening))
                    snapshotOpeningPrice = _openingPriceBuffer.CreateSnapshot();

                if (request.Type.HasFlag(QuoteSubscribeType.QuoteVolume))
                    snapshotQuoteVolume = _quoteVolumeBuffer.CreateSnapshot();

                if (request.Type.HasFlag(QuoteSubscribeType.High))
                    snapshotHighPrice = _highPriceBuffer.CreateSnapshot();

                if (request.Type.HasFlag(QuoteSubscribeType.Low))
                    snapshotLowPrice = _lowPriceBuffer.CreateSnapshot();

                if (request.Type.HasFlag(QuoteSubscribeType.VWAP))
                    snapshotVWAPPrice = _vWAPPriceBuffer.CreateSnapshot();

                if (request.Type.HasFlag(QuoteSubscribeType.Auction))
                    snapshotAuctionInbalance = _auctionInbalanceBuffer.CreateSnapshot();

                if (request.Type.HasFlag(QuoteSubscribeType.Closing))
                    snapshotClosingPrice = _closingPriceBuffer.CreateSnapshot();

                if (request.Type.HasFlag(QuoteSubscribeType.Ask))
                    snapshotAskOfferStats = _askOfferStatsBuffer.CreateSnapshot();

                if (request.Type.HasFlag(QuoteSubscribeType.Bid))
                    snapshotBidOfferStats = _bidOfferStatsBuffer.CreateSnapshot();

                if (request.Type.HasFlag(QuoteSubscribeType.PriceBand))
                    snapshotPriceBand = _priceBandBuffer.CreateSnapshot();

                if (request.Type.HasFlag(QuoteSubscribeType.PreviousClosing))
                    snapshotPreviousClosingPrice = _previousClosingPriceBuffer.CreateSnapshot();


                // The subscription is made only after every requested handle exists. A rejected
                // subscription returns its response, and the finally block completes each handle
                // with an empty array.
                var response = await AddQuoteLive(request);
                if (!response.Ok)
                    return response;

                // If the snapshot fetch fails, the method returns the fetch error, and the
                // snapshots are completed with empty arrays.
                var responseSnapshot = await GetInnerQuote(request.Symbols);
                if (!responseSnapshot.Ok)
                    return ResponseMessage<bool>.Create(false, responseSnapshot.Message);

                // Each fetched Quote is split into the per-type lists. Every extracted entry
                // reuses the source transport's SeqNum and passes the quote's Symbol as the third
                // Create argument.
                for (var i = 0; i < responseSnapshot.Value.Length; i++)
                {
                    var transport = responseSnapshot.Value[i];

                    // The Quote flag takes the whole transport as it is; every other flag takes
                    // one field of the quote.
                    if (request.Type.HasFlag(QuoteSubscribeType.Quote))
                        quotes.Add(transport);

                    // A field is added only when its flag is set and the field is non-null. For
                    // two fetched symbols where only one has a Status, the status snapshot
                    // receives one entry.
                    if (request.Type.HasFlag(QuoteSubscribeType.Status) && transport.Value.Status != null)
                        quoteStatus.Add(Transport<QuoteStatus>.Create(transport.Value.Status, transport.SeqNum, transport.Value.Symbol));

                    if (request.Type.HasFlag(QuoteSubscribeType.OpenInterest) && transport.Value.OpenInterest != null)
                        quoteOpenInterest.Add(Transport<QuoteOpenInterest>.Create(transport.Value.OpenInterest, transport.SeqNum, transport.Value.Symbol));

                    if (request.Type.HasFlag(QuoteSubscribeType.Settlement) && transport.Value.Settlement != null)
                        quoteSettlement.Add(Transport<QuoteSettlement>.Create(transport.Value.Settlement, transport.SeqNum, transport.Value.Symbol));

                    // The Trade flag reads the LastTrade field, matching the "ReceiveLastTrade"
                    // message name.
                    if (request.Type.HasFlag(QuoteSubscribeType.Trade) && transport.Value.LastTrade != null)
                        trade.Add(Transport<Trade>.Create(transport.Value.LastTrade, transport.SeqNum, transport.Value.Symbol));

                    if (request.Type.HasFlag(QuoteSubscribeType.TheoreticalOpening) && transport.Value.TheoreticalOpening != null)
                        theoreticalOpening.Add(Transport<TheoreticalOpening>.Create(transport.Value.TheoreticalOpening, transport.SeqNum, transport.Value.Symbol));

                    if (request.Type.HasFlag(QuoteSubscribeType.Opening) && transport.Value.Opening != null)
                        openingPrice.Add(Transport<OpeningPrice>.Create(transport.Value.Opening, transport.SeqNum, transport.Value.Symbol));

                    if (request.Type.HasFlag(QuoteSubscribeType.QuoteVolume) && transport.Value.Volume != null)
                        quoteVolume.Add(Transport<QuoteVolume>.Create(transport.Value.Volume, transport.SeqNum, transport.Value.Symbol));

                    if (request.Type.HasFlag(QuoteSubscribeType.High) && transport.Value.High != null)
                        highPrice.Add(Transport<HighPrice>.Create(transport.Value.High, transport.SeqNum, transport.Value.Symbol));

                    if (request.Type.HasFlag(QuoteSubscribeType.Low) && transport.Value.Low != null)
                        lowPrice.Add(Transport<LowPrice>.Create(transport.Value.Low, transport.SeqNum, transport.Value.Symbol));

                    if (request.Type.HasFlag(QuoteSubscribeType.VWAP) && transport.Value.VWAP != null)
                        vWAPPrice.Add(Transport<VWAPPrice>.Create(transport.Value.VWAP, transport.SeqNum, transport.Value.Symbol));

                    if (request.Type.HasFlag(QuoteSubscribeType.Auction) && transport.Value.Auction != null)
                        auctionInbalance.Add(Transport<AuctionInbalance>.Create(transport.Value.Auction, transport.SeqNum, transport.Value.Symbol));

                    if (request.Type.HasFlag(QuoteSubscribeType.Closing) && transport.Value.Closing != null)
                        closingPrice.Add(Transport<ClosingPrice>.Create(transport.Value.Closing, transport.SeqNum, transport.Value.Symbol));

                    if (request.Type.HasFlag(QuoteSubscribeType.Ask) && transport.Value.Ask != null)
                        askOfferStats.Add(Transport<AskOfferStats>.Create(transport.Value.Ask, transport.SeqNum, transport.Value.Symbol));

                    if (request.Type.HasFlag(QuoteSubscribeType.Bid) && transport.Value.Bid != null)
                        bidOfferStats.Add(Transport<BidOfferStats>.Create(transport.Value.Bid, transport.SeqNum, transport.Value.Symbol));

                    // The Quote's PriceBands dictionary is wrapped as one entry, so one snapshot
                    // entry carries all of that symbol's bands.
                    if (request.Type.HasFlag(QuoteSubscribeType.PriceBand) && transport.Value.PriceBands != null)
                        priceBand.Add(Transport<Dictionary<string, PriceBand>>.Create(transport.Value.PriceBands, transport.SeqNum, transport.Value.Symbol));

                    if (request.Type.HasFlag(QuoteSubscribeType.PreviousClosing) && transport.Value.PreviousClosing != null)
                        previousClosingPrice.Add(Transport<PreviousClosingPrice>.Create(transport.Value.PreviousClosing, transport.SeqNum, transport.Value.Symbol));
                }
                // Success returns the AddQuote response; the fetched data reaches subscribers only
                // through the snapshot handles in the finally block.
                return response;
            }
            finally
            {
                // 呼叫快照
                if (snapshotQuote != null)
                    await snapshotQuote.Invoke(quotes.ToArray());

                // Handles are completed one at a time, in the fixed order Quote, Status,
                // OpenInterest, and onward to PreviousClosing, each awaited before the next. A
                // requested type with no fetched data still gets an empty array.
                if (snapshotQuoteStatus != null)
                    await snapshotQuoteStatus.Invoke(quoteStatus.ToArray());

                if (snapshotQuoteOpenInterest != null)
                    await snapshotQuoteOpenInterest.Invoke(quoteOpenInterest.ToArray());

                if (snapshotQuoteSettlement != null)
                    await snapshotQuoteSettlement.Invoke(quoteSettlement.ToArray());

                if (snapshotTrade != null)
                    await snapshotTrade.Invoke(trade.ToArray());

                if (snapshotTheoreticalOpening != null)
                    await snapshotTheoreticalOpening.Invoke(theoreticalOpening.ToArray());

                if (snapshotOpeningPrice != null)
                    await snapshotOpeningPrice.Invoke(openingPrice.ToArray());

                if (snapshotQuoteVolume != null)
                    await snapshotQuoteVolume.Invoke(quoteVolume.ToArray());

                if (snapshotHighPrice != null)
                    await snapshotHighPrice.Invoke(highPrice.ToArray());

                if (snapshotLowPrice != null)
                    await snapshotLowPrice.Invoke(lowPrice.ToArray());

                if (snapshotVWAPPrice != null)
                    await snapshotVWAPPrice.Invoke(vWAPPrice.ToArray());

                if (snapshotAuctionInbalance != null)
                    await snapshotAuctionInbalance.Invoke(auctionInbalance.ToArray());

                if (snapshotClosingPrice != null)
                    await snapshotClosingPrice.Invoke(closingPrice.ToArray());

                if (snapshotAskOfferStats != null)
                    await snapshotAskOfferStats.Invoke(askOfferStats.ToArray());

                if (snapshotBidOfferStats != null)
                    await snapshotBidOfferStats.Invoke(bidOfferStats.ToArray());

                if (snapshotPriceBand != null)
                    await snapshotPriceBand.Invoke(priceBand.ToArray());

                // The last handle. Every non-null handle created above is completed exactly once,
                // on every exit from the try block.
                if (snapshotPreviousClosingPrice != null)
                    await snapshotPreviousClosingPrice.Invoke(previousClosingPrice.ToArray());
            }
        }

        /// <summary>
        /// 加入報價資訊訂閱 (selector)
        /// </summary>
        private async Task<ResponseMessage<bool>> AddQuoteLive(QuoteRequest request)
            => await HubConnection.InvokeAsync<ResponseMessage<bool>>("AddQuote", (object)request);

        /// <summary>
        /// 移除報價資訊訂閱 (selector)
        /// </summary>
        /// <param name="request">訂閱請求物件</param>
        /// <exception cref="System.ArgumentNullException">request is null.</exception>
        /// <exception cref="System.ArgumentException">Request Type is None.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">request.Symbols 長度小於等於 0</exception>
        public async Task<ResponseMessage<bool>> RemoveQuote(QuoteRequest request)
        {
            // The same three checks as AddQuote, thrown synchronously before any hub call.
            if (request == null)
                throw new ArgumentNullException(nameof(request), $"{nameof(request)} is null.");

            if (request.Type == QuoteSubscribeType.None)
                throw new ArgumentException("Request Type is None", $"{nameof(request)}.{nameof(request.Type)}");

            if (request.Symbols.Length == 0)
                throw new ArgumentOutOfRangeException($"{nameof(request)}.{nameof(request.Symbols)}", $"{nameof(request)}.{nameof(request.Symbols)} length is less than or equal to zero.");


            // This only asks the server to stop sending. Local buffers, their Feed handlers, and
            // caller subscriptions stay as they are until disposed.
            return await HubConnection.InvokeAsync<ResponseMessage<bool>>("RemoveQuote", (object)request);

        }

        #endregion

        #endregion


        /// <summary>
        /// The base is disposed first, then all eighteen buffers.
        /// </summary>
        public override void Dispose()
        {
            // Runs before the buffers are disposed.
            base.Dispose();

            // Each buffer is disposed in field order. A buffer added to the class needs a matching
            // line here as well.
            _stockBuffer.Dispose();
            _quoteBuffer.Dispose();
            _quoteStatusBuffer.Dispose();
            _quoteOpenInterestBuffer.Dispose();
            _quoteSettlementBuffer.Dispose();
            _tradeBuffer.Dispose();
            _theoreticalOpeningBuffer.Dispose();
            _openingPriceBuffer.Dispose();
            _quoteVolumeBuffer.Dispose();
            _highPriceBuffer.Dispose();
            _lowPriceBuffer.Dispose();
            _vWAPPriceBuffer.Dispose();
            _auctionInbalanceBuffer.Dispose();
            _closingPriceBuffer.Dispose();
            _askOfferStatsBuffer.Dispose();
            _bidOfferStatsBuffer.Dispose();
            _priceBandBuffer.Dispose();
            _previousClosingPriceBuffer.Dispose();
        }
    }
}
