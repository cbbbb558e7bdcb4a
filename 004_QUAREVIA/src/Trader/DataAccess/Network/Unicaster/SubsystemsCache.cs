/*
 * Shares NETS groups and subsystems among source configurations and closes them once no
 * configuration uses them. Configurations with equal security id, security token and group name
 * share one NetsGroup. Within a group, configurations with equal SubsystemId share one
 * NetsSubsystem and its message-processing thread. Each user is recorded by its UniqueSubsystemId;
 * FreeSubsystem drops that record, disposes a subsystem as soon as its set empties, and rearms a
 * one-shot timer whose callback closes groups with nothing left. Every access to the group map
 * happens under a lock on that map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using QUAREVIA.DotNets;
using QUAREVIA.Trader.DataAccess.Network.Unicaster.Configuration;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;

namespace QUAREVIA.Trader.DataAccess.Network.Unicaster
{
    internal sealed class SubsystemsCache : IDisposable
    {
        /// <summary>
        /// Owns one registered NetsSubsystem and a background thread that pumps its incoming
        /// messages; _references records which configurations still use it.
        /// </summary>
        private sealed class NetsSubsystemWrapper : IDisposable
        {
            #region Private Fields

            /// <summary>
            /// Orders configurations by SubsystemId only, so the group's sorted list treats
            /// configurations with equal SubsystemId as the same key.
            /// </summary>
            private static readonly IComparer<SourceConfiguration> _comparer = new ComparerImpl();

            private readonly ILogger _logger;

            private readonly NetsSubsystem _subsystem;

            private readonly Thread _thread;

            private readonly HashSet<Guid> _references = new HashSet<Guid>();

            private readonly ManualResetEvent _stopThreadHandle = new ManualResetEvent(false);

            #endregion

            #region Constructor

            public NetsSubsystemWrapper(SourceConfiguration configuration, NetsGroup group, ILogger logger)
            {
                _logger = logger;
                // Registers the subsystem with the event notification model; its messages are then
                // drained on the thread started below whenever MessageAvailableHandle is
                // signalled.
                _subsystem = group.RegisterSubsystem((uint)configuration.SubsystemId,
                    configuration.SubsystemName, NetsNotificationModel.Event, null);

                // A background thread does not keep the process alive; the thread is named after
                // the subsystem, and that name prefixes its log lines.
                _thread = new Thread(threadProc) { Name = configuration.SubsystemName, IsBackground = true };
                _thread.Start();
            }

            private sealed class ComparerImpl : IComparer<SourceConfiguration>
            {
                public int Compare(SourceConfiguration lhs, SourceConfiguration rhs)
                {
                    return lhs.SubsystemId.CompareTo(rhs.SubsystemId);
                }
            }

            #endregion

            #region Properties

            public NetsSubsystem GetReference(SourceConfiguration configuration)
            {
                // HashSet ignores a second add of the same UniqueSubsystemId, so repeated
                // references from one configuration count once and a single removal clears them.
                _references.Add(configuration.UniqueSubsystemId);
                return _subsystem;
            }
            public bool RemoveReference(SourceConfiguration configuration)
            {
                _references.Remove(configuration.UniqueSubsystemId);
                // Returns true once no configuration id remains, which tells the group to remove
                // and dispose this wrapper.
                return IsSafeToDispose;
            }

            public bool IsSafeToDispose
            {
                get { return _references.Count == 0; }
            }

            public static IComparer<SourceConfiguration> Comparer
            {
                get { return _comparer; }
            }

            #endregion

            #region IDisposable Members

            public void Dispose()
            {
                dispose(true);
                GC.SuppressFinalize(this);
            }

            #endregion

            #region Private Methods

            private void threadProc()
            {
                if (_logger.IsDebugEnabled)
                {
                    _logger.Debug(Thread.CurrentThread.Name + ": Message processing thread started");
                }

                // The order of handles matters: WaitAny returns the lowest signalled index, so a
                // set stop handle wins over a pending message and ends the loop, while index 1
                // means messages are waiting.
                var handles = new WaitHandle[] {_stopThreadHandle, _subsystem.MessageAvailableHandle};

                while (WaitHandle.WaitAny(handles) != 0)
                {
                    try
                    {
                        _subsystem.ProcessIncoming();
                    }
                    catch (Exception exception)
                    {
                        if (_logger.IsErrorEnabled) 
                        {
                            _logger.Error(Thread.CurrentThread.Name + ": Exception was caught and ignored. Exception Information:" +
                                      exception);
                        }
                    }
                }

                if (_logger.IsDebugEnabled)
                {
                    _logger.Debug(Thread.CurrentThread.Name + ": Message processing thread exited");
                }
            }

            private void dispose(bool disposing)
            {
                if (disposing)
                {
                    _stopThreadHandle.Set();
                    // A join from the processing thread itself would never return, so the join is
                    // skipped in that case.
                    if (Thread.CurrentThread.ManagedThreadId != _thread.ManagedThreadId)
                    {
                        _thread.Join();
                    }
                    // The subsystem is closed only after the thread has stopped, so
                    // ProcessIncoming is not running against a closed subsystem, unless disposal
                    // runs on that same thread.
                    _subsystem.Close();
                }
            }

            #endregion
        } 

        /// <summary>
        /// Owns one NetsGroup, routes the group's log and exception callbacks into the logger, and
        /// keeps the subsystem wrappers registered in it keyed by SubsystemId.
        /// </summary>
        private sealed class NetsGroupWrapper : INetsGroupEventSink, IDisposable
        {
            #region Private Static Fields

            private static int _lastGroupId;

            private static readonly IEqualityComparer<SourceConfiguration> _comparer = new ComparerImpl();

            #endregion

            #region Private Fields

            private readonly ILogger _logger;

            private readonly NetsGroup _group;

            private readonly string _netsLoggingPrefix;

            private readonly IDictionary<SourceConfiguration, NetsSubsystemWrapper> _subsystems = new SortedList<SourceConfiguration, NetsSubsystemWrapper>(NetsSubsystemWrapper.Comparer);

            #endregion

            #region Constructor

            public NetsGroupWrapper(SourceConfiguration configuration, IDictionary<string, string> parameters, ILogger logger)
            {
                _logger = logger;
                // The static counter numbers groups in creation order with at least two digits:
                // the first group logs as "NETS: [01] " and the hundredth as "NETS: [100] ".
                _netsLoggingPrefix = "NETS: [" + (++_lastGroupId).ToString("d2") + "] ";

                // Passing this instance as the event sink makes LogString and OnException receive
                // the group's diagnostics.
                _group = NetsGroup.CreateGroup(configuration.GroupName, configuration.SecurityId,
                    configuration.SecurityToken, parameters, configuration.GroupOptions, "CQGT", this);
            }

            private sealed class ComparerImpl : IEqualityComparer<SourceConfiguration>
            {
                public bool Equals(SourceConfiguration lhs, SourceConfiguration rhs)
                {
                    // Token bytes are compared by content, so equal tokens held in different
                    // arrays still match. GetHashCode uses only SecurityId, which stays consistent
                    // with Equals because equal configurations have equal ids.
                    return lhs.SecurityId == rhs.SecurityId &&
                           lhs.SecurityToken.SequenceEqual(rhs.SecurityToken) &&
                           string.Equals(lhs.GroupName, rhs.GroupName, StringComparison.Ordinal);
                }

                public int GetHashCode(SourceConfiguration obj)
                {
                    return (int)obj.SecurityId;
                }
            }

            #endregion

            #region INetsGroupEventSink Members

            public void LogString(LogSeverity severity, string message)
            {
                // NETS Trace messages are logged at Debug level, and each message gets the group's
                // numbered prefix.
                switch (severity)
                {
                    case LogSeverity.Error:
                        if (_logger.IsErrorEnabled) 
                        {
                            _logger.Error(_netsLoggingPrefix + message);
                        }
                        break;
                    case LogSeverity.Warn:
                        if (_logger.IsWarnEnabled) 
                        {
                            _logger.Warn(_netsLoggingPrefix + message);
                        }
                        break;
                    case LogSeverity.Info:
                        if (_logger.IsInfoEnabled) 
                        {
                            _logger.Info(_netsLoggingPrefix + message);
                        }
                        break;
                    case LogSeverity.Trace:
                        if (_logger.IsDebugEnabled) 
                        {
                            _logger.Debug(_netsLoggingPrefix + message);
                        }
                        break;
                }
            }

            public void OnException(NetsSession session, Exception ex)
            {
                // The exception is routed through LogString, so it is logged at Error level with
                // the group prefix and is not rethrown.
                LogString(LogSeverity.Error, String.Format("{0}: Exception occurred in NETS/DotNets message processing code." +
                    "Exception was caught and ignored. Exception Information: {1}", Thread.CurrentThread.Name, ex));
            }

            #endregion

            #region Properties

            public static IEqualityComparer<SourceConfiguration> Comparer
            {
                get { return _comparer; }
            }

            #endregion

            #region Internal Methods

            public NetsSubsystem CreateSubsystem(SourceConfiguration configuration)
            {
                NetsSubsystemWrapper subsystem;
                // A configuration with the same SubsystemId reuses the existing wrapper, so only
                // the first caller registers the subsystem and starts its thread.
                if(!_subsystems.TryGetValue(configuration, out subsystem))
                {
                    subsystem = new NetsSubsystemWrapper(configuration, _group, _logger);
                    _subsystems.Add(configuration, subsystem);
                }
                return subsystem.GetReference(configuration);
            }

            public bool RemoveSubsystem(SourceConfiguration configuration)
            {
                NetsSubsystemWrapper subsystem;
                // Returns true whenever a wrapper exists for the SubsystemId, even if other
                // references keep it alive; false means nothing was found.
                if (_subsystems.TryGetValue(configuration, out subsystem))
                {
                    // The wrapper is removed from the list before it is disposed, so a later
                    // request for this SubsystemId creates a fresh one.
                    if (subsystem.RemoveReference(configuration))
                    {
                        _subsystems.Remove(configuration);
                        subsystem.Dispose();
                    }

                    return true;
                }

                return false;
            }

            public  bool IsSafeToDispose
            {
                // All returns true on an empty collection, so a group whose last subsystem was
                // removed counts as disposable.
                get { return _subsystems.Values.All(item => item.IsSafeToDispose); }
            }

            #endregion

            #region IDisposable Members

            public void Dispose()
            {
                dispose(true);
                GC.SuppressFinalize(this);
            }

            #endregion

            #region Private Methods

            private void dispose(bool disposing)
            {
                if (disposing)
                {
                    // Every subsystem is disposed first, which stops and joins each thread, and
                    // only then is the group closed.
                    foreach (var subsystem in _subsystems.Values)
                    {
                        subsystem.Dispose();
                    }
                    _subsystems.Clear();
                    _group.Close();
                }
            }

            #endregion
        }

        #region Private Constants

        private const int REMOVING_TIMER_INTERVAL = 5000;

        #endregion

        #region Private Fields

        private readonly IDictionary<string, string> _netsParameters;

        /// <summary>
        /// Keyed by the group equality comparer, so one entry serves every configuration with the
        /// same security id, token and group name.
        /// </summary>
        private readonly IDictionary<SourceConfiguration, NetsGroupWrapper> _groups =
            new Dictionary<SourceConfiguration, NetsGroupWrapper>(
                NetsGroupWrapper.Comparer);

        private readonly Timer _groupsRemovingTimer;

        #endregion

        #region Constructor

        public SubsystemsCache(IDictionary<string, string> netsParameters)
        {
            _netsParameters = netsParameters;
            // The timer is created without a due time, so the callback does not run until
            // FreeSubsystem arms it.
            _groupsRemovingTimer = new Timer(processSubsystemRemovingTimerCallback);
        }

        #endregion

        #region Internal Methods

        public NetsSubsystem CreateSubsystem(SourceConfiguration configuration, ILogger logger)
        {
            lock(_groups)
            {
                NetsGroupWrapper group;
                if (!_groups.TryGetValue(configuration, out group))
                {
                    group = new NetsGroupWrapper(configuration, _netsParameters, logger);
                    _groups.Add(configuration, group);
                }
                // Creation happens inside the lock, so two callers cannot both create the same
                // group or subsystem.
                return group.CreateSubsystem(configuration);
            }
        }

        public void FreeSubsystem(SourceConfiguration configuration)
        {
            lock (_groups)
            {
                NetsGroupWrapper group;
                if (_groups.TryGetValue(configuration, out group) && group.RemoveSubsystem(configuration))
                {
                    try
                    {
                        // This is a one-shot timer: a period of -1 disables repeats, and each
                        // successful free pushes the sweep back to 5000 ms from now, so a burst of
                        // frees leads to a single sweep.
                        _groupsRemovingTimer.Change(REMOVING_TIMER_INTERVAL, -1);
                    }
                    catch(ObjectDisposedException)
                    {
                        // After Dispose the timer throws ObjectDisposedException; the exception is
                        // logged rather than passed to the caller.
                        ComponentHome<ILogger>.GetComponent().Error("Unable to change subsystems cache timer.");
                    }
                }
            }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Private Methods

        private void dispose(bool disposing)
        {
            if (disposing)
            {
                lock(_groups)
                {
                    foreach (var group in _groups.Values)
                    {
                        group.Dispose();
                    }
                    _groups.Clear();
                    // The timer is disposed inside the lock after the groups are gone, so a
                    // callback already waiting on the lock finds an empty map.
                    _groupsRemovingTimer.Dispose();
                }
            }
        }

        private void processSubsystemRemovingTimerCallback(object state)
        {
            lock(_groups)
            {
                // ToList copies the matches first, because removing entries while enumerating the
                // dictionary would throw. For example, two configurations share SubsystemId 2 in
                // one group: freeing the first leaves the subsystem alive, freeing the second
                // disposes it, and this sweep then closes the now-empty group.
                foreach (var wrapper in _groups.Where(wrapper => wrapper.Value.IsSafeToDispose).ToList())
                {
                    _groups.Remove(wrapper);
                    wrapper.Value.Dispose();
                }
            }
        }

        #endregion
    }
}
