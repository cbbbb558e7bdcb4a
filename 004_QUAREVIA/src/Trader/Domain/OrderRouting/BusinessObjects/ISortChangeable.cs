namespace QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects
{
	/// <summary>
	/// A sort that can hand out the same sort in the other direction.
	/// </summary>
	public interface ISortChangeable<T> : ISort<T>
	{
		ISortChangeable<T> GetBySortOrder(bool isAscending);
	}
}
