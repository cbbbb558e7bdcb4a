using System;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Market.Domain.Data.Basic;

namespace QUAREVIA.Market.Domain.Data.Quote
{
	/// <summary>
	/// Depth of market: the bid levels from the highest price down and the ask levels from the
	/// lowest up. A snapshot replaces the whole book; otherwise the levels update it, a zero
	/// volume clearing a price. Serialized after the base fields as the flags, the message
	/// sequence and both lists.
	/// </summary>
	public sealed class DoM : QuoteBase
	{
		private PriceVolumeList _bids;
		private PriceVolumeList _asks;

		public DoM(DateTime utcDateTime, int instrumentId) : base(utcDateTime, instrumentId)
		{
			_bids = new PriceVolumeList(false);
			_asks = new PriceVolumeList(true);
		}

		/// <summary>
		/// A book holding at most the given numbers of bid and ask levels.
		/// </summary>
		public DoM(DateTime utcDateTime, int instrumentId, int maxBids, int maxAsks) : base(utcDateTime, instrumentId)
		{
			_bids = new PriceVolumeList(false, maxBids);
			_asks = new PriceVolumeList(true, maxAsks);
		}

		public DoM(DoM source) : base(source)
		{
			assign(source);
		}

		public DoM(byte serializationVersion, IBitReader reader) : base(serializationVersion, reader)
		{
			deserialize(reader);
		}

		public PriceVolumeList Bids
		{
			get { return _bids; }
		}

		public PriceVolumeList Asks
		{
			get { return _asks; }
		}

		/// <summary>
		/// The highest bid level, or null when there is none.
		/// </summary>
		public PriceVolumePair BestBid
		{
			get { return _bids.Count > 0 ? _bids[0] : null; }
		}

		/// <summary>
		/// The lowest ask level, or null when there is none.
		/// </summary>
		public PriceVolumePair BestAsk
		{
			get { return _asks.Count > 0 ? _asks[0] : null; }
		}

		public bool IsSnapshot { get; set; }

		public bool IsPartial { get; set; }

		public bool IsPriceBookChanged { get; set; }

		public int MessageSequence { get; set; }

		public override IBitWriter Serialize(byte serializationVersion)
		{
			IBitWriter writer = base.Serialize(serializationVersion);
			writer.WriteBool(IsSnapshot);
			writer.WriteBool(IsPartial);
			writer.WriteBool(IsPriceBookChanged);
			writer.WriteVarByteULong((ulong)MessageSequence);
			_bids.SerializeTo(writer);
			_asks.SerializeTo(writer);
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
			assign((DoM)obj);
		}

		public override string ToString()
		{
			return new ToStringUtility(typeof(DoM)).AppendBase(base.ToString())
				.Append("IsSnapshot", IsSnapshot)
				.Append("MessageSequence", MessageSequence)
				.Append("Bids", _bids)
				.Append("Asks", _asks)
				.ToString();
		}

		protected override object Clone()
		{
			return new DoM(this);
		}

		private void deserialize(IBitReader reader)
		{
			IsSnapshot = reader.ReadBool();
			IsPartial = reader.ReadBool();
			IsPriceBookChanged = reader.ReadBool();
			MessageSequence = (int)reader.ReadVarByteULong();
			_bids = new PriceVolumeList(reader);
			_asks = new PriceVolumeList(reader);
		}

		private void assign(DoM source)
		{
			IsSnapshot = source.IsSnapshot;
			IsPartial = source.IsPartial;
			IsPriceBookChanged = source.IsPriceBookChanged;
			MessageSequence = source.MessageSequence;
			_bids = (PriceVolumeList)source._bids.Clone();
			_asks = (PriceVolumeList)source._asks.Clone();
		}
	}
}
