using System;
using System.IO;
using System.Windows.Forms;
using Infragistics.Win.UltraWinTree;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Tests.Gui;
using VeltaLia.Tests.Start;
using Xunit;

namespace VeltaLia.Tests.Data
{
	public class HistoricalDataTests
	{
		/// <summary>
		/// Minute bars imported from text go into the data folder's bars files, are loaded back
		/// from there, and the Historical Data Manager's Export tree lists the instrument and
		/// exports them to the same text.
		/// </summary>
		[Fact]
		public void MinuteBarsImportedFromTextReloadFromDataFolderAndExportFromExportTreeToSameText()
		{
			TestEnvironment.Start();
			string text =
				"20261207 143100;5000;5001;4999.75;5000.5;10\r\n" +
				"20261207 143200;5000.5;5002;5000.25;5001.75;20\r\n" +
				"20261208 150000;5002;5003;5001;5002.5;30\r\n";
			string file = Path.Combine(Path.GetTempPath(), "t9-import", "NQ 03-27.Last.txt");
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			File.WriteAllText(file, text);

			TextImportType import = new TextImportType();
			import.FileNames = new string[] { file };
			import.Import(false, MarketDataType.Last, TimeZoneInfo.Utc, false, false);
			Instrument instrument = Instrument.GetObject("NQ 03-27");
			Assert.Contains(instrument, import.ImportedInstruments.ToArray());

			Bars bars = Bars.GetBars(instrument, new Period(PeriodType.Minute, 1, MarketDataType.Last), new DateTime(2026, 12, 6), new DateTime(2026, 12, 9), Session.String2Session("@"), false, false);
			Assert.Equal(3, bars.Count);
			bars.Dispose();
			string export = file + ".export";
			File.Delete(export);
			// the bars folders the program's start makes
			foreach (string period in new string[] { "day", "minute", "tick" })
				Directory.CreateDirectory(global::VeltaLia.Cbi.Core.DbDir + period);
			ProgramStart.Run(delegate
			{
				ProgramStart.Click("Tools", "Historical Data Manager");
				HistoricalDataManager manager = global::VeltaLia.Gui.Globals.HistoricalDataManager;
				try
				{
					Ui.Field<TabControl>(manager, "tabControl").SelectedTab = Ui.Field<TabPage>(manager, "tbcExport");
					UltraTree tree = Ui.Field<UltraTree>(manager, "exportTree");
					Assert.True(tree.Nodes.IndexOf("NQ 03-27") >= 0, "not in the Export tree");
					tree.Nodes["NQ 03-27"].Expanded = true;
					tree.Nodes["NQ 03-27"].Nodes["NQ 03-27|Last"].Expanded = true;
					tree.ActiveNode = tree.Nodes["NQ 03-27"].Nodes["NQ 03-27|Last"].Nodes[0];
					Ui.Field<DateTimePicker>(manager, "startDateChooser").Value = new DateTime(2026, 12, 7);
					Ui.Field<DateTimePicker>(manager, "endDateChooser").Value = new DateTime(2026, 12, 8);
					// the save dialog answered with the export's file
					manager.BeginInvoke(new MethodInvoker(delegate
					{
						foreach (Form form in Application.OpenForms)
							if (form.Modal && form.GetType().Name == "DialogForm")
							{
								FileDialog dialog = Ui.Field<FileDialog>(form, "owner");
								Ui.Field<ComboBox>(dialog, "fileNameComboBox").Text = export;
								Ui.Field<Button>(dialog, "openSaveButton").PerformClick();
							}
					}));
					Ui.Field<Button>(manager, "btnExport").PerformClick();
					Assert.True(Ui.Until(() => Ui.Messages.Contains("Historical data successfully exported"), 15000), string.Join("|", Ui.Messages));
				}
				finally { manager.Close(); }
			});
			Assert.Equal(text, File.ReadAllText(export).Replace("\r\n", "\n").Replace("\n", "\r\n"));
		}
	}
}
