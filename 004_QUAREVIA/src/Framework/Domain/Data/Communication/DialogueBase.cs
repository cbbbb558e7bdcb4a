using System;
using System.Collections.Generic;
using System.Threading;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Framework.Domain.DataContract.Communication;
using QUAREVIA.Framework.Domain.DataContract.Exceptions;

namespace QUAREVIA.Framework.Domain.Data.Communication
{
    /// <summary>
    /// Base class for dialogues -- classes that are used in communication with servers.
    /// </summary>
    /// <remarks>
    /// This class is used as a base class for both outgoing request and incoming response dialogues.  For that reason, a dialogue can have a response route (chain of parent system keys) when used for an incoming response dialogue and might not have one otherwise.  GetResponseRoute method is intended for use within response dialogues but will throw an exception if one is not available. 
    /// HasResponseRoute will test for the existence of a response route before calling GetResponseRoute. 
    /// </remarks>
    public abstract class DialogueBase : IDialogueMessage, IIdentifiable
    {
        #region fields
        private int _originatorSystemId;
        private uint _messageId;
        /// <summary>
        /// Shared across all dialogues. Interlocked makes ids unique among threads until the int
        /// wraps; the cast to uint turns a negative value into a large id.
        /// </summary>
        private static int _lastMessageId;
        private readonly Stack<int> _responseChain  = new Stack<int>();
        private int _receiveTimeMs;
        private int _processingTimeMetric;
        #endregion fields

        /// <summary>
        /// Make key for responses from this dialogue.
        /// </summary>
        /// <returns>Key for corresponding responses.</returns>
        public abstract object GetKey();

        #region constructors
        protected DialogueBase(int systemId)
        {
            _originatorSystemId = systemId;
            // The first id issued is 1.
            _messageId = (uint)Interlocked.Increment(ref _lastMessageId);
        }

        /// <summary>
        /// Replies keep the request's originator and message id, so GetKey matches the reply to its
        /// request.
        /// </summary>
        protected DialogueBase(IDialogueMessage originalRequest)
        {
            _originatorSystemId = originalRequest.OriginatorSystemId;
            _messageId = originalRequest.MessageId;

            // Stack.ToArray returns the top first, so pushing from the end of the array rebuilds
            // the same stack with the same top.
            for (int i = originalRequest.ResponseChain.Length - 1; i >= 0; i--)
            {
                _responseChain.Push(originalRequest.ResponseChain[i]);
            }
        }

        public DialogueBase(byte serializationVersion, IBitReader reader)
        {
            deserialize(serializationVersion, reader);
        }
        #endregion  // constructors
        
        #region properties
        public int OriginatorSystemId
        {
            get
            {
                return _originatorSystemId;
            }
            set
            {
                _originatorSystemId = value;
            }
        }

        public uint MessageId
        {
            get
            {
                return _messageId;
            }
        }
        #endregion  // properties

        #region methods

        public int[] ResponseChain
        {
            // The array is ordered top first.
            get { return _responseChain.ToArray(); }
        }

        public int ReceiveTimeMs
        {
            get { return _receiveTimeMs; }
            set { _receiveTimeMs = value; }
        }

        public int ProcessingTimeMetric
        {
            get { return _processingTimeMetric; }
            set { _processingTimeMetric = value; }
        }

        /// <summary>
        /// inverse of GetResponseRoute. 
        /// Needed to read ResponseChain from serialized message version=3. 
        /// </summary>
        public void AddResponseRoute(int clientROM)
        {
            _responseChain.Push(clientROM);
        }

        public int GetResponseRoute()
        {
            if (_responseChain.Count == 0)
            {
                throw new NoResponseRouteException("Trying to access an empty response chain. Message: " + this);
            }
            return _responseChain.Peek();
        }

        public int PopResponseRoute()
        {
            if (_responseChain.Count == 0)
            {
                throw new NoResponseRouteException("Trying to access an empty response chain. Message: " + this);
            }
            return _responseChain.Pop();
        }

        /// <summary>
        /// Performs same function as try/catch block around GetResponseRoute method.
        /// </summary>
        /// <returns>true if a response route is available, false otherwise.</returns>
        public bool HasResponseRoute()
        {
            return _responseChain.Count > 0;
        }
        #endregion  // methods

        #region ISerialize methods

        public virtual void Deserialize(byte serializationVersion, IBitReader reader)
        { 
            deserialize(serializationVersion, reader); 
        }

        public virtual IBitWriter Serialize(byte serializationVersion)
        {
            IBitWriter writer = new BitWriter();
            writer.WriteUInt((uint)_originatorSystemId, CommunicationWidths.ORIGINATOR_SYSTEM_ID);
            switch (serializationVersion)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                    break;
            }
            writer.WriteUInt(_messageId, CommunicationWidths.ORIGINATOR_MESSAGE_ID);

            // The depth is written as a single byte, so a chain deeper than 255 loses its count on
            // the wire.
            writer.WriteByte((byte)_responseChain.Count);
            int[] tmpStorage = _responseChain.ToArray();
            // Writes from the bottom of the stack to the top, so the reader's pushes restore the
            // same top.
            for (int i = _responseChain.Count - 1 ; i >= 0; i--)
            {
                writer.WriteVarByteLong(tmpStorage[i]);
            }

            return writer;
        }
        #endregion ISerialize methods

        #region private methods
        private void deserialize(byte serializationVersion, IBitReader reader)
        {
            // Field order is originator id (32 bits), message id (32 bits), a one-byte chain depth
            // and then the chain entries; it must match Serialize.
            _originatorSystemId = (int)reader.ReadUInt(CommunicationWidths.ORIGINATOR_SYSTEM_ID);
            switch (serializationVersion)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                    break;
            }
            _messageId = reader.ReadUInt(CommunicationWidths.ORIGINATOR_MESSAGE_ID);
            // Pushes onto the existing stack, so deserializing into a dialogue that already has
            // routes adds to them.
            uint responseChainStackDepth = reader.ReadByte();
            while (responseChainStackDepth-- > 0)
            {
                _responseChain.Push((int)reader.ReadVarByteLong());
            }
        }
        #endregion private methods

        #region override base methods
        public override string ToString()
        {
            return new ToStringUtility(typeof(DialogueBase))
                .Append("OriginatorSystemId", _originatorSystemId)
                .Append("MessageId", _messageId)
                .Append("ResponseChain", _responseChain)
                .ToString();
        }

        public override bool Equals(object obj)
        {
            // Compare relevant object properties
            DialogueBase otherObj = obj as DialogueBase;
            // The receive-time and processing-time metrics are not compared.
            if (otherObj == null) return false;
            if (_originatorSystemId != otherObj._originatorSystemId) return false;
            if (_messageId != otherObj._messageId) return false;

            Array responseChainArray = _responseChain.ToArray();
            Array otherObjResponseChainArray = otherObj._responseChain.ToArray();
            if (!ArrayUtil.ArrayEquals(responseChainArray, otherObjResponseChainArray)) return false;
            
            // All compared properties are the same
            return true;
        }
        #endregion override base methods
    }
}
