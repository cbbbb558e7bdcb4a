using System;
using VeltaLia.Cbi;

namespace VeltaLia.Data
{
	/// <summary>
	/// One level 2 change: insert, update or remove of the row at Position on the ask or bid side.
	/// </summary>
	public class MarketDepthEventArgs : NTEventArgs
	{
		/// <summary>Set while a replay rebuilds the book: the row changes, nobody is told.</summary>
		internal bool				initOnly;
		/// <summary>Set on the rows posted after such a rebuild: they are already in the book.</summary>
		internal bool				notifyOnly;
		private MarketDataType		marketDataType;
		private MarketDepth			marketDepth;
		private string				marketMaker;
		private Operation			operation;
		private int					position;
		private double				price;
		private DateTime			time;
		private long				volume;

		public MarketDepthEventArgs(MarketDepth marketDepth, ErrorCode errorCode, string nativeError, int position, string marketMaker,
			Operation operation, MarketDataType marketDataType, double price, long volume, DateTime time)
			: base(marketDepth == null ? null : marketDepth.Connection, errorCode, nativeError)
		{
			this.marketDepth	= marketDepth;
			this.marketDataType	= marketDataType;
			this.marketMaker	= marketMaker;
			this.operation		= operation;
			this.position		= position;
			this.price			= price;
			this.time			= time;
			this.volume			= volume;
		}

		public override ClassId ClassId { get { return ClassId.MarketDepthEventArgs; } }

		public MarketDataType MarketDataType { get { return marketDataType; } }

		public MarketDepth MarketDepth { get { return marketDepth; } }

		public string MarketMaker { get { return marketMaker; } }

		public Operation Operation
		{
			get { return operation; }
			set { operation = value; }
		}

		public int Position { get { return position; } }

		public double Price { get { return price; } }

		public DateTime Time { get { return time; } }

		public long Volume { get { return volume; } }

		/// <summary>
		/// Records the change, applies it to the book and hands it to the subscribers. A change
		/// aimed past the end of the book is dropped.
		/// </summary>
		protected internal override void Process()
		{
			if (Error == ErrorCode.NoError && !notifyOnly && (marketDataType == MarketDataType.Ask || marketDataType == MarketDataType.Bid))
			{
				MarketDepthBuf marketDepthBuf = marketDepth.marketDepthBuf;
				if (marketDepthBuf != null && marketDepthBuf.Recording)
					marketDepthBuf.MarketDepth(marketDepth, this);

				MarketDepthRowCollection rows = marketDataType == MarketDataType.Ask ? marketDepth.Ask : marketDepth.Bid;
				lock (rows)
				{
					switch (operation)
					{
						case Operation.Insert:
							if (position > rows.Count)
								return;
							rows.Insert(position, new MarketDepthRow(marketMaker, price, volume, time));
							break;
						case Operation.Update:
							if (position >= rows.Count)
								return;
							rows[position] = new MarketDepthRow(marketMaker, price, volume, time);
							break;
						case Operation.Remove:
							if (position >= rows.Count)
								return;
							rows.RemoveAt(position);
							break;
					}
				}
			}

			if (!initOnly && marketDepth.marketDepthItemEventHandler != null)
				marketDepth.marketDepthItemEventHandler(marketDepth, this);
		}

		public override string ToString()
		{
			return "Instrument='" + (marketDepth == null ? "(null)" : marketDepth.Instrument.FullName) + "' Type=" + marketDataType
				+ " Operation=" + operation + " Position=" + position + " MarketMaker='" + marketMaker + "' Price=" + price
				+ " Volume=" + volume + " Time=" + time;
		}
	}
}
