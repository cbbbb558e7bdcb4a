/*
 * Sets the number format of the performance columns in three result grids from the chosen
 * performance unit, and builds the window caption from the strategy name, instrument text and
 * chart date. It also gives comparers that sort instruments by full name and strategies by their
 * instrument's text, and exposes tick size and workspace options.
 */
namespace VeltaLia.Strategy {
	public partial class StrategyAnalyzer : System.Windows.Forms.Form, VeltaLia.Gui.IWorkspacePersistance, System.Windows.Forms.IMessageFilter, VeltaLia.Data.IHotKeyProcessor, VeltaLia.Strategy.IPerformanceUnitProvider {
		private static readonly string[] performanceColumns = new string[] {
			"Cumulative Profit",
			"Max. Drawdown",
			"Average Trade",
			"Average Winning Trade",
			"Average Losing Trade",
			"Largest Winning Trade",
			"Largest Losing Trade",
			"Profit per Month",
			"Average MAE",
			"Average MFE",
			"Average ETD"
		};

		/// <summary>
		/// Picks a .NET format string for the unit: "p" shows values times 100 with a percent sign,
		/// and "f" is fixed-point. Any other unit returns without touching the grids.
		/// </summary>
		private void SetPerformanceUnitFormatting(VeltaLia.Strategy.PerformanceUnit performanceUnit) {
			string format;
			switch (performanceUnit) {
				case VeltaLia.Strategy.PerformanceUnit.Currency:
					format = "$#,##0.00";
					break;
				case VeltaLia.Strategy.PerformanceUnit.Percent:
					format = "p";
					break;
				case VeltaLia.Strategy.PerformanceUnit.Points:
					format = "f";
					break;
				default:
					return;
			}

			foreach (VeltaLia.Gui.Grid.NTGrid2 grid in new VeltaLia.Gui.Grid.NTGrid2[] { grdInstruments, grdOptimizer, grdWalkForward }) {
				// Grids with no columns yet are skipped, because the loop looks up columns in band
				// 0 by name.
				if (grid.DisplayLayout.Bands[0].Columns.Count > 0) {
					foreach (string column in performanceColumns)
						grid.DisplayLayout.Bands[0].Columns[column].Format = format;
				}
			}
		}

		public double TickSize {
			get { return tickSize; }
		}

		internal class CompareInstrument : object, System.Collections.IComparer {
			public int Compare(object x, object y) {
				// Sorts with culture-sensitive string CompareTo on FullName.
				return ((VeltaLia.Cbi.Instrument)x).FullName.CompareTo(((VeltaLia.Cbi.Instrument)y).FullName);
			}
		}

		internal class CompareStrategy : object, System.Collections.IComparer {
			public int Compare(object x, object y) {
				// Orders strategies by the ToString text of their instrument.
				return ((VeltaLia.Strategy.StrategyBase)x).Instrument.ToString().CompareTo(((VeltaLia.Strategy.StrategyBase)y).Instrument.ToString());
			}
		}

		private void UpdateCaption() {
			// For example, strategy "S", instrument "ES" and an empty chartDate give "S - ES".
			// With a null strategy and the same instrument you get just "ES".
			string caption = (strategy == null ? string.Empty : strategy.Name)
				+ (captionInstrument == null || captionInstrument.Length == 0 ? string.Empty : (strategy == null ? string.Empty : " - ") + captionInstrument)
				+ (chartDate.Length == 0 ? string.Empty : " [" + chartDate + "]");
			// The separator is added only when something comes before the fixed suffix, so with
			// all parts empty the title is just "Strategy Analyzer".
			if (caption.Length > 0)
				caption += " - ";
			this.Text = caption + "Strategy Analyzer";
		}

		public VeltaLia.Gui.WorkspaceOptions WorkspaceOptions {
			get { return workspaceOptions; }
			set { workspaceOptions = value; }
		}
	}
}
