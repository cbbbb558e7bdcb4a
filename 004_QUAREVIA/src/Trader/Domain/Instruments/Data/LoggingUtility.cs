/*
 * Builds one-line log text for depth-of-market and best bid/ask changes. DoMToLogString writes the
 * instrument id, the best bid and ask when present and at most five levels per side through
 * formatList. BbaToLogString writes the best bid and ask with invariant-culture timestamps and the
 * last price type.
 */
using System.Globalization;
using System.Text;
using QUAREVIA.Market.Domain.Data.Basic;
using QUAREVIA.Market.Domain.Data.Quote;
using QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Data;
using QUAREVIA.Trader.DataAccess.DataServer.Protocol.MasterTable;

namespace QUAREVIA.Trader.Domain.Instruments.Data
{
    internal static class LoggingUtility
    {
        /// <summary>
        /// Caps how many levels per side are written, keeping log lines short for deep books.
        /// </summary>
        private const int MAXIMUM_PRICE_VOLUME_LIST_LENGTH = 5;

        public static string DoMToLogString(DoM newDoM)
        {
            // A null DoM gives an empty string rather than a partial line.
            if (newDoM == null)
            {
                return string.Empty;
            }

            StringBuilder descriptionBuilder = new StringBuilder();
            descriptionBuilder.AppendFormat("[InstrumentState] DoM data changed: InstrumentId={0}", newDoM.InstrumentId);

            if (newDoM.BestBid != null)
            {
                descriptionBuilder.AppendFormat(", BestBid=[{0}v{1}]", newDoM.BestBid.Price, newDoM.BestBid.Volume);
            }

            if (newDoM.BestAsk != null)
            {
                descriptionBuilder.AppendFormat(", BestAsk=[{0}v{1}]", newDoM.BestAsk.Price, newDoM.BestAsk.Volume);
            }

            // Both lists are printed when either exists; a null side shows as an empty value.
            if (newDoM.Bids != null || newDoM.Asks != null)
            {
                descriptionBuilder.AppendFormat(", DoMBids={0}, DoMAsks={1}", formatList(newDoM.Bids, true), formatList(newDoM.Asks, false));
            }
            return descriptionBuilder.ToString();
        }

        private static string formatList(PriceVolumeList list, bool backwards)
        {
            StringBuilder result = new StringBuilder();

            if (list != null)
            {
                // Takes the smaller of the list size and the cap. Example: 8 levels give 5, 3
                // levels give 3, an empty list gives an empty string.
                int length = (list.Count < MAXIMUM_PRICE_VOLUME_LIST_LENGTH) ? list.Count : MAXIMUM_PRICE_VOLUME_LIST_LENGTH;

                for (int i = 0; i < length; i++)
                {
                    string pvAsString = string.Format("[{0}v{1}];", list[i].Price, list[i].Volume);
                    // Bids are inserted at the front, so their order is reversed: levels 0, 1, 2
                    // print as 2;1;0, while asks print 0;1;2.
                    if (backwards)
                    {
                        result.Insert(0, pvAsString);
                    }
                    else
                    {
                        result.AppendFormat(pvAsString);
                    }
                }
            }

            return result.ToString();
        }

        internal static string BbaToLogString(int instrumentId, PriceVolumePair ask, System.DateTime? askTime, PriceVolumePair bid, System.DateTime? bidTime, LastPriceType lastPriceType)
        {
            StringBuilder descriptionBuilder = new StringBuilder();
            descriptionBuilder.AppendFormat("[InstrumentState] BBA data changed: InstrumentId={0}", instrumentId);

            if (bid != null)
            {
                descriptionBuilder.AppendFormat(", BestBid=[{0}v{1}:{2}]", bid.Price, bid.Volume, formatTime(bidTime));
            }

            if (ask != null)
            {
                descriptionBuilder.AppendFormat(", BestAsk=[{0}v{1}:{2}]", ask.Price, ask.Volume, formatTime(askTime));
            }

            // The last price type is written even when neither side is present.
            descriptionBuilder.AppendFormat(", Bate={0}", lastPriceType);

            return descriptionBuilder.ToString();
        }

        /// <summary>
        /// A missing time prints "null"; a present one prints with milliseconds in invariant
        /// culture, so output does not depend on locale.
        /// </summary>
        private static string formatTime(System.DateTime? nullableTime)
        {
            if (!nullableTime.HasValue)
                return "null";

            return nullableTime.Value.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
