using System;

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	///	For use with DrawRectangle()
	/// </summary>
	public interface IRectangle : IDrawObject, IShape
	{
		/// <summary>
		///	The end bar index of the plotted rectangle
		/// </summary>
		int EndBarsAgo { get; set; }
			
		/// <summary>
		///	The end chart DateTime of the plotted rectangle
		/// </summary>
		DateTime EndTime { get; set; }
		
		/// <summary>
		///	The end Y value of the plotted rectangle
		/// </summary>
		double EndY { get; set; }
	
		/// <summary>
		///	The bar index of the plotted rectangle
		/// </summary>		
		int StartBarsAgo { get; set; }
		
		/// <summary>
		///	The chart DateTime of the plotted rectangle
		/// </summary>
		DateTime StartTime { get; set; }
		
		/// <summary>
		///	The chart Y value of the plotted rectangle
		/// </summary>		
		double StartY { get; set; }
	}
}
