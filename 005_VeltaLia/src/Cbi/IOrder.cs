using System;
using VeltaLia.Data;

namespace VeltaLia.Cbi
{
    /// <summary>
    /// Read-only view of an order: every property is get-only. This is not VeltaLia.Adapter.IOrder,
    /// which submits, cancels and remaps orders.
    /// </summary>
    public interface IOrder
    {
        double AvgFillPrice { get; }
        ErrorCode Error { get; }
        int Filled { get; }
        string FromEntrySignal { get; }
        Instrument Instrument { get; }
        double LimitPrice { get; }
        bool LiveUntilCancelled { get; }
        string Name { get; }
        string NativeError { get; }
        OrderAction OrderAction { get; }
        string OrderId { get; }
        string Oco { get; }
        OrderType OrderType { get; }
        bool OverFill { get; }
        int Quantity { get; }
        OrderState OrderState { get; }
        double StopPrice { get; }
        DateTime Time { get; }
        TimeInForce TimeInForce { get; }
        string Token { get; }

        string ToString();
    }
}
