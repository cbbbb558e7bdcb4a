// Stand-in for the native NETS messaging library, which can't be had: a managed replacement over
// TCP with the calls the QUAREVIA DotNets wrapper makes. Groups hold subsystems; a subsystem
// queues the messages of its sessions and signals an event, and its owner dispatches them to
// its callback. A client session connects to a host and port; a listening session accepts
// connections and announces each as a new session. Session ends and connection information
// arrive as system messages on the session they concern.
//
// Wire format, both directions: frames of [int32 length][int32 message type][length bytes].
// A client opens with HELLO [source subsystem][target subsystem][cookie][security id]; either
// side may end with BYE [disconnect code] before closing the socket.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Win32.SafeHandles;

namespace Nets
{
    /// <summary>Result codes; 0 is success.</summary>
    public static class ErrorCodes
    {
        public const int Success = 0;
        public const int Disconnect = 1;
        public const int ConnectFailed = 2;
        public const int InvalidHandle = 3;
        public const int InvalidSession = 4;
        public const int NotConnected = 5;
        public const int ListenFailed = 6;
    }

    /// <summary>Message types the library itself sends and understands.</summary>
    public static class SystemMessages
    {
        /// <summary>The session ended: [int32 error code][uint32 sub code].</summary>
        public const int Error = 61952;
        /// <summary>A listening session accepted a connection: eight 32-bit values, see Accept.</summary>
        public const int SessionAccepted = 61953;
        /// <summary>Connection information: [byte connected][int32 round trip ms][uint32 remote ip][string remote host].</summary>
        public const int ConnInfo = 61954;
        /// <summary>Asks the library for connection information: [byte mode], 1 subscribes.</summary>
        public const int GetConnInfo = 61955;
        internal const int Hello = 61956;
        internal const int Bye = 61957;
    }

    public delegate bool MessageCallback(uint sessionId, int msgType, byte[] data);

    public delegate void LogCallback(int severity, string message);

    public static class NetsLibrary
    {
        private static readonly Dictionary<IntPtr, object> _handles = new Dictionary<IntPtr, object>();
        private static long _lastHandle;

        #region Groups

        public static IntPtr InitializeGroup(string groupName, uint securityId, LogCallback log, out int error)
        {
            error = ErrorCodes.Success;
            return register(new Group { Name = groupName, SecurityId = securityId, Log = log });
        }

        public static void UninitializeGroup(IntPtr group)
        {
            unregister(group);
        }

        #endregion

        #region Subsystems

        public static IntPtr StartSubsystem(IntPtr group, uint subsystemId, string name, MessageCallback callback, out int error)
        {
            var owner = lookup<Group>(group);
            if (owner == null)
            {
                error = ErrorCodes.InvalidHandle;
                return IntPtr.Zero;
            }
            error = ErrorCodes.Success;
            return register(new Subsystem { Group = owner, Id = subsystemId, Name = name, Callback = callback });
        }

        public static void StopSubsystem(IntPtr subsystem)
        {
            var owner = lookup<Subsystem>(subsystem);
            if (owner != null)
            {
                foreach (Session session in owner.TakeSessions())
                {
                    session.Close(0, false);
                }
                // under the queue's lock, so a session thread still failing doesn't set the closed event
                lock (owner.Queue)
                {
                    owner.Stopped = true;
                    owner.MessageEvent.Close();
                }
            }
            unregister(subsystem);
        }

        public static SafeWaitHandle GetMsgEvent(IntPtr subsystem)
        {
            var owner = lookup<Subsystem>(subsystem);
            return owner == null ? null : owner.MessageEvent.SafeWaitHandle;
        }

        /// <summary>
        /// Hands up to <paramref name="count"/> queued messages (all when negative) to the
        /// subsystem's callback; returns how many.
        /// </summary>
        public static int DispatchWaitingMsgs(IntPtr subsystem, int count)
        {
            var owner = lookup<Subsystem>(subsystem);
            if (owner == null)
            {
                return 0;
            }
            int dispatched = 0;
            while (count < 0 || dispatched < count)
            {
                Message message;
                lock (owner.Queue)
                {
                    if (owner.Queue.Count == 0)
                    {
                        break;
                    }
                    message = owner.Queue.Dequeue();
                }
                owner.Callback(message.SessionId, message.Type, message.Data);
                dispatched++;
            }
            return dispatched;
        }

        #endregion

        #region Sessions

        /// <summary>
        /// Starts connecting and returns the new session's id at once; a failed connection ends
        /// the session with ConnectFailed. The host may be "host:port", whose port then replaces the one given.
        /// </summary>
        public static uint CreateClientSession(IntPtr subsystem, string hostName, int port, uint targetSubsystemId, uint cookie, out int error)
        {
            var owner = lookup<Subsystem>(subsystem);
            if (owner == null)
            {
                error = ErrorCodes.InvalidHandle;
                return 0;
            }
            var session = owner.AddSession();
            session.RemoteHost = hostName;
            var thread = new Thread(() => session.Connect(hostName, port, targetSubsystemId, cookie)) { IsBackground = true, Name = "NETS client " + hostName + ":" + port };
            thread.Start();
            error = ErrorCodes.Success;
            return session.Id;
        }

        /// <summary>
        /// Listens on the port (on the given IPv4 address, or all when 0); each connection
        /// becomes a session announced by SessionAccepted on the listening session.
        /// </summary>
        public static uint CreateListeningSession(IntPtr subsystem, int port, uint ip, out int error)
        {
            var owner = lookup<Subsystem>(subsystem);
            if (owner == null)
            {
                error = ErrorCodes.InvalidHandle;
                return 0;
            }
            TcpListener listener;
            try
            {
                listener = new TcpListener(ip == 0 ? IPAddress.Any : new IPAddress(ip), port);
                listener.Start();
            }
            catch (SocketException)
            {
                error = ErrorCodes.ListenFailed;
                return 0;
            }
            var session = owner.AddSession();
            session.Listener = listener;
            var thread = new Thread(session.Accept) { IsBackground = true, Name = "NETS listener " + port };
            thread.Start();
            error = ErrorCodes.Success;
            return session.Id;
        }

        /// <summary>
        /// The port a listening session listens on.
        /// </summary>
        public static int GetListeningPort(IntPtr subsystem, uint sessionId)
        {
            var session = findSession(subsystem, sessionId);
            return session == null || session.Listener == null ? 0 : ((IPEndPoint)session.Listener.LocalEndpoint).Port;
        }

        public static int AttachSession(IntPtr subsystem, uint sessionId)
        {
            return findSession(subsystem, sessionId) == null ? ErrorCodes.InvalidSession : ErrorCodes.Success;
        }

        public static int SendMessage(IntPtr subsystem, uint sessionId, int msgType, byte[] data)
        {
            var session = findSession(subsystem, sessionId);
            if (session == null)
            {
                return ErrorCodes.InvalidSession;
            }
            if (msgType == SystemMessages.GetConnInfo)
            {
                session.SubscribeConnInfo(data.Length > 0 && data[0] == 1);
                return ErrorCodes.Success;
            }
            return session.Send(msgType, data);
        }

        /// <summary>
        /// Ends the session; the peer is told the disconnect code.
        /// </summary>
        public static void CloseSession(IntPtr subsystem, uint sessionId, uint disconnectCode)
        {
            var session = findSession(subsystem, sessionId);
            if (session != null)
            {
                session.Owner.RemoveSession(session.Id);
                session.Close(disconnectCode, false);
            }
        }

        public static string GetErrorText(int code, uint subCode)
        {
            switch (code)
            {
                case ErrorCodes.Success: return "Success";
                case ErrorCodes.Disconnect: return "Disconnected (" + subCode + ")";
                case ErrorCodes.ConnectFailed: return "Connection failed";
                case ErrorCodes.InvalidHandle: return "Invalid handle";
                case ErrorCodes.InvalidSession: return "Invalid session";
                case ErrorCodes.NotConnected: return "Not connected";
                case ErrorCodes.ListenFailed: return "Listening failed";
                default: return "Error " + code + " (" + subCode + ")";
            }
        }

        #endregion

        #region Handles

        private static IntPtr register(object value)
        {
            var handle = new IntPtr(Interlocked.Increment(ref _lastHandle));
            lock (_handles)
            {
                _handles.Add(handle, value);
            }
            return handle;
        }

        private static void unregister(IntPtr handle)
        {
            lock (_handles)
            {
                _handles.Remove(handle);
            }
        }

        private static T lookup<T>(IntPtr handle) where T : class
        {
            lock (_handles)
            {
                object value;
                return _handles.TryGetValue(handle, out value) ? value as T : null;
            }
        }

        private static Session findSession(IntPtr subsystem, uint sessionId)
        {
            var owner = lookup<Subsystem>(subsystem);
            return owner == null ? null : owner.GetSession(sessionId);
        }

        #endregion

        #region Implementation

        private sealed class Group
        {
            public string Name;
            public uint SecurityId;
            public LogCallback Log;
        }

        private struct Message
        {
            public uint SessionId;
            public int Type;
            public byte[] Data;
        }

        private sealed class Subsystem
        {
            public Group Group;
            public uint Id;
            public string Name;
            public MessageCallback Callback;
            public readonly AutoResetEvent MessageEvent = new AutoResetEvent(false);
            public readonly Queue<Message> Queue = new Queue<Message>();
            public bool Stopped;
            private readonly Dictionary<uint, Session> _sessions = new Dictionary<uint, Session>();
            private uint _lastSessionId;

            public Session AddSession()
            {
                lock (_sessions)
                {
                    var session = new Session { Owner = this, Id = ++_lastSessionId };
                    _sessions.Add(session.Id, session);
                    return session;
                }
            }

            public Session GetSession(uint id)
            {
                lock (_sessions)
                {
                    Session session;
                    return _sessions.TryGetValue(id, out session) ? session : null;
                }
            }

            public void RemoveSession(uint id)
            {
                lock (_sessions)
                {
                    _sessions.Remove(id);
                }
            }

            public List<Session> TakeSessions()
            {
                lock (_sessions)
                {
                    var result = new List<Session>(_sessions.Values);
                    _sessions.Clear();
                    return result;
                }
            }

            public void Enqueue(uint sessionId, int type, byte[] data)
            {
                lock (Queue)
                {
                    if (Stopped)
                    {
                        return;
                    }
                    Queue.Enqueue(new Message { SessionId = sessionId, Type = type, Data = data });
                    MessageEvent.Set();
                }
            }

            public void Log(int severity, string message)
            {
                if (Group.Log != null)
                {
                    Group.Log(severity, Name + ": " + message);
                }
            }
        }

        private sealed class Session
        {
            private const int LOG_INFO = 2;

            public Subsystem Owner;
            public uint Id;
            public string RemoteHost;
            public TcpListener Listener;
            private TcpClient _client;
            private NetworkStream _stream;
            private readonly object _sendLock = new object();
            private bool _connInfoSubscribed;
            private int _roundTripMs;
            private int _closed;

            public void Connect(string hostName, int port, uint targetSubsystemId, uint cookie)
            {
                DateTime start = DateTime.UtcNow;
                try
                {
                    var client = new TcpClient();
                    // A host given as "host:port" names its own port; the port passed is the default.
                    int colon = hostName.LastIndexOf(':');
                    if (colon > 0)
                    {
                        port = int.Parse(hostName.Substring(colon + 1));
                        hostName = hostName.Substring(0, colon);
                    }
                    client.Connect(hostName, port);
                    client.NoDelay = true;
                    _roundTripMs = (int)(DateTime.UtcNow - start).TotalMilliseconds;
                    attach(client);
                    Send(SystemMessages.Hello, words(Owner.Id, targetSubsystemId, cookie, Owner.Group.SecurityId));
                }
                catch (Exception e)
                {
                    Owner.Log(LOG_INFO, "connection to " + hostName + ":" + port + " failed: " + e.Message);
                    fail(ErrorCodes.ConnectFailed, 0);
                    return;
                }
                lock (_sendLock)
                {
                    if (_connInfoSubscribed)
                    {
                        enqueueConnInfo();
                    }
                }
                read();
            }

            public void Accept()
            {
                while (true)
                {
                    TcpClient client;
                    try
                    {
                        client = Listener.AcceptTcpClient();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    var thread = new Thread(() => serve(client)) { IsBackground = true, Name = "NETS accepted" };
                    thread.Start();
                }
            }

            private void serve(TcpClient client)
            {
                Session session = Owner.AddSession();
                try
                {
                    client.NoDelay = true;
                    session.attach(client);
                    int type;
                    byte[] hello = session.readFrame(out type);
                    if (hello == null || type != SystemMessages.Hello)
                    {
                        throw new IOException("No HELLO from the peer.");
                    }
                    var remote = (IPEndPoint)client.Client.RemoteEndPoint;
                    session.RemoteHost = remote.Address.ToString();
                    uint ip = BitConverter.ToUInt32(remote.Address.GetAddressBytes(), 0);
                    // sessionID, nSubsID, securityID, dwExtra (cookie), bIsIPC, external ip, internal ip, port
                    Owner.Enqueue(Id, SystemMessages.SessionAccepted, words(session.Id, BitConverter.ToUInt32(hello, 0),
                        BitConverter.ToUInt32(hello, 12), BitConverter.ToUInt32(hello, 8), 0, ip, ip, (uint)remote.Port));
                }
                catch (Exception e)
                {
                    Owner.Log(LOG_INFO, "accepting a connection failed: " + e.Message);
                    Owner.RemoveSession(session.Id);
                    client.Close();
                    return;
                }
                session.read();
            }

            public void SubscribeConnInfo(bool subscribe)
            {
                lock (_sendLock)
                {
                    _connInfoSubscribed = subscribe;
                    if (_stream != null)
                    {
                        enqueueConnInfo();
                    }
                }
            }

            public int Send(int msgType, byte[] data)
            {
                lock (_sendLock)
                {
                    if (_stream == null)
                    {
                        return ErrorCodes.NotConnected;
                    }
                    try
                    {
                        var frame = new byte[8 + data.Length];
                        BitConverter.GetBytes(data.Length).CopyTo(frame, 0);
                        BitConverter.GetBytes(msgType).CopyTo(frame, 4);
                        data.CopyTo(frame, 8);
                        _stream.Write(frame, 0, frame.Length);
                        return ErrorCodes.Success;
                    }
                    catch (Exception)
                    {
                        return ErrorCodes.Disconnect;
                    }
                }
            }

            /// <summary>
            /// Closes the connection; a local close tells the peer the code, a failure tells the
            /// owner through an Error message.
            /// </summary>
            public void Close(uint disconnectCode, bool notifyOwner)
            {
                if (Interlocked.Exchange(ref _closed, 1) != 0)
                {
                    return;
                }
                if (!notifyOwner)
                {
                    Send(SystemMessages.Bye, BitConverter.GetBytes(disconnectCode));
                }
                lock (_sendLock)
                {
                    _stream = null;
                }
                if (_client != null)
                {
                    _client.Close();
                }
                if (Listener != null)
                {
                    Listener.Stop();
                }
            }

            private void attach(TcpClient client)
            {
                lock (_sendLock)
                {
                    _client = client;
                    _stream = client.GetStream();
                }
            }

            private void read()
            {
                uint byeCode = 0;
                try
                {
                    while (true)
                    {
                        int type;
                        byte[] data = readFrame(out type);
                        if (data == null)
                        {
                            break;
                        }
                        if (type == SystemMessages.Bye)
                        {
                            byeCode = BitConverter.ToUInt32(data, 0);
                            break;
                        }
                        Owner.Enqueue(Id, type, data);
                    }
                }
                catch (Exception)
                {
                }
                fail(ErrorCodes.Disconnect, byeCode);
            }

            private void fail(int code, uint subCode)
            {
                if (Interlocked.CompareExchange(ref _closed, 0, 0) != 0)
                {
                    return;
                }
                Close(subCode, true);
                var data = new byte[8];
                BitConverter.GetBytes(code).CopyTo(data, 0);
                BitConverter.GetBytes(subCode).CopyTo(data, 4);
                Owner.Enqueue(Id, SystemMessages.Error, data);
            }

            private byte[] readFrame(out int type)
            {
                type = 0;
                byte[] header = readExactly(8);
                if (header == null)
                {
                    return null;
                }
                type = BitConverter.ToInt32(header, 4);
                return readExactly(BitConverter.ToInt32(header, 0));
            }

            private byte[] readExactly(int count)
            {
                var buffer = new byte[count];
                int offset = 0;
                NetworkStream stream = _stream;
                while (offset < count)
                {
                    int read = stream == null ? 0 : stream.Read(buffer, offset, count - offset);
                    if (read == 0)
                    {
                        return null;
                    }
                    offset += read;
                }
                return buffer;
            }

            private void enqueueConnInfo()
            {
                var remote = (IPEndPoint)_client.Client.RemoteEndPoint;
                byte[] host = Encoding.UTF8.GetBytes(RemoteHost ?? string.Empty);
                var data = new byte[13 + host.Length];
                data[0] = 1;
                BitConverter.GetBytes(_roundTripMs).CopyTo(data, 1);
                remote.Address.GetAddressBytes().CopyTo(data, 5);
                BitConverter.GetBytes(host.Length).CopyTo(data, 9);
                host.CopyTo(data, 13);
                Owner.Enqueue(Id, SystemMessages.ConnInfo, data);
            }

            private static byte[] words(params uint[] values)
            {
                var result = new byte[values.Length * 4];
                for (int i = 0; i < values.Length; i++)
                {
                    BitConverter.GetBytes(values[i]).CopyTo(result, i * 4);
                }
                return result;
            }
        }

        #endregion
    }
}
