/*
 * Matches one account's trades first-in-first-out, keeping them in a list sorted by
 * TradeByWhenSort and keyed by each trade's UniqueIdentifier. It also keeps a set of the TradeIds
 * of trades typed Today, and ContainsTrade answers from that set. Adding, modifying and deleting
 * trades each change the sorted list and then rematch through the base class. Rematch clears the
 * base working lists, runs DoFIFOMatch over the sorted list and calls RecalculateArrays. That call
 * in turn uses RecalculateAllTrades to publish a fresh copy of the sorted list as the all-trades
 * view.
 */
using System.Collections.Generic;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.Domain.Instruments.Data;
using QUAREVIA.Trader.Domain.OrderRouting.Account;
using QUAREVIA.Trader.Domain.OrderRouting.Order;

namespace QUAREVIA.Trader.Domain.OrderRouting.TradeMatching
{
    internal sealed class FIFOChronologicalTradeMatcher : TradeMatcherBase
    {
        public FIFOChronologicalTradeMatcher(IAccount account) : base(account)
        {
        }

        protected override IList<ITrade> GetInitialSetOfTrades()
        {
            return CopyArrayListToArray(_allTrades);
        }

        /// <summary>
        /// Clears the sorted list and the ID set, so a null argument leaves the matcher empty.
        /// Trades are re-added without rematching, so the caller must call Rematch afterwards, as
        /// ClearOutdatedManualFills does. Re-adding goes through AddTrade, which checks the account
        /// and sets the manual-fill flag again.
        /// </summary>
        protected override void SetInitialSetOfTrades(IEnumerable<ITrade> trades)
        {
            _allTrades.Clear();
            _allTradeIDs.Clear();
            if(trades == null)
            {
                return;
            }
            AddTrades(trades, false);
        }

        /// <summary>
        /// Holds every trade, historical and current, in the order TradeByWhenSort gives, so
        /// DoFIFOMatch sees the oldest trades first.
        /// </summary>
        private readonly SortingArrayList<ITrade, string> _allTrades = new SortingArrayList<ITrade, string>(TradeByWhenSort.Instance);
        /// <summary>
        /// Used as a set: the values are always null, and only the keys (TradeIds of Today trades)
        /// matter.
        /// </summary>
        private readonly IDictionary<GatewayId, object> _allTradeIDs = new Dictionary<GatewayId, object>();

        protected override void AddTradeWithoutRematch(ITrade tradeBiz)
        {
            _allTrades.Add(tradeBiz, tradeBiz.UniqueIdentifier);

            if (tradeBiz.TradeType == TradeType.Today)
            {
                try
                {
                    // Dictionary.Add throws ArgumentException on a repeated TradeId. The duplicate
                    // is only logged, and the trade added to the sorted list above stays there.
                    _allTradeIDs.Add(tradeBiz.TradeId, null);
                }
                catch (System.ArgumentException ex)
                {
                    ComponentHome<ILogger>.GetComponent().Error(string.Format("Matcher already processed trade with such TradeId {0}", tradeBiz.TradeId), ex);
                }
            }
        }

        protected override void RecalculateAllTrades()
        {
            SetAllTradesArray(GetInitialSetOfTrades());
        }

        protected override void InitializeInternalSetOfTradesWithInstrument(IInstrument instrument)
        {
            // Each stored trade is cast to ITradeInternal so its Instrument can be set; a trade
            // that does not implement it would throw here.
            foreach (ITradeInternal trade in _allTrades)
            {
                trade.Instrument = instrument;
            }
        }

        public override void ModifyTrade(ITrade tradeBiz)
        {
            if (tradeBiz.TradeType != TradeType.Today)
            {
                // We could handle this, but we don't see why an order would be modifying a historical trade.

                throw new System.ApplicationException("Cannot modify a historical trade");
            }

            // Removes every stored trade with the same TransactionId before adding the new
            // version. AddTrade already rematches, and the Rematch below then runs a second time.
            deleteTradeInternal(tradeBiz.TransactionId);
            AddTrade(tradeBiz);
            Rematch();
        }

        public override void DeleteTrade(GatewayId transactionID)
        {
            deleteTradeInternal(transactionID);
            // The deleted trade may have been the last manual one, so the flag is recomputed from
            // the remaining trades.
            CheckStillHaveManualFills(_allTrades);

            Rematch();
        }

        public override void Rematch()
        {
            UnmatchedTrades.Clear();
            MatchedTrades.Clear();

            DoFIFOMatch(_allTrades, UnmatchedTrades);

            RecalculateArrays();
        }

        public override bool ContainsTrade(ITrade trade)
        {
            return _allTradeIDs.ContainsKey(trade.TradeId);
        }

        /// <summary>
        /// Removes all trades whose TransactionId matches, not just the first one. The index
        /// advances only when nothing was removed, because RemoveAt shifts the later entries down
        /// into slot i.
        /// </summary>
        private void deleteTradeInternal(GatewayId transactionID)
        {
            int i = 0;
            while (i < _allTrades.Count)
            {
                ITrade key = _allTrades.GetKey(i);
                if (key.TransactionId == transactionID)
                {
                    _allTradeIDs.Remove(key.TradeId);
                    _allTrades.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }
        }
    }
}
