using System;


namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction
{
    /// <summary>
    /// IOrderMessage implementation that describes the compound orderGuid message.
    /// </summary>
    /// <exclude/>
    public sealed class CompoundOrderGuid : IOrderMessage
    {
        #region Constructor

        /// <summary>
        /// CompoundOrderGuid constructor.
        /// </summary>
        /// <param name="orderGuid">Order guid.</param>
        public CompoundOrderGuid(Guid orderGuid)
        {
            _orderGuid = orderGuid;
        }

        #endregion

        /// <summary>
        /// Compound order guid new.
        /// </summary>
        public Guid OrderGuidInClient
        {
            get { return _orderGuid; }
        }

        #region IOrderMessage Members

        /// <summary>
        /// The guid is sent in its default string form, with hyphens.
        /// </summary>
        object IOrderMessage.XMLItem
        {
            get
            {
                return new GatewayCompoundOrderGuid { PlaceOrderGuid = _orderGuid.ToString() };
            }
        }

        #endregion


        #region Private data

        private Guid _orderGuid;
        #endregion
    }
}
