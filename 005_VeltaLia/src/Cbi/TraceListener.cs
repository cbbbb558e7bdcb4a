/*
 * Sends all Trace output to a per-day file under the user data directory, stamping each line with
 * the time and copying it to the debugger output and, when enabled, to the TraceLog window. The
 * constructor sets the global switch level from config, opens today's file for append, and makes
 * itself the only registered listener. WriteLine and Close lock on the instance so that rollover,
 * writing and closing don't interleave, and once the writer is null, later lines are dropped.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using VeltaLia.Gui;

namespace VeltaLia.Cbi
{
	/// <summary>
	/// Trace output listener with automatic daily file rollover.
	/// A new file is created each day. File names are trace.YYYYMMDD.txt
	/// where YYYYMMDD is the date the file was opened.
	/// </summary>
	internal class TraceListener : DefaultTraceListener
	{
		#region Variables
		private DateTime nextDate;
		internal static TraceListener	traceListener = null;
		internal StreamWriter			traceWriter;
		#endregion

		/// <summary>
		/// Closes file.
		/// </summary>
		public override void Close()
		{
			try
			{
				lock (this)
				{
					if (traceWriter != null)
					{
						traceWriter.Close();
						traceWriter = null;
					}

					base.Close();
				}
			}
			catch (Exception)
			{
			}
		}

		internal TraceListener()
		{
			try
			{
				// The config value is parsed as a base-10 integer of combined flags; if it is
				// absent or can't be parsed, Connect and Order are added to the current level
				// instead.
				if (Globals.ConfigFile[Globals.ProductName] != null && Globals.ConfigFile[Globals.ProductName]["TraceLevel"] != null)
					Globals.TraceSwitch.Level = (TraceLevel) Convert.ToInt32(Globals.ConfigFile[Globals.ProductName]["TraceLevel"].InnerText, 10);
				else
				{
					Globals.TraceSwitch.Level |= TraceLevel.Connect;
					Globals.TraceSwitch.Level |= TraceLevel.Order;
				}
			}
			catch
			{
				Globals.TraceSwitch.Level |= TraceLevel.Connect;
				Globals.TraceSwitch.Level |= TraceLevel.Order;
			}

			DateTime now = DateTime.Now;
			string path = Core.UserDataDir + "trace\\" + "trace." + now.ToString("yyyyMMdd") + ".txt";

			// This is the midnight after opening, and WriteLine rolls over to a new file once the
			// clock passes it.
			nextDate = now.AddDays(1).Date;

			try
			{
				traceWriter	= new StreamWriter(path, true);
					
				// Only this instance stays registered, so every Trace call goes through the
				// rollover logic below.
				Trace.Listeners.Clear();
				Trace.Listeners.Add(this);

				Trace.WriteLine("******************* Session Start (Version " + typeof(Connection).Assembly.GetName().Version.ToString() + ") ******************* ");
			}
			catch (Exception ex)
			{
				traceWriter	= null;
				MessageBox.Show("Unable to open trace file '" + path + "': " + ex.Message,
					"Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Checks to see if a new file needs to be created (due to date change), then writes the message
		/// </summary>
		public override void WriteLine(string msg)
		{
			lock (this)
			{
				if (traceWriter == null)
					return;

				DateTime now = DateTime.Now;

				// The file is reopened under the current date; if that fails, traceWriter stays
				// null, so this line and every later one is skipped.
				if (now > nextDate)
				{
					if (traceWriter != null)
						traceWriter.Close();

					traceWriter = null;

					nextDate = now.AddDays(1).Date;
					string path = Core.UserDataDir + "trace\\" + "trace." + now.ToString("yyyyMMdd") + ".txt";

					try 
					{
						traceWriter = new StreamWriter(path, true);
					}
					catch (Exception ex)
					{
						traceWriter = null;
						MessageBox.Show("Unable to open trace file '" + path + "': " + ex.Message,
							"Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
				}

				if (traceWriter == null)
					return;

				msg = now.ToString("yyyy-MM-dd HH:mm:ss:fff ") + msg;

				// The base call also sends the stamped line to the debugger output, and flushing
				// after each line keeps the file current if the process ends abruptly.
				base.WriteLine(msg);
				traceWriter.WriteLine(msg);

				traceWriter.Flush();

				if (TraceLog.traceLog != null && !TraceLog.traceLog.ToFileOnly)
				{
					TraceLog.traceLog.TraceLine(msg);
				}
			}
		}
	}
}
