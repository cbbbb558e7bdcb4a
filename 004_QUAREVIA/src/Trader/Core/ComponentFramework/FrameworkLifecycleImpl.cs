using System;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;

namespace QUAREVIA.Trader.Core.ComponentFramework
{
    /// <summary>
    /// Implementations of the IFrameworkLifecycle for the internal component framework.
    /// </summary>
    internal sealed class FrameworkLifecycleImpl : IFrameworkLifecycle
    {
        private bool _working;
        private bool _shutdown;
        private readonly ILogger _logger;

        // ReSharper disable InconsistentNaming
        public FrameworkLifecycleImpl(ILogger logger)
        {
            // The logger is needed because every misuse is reported through it rather than thrown.
            QUAREVIAUtils.VerifyArgumentNotNull(logger, "logger");

            _logger = logger;
            // The lifecycle starts in the working state; Stop clears it and Shutdown may follow
            // only after that.
            _working = true;
        }
        // ReSharper restore InconsistentNaming

        /// <summary>
        /// Gets the flag indicating whether Framework(and component) should be 'alive', so components
        /// may check this flag to whether they should 'wake up' or not.
        /// </summary>
        /// <returns>If Framework running <c>true</c>, otherwise <c>false</c>.</returns>
        /// <remarks><para>If you ask to 'live' component after framework shutdown and it return <c>true</c> it
        /// is very looks like a BUG, typically it should return <c>true</c> only between
        /// framework starting and framework stopping only.</para></remarks>
        // ReSharper disable InconsistentNaming
        public bool IsWorking
        {
            get
            {
                // A read after shutdown is logged as an error but still returns the current flag.
                if (_shutdown)
                {
                    reportError("Components should not work because framework already shutdown.");
                }
                return _working;
            }
        }
        // ReSharper restore InconsistentNaming

        /// <summary>
        /// Sets the flag indicating that framework now stopped.
        /// </summary>
        internal void Stop()
        {
            // Wrong ordering is only logged; the state change still happens.
            if (_shutdown)
            {
                reportError("You can't stop framework because it is already shutdown.");
            }
            _working = false;
        }

        /// <summary>
        /// Sets the flag indicating that the framework is shutdowns now.
        /// </summary>
        internal void Shutdown()
        {
            // Shutdown while still working is logged, yet the shutdown flag is set anyway.
            if (_working)
            {
                reportError("Framework should be stopped before shutdown.");
            }
            _shutdown = true;
        }

        /// <summary>
        /// Reports an error
        /// </summary>
        /// <param name="message">The message to report</param>
        private void reportError(string message)
        {
            // I don't know about some way to retrieve all objects created within CLR,
            // so just place messages to log files.
            _logger.Error(message);
            // The current stack trace is logged to show which caller broke the lifecycle order.
            _logger.Error(Environment.StackTrace);
        }
    }
}
