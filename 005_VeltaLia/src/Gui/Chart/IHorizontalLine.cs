using System.Drawing;

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	///	For use with DrawHorizontalLine() methods
	/// </summary>
	public interface IHorizontalLine : IDrawObject
	{
		/// <summary>
		///	The Y value of the horizontal line
		/// </summary>
		double Y { get; set; }
		
		/// <summary>
		///	The color of the horizontal line
		/// </summary>
		Pen Pen { get; set; }
	}
}
