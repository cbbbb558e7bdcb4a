/*
 * Carries the parsing state of one message. The packet header, the reader and the output list are
 * fixed at construction, while the message type, subtype and length are filled in through internal
 * setters. ParsedObjectList returns the same list object given to the constructor, so objects
 * added through it appear in the caller's list.
 */
using System.Collections;
using QUAREVIA.Market.Service.QPAdapterContract;
using QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Messages;

namespace QUAREVIA.Trader.DataAccess.DataServer.QPAdapter
{
    internal class ParseMessageArgs : IParseMessageArgs
    {
        private readonly IPacketHeader _packetHeader;
        private readonly IMessageReader _messageReader;
        private readonly ArrayList _parsedObjectList;
        /// <summary>
        /// These three fields keep their default values (the enum's zero value and 0) until code in
        /// this assembly sets them through the internal setters.
        /// </summary>
        private QUAREVIA2005MsgType _messageType;
        private int _msgSubType;
        private int _messageLength;

        public ParseMessageArgs(IPacketHeader packetHeader, IMessageReader messageReader, ArrayList parsedObjectList)
        {
            _packetHeader = packetHeader;
            _messageReader = messageReader;
            _parsedObjectList = parsedObjectList;
        }

        #region IParseMessageArgs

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
        #endregion

        public QUAREVIA2005MsgType MessageType 
        {
            get
            {
                return _messageType;
            }
            internal set
            {
                _messageType = value;
            }
        }

        public int MsgSubType
        {
            get
            {
                return _msgSubType;
            }
            internal set
            {
                _msgSubType = value;
            }
        }

        public int MessageLength
        {
            get
            {
                return _messageLength;
            }
            internal set
            {
                _messageLength = value;
            }
        }
    }
}
