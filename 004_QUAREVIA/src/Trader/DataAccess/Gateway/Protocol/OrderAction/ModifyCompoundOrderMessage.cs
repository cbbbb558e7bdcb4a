/*
 * Describes a request to modify a compound order for one account and converts it into a
 * MODCORDERType gateway item. Child messages are kept in insertion order, coming either from the
 * constructor array or from the Add methods. The implicit conversion wraps each child's XMLItem in
 * an ADDORDERType. CreateDoc performs that conversion and stores the result as OrderActionItem
 * before the base class builds the document, so children added later appear only in documents
 * created after they were added.
 */
using System;
using System.Collections;
using QUAREVIA.Trader.DataAccess.Gateway;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction
{
    public sealed class ModifyCompoundOrderMessage : GatewayOrderActionMessage, ICompoundOrderMessage
    {
        private readonly GatewayId _compoundOrderId;
        private readonly CompoundOrderType _compoundType;
        private readonly ArrayList _orders = new ArrayList();

	    private readonly Guid _compoundGuidFromClient;

        public ModifyCompoundOrderMessage(CompoundOrderType compoundType, Guid compoundGuidFromClient, GatewayId orderId, int accountId) :
            this(compoundType, compoundGuidFromClient, orderId, accountId, null)
        {

        }

        /// <summary>
        /// A zero or negative account id throws ArgumentException before anything is stored. A
        /// non-null orders array is copied into a new ArrayList, so later changes to the caller's
        /// array do not reach this message; with null, the empty list from the field initializer is
        /// kept.
        /// </summary>
        public ModifyCompoundOrderMessage(CompoundOrderType compoundType, Guid compoundGuidFromClient, GatewayId orderId, int accountId, object[] orders)
        {
            if (accountId <= 0)
            {
                throw new ArgumentException("accountID must be a positive value, is " + accountId, "accountId");
            }
            AccountId = accountId;

            _compoundOrderId = orderId;
            _compoundType = compoundType;

            _compoundGuidFromClient = compoundGuidFromClient;

            if (orders != null)
            {
                _orders = new ArrayList(orders);
            }
        }

        public static implicit operator MODCORDERType(ModifyCompoundOrderMessage value)
        {
            MODCORDERType orderInfo = new MODCORDERType();
            orderInfo.ACCTID = new GatewayAccountId();
            orderInfo.ACCTID.Value = value.AccountId.ToString();
            orderInfo.cotype = CompoundTypeConvertor.GetMODCORDERTypeCotype(value._compoundType);

            // The GatewayId is turned into the order id string through its explicit cast.
            orderInfo.corderid = (string)value._compoundOrderId;

            orderInfo.AddOrders = new ADDORDERType[value._orders.Count];

            // The modify guid comes from the inherited ActionGuid, not from the client compound
            // guid held in _compoundGuidFromClient.
            orderInfo.modcguid = value.ActionGuid.ToString();

            for (int i = 0; i < value._orders.Count; i++)
            {
                orderInfo.AddOrders[i] = new ADDORDERType();
                // Every stored entry must implement IOrderMessage. For any other entry the as-cast
                // yields null, and reading XMLItem then throws NullReferenceException.
                IOrderMessage singleOrder = value._orders[i] as IOrderMessage;
                orderInfo.AddOrders[i].Item = singleOrder.XMLItem;
            }

            return orderInfo;
        }

        #region ICompoundOrderMessage Members
			public Guid CompoundGuidFromClient
	        {
		        get { return _compoundGuidFromClient; }
	        }

	        public GatewayId CompoundOrderIdFromClient
	        {
		        get { return _compoundOrderId; }
	        }

	        public CompoundOrderType CompoundType
	        {
		        get { return _compoundType; }
	        }

	        public IEnumerable AllMessages
            {
                get { return _orders; }
            }

            public void AddPlaceOrderMessage(PlaceOrderMessage placeMessage)
            {
                _orders.Add(placeMessage);
            }

            public void AddUseWorkingOrder(UseWorkingOrder workingOrder)
            {
                _orders.Add(workingOrder);
            }

            public void AddWorkingCompoundOrder(UseWorkingCompoundOrder workingCompoundOrder)
            {
                _orders.Add(workingCompoundOrder);
            }

            public void AddPlaceCompoundOrderMessage(PlaceCompoundOrderMessage compoundOrder)
            {
                _orders.Add(compoundOrder);
            }
            #endregion

        protected override GatewayXmlRoot CreateDoc()
        {
            // The order item has to be assigned before base.CreateDoc runs, and converting here
            // picks up every child added up to this moment.
            OrderActionItem = (MODCORDERType)this;
            return base.CreateDoc();
        }

    }
}
