/*
 * Holds a stock's symbol and display name as plain settable text.
 */
namespace Modal.OpenApi.Models
{
    /// <summary>
    /// 股票基本資料
    /// </summary>
    public class Stock
    {
        public string Symbol { get; set; }

        public string Name { get; set; }
    }
}
