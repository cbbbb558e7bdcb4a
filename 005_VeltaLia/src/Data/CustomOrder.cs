/*
 * Describes a reusable order template and lets a property grid edit its hot key. The template
 * holds a buy or sell action, an order type, the market price it starts from, a signed tick offset
 * and a limit offset. CustomOrder keeps field-backed properties with defaults, builds a readable
 * label from them, and its Clone copies every property into a new instance.
 * CustomOrdersPropertyDescriptor holds no order itself. It keeps an OrderEntryHotKeys owner and an
 * index, and each read or write goes through owner.CustomOrders[index], so it follows whatever
 * array the owner currently holds.
 */
#region Using declarations
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Xml.Serialization;
using VeltaLia.Cbi;

#endregion

// This namespace holds Data constructs in this plug-in
namespace VeltaLia.Data
{
	public class CustomOrder : ICloneable
	{
		#region Properties

		public OrderAction Action
		{
			get { return action; }
			set { action = value; }
		}

		public object Clone()
		{
			return new CustomOrder() { Action = this.Action, HotKey = this.HotKey, LimitOffset = this.LimitOffset, OrderType = this.OrderType, Plus = Plus, Price = this.Price, Ticks = this.Ticks };
		}
		
		/// <summary>
		/// Builds the label from the order's settings, and only stop-limit orders also show the
		/// limit offset. With the defaults (Buy, Limit, Ask, Plus, 0 ticks) it reads "Buy Limit Ask
		/// +0". A Buy StopLimit with LimitOffset 2 and 3 ticks reads "Buy StopLimit 2 offset Ask
		/// +3".
		/// </summary>
		internal string DisplayName
		{
			get
			{
				if (OrderType == OrderType.StopLimit)
					return Action.ToString() + " " + OrderType + " " + LimitOffset + " offset " + Price + " " + (Plus ? "+" : "-") + ticks;
				return Action.ToString() + " " + OrderType + " " + Price + " " + (Plus ? "+" : "-") + ticks;
			}
		}

		[TypeConverter(typeof(KeyConverter))]
		public int HotKey
		{
			get { return hotKey; }
			set { hotKey = value; }
		}
		
		public int LimitOffset
		{
			get { return limitOffset; }
			set { limitOffset = value; }
		}
		
		public OrderType OrderType
		{
			get { return orderType; }
			set { orderType = value; }
		}
		
		public bool Plus
		{
			get { return plus; }
			set { plus = value; }
		}
		
		public MarketDataType Price
		{
			get { return price; }
			set { price = value; }
		}
		
		public int Ticks
		{
			get { return ticks; }
			set { ticks = value; }
		}

		#endregion

		#region Variables
		
		/// <summary>
		/// These starting values describe a new order, and its label shows them until they are
		/// changed.
		/// </summary>
		private OrderAction action	= OrderAction.Buy;
		private int hotKey			= 0;
		private int limitOffset		= 0;
		private OrderType orderType	= OrderType.Limit;
		private bool plus			= true;
		private MarketDataType price= MarketDataType.Ask;
		private int ticks			= 0;

		#endregion

		#region Overrides
		
		public override string ToString()
		{
			// Pairs the label with the hot key, which KeyConverter turns into text.
			return "Order='" + DisplayName + "' HotKey=" + KeyConverter.ToString(HotKey);
		}
		
		#endregion
	}

	#region CustomOrdersPropertyDescriptor


	/// <summary>
	/// This class describes the hot key of a custom order as a property.
	/// </summary>
	internal class CustomOrdersPropertyDescriptor : PropertyDescriptor
	{
		public override bool CanResetValue(object component) { return true; }

		public override Type ComponentType
		{
			get { return orderEntryHotKeys.CustomOrders.GetType(); }
		}
		
		/// <summary>
		/// The property name is fixed. The attributes attach the key editor and converter, so the
		/// grid shows and edits the value as a key rather than a raw int.
		/// </summary>
		internal CustomOrdersPropertyDescriptor(OrderEntryHotKeys orderEntryHotKeys, int index) : base ("CustomOrder",
			new Attribute[] { new CategoryAttribute("\r\r\r"), new EditorAttribute(typeof(KeyEditor), typeof(UITypeEditor)), new TypeConverterAttribute(typeof(KeyConverter)) })
		{ 
			this.index				= index;
			this.orderEntryHotKeys	= orderEntryHotKeys;
		}

		public override string DisplayName 
		{ 
			get 
			{ 
				if (index < orderEntryHotKeys.CustomOrders.Length)
					return orderEntryHotKeys.CustomOrders[index].DisplayName; 
				return string.Empty;
			} 
		}

		/// <summary>
		/// An index past the end of the array yields 0, which matches the empty label DisplayName
		/// gives, instead of throwing.
		/// </summary>
		public override object GetValue(object component)
		{
			return (index >= orderEntryHotKeys.CustomOrders.Length ? 0 : orderEntryHotKeys.CustomOrders[index].HotKey);
		}

		internal int Index { get { return index; } }

		public override bool IsReadOnly { get { return isReadOnly; } }

		internal OrderEntryHotKeys OrderEntryHotKeys { get { return orderEntryHotKeys; } }

		public override Type PropertyType { get { return orderEntryHotKeys.CustomOrders[index].HotKey.GetType(); } }

		public override void ResetValue(object component) { }
	
		internal void SetReadOnly(bool isReadOnly) { this.isReadOnly = isReadOnly; }
	   
		/// <summary>
		/// Casts the value to int and writes it straight into the owner's array entry, so the index
		/// must be in range here.
		/// </summary>
		public override void SetValue(object component, object value)
		{
			orderEntryHotKeys.CustomOrders[index].HotKey = (int) value;
		}

		public override bool ShouldSerializeValue(object component) { return true; }
	
		internal bool	isReadOnly				= false;
		private int	index;
		private OrderEntryHotKeys orderEntryHotKeys;
	}
	#endregion
}
