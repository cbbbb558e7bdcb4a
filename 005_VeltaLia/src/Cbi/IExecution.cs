/*
 * Read-only view of one execution: its order, instrument, position direction, price, quantity,
 * commission, time, name, identifiers and a RealTime flag.
 */
using System;
using VeltaLia.Cbi;

namespace VeltaLia.Cbi
{
    public interface IExecution
    {
        double Commission { get; }
        string ExecutionId { get; }
        Instrument Instrument { get; }
        MarketPosition MarketPosition { get; }
        string Name { get; }
        IOrder Order { get;  }
        double Price { get; }
        int Quantity { get; }
        bool RealTime { get; }
        DateTime Time { get; }
        string Token { get; }

        string ToString();
    }
}
