using System;
using System.Threading;

namespace QUAREVIA.Framework.Core.Utility.Processing
{
    /// <summary>
    /// Base class that incapsulates a thread that performs a cyclic activity.
    /// Note: Pass to base constructor a non-null array of handles that will be waited on
    ///       in the overriden thread loop. It's mandatory to do this!
    /// The loop (thread body) spends most of its time
    /// waiting for a number of sinchronization objects.
    /// The thread is tuned to specific needs by choosing wait specification and
    /// the background flag in the constructor.
    /// Such property as <see cref= "Latency"/> that signifies maximum waiting
    /// time for waiting functions can be changed dynamically.
    /// </summary>
    public class ProcessingThread : IDisposable
    {
        /// <summary>
        /// The Stop method tries to stop a running cyclic thread gracefully
        /// (i.e. it asks the thread to stop and waits a certain amount of time
        /// to make sure that the thread has finished its execution) and if the
        /// thread fails to stop in the given time abortion takes place.
        /// </summary>
        /// <remarks>This value is specified in milliseconds</remarks>
        /// <seealso cref="Stop()"/>
        public const int DEFAULT_ABORT_TIMEOUT = 1000;

        /// <summary>
        /// Default value for maximum waiting time.
        /// </summary>
        /// <remarks>This value is specified in milliseconds</remarks>
        /// <seealso cref="Latency"/>
        public const int DEFAULT_LATENCY = 50;
        
        /// <summary>
        /// Created anew on every Start; null after CleanUp.
        /// </summary>
        private Thread _thread;
        /// <summary>
        /// Volatile because the loop reads it on the worker thread while Start and Stop set it on
        /// others.
        /// </summary>
        private volatile bool _keepRunning;
        private IProcessable _processable;
        private IWaitable _waitHandles;
        private volatile bool _disposed;
        /// <summary>
        /// When true, the loop never waits on handles and calls Process back to back.
        /// </summary>
        private bool _allowProcessingWithoutHandles;

        private InitializationDelegate _initializationMethodDelegate;
        /// <summary>
        /// Cleared by the worker before the delegate runs, so an initializer that throws is not
        /// retried.
        /// </summary>
        private volatile bool _doInitialization;

        /// <summary>
        /// Get and set flag, signalling if initialization should be performed at the beginning of execution loop.
        /// </summary>
        public bool DoInitialization
        {
            get
            {
                return _doInitialization;
            }
            set
            {
                // Writes take _syncRoot so they do not interleave with Start, Stop or Dispose;
                // reads rely on volatile.
                lock (_syncRoot)
                {
                    _doInitialization = value;
                }
            }
        }

        /// <summary>
        /// Get and set value, representing maximum waiting time.
        /// </summary>
        /// <remarks>
        /// This property specifies MAXIMUM waiting time because the actual behaviour
        /// depends on the way you are waiting for. If, for examle, WaitAll( ) or
        /// similar functions are called then the loop body will practically wait for all
        /// handles to signal but not longer then specified <see cref="Latency" />.
        /// To make the object process events as they arrive and so provide minimum
        /// latency you may use kernel objects like events and pass an event handle to
        /// the base class constructor by providing an array that contains a single
        /// event handle in it.
        /// </remarks>
        public int Latency
        {
            get { return _latency; }
            set
            {
                lock (_syncRoot)
                {
                    // A new value takes effect on the next wait in the loop, not the one in
                    // progress.
                    _latency = value;
                }
            }
        }

        /// <summary>
        /// Return name of the created thread.
        /// </summary>
        public string Name
        {
            get { return _threadName; }
        }

        #region Private fields
        
        private readonly object _syncRoot = new object();
        private string _threadName = "";
        private bool _waitAny = true;
        /// <summary>
        /// Set by the worker when it starts and reset to -1 when it exits; Stop compares against it
        /// to spot a call from the worker itself.
        /// </summary>
        private volatile int _threadID = -1;
        private volatile int _latency = DEFAULT_LATENCY;
        private int _abortTimeout = DEFAULT_ABORT_TIMEOUT;
        private bool _background = true;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructs the object.
        /// </summary>
        /// <param name="threadName">The name of the processing thread.</param>
        /// <param name="background">Gets the value indicating whether or not a
        /// thread is a background thread. See corresponding .NET Framework
        /// documentation for details.</param>
        /// <param name="latency">The maximum time the internal thread will wait for
        /// messages before checking for abort operations. See 
        /// <see cref="ProcessingThread.Latency"/> property comments for details.</param>
        /// <param name="abortTimeout">The timeout the Stop method will wait
        /// before aborting the underlying thread. See corresponding method and
        /// property comments for details.</param>
        /// <param name="waitAny">Value specifying will internal thread wait for any or all handles.</param>
        /// <param name="allowProcessingWithoutHandles">flag, specifying that processing should be allowed even if there's no handles to wait for.</param>
        /// <param name="processable">Object that the <see cref="ProcessingThread"/> will call in a loop.</param>
        /// <param name="waitHandles">An array of handles on which the internal
        /// thread will base its execution cycle - the internal thread will call
        /// the internal thread callback for each non-timeout signal on any of
        /// these handles</param>
        /// <param name="initializationMethodDelegate">
        /// A method to be called at the beginning of the first Process loop step
        /// </param>
        /// <param name="doInitialize">Do we need to call initialization method</param>
        public ProcessingThread(string threadName,
            bool background,
            int latency,
            int abortTimeout,
            bool waitAny,
            bool allowProcessingWithoutHandles,
            IProcessable processable,
            IWaitable waitHandles,
            InitializationDelegate initializationMethodDelegate,
            bool doInitialize)
        {
            // An empty name is rejected as well as null, though both throw ArgumentNullException.
            if (string.IsNullOrEmpty(threadName))
            {
                throw new ArgumentNullException("threadName");
            }
            if (processable == null)
            {
                throw new ArgumentNullException("processable");
            }
            // Handles may be absent only when handle-less processing is allowed; otherwise the
            // loop would dereference them.
            if (!allowProcessingWithoutHandles)
            {
                //if we should not allow processing without handles, but didn't get any handles
                if (waitHandles == null || waitHandles.WaitHandles == null)
                {
                    throw new ArgumentNullException("waitHandles");
                }
            }

            _processable = processable;
            _waitHandles = waitHandles;
            _allowProcessingWithoutHandles = allowProcessingWithoutHandles;

            _latency = latency;
            _abortTimeout = abortTimeout;
            _waitAny = waitAny;
            _background = background;
            _threadName = threadName;
            // Log is defined elsewhere in the class and must already be usable when the
            // constructor runs.
            Log.Debug("[ProcessingThread] initialized. Name = {0}", _threadName);

            _initializationMethodDelegate = initializationMethodDelegate;
            _doInitialization = doInitialize;
        }

        /// <summary>
        /// Constructor, that doesn't support initialization.
        /// </summary>
        /// <param name="threadName">The name of the processing thread.</param>
        /// <param name="background">Gets the value indicating whether or not a
        /// thread is a background thread. See corresponding .NET Framework
        /// documentation for details.</param>
        /// <param name="latency">The maximum time the internal thread will wait for
        /// messages before checking for abort operations. See 
        /// <see cref="ProcessingThread.Latency"/> property comments for details.</param>
        /// <param name="abortTimeout">The timeout the Stop method will wait
        /// before aborting the underlying thread. See corresponding method and
        /// property comments for details.</param>
        /// <param name="waitAny">Value specifying will internal thread wait for any or all handles.</param>
        /// <param name="allowProcessingWithoutHandles">flag, specifying that processing should be allowed even if there's no handles to wait for.</param>
        /// <param name="processable">Object that the <see cref="ProcessingThread"/> will call in a loop.</param>
        /// <param name="waitHandles">An array of handles on which the internal
        /// thread will base its execution cycle - the internal thread will call
        /// the internal thread callback for each non-timeout signal on any of
        /// these handles</param>
        public ProcessingThread(string threadName,
            bool background,
            int latency,
            int abortTimeout,
            bool waitAny,
            bool allowProcessingWithoutHandles,
            IProcessable processable,
            IWaitable waitHandles)
            : this(threadName, background, latency, abortTimeout, waitAny, allowProcessingWithoutHandles, processable, waitHandles, null, false)
        {
        }

        /// <summary>
        /// Default Constructor.
        /// </summary>
        /// <param name="threadName">The name of the processing thread.</param>
        /// <param name="processed">Object that the <see cref="ProcessingThread"/> will call in a loop.</param>
        /// <param name="waitHandles">
        /// An array of handles on which the internal thread will base its
        /// execution cycle - the internal thread will call the internal thread
        /// callback for each non-timeout signal on any of these handles
        /// </param>
        public ProcessingThread(string threadName, IProcessable processed, IWaitable waitHandles)
            : this(threadName, true, DEFAULT_LATENCY, DEFAULT_ABORT_TIMEOUT, true, false, processed, waitHandles, null, false)
        {
        }

        /// <summary>
        /// A specific constructor.
        /// </summary>
        /// <param name="threadName">The name of the processing thread.</param>
        /// <param name="processed">Object that the <see cref="ProcessingThread"/> will call in a loop.</param>
        /// <param name="waitHandle">A single handle the internal thread will wait on.</param>
        public ProcessingThread(string threadName, IProcessable processed, WaitHandle waitHandle)
            : this(threadName, true, DEFAULT_LATENCY, DEFAULT_ABORT_TIMEOUT, true, false, processed, new WaitableSingleHandleWrapper(waitHandle), null, false)
        {
        }

        #endregion

        /// <summary>
        /// Starts the internal background thread. The internal thread will start
        /// calling the process method.
        /// </summary>
        public void Start()
        {
            lock (_syncRoot)
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException(GetType().FullName);
                }

                // if the thread is already started do nothing
                if (_keepRunning)
                {
                    return;
                }

                // A worker that was asked to stop may not have left its loop yet. Called from
                // that worker, the loop simply keeps running; any other caller waits for it to exit.
                if (_thread != null && _thread.IsAlive)
                {
                    if (_thread == Thread.CurrentThread)
                    {
                        _keepRunning = true;
                        return;
                    }
                    _thread.Join();
                }

                _keepRunning = true;

                Log.Debug("[ProcessingThread] {0} Starting", _threadName);
                _thread = new Thread(threadProc);
                _thread.Name = _threadName;
                _thread.IsBackground = _background;
                _thread.Start();
            }
        }

        /// <summary>
        /// Stops the internal background thread. The method will ask the internal
        /// thread to stop and wait for timeout (which will end either when the
        /// thread stops or when the timeout expires, whichever happens first).
        /// If the thread fails to stop in the defined time period it will be
        /// aborted.
        /// </summary>
        /// <remarks>
        /// <p>There is no need to call this method from your implementation, since
        /// it is called in the Dispose method</p>
        /// </remarks>
        /// <param name="timeout">Timeout value (in milliseconds) the
        /// method will wait for the internal thread to stop.</param>
        public void Stop(int timeout)
        {
            // Changes the timeout for this and every later Stop call, including the one made by
            // Dispose.
            _abortTimeout = timeout;
            Stop();
        }

        /// <summary>
        /// Stops the internal background thread. The method will ask the internal
        /// thread to stop and wait for timeout (which will end either when the
        /// thread stops or when the timeout expires, whichever happens first)
        /// </summary>
        /// <remarks>
        /// <p>There is no need to call this method from your implementation, since
        /// it is called in the Dispose method</p>
        /// </remarks>
        public void Stop()
        {
            lock (_syncRoot)
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException(GetType().FullName);
                }

                // Clearing the flag is the stop request; the loop notices it within about one
                // Latency period.
                if (_keepRunning)
                {
                    _keepRunning = false;
                }
                else
                {
                    return;
                }

                Log.Debug("[ProcessingThread] {0} Stopping", _threadName);

                // A worker that already exited needs no join.
                if ((_thread.ThreadState & System.Threading.ThreadState.Stopped) == System.Threading.ThreadState.Stopped)
                {
                    return;
                }

                // Stop called from inside Process cannot join its own thread; it returns and the
                // loop exits when Process returns.
                if (Thread.CurrentThread.ManagedThreadId == _threadID)
                {
                    Log.Debug("[ProcessingThread] {0} Stopped", _threadName);
                    return;
                }

                // wait for the thread to stop
                bool stopped = _thread.Join(_abortTimeout);

                // waited too long, let's just abort the thread
                if (!stopped)
                {
                    Log.Debug("[ProcessingThread] {0} Timeout for thread exit expired. Aborting...", _threadName);
                    // Thread.Abort works only on .NET Framework; the worker resets the abort in
                    // threadProc so it still runs CleanUp and logs.
                    _thread.Abort();
                    stopped = _thread.Join(_abortTimeout);
                    if (!stopped)
                    {
                        Log.Debug("[ProcessingThread] {0} Abort failed" , _threadName);
                    }
                }

                Log.Debug("[ProcessingThread] {0} Stopped", _threadName);
            }
        }

        /// <summary>
        /// Gets a value indicating whether our thread is running.
        /// </summary>
        /// <returns><c>true</c> if the thread is running, <c>false</c>
        /// otherwise</returns>
        public bool IsRunning()
        {
            if (Disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            return _keepRunning;
        }

        private void threadProc()
        {
            try
            {
                try
                {
                    _threadID = Thread.CurrentThread.ManagedThreadId;
                    Log.Debug("{0}({1}): Started", _threadName, _threadID);
                    
                    // Checked once per pass, so a stop request waits for the current wait and
                    // Process call to finish.
                    while (_keepRunning)
                    {
                        bool waitSucceded = false;
                        if (_allowProcessingWithoutHandles)
                        {
                            waitSucceded = true;
                        }
                        else
                        {
                            //if we are supposed to wait for handles...
                            var handles = _waitHandles.WaitHandles;
                            // An empty array cannot be passed to WaitAny or WaitAll, hence the
                            // sleep branch; waitSucceded stays false there and Process is not
                            // called.
                            if (handles.Length > 0)
                            {
                                if (_waitAny)
                                {
                                    // exitContext true leaves any synchronization context for the
                                    // wait; WaitAny returns the WaitTimeout index when the Latency
                                    // expires.
                                    int waitResult = WaitHandle.WaitAny(handles, _latency, true);
                                    waitSucceded = !(waitResult == WaitHandle.WaitTimeout);
                                }
                                else
                                {
                                    // WaitAll with a timeout returns false on expiry; it cannot be
                                    // called on an STA thread.
                                    waitSucceded = WaitHandle.WaitAll(handles, _latency, true);
                                }
                            }
                            //we don't have handles, so just wait for the latency period
                            else
                            {
                                Thread.Sleep(_latency);
                            }
                        }

                        if (waitSucceded)
                        {
                            //run the initialization once, if it was requested
                            if (_doInitialization && _initializationMethodDelegate != null)
                            {
                                try
                                {
                                    _doInitialization = false;
                                    _initializationMethodDelegate();
                                }
                                catch (Exception e)
                                {
                                    Log.Debug(e, "[ProcessingThread] {0}: Initialization Exception was caught and ignored.", _threadName);
                                }
                            }

                            //now do some job
                            try
                            {
                                _processable.Process();
                            }
                            catch (Exception e)
                            {
                                // Abort and interrupt are rethrown so the outer handlers can end
                                // the loop; any other exception is logged and the loop continues.
                                if (e is ThreadAbortException || e is ThreadInterruptedException)
                                {
                                    throw;
                                }

                                Log.Error(e, "[ProcessingThread] {0}: Exception was caught and ignored.", _threadName);
                            }
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    // Cancels the automatic rethrow of ThreadAbortException so the finally block
                    // and the thread exit normally.
                    System.Threading.Thread.ResetAbort();
                    Log.Debug("[ProcessingThread] {0}: Aborted.", _threadName);
                }
                catch (ThreadInterruptedException)
                {
                    Log.Debug("[ProcessingThread] {0}: Interrupted.", _threadName);
                }
            }
            finally
            {
                try
                {
                    // Copied to a local because Dispose may set _processable to null from another
                    // thread.
                    IProcessable processable = _processable;
                    if (processable != null)
                    {
                        // CleanUp runs once per thread exit, whether the loop ended normally, by
                        // abort or by interrupt.
                        processable.CleanUp();
                    }
                }
                catch (System.Exception e)
                {
                    Log.Error(e, "[ProcessingThread] {0}: Failed to do cleanup.", _threadName);
                }

                Log.Debug("[ProcessingThread] {0}: Exited", _threadName);
                _threadID = -1;
            }
        }

        #region IDisposable Members

        /// <summary>
        /// The property is used to check whether or not the object has been
        /// disposed
        /// </summary>
        protected bool Disposed
        {
            get
            {
                return _disposed;
            }
        }

        /// <summary>
        /// Stops the thread and releases the references held by the object.
        /// This method is called by <see cref="Dispose()"/>.
        /// Override it if you like the disposed object to perform some resource
        /// cleanup actions.
        /// </summary>
        protected virtual void CleanUp()
        {
            // Stop throws if already disposed, which cannot happen here because Dispose sets
            // _disposed only after CleanUp.
            Stop();
            _thread = null;
            _processable = null;
            _waitHandles = null;
            _threadName = "";
        }

        /// <summary>
        /// Implements the Dispose pattern
        /// </summary>
        public void Dispose()
        {
            // The lock is re-entered by Stop inside CleanUp; C# locks are reentrant, so this does
            // not deadlock.
            lock (_syncRoot)
            {
                if (!_disposed)
                {
                    CleanUp();
                    // Set after CleanUp so Stop inside CleanUp does not see the object as
                    // disposed.
                    _disposed = true;
                    GC.SuppressFinalize(this);
                }
            }
        }

        #endregion

        /// <summary>
        /// private class, that allow passing a single wait handle via array to the processing thread.
        /// </summary>
        private class WaitableSingleHandleWrapper : IWaitable
        {
            private readonly WaitHandle[] _waitHandles;

            /// <summary>
            /// Creates the object, that allow passing a single wait handle via array to the processing thread.
            /// </summary>
            /// <param name="handle">The handle to wrap.</param>
            public WaitableSingleHandleWrapper(WaitHandle handle)
            {
                // The array is built once, so every loop pass waits on the same handle.
                _waitHandles = new[] { handle };
            }

            /// <summary>
            /// The array of handles on which the processing thread will base its
            /// cycle - the thread will check the abort synchronization object each
            /// time it has nothing to do for at most <see cref="ProcessingThread.Latency"/> . 
            /// When handles in this array signal the thread will call the
            /// internal processing method of the user.
            /// </summary>
            public WaitHandle[] WaitHandles
            {
                get { return _waitHandles; }
            }
        }
    }
}
