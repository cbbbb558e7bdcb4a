namespace VeltaLia.Strategy
{
	/// <summary>
	/// Performance figures of a trade collection in one unit (currency, percent or points).
	/// </summary>
	public class TradesPerformanceValues
	{
		internal double avgEtd;
		internal double avgMae;
		internal double avgMfe;
		internal double avgProfit;
		internal double cumProfit;
		internal double drawDown;
		internal double largestLoser;
		internal double largestWinner;
		internal double profitPerMonth;

		public double AvgEtd			{ get { return avgEtd; } }
		public double AvgMae			{ get { return avgMae; } }
		public double AvgMfe			{ get { return avgMfe; } }
		public double AvgProfit			{ get { return avgProfit; } }
		public double CumProfit			{ get { return cumProfit; } }
		/// <summary>The largest fall from a peak of the cumulated profit, 0 or negative.</summary>
		public double DrawDown			{ get { return drawDown; } }
		public double LargestLoser		{ get { return largestLoser; } }
		public double LargestWinner		{ get { return largestWinner; } }
		public double ProfitPerMonth	{ get { return profitPerMonth; } }
	}
}
