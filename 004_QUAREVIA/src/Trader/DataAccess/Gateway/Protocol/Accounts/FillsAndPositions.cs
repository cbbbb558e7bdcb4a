/*
 * Builds the query for the fills since the last statement of some or all accounts. It also turns
 * the data lists answering it, and the open-positions list, into TradeData. Both response classes
 * check the list type in their constructor and then share TradeRowReader. The reader maps column
 * names to positions and rejects a list lacking required columns. It converts each non-empty row,
 * fills as Today trades with their ids and positions as Historical trades without them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QUAREVIA.Trader.Core.Utility;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.Accounts
{
    /// <summary>The "getcurrentdayfills" query: the fills of the accounts since their last statement.</summary>
    public sealed class FillsSinceLastStatementQuery : C2SQueryMessage
    {
        /// <summary>
        /// Order of the QCOLUMN elements in the query; the readers below find columns by name, so a
        /// response may order them differently.
        /// </summary>
        private static readonly string[] _columns =
        {
            CurrentDayFillsXMLColumns.GWAccountID_columnName, CurrentDayFillsXMLColumns.StatementDate_columnName,
            CurrentDayFillsXMLColumns.Contract_columnName, CurrentDayFillsXMLColumns.FutOpt_columnName,
            CurrentDayFillsXMLColumns.Currency_columnName, CurrentDayFillsXMLColumns.Quantity_columnName,
            CurrentDayFillsXMLColumns.Side_columnName, CurrentDayFillsXMLColumns.TradeDate_columnName,
            CurrentDayFillsXMLColumns.Price_columnName, CurrentDayFillsXMLColumns.DisplayPrice_columnName,
            CurrentDayFillsXMLColumns.TradeID_columnName, CurrentDayFillsXMLColumns.OrderID_columnName,
            CurrentDayFillsXMLColumns.TransactionID_columnName, CurrentDayFillsXMLColumns.LegNumber_columnName,
            CurrentDayFillsXMLColumns.ExchangeContractName_columnName, CurrentDayFillsXMLColumns.TraderFullName_columnName
        };

        private readonly int[] _accountIds;

        private FillsSinceLastStatementQuery(int[] accountIds)
        {
            _accountIds = accountIds;
        }

        public static C2SQueryMessage CreateQueryForAccounts(int[] accountIds)
        {
            // CreateQueryForAllAccounts builds the query with a null array, so rejecting null here
            // keeps a caller from getting the all-accounts query by mistake.
            QUAREVIAUtils.VerifyArgumentNotNull(accountIds, "accountIds");
            return new FillsSinceLastStatementQuery(accountIds);
        }

        public static C2SQueryMessage CreateQueryForAllAccounts()
        {
            return new FillsSinceLastStatementQuery(null);
        }

        public static QLISTType CreateQueryList(int accountId)
        {
            // Returns the bare QLIST for one account, without the account sort and without a
            // document around it.
            return getRawMessage(new[] { accountId });
        }

        protected override GatewayXmlRoot CreateDoc()
        {
            // Each call rebuilds the QLIST from _accountIds and adds an ascending sort on the
            // account id column. It then stores the result in the inherited _rawMessage before
            // base.CreateDoc runs.
            QLISTType rawMessage = getRawMessage(_accountIds);
            rawMessage.QLISTSORT = new[] { createSortColumn(CurrentDayFillsXMLColumns.GWAccountID_columnName, QSORTCOLTypeDir.A) };
            _rawMessage = rawMessage;
            return base.CreateDoc();
        }

        private static QLISTType getRawMessage(int[] accounts)
        {
            // No filter element is sent; the accounts come only from the account list added next.
            var rawMessage = new QLISTType { qtype = CurrentDayFillsXMLColumns.RequestName, QLISTFLT = null };
            rawMessage.AddAccountList(accounts);
            rawMessage.QCOLUMN = _columns.Select(createColumn).ToArray();
            return rawMessage;
        }
    }

    /// <summary>Rows of a trades data list read by column name; "B" in the side column is a buy.</summary>
    internal sealed class TradeRowReader
    {
        private readonly Dictionary<string, int> _indexes;

        public TradeRowReader(QCOLUMNType[] columns, string listName, IEnumerable<string> requiredColumns)
        {
            // Maps each column name to its position. A null column array gives an empty map,
            // unnamed columns are skipped, and a repeated name keeps its first position; e.g. [a,
            // b, a] maps a to 0 and b to 1. Lookups are case-sensitive, unlike the name lookups in
            // GatewayStrategies.
            _indexes = (columns ?? new QCOLUMNType[0]).Select((c, i) => new { c.name, i })
                .Where(p => p.name != null).GroupBy(p => p.name).ToDictionary(g => g.Key, g => g.First().i);
            // Throws when any required column is missing, even if the rows would all be skipped.
            if (requiredColumns.Any(c => !_indexes.ContainsKey(c)))
                throw new ApplicationException(string.Format("The response to the {0} query was missing one or more expected columns", listName));
        }

        public string Get(IList<string> row, string column)
        {
            int index;
            // An unknown column, or a row too short to reach the column, gives null instead of
            // throwing.
            return _indexes.TryGetValue(column, out index) && index < row.Count ? row[index] : null;
        }

        public TradeData Read(IList<string> row, string dateColumn, TradeType tradeType, bool withIds)
        {
            int quantity = GatewayUtilities.ConvertIntFromGWFormat(Get(row, CurrentDayFillsXMLColumns.Quantity_columnName));
            // Only exactly "B" is a buy; any other value, including null or "b", counts as a sell.
            bool isBuy = Get(row, CurrentDayFillsXMLColumns.Side_columnName) == "B";
            DateTime when = GatewayUtilities.ConvertDateTimeFromGWFormat(Get(row, dateColumn));
            decimal price = GatewayUtilities.ConvertPriceFromGWFormatToDecimal(Get(row, CurrentDayFillsXMLColumns.Price_columnName));
            int accountId = GatewayUtilities.ConvertIntFromGWFormat(Get(row, CurrentDayFillsXMLColumns.GWAccountID_columnName));
            string contract = Get(row, CurrentDayFillsXMLColumns.Contract_columnName);
            string currency = Get(row, CurrentDayFillsXMLColumns.Currency_columnName);
            string displayPrice = Get(row, CurrentDayFillsXMLColumns.DisplayPrice_columnName);
            DateTime statementDate = GatewayUtilities.ConvertDateTimeFromGWFormat(Get(row, CurrentDayFillsXMLColumns.StatementDate_columnName));
            // The quantity goes wholly to one side, e.g. side S with quantity 5 gives long 0 and
            // short 5.
            int longValue = isBuy ? quantity : 0;
            int shortValue = isBuy ? 0 : quantity;

            // Positions carry no trade, transaction or order id, leg number, exchange contract
            // name or trader name.
            if (!withIds)
                return new TradeData(when, contract, longValue, shortValue, price, accountId, tradeType, currency, displayPrice, statementDate);

            // A missing leg number comes back as Int32.MinValue from the optional converter and is
            // stored as 0. A missing exchange contract name or trader name becomes the empty
            // string.
            int legNumber = GatewayUtilities.ConvertIntFromGWFormatOptional(Get(row, CurrentDayFillsXMLColumns.LegNumber_columnName));
            return new TradeData(when, contract, longValue, shortValue, price, accountId,
                Get(row, CurrentDayFillsXMLColumns.TradeID_columnName),
                Get(row, CurrentDayFillsXMLColumns.TransactionID_columnName),
                Get(row, CurrentDayFillsXMLColumns.OrderID_columnName),
                tradeType, currency, displayPrice, legNumber == Int32.MinValue ? 0 : legNumber,
                Get(row, CurrentDayFillsXMLColumns.ExchangeContractName_columnName) ?? string.Empty,
                Get(row, CurrentDayFillsXMLColumns.TraderFullName_columnName) ?? string.Empty,
                statementDate);
        }
    }

    /// <summary>The fills since the last statement of an account, as today's trades.</summary>
    public sealed class FillsSinceLastStatementResponse
    {
        private static readonly string[] _required =
        {
            CurrentDayFillsXMLColumns.GWAccountID_columnName, CurrentDayFillsXMLColumns.Contract_columnName,
            CurrentDayFillsXMLColumns.Quantity_columnName, CurrentDayFillsXMLColumns.Side_columnName,
            CurrentDayFillsXMLColumns.TradeDate_columnName, CurrentDayFillsXMLColumns.Price_columnName,
            CurrentDayFillsXMLColumns.TradeID_columnName
        };

        private readonly ParsedGatewayDataList _dlist;

        public FillsSinceLastStatementResponse(ParsedGatewayDataList dlist)
        {
            // A null list is accepted and yields no trades. Otherwise the list type must equal the
            // fills request name, ignoring case, or the constructor throws.
            if (dlist != null && string.Compare(dlist.ListType, CurrentDayFillsXMLColumns.RequestName, true) != 0)
                throw new ArgumentException("dltype must be " + CurrentDayFillsXMLColumns.RequestName);
            _dlist = dlist;
        }

        public IEnumerable<TradeData> GetData()
        {
            if (_dlist == null || _dlist.Rows == null)
                return Enumerable.Empty<TradeData>();

            var reader = new TradeRowReader(_dlist.Columns, CurrentDayFillsXMLColumns.RequestName, _required);
            // Empty rows are skipped, and ToList converts every row now, so a bad value throws
            // from GetData rather than during later enumeration.
            return _dlist.Rows.Where(row => row.Count != 0)
                .Select(row => reader.Read(row, CurrentDayFillsXMLColumns.TradeDate_columnName, TradeType.Today, true))
                .ToList();
        }
    }

    /// <summary>The positions of an account at its last statement, as historical trades.</summary>
    public sealed class HistoricalPositionsResponse
    {
        /// <summary>
        /// Unlike fills, the trade id column is not required, since positions are read without ids.
        /// </summary>
        private static readonly string[] _required =
        {
            OpenPositionsXMLColumns.GWAccountID_columnName, OpenPositionsXMLColumns.Contract_columnName,
            OpenPositionsXMLColumns.Quantity_columnName, OpenPositionsXMLColumns.Side_columnName,
            OpenPositionsXMLColumns.TradeDate_columnName, OpenPositionsXMLColumns.Price_columnName
        };

        private readonly ParsedGatewayDataList _dlist;

        public HistoricalPositionsResponse(ParsedGatewayDataList dlist)
        {
            if (dlist != null && string.Compare(dlist.ListType, OpenPositionsXMLColumns.RequestName, true) != 0)
                throw new ArgumentException("dltype must be " + OpenPositionsXMLColumns.RequestName);
            _dlist = dlist;
        }

        public IEnumerable<TradeData> GetData()
        {
            if (_dlist == null || _dlist.Rows == null)
                return Enumerable.Empty<TradeData>();

            var reader = new TradeRowReader(_dlist.Columns, OpenPositionsXMLColumns.RequestName, _required);
            return _dlist.Rows.Where(row => row.Count != 0)
                .Select(row => reader.Read(row, OpenPositionsXMLColumns.TradeDate_columnName, TradeType.Historical, false))
                .ToList();
        }
    }
}
