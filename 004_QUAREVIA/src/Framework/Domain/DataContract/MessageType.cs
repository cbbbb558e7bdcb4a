/*
 * Byte codes of top-level message types, which ISerializationObject pairs with a subtype byte.
 */
namespace QUAREVIA.Framework.Domain.DataContract
{
    public enum MessageType : byte
    {
        /// <summary>
        /// Undefined is 0 and so the default of an unset field.
        /// </summary>
        Undefined = 0,
        DomainDependedMessagesBegin = 1,
        Trade = 2,
        RawExchangeData = 8,
        MetricValue = 10,
        ClientMetricValue = 11,
        /// <summary>
        /// Values mix hex and decimal. Since 30 is 0x1e, the Force codes run unbroken from 0x17 to
        /// 0x1f, and MetadataUpdate follows at 0x20.
        /// </summary>
        ForceCspecSend = 0x17,
        ForceSelectionFileSend = 0x18,
        ForcePrefixFileSend = 0x19,
        ForceTouchSend = 0x1a,
        ForceGatewayExport = 0x1b,
        ForceMTFileExport = 0x1c,
        ForceFastSlowDiff = 0x1d,
        ForceClearDOM = 30,
        ForceSessionLabelsSend = 0x1f,
        MetadataUpdate = 0x20,
        MarketObject = 40,
        MetricMessage = 0x29,
        FrameworkMessage = 0x2a,
        NewsObject = 0x2d,
        TestObject = 0x33,
        MobileServer = 0x34,
        ProcessBrowserMessage = 0x35,
        ForceFlushNewsServersCache = 0x36
    }
}
