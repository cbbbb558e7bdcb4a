/*
 * Holds one account's headline figures in one currency as nullable decimals and folds other
 * summaries into a running total. A caller builds a total with the constructor, then calls
 * AddAndAssign once for each source summary. Each source's CurrencyRate converts its values into
 * the total's currency. Because this is a mutable struct, AddAndAssign changes only the variable
 * it is called on, so a total reached through a copy is not updated. Equality compares field
 * values, while hashing uses only the currency symbol.
 */
using System;
using log4net;

namespace QUAREVIA.Trader.Domain.OrderRouting.AccountSummary
{
    ///	<remarks>
    ///	AccountSummaryData is a structure similar to a class defining the most visible
    ///	attributes ofan account that an account-oriented application displays.
    /// </remarks>
    public struct AccountSummaryData
    {
        /// <summary>
        /// initialAttrsValue seeds every nullable figure, CurrencyRate included. Pass 0 for a total
        /// that will be accumulated. With the default null, every lifted += in AddAndAssign yields
        /// null, so the sum stays null however many summaries are added.
        /// </summary>
        public AccountSummaryData(string currencySymbol, decimal? initialAttrsValue = null)
        {
            if (currencySymbol == null)
                throw new ArgumentNullException("currencySymbol");
            Balance = initialAttrsValue;
            PreviousDayBalance = initialAttrsValue;
            NetLiquidity = initialAttrsValue;
            OTE = initialAttrsValue;
            GatewayBasedOTE = initialAttrsValue;
            TotalOTEAndPL = initialAttrsValue;
            TotalOteMvoAndPl = initialAttrsValue;
            OteMvo = initialAttrsValue;
            MVO = initialAttrsValue;
            GatewayBasedMVO = initialAttrsValue;
            UPL = initialAttrsValue;
            ProfitLoss = initialAttrsValue;
            GatewayBasedProfitLoss = initialAttrsValue;
            CashExcess = initialAttrsValue;
            Collateral = initialAttrsValue;
            CurrencyRate = initialAttrsValue;
            PurchasingPower = initialAttrsValue;
            TotalMarginValue = initialAttrsValue;
            YesterdayBasedOte = initialAttrsValue;
            CurrencySymbol = currencySymbol;
            HasManualFills = false;
            InstrumentError = Position.InstrumentError.NoError;
        }

        /// <summary>
        /// Set at construction and never changed by AddAndAssign, so the total keeps its own
        /// currency while sources in other currencies are added into it.
        /// </summary>
        public readonly string CurrencySymbol;

        public decimal? Balance;
        public decimal? PreviousDayBalance;
        public decimal? NetLiquidity;
        public decimal? OTE;
        public decimal? GatewayBasedOTE;
        public decimal? TotalOTEAndPL;
        public decimal? OteMvo;
        public decimal? TotalOteMvoAndPl;
        public decimal? MVO;
        public decimal? GatewayBasedMVO;
        public decimal? UPL;
        public decimal? ProfitLoss;
        public decimal? GatewayBasedProfitLoss;
        public decimal? CashExcess;
        public decimal? Collateral;
        public decimal? CurrencyRate;
        public bool HasManualFills;
        public decimal? YesterdayBasedOte;
        public decimal? PurchasingPower;
        public decimal? TotalMarginValue;
        public Position.InstrumentError InstrumentError;

        /// <summary>
        /// Adds summ into this instance after scaling each figure by summ.CurrencyRate. For
        /// example, Balance 100 plus summ.Balance 50 at rate 2 gives 200. A null on either side
        /// makes that field null. CurrencyRate, PurchasingPower and TotalMarginValue are left
        /// unchanged.
        /// </summary>
        public void AddAndAssign(AccountSummaryData summ)
        {
            if(summ.CurrencyRate != null)
            {
                Balance += summ.Balance*summ.CurrencyRate;
                PreviousDayBalance += summ.PreviousDayBalance*summ.CurrencyRate;
                NetLiquidity += summ.NetLiquidity*summ.CurrencyRate;
                OTE += summ.OTE*summ.CurrencyRate;
                GatewayBasedOTE += summ.GatewayBasedOTE*summ.CurrencyRate;
                TotalOTEAndPL += summ.TotalOTEAndPL*summ.CurrencyRate;
                MVO += summ.MVO*summ.CurrencyRate;
                GatewayBasedMVO += summ.GatewayBasedMVO*summ.CurrencyRate;
                TotalOteMvoAndPl += summ.TotalOteMvoAndPl*summ.CurrencyRate;
                OteMvo += summ.OteMvo*summ.CurrencyRate;
                UPL += summ.UPL*summ.CurrencyRate;
                ProfitLoss += summ.ProfitLoss*summ.CurrencyRate;
                GatewayBasedProfitLoss += summ.GatewayBasedProfitLoss*summ.CurrencyRate;
                CashExcess += summ.CashExcess*summ.CurrencyRate;
                Collateral += summ.Collateral*summ.CurrencyRate;
                YesterdayBasedOte += summ.YesterdayBasedOte*summ.CurrencyRate;
                // Flags accumulate: manual fills in any source mark the total, and error values
                // merge with bitwise OR.
                HasManualFills = HasManualFills || summ.HasManualFills;
                InstrumentError |= summ.InstrumentError;
                return;
            }
            // A source without a rate cannot be converted, so every summed figure is cleared to
            // null and both flags reset. Later calls then keep those figures null, because null
            // plus anything stays null.
            Balance = null;
            PreviousDayBalance = null;
            NetLiquidity = null;
            OTE = null;
            GatewayBasedOTE = null;
            TotalOTEAndPL = null;
            TotalOteMvoAndPl = null;
            OteMvo = null;
            MVO = null;
            GatewayBasedMVO = null;
            UPL = null;
            ProfitLoss = null;
            GatewayBasedProfitLoss = null;
            CashExcess = null;
            Collateral = null;
            YesterdayBasedOte = null;
            HasManualFills = false;
            InstrumentError = Position.InstrumentError.NoError;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is AccountSummaryData))
                return false;
            return Equals((AccountSummaryData)obj);
        }

        public bool Equals(AccountSummaryData data)
        {
            // Nullable fields compare equal when both are null. PurchasingPower and
            // TotalMarginValue are not part of the comparison.
            return Balance==data.Balance && PreviousDayBalance == data.PreviousDayBalance && NetLiquidity == data.NetLiquidity &&
                   OTE == data.OTE && GatewayBasedOTE == data.GatewayBasedOTE && TotalOTEAndPL == data.TotalOTEAndPL &&
                   TotalOteMvoAndPl == data.TotalOteMvoAndPl && OteMvo == data.OteMvo && MVO == data.MVO &&
                   GatewayBasedMVO == data.GatewayBasedMVO &&  UPL == data.UPL && ProfitLoss == data.ProfitLoss &&
                   GatewayBasedProfitLoss == data.GatewayBasedProfitLoss && CashExcess == data.CashExcess &&
                   Collateral == data.Collateral && CurrencyRate == data.CurrencyRate && CurrencySymbol == data.CurrencySymbol &&
                   HasManualFills == data.HasManualFills && YesterdayBasedOte == data.YesterdayBasedOte &&
                   InstrumentError == data.InstrumentError;
        }

        public override int GetHashCode()
        {
            // Only the symbol is hashed, which stays consistent with Equals because equal values
            // always share it.
            return CurrencySymbol.GetHashCode();
        }
    }
}
