/*
 * Sends and receives trade ticks and serves tick and candle history requests over the shared
 * IVClient. Live ticks go out with BaseClient.Pulse keyed by channel and symbol; history requests
 * arrive on a queue path and replies go back with Pulse under a source segment and
 * "HistoryRequest". GetHistoryTicks and GetHistoryCandles ask for a window ending at the given
 * time and, while the first batch comes back empty, move the window with SnapTo18 for a fixed
 * number of tries. Tick replies are delta-decoded in place by Inflate, and tick results can be
 * held for 15 minutes in the static VTradeTickClientCache shared by every instance.
 */
#nullable enable
#pragma warning disable // Disable all warnings
namespace Modal.API.Commands.TypedClients {
	using System;
	using System.Collections.Generic;
	using System.Collections.Immutable;

	using System.Linq;
	using System.Linq.Expressions;
	using System.Threading.Tasks;

	using V.DB;
	using V.DB.PubSub;
	using V.Json;

	using Modal.API.Commands.Models;
	using Modal.API.Commands.Util;
	using Modal.OMS.Models;

	using V.DB.DataRequests;

	/// <summary>Accepts tick subscriptions</summary>
	public class VTradeTickClient: VTypedClient, IVValueSubscriberClient<Modal.OMS.Models.TradeTick, string>, IVValueSubscriberClient<DataRequest<Modal.OMS.Models.MDHistoryRequest>, string> {
		/// <summary>
		/// Per-instance switch over the shared cache; the constructor turns it on, and
		/// DisableTickCache skips both lookup and storing for this instance only.
		/// </summary>
		private bool useTickCache = false;

		/// <summary>Creates a new instance of a typed VTradeTickClient.</summary>
		public VTradeTickClient(IVClient baseClient, string? publishChannel = null, string? subscribeChannel = null): base(baseClient, publishChannel, subscribeChannel) {
			EnableTickCache();
		}

		private void EnableTickCache() {
			this.useTickCache = true;
		}

		/// <summary>The hub type of this client</summary>
		public override VHubType Type => VHubType.TradeTick;

		/// <summary>Disable tick cache</summary>
		public void DisableTickCache() {
			useTickCache = false;
		}

		/// <summary>Send</summary>
		public void Send(string symbol, Modal.OMS.Models.TradeTick part) {
			BaseClient.Pulse(part, this.PublishChannel, symbol);
		}

		/// <summary>Subscribe</summary>
		public Task<IVSubscription<Modal.OMS.Models.TradeTick>> Subscribe(Func<Token<Modal.OMS.Models.TradeTick>, Task> dataHandler, string symbol="*") {
			return BaseClient.Subscribe.ToAsyncValue(VTypes.Struct, dataHandler, this.SubscribeChannel, Extensions.ToKey(symbol, "*"));
		}

		/// <summary>Subscribe</summary>
		public Task<IVSubscription<DataRequest<Modal.OMS.Models.MDHistoryRequest>>> Subscribe(Func<Token<DataRequest<Modal.OMS.Models.MDHistoryRequest>>, Task> dataHandler, string symbol="*") {
			return BaseClient.Subscribe.ToAsyncValue(VTypes.Queue, delegate(Token<DataRequest<MDHistoryRequest>> token) {
				BaseClient.Dequeue(1, token.Path);
				dataHandler(token);
				return Task.FromResult(0);
			}, "*", "HistoryRequest", this.SubscribeChannel, Extensions.ToKey(symbol, "*"));
		}

		/// <summary>Send Ticks as a chunk</summary>
		public void SendHistoryTick(string source, string symbol, DataResponsePart<MDHistoryTick[]> part) {
			// Replies go to source/HistoryRequest/PublishChannel/symbol; requests made by this
			// class put BaseClient.User in the source position.
			BaseClient.Pulse(part, source, "HistoryRequest", PublishChannel, symbol);
		}

		/// <summary>Send Candles as a chunk</summary>
		public void SendHistoryCandle(string source, string symbol, DataResponsePart<Candle[]> part) {
			BaseClient.Pulse(part, source, "HistoryRequest", PublishChannel, symbol);
		}

		/// <summary>Get request Tick History</summary>
		public async Task<MDHistoryTick[][]> GetHistoryTicks(string symbol, MDHistoryType type, DateTime fromHour, int timeout) {
			// Cache keys compare exact times, so non-UTC input is converted to UTC first.
			if(fromHour.Kind!= DateTimeKind.Utc)
				fromHour = fromHour.ToUniversalTime();

			var toHour = fromHour;
			// The window is the 30 minutes ending at the given time, e.g. 14:00 gives 13:30 to
			// 14:00.
			fromHour = fromHour.AddMinutes(-30);

			var maxRetries = 6;
			MDHistoryTick[][]? y = null;
			while (maxRetries-- > 0) {
				if(!useTickCache || !VTradeTickClientCache.TryGetFromCache(symbol, type, fromHour, toHour, out y)) {
					// Only windows starting more than 10 minutes ago are stored, so recent windows
					// are fetched again each time.
					bool cacheAble = fromHour < DateTime.UtcNow.AddMinutes(-10);
					y = await GetHistoryTicksRaw(symbol, type, fromHour, toHour, timeout);
					if(useTickCache & cacheAble) {
						VTradeTickClientCache.SetCache(symbol, type, fromHour, toHour, y);
					}
				}
				
				// Success is judged by the first batch alone.
				if(y.Length>0 && y[0].Length>0)
					break;

				// Moves the window to end at the 21:30 time SnapTo18 returns, then takes the 30
				// minutes before it.
				fromHour = SnapTo18(fromHour);
				toHour = fromHour;
				fromHour = fromHour.AddMinutes(-30);
			}

			// If every attempt stays empty, an empty outer array is returned instead of the last
			// reply.
			if(y.Length == 0 || y[0].Length == 0) {
				return new MDHistoryTick[0][];
			}

			return y;
		}

		private void Inflate(MDHistoryTick[][] historyTickResponse) {
			if(historyTickResponse == null)
				return;
			
			foreach(var batch in historyTickResponse)
				Inflate(batch);
		}

		/// <summary>
		/// Every tick after the first holds differences from the one before; summing rebuilds
		/// absolute values in place, e.g. UTM 1000, 5, 3 becomes 1000, 1005, 1008. Each batch
		/// starts from its own first tick, and the Flags sum is narrowed to sbyte.
		/// </summary>
		private void Inflate(MDHistoryTick[] batch) {
			if(batch==null || batch.Length <= 1)
				return;
			
			var last = batch[0];
			for(var i=1; i<batch.Length; i++) {
				var curr = batch[i];
				batch[i] = last = new MDHistoryTick(
					curr.UTM + last.UTM,
					curr.Last + last.Last,
					curr.Ask + last.Ask,
					curr.Bid + last.Bid,
					curr.Qty + last.Qty,
					(sbyte)(curr.Flags + last.Flags));
			}
		}

		/// <summary>
		/// A date after now becomes now plus 30 minutes, passed to Truncate with a 30-minute span.
		/// Otherwise it steps back an hour, past weekend hours, back to hour 21, then sets minute
		/// 30, e.g. Wednesday 10:15 becomes Tuesday 21:30.
		/// </summary>
		private DateTime SnapTo18(DateTime fromHour) {
			if(fromHour.Date>DateTime.UtcNow) {
				fromHour = DateTime.UtcNow.AddMinutes(30).Truncate(TimeSpan.FromMinutes(30));
			}else {
				fromHour = fromHour.AddHours(-1);
				while (fromHour.DayOfWeek == DayOfWeek.Saturday || fromHour.DayOfWeek == DayOfWeek.Sunday)
					fromHour = fromHour.AddHours(-1);
				
				while (fromHour.Hour != 21)
					fromHour = fromHour.AddHours(-1);

				// 30 minus the minute keeps the same hour for minutes 0 to 59, e.g. 45 gives -15.
				if (fromHour.Minute != 30)
					fromHour = fromHour.AddMinutes(30 - fromHour.Minute);
			}
			return fromHour;
		}

		/// <summary>Get request Candle History</summary>
		public async Task<Candle[][]> GetHistoryCandles(string symbol, MDHistoryType type, DateTime fromDate, int timeout) {
			if(fromDate.Kind!= DateTimeKind.Utc)
				fromDate = fromDate.ToUniversalTime();

		
			switch (type) {
				case MDHistoryType.Minute:
				case MDHistoryType.Day:
					break;
				default:
					throw new Exception("Type must be Day or Minute");
			}

			var toDate = fromDate;
			// Candle windows span the 10 days before the given date, with three attempts.
			fromDate = fromDate.AddDays(-10);

			var maxRetries = 3;
			Candle[][]? y = null;
			while (maxRetries-- > 0) {
				y = await GetHistoryCandlesRaw(symbol, type, fromDate, toDate, timeout);
				if(y.Length>0 && y[0].Length>0)
					break;
				
				fromDate = SnapTo18(fromDate);
				toDate = fromDate;
				fromDate = fromDate.AddDays(-10);
			}

			if(y.Length == 0 || y[0].Length == 0) {
				return new Candle[0][];
			}

			return y;
		}

		/// <summary>Get request Tick History Raw</summary>
		public async Task<MDHistoryTick[][]> GetHistoryTicksRaw(string symbol, MDHistoryType type, DateTime fromHour, DateTime toHour, int timeout) {
			var req = new MDHistoryRequest() {
				Symbol = symbol,
				From = fromHour,
				To = toHour,
				Type = type
			};
			// Execute gets the path BaseClient.User, "HistoryRequest", PublishChannel, symbol and
			// returns batches, which Inflate decodes before the return.
			var response = await DataRequestMonitor.Execute<MDHistoryRequest, MDHistoryTick[]>(
				BaseClient,
				req,
				timeout,
				BaseClient.User, "HistoryRequest", PublishChannel, symbol);
			Inflate(response);
			return response;
		}

		/// <summary>Get request Candle History Raw</summary>
		public async Task<Candle[][]> GetHistoryCandlesRaw(string symbol, MDHistoryType type, DateTime fromDate, DateTime toDate, int timeout) {
			switch (type) {
				case MDHistoryType.Minute:
				case MDHistoryType.Day:
					break;
				default:
					throw new Exception("Type must be Day or Minute");
			}
			
			var req = new MDHistoryRequest() {
				Symbol = symbol,
				From = fromDate,
				To = toDate,
				Type = type
			};

			// Candle replies come back as received, without the tick delta decoding.
			return await DataRequestMonitor.Execute<MDHistoryRequest, Candle[]>(
				BaseClient,
				req,
				timeout,
				BaseClient.User, "HistoryRequest", PublishChannel, symbol);
		}	}

	/// <summary>
	/// Process-wide cache for every VTradeTickClient; each access locks the set itself.
	/// </summary>
	internal static class VTradeTickClientCache {
		private static SortedSet<TickRequestCacheEntry> TickCache = new SortedSet<TickRequestCacheEntry>(TickRequestCacheEntryComparer.Instance);

		/// <summary>
		/// Ordering by ToHour first makes First() the entry with the earliest window end; entries
		/// equal on all four fields count as one element.
		/// </summary>
		internal class TickRequestCacheEntryComparer : IComparer<TickRequestCacheEntry> {
			public static TickRequestCacheEntryComparer Instance = new TickRequestCacheEntryComparer();
			public int Compare(TickRequestCacheEntry x, TickRequestCacheEntry y) {
				var result = x.ToHour.CompareTo(y.ToHour);
				if(result != 0)
					return result;
				result = string.CompareOrdinal(x.Symbol, y.Symbol);
				if(result != 0)
					return result;
				result = x.FromHour.CompareTo(y.FromHour);
				if(result != 0)
					return result;
				return x.Type.CompareTo(y.Type);
			}
		}

		public static bool TryGetFromCache(string symbol, MDHistoryType type, DateTime fromHour, DateTime toHour, out MDHistoryTick[][]? result) {
			result = default;
			
			lock (TickCache) {
				// Linear scan for an exact match on symbol, type and both times.
				foreach(var e in TickCache) {
					if(e.Hit(symbol, type, fromHour, toHour)) {
						result = e.Result;
						return true;
					}
				}
			}

			return false;
		}

		public static void SetCache(string symbol, MDHistoryType type, DateTime fromHour, DateTime toHour, MDHistoryTick[][] result) {
			var entry = new TickRequestCacheEntry {
				CtorTime = DateTime.UtcNow,
				Symbol = symbol,
				Type = type,
				FromHour = fromHour,
				ToHour = toHour,
				Result = result
			};

			// Expired entries go first, then the earliest-ending windows until fewer than 256
			// remain; an entry equal to one already stored leaves the stored one in place.
			lock (TickCache) {
				TickCache.RemoveWhere(x => x.IsExpired);
				while (TickCache.Count >= 256) {
					TickCache.Remove(TickCache.First());
				}
				TickCache.Add(entry);
			}
		}

		public class TickRequestCacheEntry {
			public DateTime CtorTime;
			public string Symbol;
			public Modal.OMS.Models.MDHistoryType Type;
			public DateTime FromHour;
			public DateTime ToHour;
			public MDHistoryTick[][] Result;

			/// <summary>
			/// Expiry is checked only in SetCache; TryGetFromCache returns a matching entry
			/// regardless of age.
			/// </summary>
			public bool IsExpired => CtorTime.AddMinutes(15)  < DateTime.UtcNow;

			public bool Hit(string symbol, MDHistoryType type, DateTime fromHour, DateTime toHour) {
				return Symbol == symbol && Type == type && FromHour == fromHour && ToHour == toHour;
			}
		}
	}
}
#pragma warning restore
