/*
 * Base for comparers of business objects whose direction, ascending or descending, is held as a
 * swappable strategy object. Subclasses compute a raw comparison and pass it through
 * ApplyOrdering, which leaves the result as it is or negates it according to the current strategy.
 * The & operator chains two sorts into a SortAnd, which consults the right sort only on ties.
 */
using System.Collections.Generic;
using QUAREVIA.Trader.DataAccess.Gateway;

#pragma warning disable 1591
namespace QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects
{
    /// <summary>
    /// Represents a BusinessOject sort object which might be used to check whether two business objects
    /// satisfy various conditions.
    /// </summary>
	public abstract class SortBase<T> : ISort<T>, IComparer<T>
	{
	    /// <summary>
	    /// This always holds one of the two shared static strategy instances; the constructor and
	    /// the SortOrder setter change which one.
	    /// </summary>
	    private IOrderingStrategy _orderingStrategy;

	    public abstract int Compare(T lhs, T rhs);

	    protected SortBase(bool isAscending)
		{
            // Static field initializers run before any instance constructor, so both strategies
            // already exist here even though they are declared further down.
            _orderingStrategy = isAscending ? (IOrderingStrategy)_ascendingOrderingStrategy : _descendingOrderingStrategy;
		}

	    public virtual SortOrder SortOrder
	    {
	        get { return _orderingStrategy.SortOrder; }
	        set { _orderingStrategy = value == SortOrder.Ascend ? (IOrderingStrategy)_ascendingOrderingStrategy : _descendingOrderingStrategy; }
		}

	    public virtual IEnumerable<ISort<T>> GetAllSorts()
	    {
	        yield return this;
	    }

	    /// <summary>
	    /// The left operand's direction becomes the direction that the combined sort reports.
	    /// </summary>
	    public static SortBase<T> operator &(SortBase<T> lhs, SortBase<T> rhs)
        {
	        return new SortAnd<T>(lhs, rhs);
        }

        #region Ordering strategies support

        private static readonly IOrderingStrategy _ascendingOrderingStrategy = new AscendingOrderingStrategy();
        private static readonly IOrderingStrategy _descendingOrderingStrategy = new DescendingOrderingStrategy();

	    /// <summary>
	    /// Subclasses must route their raw result through this method for the chosen direction to
	    /// take effect. For example, a raw 1 stays 1 when ascending and becomes -1 when descending.
	    /// </summary>
	    protected int ApplyOrdering(int compareResult)
	    {
            return _orderingStrategy.ApplyOrdering(compareResult);
        }

        private interface IOrderingStrategy
        {
            int ApplyOrdering(int compareResult);
            SortOrder SortOrder { get; }
        }

	    private sealed class AscendingOrderingStrategy : IOrderingStrategy
	    {
	        public int ApplyOrdering(int compareResult)
	        {
	            return compareResult;
	        }

	        public SortOrder SortOrder { get { return SortOrder.Ascend; } }
	    }

	    private sealed class DescendingOrderingStrategy : IOrderingStrategy
	    {
	        public int ApplyOrdering(int compareResult)
	        {
	            return -compareResult;
	        }

	        public SortOrder SortOrder { get { return SortOrder.Descend; } }
	    }

	    #endregion
    }
}
