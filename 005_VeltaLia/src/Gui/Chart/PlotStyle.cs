namespace VeltaLia.Gui.Chart
{
	/// <summary>
	/// Represents the visual style of a plot
	/// </summary>
	public enum PlotStyle
	{
		/// <summary>
		/// Plots a bar with open tick on left, close tick on right and high/low connected via a line
		/// </summary>
		Bar		= 0,
	
		/// <summary>
		/// Plots a filled region
		/// </summary>
		Block,
	
		/// <summary>
		/// Plots a cross
		/// </summary>
		Cross,
	
		/// <summary>
		/// Plots a dot
		/// </summary>
		Dot,
		
		/// <summary>
		/// Plots a line parallel to the Y axis that spans from High to Low value
		/// </summary>
		Hash,
		
		/// <summary>
		/// Plots a line perpendicular to the Y axis that is constant across the chart
		/// </summary>
		HLine,
		
		/// <summary>
		/// Plots a line
		/// </summary>
		Line,
		
		/// <summary>
		/// Plots a square
		/// </summary>
		Square,
		
		/// <summary>
		/// Plots upward pointing triangle below the Low plot
		/// </summary>
		TriangleDown,
		
		/// <summary>
		/// Plots left pointing triangle to the left of the High plot
		/// </summary>
		TriangleLeft,
		
		/// <summary>
		/// Plots right pointing triangle to the right of the Low plot
		/// </summary>
		TriangleRight,
		
		/// <summary>
		/// Plots downward pointing triangle above the High plot
		/// </summary>
		TriangleUp
	}
}
