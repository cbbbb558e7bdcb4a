/*
 * Draws an ellipse on top of the shared ChartShape behaviour. The base class paints the shape, and
 * this class adds five square handles when the object is outlined. It also maps a mouse position
 * to one of those handles for resizing or moving. UpdateMoveMode hit-tests boxes of
 * pointSensitivity pixels around the left, right, top and bottom midpoints of the bounding box and
 * writes the result to the shared move field. GetResizeMoveCursor borrows that test only to choose
 * a cursor and restores move afterwards. StartBarsAgo converts between a bars-ago count and the
 * absolute StartBar, re-inserting script-drawn objects into the chart's collection under its lock.
 */
#region Using declarations
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Xml.Serialization;
using VeltaLia.Cbi;
using VeltaLia.Data;
#endregion

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	/// Represents a ChartEllipse object.
	/// </summary>
	public class ChartEllipse : ChartShape, IEllipse
	{
		public ChartEllipse()
		{
			drawTypeInt	= DrawType.Ellipse;
			AreaColor	= Color.FromKnownColor(KnownColor.Blue);
			type		= Type.Ellipse;
		}

		/// <summary>
		/// Bar-index overload; the next constructor is the same but anchors by time.
		/// </summary>
		public ChartEllipse(int panel, bool autoScale, Pen pen, int startBar, double startValue, int endBar, double endValue, Color backColor, int alpha)
			: base(panel, autoScale, pen, startBar, startValue, endBar, endValue, backColor, alpha)
		{
			drawTypeInt = DrawType.Ellipse;
			type = Type.Ellipse;
		}

		public ChartEllipse(int panel, bool autoScale, Pen pen, DateTime startTime, double startValue, DateTime endTime, double endValue, Color backColor, int alpha)
			: base(panel, autoScale, pen, startTime, startValue, endTime, endValue, backColor, alpha)
		{
			drawTypeInt = DrawType.Ellipse;
			type = Type.Ellipse;
		}
		
		public override object Clone()
		{
			// The copy is rebuilt from the time anchors through the time-based constructor, and
			// the pen goes through Globals.Clone; the four initialised properties are plain
			// assignments of the current values.
			return new ChartEllipse(Panel, AutoScale, Globals.Clone(Pen), Time, Y, EndTime, EndY, AreaColor, AreaOpacity)
			{
										AttachedTo		= AttachedTo,
										drawnByScript	= drawnByScript,
										Locked			= Locked,
										Tag				= Tag
			};
		}

		internal override Cursor GetResizeMoveCursor(ChartControl chartControl, int x, int y)
		{
			// UpdateMoveMode overwrites move, so it is saved here and put back in finally; asking
			// for a hover cursor must not change the mode of a drag in progress, even if the hit
			// test throws.
			Move temp = move;
			try
			{
				UpdateMoveMode(chartControl, x, y);
				// Left and right handles resize horizontally, top and bottom handles resize
				// vertically, and anything else, the centre included, moves the whole shape.
				return	move == Move.StartBar	|| move == Move.EndBar		? Cursors.SizeWE	:
						move == Move.StartValue || move == Move.EndValue	? Cursors.SizeNS	:
																			  Cursors.SizeAll;
			}
			finally { this.move = temp; }
		}

		protected internal override bool IsOutlineVisible(ChartControl chartControl, int x, int y)
		{
			return base.IsOutlineVisible(chartControl, x, y);
		}

		internal override string Name
		{
			get { return "Ellipse"; }
		}

		protected internal override void Plot(ChartControl chartControl, Graphics graphics, bool outline)
		{
			//shared
			base.Plot(chartControl, graphics, outline);

			//solo
			if (outline)
			{
				ChartPanel chartPanel = chartControl.Panels[Panel];

				// Holds the x of the start anchor; in equidistant mode it comes from the
				// fractional bar index, otherwise from the anchor time.
				int		centerX		= chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(startBarDouble)	: chartControl.GetXByTime(Time);
				int		xDiff		= (chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(endBarDouble)		: chartControl.GetXByTime(EndTime)) - centerX;

				// Min and Abs make the box independent of drawing direction: start x 200 and end x
				// 120 give xDiff -80, x 120 and width 80.
				int x		= Math.Min(centerX, centerX + xDiff);
				int y		= chartPanel.GetYByValue(Y,						ScaleJustification);
				int yEnd	= chartPanel.GetYByValue(EndY,					ScaleJustification);
				int y2		= Math.Min(y, yEnd);
				int height	= Math.Abs(y - yEnd);
				int width	= Math.Abs(centerX - (centerX + xDiff));

				// Each handle is a 6x6 square shifted by 3 pixels so that it is centred on its
				// point; this one sits at the left middle.
				graphics.FillRectangle(chartControl.axisBrush, x - 3, y2 + height / 2 - 3, 6, 6);
				graphics.FillRectangle(chartControl.axisBrush, x + width / 2 - 3, y2 - 3, 6, 6);
				graphics.FillRectangle(chartControl.axisBrush, x + width / 2 - 3, y2 + height - 3, 6, 6);
				graphics.FillRectangle(chartControl.axisBrush, x + width - 3, y2 + height / 2 - 3, 6, 6);
				
				// Centre handle; UpdateMoveMode has no case for it, so a click here falls through
				// to Move.All unless it overlaps another handle box.
				graphics.FillRectangle(chartControl.axisBrush, x + width / 2 - 3, y2 + height / 2 - 3, 6, 6);
			}
		}

		[XmlIgnore]
		public int StartBarsAgo
		{
			// With CurrentBar 100 and StartBar 95 this reads 5.
			get { return CurrentBar - StartBar; }
			set
			{
				if (StartBar == CurrentBar - value)
					return;

				// StartBar is changed only for script-drawn objects that are currently in the
				// chart's collection; in every other case the setter leaves it as it is.
				if (drawnByScript != null)
				{
					lock (chartControl.ChartObjects)
					{
						if (chartControl.ChartObjects.Contains(this))
						{
							// The object is taken out of the collection, moved, and added back,
							// all under the collection lock, so no other holder of the lock sees
							// it half-updated.
							ChartControl temp = chartControl;
							chartControl.ChartObjects.Remove(this);
							StartBar = CurrentBar - value;
							temp.ChartObjects.Add(this);
						}
					}
				}
			}
		}

		/// <summary>
		/// Handle boxes are tested in the order StartBar, EndBar, StartValue, EndValue, and the
		/// first match wins. yBarEnd is the signed pixel height from start to end. With xBar 100,
		/// xDiff 60, yBar 50, yBarEnd 40 and pointSensitivity 10, the StartBar box covers x 95..105
		/// and y 65..75, and the StartValue box covers x 125..135 and y 45..55. The halving of
		/// xDiff and yBarEnd is integer division.
		/// </summary>
		internal override void UpdateMoveMode(ChartControl chartControl, int xPos, int yPos)
		{
			ChartPanel chartPanel = chartControl.Panels[Panel];

			int		xBar			= chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(startBarDouble)	: chartControl.GetXByTime(Time);
			int		yBar			= chartPanel.GetYByValue(Y, ScaleJustification);
			int		yBarEnd			= chartPanel.GetYByValue(EndY, ScaleJustification) - yBar;
			int		xDiff			= (chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(endBarDouble)		: chartControl.GetXByTime(EndTime)) - xBar;
            
			//StartBar
			if (xBar - pointSensitivity / 2d <= xPos && xPos <= xBar - pointSensitivity / 2d + pointSensitivity && yBar + yBarEnd / 2 - pointSensitivity / 2d <= yPos && yPos <= yBar + yBarEnd / 2 - pointSensitivity / 2d + pointSensitivity)
				move = Move.StartBar;
	
    				//EndBar
			else if (xBar + xDiff - pointSensitivity / 2d <= xPos && xPos <= xBar + xDiff - pointSensitivity / 2d + pointSensitivity && yBar + yBarEnd / 2 - pointSensitivity / 2d <= yPos && yPos <= yBar + yBarEnd / 2 - pointSensitivity / 2d + pointSensitivity)
				move = Move.EndBar;
			
    				//StartValue
			else if (xBar + xDiff / 2 - pointSensitivity / 2d <= xPos && xPos <= xBar + xDiff / 2 - pointSensitivity / 2d + pointSensitivity && yBar - pointSensitivity / 2d <= yPos && yPos <= yBar - pointSensitivity / 2d + pointSensitivity)
				move = Move.StartValue;
    	
				//EndValue
			else if (xBar + xDiff / 2 - pointSensitivity / 2d <= xPos && xPos <= xBar + xDiff / 2 - pointSensitivity / 2d + pointSensitivity && yBar + yBarEnd - pointSensitivity / 2d <= yPos && yPos <= yBar + yBarEnd - pointSensitivity / 2d + pointSensitivity)
				move = Move.EndValue;
	 			
				//All
			else
				move = Move.All;
		}
	}
}
