using System;
using System.IO;
using System.Windows.Forms;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui.Chart;
using VeltaLia.Tests.Start;
using Xunit;

namespace VeltaLia.Tests.Gui
{
	/// <summary>
	/// A chart of the contract current since the last roll date (TF 03-27 from 12/10/2026) shows
	/// the daily and minute bars imported for the contract before it (TF 12-26) up to that date and
	/// its own from that date on.
	/// </summary>
	public class ChartRollOverTests
	{
		[Fact]
		public void ImportedBarsBeforeAndAfterTheRollDateAreCharted()
		{
			TestEnvironment.Start();
			// in the user's folder, which stays: the file dialog opens next in the folder it was left in
			string[] files = { TestEnvironment.UserDataDir + "TF 12-26.Last.txt", TestEnvironment.UserDataDir + "TF 03-27.Last.txt" };
			File.WriteAllText(files[0], "20261208;2001;2002;2000;2001.5;10\r\n20261209;2002;2003;2001;2002.5;20\r\n20261209 143100;2002;2002.5;2001.5;2002.2;5\r\n");
			File.WriteAllText(files[1], "20261210;2010;2011;2009;2010.5;30\r\n20261211;2011;2012;2010;2011.5;40\r\n20261210 143100;2010;2010.5;2009.5;2010.2;6\r\n20261211 143100;2011;2011.5;2010.5;2011.2;7\r\n");
			string[] days = { "12/08 2001.5", "12/09 2002.5", "12/10 2010.5", "12/11 2011.5" }, minutes = { "12/09 14:31 2002.2", "12/10 14:31 2010.2", "12/11 14:31 2011.2" };
			// the bars folders the program's start makes
			foreach (string period in new string[] { "day", "minute", "tick" })
				Directory.CreateDirectory(global::VeltaLia.Cbi.Core.DbDir + period);
			try
			{
				ProgramStart.Run(() =>
				{
					Instrument.GetObject("TF 03-27").MasterInstrument.PriceLevel = 2000;
					ProgramStart.Click("Tools", "Historical Data Manager");
					HistoricalDataManager manager = global::VeltaLia.Gui.Globals.HistoricalDataManager;
					try
					{
						Ui.Field<TabControl>(manager, "tabControl").SelectedTab = Ui.Field<TabPage>(manager, "tbcImport");
						foreach (string file in files)
							ChartTraderTests.Dialog<Form>(() => Ui.Field<Button>(manager, "btnImport").PerformClick(), dialog =>
							{
								Ui.Field<ComboBox>(Ui.Field<FileDialog>(dialog, "owner"), "fileNameComboBox").Text = file;
								Ui.Field<Button>(Ui.Field<FileDialog>(dialog, "owner"), "openSaveButton").PerformClick();
							});
					}
					finally { manager.Close(); }
					// a simulated feed an earlier test left connected would give the chart its live bar before the connect
					ProgramStart.DisconnectSimulators();
					// back to the first day imported, whichever day the test runs
					int daysBack = (DateTime.Today - new DateTime(2026, 12, 8)).Days + 1;
					foreach (bool connected in new[] { false, true })
					{
						if (connected)
							ProgramStart.ConnectSimulator();
						Charted(new Period(PeriodType.Day, 1, MarketDataType.Last), daysBack, "MM/dd", days, connected);
						Charted(new Period(PeriodType.Minute, 1, MarketDataType.Last), daysBack, "MM/dd HH:mm", minutes, connected);
					}
				});
			}
			finally
			{
				foreach (string file in files)
					File.Delete(file);
				// the bars imported and the chart's bars cache
				foreach (string name in new[] { "TF 12-26", "TF 03-27" })
					foreach (string folder in Directory.GetDirectories(TestEnvironment.UserDataDir + "db", name, SearchOption.AllDirectories))
						Directory.Delete(folder, true);
			}
		}

		/// <summary>
		/// File > New > Chart... of TF 03-27 with the period and days back: its bars are those given
		/// (time and close), connected with the live bar after them.
		/// </summary>
		private static void Charted(Period period, int daysBack, string format, string[] expected, bool connected)
		{
			ChartBars dialog = ChartTraderTests.Dialog<ChartBars>(() => ProgramStart.Click("File", "New", "Chart..."), d =>
			{
				Ui.Field<TextBox>(d, "txtInstrument").Text = "TF 03-27";
				Ui.Field<Button>(d, "btnAdd").PerformClick();
				BarsData data = (BarsData) Ui.Field<ListBox>(d, "lstSeries").SelectedItem;
				data.Period = period;
				data.DaysBack = daysBack;
				data.From = data.To.AddDays(-daysBack);
				Ui.Field<Button>(d, "btnOk").PerformClick();
			});
			try
			{
				ChartControl chart = dialog.ChartForm.ChartControl;
				Func<int, string> shown = count =>
				{
					string text = string.Empty;
					for (int i = 0; chart.BarsArray.Length == 1 && i < Math.Min(count, chart.BarsArray[0].Count); i++)
						text += chart.BarsArray[0].GetTime(i).ToString(format) + " " + chart.BarsArray[0].GetClose(i) + "|";
					return text;
				};
				Ui.Until(() => shown(expected.Length) == string.Join("|", expected) + "|" && chart.BarsArray[0].Count > expected.Length == connected, 20000);
				Assert.Equal(string.Join("|", expected) + "|", shown(expected.Length));
				Bars bars = chart.BarsArray[0];
				Assert.True(connected ? bars.Count > expected.Length && bars.GetTime(expected.Length).Date == DateTime.Now.Date : bars.Count == expected.Length, shown(bars.Count));
			}
			finally { dialog.ChartForm.Close(); }
		}
	}
}
