namespace VeltaLia.Gui.Chart
{
	/// <summary>
	/// Represents the different types of chart ranges that a chart window is capable of displaying
	/// </summary>
	public enum RangeType
	{
		/// <summary>
		/// A range based upon the specified number of bars
		/// </summary>
		Bars = 0,
		
		/// <summary>
		/// A range based upon the specified number of days
		/// </summary>
		Days,
		
		/// <summary>
		/// A range based upon the specified beginning and ending time that a chart will display
		/// </summary>
		CustomRange
	}

}
