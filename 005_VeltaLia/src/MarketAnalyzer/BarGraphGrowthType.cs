namespace VeltaLia.MarketAnalyzer
{
	/// <summary>
	/// Represents the possible directions that a market analyzer bar graph column can grow
	/// </summary>
	public enum BarGraphGrowthType
	{
		/// <summary>
		/// Positive values grow to the right, negative values grow to the left
		/// </summary>
		Center,
		/// <summary>
		/// Values grow from the left edge toward the right.
		/// </summary>
		LeftToRight,
		/// <summary>
		/// Values grow from the right edge toward the left.
		/// </summary>
		RightToLeft
	}
}
