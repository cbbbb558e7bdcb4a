/*
 * Holds the key codes bound to order-entry actions, plus a list of custom orders, in a form a
 * property grid can edit. Each action is an int property that shares the same KeyEditor and
 * KeyConverter attributes. Clone builds a fresh instance and fills it through CopyTo, which also
 * clones each custom order. ToString combines the names that KeyConverter.GetHotKeys reports with
 * the custom orders.
 */
namespace VeltaLia.Data
{
	using System;
	using System.ComponentModel;

	[TypeConverter(typeof(OrderEntryHotKeyConverter))]
	public class OrderEntryHotKeys : ICloneable
	{
		/// <summary>
		/// Starts as an empty array rather than null, so CopyTo, Clone and ToString can read its
		/// Length or enumerate it on a new instance.
		/// </summary>
		private CustomOrder[] customOrders = new CustomOrder[0];
		/// <summary>
		/// Every key field starts at 0. Whatever KeyConverter shows for 0 is what a fresh instance
		/// displays.
		/// </summary>
		private int breakevenAtmStrategy = 0;
		private int breakevenPosition = 0;
		private int buyAsk = 0;
		private int buyBid = 0;
		private int buyMarket = 0;
		private int cancelLastOrder = 0;
		private int sellAsk = 0;
		private int sellBid = 0;
		private int sellMarket = 0;
		private int closePosition = 0;
		private int closeAtmStrategy = 0;
		private int decreaseLastOrderPrice = 0;
		private int increaseLastOrderPrice = 0;
		private int modifyLastOrderToFill = 0;
		private int reverse = 0;

		/// <summary>
		/// The Buy and Sell properties share one Category string and the other actions share a
		/// second one, so the grid shows them as two groups. RefreshProperties.All makes the grid
		/// re-read every property after this value changes.
		/// </summary>
		[Category("\r\r")]
		[VeltaLia.Gui.Design.DisplayName("Breakeven ATM Strategy")]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)]
		[TypeConverter(typeof(KeyConverter))]
		public int BreakevenAtmStrategy
		{
			get { return breakevenAtmStrategy; }
			set { breakevenAtmStrategy = value; }
		}

		[Category("\r\r")]
		[VeltaLia.Gui.Design.DisplayName("Breakeven Position")]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)]
		[TypeConverter(typeof(KeyConverter))]
		public int BreakevenPosition
		{
			get { return breakevenPosition; }
			set { breakevenPosition = value; }
		}

		[Category("\r")]
		[VeltaLia.Gui.Design.DisplayName("\r\rBuy Ask")]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)]
		[TypeConverter(typeof(KeyConverter))]
		public int BuyAsk
		{
			get { return buyAsk; }
			set { buyAsk = value; }
		}

		[Category("\r")]
		[VeltaLia.Gui.Design.DisplayName("\r\rBuy Bid")]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)]
		[TypeConverter(typeof(KeyConverter))]
		public int BuyBid
		{
			get { return buyBid; }
			set { buyBid = value; }
		}

		[Category("\r")]
		[VeltaLia.Gui.Design.DisplayName("\r\rBuy Market")]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)]
		[TypeConverter(typeof(KeyConverter))]
		public int BuyMarket
		{
			get { return buyMarket; }
			set { buyMarket = value; }
		}

		[Category("\r\r")]
		[VeltaLia.Gui.Design.DisplayName("Cancel last Order")]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)]
		[TypeConverter(typeof(KeyConverter))]
		public int CancelLastOrder
		{
			get { return cancelLastOrder; }
			set { cancelLastOrder = value; }
		}

		/// <summary>
		/// The copy goes through CopyTo, so the clone gets its own CustomOrders array of cloned
		/// elements. Editing it leaves this instance untouched.
		/// </summary>
		public object Clone()
		{
			OrderEntryHotKeys hotKeys = new OrderEntryHotKeys();
			this.CopyTo(hotKeys);
			return hotKeys;
		}

		[Category("\r\r")]
		[VeltaLia.Gui.Design.DisplayName("Close ATM Strategy")]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)]
		[TypeConverter(typeof(KeyConverter))]
		public int CloseAtmStrategy
		{
			get { return closeAtmStrategy; }
			set { closeAtmStrategy = value; }
		}

		[Category("\r\r")]
		[VeltaLia.Gui.Design.DisplayName("Close Position")]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)]
		[TypeConverter(typeof(KeyConverter))]
		public int ClosePosition
		{
			get { return closePosition; }
			set { closePosition = value; }
		}

		/// <summary>
		/// Overwrites every key property on the target and replaces its CustomOrders with a new
		/// array. A property added to the class must also be added here, or Clone will drop it. The
		/// array is read before the target is written, so passing this instance as its own target
		/// keeps the same values.
		/// </summary>
		public void CopyTo(OrderEntryHotKeys hotKeys)
		{
			hotKeys.BreakevenAtmStrategy		= this.BreakevenAtmStrategy;
			hotKeys.BreakevenPosition			= this.BreakevenPosition;
			hotKeys.BuyAsk						= this.BuyAsk;
			hotKeys.BuyBid						= this.BuyBid;
			hotKeys.BuyMarket					= this.BuyMarket;

			hotKeys.SellAsk						= this.SellAsk;
			hotKeys.SellBid						= this.SellBid;
			hotKeys.SellMarket					= this.SellMarket;

			hotKeys.CancelLastOrder				= this.CancelLastOrder;
			hotKeys.ClosePosition				= this.ClosePosition;
			hotKeys.CloseAtmStrategy			= this.CloseAtmStrategy;
			hotKeys.DecreaseLastOrderPrice		= this.DecreaseLastOrderPrice;
			hotKeys.IncreaseLastOrderPrice		= this.IncreaseLastOrderPrice;
			hotKeys.ModifyLastOrderToFill		= this.ModifyLastOrderToFill;
			hotKeys.Reverse						= this.Reverse;

			// Each element is copied with its own Clone, so a null element in CustomOrders throws
			// here.
			hotKeys.CustomOrders	= new CustomOrder[this.CustomOrders.Length];
			for (int i = 0; i < this.CustomOrders.Length; i++)
				hotKeys.CustomOrders[i] = (CustomOrder) this.CustomOrders[i].Clone();
		}

		/// <summary>
		/// Browsable(false) hides the array from the property grid, so custom orders are edited
		/// through some other path than this grid.
		/// </summary>
		[Browsable(false)]
		public CustomOrder[] CustomOrders
		{
			get { return customOrders; }
			set { customOrders = value; }
		}
		
		[Category("\r\r")]
		[VeltaLia.Gui.Design.DisplayName("Decrease Last Order Price")]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)]
		[TypeConverter(typeof(KeyConverter))]
		public int DecreaseLastOrderPrice
		{
			get { return decreaseLastOrderPrice; }
			set { decreaseLastOrderPrice = value; }
		}

		[Category("\r\r")]
		[VeltaLia.Gui.Design.DisplayName("Increase Last Order Price")]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)]
		[TypeConverter(typeof(KeyConverter))]
		public int IncreaseLastOrderPrice
		{
			get { return increaseLastOrderPrice; }
			set { increaseLastOrderPrice = value; }
		}

		[Category("\r\r")]
		[VeltaLia.Gui.Design.DisplayName("Modify Last Order To Fill")]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)]
		[TypeConverter(typeof(KeyConverter))]
		public int ModifyLastOrderToFill
		{
			get { return modifyLastOrderToFill; }
			set { modifyLastOrderToFill = value; }
		}

		[Category("\r\r")]
		[VeltaLia.Gui.Design.DisplayName("Reverse")]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)]
		[TypeConverter(typeof(KeyConverter))]
		public int Reverse
		{
			get { return reverse; }
			set { reverse = value; }
		}

		[Category("\r")]
		[VeltaLia.Gui.Design.DisplayName("\r\rSell Ask")]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)]
		[TypeConverter(typeof(KeyConverter))]
		public int SellAsk
		{
			get { return sellAsk; }
			set { sellAsk = value; }
		}

		[Category("\r")]
		[VeltaLia.Gui.Design.DisplayName("\r\rSell Bid")]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)]
		[TypeConverter(typeof(KeyConverter))]
		public int SellBid
		{
			get { return sellBid; }
			set { sellBid = value; }
		}

		[Category("\r")]
		[VeltaLia.Gui.Design.DisplayName("\r\rSell Market")]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)]
		[TypeConverter(typeof(KeyConverter))]
		public int SellMarket
		{
			get { return sellMarket; }
			set { sellMarket = value; }
		}

		public override string ToString()
		{
			string data = string.Empty;
			// Joins the custom orders with '/' and no leading separator. With orders that print as
			// "A" and "B", data becomes "A/B". With none it stays empty.
			foreach (CustomOrder o in this.CustomOrders)
			{
				if (data.Length > 0)
					data += '/';

				data += o.ToString();
			}

			// Every name from GetHotKeys is appended after a single space. The custom-order text
			// follows the last name with no separator at all.
			string hkString = "Order Entry Hot Keys:";
			foreach (string name in VeltaLia.Data.KeyConverter.GetHotKeys(this))
			{
				hkString += ' ' + name;
			}
			hkString += data;
			return hkString;
		}
	}
}
