/*
 * Accepts only Fill or FillModified transactions that have at least one leg and do not reference
 * another transaction.
 */
using System.Linq;
using QUAREVIA.Trader.DataAccess.Gateway;

namespace QUAREVIA.Trader.Domain.OrderRouting.Transaction
{
    /// <summary>
    /// Represents filter for getting only real fills/fill modifications without canceled/busted ones.
    /// </summary>
    public sealed class ActualFillTransactionFilter : TransactionFilterBase<bool>
    {
        /// <summary>
        /// The filter value is always true, so any two instances are equal under the base class's
        /// Equals.
        /// </summary>
        public ActualFillTransactionFilter() : base(true)
        {
        }

        public override bool Matches(ITransaction transaction)
        {
            if (transaction.Type != OrderTransactionType.Fill
                && transaction.Type != OrderTransactionType.FillModified)
            {
                return false;
            }
            // A fill with no legs carries no quantity, so it is rejected.
            if (transaction.TransactionLegs.Count() == 0)
            {
                return false;
            }
            return !transaction.HasReferencedTransaction;
        }
    }
}
