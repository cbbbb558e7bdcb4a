/*
 * A keyed, serializable message in a request and response exchange. It carries a message id, its
 * originator, timing fields and a chain of response routes.
 */
namespace QUAREVIA.Framework.Domain.DataContract.Communication
{
    public interface IDialogueMessage : IIdentifiable, ISerializable
    {
        void AddResponseRoute(int clientROM);
        uint MessageId { get; }
        int OriginatorSystemId { get; }
        int[] ResponseChain { get; }
        int ReceiveTimeMs { get; set; }
        int ProcessingTimeMetric { get; set; }
    }
}
