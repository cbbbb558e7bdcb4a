/*
 * Turns the gateway's answer to the "getcurrentcurrencyrates" query into a list of CurrencyData
 * objects. The constructor checks the list type but accepts a null list, which GetCurrencies
 * answers with an empty result. On each call GetCurrencies first finds the four expected columns
 * by name and stores their positions in fields. It then reads every row by those positions,
 * converting the rate from the gateway price format to a decimal and parsing the FCM id as an
 * integer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QUAREVIA.Trader.Core.Utility;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol
{
    public sealed class CurrencyResponse
    {
        private readonly GatewayDataList _dlist;

        private int _fcmid_index;
        private int _currency_index;
        private int _rate_index;
        private int _masterCurrency_index;

        public CurrencyResponse(GatewayDataList dlist)
        {
            // The type name is compared ignoring case; a null list passes this check and later
            // yields an empty currency list.
            if (null != dlist && string.Compare(dlist.ListType, "getcurrentcurrencyrates", true) != 0)
            {
                throw new ArgumentException("dltype must be getcurrentcurrencyrates");
            }
            _dlist = dlist;
        }

        public List<CurrencyData> GetCurrencies()
        {
            if (null == _dlist)
            {
                return new List<CurrencyData>(0);
            }

            // Column positions are found again on every call, because the rows are read by index
            // and the column order comes from the response.
            getColumnsIndexes(_dlist.Columns);

            // A value of -1 means that column name never appeared, so the rows cannot be mapped.
            if (0 > _currency_index || 0 > _rate_index || 0 > _masterCurrency_index || 0 > _fcmid_index)
            {
                throw new ApplicationException(string.Format("The response to the {0} query was missing one or more expected columns", "getcurrentcurrencyrates"));
            }

            var ret = new List<CurrencyData>();
            foreach (var data in _dlist.GetData())
            {
                // Any null or empty row stops the whole parse, so no partial list is returned.
                if (EnumerableUtility.IsNullOrEmpty(data))
                {
                    throw new ApplicationException("null item received in currencies response");
                }
                var dataAr = data.ToArray();

                var rate = DataServer.Price.ScaledPrice.GetDecimalPriceSafe(GatewayUtilities.ConvertPriceFromGWFormat(dataAr[_rate_index]));

                var currency = dataAr[_currency_index];
                var masterCurrency = dataAr[_masterCurrency_index];
                // int.Parse throws FormatException if the FCM id text is not an integer, which
                // aborts the loop.
                var fcmId = int.Parse(dataAr[_fcmid_index]);

                var newCurrency = new CurrencyData(fcmId, currency, masterCurrency, rate);
                ret.Add(newCurrency);
            }

            return ret;
        }

        /// <summary>
        /// Resets every index to -1 and then records where each known name appears. Names are
        /// matched exactly and case-sensitively, other columns are ignored, and a repeated name
        /// keeps its last position. A null or empty column array throws instead.
        /// </summary>
        private void getColumnsIndexes(QCOLUMNType[] cols)
        {
            if (null == cols)
            {
                throw new ArgumentNullException("cols");
            }
            if (0 >= cols.Length)
            {
                throw new ArgumentException("Columns array is empty", "cols");
            }
            _fcmid_index = -1;
            _currency_index = -1;
            _masterCurrency_index = -1;
            _rate_index = -1;
            for (int i = 0; i < cols.Length; i++)
            {
                switch (cols[i].name)
                {
                    case "currency":
                        _currency_index = i;
                        break;
                    case "rate":
                        _rate_index = i;
                        break;
                    case "fcmid":
                        _fcmid_index = i;
                        break;
                    case "mastercurrency":
                        _masterCurrency_index = i;
                        break;
                }
            }
        }
    }
}
