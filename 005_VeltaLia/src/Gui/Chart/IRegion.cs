namespace VeltaLia.Gui.Chart
{
	using System;
	using System.Drawing;

	/// <summary>
	///	For use with DrawRegion()
	/// </summary>
	public interface IRegion : IDrawObject
	{
		/// <summary>
		///	The opacity of the area that is filled in with color
		/// </summary>
		int AreaOpacity { get; set; }
		
		/// <summary>
		///	The area inside the region
		/// </summary>
		Color AreaColor { get; set; }
		
		/// <summary>
		///	The bar index of the end of the region
		/// </summary>
		int EndBarsAgo { get; set; }
		
		/// <summary>
		///	The chart DateTime of the end of the region
		/// </summary>
		DateTime EndTime { get; set; }
		
		/// <summary>
		///	The bar index of the start of the region
		/// </summary>
		int StartBarsAgo { get; set; }
		
		/// <summary>
		///	The chart DateTime of the start of the region
		/// </summary>
		DateTime StartTime { get; set; }
		
		/// <summary>
		///	The color of the region
		/// </summary>
		Pen Pen { get; set; }
		
		/// <summary>
		///	The chart Y value of the start of the region
		/// </summary>
		double Y { get; set; }
	}
}
