/*
 * Keeps only account summaries whose account has one given identifier.
 */
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;

namespace QUAREVIA.Trader.Domain.OrderRouting.AccountSummary
{
    public sealed class AccountSummaryByAccountIdFilter : FilterBase<IAccountSummary>
    {
        public AccountSummaryByAccountIdFilter(int accountId)
        {
            // Negative ids are refused when the filter is built, while zero is accepted.
            QUAREVIAUtils.VerifyArgument(accountId >= 0, "Invalid account identifier.");

            _accountId = accountId;
        }

        public override bool Matches(IAccountSummary accountSummaryBiz)
        {
            // For example, a filter built for 7 keeps only summaries of account 7.
            return accountSummaryBiz.Account.AccountId == _accountId;
        }

        private readonly int _accountId;
    }
}
