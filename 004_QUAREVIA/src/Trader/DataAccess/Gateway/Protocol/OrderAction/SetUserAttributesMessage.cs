/*
 * Builds a gateway order action that replaces an order's comment for one account. The constructor
 * fills a GatewaySetUserAttributes payload with the order id, a new request GUID, the account id
 * and a single comment attribute. CreateDoc then attaches that payload as the action item before
 * the base class builds the XML root, so the payload prepared in the constructor is what gets
 * sent.
 */
using System;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction
{
    /// <summary>
    /// Represents the SetUserAttributes order math action.
    /// </summary>
    public sealed class SetUserAttributesMessage : GatewayOrderActionMessage
    {
        private readonly GatewaySetUserAttributes _modifyXML;

        /// <summary>
        /// Initializes a new instance of the <see cref="SetUserAttributesMessage"/> class.
        /// </summary>
        /// <param name="orderGuid">The order GUID.</param>
        /// <param name="orderId">The order id.</param>
        /// <param name="accountId">The account id.</param>
        /// <param name="newOrderComment">The new order comment.</param>
        public SetUserAttributesMessage(Guid orderGuid, GatewayId orderId, int accountId, string newOrderComment)
        {
            OrderGuid = orderGuid;
            AccountId = accountId;

            _modifyXML = new GatewaySetUserAttributes();

            _modifyXML.OrderId = orderId.ToString();
            // Each instance gets its own fresh request GUID, so two messages for the same order
            // and comment still carry different request ids.
            _modifyXML.RequestGuid = Guid.NewGuid().ToString();

            GatewayAccountId id = default(GatewayAccountId);
            id.Value = accountId.ToString();
            _modifyXML.AccountId = id;

            _modifyXML.UserAttributes = new GatewayUserAttributes();
            // The list holds exactly one attribute, under the order-comment name, so this message
            // replaces only the comment.
            GatewayUserAttribute attribute = new GatewayUserAttribute(GatewayUserAttribute.OrderCommentAttributeName, newOrderComment);
            _modifyXML.UserAttributes.UserAttributesList.Add(attribute);
        }

        /// <summary>
        /// Creates the document.
        /// </summary>
        protected override GatewayXmlRoot CreateDoc()
        {
            // The item must be assigned before the base call, because the base builds the document
            // from OrderActionItem.
            OrderActionItem = _modifyXML;
            return base.CreateDoc();
        }
    }
}
