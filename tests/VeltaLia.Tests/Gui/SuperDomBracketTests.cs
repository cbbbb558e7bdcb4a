/*
 * Runs an end-to-end UI test of ATM brackets: it saves a one-bracket template through the template
 * form, then chooses it as the SuperDOM's exit strategy and places market buys on the simulation
 * account. Each wait uses Ui.Until polls on the database, the market data or order states, and not
 * fixed sleeps. Stop and target prices are checked against each entry's own average fill price.
 * The second entry waits for the ask to leave the first fill, so its exits show they follow their
 * own fill.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using VeltaLia.Cbi;
using VeltaLia.Strategy;
using Xunit;
using PriceLadder = VeltaLia.Gui.SuperDom.PriceLadder;
using SuperDom = VeltaLia.Gui.SuperDom.SuperDom;

namespace VeltaLia.Tests.Gui
{
	public class SuperDomBracketTests
	{
		/// <summary>
		/// An ATM template (one bracket: stop 10 ticks, target 20) saved through the template
		/// form is listed in the SuperDOM; with it chosen, a click on the buy MARKET button places
		/// the entry on Sim101 and, on its fill, the stop and target at the template's distances;
		/// a second entry with it, at another price, takes them from its own fill.
		/// </summary>
		[Fact]
		public void AtmTemplatePlacesStopAndTargetOnTheEntryFill()
		{
			Ui.Run(() =>
			{
				// The random eight-character suffix keeps the template name unique across runs, so
				// the saved-template count below can expect exactly one row.
				string name = "Bracket" + Guid.NewGuid().ToString("N").Substring(0, 8);
				VeltaLia.Gui.TemplateForm template = new VeltaLia.Gui.TemplateForm();
				template.Strategy = new AtmStrategy();
				// The 10 and 20 are the stop and target distances in ticks; the price checks below
				// multiply them by MSFT's 0.01 tick.
				template.Strategy.Brackets.Add(new Bracket(1, 10, 20));
				// the template's row is read first (the lowest id), the ATM strategies run from it
				// and kept under its name after it
				object data = Ui.Field<object>(template.Strategy, "strategyData");
				data.GetType().GetField("id", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(data, new string('0', 32));
				template.Show();
				template.SettingsName = name;
				template.AcceptButton.PerformClick();
				template.Close();
				// Waits up to 8 seconds for the save to reach the nt_strategy table under this
				// name.
				Assert.True(Ui.Until(() => Convert.ToInt32(global::VeltaLia.Db.Globals.Engine.ExecuteScalar("select count(*) from nt_strategy where category = 2 and name = '" + name + "'")) == 1, 8000), "template saved");

				Instrument instrument = Instrument.GetObject("MSFT");
				instrument.MasterInstrument.PriceLevel = 480;
				Connection connection = Ui.ConnectSimulator();
				Account account = connection.Accounts.FindByName(Connection.SimulationAccountName);
				SuperDom form = new SuperDom();
				form.Show();
				try
				{
					VeltaLia.Gui.EntryParameters entry = Ui.Field<VeltaLia.Gui.EntryParameters>(form, "entryParameters");
					Ui.Field<ComboBox>(entry, "cboAccount").SelectedItem = account;
					form.Instrument = instrument;
					ComboBox exit = Ui.Field<ComboBox>(entry, "cboExitStrategy");
					// The exit combo lists templates by name, so selecting the string picks the
					// template just saved.
					exit.SelectedItem = name;
					Assert.Equal(name, exit.Text);

					PriceLadder ladder = Ui.Field<PriceLadder>(form, "priceLadder1");
					// The buy click needs a live ask; without market data the market entry would
					// have no price to fill at.
					Assert.True(Ui.Until(() => Ui.Field<VeltaLia.Data.MarketData>(ladder, "marketData") != null && Ui.Field<VeltaLia.Data.MarketData>(ladder, "marketData").Ask != null, 8000), "market data");
					Label buy = Ui.Field<Label>(Ui.Field<object>(ladder, "priceLadderRows1"), "lblBuyMarket");
					// Calls the private mouse-down handler with a left single click on the buy
					// MARKET label, as a real click on it would.
					typeof(PriceLadder).GetMethod("lblQuickButtons_MouseDown", BindingFlags.NonPublic | BindingFlags.Instance)
						.Invoke(ladder, new object[] { buy, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0) });

					AtmStrategy atm = null;
					// The failure message joins Ui.Messages so that a rejected entry reports why.
					Assert.True(Ui.Until(() => (atm = ladder.Strategy) != null && atm.Orders.Count > 0 && atm.Orders[0].OrderState == OrderState.Filled, 8000), "entry: " + string.Join(" / ", Ui.Messages));
					Order filled = atm.Orders[0];
					Assert.Equal(OrderType.Market, filled.OrderType);
					Assert.Same(account, filled.Account);
					Assert.True(Ui.Until(() => atm.ExitOrders.Count == 2 && atm.ExitOrders[0].OrderState == OrderState.Working && atm.ExitOrders[1].OrderState == OrderState.Working, 8000), "exits " + atm.ExitOrders.Count);

					Order stop = atm.GetStopOrders(0)[0];
					Order target = atm.GetTargetOrders(0)[0];
					Assert.Equal(OrderAction.Sell, stop.OrderAction);
					// For a long entry filled at 480.00, the sell stop sits at 479.90 and the
					// target at 480.20; six decimal places absorb double rounding.
					Assert.Equal(filled.AvgFillPrice - 10 * 0.01, stop.StopPrice, 6);
					Assert.Equal(filled.AvgFillPrice + 20 * 0.01, target.LimitPrice, 6);
					Assert.True(Ui.Until(() => Convert.ToInt32(global::VeltaLia.Db.Globals.Engine.ExecuteScalar("select count(*) from nt_strategy where id = '" + atm.Id + "' and account = '" + account.Id + "'")) == 1, 8000), "strategy kept on Sim101");
					// Closing the strategy cancels both exit orders, which the next wait checks.
					atm.CloseStrategy();
					Assert.True(Ui.Until(() => stop.OrderState == OrderState.Cancelled && target.OrderState == OrderState.Cancelled), "closed");

					// the second entry, once the market has left the first one's fill
					Assert.True(Ui.Until(() => Ui.Field<VeltaLia.Data.MarketData>(ladder, "marketData").Ask.Price != filled.AvgFillPrice, 20000), "market moved");
					typeof(PriceLadder).GetMethod("lblQuickButtons_MouseDown", BindingFlags.NonPublic | BindingFlags.Instance)
						.Invoke(ladder, new object[] { buy, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0) });
					AtmStrategy second = null;
					// second != atm makes sure the ladder holds a new strategy, not the one just
					// closed.
					Assert.True(Ui.Until(() => (second = ladder.Strategy) != atm && second != null && second.GetStopOrders(0).Count == 1 && second.GetTargetOrders(0).Count == 1, 8000), "second entry: " + string.Join(" / ", Ui.Messages));
					stop = second.GetStopOrders(0)[0];
					target = second.GetTargetOrders(0)[0];
					// Closing before the price checks cancels the orders even when an assertion
					// below fails.
					second.CloseStrategy();
					Assert.Equal(second.Orders[0].AvgFillPrice - 10 * 0.01, stop.StopPrice, 6);
					Assert.Equal(second.Orders[0].AvgFillPrice + 20 * 0.01, target.LimitPrice, 6);
					Assert.True(Ui.Until(() => stop.OrderState == OrderState.Cancelled && target.OrderState == OrderState.Cancelled), "second closed");
				}
				finally { form.Close(); }
			});
		}
	}
}
