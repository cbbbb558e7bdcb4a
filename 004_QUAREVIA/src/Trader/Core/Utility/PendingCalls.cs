using System;
using System.Collections;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Timers;
using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.Core.Utility
{
    /// <summary>
    /// Stores pending method calls and provides a mechanism for aborting the wait at a certian time. Uses a timer.
    /// </summary>
    /// <remarks>This class is for internal use only</remarks>
    public static class PendingCalls
    {
        /// <summary>
        /// One call awaiting a reply, with everything needed to report its timeout on the caller's
        /// own thread.
        /// </summary>
        private sealed class PendingCall
        {
            public readonly Delegate Callback;
            public readonly SynchronizationContext SynContext;
            public readonly object[] TimeoutArgs;
            public readonly DateTime AnswerBy;

            public PendingCall(Delegate callback, SynchronizationContext context, object[] timeoutArgs, DateTime answerBy)
            {
                Callback = callback;
                SynContext = context;
                TimeoutArgs = timeoutArgs;
                AnswerBy = answerBy;
            }
        }

        private static readonly object _syncRoot = new object();
        private static readonly System.Timers.Timer _pendingCallsTimer;
        private static readonly Hashtable _pendingCalls;

        static PendingCalls()
        {
            // Establish a half second timer.  After each elapsed event
            // we'll check if there are any responses that are overdue.  AutoReset
            // is false; the timer is restarted after each check.
            _pendingCallsTimer = new System.Timers.Timer(500);

            lock (_syncRoot)
            {
                _pendingCallsTimer.Elapsed += processTimerElapsed;
                _pendingCallsTimer.AutoReset = false;
                _pendingCalls = new Hashtable();
                ComponentManager.Stopped += processComponentManagerStopped;
            }
        }

        /// <summary>
        /// Store a method that was called waiting for an answer.
        /// </summary>
        /// <param name="messageKey">The key for the message.</param>
        /// <param name="callback">The method.</param>
        /// <param name="synContext">The context for a non thread safe callback.</param>
        /// <param name="timeoutArgs">Parameters for timeOutEvent.</param>
        /// <param name="timeoutInSeconds">The amount of time to wait for an answer.</param>
        public static void Add(object messageKey, Delegate callback, SynchronizationContext synContext, object[] timeoutArgs, int timeoutInSeconds)
        {
            if (0 >= timeoutInSeconds) {
                throw new ArgumentException("timeoutInSeconds must be positive");
            }
            // While the framework is not working the call is never tracked and will never time
            // out.
            if (!ComponentHome<IFrameworkLifecycle>.GetComponent().IsWorking) {
                return;
            }

            lock (_syncRoot) 
            {
                int oldCount = _pendingCalls.Count;
                // A second Add with the same key overwrites the first entry and its deadline, and
                // the first callback is never timed out.
                _pendingCalls[messageKey] = new PendingCall(callback, synContext, timeoutArgs, DateTime.Now.AddSeconds(timeoutInSeconds));
                // The timer only runs while calls are pending, so it is started on the move from
                // zero entries to one.
                if (0 == oldCount)
                {
                    _pendingCallsTimer.Start();
                }  
            }
        }

        /// <summary>
        /// Remove a message key.
        /// </summary>
        /// <param name="messageKey">The key we are waiting an answer back for.</param>
        /// <returns>The stored callback, or null if the key is not pending.</returns>
        public static Delegate Remove(object messageKey)
        {
            lock (_syncRoot) 
            {
                // Contains takes the same lock again; Monitor locks are re-entrant, so this does
                // not deadlock.
                if (Contains(messageKey))
                {
                    PendingCall pending = (PendingCall)_pendingCalls[messageKey];
                    _pendingCalls.Remove(messageKey);
                    // The timer is stopped once nothing is pending; the next Add from empty starts
                    // it again.
                    if (0 == _pendingCalls.Count)
                    {
                        _pendingCallsTimer.Stop();
                    }
                    return pending.Callback;
                }
                return null;
            }
        }

        /// <summary>
        /// Checks if an answer is currently awaited for this message key.
        /// </summary>
        /// <param name="messageKey">The key for the message.</param>
        /// <returns>True if key contained, otherwise false.</returns>
        public static bool Contains(object messageKey)
        {
            lock (_syncRoot) 
            {
                return _pendingCalls.Contains(messageKey);
            }
        }

        /// <summary>
        /// Drops every pending call without a timeout callback when the component manager stops.
        /// </summary>
        private static void processComponentManagerStopped() 
        {
            lock (_syncRoot) {
                _pendingCallsTimer.Stop();
                _pendingCalls.Clear();
            }
        }
  
        /// <summary>
        /// Compiled in only in DEBUG builds; the calls are removed entirely from release builds.
        /// </summary>
        [Conditional("DEBUG")]
        private static void CheckArgumentsMatch(Delegate del, object[] args)
        {
            ParameterInfo[] delArgs = del.Method.GetParameters();
            if (delArgs.Length != args.Length)
            {
                throw new ArgumentException(string.Format("del expects {0} arguments, but the object[] args has {1}", delArgs.Length, args.Length));
            }
            for (int i = 0; i < delArgs.Length; i++)
            {
                ParameterInfo delArg = delArgs[i];
                object argsArg = args[i];
                // A null element in args throws NullReferenceException here instead of
                // ArgumentException.
                if (argsArg.GetType() != delArg.ParameterType && !argsArg.GetType().IsSubclassOf(delArg.ParameterType) &&
                    !delArg.ParameterType.IsInstanceOfType(argsArg))
                {
                    throw new ArgumentException(string.Format("del expects an object of type {0} at index {1}, but args provides an object of type {2}", delArg.ParameterType, i, argsArg.GetType()));
                }
            }
        }

        // Delegate for the timer callback
        private static void processTimerElapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Time out contolls that are overdue.
                Hashtable currentMessages;
                lock (_syncRoot)
                {
                    // The table is scanned from a copy so callbacks run without the lock held, and
                    // Add or Remove can go on in the meantime.
                    currentMessages = (Hashtable)_pendingCalls.Clone();
                }
                foreach (DictionaryEntry curr in currentMessages)
                {
                    PendingCall pendingCall = (PendingCall)curr.Value;
                    // An entry removed after the clone can still time out here, so a reply
                    // arriving right at the deadline may see both its answer and a timeout.
                    if (pendingCall.AnswerBy < DateTime.Now)
                    {
                        // If time has expired since the call
                        // it is time for signal back to the 
                        // callback that they should stop waiting.
                        lock (_syncRoot)
                        {
                            _pendingCalls.Remove(curr.Key);
                        }
                        // React only if the component is working
                        if (ComponentHome<IFrameworkLifecycle>.GetComponent().IsWorking)
                        {
                            // A null SynContext marks a thread-safe callback, which is called
                            // directly on the timer thread.
                            if (null == pendingCall.SynContext)
                            {
                                pendingCall.Callback.DynamicInvoke(pendingCall.TimeoutArgs);
                            }
                            else
                            pendingCall.SynContext.Post(
                                (obj) => { // Call back in correct thread of control
                                    pendingCall.Callback.DynamicInvoke(pendingCall.TimeoutArgs);
                                }, 
                                null);  
                        }
                    }
                }
            }
            finally 
            {
                // With AutoReset false, each check is fully done before the next 500 ms wait
                // begins, so checks never overlap.
                _pendingCallsTimer.Start(); // To avoid overlapping the calls to this delegate, when handling time-out events.
            }
        }
    }
}
