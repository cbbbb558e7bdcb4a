/*
 * Chains two sorts so the second breaks ties left by the first, and reports the first sort's
 * direction as the combined one.
 */
using System.Collections.Generic;

namespace QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects
{
	internal sealed class SortAnd<T> : SortBase<T>
	{
	    private readonly ISort<T> _lhs;
	    private readonly ISort<T> _rhs;

        public SortAnd(ISort<T> lhs, ISort<T> rhs) : base(lhs.SortOrder == DataAccess.Gateway.SortOrder.Ascend)
		{
			_lhs = lhs;
			_rhs = rhs;
		}

	    public override DataAccess.Gateway.SortOrder SortOrder
	    {
	        get
	        {
	            return _lhs.SortOrder;
	        }
	    }

	    /// <summary>
	    /// The result is not reversed here because each inner sort applies its own direction. For
	    /// example, if the first sort returns 0 and the second returns -1, the result is -1.
	    /// </summary>
	    public override int Compare(T lhs, T rhs)
	    {
	        int result = _lhs.Compare(lhs, rhs);
	        if (result != 0)
	            return result;
	        return _rhs.Compare(lhs, rhs);
	    }

        /// <summary>
        /// Yields the two direct children without expanding any nested SortAnd child.
        /// </summary>
        public override IEnumerable<ISort<T>> GetAllSorts()
        {
            yield return _lhs;
            yield return _rhs;
        }
	}
}
