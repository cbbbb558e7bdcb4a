/*
 * Builds depth-of-market quotes for one instrument from raw data-server book messages. Both public
 * builders read the instrument's metadata and convert each raw integer price to a double through
 * DataServerPriceUtility. They collect the price/volume pairs into two PriceVolumeList objects.
 * The quote is stamped with a time taken from the message header and with the parsed message's
 * current index. CreateEmptyDomSnapshot instead returns a DoM that holds no book data.
 */
using System;
using QUAREVIA.Market.Domain.Data.Basic;
using QUAREVIA.Market.Domain.Data.Quote;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.DataServer.DoM;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.DataAccess.DataServer.Protocol;
using QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Data;
using QUAREVIA.Trader.Domain.Instruments.Data.Metadata;
using QUAREVIA.Trader.Domain.Instruments.TimeManager;

namespace QUAREVIA.Trader.Domain.Instruments.Data
{
    internal static class DoMFactory
    {
        /// <summary>
        /// Both arguments are checked before anything is read. The snapshot is built from the
        /// book's Entries, whereas CreateParsedMessagesQuote reads the parsed message's Prices_.
        /// </summary>
        public static DomQuote CreateInitialDomSnapshot(Instrument instrument,
                                                        DoMBookRawData domBook)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(instrument, "instrument");
            QUAREVIAUtils.VerifyArgumentNotNull(domBook, "domBook");

            var metadata = instrument.GetMetadata();
            var bids = new PriceVolumeList();
            var asks = new PriceVolumeList();

            // Entries whose type is neither Ask nor Bid are skipped. An entry whose price fails
            // conversion is also left out, so the lists can hold fewer rows than the book.
            populateBidsAsks(metadata, domBook, asks, bids);

            return new DomQuote(getUtcTimestamp(domBook), instrument.InstrumentID, asks, bids)
            {
                IsSnapshot = true,
                MessageSequence = (int)domBook.ParsedMessage.CurrentIndex_,
            };
        }

        public static DomQuote CreateParsedMessagesQuote(Instrument instrument,
                                                      DoMBookRawData domBook)
        {
            // Returns null once the parsed message reports Done_, so callers must check for null
            // before using the quote.
            if (domBook.ParsedMessage.Done_)
            {
                return null;
            }
            var metadata = instrument.GetMetadata();
            var bids = new PriceVolumeList();
            var asks = new PriceVolumeList();

            foreach (var price in domBook.ParsedMessage.Prices_)
            {
                // Each price row goes to one list or the other based only on its IsBid flag.
                addVolumeToPrice(metadata, price.Price, price.Size, price.IsBid ? asks : bids);
            }

            return new DomQuote(getUtcTimestamp(domBook), instrument.InstrumentID, asks, bids)
            {
                IsSnapshot = true,
                MessageSequence = (int)domBook.ParsedMessage.CurrentIndex_,
            };
        }

        /// <summary>
        /// Converts the raw price using the instrument's negative-price flag, price scale and
        /// minimum tick. When TryConvertToDoublePrice fails, the volume is dropped without any
        /// error or log.
        /// </summary>
        private static void addVolumeToPrice(InstrumentMetadata metadata, uint rowPrice,
                                             ulong volume, PriceVolumeList priceVolumeList)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(metadata, "metadata");
            QUAREVIAUtils.VerifyArgumentNotNull(priceVolumeList, "priceVolumeList");

            double price;
            if (DataServerPriceUtility.TryConvertToDoublePrice(
                rowPrice,
                metadata.PriceCanBeNegative,
                metadata.PriceScaleInMetadataFormat,
                metadata.MinTickSize.DecimalPrice,
                false, out price))
            {
                priceVolumeList.AddVolumeToPrice(new PriceVolumePair(price, volume));
            }
        }

        private static void populateBidsAsks(InstrumentMetadata metadata,
            DoMBookRawData domBook, PriceVolumeList bids, PriceVolumeList asks)
        {
            foreach (var entry in domBook.Entries)
            {
                if (entry.EntryType == DoMBookEntryType.Ask)
                {
                    addVolumeToPrice(metadata, entry.Price, entry.Size, asks);
                }
                else if (entry.EntryType == DoMBookEntryType.Bid)
                {
                    addVolumeToPrice(metadata, entry.Price, entry.Size, bids);
                }
            }
        }

        /// <summary>
        /// Rebuilds the message time by adding the header fields one after another to
        /// ATime.BaseDate shifted by six hours. For example, MinutesPassedFrom1900 = 90, Seconds =
        /// 5 and Milliseconds = 250 give BaseDate + 6 h + 1 h 30 min + 5.25 s.
        /// </summary>
        private static DateTime getUtcTimestamp(DoMBookRawData domBook)
        {
            var time = ATime.BaseDate.AddHours(6);
            time = time.AddMinutes(domBook.Header.MinutesPassedFrom1900);
            return time.AddSeconds(domBook.Header.Seconds).AddMilliseconds(
                domBook.Header.Milliseconds);
        }

        /// <summary>
        /// Returns a DoM with no book rows, stamped with QUAREVIAEpoch.EARLIEST_TIME and marked as
        /// Combined.
        /// </summary>
        public static QUAREVIA.Market.Domain.Data.Quote.DoM
            CreateEmptyDomSnapshot(int instrumentId)
        {
            return new QUAREVIA.Market.Domain.Data.Quote.DoM(QUAREVIAEpoch.EARLIEST_TIME, instrumentId)
            {
                SalesProperty = SalesProperty.Combined,
            };
        }
    }
}
