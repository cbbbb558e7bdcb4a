/*
 * Gathers the fill records that a gateway query returns for one account or for all accounts, and
 * hands them to a callback once as a list of trades. A static request method builds the query
 * message and creates an instance, and the constructor sends that query to the gateway session.
 * Responses pass through an AsyncDataListParser into processGatewayResponse, which appends the
 * trades to a shared list. processQueryComplete then passes that list to the callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using QUAREVIA.Trader.Core;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Exceptions;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.Accounts;
using QUAREVIA.Trader.Domain.OrderRouting.Utility;

namespace QUAREVIA.Trader.Domain.OrderRouting.Account
{
    #pragma warning disable 1591
    internal sealed class TradeCollection
    {

        /// <summary>
        /// The list and callback are set before the parser exists and before the query is sent, so
        /// the handlers already find them in place when the first response arrives.
        /// </summary>
        private TradeCollection(IEnumerable<int> accounts,
                                           C2SQueryMessage queryMessage,
                                           IOrderRoutingSettings orderRoutingSettings,
                                           IFrameworkLifecycle frameworkLifecycle,
                                           ILogger logger,
                                           Action<List<TradeMatching.ITrade>> callback)
        {
            _orderRoutingSettings = orderRoutingSettings;
            _callback = callback;
            _data = new List<TradeMatching.ITrade>();

            _queryHelper = new AsyncDataListParser("getcurrentdayfills",
                                                   accounts,
                                                   processGatewayResponse,
                                                   processQueryComplete,
                                                   frameworkLifecycle,
                                                   logger);

            // Neither request method keeps the instance; after this call it is reachable through
            // the parser delegates handed to the query.
            ComponentHome<IGatewaySession>.GetComponent().Query(queryMessage, _queryHelper.OnServerResponse);
        }

        /// <summary>
        /// The accountId, isComplete and isFirst arguments are ignored. Each chunk's trades are
        /// appended in arrival order to the one list, and each trade is wrapped with the shared
        /// settings.
        /// </summary>
        private void processGatewayResponse(int accountId, DataAccess.Gateway.Protocol.ParsedGatewayDataList dList, bool isComplete, bool isFirst)
        {
            var response = new FillsSinceLastStatementResponse(dList);
            var tradeDataCollection = response.GetData();
            foreach(var tradeData in tradeDataCollection)
                _data.Add(new TradeMatching.TradeImpl(tradeData, _orderRoutingSettings));
        }

        /// <summary>
        /// The callback receives the accumulated list itself, not a copy, so it gets the same
        /// instance this object filled.
        /// </summary>
        private void processQueryComplete()
        {
            _callback(_data);
        }

        internal static void RequestForAccount(int accountId, IOrderRoutingSettings settings, IFrameworkLifecycle lifecycle, ILogger logger, Action<List<TradeMatching.ITrade>> callback)
        {
            // Example: accountId 7 gives accounts {7}, and that array is used both for the query
            // message and for the parser.
            var accounts = new[] {accountId};
            var msg = FillsSinceLastStatementQuery.CreateQueryForAccounts(accounts);
            new TradeCollection(accounts, msg, settings, 
                                lifecycle, logger, callback);
        }

        internal static void RequestForAllAccounts(int[] accounts, IOrderRoutingSettings settings, IFrameworkLifecycle lifecycle, ILogger logger, Action<List<TradeMatching.ITrade>> callback)
        {
            // The message asks for all accounts, while the given array is passed only to the
            // parser.
            var msg = FillsSinceLastStatementQuery.CreateQueryForAllAccounts();
            new TradeCollection(accounts, msg, settings,
                                lifecycle, logger, callback);
        }

        private readonly AsyncDataListParser _queryHelper;
        private readonly IOrderRoutingSettings _orderRoutingSettings;
        private readonly List<TradeMatching.ITrade> _data;
        private readonly Action<List<TradeMatching.ITrade>> _callback;
    }
}
