using System;
using System.Collections;
using System.Globalization;
using System.IO;
using VeltaLia.Cbi;

namespace VeltaLia.Data
{
	/// <summary>
	/// One user edit of historical data (Historical Data Manager): a bar or tick inserted, changed
	/// (Update) or excluded (Remove), with the original values it replaced. ToString gives the
	/// line the edit is stored as; the string constructor reads it back.
	/// </summary>
	public class BarsEdit
	{
		private double		close				= double.MinValue;
		private double		high				= double.MinValue;
		private double		low					= double.MinValue;
		private double		open				= double.MinValue;
		private Operation	operation			= Operation.Insert;
		private double		originalClose;
		private double		originalHigh;
		private double		originalLow;
		private double		originalOpen;
		private DateTime	originalTime		= Globals.MinDate;
		private long		originalVolume;
		private DateTime	time				= Globals.MinDate;
		private long		volume;

		public BarsEdit()
		{}

		public BarsEdit(string text)
		{
			string[] fields = text.Split('\t');
			operation		= (Operation) Enum.Parse(typeof(Operation), fields[0]);
			time			= new DateTime(long.Parse(fields[1], CultureInfo.InvariantCulture));
			open			= double.Parse(fields[2], CultureInfo.InvariantCulture);
			high			= double.Parse(fields[3], CultureInfo.InvariantCulture);
			low				= double.Parse(fields[4], CultureInfo.InvariantCulture);
			close			= double.Parse(fields[5], CultureInfo.InvariantCulture);
			volume			= long.Parse(fields[6], CultureInfo.InvariantCulture);
			originalTime	= new DateTime(long.Parse(fields[7], CultureInfo.InvariantCulture));
			originalOpen	= double.Parse(fields[8], CultureInfo.InvariantCulture);
			originalHigh	= double.Parse(fields[9], CultureInfo.InvariantCulture);
			originalLow		= double.Parse(fields[10], CultureInfo.InvariantCulture);
			originalClose	= double.Parse(fields[11], CultureInfo.InvariantCulture);
			originalVolume	= long.Parse(fields[12], CultureInfo.InvariantCulture);
		}

		public double Close				{ get { return close; } set { close = value; } }
		public double High				{ get { return high; } set { high = value; } }
		public double Low				{ get { return low; } set { low = value; } }
		public double Open				{ get { return open; } set { open = value; } }
		public Operation Operation		{ get { return operation; } set { operation = value; } }
		public double OriginalClose		{ get { return originalClose; } set { originalClose = value; } }
		public double OriginalHigh		{ get { return originalHigh; } set { originalHigh = value; } }
		public double OriginalLow		{ get { return originalLow; } set { originalLow = value; } }
		public double OriginalOpen		{ get { return originalOpen; } set { originalOpen = value; } }
		public DateTime OriginalTime	{ get { return originalTime; } set { originalTime = value; } }
		public long OriginalVolume		{ get { return originalVolume; } set { originalVolume = value; } }
		public DateTime Time			{ get { return time; } set { time = value; } }
		public long Volume				{ get { return volume; } set { volume = value; } }

		public override string ToString()
		{
			return string.Join("\t", new string[] {
				operation.ToString(), time.Ticks.ToString(CultureInfo.InvariantCulture),
				open.ToString("R", CultureInfo.InvariantCulture), high.ToString("R", CultureInfo.InvariantCulture),
				low.ToString("R", CultureInfo.InvariantCulture), close.ToString("R", CultureInfo.InvariantCulture),
				volume.ToString(CultureInfo.InvariantCulture), originalTime.Ticks.ToString(CultureInfo.InvariantCulture),
				originalOpen.ToString("R", CultureInfo.InvariantCulture), originalHigh.ToString("R", CultureInfo.InvariantCulture),
				originalLow.ToString("R", CultureInfo.InvariantCulture), originalClose.ToString("R", CultureInfo.InvariantCulture),
				originalVolume.ToString(CultureInfo.InvariantCulture) });
		}
	}

	/// <summary>
	/// The edits of one instrument, period type and market data type, in time order; stored as
	/// "&lt;data dir&gt;\&lt;market data type&gt;.nte", one edit a line.
	/// </summary>
	public class BarsEditCollection : IEnumerable
	{
		private ArrayList edits = new ArrayList();

		public BarsEditCollection()
		{}

		/// <summary>Reads the edits of the file; a missing file gives no edits.</summary>
		public BarsEditCollection(string fileName)
		{
			if (!File.Exists(fileName))
				return;
			foreach (string line in File.ReadAllLines(fileName))
				if (line.Length > 0)
					Add(new BarsEdit(line));
		}

		public BarsEdit this[int index] { get { return (BarsEdit) edits[index]; } }

		/// <summary>Inserts the edit after those with the same or an earlier time.</summary>
		public void Add(BarsEdit barsEdit)
		{
			int i = edits.Count;
			while (i > 0 && ((BarsEdit) edits[i - 1]).Time > barsEdit.Time)
				i--;
			edits.Insert(i, barsEdit);
		}

		public void Clear()
		{
			edits.Clear();
		}

		public int Count { get { return edits.Count; } }

		public IEnumerator GetEnumerator()
		{
			return edits.GetEnumerator();
		}

		public static string GetFileName(PeriodType periodType, MarketDataType marketDataType, Instrument instrument)
		{
			return BarsBytes.GetDataDir(periodType, instrument) + @"\" + marketDataType + ".nte";
		}

		public void Remove(BarsEdit barsEdit)
		{
			edits.Remove(barsEdit);
		}

		/// <summary>Writes the edits; with none left the file is deleted.</summary>
		public void Write(string fileName)
		{
			if (edits.Count == 0)
			{
				if (File.Exists(fileName))
					File.Delete(fileName);
				return;
			}

			Directory.CreateDirectory(Path.GetDirectoryName(fileName));
			using (StreamWriter writer = new StreamWriter(fileName, false))
				foreach (BarsEdit barsEdit in edits)
					writer.WriteLine(barsEdit.ToString());
		}
	}

	/// <summary>
	/// The edit collections of the Historical Data Manager by instrument, market data type and
	/// period type.
	/// </summary>
	public class BarsEditDictionary
	{
		private Hashtable collections = new Hashtable();

		public BarsEditCollection this[Instrument instrument, MarketDataType marketDataType, PeriodType periodType]
		{
			get { return (BarsEditCollection) collections[GetKey(instrument, marketDataType, periodType)]; }
		}

		public void Add(Instrument instrument, MarketDataType marketDataType, PeriodType periodType, BarsEditCollection barsEditCollection)
		{
			collections[GetKey(instrument, marketDataType, periodType)] = barsEditCollection;
		}

		private static string GetKey(Instrument instrument, MarketDataType marketDataType, PeriodType periodType)
		{
			return instrument.FullName + "|" + marketDataType + "|" + periodType;
		}
	}
}
