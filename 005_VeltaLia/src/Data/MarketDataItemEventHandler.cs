/*
 * Delegate signature for market data events carrying MarketDataEventArgs.
 */
namespace VeltaLia.Data
{
	public delegate void MarketDataItemEventHandler(object sender, MarketDataEventArgs e);
}
