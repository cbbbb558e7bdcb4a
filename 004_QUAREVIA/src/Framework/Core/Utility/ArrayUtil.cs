using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace QUAREVIA.Framework.Core.Utility
{
    /// <summary>
    /// Element-wise comparisons of arrays, lists and dictionaries, and byte array helpers.
    /// Two nulls are equal; null and non-null are not.
    /// </summary>
    public static class ArrayUtil
    {
        public static bool ArrayEquals(Array first, Array second)
        {
            return ArrayListEquals(first, second);
        }

        /// <summary>
        /// True when both lists hold equal items (by Equals) in the same order.
        /// </summary>
        public static bool ArrayListEquals(IList first, IList second)
        {
            if (ReferenceEquals(first, second)) return true;
            if (first == null || second == null || first.Count != second.Count) return false;
            for (int i = 0; i < first.Count; i++)
            {
                if (!Equals(first[i], second[i])) return false;
            }
            return true;
        }

        public static bool ListEquals<T>(IList<T> first, IList<T> second)
        {
            if (ReferenceEquals(first, second)) return true;
            if (first == null || second == null || first.Count != second.Count) return false;
            for (int i = 0; i < first.Count; i++)
            {
                if (!Equals(first[i], second[i])) return false;
            }
            return true;
        }

        /// <summary>
        /// True when both sorted lists hold the same keys in order, with equal values.
        /// </summary>
        public static bool SortedListsEqual(SortedList first, SortedList second)
        {
            if (ReferenceEquals(first, second)) return true;
            if (first == null || second == null || first.Count != second.Count) return false;
            return ArrayListEquals(first.GetKeyList(), second.GetKeyList()) && ArrayListEquals(first.GetValueList(), second.GetValueList());
        }

        /// <summary>
        /// True when both dictionaries hold the same keys with equal values.
        /// </summary>
        public static bool DictionariesEquals<TKey, TValue>(IDictionary<TKey, TValue> first, IDictionary<TKey, TValue> second)
        {
            if (ReferenceEquals(first, second)) return true;
            if (first == null || second == null || first.Count != second.Count) return false;
            foreach (KeyValuePair<TKey, TValue> pair in first)
            {
                TValue value;
                if (!second.TryGetValue(pair.Key, out value) || !Equals(pair.Value, value)) return false;
            }
            return true;
        }

        /// <summary>
        /// The first <paramref name="length"/> bytes as upper-case hex, two digits a byte.
        /// </summary>
        public static string ByteArrayAsHexString(byte[] bytes, int length)
        {
            var builder = new StringBuilder(length * 2);
            for (int i = 0; i < length; i++)
            {
                builder.Append(bytes[i].ToString("X2"));
            }
            return builder.ToString();
        }

        /// <summary>
        /// A copy of <paramref name="length"/> items starting at <paramref name="offset"/>.
        /// </summary>
        public static T[] Slice<T>(T[] source, int offset, int length)
        {
            var result = new T[length];
            Array.Copy(source, offset, result, 0, length);
            return result;
        }
    }
}
