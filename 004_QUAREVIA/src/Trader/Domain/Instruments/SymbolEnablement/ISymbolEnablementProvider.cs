using System;

namespace QUAREVIA.Trader.Domain.Instruments.SymbolEnablement
{
	/// <summary>
	/// The contract of SymbolEnablementProviderDemo, as its callers use it.
	/// </summary>
	[QUAREVIA.Trader.Core.ComponentFramework.ComponentName("EnablementProvider")]
	public interface ISymbolEnablementProvider
	{
		event Action DataCompleteChanged;
		bool DataComplete { get; }
		int? GetPriceScale(string symbol);
		bool IsSymbolEnabledForRealtimeQuotes(string symbol);
		bool IsSymbolEnabledForTrading(string symbol);
		bool IsSymbolEnabledForTrading(int accountId, string symbol);
	}
}
