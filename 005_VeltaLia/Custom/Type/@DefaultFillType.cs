#region Using declarations
using System;
using VeltaLia.Cbi;
#endregion

namespace VeltaLia.Strategy
{
	/// <summary>
	/// Default historical fills: a market order at the next open; a limit at the next open when
	/// the bar opens through it, else at the limit when the bar touches it; a stop at the next open
	/// when the bar opens through it, else at the stop when the bar touches it; a stop limit needs
	/// both. Market and stop fills take the strategy's slippage.
	/// </summary>
	[Gui.Design.DisplayName("Default")]
	public class DefaultFillType : FillType
	{
		public override void Fill(Order order)
		{
			bool	buy			= order.OrderAction == OrderAction.Buy || order.OrderAction == OrderAction.BuyToCover;
			double	slippage	= buy ? SlippagePoints : -SlippagePoints;
			bool	limitTouched = buy ? NextLow <= order.LimitPrice : NextHigh >= order.LimitPrice;
			bool	stopTouched	= buy ? NextHigh >= order.StopPrice : NextLow <= order.StopPrice;

			if (order.OrderType == OrderType.Market)
				FillPrice = NextOpen + slippage;
			else if (order.OrderType == OrderType.Limit && limitTouched)
				FillPrice = buy ? Math.Min(NextOpen, order.LimitPrice) : Math.Max(NextOpen, order.LimitPrice);
			else if (order.OrderType == OrderType.Stop && stopTouched)
				FillPrice = (buy ? Math.Max(NextOpen, order.StopPrice) : Math.Min(NextOpen, order.StopPrice)) + slippage;
			else if (order.OrderType == OrderType.StopLimit && stopTouched && limitTouched)
				FillPrice = buy ? Math.Min(Math.Max(NextOpen, order.StopPrice), order.LimitPrice) : Math.Max(Math.Min(NextOpen, order.StopPrice), order.LimitPrice);
		}
	}
}
