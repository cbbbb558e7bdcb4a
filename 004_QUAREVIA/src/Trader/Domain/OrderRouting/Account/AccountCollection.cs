using System.Collections.Generic;

using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.Domain.OrderRouting;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;

namespace QUAREVIA.Trader.Domain.OrderRouting.Account
{
	/// <summary>
	/// Represents collection of <see cref="IAccount"/> objects.
	/// </summary>
	/// <remarks>
	/// This is thread safe collection.
	/// </remarks>
	internal sealed class AccountCollection : DelayedSortActiveCollectionBase<IAccount, string>
	{
		#region Construction

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2214", Justification = "Calling virtual methods only.")]
		internal AccountCollection(IFilter<IAccount> filter,
								   ISort<IAccount> sort,
								   IEnumerable<IAccount> inputData)
			: base(filter, sort, inputData)
		{}

		#endregion

		#region IDataCollection
		/// <summary>
		/// Each account refreshes its delayed sort fields first so the sort sees current values.
		/// </summary>
		public override void Resort()
		{
			foreach (IAccountInternal account in GetData())
			{
				account.RefreshFieldsForDelayedSorting();
			}

			base.Resort();
		}

		/// <summary>
		/// Deprecated!! Use server request and callbacks for Account collection refreshing.
		/// </summary>
		public override void RetrieveDataFromGateway()
		{
			//No server query to refresh accounts exists
		}

		#endregion
	}
}
