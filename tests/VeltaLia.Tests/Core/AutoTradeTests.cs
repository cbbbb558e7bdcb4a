using System.IO;
using VeltaLia.Cbi;
using Xunit;

namespace VeltaLia.Tests.Core
{
	public class AutoTradeTests
	{
		/// <summary>
		/// An order instruction file dropped into the incoming folder becomes an order on Sim101,
		/// and its state and the position come back as files in the outgoing folder.
		/// </summary>
		[Fact]
		public void OrderInstructionFilePlacesOrderAndWritesStateFiles()
		{
			Connection connection = SimulationTests.Connect();
			SimulationTests.Instrument("YM 03-27", 45000);
			// the options: orders placed without the confirmation dialog, automated trading on
			new ConfigSerializer(new string[] { "Options", "ConfirmOrderPlacement" }, false).Serialize();
			Order.ConfirmOrderPlacement = false;
			TestEnvironment.OnUiThread(delegate { AutoTrade.Enabled = true; });
			try
			{
				File.WriteAllText(TestEnvironment.UserDataDir + "incoming/oif1.txt", "PLACE;Sim101;YM 03-27;BUY;1;MARKET;;;DAY;;ati1;;\r\n");
				string orderFile	= TestEnvironment.UserDataDir + "outgoing/Sim101_ati1.txt";
				string positionFile	= TestEnvironment.UserDataDir + "outgoing/YM 03-27 Globex_Sim101_position.txt";
				Assert.True(TestEnvironment.WaitFor(() => File.Exists(orderFile) && File.ReadAllText(orderFile).StartsWith("FILLED;1;")), orderFile);
				Assert.True(TestEnvironment.WaitFor(() => File.Exists(positionFile) && File.ReadAllText(positionFile).StartsWith("LONG;1;")), string.Join(", ", Directory.GetFiles(TestEnvironment.UserDataDir + "outgoing")));
				Assert.False(File.Exists(TestEnvironment.UserDataDir + "incoming/oif1.txt"));
			}
			finally
			{
				TestEnvironment.OnUiThread(delegate { AutoTrade.Enabled = false; });
			}
		}

		/// <summary>
		/// An instruction file with no account trades the default account Sim101, also after one
		/// that named Sim101.
		/// </summary>
		[Fact]
		public void InstructionWithoutAccountTradesTheDefaultAccountAfterOneNamingIt()
		{
			SimulationTests.Connect();
			SimulationTests.Instrument("YM 03-27", 45000);
			new ConfigSerializer(new string[] { "Options", "ConfirmOrderPlacement" }, false).Serialize();
			Order.ConfirmOrderPlacement = false;
			TestEnvironment.OnUiThread(delegate { AutoTrade.Enabled = true; });
			try
			{
				File.WriteAllText(TestEnvironment.UserDataDir + "incoming/oif2.txt", "PLACE;Sim101;YM 03-27;BUY;1;MARKET;;;DAY;;ati2;;\r\n");
				Assert.True(TestEnvironment.WaitFor(() => AutoTrade.FindOrderByUserOrderId("ati2") != null && AutoTrade.FindOrderByUserOrderId("ati2").OrderState == OrderState.Filled), "ati2");
				File.WriteAllText(TestEnvironment.UserDataDir + "incoming/oif3.txt", "PLACE;;YM 03-27;SELL;1;MARKET;;;DAY;;ati3;;\r\n");
				Assert.True(TestEnvironment.WaitFor(() => AutoTrade.FindOrderByUserOrderId("ati3") != null && AutoTrade.FindOrderByUserOrderId("ati3").OrderState == OrderState.Filled), "ati3");
				Assert.Equal(Connection.SimulationAccountName, AutoTrade.FindOrderByUserOrderId("ati3").Account.Name);
			}
			finally
			{
				TestEnvironment.OnUiThread(delegate { AutoTrade.Enabled = false; });
			}
		}
	}
}
