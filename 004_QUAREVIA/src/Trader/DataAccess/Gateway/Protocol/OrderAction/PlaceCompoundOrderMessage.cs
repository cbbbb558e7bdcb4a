using System;
using System.Collections;
using System.Globalization;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction
{
    /// <summary>
    /// for internal use only (as return value of a public method)
    /// </summary>
    public sealed class PlaceCompoundOrderMessage : GatewayOrderActionMessage, IOrderMessage, ICompoundOrderMessage
    {
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="compoundType">OCO, OSO, Entry, etc</param>
        /// <param name="accountId">account Id (gateway internal number)</param>
        public PlaceCompoundOrderMessage(CompoundOrderType compoundType, int accountId)
        {
            // The compound order id starts empty and partial-fill execution starts off; both have
            // private setters, so no other class can change them after construction.
            AccountId = accountId;
            CompoundType = compoundType;
            CompoundOrderIdFromClient = GatewayId.Empty;
            ExecuteOnPartialFill = false;
        }

        /// <summary>
        /// Adds a place order to this compound order.
        /// </summary>
        /// <param name="placeMessage">the order to add</param>
        public void AddPlaceOrderMessage(PlaceOrderMessage placeMessage)
        {
            // Every Add method clears the cached XML, so the next conversion rebuilds it with the
            // new child included.
            _orders.Add(placeMessage);
            // the cached pcoXML structure is now out of sync - recreate it next time it is needed
            _pcoXML = null;
        }

        /// <summary>
        /// Adds a working order to this compound order.
        /// </summary>
        /// <param name="workingOrder">the order to add</param>
        public void AddUseWorkingOrder(UseWorkingOrder workingOrder)
        {
            _orders.Add(workingOrder);
            // the cached pcoXML structure is now out of sync - recreate it next time it is needed
            _pcoXML = null;
        }

        /// <summary>
        /// Adds a working compound order to this compound order.
        /// </summary>
        /// <param name="workingCompoundOrder">the order to add</param>
        public void AddWorkingCompoundOrder(UseWorkingCompoundOrder workingCompoundOrder)
        {
            _orders.Add(workingCompoundOrder);
            // the cached pcoXML structure is now out of sync - recreate it next time it is needed
            _pcoXML = null;
        }

        /// <summary>
        /// Adds a compound order to this compound order.
        /// </summary>
        /// <param name="compoundOrder">the order to add</param>
        public void AddPlaceCompoundOrderMessage(PlaceCompoundOrderMessage compoundOrder)
        {
            // Only direct self-nesting is rejected; a cycle through an intermediate compound order
            // is not detected.
            if (compoundOrder == this)
                throw new ArgumentException("AddPlaceCompoundOrderMessage provides cycling in hierarchy.", "compoundOrder");
            _orders.Add(compoundOrder);
            // the cached pcoXML structure is now out of sync - recreate it next time it is needed
            _pcoXML = null;
        }

        // the original XML message - lazily created from the operator GatewayPlaceCompoundOrder
        private GatewayPlaceCompoundOrder _pcoXML;

        // list of individual orders
        private readonly ArrayList _orders = new ArrayList();

        #region OVERRIDES

        /// <summary>
        /// The first conversion builds the XML and caches it; later calls return the same instance
        /// until another order is added.
        /// </summary>
        public static implicit operator GatewayPlaceCompoundOrder(PlaceCompoundOrderMessage placeCompoundOrderMessage)
        {
            //lazily create the original pcoXML message
            if (placeCompoundOrderMessage._pcoXML == null)
            {
                placeCompoundOrderMessage._pcoXML = new GatewayPlaceCompoundOrder();
                placeCompoundOrderMessage._pcoXML.CompoundOrderType = CompoundTypeConvertor.GetPCOTypeCotype(placeCompoundOrderMessage.CompoundType);
                placeCompoundOrderMessage._pcoXML.PlaceCompoundOrderGuid = placeCompoundOrderMessage.ActionGuid.ToString();
                placeCompoundOrderMessage._pcoXML.CompoundOrderId = placeCompoundOrderMessage.CompoundOrderIdFromClient;
                placeCompoundOrderMessage._pcoXML.ExecuteOnPartialFill = placeCompoundOrderMessage.ExecuteOnPartialFill.ToGatewayBoolean();
                // The array is sized to the current child count, and each child's pos is its
                // zero-based index in insertion order, e.g. three children get "0", "1", "2".
                placeCompoundOrderMessage._pcoXML.CompoundOrders = new CORDERType[placeCompoundOrderMessage._orders.Count];
                int i = 0;

                // Every stored child must implement IOrderMessage, or the foreach cast throws
                // InvalidCastException.
                foreach (IOrderMessage message in placeCompoundOrderMessage._orders)
                {
                    var ci = new CORDERType();
                    ci.pos = i.ToString(CultureInfo.InvariantCulture);
                    // A nested compound order supplies its XMLItem through this same operator, so
                    // child XML is built recursively.
                    ci.Item = message.XMLItem;
                    placeCompoundOrderMessage._pcoXML.CompoundOrders[i] = ci;
                    i++;
                }
            }
            return placeCompoundOrderMessage._pcoXML;
        }

        protected override GatewayXmlRoot CreateDoc()
        {
            // The operator is applied before base.CreateDoc, so the base builds the document from
            // the current compound XML.
            OrderActionItem = (GatewayPlaceCompoundOrder)this;
            return base.CreateDoc();
        }

        #endregion

        public bool ExecuteOnPartialFill { get; private set; }

        /// <summary>
        /// Order type on the order card
        /// </summary>
        public CompoundOrderType CompoundType { get; private set; }

        public Guid CompoundGuidFromClient
        {
            get { return ActionGuid; }
        }

        public GatewayId CompoundOrderIdFromClient { get; private set; }

        /// <summary>
        /// Contains all place order/place compound order messages 
        /// </summary>
        public IEnumerable AllMessages
        {
            get { return _orders; }
        }

        object IOrderMessage.XMLItem
        {
            get { return (GatewayPlaceCompoundOrder)this; }
        }
    }
}
