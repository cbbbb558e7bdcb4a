using System;

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	///	For use with DrawEllipse()
	/// </summary>
	public interface IEllipse : IDrawObject, IShape
	{
		/// <summary>
		///	The end bar index of the plotted ellipse
		/// </summary>		
		int EndBarsAgo { get; set; }
		
		/// <summary>
		///	The end chart DateTime of the plotted ellipse
		/// </summary>		
		DateTime EndTime { get; set; }
		
		/// <summary>
		///	The end Y value of the plotted ellipse
		/// </summary>		
		double EndY { get; set; }
		
		/// <summary>
		///	The start bar index of the plotted ellipse
		/// </summary>		
		int StartBarsAgo { get; set; }
		
		/// <summary>
		///	The start chart DateTime of the plotted ellipse
		/// </summary>
		DateTime StartTime { get; set; }
		
		/// <summary>
		///	The start Y value of the plotted ellipse
		/// </summary>		
		double StartY { get; set; }
		
	}
}
