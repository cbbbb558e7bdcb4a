/*
 * Matches transactions whose AccountId equals a non-negative account number fixed at construction.
 */
using QUAREVIA.Trader.Core.Utility;

namespace QUAREVIA.Trader.Domain.OrderRouting.Transaction
{
    /// <summary>
    /// Filter transactions by accountId
    /// </summary>
    public class AccountIdTransactionFilter : TransactionFilterBase<int>
    {
        public AccountIdTransactionFilter(int accountId) : base(accountId)
        {
            // A negative account number fails this argument check.
            QUAREVIAUtils.VerifyArgument(accountId >= 0, "Invalid account identifier.");
        }

        public override bool Matches(ITransaction transaction)
        {
            return transaction.AccountId == FilterValue;
        }
    }
}
