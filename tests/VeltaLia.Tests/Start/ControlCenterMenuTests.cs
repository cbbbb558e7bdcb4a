using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using UtilityLibrary.Wizards;
using VeltaLia.Cbi;
using VeltaLia.Gui;
using VeltaLia.Tests.Gui;
using Xunit;
using CbiGlobals = VeltaLia.Cbi.Globals;

namespace VeltaLia.Tests.Start
{
	/// <summary>
	/// The Control Center's menu items for what the hot keys open, its connections' Edit... and
	/// Remove, and the Instrument Manager's editor.
	/// </summary>
	public class ControlCenterMenuTests
	{
		private static Form Open(Func<Form, bool> match)
		{
			foreach (Form form in Application.OpenForms)
				if (form.Visible && match(form))
					return form;
			return null;
		}

		/// <summary>
		/// File > New > Alerts shows the program's Alerts window, which lists an alert raised
		/// through Cbi.Globals.Alerts.
		/// </summary>
		[Fact]
		public void AlertsWindowShowsARaisedAlert()
		{
			ProgramStart.Run(() =>
			{
				ProgramStart.Click("File", "New", "Alerts");
				AlertWindow window = global::VeltaLia.Gui.Globals.AlertWindow;
				Assert.True(window != null && window.Visible, "Alerts window");
				CbiGlobals.Alerts.ProcessEventArgs(new AlertEventArgs(null, Guid.NewGuid().ToString("N"), Priority.High, "T28 alert", null, 0, Color.Red, Color.White, DateTime.Now));
				ListView alerts = Ui.Field<ListView>(window, "lvwAlerts");
				Assert.True(Ui.Until(() => alerts.Items.Count > 0 && alerts.Items[0].SubItems[3].Text == "T28 alert"), "alerts listed: " + alerts.Items.Count);
				window.Hide();
			});
		}

		/// <summary>
		/// File > New > FX Entry and SuperDOM (dynamic) open their windows; Tools > Instrument
		/// Manager, Hot Keys and Session Manager their dialogs.
		/// </summary>
		[Fact]
		public void MenusOpenWhatTheHotKeysOpen()
		{
			ProgramStart.Run(() =>
			{
				ProgramStart.Click("File", "New", "FX Entry");
				Form fxEntry = Open(f => f is global::VeltaLia.Gui.FXEntry.FXEntry);
				ProgramStart.Click("File", "New", "SuperDOM (dynamic)");
				Form superDom = Open(f => f is global::VeltaLia.Gui.SuperDom.SuperDom && ((global::VeltaLia.Gui.SuperDom.SuperDom) f).Dynamic);
				Assert.True(fxEntry != null && superDom != null, "FX Entry " + fxEntry + ", SuperDOM " + superDom);
				fxEntry.Close();
				superDom.Close();

				// modal dialogs, closed by Ui as they show
				ProgramStart.Click("Tools", "Instrument Manager");
				ProgramStart.Click("Tools", "Hot Keys");
				ProgramStart.Click("Tools", "Session Manager");
				Assert.Equal(new[] { "Instrument Manager", "Hot Keys", "Session Manager" }, Ui.Messages);
			});
		}

		/// <summary>
		/// Tools > Account Connections: a connection's Edit... changes its user in the wizard, and
		/// Remove drops it, as Config.xml then holds.
		/// </summary>
		[Fact]
		public void ConnectionIsEditedAndRemoved()
		{
			ProgramStart.Run(() =>
			{
				BarChartOptions added = new BarChartOptions();
				added.Name		= "T28 BarChart";
				added.User		= "NTold";
				added.Password	= "secret";
				CbiGlobals.ConnectOptions.Add(added);
				new ConfigSerializer(new string[] { "Options", "ConnectOptions" }, CbiGlobals.ConnectOptions).Serialize();

				ChartTraderTests.Dialog<ConnectionOptionWizard>(() => ProgramStart.Click("Tools", "Account Connections", "T28 BarChart", "Edit..."), wizard =>
				{
					WizardForm pages = Ui.Field<WizardForm>(wizard, "wzdConnectOptions");
					Button next = Ui.Field<Button>(pages, "btnNext");
					next.PerformClick();
					next.PerformClick();
					Ui.Field<TextBox>(wizard, "txtBarChartUserName").Text = "NTnew";
					next.PerformClick();
					Ui.Field<Button>(pages, "btnFinish").PerformClick();
				});
				global::VeltaLia.Cbi.Core.ConfigFile = null;
				CbiGlobals.ConnectOptions = null;
				Assert.Equal("NTnew", ((BarChartOptions) CbiGlobals.ConnectOptions.FindByName("T28 BarChart")).User);

				ProgramStart.Click("Tools", "Account Connections", "T28 BarChart", "Remove");
				global::VeltaLia.Cbi.Core.ConfigFile = null;
				CbiGlobals.ConnectOptions = null;
				Assert.Null(CbiGlobals.ConnectOptions.FindByName("T28 BarChart"));
			});
		}

		/// <summary>
		/// Tools > Instrument Manager > Edit...: a provider's symbol and commission minimum
		/// changed in the editor's rows are in the database after OK.
		/// </summary>
		[Fact]
		public void InstrumentEditKeepsSymbolAndCommission()
		{
			ProgramStart.Run(() =>
			{
				MasterInstrument master = null;
				ChartTraderTests.Dialog<InstrumentManager>(() => ProgramStart.Click("Tools", "Instrument Manager"), manager =>
				{
					ListBox instruments = Ui.Field<ListBox>(manager, "lstInstruments");
					instruments.SelectedIndex = 0;
					master = ((Instrument) instruments.SelectedItem).MasterInstrument;
					ChartTraderTests.Dialog<InstrumentEditor>(() => Ui.Field<Button>(manager, "btnEdit").PerformClick(), editor =>
					{
						PropertyGrid grid = Ui.Field<PropertyGrid>(editor, "grdProperties");
						GridItem root = grid.SelectedGridItem;
						while (root.Parent != null)
							root = root.Parent;
						root.GridItems["\rSymbol map"].GridItems["Yahoo"].PropertyDescriptor.SetValue(grid.SelectedObject, "T28.Y");
						GridItem commission = root.GridItems["\rCommission"].GridItems["Yahoo"];
						commission.GridItems["Minimum commission"].PropertyDescriptor.SetValue(commission.Value, 2.5);
						Ui.Field<Button>(editor, "btnOk").PerformClick();
					});
					manager.Close();
				});
				string userData = null;
				Assert.True(Ui.Until(() => (userData = Encoding.ASCII.GetString((byte[]) global::VeltaLia.Db.Globals.Engine.ExecuteScalar(
					"select userdata from nt_masterinstrument where id = '" + Ui.Field<string>(master, "id") + "'"))).Contains("T28.Y") && userData.Contains("<Min>2.5</Min>"), 10000), userData);
			});
		}
	}
}
