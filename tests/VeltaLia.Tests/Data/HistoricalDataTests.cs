using System;
using System.IO;
using VeltaLia.Cbi;
using VeltaLia.Data;
using Xunit;

namespace VeltaLia.Tests.Data
{
	public class HistoricalDataTests
	{
		/// <summary>
		/// Minute bars imported from text go into the data folder's bars files, are loaded back
		/// from there and exported to the same text.
		/// </summary>
		[Fact]
		public void MinuteBarsImportedFromTextReloadFromDataFolderAndExportToSameText()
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
			string export = file + ".export";
			Assert.True(bars.Dump(export, ';', false));
			Assert.Equal(text, File.ReadAllText(export).Replace("\r\n", "\n").Replace("\n", "\r\n"));
		}
	}
}
