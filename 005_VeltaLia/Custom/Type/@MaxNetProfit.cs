namespace VeltaLia.Strategy
{
	/// <summary>
	/// Optimizes for the highest net profit.
	/// </summary>
	[Gui.Design.DisplayName("Max. net profit")]
	public class MaxNetProfit : OptimizationType
	{
		public override double GetPerformanceValue(SystemPerformance systemPerformance)
		{
			return systemPerformance.AllTrades.TradesPerformance.Currency.CumProfit;
		}
	}
}
