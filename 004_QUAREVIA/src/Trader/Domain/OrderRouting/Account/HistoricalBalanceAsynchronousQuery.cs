/*
 * Asks the gateway for previous balances ("getpreviousbalances") for all accounts, for a list of
 * account ids, or for one account. The three CreateQuery overrides supply the messages the base
 * class sends. OnDataReceived is where parsed data comes back; it is wrapped as a historical
 * balance response and handed to the account.
 */
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using Protocol = QUAREVIA.Trader.DataAccess.Gateway.Protocol;

namespace QUAREVIA.Trader.Domain.OrderRouting.Account
{
	internal sealed class HistoricalBalanceAsynchronousQuery : GatewayAsynchronousQueryBase
	{
		public HistoricalBalanceAsynchronousQuery( IGatewaySession gatewaySession, IFrameworkLifecycle frameworkLifecycle, ILogger logger )
			: base( gatewaySession, "getpreviousbalances", frameworkLifecycle, logger )
		{
		}

		protected override C2SQueryMessage CreateQuery()
		{
			return Protocol.Accounts.HistoricalBalanceQuery.CreateQueryForAllAccounts();
		}

		protected override C2SQueryMessage CreateQuery( int[] accountIds )
		{
			return Protocol.Accounts.HistoricalBalanceQuery.CreateQueryForAccounts( accountIds );
		}
					
		protected override QLISTType CreateQueryForOneAccount( int account )
		{
			return Protocol.Accounts.HistoricalBalanceQuery.CreateQueryList( account );
		}
		
		protected override void OnDataReceived( IAccountInternal account, ParsedGatewayDataList dListType, bool isComplete, bool isFirst )
		{			
            // The argument order is isFirst before isComplete, the reverse of this override's own
            // parameters.
            account.UpdateHistoricalBalances( new Protocol.Accounts.HistoricalBalanceResponse( dListType ), isFirst, isComplete );			
		}
	}
}
