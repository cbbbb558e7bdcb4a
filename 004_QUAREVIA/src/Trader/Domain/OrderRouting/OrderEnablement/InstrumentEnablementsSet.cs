/*
 * Stores instrument enablements grouped by an integer key, which is the account ID or the FCM ID
 * depending on which factory method built the set. Inside each group the entries stay in a list
 * sorted ordinally by symbol key, so lookups and inserts both use binary search and each symbol
 * appears at most once. Groups can also be registered empty through AddKey and reported through
 * EmptyNodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enablements;

namespace QUAREVIA.Trader.Domain.OrderRouting.OrderEnablement
{
	internal abstract class InstrumentEnablementsSet
	{
		private sealed class InstrumentEnablementCollection
		{
			/// <summary>
			/// Lookup and insert must share this ordinal comparer, otherwise binary search would
			/// run against a differently ordered list.
			/// </summary>
			private sealed class KeyComparer : IComparer<ICompareKey<string>>
			{
				public static readonly IComparer<ICompareKey<string>> Instance = new KeyComparer();

				public int Compare(ICompareKey<string> x, ICompareKey<string> y)
				{
					return string.Compare(x.Key, y.Key, StringComparison.Ordinal);
				}
			}

			private readonly List<ICompareKey<string>> _list = new List<ICompareKey<string>>();

			public bool TryGetValue(string symbolName, out InstrumentEnablement instrumentEnablement)
			{
				// A KeyWrapper probe carries only the symbol. A found entry is cast to
				// InstrumentEnablement, so every stored item must be of that type.
				int index = _list.BinarySearch(new KeyWrapper(symbolName), KeyComparer.Instance);

				if (index >= 0)
				{
					instrumentEnablement = (InstrumentEnablement) _list[index];
					return true;
				}

				instrumentEnablement = null;
				return false;
			}

			public void AddOrUpdate(ICompareKey<string> instrumentEnablement)
			{
				int index = _list.BinarySearch(instrumentEnablement, KeyComparer.Instance);

				if (index >= 0)
				{
					// An existing entry with the same key is replaced, so each symbol appears only
					// once.
					_list[index] = instrumentEnablement;
				}
				else
				{
					// A miss returns the complement of the insertion point. For example, with keys
					// A and C, searching B returns -2, and ~(-2) = 1 inserts B between them.
					_list.Insert(~index, instrumentEnablement);
				}
			}

			public IEnumerable<InstrumentEnablement> Values
			{
				get { return _list.Cast<InstrumentEnablement>(); }
			}

			public bool IsEmpty
			{
				get { return _list.Count == 0; }
			}

			private struct KeyWrapper : ICompareKey<string>
			{
				private readonly string _value;

				public KeyWrapper(string value)
				{
					_value = value;
				}

				public string Key
				{
					get { return _value; }
				}
			}
		}

		/// <summary>
		/// SortedList keeps the groups in ascending key order, so Values yields entries by key and
		/// then by symbol.
		/// </summary>
		private readonly IDictionary<int, InstrumentEnablementCollection> _storage =
			new SortedList<int, InstrumentEnablementCollection>();

		public IEnumerable<InstrumentEnablement> Values
		{
			get { return _storage.Values.SelectMany(collection => collection.Values); }
		}

		/// <summary>
		/// Lists keys registered through AddKey that never received an enablement. The query runs
		/// lazily on each enumeration.
		/// </summary>
		public IEnumerable<int> EmptyNodes
		{
			get { return _storage.Where(pair => pair.Value.IsEmpty).Select(pair => pair.Key); }
		}

		public bool IsNotEmpty
		{
			// Also true when every group is empty.
			get { return _storage.Count != 0; }
		}

		private sealed class InstrumentEnablementsSetByAccountId : InstrumentEnablementsSet
		{
			protected override int GetKeyForItem(InstrumentEnablement instrumentEnablement)
			{
				return instrumentEnablement.AccountID;
			}
		}

		private sealed class InstrumentEnablementsSetByFcmId : InstrumentEnablementsSet
		{
			protected override int GetKeyForItem(InstrumentEnablement instrumentEnablement)
			{
				return instrumentEnablement.FcmId;
			}
		}

		public bool TryGetValue(int accountOrFcmId, string symbolName, out InstrumentEnablement instrumentEnablement)
		{
			InstrumentEnablementCollection symbolsSet;
			if (_storage.TryGetValue(accountOrFcmId, out symbolsSet))
			{
				return symbolsSet.TryGetValue(symbolName, out instrumentEnablement);
			}

			instrumentEnablement = null;
			return false;
		}

		public void AddOrUpdate(InstrumentEnablement instrumentEnablement)
		{
			// Each subclass picks the key, either the account ID or the FCM ID.
			int key = GetKeyForItem(instrumentEnablement);

			InstrumentEnablementCollection symbolsSet;

			if (!_storage.TryGetValue(key, out symbolsSet))
			{
				symbolsSet = new InstrumentEnablementCollection();
				_storage.Add(key, symbolsSet);
			}
			symbolsSet.AddOrUpdate(instrumentEnablement);
		}

		public void Clear()
		{
			_storage.Clear();
		}

		public bool Remove(int key)
		{
			return _storage.Remove(key);
		}

		public bool Contains(int key)
		{
			return _storage.ContainsKey(key);
		}

		public void AddKey(int key)
		{
			// An existing group and its entries are kept unchanged.
			if (!_storage.ContainsKey(key))
				_storage.Add(key, new InstrumentEnablementCollection());
		}

		protected abstract int GetKeyForItem(InstrumentEnablement instrumentEnablement);

		public static InstrumentEnablementsSet CreateInstrumentEnablementsSetByAccountId()
		{
			return new InstrumentEnablementsSetByAccountId();
		}

		public static InstrumentEnablementsSet CreateInstrumentEnablementsSetByFcmId()
		{
			return new InstrumentEnablementsSetByFcmId();
		}
	}
}
