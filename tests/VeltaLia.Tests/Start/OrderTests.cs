using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Infragistics.Win.UltraWinGrid;
using VeltaLia.Cbi;
using VeltaLia.Gui;
using VeltaLia.Gui.Grid;
using VeltaLia.Tests.Gui;
using Xunit;

namespace VeltaLia.Tests.Start
{
	/// <summary>
	/// Orders on Sim101 from the started program's Control Center: placed from its order entry,
	/// changed and cancelled on its orders tab, shown on its tabs and kept in the database.
	/// </summary>
	public class OrderTests
	{
		private static OrderEntryPanel	Entry	{ get { return Ui.Field<OrderEntryPanel>(ProgramStart.ControlCenter, "orderEntryPanel"); } }
		private static UltraGrid		Orders	{ get { return Grid("orderGridDisplay", "grdOrders"); } }

		private static UltraGrid Grid(string display, string grid)
		{
			return Ui.Field<NTGrid2>(Ui.Field<UserControl>(ProgramStart.ControlCenter, display), grid);
		}

		private static List<string> Column(UltraGrid grid, string column)
		{
			List<string> values = new List<string>();
			for (int i = 0; i < grid.Rows.Count; i++)
				values.Add(string.Concat(grid.Rows[i].Cells[column].Value));
			return values;
		}

		private static object Db(string sql)
		{
			return global::VeltaLia.Db.Globals.Engine.ExecuteScalar(sql);
		}

		/// <summary>
		/// Connects the simulated feed from File > Connect, selects Sim101 and the
		/// instrument in the order entry and clicks Buy with the order type, quantity and limit
		/// price given (the confirmation answered Yes); returns the order made.
		/// </summary>
		private static Order Buy(string instrumentName, OrderType orderType, int quantity, double limitPrice)
		{
			Connection connection = ProgramStart.ConnectSimulator();
			Account account = connection.Accounts.FindByName(Connection.SimulationAccountName);

			Ui.Field<TabControl>(ProgramStart.ControlCenter, "tabControl").SelectedIndex = 0;	// the order entry shows on the orders tab
			OrderEntryPanel entry = Entry;
			ComboBox accounts = Ui.Field<ComboBox>(entry, "cboAccount");
			// this connection's Sim101, not one of an earlier connection the list may still hold
			Assert.True(Ui.Until(() => { for (int i = 0; i < accounts.Items.Count; i++) if (accounts.Items[i] == account) return true; return false; }), "accounts");
			accounts.SelectedIndex = -1;	// picked afresh: the list may keep the index of the last connection's Sim101
			for (int i = 0; i < accounts.Items.Count; i++)
				if (accounts.Items[i] == account)
					accounts.SelectedIndex = i;
			Instrument instrument = Instrument.GetObject(instrumentName);
			entry.Instrument = instrument;
			Ui.Field<ComboBox>(entry, "cboOrderType").SelectedItem = orderType;
			Ui.Field<QuantityUpDown>(entry, "nudQty").Value = quantity;
			if (limitPrice > 0)
				Ui.Field<PriceUpDown>(entry, "nudLimitPrice").Value = (decimal) limitPrice;
			Ui.Field<Button>(entry, "btnBuy").PerformClick();

			Order order = null;
			Assert.True(Ui.Until(() =>
			{
				lock (account.Orders)
					foreach (Order o in account.Orders)
						if (o.Instrument == instrument)
							order = o;
				return order != null;
			}), "order: " + string.Join("|", Ui.Messages) + " buy=" + Ui.Field<Button>(entry, "btnBuy").Enabled + " account=" + accounts.SelectedItem + " instrument=" + entry.Instrument + " orders=" + account.Orders.Count + " " + account.Connection.Status);
			return order;
		}

		/// <summary>
		/// Commits the text into the orders tab's cell of the order, as the grid does when the user
		/// ends typing in it.
		/// </summary>
		private static void Edit(Order order, string column, string text)
		{
			UltraGrid grid = Orders;
			DataGridViewCellValueEventArgs e = new DataGridViewCellValueEventArgs(((DataGridView) grid).Columns[column].Index, Column(grid, "ID").IndexOf(order.OrderId));
			e.Value = text;
			grid.ActiveCell = grid.Rows[e.RowIndex].Cells[column];
			typeof(DataGridView).GetMethod("OnCellValuePushed", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(grid, new object[] { e });
		}

		/// <summary>
		/// A market order fills: the orders tab shows it filled, the executions tab its fill, the
		/// positions tab the long position and the accounts tab Sim101; the database keeps the
		/// order's state and its execution.
		/// </summary>
		[Fact]
		public void MarketOrderFillsAndShowsOnEveryTabAndInTheDatabase()
		{
			ProgramStart.Run(() =>
			{
				Order order = Buy("NQ 06-27", OrderType.Market, 2, 0);
				Assert.True(Ui.Until(() => order.OrderState == OrderState.Filled, 10000), "filled");
				Assert.True(Ui.Until(() => Column(Orders, "State")[Column(Orders, "ID").IndexOf(order.OrderId)] == "Filled"), "orders tab");
				Assert.True(Ui.Until(() => Column(Grid("executionGridDisplay", "grdExecution"), "Order ID").Contains(order.OrderId)), "executions tab");
				UltraGrid positions = Grid("positionGridDisplay", "grdPosition");
				Assert.True(Ui.Until(() => Column(positions, "Instrument").Contains(order.Instrument.FullName)), "positions tab");
				Assert.Equal("2", Column(positions, "Qty")[Column(positions, "Instrument").IndexOf(order.Instrument.FullName)]);
				Assert.Contains(Connection.SimulationAccountName, Column(Grid("accountGridDisplay", "grdAccount"), "Account"));

				Assert.True(Ui.Until(() => Convert.ToInt32(Db("select orderstate from nt_order where token = '" + order.Token + "'")) == (int) OrderState.Filled, 15000), "order in the database");
				Assert.True(Ui.Until(() => Convert.ToInt32(Db("select count(*) from nt_execution where orderid = '" + order.OrderId + "'")) == 1, 15000), "execution in the database");
			});
		}

		/// <summary>
		/// A limit order below the market works; its limit price typed on the orders tab changes
		/// it, and the tab's Cancel Order cancels it; the tab and the database follow each step.
		/// </summary>
		[Fact]
		public void LimitOrderWaitsIsChangedAndCancelledFromTheOrdersTab()
		{
			ProgramStart.Run(() =>
			{
				Order order = Buy("YM 09-27", OrderType.Limit, 1, 1000);
				Func<string> state = () => Column(Orders, "State")[Column(Orders, "ID").IndexOf(order.OrderId)];
				Assert.True(Ui.Until(() => order.OrderState == OrderState.Working && state() == "Working", 10000), "working");
				Assert.True(Ui.Until(() => Convert.ToInt32(Db("select orderstate from nt_order where token = '" + order.Token + "'")) == (int) OrderState.Working, 15000), "working in the database: " + Db("select orderstate from nt_order where token = '" + order.Token + "'"));

				Edit(order, "Limit", "990");
				Assert.True(Ui.Until(() => order.LimitPrice == 990 && order.OrderState == OrderState.Working, 10000), "changed: " + order.LimitPrice);
				Assert.True(Ui.Until(() => Convert.ToDouble(Db("select limitprice from nt_order where token = '" + order.Token + "'")) == 990, 15000), "changed in the database");

				UltraGrid grid = Orders;
				grid.ActiveRow = grid.Rows[Column(grid, "ID").IndexOf(order.OrderId)];
				Ui.Field<ToolStripMenuItem>(Ui.Field<UserControl>(ProgramStart.ControlCenter, "orderGridDisplay"), "cancelMenu").PerformClick();
				Assert.True(Ui.Until(() => order.OrderState == OrderState.Cancelled && state() == "Cancelled", 10000), "cancelled");
				Assert.True(Ui.Until(() => Convert.ToInt32(Db("select orderstate from nt_order where token = '" + order.Token + "'")) == (int) OrderState.Cancelled, 15000), "cancelled in the database");
			});
		}

		/// <summary>
		/// Sim101 after a restart (File > Disconnect and Connect, which reads Sim101 afresh from
		/// the database): its working order, its fill and its position are back on their tabs,
		/// and the simulator works the order again: raised to the market, it fills and adds to
		/// that position.
		/// </summary>
		[Fact]
		public void Sim101OrdersFillsAndPositionAreRecoveredOnConnect()
		{
			ProgramStart.Run(() =>
			{
				Order market = Buy("FDAX 09-27", OrderType.Market, 2, 0);
				Assert.True(Ui.Until(() => market.OrderState == OrderState.Filled, 10000), "filled");
				Order limit = Buy("FDAX 09-27", OrderType.Limit, 1, 1000);
				Assert.True(Ui.Until(() => Convert.ToInt32(Db("select orderstate from nt_order where token = '" + limit.Token + "'")) == (int) OrderState.Working, 15000), "working in the database");

				Account account = ProgramStart.ConnectSimulator().Accounts.FindByName(Connection.SimulationAccountName);
				Assert.NotSame(market.Account, account);
				Order recovered = account.Orders.FindByOrderId(limit.OrderId);
				Assert.Equal(OrderState.Working, recovered.OrderState);
				Assert.True(Ui.Until(() => Column(Orders, "ID").Contains(limit.OrderId)), "orders tab");
				Assert.True(Ui.Until(() => Column(Grid("executionGridDisplay", "grdExecution"), "Order ID").Contains(market.OrderId)), "executions tab");
				UltraGrid positions = Grid("positionGridDisplay", "grdPosition");
				Assert.True(Ui.Until(() => Column(positions, "Instrument").Contains("FDAX 09-27")), "positions tab");
				Assert.Equal("2", Column(positions, "Qty")[Column(positions, "Instrument").IndexOf("FDAX 09-27")]);

				recovered.LimitPrice = 1000000;
				recovered.Change();
				Assert.True(Ui.Until(() => recovered.OrderState == OrderState.Filled && Column(positions, "Instrument").Contains("FDAX 09-27")
					&& Column(positions, "Qty")[Column(positions, "Instrument").IndexOf("FDAX 09-27")] == "3", 10000), "position after the recovered order's fill");
			});
		}

		/// <summary>
		/// Fills of two instruments, a fifth of a second apart, show their own times on the
		/// executions tab after a restart (File > Disconnect and Connect).
		/// </summary>
		[Fact]
		public void RecoveredFillsOfTwoInstrumentsKeepTheirTimes()
		{
			ProgramStart.Run(() =>
			{
				Instrument.GetObject("TF 12-26").MasterInstrument.PriceLevel = 2000;
				Instrument.GetObject("FDAX 06-27").MasterInstrument.PriceLevel = 24000;
				Account account = ProgramStart.ConnectSimulator().Accounts.FindByName(Connection.SimulationAccountName);
				Dictionary<string, DateTime> times = new Dictionary<string, DateTime>();
				foreach (string name in new string[] { "TF 12-26", "TF 12-26", "FDAX 06-27", "FDAX 06-27" })
				{
					Order order = account.CreateOrder(Instrument.GetObject(name), times.Count % 2 == 0 ? OrderAction.Buy : OrderAction.Sell, OrderType.Market, TimeInForce.Day, 1, 0, 0, string.Empty, string.Empty);
					order.Submit();
					Assert.True(Ui.Until(() => order.OrderState == OrderState.Filled, 10000), name + " filled");
					times[order.OrderId] = account.Executions.Cast<Execution>().Single(execution => execution.OrderId == order.OrderId).Time;
					Ui.Until(() => false, 200);
				}

				ProgramStart.ConnectSimulator();
				UltraGrid executions = Grid("executionGridDisplay", "grdExecution");
				Assert.True(Ui.Until(() => times.Keys.All(Column(executions, "Order ID").Contains)), "executions tab");
				foreach (string orderId in times.Keys)
				{
					DateTime shown = (DateTime) executions.Rows[Column(executions, "Order ID").IndexOf(orderId)].Cells["Time"].Value;
					Assert.True(Math.Abs((shown - times[orderId]).TotalMilliseconds) < 10, orderId + ": " + shown.ToString("HH:mm:ss.fff") + ", filled " + times[orderId].ToString("HH:mm:ss.fff"));
				}
			});
		}

		/// <summary>
		/// A Sim101 position opened on an earlier day (its order and fill stored three days back,
		/// as a start on a later day finds them) is back on the positions tab at Connect, its fill
		/// among the position's executions, and a new buy adds to it.
		/// </summary>
		[Fact]
		public void Sim101PositionOfAnEarlierDayIsRecoveredOnConnect()
		{
			ProgramStart.Run(() =>
			{
				Instrument.GetObject("ZB 12-26").MasterInstrument.PriceLevel = 110;
				Order market = Buy("ZB 12-26", OrderType.Market, 2, 0);
				Assert.True(Ui.Until(() => Convert.ToInt32(Db("select orderstate from nt_order where token = '" + market.Token + "'")) == (int) OrderState.Filled
					&& System.Text.Encoding.Unicode.GetString((byte[]) Db("select userdata from nt_account where id = '" + market.Account.Id + "'")).Contains("<PositionInstrument>ZB 12-26"), 15000), "stored");
				Db("update nt_order set updatetime = updatetime - interval 3 day where token = '" + market.Token + "'");
				Db("update nt_execution set executiontime = executiontime - interval 3 day, ordertime = ordertime - interval 3 day where orderid = '" + market.OrderId + "'");

				Connection connection = ProgramStart.ConnectSimulator();
				UltraGrid positions = Grid("positionGridDisplay", "grdPosition");
				Assert.True(Ui.Until(() => Column(positions, "Instrument").Contains("ZB 12-26")), "positions tab");
				Assert.Equal("2", Column(positions, "Qty")[Column(positions, "Instrument").IndexOf("ZB 12-26")]);
				Assert.Contains(market.OrderId, ((ExecutionCollection) Ui.Field<System.Collections.Hashtable>(connection, "account2PositionExecutions")[Connection.SimulationAccountName]).Cast<Execution>().Select(execution => execution.OrderId));

				Order buy = Buy("ZB 12-26", OrderType.Market, 1, 0);
				Assert.True(Ui.Until(() => buy.OrderState == OrderState.Filled && Column(positions, "Qty")[Column(positions, "Instrument").IndexOf("ZB 12-26")] == "3", 10000), "position after the new buy");
			});
		}

		/// <summary>
		/// Fills from the connection get their entry/exit and running position on the executions
		/// tab and in the database: a buy of 1 enters long 1, a sell of 2 exits and enters short 1.
		/// </summary>
		[Fact]
		public void FillsShowEntryExitAndPosition()
		{
			ProgramStart.Run(() =>
			{
				Order buy = Buy("TF 09-27", OrderType.Market, 1, 0);
				Assert.True(Ui.Until(() => buy.OrderState == OrderState.Filled, 10000), "buy filled");
				Order sell = buy.Account.CreateOrder(buy.Instrument, OrderAction.Sell, OrderType.Market, TimeInForce.Day, 2, 0, 0, string.Empty, string.Empty);
				sell.Submit();
				Assert.True(Ui.Until(() => sell.OrderState == OrderState.Filled, 10000), "sell filled");

				UltraGrid executions = Grid("executionGridDisplay", "grdExecution");
				Func<Order, string> row = order => Ui.Until(() => Column(executions, "Order ID").Contains(order.OrderId))
					? Column(executions, "E/X")[Column(executions, "Order ID").IndexOf(order.OrderId)] + " " + Column(executions, "Position")[Column(executions, "Order ID").IndexOf(order.OrderId)] : "none";
				Assert.Equal("Entry 1L", row(buy));
				Assert.Equal("Exit/Entry 1S", row(sell));
				Assert.Equal(-1, Convert.ToInt32(Db("select pos from nt_execution where orderid = '" + sell.OrderId + "'")));
				Assert.Equal(Convert.ToInt32(Db("select counterid from nt_execution where orderid = '" + buy.OrderId + "'")) + 1, Convert.ToInt32(Db("select counterid from nt_execution where orderid = '" + sell.OrderId + "'")));
			});
		}

		/// <summary>
		/// Sim101's buying power and cash value show on the accounts tab at connect, move with the
		/// realized profit of its fills (buying power twice the cash value) and are there again,
		/// as stored, at the next connect.
		/// </summary>
		[Fact]
		public void Sim101CashValueAndBuyingPowerFollowFillsAndAreKept()
		{
			ProgramStart.Run(() =>
			{
				Order buy = Buy("FDAX 12-27", OrderType.Market, 1, 0);
				Account account = buy.Account;
				UltraGrid accounts = Grid("accountGridDisplay", "grdAccount");
				Func<string, double> value = column => accounts.Rows[Column(accounts, "Account").IndexOf(Connection.SimulationAccountName)].Cells[column].Value as double? ?? double.NaN;
				Assert.True(Ui.Until(() => buy.OrderState == OrderState.Filled && Column(accounts, "Account").Contains(Connection.SimulationAccountName)), "buy filled");
				double cash = value("Cash Value"), realized = account.GetAccountValue(AccountItem.RealizedProfitLoss, Currency.Unknown).Value;
				// set (earlier tests' fills may have taken it below zero)
				Assert.True(cash != 0 && !double.IsNaN(cash), "cash " + cash);
				Assert.Equal(2 * cash, value("Buying Power"));

				Order sell = account.CreateOrder(buy.Instrument, OrderAction.Sell, OrderType.Market, TimeInForce.Day, 1, 0, 0, string.Empty, string.Empty);
				sell.Submit();
				Assert.True(Ui.Until(() => sell.OrderState == OrderState.Filled, 10000), "sell filled");
				cash += account.GetAccountValue(AccountItem.RealizedProfitLoss, Currency.Unknown).Value - realized;
				Assert.Equal(cash, value("Cash Value"), 6);
				Assert.Equal(2 * cash, value("Buying Power"), 6);

				string stored = "<AccountItemType>" + (int) AccountItem.CashValue + "</AccountItemType><Currency>" + (int) Currency.Unknown + "</Currency><Value>" + cash.ToString(System.Globalization.CultureInfo.InvariantCulture) + "</Value>";
				Assert.True(Ui.Until(() => System.Text.Encoding.Unicode.GetString((byte[]) Db("select userdata from nt_account where id = '" + account.Id + "'")).Contains(stored), 15000), "stored");
				ProgramStart.ConnectSimulator();
				Assert.True(Ui.Until(() => Column(accounts, "Account").Contains(Connection.SimulationAccountName) && Math.Abs(value("Cash Value") - cash) < 1e-6, 15000), "kept: " + value("Cash Value") + ", " + cash);
			});
		}

		/// <summary>
		/// A quantity of 0 typed on the orders tab is refused with the tab's message, and the
		/// order keeps its quantity.
		/// </summary>
		[Fact]
		public void ZeroQuantityIsRefused()
		{
			ProgramStart.Run(() =>
			{
				Order order = Buy("ES 09-27", OrderType.Limit, 3, 100);
				Assert.True(Ui.Until(() => order.OrderState == OrderState.Working, 10000), "working");
				Edit(order, "Qty", "0");
				Assert.True(Ui.Until(() => Ui.Messages.Contains("You can't set an order quantity smaller/equal 0.")), string.Join("|", Ui.Messages));
				Assert.Equal(3, order.Quantity);
				Assert.Equal("3", Column(Orders, "Qty")[Column(Orders, "ID").IndexOf(order.OrderId)]);
				order.Cancel();
			});
		}

		/// <summary>
		/// The Limit, Stop and Qty cells of a working order emptied on the orders tab keep their
		/// values, as does the order; a new limit price typed after reaches the order, and a
		/// quantity of 0 is refused with the tab's message.
		/// </summary>
		[Fact]
		public void EmptiedCellsKeepTheirValuesAndLaterEditsReachTheOrder()
		{
			ProgramStart.Run(() =>
			{
				Instrument.GetObject("ES 06-27").MasterInstrument.PriceLevel = 5000;
				Order order = Buy("ES 06-27", OrderType.Limit, 2, 1000);
				Assert.True(Ui.Until(() => order.OrderState == OrderState.Working, 10000), "working");
				int row = Column(Orders, "ID").IndexOf(order.OrderId);
				foreach (string column in new[] { "Limit", "Stop", "Qty" })
					Edit(order, column, string.Empty);
				Assert.Equal("1000 0 2", Column(Orders, "Limit")[row] + " " + Column(Orders, "Stop")[row] + " " + Column(Orders, "Qty")[row]);
				Assert.Equal(1000, order.LimitPrice);

				Edit(order, "Limit", "990");
				Assert.True(Ui.Until(() => order.LimitPrice == 990 && order.OrderState == OrderState.Working, 10000), "changed: " + order.LimitPrice);
				Edit(order, "Qty", "0");
				Assert.True(Ui.Until(() => Ui.Messages.Contains("You can't set an order quantity smaller/equal 0.")), string.Join("|", Ui.Messages));
				order.Cancel();
				Assert.True(Ui.Until(() => order.OrderState == OrderState.Cancelled, 10000), "cancelled");
			});
		}

		/// <summary>
		/// After File > Disconnect and Connect, Sim101 looked up by name among all accounts is the
		/// new connection's, not the first connection's.
		/// </summary>
		[Fact]
		public void ReconnectedSim101IsTheOneFoundByName()
		{
			ProgramStart.Run(() =>
			{
				ProgramStart.ConnectSimulator();
				Connection connection = ProgramStart.ConnectSimulator();
				Assert.Same(connection.Accounts.FindByName(Connection.SimulationAccountName), global::VeltaLia.Cbi.Globals.Accounts.FindByName(Connection.SimulationAccountName));
			});
		}
	}
}
