using System.Windows.Forms;
using VeltaLia.Cbi;
using VeltaLia.Gui;
using VeltaLia.Tests.Start;
using Xunit;

namespace VeltaLia.Tests.Gui
{
	public class OrderEntryPanelTests
	{
		/// <summary>
		/// The Control Center's order entry: the price boxes follow the instrument's tick size and
		/// round a typed price to a tick; Buy sends the quantity and price boxes' values to Sim101
		/// after the confirmation.
		/// </summary>
		[Fact]
		public void QuantityAndPriceControlsMakeTheOrder()
		{
			Ui.Run(() =>
			{
				Form form = new Form { Width = 800, Height = 300 };
				OrderEntryPanel panel = new OrderEntryPanel { Dock = DockStyle.Fill };
				form.Controls.Add(panel);
				form.Show();
				Application.DoEvents();
				Instrument instrument = Instrument.GetObject("ZB 03-27");
				instrument.MasterInstrument.PriceLevel = 110;
				Connection connection = Ui.ConnectSimulator();
				Account account = connection.Accounts.FindByName(Connection.SimulationAccountName);
				ComboBox accounts = Ui.Field<ComboBox>(panel, "cboAccount");
				Assert.True(Ui.Until(() => accounts.Items.Contains(account)), "accounts");
				accounts.SelectedItem = account;

				panel.Instrument = instrument;
				PriceUpDown limit = Ui.Field<PriceUpDown>(panel, "nudLimitPrice");
				Assert.Equal(0.03125m, limit.Increment);
				Ui.Field<ComboBox>(panel, "cboOrderType").SelectedItem = OrderType.Limit;
				Ui.Field<QuantityUpDown>(panel, "nudQty").Value = 3;
				limit.Focus();
				limit.Text = "100.04";
				Ui.Field<Button>(panel, "btnBuy").Focus();
				Application.DoEvents();
				Assert.Equal(100.03125m, limit.Value);

				Ui.Field<Button>(panel, "btnBuy").PerformClick();
				Order order = null;
				Assert.True(Ui.Until(() => (order = Last(account, instrument)) != null && order.OrderState == OrderState.Working), "order");
				Assert.Equal(3, order.Quantity);
				Assert.Equal(100.03125, order.LimitPrice);
				Assert.Equal(OrderAction.Buy, order.OrderAction);
				order.Cancel();
				Assert.True(Ui.Until(() => order.OrderState == OrderState.Cancelled), "cancel");
				form.Close();
			});
		}

		/// <summary>
		/// The Control Center's order entry: its Qty field emptied and left for another control
		/// goes back to a valid quantity, and the program stays open.
		/// </summary>
		[Fact]
		public void EmptiedQuantityGoesBackToAValidQuantity()
		{
			ProgramStart.Run(() =>
			{
				Ui.Field<TabControl>(ProgramStart.ControlCenter, "tabControl").SelectedIndex = 0;	// the order entry shows on the orders tab
				OrderEntryPanel entry = Ui.Field<OrderEntryPanel>(ProgramStart.ControlCenter, "orderEntryPanel");
				QuantityUpDown quantity = Ui.Field<QuantityUpDown>(entry, "nudQty");
				quantity.Focus();
				quantity.Text = string.Empty;
				Ui.Field<ComboBox>(entry, "cboOrderType").Focus();
				Application.DoEvents();
				Assert.Equal(quantity.Minimum, quantity.Value);
				Assert.Equal(quantity.Minimum.ToString(), quantity.Text);
				Assert.True(ProgramStart.ControlCenter.Visible && !ProgramStart.ControlCenter.IsDisposed, "the Control Center closed");
			});
		}

		private static Order Last(Account account, Instrument instrument)
		{
			Order last = null;
			lock (account.Orders)
				foreach (Order order in account.Orders)
					if (order.Instrument == instrument)
						last = order;
			return last;
		}
	}
}
