using System.Collections.Generic;
using System.Windows.Forms;
using VeltaLia.Cbi;
using VeltaLia.Gui;
using VeltaLia.Tests.Gui;
using Xunit;

namespace VeltaLia.Tests.Start
{
	/// <summary>
	/// The program's start (Main) to the Control Center, and its File menu's connections.
	/// </summary>
	public class StartTests
	{
		/// <summary>
		/// Main opens the Control Center with its tabs, and Getting Started, whose "Do not show
		/// again" is not checked in a fresh user folder.
		/// </summary>
		[Fact]
		public void OpensTheControlCenterWithItsTabsAndGettingStarted()
		{
			ControlCenterForm controlCenter = ProgramStart.ControlCenter;
			Assert.NotNull(ProgramStart.GettingStartedAtStart);
			Ui.Run(() =>
			{
				List<string> tabs = new List<string>();
				foreach (TabPage page in Ui.Field<TabControl>(controlCenter, "tabControl").TabPages)
					tabs.Add(page.Text);
				Assert.Equal(new string[] { "Orders", "Executions", "Strategies", "Positions", "Accounts", "Log" }, tabs);
				Assert.Same(controlCenter.MainMenuStrip, global::VeltaLia.Gui.Globals.MainMenu);
			});
		}

		/// <summary>
		/// File > Connect lists the simulated feed, which connects (its status in the status bar);
		/// File > Disconnect then lists and disconnects it.
		/// </summary>
		[Fact]
		public void ConnectsAndDisconnectsTheSimulatedFeedFromTheFileMenu()
		{
			ControlCenterForm controlCenter = ProgramStart.ControlCenter;
			Ui.Run(() =>
			{
				Connection connection = ProgramStart.ConnectSimulator();
				ToolStripStatusLabel status = Ui.Field<ToolStripStatusLabel>(controlCenter, "lblConnection");
				Assert.True(Ui.Until(() => status.Text == "Simulated Data Feed: Connected"), status.Text);

				ProgramStart.Click("File", "Disconnect", "Simulated Data Feed");
				Assert.True(Ui.Until(() => connection.Status == ConnectionStatus.Disconnected, 10000), "disconnected");
				Assert.True(Ui.Until(() => status.Text == "Simulated Data Feed: Disconnected"), status.Text);
			});
		}
	}
}
