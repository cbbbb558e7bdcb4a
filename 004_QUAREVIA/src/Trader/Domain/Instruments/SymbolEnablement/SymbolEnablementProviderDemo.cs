/*
 * Gives fixed answers: data is always complete and the price scale is always 1. Realtime quotes
 * and symbol trading are enabled only for symbols containing "DD", and trading is allowed for any
 * account.
 */
using System;

namespace QUAREVIA.Trader.Domain.Instruments.SymbolEnablement
{
	public class SymbolEnablementProviderDemo : ISymbolEnablementProvider
	{
		public event Action DataCompleteChanged;

		public bool DataComplete
		{
			get { return true; }
		}

		public int? GetPriceScale(string symbol)
		{
			return 1;
		}

		public bool IsSymbolEnabledForRealtimeQuotes(string symbol)
		{
			return symbol.Contains("DD");
		}

		public bool IsSymbolEnabledForTrading(string symbol)
		{
			return symbol.Contains("DD");
		}

		public bool IsSymbolEnabledForTrading(int accountId, string symbol)
		{
			return true;
		}
	}
}
