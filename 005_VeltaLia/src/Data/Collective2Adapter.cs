/*
 * Queues trading order signals and posts each one to the Collective2 signal HTTP interface on one
 * background thread. SendSignal drops instruments that have no mapping and adds the rest to the
 * shared queue under a lock on signals. It starts the worker the first time and pulses syncSignals
 * to wake it. SignalThreadProc waits while the queue is empty, moves queued items into signalsTmp
 * and tries each signal up to five times. When the fifth attempt fails, it sets ignoreSignals,
 * clears the queue and shows a form that lists the unsent orders.
 */
using System;
using System.IO;
using System.Net;
using System.Collections;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using VeltaLia.Cbi;
using VeltaLia.Gui;
using Globals = VeltaLia.Cbi.Globals;

namespace VeltaLia.Data
{
	/// <summary>
	/// Collective2 Adapter Client.
	/// </summary>
	public class Collective2Adapter
	{
		/// <summary>
		/// Null until SendSignal accepts its first signal; SendSignal creates the thread only while
		/// this is null.
		/// </summary>
		static Thread collective2Thread;

		/// <summary>
		/// Application termination: stops the signal thread.
		/// </summary>
		internal static void ApplicationExit()
		{
			// The null check and the reset share syncSignals, the lock the worker waits on.
			lock (syncSignals)
			{
				if (VeltaLia.Data.Collective2Adapter.collective2Thread != null)
				{
					VeltaLia.Data.Collective2Adapter.collective2Thread.Abort();
				}
				VeltaLia.Data.Collective2Adapter.collective2Thread = null;
			}
			return;
		}

		/// <returns>Number of pending Collective2 order signals</returns>
		public static int PendingSignals
		{
			get
			{
				return signalsTmp.Count + signals.Count;
			}
		}

		/// <summary>
		/// Show Error Form.
		/// </summary>
		private static void ShowFormNow(object o)
		{
			Sound s;
			s = new VeltaLia.Gui.Sound(VeltaLia.Gui.SoundType.Announcement);
			s.Play();
			// Runs on the UI thread through AsyncInvoke; o is the newline-separated order list
			// built by the worker.
			new Collective2ErrorForm() {txtOrders = {Text = (string) o}}.Show();
			return;
		}

		private static void SignalThreadProc()
		{
			while (true)
			{
				lock (syncSignals)
				{
					// The worker leaves the loop only here: when the application is exiting and
					// the queue is empty, or when the wait is aborted.
					if (signals.Count == 0)
					{
						if (VeltaLia.Gui.Globals.ApplicationExiting)
							break;

						try
						{
							// Wait releases syncSignals until SendSignal pulses it; a wakeup with
							// an empty queue just copies an empty batch and loops again.
							Monitor.Wait(syncSignals);
						}
						catch (ThreadAbortException)
						{
							break;
						}
					}
				}

				// Once a signal has failed five times, queued items are no longer sent and the
				// loop goes back to waiting.
				if (ignoreSignals)
					continue;

				// The queue itself is guarded by locking signals, separate from syncSignals, which
				// is used only for waiting and waking.
				lock (signals)
				{
					// atomically copy Signal onto a tmp buffer
					signalsTmp = (ArrayList) signals.Clone();
					signals.Clear();
				}

				for (int i = 0; i < signalsTmp.Count; i++)
				{
					string instrumentType = string.Empty;
					Signal signal = (Signal) signalsTmp[i];

					string symbol = ToNative(signal.order.Instrument);
					if (symbol.Length == 0)
						continue;

					// Only currency, future and stock map to an instrument parameter; any other
					// type is logged as an alert and skipped without a request.
					switch (signal.order.Instrument.MasterInstrument.InstrumentType)
					{
						case InstrumentType.Currency:	instrumentType = @"forex";	break;
						case InstrumentType.Future:		instrumentType = @"future"; break;
						case InstrumentType.Stock:		instrumentType = @"stock";	break;
						default:
							LogEventArgs.ProcessEventArgs(new LogEventArgs(@"Collective2 signal processing: " +
								"Instrument type '" + signal.order.Instrument.MasterInstrument.InstrumentType +
								"' is not supported.", LogLevel.Alert, LogCategory.Order));
							continue;
					}

					// Keeps this default text unless a response carries an errortype; the final
					// alert reports it.
					string lastResponse = @"Failed to process signal.";
					Version version = Assembly.GetAssembly(typeof(VeltaLia.Cbi.Connection)).GetName().Version;

					// The URL is rebuilt on each attempt, so timestamprel gives the milliseconds
					// since signalTime at that attempt. Buy maps to BTO, BuyToCover to BTC, and
					// any other action to SSHORT for stocks or STO otherwise. For sourceversion,
					// Major 7, Minor 0, Build 3 and Revision 5 give 700000 + 0 + 300 + 5 = 700305;
					// a Build of 10 or more is added unscaled.
					for (int retryCount = 1; retryCount <= 5; retryCount++)
					{
						// The signal host is a setting (Config.xml Servers/api.collective2.com), this machine by default.
						string requestString =
							@"http://" + Globals.Server2Address("api.collective2.com") + @"/cgi-perl/signal.mpl?cmd=signal&"
							+ @"systemid=" + WebUtility.UrlEncode(signal.systemId)
							+ @"&pw=" + WebUtility.UrlEncode(signal.password)
							+ @"&action=" + (signal.order.OrderAction == OrderAction.Buy ? @"BTO" :
								signal.order.OrderAction == OrderAction.BuyToCover ? @"BTC" :
								signal.order.Instrument.MasterInstrument.InstrumentType == InstrumentType.Stock ? @"SSHORT" : @"STO")
							+ @"&quant=" + signal.quantity
							+ @"&instrument=" + instrumentType
							+ @"&symbol=" + WebUtility.UrlEncode(symbol)
							+ @"&duration=" + (signal.order.TimeInForce == TimeInForce.Gtc ? @"GTC" : @"DAY")
							+ @"&timestamprel=" + (int) (DateTime.Now.Subtract(signal.signalTime)).TotalMilliseconds
							+ @"&sequence=" + signal.signalId
							+ @"&sourcecode=" + (License.LicenseType == LicenseType.Regular && VeltaLia.Cbi.License.IsMultiBroker ? @"NTP" : @"NTF")
							+ @"&sourceversion=" + (version.Major * 100000 + version.Minor * 10000 + (version.Build < 10 ? version.Build * 100 : version.Build) + version.Revision);

						// request string without the password, for tracing and logging
						string logString = requestString.Replace(@"&pw=" + WebUtility.UrlEncode(signal.password), @"&pw=********");

						if (Globals.TraceSwitch.Order)
							Trace.WriteLine(@"(" + signal.order.Account.Connection.Name + @") Data.Collective2Adapter.Signal: requestString='" + logString + @"'");

						string responseStream = string.Empty;
						try
						{
							// Create a request for the URL.		
							WebRequest webRequest = WebRequest.Create(requestString);
							// Each attempt waits at most 30000 ms for the response.
							webRequest.Timeout = 30000;

							// Get the response.
							HttpWebResponse webResponse = (HttpWebResponse) webRequest.GetResponse();

							XmlDocument xmlResponse = new XmlDocument();
							// With no resolver, loading the response does not fetch external
							// resources.
							xmlResponse.XmlResolver = null;
							// The response is closed, else it keeps one of the host's two connections and
							// the third signal's requests time out.
							using (webResponse)
								responseStream = new StreamReader(webResponse.GetResponseStream()).ReadToEnd();
							xmlResponse.LoadXml(responseStream);
							// An errortype element overwrites lastResponse, even if a later
							// attempt succeeds.
							if (xmlResponse["collective2"]["errortype"] != null)
								lastResponse = xmlResponse["collective2"]["errortype"].InnerText;

							// duplicate signal that has been resubmitted
							if (lastResponse == @"SequenceID Repeated")
								break;

							// Success needs a non-empty signalid and a status that is absent or
							// not "error"; anything else falls through to the next attempt.
							if (xmlResponse["collective2"]["signalid"] != null && xmlResponse["collective2"]["signalid"].InnerText.Length > 0)
							{
								if (xmlResponse["collective2"]["status"] == null || xmlResponse["collective2"]["status"].InnerText != @"error")
								{
									if (Globals.TraceSwitch.Order)
										Trace.WriteLine(@"(" + signal.order.Account.Connection.Name + @") Data.Collective2Adapter.Success: " + logString);
									LogEventArgs.ProcessEventArgs(new LogEventArgs(@"Collective2 signal (" +
										xmlResponse["collective2"]["signalid"].InnerText + @") processed successfully: " + logString, LogLevel.Information, LogCategory.Order));
									break;
								}
							}
						}
						catch (Exception e)
						{
							// Network, timeout and XML parse errors are traced, and the attempt
							// counts as failed.
							if (Globals.TraceSwitch.Order)
								Trace.WriteLine(@"(" + signal.order.Account.Connection.Name + @") Data.Collective2Adapter.Failure1: " + e.Message + @": " + responseStream);
						}

						// This runs only after the fifth failed attempt, never after a break for
						// success or a repeated sequence.
						if (retryCount == 5)
						{
							if (Globals.TraceSwitch.Order)
								Trace.WriteLine(@"(" + signal.order.Account.Connection.Name + @") Data.Collective2Adapter.Failure2: " + logString);

							LogEventArgs.ProcessEventArgs(new LogEventArgs(@"Collective2 signal processing: " + lastResponse +
								@" You need to restart " + Globals.ProductName + @": " + signal.order,
								LogLevel.Alert, LogCategory.Order));

							// dump out pending signals
							string orders = string.Empty;
							// Starting at i includes the signal that just failed and the rest of
							// this batch.
							for (int j = i; j < signalsTmp.Count; j++)
								orders += ((Signal) signalsTmp[j]).order + "\r\n";

							lock (signals)
							{
								// Signals queued since the copy are reported too, before the
								// queue is cleared.
								for (int j = 0; j < signals.Count; j++)
									orders += ((Signal) signals[j]).order + "\r\n";

								// Setting this under the signals lock makes SendSignal drop every
								// later signal.
								ignoreSignals = true;
								signals.Clear();
							}
							
							// The break ends only the retries, so the outer loop still tries the
							// remaining signals of this batch.
							Globals.SynchronizeInvoke.AsyncInvoke(new VeltaLia.Cbi.Connection.WorkerArgs1(ShowFormNow), new object[] { orders });
							break;
						}
					}
				}

				// Emptying the batch makes PendingSignals count only newly queued signals.
				signalsTmp.Clear();
			}
		}

		internal static void SendSignal(Signal signal)
		{
			if (VeltaLia.Gui.Globals.ApplicationExiting)
				return;

			// Unmapped instruments are dropped before queuing, so they never wake the worker.
			if (ToNative(signal.order.Instrument).Length == 0)
			{
				if (Globals.TraceSwitch.Order)
					Trace.WriteLine(@"(" + signal.order.Account.Connection.Name + @") Data.Collective2Adapter.SendSignal ignored: no C2 mapping for '" + signal.order.Instrument + @"'");
				return;
			}			

			lock (signals)
			{
				if (ignoreSignals)
				{
					if (Globals.TraceSwitch.Order)
						Trace.WriteLine(@"(" + signal.order.Account.Connection.Name + @") Data.Collective2Adapter.SendSignal ignored: ignoreSignals=" + signal.order.Instrument);
					return;
				}

				signals.Add(signal);

				if (collective2Thread == null)
				{
					// create thread procedure and start it
					collective2Thread = new Thread(new ThreadStart(SignalThreadProc));
					collective2Thread.Name = @"Collective2 Thread";
					// Only one worker is started; later calls just queue and pulse.
					collective2Thread.Start();

					lock (typeof(VeltaLia.Data.Collective2Adapter))
						if (!logged) { 
							License.Log(@"Collective2");
							logged = true;
						}
				}
			}

			// The pulse comes after the signals lock is released; it wakes the worker waiting on
			// syncSignals.
			lock (syncSignals)
				Monitor.Pulse(syncSignals);
		}

		static bool ignoreSignals = false;
		static bool logged = false;	

		/// <summary>
		/// Guarded by locking this list; signalsTmp holds the batch the worker is currently
		/// sending.
		/// </summary>
		static ArrayList signals = new ArrayList();
		static ArrayList signalsTmp = new ArrayList();
		/// <summary>
		/// Empty array used only as the monitor object for Wait and Pulse.
		/// </summary>
		static object[] syncSignals = new object[0];

		private static string ToNative(Instrument instrument)
		{
			// we use the instrument name to connect to the broker
			string native = instrument.MasterInstrument.GetProviderName(Provider.Collective2);

			if (native.Length != 0)
			{
				// can we send trades direct (after additional letter)
				if (native[0] == @"*"[0])
				{
					native = native.Substring(1);
					if (instrument.MasterInstrument.InstrumentType == InstrumentType.Future)
					{
						string expiry = string.Empty;

						switch(instrument.Expiry.Month)
						{
						case  1: expiry = @"F"; break;
						case  2: expiry = @"G"; break;
						case  3: expiry = @"H"; break;
						case  4: expiry = @"J"; break;
						case  5: expiry = @"K"; break;
						case  6: expiry = @"M"; break;
						case  7: expiry = @"N"; break;
						case  8: expiry = @"Q"; break;
						case  9: expiry = @"U"; break;
						case 10: expiry = @"V"; break;
						case 11: expiry = @"X"; break;
						case 12: expiry = @"Z"; break;
						}
						// Adds the standard futures month letter and the last digit of the expiry
						// year; for example, "*ES" expiring in month 3 of a year ending in 5 gives
						// "ESH5".
						native += expiry + (instrument.Expiry.Year % 10);
					}
					return native;
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// Collective2 Adapter. A signal.
		/// </summary>
		internal class Signal
		{
			/// <summary>
			/// Constructor.
			/// </summary>
			/// <param name="order">The order object associated with the signal.</param>
			/// <param name="systemId">Collective2 Strategy ID.</param>
			/// <param name="password">Collective2 password.</param>
			/// <param name="quantity">The signal quantity.</param>
			/// <param name="signalTime">Time stamp of the signal creation time.</param>
			public Signal(Order order, string systemId, string password, int quantity, DateTime signalTime)
			{
				this.order = order;
				this.password = password;
				this.quantity = quantity;
				// Taken from a static counter, so ids start at 1 in each process; the worker sends
				// it as the sequence parameter, so a repeated post is reported back as "SequenceID
				// Repeated".
				this.signalId = ++Signal.lastSignalId;
				this.signalTime = signalTime;
				this.systemId = systemId;
			}

			public Order order;
			public int quantity;
			public string password;
			public int signalId;
			public DateTime signalTime;
			public string systemId;

			private static int lastSignalId;
		}
	}
}
