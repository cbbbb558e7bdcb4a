/*
 * Keeps a sorted list of currency exchange rates fetched from the gateway and answers rate lookups
 * from it. RequestData sends a CurrencyQuery for the shared FCM ids. Response chunks are gathered
 * in a separate list and swapped into the lookup list only when the last chunk arrives, and then
 * Changed is raised. A request made while another is pending is deferred and started again once
 * the pending one completes. A lookup first tries a direct pair by binary search, then a cross
 * rate through USD, and caches any cross rate it derives.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.CompilerServices;

using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
#pragma warning disable 67

namespace QUAREVIA.Trader.Domain.OrderRouting.Currency
{
    /// <summary>
    /// Concrete implementation for the <see cref="ICurrencyRates" /> that
    /// is used to retrieve the currency exchange rates.
    /// </summary>
    internal sealed class CurrencyRatesImpl
        : ICurrencyRates
    {
        #region Private Data Members

        /// <summary>
        /// The set is stored as passed in, and every new query is built from it, so changes the
        /// caller makes are picked up by the next request.
        /// </summary>
        private readonly HashSet<int> _sharedFcmIdList;
        /// <summary>
        /// Must stay sorted, because getCurrencyRate looks pairs up with BinarySearch.
        /// </summary>
        private readonly List<CurrencyData> _data = new List<CurrencyData>();
        /// <summary>
        /// Collects the chunks of the pending response, so that readers of _data never see a
        /// partial set.
        /// </summary>
        private readonly List<CurrencyData> _dataForCollection = new List<CurrencyData>();
        /// <summary>
        /// Guid.Empty means no request is pending. Any other value is the only message id whose
        /// responses are accepted.
        /// </summary>
        private Guid _currentQueryId = Guid.Empty;
        /// <summary>
        /// Set when RequestData is called while a query is pending, so a fresh query starts after
        /// the current one finishes.
        /// </summary>
        private bool _isRerequestNeeded;

        #endregion

        #region Constructors

        public CurrencyRatesImpl(HashSet<int> sharedFcmIdList)
        {
            _sharedFcmIdList = sharedFcmIdList;
        }

        #endregion

        #region ICurrencyRates implementation

        /// <summary>
        /// <see cref="ICurrencyRates.GetCurrencyRate"/>
        /// </summary>
        public decimal? GetCurrencyRate(int fcmId, string currency, string baseCurrency)
        {
            // Both codes are upper-cased with the invariant culture, so lookups and the equality
            // check ignore case.
            currency = currency.ToUpper(CultureInfo.InvariantCulture);
            baseCurrency = baseCurrency.ToUpper(CultureInfo.InvariantCulture);
            if (baseCurrency == currency)
            {
                return 1.0M;
            }

            var result = getCurrencyRate(fcmId, currency, baseCurrency);

            if (null == result)
            {
                // A derived cross rate is added and the list is re-sorted so that binary search
                // stays valid. The cached entry lasts only until the next full response replaces
                // _data.
                result = getCrossCurrenciesRate(fcmId, currency, baseCurrency);
                if (null != result)
                {
                    _data.Add(new CurrencyData(fcmId, currency, baseCurrency, result.Value));
                    _data.Sort();
                }
            }

            return result;
        }

        public event Action Changed;

        public bool DataCompleted
        {
            // Also true before the first request and after StopRequest, since both leave the id
            // empty.
            [DebuggerStepThrough]
            get { return _currentQueryId == Guid.Empty; }
        }

        /// <summary>
        /// Gets the currency enumerator
        /// </summary>
        public IEnumerator<CurrencyData> GetEnumerator()
        {
            return _data.GetEnumerator();
        }

        /// <summary>
        /// Implementing the Enumerator 
        /// </summary>
        System.Collections.IEnumerator
            System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region Public methods

        /// <summary>Stops the pending currencies data request.</summary>
        public void StopRequest()
        {
            // With the id cleared, any chunk still arriving fails the MessageId check and is
            // dropped.
            _currentQueryId = Guid.Empty;
            _isRerequestNeeded = false;
        }

        /// <summary>
        /// Requests the updated currencies data.
        /// </summary>
        public void RequestData()
        {
            // Calls made while a query is pending are merged into a single later request instead
            // of sending overlapping queries.
            if (_currentQueryId != Guid.Empty)
            {
                _isRerequestNeeded = true;
                return;
            }
            startRequest();
        }

        private void startRequest()
        {
            var query = new CurrencyQuery(_sharedFcmIdList);
            _currentQueryId = query.MessageId;
            _isRerequestNeeded = false;
            // Drops chunks left over from a query that was stopped or superseded.
            _dataForCollection.Clear();
            ComponentHome<IGatewaySession>.GetComponent().Query(
                query,
                processCurrencyRates);
        }

        #endregion

        #region Private methods

        private decimal? getCurrencyRate(int fcmId, string currency, string baseCurrency)
        {
            var searcher = new CurrencyData(fcmId, currency, baseCurrency, 1.0M);
            // A negative result means no exact match for this FCM and currency pair.
            var result = _data.BinarySearch(searcher);
            if (result >= 0)
            {
                return _data[result].RateToMaster;
            }
            return null;

        }

        private decimal? getCrossCurrenciesRate(int fcmId, string currency, string baseCurrency)
        {
            // The result is the rate of currency to USD divided by the rate of baseCurrency to
            // USD. For example, 1.2 / 0.8 gives 1.5. When currency is USD, its side is taken as 1.
            var baseCurrencyToUsd = currency == "USD" ? 1.0M : getCurrencyRate(fcmId, currency, "USD");
            var currencyToUsd = getCurrencyRate(fcmId, baseCurrency, "USD");
            if (currencyToUsd != null && baseCurrencyToUsd != null)
            {
                return (baseCurrencyToUsd / currencyToUsd);
            }
            return null;
        }

        /// <summary>Processes the currency data response.</summary>
        /// <param name="response">The response.</param>
        private void processCurrencyRates(S2CQueryResponse response)
        {
            if (response == null)
                throw new ArgumentNullException("response");

            // Responses to a stopped or superseded query are ignored.
            if (response.MessageId != _currentQueryId)
                return;

            if (response.IsQueryManagerBroken)
            {
                // On a broken query manager the pending request is abandoned, the old rates stay
                // in place and Changed is not raised.
                ComponentHome<ILogger>.GetComponent().Info(
                    "CurrencyRates: failed to initialize due to Broken Query Manager.");
                StopRequest();
                return;
            }

            _dataForCollection.AddRange(new CurrencyResponse(response.DList).GetCurrencies());
            if (response.IsLastChunk())
            {
                // The complete set replaces the old rates in one step, which also discards cross
                // rates cached earlier.
                _data.Clear();
                _data.AddRange(_dataForCollection);
                _data.Sort();
                ComponentHome<ILogger>.GetComponent().Info(string.Format(
                    "CurrencyRates: initialized. {0} currencies available.", _data.Count));
                // The id is cleared before a deferred request starts, so startRequest can set a
                // new one. If that happens, DataCompleted is false again when Changed fires.
                _currentQueryId = Guid.Empty;
                if (_isRerequestNeeded)
                {
                    startRequest();
                }

                onChanged();
            }
        }

        private void onChanged()
        {
            if (Changed != null)
            {
                Changed();
            }
        }

        #endregion
    }
}
