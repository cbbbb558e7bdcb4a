/*
 * Runs the logon and logoff sequence for every logical session the application uses. Logon can
 * first ask the smart-client web service for updates and gateway settings, and then initializes
 * feature enablements. It then authenticates with the auth service and, when balancing flags are
 * set, asks for a balancing result. The server addresses in that result configure the sessions,
 * and after that each registered session is connected. The logon callback fires once the connected
 * sessions match the registered ones, or as soon as any step fails. Logoff disconnects every
 * session, logs out of the auth service, and reports when no session is left connected. Start must
 * run before Logon so that sessions are registered and balancing flags are set.
 */
using System;
using System.Diagnostics;
using QUAREVIA.Trader.Brand;
using QUAREVIA.Trader.Core.Utility;
using System.Collections;
using System.Collections.Generic;
using System.Web.Services.Protocols;
using QUAREVIA.Trader.DataAccess;
using QUAREVIA.Trader.DataAccess.AuthServiceWebReference;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.DataAccess.Network;
using QUAREVIA.Trader.DataAccess.Network.Unicaster;
using QUAREVIA.Trader.DataAccess.Network.Unicaster.Configuration;
using QUAREVIA.Trader.DataAccess.Resources;
using QUAREVIA.Trader.DataAccess.SCWebService;
using QUAREVIA.Trader.DataAccess.SessionManager.FeatureEnablement;
using QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.AuthService;
using QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.SmartClientwebService;
using QUAREVIA.Trader.DataAccess.SessionManager.Session;
using QUAREVIA.Trader.Core.Config;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using System.ComponentModel;

namespace QUAREVIA.Trader.DataAccess.SessionManager
{
    /// <summary>
    /// It's intended to manage all sessions inside the application.
    /// It implements the processes of Authentication, Authorization, Load Balancing and Sessions Redirection.
    /// </summary>
    internal sealed class SessionManagerImpl : ISessionManager, IRunnableComponent
    {

        /// <summary>
        /// Bounds for the random delay before a failed balancing is retried; Random.Next excludes
        /// its upper bound, so the delay passed is 30 to 59.
        /// </summary>
        private const int MIN_REBALANCE_TIMEOUT_IN_SECONDS = 30;
        private const int MAX_REBALANCE_TIMEOUT_IN_SECONDS = 60;

        #region Logon

        /// <summary>
        /// Logons the specified user name.
        /// </summary>
        /// <param name = "userName">Name of the user.</param>
        /// <param name = "password">The password.</param>
        /// <param name = "processLogOnFinished"></param>
        public void Logon(string userName, string password, bool demo, EventHandler <SessionManagerResponseArgs> processLogOnFinished)
        {            
            ILogger logger = ComponentHome<ILogger>.GetComponent();
            // Falls back to a fixed label when no delivery specification component is registered.
            string deliveryName = ComponentHome<IDeliverySpecification>.IsComponentConfigured() ? ComponentHome<IDeliverySpecification>.GetComponent().GetDeliveryName() : "Custom delivery";
            logger.Info("SessionManager is logging on. Delivery name: " + deliveryName);

            // The stored credentials are used again later by Authenticate and SetTraderAcceptance.
            UserName = userName;
            Password = password;
            DemoMode = demo;

            // Without the smart-client web service the update check is skipped; GatewayTraderId
            // and _gwTraderLocation then keep whatever values they already had (0 and empty on a
            // first logon).
            if(ComponentHome<ISCWebService>.IsComponentConfigured() == false)
            {
                logonToAuthenticationService(processLogOnFinished);
                return;
            }

            FileVersionInfo fileVi = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
            // Only the major, minor and build parts of the file version are sent, for example
            // "5.2.1".
            string traderVersion = String.Format("{0}.{1}.{2}", fileVi.FileMajorPart, fileVi.FileMinorPart, fileVi.FileBuildPart);
            // Cleared so that success arguments from an earlier attempt are not reused; it is set
            // again only when the update check leads on to an auth-service logon.
            _result = null;
            
            ComponentHome<ISCWebService>.GetComponent().CheckForUpdate(userName, password, traderVersion, BrandInfo.PrivateLabelId, demo, 
                (result, exception)  => processCheckUpdateResponse(result, exception, processLogOnFinished));
        }

        /// <summary>
        /// Taken from the check-for-update result and passed to Authenticate and
        /// ReauthenticateAsync.
        /// </summary>
        public int GatewayTraderId { get; private set; }


        /// <summary>
        /// Demos the mode.
        /// </summary>
        public bool DemoMode { get; private set; }

        /// <summary>
        /// Gets the user name .
        /// </summary>
        /// <value>User name .</value>
        public string UserName{get; private set;}

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>The password.</value>
        public string Password{get; set;}

        /// <summary>
        /// Gets the authentication result.
        /// </summary>
        /// <value>The authentication result.</value>
        public AuthenticationResult AuthResult
        {
            // Returns the last successful result, which, unlike _lastAuthResult, is not cleared at
            // logoff or after a logon failure.
            get
            {
                return _lastSuccessfulAuthResult;
            }
        }

        public bool IsAuthenticated
        {
            get
            {
                return _loggedInAuthService;
            }
        }

        public bool OneTimePasswordNeeded { get; set; }

        /// <summary>
        /// Current authentication result; it is cleared on logoff and on logon failure, and a null
        /// value stops balancing and reauthentication.
        /// </summary>
        private AuthenticationResult _lastAuthResult;
        private AuthenticationResult _lastSuccessfulAuthResult;
        /// <summary>
        /// Service-type bits collected in Start; zero turns full balancing off.
        /// </summary>
        private ServiceTypes _balancingServiceFlags;
        /// <summary>
        /// False during the first authentication, so balancing runs synchronously and errors fail
        /// the logon; once set, balancing runs asynchronously and errors are suppressed.
        /// </summary>
        private bool _loggedInAuthService;

        public IEnumerable<string> NewsServers { get; private set; }

        /// <summary>
        /// Every registered session; logon is complete when this count equals the connected count.
        /// </summary>
        private readonly Queue<ILogicalSession> _sessions = new Queue<ILogicalSession>();
        /// <summary>
        /// Keyed by SystemName, so a repeated Connected event overwrites the entry instead of
        /// adding one, and sessions that share a name count once.
        /// </summary>
        private readonly Dictionary<string,ILogicalSession> _connectedSessions = new Dictionary<string, ILogicalSession>();

        /// <summary>
        /// Holds one configurable session per service type; registering a second session of the
        /// same type replaces the first.
        /// </summary>
        private readonly IDictionary<ServiceTypes, IConfigurableSession> _configurableSessionsByType = new Dictionary<ServiceTypes, IConfigurableSession>();

        private CheckForUpdateResult _result;

        private string _gwTraderLocation = string.Empty;
        private readonly Random _randomizer = new Random();

        /// <summary>
        /// Hooks the session's events and queues it; a configurable session is also indexed by its
        /// service type so that balancing results can reach it.
        /// </summary>
        private void registerSession(ILogicalSession session)
        {
            if(session == null)
            {
                throw new ArgumentNullException("session");
            }

            IConfigurableSession configurableSession = session as IConfigurableSession;
            if (configurableSession != null)
            {
                _configurableSessionsByType[configurableSession.ServiceType] = configurableSession;
                configurableSession.BalancingRequired += processBalancingRequired;
            }

            session.StateChanged += sessionStateChanged;
            session.ConnectionFailed += processConnectionFailed;

            _sessions.Enqueue(session);
        }

        /// <summary>
        /// Only the Connected and Closed states change the connected set; each change then checks
        /// whether logon or logoff has finished.
        /// </summary>
        private void sessionStateChanged(object sender, StateChangedEventArgs e)
        {
            ILogicalSession session = sender as ILogicalSession;
            if (e == null || session == null)
            {
                return;
            }
            switch (e.State)
            {
                case LogicalSessionStates.Connected:
                    ComponentHome<ILogger>.GetComponent().Debug(string.Format("SessionManager: Session [{0}] is connected. Add to list of connected sessions.", session.SystemName));
                    _connectedSessions[session.SystemName] = session;

                    checkWholeLoginComplete();
                    break;
                case LogicalSessionStates.Closed:
                    ComponentHome<ILogger>.GetComponent().Debug(string.Format("SessionManager: Session [{0}] is closed. Remove from list of connected sessions.", session.SystemName));
                    _connectedSessions.Remove(session.SystemName);

                    checkWholeLogoffComplete();
                    break;
            }
        }

        /// <summary>
        /// A connection failure in any single session ends the whole logon attempt.
        /// </summary>
        private void processConnectionFailed(object sender, ConnectionFailedEventArgs e)
        {
            fireLogonFailed(e.Exception);
        }

        /// <summary>
        /// The callback is cleared after reporting, so a later completion check cannot report the
        /// same logon again. The auth-service token is then logged out and dropped.
        /// </summary>
        private void fireLogonFailed(Exception ex)
        {
            onSessionManagerResponse(_logonCallback, ex);
            _logonCallback = null;

            logoffFromAuthServiceAndClearAuthResult();
        }

        /// <summary>
        /// Example: with three registered sessions, the callback fires when the third one connects.
        /// After that the callback is null, so later reconnects report nothing.
        /// </summary>
        private void checkWholeLoginComplete()
        {
            if (_connectedSessions.Count == _sessions.Count)
            {
                onSessionManagerResponse(_logonCallback, null);
                _logonCallback = null;
            }
        }

        /// <summary>
        /// Also ends the logoff-in-progress state that logonToAuthenticationService checks before
        /// each connect.
        /// </summary>
        private void checkWholeLogoffComplete()
        {
            if (_connectedSessions.Count == 0)
            {
                onSessionManagerResponse(_logoffCallback, null);
                _logoffCallback = null;
                _isLogOutInProgress = false;
            }
        }

        /// <summary>
        /// Posts the callback to Synchronizer.Context instead of calling it on the thread that
        /// raised the event. Success arguments carry _result, and failure arguments carry the
        /// exception.
        /// </summary>
        private void onSessionManagerResponse(EventHandler<SessionManagerResponseArgs> callback, Exception e)
        {
            if (callback != null)
            {
                SessionManagerResponseArgs args = e == null
                    ? new SessionManagerResponseArgs(_result)
                    : new SessionManagerResponseArgs(e);

                Synchronizer.Context.Post(state => callback(this, args), null);
            }
        }

        /// <summary>
        /// Handles three outcomes. A null result passes the exception on. If an agreement or update
        /// is required, the result goes back to the caller without an auth-service logon. Otherwise
        /// the gateway settings are stored and logon continues.
        /// </summary>
        private void processCheckUpdateResponse(CheckForUpdateResult result,
            Exception exception,
            EventHandler<SessionManagerResponseArgs> callback)
        {
            if (result != null)
            {
                GatewayTraderId = result.TraderID;
                _gwTraderLocation = result.Location;

                // Applies the data-feed version from the gateway before any session is connected.
                QUAREVIA.Trader.Core.Config.Configuration.SetDataFeedVersionProvidedByGateway(result.DataFeedVersion);
                ComponentHome<ILogger>.GetComponent().Info("Application is set up to use DataFeedVersion = " + QUAREVIA.Trader.Core.Config.Configuration.DataFeedVersion);

                if (result.AgreementRequired || isApplicationUpdatesRequired(result))
                {
                    // The caller receives the raw result once feature enablements have
                    // initialized, and decides what to do next.
                    ComponentHome<IFeatureEnablementsManager>.GetComponent().
                        Initialize(error => callback(this, error == null ? new SessionManagerResponseArgs(result) : new SessionManagerResponseArgs(error)));
                }
                else
                {
                    _result = result;

                    ComponentHome<ISessionManager>.GetComponent().OneTimePasswordNeeded = result.OneTimePasswordRequired;

                    // A configured override keeps the login server URLs that are already set.
                    if (!QUAREVIA.Trader.Core.Config.Configuration.AuthServiceOverride)
                    {
                        ComponentHome<IAuthServiceWrapper>.GetComponent().SetAuthServiceUrls(result.LoginServers);                        
                    }
                    NewsServers = result.NewsServers;
                    // The auth-service logon starts only after feature enablements have
                    // initialized without error.
                    ComponentHome<IFeatureEnablementsManager>.GetComponent().
                        Initialize(error =>
                        {                            
                            if (error == null)
                            {
                                logonToAuthenticationService(callback);
                            }
                            else
                            {                                
                                callback(this, new SessionManagerResponseArgs(error));
                            }
                        });
                }
            }
            else
            {
                callback(this, new SessionManagerResponseArgs(exception));
            }
        }

        /// <summary>
        /// True while not yet logged in, so balancing errors are suppressed during the first logon.
        /// </summary>
        private bool suppressAuthServiceErrors { get { return !_loggedInAuthService; } }

        /// <summary>
        /// Starts the GetVersion chain and judges success right after the call returns. It returns
        /// true only if _lastAuthResult is non-null by then, that is, if the version and
        /// authentication callbacks have already run, or if a result from an earlier logon is still
        /// held.
        /// </summary>
        private bool doAuthServiceLogon()
        {
            _loggedInAuthService = false;
            ComponentHome<IAuthServiceWrapper>.GetComponent().GetVersion(processAuthServiceVersion);
            _loggedInAuthService = (_lastAuthResult != null);
            return _loggedInAuthService;
        }

        /// <summary>
        /// Fails the logon only while not logged in; after that, errors go on to the caller's later
        /// checks. A false return tells the caller to stop.
        /// </summary>
        private bool checkAndThrowAuthServiceLogonError(Exception error)
        {
            if (_loggedInAuthService == false && error != null)
            {
                fireLogonFailed(error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Copies the delegate before raising it. Handlers receive Cancel set to false, and setting
        /// it to true makes this return false, which stops the result from being processed. With no
        /// error or no handler, this returns true.
        /// </summary>
        private bool checkAndNotifyReauthenticationError(Exception exception)
        {
            Action<CancelEventArgs> handler = _reauthenticationError;
            if (exception != null && handler != null)
            {
                CancelEventArgs eventargs = new CancelEventArgs(false);
                handler(eventargs);
                return !eventargs.Cancel;
            }

            return true;
        }

        /// <summary>
        /// The version itself is not used; a successful reply only triggers Authenticate.
        /// </summary>
        private void processAuthServiceVersion(Version result, Exception exception)
        {
            if (!checkAndThrowAuthServiceLogonError(exception))
            {
                return;
            }

            ComponentHome<IAuthServiceWrapper>.GetComponent().Authenticate(
                GatewayTraderId,
                UserName,
                Password,
                _gwTraderLocation,
                processAuthenticationResult);
        }

        /// <summary>
        /// Used for both first authentication and reauthentication, so the result updates both
        /// stored results before balancing runs again.
        /// </summary>
        private void processAuthenticationResult(AuthenticationResult result, Exception exception)
        {
            if (!checkAndThrowAuthServiceLogonError(exception))
            {
                return;
            }

            if (!checkAndNotifyReauthenticationError(exception))
            {
                return;
            }

            // A null result without an error is logged and ignored; the stored results stay as
            // they were.
            if (result == null)
            {
                ComponentHome<ILogger>.GetComponent()
                    .Warn("AuthenticationResult from last AuthService method call is null. Method results will be ignored.");
                return;
            }

            _lastSuccessfulAuthResult = _lastAuthResult = result;

            // The gateway channel is configured from the new token unless no gateway session is
            // registered or a gateway override is set.
            if(ComponentHome<IGatewaySession>.IsComponentConfigured() && !QUAREVIA.Trader.Core.Config.Configuration.GatewayOverride)
            {
                ComponentHome<IUnicasterFramework>.GetComponent().ConfigureChannel(
                    UnicasterChannels.Gateway,
                    ComponentHome<ISCWebService>.GetComponent().GetGatewayServiceList(),
                    AuthResult.Token.ClientRomNumber,
                    AuthResult.Token.SessionInfo);
            }

            performFullBalancing();
        }

        /// <summary>
        /// Requests servers for every flagged service type at once, with changeLocation false. The
        /// call is asynchronous once logged in and synchronous during first logon.
        /// </summary>
        private void performFullBalancing()
        {
            if (_balancingServiceFlags == 0 || _lastAuthResult == null)
            {
                return;
            }

            if (_loggedInAuthService)
            {
                ComponentHome<IAuthServiceWrapper>.GetComponent()
                    .BalanceClientAsync(_lastAuthResult.Token.ClientRomNumber, _lastAuthResult.Token.SessionInfo,
                        _balancingServiceFlags, false, suppressAuthServiceErrors, processBalancingResult);
            }
            else
            {
                ComponentHome<IAuthServiceWrapper>.GetComponent()
                    .BalanceClient(_lastAuthResult.Token.ClientRomNumber, _lastAuthResult.Token.SessionInfo,
                        _balancingServiceFlags, false, suppressAuthServiceErrors, processBalancingResult);
            }
        }

        /// <summary>
        /// Static key for the single pending rebalance retry, which Logoff also uses to cancel it.
        /// </summary>
        private static readonly Guid _rebalanceCallGuid = Guid.NewGuid();

        /// <summary>
        /// An empty or unavailable result schedules performFullBalancing after a random 30 to 59
        /// delay. The Contains check keeps a second retry from being queued while one is pending.
        /// </summary>
        private void processBalancingResult(BalancingResult result, Exception exception)
        {
            if (!checkAndThrowAuthServiceLogonError(exception))
            {
                return;
            }

            // Short-circuit evaluation means result.Servers is read only when result is non-null.
            if (result == null || result.RequestStatus == RequestStatus.NoAvailableDataServers
                || result.RequestStatus == RequestStatus.NoAvailableMetadataServers || result.Servers.Length == 0)
            {
                if (!PendingCalls.Contains(_rebalanceCallGuid))
                {
                    PendingCalls.Add(_rebalanceCallGuid, new Action(performFullBalancing), Synchronizer.Context,
                                     new object[0],
                                     _randomizer.Next(MIN_REBALANCE_TIMEOUT_IN_SECONDS, MAX_REBALANCE_TIMEOUT_IN_SECONDS));

                }
                return;
            }

            configureSessions(result.Servers);
        }

        /// <summary>
        /// Groups addresses by service type in arrival order. For example, two DataServer entries
        /// and one MetadataServer entry give the DataServer session two addresses and the metadata
        /// session one. Types with no registered session are skipped, and the token comes from the
        /// last successful result.
        /// </summary>
        private void configureSessions(IEnumerable<ServerInfo> servers)
        {
            Dictionary<ServiceTypes, List<string>> serviceInfo = new Dictionary<ServiceTypes, List<string>>();

            foreach (ServerInfo server in servers)
            {
                if (!serviceInfo.ContainsKey(server.ServiceType))
                {
                    serviceInfo[server.ServiceType] = new List<string>();
                }

                serviceInfo[server.ServiceType].Add(server.ExternalAddress);
            }

            foreach (KeyValuePair<ServiceTypes, List<string>> pair in serviceInfo)
            {
                if (pair.Value.Count > 0 && _configurableSessionsByType.ContainsKey(pair.Key))
                {
                    _configurableSessionsByType[pair.Key].Configure(pair.Value, AuthResult.Token);
                }
            }
        }

        /// <summary>
        /// Raised by a session that needs new servers. It is ignored without an auth result or when
        /// its service type is not in the balancing flags, and otherwise it rebalances only that
        /// type.
        /// </summary>
        private void processBalancingRequired(object sender, BalancingRequiredEventArgs args)
        {
            if (_lastAuthResult == null)
            {
                return;
            }

            if ((_balancingServiceFlags & args.ServiceType) == 0)
            {
                return;
            }

            if (_loggedInAuthService)
            {
                ComponentHome<IAuthServiceWrapper>.GetComponent()
                    .BalanceClientAsync(
                        _lastAuthResult.Token.ClientRomNumber,
                        _lastAuthResult.Token.SessionInfo,
                        args.ServiceType,
                        args.ChangeLocation,
                        suppressAuthServiceErrors,
                        processBalancingResult);
            }
            else
            {
                ComponentHome<IAuthServiceWrapper>.GetComponent()
                    .BalanceClient(
                        _lastAuthResult.Token.ClientRomNumber,
                        _lastAuthResult.Token.SessionInfo,
                        args.ServiceType,
                        args.ChangeLocation,
                        suppressAuthServiceErrors,
                        processBalancingResult);                
            }
        }

        /// <summary>
        /// Raised by the auth-service wrapper. When logged in, it reauthenticates with the stored
        /// ROM number and sends the result through processAuthenticationResult. Otherwise it fails
        /// the logon.
        /// </summary>
        private void processNotAuthenticated(object sender, EventArgs args)
        {
            if (_lastAuthResult == null)
            {
                return;
            }

            if (_loggedInAuthService)
            {
                ComponentHome<IAuthServiceWrapper>.GetComponent()
                    .ReauthenticateAsync(GatewayTraderId, UserName, _gwTraderLocation,
                                    _lastAuthResult.Token.ClientRomNumber, suppressAuthServiceErrors,
                                    processAuthenticationResult);
            }
            else
            {
                fireLogonFailed(AuthServiceException.NoROMNumberAvailableError);
                _lastAuthResult = null;
            }
        }

        /// <summary>
        /// Returns false when auto-upgrade is skipped, when there is no delivery specification, or
        /// when gateway upgrades are unsupported. Otherwise an update must be both required and
        /// available.
        /// </summary>
        private static bool isApplicationUpdatesRequired(CheckForUpdateResult results)
        {
            if(QUAREVIA.Trader.Core.Config.Configuration.SkipAutoUpgrade 
                || ComponentHome<IDeliverySpecification>.IsComponentConfigured() == false
                || ComponentHome<IDeliverySpecification>.GetComponent().IsGatewayUpgradeSupported() == false)
            {
                return false;
            }

            return results.UpdateRequired && results.UpdateAvailable;
        }

        /// <summary>
        /// Keeps only one pending callback: the logoff callback is cleared and the logon callback
        /// stored. The sessions are connected only if authentication has already succeeded, and the
        /// loop stops if Logoff starts partway through.
        /// </summary>
        private void logonToAuthenticationService( EventHandler <SessionManagerResponseArgs> callback)
        {
            _logoffCallback = null;
            _logonCallback = callback;

            if(doAuthServiceLogon() == false)
            {
                return;
            }

            foreach (ILogicalSession session in _sessions)
            {
                if(_isLogOutInProgress)
                {
                    break;
                }

                session.Connect();
            }
        }

        /// <summary>
        /// Set by Logoff and cleared only by checkWholeLogoffComplete once every session has
        /// closed.
        /// </summary>
        private bool _isLogOutInProgress;

        #endregion

        #region Authentication Service logoff

        public string ClientId { get; set; }

        #region Web Services Methods

        /// <summary>
        /// Sets the SC web service.
        /// </summary>
        /// <param name="urls">The urls.</param>
        /// <param name="demoUrls">The demo urls.</param>
        public void SetSCWebService(ICollection<string> urls, ICollection<string> demoUrls)
        {
            ComponentHome<ISCWebService>.GetComponent().Configure(urls, demoUrls);
        }

        #endregion

        #region Trader acceptance message

        /// <summary>
        /// Sets the trader acceptance.
        /// </summary>
        /// <param name = "processSetTraderAcceptance">Action to be performed after trader acceptance message processing.</param>
        public void SetTraderAcceptance(Action<SmartClientWebServiceError , Exception> processSetTraderAcceptance)
        {
            // Uses the credentials stored by the last Logon call.
            ComponentHome<ISCWebService>.GetComponent().SetTraderAcceptance(UserName, Password, BrandInfo.PrivateLabelId, processSetTraderAcceptance);
        }

        #endregion

        #region Logoff

        #region Logoff by user

        /// <summary>
        /// Logoffs the specified process log off finished.
        /// </summary>
        /// <param name = "processLogOffFinished">The callback to fire when log off attempt is finished.</param>
        public void Logoff(EventHandler <SessionManagerResponseArgs> processLogOffFinished)
        {
            // Disconnects every session, using a snapshot of the queue, then logs out of the auth
            // service. The callback is stored and checked last. If Disconnect closes sessions
            // synchronously, the final check still reports, and if no session was connected it
            // reports at once.
            _isLogOutInProgress = true;
            // Cancels any pending rebalance retry so that balancing does not restart after logoff.
            PendingCalls.Remove(_rebalanceCallGuid);
            foreach (ILogicalSession session in _sessions.ToArray())
            {
                session.Disconnect();
            }
            LogoffFromAuthService();

            _logoffCallback = processLogOffFinished;
            checkWholeLogoffComplete();
        }

        #endregion

        #region Logoff and Close Channels

        /// <summary>
        /// Logoffs the and close channels.
        /// </summary>
        public void LogoffAndCloseChannels()
        {
            // processLogoff stops the unicaster framework once logoff has been reported.
            Logoff(processLogoff);
        }

        private static void processLogoff(object sender, SessionManagerResponseArgs e)
        {
            ComponentHome<IUnicasterFramework>.GetComponent().Stop();
        }

        #endregion

        #region Logoff from AuthService

        /// <summary>
        /// Logs out asynchronously with the current token and drops it; it does nothing if no token
        /// is held.
        /// </summary>
        private void logoffFromAuthServiceAndClearAuthResult()
        {
            if (_lastAuthResult != null)
            {
                ComponentHome<IAuthServiceWrapper>.GetComponent().LogoutAsync(_lastAuthResult.Token.ClientRomNumber,
                                                                              _lastAuthResult.Token.SessionInfo);
                _lastAuthResult = null;
            }
        }

        /// <summary>
        /// Also clears the logged-in flag, so the next logon starts with synchronous balancing and
        /// suppressed errors.
        /// </summary>
        public void LogoffFromAuthService()
        {
            logoffFromAuthServiceAndClearAuthResult();
            _loggedInAuthService = false;
        }

        #endregion

        #endregion    
        /// <summary>
        /// Each callback fires at most once, because it is set to null after reporting.
        /// </summary>
        private EventHandler<SessionManagerResponseArgs> _logonCallback;
        private EventHandler<SessionManagerResponseArgs> _logoffCallback;

        #endregion

        #region OnReauthentiationError

        /// <summary>
        /// The synchronized accessors lock the instance while handlers are added or removed.
        /// </summary>
        public event Action<CancelEventArgs> OnReauthenticationError
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { _reauthenticationError += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove{ _reauthenticationError -= value;}
        }


        private System.Action<System.ComponentModel.CancelEventArgs> _reauthenticationError;
        #endregion

        /// <summary>
        /// Subscribes to NotAuthenticated and sets a balancing bit for each service without a
        /// configured override. It then registers every session from the factory; this must happen
        /// before Logon connects them.
        /// </summary>
        public void Start()
        {
            ComponentHome<IAuthServiceWrapper>.GetComponent().NotAuthenticated += processNotAuthenticated;
            // Balancing
            if(QUAREVIA.Trader.Core.Config.Configuration.IMSOverride == false)
            {
                _balancingServiceFlags |= ServiceTypes.MetadataServer;
            }
            if (QUAREVIA.Trader.Core.Config.Configuration.DataServerOverride == false)
            {
                _balancingServiceFlags |= ServiceTypes.DataServer;
            }

            foreach (ILogicalSession session in SessionFactory.GetSessionsList())
            {
                registerSession(session);
            }
        }

        /// <summary>
        /// Unhooks every event that Start and registerSession attached, and clears the registered
        /// sessions, the type index and the balancing flags.
        /// </summary>
        public void Stop()
        {
            if (ComponentHome<IAuthServiceWrapper>.GetComponent() != null)
            {
                ComponentHome<IAuthServiceWrapper>.GetComponent().NotAuthenticated -= processNotAuthenticated;
            }

            foreach (ILogicalSession session in _sessions)
            {
                IConfigurableSession configurableSession = session as IConfigurableSession;
                if (configurableSession != null)
                {
                    configurableSession.BalancingRequired -= processBalancingRequired;
                }

                session.StateChanged -= sessionStateChanged;
                session.ConnectionFailed -= processConnectionFailed;
            }
            
            _sessions.Clear();
            _configurableSessionsByType.Clear();
            _balancingServiceFlags = (ServiceTypes) 0;
        }

 
    }

    #region Exceptions

    #region PasswordChangeCanceledOnLogonException

    /// <summary>
    /// Represents a custom exception that is thrown when a user cancels changing a password at logon because of running out of grace logons.
    /// </summary>
    [Serializable]
    public class PasswordChangeCanceledOnLogonException : QUAREVIA.Trader.Core.Exceptions.QUAREVIALocalizableException
    {
        /// <summary>
        /// Initializes a new instance of the PasswordChangeCanceledOnLogonException class.
        /// </summary>
        public PasswordChangeCanceledOnLogonException() : base("PasswordExpirationException.DiscardOnLogon", ResourceUtility.ResourceManager)
        {
        }
    }

    #endregion

    #region PasswordChangeCanceledOnFailoverException

    /// <summary>
    /// Represents a custom exception that is thrown when a user cancels changing a password at failover because of running out of grace logons.
    /// </summary>
    [Serializable]
    public class PasswordChangeCanceledOnFailoverException : QUAREVIA.Trader.Core.Exceptions.QUAREVIALocalizableException
    {
        /// <summary>
        /// Initializes a new instance of the PasswordChangeCanceledOnFailoverException class.
        /// </summary>
        public PasswordChangeCanceledOnFailoverException()
            :base("PasswordExpirationException.DiscardOnFailover",ResourceUtility.ResourceManager)
        {
            
        }
    }

    #endregion

    #region AccountLockedOutException
    /// <summary>
    /// Represents a custom exception that is thrown when user account is locked out.
    /// </summary>
    [Serializable]
    public class AccountLockedOutException : QUAREVIA.Trader.Core.Exceptions.QUAREVIAException
    {
        /// <summary>
        /// Initializes a new instance of the AccountLockedOutException class.
        /// </summary>
        public AccountLockedOutException()
        {
        }
    }
    #endregion

    #region NoAccountsForUserException

    /// <summary>
    /// Represents a custom exception that is thrown when there are no accounts for user.
    /// </summary>
    [Serializable]
    public class NoAccountsForUserException : QUAREVIA.Trader.Core.Exceptions.QUAREVIAException
    {
        /// <summary>
        /// Initializes a new instance of the NoAccountsForUserException class.
        /// </summary>
        public NoAccountsForUserException()
        {
        }
    }

    #endregion

    #region NoSymbolsEnabledForRealtimeException

    /// <summary>
    /// Represents a custom exception that is thrown when there are no available symbols for real time data.
    /// </summary>
    [Serializable]
    public class NoSymbolsEnabledForRealtimeException : QUAREVIA.Trader.Core.Exceptions.QUAREVIAException
    {
        /// <summary>
        /// Initializes a new instance of the NoSymbolsEnabledForRealtimeException class.
        /// </summary>
        public NoSymbolsEnabledForRealtimeException()
        {
        }
    }

    #endregion

    #region NoSymbolsEnabledForTradingException

    /// <summary>
    /// Represents a custom exception that is thrown when there are no available symbols because of locked account.
    /// </summary>
    [Serializable]
    public class NoSymbolsEnabledForTradingException : QUAREVIA.Trader.Core.Exceptions.QUAREVIAException
    {
        /// <summary>
        /// Initializes a new instance of the NoSymbolsEnabledForTradingException class.
        /// </summary>
        public NoSymbolsEnabledForTradingException()
        {
        }
    }

    #endregion

    #region NoTradingInterfacesEnabledException

    /// <summary>
    /// Represents a custom exception that is thrown when there are no available trading interfaces for the user.
    /// </summary>
    [Serializable]
    public class NoTradingInterfacesEnabledException : QUAREVIA.Trader.Core.Exceptions.QUAREVIAException
    {
        /// <summary>
        /// Initializes a new instance of the NoTradingInterfacesEnabledException class.
        /// </summary>
        public NoTradingInterfacesEnabledException()
        {
        }
    }
    #endregion

    #region InstrumentMetadataNotAvailableException

    /// <summary>
    /// The exception that is thrown when metadata for a data instrument is not received.
    /// </summary>
    [Serializable]
    public sealed class InstrumentMetadataNotAvailableException : QUAREVIA.Trader.Core.Exceptions.QUAREVIAException
    {
        /// <summary>
        /// Initializes a new instance of the InstrumentMetadataNotAvailableException class.
        /// </summary>
        public InstrumentMetadataNotAvailableException()
        {
        }
    }

    #endregion

    #region GatewayLogonAckException

    /// <summary>
    /// Represents a custom exception that is thrown when not successful LogonAck message is received from the Gateway.
    /// </summary>
    [Serializable]
    public sealed class GatewayLogonAckException : QUAREVIA.Trader.Core.Exceptions.QUAREVIALocalizableException
    {
        /// <summary>
        /// Initializes a new instance of the GatewayLogonAckException class.
        /// </summary>
    public GatewayLogonAckException(LogonAckMessage message)
                : base(message.FailureMessage, message.LocalizableFailureMessage)
        {
        }
    }

    #endregion

    #region NoLogonAckMessageException
    /// <summary>
    /// Represents a custom exception that is thrown when there is no LogonAck message.
    /// </summary>
    [Serializable]
    public class NoLogonAckMessageException : QUAREVIA.Trader.Core.Exceptions.QUAREVIAException
    {
        /// <summary>
        /// Initializes a new instance of the NoLogonAckMessageException class.
        /// </summary>
        public NoLogonAckMessageException()
        {
        }
    }

    #endregion

    /// <summary>
    /// Carries a message and an optional inner exception, both passed unchanged to the
    /// QUAREVIAException base.
    /// </summary>
    [Serializable]
    public class UnknownChannel : QUAREVIA.Trader.Core.Exceptions.QUAREVIAException
    {
        public UnknownChannel(string message) : base(message)
        {}

        public UnknownChannel(string message, Exception innerException) : base(message, innerException)
        { }
    }

    #endregion
}
