using System;
using System.Drawing;

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	///	For use with DrawText()
	/// </summary>
	public interface IText : IDrawObject
	{
		/// <summary>
		///	The alignment of the text
		/// </summary>
		StringAlignment Alignment { get; set; }
		
		/// <summary>
		///	The opacity of the area that is filled in with color
		/// </summary>
		int AreaOpacity { get; set; }
		
		/// <summary>
		///	The ara color behind the text object
		/// </summary>
		Color AreaColor { get; set; }
		
		/// <summary>
		///	The bar index of the text object plotted on the chart
		/// </summary>
		int BarsAgo { get; set; }
		
		/// <summary>
		///	The text color
		/// </summary>
		Color TextColor { get; set; }
		
		/// <summary>
		///	The font of the plotted text. Must use the UserControlCollection.FontDialog to retrieve a default font, or
		/// use the static method VeltaLia.Gui.Chart.ChartControl.GetDefaultFont()
		/// </summary>
		Font Font { get; set; }
		
		/// <summary>
		///	The pen surrounding the object. Must use the UserControlCollection.PenPicker to retrieve a default pen
		/// </summary>
		Pen Pen { get; set; }
		
		/// <summary>
		///	The text to plot
		/// </summary>
		string Text { get; set; }
		
		/// <summary>
		///	The DateTime of the time of the text object plotted on the chart
		/// </summary>
		DateTime Time { get; set; }
		
		/// <summary>
		///	The Y value of the text object plotted on the chart. 
		/// </summary>
		double Y { get; set; }
		
		/// <summary>
		///	A vertical pixel offset value to nudge the text up or down
		/// </summary>
		int YPixelOffset { get; set; }
	}
}
