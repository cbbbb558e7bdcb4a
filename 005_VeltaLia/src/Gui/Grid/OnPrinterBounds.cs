/*
 * Computes a page's drawing rectangle by shifting its margin bounds by the printer's hard margins.
 * It reads the physical offsets from the device context, converts them to hundredths of an inch,
 * and subtracts them. Landscape pages keep the top edge and shorten the height instead.
 */
using System;
using System.Drawing.Printing;
using System.Runtime.InteropServices;
using Rectangle = System.Drawing.Rectangle;

namespace VeltaLia.Gui.Grid
{
	public class OnPrinterBounds
	{
		const int PHYSICALOFFSETX = 112;
		const int PHYSICALOFFSETY = 113;

		Rectangle bounds;

		readonly int hardMarginX;
		readonly int hardMarginY; 

		public Rectangle Bounds
		{
			get
			{
				return bounds;
			}
		}
		
		[DllImport("gdi32.dll")]
		static extern int GetDeviceCaps(IntPtr hdc, int capindex);
		
		public OnPrinterBounds(PrintPageEventArgs e)
		{
			IntPtr hdc = e.Graphics.GetHdc();
			
			hardMarginX = GetDeviceCaps(hdc, PHYSICALOFFSETX);
			hardMarginY = GetDeviceCaps(hdc, PHYSICALOFFSETY);
			
			// The Graphics object cannot be used while its device context is held, so the handle
			// is released before reading DPI.
			e.Graphics.ReleaseHdc(hdc);
			
			// Device pixels become hundredths of an inch, matching MarginBounds; for example, 50
			// pixels at 600 dpi gives 8.
			hardMarginX = (int)(hardMarginX * 100.0 / e.Graphics.DpiX);
			hardMarginY = (int)(hardMarginY * 100.0 / e.Graphics.DpiY);
			
			bounds = e.MarginBounds;
			
			if (e.PageSettings.Landscape)
			{
				bounds = new Rectangle(Math.Max(0, bounds.X - hardMarginX) + 2, bounds.Y, 
					bounds.Width - Math.Min(bounds.X, hardMarginX), 
				    bounds.Height - Math.Max(0, e.PageBounds.Bottom - bounds.Bottom - hardMarginY));
			}
			else
			{
				bounds = new Rectangle(Math.Max(0, bounds.X - hardMarginX), Math.Max(0, bounds.Y - hardMarginY), 
					bounds.Width - Math.Min(bounds.X, hardMarginX), 
				    bounds.Height - Math.Min(bounds.Y, hardMarginY));
			}
		}
	}
}
