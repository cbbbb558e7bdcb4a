/*
 * Settings for this connection kind: user and password, environment, provider, primary, market
 * data and trading endpoints, and a native OCO order switch.
 */
using System;

namespace VeltaLia.Cbi
{
    public interface IBigTickOptions
    {
        string Environment { get; set; }
        string MarketDataEndPoint { get; set; }
        string Password { get; set; }
        Provider Provider { get; set; }
        string PrimaryEndPoint { get; set; }
        string TradingEndPoint { get; set; }
        bool UseNativeOcoOrders { get; set; }
        string User { get; set; }
    }
}
