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
	/// Serializer class for instrument resolution batch response.
	/// </summary>
	public sealed class BatchInstrumentResolutionResponse : ISerializable
		{
		/// <summary>
		/// Createss a <see cref="BatchInstrumentResolutionResponse"/> instance with the specified arguments.
		/// </summary>
		/// <param name="metadata"> A <see cref="MetadataContainer"/>.</param>
		/// <param name="responseItems"> A list of <see cref="ResolutionResponseItem">Result</see> list of individual resolution requests, 
		/// on error it may contain only one item with correspondent error level.</param>
		/// <exception cref="ArgumentNullException">Thrown if responseItems or metadata is null.</exception>
		public BatchInstrumentResolutionResponse (MetadataContainer metadata, IList<ResolutionResponseItem> responseItems)
			{
			// Both arguments are required here, yet a deserialized instance may still have null
			// metadata when the presence flag is false. Readers of Metadata must allow for null.
			QUAREVIAUtils.VerifyArgumentNotNull (responseItems, "responseItems");
			QUAREVIAUtils.VerifyArgumentNotNull (metadata, "metadata");
			_metadata = metadata;
			_responseItems = responseItems;
			}

		/// <summary>
		/// Deserializes message from the protocol format.
		/// </summary>
		/// <param name="version">Protocol version used to serialize the message.</param>
		/// <param name="bitReader">Bit stream reader.</param>
		public BatchInstrumentResolutionResponse (byte version, IBitReader bitReader)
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
		/// A list of <see cref="ResolutionResponseItem"/> containing the result of the resolution of individual resolution requests.
		/// </summary>
		public IList<ResolutionResponseItem> ResponseItems
			{
			get { return _responseItems; }
			}

		/// <summary>
		/// Gets the correspondent instrument managed by this metadata container. 
		/// </summary>
		/// <param name="instrumentId">The instrument id.</param> 
		public IInstrumentMetadata GetInstrument (int instrumentId)
			{
			// Returns null when there is no metadata or when the id is absent from its Instruments
			// map, and it never throws for an unknown id.
			IInstrumentMetadata instrumentMetadata = null;
			if (_metadata != null)
				{
				_metadata.Instruments.TryGetValue (instrumentId, out instrumentMetadata);
				}
			return instrumentMetadata;
			}

		#region ISerializable Members
		/// <summary>
		/// <see cref="ISerializable.Deserialize"/>
		/// </summary>
		public void Deserialize (byte version, IBitReader protocolObjectReader)
			{
			// The list is reused and cleared rather than replaced, just as in the batch request.
			if (_responseItems != null)
				{
				_responseItems.Clear ();
				}
			else
				{
				_responseItems = new List<ResolutionResponseItem> ();
				}
			int responseItemCount = (int) protocolObjectReader.ReadVarByteULong ();
			for (int i=0; i < responseItemCount; i++)
				{
				_responseItems.Add (new ResolutionResponseItem (version, protocolObjectReader.GetCountedReader ()));
				}
			// Metadata is reset before the presence flag is read. An object deserialized twice
			// therefore cannot keep a container from an earlier message.
			_metadata = null;
			bool hasMetadata = protocolObjectReader.ReadBool ();
			if (hasMetadata)
				{
				_metadata = new MetadataContainer (version, protocolObjectReader.GetCountedReader ());
				}
			}
		/// <summary>
		/// <see cref="ISerializable.Serialize"/>
		/// </summary>
		public IBitWriter Serialize (byte version)
			{
			IBitWriter bw = new BitWriter ();

			// Layout: varint item count, one counted array per item, a bool presence flag, and
			// then the counted metadata only if the flag is true. Deserialize reads in the same
			// order, so the two must change together.
			bw.WriteVarByteULong ((ulong) _responseItems.Count);
			foreach (ResolutionResponseItem responseItem in _responseItems)
				{
				bw.WriteCountedByteArray (responseItem.Serialize (version).Bytes);
				}

			if (_metadata != null)
				{
				bw.WriteBool (true);
				bw.WriteCountedByteArray (_metadata.Serialize (version).Bytes);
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
			ToStringUtility helper = new ToStringUtility (typeof (BatchInstrumentResolutionResponse))
				.Append (@"InstrumentMetaData", _metadata)
				.Append (@"ResponseItems", _responseItems);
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
			BatchInstrumentResolutionResponse br2 = obj as BatchInstrumentResolutionResponse;
			if (br2 == null)
				{
				return false;
				}
			// Object.Equals handles a null on either side, so two responses that both lack
			// metadata compare equal on that field.
			if (!Object.Equals (_metadata, br2._metadata))
				{
				return false;
				}
			if (!ArrayUtil.ListEquals (_responseItems, br2._responseItems))
				{
				return false;
				}
			return true;
			}

		#region Private
		private MetadataContainer _metadata;
		IList<ResolutionResponseItem> _responseItems;
		#endregion
		}
	}
