namespace VeltaLia.Gui.Chart
{
	using System;
	using System.Drawing;

	/// <summary>
	///	For use with DrawLine() methods
	/// </summary>
	public interface ILine : IDrawObject
	{
		/// <summary>
		///	The bar index of the end of the plotted line
		/// </summary>
		int EndBarsAgo { get; set; }
		
		/// <summary>
		///	The chart DateTime of the end of the plotted line
		/// </summary>
		DateTime EndTime { get; set; }
		
		/// <summary>
		///	The chart Y value of the end of the plotted line
		/// </summary>
		double EndY { get; set; }
		
		/// <summary>
		///	The color of the line
		/// </summary>
		Pen Pen { get; set; }
		
		/// <summary>
		///	The bar index of the start of the plotted line
		/// </summary>		
		int StartBarsAgo { get; set; }
		
		/// <summary>
		///	The chart DateTime of the start of the plotted line
		/// </summary>
		DateTime StartTime { get; set; }
		
		/// <summary>
		///	the chart Y value of the start of the plotted line
		/// </summary>
		double StartY { get; set; }
	}
}
