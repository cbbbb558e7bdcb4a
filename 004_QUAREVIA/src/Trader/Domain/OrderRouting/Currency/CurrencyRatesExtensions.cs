/*
 * Adds two queries over a set of currency rates: whether a currency name appears, and all distinct
 * names with USD always included.
 */
using System.Collections.Generic;
using System.Linq;
using QUAREVIA.Trader.DataAccess.Gateway;

namespace QUAREVIA.Trader.Domain.OrderRouting.Currency
{
    public static class CurrencyRatesExtensions
    {
        private static readonly IEnumerable<string> _defaultCurrency = new List<string> { "USD" };

        public static bool Contains(this ICurrencyRates currencyRates, string currencyName)
        {
            return currencyRates.Any(rate => rate.Currency == currencyName);
        }

        public static IEnumerable<string> Names(this ICurrencyRates currencyRates)
        {
            // Names keep rate order, with USD appended last unless a rate already carries it.
            return currencyRates.Select(rate => rate.Currency).Concat(_defaultCurrency).Distinct();
        }
    }
}
