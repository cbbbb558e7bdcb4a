// Stand-in for METALIBLib, the MetaStock reader the import calls, which no registry serves. Reads a MetaStock
// directory: the MASTER file lists the securities (symbol, name, file number, fields, periodicity), and F<n>.DAT
// holds a security's records as Microsoft Binary Format singles. Only the members VeltaLia.Core calls.
using System;
using System.Collections;
using System.IO;
using System.Text;

namespace METALIBLib
{
	public enum PERIODICITY { EOD = 0, Intraday = 1, Weekly = 2, Monthly = 3 }
	public enum INTERVAL { TF_1T = 0, TF_1M = 1, TF_OTHER = 2 }

	public interface MLRegistration
	{
		void SetRegistrationInfo(string name, string key);
	}

	/// <summary>The library's own registration; the managed reader needs none.</summary>
	public class MLRegistrationClass : MLRegistration
	{
		public void SetRegistrationInfo(string name, string key) { }
	}

	public class MLReaderClass
	{
		private const int MasterRecordLength = 53;

		private class Security
		{
			public int FileNumber;
			public int Fields;
			public string Symbol;
			public string Name;
			public char TimeFrame;
			public int TimeBase;
		}

		private readonly ArrayList securities = new ArrayList();
		private string directory;
		private BinaryReader data;
		private Security current;

		public PERIODICITY MaPeriodicity { get; private set; }
		public INTERVAL MaInterval { get; private set; }
		public int iSeRecordsLeft { get; private set; }
		public int iSeDate { get; private set; }
		public int iSeTime { get; private set; }
		public float dSeOpen { get; private set; }
		public float dSeHigh { get; private set; }
		public float dSeLow { get; private set; }
		public float dSeClose { get; private set; }
		public float dSeVolume { get; private set; }
		public float dSeOpenInt { get; private set; }

		/// <summary>Reads the MASTER file of a MetaStock directory.</summary>
		public void OpenDirectory(string path)
		{
			CloseDirectory();
			string master = Path.Combine(path, "MASTER");
			if (!File.Exists(master)) throw new FileNotFoundException("No MetaStock MASTER file in " + path, master);
			byte[] bytes = File.ReadAllBytes(master);
			for (int offset = MasterRecordLength; offset + MasterRecordLength <= bytes.Length; offset += MasterRecordLength)
			{
				Security s = new Security();
				s.FileNumber = bytes[offset];
				s.Fields = bytes[offset + 4];
				s.Name = Ascii(bytes, offset + 7, 16);
				s.TimeFrame = (char) bytes[offset + 33];
				s.TimeBase = BitConverter.ToUInt16(bytes, offset + 34);
				s.Symbol = Ascii(bytes, offset + 36, 14);
				if (s.FileNumber > 0 && s.Symbol.Length > 0) securities.Add(s);
			}
			directory = path;
		}

		/// <summary>The securities of the open directory: symbol to name, sorted by symbol.</summary>
		public SortedList ListSecurities()
		{
			if (directory == null) throw new InvalidOperationException("No MetaStock directory is open.");
			SortedList list = new SortedList(StringComparer.OrdinalIgnoreCase);
			foreach (Security s in securities)
				list[s.Symbol] = s.Name;
			return list;
		}

		public void CloseDirectory()
		{
			CloseSecurity();
			securities.Clear();
			directory = null;
		}

		/// <summary>Opens the data file of a security by its symbol and sets its periodicity and records left.</summary>
		public void OpenSecurityBySymbol(string symbol)
		{
			if (directory == null) throw new InvalidOperationException("No MetaStock directory is open.");
			CloseSecurity();
			Security found = null;
			foreach (Security s in securities)
				if (string.Equals(s.Symbol, symbol.Trim(), StringComparison.OrdinalIgnoreCase)) { found = s; break; }
			if (found == null) throw new ArgumentException("Symbol '" + symbol + "' is not in the MetaStock directory.");

			string file = Path.Combine(directory, "F" + found.FileNumber + ".DAT");
			if (!File.Exists(file)) file = Path.Combine(directory, "F" + found.FileNumber + ".MWD");
			data = new BinaryReader(File.OpenRead(file));
			current = found;
			int recordLength = found.Fields * 4;
			byte[] head = data.ReadBytes(recordLength);
			int lastRecord = head.Length >= 4 ? BitConverter.ToUInt16(head, 2) : 0;
			long inFile = data.BaseStream.Length / recordLength - 1;
			iSeRecordsLeft = (int) Math.Max(0, Math.Min(lastRecord - 1, inFile));

			switch (char.ToUpperInvariant(found.TimeFrame))
			{
				case 'I':	MaPeriodicity = PERIODICITY.Intraday; break;
				case 'W':	MaPeriodicity = PERIODICITY.Weekly; break;
				case 'M':	MaPeriodicity = PERIODICITY.Monthly; break;
				default:	MaPeriodicity = PERIODICITY.EOD; break;
			}
			MaInterval = found.TimeBase == 0 ? INTERVAL.TF_1T : found.TimeBase == 1 ? INTERVAL.TF_1M : INTERVAL.TF_OTHER;
		}

		public void CloseSecurity()
		{
			if (data != null) data.Close();
			data = null;
			current = null;
			iSeRecordsLeft = 0;
		}

		/// <summary>Reads the next record: date (yyyymmdd), time (hhmmss), open, high, low, close, volume, open interest.</summary>
		public void ReadDay()
		{
			if (current == null || iSeRecordsLeft <= 0) throw new InvalidOperationException("No record left to read.");
			float[] f = new float[current.Fields];
			for (int i = 0; i < f.Length; i++) f[i] = Mbf(data.ReadBytes(4));
			iSeRecordsLeft--;
			int k = 0;
			iSeDate = (int) Math.Round(f[k++]) + 19000000;
			iSeTime = current.Fields >= 8 ? (int) Math.Round(f[k++]) : 0;
			dSeOpen = current.Fields >= 6 ? f[k++] : float.NaN;
			dSeHigh = f[k++];
			dSeLow = f[k++];
			dSeClose = f[k++];
			if (float.IsNaN(dSeOpen)) dSeOpen = dSeClose;
			dSeVolume = k < f.Length ? f[k++] : 0;
			dSeOpenInt = k < f.Length ? f[k++] : 0;
		}

		/// <summary>Converts a Microsoft Binary Format single to an IEEE single.</summary>
		private static float Mbf(byte[] b)
		{
			if (b.Length < 4 || b[3] == 0) return 0f;
			int exponent = b[3] - 2;
			int bits = (b[2] & 0x80) << 24 | (exponent & 0xFF) << 23 | (b[2] & 0x7F) << 16 | b[1] << 8 | b[0];
			return BitConverter.ToSingle(BitConverter.GetBytes(bits), 0);
		}

		private static string Ascii(byte[] bytes, int offset, int length)
		{
			return Encoding.ASCII.GetString(bytes, offset, length).TrimEnd('\0', ' ');
		}
	}
}
