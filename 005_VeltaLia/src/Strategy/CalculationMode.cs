namespace VeltaLia.Strategy
{
	/// <summary>
	/// Represents the available CalculationModes that can be applied to stop and/or
	/// targets when using the IStrategy.SetProfitTarget(...) or IStrategy.SetStopLoss(..)
	/// methods.
	/// </summary>
	public enum CalculationMode
	{
		/// <summary>
		/// Indicates Percent was chosen
		/// </summary>
		Percent = 0,
		
		/// <summary>
		/// Indicates Price was chosen
		/// </summary>
		Price,
		
		/// <summary>
		/// Indicates Ticks was chosen
		/// </summary>
		Ticks
	}
}
