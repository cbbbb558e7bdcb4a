using System;
using System.Collections;

namespace QUAREVIA.Trader.Core.Utility
{
    /// <summary>
    /// Maps a key to a delegate.  The delegate is decended from an event delegate.
    /// Provides a means of invoking all the delegates that match a specific key.
    /// </summary>
    /// <remarks>This class is for internal use only</remarks>
    internal sealed class DelegateMap
    {
        /// <summary>
        /// Initialize a newly created DelegateMap.
        /// </summary>
        /// <param name="delegateType">Type of the delegate.</param>
        /// <exception cref="ArgumentException">
        /// <para>delegatType does not derive from Delegate</para>
        /// </exception>
        public DelegateMap(Type delegateType)
        {
            // Must be a concrete delegate type; typeof(Delegate) itself fails because it is not
            // its own subclass.
            if (!delegateType.IsSubclassOf(typeof(Delegate)))
            {
                throw new ArgumentException("delegateType must derive from Delegate");
            }
            DelegateType = delegateType;
        }

        /// <summary>
        /// Get the delegate (or list of delegates) associated with a key or null.
        /// </summary>
        /// <param name="key">they key we want to look up the value for.</param>
        /// <returns>null or a delegate (or combined delegate)</returns>
        public Delegate this[object key] {
            get { return _hashtable[key] as Delegate; }
        }

        /// <summary>
        /// Get a ICollection of the keys used in this DelegateMap.
        /// </summary>
        public ICollection Keys
        {
            get { return _hashtable.Keys; }
        }

        /// <summary>
        /// The number of key/delegate pairs in this DelegateMap.
        /// </summary>
        public int Count
        {
            get { return _hashtable.Count; }
        }

        /// <summary>
        /// Add a delegate to this DelegateMap.
        /// </summary>
        /// <param name="key">key to index by.</param>
        /// <param name="del">the delegate being added.</param>
        /// <exception cref="ArgumentException"> delegate type is not the same as already existing</exception>
        public Delegate Add(object key, Delegate del)
        {
            // Requires the exact type, not a derived one, because Delegate.Combine needs both
            // operands to be of the same type.
            if (del.GetType() != DelegateType)
            {
                throw new ArgumentException(string.Format(
                    "Invalid delegate type.  This DelegateMap only accepts delegates of type {0}, del is of type {1}.",
                    DelegateType, del.GetType()));
            }
            Delegate curr = _hashtable[key] as Delegate;
            // Combine handles a missing key (curr is null) by returning del, so the first add just
            // stores it.
            Delegate combitedDel = Delegate.Combine(curr, del);
            _hashtable[key] = combitedDel;
            return combitedDel;
        }

        /// <summary>
        /// Removes all values for the key from the map.
        /// </summary>
        /// <param name="key">the key to remove.</param>
        /// <returns>the associated delegate likely (but not required) null.</returns>
        public Delegate Remove(object key)
        {
            Delegate currDel = _hashtable[key] as Delegate;
            _hashtable.Remove(key);
            return currDel;
        }

        /// <summary>
        /// Removes all occurrences of the delegate(del) that match the key from the map
        /// </summary>
        /// <param name="key">The key where occurrences of the delegate(del) should be removed from</param>
        /// <param name="del">The delegate(del) to remove</param>
        /// <returns>Rest of the delegate(del) that match the key</returns>
        public Delegate RemoveAll(object key, Delegate del)
        {
            return Remove(key, del, true);
        }

        /// <summary>
        /// Removes the last occurrence of the delegate(del) that match the key from the map
        /// </summary>
        /// <param name="key">The key where the occurrence of the delegate(del) should be removed from</param>
        /// <param name="del">The delegate(del) to remove</param>
        /// <returns>Rest of the delegate(del) that match the key</returns>
        public Delegate Remove(object key, Delegate del)
        {
            return Remove(key, del, false);
        }

        /// <summary>
        /// Tests if a key has an entry in the map
        /// </summary>
        /// <param name="key">The key to test</param>
        /// <returns>True if the key refers to delegate(s), otherwise false</returns>
        public bool ContainsKey(object key)
        {
            return _hashtable.ContainsKey(key);
        }

        /// <summary>
        /// Removes the delegate by iterating through all the keys
        /// </summary>
        /// <param name="del">The delegate to remove</param>
        public void RemoveByValue(Delegate del)
        {
            // Iterates over a copy because RemoveAll can delete keys from the live table.
            Hashtable cloned = (Hashtable)_hashtable.Clone();
            foreach (DictionaryEntry keyValue in cloned)
            {
                RemoveAll(keyValue.Key, del);
            }
        }

        /// <summary>
        /// Replaces all instances of the delegate with a new delegate
        /// </summary>
        /// <param name="oldDel">The delegate to replace</param>
        /// <param name="newDel">The delegate to replace with</param>
        public void ReplaceAllValues(Delegate oldDel, Delegate newDel)
        {
            if (oldDel.GetType() != DelegateType)
            {
                throw new ArgumentException(string.Format(
                    "Invalid delegate type.  This DelegateMap only accepts delegates of type {0}, del is of type {1}.",
                    DelegateType, oldDel.GetType()));
            }
            if (newDel.GetType() != DelegateType)
            {
                throw new ArgumentException(string.Format(
                    "Invalid delegate type.  This DelegateMap only accepts delegates of type {0}, del is of type {1}.",
                    DelegateType, newDel.GetType()));
            }

            Hashtable cloned = (Hashtable)_hashtable.Clone();
            foreach (DictionaryEntry keyValue in cloned)
            {
                Delegate currDel = _hashtable[keyValue.Key] as Delegate;
                // Removes every occurrence of oldDel, then appends newDel as many times as oldDel
                // was present, so the count is kept the same. Example: [a, old, b, old] gives [a,
                // b, new, new]. Positions are not kept.
                Delegate replacedDel = Delegate.RemoveAll(currDel, oldDel);
                int removedDelegatsCount;
                if (replacedDel == null)
                {
                    // If all the delegate are removed, then make sure to take the same number of delegates from the currDel
                    removedDelegatsCount = currDel.GetInvocationList().Length;
                }
                else
                {
                    removedDelegatsCount = currDel.GetInvocationList().Length - replacedDel.GetInvocationList().Length;
                }
                // Keys without oldDel have a count of zero and are written back with their list
                // unchanged.
                for (int i = 0; i < removedDelegatsCount; i++)
                {
                    replacedDel = Delegate.Combine(replacedDel, newDel);
                }
                _hashtable[keyValue.Key] = replacedDel;
            }
        }

        private Delegate Remove(object key, Delegate del, bool removeAll)
        {
            if (del.GetType() != DelegateType) {
                throw new ArgumentException(string.Format(
                    "Invalid delegate type.  This DelegateMap only accepts delegates of type {0}, del is of type {1}.",
                    DelegateType, del.GetType()));
            }
            var currDel = _hashtable[key] as Delegate;
            if (null == currDel) {
                return null;
            }
            // Delegate.Remove takes out only the last matching occurrence; RemoveAll takes out
            // every one.
            Delegate newDel = removeAll ? Delegate.RemoveAll(currDel, del) : Delegate.Remove(currDel, del);
            // A key whose list becomes empty is removed, so ContainsKey stays false for empty
            // lists.
            if (null == newDel) {
                _hashtable.Remove(key);
            } else {
                _hashtable[key] = newDel;
            }
            return newDel;
        }

        /// <summary>
        /// The delegate type associated with key.
        /// </summary>
        public readonly Type DelegateType;
        /// <summary>
        /// Maps key to delegate.
        /// </summary>
        private readonly Hashtable _hashtable = new Hashtable();
    }
}
