namespace VeltaLia.Strategy
{
	/// <summary>
	/// Optimizes for the highest profit factor.
	/// </summary>
	[Gui.Design.DisplayName("Max. profit factor")]
	public class MaxProfitFactor : OptimizationType
	{
		public override double GetPerformanceValue(SystemPerformance systemPerformance)
		{
			return systemPerformance.AllTrades.TradesPerformance.ProfitFactor;
		}
	}
}
