using System;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;

namespace QUAREVIA.Market.Domain.Data
{
    /// <summary>
    /// Base class for information about requested placing order.
    /// </summary>
    public class PlaceOrderInfo
    {
        #region Public Constructors

        /// <summary>
        /// Constructs a PlaceOrderInfo instance.
        /// </summary>
        /// <param name="orderSide">Side of the order (Buy or Sell only).</param>
        public PlaceOrderInfo(PriceType priceType, OrderSide orderSide)
        {
            // Only the price type is checked; the side is stored as given.
            QUAREVIAUtils.VerifyArgument(PriceType.Undefined != priceType, "Invalid type of price!");

            // Both properties have private setters and are set only here, so an instance does not
            // change after construction.
            this.PriceType = priceType;
            this.OrderSide = orderSide;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets order side.
        /// </summary>
        public OrderSide OrderSide { get; private set; }

        /// <summary>
        /// Gets order price type
        /// </summary>
        public PriceType PriceType { get; private set; }

        #endregion
    }

	/// <summary>
	/// Class contains data about requested order.
	/// </summary>
	public sealed class PlaceDefaultOrderInfo : PlaceOrderInfo
    {
        #region Public Constructor

        /// <summary>
        /// Creates PlaceDefaultOrderInfo instance with specified number of contracts.
		/// </summary>
		/// <param name="orderType">Order type.</param>
        /// <param name="orderSide">Side of the order (Buy or Sell only).</param>
        /// <param name="priceType">Type of price used.</param>
		/// <param name="orderSize">Size of placed order.</param>
        public PlaceDefaultOrderInfo(DefaultOrderType orderType, PriceType priceType, OrderSide orderSide, int orderSize)
            : base(priceType, orderSide)
        {
            // The size must be at least 1. The base constructor runs first, so an undefined price
            // type is reported before a bad size.
            QUAREVIAUtils.VerifyArgument(orderSize > 0, "Invalid size of order!");

			this.OrderType = orderType;
			this.OrderSize = orderSize;
        }

        #endregion

		#region Public Properties

		/// <summary>
		/// Gets order type.
		/// </summary>
		public DefaultOrderType OrderType { get; private set; }

        /// <summary>
        /// Gets number of contracts.
        /// </summary>
        public int OrderSize { get; private set; }

		#endregion
	}
}
