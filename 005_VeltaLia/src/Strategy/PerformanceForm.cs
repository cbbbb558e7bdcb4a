/*
 * Hosts a PerformanceViewerControl for one strategy's trades. ShowNewForm selects the trades by
 * mode, builds the form around a collection holding only that strategy, and shows it modeless. A
 * form opened from the Strategies tab is registered with StrategyGridDisplay.StrategyGrid and
 * reports its closing back there in OnClosed.
 */
#region Using declarations
using System;
using System.Drawing;
using System.Windows.Forms;
using VeltaLia.Cbi;
using VeltaLia.Gui;
#endregion

namespace VeltaLia.Strategy
{
	/// <summary>
	/// Window showing a strategy's performance (summary, trades, periods, executions, orders, chart)
	/// through a PerformanceViewerControl.
	/// </summary>
	internal class PerformanceForm : Form
	{
		/// <summary>
		/// Which of a running strategy's trades are shown.
		/// </summary>
		internal enum ShowMode
		{
			Historical,
			RealTime,
			HistoricalAndRealTime
		}

		/// <summary>
		/// Holds the instrument name, or the strategy name when the strategy has no instrument. It
		/// is added to the title on load, but only while the title is still the default.
		/// </summary>
		internal string						captionInstrument	= string.Empty;
		internal PerformanceViewerControl	performanceViewerControl;
		private bool						registered;

		public PerformanceForm()
		{
			performanceViewerControl		= new PerformanceViewerControl();
			performanceViewerControl.Dock	= DockStyle.Fill;
			Controls.Add(performanceViewerControl);
			ClientSize						= new Size(980, 560);
			StartPosition					= FormStartPosition.WindowsDefaultLocation;
			Text							= "Strategy Performance";
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			if (captionInstrument.Length > 0 && Text == "Strategy Performance")
				Text = "Strategy Performance - " + captionInstrument;
		}

		protected override void OnClosed(EventArgs e)
		{
			if (registered && StrategyGridDisplay.StrategyGrid != null)
				StrategyGridDisplay.StrategyGrid.PerformanceFormClosing(this);
			base.OnClosed(e);
		}

		/// <summary>
		/// Opens a performance window of the strategy's trades of the mode given. A window opened
		/// from the Strategies tab is closed with the strategy.
		/// </summary>
		internal static void ShowNewForm(StrategyBase strategy, ShowMode mode, bool fromStrategiesTab)
		{
			SystemPerformance performance = strategy.Performance;
			// For Historical or RealTime, a new SystemPerformance with the same commission setting
			// gets only the trades whose exit execution's RealTime flag matches the mode. A trade
			// entered historically but exited in real time therefore counts as real-time.
			if (mode != ShowMode.HistoricalAndRealTime)
			{
				performance = new SystemPerformance(strategy.Performance.IncludeCommission);
				foreach (Trade trade in strategy.Performance.AllTrades)
					if (trade.ExitExecution.RealTime == (mode == ShowMode.RealTime))
						performance.Add(trade);
			}

			StrategyCollection strategies = new StrategyCollection();
			strategies.Add(strategy);

			PerformanceForm form = new PerformanceForm();
			form.captionInstrument = strategy.Instrument == null ? strategy.Name : strategy.Instrument.FullName;
			form.Text = "Strategy Performance - " + strategy.Name + " (" + (mode == ShowMode.Historical ? "historical" : mode == ShowMode.RealTime ? "real-time" : "historical and real-time") + ")";
			form.performanceViewerControl.ManageStrategies	= false;
			form.performanceViewerControl.ChildStrategies	= strategies;
			form.performanceViewerControl.MasterStrategy	= strategy;
			// With no trades, the range runs from BackTestFrom to now; otherwise it spans the
			// first to the last trade date.
			form.performanceViewerControl.StartDate			= performance.AllTrades.Count > 0 ? performance.AllTrades.TradesPerformance.MinDate : strategy.BackTestFrom;
			form.performanceViewerControl.EndDate			= performance.AllTrades.Count > 0 ? performance.AllTrades.TradesPerformance.MaxDate : DateTime.Now;
			form.performanceViewerControl.Performance		= performance;

			if (fromStrategiesTab && StrategyGridDisplay.StrategyGrid != null)
			{
				StrategyGridDisplay.StrategyGrid.AddPerformanceForm(form, strategy);
				// Set only after AddPerformanceForm, so OnClosed calls PerformanceFormClosing only
				// for forms the grid actually holds.
				form.registered = true;
			}
			form.Show();
		}
	}
}
