using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using VeltaLia.Cbi;
using VeltaLia.Server;
using Xunit;

namespace VeltaLia.Tests.Data
{
	public class SmtpServerTests
	{
		/// <summary>
		/// An alert mail sent to the SMTP server (on a free port of this machine) becomes an order
		/// on the default account, which fills.
		/// </summary>
		[Fact]
		public void AlertMailBecomesOrder()
		{
			Connection connection	= Core.SimulationTests.Connect();
			Instrument instrument	= Core.SimulationTests.Instrument("MSFT", 400);
			Account account			= connection.Accounts.FindByName(Connection.SimulationAccountName);

			new ConfigSerializer(new string[] { "Options", "ConfirmOrderPlacement" }, false).Serialize();
			Order.ConfirmOrderPlacement = false;
			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			int port = ((IPEndPoint) free.LocalEndpoint).Port;
			free.Stop();
			new ConfigSerializer(new string[] { "Servers", "SmtpPort" }, port.ToString()).Serialize();

			SmtpServer server = new SmtpServer();
			server.Connect();
			try
			{
				Assert.True(TestEnvironment.WaitFor(() => { try { using (new TcpClient("127.0.0.1", port)) return true; } catch { return false; } }, 15000));
				new SmtpClient("127.0.0.1", port).Send("alerts@localhost", "orders@localhost", "TradeStation - Filled Order", "Order: Buy 100 MSFT @ Market");
				Assert.True(TestEnvironment.WaitFor(() => account.Orders.Cast<Order>().Any(o => o.Instrument == instrument && o.OrderState == OrderState.Filled && o.Quantity == 100), 15000));
			}
			finally
			{
				server.Close();
			}
		}
	}
}
