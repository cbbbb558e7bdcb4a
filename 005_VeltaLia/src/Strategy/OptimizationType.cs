#region Using declarations
#endregion

// This namespace holds all strategy related classes
namespace VeltaLia.Strategy
{
	/// <summary>
	/// Represents a class which defines what the overall performance value is
	/// during optimization.
	/// </summary>
	public abstract class OptimizationType
	{
		/// <summary>
		/// Set by the caller before scoring; aggregated scoring clears it afterwards.
		/// </summary>
		private StrategyBase	strategy;
		
		/// <summary>
		/// Gets the performance value for a system performance.  The higher
		/// the performance value (depending on the optimization type) is 
		/// what the overall optimization will consider the "best" result.
		/// </summary>
		/// <param name="systemPerformance"></param>
		/// <returns></returns>
		public abstract double GetPerformanceValue(SystemPerformance systemPerformance);
		/// <summary>
		/// Gets the strategy which is being optimized.
		/// </summary>
		public StrategyBase Strategy
		{
			get { return strategy; }
			set { strategy = value; }
		}
	}
}
