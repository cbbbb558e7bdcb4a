using System;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol
{
    /// <summary>
    /// Gathers information about an error.
    /// </summary>
    public sealed class RejectMessage
    {
        #region Public Members

        /// <summary>
        /// Reject message.
        /// </summary>
        public readonly string MessageBody;

        /// <summary>
        /// Indicates when the reject was received by the QUAREVIA Gateway. Will be 0 for rejects of type
        /// REJECT_ORDER_ATP_SHUTOFF_* that are not caused by an order.
        /// </summary>
        public readonly DateTime When;

        /// <summary>
        /// Reject code (1-1000).
        /// </summary>
        public readonly int RejectCode;

        /// <summary>
        /// GUID provided by the client for the requested order action.
        /// </summary>
        public readonly Guid OrderActionGuid;

        /// <summary>
        /// Order action type requested.
        /// </summary>
        public readonly OrderActionType OrderActionType;

        /// <summary>
        /// Order ID as known by the QUAREVIA gateway system. Available for all order actions, and unavailable for account
        /// actions.
        /// </summary>
        public readonly int OrderActionOrderId;

        /// <summary>
        /// Order_client_order_id as provided by the client with the place order request. Will be returned for any
        /// reject caused by an Order Action, regardless of whether this value was provided by the client. This means
        /// that if 0 (zero) is returned for this value, it indicates that either 0 (zero) was provided as the
        /// Order_client_order_id, or that it was not provided on Place Order requests with Reject Message responses,
        /// or that the reject was not caused by an order.
        /// </summary>
        public readonly GatewayId ClientOrderId;

        /// <summary>
        /// Order_client_order_id of the oldest order in the replace chain, as provided by the client with the place order request.
        /// Will be returned for any reject caused by a replace order, regardless of whether this value was provided by the client.
        /// This means that if 0 (zero) is returned for this value, it indicates that either 0 (zero) was provided as the
        /// Order_client_order_id, or that it was not provided on Place Order requests with Reject Message responses,
        /// or that the reject was not caused by a replace order.
        /// </summary>
        public readonly GatewayId OriginalClientOrderId;

        /// <summary>
        /// Initializes new instance of <code>RejectMessage</code> message by supplied protocol buffers object.
        /// </summary>
        /// <param name="message">Instance of protocol buffers object</param>
        public RejectMessage(
            GatewayReject message
            )
        {
            //
            // Check and convert arguments.
            //
            GatewayUtilities.CheckREJECTStructure(message);

            //
            // Save converted values in fields.
            //
            MessageBody = message.Message;
            // Structure checks run before conversion, so required fields such as the GUID and
            // reject code are expected to be present.
            RejectCode = GatewayUtilities.ConvertIntFromGWFormat(message.RejectCode);
            // When may hold the protocol's zero value for shutoff rejects that no order caused.
            When = GatewayUtilities.ConvertDateTimeFromGWFormat(message.When);
            OrderActionGuid = new Guid(message.OrderActionGuid);
            OrderActionType = GatewayUtilities.ConvertOrderActiondTypeFromGWFormat(message.OrderActionType);
            // The order id is optional because account actions carry none.
            OrderActionOrderId = GatewayUtilities.ConvertIntFromGWFormatOptional(message.OrderActonOrderId);
            // Zero here is ambiguous: it may be a real client id, an omitted id, or a reject not
            // caused by an order.
            ClientOrderId = message.ClientOrderId;
            OriginalClientOrderId = message.OriginalClientOrderId;
        }

        #endregion
    }
}
