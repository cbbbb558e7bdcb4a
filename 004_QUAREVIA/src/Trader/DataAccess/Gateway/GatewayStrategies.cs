/*
 * Builds the nativestrategylegs query for one strategy and reads its answer into leg rows, which
 * StrategyLegInfo turns into legs. GetQuery asks for the leg symbol and ratio columns, filtered to
 * rows whose sym equals the strategy's full gateway name. GetData finds those two columns by name
 * in the answer, so their order there does not matter. It yields each row as a two-value array,
 * symbol then ratio, which is the layout the StrategyLegInfo constructor reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;

namespace QUAREVIA.Trader.DataAccess.Gateway
{
    /// <summary>The query for the legs of a native strategy and the reading of its answer.</summary>
    internal static class GatewayStrategies
    {
        public const string RequestName = "nativestrategylegs";
        public const string Symbol_columnName = "sym";
        public const string LegSymbol_columnName = "legsym";
        public const string Ratio_columnName = "ratio";

        public static QLISTType GetQuery(string fullGatewayName)
        {
            return new QLISTType
            {
                qtype = RequestName,
                QCOLUMN = new[]
                {
                    new QCOLUMNType { name = LegSymbol_columnName },
                    new QCOLUMNType { name = Ratio_columnName }
                },
                QLISTFLT = new QLISTFLTType
                {
                    QFLTEXPR = new QFLTEXPRType
                    {
                        Item = new QFLTLEAFType { colname = Symbol_columnName, leafop = QFLTLEAFTypeLeafop.EQ, value = fullGatewayName }
                    }
                }
            };
        }

        /// <summary>The legs of the answer, each as its leg symbol and ratio.</summary>
        public static IEnumerable<string[]> GetData(GatewayDataList list)
        {
            // A missing list or column set means no legs, whereas a column set that lacks either
            // expected column throws below.
            if (list == null || list.Columns == null)
                return Enumerable.Empty<string[]>();

            var names = list.Columns.Select(c => c.name).ToList();
            // Names are matched ignoring case; FindIndex gives -1 for a missing column, which the
            // check below turns into an exception.
            int legIndex = names.FindIndex(n => string.Equals(n, LegSymbol_columnName, StringComparison.OrdinalIgnoreCase));
            int ratioIndex = names.FindIndex(n => string.Equals(n, Ratio_columnName, StringComparison.OrdinalIgnoreCase));
            if (legIndex < 0 || ratioIndex < 0)
                throw new ApplicationException(string.Format("The response to the {0} query was missing one or more expected columns", RequestName));

            // Evaluated lazily, so the DATA string is split again each time the result is
            // enumerated. Every row from GatewayDataList.GetData has one value per column, so both
            // indexes are in range; e.g. columns [ratio, legsym] and row [2, X] yield [X, 2].
            return list.GetData().Select(row => row.ToArray()).Select(row => new[] { row[legIndex], row[ratioIndex] });
        }
    }

    /// <summary>A leg of a native strategy: its instrument, ratio and display name.</summary>
    public sealed class StrategyLegInfo : IEquatable<StrategyLegInfo>
    {
        public StrategyLegInfo(string[] row)
        {
            FullGatewayName = row[0];
            Ratio = GatewayUtilities.ConvertIntFromGWFormatOptional(row[1]);
            DisplayName = FullGatewayName;
        }

        public string FullGatewayName { get; private set; }

        /// <summary>Contracts of the leg for one strategy contract; Int32.MinValue when the gateway gave none.</summary>
        public int Ratio { get; private set; }

        public string DisplayName { get; set; }

        public bool Equals(StrategyLegInfo other)
        {
            // DisplayName is left out, so legs that differ only in display name are equal; a null
            // name equals only another null name.
            return other != null && FullGatewayName == other.FullGatewayName && Ratio == other.Ratio;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as StrategyLegInfo);
        }

        public override int GetHashCode()
        {
            // Hashes the same two fields that Equals compares, so equal legs hash alike; a null
            // name hashes as the empty string.
            return (FullGatewayName ?? string.Empty).GetHashCode() ^ Ratio;
        }
    }
}
