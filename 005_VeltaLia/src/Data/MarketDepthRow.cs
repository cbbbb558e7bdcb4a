using System;
using System.Collections;

namespace VeltaLia.Data
{
	/// <summary>
	/// One row of a market depth side.
	/// </summary>
	public class MarketDepthRow
	{
		private string		marketMaker;
		private double		price;
		private DateTime	time;
		private long		volume;

		public MarketDepthRow(string marketMaker, double price, long volume, DateTime time)
		{
			this.marketMaker	= marketMaker;
			this.price			= price;
			this.time			= time;
			this.volume			= volume;
		}

		public string MarketMaker	{ get { return marketMaker; } }
		public double Price			{ get { return price; } }
		public DateTime Time		{ get { return time; } }
		public long Volume			{ get { return volume; } }
	}

	/// <summary>
	/// The rows of one side (ask or bid) of a market depth, best price first.
	/// </summary>
	public class MarketDepthRowCollection : ICloneable, IEnumerable
	{
		private ArrayList rows = new ArrayList();

		public MarketDepthRow this[int index]
		{
			get { return (MarketDepthRow) rows[index]; }
			internal set { rows[index] = value; }
		}

		public object Clone()
		{
			MarketDepthRowCollection ret = new MarketDepthRowCollection();
			lock (this)
				ret.rows = (ArrayList) rows.Clone();
			return ret;
		}

		public int Count { get { return rows.Count; } }

		public IEnumerator GetEnumerator()
		{
			return rows.GetEnumerator();
		}

		internal void Insert(int index, MarketDepthRow row)
		{
			rows.Insert(index, row);
		}

		internal void RemoveAt(int index)
		{
			rows.RemoveAt(index);
		}

		/// <summary>
		/// Volume of the first <paramref name="levels"/> rows
		/// </summary>
		public long TotalVolume(int levels)
		{
			long ret = 0;
			lock (this)
				for (int i = 0; i < Math.Min(levels, rows.Count); i++)
					ret += ((MarketDepthRow) rows[i]).Volume;
			return ret;
		}
	}
}
