/*
 * Wraps one instrument's live prices for a position. It subscribes to the instrument's state, tick
 * and best bid/ask events and re-raises them as LastTradeChanged and BbaChanged: a state arrival
 * raises both events, a tick raises only LastTradeChanged, and a bid/ask update raises only
 * BbaChanged. The price properties read the current instrument on demand and return null when
 * there is no instrument or no price. AssignInstrument swaps subscriptions from one instrument to
 * another, and Release detaches the handlers.
 */
using System;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Domain.Instruments.Data;

namespace QUAREVIA.Trader.Domain.OrderRouting.Position {
    internal sealed class RealtimeData {

        #region LastTradeChanged
        public event Action< RealtimeData > LastTradeChanged;

        private void onLastTradeChanged()
        {
            // Copying the delegate first keeps a handler removed between the check and the call
            // from causing a call on null.
            Action<RealtimeData> handler = LastTradeChanged;
            if (handler != null)
            {
                handler(this);
            }
        }

        #endregion

        #region BbaChanged
        public event Action< RealtimeData > BbaChanged;

        private void onBbaChanged()
        {
            Action<RealtimeData> handler = BbaChanged;
            if (handler != null)
            {
                handler(this);
            }
        }

        #endregion


        #region Instrument and based realtime data
        private IInstrument _instrument;

        public void AssignInstrument( IInstrument instrument ) {
            // Reassigning the same instrument keeps the existing subscriptions, so handlers are
            // never attached twice.
            if( !ReferenceEquals( _instrument, instrument ) ) {
                unsubscribeFromInstrument();
                if(instrument != null) {
                    // Handlers are attached while the instrument's adjusting is suspended, and
                    // ResumeAdjusting(true) runs only after all three are in place.
                    instrument.SuspendAdjusting();
                    instrument.StateArrived += processStateArrived;
                    instrument.TickArrived += processTickArrived;
                    instrument.BestBidAskArrived += processBestBidAskArrived;
                    instrument.ResumeAdjusting( true );
                }
                // Assigning null detaches from the old instrument and leaves none, so all prices
                // then read as null.
                _instrument = instrument;
            }

            // Runs even when the instrument is unchanged, so listeners get both values refreshed
            // whenever state is known.
            if( _instrument != null && _instrument.InstrumentState != null ) {
                onLastTradeChanged();
                onBbaChanged();
            }
        }

        public void UpdateMetadata(IInstrument instrument) {
            // A missing instrument or missing metadata resets all three flags to false rather than
            // keeping the old values.
            if (instrument != null && instrument.GetMetadata() != null)
            {
                var metadata = instrument.GetMetadata();
                CanHaveMvo = metadata.CanHaveMvo;
                CanHaveOte = metadata.CanHaveOte;
                CanHaveUpl = metadata.CanHaveUpl;
            }
            else
            {
                CanHaveMvo = false;
                CanHaveOte = false;
                CanHaveUpl = false;
            }
        }

        internal decimal? LastTrade
        {
            get
            {
                // Null when no instrument is set or it has no last trade yet; BestBid and BestAsk
                // follow the same rule.
                if (_instrument == null || _instrument.LastTrade == null)
                {
                    return null;
                }
                return _instrument.LastTrade.DecimalPrice;
            }
        }


        internal decimal? BestBid
        {
            get
            {
                if (_instrument == null || _instrument.BestBid == null)
                {
                    return null;
                }
                return _instrument.BestBid.DecimalPrice;
            }
        }

        internal decimal? BestAsk
        {
            get
            {
                if (_instrument == null || _instrument.BestAsk == null)
                {
                    return null;
                }
                return _instrument.BestAsk.DecimalPrice;
            }
        }

        public bool CanHaveMvo { get; private set; }

        public bool CanHaveOte { get; private set; }

        public bool CanHaveUpl { get; private set; }

        /// <summary>
        /// Only detaches handlers: _instrument keeps its reference, so the price properties still
        /// read it, and a later AssignInstrument with the same instrument does not resubscribe.
        /// </summary>
        public void Release() {
            unsubscribeFromInstrument();
        }
        #endregion

        #region Non-public interface
        private void processBestBidAskArrived( BestBidAskArrivedEventArgs eventArgs ) {
            onBbaChanged();
        }

        private void processTickArrived( TickArrivedEventArgs eventArgs ) {
            onLastTradeChanged();
        }

        private void processStateArrived( IInstrument instrument ) {
            onLastTradeChanged();
            onBbaChanged();
        }
        /// <summary>
        /// Removes the three handlers added in AssignInstrument; does nothing when no instrument is
        /// set.
        /// </summary>
        private void unsubscribeFromInstrument() {
            if( _instrument != null ) {
                _instrument.StateArrived -= processStateArrived;
                _instrument.TickArrived -= processTickArrived;
                _instrument.BestBidAskArrived -= processBestBidAskArrived;
            }
        }
        #endregion
    }
}
