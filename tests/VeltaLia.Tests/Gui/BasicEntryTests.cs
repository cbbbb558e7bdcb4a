/*
 * Drives Basic Entry windows against the simulated feed's Sim101 account. The first test clicks
 * Buy without and then with an instrument. The ATM tests start an AtmStrategy with one bracket,
 * wait for its stop to work, and inspect the order grid's context menu through OrderMenu.
 * OrderMenu reaches private fields and the grid's private popup handler by reflection. A WinForms
 * timer watches for the stop strategy form that a menu item opens, reads its fields into a local
 * and presses Cancel. Each ATM test undoes what it started in finally.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Infragistics.Win.UltraWinGrid;
using VeltaLia.Cbi;
using VeltaLia.Gui;
using VeltaLia.Gui.SuperDom;
using VeltaLia.Strategy;
using VeltaLia.Tests.Core;
using VeltaLia.Tests.Start;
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
				Instrument instrument = Instrument.GetObject("FDAX 03-27");
				// Priced before the simulator connect, so the feed starts this instrument near
				// 24000.
				instrument.MasterInstrument.PriceLevel = 24000;
				Connection connection = Ui.ConnectSimulator();
				Account account = connection.Accounts.FindByName(Connection.SimulationAccountName);
				BasicEntry form = new BasicEntry();
				form.Show();
				Application.DoEvents();
				Button buy = Ui.Field<Button>(form, "btnBuy");
				buy.PerformClick();
				// With no instrument the click shows the message instead of placing an order.
				Assert.Contains("Please select an instrument.", Ui.Messages);

				form.Instrument = instrument;
				Ui.Field<ComboBox>(form.EntryParameters, "cboAccount").SelectedItem = account;
				// The count taken before the click identifies the new order as the last one added.
				int orders = account.Orders.Count;
				buy.PerformClick();
				// On a timeout the collected messages go into the failure text to show why no
				// order was placed.
				Assert.True(Ui.Until(() => account.Orders.Count > orders), "order: " + string.Join(" / ", Ui.Messages));
				Order order = account.Orders[account.Orders.Count - 1];
				Assert.Same(instrument, order.Instrument);
				Assert.True(Ui.Until(() => order.OrderState == OrderState.Filled), "filled " + order.OrderState);
				form.Close();
			});
		}

		/// <summary>
		/// The menu items of the order grid's context menu for the order's row.
		/// </summary>
		private static ToolStripItemCollection OrderMenu(Control grid, Order order)
		{
			// The group holding this order supplies the row that is made active. The private popup
			// handler is then invoked as a right click would invoke it, with the grid's own
			// context menu, so the items are built for that row.
			UltraGrid orders = Ui.Field<UltraGrid>(grid, "grdOrderEntry");
			object group = Ui.Field<ArrayList>(grid, "orderGroupCollection").Cast<object>().First(g => Ui.Field<OrderCollection>(g, "OrderCollection").Contains(order));
			orders.ActiveRow = Ui.Field<UltraGridRow>(group, "RowInfo");
			grid.GetType().GetMethod("OnContextMenuPopup", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(grid, new object[] { orders.ContextMenuStrip, new CancelEventArgs() });
			// The first top-level item's drop-down holds the order items. The menu is rebuilt on
			// each call, so callers call again after any click.
			return ((ToolStripMenuItem) orders.ContextMenuStrip.Items[0]).DropDownItems;
		}

		/// <summary>
		/// A right click on an ATM strategy's stop in Basic Entry's orders finds the strategy's
		/// auto trail: Auto Trail shows it on and turns it off, and Auto Trail Properties... then
		/// opens the stop strategy form with the trail's step.
		/// </summary>
		[Fact]
		public void AtmStopsAutoTrailMenuFindsTheTrail()
		{
			ControlCenterForm started = ProgramStart.ControlCenter;
			TestEnvironment.OnUiThread(delegate
			{
				Instrument instrument = SimulationTests.Instrument("TF 03-27", 2000);
				Account account = ProgramStart.ConnectSimulator().Accounts.FindByName(Connection.SimulationAccountName);
				BasicEntry form = new BasicEntry();
				form.Show();
				form.Instrument = instrument;
				Ui.Field<ComboBox>(form.EntryParameters, "cboAccount").SelectedItem = account;
				AtmStrategy atm = new AtmStrategy();
				atm.Account		= account;
				atm.Instrument	= instrument;
				atm.Brackets.Add(new Bracket(1, 40, 80));
				// From 30 ticks of profit on, the stop trails 7 ticks behind, moving every tick;
				// that 7 is what the properties form must later show.
				atm.Brackets[0].AutoTrailSteps.Add(new AutoTrailStep(30, 7, 1));
				atm.Orders.Add(account.CreateOrder(instrument, OrderAction.Buy, OrderType.Market, TimeInForce.Day, 1, 0, 0, string.Empty, "Entry"));
				atm.Running = true;
				decimal shown = -1;
				Timer timer = new Timer { Interval = 100 };
				// Runs on the UI thread while a stop strategy form is open: it reads the first
				// trail stop field and presses Cancel, which lets the properties click return with
				// shown set.
				timer.Tick += delegate
				{
					foreach (StopStrategyForm open in Application.OpenForms.OfType<StopStrategyForm>().ToList())
						if (open.Visible)
						{
							shown = Ui.Field<PriceUpDown>(open, "nudAutoTrailStopLoss1").Value;
							Ui.Field<Button>(open, "btnCancel").PerformClick();
						}
				};
				timer.Start();
				try
				{
					// The stop exists only after the market entry fills; the strategy's Running
					// state goes into the failure text.
					Assert.True(Ui.Until(() => atm.GetStopOrders(0).Count == 1 && atm.GetStopOrders(0)[0].OrderState == OrderState.Working, 10000), "stop, running " + atm.Running);
					Control grid = Ui.Field<Control>(form, "grdOrders");
					Order stop = atm.GetStopOrders(0)[0];
					// The grid lists the stop only after its own refresh, so the test waits for
					// its row before building the menu.
					Assert.True(Ui.Until(() => Ui.Field<ArrayList>(grid, "orderGroupCollection").Cast<object>().Any(g => Ui.Field<OrderCollection>(g, "OrderCollection").Contains(stop))), "stop's row");

					ToolStripMenuItem autoTrail = OrderMenu(grid, stop).OfType<ToolStripMenuItem>().Single(i => i.Text == "Auto Trail");
					Assert.True(autoTrail.Checked);
					autoTrail.PerformClick();
					// The menu is built again because the one shown before the click reflects the
					// state before it.
					ToolStripMenuItem properties = OrderMenu(grid, stop).OfType<ToolStripMenuItem>().Single(i => i.Text == "Auto Trail Properties...");
					Assert.True(properties.Enabled);
					properties.PerformClick();
					// 7 is the step's trail distance, read from the form by the timer.
					Assert.Equal(7, shown);
				}
				finally
				{
					timer.Dispose();
					atm.CloseStrategy();
					form.Close();
				}
			});
		}

		/// <summary>
		/// An ATM strategy whose bracket has breakeven 4 / plus 1 and a trail step (8 ticks, 3 behind,
		/// every tick), prices rising: the stop goes to entry + 1 tick, then trails 3 ticks behind;
		/// Basic Entry shows the breakeven and the trail each under its own item.
		/// </summary>
		[Fact]
		public void AtmBreakevenAndTrailStepsEachMoveTheStop()
		{
			ControlCenterForm started = ProgramStart.ControlCenter;
			TestEnvironment.OnUiThread(delegate
			{
				Instrument instrument = SimulationTests.Instrument("YM 12-26", 45000);
				Connection connection = ProgramStart.ConnectSimulator();
				Account account = connection.Accounts.FindByName(Connection.SimulationAccountName);
				BasicEntry form = new BasicEntry();
				form.Show();
				form.Instrument = instrument;
				Ui.Field<ComboBox>(form.EntryParameters, "cboAccount").SelectedItem = account;
				AtmStrategy atm = new AtmStrategy();
				atm.Account		= account;
				atm.Instrument	= instrument;
				// The stop starts 10 ticks below the fill, and the assertions count a tick as 1
				// point. With a fill of 45000 the stop starts at 44990, breakeven at 45004 moves
				// it to 45001, and the trail step from 45008 keeps it at last minus 3, first
				// 45005.
				atm.Brackets.Add(new Bracket(1, 10, 400));
				atm.Brackets[0].AutoBreakEvenProfitTrigger	= 4;
				atm.Brackets[0].AutoBreakEvenPlus			= 1;
				atm.Brackets[0].AutoTrailSteps.Add(new AutoTrailStep(8, 3, 1));
				Order entry = account.CreateOrder(instrument, OrderAction.Buy, OrderType.Market, TimeInForce.Day, 1, 0, 0, string.Empty, "Entry");
				atm.Orders.Add(entry);
				atm.Running = true;
				string shown = null;
				Timer timer = new Timer { Interval = 100 };
				timer.Tick += delegate
				{
					foreach (StopStrategyForm open in Application.OpenForms.OfType<StopStrategyForm>().ToList())
						if (open.Visible)
						{
							shown = Ui.Field<PriceUpDown>(open, "nudAutoBreakevenProfitTrigger").Value + "/" + Ui.Field<PriceUpDown>(open, "nudAutoBreakevenPlus").Value;
							Ui.Field<Button>(open, "btnCancel").PerformClick();
						}
				};
				timer.Start();
				try
				{
					Assert.True(Ui.Until(() => atm.GetStopOrders(0).Count == 1 && atm.GetStopOrders(0)[0].OrderState == OrderState.Working, 10000), "stop, running " + atm.Running);
					Control grid = Ui.Field<Control>(form, "grdOrders");
					Order stop = atm.GetStopOrders(0)[0];
					double fill = entry.AvgFillPrice;
					Assert.True(Ui.Until(() => Ui.Field<ArrayList>(grid, "orderGroupCollection").Cast<object>().Any(g => Ui.Field<OrderCollection>(g, "OrderCollection").Contains(stop))), "stop's row");
					Assert.True(OrderMenu(grid, stop).OfType<ToolStripMenuItem>().Single(i => i.Text == "Auto Breakeven").Checked, "Auto Breakeven");
					Assert.True(OrderMenu(grid, stop).OfType<ToolStripMenuItem>().Single(i => i.Text == "Auto Trail").Checked, "Auto Trail");

					// A trend value of 100 makes the simulated prices rise; finally sets it back
					// to 50 for later tests.
					global::VeltaLia.Gui.Globals.SimulationControlCenter.Value = 100;
					// Any stop above the initial fill minus 10 means breakeven has fired, and it
					// must then sit exactly at fill + 1.
					Assert.True(Ui.Until(() => stop.StopPrice > fill - 10, 60000), "breakeven: stop " + stop.StopPrice + ", fill " + fill);
					Assert.Equal(fill + 1, stop.StopPrice, 6);
					OrderMenu(grid, stop).OfType<ToolStripMenuItem>().Single(i => i.Text == "Auto Breakeven Properties...").PerformClick();
					// The form shows the trigger and the plus, read by the timer as 4/1.
					Assert.Equal("4/1", shown);
					// fill + 5 is the first trailed stop, 8 ticks of profit less 3 behind. It must
					// never be closer than 3 to the last price, with 1e-9 slack for floating-point
					// error.
					Assert.True(Ui.Until(() => stop.StopPrice >= fill + 5, 60000), "trail: stop " + stop.StopPrice + ", fill " + fill);
					Assert.True(stop.StopPrice <= connection.MarketDataStreams[instrument].Last.Price - 3 + 1e-9, "trail: stop " + stop.StopPrice + ", last " + connection.MarketDataStreams[instrument].Last.Price);
				}
				finally
				{
					global::VeltaLia.Gui.Globals.SimulationControlCenter.Value = 50;
					timer.Dispose();
					atm.CloseStrategy();
					// flat before a later test's reconnect
					Ui.Until(() => atm.Position.MarketPosition == MarketPosition.Flat, 10000);
					form.Close();
				}
			});
		}
	}
}
