/*
 * Holds an instrument's identity, naming, tick and scaling values as one object. The internal
 * constructor sets every member; the protected copy constructor lets subclasses start from an
 * existing instance. UpdateCommodityMetadata returns a fresh object in which the commodity-level
 * values (negative prices, today's volume, DOM permission, exchange id and commodity id) come from
 * the commodity and everything else is kept. Equals requires the same runtime type and compares
 * all fields, so subclasses extend it by calling the base version first and then casting. The
 * virtual flags for expiry and OTE/MVO/UPL default to false for subclasses to override.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using QUAREVIA.Market.Domain.Data;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces;

namespace QUAREVIA.Trader.Domain.Instruments.Data.Metadata
{
	/// <summary>
	/// Encapsulates all the metadata of an instrument.
	/// It is immutable.
	/// </summary>
    [System.Diagnostics.DebuggerDisplay("{DisplayName}, {InstrumentID}")]
	public class InstrumentMetadata : IEquatable<InstrumentMetadata>
	{
		/// <summary>
		/// int.MinValue sentinels for an unset invariant id and an unset contract number.
		/// </summary>
		public const int UNDEFINED_INVARIANT_ID  = int.MinValue;
        public const int UNDEFINED_CONTRACT_NUMBER  = int.MinValue;
        /// <summary>
        /// Backing field for the CommodityId property.
        /// </summary>
        private readonly int _commodityId;

		#region Constructors

		/// <summary>
		/// Arguments map one to one onto members, and no value is checked here;
		/// ClientMetadataAccessImpl validates names, id, tick values and contract number before
		/// caching.
		/// </summary>
		internal InstrumentMetadata(
			int instrumentId,
			int invariantId,
            uint contractNumber,
			string fullNameInGatewayFormat,
			string displayName,
			string description,
			ScaledPrice minTickSize,
			ScaledPrice tickValue,
			string currency,
			HighLowRule highLowRule,
			InstrumentType instrumentType,
			bool priceCanBeNegative,
			bool contractVolumeForToday,
            int displayScaleFromGateway,
            DisplayScale displayScaleFromMetadata,
            bool isDomAllowed,
            int exchangeId,
            int commodityId
			)
		{
			this.InstrumentType = instrumentType;
			InstrumentID = instrumentId;
			InvariantID = invariantId;
            ContractNumber = contractNumber;
			ExchangeId = exchangeId;
			_commodityId = commodityId;

			FullNameInGatewayFormat = fullNameInGatewayFormat;
			DisplayName	=	displayName;
			Description	=	description;
			TickValue = tickValue;
            Currency = currency;
			this.HighLowRule = highLowRule;
			PriceCanBeNegative = priceCanBeNegative;
            ContractVolumeForToday = contractVolumeForToday;
            IsDomAllowed = isDomAllowed;
            MinTickSize = minTickSize;
            // The gateway's integer scale and the metadata-format scale are stored side by side,
            // and Equals compares both.
            PriceScale = displayScaleFromGateway;
            PriceScaleInMetadataFormat = displayScaleFromMetadata;
		}

		/// <summary>
		/// Copies every value from the argument, including the commodity-level ones; subclasses
		/// call it to layer their own fields on top of an existing base.
		/// </summary>
		protected InstrumentMetadata(InstrumentMetadata instrumentMetadata)
			: this(
            instrumentMetadata.InstrumentID,
            instrumentMetadata.InvariantID,
            instrumentMetadata.ContractNumber,
            instrumentMetadata.FullNameInGatewayFormat,
            instrumentMetadata.DisplayName,
            instrumentMetadata.Description,
            instrumentMetadata.MinTickSize,
            instrumentMetadata.TickValue,
            instrumentMetadata.Currency,
            instrumentMetadata.HighLowRule,
            instrumentMetadata.InstrumentType,
            instrumentMetadata.PriceCanBeNegative,
            instrumentMetadata.ContractVolumeForToday,
            instrumentMetadata.PriceScale,
            instrumentMetadata.PriceScaleInMetadataFormat,
            instrumentMetadata.IsDomAllowed,
            instrumentMetadata.ExchangeId,
            instrumentMetadata.CommodityId)
		{
		}

		#endregion

		public readonly InstrumentType InstrumentType;
		public readonly int InstrumentID;
		public readonly int InvariantID;
        public readonly uint ContractNumber;
		public readonly int ExchangeId;
		public readonly string FullNameInGatewayFormat;
		public readonly string DisplayName;
		public readonly string Currency;
		public readonly ScaledPrice MinTickSize;
		public readonly ScaledPrice TickValue;
		public readonly string Description;
        public readonly bool IsDomAllowed;
        /// <summary>
        /// This initialiser runs before the constructor body, which always assigns HighLowRule, so
        /// the value passed in is the one kept.
        /// </summary>
        public readonly HighLowRule HighLowRule = HighLowRule.NoBidHighOrAskLow;
		public bool PriceCanBeNegative;
        public bool ContractVolumeForToday;
        public int PriceScale { get; private set; }
        public int CommodityId
        {
            [DebuggerStepThrough]
            get { return _commodityId; }
        }

        public DisplayScale PriceScaleInMetadataFormat { get; private set; }

        /// <summary>
        /// Base instruments never expire; DerivedInstrumentMetadata overrides this using its
        /// expiration date.
        /// </summary>
        public virtual bool Expired { get { return false; } }
        public virtual bool CanHaveOte { get { return false; } }
        public virtual bool CanHaveMvo { get { return false; } }
        public virtual bool CanHaveUpl { get { return false; } }

        /// <summary>
        /// Always builds a plain InstrumentMetadata, even when called on a subclass, which is why
        /// the derived and option classes override it and re-wrap the result.
        /// </summary>
        internal virtual InstrumentMetadata UpdateCommodityMetadata(ICommodityMetadata commodityMetadata)
        {
            return new InstrumentMetadata(
                this.InstrumentID,
                this.InvariantID,
                this.ContractNumber,
                this.FullNameInGatewayFormat,
                this.DisplayName,
                this.Description,
                this.MinTickSize,
                this.TickValue,
                this.Currency,
                this.HighLowRule,
                this.InstrumentType,
                commodityMetadata.PriceCanBeNegative,
                commodityMetadata.ContractVolumeForToday,
                this.PriceScale,
                this.PriceScaleInMetadataFormat,
                commodityMetadata.IsDomAllowed,
                commodityMetadata.ExchangeId,
                commodityMetadata.CommodityId);
        }

		public override string ToString()
		{
			return 
				new ToStringUtility(typeof(InstrumentMetadata))
				.Append("InstrumentID", InstrumentID)
				.Append("InvariantID", InvariantID)
                .Append("ContractNumber", ContractNumber)
				.Append("FullNameInGatewayFormat", FullNameInGatewayFormat)
				.Append("DisplayName", DisplayName)
				.Append("Description", Description)
				.Append("MinTickSize", MinTickSize)
				.Append("TickValue", TickValue)
				.Append("Currency", Currency)
				.Append("HighLowRule", HighLowRule)
				.Append("InstrumentType", InstrumentType)
				.Append("PriceCanBeNegative", PriceCanBeNegative)
				.Append("ContractVolumeForToday", ContractVolumeForToday)
                .Append("PriceScale", PriceScale)
                .Append("PriceScaleInMetadataFormat", PriceScaleInMetadataFormat)
                .Append("IsDomAllowed", IsDomAllowed)
                .Append("ExchangeId", ExchangeId)
                .Append("CommodityId", CommodityId)
				.ToString();
		}

	    public virtual bool Equals(InstrumentMetadata other)
	    {
	        if (ReferenceEquals(other, null))
	        {
	            return false;
	        }

	        if (ReferenceEquals(this, other))
	        {
	            return true;
	        }

	        // Requiring an exact type match means a base instance never equals a derived one with
	        // the same fields, and it lets subclass Equals overrides cast safely after calling
	        // this one.
	        if (GetType() != other.GetType())
	        {
	            return false;
	        }

	        // The string fields compare by value, so equal names arriving in different messages
	        // still match.
	        return InstrumentID == other.InstrumentID
                   && InvariantID == other.InvariantID
                   && ContractNumber == other.ContractNumber
                   && FullNameInGatewayFormat == other.FullNameInGatewayFormat
                   && DisplayName == other.DisplayName
                   && Description == other.Description
                   && MinTickSize == other.MinTickSize
                   && TickValue == other.TickValue
                   && Currency == other.Currency
                   && HighLowRule == other.HighLowRule
                   && InstrumentType == other.InstrumentType
                   && PriceCanBeNegative == other.PriceCanBeNegative
                   && ContractVolumeForToday == other.ContractVolumeForToday
                   && PriceScale == other.PriceScale
                   && PriceScaleInMetadataFormat == other.PriceScaleInMetadataFormat
                   && IsDomAllowed == other.IsDomAllowed
                   && ExchangeId == other.ExchangeId
                   && CommodityId == other.CommodityId;
	    }

	    public override int GetHashCode()
	    {
            // Hashing only InstrumentID keeps equal objects at equal hashes, since equal objects
            // share the id; different versions of the same instrument simply collide.
            return InstrumentID.GetHashCode();
        }
    }
}
