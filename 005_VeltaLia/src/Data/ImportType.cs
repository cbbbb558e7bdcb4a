using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using VeltaLia.Cbi;

namespace VeltaLia.Data
{
	/// <summary>
	/// Base of the historical data importers the Historical Data Manager lists (every ImportType
	/// of the loaded assemblies). Import asks the importer for its instruments (NextInstrument)
	/// and their data points (NextDataPoint, which sets Open ... Volume and Time) and writes them
	/// to the data folder as .ntd files; minute and daily bars may be generated from the data.
	/// </summary>
	public abstract class ImportType : IDisposable
	{
		/// <summary>
		/// One output series of an import: the .ntd file being written, replaced when the data
		/// reaches the next file.
		/// </summary>
		private class Target
		{
			private BarsBytes		barsBytes;
			private string			fileName;
			private Instrument		instrument;
			private Period			period;

			internal Target(Period period, Instrument instrument)
			{
				this.instrument	= instrument;
				this.period		= period;
			}

			internal void Add(double open, double high, double low, double close, long volume, DateTime time, bool asTick)
			{
				string name = BarsBytes.GetFileName(time, BarsType.GetInstance(period).BuiltFrom, period.MarketDataType, instrument);
				if (name != fileName)
				{
					Flush();
					// The imported data replaces the file: BarsBytes writes a new header and
					// appends one-tick records, so an older file would not match it.
					Directory.CreateDirectory(BarsBytes.GetDataDir(BarsType.GetInstance(period).BuiltFrom, instrument));
					if (File.Exists(name))
						File.Delete(name);
					barsBytes	= new BarsBytes(period, instrument, true);
					fileName	= name;
				}

				if (asTick)
				{
					// Bars generated from bars take their open, high and low as ticks without volume.
					if (open != close || high != close || low != close)
					{
						barsBytes.OnMarketDataNow(open, 0, time);
						barsBytes.OnMarketDataNow(high, 0, time);
						barsBytes.OnMarketDataNow(low, 0, time);
					}
					barsBytes.OnMarketDataNow(close, volume, time);
				}
				else
					barsBytes.ToBytes(open, high, low, close, volume, time);
			}

			internal void Flush()
			{
				if (barsBytes == null)
					return;
				barsBytes.Write(fileName);
				barsBytes.Close();
				barsBytes = null;
			}
		}

		private static string	lastImportDirectory		= string.Empty;

		private double			close;
		private int				dataPoints;
		private double			high;
		private ArrayList		importedInstruments		= new ArrayList();
		private Instrument		instrument;
		private double			low;
		private double			open;
		private PeriodType		periodType				= PeriodType.Minute;
		private DateTime		time;
		private long			volume;

		public double Close				{ get { return close; } set { close = value; } }

		/// <summary>Data points read so far for the current instrument</summary>
		public int DataPoints			{ get { return dataPoints; } }

		public virtual void Dispose()
		{}

		public double High				{ get { return high; } set { high = value; } }

		/// <summary>Instruments imported by the last Import</summary>
		public ArrayList ImportedInstruments { get { return importedInstruments; } }

		/// <summary>
		/// Imports all data points. Times given in timeZone are stored as local times (daily
		/// data keeps its dates).
		/// </summary>
		public void Import(bool showProgress, MarketDataType marketDataType, TimeZoneInfo timeZone, bool generateMinute, bool generateDay)
		{
			if (!Initialize())
				return;

			try
			{
				if (showProgress)
				{
					Gui.Globals.Progress.Initialize(0, false, null);
					Gui.Globals.Progress.Message = "Importing data...";
				}

				while (NextInstrument())
				{
					if (Instrument == null)
						continue;

					dataPoints = 0;
					Hashtable targets = new Hashtable();
					while (NextDataPoint())
					{
						dataPoints++;
						if (showProgress && dataPoints % 1000 == 0)
							Application.DoEvents();

						DateTime localTime = periodType == PeriodType.Day || timeZone == null ? Time : TimeZoneInfo.ConvertTime(Time, timeZone, TimeZoneInfo.Local);
						GetTarget(targets, periodType, marketDataType).Add(Open, High, Low, Close, Volume, localTime, false);
						if (generateMinute && periodType == PeriodType.Tick)
							GetTarget(targets, PeriodType.Minute, marketDataType).Add(Open, High, Low, Close, Volume, localTime, true);
						if (generateDay && periodType != PeriodType.Day)
							GetTarget(targets, PeriodType.Day, marketDataType).Add(Open, High, Low, Close, Volume, localTime, true);
					}

					foreach (Target target in targets.Values)
						target.Flush();

					if (dataPoints > 0)
					{
						Bars.ClearCache(Instrument);
						importedInstruments.Add(Instrument);
					}
				}
			}
			finally
			{
				if (showProgress)
					Gui.Globals.Progress.Terminate();
				Dispose();
			}
		}

		private Target GetTarget(Hashtable targets, PeriodType periodType, MarketDataType marketDataType)
		{
			Target target = (Target) targets[periodType];
			if (target == null)
				targets[periodType] = target = new Target(new Period(periodType, 1, marketDataType), Instrument);
			return target;
		}

		/// <summary>Asks for the source of the data (file dialog ...); false cancels the import.</summary>
		public abstract bool Initialize();

		public Instrument Instrument	{ get { return instrument; } set { instrument = value; } }

		/// <summary>Folder the last import read from</summary>
		public static string LastImportDirectory
		{
			get { return lastImportDirectory; }
			set { lastImportDirectory = value; }
		}

		public double Low				{ get { return low; } set { low = value; } }

		/// <summary>Reads the next data point of the current instrument; false at its end.</summary>
		public abstract bool NextDataPoint();

		/// <summary>Moves to the next instrument (Instrument null to skip it); false at the end.</summary>
		public abstract bool NextInstrument();

		public double Open				{ get { return open; } set { open = value; } }

		/// <summary>Period type of the data points: Tick, Minute or Day</summary>
		public PeriodType PeriodType	{ get { return periodType; } set { periodType = value; } }

		public DateTime Time			{ get { return time; } set { time = value; } }

		public override string ToString()
		{
			object[] attributes = GetType().GetCustomAttributes(typeof(Gui.Design.DisplayNameAttribute), true);
			return attributes.Length > 0 ? ((Gui.Design.DisplayNameAttribute) attributes[0]).DisplayName : GetType().Name;
		}

		public long Volume				{ get { return volume; } set { volume = value; } }
	}
}
