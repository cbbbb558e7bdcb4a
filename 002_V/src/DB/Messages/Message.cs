/*
 * Message types of the subscription protocol. Each subclass fixes its MessageTypes value in the
 * constructor, so a message's kind is read with GetMessageType and never set afterwards. The path
 * id, subscription id and path parts remain settable routing data.
 */
using V.DB.Payload;

namespace V.DB.Messages
{
    public interface IPayloadMessage
    {
        /// <summary>
        /// PathId lets a message refer to a path announced earlier by its id instead of repeating
        /// PathParts.
        /// </summary>
        int PathId { get; }
        int SubscriptionId { get; }
        string[] PathParts { get; }
        FlexPayload Payload { get; }
        MessageTypes GetMessageType();
    }

    public class Message
    {
        /// <summary>
        /// Readonly and set only by the constructor, so a message's kind cannot change once it is
        /// built.
        /// </summary>
        readonly MessageTypes _type;

        public Message(MessageTypes type)
        {
            _type = type;
        }

        public int PathId { get; set; }
        public int SubscriptionId { get; set; }
        public string[] PathParts { get; set; }

        public MessageTypes GetMessageType() => _type;
    }

    /// <summary>
    /// A message of the subscription traffic: data with its payload, or a flag with none.
    /// </summary>
    public class PayloadMessage : Message, IPayloadMessage
    {
        public PayloadMessage(MessageTypes type) : base(type) { }

        public FlexPayload Payload { get; set; }
    }

    public class State : PayloadMessage
    {
        public State() : base(MessageTypes.State) { }
    }

    public class Pulse : PayloadMessage
    {
        public Pulse() : base(MessageTypes.Pulse) { }
    }

    public class Request : PayloadMessage
    {
        public Request() : base(MessageTypes.Request) { }
    }

    public class Delete : PayloadMessage
    {
        public Delete() : base(MessageTypes.Delete) { }
    }
}
