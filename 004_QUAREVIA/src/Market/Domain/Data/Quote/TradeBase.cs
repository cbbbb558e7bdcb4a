/*
 * Adds a contributor id and a fast-market flag to the quote fields. Serializing, reading, copying
 * and assigning each handle the base class first and then these two fields. Subclasses append
 * their own fields after them.
 */
using System;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Market.Domain.Data.Quote
{
	/// <summary>
	/// Base of trades and best bid/ask: adds the contributor and whether the market was fast.
	/// Serialized after the base fields as the fast flag and the contributor id.
	/// </summary>
	public abstract class TradeBase : QuoteBase
	{
		private int _contributorId;
		private bool _isFast;

		protected TradeBase(DateTime utcDateTime, int instrumentId) : base(utcDateTime, instrumentId)
		{
		}

		protected TradeBase(TradeBase source) : base(source)
		{
			assign(source);
		}

		protected TradeBase(byte serializationVersion, IBitReader reader) : base(serializationVersion, reader)
		{
			deserialize(reader);
		}

		public int ContributorId
		{
			get { return _contributorId; }
			set { _contributorId = value; }
		}

		public bool IsFast
		{
			get { return _isFast; }
			set { _isFast = value; }
		}

		public override IBitWriter Serialize(byte serializationVersion)
		{
			IBitWriter writer = base.Serialize(serializationVersion);
			// The flag goes first as one bit, so the contributor's var-byte number starts
			// unaligned.
			writer.WriteBool(_isFast);
			// The id is written unsigned; the cast keeps its bits, and reading casts back to int.
			writer.WriteVarByteULong((ulong)_contributorId);
			return writer;
		}

		public override void Deserialize(byte serializationVersion, IBitReader reader)
		{
			base.Deserialize(serializationVersion, reader);
			deserialize(reader);
		}

		public override void Assign(object obj)
		{
			base.Assign(obj);
			// Throws InvalidCastException when obj is not a TradeBase.
			assign((TradeBase)obj);
		}

		public override string ToString()
		{
			return new ToStringUtility(typeof(TradeBase)).AppendBase(base.ToString())
				.Append("ContributorId", _contributorId)
				.Append("IsFast", _isFast)
				.ToString();
		}

		private void deserialize(IBitReader reader)
		{
			_isFast = reader.ReadBool();
			// Read in the written order: flag first, then the id.
			_contributorId = (int)reader.ReadVarByteULong();
		}

		private void assign(TradeBase source)
		{
			_contributorId = source._contributorId;
			_isFast = source._isFast;
		}
	}
}
