/*
 * Matches an account's trades first-in-first-out while keeping today's trades apart from
 * historical ones. Each group is held in its own list, sorted by TradeByWhenSort and keyed by
 * UniqueIdentifier. _allTradeIDs records the TradeId of each of today's trades. Rematch first
 * matches today's trades among themselves, then runs a second pass over the leftovers plus every
 * historical trade, ordered by time. Modify and delete act only on today's list, by TransactionId,
 * and each ends in a Rematch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.Domain.Instruments.Data;
using QUAREVIA.Trader.Domain.OrderRouting.Account;

namespace QUAREVIA.Trader.Domain.OrderRouting.TradeMatching
{

    internal sealed class FIFOIntradayAwareTradeMatcher : TradeMatcherBase
    {
        #region Nested Types

        private sealed class TradeDataComparer : IComparer<ITrade>
        {
            /// <summary>
            /// Orders by When alone, so equal times compare as 0. Because List.Sort is unstable,
            /// trades with the same time may come out in any order.
            /// </summary>
            public static readonly IComparer<ITrade> Instance = new TradeDataComparer();

            private TradeDataComparer()
            {
            }

            public int Compare(ITrade lhs, ITrade rhs)
            {
                return DateTime.Compare(lhs.When, rhs.When);
            }
        }
        #endregion

        #region Fields
        private readonly SortingArrayList<ITrade, string> _tradesSinceLastStatement = new SortingArrayList<ITrade, string>(TradeByWhenSort.Instance);
        private readonly SortingArrayList<ITrade, string> _historicalTrades = new SortingArrayList<ITrade, string>(TradeByWhenSort.Instance);
        /// <summary>
        /// Only the keys matter; the values are null. It holds today's trades only, so
        /// ContainsTrade is false for historical ones.
        /// </summary>
        private readonly IDictionary<GatewayId, object> _allTradeIDs = new Dictionary<GatewayId, object>();
        #endregion

        #region Constructors
        public FIFOIntradayAwareTradeMatcher(IAccount account)
            : base(account)
        {
        }
        #endregion

        #region Methods
        protected override IList<ITrade> GetInitialSetOfTrades()
        {
            return CopyArrayListToArray(_tradesSinceLastStatement);
        }

        protected override void SetInitialSetOfTrades(IEnumerable<ITrade> trades)
        {
            _tradesSinceLastStatement.Clear();
            // _historicalTrades is not cleared here.
            _allTradeIDs.Clear();
            if (trades == null)
                return;
            AddTrades(trades, false);
        }

        protected override void AddTradeWithoutRematch(ITrade tradeBiz)
        {
            // Only trades since the last statement (Today) count as intraday; every other type
            // goes to the historical list.
            if (tradeBiz.TradeType == TradeType.Today)
            {
                // The trade is added to the list before its id is recorded, so a duplicate TradeId
                // still lands in the list; the caught ArgumentException only logs it.
                _tradesSinceLastStatement.Add(tradeBiz, tradeBiz.UniqueIdentifier);
                try
                {
                    _allTradeIDs.Add(tradeBiz.TradeId, null);
                }
                catch (ArgumentException e)
                {
                    ComponentHome<Core.Logger.ILogger>.GetComponent()
                        .Error("Matcher already processed trade with such TradeId " + tradeBiz.TradeId, e);
                }
            }
            else
            {
                _historicalTrades.Add(tradeBiz, tradeBiz.UniqueIdentifier);
            }
        }

        protected override void RecalculateAllTrades()
        {
            // Historical trades come first and today's trades follow, concatenated without
            // re-sorting.
            SetAllTradesArray(_historicalTrades.Concat(_tradesSinceLastStatement).ToList());
        }

        protected override void InitializeInternalSetOfTradesWithInstrument(IInstrument instrument)
        {
            // The foreach casts each trade to ITradeInternal, which throws InvalidCastException
            // for a trade that does not implement it.
            foreach (ITradeInternal trade in _tradesSinceLastStatement)
                trade.Instrument = instrument;
            foreach (ITradeInternal trade in _historicalTrades)
                trade.Instrument = instrument;
        }

        public override void ModifyTrade(ITrade tradeBiz)
        {
            if (tradeBiz.TradeType != TradeType.Today)
                throw new ApplicationException("Cannot modify a historical trade");

            // Removes every one of today's trades with that TransactionId, adds the new version,
            // then rematches everything.
            deleteTradeInternal(tradeBiz.TransactionId);
            AddTrade(tradeBiz);
            Rematch();
        }

        public override void DeleteTrade(GatewayId transactionID)
        {
            deleteTradeInternal(transactionID);
            CheckStillHaveManualFills(_tradesSinceLastStatement);
            Rematch();
        }

        public override void Rematch()
        {
            // Both result lists are rebuilt from scratch on every call.
            UnmatchedTrades.Clear();
            MatchedTrades.Clear();
            IList<ITrade> leftoverTrades = new List<ITrade>();
            DoFIFOMatch(_tradesSinceLastStatement, leftoverTrades);
            // The leftovers from the intraday pass join all historical trades and are re-sorted by
            // time before the second pass fills UnmatchedTrades.
            var newUnmatchedTrades = new List<ITrade>(leftoverTrades.Count + _historicalTrades.Count);
            newUnmatchedTrades.AddRange(leftoverTrades);
            newUnmatchedTrades.AddRange(_historicalTrades);
            newUnmatchedTrades.Sort(TradeDataComparer.Instance);
            DoFIFOMatch(newUnmatchedTrades, UnmatchedTrades);
            RecalculateArrays();
        }

        public override bool ContainsTrade(ITrade trade)
        {
            return _allTradeIDs.ContainsKey(trade.TradeId);
        }

        #region Implementation methods
        private void deleteTradeInternal(GatewayId transactionID)
        {
            // The index advances only when nothing is removed, since RemoveAt shifts later items
            // down. Example: for [A tx1, B tx1, C tx2] removing tx1, A goes at index 0, B moves to
            // 0 and goes, then C stays and i becomes 1.
            for (int i = 0; i < _tradesSinceLastStatement.Count; )
            {
                ITrade currentTrade = _tradesSinceLastStatement.GetKey(i);
                if (currentTrade.TransactionId == transactionID)
                {
                    _allTradeIDs.Remove(currentTrade.TradeId);
                    _tradesSinceLastStatement.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }
        }
        #endregion
        #endregion
    }
}
