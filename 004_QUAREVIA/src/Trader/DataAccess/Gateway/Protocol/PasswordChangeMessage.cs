using System;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol
{
    /// <summary>
    /// Represents the password changing message.
    /// </summary>
    /// <seealso cref="LogonMessageBase"/>
    /// <seealso cref="GatewayLogonMessage"/>
    /// <seealso cref="GatewayLogonResponseMessage"/>
    internal sealed class PasswordChangeMessage : GatewayRequestMessage
    {
        /// <summary>
        /// Both passwords are limited to 32 characters.
        /// </summary>
        private const int MAX_PASSWORD_LENGTH = 32;

        /// <summary>
        /// Initializes a new instance of <see cref="PasswordChangeMessage"/> class with the specified data.
        /// </summary>
        /// <param name="oldPwd">The old pwd.</param>
        /// <param name="newPwd">The new pwd.</param>
        public PasswordChangeMessage(string oldPwd, string newPwd)
        {
            // A null password throws NullReferenceException here rather than ArgumentException.
            if (oldPwd.Length > MAX_PASSWORD_LENGTH)
            {
                throw new ArgumentException("Old Password must not exceed max length of " + MAX_PASSWORD_LENGTH);
            }
            if (newPwd.Length > MAX_PASSWORD_LENGTH)
            {
                throw new ArgumentException("New Password must not exceed max length of " + MAX_PASSWORD_LENGTH);
            }

            ClientToServerItem = new GatewayPasswordChange
                                     {
                                         NewPassword = newPwd,
                                         OldPassword = oldPwd
                                     };
        }       
    }
}
