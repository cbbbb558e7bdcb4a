/*
 * Registers the Trade and BestBidAsk message types with the serialization factory.
 */
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Market.Domain.Data.Quote;

namespace QUAREVIA.Market.Domain.Data
{
  public static class MessageRegistrator
  {
    public static void RegisterMessages()
    {
      // Each message id is MessageType.DomainDependedMessagesBegin plus the byte value of its
      // DomainDependedMessages member, so the two members must map to different ids.
      SerializationFactory.RegisterMessage(MessageType.DomainDependedMessagesBegin + (byte)DomainDependedMessages.Trade, typeof(Trade));
      // The security buffer carries best bid/ask quotes beside the trades (SecBufMessageWrapper).
      SerializationFactory.RegisterMessage(MessageType.DomainDependedMessagesBegin + (byte)DomainDependedMessages.BestBidAsk, typeof(BestBidAsk));
    }
  }
}
