using System;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Market.Domain.Metadata.Protocol.Enums;

namespace QUAREVIA.Market.Domain.Metadata.Protocol
{
	/// <summary>
	/// Asks for an instrument at a given subscription level.
	/// </summary>
	public sealed class SubscriptionRequest : ISerializable
	{
		/// <summary>
		/// The constructor rejects ISL_INVALID and instrument id 0; the deserializing constructor
		/// performs no such check.
		/// </summary>
		public SubscriptionRequest(int instrumentId, InstrumentSubscriptionLevel level)
		{
			_level = level;
			_instrumentId = instrumentId;

			checkValid();
		}

		private void checkValid()
		{
			if (_level == InstrumentSubscriptionLevel.Unknown)
			{
				throw new InvalidOperationException("Level must be set");
			}

			if (_instrumentId == 0)
			{
				throw new InvalidOperationException("InstrumentId must be set");
			}
		}
		
		public SubscriptionRequest(byte version, IBitReader protocolObjectReader)
		{
			Deserialize(version, protocolObjectReader);
		}

		#region Properties

		public InstrumentSubscriptionLevel Level
		{
			get { return _level; }
		}

		public int InstrumentId
		{
			get { return _instrumentId; }
		}

		#endregion

		#region ISerializable Members

		public IBitWriter Serialize(byte version)
		{
			// The version parameter allows an increment to the serialization after the initial serialization is defined. 
			// When the serialization format hasn't changed just ignore the version parameter.

			IBitWriter bitWriter = new BitWriter();

			// The level is written as a single byte, so enum values must stay within 0..255.
			bitWriter.WriteByte((byte)_level);
			// A negative id is cast to a large ulong; reading back with an int cast restores it,
			// e.g. -1 becomes 0xFFFFFFFFFFFFFFFF and then -1.
			bitWriter.WriteVarByteULong((ulong)_instrumentId);

			return bitWriter;
		}

		public void Deserialize(byte version, IBitReader protocolObjectReader)
		{
			// The version parameter allows an increment to the serialization after the initial serialization is defined. 
			// When the protocol object serialization format hasn't changed just ignore the version parameter.

			_level = (InstrumentSubscriptionLevel) protocolObjectReader.ReadByte();
			_instrumentId = (int)protocolObjectReader.ReadVarByteULong();
		}

		#endregion

		#region Overrides

		public override string ToString()
		{
			ToStringUtility str = new ToStringUtility(typeof(SubscriptionRequest));
			str.Append("Level", Level);
			str.Append("InstrumentId", InstrumentId);

			return str.ToString();
		}

		public override bool Equals(object obj)
		{
			if (Object.ReferenceEquals(this, obj))
				return true;

			SubscriptionRequest p = obj as SubscriptionRequest;

			if (p == null)
				return false;

			if (this.Level != p.Level)
				return false;

			if (this.InstrumentId != p.InstrumentId)
				return false;

			return true;
		}

		#endregion

		#region Fields

		private InstrumentSubscriptionLevel _level;
		private int _instrumentId;
		#endregion
	}
}
