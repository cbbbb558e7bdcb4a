/*
 * Adapter capability to subscribe and unsubscribe a MarketDepth stream.
 */
using VeltaLia.Data;

namespace VeltaLia.Adapter
{
	public interface IMarketDepth
	{
		void Subscribe(MarketDepth marketDepth);

		void Unsubscribe(MarketDepth marketDepth);
	}
}
