/*
 * A span of time from Start to End, with set operations, comparison and cloning.
 */
namespace QUAREVIA.Framework.Domain.DataContract
{
    using System;
    using System.Collections.Generic;

    public interface ITimeRange : ICloneable, IComparable<ITimeRange>
    {
        bool Contains(ITimeRange rangeToCompare);
        bool Contains(DateTime timeToCompare);
        /// <summary>
        /// Returns a list because removing ranges can split one range: 9:00 to 17:00 minus 12:00 to
        /// 13:00 leaves 9:00 to 12:00 and 13:00 to 17:00.
        /// </summary>
        IList<ITimeRange> Difference(IList<ITimeRange> rangesToCompare);
        ITimeRange Intersection(ITimeRange rangeToCompare);
        bool Intersects(ITimeRange rangeToCompare);
        bool IsAdjacent(ITimeRange rangeToCompare);
        bool IsEmpty { get; }
        bool IsLatest { get; }
        DateTime End { get; }
        TimeSpan TimeSpan { get; }
        DateTime Start { get; }
        ITimeRange Union(ITimeRange rangeToCombine);
    }
}
