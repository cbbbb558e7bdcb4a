/*
 * Delegate signature for market depth events carrying MarketDepthEventArgs.
 */
namespace VeltaLia.Data
{
	public delegate void MarketDepthItemEventHandler(object sender, MarketDepthEventArgs e);
}
