namespace QUAREVIA.Trader.DataAccess.Gateway
{
    public enum OrderSide
    {
        Buy,
        Sell
    }

    public enum OrderDuration
    {
        Day,
        GoodTillCancelled,
        GoodTillDate,
        FillAndKill,
        FillOrKill,
        AtTheOpen,
        AtTheClose,
        GoodTillTime
    }

    /// <summary>State of an order; the gateway reports most of them, the client sets the client-only ones.</summary>
    public enum OrderState
    {
        None,
        NA,
        InClientOnly,
        ParkedBracketOrder,
        InTransit,
        InTransitTimeout,
        RejectedByGateway,
        RejectedByFCM,
        InOrderBook,
        InModify,
        InCancel,
        Cancelled,
        Filled,
        Expired,
        ParkedByGateway,
        LiffeDisconnect,
        Contingent,
        Busted,
        ActiveAt
    }

    public enum CompoundItemType
    {
        Order,
        And,
        OPOCompound,
        OCOCompound,
        SpreadCompound,
        BatchCompound
    }

    /// <summary>Order state filter of an order query.</summary>
    public enum GatewayOrderState
    {
        All,
        NotFinal,
        Final,
        Filled,
        Cancelled,
        Exception,
        Parked
    }

    /// <summary>The kind of order action a metric measures.</summary>
    public enum MetricType
    {
        PlaceOrderMetric
    }
}
