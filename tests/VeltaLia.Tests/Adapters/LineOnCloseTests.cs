using System.Drawing;
using VeltaLia.Data;
using VeltaLia.Gui.Chart;
using VeltaLia.Tests.Gui;
using Xunit;

namespace VeltaLia.Tests.Adapters
{
	/// <summary>
	/// 007's Line on Close style (VeltaLia.GuiChart.dll beside the core), chosen from the chart's
	/// style menu.
	/// </summary>
	public class LineOnCloseTests
	{
		/// <summary>The chart's style menu set to Line on Close, its colour and line width as the dialog sets them.</summary>
		private static void LineOnClose(ChartControl chart, Bars bars)
		{
			ToolStripItemClick(chart, "mnuLineOnClose");
			Assert.Equal("Line on Close", bars.BarsData.ChartStyle.DisplayName);
			bars.BarsData.ChartStyle.UpColor	= Color.Blue;
			bars.BarsData.ChartStyle.BarWidthUI	= 4;
			ChartTests.Repainted(chart);
		}

		private static void ToolStripItemClick(ChartControl chart, string name)
		{
			Ui.Field<System.Windows.Forms.ToolStripMenuItem>(chart, name).PerformClick();
		}

		private static bool Blue(Color c)
		{
			return c.B > 150 && c.R < 120 && c.G < 120;
		}

		/// <summary>The closes of the simulated tick bars joined by a line in the style's colour.</summary>
		[Fact]
		public void LineJoinsTheCloses()
		{
			Ui.Run(() =>
			{
				// an instrument no test trades: Sim101's fills of earlier tests are marked on their charts
				ChartForm form = ChartTests.Open("YM 12-26", 45000, new Period(PeriodType.Tick, 1, MarketDataType.Last), 5);
				ChartControl chart = form.ChartControl;
				Bars bars = chart.BarsArray[0];
				LineOnClose(chart, bars);
				Ui.Capture("lineonclose");
				ChartTests.Rendered(chart, bars, (bitmap, top) =>
				{
					for (int idx = 0; idx < 5; idx++)
						Assert.True(ChartTests.Near(bitmap, chart.GetXByBarIdx(bars, idx), top + chart.GetYByValue(bars, bars.GetClose(idx)), Blue), "close " + idx);
					// and between two closes
					int x = (chart.GetXByBarIdx(bars, 0) + chart.GetXByBarIdx(bars, 1)) / 2;
					int y = (chart.GetYByValue(bars, bars.GetClose(0)) + chart.GetYByValue(bars, bars.GetClose(1))) / 2;
					Assert.True(ChartTests.Near(bitmap, x, top + y, Blue), "line");
				});
				form.Close();
			});
		}

		/// <summary>A chart of one bar (a day) shows its close as a point.</summary>
		[Fact]
		public void OneBarIsAPoint()
		{
			Ui.Run(() =>
			{
				ChartForm form = ChartTests.Open("NQ 03-27", 20000, new Period(PeriodType.Day, 1, MarketDataType.Last), 1);
				ChartControl chart = form.ChartControl;
				Bars bars = chart.BarsArray[0];
				Assert.Equal(1, bars.Count);
				LineOnClose(chart, bars);
				Ui.Capture("lineonclose1");
				// the day's close moves with each simulated tick, so the point is looked for anywhere
				// on the panels (the line's colour is nowhere else), on up to three renderings
				bool point = false;
				for (int attempt = 0; attempt < 3 && !point; attempt++)
				{
					if (attempt > 0)
						ChartTests.Repainted(chart);
					int top;
					Bitmap bitmap = ChartTests.Render(chart, out top);
					for (int x = 0; x < bitmap.Width && !point; x++)
						for (int y = top; y < bitmap.Height && !point; y++)
							point = Blue(bitmap.GetPixel(x, y));
				}
				Assert.True(point);
				form.Close();
			});
		}
	}
}
