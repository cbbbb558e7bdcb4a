using System;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction
{
    /// <summary>
    /// Order cancellation request class.
    /// </summary>
    public sealed class CancelOrderMessage : GatewayOrderActionMessage
    {
        private readonly GatewayCancelOrder _cancelXML;
        private GatewayAccountId _accountIDXML;

        /// <summary> Orer id </summary>
        public readonly GatewayId OrderId;

        /// <summary> Cancelation time </summary>
        public readonly DateTime CancelTime;

        /// <summary>
        /// Create an instance of <see cref="CancelOrderMessage"/> with all mandatory fields.
        /// </summary>
        /// <param name="orderId">Platform order id</param>
        /// <param name="orderGuid">Source order GUID (indentifies client's order)</param>
        /// <param name="accountID">Source order account id</param>
        /// <param name="cancelTime">Time of creating cancel message</param>
        public CancelOrderMessage(GatewayId orderId, Guid orderGuid, int accountID, DateTime cancelTime)
        {
            // Validation runs before any field is set, so a rejected message leaves nothing
            // half-built.
            if (!orderId.IsValid)
                throw new ArgumentException("OrderId must be initialize.", "orderId");

            if (accountID <= 0)
                throw new ArgumentException(String.Concat("accountID must be a positive value, is ", accountID), "accountID");
            
            OrderId = orderId;
            OrderGuid = orderGuid;
            CancelTime = cancelTime;
            AccountId = accountID;

            _cancelXML = new GatewayCancelOrder();
            _cancelXML.TimeStamp = CancelTime.ToGatewayString();
            _cancelXML.OrderId = (string)OrderId;
            // Generate BizGuid to identify delivered cancel alert.
            _cancelXML.CancelGuid = ActionGuid.ToString();

            // parsing data from input parameters
            setAccountID(accountID);
        }

        /// <summary>Creates gateway block content.</summary>
        /// <returns><see cref="GatewayXmlRoot"/> which can be translated to XmlNode.</returns>
        protected override GatewayXmlRoot CreateDoc()
        {
            // The item is assigned here because the base CreateDoc reads OrderActionItem when it
            // builds the document.
            OrderActionItem = _cancelXML;

            return base.CreateDoc();
        }

        private void setAccountID(int accountID)
        {
            _accountIDXML = new GatewayAccountId();
            _accountIDXML.Value = accountID.ToString();
            _cancelXML.AccountId = _accountIDXML;
        }
    }
}
