using System.Collections;
using QUAREVIA.Market.Service.QPAdapterContract;
using QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Messages;

namespace QUAREVIA.Trader.DataAccess.DataServer.QPAdapter
{
    /// <summary>What a parser gets for one message: the packet header, a reader at the message and a list for its results.</summary>
    public interface IParseMessageArgs
    {
        IPacketHeader PacketHeader { get; }
        IMessageReader MessageReader { get; }
        ArrayList ParsedObjectList { get; }
        QUAREVIA2005MsgType MessageType { get; }
        int MsgSubType { get; }
        int MessageLength { get; }
    }

    public delegate void ParseMessageByType(IParseMessageArgs parseMessageArgs);

    /// <summary>Routes each message type of the data line to the parser registered for it.</summary>
    public interface IQPAdapter
    {
        void RegisterParseMessage(QUAREVIA2005MsgType messageType, ParseMessageByType messageParser);

        /// <summary>Removes every parser the owner registered.</summary>
        void UnregisterParseMessage(object owner);
    }
}
