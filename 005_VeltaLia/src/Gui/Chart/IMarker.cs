using System;
using System.Drawing;

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	///	For use with DrawDot(), DrawDiamond(), DrawTriangleUp(), DrawTriangleDown(..), DrawSquare(), DrawArrowDown(), DrawArrowUp()
	/// </summary>
	public interface IMarker : IDrawObject
	{
		/// <summary>
		///	The bar index of the marker
		/// </summary>
		int BarsAgo { get; set; }
	
		/// <summary>
		///	The color of the marker
		/// </summary>
		Color Color { get; set; }
				
		/// <summary>
		///	The chart DateTime of the marker
		/// </summary>
		DateTime Time { get; set; }
		
		/// <summary>
		///	The chart Y value of the marker
		/// </summary>
		double Y { get; set; }
	}
}
