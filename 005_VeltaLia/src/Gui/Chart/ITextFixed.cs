using System.Drawing;
using VeltaLia.Data;

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	/// For use with text drawn at a fixed place in the chart area instead of being tied to a bar or
	/// price. Unlike IText it has no bar index, time or Y value; TextPosition alone sets where it
	/// appears.
	/// </summary>
	public interface ITextFixed : IDrawObject
	{
		/// <summary>
		///	The transparency of the text fixed area
		/// </summary>		
		int AreaOpacity { get; set; }
		
		/// <summary>
		///	The area color of the text fixed area
		/// </summary>
		Color AreaColor { get; set; }
				
		/// <summary>
		///	The font of the text fixed area
		/// </summary>
		Font Font { get; set; }
		
		/// <summary>
		///	The pen template
		/// </summary>
		Pen Pen { get; set; }
				
		/// <summary>
		///	The text to display in the text fixed area
		/// </summary>
		string Text { get; set; }
		
		/// <summary>
		///	The color of the text to display in the text fixed area
		/// </summary>
		Color TextColor { get; set; }
		
		/// <summary>
		///	The position of the text fixed area
		/// </summary>
		TextPosition TextPosition { get; set; }
	}
}
