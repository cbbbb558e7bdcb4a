using System;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Market.Domain.Data.Quote
{
	/// <summary>
	/// The WorkUp class represents WorkUp data and implements <see cref="ISerializable"/>
	/// interface providing dynamic serialization functionality.
	/// </summary>
	public sealed class WorkUp : QuoteBase
	{

		/// <summary>
		/// Workupp Ids type that determinate workup Ids presence.
		/// </summary>
		[Flags]
		public enum IdsType : byte
		{
			/// <summary>
			/// These bits fix the order of the ids in the stream: workup, aggressive, passive.
			/// </summary>
			workupId = 0x01,
			aggressiveId = 0x02,
			passiveId = 0x04
		};

		/// <summary>
		/// Creates an instance of this class.
		/// </summary>
		/// <param name="utcDateTime">Time in UTC representing the WorkUp.</param>
		/// <param name="instrumentId">Instrument ID.</param>
		public WorkUp(DateTime utcDateTime, int instrumentId) : base(utcDateTime, instrumentId)
		{
		}

		/// <summary>
		/// Creates an instance of this class as a shallow copy of the source.
		/// </summary>
		/// <param name="quote">An instance of the <see cref="WorkUp"/> class to be copied.</param>
		public WorkUp(WorkUp quote) : base(quote)
		{
			// The byte arrays are cloned, so this copy does not share the id buffers even though
			// the summary calls it shallow.
			assign(quote);
		}

		/// <summary>
		/// Creates an instance of this class from a serialized binary stream.
		/// </summary>
		/// <param name="serializationVersion">Version of serialization for the CarrayAdapter.</param>
		/// <param name="reader">The BitReader to read serialization data from.</param>
		public WorkUp(byte serializationVersion, IBitReader reader) :
			base(serializationVersion, reader)
		{
			deserialize(serializationVersion, reader);
		}

		
		/// <summary>
		/// Gets or sets price of the given WorkUp.
		/// </summary>
		public double WorkupPrice
		{
			get
			{
				return _price;
			}
			set
			{
				_price = value;
			}
		}

		/// <summary>
		/// Gets or sets <see cref="WorkupState"/> corresponding to the current WorkUp.
		/// </summary>
		public WorkupState WorkupState
		{
			get
			{
				return _state;
			}
			set
			{
				_state = value;
			}
		}

		/// <summary>
		/// Gets or sets indication of whether this is the start for a new WorkUp (true) or an ongoing WorkUp (false).
		/// </summary>
		public WorkupDirection WorkupDirection
		{
			get
			{
				return _direction;
			}
			set
			{
				_direction = value;
			}
		}

		/// <summary>
		/// Get or sets indication of whether this is the workup
		/// was initiated in order of the workup delivery (Active Order Workup).
		/// </summary>
		public bool IsOrdered
		{
			get
			{
				return _isOrdered;
			}
			set
			{
				_isOrdered = value;
			}
		}

		/// <summary>
		/// Gets or sets identifier of work up.
		/// </summary>
		public byte[] WorkupId
		{
			get
			{
				return _workupId;
			}
			set
			{
				_workupId = value;
			}
		}

		/// <summary>
		/// Gets or sets identifier of aggressive order that initiate workup.
		/// </summary>
		public byte[] AggressiveId
		{
			get
			{
				return _aggressiveId;
			}
			set
			{
				_aggressiveId = value;
			}
		}

		/// <summary>
		/// Gets or sets identifier of passive order that involved to the workup.
		/// </summary>
		public byte[] PassiveId
		{
			get
			{
				return _passiveId;
			}
			set
			{
				_passiveId = value;
			}
		}

		/// <summary>
		/// Formats the value of the current object into the string according to the specified format.
		/// </summary>
		/// <param name="format"> The format to use.</param>
		public override string ToString(string format)
		{
			if (format == "G")
			{
				return string.Format("WorkUp {0}", WorkupPrice);
			}
			return ToString();
		}

		/// <summary>
		/// Formats this <see cref="Object"/> into a string.
		/// </summary>
		/// <returns>A <see cref="String"/> that represents the value of this instance.</returns>
		public override string ToString()
		{
			ToStringUtility strBuilder = new ToStringUtility(typeof(WorkUp))
				.AppendBase(base.ToString())  // immediate base
				.Append("Price", WorkupPrice)
				.Append("State", WorkupState)
				.Append("Direction", WorkupDirection)
				.Append("IsOrdered", IsOrdered);
			if (_workupId != null)
			{
				strBuilder.Append("WorkupId", ArrayUtil.ByteArrayAsHexString(_workupId, _workupId.Length));
			}
			if (_aggressiveId != null)
			{
				strBuilder.Append("AggressiveId", ArrayUtil.ByteArrayAsHexString(_aggressiveId, _aggressiveId.Length));
			}
			if (_passiveId != null)
			{
				strBuilder.Append("PassiveId", ArrayUtil.ByteArrayAsHexString(_passiveId, _passiveId.Length));
			}
			return strBuilder.ToString();
		}

		#region private       
		//IClonable implementation
		protected override object Clone() 
		{
			return new WorkUp(this);
		}

		#region Implementation of ISerializable

		/// <summary>
		/// Method to correctly serialize the message in a binary format.
		/// </summary>
		/// <returns>CBitWriter object.</returns>
		public override IBitWriter Serialize(byte serializationVersion)
		{	
			IBitWriter targetWriter = base.Serialize(serializationVersion);
			targetWriter.WriteDouble(_price);
			// State is written in 3 bits and direction in 1, so their values must stay within 0 to
			// 7 and 0 to 1.
			targetWriter.WriteUInt((byte)_state, QuoteWidths.WORKUP_STATE_TYPE_FIELD);
			targetWriter.WriteUInt((byte)_direction, QuoteWidths.WORKUP_DIRECTION_TYPE_FIELD);
			targetWriter.WriteBool(_isOrdered);
			// Presence bits are set only for non-null ids. An empty array is still written, as a
			// zero-length counted array.
			IdsType idsType = 0;
			IBitWriter idsWriter = new BitWriter();
			if (_workupId != null)
			{
				idsType |= IdsType.workupId;
				idsWriter.WriteCountedByteArray(_workupId);
			}
			if (_aggressiveId != null)
			{
				idsType |= IdsType.aggressiveId;
				idsWriter.WriteCountedByteArray(_aggressiveId);
			}
			if (_passiveId != null)
			{
				idsType |= IdsType.passiveId;
				idsWriter.WriteCountedByteArray(_passiveId);
			}
			targetWriter.WriteUInt((byte)idsType, QuoteWidths.WORKUP_IDS_TYPE_FIELD);
			// The ids are staged in a separate writer so the presence mask can be written before
			// them.
			targetWriter.WriteByteArray(idsWriter.Bytes);
			return targetWriter; 
		}
		
		/// <summary>
		/// Method to deserialize the message from a string of binary data.
		/// </summary>
		/// <param name="serializationVersion">Version of serialization.</param>
		/// <param name="reader">The BitReader to read serialization data from.</param>
		public override void Deserialize(byte serializationVersion, IBitReader reader)
		{
			base.Deserialize(serializationVersion, reader);
			deserialize(serializationVersion, reader);
		}
	
		/// <summary>
		/// Private methods used to deserialize data.
		/// </summary>
		/// <param name="serializationVersion">Version of serialization.</param>
		/// <param name="reader">The BitReader to read serialization data from.</param>
		private void deserialize(byte serializationVersion, IBitReader reader)
		{
			// Versions 0 to 3 share one layout. Any other version reads nothing, leaving the
			// fields at their defaults and the reader positioned at the WorkUp fields.
			switch (serializationVersion)
			{
				case 0:
				case 1:
				case 2:
				case 3:
					this._price	= reader.ReadDouble();
					this._state	= (WorkupState)reader.ReadUInt(QuoteWidths.WORKUP_STATE_TYPE_FIELD);
					this._direction	= (WorkupDirection)reader.ReadUInt(QuoteWidths.WORKUP_DIRECTION_TYPE_FIELD);
					this._isOrdered	= reader.ReadBool();
					IdsType idsType = (IdsType)reader.ReadUInt(QuoteWidths.WORKUP_IDS_TYPE_FIELD);
					// The ids are read in bit order, matching the write order in Serialize.
					if (((byte)idsType & (byte)IdsType.workupId) == (byte)IdsType.workupId)
					{
						_workupId = reader.ReadCountedByteArray();
					}
					if (((byte)idsType & (byte)IdsType.aggressiveId) == (byte)IdsType.aggressiveId)
					{
						_aggressiveId = reader.ReadCountedByteArray();
					}
					if (((byte)idsType & (byte)IdsType.passiveId) == (byte)IdsType.passiveId)
					{
						_passiveId = reader.ReadCountedByteArray();
					}
					break;
			}
		}
		#endregion	
		
		///<summary>Assigns an object to this.</summary>
		///<param name="obj">Right hand side.</param>
		public override void Assign(object obj) 
		{ 
			base.Assign(obj); 
			// The cast throws if obj is not a WorkUp.
			assign((WorkUp)obj);
		}

		private void assign(WorkUp obj) 
		{
			this._price = obj._price;
			this._state = obj._state;
			this._direction = obj._direction;
			this._isOrdered = obj._isOrdered;
			this._workupId = obj._workupId != null ? (byte[])obj._workupId.Clone() : null;
			this._aggressiveId = obj._aggressiveId != null ? (byte[])obj._aggressiveId.Clone() : null;
			this._passiveId = obj._passiveId != null ? (byte[])obj._passiveId.Clone() : null;
		}

		private double _price;
		/// <summary>
		/// A new or unread WorkUp starts in the Reset state.
		/// </summary>
		private WorkupState _state = WorkupState.Reset;
		private WorkupDirection _direction;
		private bool _isOrdered;
		private byte[] _workupId;
		private byte[] _aggressiveId;
		private byte[] _passiveId;
		#endregion        
	}
}
