using System;

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	///	For use with DrawFibonacciCircle()
	/// </summary>
	public interface IFibonacciCircle : IDrawObject
	{
		/// <summary>
		///	The end bar index of the plotted fibonacci circle
		/// </summary>		
		int EndBarsAgo { get; set; }
			
		/// <summary>
		///	The end chart DateTime of the plotted fibonacci circle
		/// </summary>		
		DateTime EndTime { get; set; }
		
		/// <summary>
		///	The end Y value of the plotted fibonacci circle
		/// </summary>		
		double EndY { get; set; }
		
		/// <summary>
		///	The bar index of the plotted fibonacci circle
		/// </summary>	
		int StartBarsAgo { get; set; }
		
		/// <summary>
		///	The chart DateTime of the plotted fibonacci circle
		/// </summary>			
		DateTime StartTime{ get; set; }
		
		/// <summary>
		///	The chart Y value of the plotted fibonacci circle
		/// </summary>		
		double StartY { get; set; }
		
		/// <summary>
		///	Defines wether or not to show calculation values; for use with DrawFibonacciCircleUser()
		/// </summary>
		bool ShowText { get; set; }
	}
}
