/*
 * Wraps the generated auth service web client and chooses between the older and the extended
 * authentication web methods. On the first Authenticate or ReauthenticateCqgt call after
 * construction or a Url change, it downloads the service WSDL and looks for an AuthenticateCqgtExt
 * operation; the answer is cached in a nullable flag until Url is set again. The remaining calls
 * pass straight through to the web client, packing the ROM number and session bytes into a new
 * SecurityToken where the web method needs one.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Text;
using System.Web.Services.Description;

using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.DataAccess.AuthServiceWebReference;


namespace QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.AuthService
{
    public class AuthServiceProxyImpl : IAuthServiceProxy
    {
        #region IAuthServiceProxy Members

        public string Url
        {
            [DebuggerStepThrough]
            get { return _authService.Url;  }
            [DebuggerStepThrough]
            set {
                _authService.Url = value;
                // Clearing the cached flag makes the next authentication call re-query the WSDL,
                // since the old answer described the previous endpoint.
                _useExtAuthenticationMethods = null;
            }
        }

        #pragma warning disable 1570

        /// <summary>
        /// <para>Authenticates with AuthService.</para>
        /// </summary>
        /// <param name="gwTraderId">Gateway trader ID</param>
        /// <param name="gwTraderName">Gateway trader name</param>
        /// <param name="password">Password</param>
        /// <param name="gwLocationCode">Gateway location code</param>
        /// <param name="clientInfo">ClientInfo which will be stored in scripting</param>
        /// <returns>Authentication result</returns>

        public AuthenticationResult Authenticate(int gwTraderId, string gwTraderName, byte[] password, string gwLocationCode, string clientInfo)
        {
            // The older method takes no client info; the extended one also sends clientInfo.
            if(!useExtAuthenticationMethods)
                return _authService.AuthenticateCqgt(gwTraderId, gwTraderName, gwLocationCode);

            return _authService.AuthenticateCqgtExt(gwTraderId, gwTraderName, gwLocationCode, clientInfo);
        }

        public AuthenticationResult ReauthenticateCqgt(int gwTraderId, string gwTraderName, string gwLocationCode, uint previousRomNumber, string clientInfo)
        {
            // Same choice as Authenticate; the extended method takes clientInfo before
            // previousRomNumber.
            if(!useExtAuthenticationMethods)
                return _authService.ReauthenticateCqgt(gwTraderId, gwTraderName, gwLocationCode, previousRomNumber);
            
            return _authService.ReauthenticateCqgtExt(gwTraderId, gwTraderName, gwLocationCode, clientInfo, previousRomNumber);
        }

        public BalancingResult BalanceClient(uint clientRomNumber, byte[] sessionInfo, ServiceTypes type, bool changeLocation)
        {
            return _authService.BalanceClient(createSecurityToken(clientRomNumber, sessionInfo), type, changeLocation);
        }

        public string GetVersion()
        {
            return _authService.GetVersion();
        }

        public RequestStatus LogOut(uint clientRomNumber, byte[] sessionInfo)
        {
            return _authService.LogOut(createSecurityToken(clientRomNumber, sessionInfo));
        }

        public RequestStatus ReportClientActivity(uint clientRomNumber, byte[] sessionInfo)
        {
            return _authService.ReportClientActivity(createSecurityToken(clientRomNumber, sessionInfo));
        }

        public void Discover()
        {
            _authService.Discover();
        }

        /// <summary>
        /// Builds a new token for each call from the ROM number and the raw session bytes.
        /// </summary>
        private static SecurityToken createSecurityToken(uint clientRomNumber, byte[] sessionInfo)
        {
            return new SecurityToken
                {
                    ClientRomNumber = clientRomNumber,
                    SessionInfo = sessionInfo
                };
        }
        
        #endregion

        
        #region read-only properties
        
        /// <summary>
        /// Lazily computed: the first access probes the service and logs which method set will be
        /// used; later accesses return the cached value without any network traffic.
        /// </summary>
        private bool useExtAuthenticationMethods
        {
            get
            { 
                if(_useExtAuthenticationMethods == null)
                {
                    // The result, including false after a failed probe, stays cached until Url is
                    // set again.
                    _useExtAuthenticationMethods = areExtAuthenticationMethodsAvailable();

                    var logger = ComponentHome<ILogger>.GetComponent();
                    if (logger.IsInfoEnabled)
                        logger.Info(_useExtAuthenticationMethods.Value ? 
                            "ASLU: The new extension authenticate methods (AuthenticateCqgtExt, ReauthenticateCqgtExt) are used for authentication." :
                            "ASLU: The old authenticate methods (AuthenticateCqgt, ReauthenticateCqgt) are used for authentication");
                }

                return _useExtAuthenticationMethods.Value;
            }
        }     

        #endregion


        #region private methods
        
        private bool areExtAuthenticationMethodsAvailable()
        {
            try
            {
                // Keeps the service path and replaces any query string with WSDL to request the
                // service description.
                var serverUrlBuilder = new UriBuilder(Url);
                serverUrlBuilder.Query = "WSDL";

                var webRequest = (HttpWebRequest)WebRequest.Create(serverUrlBuilder.Uri);
                webRequest.ContentType = "text/xml;charset=\"" + Encoding.UTF8.WebName + '\"';
                webRequest.Method = "GET";
                webRequest.Accept = "text/xml";

                // Response and stream are disposed even when the loops below return early.
                using(var response = webRequest.GetResponse())
                using(var stream = response.GetResponseStream())
                {
                    var sd = ServiceDescription.Read(stream);
                    // Scans every operation of every port type; finding AuthenticateCqgtExt in any
                    // of them is enough to choose the extended methods.
                    foreach(PortType portType in sd.PortTypes)
                    {
                        foreach(Operation operation in portType.Operations)
                        {
                            if(operation.Name == "AuthenticateCqgtExt")
                                return true;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // Any failure, such as an unreachable server or a response ServiceDescription
                // cannot read, is logged and falls through to false, so the older methods are
                // used.
                var logger = ComponentHome<ILogger>.GetComponent();
                if(logger.IsErrorEnabled)
                    logger.Error("ASLU: Failed to determine the AuthenticateCqgtExt method availability on " + 
                                 "auth service via WSDL query.", ex);
            }

            // Also reached when the WSDL reads fine but has no AuthenticateCqgtExt operation.
            return false;
        }


        #endregion


        #region private fields
        
        /// <summary>
        /// One web client per proxy instance; Url reads and writes go straight to it.
        /// </summary>
        private readonly QUAREVIA.Trader.DataAccess.AuthServiceWebReference.AuthService _authService = new QUAREVIA.Trader.DataAccess.AuthServiceWebReference.AuthService();

        private bool? _useExtAuthenticationMethods;
        #endregion
    }
}
