/*
 * Matches transactions whose order's OriginalIdFromGateway equals the GatewayId given at
 * construction.
 */
using QUAREVIA.Trader.DataAccess.Gateway;

namespace QUAREVIA.Trader.Domain.OrderRouting.Transaction
{
    /// <summary>
    /// Filter transactions by orderId
    /// </summary>
    public sealed class OrderIdTransactionFilter : TransactionFilterBase<GatewayId>
    {
        public OrderIdTransactionFilter(GatewayId orderId) : base(orderId)
        {
        }

        public override bool Matches(ITransaction transaction)
        {
            // Dereferences transaction.Order, so a transaction whose Order is null throws here.
            return transaction.Order.OriginalIdFromGateway == FilterValue;
        }
    }
}
