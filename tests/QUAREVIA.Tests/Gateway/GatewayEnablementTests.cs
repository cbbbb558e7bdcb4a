/*
 * Sets up one gateway's instrument permission, order enablements and a disallowed trading
 * interface, then logs on and checks what the enablement provider and the account report for
 * account 101. All gateway settings must come before rig.LogOn, since changes made after logon
 * would not be part of what is read. Unlisted order types, durations and contracts come back
 * unsupported.
 */
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enablements;
using QUAREVIA.Trader.Domain.OrderRouting.Account;
using QUAREVIA.Trader.Domain.OrderRouting.OrderEnablement;
using QuareviaServers;
using Xunit;

namespace QUAREVIA.Tests.Gateway
{
    /// <summary>The gateway's order and trading interface enablements, as the configured AccountManager and EnablementProvider read them at logon.</summary>
    [Collection("ComponentManager")]
    public class GatewayEnablementTests
    {
        [Fact]
        public void TheAccountMayPlaceOnlyTheEnabledOrdersInTheEnabledInterfaces()
        {
            using (var rig = new GatewayRig(1, new GatewayServer.Account { Id = 101, FcmId = 5, FcmName = "Broker", Name = "ACC101" }))
            {
                rig.Gateway.AllowInstrument(101, "F.US.EPZ6", 2);
                // Market orders for the day or good till cancelled; limit orders all-or-none for the day.
                rig.Gateway.SetOrderEnablements(5, "F.US.EPZ6", "1:0.3;2:1.1");
                // FCM 5 is account 101's FcmId, so both this setting and the enablements above
                // apply to that account.
                rig.Gateway.DisallowTradingInterface(5, 9);
                rig.LogOn();

                var provider = ComponentHome<IOrderEnablementProvider>.GetComponent();
                ContractEnablement enablement = GatewayRig.OnContext(() => provider.GetContractEnablement(101, "F.US.EPZ6"));
                Assert.True(enablement.GetOrderTypeEnablements(EnablementsOrderType.Market).IsSupported(EnablementsOrderDuration.GTC, EnablementsOrderModifier.WITHOUTINSTRUCTIONS));
                // FOK is not among the durations enabled for market orders, so it is refused.
                Assert.False(enablement.GetOrderTypeEnablements(EnablementsOrderType.Market).IsSupported(EnablementsOrderDuration.FOK, EnablementsOrderModifier.WITHOUTINSTRUCTIONS));
                Assert.True(enablement.GetOrderTypeEnablements(EnablementsOrderType.Limit).IsSupported(EnablementsOrderDuration.DAY, EnablementsOrderModifier.AON));
                // Stop orders are absent from the enablement string, so trading them is not
                // supported at all.
                Assert.False(enablement.GetOrderTypeEnablements(EnablementsOrderType.Stop).TradingSupported);
                // A contract with no enablements set on the gateway supports no market trading.
                Assert.False(GatewayRig.OnContext(() => provider.GetContractEnablement(101, "F.US.CLZ6")).GetOrderTypeEnablements(EnablementsOrderType.Market).TradingSupported);

                IAccount account = GatewayRig.OnContext(() => ComponentHome<IAccountManager>.GetComponent().GetAccount(101));
                // Interfaces are checked per account: for 101, OrderView is enabled and
                // DynamicDOMTrader is not.
                Assert.True(GatewayRig.OnContext(() => account.CheckEnabledForTradingInterface(TradingInterfaceEnablements.OrderView, true)));
                Assert.False(GatewayRig.OnContext(() => account.CheckEnabledForTradingInterface(TradingInterfaceEnablements.DynamicDOMTrader, true)));
            }
        }
    }
}
