/*
 * Publishes and subscribes to stock and quote market data through the IVClient held by
 * VTypedClient, mapping each model type to a fixed key path. Whole Quote and Stock records sit at
 * "Quote" or "Stock", then channel, then symbol, while each quote part sits one segment deeper
 * under a member name such as "Status", "Bid" or "High". Send overloads write with
 * BaseClient.State under PublishChannel, and Subscribe overloads read the matching path under
 * SubscribeChannel. A part sent by one client therefore reaches subscribers whose channel and
 * symbol match. The C# type of the sent value, or of the handler's token, selects the overload.
 */
#nullable enable
#pragma warning disable // Disable all warnings
namespace Modal.API.Commands.TypedClients {
	using System;
	using System.Collections.Generic;
	using System.Collections.Immutable;

	using System.Linq.Expressions;
	using System.Threading.Tasks;

	using V.DB;
	using V.DB.PubSub;
	using V.Json;

	using Modal.API.Commands.Models;
	using Modal.API.Commands.Util;
	using U = Modal.OMS.Models;
	
	/// <summary>
	/// The Subscribe overloads whose handler takes a Token of each listed type satisfy these
	/// interfaces; Subscribe overloads for TheoreticalOpening, OpeningPrice and AuctionInbalance
	/// also exist but are not in this list.
	/// </summary>
	public class VStockQuoteClient: VTypedClient, IVValueSubscriberClient<Modal.OMS.Models.Quote, string>, IVValueSubscriberClient<Modal.OMS.Models.Stock, string>, IVValueSubscriberClient<Modal.OMS.Models.QuoteStatus, string>, IVValueSubscriberClient<Modal.OMS.Models.QuoteOpenInterest, string>, IVValueSubscriberClient<Modal.OMS.Models.QuoteSettlement, string>, IVValueSubscriberClient<Modal.OMS.Models.Trade, string>, IVValueSubscriberClient<Modal.OMS.Models.QuoteVolume, string>, IVValueSubscriberClient<Modal.OMS.Models.HighPrice, string>, IVValueSubscriberClient<Modal.OMS.Models.LowPrice, string>, IVValueSubscriberClient<Modal.OMS.Models.VWAPPrice, string>, IVValueSubscriberClient<Modal.OMS.Models.ClosingPrice, string>, IVValueSubscriberClient<Modal.OMS.Models.AskOfferStats, string>, IVValueSubscriberClient<Modal.OMS.Models.BidOfferStats, string>, IVValueSubscriberClient<ImmutableDictionary<string, Modal.OMS.Models.PriceBand>, string>, IVValueSubscriberClient<Modal.OMS.Models.PreviousClosingPrice, string> {
		/// <summary>Creates a new instance of a typed VStockQuoteClient.</summary>
		public VStockQuoteClient(IVClient baseClient, string? publishChannel = null, string? subscribeChannel = null): base(baseClient, publishChannel, subscribeChannel) {}

		/// <summary>The hub type of this client</summary>
		public override VHubType Type => VHubType.StockQuote;

		
		/// <summary>Subscribe</summary>
		public Task<IVSubscription<Modal.OMS.Models.Quote>> Subscribe(Func<Token<Modal.OMS.Models.Quote>, Task> dataHandler, string symbol="*") {
			// VTypes.Object reads the whole Quote record at Quote/SubscribeChannel/key; the symbol
			// default and the second ToKey argument are both "*", so leaving symbol out subscribes
			// with the key "*".
			return BaseClient.Subscribe.ToAsyncValue(VTypes.Object, dataHandler, "Quote", SubscribeChannel, Extensions.ToKey(symbol, "*"));
		}

		/// <summary>Utility function to subscribe to specific quote members</summary>
		public Task<QuoteMemberSubscription> SubscribeQuoteMembers(Func<string[], QuoteToken, Task> dataHandler, Type[] types, string symbol="*") {
			// Takes several member types at once and leaves building the combined subscription to
			// QuoteMemberSubscription.Create with this client's connection, subscribe channel and
			// symbol key; the handler gets a string array and a QuoteToken instead of a single
			// Token.
			return QuoteMemberSubscription.Create(this.BaseClient, dataHandler, types, this.SubscribeChannel, Extensions.ToKey(symbol, "*"));
		}

		private void AddSupportedType<TProp>(Dictionary<Type, Func<Task<IVSubscription>>> supportedTypes, Func<string[], QuoteToken, Task> dataHandler, Dictionary<string, QuoteToken> state, string[] keys, Expression<Func<QuoteToken, Token<TProp>>> selector) {}

		/// <summary>Subscribe</summary>
		public Task<IVSubscription<Modal.OMS.Models.QuoteStatus>> Subscribe(Func<Token<Modal.OMS.Models.QuoteStatus>, Task> dataHandler, string symbol="*") {
			// VTypes.Property adds a member segment after the symbol key; "Status" is the same
			// segment Send(string, QuoteStatus) writes, so the two pair up when channel and symbol
			// match.
			return BaseClient.Subscribe.ToAsyncValue(VTypes.Property, dataHandler, "Quote", SubscribeChannel, Extensions.ToKey(symbol, "*"), "Status");
		}

		/// <summary>Subscribe</summary>
		public Task<IVSubscription<Modal.OMS.Models.AskOfferStats>> Subscribe(Func<Token<Modal.OMS.Models.AskOfferStats>, Task> dataHandler, string symbol="*") {
			// Ask and Bid are separate member segments, each written by its own Send overload near
			// the end of the class.
			return BaseClient.Subscribe.ToAsyncValue(VTypes.Property, dataHandler, "Quote", SubscribeChannel, Extensions.ToKey(symbol, "*"), "Ask");
		}

		/// <summary>Subscribe</summary>
		public Task<IVSubscription<Modal.OMS.Models.BidOfferStats>> Subscribe(Func<Token<Modal.OMS.Models.BidOfferStats>, Task> dataHandler, string symbol="*") {
			return BaseClient.Subscribe.ToAsyncValue(VTypes.Property, dataHandler, "Quote", SubscribeChannel, Extensions.ToKey(symbol, "*"), "Bid");
		}

		/// <summary>Subscribe</summary>
		public Task<IVSubscription<Modal.OMS.Models.Trade>> Subscribe(Func<Token<Modal.OMS.Models.Trade>, Task> dataHandler, string symbol="*") {
			// Trade values live under the member name "LastTrade", not "Trade", matching
			// Send(string, Trade).
			return BaseClient.Subscribe.ToAsyncValue(VTypes.Property, dataHandler, "Quote", SubscribeChannel, Extensions.ToKey(symbol, "*"), "LastTrade");
		}

		/// <summary>Subscribe</summary>
		public Task<IVSubscription<Modal.OMS.Models.TheoreticalOpening>> Subscribe(Func<Token<Modal.OMS.Models.TheoreticalOpening>, Task> dataHandler, string symbol="*") {
			return BaseClient.Subscribe.ToAsyncValue(VTypes.Property, dataHandler, "Quote", SubscribeChannel, Extensions.ToKey(symbol, "*"), "TheoreticalOpening");
		}

		/// <summary>Subscribe</summary>
		public Task<IVSubscription<Modal.OMS.Models.OpeningPrice>> Subscribe(Func<Token<Modal.OMS.Models.OpeningPrice>, Task> dataHandler, string symbol="*") {
			return BaseClient.Subscribe.ToAsyncValue(VTypes.Property, dataHandler, "Quote", SubscribeChannel, Extensions.ToKey(symbol, "*"), "Opening");
		}

		/// <summary>Subscribe</summary>
		public Task<IVSubscription<Modal.OMS.Models.PreviousClosingPrice>> Subscribe(Func<Token<Modal.OMS.Models.PreviousClosingPrice>, Task> dataHandler, string symbol="*") {
			// PreviousClosing and Closing are distinct Quote members; StockClosingPrice writes
			// under the Stock record instead, which this path does not cover.
			return BaseClient.Subscribe.ToAsyncValue(VTypes.Property, dataHandler, "Quote", SubscribeChannel, Extensions.ToKey(symbol, "*"), "PreviousClosing");
		}

		/// <summary>Subscribe</summary>
		public Task<IVSubscription<Modal.OMS.Models.ClosingPrice>> Subscribe(Func<Token<Modal.OMS.Models.ClosingPrice>, Task> dataHandler, string symbol="*") {
			return BaseClient.Subscribe.ToAsyncValue(VTypes.Property, dataHandler, "Quote", SubscribeChannel, Extensions.ToKey(symbol, "*"), "Closing");
		}

		/// <summary>Subscribe</summary>
		public Task<IVSubscription<Modal.OMS.Models.HighPrice>> Subscribe(Func<Token<Modal.OMS.Models.HighPrice>, Task> dataHandler, string symbol="*") {
			return BaseClient.Subscribe.ToAsyncValue(VTypes.Property, dataHandler, "Quote", SubscribeChannel, Extensions.ToKey(symbol, "*"), "High");
		}

		/// <summary>Subscribe</summary>
		public Task<IVSubscription<Modal.OMS.Models.LowPrice>> Subscribe(Func<Token<Modal.OMS.Models.LowPrice>, Task> dataHandler, string symbol="*") {
			return BaseClient.Subscribe.ToAsyncValue(VTypes.Property, dataHandler, "Quote", SubscribeChannel, Extensions.ToKey(symbol, "*"), "Low");
		}

		/// <summary>Subscribe</summary>
		public Task<IVSubscription<Modal.OMS.Models.VWAPPrice>> Subscribe(Func<Token<Modal.OMS.Models.VWAPPrice>, Task> dataHandler, string symbol="*") {
			return BaseClient.Subscribe.ToAsyncValue(VTypes.Property, dataHandler, "Quote", SubscribeChannel, Extensions.ToKey(symbol, "*"), "VWAP");
		}

		/// <summary>Subscribe</summary>
		public Task<IVSubscription<Modal.OMS.Models.AuctionInbalance>> Subscribe(Func<Token<Modal.OMS.Models.AuctionInbalance>, Task> dataHandler, string symbol="*") {
			return BaseClient.Subscribe.ToAsyncValue(VTypes.Property, dataHandler, "Quote", SubscribeChannel, Extensions.ToKey(symbol, "*"), "Auction");
		}

		/// <summary>Subscribe</summary>
		public Task<IVSubscription<ImmutableDictionary<string, Modal.OMS.Models.PriceBand>>> Subscribe(Func<Token<ImmutableDictionary<string, Modal.OMS.Models.PriceBand>>, Task> dataHandler, string symbol="*") {
			// PriceBands is a map member: PriceBand(symbol, bandType, band) writes one entry a
			// segment deeper, under bandType, while this overload reads the whole dictionary keyed
			// by band type.
			return BaseClient.Subscribe.ToAsyncValue(VTypes.Property, dataHandler, "Quote", SubscribeChannel, Extensions.ToKey(symbol, "*"), "PriceBands");
		}

		/// <summary>Subscribe</summary>
		public Task<IVSubscription<Modal.OMS.Models.QuoteVolume>> Subscribe(Func<Token<Modal.OMS.Models.QuoteVolume>, Task> dataHandler, string symbol="*") {
			return BaseClient.Subscribe.ToAsyncValue(VTypes.Property, dataHandler, "Quote", SubscribeChannel, Extensions.ToKey(symbol, "*"), "Volume");
		}

		/// <summary>Subscribe</summary>
		public Task<IVSubscription<Modal.OMS.Models.QuoteOpenInterest>> Subscribe(Func<Token<Modal.OMS.Models.QuoteOpenInterest>, Task> dataHandler, string symbol="*") {
			return BaseClient.Subscribe.ToAsyncValue(VTypes.Property, dataHandler, "Quote", SubscribeChannel, Extensions.ToKey(symbol, "*"), "OpenInterest");
		}

		/// <summary>Subscribe</summary>
		public Task<IVSubscription<Modal.OMS.Models.QuoteSettlement>> Subscribe(Func<Token<Modal.OMS.Models.QuoteSettlement>, Task> dataHandler, string symbol="*") {
			return BaseClient.Subscribe.ToAsyncValue(VTypes.Property, dataHandler, "Quote", SubscribeChannel, Extensions.ToKey(symbol, "*"), "Settlement");
		}

		/// <summary>Subscribe</summary>
		public Task<IVSubscription<Modal.OMS.Models.Stock>> Subscribe(Func<Token<Modal.OMS.Models.Stock>, Task> dataHandler, string symbol="*") {
			// Stock records use their own "Stock" root rather than "Quote", read as a whole object
			// like the Quote overload at the top.
			return BaseClient.Subscribe.ToAsyncValue(VTypes.Object, dataHandler, "Stock", SubscribeChannel, Extensions.ToKey(symbol, "*"));
		}

		/// <summary>Send</summary>
		public void Send(Modal.OMS.Models.Quote message) {
			// Whole-record sends take channel and symbol from the message itself, so the message
			// must already carry this client's PublishChannel; any other channel throws before
			// anything is written, naming both channels. Part sends below skip the check because
			// they always use PublishChannel.
			if(message.Channel!=PublishChannel) {
				throw new Exception("Quote Channel mismatch "+message.Channel+"/"+PublishChannel);
			}
			// The message's Symbol becomes the key, e.g. a Quote with Symbol "ABC" on channel "1"
			// is written at Quote/1/ABC.
			BaseClient.State(message, "Quote", message.Channel, message.Symbol);
		}

		/// <summary>Send</summary>
		public void Send(Modal.OMS.Models.Stock message) {
			if(message.Channel!=PublishChannel) {
				throw new Exception("Stock Channel mismatch "+message.Channel+"/"+PublishChannel);
			}
			BaseClient.State(message, "Stock", message.Channel, message.Symbol);
		}

		/// <summary>Send</summary>
		public void Send(string symbol, Modal.OMS.Models.QuoteStatus part) {
			// Part sends build the path from PublishChannel, the given symbol and a member name,
			// the same shape the Property subscriptions read.
			BaseClient.State(part, "Quote", PublishChannel, symbol, "Status");
		}

		/// <summary>Send</summary>
		public void Send(string symbol, Double workingPrice) {
			// A bare double goes under a separate "Price" root with no member segment, outside
			// both Quote and Stock records; no Subscribe overload in this class reads it.
			BaseClient.State(workingPrice, "Price", PublishChannel, symbol);
		}

		/// <summary>Send</summary>
		public void Send(string symbol, Modal.OMS.Models.Trade part) {
			BaseClient.State(part, "Quote", PublishChannel, symbol, "LastTrade");
		}

		/// <summary>Send</summary>
		public void Send(string symbol, Modal.OMS.Models.TheoreticalOpening part) {
			BaseClient.State(part, "Quote", PublishChannel, symbol, "TheoreticalOpening");
		}

		/// <summary>Send</summary>
		public void Send(string symbol, Modal.OMS.Models.OpeningPrice part) {
			BaseClient.State(part, "Quote", PublishChannel, symbol, "Opening");
		}

		/// <summary>Send</summary>
		public void StockClosingPrice(string symbol, Modal.OMS.Models.QuotePrice closingPrice) {
			// Named apart from the Send overloads because it takes a QuotePrice and writes the
			// ClosingPrice member of the Stock record, not the Closing member of the Quote.
			BaseClient.State(closingPrice, "Stock", PublishChannel, symbol, "ClosingPrice");
		}

		/// <summary>Send</summary>
		public void Send(string symbol, Modal.OMS.Models.PreviousClosingPrice previousClosing) {
			BaseClient.State(previousClosing, "Quote", PublishChannel, symbol, "PreviousClosing");
		}

		/// <summary>Send</summary>
		public void Send(string symbol, Modal.OMS.Models.ClosingPrice part) {
			// Writes the Quote's Closing member, the one the ClosingPrice subscription reads.
			BaseClient.State(part, "Quote", PublishChannel, symbol, "Closing");
		}

		/// <summary>Send</summary>
		public void Send(string symbol, Modal.OMS.Models.HighPrice high) {
			BaseClient.State(high, "Quote", PublishChannel, symbol, "High");
		}

		/// <summary>Send</summary>
		public void Send(string symbol, Modal.OMS.Models.LowPrice low) {
			BaseClient.State(low, "Quote", PublishChannel, symbol, "Low");
		}

		/// <summary>Send</summary>
		public void Send(string symbol, Modal.OMS.Models.VWAPPrice vwap) {
			BaseClient.State(vwap, "Quote", PublishChannel, symbol, "VWAP");
		}

		/// <summary>Send</summary>
		public void Send(string symbol, Modal.OMS.Models.AuctionInbalance part) {
			BaseClient.State(part, "Quote", PublishChannel, symbol, "Auction");
		}

		/// <summary>Send</summary>
		public void PriceBand(string symbol, string bandType, Modal.OMS.Models.PriceBand band) {
			// Writes a single band at Quote/PublishChannel/symbol/PriceBands/bandType, so each
			// band type can be sent on its own.
			BaseClient.State(band, "Quote", PublishChannel, symbol, "PriceBands", bandType);
		}

		/// <summary>Send</summary>
		public void Send(string symbol, Modal.OMS.Models.QuoteVolume part) {
			BaseClient.State(part, "Quote", PublishChannel, symbol, "Volume");
		}

		/// <summary>Send</summary>
		public void Send(string symbol, Modal.OMS.Models.QuoteOpenInterest part) {
			BaseClient.State(part, "Quote", PublishChannel, symbol, "OpenInterest");
		}

		/// <summary>Send</summary>
		public void Send(string symbol, Modal.OMS.Models.QuoteSettlement part) {
			// Volume, OpenInterest and Settlement members pair with the Subscribe overloads of the
			// same types.
			BaseClient.State(part, "Quote", PublishChannel, symbol, "Settlement");
		}

		/// <summary>Send</summary>
		public void Send(string symbol, Modal.OMS.Models.AskOfferStats part) {
			// Ask and Bid sends write the member names the AskOfferStats and BidOfferStats
			// subscriptions read.
			BaseClient.State(part, "Quote", PublishChannel, symbol, "Ask");
		}

		/// <summary>Send</summary>
		public void Send(string symbol, Modal.OMS.Models.BidOfferStats part) {
			BaseClient.State(part, "Quote", PublishChannel, symbol, "Bid");
		}	}
}
#pragma warning restore
