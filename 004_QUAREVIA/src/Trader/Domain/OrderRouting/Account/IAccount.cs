using System;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enablements;
using QUAREVIA.Trader.Domain.OrderRouting.AccountSummary;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.Position;

namespace QUAREVIA.Trader.Domain.OrderRouting.Account
{
	/// <summary>
	/// A trading account the trader is (or was) authorized for, with its summaries per currency
	/// and its positions. Accounts order by display name.
	/// </summary>
	public interface IAccount : INotificationProvider<IAccount>, IIdentityProvider<string>, IComparable<IAccount>
	{
		int AccountId { get; }

		/// <summary>
		/// Clearing firm of the account.
		/// </summary>
		int FcmId { get; }

		string AccountDisplayName { get; }

		string BaseCurrencySymbol { get; }

		/// <summary>
		/// Date of the account's last statement; trades up to it are in the statement.
		/// </summary>
		DateTime LastStatementDate { get; }

		bool IsAuthorized { get; }

		/// <summary>
		/// True once the historical balances of the account have all arrived.
		/// </summary>
		bool IsAccountSummaryDataComplete { get; }

		IActiveCollection<IAccountSummary> GetAccountSummaryBizCollection();

		IActiveCollection<IRealtimeInstrumentPosition> GetAllPositions(PositionCollectionUpdateType updateType);

		/// <summary>
		/// Whether the account may trade through the given interfaces: all of them, or any one
		/// when allInterfaces is false.
		/// </summary>
		bool CheckEnabledForTradingInterface(TradingInterfaceEnablements interfaceFlag, bool allInterfaces);
	}
}
