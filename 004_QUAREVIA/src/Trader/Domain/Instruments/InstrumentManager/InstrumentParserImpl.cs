/*
 * Indexes instrument parse data by contract number and by invariant id, and holds the same object
 * in both maps under one lock so the two stay in step. Entries are added and looked up. An entry
 * is re-keyed when its invariant id changes. Entries are moved or dropped when a contract number
 * chain reports shifted numbers. The unexpected-quote lookup wraps the plain contract lookup and
 * hands unknown or unwanted contracts to the subscription manager.
 */
using System;
using System.Collections.Generic;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.DataServer;
using QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Data;
using Microsoft.Practices.Unity;

namespace QUAREVIA.Trader.Domain.Instruments.InstrumentManager
{
    internal sealed class InstrumentParserImpl : IInstrumentParser
    {
        #region Private fields

        private readonly ILogger _logger;
        private readonly object _syncRoot = new object();
        /// <summary>
        /// Each key maps to one entry; a later entry with the same key replaces the earlier one in
        /// that map.
        /// </summary>
        private readonly Dictionary<uint, IInstrumentParseData> _contractNumberInstrumentDictionary =
            new Dictionary<uint, IInstrumentParseData>();
        private readonly Dictionary<int, IInstrumentParseData> _invariantIdInstrumentDictionary =
            new Dictionary<int, IInstrumentParseData>();

        #endregion

        #region Constructors

        [InjectionConstructor]
        public InstrumentParserImpl([Dependency("Logger")] ILogger logger)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(logger, "logger");

            _logger = logger;
        }
        #endregion

        #region IInstrumentParser Members

        /// <summary>
        /// Re-adding data under an existing contract number replaces that entry. If the replaced
        /// entry had a different invariant id, it stays reachable through the invariant id map.
        /// </summary>
        public void AddInstrumentData(IInstrumentParseData instrumentData)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(instrumentData, "instrumentData");

            lock (_syncRoot)
            {
                _contractNumberInstrumentDictionary[instrumentData.ContractNumber] = instrumentData;
                _invariantIdInstrumentDictionary[instrumentData.InvariantId] = instrumentData;
            }
        }

        public IInstrumentParseData GetInstrumentByContractNumber(uint contractNumber)
        {
            lock (_syncRoot)
            {
                IInstrumentParseData result;
                _contractNumberInstrumentDictionary.TryGetValue(contractNumber, out result);
                return result;
            }
        }

        /// <summary>
        /// The subscription manager is called outside the lock, and the result, which may be null,
        /// is returned either way.
        /// </summary>
        public IInstrumentParseData GetInstrumentByContractNumberWithProcessingUnexpectedQuote(uint contractNumber)
        {
            var result = GetInstrumentByContractNumber(contractNumber);
            // If the contract number isn't known, or we know about the contract number but didn't expect to receive
            // quote updates for it then ask the subscription manager to process the unexpected quote response.
            if (result == null || !result.AreQuotesExpected)
            {
                var subManager = ComponentHome<QUAREVIA.Trader.Domain.Instruments.Subscription.ISubscriptionManager>.GetComponent();
                subManager.ProcessUnexpectedQuote(contractNumber);
            }
            return result;
        }

        public IInstrumentParseData GetInstrumentByInvariantId(int invariantId)
        {
            lock (_syncRoot)
            {
                IInstrumentParseData result;
                _invariantIdInstrumentDictionary.TryGetValue(invariantId, out result);
                return result;
            }
        }

        /// <summary>
        /// Invalid updates and unknown contract numbers are ignored. The old invariant id key is
        /// removed before the id changes, so the entry is then reachable only under the new id, and
        /// it replaces any other entry already stored under that id.
        /// </summary>
        public void ProcessInvariantIdUpdate(InvariantIdUpdateData updateData)
        {
            if (!updateData.IsValid)
                return;
            lock (_syncRoot)
            {
                IInstrumentParseData instrumentData;
                if (_contractNumberInstrumentDictionary.TryGetValue(updateData.ContractNumber, out instrumentData))
                {
                    _invariantIdInstrumentDictionary.Remove(instrumentData.InvariantId);

                    instrumentData.InvariantId = updateData.InvariantId;

                    _invariantIdInstrumentDictionary[instrumentData.InvariantId] = instrumentData;
                }
            }
        }

        // Contract number chain is [new(or 0 inf expired), from[0], from[1], ..., from[n-1]]
        public void ProcessContractNumberMove(NWayMoveData data)
        {
            // An empty chain changes nothing.
            if (data.ContractNumberChain.Count == 0)
            {
                return;
            }
            // Pairs move the contract at chain[i] to the number chain[i-1], and each move fills a
            // slot the previous step vacated. For chain [7, 5, 3], the entry at 7 is removed, then
            // 5 becomes 7, then 3 becomes 5. If chain[0] is 0, nothing is removed first, and the
            // pair step then drops chain[1]'s entry.
            lock (_syncRoot)
            {
                // here at first we process pair (new, from[0]),
                uint from = data.ContractNumberChain[0];
                // remove 'from[0]' without 'new'
                if (from > 0)
                    removeInstrumentData(from);
                // and then process pairs (from[i], from[i-1])
                for (int i = 1; i < data.ContractNumberChain.Count; i++)
                {
                    processContractNumberMovePair(data.ContractNumberChain[i], data.ContractNumberChain[i-1]);
                }
            }
        }

        /// <summary>
        /// A source of 0 or an unknown source is skipped; a destination of 0 drops the entry from
        /// both maps.
        /// </summary>
        private void processContractNumberMovePair(uint source, uint destination)
        {
            IInstrumentParseData instrumentData;
            if (source == 0 ||
                !_contractNumberInstrumentDictionary.TryGetValue(source, out instrumentData))
                return;
            if (destination == 0)
            {
                removeInstrumentData(source);
                return;
            }
            _logger.Info(String.Format("NWayMove for [Name={0}, Id={1}]: {2} <- {3}",
                instrumentData.FullName, instrumentData.InstrumentId, destination, source));
            // change instrumentInfo data
            _contractNumberInstrumentDictionary.Remove(source);
            // The entry object is renumbered in place, so its invariant id mapping keeps pointing
            // at it.
            instrumentData.ContractNumber = destination;
            // we can add new instrument without removing from InvariantId dictionary
            _contractNumberInstrumentDictionary[instrumentData.ContractNumber] = instrumentData;
        }

        /// <summary>
        /// Removes the entry from both maps; its ContractNumber equals the key, since moves keep
        /// them in step.
        /// </summary>
        private void removeInstrumentData(uint contractNumber)
        {
            IInstrumentParseData instrumentData;
            if (_contractNumberInstrumentDictionary.TryGetValue(contractNumber, out instrumentData))
            {
                _logger.Info(String.Format("NWayMove for [Name={0}, Id={1}]: 0 <- {2}",
                    instrumentData.FullName, instrumentData.InstrumentId, contractNumber));
                _invariantIdInstrumentDictionary.Remove(instrumentData.InvariantId);
                _contractNumberInstrumentDictionary.Remove(instrumentData.ContractNumber);
            }
        }

        #endregion
    }
}
