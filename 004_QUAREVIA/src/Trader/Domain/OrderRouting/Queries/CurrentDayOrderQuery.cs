using System.Collections.Generic;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.Domain.OrderRouting.Order;

namespace QUAREVIA.Trader.Domain.OrderRouting.Queries
{
	/// <summary>
	/// A query for the current day's orders; complete when the gateway has answered it and the
	/// queries it is linked to.
	/// </summary>
	public sealed class CurrentDayOrderQuery : QueryBase<IOrder>
	{
		public CurrentDayOrderQuery(C2SQueryMessage message, List<QueryBase<IOrder>> linkedQueries)
			: base(message, linkedQueries)
		{
		}
	}
}
