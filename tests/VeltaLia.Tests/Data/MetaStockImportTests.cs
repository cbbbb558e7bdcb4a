using System;
using System.Collections;
using System.IO;
using System.Linq;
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
		private const string Refusal = "Importing MetaStock data is not supported in the 64-bit version of VeltaLia. Please use the 32-bit version of VeltaLia to do this import.";

		/// <summary>
		/// The MetaStock importer as a 32-bit process runs it. Initialize runs the importer's own first: in this
		/// 64-bit process it shows its refusal and returns false. The 32-bit steps after its file dialog follow
		/// (the dialog's answer is the MASTER file's folder): the securities screen, then the reader.
		/// </summary>
		private class After32BitFileDialog : MetaStockImportType
		{
			public string Folder;
			public MetaStockImportInstrumentSelect Select;

			public override bool Initialize()
			{
				Assert.False(base.Initialize());
				Select = new MetaStockImportInstrumentSelect(Folder);
				Select.Show();
				Ui.Field<CheckBox>(Select, "cbxAll").Checked = true;
				Ui.Field<Button>(Select, "btnOK").PerformClick();
				if (Select.DialogResult != DialogResult.OK)
					return false;
				MLReaderClass reader = new MLReaderClass();
				reader.OpenDirectory(Folder);
				Set("selectedInstruments", Select.SelectedInstruments);
				Set("reader", reader);
				return true;
			}

			private void Set(string name, object value)
			{
				typeof(MetaStockImportType).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(this, value);
			}
		}

		/// <summary>
		/// The Historical Data Manager's MetaStock import: in a 64-bit process it shows its refusal and imports
		/// nothing; past the refusal, the securities screen lists the MASTER file's securities and the checked
		/// ones' daily records are read from their F*.DAT into the data folder.
		/// </summary>
		[Fact]
		public void MetaStockImportRefusesIn64BitAndPastItStoresDailyBarsOfMasterFile()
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
				Assert.True(global::VeltaLia.Cbi.Core.Is64Bit);
				// the bars folders of the program's data folder (its start makes them), which the manager lists
				foreach (string period in new string[] { "day", "minute", "tick" })
					Directory.CreateDirectory(global::VeltaLia.Cbi.Core.DbDir + period);
				HistoricalDataManager manager = new HistoricalDataManager();
				manager.Show();
				Ui.Field<TabControl>(manager, "tabControl").SelectedTab = Ui.Field<TabPage>(manager, "tbcImport");
				Application.DoEvents();
				ComboBox format = Ui.Field<ComboBox>(manager, "cboFormat");
				Button import = Ui.Field<Button>(manager, "btnImport");

				MetaStockImportType own = null;
				foreach (object item in format.Items)
					if (item.GetType() == typeof(MetaStockImportType))
						own = (MetaStockImportType) item;
				Assert.Equal("MetaStock", own.ToString());
				format.SelectedItem = own;
				import.PerformClick();
				Assert.Equal(new[] { Refusal }, Ui.Messages.ToArray());
				Assert.Empty(own.ImportedInstruments);

				Ui.Messages.Clear();
				After32BitFileDialog after = new After32BitFileDialog { Folder = dir };
				format.Items.Add(after);
				format.SelectedItem = after;
				import.PerformClick();
				Assert.Equal(new[] { Refusal }, Ui.Messages.ToArray());
				Assert.Equal(new object[] { "MSFT - MICROSOFT CORP" }, Ui.Field<CheckedListBox>(after.Select, "lstSecurities").Items.Cast<object>().ToArray());
				instrument = ExternalAdapter.GetInstrument("MSFT");
				Assert.NotNull(instrument);
				Assert.Same(instrument, Ui.Field<SortedList>(manager, "treeInstruments")["MSFT"]);
				manager.Close();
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
			bars.Dispose();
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
