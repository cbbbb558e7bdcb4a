/*
 * Matches transactions whose Symbol equals the given symbol exactly.
 */
using System;

namespace QUAREVIA.Trader.Domain.OrderRouting.Transaction
{
    /// <summary>
    /// Filter transactions by symbol
    /// </summary>
    public sealed class SymbolTransactionFilter : TransactionFilterBase<string>
    {

        public SymbolTransactionFilter(string symbol) : base(symbol)
        {
            // Both null and empty symbols are rejected, and in both cases the exception is
            // ArgumentNullException.
            if (String.IsNullOrEmpty(symbol))
            {
                throw new ArgumentNullException("symbol", "Cannot create a filter with a null symbol.");
            }
        }

        public override bool Matches(ITransaction transaction)
        {
            // The comparison is ordinal, so it is case-sensitive and ignores culture: "ES" does
            // not match "es".
            return String.Equals(transaction.Symbol, FilterValue, StringComparison.Ordinal);
        }
    }
}
