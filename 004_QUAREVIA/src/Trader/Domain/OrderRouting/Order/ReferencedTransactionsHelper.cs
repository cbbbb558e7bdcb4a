/*
 * Links a newly arrived transaction with a stored one in the same account, checking both the
 * transaction it references and any stored transaction that references it.
 */
using System.Collections.Generic;
using System.Linq;
using QUAREVIA.Trader.Domain.OrderRouting.Transaction;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
	internal static class ReferencedTransactionsHelper
	{
		public static void ApplyTransactionByReferenceTransactionId(IDictionary<TransactionKey, ITransaction> transactions, ITransaction transaction)
		{
			var key = new TransactionKey(transaction.ReferenceTransactionId, transaction.AccountId);
			ITransaction referenceTransaction;
			// Case 1 is a new transaction that references a stored one. For example,
			// ReferenceTransactionId 10 in account 7 finds key (10, 7), and that stored
			// transaction is updated.
			if (transactions.TryGetValue(key, out referenceTransaction))
			{
				((ITransactionInternal)referenceTransaction).ApplyReferencedTransation(key);
			}
			else
			{
				// Case 2 is a linear scan for a stored transaction in the same account whose
				// ReferenceTransactionId equals the new one's id. If one is found, the new
				// transaction is updated instead. If neither case matches, nothing changes.
				referenceTransaction = transactions.Values.FirstOrDefault(
					item => item.ReferenceTransactionId == transaction.TransactionId && item.AccountId == transaction.AccountId);
				if (referenceTransaction != null)
				{
					key = new TransactionKey(referenceTransaction.ReferenceTransactionId, referenceTransaction.AccountId);
					((ITransactionInternal)transaction).ApplyReferencedTransation(key);
				}
			}
		}
	}
}
