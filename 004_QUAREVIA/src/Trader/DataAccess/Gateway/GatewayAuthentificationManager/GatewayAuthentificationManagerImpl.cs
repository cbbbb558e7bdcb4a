/*
 * Keeps at most one provider of each kind, each registration replacing the previous one, and
 * passes each request straight to it. With no provider the request is answered at once: a password
 * change discards its callback, and a one-time password request calls back with null.
 */
using System;

namespace QUAREVIA.Trader.DataAccess.Gateway.GatewayAuthentificationManager
{
    /// <summary>
    /// Hands password change and one-time password requests of the gateway logon to the providers
    /// the application registered; without a provider the request is declined.
    /// </summary>
    internal sealed class GatewayAuthentificationManagerImpl : IGatewayAuthentificationManager
    {
        private IPasswordChangeProvider _passwordChangeProvider;
        private IOneTimePasswordProvider _oneTimePasswordProvider;

        public void RequestPasswordChange(IPasswordChangeCallback passwordChangeCallback)
        {
            // The check runs on every request, so registering a provider later, or registering
            // null, changes how the next request is answered.
            if (_passwordChangeProvider == null)
                passwordChangeCallback.Discard();
            else
                _passwordChangeProvider.RequestPasswordChange(passwordChangeCallback);
        }

        public void RequestOneTimePassword(Action<string> callback)
        {
            // GatewayLoginModule's sendLogon takes this null and sends a LOGON with no one-time
            // password.
            if (_oneTimePasswordProvider == null)
                callback(null);
            else
                _oneTimePasswordProvider.RequestPassword(callback);
        }

        public void RegisterProvider(IPasswordChangeProvider passwordChangeProvider)
        {
            _passwordChangeProvider = passwordChangeProvider;
        }

        public void RegisterProvider(IOneTimePasswordProvider oneTimePasswordProvider)
        {
            _oneTimePasswordProvider = oneTimePasswordProvider;
        }
    }
}
