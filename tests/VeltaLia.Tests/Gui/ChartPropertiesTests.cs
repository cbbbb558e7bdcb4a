using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Infragistics.Win.UltraWinGrid;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui.Chart;
using VeltaLia.Strategy;
using VeltaLia.Tests.Start;
using Xunit;

namespace VeltaLia.Tests.Gui
{
	/// <summary>
	/// A chart's data box with fills, its drawings' and strategies' properties, and the chart
	/// across a new connection.
	/// </summary>
	public class ChartPropertiesTests
	{
		private static Period Tick = new Period(PeriodType.Tick, 1, MarketDataType.Last);

		private static void Mouse(ChartControl chart, string name, int x, int y, MouseButtons button)
		{
			typeof(ChartControl).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(object), typeof(MouseEventArgs) }, null)
				.Invoke(chart, new object[] { Ui.Field<Control>(chart, "pnlChart"), new MouseEventArgs(button, button == MouseButtons.None ? 0 : 1, x, y, 0) });
		}

		/// <summary>A drawing tool's two clicks, at bars 1 and 5, 60 pixels apart.</summary>
		private static T Draw<T>(ChartControl chart, string menu) where T : ChartObject
		{
			Bars bars = chart.BarsArray[0];
			int x0 = chart.GetXByBarIdx(bars, 1), x1 = chart.GetXByBarIdx(bars, 5), y = Ui.Field<Control>(chart, "pnlChart").Height / 2;
			Ui.Field<ToolStripMenuItem>(chart, menu).PerformClick();
			foreach (int[] p in new[] { new[] { x0, y + 30 }, new[] { x1, y - 30 } })
			{
				Mouse(chart, "OnMouseMove", p[0], p[1], MouseButtons.None);
				Mouse(chart, "OnMouseDown", p[0], p[1], MouseButtons.Left);
				Mouse(chart, "OnMouseUp", p[0], p[1], MouseButtons.Left);
			}
			foreach (ChartObject o in chart.ChartObjects)
				if (o is T)
					return (T) o;
			return null;
		}

		/// <summary>
		/// With a fill of the chart's instrument, the data box under the mouse shows the bar's
		/// time and prices; the fill's rows show only while the mouse is on its execution.
		/// </summary>
		[Fact]
		public void DataBoxShowsTheBarWithFills()
		{
			Ui.Run(() =>
			{
				ChartForm form = ChartTests.Open("ES 03-27", 5000, Tick, 8);
				ChartControl chart = form.ChartControl;
				Bars bars = chart.BarsArray[0];
				Account account = bars.MarketData.Connection.Accounts.FindByName(Connection.SimulationAccountName);
				Order order = account.CreateOrder(bars.Instrument, OrderAction.Buy, OrderType.Market, TimeInForce.Day, 1, 0, 0, string.Empty, string.Empty);
				order.Submit();
				ChartExecution fill = null;
				Assert.True(Ui.Until(() => (fill = (ChartExecution) Array.Find(new ArrayList(chart.ChartObjects).ToArray(), o => o is ChartExecution)) != null, 10000), "fill on the chart " + order.OrderState);
				Ui.Field<ToolStripMenuItem>(chart, "mnuOhlc").PerformClick();
				Ui.Field<ToolStripButton>(chart, "btnDataBox").PerformClick();
				UltraGrid grid = Ui.Field<UltraGrid>(typeof(global::VeltaLia.Gui.Globals).GetField("ChartDataBox", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null), "grid");
				Func<string, string, string> shown = (type, item) =>
				{
					foreach (UltraGridRow row in grid.Rows)
						if (((string) row.Cells["Type"].Value).StartsWith(type) && (string) row.Cells["Item"].Value == item)
							return row.Hidden || row.IsFilteredOut ? null : (string) row.Cells["Value"].Value;
					return null;
				};
				for (int hover = 0; hover < 2; hover++)
				{
					Mouse(chart, "OnMouseMove", chart.GetXByBarIdx(bars, 3), 100, MouseButtons.None);
					typeof(ChartControl).GetField("currentExecution", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(chart, hover == 1 ? fill : null);
					typeof(ChartControl).GetMethod("OnUpdateDataBoxTimer", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(chart, new object[] { null, EventArgs.Empty });
					Assert.Equal(bars.GetTimeEnd(3).ToString("HH:mm:ss", Cbi.Globals.CurrentCulture), shown("", "Time"));
					Assert.Equal(bars.Instrument.MasterInstrument.FormatPrice(bars.GetClose(3)), shown("", "Close"));
					Assert.Equal(hover == 1 ? "Buy" : null, shown("Execution", "Action"));
				}
				Ui.Field<ToolStripButton>(chart, "btnDataBox").PerformClick();
				form.Close();
			});
		}

		/// <summary>
		/// A line's properties list its settings, not its members; its pen is edited through the
		/// chart's pen editor, and a start time set finds its bar. The Fibonacci dialog's buttons
		/// keep their size, and its OK keeps the retracement on its bars.
		/// </summary>
		[Fact]
		public void DrawingPropertiesEditTheDrawing()
		{
			Ui.Run(() =>
			{
				ChartForm form = ChartTests.Open("ES 03-27", 5000, Tick, 8);
				ChartControl chart = form.ChartControl;
				ChartLine line = Draw<ChartLine>(chart, "mnuLine");
				ChartLineProperties dialog = new ChartLineProperties(chart, 0, "Line");
				typeof(ChartLineProperties).GetProperty("ChartLine", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(dialog, line, null);
				dialog.Show();
				// the grid's rows, under its categories
				GridItem root = Ui.Field<PropertyGrid>(dialog, "grdProperties").SelectedGridItem;
				while (root.Parent != null)
					root = root.Parent;
				PropertyDescriptorCollection settings = new PropertyDescriptorCollection(null);
				foreach (GridItem category in root.GridItems)
					foreach (GridItem item in category.GridItems)
						settings.Add(item.PropertyDescriptor);
				Assert.NotNull(settings["StartTime"]);
				Assert.Null(settings["CreatedOnBar"]);
				Assert.Null(settings["PenSerializable"]);
				PropertyDescriptor pen = settings["Pen"];
				Assert.IsType<global::VeltaLia.Gui.Design.PenEditor>(pen.GetEditor(typeof(System.Drawing.Design.UITypeEditor)));
				pen.Converter.GetProperties(line.Pen)["Width"].SetValue(line.Pen, 3f);
				Assert.Equal(3f, line.Pen.Width);
				DateTime time = chart.BarsArray[0].GetTime(2);
				settings["StartTime"].SetValue(line, time);
				dialog.Close();
				Assert.True(line.StartBar >= 0, "start bar");
				Assert.Equal(time, chart.BarsArray[0].GetTime(line.StartBar));

				FibonacciRetracements fib = Draw<FibonacciRetracements>(chart, "mnuFibonacciRetracements");
				// the anchors' bars by their times: a new tick bar moves every bar's index
				DateTime start = chart.BarsArray[0].GetTime((int) Ui.Field<double>(fib, "startBarIntern")), end = chart.BarsArray[0].GetTime((int) Ui.Field<double>(fib, "endBarIntern"));
				Type type = typeof(ChartControl).Assembly.GetType("VeltaLia.Gui.Chart.FibonacciProperties");
				Form fibDialog = (Form) Activator.CreateInstance(type, chart, 0, typeof(FibonacciRetracements));
				type.GetProperty("ChartControl").SetValue(fibDialog, chart, null);
				type.GetProperty("FibonacciRetracements").SetValue(fibDialog, fib, null);
				fibDialog.Show();
				Button ok = Ui.Field<Button>(fibDialog, "btnOk");
				Assert.Equal(new Size(88, 23), ok.Size);
				ok.PerformClick();
				Assert.Equal(start, chart.BarsArray[0].GetTime((int) Ui.Field<double>(fib, "startBarIntern")));
				Assert.Equal(end, chart.BarsArray[0].GetTime((int) Ui.Field<double>(fib, "endBarIntern")));
				form.Close();
			});
		}

		/// <summary>
		/// The chart's Strategies...: MarketAfterTime added shows its seconds in the grid, set
		/// there; OK runs it on the chart with that value.
		/// </summary>
		[Fact]
		public void StrategyParametersAreSetOnTheChart()
		{
			Ui.Run(() =>
			{
				// the strategies' fill type is compiled from the user's folder, as at the program's start
				MarketAnalyzerTests.CompileCustom();

				ChartForm form = ChartTests.Open("ES 03-27", 5000, Tick, 3);
				ChartControl chart = form.ChartControl;
				Exception failed = null;
				chart.BeginInvoke(new MethodInvoker(delegate
				{
					ChartStrategies dialog = null;
					foreach (Form open in Application.OpenForms)
						if (open is ChartStrategies)
							dialog = (ChartStrategies) open;
					try
					{
						Control editor = Ui.Field<Control>(dialog, "strategyListEditor");
						ArrayList types = Ui.Field<ArrayList>(editor, "name2Types");
						ListBox typesList = Ui.Field<ListBox>(editor, "typesListBox");
						for (int i = 0; i < types.Count; i++)
							if (Ui.Field<Type>(types[i], "type") == typeof(MarketAfterTime))
								typesList.SelectedIndex = i;
						Assert.True(typesList.SelectedIndex >= 0, "listed: " + string.Join("|", Ui.Messages));
						Ui.Field<Button>(editor, "addButton").PerformClick();
						object strategy = Ui.Field<PropertyGrid>(editor, "grdProperties").SelectedObject;
						Assert.IsType<MarketAfterTime>(strategy);
						TypeDescriptor.GetConverter(strategy).GetProperties(strategy)["MarketAfterSeconds"].SetValue(strategy, 5);
						Ui.Field<Button>(dialog, "btnOk").PerformClick();
					}
					catch (Exception ex) { failed = ex; dialog.Close(); }
				}));
				Ui.Field<ToolStripButton>(chart, "btnStrategies").PerformClick();
				if (failed != null)
					throw new Exception(failed.Message, failed);
				MarketAfterTime added = (MarketAfterTime) Array.Find((StrategyBase[]) typeof(ChartControl).GetProperty("Strategies", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(chart, null), s => s is MarketAfterTime);
				Assert.NotNull(added);
				Assert.Equal(5, added.MarketAfterSeconds);
				// taken off the chart first, as Remove on the Strategies tab does: a chart closed
				// with a strategy on it keeps its series loaded
				chart.Remove(added);
				form.Close();
			});
		}

		/// <summary>
		/// A strategy added in the chart's Strategies... with Enabled set true in its grid runs on
		/// the chart, and the chart still paints its bars (a candle's outline at each close).
		/// </summary>
		[Fact]
		public void ChartWithAnEnabledStrategyPaintsItsBars()
		{
			ProgramStart.Run(() =>
			{
				MarketAnalyzerTests.CompileCustom();
				ChartForm form = ChartTests.Open("ES 06-27", 5000, Tick, 3);
				ChartControl chart = form.ChartControl;
				Bars bars = chart.BarsArray[0];
				ChartTraderTests.Dialog<ChartStrategies>(() => Ui.Field<ToolStripButton>(chart, "btnStrategies").PerformClick(), d =>
				{
					Control editor = Ui.Field<Control>(d, "strategyListEditor");
					ArrayList types = Ui.Field<ArrayList>(editor, "name2Types");
					for (int i = 0; i < types.Count; i++)
						if (Ui.Field<Type>(types[i], "type") == typeof(MarketAfterTime))
							Ui.Field<ListBox>(editor, "typesListBox").SelectedIndex = i;
					Ui.Field<Button>(editor, "addButton").PerformClick();
					Tests.Strategy.StrategyTests.Set((StrategyBase) Ui.Field<PropertyGrid>(editor, "grdProperties").SelectedObject, "Enabled", true);
					Ui.Field<Button>(d, "btnOk").PerformClick();
				});
				StrategyBase added = Array.Find((StrategyBase[]) typeof(ChartControl).GetProperty("Strategies", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(chart, null), s => s is MarketAfterTime);
				try
				{
					Assert.True(added != null && added.Running, "running on the chart");
					ChartTests.Repainted(chart);
					ChartTests.Rendered(chart, bars, (bitmap, top) =>
					{
						for (int idx = 0; idx < 3; idx++)
							Assert.True(ChartTests.Near(bitmap, chart.GetXByBarIdx(bars, idx), top + chart.GetYByValue(bars, bars.GetClose(idx)), c => c.R + c.G + c.B < 150), "bar " + idx);
					});
				}
				finally
				{
					if (added != null)
						chart.Remove(added);
					form.Close();
				}
			});
		}

		/// <summary>
		/// A tick chart goes on with the data of the connection made after its own was
		/// disconnected.
		/// </summary>
		[Fact]
		public void ChartGoesOnAfterReconnect()
		{
			Ui.Run(() =>
			{
				ChartForm form = ChartTests.Open("ES 03-27", 5000, Tick, 3);
				ChartControl chart = form.ChartControl;
				Connection first = chart.BarsArray[0].MarketData.Connection;
				first.Disconnect();
				Assert.True(Ui.Until(() => first.Status == ConnectionStatus.Disconnected, 10000), "disconnected");
				int count = chart.BarsArray[0].Count;
				Ui.ConnectSimulator();
				Assert.True(Ui.Until(() => chart.BarsArray.Length == 1 && chart.BarsArray[0].Count > count + 2, 30000), "bars after reconnect: " + chart.BarsArray[0].Count);
				form.Close();
			});
		}
	}
}
