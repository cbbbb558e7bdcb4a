using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Infragistics.Win.UltraWinGrid;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui.Chart;
using VeltaLia.Indicator;
using VeltaLia.Tests.Start;
using Xunit;

namespace VeltaLia.Tests.Gui
{
	/// <summary>
	/// The chart window of the started program, opened from the Control Center's File > New >
	/// Chart... and from its executions tab: its chart trader on Sim101, its templates, its print
	/// and e-mail dialogs.
	/// </summary>
	public class ChartTraderTests
	{
		private static void Call(object owner, string name, params object[] args)
		{
			Type type = owner.GetType();
			while (type.GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly) == null)
				type = type.BaseType;
			type.GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly).Invoke(owner, args);
		}

		/// <summary>A mouse event on the chart's panel, as the panel hands it to the chart.</summary>
		private static void Mouse(ChartControl chart, string name, int x, int y, MouseButtons button)
		{
			typeof(ChartControl).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(object), typeof(MouseEventArgs) }, null)
				.Invoke(chart, new object[] { Ui.Field<Control>(chart, "pnlChart"), new MouseEventArgs(button, button == MouseButtons.None ? 0 : 1, x, y, 0) });
		}

		/// <summary>
		/// Opens a modal dialog of type T through open; once it shows, fill acts on it (as the
		/// user would, ending with its OK or Cancel); returns the dialog.
		/// </summary>
		internal static T Dialog<T>(Action open, Action<T> fill) where T : Form
		{
			T dialog = null;
			Exception failed = null;
			ProgramStart.ControlCenter.BeginInvoke(new MethodInvoker(delegate
			{
				foreach (Form form in Application.OpenForms)
					if (form is T && form.Modal)
						dialog = (T) form;
				// kept for the test: thrown out of a message it would end the program
				try { if (dialog != null) fill(dialog); }
				catch (Exception ex) { failed = ex; dialog.Close(); }
			}));
			open();
			if (failed != null)
				throw new Exception(failed.Message, failed);
			Assert.True(dialog != null, typeof(T).Name + ": " + string.Join("|", Ui.Messages));
			return dialog;
		}

		/// <summary>
		/// File > New > Chart... of the Control Center: in the Data Series dialog the instrument is
		/// added with one-tick bars, OK; returns the chart window shown once it has painted bars
		/// (at once when painted is false: before a connect, no bars come).
		/// </summary>
		private static ChartForm OpenFromMenu(string instrumentName, bool painted = true)
		{
			ChartBars dialog = Dialog<ChartBars>(() => ProgramStart.Click("File", "New", "Chart..."), d =>
			{
				Ui.Field<TextBox>(d, "txtInstrument").Text = instrumentName;
				Ui.Field<Button>(d, "btnAdd").PerformClick();
				((BarsData) Ui.Field<ListBox>(d, "lstSeries").SelectedItem).Period = new Period(PeriodType.Tick, 1, MarketDataType.Last);
				Ui.Field<Button>(d, "btnOk").PerformClick();
			});
			Assert.True(dialog.ChartForm != null && dialog.ChartForm.Visible, "chart window");
			ChartControl chart = dialog.ChartForm.ChartControl;
			Assert.True(!painted || Ui.Until(() => chart.BarsArray.Length == 1 && chart.BarsArray[0].Count >= 3 && chart.LastBarPainted == chart.BarsArray[0].Count - 1, 20000), "bars " + string.Join("|", Ui.Messages));
			return dialog.ChartForm;
		}

		/// <summary>
		/// With the chart trader on and Sim101 picked in it, the chart's context menu at a price
		/// below the market places a Sim101 buy limit order there, which works; a click on the order's cancel box on the chart cancels it.
		/// </summary>
		[Fact]
		public void ChartTraderPlacesAndCancelsALimitOrder()
		{
			ProgramStart.Run(() =>
			{
				Instrument.GetObject("ES 12-27").MasterInstrument.PriceLevel = 5000;
				Connection connection = ProgramStart.ConnectSimulator();
				Account account = connection.Accounts.FindByName(Connection.SimulationAccountName);
				global::VeltaLia.Gui.Globals.SimulationControlCenter.Value = 100;
				ChartForm form = OpenFromMenu("ES 12-27");
				try
				{
					ChartControl chart = form.ChartControl;
					Ui.Field<ToolStripButton>(chart, "btnChartTrader").PerformClick();
					Assert.True(chart.ChartTraderEnabled, "chart trader");
					UserControl trader = Ui.Field<UserControl>(chart, "ctrChartTraderControl");
					ComboBox accounts = Ui.Field<ComboBox>(trader, "cboAccount");
					accounts.SelectedItem = account;
					Call(chart, "OnAccountChanged", accounts, EventArgs.Empty);
					Assert.Same(account, trader.GetType().GetProperty("Account").GetValue(trader, null));

					// the price only rises (the Simulation Control Center's trend): a buy limit below
					// the market stays working; the context menu at the lowest price the chart shows
					// (the pointer below its canvas is held at its bottom) offers it once the market
					// has risen above that price
					Bars bars = chart.BarsArray[0];
					ToolStripMenuItem limit = Ui.Field<ToolStripMenuItem>(chart, "limitOrderMenuItem");
					double price = 0;
					Assert.True(Ui.Until(() =>
					{
						Mouse(chart, "OnMouseMove", chart.GetXByBarIdx(bars, 1), chart.Height, MouseButtons.None);
						Call(chart, "OnContextMenuPopup", chart.ContextMenuStrip, new CancelEventArgs());
						return limit.Available && limit.Text.StartsWith("Buy Limit 1 @ ")
							&& (price = double.Parse(limit.Text.Substring("Buy Limit 1 @ ".Length), System.Globalization.CultureInfo.InvariantCulture)) < bars.MarketData.Last.Price;
					}, 60000), "limit order entry: " + limit.Text);
					limit.PerformClick();

					Order order = null;
					Assert.True(Ui.Until(() => (order = account.Orders.Count == 0 ? null : account.Orders[account.Orders.Count - 1]) != null && order.Instrument == bars.Instrument, 10000), "order: " + string.Join("|", Ui.Messages));
					Assert.True(Ui.Until(() => order.OrderState == OrderState.Working, 10000), "working " + order.OrderState);
					Assert.Equal(OrderAction.Buy, order.OrderAction);
					Assert.Equal(OrderType.Limit, order.OrderType);
					Assert.Equal(price, order.LimitPrice, 6);

					// the order's line on the chart: hovered, then its cancel box clicked
					SortedList levels = Ui.Field<SortedList>(Ui.Field<object>(chart, "chartTrader"), "priceLevels");
					Rectangle cancel = Rectangle.Empty;
					Assert.True(Ui.Until(() =>
					{
						chart.Invalidate(true);
						if (levels[price] != null)
							cancel = Ui.Field<Rectangle>(levels[price], "CancelRectangle0");
						return cancel.Width > 0;
					}, 10000), "order line " + levels.Count);
					Mouse(chart, "OnMouseMove", cancel.X + cancel.Width / 2, cancel.Y + cancel.Height / 2, MouseButtons.None);
					Mouse(chart, "OnMouseDown", cancel.X + cancel.Width / 2, cancel.Y + cancel.Height / 2, MouseButtons.Left);
					Mouse(chart, "OnMouseUp", cancel.X + cancel.Width / 2, cancel.Y + cancel.Height / 2, MouseButtons.Left);
					Assert.True(Ui.Until(() => order.OrderState == OrderState.Cancelled, 10000), "cancelled " + order.OrderState);
				}
				finally
				{
					form.Close();
					global::VeltaLia.Gui.Globals.SimulationControlCenter.Value = 50;
				}
			});
		}

		/// <summary>
		/// After File > Disconnect and Connect, the chart trader follows the reconnected Sim101: it
		/// shows Sim101's position, and its Buy Market adds to it.
		/// </summary>
		[Fact]
		public void ChartTraderFollowsSim101AcrossAReconnect()
		{
			ProgramStart.Run(() =>
			{
				Instrument instrument = Instrument.GetObject("NQ 12-26");
				instrument.MasterInstrument.PriceLevel = 20000;
				Account account = ProgramStart.ConnectSimulator().Accounts.FindByName(Connection.SimulationAccountName);
				Order order = account.CreateOrder(instrument, OrderAction.Buy, OrderType.Market, TimeInForce.Day, 1, 0, 0, string.Empty, string.Empty);
				order.Submit();
				Assert.True(Ui.Until(() => order.OrderState == OrderState.Filled, 10000), "filled " + order.OrderState);
				ChartForm form = OpenFromMenu("NQ 12-26");
				try
				{
					ChartControl chart = form.ChartControl;
					Ui.Field<ToolStripButton>(chart, "btnChartTrader").PerformClick();
					UserControl trader = Ui.Field<UserControl>(chart, "ctrChartTraderControl");
					Label position = Ui.Field<Label>(trader, "lblPosition");
					int quantity = account.Positions.FindByInstrument(instrument).Quantity;
					Assert.True(Ui.Until(() => position.Text == quantity.ToString()), "position before " + position.Text);

					account = ProgramStart.ConnectSimulator().Accounts.FindByName(Connection.SimulationAccountName);
					Assert.True(Ui.Until(() => position.Text == quantity.ToString()), "position " + position.Text);
					Call(trader, "OnBuyMarket_MouseDown", null, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
					Assert.True(Ui.Until(() => position.Text == (quantity + 1).ToString() && account.Positions.FindByInstrument(instrument).Quantity == quantity + 1, 10000), "after Buy Market " + position.Text);
				}
				finally { form.Close(); }
			});
		}

		/// <summary>
		/// On a chart opened before File > Connect, the chart trader follows Sim101 once it comes:
		/// its Buy Market shows Sim101's position, its average price and its P/L, and its Close
		/// FLAT.
		/// </summary>
		[Fact]
		public void ChartTraderOfAChartOpenedBeforeTheConnectShowsItsPosition()
		{
			ProgramStart.Run(() =>
			{
				Instrument instrument = Instrument.GetObject("FDAX 12-27");
				instrument.MasterInstrument.PriceLevel = 24000;
				ChartForm form = OpenFromMenu("FDAX 12-27", false);
				Account account = null;
				try
				{
					ChartControl chart = form.ChartControl;
					Ui.Field<ToolStripButton>(chart, "btnChartTrader").PerformClick();
					UserControl trader = Ui.Field<UserControl>(chart, "ctrChartTraderControl");
					Label position = Ui.Field<Label>(trader, "lblPosition"), average = Ui.Field<Label>(trader, "lblAverageEntry"), pl = Ui.Field<Label>(trader, "lblProfitLoss");
					Assert.Null(trader.GetType().GetProperty("Account").GetValue(trader, null));
					account = ProgramStart.ConnectSimulator().Accounts.FindByName(Connection.SimulationAccountName);
					Assert.True(Ui.Until(() => chart.BarsArray[0].Count >= 3, 20000), "bars " + chart.BarsArray[0].Count);

					Call(trader, "OnBuyMarket_MouseDown", null, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
					Position held = null;
					Assert.True(Ui.Until(() => (held = account.Positions.FindByInstrument(instrument)) != null
						&& position.Text == held.Quantity.ToString() && average.Text == instrument.MasterInstrument.FormatPrice(held.AvgPrice) && pl.Text != "PnL", 10000),
						"after Buy Market: " + position.Text + " | " + average.Text + " | " + pl.Text);

					Call(trader, "OnCloseMouseDown", null, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
					Assert.True(Ui.Until(() => account.Positions.FindByInstrument(instrument) == null && position.Text == "FLAT" && average.Text == "ENTRY", 10000), "after Close: " + position.Text + " | " + average.Text);
				}
				finally
				{
					form.Close();
					// a position left by a failure is closed
					if (account != null && account.Positions.FindByInstrument(instrument) != null)
					{
						account.Positions.FindByInstrument(instrument).Close();
						Ui.Until(() => account.Positions.FindByInstrument(instrument) == null, 10000);
					}
				}
			});
		}

		/// <summary>
		/// A chart whose chart trader is open across File > Disconnect and Connect: its A: quote
		/// follows the reconnected feed's ask, and Sim101's position line and working order's
		/// line are drawn again.
		/// </summary>
		[Fact]
		public void ChartTraderShowsQuotesPositionAndOrderLinesAfterAReconnect()
		{
			ProgramStart.Run(() =>
			{
				Instrument instrument = Instrument.GetObject("YM 12-26");
				instrument.MasterInstrument.PriceLevel = 45000;
				Account account = ProgramStart.ConnectSimulator().Accounts.FindByName(Connection.SimulationAccountName);
				Order buy = account.CreateOrder(instrument, OrderAction.Buy, OrderType.Market, TimeInForce.Day, 1, 0, 0, string.Empty, string.Empty);
				buy.Submit();
				Order limit = account.CreateOrder(instrument, OrderAction.Buy, OrderType.Limit, TimeInForce.Day, 1, 1000, 0, string.Empty, string.Empty);
				limit.Submit();
				Assert.True(Ui.Until(() => buy.OrderState == OrderState.Filled && limit.OrderState == OrderState.Working, 10000), "orders " + buy.OrderState + " " + limit.OrderState);
				ChartForm form = OpenFromMenu("YM 12-26");
				try
				{
					global::VeltaLia.Gui.Globals.SimulationControlCenter.Value = 100;	// the price rises: the ask changes
					ChartControl chart = form.ChartControl;
					Ui.Field<ToolStripButton>(chart, "btnChartTrader").PerformClick();
					Label ask = Ui.Field<Label>(Ui.Field<UserControl>(chart, "ctrChartTraderControl"), "lblAskPrice");
					object trader = Ui.Field<object>(chart, "chartTrader");
					SortedList levels = Ui.Field<SortedList>(trader, "priceLevels");
					Assert.True(Ui.Until(() => levels.Contains(1000.0) && Ui.Field<Position>(trader, "position") != null), "lines before");

					Connection connection = ProgramStart.ConnectSimulator();
					account = connection.Accounts.FindByName(Connection.SimulationAccountName);
					MarketData data = connection.MarketDataStreams[instrument];
					// the label shows the live ask at two of its prices (a stream left behind shows one)
					string first = null;
					Assert.True(Ui.Until(() =>
					{
						string live = data.Ask == null ? null : "A: " + instrument.MasterInstrument.FormatPrice(data.Ask.Price);
						if (ask.Text == live && first == null)
							first = live;
						return ask.Text == live && live != first;
					}, 20000), "quote " + ask.Text + ", live " + (data.Ask == null ? "none" : data.Ask.Price.ToString()));
					Assert.True(Ui.Until(() => levels.Contains(1000.0)), "order line");
					Assert.True(Ui.Until(() => Ui.Field<Position>(trader, "position") != null && Ui.Field<Position>(trader, "position").Account == account), "position line");
				}
				finally
				{
					form.Close();
					global::VeltaLia.Gui.Globals.SimulationControlCenter.Value = 50;
					Order recovered = account.Orders.FindByOrderId(limit.OrderId);
					if (recovered != null && !recovered.TerminatedState)
						recovered.Cancel();
					Order sell = account.CreateOrder(instrument, OrderAction.Sell, OrderType.Market, TimeInForce.Day, 1, 0, 0, string.Empty, string.Empty);
					sell.Submit();
					Ui.Until(() => sell.OrderState == OrderState.Filled && (recovered == null || recovered.TerminatedState), 10000);
				}
			});
		}

		/// <summary>
		/// An ATM strategy started from a chart trader with a stored template is, after File >
		/// Disconnect and Connect, recovered running: the chart trader's reset takes it up again,
		/// with its stop's line on the chart.
		/// </summary>
		[Fact]
		public void ChartTraderTakesUpItsAtmStrategyAfterAReconnect()
		{
			ProgramStart.Run(() =>
			{
				global::VeltaLia.Gui.TemplateForm template = new global::VeltaLia.Gui.TemplateForm();
				template.Strategy = new global::VeltaLia.Strategy.AtmStrategy();
				template.Strategy.Brackets.Add(new global::VeltaLia.Strategy.Bracket(1, 10, 20));
				template.Show();
				string name = "ATM " + Guid.NewGuid().ToString("N").Substring(0, 6);
				template.SettingsName = name;
				template.AcceptButton.PerformClick();
				template.Close();
				Instrument.GetObject("ES 12-27").MasterInstrument.PriceLevel = 5000;
				Account account = ProgramStart.ConnectSimulator().Accounts.FindByName(Connection.SimulationAccountName);
				ChartForm form = OpenFromMenu("ES 12-27");
				global::VeltaLia.Strategy.AtmStrategy atm = null, recovered = null;
				try
				{
					ChartControl chart = form.ChartControl;
					Ui.Field<ToolStripButton>(chart, "btnChartTrader").PerformClick();
					UserControl trader = Ui.Field<UserControl>(chart, "ctrChartTraderControl");
					ComboBox accounts = Ui.Field<ComboBox>(trader, "cboAccount"), strategies = Ui.Field<ComboBox>(trader, "cboStrategy");
					accounts.SelectedItem = account;
					Call(chart, "OnAccountChanged", accounts, EventArgs.Empty);
					Assert.True(Ui.Until(() => strategies.Items.Contains(name), 8000), "template listed");
					strategies.SelectedItem = name;
					Call(trader, "OnSelectedStrategyChanged", strategies, EventArgs.Empty);
					Func<global::VeltaLia.Strategy.AtmStrategy> held = () => (global::VeltaLia.Strategy.AtmStrategy) trader.GetType().GetProperty("Strategy").GetValue(trader, null);
					Call(trader, "OnBuyMarket_MouseDown", null, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
					Assert.True(Ui.Until(() => (atm = held()) != null && atm.GetStopOrders(0).Count == 1 && atm.GetTargetOrders(0).Count == 1 && atm.GetStopOrders(0)[0].OrderState == OrderState.Working, 10000), "bracket: " + string.Join(" / ", Ui.Messages));
					Assert.True(Ui.Until(() => Convert.ToInt32(global::VeltaLia.Db.Globals.Engine.ExecuteScalar("select count(*) from nt_strategy2order where strategy = '" + atm.Id + "'")) == 3, 8000), "strategy orders in the database");

					account = ProgramStart.ConnectSimulator().Accounts.FindByName(Connection.SimulationAccountName);
					Assert.True(Ui.Until(() => (recovered = account.Strategies.Cast<global::VeltaLia.Strategy.StrategyBase>().FirstOrDefault(s => s.Id == atm.Id && s.Running) as global::VeltaLia.Strategy.AtmStrategy) != null
						&& recovered.GetStopOrders(0).Count == 1, 8000), "recovered");
					SortedList levels = Ui.Field<SortedList>(Ui.Field<object>(chart, "chartTrader"), "priceLevels");
					Assert.True(Ui.Until(() => held() == recovered && levels.Contains(recovered.GetStopOrders(0)[0].StopPrice), 8000), "the chart trader's strategy and stop line");
				}
				finally
				{
					(recovered ?? atm)?.CloseStrategy();
					form.Close();
				}
			});
		}

		/// <summary>
		/// A filled Sim101 order's execution, picked on the Control Center's executions tab, opens
		/// a one-minute chart of its instrument from the tab's Chart...; that chart doesn't trade.
		/// (The simulated feed has no history: the execution's bar isn't there yet.)
		/// </summary>
		[Fact]
		public void ExecutionOpensAChart()
		{
			ProgramStart.Run(() =>
			{
				Instrument instrument = Instrument.GetObject("YM 12-27");
				instrument.MasterInstrument.PriceLevel = 45000;
				Connection connection = ProgramStart.ConnectSimulator();
				Account account = connection.Accounts.FindByName(Connection.SimulationAccountName);
				Order order = account.CreateOrder(instrument, OrderAction.Buy, OrderType.Market, TimeInForce.Day, 1, 0, 0, string.Empty, string.Empty);
				order.Submit();
				Assert.True(Ui.Until(() => order.OrderState == OrderState.Filled, 10000), "filled " + order.OrderState);

				Ui.Field<TabControl>(ProgramStart.ControlCenter, "tabControl").SelectedIndex = 1;
				UserControl display = Ui.Field<UserControl>(ProgramStart.ControlCenter, "executionGridDisplay");
				UltraGrid grid = Ui.Field<UltraGrid>(display, "grdExecution");
				int row = -1;
				Assert.True(Ui.Until(() =>
				{
					for (int i = 0; i < grid.Rows.Count; i++)
						if (string.Concat(grid.Rows[i].Cells["Order ID"].Value) == order.OrderId)
							row = i;
					return row >= 0;
				}), "executions tab");
				grid.ActiveRow = grid.Rows[row];
				Ui.Field<ToolStripMenuItem>(display, "chartMenu").PerformClick();

				ChartForm form = null;
				foreach (Form open in Application.OpenForms)
					if (open is ChartForm && ((ChartForm) open).ChartControl.BarsArray.Length > 0 && ((ChartForm) open).ChartControl.BarsArray[0].Instrument == instrument)
						form = (ChartForm) open;
				Assert.NotNull(form);
				try
				{
					Assert.True(form.Visible);
					Assert.Equal(PeriodType.Minute, form.ChartControl.BarsArray[0].Period.Id);
					Assert.True(Ui.Until(() => form.ChartControl.BarsArray[0].Count > 0, 10000), "bars");
					Assert.False(form.ChartControl.ChartTraderEnabled || form.ChartControl.ChartTraderSupported);
				}
				finally { form.Close(); }
			});
		}

		/// <summary>An indicator of the user's: the bars' close plus one, in magenta.</summary>
		private const string ClosePlusOneScript = @"
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using VeltaLia.Gui.Chart;
using VeltaLia.Indicator;
namespace VeltaLia.Indicator
{
	public class T14cClosePlusOne : Indicator
	{
		protected override void Initialize() { Overlay = true; Add(new Plot(Color.Magenta, ""ClosePlusOne"")); }
		protected override void OnBarUpdate() { Values[0].Set(Input[0] + 1); }
	}
}";

		/// <summary>
		/// A chart in OHLC bars on a light yellow background with an indicator of the user's,
		/// saved from its Templates > Save As..., and loaded on a new chart from its Templates >
		/// Load...: the new chart has the style, the background and the indicator (computed for its
		/// own bars).
		/// </summary>
		[Fact]
		public void TemplateSavedFromAChartLoadsOnAnother()
		{
			ProgramStart.Run(() =>
			{
				string custom = TestEnvironment.UserDataDir + "bin/Custom/";
				string shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../005_VeltaLia/Custom");
				foreach (string folder in global::VeltaLia.Code.Compiler.SubFolders)
					if (Directory.Exists(Path.Combine(shipped, folder)))
					{
						Directory.CreateDirectory(custom + folder);
						foreach (string file in Directory.GetFiles(Path.Combine(shipped, folder), "*.cs"))
							if (!File.Exists(custom + folder + "/" + Path.GetFileName(file)))
								File.Copy(file, custom + folder + "/" + Path.GetFileName(file));
					}
				File.WriteAllText(custom + "Indicator/T14cClosePlusOne.cs", ClosePlusOneScript);
				foreach (CompilerError error in global::VeltaLia.Code.Compiler.Compile(false, false, null).Errors)
					Assert.True(error.IsWarning, error.ToString());
				Type closePlusOne = Cbi.Globals.Assemblies["VeltaLia.Custom"].GetType("VeltaLia.Indicator.T14cClosePlusOne", true);

				Instrument.GetObject("NQ 12-27").MasterInstrument.PriceLevel = 20000;
				Instrument.GetObject("TF 12-27").MasterInstrument.PriceLevel = 2000;
				ProgramStart.ConnectSimulator();
				ChartForm first = OpenFromMenu("NQ 12-27"), second = null;
				try
				{
					ChartControl chart = first.ChartControl;
					Ui.Field<ToolStripMenuItem>(chart, "mnuOhlc").PerformClick();
					chart.BackColor = Color.LightYellow;
					chart.Add((IndicatorBase) Activator.CreateInstance(closePlusOne));
					Dialog<ChartTemplateForm>(() => Ui.Field<ToolStripMenuItem>(chart, "saveAsChartTemplateContextItem").PerformClick(), d =>
					{
						Ui.Field<ComboBox>(d, "cboName").Text = "T14c";
						Ui.Field<Button>(d, "btnOk").PerformClick();
					});
					Assert.True(File.Exists(TestEnvironment.UserDataDir + "templates/Chart/T14c.xml"), "template");

					second = OpenFromMenu("TF 12-27");
					chart = second.ChartControl;
					Assert.NotEqual(ChartStyleType.OHLC, chart.BarsArray[0].BarsData.ChartStyleType);
					ToolStripItem load = null;
					foreach (ToolStripItem item in Ui.Field<ToolStripMenuItem>(chart, "chartTemplateMenuItem").DropDownItems)
						if (item.Text == "Load...")
							load = item;
					Dialog<ChartTemplateForm>(() => load.PerformClick(), d =>
					{
						Ui.Field<ComboBox>(d, "cboName").SelectedItem = "T14c";
						Ui.Field<Button>(d, "btnOk").PerformClick();
					});

					Assert.Equal(ChartStyleType.OHLC, chart.BarsArray[0].BarsData.ChartStyleType);
					Assert.Equal(Color.LightYellow.ToArgb(), chart.BackColor.ToArgb());
					IndicatorBase indicator = Array.Find(chart.Indicators, x => x.GetType() == closePlusOne);
					Assert.NotNull(indicator);
					Bars bars = chart.BarsArray[0];
					Assert.True(Ui.Until(() => indicator.Values[0].IsValidPlot(0)), "computed");
					Assert.Equal(bars.GetClose(0) + 1, indicator.Values[0].Get(0), 6);
				}
				finally
				{
					first.Close();
					if (second != null)
						second.Close();
				}
			});
		}

		/// <summary>
		/// A stand-in mail server on a free port of this machine: answers one SMTP client and
		/// hands on the mail's data (headers and body) once it is sent.
		/// </summary>
		private static System.Threading.Tasks.Task<string> MailServer(out int port)
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			port = ((IPEndPoint) listener.LocalEndpoint).Port;
			return System.Threading.Tasks.Task.Run(() =>
			{
				using (TcpClient client = listener.AcceptTcpClient())
				using (StreamReader reader = new StreamReader(client.GetStream()))
				using (StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" })
				{
					listener.Stop();
					StringBuilder data = new StringBuilder();
					writer.WriteLine("220 localhost");
					for (string line; (line = reader.ReadLine()) != null; )
						if (line.StartsWith("DATA"))
						{
							writer.WriteLine("354 end with .");
							while ((line = reader.ReadLine()) != null && line != ".")
								data.AppendLine(line);
							writer.WriteLine("250 queued");
						}
						else if (line.StartsWith("QUIT"))
						{
							writer.WriteLine("221 bye");
							break;
						}
						else
							writer.WriteLine("250 OK");
					return data.ToString();
				}
			});
		}

		/// <summary>
		/// The chart's Image > Print... opens the print dialog (cancelled: no printer here), and
		/// Image > Email... the e-mail dialog, whose Send mails the chart's image through the
		/// SMTP server of Config.xml (Servers/MailPort, a stand-in on this machine).
		/// </summary>
		[Fact]
		public void PrintAndEmailDialogsOpenAndTheImageIsMailed()
		{
			ProgramStart.Run(() =>
			{
				Instrument.GetObject("ZB 12-27").MasterInstrument.PriceLevel = 110;
				ProgramStart.ConnectSimulator();
				ChartForm form = OpenFromMenu("ZB 12-27");
				try
				{
					ChartControl chart = form.ChartControl;
					string print = null;
					Dialog<Form>(() => Ui.Field<ToolStripMenuItem>(chart, "printContextItem").PerformClick(), d =>
					{
						print = d.GetType().Name + " " + d.Text;
						d.DialogResult = DialogResult.Cancel;
					});
					Assert.True(print.Contains("Print"), print);

					int port;
					System.Threading.Tasks.Task<string> mail = MailServer(out port);
					new ConfigSerializer(new string[] { "Servers", "MailPort" }, port.ToString()).Serialize();
					MailTo dialog = Dialog<MailTo>(() => Ui.Field<ToolStripMenuItem>(chart, "emailImageContextItem").PerformClick(), d =>
					{
						Ui.Field<TextBox>(d, "txtFrom").Text = "trader@localhost";
						Ui.Field<TextBox>(d, "txtTo").Text = "desk@localhost";
						Ui.Field<Button>(d, "btnOk").PerformClick();
					});
					Assert.Equal("Email Chart Image", dialog.Text);
					Assert.True(mail.Wait(15000), "mail: " + string.Join("|", Ui.Messages));
					Assert.Contains("desk@localhost", mail.Result);
					Assert.Contains("Please see the attached chart.", mail.Result);
					Assert.Contains("image/jpeg", mail.Result);
				}
				finally { form.Close(); }
			});
		}
	}
}
