/*
 * Concrete stock quote hub whose only member supplies the segment string hubs/stockquote.
 */
namespace Modal.OpenApi.Client.Hubs
{
    /// <summary>
    /// 股票、報價推播服務中樞 (由 OpenApiFactory 建立)
    /// </summary>
    internal sealed class StockQuoteHubClient : StockQuoteHub
    {
        public StockQuoteHubClient(OpenApiFactory factory) : base(factory)
        {
        }

        internal override string Segment => "hubs/stockquote";
    }
}
