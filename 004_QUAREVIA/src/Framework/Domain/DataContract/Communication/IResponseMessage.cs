/*
 * A response message from which a response route can be popped as an int.
 */
namespace QUAREVIA.Framework.Domain.DataContract.Communication
{
    public interface IResponseMessage : IDialogueMessage, IIdentifiable, ISerializable
    {
        int PopResponseRoute();
    }
}
