using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Infragistics.Win.UltraWinGrid;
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
		/// <summary>The text, written to the file (named for its instrument and data type), imported as the historical data manager imports it.</summary>
		private static TextImportType Import(string file, string text)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			File.WriteAllText(file, text);
			TextImportType import = new TextImportType();
			import.FileNames = new string[] { file };
			import.Import(false, MarketDataType.Last, TimeZoneInfo.Utc, false, false);
			return import;
		}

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
			string file = Path.Combine(Path.GetTempPath(), "t9-import", "NQ 12-26.Last.txt");
			TextImportType import = Import(file, text);
			Instrument instrument = Instrument.GetObject("NQ 12-26");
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
					Assert.True(tree.Nodes.IndexOf("NQ 12-26") >= 0, "not in the Export tree");
					tree.Nodes["NQ 12-26"].Expanded = true;
					tree.Nodes["NQ 12-26"].Nodes["NQ 12-26|Last"].Expanded = true;
					tree.ActiveNode = tree.Nodes["NQ 12-26"].Nodes["NQ 12-26|Last"].Nodes[0];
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

		/// <summary>
		/// Imported 1-minute bars asked for at 5 minutes in the instrument's session are built
		/// into 5-minute bars: open of the first, high and low of all, close of the last, volumes summed.
		/// </summary>
		[Fact]
		public void MinuteBarsImportedFromTextBuildFiveMinuteBars()
		{
			TestEnvironment.Start();
			string text = string.Empty;
			for (int i = 1; i <= 10; i++)
				text += "20261118 1" + (400 + i).ToString("000") + "00;" + (24000 + i) + ";" + (24005 + i) + ";" + (23995 + i) + ";" + (24001 + i) + ";" + i + "\r\n";
			Import(Path.Combine(Path.GetTempPath(), "five-import", "FDAX 12-26.Last.txt"), text);

			Instrument instrument = Instrument.GetObject("FDAX 12-26");
			Bars bars = Bars.GetBars(instrument, new Period(PeriodType.Minute, 5, MarketDataType.Last), new DateTime(2026, 11, 17), new DateTime(2026, 11, 19), instrument.MasterInstrument.Session, false, false);
			Assert.Equal(2, bars.Count);
			Assert.Equal(new object[] { new DateTime(2026, 11, 18, 14, 5, 0), 24001.0, 24010.0, 23996.0, 24006.0, 15L }, new object[] { bars.GetTime(0), bars.GetOpen(0), bars.GetHigh(0), bars.GetLow(0), bars.GetClose(0), bars.GetVolume(0) });
			bars.Dispose();
		}

		/// <summary>
		/// A bar of a fresh import (no edit log yet) changed and another excluded in the Historical
		/// Data Manager's Edit tab are saved: the bars file holds the change without the excluded bar,
		/// and the manager opened again reads them back from its edit log.
		/// </summary>
		[Fact]
		public void BarOfFreshImportChangedAndExcludedAreSavedAndReadBack()
		{
			TestEnvironment.Start();
			Import(Path.Combine(Path.GetTempPath(), "edit-import", "ZB 12-26.Last.txt"), "20261116 143100;115;115.5;114.5;115.25;10\r\n20261116 143200;115.25;116;115;115.5;20\r\n20261116 143300;115.5;116.25;115.25;116;30\r\n");
			DateTime changed = new DateTime(2026, 11, 16, 14, 31, 0), excluded = changed.AddMinutes(1);
			ProgramStart.Run(delegate
			{
				for (int pass = 0; pass < 2; pass++)
				{
					ProgramStart.Click("Tools", "Historical Data Manager");
					HistoricalDataManager manager = global::VeltaLia.Gui.Globals.HistoricalDataManager;
					try
					{
						Ui.Field<TabControl>(manager, "tabControl").SelectedTab = Ui.Field<TabPage>(manager, "tbcEdit");
						UltraTree tree = Ui.Field<UltraTree>(manager, "dataSeriesTree");
						UltraTreeNode node = tree.Nodes["ZB 12-26"];
						for (; node.Level < 4; node = node.Nodes[0])	// Last, Minute, the year, the day
							node.Expanded = true;
						tree.ActiveNode = node;
						UltraGrid grid = Ui.Field<UltraGrid>(manager, "grdEdit");
						UltraGridRow changedRow = null, excludedRow = null;
						foreach (UltraGridRow row in grid.Rows)
							if ((DateTime) row.Cells["Time"].Value == changed)
								changedRow = row;
							else if ((DateTime) row.Cells["Time"].Value == excluded)
								excludedRow = row;
						if (pass == 1)
						{
							Assert.Equal(115.0, changedRow.Cells["Close"].Value);
							Assert.NotEqual(System.Drawing.Color.Yellow, changedRow.Cells["High"].Appearance.BackColor);	// only the changed price is marked
							Assert.Equal("Changed", changedRow.Cells["Status"].Value);
							Assert.Equal("Excluded", excludedRow.Cells["Status"].Value);
							break;
						}
						// the close typed into its cell, the other bar excluded from the grid's menu, then Save
						grid.ActiveCell = changedRow.Cells["Close"];
						DataGridViewCellValueEventArgs e = new DataGridViewCellValueEventArgs(grid.CurrentCell.ColumnIndex, grid.CurrentCell.RowIndex);
						e.Value = "115";
						typeof(DataGridView).GetMethod("OnCellValuePushed", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(grid, new object[] { e });
						grid.ActiveRow = excludedRow;
						foreach (ToolStripItem item in grid.ContextMenuStrip.Items)
							if (item.Text == "Exclude")
								item.PerformClick();
						Ui.Field<Button>(manager, "btnSaveEdits").PerformClick();
					}
					finally { manager.Close(); }
				}
				InstrumentList.GetObject("Futures").OnUpdated(null);	// a list saved once the manager is closed
			});
			Bars bars = Bars.GetBars(Instrument.GetObject("ZB 12-26"), new Period(PeriodType.Minute, 1, MarketDataType.Last), new DateTime(2026, 11, 15), new DateTime(2026, 11, 17), Session.String2Session("@"), false, false);
			Assert.Equal(2, bars.Count);
			Assert.Equal(115.0, bars.GetClose(0));
			Assert.Equal(changed.AddMinutes(2), bars.GetTime(1));
		}

		/// <summary>
		/// A tick row added in the Historical Data Manager's Edit tab (Add Row Above) gets its time,
		/// so with its price and volume typed in it is saved into the ticks file.
		/// </summary>
		[Fact]
		public void TickRowAddedInEditTabIsSaved()
		{
			TestEnvironment.Start();
			Import(Path.Combine(Path.GetTempPath(), "tick-edit-import", "YM 12-26.Last.txt"), "20261117 143105;48000;5\r\n20261117 143110;48001;7\r\n");
			foreach (string period in new string[] { "day", "minute", "tick" })
				Directory.CreateDirectory(global::VeltaLia.Cbi.Core.DbDir + period);
			ProgramStart.Run(delegate
			{
				ProgramStart.Click("Tools", "Historical Data Manager");
				HistoricalDataManager manager = global::VeltaLia.Gui.Globals.HistoricalDataManager;
				try
				{
					Ui.Field<TabControl>(manager, "tabControl").SelectedTab = Ui.Field<TabPage>(manager, "tbcEdit");
					UltraTree tree = Ui.Field<UltraTree>(manager, "dataSeriesTree");
					UltraTreeNode node = tree.Nodes["YM 12-26"];
					for (; node.Level < 5; node = node.Nodes[0])	// Last, Tick, the year, the day, the hour
						node.Expanded = true;
					tree.ActiveNode = node;
					UltraGrid grid = Ui.Field<UltraGrid>(manager, "grdEdit");
					grid.ActiveRow = grid.Rows[0];
					grid.ContextMenuStrip.Items[0].PerformClick();
					UltraGridRow added = null;
					foreach (UltraGridRow row in grid.Rows)
						if (row.Cells["Status"].Text == "Added")
							added = row;
					foreach (string column in new string[] { "Price", "Volume" })
					{
						grid.ActiveCell = added.Cells[column];
						DataGridViewCellValueEventArgs e = new DataGridViewCellValueEventArgs(grid.CurrentCell.ColumnIndex, grid.CurrentCell.RowIndex);
						e.Value = column == "Price" ? "48002" : "9";
						typeof(DataGridView).GetMethod("OnCellValuePushed", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(grid, new object[] { e });
					}
					Ui.Field<Button>(manager, "btnSaveEdits").PerformClick();
				}
				finally { manager.Close(); }
			});
			Bars bars = Bars.GetBars(Instrument.GetObject("YM 12-26"), new Period(PeriodType.Tick, 1, MarketDataType.Last), new DateTime(2026, 11, 16), new DateTime(2026, 11, 18), Session.String2Session("@"), false, false);
			Assert.Equal(3, bars.Count);
			Assert.Equal(48002.0, bars.GetClose(2));
			bars.Dispose();
		}
	}
}
