/*
 * Holds a serializable snapshot of a manual trade's fields, filled from an ITrade or set directly,
 * so it can be validated and turned back into a trade. The live trade reference is not serialized.
 * After deserialization, GetManualTrade rebuilds a ManualTrade from the stored fields and keeps it
 * for later calls.
 */
using System;
using System.Collections.Generic;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.Domain.OrderRouting.Utility;

namespace QUAREVIA.Trader.Domain.OrderRouting.TradeMatching
{
    [Serializable]
    public sealed class ManualTradeContainer
    {
        public int AccountID;
        public DateTime FillTime;
        public int LongValue;
        public int ShortValue;
        public string FullSymbol;
        public decimal TradePrice;
        public string DisplayPrice;
        public string Currency;
        public DateTime StatementDate;

        /// <summary>
        /// Set by the ITrade constructor or on the first GetManualTrade call, and empty after
        /// deserialization.
        /// </summary>
        [NonSerialized]
        private ITrade _trade;

        public ManualTradeContainer()
        {
        }

        public ManualTradeContainer(ITrade trade)
        {
            if (trade == null)
            {
                throw new ArgumentNullException("trade");
            }

            _trade = trade;
            AccountID = trade.AccountId;
            Currency = trade.CurrencySymbol;
            DisplayPrice = trade.DisplayPrice;
            FillTime = trade.When;
            FullSymbol = trade.FullSymbol;
            LongValue = trade.LongValue;
            ShortValue = trade.ShortValue;
            TradePrice = trade.InitialTradePrice;
            StatementDate = trade.StatementDate;
        }

        public bool IsValid()
        {
            // Rejects an account ID of zero or Int32.MinValue, empty currency, price text or
            // symbol, an unset fill time, a trade with neither long nor short quantity, and a
            // price that DecimalUtilities treats as null.
            return AccountID != Int32.MinValue && AccountID != 0 &&
                   !String.IsNullOrEmpty(Currency) &&
                   !String.IsNullOrEmpty(DisplayPrice) &&
                   FillTime != DateTime.MinValue &&
                   !String.IsNullOrEmpty(FullSymbol) &&
                   (LongValue > 0 || ShortValue > 0) &&
                   !DecimalUtilities.IsNull(TradePrice);
        }

        public bool IsValid(IList<Int32> accountIDs)
        {
            // Also requires the account to be in the given list; a valid trade for any other
            // account fails.
            return IsValid() && accountIDs.Contains(AccountID);
        }

        public ITrade GetManualTrade(IOrderRoutingSettings orderRoutingSettings)
        {
            if (_trade == null)
            {
                // An unset statement date falls back to the fill time.
                _trade = new ManualTrade(FillTime, FullSymbol, LongValue, ShortValue, TradePrice, AccountID, Currency, DisplayPrice, DateTime.MinValue != StatementDate ? StatementDate : FillTime, orderRoutingSettings);
            }
            return _trade;
        }
    }
}
