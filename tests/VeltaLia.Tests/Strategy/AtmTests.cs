using System;
using System.Linq;
using System.Reflection;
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
		/// An ATM strategy whose position its CLOSE closes at market (the stop and target
		/// cancelled first) ends at the close's fill: its row not running, with its stop time.
		/// </summary>
		[Fact]
		public void AtmStrategyClosedAtMarketEndsWhenFlat()
		{
			// an instrument no other test trades: Sim101 keeps this test's fills
			AtmStrategy atm = StartAtm(SimulationTests.Instrument("FDAX 06-27", 24000), new Bracket(1, 8, 16));
			Assert.True(atm.Running);

			TestEnvironment.OnUiThread(delegate { atm.CloseStrategy(); });
			Assert.True(TestEnvironment.WaitFor(() => Convert.ToInt32(global::VeltaLia.Db.Globals.Engine.ExecuteScalar("select count(*) from nt_strategy where running = 0 and stoppedat > startedat and id = '" + atm.Id + "'")) == 1),
				"running " + atm.Running + ", position " + atm.Position.MarketPosition);
		}

		/// <summary>
		/// A position closed through Position.Close while its ATM strategy runs ends flat: the
		/// strategy's own close order is no OCO partner of its stop, whose OCO the close empties.
		/// </summary>
		[Fact]
		public void PositionClosedWithARunningAtmStrategyEndsFlat()
		{
			// an instrument no other test holds: the close closes this test's position alone
			Instrument instrument	= SimulationTests.Instrument("NQ 09-27", 20000);
			AtmStrategy atm			= StartAtm(instrument, new Bracket(2, 4, 8));

			TestEnvironment.OnUiThread(delegate { atm.Account.Positions.FindByInstrument(instrument).Close(); });
			Assert.True(TestEnvironment.WaitFor(() => atm.Account.Positions.FindByInstrument(instrument) == null && !atm.Running), "position " + atm.Position.MarketPosition + ", running " + atm.Running);
		}

		/// <summary>An ATM strategy on Sim101 bought at market with the bracket's quantity, once its stop and target work.</summary>
		private static AtmStrategy StartAtm(Instrument instrument, Bracket bracket)
		{
			Account account	= SimulationTests.Connect().Accounts.FindByName(Connection.SimulationAccountName);
			AtmStrategy atm	= new AtmStrategy();
			TestEnvironment.OnUiThread(delegate
			{
				atm.Account		= account;
				atm.Instrument	= instrument;
				atm.Brackets.Add(bracket);
				atm.Orders.Add(account.CreateOrder(instrument, OrderAction.Buy, OrderType.Market, TimeInForce.Day, bracket.Quantity, 0, 0, string.Empty, "Entry"));
				atm.Running = true;
			});
			Assert.True(TestEnvironment.WaitFor(() => atm.GetStopOrders(0).Count == 1 && atm.GetTargetOrders(0).Count == 1 && atm.GetTargetOrders(0)[0].OrderState == OrderState.Working), "bracket");
			return atm;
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

		/// <summary>
		/// An ATM strategy started from the SuperDOM with a stored template is, after File >
		/// Disconnect and File > Connect, recovered running with its stop and target; the target's
		/// fill then cancels the stop and the strategy's row ends not running.
		/// </summary>
		[Fact]
		public void AtmStrategyStartedFromTheSuperDomIsRecoveredAtAConnectAndEnds()
		{
			ProgramStart.Run(() =>
			{
				TemplateForm template = new TemplateForm();
				template.Strategy = new AtmStrategy();
				template.Strategy.Brackets.Add(new Bracket(1, 10, 20));
				template.Show();
				string name = "ATM " + Guid.NewGuid().ToString("N").Substring(0, 6);
				template.SettingsName = name;
				template.AcceptButton.PerformClick();
				template.Close();
				Assert.True(Ui.Until(() => Convert.ToInt32(global::VeltaLia.Db.Globals.Engine.ExecuteScalar("select count(*) from nt_strategy where category = 2 and name = '" + name + "'")) == 1, 8000), "template saved");
				// an instrument no other test trades: Sim101 keeps this test's fills
				Instrument instrument = SimulationTests.Instrument("YM 09-27", 45000);
				Account account = ProgramStart.ConnectSimulator().Accounts.FindByName(Connection.SimulationAccountName);
				SuperDom form = new SuperDom();
				form.Show();
				EntryParameters entry = Ui.Field<EntryParameters>(form, "entryParameters");
				Ui.Field<ComboBox>(entry, "cboAccount").SelectedItem = account;
				form.Instrument = instrument;
				PriceLadder ladder = Ui.Field<PriceLadder>(form, "priceLadder1");
				AtmStrategy atm = null, recovered = null;
				try
				{
					Ui.Field<ComboBox>(entry, "cboExitStrategy").SelectedItem = name;
					Assert.True(Ui.Until(() => Ui.Field<VeltaLia.Data.MarketData>(ladder, "marketData") != null && Ui.Field<VeltaLia.Data.MarketData>(ladder, "marketData").Ask != null, 8000), "market data");
					typeof(PriceLadder).GetMethod("lblQuickButtons_MouseDown", BindingFlags.NonPublic | BindingFlags.Instance)
						.Invoke(ladder, new object[] { Ui.Field<Label>(Ui.Field<object>(ladder, "priceLadderRows1"), "lblBuyMarket"), new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0) });
					Assert.True(Ui.Until(() => (atm = ladder.Strategy) != null && atm.GetStopOrders(0).Count == 1 && atm.GetTargetOrders(0).Count == 1 && atm.GetStopOrders(0)[0].OrderState == OrderState.Working, 8000), "bracket: " + string.Join(" / ", Ui.Messages));

					// kept with its orders by the job thread, as a user's few seconds before the reconnect give it
					Assert.True(Ui.Until(() => Convert.ToInt32(global::VeltaLia.Db.Globals.Engine.ExecuteScalar("select count(*) from nt_strategy2order where strategy = '" + atm.Id + "'")) == 3, 8000), "strategy orders in the database");
					account = ProgramStart.ConnectSimulator().Accounts.FindByName(Connection.SimulationAccountName);
					Assert.True(Ui.Until(() => (recovered = account.Strategies.Cast<StrategyBase>().FirstOrDefault(s => s.Id == atm.Id && s.Running) as AtmStrategy) != null
						&& recovered.GetStopOrders(0).Count == 1 && recovered.GetTargetOrders(0).Count == 1, 8000), "recovered");
					Assert.True(Ui.Until(() => ladder.Strategy == recovered && Ui.Field<System.Collections.Hashtable>(ladder, "order2PriceLadderRow").Contains(recovered.GetStopOrders(0)[0]), 8000), "the SuperDOM's stop and target");
					// the target moved below the market fills, and the strategy cancels the stop and ends
					Order stop = recovered.GetStopOrders(0)[0], target = recovered.GetTargetOrders(0)[0];
					target.LimitPrice = 1;
					target.Change();
					Assert.True(Ui.Until(() => Convert.ToInt32(global::VeltaLia.Db.Globals.Engine.ExecuteScalar("select running from nt_strategy where id = '" + atm.Id + "'")) == 0, 8000), "ended");
					Assert.Equal(OrderState.Cancelled, stop.OrderState);
					// a further Connect ends its helper (the target's AutoChase) with it, so none starts again
					ProgramStart.ConnectSimulator();
					Assert.True(Ui.Until(() => Convert.ToInt32(global::VeltaLia.Db.Globals.Engine.ExecuteScalar("select count(*) from nt_strategy s join nt_strategy2strategy l on l.strategydetail = s.id where l.strategymaster = '" + atm.Id + "' and s.terminal = 1")) == 1, 8000), "helper ended");
				}
				finally
				{
					(recovered ?? atm)?.CloseStrategy();
					form.Close();
				}
			});
		}
	}
}
