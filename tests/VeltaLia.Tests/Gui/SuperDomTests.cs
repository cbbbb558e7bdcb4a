using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using VeltaLia.Cbi;
using VeltaLia.Gui;
using VeltaLia.Tests.Start;
using Xunit;
using BasicEntry = VeltaLia.Gui.BasicEntry.BasicEntry;
using PriceLadder = VeltaLia.Gui.SuperDom.PriceLadder;
using SuperDom = VeltaLia.Gui.SuperDom.SuperDom;

namespace VeltaLia.Tests.Gui
{
	public class SuperDomTests
	{
		private static object[] Rows(SuperDom form)
		{
			object rows = Ui.Field<object>(Ui.Field<PriceLadder>(form, "priceLadder1"), "priceLadderRows1");
			return Ui.Field<Array>(rows, "displayRows").Cast<object>().ToArray();
		}

		private static object Row(SuperDom form, double price)
		{
			return Rows(form).First(r => Math.Abs(Ui.Field<double>(r, "price") - price) < 1e-6);
		}

		/// <summary>A click (left unless told) in the buy column of a row, or on its buy cancel label ("lblCancel_Click").</summary>
		private static void Click(object row, string handler, MouseButtons button = MouseButtons.Left)
		{
			MethodInfo method = row.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance);
			object sender = handler == "lblCancel_Click" ? Ui.Field<Label>(row, "lblBuyCancel") : null;
			method.Invoke(row, new object[] { sender, new MouseEventArgs(button, 1, 0, 0, 0) });
		}

		private static SuperDom Open(Account account, string instrumentName, double priceLevel)
		{
			Instrument instrument = Instrument.GetObject(instrumentName);
			instrument.MasterInstrument.PriceLevel = priceLevel;
			SuperDom form = new SuperDom();
			form.Show();
			Ui.Field<ComboBox>(Ui.Field<VeltaLia.Gui.EntryParameters>(form, "entryParameters"), "cboAccount").SelectedItem = account;
			form.Instrument = instrument;
			return form;
		}

		/// <summary>
		/// The SuperDOM's ladder shows the simulated feed's depth of a stock (the ladder takes depth
		/// for stocks only: the inside and four levels on each side); a click in the buy column of a row below the market places a Sim101 buy
		/// limit order there, a click on it then on a lower row moves it there, and the row's
		/// cancel label cancels it.
		/// </summary>
		[Fact]
		public void LadderShowsDepthAndClicksPlaceMoveAndCancelALimitOrder()
		{
			Ui.Run(() =>
			{
				Instrument.GetObject("MSFT").MasterInstrument.PriceLevel = 480;
				Connection connection = Ui.ConnectSimulator();
				Account account = connection.Accounts.FindByName(Connection.SimulationAccountName);
				SuperDom form = Open(account, "MSFT", 480);
				try
				{
					Assert.True(Ui.Until(() => Rows(form).Count(r => Ui.Field<long>(r, "bidVolume") > 0) >= 5 && Rows(form).Count(r => Ui.Field<long>(r, "askVolume") > 0) >= 5, 8000),
						"depth " + (Ui.Field<VeltaLia.Data.MarketDepth>(Ui.Field<PriceLadder>(form, "priceLadder1"), "marketDepth") == null ? "none " : Ui.Field<VeltaLia.Data.MarketDepth>(Ui.Field<PriceLadder>(form, "priceLadder1"), "marketDepth").Ask.Count + " ") + Rows(form).Count(r => Ui.Field<long>(r, "bidVolume") > 0) + "/" + Rows(form).Count(r => Ui.Field<long>(r, "askVolume") > 0));
					Ui.Capture("superdom");

					double[] prices = Rows(form).Select(r => Ui.Field<double>(r, "price")).OrderBy(p => p).ToArray();
					double price = prices[1], lower = prices[0];
					int orders = account.Orders.Count;
					Click(Row(form, price), "lblBuy_MouseDown");
					Assert.True(Ui.Until(() => account.Orders.Count > orders), "order: " + string.Join(" / ", Ui.Messages));
					Order order = account.Orders[account.Orders.Count - 1];
					Assert.True(Ui.Until(() => order.OrderState == OrderState.Working), "working " + order.OrderState);
					Assert.Equal(OrderType.Limit, order.OrderType);
					Assert.Equal(OrderAction.Buy, order.OrderAction);
					Assert.Equal(price, order.LimitPrice, 6);

					Assert.True(Ui.Until(() => Ui.Field<OrderCollection>(Row(form, price), "orderCollection").Contains(order)), "order on its row");
					Click(Row(form, price), "lblBuy_MouseDown");
					Click(Row(form, lower), "lblBuy_MouseDown");
					Assert.True(Ui.Until(() => Math.Abs(order.LimitPrice - lower) < 1e-6 && order.OrderState == OrderState.Working), "moved " + order.LimitPrice + " " + order.OrderState);
					Assert.Equal(orders + 1, account.Orders.Count);

					Assert.True(Ui.Until(() => Ui.Field<OrderCollection>(Row(form, lower), "orderCollection").Contains(order)), "order on its new row");
					Click(Row(form, lower), "lblCancel_Click");
					Assert.True(Ui.Until(() => order.OrderState == OrderState.Cancelled), "cancel " + order.OrderState);
				}
				finally { form.Close(); }
			});
		}

		/// <summary>
		/// A middle click in the buy column of a row above the market asks for the stop limit's
		/// offset (none is set); 2 typed and OK clicked place a Sim101 buy stop limit with its stop
		/// at the row's price and its limit 2 ticks above.
		/// </summary>
		[Fact]
		public void MiddleClickPlacesAStopLimitAtTheOffsetTyped()
		{
			ProgramStart.Run(() =>
			{
				Instrument.GetObject("FDAX 12-26").MasterInstrument.PriceLevel = 24000;
				Account account = ProgramStart.ConnectSimulator().Accounts.FindByName(Connection.SimulationAccountName);
				SuperDom form = Open(account, "FDAX 12-26", 24000);
				try
				{
					Assert.True(Ui.Until(() => Rows(form).All(r => Ui.Field<double>(r, "price") > 0), 8000), "prices");
					double price = Rows(form).Max(r => Ui.Field<double>(r, "price"));
					Click(Row(form, price), "lblBuy_MouseDown", MouseButtons.Middle);
					QuantitySelector offset = Ui.Field<PriceLadder>(form, "priceLadder1").QuantitySelector;
					Assert.True(offset.Visible, "offset prompt");
					Ui.Field<QuantityUpDown>(offset, "nudQuantity").Text = "2";
					// the mouse on OK takes the focus from the box first
					Ui.Field<Button>(offset, "btnOk").Focus();
					Ui.Field<Button>(offset, "btnOk").PerformClick();

					Order order = null;
					Assert.True(Ui.Until(() => (order = account.Orders.Cast<Order>().LastOrDefault(o => o.Instrument == form.Instrument && o.OrderType == OrderType.StopLimit && !o.TerminatedState)) != null), "stop limit: " + string.Join(" / ", Ui.Messages));
					Assert.Equal(OrderAction.Buy, order.OrderAction);
					Assert.Equal(price, order.StopPrice, 6);
					Assert.Equal(price + 2 * 0.5, order.LimitPrice, 6);
					order.Cancel();
					Assert.True(Ui.Until(() => order.OrderState == OrderState.Cancelled), "cancel " + order.OrderState);
				}
				finally { form.Close(); }
			});
		}

		/// <summary>
		/// The SuperDOM and Basic Entry take the instrument picked from the list of their context
		/// menu's Instruments... (the instrument selector).
		/// </summary>
		[Fact]
		public void InstrumentsMenuPicksTheInstrument()
		{
			ControlCenterForm started = ProgramStart.ControlCenter;
			TestEnvironment.OnUiThread(delegate
			{
				foreach (Form form in new Form[] { new SuperDom(), new BasicEntry() })
					try
					{
						form.Show();
						Instrument picked = null;
						// the dialog's list of the default instruments: the last one, then OK
						form.BeginInvoke(new MethodInvoker(delegate
						{
							Form dialog = Application.OpenForms.Cast<Form>().Single(f => f.Text == "Select Instrument");
							ComboBox list = Ui.Field<ComboBox>(dialog.Controls.OfType<InstrumentSelector>().Single(), "cbxInstrumentList");
							list.SelectedItem = picked = list.Items.Cast<Instrument>().Last();
							((Button) dialog.AcceptButton).PerformClick();
						}));
						form.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == "Instruments...").PerformClick();
						Assert.NotNull(picked);
						Assert.Same(picked, ((global::VeltaLia.Gui.Chart.IInstrumentProvider) form).Instrument);
					}
					finally { form.Close(); }
			});
		}

		/// <summary>
		/// With two SuperDOMs on Sim101, a strategy added to the account's strategies on the
		/// program's thread reaches both ladders: each waits for the orders of a simulated stop that
		/// has none yet.
		/// </summary>
		[Fact]
		public void StrategyAddedReachesEverySuperDomOfTheAccount()
		{
			Ui.Run(() =>
			{
				Account account = Ui.ConnectSimulator().Accounts.FindByName(Connection.SimulationAccountName);
				SuperDom es = Open(account, "ES 03-27", 5000), nq = Open(account, "NQ 03-27", 20000);
				VeltaLia.Strategy.SimulatedStop stop = new VeltaLia.Strategy.SimulatedStop();
				try
				{
					account.Strategies.Add(stop);
					Delegate waiting = Ui.Field<Delegate>(stop.Orders, "insertComplete");
					Assert.Equal(2, waiting == null ? 0 : waiting.GetInvocationList().Length);
				}
				finally { if (account.Strategies.Contains(stop)) account.Strategies.Remove(stop); es.Close(); nq.Close(); }
			});
		}
	}
}
