/*
 * Read-mostly contracts for the instrument metadata graph. An exchange holds commodities, a
 * commodity holds instruments, and an instrument may hold derived instruments; an option commodity
 * holds option series, which in turn hold option instruments. Each link appears three ways: a
 * getter for the object, a Set method to attach it, and an Id getter for its number. Collections
 * come with Add/Remove methods that report a bool and with nullable counts. Every interface also
 * extends ISerializable, IAssignable and ICloneable.
 */
namespace QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces
{
    using QUAREVIA.Framework.Domain.DataContract;
    using QUAREVIA.Market.Domain.Data;
    using QUAREVIA.Market.Domain.Metadata.Instrument.Enums;
    using QUAREVIA.Market.Domain.Metadata.Instrument.EventArgs;
    using QUAREVIA.Market.Domain.Metadata.Protocol.Enums;
    using QUAREVIA.Market.Domain.Metadata.Sessions.Interfaces;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// An option linked to its series. OptionSeries has only a getter, so SetOptionSeries is the
    /// one way this interface offers to change the link, and OptionSeriesId gives the series by
    /// number.
    /// </summary>
    public interface IBaseOptionInstrumentMetadata : IDerivedInstrumentMetadata, IInstrumentMetadata, ISerializable, IAssignable, ICloneable
    {
        IOptionSeriesMetadata OptionSeries { get; }
        void SetOptionSeries(IOptionSeriesMetadata optionSeries);

        int OptionSeriesId { get; }
    }

    public interface ICommodityMetadata : ISerializable, IAssignable, ICloneable
    {
        int CommodityId { get; }
        TickerPlantCommodityType CommodityType { get; }

        ICurrencyMetadata Currency { get; }
        void SetCurrency(ICurrencyMetadata currency);
        int CurrencyId { get; }

        DisplayScale DisplayScale { get; }

        IExchangeMetadata Exchange { get; }
        void SetExchange(IExchangeMetadata exchange);
        /// <summary>
        /// ExchangeId is an int here, while IInstrumentMetadata.ExchangeId is a uint, so comparing
        /// the two needs a cast.
        /// </summary>
        int ExchangeId { get; }

        string ExchangeCommodityName { get; }
        string Description { get; }
        string ExtendedDescription { get; }
        CSpecType CSpecType { get; }
        string CSpecTypeCode { get; }
        string CountryCode { get; }

        ICurrencyMetadata ForeignCurrency { get; }
        void SetForeignCurrency(ICurrencyMetadata foreignCurrency);
        int ForeignCurrencyId { get; }

        IList<IInstrumentMetadata> Instruments { get; }
        IInstrumentMetadata GetInstrument(int instrumentId);

        /// <summary>
        /// The count is nullable, so callers must handle null apart from 0; the same holds for
        /// InstrumentsCountOfType and the other counts in these interfaces. AddInstrument and
        /// RemoveInstrument report their outcome as a bool, which callers should check.
        /// </summary>
        int? InstrumentsCount { get; }
        bool AddInstrument(IInstrumentMetadata instrument);
        bool RemoveInstrument(IInstrumentMetadata instrument);
        int? InstrumentsCountOfType(InstrumentType instrumentType);

        bool IsTradeable { get; }
        uint LegacyLookupExchangeId { get; }
        double MinTickSize { get; }
        string Name { get; }
        bool PriceCanBeNegative { get; }
        bool ContractVolumeForToday { get; }
        IList<TickSizeByDTE> TickSizeByDTE { get; }
        IList<TickSizeByPrice> TickSizeByPrice { get; }
        double TickValue { get; }

        bool IsDomAllowed { get; }
        bool IsSendImpliedDom { get; }

        int InitialMargin { get; }
        int MaintenanceMargin { get; }

        string LimitMove { get; }
        string QuotedIn { get; }
        string ContractSize { get; }
        string Note { get; }
        /// <summary>
        /// This is a raw short, matching the short base of the OptionStyle enum, so it can be cast
        /// to that enum; any value other than 1 has no name there.
        /// </summary>
        short OptionStyle { get; }

        event EventHandler<InstrumentMetadataChangedEventArgs> InstrumentAdded;
        event EventHandler<InstrumentMetadataChangedEventArgs> InstrumentRemoved;

        IList<PrefixMetadata> PrefixMetadata { get; }
    }

    public interface ICurrencyMetadata : ISerializable, IAssignable, ICloneable
    {
        int CurrencyId { get; }
        string CurrencyName { get; }
    }

    public interface IDerivedInstrumentMetadata : IInstrumentMetadata, ISerializable, IAssignable, ICloneable
    {
        IInstrumentMetadata UnderlyingInstrument { get; }
        void SetUnderlyingInstrument(IInstrumentMetadata underlyingInstrument);
        int UnderlyingInstrumentId { get; }
    }

    public interface IExchangeMetadata : ISerializable, IAssignable, ICloneable
    {
        int ExchangeId { get; }
        string Abbreviation { get; }
        string Name { get; }
        /// <summary>
        /// SupportedCSpecType is a flags enum whose bit values differ from CSpecType's numbers;
        /// CSpecType.Stocks is 9 while HasStocks is 32, for example. Converting between the two
        /// therefore needs an explicit mapping, not a cast.
        /// </summary>
        SupportedCSpecType SupportedCSpecTypes { get; }

        IList<ICommodityMetadata> Commodities { get; }
        bool AddCommodity(ICommodityMetadata commodity);
        bool RemoveCommodity(ICommodityMetadata commodity);
    }

    public interface IFutureInstrumentMetadata : IDerivedInstrumentMetadata, IInstrumentMetadata, ISerializable, IAssignable, ICloneable
    {
        DateTime FirstNoticeDate { get; }

        int ContractYear { get; }
        int ContractMonth { get; }
        bool IsMostActive { get; }
        PeriodType PeriodType { get; }
        int PeriodValue { get; }
    }

    /// <summary>
    /// The base instrument contract that each more specific instrument interface here extends. It
    /// carries identity numbers, naming and display data, tick terms, expiry and dialect lookups.
    /// </summary>
    public interface IInstrumentMetadata : ISerializable, IAssignable, ICloneable
    {
        ICommodityMetadata Commodity { get; }
        void SetCommodity(ICommodityMetadata commodity);

        IList<IInstrumentMetadata> DerivedInstruments { get; }
        bool AddDerivedInstrument(IInstrumentMetadata instrument);
        bool RemoveDerivedInstrument(IInstrumentMetadata instrument);
        int? DerivedInstrumentsCount { get; }

        string FullName { get; }

        DisplayScale DisplayScale { get; }
        string InstrumentFamily { get; }
        string DisplayName { get; }
        string CurrencyName { get; }

        double MinTickSize { get; }
        double TickValue { get; }

        string Description { get; }
        string ExtendedDescription { get; }

        CSpecType CSpecType { get; }
        string CSpecTypeCode { get; }

        HighLowRule HighLowRule { get; }
        InstrumentType InstrumentType { get; }

        bool HasMVO { get; }
        bool HasOTE { get; }
        bool HasUPL { get; }

        int InstrumentId { get; }
        bool IsTradeable { get; }
        bool CanTransmit { get; }

        uint LegacyLookupExchangeId { get; }
        string ExchangeInstrumentName { get; }
        uint ExchangeId { get; }

        DateTime ExpirationDate { get; }
        DateTime ExpirationDateTime { get; }
        /// <summary>
        /// IsExpired takes the reference time as an argument instead of reading a clock, so the
        /// caller decides which moment counts and can pass a fixed time in tests; the parameter is
        /// named for a UTC time.
        /// </summary>
        bool IsExpired(DateTime currentUtcTime);

        int CommodityId { get; }
        int InvariantId { get; }
        /// <summary>
        /// InvariantId and ContractNumber are the two keys that IInstrumentParserContract resolves
        /// instruments by.
        /// </summary>
        int ContractNumber { get; }

        DisplayScale ContractScale { get; }
        string GatewayInstrumentName { get; }
        /// <summary>
        /// CalculatedTickSize, DialectMetadataCache, RelativeOrder and SymbolPrefixId are the only
        /// members of this interface with setters, so any holder of the interface can change them.
        /// </summary>
        double CalculatedTickSize { get; set; }

        string BondAliasName { get; }
        string BondAliasDescription { get; }

        /// <summary>
        /// Dialect metadata is keyed by a byte code. Besides this Get/Add pair, a dictionary keyed
        /// the same way is exposed through DialectMetadataCache with a setter, so it can be read or
        /// replaced as a whole.
        /// </summary>
        DialectMetadata GetDialectMetadata(byte dialectcode);
        void AddDialectMetadata(byte dialectCode, DialectMetadata dialectMetadata);
        Dictionary<byte, DialectMetadata> DialectMetadataCache { get; set; }
        int RelativeOrder { get; set; }
        int SymbolPrefixId { get; set; }

        bool HasTickSizeDateRule { get; }
    }

    /// <summary>
    /// An option commodity adds an exercise type and an option series collection. The collection
    /// follows the same pattern as instruments: a list, lookup by id, bool Add/Remove, a nullable
    /// count, and added/removed events.
    /// </summary>
    public interface IOptionCommodityMetadata : ICommodityMetadata, ISerializable, IAssignable, ICloneable
    {
        ExerciseType ExerciseType { get; }

        IList<IOptionSeriesMetadata> OptionSeries { get; }
        IOptionSeriesMetadata GetOptionSeries(int optionSeriesId);
        bool AddOptionSeries(IOptionSeriesMetadata optionSeries);
        bool RemoveOptionSeries(IOptionSeriesMetadata optionSeries);
        int? OptionSeriesCount { get; }

        event EventHandler<OptionSeriesEventArgs> OptionSeriesAdded;
        event EventHandler<OptionSeriesEventArgs> OptionSeriesRemoved;
    }

    public interface IOptionInstrumentMetadata : IBaseOptionInstrumentMetadata, IDerivedInstrumentMetadata, IInstrumentMetadata, ISerializable, IAssignable, ICloneable
    {
        OptionType OptionType { get; }
        double StrikePrice { get; }
        int SymbolicStrike { get; }
    }

    /// <summary>
    /// One option series: an expiry, its option instruments, a strike-price scale and symbol, and a
    /// link back to an IOptionCommodityMetadata, which is narrower than the ICommodityMetadata that
    /// instruments link to.
    /// </summary>
    public interface IOptionSeriesMetadata : ISerializable, IAssignable, ICloneable
    {
        int OptionSeriesId { get; }

        DateTime ExpirationDate { get; }

        IList<IBaseOptionInstrumentMetadata> Instruments { get; }
        bool AddInstrument(IBaseOptionInstrumentMetadata instrument);
        bool RemoveInstrument(IBaseOptionInstrumentMetadata instrument);
        int? InstrumentsCount { get; }

        DisplayScale StrikePriceScale { get; }

        string Symbol { get; }

        IOptionCommodityMetadata Commodity { get; }
        void SetCommodity(IOptionCommodityMetadata commodity);

        int CommodityId { get; }

        int LeadingDigitsRemovedFromStrikeSymbol { get; }
        int TrailingDigitsRemovedFromStrikeSymbol { get; }
        int DerivedFromInstrumentKey { get; }

        event EventHandler<InstrumentMetadataChangedEventArgs> InstrumentAdded;
        event EventHandler<InstrumentMetadataChangedEventArgs> InstrumentRemoved;

        int RelativeOrder { get; }
    }

    /// <summary>
    /// Each value is a single bit, so values combine with |; HasFutures | HasStocks is 4 + 32 = 36,
    /// and membership is tested with &amp; or HasFlag. No member is 0, so an exchange that supports
    /// none holds an unnamed value.
    /// </summary>
    [Flags]
    public enum SupportedCSpecType
    {
        HasCashes = 1,
        HasCurrencies = 2,
        HasFutures = 4,
        HasIndices = 8,
        HasReports = 16,
        HasStocks = 32,
        HasFixedIncomes = 64
    }
}
