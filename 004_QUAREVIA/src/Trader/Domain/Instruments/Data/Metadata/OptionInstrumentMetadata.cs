/*
 * Adds a strike price and a future-style flag to derived metadata. The flag decides which P&L
 * measures apply: OTE only for future-style options, MVO and UPL only for all others. A commodity
 * update rebuilds the whole chain of objects and reads the future-style flag afresh from the
 * commodity.
 */
using System.Diagnostics;
using QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.Domain.Instruments.Data.Communication;

namespace QUAREVIA.Trader.Domain.Instruments.Data.Metadata
{
	/// <summary>
	/// Encapsulates all the metadata of an option.
	/// </summary>
	public sealed class OptionInstrumentMetadata : DerivedInstrumentMetadata
	{
		private readonly bool _isFutureStyleOption;
		public readonly ScaledPrice StrikePrice;

		public OptionInstrumentMetadata(DerivedInstrumentMetadata derivedInstrumentMetadata,
			ScaledPrice strikePrice,
			bool isFutureStyleOption)
			: base(derivedInstrumentMetadata)
		{
			StrikePrice = strikePrice;
			_isFutureStyleOption = isFutureStyleOption;
		}

        internal override InstrumentMetadata UpdateCommodityMetadata(ICommodityMetadata commodityMetadata)
        {
            // The strike is kept, but the future-style flag is re-read from the commodity, so a
            // commodity change can flip CanHaveOte, CanHaveMvo and CanHaveUpl.
            return new OptionInstrumentMetadata(
                UpdateCommodityMetadataImpl(commodityMetadata),
                this.StrikePrice,
                commodityMetadata.IsFutureStyleOption());
        }

		public override string ToString()
		{
			return new ToStringUtility(typeof(OptionInstrumentMetadata))
				.AppendBase(base.ToString())
				.Append("StrikePrice", StrikePrice)
				.Append("IsFutureStyleOption", _isFutureStyleOption)
				.ToString();
		}

		public override bool Equals(InstrumentMetadata obj)
		{
			if (!base.Equals(obj))
			{
				return false;
			}
			// This cast is safe because base.Equals has already confirmed both objects are exactly
			// this type.
			var other = (OptionInstrumentMetadata) obj;
			return StrikePrice == other.StrikePrice
					&& _isFutureStyleOption == other._isFutureStyleOption;
		}

		public override int GetHashCode()
		{
			// XORs in the strike's hash; equal objects share both the id and the strike, so the
			// hash stays consistent with Equals.
			return base.GetHashCode() ^ StrikePrice.GetHashCode();
		}

		#region Overrides of DerivedInstrumentMetadata

        public override bool CanHaveMvo
        {
            [DebuggerStepThrough]
            get { return !_isFutureStyleOption; }
        }

        public override bool CanHaveUpl
        {
            [DebuggerStepThrough]
            get { return !_isFutureStyleOption; }
        }

        /// <summary>
        /// Exactly one side holds: a future-style option reports OTE true and MVO/UPL false, and
        /// any other option reports the reverse.
        /// </summary>
        public override bool CanHaveOte
        {
            [DebuggerStepThrough]
            get { return _isFutureStyleOption; }
        }

		#endregion
	}
}
