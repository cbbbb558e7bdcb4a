/*
 * Holds a quote's best bid and best ask on top of the trade fields. Serialize and the reader
 * constructor extend the base layout by appending each side as a presence bit followed by its
 * pair, bid before ask. The copy constructor and Assign give the copy its own pair instances.
 */
using System;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Market.Domain.Data.Basic;

namespace QUAREVIA.Market.Domain.Data.Quote
{
	/// <summary>
	/// The best bid and the best ask of an instrument; either side may be missing (null).
	/// Serialized after the trade fields as a presence flag and the pair for each side.
	/// </summary>
	public sealed class BestBidAsk : TradeBase
	{
		private PriceVolumePair _bestBid;
		private PriceVolumePair _bestAsk;

		public BestBidAsk(DateTime utcDateTime, int instrumentId, PriceVolumePair bestBid, PriceVolumePair bestAsk)
			: base(utcDateTime, instrumentId)
		{
			_bestBid = bestBid;
			_bestAsk = bestAsk;
		}

		public BestBidAsk(BestBidAsk source) : base(source)
		{
			assign(source);
		}

		/// <summary>
		/// The base constructor reads its fields first, so this class's fields are read from where
		/// they end.
		/// </summary>
		public BestBidAsk(byte serializationVersion, IBitReader reader) : base(serializationVersion, reader)
		{
			deserialize(reader);
		}

		public PriceVolumePair BestBid
		{
			get { return _bestBid; }
			set { _bestBid = value; }
		}

		public PriceVolumePair BestAsk
		{
			get { return _bestAsk; }
			set { _bestAsk = value; }
		}

		public override IBitWriter Serialize(byte serializationVersion)
		{
			// Base fields are written first, and bid comes before ask; deserialize must read in
			// this same order.
			IBitWriter writer = base.Serialize(serializationVersion);
			serializePair(writer, _bestBid);
			serializePair(writer, _bestAsk);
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
			// The cast throws InvalidCastException when obj is not a BestBidAsk; the base part is
			// assigned before it.
			assign((BestBidAsk)obj);
		}

		public override string ToString(string format)
		{
			// Only "G" gives the short bid/ask form; any other format gives the full field list.
			if (format == "G")
			{
				return string.Format("Bid {0} / Ask {1}", _bestBid, _bestAsk);
			}
			return ToString();
		}

		public override string ToString()
		{
			return new ToStringUtility(typeof(BestBidAsk)).AppendBase(base.ToString())
				.Append("BestBid", _bestBid)
				.Append("BestAsk", _bestAsk)
				.ToString();
		}

		protected override object Clone()
		{
			return new BestBidAsk(this);
		}

		private static void serializePair(IBitWriter writer, PriceVolumePair pair)
		{
			// The flag lets a missing side take one bit and read back as null.
			writer.WriteBool(pair != null);
			if (pair != null)
			{
				pair.SerializeTo(writer);
			}
		}

		private static PriceVolumePair deserializePair(IBitReader reader)
		{
			// Reads the flag, then the pair only when the flag is set.
			return reader.ReadBool() ? new PriceVolumePair(reader) : null;
		}

		private void deserialize(IBitReader reader)
		{
			_bestBid = deserializePair(reader);
			_bestAsk = deserializePair(reader);
		}

		private void assign(BestBidAsk source)
		{
			// Pairs are copied, so changing a pair on the copy leaves the source unchanged.
			_bestBid = source._bestBid == null ? null : new PriceVolumePair(source._bestBid);
			_bestAsk = source._bestAsk == null ? null : new PriceVolumePair(source._bestAsk);
		}
	}
}
