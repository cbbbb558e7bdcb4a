using System;
using System.Net;
using System.Runtime.Remoting;
using System.Runtime.Serialization;
using System.Threading;
using System.Web.Services.Protocols;

using QUAREVIA.Trader.Core.AsyncCommand;
using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.AuthService
{
    /// <summary>
    /// Performs an async call to an ASP.Net based webservice
    /// </summary>
    /// <typeparam name="T">Return type of specific webmethod to be called later</typeparam>
    public abstract class AuthServiceAsyncCommand<T> : AsyncCommand<T>
    {
        private static readonly Random _randomizer = new Random();
        private readonly IProxyExecutionStrategy _executionStrategy;
        private readonly string _commandName;
        private string _executionUrl = string.Empty;

        /// <summary>
        /// Create new instance of <see cref="AuthServiceAsyncCommand&lt;T&gt;"/>.
        /// </summary>
        /// <param name="executionStrategy">Failoving aware proxy to actually execute the command</param>
        public AuthServiceAsyncCommand(IProxyExecutionStrategy executionStrategy, string commandName)
        {
            _executionStrategy = executionStrategy;
            _commandName = commandName;
        }

        /// <summary>
        /// Gets the name of the command.
        /// </summary>
        public string CommandName
        {
            get { return _commandName; }
        }

        /// <summary>
        /// Gets or sets the URL the command is executed against.
        /// </summary>
        protected string ExecutionUrl
        {
            get { return _executionUrl; }
            set { _executionUrl = value; }
        }

        /// <summary>
        /// Executes actual webmethod and obtain its result.
        /// </summary>
        /// <returns>Result of webmethod execution</returns>
        protected abstract T ExecuteWebMethod();

        /// <summary>
        /// Process command result. For example raise FCMServersChanged event or write data to log.
        /// </summary>
        /// <param name="args">Command completed event args containing async operation result.</param>
        protected abstract void ProcessCommandResult(CommandCompletedEventArgs args);

        /// <summary>
        /// Executes command and returns result
        /// </summary>
        /// <returns>Result of ExecuteWebMethod()</returns>
        protected override T ExecuteCommand()
        {
            // Set by the remoting, SOAP and general catches. Once set, it stops the loop from
            // wrapping past the start URL, so those errors are tried on each URL at most once.
            var useInfiniteFailoverLoop = false;
            var totalExecutionCount = 1;
            var urlList = _executionStrategy.Urls;

            Exception lastException;
            IAuthServiceProxy componentImpl;
            // The shared proxy component is locked for the whole failover loop, so only one
            // command at a time walks the URL list and sets CurrentUrl.
            lock (componentImpl = ComponentHome<IAuthServiceProxy>.GetComponent())
            {
                // The loop starts from the list's current URL and counts a full cycle as getting
                // back to this index.
                var startUrlIndex = urlList.CurrentUrlIndex;
                var currentUrlIndex = startUrlIndex;
                bool performFailoverLoop;
                do
                {
                    try
                    {
                        // Cancellation is checked before every attempt, including after a failover
                        // sleep, so a cancelled command never goes on to another URL.
                        if (CommandState == QUAREVIA.Trader.Core.AsyncCommand.CommandState.Cancelled)
                        {
                            throw new OperationCanceledException( string.Format("{0} command execution was cancelled", _commandName) );
                        }

                        _executionStrategy.CurrentUrl = urlList[currentUrlIndex].OriginalString;
                        _executionUrl = _executionStrategy.CurrentUrl;

                        _executionStrategy.RenewConnection();

                        var result = ExecuteWebMethod();

                        // The shared index only moves on success. The log reads the old index
                        // before it is overwritten.
                        if (urlList.CurrentUrlIndex != currentUrlIndex)
                        {
                            AuthServiceErrorLoggingUtility.LogInfo("Login System has successfully switched from {0} to {1}",
                            urlList[urlList.CurrentUrlIndex].OriginalString, urlList[currentUrlIndex].OriginalString);

                            urlList.CurrentUrlIndex = currentUrlIndex;
                        }

                        _executionStrategy.ReportSucessfulCall();

                        return result;
                    }
                    catch (OperationCanceledException ex)
                    {
                        AuthServiceErrorLoggingUtility.LogInfo(ex.Message);
                        throw;
                    }
                    catch (RemotingTimeoutException ex)
                    {
                        lastException = ex;
                    }
                    catch (WebException ex)
                    {
                        // Closing the error response gives its connection back. Otherwise later
                        // retries could run out of connections.
                        if (ex.Response != null)
                        {
                            ex.Response.Close();
                            AuthServiceErrorLoggingUtility.LogWarn(
                                "Closing WebResponse while handling of WebException. This shall free connection.");
                        }

                        lastException = ex;
                    }
                    catch (SerializationException ex)
                    {
                        lastException = ex;
                    }
                    catch (RemotingException ex)
                    {
                        lastException = ex;
                        useInfiniteFailoverLoop = true;
                    }
                    catch (SoapException ex)
                    {
                        lastException = ex;
                        useInfiniteFailoverLoop = true;
                    }
                    catch (Exception ex)
                    {
                        lastException = ex;
                        useInfiniteFailoverLoop = true;
                    }

                    // totalExecutionCount is 1-based: the first failure reports 1.
                    AuthServiceErrorLoggingUtility.HandleCommandExecutionException<T>(lastException, urlList[currentUrlIndex].OriginalString, totalExecutionCount, this);

                    var prevUrlIndex = currentUrlIndex;
                    currentUrlIndex = urlList.GetNextUrlIndex(currentUrlIndex);

                    // The loop goes on while URLs are left in this cycle. After a full cycle it
                    // wraps again only if the strategy asks for endless failover and no remoting,
                    // SOAP or general error was seen. Timeouts, web errors and serialization
                    // errors alone keep it going.
                    performFailoverLoop = currentUrlIndex != startUrlIndex || _executionStrategy.UseInfinitFailoverLoop && !useInfiniteFailoverLoop;

                    if (performFailoverLoop)
                    {
                        totalExecutionCount++;

                        // The shared static Random lets the strategy pick a randomized interval in
                        // seconds.
                        var failoverInterval = _executionStrategy.GetFailoverInterval(_randomizer);

                        AuthServiceErrorLoggingUtility.LogWarn("Login System will failover in {0} seconds.", failoverInterval);

                        AuthServiceErrorLoggingUtility.LogWarn("Login System switching from {0} to {1}", urlList[prevUrlIndex].OriginalString, urlList[currentUrlIndex].OriginalString);

                        // The sleep happens inside the lock, so other commands wait out the
                        // failover delay too.
                        Thread.Sleep(TimeSpan.FromSeconds(failoverInterval));
                    }
                }
                while (performFailoverLoop);
            }

            // This is reached only after the loop ends, and lastException is set on every path
            // that leaves the loop without returning.
            throw lastException;
        }

        /// <summary>
        /// Called after Result is set in handler of BackgroundWorker.RunWorkerCompleted event
        /// (if command completed successfully) or
        /// handler of QUAREVIA.Trader.Core.AsyncCommand.AsyncCommand.ExceptionEH event (if command
        /// was failed to process).<br />
        /// We are able to execute triggering of CompletedEvent in other thread (not from thread
        /// indicated in ASP .NET proxy config file).<br />
        /// It allows to make trading logic working in other threads (what we need for current
        /// project).
        /// </summary>
        /// <param name="args">Event arguments</param>
        protected override void FireCompletedEvent(AsyncCommand<T>.CommandCompletedEventArgs args)
        {
            // Cancelled commands skip result processing but still raise the completed event.
            if (!args.Cancelled) ProcessCommandResult(args);
            base.FireCompletedEvent(args);
        }
    }
}
