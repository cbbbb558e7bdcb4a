using System;

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	///	For use with DrawFibonacciRetracements(), DrawFibonacciRetracementsUser()
	/// </summary>
	public interface IFibonacciRetracements : IDrawObject
	{
		/// <summary>
		///	The end bar index of the fibonacci retracement
		/// </summary>
		int EndBarsAgo { get; set; }
			
		/// <summary>
		///	The end chart DateTime of the fibonacci retracement
		/// </summary>
		DateTime EndTime { get; set; }
		
		/// <summary>
		///	The end Y value of the fibonacci retracement
		/// </summary>
		double EndY { get; set; }
	
		/// <summary>
		///	Extend supporting lines to the left; for use with DrawFibonacciRetracementsUser()
		/// </summary>
		bool ExtendLeft { get; set; }
		
		/// <summary>
		///	Extend supporting lines to the right; for use with DrawFibonacciRetracementsUser()
		/// </summary>		
		bool ExtendRight { get; set; }
		
		/// <summary>
		///	Defines wether or not to show calculation values; for use with DrawFibonacciRetracementsUser()
		/// </summary>
		bool ShowText { get; set; }
		
		/// <summary>
		///	The bar index of the fibonacci retracement
		/// </summary>
		int StartBarsAgo { get; set; }
		
		
		/// <summary>
		///	The chart DateTime of the fibonacci retracement
		/// </summary>		
		DateTime StartTime { get; set; }
		
		/// <summary>
		///	The chart Y value of the fibonacci retracement
		/// </summary>
		double StartY { get; set; }

	}
}
