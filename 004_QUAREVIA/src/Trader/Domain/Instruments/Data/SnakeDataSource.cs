namespace QUAREVIA.Trader.Domain.Instruments.Data
{
    using System.Collections.Generic;
    using System.Linq;

    using QUAREVIA.Trader.Core.Utility;
    using QUAREVIA.Trader.DataAccess.DataServer.Price;

    /// <summary>
    /// Implements logic for getting tick prices for snake.
    /// </summary>
    public sealed class SnakeDataSource
    {
        /// <summary>
        /// Holds at most ten prices; the oldest is dropped when an eleventh distinct price arrives.
        /// </summary>
        private const int QUEUE_LENGTH = 10;

        private readonly Queue<decimal> _ticksPricesQueue = new Queue<decimal>(QUEUE_LENGTH);

        private readonly IInstrument _instrument;

        /// <summary>
        /// Starts as the null marker so the first real price always differs and is queued.
        /// </summary>
        private decimal _lastAddedPrice = DecimalUtilities.NullValue;

        /// <summary>
        /// Reference count of callers; only the first start and the last stop touch the event.
        /// </summary>
        private int _numberOfSubscribers;

        /// <summary>
        /// Initializes a new instance of the <see cref="SnakeDataSource"/> class.
        /// </summary>
        /// <param name="instrument">Instrument reference.</param>
        internal SnakeDataSource(IInstrument instrument)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(instrument, "instrument");
            _instrument = instrument;
        }

        /// <summary>
        /// Subscribes to instruments processing
        /// </summary>
        /// <remarks>
        /// This method must be invoked for instruments that refers from all Snakes.
        /// </remarks>
        public void StartMonitoring()
        {
            // Only the first subscriber attaches the handler, so the same tick is never queued
            // twice for several callers.
            if (++_numberOfSubscribers == 1)
            {
                _instrument.TickArrived += processTickArrived;
                // Seeds the trail with the last trade so it is not empty until the next tick.
                addInstumentTickPrice(_instrument.LastTrade);
            }
        }

        /// <summary>
        /// Unsubscribes from instruments processing
        /// </summary>
        public void StopMonitoring()
        {
            // Each StopMonitoring must pair with a StartMonitoring; an extra call makes the count
            // negative and the handler is never detached again.
            if (--_numberOfSubscribers == 0)
            {
                _instrument.TickArrived -= processTickArrived;
                // Resetting the last price and the queue lets a later restart begin a fresh trail.
                _lastAddedPrice = DecimalUtilities.NullValue;
                _ticksPricesQueue.Clear();
            }
        }

        /// <summary>
        /// Gets snake prices.
        /// </summary>
        /// <returns>Prices ready for passing to graphics</returns>
        public IEnumerable<decimal> GetSnakePrices()
        {
            // Reversing before Distinct keeps the latest occurrence of a repeated price, and the
            // second Reverse restores oldest-first order. For 5, 6, 5 this yields 6, 5.
            return _ticksPricesQueue.Reverse().Distinct().Reverse();
        }

        private void processTickArrived(TickArrivedEventArgs eventArgs)
        {
            addInstumentTickPrice(ScaledPrice.CreateScaledPriceSafeFromDouble(eventArgs.Tick.Price));
        }

        private void addInstumentTickPrice(ScaledPrice scaledPrice)
        {
            var decimalPrice = ScaledPrice.GetDecimalPriceSafe(scaledPrice);
            // Only consecutive repeats are skipped; a price seen earlier but not last is queued
            // again.
            if (decimalPrice != _lastAddedPrice)
            {
                if (_ticksPricesQueue.Count == QUEUE_LENGTH)
                {
                    _ticksPricesQueue.Dequeue();
                }

                _ticksPricesQueue.Enqueue(decimalPrice);
                _lastAddedPrice = decimalPrice;
            }
        }
    }
}
