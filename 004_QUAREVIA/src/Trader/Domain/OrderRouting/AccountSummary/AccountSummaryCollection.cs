using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;

namespace QUAREVIA.Trader.Domain.OrderRouting.AccountSummary
{
	/// <summary>
	/// Represents collection of <see cref="IAccountSummary"/> objects.
	/// </summary>
	/// <remarks>
	/// This is thread safe collection.
	/// </remarks>
	internal sealed class AccountSummaryCollection : ActiveCollectionBase<IAccountSummary, string>
	{
		#region Construction

		/// <summary>
		/// Starts with no input data; items are added later by callbacks.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2214", Justification = "Calling virtual methods only.")]
		internal AccountSummaryCollection(IFilter<IAccountSummary> filter, ISort<IAccountSummary> sort)
			: base(filter, sort, null)
		{}

		#endregion

		#region IDataCollection

		/// <summary>
		/// Deprecated!! Use server request and callbacks for collection refreshing.
		/// </summary>
		public override void RetrieveDataFromGateway()
		{
			// Callers must not use this method; entries come only from server responses.
			throw new System.NotImplementedException("The method does not apply to AccountSummaryCollection.");
		}

		#endregion
	}
}
