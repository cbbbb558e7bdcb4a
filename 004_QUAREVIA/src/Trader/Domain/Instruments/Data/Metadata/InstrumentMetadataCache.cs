/*
 * Holds instrument metadata keyed by instrument id, with two case-insensitive side indexes that
 * map proposed symbols and gateway-format full names to that id. Writes go through
 * AddOrUpdateInstrumentMetadata and UpdateInstrumentMetadata, which decide from expiry whether a
 * proposed symbol stays mapped. Name lookups first resolve an id from an index and then read the
 * keyed collection. The id lookups return 0 when nothing matches, so 0 means not found.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces;


namespace QUAREVIA.Trader.Domain.Instruments.Data.Metadata
{   
    /// <summary>
    /// ReadOnlyDictionary wrapper. Not thread safe
    /// </summary>
    internal sealed class InstrumentMetadataCache
    {
        #region Private properties

        private readonly InstrumentMetadataCollection _instrumentMetadataCollection = new InstrumentMetadataCollection();
        /// <summary>
        /// Keys compare ignoring case, so "abc" and "ABC" resolve to the same id; several symbols
        /// may map to one id.
        /// </summary>
        private readonly IDictionary<string, int> _instrumentIdByProposedSymbolDictionary = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
        /// <summary>
        /// Written only when an id is added for the first time; replacing its metadata later leaves
        /// the existing name entry as it was.
        /// </summary>
        private readonly IDictionary<string, int> _instrumentIdByFullNameInGatewayFormatDictionary = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);

        #endregion

        #region Public methods

        #region Add

        /// <summary>
        /// Returns null rather than throwing when the id has no metadata.
        /// </summary>
        public InstrumentMetadata this[int instrumentId]
        {
            [DebuggerStepThrough]
            get { return _instrumentMetadataCollection.SafeGetValue(instrumentId); }
        }
        
        public void AddOrUpdateInstrumentMetadata(string proposedSymbol, InstrumentMetadata instrumentMetadata)
        {
            // True only when metadata with the same id was already present and has been replaced.
            if (_instrumentMetadataCollection.AddOrUpdate(instrumentMetadata))
            {
                // For a replaced entry, expiry unmaps every proposed symbol pointing at this id,
                // not just proposedSymbol.
                if (instrumentMetadata.Expired)
                {
                    removeFromProposedSymbolDictionary(instrumentMetadata.InstrumentID);
                }
                else
                {
                    _instrumentIdByProposedSymbolDictionary[proposedSymbol] = instrumentMetadata.InstrumentID;
                }
            }
            else
            {
                // First time this id is seen: the gateway-name index is always written, but an
                // expired instrument gets no proposed-symbol entry.
                _instrumentIdByFullNameInGatewayFormatDictionary[instrumentMetadata.FullNameInGatewayFormat] = instrumentMetadata.InstrumentID;
                
                if (!instrumentMetadata.Expired)
                {
                    _instrumentIdByProposedSymbolDictionary[proposedSymbol] = instrumentMetadata.InstrumentID;
                }
            }
        }

        /// <summary>
        /// Unmaps all proposed symbols for the id whatever its expiry; the gateway-name index is
        /// not touched.
        /// </summary>
        public void UpdateInstrumentMetadata(InstrumentMetadata instrumentMetadata)
        {
            _instrumentMetadataCollection.AddOrUpdate(instrumentMetadata);
            removeFromProposedSymbolDictionary(instrumentMetadata.InstrumentID);
        }

        /// <summary>
        /// Returns the results of UpdateCommodityMetadata that differ by Equals from the cached
        /// item; this method does not write them into the collection, and an empty list means
        /// nothing changed.
        /// </summary>
        public IEnumerable<InstrumentMetadata> GetChangedInstumentMetadata(ICommodityMetadata commodityMetadata)
        {
            LinkedList<InstrumentMetadata> changed = new LinkedList<InstrumentMetadata>();
            foreach (InstrumentMetadata instrumentMetadata in _instrumentMetadataCollection)
            {
                if (instrumentMetadata.CommodityId == commodityMetadata.CommodityId)
                {
                    InstrumentMetadata updatedMetadata = instrumentMetadata.UpdateCommodityMetadata(commodityMetadata);
                    if (!updatedMetadata.Equals(instrumentMetadata))
                    {
                        changed.AddLast(updatedMetadata);
                    }
                }
            }

            return changed;
        }

        #endregion
        #region Get

        public InstrumentMetadata GetInstrumentMetadataByFullGatewayName(string fullGatewayName)
        {
            int id;
            return !_instrumentIdByFullNameInGatewayFormatDictionary.TryGetValue(fullGatewayName, out id) ? null : _instrumentMetadataCollection[id];
        }

        public int GetInstrumentIdByFullGatewayName(string fullGatewayName)
        {
            int id;
            return !_instrumentIdByFullNameInGatewayFormatDictionary.TryGetValue(fullGatewayName, out id) ? 0 : id;
        }

        public int GetInstrumentIdByProposedSymbol(string proposedSymbol)
        {
            int id;
            return !_instrumentIdByProposedSymbolDictionary.TryGetValue(proposedSymbol, out id) ? 0 : id;
        }

        /// <summary>
        /// Linear, case-sensitive ordinal prefix scan returning the first match in collection
        /// order. AddOrUpdate removes and re-adds, so a replaced item moves to the end: with prefix
        /// "AB" and items "ABC" then "ABD", replacing "ABC" makes "ABD" the result.
        /// </summary>
        public InstrumentMetadata GetInstrumentMetadataByGatewayFamilyName(string gatewayFamilyName)
        {
            return _instrumentMetadataCollection.FirstOrDefault(metadata => 
                metadata.FullNameInGatewayFormat.StartsWith(gatewayFamilyName, StringComparison.Ordinal));
        }

        #endregion

        #region Clear

        public void Clear()
        {
            _instrumentMetadataCollection.Clear();
            _instrumentIdByProposedSymbolDictionary.Clear();
            _instrumentIdByFullNameInGatewayFormatDictionary.Clear();
        }

        #endregion

        #endregion

        #region Private Methods

        #region Removal

        /// <summary>
        /// Keys are gathered first because changing a dictionary while enumerating it can
        /// invalidate the enumerator.
        /// </summary>
        private void removeFromProposedSymbolDictionary(int instrumentId)
        {
            Queue<string> toRemove = new Queue<string>();
            foreach (KeyValuePair<string, int> kvp in _instrumentIdByProposedSymbolDictionary)
            {
                if (kvp.Value == instrumentId) toRemove.Enqueue(kvp.Key);
            }
            while (toRemove.Count != 0)
            {
                _instrumentIdByProposedSymbolDictionary.Remove(toRemove.Dequeue());
            }
        }

        #endregion

        #endregion
    }
}
