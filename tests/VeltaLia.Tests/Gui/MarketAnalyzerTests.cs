using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Infragistics.Win.UltraWinGrid;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.MarketAnalyzer;
using VeltaLia.MarketAnalyzer.UI;
using VeltaLia.Tests.Data;
using VeltaLia.Tests.Start;
using Xunit;
using FilterCondition = VeltaLia.MarketAnalyzer.FilterCondition;

namespace VeltaLia.Tests.Gui
{
	public class MarketAnalyzerTests
	{
		/// <summary>An indicator of the user's: the middle of the bar's high and low, printed; its Period a parameter.</summary>
		private const string MidScript = @"
using System.Drawing;
using VeltaLia.Gui.Chart;
namespace VeltaLia.Indicator
{
	public class T16Mid : Indicator
	{
		protected override void Initialize() { Add(new Plot(Color.Orange, ""Mid"")); }
		protected override void OnBarUpdate() { Values[0].Set((High[0] + Low[0]) / 2); Print(""T16 mid "" + Values[0][0]); }
		[VeltaLia.Data.GridCategory(""Parameters"")] public int Period { get; set; }
	}
}";

		/// <summary>
		/// The shipped scripts, the Market Analyzer's columns and the indicator above, compiled
		/// into the custom assembly by the program's compiler.
		/// </summary>
		internal static Assembly CompileCustom()
		{
			string custom = Cbi.Core.UserDataDir.Replace('\\', '/') + "bin/Custom/";
			string root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../005_VeltaLia/");
			foreach (string folder in Code.Compiler.SubFolders)
			{
				string shipped = folder == "MarketAnalyzer" ? root + "src/MarketAnalyzer/Custom" : root + "Custom/" + folder;
				Directory.CreateDirectory(custom + folder);
				if (Directory.Exists(shipped))
					foreach (string file in Directory.GetFiles(shipped, "*.cs"))
						File.Copy(file, custom + folder + "/" + Path.GetFileName(file), true);
			}
			File.WriteAllText(custom + "Indicator/T16Mid.cs", MidScript);
			CompilerResults results = Code.Compiler.Compile(false, false, null);
			foreach (CompilerError error in results.Errors)
				Assert.True(error.IsWarning, error.ToString());
			return Cbi.Globals.Assemblies["VeltaLia.Custom"];
		}

		private static object Call(object target, string method, params object[] args)
		{
			return target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
		}

		/// <summary>
		/// File > New > Market Analyzer opens an analyzer with the instrument column; its Columns...
		/// dialog lists the column types (no base classes), adds Last price, and an instrument
		/// added then shows its last price.
		/// </summary>
		[Fact]
		public void NewAnalyzerGetsLastPriceFromTheColumnsDialogAndShowsIt()
		{
			ProgramStart.Run(() =>
			{
				Instrument es = Instrument.GetObject("ES 03-27");
				es.MasterInstrument.PriceLevel = 5000;
				ProgramStart.ConnectSimulator();
				CompileCustom();
				ProgramStart.Click("File", "New", "Market Analyzer");
				Form form = Application.OpenForms.OfType<global::VeltaLia.MarketAnalyzer.MarketAnalyzer>().Last();
				MarketAnalyzerControl control = Ui.Field<MarketAnalyzerControl>(form, "marketAnalyzerControl");
				try
				{
					string[] listed = null;
					Exception failed = null;
					form.BeginInvoke(new MethodInvoker(delegate
					{
						try
						{
							Form dialog = Application.OpenForms.Cast<Form>().Single(f => f.GetType().Name == "Columns" && f.Modal);
							ListBox available = Ui.Field<ListBox>(dialog, "lstAvailable");
							listed = available.Items.Cast<string>().ToArray();
							available.SelectedItem = "Last price";
							Ui.Field<Button>(dialog, "btnAdd").PerformClick();
							Ui.Field<Button>(dialog, "btnOk").PerformClick();
						}
						catch (Exception ex) { failed = ex; }
					}));
					Ui.Field<ToolStripMenuItem>(control, "columnsMenuItem").PerformClick();
					Assert.Null(failed);
					Assert.Contains("Last price", listed);
					Assert.Empty(listed.Intersect(new[] { "ColumnBase", "Indicator", "IndicatorBase" }));

					Call(control, "AddInstrumentNow", es);
					MarketAnalyzerRowDictionary rows = Ui.Field<MarketAnalyzerRowDictionary>(control, "rows");
					UltraGridRow row = Ui.Field<UltraGridRow>(rows[es], "row");
					Assert.True(Ui.Until(() => row.Cells["Last price"].Value is double, 15000), "last " + row.Cells["Last price"].Value);
					Assert.Equal("ES 03-27", row.Cells["Instrument"].Value);
					Assert.InRange((double) row.Cells["Last price"].Value, 4900, 5100);
				}
				finally { form.Close(); }
			});
		}

		/// <summary>
		/// An indicator added in the Columns... dialog shows its parameters in the column's
		/// property grid, category "Indicator" (they were put under the column's row of that
		/// name, the indicator type); Period typed there is the analyzer's column's.
		/// </summary>
		[Fact]
		public void ColumnsDialogSetsTheIndicatorsPeriod()
		{
			ProgramStart.Run(() =>
			{
				CompileCustom();
				ProgramStart.Click("File", "New", "Market Analyzer");
				Form form = Application.OpenForms.OfType<global::VeltaLia.MarketAnalyzer.MarketAnalyzer>().Last();
				MarketAnalyzerControl control = Ui.Field<MarketAnalyzerControl>(form, "marketAnalyzerControl");
				try
				{
					Exception failed = null;
					form.BeginInvoke(new MethodInvoker(delegate
					{
						try
						{
							Form dialog = Application.OpenForms.Cast<Form>().Single(f => f.GetType().Name == "Columns" && f.Modal);
							Ui.Field<ListBox>(dialog, "lstAvailable").SelectedItem = "T16Mid";
							Ui.Field<Button>(dialog, "btnAdd").PerformClick();
							GridItem root = Ui.Field<PropertyGrid>(dialog, "propertyGrid").SelectedGridItem;
							while (root.Parent != null)
								root = root.Parent;
							GridItem period = root.GridItems["Indicator"].GridItems["Period"];
							// the text typed into the row, as the grid sets it
							object[] args = { "5", null };
							Assert.True((bool) period.GetType().GetMethod("SetValue").Invoke(period, args), (string) args[1]);
							Ui.Field<Button>(dialog, "btnOk").PerformClick();
						}
						catch (Exception ex) { failed = ex; }
					}));
					Ui.Field<ToolStripMenuItem>(control, "columnsMenuItem").PerformClick();
					Assert.Null(failed);
					object indicator = ((IndicatorColumn) control.ColumnBaseCollection[1]).Indicator;
					Assert.Equal(5, indicator.GetType().GetProperty("Period").GetValue(indicator, null));
				}
				finally { form.Close(); }
			});
		}

		/// <summary>
		/// An indicator column's properties, as its converter lists them for the Columns... dialog,
		/// hold the indicator's Period but none of its chart-only settings (Panel's converter needs a
		/// chart's Indicators dialog and threw in the column's grid).
		/// </summary>
		[Fact]
		public void IndicatorColumnListsPeriodButNoChartOnlyProperty()
		{
			ProgramStart.Run(() =>
			{
				CompileCustom();
				IndicatorColumn mid = new IndicatorColumn();
				mid.IndicatorType = "T16Mid";
				string[] names = TypeDescriptor.GetConverter(mid).GetProperties(mid).Cast<PropertyDescriptor>().Where(p => p.Category == "Indicator").Select(p => p.Name).ToArray();
				Assert.Contains("Period", names);
				Assert.Empty(names.Intersect(new[] { "Panel", "AutoScale", "DisplayInDataBox", "Displacement", "PaintPriceMarkers", "ScaleJustification" }));
			});
		}

		/// <summary>
		/// The analyzer's cells show through its formatting filter: ZB's last price in its tick
		/// format (32nds) and an indicator column's value to its 2 decimal places.
		/// </summary>
		[Fact]
		public void ShowsPricesInTheirTickFormatAndIndicatorsToTheirDecimalPlaces()
		{
			ProgramStart.Run(() =>
			{
				Instrument zb = Instrument.GetObject("ZB 12-27");
				zb.MasterInstrument.PriceLevel = 110;
				ProgramStart.ConnectSimulator();
				Assembly customs = CompileCustom();
				ProgramStart.Click("File", "New", "Market Analyzer");
				Form form = Application.OpenForms.OfType<global::VeltaLia.MarketAnalyzer.MarketAnalyzer>().Last();
				MarketAnalyzerControl control = Ui.Field<MarketAnalyzerControl>(form, "marketAnalyzerControl");
				try
				{
					IndicatorColumn mid = new IndicatorColumn();
					mid.IndicatorType = "T16Mid";
					mid.Period = new Period(PeriodType.Minute, 1, MarketDataType.Last);
					mid.CalculateOnBarClose = false;
					mid.FormatDecimals = 2;
					control.ColumnBaseCollection.Add((ColumnBase) customs.CreateInstance("VeltaLia.MarketAnalyzer.LastPrice"));
					control.ColumnBaseCollection.Add(mid);
					Call(control, "Apply");
					Call(control, "AddInstrumentNow", zb);

					UltraGridRow row = Ui.Field<UltraGridRow>(Ui.Field<MarketAnalyzerRowDictionary>(control, "rows")[zb], "row");
					Func<int, double> value = column => row.Cells[column].Value is double ? (double) row.Cells[column].Value : 0;
					// a middle of high and low with more than 2 decimals (most are: ZB's tick is 1/32)
					Assert.True(Ui.Until(() => value(1) > 50 && value(1) < 500 && value(2) > 50 && value(2) < 500 && Math.Round(value(2), 2) != value(2), 30000),
						"values " + row.Cells[1].Value + " " + row.Cells[2].Value);
					Assert.Matches("^[0-9]+'[0-9][0-9]$", row.Cells[1].Text);
					Assert.Equal(zb.MasterInstrument.FormatPrice(value(1)), row.Cells[1].Text);
					Assert.Equal(Math.Round(value(2), 2).ToString(), row.Cells[2].Text);
				}
				finally { form.Close(); }
			});
		}

		/// <summary>
		/// The Market Analyzer lists two simulated instruments with their last price and an
		/// indicator column; an alert condition on the last price fires for each, and a filter
		/// condition hides the row whose last price is below it.
		/// </summary>
		[Fact]
		public void ListsPricesAndIndicatorFiresAlertsAndFiltersRows()
		{
			Ui.Run(() =>
			{
				Assembly customs = CompileCustom();
				Instrument es = Instrument.GetObject("ES 03-27"), msft = Instrument.GetObject("MSFT");
				es.MasterInstrument.PriceLevel = 5000;
				msft.MasterInstrument.PriceLevel = 480;
				// connected after the price levels: Sim101's recovered positions start their prices at connect
				Ui.ConnectSimulator();

				global::VeltaLia.MarketAnalyzer.MarketAnalyzer form = new global::VeltaLia.MarketAnalyzer.MarketAnalyzer();
				MarketAnalyzerControl control = Ui.Field<MarketAnalyzerControl>(form, "marketAnalyzerControl");
				try
				{
					ColumnBase last = (ColumnBase) customs.CreateInstance("VeltaLia.MarketAnalyzer.LastPrice");
					last.AlertConditions.Add(new AlertCondition { Condition = Condition.Greater, Value = 100, Message = "T16 last above 100" });
					last.FilterConditions.Add(new FilterCondition { Condition = Condition.Less, Value = 1000 });
					IndicatorColumn mid = new IndicatorColumn();
					mid.IndicatorType = "T16Mid";
					mid.Period = new Period(PeriodType.Minute, 1, MarketDataType.Last);
					mid.CalculateOnBarClose = false;
					// a new analyzer has the instrument column
					Assert.Equal("VeltaLia.MarketAnalyzer.Instrument", control.ColumnBaseCollection[0].GetType().FullName);
					control.ColumnBaseCollection.Add(last);
					control.ColumnBaseCollection.Add(mid);
					// the columns are in place before the window loads, as a template gives them
					Call(control, "Apply");
					form.Show();

					string[] alerts = new string[0];
					string output = string.Empty;
					AlertEventHandler onAlert = (sender, e) => alerts = alerts.Concat(new[] { e.Instrument.FullName + ": " + e.Message }).ToArray();
					Code.OutputEventHandler onOutput = (sender, e) => output += e.Message;
					Globals.Alerts.Alert += onAlert;
					Code.OutputEventArgs.OutputEvent += onOutput;
					try
					{
						control.AlertsEnabled = true;
						Call(control, "AddInstrumentNow", es);
						Call(control, "AddInstrumentNow", msft);

						MarketAnalyzerRowDictionary rows = Ui.Field<MarketAnalyzerRowDictionary>(control, "rows");
						Func<Instrument, int, object> cell = (instrument, column) => Ui.Field<UltraGridRow>(rows[instrument], "row").Cells[column].Value;
						Assert.True(Ui.Until(() => cell(es, 1) is double && cell(msft, 1) is double && cell(es, 2) is double && (double) cell(es, 2) != double.MinValue && (double) cell(es, 2) != double.MaxValue, 15000),
							"values " + cell(es, 1) + " " + cell(msft, 1) + " " + cell(es, 2));
						Assert.Equal("ES 03-27", cell(es, 0));
						Assert.InRange((double) cell(es, 1), 4900, 5100);
						Assert.InRange((double) cell(msft, 1), 470, 490);
						Assert.InRange((double) cell(es, 2), 4900, 5100);
						Ui.Capture("marketanalyzer");

						// the indicator read the bars' high and low and printed its value, a line
						Assert.Matches("^(T16 mid [0-9.]+\r\n)+$", output);
						Assert.Contains("ES 03-27: T16 last above 100", alerts);
						Assert.Contains("MSFT: T16 last above 100", alerts);

						control.RowFilterEnabled = true;
						Assert.True(Ui.Until(() => Ui.Field<UltraGridRow>(rows[msft], "row").Hidden, 5000), "filtered");
						Assert.False(Ui.Field<UltraGridRow>(rows[es], "row").Hidden);
					}
					finally { Globals.Alerts.Alert -= onAlert; Code.OutputEventArgs.OutputEvent -= onOutput; }
				}
				finally { form.Close(); }
			});
		}

		/// <summary>
		/// An indicator column on tick (the middle of the forming bar's high and low) shows, after
		/// each trade the External Data Feed gets over the ATI, the value with that trade: its
		/// indicator takes the trade before the column reads it.
		/// </summary>
		[Fact]
		public void IndicatorColumnShowsTheValueAfterEachTrade()
		{
			Connection external = ExternalFeedTests.Connect();
			Instrument es = Instrument.GetObject("ES 09-27");
			global::VeltaLia.MarketAnalyzer.MarketAnalyzer form = null;
			ColumnBaseDictionary columns = null;
			try
			{
				TestEnvironment.OnUiThread(delegate { form = AnalyzerOnTick(es, out columns); });
				// the row's copy of the column runs once its bars are loaded
				IndicatorColumn column = columns.Cast<DictionaryEntry>().Select(entry => entry.Value).OfType<IndicatorColumn>().Single();
				Assert.True(TestEnvironment.WaitFor(() => column.Running, 15000));
				UltraGridRow row = Ui.Field<UltraGridRow>(columns, "row");
				// trades of one minute, and the middle of their high and low after each
				DateTime minute = DateTime.Now.Date.AddHours(DateTime.Now.Hour).AddMinutes(DateTime.Now.Minute);
				double[] prices = { 6000, 6004, 6010 }, mids = { 6000, 6002, 6005 };
				for (int i = 0; i < prices.Length; i++)
				{
					ExternalFeedTests.Ati("LAST;ES 09-27;" + prices[i] + ";1;" + minute.AddSeconds(i + 1).ToString("yyyyMMddHHmmss"));
					Assert.True(TestEnvironment.WaitFor(() => row.Cells[1].Value as double? == mids[i]), "after " + prices[i] + ": " + row.Cells[1].Value);
				}
			}
			finally
			{
				if (form != null)
					TestEnvironment.OnUiThread(delegate { form.Close(); });
				ExternalFeedTests.Disconnect(external);
			}
		}

		/// <summary>
		/// An analyzer closed while its indicator column's bars load (held here at the bars pool)
		/// leaves no indicator on the bars loaded after: a trade then prints nothing.
		/// </summary>
		[Fact]
		public void AnalyzerClosedWhileItsBarsLoadLeavesNoIndicatorOnThem()
		{
			Connection external = ExternalFeedTests.Connect();
			object pool = ((ArrayList) typeof(Bars).GetField("poolBars", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).SyncRoot;
			global::VeltaLia.MarketAnalyzer.MarketAnalyzer form = null;
			ColumnBaseDictionary columns = null;
			string output = string.Empty;
			Code.OutputEventHandler onOutput = (sender, e) => output += e.Message;
			Code.OutputEventArgs.OutputEvent += onOutput;
			try
			{
				Monitor.Enter(pool);
				try
				{
					TestEnvironment.OnUiThread(delegate { form = AnalyzerOnTick(Instrument.GetObject("ES 09-27"), out columns); });
					Thread.Sleep(500);
					TestEnvironment.OnUiThread(delegate { form.Close(); });
				}
				finally { Monitor.Exit(pool); }
				// the loading goes on, and hands its bars back to the closed analyzer
				IndicatorColumn column = columns.Cast<DictionaryEntry>().Select(entry => entry.Value).OfType<IndicatorColumn>().Single();
				Assert.True(TestEnvironment.WaitFor(() => column.Bars != null, 15000));
				Thread.Sleep(500);
				TestEnvironment.OnUiThread(delegate { });
				ExternalFeedTests.Ati("LAST;ES 09-27;6000;1;" + DateTime.Now.ToString("yyyyMMddHHmmss"));
				Thread.Sleep(1000);
				TestEnvironment.OnUiThread(delegate { });
				Assert.DoesNotContain("T16 mid", output);
			}
			finally
			{
				Code.OutputEventArgs.OutputEvent -= onOutput;
				ExternalFeedTests.Disconnect(external);
			}
		}

		/// <summary>A new analyzer, shown, with the indicator above on each tick and a row of the instrument, whose columns are given out.</summary>
		private static global::VeltaLia.MarketAnalyzer.MarketAnalyzer AnalyzerOnTick(Instrument instrument, out ColumnBaseDictionary columns)
		{
			CompileCustom();
			global::VeltaLia.MarketAnalyzer.MarketAnalyzer form = new global::VeltaLia.MarketAnalyzer.MarketAnalyzer();
			MarketAnalyzerControl control = Ui.Field<MarketAnalyzerControl>(form, "marketAnalyzerControl");
			IndicatorColumn mid = new IndicatorColumn();
			mid.IndicatorType = "T16Mid";
			mid.Period = new Period(PeriodType.Minute, 1, MarketDataType.Last);
			mid.CalculateOnBarClose = false;
			control.ColumnBaseCollection.Add(mid);
			Call(control, "Apply");
			form.Show();
			Call(control, "AddInstrumentNow", instrument);
			columns = Ui.Field<MarketAnalyzerRowDictionary>(control, "rows")[instrument];
			return form;
		}

		/// <summary>A new analyzer (File > New) with the Last price column and, when asked, the indicator above.</summary>
		private static global::VeltaLia.MarketAnalyzer.MarketAnalyzer NewAnalyzer(Assembly customs, bool indicator)
		{
			ProgramStart.Click("File", "New", "Market Analyzer");
			global::VeltaLia.MarketAnalyzer.MarketAnalyzer form = Application.OpenForms.OfType<global::VeltaLia.MarketAnalyzer.MarketAnalyzer>().Last();
			MarketAnalyzerControl control = Ui.Field<MarketAnalyzerControl>(form, "marketAnalyzerControl");
			control.ColumnBaseCollection.Add((ColumnBase) customs.CreateInstance("VeltaLia.MarketAnalyzer.LastPrice"));
			if (indicator)
			{
				IndicatorColumn mid = new IndicatorColumn();
				mid.IndicatorType = "T16Mid";
				mid.Period = new Period(PeriodType.Minute, 1, MarketDataType.Last);
				control.ColumnBaseCollection.Add(mid);
			}
			Call(control, "Apply");
			return form;
		}

		/// <summary>
		/// A right-click on a price cell and on an indicator cell of an instrument row activates the
		/// cell and opens the analyzer's menu. The cell is not put in edit mode by the click (leaving
		/// that edit, the menu's opening ran the instrument cell's symbol check on the price, which
		/// asked the grid to leave the edit again, over and over until the stack overflowed).
		/// </summary>
		[Fact]
		public void RightClickOnAPriceOrIndicatorCellOpensTheMenu()
		{
			ProgramStart.Run(() =>
			{
				Assembly customs = CompileCustom();
				Form form = NewAnalyzer(customs, true);
				MarketAnalyzerControl control = Ui.Field<MarketAnalyzerControl>(form, "marketAnalyzerControl");
				try
				{
					Instrument nq = Instrument.GetObject("NQ 06-27");
					Call(control, "AddInstrumentNow", Instrument.GetObject("YM 06-27"));
					Call(control, "AddInstrumentNow", nq);
					UltraGrid grid = Ui.Field<UltraGrid>(control, "grid");
					UltraGridRow row = Ui.Field<UltraGridRow>(Ui.Field<MarketAnalyzerRowDictionary>(control, "rows")[nq], "row");
					foreach (int column in new[] { 1, 2 })
					{
						Rectangle bounds = ((DataGridView) grid).GetCellDisplayRectangle(column, row.Index, false);
						MouseEventArgs right = new MouseEventArgs(MouseButtons.Right, 1, bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2, 0);
						typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(grid, new object[] { right });
						typeof(Control).GetMethod("OnMouseUp", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(grid, new object[] { right });
						Assert.Same(row.Cells[column], grid.ActiveCell);
						Assert.False(grid.ActiveCell.IsInEditMode, "column " + column + " in edit mode");

						grid.ContextMenuStrip.Show(grid, right.Location);
						try
						{
							Assert.True(grid.ContextMenuStrip.Visible);
							Assert.Equal("Add Label Row", grid.ContextMenuStrip.Items[4].Text);
							Assert.True(grid.ContextMenuStrip.Items[4].Visible);
						}
						finally { grid.ContextMenuStrip.Close(); }
					}
				}
				finally { form.Close(); }
			});
		}

		/// <summary>
		/// Add Label Row puts a label row in the place of the active row, its editor opening with "Label"; the text typed over it
		/// stays in its instrument cell; the label is painted across the grid, over the Last price column too.
		/// </summary>
		[Fact]
		public void AddLabelRowSpansTheGridWithTheTextTyped()
		{
			ProgramStart.Run(() =>
			{
				Assembly customs = CompileCustom();
				Form form = NewAnalyzer(customs, false);
				MarketAnalyzerControl control = Ui.Field<MarketAnalyzerControl>(form, "marketAnalyzerControl");
				try
				{
					Instrument ym = Instrument.GetObject("YM 06-27");
					Call(control, "AddInstrumentNow", ym);
					UltraGrid grid = Ui.Field<UltraGrid>(control, "grid");
					DataGridView view = grid;
					Ui.Field<UltraGridRow>(Ui.Field<MarketAnalyzerRowDictionary>(control, "rows")[ym], "row").Activated = true;
					Ui.Field<ToolStripMenuItem>(control, "addLabelRowMenuItem").PerformClick();

					UltraGridRow label = grid.ActiveRow;
					Assert.Equal(0, label.Index);
					Assert.True(label.Cells[0].IsInEditMode);
					Assert.Equal("Label", view.EditingControl.Text);
					const string text = "T65 equity index futures of the US exchanges, the minis and the micros";
					view.EditingControl.Text = text;
					Assert.True(grid.PerformAction(UltraGridAction.ExitEditMode));
					Assert.Equal(text, label.Cells[0].Value);

					Rectangle last = view.GetCellDisplayRectangle(1, label.Index, false);
					using (Bitmap bitmap = new Bitmap(grid.Width, grid.Height))
					{
						grid.DrawToBitmap(bitmap, new Rectangle(Point.Empty, grid.Size));
						bool written = false;
						for (int x = last.Left + 2; x < last.Right - 2 && !written; x++)
							for (int y = last.Top + 2; y < last.Bottom - 2 && !written; y++)
								written = bitmap.GetPixel(x, y).GetBrightness() < 0.5;
						Assert.True(written, "no text over the Last price column");
					}
				}
				finally { form.Close(); }
			});
		}

		/// <summary>
		/// An instrument below a label row, double-clicked and replaced by a symbol typed, changes only its row: the edit was
		/// committed a second time while the program deleted the row, writing the symbol into the row below and into the first row.
		/// </summary>
		[Fact]
		public void ReplacingAnInstrumentBelowALabelRowChangesOnlyItsRow()
		{
			ProgramStart.Run(() =>
			{
				Assembly customs = CompileCustom();
				Form form = NewAnalyzer(customs, false);
				MarketAnalyzerControl control = Ui.Field<MarketAnalyzerControl>(form, "marketAnalyzerControl");
				try
				{
					Instrument es = Instrument.GetObject("ES 03-27");
					Call(control, "AddInstrumentNow", es);
					Call(control, "AddInstrumentNow", Instrument.GetObject("NQ 03-27"));
					Call(control, "DoUpdate");
					UltraGrid grid = Ui.Field<UltraGrid>(control, "grid");
					DataGridView view = grid;
					UltraGridRow row = Ui.Field<UltraGridRow>(Ui.Field<MarketAnalyzerRowDictionary>(control, "rows")[es], "row");
					row.Activated = true;
					Ui.Field<ToolStripMenuItem>(control, "addLabelRowMenuItem").PerformClick();
					view.EditingControl.Text = "T74 indices";
					Assert.True(grid.PerformAction(UltraGridAction.ExitEditMode));

					view.CurrentCell = view.Rows[row.Index].Cells[0];
					typeof(DataGridView).GetMethod("OnCellDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(grid, new object[] { new DataGridViewCellEventArgs(0, row.Index) });
					view.EditingControl.Text = "TF 03-27";
					Assert.True(grid.PerformAction(UltraGridAction.ExitEditMode));
					string[] texts = grid.Rows.Cast<UltraGridRow>().Select(r => Convert.ToString(r.Cells["Instrument"].Value)).ToArray();
					Assert.Equal(new[] { "T74 indices", "TF 03-27", "NQ 03-27" }.Concat(Enumerable.Repeat(string.Empty, texts.Length - 3)), texts);
				}
				finally { form.Close(); }
			});
		}

		/// <summary>
		/// An analyzer saved with the workspace and restored (as the next start does, before any
		/// connection) shows its instruments' names as a new one does; they came only with the first
		/// real-time update, a connection's.
		/// </summary>
		[Fact]
		public void RestoredAnalyzerShowsItsInstrumentsBeforeTheConnect()
		{
			ProgramStart.Run(() =>
			{
				CompileCustom();
				ProgramStart.Click("File", "New", "Market Analyzer");
				global::VeltaLia.MarketAnalyzer.MarketAnalyzer form = Application.OpenForms.OfType<global::VeltaLia.MarketAnalyzer.MarketAnalyzer>().Last();
				Instrument nq = Instrument.GetObject("NQ 03-27");
				XmlDocument document = new XmlDocument();
				XmlElement element = document.CreateElement("MarketAnalyzer-1");
				try
				{
					Call(Ui.Field<MarketAnalyzerControl>(form, "marketAnalyzerControl"), "AddInstrumentNow", nq);
					form.Save(document, element);
				}
				finally { form.Close(); }

				form = new global::VeltaLia.MarketAnalyzer.MarketAnalyzer();
				try
				{
					form.Restore(document, element);
					form.Show();
					MarketAnalyzerControl control = Ui.Field<MarketAnalyzerControl>(form, "marketAnalyzerControl");
					Assert.Equal("NQ 03-27", Ui.Field<UltraGridRow>(Ui.Field<MarketAnalyzerRowDictionary>(control, "rows")[nq], "row").Cells["Instrument"].Value);
				}
				finally { form.Close(); }
			});
		}
	}
}
