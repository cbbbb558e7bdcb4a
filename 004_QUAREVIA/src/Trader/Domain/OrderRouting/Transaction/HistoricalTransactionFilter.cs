/*
 * Selects transactions whose IsHistorical flag equals the one given, so one class serves both
 * historical and current transactions.
 */
namespace QUAREVIA.Trader.Domain.OrderRouting.Transaction
{
    public sealed class HistoricalTransactionFilter : TransactionFilterBase<bool>
    {
        public HistoricalTransactionFilter(bool isHistorical) : base(isHistorical)
        {
        }

        public override bool Matches(ITransaction transaction)
        {
            return transaction.IsHistorical == FilterValue;
        }
    }
}
