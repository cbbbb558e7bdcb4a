/*
 * Wraps a gateway data list of allowed market data with two columns per row: the instrument symbol
 * and its display price scale. ApplyPriceScales merges those rows into a caller-owned
 * symbol-to-scale dictionary. ToTabulatedData writes the rows as flat text that the string
 * constructor reads back with fixed positions 0 and 1. When built from a gateway list, column
 * positions are resolved by header name on first use and kept in the two index fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enablements
{
    public sealed class MarketDataResponse
    {
        private const int COLUMN_NUMBER = 2;
        private readonly GatewayDataList _dlist;

        //indexes to columns
        private int _instrumentIndex = -1;
        private int _displayScaleIndex = -1;

        public MarketDataResponse(GatewayDataList dlist)
        {
          // Null is allowed and leads to no output; the list type check ignores case.
          if(dlist != null && string.Compare(dlist.ListType, "getalloweddata", true) != 0)
            throw new ArgumentException("dltype must be getalloweddata");
          _dlist = dlist;
        }

        public MarketDataResponse(string tabData)
        {
            _instrumentIndex = 0;
            _displayScaleIndex = 1;

            _dlist = GatewayDataList.FromTabulatedData(tabData, COLUMN_NUMBER);
        }

        public void ToTabulatedData(StringBuilder appendTo)
        {
            if (_dlist != null)
            {
                foreach(var row in _dlist.GetData())
                {
                    // Positions are resolved when the first row is reached, so an empty list never
                    // has its columns examined.
                    if (_displayScaleIndex < 0 || _instrumentIndex < 0)
                        getColumnsIndexes(_dlist.Columns);

                    var converted = row.ToArray();
                    appendTo.Append(converted[_instrumentIndex]);
                    appendTo.Append(GatewayDataList.COLUMN_SPLITTER);
                    appendTo.Append(converted[_displayScaleIndex]);
                    appendTo.Append(GatewayDataList.COLUMN_SPLITTER);
                }
            }
        }

        /// <summary>
        /// Entries already in the dictionary for a symbol are overwritten. The duplicate check
        /// below covers only rows within this one response.
        /// </summary>
        public void ApplyPriceScales(Dictionary<string, int> symbolPriceScales)
        {
            if(_dlist == null || _dlist.GetData().IsNullOrEmpty())
                return; // no symbol info received

            if (_displayScaleIndex < 0 || _instrumentIndex < 0)
                getColumnsIndexes(_dlist.Columns);
            if(_instrumentIndex < 0)
                throw new ApplicationException("The Instrument column was not delivered in the MarketData query.");
            if (_displayScaleIndex < 0)
                throw new ApplicationException("The DisplayScale column was not delivered in the MarketData query.");

            var dgwData = _dlist.GetData();
            var symbols = new HashSet<string>();
            foreach (var dataValue in dgwData)
            {
                var dataValueArray = dataValue.ToArray();

                if (dataValueArray.Length == 0)
                    continue;

                var sym = dataValueArray[_instrumentIndex];
                int displayScale;
                // int.TryParse uses the current culture. A row whose scale does not parse is
                // logged and skipped without marking the symbol as seen, so rows ("EP", "x") then
                // ("EP", "2") still give EP = 2.
                if (!int.TryParse(dataValueArray[_displayScaleIndex], out displayScale))
                {
                    ComponentHome<ILogger>.GetComponent().Error(
                        string.Format("Received invalid display scale in the market data query response. Symbol: {0}", sym));
                    continue;
                }

                // The first valid row for a symbol wins: rows ("EP", "2") then ("EP", "3") leave
                // EP = 2, and the second row is logged.
                if (symbols.Contains(sym))
                {
                    // The duplicate message is formatted only when error logging is enabled.
                    if(ComponentHome<ILogger>.GetComponent().IsErrorEnabled)
                        ComponentHome<ILogger>.GetComponent().Error(
                            string.Format("Received {0} twice in the market data query response.", sym));

                    continue;
                }

                symbolPriceScales[sym] = displayScale;
                symbols.Add(sym);
            }
        }
        private void getColumnsIndexes(QCOLUMNType[] cols)
        {
            if (cols == null || cols.Length <= 0)
                throw new ArgumentException("Columns array is empty or null", "cols");

            // Index fields are not reset here, so a position found earlier is kept if this header
            // lacks that column. Matching is case-sensitive, and a repeated name takes its last
            // position.
            for (int i = 0, j = cols.Length; i != j; ++i)
            {
                switch (cols[i].name)
                {
                    case "instrument":
                        _instrumentIndex = i;
                        continue;
                    case "displaypricescale":
                        _displayScaleIndex = i;
                        continue;
                }
            }
        }
    }
}
