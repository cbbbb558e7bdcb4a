/*
 * Lets a LinkedList serve as a FIFO queue: Enqueue adds at the tail, and Dequeue removes and
 * returns the head.
 */
using System.Collections.Generic;

namespace QUAREVIA.Trader.Domain.OrderRouting.Margins
{
    internal static class LinkedListExtension
    {
        internal static void Enqueue<T>(this LinkedList<T> linkedList, T element)
        {
            linkedList.AddLast(element);
        }

        internal static T Dequeue<T>(this LinkedList<T> linkedList)
        {
            var first = linkedList.First;
            // On an empty list RemoveFirst throws InvalidOperationException, so callers must check
            // Count first.
            linkedList.RemoveFirst();
            return first.Value;
        }
    }
}
