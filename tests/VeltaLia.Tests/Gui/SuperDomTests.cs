using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using VeltaLia.Cbi;
using Xunit;
using PriceLadder = VeltaLia.Gui.SuperDom.PriceLadder;
using SuperDom = VeltaLia.Gui.SuperDom.SuperDom;

namespace VeltaLia.Tests.Gui
{
	public class SuperDomTests
	{
		/// <summary>
		/// The SuperDOM's ladder shows the simulated feed's bid and ask sizes, and a click in the
		/// buy column of its lowest row, below the market, places a Sim101 buy limit order there.
		/// </summary>
		[Fact]
		public void LadderShowsDepthAndAClickPlacesALimitOrder()
		{
			Ui.Run(() =>
			{
				Connection connection = Ui.ConnectSimulator();
				Account account = connection.Accounts.FindByName(Connection.SimulationAccountName);
				Instrument instrument = Instrument.GetObject("ES 03-27");
				instrument.MasterInstrument.PriceLevel = 5000;
				SuperDom form = new SuperDom();
				form.Show();
				try
				{
					Ui.Field<ComboBox>(Ui.Field<VeltaLia.Gui.EntryParameters>(form, "entryParameters"), "cboAccount").SelectedItem = account;
					form.Instrument = instrument;
					object rows = Ui.Field<object>(Ui.Field<PriceLadder>(form, "priceLadder1"), "priceLadderRows1");
					object[] ladder = Ui.Field<Array>(rows, "displayRows").Cast<object>().ToArray();
					Assert.True(Ui.Until(() => ladder.Count(r => Ui.Field<long>(r, "bidVolume") > 0) >= 1 && ladder.Count(r => Ui.Field<long>(r, "askVolume") > 0) >= 1, 8000), "depth");
					Ui.Capture("superdom");

					object row = ladder.OrderBy(r => Ui.Field<double>(r, "price")).First();
					double price = Ui.Field<double>(row, "price");
					int orders = account.Orders.Count;
					row.GetType().GetMethod("lblBuy_MouseDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(row, new object[] { null, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0) });
					Assert.True(Ui.Until(() => account.Orders.Count > orders), "order: " + string.Join(" / ", Ui.Messages));
					Order order = account.Orders[account.Orders.Count - 1];
					Assert.True(Ui.Until(() => order.OrderState == OrderState.Working), "working " + order.OrderState);
					Assert.Equal(OrderType.Limit, order.OrderType);
					Assert.Equal(OrderAction.Buy, order.OrderAction);
					Assert.Equal(price, order.LimitPrice);
					order.Cancel();
					Assert.True(Ui.Until(() => order.OrderState == OrderState.Cancelled), "cancel");
				}
				finally { form.Close(); }
			});
		}
	}
}
