namespace VeltaLia.Gui.Chart
{
	/// <summary>
	/// Represents the default behavior of the y axis of a chart
	/// </summary>
	public enum YAxisRangeType
	{
		/// <summary>
		/// Y axis is based upon the high and low values of the bars currently displayed
		/// </summary>
		Automatic = 0,
		
		/// <summary>
		/// Y axis range is static and set by the third party developer
		/// </summary>
		Fixed
	}

}
