/*
 * Checks how gateway XML is produced by XmlTransformerImpl. A limit place-order message is
 * serialized, read back, compared field by field, and serialized again to the very same text. A
 * second test checks that the all-or-none modifier shows up as type="AON". Both tests first
 * register the logger, a UE name provider and a local configurator rooted in a temp folder, and
 * only then build messages.
 */
using System;
using System.IO;
using System.Text;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.DataAccess.Configuration;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.UEName;
using Xunit;

namespace QUAREVIA.Tests.DataAccess
{
    /// <summary>
    /// Shares the collection that serializes tests using DataAccessComponents.
    /// </summary>
    [Collection(DataAccessComponents.Collection)]
    public class GatewayXmlRoundTripTests
    {
        [Fact]
        public void PlaceLimitOrderSurvivesSerializeAndDeserialize()
        {
            DataAccessComponents.RegisterLogger();
            DataAccessComponents.Register<IUENameProvider>(new ApiUENameProvider("T"));
            // The order number provider is one per process: made by an earlier test of the configured
            // library, it keeps using the local configurator.
            DataAccessComponents.Register<ILocalConfigurator>(new LocalConfiguratorImpl(Path.Combine(Path.GetTempPath(), "QUAREVIA.Tests"), ComponentHome<ILogger>.GetComponent()));
            var transformer = new XmlTransformerImpl();
            var placed = new DateTime(2024, 3, 15, 14, 30, 5, 250, DateTimeKind.Utc);
            var message = new PlaceOrderMessage(42, "F.US.EPH24", 3, OrderSide.Buy, false, false,
                new PlaceOrderMetrics(), placed) { SessionId = 7 };
            // Turns the message into a day limit order at 4500.25; the price goes through
            // ScaledPrice.
            message.NewLimitOrder(ScaledPrice.CreateScaledPriceSafe(4500.25m), OrderDuration.Day);

            // The serialized text must carry the "<!DOCTYPE O" declaration checked next.
            string xml = transformer.SerializeGatewayXmlRoot(message.GetXmlRoot());
            Assert.Contains("<!DOCTYPE O", xml);

            GatewayXmlRoot back;
            // The text is fed back as ASCII bytes; the stream is disposed once deserialization has
            // read it.
            using (var stream = new MemoryStream(Encoding.ASCII.GetBytes(xml)))
                back = transformer.DeserializeGatewayXmlRoot(stream);

            // Each IsType step checks one level of the tree and casts it: root, client-to-server,
            // order action, place order, and finally the limit order.
            var c2s = Assert.IsType<GatewayClientToServer>(back.Item);
            // Values come back as strings, so session 7 reads as "7".
            Assert.Equal("7", c2s.SessionId);
            var action = Assert.IsType<GatewayOrderAction>(c2s.Item);
            var po = Assert.IsType<GatewayPlaceOrder>(action.Item);
            Assert.Equal("F.US.EPH24", po.FullGatewayName);
            Assert.Equal("42", po.AccountId.Value);
            Assert.Equal(message.ActionGuid.ToString(), po.PlaceOrderGuid);
            // 250 ms in the source time is written as ".250", with no zone suffix.
            Assert.Equal("2024-03-15T14:30:05.250", po.When);
            Assert.Equal(GatewayBoolean.True, po.ManualOrder);
            Assert.Equal(GatewayDurationType.Day, po.Duration.Type);
            var limit = Assert.IsType<GatewayLimitOrder>(po.OrderItem);
            Assert.Equal(GatewayOrderSide.Buy, limit.Side);
            // Size 3 and the limit price are compared as strings; the price keeps its two
            // decimals.
            Assert.Equal("3", limit.Size);
            Assert.Equal("4500.25", limit.LimitPrice);
            // Serializing what was read back gives the very same text.
            Assert.Equal(xml, transformer.SerializeGatewayXmlRoot(back));
        }

        [Fact]
        public void AnAllOrNoneOrderCarriesItsExecutionInstruction()
        {
            DataAccessComponents.RegisterLogger();
            DataAccessComponents.Register<IUENameProvider>(new ApiUENameProvider("T"));
            DataAccessComponents.Register<ILocalConfigurator>(new LocalConfiguratorImpl(Path.Combine(Path.GetTempPath(), "QUAREVIA.Tests"), ComponentHome<ILogger>.GetComponent()));
            var message = new PlaceOrderMessage(42, "F.US.EPH24", 3, OrderSide.Buy, false, false,
                new PlaceOrderMetrics(), new DateTime(2024, 3, 15, 14, 30, 5, DateTimeKind.Utc));
            message.NewLimitOrder(ScaledPrice.CreateScaledPriceSafe(4500.25m), OrderDuration.Day);
            // The modifier is applied after the limit order is set; the test only checks that
            // type="AON" appears in the text.
            message.ApplyAONModifier();

            Assert.Contains("type=\"AON\"", new XmlTransformerImpl().SerializeGatewayXmlRoot(message.GetXmlRoot()));
        }
    }
}
