using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui.Chart;
using VeltaLia.Tests.Start;
using Xunit;

namespace VeltaLia.Tests.Gui
{
	/// <summary>
	/// A chart's own commands on the simulated feed: its style and period menus, the drawing tools
	/// drawn, moved and removed with the mouse, and the cross-hair and data box following the mouse.
	/// </summary>
	public class ChartDrawingTests
	{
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
				ChartForm form = ChartTests.Open("ES 03-27", 5000, new Period(PeriodType.Tick, 1, MarketDataType.Last), 5);
				ChartControl chart = form.ChartControl;
				Ui.Field<ToolStripMenuItem>(chart, "minToolStripMenuItem").PerformClick();
				Assert.True(Ui.Until(() => chart.BarsArray.Length == 1 && chart.BarsArray[0].Period.Id == PeriodType.Minute && chart.BarsArray[0].Count >= 1, 20000), "minute bars");
				Bars bars = chart.BarsArray[0];
				Assert.Equal(1, bars.Period.Value);
				Assert.Equal(bars.Period.ToString(), Ui.Field<ToolStripItem>(chart, "btnPeriod").Text);

				Assert.IsType<CandleStickStyle>(bars.BarsData.ChartStyle);
				Ui.Field<ToolStripMenuItem>(chart, "mnuOhlc").PerformClick();
				Assert.IsType<OhlcStyle>(bars.BarsData.ChartStyle);
				ChartTests.Repainted(chart);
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
				ChartForm form = ChartTests.Open("ES 03-27", 5000, new Period(PeriodType.Tick, 1, MarketDataType.Last), 8);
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
				ChartForm form = ChartTests.Open("ES 03-27", 5000, new Period(PeriodType.Tick, 1, MarketDataType.Last), 8);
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

		/// <summary>
		/// A regression channel from the chart's first bar to its last: its middle line is the
		/// least-squares fit of the closes of every bar it spans, the last one's too.
		/// </summary>
		[Fact]
		public void RegressionChannelFitsEveryBarItSpans()
		{
			Ui.Run(() =>
			{
				ChartForm form = ChartTests.Open("ES 03-27", 5000, new Period(PeriodType.Tick, 1, MarketDataType.Last), 8);
				ChartControl chart = form.ChartControl;
				Bars bars = chart.BarsArray[0];
				for (int attempt = 1; ; attempt++)
				{
					int n = bars.Count;
					RegressionChannel channel = new RegressionChannel(0, false, 0, 0, n - 1, 0);
					typeof(ChartObject).GetProperty("AttachedTo", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(channel, bars);
					typeof(RegressionChannel).GetMethod("CalculateStartYEndY", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(channel, new object[] { chart });
					// the fit's prices at the first and the last bar: mean -/+ slope * (n - 1) / 2
					double x = (n - 1) / 2.0, y = 0, xy = 0, xx = 0;
					for (int i = 0; i < n; i++)
						y += bars.GetClose(i) / n;
					for (int i = 0; i < n; i++)
					{
						xy += (i - x) * (bars.GetClose(i) - y);
						xx += (i - x) * (i - x);
					}
					// a bar that came in meanwhile is the channel's no more
					if (bars.Count != n && attempt < 5)
						continue;
					Assert.Equal(y - xy / xx * x, channel.Y, 6);
					Assert.Equal(y + xy / xx * x, channel.EndY, 6);
					break;
				}
				form.Close();
			});
		}

		/// <summary>
		/// With the cross-hair cursor and the data box on, the mouse over a bar puts the cross-hair
		/// at it and the data box shows that bar's time and prices and the price under the mouse.
		/// </summary>
		[Fact]
		public void CrossHairAndDataBoxShowTheBarUnderTheMouse()
		{
			Ui.Run(() =>
			{
				ChartForm form = ChartTests.Open("ES 03-27", 5000, new Period(PeriodType.Tick, 1, MarketDataType.Last), 8);
				ChartControl chart = form.ChartControl;
				Bars bars = chart.BarsArray[0];
				MasterInstrument master = bars.Instrument.MasterInstrument;
				// OHLC bars
				Ui.Field<ToolStripMenuItem>(chart, "mnuOhlc").PerformClick();
				// the cross-hair is drawn as after the program's start (ChartTests.Open)
				Ui.Field<ToolStripMenuItem>(chart, "mnuCrossHair").PerformClick();
				Assert.Equal(ChartCursor.CrossHair, chart.ChartCursor);
				Ui.Field<ToolStripButton>(chart, "btnDataBox").PerformClick();
				Form dataBox = (Form) typeof(global::VeltaLia.Gui.Globals).GetField("ChartDataBox", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
				Assert.True(dataBox.Visible, "data box shown");
				foreach (int idx in new[] { 3, 6 })
				{
					int x = chart.GetXByBarIdx(bars, idx), y = Middle(chart) + 10 * idx;
					Mouse(chart, "OnMouseMove", x, y, MouseButtons.None);
					// the data box's timer, at once: bars that arrive meanwhile move the chart
					typeof(ChartControl).GetMethod("OnUpdateDataBoxTimer", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(chart, new object[] { null, EventArgs.Empty });
					Assert.Equal(x, Ui.Field<int>(chart, "crossHairX"));
					Assert.Equal(idx, Ui.Field<int>(chart, "currentBar"));

					Infragistics.Win.UltraWinDataSource.UltraDataSource table = Ui.Field<global::VeltaLia.Gui.Grid.NTGrid2>(dataBox, "grid").DataTable;
					Func<string, string> value = item =>
					{
						for (int row = 0; row < table.Rows.Count; row++)
							if ((string) table.Rows[row].GetCellValue("Item") == item)
								return (string) table.Rows[row].GetCellValue("Value");
						return null;
					};
					Assert.Equal(bars.GetTimeEnd(idx).ToString("HH:mm:ss", Cbi.Globals.CurrentCulture), value("Time"));
					Assert.Equal(master.FormatPrice(bars.GetOpen(idx)), value("Open"));
					Assert.Equal(master.FormatPrice(bars.GetHigh(idx)), value("High"));
					Assert.Equal(master.FormatPrice(bars.GetLow(idx)), value("Low"));
					Assert.Equal(master.FormatPrice(bars.GetClose(idx)), value("Close"));
					Assert.Equal(master.FormatPrice(Ui.Field<double>(chart, "crossHairValueRight")), value("Price"));
				}
				Ui.Field<ToolStripButton>(chart, "btnDataBox").PerformClick();
				form.Close();
			});
		}
	
		/// <summary>
		/// Daily bars of $EURUSD imported as the Historical Data Manager imports them, on weekdays
		/// with closes of their own, charted at 1 Day in the Default session (each day
		/// 00:00-00:00 UTC): the data box over each bar shows that bar's date and close, and the
		/// time axis is labelled; switched to 1 Week, the data box over each week's bar shows that
		/// week's last day and close.
		/// </summary>
		[Fact]
		public void DataBoxOfADailyChartShowsEachBarsDateAndPrices()
		{
			TestEnvironment.Start();
			string file = TestEnvironment.UserDataDir + "$EURUSD.Last.txt";
			List<DateTime> days = new List<DateTime>();
			for (DateTime day = new DateTime(2026, 11, 30); day <= new DateTime(2026, 12, 11); day = day.AddDays(1))
				if (day.DayOfWeek != DayOfWeek.Saturday && day.DayOfWeek != DayOfWeek.Sunday)
					days.Add(day);
			Func<int, double> close = i => 1.1605 + 0.001 * i;
			string text = string.Empty;
			for (int i = 0; i < days.Count; i++)
				text += string.Format(CultureInfo.InvariantCulture, "{0:yyyyMMdd};{1};{2};{3};{4};{5}\r\n", days[i], 1.16 + 0.001 * i, 1.161 + 0.001 * i, 1.159 + 0.001 * i, close(i), 100 + i);
			File.WriteAllText(file, text);
			TextImportType import = new TextImportType();
			import.FileNames = new string[] { file };
			import.Import(false, MarketDataType.Last, TimeZoneInfo.Utc, false, false);
			try
			{
				Ui.Run(() =>
				{
					ChartForm form = ChartTests.Open("$EURUSD", 1.16, new Period(PeriodType.Day, 1, MarketDataType.Last), days.Count, (DateTime.Today - days[0]).Days + 1);
					ChartControl chart = form.ChartControl;
					Bars bars = chart.BarsArray[0];
					MasterInstrument master = bars.Instrument.MasterInstrument;
					Assert.True(Ui.Field<int>(chart, "xLabels") > 0, "no labels on the time axis");
					Ui.Field<ToolStripButton>(chart, "btnDataBox").PerformClick();
					// the bar's time, and the data box's date and close over the bar
					Action<int, int, string> shows = (idx, day, item) =>
					{
						Assert.Equal(days[day], bars.GetTime(idx));
						Assert.StartsWith(days[day].ToString(Cbi.Globals.CurrentCulture.DateTimeFormat.ShortDatePattern), DataBox(chart, bars, idx, item));
						Assert.Equal(master.FormatPrice(close(day)), DataBox(chart, bars, idx, "Close"));
					};
					for (int idx = 0; idx < days.Count; idx++)
						shows(idx, idx, "Date");
					// at 1 Week a bar per week, stamped with its last day
					Ui.Field<ToolStripMenuItem>(chart, "weeklyToolStripMenuItem").PerformClick();
					Assert.True(Ui.Until(() => chart.BarsArray[0].Period.Id == PeriodType.Week && chart.BarsArray[0].Count >= 2, 20000), "weekly bars");
					bars = chart.BarsArray[0];
					shows(0, 4, "Week");
					shows(1, 9, "Week");
					Ui.Field<ToolStripButton>(chart, "btnDataBox").PerformClick();
					form.Close();
				});
			}
			finally { DeleteImported(file, "$EURUSD"); }
		}

		/// <summary>Deletes the file imported, and the instrument's bars imported, recorded and cached by the chart.</summary>
		private static void DeleteImported(string file, string instrument)
		{
			File.Delete(file);
			foreach (string folder in Directory.GetDirectories(TestEnvironment.UserDataDir + "db", instrument, SearchOption.AllDirectories))
				Directory.Delete(folder, true);
		}

		/// <summary>
		/// The data box shown from one of two charts stays shown when the other chart closes, and
		/// hides once the last chart closes.
		/// </summary>
		[Fact]
		public void DataBoxStaysShownWhileAChartUsesIt()
		{
			Ui.Run(() =>
			{
				ChartForm form = ChartTests.Open("ES 03-27", 5000, new Period(PeriodType.Tick, 1, MarketDataType.Last), 2);
				ChartForm other = ChartTests.Open("ES 03-27", 5000, new Period(PeriodType.Tick, 1, MarketDataType.Last), 2);
				Form dataBox = (Form) typeof(global::VeltaLia.Gui.Globals).GetField("ChartDataBox", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
				if (!dataBox.Visible)
					Ui.Field<ToolStripButton>(form.ChartControl, "btnDataBox").PerformClick();
				other.Close();
				Assert.True(dataBox.Visible, "data box shown");
				form.Close();
				Assert.False(dataBox.Visible, "data box hidden");
			});
		}

		/// <summary>The data box's value of the item with the mouse over the bar (right: pixels right of its centre).</summary>
		private static string DataBox(ChartControl chart, Bars bars, int idx, string item, int right = 0)
		{
			Mouse(chart, "OnMouseMove", chart.GetXByBarIdx(bars, idx) + right, Middle(chart), MouseButtons.None);
			typeof(ChartControl).GetMethod("OnUpdateDataBoxTimer", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(chart, new object[] { null, EventArgs.Empty });
			Infragistics.Win.UltraWinDataSource.UltraDataSource table = Ui.Field<global::VeltaLia.Gui.Grid.NTGrid2>(typeof(global::VeltaLia.Gui.Globals).GetField("ChartDataBox", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null), "grid").DataTable;
			for (int row = 0; row < table.Rows.Count; row++)
				if ((string) table.Rows[row].GetCellValue("Item") == item)
					return (string) table.Rows[row].GetCellValue("Value");
			return null;
		}

		/// <summary>
		/// Minutes of MSFT imported as the Historical Data Manager imports them, the last one
		/// stamped 00:00 (the end of the Default session's day), charted at 1 Min on the simulated
		/// feed: the data box over that minute shows its own date and close, also once the mouse
		/// was over a live bar, and over the first live bar that bar's date, time and close.
		/// </summary>
		[Fact]
		public void DataBoxOverAMinuteStampedAtTheSessionsEndShowsThatMinute()
		{
			TestEnvironment.Start();
			string file = TestEnvironment.UserDataDir + "MSFT.Last.txt";
			DateTime midnight = DateTime.Now.Date.AddDays(-2);
			File.WriteAllText(file, string.Format("{0:yyyyMMdd} 235900;480;481;479;480.5;10\r\n{1:yyyyMMdd} 000000;482;483;481;482.25;77\r\n", midnight.AddDays(-1), midnight));
			TextImportType import = new TextImportType();
			import.FileNames = new string[] { file };
			import.Import(false, MarketDataType.Last, TimeZoneInfo.Utc, false, false);
			try
			{
				Ui.Run(() =>
				{
					ChartForm form = ChartTests.Open("MSFT", 480, new Period(PeriodType.Minute, 1, MarketDataType.Last), 3, 5);
					ChartControl chart = form.ChartControl;
					Bars bars = chart.BarsArray[0];
					int idx = 0;
					while (bars.GetTime(idx) != midnight)
						idx++;
					Ui.Field<ToolStripButton>(chart, "btnDataBox").PerformClick();
					// the data box over the bar: its date and time, and its close
					Func<int, string> shown = i => DataBox(chart, bars, i, "Date") + " " + DataBox(chart, bars, i, "Time") + " " + DataBox(chart, bars, i, "Close");
					string live = bars.GetTime(idx + 1).ToShortDateString() + " " + bars.GetTime(idx + 1).ToString("HH:mm", Cbi.Globals.CurrentCulture) + " ";
					Assert.StartsWith(live, shown(idx + 1));
					Assert.Equal(midnight.ToShortDateString() + " 00:00 482.25", shown(idx));
					Assert.StartsWith(live, shown(idx + 1));
					Ui.Field<ToolStripButton>(chart, "btnDataBox").PerformClick();
					form.Close();
				});
			}
			finally { DeleteImported(file, "MSFT"); }
		}

		/// <summary>
		/// On a 1 second candlestick chart (the default style) of the simulated feed, the mouse a
		/// third of a bar space right of a bar's centre: the data box's time and prices are all
		/// that bar's, not the next bar's.
		/// </summary>
		[Fact]
		public void DataBoxRightOfACandlesCentreShowsThatCandle()
		{
			Ui.Run(() =>
			{
				ChartForm form = ChartTests.Open("ES 03-27", 5000, new Period(PeriodType.Second, 1, MarketDataType.Last), 6);
				ChartControl chart = form.ChartControl;
				Bars bars = chart.BarsArray[0];
				MasterInstrument master = bars.Instrument.MasterInstrument;
				Assert.IsType<CandleStickStyle>(bars.BarsData.ChartStyle);
				Ui.Field<ToolStripButton>(chart, "btnDataBox").PerformClick();
				int idx = bars.Count - 4;
				Func<string, string> shown = item => DataBox(chart, bars, idx, item, chart.BarSpace / 3);
				Assert.Equal(bars.GetTimeEnd(idx).ToString("HH:mm:ss", Cbi.Globals.CurrentCulture) + " " + master.FormatPrice(bars.GetOpen(idx)) + " " + master.FormatPrice(bars.GetHigh(idx)) + " " + master.FormatPrice(bars.GetLow(idx)) + " " + master.FormatPrice(bars.GetClose(idx)),
					shown("Time") + " " + shown("Open") + " " + shown("High") + " " + shown("Low") + " " + shown("Close"));
				// the mouse was still over that bar
				Assert.Equal(idx, Ui.Field<int>(chart, "currentBar"));
				Ui.Field<ToolStripButton>(chart, "btnDataBox").PerformClick();
				form.Close();
			});
		}

		/// <summary>
		/// A 1 tick candlestick chart with a second 1 tick series in OHLC bars on its panel, the
		/// middle button held left of the first bar, where the second series has no bar: the mini
		/// data box shows that series' time and prices empty, each on its own row, until the release.
		/// </summary>
		[Fact]
		public void MiniDataBoxShowsASeriesWithNoBarOnItsOwnRows()
		{
			Ui.Run(() =>
			{
				ChartForm form = ChartTests.Open("ES 03-27", 5000, new Period(PeriodType.Tick, 1, MarketDataType.Last), 4);
				ChartControl chart = form.ChartControl;
				ChartBars dialog = new ChartBars(chart, null);
				dialog.Show();
				Ui.Field<TextBox>(dialog, "txtInstrument").Text = "ES 03-27";
				Ui.Field<Button>(dialog, "btnAdd").PerformClick();
				BarsData data = (BarsData) Ui.Field<ListBox>(dialog, "lstSeries").SelectedItem;
				data.Period = new Period(PeriodType.Tick, 1, MarketDataType.Last);
				data.Panel = 0;
				data.ChartStyleType = ChartStyleType.OHLC;
				Ui.Field<Button>(dialog, "btnOk").PerformClick();
				Assert.True(Ui.Until(() => chart.BarsArray.Length == 2 && chart.BarsArray[1].Count > 0, 20000), "second series");

				int x = chart.GetXByBarIdx(chart.BarsArray[0], 0) - 3 * chart.BarSpace;
				Mouse(chart, "OnMouseDown", x, Middle(chart), MouseButtons.Middle);
				Assert.True(Ui.Until(() => Ui.Field<MiniDataBox>(chart, "miniDataBox") != null && Ui.Field<MiniDataBox>(chart, "miniDataBox").Visible), "shown while the middle button is down");
				Mouse(chart, "OnMouseMove", x, Middle(chart), MouseButtons.Middle);
				Assert.True(Ui.Field<int>(chart, "currentBar") < 0, "no bar");
				MiniDataBox box = Ui.Field<MiniDataBox>(chart, "miniDataBox");
				Infragistics.Win.UltraWinDataSource.UltraDataSource table = Ui.Field<global::VeltaLia.Gui.Grid.NTGrid2>(box, "grid").DataTable;
				string shown = string.Empty;
				for (int row = 7; row < 13; row++)
					shown += table.Rows[row].GetCellValue("Value");
				Assert.Equal("T: O: H: L: C: V: ", shown);
				Mouse(chart, "OnMouseUp", x, Middle(chart), MouseButtons.Middle);
				Assert.Null(Ui.Field<MiniDataBox>(chart, "miniDataBox"));
				form.Close();
			});
		}

		/// <summary>
		/// Minutes of ES 03-27 imported as the Historical Data Manager imports them, 13:59-15:31,
		/// charted at 1 Min with two sessions on their day, 14:00-14:30 and 14:45-15:30: each
		/// minute stamped at a session's end is a bar of that session, each stamped at a session's
		/// begin or in the break is none, and no bar holds another minute's volume.
		/// </summary>
		[Fact]
		public void MinuteChartWithTwoSessionsKeepsTheMinutesEndingEachSession()
		{
			TestEnvironment.Start();
			string file = TestEnvironment.UserDataDir + "ES 03-27.Last.txt";
			DateTime day = DateTime.Today.AddDays(-2);
			string text = string.Empty, expected = string.Empty;
			for (int i = 0; i <= 92; i++)
			{
				DateTime time = day.AddHours(13).AddMinutes(59 + i);
				text += string.Format(CultureInfo.InvariantCulture, "{0:yyyyMMdd HHmmss};5000;5001;4999;5000.5;{1}\r\n", time, 100 + i);
				if (time > day.AddHours(14) && time <= day.AddHours(14.5) || time > day.AddHours(14.75) && time <= day.AddHours(15.5))
					expected += time.ToString("HH:mm", CultureInfo.InvariantCulture) + " " + (100 + i) + "|";
			}
			File.WriteAllText(file, text);
			TextImportType import = new TextImportType();
			import.FileNames = new string[] { file };
			import.Import(false, MarketDataType.Last, TimeZoneInfo.Local, false, false);
			string dayName = day.ToString("ddd", CultureInfo.InvariantCulture);
			try
			{
				Ui.Run(() =>
				{
					ChartForm form = ChartTests.Open("ES 03-27", 5000, new Period(PeriodType.Minute, 1, MarketDataType.Last), 70, 4,
						string.Format("@{0} 14:00-{0} 14:30;{0} 14:45-{0} 15:30|", dayName));
					Bars bars = form.ChartControl.BarsArray[0];
					string shown = string.Empty;
					for (int i = 0; i < bars.Count; i++)
						shown += bars.GetTime(i).ToString("HH:mm", CultureInfo.InvariantCulture) + " " + bars.GetVolume(i) + "|";
					Assert.Equal(expected, shown);
					form.Close();
				});
			}
			finally { DeleteImported(file, "ES 03-27"); }
		}

		/// <summary>
		/// A line's properties dialog (a double-click on the drawn line) refuses a start value
		/// that is no number, and goes on listing the line's settings, not its members.
		/// </summary>
		[Fact]
		public void DrawingDialogKeepsItsSettingsAfterARefusedValue()
		{
			ProgramStart.Run(() =>
			{
				ChartForm form = ChartTests.Open("ES 03-27", 5000, new Period(PeriodType.Tick, 1, MarketDataType.Last), 8);
				ChartControl chart = form.ChartControl;
				Bars bars = chart.BarsArray[0];
				Ui.Field<ToolStripMenuItem>(chart, "mnuLine").PerformClick();
				int x0 = chart.GetXByBarIdx(bars, 1), x1 = chart.GetXByBarIdx(bars, 5), y = Middle(chart);
				Click(chart, x0, y);
				Mouse(chart, "OnMouseMove", x1, y, MouseButtons.None);
				Click(chart, x1, y);
				// a double-click: its first click selects the line
				Click(chart, (x0 + x1) / 2, y);
				List<string> shown = null;
				ChartTraderTests.Dialog<ChartLineProperties>(() => typeof(ChartControl).GetMethod("OnDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(object), typeof(EventArgs) }, null)
					.Invoke(chart, new object[] { chart, new MouseEventArgs(MouseButtons.Left, 2, (x0 + x1) / 2, y, 0) }), d =>
				{
					PropertyGrid grid = Ui.Field<PropertyGrid>(d, "grdProperties");
					// the grid's rows, under its categories
					Func<List<GridItem>> rows = () =>
					{
						GridItem root = grid.SelectedGridItem;
						while (root.Parent != null)
							root = root.Parent;
						List<GridItem> items = new List<GridItem>();
						foreach (GridItem category in root.GridItems)
							foreach (GridItem item in category.GridItems)
								items.Add(item);
						return items;
					};
					grid.SelectedGridItem = rows().Find(item => item.PropertyDescriptor.Name == "StartY");
					// typed into the grid's text box, Enter
					Control view = Ui.Field<Control>(grid, "property_grid_view");
					Ui.Field<Control>(Ui.Field<Control>(view, "grid_textbox"), "textbox").Text = "abc";
					typeof(Control).GetMethod("ProcessDialogKey", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(view, new object[] { Keys.Enter });
					shown = rows().ConvertAll(item => item.PropertyDescriptor.Name);
					d.Close();
				});
				Assert.Contains(Ui.Messages, m => m.Contains("'abc'"));
				Assert.Contains("StartY", shown);
				Assert.DoesNotContain("CreatedOnBar", shown);
				form.Close();
			});
		}
	}
}
