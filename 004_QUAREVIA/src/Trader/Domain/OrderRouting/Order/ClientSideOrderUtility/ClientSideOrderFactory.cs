using QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order.ClientSideOrderUtility
{
	/// <summary>
	/// Creates orders that live only in the client until they are sent (the legs of a bracket
	/// waiting for the entry's fill).
	/// </summary>
	internal static class ClientSideOrderFactory
	{
		public static IOrder CreateClientOnlyOrder(PlaceOrderMessage placeOrderMessage)
		{
			return new OrderImpl(placeOrderMessage, false);
		}
	}
}
