/*
 * Drives login and logout for the IMS session. The constructor registers processLoginResponse for
 * Response<LoginResponse> messages; Logon then registers a timeout pending call and sends a
 * LoginRequest built from the brand's symbol dialect, the gateway trader ID and the executing
 * assembly's file major and minor version. A response is acted on only while that pending call
 * still exists. A missing result or a nonzero error level is reported as a failed login with
 * InstrumentMetadataNotAvailableException, the same path as a timeout.
 */
using System;
using System.Diagnostics;
using System.Reflection;

using QUAREVIA.Framework.Domain.Data.Communication;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Market.Domain.Metadata.Protocol;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.SessionManager;
using QUAREVIA.Trader.DataAccess.SessionManager.Session.LoginModule;


namespace QUAREVIA.Trader.DataAccess.IMS
{
    internal sealed class ImsLoginModule : BaseLoginModule
    {
        public ImsLoginModule(ImsSessionImpl session)
            : base(session)
        {
            _session = session;
            _session.RegisterImsMessageHandler(typeof(Response<LoginResponse>), processLoginResponse);
        }

        #region ILoginModule.IsReconfigurationAllowedOnFailedLogin 

        public override bool IsReconfigurationAllowedOnFailedLogin
        {
            [DebuggerStepThrough]
            get { return true; }
        }

        #endregion

        #region ILoginModule.Logon override

        public override void Logon()
        {
            // Registered before the request is sent so a reply that arrives quickly still finds
            // the entry; after IMS_LOGIN_TIMEOUT_IN_SECONDS (60) processLoginResponseTimeout is
            // scheduled on the synchronizer context.
            PendingCalls.Add(_logonRequestPendingCallsGuid, new Action(processLoginResponseTimeout), Synchronizer.Context, new object[0], IMS_LOGIN_TIMEOUT_IN_SECONDS);

            // Example: a file version 5.12.x.x sends major 5 and minor 12 in the request.
            FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            ISessionManager ctx = ComponentHome<ISessionManager>.GetComponent();
            _session.SendMessage(ctx.MakeRequestMessage(
                new LoginRequest(QUAREVIA.Trader.Brand.BrandInfo.SymbolsDialect, ctx.GatewayTraderId,
                                 versionInfo.FileMajorPart, versionInfo.FileMinorPart)));
        }

        #endregion

        #region ILoginModule.Reset override

        [DebuggerStepThrough]
        public sealed override void Reset()
        {
            PendingCalls.Remove(_logonRequestPendingCallsGuid);
        }
        #endregion

        #region ILoginModule.Logoff override

        public override void Logoff()
        {
            // Cancels any outstanding login timeout before the logout is sent.
            PendingCalls.Remove(_logonRequestPendingCallsGuid);

            var sessionManager = ComponentHome<QUAREVIA.Trader.DataAccess.SessionManager.ISessionManager>.GetComponent();
            QUAREVIA.Trader.DataAccess.AuthServiceWebReference.SecurityToken securityToken =
                sessionManager.AuthResult.Token;
            // ClientRomNumber is cast to int unchecked, so values above int.MaxValue wrap to
            // negative; SessionInfo must hold exactly 16 bytes for the Guid constructor or it
            // throws.
            _session.SendMessage(new LogoutMessage(
                unchecked((int)securityToken.ClientRomNumber),
                new Guid(securityToken.SessionInfo)
            ));

            base.Logoff();
            // Completion is signalled right after the logout message is handed to the session and
            // the base logoff has run, without waiting for a server reply.
            NotifyLogoffCompleted();
        }

        #endregion

        private void processLoginResponseTimeout()
        {
            NotifyLoginFailed(new InstrumentMetadataNotAvailableException());
        }
        private void processLoginResponse(ISerializable message)
        {
            // Ignores responses when no login is pending, for example after Reset or Logoff
            // removed the entry.
            if (!PendingCalls.Contains(_logonRequestPendingCallsGuid))
                return;

            // Removing the entry here makes a duplicate response for the same login fall into the
            // check above.
            PendingCalls.Remove(_logonRequestPendingCallsGuid);

            var msg = (Response<LoginResponse>)message;
            LoginResponse response = msg.ResponseResult;
            // A null result or any nonzero error level takes the same failure path as a timeout.
            if (response == null || response.ErrorLevel != 0)
            {
                processLoginResponseTimeout();
                return;
            }
            // When already logged in this is a re-logon, so the session is told before completion
            // is signalled.
            if (IsLoggedIn)
                _session.NotifyRelogon();
            NotifyLogonCompleted();
        }

        #region private data

        private const int IMS_LOGIN_TIMEOUT_IN_SECONDS = 60;

        private readonly ImsSessionImpl _session;
        private readonly Guid _logonRequestPendingCallsGuid = Guid.NewGuid();
        #endregion
    }
}
