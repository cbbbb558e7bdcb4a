using System;
using System.Collections.Generic;
using System.Linq;

namespace QUAREVIA.Trader.Core.Utility
{
    /// <summary>
    /// Provides a set of extensions for sequences: method gets minimum/maximum from source items
    /// using specified comparer (supports null comparers).
    /// </summary>
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Gets max element in sequence using IComparer<T>
        /// </summary>
        /// <typeparam name="T">Source type.</typeparam>
        /// <param name="source">Sequence of source element.</param>
        /// <param name="comparer">The used for determination comparer.</param>
        /// <returns>The biggest element of source sequence.</returns>
        public static T Max<T>(this IEnumerable<T> source, IComparer<T> comparer)
        {
            // An empty sequence throws, matching the standard LINQ Max on an empty sequence of a
            // value type.
            if (source.Any())
            {
                return maxImpl(source, comparer);
            }
            else
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Gets max element in sequence using IComparer<T> or the default value.
        /// </summary>
        /// <typeparam name="T">Source type.</typeparam>
        /// <param name="source">Sequence of source element.</param>
        /// <param name="comparer">The used for determination comparer.</param>
        /// <returns>The biggest element of source sequence if it exists or the default value.</returns>
        public static T MaxOrDefault<T>(this IEnumerable<T> source, IComparer<T> comparer)
        {
            if (source.Any())
            {
                return maxImpl(source, comparer);
            }
            else
            {
                // For reference types the default is null, so an empty sequence cannot be told
                // apart from a null maximum.
                return default(T);
            }
        }

        /// <summary>
        /// Gets min element in sequence using IComparer<T>
        /// </summary>
        /// <typeparam name="T">Source type.</typeparam>
        /// <param name="source">Sequence of source element.</param>
        /// <param name="comparer">The used for determination comparer.</param>
        /// <returns>The lowest element of source sequence.</returns>
        public static T Min<T>(this IEnumerable<T> source, IComparer<T> comparer)
        {
            if (source.Any())
            {
                return minImpl(source, comparer);
            }
            else
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Gets min element in sequence using IComparer<T> or the default value.
        /// </summary>
        /// <typeparam name="T">Source type.</typeparam>
        /// <param name="source">Sequence of source element.</param>
        /// <param name="comparer">The used for determination comparer.</param>
        /// <returns>The lowest element of source sequence if it exists or the default value.</returns>
        public static T MinOrDefault<T>(this IEnumerable<T> source, IComparer<T> comparer)
        {
            if (source.Any())
            {
                return minImpl(source, comparer);
            }
            else
            {
                return default(T);
            }
        }

        /// <summary>
        /// The source is enumerated more than once (Any, First, Skip), so a sequence that cannot be
        /// replayed gives wrong results.
        /// </summary>
        private static T maxImpl<T>(IEnumerable<T> source, IComparer<T> comparer)
        {
            T max = source.First();
            foreach (T item in source.Skip(1))
            {
                // Strictly greater keeps the first of several equal maxima.
                if (comparer.Compare(item, max) > 0)
                {
                    max = item;
                }
            }
            return max;
        }

        private static T minImpl<T>(IEnumerable<T> source, IComparer<T> comparer)
        {
            T min = source.First();
            foreach (T item in source.Skip(1))
            {
                // Strictly less keeps the first of several equal minima.
                if (comparer.Compare(item, min) < 0)
                {
                    min = item;
                }
            }
            return min;
        }
    }
}
