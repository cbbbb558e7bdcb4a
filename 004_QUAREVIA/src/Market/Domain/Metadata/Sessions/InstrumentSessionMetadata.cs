/*
 * Holds one commodity's session metadata: an effective time range, a current flag and a SortedList
 * of ExchangeSessionDescriptor values keyed by SessionId. Descriptors enter through
 * addOrReplaceExchangeSessionDescriptor, which refuses a second descriptor with the same SessionId
 * unless overwrite is set. Serialize and Deserialize must keep the same field order: commodity id,
 * descriptor count, each descriptor's counted bytes, range start and end in seconds, then the
 * current flag. The whole block is wrapped as one counted byte array, so a reader can take exactly
 * this object's bytes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Market.Domain.Metadata.Sessions.Interfaces;

namespace QUAREVIA.Market.Domain.Metadata.Sessions
{
	public class InstrumentSessionMetadata : IInstrumentSessionMetadata, ISerializable, ICloneable
	{
		private int		_commodityId	= 0;
		private ITimeRange _effectiveRange;
		private bool	_current		= false;
		/// <summary>
		/// Keyed by SessionId, so every walk over Values, whether for serialization or time range
		/// lookups, runs in ascending session id order.
		/// </summary>
		private SortedList _exchangeSessionDescriptors = new SortedList();

		/// <summary>
		/// CTOR
		/// </summary>
		public InstrumentSessionMetadata(int commodityId, ITimeRange effectiveRange, bool isCurrent)
		{
			QUAREVIAUtils.VerifyArgumentNotNull(effectiveRange, "effectiveRange");

			this._commodityId			= commodityId;
			this._effectiveRange		= effectiveRange;
			this._current				= isCurrent;
		}

        /// <summary>
        /// CTOR
        /// </summary>
        public InstrumentSessionMetadata(int instrumentId, ITimeRange effectiveRange)
            : this(instrumentId, effectiveRange, false)
        {
        }

		/// <summary>
		/// The reader is checked for null inside Deserialize; the descriptor list already exists
		/// here because field initializers run before this body.
		/// </summary>
		public InstrumentSessionMetadata(byte version, IBitReader reader)
		{
			Deserialize(version, reader);
		}

		/// <summary>
		/// A sequential integer representation of this commodity.
		/// </summary>
		public int CommodityId
		{
			get {return _commodityId;}
		}

        /// <summary>
        /// This returns the live list, so anything added through it skips the duplicate SessionId
        /// check.
        /// </summary>
        public SortedList ExchangeSessionDescriptors
		{
			get	{return _exchangeSessionDescriptors;}
		}

		/// <summary>
		/// An ITimeRange describing the times this session metadata is effective. In 
		/// our serialization protocol the precision is at a total second 
		/// granularity, not milliseconds.
		/// </summary>
		public ITimeRange EffectiveRange
		{
			get {return _effectiveRange;}
			set	{_effectiveRange = value;}
		}

		/// <summary>
		/// True if exchange is current (effective today), false otherwise.
		/// </summary>
		public bool Current
		{
			get {return _current;}
		}

		/// <summary>
		/// Throws ArgumentException if a descriptor with the same SessionId is already held, and
		/// fails the null check for a null argument.
		/// </summary>
		public void AddExchangeSessionDescriptor(ExchangeSessionDescriptor exchangeSessionDescriptor)
		{
			addOrReplaceExchangeSessionDescriptor(exchangeSessionDescriptor, false);
		}

		/// <summary>
		/// Scans every descriptor and returns an empty list when none of their effective ranges
		/// intersects timeRange.
		/// </summary>
		public IList < IExchangeSessionDescriptor > GetExchangeSessionDescriptorsForTimeRange(ITimeRange timeRange)
		{
			List < IExchangeSessionDescriptor >		descriptors = new List < IExchangeSessionDescriptor >();

			foreach (IExchangeSessionDescriptor descriptor in _exchangeSessionDescriptors.Values)
			{
				if (descriptor.EffectiveTimeRange.Intersects(timeRange))
				{
					descriptors.Add(descriptor);
				}
			}
			return descriptors;
		}

		/// <summary>
		///	Returns a BitWriter containing a byte array up to the end of the Type being serialized.
		/// </summary>
		public IBitWriter Serialize(byte version)
		{
			IBitWriter	top					= new BitWriter();
			IBitWriter	w					= new BitWriter();

			// The fields go into a separate writer first so that the top writer can prefix them
			// with their byte count.
			serializeInstrumentSessionMetadataSectionTypeA(version, w);

			top.WriteCountedByteArray(w.Bytes);
			return top;
		}


		/// <summary>
		///	Deserializes this InstrumentSessionMetadata instance from an IBitReader.
		/// </summary>
		/// <param name="reader">reader must already be primed for the correct position in the serialized buffer and a count of the bytes for this InstrumentSessionMetadata
		///		only is in the reader, not the bytes to the end of the buffer or object stream.</param>
		public void Deserialize(byte version, IBitReader reader)
		{
			QUAREVIAUtils.VerifyArgumentNotNull(reader, "reader");

			IBitReader	r					= reader.GetCountedReader();

			deserializeInstrumentSessionMetadataSectionTypeA(version, r);
		}


		private void serializeInstrumentSessionMetadataSectionTypeA(byte version, IBitWriter writer)
		{
			writer.WriteVarByteULong((ulong) _commodityId);
			
			writer.WriteUInt((uint) this._exchangeSessionDescriptors.Count, SessionMetadataWidths.ARRAY_LENGTH_WIDTH);
			foreach(ExchangeSessionDescriptor ser in this._exchangeSessionDescriptors.Values)
			{
				writer.WriteCountedByteArray(ser.Serialize(version).Bytes);
			}

			// Whole seconds only; any milliseconds in the range are dropped on the round trip.
			writer.WriteVarByteULong((ulong)TimeUtilities.ToSeconds(_effectiveRange.Start));
			writer.WriteVarByteULong((ulong)TimeUtilities.ToSeconds(_effectiveRange.End));
			writer.WriteBool(_current);
		}

		private void deserializeInstrumentSessionMetadataSectionTypeA(byte version, IBitReader reader)
		{
			this._commodityId = (int)reader.ReadVarByteULong();

			uint	count = reader.ReadUInt(SessionMetadataWidths.ARRAY_LENGTH_WIDTH);
			// Decrementing after the test means a count of 2 runs the body twice and a count of 0
			// runs it never. Descriptors are appended to the current list, so deserializing into
			// an instance that already holds one of the same SessionIds throws.
			while (count-- > 0)
			{
				// Each descriptor was written as a counted array, so GetCountedReader confines
				// that descriptor's read to its own bytes and leaves the outer reader just past
				// them.
				this.AddExchangeSessionDescriptor(new ExchangeSessionDescriptor(version, reader.GetCountedReader()));
			}
			DateTime	epochStart	= TimeUtilities.FromSeconds((long) reader.ReadVarByteULong());
			DateTime	epochEnd	= TimeUtilities.FromSeconds((long) reader.ReadVarByteULong());
			this._effectiveRange	= new Framework.Domain.Data.TimeRange(epochStart, epochEnd);
			this._current			= reader.ReadBool();
		}

		public override string ToString()
		{
			ToStringUtility s = new ToStringUtility(typeof(InstrumentSessionMetadata));
			s.Append("CommodityId", this._commodityId);
			s.Append("EffectiveRange", this._effectiveRange);
			s.Append("Current", this._current);
			s.Append("ExchangeSessionDescriptor count", this._exchangeSessionDescriptors.Count);
		
			return s.ToString();
		}

		public override bool Equals(object obj)
		{
			if (obj == null || GetType() != obj.GetType())
			{
				return false;
			}

			InstrumentSessionMetadata	comparing = (InstrumentSessionMetadata)obj;

			if		(comparing._commodityId != this._commodityId)	return false;		
			else if	(!this._effectiveRange.Equals(comparing._effectiveRange))		return false;		
			else if	(comparing._current != this._current)	return false;		
			else if	(!ArrayUtil.SortedListsEqual(comparing._exchangeSessionDescriptors, this._exchangeSessionDescriptors))		return false;		

			return true;
		}

		/// <summary>
		/// Hashes only a subset of the fields that Equals compares and leaves out the descriptors,
		/// so equal instances still get equal hashes.
		/// </summary>
		public override int GetHashCode()
		{
			int hash = HashCodeUtility.SEED;
			hash = HashCodeUtility.hash(hash, _commodityId);
			hash = HashCodeUtility.hash(hash, _current);
			hash = HashCodeUtility.hash(hash, _effectiveRange);
			return hash;
		}

		#region IClonable Members

		public object Clone()
		{
			// SortedList.Clone is shallow: the clone gets its own list, but it shares the
			// descriptor objects with this instance, while the range is cloned. The initializer
			// replaces the empty list made by the field initializer.
			return new InstrumentSessionMetadata(this._commodityId, (ITimeRange)this._effectiveRange.Clone(), this._current)
			{
				_exchangeSessionDescriptors = (SortedList)this._exchangeSessionDescriptors.Clone()
			};
		}

		#endregion

		private void addOrReplaceExchangeSessionDescriptor(ExchangeSessionDescriptor exchangeSessionDescriptor, bool overwrite)
		{
			QUAREVIAUtils.VerifyArgumentNotNull(exchangeSessionDescriptor, "exchangeSessionDescriptor");
			// IndexOfKey returns -1 for an absent key. An existing key is either replaced in
			// place, keeping its position, or rejected, depending on overwrite.
			int		index = this._exchangeSessionDescriptors.IndexOfKey(exchangeSessionDescriptor.SessionId);
			if (index == -1)
			{
				_exchangeSessionDescriptors.Add(exchangeSessionDescriptor.SessionId, exchangeSessionDescriptor);
			}
			else if (overwrite)
			{
				_exchangeSessionDescriptors.SetByIndex(index, exchangeSessionDescriptor);
			}
			else
			{
				throw new ArgumentException("Trying to double-add an ExchangeSessionDescriptor: " + exchangeSessionDescriptor);
			}
		}
	}
}
