using System.Drawing;

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	///	For use with DrawRectangle(), DrawEllipse()
	/// </summary>
	public interface IShape : IDrawObject
	{
		/// <summary>
		///	The opacity of the area that is filled in with color
		/// </summary>		
		int AreaOpacity { get; set; }
		
		/// <summary>
		///	The area inside the shape
		/// </summary>
		Color AreaColor { get; set; }
		
		/// <summary>
		///	The color of the shape
		/// </summary>
		Pen Pen { get; set; }
	}
}
