/*
 * Declares the currency rates contract: an enumerable of currency data with a nullable rate lookup
 * per FCM, a Changed event, and a flag for completed data.
 */
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.DataAccess.Gateway;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.CompilerServices;
using System;

namespace QUAREVIA.Trader.Domain.OrderRouting.Currency
{
	/// <summary>
	/// The contract of CurrencyRatesImpl, as its callers use it.
	/// </summary>
	public interface ICurrencyRates : IEnumerable<CurrencyData>
	{
		/// <summary>
		/// Nullable, so callers must handle a pair of currencies with no rate for that FCM.
		/// </summary>
		decimal? GetCurrencyRate(int fcmId, string currency, string baseCurrency);
		event Action Changed;
		bool DataCompleted { get; }
	}
}
