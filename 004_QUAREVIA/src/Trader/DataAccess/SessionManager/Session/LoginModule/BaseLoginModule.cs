using System;

namespace QUAREVIA.Trader.DataAccess.SessionManager.Session.LoginModule
{
    /// <summary>
    /// Logs a logical session on to its server once the channel connects and reports the outcome to
    /// the session. A module stays logged in across channel reconnections until it logs off.
    /// </summary>
    internal abstract class BaseLoginModule
    {
        private readonly ILoginModuleOwner _owner;

        protected BaseLoginModule(ILoginModuleOwner owner)
        {
            _owner = owner;
        }

        /// <summary>True from the first completed logon until logoff.</summary>
        public bool IsLoggedIn { get; private set; }

        /// <summary>Whether a failed logon lets the session fail over to another server instead of failing.</summary>
        public virtual bool IsReconfigurationAllowedOnFailedLogin
        {
            get { return IsLoggedIn; }
        }

        /// <summary>Starts the logon; the module reports its outcome with NotifyLogonCompleted or NotifyLoginFailed.</summary>
        public abstract void Logon();

        /// <summary>Drops the pending logon work when the channel is lost.</summary>
        public abstract void Reset();

        public virtual void Logoff()
        {
            IsLoggedIn = false;
        }

        protected ILoginModuleOwner Owner
        {
            get { return _owner; }
        }

        protected void NotifyLogonCompleted()
        {
            IsLoggedIn = true;
            _owner.NotifySessionConnected();
        }

        protected void NotifyLoginFailed(Exception exception)
        {
            _owner.NotifyConnectionFailed(exception);
        }

        protected void NotifyLogoffCompleted()
        {
            IsLoggedIn = false;
            _owner.NotifySessionClosed();
        }
    }
}
