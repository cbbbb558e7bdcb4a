using System;
using System.Collections.Generic;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Domain.OrderRouting.Account;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.TradeMatching;

namespace QUAREVIA.Trader.Domain.OrderRouting.Position
{
    /// <summary>
    /// Position manager is used to get/update instrument positions on accounts.
    /// </summary>
    [ComponentName("PositionManager")]
    public interface IPositionManager
    {
        /// <summary>
        /// Raised if new position created.
        /// </summary>
        event Action<IRealtimeInstrumentPosition> PositionCreated;
        
        /// <summary>
        /// Returns IInstrumentPosition by account number and gateway symbol
        /// </summary>
        /// <param name="account">The account.</param>
        /// <param name="gatewaySymbolName">The gateway symbol name.</param>
        /// <returns>null of instrument position for these parameters not found</returns>
        IInstrumentPosition GetInstrumentPosition(IAccount account, string gatewaySymbolName);

        /// <summary>
        /// Returns collection of all IInstrumentPosition object
        /// </summary>
        /// <returns>All instrument positions.</returns>
        ICollection<IInstrumentPosition> GetAllInstrumentPositions();

        /// <summary>
        /// Returns collection of IInstrumentPosition's
        /// Method to be used by the UI component.
        /// </summary>
        /// <param name="filters">IInstrumentPosition fields filter</param>
        /// <param name="sortCriterion">sortCriterion</param>
        /// <param name="updateType">sort collection update type</param>
        /// <param name="baseCollection">part of the model that we are actually going to return</param>
        IActiveCollection<IInstrumentPosition> GetInstrumentPositions<TBaseCollection>(
            IFilter<IInstrumentPosition> filters, ISort<IInstrumentPosition> sortCriterion, PositionCollectionUpdateType updateType,
            TBaseCollection baseCollection) where TBaseCollection : IEnumerable<IInstrumentPosition>;
        
        /// <summary>
        /// Returns IRealtimeInstrumentPosition for the instrument identified by account and gateway's symbol.
        /// </summary>
        /// <param name="account">The account.</param>
        /// <param name="gatewaySymbolName">The gateway symbol name.</param>
        /// <returns>null of instrument position for these parameters not found</returns>
        IRealtimeInstrumentPosition GetRealtimeInstrumentPosition(IAccount account, string gatewaySymbolName);

        /// <summary>
        /// Returns the realtime positions on all accounts.
        /// GetAllRealtimeInstrumentPositionsByAccountId limits the result to one account.
        /// </summary>
        ICollection<IRealtimeInstrumentPosition> GetAllRealtimeInstrumentPositions();

        /// <summary>
        /// Returns collection of IRealtimeInstrumentPosition's
        /// Method to be used by the UI component.
        /// </summary>
        /// <param name="filters">IRealtimeInstrumentPosition fields filter</param>
        /// <param name="sortCriterion">sortCriterion</param>
        /// <param name="updateType">sort collection update type</param>
        /// <param name="baseCollection">part of the model that we are actually going to return</param>
        IActiveCollection<IRealtimeInstrumentPosition> GetRealtimeInstrumentPositions<TBaseCollection>(
            IFilter<IRealtimeInstrumentPosition> filters, ISort<IRealtimeInstrumentPosition> sortCriterion, PositionCollectionUpdateType updateType,
            TBaseCollection baseCollection) where TBaseCollection : IEnumerable<IRealtimeInstrumentPosition>;

        /// <summary>
        /// Adds local manual trade to position
        /// </summary>
        void AddManualTrade(int accountId, DateTime fillTime, string fullSymbol, int longValue, int shortValue,
            decimal tradePrice, string currencySymbol, string displayPrice);

        /// <summary>
        /// Removes local manual trade to position
        /// </summary>
        void RemoveManualTrade(int accountId, int localTradeId);

        /// <summary>
        /// Gets local manual fills for account
        /// </summary>
        IEnumerable<ITrade> GetManualFillsForAccount(int accountId);

        /// <summary>
        /// Clears all position related data.
        /// </summary>
        void Clear();
    }

    /// <summary>
    /// Internal side of the position manager, used inside this assembly only. It holds the hooks
    /// for gateway loading, authorization and storage of manual fills, which are kept out of the
    /// public IPositionManager.
    /// </summary>
    internal interface IPositionManagerInternal : IPositionManager
    {
        /// <summary>
        /// Processes the trades that were obtained from FillQueryResponse.
        /// </summary>
        /// <param name="trades">The gateway fills.</param>
        /// <param name="accountId">The account id the fills are for.</param>
        void DispatchTrades(IEnumerable<ITrade> trades, int accountId);

        /// <summary>
        /// Filters manual fills by initial account list
        /// </summary>
        /// <param name="accounts">List of accounts, provided by gateway after authorization process</param>
        void FilterManualFillsByInitialAccountList(HashSet<int> accounts);

        /// <summary>
        /// Same as GetAllRealtimeInstrumentPositions, but restricted to a single account.
        /// </summary>
        ICollection<IRealtimeInstrumentPosition> GetAllRealtimeInstrumentPositionsByAccountId(int accountId);

        /// <summary>
        /// Signals that loading from the gateway has started for a whole batch of accounts. Call
        /// this before ProcessLoadingFromGatewayCompleted, which reports completion one account at
        /// a time.
        /// </summary>
        void ProcessLoadingFromGatewayStarted(ICollection<IAccountInternal> accounts);
        /// <summary>
        /// Signals that one account from the started batch has finished loading.
        /// </summary>
        void ProcessLoadingFromGatewayCompleted(IAccountInternal account);

        /// <summary>
        /// Stores the local manual fills. LoadManualFillsForAccount reads them back one account at
        /// a time.
        /// </summary>
        void SaveManualFills();
        /// <summary>
        /// Loads the stored manual fills for one account. The argument is the account object
        /// itself, not a numeric id. FilterManualFillsByInitialAccountList separately drops fills
        /// for accounts that are not in the list the gateway returns.
        /// </summary>
        void LoadManualFillsForAccount(IAccount accountId);

        /// <summary>
        /// Position-level counterpart of the enablement provider's RevokeAuthorization, for the
        /// given account.
        /// </summary>
        void RevokeAuthorization(IAccountInternal account);
    }
}
