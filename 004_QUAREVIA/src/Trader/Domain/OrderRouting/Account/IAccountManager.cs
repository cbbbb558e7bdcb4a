/*
 * Declares the account manager's contract: the list of accounts and the authorized account ids,
 * account lookup by id, position collections across accounts, currency rates, and choosing an
 * account by trading interface enablement. Authorization changes are announced through
 * AccountAuthorizationChanged, and current day trades are delivered to a callback rather than
 * returned.
 */
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Configuration;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enablements;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.SessionManager.ConnectionState;
using QUAREVIA.Trader.DataAccess.SessionManager.FeatureEnablement;
using QUAREVIA.Trader.DataAccess.SessionManager.Session;
using QUAREVIA.Trader.Domain.Instruments.Subscription;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.Currency;
using QUAREVIA.Trader.Domain.OrderRouting.EnvironmentChange;
using QUAREVIA.Trader.Domain.OrderRouting.InstrumentPosition;
using QUAREVIA.Trader.Domain.OrderRouting.Margins;
using QUAREVIA.Trader.Domain.OrderRouting.Order;
using QUAREVIA.Trader.Domain.OrderRouting.OrderEnablement;
using QUAREVIA.Trader.Domain.OrderRouting.Position;
using QUAREVIA.Trader.Domain.OrderRouting.TradeMatching;
using QUAREVIA.Trader.Domain.OrderRouting.Utility;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System;

namespace QUAREVIA.Trader.Domain.OrderRouting.Account
{
	/// <summary>
	/// The contract of AccountManagerImpl, as its callers use it.
	/// </summary>
	[ComponentName("AccountManager")]
	public interface IAccountManager
	{
		IEnumerable<int> GetAuthorizedAccounts();
		event Action<IAccount> AccountAuthorizationChanged;
		IActiveCollection<IRealtimeInstrumentPosition> GetPositionsWithUnmatchedTrades();
		/// <summary>
		/// The caller's filters and sorts shape the collection; the parameterless overload takes
		/// neither.
		/// </summary>
		IActiveCollection<IRealtimeInstrumentPosition> GetPositionsWithUnmatchedTrades(IFilter<IRealtimeInstrumentPosition> filters, ISort<IRealtimeInstrumentPosition> sorts);
		/// <summary>
		/// The update type picks which position changes the returned collection reacts to, as in
		/// AccountImpl's caches keyed by update type.
		/// </summary>
		IActiveCollection<IRealtimeInstrumentPosition> GetPositionsWithMatchedTrades(IFilter<IRealtimeInstrumentPosition> filters, ISort<IRealtimeInstrumentPosition> sorts, PositionCollectionUpdateType collectionUpdateType);
		IActiveCollection<IAccount> GetAccounts();
		IActiveCollection<IAccount> GetSortedAccounts(ISort<IAccount> sorts);
		IAccount GetAccount(int accountId);
		IEnumerable<IAccount> GetAccountList();
		ICurrencyRates CurrencyRates { get; }
		bool QuantityOfAccountsIsOverLimit { get; }
		/// <summary>
		/// The trades arrive later through the callback as a list.
		/// </summary>
		void RequestForCurrentDayTrades(IAccount account, Action<List<ITrade>> callback);
		IAccount GetAccountForTradingInterface(TradingInterfaceEnablements interfaceFlag);
		/// <summary>
		/// allInterfaces decides whether every flag in interfaceFlag must be enabled or any one is
		/// enough, as AccountImpl.CheckEnabledForTradingInterface tests it.
		/// </summary>
		IAccount GetAccountForTradingInterface(TradingInterfaceEnablements interfaceFlag, bool allInterfaces);
		/// <summary>
		/// Pairs an int key with its trading interface enablements.
		/// </summary>
		IEnumerable<KeyValuePair<int, TradingInterfaceEnablements>> GetTradingInterfaceEnablements();
	}
}
