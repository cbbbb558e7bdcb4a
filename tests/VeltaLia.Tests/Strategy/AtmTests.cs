using System;
using System.Linq;
using System.Windows.Forms;
using VeltaLia.Cbi;
using VeltaLia.Gui;
using VeltaLia.Gui.SuperDom;
using VeltaLia.Strategy;
using VeltaLia.Tests.Core;
using VeltaLia.Tests.Gui;
using VeltaLia.Tests.Start;
using Xunit;
using BasicEntry = VeltaLia.Gui.BasicEntry.BasicEntry;

namespace VeltaLia.Tests.Strategy
{
	/// <summary>
	/// ATM strategies and their stop strategies on the simulated feed's Sim101 account.
	/// </summary>
	public class AtmTests
	{
		[Fact]
		public void AtmStrategyPlacesItsStopAndTargetOnTheEntryFill()
		{
			Connection connection	= SimulationTests.Connect();
			Account account			= connection.Accounts.FindByName(Connection.SimulationAccountName);
			Instrument instrument	= SimulationTests.Instrument("NQ 06-27", 20000);
			AtmStrategy atm			= new AtmStrategy();
			Order entry				= null;
			// OrderTests leaves Sim101 long NQ 06-27: the close brings the position back to where it was
			Func<int> position		= () => { Position p = account.Positions.FindByInstrument(instrument); return p == null ? 0 : p.MarketPosition == MarketPosition.Short ? -p.Quantity : p.Quantity; };
			int before				= position();
			TestEnvironment.OnUiThread(delegate
			{
				atm.Account		= account;
				atm.Instrument	= instrument;
				atm.Brackets.Add(new Bracket(1, 8, 16));
				entry = account.CreateOrder(instrument, OrderAction.Buy, OrderType.Market, TimeInForce.Day, 1, 0, 0, string.Empty, "Entry");
				atm.Orders.Add(entry);
				atm.Running = true;
			});
			Assert.True(TestEnvironment.WaitFor(() => entry.OrderState == OrderState.Filled), "entry " + entry.OrderState);
			Assert.True(TestEnvironment.WaitFor(() => atm.ExitOrders.Count == 2 && atm.ExitOrders[0].OrderState == OrderState.Working && atm.ExitOrders[1].OrderState == OrderState.Working), "exits " + atm.ExitOrders.Count + ", running " + atm.Running);

			Order stop		= atm.GetStopOrders(0)[0];
			Order target	= atm.GetTargetOrders(0)[0];
			Assert.Equal(OrderAction.Sell, stop.OrderAction);
			Assert.Equal(entry.AvgFillPrice - 8 * 0.25, stop.StopPrice, 6);
			Assert.Equal(entry.AvgFillPrice + 16 * 0.25, target.LimitPrice, 6);
			Assert.Equal(stop.Oco, target.Oco);

			// the job thread keeps the running strategy with its orders
			Assert.True(TestEnvironment.WaitFor(() => Convert.ToInt32(global::VeltaLia.Db.Globals.Engine.ExecuteScalar("select count(*) from nt_strategy2order where strategy = '" + atm.Id + "'")) == 3), "strategy orders in the database");
			Assert.Equal(1, Convert.ToInt32(global::VeltaLia.Db.Globals.Engine.ExecuteScalar("select running from nt_strategy where id = '" + atm.Id + "'")));

			TestEnvironment.OnUiThread(delegate { atm.CloseStrategy(); });
			Assert.True(TestEnvironment.WaitFor(() => stop.OrderState == OrderState.Cancelled && target.OrderState == OrderState.Cancelled), "after close " + stop.OrderState + " " + target.OrderState);
			// closed before the next test reconnects (OrderTests buys NQ 06-27 from where it was)
			Assert.True(TestEnvironment.WaitFor(() => position() == before), "position after close " + position() + ", before " + before);
		}

		/// <summary>
		/// Basic Entry's "&lt;Custom&gt;" ATM strategy opens the stop strategy form; the template saved
		/// from its context menu (stop loss 8 ticks and target 16 typed in) is listed and selected,
		/// and a Buy with it places that bracket on the fill.
		/// </summary>
		[Fact]
		public void TemplateSavedFromTheStopStrategyFormIsListedAndPlacesItsBracket()
		{
			ControlCenterForm started = ProgramStart.ControlCenter;
			string name = "ATM " + Guid.NewGuid().ToString("N").Substring(0, 6);
			TestEnvironment.OnUiThread(delegate
			{
				// an instrument the chart tests (ES 03-27 at 5000) don't chart: Sim101 keeps this test's fills
				Instrument es = SimulationTests.Instrument("ES 12-26", 5000);
				Account account = ProgramStart.ConnectSimulator().Accounts.FindByName(Connection.SimulationAccountName);
				BasicEntry form = new BasicEntry();
				form.Show();
				form.Instrument = es;
				Ui.Field<ComboBox>(form.EntryParameters, "cboAccount").SelectedItem = account;
				bool saved = false;
				Timer timer = new Timer { Interval = 100 };
				timer.Tick += delegate
				{
					foreach (Form open in Application.OpenForms.Cast<Form>().ToList())
						if (open is StopStrategyForm && open.Visible && !saved)
						{
							saved = true;
							// typed over the "0" shown: the stop loss in one key, the target in two
							Ui.Field<PriceUpDown>(open, "nudStopLoss").Text	= "8";
							Ui.Field<PriceUpDown>(open, "nudTarget").Text	= "1";
							Ui.Field<PriceUpDown>(open, "nudTarget").Text	= "16";
							// the form's context menu saves it as a template, then OK (after this
							// tick, as the template dialog's loop runs no tick of a busy timer)
							Form stopStrategy = open;
							open.BeginInvoke(new MethodInvoker(delegate
							{
								stopStrategy.ContextMenu.MenuItems[0].PerformClick();
								Ui.Field<Button>(stopStrategy, "btnOk").PerformClick();
							}));
						}
						else if (open is TemplateForm && open.Visible)
						{
							((TemplateForm) open).SettingsName = name;
							Ui.Field<Button>(open, "btnOk").PerformClick();
						}
						else if (open is ConfirmOrderSubmission && open.Visible)
							open.DialogResult = DialogResult.Yes;
				};
				timer.Start();
				AtmStrategy atm = null;
				try
				{
					ComboBox strategies = Ui.Field<ComboBox>(form.EntryParameters, "cboExitStrategy");
					strategies.SelectedItem = "<Custom>";
					Assert.Equal(name, strategies.SelectedItem);

					Ui.Field<Button>(form, "btnBuy").PerformClick();
					atm = Ui.Field<AtmStrategy>(form, "strategy");
					Assert.True(Ui.Until(() => atm.GetStopOrders(0).Count == 1 && atm.GetTargetOrders(0).Count == 1 && atm.GetStopOrders(0)[0].OrderState == OrderState.Working, 10000), "bracket " + atm.ExitOrders.Count);
					Order entry = atm.Orders.Cast<Order>().Single(AtmStrategy.IsEntry);
					Assert.Equal(entry.AvgFillPrice - 8 * 0.25, atm.GetStopOrders(0)[0].StopPrice, 6);
					Assert.Equal(entry.AvgFillPrice + 16 * 0.25, atm.GetTargetOrders(0)[0].LimitPrice, 6);
					Assert.Equal(atm.GetStopOrders(0)[0].Oco, atm.GetTargetOrders(0)[0].Oco);
				}
				finally
				{
					timer.Dispose();
					if (atm != null)
						atm.CloseStrategy();
					form.Close();
				}
			});
		}
	}
}
