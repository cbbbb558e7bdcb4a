using System.Diagnostics.CodeAnalysis;
using QUAREVIA.Framework.Core.ComponentsContract;
using QUAREVIA.Market.Domain.Data.Basic;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Market.Service.QPAdapterContract;
using QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Data;
using QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Messages;

namespace QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Parsers
{
    /// <summary>
    /// Parses message received in the 2013 Depth of Market (DOM) format. See message "222" in the QUAREVIA Market Data
    /// Formats Guide for a description and list of the fields.
    /// </summary>
    internal sealed class QUAREVIA2013DomQuoteParser : QUAREVIA.Trader.Core.ComponentFramework.IRunnableComponent
    {
        #region Constants

        /// <summary>
        /// The invariant id occupies four bytes and is read in reversed byte order.
        /// </summary>
        private const int INVARIANT_ID_LENGTH = 4;

        #region Single Bit Values Used by Various Fields

        private const int IS_ASK_MASK = 0x01;
        private const int HAS_COMBINED_VOLUME_MASK = 0x02;
        private const int HAS_IMPLIED_VOLUME_MASK = 0x04;
        private const int HAS_NUMBER_OF_ENTRIES_MASK = 0x08;
        private const int HAS_NUMBER_OF_ORDERS_MASK = 0x10;
        /// <summary>
        /// When this bit is set, the implied volume value is absent from the entry even if the
        /// has-implied flag is set.
        /// </summary>
        private const int IMPLIED_VOLUME_IS_ZERO_MASK = 0x80;

        #endregion

        #region Message Header Flag Values

        // The price book changed flag is set in the DOM header when the sequence of prices (in a first or subsequent
        // message of full or delta book snapshot) break the ascending sequence of asks or the descending sequence of
        // bids.  The order of prices must be asks descending, followed by bids descending.  Delta updates are sent so
        // that all old prices are removed and/or replaced, followed by new prices added.  This means that the ask
        // prices must be descending, followed by the bid prices in descending order.  When a price book change is
        // encountered the client is required to do a local book sort to verify the proper order.  The client's
        // internal book sort will resort the book and verify if there are prices that need to be removed because all
        // of the update prices were not carried over from the old book.  If prices need to be removed by this merge
        // sort processing, the client will also perform the removal processing described in CQTS-6530.
        private const int PRICE_BOOK_CHANGED_HEADER_FLAG = 0x80;

        /// <summary>
        /// The partial, snapshot and price-book-changed flags are independent bits of the header
        /// flag byte.
        /// </summary>
        private const int PARTIAL_HEADER_FLAG = 0x40;
        private const int SNAPSHOT_HEADER_FLAG = 0x20;

        #endregion

        #endregion

        #region Fields

        private readonly InstrumentPriceConverter _priceConverter;
        private readonly IInstrumentParser _instrumentParser;
        private readonly IQPAdapter _adapter;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a newly created <see cref="QUAREVIA2013DomQuoteParser"/>. Note that the object still needs to be started
        /// via <see cref="Start"/>.
        /// </summary>
        public QUAREVIA2013DomQuoteParser(IInstrumentParser instrumentParser, IQPAdapter adapter)
        {
            _instrumentParser = instrumentParser;
            _adapter = adapter;

            _priceConverter = new InstrumentPriceConverter();

        }

        #endregion

        #region Methods

        /// <summary>
        /// Starts this parser.
        /// </summary>
        [SuppressMessage( "Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes",
            Justification = "Reviewed; this method is not supposed to be called by inherited classes."
        )]
        public void Start()
        {
            // Registration happens only in Start, so no messages are parsed until the parser is
            // started.
            _adapter.RegisterParseMessage(QUAREVIA2005MsgType._2013, parseOrderBook);
        }

        /// <summary>
        /// Stop this parser; unregisters this object from the QP Adapter.
        /// </summary>
        [SuppressMessage( "Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes",
            Justification = "Reviewed; this method is not supposed to be called by inherited classes.")]
        public void Stop()
        {
            _adapter.UnregisterParseMessage(this);
        }

        [SuppressMessage( "Microsoft.Design", "CA1062:Validatearguments",
            Justification = "Reviewed; internal class recieves an instance of a valid class (collection) in all cases.")]
        private void parseOrderBook(IParseMessageArgs parseMessageData)
        {
            IMessageReader reader = parseMessageData.MessageReader;

            // The length counts the bytes that follow it, so the end offset is the current
            // position plus that length.
            int msgLength = reader.ReadByteField();
            int remainingLength = reader.InitialPacketOffset + msgLength;

            int invariantId = reader.ReadReverseBytes(INVARIANT_ID_LENGTH);
            IInstrumentParseData parseData = _instrumentParser.GetInstrumentByInvariantId(invariantId);
            // Messages for unknown instruments are dropped without any error.
            if (parseData == null)
                return;

            // The shared converter is re-pointed for each message, so concurrent parsing on one
            // instance would mix instruments.
            _priceConverter.InstrumentParseData = parseData;
            DomQuote quote = new DomQuote(parseMessageData.PacketHeader.Timestamp, _priceConverter.InstrumentParseData.InstrumentId);

            quote.MessageSequence = reader.ReadByteField();
            int flag = reader.ReadByteField();
            quote.IsPartial = isFlagSet(flag, PARTIAL_HEADER_FLAG);
            quote.IsSnapshot = isFlagSet(flag, SNAPSHOT_HEADER_FLAG);
            quote.IsPriceBookChanged = isFlagSet(flag, PRICE_BOOK_CHANGED_HEADER_FLAG);

            int cumulativePrice = 0;
            // Entries are read until the reader reaches the end offset computed from the length
            // byte.
            while (remainingLength > reader.InitialPacketOffset)
            {
                int fieldFlags = reader.ReadByteField();

                // Prices are delta-encoded and signed: only the first entry is an absolute value, and
                // each later entry adds to the running total. For example, 1000, then -2, then -3
                // gives 1000, 998 and 995.
                cumulativePrice += reader.ReadVariableLengthField(true);

                int? volume = null;

                bool hasCombinedVolume = isFlagSet(fieldFlags, HAS_COMBINED_VOLUME_MASK);
                if (hasCombinedVolume)
                {
                    volume = reader.ReadVariableLengthField(false);
                }

                bool hasImpliedVolume = isFlagSet(fieldFlags, HAS_IMPLIED_VOLUME_MASK);
                bool impliedVolumeIsZero = isFlagSet(fieldFlags, IMPLIED_VOLUME_IS_ZERO_MASK);

                // Implied volume, order count and entry count are read only to advance the reader;
                // skipping these reads would misalign every later field.
                if (hasImpliedVolume && !impliedVolumeIsZero)
                {
                    reader.ReadVariableLengthField(false);
                }

                bool hasNumOrders = isFlagSet(fieldFlags, HAS_NUMBER_OF_ORDERS_MASK);
                if (hasNumOrders)
                {
                    reader.ReadVariableLengthField(false);
                }

                bool hasNumEntries = isFlagSet(fieldFlags, HAS_NUMBER_OF_ENTRIES_MASK);
                if (hasNumEntries)
                {
                    reader.ReadVariableLengthField(false);
                }

                // These values are truncated if they are not set.
                bool entryHasNoMarketDepth = !hasCombinedVolume && !hasImpliedVolume && !hasNumEntries && !hasNumOrders;

                // An entry carrying only an order count or only implied volume is read but not
                // added to the book.
                if (hasCombinedVolume || entryHasNoMarketDepth)
                {
                    // A missing volume becomes 0, and the pair is then flagged as empty. A
                    // negative value would wrap when cast to ulong.
                    ulong unsignedVolume = (ulong)(volume ?? 0);
                    if (isFlagSet(fieldFlags, IS_ASK_MASK))
                    {
                        // Asks arrive in descending order, so adding each one at the front leaves
                        // the ask list ascending; bids are appended in the order they arrive.
                        quote.Asks.AddFirst(new PriceVolumePair(unsignedVolume == 0, _priceConverter.ScalePrice(cumulativePrice), unsignedVolume));
                    }
                    else
                    {
                        quote.Bids.AddLast(new PriceVolumePair(unsignedVolume == 0, _priceConverter.ScalePrice(cumulativePrice), unsignedVolume));
                    }
                }
            }

            // Only snapshot and partial messages are logged, which keeps verbose output limited.
            if (quote.IsSnapshot || quote.IsPartial)
            {
                // Log the partial and snapshot DepthOfMarket messages for DOMPump analysis
                ComponentHome<ILogger>.GetComponent().Verbose(
                    string.Format("DomQuote 2013: InvariantId={0}, SnapshotFlag={1}, PartialFlag={2}, MsgSequence={3}",
                        invariantId, quote.IsSnapshot, quote.IsPartial, quote.MessageSequence));
            }
            parseMessageData.ParsedObjectList.Add(quote);
        }

        private bool isFlagSet(int flag, int mask)
        {
            // Every bit in the mask must be set, which for the single-bit masks used here is the
            // same as testing that one bit.
            return (flag & mask) == mask;
        }

        #endregion

    }
}
