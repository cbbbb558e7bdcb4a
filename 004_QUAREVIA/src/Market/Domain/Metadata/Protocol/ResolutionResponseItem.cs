/*
 * Carries the answer to one ResolutionRequestItem: the original request, the resolved instrument
 * id, the resolution and subscription error levels, response flags, a dialect code and an optional
 * list of further instrument ids. Serialize nests the request as a length-prefixed block, then
 * writes the remaining fields in order, ending with a counted list. Deserialize mirrors that
 * order, and each field after the two error levels falls back to a default when the reader is
 * exhausted. An empty instrument list is held as null.
 */
using System;
using System.Collections.Generic;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Market.Domain.Metadata.Protocol.Enums;

namespace QUAREVIA.Market.Domain.Metadata.Protocol
{
    public class ResolutionResponseItem : ISerializable
    {
        #region Private fields
        private ResolutionRequestItem _requestItem;

        private int _instrumentId;
        private InstrumentResolutionErrorLevel _resolutionErrorLevel;
        private InstrumentSubscriptionErrorLevel _subscriptionErrorLevel;
        private ResolutionResponseFlags _responseFlags;
        private byte _dialectCode;
        /// <summary>
        /// Holds null for an empty or absent list after construction, and Deserialize creates a
        /// list only when the count read is positive.
        /// </summary>
        private IList<int> _instrumentList;
        #endregion

        #region Constructor

        /// <summary>
        /// Shorter form with no subscription error and no response flags.
        /// </summary>
        public ResolutionResponseItem(ResolutionRequestItem requestItem, int instrumentId, InstrumentResolutionErrorLevel resolutionErrorLevel, byte dialectCode, IList<int> instrumentList)
            : this(requestItem, instrumentId, resolutionErrorLevel, InstrumentSubscriptionErrorLevel.None, ResolutionResponseFlags.None, dialectCode, instrumentList)
        {
        }

        /// <summary>
        /// Rejects a null request through VerifyArgumentNotNull; Serialize and Equals both call
        /// methods on it.
        /// </summary>
        public ResolutionResponseItem(ResolutionRequestItem requestItem, int instrumentId, InstrumentResolutionErrorLevel resolutionErrorLevel, InstrumentSubscriptionErrorLevel subscriptionErrorLevel, ResolutionResponseFlags responseFlags, byte dialectCode, IList<int> instrumentList)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(requestItem, "requestItem");
            _requestItem = requestItem;
            _instrumentId = instrumentId;
            _resolutionErrorLevel = resolutionErrorLevel;
            _subscriptionErrorLevel = subscriptionErrorLevel;
            _responseFlags = responseFlags;
            _dialectCode = dialectCode;
            // For example, passing an empty list stores null, so it serializes as count 0 exactly
            // like passing null.
            _instrumentList = (instrumentList == null || instrumentList.Count == 0) ? null : instrumentList;
        }

        public ResolutionResponseItem(byte version, IBitReader protocolObjectReader)
        {
            Deserialize(version, protocolObjectReader);
        }
        #endregion

        #region Properties

        public ResolutionRequestItem RequestItem
        {
            get { return _requestItem; }
        }

        public int InstrumentId
        {
            get { return _instrumentId; }
        }

        public IList<int> InstrumentList
        {
            get { return _instrumentList; }
        }

        public InstrumentResolutionErrorLevel ResolutionErrorLevel
        {
            get { return _resolutionErrorLevel; }
        }

        public InstrumentSubscriptionErrorLevel SubscriptionErrorLevel
        {
            get { return _subscriptionErrorLevel; }
        }

        public ResolutionResponseFlags ResponseFlags
        {
            get { return _responseFlags; }
        }

        public byte DialectCode
        {
            get { return _dialectCode; }
        }
        #endregion

        #region Methods

        public void Deserialize(byte version, IBitReader protocolObjectReader)
        {
            // The request is read from its own counted sub-reader, so its AvailableBits checks for
            // optional trailing fields see only the request's bytes and cannot consume the fields
            // that follow.
            _requestItem = new ResolutionRequestItem(version, protocolObjectReader.GetCountedReader());
            _instrumentId = (int) protocolObjectReader.ReadVarByteLong();
            _resolutionErrorLevel = (InstrumentResolutionErrorLevel)protocolObjectReader.ReadByte();
            _subscriptionErrorLevel = (InstrumentSubscriptionErrorLevel)protocolObjectReader.ReadByte();
            // The flags, the dialect code and the list count are each read only if bits remain,
            // and default to None, 0 and no list.
            _responseFlags = protocolObjectReader.AvailableBits > 0
                ? (ResolutionResponseFlags) (int) protocolObjectReader.ReadVarByteULong()
                : ResolutionResponseFlags.None;
            _dialectCode = protocolObjectReader.AvailableBits > 0 ? protocolObjectReader.ReadByte() : (byte) 0;

            int instrumentListCount = protocolObjectReader.AvailableBits > 0
                ? (int) protocolObjectReader.ReadVarByteLong()
                : 0;
            if (instrumentListCount > 0)
            {
                // Caps the preallocated capacity by the bytes remaining, so a large count in a
                // short stream does not reserve a huge list; for example, a count of 1000 with 40
                // bits left reserves 5 slots.
                int initialCapacity = (int) Math.Min((long) instrumentListCount, (long) protocolObjectReader.AvailableBits / 8);
                _instrumentList = new List<int>(initialCapacity);
                for (int i = 0; i < instrumentListCount; i++)
                {
                    // Each id is read as a variable-length signed number and cast to int.
                    _instrumentList.Add((int)protocolObjectReader.ReadVarByteLong());
                }
            }
        }

        public IBitWriter Serialize(byte version)
        {
            IBitWriter writer = new BitWriter();

            // The request is serialized separately and written with a length prefix, matching the
            // counted reader in Deserialize.
            IBitWriter requestItemWriter = _requestItem.Serialize(version);
            writer.WriteCountedByteArray(requestItemWriter.Bytes);

            writer.WriteVarByteLong(_instrumentId);
            writer.WriteByte((byte)_resolutionErrorLevel);
            writer.WriteByte((byte) _subscriptionErrorLevel);
            writer.WriteVarByteULong((ulong) _responseFlags);
            writer.WriteByte(_dialectCode);
            
            // A null list writes count 0, which Deserialize reads back as no list, so the empty
            // case round-trips.
            if (_instrumentList != null)
            {
                writer.WriteVarByteLong(_instrumentList.Count);
                foreach (int instrumentId in _instrumentList)
                {
                    writer.WriteVarByteLong(instrumentId);
                }
            }
            else
            {
                writer.WriteVarByteLong(0);
            }
            return writer;
        }
        #endregion

        #region Object overrides

        public override string ToString()
        {
            ToStringUtility sb = new ToStringUtility(typeof(ResolutionResponseItem))
                .Append("RequestItem", _requestItem)
                .Append("InstrumentId", _instrumentId)
                .Append("ResolutionErrorLevel", _resolutionErrorLevel)
                .Append("SubscriptionErrorLevel", _subscriptionErrorLevel)
                .Append("ResolutionResponseFlags", _responseFlags)
                .Append("DialectCode", _dialectCode)
                .Append("InstrumentList", _instrumentList);
            return sb.ToString();
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            ResolutionResponseItem item = obj as ResolutionResponseItem;
            if (item == null)
            {
                return false;
            }
            // Compares the nested request first, then each scalar field, then the lists through
            // ArrayUtil.ListEquals, stopping at the first difference.
            if (!_requestItem.Equals(item._requestItem))
            {
                return false;
            }
            if (_instrumentId != item._instrumentId)
            {
                return false;
            }
            if (_resolutionErrorLevel != item._resolutionErrorLevel)
            {
                return false;
            }
            if (_subscriptionErrorLevel != item._subscriptionErrorLevel)
            {
                return false;
            }
            if (_responseFlags != item._responseFlags)
            {
                return false;
            }
            if (_dialectCode != item._dialectCode)
            {
                return false;
            }
            if (!ArrayUtil.ListEquals(_instrumentList, item._instrumentList))
            {
                return false;
            }
            return true;
        }
        #endregion
    }
}
