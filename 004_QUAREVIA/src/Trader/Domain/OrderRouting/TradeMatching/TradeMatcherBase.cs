/*
 * Base for per-account trade matchers; it keeps the account, the current instrument and published
 * snapshot lists that the public getters return. A subclass owns the raw trade store and
 * implements Rematch. Rematch is expected to fill MatchedTrades and UnmatchedTrades, for example
 * through DoFIFOMatch, and then call RecalculateArrays. That call copies the working lists into
 * the snapshots and has the subclass refresh the all-trades list, which also recomputes the option
 * premium. Setting Instrument pushes the instrument into every matched, unmatched and stored trade
 * and decides whether a premium is tracked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.Domain.Instruments.Data;
using QUAREVIA.Trader.Domain.OrderRouting.Account;
using QUAREVIA.Trader.Domain.OrderRouting.Order;

namespace QUAREVIA.Trader.Domain.OrderRouting.TradeMatching
{
    internal abstract class TradeMatcherBase
    {
        public TradeMatcherBase(IAccount account)
        {
            // A null account is rejected at once because AddTrade compares every incoming trade's
            // AccountId against it.
            if (account == null)
            {
                throw new ArgumentNullException("account");
            }

            _account = account;
        }

        public IEnumerable<ITrade> GetAllTrades()
        {
            return _allTradesArray;
        }

        public IEnumerable<MatchedTrade> GetMatches()
        {
            return _matchesArray;
        }

        public IEnumerable<ITrade> GetMatchedTrades()
        {
            return _matchedTradesArray;
        }

        public IEnumerable<ITrade> GetUnmatchedTrades()
        {
            return _unmatchedTradesArray;
        }

        /// <summary>
        /// With rematch set to true, each trade triggers its own full Rematch. With false, the
        /// caller must call Rematch once at the end.
        /// </summary>
        public void AddTrades(IEnumerable<ITrade> tradeBizs, bool rematch)
        {
            foreach (ITrade tradeBiz in tradeBizs)
            {
                AddTrade(tradeBiz, rematch);
            }
        }

        public void AddTrades(IEnumerable<ITrade> tradeBizs)
        {
            AddTrades(tradeBizs, true);
        }

        public virtual void AddTrade(ITrade tradeBiz)
        {
            AddTrade(tradeBiz, true);
        }

        public virtual void AddTrade(ITrade tradeBiz, bool rematch)
        {
            // The account check runs before any state changes, so a rejected trade leaves the
            // matcher untouched.
            if (tradeBiz.AccountId != _account.AccountId)
            {
                throw new ApplicationException(String.Format("Account ID for trade ({0}) does not match the account id for this trade matcher ({1})",
                    tradeBiz.AccountId, _account.AccountId));
            }

            // The flag is only ever raised here. It is lowered only by ClearOutdatedManualFills
            // and CheckStillHaveManualFills.
            if (!_hasManualFills && tradeBiz is ManualTrade)
            {
                _hasManualFills = true;
            }

            // The trade must implement ITradeInternal, otherwise the cast throws
            // InvalidCastException.
            AddTradeInternal((ITradeInternal) tradeBiz, rematch);
        }

        public abstract void Rematch();
        public abstract void ModifyTrade(ITrade updatedTradeBiz);
        public abstract void DeleteTrade(GatewayId transactionID);

        protected abstract IList<ITrade> GetInitialSetOfTrades();
        protected abstract void SetInitialSetOfTrades(IEnumerable<ITrade> trades);
        public abstract bool ContainsTrade(ITrade trade);

        /// <summary>
        /// Keeps every non-manual trade, and keeps a manual trade only when
        /// CheckManualFillDateIsValid accepts its When against lastStatementDate. The kept trades
        /// then replace the store, followed by one Rematch.
        /// </summary>
        public void ClearOutdatedManualFills(DateTime lastStatementDate)
        {
            IList<ITrade> trades = GetInitialSetOfTrades();
            IList<ITrade> tradesToLeave = new List<ITrade>();
            foreach (ITrade trade in trades)
            {
                var manualTrade = trade as ManualTrade;
                if(manualTrade == null || ManualTrade.CheckManualFillDateIsValid(manualTrade.When, lastStatementDate))
                {
                    tradesToLeave.Add(trade);
                }
            }
            ITrade[] tradesArray = tradesToLeave.ToArray();
            // The flag is reset before re-adding so that AddTrade raises it again only if a manual
            // trade survived the filter.
            _hasManualFills = false;
            SetInitialSetOfTrades(tradesArray);
            Rematch();
        }

        public IInstrument Instrument
        {
            get { return _instrument; }
            set
            {
                _instrument = value;

                // Stamps the new instrument on the existing matches, leftovers and stored trades.
                // After that it decides whether premium applies and recomputes it with the new
                // PriceMultiplier.
                foreach (MatchedTrade matchedTrade in MatchedTrades)
                {
                    matchedTrade.Instrument = _instrument;
                }
                foreach (TradeImpl unmatchedTrade in UnmatchedTrades)
                {
                    unmatchedTrade.Instrument = _instrument;
                }

                InitializeInternalSetOfTradesWithInstrument(_instrument);
                // Premium is tracked only for a non-null option instrument whose metadata has
                // CanHaveMvo set.
                _hasPremium = Instrument != null && Instrument.IsOptionInstrument() && Instrument.GetMetadata().CanHaveMvo;
                recalculateOptionPremium();
            }
        }

        private readonly IAccount _account;

        public bool HasManualFills
        {
            get { return _hasManualFills; }
        }

        public IAccount Account { get { return _account; } }

        private IInstrument _instrument;
        private bool _hasManualFills;

        /// <summary>
        /// These snapshot lists are what the getters return. RecalculateArrays replaces them with
        /// new lists rather than editing them, so a reference taken earlier keeps the old contents.
        /// </summary>
        private IList<MatchedTrade> _matchesArray = new List<MatchedTrade>();
        private IList<ITrade> _unmatchedTradesArray = new List<ITrade>();
        private IList<ITrade> _matchedTradesArray = new List<ITrade>();
        private IList<ITrade> _allTradesArray = new List<ITrade>();

        /// <summary>
        /// Working lists that Rematch rebuilds; they are published to the snapshots only through
        /// RecalculateArrays.
        /// </summary>
        protected IList<MatchedTrade> MatchedTrades = new List<MatchedTrade>();
        protected IList<ITrade> UnmatchedTrades = new List<ITrade>();
        protected abstract void AddTradeWithoutRematch(ITrade tradeBiz);

        /// <summary>
        /// Flattens each match into its long leg and then its short leg, so this list holds two
        /// entries per match.
        /// </summary>
        private void recalculateMatchedTrades(IEnumerable<MatchedTrade> matched)
        {
            _matchedTradesArray = new List<ITrade>();

            foreach (MatchedTrade matchedTrade in matched)
            {
                _matchedTradesArray.Add((ITrade)matchedTrade.LongTrade);
                _matchedTradesArray.Add((ITrade)matchedTrade.ShortTrade);
            }
        }

        private void recalculateUnmatchedTrades(IEnumerable<ITrade> unmatchedTradesArrayList)
        {
            _unmatchedTradesArray = new List<ITrade>(unmatchedTradesArrayList);
        }

        private void recalculateMatches(IEnumerable<MatchedTrade> matchedTrades)
        {
            _matchesArray = new List<MatchedTrade>(matchedTrades);
        }

        protected void AddTradeInternal(ITradeInternal tradeBiz)
        {
            AddTradeInternal(tradeBiz, true);
        }

        protected void AddTradeInternal(ITradeInternal tradeBiz, bool rematch)
        {
            // Stamps the current instrument before storing the trade, so new trades agree with the
            // ones the Instrument setter updated.
            tradeBiz.Instrument = _instrument;

            AddTradeWithoutRematch(tradeBiz);

            if (rematch)
            {
                Rematch();
            }
        }

        /// <summary>
        /// Sorts trades into longs (LongValue above zero) and shorts (everything else, zero
        /// included), keeping the input order, then walks both lists with two cursors. Each step
        /// matches the smaller remaining quantity and records a MatchedTrade built from GetPrice
        /// portions. Example: longs with 5 and 3 remaining and shorts with 4 and 4 give matches of
        /// 4, then 1, then 3, and no leftovers. This method clears unmatchedTrades but not
        /// MatchedTrades, so the caller has to clear that list first.
        /// </summary>
        protected void DoFIFOMatch(IEnumerable<ITrade> allTrades, IList<ITrade> unmatchedTrades)
        {
            unmatchedTrades.Clear();

            IList<TradeHolder> longHolders = new List<TradeHolder>();
            IList<TradeHolder> shortHolders = new List<TradeHolder>();

            foreach (ITrade tradeBiz in allTrades)
            {
                if (tradeBiz.LongValue > 0)
                {
                    longHolders.Add(new TradeHolder(tradeBiz));
                }
                else
                {
                    shortHolders.Add(new TradeHolder(tradeBiz));
                }
            }

            int longPosition = 0;
            int shortPosition = 0;
            // The loop stops as soon as either side runs out.
            while (longPosition < longHolders.Count && shortPosition < shortHolders.Count)
            {
                TradeHolder longHolder = longHolders[longPosition];
                TradeHolder shortHolder = shortHolders[shortPosition];

                int matchedQuantity = Math.Min(longHolder.RemainingQuantity, shortHolder.RemainingQuantity);
                MatchedTrade matchedTrade = new MatchedTrade(longHolder.Trade.GetPrice(matchedQuantity, 0),
                                                             shortHolder.Trade.GetPrice(0, matchedQuantity));
                matchedTrade.Instrument = Instrument;

                MatchedTrades.Add(matchedTrade);

                longHolder.RemainingQuantity -= matchedQuantity;
                shortHolder.RemainingQuantity -= matchedQuantity;

                // Both cursors can advance in the same step when the two remaining quantities are
                // equal.
                if (longHolder.RemainingQuantity == 0)
                {
                    longPosition++;
                }

                if (shortHolder.RemainingQuantity == 0)
                {
                    shortPosition++;
                }

            }

            if (longPosition < longHolders.Count && shortPosition < shortHolders.Count)
            {
                throw new ApplicationException("There are unmatched long and short trades left after matching.");
            }
            else if (longPosition < longHolders.Count)
            {
                // Leftover longs: a partly matched trade is replaced by a GetPrice portion for its
                // remainder, stamped with the instrument, while untouched trades are added as they
                // are.
                for (int i = longPosition; i < longHolders.Count; ++i)
                {
                    TradeHolder holder = longHolders[i];
                    if (holder.RemainingQuantity != holder.Trade.Quantity)
                    {
                        ITradeInternal tradeBiz = holder.Trade.GetPrice(holder.RemainingQuantity, 0);
                        tradeBiz.Instrument = Instrument;
                        unmatchedTrades.Add(tradeBiz);
                    }
                    else
                    {
                        unmatchedTrades.Add(holder.Trade);
                    }
                }
            }
            else if (shortPosition < shortHolders.Count)
            {
                // Same handling for leftover shorts, with the remainder passed as the second
                // GetPrice argument.
                for (int i = shortPosition; i < shortHolders.Count; ++i)
                {
                    TradeHolder holder = shortHolders[i];
                    if (holder.RemainingQuantity != holder.Trade.Quantity)
                    {
                        ITradeInternal tradeBiz = holder.Trade.GetPrice(0, holder.RemainingQuantity);
                        tradeBiz.Instrument = Instrument;
                        unmatchedTrades.Add(tradeBiz);
                    }
                    else
                    {
                        unmatchedTrades.Add(holder.Trade);
                    }
                }
            }
        }

        protected abstract void RecalculateAllTrades();

        /// <summary>
        /// The premium sums over the all-trades list, so it has to be recomputed whenever that list
        /// is replaced.
        /// </summary>
        protected void SetAllTradesArray(IList<ITrade> value)
        {
            _allTradesArray = value;
            recalculateOptionPremium();
        }

        protected abstract void InitializeInternalSetOfTradesWithInstrument(IInstrument instrument);

        /// <summary>
        /// The premium is PriceMultiplier times the sum over Today trades only, counting longs as
        /// minus AmountOfMoneySpend and shorts as plus. Example: multiplier 100, a long spending
        /// 2.5 and a short taking 1.0 give 100 × (−2.5 + 1.0) = −150. Without an instrument or a
        /// premium it is null.
        /// </summary>
        private void recalculateOptionPremium()
        {
            if (Instrument != null && _hasPremium)
            {
                _optionPremium = Instrument.PriceMultiplier*
                                 _allTradesArray.Where(trade => trade.TradeType == TradeType.Today)
                                     .Sum(
                                         trade =>
                                         trade.LongValue > 0
                                             ? -trade.AmountOfMoneySpend
                                             : trade.AmountOfMoneySpend);
            }
            else
            {
                _optionPremium = null;
            }
        }

        public decimal? OptionPremium
        {
            get { return _optionPremium; }
        }

        private decimal? _optionPremium;
        private bool _hasPremium;

        protected void CheckStillHaveManualFills(IEnumerable<ITrade> trades)
        {
            // Recomputed from scratch, so unlike AddTrade this can also turn the flag off.
            _hasManualFills = trades.Any(trade => trade.IsManualTrade());
        }

        /// <summary>
        /// Order: the matches, then their legs, then the leftovers, then the subclass's all-trades
        /// list, which in turn recomputes the premium.
        /// </summary>
        protected void RecalculateArrays()
        {
            recalculateMatches(MatchedTrades);
            recalculateMatchedTrades(MatchedTrades);
            recalculateUnmatchedTrades(UnmatchedTrades);
            RecalculateAllTrades();
        }

        protected static IList<ITrade> CopyArrayListToArray(IEnumerable<ITrade> arrayList)
        {
            // Returns a new list, so the snapshot does not share storage with the subclass's own
            // collection.
            return new List<ITrade>(arrayList);
        }
    }
}
