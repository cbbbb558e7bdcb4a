/*
 * Serializes outgoing GatewayXmlRoot documents and turns incoming ones into typed response
 * messages. A single static XmlSerializer, an empty namespace set and a payload-type-to-factory
 * map are created once in the static constructor and shared by all instances. Decoding takes the
 * server-to-client element, parses its session id and picks the factory by the exact runtime type
 * of the payload. A missing root, another kind of root or an unregistered payload gives null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enablements;
using QUAREVIA.Trader.DataAccess.Resources;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction;
using System.Collections;
using QUAREVIA.Trader.Core.Utility;

namespace QUAREVIA.Trader.DataAccess.Gateway
{
    /// <summary>
    /// <para>The class implements IGatewayTransformer interface.</para>
    /// <para>Does serialization and deserialization of data transferred over network</para>
    /// </summary>
    internal sealed class XmlTransformerImpl : IGatewayTransformer
    {
        private static readonly XmlSerializerNamespaces _xmlnsEmpty;
        private static readonly XmlSerializer _xmlSerializer;
        private static readonly IDictionary<Type, GatewayResponseMessage.IGatewayResponseMessageFactory> _factories;

        static XmlTransformerImpl()
        {
            // An empty prefix and namespace pair stops XmlSerializer from adding its default xsi
            // and xsd namespace declarations to the root.
            _xmlnsEmpty = new XmlSerializerNamespaces(new[] { new XmlQualifiedName(string.Empty, string.Empty) });
            _xmlSerializer = new XmlSerializer(typeof(GatewayXmlRoot));
            _factories = new Dictionary<Type, GatewayResponseMessage.IGatewayResponseMessageFactory>();
            // Each message type adds its own factory; registering the same payload type twice
            // would throw, and the type initializer would then fail.
            LogonAckMessage.RegisterFactory(_factories);
            S2CQueryResponse.RegisterFactory(_factories);
            OrderEventMessage.RegisterFactory(_factories);
            CMessageMessage.RegisterFactory(_factories);
            PasswordChangeAckMessage.RegisterFactory(_factories);
            LogoffAckMessage.RegisterFactory(_factories);
            EnvironmentChangeMessage.RegisterFactory(_factories);
            ForcedLogoffMessage.RegisterFactory(_factories);
        }

        #region IGatewayTransformer Members

        public string SerializeGatewayXmlRoot(GatewayXmlRoot message)
        {
            var output = new StringBuilder();
            using (var xw = XmlWriter.Create(output, new XmlWriterSettings { Indent = false }))
            {
                // The XML declaration is written by hand with only a version, followed by a
                // DOCTYPE naming the root "O" and the order DTD.
                xw.WriteProcessingInstruction("xml", "version='1.0'");
                xw.WriteDocType("O", null, "order4_7.dtd", null);
                _xmlSerializer.Serialize(xw, message, _xmlnsEmpty);
            }
            return output.ToString();
        }

        public GatewayXmlRoot DeserializeGatewayXmlRoot(Stream dataStream)
        {
            try
            {
                // The as cast gives null for any other root type. XmlSerializer reports malformed
                // input as InvalidOperationException, which is logged and turned into a null
                // result.
                return _xmlSerializer.Deserialize(dataStream) as GatewayXmlRoot;
            }
            catch (InvalidOperationException ex)
            {
                ComponentHome<ILogger>.GetComponent().Error("Deserialization failed", ex);
            }
            return null;
        }

        public GatewayResponseMessage DecodeGatewayXmlRoot(GatewayXmlRoot gatewayXmlRoot)
        {
            if (gatewayXmlRoot == null)
            {
                return null;
            }

            var gwServerToClient = gatewayXmlRoot.Item as GatewayServerToClient;
            if (null == gwServerToClient)
            {
                return null;
            }

            // int.Parse throws if the session id is missing or not numeric; this is not caught
            // here.
            var sessionId = int.Parse(gwServerToClient.SessionId);

            var gatewayResponse = gwServerToClient.Item;

            GatewayResponseMessage.IGatewayResponseMessageFactory factory;
            // The lookup uses the exact runtime type, so a subclass of a registered payload type
            // is not matched.
            if (!_factories.TryGetValue(gatewayResponse.GetType(), out factory))
            {
                return null;
            }
            return factory.GetMessage(gatewayResponse, sessionId);
        }

        public GatewayResponseMessage GetMessage(string messageString)
        {
            using (var reader = new StringReader(messageString))
            {
                // Unlike DeserializeGatewayXmlRoot, deserialization errors here are not caught and
                // reach the caller.
                var modRoot = _xmlSerializer.Deserialize(reader) as GatewayXmlRoot;
                return DecodeGatewayXmlRoot(modRoot);
            }
        }

        public XmlSerializer Serializer
        {
            get { return _xmlSerializer; }
        }

        #endregion

    }
}
