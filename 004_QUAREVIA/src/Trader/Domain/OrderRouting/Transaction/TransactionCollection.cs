using System.Collections.Generic;
using QUAREVIA.Trader.Domain.OrderRouting;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;

namespace QUAREVIA.Trader.Domain.OrderRouting.Transaction
{
	/// <summary>
	/// Represents collection of <see cref="ITransaction"/> objects.
	/// </summary>
	/// <remarks>
	/// This is thread safe collection.
	/// </remarks>
	internal sealed class TransactionCollection : ActiveCollectionBase<ITransaction, TransactionKey>, ITransactionCollection
	{
		#region Construction

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2214", Justification = "Calling virtual methods only.")]
		internal TransactionCollection(IFilter<ITransaction> filter,
									   ISort<ITransaction> sort,
									   IEnumerable<ITransaction> inputData)
			: base(filter, sort, inputData)
		{
			// Marked complete at construction because no gateway query fills it.
			DataComplete = true;
			// Modification events are suppressed for this collection.
			SkipModificationEvents = true;
		}

		#endregion

		#region IDataCollection

		/// <summary>
		/// There is no query to Gateway for transactions.
		/// </summary>
		public override void RetrieveDataFromGateway()
		{
			// Throws instead of querying, since there is nothing to retrieve.
			throw new System.NotSupportedException("TransactionCollection always has DataComplete == true.");
		}

		#endregion
	}
}
