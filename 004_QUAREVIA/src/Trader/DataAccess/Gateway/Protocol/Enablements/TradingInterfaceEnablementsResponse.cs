/*
 * Builds a per-FCM map of trading interface enablement flags from a gateway list whose rows each
 * name one disallowed trading interface for one FCM. Parse first gives every requested FCM the All
 * value, returns that map if the list is null, and otherwise checks the list type. It then locates
 * the FCM id and trading interface id columns through getColumnIndices and, for each row, clears
 * that interface's bit in the FCM's entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enablements
{
    /// <summary>
    /// <see cref="TradingInterfaceEnablements"/> response utility class.
    /// </summary>
    public static class TradingInterfaceEnablementsResponse
    {
        /// <summary>
        /// Parses list received from the quote gateway.
        /// </summary>
        /// <param name="list">Gateway list received as response to 
        /// <see cref="GetTradingInterfaceEnablementsMessage"/>.</param>
        /// <param name="fcmIds">Ids of FCMs for which <see cref="TradingInterfaceEnablements"/>
        /// should be returned.</param>
        /// <returns>Map of <see cref="TradingInterfaceEnablements"/> values where the map
        /// keys are FCM ids.</returns>
        public static Dictionary<int, TradingInterfaceEnablements> Parse(GatewayDataList list,
            HashSet<int> fcmIds)
        {
            if (fcmIds.IsNullOrEmpty())
            {
                throw new ArgumentException("At least one FCM id should be present in the array",
                    "fcmIds");
            }
            // Requested FCMs start fully enabled, because rows can only remove bits and never add
            // them.
            var result = fcmIds.ToDictionary(fcmId => fcmId, fcmId => TradingInterfaceEnablements.All);
            if (list == null) return result;
            // The type comparison ignores case, so any casing of Constants.RequestName is
            // accepted.
            if (String.Compare(list.ListType, Constants.RequestName, StringComparison.OrdinalIgnoreCase) != 0)
            {
                throw new ArgumentException(String.Format("dltype must be {0}",
                    Constants.RequestName));
            }
            int fcmIndex, tiIndex;
            getColumnIndices(list.Columns, out fcmIndex, out tiIndex);
            var rows = list.GetData();
            foreach (var row in rows)
            {
                var cells = row.ToArray();
                var fcmId = GatewayUtilities.ConvertIntFromGWFormat(cells[fcmIndex]);
                var tradingInterfaceId = GatewayUtilities.ConvertIntFromGWFormat(cells[tiIndex]);
                // An FCM that appears in the rows but was not requested is still added to the
                // result, starting from Blank instead of All.
                if (!result.ContainsKey(fcmId)) result.Add(fcmId, TradingInterfaceEnablements.Blank);
                // Ids above 15 are logged as errors and the row is skipped, so only bits 0 to 15
                // are ever cleared.
                if (tradingInterfaceId > 15)
                {
                    var infoMsg = String.Format("Unknown id of disallowed trading interface {0}",
                        tradingInterfaceId);
                    ComponentHome<ILogger>.GetComponent().Error(infoMsg);
                    continue;
                }
                var current = result[fcmId];
                // For example, id 3 gives 1 << 3 = 8, and the next line clears only bit 3. A
                // duplicate row clears the same bit again, which changes nothing.
                var disallowed = (TradingInterfaceEnablements) (1 << tradingInterfaceId);
                current &= ~disallowed;
                result[fcmId] = current;
            }
            return result;
        }

        private static void getColumnIndices(QCOLUMNType[] columns, out int fcmIndex, out int tiIndex)
        {
            // A null array, or one with fewer than two columns, is rejected before any names are
            // compared.
            if (columns == null || columns.Length < 2)
            {
                throw new ArgumentException(String.Format("Columns array should contain at least {0}", 2),
                    "columns");
            }
            // -1 marks a column that has not been found yet. If a name appears twice, the later
            // index wins.
            fcmIndex = tiIndex = -1;
            for (int i = 0; i < columns.Length; i++)
            {
                var columnName = columns[i].name;
                if (String.Compare(columnName, Constants.ColumnNames.FcmId, StringComparison.OrdinalIgnoreCase) == 0)
                    fcmIndex = i;
                else if (String.Compare(columnName, Constants.ColumnNames.TradingInterfaceElementID,
                    StringComparison.OrdinalIgnoreCase) == 0)
                    tiIndex = i;
            }
            if (fcmIndex == -1)
            {
                throw new ArgumentException(String.Format(
                    "Columns should contain column with the name {0}", Constants.ColumnNames.FcmId),
                    "columns");
            }
            if (tiIndex == -1)
            {
                throw new ArgumentException(String.Format(
                    "Columns should contain column with the name {0}", 
                    Constants.ColumnNames.TradingInterfaceElementID),
                    "columns");
            }
        }
    }
}
