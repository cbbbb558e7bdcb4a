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
	/// Serializer class for instrument resolution requests batching.
	/// </summary>
	public sealed class BatchInstrumentResolutionRequest : ISerializable
		{
		/// <summary>
		/// Creates request instance with the given parameters.
		/// </summary>
		/// <param name="resolutionItems">List of individual resolution requests.</param>
		public BatchInstrumentResolutionRequest (IList<ResolutionRequestItem> resolutionItems)
			{
			QUAREVIAUtils.VerifyArgumentNotNull (resolutionItems, "resolutionItems");
			_resolutionItems = resolutionItems;
			}

		/// <summary>
		/// Deserializes the message from the protocol format.
		/// </summary>
		/// <param name="version">Protocol message version.</param>
		/// <param name="protocolObjectReader">Bit reader.</param>
		public BatchInstrumentResolutionRequest (byte version, IBitReader protocolObjectReader)
			{
			Deserialize (version, protocolObjectReader);
			}

		#region ISerializable Members

		/// <summary>
		/// <see cref="ISerializable.Deserialize"/>
		/// </summary>
		public void Deserialize (byte version, IBitReader protocolObjectReader)
			{
			// An existing list is cleared and refilled rather than replaced. A caller holding the
			// list returned by ResolutionItems therefore sees the deserialized items in it.
			if (_resolutionItems != null)
				{
				_resolutionItems.Clear ();
				}
			else
				{
				_resolutionItems = new List<ResolutionRequestItem> ();
				}
			// The count is read as an unsigned varint and cast to int. A value above int.MaxValue
			// wraps to a negative number, and the loop then reads no items.
			int resolutionItemsCount = (int) protocolObjectReader.ReadVarByteULong ();
			for (int i=0; i<resolutionItemsCount; i++)
				{
				// Each item sits in its own length-prefixed block, matching WriteCountedByteArray
				// in Serialize. An item reads only from its own block and cannot run into the next
				// one.
				_resolutionItems.Add (new ResolutionRequestItem (version, protocolObjectReader.GetCountedReader ()));
				}
			}
		/// <summary>
		/// <see cref="ISerializable.Serialize"/>
		/// </summary>
		public IBitWriter Serialize (byte version)
			{
			IBitWriter bw = new BitWriter ();
			// The wire layout is a varint item count followed by one counted byte array per item.
			// An empty list writes only the count 0.
			bw.WriteVarByteULong ((ulong) _resolutionItems.Count);
			foreach (ResolutionRequestItem resolutionRequestItem in _resolutionItems)
				{
				bw.WriteCountedByteArray (resolutionRequestItem.Serialize (version).Bytes);
				}
			return bw;
			}
		#endregion

		/// <summary>
		/// Resolution batch items. Each one of then contains a request for instrument resolution.
		/// </summary>
		public IList<ResolutionRequestItem> ResolutionItems
			{
			get { return _resolutionItems; }
			}

		/// <summary>
		/// Returns string representation of the request.
		/// </summary>
		/// <returns>String represenation of the request as described by protocol.</returns>
		public override string ToString ()
			{
			ToStringUtility helper = new ToStringUtility (typeof (BatchInstrumentResolutionRequest))
				.Append (@"ResolutionItems", _resolutionItems);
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
			BatchInstrumentResolutionRequest br2 = obj as BatchInstrumentResolutionRequest;
			if (br2 == null)
				{
				return false;
				}
			// Equality is decided only by the item lists, compared through ArrayUtil.ListEquals.
			return ArrayUtil.ListEquals (_resolutionItems, br2._resolutionItems);
			}

		#region Private
		private IList<ResolutionRequestItem> _resolutionItems;
		#endregion
		}
	}
