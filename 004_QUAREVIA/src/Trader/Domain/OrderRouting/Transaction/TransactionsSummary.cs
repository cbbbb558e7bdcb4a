/*
 * Totals the filled quantity by side over a sequence of transactions. It counts only plain Fill
 * transactions, optionally only those whose order has a given symbol.
 */
using System.Collections.Generic;
using QUAREVIA.Trader.DataAccess.Gateway;

namespace QUAREVIA.Trader.Domain.OrderRouting.Transaction
{
    public sealed class TransactionsSummary
    {
        public readonly int TotalBuyQuantity;
        public readonly int TotalSellQuantity;

        /// <summary>
        /// A null symbol means every symbol is counted.
        /// </summary>
        public TransactionsSummary(IEnumerable<ITransaction> transactions, string symbol)
        {
            if (transactions == null)
            {
                throw new System.ArgumentNullException("transactions",
                                                     "Trying to construct a TransactionSummary using a null collection");
            }

            TotalBuyQuantity = 0;
            TotalSellQuantity = 0;

            foreach (var transaction in transactions)
            {
                // FillModified, FillCancelled and FillBusted are not counted.
                if (transaction.Type == OrderTransactionType.Fill)
                {
                    // Filter by symbol when we are asked to.

                    if (symbol == null || symbol == transaction.Order.Symbol)
                    {
                        // Any side other than Buy is added to the sell total. Example: buy fills
                        // of 10 and 5 and a sell of 7 give TotalBuyQuantity 15 and
                        // TotalSellQuantity 7.
                        if (transaction.Order.Side == OrderSide.Buy)
                        {
                            TotalBuyQuantity += transaction.FillSize;
                        }
                        else
                        {
                            TotalSellQuantity += transaction.FillSize;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Passes a null symbol, so fills for all symbols are totalled.
        /// </summary>
        public TransactionsSummary(IEnumerable<ITransaction> transactions) : this(transactions, null)
        {
        }
    }
}
