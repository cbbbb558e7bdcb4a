/*
 * Implements the manual fills adapter with no effect. Clearing, adding, removing, filtering and
 * saving fills do nothing, and GetFillsForAccount returns an empty sequence for any account id.
 */
using System.Collections.Generic;

using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.Domain.OrderRouting.Account;

namespace QUAREVIA.Trader.Domain.OrderRouting.TradeMatching
{
    internal sealed class ManualFillsAdapterStub : IManualFillsAdapter
    {
        public void ClearFillsForNonexistentAccounts(IEnumerable<int> accountIds)
        {
        }

        public void AddFill(ITrade manualTrade)
        {
        }

        public void RemoveFill(int localTradeID)
        {
        }

        public void Filter(IAccount account)
        {
        }

        public IEnumerable<ITrade> GetFillsForAccount(int accountId)
        {
            // yield break makes this an iterator that returns an empty, non-null sequence.
            yield break;
        }

        public void SaveFillsCollection()
        {
        }
    }
}
