using System;

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	///	For use with DrawTriangle(), DrawTriangle()
	/// </summary>
	public interface ITriangle : IDrawObject, IShape
	{
		/// <summary>
		///	The first draw anchor point bar index of the triangle
		/// </summary>
		int Anchor1BarsAgo { get; set; }
		
		/// <summary>
		///	The second draw anchor point bar index of the triangle
		/// </summary>		
		int Anchor2BarsAgo { get; set; }
		
		/// <summary>
		///	The third draw anchor point bar index of the triangle
		/// </summary>
		int Anchor3BarsAgo { get; set; }
		
		/// <summary>
		///	The first draw anchor point chart DateTime of the plotted triangle
		/// </summary>
		DateTime Anchor1Time { get; set; }
		
		/// <summary>
		///	The second draw anchor point chart DateTime of the plotted triangle
		/// </summary>
		DateTime Anchor2Time { get; set; }
		
		/// <summary>
		///	The third draw anchor point chart DateTime of the plotted triangle
		/// </summary>		
		DateTime Anchor3Time { get; set; }
		
		/// <summary>
		///	The first draw anchor point chart Y value of the plotted triangle
		/// </summary>
		double Anchor1Y { get; set; }
		
		/// <summary>
		///	The second draw anchor point chart Y value of the plotted triangle
		/// </summary>		
		double Anchor2Y { get; set; }
		
		/// <summary>
		///	The third draw anchor point chart Y value of the plotted triangle
		/// </summary>
		double Anchor3Y { get; set; }
	}
}
