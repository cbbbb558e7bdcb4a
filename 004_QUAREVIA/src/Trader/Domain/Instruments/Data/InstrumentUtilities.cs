/*
 * Static helpers for instruments: one builds a sortable gateway symbol, one turns a contract month
 * letter into a localized month abbreviation, and others compute trailing order offsets. The
 * offset methods resolve the symbol through the instrument manager component, pick a market price,
 * and pass it to one shared subtraction. For limits, the price follows the trailing peg. Where
 * that price is missing, GetMarketPrice is used instead; it takes bid or ask, then last trade,
 * then current price, then zero.
 */
using System;
using System.Globalization;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.Domain.Instruments.Data.Metadata;
using QUAREVIA.Trader.Domain.Instruments.InstrumentManager;
using QUAREVIA.Trader.Domain.Instruments.SymbolEnablement;

namespace QUAREVIA.Trader.Domain.Instruments.Data
{
	/// <summary>Helper class with utility functions for <see cref="IInstrument"/></summary>
	public static class InstrumentUtilities
    {
	    #region Constants and fields

	    private const string CONTRACT_MONTHS = "FGHJKMNQUVXZ";
        #endregion

        #region IInstrument helper methods

        /// <summary>Adds P or C (as appropriate) to the option type and the expiration date suffix to the gateway symbol.</summary>
        public static string GetSymbolInGatewayFormatWithExpirationDate(IInstrument instrument)
        {
            // A null instrument yields an empty string rather than an exception.
            if (instrument == null)
            {
                return string.Empty;
            }

            string expirationDate = getExpirationDate(instrument);
            // The priority is zero-padded to two digits, so a Put gives "02".
            string priority = string.Format("{0:00}", getPriorityForSorting(instrument.InstrumentType));

            string[] parts = instrument.GetGatewayNameParts();
            if (parts.Length > 0)
            {
                // Putting the priority first makes the joined strings sort futures first, then
                // calls, then puts.
                parts[0] = priority; // per CPP behavior changing the first element related to deffs.cpp
            }

            // The date replaces the fourth part only if there is a date and at least four parts.
            // The yyyyMMdd form keeps text order equal to date order.
            if (!string.IsNullOrEmpty(expirationDate) && parts.Length >= 4)
            {
                parts[3] = expirationDate; // insert expiration date instead of contract month
            }

            // The parts are joined with no separator.
            return string.Concat(parts);
        }
        #endregion

        #region Public utility methods

        public static string GetContractMonthName(string[] gatewayNameParts, CultureInfo cultureInfo)
        {
            // With fewer than four parts there is no month part, so the result is empty. Otherwise
            // the fourth part must be non-empty, because its first character is read.
            if (gatewayNameParts.Length < 4)
            {
                return String.Empty;
            }

            // IndexOf gives -1 for an unknown letter, which becomes 0 here. For 'H' at index 3 the
            // result is 4, so the culture's April abbreviation is returned.
            var contractMonthNumber = CONTRACT_MONTHS.IndexOf(gatewayNameParts[3][0]) + 1;

            if (contractMonthNumber <= 0)
            {
                return String.Empty;
            }

            // The month number is 1 to 12 at this point. The name is upper-cased invariantly
            // whatever the culture.
            return cultureInfo.DateTimeFormat.GetAbbreviatedMonthName(contractMonthNumber).ToUpperInvariant();
        }

        /// <summary>Get the BBA for the instrument</summary>
        public static ScaledPrice GetMarketPrice(string symbol, OrderSide side)
        {
            var instrument = ComponentHome<IInstrumentManager>.GetComponent().GetResolvedByFullNameInstrument(symbol);

            if (instrument != null)
            {
                // A buy reads the best bid and a sell the best ask. If that is null, last trade,
                // then current price, then zero are tried in turn.
                var price = side == OrderSide.Buy ? instrument.BestBid : instrument.BestAsk;
                if (price == null)
                {
                    price = instrument.LastTrade ?? instrument.CurrentPrice ??
                            ScaledPrice.CreateScaledPriceSafe(0);
                }

                return price;
            }

            // A symbol the instrument manager cannot resolve gives a zero price.
            return ScaledPrice.CreateScaledPriceSafe(0);
        }

        /// <summary>
        /// Calculate trail offset price for the limit
        /// </summary>
        public static ScaledPrice GetTrailLimitOffset(string symbol, OrderSide side, decimal primaryPrice, TrailingPeg trailingPeg)
        {
            // A buy inverts the sign. With primary 100 and market 98, the buy offset is -(100-98)
            // = -2.
            return getCommonTrailOffset(primaryPrice, getMarketPriceForTrailtingLimitOrder(symbol, side, trailingPeg), 
                side == OrderSide.Buy);
        }

        /// <summary>
        /// Calculate trail offset price for the stop
        /// </summary>
        public static ScaledPrice GetTrailStopOffset(string symbol, OrderSide side, decimal primaryPrice)
        {
            // The stop always uses the bid/ask fallback chain, and here a sell inverts the sign.
            return getCommonTrailOffset(primaryPrice, GetMarketPrice(symbol, side),
                side == OrderSide.Sell);
        }

        #endregion

        #region Private helper methods

        /// <summary>
        /// Calculate trail offset price
        /// </summary>
        private static ScaledPrice getCommonTrailOffset(decimal primaryPrice, ScaledPrice marketPrice, bool doInversion)
        {
            // The offset is primary minus market, negated when doInversion is set. Primary 50 and
            // market 52 give -2, or 2 inverted.
            decimal offset = (primaryPrice - ScaledPrice.GetDecimalPriceSafe(marketPrice)) *
                             (doInversion ? -1 : 1);

            return ScaledPrice.CreateScaledPriceSafe(offset);
        }

        /// <summary>Get priority for sorting.</summary>
        private static int getPriorityForSorting(InstrumentType type)
        {
            // Order is crucial here!
            switch (type)
            {
                case InstrumentType.Future: return 0; // priority for sorting
                case InstrumentType.Call: return 1;
                case InstrumentType.Put: return 2;
                // Other types are shifted by three so they follow the three fixed priorities,
                // provided their enum values are non-negative.
                default: return (int) type + 3;
            }
        }

        private static string getExpirationDate(IInstrument instrument)
        {
            // The future check comes first, so an instrument implementing both interfaces gets its
            // future expiration.
            var fut = instrument as IFutureInstrument;

            if (fut != null)
            {
                return fut.ExpirationDate.ToString("yyyyMMdd");
            }

            var opt = instrument as IOptionInstrument;

            if (opt != null)
            {
                return opt.ExpirationDate.ToString("yyyyMMdd");
            }

            return string.Empty;
        }

        /// <summary>
        /// Go to Metadata (DataServerInstrumentProvider) and get marketPrice. 
        /// If value isn't available falls back via Gateway (Account).
        /// If this isn't working either, 0 is the result.
        /// </summary>
        private static ScaledPrice getMarketPriceForTrailtingLimitOrder(string symbol, OrderSide side, TrailingPeg trailingPeg)
        {
            var instrument = ComponentHome<IInstrumentManager>.GetComponent().GetResolvedByFullNameInstrument(symbol);
            ScaledPrice price = null;

            if (instrument != null)
            {
                // The peg chooses which quote trails. An unlisted peg goes straight to the bid/ask
                // chain.
                switch (trailingPeg)
                {
                    case TrailingPeg.BestAsk:
                        price = instrument.BestAsk;
                        break;
                    case TrailingPeg.BestBid:
                        price = instrument.BestBid;
                        break;
                    case TrailingPeg.LastTrade:
                        price = instrument.LastAvailableTrade;
                        break;
                    default:
                        return GetMarketPrice(symbol, side);
                }
            }

            // A null peg price, or an unresolved instrument, falls back to GetMarketPrice, which
            // ends at zero.
            return price ?? GetMarketPrice(symbol, side);
        }
        #endregion
    }
}
