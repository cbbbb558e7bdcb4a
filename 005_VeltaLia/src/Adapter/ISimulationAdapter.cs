/*
 * Adapter variant with an Enabled switch and a call that triggers a given number of ticks.
 */
namespace VeltaLia.Adapter
{
	public interface ISimulationAdapter : IAdapter
	{
		bool Enabled { get; set; }

		void TriggerNTicks(int ticks);
	}
}
