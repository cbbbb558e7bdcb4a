using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using VeltaLia.Data;

namespace VeltaLia.Gui.Chart
{
	public partial class ChartControl
	{
		#region OnMouseDown(object sender, MouseEventArgs e)
		/// <summary>
		/// Starts what the mouse moves and the release finish (OnMouseMove, OnMouseUp): drawing a
		/// new object, dragging a panel splitter, zooming the time or price axis, moving a drawing
		/// object, or panning the canvas; the right button remembers the panel for the context
		/// menu.
		/// </summary>
		private void OnMouseDown(object sender, MouseEventArgs e)
		{
			actualMouseX		= e.X;
			actualMouseY		= e.Y;
			mouseX				= Math.Max(CanvasLeft, Math.Min(CanvasRight, e.X));
			mouseY				= Math.Max(CanvasTop, Math.Min(e.Y, PanelHeight - XAxisOffset - MarginBottom));
			mouseDownX			= e.X;
			mouseDownY			= e.Y;
			isLeftButtonDown	= e.Button == MouseButtons.Left;

			ChartPanel panel	= GetPanel(e.Y);
			if (e.Button == MouseButtons.Right)
			{
				contextMenuOnPanelIdx = panel == null ? 0 : panel.panel;
				return;
			}
			// the middle button holds the mini data box open until its release
			if (e.Button == MouseButtons.Middle && panel != null)
			{
				ShowMiniDataBox();
				return;
			}
			if (e.Button != MouseButtons.Left || BarsArray.Length == 0 || panel == null)
				return;

			// the view the zooms start from
			saveBarSpace = chartData.barSpace;
			saveBarWidthArray.Clear();
			foreach (Bars bars in BarsArray)
				saveBarWidthArray.Add(bars.BarsData.ChartStyle.BarWidth);
			saveNetTimePainted = NetTimePainted;

			if (zoomModeCanvas)
				return;

			// a click on an order's line, label, quantity or cancel box is the chart trader's
			if (chartTrader.OnMouseDown(e))
			{
				mouseDownX = -1;
				return;
			}

			if (editMode != DrawType.Normal)
			{
				OnMouseDownDrawing(panel, e);
				// a drawing click leaves nothing for the release to finish (no order, no pan)
				mouseDownX = -1;
				return;
			}

			// the splitter above a panel trades height with the panel above it
			for (int i = 1; i < Panels.Length; i++)
				if (e.Y >= Panels[i].Y - splitterHeight && e.Y < Panels[i].Y)
				{
					splitterPanel	= Panels[i];
					splitterDraging	= true;
					return;
				}

			if (e.Y > CanvasBottom)
			{
				xZoomDraging = true;
				return;
			}

			if (e.X > CanvasRight || e.X < CanvasLeft)
			{
				ScaleJustification scaleJustification = e.X > CanvasRight ? ScaleJustification.Right : ScaleJustification.Left;
				yZoomStart = panel.yAxisTmpValues[(int) scaleJustification].yZoom;
				if (scaleJustification == ScaleJustification.Right)
					yZoomDragingRight = true;
				else
					yZoomDragingLeft = true;
				return;
			}

			ChartObject hit = GetDrawingObjectAt(e.X, e.Y);
			if (hit != null)
			{
				selectedObject = hit;
				if (!hit.Locked)
				{
					SaveMoveOrigin(hit, e.X, e.Y);
					objectMoving = true;
				}
				Arrange();
				return;
			}

			if (selectedObject != null)
			{
				selectedObject = null;
				Arrange();
			}
			saveLastBarPainted				= LastBarPainted;
			saveLastBarTimePaintedPanning	= LastBarTimePainted;
			canvasPanning					= true;
		}

		/// <summary>
		/// The topmost drawing object whose outline is under the point; series, executions and
		/// objects of other panels aside.
		/// </summary>
		private ChartObject GetDrawingObjectAt(int x, int y)
		{
			ChartPanel panel = GetPanel(y);
			ChartObject hit = null;
			lock (ChartObjects)
				foreach (ChartObject chartObject in ChartObjects)
				{
					if (chartObject is ChartSeriesContainer || chartObject is ChartExecution || panel == null || chartObject.Panel != panel.panel)
						continue;
					try
					{
						if (chartObject.IsOutlineVisible(this, x, y) && (hit == null || chartObject.ZOrder > hit.ZOrder))
							hit = chartObject;
					}
					catch {}
				}
			return hit;
		}

		/// <summary>
		/// Keeps the anchors a move starts from, and lets the object pick which anchors the mouse
		/// moves (the start, the end or all).
		/// </summary>
		private void SaveMoveOrigin(ChartObject chartObject, int x, int y)
		{
			orgStartY			= chartObject.Y;
			orgStartTime		= chartObject.Time;
			orgStartBarDouble	= chartObject.startBarDouble;

			if (chartObject is ChartLine)
			{
				ChartLine line			= (ChartLine) chartObject;
				line.orgEndTime			= line.EndTime;
				line.orgEndBarDouble	= line.endBarDouble;
				line.orgEndValue		= line.EndY;
				line.UpdateMoveMode(this, x, y);
			}
			else if (chartObject is FibonacciRetracements)
			{
				FibonacciRetracements fib	= (FibonacciRetracements) chartObject;
				fib.orgEndTime				= fib.EndTime;
				fib.orgEndBarDouble			= fib.endBarDouble;
				fib.orgEndY					= fib.EndY;
				if (fib is AndrewsPitchfork)
				{
					AndrewsPitchfork pitchfork		= (AndrewsPitchfork) fib;
					pitchfork.OrgMiddleY			= pitchfork.MiddleY;
					pitchfork.OrgEndY				= pitchfork.EndY;
					pitchfork.orgMiddleTime			= pitchfork.MiddleTime;
				}
				else if (fib is FibonacciExtensions)
				{
					FibonacciExtensions extensions	= (FibonacciExtensions) fib;
					extensions.orgMiddleY			= extensions.MiddleY;
					extensions.orgMiddleTime		= extensions.MiddleTime;
				}
				fib.UpdateMoveMode(this, x, y);
			}
			else if (chartObject is ChartShape)
			{
				ChartShape shape		= (ChartShape) chartObject;
				shape.orgEndTime		= shape.EndTime;
				shape.orgEndY			= shape.EndY;
				shape.UpdateMoveMode(this, x, y);
			}
		}

		/// <summary>
		/// The first click of a drawing tool places the object with both anchors at the click
		/// (mouse moves then carry the end anchor); the next click, or the first for the one-anchor
		/// markers, ends drawing (StayInDrawMode keeps the tool).
		/// </summary>
		private void OnMouseDownDrawing(ChartPanel panel, MouseEventArgs e)
		{
			if (selectedObject != null)
			{
				ResetEditModeSwitchable();
				Arrange();
				return;
			}

			Bars bars = panel.GetFirstBarsOnScale(ScaleJustification.Right);
			if (bars == null)
				bars = GetPrimarySeries();
			DateTime	time		= GetTimeByX(e.X);
			double		barDouble	= -1;
			double		value;
			GetTimeBarValueSnapMode(panel, e.X, e.Y, ref time, ref barDouble, out value, false, ScaleJustification.Right, true);
			if (bars != null)
				value = bars.Instrument.MasterInstrument.Round2TickDecimals(value);

			ChartObject chartObject	= null;
			bool oneAnchor			= false;
			switch (editMode)
			{
				case DrawType.Line:						chartObject = new ChartLine();					break;
				case DrawType.Ray:						chartObject = new ChartRay();					break;
				case DrawType.ExtendedLine:				chartObject = new ChartExtendedLine();			break;
				case DrawType.ArrowLine:				chartObject = new ChartArrowLine();				break;
				case DrawType.HorizontalLine:			chartObject = new ChartHorizontalLine();		oneAnchor = true; break;
				case DrawType.VerticalLine:				chartObject = new ChartVerticalLine();			oneAnchor = true; break;
				case DrawType.Rectangle:				chartObject = new ChartRectangle();				break;
				case DrawType.Ellipse:					chartObject = new ChartEllipse();				break;
				case DrawType.FibonacciRetracements:	chartObject = new FibonacciRetracements();		break;
				case DrawType.FibonacciCircle:			chartObject = new FibonacciCircle();			break;
				case DrawType.FibonacciTimeExtensions:	chartObject = new FibonacciTimeExtensions();	break;
				case DrawType.ArrowUp:					chartObject = new ChartArrowUp();				oneAnchor = true; break;
				case DrawType.ArrowDown:				chartObject = new ChartArrowDown();				oneAnchor = true; break;
				case DrawType.Diamond:					chartObject = new ChartDiamond();				oneAnchor = true; break;
				case DrawType.Dot:						chartObject = new ChartDot();					oneAnchor = true; break;
				case DrawType.Square:					chartObject = new ChartSquare();				oneAnchor = true; break;
				case DrawType.TriangleUp:				chartObject = new ChartTriangleUp();			oneAnchor = true; break;
				case DrawType.TriangleDown:				chartObject = new ChartTriangleDown();			oneAnchor = true; break;
				case DrawType.Text:						chartObject = new ChartText();					oneAnchor = true; break;
				default:
					// the tools whose first click is not handled here end their draw mode
					ResetEditModeAlways();
					return;
			}

			chartObject.Panel		= panel.panel;
			chartObject.AttachedTo	= bars;
			chartObject.Time		= time;
			chartObject.Y			= value;
			if (EquidistantBars)
				chartObject.startBarDouble = barDouble;
			if (chartObject is ChartLine)
			{
				((ChartLine) chartObject).EndTime		= time;
				((ChartLine) chartObject).EndY			= value;
				if (EquidistantBars)
					((ChartLine) chartObject).endBarDouble = barDouble;
			}
			else if (chartObject is ChartShape)
			{
				((ChartShape) chartObject).EndTime		= time;
				((ChartShape) chartObject).EndY			= value;
				if (EquidistantBars)
					((ChartShape) chartObject).endBarDouble = barDouble;
			}
			else if (chartObject is FibonacciRetracements)
			{
				((FibonacciRetracements) chartObject).EndTime	= time;
				((FibonacciRetracements) chartObject).EndY		= value;
				if (EquidistantBars)
					((FibonacciRetracements) chartObject).endBarDouble = barDouble;
			}
			chartObject.Tag		= GetNewAutoTag();
			chartObject.ZOrder	= GetNewZOrder((int)ZOrdersDefaults.DrawObjects);

			lock (ChartObjects)
				ChartObjects.Add(chartObject);

			if (oneAnchor)
				ResetEditModeSwitchable();
			else
				selectedObject = chartObject;
			Arrange();

			// a text is typed in its properties dialog, which removes it when left empty
			if (chartObject is ChartText)
			{
				selectedObject = chartObject;
				ShowObjectProperties();
			}
		}
		#endregion
	}
}
