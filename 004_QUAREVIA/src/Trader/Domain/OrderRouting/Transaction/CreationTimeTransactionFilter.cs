using System;

namespace QUAREVIA.Trader.Domain.OrderRouting.Transaction
{
    /// <summary>
    /// Filter transactions executed after fromTime
    /// </summary>
    public sealed class CreationTimeTransactionFilter : TransactionFilterBase<DateTime>
    {
        public CreationTimeTransactionFilter(DateTime fromTime) : base(fromTime)
        {
            if (fromTime == DateTime.MinValue)
            {
                throw new ArgumentException("fromTime is uninitialized.", "fromTime");
            }
        }

        public override bool Matches(ITransaction transaction)
        {
            // The creation time must be at or after the given time.
            return transaction.TimeOfCreation >= FilterValue;
        }
    }
}
