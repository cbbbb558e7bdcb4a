/*
 * Tracks the settlement prices and trading dates of an instrument's today and yesterday bars, as
 * read from InstrumentState. UpdateInfo copies the four values when the info is not yet valid or
 * when any value differs, logs the change at debug level and raises Changed with the owning
 * instrument; identical repeats do nothing. Reset clears everything to null, marks the info
 * invalid and raises Changed, whereas the constructor clears the values without raising the event.
 */
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using System;
using System.Text;

namespace QUAREVIA.Trader.Domain.Instruments.Data
{
	/// Encapsulates yesterday and today settlement prices and their trading dates
	public sealed class SettlementInfo
	{
         /// Validity of MarketInfoRequest
        public bool IsValid { get; private set; }

        /// Today snapshot's settlement price
        public ScaledPrice TodaySettlement { get; private set; }

        /// Yesterday bar's settlement price
        public ScaledPrice YesterdaySettlement { get; private set; }

        /// What exchange says is today trading date
        public DateTime? TodayTradingDate { get; private set; }

        /// What exchange says is yesterday trading date
        public DateTime? YesterdayTradingDate { get; private set; }

        /// Event fired whenever any data in the info is changed
        public event Action<IInstrument> Changed;

        internal void UpdateInfo(InstrumentState state, string updateReason)
        {
            // The first update after construction or Reset always applies, even if every value is
            // null; later updates apply only when stateChanged finds a difference.
            if (IsValid && !stateChanged(state))
            {
                return;
            }

            IsValid = true;

            YesterdayTradingDate = state.YesterdayBar.TradingDate;
            YesterdaySettlement = state.YesterdayBar.Settlement;
            TodayTradingDate = state.TodayBar.TradingDate;
            TodaySettlement = state.TodayBar.Settlement;

            if (_logger.IsDebugEnabled)
            {
                logTheChange(updateReason);
            }
            
            // Handlers are called after all four values are assigned, so they see the complete new
            // state.
            onChanged();
        }

        internal SettlementInfo(IInstrument instrument)
		{
            _logger = LoggerHome.GetComponent();
		    // The prefix is built once from the instrument name, so each debug line identifies the
		    // instrument.
		    _loggingPrefix = string.Format("SettlementInfo | {0} :", instrument.FullNameInGatewayFormat);
            _instrument = instrument;

			// Uses the private reset rather than Reset, so no Changed event fires during
			// construction, before any handler could have subscribed.
			reset();
		}

        internal void Reset()
        {
            reset();

            onChanged();
        }

        private void onChanged()
        {
            // The local copy guards against a handler unsubscribing between the null check and the
            // call.
            Action<IInstrument> settlementsChanged = Changed;
            if( settlementsChanged != null )
            {
                settlementsChanged(_instrument);
            }
        }

        private void logTheChange(string updateReason)
        {
            var sb = new StringBuilder(_loggingPrefix);
            sb.AppendFormat(" TodayDate: {0}", formatDate(TodayTradingDate));
            sb.AppendFormat("; TodaySettlement: {0}", formatPrice(TodaySettlement));
            sb.AppendFormat("; YesterdayDate: {0}", formatDate(YesterdayTradingDate));
            sb.AppendFormat("; YesterdaySettlement: {0}", formatPrice(YesterdaySettlement));
            sb.AppendFormat("; {0}", updateReason);

            string message = sb.ToString();
            
            _logger.Debug(message);
        }

        private static string formatPrice(ScaledPrice price)
        {
            // A null price prints as "N/A"; any other price is converted through
            // ScaledPrice.GetDecimalPriceSafe.
            return price == null ? 
                "N/A" : 
                ScaledPrice.GetDecimalPriceSafe(price).ToString();
        }

        private static string formatDate(DateTime? date)
        {
            if(date == null)
            {
                return "N/A";
            }

            // Written as month/day/year; in .NET the "/" in the format is replaced by the current
            // culture's date separator.
            return date.Value.ToString("MM/dd/yyyy");
        }

		private void reset()
		{
            IsValid = false;

			TodaySettlement = null;
			TodayTradingDate = null;

			YesterdaySettlement = null;
			YesterdayTradingDate = null;
		}
        
        private bool stateChanged(InstrumentState state)
        {
            // A difference in any one of the four values counts as a change; two null dates
            // compare as equal.
            return YesterdaySettlement != state.YesterdayBar.Settlement
                || YesterdayTradingDate != state.YesterdayBar.TradingDate
                || TodayTradingDate != state.TodayBar.TradingDate
                || TodaySettlement != state.TodayBar.Settlement;
        }
        #region Private members
        private readonly string _loggingPrefix;

        private readonly ILogger _logger;

        /// <summary>
        /// Passed to Changed handlers so they know which instrument's settlements moved.
        /// </summary>
        readonly IInstrument _instrument;

        #endregion
	}
}
