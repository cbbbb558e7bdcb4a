using QUAREVIA.Trader.DataAccess.Resources;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol
{
    /// <summary>
    /// <para>Gateway message for ForceLogoff</para>
    /// </summary>
    public sealed class ForcedLogoffMessage : GatewayResponseMessage
    {
        private const string DEFAULT_MESSAGE_ID = "ForcedLogoff.DefaultMessage.Text";
        private readonly string _messageText;
        private readonly string _localizedMessage;

        internal static void RegisterFactory(System.Collections.Generic.IDictionary<System.Type, IGatewayResponseMessageFactory> factories)
        {
            new MessageFactory().Register(factories);
        }

        private ForcedLogoffMessage(GatewayForcedLogOff data)
        {
            // A null or empty server text falls back to the resource string with
            // DEFAULT_MESSAGE_ID.
            if (!string.IsNullOrEmpty(data.Message))
            {
                 _messageText =data.Message;
                 _localizedMessage = GatewayMessagesResourceUtility.GetLocalizedMessageForForcedLogoffMessage(_messageText);
            }
            else
            {
                // Message always holds the invariant-culture text and LocalizedMessage the current
                // UI culture's text, so logs stay language-neutral.
                _messageText = ResourceUtility.ResourceManager.GetString(DEFAULT_MESSAGE_ID, System.Globalization.CultureInfo.InvariantCulture);
                _localizedMessage = ResourceUtility.ResourceManager.GetString(DEFAULT_MESSAGE_ID);
            }
        }

        /// <summary>
        /// Returns the logoff message issued by Gateway
        /// </summary>
        public string Message
        {
            get { return _messageText;}
        }

        /// <summary>
        /// If available it returns the local dll's message which is equivalent to the gateway message 
        /// else returns the gateway message itself.
        /// </summary>
        public string LocalizedMessage
        {
            get { return _localizedMessage; }
        }

        private class MessageFactory : GatewayResponseMessageFactoryBase<GatewayForcedLogOff>
        {
            protected override GatewayResponseMessage GetMessage(GatewayForcedLogOff data)
            {
                return new ForcedLogoffMessage(data);
            }
        }
    }
}
