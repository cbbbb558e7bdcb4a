using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui.Chart;
using Xunit;

namespace VeltaLia.Tests.Gui
{
	/// <summary>
	/// The chart window opened from the Data Series dialog on the simulated feed, rendered as its
	/// "Save chart image" command renders it.
	/// </summary>
	public class ChartTests
	{
		/// <summary>
		/// A new chart opened as the Control Center's File/New/Chart opens it: the Data Series
		/// dialog with an instrument added and its period set, OK, the chart window shown; returns
		/// once the chart shows at least the given number of bars.
		/// </summary>
		internal static ChartForm Open(string instrumentName, double priceLevel, Period period, int bars)
		{
			Ui.ConnectSimulator();
			// the data box every chart registers with, made at the program's start
			if (typeof(global::VeltaLia.Gui.Globals).GetField("ChartDataBox", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null) == null)
				Activator.CreateInstance(typeof(ChartControl).Assembly.GetType("VeltaLia.Gui.Chart.ChartDataBox"), true);
			Instrument.GetObject(instrumentName).MasterInstrument.PriceLevel = priceLevel;

			ChartBars dialog = new ChartBars(null, null);
			dialog.Show();
			Ui.Field<TextBox>(dialog, "txtInstrument").Text = instrumentName;
			Ui.Field<Button>(dialog, "btnAdd").PerformClick();
			((BarsData) Ui.Field<ListBox>(dialog, "lstSeries").SelectedItem).Period = period;
			Ui.Field<Button>(dialog, "btnOk").PerformClick();
			Assert.NotNull(dialog.ChartForm);
			dialog.ChartForm.Show();

			ChartControl chart = dialog.ChartForm.ChartControl;
			Assert.True(Ui.Until(() => chart.BarsArray.Length == 1 && chart.BarsArray[0].Count >= bars && chart.LastBarPainted == chart.BarsArray[0].Count - 1, 20000), "bars");
			Repainted(chart);
			return dialog.ChartForm;
		}

		/// <summary>Waits for the chart's next repaint (its timer repaints once needed).</summary>
		internal static void Repainted(ChartControl chart)
		{
			chart.Invalidate(true);
			Ui.Until(() => false, 1000);
		}

		/// <summary>
		/// The chart as its "Save chart image" command renders it: the panels below a title line;
		/// top is where the panels start.
		/// </summary>
		internal static Bitmap Render(ChartControl chart, out int top)
		{
			top = (int) (1.5 * new Font(chart.Font.FontFamily, 12).GetHeight());
			return (Bitmap) typeof(ChartControl).GetMethod("GetBitmap", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(chart, null);
		}

		/// <summary>Whether a pixel within two of (x, y) passes the test.</summary>
		internal static bool Near(Bitmap bitmap, int x, int y, Func<Color, bool> test)
		{
			for (int dx = -2; dx <= 2; dx++)
				for (int dy = -2; dy <= 2; dy++)
					if (x + dx >= 0 && x + dx < bitmap.Width && y + dy >= 0 && y + dy < bitmap.Height && test(bitmap.GetPixel(x + dx, y + dy)))
						return true;
			return false;
		}

		/// <summary>
		/// The simulated tick bars of a new chart are painted as a candle at its place: the
		/// candle's outline (black) at the bar's x and close.
		/// </summary>
		[Fact]
		public void NewChartPaintsSimulatedBars()
		{
			Ui.Run(() =>
			{
				ChartForm form = Open("ES 03-27", 5000, new Period(PeriodType.Tick, 1, MarketDataType.Last), 5);
				ChartControl chart = form.ChartControl;
				Bars bars = chart.BarsArray[0];
				int top;
				Bitmap bitmap = Render(chart, out top);
				Ui.Capture("chart");
				for (int idx = 0; idx < 5; idx++)
					Assert.True(Near(bitmap, chart.GetXByBarIdx(bars, idx), top + chart.GetYByValue(bars, bars.GetClose(idx)), c => c.R + c.G + c.B < 150), "bar " + idx);
				// nothing dark where no bar is: left of the first bar at the first close
				Assert.False(Near(bitmap, chart.GetXByBarIdx(bars, 0) - 20, top + chart.GetYByValue(bars, bars.GetClose(0)), c => c.R + c.G + c.B < 150));
				form.Close();
			});
		}
	}
}
