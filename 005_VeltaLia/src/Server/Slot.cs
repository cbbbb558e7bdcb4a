/*
 * Serves one client connection of the data server: the constructor asks the client to
 * authenticate, then the slot alternates between sending one framed message and receiving one
 * length-prefixed request. Each request is a 4-byte length header followed by a body of at most
 * 256 bytes. The body is deserialized and handled as an authentication reply, heartbeat, abort or
 * bars request. Bars requests are answered from data files on disk, which may be zipped and cached
 * beside the originals. The server's slot list, license usage counts and per-instrument statistics
 * are shared with other slots and are updated under locks. Every failure path ends in Close, which
 * runs only once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui;
using ICSharpCode.SharpZipLib.Zip;

namespace VeltaLia.Server
{
  /// <summary>
  /// Data server slot.
  /// </summary>
  public class Slot
  {
    /// <summary>
    /// Set by an AbortRequest and cleared when the next bars request starts; this class only
    /// exposes it through Aborted.
    /// </summary>
    private    bool       aborted;
    private    bool       authenticated;
    private    int        barFiles;
    private    int        barRequests;
    /// <summary>
    /// Receive state that is reused for both phases: first the target is the 4-byte header, then it
    /// is the body length that header announced.
    /// </summary>
    private    int        bytes2Receive;
    private    byte[]     bytesReceiveBuffer;
    private    int        bytesReceived;
    /// <summary>
    /// Send state for the single message in flight; Send replaces all three values and EndSend
    /// advances bytesSent until it reaches bytes2Send.
    /// </summary>
    private    int        bytes2Send;
    private    byte[]     bytesSendBuffer;
    private    int        bytesSent;
    private    int        clientVersion;
    /// <summary>
    /// Set to MinDate here and overwritten with the accept time in the constructor.
    /// </summary>
    private    DateTime   connected				= Cbi.Globals.MinDate;
    private    bool       closed;
    private    DateTime   heartBeat				= Cbi.Globals.MinDate;
    private    int        l1Requests;
    private    int        l2Requests;
    /// <summary>
    /// Stays empty until authentication succeeds; Close uses it to decrement this license's usage
    /// count.
    /// </summary>
    private    string     license						= string.Empty;
    /// <summary>
    /// Guarantees that at most one RollOverReply is sent per connection.
    /// </summary>
    private    bool       rollOverCollectionSent;
    private    bool       sending;
    private    DataServer server;
    private    Socket     socket;
    /// <summary>
    /// Replies use Math.Min of the client's requested version and this value, so a client asking
    /// for 5 gets 3 and one asking for 2 gets 2.
    /// </summary>
    private    int        serverVersion			= 3;
    /// <summary>
    /// Each slot gets its own scratch file through a GUID in "N" format, so concurrent slots never
    /// share it. Files are copied here before zipping, and Close deletes it.
    /// </summary>
    private    string     tmpFileName				= Core.UserDataDir + @"\tmp\" + Guid.NewGuid().ToString("N") + ".srv";
    private    int        totalBytesReceived;
    private    int        totalBytesSent;

    /// <summary>
    /// Associates the data server and socket with a new slot instance.
    /// </summary>
    /// <param name="server"></param>
    /// <param name="socket"></param>
    public Slot(DataServer server, Socket socket)
    {
      // Heartbeat starts at connect time, so a fresh slot counts as recently heard from.
      connected							= DateTime.Now;
      heartBeat							= DateTime.Now;
      this.server						= server;
      this.socket						= socket;

      // Passing true makes EndSend start the header receive once the authentication request is
      // fully written, so no receive is pending before that.
      Send(new AuthenticateRequest(serverVersion), true); // Request authentication from client
    }

    /// <summary>
    /// True if the client aborted data request (before being completed).
    /// </summary>
    public bool Aborted
    {
      get { return aborted; }
    }

    /// <summary>
    /// Returns the amount of bar files the client received from this instance
    /// </summary>
    public int BarFiles
    {
      get { return barFiles; }
    }

    /// <summary>
    /// Returns the amount of bar requests the client made from this instance
    /// </summary>
    public int BarRequests
    {
      get { return barRequests; }
    }

    /// <summary>
    /// Begins waiting to receives the 4-byte header with the request length.
    /// </summary>
    private void BeginReceiveHeader()
    {
      try
      {
        // Every request starts with a 4-byte int giving the body length, which EndReceiveHeader
        // reads with BitConverter.
        bytes2Receive							= 4; // Header length
        bytesReceiveBuffer				= new byte[bytes2Receive];
        bytesReceived							= 0;
      
        // Marks the slot as waiting for input rather than writing.
        Sending     = false;
        // The receive may return fewer than 4 bytes; EndReceiveHeader re-issues the read for the
        // remainder.
        socket.BeginReceive(bytesReceiveBuffer, bytesReceived, bytes2Receive - bytesReceived, SocketFlags.None, new AsyncCallback(EndReceiveHeader), null);
      }
      catch (SocketException se)
      {
        // The three listed error codes still close the slot, but they are not traced; any other
        // socket error is traced when the server trace switch is on.
        if ((se.ErrorCode != 10053)
        &&  (se.ErrorCode != 10054)
        &&  (se.ErrorCode != 10060)
        &&  (Cbi.Globals.TraceSwitch.Server))
          Trace.WriteLine("Server.Slot.BeginReceive.SocketException (" + RemoteIP + "): " + se + "(" + se.ErrorCode + ")");
          
        Close();
      }
      catch (Exception e)
      {
        if (Cbi.Globals.TraceSwitch.Server)
          Trace.WriteLine("Server.Slot.BeginReceive.Exception (" + RemoteIP + "): " + e);
          
        Close();
      }
    }

    /// <summary>
    /// Returns client version when slot has been authenticated.
    /// </summary>
    public int ClientVersion
    {
      get { return clientVersion; }
    }

    /// <summary>
    /// Closes the connection and removes the remoteIP/license entries.
    /// </summary>
    public void Close()
    {
      // Makes Close idempotent, because every callback's error path and the receive loop can call
      // it more than once.
      if (closed) return;

      closed					= true;
      Sending					= false;

      // Socket errors on close are swallowed so that the remaining cleanup still runs.
      try { if (socket.Connected) socket.Close(); }
      catch {}

      // Removes the slot from the server's shared list under that list's lock; Contains guards
      // against a second removal.
      try { lock (server.Slots) if (server.Slots.Contains(this)) server.Slots.Remove(this); }
      catch {}

      // Releases one usage of the license so the per-license connection cap in EndReceiveRequest
      // frees up.
      lock (server.licensesUsed)
      {
        if (server.licensesUsed.Contains(license))
        {
          int usages	= (int)server.licensesUsed[license];
          // The decremented count is stored only if it stays non-negative: a count of 1 becomes 0,
          // but a count of 0 would become -1 and is left unchanged.
          if (--usages >= 0) server.licensesUsed[license] = usages;
        }
      }

      try
      {
        // Removes a leftover scratch copy if zipping was interrupted.
        if (File.Exists(tmpFileName))
          File.Delete(tmpFileName);
      }
      catch {}
    }

    public DateTime Connected
    {
      get { return connected; }
    }

    internal DataServer DataServer
    {
      get { return server; }
    }

    /// <summary>
    /// Reponds after requesting 4-byte header with the request length.
    /// </summary>
    /// <param name="result"></param>
    private void EndReceiveHeader(IAsyncResult result)
    {
      // Locks on the slot so that this callback, EndReceiveRequest, EndSend and Send never change
      // the shared buffers at the same time.
      lock (this)
      {
        try
        {
          if (!socket.Connected)
          {
            Close();
            return;
          }

          // A zero-byte receive means the peer closed its side, so the slot closes.
          int bytesReceivedNow	= socket.EndReceive(result);
          if (bytesReceivedNow == 0)
          {
            Close();
            return;
          }
      
          bytesReceived			+= bytesReceivedNow;
          totalBytesReceived	+= bytesReceivedNow;

          // Handles a short read by asking only for the missing bytes at the current offset; for
          // example, after 3 of 4 header bytes it asks for 1 byte at offset 3.
          if (bytesReceived < bytes2Receive)
          {
            socket.BeginReceive(bytesReceiveBuffer, bytesReceived, bytes2Receive - bytesReceived, SocketFlags.None, new AsyncCallback(EndReceiveHeader), null);
            return;
          }
      
          // Reads the header with the machine's byte order, which matches how Send writes its own
          // length prefix.
          int length	= BitConverter.ToInt32(bytesReceiveBuffer, 0);
          // A zero length is treated as the end of the session.
          if (length == 0)
          {
            Close();
            return;
          }
      
          // Request bodies over 256 bytes are rejected: a header announcing 300 is always traced
          // and the connection is closed.
          if (length > 256)
          {
            Trace.WriteLine("Server.Slot.EndReceiveHeader.InvalidRequestLength (" + RemoteIP + "): " + ToString() + ", was " + length);
            Close();
            return;
          }

          // Reuses the receive fields for the body and switches the callback to EndReceiveRequest.
          bytes2Receive			= length;
          bytesReceiveBuffer		= new byte[length];
          bytesReceived			= 0;

          socket.BeginReceive(bytesReceiveBuffer, bytesReceived, bytes2Receive - bytesReceived, SocketFlags.None, new AsyncCallback(EndReceiveRequest), null);
        }
        catch (SocketException se)
        {
          if ((se.ErrorCode != 10053)
          &&  (se.ErrorCode != 10054)
          &&  (se.ErrorCode != 10060)
          &&  (Cbi.Globals.TraceSwitch.Server))
            Trace.WriteLine("Server.Slot.EndReceiveHeader.SocketException (" + RemoteIP + "): " + se + "(" + se.ErrorCode + ")");
            
          Close();
          return;
        }
        catch (Exception e)
        {
          if (Cbi.Globals.TraceSwitch.Server)
            Trace.WriteLine("Server.Slot.EndReceiveHeader.Exception (" + RemoteIP + "): " + e);

          Close();
          return;
        }
      }
    }

    /// <summary>
    /// Reponds after receiving the request.
    /// </summary>
    /// <param name="result"></param>
    private void EndReceiveRequest(IAsyncResult result)
    {
      lock (this)
      {
        try
        {
          if (!socket.Connected)
          {
            Close();
            return;
          }

          int bytesReceivedNow = socket.EndReceive(result);
          if (bytesReceivedNow == 0)
          {
            if (Cbi.Globals.TraceSwitch.Server)
              Trace.WriteLine("Server.Slot.EndReceiveRequest.NoMoreBytes (" + RemoteIP + ")");

            Close();
            return;
          }

          // Same short-read handling as the header: the body is processed only when all
          // bytes2Receive bytes have arrived.
          bytesReceived			+= bytesReceivedNow;
          totalBytesReceived	+= bytesReceivedNow;

          if (bytesReceived < bytes2Receive)
          {
            socket.BeginReceive(bytesReceiveBuffer, bytesReceived, bytes2Receive - bytesReceived, SocketFlags.None, new AsyncCallback(EndReceiveRequest), null);
            return;
          }

          // Wraps the complete body and deserializes exactly one object from it, whose ClassId
          // selects the branch below.
          Bytes bytes				= new Bytes(new byte[1][] { bytesReceiveBuffer });
          // This local shadows the field of the same name and adds up the sizes of files chosen
          // for the per-instrument byte statistics.
          long		bytesSent	= 0;
          ArrayList	files		= new ArrayList();

          INTSerializable serializable	= bytes.ReadSerializable();
        
          // This local shadows the field; it is the request's arrival time and is handed to each
          // BarsReply that carries files.
          DateTime heartBeat		= DateTime.Now;

          // Before authentication only AuthenticateReply and HeartBeatRequest are accepted. An
          // unauthenticated heartbeat gets no reply and just falls through to the next header
          // receive.
          if (!authenticated)
          {
            if (serializable.ClassId == ClassId.AuthenticateReply)
            {
              AuthenticateReply ar	= (AuthenticateReply)serializable;
                
              bool knownLicense	= false;
              // The license set is guarded by a lock owned by the server control center, not by
              // the server itself.
              lock (Gui.Globals.ServerControlCenter.syncLicenses)
              {
                knownLicense	= server.licenses.Contains(ar.License);
              }

              // An empty or unknown license always closes the connection. The emptiness check also
              // ensures that the License[0] check below has a character to read.
              if ((ar.License.Length == 0) || !knownLicense)
              {
                Trace.WriteLine("Invalid license '" + ar.License + "' by " + ToString());
                Close();
                return;
              }

              // Licenses whose first character is '@' or '_' skip the simultaneous-connection cap
              // and are never counted in licensesUsed.
              if ((ar.License[0] != '@') && (ar.License[0] != '_'))
              {
                int usages			= 0;
                bool tooManyUsages	= false;

                lock (server.licensesUsed)
                {
                  if (server.licensesUsed.Contains(ar.License))
                    usages	= (int)server.licensesUsed[ar.License];

                  // Allows up to 10 open slots per license: with 9 in use the count becomes 10 and
                  // is stored; with 10 in use it would become 11, so it is rejected and the stored
                  // count stays at 10.
                  if (++usages > 10) // too many simultaneous connections per license
                    tooManyUsages = true;
                  else
                    server.licensesUsed[ar.License] = usages;
                }

                if (tooManyUsages)
                {
                  Trace.WriteLine("Too many connections for license '" + ar.License + "' by " + ToString());
                  Close();
                  return;
                }
              }

              // These values are recorded only after every check passes, so a rejected client
              // leaves license empty and Close does not decrement another client's count.
              license				= ar.License;
              clientVersion			= ar.Version;
              authenticated			= true;

              // Clients with a nonzero version get one RollOverReply. The return skips the receive
              // restart at the end, because EndSend restarts it when beginReceive is true.
              if (clientVersion > 0 && !rollOverCollectionSent)
              {
                rollOverCollectionSent = true;
                Send(new RollOverReply(Math.Min(ar.Version, serverVersion)), true);
                return;
              }
            }
            // permit HeartBeatRequests from unknown licences (used for client startup license validation)
            else if (serializable.ClassId != ClassId.HeartBeatRequest)
            {
              Trace.WriteLine("Unauthorized access (" + serializable.ClassId + ") by " + ToString());
              Close();
              return;
            }
          }
          else
          {
            // An abort only sets the flag; the slot then falls through and waits for the next
            // request.
            if (serializable.ClassId == ClassId.AbortRequest)
            {
              aborted			= true;
            }
            else if (serializable.ClassId == ClassId.HeartBeatRequest)
            {
              // The reply echoes the client's sequence number. The return avoids a second receive,
              // since sending with true already restarts one after the send completes.
              HeartBeatRequest hbr	= (HeartBeatRequest)serializable;
          
              Send(new HeartBeatReply(Math.Min(hbr.Version, serverVersion), hbr.Sequence), true);
              this.heartBeat			= DateTime.Now;
              return;
            }
            else if (serializable.ClassId == ClassId.BarsRequest)
            {
              Instrument instrument	= null;
              BarsRequest request		= (BarsRequest)serializable;
              
              // A new bars request clears any earlier abort.
              aborted					= false;
              
              // For version-0 clients a bars request also counts as a sign of life, as a heartbeat
              // would.
              if (ClientVersion == 0)
                this.heartBeat			= DateTime.Now;

              try
              {
                if (request.Instrument == null)
                {
                  Send(new BarsReply(Math.Min(request.Version, serverVersion), request.Id, ErrorCode.InvalidInstrument, Cbi.Globals.ProductName + " data server does not support this instrument, no data available."), true);
                  return;
                }
                // Only Day, Minute and Tick series are served; any other period type gets a
                // NotSupported reply.
                if ((request.PeriodType != PeriodType.Day)
                &&  (request.PeriodType != PeriodType.Minute)
                &&  (request.PeriodType != PeriodType.Tick))
                {
                  Send(new BarsReply(Math.Min(request.Version, serverVersion), request.Id, ErrorCode.NotSupported, Cbi.Globals.ProductName + " data server does not support this data series type, no data available."), true);
                  return;
                }

                // Resolves the instrument again by its string form so that the server's own
                // Instrument object is used.
                instrument	= Instrument.GetObject(request.Instrument.ToString());

                if (instrument == null)
                {
                  Send(new BarsReply(Math.Min(request.Version, serverVersion), request.Id, ErrorCode.InvalidInstrument, Cbi.Globals.ProductName + " data server does not support this instrument, no data available."), true);
                  return;
                }
              }
              catch {}

              // Requests without L1 or L2 replay are served from the per-period data directory;
              // replay requests read a single day file instead.
              if ((!request.L1Replay) && (!request.L2Replay))
              { // regular bar request
                try
                {
                  lock (server.BarRequestsByInstrument)
                  {
                    // Increments the per-instrument request count, treating a missing key as 0, so
                    // the first request stores 1.
                    server.BarRequestsByInstrument[instrument.FullName]	= ((server.BarRequestsByInstrument.Contains(instrument.FullName) ? (int)server.BarRequestsByInstrument[instrument.FullName] : 0) + 1);
                  }

                  barRequests++;

                  // The year, today and current-minute file names name the files that are still
                  // being written. They are excluded from zipping below and sent as plain files.
                  string	fileName		= BarsBytes.GetDataDir(request.PeriodType, instrument)
                                        + @"\"
                                        + DateTime.Now.ToString("yyyy")
                                        + "." + request.MarketDataType
                                        + ".ntd";
                  string	fileNameToday	= BarsBytes.GetDataDir(request.PeriodType, instrument)
                                        + @"\"
                                        + DateTime.Now.ToString("yyyyMMdd")
                                        + "." + request.MarketDataType
                                        + ".ntd";
                  string	fileNameNow		= BarsBytes.GetDataDir(request.PeriodType, instrument)
                                        + @"\"
                                        + BarsBytes.GetTickMaxTime(DateTime.Now).ToString("yyyyMMddHHmm")
                                        + "." + request.MarketDataType
                                        + ".ntd";

                  ArrayList		filesInDir	= new ArrayList();
                  string			dataDir		= BarsBytes.GetDataDir(request.PeriodType, instrument);

                  // A missing data directory is not an error: the client gets an empty NoError
                  // reply.
                  if (!Directory.Exists(dataDir))
                  {
                    Send(new BarsReply(Math.Min(request.Version, serverVersion), request.Id, ErrorCode.NoError, string.Empty), true);
                    return;
                  }

                  // Listing is done under the bars file lock so that the set of files matches what
                  // writers have finished creating or renaming.
                  lock (DataServer.syncBarsBytesFiles)
                  {
                    ArrayList		days;
                    string			fromDay, toDay;
                    
                    // The range bounds are built as file names in the same format as the data
                    // files, so a plain string comparison selects the files in range. Day files
                    // are named by year, Minute files by day, and Tick files by minute for
                    // versioned clients.
                    if (request.PeriodType == PeriodType.Day)
                    {
                      fromDay	= request.From.ToString("yyyy") + "." + request.MarketDataType + ".ntd";
                      toDay	= request.To.ToString("yyyy") + "." + request.MarketDataType + ".ntd";
                    }
                    else if (request.PeriodType == PeriodType.Minute)
                    {
                      fromDay	= request.From.ToString("yyyyMMdd") + "." + request.MarketDataType + ".ntd";
                      toDay	= request.To.ToString("yyyyMMdd") + "." + request.MarketDataType + ".ntd";
                    }
                    else if (request.PeriodType == PeriodType.Tick)
                    {
                      if (request.Version == 0)
                      {
                        fromDay	= request.From.ToString("yyyyMMdd") + "." + request.MarketDataType + ".ntd";
                        // Version-0 tick clients compare whole days, so the upper bound moves one
                        // day past To to include To's own day file.
                        toDay	= request.To.AddDays(1).ToString("yyyyMMdd") + "." + request.MarketDataType + ".ntd";
                      }
                      else
                      {
                        fromDay	= request.From.ToString("yyyyMMddHHmm") + "." + request.MarketDataType + ".ntd";
                        // Adding one second before formatting to the minute moves the upper bound
                        // into the next minute only when To is at :59 seconds; otherwise it stays
                        // in To's minute.
                        toDay	= request.To.AddSeconds(1).ToString("yyyyMMddHHmm") + "." + request.MarketDataType + ".ntd";
                      }
                    }
                    else
                    {
                      Send(new BarsReply(Math.Min(request.Version, serverVersion), request.Id, ErrorCode.Panic, "Interval type not supported"), true);
                      return;
                    }
                    
                    if (request.PeriodType == PeriodType.Tick)
                    {
                      // For tick data, each calendar day in the range becomes a file name prefix,
                      // so GetFiles only scans the matching days. Other period types use an empty
                      // prefix that matches every file.
                      days			= new ArrayList();
                      for (DateTime t = request.From.Date; t <= request.To.Date; t = t.AddDays(1))
                        days.Add(t.ToString("yyyyMMdd"));
                    }
                    else
                      days			= new ArrayList(new string [] { string.Empty });

                    foreach (string day in days)
                    {
                      // The trailing * also matches the .zip copies. Removing ".zip" from the name
                      // makes a file and its archive compare as the same entry.
                      foreach (string fileNameFound in Directory.GetFiles(dataDir, day + "*." + request.MarketDataType + ".ntd*"))
                      {
                        string fileNameFoundName	= new FileInfo(fileNameFound).Name.Replace(".zip", string.Empty);
                        // Because every name has a fixed-width digit prefix and the same suffix,
                        // string order equals time order, and both bounds are inclusive.
                        if ((fileNameFoundName.CompareTo(fromDay) >= 0) && (fileNameFoundName.CompareTo(toDay) <= 0))
                        {
                          // Skips names already collected, so a plain file and its zip are sent
                          // only once.
                          bool found = false;
                          for (int i = 0; i < filesInDir.Count; i++)
                          {
                            if ((string)filesInDir[i] == fileNameFoundName)
                            {
                              found = true;
                              break;
                            }
                          }

                          if (!found)
                            filesInDir.Add(fileNameFoundName);
                        }
                      }
                    }
                  }

                  // Sorting the names puts the files in chronological order before they are sent.
                  filesInDir.Sort();

                  foreach (string s in filesInDir)
                  {
                    string fileName2	= dataDir + @"\" + s;
                    FileInfo fi			= new FileInfo(fileName2);
                    
                    // True when both the plain file and its zip exist and the plain file was
                    // written later, which means the cached archive is stale.
                    bool zipOutOfDate	= false;
                    try
                    {
                      // is unzipped file newer than zipped file
                      zipOutOfDate	= 	   File.Exists(fileName2)
                                      && File.Exists(fileName2 + ".zip")
                                      && new FileInfo(fileName2 + ".zip").LastWriteTime < new FileInfo(fileName2).LastWriteTime;
                    }
                    catch {}

                    // compress files if the client is capable, compressed archive is required, and the file is polled from disk (the "current" unclosed files are updated all the time and are less likely to be on disk)
                    if ((fileName2 != fileName) && (fileName2 != fileNameToday) && (fileName2 != fileNameNow) && request.Version != 0)
                    {
                      // A zip that exists and is not older than the plain file is reused as is.
                      if (File.Exists(fileName2 + ".zip") && !zipOutOfDate)
                        fileName2	+= ".zip";
                      else
                      {
                        // syncZip allows only one slot at a time to build an archive. The
                        // existence checks are repeated inside the lock because another slot may
                        // have written the zip meanwhile, in which case the plain file is sent.
                        lock (DataServer.syncZip)
                        {
                          if (File.Exists(fileName2))
                          {
                            if (!File.Exists(fileName2 + ".zip") || zipOutOfDate)
                            { // file isn't zipped yet or wrong zip file is still written, create zip
                              lock (DataServer.syncBarsBytesFiles)
                              { // sync in case the live bars are being updated
                                // The copy is taken under the bars file lock so that the archive
                                // is built from a consistent snapshot, while compression itself
                                // runs without holding that lock.
                                File.Copy(fileName2, tmpFileName, true);
                              }

                              ZipOutputStream	stream	= new ZipOutputStream(File.Create(fileName2 + ".zip"));
                              try
                              {
                                stream.SetLevel(9); // maximum compression
                                stream.PutNextEntry(new ZipEntry(new FileInfo(fileName2).Name));
                                Cbi.Globals.Write2ZipStream(stream, tmpFileName);
                                stream.Finish();
                                stream.Close();
                              }
                              catch
                              {
                                try { stream.Close(); }
                                catch {}
                                File.Delete(fileName2 + ".zip");
                                throw;
                              }
                              fileName2	+= ".zip";
                        
                              File.Delete(tmpFileName);
                            }
                          }
                        }
                      }
                    }

                    // If a listed file is gone by now, the client gets an empty NoError reply and
                    // any files already collected for this request are dropped.
                    if (File.Exists(fileName2))
                    {
                      bytesSent += new FileInfo(fileName2).Length;
                      files.Add(fileName2);
                    }
                    else
                    {
                      Send(new BarsReply(Math.Min(request.Version, serverVersion), request.Id, ErrorCode.NoError, string.Empty), true);
                      return;
                    }
                  }

                  // Adds this request's file count and byte total to both the slot's counters and
                  // the server's per-instrument statistics.
                  barFiles += files.Count;
                  lock (server.BarFilesByInstrument)
                  {
                    server.BarFilesByInstrument[instrument.FullName]	= ((server.BarFilesByInstrument.Contains(instrument.FullName) ? (int)server.BarFilesByInstrument[instrument.FullName] : 0) + files.Count);
                  }
                  lock (server.BarBytesByInstrument)
                  {
                    server.BarBytesByInstrument[instrument.FullName]	= ((server.BarBytesByInstrument.Contains(instrument.FullName) ? (long)server.BarBytesByInstrument[instrument.FullName] : 0) + bytesSent);
                  }

                  // With no matching files the client gets an empty reply. Because false is
                  // passed, the receive restart at the end of this method is the one that runs.
                  if (files.Count == 0)
                    Send(new BarsReply(Math.Min(request.Version, serverVersion), request.Id, ErrorCode.NoError, string.Empty), false);
                  else
                  {
                    // Hands the sorted file list to BarsReply, which sends itself through this
                    // slot; the last argument is false here and true on the replay path.
                    BarsReply reply	= new BarsReply(Math.Min(request.Version, serverVersion), request, heartBeat, ErrorCode.NoError, string.Empty, files, false);
                    reply.Send(this);
                  }
                }
                catch (Exception e)
                {
                  // Any error while building the reply is reported to the client as Panic with the
                  // exception text, and the slot keeps listening.
                  Send(new BarsReply(Math.Min(request.Version, serverVersion), request.Id, ErrorCode.Panic, e.Message), false);
                }
              }
              else
              { // replay bar request
                try
                {
                  if (request.L1Replay)
                  {
                    lock (server.L1RequestsByInstrument)
                    {
                      server.L1RequestsByInstrument[instrument.FullName]	= ((server.L1RequestsByInstrument.Contains(instrument.FullName) ? (int)server.L1RequestsByInstrument[instrument.FullName] : 0) + 1);
                    }

                    l1Requests++;
                  }
                  else if (request.L2Replay)
                  {
                    lock (server.L2RequestsByInstrument)
                    {
                      server.L2RequestsByInstrument[instrument.FullName]	= ((server.L2RequestsByInstrument.Contains(instrument.FullName) ? (int)server.L2RequestsByInstrument[instrument.FullName] : 0) + 1);
                    }

                    l2Requests++;
                  }

                  // A replay serves a single day: the folder is chosen only from the date part of
                  // To, and From is not used.
                  string dayFolder	= Core.DbDir + "data\\" + request.To.ToString("yyyyMMdd");
                  
                  if (!Directory.Exists(dayFolder))
                  {
                    Send(new BarsReply(Math.Min(request.Version, serverVersion), request.Id, ErrorCode.NoError, string.Empty), true);
                    return;
                  }
                  
                  // Level 1 replays read the .ntm file and level 2 replays read the .nt2 file,
                  // named after the instrument.
                  string fileName	= dayFolder + @"\" + instrument.FullName + (request.L1Replay ? ".ntm" : ".nt2");

                  // is unzipped file newer than zipped file
                  bool zipOutOfDate	= false;
                  try
                  {
                    zipOutOfDate	= File.Exists(fileName) && File.Exists(fileName + ".zip") && new FileInfo(fileName + ".zip").LastWriteTime < new FileInfo(fileName).LastWriteTime;
                  }
                  catch {}

                  
                  // Today's replay file is still being written, so it is always sent unzipped.
                  // Unlike the bars path, this check does not look at the client version.
                  if (fileName != Core.DbDir + "data\\" + DateTime.Now.ToString("yyyyMMdd") + @"\" + instrument.FullName + (request.L1Replay ? ".ntm" : ".nt2"))
                  // compress files if the client is capable, compressed archive is required, and the file is polled from disk
                  {
                    if (File.Exists(fileName + ".zip") && !zipOutOfDate)
                      fileName	+= ".zip";
                    else
                    {
                      // Same zip caching as for bar files, except that the snapshot copy is taken
                      // under the replay file lock.
                      lock (DataServer.syncZip)
                      {
                        if (File.Exists(fileName))
                        {
                          if (!File.Exists(fileName + ".zip") || zipOutOfDate)
                          { // file isn't zipped yet or wrong zip file is still written, create zip
                            lock (DataServer.syncReplayFiles)
                            { // sync in case the live files are being updated
                              File.Copy(fileName, tmpFileName, true);
                            }

                            ZipOutputStream	stream	= new ZipOutputStream(File.Create(fileName + ".zip"));
                            try
                            {
                              stream.SetLevel(9); // maximum compression
                              stream.PutNextEntry(new ZipEntry(new FileInfo(fileName).Name));
                              Cbi.Globals.Write2ZipStream(stream, tmpFileName);
                              stream.Finish();
                              stream.Close();
                            }
                            catch
                            {
                              // Clears a partial archive before rethrowing, so later requests
                              // rebuild it instead of sending it.
                              try { stream.Close(); }
                              catch {}
                              File.Delete(fileName + ".zip");
                              throw;
                            }
                            fileName	+= ".zip";

                            File.Delete(tmpFileName);
                          }
                        }
                      }
                    }
                  }

                  // A missing replay file gets an empty NoError reply, and the receive is
                  // restarted by the send.
                  if (File.Exists(fileName))
                  {
                    bytesSent			+= new FileInfo(fileName).Length;
                    files.Add(fileName);

                    // Adds this request's file count and byte size to the L1 or L2 per-instrument
                    // statistics, using the same missing-key-as-zero update.
                    if (request.L1Replay)
                    {
                      lock (server.L1RequestsByInstrument)
                      {
                        server.L1RequestsByInstrument[instrument.FullName]	= ((server.L1RequestsByInstrument.Contains(instrument.FullName) ? (int)server.L1RequestsByInstrument[instrument.FullName] : 0) + files.Count);
                      }
                      lock (server.L1BytesByInstrument)
                      {
                        server.L1BytesByInstrument[instrument.FullName]	= ((server.L1BytesByInstrument.Contains(instrument.FullName) ? (long)server.L1BytesByInstrument[instrument.FullName] : 0) + bytesSent);
                      }
                    }
                    else if (request.L2Replay)
                    {
                      lock (server.L2RequestsByInstrument)
                      {
                        server.L2RequestsByInstrument[instrument.FullName]	= ((server.L2RequestsByInstrument.Contains(instrument.FullName) ? (int)server.L2RequestsByInstrument[instrument.FullName] : 0) + files.Count);
                      }
                      lock (server.L2BytesByInstrument)
                      {
                        server.L2BytesByInstrument[instrument.FullName]	= ((server.L2BytesByInstrument.Contains(instrument.FullName) ? (long)server.L2BytesByInstrument[instrument.FullName] : 0) + bytesSent);
                      }
                    }

                    if (files.Count == 0)
                      Send(new BarsReply(Math.Min(request.Version, serverVersion), request.Id, ErrorCode.NoError, string.Empty), false);
                    else
                    {
                      BarsReply reply	= new BarsReply(Math.Min(request.Version, serverVersion), request, heartBeat, ErrorCode.NoError, string.Empty, files, true);
                      reply.Send(this);
                    }
                  }
                  else
                  {
                    Send(new BarsReply(Math.Min(request.Version, serverVersion), request.Id, ErrorCode.NoError, string.Empty), true);
                    return;
                  }
                }
                catch (Exception e)
                {
                  Send(new BarsReply(Math.Min(request.Version, serverVersion), request.Id, ErrorCode.Panic, e.Message), false);
                }
              }
            }
            else
            {
              // An authenticated client that sends any other message type is traced and
              // disconnected.
              if (Cbi.Globals.TraceSwitch.Server)
                Trace.WriteLine("Server.Slot.EndReceive (" + RemoteIP + "): invalid classid (" + serializable.ClassId + ")");

              Close();
              return;
            }
  
          }

          // Reached only by paths that did not send with beginReceive true, so exactly one receive
          // is pending after each request.
          BeginReceiveHeader();
        }
        catch (SocketException se)
        {
          if ((se.ErrorCode != 10053)
          &&  (se.ErrorCode != 10054)
          &&  (se.ErrorCode != 10060)
          &&  (Cbi.Globals.TraceSwitch.Server))
            Trace.WriteLine("Server.Slot.EndReceive.SocketException (" + RemoteIP + "): " + se + "(" + se.ErrorCode + ")");

          Close();
          return;
        }
        catch (Exception e)
        {
          if (Cbi.Globals.TraceSwitch.Server)
            Trace.WriteLine("Server.Slot.EndReceive.Exception (" + RemoteIP + "): " + e);

          Close();
          return;
        }
      }
    }
    
    /// <summary>
    /// Reponds after sending the indicicated number of bytes.
    /// </summary>
    /// <param name="result"></param>
    private void EndSend(IAsyncResult result)
    {
      lock (this)
      {
        try
        {
          if (!socket.Connected)
          {
            Close();
            return;
          }

          // A zero-byte send means the connection can no longer carry data, so the slot closes.
          int bytesSentNow		= socket.EndSend(result);
          if (bytesSentNow == 0)
          {
            if (Cbi.Globals.TraceSwitch.Server)
              Trace.WriteLine("Server.Slot.EndSend.NoMoreBytes (" + RemoteIP + ")");
            Close();
            return;
          }

          bytesSent			+= bytesSentNow;
          totalBytesSent		+= bytesSentNow;

          // Continues a partial send from the current offset and passes the beginReceive flag
          // along in AsyncState so that it survives every round.
          if (bytesSent < bytes2Send)
          {
            socket.BeginSend(bytesSendBuffer, bytesSent, bytes2Send - bytesSent, SocketFlags.None, new AsyncCallback(EndSend), result.AsyncState);
            return;
          }

          // The flag comes from Send. When it is true, the next request is awaited only after the
          // whole message has been written.
          if ((bool)result.AsyncState)
            BeginReceiveHeader();
        }
        catch (SocketException se)
        {
          if ((se.ErrorCode != 10053)
          &&  (se.ErrorCode != 10054)
          &&  (se.ErrorCode != 10060)
          &&  (Cbi.Globals.TraceSwitch.Server))
            Trace.WriteLine("Server.Slot.EndSend.SocketException (" + RemoteIP + "): " + se + "(" + se.ErrorCode + ")");

          Close();
          return;
        }
        catch (Exception e)
        {
          if (Cbi.Globals.TraceSwitch.Server)
            Trace.WriteLine("Server.Slot.EndSend.Exception (" + RemoteIP + "): " + e);

          Close();
          return;
        }
      }
    }

    public DateTime HeartBeat
    {
      get { return heartBeat; }
    }

    /// <summary>
    /// Returns the amount of level 1 tick replay requests the client made from this instance
    /// </summary>
    public int L1Requests
    {
      get { return l1Requests; }
    }

    /// <summary>
    /// Returns the amount of level 2 tick replay requests the client made from this instance
    /// </summary>
    public int L2Requests
    {
      get { return l2Requests; }
    }

    /// <summary>
    /// License associated with this slot.
    /// </summary>
    public string License
    {
      get { return license; }
    }

    /// <summary>
    /// Returns the IP where we heard from.
    /// </summary>
    public string RemoteIP
    {
      get
      {
        try
        {
          // Returns an empty string when the socket is disconnected or the endpoint cannot be
          // read, so trace lines never throw.
          return socket.Connected ? ((IPEndPoint)socket.RemoteEndPoint).Address.ToString() : string.Empty;
        }
        catch
        {
          return string.Empty;
        }
      }
    }

    /// <summary>
    /// Frames a message and starts an asynchronous send. With beginReceive true, EndSend starts the
    /// next header receive once the send has finished.
    /// </summary>
    internal void Send(INTSerializable serializable, bool beginReceive)
    {
      lock (this)
      {
        try
        {
          // A disconnected socket makes this a silent no-op.
          if (!socket.Connected)
            return;

          Bytes bytes				= new Bytes();
      
          // Writes a placeholder int, serializes the message after it, then overwrites the
          // placeholder with the body length. For example, a 37-byte body after a 4-byte
          // placeholder gives OutLength 41, and 41 - 4 = 37 is written at offset 0.
          bytes.Write(0);
          int offset				= bytes.OutLength;
          bytes.WriteSerializable(serializable);
          BitConverter.GetBytes(bytes.OutLength - offset).CopyTo(bytes.Out, 0);
      
          // The send buffer is the Bytes object's whole array, but only OutLength bytes of it are
          // sent.
          bytesSendBuffer			= bytes.Out;
          bytes2Send				= bytes.OutLength;
          bytesSent				= 0;
      
          Sending = true;
          socket.BeginSend(bytesSendBuffer, bytesSent, bytes2Send - bytesSent, SocketFlags.None, new AsyncCallback(EndSend), beginReceive);
        }
        catch (SocketException se)
        {
          if ((se.ErrorCode != 10053)
          &&  (se.ErrorCode != 10054)
          &&  (se.ErrorCode != 10060)
          &&  (Cbi.Globals.TraceSwitch.Server))
            Trace.WriteLine("Server.Slot.Send.SocketException (" + RemoteIP + "): " + se + "(" + se.ErrorCode + ")");

          Close();
        }
        catch (Exception e)
        {
          if (Cbi.Globals.TraceSwitch.Server)
            Trace.WriteLine("Server.Slot.Send.Exception (" + RemoteIP + "): " + e);

          Close();
        }
      }
    }

    internal bool Sending
    {
      get { return sending; }
      set
      {
        // After Close has set closed, writes are ignored and the flag keeps its last value.
        if (closed) return;

        sending	= value;
      }
    }

    /// <summary>
    /// Socket associated with this slot.
    /// </summary>
    public Socket Socket
    {
      get { return socket; }
    }

    /// <summary>
    /// Describes this slot.
    /// </summary>
    /// <returns></returns>
    public override string ToString()
    {
      // Used in trace messages to identify the client by its address, version, connect time and
      // traffic totals.
      return "remoteIP='" + RemoteIP + "' clientVersion=" + ClientVersion + " connected='" + Connected + "' bytesReceived=" + totalBytesReceived + " bytesSent=" + TotalBytesSent;
    }

    /// <summary>
    /// Number of bytes received by this slot.
    /// </summary>
    public int TotalBytesReceived
    {
      get { return totalBytesReceived; }
    }
    
    /// <summary>
    /// Number of bytes sent by this slot.
    /// </summary>
    public int TotalBytesSent
    {
      get { return totalBytesSent; }
      // The setter lets code outside this class change the total sent that is reported.
      set { totalBytesSent = value; }
    }

    /// <summary>
    /// Holds a data byte array together with a flag that says whether the data is zipped.
    /// </summary>
    private class BarsHolder
    {
      public byte[]	data;
      public bool	zipped;
      
      public BarsHolder(byte[] data, bool zipped)
      {
        this.data		= data;
        this.zipped		= zipped;
      }
    }
    
  }
}
