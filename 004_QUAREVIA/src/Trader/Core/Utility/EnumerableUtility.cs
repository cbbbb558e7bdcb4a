/*
 * Extension helpers for sequences: emptiness checks that treat null as empty, and a lazily
 * evaluated random shuffle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace QUAREVIA.Trader.Core.Utility
{
    public static class EnumerableUtility
    {
        public static bool IsNullOrEmpty(this IEnumerable value)
        {
            if (value == null)
            {
                return true;
            }

            // Only the first element is requested, so a long or endless sequence is not walked to
            // its end.
            var enumerator = value.GetEnumerator();
            return !enumerator.MoveNext();
        }

        public static bool IsNullOrEmpty<T>(this T[] value)
        {
            return value == null || value.Length == 0;
        }

        /// <summary>
        /// Shuffles the elements of enumerator
        /// </summary>
        /// <typeparam name="T">The type of the elements of source.</typeparam>
        /// <param name="source">A sequence of values to order.</param>
        public static IEnumerable<T> Shuffle<T>(this IEnumerable<T> source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            var random = new Random();
            var shuffled = source.ToList();
            for (int i = 0; i < shuffled.Count; i++)
            {
                // Picks from the part not yet returned, [i, Count), then copies the element at i
                // into the chosen slot so it stays available. For example, [a,b,c] with index 2 at
                // i=0 yields c and leaves [a,b,a].
                int index = random.Next(i, shuffled.Count);
                yield return shuffled[index];
                shuffled[index] = shuffled[i];
            }
        }
    }
}
