/*
 * Lists the quote parts a subscription can ask for, each on its own bit so that several combine
 * with bitwise OR. For example, Quote | Trade is 1 + 16 = 17, and None (0) asks for nothing.
 */
using System;

namespace Modal.OpenApi.Models.Requests
{
    /// <summary>
    /// 報價訂閱項目 (可組合)
    /// </summary>
    [Flags]
    public enum QuoteSubscribeType
    {
        None = 0,
        Quote = 1 << 0,
        Status = 1 << 1,
        OpenInterest = 1 << 2,
        Settlement = 1 << 3,
        Trade = 1 << 4,
        TheoreticalOpening = 1 << 5,
        Opening = 1 << 6,
        QuoteVolume = 1 << 7,
        High = 1 << 8,
        Low = 1 << 9,
        VWAP = 1 << 10,
        Auction = 1 << 11,
        Closing = 1 << 12,
        Ask = 1 << 13,
        Bid = 1 << 14,
        PriceBand = 1 << 15,
        PreviousClosing = 1 << 16
    }
}
