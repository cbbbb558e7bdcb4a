/*
 * Records one log entry (message, level, category and creation time) and dispatches it.
 * ProcessEventArgs traces the entry, appends it under a lock to a shared log file, then queues
 * LogNow through Globals.SynchronizeInvoke so the Log subscribers get it there. The file writer is
 * opened on first use and reused afterwards.
 */
#region Using declarations
using System;
using System.Diagnostics;
using System.IO;
#endregion

namespace VeltaLia.Cbi
{
	/// <summary>
	/// One entry of the program's log. ProcessEventArgs writes it to the day's log file
	/// (log\log.yyyyMMdd.txt in the user data folder), to the trace, and hands it to the
	/// subscribers of Log on the UI thread.
	/// </summary>
	public class LogEventArgs : EventArgs
	{
		#region Variables
		private LogCategory				category;
		private LogLevel				logLevel;
		private static LogEventHandler	logEventHandler;
		/// <summary>
		/// Shared by all entries; opened in append mode on the first processed entry, named for the
		/// date at that moment, and kept open.
		/// </summary>
		internal static StreamWriter	logWriter	= null;
		private string					message;
		private DateTime				time;
		#endregion

		public LogEventArgs(string message) : this(message, LogLevel.Information, LogCategory.Default)
		{}

		public LogEventArgs(string message, LogLevel logLevel) : this(message, logLevel, LogCategory.Default)
		{}

		public LogEventArgs(string message, LogLevel logLevel, LogCategory category)
		{
			this.category	= category;
			this.logLevel	= logLevel;
			this.message	= message;
			// Time is taken here, not when processed, so file lines show when the entry was
			// created.
			this.time		= DateTime.Now;
		}

		#region Properties
		public LogCategory Category
		{
			get { return category; }
		}

		public LogLevel LogLevel
		{
			get { return logLevel; }
		}

		public string Message
		{
			get { return message; }
		}

		public DateTime Time
		{
			get { return time; }
		}
		#endregion

		/// <summary>
		/// Occurs for each log entry processed, on the UI thread.
		/// </summary>
		public static event LogEventHandler Log
		{
			add		{ lock (typeof(LogEventArgs)) logEventHandler += value; }
			remove	{ lock (typeof(LogEventArgs)) logEventHandler -= value; }
		}

		private static void LogNow(object arg)
		{
			// Copying the delegate keeps a concurrent unsubscribe from clearing it between the
			// check and the call.
			LogEventHandler handler = logEventHandler;
			if (handler != null)
				handler(null, (LogEventArgs) arg);
		}

		public static void ProcessEventArgs(LogEventArgs e)
		{
			Trace.WriteLine("Log: " + e.LogLevel + " " + e.Category + ": " + e.Message);
			// Taking the same lock as Log's add and remove serializes writes; a failure is only
			// traced, and a writer that failed to open stays null and is retried next time.
			lock (typeof(LogEventArgs))
				try
				{
					if (logWriter == null)
					{
						Directory.CreateDirectory(Core.UserDataDir + "log");
						logWriter = new StreamWriter(Core.UserDataDir + "log\\log." + DateTime.Now.ToString("yyyyMMdd") + ".txt", true);
					}
					logWriter.WriteLine(e.Time.ToString("yyyy-MM-dd HH:mm:ss:fff", Globals.CurrentCulture) + ";" + e.LogLevel + ";" + e.Category + ";" + e.Message);
					// Flushing each line leaves entries on disk even if the writer is never
					// closed.
					logWriter.Flush();
				}
				catch (Exception ex)
				{
					Trace.WriteLine("Cbi.LogEventArgs.ProcessEventArgs: unable to write log file: " + ex.Message);
				}

			// Delivery is asynchronous, so the caller never waits for subscribers; LogNow checks
			// again because they may unsubscribe meanwhile.
			if (logEventHandler != null)
				Globals.SynchronizeInvoke.AsyncInvoke(new Connection.WorkerArgs1(LogNow), new object[] { e });
		}

		public override string ToString()
		{
			return Time + " " + LogLevel + " " + Category + ": " + Message;
		}
	}
}
