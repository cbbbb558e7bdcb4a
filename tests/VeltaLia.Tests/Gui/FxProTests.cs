using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Infragistics.Win.UltraWinGrid;
using VeltaLia.Cbi;
using VeltaLia.Gui.Grid;
using VeltaLia.Strategy;
using VeltaLia.Tests.Start;
using Xunit;
using FXPro = VeltaLia.Gui.FXPro.FXPro;
using Level2Control = VeltaLia.Gui.Level2.Level2Control;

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

		/// <summary>
		/// A $EURUSD position bought from FX Pro (opened from the Control Center's menu): its
		/// P/L on the Positions tab and in FX Pro is the price move from its average price times
		/// its units, in dollars, and once closed Sim101's realized P/L moves by that amount.
		/// </summary>
		[Fact]
		public void CurrencyProfitLossIsThePriceMoveTimesTheUnits()
		{
			ProgramStart.Run(() =>
			{
				// priced before the connect (Sim101's kept positions start their prices there), as
				// the other test prices it; that test's position may be there: the average and the
				// quantity are the position's
				Instrument instrument = Instrument.GetObject("$EURUSD");
				instrument.MasterInstrument.PriceLevel = 1.16;
				Account account = ProgramStart.ConnectSimulator().Accounts.FindByName(Connection.SimulationAccountName);
				ProgramStart.Click("File", "New", "FX Pro");
				FXPro form = null;
				foreach (Form open in Application.OpenForms)
					form = open as FXPro ?? form;
				try
				{
					form.Instrument = instrument;
					Ui.Field<ComboBox>(form.EntryParameters, "cboAccount").SelectedItem = account;
					form.PerformanceUnit = PerformanceUnit.Currency;
					Ui.Field<global::VeltaLia.Gui.QuantityUpDown>(form, "nudQuantity").Value = 100000;
					Ui.Field<Button>(form, "btnBuyMarket").PerformClick();
					Position position = null;
					Assert.True(Ui.Until(() => (position = account.Positions.FindByInstrument(instrument)) != null && position.MarketPosition == MarketPosition.Long && position.Quantity >= 100000, 10000), "position");

					Ui.Field<TabControl>(ProgramStart.ControlCenter, "tabControl").SelectedIndex = 3;	// the Positions tab
					global::VeltaLia.Data.MarketData data = account.Connection.MarketDataStreams[instrument];
					UltraGrid positions = Ui.Field<NTGrid2>(Ui.Field<UserControl>(ProgramStart.ControlCenter, "positionGridDisplay"), "grdPosition");
					Func<double> open = () => (data.Bid.Price - position.AvgPrice) * position.Quantity;
					Func<object> cell = () => { for (int i = 0; i < positions.Rows.Count; i++) if (string.Concat(positions.Rows[i].Cells["Instrument"].Value) == instrument.FullName) return positions.Rows[i].Cells["PnL"].Value; return null; };
					Assert.True(Ui.Until(() => data.Bid != null && cell() is double && Math.Abs((double) cell() - open()) < 1e-6, 10000), "Positions tab " + cell() + ", expected " + (data.Bid == null ? 0 : open()));
					Label label = Ui.Field<Label>(form, "lblProfitLoss");
					Assert.True(Ui.Until(() => label.Text == global::VeltaLia.Gui.Globals.FormatCurrency(open(), Currency.UsDollar), 10000), "FX Pro " + label.Text + ", expected " + open());

					double realized = account.GetAccountValue(AccountItem.RealizedProfitLoss, Currency.Unknown).Value, average = position.AvgPrice;
					int quantity = position.Quantity, orders = account.Orders.Count;
					position.Close();
					Assert.True(Ui.Until(() => account.Orders.Count > orders && account.Orders[account.Orders.Count - 1].OrderState == OrderState.Filled && account.Positions.FindByInstrument(instrument) == null, 10000), "closed");
					double expected = (account.Orders[account.Orders.Count - 1].AvgFillPrice - average) * quantity;
					Assert.True(Ui.Until(() => Math.Abs(account.GetAccountValue(AccountItem.RealizedProfitLoss, Currency.Unknown).Value - realized - expected) < 1e-6),
						"realized " + (account.GetAccountValue(AccountItem.RealizedProfitLoss, Currency.Unknown).Value - realized) + ", expected " + expected);
				}
				finally { form.Close(); }
			});
		}

		/// <summary>
		/// FX Pro's Qty box of a currency pair (opened from the Control Center's menu), emptied and
		/// left, shows the quantity that an order from it takes.
		/// </summary>
		[Fact]
		public void EmptiedCurrencyQuantityShowsWhatAnOrderTakes()
		{
			ProgramStart.Run(() =>
			{
				Account account = ProgramStart.ConnectSimulator().Accounts.FindByName(Connection.SimulationAccountName);
				ProgramStart.Click("File", "New", "FX Pro");
				FXPro form = null;
				foreach (Form open in Application.OpenForms)
					form = open as FXPro ?? form;
				try
				{
					Ui.Field<ComboBox>(form.EntryParameters, "cboAccount").SelectedItem = account;
					form.Instrument = Instrument.GetObject("$USDJPY");
					global::VeltaLia.Gui.QuantityUpDown quantity = Ui.Field<global::VeltaLia.Gui.QuantityUpDown>(form, "nudQuantity");
					quantity.Focus();
					quantity.Controls.OfType<TextBox>().Single().Text = string.Empty;
					Ui.Field<ComboBox>(form, "cboOrderType").Focus();
					Assert.Equal(global::VeltaLia.Gui.Globals.FormatQuantity((int) quantity.Value, false), quantity.Text);
				}
				finally { form.Close(); }
			});
		}

		/// <summary>
		/// FX Pro restored from its saved workspace element before it is shown, as a workspace
		/// opens it, shows its depth columns as wide as they were saved.
		/// </summary>
		[Fact]
		public void RestoredDepthColumnsKeepTheirWidths()
		{
			Ui.Run(() =>
			{
				string[] names = { "splAsk1", "splAsk2", "splAsk3", "splBid1", "splBid2", "splBid3" };
				Func<FXPro, int[]> widths = fxPro => names.Select(name => Ui.Field<SplitContainer>(Ui.Field<Level2Control>(fxPro, "level2Control"), name).SplitterDistance).ToArray();
				XmlDocument document = new XmlDocument();
				XmlElement element = document.CreateElement("FXPro");
				FXPro form = new FXPro();
				form.Show();
				Application.DoEvents();
				Ui.Field<SplitContainer>(Ui.Field<Level2Control>(form, "level2Control"), "splAsk2").SplitterDistance = 60;
				int[] saved = widths(form);
				form.Save(document, element);
				form.Close();

				form = new FXPro();
				try
				{
					form.Restore(document, element);
					form.Show();
					Application.DoEvents();
					Assert.Equal(saved, widths(form));
				}
				finally { form.Close(); }
			});
		}
	}
}
