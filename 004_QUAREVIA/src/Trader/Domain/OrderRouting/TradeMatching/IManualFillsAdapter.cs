using System.Collections.Generic;
using QUAREVIA.Trader.Domain.OrderRouting.Account;

namespace QUAREVIA.Trader.Domain.OrderRouting.TradeMatching
{
    /// <summary>
    /// Manual trades provider.
    /// </summary>
    public interface IManualFillsAdapter
    {
        /// <summary>
        /// Removes manual trades for non-existing accounts.
        /// </summary>
        /// <param name="accountIds">Trade account ids.</param>
        void ClearFillsForNonexistentAccounts(IEnumerable<int> accountIds);

        /// <summary>
        /// Adds the fill.
        /// </summary>
        /// <param name="manualTrade">Manual trade.</param>
        void AddFill(ITrade manualTrade);

        /// <summary>
        /// Removes the fill.
        /// </summary>
        /// <param name="localTradeId">Trade Id</param>
        void RemoveFill(int localTradeId);

        /// <summary>
        /// Removes the fills for given <paramref name="account"/> if it doesn't exist anymore.
        /// </summary>
        /// <param name="account">The account.</param>
        void Filter(IAccount account);

        /// <summary>
        /// Gets the fills for an account.
        /// </summary>
        /// <param name="accountId">The account id number.</param>
        /// <returns>List of fills.</returns>
        IEnumerable<ITrade> GetFillsForAccount(int accountId);
        /// <summary>
        /// Saves the fills collection.
        /// </summary>
        void SaveFillsCollection();
    }
}
