using System;
using VeltaLia.Cbi;

namespace VeltaLia.Data
{
	/// <summary>
	/// One level 1 item (ask, bid, last, daily values) of a market data stream. A time of
	/// Globals.MinDate or Globals.MaxDate marks a market replay reset instead of a price.
	/// </summary>
	public class MarketDataEventArgs : NTEventArgs
	{
		private MarketData		marketData;
		private MarketDataType	marketDataType;
		private double			price;
		private DateTime		time;
		private long			volume;

		public MarketDataEventArgs(MarketData marketData, ErrorCode errorCode, string nativeError, MarketDataType marketDataType,
			double price, long volume, DateTime time)
			: base(marketData == null ? null : marketData.Connection, errorCode, nativeError)
		{
			this.marketData		= marketData;
			this.marketDataType	= marketDataType;
			this.price			= price;
			this.time			= time;
			this.volume			= volume;
		}

		public override ClassId ClassId { get { return ClassId.MarketDataEventArgs; } }

		public MarketData MarketData { get { return marketData; } }

		public MarketDataType MarketDataType { get { return marketDataType; } }

		public double Price { get { return price; } }

		public DateTime Time { get { return time; } }

		public long Volume { get { return volume; } }

		/// <summary>
		/// Keeps the stream's last value of this type, hands the item to the recorders and then to
		/// the subscribers.
		/// </summary>
		protected internal override void Process()
		{
			if (time == Globals.MinDate || time == Globals.MaxDate)
			{
				if (marketData.replayResetEventHandler != null)
					marketData.replayResetEventHandler(marketData, this);
				return;
			}

			if (Error == ErrorCode.NoError)
			{
				switch (marketDataType)
				{
					case MarketDataType.Ask:			marketData.lastAsk			= this; break;
					case MarketDataType.Bid:			marketData.lastBid			= this; break;
					case MarketDataType.DailyHigh:		marketData.lastDailyHigh	= this; break;
					case MarketDataType.DailyLow:		marketData.lastDailyLow		= this; break;
					case MarketDataType.DailyVolume:	marketData.lastDailyVolume	= this; break;
					case MarketDataType.Last:			marketData.lastLast			= this; break;
					case MarketDataType.LastClose:		marketData.lastLastClose	= this; break;
					case MarketDataType.Opening:		marketData.lastOpening		= this; break;
				}

				if (marketData.RecordingChartData || marketData.RecordingReplayData)
					marketData.RecordData(marketDataType, price, volume, time);
			}

			if (marketData.marketDataItemEventHandler != null)
				marketData.marketDataItemEventHandler(marketData, this);

			// The bar updates that the series queued on this thread while handling the tick
			// (Bars.Add) are raised once every handler has seen it.
			System.Collections.ArrayList postponed;
			lock (Bars.postponedBarUpdateEvents)
			{
				postponed = new System.Collections.ArrayList(Bars.postponedBarUpdateEvents);
				Bars.postponedBarUpdateEvents.Clear();
			}
			foreach (BarUpdateEventArgs args in postponed)
				Bars.ProcessEventArgs(args);
		}

		public override string ToString()
		{
			return "Instrument='" + (marketData == null ? "(null)" : marketData.Instrument.FullName) + "' Type=" + marketDataType
				+ " Price=" + price + " Volume=" + volume + " Time=" + time;
		}
	}
}
