using System;
using System.Collections;
using System.ComponentModel;

namespace QUAREVIA.Framework.Core.Utility
{
    /// <summary>
    /// This class helps to maintain list of synchronizers, so that an event applied to
    /// existing synchronizers will be automatically correspondent marshaled.
    /// </summary>
    public class SynchronizedDelegates
    {
        /// <summary>
        /// Synchronizers map - key to synchronizer to synchronized method.
        /// </summary>
        private Hashtable _synchronizators = new Hashtable();
        
        /// <summary>
        /// Methods to key mapping.
        /// </summary>
        private Hashtable _delegates = new Hashtable();
        
        /// <summary>
        /// This NullKey object allows to avoid problems when using hashtables.
        /// </summary>
        private object NullKey = new object();

        /// <summary>
        /// This class helps to hold synchronizaed item
        /// </summary>
        protected class SynchronizedItem
        {
            /// <summary>
            /// Synchronization key
            /// </summary>
            public object Key = null;
            /// <summary>
            /// Synchronizing object
            /// </summary>
            public ISynchronizeInvoke Synchronizer = null;
            /// <summary>
            /// Subscribed delegate
            /// </summary>
            public MulticastDelegate Delegate = null;
        }                

        /// <summary>
        /// Adds a sync object to the list of synchronizers for the event raiser.
        /// </summary>
        /// <param name="key">Event raiser hash code. This is a key which must be used to call this function again.</param>
        /// <param name="sync">Synchronizing object.</param>
        /// <param name="subscriber">Delegate which handles an event.</param>
        public void Add(object key, ISynchronizeInvoke sync, MulticastDelegate subscriber)
        {
            // Both tables are always locked in the same order, synchronizers then delegates, in
            // Add and Remove; keeping that order avoids deadlock between them.
            lock (_synchronizators.SyncRoot)
            {
                lock (_delegates.SyncRoot)
                {
                    // Remove old same values if any
                    Remove(key, subscriber);
                    
                    // Check if NULL value for the key
                    object _key = key == null ? NullKey : key;
                    // Check if NULL value for the sync object
                    object _sync = sync == null ? NullKey : sync;
                    // Holds the found item
                    Hashtable _item = null;
                    if (_synchronizators.ContainsKey(_key))
                    {
                        _item = (_synchronizators[_key] as Hashtable);
                        if (_item == null)
                            throw new NullReferenceException(@"Collection contains improper value.");
                    }
                    else
                    {
                        // Create new item
                        _item = new Hashtable();
                        _synchronizators[_key] = _item;
                    }
                    SynchronizedItem sinc = null;
                    // Check if sync object already exists
                    if (_item.ContainsKey(_sync))
                    {
                        sinc = (_item[_sync] as SynchronizedItem);
                        if (sinc == null)
                            throw new NullReferenceException(@"Collection contains improper value.");
                        // A second subscriber for the same key and synchronizer is combined into
                        // one multicast delegate, so one marshal call runs both.
                        sinc.Delegate = (MulticastDelegate)Delegate.Combine(sinc.Delegate, subscriber);
                    }
                    else
                    {
                        sinc = new SynchronizedItem();
                        // The real key and synchronizer, not the sentinel, are stored so that
                        // removal and invocation see the caller's values.
                        sinc.Key = key;
                        sinc.Synchronizer = sync;
                        sinc.Delegate = subscriber;
                        _item[_sync] = sinc;
                    }
                    
                    // The delegate-to-key index must be kept in step with the synchronizer table;
                    // Remove relies on it to find the item.
                    _addToCrossList(key, subscriber, sinc);
                }
            }
        }

        private void _addToCrossList(object key, MulticastDelegate subscriber,
                                     SynchronizedItem item)
        {
            object _key = key == null ? NullKey : key;            

            // Search for the appropriate delegate
            Hashtable _item = null;
            // Delegates compare by target and method, so an equal but distinct delegate instance
            // finds the existing entry.
            MulticastDelegate _found = _delegatesContainsSubscriber(subscriber);
            if (_found != null)
                _item = (_delegates[_found] as Hashtable);
            else
            {
                // Create the item
                _item = new Hashtable();
                _delegates[subscriber] = _item;
            }
            // Modify the delegate
            _item[_key] = item;
        }

        /// <summary>
        /// The linear scan after the hash lookup finds equal delegates; the stored key is returned
        /// so removals use the same instance.
        /// </summary>
        private MulticastDelegate _delegatesContainsSubscriber(MulticastDelegate subscriber)
        {
            if (_delegates.ContainsKey(subscriber))
                return subscriber;
            foreach (MulticastDelegate _method in _delegates.Keys)
                if (_method.Equals(subscriber))
                    return _method;
    
            return null;
        }

        /// <summary>
        /// Removes the sync object from the list associated with the key.
        /// </summary>
        /// <param name="key">Event raiser hash code.</param>
        /// <param name="subscriber"></param>
        public void Remove(object key, MulticastDelegate subscriber)
        {
            lock (_synchronizators.SyncRoot)
            {
                lock (_delegates.SyncRoot)
                {
                    object _key = key == null ? NullKey : key;
                    MulticastDelegate _found = _delegatesContainsSubscriber(subscriber);
                    if(_found != null)
                    {
                        Hashtable _method = (_delegates[_found] as Hashtable);
                        if (_method.ContainsKey(_key))
                        {
                            SynchronizedItem _instance = (_method[_key] as SynchronizedItem);                            
                            // Only this subscriber's invocations are removed; the shared multicast
                            // delegate stays while other subscribers remain.
                            _instance.Delegate = (MulticastDelegate)Delegate.Remove(_instance.Delegate, _found);
                            // The synchronizer entry is dropped only when no delegate is left for
                            // this key and synchronizer; this subscriber's own entry always goes.
                            if (_instance.Delegate == null)
                                _removeFromCrossList(key, _instance.Synchronizer);

                            _method.Remove(_key);
                            if (_method.Count == 0)
                                _delegates.Remove(_found);
                        }
                    }
                }
            }
        }

        private void _removeFromCrossList(object key, object synchronizationKey)
        {
            object _key = key == null ? NullKey : key;
            object _synckey = synchronizationKey == null ? NullKey : synchronizationKey;
            // Remove from the another collection
            Hashtable _instance = null;
            // Both missing cases throw, because they mean the two tables have drifted out of step.
            if (_synchronizators.ContainsKey(_key))
            {
                _instance = _synchronizators[_key] as Hashtable;
                if (_instance.ContainsKey(_synckey))
                {
                    _instance.Remove(_synckey);
                    if (_instance.Count == 0)
                        _synchronizators.Remove(_key);
                }
                else
                    throw new ApplicationException(@"SynchronizedDelegates Cross references are inconsistent. " +
                        @"While deleting an item from one of the internal collections, we failed to find the same item in the another one.");
            }
            else
                throw new ApplicationException(@"SynchronizedDelegates Cross references are inconsistent. " +
                    @"While deleting an item from one of the internal collections, we failed to find the same item in the another one.");
        }

        /// <summary>
        /// Returns the number of synchronized delegates attached to the specified publisher.
        /// </summary>
        /// <param name="key">Publisher key.</param>
        public int Count(object key)
        {
            // Count(key) takes only the synchronizer lock; it reports how many synchronizers, not
            // subscribers, are registered for the key.
            lock (_synchronizators.SyncRoot)
            {
                object _key = key == null ? NullKey : key;
                if (_synchronizators[_key] != null)
                    return (_synchronizators[_key] as Hashtable).Count;
                else
                    return 0;
            }
        }

        /// <summary>
        /// Returns the number of synchronized events all around.
        /// </summary>
        public int Count()
        {
            // Reads without a lock and counts distinct keys, not delegates.
            return _synchronizators.Count;
        }

        /// <summary>
        /// Invokes a synchronized delegates added for the rightful key.
        /// </summary>
        /// <param name="key">Event raiser hash code.</param>
        /// <param name="args">Arguments list.</param>
        public void Invoke(object key, params object[] args)
        {
            // Search for the sync object
            object _key = key == null ? NullKey : key;
            Hashtable _synchro = null;
            Hashtable _sinc = null;
            lock (_synchronizators.SyncRoot)
            {
                // A snapshot is taken under the lock so that marshalling, which may block, runs
                // outside it.
                _sinc = (_synchronizators[_key] as Hashtable);
                if (_sinc != null)
                    _synchro = ((Hashtable)_sinc.Clone());
            }
            
            if (_synchro != null)
            foreach (DictionaryEntry _entry in _synchro)
                // Check the case when sync object is removed while marshall proceed
                if(_sinc.ContainsKey(_entry.Key))
                {
                    SynchronizedItem synchronized = (_entry.Value as SynchronizedItem);
                    if (synchronized == null)
                        throw new NullReferenceException(@"Invalid type of collection value");
                    // Do not use multicast invoke since not needed here,
                    // moreover there is a known delay problem
                    EventsHelper.MarshallToThread(synchronized.Synchronizer,
                                        synchronized.Delegate, args);
                }
        }
    }
}
