namespace VeltaLia.Gui.Chart
{
	/// <summary>
	/// Represents the possible locations to draw the third dimension of region plots (area plots)
	/// </summary>
	public enum ScaleJustification
	{
		/// <summary>
		/// Draws the region from the y axis defined to the right axis on the chart
		/// </summary>
		Right,
		
		/// <summary>
		/// Draws the region from the left axis defined to the y axis on the chart
		/// </summary>
		Left,
		
		/// <summary>
		/// Draws the region from the special overlay'ed axis to the upper first, second and 
		/// third chart pane borders
		/// </summary>
		Overlay
	}
}
