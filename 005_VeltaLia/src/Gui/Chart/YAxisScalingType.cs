namespace VeltaLia.Gui.Chart
{
	/// <summary>
	/// Represents the scaling type of the Y axis
	/// </summary>
	public enum YAxisScalingType
	{
		/// <summary>
		/// The Y axis increments at the same rate of 1 unit
		/// </summary>
		Linear = 0,
		
		/// <summary>
		/// The Y axis scals at an quadratic growth rate accoridng to the equation y = loga x
		/// </summary>
		Logarithmic
	}
}
