namespace QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects
{
	/// <summary>
	/// An active collection whose order is refreshed only when Resort is called.
	/// </summary>
	public interface IDelayedSortActiveCollection<T> : IActiveCollection<T>
	{
		void Resort();
	}
}
