/*
 * Builds the gateway request that activates all orders matching a set of filters. The constructor
 * checks and keeps the filters and the activation time. CreateDoc turns them into an
 * ACTIVATEALLORDERSType whose ORDERSPEC array holds one entry per filter, in filter order. That
 * item is stored in OrderActionItem before the base CreateDoc runs.
 */
using System;
using System.Linq;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction
{
    /// <summary>Activates every parked or pending order matching any of the filters, one ORDERSPEC per filter.</summary>
    public class ActivateAllMessage : GatewayOrderActionMessage
    {
        public readonly AllOrdersFilter[] Filters;
        public readonly DateTime ActivationTime;

        public ActivateAllMessage(AllOrdersFilter[] filters, DateTime activationTime)
        {
            // Rejects a null or empty array and any null element, so toOrderSpec never sees a null
            // filter and the request always carries at least one ORDERSPEC. The array is kept by
            // reference, not copied.
            if (filters == null || filters.Length == 0 || filters.Any(f => f == null))
                throw new ArgumentException("Filters must hold at least one filter and no null one", "filters");

            Filters = filters;
            ActivationTime = activationTime;
        }

        protected override GatewayXmlRoot CreateDoc()
        {
            // Assigned before base.CreateDoc is called, so anything the base reads from
            // OrderActionItem already holds this request; actguid comes from the inherited
            // ActionGuid.
            OrderActionItem = new ACTIVATEALLORDERSType
            {
                when = ActivationTime.ToGatewayString(),
                actguid = ActionGuid.ToString(),
                ORDERSPEC = Filters.Select(toOrderSpec).ToArray()
            };
            return base.CreateDoc();
        }

        private static ORDERSPECType toOrderSpec(AllOrdersFilter filter)
        {
            // A Side other than Buy or Sell maps to SIDEALL, and a Which other than All maps to
            // UNTRIGGERED. The account ID is written with invariant culture, so 12345 becomes
            // "12345" whatever the user's locale.
            return new ORDERSPECType
            {
                ACCTID = new GatewayAccountId { Value = filter.AccountID.ToString(System.Globalization.CultureInfo.InvariantCulture) },
                Parked = filter.Parked.ToGatewayBoolean(),
                Side = filter.Side == AllOrderFilterSide.Buy ? GatewayOrderSideFilter.SIDEBUY
                    : filter.Side == AllOrderFilterSide.Sell ? GatewayOrderSideFilter.SIDESELL : GatewayOrderSideFilter.SIDEALL,
                sym = filter.Symbol,
                which = filter.Which == AllOrderFilterWhich.All ? ORDERSPECTypeWhich.ALL : ORDERSPECTypeWhich.UNTRIGGERED,
                CurrentDayOnly = filter.CurrentDayOnly.ToGatewayBoolean()
            };
        }
    }
}
