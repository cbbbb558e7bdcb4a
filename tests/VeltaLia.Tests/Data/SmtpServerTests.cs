using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using VeltaLia.Cbi;
using VeltaLia.Server;
using VeltaLia.Tests.Adapters;
using VeltaLia.Tests.Gui;
using VeltaLia.Tests.Start;
using Xunit;

namespace VeltaLia.Tests.Data
{
	public class SmtpServerTests
	{
		/// <summary>The SMTP server connected on a free port of this machine, set as its port.</summary>
		private static SmtpServer Started(out int port)
		{
			port = StandIn.FreePort();
			new ConfigSerializer(new string[] { "Servers", "SmtpPort" }, port.ToString()).Serialize();
			SmtpServer server = new SmtpServer();
			server.Connect();
			return server;
		}

		/// <summary>
		/// An alert mail sent to the SMTP server (on a free port of this machine), which runs
		/// before the simulated feed connects from File > Connect as at the program's start, becomes
		/// an order on the default account, which fills; the server sees the fill, so no "still is
		/// pending" alert follows.
		/// </summary>
		[Fact]
		public void AlertMailBecomesOrderWhoseFillTheServerSees()
		{
			TestEnvironment.Start();
			Instrument instrument	= Core.SimulationTests.Instrument("MSFT", 480);

			new ConfigSerializer(new string[] { "Options", "ConfirmOrderPlacement" }, false).Serialize();
			Order.ConfirmOrderPlacement = false;
			int port;
			SmtpServer server = Started(out port);
			try
			{
				Assert.True(TestEnvironment.WaitFor(() => { try { using (new TcpClient("127.0.0.1", port)) return true; } catch { return false; } }, 15000));
				ProgramStart.Run(delegate
				{
					Account account = ProgramStart.ConnectSimulator().Accounts.FindByName(Connection.SimulationAccountName);
					// Sim101's earlier orders, recovered at connect
					Order[] earlier = account.Orders.Cast<Order>().ToArray();
					// sent from a thread of its own: the server hands the mail to this (UI) thread
					Task.Run(() => new SmtpClient("127.0.0.1", port).Send("alerts@localhost", "orders@localhost", "TradeStation - Filled Order", "Order: Buy 100 MSFT @ Market"));
					Order order = null;
					Assert.True(Ui.Until(() => (order = account.Orders.Cast<Order>().FirstOrDefault(o => !earlier.Contains(o) && o.Instrument == instrument && o.OrderState == OrderState.Filled && o.Quantity == 100)) != null, 15000));
					object sync = Ui.Field<Hashtable>(server, "orders2Sync")[order];
					Assert.True(Ui.Until(() => Ui.Field<DateTime>(sync, "filled") != Globals.MinDate), "the server did not see the fill");
				});
			}
			finally
			{
				server.Close();
			}
		}

		/// <summary>
		/// With orders submitted as TradeStation sends them, a "Stop Limit" alert mail becomes a
		/// stop-limit order at its price.
		/// </summary>
		[Fact]
		public void StopLimitMailBecomesAStopLimitOrder()
		{
			TestEnvironment.Start();
			Instrument instrument	= Core.SimulationTests.Instrument("MSFT", 480);
			new ConfigSerializer(new string[] { "Options", "ConfirmOrderPlacement" }, false).Serialize();
			Order.ConfirmOrderPlacement = false;
			TSOrderHandling handling = SmtpServer.TSOptions.OrderHandling;
			SmtpServer.TSOptions.OrderHandling = TSOrderHandling.SubmitAsIs;
			int port;
			SmtpServer server = Started(out port);
			try
			{
				Assert.True(TestEnvironment.WaitFor(() => { try { using (new TcpClient("127.0.0.1", port)) return true; } catch { return false; } }, 15000));
				ProgramStart.Run(delegate
				{
					Account account = ProgramStart.ConnectSimulator().Accounts.FindByName(Connection.SimulationAccountName);
					Order[] earlier = account.Orders.Cast<Order>().ToArray();
					Task.Run(() => new SmtpClient("127.0.0.1", port).Send("alerts@localhost", "orders@localhost", "TradeStation - Active Order", "Order: Buy 100 MSFT @ 490 Stop Limit"));
					Order order = null;
					Assert.True(Ui.Until(() => (order = account.Orders.Cast<Order>().FirstOrDefault(o => !earlier.Contains(o) && o.Instrument == instrument)) != null, 15000));
					try
					{
						Assert.Equal(OrderType.StopLimit, order.OrderType);
						Assert.Equal(490, order.LimitPrice, 6);
						Assert.Equal(490, order.StopPrice, 6);
					}
					finally
					{
						order.Cancel();
						Assert.True(Ui.Until(() => order.OrderState == OrderState.Cancelled, 15000), "order " + order.OrderState);
					}
				});
			}
			finally
			{
				SmtpServer.TSOptions.OrderHandling = handling;
				server.Close();
			}
		}

		/// <summary>
		/// A command the server doesn't know (NOOP) is answered with 502, and a client that hangs
		/// up frees its slot.
		/// </summary>
		[Fact]
		public void UnknownCommandIsAnsweredAndAHangUpFreesTheSlot()
		{
			TestEnvironment.Start();
			int port;
			SmtpServer server = Started(out port);
			try
			{
				TcpClient client = null;
				Assert.True(TestEnvironment.WaitFor(() => { try { client = new TcpClient("127.0.0.1", port); return true; } catch { return false; } }, 15000));
				using (client)
				{
					client.ReceiveTimeout = 5000;
					StreamReader reader = new StreamReader(client.GetStream(), Encoding.ASCII);
					Assert.StartsWith("220", reader.ReadLine());
					byte[] noop = Encoding.ASCII.GetBytes("NOOP\r\n");
					client.GetStream().Write(noop, 0, noop.Length);
					Assert.StartsWith("502", reader.ReadLine());
				}
				Assert.True(TestEnvironment.WaitFor(() => server.SmtpSlots.Count == 0), "slots " + server.SmtpSlots.Count);
			}
			finally
			{
				server.Close();
			}
		}
	}
}
