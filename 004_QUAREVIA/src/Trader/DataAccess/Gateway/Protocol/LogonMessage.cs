using System;
using System.Globalization;
using QUAREVIA.Trader.Brand;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.EventArgs;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.UEName;
using QUAREVIA.Trader.DataAccess.Utility;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol
{
    /// <summary>
    /// The first request on a connection; it carries the credentials, the client identity and the
    /// set of environment change subscriptions.
    /// </summary>
    public sealed class LogonMessage : GatewayRequestMessage
    {
        private readonly GatewayLogOn _rawMessage;

        /// <summary>
        /// It is QUAREVIA_Trader which is used (flag Logon), minus maintenance support
        /// </summary>
        private const GatewayLogOn.ClientTypes CLIENT_TYPE = GatewayLogOn.ClientTypes.CQGT;

        /// <summary>
        /// Method creates client version string with own components separated by dots.
        /// </summary>
        /// <returns> The version string. </returns>
        private static string createClientInfo()
        {
            // The result is the client version, UI culture and UE name letter joined with dots, in
            // that order, and it is sent as ClientVersion.
            return string.Format("{0}.{1}.{2}", ConfigurationSettings.ClientVersion,
                                 BrandInfo.UICulture,
                                 ComponentHome<IUENameProvider>.GetComponent().GetUENameLetter());
        }

        /// <summary>
        /// Initializes an instance of <see cref="LogonMessage"/> class.
        /// </summary>
        /// <param name="userName"> The trader name used for authorization. </param>
        /// <param name="password"> The trader password used for authorization. </param>
        /// <param name="oneTimePassword"> One-time password. </param>
        /// <param name="clientId">ClientId received from the auth server.</param>
        public LogonMessage(string userName, string password, string oneTimePassword, string clientId)
        {
            _rawMessage = new GatewayLogOn();

            _rawMessage.Source = new SRCType();
            _rawMessage.ClientType = CLIENT_TYPE;
            _rawMessage.ClientVersion = createClientInfo();
            _rawMessage.Password = password;

            _rawMessage.Source.UserName = userName;
            // A fixed value of "0" is sent here instead of a real id.
            _rawMessage.Source.QuareviaId = "0";

            _rawMessage.Source.ClientId = clientId;

            _rawMessage.GatewayEnvSubscribeTypes = getEnvSubscribeTypesList();

            _rawMessage.PrivateLabelName = BrandInfo.PrivateLabelName;

            // when Trader connects with AutoSubscribe turned on, Gateway have to subscribe
            // connection to all accounts, symbology and allowed instruments
            _rawMessage.AutoSubscribe = GatewayBoolean.True;

            // One-time password (empty, if not used).
            _rawMessage.OneTimePassword = (string.IsNullOrEmpty(oneTimePassword)) ? null : oneTimePassword;
        }

        #region Private members

        /// <summary>
        /// Gets the associated envSubscribeTypeByName for the specified environment change kind.
        /// </summary>
        /// <param name="type"> Environment change kind. </param>
        /// <returns> Associated <see cref="GatewayEnvSubscribeType"/>. </returns>
        private static GatewayEnvSubscribeType getEnvSubscribeTypeByName(EnvironmentChangeType type)
        {
            // The enum name is lowercased with the invariant culture so the result is the same
            // under every UI culture; for example CURRENT_DAY_BALANCE becomes
            // "current_day_balance".
            return new GatewayEnvSubscribeType{ChangeType = type.ToString().ToLower(CultureInfo.InvariantCulture)};
        }

        /// <summary>
        /// Gets an array of associated GatewayEnvSubscribeTypes.
        /// </summary>
        /// <returns> An array of associated GatewayEnvSubscribeType. </returns>
        private static GatewayEnvSubscribeType[] getEnvSubscribeTypesList()
        {
            // Only these change kinds are subscribed at logon; any kind not listed here will not
            // be included.
            return new[]
                       {
                           getEnvSubscribeTypeByName(EnvironmentChangeType.STATEMENT_EVENT),
                           getEnvSubscribeTypeByName(EnvironmentChangeType.CURRENT_DAY_POSITION),
                           getEnvSubscribeTypeByName(EnvironmentChangeType.CURRENT_DAY_BALANCE),
                           getEnvSubscribeTypeByName(EnvironmentChangeType.CURRENT_DAY_STATEMENT),
                           getEnvSubscribeTypeByName(EnvironmentChangeType.CURRENT_DAY_CURRENCY),
                           getEnvSubscribeTypeByName(EnvironmentChangeType.ACCOUNT_AUTHORIZATION),
                           getEnvSubscribeTypeByName(EnvironmentChangeType.STATEMENT_EVENT_EX)
                       };
        }

        #endregion

        /// <summary>
        /// Create the message. Method sets <see cref="GatewayRequestDoc.Id"> SessionId </see> to 0 and
        /// <see cref="GatewayDoc.Item">Item</see> to the logon message and using base class serializes the message to an XML document.
        /// </summary>
        /// <returns> The <see cref="GatewayXmlRoot"> Xml root </see> of gateway logon request. </returns>
        protected override GatewayXmlRoot CreateDoc()
        {
            // The session id is forced to 0 because no session exists yet when logon is sent.
            SessionId = 0;
            ClientToServerItem = _rawMessage;
            return base.CreateDoc();
        }
    }
}
