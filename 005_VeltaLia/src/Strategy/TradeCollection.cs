#region Using declarations
using System;
using System.Collections;
using System.Globalization;
using VeltaLia.Cbi;
#endregion

namespace VeltaLia.Strategy
{
	/// <summary>
	/// Trades in the order they were added (exit time for a strategy's performance). The performance,
	/// the winning/losing subsets and the period groupings are worked out when first read after a change.
	/// </summary>
	public class TradeCollection : IEnumerable
	{
		#region Variables
		private bool				calculatePerformance;
		private bool				exitExecution	= true;
		private bool				includeCommission;
		private TradeCollection		losingTrades;
		private ArrayList			trades			= new ArrayList();
		private TradesPerformance	tradesPerformance;
		private TradeCollection		winningTrades;
		#endregion

		/// <param name="includeCommission">Profits are net of commission</param>
		/// <param name="calculatePerformance">TradesPerformance is worked out for this collection</param>
		public TradeCollection(bool includeCommission, bool calculatePerformance)
		{
			this.includeCommission		= includeCommission;
			this.calculatePerformance	= calculatePerformance;
		}

		public void Add(Trade trade)
		{
			lock (trades)
			{
				trades.Add(trade);
				Invalidate();
			}
		}

		public void Clear()
		{
			lock (trades)
			{
				trades.Clear();
				Invalidate();
			}
		}

		public int Count { get { return trades.Count; } }

		/// <summary>
		/// Period groupings use the exit time when true, the entry time when false.
		/// </summary>
		public bool ExitExecution
		{
			get { return exitExecution; }
			set { exitExecution = value; }
		}

		public IEnumerator GetEnumerator() { return trades.GetEnumerator(); }

		public bool IncludeCommission { get { return includeCommission; } }

		private void Invalidate()
		{
			tradesPerformance	= null;
			winningTrades		= null;
			losingTrades		= null;
		}

		public TradeCollection LosingTrades
		{
			get
			{
				lock (trades)
				{
					if (losingTrades == null)
						losingTrades = Select(false);
					return losingTrades;
				}
			}
		}

		/// <summary>
		/// The smallest tick size among the traded instruments, 0 without trades.
		/// </summary>
		public double MinTickSize
		{
			get
			{
				double min = 0;
				foreach (Trade trade in trades)
				{
					double tickSize = trade.EntryExecution.Instrument.MasterInstrument.TickSize;
					if (min == 0 || tickSize < min)
						min = tickSize;
				}
				return min;
			}
		}

		private TradeCollection Select(bool winning)
		{
			TradeCollection ret = new TradeCollection(includeCommission, true);
			foreach (Trade trade in trades)
				if (winning ? trade.profitCurrency > 0 : trade.profitCurrency <= 0)
					ret.Add(trade);
			return ret;
		}

		public void Sort(IComparer comparer)
		{
			lock (trades)
			{
				trades.Sort(comparer);
				Invalidate();
			}
		}

		public Trade this[int index] { get { return (Trade) trades[index]; } }

		public int TradesCount { get { return trades.Count; } }

		public TradesPerformance TradesPerformance
		{
			get
			{
				lock (trades)
				{
					if (tradesPerformance == null && calculatePerformance)
						tradesPerformance = new TradesPerformance(this);
					return tradesPerformance;
				}
			}
		}

		public TradeCollection WinningTrades
		{
			get
			{
				lock (trades)
				{
					if (winningTrades == null)
						winningTrades = Select(true);
					return winningTrades;
				}
			}
		}

		#region Periods
		private delegate object KeyOf(DateTime time);

		private SortedList GroupBy(KeyOf keyOf, bool byExit)
		{
			SortedList ret = new SortedList();
			foreach (Trade trade in trades)
			{
				object key = keyOf(byExit ? trade.ExitExecution.Time : trade.EntryExecution.Time);
				TradeCollection period = (TradeCollection) ret[key];
				if (period == null)
					ret.Add(key, period = new TradeCollection(includeCommission, true));
				period.Add(trade);
			}
			return ret;
		}

		/// <summary>Trades by exit date</summary>
		public SortedList ByDay { get { return GroupBy(delegate(DateTime t) { return t.Date; }, true); } }

		/// <summary>Trades by exit day of week</summary>
		public SortedList ByDayOfWeek { get { return GroupBy(delegate(DateTime t) { return t.DayOfWeek; }, true); } }

		/// <summary>Trades by entry day of week</summary>
		public SortedList ByDayOfWeekEntry { get { return GroupBy(delegate(DateTime t) { return t.DayOfWeek; }, false); } }

		/// <summary>Trades by exit half hour of the day, keyed by the half hour's start</summary>
		public SortedList ByHalfHour { get { return GroupBy(delegate(DateTime t) { return new TimeSpan(t.Hour, t.Minute < 30 ? 0 : 30, 0); }, true); } }

		public SortedList ByHalfHourEntry { get { return GroupBy(delegate(DateTime t) { return new TimeSpan(t.Hour, t.Minute < 30 ? 0 : 30, 0); }, false); } }

		/// <summary>Trades by exit hour of the day</summary>
		public SortedList ByHour { get { return GroupBy(delegate(DateTime t) { return t.Hour; }, true); } }

		public SortedList ByHourEntry { get { return GroupBy(delegate(DateTime t) { return t.Hour; }, false); } }

		/// <summary>Trades by exit month, keyed by the month's first day</summary>
		public SortedList ByMonth { get { return GroupBy(delegate(DateTime t) { return new DateTime(t.Year, t.Month, 1); }, true); } }

		/// <summary>Trades by exit week, keyed by the week's first day in the current culture</summary>
		public SortedList ByWeek
		{
			get
			{
				DayOfWeek first = Globals.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
				return GroupBy(delegate(DateTime t) { return t.Date.AddDays(-(((int) t.DayOfWeek - (int) first + 7) % 7)); }, true);
			}
		}

		/// <summary>Trades by exit year, keyed by the year's first day</summary>
		public SortedList ByYear { get { return GroupBy(delegate(DateTime t) { return new DateTime(t.Year, 1, 1); }, true); } }
		#endregion
	}
}
