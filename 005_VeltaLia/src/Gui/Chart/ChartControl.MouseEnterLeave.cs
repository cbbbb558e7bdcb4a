/*
 * Turns a mouse position on a chart panel into a time or bar position and a price, and tracks the
 * pointer entering and leaving the chart. The snap helper picks its path by whether bars are
 * equidistant and which snap modes are on, returning results through ref and out parameters. Enter
 * and leave update shared fields such as isMouseOnChart and popupActivated.
 */
using System;
using System.Collections;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui.Chart;
using VeltaLia.Gui;
using VeltaLia.Gui.SuperDom;

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	/// Base control to display OHLC charts
	/// </summary>
	public partial class ChartControl : UserControl, ICloneable, IChartData, IHotKeyProcessor
	{
		#region  Helper methods
		
		private object GetTimeBarValueSnapMode(
			ChartPanel panel, int x, int y, ref DateTime time,
			ref double barDouble, out double val,
			bool dontSnapValue, ScaleJustification scaleJustification, bool isFirstClick)
		{
			object hitTest = null;
			int index = -1;
			VeltaLia.Data.Bars nonEquidistantBars = null;
			ArrayList barTimes = null;

			// A stored bar position or time replaces x, so the result is recomputed from that
			// anchor rather than from the pointer.
			if (EquidistantBars && barDouble >= 0)
				x = GetXByBarIdxDouble(barDouble);
			else if (!EquidistantBars && time != VeltaLia.Cbi.Globals.MinDate)
				x = GetXByTime(time);

			if (EquidistantBars && SnapModeBar)
			{
				// Bar snapping rounds to the nearest bar, e.g. 12.6 becomes 13; time is reset to
				// MinDate on both equidistant paths.
				index = (int) Math.Round(GetBarDoubleByX(x));
				time = VeltaLia.Cbi.Globals.MinDate;
				barDouble = index;
			}
			else if (EquidistantBars && !SnapModeBar)
			{
				barDouble = GetBarDoubleByX(x);
				time = VeltaLia.Cbi.Globals.MinDate;
			}
			else if (!EquidistantBars && SnapModeBar)
				time = panel.GetSnappedTimeNonEquidistant(x, time, out nonEquidistantBars, out barTimes, out index);
			else
				time = GetTimeByX(x);

			if (!dontSnapValue)
			{
				// Fibonacci time extensions take the raw price even when price snapping is on.
				if( editMode == DrawType.FibonacciTimeExtensions )
				{
					val = panel.GetValueByY(y, scaleJustification);
				}
				else if (SnapModePrice && EquidistantBars)
					val = panel.GetValueSnapMode(
						panel.barsArray.Length > 0
							? panel.barsArray[0]
							: null, null, index, y, scaleJustification,
						isFirstClick, out hitTest);
				else if (SnapModePrice && !EquidistantBars)
					val = panel.GetValueSnapMode(
						nonEquidistantBars, barTimes, index, y,
						scaleJustification, isFirstClick, out hitTest);
				else
					val = panel.GetValueByY(y, scaleJustification);
			}
			else
				val = panel.GetValueByY(y, scaleJustification);
			
			// Stays null unless a snapping call set it.
			return hitTest;
		}
		
		private void OnMouseEnter(object sender, EventArgs e)
		{
			isMouseOnChart	= true;
			popupActivated	= false;

			// The data box is rebuilt only when the pointer arrives from another chart.
			if (VeltaLia.Gui.Globals.ChartDataBox.lastChartControl != this)
				InitDataBox();

			SetFocus();

			VeltaLia.Gui.Globals.ChartDataBox.lastChartControl = this;
		}

		private void OnMouseLeave(object sender, EventArgs e)
		{
			isMouseOnChart = false;

			// When a popup opened, the last pointer coordinates are kept.
			if (!popupActivated)
			{
				actualMouseX = -1;
				actualMouseY = -1;
			}

			if (pnlChart.Cursor == Cursors.HSplit)
			{
				pnlChart.Cursor = currentCursor;
				splitterPanel = null;
			}

			if (seriesHitTestBitmap != null)
			{
				seriesHitTestBitmap.Dispose();
				seriesHitTestBitmap = null;
			}
		}

		#endregion
	}
}
