#region Using declarations
using System;
using System.Collections;
using VeltaLia.Strategy;
#endregion

namespace VeltaLia.Gui
{
	/// <summary>
	/// The Periods tab: one row per period (day, week, month, year, day of week, hour, half hour)
	/// with the figures of the trades that closed in it.
	/// </summary>
	public class PeriodsGridDisplay : PerformanceGridDisplay
	{
		private string		header	= string.Empty;

		public PeriodsGridDisplay()
		{
			AddColumns("Period", "Cum. net profit", "Net profit", "Gross profit", "Gross loss", "Commission", "% Profitable", "# of trades", "Avg. trade", "Max. drawdown", "Share of trades");
		}

		/// <summary>
		/// Adds a period: its key and its trades (a TradeCollection).
		/// </summary>
		public void AddPeriod(DictionaryEntry entry, PerformanceUnit unit, int totalTrades)
		{
			TradeCollection		trades		= (TradeCollection) entry.Value;
			TradesPerformance	performance	= trades.TradesPerformance;
			TradesPerformanceValues values	= unit == PerformanceUnit.Currency ? performance.Currency : unit == PerformanceUnit.Percent ? performance.Percent : performance.Points;
			double				tickSize	= trades.MinTickSize;

			double cumProfit = values.CumProfit;
			for (int i = 0; i < grid.Rows.Count; i++)
				cumProfit += (double) grid.Rows[i].Tag;

			int row = grid.Rows.Add(PeriodText(entry.Key), Format(cumProfit, unit, tickSize), Format(values.CumProfit, unit, tickSize),
				Globals.FormatDouble(performance.GrossProfit, "0.00"), Globals.FormatDouble(performance.GrossLoss, "0.00"), Globals.FormatDouble(performance.Commission, "0.00"),
				Globals.FormatDouble(100.0 * trades.WinningTrades.Count / Math.Max(1, trades.Count), "0.00") + "%", trades.Count,
				Format(values.AvgProfit, unit, tickSize), Format(values.DrawDown, unit, tickSize),
				Globals.FormatDouble(100.0 * trades.Count / Math.Max(1, totalTrades), "0.00") + "%");
			grid.Rows[row].Tag = values.CumProfit;
			MarkNegative(grid.Rows[row].Cells["Net profit"], values.CumProfit);
			MarkNegative(grid.Rows[row].Cells["Cum. net profit"], cumProfit);
		}

		private static string PeriodText(object key)
		{
			if (key is DateTime)
				return ((DateTime) key).ToString("d", Cbi.Globals.CurrentCulture);
			if (key is TimeSpan)
				return ((TimeSpan) key).ToString().Substring(0, 5);
			if (key is int)
				return ((int) key).ToString("00") + ":00";
			return key.ToString();
		}

		/// <summary>
		/// The title a printed page carries: the period kind and the range of the trades.
		/// </summary>
		public void SetPrintPageHeader(string periodKind, DateTime from, DateTime to)
		{
			header = periodKind + " " + from.ToString("d", Cbi.Globals.CurrentCulture) + " - " + to.ToString("d", Cbi.Globals.CurrentCulture);
		}

		public string PrintPageHeader { get { return header; } }
	}
}
