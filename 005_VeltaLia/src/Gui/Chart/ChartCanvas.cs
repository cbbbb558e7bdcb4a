using System;
using System.Windows.Forms;

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	/// The surface the chart paints on: a double buffered panel that takes the focus on a click
	/// and hands the arrow, page and other navigation keys to its key handlers, as the chart's
	/// keyboard scrolling and zooming need.
	/// </summary>
	public class ChartCanvas : Panel
	{
		public ChartCanvas()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
			TabStop = true;
		}

		protected override bool IsInputKey(Keys keyData)
		{
			switch (keyData & Keys.KeyCode)
			{
				case Keys.Left:
				case Keys.Right:
				case Keys.Up:
				case Keys.Down:
				case Keys.PageUp:
				case Keys.PageDown:
				case Keys.Home:
				case Keys.End:
					return true;
			}
			return base.IsInputKey(keyData);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (!Focused)
				Focus();
			base.OnMouseDown(e);
		}
	}
}
