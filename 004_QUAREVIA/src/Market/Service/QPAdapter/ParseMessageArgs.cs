/*
 * Carries the parse context for one message. The packet header, the reader positioned in the
 * packet, and the list that parsed objects are added to are all fixed at construction. The message
 * type, subtype and length are set only by code inside this assembly as each message is parsed.
 */
namespace QUAREVIA.Market.Service.QPAdapter
{
    using System.Collections;

    using QUAREVIA.Market.Service.QPAdapterContract;
    using QUAREVIA.Market.Service.QPAdapterContract.Messages;

    internal class ParseMessageArgs : IParseMessageArgs
    {
        private readonly IPacketHeader _packetHeader;
        private readonly IMessageReader _messageReader;
        private readonly ArrayList _parsedObjectList;
        private QUAREVIA2005MsgType _messageType;
        private int _msgSubType;
        private int _messageLength;

        /// <summary>
        /// Stores the given references as they are, so results added during parsing land in the
        /// caller's list. No argument is checked for null.
        /// </summary>
        public ParseMessageArgs(IPacketHeader packetHeader, IMessageReader messageReader, ArrayList parsedObjectList)
        {
            _packetHeader = packetHeader;
            _messageReader = messageReader;
            _parsedObjectList = parsedObjectList;
        }

        public IPacketHeader PacketHeader
        {
            get { return _packetHeader; }
        }
        
        public IMessageReader MessageReader
        {
            get { return _messageReader; }
        }

        public ArrayList ParsedObjectList
        {
            get { return _parsedObjectList; }
        }

        public QUAREVIA2005MsgType MessageType
        {
            get { return _messageType; }
            internal set { _messageType = value; }
        }

        public int MsgSubType
        {
            get { return _msgSubType; }
            internal set { _msgSubType = value; }
        }

        public int MessageLength
        {
            get { return _messageLength; }
            internal set { _messageLength = value; }
        }
    }
}
