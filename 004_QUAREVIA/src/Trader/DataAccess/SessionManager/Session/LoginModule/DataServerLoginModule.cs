using System;
using QUAREVIA.Trader.DataAccess.DataServer;
using QUAREVIA.Trader.DataAccess.DataServer.Protocol;

namespace QUAREVIA.Trader.DataAccess.SessionManager.Session.LoginModule
{
    /// <summary>
    /// Logs the data server session on: asks for the line time and completes the logon with the
    /// first time stamp the server answers; a request that times out fails the logon.
    /// </summary>
    internal sealed class DataServerLoginModule : BaseLoginModule
    {
        private readonly DataServerSubSession _session;
        private uint _pendingToken;
        private bool _waiting;

        public DataServerLoginModule(DataServerSubSession session)
            : base(session)
        {
            _session = session;
            _session.DataServerMessageReceived += processDataServerMessage;
        }

        public override void Logon()
        {
            _waiting = true;
            _pendingToken = _session.SendLineTimeUpdateRequest();
        }

        public override void Reset()
        {
            _waiting = false;
        }

        public override void Logoff()
        {
            _waiting = false;
            base.Logoff();
            NotifyLogoffCompleted();
        }

        private void processDataServerMessage(object sender, ClientResponseEventArgs<IDataServerData[]> e)
        {
            if (!_waiting)
                return;

            if (e.Exception != null)
            {
                if (e.RequestData != null && e.RequestData.Token == _pendingToken)
                {
                    _waiting = false;
                    NotifyLoginFailed(e.Exception);
                }
                return;
            }

            foreach (var data in e.Data)
            {
                var lineTime = data as LineTimeUpdateResponse;
                if (lineTime == null)
                    continue;

                _waiting = false;
                _session.NotifyFirstTimeStamp(lineTime.TimeStamp);
                NotifyLogonCompleted();
                return;
            }
        }
    }

    /// <summary>
    /// Logs the security buffer session on. The server does not answer the login request, so the
    /// logon completes once the request is sent.
    /// </summary>
    internal sealed class SecBufLoginModule : BaseLoginModule
    {
        private readonly SecBufSubSession _session;

        public SecBufLoginModule(SecBufSubSession session)
            : base(session)
        {
            _session = session;
        }

        public override void Logon()
        {
            bool relogon = IsLoggedIn;
            _session.SendLoginRequest();
            NotifyLogonCompleted();
            if (relogon)
                _session.NotifyNeedResubscribe();
        }

        public override void Reset()
        {
        }

        public override void Logoff()
        {
            base.Logoff();
            NotifyLogoffCompleted();
        }
    }
}
