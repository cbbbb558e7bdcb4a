using System;
using System.ComponentModel;

namespace QUAREVIA.Trader.Core.AsyncCommand
{
    /// <summary>
    /// Execute operation asynchronously.
    /// </summary>
    /// <typeparam name="T">Type of the command execution result.</typeparam>
    public abstract class AsyncCommand<T> : IAsyncCommand
    {
        #region Private fields
        /// <summary>
        /// Guards every change to _commandState, so that cancel and completion cannot both claim
        /// the command.
        /// </summary>
        private readonly object _syncLock = new object();
        private readonly Guid _commandId = Guid.NewGuid();
        private AsyncOperation _asyncOp;
        private volatile CommandState _commandState;
        #endregion Private fields

        /// <summary>
        /// Fires then execution completed, failed or cancelled.
        /// </summary>
        public event EventHandler<AsyncCompletedEventArgs> Completed;

        /// <summary>
        /// Gets command ID associated with command.
        /// </summary>
        public Guid CommandId
        {
            get { return _commandId; }
        }

        /// <summary>
        /// Execute the business logic.
        /// </summary>
        protected abstract T ExecuteCommand();

        /// <summary>
        /// Execute operation sync.
        /// </summary>
        public virtual void Execute()
        {
            // A command runs at most once; calling it a second time, by either path, throws.
            checkStateBeforeExecution();
            var completedArgs = execute();
            if (completedArgs != null) {
                FireCompletedEvent(completedArgs);
            }
        }

        /// <summary>
        /// Execute operation async.
        /// </summary>
        public virtual void ExecuteAsync()
        {
            checkStateBeforeExecution();
            // Created on the calling thread, so the completion is posted back to that thread's
            // synchronization context.
            _asyncOp = AsyncOperationManager.CreateOperation(_commandId);
            // Gateway callback requires current thread is in MTA apartment.  So,
            // direct use of the ThreadPool is not acceptable.
            var worker = new ExecutionWorker(executionWorkerMethod);
            // The delegate's BeginInvoke runs executionWorkerMethod on a separate thread; its
            // result is never collected with EndInvoke.
            worker.BeginInvoke(null, null);
        }

        #region Implementation of IAsyncCommand
        /// <summary>
        /// Cancel command execution.
        /// </summary>
        /// <returns>True if the command was successfully canceled, false is command execution has been already finished.</returns>
        public virtual bool CancelAsync()
        {
            lock (_syncLock) 
            {
                // Only an executing command can be cancelled; a completed or already cancelled one
                // returns false.
                if (_commandState == CommandState.Executing)
                {
                    // We cannot abort command execution.  So, the only thing we can do is changing a state.
                    _commandState = CommandState.Cancelled;
                }
                else
                {
                    // The command execution is already done.
                    return false;
                }
            }
            // Call FireCompletedEvent in a sync or async style.
            var commandCompletedEventArgs = new CommandCompletedEventArgs(_commandId, default(T), null, true);
            // Async runs report cancellation through the operation's context; sync runs raise it
            // directly on the cancelling thread.
            if (_asyncOp != null) {
                _asyncOp.PostOperationCompleted(onCompletedHandler, commandCompletedEventArgs);
            } else {
                FireCompletedEvent(commandCompletedEventArgs);
            }
            return true;
        }

        /// <summary>
        /// Gets current command state.
        /// </summary>
        public CommandState CommandState
        {
            get { return _commandState; }
        }
        #endregion

        /// <summary>
        /// Fires Completed event.
        /// Protected to enable a derived class to override fire Completed event in own way.
        /// </summary>
        /// <param name="args">Event arguments.</param>
        protected virtual void FireCompletedEvent(CommandCompletedEventArgs args)
        {
            var handler = Completed;
            if (handler != null) {
                handler(this, args);
            }
        }


        private void checkStateBeforeExecution()
        {
            lock (_syncLock) 
            {
                if (_commandState != CommandState.Initialized) {
                    throw new InvalidOperationException("Operation has been already executed!");
                }
                _commandState = CommandState.Executing;
            }
        }

        private CommandCompletedEventArgs execute() {
            Exception exception = null;
            T retVal;
            try {
                // Exceptions from the business logic are not thrown; they are handed to
                // subscribers in the completion args.
                retVal = ExecuteCommand();
            }
            catch(Exception innerException) {
                retVal = default(T);
                exception = innerException;
            }

            lock (_syncLock) 
            {
                // If a cancel won the race, the result is dropped and null is returned, so
                // Completed fires only once.
                if (_commandState == CommandState.Executing) {
                    _commandState = CommandState.Completed;
                } else {    // The command has been canceled.
                    return null;
                }
            }
            return new CommandCompletedEventArgs(_commandId, retVal, exception, false);
        }

        private delegate void ExecutionWorker();

        private void executionWorkerMethod() {
            var completedArgs = execute();
            if (completedArgs != null) {
                _asyncOp.PostOperationCompleted(onCompletedHandler, completedArgs);
            }
        }

        private void onCompletedHandler(object state) {
            FireCompletedEvent((CommandCompletedEventArgs)state);
        }

        /// <summary>
        /// Execution completion event arguments.
        /// </summary>
        public class CommandCompletedEventArgs : AsyncCompletedEventArgs
        {
            private readonly T _commandResult;
            private readonly Guid _commandId;

            /// <summary>
            /// Initializes a new instance of the <see cref="CommandCompletedEventArgs"/> class.
            /// </summary>
            /// <param name="commandId">The command ID.</param>
            /// <param name="result">The command execution result.</param>
            /// <param name="executionException">The exception occured during command exeution.</param>
            /// <param name="canceled">The 'canceled' flag.</param>
            public CommandCompletedEventArgs(Guid commandId, T result, Exception executionException, bool canceled) 
                : base(executionException, canceled, commandId)
            {
                _commandResult = result;
                _commandId = commandId;
            }

            /// <summary>
            /// Gets <see cref="Guid"/> of the command associated with result of command execution.
            /// </summary>
            public Guid CommandId
            {
                get { return _commandId; }
            }

            /// <summary>
            /// Gets result of command execution.
            /// </summary>
            public T CommandResult
            {
                get { return _commandResult; }
            }
        }
    }
}
