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
	}
}
