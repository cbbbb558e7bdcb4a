using System;
using System.Collections.Generic;
using System.Globalization;
using QUAREVIA.Trader.DataAccess.DataServer.Price;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.Accounts
{
    #region HistoricalBalanceData type

    /// <summary>
    /// Contains Historical Balance data for specified account.
    /// </summary>
    /// <remarks>
    /// <ul>
    /// <li>The <b>CashExcess</b> property value is always not an empty string.</li>
    /// <li>Empty <b>Collateral</b> property value must be replaced by null reference.</li>
    /// <li>The <b>PreviousDayBalance</b> property value is always not an empty string.</li>
    /// <li>The <b>StatementDate</b> property value is always not an empty string</li>
    /// </ul>
    /// </remarks>
    public sealed class HistoricalBalanceData
    {
        #region Public Members

        /// <summary>
        /// Denotes account identifier.
        /// </summary>
        public int AccountId;
        /// <summary>
        /// Currency of account.
        /// </summary>
        public string CurrencySymbol;
        /// <summary>
        ///  Gets or sets an <see cref="Decimal"/> that previous day balance for account.
        /// </summary>
        public decimal PreviousDayBalance;

        /// <summary>
        /// Contains parsed 'collateral' value from current line of HistoricalBalance data. Cannot contain empty value.
        /// </summary>
        public decimal? Collateral;

        /// <summary>
        /// Contains parsed 'cashexcess' value from current line of HistoricalBalance data. Cannot contain empty value.
        /// </summary>
        public decimal? CashExcess;

        /// <summary>
        /// Denotes transaction date time.
        /// </summary>
        public  DateTime StatementDate;

        /// <summary>
        /// Constructs an instance of a class <see cref="HistoricalBalanceData"/> with specified all parameters.
        /// </summary>
        /// <param name="accountId">Account id</param>
        /// <param name="currencySymbol">Account currency symbol</param>
        /// <param name="previousDayBalance">Previous day balance</param>
        /// <param name="collateral">Collateral</param>
        /// <param name="cashExcess">CashExcess</param>
        /// <param name="statementDate">Transaction date</param>
        public HistoricalBalanceData(int accountId, string currencySymbol, decimal previousDayBalance, decimal? collateral, decimal? cashExcess, DateTime statementDate)
        {
            // Fields are stored exactly as passed; the response parser has already mapped empty
            // collateral and cash excess to null.
            AccountId = accountId;
            CurrencySymbol = currencySymbol;
            PreviousDayBalance = previousDayBalance;
            Collateral = collateral;
            CashExcess = cashExcess;
            StatementDate = statementDate;
        }

        #endregion

    }

    #endregion

    /// <summary>
    /// Provides strongly types access to response for historical balance query
    /// </summary>
    public sealed class HistoricalBalanceResponse
    {
        #region Private Members

        /// <summary>
        /// This may be null; GetData then yields nothing.
        /// </summary>
        private readonly ParsedGatewayDataList _dlist;

        /// <summary>
        /// Column positions are looked up again on each GetData call; -1 means the column was not
        /// found.
        /// </summary>
        private int _gwacctid_index;
        private int _stmtdate_index;
        private int _currency_index;
        private int _balance_index;
        private int _ote_index;
        private int _mvo_index;
        private int _cashexcess_index;
        private int _collaterals_index;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="HistoricalBalanceResponse"/> class using specified data table.
        /// </summary>
        /// <param name="dlist">The response data table</param>
        /// <exception cref="ArgumentException">Is thrown if specified data table isn't null but doesn't 
        /// content information about historical balance query response. </exception>
        /// <remarks>
        /// If <paramref name="dlist"/> is null reference empty sequence is returned by the <see cref="GetData"/> method.
        /// </remarks>
        public HistoricalBalanceResponse(ParsedGatewayDataList dlist)
        {
            // A null list is accepted, but a list of any other type is rejected. The comparison
            // ignores case, so "GetPreviousBalances" also passes.
            if (dlist != null && 0 != string.Compare(dlist.ListType, "getpreviousbalances", true))
                throw new ArgumentException("dltype must be getpreviousbalances");

            _dlist = dlist;
        }

        /// <summary>
        /// Returns sequence of <see cref="HistoricalBalanceData"/>.
        /// </summary>
        public IEnumerable<HistoricalBalanceData> GetData()
        {
            // The method is an iterator, so none of this runs, and missing-column errors do not
            // surface, until the caller begins enumerating.
            if (_dlist != null)
            {
                getColumnsIndexes(_dlist.Columns);

                // The ote and mvo columns are required even though their values are never read
                // below.
                if (0 > _gwacctid_index || 0 > _currency_index || 0 > _balance_index || 0 > _ote_index ||
                    0 > _mvo_index || 0 > _collaterals_index || 0 > _cashexcess_index || 0 > _stmtdate_index)
                {
                    throw new ApplicationException(
                        string.Format("The response to the {0} query was missing one or more expected columns", "getpreviousbalances"));
                }

                // Rows shorter than the highest column index throw ArgumentOutOfRangeException;
                // only completely empty rows are skipped.
                foreach (IList<string> row in _dlist.Rows)
                {
                    // skip empty lines
                    if (row.Count == 0)
                        continue;

                    //Parse Balance Data

                    string currency = row[_currency_index].ToUpper(CultureInfo.InvariantCulture);
                    // Account, balance and date must parse, and a bad value throws, while
                    // collateral and cash excess fall back to null.
                    int accountId = GatewayUtilities.ConvertIntFromGWFormat(row[_gwacctid_index]);
                    decimal balance = GatewayUtilities.ConvertPriceFromGWFormatToDecimal(row[_balance_index]);
                    decimal? collateral = getDecimalValue(row[_collaterals_index]);
                    decimal? excess = getDecimalValue(row[_cashexcess_index]);
                    DateTime date = GatewayUtilities.ConvertDateTimeFromGWFormat(row[_stmtdate_index]);

                    // The currency has already been upper-cased with the invariant culture, so
                    // "usd" becomes "USD".
                    yield return new HistoricalBalanceData(accountId, currency, balance, collateral, excess, date);
                }
            }
        }

        #region Utilities

        /// <summary>
        /// Tries to parse string to decimal value, used to parse Collateral and CashExcess, because these values could be
        /// empty string 
        /// </summary>
        /// <returns>If parse is success returns decimal value ,otherwise - null value</returns>
        private decimal? getDecimalValue(string column)
        {
            decimal value;
            // Currency style accepts symbols, thousands separators and parentheses under the
            // invariant culture, so "(1,250.50)" parses as -1250.50. An empty or unparsable value
            // yields null.
            if (!decimal.TryParse(column, NumberStyles.Currency, CultureInfo.InvariantCulture, out value))
                return null;
            
            return value;
        }

        /// <summary>
        /// Every index is reset to -1 first, so a column that is absent this time is never mistaken
        /// for one found on an earlier call.
        /// </summary>
        private void getColumnsIndexes(QCOLUMNType[] cols)
        {
            if (cols == null)
                throw new ArgumentNullException("cols");

            // Zero columns is treated as an error rather than as a response with no data.
            if (0 >= cols.Length)
                throw new ArgumentException("Columns array is empty", "cols");

            _gwacctid_index = -1;
            _stmtdate_index = -1;
            _currency_index = -1;
            _balance_index = -1;
            _ote_index = -1;
            _mvo_index = -1;
            _cashexcess_index = -1;
            _collaterals_index = -1;

            for (int i = 0; i < cols.Length; i++)
            {
                // Names are matched case-sensitively. Unknown columns are ignored, and if a name
                // repeats, the last occurrence wins.
                switch (cols[i].name)
                {
                    case "gwacctid":
                        _gwacctid_index = i;
                        break;
                    case "stmtdate":
                        _stmtdate_index = i;
                        break;
                    case "currency":
                        _currency_index = i;
                        break;
                    case "balance":
                        _balance_index = i;
                        break;
                    case "ote":
                        _ote_index = i;
                        break;
                    case "mvo":
                        _mvo_index = i;
                        break;
                    case "cashexcess":
                        _cashexcess_index = i;
                        break;
                    case "collaterals":
                        _collaterals_index = i;
                        break;
                }
            }

        }

        #endregion
    }
}
