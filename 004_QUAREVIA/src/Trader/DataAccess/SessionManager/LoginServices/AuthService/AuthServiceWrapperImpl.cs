/*
 * Wraps the authentication web service. Each request becomes an async command that is registered
 * by its id, run either synchronously or asynchronously, and removed again when its Completed
 * event fires. A new authentication result is stored under a lock and starts a one-shot timer,
 * which after a random 14 to 20 minutes reports client activity using the stored ROM number and
 * session info; a successful validation schedules the next report. The class also serves as its
 * own proxy execution strategy, supplying the URL list, the proxy's current URL and a failover
 * delay that grows with consecutive failures once logged in. LogoutAsync stops the timer, cancels
 * pending commands and sends the logout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using QUAREVIA.Trader.Core.AsyncCommand;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.Network;
using QUAREVIA.Trader.DataAccess.AuthServiceWebReference;
using RenewConnection=QUAREVIA.Trader.Core.ComponentFramework.ComponentHome<QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.AuthService.IAuthServiceProxy>;

namespace QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.AuthService
{
	/// <summary>
	/// Main class of AuthServiceWrapper
	/// Thread-safe
	/// </summary>
	internal sealed class AuthServiceWrapperImpl : IAuthServiceWrapper, IAuthServiceProxyHolder, IProxyExecutionStrategy
	{
        #region Fields
        // the range allow to allocate different threads 
		// the intervals will be choose accordingly if client is already logged in or not

        #region Constants
		private const int MIN_REQUESTING_INTERVAL_IN_SECONDS = 1;
        /// <summary>
        /// Random.Next excludes its upper bound, so the base delay is drawn from 1 to 29 before the
        /// failure multiplier is applied.
        /// </summary>
        private const int MAX_REQUESTING_INTERVAL_IN_SECONDS = 30;
        /// <summary>
        /// Activity reports are spaced 14 to 20 minutes apart, inclusive; startTimerForReporting
        /// adds 1 to the maximum to reach 20.
        /// </summary>
        private const int MIN_REPORTING_INTERVAL_IN_MINUTES = 14;
        private const int MAX_REPORTING_INTERVAL_IN_MINUTES = 20;
        /// <summary>
        /// These are the values for performCommand's async argument: false calls Execute and true
        /// calls ExecuteAsync.
        /// </summary>
        private const bool SYNCHRONOUSLY = false;
        private const bool ASYNCHRONOUSLY = true;
        #endregion

        #region Static data
        private static readonly Version INITIAL_VERSION = new Version(1, 0, 0);
        /// <summary>
        /// A single static hash instance is shared by all wrappers and is used to hash passwords in
        /// Authenticate.
        /// </summary>
        private static readonly HashAlgorithm _hashProvider = new MD5CryptoServiceProvider();
        #endregion
        #region Not shared
		/// <summary>
		/// Holds the commands still running, keyed by CommandId. Access is guarded by the
		/// dictionary's SyncRoot, and each entry is removed when its command completes.
		/// </summary>
		private readonly Dictionary<object, IAsyncCommand> _authServiceCommands = new Dictionary<object, IAsyncCommand>();
	    /// <summary>
	    /// Created stopped and only ever given a single due time, so every report has to be
	    /// rescheduled explicitly. Locking on this object keeps Change and Dispose from
	    /// overlapping.
	    /// </summary>
	    private readonly Timer _timerForReporting;
        /// <summary>
        /// Set when the first authentication result arrives and never reset by this class. It turns
        /// on the infinite failover loop and the growing failover delay.
        /// </summary>
        private volatile bool _isLoggedIn;
        /// <summary>
        /// Once LogoutAsync sets this, no further timer scheduling or activity reports take place.
        /// </summary>
        private volatile bool _isLoggingOut;
        private FailoverUrlList _urlList; // thread-safe
        private readonly object _authResultSyncLock = new object();
        /// <summary>
        /// Null until authentication succeeds, and cleared again when the service answers
        /// NotAuthenticated or AlreadyLoggedIn. Writes happen under _authResultSyncLock.
        /// </summary>
        private AuthenticationResult _authenticateResult; // thread-safe
        private readonly Random _rand = new Random();
        /// <summary>
        /// Counts consecutive failed calls made while logged in. It is capped at 9 and reset by
        /// ReportSucessfulCall.
        /// </summary>
        private int _errorAttemptsCallsCount;
        #endregion
        #endregion

        #region Public
        #region Constructor
		/// <summary>
		/// Initializes a new instance of the <see cref="AuthServiceWrapperImpl"/> class.
		/// </summary>
        /// <param name="urlList">Array of URLs of Web-service.</param>
      public AuthServiceWrapperImpl(string[] urlList)
		{
            // An empty list leaves _urlList null until SetAuthServiceUrls is called, and a null
            // array throws NullReferenceException here.
            if (urlList.Length > 0)
            {
                SetAuthServiceUrls(urlList);
            }
            // With infinite due time and period, the timer does not fire until
            // startTimerForReporting schedules it.
            _timerForReporting = new Timer(processTimerCallback, null, Timeout.Infinite, Timeout.Infinite);
		}
        #endregion
        
        #region Methods

        #region Asynchronous methods

        /// <summary>
        /// Gets the version of the server.
        /// </summary>
        /// <param name="callback">The callback to be called after receiving result.</param>
        public void GetVersion(VersionCallback callback)
        {
            performCommand(new GetVersionCommand(INITIAL_VERSION, callback, this), SYNCHRONOUSLY);
        }


	    /// <summary>
        /// Sets the authentication service URLs.
        /// </summary>
		public void SetAuthServiceUrls(ICollection<string> urls)
		{
		    // Replaces the failover list as a whole rather than editing the existing one.
		    _urlList = new FailoverUrlList(urls);
		}
        #endregion
		#endregion

        #region Synchronous methods

        /// <summary>
        /// Authenticates, synchronously, with only a primary Gateway trader ID and trader name.
        /// </summary>
        /// <param name="gwTraderId">The gateway trader ID of the user.</param>
        /// <param name="gwTraderName">The GW login name of the user.</param>
        /// <param name="password">The GW password of the user.</param>
        /// <param name="gwLocationName">The name of a Gateway location to use to determine the most appropriate Gateway to
        /// the user if the primary Gateway is not available.</param>
        /// <param name="callback">The callback to be called after receiving result.</param>
		public void Authenticate(int gwTraderId, string gwTraderName, string password, string gwLocationName,
            AuthenticateCallback callback)
		{
            // The password is hashed from its UTF-8 bytes before the other arguments are checked,
            // so a null password throws here first. Only the hash is passed to the command.
            byte[] hash = _hashProvider.ComputeHash(Encoding.UTF8.GetBytes(password));
            checkAuthParams(gwTraderName, gwLocationName, callback);

            // The client info XML is read at call time and sent along with the command.
            performCommand(new AuthenticateCommand(gwTraderId, gwTraderName, hash, gwLocationName, callback,
                this, AuthenticationContext.GetClientInfoXml()), SYNCHRONOUSLY);
		}

        /// <summary>
        /// Re-authenticates after loosing of connection.
        /// </summary>
        /// <param name="gwTraderId">The gateway trader ID of the user.</param>
        /// <param name="gwTraderName">The GW login name of the user.</param>
        /// <param name="gwLocationName">The name of a Gateway location to use to determine the most appropriate Gateway to
        /// the user if the primary Gateway is not available.</param>
        /// <param name="previousROMNumber">ROM number of the client what had appeared before loosing of connection.</param>
        /// <param name="suppressException">if set to <c>true</c> [suppress exception].</param>
        /// <param name="callback">The callback to be called after receiving result.</param>
        public void Reauthenticate(int gwTraderId, string gwTraderName, string gwLocationName, uint previousROMNumber, bool suppressException, AuthenticateCallback callback)
        {
            reauthenticate(gwTraderId, gwTraderName, gwLocationName, previousROMNumber, suppressException, callback, SYNCHRONOUSLY);
        }

        /// <summary>
        /// Balances the client after unsecure reconnection.
        /// </summary>
        /// <param name="clientROMNumber">ROM number of the client.</param>
        /// <param name="sessionInfo">The session info from Gateway ack message.</param>
        /// <param name="serviceTypeFlags">The service type flags from Gateway ack message.</param>
        /// <param name="changeLocation">indicates whether a new primary gateway should be computed.</param>
        /// <param name="suppressException">if set to <c>true</c> [suppress exception].</param>
        /// <param name="callback">The callback which will be called after receiving result.</param>
        public void BalanceClient(uint clientROMNumber, byte[] sessionInfo, ServiceTypes serviceTypeFlags, bool changeLocation, bool suppressException,
            BalancingCallback callback)
        {
            balanceClient(clientROMNumber, sessionInfo, serviceTypeFlags, changeLocation, suppressException, callback, SYNCHRONOUSLY);
        }
	    #endregion

        #region Asynchronous method
        /// <summary>
        /// Re-authenticates asynchronously after loosing of connection.
        /// </summary>
        /// <param name="gwTraderId">The gateway trader ID of the user.</param>
        /// <param name="gwTraderName">The GW login name of the user.</param>
        /// <param name="gwLocationName">The name of a Gateway location to use to determine the most appropriate Gateway to
        /// the user if the primary Gateway is not available.</param>
        /// <param name="previousROMNumber">ROM number of the client what had appeared before loosing of connection.</param>
        /// <param name="suppressException">if set to <c>true</c> [suppress exception].</param>
        /// <param name="callback">The callback to be called after receiving result.</param>
        public void ReauthenticateAsync(int gwTraderId, string gwTraderName, string gwLocationName, uint previousROMNumber, bool suppressException, AuthenticateCallback callback)
        {
            reauthenticate(gwTraderId, gwTraderName, gwLocationName, previousROMNumber, suppressException, callback, ASYNCHRONOUSLY);
        }

        /// <summary>
        /// Balances the client after unsecure reconnection.
        /// </summary>
        /// <param name="clientROMNumber">ROM number of the client.</param>
        /// <param name="sessionInfo">The session info from Gateway ack message.</param>
        /// <param name="serviceTypeFlags">The service type flags from Gateway ack message.</param>
        /// <param name="changeLocation">indicates whether a new primary gateway should be computed.</param>
        /// <param name="suppressException">if set to <c>true</c> [suppress exception].</param>
        /// <param name="callback">The callback which will be called after receiving result.</param>
        public void BalanceClientAsync(uint clientROMNumber, byte[] sessionInfo, QUAREVIA.Trader.DataAccess.AuthServiceWebReference.ServiceTypes serviceTypeFlags, bool changeLocation, bool suppressException,
         BalancingCallback callback)
        {
            balanceClient(clientROMNumber, sessionInfo, serviceTypeFlags, changeLocation, suppressException, callback, ASYNCHRONOUSLY);
        }
	    #endregion

        /// <summary>
        /// Logouts asynchronously.
        /// </summary>
        /// <param name="clientROMNumber">ROM number of the client, which is logging out.</param>
        /// <param name="sessionInfo">Session info (which was received at the the moment of authentication).</param>        
        public void LogoutAsync(uint clientROMNumber, byte[] sessionInfo)
        {
            if (sessionInfo == null)
            {
                throw new ArgumentNullException("sessionInfo");
            }

            // Set before anything else, so a timer callback or validation that arrives during
            // logout neither reports activity nor restarts the timer.
            _isLoggingOut = true;
            // Locks on the timer, as startTimerForReporting does, so Dispose cannot interleave
            // with a Change call already in progress.
            lock (_timerForReporting)
            {
                _timerForReporting.Dispose();
            }

            // Commands are copied out under the lock and cancelled outside it. A completion
            // removes its entry under the same lock, and iterating a copy keeps those removals
            // from disturbing the loop.
            IAsyncCommand[] commandList = null;
            lock (((ICollection)_authServiceCommands).SyncRoot)
            {
                if (_authServiceCommands.Count > 0)
                {
                    commandList = new IAsyncCommand[_authServiceCommands.Values.Count];
                    _authServiceCommands.Values.CopyTo(commandList, 0);
                }
            }
            if (commandList != null)
            {
                foreach (IAsyncCommand command in commandList)
                {
                    command.CancelAsync();
                }
            }

            // The logout command bypasses performCommand, so it is neither tracked nor cancelled
            // like the other commands.
            new LogoutCommand(clientROMNumber, sessionInfo, this).ExecuteAsync();
        }

        #endregion
        #region Events
        private EventHandler _notAuthenticated;
        public event EventHandler NotAuthenticated
        {
            // The synchronized accessors lock the instance while combining or removing handlers.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _notAuthenticated = (EventHandler)Delegate.Combine(_notAuthenticated, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _notAuthenticated = (EventHandler)Delegate.Remove(_notAuthenticated, value);
            }
        } 
        #endregion
        #region IProxyExecutionStrategy implementation
        /// <summary>
        /// Returns _isLoggedIn, so the infinite failover loop applies only after an authentication
        /// result has been received.
        /// </summary>
        bool IProxyExecutionStrategy.UseInfinitFailoverLoop
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return _isLoggedIn;
            }
        }

        string IProxyExecutionStrategy.CurrentUrl
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return RenewConnection.GetComponent().Url;
            }
            [System.Diagnostics.DebuggerStepThrough]
            set
            {
                RenewConnection.GetComponent().Url = value;
            }
        }

        /// <summary>
        /// Certificate validators are refreshed before the proxy rediscovers its endpoint.
        /// </summary>
        void IProxyExecutionStrategy.RenewConnection()
        {
            CertificateValidatorsWrapper.UpdateCertificateValidators();
            RenewConnection.GetComponent().Discover();
        }

        void IProxyExecutionStrategy.ReportSucessfulCall()
        {
            // Clearing the counter restarts the growing delay from a multiplier of 1 after the
            // next failure.
            _errorAttemptsCallsCount = 0;
        }

        /// <summary>
        /// Before login the multiplier is always 1. After login each failure raises it: if the
        /// counter is 2 it becomes 3, and random.Next(1, 30) returns 1 to 29, giving 3 to 87.
        /// Because the cap of 9 is applied after the value is read, the multiplier can reach 10,
        /// for at most 290.
        /// </summary>
        int IProxyExecutionStrategy.GetFailoverInterval(Random random)
        {
            const int maxValidCount = 9;
            
            int faultResult = 1;
            if (_isLoggedIn)
            {
                _errorAttemptsCallsCount++;
                faultResult = _errorAttemptsCallsCount;
                _errorAttemptsCallsCount = Math.Min(_errorAttemptsCallsCount, maxValidCount);
            }

            int minValue = MIN_REQUESTING_INTERVAL_IN_SECONDS;
            // the interval grows with the number of failed calls if we are logged in
            int maxValue = MAX_REQUESTING_INTERVAL_IN_SECONDS;
            return faultResult * random.Next(minValue, maxValue);
        }

        FailoverUrlList IProxyExecutionStrategy.Urls
        {
            get
            {
                return _urlList;
            }
        }
	    #endregion
        #region IAuthServiceProxyHolder implementation
        IProxyExecutionStrategy IAuthServiceProxyHolder.ProxyExecutionStrategy
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return this;
            }   
        }

        /// <summary>
        /// Marks the client as logged in, stores the result under the lock and schedules the first
        /// activity report.
        /// </summary>
        void IAuthServiceProxyHolder.ProcessNewAuthenticationResult(AuthenticationResult authResult)
        {
            _isLoggedIn = true;

            lock (_authResultSyncLock)
            {
                _authenticateResult = authResult;
            }
            startTimerForReporting();
        }

        /// <summary>
        /// Returns false for NotAuthenticated and AlreadyLoggedIn, and true for any other status,
        /// including null. The stored result is cleared and NotAuthenticated is raised only while a
        /// result is held, so a repeated failure status notifies just once.
        /// </summary>
        bool IAuthServiceProxyHolder.CheckNotAuthenticatedState(RequestStatus? requestStatus)
        {
	        if (_authenticateResult != null &&
                (requestStatus == RequestStatus.NotAuthenticated ||
                requestStatus == RequestStatus.AlreadyLoggedIn))
	        {
	            lock (_authResultSyncLock)
	            {
	                _authenticateResult = null;
	            }
	            onNotAuthenticated();
	        }
	        return requestStatus != RequestStatus.NotAuthenticated &&
	               requestStatus != RequestStatus.AlreadyLoggedIn;
        }

        void IAuthServiceProxyHolder.ProcessReportingRequestStatus(RequestStatus requestStatus)
        {
            // do not notify not authenticated state twice		        
            if (((IAuthServiceProxyHolder)this).CheckNotAuthenticatedState(requestStatus))
            {
                // Because the timer is one-shot, a successful validation is what schedules the
                // next report; any other status leaves the timer stopped.
                if (requestStatus == RequestStatus.ValidationSucceded)
                {
                    startTimerForReporting();
                }
            }
        }
        #endregion

        #region Private methods
        private void balanceClient(uint clientROMNumber, byte[] sessionInfo, QUAREVIA.Trader.DataAccess.AuthServiceWebReference.ServiceTypes serviceTypeFlags,bool changeLocation,bool suppressException, BalancingCallback callback, bool async)
	        {
	            // Arguments are checked before a command is created, so invalid input throws on
	            // the caller's thread and nothing is registered.
	            checkBalanceParams(sessionInfo, callback);
	
	            performCommand(new BalanceClientCommand(clientROMNumber, sessionInfo, serviceTypeFlags,changeLocation,suppressException,callback, this), async);
	        }

        private void reauthenticate(int gwTraderId, string gwTraderName, string gwLocationName, uint previousROMNumber, bool suppressException, QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.AuthService.AuthenticateCallback callback, bool async)
        {
            checkAuthParams(gwTraderName, gwLocationName, callback);

            performCommand(new ReauthenticateCommand(gwTraderId, gwTraderName, gwLocationName, previousROMNumber, suppressException, callback, this, AuthenticationContext.GetClientInfoXml()), async);
        }

        private void onNotAuthenticated()
	    {
            // The delegate is copied first, so an unsubscribe between the null check and the call
            // cannot leave a null. Handlers are invoked through Synchronizer.Context.Send rather
            // than called directly.
            var handler = _notAuthenticated;
	        if (handler == null) return;
            Synchronizer.Context.Send(state => handler(this, EventArgs.Empty), null);            
        }

        private void processCommandCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs args)
        {
            // Expects args.UserState to equal the CommandId used as the key in performCommand; the
            // indexer throws KeyNotFoundException if the entry is missing.
            lock (((ICollection)_authServiceCommands).SyncRoot)
            {
                _authServiceCommands[args.UserState].Completed -= processCommandCompleted;
                _authServiceCommands.Remove(args.UserState);
            }
        }

        private void reportClientActivity()
        {
            // A quick check outside the lock that is repeated inside it, because the result may be
            // cleared between the two.
            if (_authenticateResult == null || _isLoggingOut)
            {
                return;
            }
            uint romNumber;
            byte[] sessionInfo;
            lock (_authResultSyncLock)
            {
                if (_authenticateResult == null)
                {
                    return;
                }
                romNumber = _authenticateResult.Token.ClientRomNumber;
                // The session bytes are copied under the lock, so the command keeps its own array
                // even if the result is replaced or cleared afterwards.
                sessionInfo = new byte[_authenticateResult.Token.SessionInfo.Length];
                _authenticateResult.Token.SessionInfo.CopyTo(sessionInfo, 0);
            }
            // Runs synchronously on the timer's thread. The timer is restarted only through
            // ProcessReportingRequestStatus or a new authentication result.
            performCommand(new ReportClientActivityCommand(romNumber, sessionInfo, this), SYNCHRONOUSLY);
        }

        private void processTimerCallback(object sender)
	    {
            reportClientActivity();
        }

        private void startTimerForReporting()
        {
            if (_isLoggingOut)
            {
                return;
            }

		   lock (_timerForReporting)
		   {
               // Next excludes its upper bound, hence the +1, so the delay is a whole number of
               // minutes from 14 to 20.
               TimeSpan interval = TimeSpan.FromMinutes(_rand.Next(
                        MIN_REPORTING_INTERVAL_IN_MINUTES,
                        MAX_REPORTING_INTERVAL_IN_MINUTES + 1));
               // A period of Infinite keeps the timer one-shot.
               _timerForReporting.Change((int)interval.TotalMilliseconds, Timeout.Infinite);
		   }
	    }

        /// <summary>
        /// The check for <see cref="Authenticate(int, string, string, string, QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.AuthService.AuthenticateCallback)"/> method parameters
        /// </summary>
        /// <param name="gwTraderName">The gateway trader name of the user</param>
        /// <param name="gwLocationName">The name of a Gateway location to use to determine the most appropriate Gateway to
        /// the user if the primary Gateway is not available.</param>
	   private static void checkAuthParams(string gwTraderName, string gwLocationName, MulticastDelegate callback)
	   {
            // An empty trader name is rejected, but an empty location name passes; only null is
            // refused for the location.
            if (String.IsNullOrEmpty(gwTraderName)) throw new ArgumentException("Could not be null or empty!", "gwTraderName");
            if (gwLocationName == null) throw new ArgumentNullException("gwLocationName");
            checkCallback(callback);
        }

        /// <summary>
        /// The check for <see cref="BalanceClient(uint, byte[], ServiceTypes, bool, bool, QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.AuthService.BalancingCallback)"/> method parameters
        /// </summary>
        /// <param name="sessionInfo">The session info from Gateway login ack message</param>
	   private static void checkBalanceParams(byte[] sessionInfo, MulticastDelegate callback)
	   {
            if (sessionInfo == null) throw new ArgumentNullException("sessionInfo");
            checkCallback(callback);
	   }

        /// <summary>
        /// The check who method call back is not a null
        /// </summary>
        /// <param name="callback">Call back for async commands</param>
        private static void checkCallback(MulticastDelegate callback)
        {
            if ( callback == null)
                throw new ArgumentNullException("callback");
        }

        private void performCommand(IAsyncCommand command, bool async)
        {
            // The handler is attached before the command is registered and run, so a command that
            // completes inside Execute still removes its entry. A repeated CommandId overwrites
            // the earlier entry.
            command.Completed += processCommandCompleted;
            lock (((ICollection)_authServiceCommands).SyncRoot)
            {
                _authServiceCommands[command.CommandId] = command;
            }

            if (async)
            {
                command.ExecuteAsync();
            }
            else
            {
                command.Execute();
            }
        }
	    #endregion
	}
}
