/*
 * Wraps a gateway data list of allowed instruments and converts it two ways: into
 * InstrumentEnablement objects carrying account id, symbol and display price scale, and into flat
 * tab-data text. When built from a gateway list, column positions are found by header name the
 * first time they are needed and cached in the three index fields. FromTabulatedData rebuilds an
 * instance from that text with fixed positions 0, 1 and 2. These positions match the order both
 * ToTabulatedData methods write, so the text round-trips without a header row.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using QUAREVIA.Trader.Core.Utility;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enablements
{
    public sealed class AccountInstrumentsResponse
    {
        /// <summary>
        /// Three fields per row in the tab-data layout: account id, instrument, display price
        /// scale.
        /// </summary>
        private const int COLUMN_NUMBER = 3;
        private readonly GatewayDataList _dlist;

        //indexes to columns
        private int _acctid_index = -1;
        /// <summary>
        /// As with the account index above, -1 marks a column whose position is not yet known;
        /// getColumnsIndexes fills these in from the list's headers.
        /// </summary>
        private int _instrument_index = -1;
        private int _priceScale_index = -1;

        public AccountInstrumentsResponse(GatewayDataList dlist)
        {
            // A null list is accepted, and then GetData yields nothing and ToTabulatedData appends
            // nothing. The type name is compared case-insensitively, so "AllowedInstruments" also
            // passes.
            if (dlist != null && string.Compare(dlist.ListType, "allowedinstruments", true) != 0)
                throw new ArgumentException("dltype must be allowedinstruments");
            _dlist = dlist;
        }

        private AccountInstrumentsResponse(string tabData)
        {
            // Positions are fixed here because tab data has no header row; they follow the write
            // order of both ToTabulatedData methods.
            _acctid_index = 0;
            _instrument_index = 1;
            _priceScale_index = 2;

            _dlist = GatewayDataList.FromTabulatedData(tabData, COLUMN_NUMBER);
        }

        public static AccountInstrumentsResponse FromTabulatedData(string tabData)
        {
            return new AccountInstrumentsResponse(tabData);
        }

        public void ToTabulatedData(StringBuilder appendTo)
        {
            if (_dlist != null)
            {
                //Look for all indexes
                if(0 > _acctid_index || 0 > _instrument_index || 0 > _priceScale_index)
                    getColumnsIndexes(_dlist.Columns);
                foreach (var row in _dlist.GetData())
                {
                    var converted = row.ToArray();
                    // Every field, the last one included, is followed by the splitter, so a row
                    // for account 12, symbol EP and scale 2 is written as 12, EP and 2, each with
                    // a splitter after it.
                    appendTo.Append(converted[_acctid_index]);
                    appendTo.Append(GatewayDataList.COLUMN_SPLITTER);
                    appendTo.Append(converted[_instrument_index]);
                    appendTo.Append(GatewayDataList.COLUMN_SPLITTER);
                    appendTo.Append(converted[_priceScale_index]);
                    appendTo.Append(GatewayDataList.COLUMN_SPLITTER);
                }
            }
        }

        /// <summary>
        /// Writes the same three-field layout from enablement objects, so the output can be read
        /// back by FromTabulatedData; account id and scale are formatted with invariant culture.
        /// </summary>
        public static void ToTabulatedData(IEnumerable<InstrumentEnablement> source, StringBuilder appendTo)
        {
            foreach (var e in source)
            {
                appendTo.Append(e.AccountID.ToString(CultureInfo.InvariantCulture));
                appendTo.Append(GatewayDataList.COLUMN_SPLITTER);
                appendTo.Append(e.Symbol);
                appendTo.Append(GatewayDataList.COLUMN_SPLITTER);
                appendTo.Append(e.PriceScale.ToString(CultureInfo.InvariantCulture));
                appendTo.Append(GatewayDataList.COLUMN_SPLITTER);
            }
        }

        /// <summary>
        /// This is an iterator, so the column lookup and the missing-column exception run only when
        /// the caller starts enumerating, not when GetData is called.
        /// </summary>
        public IEnumerable<InstrumentEnablement> GetData()
        {
            if (_dlist != null && !_dlist.GetData().IsNullOrEmpty())
            {
                //Look for indexes
                if (0 > _acctid_index || 0 > _instrument_index || 0 > _priceScale_index)
                    getColumnsIndexes(_dlist.Columns);
                if (0 > _acctid_index || 0 > _instrument_index || 0 > _priceScale_index)
                    throw new ApplicationException(
                        string.Format("The response to the {0} query was missing one or more expected columns",
                                      "allowedinstruments"));
                var dgwData = _dlist.GetData();
                foreach (var dataValue in dgwData)
                {
                    var dataValueArray = dataValue.ToArray();
                    // Rows with no fields are skipped rather than indexed.
                    if (dataValueArray.Length == 0)
                        continue;
                    int acctId = GatewayUtilities.ConvertIntFromGWFormat(dataValueArray[_acctid_index]);
                    int priceScale = GatewayUtilities.ConvertIntFromGWFormat(dataValueArray[_priceScale_index]);
                    string symbol = dataValueArray[_instrument_index];
                    yield return new InstrumentEnablement(acctId, symbol, priceScale);
                }
            }
        }

        private void getColumnsIndexes(QCOLUMNType[] cols)
        {
            if (cols == null)
                throw new ArgumentNullException("cols");
            if (0 >= cols.Length)
                throw new ArgumentException("Columns array is empty", "cols");

            // Reset first so that a column absent from this header stays -1 even if an earlier
            // lookup had found it.
            _acctid_index = _instrument_index = _priceScale_index = -1;
            for (int i = 0, j = cols.Length; i != j; ++i)
            {
                // Names match case-sensitively and unknown columns are ignored; if a name repeats,
                // its last position wins. The continue statements move on to the next column.
                switch (cols[i].name)
                {
                    case "acctid":
                        _acctid_index = i;
                        continue;
                    case "instrument":
                        _instrument_index = i;
                        continue;
                    case "displaypricescale":
                        _priceScale_index = i;
                        continue;
                }
            }
        }
    }
}
