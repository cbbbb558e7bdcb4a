/*
 * Contract for a connection adapter: connect, disconnect, and look up an instrument from a
 * template Instrument.
 */
using VeltaLia.Cbi;

namespace VeltaLia.Adapter
{
	#region IAdapter

	public interface IAdapter
	{
		void Connect();

		void Disconnect();

		void InstrumentLookup(Instrument instrumentTemplate);
	}

	#endregion
}
