using System;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.Accounts;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enablements;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.Position;

namespace QUAREVIA.Trader.Domain.OrderRouting.Account
{
	/// <summary>
	/// What the account manager, the position manager and the account queries do with an account.
	/// </summary>
	public interface IAccountInternal : IAccount, IClosable
	{
		decimal? BalanceForSort { get; }
		decimal? UplForSort { get; }
		decimal? OteMvoForSort { get; }
		decimal? MarginExcessForSort { get; }

		/// <summary>
		/// Copies the current totals into the ...ForSort values.
		/// </summary>
		void RefreshFieldsForDelayedSorting();

		/// <summary>
		/// The account's enablements have all arrived: its positions and manual fills are loaded.
		/// </summary>
		void Initialize();

		void RevokeAuthorization();

		void SetTradingInterfaceEnablements(TradingInterfaceEnablements enablements);

		void UpdateLastStatementDate(DateTime lastStatementDate);

		void UpdateLastStatementDateAndNotify(DateTime lastStatementDate);

		void UpdateHistoricalBalances(HistoricalBalanceResponse response, bool isFirst, bool isComplete);

		void UpdateFillsSinceLastStatement(FillsSinceLastStatementResponse response, bool isComplete);

		void UpdateHistoricalPosition(HistoricalPositionsResponse response, bool isComplete);

		/// <summary>
		/// Positions are loaded again from the gateway: both parts must arrive anew.
		/// </summary>
		void ResetPositionUpdateCompleteness();

		void ProcessCurrencyChanges();

		IActiveCollection<IRealtimeInstrumentPosition> GetPositionsWithMatchedTrades(PositionCollectionUpdateType updateType);

		IActiveCollection<IRealtimeInstrumentPosition> GetPositionsWithUnmatchedTrades(PositionCollectionUpdateType updateType);
	}
}
