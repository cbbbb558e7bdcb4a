/*
 * Market-data history types. A request names a symbol, a time range and a granularity, and the
 * answers come back as ticks, candles or trade ticks. MDHistoryTick is immutable and can be set
 * only through its constructor; the other records are mutable property bags.
 */
using System;

namespace Modal.OMS.Models
{
    public enum MDHistoryType
    {
        Tick,
        Minute,
        Day
    }

    public class MDHistoryRequest
    {
        public string Symbol { get; set; }
        public DateTime From { get; set; }
        public DateTime To { get; set; }
        public MDHistoryType Type { get; set; }
    }

    /// <summary>
    /// One tick of a history answer; UTM is the time in Unix milliseconds.
    /// </summary>
    public class MDHistoryTick
    {
        /// <summary>
        /// Each argument maps one to one onto a read-only property, with nothing checked or
        /// converted, so UTM keeps its raw value.
        /// </summary>
        public MDHistoryTick(long utm, double last, double ask, double bid, long qty, sbyte flags)
        {
            UTM = utm;
            Last = last;
            Ask = ask;
            Bid = bid;
            Qty = qty;
            Flags = flags;
        }

        public long UTM { get; }
        public double Last { get; }
        public double Ask { get; }
        public double Bid { get; }
        public long Qty { get; }
        public sbyte Flags { get; }
    }

    public class Candle
    {
        public DateTime Time { get; set; }
        public double Open { get; set; }
        public double High { get; set; }
        public double Low { get; set; }
        public double Close { get; set; }
        public long Volume { get; set; }
    }

    public class TradeTick
    {
        public DateTime Time { get; set; }
        public double Price { get; set; }
        public long Qty { get; set; }
    }
}
