using System;
using System.IO;
using System.Threading;

using QUAREVIA.Trader.Core.Config;
using QUAREVIA.Trader.Core.Utility;

namespace QUAREVIA.Trader.Domain.Instruments.Units
{
    /// <summary>
    /// The service for watching over file changes
    /// </summary>
    internal sealed class FileWatcher : IDisposable
    {
        #region [ Fields ]

        private const string SYSTEM_WATCHER_FILE_FILTER = "*.xml";

        private readonly TimeSpan _throttlingTime;
        private readonly FileSystemWatcher _fileSystemWatcher;
        private readonly Guid _pendingCallGuid = Guid.NewGuid();
        private readonly SynchronizationContext _syncronizationContext;
        private readonly Action _changed;
        private readonly Action _deleted;
        private readonly SharedTimer<Guid> _sharedTimer;

        private string _fileName;
        private bool _isTimerActive;
        private bool _isForcedNextCall;

        #endregion

        #region [ Constructors ]

        /// <summary>
        /// Constructor of FileWatcher
        /// </summary>
        /// <param name="changed">Callback for changing of file</param>
        /// <param name="deleted">Callback for deleting of file</param>
        /// <param name="synchronizationContext">Synchronization context for callback calling</param>
        /// <param name="sharedTimer">Shared timer</param>
        public FileWatcher(
            Action changed,
            Action deleted,
            SynchronizationContext synchronizationContext,
            SharedTimer<Guid> sharedTimer)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(changed, "changed");
            QUAREVIAUtils.VerifyArgumentNotNull(deleted, "deleted");
            QUAREVIAUtils.VerifyArgumentNotNull(sharedTimer, "sharedTimer");

            _changed = changed;
            _deleted = deleted;

            _fileSystemWatcher = new FileSystemWatcher();
            _fileSystemWatcher.Changed += processChanged;
            _fileSystemWatcher.Deleted += processChanged;
            _fileSystemWatcher.Filter = SYSTEM_WATCHER_FILE_FILTER;
            _fileSystemWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite;

            _syncronizationContext = synchronizationContext;
            _sharedTimer = sharedTimer;
            _throttlingTime = TimeSpan.FromSeconds(Configuration.ChangingFileThrottlingValue);
        }

        #endregion

        #region [ Public methods ]

        /// <summary>
        /// Start watching over of file
        /// </summary>
        /// <param name="fileName">Path to file for watching</param>
        public void Start(string fileName)
        {
            var directory = Path.GetDirectoryName(fileName);
            // A path with no directory part, or one whose directory is missing, is ignored without
            // error and nothing is watched.
            if (string.IsNullOrEmpty(directory) || !Directory.Exists(directory))
                return;

            _fileName = fileName;
            _fileSystemWatcher.Path = directory;
            _fileSystemWatcher.EnableRaisingEvents = true;
            // The first change after Start is reported without delay.
            _isForcedNextCall = true;
        }

        /// <summary>
        /// Stop watching over of file
        /// </summary>
        public void Stop()
        {
            _isForcedNextCall = false;
            stopTimer();
            _fileSystemWatcher.EnableRaisingEvents = false;
        }

        #endregion

        #region [ Private methods ]

        private void processChanged(
            object sender,
            FileSystemEventArgs fileSystemEventArgs)
        {
            // Ordinal, case-sensitive comparison against the full path, so events for other xml
            // files in the same directory are ignored.
            if (string.CompareOrdinal(_fileName, fileSystemEventArgs.FullPath) != 0)
                return;

            switch (fileSystemEventArgs.ChangeType)
            {
                case WatcherChangeTypes.Changed:
                    unitsConfigurationFileChanged();
                    break;
                case WatcherChangeTypes.Deleted:
                    // A pending throttle timer is cancelled so that a later timer tick cannot run
                    // the changed callback for a file that no longer exists.
                    if (_isTimerActive)
                        stopTimer();
                    // Setting this flag makes the next Changed event, for example when the file is
                    // recreated, be reported at once rather than being throttled.
                    _isForcedNextCall = true;
                    _syncronizationContext.Post(_ => _deleted(), null);
                    break;
            }
        }

        private void unitsConfigurationFileChanged()
        {
            // While the throttle window is open, further Changed events are only recorded here; the
            // timer callback then reports the file once when the window closes.
            if (_isTimerActive)
            {
                _isForcedNextCall = true;
                return;
            }

            // Only the first event in a burst is posted at once; events from the same write that
            // arrive later fall into the throttle window.
            if (_isForcedNextCall)
            {
                _isForcedNextCall = false;
                _syncronizationContext.Post(_ => _changed(), null);
            }
            // The timer is started even when nothing was posted, so each burst keeps the throttle
            // window open until events stop coming.
            startTimer(processTimerCallback, _throttlingTime);
        }

        private void startTimer(SendOrPostCallback callback, TimeSpan timeout)
        {
            // The flag is set before the callback is registered, so a timer that fires at once
            // still finds the flag set and clears it properly.
            _isTimerActive = true;
            _sharedTimer.AddCallback(_pendingCallGuid, callback, null, timeout);
        }

        private void stopTimer()
        {
            _sharedTimer.Remove(_pendingCallGuid);
            _isTimerActive = false;
        }

        private void processTimerCallback(object state)
        {
            if (_isTimerActive)
                stopTimer();

            // A change recorded inside the window is reported once when it expires and a new
            // window begins; otherwise the next change is reported at once.
            if (!_isForcedNextCall)
            {
                _isForcedNextCall = true;
                return;
            }
            unitsConfigurationFileChanged();
        }
        #endregion

        public void Dispose()
        {
            Stop();
            _fileSystemWatcher.Changed -= processChanged;
            _fileSystemWatcher.Deleted -= processChanged;
            _fileSystemWatcher.Dispose();
        }
    }
}
