using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using METALIBLib;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Tests.Gui;
using Xunit;

namespace VeltaLia.Tests.Data
{
	public class MetaStockImportTests
	{
		/// <summary>
		/// MetaStock's import past its dialogs: the securities screen lists the MASTER file's securities, and the
		/// checked ones are read from their F*.DAT. Initialize itself refuses on a 64-bit process (Core.Is64Bit),
		/// so this importer does what it does after the file dialog: the selection screen, then the reader.
		/// </summary>
		private class DirectoryImport : MetaStockImportType
		{
			public string Path;

			public override bool Initialize()
			{
				MetaStockImportInstrumentSelect select = new MetaStockImportInstrumentSelect(Path);
				select.Show();
				Ui.Field<CheckBox>(select, "cbxAll").Checked = true;
				Ui.Field<Button>(select, "btnOK").PerformClick();
				Assert.Equal(DialogResult.OK, select.DialogResult);
				MLReaderClass reader = new MLReaderClass();
				reader.OpenDirectory(Path);
				Set("selectedInstruments", select.SelectedInstruments);
				Set("reader", reader);
				return true;
			}

			private void Set(string name, object value)
			{
				typeof(MetaStockImportType).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(this, value);
			}
		}

		[Fact]
		public void DailyBarsImportedFromMetaStockDirectoryAreStored()
		{
			string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "m12-metastock");
			Directory.CreateDirectory(dir);
			// MASTER: a 53-byte header record, then one 53-byte record a security
			byte[] master = new byte[53 * 2];
			master[53] = 1;											// file number: F1.DAT
			master[53 + 4] = 7;										// fields: date open high low close volume open interest
			Text("MICROSOFT CORP", master, 53 + 7, 16);
			master[53 + 33] = (byte) 'D';
			Text("MSFT", master, 53 + 36, 14);
			File.WriteAllBytes(System.IO.Path.Combine(dir, "MASTER"), master);

			float[][] days = {
				new float[] { 1261207, 400.25f, 402f, 399.5f, 401.75f, 12000, 0 },
				new float[] { 1261208, 401.75f, 404.5f, 401f, 404f, 15000, 0 },
			};
			MemoryStream data = new MemoryStream();
			byte[] head = new byte[28];
			BitConverter.GetBytes((ushort) (days.Length + 1)).CopyTo(head, 2);	// last record number
			data.Write(head, 0, head.Length);
			foreach (float[] day in days)
				foreach (float value in day)
					data.Write(Mbf(value), 0, 4);
			File.WriteAllBytes(System.IO.Path.Combine(dir, "F1.DAT"), data.ToArray());

			Instrument instrument = null;
			Ui.Run(delegate
			{
				DirectoryImport import = new DirectoryImport { Path = dir };
				import.Import(false, MarketDataType.Last, TimeZoneInfo.Utc, false, false);
				instrument = ExternalAdapter.GetInstrument("MSFT");
				Assert.NotNull(instrument);
				Assert.Contains(instrument, import.ImportedInstruments.ToArray());
			});

			Bars bars = Bars.GetBars(instrument, new Period(PeriodType.Day, 1, MarketDataType.Last), new DateTime(2026, 12, 1), new DateTime(2026, 12, 10), Session.String2Session("@"), false, false);
			Assert.Equal(2, bars.Count);
			for (int i = 0; i < days.Length; i++)
			{
				Assert.Equal(new DateTime(2026, 12, 7 + i), bars.GetTime(i).Date);
				Assert.Equal(days[i][1], bars.GetOpen(i), 6);
				Assert.Equal(days[i][2], bars.GetHigh(i), 6);
				Assert.Equal(days[i][3], bars.GetLow(i), 6);
				Assert.Equal(days[i][4], bars.GetClose(i), 6);
				Assert.Equal((long) days[i][5], bars.GetVolume(i));
			}
		}

		private static void Text(string text, byte[] bytes, int offset, int length)
		{
			for (int i = 0; i < length; i++)
				bytes[offset + i] = i < text.Length ? (byte) text[i] : (byte) ' ';
		}

		/// <summary>An IEEE single as Microsoft Binary Format, as MetaStock stores its fields.</summary>
		private static byte[] Mbf(float value)
		{
			if (value == 0)
				return new byte[4];
			int bits = BitConverter.ToInt32(BitConverter.GetBytes(value), 0);
			int sign = (bits >> 31) & 1;
			int exponent = ((bits >> 23) & 0xFF) + 2;
			return new byte[] { (byte) bits, (byte) (bits >> 8), (byte) ((sign << 7) | ((bits >> 16) & 0x7F)), (byte) exponent };
		}
	}
}
