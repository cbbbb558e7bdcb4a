/*
 * Pairs the symbols to subscribe with the quote parts wanted, given as combinable flags.
 */
namespace Modal.OpenApi.Models.Requests
{
    /// <summary>
    /// 報價訂閱請求
    /// </summary>
    public class QuoteRequest
    {
        public string[] Symbols { get; set; }

        public QuoteSubscribeType Type { get; set; }
    }
}
