/*
 * Gateway query for accounts' previous-close (historical) positions, built on the shared
 * asynchronous query base under the gateway query name getpreviousclosepositions. The three
 * CreateQuery overrides build the request for all accounts, for a given set of account ids, or as
 * a list entry for one account. Each override delegates to HistoricalPositionsQuery.
 */
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.Accounts;

namespace QUAREVIA.Trader.Domain.OrderRouting.Account
{

	internal sealed class HistoricalPositionsAsynchronousQuery : GatewayAsynchronousQueryBase
	{
		public HistoricalPositionsAsynchronousQuery(IGatewaySession gatewaySession, IFrameworkLifecycle frameworkLifecycle, ILogger logger)
			: base(gatewaySession, "getpreviousclosepositions", frameworkLifecycle, logger)
		{
		}

		protected override C2SQueryMessage CreateQuery()
		{
			return HistoricalPositionsQuery.CreateQueryForAllAccounts();
		}

		protected override C2SQueryMessage CreateQuery(int[] accountIds)
		{
			return HistoricalPositionsQuery.CreateQueryForAccounts(accountIds);
		}

		protected override QLISTType CreateQueryForOneAccount(int account)
		{
			return HistoricalPositionsQuery.CreateQueryList(account);
		}

		protected override void OnDataReceived(IAccountInternal account, ParsedGatewayDataList dListType, bool isComplete, bool isFirst)
		{
			// Each received data list is wrapped in a HistoricalPositionsResponse and handed to
			// its account, with isComplete passed along to the account's update.
			account.UpdateHistoricalPosition(new HistoricalPositionsResponse(dListType), isComplete);
		}
	}
}
