/*
 * Enums that label quote corrections, market conditions, trade sale properties, and workup
 * direction and state. The byte-backed ones keep each value to one byte.
 */
namespace QUAREVIA.Market.Domain.Data.Quote
{
    public enum CorrectionOperationType
    {
        ExchangeDelete,
        FilterDelete,
        InsertAtBegining,
        InsertAtEnd,
        InsertUpdateAtEnd
    }

    public enum CorrectionQuoteType
    {
        Bba,
        Trade
    }

    public enum MarketCondition : byte
    {
        /// <summary>
        /// Undefined is 0, so a zero-initialized MarketCondition reads as Undefined.
        /// </summary>
        Undefined = 0,
        Regular = 1,
        Fast = 2,
        Panic = 3,
    }

    public enum SalesProperty : byte
    {
        Explicit,
        Implied,
        Estimated,
        Combined,
    }

    public enum SalesSubProperty : byte
    {
        Regular = 0,
        Spread = 1,
        ExchangeForPhysical = 2,
        StrategyLeg = 4
    }

    public enum WorkupDirection : byte
    {
        Hit,
        Take
    }

    public enum WorkupState : byte
    {
        /// <summary>
        /// Numbering starts at 1, with Private through Open following as 2 to 6, so
        /// default(WorkupState) is 0, which matches no member.
        /// </summary>
        Reset = 1,
        Private,
        Public,
        AggressivePrivate,
        AggressivePublic,
        Open
    }
}
