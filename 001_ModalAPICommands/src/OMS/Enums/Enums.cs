/*
 * Shared OMS enumerations. OfferSides and StockTypes start at None, while an unset OrderSides
 * reads as Buy and an unset OrderStatus reads as New.
 */
namespace Modal.OMS.Enums
{
    public enum OfferSides
    {
        None,
        Ask,
        Bid
    }

    public enum StockTypes
    {
        None,
        Stock,
        Option,
        Future
    }

    public enum OrderSides
    {
        Buy,
        Sell
    }

    public enum OrderStatus
    {
        New,
        Replaced,
        Canceled,
        Rejected
    }
}
