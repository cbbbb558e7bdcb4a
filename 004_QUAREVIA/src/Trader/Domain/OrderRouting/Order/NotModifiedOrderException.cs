namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
	/// <summary>
	/// A modification that changes nothing in the order.
	/// </summary>
	public sealed class NotModifiedOrderException : ChangeOrderException
	{
		public NotModifiedOrderException()
			: base("The order is not modified: the new values are the current ones.")
		{
		}
	}
}
