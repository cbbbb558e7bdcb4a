/*
 * Orders positions first by account, then by full symbol.
 */
using System;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.Position;

namespace QUAREVIA.Trader.Domain.OrderRouting.InstrumentPosition
{
	/// <summary>
	/// Orders positions by account, then by the instrument's full gateway name.
	/// </summary>
	public sealed class InstrumentPositionByAccountAndFullSymbolSort : SortBase<IRealtimeInstrumentPosition>
	{
		private static readonly InstrumentPositionByAccountAndFullSymbolSort _instance = new InstrumentPositionByAccountAndFullSymbolSort();

		/// <summary>
		/// Private, so the shared Instance is the only one; true is the same flag
		/// TransactionByTimeOfTransactionSort passes as its ascending choice.
		/// </summary>
		private InstrumentPositionByAccountAndFullSymbolSort()
			: base(true)
		{
		}

		public static ISort<IRealtimeInstrumentPosition> Instance
		{
			get { return _instance; }
		}

		public override int Compare(IRealtimeInstrumentPosition lhs, IRealtimeInstrumentPosition rhs)
		{
			// Uses the account's own CompareTo, which for AccountImpl means display name, then
			// account id.
			int result = lhs.Position.Account.CompareTo(rhs.Position.Account);
			if (result == 0)
				result = string.Compare(lhs.Position.FullSymbol, rhs.Position.FullSymbol, StringComparison.Ordinal);
			return ApplyOrdering(result);
		}
	}
}
