/*
 * Represents a half-open span of time and the set operations on it: containment, overlap,
 * adjacency, intersection, union and difference. Instances are immutable, and every operation that
 * yields a range builds a new TimeRange. Difference repeatedly splits a working list of pieces
 * against each cut in turn. Equality, hashing and ordering all use only start and end, so any
 * ITimeRange with the same bounds counts as equal.
 */
using System;
using System.Collections.Generic;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Framework.Domain.Data
{
    /// <summary>
    /// A span of time from Start (included) to End (excluded). A range whose start equals its
    /// end is empty.
    /// </summary>
    [Serializable]
    public class TimeRange : ITimeRange
    {
        private readonly DateTime _start;
        private readonly DateTime _end;

        public TimeRange(DateTime start, DateTime end)
        {
            // Start may equal end, which makes an empty range; end before start is rejected
            // through QUAREVIAUtils.VerifyArgument.
            QUAREVIAUtils.VerifyArgument(start <= end, "Range end can't precede range start");
            _start = start;
            _end = end;
        }

        public DateTime Start
        {
            get { return _start; }
        }

        public DateTime End
        {
            get { return _end; }
        }

        public TimeSpan TimeSpan
        {
            get { return _end - _start; }
        }

        public bool IsEmpty
        {
            get { return _start == _end; }
        }

        /// <summary>
        /// True when the range runs to the latest time there is.
        /// </summary>
        public bool IsLatest
        {
            get { return _end == QUAREVIAEpoch.LATEST_TIME; }
        }

        public bool Contains(DateTime timeToCompare)
        {
            // End is excluded: a range from 1 to 5 contains 4 but not 5.
            return _start <= timeToCompare && timeToCompare < _end;
        }

        public bool Contains(ITimeRange rangeToCompare)
        {
            return _start <= rangeToCompare.Start && rangeToCompare.End <= _end;
        }

        public bool Intersects(ITimeRange rangeToCompare)
        {
            // The comparisons are strict, so ranges that only touch, such as 1 to 3 and 3 to 6, do
            // not intersect; IsAdjacent covers that case.
            return _start < rangeToCompare.End && rangeToCompare.Start < _end;
        }

        public bool IsAdjacent(ITimeRange rangeToCompare)
        {
            return _end == rangeToCompare.Start || rangeToCompare.End == _start;
        }

        /// <summary>
        /// The common part; an empty range at the later start when there is none.
        /// </summary>
        public ITimeRange Intersection(ITimeRange rangeToCompare)
        {
            DateTime start = _start > rangeToCompare.Start ? _start : rangeToCompare.Start;
            DateTime end = _end < rangeToCompare.End ? _end : rangeToCompare.End;
            // Example: 1 to 5 and 3 to 8 give 3 to 5; 1 to 2 and 4 to 6 give the empty range 4 to
            // 4.
            return new TimeRange(start, end < start ? start : end);
        }

        /// <summary>
        /// The range covering both; they must intersect or touch.
        /// </summary>
        public ITimeRange Union(ITimeRange rangeToCombine)
        {
            QUAREVIAUtils.VerifyArgument(Intersects(rangeToCombine) || IsAdjacent(rangeToCombine) || IsEmpty || rangeToCombine.IsEmpty,
                "Ranges {0} and {1} are disjoint.", this, rangeToCombine);
            // An empty side adds nothing, so a copy of the other side is returned.
            if (IsEmpty) return (ITimeRange)rangeToCombine.Clone();
            if (rangeToCombine.IsEmpty) return (ITimeRange)Clone();
            // Example: 1 to 3 and 3 to 6 touch and give 1 to 6.
            return new TimeRange(_start < rangeToCombine.Start ? _start : rangeToCombine.Start,
                                 _end > rangeToCombine.End ? _end : rangeToCombine.End);
        }

        /// <summary>
        /// The parts of this range that none of the given ranges covers, in time order.
        /// </summary>
        public IList<ITimeRange> Difference(IList<ITimeRange> rangesToCompare)
        {
            // Starts with this range itself; with no cuts, that same instance is returned.
            var result = new List<ITimeRange> { this };
            foreach (ITimeRange cut in rangesToCompare)
            {
                var next = new List<ITimeRange>();
                foreach (ITimeRange part in result)
                {
                    if (!part.Intersects(cut))
                    {
                        next.Add(part);
                        continue;
                    }
                    // A cut that overlaps a piece keeps at most a left part and a right part,
                    // added in that order so the list stays in time order.
                    if (part.Start < cut.Start) next.Add(new TimeRange(part.Start, cut.Start));
                    if (cut.End < part.End) next.Add(new TimeRange(cut.End, part.End));
                }
                result = next;
            }
            // Example: 0 to 10 minus 2 to 4 and then 6 to 12 gives 0 to 2 and 4 to 10, then 0 to 2
            // and 4 to 6.
            return result;
        }

        public int CompareTo(ITimeRange other)
        {
            // Ranges order by start, then by end; null orders before any range.
            if (other == null) return 1;
            int result = _start.CompareTo(other.Start);
            return result != 0 ? result : _end.CompareTo(other.End);
        }

        public object Clone()
        {
            return new TimeRange(_start, _end);
        }

        public override bool Equals(object obj)
        {
            var other = obj as ITimeRange;
            // Matches any ITimeRange implementation with the same bounds, so the hash may use only
            // start and end.
            return other != null && _start == other.Start && _end == other.End;
        }

        public override int GetHashCode()
        {
            // Start is hashed first, then end, to match Equals.
            return HashCodeUtility.hash(HashCodeUtility.hash(HashCodeUtility.SEED, _start), _end);
        }

        public override string ToString()
        {
            return new ToStringUtility(typeof(TimeRange)).Append("Start", _start).Append("End", _end).ToString();
        }
    }
}
