/*
 * Wraps one native group handle and tracks the subsystems started under it in a locked list. The
 * constructor passes LogString as the library's log callback, so log lines reach the sink from the
 * very first library call.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace QUAREVIA.DotNets
{
    /// <summary>
    /// A group of subsystems sharing one security identity and one event sink for the
    /// library's log lines and for exceptions of message handling. Close closes its subsystems,
    /// then releases the native group.
    /// </summary>
    public sealed class NetsGroup : IDisposable
    {
        private readonly string _groupName;
        private readonly INetsGroupEventSink _eventSink;
        private readonly Native.NetsGroupHandle _handle;
        private readonly List<NetsSubsystem> _subsystems = new List<NetsSubsystem>();
        /// <summary>
        /// Held as an int so Close can flip it exactly once with Interlocked.Exchange; any value
        /// other than zero means closed.
        /// </summary>
        private int _disposed;

        private NetsGroup(string groupName, uint securityId, byte[] securityToken, IDictionary<string, string> parameters,
            NetsGroupOptions options, string applicationName, INetsGroupEventSink eventSink)
        {
            _groupName = groupName;
            _eventSink = eventSink;
            NetsErrorCode errorCode;
            _handle = Native.UnsafeNativeMethods.NETSCS_InitializeGroup(groupName, securityId, securityToken, parameters,
                options, applicationName, LogString, out errorCode);
            // Any code but CMERR_SUCCESS throws, so a NetsGroup that exists was initialized
            // successfully.
            if (errorCode != NetsErrorCode.CMERR_SUCCESS)
            {
                throw new NetsException(string.Format("Group initialization failed. GroupName: {0}", groupName), errorCode);
            }
        }

        public static NetsGroup CreateGroup(string groupName, uint securityId, byte[] securityToken, IDictionary<string, string> parameters,
            NetsGroupOptions options, string applicationName, INetsGroupEventSink eventSink)
        {
            return new NetsGroup(groupName, securityId, securityToken, parameters, options, applicationName, eventSink);
        }

        public string GroupName
        {
            get { return _groupName; }
        }

        internal Native.NetsGroupHandle Handle
        {
            get { return _handle; }
        }

        /// <summary>
        /// Starts a subsystem of this group; the event sink may be null when every session is
        /// given its own.
        /// </summary>
        public NetsSubsystem RegisterSubsystem(uint subsystemId, string subsystemName, NetsNotificationModel options, INetsSessionEventSink eventSink)
        {
            // After Close, registering throws ObjectDisposedException instead of starting a
            // subsystem on a released group.
            if (_disposed != 0)
            {
                throw new ObjectDisposedException("NetsGroup");
            }
            return new NetsSubsystem(this, subsystemId, subsystemName, options, eventSink);
        }

        public void Close()
        {
            // Only the first caller gets 0 back from the exchange, so repeated or concurrent Close
            // calls do the work once.
            if (Interlocked.Exchange(ref _disposed, 1) == 0)
            {
                List<NetsSubsystem> subsystems;
                lock (_subsystems)
                {
                    // Closing runs against a copy taken under the lock. The list can therefore
                    // change while each subsystem closes, and no subsystem's Close runs while the
                    // lock is held.
                    subsystems = new List<NetsSubsystem>(_subsystems);
                }
                foreach (NetsSubsystem subsystem in subsystems)
                {
                    subsystem.Close();
                }
                _handle.Close();
            }
        }

        void IDisposable.Dispose()
        {
            Close();
        }

        internal void OnSubsystemCreated(NetsSubsystem subsystem)
        {
            lock (_subsystems)
            {
                _subsystems.Add(subsystem);
            }
        }

        internal void OnSubsystemRemoved(NetsSubsystem subsystem)
        {
            lock (_subsystems)
            {
                _subsystems.Remove(subsystem);
            }
        }

        internal void LogString(LogSeverity severity, string message)
        {
            // With no sink, library log lines here and handler exceptions in OnException are
            // dropped silently.
            if (_eventSink != null)
            {
                _eventSink.LogString(severity, message);
            }
        }

        internal void OnException(NetsSession session, Exception ex)
        {
            if (_eventSink != null)
            {
                _eventSink.OnException(session, ex);
            }
        }
    }
}
