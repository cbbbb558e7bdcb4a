namespace VeltaLia.Strategy
{
	/// <summary>
	/// Represents the different types of categories that a strategy could represent
	/// </summary>
	public enum Category
	{
		/// <summary>
		/// A normal strategy
		/// </summary>
		Regular = 0,
		
		/// <summary>
		/// An ATM strategy containing a stop/target
		/// </summary>
		StopTemplate = 1,
				
		/// <summary>
		/// An ATM strategy
		/// </summary>
		Template = 2,
		
		/// <summary>
		/// Represents any strategy contained in the backtest namespace.  This type of strategy
		/// is never seen outside of a backtest context on charts or within strategy manager
		/// </summary>
		BackTest = 3
	}
}
