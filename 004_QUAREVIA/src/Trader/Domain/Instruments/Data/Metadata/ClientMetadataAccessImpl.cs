/*
 * Wraps an InstrumentMetadataCache behind IMetadataAccess, checking arguments before any read or
 * write reaches the cache. Resolution responses and metadata updates both pass
 * checkInstrumentMetadataCommonFields, are then stored, and then raise MetadataChanged with the
 * stored object. A commodity-level update asks the cache which instrument entries it affects and
 * sends each through the single-instrument update path, so the same existence, equality and
 * validation rules apply to it. As a runnable component, Start does nothing and Stop empties the
 * cache.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using QUAREVIA.Market.Domain.Data;
using QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.Domain.Instruments.Data.Communication;
using Microsoft.Practices.ObjectBuilder2;
using QUAREVIA.Trader.Domain.Instruments.Data.Metadata;
using Microsoft.Practices.Unity;

namespace QUAREVIA.Trader.Domain.Instruments.Data.Metadata
{
	/// <summary>
	/// Service object dedicated to instrument metadata tinkering 
	/// </summary>
    internal sealed class ClientMetadataAccessImpl : IMetadataAccess, IRunnableComponent
    {
        #region Private members

        /// <summary>
        /// Logger supplied by the container; it also gates the verbose debug formatting in
        /// ApplyMetadataUpdate.
        /// </summary>
        readonly ILogger _logger;

        /// <summary>
        /// The one store owned by this instance; every lookup and write in the class goes through
        /// it, and Stop clears it.
        /// </summary>
        readonly InstrumentMetadataCache _instrumentMetadataCache = new InstrumentMetadataCache();

        #endregion

        #region Constructors
        /// <summary>
        ///  ctor
        /// </summary>
        [InjectionConstructor]
        public ClientMetadataAccessImpl([Dependency("Logger")] ILogger logger)
        {
            // A missing logger fails at construction rather than at the first log call.
            logger.VerifyArgumentNotNull("logger");

            this._logger = logger;
            _logger.Debug("ClientMetadataAccessImpl Instance Created");
        }
        #endregion

        #region IMetadataAccess Members

        /// <summary>
        /// Returns InstrumentMetadata object by specified instrument ID
        /// </summary>
        /// <param name="instrumentId"></param>
        /// <returns></returns>
        [DebuggerStepThrough]
        public InstrumentMetadata GetInstrumentMetadataByInstrumentId(int instrumentId)
        {
            // ApplyMetadataUpdate treats a null result from this indexer as "not cached".
            return _instrumentMetadataCache[instrumentId];
        }

        /// <summary>
        /// Returns InstrumentMetadata object by specified instrument full gateway name
        /// </summary>
        /// <param name="fullGatewayName"></param>
        [DebuggerStepThrough]
        public InstrumentMetadata GetInstrumentMetadataByFullGatewayName(string fullGatewayName)
        {
            // Null or empty names are rejected here, before the cache is searched.
            fullGatewayName.VerifyArgumentNotNullOrEmpty("fullGatewayName");

            return _instrumentMetadataCache.GetInstrumentMetadataByFullGatewayName(fullGatewayName);
        }

        /// <summary>
        /// Returns instrument instrument ID by specified instrument full gateway name 
        /// </summary>
        /// <param name="fullGatewayName"></param>
        /// <returns></returns>
        [DebuggerStepThrough]
        public int GetInstrumentIdByFullGatewayName(string fullGatewayName)
        {
            fullGatewayName.VerifyArgumentNotNullOrEmpty("fullGatewayName");

            return _instrumentMetadataCache.GetInstrumentIdByFullGatewayName(fullGatewayName);
        }

        /// <summary>
        /// Returns instrument instrument ID by specified instrument filled proposed symbol which has been send first
        /// </summary>
        /// <param name="proposedSymbol"></param>
        /// <returns></returns>
        [DebuggerStepThrough]
        public int GetInstrumentIdByProposedSymbol(string proposedSymbol)
        {
            // The proposed symbol is the same string that ApplyResolutionResponse hands to the
            // cache, so this lookup depends on a response for that symbol having been applied.
            proposedSymbol.VerifyArgumentNotNullOrEmpty("proposedSymbol");

            return _instrumentMetadataCache.GetInstrumentIdByProposedSymbol(proposedSymbol);
        }

        /// <summary>
        /// Puts incoming response to instrument resolution request into cache
        /// </summary>
        /// <param name="proposedSymbol"></param>
        /// <param name="instrumentMetadata"></param>
        [DebuggerStepThrough]
        public void ApplyResolutionResponse(string proposedSymbol, InstrumentMetadata instrumentMetadata)
        {
            proposedSymbol.VerifyArgumentNotNullOrEmpty("proposedSymbol");
            // Both arguments are checked first, so the field validation below can dereference
            // instrumentMetadata without a null test.
            instrumentMetadata.VerifyArgumentNotNull("instrumentMetadata");

            // Validation runs before the cache write, so an invalid response throws and leaves
            // both the cache and the subscribers untouched.
            checkInstrumentMetadataCommonFields(proposedSymbol, instrumentMetadata);

            // The proposed symbol is passed along with the metadata;
            // GetInstrumentIdByProposedSymbol later queries the cache by that same string.
            _instrumentMetadataCache.AddOrUpdateInstrumentMetadata(proposedSymbol,  instrumentMetadata);
            // Subscribers are notified only after the cache holds the new value, so a handler that
            // reads back through this service sees it.
            onMetadataChanged(instrumentMetadata);
        }

        /// <summary>
        /// Puts incoming InstrumentMetadata to the cache
        /// </summary>
        /// <param name="instrumentMetadata"></param>
        public void ApplyMetadataUpdate(InstrumentMetadata instrumentMetadata)
        {
            instrumentMetadata.VerifyArgumentNotNull("instrumentMetadata");            

            // Updates apply only to instruments already in the cache; an unknown id is logged and
            // dropped rather than added, since within this class only ApplyResolutionResponse
            // creates new entries.
            InstrumentMetadata existingMetadata = _instrumentMetadataCache[instrumentMetadata.InstrumentID];
            if (existingMetadata == null)
            {
                _logger.Warn(string.Format("ApplyMetadataUpdate for Instrument [ID={0}, ContractNumber={1}, Name={2}]. Ignored. There was no such instrument metadata in cache.",
                    instrumentMetadata.InstrumentID,
                    instrumentMetadata.ContractNumber,
                    instrumentMetadata.FullNameInGatewayFormat));
                return;
            }

            // Equals compares the runtime type and every field, so a redelivered identical update
            // raises no event. An update that changes only a subclass field, such as StrikePrice,
            // still counts as a change.
            if (instrumentMetadata.Equals(existingMetadata))
            {
                if( _logger.IsDebugEnabled)
                {
                    _logger.Debug(string.Format("ApplyMetadataUpdate for Instrument [ID={0}, ContractNumber={1}, Name={2}]. Ignored. No changes in metadata detected.",
                        instrumentMetadata.InstrumentID,
                        instrumentMetadata.ContractNumber,
                        instrumentMetadata.FullNameInGatewayFormat));
                }
                return;
            }

            // Checking IsDebugEnabled first avoids building the three messages, including two full
            // ToString dumps, when debug logging is off.
            if (_logger.IsDebugEnabled)
            {
                _logger.Debug(string.Format("ApplyMetadataUpdate for Instrument [ID={0}, ContractNumber={1}, Name={2}]",
                    instrumentMetadata.InstrumentID,
                    instrumentMetadata.ContractNumber,
                    instrumentMetadata.FullNameInGatewayFormat));
                _logger.Debug(string.Format("ApplyMetadataUpdate - old: {0}", existingMetadata));
                _logger.Debug(string.Format("ApplyMetadataUpdate - new: {0}", instrumentMetadata));
            }

            // Unlike a resolution response, an update has no proposed symbol, so the gateway name
            // labels any validation exception instead.
            checkInstrumentMetadataCommonFields(instrumentMetadata.FullNameInGatewayFormat, instrumentMetadata);
            
            // The plain update call is used, not AddOrUpdate, because the entry's existence was
            // confirmed above.
            _instrumentMetadataCache.UpdateInstrumentMetadata(instrumentMetadata);
            onMetadataChanged(instrumentMetadata);
        }

        /// <summary>
        /// Pushes a commodity-wide change down to its instruments by running each affected item
        /// through the instance overload, which validates it, stores it and raises MetadataChanged
        /// for that instrument.
        /// </summary>
        public void ApplyMetadataUpdate(ICommodityMetadata commodityMetadata)
        {
            commodityMetadata.VerifyArgumentNotNull("commodityMetadata");

            if (_logger.IsDebugEnabled)
            {
                _logger.Debug(string.Format("ApplyMetadataUpdate for Commodity [Name={0}, CommodityId={1}]",
                    commodityMetadata.Name,
                    commodityMetadata.CommodityId));
            }

            // Each returned item then goes through the single-instrument path, so any item equal
            // to its cached version is skipped there without raising an event.
            var changedInstruments = _instrumentMetadataCache.GetChangedInstumentMetadata(commodityMetadata);
            foreach (var instrument in changedInstruments)
            {
                // An item that fails validation throws out of this loop, and the remaining
                // instruments are not processed.
                ApplyMetadataUpdate(instrument);
            }
        }

        /// <summary>
        /// Cleans up metadata cache on command
        /// </summary>
        [DebuggerStepThrough]
        public void ClearMetadataCache()
        {
            _instrumentMetadataCache.Clear();
        }

        /// <summary>
        /// Provides search in the cache by gateway family name
        /// </summary>
        /// <param name="gatewayFamilyName"></param>
        public InstrumentMetadata GetInstrumentMetadataByGatewayFamilyName(string gatewayFamilyName)
        {
            return _instrumentMetadataCache.GetInstrumentMetadataByGatewayFamilyName(gatewayFamilyName);
        }

        /// <summary>
        /// Fired when instrument metadata has been updated
        /// </summary>
        public event Action<InstrumentMetadata> MetadataChanged;

        #endregion

        #region Private methods

        /// <summary>
        /// The delegate is copied to a local first, so a handler unsubscribing between the null
        /// check and the call cannot cause a null invocation.
        /// </summary>
        private void onMetadataChanged(InstrumentMetadata instrumentMetadata)
        {
            Action<InstrumentMetadata> metadataChanged = MetadataChanged; 
            if (metadataChanged != null)
            {
                metadataChanged(instrumentMetadata);
            }
        }

        /// <summary>
        /// The checks run in a fixed order and stop at the first failure: gateway name, display
        /// name, id, tick size, tick value, then contract number. proposedSymbol only labels the
        /// exception. For example, metadata with an empty DisplayName and InstrumentID 0 throws the
        /// display-name exception, never the id one.
        /// </summary>
        private static void checkInstrumentMetadataCommonFields(string proposedSymbol, InstrumentMetadata instrumentMetadata)
        {
            if (string.IsNullOrEmpty(instrumentMetadata.FullNameInGatewayFormat))
            {
                throw InvalidInstrumentMetadataException.InvalidFullNameInGatewayFormatMetadata(proposedSymbol);
            }
            else if (string.IsNullOrEmpty(instrumentMetadata.DisplayName))
            {
                throw InvalidInstrumentMetadataException.InvalidDisplayNameMetadata(proposedSymbol);
            }
            else if (instrumentMetadata.InstrumentID == 0) // 0 - Gateway undefined InstrumentId
            {
                // The comment on the condition marks 0 as the gateway's undefined id.
                throw InvalidInstrumentMetadataException.InvalidInstrumentIdMetadata(proposedSymbol);
            }
            else if (instrumentMetadata.MinTickSize == null)
            {
                throw InvalidInstrumentMetadataException.InvalidMinTickSizeMetadata(proposedSymbol);
            }
            else if (instrumentMetadata.TickValue == null)
            {
                throw InvalidInstrumentMetadataException.InvalidTickValueMetadata(proposedSymbol);
            }
            else if (instrumentMetadata.ContractNumber <= 0)
            {
                // ContractNumber is a uint, so this condition matches only exactly 0.
                throw InvalidInstrumentMetadataException.InvalidContractNumberMetadata(proposedSymbol);
            }
        }
        #endregion

        #region IRunnableComponent Members

        /// <summary>
        /// There is nothing to initialise, because the cache is created together with the instance.
        /// </summary>
        public void Start()
        {
            
        }

        public void Stop()
        {
            // Stopping discards all cached metadata, and no MetadataChanged event is raised for
            // the removal.
            ClearMetadataCache();
        }

        #endregion
    }
}
