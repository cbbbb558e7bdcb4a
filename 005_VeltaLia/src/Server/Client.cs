/*
 * Keeps one TCP connection to a historical data server on a background thread, logs in, and fills
 * either a Bars object or a replay download from the replies. Connect starts Loop and blocks on
 * the client's monitor until Loop pulses after login succeeds or fails. Request and RequestReplay
 * send one request framed as a 4-byte length plus a serialized body, and Loop reads the reply
 * chunks until one is marked Last, then reports through Bars.ProcessEventArgs or
 * ReplayAdapter.ProcessEventArgs. Only one request is in flight: a non-null barsTemplate or
 * replayRequest makes IsBusy true, and new requests are refused. For continuous futures the range
 * is split at rollover dates, and each finished segment is merged before the next older segment is
 * requested. A heartbeat timer and the Cancel handler send small frames, and a lost connection
 * makes Loop sleep and reconnect.
 */
#region Using declarations

using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Timers;
using VeltaLia.Adapter;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui;
using Globals = VeltaLia.Cbi.Globals;

#endregion

namespace VeltaLia.Server
{
    /// <summary>
    /// Its state is shared by the caller's thread, the Loop thread and the heartbeat timer thread,
    /// and most access to it goes through lock(this).
    /// </summary>
    public class Client : IBars
    {
        /// <summary>
        /// Subscribed to Gui.Globals.Progress.Abort by Request or RequestReplay only while it is
        /// null, so repeated requests add just one handler. Close removes it and sets it back to
        /// null.
        /// </summary>
        private AbortEventHandler abortEventHandler;                                        // handler to be notified when close button is hit		
        /// <summary>
        /// A non-null value means a bars request is in flight. Loop decodes every reply chunk into
        /// this object and clears the field when the request ends, which makes IsBusy false again.
        /// </summary>
        private Bars barsTemplate;                                                          // device for received data
        /// <summary>
        /// Each outgoing message uses Math.Min(clientVersion, ServerVersion). With a server at
        /// version 2 the client speaks 2, and with a server at 5 it speaks 3.
        /// </summary>
        private int clientVersion = 3;
        /// <summary>
        /// Set by Close and reset by Loop before each connect attempt. While it is true, receive
        /// and send errors are not logged, and Receive returns without calling Close again.
        /// </summary>
        private bool closing;
        /// <summary>
        /// Reused buffer for the incoming length prefix. Its Length of 4 is also the byte count
        /// passed to Send for the BitConverter.GetBytes(int) prefix of every outgoing frame.
        /// </summary>
        private byte[] header = new byte[4];                                                // header buffer always has 4 bytes
        private bool hadError;
        private int heartBeatSeconds = 60;
        /// <summary>
        /// Pre-incremented in OnHeartBeat, so the first heartbeat carries id 0, then 1, 2 and so
        /// on.
        /// </summary>
        private int lastHeartBeat = -1;
        /// <summary>
        /// Id of the bars request that OnAbort may cancel; -1 means nothing can be aborted. It is
        /// reset whenever a bars request ends or a segment is merged, and replay requests also set
        /// it to -1.
        /// </summary>
        private int lastRequestId = -1;
        /// <summary>
        /// Maps each segment's start date to the contract that covers it. The latest key is the
        /// segment currently being requested, and MergeBarsAndDoNextRequest removes it once that
        /// segment's last reply has arrived.
        /// </summary>
        private System.Collections.Hashtable multipleRequests = new Hashtable();          // key:fromtime, value:Instrument
        private System.Timers.Timer heartBeatTimer;
        /// <summary>
        /// True after an established connection was lost. In this state failed connect attempts are
        /// retried rather than ending Loop, and send failures in DoServerRequest and RequestReplay
        /// leave the socket to Loop instead of calling Close.
        /// </summary>
        private bool isReconnecting = false;
        private Cbi.Provider provider = Cbi.Provider.Unknown;
        /// <summary>
        /// Post-incremented for every bars and replay request, so each request sent on this client
        /// gets its own id.
        /// </summary>
        private int nextId;
        private bool ready = false;                                                         // is the thread ready to accept calls?
        /// <summary>
        /// Pause between reconnect attempts after a lost connection or a failed reconnect.
        /// </summary>
        private int recoveryWaitSecs = 10;
        /// <summary>
        /// A non-null value means a replay download is in flight. Its Instrument, To and replay
        /// flags are echoed back in the result event.
        /// </summary>
        private BarsRequest replayRequest;                                                  // request filling the data
        /// <summary>
        /// Collects the merged segments of a continuous-contract request. The first finished
        /// segment's Bars object becomes this result, and barsTemplate is replaced with an empty
        /// copy for the following segments.
        /// </summary>
        private Bars resultContinousBars;
        /// <summary>
        /// Taken from the server's AuthenticateRequest during login and 0 before that. OnAbort
        /// needs at least 1, and Request enables the progress abort only when it is above 0.
        /// </summary>
        private int serverVersion;
        private Socket socket;                                                              // the data server connection
        /// <summary>
        /// Caller object that RequestReplay stores and hands back unchanged in every
        /// ReplayDataEventArgs.
        /// </summary>
        private object state;                                                               // calling object reference
        private bool testMode;                                                              // are results to be left unreported?
        /// <summary>
        /// Makes the "connection lost" error be logged once per outage. Loop clears it after
        /// logging and sets it again when a connection is re-established.
        /// </summary>
        private bool throwMessage = true;
        /// <summary>
        /// The Loop thread. Connected reports whether it is non-null.
        /// </summary>
        private Thread thread;                                                              // the main thread            

        /// <summary>
        /// Creates a new instance of this object.
        /// </summary>
        public Client(Cbi.Provider provider)
        {
            this.provider = provider;
        }

        /// <summary>
        /// Closes the data server connection.
        /// </summary>
        public void Close()
        {
            // Close runs only once per connection. closing stays true until Loop's next connect
            // attempt resets it, so calls made while shutting down return here.
            if (closing) return;
            if (Globals.TraceSwitch.Connect) Trace.WriteLine("Server.Client.Close");

            // main thread sets flag that thread can ignore receive errors while closing
            closing = true;

            // Detaching the Cancel handler keeps a later click on the shared progress dialog from
            // sending an AbortRequest on a dead socket.
            if (abortEventHandler != null)
                Gui.Globals.Progress.Abort -= abortEventHandler;
            abortEventHandler = null;

            // Taking the reference and clearing the field before the event makes IsBusy false and
            // stops Loop from reporting the same Bars twice. The range 0..Count-1 covers whatever
            // arrived so far; an empty Bars gives 0..-1.
            Bars bars = barsTemplate;
            barsTemplate = null;
            if (bars != null && !TestMode)
            {
                Gui.Globals.Progress.Terminate();
                Bars.ProcessEventArgs(new BarUpdateEventArgs(ErrorCode.ServerConnectionIsBroken, "Unable to retrieve data", Operation.Insert, bars, 0, bars.Count - 1));
            }

            // An in-flight replay is failed the same way, with null data and the caller's state
            // object.
            if (replayRequest != null)
            {
                BarsRequest request = replayRequest;
                replayRequest = null;
                if (!TestMode)
                {
                    Gui.Globals.Progress.Terminate();
                    ReplayAdapter.ProcessEventArgs(new ReplayDataEventArgs(ErrorCode.ServerConnectionIsBroken, "Unable to retrieve data", request.Instrument, request.To, null, request.L1Replay, request.L2Replay, state));
                }
            }

            // Errors while stopping the timer are swallowed so that the socket and the thread are
            // still shut down.
            try
            {
                if (heartBeatTimer != null) heartBeatTimer.Stop();
                heartBeatTimer = null;
            }
            catch
            {
            }

            // close socket nicely in case tcpip still works
            try
            {
                // Shutdown is tried first and its error ignored, so that Close runs even when the
                // connection is already gone.
                if (socket != null)
                {
                    try { socket.Shutdown(SocketShutdown.Both); }
                    catch {}
                    socket.Close();
                }
                socket = null;
            }
            catch
            {
            }
            try
            {
                // now close thread in case tcpip didn't work
				if(thread != null && thread != Thread.CurrentThread)
					thread.Abort();
				thread=null;
			}
			catch
			{}

			ready=true;
		}

		/// <summary>
		/// Blocks until Loop has finished its first login attempt. Afterwards the caller can check
		/// Connected and HadError to see whether login succeeded.
		/// </summary>
		public void Connect()
		{
			try
			{
                if (Globals.TraceSwitch.Connect) Trace.WriteLine("Server.Client.Connect");
				// The thread is created and stored before it starts, so Close can abort it if
				// login fails.
				thread=new Thread(new ThreadStart(Loop));
				thread.Name="NT data server client";
				// Starting the thread while holding the monitor ensures Loop's Pulse cannot come
				// before Wait. Loop's own lock(this) blocks until Wait releases the monitor.
				lock(this)
				{
					thread.Start();
					Monitor.Wait(this);		// wait until thread becomes ready
				}
			}
			catch(Exception e)
			{
				hadError=true;
                LogEventArgs.ProcessEventArgs(new LogEventArgs("Unable to connect to data server: " + e.Message, LogLevel.Error));
                Close();
			}
		}

		public bool Connected
		{
			// Close sets thread to null, so a failed login or a closed client reports false here.
			get {return thread!=null;}
		}

		/// <summary>
		/// Arguments come boxed because Globals.SynchronizeInvoke.Invoke calls this through a
		/// Connection.WorkerArgs5 delegate. They are instrument, from, to, period type and market
		/// data type, in that order.
		/// </summary>
		private void DoServerRequest(object state1, object state2, object state3, object state4, object state5)
		{
            Instrument instrument = (Instrument)state1;
            DateTime fromTime = (DateTime)state2;
            DateTime toTime = (DateTime)state3;
            PeriodType fromType = (PeriodType)state4;
            MarketDataType marketDataType = (MarketDataType)state5;

            BarsRequest request = null;
            try
            {
                // lastRequestId records the new id so that a Cancel click can name this request in
                // an AbortRequest.
                request = new BarsRequest(Math.Min(clientVersion, ServerVersion), nextId++, instrument, fromType, marketDataType, fromTime, toTime);
                lastRequestId = request.Id;
            }
            catch (Exception e)
            {
                LogEventArgs.ProcessEventArgs(new LogEventArgs("Server.Client.DoServerRequest1: " + e.Message, LogLevel.Alert));
            }

			// The progress text is updated for every segment, so a continuous contract shows each
			// contract as it loads.
			Gui.Globals.Progress.Message="Loading data... " + instrument.FullName + "  (" + fromTime.ToString(Globals.CurrentCulture.DateTimeFormat.ShortDatePattern) + " - " + toTime.ToString(Globals.CurrentCulture.DateTimeFormat.ShortDatePattern) + ") ";

			try
			{
				Bytes bytes=new Bytes();
				bytes.WriteSerializable(request);
				// Wire frame is a 4-byte length in BitConverter byte order followed by the body. A
				// 120-byte body is sent as 4 bytes holding 120, then the 120 bytes.
				socket.Send(BitConverter.GetBytes(bytes.OutLength),header.Length,SocketFlags.None);
				socket.Send(bytes.Out, bytes.OutLength,SocketFlags.None);
            }
            catch (Exception e)
            {
                if (Globals.TraceSwitch.Connect) Trace.WriteLine("Server.Client.DoServerRequest2: " + e.Message);
                if (!TestMode)
                {
                    Gui.Globals.Progress.Terminate();
                    if (!closing) LogEventArgs.ProcessEventArgs(new LogEventArgs("Server.Client.DoServerRequest3: " + e.Message, LogLevel.Error));
                }
                // While reconnecting, Loop's own retry handles the broken socket, so it is not
                // closed here.
                if (!isReconnecting) Close();
            }
		}

		public bool HadError
		{
			get {return hadError;}
		}

		/// <summary>
		/// True from the moment a bars or replay request is set up until Loop or Close clears it.
		/// Request, RequestReplay and OnHeartBeat all refuse to act while it is true.
		/// </summary>
		public bool IsBusy
		{
			get {return barsTemplate!=null || replayRequest!=null;}
		}

        //
        // thread methods
        //

        /// <summary>
        /// Connects to the data server and processes incoming replies.
        /// </summary>
        private void Loop()
        {
            // Each pass of the outer while is one connect attempt. A lost connection or a failed
            // reconnect leads to continue, and any other outcome breaks out and ends the thread.
            isReconnecting = false;
            // Saved before login shortens the receive timeout, so the original value can be put
            // back once the session is running.
            int socketReceiveTimeoutPrior = 0;
            // Counts connect attempts. Only attempt 0 logs the "Connecting to" message, so
            // repeated retries do not flood the log.
            int socketTryCount = 0;
            while (true)
            {
                    // Port is chosen by the provider group: Provider8, 12 and 18 use one port,
                    // Provider10 and 21 another, and every other provider uses License.ServerPort.
                    int port = provider == VeltaLia.Cbi.Provider.Provider8 ? License.ServerPortQuarevia
                                : provider == VeltaLia.Cbi.Provider.Provider12 || provider == VeltaLia.Cbi.Provider.Provider18 ? License.ServerPortQuarevia
                                    : provider == VeltaLia.Cbi.Provider.Provider10 || provider == VeltaLia.Cbi.Provider.Provider21 ? License.ServerPortFxcm
                        : License.ServerPort;
                    // Host is picked by the current second modulo the list length, which spreads
                    // attempts over the listed hosts. With 3 hosts, second 47 picks index 47 % 3 =
                    // 2.
                    string host = provider == VeltaLia.Cbi.Provider.Provider8 || provider == VeltaLia.Cbi.Provider.Provider12 || provider == VeltaLia.Cbi.Provider.Provider18 ? License.ServerHostsQuarevia[DateTime.Now.Second % License.ServerHostsQuarevia.Length]
                                    : provider == VeltaLia.Cbi.Provider.Provider10 || provider == VeltaLia.Cbi.Provider.Provider21 ? License.ServerHostsFxcm[DateTime.Now.Second % License.ServerHostsFxcm.Length]
                        : License.ServerHosts[DateTime.Now.Second % License.ServerHosts.Length];
                // host configured? else use the default one
                if (Globals.ConfigFile[Globals.ProductName]["HistoricalDataServer"] != null)
                    host = Globals.ConfigFile[Globals.ProductName]["HistoricalDataServer"].InnerText;

                if (Globals.TraceSwitch.Connect)
                    Trace.WriteLine("Server.Client.Loop0-" + socketTryCount + ": " + host + "/" + port + " isReconnecting=" + isReconnecting);
                if (socketTryCount == 0)
                    LogEventArgs.ProcessEventArgs(new LogEventArgs("Connecting to " + Globals.ProductName + " data server (" + host + "/" + port + ")", LogLevel.Information, LogCategory.Connection));
                // Flags are cleared for every attempt, including reconnects, so a failure in an
                // earlier session does not carry over.
                closing = false;
                hadError = false;
                ready = false;
                try
                {
                    // Socket setup is done under the monitor, which also holds Loop back until
                    // Connect has entered Monitor.Wait.
                    lock (this)
                    {
                        try
                        {
                            // if "host" is an IP address, use it
                            IPAddress ipAddress = IPAddress.Parse(host);
                            socket = new Socket(ipAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                            socket.Connect(ipAddress, port);
                        }
                        catch
                        {
                            // otherwise use the DNS
                            IPHostEntry ipHostEntry = Dns.GetHostEntry(host);
                            socket = new Socket(ipHostEntry.AddressList[0].AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                            socket.Connect(ipHostEntry.AddressList[0], port);
                        }
                        // set timeout during login
                        socketReceiveTimeoutPrior = (int)socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout);
                        // 10000 ms: a server that never sends its AuthenticateRequest makes
                        // Receive throw after 10 seconds instead of hanging.
                        socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, 10000);
                    }

                    // The server speaks first; its first message must be an AuthenticateRequest.
                    Bytes bytes = new Bytes(Receive());
                    INTSerializable request = bytes.ReadSerializable();

                    if (request.ClassId != ClassId.AuthenticateRequest)
                    {
                        // Every exit from login pulses first, so Connect's Wait always returns.
                        lock (this) { Monitor.Pulse(this); }
                        hadError = true;
                        LogEventArgs.ProcessEventArgs(new LogEventArgs("Failed to connect to data server: Authentication request expected.", LogLevel.Error));
                        Close();
                        break;
                    }

                    AuthenticateRequest authenticateRequest = (AuthenticateRequest)request;
                    // The received key must equal the key of an AuthenticateRequest built locally
                    // for clientVersion. Any mismatch ends the thread without a retry.
                    if (authenticateRequest.Key != new AuthenticateRequest(clientVersion).Key)
                    {
                        lock (this) { Monitor.Pulse(this); }
                        LogEventArgs.ProcessEventArgs(new LogEventArgs("Failed to connect to data server: invalid key", LogLevel.Error));
                        Close();
                        break;
                    }

                    // Set before the reply is built, so the reply already carries the negotiated
                    // version.
                    serverVersion = authenticateRequest.Version;

                    bytes = new Bytes();
                    // The reply sends the negotiated version and License.Id back to the server.
                    bytes.WriteSerializable(new AuthenticateReply(Math.Min(clientVersion, ServerVersion), License.Id));

                    lock (this) // don't send request when auto-Reseting
                    {
                        socket.Send(BitConverter.GetBytes(bytes.OutLength), header.Length, SocketFlags.None);
                        socket.Send(bytes.Out, bytes.OutLength, SocketFlags.None);
                    }
                }
                catch (Exception e)
                {
                    // On a first connect any failure is final. During a reconnect the attempt is
                    // retried after recoveryWaitSecs, unless the application is exiting.
                    lock (this) { Monitor.Pulse(this); }
                    if (isReconnecting)
                    {
                        if (Gui.Globals.ApplicationExiting)
                        {
                            Close();
                            break;
                        }
                        Thread.Sleep(recoveryWaitSecs * 1000);
                        ++socketTryCount;
                        continue;
                    }
                    hadError = true;
                    LogEventArgs.ProcessEventArgs(new LogEventArgs("Unable to connect to " + Globals.ProductName + " data server (" + host + "/" + port + "): " + e.Message, LogLevel.Error, LogCategory.Connection));
                    Close();
                    break;
                }

                // The timer is created only once, because Close is the only place that sets it
                // back to null. It therefore survives reconnects.
                if (heartBeatTimer == null)
                {
                    heartBeatTimer = new System.Timers.Timer(heartBeatSeconds * 1000);	// requires milliseconds
                    heartBeatTimer.AutoReset = true;
                    heartBeatTimer.Elapsed += this.OnHeartBeat;
                    heartBeatTimer.Start();
                }

                try
                {
                    // This pulse releases Connect after a successful login. On a reconnect nobody
                    // is waiting, and the pulse has no effect.
                    lock (this) { Monitor.Pulse(this); }
                    if (Globals.TraceSwitch.Connect) Trace.WriteLine("Server.Client.Loop1-" + socketTryCount);
                    // Only a successful reconnect logs the "established" message; the first
                    // connect already logged "Connecting to".
                    if (isReconnecting)
                        LogEventArgs.ProcessEventArgs(new LogEventArgs("Connection to " + Globals.ProductName + " historical market data server established.", LogLevel.Information, LogCategory.Connection));
                    // From here on a failure counts as a lost connection, so the catch below will
                    // retry it.
                    isReconnecting = false;
                    ready = true;
                    throwMessage = true;
                    // restore socket receive timeout to what it was prior to logon
                    socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, socketReceiveTimeoutPrior);

                    // need to report "connection lost" since incomplete results received
                    if (barsTemplate != null)
                    {
                        Bars bars = barsTemplate;
                        barsTemplate = null;
                        // A reconnect cannot resume a request, so any request cut off by the
                        // outage is failed with ServerConnectionIsBroken and the client becomes
                        // idle.
                        lastRequestId = -1;

                        if (!TestMode)
                        {
                            Gui.Globals.Progress.Terminate();
                            Bars.ProcessEventArgs(new BarUpdateEventArgs(ErrorCode.ServerConnectionIsBroken, "Unable to retrieve data", Operation.Insert, bars, 0, bars.Count - 1));
                        }
                    }
                    else if (replayRequest != null)
                    {
                        BarsRequest request = replayRequest;
                        replayRequest = null;

                        if (!TestMode)
                        {
                            Gui.Globals.Progress.Terminate();
                            ReplayAdapter.ProcessEventArgs(new ReplayDataEventArgs(ErrorCode.ServerConnectionIsBroken, "Unable to retrieve data", request.Instrument, request.To, null, request.L1Replay, request.L2Replay, state));
                        }
                    }

                    // Both values live across all the replies of one continuous-contract request
                    // and are passed by ref to MergeBarsAndDoNextRequest. mergeOffset is reset
                    // when the whole request finishes.
                    double mergeOffset = 0;
                    DateTime nextRequestToDate = Globals.MinDate;
                    while (true)
                    {
                        // Blocks until one whole framed message has arrived; the socket timeout
                        // was restored above, so this can wait indefinitely.
                        byte[][] inList = Receive();
                        Bytes bytes = new Bytes(inList);

                        INTSerializable replyBase = bytes.ReadSerializable();
                        // Rollover notices are applied only when the provider is Unknown, and are
                        // skipped for every other provider.
                        if (replyBase.ClassId == ClassId.RollOverReply)
                        {
                            if (provider == Provider.Unknown)
                                ((RollOverReply)replyBase).Process();
                            continue;
                        }

                        // Heartbeat replies only keep the connection alive and are not routed to
                        // any request.
                        if (replyBase.ClassId == ClassId.HeartBeatReply)
                            continue;

                        // Any message type other than these three ends the session, and no
                        // reconnect follows.
                        if (replyBase.ClassId != ClassId.BarsReply)
                        {
                            LogEventArgs.ProcessEventArgs(new LogEventArgs("Server.Client.Loop: invalid classid (" + replyBase.ClassId + ")", LogLevel.Error));
                            Close();
                            break;
                        }

                        // A reply is routed by which request is in flight. With neither in flight
                        // it is read and dropped.
                        if (barsTemplate != null)
                        {
                            BarsReply reply = (BarsReply)replyBase;

                            // A server error ends the request at once. The Bars is reported with
                            // whatever data arrived so far, and any later chunks are dropped
                            // because barsTemplate is now null.
                            if (reply.Error != ErrorCode.NoError)
                            {
                                Bars bars = barsTemplate;
                                barsTemplate = null;
                                lastRequestId = -1;

                                if (TestMode) continue;
                                Gui.Globals.Progress.Terminate();
                                Bars.ProcessEventArgs(new BarUpdateEventArgs(reply.Error, reply.NativeError, Operation.Insert, bars, 0, bars.Count - 1));
                                continue;
                            }

                            // Chunks are decoded into barsTemplate as they come in. A decoding
                            // error is only traced, so the remaining chunks and the final report
                            // still go ahead.
                            if (!TestMode && reply.DataLength > 0)
                            {
                                BarsBytes barsBytes = null;
                                try
                                {
                                    barsBytes = new BarsBytes(barsTemplate.Period, barsTemplate.Instrument, true);
                                    barsBytes.FromBytes(new Bytes(reply.Data), BarsType.GetInstance(barsTemplate.Period).IsIntraday, barsTemplate, Globals.MinDate, false);
                                }
                                catch (Exception exception)
                                {
                                    System.Diagnostics.Trace.WriteLine("ERROR: inconsistent historical data: " + exception + " " + barsBytes.FirstTime + ": " + barsTemplate);
                                }
                            }

                            // Large results come as several replies; only the reply marked Last
                            // completes the request or segment.
                            if (!reply.Last) continue;

                            // For a continuous contract this merges the finished segment and, if
                            // older segments remain, sends the next request. Loop then keeps
                            // receiving for that segment.
                            if (multipleRequests.Count > 0)
                                MergeBarsAndDoNextRequest(ref mergeOffset, ref nextRequestToDate);

                            // The count is zero either for a plain request or after the oldest
                            // segment was merged. In the second case the result is the merged
                            // resultContinousBars.
                            if (multipleRequests.Count == 0)
                            {
                                Bars bo = null;
                                if (resultContinousBars == null)
                                    bo = barsTemplate;
                                else
                                {
                                    bo = resultContinousBars;
                                    resultContinousBars = null;
                                }

                                barsTemplate = null;
                                lastRequestId = -1;
                                mergeOffset = 0;
                                if (TestMode || bo == null) continue;
                                // If the user hit Cancel, whatever arrived is still delivered, but
                                // with UserAbort and "Aborted by user".
                                BarUpdateEventArgs bu = new BarUpdateEventArgs(Gui.Globals.Progress.Aborted ? ErrorCode.UserAbort : ErrorCode.NoError, Gui.Globals.Progress.Aborted ? "Aborted by user" : string.Empty, Operation.Insert, bo, 0, bo.Count - 1);
                                Bars.ProcessEventArgs(bu);
                                Gui.Globals.Progress.Terminate();
                            }
                        }
                        else if (replayRequest != null)
                        {
                            // Replay data is not collected across chunks. Only the Data of the
                            // reply marked Last is handed to ReplayAdapter.
                            BarsReply reply = (BarsReply)replyBase;

                            if (reply.Error != ErrorCode.NoError)
                            {
                                BarsRequest request = replayRequest;
                                replayRequest = null;
                                if (TestMode) continue;
                                Gui.Globals.Progress.Terminate();
                                ReplayAdapter.ProcessEventArgs(new ReplayDataEventArgs(reply.Error, reply.NativeError, request.Instrument, request.To, null, request.L1Replay, request.L2Replay, state));
                                continue;
                            }

                            if (!reply.Last) continue;

                            BarsRequest request2 = replayRequest;
                            replayRequest = null;
                            if (TestMode) continue;
                            Gui.Globals.Progress.Terminate();
                            ReplayAdapter.ProcessEventArgs(new ReplayDataEventArgs(ErrorCode.NoError, string.Empty, request2.Instrument, request2.To, reply.Data, request2.L1Replay, request2.L2Replay, state));
                        }
                    }
                }
                catch (Exception e)
                {
                    hadError = true;

                    // only report connection is broken if it wasn't the result of us closing
                    if (!closing)
                    {
                        if (Globals.TraceSwitch.Connect) Trace.WriteLine("Connection to " + Globals.ProductName + " data server lost: " + e);
                        if (throwMessage)
                            LogEventArgs.ProcessEventArgs(new LogEventArgs("Connection to " + Globals.ProductName + " historical market data server lost: " + e.Message, LogLevel.Error));
                        isReconnecting = true;
                        throwMessage = false;
                        Thread.Sleep(recoveryWaitSecs * 1000);
                        ++socketTryCount;
                        continue;
                    }
                    Close();
                    break;
                }
                // Reached only when the receive loop stopped on an unexpected message, which ends
                // the thread.
                break;
            }
        }

        /// <summary>
        ///  Merge bars and do next request if needed for continuous instrument
        /// </summary>
        private void MergeBarsAndDoNextRequest(ref double mergeOffset, ref DateTime nextRequestToDate)
        {
            // Only the first call for a request, while resultContinousBars is still null, takes
            // the overall end date from the bars being filled.
            if (resultContinousBars == null)
                nextRequestToDate = barsTemplate.To;

            DateTime fromDate = Globals.MinDate;
            // The latest remaining key is always the segment that has just finished, because
            // segments are requested from newest to oldest.
            foreach (DictionaryEntry de in multipleRequests)	// find latest date
            {
                if (fromDate < (DateTime)de.Key) fromDate = (DateTime)de.Key;
            }

            if (fromDate != Globals.MinDate)
                multipleRequests.Remove(fromDate);

            // The first finished segment becomes the result itself. barsTemplate is swapped for an
            // empty Bars with the same instrument, period, range and adjustment flags, which then
            // receives the older segments.
            if (resultContinousBars == null)
            {
                resultContinousBars = barsTemplate;
                barsTemplate = new Bars(barsTemplate.Instrument, barsTemplate.Period, barsTemplate.From, barsTemplate.To, barsTemplate.SplitAdjusted, barsTemplate.DividendAdjusted);
            }

            // Adds the gap between the result's first open and this segment's last close. For
            // example, 101.5 − 100.25 adds 1.25.
            if (resultContinousBars.Count > 0 && barsTemplate.Count > 0)
                mergeOffset += resultContinousBars.GetOpen(0) - barsTemplate.GetClose(barsTemplate.Count - 1);

            // On the first call the new barsTemplate is still empty, so nothing is merged; later
            // segments are merged into the result for fromDate..nextRequestToDate.
            if (barsTemplate.Count > 0)
                Bars.MergeBarsBeforeRaw(barsTemplate, resultContinousBars, fromDate, nextRequestToDate);

            // barsTemplate is emptied and reused for the next segment, and lastRequestId stays -1
            // until DoServerRequest sets the new id.
            barsTemplate.Clear();
            lastRequestId = -1;
            // The next, older segment ends the day before the one just merged.
            nextRequestToDate = fromDate.AddDays(-1);

            if (multipleRequests.Count > 0)
            {
                ArrayList list = new ArrayList();
                foreach (DateTime key in multipleRequests.Keys)
                    list.Add(key);

                // After sorting, the last entry is the latest remaining start date, for example
                // Mar 15 once Jun 14 has been removed.
                list.Sort();
                DateTime k = (DateTime)list[multipleRequests.Count - 1];
                DateTime t = nextRequestToDate;
                Instrument i = (Instrument)multipleRequests[k];
                // The send goes through Globals.SynchronizeInvoke, and Invoke waits until
                // DoServerRequest has returned before Loop reads further replies.
                Globals.SynchronizeInvoke.Invoke(new Connection.WorkerArgs5(this.DoServerRequest), new object[] { i, k, t, barsTemplate.Period.Id, barsTemplate.Period.MarketDataType });
            }
        }

        /// <summary>
        /// Called when the Cancel button has been clicked.
        /// </summary>
        private void OnAbort(object sender, EventArgs e)
        {
            lock (this)
            {
                // Sends an AbortRequest naming lastRequestId. Loop keeps handling whatever the
                // server still sends, and the final report uses Progress.Aborted to choose
                // UserAbort.
                if (closing || socket == null || !IsBusy || ServerVersion < 1 || lastRequestId < 0) return;

                // only abort supported by versions 1 or greater
                // not possible to abort if socket == null, IsBusy == false, or lastRequestId == -1
                try
                {
                    Bytes bytes = new Bytes();
                    bytes.WriteSerializable(new AbortRequest(Math.Min(clientVersion, ServerVersion), lastRequestId));
                    socket.Send(BitConverter.GetBytes(bytes.OutLength), header.Length, SocketFlags.None);
                    socket.Send(bytes.Out, bytes.OutLength, SocketFlags.None);
                }
                catch { }
            }
        }

        /// <summary>
        /// Called when the heart beat timer has elapsed.
        /// </summary>
        private void OnHeartBeat(object sender, ElapsedEventArgs e)
        {
            // Holding the monitor keeps this frame's header and body from interleaving with frames
            // sent by other callers that hold the lock.
            lock (this)
            {
                if (closing || socket == null || IsBusy) return;

                // not possible to heart beat if socket == null, IsBusy == true
                try
                {
                    Bytes bytes = new Bytes();
                    bytes.WriteSerializable(new HeartBeatRequest(Math.Min(clientVersion, ServerVersion), ++lastHeartBeat));
                    socket.Send(BitConverter.GetBytes(bytes.OutLength), header.Length, SocketFlags.None);
                    socket.Send(bytes.Out, bytes.OutLength, SocketFlags.None);
                }
                catch { }
            }
        }

		public bool Ready
		{
			get {return ready;}
		}
		
		/// <summary>
		/// Reads one framed message and returns the body as a list of chunks. Each chunk holds at
		/// most 8192 bytes. If the peer closes, it returns an empty array and, unless already
		/// closing, calls Close first.
		/// </summary>
		private byte[][] Receive()
		{
			// receive header
			int read=0;
			int pos=0;
			int length=header.Length;
			// Receive may return fewer bytes than asked for, so both the 4-byte header and the
			// body are read in loops until complete.
			while(pos<length)
			{
				read=socket.Receive(header,pos,length-pos,SocketFlags.None);
				// A zero-byte read means the peer closed the connection.
				if(read==0)
				{
					if (!closing)
					{
						if (Globals.TraceSwitch.Connect) Trace.WriteLine("Server.Client.Receive.Close.Header");
						Close();
					}
					return new byte[0][];
				}
				pos+=read;
			}
			// receive payload
			ArrayList list=new ArrayList();
			lock(this)
			{
				pos=0;
				// The length uses the same BitConverter byte order as the sender side. A length of
				// 0 skips the loop and returns an empty array.
				length=BitConverter.ToInt32(header,0);
				while(pos<length)
				{
					// A 20000-byte body read in full chunks arrives as 8192, 8192 and 3616 bytes.
					// A short read is trimmed so that each chunk holds exactly the bytes received.
					byte[] packet=new byte[Math.Min(8192,length-pos)];
					read=(socket.Receive(packet,0,packet.Length,SocketFlags.None));
					if(read==0)
					{
						if (!closing)
						{
							if (Globals.TraceSwitch.Connect) Trace.WriteLine("Server.Client.Receive.Close.Payload");
							Close();
						}
						return new byte[0][];
					}
					if(read!=packet.Length)
					{
						byte[] tmp=new byte[read];
						Array.Copy(packet,tmp,read);
						packet=tmp;
					}
					list.Add(packet);
					pos+=read;
				}
			}
			byte[][] outList=new byte[list.Count][];
			list.CopyTo(outList);
			return outList;
		}

		/// <summary>
		/// Sends a bars request to the data server.
		/// </summary>
		/// <param name="bars">Bars to be filled.</param>
		public void Request(Bars bars)
		{
			if(socket!=null && socket.Connected && !IsBusy)
			{
				// for daily bars of these providers, move To to the next day if To is the current date
				if((provider ==  Provider.Provider10 || provider == Provider.Provider21))
				{
					if (bars.Period.Id == PeriodType.Day)
						if (bars.To.Date == DateTime.Now.Date)
							bars.To = DateTime.Now.AddDays(1).Date;
				}

				lock(this)
				{
					// Setting barsTemplate marks the client busy, so a second Request or
					// RequestReplay is refused until Loop or Close clears it.
					barsTemplate=bars;

					DateTime fromTime = bars.From;
					DateTime nowTime  = DateTime.Now;
					DateTime estTime  = TimeZoneInfo.ConvertTime(nowTime, TimeZoneInfo.Local, Globals.Est);
					DateTime toTime   = bars.To;

					// notes:
					//   bars.From is NT time
					//   bars.To is NT time
					if(bars.Period.Id != PeriodType.Tick)
					{
					  // For non-tick bars the range is widened by one day, never shifted: if local
					  // time is behind Globals.Est the end moves a day later, and if ahead the
					  // start moves a day earlier. Tick ranges are converted exactly to
					  // Globals.Est.
					  if (nowTime < estTime)
						toTime = toTime.AddDays(1);
					  else if (nowTime > estTime)
					    fromTime = fromTime.AddDays(-1);
					}
					else
					{						
						fromTime = TimeZoneInfo.ConvertTime(fromTime, TimeZoneInfo.Local, Globals.Est);
					    toTime   = TimeZoneInfo.ConvertTime(toTime  , TimeZoneInfo.Local, Globals.Est);
					}

					ArrayList keys = new ArrayList();
					multipleRequests.Clear();
					// A future with the continuous expiry is split into contract segments; every
					// other instrument is requested as one range.
					if(bars.Instrument.MasterInstrument.InstrumentType == Cbi.InstrumentType.Future && bars.Instrument.Expiry == Globals.ContinousContractExpiry)
					{
						DateTime rollOverDate = toTime;
						DateTime lastRollOverDate = Globals.MinDate;
						Instrument currentInstrument = null;
						Instrument targetInstrument = bars.Instrument;

						multipleRequests.Clear();
						// Walks backward from toTime through rollover dates, recording each
						// contract's start date, with dates before fromTime clamped to fromTime.
						// The walk ends when it reaches the continuous instrument itself, passes
						// fromTime, or finds the same date again.
						while (currentInstrument != targetInstrument)
						{
							if (rollOverDate <= fromTime) 
								break;
							rollOverDate = Bars.GetRollOverDate(targetInstrument, lastRollOverDate == Globals.MinDate ? toTime : lastRollOverDate.AddDays(-1), true);
							currentInstrument = Bars.GetInstrumentByDate(targetInstrument, rollOverDate, true);
							if (currentInstrument != targetInstrument)
							{
								if (rollOverDate < fromTime)
									rollOverDate = fromTime;
								if (rollOverDate == lastRollOverDate)
									break;
								multipleRequests.Add(rollOverDate, currentInstrument);
							}
							lastRollOverDate = rollOverDate;
						}

						foreach (DateTime key in multipleRequests.Keys)
							keys.Add(key);
						
						keys.Sort();
					}
						
					// The first request is the newest segment, from its start date to toTime;
					// MergeBarsAndDoNextRequest then requests the older segments one by one.
					DateTime requestFromTime = multipleRequests.Count == 0 ? fromTime : (DateTime)keys[multipleRequests.Count - 1];
					DateTime requestToTime   = toTime;
					Instrument requestInstrument = multipleRequests.Count == 0 ? bars.Instrument : (Instrument)multipleRequests[requestFromTime];
					
					try
					{
						if (!TestMode)
						{
							// The progress dialog allows Cancel only when ServerVersion > 0, since
							// OnAbort sends nothing to older servers.
							Gui.Globals.Progress.Initialize(0, ServerVersion > 0, null);
							Gui.Globals.Progress.Message = "Loading data... " + requestInstrument.FullName + "  (" + requestFromTime.ToString(Globals.CurrentCulture.DateTimeFormat.ShortDatePattern) + " - " + requestToTime.ToString(Globals.CurrentCulture.DateTimeFormat.ShortDatePattern) + ") ";
							if (abortEventHandler == null)
								Gui.Globals.Progress.Abort += abortEventHandler = new AbortEventHandler(OnAbort);
						}
					}
					catch (Exception e)
					{
						LogEventArgs.ProcessEventArgs(new LogEventArgs("Server.Client.Request2: " + e.Message, LogLevel.Alert));
					}
					
					// Sent while still holding the monitor, so OnHeartBeat and OnAbort cannot send
					// in the middle of it.
					this.DoServerRequest(requestInstrument, requestFromTime, requestToTime, bars.Period.Id, bars.Period.MarketDataType);
				}
			}
			else
			{
				try
				{
					Bars.ProcessEventArgs(new BarUpdateEventArgs(ErrorCode.NotConnected, "Connection to data server is busy or not available right now. Please try again later.", Operation.Insert, bars, 0, -1));
				}
				catch (Exception e)
				{
					LogEventArgs.ProcessEventArgs(new LogEventArgs("Server.Client.Request1: " + e.Message, LogLevel.Alert));
				}
			}
		}
		
		/// <summary>
		/// Sends a bars replay request to the data server.
		/// </summary>
		public void RequestReplay(Instrument instrument, DateTime date, bool l1Replay, bool l2Replay, object state)
		{
			if (socket!=null && socket.Connected && !IsBusy)
			{
				lock(this)
				{
					this.state = state;
                    try
                    {
                        replayRequest = new BarsRequest(Math.Min(clientVersion, ServerVersion), nextId++, instrument, date, l1Replay, l2Replay);
                        // With -1 here, OnAbort never sends an AbortRequest for a replay download.
                        lastRequestId = -1;
                    }
                    catch (Exception e)
                    {
                        LogEventArgs.ProcessEventArgs(new LogEventArgs("Server.Client.RequestReplay2: " + e.Message, LogLevel.Alert));
                        // Without a replayRequest there is nothing to send, and the client stays
                        // idle.
                        return;	// if this failed, everything else is toast
                    }
					
					try
					{
						if (!TestMode)
						{
                            Gui.Globals.Progress.Initialize(0, false, null);
							Gui.Globals.Progress.Message = (l1Replay ? "Downloading level I replay data " : "Downloading level II replay data ") + "\r\n" + replayRequest.Instrument.FullName;
							if (abortEventHandler == null)
								Gui.Globals.Progress.Abort += abortEventHandler = new AbortEventHandler(OnAbort);
						}
					}
					catch (Exception e)
					{
						LogEventArgs.ProcessEventArgs(new LogEventArgs("Server.Client.RequestReplay2: " + e.Message, LogLevel.Alert));
					}
					
					try
					{
						Bytes bytes = new Bytes();
						bytes.WriteSerializable(replayRequest);
						socket.Send(BitConverter.GetBytes(bytes.OutLength), header.Length, SocketFlags.None);
						socket.Send(bytes.Out, bytes.OutLength, SocketFlags.None);
                    }
                    catch (Exception e)
                    {
                        if (Globals.TraceSwitch.Connect) Trace.WriteLine("Server.Client.RequestReplay3: " + e.Message);
                        if (!TestMode)
                        {
                            Gui.Globals.Progress.Terminate();
                            if (!closing) LogEventArgs.ProcessEventArgs(new LogEventArgs("Server.Client.RequestReplay3: " + e.Message, LogLevel.Error));
                        }
                        // As in DoServerRequest, while reconnecting the broken socket is left to
                        // Loop's retry.
                        if (!isReconnecting) Close();
                    }
				}
			}
			else
				ReplayAdapter.ProcessEventArgs(new ReplayDataEventArgs(ErrorCode.Panic, "Connection to data server is busy or not available right now. Please try again later.", instrument, date, null, l1Replay, l2Replay, state));
		}

		/// <summary>
		/// Reads 0 until the first login has taken the version from the server's
		/// AuthenticateRequest.
		/// </summary>
		internal int ServerVersion
		{
			get {return serverVersion;}
		}

		/// <summary>
		/// If set, replies are received but neither reported nor shown as progress.
		/// </summary>
		public bool TestMode
		{
			get {return testMode;}
			set {testMode=value;}
		}
	}
}
