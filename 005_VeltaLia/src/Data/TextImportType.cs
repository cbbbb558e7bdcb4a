/*
 * An import source that reads one text file per instrument, driven by the importer's calls.
 * Initialize picks the files, NextInstrument opens the next one and sets Instrument, and
 * NextDataPoint parses one line into the inherited Time, price, Volume and PeriodType values.
 * Parsing goes on until the file ends or a line fails.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using VeltaLia.Cbi;
using VeltaLia.Gui.Design;

namespace VeltaLia.Data
{
	/// <summary>
	/// Imports the text files the Historical Data Manager exports ("&lt;instrument&gt;.&lt;type&gt;.txt",
	/// see Bars.Dump): one line a data point, "yyyyMMdd[ HHmmss];open[;high;low;close];volume".
	/// Lines with a time and one price are ticks, with a time and four prices minute bars, without
	/// a time daily bars.
	/// </summary>
	[DisplayName("Text")]
	public class TextImportType : ImportType
	{
		/// <summary>
		/// Fields may be split by ';' or ',', and both may be mixed within one line.
		/// </summary>
		private static readonly char[]	separators		= new char[] { ';', ',' };

		/// <summary>
		/// -1 before the first file; NextInstrument advances it before use.
		/// </summary>
		private int				fileIndex		= -1;
		private string[]		fileNames		= new string[0];
		private StreamReader	reader;

		public override void Dispose()
		{
			base.Dispose();
			if (reader != null)
				reader.Close();
			reader		= null;
			fileNames	= new string[0];
		}

		/// <summary>Files of the next import; Initialize asks for them when none are set.</summary>
		public string[] FileNames
		{
			get { return fileNames; }
			set { fileNames = value; }
		}

		public override bool Initialize()
		{
			// Reset so that the next NextInstrument starts at the first file; file names set
			// beforehand skip the dialog.
			fileIndex = -1;
			if (fileNames.Length > 0)
				return true;

			OpenFileDialog open		= new OpenFileDialog();
			open.InitialDirectory	= ImportType.LastImportDirectory;
			open.RestoreDirectory	= true;
			open.Title				= "Import Historical Data";
			open.Filter				= "Text|*.txt|All files|*.*";
			open.Multiselect		= true;

			if (open.ShowDialog() != DialogResult.OK || open.FileNames.Length == 0)
				return false;

			// Remembers the folder of the first chosen file for the next dialog.
			ImportType.LastImportDirectory	= new FileInfo(open.FileNames[0]).Directory.FullName;
			fileNames						= open.FileNames;
			return true;
		}

		public override bool NextDataPoint()
		{
			if (reader == null)
				return false;

			string line;
			// Blank lines are skipped; reaching the end of the file closes the reader and ends
			// this instrument.
			while ((line = reader.ReadLine()) != null && line.Trim().Length == 0)
				;
			if (line == null)
			{
				reader.Close();
				reader = null;
				return false;
			}

			string[]	fields	= line.Trim().Split(separators);
			string		stamp	= fields[0].Trim();
			try
			{
				// A stamp longer than 8 characters is parsed as date and time, otherwise as a date
				// alone.
				Time	= DateTime.ParseExact(stamp, stamp.Length > 8 ? "yyyyMMdd HHmmss" : "yyyyMMdd", CultureInfo.InvariantCulture);
				Open	= Instrument.MasterInstrument.Round2TickSize(double.Parse(fields[1], CultureInfo.InvariantCulture));
				// Three fields make a tick: in 'stamp;1234.5;10' all four prices equal the rounded
				// open and volume is 10. Any other count reads six fields, so a shorter line
				// throws and ends the file.
				if (fields.Length == 3)
				{
					PeriodType	= PeriodType.Tick;
					High		= Low = Close = Open;
					Volume		= long.Parse(fields[2], CultureInfo.InvariantCulture);
				}
				else
				{
					PeriodType	= stamp.Length > 8 ? PeriodType.Minute : PeriodType.Day;
					High		= Instrument.MasterInstrument.Round2TickSize(double.Parse(fields[2], CultureInfo.InvariantCulture));
					Low			= Instrument.MasterInstrument.Round2TickSize(double.Parse(fields[3], CultureInfo.InvariantCulture));
					Close		= Instrument.MasterInstrument.Round2TickSize(double.Parse(fields[4], CultureInfo.InvariantCulture));
					Volume		= long.Parse(fields[5], CultureInfo.InvariantCulture);
				}
			}
			catch (Exception e)
			{
				// A bad line is logged with its ordinal (DataPoints + 1), and the rest of this
				// file is skipped.
				LogEventArgs.ProcessEventArgs(new LogEventArgs(Instrument.FullName + ": data point " + (DataPoints + 1) + " is not valid: '" + line + "': " + e.Message, LogLevel.Error));
				reader.Close();
				reader = null;
				return false;
			}
			return true;
		}

		/// <summary>Opens the next file; its name up to the first '.' names the instrument.</summary>
		public override bool NextInstrument()
		{
			if (reader != null)
				reader.Close();
			reader = null;

			if (++fileIndex >= fileNames.Length)
				return false;

			string name	= Path.GetFileName(fileNames[fileIndex]);
			// 'ABC.Last.txt' looks up 'ABC'; a name with no '.' or with a leading '.' is used
			// whole.
			Instrument	= ExternalAdapter.GetInstrument(name.IndexOf('.') > 0 ? name.Substring(0, name.IndexOf('.')) : name);
			if (Instrument == null)
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs("Unable to import '" + fileNames[fileIndex] + "': Instrument is not supported by repository.", LogLevel.Error));
				// Returns true with no reader open, so NextDataPoint returns false at once and the
				// importer moves on to the next file.
				return true;
			}

			reader = new StreamReader(fileNames[fileIndex]);
			return true;
		}
	}
}
