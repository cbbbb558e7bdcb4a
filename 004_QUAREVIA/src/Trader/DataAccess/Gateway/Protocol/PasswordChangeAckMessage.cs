/*
 * Builds the reply to a password change from the gateway's response. On failure it keeps the
 * server text and a localized version of it; on success both stay null. The private MessageFactory
 * is what the transformer registers for this payload type.
 */
using QUAREVIA.Trader.DataAccess.Resources;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol
{
    public sealed class PasswordChangeAckMessage : GatewayResponseMessage
    {
        public readonly bool Success;
        public readonly string FailureMessage;
        public readonly string LocalizableFailureMessage;

        internal static void RegisterFactory(System.Collections.Generic.IDictionary<System.Type, IGatewayResponseMessageFactory> factories)
        {
            new MessageFactory().Register(factories);
        }

        private PasswordChangeAckMessage(GatewayPasswordChangeResponse data)
        {
            Success = data.Success.ToBoolean();
            // The failure fields are filled only when Success is false, so callers should test
            // Success before reading them.
            if (!Success)
            {
                // A null server message becomes an empty string before the localized lookup, so
                // FailureMessage is never null on failure.
                FailureMessage = data.Message ?? string.Empty;
                LocalizableFailureMessage = GatewayMessagesResourceUtility.GetLocalizedMessageForPasswordChangeAckFailureMessage(FailureMessage);
            }
        }

        private class MessageFactory : GatewayResponseMessageFactoryBase<GatewayPasswordChangeResponse>
        {
            protected override GatewayResponseMessage GetMessage(GatewayPasswordChangeResponse data)
            {
                return new PasswordChangeAckMessage(data);
            }
        }
    }
}
