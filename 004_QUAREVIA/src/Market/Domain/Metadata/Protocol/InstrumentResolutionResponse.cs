using System;
using System.Collections.Generic;

using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.Data.Communication;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Market.Domain.Metadata.Instrument;
using QUAREVIA.Market.Domain.Metadata.Instrument.Enums;
using QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces;
using QUAREVIA.Market.Domain.Metadata.Protocol.Enums;
using QUAREVIA.Market.Domain.Metadata.Sessions;

namespace QUAREVIA.Market.Domain.Metadata.Protocol
	{
	/// <summary>
	/// Serializer class for instrument resolution response.
	/// </summary>
	public sealed class InstrumentResolutionResponse : ISerializable
		{
		/// <summary>
		/// Creates response instance with the specified arguments.
		/// </summary>
		/// <param name="metadata">A <see cref="MetadataContainer"/> instance.</param>
		/// <param name="resolvedInstrumentId">The instrument id.</param>
		/// <param name="errorLevel">The error level.</param>
		/// <param name="request">A <see cref="InstrumentResolutionRequest"/> instance.</param>
		/// <param name="dialectCode">Defines dialect's protocol. Currently are available only two values - 0 (QUAREVIA) and 1 (SPAN). </param>
		/// <param name="instrumentList">The list of instruments defined by the trading hours of the requested instrument.</param>
		/// <exception cref="ArgumentNullException">Thrown if metadata is null and error is 0.</exception>
		public InstrumentResolutionResponse (MetadataContainer metadata, int resolvedInstrumentId, InstrumentResolutionErrorLevel errorLevel, InstrumentResolutionRequest request, byte dialectCode, IList<int> instrumentList) : this (metadata, resolvedInstrumentId, errorLevel, request, InstrumentSubscriptionErrorLevel.None, ResolutionResponseFlags.None, dialectCode, instrumentList)
			{
			}

		/// <summary>
		/// Creates response instance with the specified arguments.
		/// </summary>
		/// <param name="metadata">A <see cref="MetadataContainer"/> instance.</param>
		/// <param name="resolvedInstrumentId">The instrument id.</param>
		/// <param name="errorLevel">The error level</param>
		/// <param name="request">A <see cref="InstrumentResolutionRequest"/> instance.</param>
		/// <param name="subscriptionErrorLevel"> Only used with Futures Options <see cref="InstrumentSubscriptionErrorLevel"/></param>
		/// <param name="responseFlags"> Responce flags.</param>
		/// <param name="dialectCode">Defines dialect's protocol. Currently are available only two values - 0 (QUAREVIA) and 1 (SPAN). </param>
		/// <param name="instrumentList">The list of instruments defined by the trading hours of the requested instrument.</param>
		/// <exception cref="ArgumentNullException">Thrown if metadata is null and error is 0.</exception>
		public InstrumentResolutionResponse (MetadataContainer metadata, int resolvedInstrumentId, InstrumentResolutionErrorLevel errorLevel, InstrumentResolutionRequest request, InstrumentSubscriptionErrorLevel subscriptionErrorLevel, ResolutionResponseFlags responseFlags, byte dialectCode, IList<int> instrumentList)
			{
			// Metadata may be null only together with an error level. A successful response
			// without metadata is rejected.
			if (errorLevel == InstrumentResolutionErrorLevel.None && metadata == null)
				{
				throw new ArgumentNullException ("metadata", "Metadata cannot be null if there is no resolution error.");
				}
			_metadata = metadata;
			_instrumentId = resolvedInstrumentId;
			_errorLevel = errorLevel;
			// The request must not be null, because its symbol is read without a check.
			_proposedSymbol = request.InstrumentSymbol;
			_subscriptionErrorLevel = subscriptionErrorLevel;
			_responseFlags = responseFlags;
			_dialectCode = dialectCode;
			// An empty list is stored as null, so Equals treats an empty list and a missing one
			// the same. This also matches Deserialize, which leaves the list null when the count
			// is 0.
			_instrumentList = (instrumentList == null || instrumentList.Count == 0) ? null : instrumentList;
			}

		/// <summary>
		/// Deserializes message from the protocol format.
		/// </summary>
		/// <param name="version">Protocol version used to serialize the message.</param>
		/// <param name="bitReader">Bit stream reader.</param>
		public InstrumentResolutionResponse (byte version, IBitReader bitReader)
			{
			Deserialize (version, bitReader);
			}

		/// <summary>
		/// A <see cref="MetadataContainer"/> instance with <see cref="InstrumentMetadata"/> instances for all the instruments that correspond to the queried symbol.
		/// </summary>
		public MetadataContainer Metadata
			{
			get { return _metadata; }
			}

		/// <summary>
		/// The resolved instrument id .
		/// </summary>
		public int InstrumentId
			{
			get { return _instrumentId; }
			}

		/// <summary>
		/// The resolved instrument. 
		/// </summary>
		public IInstrumentMetadata Instrument
			{
			get
				{
				// Null when there is no metadata or when InstrumentId is not among its
				// instruments.
				IInstrumentMetadata instrumentMetadata = null;
				if (_metadata != null)
					{
					_metadata.Instruments.TryGetValue (_instrumentId, out instrumentMetadata);
					}
				return instrumentMetadata;
				}
			}

		/// <summary>
		/// Gets the correspondent instrument by the id.
		/// </summary>
		/// <param name="instrumentId">The instrument id.</param> 
		public IInstrumentMetadata GetInstrument (int instrumentId)
			{
			IInstrumentMetadata instrumentMetadata = null;
			if (_metadata != null)
				{
				_metadata.Instruments.TryGetValue (instrumentId, out instrumentMetadata);
				}
			return instrumentMetadata;
			}

		/// <summary>
		/// Error level of the resolution request.
		/// </summary>
		public InstrumentResolutionErrorLevel ErrorLevel
			{
			get { return _errorLevel; }
			}

		/// <summary>
		/// Instrument symbol that the request was resolved on.
		/// </summary>
		public string ProposedSymbol
			{
			get { return _proposedSymbol; }
			}

		/// <summary>
		/// Subscription error level of the resolution request. This field is only used with Options on Futures (<see cref="IInstrumentMetadata.ProductType"/> <c>ProductType.Option</c>)
		/// </summary>
		public InstrumentSubscriptionErrorLevel SubscriptionErrorLevel
			{
			get { return _subscriptionErrorLevel; }
			}

		/// <summary>
		/// Response flags.
		/// </summary>
		public ResolutionResponseFlags ResponseFlags
			{
			get { return _responseFlags; }
			}

		/// <summary>
		/// Defines dialect's protocol. Currently are available only two values - 0 (QUAREVIA) and 1 (SPAN). 
		/// </summary>
		public byte DialectCode
			{
			get { return _dialectCode; }
			}

		/// <summary>
		/// Defines list of instruments defined by the trading hours of the requested instrument.
		/// </summary>
		public IList<int> InstrumentList
			{
			get { return _instrumentList; }
			}

		#region ISerializable Members
		/// <summary>
		/// <see cref="ISerializable.Deserialize"/>
		/// </summary>
		public void Deserialize (byte version, IBitReader protocolObjectReader)
			{
			_errorLevel = (InstrumentResolutionErrorLevel) protocolObjectReader.ReadByte ();
			_subscriptionErrorLevel = (InstrumentSubscriptionErrorLevel) protocolObjectReader.ReadByte ();
			_proposedSymbol = protocolObjectReader.ReadString ();
			// The instrument id, flags, dialect and instrument list follow only when metadata is
			// present. Without metadata those fields keep whatever values the object already held.
			_metadata = null;
			bool hasMetadata = protocolObjectReader.ReadBool ();
			if (hasMetadata)
				{
				// The id travels as an unsigned varint cast from int. A negative id written by
				// Serialize becomes a large ulong and then wraps back through the int cast.
				_instrumentId = (int) protocolObjectReader.ReadVarByteULong ();
				_metadata = new MetadataContainer (version, protocolObjectReader.GetCountedReader ());
				_responseFlags = 0;
				// The flags, dialect and instrument list are optional trailing fields that default
				// to 0 or empty when absent. They must be read in the order Serialize writes them.
				if (protocolObjectReader.AvailableBits > 0)
					{
					_responseFlags = (ResolutionResponseFlags) protocolObjectReader.ReadVarByteULong();
					}

				_dialectCode = 0;
				if (protocolObjectReader.AvailableBits > 0)
					{
					_dialectCode = protocolObjectReader.ReadByte();
					}

				int instrumentCount = 0;
				if (protocolObjectReader.AvailableBits > 0)
					{
					instrumentCount = (int) protocolObjectReader.ReadVarByteLong ();
					}
				// The list is created only for a positive count. A zero or negative count leaves
				// it at its current value, null on a new instance.
				if (instrumentCount > 0)
					{
					_instrumentList = new List<int> ();
					for (int i = 0; i < instrumentCount; i++)
						{
						_instrumentList.Add ((int) protocolObjectReader.ReadVarByteLong ());
						}
					}
				}
			}
		/// <summary>
		/// <see cref="ISerializable.Serialize"/>
		/// </summary>
		public IBitWriter Serialize (byte version)
			{
			IBitWriter bw = new BitWriter ();

			bw.WriteByte ((byte) _errorLevel);
			bw.WriteByte ((byte) _subscriptionErrorLevel);
			bw.WriteString (_proposedSymbol);
			// When metadata is null only the flag false is written after the symbol, so the id,
			// flags, dialect and list are dropped from the wire.
			if (_metadata != null)
				{
				bw.WriteBool (true);
				bw.WriteVarByteULong ((ulong) _instrumentId);
				bw.WriteCountedByteArray (_metadata.Serialize (version).Bytes);
				bw.WriteVarByteULong ((ulong) _responseFlags);
				bw.WriteByte (_dialectCode);

				if (_instrumentList != null)
					{
					bw.WriteVarByteLong (_instrumentList.Count);
					foreach (int i in _instrumentList)
						{
						bw.WriteVarByteLong (i);
						}
					}
				else
					{
					// A count of 0 is written instead of leaving the field out, so the reader
					// always finds the count even with no list.
					bw.WriteVarByteLong (0);
					}
				}
			else
				{
				bw.WriteBool (false);
				}
			return bw;
			}
		#endregion

		/// <summary>
		/// Returns <c><see cref="String"/></c> containing all data from the response
		/// </summary>
		public override string ToString ()
			{
			ToStringUtility helper = new ToStringUtility (typeof (InstrumentResolutionResponse))
				.AppendBase (base.ToString ())
				.Append (@"InstrumentMetaData", _metadata)
				.Append (@"InstrumentId", _instrumentId)
				.Append (@"ErrorLevel", _errorLevel)
				.Append (@"SubscriptionErrorLevel", _subscriptionErrorLevel)
				.Append (@"ResolutionResponseFlags", _responseFlags)
				.Append (@"DialectCode", _dialectCode)
				.Append (@"InstrumentList", _instrumentList);
			return helper.ToString ();
			}

		/// <summary>
		/// Override <see cref="Object.Equals"/>
		/// </summary>
		public override bool Equals (Object obj)
			{
			if (ReferenceEquals (this, obj))
				{
				return true;
				}
			InstrumentResolutionResponse irr2 = obj as InstrumentResolutionResponse;
			if (irr2 == null)
				{
				return false;
				}
			if (!Object.Equals (_metadata, irr2._metadata))
				{
				return false;
				}
			// The boxed int comparison here matches ordinary int equality.
			if (!Object.Equals (_instrumentId, irr2._instrumentId))
				{
				return false;
				}
			if (_errorLevel != irr2._errorLevel)
				{
				return false;
				}
			if (_proposedSymbol != irr2._proposedSymbol)
				{
				return false;
				}
			if (_subscriptionErrorLevel != irr2._subscriptionErrorLevel)
				{
				return false;
				}
			if (_responseFlags != irr2._responseFlags)
				{
				return false;
				}
			if (_dialectCode != irr2._dialectCode)
				{
				return false;
				}
			if(!ArrayUtil.ListEquals(_instrumentList, irr2._instrumentList))
				{
				return false;
				}
			return true;
			}

		#region Private
		private MetadataContainer _metadata;
		private int _instrumentId;
		private InstrumentResolutionErrorLevel _errorLevel;
		private InstrumentSubscriptionErrorLevel _subscriptionErrorLevel;
		private ResolutionResponseFlags _responseFlags;
		private byte _dialectCode;
		private string _proposedSymbol;
		private IList<int> _instrumentList;
		#endregion
		}
	}
