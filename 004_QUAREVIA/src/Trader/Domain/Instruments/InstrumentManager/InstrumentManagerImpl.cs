/*
 * Keeps the set of instrument objects keyed by instrument ID. Each instrument is created on demand
 * from metadata and registered with the instrument parser so it can be found by contract number.
 * Lookups go through findInstrument, which falls back to matching by gateway full name when the ID
 * is not in the collection. After Start, security buffer messages are routed to each instrument's
 * quote receiver, and resubscribe requests and IMS relogons fan out to every held instrument.
 * Metadata changes reach the instrument with the matching ID, and Stop removes the same four
 * handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.DataServer;
using QUAREVIA.Trader.DataAccess.IMS;
using QUAREVIA.Trader.Domain.Instruments.Data;
using QUAREVIA.Trader.Domain.Instruments.Data.Metadata;
using QUAREVIA.Trader.Domain.Instruments.Subscription;
using Microsoft.Practices.Unity;

namespace QUAREVIA.Trader.Domain.Instruments.InstrumentManager
{
    internal sealed class InstrumentManagerImpl : IInstrumentManager, IRunnableComponent
    {
        /// <summary>
        /// Holds every instrument created so far. Its SyncRoot serializes creation inside
        /// GetOrCreateInstrument.
        /// </summary>
        private readonly InstrumentsCollection _instrumentsCollection;
        private readonly ILogger _logger;
        private readonly IMetadataAccess _metadataAccess;
        private readonly ISubscriptionManager _subscriptionManager;
        private readonly IDataServerSession _dataServerSession;
        private readonly IImsSession _imsSession;
        private readonly IInstrumentParser _instrumentParser;

        /// <summary>
        /// Unity resolves each named dependency. Any null is rejected before a field is assigned,
        /// so construction either completes fully or throws.
        /// </summary>
        [InjectionConstructor]
        public InstrumentManagerImpl(
            [Dependency("Logger")] ILogger logger,
            [Dependency("MetadataAccess")] IMetadataAccess metadataAccess,
            [Dependency("SubscriptionManager")] ISubscriptionManager subscriptionManager,
            [Dependency("DataServerSession")] IDataServerSession dataServerSession,
            [Dependency("ImsSession")] IImsSession imsSession,
            [Dependency("InstrumentParser")] IInstrumentParser instrumentParser)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(logger, "logger");
            QUAREVIAUtils.VerifyArgumentNotNull(metadataAccess, "metadataAccess");
            QUAREVIAUtils.VerifyArgumentNotNull(subscriptionManager, "subscriptionManager");
            QUAREVIAUtils.VerifyArgumentNotNull(dataServerSession, "dataServerSession");
            QUAREVIAUtils.VerifyArgumentNotNull(imsSession, "imsSession");
            QUAREVIAUtils.VerifyArgumentNotNull(instrumentParser, "instrumentParser");

            _logger = logger;
            _metadataAccess = metadataAccess;
            _subscriptionManager = subscriptionManager;
            _dataServerSession = dataServerSession;
            _imsSession = imsSession;
            _instrumentParser = instrumentParser;

            _instrumentsCollection = new InstrumentsCollection();
        }

        private void processDataServerSessionSecBufMessage(
            object sender,
            QUAREVIA.Trader.DataAccess.SessionManager.Session.ClientResponseEventArgs<LinkedList<object>> e)
        {
            // A failed or empty batch is dropped as a whole, without logging.
            if (e.Exception != null || null == e.Data)
            {
                return;
            }

            foreach (var securityBufferedData in e.Data)
            {
                // Items no wrapper recognizes, or that name an instrument this manager cannot
                // find, are skipped one by one so the remaining items are still applied.
                var wrapper = SecBufMessageWrapper.GetWrapperFor(securityBufferedData);
                if (null == wrapper)
                {
                    continue;
                }

                var instrument = findInstrument(wrapper.InstrumentId);
                if (null == instrument)
                {
                    continue;
                }

                wrapper.ApplyToInstrument(instrument.QuoteReceiver);
            }
        }

        /// <summary>
        /// Order matters here. The metadata cache is cleared first, so that pending resolution
        /// requests and each held instrument's re-resolution by full gateway name do not read the
        /// cleared cached entries.
        /// </summary>
        private void processImsRelogon()
        {
            _metadataAccess.ClearMetadataCache();
            _subscriptionManager.ReprocessResolutionRequests();
            foreach (Instrument instrument in _instrumentsCollection.Values)
            {
                instrument.ReresolveInstrumentByFullGatewayName();
            }
        }

        /// <summary>
        /// Requires metadata for the ID; without it, the error is logged and
        /// NoMetadataForInstrumentIDException is thrown, so GetOrCreateInstrument adds nothing.
        /// Otherwise the metadata's InstrumentType chooses the concrete class.
        /// </summary>
        private Instrument createInstrumentBase(int instrumentId)
        {
            var data = _metadataAccess.GetInstrumentMetadataByInstrumentId(instrumentId);
            if (null == data)
            {
                NoMetadataForInstrumentIDException exception =
                    NoMetadataForInstrumentIDException.NoMetadataForInstrument(
                    instrumentId.ToString());
                _logger.Error(exception.Message);
                throw exception;
            }

            switch (data.InstrumentType)
            {
                case InstrumentType.FixedIncome:
                    return new FixedIncomeInstrument(data);

                case InstrumentType.Cash:
                    return new CashSpotInstrument(data);

                case InstrumentType.Future:
                    return new FutureInstrument(data);

                // Put and Call both map to OptionInstrument.
                case InstrumentType.Put:
                case InstrumentType.Call:
                    return new OptionInstrument(data);

                case InstrumentType.Forward:
                case InstrumentType.ForeignExchange:
                    return new TradableInstrument(data);

                // Any other type still yields an UnknownInstrument instead of failing. A warning
                // is logged only when warn logging is enabled.
                default:
                    var instrument = new UnknownInstrument(data);
                    if (_logger.IsWarnEnabled)
                    {
                        _logger.Warn(string.Format(
                            "Unknown instrument {0} of type {1}",
                            data.FullNameInGatewayFormat,
                            data.InstrumentType));
                    }
                    return instrument;
            }
        }

        public IEnumerable<IInstrument> GetAllInstruments()
        {
            return _instrumentsCollection.GetAllInstruments().Select(
                instrument => instrument as IInstrument);
        }

        /// <summary>
        /// Scans all held instruments and returns the first whose gateway full name exactly equals
        /// the argument, or null when none does.
        /// </summary>
        public IInstrument GetResolvedByFullNameInstrument(string fullName)
        {
            return _instrumentsCollection.GetAllInstruments().FirstOrDefault(
                instrument => instrument != null && instrument.FullNameInGatewayFormat == fullName);
        }

        public IInstrument GetOrCreateInstrument(int instrumentId)
        {
            // Lookup, creation, insertion into the collection and parser registration all run
            // under one lock, so two GetOrCreateInstrument calls for the same new ID produce a
            // single instrument.
            lock (_instrumentsCollection.SyncRoot)
            {
                var instrument = findInstrument(instrumentId);
                if (null == instrument)
                {
                    if (_logger.IsDebugEnabled)
                    {
                        _logger.Debug("Creating an instrument for Instrument ID " + instrumentId);
                    }

                    instrument = createInstrumentBase(instrumentId);
                    _instrumentsCollection.AddInstrument(instrument);
                    // Registering with the parser is what lets GetInstrumentByContractNumber find
                    // this instrument later.
                    _instrumentParser.AddInstrumentData(new InstrumentParseData(instrument));
                }

                return instrument;
            }
        }

        /// <summary>
        /// Never creates an instrument. Returns null when neither the ID nor the metadata's full
        /// name matches a held instrument.
        /// </summary>
        public IInstrument GetInstrument(int instrumentId)
        {
            return findInstrument(instrumentId);
        }

        /// <summary>
        /// A two-step lookup: the parser maps the contract number to an instrument ID, which is
        /// then looked up directly in the collection, without findInstrument's full-name fallback.
        /// </summary>
        public IInstrument GetInstrumentByContractNumber(uint contractNumber)
        {
            var instrumentParseData =
                _instrumentParser.GetInstrumentByContractNumber(contractNumber);
            if (instrumentParseData != null)
            {
                return _instrumentsCollection.GetInstrumentByInstrumentID(
                    instrumentParseData.InstrumentId);
            }

            return null;
        }

        /// <summary>
        /// For example, if ID 42 is not in the collection but the metadata for 42 names a gateway
        /// full name that a held instrument has, that instrument is returned and passed to
        /// AddInstrument again.
        /// </summary>
        private IInstrumentInternal findInstrument(int instrumentId)
        {
            var instrument = _instrumentsCollection.GetInstrumentByInstrumentID(instrumentId);
            if (instrument == null)
            {
                var metadata = _metadataAccess.GetInstrumentMetadataByInstrumentId(instrumentId);
                if (metadata != null)
                {
                    instrument = _instrumentsCollection.GetInstrumentByFullName(
                        metadata.FullNameInGatewayFormat);
                    if (instrument != null)
                    {
                        _instrumentsCollection.AddInstrument(instrument);
                    }
                }
            }

            return instrument;
        }

        /// <summary>
        /// Every held instrument resubscribes, not only the ones the event concerns.
        /// </summary>
        private void processNeedResubscribe(object sender, EventArgs e)
        {
            foreach (Instrument instrument in _instrumentsCollection.Values)
            {
                instrument.Resubscribe();
            }
        }

        /// <summary>
        /// Only an instrument already held under this exact ID is updated; metadata for any other
        /// ID is ignored, with no full-name fallback.
        /// </summary>
        private void processMetadataChanged(InstrumentMetadata instrumentMetadata)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(instrumentMetadata, "instrumentMetadata");

            var instrument = _instrumentsCollection.GetInstrumentByInstrumentID(
                instrumentMetadata.InstrumentID);
            if (null != instrument)
            {
                instrument.ProcessMetadataChanged(instrumentMetadata);
            }
        }

        #region IRunnableComponent Members

        /// <summary>
        /// Each call adds another set of handlers, so Start and Stop must be called in pairs. Until
        /// Start runs, no session or metadata event reaches the instruments.
        /// </summary>
        public void Start()
        {
            _dataServerSession.SecBufMessage += processDataServerSessionSecBufMessage;
            _dataServerSession.NeedResubscribe += processNeedResubscribe;
            _imsSession.Relogon += processImsRelogon;
            _metadataAccess.MetadataChanged += processMetadataChanged;
        }

        public void Stop()
        {
            _metadataAccess.MetadataChanged -= processMetadataChanged;
            _dataServerSession.SecBufMessage -= processDataServerSessionSecBufMessage;
            _dataServerSession.NeedResubscribe -= processNeedResubscribe;
            _imsSession.Relogon -= processImsRelogon;
        }

        #endregion
    }
}
