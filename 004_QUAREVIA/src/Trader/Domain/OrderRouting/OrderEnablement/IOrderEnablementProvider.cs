using System;
using System.Collections.Generic;
using System.Linq;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enablements;
using QUAREVIA.Trader.Domain.OrderRouting.Account;

namespace QUAREVIA.Trader.Domain.OrderRouting.OrderEnablement
{
    /// <summary>
    /// Enablements manager status.
    /// </summary>
    internal enum EnablementsManagerStatus : byte
    {
        /// <summary>
        /// Enablements were not loaded
        /// </summary>
        NotLoaded,

        /// <summary>
        /// Now enablements are loaded
        /// </summary>
        Loading,

        /// <summary>
        /// Enablements were loaded from Gateway.
        /// </summary>
        LoadedFromGateway,

        /// <summary>
        /// Enablements were loaded from cache.
        /// </summary>
        LoadedFromCache,

        /// <summary>
        /// Default enablements were generated
        /// </summary>
        Generated
    }

    /// <summary>
    ///     Handles authorization of model and provides enablement data.
    /// </summary>
    [ComponentName("EnablementProvider")]
    public interface IOrderEnablementProvider
    {
        /// <summary>
        ///     Raised when data completion status has changed (<see cref="DataComplete"/>).
        /// </summary>
        event Action DataCompleteChanged;

        /// <summary>
        ///     Raised when model data has changed (starting authorization and after the authorization process completes).
        /// </summary>
        event Action EnablementsChanged;

        /// <summary>
        ///     Gets whether the model data was successfully initialized (authorization completed successfully).
        /// </summary>
        bool DataComplete { get; }

        /// <summary>
        ///     Issues initial set of requests (requests needed to fully initialize model).
        /// </summary>
        /// <param name="enablementsReadyCallback">Callback is executed when the user has been identified and has a valid entitlements </param>
        void RequestInitialEnablements(Action enablementsReadyCallback);

        /// <summary>
        /// Requests additional enablements.
        /// </summary>
        /// <param name="account">Account</param>
        /// <param name="callback">Requests completion callback</param>       
        void RequestAdditionalEnablements(IAccount account, Action<int> callback);
        
        /// <summary>
        ///     Resets authorization for given account.
        /// </summary>
        /// <param name="account">Account</param>
        void RevokeAuthorization(IAccount account);

        /// <summary>
        ///     Stops the all current requests from model internal methods.
        ///     Releases all the data last received from gateway.
        ///     Reverts the model data to default preset.
        /// </summary>
        void StopRequestsAndClearData();

        /// <summary>
        ///     Gets the base symbol for the given symbol with suffix (if any).
        /// </summary>
        /// <param name="symbol">The symbol.</param>
        /// <returns>The base symbol.</returns>
        string GetBaseSymbol(string symbol);

        /// <summary>
        ///     Gets the symbol to use when Trader saves layouts and color preferences.
        /// </summary>
        /// <param name="symbol">The symbol.</param>
        /// <returns>The base symbol for preferences usage.</returns>
        string GetBaseSymbolForPreferences(string symbol);

        /// <summary>
        ///     Gets any enabled for trading symbol.
        ///     This method can be used by ContractSearchManager to fill search results by query
        ///     without relying too much on precise symbol equality.
        /// </summary>
        /// <returns>Any symbol with all related entitlements data available and trading enabled.</returns>
        string GetAnyEnabledForTradingSymbol();

        /// <summary>
        ///     Gets any enabled for realtime and trading symbol.
        ///     This method can be used by trader_server tests to setup server data without relying on symbol equality.
        /// </summary>
        /// <returns>Any symbol with all related entitlements data available and realtime and trading enabled.</returns>
        string GetAnyEnabledForRealtimeAndTradingSymbol();

        /// <summary>
        /// Gets the enablement data for one symbol on one account. What it holds depends on what
        /// has been loaded for that account: the initial and additional requests fill it in, while
        /// RevokeAuthorization and StopRequestsAndClearData reset it. Watch DataComplete and
        /// EnablementsChanged to know when results may have changed.
        /// </summary>
        ContractEnablement GetContractEnablement(int accountId, string symbol);

        /// <summary>
        /// Gets whether everything is allowed for trading on the given account. This is an
        /// account-wide answer; use GetContractEnablement when the answer is needed for a single
        /// symbol.
        /// </summary>
        bool IsEverythingAllowedForTrading(int accountId);

        /// <summary>
        /// Gets the symbols that can be traded on the given accounts. One call covers the whole
        /// array of account ids, and the result is a list of symbol strings rather than instrument
        /// objects.
        /// </summary>
        IList<string> GetTradeableInstruments(int[] accountIdList);
    }
}
