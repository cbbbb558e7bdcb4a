/*
 * Lists trades one row per trade in the chosen unit and opens a performance chart around the
 * selected one. LoadTradeCollection keeps the collection and rebuilds the rows, and setting
 * PerformanceUnit rebuilds them again once a collection is loaded. "Chart..." does nothing until
 * SetChartValues has supplied the master strategy that the chart form needs.
 */
#region Using declarations
using System;
using System.Windows.Forms;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui.Chart;
using VeltaLia.Indicator;
using VeltaLia.Strategy;
#endregion

namespace VeltaLia.Gui
{
	/// <summary>
	/// The Trades tab: one row per trade with its entry, exit, profit and excursions in the unit
	/// chosen. "Chart..." opens the strategy's performance on the chart around the selected trade.
	/// </summary>
	public class TradesGridDisplay : PerformanceGridDisplay
	{
		private StrategyCollection		childStrategies;
		private StrategyBase			masterStrategy;
		private PerformanceUnit			performanceUnit	= PerformanceUnit.Currency;
		private TradeCollection			trades;

		public TradesGridDisplay()
		{
			AddColumns("Trade #", "Instrument", "Account", "Market pos.", "Quantity", "Entry price", "Exit price", "Entry time", "Exit time",
				"Entry name", "Exit name", "Profit", "Cum. profit", "Commission", "MAE", "MFE", "ETD");
			// The same menu is set on the control and on the grid, so right-clicking a grid row
			// offers "Chart...".
			ContextMenuStrip = new ContextMenuStrip();
			ToolStripMenuItem chart = new ToolStripMenuItem("Chart...", null, new EventHandler(OnChart));
			chart.Name = "Chart...";
			ContextMenuStrip.Items.Add(chart);
			grid.ContextMenuStrip = ContextMenuStrip;
		}

		/// <summary>
		/// Shows the trades of the collection in its order.
		/// </summary>
		public void LoadTradeCollection(TradeCollection trades)
		{
			this.trades = trades;
			Reload();
		}

		private void OnChart(object sender, EventArgs e)
		{
			if (masterStrategy == null || trades == null || grid.SelectedRows.Count == 0)
				return;
			// A row's index equals its trade's collection index because Reload adds the rows in
			// collection order.
			Trade trade = trades[grid.SelectedRows[0].Index];

			PerformanceForm form = new PerformanceForm();
			form.captionInstrument = trade.EntryExecution.Instrument.FullName;
			form.performanceViewerControl.ChildStrategies	= childStrategies;
			form.performanceViewerControl.MasterStrategy	= masterStrategy;
			form.performanceViewerControl.StartDate			= trade.EntryExecution.Time.Date;
			// The range runs from midnight of the entry day to the midnight after the exit day, so
			// the exit day is shown whole. An entry on the 3rd and an exit at 10:00 on the 4th
			// give the 3rd to the 5th.
			form.performanceViewerControl.EndDate			= trade.ExitExecution.Time.Date.AddDays(1);
			form.performanceViewerControl.Performance		= masterStrategy.Performance;
			form.performanceViewerControl.ChartTab			= true;
			form.Show();
		}

		public PerformanceUnit PerformanceUnit
		{
			get { return performanceUnit; }
			set
			{
				performanceUnit = value;
				if (trades != null)
					Reload();
			}
		}

		private void Reload()
		{
			// Rows are rebuilt from scratch, so a change of unit never leaves rows in the old
			// unit.
			grid.Rows.Clear();
			TradesPerformance performance = trades.TradesPerformance;
			for (int i = 0; i < trades.Count; i++)
			{
				Trade		trade		= trades[i];
				Execution	entry		= trade.EntryExecution;
				Execution	exit		= trade.ExitExecution;
				// Each row is formatted with its own instrument's tick size, so trades of
				// different instruments can share the grid.
				double		tickSize	= entry.Instrument.MasterInstrument.TickSize;
				double		profit		= trade.GetProfit(performanceUnit);
				// Cumulated profit is the running value that TradesPerformance stored in the
				// trade; it is not summed here.
				double		cumProfit	= trade.cumProfit[(int) performanceUnit];
				// The trade number shown starts at 1, while TradeNumber starts at 0.
				int row = grid.Rows.Add(i + 1, entry.Instrument.FullName, entry.Account == null ? string.Empty : entry.Account.Name, entry.MarketPosition,
					trade.Quantity, entry.Instrument.MasterInstrument.FormatPrice(entry.Price), entry.Instrument.MasterInstrument.FormatPrice(exit.Price),
					entry.Time, exit.Time, entry.Name, exit.Name, Format(profit, performanceUnit, tickSize), Format(cumProfit, performanceUnit, tickSize),
					Globals.FormatDouble(trade.Commission, "0.00"), Format(trade.GetMae(performanceUnit), performanceUnit, tickSize),
					Format(trade.GetMfe(performanceUnit), performanceUnit, tickSize), Format(trade.GetEtd(performanceUnit), performanceUnit, tickSize));
				// Cells are looked up by the same text given as headers to AddColumns, so renaming
				// a header needs the same change here.
				MarkNegative(grid.Rows[row].Cells["Profit"], profit);
				MarkNegative(grid.Rows[row].Cells["Cum. profit"], cumProfit);
			}
		}

		/// <summary>
		/// Keeps what "Chart..." needs to show the strategy's performance on a chart.
		/// </summary>
		public void SetChartValues(StrategyCollection childStrategies, StrategyBase masterStrategy, DateTime startDate, DateTime endDate, SystemPerformance performance,
			IndicatorCollection indicators, ChartObjectCollection chartObjects, ColorSeries[] colorSeries)
		{
			this.childStrategies	= childStrategies;
			this.masterStrategy		= masterStrategy;
		}
	}
}
