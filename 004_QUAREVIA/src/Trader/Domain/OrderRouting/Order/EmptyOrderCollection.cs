/*
 * An order collection that has no items, always reports complete data and never changes; all users
 * share the single Instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
    public sealed class EmptyOrderCollection : IActiveCollection<IOrder>
    {
        /// <summary>
        /// The constructor is private, so this is the only instance that exists.
        /// </summary>
        private static readonly IActiveCollection<IOrder> _instance = new EmptyOrderCollection();

        private EmptyOrderCollection()
        {
        }

        /// <summary>
        /// Gets the instance of this class.
        /// </summary>
        public static IActiveCollection<IOrder> Instance
        {
            get { return _instance; }
        }

        public IEnumerator<IOrder> GetEnumerator()
        {
            yield break;
        }

        public IOrder this[int index]
        {
            // No index is valid, so every access throws IndexOutOfRangeException.
            get { throw new IndexOutOfRangeException(); }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            yield break;
        }

        public bool DataComplete
        {
            // Reports complete data, so consumers need not wait for or request more orders.
            get { return true; }
        }

        public int Count
        {
            get { return 0; }
        }

        /// <summary>
        /// Nothing in this class raises either event, so handlers attached here are never called.
        /// </summary>
        public event Action<CollectionChangedEventArgs<IOrder>> Changed;

        public event Action DataRerequestNeeded;
    }
}
