/*
 * Pairs a long trade with a short trade of the same symbol and size and derives the profit or loss
 * of closing one against the other. The constructor rejects mismatched pairs. Setting Instrument
 * pushes it to both trades before the figures are computed, and until then ProfitLoss and
 * TrueProfitLoss stay null.
 */
using System;
using QUAREVIA.Trader.Domain.Instruments.Data;

namespace QUAREVIA.Trader.Domain.OrderRouting.TradeMatching
{
	sealed class MatchedTrade
	{
		public readonly ITradeInternal LongTrade;
		public readonly ITradeInternal ShortTrade;

        private IInstrument _instrument;
        
		public MatchedTrade(ITradeInternal longSide, ITradeInternal shortSide)
		{
			if (longSide.FullSymbol != shortSide.FullSymbol)
				throw new ArgumentException(
					String.Format("longTrade is on {0}, while shortTrade is on {1}",
						longSide.FullSymbol, shortSide.FullSymbol));
			if (longSide.LongValue <= 0)
				throw new ArgumentException("longSide trade must be long!");
			if (shortSide.ShortValue <= 0)
				throw new ArgumentException("shortSide trade must be short!");
			if (longSide.LongValue != shortSide.ShortValue)
				throw new ArgumentException(String.Format(
					"Size must be the same, longTrade is long {0}, while shortTrade is short {1}",
						longSide.LongValue, shortSide.ShortValue));
			LongTrade = longSide;
			ShortTrade = shortSide;
		}

	    public IInstrument Instrument
	    {
	        get { return _instrument; }
	        set
	        {
	            LongTrade.Instrument = ShortTrade.Instrument = _instrument = value;
	            UpdateTradePrice();
                recalculateProffitLoss();
	        }
	    }
		public decimal? ProfitLoss { get; private set; }
		public decimal? TrueProfitLoss { get; private set; }

		public string Currency
		{
			get
			{
				if (_instrument == null)
				    return null;

			    string currency = _instrument.GetMetadata().Currency;
			    return string.IsNullOrEmpty(currency) ? null : currency;
			}
		}

        private void recalculateProffitLoss()
        {
            if (_instrument == null)
                return;

            // Sell price minus buy price, scaled by the multiplier and the matched quantity. For
            // example, short at 105, long at 100, multiplier 50 and size 2 give 500.
            // TrueProfitLoss repeats this with the initial prices.
            ProfitLoss = (ShortTrade.TradePrice - LongTrade.TradePrice)*_instrument.PriceMultiplier*ShortTrade.ShortValue;
            TrueProfitLoss = (ShortTrade.InitialTradePrice - LongTrade.InitialTradePrice) * _instrument.PriceMultiplier * ShortTrade.ShortValue;
        }

		/// <summary>
		/// Call this after trade prices change to refresh both figures. It does nothing until an
		/// instrument is set.
		/// </summary>
		public void UpdateTradePrice()
		{
            recalculateProffitLoss();
		}
	}
}
