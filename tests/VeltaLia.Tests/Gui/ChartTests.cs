using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui.Chart;
using VeltaLia.Indicator;
using VeltaLia.Tests.Start;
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
		/// once the chart shows at least the given number of bars. Days back and the session data,
		/// when given, are set as the dialog's fields set them.
		/// </summary>
		internal static ChartForm Open(string instrumentName, double priceLevel, Period period, int bars, int daysBack = 0, string sessionData = null)
		{
			// before the connect, at which Sim101's recovered positions start their prices
			Instrument.GetObject(instrumentName).MasterInstrument.PriceLevel = priceLevel;
			Ui.ConnectSimulator();
			// as after the program's start (Program.Main sets it), when the chart's mouse moves draw the cross-hair
			global::VeltaLia.Gui.Globals.ApplicationStarted = true;
			// the data box every chart registers with, made at the program's start
			if (typeof(global::VeltaLia.Gui.Globals).GetField("ChartDataBox", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null) == null)
				Activator.CreateInstance(typeof(ChartControl).Assembly.GetType("VeltaLia.Gui.Chart.ChartDataBox"), true);

			ChartBars dialog = new ChartBars(null, null);
			dialog.Show();
			Ui.Field<TextBox>(dialog, "txtInstrument").Text = instrumentName;
			Ui.Field<Button>(dialog, "btnAdd").PerformClick();
			BarsData data = (BarsData) Ui.Field<ListBox>(dialog, "lstSeries").SelectedItem;
			data.Period = period;
			if (daysBack > 0)
			{
				data.DaysBack = daysBack;
				data.From = data.To.AddDays(-daysBack);
			}
			if (sessionData != null)
				data.SessionData = sessionData;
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

		/// <summary>
		/// The chart rendered and checked. The simulated feed adds its bars from its own thread and
		/// each new bar moves every bar's place, so a check that fails while a bar came in is run
		/// again on a new rendering.
		/// </summary>
		internal static void Rendered(ChartControl chart, Bars bars, Action<Bitmap, int> check)
		{
			for (int attempt = 1; ; attempt++)
			{
				int count = bars.Count, top;
				Bitmap bitmap = Render(chart, out top);
				try { check(bitmap, top); return; }
				catch (Exception) when (attempt < 5 && bars.Count != count) { }
			}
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
				Ui.Capture("chart");
				Rendered(chart, bars, (bitmap, top) =>
				{
					for (int idx = 0; idx < 5; idx++)
						Assert.True(Near(bitmap, chart.GetXByBarIdx(bars, idx), top + chart.GetYByValue(bars, bars.GetClose(idx)), c => c.R + c.G + c.B < 150), "bar " + idx);
					// nothing dark where no bar is: left of the first bar at the first close
					Assert.False(Near(bitmap, chart.GetXByBarIdx(bars, 0) - 20, top + chart.GetYByValue(bars, bars.GetClose(0)), c => c.R + c.G + c.B < 150));
				});
				form.Close();
			});
		}

		/// <summary>
		/// A 1 Min chart on the simulated feed: after each trade that starts or updates its last
		/// bar, the bars' last price (the price axis marker's value) is that bar's close.
		/// </summary>
		[Fact]
		public void LastPriceFollowsEachTrade()
		{
			Ui.Run(() =>
			{
				ChartForm form = Open("ES 03-27", 5000, new Period(PeriodType.Minute, 1, MarketDataType.Last), 1);
				Bars bars = form.ChartControl.BarsArray[0];
				List<double[]> seen = new List<double[]>();
				BarUpdateEventHandler onBar = (sender, e) => seen.Add(new[] { bars.LastPrice, bars.GetClose(bars.Count - 1) });
				bars.Bar += onBar;
				try { Assert.True(Ui.Until(() => seen.Count >= 5, 20000), "trades"); }
				finally { bars.Bar -= onBar; }
				foreach (double[] pair in seen)
					Assert.Equal(pair[1], pair[0]);
				form.Close();
			});
		}

		/// <summary>
		/// Before a connect, 1 Min bars stamped today (imported), loaded as a chart loads them in
		/// the instrument's session: their last price (the marker's value) is the last bar's close.
		/// </summary>
		[Fact]
		public void LastPriceOfBarsStampedTodayIsTheLastClose()
		{
			TestEnvironment.Start();
			string file = TestEnvironment.UserDataDir + "NQ 03-27.Last.txt", text = string.Empty;
			DateTime first = DateTime.UtcNow.AddMinutes(-6);
			for (int i = 0; i < 5; i++)
				text += first.AddMinutes(i).ToString("yyyyMMdd HHmm00", CultureInfo.InvariantCulture) + ";21000;21005;20995;" + (21000 + i) + ";10\r\n";
			File.WriteAllText(file, text);
			TextImportType import = new TextImportType();
			import.FileNames = new string[] { file };
			import.Import(false, MarketDataType.Last, TimeZoneInfo.Utc, false, false);
			File.Delete(file);
			Instrument instrument = Instrument.GetObject("NQ 03-27");
			try
			{
				Bars bars = Bars.GetBars(instrument, new Period(PeriodType.Minute, 1, MarketDataType.Last), DateTime.Today.AddDays(-3), DateTime.Today, instrument.MasterInstrument.Session, false, false);
				Assert.Equal(5, bars.Count);
				Assert.Equal(21004, bars.LastPrice);
				bars.Dispose();
			}
			finally { Directory.Delete(Cbi.Core.DbDir.Replace('\\', '/') + "minute/NQ 03-27", true); }
		}

		/// <summary>
		/// An indicator of the user's: its input (the bars' close) plus one, in magenta, painted from
		/// the first bar on (no warm-up bars).
		/// </summary>
		private const string CloseUpScript = @"
using System.Drawing;
using VeltaLia.Gui.Chart;
namespace VeltaLia.Indicator
{
	public class T14bCloseUp : Indicator
	{
		protected override void Initialize() { Overlay = true; BarsRequired = 0; Add(new Plot(Color.Magenta, ""CloseUp"")); }
		protected override void OnBarUpdate() { Values[0].Set(Input[0] + 1); }
	}
}";

		/// <summary>The indicator above, compiled from the user's folder with the shipped scripts.</summary>
		internal static Type CloseUp()
		{
			string custom = Cbi.Core.UserDataDir.Replace('\\', '/') + "bin/Custom/";
			string shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../005_VeltaLia/Custom");
			foreach (string folder in global::VeltaLia.Code.Compiler.SubFolders)
				if (Directory.Exists(Path.Combine(shipped, folder)))
				{
					Directory.CreateDirectory(custom + folder);
					foreach (string file in Directory.GetFiles(Path.Combine(shipped, folder), "*.cs"))
						File.Copy(file, custom + folder + "/" + Path.GetFileName(file), true);
				}
			File.WriteAllText(custom + "Indicator/T14bCloseUp.cs", CloseUpScript);
			CompilerResults results = global::VeltaLia.Code.Compiler.Compile(false, false, null);
			foreach (CompilerError error in results.Errors)
				Assert.True(error.IsWarning, error.ToString());
			return Cbi.Globals.Assemblies["VeltaLia.Custom"].GetType("VeltaLia.Indicator.T14bCloseUp", true);
		}

		/// <summary>
		/// An indicator compiled from the user's folder, added through the chart's Indicators
		/// dialog (its type picked, Add, OK), is on the chart, has computed its values for the bars,
		/// and its plot (magenta) is painted on its input's panel through those values.
		/// </summary>
		[Fact]
		public void IndicatorAddedThroughDialogIsPainted()
		{
			Ui.Run(() =>
			{
				Type closeUp = CloseUp();

				ChartForm form = Open("ES 03-27", 5000, new Period(PeriodType.Tick, 1, MarketDataType.Last), 5);
				ChartControl chart = form.ChartControl;
				Bars bars = chart.BarsArray[0];
				// as ShowIndicatorProperties opens it, shown non-modally
				FieldInfo current = typeof(ChartControl).Assembly.GetType("VeltaLia.Gui.Design.ListEditorControl").GetField("currentChartControl", BindingFlags.Static | BindingFlags.NonPublic);
				current.SetValue(null, chart);
				ChartIndicators dialog = new ChartIndicators();
				typeof(ChartIndicators).GetProperty("ChartControl", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(dialog, chart, null);
				dialog.Show();
				Control editor = Ui.Field<Control>(dialog, "indicatorListEditor");
				ArrayList types = Ui.Field<ArrayList>(editor, "name2Types");
				// the scripts' base class is no indicator to add
				Assert.DoesNotContain(types.Cast<object>(), t => Ui.Field<Type>(t, "type").Name == "Indicator");
				int pick = -1;
				for (int i = 0; i < types.Count; i++)
					if (Ui.Field<Type>(types[i], "type") == closeUp)
						pick = i;
				Assert.True(pick >= 0, "type listed");
				// one type is offered without a list to pick from: Add takes it
				if (types.Count > 1)
					Ui.Field<ListBox>(editor, "typesListBox").SelectedIndex = pick;
				Ui.Field<Button>(editor, "addButton").PerformClick();
				Ui.Field<Button>(dialog, "btnOk").PerformClick();
				current.SetValue(null, null);

				IndicatorBase indicator = Array.Find(chart.Indicators, x => x.GetType() == closeUp);
				Assert.NotNull(indicator);
				for (int idx = 0; idx < 5; idx++)
				{
					Assert.True(indicator.Values[0].IsValidPlot(idx), "value " + idx);
					Assert.Equal(bars.GetClose(idx) + 1, indicator.Values[0].Get(idx), 6);
				}
				// an overlay on its input's panel (Panel -1: same as input series), painted there
				Func<object, int> panelIdx = x => (int) typeof(ChartControl).GetMethod("GetPanelIdx", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { x is IndicatorBase ? typeof(IndicatorBase) : typeof(Bars) }, null).Invoke(chart, new[] { x });
				int panel = panelIdx(indicator);
				Assert.Equal(panelIdx(bars), panel);
				Assert.Contains(indicator, Ui.Field<IndicatorBase[]>(Ui.Field<Array>(chart, "panels").GetValue(panel), "indicators"));
				Repainted(chart);
				Ui.Capture("chartindicator");
				Func<Color, bool> magenta = c => c.R > 180 && c.B > 180 && c.G < 100;
				Rendered(chart, bars, (bitmap, top) =>
				{
					// looked for halfway between the bars, where no bar's mark covers the line
					for (int idx = 0; idx < 4; idx++)
					{
						int x0 = chart.GetXByBarIdx(bars, idx), y0 = chart.GetYByValue(indicator, indicator.Values[0].Get(idx));
						int x1 = chart.GetXByBarIdx(bars, idx + 1), y1 = chart.GetYByValue(indicator, indicator.Values[0].Get(idx + 1));
						Assert.True(Near(bitmap, (x0 + x1) / 2, top + (y0 + y1) / 2, magenta), "plot " + idx);
					}
					Assert.False(Near(bitmap, chart.GetXByBarIdx(bars, 0) - 20, top + chart.GetYByValue(indicator, indicator.Values[0].Get(0)), magenta));
				});
				form.Close();
			});
		}

		/// <summary>
		/// The Line draw tool: the first click on the chart panel anchors a line, the mouse moves its
		/// end, the second click ends it; the line is among the chart's objects and painted (blue)
		/// between the two clicks.
		/// </summary>
		[Fact]
		public void LineDrawnWithTwoClicksIsPainted()
		{
			Ui.Run(() =>
			{
				ChartForm form = Open("ES 03-27", 5000, new Period(PeriodType.Tick, 1, MarketDataType.Last), 5);
				ChartControl chart = form.ChartControl;
				Bars bars = chart.BarsArray[0];
				Ui.Field<ToolStripMenuItem>(chart, "mnuLine").PerformClick();
				Control panel = Ui.Field<Control>(chart, "pnlChart");
				Action<string, int, int, MouseButtons> mouse = (name, x, y, button) =>
					typeof(ChartControl).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(object), typeof(MouseEventArgs) }, null)
						.Invoke(chart, new object[] { panel, new MouseEventArgs(button, button == MouseButtons.None ? 0 : 1, x, y, 0) });
				int x0 = chart.GetXByBarIdx(bars, 0), y0 = chart.GetYByValue(bars, bars.GetClose(0));
				int x1 = chart.GetXByBarIdx(bars, 4), y1 = chart.GetYByValue(bars, bars.GetClose(4));
				mouse("OnMouseDown", x0, y0, MouseButtons.Left);
				mouse("OnMouseUp", x0, y0, MouseButtons.Left);
				mouse("OnMouseMove", x1, y1, MouseButtons.None);
				mouse("OnMouseDown", x1, y1, MouseButtons.Left);
				mouse("OnMouseUp", x1, y1, MouseButtons.Left);

				ChartLine line = null;
				foreach (ChartObject chartObject in chart.ChartObjects)
					if (chartObject is ChartLine)
						line = (ChartLine) chartObject;
				Assert.NotNull(line);
				Repainted(chart);
				Ui.Capture("chartline");
				Func<Color, bool> blue = c => c.B > 180 && c.R < 100 && c.G < 100;
				Rendered(chart, bars, (bitmap, top) =>
				{
					// the scale follows the bars that keep arriving: the anchors where they are painted now
					x0 = chart.GetXByBarIdx(bars, 0); y0 = chart.GetYByValue(bars, line.Y);
					x1 = chart.GetXByBarIdx(bars, 4); y1 = chart.GetYByValue(bars, line.EndY);
					// looked for halfway between the bars: where the closes are flat, the bars' marks cover the line
					for (int i = 0; i < 4; i++)
						Assert.True(Near(bitmap, x0 + (x1 - x0) * (2 * i + 1) / 8, top + y0 + (y1 - y0) * (2 * i + 1) / 8, blue), "line " + i);
					Assert.False(Near(bitmap, x0 - 20, top + y0, blue));
				});
				form.Close();
			});
		}

		/// <summary>
		/// Typing on a chart (an upper-case Y, typed with Shift) opens the instrument box with that
		/// letter; the rest of the name and Enter switch the chart to that instrument.
		/// </summary>
		[Fact]
		public void TypingANameSwitchesTheChart()
		{
			ProgramStart.Run(() =>
			{
				Instrument.GetObject("YM 03-27").MasterInstrument.PriceLevel = 45000;
				ChartForm form = Open("ES 03-27", 5000, new Period(PeriodType.Tick, 1, MarketDataType.Last), 3);
				ChartControl chart = form.ChartControl;
				string typed = null;
				ChartTraderTests.Dialog<MiniInstrumentSelector>(() => typeof(ChartControl).GetMethod("OnKeyPreview", BindingFlags.Instance | BindingFlags.NonPublic)
					.Invoke(chart, new object[] { chart, new PreviewKeyDownEventArgs(Keys.Y | Keys.Shift) }), d =>
				{
					TextBox text = Ui.Field<TextBox>(d, "txtInstrument");
					typed = text.Text;
					text.Text += "M 03-27";
					typeof(MiniInstrumentSelector).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(object), typeof(KeyEventArgs) }, null).Invoke(d, new object[] { text, new KeyEventArgs(Keys.Enter) });
				});
				Assert.Equal("Y", typed);
				Assert.True(Ui.Until(() => chart.BarsArray.Length == 1 && chart.BarsArray[0].Instrument.FullName == "YM 03-27", 10000), "switched");
				form.Close();
			});
		}

		/// <summary>
		/// A malformed name (its expiry no month) in the Data Series dialog of File > New > Chart...
		/// is, like an unknown one, no valid instrument: the dialog says so and adds no series.
		/// </summary>
		[Fact]
		public void MalformedNameIsNoValidInstrument()
		{
			ProgramStart.Run(() =>
			{
				int series = -1;
				ChartTraderTests.Dialog<ChartBars>(() => ProgramStart.Click("File", "New", "Chart..."), d =>
				{
					Ui.Field<TextBox>(d, "txtInstrument").Text = "FOO 99-99";
					Ui.Field<Button>(d, "btnAdd").PerformClick();
					series = Ui.Field<ListBox>(d, "lstSeries").Items.Count;
					d.Close();
				});
				Assert.Contains("'FOO 99-99' is not a valid instrument.", Ui.Messages);
				Assert.Equal(0, series);
			});
		}

		/// <summary>
		/// The Data Series dialog's property grid shows the added series' period type, price
		/// type and chart style.
		/// </summary>
		[Fact]
		public void DataSeriesGridShowsThePeriod()
		{
			ProgramStart.Run(() =>
			{
				Dictionary<string, string> texts = new Dictionary<string, string>();
				ChartTraderTests.Dialog<ChartBars>(() => ProgramStart.Click("File", "New", "Chart..."), d =>
				{
					Ui.Field<TextBox>(d, "txtInstrument").Text = "ES 03-27";
					Ui.Field<Button>(d, "btnAdd").PerformClick();
					GridItem root = Ui.Field<PropertyGrid>(d, "grdProperties").SelectedGridItem;
					while (root.Parent != null)
						root = root.Parent;
					Action<GridItem> walk = null;
					walk = item =>
					{
						if (item.PropertyDescriptor != null)
							texts[item.PropertyDescriptor.Name] = (string) item.GetType().GetProperty("ValueText").GetValue(item, null);
						foreach (GridItem child in item.GridItems)
							walk(child);
					};
					walk(root);
					d.Close();
				});
				Assert.Equal("Minute", texts["Id"]);
				Assert.Equal("Last", texts["MarketDataType"]);
				Assert.Equal(ChartStyle.GetInstance(ChartStyleType.CandleStick).DisplayName, texts["ChartStyleType"]);
			});
		}

		/// <summary>
		/// A template loaded from the chart's Templates > Load... dialog applies (its background)
		/// and leaves the chart enabled, painting its new bars.
		/// </summary>
		[Fact]
		public void TemplateLoadedFromTheDialogLeavesTheChartWorking()
		{
			ProgramStart.Run(() =>
			{
				ChartForm form = Open("ES 03-27", 5000, new Period(PeriodType.Tick, 1, MarketDataType.Last), 3);
				ChartControl chart = form.ChartControl;
				chart.BackColor = Color.LightYellow;
				ChartTraderTests.Dialog<ChartTemplateForm>(() => Ui.Field<ToolStripMenuItem>(chart, "saveAsChartTemplateContextItem").PerformClick(), d =>
				{
					Ui.Field<ComboBox>(d, "cboName").Text = "T32";
					Ui.Field<Button>(d, "btnOk").PerformClick();
				});
				chart.BackColor = Color.White;
				ToolStripItem load = null;
				foreach (ToolStripItem item in Ui.Field<ToolStripMenuItem>(chart, "chartTemplateMenuItem").DropDownItems)
					if (item.Text == "Load...")
						load = item;
				ChartTraderTests.Dialog<ChartTemplateForm>(() => load.PerformClick(), d =>
				{
					Ui.Field<ComboBox>(d, "cboName").SelectedItem = "T32";
					Ui.Field<Button>(d, "btnOk").PerformClick();
				});
				Assert.Equal(Color.LightYellow.ToArgb(), chart.BackColor.ToArgb());
				Assert.True(chart.Enabled, "enabled");
				int count = chart.BarsArray[0].Count;
				Assert.True(Ui.Until(() => chart.BarsArray[0].Count > count && chart.LastBarPainted == chart.BarsArray[0].Count - 1, 20000), "painted");
				form.Close();
			});
		}

		/// <summary>
		/// The chart's Indicators... button: in its dialog the indicator type picked, Add, OK;
		/// returns the indicator on the chart.
		/// </summary>
		private static IndicatorBase AddIndicator(ChartControl chart, Type type)
		{
			ChartTraderTests.Dialog<ChartIndicators>(() => Ui.Field<ToolStripButton>(chart, "btnIndicators").PerformClick(), d =>
			{
				Control editor = Ui.Field<Control>(d, "indicatorListEditor");
				ArrayList types = Ui.Field<ArrayList>(editor, "name2Types");
				for (int i = 0; i < types.Count; i++)
					if (Ui.Field<Type>(types[i], "type") == type && types.Count > 1)	// one type is offered without a list
						Ui.Field<ListBox>(editor, "typesListBox").SelectedIndex = i;
				Ui.Field<Button>(editor, "addButton").PerformClick();
				Ui.Field<Button>(d, "btnOk").PerformClick();
			});
			return Array.Find(chart.Indicators, x => x.GetType() == type);
		}

		/// <summary>
		/// A chart with an indicator added through its Indicators... dialog goes on after the
		/// Intervals menu's 1 Min: the indicator runs on the minute bars.
		/// </summary>
		[Fact]
		public void IndicatorGoesOnAfterThePeriodMenu()
		{
			ProgramStart.Run(() =>
			{
				Type closeUp = CloseUp();
				ChartForm form = Open("ES 03-27", 5000, new Period(PeriodType.Tick, 1, MarketDataType.Last), 3);
				ChartControl chart = form.ChartControl;
				Assert.NotNull(AddIndicator(chart, closeUp));
				Ui.Field<ToolStripMenuItem>(chart, "minToolStripMenuItem").PerformClick();
				Assert.True(Ui.Until(() => chart.BarsArray.Length == 1 && chart.BarsArray[0].Period.Id == PeriodType.Minute && chart.BarsArray[0].Count >= 1, 20000), "minute bars");
				IndicatorBase indicator = Array.Find(chart.Indicators, x => x.GetType() == closeUp);
				Assert.NotNull(indicator);
				Bars bars = chart.BarsArray[0];
				Assert.Same(bars, indicator.BarsArray[0]);
				Assert.Equal(bars.GetClose(0) + 1, indicator.Values[0].Get(0), 6);
				form.Close();
			});
		}

		/// <summary>
		/// On an open chart with an indicator, the Data Series dialog's period set to 2 ticks, OK:
		/// the chart shows two-tick bars and the indicator is computed and painted on them.
		/// </summary>
		[Fact]
		public void DataSeriesDialogChangesThePeriod()
		{
			ProgramStart.Run(() =>
			{
				Type closeUp = CloseUp();
				ChartForm form = Open("ES 03-27", 5000, new Period(PeriodType.Tick, 1, MarketDataType.Last), 3);
				ChartControl chart = form.ChartControl;
				Assert.NotNull(AddIndicator(chart, closeUp));
				ChartTraderTests.Dialog<ChartBars>(() => Ui.Field<ToolStripButton>(chart, "btnDataSeries").PerformClick(), d =>
				{
					((BarsData) Ui.Field<ListBox>(d, "lstSeries").SelectedItem).Period = new Period(PeriodType.Tick, 2, MarketDataType.Last);
					Ui.Field<Button>(d, "btnOk").PerformClick();
				});
				Assert.True(Ui.Until(() => chart.BarsArray.Length == 1 && chart.BarsArray[0].Period.Value == 2 && chart.BarsArray[0].Count >= 3, 20000), "two-tick bars");
				Bars bars = chart.BarsArray[0];
				IndicatorBase indicator = Array.Find(chart.Indicators, x => x.GetType() == closeUp);
				Assert.Same(bars, indicator.BarsArray[0]);
				Repainted(chart);
				Rendered(chart, bars, (bitmap, top) =>
				{
					int x0 = chart.GetXByBarIdx(bars, 0), y0 = chart.GetYByValue(indicator, indicator.Values[0].Get(0));
					int x1 = chart.GetXByBarIdx(bars, 1), y1 = chart.GetYByValue(indicator, indicator.Values[0].Get(1));
					Assert.Equal(bars.GetClose(0) + 1, indicator.Values[0].Get(0), 6);
					Assert.True(Near(bitmap, (x0 + x1) / 2, top + (y0 + y1) / 2, c => c.R > 180 && c.B > 180 && c.G < 100), "plot");
				});
				form.Close();
			});
		}
	}
}
