/*
 * Extends derived instrument metadata with a contract year and month. Both values are carried over
 * whenever the commodity metadata is replaced, and both take part in equality and in the string
 * form. CanHaveOte is always true for this type.
 */
using System;
using QUAREVIA.Market.Domain.Data;
using QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces;
using QUAREVIA.Trader.Core.Utility;

namespace QUAREVIA.Trader.Domain.Instruments.Data.Metadata
{
	public sealed class FutureInstrumentMetadata : DerivedInstrumentMetadata
	{
		public readonly int ContractYear;
		public readonly int ContractMonth;

		public FutureInstrumentMetadata(DerivedInstrumentMetadata derivedInstrumentMetadata, int contractYear, int contractMonth)
			: base(derivedInstrumentMetadata)
		{
			ContractYear = contractYear;
			ContractMonth = contractMonth;
		}

		internal override InstrumentMetadata UpdateCommodityMetadata(ICommodityMetadata commodityMetadata)
		{
			// A new instance is built rather than changing this one, since the fields are
			// readonly; the year and month are copied unchanged.
			return new FutureInstrumentMetadata(UpdateCommodityMetadataImpl(commodityMetadata), ContractYear, ContractMonth);
		}

		public override string ToString()
		{
			return new ToStringUtility(typeof(FutureInstrumentMetadata))
				.AppendBase(base.ToString())
				.Append("ContractYear", ContractYear)
				.Append("ContractMonth", ContractMonth)
				.ToString();
		}

		public override bool Equals(InstrumentMetadata obj)
		{
			if(!base.Equals(obj))
				return false;

			// This cast is reached only after base.Equals returns true; if obj were not a
			// FutureInstrumentMetadata, it would throw InvalidCastException.
			FutureInstrumentMetadata other = (FutureInstrumentMetadata)obj;

			return ContractYear == other.ContractYear &&
				ContractMonth == other.ContractMonth;
		}

		/// <inheritdoc />
		public override bool CanHaveOte
		{
			get { return true; }
		}
	}
}
