/*
 * Answers emptiness, count and existence questions over a sequence, treating null as an empty
 * sequence instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace QUAREVIA.Framework.Core.Utility
{
    /// <summary>
    /// Helpers over any sequence; a null sequence counts as empty.
    /// </summary>
    public static class CollectionsUtil
    {
        public static bool IsEmpty<T>(IEnumerable<T> collection)
        {
            return collection == null || !collection.Any();
        }

        public static int GetCount<T>(IEnumerable<T> collection)
        {
            // Count() walks the whole sequence unless it is a collection that stores its count.
            return collection == null ? 0 : collection.Count();
        }

        public static bool Exists<T>(IEnumerable<T> collection, Predicate<T> match)
        {
            return collection != null && collection.Any(item => match(item));
        }
    }
}
