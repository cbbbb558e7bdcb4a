/*
 * Keeps the price scale of each symbol that the market-data enablements allow, in a
 * symbol-to-scale map. The map is filled from gateway chunks or from a cached copy stored under
 * the session's user name. Each chunk also appends its tabulated form to the base's cache buffer,
 * which the base saves after the last chunk. Lookups try the base symbol first and then the
 * alternative name.
 */
using System.Collections.Generic;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.Configuration;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enablements;
using QUAREVIA.Trader.DataAccess.SessionManager;

namespace QUAREVIA.Trader.Domain.OrderRouting.OrderEnablement
{
    internal sealed class MarketDataEnablementsController : EnablementsControllerBase
    {
        /// <summary>
        /// Returned by GetPriceScale when no scale is known for a symbol.
        /// </summary>
        public const int INVALID_PRICE_SCALE = int.MinValue;

        public void RequestEnablements()
        {
            RequestEnablementsBase();
        }

        public int GetPriceScale(string symbol)
        {
            // An empty map means nothing has been loaded, so no scale can be given.
            if (_symbolPriceScales.Count == 0)
            {
                return INVALID_PRICE_SCALE;
            }

            int priceScale;
            if (!_symbolPriceScales.TryGetValue(RequestedSymbolsCache.GetBaseSymbol(symbol), out priceScale)
                && !_symbolPriceScales.TryGetValue(RequestedSymbolsCache.GetAlternativeName(symbol), out priceScale))
            {
                return INVALID_PRICE_SCALE;
            }

            return priceScale;
        }

        public bool IsSymbolEnabledForRealtimeQuotes(string symbol)
        {
            // With no symbols loaded, a symbol counts as enabled only when the status is
            // Generated, meaning neither gateway nor cache data was obtained.
            if (_symbolPriceScales.Count == 0)
            {
                return Status == EnablementsManagerStatus.Generated;
            }

            return _symbolPriceScales.ContainsKey(RequestedSymbolsCache.GetBaseSymbol(symbol))
                || _symbolPriceScales.ContainsKey(RequestedSymbolsCache.GetAlternativeName(symbol));
        }

        public IEnumerable<string> Symbols
        {
            get
            {
                return _symbolPriceScales.Keys;
            }
        }

        protected override void OnClearData()
        {
            _symbolPriceScales.Clear();
        }

        protected override C2SQueryMessage CreateQuery()
        {
            return new MarketDataQuery();
        }

        protected override bool ProcessEnablementsFromGateway(S2CQueryResponse queryResponseMessage)
        {
            fillPriceScalesAndDataForCache(new MarketDataResponse(queryResponseMessage.DList));

            // Returning true tells the base this was the last chunk, which triggers the status
            // change and the cache save.
            return queryResponseMessage.IsLastChunk();
        }

        protected override bool InitializeFromCache()
        {
            // Without a configured local configurator there is no cache, so the base falls back to
            // Generated.
            if (!ComponentHome<ILocalConfigurator>.IsComponentConfigured())
            {
                return false;
            }

            string cachedData = ComponentHome<ILocalConfigurator>.GetComponent().Load(StorageType.CachedEnablements,
                ComponentHome<ISessionManager>.GetComponent().UserName) as string;

            if (cachedData != null)
            {
                // Loading from the cache also refills the cache buffer, so a later save writes the
                // same data back.
                fillPriceScalesAndDataForCache(new MarketDataResponse(cachedData));
                return true;
            }

            return false;
        }

        protected override void SaveCache()
        {
            if (ComponentHome<ILocalConfigurator>.IsComponentConfigured())
            {
                ComponentHome<ILocalConfigurator>.GetComponent().Save(StorageType.CachedEnablements,
                    ComponentHome<ISessionManager>.GetComponent().UserName, DataForCache.ToString());
                ComponentHome<ILocalConfigurator>.GetComponent().ClearCachedData(StorageType.CachedEnablements);
            }
        }

        private void fillPriceScalesAndDataForCache(MarketDataResponse marketDataResponse)
        {
            // Every chunk is applied to the same map, so scales accumulate across chunks until
            // OnClearData empties it.
            marketDataResponse.ApplyPriceScales(_symbolPriceScales);
            marketDataResponse.ToTabulatedData(DataForCache);
        }

        /// <summary>
        /// Keys are the names the enablement data carries, and lookups try both the base symbol and
        /// the alternative name against them.
        /// </summary>
        private readonly Dictionary<string, int> _symbolPriceScales = new Dictionary<string, int>();
    }
}
