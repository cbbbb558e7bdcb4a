using System.Collections.Generic;

namespace QUAREVIA.Framework.Core.Utility
{
  /// <summary>
  /// The doubleComparer Provides methods for double value comparison.
  /// </summary>
  sealed class DoubleComparer : IComparer<double>
  {
    #region IComparer<double> Members
    /// <summary>
    /// Equality here is approximate, so the ordering is not strictly transitive for chains of
    /// values that are each close to the next.
    /// </summary>
    int IComparer<double>.Compare(double x, double y)
    {
      // This delegates to the relative-epsilon comparison, so sorts and lookups using this
      // comparer treat near-equal prices as equal.
      return DoubleUtility.Compare(x, y);
    }
    #endregion
  }
}
