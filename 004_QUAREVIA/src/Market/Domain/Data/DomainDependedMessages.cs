namespace QUAREVIA.Market.Domain.Data
{
    /// <summary>
    /// The market messages numbered from MessageType.DomainDependedMessagesBegin.
    /// </summary>
    public enum DomainDependedMessages : byte
    {
        Trade = 1,
        BestBidAsk = 2
    }
}
