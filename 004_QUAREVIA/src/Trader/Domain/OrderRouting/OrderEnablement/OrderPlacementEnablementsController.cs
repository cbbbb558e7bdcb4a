/*
 * Holds order-placement enablements keyed by FCM id, filled either in chunks from the gateway or
 * from a local text cache, and writes them back to that cache. RequestEnablements records the
 * expected FCMs and registers a key for each. InitializeFromCache loads the cache and notes in
 * GeneratedFcms the expected FCMs it had no entry for. Gateway chunks go into the set and are also
 * tabulated into DataForCache. SaveCache adds stub rows to that text before storing it.
 * AmendAndDumpToCache merges enablements for one FCM and rewrites the whole cache from memory.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

using Microsoft.Practices.ObjectBuilder2;

using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Configuration;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enablements;
using QUAREVIA.Trader.Domain.OrderRouting.Account;

namespace QUAREVIA.Trader.Domain.OrderRouting.OrderEnablement
{
    internal sealed class OrderPlacementEnablementsController : EnablementsControllerBase
    {
        public void RequestEnablements(IEnumerable<int> fcms)
        {
            // ToList enumerates the argument once and keeps a fixed list, which
            // InitializeFromCache later enumerates; it must be set before that runs.
            _expectedFcms = fcms.ToList();
            this.RequestEnablementsBase();
            // Every expected FCM gets a key even if no enablement ever arrives for it.
            foreach (var fcmId in _expectedFcms)
                _enablements.AddKey(fcmId);
        }

        public InstrumentEnablementsSet Enablements
        {
            get { return _enablements; }
        }

        public HashSet<int> GeneratedFcms
        {
            get { return _generatedFcms; }
        }

        protected override void OnClearData()
        {
            _enablements.Clear();
        }

        protected override C2SQueryMessage CreateQuery()
        {
            // Requests every FCM used by the listed accounts. Distinct drops repeats, so accounts
            // on FCMs 3, 3 and 5 give the ids "3" and "5", formatted with the invariant culture.
            var fcmIdList = ComponentHome<IAccountManager>
                .GetComponent()
                .GetAccountList()
                .Select(account => account.FcmId.ToString(CultureInfo.InvariantCulture))
                .Distinct()
                .ToArray();
            return new OrderEnablementsQuery(fcmIdList);
        }

        protected override bool ProcessEnablementsFromGateway(S2CQueryResponse queryResponseMessage)
        {
            var enablementsResponse = new OrderEnablementsResponse(queryResponseMessage.DList);
            var enablementsFromGateway = enablementsResponse.GetData();
            // The same chunk is appended as tabulated text to DataForCache, so the cache text
            // builds up alongside the in-memory set.
            enablementsResponse.ToTabulatedData(DataForCache);
            enablementsFromGateway.ForEach(e =>
            {
                _enablements.AddOrUpdate(e);
            });
            // The result is whether this chunk was the last one of the response.
            return queryResponseMessage.IsLastChunk();
        }

        protected override bool InitializeFromCache()
        {
            var result = readFromCache();
            // Runs even when the cache read failed, so any expected FCM not yet in the set is then
            // recorded as generated.
            foreach (var fcm in _expectedFcms.Where(fcmId => !_enablements.Contains(fcmId)))
                _generatedFcms.Add(fcm);
            return result;
        }

        private bool readFromCache()
        {
            // A cache stored under an invalid version is ignored, and false reports that nothing
            // was loaded.
            if (!OrderPlacementEnablements.IsStoredEnablementsHasValidVersion())
                return false;
            string cachedEnablements = OrderPlacementEnablements.ReadOrderEnablementsFromCache();
            if (string.IsNullOrEmpty(cachedEnablements))
            {
                ComponentHome<ILogger>.GetComponent()
                    .Error("Cannot read Order Enablements from cache.");
                return false;
            }
            var response = OrderEnablementsResponse.FromTabulatedData(cachedEnablements);
            var enablements = response.GetData();
            enablements.ForEach(e =>
            {
                // A stub row only marks an FCM that had no enablements, so it restores the key
                // without adding an enablement.
                if (e.IsStub)
                {
                    _enablements.AddKey(e.FcmId);
                    return;
                }
                _enablements.AddOrUpdate(e);
            });
            return true;
        }

        protected override void SaveCache()
        {
            // Appends one stub row per FCM in EmptyNodes to the gateway data already in
            // DataForCache, so those FCMs are restored on the next cache read.
            OrderEnablementsResponse.ToTabulatedData(_enablements.EmptyNodes
                .Select(fcmId => InstrumentEnablement.GetStubForFcm(fcmId)), DataForCache);
            OrderPlacementEnablements.SaveOrderEnablementsIntoCache(DataForCache.ToString());
        }

        public void AmendAndDumpToCache(int fcmId, List<InstrumentEnablement> enablementsToAmend)
        {
            // The key is added first, so the FCM stays present even when the list to amend is
            // empty.
            _enablements.AddKey(fcmId);

            enablementsToAmend.ForEach(_enablements.AddOrUpdate);

            // Without a configured local configurator, the amendment stays in memory only.
            if (!ComponentHome<ILocalConfigurator>.IsComponentConfigured())
                return;

            var takenSymbols = new StringBuilder();
            // Unlike SaveCache, the text is rebuilt from the full in-memory set rather than from
            // DataForCache.
            OrderEnablementsResponse.ToTabulatedData(_enablements.Values, takenSymbols);
            OrderEnablementsResponse.ToTabulatedData(_enablements.EmptyNodes
                .Select(id => InstrumentEnablement.GetStubForFcm(id)), takenSymbols);

            OrderPlacementEnablements.SaveOrderEnablementsIntoCache(takenSymbols.ToString());
        }

        private readonly InstrumentEnablementsSet _enablements = InstrumentEnablementsSet.CreateInstrumentEnablementsSetByFcmId();
        private readonly HashSet<int> _generatedFcms = new HashSet<int>();
        private List<int> _expectedFcms;
    }
}
