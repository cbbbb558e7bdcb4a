using System;

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	///	For use with DrawFibonacciTimeExtensions(), DrawFibonacciTimeExtensionsUser()
	/// </summary>
	public interface IFibonacciTimeExtensions : IDrawObject
	{
		/// <summary>
		///	The bar index of the plotted fibonacci time extension
		/// </summary>		
		int StartBarsAgo { get; set; }
		
		/// <summary>
		///	The chart DateTime of the plotted fibonacci time extension
		/// </summary>
		DateTime StartTime { get; set; }
		
		/// <summary>
		///	The chart Y value of the plotted fibonacci time extension
		/// </summary>
		double StartY { get; set; }
		
		/// <summary>
		///	The end bar index of the plotted fibonacci time extension
		/// </summary>
		int EndBarsAgo { get; set; }
		
		/// <summary>
		///	The end chart DateTime of the plotted fibonacci time extension
		/// </summary>
		DateTime EndTime { get; set; }
		
		/// <summary>
		///	The end chart Y value of the plotted fibonacci time extension
		/// </summary>
		double EndY { get; set; }
		
		/// <summary>
		///	Defines wether or not to show calculation values; for use with DrawFibonacciTimeExtensionsUser()
		/// </summary>
		bool ShowText { get; set; }
		
	}
}
