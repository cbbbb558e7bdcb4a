using System;
using System.Diagnostics.CodeAnalysis;
using QUAREVIA.Framework.Core.Utility;

namespace QUAREVIA.Framework.Domain.Data
{
    /// <summary>
    /// Range generic class.
    /// </summary>
    /// <typeparam name="T">Type of range.</typeparam>
    [SuppressMessage("Microsoft.Usage", "CA2231:OverloadOperatorEqualsOnOverridingValueTypeEquals", Justification = "ReSharper auto-generated method.")]
    [SuppressMessage("Microsoft.Design", "CA1036:OverrideMethodsOnComparableTypes", Justification = "ReSharper auto-generated method.")]
    public class Range<T> : IComparable<Range<T>> where T : IComparable<T>
    {
        private readonly T _start;
        private readonly T _end;

        /// <summary>
        /// Range c-tor.
        /// </summary>
        /// <param name="start">Lower range boundary.</param>
        /// <param name="end">Upper range boundary.</param>
        public Range(T start, T end)
        {
            // For value types, null checks cannot fail. For reference types, the check runs before
            // CompareTo, which would otherwise throw.
            start.VerifyArgumentNotNull("start");
            end.VerifyArgumentNotNull("end");
            ((start.CompareTo(end) <= 0)).Verify("Range end can't precede range start");

            _start = start;
            _end = end;
        }

        /// <summary>
        /// Lower range boundary.
        /// </summary>
        public T Start
        {
            get { return _start; }
        }

        /// <summary>
        /// Upper range boundary.
        /// </summary>
        public T End
        {
            get { return _end; }
        }

        /// <summary>
        /// Compares two blocks.
        /// </summary>
        /// <param name="other">Other block.</param>
        /// <returns>Negative value if current block lower, positive if other block is lower; zero otherwise.</returns>
        /// <example>
        /// <code>
        /// Assert.AreEqual(-1, new Range&lt;long&gt;(5, 8).CompareTo(new Range&lt;long&gt;(10, 11)));
        /// Assert.AreEqual(0, new Range&lt;long&gt;(5, 8).CompareTo(new Range&lt;long&gt;(5, 8)));
        /// Assert.AreEqual(1, new Range&lt;long&gt;(5, 8).CompareTo(new Range&lt;long&gt;(1, 2)));
        /// Assert.AreEqual(-1, new Range&lt;long&gt;(5, 8).CompareTo(new Range&lt;long&gt;(5, 9)));
        /// Assert.AreEqual(1, new Range&lt;long&gt;(5, 8).CompareTo(new Range&lt;long&gt;(5, 7)));
        /// </code>
        /// </example>
        public int CompareTo(Range<T> other)
        {
            // A null range sorts below every range.
            if (other == null) return 1;
            var val = Start.CompareTo(other.Start);
            // Ordering is by start first, then by end, so (5,8) sorts before (5,9), and both sort
            // before (6,7).
            return val != 0 ? val : End.CompareTo(other.End);
        }
    }
}
