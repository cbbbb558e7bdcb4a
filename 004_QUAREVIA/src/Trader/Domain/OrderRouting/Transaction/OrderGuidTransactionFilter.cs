/*
 * Matches transactions that belong to the order with a given Guid, comparing Guids by value.
 */
using System;

namespace QUAREVIA.Trader.Domain.OrderRouting.Transaction
{
    /// <summary>
    /// Filter transactions by orderGuid
    /// </summary>
    public sealed class OrderGuidTransactionFilter : TransactionFilterBase<Guid>
    {
        public OrderGuidTransactionFilter(Guid orderGuid) : base(orderGuid)
        {
        }

        public override bool Matches(ITransaction transaction)
        {
            return transaction.OrderGuid == FilterValue;
        }
    }
}
