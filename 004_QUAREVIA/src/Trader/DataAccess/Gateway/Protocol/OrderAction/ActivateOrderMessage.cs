/*
 * Prepares a gateway request that activates an existing order at a given time. The constructor
 * validates the order and account ids and fills the activation element once, using the action GUID
 * from the base class. CreateDoc attaches that element before the base class builds the document.
 */
using System;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction
{
	public sealed class ActivateOrderMessage : GatewayOrderActionMessage
	{
		private readonly ACTIVATEORDERType _activateOrderXML;
		private GatewayAccountId _accountIDXML;

		public readonly DateTime ActivationTime;
		public readonly GatewayId OrderId;

		/// <summary>
		/// Throws ArgumentException for an uninitialized order id or an account id of zero or less.
		/// </summary>
		public ActivateOrderMessage(GatewayId orderId, Guid orderGuid, int accountID, DateTime activationTime)
		{
			if (!orderId.IsValid)
			{
				throw new ArgumentException("OrderId must be initialized.", "orderId");
			}
			if (accountID <= 0)
			{
				throw new ArgumentException("accountID must be positive but is " + accountID, "accountID");
			}

			ActivationTime = activationTime;
			OrderId = orderId;
			OrderGuid = orderGuid;
			AccountId = accountID;

			_activateOrderXML = new ACTIVATEORDERType();
			_activateOrderXML.when = ActivationTime.ToGatewayString();
			_activateOrderXML.actguid = ActionGuid.ToString();
			_activateOrderXML.orderid = (string)OrderId;
			setAccountID(accountID);
		}

		protected override GatewayXmlRoot CreateDoc()
		{
			OrderActionItem = _activateOrderXML;
			return base.CreateDoc();
		}

		private void setAccountID(int accountID)
		{
			_accountIDXML = new GatewayAccountId();
			_accountIDXML.Value = accountID.ToString();
			_activateOrderXML.ACCTID = _accountIDXML;
		}
	}
}
