/*
 * Loads one kind of enablement data from the gateway and falls back to a local cache when the
 * response is broken. RequestEnablementsBase clears old data, sends the subclass's query and
 * remembers its message id. The reply handler ignores replies with another id, moves the status to
 * Loading on the first chunk and passes every chunk to the subclass. After the last chunk it marks
 * the data as loaded and saves the cache. Subclasses fill DataForCache while processing chunks,
 * and the base empties it after each save.
 */
using System;
using System.Text;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.DataAccess.Configuration;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;

namespace QUAREVIA.Trader.Domain.OrderRouting.OrderEnablement
{
    internal abstract class EnablementsControllerBase
    {
        public event Action EnablementsReceived;
        public event Action EnablementsChunkReceived;

        /// <summary>
        /// Generated counts as completed too: it is the state left when no cache could be read.
        /// </summary>
        public bool IsCompleted
        {
            get
            {
                return _status == EnablementsManagerStatus.LoadedFromGateway
                    || _status == EnablementsManagerStatus.LoadedFromCache
                    || _status == EnablementsManagerStatus.Generated;
            }
        }

        public EnablementsManagerStatus Status
        {
            get
            {
                return _status;
            }

            // EnablementsReceived fires only when the status actually changes into a completed
            // state, so setting the same value again raises nothing.
            protected set
            {
                if (_status == value)
                {
                    return;
                }
                _status = value;

                if (IsCompleted && EnablementsReceived != null)
                {
                    EnablementsReceived();
                }
            }
        }

        protected void RequestEnablementsBase()
        {
            clearData();

            var query = CreateQuery();
            _queryMessageId = query.MessageId;

            // Assigns the field directly, so starting a new request raises no event.
            _status = EnablementsManagerStatus.NotLoaded;
            // Replies arrive in enablementsReceivedFromGateway, where the id stored above decides
            // which ones are accepted.
            ComponentHome<IGatewaySession>.GetComponent().Query(query, enablementsReceivedFromGateway);
        }

        public void Reset()
        {
            // NotLoaded is not a completed state, so resetting never raises EnablementsReceived.
            Status = EnablementsManagerStatus.NotLoaded;
            clearData();
        }

        public void RestoreFromCache()
        {
            ComponentHome<ILogger>.GetComponent().Warn(GetType().Name + ": Restoring data from cache.");
            clearData();
            // When the cache cannot be read the status becomes Generated, which is still
            // completed, so listeners are notified either way.
            Status = InitializeFromCache() ? EnablementsManagerStatus.LoadedFromCache : EnablementsManagerStatus.Generated;
        }

        protected StringBuilder DataForCache
        {
            get
            {
                return _dataForCache;
            }
        }

        protected abstract bool InitializeFromCache();

        protected abstract C2SQueryMessage CreateQuery();

        protected abstract bool ProcessEnablementsFromGateway(S2CQueryResponse queryResponseMessage);

        protected abstract void SaveCache();

        protected abstract void OnClearData();

        private void enablementsReceivedFromGateway(S2CQueryResponse queryResponseMessage)
        {
            // Testing flags can make a controller type drop its initial reply entirely, leaving
            // the status unchanged.
            if ((EnablementsRequestTestingParameters.IgnoreInitialAllowedInstrumentEnablements && GetType() == typeof(AllowedInstrumentEnablementsController))
                || (EnablementsRequestTestingParameters.IgnoreInitialOrderPlacementEnablements && GetType() == typeof(OrderPlacementEnablementsController))
                || (EnablementsRequestTestingParameters.IgnoreInitialMarketDataEnablements && GetType() == typeof(MarketDataEnablementsController)))
            {
                return;
            }
            
            // Replies to any other query are ignored.
            if (queryResponseMessage.MessageId != _queryMessageId)
            {
                return;
            }

            // Testing flags can also make a controller type treat the reply as broken.
            var fakeBroken = (EnablementsRequestTestingParameters.BrokenInitialAllowedInstrumentEnablements && GetType() == typeof(AllowedInstrumentEnablementsController))
                || (EnablementsRequestTestingParameters.BrokenInitialOrderPlacementEnablements && GetType() == typeof(OrderPlacementEnablementsController))
                || (EnablementsRequestTestingParameters.BrokenInitialMarketDataEnablements && GetType() == typeof(MarketDataEnablementsController));
            
            // A broken reply discards any partial data and loads the cached copy instead.
            if (queryResponseMessage.IsQueryManagerBroken || fakeBroken)
            {
                ComponentHome<ILogger>.GetComponent().Error(GetType().Name + ": Received data with error - QueryManagerBroken.");
                RestoreFromCache();
                return;                
            }

            if (Status == EnablementsManagerStatus.NotLoaded)
            {
                Status = EnablementsManagerStatus.Loading;
            }

            if (EnablementsChunkReceived != null)
            {
                EnablementsChunkReceived();
            }

            bool isLastChunk = ProcessEnablementsFromGateway(queryResponseMessage);

            if (isLastChunk)
            {
                if (_status == EnablementsManagerStatus.Loading)
                {
                    Status = EnablementsManagerStatus.LoadedFromGateway;
                    // After this the stored id is empty, so a reply carrying the finished query's
                    // id no longer matches.
                    _queryMessageId = Guid.Empty;
                }

                // The cache is written after every last chunk, even when the status was not
                // Loading. The buffer is then emptied so the next load starts fresh.
                SaveCache();
                _dataForCache = new StringBuilder();
            }
        }

        /// <summary>
        /// Clears the base's query id and cache buffer as well as the subclass's own data.
        /// </summary>
        private void clearData()
        {
            _queryMessageId = Guid.Empty;
            _dataForCache = new StringBuilder();
            OnClearData();
        }

        private EnablementsManagerStatus _status;
        private Guid _queryMessageId;
        private StringBuilder _dataForCache = new StringBuilder();
    }
}
