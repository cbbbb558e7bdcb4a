/*
 * Keeps one instrument's depth-of-market book current by applying incoming quotes in
 * message-number order. Until a positive message number is recorded, each quote goes straight into
 * the live book. After that, updates are checked against a wrapping sequence and merged into the
 * live book. Snapshots are built up in a second book, starting from a part numbered 1. The live
 * book is replaced only when the final part arrives and the result differs from it.
 * ApplyInitialDom seeds both books and both counters, and ApplyQuote reports whether the live book
 * changed in a way worth publishing.
 */
using System;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Market.Domain.Data.Basic;
using QUAREVIA.Market.Domain.Data.Quote;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Data;

namespace QUAREVIA.Trader.Domain.Instruments.Data
{
    internal sealed class DomProcessor
    {
        private DateTime _timestamp;
        private readonly DoM _snapshot;
        /// <summary>
        /// Message number of the last quote applied to the live book; 0 means unsequenced mode, in
        /// which quotes are applied directly without checks.
        /// </summary>
        private int _lastAppliedMessageNumber;

        /// <summary>
        /// Book that collects the parts of a multi-part snapshot before they are copied to the live
        /// book.
        /// </summary>
        private readonly DoM _aggregatedSnapshot;
        /// <summary>
        /// Message number of the last snapshot part accepted into the aggregate book; 0 means no
        /// snapshot is being assembled.
        /// </summary>
        private int _aggregatedSnapshotCounter;

        private readonly ILogger _logger;

        public DomProcessor(int instrumentId)
        {
            _snapshot = DoMFactory.CreateEmptyDomSnapshot(instrumentId);
            _aggregatedSnapshot = DoMFactory.CreateEmptyDomSnapshot(instrumentId);
            _timestamp = QUAREVIAEpoch.EARLIEST_TIME;
            _logger = ComponentHome<ILogger>.GetComponent();
        }

        public DoM Snapshot { get { return _snapshot; } }

        public DateTime Timestamp { get { return _timestamp; } }

        public int LastAppliedMessageNumber
        {
            get { return _lastAppliedMessageNumber; }
        }

        /// <summary>
        /// Clears the live book and fills it from dom, taking its number and time. A non-null
        /// parsedMessage clears the aggregate book, loads that message into it, and sets the
        /// counter to its number, so the next part must continue from that number.
        /// </summary>
        public void ApplyInitialDom(DomQuote dom, DomQuote parsedMessage)
        {
            _lastAppliedMessageNumber = dom.MessageSequence;
            _timestamp = dom.UtcDateTime;
            _aggregatedSnapshotCounter = 0;

            applyDomQuoteToDomSnapshot(dom, _snapshot, true);
            if (parsedMessage != null)
            {
                applyDomQuoteToDomSnapshot(parsedMessage, _aggregatedSnapshot, true);
                _aggregatedSnapshotCounter = parsedMessage.MessageSequence;
            }
        }

        public bool ApplyQuote(DomQuote quote)
        {
            // A last number of 1 followed by a quote numbered 0 resets to 0, which sends this
            // quote and later ones through the unsequenced path below.
            if (_lastAppliedMessageNumber == 1 && quote.MessageSequence == 0)
            {
                _lastAppliedMessageNumber = 0;
            }
            // Unsequenced path: the live book is cleared first only when the quote is a snapshot,
            // and the result is always true.
            if (!supportsContinuation)
            {
                applyDomQuoteToDomSnapshot(quote, _snapshot);
                _timestamp = quote.UtcDateTime;

                ILogger logger = ComponentHome<ILogger>.GetComponent();
                if (logger.IsQuotesLoggingEnabled)
                {
                    logger.Debug(LoggingUtility.DoMToLogString(_snapshot));
                }
                return true;
            }
            if (!quote.IsSnapshot)
            {
                // An update that arrives while a snapshot is still incomplete abandons that
                // snapshot and empties the aggregate book.
                if (_aggregatedSnapshotCounter != 0)
                {
                    _logger.Warn("DomProcessor: Final part of snapshot missed. Update arrived. " + logData(quote));
                    _aggregatedSnapshotCounter = 0;
                    clearSnapshot(_aggregatedSnapshot);
                }
                // A broken sequence is only logged: the update is still applied and its number
                // still becomes the last applied number.
                if (!checkUpdatesSequenceValidity(quote, _lastAppliedMessageNumber))
                {
                    _logger.Warn("DomProcessor: Update sequence is broken. " + logData(quote));
                }

                applyDomQuoteToDomSnapshot(quote, _snapshot, false);
                _timestamp = quote.UtcDateTime;
                _lastAppliedMessageNumber = quote.MessageSequence;
                // An update with no bid or ask entries returns false, although the timestamp and
                // the last number have already advanced.
                return quoteHasDomEntries(quote);
            }

            // A snapshot numbered 1 always starts a new aggregation, clearing the aggregate book.
            // A non-partial one completes at once and falls through to the comparison below.
            if (quote.MessageSequence == 1)
            {
                applyDomQuoteToDomSnapshot(quote, _aggregatedSnapshot, true);
                _aggregatedSnapshotCounter = 1;

                if (quote.IsPartial)
                {
                    return false;
                }
            }
            else
            {
                // A later snapshot part with no aggregation in progress is dropped.
                if (_aggregatedSnapshotCounter == 0)
                {
                    return false;
                }
                // A gap in part numbers abandons the aggregation and records the last accepted
                // part number as the last applied number. The aggregate book keeps its contents
                // until the next part numbered 1 clears it.
                if (!checkUpdatesSequenceValidity(quote, _aggregatedSnapshotCounter))
                {
                    _logger.Warn("DomProcessor: Snapshot sequence is broken. " + logData(quote));
                    _lastAppliedMessageNumber = _aggregatedSnapshotCounter;
                    _aggregatedSnapshotCounter = 0;
                    return false;
                }

                _aggregatedSnapshotCounter = quote.MessageSequence;

                applyDomQuoteToDomSnapshot(quote, _aggregatedSnapshot, false);

                if (quote.IsPartial)
                {
                    return false;
                }
            }
            // A completed snapshot advances the number and timestamp even when it matches the live
            // book and false is returned.
            _lastAppliedMessageNumber = _aggregatedSnapshotCounter;
            _timestamp = quote.UtcDateTime;
            if (areEqual(_aggregatedSnapshot, _snapshot))
            {
                return false;
            }

            // The live book is emptied and then rebuilt through the same add/remove merge, using
            // the aggregate book's entries.
            clearSnapshot(_snapshot);
            applyBidAskToSnapshot(_aggregatedSnapshot.Asks, _aggregatedSnapshot.Bids, _snapshot);
            return true;
        }

        private string logData(DomQuote quote)
        {
            return "Instrument Id: " + quote.InstrumentId +
                ", Sec num: " + quote.MessageSequence +
                ", Snapshot: " + quote.IsSnapshot +
                ", Partial: " + quote.IsPartial +
                ", Last applied num: " + LastAppliedMessageNumber +
                ", In aggregation num: " + _aggregatedSnapshotCounter;
        }

        private static bool areEqual(DoM a, DoM b)
        {
            return a.Bids.Equals(b.Bids) && a.Asks.Equals(b.Asks);
        }

        private bool quoteHasDomEntries(DomQuote quote)
        {
            return quote.Bids.Count > 0 || quote.Asks.Count > 0;
        }

        /// <summary>
        /// Accepts only numbers from 2 to 255 that follow current by one or wrap around. With
        /// current 254, only 255 passes. With current 255, 2 passes because 2 + 253 = 255. Numbers
        /// 0 and 1 never pass, so 1 only ever starts a snapshot.
        /// </summary>
        private bool checkUpdatesSequenceValidity(DomQuote nextQuote, int current)
        {
            int expectedUpdateNumber = nextQuote.MessageSequence;
            return expectedUpdateNumber >= 2 &&
                expectedUpdateNumber <= 255 &&
                (expectedUpdateNumber == current + 1 ||
                    expectedUpdateNumber + 253 == current);
        }

        private static void applyDomQuoteToDomSnapshot(DomQuote domQuote, DoM domSnapshot)
        {
            applyDomQuoteToDomSnapshot(domQuote, domSnapshot, domQuote.IsSnapshot);
        }

        /// <summary>
        /// Copies the quote's snapshot flag and time onto the target, optionally empties it, then
        /// merges asks before bids.
        /// </summary>
        private static void applyDomQuoteToDomSnapshot(DomQuote domQuote, DoM domSnapshot, bool clearBeforeApply)
        {
            domSnapshot.IsSnapshot = domQuote.IsSnapshot;
            domSnapshot.UtcDateTime = domQuote.UtcDateTime;
            if (clearBeforeApply)
            {
                clearSnapshot(domSnapshot);
            }
            applyBidAskToSnapshot(domQuote.Asks, domQuote.Bids, domSnapshot);
        }

        /// <summary>
        /// Each entry flagged ClearPrice is removed from the matching side; every other entry is
        /// passed to that side's Add.
        /// </summary>
        private static void applyBidAskToSnapshot(PriceVolumeList asks, PriceVolumeList bids, DoM domSnapshot)
        {
            foreach (PriceVolumePair pair in asks.List)
            {
                if (!pair.ClearPrice)
                {
                    domSnapshot.Asks.Add(pair);
                }
                else
                {
                    domSnapshot.Asks.Remove(pair);
                }
            }
            foreach (PriceVolumePair pair in bids.List)
            {
                if (!pair.ClearPrice)
                {
                    domSnapshot.Bids.Add(pair);
                }
                else
                {
                    domSnapshot.Bids.Remove(pair);
                }
            }
        }

        private bool supportsContinuation
        {
            get { return _lastAppliedMessageNumber > 0; }
        }

        private static void clearSnapshot(DoM snapshot)
        {
            snapshot.Bids.Clear();
            snapshot.Asks.Clear();
        }
    }
}
