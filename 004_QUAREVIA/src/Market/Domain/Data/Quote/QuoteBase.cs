using System;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Market.Domain.Data.Basic;

namespace QUAREVIA.Market.Domain.Data.Quote
{
	/// <summary>
	/// Base of the market data messages of one instrument: the time, the instrument, how the
	/// data was formed and the exchange sequence number within that time.
	/// Serialized as the time, the instrument id, the sales property (2 bits) and the
	/// sequence number; subclasses append their own fields.
	/// </summary>
	public abstract class QuoteBase : ITimeSeriesData, IAssignable, ICloneable
	{
		/// <summary>Price of a field that carries no price.</summary>
		public static readonly double PriceNotSet = PriceVolumePair.PriceNotSet;

		/// <summary>Volume of a field that carries no volume.</summary>
		public static readonly ulong VolumeNotSet = PriceVolumePair.VolumeNotSet;

		/// <summary>Time of a field that carries no time.</summary>
		public static readonly DateTime TimeNotSet = QUAREVIAEpoch.INVALID_TIME;

		private const int SALES_PROPERTY_BITS = 2;

		private DateTime _utcDateTime;
		private int _instrumentId;
		private SalesProperty _salesProperty;
		private ushort _exchangeSequenceNumber;

		protected QuoteBase(DateTime utcDateTime, int instrumentId)
		{
			_utcDateTime = utcDateTime;
			_instrumentId = instrumentId;
		}

		protected QuoteBase(QuoteBase source)
		{
			assign(source);
		}

		protected QuoteBase(byte serializationVersion, IBitReader reader)
		{
			deserialize(reader);
		}

		public DateTime UtcDateTime
		{
			get { return _utcDateTime; }
			set { _utcDateTime = value; }
		}

		public int InstrumentId
		{
			get { return _instrumentId; }
			set { _instrumentId = value; }
		}

		public SalesProperty SalesProperty
		{
			get { return _salesProperty; }
			set { _salesProperty = value; }
		}

		/// <summary>
		/// Orders the messages that share one timestamp.
		/// </summary>
		public ushort ExchangeSequenceNumber
		{
			get { return _exchangeSequenceNumber; }
			set { _exchangeSequenceNumber = value; }
		}

		public virtual IBitWriter Serialize(byte serializationVersion)
		{
			IBitWriter writer = new BitWriter();
			writer.WriteQUAREVIADateTime(_utcDateTime);
			writer.WriteVarByteULong((ulong)_instrumentId);
			writer.WriteUInt((uint)_salesProperty, SALES_PROPERTY_BITS);
			writer.WriteVarByteULong(_exchangeSequenceNumber);
			return writer;
		}

		public virtual void Deserialize(byte serializationVersion, IBitReader reader)
		{
			deserialize(reader);
		}

		public int CompareTo(object obj)
		{
			return TimeSeriesDataComparer.Compare(this, obj);
		}

		public virtual void Assign(object obj)
		{
			assign((QuoteBase)obj);
		}

		object ICloneable.Clone()
		{
			return Clone();
		}

		protected abstract object Clone();

		/// <summary>
		/// Formats the value; "G" is the short form.
		/// </summary>
		public virtual string ToString(string format)
		{
			return ToString();
		}

		public override string ToString()
		{
			return new ToStringUtility(typeof(QuoteBase))
				.Append("UtcDateTime", _utcDateTime)
				.Append("InstrumentId", _instrumentId)
				.Append("SalesProperty", _salesProperty)
				.Append("ExchangeSequenceNumber", _exchangeSequenceNumber)
				.ToString();
		}

		private void deserialize(IBitReader reader)
		{
			_utcDateTime = reader.ReadQUAREVIADateTime();
			_instrumentId = (int)reader.ReadVarByteULong();
			_salesProperty = (SalesProperty)reader.ReadUInt(SALES_PROPERTY_BITS);
			_exchangeSequenceNumber = (ushort)reader.ReadVarByteULong();
		}

		private void assign(QuoteBase source)
		{
			_utcDateTime = source._utcDateTime;
			_instrumentId = source._instrumentId;
			_salesProperty = source._salesProperty;
			_exchangeSequenceNumber = source._exchangeSequenceNumber;
		}
	}
}
