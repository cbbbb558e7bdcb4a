/*
 * Picks the trade matcher for an account from the matching type and returns a new instance on each
 * call.
 */
using System;
using QUAREVIA.Trader.Domain.OrderRouting.Account;

namespace QUAREVIA.Trader.Domain.OrderRouting.TradeMatching
{
	internal static class TradeMatcherFactory
	{
		public static TradeMatcherBase GetTradeMatcher(IAccount account, TradesMatchingType tradesMatchingType)
		{
			switch (tradesMatchingType)
			{
				case TradesMatchingType.FIFO:
					return new FIFOChronologicalTradeMatcher(account);
				case TradesMatchingType.FIFOIntradayFirst:
					return new FIFOIntradayAwareTradeMatcher(account);
				// Any other value, including an integer cast to the enum that names no member,
				// throws ArgumentException.
				default:
					throw new ArgumentException("Unknown trade matching algorithm", "tradesMatchingType");
			}
		}
	}
}
