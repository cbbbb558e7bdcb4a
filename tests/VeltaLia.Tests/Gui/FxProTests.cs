using System.Windows.Forms;
using VeltaLia.Cbi;
using Xunit;
using FXPro = VeltaLia.Gui.FXPro.FXPro;

namespace VeltaLia.Tests.Gui
{
	public class FxProTests
	{
		/// <summary>
		/// FX Pro (which the default licence allows through its Basic Entry feature): BUY with no
		/// instrument chosen gives the window's message; with a currency pair, a market order goes
		/// to Sim101 and fills.
		/// </summary>
		[Fact]
		public void RefusesNoInstrumentThenPlacesAnOrder()
		{
			Ui.Run(() =>
			{
				Instrument instrument = Instrument.GetObject("$EURUSD");
				instrument.MasterInstrument.PriceLevel = 1.16;
				Connection connection = Ui.ConnectSimulator();
				Account account = connection.Accounts.FindByName(Connection.SimulationAccountName);
				FXPro form = new FXPro();
				form.Show();
				try
				{
					Application.DoEvents();
					Button buy = Ui.Field<Button>(form, "btnBuyMarket");
					Assert.Equal("Market", Ui.Field<ComboBox>(form, "cboOrderType").Text);
					buy.PerformClick();
					Assert.Contains("Please select an instrument.", Ui.Messages);

					form.Instrument = instrument;
					Ui.Field<ComboBox>(form.EntryParameters, "cboAccount").SelectedItem = account;
					int orders = account.Orders.Count;
					buy.PerformClick();
					Assert.True(Ui.Until(() => account.Orders.Count > orders), "order: " + string.Join(" / ", Ui.Messages));
					Order order = account.Orders[account.Orders.Count - 1];
					Assert.Same(instrument, order.Instrument);
					Assert.Equal(OrderAction.Buy, order.OrderAction);
					Assert.Equal(OrderType.Market, order.OrderType);
					Assert.True(Ui.Until(() => order.OrderState == OrderState.Filled), "filled " + order.OrderState);
					Assert.InRange(order.AvgFillPrice, 1.1, 1.22);
					Ui.Capture("fxpro");
				}
				finally { form.Close(); }
			});
		}
	}
}
