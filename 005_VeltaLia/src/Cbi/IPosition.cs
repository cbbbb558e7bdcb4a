/*
 * Read-only view of a position: instrument, direction, quantity and average price.
 */
using VeltaLia.Cbi;

namespace VeltaLia.Cbi
{
    public interface IPosition
    {
        double AvgPrice { get;  }
        Instrument Instrument { get; }
        MarketPosition MarketPosition { get;  }
        int Quantity { get;  }

        string ToString();
    }
}
