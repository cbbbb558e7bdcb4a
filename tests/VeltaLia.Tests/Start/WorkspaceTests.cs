using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui;
using VeltaLia.Gui.Chart;
using VeltaLia.Tests.Gui;
using Xunit;
using PriceLadder = VeltaLia.Gui.SuperDom.PriceLadder;
using SuperDom = VeltaLia.Gui.SuperDom.SuperDom;

namespace VeltaLia.Tests.Start
{
	/// <summary>
	/// Workspaces of the started program, saved and opened from the Control Center's File >
	/// Workspaces menu.
	/// </summary>
	public class WorkspaceTests
	{
		private static Form OpenTimeAndSales()
		{
			foreach (Form form in Application.OpenForms)
				if (form is global::VeltaLia.Gui.TimeAndSales.TimeAndSales && form.Visible)
					return form;
			return null;
		}

		/// <summary>
		/// A Time &amp; Sales window and a chart saved with their workspace are gone when the
		/// workspace closes and come back when it is opened again, the chart with its series' bars;
		/// the shutdown's save keeps the Control Center, with its selected tab, in _Workspaces.xml
		/// as the class the start creates it from.
		/// </summary>
		[Fact]
		public void SavedWorkspaceReopensItsWindowsAndKeepsTheControlCenter()
		{
			ProgramStart.Run(() =>
			{
				string workspace = WorkspaceOptions.GetCurrentFilename();
				string name = Path.GetFileNameWithoutExtension(workspace.Replace('\\', '/'));
				ChartForm chart = ChartTests.Open("ZB 09-27", 110, new Period(PeriodType.Tick, 1, MarketDataType.Last), 3);
				Form old = OpenTimeAndSales();
				if (old != null)
					old.Close();
				ProgramStart.Click("File", "New", "Time && Sales");
				Form timeAndSales = OpenTimeAndSales();
				Assert.NotNull(timeAndSales);
				ProgramStart.Click("File", "Workspaces", "Save");
				Assert.Contains("VeltaLia.Gui.TimeAndSales.TimeAndSales", File.ReadAllText(workspace.Replace('\\', '/')));

				ProgramStart.Click("File", "Workspaces", "New");
				Assert.False(timeAndSales.Visible);
				ProgramStart.Click("File", "Workspaces", name);
				Assert.True(timeAndSales.Visible);
				ProgramStart.Click("File", "Workspaces", "Close");	// "save?" answered No
				Assert.True(timeAndSales.IsDisposed || !timeAndSales.Visible);
				Assert.Null(OpenTimeAndSales());

				Assert.True(WorkspaceOptions.OpenWorkspace(workspace, false));
				WorkspaceOptions.SwitchWorkspace(workspace, false);
				Assert.True(Ui.Until(() => OpenTimeAndSales() != null), "Time & Sales reopened");
				Assert.NotSame(timeAndSales, OpenTimeAndSales());
				ChartForm restored = Application.OpenForms.OfType<ChartForm>().Single(f => f.Visible);
				Assert.NotSame(chart, restored);
				Assert.True(Ui.Until(() => restored.ChartControl.BarsArray.Length == 1 && restored.ChartControl.BarsArray[0].Count >= 3, 20000), "chart's bars");
				Assert.Equal("ZB 09-27 1 Tick", restored.Instrument.FullName + " " + restored.ChartControl.BarsArray[0].Period);
				restored.Close();

				Ui.Field<TabControl>(ProgramStart.ControlCenter, "tabControl").SelectedIndex = 3;
				typeof(WorkspaceOptions).GetMethod("SaveAll", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { false });
				XmlDocument workspaces = new XmlDocument();
				workspaces.Load(TestEnvironment.UserDataDir + "workspaces/_Workspaces.xml");
				XmlElement controlCenter = null;
				foreach (XmlElement form in workspaces.DocumentElement["Forms"])
					if (form["Class"] != null && form["Class"].InnerText == typeof(ControlCenterForm).FullName)
						controlCenter = form;
				Assert.NotNull(controlCenter);
				Assert.Equal("3", controlCenter["SelectedTab"].InnerText);
				Assert.NotNull(global::VeltaLia.Cbi.Globals.Assemblies[controlCenter["Assembly"].InnerText].GetType(controlCenter["Class"].InnerText));
				Assert.Equal(name + ".xml", workspaces.DocumentElement["ActiveWorkspace"].InnerText);
			});
		}

		/// <summary>
		/// A SuperDOM saved with its workspace and restored from it before any connection shows
		/// its instrument's prices once File > Connect brings the account.
		/// </summary>
		[Fact]
		public void SuperDomRestoredBeforeConnectShowsPricesAfterConnect()
		{
			ProgramStart.Run(() =>
			{
				string name = Path.GetFileNameWithoutExtension(WorkspaceOptions.GetCurrentFilename().Replace('\\', '/'));
				Instrument instrument = Instrument.GetObject("ZB 12-26");
				instrument.MasterInstrument.PriceLevel = 110;
				SuperDom saved = new SuperDom();
				saved.Show();
				saved.Instrument = instrument;
				ProgramStart.Click("File", "Workspaces", "Save");
				ProgramStart.Click("File", "Workspaces", "New");
				Assert.False(saved.Visible);
				ProgramStart.Click("File", "Workspaces", name);
				SuperDom restored = Application.OpenForms.OfType<SuperDom>().Single(f => f.Visible);
				Assert.Equal(instrument.ToString(), restored.Instrument.ToString());

				ProgramStart.ConnectSimulator();
				PriceLadder ladder = Ui.Field<PriceLadder>(restored, "priceLadder1");
				Assert.True(Ui.Until(() => Ui.Field<Array>(Ui.Field<object>(ladder, "priceLadderRows1"), "displayRows").Cast<object>().Any(r => Ui.Field<double>(r, "price") > 100), 8000), "prices");
				restored.Close();
				ProgramStart.Click("File", "Workspaces", "Save");
			});
		}
	}
}
