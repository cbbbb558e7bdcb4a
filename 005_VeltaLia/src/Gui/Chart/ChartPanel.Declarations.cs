using System;
using System.Collections;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Drawing2D;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Indicator;

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	/// The declarations of a chart panel: its place in the chart, the series and indicators it
	/// holds, its scales, and the caches its painting and the cross hair use.
	/// </summary>
	internal partial class ChartPanel : IDisposable
	{
		#region Variables
		internal ChartControl		chartControl;
		internal int				panel;
		internal Bars[]				barsArray				= new Bars[0];
		internal IndicatorBase[]	indicators				= new IndicatorBase[0];
		internal IndicatorBase		ignoreIndicatorOnScale;
		/// <summary>One entry per ScaleJustification: right, left, overlay.</summary>
		internal YAxisTmpValues[]	yAxisTmpValues			= new YAxisTmpValues[] { new YAxisTmpValues(), new YAxisTmpValues(), new YAxisTmpValues() };
		internal ArrayList			yAxisLabelsRight		= new ArrayList();
		internal ArrayList			yAxisLabelsLeft			= new ArrayList();

		// location and size within the chart canvas; bounds is the area the values are mapped on
		internal int				X;
		internal int				Y;
		internal int				Width;
		internal int				Height;
		internal Rectangle			bounds					= Rectangle.Empty;

		internal bool				horizontalGridLines		= true;
		internal bool				verticalGridLines		= true;
		internal bool				sessionBreakLines		= true;
		internal bool				setDataBoxLabels		= true;
		internal int				dataBoxRow				= -1;
		internal StringCollection	indicatorHeaders		= new StringCollection();
		internal StringCollection	strategyHeaders			= new StringCollection();
		internal ArrayList			sortedBackColorSeries	= new ArrayList();
		internal SolidBrush			backbrush				= new SolidBrush(Color.Empty);
		internal BarsType			barsTypeMinute;

		internal Execution			lastExecution;
		internal Bars				lastExecutionBar;

		// cross hair: the price labels and the pixels saved under the line and labels
		internal int				crossHairYLabelY		= -1;
		internal int				crossHairYLabelLeftX	= -1;
		internal int				crossHairYLabelRightX	= -1;
		internal int				crossHairY				= -1;
		internal Bitmap				crossImageY;
		internal Bitmap				crossImageYLabelLeft;
		internal Bitmap				crossImageYLabelRight;

		// fixed range boxes
		internal int				fixedRangeBoxXLeft		= -1;
		internal int				fixedRangeBoxXRight		= -1;
		internal int				fixedRangeBoxY			= -1;

		// scale caches; double.MinValue marks an unset value
		internal double				cacheMin				= double.MinValue;
		internal double				cacheMax				= double.MinValue;
		internal double				cacheLogMin;
		internal double				cacheDivisor			= 1;
		internal int				cacheZeroY;
		internal double				cacheGetValByYLogMin	= double.MinValue;
		internal double				cacheGetValByYLogMax	= double.MinValue;
		internal double				cacheGetValByYDivisor	= 1;
		internal double				rescaleMax				= double.MinValue;
		internal double				rescaleMin				= double.MinValue;
		internal double				minMaxMargin			= 0.05;
		internal double				minValueOnLogScale		= 0.05;

		// loading state
		internal bool				initialLoadComplete;
		internal bool				waitingForReloadComplete;
		internal int				oldBarsCount;
		internal DateTime			oldLastBarTimestamp		= Cbi.Globals.MinDate;
		internal long				oldLastBarVolume;

		internal string				copyRight				= "\u00a9 " + DateTime.Now.Year + " " + Cbi.Globals.ProductName;
		internal Font				copyRightFont			= new Font("Arial", 7);
		internal int				copyRightFontHeight		= 12;
		#endregion

		#region Properties
		/// <summary>The settings of this panel, kept in the chart's data by panel index.</summary>
		internal PanelData PanelData
		{
			get
			{
				if (chartControl == null || panel < 0 || panel >= chartControl.chartData.panelData.Count)
					return null;
				return (PanelData) chartControl.chartData.panelData[panel];
			}
		}

		internal bool SetDataBoxLabels
		{
			get { return setDataBoxLabels; }
			set { setDataBoxLabels = value; }
		}
		#endregion

		#region Scale
		internal void SetMax(ScaleJustification scaleJustification, double value)
		{
			yAxisTmpValues[(int) scaleJustification].max = value;
		}

		internal void SetMin(ScaleJustification scaleJustification, double value)
		{
			yAxisTmpValues[(int) scaleJustification].min = value;
		}

		/// <summary>
		/// A scale that has seen no value yet (its sentinels untouched) is set around the given
		/// value, one tick either side, so that pixels map to values.
		/// </summary>
		internal void InitializeScaleIfUninitialized(ScaleJustification scaleJustification, double value)
		{
			YAxisTmpValues values = yAxisTmpValues[(int) scaleJustification];
			if (values.max != double.MinValue && values.min != double.MaxValue && values.max > values.min)
				return;

			double tickSize = barsArray.Length == 0 ? 1 : barsArray[0].Instrument.MasterInstrument.TickSize;
			values.max = Math.Max(values.max == double.MinValue ? value : values.max, value) + tickSize;
			values.min = Math.Min(values.min == double.MaxValue ? value : values.min, value) - tickSize;
		}

		/// <summary>
		/// The area the values are mapped on: the canvas width, below the header margin and, on
		/// the last or the maximized panel, above the time axis.
		/// </summary>
		internal void CalculateBounds()
		{
			bool isLast = panel == chartControl.Panels.Length - 1 || (PanelData != null && PanelData.Maximized);
			int top		= Y + chartControl.MarginTop;
			int bottom	= Y + Height - (isLast ? XAxisOffset + chartControl.MarginBottom + chartControl.axisWidth : chartControl.MarginBottom);
			bounds		= new Rectangle(chartControl.CanvasLeft, top, Math.Max(1, chartControl.CanvasRight - chartControl.CanvasLeft), Math.Max(1, bottom - top));
		}

		/// <summary>
		/// Fills the labels of one y axis: one tick per step of the scale, labelled in the price
		/// format of the first series on that scale.
		/// </summary>
		internal void CalculateYAxisLabels(ScaleJustification scaleJustification)
		{
			ArrayList labels = scaleJustification == ScaleJustification.Left ? yAxisLabelsLeft : yAxisLabelsRight;
			labels.Clear();

			double min = GetMin(scaleJustification);
			double max = GetMax(scaleJustification);
			if (min == double.MaxValue || max == double.MinValue || max <= min)
				return;

			Bars bars = GetFirstBarsOnScale(scaleJustification);
			double stepSize		= GetPanelYAxisStepSize(min, max, GetHorizontalGridlineUI(scaleJustification), bars != null);
			double minStepSize	= GetPanelYAxisStepSize(min, max, 0, bars != null);
			stepSize			= Math.Max(stepSize, minStepSize);
			if (stepSize <= 0 || double.IsNaN(stepSize) || (max - min) / stepSize > 1000)
				return;

			float lastLabelY = float.MaxValue;
			for (double value = Math.Ceiling(min / stepSize) * stepSize; value <= max; value += stepSize)
			{
				YAxisInfo yAxisInfo	= new YAxisInfo();
				yAxisInfo.yTick		= GetYByValue(value, scaleJustification);
				yAxisInfo.labelY	= yAxisInfo.yTick - chartControl.textHeight / 2;
				if (yAxisInfo.yTick < bounds.Y || yAxisInfo.yTick > bounds.Y + bounds.Height)
					continue;
				// labels that would overlap the one below are left out, their ticks stay
				if (lastLabelY - yAxisInfo.labelY >= chartControl.textHeight)
				{
					yAxisInfo.valStr	= bars != null ? bars.Instrument.MasterInstrument.FormatPrice(value) : ChartControl.FormatYValue(value);
					lastLabelY			= yAxisInfo.labelY;
				}
				labels.Add(yAxisInfo);
			}
		}
		#endregion

		#region Painting
		internal void PaintHorizontalGridLines(Graphics graphics, double gridInterval, double stepSize, ScaleJustification scaleJustification)
		{
			if (!chartControl.HorizontalGridLines || !horizontalGridLines || stepSize <= 0)
				return;

			double min = GetMin(scaleJustification);
			double max = GetMax(scaleJustification);
			if (min == double.MaxValue || max == double.MinValue || max <= min || (max - min) / stepSize > 1000)
				return;

			for (double value = Math.Ceiling(min / stepSize) * stepSize; value <= max; value += stepSize)
			{
				int y = GetYByValue(value, scaleJustification);
				if (y >= bounds.Y && y <= bounds.Y + bounds.Height)
					graphics.DrawLine(chartControl.HorizontalGridLinesPen, bounds.X, y, bounds.X + bounds.Width, y);
			}
		}

		/// <summary>
		/// An arrow at the right bottom of the canvas tells that the last bar is scrolled out of
		/// view.
		/// </summary>
		internal void PaintLastBarArrow(Graphics graphics)
		{
			int size	= Math.Max(4, chartControl.textHeight / 2);
			int x		= chartControl.CanvasRight - size - 2;
			int y		= Y + Height - (panel == chartControl.Panels.Length - 1 ? XAxisOffset + chartControl.MarginBottom + chartControl.axisWidth : chartControl.MarginBottom) - size - 2;
			Point[] points = new Point[] { new Point(x, y), new Point(x + size, y + size / 2), new Point(x, y + size) };

			SmoothingMode oldSmoothingMode = graphics.SmoothingMode;
			graphics.SmoothingMode = SmoothingMode.AntiAlias;
			graphics.FillPolygon(chartControl.axisBrush, points);
			graphics.SmoothingMode = oldSmoothingMode;
		}

		/// <summary>
		/// Draws the horizontal cross hair line and its price labels at the cross hair value,
		/// saving the pixels below them first so that CrossHairYReset can restore them.
		/// </summary>
		internal void CrossHairYSet(Graphics graphics)
		{
			if (crossImageY != null || chartControl.crossHairValueRight == double.MinValue)
				return;

			crossHairY = GetYByValue(chartControl.crossHairValueRight, ScaleJustification.Right);
			if (crossHairY < bounds.Y || crossHairY > bounds.Y + bounds.Height)
				return;

			crossHairYLabelY		= crossHairY - chartControl.textHeight / 2;
			crossHairYLabelRightX	= X + Width - chartControl.yAxisOffsetRight;
			crossHairYLabelLeftX	= chartControl.CanvasLeft - chartControl.yAxisOffsetLeft - chartControl.axisWidth;

			IntPtr src = graphics.GetHdc();
			crossImageY = SaveArea(src, chartControl.CanvasLeft, crossHairY, chartControl.CanvasRight - chartControl.CanvasLeft, 1);
			if (HasRightYAxis)
				crossImageYLabelRight = SaveArea(src, crossHairYLabelRightX, crossHairYLabelY, chartControl.yAxisOffsetRight, chartControl.textHeight + 1);
			if (HasLeftYAxis)
				crossImageYLabelLeft = SaveArea(src, crossHairYLabelLeftX, crossHairYLabelY, chartControl.yAxisOffsetLeft, chartControl.textHeight + 1);
			graphics.ReleaseHdc(src);

			Pen pen = chartControl.BackColor.GetBrightness() >= 0.5 ? chartControl.crossHairPenBlack : chartControl.crossHairPenWhite;
			graphics.DrawLine(pen, chartControl.CanvasLeft, crossHairY, chartControl.CanvasRight, crossHairY);

			if (HasRightYAxis)
				DrawCrosshairPriceMarkerRight(graphics, GetValueByY(crossHairY, ScaleJustification.Right), GetFirstBarsOnScale(ScaleJustification.Right));
			if (HasLeftYAxis)
				DrawCrosshairPriceMarkerLeft(graphics, GetValueByY(crossHairY, ScaleJustification.Left), GetFirstBarsOnScale(ScaleJustification.Left));
		}

		internal void CrossHairYReset(Graphics graphics)
		{
			if (crossImageY != null)
				graphics.DrawImage(crossImageY, chartControl.CanvasLeft, crossHairY);
			if (crossImageYLabelRight != null)
				graphics.DrawImage(crossImageYLabelRight, crossHairYLabelRightX, crossHairYLabelY);
			if (crossImageYLabelLeft != null)
				graphics.DrawImage(crossImageYLabelLeft, crossHairYLabelLeftX, crossHairYLabelY);

			crossImageY				= null;
			crossImageYLabelRight	= null;
			crossImageYLabelLeft	= null;
		}

		private static Bitmap SaveArea(IntPtr src, int x, int y, int width, int height)
		{
			Bitmap bitmap = new Bitmap(Math.Max(1, width), Math.Max(1, height));
			using (Graphics memoryGraph = Graphics.FromImage(bitmap))
			{
				IntPtr dst = memoryGraph.GetHdc();
				ChartControl.BitBlt(dst, 0, 0, bitmap.Width, bitmap.Height, src, x, y, ChartControl.SRCCOPY);
				memoryGraph.ReleaseHdc(dst);
			}
			return bitmap;
		}
		#endregion

		#region IDisposable
		public void Dispose()
		{
			backbrush.Dispose();
			copyRightFont.Dispose();
			if (crossImageY != null)			crossImageY.Dispose();
			if (crossImageYLabelLeft != null)	crossImageYLabelLeft.Dispose();
			if (crossImageYLabelRight != null)	crossImageYLabelRight.Dispose();
		}
		#endregion
	}
}
