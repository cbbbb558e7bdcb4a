/*
 * Live order collection that loads its orders through the query manager and takes account updates
 * only for accounts its filters cover.
 */
using System.Collections.Generic;
using System.Linq;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.Queries;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
	internal sealed class OrderCollection : ActiveCollectionBase<IOrder, OrderKey>
	{
		internal OrderCollection(IFilter<IOrder> filter, ISort<IOrder> sort, IEnumerable<IOrder> inputData)
			: base(filter, sort, inputData)
		{
		}

		public override void RetrieveDataFromGateway()
		{
			var query = QueryManagerHome.GetComponent().IssueOrderQuery(Filters);
			// A query that is already complete needs no tracking, so the collection is marked
			// complete at once; otherwise the query is attached to the collection.
			if (query.DataComplete == false)
			{
				SetQuery(query);
			}
			else
			{
				DataComplete = true;
			}
		}

		protected override bool IsAccountFilterMatches(int accountId)
		{
			// Returns true when any filter covers all accounts or when an account-id filter names
			// this account. Materialising the list avoids enumerating the filters twice.
			var filters = Filters.GetAllFilters().ToList();
			return filters.OfType<OrdersForAllAccountsFilter>().Any()
				|| filters.OfType<AccountIdOrderFilter>().Any(filter => filter.AccountId == accountId);
		}
	}
}
