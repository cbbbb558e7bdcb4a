/*
 * Order models identified by account, order id and symbol: a client's order request, and the
 * exchange's summary of an order together with its status. Both types implement
 * IExecutionIdentity, and the summary does so through IExecutionPreview.
 */
using Modal.OMS.Enums;

namespace Modal.OMS.Models
{
    public interface IExecutionIdentity
    {
        int Account { get; }
        string OrderID { get; }
        string Symbol { get; }
    }

    /// <summary>
    /// Adds no members, so it only marks which identities count as a preview.
    /// </summary>
    public interface IExecutionPreview : IExecutionIdentity
    {
    }

    public class ClientOrderRequest : IExecutionIdentity
    {
        public int Account { get; set; }
        public string OrderID { get; set; }
        public string Symbol { get; set; }
        public OrderSides Side { get; set; }
        public long Qty { get; set; }
        public double Price { get; set; }
    }

    public class ExchangeOrderSummary : IExecutionPreview
    {
        public int Account { get; set; }
        public string OrderID { get; set; }
        public string Symbol { get; set; }
        public OrderSides Side { get; set; }
        public long Qty { get; set; }
        public double Price { get; set; }
        public OrderStatus Status { get; set; }
    }
}
