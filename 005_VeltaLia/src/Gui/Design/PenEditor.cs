#region Using declarations
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
#endregion

namespace VeltaLia.Gui.Design
{
	/// <summary>
	/// Paints a pen's line in its property grid cell; the pen's values are edited through
	/// PenConverter's expanded properties.
	/// </summary>
	public class PenEditor : UITypeEditor
	{
		public override bool GetPaintValueSupported(ITypeDescriptorContext context)
		{
			return true;
		}

		public override void PaintValue(PaintValueEventArgs e)
		{
			using (SolidBrush brush = new SolidBrush(Color.White))
				e.Graphics.FillRectangle(brush, e.Bounds);

			Pen pen = e.Value as Pen;
			if (pen == null)
				return;

			using (Pen p = new Pen(pen.Color, Math.Min(pen.Width, e.Bounds.Height)))
			{
				p.DashStyle = pen.DashStyle;
				e.Graphics.DrawLine(p, e.Bounds.X, e.Bounds.Y + e.Bounds.Height / 2, e.Bounds.Right, e.Bounds.Y + e.Bounds.Height / 2);
			}
		}
	}
}
