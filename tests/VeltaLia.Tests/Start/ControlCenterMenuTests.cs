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
		/// Tools > Account Connections: the external feed's and the replay's rows, which the wizard
		/// has no pages for, offer no Edit...; a connection's Edit... changes its user in the wizard,
		/// and Remove drops it, as Config.xml then holds.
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
				ExternalOptions external = new ExternalOptions();
				external.Name	= "T40 External";
				ReplayOptions replay = new ReplayOptions();
				replay.Name		= "T40 Replay";
				CbiGlobals.ConnectOptions.Add(added);
				CbiGlobals.ConnectOptions.Add(external);
				CbiGlobals.ConnectOptions.Add(replay);
				new ConfigSerializer(new string[] { "Options", "ConnectOptions" }, CbiGlobals.ConnectOptions).Serialize();

				ToolStripMenuItem tools = (ToolStripMenuItem) ProgramStart.ControlCenter.MainMenuStrip.Items[1];
				tools.ShowDropDown();
				string rows = string.Empty;
				foreach (ToolStripMenuItem row in ((ToolStripMenuItem) tools.DropDownItems[0]).DropDownItems)
					rows += row.Text + (row.DropDownItems.Count > 0 && row.DropDownItems[0].Enabled ? " Edit...; " : "; ");
				tools.HideDropDown();
				Assert.Contains("T40 External; ", rows);
				Assert.Contains("T40 Replay; ", rows);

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

				foreach (string name in new[] { "T28 BarChart", "T40 External", "T40 Replay" })
					ProgramStart.Click("Tools", "Account Connections", name, "Remove");
				global::VeltaLia.Cbi.Core.ConfigFile = null;
				CbiGlobals.ConnectOptions = null;
				Assert.Null(CbiGlobals.ConnectOptions.FindByName("T28 BarChart"));
			});
		}

		/// <summary>
		/// Tools > Instrument Manager > Edit... > OK keeps the price level and session template,
		/// which the editor doesn't show, and the simulated feed prices the instrument from them.
		/// </summary>
		[Fact]
		public void InstrumentEditKeepsPriceLevelAndSessionTemplate()
		{
			ProgramStart.Run(() =>
			{
				// an instrument no other test prices, listed (not saved) in a list while it is edited
				Instrument instrument = Instrument.GetObject("$USDJPY");
				InstrumentList list = InstrumentList.GetObject("Futures");
				double priceLevel = instrument.MasterInstrument.PriceLevel;
				instrument.MasterInstrument.PriceLevel		= 150;
				instrument.MasterInstrument.SessionTemplate	= "@|UTC";
				list.Instruments.Add(instrument);
				try
				{
					ChartTraderTests.Dialog<InstrumentManager>(() => ProgramStart.Click("Tools", "Instrument Manager"), manager =>
					{
						manager.SelectedInstrumentList = list;
						Ui.Field<ListBox>(manager, "lstInstruments").SelectedItem = instrument;
						ChartTraderTests.Dialog<InstrumentEditor>(() => Ui.Field<Button>(manager, "btnEdit").PerformClick(), editor => Ui.Field<Button>(editor, "btnOk").PerformClick());
						manager.Close();
					});
					Assert.Equal(150, instrument.MasterInstrument.PriceLevel);
					Assert.Equal("@|UTC", instrument.MasterInstrument.SessionTemplate);
					global::VeltaLia.Data.MarketData data = ProgramStart.ConnectSimulator().MarketDataStreams[instrument];
					global::VeltaLia.Data.MarketDataItemEventHandler onData = delegate { };
					data.MarketDataItem += onData;
					Assert.True(Ui.Until(() => data.Last != null && data.Last.Price > 149 && data.Last.Price < 151, 10000), "last " + data.Last);
					data.MarketDataItem -= onData;
				}
				finally
				{
					list.Instruments.Remove(instrument);
					instrument.MasterInstrument.PriceLevel		= priceLevel;
					instrument.MasterInstrument.SessionTemplate	= global::VeltaLia.Data.Session.SystemDefault;
					global::VeltaLia.Db.Globals.Engine.PersistChanges(instrument.MasterInstrument);
				}
			});
		}

		/// <summary>
		/// Tools > Instrument Manager > Add with a name that is no instrument shows that it is not
		/// supported.
		/// </summary>
		[Fact]
		public void InstrumentManagerRefusesAnUnknownName()
		{
			ProgramStart.Run(() =>
			{
				ChartTraderTests.Dialog<InstrumentManager>(() => ProgramStart.Click("Tools", "Instrument Manager"), manager =>
				{
					Ui.Field<TextBox>(manager, "txtInstrument").Text = "XYZ 03-27";
					Ui.Field<Button>(manager, "btnAdd").PerformClick();
					manager.Close();
				});
				Assert.Contains("Instrument 'XYZ 03-27' is not supported.", Ui.Messages);
			});
		}

		/// <summary>
		/// File > New's Time &amp; Sales item shows its "&amp;": no character of its text is taken as
		/// its mnemonic.
		/// </summary>
		[Fact]
		public void TimeAndSalesItemShowsItsAmpersand()
		{
			ProgramStart.Run(() =>
			{
				ToolStripItem item = null;
				foreach (ToolStripItem candidate in ((ToolStripMenuItem) ((ToolStripMenuItem) ProgramStart.ControlCenter.MainMenuStrip.Items[0]).DropDownItems[0]).DropDownItems)
					if (candidate.Text.EndsWith(" Sales"))
						item = candidate;
				Assert.Equal("Time & Sales", item.Text.Replace("&&", "&"));
				Assert.DoesNotContain(item.Text, c => Control.IsMnemonic(c, item.Text));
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
