using System;
using System.Drawing;

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	///	For use with DrawVerticalLine()
	/// </summary>
	public interface IVerticalLine : IDrawObject
	{
		/// <summary>
		///	The bar index of the plotted vertical line
		/// </summary>
		int BarsAgo { get; set; }
		
		/// <summary>
		///	The chart DateTime of the plotted vertical line
		/// </summary>
		DateTime Time { get; set; }
		
		/// <summary>
		///	The color of the vertical line
		/// </summary>
		Pen Pen { get; set; }
	}
}
