/*
 * Two shared enums: the kind of scale a value uses, and how far a request for a value has got.
 */
namespace QUAREVIA.Market.Domain.Data
{
    public enum ScaleType
    {
        Decimal,
        Binary,
        Fractional
    }

    public enum ValueRequestState
    {
        NotRequested,
        RequestInProgress,
        Available,
        Unavailable
    }
}
