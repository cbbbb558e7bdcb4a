using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;

namespace QUAREVIA.Trader.Domain.Instruments.Data.Metadata
{
	/// <summary>
	/// Keyed collection of InstrumentMetadata classes
	/// </summary>
	internal sealed class InstrumentMetadataCollection : KeyedCollection<int, InstrumentMetadata>
	{
		protected override int GetKeyForItem(InstrumentMetadata item)
		{
			// InstrumentID is the key, so two items with the same ID cannot coexist.
			return item.InstrumentID;
		}


		public InstrumentMetadata SafeGetValue(int instumentId)
		{
			InstrumentMetadata result;
			// KeyedCollection creates its lookup dictionary lazily, so it is null until items
			// exist; a missing ID yields null rather than throwing.
			return (Dictionary == null || !Dictionary.TryGetValue(instumentId, out result)) ? null : result;
		}

		/// <summary>
		/// Adds new InstrumentMetadata or replaces existing if it is already exists
		/// </summary>
		/// <param name="instrumentMetadata">Instrument metadata to add or update</param>
		/// <returns>True if replaced, false otherwise</returns>
		public bool AddOrUpdate(InstrumentMetadata instrumentMetadata)
		{
			// Removal first lets an item with an existing ID replace the old one instead of making
			// Add throw on a duplicate key.
			bool result = Remove(GetKeyForItem(instrumentMetadata));
			Add(instrumentMetadata);

			return result;
		}
	}
}
