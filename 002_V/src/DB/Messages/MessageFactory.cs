using V.DB.Payload;

namespace V.DB.Messages
{
    public static class MessageFactory
    {
        /// <summary>
        /// Builds the message a frame from the hub stands for. A type outside the subscription
        /// traffic gives a plain Message, which the reader rejects.
        /// </summary>
        public static Message CreateClientMessage(MessageTypes type, int pathId, int subscriptionId, BytePayload payload)
        {
            PayloadMessage message;
            switch (type)
            {
                case MessageTypes.State: message = new State(); break;
                case MessageTypes.Pulse: message = new Pulse(); break;
                case MessageTypes.Request: message = new Request(); break;
                case MessageTypes.Delete: message = new Delete(); break;
                case MessageTypes.SnapshotComplete:
                case MessageTypes.UnsubscribeComplete:
                case MessageTypes.Path:
                    message = new PayloadMessage(type); break;
                default:
                    return new Message(type) { PathId = pathId, SubscriptionId = subscriptionId };
            }
            message.PathId = pathId;
            message.SubscriptionId = subscriptionId;
            message.Payload = payload == null ? null : new FlexPayload(payload);
            return message;
        }
    }
}
