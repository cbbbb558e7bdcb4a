using System;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Market.Domain.Metadata.Protocol.Enums;

namespace QUAREVIA.Market.Domain.Metadata.Protocol
{
	/// <summary>
	/// Reply to a SubscriptionRequest, carrying the granted level, an error level and the requested
	/// instrument id.
	/// </summary>
	public sealed class SubscriptionResponse : ISerializable
	{
        public SubscriptionResponse(InstrumentSubscriptionLevel level, 
			InstrumentSubscriptionErrorLevel errorLevel, 
            SubscriptionRequest request)
		{
			// Only the instrument id is taken from the request; a null request throws
			// NullReferenceException.
			_level = level;
			_errorLevel = errorLevel;
			_instrumentId = request.InstrumentId;
		}
		
		public SubscriptionResponse(byte version, IBitReader protocolObjectReader)
		{
			Deserialize(version, protocolObjectReader);
		}

		#region Properties

		public InstrumentSubscriptionLevel Level
		{
			get { return _level; }
		}

		public InstrumentSubscriptionErrorLevel ErrorLevel
		{
			get { return _errorLevel; }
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

			// Wire order is level, error level, instrument id, and Deserialize reads in the same
			// order. Both enums must fit in one byte.
			bitWriter.WriteByte((byte)_level);
			bitWriter.WriteByte((byte)_errorLevel);
			bitWriter.WriteVarByteULong((ulong)_instrumentId);

			return bitWriter;
		}

		public void Deserialize(byte version, IBitReader protocolObjectReader)
		{
			// The version parameter allows an increment to the serialization after the initial serialization is defined. 
			// When the protocol object serialization format hasn't changed just ignore the version parameter.

			_level = (InstrumentSubscriptionLevel)protocolObjectReader.ReadByte();
			_errorLevel = (InstrumentSubscriptionErrorLevel)protocolObjectReader.ReadByte();
			_instrumentId = (int)protocolObjectReader.ReadVarByteULong();
		}

		#endregion

		#region Overrides

		public override string ToString()
		{
			ToStringUtility str = new ToStringUtility(typeof(SubscriptionResponse));
			str.Append("Level", Level);
			str.Append("ErrorLevel", ErrorLevel);
			str.Append("InstrumentId", InstrumentId);

			return str.ToString();
		}

		public override bool Equals(object obj)
		{
			if (Object.ReferenceEquals(this, obj))
				return true;

			SubscriptionResponse p = obj as SubscriptionResponse;

			if (p == null)
				return false;

			if (this.Level != p.Level)
				return false;

			if (this.ErrorLevel != p.ErrorLevel)
				return false;
			
			if (this.InstrumentId != p.InstrumentId)
				return false;

			return true;
		}

		#endregion

		#region Fields
		private InstrumentSubscriptionLevel _level;
		private InstrumentSubscriptionErrorLevel _errorLevel;
		private int _instrumentId;
		#endregion
	}
}
