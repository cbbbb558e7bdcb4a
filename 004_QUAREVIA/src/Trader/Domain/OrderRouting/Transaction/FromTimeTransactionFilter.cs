/*
 * Selects transactions whose TimeOfTransaction is at or after a moment fixed at construction.
 */
using System;

namespace QUAREVIA.Trader.Domain.OrderRouting.Transaction
{
    /// <summary>
    /// Filter transactions executed after fromTime
    /// </summary>
    public sealed class FromTimeTransactionFilter : TransactionFilterBase<DateTime>
    {
        public FromTimeTransactionFilter(DateTime fromTime) : base(fromTime)
        {
            // DateTime.MinValue is treated as unset and rejected.
            if (fromTime == DateTime.MinValue)
            {
                throw new ArgumentException("FromTime is uninitialized.", "fromTime");
            }
        }

        public override bool Matches(ITransaction transaction)
        {
            // The bound is inclusive: a transaction at exactly FilterValue matches.
            return transaction.TimeOfTransaction >= FilterValue;
        }
    }
}
