/*
 * Resolves symbol strings to instruments by sending batched lookups over the IMS session, and
 * passes client subscription and contract-status calls to a SubscriptionProcessor that shares this
 * object's MasterTable. A resolution request is answered right away from a cache of earlier
 * failures or from local metadata when it can be. Otherwise it is merged with any identical
 * pending request and queued, and a one-shot thread-pool timer drains the queue in batches of at
 * most 20, paced by a RequestFrequencyEvaluator. Each sent batch arms a three-minute timeout that
 * notifies callers and queues the same message for resending. Responses wait until symbol
 * enablement data is complete, then are validated, converted to the brand dialect, applied to
 * metadata access and passed to callbacks. Start registers the handlers; Stop unregisters them and
 * clears all pending state.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using QUAREVIA.Framework.Domain.Data.Communication;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Market.Domain.Metadata.Instrument.Enums;
using QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces;
using QUAREVIA.Market.Domain.Metadata.Protocol;
using QUAREVIA.Market.Domain.Metadata.Protocol.Enums;
using QUAREVIA.Market.Domain.Metadata.Sessions.Interfaces;
using QUAREVIA.Trader.Brand;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.DataAccess.IMS;
using QUAREVIA.Trader.DataAccess.SessionManager;
using QUAREVIA.Trader.Domain.Instruments.Data;
using QUAREVIA.Trader.Domain.Instruments.Data.Communication;
using QUAREVIA.Trader.Domain.Instruments.Data.Metadata;
using QUAREVIA.Trader.Domain.Instruments.InstrumentManager;
using QUAREVIA.Trader.Domain.Instruments.SymbolEnablement;

#endregion

#pragma warning disable 649
namespace QUAREVIA.Trader.Domain.Instruments.Subscription
{
    /// <summary>
    /// Each shared collection below is guarded by locking the collection itself, with one
    /// exception: the lock on _issuedResolutionRequestList also guards
    /// _resolutionRequestTimeoutHashSet and _queuedBatchResolutionResponses.
    /// </summary>
    internal sealed class ClientSubscriptionManagerImpl : ISubscriptionManager, IRunnableComponent
    {
        /// <summary>
        /// Time allowed for a sent batch to get a response before
        /// batchInstrumentResolutionTimedOutRequestHandler reports a timeout to its callers and
        /// queues the batch for resending.
        /// </summary>
        private readonly TimeSpan RESOLUTION_TIMEOUT = TimeSpan.FromMinutes(3);

        /// <summary>
        /// Upper bound on items per outbound batch. For example, 45 queued items leave as batches
        /// of 20, 20 and 5 on three successive timer ticks.
        /// </summary>
        private const int MAXIMUM_SYMBOLS_PER_BATCH_RESOLUTION_REQUEST = 20;
        /// <summary>
        /// First due time in milliseconds passed to Timer.Change when the idle throttling timer is
        /// started. Later ticks use the evaluator's delay instead.
        /// </summary>
        private const int OUTBOUND_RESOLUTION_REQUEST_THROTTLING_TIMER_IMMEDIATELY_START_DELAY = 20;

        private readonly ILogger _logger;
        private readonly IMetadataAccess _metadataAccess;
        private readonly IImsSession _imsSession;
        private readonly ISessionManager _sessionManager;
        private readonly ISymbolEnablementProvider _symbolEnablementProvider;
        /// <summary>
        /// Receives subscription requests and the contract-status calls forwarded by the public
        /// methods, and works on the same MasterTable instance exposed by this class.
        /// </summary>
        private readonly SubscriptionProcessor _subscriptionProcessor;

        /// <summary>
        /// Holds one pending timeout callback per outbound request, keyed by request MessageId.
        /// Entries are removed when a response arrives or the timeout fires, and are re-added when
        /// a request is resent.
        /// </summary>
        private readonly SharedTimer<uint> _instrumentResolutionTimeoutTimer;
        /// <summary>
        /// One-shot timer whose callback sends the next batch or resend. Each tick re-arms it with
        /// Timeout.Infinite as the period, so ticks never overlap and the chain ends only when a
        /// tick finds nothing to send.
        /// </summary>
        private readonly System.Threading.Timer _outboundResolutionRequestThrottlingTimer;
        /// <summary>
        /// True while the timer chain is active. It is set when a tick sends a new batch and
        /// cleared only when a tick finds both queues empty. It is read without a lock, which is
        /// why it is volatile.
        /// </summary>
        private volatile bool _isOutboundResolutionRequestThrottlingTimerRunning;

        /// <summary>
        /// Requests that were sent (or queued to be sent) and are still waiting for an answer,
        /// keyed by proposed symbol and symbol type. An entry's Callback may combine several
        /// callers, because identical requests are merged.
        /// </summary>
        private readonly Dictionary<InstrumentResolutionRequestItemKey, InstrumentResolutionRequestItem> _issuedResolutionRequestList =
            new Dictionary<InstrumentResolutionRequestItemKey, InstrumentResolutionRequestItem>();

        /// <summary>
        /// Failed resolution results keyed like the issued list. A later request for the same key
        /// gets the stored result without a server round trip, until the entry is cleared.
        /// </summary>
        private readonly Dictionary<InstrumentResolutionRequestItemKey, InstrumentResolutionResponseEventArgs> _processedResolutionRequestWithExceptionList =
            new Dictionary<InstrumentResolutionRequestItemKey, InstrumentResolutionResponseEventArgs>();

        /// <summary>
        /// MessageIds whose timeout has already been reported to callers. Add returning false stops
        /// a second timeout of the same message from notifying again. Entries are removed when the
        /// response arrives, or cleared by ReprocessResolutionRequests or Stop.
        /// </summary>
        private readonly HashSet<uint> _resolutionRequestTimeoutHashSet = new HashSet<uint>();

        /// <summary>
        /// Timed-out requests waiting to be resent, sorted by MessageId so that First() always
        /// resends the lowest id. A second timeout of the same message overwrites its entry instead
        /// of adding a duplicate.
        /// </summary>
        private readonly SortedDictionary<uint, Request<BatchInstrumentResolutionRequest>> _timeoutedResolutionRequestQueue =
            new SortedDictionary<uint, Request<BatchInstrumentResolutionRequest>>();

        /// <summary>
        /// Batches sent and not yet answered, by MessageId. A response whose id is absent here is
        /// ignored, so this dictionary decides which responses are still wanted.
        /// </summary>
        private readonly Dictionary<uint, BatchInstrumentResolutionRequest> _batchInstrumentResolutionRequests =
            new Dictionary<uint, BatchInstrumentResolutionRequest>();

        /// <summary>
        /// Responses that arrived before enablement data was complete. processEnablementsReceived
        /// replays them.
        /// </summary>
        private readonly Queue<Response<BatchInstrumentResolutionResponse>> _queuedBatchResolutionResponses =
            new Queue<Response<BatchInstrumentResolutionResponse>>();

        /// <summary>
        /// Items waiting to be packed into the next outbound batch.
        /// </summary>
        private readonly Queue<ResolutionRequestItem> _resolutionRequestQueue = new Queue<ResolutionRequestItem>();

        /// <summary>
        /// Records the ids of sent requests and received responses, and supplies the delay before
        /// the next send.
        /// </summary>
        private readonly RequestFrequencyEvaluator _requestFrequencyEvaluator = new RequestFrequencyEvaluator();

        /// <summary>
        /// Unity picks this constructor and resolves each parameter by the named registration. A
        /// null dependency throws before any field is set.
        /// </summary>
        [Microsoft.Practices.Unity.InjectionConstructor]
        public ClientSubscriptionManagerImpl(
            [Microsoft.Practices.Unity.Dependency("Logger")] ILogger logger,
            [Microsoft.Practices.Unity.Dependency("MetadataAccess")] IMetadataAccess metadataAccess,
            [Microsoft.Practices.Unity.Dependency("ImsSession")] IImsSession imsSession,
            [Microsoft.Practices.Unity.Dependency("SessionManager")] ISessionManager sessionManager,
            [Microsoft.Practices.Unity.Dependency("EnablementProvider")] ISymbolEnablementProvider enablementProvider)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(logger, "logger");
            QUAREVIAUtils.VerifyArgumentNotNull(metadataAccess, "metadataAccess");
            QUAREVIAUtils.VerifyArgumentNotNull(imsSession, "imsSession");
            QUAREVIAUtils.VerifyArgumentNotNull(sessionManager, "sessionManager");
            QUAREVIAUtils.VerifyArgumentNotNull(enablementProvider, "enablementProvider");

            _logger = logger;
            _metadataAccess = metadataAccess;
            _imsSession = imsSession;
            _sessionManager = sessionManager;
            _symbolEnablementProvider = enablementProvider;

            _logger.Debug("ClientSubscriptionManager Instance Created");

            //the purpose of TimerImmediatelyStart constant set to 20 ms is to better collect resolution requests across multiple QUAREVIA.GUI modules
            _instrumentResolutionTimeoutTimer = new SharedTimer<uint>(Synchronizer.Context);
            // This constructor overload leaves the timer with infinite due time and period, so
            // nothing fires until startProcessOutboundResolutionRequestTimer or a tick calls
            // Change.
            _outboundResolutionRequestThrottlingTimer = new System.Threading.Timer(processBatchInstrumentResolutionRequest);

            // The MasterTable must exist before the processor is built, because the processor
            // receives this same instance.
            MasterTable = new MasterTable(_logger);
            _subscriptionProcessor = new SubscriptionProcessor(MasterTable, _logger);
        }

        /// <summary>
        /// Called from Start. Until it runs, no responses, metadata updates or enablement
        /// notifications reach this object.
        /// </summary>
        private void subscribeHandlers()
        {
            _imsSession.RegisterImsMessageHandler(typeof (Response<BatchInstrumentResolutionResponse>),
                processBatchInstrumentResolutionResponseMessage);
            _imsSession.RegisterImsMessageHandler(typeof (MetadataUpdate<MetadataContainer>), processImsMetadataUpdateInstrument);
            _imsSession.RegisterImsMessageHandler(typeof (MetadataUpdate<IInstrumentSessionMetadata>), processImsMetadataUpdateSession);

            // Enablement completion triggers replay of responses that were held back in
            // processBatchInstrumentResolutionResponse.
            _symbolEnablementProvider.DataCompleteChanged += processEnablementsReceived;
        }

        /// <summary>
        /// Removes exactly the handlers registered in subscribeHandlers. Stop calls it first, so no
        /// new response arrives while the pending state is being cleared.
        /// </summary>
        private void unsubscribeHandlers()
        {
            _imsSession.UnregisterImsMessageHandler(typeof (Response<BatchInstrumentResolutionResponse>),
                processBatchInstrumentResolutionResponseMessage);
            _imsSession.UnregisterImsMessageHandler(typeof (MetadataUpdate<MetadataContainer>), processImsMetadataUpdateInstrument);
            _imsSession.UnregisterImsMessageHandler(typeof (MetadataUpdate<IInstrumentSessionMetadata>), processImsMetadataUpdateSession);

            _symbolEnablementProvider.DataCompleteChanged -= processEnablementsReceived;
        }

        /// <summary>
        /// Only forwards to the subscription processor's queue. No symbol resolution takes place on
        /// this path.
        /// </summary>
        public void ProcessSubscriptionRequest(IInstrument instrument, QUAREVIA.Trader.Domain.Instruments.Data.Communication.InstrumentSubscriptionLevel subscriptionLevel)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(instrument, "instrument");

            _subscriptionProcessor.EnqueueSubscriptionRequest(subscriptionLevel, instrument);
        }

        /// <summary>
        /// Builds a custom-name request that carries the current price as its UnderlyingPrice. A
        /// set price later makes the resolved metadata be stored under the gateway name instead of
        /// the proposed symbol.
        /// </summary>
        public void ResolveOptionInstrumentByCustomNameAndCurrentPrice(
            string proposedSymbol, ScaledPrice currentPrice, Action<InstrumentResolutionResponseEventArgs> callback)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(callback, "callback");
            QUAREVIAUtils.VerifyArgumentNotNull(currentPrice, "currentPrice");

            var requestItem = InstrumentResolutionRequestItem.CreateRequestForCustomName(proposedSymbol, callback, currentPrice);
            enqueueInstrumentResolutionRequest(requestItem);
        }

        /// <summary>
        /// Chooses the request kind from the symbol format. A format value outside the three cases
        /// enqueues nothing, so the callback is never invoked.
        /// </summary>
        public void ProcessInstrumentResolutionRequest(
            string proposedSymbol, Action<InstrumentResolutionResponseEventArgs> callback, SymbolNameFormat format)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(callback, "callback");

            switch (format)
            {
                case SymbolNameFormat.Gateway:
                    // Gateway-format requests are looked up locally by full gateway name. The
                    // other kinds use the proposed-symbol lookup.
                    enqueueInstrumentResolutionRequest(InstrumentResolutionRequestItem.CreateRequestForGatewayName(proposedSymbol, callback));
                    break;
                case SymbolNameFormat.Custom:
                    enqueueInstrumentResolutionRequest(InstrumentResolutionRequestItem.CreateRequestForCustomName(proposedSymbol, callback, null));
                    break;
                case SymbolNameFormat.Prefix:
                    // Prefix requests skip the failure cache and the local lookup in
                    // enqueueInstrumentResolutionRequest, so they always reach the server unless
                    // an identical request is already pending.
                    enqueueInstrumentResolutionRequest(InstrumentResolutionRequestItem.CreateRequestForPrefixName(proposedSymbol, callback));
                    break;
            }
        }

        /// <summary>
        /// Forgets cached failures and all timeout bookkeeping, then queues again every item of
        /// every batch still awaiting a response. The issued list is kept, so the original
        /// callbacks still receive the eventual answer.
        /// </summary>
        public void ReprocessResolutionRequests()
        {
            lock (_processedResolutionRequestWithExceptionList)
            {
                _processedResolutionRequestWithExceptionList.Clear();
            }
            // Cancels the pending timeouts, so the old messages can no longer time out. Their
            // items are sent again under new message ids below.
            _instrumentResolutionTimeoutTimer.Clear();
            lock (_timeoutedResolutionRequestQueue)
            {
                _timeoutedResolutionRequestQueue.Clear();
            }
            lock (_issuedResolutionRequestList)
            {
                // The hash set is guarded by the issued-list lock, so that lock is taken here and
                // not a lock on the set.
                _resolutionRequestTimeoutHashSet.Clear();
            }

            // Batch entries stay in the dictionary. A late response to an old message id is
            // therefore still accepted, and items already answered by then are dropped by the
            // issued-list lookup.
            lock (_batchInstrumentResolutionRequests)
            {
                foreach (var requestItem in _batchInstrumentResolutionRequests.Values.SelectMany(
                    batchInstrumentResolutionRequest => batchInstrumentResolutionRequest.ResolutionItems))
                {
                    // This takes the queue lock while the batch lock is held, and starts the timer
                    // for the first re-queued item if the timer is idle.
                    enqueueResolutionRequest(requestItem);
                }
            }
        }

        /// <summary>
        /// Drops only cached NotEnabledForInstrumentException results, so those symbols go to the
        /// server again on their next request. Other cached failures stay.
        /// </summary>
        public void ResetResolutionExceptionsList()
        {
            lock (_processedResolutionRequestWithExceptionList)
            {
                // The matches are copied to a list first, because removing entries while
                // enumerating the dictionary would throw.
                var entriesWithNotEnabledInstruments =
                    _processedResolutionRequestWithExceptionList.Where(pair => pair.Value.Exception is NotEnabledForInstrumentException).
                        ToList();
                _logger.Info("ClientSubscriptionManager: clear list of resolution results for not enabled instruments. " +
                    String.Join(", ", entriesWithNotEnabledInstruments.Select(pair => pair.Value.SafeProposedSymbol).ToArray()));
                entriesWithNotEnabledInstruments.ForEach(pair => _processedResolutionRequestWithExceptionList.Remove(pair.Key));
            }
        }

        /// <summary>
        /// This method and the contract-status methods below pass straight through to the
        /// subscription processor.
        /// </summary>
        public void ProcessUnexpectedQuote(uint contractNumber)
        {
            _subscriptionProcessor.ProcessUnexpectedQuote(contractNumber);
        }

        public MasterTable MasterTable { get; private set; }

        public ContractStatus GetOrCreateContractStatus(uint contractNumber)
        {
            return _subscriptionProcessor.GetOrCreateContractStatus(contractNumber);
        }

        public void UpdateContractNumber(uint oldContractNumber, uint newContractNumber)
        {
            _subscriptionProcessor.UpdateContractNumber(oldContractNumber, newContractNumber);
        }

        public void ExpireContractStatus(uint contractNumber)
        {
            _subscriptionProcessor.ExpireInstrument(contractNumber);
        }

        /// <summary>
        /// Runs when a batch gets no response within RESOLUTION_TIMEOUT. It notifies the waiting
        /// callers with a timeout exception once per message id, then queues the same request
        /// object for resending with its original MessageId.
        /// </summary>
        private void batchInstrumentResolutionTimedOutRequestHandler(object state)
        {
            var request = (Request<BatchInstrumentResolutionRequest>)state;

            // Removes the entry from the timeout timer now that it has fired.
            _instrumentResolutionTimeoutTimer.Remove(request.MessageId);

            lock (_issuedResolutionRequestList)
            {
                // Add returns false when this message's timeout was already reported, which stops
                // a second timeout from notifying the same callers again.
                if (_resolutionRequestTimeoutHashSet.Add(request.MessageId))
                {
                    foreach (var resolutionItem in request.DataToSend.ResolutionItems)
                    {
                        InstrumentResolutionRequestItemKey key = new InstrumentResolutionRequestItemKey(resolutionItem.ProposedSymbol,
                            resolutionItem.SymbolType);
                        InstrumentResolutionRequestItem requestItem;
                        // Items already answered, or cleared by Stop, are no longer in the issued
                        // list and get no timeout notice. Items that are found stay in the list,
                        // so the response to the resent request can still reach them.
                        if (_issuedResolutionRequestList.TryGetValue(key, out requestItem))
                        {
                            var requestTimeoutArgs = new InstrumentResolutionResponseEventArgs(
                                QUAREVIATimeoutException.CreateSymbolResolutionTimeoutException(resolutionItem.ProposedSymbol),
                                resolutionItem.ProposedSymbol, String.Empty, string.Empty);
                            postResolutionRequestCallback(requestItem, requestTimeoutArgs);
                        }
                    }
                }
            }

            lock (_timeoutedResolutionRequestQueue)
            {
                // The indexer overwrites any earlier entry for the same id, so a request is never
                // queued twice for resending.
                _timeoutedResolutionRequestQueue[request.MessageId] = request;
            }

            // If the chain is already running, a later tick picks up this resend through
            // processTimeoutedBatchInstrumentResolutionRequests.
            if (!_isOutboundResolutionRequestThrottlingTimerRunning)
            {
                startProcessOutboundResolutionRequestTimer();
            }
        }

        /// <summary>
        /// Handles one batch response. It drops responses for unknown batches, clears the timeout
        /// state of this message, holds the response while enablements are incomplete, and
        /// otherwise resolves each item that still has a waiting request.
        /// </summary>
        private void processBatchInstrumentResolutionResponse(Response<BatchInstrumentResolutionResponse> response)
        {
            lock (_batchInstrumentResolutionRequests)
            {
                // Missing ids cover responses to batches removed by Stop or already processed. A
                // resent message shares its id with the original, so only the first response with
                // that id gets past this check.
                if (!_batchInstrumentResolutionRequests.ContainsKey(response.RequestMessageId))
                {
                    return;
                }
            }

            // The response is recorded in the evaluator and its timeout is cancelled before the
            // enablement check. A response that is held back therefore cannot time out while it
            // waits.
            _requestFrequencyEvaluator.ProcessResponseMessage(response.RequestMessageId);
            _instrumentResolutionTimeoutTimer.Remove(response.RequestMessageId);

            lock (_timeoutedResolutionRequestQueue)
            {
                _timeoutedResolutionRequestQueue.Remove(response.RequestMessageId);
            }

            lock (_issuedResolutionRequestList)
            {
                _resolutionRequestTimeoutHashSet.Remove(response.RequestMessageId);

                // we can get contracts info after we got enablements info, it may take more time
                // but to simplify logic we will initially query info about contracts without enablements
                // and split processing of this response after we'll get enablements
                if (!_symbolEnablementProvider.DataComplete)
                {
                    if (_logger.IsInfoEnabled)
                    {
                        _logger.Info(string.Format("IMS response {0} queued for future processing - no enablements received now.", response.MessageId));
                    }
                    // The batch entry is kept, so the replay in processEnablementsReceived passes
                    // the check at the top of this method.
                    _queuedBatchResolutionResponses.Enqueue(response);
                    return;
                }
                lock (_batchInstrumentResolutionRequests)
                {
                    // Removing the entry makes any later response with this id be ignored. This
                    // lock is nested inside the issued-list lock, the same order used by
                    // processEnablementsReceived through this method.
                    _batchInstrumentResolutionRequests.Remove(response.RequestMessageId);
                }

                foreach (var resolutionResponseItem in response.ResponseResult.ResponseItems)
                {
                    InstrumentResolutionRequestItemKey key = new InstrumentResolutionRequestItemKey(
                        resolutionResponseItem.RequestItem.ProposedSymbol, resolutionResponseItem.RequestItem.SymbolType);
                    InstrumentResolutionRequestItem requestItem;
                    // processInstrumentResolutionResponse removes each key it handles, so a key is
                    // answered only once even when responses repeat.
                    if (!_issuedResolutionRequestList.TryGetValue(key, out requestItem))
                    {
                        // such a situation when request is absent may appear because timer callback 
                        // sends resolution request again and original response appears for the second request
                        // we don't notify second response to avoid double notifications
                        continue;
                    }

                    var resolutionErrorLevel = resolutionResponseItem.ResolutionErrorLevel;
                    var subscriptionErrorLevel = resolutionResponseItem.SubscriptionErrorLevel;
                    var item = requestItem;
                    var metadataContainer = response.ResponseResult.Metadata;
                    var rawInstrumentMetaData = response.ResponseResult.GetInstrument(resolutionResponseItem.InstrumentId);
                    // InstrumentList is present for prefix resolution. Its ids are mapped lazily
                    // to instrument metadata from this response.
                    var rawInstrumentMetaDataList = resolutionResponseItem.InstrumentList == null
                                                        ? null
                                                        : resolutionResponseItem.InstrumentList.Select(
                                                            id => response.ResponseResult.GetInstrument(id));
                    // This runs while the issued-list lock is held. The callee relies on that lock
                    // when it removes the key from _issuedResolutionRequestList.
                    processInstrumentResolutionResponse(resolutionErrorLevel, subscriptionErrorLevel, item, metadataContainer,
                        rawInstrumentMetaData, rawInstrumentMetaDataList, resolutionResponseItem.ResponseFlags, resolutionResponseItem.DialectCode);

                }
            }
        }

        /// <summary>
        /// Entry point for all resolution requests. A non-prefix request can be answered at once
        /// from the failure cache or from metadata already known locally. Any other request is
        /// merged with an identical pending one, or registered and queued for sending.
        /// </summary>
        private void enqueueInstrumentResolutionRequest(InstrumentResolutionRequestItem requestItem)
        {
            if (requestItem.ResolutionMode != InstrumentResolutionMode.ResolvePrefixInstruments)
            {
                bool processedWithException;
                InstrumentResolutionResponseEventArgs eventArgsForException;
                lock (_processedResolutionRequestWithExceptionList)
                {
                    // The lock is released before the callback is posted, so a synchronous
                    // callback cannot run while the lock is held.
                    processedWithException = _processedResolutionRequestWithExceptionList.TryGetValue(requestItem.Key, out eventArgsForException);
                }
                if (processedWithException)
                {
                    postResolutionRequestCallback(requestItem, eventArgsForException);
                    return;
                }

                var instrumentId = requestItem.SymbolIsInGatewayFormat
                                       ? _metadataAccess.GetInstrumentIdByFullGatewayName(requestItem.ProposedString)
                                       : _metadataAccess.GetInstrumentIdByProposedSymbol(requestItem.ProposedString);

                // Ids greater than zero count as a local hit. Zero or less means the symbol is not
                // known locally and must be resolved by the server.
                if (instrumentId > 0)
                {
                    var resultArgs = new InstrumentResolutionResponseEventArgs(getOrCreateInstrument(instrumentId),
                        requestItem.ProposedString);
                    postResolutionRequestCallback(requestItem, resultArgs);
                    return;
                }
            }
            lock (_issuedResolutionRequestList)
            {
                InstrumentResolutionRequestItem existingRequestItem;
                // An identical pending request already exists, so the new callback is combined
                // into its delegate. Both callers then get the single response, and no second
                // server item is queued.
                if (_issuedResolutionRequestList.TryGetValue(requestItem.Key, out existingRequestItem))
                {
                    existingRequestItem.Callback += requestItem.Callback;
                    return;
                }
                _issuedResolutionRequestList[requestItem.Key] = requestItem;
            }

            // Each outbound item asks for a metadata-update subscription in the brand's symbol
            // dialect.
            var resolutionRequestItem = new ResolutionRequestItem(requestItem.ProposedString, requestItem.SymbolType,
                requestItem.ResolutionMode, requestItem.UnderlyingPrice,
                QUAREVIA.Market.Domain.Metadata.Protocol.Enums.InstrumentSubscriptionLevel.MetadataUpdates,
                BrandInfo.SymbolsDialect);
            enqueueResolutionRequest(resolutionRequestItem);
        }

        /// <summary>
        /// Turns one response item into the result passed to its callback. The order of checks is:
        /// server error levels, dialect conversion, enablement, the option second step, and finally
        /// applying the metadata or caching the failure. It must be called with the issued-list
        /// lock held.
        /// </summary>
        private void processInstrumentResolutionResponse(InstrumentResolutionErrorLevel errorLevel,
            InstrumentSubscriptionErrorLevel subscriptionErrorLevel, InstrumentResolutionRequestItem requestItem,
            MetadataContainer metadataContainer, IInstrumentMetadata rawInstrumentMetadata, IEnumerable<IInstrumentMetadata> rawInstrumentMetadataList,
            ResolutionResponseFlags resolutionResponseFlags, byte dialectCode)
        {
            List<InstrumentResolutionResponseEventArgs> prefixBasedInstrumentsEventArgsList = null;

            string displayName = string.Empty;
            string description = string.Empty;

            // Removing the key first means a later duplicate response skips this request, whatever
            // outcome follows.
            _issuedResolutionRequestList.Remove(requestItem.Key);

            // A null result means the error levels and the raw metadata passed validation.
            var exception = validateResolutionResponse(requestItem, errorLevel, subscriptionErrorLevel, rawInstrumentMetadata);

            InstrumentMetadata instrumentMetadata = null;
            if (exception == null)
            {
                instrumentMetadata = getMetadataInCQGTFormat(requestItem.ProposedString, rawInstrumentMetadata, dialectCode, metadataContainer);
                if (instrumentMetadata == null)
                {
                    // Conversion failed even though the server reported no error, so the symbol is
                    // treated as invalid.
                    exception = InvalidSymbolException.CreateInstanceForProposedSymbol(requestItem.ProposedString);
                }
                else
                {
                    bool instrumentEnabled = checkInstrumentEnabled(instrumentMetadata);
                    if (!instrumentEnabled)
                    {
                        // The exception is set but processing continues, because a
                        // NeedsUnderlyingPrice response still takes the option path below with the
                        // enabled flag.
                        exception = NotEnabledForInstrumentException.InstrumentIsNotEnabled(instrumentMetadata.DisplayName);
                    }

                    if (errorLevel == InstrumentResolutionErrorLevel.NeedsUnderlyingPrice)
                    {
                        // Options that need an underlying price are finished by
                        // OptionResolveCommand. Nothing is posted or cached here.
                        processOptionResolutionSecondStep(requestItem, instrumentEnabled, instrumentMetadata);
                        return;
                    }

                    description = instrumentMetadata.Description;
                    displayName = instrumentMetadata.DisplayName;
                }

                // The prefix list is built whenever validation passed, even when the main
                // instrument failed conversion or enablement.
                if (rawInstrumentMetadataList != null)
                {
                    prefixBasedInstrumentsEventArgsList = getListOfPrefixBasedInstrumentsEventArgs(rawInstrumentMetadata, rawInstrumentMetadataList,
                        metadataContainer);
                }
            }

            InstrumentResolutionResponseEventArgs requestResultArgs;
            if (exception == null && instrumentMetadata != null)
            {
                // Worked example: proposed "ABC" with no underlying price and flags None stores
                // the metadata under "ABC". If the price is set, or any response flag is set, the
                // metadata is stored under the instrument's FullNameInGatewayFormat.
                var metadataKey = DoubleUtil.IsValueSet(requestItem.UnderlyingPrice) ||
                    resolutionResponseFlags != ResolutionResponseFlags.None
                                      ? instrumentMetadata.FullNameInGatewayFormat
                                      : requestItem.ProposedString;
                _metadataAccess.ApplyResolutionResponse(metadataKey, instrumentMetadata);

                var instrument = getOrCreateInstrument(instrumentMetadata.InstrumentID);
                requestResultArgs = new InstrumentResolutionResponseEventArgs(instrument, prefixBasedInstrumentsEventArgsList,
                    requestItem.ProposedString);

                if (_logger.IsDebugEnabled)
                {
                    _logger.Debug(String.Format("Instrument Resolution Request for {0} {1} succeeded with {2}.",
                        requestItem.ProposedString, requestItem.SymbolIsInGatewayFormat ? "in GW format" : "in custom format",
                        instrument.FullNameInGatewayFormat));
                }
            }
            else
            {
                requestResultArgs = new InstrumentResolutionResponseEventArgs(exception, prefixBasedInstrumentsEventArgsList,
                    requestItem.ProposedString, displayName, description);

                // Failures are cached only for non-null symbols that have no prefix list. Prefix
                // results are never replayed from the cache.
                if (requestItem.ProposedString != null && prefixBasedInstrumentsEventArgsList == null)
                {
                    lock (_processedResolutionRequestWithExceptionList)
                    {
                        _processedResolutionRequestWithExceptionList[requestItem.Key] = requestResultArgs;
                    }
                }
            }

            // Success and failure both end here, so each request handled by this method gets
            // exactly one posted result.
            postResolutionRequestCallback(requestItem, requestResultArgs);
        }

        /// <summary>
        /// Applies the metadata and runs OptionResolveCommand with the instrument when the option
        /// is enabled. Otherwise it runs the command with the bare metadata, because no instrument
        /// is created for a disabled symbol.
        /// </summary>
        private void processOptionResolutionSecondStep(
            InstrumentResolutionRequestItem requestItem, bool instrumentEnabled, InstrumentMetadata instrumentMetadata)
        {
            if (instrumentEnabled)
            {
                //We need to apply instrument metadata here because OptionResolveCommand does not do this for
                //successful responses. However, when instrument is not enabled there is no instrument to apply
                //the metadata to, so we will just store it in the ResolutionResponseEventArgs and apply metadata in OnResolutionRequestFinished().
                _metadataAccess.ApplyResolutionResponse(instrumentMetadata.FullNameInGatewayFormat, instrumentMetadata);
                var instrument = getOrCreateInstrument(instrumentMetadata.InstrumentID);
                new OptionResolveCommand(instrument, requestItem).Execute();
            }
            else
            {
                // Instrument is not enabled send response with NotEnabled exception
                new OptionResolveCommand(instrumentMetadata, requestItem).Execute();
            }
        }

        /// <summary>
        /// Converts raw metadata to the brand's dialect. A response in another dialect that has no
        /// metadata for the brand dialect is logged, but conversion is still attempted. The result
        /// may be null.
        /// </summary>
        private InstrumentMetadata getMetadataInCQGTFormat(
            string proposedSymbol, IInstrumentMetadata rawInstrumentMetadata, byte dialectCode, MetadataContainer metadataContainer)
        {
            if (dialectCode != BrandInfo.SymbolsDialect && rawInstrumentMetadata.GetDialectMetadata(BrandInfo.SymbolsDialect) == null)
            {
                 _logger.Warn(
                            String.Format(
                                "Proposed symbol {0} resolved but has no dialect-specific metadata. Requested dialect={1}, dialect of response={2}.",
                                proposedSymbol, BrandInfo.SymbolsDialect, dialectCode));
            }
            // Create metadata from loaded one
            var instrumentMetadata = MetadataTransformationUtil.ConvertToCQGTFormat(
                metadataContainer, rawInstrumentMetadata, BrandInfo.SymbolsDialect);
            if (instrumentMetadata == null && _logger.IsErrorEnabled)
            {
                _logger.Error(String.Format("Can't create metadata for symbol {0}. See MetadataTransformationUtil.", proposedSymbol));
            }
            return instrumentMetadata;
        }

        /// <summary>
        /// Builds one result per instrument for prefix resolution, with the main instrument first.
        /// It returns null when the main instrument cannot be converted, and then the caller treats
        /// the request as having no prefix list.
        /// </summary>
        private List<InstrumentResolutionResponseEventArgs> getListOfPrefixBasedInstrumentsEventArgs(
            IInstrumentMetadata rawMainInstrumentMetadata, IEnumerable<IInstrumentMetadata> rawInstrumentMetadataList, 
            MetadataContainer metadataContainer)
        {
            var mainInstrumentMetadata = MetadataTransformationUtil.ConvertToCQGTFormat(
                metadataContainer, rawMainInstrumentMetadata, BrandInfo.SymbolsDialect);
            if (mainInstrumentMetadata == null)
            {
                return null;
            }

            var eventArgsList = new List<InstrumentResolutionResponseEventArgs>();

            var mainEventArgs = createPrefixBasedInstrumentEventArgs(mainInstrumentMetadata, rawMainInstrumentMetadata);
            eventArgsList.Add(mainEventArgs);

            // The main instrument is skipped here so that it appears only once, at the head of the
            // list.
            foreach (var rawInstrumentMetadata in rawInstrumentMetadataList.Where(
                item => item.InstrumentId != mainInstrumentMetadata.InstrumentID))
            {
                var instrumentMetadata = MetadataTransformationUtil.ConvertToCQGTFormat(
                    metadataContainer, rawInstrumentMetadata, BrandInfo.SymbolsDialect);
                // The converted metadata may be null. createPrefixBasedInstrumentEventArgs then
                // produces an invalid-symbol result for that entry.
                mainEventArgs = createPrefixBasedInstrumentEventArgs(instrumentMetadata, rawInstrumentMetadata);
                eventArgsList.Add(mainEventArgs);
            }

            return eventArgsList;
        }

        /// <summary>
        /// Builds one prefix result. Instruments that convert and are enabled have their metadata
        /// applied under the gateway name and get a live instrument. Others get an exception result
        /// that carries the best available display name and description.
        /// </summary>
        private InstrumentResolutionResponseEventArgs createPrefixBasedInstrumentEventArgs(InstrumentMetadata cqgtInstrumentMetadata, 
            IInstrumentMetadata rawInstrumentMetadata)
        {
            var exception = checkInstrument(rawInstrumentMetadata.FullName, cqgtInstrumentMetadata);
            // Falls back to the raw full name when conversion failed, so every entry still has a
            // display name.
            var displayName = cqgtInstrumentMetadata != null ? cqgtInstrumentMetadata.DisplayName : rawInstrumentMetadata.FullName;
            var proposedString = getInstrumentProposedNameForPrefixBasedResolution(displayName, rawInstrumentMetadata);

            InstrumentResolutionResponseEventArgs requestResultArgs;
            if (exception == null)
            {
                _metadataAccess.ApplyResolutionResponse(cqgtInstrumentMetadata.FullNameInGatewayFormat, cqgtInstrumentMetadata);
                requestResultArgs = new InstrumentResolutionResponseEventArgs(getOrCreateInstrument(cqgtInstrumentMetadata.InstrumentID),
                    proposedString);
            }
            else
            {
                requestResultArgs = new InstrumentResolutionResponseEventArgs(exception, proposedString, displayName, 
                    cqgtInstrumentMetadata != null ? cqgtInstrumentMetadata.Description : string.Empty);
            }

            return requestResultArgs;
        }

        /// <summary>
        /// In dialect 0, for a non-option instrument with a type code, the name becomes code, dot,
        /// raw display name. For example, code "F" and display "XYZ" give "F.XYZ". In every other
        /// case the dialect-specific display name is returned unchanged.
        /// </summary>
        private string getInstrumentProposedNameForPrefixBasedResolution(string dialectSpecificDisplayName, 
            IInstrumentMetadata instrumentMetadata)
        {
            // Proposed name for prefix based instruments when using symbolology dialect should consist of CSpecCode + display name
            if (BrandInfo.SymbolsDialect == 0 && instrumentMetadata.CSpecType != CSpecType.Options &&
                !string.IsNullOrEmpty(instrumentMetadata.CSpecTypeCode))
            {
                return instrumentMetadata.CSpecTypeCode + "." + instrumentMetadata.DisplayName;
            }
            return dialectSpecificDisplayName;
        }

        /// <summary>
        /// Returns the exception for a prefix entry: invalid symbol when conversion failed, not
        /// enabled when the symbol is disabled, and null when the entry is usable.
        /// </summary>
        private InstrumentResolutionException checkInstrument(string displayName, InstrumentMetadata instrumentMetadata)
        {
            if (instrumentMetadata == null)
            {
                return InvalidSymbolException.CreateInstanceForProposedSymbol(displayName);
            }

            if (!checkInstrumentEnabled(instrumentMetadata))
            {
                return NotEnabledForInstrumentException.InstrumentIsNotEnabled(instrumentMetadata.DisplayName);
            }
            return null;
        }

        /// <summary>
        /// A symbol counts as enabled when it is enabled for real-time quotes, for trading, or for
        /// both. The check uses the gateway-format name.
        /// </summary>
        private bool checkInstrumentEnabled(InstrumentMetadata instrumentMetadata)
        {
            var gatewayFormatName = instrumentMetadata.FullNameInGatewayFormat;
            return _symbolEnablementProvider.IsSymbolEnabledForRealtimeQuotes(gatewayFormatName)
                || _symbolEnablementProvider.IsSymbolEnabledForTrading(gatewayFormatName);
        }

        /// <summary>
        /// Maps the server's error levels to an exception or null. Resolution errors are checked
        /// first. NoSessionsConfigured goes on to the subscription check, and an unknown resolution
        /// level throws ApplicationException instead of returning.
        /// </summary>
        private InstrumentResolutionException validateResolutionResponse(InstrumentResolutionRequestItem requestItem,
            InstrumentResolutionErrorLevel errorLevel, InstrumentSubscriptionErrorLevel subscriptionErrorLevel, 
            IInstrumentMetadata rawInstrumentMetadata)
        {
            switch (errorLevel)
            {
                case InstrumentResolutionErrorLevel.None:
                    break;
                case InstrumentResolutionErrorLevel.NeedsUnderlyingPrice:
                    break;
                default:
                    if (_logger.IsErrorEnabled)
                    {
                        _logger.Error(string.Format("Instrument response resolution contains error {0}.", errorLevel));
                    }
                    switch (errorLevel)
                    {
                        case InstrumentResolutionErrorLevel.UnderlyingIsNotTrading:
                            return new UnderlyingIsNotTradingException(requestItem.ProposedString);
                        case InstrumentResolutionErrorLevel.UnexpectedExceptionOccurred:
                            return new UnexpectedResolveException(requestItem.ProposedString);
                        case InstrumentResolutionErrorLevel.InvalidSymbol:
                            return InvalidSymbolException.CreateInstanceForProposedSymbol(requestItem.ProposedString);
                        case InstrumentResolutionErrorLevel.NoSessionsConfigured:
                            break;
                        default:
                            throw new ApplicationException(string.Format("ErrorLevel {0} is unknown, fell through the switch.", errorLevel));
                    }
                    break;
            }

            // Subscription levels None and InstrumentExpired count as success, provided the raw
            // metadata exists and has a gateway name. Any other level fails with
            // MetadataUpdateSubscriptionException.
            switch (subscriptionErrorLevel)
            {
                case InstrumentSubscriptionErrorLevel.None:
                case InstrumentSubscriptionErrorLevel.InstrumentExpired:
                    if (rawInstrumentMetadata == null)
                    {
                        if (_logger.IsErrorEnabled)
                        {
                            _logger.Error(string.Format("Resolution response for instrument {0} does not contain errors, but instrumest does not exist in metadata container.",
                                requestItem.ProposedString));
                        }
                        return InvalidSymbolException.CreateInstanceForProposedSymbol(requestItem.ProposedString);
                    }
                    if (String.IsNullOrEmpty(rawInstrumentMetadata.GatewayInstrumentName))
                    {
                        if (_logger.IsErrorEnabled)
                        {
                            _logger.Error(string.Format("Metadata for instrument with id {0} contains empty FullNameInGatewayFormat.",
                                rawInstrumentMetadata.InstrumentId));
                        }
                        return InvalidInstrumentMetadataException.InvalidFullNameInGatewayFormatMetadata(requestItem.ProposedString);
                    }
                    break;
                default:
                    if (_logger.IsErrorEnabled)
                    {
                        _logger.Error(string.Format("Instrument is not subscribed to metadata updates (IID={0}, Error='{1}').",
                            rawInstrumentMetadata.InstrumentId, subscriptionErrorLevel));
                    }
                    return MetadataUpdateSubscriptionException.CreateInstanceForProposedSymbol(requestItem.ProposedString);
            }

            return null;
        }

        /// <summary>
        /// Instruments come from the shared IInstrumentManager component, so every path hands out
        /// that manager's instance for an id.
        /// </summary>
        private IInstrument getOrCreateInstrument(int instrumentId)
        {
            return ComponentHome<IInstrumentManager>.GetComponent().GetOrCreateInstrument(instrumentId);
        }

        /// <summary>
        /// Replays held responses once enablement data is reported complete. The queue is copied
        /// and cleared under the lock, and the responses are replayed outside it.
        /// </summary>
        private void processEnablementsReceived()
        {
            if (_logger.IsInfoEnabled)
            {
                _logger.Info(string.Format("Queued IMS responses ({0} batch) passed for processing.",
                    _queuedBatchResolutionResponses.Count));
            }
            // Each replayed response may queue itself again if enablement data has become
            // incomplete again meanwhile; it then waits for the next enablement event.
            List<Response<BatchInstrumentResolutionResponse>> queuedResponses;
            lock (_issuedResolutionRequestList)
            {
                queuedResponses = _queuedBatchResolutionResponses.ToList();
                _queuedBatchResolutionResponses.Clear();
            }
            foreach (var queuedResponse in queuedResponses)
            {
                processBatchInstrumentResolutionResponse(queuedResponse);
            }
        }

        /// <summary>
        /// Throttling timer tick. With items waiting, it sends one batch of up to 20, arms the
        /// batch's timeout and re-arms itself with the evaluator's delay. With no items waiting, it
        /// moves on to resending timed-out requests or stopping.
        /// </summary>
        private void processBatchInstrumentResolutionRequest(object state)
        {
            bool requestQueueEmpty;
            lock (_resolutionRequestQueue)
            {
                requestQueueEmpty = _resolutionRequestQueue.Count == 0;
            }

            if (requestQueueEmpty)
            {
                processTimeoutedBatchInstrumentResolutionRequests();
                return;
            }

            // The flag is set before dequeuing, so items enqueued during this tick see a running
            // chain and do not restart the timer.
            _isOutboundResolutionRequestThrottlingTimerRunning = true;
            var requestItems = new List<ResolutionRequestItem>();
            for (var i = 0; i < MAXIMUM_SYMBOLS_PER_BATCH_RESOLUTION_REQUEST; i++)
            {
                ResolutionRequestItem requestItem;
                // The lock is taken per item, so producers can keep enqueuing while the batch is
                // being filled.
                lock (_resolutionRequestQueue)
                {
                    if (_resolutionRequestQueue.Count == 0)
                    {
                        break;
                    }
                    requestItem = _resolutionRequestQueue.Dequeue();
                }
                requestItems.Add(requestItem);
                if (_logger.IsDebugEnabled)
                {
                    _logger.Debug(String.Format("Instrument {0} added to batch resolution request.", requestItem.ProposedSymbol));
                }
            }

            var batchResolutionRequest = new BatchInstrumentResolutionRequest(requestItems);
            var request = _sessionManager.MakeRequestMessage(batchResolutionRequest);

            // The timeout is armed before the batch is recorded and sent, so even a send that
            // never gets an answer ends in the timeout handler.
            _instrumentResolutionTimeoutTimer.AddCallback(request.MessageId, batchInstrumentResolutionTimedOutRequestHandler, request,
                RESOLUTION_TIMEOUT);

            lock (_batchInstrumentResolutionRequests)
            {
                // The batch is registered before SendRequest, so a fast response finds its entry.
                _batchInstrumentResolutionRequests[request.MessageId] = batchResolutionRequest;
            }

            _imsSession.SendRequest(request);

            // The delay is taken before this request is recorded with the evaluator, then passed
            // to Change as a one-shot due time for the next tick.
            var nextDelayForTimer = _requestFrequencyEvaluator.GetDelayToNextRequest();

            _requestFrequencyEvaluator.ProcessRequestMessage(request.MessageId);
            _outboundResolutionRequestThrottlingTimer.Change(nextDelayForTimer, Timeout.Infinite);
        }

        /// <summary>
        /// Resends the timed-out request with the lowest MessageId, one per tick, and keeps the
        /// timer chain going. When nothing is left, it stops the chain.
        /// </summary>
        private void processTimeoutedBatchInstrumentResolutionRequests()
        {
            lock (_timeoutedResolutionRequestQueue)
            {
                if (_timeoutedResolutionRequestQueue.Count > 0)
                {
                    var pair = _timeoutedResolutionRequestQueue.First();
                    var request = pair.Value;
                    _timeoutedResolutionRequestQueue.Remove(pair.Key);

                    if (_logger.IsDebugEnabled)
                    {
                        _logger.Debug(String.Format("Timeouted resolution request (MessageId={0}) resending.", request.MessageId));
                    }

                    _instrumentResolutionTimeoutTimer.AddCallback(request.MessageId, batchInstrumentResolutionTimedOutRequestHandler, request,
                        RESOLUTION_TIMEOUT);

                    // The same request object is sent again, so its MessageId is unchanged and the
                    // response is matched to the original batch entry.
                    _imsSession.SendRequest(request);

                    _outboundResolutionRequestThrottlingTimer.Change(_requestFrequencyEvaluator.GetDelayToNextRequest(), Timeout.Infinite);
                    return;
                }
            }
            // Nothing is left to send, so the timer stops. The next enqueue or timeout starts it
            // again; a request enqueued since the check above saw the timer still running, so it
            // is started here for that one.
            lock (_resolutionRequestQueue)
            {
                // The flag is cleared and the queue checked under the queue lock, which
                // enqueueResolutionRequest also holds while it tests the flag. A request enqueued
                // between the two steps is therefore never left without a timer.
                _isOutboundResolutionRequestThrottlingTimerRunning = false;
                if (_resolutionRequestQueue.Count > 0)
                {
                    startProcessOutboundResolutionRequestTimer();
                }
            }
        }

        /// <summary>
        /// Queues one item. Only the item that makes the queue non-empty while the chain is idle
        /// starts the timer. Later items are picked up by the running chain.
        /// </summary>
        private void enqueueResolutionRequest(ResolutionRequestItem requestItem)
        {
            lock (_resolutionRequestQueue)
            {
                _resolutionRequestQueue.Enqueue(requestItem);
                if (_resolutionRequestQueue.Count == 1 &&
                    !_isOutboundResolutionRequestThrottlingTimerRunning) //Must be the last line
                {
                    startProcessOutboundResolutionRequestTimer();
                }
            }
        }

        /// <summary>
        /// Arms the timer for one tick after the short start delay. The period stays infinite.
        /// </summary>
        private void startProcessOutboundResolutionRequestTimer()
        {
            _outboundResolutionRequestThrottlingTimer.Change(OUTBOUND_RESOLUTION_REQUEST_THROTTLING_TIMER_IMMEDIATELY_START_DELAY, Timeout.Infinite);
        }

        private void processBatchInstrumentResolutionResponseMessage(ISerializable message)
        {
            var response = (Response<BatchInstrumentResolutionResponse>)message;
            processBatchInstrumentResolutionResponse(response);
        }

        /// <summary>
        /// Runs the callback on the synchronizer context through Post when the caller is on another
        /// thread, and synchronously otherwise. When posted, the callback runs after this method
        /// has returned.
        /// </summary>
        private static void postResolutionRequestCallback(InstrumentResolutionRequestItem requestItem, InstrumentResolutionResponseEventArgs args)
        {
            if (Synchronizer.InvokeRequired())
            {
                Synchronizer.Context.Post(a => requestItem.Callback.Invoke(args), null);
            }
            else
            {
                requestItem.Callback.Invoke(args);
            }
        }

        /// <summary>
        /// Applies pushed instrument metadata one entry at a time. Entries that have no gateway
        /// name or fail conversion are logged and skipped, and an InstrumentResolutionException
        /// from applying one entry does not stop the rest.
        /// </summary>
        private void processImsMetadataUpdateInstrument(ISerializable message)
        {
            var metadataUpdate = (MetadataUpdate<MetadataContainer>)message;
            var instrumentsMetadata = metadataUpdate.NewMetadata.Instruments.Values;
            var commoditiesMetadata = metadataUpdate.NewMetadata.Commodities.Values;
            _logger.Info(String.Format("ApplyMetadataUpdate - received instruments: {0}, commodities: {1}", instrumentsMetadata.Count, commoditiesMetadata.Count));
            foreach (var rawInstrumentMetadata in instrumentsMetadata)
            {
                if (String.IsNullOrEmpty(rawInstrumentMetadata.GatewayInstrumentName))
                {
                    _logger.Error(String.Format("ApplyMetadataUpdate - Can't create InstrumentMetadata (bad GatewayInstrumentName) for: {0}", rawInstrumentMetadata));
                    continue;
                }
                var instrumentMetadata = MetadataTransformationUtil.ConvertToCQGTFormat(metadataUpdate.NewMetadata, rawInstrumentMetadata, BrandInfo.SymbolsDialect);
                if (instrumentMetadata == null)
                {
                    _logger.Error(String.Format("ApplyMetadataUpdate - Can't create InstrumentMetadata for: {0}", rawInstrumentMetadata));
                    continue;
                }
                try
                {
                    _metadataAccess.ApplyMetadataUpdate(instrumentMetadata);
                }
                catch (InstrumentResolutionException e)
                {
                    _logger.Error(e.Message);
                }
            }
            // Commodity metadata is applied only when the update carried no instruments.
            if (instrumentsMetadata.Count> 0)
            {
                return;
            }
            foreach (var metadata in commoditiesMetadata)
            {
                try
                {
                    _metadataAccess.ApplyMetadataUpdate(metadata);
                }
                catch (InstrumentResolutionException e)
                {
                    _logger.Error(e.Message);
                }
            }
        }

        private static void processImsMetadataUpdateSession(ISerializable message)
        {
        }

        public void Start()
        {
            subscribeHandlers();
        }

        /// <summary>
        /// Unregisters the handlers first, then empties every pending collection under its own
        /// lock. Requests that have not been answered are dropped without any callback.
        /// </summary>
        public void Stop()
        {
            unsubscribeHandlers();

            _subscriptionProcessor.Stop();
            // Pending timeouts are cancelled, so no timeout handler fires for the dropped
            // requests.
            _instrumentResolutionTimeoutTimer.Clear();

            _requestFrequencyEvaluator.ClearRequestList();

            lock (_resolutionRequestQueue)
            {
                _resolutionRequestQueue.Clear();
            }
            lock (_issuedResolutionRequestList)
            {
                _resolutionRequestTimeoutHashSet.Clear();
                _issuedResolutionRequestList.Clear();
            }
            lock (_timeoutedResolutionRequestQueue)
            {
                _timeoutedResolutionRequestQueue.Clear();
            }
            lock (_batchInstrumentResolutionRequests)
            {
                _batchInstrumentResolutionRequests.Clear();
            }
            lock (_processedResolutionRequestWithExceptionList)
            {
                _processedResolutionRequestWithExceptionList.Clear();
            }
        }
    }
}
