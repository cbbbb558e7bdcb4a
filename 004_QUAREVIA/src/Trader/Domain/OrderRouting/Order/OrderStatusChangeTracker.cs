/*
 * Records whether at least one order passed to CheckOrderStatus was a working order; once set, the
 * flag is never reset.
 */
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.Domain.OrderRouting.Utility;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
	internal class OrderStatusChangeTracker
	{
		public bool AreWorkingOrdersAffected { get; private set; }

		public void CheckOrderStatus(IOrderInternal sourceOrder)
		{
			if (sourceOrder.IsWorkingOrder())
			{
				AreWorkingOrdersAffected = true;
			}
		}
	}
}
