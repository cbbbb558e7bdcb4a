/*
 * Combines the account summaries of a collection into one AccountSummaryData in the base currency
 * of the first item's account. Both public GetTotals overloads call one private method. The
 * overload without a provider passes null, which skips the margin lookup.
 */
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.Margins;

namespace QUAREVIA.Trader.Domain.OrderRouting.AccountSummary
{
    public static class AccountSummaryCollectionExtensions
    {
        public static AccountSummaryData GetTotals(this IActiveCollection<IAccountSummary> collection,
            IMarginProvider marginProvider)
        {
            return getTotals(collection, marginProvider);
        }

        public static AccountSummaryData GetTotals(this IActiveCollection<IAccountSummary> collection)
        {
            return getTotals(collection, null);
        }

        private static AccountSummaryData getTotals(IActiveCollection<IAccountSummary> collection, IMarginProvider marginProvider)
        {
            if (collection.Count == 0)
            {
                // An empty collection yields a summary with the currency "N/A" and a null value,
                // not a zero total.
                return new AccountSummaryData("N/A", null);
            }
            // Only the first item's account is read, for both the base currency and the margin
            // lookup.
            var account = collection[0].Account;

            AccountSummaryData totalSummaryData = new AccountSummaryData(account.BaseCurrencySymbol, 0)
            {
                CurrencyRate = null
            };
            if (marginProvider != null)
            {
                // Purchasing power and total margin come from the first account's margin info and
                // are set before the items are added.
                var marginInfo = marginProvider.GetMarginInfoByAccountId(account.AccountId);
                totalSummaryData.PurchasingPower = marginInfo.PurchasingPower;
                totalSummaryData.TotalMarginValue = marginInfo.TotalMarginValue;
            }
            foreach (var item in collection)
            {
                // Each item's data is folded into the running total in collection order.
                totalSummaryData.AddAndAssign(item.Data);
            }
            return totalSummaryData;
        }
    }
}
