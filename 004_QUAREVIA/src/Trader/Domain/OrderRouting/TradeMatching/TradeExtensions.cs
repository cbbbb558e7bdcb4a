#region usings


#endregion

namespace QUAREVIA.Trader.Domain.OrderRouting.TradeMatching
{
	/// <summary/>
	public static class TradeExtensions
	{
		/// <summary>
		/// Determines whether [is manual trade].
		/// </summary>
		/// <param name="trade">The trade.</param>
		/// <returns>
		///   <c>true</c> if [is manual trade] [the specified trade]; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsManualTrade(this ITrade trade)
		{
			// Only ManualTrade instances, or types derived from it, count as manual. A null trade
			// gives false.
			return trade is ManualTrade;
		}

		/// <summary>
		/// Returns signed trade quantity. It returns positive value for the buys and negative for the sells trade.
		/// </summary>
		/// <param name="trade">The trade.</param>
		/// <returns>Signed trade quantity.</returns>
		public static long SignedQuantity(this ITrade trade)
		{
			// A positive LongValue wins even when ShortValue is also set. Example: long 3 gives 3;
			// long 0 and short 5 gives -5; both 0 gives 0.
			return trade.LongValue > 0 ? trade.LongValue : -trade.ShortValue;
		}
	}
}
