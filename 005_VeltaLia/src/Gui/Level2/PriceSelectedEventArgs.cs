#region Using declarations
using VeltaLia.Data;
using System;
#endregion

namespace VeltaLia.Gui.Level2
{
	/// <summary>
	/// EventArgs for the PriceSelected event.
	/// </summary>
	public class PriceSelectedEventArgs : EventArgs
	{
		/// <summary>
		/// Both fields are set only in the constructor and exposed through getters alone, so
		/// handlers all see the same selection and cannot change it.
		/// </summary>
		private MarketDataType marketDataType;
		private double         price;
		
		/// <summary>
		/// MarketDataType
		/// </summary>
		public MarketDataType MarketDataType
		{
			get { return marketDataType; }
		}
		
		/// <summary>
		/// Price
		/// </summary>
		public double Price
		{
			get { return price; }
		}
		
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="marketDataType">MarketDataType</param>
		/// <param name="price">Price</param>
		public PriceSelectedEventArgs(MarketDataType marketDataType, double price)
		{
			// Values are stored as passed, with no range or validity check on price.
			this.marketDataType = marketDataType;
			this.price         = price;
		}
	}
}
