using VeltaLia.Gui.Chart;

namespace VeltaLia.Strategy
{
	/// <summary>
	/// Represents the item that provides access to performance related data for cross maching usage
	/// </summary>
	public interface IPerformanceUnitProvider
	{
		/// <summary>
		/// Gets the type of performance unit being used
		/// </summary>
		PerformanceUnit PerformanceUnit { get; }

		/// <summary>
		/// Gets the tick size of the represented instrument
		/// </summary>
		double TickSize { get; }
	}
}
