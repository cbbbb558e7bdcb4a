/*
 * Four bar painters: candlesticks, OHLC bars, high-low bars and boxes. Each registers one instance
 * with ChartStyle through a static field initializer. For every bar from fromIdx to toIdx, a
 * painter asks the chart control for x and y pixels. It takes the bar's colour from GetBarColor,
 * and falls back to the up or down colour when that returns Color.Empty. GetBarPaintWidth gives
 * the horizontal room each style needs for a given bar width. IsTransparent reports when every
 * colour the style draws with is transparent.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using VeltaLia.Data;

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	/// Candle sticks: a body from open to close, filled in the up or down colour (or the colour
	/// an indicator or strategy sets for the bar), outlined with Pen, and a wick from low to high.
	/// </summary>
	public class CandleStickStyle : ChartStyle
	{
		/// <summary>
		/// Registration happens when this class's static fields are initialized. The bool only
		/// stores what Register returned.
		/// </summary>
		private static bool registered = ChartStyle.Register(new CandleStickStyle());

		public CandleStickStyle() : base(ChartStyleType.CandleStick) {}

		/// <summary>
		/// Colours are value types and copy as they are. The pens go through Globals.Clone, so the
		/// clone does not receive the same Pen references.
		/// </summary>
		public override object Clone()
		{
			CandleStickStyle clone	= new CandleStickStyle();
			clone.BarWidth			= BarWidth;
			clone.DownColor			= DownColor;
			clone.Pen				= Globals.Clone(Pen);
			clone.Pen2				= Globals.Clone(Pen2);
			clone.UpColor			= UpColor;
			return clone;
		}

		public override string DisplayName { get { return "Candlestick"; } }

		/// <summary>
		/// The body extends BarWidth on each side of the centre pixel, plus the pen width. For
		/// example, barWidth 3 and pen width 1 give 1 + 2 * (3 + 1) = 9. A fractional pen width is
		/// truncated, so 1.5 counts as 1.
		/// </summary>
		public override int GetBarPaintWidth(int barWidth) { return 1 + 2 * (barWidth + (int) Pen.Width); }

		/// <summary>
		/// A visible outline pen keeps the style visible even when both body colours are
		/// transparent.
		/// </summary>
		public override bool IsTransparent { get { return UpColor == Color.Transparent && DownColor == Color.Transparent && Pen.Color == Color.Transparent; } }

		public override void PaintBars(ChartControl chartControl, Graphics graphics, Bars bars, int panelIdx, int fromIdx, int toIdx, Rectangle bounds, double max, double min)
		{
			// The half width is at least 1, so the body is always at least 2 pixels wide, even
			// when BarWidthUI is 0 or negative.
			int halfWidth = Math.Max(1, BarWidthUI);
			// The range is inclusive. If fromIdx is greater than toIdx, nothing is painted.
			for (int idx = fromIdx; idx <= toIdx; idx++)
			{
				double	open	= bars.GetOpen(idx);
				double	close	= bars.GetClose(idx);
				int		x		= chartControl.GetXByBarIdx(bars, idx);
				int		yHigh	= chartControl.GetYByValue(bars, bars.GetHigh(idx));
				int		yLow	= chartControl.GetYByValue(bars, bars.GetLow(idx));
				int		yOpen	= chartControl.GetYByValue(bars, open);
				int		yClose	= chartControl.GetYByValue(bars, close);

				// Color.Empty means no outline override for this bar, so the style's pen colour is
				// used. A new pen is made per bar and released by the using block.
				Color outline = chartControl.GetCandleOutlineColor(bars, idx);
				using (Pen pen = new Pen(outline == Color.Empty ? Pen.Color : outline, Pen.Width))
				{
					pen.DashStyle = Pen.DashStyle;
					// The wick is drawn in two pieces, above and below the body, so it does not
					// cross a partly transparent body. In GDI+, y grows downward, so the smaller y
					// is the body's top edge.
					graphics.DrawLine(pen, x, yHigh, x, Math.Min(yOpen, yClose));
					graphics.DrawLine(pen, x, Math.Max(yOpen, yClose), x, yLow);

					Color fill = chartControl.GetBarColor(bars, idx);
					if (fill == Color.Empty)
						fill = close >= open ? UpColor : DownColor;
					int top = Math.Min(yOpen, yClose);
					// The height is at least 1, so a bar whose open and close map to the same
					// pixel (for example, both at 120) still shows a 1-pixel body.
					int height = Math.Max(1, Math.Abs(yOpen - yClose));
					// A transparent fill skips only the brush. The outline below is drawn in every
					// case.
					if (fill != Color.Transparent)
						using (SolidBrush brush = new SolidBrush(fill))
							graphics.FillRectangle(brush, x - halfWidth, top, 2 * halfWidth, height);
					graphics.DrawRectangle(pen, x - halfWidth, top, 2 * halfWidth, height);
				}
			}
		}
	}

	/// <summary>
	/// Open-high-low-close bars: a line from low to high with the open to the left and the close
	/// to the right, in the up or down colour.
	/// </summary>
	public class OhlcStyle : ChartStyle
	{
		private static bool registered = ChartStyle.Register(new OhlcStyle());

		public OhlcStyle() : base(ChartStyleType.OHLC) {}

		public override object Clone()
		{
			OhlcStyle clone		= new OhlcStyle();
			clone.BarWidth		= BarWidth;
			clone.DownColor		= DownColor;
			clone.Pen			= Globals.Clone(Pen);
			clone.Pen2			= Globals.Clone(Pen2);
			clone.UpColor		= UpColor;
			return clone;
		}

		public override string DisplayName { get { return "OHLC"; } }

		/// <summary>
		/// The width is the centre pixel plus a tick and one pixel on each side. For example,
		/// barWidth 3 gives 1 + 2 * (3 + 1) = 9.
		/// </summary>
		public override int GetBarPaintWidth(int barWidth) { return 1 + 2 * (barWidth + 1); }

		/// <summary>
		/// The pen colour is not checked here because the OHLC painter draws only in the up and
		/// down colours.
		/// </summary>
		public override bool IsTransparent { get { return UpColor == Color.Transparent && DownColor == Color.Transparent; } }

		public override void PaintBars(ChartControl chartControl, Graphics graphics, Bars bars, int panelIdx, int fromIdx, int toIdx, Rectangle bounds, double max, double min)
		{
			// The open and close ticks are at least 1 pixel long.
			int tick = Math.Max(1, BarWidthUI);
			for (int idx = fromIdx; idx <= toIdx; idx++)
			{
				double	open	= bars.GetOpen(idx);
				double	close	= bars.GetClose(idx);
				int		x		= chartControl.GetXByBarIdx(bars, idx);
				Color	color	= chartControl.GetBarColor(bars, idx);
				if (color == Color.Empty)
					color = close >= open ? UpColor : DownColor;

				// The line width is half of BarWidthUI, rounded down by integer division, and at
				// least 1. For example, BarWidthUI 5 gives 2, and BarWidthUI 1 gives 1.
				using (Pen pen = new Pen(color, Math.Max(1, BarWidthUI / 2)))
				{
					graphics.DrawLine(pen, x, chartControl.GetYByValue(bars, bars.GetHigh(idx)), x, chartControl.GetYByValue(bars, bars.GetLow(idx)));
					// The open tick points left of the bar and the close tick points right.
					graphics.DrawLine(pen, x - tick, chartControl.GetYByValue(bars, open), x, chartControl.GetYByValue(bars, open));
					graphics.DrawLine(pen, x, chartControl.GetYByValue(bars, close), x + tick, chartControl.GetYByValue(bars, close));
				}
			}
		}
	}

	/// <summary>
	/// High-low bars: a line from low to high in the up or down colour.
	/// </summary>
	public class HiLoBarsStyle : ChartStyle
	{
		private static bool registered = ChartStyle.Register(new HiLoBarsStyle());

		public HiLoBarsStyle() : base(ChartStyleType.HiLoBars) {}

		public override object Clone()
		{
			HiLoBarsStyle clone	= new HiLoBarsStyle();
			clone.BarWidth		= BarWidth;
			clone.DownColor		= DownColor;
			clone.Pen			= Globals.Clone(Pen);
			clone.Pen2			= Globals.Clone(Pen2);
			clone.UpColor		= UpColor;
			return clone;
		}

		public override string DisplayName { get { return "Hi-Lo Bars"; } }

		/// <summary>
		/// A high-low bar is a single line, so it needs only barWidth plus the centre pixel. For
		/// example, 3 gives 4.
		/// </summary>
		public override int GetBarPaintWidth(int barWidth) { return 1 + barWidth; }

		public override bool IsTransparent { get { return UpColor == Color.Transparent && DownColor == Color.Transparent; } }

		public override void PaintBars(ChartControl chartControl, Graphics graphics, Bars bars, int panelIdx, int fromIdx, int toIdx, Rectangle bounds, double max, double min)
		{
			for (int idx = fromIdx; idx <= toIdx; idx++)
			{
				int		x		= chartControl.GetXByBarIdx(bars, idx);
				Color	color	= chartControl.GetBarColor(bars, idx);
				if (color == Color.Empty)
					color = bars.GetClose(idx) >= bars.GetOpen(idx) ? UpColor : DownColor;
				// The line is as thick as BarWidthUI, and at least 1 pixel.
				using (Pen pen = new Pen(color, Math.Max(1, BarWidthUI)))
					graphics.DrawLine(pen, x, chartControl.GetYByValue(bars, bars.GetHigh(idx)), x, chartControl.GetYByValue(bars, bars.GetLow(idx)));
			}
		}
	}

	/// <summary>
	/// Boxes: a frame from low to high over the bar's width, filled in the up or down colour.
	/// </summary>
	public class BoxStyle : ChartStyle
	{
		private static bool registered = ChartStyle.Register(new BoxStyle());

		public BoxStyle() : base(ChartStyleType.Box) {}

		public override object Clone()
		{
			BoxStyle clone		= new BoxStyle();
			clone.BarWidth		= BarWidth;
			clone.DownColor		= DownColor;
			clone.Pen			= Globals.Clone(Pen);
			clone.Pen2			= Globals.Clone(Pen2);
			clone.UpColor		= UpColor;
			return clone;
		}

		public override string DisplayName { get { return "Box"; } }

		public override int GetBarPaintWidth(int barWidth) { return 1 + 2 * (barWidth + (int) Pen.Width); }

		public override bool IsTransparent { get { return UpColor == Color.Transparent && DownColor == Color.Transparent && Pen.Color == Color.Transparent; } }

		public override void PaintBars(ChartControl chartControl, Graphics graphics, Bars bars, int panelIdx, int fromIdx, int toIdx, Rectangle bounds, double max, double min)
		{
			int halfWidth = Math.Max(1, BarWidthUI);
			for (int idx = fromIdx; idx <= toIdx; idx++)
			{
				int		x		= chartControl.GetXByBarIdx(bars, idx);
				int		yHigh	= chartControl.GetYByValue(bars, bars.GetHigh(idx));
				int		yLow	= chartControl.GetYByValue(bars, bars.GetLow(idx));
				Color	fill	= chartControl.GetBarColor(bars, idx);
				if (fill == Color.Empty)
					fill = bars.GetClose(idx) >= bars.GetOpen(idx) ? UpColor : DownColor;
				if (fill != Color.Transparent)
					using (SolidBrush brush = new SolidBrush(fill))
						graphics.FillRectangle(brush, x - halfWidth, yHigh, 2 * halfWidth, Math.Max(1, yLow - yHigh));
				// The style's own Pen is drawn with directly and is not disposed here, because the
				// style owns it.
				graphics.DrawRectangle(Pen, x - halfWidth, yHigh, 2 * halfWidth, Math.Max(1, yLow - yHigh));
			}
		}
	}
}
