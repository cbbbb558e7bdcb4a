using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Infragistics.Win.UltraWinGrid;
using VeltaLia.Cbi;
using VeltaLia.Gui;
using VeltaLia.Gui.Grid;
using VeltaLia.Strategy;
using VeltaLia.Tests.Start;
using Xunit;
using Globals = VeltaLia.Cbi.Globals;

namespace VeltaLia.Tests.Gui
{
	public class GridDisplayTests
	{
		/// <summary>The values of a grid's column, one a row.</summary>
		private static List<string> Column(UserControl display, string grid, string column)
		{
			List<string> values = new List<string>();
			UltraGrid ultraGrid = Ui.Field<NTGrid2>(display, grid);
			for (int i = 0; i < ultraGrid.Rows.Count; i++)
				values.Add(string.Concat(ultraGrid.Rows[i].Cells[column].Value));
			return values;
		}

		private static IEnumerable<NTGrid2> Grids(Control control)
		{
			foreach (Control child in control.Controls)
				foreach (NTGrid2 grid in child is NTGrid2 ? new[] { (NTGrid2) child } : Grids(child))
					yield return grid;
		}

		/// <summary>
		/// The Control Center on its Accounts tab and the Strategy Analyzer (File > New), widened,
		/// narrowed to a sliver and sized back: every grid takes the widths it computes, and its
		/// column ratios (which the workspace saves) stay as they were.
		/// </summary>
		[Fact]
		public void ResizedWindowsKeepTheirGridsColumnRatios()
		{
			ProgramStart.Run(() =>
			{
				Form controlCenter = ProgramStart.ControlCenter;
				TabControl tabs = Ui.Field<TabControl>(controlCenter, "tabControl");
				int tab = tabs.SelectedIndex;
				tabs.SelectedIndex = 4;
				// the analyzer lists the strategy scripts' folder, which a real start fills with its templates
				Directory.CreateDirectory(TestEnvironment.UserDataDir + "bin/Custom/Strategy");
				ProgramStart.Click("File", "New", "Strategy Analyzer");
				Form analyzer = Application.OpenForms.OfType<StrategyAnalyzer>().Last();
				try
				{
					foreach (Form form in new[] { controlCenter, analyzer })
					{
						Size size = form.Size;
						Dictionary<NTGrid2, double[]> ratios = Grids(form).ToDictionary(g => g, g => g.ColumnRatios.Cast<double>().ToArray());
						Assert.NotEmpty(ratios.Values.Where(r => r.Length > 0));
						foreach (int width in new[] { size.Width + 400, 300, 80, size.Width })
						{
							form.Width = width;
							Application.DoEvents();
						}
						foreach (KeyValuePair<NTGrid2, double[]> grid in ratios)
							Assert.Equal(grid.Value, grid.Key.ColumnRatios.Cast<double>().ToArray());
					}
				}
				finally
				{
					analyzer.Close();
					tabs.SelectedIndex = tab;
				}
			});
		}

		/// <summary>
		/// The Control Center's tabs: the simulated feed connects, Sim101 shows on the accounts tab,
		/// and a market order on it shows on the orders tab until filled, then its execution and
		/// the position it opens.
		/// </summary>
		[Fact]
		public void ShowOrdersExecutionsPositionsAndAccountsAsTheyChange()
		{
			Ui.Run(() =>
			{
				Form form = new Form();
				OrderGridDisplay orders = new OrderGridDisplay();
				ExecutionGridDisplay executions = new ExecutionGridDisplay();
				PositionGridDisplay positions = new PositionGridDisplay();
				AccountGridDisplay accounts = new AccountGridDisplay();
				TabControl tabs = new TabControl { Dock = DockStyle.Fill };
				foreach (UserControl display in new UserControl[] { orders, executions, positions, accounts })
				{
					TabPage page = new TabPage(display.GetType().Name);
					display.Dock = DockStyle.Fill;
					page.Controls.Add(display);
					tabs.TabPages.Add(page);
				}
				form.Controls.Add(tabs);
				form.Show();
				Application.DoEvents();

				// an instrument of its own: Sim101's positions are kept from one connect to the next
				Instrument instrument = Instrument.GetObject("TF 12-26");
				instrument.MasterInstrument.PriceLevel = 2000;
				Connection connection = Ui.ConnectSimulator();
				Assert.True(Ui.Until(() => Column(accounts, "grdAccount", "Account").Contains(Connection.SimulationAccountName)), "accounts");

				Account account = connection.Accounts.FindByName(Connection.SimulationAccountName);
				Order order = account.CreateOrder(instrument, OrderAction.Buy, OrderType.Market, TimeInForce.Day, 2, 0, 0, string.Empty, string.Empty);
				order.Submit();
				Assert.True(Ui.Until(() => Column(orders, "grdOrders", "ID").Contains(order.OrderId)), "orders");
				Assert.True(Ui.Until(() => order.OrderState == OrderState.Filled && Column(orders, "grdOrders", "State").Contains("Filled")), "filled");
				Assert.True(Ui.Until(() => Column(executions, "grdExecution", "Order ID").Contains(order.OrderId)), "executions");
				Assert.True(Ui.Until(() => Column(positions, "grdPosition", "Instrument").Contains(instrument.FullName)), "positions");
				int row = Column(positions, "grdPosition", "Instrument").IndexOf(instrument.FullName);
				Assert.Equal("2", Column(positions, "grdPosition", "Qty")[row]);
				form.Close();
			});
		}
	}
}
