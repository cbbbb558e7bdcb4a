using System.Windows.Forms;
using VeltaLia.Cbi;
using Xunit;
using BasicEntry = VeltaLia.Gui.BasicEntry.BasicEntry;

namespace VeltaLia.Tests.Gui
{
	public class BasicEntryTests
	{
		/// <summary>
		/// Basic Entry (which the default licence allows): Buy with no instrument chosen gives the
		/// window's message; with an instrument, a market order goes to Sim101 and fills.
		/// </summary>
		[Fact]
		public void RefusesNoInstrumentThenPlacesAnOrder()
		{
			Ui.Run(() =>
			{
				Connection connection = Ui.ConnectSimulator();
				Account account = connection.Accounts.FindByName(Connection.SimulationAccountName);
				BasicEntry form = new BasicEntry();
				form.Show();
				Application.DoEvents();
				Button buy = Ui.Field<Button>(form, "btnBuy");
				buy.PerformClick();
				Assert.Contains("Please select an instrument.", Ui.Messages);

				Instrument instrument = Instrument.GetObject("FDAX 03-27");
				instrument.MasterInstrument.PriceLevel = 24000;
				form.Instrument = instrument;
				Ui.Field<ComboBox>(form.EntryParameters, "cboAccount").SelectedItem = account;
				int orders = account.Orders.Count;
				buy.PerformClick();
				Assert.True(Ui.Until(() => account.Orders.Count > orders), "order: " + string.Join(" / ", Ui.Messages));
				Order order = account.Orders[account.Orders.Count - 1];
				Assert.Same(instrument, order.Instrument);
				Assert.True(Ui.Until(() => order.OrderState == OrderState.Filled), "filled " + order.OrderState);
				form.Close();
			});
		}
	}
}
