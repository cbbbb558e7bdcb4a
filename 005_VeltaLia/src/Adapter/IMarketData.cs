/*
 * Adapter capability to subscribe and unsubscribe a MarketData stream.
 */
using VeltaLia.Data;

namespace VeltaLia.Adapter
{
	public interface IMarketData
	{
		void Subscribe(MarketData marketData);

		void Unsubscribe(MarketData marketData);
	}
}
