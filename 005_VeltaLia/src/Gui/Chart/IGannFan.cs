using System;

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	///	For use with DrawGannFan(), DrawGannFanUser()
	/// </summary>
	public interface IGannFan : IDrawObject
	{
		/// <summary>
		///	The bar index of the plotted gann fan
		/// </summary>
		int BarsAgo { get; set; }
		
		/// <summary>
		///	The direction of the gann fan; for use with DrawGannFanUser()
		/// </summary>
		GannFanDirection GannFanDirection { get; set; }
		
		/// <summary>
		///	Points per bar for the plotted gann fan; for use with DrawGannFanUser()
		/// </summary>
		double PointsPerBar { get; set; }
		
		/// <summary>
		///	Defines wether or not to show calculation values; for use with DrawGannFanUser()
		/// </summary>
		bool ShowText { get; set; }
		
		/// <summary>
		///	The chart DateTime of the plotted gann fan
		/// </summary>
		DateTime Time { get; set; }
		
		/// <summary>
		///	The Y value of the plotted gann fan
		/// </summary>
		double Y { get; set; }
	}
}
