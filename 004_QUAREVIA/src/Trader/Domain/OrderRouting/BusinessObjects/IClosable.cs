namespace QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects
{
	/// <summary>
	/// A business object that unsubscribes from its sources when it leaves the collections.
	/// </summary>
	public interface IClosable
	{
		void DetachFromEvents();
	}
}
