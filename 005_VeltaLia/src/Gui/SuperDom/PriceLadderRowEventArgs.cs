namespace VeltaLia.Gui.SuperDom
{
    #region Using declarations

	using System;
    using System.ComponentModel; // Required for Browsable attribute
	using VeltaLia.Cbi;
    using System.Windows.Forms;

	#endregion
    
	/// <summary>
    /// This class holds the details of a click on a row of the price ladder
    /// </summary>
	public class PriceLadderRowEventArgs : EventArgs
	{
		#region Variables
		private OrderAction			action;
		/// <summary>
		/// These defaults never reach a reader, because the only constructor assigns every field
		/// from its arguments.
		/// </summary>
		private int					column					= 1;
		private int					limitOffset;
		private MouseButtons		mouseButton				= MouseButtons.Left;
		private Operation			operation;
		private OrderCollection		orders;
		private OrderType			orderType				= OrderType.Limit;
		private double				price;
		private int					requiredQuantity;
		#endregion
		
        #region Accessor

        /// <summary>
        /// Defines the action of the click
        /// </summary>
        [Browsable(false)]
        public OrderAction Action
        {
            get 
			{ 
				return action; 
			}
        }
		
		/// <summary>
		/// Browsable(false) keeps this value out of property grids, as on the other properties; it
		/// is runtime click data, not a setting.
		/// </summary>
		[Browsable(false)]
		public int Column
		{
			get { return column; }
		}

		/// <summary>
		/// Defines the limit offset of the click
		/// </summary>
		[Browsable(false)]
		public int LimitOffset
		{
			get { return limitOffset; }
		}
		
		[Browsable(false)]
		public MouseButtons MouseButton
		{
			get
			{
				return mouseButton;
			}
		}

        /// <summary>
        /// Defines the operation of the click
        /// </summary>
        [Browsable(false)]
        public Operation Operation
        {
            get 
			{ 
				return operation; 
			}
        }

		/// <summary>
		/// Defines the orders that are near the click
		/// </summary>
		[Browsable(false)]
		public OrderCollection Orders
		{
			get { return orders; }
		}
		
		[Browsable(false)]
		public OrderType OrderType
		{
			get
			{
				return orderType;
			}
		}

		/// <summary>
		/// Defines the price of the click
		/// </summary>
		[Browsable(false)]
		public double Price
		{
			get { return price; }
		}
		
		/// <summary>
		/// Defines the required quantity of the click
		/// </summary>
		[Browsable(false)]
		public int RequiredQuantity
		{
			get { return requiredQuantity; }
		}
		
		#endregion

		#region Methods
		/// <summary>
		/// This internal constructor handles instantiating a new instance of the PriceLadderRowEventArgs
		/// </summary>
		/// <param name="action">The action of the click</param>
		/// <param name="column">The column associated with the click</param>
		/// <param name="operation">The operation of the click</param>
		/// <param name="orders">The orders near the clicked price</param>
		/// <param name="price">The price of the click</param>
		/// <param name="requiredQuantity">The required quantity of the click</param>
		internal PriceLadderRowEventArgs(OrderAction action, int column, Operation operation, OrderCollection orders, OrderType orderType, double price, int requiredQuantity, int limitOffset, MouseButtons mouseButton)
		{
			// Every field is set only here and the properties have no setters, so all handlers of
			// one click read the same values and none can change them. Being internal, only code
			// in this assembly can create the event.
			this.action				= action;
			this.column				= column;
			this.limitOffset		= limitOffset;
			this.mouseButton		= mouseButton;
			this.operation			= operation;
			// Stored as passed, without a null check, so handlers should not assume a collection
			// is present.
			this.orders				= orders;
			this.orderType			= orderType;
			// Kept as the double passed in, with no rounding here.
			this.price				= price;
			this.requiredQuantity	= requiredQuantity;
		}
		#endregion
    }
}
