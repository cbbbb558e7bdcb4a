/*
 * Works out a trade collection's performance in one pass over its trades in order, then turns the
 * running sums into averages. Each trade is handled for all three units at once: currency and
 * points add profits up, while percent compounds them. Along the way every trade gets its index,
 * cumulated profit and drawdown for this collection. An empty collection returns early, leaving
 * the figures at their starting values and both dates at MinDate.
 */
#region Using declarations
using System;
#endregion

namespace VeltaLia.Strategy
{
	/// <summary>
	/// Performance of a trade collection, worked out from its trades in their order. Setting up also
	/// stores each trade's running cumulated profit and drawdown for this collection.
	/// </summary>
	public class TradesPerformance
	{
		#region Variables
		private TimeSpan				avgTradeDuration;
		private double					commission;
		private TradesPerformanceValues	currency		= new TradesPerformanceValues();
		private double					grossLoss;
		private double					grossProfit;
		private int						maxConsecLoser;
		private int						maxConsecWinner;
		private DateTime				maxDate			= Cbi.Globals.MinDate;
		private TimeSpan				maxTime2Recover;
		/// <summary>
		/// minDate starts at MaxDate and maxDate at MinDate, so the first trade always replaces
		/// both.
		/// </summary>
		private DateTime				minDate			= Cbi.Globals.MaxDate;
		private TradesPerformanceValues	percent			= new TradesPerformanceValues();
		private TradesPerformanceValues	points			= new TradesPerformanceValues();
		private double					sharpeRatio;
		#endregion

		internal TradesPerformance(TradeCollection trades)
		{
			TradesPerformanceValues[] values = new TradesPerformanceValues[] { currency, percent, points };
			double[]	cum			= new double[3];
			// Peaks start at 0 for currency and points, so a loss on the first trade already
			// counts as drawdown.
			double[]	peak		= new double[3];
			// Percent equity starts at 1, the growth factor before any trade.
			double		percentEquity = 1;
			double		percentPeak	= 1;
			int			winners		= 0;
			int			losers		= 0;
			long		durationTicks = 0;
			DateTime	peakTime	= Cbi.Globals.MinDate;
			double		sumPercent	= 0;
			double		sumPercentSq = 0;

			for (int i = 0; i < trades.Count; i++)
			{
				Trade trade = trades[i];
				trade.tradeNumber = i;
				commission += trade.Commission;
				// A trade with zero profit goes to gross loss here and counts as a loser below.
				if (trade.profitCurrency > 0)	grossProfit += trade.profitCurrency;
				else							grossLoss += trade.profitCurrency;

				// Each trade extends one streak and resets the other: W W L W W W gives at most 3
				// winners and 1 loser in a row.
				if (trade.profitCurrency > 0)	{ winners++; losers = 0; }
				else							{ losers++; winners = 0; }
				maxConsecWinner	= Math.Max(maxConsecWinner, winners);
				maxConsecLoser	= Math.Max(maxConsecLoser, losers);

				if (trade.EntryExecution.Time < minDate)	minDate = trade.EntryExecution.Time;
				if (trade.ExitExecution.Time > maxDate)		maxDate = trade.ExitExecution.Time;
				durationTicks += (trade.ExitExecution.Time - trade.EntryExecution.Time).Ticks;
				// Time to recover is first measured from the first entry.
				if (i == 0)
					peakTime = trade.EntryExecution.Time;

				sumPercent		+= trade.profitPercent;
				sumPercentSq	+= trade.profitPercent * trade.profitPercent;

				for (int unit = 0; unit < 3; unit++)
				{
					double profit = trade.GetProfit((PerformanceUnit) unit);
					TradesPerformanceValues v = values[unit];
					v.avgProfit	+= profit;
					v.avgMae	+= trade.mae[unit];
					v.avgMfe	+= trade.mfe[unit];
					v.avgEtd	+= trade.GetEtd((PerformanceUnit) unit);
					v.largestWinner	= Math.Max(v.largestWinner, profit);
					v.largestLoser	= Math.Min(v.largestLoser, profit);

					if (unit == (int) PerformanceUnit.Percent)
					{
						// Percent returns compound.
						percentEquity	*= 1 + profit;
						// A gain of 10% followed by a loss of 5% gives equity of 1.1 then 1.045, a
						// cumulated 0.045 and a drawdown of 1.045 / 1.1 - 1 = -0.05.
						cum[unit]		= percentEquity - 1;
						percentPeak		= Math.Max(percentPeak, percentEquity);
						trade.drawdown[unit] = percentEquity / percentPeak - 1;
					}
					else
					{
						cum[unit]	+= profit;
						if (cum[unit] > peak[unit])
						{
							// Only the currency curve measures time to recover, as the time from
							// one new high's exit to the next.
							if (unit == (int) PerformanceUnit.Currency)
							{
								maxTime2Recover = Max(maxTime2Recover, trade.ExitExecution.Time - peakTime);
								peakTime = trade.ExitExecution.Time;
							}
							peak[unit] = cum[unit];
						}
						// Cumulated profits of 100, 250 and 180 give a peak of 250 and a drawdown
						// of -70 at the third trade.
						trade.drawdown[unit] = cum[unit] - peak[unit];
					}
					trade.cumProfit[unit] = cum[unit];
					v.drawDown = Math.Min(v.drawDown, trade.drawdown[unit]);
				}
			}

			// Returning here keeps the averages below from dividing by zero.
			if (trades.Count == 0)
			{
				minDate = maxDate = Cbi.Globals.MinDate;
				return;
			}

			// An average month is 365.25 / 12 = 30.4375 days, and any span shorter than that
			// counts as one month. A span of 91.3 days gives 3 months.
			double months = Math.Max(1, (maxDate - minDate).TotalDays / (365.25 / 12));
			for (int unit = 0; unit < 3; unit++)
			{
				TradesPerformanceValues v = values[unit];
				v.cumProfit		= cum[unit];
				v.avgProfit		/= trades.Count;
				v.avgMae		/= trades.Count;
				v.avgMfe		/= trades.Count;
				v.avgEtd		/= trades.Count;
				v.profitPerMonth = cum[unit] / months;
			}

			avgTradeDuration = new TimeSpan(durationTicks / trades.Count);

			double mean		= sumPercent / trades.Count;
			// This is the population variance, the mean of the squares minus the squared mean.
			// Percent profits of 0.02 and 0 give a mean of 0.01, a variance of 0.0001 and a ratio
			// of 1.
			double variance	= sumPercentSq / trades.Count - mean * mean;
			sharpeRatio		= variance > 0 ? mean / Math.Sqrt(variance) : 0;
		}

		/// <summary>
		/// TimeSpan has no Math.Max overload, so this helper stands in for it.
		/// </summary>
		private static TimeSpan Max(TimeSpan a, TimeSpan b) { return a > b ? a : b; }

		public TimeSpan AvgTradeDuration		{ get { return avgTradeDuration; } }
		public double Commission				{ get { return commission; } }
		public TradesPerformanceValues Currency	{ get { return currency; } }
		/// <summary>Sum of the losing trades' profit in currency, 0 or negative</summary>
		public double GrossLoss					{ get { return grossLoss; } }
		public double GrossProfit				{ get { return grossProfit; } }
		public int MaxConsecLoser				{ get { return maxConsecLoser; } }
		public int MaxConsecWinner				{ get { return maxConsecWinner; } }
		/// <summary>Last exit time</summary>
		public DateTime MaxDate					{ get { return maxDate; } }
		/// <summary>Longest time the cumulated profit took to pass its previous high</summary>
		public TimeSpan MaxTime2Recover			{ get { return maxTime2Recover; } }
		/// <summary>First entry time</summary>
		public DateTime MinDate					{ get { return minDate; } }
		public TradesPerformanceValues Percent	{ get { return percent; } }
		public TradesPerformanceValues Points	{ get { return points; } }
		/// <summary>Gross profit over gross loss: infinite with profits and no losses, 1 with neither</summary>
		public double ProfitFactor				{ get { return grossLoss == 0 ? (grossProfit > 0 ? double.PositiveInfinity : 1) : grossProfit / -grossLoss; } }
		/// <summary>Mean percent profit per trade over its standard deviation</summary>
		public double SharpeRatio				{ get { return sharpeRatio; } }
	}
}
