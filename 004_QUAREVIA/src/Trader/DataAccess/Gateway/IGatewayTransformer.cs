using System.IO;
using System.Xml.Serialization;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;

namespace QUAREVIA.Trader.DataAccess.Gateway
{
    /// <summary>Serializes and decodes the gateway XML documents.</summary>
    [QUAREVIA.Trader.Core.ComponentFramework.ComponentName("GatewayTransformer")]
    public interface IGatewayTransformer
    {
        string SerializeGatewayXmlRoot(GatewayXmlRoot message);

        /// <summary>The document the stream holds; null when it is not a gateway document.</summary>
        GatewayXmlRoot DeserializeGatewayXmlRoot(Stream dataStream);

        /// <summary>The message a server-to-client document carries; null when no message type decodes it.</summary>
        GatewayResponseMessage DecodeGatewayXmlRoot(GatewayXmlRoot gatewayXmlRoot);

        GatewayResponseMessage GetMessage(string messageString);

        XmlSerializer Serializer { get; }
    }
}
