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
	/// A chart's own commands on the simulated feed: its style and period menus, the drawing tools
	/// drawn, moved and removed with the mouse, and the cross-hair and data box following the mouse.
	/// </summary>
	public class ChartDrawingTests
	{
		/// <summary>
		/// A new chart opened as File/New/Chart opens it (the Data Series dialog: the instrument
		/// added, its period set, OK), shown once it paints the given number of bars.
		/// </summary>
		private static ChartForm Open(string instrumentName, double priceLevel, Period period, int bars)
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
			dialog.ChartForm.Show();
			ChartControl chart = dialog.ChartForm.ChartControl;
			Assert.True(Ui.Until(() => chart.BarsArray.Length == 1 && chart.BarsArray[0].Count >= bars && chart.LastBarPainted == chart.BarsArray[0].Count - 1, 20000), "bars");
			return dialog.ChartForm;
		}

		/// <summary>The chart panel's mouse handler of that name, called as the panel calls it.</summary>
		private static void Mouse(ChartControl chart, string name, int x, int y, MouseButtons button)
		{
			typeof(ChartControl).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(object), typeof(MouseEventArgs) }, null)
				.Invoke(chart, new object[] { Ui.Field<Control>(chart, "pnlChart"), new MouseEventArgs(button, button == MouseButtons.None ? 0 : 1, x, y, 0) });
		}

		/// <summary>A click of the left button at (x, y).</summary>
		private static void Click(ChartControl chart, int x, int y)
		{
			Mouse(chart, "OnMouseDown", x, y, MouseButtons.Left);
			Mouse(chart, "OnMouseUp", x, y, MouseButtons.Left);
		}

		/// <summary>A drag with the left button from (x0, y0) to (x1, y1).</summary>
		private static void Drag(ChartControl chart, int x0, int y0, int x1, int y1)
		{
			Mouse(chart, "OnMouseDown", x0, y0, MouseButtons.Left);
			Mouse(chart, "OnMouseMove", (x0 + x1) / 2, (y0 + y1) / 2, MouseButtons.Left);
			Mouse(chart, "OnMouseMove", x1, y1, MouseButtons.Left);
			Mouse(chart, "OnMouseUp", x1, y1, MouseButtons.Left);
		}

		/// <summary>The y in the middle of the chart panel.</summary>
		private static int Middle(ChartControl chart)
		{
			return Ui.Field<Control>(chart, "pnlChart").Height / 2;
		}

		private static T Find<T>(ChartControl chart) where T : ChartObject
		{
			lock (chart.ChartObjects)
				foreach (ChartObject chartObject in chart.ChartObjects)
					if (chartObject.GetType() == typeof(T))
						return (T) chartObject;
			return null;
		}

		/// <summary>
		/// The period menu's 1 Min reloads the tick chart as minute bars, and the style menu's
		/// OHLC turns its candles into OHLC bars.
		/// </summary>
		[Fact]
		public void PeriodAndStyleMenusChangeTheBars()
		{
			Ui.Run(() =>
			{
				ChartForm form = Open("ES 03-27", 5000, new Period(PeriodType.Tick, 1, MarketDataType.Last), 5);
				ChartControl chart = form.ChartControl;
				Ui.Field<ToolStripMenuItem>(chart, "minToolStripMenuItem").PerformClick();
				Assert.True(Ui.Until(() => chart.BarsArray.Length == 1 && chart.BarsArray[0].Period.Id == PeriodType.Minute && chart.BarsArray[0].Count >= 1, 20000), "minute bars");
				Bars bars = chart.BarsArray[0];
				Assert.Equal(1, bars.Period.Value);
				Assert.Equal(bars.Period.ToString(), Ui.Field<ToolStripItem>(chart, "btnPeriod").Text);

				Assert.IsType<CandleStickStyle>(bars.BarsData.ChartStyle);
				Ui.Field<ToolStripMenuItem>(chart, "mnuOhlc").PerformClick();
				Assert.IsType<OhlcStyle>(bars.BarsData.ChartStyle);
				Ui.Until(() => false, 1000);
				Assert.Same(bars, chart.BarsArray[0]);
				form.Close();
			});
		}

		/// <summary>
		/// A line drawn with two clicks is dragged by its middle two bars to the right and down,
		/// then selected and removed with the Delete key.
		/// </summary>
		[Fact]
		public void LineIsDrawnMovedAndDeleted()
		{
			Ui.Run(() =>
			{
				ChartForm form = Open("ES 03-27", 5000, new Period(PeriodType.Tick, 1, MarketDataType.Last), 8);
				ChartControl chart = form.ChartControl;
				Bars bars = chart.BarsArray[0];
				Ui.Field<ToolStripMenuItem>(chart, "mnuLine").PerformClick();
				int x0 = chart.GetXByBarIdx(bars, 1), x1 = chart.GetXByBarIdx(bars, 5), y0 = Middle(chart) + 30, y1 = Middle(chart) - 30;
				Click(chart, x0, y0);
				Mouse(chart, "OnMouseMove", x1, y1, MouseButtons.None);
				Click(chart, x1, y1);
				ChartLine line = Find<ChartLine>(chart);
				Assert.NotNull(line);
				double start = Ui.Field<double>(line, "startBarIntern"), end = Ui.Field<double>(line, "endBarIntern"), y = line.Y, endY = line.EndY;
				Assert.Equal(4, end - start, 1);
				Assert.True(endY > y, "drawn upwards");

				int dx = chart.GetXByBarIdx(bars, 2) - chart.GetXByBarIdx(bars, 0);
				Drag(chart, (x0 + x1) / 2, (y0 + y1) / 2, (x0 + x1) / 2 + dx, (y0 + y1) / 2 + 40);
				Assert.Equal(start + 2, Ui.Field<double>(line, "startBarIntern"), 1);
				Assert.Equal(end + 2, Ui.Field<double>(line, "endBarIntern"), 1);
				Assert.True(line.Y < y && line.EndY < endY, "moved down");
				// each end snapped to a tick
				Assert.True(Math.Abs(endY - y - (line.EndY - line.Y)) < 1.5 * bars.Instrument.MasterInstrument.TickSize, "same slope");

				typeof(ChartControl).GetMethod("OnKeyPreview", BindingFlags.Instance | BindingFlags.NonPublic)
					.Invoke(chart, new object[] { chart, new PreviewKeyDownEventArgs(Keys.Delete) });
				Assert.Null(Find<ChartLine>(chart));
				form.Close();
			});
		}

		/// <summary>
		/// A Fibonacci retracement drawn with two clicks is dragged by its diagonal two bars to the
		/// right, then removed in the Remove Drawing Objects dialog.
		/// </summary>
		[Fact]
		public void FibonacciRetracementIsDrawnMovedAndRemoved()
		{
			Ui.Run(() =>
			{
				ChartForm form = Open("ES 03-27", 5000, new Period(PeriodType.Tick, 1, MarketDataType.Last), 8);
				ChartControl chart = form.ChartControl;
				Bars bars = chart.BarsArray[0];
				Ui.Field<ToolStripMenuItem>(chart, "mnuFibonacciRetracements").PerformClick();
				int x0 = chart.GetXByBarIdx(bars, 1), x1 = chart.GetXByBarIdx(bars, 5), y0 = Middle(chart) + 40, y1 = Middle(chart) - 40;
				Click(chart, x0, y0);
				Mouse(chart, "OnMouseMove", x1, y1, MouseButtons.None);
				Click(chart, x1, y1);
				FibonacciRetracements fib = Find<FibonacciRetracements>(chart);
				Assert.NotNull(fib);
				double start = Ui.Field<double>(fib, "startBarIntern"), end = Ui.Field<double>(fib, "endBarIntern");
				Assert.Equal(4, end - start, 1);
				Assert.True(fib.EndY > fib.Y, "drawn upwards");

				int dx = chart.GetXByBarIdx(bars, 2) - chart.GetXByBarIdx(bars, 0);
				Drag(chart, (x0 + x1) / 2, (y0 + y1) / 2, (x0 + x1) / 2 + dx, (y0 + y1) / 2);
				Assert.Equal(start + 2, Ui.Field<double>(fib, "startBarIntern"), 1);
				Assert.Equal(end + 2, Ui.Field<double>(fib, "endBarIntern"), 1);

				RemoveDrawingObjects dialog = new RemoveDrawingObjects(chart, chart.ChartObjects);
				dialog.Show();
				CheckedListBox list = Ui.Field<CheckedListBox>(dialog, "lstObjects");
				Assert.Equal(new object[] { fib }, new System.Collections.ArrayList(list.Items).ToArray());
				list.SetItemChecked(0, true);
				Ui.Field<Button>(dialog, "btnRemove").PerformClick();
				Assert.Null(Find<FibonacciRetracements>(chart));
				form.Close();
			});
		}
	}
}
