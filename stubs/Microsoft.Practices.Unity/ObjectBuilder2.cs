// Stand-in: the old ObjectBuilder2 names that the project's code refers to. Unity 5 has no such
// build pipeline types; these only name them, and the enumerable helpers do their plain work.
using System;
using System.Collections.Generic;

namespace Microsoft.Practices.ObjectBuilder2
{
    public interface IBuilderPolicy
    {
    }

    public interface IBuilderContext
    {
    }

    public interface IPolicyList
    {
    }

    public class NamedTypeBuildKey
    {
    }

    public class SelectedConstructor
    {
    }

    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> sequence, Action<T> action)
        {
            foreach (T item in sequence)
            {
                action(item);
            }
        }

        public static string JoinStrings<T>(this IEnumerable<T> sequence, string separator)
        {
            return string.Join(separator, sequence);
        }
    }
}
