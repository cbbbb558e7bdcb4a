/*
 * Reads historical bars from a MetaStock data directory through the METALIBLib reader and hands
 * them to the ImportType base one instrument and one record at a time. Initialize must succeed
 * first: it refuses 64-bit processes, asks for the MASTER file, registers the library once, lets
 * the user pick symbols and opens the directory. NextInstrument then walks the picked symbols,
 * mapping each to a repository instrument and opening its security. NextDataPoint fills Open,
 * High, Low, Close, Time and Volume on each call until that security runs out. Packed integer
 * dates and times are converted locally, with Globals.MinDate marking bad input.
 */
#region Using declarations
using System;
using System.IO;
using System.Collections;
using System.Windows.Forms;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui.Chart;
using VeltaLia.Gui.Design;
using METALIBLib;
#endregion

// This namespace holds all data types in this script
namespace VeltaLia.Data
{
	[DisplayName("MetaStock")]
	public class MetaStockImportType : ImportType
	{
		#region Variables
		private   bool				isRegistered      = false;
		/// <summary>
		/// Shared by all calls: opened on the directory in Initialize, moved to one security per
		/// NextInstrument and read record by record in NextDataPoint; while it is null no data is
		/// returned.
		/// </summary>
		private   MLReaderClass		reader;

		// the additional securities originally not in the file
		private   ArrayList		selectedInstruments;

		private ArrayList			countryPrefixes = new ArrayList();
		/// <summary>
		/// Index into selectedInstruments; starts at -1 because NextInstrument increments before
		/// reading, so its first call uses element 0.
		/// </summary>
		private	int				currentInstrumentIdx = -1;
		private	string			metastockpath = "";

		private	string[]		prefixList = new string[0];
		#endregion

		#region Conversion routine

		/// <summary>
		/// Converts a Metastock symbol by removing the leading country flags .
		/// 
		/// @ (italian market)
		/// ;  (french market)
		/// </summary>
		/// <param name="metaStockSymbol">The MetaStock symbol</param>
		/// <returns>A converted NT4.0 compliant symbol name</returns>
		internal static string ConvertInstrumentNameMS2NT(string metaStockSymbol)
		{
			// Only the first matching rule applies: '#' and '$' are dropped, a leading '.' becomes
			// '^', and otherwise the text after the first ';' or '@' is kept, but only if
			// something follows it. For example '$abc' gives 'ABC' and 'X@ABC' gives 'ABC', while
			// 'ABC;' stays 'ABC;'.
			string instrumentName = metaStockSymbol.ToUpper();

			if (instrumentName.StartsWith("#"))
				// UK Symbols
				instrumentName = instrumentName.Substring(1);
			else if (instrumentName.StartsWith("$"))
				// UK & USA Equities & Indices
				instrumentName = instrumentName.Substring(1);
			else if (instrumentName.StartsWith("."))
                // XETRA
				instrumentName = "^" + instrumentName.Substring(1);
			else if(instrumentName.IndexOf(";") > -1 && instrumentName.IndexOf(";") +1 < instrumentName.Length)
                // France
				instrumentName = instrumentName.Substring(instrumentName.IndexOf(";") +1);
			else if(instrumentName.IndexOf("@") > -1 && instrumentName.IndexOf("@") +1 < instrumentName.Length)
                // Italy & Portugal
				instrumentName = instrumentName.Substring(instrumentName.IndexOf("@") +1);
											

			return instrumentName;
		}
		#endregion 
		
		#region Public methods

		public override void Dispose()
		{
			base.Dispose();
			if (reader != null)
			{
				try
				{
					reader.CloseDirectory();
				}
				catch{}
			}
			// Cleared even if CloseDirectory threw, so later NextDataPoint calls return false
			// instead of using a closed reader.
			reader = null;
		}

		public override bool Initialize()
		{
			// The message states that MetaStock import needs the 32-bit build; returning false
			// stops the import before any dialog is shown.
			if(VeltaLia.Cbi.Core.Is64Bit)
			{
				MessageBox.Show("Importing MetaStock data is not supported in the 64-bit version of VeltaLia. Please use the 32-bit version of VeltaLia to do this import.", "Error on Import", MessageBoxButtons.OK);
				return false;
			}

            foreach (string prefix in prefixList)
                countryPrefixes.Add(prefix);

			OpenFileDialog open 			= new OpenFileDialog();
			open.InitialDirectory			= ImportType.LastImportDirectory;
			open.RestoreDirectory 			= true;
			open.Title						= "Import Historical Data";
			open.Filter             		= "MetaStock Masterfile|MASTER";
			open.Multiselect				= false;

			if (open.ShowDialog() == DialogResult.OK && open.FileNames.Length > 0) 
			{
				// register metalib if it isn't yet
				if (!isRegistered)
				{
					System.Diagnostics.Trace.WriteLine("Registering Metalib...");
					MLRegistration reg = new MLRegistrationClass();
					reg.SetRegistrationInfo("VeltaLia, LLC", "REGISTRATION_KEY");
					isRegistered      = true;
				}

				currentInstrumentIdx	= -1;	// Reset before import

				// Let the user select the MetaStock symbols to import
				metastockpath			= open.FileNames[0].ToLower().Replace("\\master","");
				MetaStockImportInstrumentSelect msumis = new MetaStockImportInstrumentSelect(metastockpath);
				if (msumis.ShowDialog() != DialogResult.OK)
					return false;

				// The remembered directory changes only after the user confirms the symbol
				// selection.
				ImportType.LastImportDirectory = new FileInfo(open.FileNames[0]).Directory.FullName;
				selectedInstruments     = msumis.SelectedInstruments;

				try
				{
					reader = new MLReaderClass();
					reader.OpenDirectory(metastockpath);
				}
				catch(Exception exp) 
				{
                    LogEventArgs.ProcessEventArgs(new LogEventArgs( "Unable to access MetaStock data directory: " + exp.Message, LogLevel.Error));
					return false;
				}
			}
			else
				return false;

			return true;
		}

		/// <summary>
		/// Converts an inputed MetaStock date into a .NET date.
		/// </summary>
		/// <param name="metaStockDate"></param>
		/// <returns>Date | MinDate</returns>
		private DateTime MetaStockDate2Date(int metaStockDate)
		{
			// Dates are packed as yyyymmdd in one integer. For 20000102, year = 2000, month =
			// floor(102 / 100) = 1 and day = 102 - 100 = 2. Values outside 10000..99999999, or
			// with month or day out of range, give Globals.MinDate.
			if (metaStockDate <= 99999999 && metaStockDate >= 10000)
			{
				// extract year and cancel it from metaStockDate
				double year = Math.Floor((double) (metaStockDate / 10000));
				// extract month and cancel it from metaStockDate
				double month = Math.Floor((double) ((metaStockDate - year * 10000) / 100 ));
				// extract day from metaStockDate
				double day = ((metaStockDate - year*10000) - (month*100));
				
				if (	!(month < 1 || month > 12) 
						&& !(day < 1 || day > 31)
					)
					return new DateTime((int) year, (int) month, (int) day);
				else
					return Globals.MinDate;
			}
			else
				return Globals.MinDate;
		}

		/// <summary>
		/// Converts an inputed MetaStock date into a .NET date.
		/// </summary>
		/// <param name="metaStockDate"></param>
		/// <returns>Date | MinDate</returns>
		private DateTime MetaStockDateTime2NTDateTime(int metaStockDate, int metaStockTime)
		{
			DateTime date = this.MetaStockDate2Date(metaStockDate);
			
			// Times are packed as hhmmss: 93015 gives hour 9, minute 30 and second 15, which are
			// added to the date's midnight. A time outside 0..240000, or with minute or second
			// above 59, gives Globals.MinDate.
			if (metaStockTime <= 240000 && metaStockTime >= 0)
			{
				// extract hour and cancel it from metaStockTime
				int hour = (int) Math.Floor((double)(metaStockTime/10000));
				// extract minute and cancel it from metaStockTime
				int minute = (int) Math.Floor((double)((metaStockTime-hour*10000)/100));
				// extract second and cancel it from metaStockTime
				double second = ((metaStockTime-hour*10000)-(minute*100));
				
				if (hour <= 24 && minute <= 59 && second <= 59)
					return date.AddHours(hour).AddMinutes(minute).AddSeconds((int) second);
				else
					return Globals.MinDate;
			}
			else
				return Globals.MinDate;
		}
		
		private DateTime MetaStockTickDateTime2NTDateTime(int metaStockDate, int metaStockTime)
		{
			DateTime date = this.MetaStockDate2Date(metaStockDate);
			
			// Only the lower six digits are read as hhmmss, and seconds are always set to 59. For
			// 1093000 the remainder 93000 gives 9:30:59 on the record's date. Negative times give
			// Globals.MinDate.
			if (metaStockTime < 0) 
				return Globals.MinDate;
			else
			{
				// extract hour and cancel it from metaStockTime
				int hour = (int) Math.Floor((double)((metaStockTime % 1000000)/10000));
				// extract minute and cancel it from metaStockTime
				int minute = (int) Math.Floor((double)(((metaStockTime % 1000000)-hour*10000)/100));
				// extract second and cancel it from metaStockTime
				double second = 59;
							
				if (hour <= 24 && minute <= 59)
					return date.AddHours(hour).AddMinutes(minute).AddSeconds((int) second);
				else
					return Globals.MinDate;
			}
		}
		
		public override bool NextDataPoint()
		{
			if (reader == null)
				return false;
			
			// Each branch returns false once the open security has no records left, closing it
			// first, which ends this instrument's data; otherwise ReadDay advances one record.
			if (reader.MaPeriodicity == PERIODICITY.EOD)
			{
				if (reader.iSeRecordsLeft == 0)
				{
					try { reader.CloseSecurity(); }
					catch { }

					return false;
				}

				reader.ReadDay();
				
				// Prices are rounded to the instrument's tick size, and Open is raised to Low when
				// it falls below it.
				Open	= Instrument.MasterInstrument.Round2TickSize(reader.dSeOpen);
				High	= Instrument.MasterInstrument.Round2TickSize(reader.dSeHigh);
				Low		= Instrument.MasterInstrument.Round2TickSize(reader.dSeLow);
				Close	= Instrument.MasterInstrument.Round2TickSize(reader.dSeClose);
				Time	= this.MetaStockDate2Date(reader.iSeDate);
				Volume	= (long) Math.Floor(reader.dSeVolume);

				if (Open < Low) Open = Low;

				// An unparseable date logs the record number, DataPoints + 1, and returns false,
				// which ends this instrument's data at that record.
				if (Time == Globals.MinDate) 
				{
                    VeltaLia.Cbi.LogEventArgs.ProcessEventArgs(new LogEventArgs(Instrument.FullName + ": Time stamp record " + (DataPoints+1) + " is not valid: " + Convert.ToString(reader.iSeDate), VeltaLia.Cbi.LogLevel.Error));
					return false;
				}
				
				return true;
			}
			else if (reader.MaPeriodicity == PERIODICITY.Intraday && reader.MaInterval == INTERVAL.TF_1M)
			{
                // Minute and tick period types are set here on each record, while NextInstrument
                // sets only Day.
                PeriodType = PeriodType.Minute;

				if (reader.iSeRecordsLeft == 0)
				{
					try { reader.CloseSecurity(); }
					catch { }

					return false;
				}

				reader.ReadDay();
				
				Open	= Instrument.MasterInstrument.Round2TickSize(reader.dSeOpen);
				High	= Instrument.MasterInstrument.Round2TickSize(reader.dSeHigh);
				Low		= Instrument.MasterInstrument.Round2TickSize(reader.dSeLow);
				Close	= Instrument.MasterInstrument.Round2TickSize(reader.dSeClose);
				Time	= this.MetaStockDateTime2NTDateTime(reader.iSeDate, reader.iSeTime);
				Volume	= (long) Math.Floor(reader.dSeVolume);

				if (Open < Low) Open = Low;

				if (Time == Globals.MinDate) 
				{
                    VeltaLia.Cbi.LogEventArgs.ProcessEventArgs(new LogEventArgs(Instrument.FullName + ": Time stamp record " + (DataPoints+1) + " is not valid: " + Convert.ToString(reader.iSeDate), VeltaLia.Cbi.LogLevel.Error));
					return false;
				}
				
				return true;
			}
			else if (reader.MaPeriodicity == PERIODICITY.Intraday && reader.MaInterval == INTERVAL.TF_1T)
			{
                PeriodType = PeriodType.Tick;

				if (reader.iSeRecordsLeft == 0)
				{
					try { reader.CloseSecurity(); }
					catch { }

					return false;
				}

				reader.ReadDay();
				
				// A tick record carries one price, so the close fills all four bar prices.
				Open	= Instrument.MasterInstrument.Round2TickSize(reader.dSeClose);
				High	= Instrument.MasterInstrument.Round2TickSize(reader.dSeClose);
				Low		= Instrument.MasterInstrument.Round2TickSize(reader.dSeClose);
				Close	= Instrument.MasterInstrument.Round2TickSize(reader.dSeClose);
				Time	= this.MetaStockTickDateTime2NTDateTime(reader.iSeDate, reader.iSeTime);
				Volume	= (long) Math.Floor(reader.dSeVolume);

				if (Time == Globals.MinDate) 
				{
                    VeltaLia.Cbi.LogEventArgs.ProcessEventArgs(new LogEventArgs(Instrument.FullName + ": Time stamp record " + (DataPoints+1) + " is not valid: " + Convert.ToString(reader.iSeDate), VeltaLia.Cbi.LogLevel.Error));
					return false;
				}
				
				return true;
			}

			// Periodicities other than end-of-day, 1-minute and tick yield no data.
			return false;
		}
		
		public override bool NextInstrument()
		{
			// The pre-increment moves past the previous symbol; a null list, left when Initialize
			// stopped before the selection, ends iteration at once.
			if (selectedInstruments != null && ++currentInstrumentIdx < selectedInstruments.Count)
			{
				// Cleared first so a failed lookup doesn't leave the previous instrument in place.
				Instrument				= null;
				string instrumentName	= (string)selectedInstruments[currentInstrumentIdx];
				string shortInstr		= MetaStockImportType.ConvertInstrumentNameMS2NT(instrumentName);
				
				Instrument				= ExternalAdapter.GetInstrument(shortInstr);

				if (Instrument == null)
				{
					VeltaLia.Cbi.LogEventArgs.ProcessEventArgs(
						new LogEventArgs("Unable to import data for MetaStock symbol '" + instrumentName + "': Instrument is not supported by repository.", 
						VeltaLia.Cbi.LogLevel.Error));
					// Returning true with Instrument null reports that this symbol is skipped
					// while iteration continues; the same holds when the security cannot be
					// opened.
					return true;
				}

				
				try
				{							
					reader.OpenSecurityBySymbol(instrumentName);
				}
				catch(Exception exp) 
				{
					VeltaLia.Cbi.LogEventArgs.ProcessEventArgs(
						new LogEventArgs("Unable to import data for MetaStock symbol '" + instrumentName + "': " + exp.Message, 
						VeltaLia.Cbi.LogLevel.Error));
					return true;
				}

				// PeriodType
				if (reader.MaPeriodicity == PERIODICITY.EOD)
					PeriodType = PeriodType.Day;
				else if (
					reader.MaPeriodicity == PERIODICITY.Intraday && 
					reader.MaInterval != INTERVAL.TF_1M &&
					reader.MaInterval != INTERVAL.TF_1T
					)
				{
					VeltaLia.Cbi.LogEventArgs.ProcessEventArgs(
						new LogEventArgs("Only import of 1 minute or tick data is supported.", 
						VeltaLia.Cbi.LogLevel.Error));

					try { reader.CloseSecurity(); }
					catch { }
					Instrument = null;
				}
				
				return true;
			}

			// False only when no selected symbols remain.
			return false;
		}
		#endregion
	}
}
