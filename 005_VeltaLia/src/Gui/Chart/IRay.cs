using System;
using System.Drawing;

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	///	For use with DrawRay()
	/// </summary>
	public interface IRay : IDrawObject
	{
		/// <summary>
		///	The start anchor point bar index of the ray
		/// </summary>
		int Anchor1BarsAgo { get; set; }
		
		/// <summary>
		///	The start anchor point chart DateTime of the ray
		/// </summary>
		DateTime Anchor1Time { get; set; }
		
		/// <summary>
		///	The start anchor point Y value of the ray
		/// </summary>
		double Anchor1Y { get; set; }
		
		/// <summary>
		///	The second anchor point bar index of the ray
		/// </summary>		
		int Anchor2BarsAgo { get; set; }
		
		/// <summary>
		///	The second anchor point chart DateTime of the ray
		/// </summary>
		DateTime Anchor2Time { get; set; }
		
		/// <summary>
		///	The second anchor point Y value of the ray
		/// </summary>
		double Anchor2Y { get; set; }
		
		/// <summary>
		///	The color of the ray
		/// </summary>
		Pen Pen { get; set; }
	}
}
