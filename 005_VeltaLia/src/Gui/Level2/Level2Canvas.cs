/*
 * A panel set up in its constructor to do all of its own painting, double-buffered and only in
 * WM_PAINT.
 */
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;

namespace VeltaLia.Gui.Level2
{
	///
	/// Summary description for Level2Canvas.
	/// 
	internal class Level2Canvas : Panel
	{
		#region Constructor
		public Level2Canvas()
		{
			base.SetStyle(ControlStyles.UserPaint, true);
			base.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			base.SetStyle(ControlStyles.DoubleBuffer, true);
		}
		#endregion
	}
}
