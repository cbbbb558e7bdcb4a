using System;
using System.CodeDom.Compiler;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Infragistics.Win.UltraWinGrid;
using VeltaLia.Cbi;
using VeltaLia.Gui;
using VeltaLia.Data;
using VeltaLia.Strategy;
using VeltaLia.Tests.Gui;
using VeltaLia.Tests.Start;
using Xunit;

namespace VeltaLia.Tests.Strategy
{
	/// <summary>
	/// Strategies compiled from the user's script folder by the core's Compiler and run on bars
	/// imported into the data folder.
	/// </summary>
	public class StrategyTests
	{
		/// <summary>
		/// Enters long on every even bar and exits on every odd one: each trade holds for one bar.
		/// </summary>
		private const string AlternateScript = @"
namespace VeltaLia.Strategy
{
	public class T11Alternate : Strategy
	{
		protected override void Initialize() { CalculateOnBarClose = true; }
		protected override void OnBarUpdate()
		{
			Print(""T11 bar "" + CurrentBar);
			if (CurrentBar % 2 == 0)
				EnterLong(1, ""L"");
			else
				ExitLong(""L"");
		}
	}
}";
		internal static readonly DateTime First = new DateTime(2026, 11, 2);

		/// <summary>
		/// The script folder with the shipped templates and the given strategy, compiled into the
		/// custom assembly; returns a new instance of the strategy.
		/// </summary>
		internal static StrategyBase Compile(string className, string script)
		{
			TestEnvironment.Start();
			string custom = Cbi.Core.UserDataDir.Replace('\\', '/') + "bin/Custom/";
			string shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../005_VeltaLia/Custom");
			foreach (string folder in Code.Compiler.SubFolders)
				if (Directory.Exists(Path.Combine(shipped, folder)))
				{
					Directory.CreateDirectory(custom + folder);
					foreach (string file in Directory.GetFiles(Path.Combine(shipped, folder), "*.cs"))
						File.Copy(file, custom + folder + "/" + Path.GetFileName(file), true);
				}
			File.WriteAllText(custom + "Strategy/" + className + ".cs", script);

			CompilerResults results = null;
			TestEnvironment.OnUiThread(delegate { results = Code.Compiler.Compile(false, false, null); });
			foreach (CompilerError error in results.Errors)
				Assert.True(error.IsWarning, error.ToString());
			return (StrategyBase) Activator.CreateInstance(Cbi.Globals.Assemblies["VeltaLia.Custom"].GetType("VeltaLia.Strategy." + className, true));
		}

		/// <summary>
		/// Daily bars of ES 12-26 imported from a text file, as the historical data manager imports
		/// them: opens rising by 10 points a day, so each one-day long trade wins 10 points.
		/// </summary>
		internal static Instrument ImportDailyBars(int days)
		{
			TestEnvironment.Start();
			Instrument instrument = Instrument.GetObject("ES 12-26");
			string file = TestEnvironment.UserDataDir + "ES 12-26.Last.txt";
			StringBuilder lines = new StringBuilder();
			for (int i = 0; i < days; i++)
				lines.AppendLine(First.AddDays(i).ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ";" + (5000 + 10 * i) + ";" + (5008 + 10 * i) + ";" + (4995 + 10 * i) + ";" + (5005 + 10 * i) + ";1000");
			File.WriteAllText(file, lines.ToString());
			TextImportType import = new TextImportType();
			import.FileNames = new string[] { file };
			import.Import(false, MarketDataType.Last, null, false, false);
			Assert.Contains(instrument, import.ImportedInstruments.ToArray());
			return instrument;
		}

		/// <summary>
		/// Sets a row of a strategy's property grid (the rows its converter lays out) as the user
		/// edits it: a text through the row's converter.
		/// </summary>
		internal static void Set(StrategyBase strategy, string name, object value)
		{
			System.ComponentModel.PropertyDescriptor row = System.ComponentModel.TypeDescriptor.GetConverter(strategy).GetProperties(null, strategy, new Attribute[] { System.ComponentModel.BrowsableAttribute.Yes })[name];
			Assert.True(row != null, "no row " + name);
			row.SetValue(strategy, value is string && row.PropertyType != typeof(string) ? row.Converter.ConvertFrom(value) : value);
		}

		internal static void SetUp(StrategyBase strategy, Instrument instrument, int days)
		{
			strategy.SetBarsPeriodInstrument(new Period(PeriodType.Day, 1, MarketDataType.Last), instrument);
			strategy.BackTestFrom	= First;
			strategy.BackTestTo		= First.AddDays(days);
			strategy.BackTestMode	= BackTestMode.BackTest;
		}

		[Fact]
		public void BacktestOfACompiledScriptGivesItsTradesProfitAndDrawdown()
		{
			Instrument instrument	= ImportDailyBars(20);
			StrategyBase strategy	= Compile("T11Alternate", AlternateScript);
			SetUp(strategy, instrument, 20);
			string output = string.Empty;
			Code.OutputEventHandler onOutput = (sender, e) => output += e.Message;
			Code.OutputEventArgs.OutputEvent += onOutput;
			try
			{
				strategy.RunBackTest();
				// each Print is a line of its own
				Assert.True(TestEnvironment.WaitFor(() => output.Contains("T11 bar 0\r\nT11 bar 1\r\n")), output);
			}
			finally { Code.OutputEventArgs.OutputEvent -= onOutput; }

			TradesPerformance performance = strategy.Performance.AllTrades.TradesPerformance;
			// entries on bars 0, 2 ... 18 fill at the next open and exit one open later: 9 trades
			Assert.Equal(9, strategy.Performance.AllTrades.Count);
			Assert.Equal(9 * 10 * 50, performance.Currency.CumProfit, 6);
			Assert.Equal(0, performance.Currency.DrawDown, 6);
			Assert.Equal(9, strategy.Performance.AllTrades.WinningTrades.Count);
		}
	
		/// <summary>
		/// Buys on the first bar and sells after Hold bars: on rising opens the longest hold wins.
		/// </summary>
		private const string HoldScript = @"
namespace VeltaLia.Strategy
{
	public class T11Hold : Strategy
	{
		private int hold = 1;
		public int Hold { get { return hold; } set { hold = value; } }
		protected override void OnBarUpdate()
		{
			if (CurrentBar == 0)
				EnterLong(1, ""L"");
			else if (CurrentBar == Hold)
				ExitLong(""L"");
		}
	}
}";

		[Fact]
		public void OptimizerRunsOneParameterOverItsRangeAndKeepsTheBestFirst()
		{
			Instrument instrument	= ImportDailyBars(20);
			StrategyBase strategy	= Compile("T11Hold", HoldScript);
			SetUp(strategy, instrument, 20);
			Parameter hold = new Parameter("Hold", typeof(int), 1);
			hold.Min = 1; hold.Max = 4; hold.Increment = 1;
			strategy.Parameters.Add(hold);
			strategy.OptimizationMethod = (OptimizationMethod) Activator.CreateInstance(Cbi.Globals.Assemblies.GetType("VeltaLia.Strategy.DefaultOptimizationMethod"));

			// as the Strategy Analyzer's optimizer runs it
			OptimizationMethod method	= (OptimizationMethod) strategy.OptimizationMethod.Clone();
			method.Parameters			= (ParameterCollection) strategy.Parameters.Clone();
			Assert.Equal(4, method.Iterations);
			StrategyBase clone			= (StrategyBase) strategy.Clone();
			clone.BackTestMode			= BackTestMode.Optimizer;
			method.Strategies.Add(clone);
			TestEnvironment.OnUiThread(delegate { method.Run(); });

			System.Collections.ArrayList results = (System.Collections.ArrayList) typeof(StrategyBase).GetField("strategiesByPerformance", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(clone);
			Assert.Equal(4, results.Count);
			StrategyBase best = (StrategyBase) results[0];
			Assert.Equal(4, best.GetType().GetProperty("Hold").GetValue(best, null));
			Assert.Equal(4 * 10 * 50, best.PerformanceValue, 6);
			Assert.Equal(1 * 10 * 50, ((StrategyBase) results[3]).PerformanceValue, 6);
		}
	
		/// <summary>Prints each bar it gets.</summary>
		private const string TabScript = @"
namespace VeltaLia.Strategy
{
	public class T31Tab : Strategy
	{
		protected override void OnBarUpdate() { Print(""T31 bar "" + CurrentBar + "" "" + Close[0]); }
	}
}";

		/// <summary>
		/// The Control Center's Strategies tab opens; its New Strategy... form offers the strategies
		/// (not their base class) and adds the strategy on the instrument, one-tick bars and account
		/// chosen in its grid; Enable starts it there, with no bars stored, and each tick closing a
		/// bar calls it from bar 0 on.
		/// </summary>
		[Fact]
		public void StrategiesTabStartsANewStrategyThatRunsOnSim101()
		{
			ControlCenterForm controlCenter = ProgramStart.ControlCenter;
			Compile("T31Tab", TabScript);
			ProgramStart.Run(() =>
			{
				ProgramStart.ConnectSimulator();
				TabControl tabs = Ui.Field<TabControl>(controlCenter, "tabControl");
				tabs.SelectedTab = tabs.TabPages.Cast<TabPage>().Single(p => p.Text == "Strategies");
				Control display = tabs.SelectedTab.Controls[0];
				UltraGrid grid = Ui.Field<UltraGrid>(display, "grdStrategies");
				Assert.True(Ui.Until(() => grid.Visible));

				Exception failed = null;
				controlCenter.BeginInvoke(new MethodInvoker(delegate
				{
					try
					{
						Form form = Application.OpenForms.Cast<Form>().Single(f => f.GetType().Name == "NewStrategyForm" && f.Modal);
						ComboBox strategies = Ui.Field<ComboBox>(Ui.Field<Control>(form, "newStrategy"), "cboStrategies");
						Assert.DoesNotContain("StrategyBase", strategies.Items.Cast<string>());
						strategies.SelectedItem = "T31Tab";
						StrategyBase chosen = (StrategyBase) form.GetType().GetProperty("Strategy", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(form, null);
						Set(chosen, "InstrumentOrInstrumentList", "ZB 03-27");	// an instrument no other test loads bars of
						Set(chosen, "Id", PeriodType.Tick);
						Set(chosen, "Account", Connection.SimulationAccountName);
						Ui.Field<Button>(form, "btnOk").PerformClick();
					}
					catch (Exception ex) { failed = ex; }
				}));
				Ui.Field<ToolStripMenuItem>(display, "newStrategyMenu").PerformClick();
				Assert.Null(failed);
				Assert.Equal(1, grid.Rows.Count);
				Assert.Equal("T31Tab", grid.Rows[0].Cells["Strategy"].Value);

				string output = string.Empty;
				Code.OutputEventHandler onOutput = (sender, e) => output += e.Message;
				Code.OutputEventArgs.OutputEvent += onOutput;
				grid.Selected.Rows.Add(grid.Rows[0]);
				StrategyBase strategy = null;
				try
				{
					Ui.Field<ToolStripMenuItem>(display, "enableMenu").PerformClick();
					strategy = (StrategyBase) grid.Rows[0].Cells["ActualStrategy"].Value;
					Assert.True(strategy.Running);
					Assert.Equal("ZB 03-27 1 Tick " + Connection.SimulationAccountName, strategy.Instrument.FullName + " " + strategy.BarsPeriod + " " + strategy.Account.Name);
					Assert.True(Ui.Until(() => output.Contains("T31 bar "), 30000), "no bar");
					Assert.StartsWith("T31 bar 0 ", output.Substring(output.IndexOf("T31 bar ")));
					Assert.NotNull(strategy.BarsArray[0].PoolSource);
				}
				finally
				{
					Ui.Field<ToolStripMenuItem>(display, "disableMenu").PerformClick();
					Ui.Field<ToolStripMenuItem>(display, "removeMenu").PerformClick();
					Code.OutputEventArgs.OutputEvent -= onOutput;
				}
				// removed, it leaves the bars it loaded for itself out of the pool
				Assert.Equal(0, grid.Rows.Count);
				Assert.True(Ui.Until(() => strategy.BarsArray[0].PoolSource == null, 10000), "the strategy's series is still in the pool");
			});
		}

		/// <summary>An indicator of the user's: the average of the last 3 closes.</summary>
		private const string Average3Script = @"
using System.Drawing;
using VeltaLia.Gui.Chart;
namespace VeltaLia.Indicator
{
	public class T77Avg3 : Indicator
	{
		protected override void Initialize() { Add(new Plot(Color.Orange, ""Avg3"")); }
		protected override void OnBarUpdate() { Values[0].Set((Close[0] + Close[System.Math.Min(CurrentBar, 1)] + Close[System.Math.Min(CurrentBar, 2)]) / 3); }
	}
}";

		/// <summary>On every trade in real time: its bar, close, the indicator's value and the same average worked out here.</summary>
		private const string EveryTradeScript = @"
namespace VeltaLia.Strategy
{
	public class T77EveryTrade : Strategy
	{
		protected override void Initialize() { CalculateOnBarClose = false; }
		protected override void OnBarUpdate()
		{
			if (!Historical)
				Print(""T77 "" + CurrentBar + "" "" + Close[0] + "" "" + T77Avg3()[0] + "" "" + (Close[0] + Close[System.Math.Min(CurrentBar, 1)] + Close[System.Math.Min(CurrentBar, 2)]) / 3);
		}
	}
}";

		/// <summary>
		/// A strategy calculating on every trade, started from the Strategies tab on ES 03-27 1 Min
		/// and Sim101, reads the indicator it creates through the wrapper the editor generates at
		/// the indicator's value with that trade, also after the bar's first one.
		/// </summary>
		[Fact]
		public void StrategyOnEveryTradeReadsItsIndicatorWithEachTrade()
		{
			string custom = TestEnvironment.UserDataDir + "bin/Custom/";
			Directory.CreateDirectory(custom + "Indicator");
			File.WriteAllText(custom + "Indicator/T77Avg3.cs", Average3Script);
			Cbi.Globals.GenerateNSWrapper(custom + "Indicator/T77Avg3.cs");
			Compile("T77EveryTrade", EveryTradeScript);
			try
			{
				ProgramStart.Run(() =>
				{
					ProgramStart.ConnectSimulator();
					Control display = StrategyStartTests.StrategiesTab();
					StrategyStartTests.NewStrategy(display, "T77EveryTrade", "ES 03-27", PeriodType.Minute);
					string output = string.Empty;
					Code.OutputEventHandler onOutput = (sender, e) => output += e.Message;
					Code.OutputEventArgs.OutputEvent += onOutput;
					try
					{
						StrategyBase strategy = StrategyStartTests.Enable(display);
						Assert.Equal("ES 03-27 1 Min", strategy.Instrument.FullName + " " + strategy.BarsPeriod);
						// lines of a bar whose close moved after its first trade
						Func<string[][]> lines = () => output.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.Split(' ')).Where(l => l[0] == "T77").ToArray();
						Assert.True(Ui.Until(() => lines().GroupBy(l => l[1]).Any(g => g.Select(l => l[2]).Distinct().Count() > 1), 60000), output);
						foreach (string[] line in lines())
							Assert.True(line[3] == line[4], string.Join(" ", line));
					}
					finally
					{
						Code.OutputEventArgs.OutputEvent -= onOutput;
						StrategyStartTests.DisableAndRemove(display);
					}
				});
			}
			finally
			{
				File.Delete(custom + "Strategy/T77EveryTrade.cs");
				File.Delete(custom + "Indicator/T77Avg3.cs");
			}
		}

		/// <summary>Prints the bar of each call in real time.</summary>
		private const string OncePerTradeScript = @"
namespace VeltaLia.Strategy
{
	public class T83OncePerTrade : Strategy
	{
		protected override void Initialize() { CalculateOnBarClose = false; }
		protected override void OnBarUpdate() { if (!Historical) Print(""T83 bar "" + CurrentBar); }
	}
}";

		/// <summary>
		/// A strategy calculating on every trade, started on one-tick bars, is called once for each
		/// trade: the bar the next trade closes is not called again.
		/// </summary>
		[Fact]
		public void StrategyOnEveryTradeIsCalledOncePerTrade()
		{
			Compile("T83OncePerTrade", OncePerTradeScript);
			try
			{
				ProgramStart.Run(() =>
				{
					ProgramStart.ConnectSimulator();
					Control display = StrategyStartTests.StrategiesTab();
					StrategyStartTests.NewStrategy(display, "T83OncePerTrade", "ZB 06-27");
					string output = string.Empty;
					Code.OutputEventHandler onOutput = (sender, e) => output += e.Message;
					Code.OutputEventArgs.OutputEvent += onOutput;
					try
					{
						StrategyStartTests.Enable(display);
						Assert.True(Ui.Until(() => output.Contains("T83 bar 3\r\n"), 30000), output);
						Assert.StartsWith("T83 bar 0\r\nT83 bar 1\r\nT83 bar 2\r\nT83 bar 3\r\n", output);
					}
					finally
					{
						Code.OutputEventArgs.OutputEvent -= onOutput;
						StrategyStartTests.DisableAndRemove(display);
					}
				});
			}
			finally { File.Delete(TestEnvironment.UserDataDir + "bin/Custom/Strategy/T83OncePerTrade.cs"); }
		}

		/// <summary>
		/// A strategy of the Strategies tab restored from the database (the workspace loaded as at
		/// the start) has no optimization method: after Edit Strategy... on it is cancelled, a
		/// compile keeps the program up and the strategy in the tab.
		/// </summary>
		[Fact]
		public void CompileAfterEditingARestoredStrategy()
		{
			Compile("T99Edit", "namespace VeltaLia.Strategy { public class T99Edit : Strategy { protected override void OnBarUpdate() {} } }");
			ProgramStart.Run(() =>
			{
				ProgramStart.ConnectSimulator();
				Control display = StrategyStartTests.StrategiesTab();
				StrategyStartTests.NewStrategy(display, "T99Edit", "ES 03-27", PeriodType.Minute);
				UltraGrid grid = Ui.Field<UltraGrid>(display, "grdStrategies");
				StrategyBase made = (StrategyBase) grid.Rows[0].Cells["ActualStrategy"].Value;
				Wilson.ORMapper.SelectProcedure row = new Wilson.ORMapper.SelectProcedure(typeof(StrategyData), "select id from nt_strategy where id = @id");
				row.AddParameter("@id", made.Id);
				Assert.True(Ui.Until(() => global::VeltaLia.Db.Globals.Engine.GetDataSet(row).Tables[0].Rows.Count == 1, 10000), "saved");
				grid.Rows[0].Delete(false);
				made.Dispose();
				display.GetType().GetMethod("LoadStrategiesByWorkspace", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(display, new object[] { Path.GetFileNameWithoutExtension(WorkspaceOptions.GetCurrentFilename().Replace('\\', '/')) });
				try
				{
					Assert.Null(((StrategyBase) grid.Rows[0].Cells["ActualStrategy"].Value).OptimizationMethod);
					grid.Selected.Rows.Add(grid.Rows[0]);
					display.BeginInvoke(new MethodInvoker(() => Ui.Field<Button>(Application.OpenForms.Cast<Form>().Single(f => f.GetType().Name == "NewStrategyForm" && f.Modal), "btnCancel").PerformClick()));
					Ui.Field<ToolStripMenuItem>(display, "editStrategyMenu").PerformClick();
					Code.Compiler.Compile(false, false, null);
					Assert.Equal(made.Id, ((StrategyBase) grid.Rows[0].Cells["ActualStrategy"].Value).Id);
				}
				finally { Ui.Field<ToolStripMenuItem>(display, "removeMenu").PerformClick(); }
			});
		}

		/// <summary>
		/// A strategy of the Strategies tab whose added series names an instrument that is gone
		/// from the database (its stored name no longer matches one) is restored at the
		/// workspace's load, with its own instrument.
		/// </summary>
		[Fact]
		public void RestoredStrategyWhoseAddedInstrumentIsGoneKeepsItsOwnInstrument()
		{
			Compile("T99Added", "namespace VeltaLia.Strategy { public class T99Added : Strategy { protected override void Initialize() { Add(\"NQ 03-27\", new VeltaLia.Data.Period(VeltaLia.Data.PeriodType.Minute, 1, VeltaLia.Data.MarketDataType.Last)); } protected override void OnBarUpdate() {} } }");
			ProgramStart.Run(() =>
			{
				ProgramStart.ConnectSimulator();
				Control display = StrategyStartTests.StrategiesTab();
				StrategyStartTests.NewStrategy(display, "T99Added", "ES 03-27", PeriodType.Minute);
				UltraGrid grid = Ui.Field<UltraGrid>(display, "grdStrategies");
				StrategyBase made = (StrategyBase) grid.Rows[0].Cells["ActualStrategy"].Value;
				Wilson.ORMapper.SelectProcedure row = new Wilson.ORMapper.SelectProcedure(typeof(StrategyData), "select userdata from nt_strategy where id = @id");
				row.AddParameter("@id", made.Id);
				string userData = null;
				Assert.True(Ui.Until(() => global::VeltaLia.Db.Globals.Engine.GetDataSet(row).Tables[0].Rows.Cast<System.Data.DataRow>().Any(r => (userData = new UnicodeEncoding().GetString((byte[]) r[0])).Contains(">NQ 03-27 Globex<")), 10000), "saved with NQ 03-27: " + userData);
				grid.Rows[0].Delete(false);
				made.Dispose();
				Wilson.ORMapper.SelectProcedure gone = new Wilson.ORMapper.SelectProcedure(typeof(StrategyData), "update nt_strategy set userdata = @userdata where id = @id");
				gone.AddParameter("@userdata", new UnicodeEncoding().GetBytes(userData.Replace(">NQ 03-27 Globex<", ">XX 03-27 Globex<")));
				gone.AddParameter("@id", made.Id);
				global::VeltaLia.Db.Globals.Engine.ExecuteCommand(gone);
				display.GetType().GetMethod("LoadStrategiesByWorkspace", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(display, new object[] { Path.GetFileNameWithoutExtension(WorkspaceOptions.GetCurrentFilename().Replace('\\', '/')) });
				try
				{
					Assert.Equal(1, grid.Rows.Count);
					StrategyBase restored = (StrategyBase) grid.Rows[0].Cells["ActualStrategy"].Value;
					Assert.Equal(made.Id, restored.Id);
					Assert.Equal("ES 03-27", restored.Instruments[0].FullName);
				}
				finally
				{
					if (grid.Rows.Count > 0)
					{
						grid.Selected.Rows.AddRange(grid.Rows.Cast<UltraGridRow>().ToArray());
						Ui.Field<ToolStripMenuItem>(display, "removeMenu").PerformClick();
					}
				}
			});
		}

		/// <summary>
		/// "Close > Close 1 bar ago" made in the condition builder: Close picked in both trees,
		/// Bars ago set in the right one's grid as the user edits it, the operator, OK.
		/// </summary>
		private static StrategyWizardCondition CloseAboveCloseOneBarAgo()
		{
			StrategyWizardCondition condition = null;
			Ui.Run(() =>
			{
				Form form = (Form) Activator.CreateInstance(typeof(StrategyBase).Assembly.GetType("VeltaLia.Strategy.StrategyWizardConditionForm"), true);
				form.Show();
				StrategyWizardItem right = null;
				foreach (string side in new string[] { "ctrLeft", "ctrRight" })
				{
					Control builder = Ui.Field<Control>(form, side);
					TreeView tree = Ui.Field<TreeView>(builder, "trvItems");
					tree.SelectedNode = tree.Nodes.Cast<TreeNode>().Single(n => n.Text == "Price data").Nodes.Cast<TreeNode>().Single(n => n.Text == "Close");
					right = Ui.Field<StrategyWizardItem>(builder, "conditionItem");
				}
				System.ComponentModel.TypeDescriptor.GetConverter(right).GetProperties(right)["\tbarsAgo"].SetValue(right, 1);
				Ui.Field<ComboBox>(form, "cbxOperator").SelectedItem = ">";
				Ui.Field<Button>(form, "btnOk").PerformClick();
				condition = Ui.Field<StrategyWizardCondition>(form, "condition");
			});
			return condition;
		}

		/// <summary>
		/// The wizard's settings (the condition builder's "Close > Close one bar ago" entering long)
		/// read as the wizard reads a saved strategy, its generated code compiled from the script
		/// folder; on rising closes it enters on the second bar (the first has no bar before it).
		/// </summary>
		[Fact]
		public void StrategyWizardGeneratesCodeFromAConditionThatCompilesAndTrades()
		{
			StrategyWizardCondition condition = CloseAboveCloseOneBarAgo();
			StrategyWizardAction action = new StrategyWizardAction();
			action.MemberName	= "EnterLong";
			action.Parameters.Add("quantity");
			action.Values.Add("1");
			action.Parameters.Add("signalName");
			action.Values.Add("\"Up\"");
			StrategyWizardState state = new StrategyWizardState();
			state.Name = "T11Wizard";
			StrategyWizardStateSet set = new StrategyWizardStateSet();
			set.Conditions.Add(condition);
			set.Actions.Add(action);
			state.Sets.Add(set);

			System.Xml.XmlDocument document = new System.Xml.XmlDocument();
			StringWriter writer = new StringWriter();
			new System.Xml.Serialization.XmlSerializer(typeof(StrategyWizardState)).Serialize(writer, state);
			document.LoadXml("<StrategyWizard>" + System.Text.RegularExpressions.Regex.Replace(writer.ToString(), "^<\\?xml[^>]*>", "") + "</StrategyWizard>");

			string code = null;
			TestEnvironment.OnUiThread(delegate
			{
				Type wizardType = typeof(StrategyBase).Assembly.GetType("VeltaLia.Strategy.StrategyWizard");
				object wizard = Activator.CreateInstance(wizardType);
				wizardType.GetProperty("Document").SetValue(wizard, document, null);
				code = (string) wizardType.GetMethod("GenerateCode", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(wizard, null);
			});
			Assert.Contains("if (Close[0] > Close[1])", code);
			Assert.Contains("EnterLong(1, \"Up\");", code);
			StrategyBase strategy = Compile("T11Wizard", code);
			SetUp(strategy, ImportDailyBars(5), 5);
			strategy.RunBackTest();
			// the entry on bar 1 fills at bar 2's open
			Assert.True(strategy.Executions.Count > 0, "no trade");
			Assert.Equal(5020, strategy.Executions[0].Price, 6);
		}

		/// <summary>
		/// The wizard's Add... under the actions opens the action dialog with its OK button in
		/// view; an action picked there and OK add it to the set.
		/// </summary>
		[Fact]
		public void StrategyWizardActionDialogsOkAddsTheAction()
		{
			Ui.Run(() =>
			{
				Form wizard = (Form) Activator.CreateInstance(typeof(StrategyBase).Assembly.GetType("VeltaLia.Strategy.StrategyWizard"), true);
				wizard.Show();
				Exception failed = null;
				wizard.BeginInvoke(new MethodInvoker(delegate
				{
					Form form = Application.OpenForms.Cast<Form>().Single(f => f.GetType().Name == "StrategyWizardActionForm");
					try
					{
						Button ok = Ui.Field<Button>(form, "btnOk");
						Assert.True(ok.Parent.ClientRectangle.Contains(ok.Bounds), "OK at " + ok.Bounds + " in " + ok.Parent.ClientRectangle);
						TreeView actions = Ui.Field<TreeView>(form, "trvActions");
						actions.SelectedNode = actions.Nodes.Cast<TreeNode>().SelectMany(n => n.Nodes.Cast<TreeNode>()).First(n => n.Text == "EnterLong");
						ok.PerformClick();
					}
					catch (Exception ex) { failed = ex; form.Close(); }
				}));
				TabControl tabs = Ui.Field<TabControl>(wizard, "tabs");
				tabs.SelectedTab = tabs.TabPages.Cast<TabPage>().Single(p => p.Text == "Conditions and Actions");
				Ui.Field<Button>(wizard, "btnAddAction").PerformClick();
				ListBox added = Ui.Field<ListBox>(wizard, "lstActions");
				wizard.Close();
				if (failed != null)
					throw new Exception(failed.Message, failed);
				Assert.StartsWith("EnterLong(", (string) Assert.Single(added.Items.Cast<object>()));
			});
		}
	}
}
