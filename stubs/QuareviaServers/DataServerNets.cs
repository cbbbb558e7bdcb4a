// Part of the stand-ins for the QUAREVIA data and metadata servers, which can't be had: a NETS listener on
// 127.0.0.1 (a free port) over the managed NETS replacement (stubs/Nets). It keeps the sessions the clients
// open, pumps their messages on its own thread and hands each payload (message type, bytes) to its owner.
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using Nets;

namespace QuareviaServers
{
    public sealed class DataServerNetsListener : IDisposable
    {
        private readonly IntPtr _group;
        private readonly IntPtr _subsystem;
        private readonly Action<uint, int, byte[]> _received;
        private readonly List<uint> _sessions = new List<uint>();
        private readonly Thread _pump;
        private volatile bool _stopped;

        /// <summary>Listens on 127.0.0.1 on a free port; received payloads go to <paramref name="received"/> (session, type, data).</summary>
        public DataServerNetsListener(string name, Action<uint, int, byte[]> received)
        {
            _received = received;
            int error;
            _group = NetsLibrary.InitializeGroup(name, 0, null, out error);
            _subsystem = NetsLibrary.StartSubsystem(_group, 1, name, onMessage, out error);
            uint listening = NetsLibrary.CreateListeningSession(_subsystem, 0, BitConverter.ToUInt32(IPAddress.Loopback.GetAddressBytes(), 0), out error);
            if (error != ErrorCodes.Success)
            {
                throw new InvalidOperationException(name + ": " + NetsLibrary.GetErrorText(error, 0));
            }
            Port = NetsLibrary.GetListeningPort(_subsystem, listening);
            _pump = new Thread(pump) { IsBackground = true, Name = name };
            _pump.Start();
        }

        public int Port { get; private set; }

        /// <summary>The sessions connected now.</summary>
        public uint[] Sessions
        {
            get { lock (_sessions) return _sessions.ToArray(); }
        }

        public void Send(uint session, int type, byte[] data)
        {
            NetsLibrary.SendMessage(_subsystem, session, type, data);
        }

        /// <summary>Ends every client session, as a server going down does.</summary>
        public void DropSessions()
        {
            foreach (uint session in Sessions)
            {
                NetsLibrary.CloseSession(_subsystem, session, 0);
                lock (_sessions) _sessions.Remove(session);
            }
        }

        public void Dispose()
        {
            _stopped = true;
            _pump.Join(2000);
            NetsLibrary.StopSubsystem(_subsystem);
            NetsLibrary.UninitializeGroup(_group);
        }

        private void pump()
        {
            while (!_stopped)
            {
                if (NetsLibrary.DispatchWaitingMsgs(_subsystem, -1) == 0)
                {
                    Thread.Sleep(5);
                }
            }
        }

        private bool onMessage(uint session, int type, byte[] data)
        {
            switch (type)
            {
                case SystemMessages.SessionAccepted:
                    lock (_sessions) _sessions.Add(BitConverter.ToUInt32(data, 0));
                    break;
                case SystemMessages.Error:
                    lock (_sessions) _sessions.Remove(session);
                    break;
                case SystemMessages.ConnInfo:
                    break;
                default:
                    try
                    {
                        _received(session, type, data);
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine("stand-in " + _pump.Name + ": " + e.Message);
                    }
                    break;
            }
            return true;
        }
    }
}
