using System;
using System.Collections.Generic;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Gateway.GatewayAuthentificationManager;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.DataAccess.SessionManager;
using QUAREVIA.Trader.DataAccess.SessionManager.Session.LoginModule;

namespace QUAREVIA.Trader.DataAccess.Gateway
{
    /// <summary>
    /// Logs the gateway session on: sends LOGON (asking for a one-time password first when the
    /// session manager needs one), collects the accounts of the LOGONACK chunks, hands them to the
    /// session's listeners and completes the logon once they report the accounts ready (at once on a
    /// relogin after failover).
    /// </summary>
    internal sealed class GatewayLoginModule : BaseLoginModule
    {
        private const int NULL_SESSION_ID = 0;
        private const int LOGON_TIMEOUT_IN_SECONDS = 60;

        private readonly GatewaySessionImpl _session;
        private readonly ILogger _logger;
        private readonly IGatewayAuthentificationManager _authentificationManager;
        private readonly ISessionManager _sessionManager;
        private readonly Guid _logonTimeoutPendingCallGuid = Guid.NewGuid();
        private readonly List<AccountData> _accounts = new List<AccountData>();

        public GatewayLoginModule(GatewaySessionImpl session, ILogger logger,
            IGatewayAuthentificationManager authentificationManager, ISessionManager sessionManager)
            : base(session)
        {
            _session = session;
            _logger = logger;
            _authentificationManager = authentificationManager;
            _sessionManager = sessionManager;
        }

        /// <summary>A session id is set by an accepted logon; 0 means none.</summary>
        public static bool IsSessionInitialized(int sessionId)
        {
            return sessionId != NULL_SESSION_ID;
        }

        public override void Logon()
        {
            if (IsLoggedIn)
                _session.NotifyReLoginStarted();

            _session.SessionId = NULL_SESSION_ID;
            _accounts.Clear();
            PendingCalls.Add(_logonTimeoutPendingCallGuid, new Action(processLogonTimeout), Synchronizer.Context, new object[0], LOGON_TIMEOUT_IN_SECONDS);

            if (_sessionManager.OneTimePasswordNeeded)
                _authentificationManager.RequestOneTimePassword(sendLogon);
            else
                sendLogon(null);
        }

        public override void Reset()
        {
            PendingCalls.Remove(_logonTimeoutPendingCallGuid);
            _session.SessionId = NULL_SESSION_ID;
            _accounts.Clear();
        }

        public override void Logoff()
        {
            PendingCalls.Remove(_logonTimeoutPendingCallGuid);
            if (!IsSessionInitialized(_session.SessionId))
            {
                base.Logoff();
                NotifyLogoffCompleted();
                return;
            }

            _session.SendLogoffMessage(message =>
            {
                _session.SessionId = NULL_SESSION_ID;
                NotifyLogoffCompleted();
            });
            base.Logoff();
        }

        /// <summary>Completes the logon once the listeners of the accounts have set them up.</summary>
        public void ProceedWithLogon(bool accountsReady)
        {
            if (accountsReady)
                NotifyLogonCompleted();
            else
                NotifyLoginFailed(new NoTradingInterfacesEnabledException());
        }

        private void sendLogon(string oneTimePassword)
        {
            var message = new LogonMessage(_sessionManager.UserName, _sessionManager.Password, oneTimePassword, _sessionManager.ClientId);
            _session.SendLogonMessage(message, processLogonAck);
        }

        private void processLogonAck(GatewayResponseMessage response)
        {
            var ack = (LogonAckMessage)response;
            if (!PendingCalls.Contains(_logonTimeoutPendingCallGuid))
                return;

            if (!ack.Success)
            {
                PendingCalls.Remove(_logonTimeoutPendingCallGuid);
                _logger.Error("Gateway logon refused: " + ack.FailureMessage);
                NotifyLoginFailed(new GatewayLogonAckException(ack));
                return;
            }

            _session.SessionId = ack.SessionId;
            _session.TraderId = ack.TraderId;
            _accounts.AddRange(ack.Accounts);

            if (!ack.IsLastChunk)
                return;

            PendingCalls.Remove(_logonTimeoutPendingCallGuid);
            _session.OnAccountsListReceived(_accounts.ToArray());
            // A relogin after failover is complete once the accounts are handed on: their
            // listeners reconcile them with the session already up.
            if (IsLoggedIn)
                NotifyLogonCompleted();
        }

        private void processLogonTimeout()
        {
            _session.SessionId = NULL_SESSION_ID;
            NotifyLoginFailed(new NoLogonAckMessageException());
        }
    }
}
