/*
 * Wraps a serializable payload in an outgoing dialogue message that adds a client id and a login
 * session token to the dialogue header. Serializing writes the header from DialogueBase, then the
 * 32-bit client id, the token as a counted byte array and finally the payload. Reading mirrors
 * this: the base constructor consumes the header, and the payload is rebuilt through TData's
 * (byte, IBitReader) constructor, found once by reflection in the static constructor.
 */
using System;
using System.Reflection;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Framework.Domain.DataContract.Communication;

namespace QUAREVIA.Framework.Domain.Data.Communication
{
    /// <summary>
    /// Generic class used to package outgoing requests.  Inner message is performed and used to make this an outgoing dialogue.
    /// </summary>
    /// <typeparam name="TData">Data being serialized over the wire</typeparam>
    public sealed class Request<TData> : DialogueBase, IRequestMessage where TData : ISerializable
    {
        /// <summary>
        /// Cached once per closed generic type, since the static constructor runs once for each
        /// TData.
        /// </summary>
        private static readonly ConstructorInfo _constructorForDeserialize;
        

        static Request()
        {
            var type = typeof(TData);
            // For interface or abstract TData no constructor is looked up and the field stays
            // null.
            if (type.IsInterface || type.IsAbstract)
                return;
            _constructorForDeserialize = type.GetConstructor(new[] { typeof(byte), typeof(IBitReader) });
            // A concrete TData without that constructor makes the type initializer fail, so the
            // first use of Request<TData> throws a TypeInitializationException wrapping this
            // exception.
            if (_constructorForDeserialize == null)
                throw new InvalidOperationException(string.Format(
                    "Specified message {0} does not have a valid constructor (byte, IBitReader).", typeof(TData)));
        }

        #region fields
        
        private TData _requestData;
        private int _clientROM;
        private Guid _loginSessionToken;
        #endregion fields

        #region constructors
        public Request(int systemId, int clientROM, Guid loginSessionToken, TData requestData)
            : base(systemId)
        {
            initialize(clientROM, loginSessionToken, requestData);
        }

        /// <summary>
        /// Takes originator, message id and response chain from originalRequest instead of issuing
        /// a new message id, so the new request keeps the original's identity and route.
        /// </summary>
        public Request(int clientROM, Guid loginSessionToken, TData requestData, IRequestMessage originalRequest) 
            : base(originalRequest)
        {
            initialize(clientROM, loginSessionToken,requestData);
        }

        /// <summary>
        /// The base constructor reads the dialogue header before this body reads the remaining
        /// fields, matching the order Serialize writes them.
        /// </summary>
        public Request(byte serializationVersion, IBitReader reader) : base(serializationVersion, reader)
        {
            deserialize(serializationVersion, reader);
        }
        #endregion constructors

        /// <summary>
        /// Combines originator and message id, e.g. system 7 and message 42 give "7.42".
        /// </summary>
        public override object GetKey()
        {
            return string.Format("{0}.{1}", OriginatorSystemId, MessageId);
        }
        #region properties
        public int ClientROM
        {
            get
            {
                return _clientROM;
            }
        }

        public Guid LoginSessionToken
        {
            get
            {
                return _loginSessionToken;
            }
        }

        public TData DataToSend
        {
            get
            {
                return _requestData;
            }
            set
            {
                QUAREVIAUtils.VerifyArgumentNotNull(value, "value (DataToSend)");
                _requestData = value;
            }
        }

        #endregion properties


        #region ISerialize methods

        public override IBitWriter Serialize(byte serializationVersion)
        {
            IBitWriter writer = base.Serialize(serializationVersion);
            // The client id uses the LOGIN_SESSION_KEY width, 32 bits.
            writer.WriteUInt((uint)_clientROM, CommunicationWidths.LOGIN_SESSION_KEY);
            // A Guid gives 16 bytes; the count lets the reader take exactly those back.
            writer.WriteCountedByteArray(_loginSessionToken.ToByteArray());
            // The payload goes last; reading hands the same reader to TData's constructor, which
            // continues from this point.
            writer.WriteByteArray(_requestData.Serialize(serializationVersion).Bytes);
            return writer;
        }

        /// <summary>
        /// Reads the dialogue header first and then this class's fields, the same order Serialize
        /// writes them.
        /// </summary>
        public override void Deserialize(byte serializationVersion, IBitReader reader)
        {
            base.Deserialize(serializationVersion, reader);
            deserialize(serializationVersion, reader);
        }
        #endregion ISerialize methods

        
        #region private methods
        private void initialize(int clientROM, Guid loginSessionToken, TData requestData)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(requestData, "requestData");
            _clientROM = clientROM;
            _loginSessionToken = loginSessionToken;
            _requestData = requestData;
        }
        private void deserialize(byte serializationVersion, IBitReader reader)
        {
            _clientROM = (int)reader.ReadUInt(CommunicationWidths.LOGIN_SESSION_KEY);
            _loginSessionToken = new Guid(reader.ReadCountedByteArray());
            try
            {
                // ConstructorInfo.Invoke wraps an exception thrown by the constructor in a
                // TargetInvocationException, which is logged and rethrown with its stack intact.
                _requestData = (TData)_constructorForDeserialize.Invoke(new object[] { serializationVersion, reader });
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error occurred during deserializing message type {0}.", typeof(TData));
                throw;
            }
        }
        #endregion private methods

        #region overrides
        /// <summary>
        /// Base equality covers originator, message id and response chain; beyond that only the
        /// payload is compared, so ClientROM and LoginSessionToken take no part.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!base.Equals(obj))
            {
                return false;
            }
            var otherObject = obj as Request<TData>;
            if (otherObject == null)
            {
                return false;
            }

            if (!Object.Equals(DataToSend, otherObject.DataToSend))
            {
                return false;
            }
            return true;

        }

        public override string ToString()
        {
            return new ToStringUtility(typeof(Request<TData>))
                .AppendBase(base.ToString())
                .Append("ClientROM", _clientROM)
                .Append("LoginSessionToken", _loginSessionToken)
                .Append("InnerData", _requestData)
                .ToString();
        }

        /// <summary>
        /// Every instance gets the same hash code, which stays consistent with Equals whatever it
        /// compares.
        /// </summary>
        public override int GetHashCode()
        {
            return 0;
        }
        #endregion //overrides
    }
}
