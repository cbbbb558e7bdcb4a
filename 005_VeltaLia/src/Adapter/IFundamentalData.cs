/*
 * Adapter capability to subscribe and unsubscribe a FundamentalData stream.
 */
using VeltaLia.Data;

namespace VeltaLia.Adapter
{
	public interface IFundamentalData
	{
		void Subscribe(FundamentalData fundamentalData);

		void Unsubscribe(FundamentalData fundamentalData);
	}
}
