/*
 * Holds the separate parts of a market quote update as small data classes, one class per quoted
 * item. Each class carries only the numbers that item needs. Prices are doubles, while volumes,
 * counts and quantities are longs, and a new item should follow that split. The classes have no
 * behaviour and do not refer to each other. Which of them a client receives depends on the flags
 * chosen in the subscription request.
 */
namespace Modal.OpenApi.Models
{
    /// <summary>交易狀態</summary>
    public class QuoteStatus
    {
        /// <summary>
        /// State is free text, and nothing here limits it to a set of allowed values.
        /// </summary>
        public string State { get; set; }
    }

    /// <summary>未平倉量</summary>
    public class QuoteOpenInterest
    {
        public long Quantity { get; set; }
    }

    /// <summary>結算價</summary>
    public class QuoteSettlement
    {
        public double Price { get; set; }
    }

    /// <summary>成交資訊</summary>
    public class Trade
    {
        public double Price { get; set; }

        public long Volume { get; set; }
    }

    /// <summary>集合競價理論開盤</summary>
    public class TheoreticalOpening
    {
        public double Price { get; set; }

        public long Volume { get; set; }
    }

    /// <summary>開盤價</summary>
    public class OpeningPrice
    {
        public double Price { get; set; }
    }

    /// <summary>累計成交量</summary>
    public class QuoteVolume
    {
        public long Volume { get; set; }
    }

    /// <summary>當日最高價</summary>
    public class HighPrice
    {
        public double Price { get; set; }
    }

    /// <summary>當日最低價</summary>
    public class LowPrice
    {
        public double Price { get; set; }
    }

    /// <summary>成交量加權平均價</summary>
    public class VWAPPrice
    {
        public double Price { get; set; }
    }

    /// <summary>集合競價最新揭示</summary>
    public class AuctionInbalance
    {
        public double Price { get; set; }

        public long Volume { get; set; }
    }

    /// <summary>收盤價</summary>
    public class ClosingPrice
    {
        public double Price { get; set; }
    }

    /// <summary>昨日收盤價</summary>
    public class PreviousClosingPrice
    {
        public double Price { get; set; }
    }

    /// <summary>買氣力道 (委買筆數、委買量)</summary>
    public class AskOfferStats
    {
        public long Count { get; set; }

        public long Volume { get; set; }
    }

    /// <summary>賣氣力道 (委賣筆數、委賣量)</summary>
    public class BidOfferStats
    {
        public long Count { get; set; }

        public long Volume { get; set; }
    }

    /// <summary>價格區間 (漲跌停)</summary>
    public class PriceBand
    {
        /// <summary>
        /// Upper and Lower are independent settable values, and nothing here checks that Upper is
        /// not below Lower.
        /// </summary>
        public double Upper { get; set; }

        public double Lower { get; set; }
    }
}
