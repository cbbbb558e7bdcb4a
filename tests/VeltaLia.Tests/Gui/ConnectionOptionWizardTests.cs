/*
 * Walks the connection wizard page by page and checks that the credentials page rejects an empty
 * user name. It then stores the new options in the global list and writes them to the
 * configuration. After the UI run both cached globals are cleared, so the lookup that follows
 * reads the options back from the configuration file.
 */
using System.Windows.Forms;
using UtilityLibrary.Wizards;
using VeltaLia.Cbi;
using VeltaLia.Gui;
using Globals = VeltaLia.Cbi.Globals;
using Xunit;

namespace VeltaLia.Tests.Gui
{
	public class ConnectionOptionWizardTests
	{
		/// <summary>
		/// The wizard's pages for a BarChart connection: an empty user name is refused with the
		/// page's message; the finished options are saved in Config.xml as the Control Center
		/// saves them and read back.
		/// </summary>
		[Fact]
		public void CreatesAConnectionsOptionsThatAreSavedAndReadBack()
		{
			Ui.Run(() =>
			{
				ConnectionOptionWizard wizard = new ConnectionOptionWizard();
				wizard.Show();
				Application.DoEvents();
				WizardForm pages = Ui.Field<WizardForm>(wizard, "wzdConnectOptions");
				Button next = Ui.Field<Button>(pages, "btnNext");

				Assert.Equal(0, pages.PageIndex);
				next.PerformClick();
				Assert.Equal(1, pages.PageIndex);
				Ui.Field<ComboBox>(wizard, "cboProvider").SelectedItem = "BarChart";
				Ui.Field<TextBox>(wizard, "txtName").Text = "My BarChart";
				next.PerformClick();
				Assert.Equal(2, pages.PageIndex);

				// Next with an empty user name shows exactly one message and leaves the wizard on
				// page 2.
				next.PerformClick();
				Assert.Equal(new[] { "You must enter a user name." }, Ui.Messages);
				Assert.Equal(2, pages.PageIndex);

				Ui.Field<TextBox>(wizard, "txtBarChartUserName").Text = "NTuser";
				Ui.Field<TextBox>(wizard, "txtBarChartPassword").Text = "secret";
				next.PerformClick();
				Assert.True(pages.CurrentPage.FinishPage);
				Ui.Field<Button>(pages, "btnFinish").PerformClick();
				Assert.Equal(DialogResult.OK, wizard.DialogResult);
				wizard.Close();

				// The wizard only returns the options; they reach the file only through this add
				// and serialize.
				Globals.ConnectOptions.Add(wizard.ConnectOptions);
				new ConfigSerializer(new string[] { "Options", "ConnectOptions" }, Globals.ConnectOptions).Serialize();
			});
			// Clearing both makes the next access load them again from the file, so the asserts
			// check what was saved.
			global::VeltaLia.Cbi.Core.ConfigFile = null;
			Globals.ConnectOptions = null;
			BarChartOptions options = (BarChartOptions) Globals.ConnectOptions.FindByName("My BarChart");
			Assert.Equal("NTuser", options.User);
			Assert.Equal("secret", options.Password);
		}
	}
}
