using System;
using System.Collections.Generic;
using System.Diagnostics;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.DataContract.Collections;

namespace QUAREVIA.Framework.Domain.Data.Collections
{
	/// <summary>
	/// Implementation of one-to-one constant-time lookup map that provides quick mapping in both directions: use key to
	/// find value or use value to its key
	/// </summary>
	/// <typeparam name="TKey">Type of keys to use</typeparam>
	/// <typeparam name="TValue">Type of values to use</typeparam>
	public sealed class DualMap<TKey, TValue> : IReadOnlyDualMap<TKey, TValue>
	{
		#region Properties

		/// <summary>
		/// Returns collection of keys
		/// </summary>
		public ICollection<TKey> Keys
		{
			[DebuggerStepThrough]
			get { return _keyToValueMap.Keys; }
		}
		/// <summary>
		/// Returns collection of values
		/// </summary>
		public ICollection<TValue> Values
		{
			[DebuggerStepThrough]
			get { return _keyToValueMap.Values; }
		}
		#endregion //Properties

		#region Constructors
		/// <summary>
		/// Creates new instance of the <see cref="DualMap{TKey,TValue}"/> class
		/// </summary>
		public DualMap() {}

		/// <summary>
		/// Creates new instance of the <see cref="DualMap{TKey,TValue}"/> class
		/// </summary>
		/// <param name="copyFrom">Instance of <see cref="DualMap{TKey,TValue}"/> to copy from</param>
		public DualMap(DualMap<TKey, TValue> copyFrom)
		{
			QUAREVIAUtils.VerifyArgumentNotNull(copyFrom, "copyFrom");

			_keyToValueMap = new Dictionary<TKey, TValue>(copyFrom._keyToValueMap);
			_valueToKeyMap = new Dictionary<TValue, TKey>(copyFrom._valueToKeyMap);
			// A nullable struct is copied by value, so the two maps share no state apart from the
			// keys and values themselves.
			_nullValuePair = copyFrom._nullValuePair;
		}
		#endregion //Constructors

		#region Methods

		/// <summary>
		/// Adds new pair of <paramref name="key"/> and <paramref name="value"/>
		/// </summary>
		/// <param name="key">Key to add</param>
		/// <param name="value">Value to add</param>
		/// <exception cref="ArgumentNullException">if <paramref name="key"/> is null</exception>
		/// <exception cref="ArgumentException">Specified key and value are already added to the map</exception>
		public void Add(TKey key, TValue value)
		{
			QUAREVIAUtils.VerifyArgumentNotNull(key, "key");
			QUAREVIAUtils.Verify(!_keyToValueMap.ContainsKey(key),
					"Specified key is already added to the map!");
			// ContainsValue is a linear scan, so Add costs O(n). It also catches a second null
			// value, which the reverse map cannot hold.
			QUAREVIAUtils.Verify(!_keyToValueMap.ContainsValue(value),
					"Specified value is already added to the map!");

			_keyToValueMap.Add(key, value);

			// Dictionary does not accept null keys, so the single null value is kept outside the
			// reverse map.
			if (object.Equals(value, null))
			{
				_nullValuePair = new KeyValuePair<TValue, TKey>(value, key);
			}
			else
			{
				_valueToKeyMap.Add(value, key);
			}
		}

		/// <summary>
		/// Removes pair associated with specified <paramref name="key"/> 
		/// </summary>
		/// <param name="key">Key to remove</param>
		/// <exception cref="ArgumentNullException">if <paramref name="key"/> is null</exception>
		public void Remove(TKey key)
		{
			QUAREVIAUtils.VerifyArgumentNotNull(key, "key");

			TValue value;
			if (_keyToValueMap.TryGetValue(key, out value))
			{
				if (object.Equals(value, null))
				{
					_nullValuePair = null;
				}
				else
				{
					_valueToKeyMap.Remove(value);
				}
			}

			// A missing key is ignored without an error.
			_keyToValueMap.Remove(key);
		}

		/// <summary>
		/// Gets the value associated with the specified key
		/// </summary>
		/// <param name="key">Key whose value as to be gotten</param>
		/// <returns>Value associated with specified key, if found, otherwise, default(<see cref="TValue"/>)</returns>
		/// <exception cref="ArgumentNullException">if <paramref name="key"/> is null</exception>
		public TValue this[TKey key]
		{
			get { return GetValue(key); }
		}

		/// <summary>
		/// Gets the key associated with the specified value
		/// </summary>
		/// <param name="value">Value whose key as to be gotten</param>
		/// <returns>Key associated with specified value, if found, otherwise, default(<see cref="TKey"/>)</returns>
		/// <exception cref="ArgumentNullException">if <paramref name="value"/> is null</exception>
		public TKey this[TValue value]
		{
			get { return GetKey(value); }
		}

		/// <summary>
		/// Gets the value associated with the specified key
		/// </summary>
		/// <param name="key">Key whose value as to be gotten</param>
		/// <returns>Value associated with specified key, if found, otherwise, default(<see cref="TValue"/>)</returns>
		/// <exception cref="ArgumentNullException">if <paramref name="key"/> is null</exception>
		public TValue GetValue(TKey key)
		{
			// A missing key throws KeyNotFoundException; it does not return a default value.
			return (_keyToValueMap[key]);
		}

		/// <summary>
		/// Gets the key associated with specified value
		/// </summary>
		/// <param name="value">Value whose key as to be gotten</param>
		/// <returns>Key associated with specified value</returns>
		/// <exception cref="ArgumentNullException">if <paramref name="value"/> is null</exception>
		public TKey GetKey(TValue value) {
			// A missing non-null value throws KeyNotFoundException from the dictionary.
			if (false == object.Equals(value, null)) { return _valueToKeyMap[value]; }
			// The pair holds the value in Key and the key in Value, so .Value.Value is the key.
			if (_nullValuePair.HasValue) { return _nullValuePair.Value.Value; }
			throw new KeyNotFoundException("Specified value is not found in the map!");
		}

		/// <summary>
		/// Writes to <paramref name="value"/> parameter value associated with specified <paramref name="key"/>
		/// </summary>
		/// <param name="key">Key whose value as to be written to <paramref name="value"/></param>
		/// <param name="value">Receives the value associated with specified key</param>
		/// <returns>true if pair with specified key found, otherwise, false</returns>
		public bool TryGetValue(TKey key, out TValue value)
		{
			// Only the forward map is consulted, so this lookup is constant time.
			return _keyToValueMap.TryGetValue(key, out value);
		}

		/// <summary>
		/// Writes to <paramref name="key"/> parameter value associated with specified <paramref name="value"/>
		/// </summary>
		/// <param name="value">Value whose key as to be written to <paramref name="key"/></param>
		/// <param name="key">Receives the key associated with specified value</param>
		/// <returns>true if pair with specified key found, otherwise, false</returns>
		public bool TryGetKey(TValue value, out TKey key) {
			if (false == object.Equals(value, null)) { return _valueToKeyMap.TryGetValue(value, out key); }
			if (_nullValuePair.HasValue) { key = _nullValuePair.Value.Value; return true; }
			key = default(TKey);
			return false;
		}

		/// <summary>
		/// Clears all data in the map
		/// </summary>
		public void Clear()
		{
			_keyToValueMap.Clear();
			_valueToKeyMap.Clear();
			_nullValuePair = null;
		}
		#endregion //Methods

		#region Data Members
		/// <summary>
		/// Set only while some key maps to null; Add and Remove keep it in step with
		/// _keyToValueMap.
		/// </summary>
		private KeyValuePair<TValue, TKey>? _nullValuePair;
		private readonly Dictionary<TKey, TValue> _keyToValueMap = new Dictionary<TKey, TValue>();
		private readonly Dictionary<TValue, TKey> _valueToKeyMap = new Dictionary<TValue, TKey>();
		#endregion //Data Members
	}
}
