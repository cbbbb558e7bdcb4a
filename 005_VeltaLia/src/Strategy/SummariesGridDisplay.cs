/*
 * Fills a four-column grid with the performance figures of all, long and short trades so they can
 * be read side by side. SummaryUpdate clears the grid and writes the two date rows. It then builds
 * each named row by computing one cell per trade set, and adds the row once all three cells are
 * filled. Figures that depend on the unit come from the Currency, Percent or Points values that
 * Values picks. Gross profit and loss, commission, profit factor and Sharpe ratio always come
 * straight from the collection's performance, whatever the unit.
 */
#region Using declarations
using System;
using VeltaLia.Strategy;
#endregion

namespace VeltaLia.Gui
{
	/// <summary>
	/// The Summary tab: the performance figures of all, long and short trades side by side.
	/// </summary>
	public class SummariesGridDisplay : PerformanceGridDisplay
	{
		public SummariesGridDisplay()
		{
			AddColumns("Performance", "All trades", "Long trades", "Short trades");
		}

		private void AddRow(string name, string all, string longs, string shorts)
		{
			grid.Rows.Add(name, all, longs, shorts);
		}

		/// <summary>
		/// Fills the summary of the performance between the dates given, in the unit given.
		/// </summary>
		public void SummaryUpdate(SystemPerformance performance, PerformanceUnit unit, DateTime startDate, DateTime endDate)
		{
			Clear();
			// The order of this array fixes the column each set lands in: index 0 is all trades, 1
			// is long and 2 is short.
			TradeCollection[]	sets		= new TradeCollection[] { performance.AllTrades, performance.LongTrades, performance.ShortTrades };
			string[]			cells		= new string[3];
			// The tick size of all trades formats every column, the long and short columns
			// included.
			double				tickSize	= performance.AllTrades.MinTickSize;

			AddRow("Start date", startDate.ToString("d", Cbi.Globals.CurrentCulture), string.Empty, string.Empty);
			AddRow("End date", endDate.ToString("d", Cbi.Globals.CurrentCulture), string.Empty, string.Empty);

			// Each name's position must match the case number that fills it below. Inserting a
			// name means renumbering every case after it, and the last name falls to the default
			// case.
			string[] names = new string[] { "Total net profit", "Gross profit", "Gross loss", "Commission", "Profit factor", "Cumulated profit", "Max. drawdown", "Sharpe ratio",
				"Total # of trades", "Percent profitable", "# of winning trades", "# of losing trades", "Average trade", "Average winning trade", "Average losing trade",
				"Ratio avg. win / avg. loss", "Max. consec. winners", "Max. consec. losers", "Largest winning trade", "Largest losing trade", "Average time in market",
				"Profit per month", "Max. time to recover", "Average MAE", "Average MFE", "Average ETD" };
			// cells is reused for every row, and all three entries are overwritten before AddRow
			// reads them.
			for (int n = 0; n < names.Length; n++)
			{
				for (int i = 0; i < 3; i++)
				{
					TradeCollection			trades	= sets[i];
					TradesPerformance		p		= trades.TradesPerformance;
					TradesPerformanceValues	v		= Values(p, unit);
					TradesPerformanceValues	win		= Values(trades.WinningTrades.TradesPerformance, unit);
					TradesPerformanceValues	loss	= Values(trades.LosingTrades.TradesPerformance, unit);
					switch (n)
					{
						// Gross loss is zero or negative, so the sum is the net: a gross profit of
						// 500 and a gross loss of -200 give 300.00.
						case 0:		cells[i] = Globals.FormatDouble(p.GrossProfit + p.GrossLoss, "0.00"); break;
						case 1:		cells[i] = Globals.FormatDouble(p.GrossProfit, "0.00"); break;
						case 2:		cells[i] = Globals.FormatDouble(p.GrossLoss, "0.00"); break;
						case 3:		cells[i] = Globals.FormatDouble(p.Commission, "0.00"); break;
						case 4:		cells[i] = Globals.FormatDouble(p.ProfitFactor, "0.00"); break;
						case 5:		cells[i] = Format(v.CumProfit, unit, tickSize); break;
						case 6:		cells[i] = Format(v.DrawDown, unit, tickSize); break;
						case 7:		cells[i] = Globals.FormatDouble(p.SharpeRatio, "0.00"); break;
						case 8:		cells[i] = trades.TradesCount.ToString(); break;
						// Dividing by at least 1 keeps an empty set at 0.00%; 3 winners out of 8
						// trades give 37.50%.
						case 9:		cells[i] = Globals.FormatDouble(100.0 * trades.WinningTrades.TradesCount / Math.Max(1, trades.TradesCount), "0.00") + "%"; break;
						case 10:	cells[i] = trades.WinningTrades.TradesCount.ToString(); break;
						case 11:	cells[i] = trades.LosingTrades.TradesCount.ToString(); break;
						case 12:	cells[i] = Format(v.AvgProfit, unit, tickSize); break;
						case 13:	cells[i] = Format(win.AvgProfit, unit, tickSize); break;
						case 14:	cells[i] = Format(loss.AvgProfit, unit, tickSize); break;
						// A zero average loss is replaced by 1, so the average win is shown alone.
						// An average win of 150 and an average loss of -50 give 3.00.
						case 15:	cells[i] = Globals.FormatDouble(Math.Abs(win.AvgProfit / (loss.AvgProfit == 0 ? 1 : loss.AvgProfit)), "0.00"); break;
						case 16:	cells[i] = p.MaxConsecWinner.ToString(); break;
						case 17:	cells[i] = p.MaxConsecLoser.ToString(); break;
						case 18:	cells[i] = Format(v.LargestWinner, unit, tickSize); break;
						case 19:	cells[i] = Format(v.LargestLoser, unit, tickSize); break;
						// Up to one day is shown in minutes and anything longer in days: 12 hours
						// gives 720.0 min and 36 hours gives 1.50 days.
						case 20:	cells[i] = p.AvgTradeDuration.TotalDays <= 1 ? Globals.FormatDouble(p.AvgTradeDuration.TotalMinutes, "0.0") + " min" : Globals.FormatDouble(p.AvgTradeDuration.TotalDays, "0.00") + " days"; break;
						case 21:	cells[i] = Format(v.ProfitPerMonth, unit, tickSize); break;
						case 22:	cells[i] = Globals.FormatDouble(p.MaxTime2Recover.TotalDays, "0.00") + " days"; break;
						case 23:	cells[i] = Format(v.AvgMae, unit, tickSize); break;
						case 24:	cells[i] = Format(v.AvgMfe, unit, tickSize); break;
						default:	cells[i] = Format(v.AvgEtd, unit, tickSize); break;
					}
				}
				AddRow(names[n], cells[0], cells[1], cells[2]);
			}
		}

		private static TradesPerformanceValues Values(TradesPerformance performance, PerformanceUnit unit)
		{
			// Any unit other than Currency or Percent falls to Points.
			return unit == PerformanceUnit.Currency ? performance.Currency : unit == PerformanceUnit.Percent ? performance.Percent : performance.Points;
		}
	}
}
