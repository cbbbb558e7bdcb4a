/*
 * Runs a TCP server that accepts client connections and keeps each one as a Slot in a shared
 * collection. Connect deletes leftover .srv files, rebuilds the rollover list, then starts a
 * listener thread that runs ConnectNow and a one-minute timer that runs OnTimer. ConnectNow
 * fetches licenses, binds to the license's server port and accepts sockets in a loop. If that
 * fails while the closing flag is clear, it closes all slots and rebinds after a pause; otherwise
 * it calls Close and exits. OnTimer and Close copy the slots under lock and act on the copy, and
 * per-instrument tables and counters hold request and send statistics.
 */
#region Using declarations
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using System.Threading;
using System.Timers;

using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui;
#endregion

namespace VeltaLia.Server
{
	/// <summary>
	/// The DataServer is a class encapsulating all functionality required to act as an up-stream VeltaLia Server.
	/// </summary>
	public class DataServer : IDisposable
	{
		#region Variables
            internal static object[]	syncBarsBytesFiles						= new object[0];
            internal static object[]	syncReplayFiles							= new object[0];
            internal static object[]	syncStats								= new object[0];
            internal static object[]	syncZip									= new object[0];

		private	Hashtable				barBytesByInstrument					= new Hashtable();
		private	Hashtable				barFilesByInstrument					= new Hashtable();
		private	Hashtable				barRequestsByInstrument					= new Hashtable();
		private	Hashtable				l1BytesByInstrument						= new Hashtable();
		private	Hashtable				l1RequestsByInstrument					= new Hashtable();
		private	Hashtable				l2BytesByInstrument						= new Hashtable();
		private	Hashtable				l2RequestsByInstrument					= new Hashtable();
		internal Hashtable				licenses								= new Hashtable();
		internal Hashtable				licensesUsed							= new Hashtable();

		private	bool					closing									= false;
		private	ArrayList				rollOverCollection						= new ArrayList();
		/// <summary>
		/// Passed to Listen as the pending-connection backlog; it does not cap how many slots are
		/// kept.
		/// </summary>
		private	int						maxConnections							= 100;
		internal int					filesDailyBarRequested;
		internal int					filesL1Requested;
		internal int					filesL2Requested;
		internal int					filesMinuteBarRequested;
		internal int					filesTickBarRequested;
		/// <summary>
		/// Heartbeat age limits in minutes used by OnTimer: 15 for slots with ClientVersion above
		/// 0, and 1440 (one day) for ClientVersion 0; a slot with a negative ClientVersion matches
		/// neither test and is never timed out.
		/// </summary>
		private	int						maxHeartBeatTimeoutMinutes				= 15;
		private	int						maxHeartBeatTimeoutMinutes65			= 1440;
		/// <summary>
		/// Highest slot count seen after any accept, while totalSlotsUsed counts every connection
		/// accepted since start.
		/// </summary>
		private	int						maxSlotsInUse;
		/// <summary>
		/// Pause in seconds before ConnectNow tears down and rebinds after a listener failure.
		/// </summary>
		private	int						recoveryWaitSecs						= 10;
		/// <summary>
		/// Accumulated send seconds per data kind; the SecondsPerFile properties divide each one by
		/// its matching files...Requested counter.
		/// </summary>
		internal double					secondsDailyBarsSent;
		internal double					secondsL1Sent;
		internal double					secondsL2Sent;
		internal double					secondsMinuteBarsSent;
		internal double					secondsTickBarsSent;
		private	int						totalSlotsUsed;
		private SlotCollection			slots									= new SlotCollection();
		private	System.Net.Sockets.Socket       listener;
		private	System.Threading.Thread thread;
		private	System.Timers.Timer		timer;
		#endregion

		public Hashtable BarBytesByInstrument
		{
			get { return barBytesByInstrument; }
		}

		public Hashtable BarFilesByInstrument
		{
			get { return barFilesByInstrument; }
		}

		public Hashtable BarRequestsByInstrument
		{
			get { return barRequestsByInstrument; }
		}

		public void Close()
		{
			lock (this)
			{
				// The flag makes repeat calls return at once, including the call ConnectNow makes
				// after its Accept fails during shutdown.
				if (closing)
					return;
			
				closing = true;

				#region Close timer

				// Each resource is released in its own try block, so a failure in one still lets
				// the later ones close.
				try
				{
					if (timer != null)
						timer.Stop();
					timer = null;
				}
				catch (Exception e)
				{
					Trace.WriteLine("VeltaLia.Server.DataServer.Close.Timer: ERROR: " + e);
				}

				#endregion

				#region Close slots

				try
				{
					// Slots are copied under the lock and closed outside it, so Slot.Close runs
					// without holding the collection lock.
					Slot[] slotsToClose = null;
					lock (slots)
					{
						slotsToClose = new Slot[slots.Count];
						slots.CopyTo(slotsToClose, 0);
					}
					foreach (Slot slot in slotsToClose)
						slot.Close();
				}
				catch (Exception e)
				{
					Trace.WriteLine("VeltaLia.Server.DataServer.Close.Slots: ERROR: " + e);
				}

				#endregion
				
				#region Close listener

				try
				{
					// Closing the listener makes the blocking Accept in ConnectNow throw; with
					// closing set, that thread then leaves its loop.
					if (listener != null)
						listener.Close();
					listener = null;
				}
				catch (Exception e)
				{
					Trace.WriteLine("VeltaLia.Server.DataServer.Close.Listener: ERROR: " + e);
				}

				#endregion

				#region Close thread

				try
				{
					if (thread != null)
						thread.Abort();
					thread = null;
				}
				catch (Exception e)
				{
					Trace.WriteLine("VeltaLia.Server.DataServer.Close.Thread: ERROR: " + e);
				}

				#endregion
			}
		}

		public void Connect()
		{
			lock (this)
			{
				// Removes leftover *.srv files in the user data tmp folder; a file that cannot be
				// deleted is skipped.
				foreach (string file in Directory.GetFiles(Cbi.Core.UserDataDir + @"\tmp", "*.srv"))
				{
					try
					{
						File.Delete(file);
					}
					catch
					{}
				}
				
				LoadRollOverCollection();

				// Raises the thread pool minimums to 100 each, or to the values GetMaxThreads
				// reported if those are lower.
				int minThreads, maxThreads;
				ThreadPool.GetMaxThreads(out maxThreads, out minThreads);
				ThreadPool.SetMinThreads(Math.Min(100, maxThreads), Math.Min(100, minThreads));

				// Listening runs on its own thread because ConnectNow blocks in Accept and retries
				// until closing.
				thread = new Thread(new ThreadStart(ConnectNow));
				thread.Name = "NT server listener";
				thread.Start();

				if (timer != null)
					timer.Stop();
				// We need this timer to check every x seconds for client heartbeats
				timer				= new System.Timers.Timer();
				timer.AutoReset		= true;
				// At 60000 ms, a slot may outlive its heartbeat limit by up to one minute before
				// OnTimer acts.
				timer.Interval		= 60000;
				timer.Elapsed		+= new System.Timers.ElapsedEventHandler(OnTimer);
				timer.Start();
			}
		}

		public bool Connected
		{
			// True from Connect until Close clears the thread, whether or not the listener is
			// bound at the moment.
			get { return !(thread == null); }
		}

		private void ConnectNow()
		{
			#region Download licenses

			// Up to 10 attempts; an exception moves on to the next attempt, and the first call
			// that returns ends the loop.
			for (int i = 0; i < 10; i++)
			{
				Trace.WriteLine("Downloading licenses (" + i + ")");
				try
				{
					Gui.Globals.ServerControlCenter.UpdateLicenses(null);
				}
				catch
				{
					continue;
				}
				break;
			}
			// If no license entries exist after those attempts, an alert is logged and the server
			// never binds.
			if (licenses.Count == 0)
			{
				Cbi.LogEventArgs.ProcessEventArgs(new VeltaLia.Cbi.LogEventArgs("Unable to download licenses", LogLevel.Alert));
				return;
			}
			#endregion

			#region Connect server

			// Retries without limit; i only numbers the attempts in the trace output.
			for (int i = 0; ; i++)
			{
				Trace.WriteLine("Starting data server (" + i + ") on port " + Cbi.License.ServerPort);
				try
				{
					// Cleared on each attempt, so a failure in this pass counts as an error rather
					// than a shutdown.
					closing = false;
					listener 				= new System.Net.Sockets.Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
					// ReuseAddress lets a later pass bind the same port again after the previous
					// listener was closed.
					listener.SetSocketOption(SocketOptionLevel.Socket,SocketOptionName.ReuseAddress,1);
					listener.Bind(new System.Net.IPEndPoint(IPAddress.Any, Cbi.License.ServerPort));
					listener.Listen(maxConnections);

					while (true)
					{
        				System.Net.Sockets.Socket   socket = listener.Accept(); 
						// If setting the option or building the Slot throws, the connection is not
						// added and accepting continues.
						Slot slot = null;
						
						try
						{
							// Since every RT client (which might be a server) can at any time flood the server socket
							// we need to raise the send timeout thus the Server.Slot.Base.Send() does not timeout as long
							// as it "thinks" it can send data and isn't just blocked since the TCP/IP send buffer might be full
							socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, 10000);
							slot = new Slot(this, socket);
						}
						catch {continue;}
						
						lock (slots)
							slots.Add(slot);
						
						maxSlotsInUse	= Math.Max(maxSlotsInUse, slots.Count);
						totalSlotsUsed++;
					}
				}
				catch (Exception e)
				{
					// closing is only true here when Close ran during this pass, so any other
					// exception leads to recovery.
					if (!closing)
					{
						Cbi.LogEventArgs.ProcessEventArgs(new VeltaLia.Cbi.LogEventArgs("Unable to start/run server component, server will try again in " + recoveryWaitSecs + " seconds: " + e.Message, LogLevel.Alert));
						Trace.WriteLine("Unable to start/run server component, server will try again in " + recoveryWaitSecs + " seconds: " + e);
						Thread.Sleep(recoveryWaitSecs * 1000);
						
						#region Shut down clients and server connection

						Trace.WriteLine("Server.Slot.ConnectNow: shutting down clients...");
						try
						{
							Slot[] slotsToClose;
							lock (slots)
							{
								slotsToClose = new Slot[slots.Count];
								slots.CopyTo(slotsToClose, 0);
							}
							foreach (Slot slot in slotsToClose)
								slot.Close();
							
							// The emptied collection is replaced and the listener dropped, so the
							// next pass starts with no slots and a fresh socket.
							slots = new SlotCollection();
								
							if (listener != null)
						    	listener.Close();
						    listener = null;
						}
						catch
						{
						}
						Trace.WriteLineIf(Cbi.Globals.TraceSwitch.Server, "Server.Slot.ConnectNow: done");
						#endregion
					}
					else
					{
						Trace.WriteLineIf(Cbi.Globals.TraceSwitch.Server, "Server.Slot.ConnectNow: shutting down data server");
						// Close returns early here when it already set closing itself; the break
						// then ends the thread.
						Close();
						break;
					}
				}
			}
			#endregion
		}

		public void Dispose()
		{
			Close();
		}

		public Hashtable L1BytesByInstrument
		{
			get { return l1BytesByInstrument; }
		}

		public Hashtable L1RequestsByInstrument
		{
			get { return l1RequestsByInstrument; }
		}

		public Hashtable L2BytesByInstrument
		{
			get { return l2BytesByInstrument; }
		}

		public Hashtable L2RequestsByInstrument
		{
			get { return l2RequestsByInstrument; }
		}

		public int MaxSlotsInUse
		{
			get { return maxSlotsInUse; }
		}

		/// <summary>
		/// Rebuilds the flat rollover list from scratch: for every master instrument of type
		/// Future, each of its rollovers is copied into a RollOverItem tagged with the instrument
		/// name. The list and each instrument's collection are locked while they are filled or
		/// read.
		/// </summary>
		internal void LoadRollOverCollection()
		{
			lock (RollOverCollection)
			{
				RollOverCollection.Clear();
				foreach (MasterInstrument masterInstrument in MasterInstrument.GetObjects())
					if (masterInstrument.InstrumentType == InstrumentType.Future)
						lock (masterInstrument.RollOverCollection)
							foreach (RollOver rollover in masterInstrument.RollOverCollection)
								RollOverCollection.Add(new RollOverItem(masterInstrument.Name, rollover.ContractMonth, rollover.Date, rollover.Offset));
			}
		}

		/// <summary>
		/// Runs once a minute and drops slots whose last heartbeat is too old, working on a copy of
		/// the collection.
		/// </summary>
		private void OnTimer(object sender, ElapsedEventArgs e)
		{
			Slot[] snapshot;
			lock (slots)
			{
				snapshot = new Slot[slots.Count];
				slots.CopyTo(snapshot, 0);
			}
			int i = 0;
			while (i < snapshot.Length)
				try
				{
					Slot slot = snapshot[i];
					// A slot that is busy sending is skipped, even if its heartbeat is stale.
					if (slot.Sending)
					{
						i++;
						continue;
					}
					
					// For example, a slot with ClientVersion 2 and a heartbeat 20 minutes old
					// exceeds 15 and is dropped, while a ClientVersion 0 slot at 20 minutes is
					// kept until it passes 1440.
					if ((slot.ClientVersion == 0 && DateTime.Now.Subtract(slot.HeartBeat).TotalMinutes > maxHeartBeatTimeoutMinutes65) || (slot.ClientVersion > 0 && DateTime.Now.Subtract(slot.HeartBeat).TotalMinutes > maxHeartBeatTimeoutMinutes))
					{
						// A slot with a remote IP is closed.
						// A slot with no remote IP is only removed from the collection. In both
						// cases the loop moves on to the next slot in the snapshot.
						if (slot.RemoteIP.Length > 0)
						{
							Trace.WriteLineIf(Cbi.Globals.TraceSwitch.Server, "Server.OnHeartBeatTimer: closing slot " + slot);
							slot.Close();
						}
						else
						{
							Trace.WriteLineIf(Cbi.Globals.TraceSwitch.Server, "Server.OnHeartBeatTimer: removing slot " + slot);
							lock (slots)
								slots.Remove(slot);
						}
						i++;
						continue;
					}
					i++;
				}
				catch
				{
					// An exception for one slot is swallowed and the loop moves on to the next
					// one.
					i++;
				}
		}

		internal ArrayList RollOverCollection
		{
			get { return rollOverCollection; }
		}

		public double SecondsPerFileDaily
		{
			// Average seconds per daily-bar file, or 0 before any file was requested; for example,
			// 12 seconds over 4 files gives 3.
			get { return filesDailyBarRequested == 0 ? 0 : secondsDailyBarsSent / (double) filesDailyBarRequested; }
		}

		public double SecondsPerFileL1
		{
			get { return filesL1Requested == 0 ? 0 : secondsL1Sent / (double) filesL1Requested; }
		}

		public double SecondsPerFileL2
		{
			get { return filesL2Requested == 0 ? 0 : secondsL2Sent / (double) filesL2Requested; }
		}

		public double SecondsPerFileMinute
		{
			get { return filesMinuteBarRequested == 0 ? 0 : secondsMinuteBarsSent / (double) filesMinuteBarRequested; }
		}

		public double SecondsPerFileTick
		{
			get { return filesTickBarRequested == 0 ? 0 : secondsTickBarsSent / (double) filesTickBarRequested; }
		}

		public SlotCollection Slots
		{
			get { return slots; }
		}

		public int TotalSlotsUsed
		{
			get { return totalSlotsUsed; }
		}
	}
}
