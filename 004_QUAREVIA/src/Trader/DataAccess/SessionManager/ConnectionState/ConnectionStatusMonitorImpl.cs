/*
 * Tracks the last reported connection quality of each service by name and raises
 * ConnectionStatusChanged only when a report changes the quality or host. A separate flag for
 * application-level communication errors appears as one extra entry in the snapshot, and its
 * changes raise the event too. WorstQuality is derived from that snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace QUAREVIA.Trader.DataAccess.SessionManager.ConnectionState
{
    /// <summary>A change of the connection quality of a service.</summary>
    public sealed class ConnectionStatusEventArgs : EventArgs
    {
        public ConnectionStatusEventArgs(ConnectionQualityInfo info)
        {
            Info = info;
        }

        public ConnectionQualityInfo Info { get; private set; }
    }

    /// <summary>
    /// Keeps the last connection quality each service reported and raises an event when one
    /// changes; an application-level communication error counts as an unavailable service.
    /// </summary>
    internal sealed class ConnectionStatusMonitorImpl : IConnectionStatusMonitor
    {
        /// <summary>
        /// Keyed by service name; at most one entry per service, replaced on each changed report.
        /// </summary>
        private readonly Dictionary<string, ConnectionQualityInfo> _infos = new Dictionary<string, ConnectionQualityInfo>();
        private bool _hasApplicationLevelCommunicationErrors;

        public event EventHandler<ConnectionStatusEventArgs> ConnectionStatusChanged;

        public ConnectionQualityInfo[] ConnectionsQualityInfo
        {
            get
            {
                // Returns a fresh array under the lock, so callers can enumerate it while reports
                // keep arriving.
                lock (_infos)
                {
                    var infos = _infos.Values.ToList();
                    if (_hasApplicationLevelCommunicationErrors)
                        infos.Add(ConnectionQualityInfo.ApplicationLevelCommunicationError);
                    return infos.ToArray();
                }
            }
        }

        public bool HasApplicationLevelCommunicationErrors
        {
            get { return _hasApplicationLevelCommunicationErrors; }
            set
            {
                // Setting the same value again raises nothing. Clearing the flag raises a Normal
                // entry with the error's service name and an empty host, so listeners see that
                // pseudo-service recover.
                if (_hasApplicationLevelCommunicationErrors == value)
                    return;
                _hasApplicationLevelCommunicationErrors = value;
                raise(value
                    ? ConnectionQualityInfo.ApplicationLevelCommunicationError
                    : new ConnectionQualityInfo(ConnectionQualityInfo.ApplicationLevelCommunicationError.ServiceName, string.Empty, ConnectionQuality.Normal));
            }
        }

        /// <summary>The worst quality of all services; None when none reported.</summary>
        public ConnectionQuality WorstQuality
        {
            get
            {
                var infos = ConnectionsQualityInfo;
                // Takes the highest Quality value in the snapshot, error entry included; with no
                // reports and no error flag it returns None.
                return infos.Length == 0 ? ConnectionQuality.None : infos.Max(i => i.Quality);
            }
        }

        public void ReportStatus(string serviceName, string hostName, ConnectionQuality quality)
        {
            // A null host is stored as empty, so a null report and an empty-host report count as
            // the same state.
            var info = new ConnectionQualityInfo(serviceName, hostName ?? string.Empty, quality);
            lock (_infos)
            {
                ConnectionQualityInfo previous;
                // A repeat of the stored quality and host is ignored; the same quality on another
                // host still counts as a change.
                if (_infos.TryGetValue(serviceName, out previous) && previous.Quality == quality && previous.HostName == info.HostName)
                    return;
                _infos[serviceName] = info;
            }
            // Raised after the lock is released, so handlers can call back into this monitor.
            raise(info);
        }

        public ConnectionQualityInfo GetConnectionQualityForService(string serviceName)
        {
            lock (_infos)
            {
                ConnectionQualityInfo info;
                // Returns null for a service that never reported; the application-level error
                // entry is never found here.
                return _infos.TryGetValue(serviceName, out info) ? info : null;
            }
        }

        private void raise(ConnectionQualityInfo info)
        {
            var handler = ConnectionStatusChanged;
            if (handler != null)
                handler(this, new ConnectionStatusEventArgs(info));
        }
    }
}
