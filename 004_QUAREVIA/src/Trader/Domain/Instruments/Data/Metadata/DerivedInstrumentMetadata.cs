/*
 * Extends InstrumentMetadata with an underlying instrument id, a date-only expiration, a relative
 * order and a transmit flag, and carries these through expiry, copying, commodity updates, text
 * output and equality. A commodity update builds a new object instead of changing this one, and
 * the subclass copy constructor reuses the public one.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces;
using QUAREVIA.Trader.Core.Utility;

namespace QUAREVIA.Trader.Domain.Instruments.Data.Metadata
{
	/// <summary>
	/// Encapsulates all the metadata of an instrument that is derived from another instrument.
	/// It is immutable.
	/// </summary>
	public class DerivedInstrumentMetadata : InstrumentMetadata
	{
		public readonly int UnderlyingInstrumentId;
		public readonly DateTime ExpirationDate;
		public readonly int RelativeOrder;
        private readonly bool _canTransmit;

		public DerivedInstrumentMetadata(InstrumentMetadata instrumentMetadata,
			int underlyingInstrumentId, DateTime expirationDate, int relativeOrder, bool canTransmit)
			: base(instrumentMetadata)
		{
			UnderlyingInstrumentId = underlyingInstrumentId;
			// Only the date part is kept, so an expiration given with a time of 15:30 is stored as
			// midnight of that day; Expired and Equals therefore work in whole days.
			ExpirationDate = expirationDate.Date;
			RelativeOrder = relativeOrder;
            _canTransmit = canTransmit;
		}


		protected DerivedInstrumentMetadata(DerivedInstrumentMetadata derivedInstrumentMetadata)
			: this(derivedInstrumentMetadata, derivedInstrumentMetadata.UnderlyingInstrumentId,
			derivedInstrumentMetadata.ExpirationDate, 
			derivedInstrumentMetadata.RelativeOrder, 
            derivedInstrumentMetadata._canTransmit)
		{
		}

        /// <summary>
        /// The instrument counts as expired from the UTC day after ExpirationDate onward, and never
        /// while _canTransmit is true. For example, for an expiration on day D the result is false
        /// for all of D and true from D+1, unless transmission is allowed.
        /// </summary>
        public override bool Expired { get { return DateTime.UtcNow.Date > ExpirationDate && !_canTransmit; } }

        internal override InstrumentMetadata UpdateCommodityMetadata(ICommodityMetadata commodityMetadata)
        {
            // Delegates to the protected helper so that OptionInstrumentMetadata can reuse the
            // derived rebuild and wrap its result.
            return UpdateCommodityMetadataImpl(commodityMetadata);
        }

        protected DerivedInstrumentMetadata UpdateCommodityMetadataImpl(ICommodityMetadata commodityMetadata)
        {
            // base.UpdateCommodityMetadata returns a plain InstrumentMetadata with the commodity
            // fields replaced; the four derived fields are then copied back onto it.
            return new DerivedInstrumentMetadata(
                base.UpdateCommodityMetadata(commodityMetadata),
                this.UnderlyingInstrumentId,
                this.ExpirationDate,
                this.RelativeOrder,
                this._canTransmit);
        }

        public override string ToString()
        {
            return new ToStringUtility(typeof(DerivedInstrumentMetadata))
                .AppendBase(base.ToString())
                .Append("UnderlyingInstrumentId", UnderlyingInstrumentId)
                .Append("ExpirationDate", ExpirationDate)
                .Append("RelativeOrder", RelativeOrder)
                .Append("CanTransmit", _canTransmit)
                .ToString();
        }

        public override bool Equals(InstrumentMetadata obj)
        {
            if (!base.Equals(obj))
            {
                return false;
            }
            // This cast cannot fail, because base.Equals has already returned false for null or
            // for a different runtime type.
            DerivedInstrumentMetadata other = (DerivedInstrumentMetadata)obj;

            return UnderlyingInstrumentId == other.UnderlyingInstrumentId
                && ExpirationDate == other.ExpirationDate
                && RelativeOrder == other.RelativeOrder
                && _canTransmit == other._canTransmit;
        }
    }
}
