namespace VeltaLia.Strategy
{
	/// <summary>
	/// Represents the available back test runtime modes
	/// </summary>
	public enum BackTestMode
	{
		/// <summary>
		/// Back test execution
		/// </summary>
		BackTest = 0,

		/// <summary>
		/// Optimizer execution
		/// </summary>
		Optimizer,

		/// <summary>
		/// Walk Forward execution
		/// </summary>
		WalkForward,
	}
}
