using System.Collections.Generic;

namespace QUAREVIA.Trader.DataAccess.DataServer.DoM
{
    public enum DoMBookEntryType : byte
    {
        Bid = 0,
        Ask = 1
    }

    /// <summary>A price level of the book snapshot.</summary>
    public sealed class DoMBookEntry
    {
        public DoMBookEntry(DoMBookEntryType entryType, uint price, uint size)
        {
            EntryType = entryType;
            Price = price;
            Size = size;
        }

        public DoMBookEntryType EntryType { get; private set; }
        public uint Price { get; private set; }
        public uint Size { get; private set; }
    }

    /// <summary>The line time of the book: minutes since 1900 in the line's time zone, seconds and milliseconds.</summary>
    public sealed class DoMBookHeader
    {
        public DoMBookHeader(uint minutesPassedFrom1900, byte seconds, ushort milliseconds)
        {
            MinutesPassedFrom1900 = minutesPassedFrom1900;
            Seconds = seconds;
            Milliseconds = milliseconds;
        }

        public uint MinutesPassedFrom1900 { get; private set; }
        public byte Seconds { get; private set; }
        public ushort Milliseconds { get; private set; }
    }

    /// <summary>The book messages parsed so far: their sequence index, whether they are complete, and their prices.</summary>
    public sealed class DoMParsedMessage
    {
        public DoMParsedMessage(uint currentIndex, bool done, IList<DoMPriceRawData> prices)
        {
            CurrentIndex_ = currentIndex;
            Done_ = done;
            Prices_ = prices;
        }

        public uint CurrentIndex_ { get; private set; }
        public bool Done_ { get; private set; }
        public IList<DoMPriceRawData> Prices_ { get; private set; }
    }

    /// <summary>The book of an instrument as the data server sends it in answer to a book request.</summary>
    public sealed class DoMBookRawData
    {
        public DoMBookRawData(DoMBookHeader header, IList<DoMBookEntry> entries, DoMParsedMessage parsedMessage)
        {
            Header = header;
            Entries = entries;
            ParsedMessage = parsedMessage;
        }

        public DoMBookHeader Header { get; private set; }
        public IList<DoMBookEntry> Entries { get; private set; }
        public DoMParsedMessage ParsedMessage { get; private set; }

        /// <summary>True when the response carried the whole book: its time, its levels and its parsed messages.</summary>
        public bool Valid
        {
            get { return Header != null && Entries != null && ParsedMessage != null; }
        }
    }
}
