/*
 * Lets existing working orders be referenced as items of a compound order. UseWorkingOrder names
 * one order by account, gateway order ID and client GUID; UseWorkingCompoundOrder names a compound
 * order by its client GUID and gateway ID. Both are immutable after construction. Each exposes its
 * protocol item only through the explicit IOrderMessage.XMLItem, which builds a new UWOType or
 * UWCOType on every read.
 */
using System;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction
{
    /// <summary>A working order that becomes an item of a compound order (UWO).</summary>
    public sealed class UseWorkingOrder : IOrderMessage
    {
        public UseWorkingOrder(int accountId, GatewayId orderId, Guid guidFromClient)
        {
            AccountID = accountId;
            OrderId = orderId;
            GuidFromClient = guidFromClient;
        }

        public int AccountID { get; private set; }

        public GatewayId OrderId { get; private set; }

        public Guid GuidFromClient { get; private set; }

        object IOrderMessage.XMLItem
        {
            get
            {
                // The GUID is written in its default hyphenated form and the account ID with
                // invariant culture, so the XML text never depends on the current locale.
                return new UWOType
                {
                    orderid = OrderId,
                    poguid = GuidFromClient.ToString(),
                    ACCTID = new GatewayAccountId { Value = AccountID.ToString(System.Globalization.CultureInfo.InvariantCulture) }
                };
            }
        }
    }

    /// <summary>A working compound order that becomes an item of a compound order (UWCO).</summary>
    public sealed class UseWorkingCompoundOrder : IOrderMessage
    {
        public UseWorkingCompoundOrder(Guid compoundGuidFromClient, GatewayId compoundOrderId)
        {
            CompoundGuidFromClient = compoundGuidFromClient;
            CompoundOrderId = compoundOrderId;
        }

        public Guid CompoundGuidFromClient { get; private set; }

        public GatewayId CompoundOrderId { get; private set; }

        object IOrderMessage.XMLItem
        {
            // Unlike UWO, this item carries no account ID, only the compound order's client GUID
            // and gateway ID.
            get { return new UWCOType { pcoguid = CompoundGuidFromClient.ToString(), corderid = CompoundOrderId }; }
        }
    }
}
