/*
 * Queries the gateway under the name "getcurrentdayfills" for fills since the last statement, and
 * passes each received data list to its account. The three query builders cover all accounts, a
 * list of account ids, or one account. Each delegates to FillsSinceLastStatementQuery.
 */
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.Accounts;
using QUAREVIA.Trader.Domain.OrderRouting.Order;
using QUAREVIA.Trader.Domain.OrderRouting.TradeMatching;

namespace QUAREVIA.Trader.Domain.OrderRouting.Account
{
    internal sealed class CurrentDayFillAsynchronousQuery : GatewayAsynchronousQueryBase
    {
        public CurrentDayFillAsynchronousQuery(IGatewaySession gatewaySession, IFrameworkLifecycle frameworkLifecycle, ILogger logger) : base(gatewaySession, "getcurrentdayfills", frameworkLifecycle, logger)
        {
        }

        protected override C2SQueryMessage CreateQuery()
        {
            return FillsSinceLastStatementQuery.CreateQueryForAllAccounts();
        }

        /// <summary>
        /// Narrows the request to the given account ids, unlike the parameterless overload, which
        /// covers all accounts.
        /// </summary>
        protected override C2SQueryMessage CreateQuery(int[] accountIdList)
        {
            return FillsSinceLastStatementQuery.CreateQueryForAccounts(accountIdList);
        }

        /// <summary>
        /// Builds the query list entry for a single account id.
        /// </summary>
        protected override QLISTType CreateQueryForOneAccount(int account)
        {
            return FillsSinceLastStatementQuery.CreateQueryList(account);
        }

        protected override void OnDataReceived(IAccountInternal account, ParsedGatewayDataList dListType, bool isComplete, bool isFirst)
        {
            // Wraps the raw data list in a fills response and hands it to the account. isComplete
            // tells the account whether this data finishes the response.
            account.UpdateFillsSinceLastStatement(new FillsSinceLastStatementResponse(dListType), isComplete);
        }
    }
}
