using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.Order;

namespace QUAREVIA.Trader.Domain.OrderRouting.Transaction
{
    /// <summary>
    /// Internal view of a transaction. It lets order routing fill it from a gateway transaction,
    /// link a referenced transaction and re-key it. SetNewTransactionKey changes the identity this
    /// object provides.
    /// </summary>
    internal interface ITransactionInternal : ITransaction
    {
        /// <summary>
        /// Applies the transaction.
        /// </summary>
        /// <param name="transaction">The gateway transaction.</param>
        /// <param name="parentOrder">The parent order.</param>
        void ApplyTransaction(GatewayTransaction transaction, IOrder parentOrder);

        /// <summary>
        /// Applies the referenced transation.
        /// </summary>
        /// <param name="transactionKey">The transaction key.</param>
        void ApplyReferencedTransation(TransactionKey transactionKey);

        /// <summary>
        /// Sets the new transaction key.
        /// </summary>
        /// <param name="newTransactionKey">The new transaction key.</param>
        void SetNewTransactionKey(TransactionKey newTransactionKey);
    }
}
