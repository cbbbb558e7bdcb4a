/*
 * A request message that adds the client ROM and a login session token.
 */
namespace QUAREVIA.Framework.Domain.DataContract.Communication
{
    using System;

    /// <summary>
    /// Listing IIdentifiable and ISerializable again adds nothing, because IDialogueMessage already
    /// extends both.
    /// </summary>
    public interface IRequestMessage : IDialogueMessage, IIdentifiable, ISerializable
    {
        int ClientROM { get; }
        Guid LoginSessionToken { get; }
    }
}
