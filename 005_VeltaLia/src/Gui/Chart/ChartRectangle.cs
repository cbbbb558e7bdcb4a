/*
 * Draws a rectangle chart object between a start anchor (bar or time plus value) and an end anchor
 * (bar or time plus value), with the filled body plotted by ChartShape. When an outline is
 * requested it adds a small handle at each of the four corners. UpdateMoveMode sorts a mouse point
 * into one of the four corners or the whole shape by writing the shared move field.
 * GetResizeMoveCursor runs that test only to pick a cursor and then puts move back. StartBarsAgo
 * re-anchors the start for script-drawn objects by taking the object out of the chart's object
 * list and adding it back, all under the list's lock.
 */
#region Using declarations
using System;
using System.Drawing;
using System.Xml.Serialization;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui.Chart;
using VeltaLia.Gui.Design;
using System.Windows.Forms;
using VeltaLia.Indicator;
#endregion

namespace VeltaLia.Gui.Chart
{
    public class ChartRectangle : ChartShape, IRectangle
    {
        #region Constructor

        /// <summary>
        /// The parameterless constructor sets a blue area color itself, while the other two
        /// constructors pass backColor and alpha to ChartShape.
        /// </summary>
        public ChartRectangle()
        {
            this.drawTypeInt = DrawType.Rectangle;
            this.AreaColor   = Color.FromKnownColor(KnownColor.Blue);
            this.type        = Type.Rectangle;
        }

        /// <summary>
        /// Takes bar-index anchors, while the next constructor takes time anchors; both set only
        /// the draw type and type tag here.
        /// </summary>
        public ChartRectangle(int panel, bool autoScale, Pen pen, int startBar, double startValue, int endBar, double endValue,
            Color backColor, int alpha) : base(panel, autoScale, pen, startBar, startValue, endBar, endValue, backColor, alpha)
        {
            this.drawTypeInt = DrawType.Rectangle;
            this.type        = Type.Rectangle;
        }

        public ChartRectangle(int panel, bool autoScale, Pen pen, DateTime startTime, double startValue, DateTime endTime, double endValue,
            Color backColor, int alpha) :
            base(panel, autoScale, pen, startTime, startValue, endTime, endValue, backColor, alpha)
        {
            this.drawTypeInt = DrawType.Rectangle;
            this.type        = Type.Rectangle;
        }

		#endregion

        #region Clone

        public override object Clone()
        {
            // The copy is built from the time anchors (Time, EndTime), not from bar indices, with
            // the pen passed through Globals.Clone; the initializer carries over attachment,
            // script owner, lock state and tag.
            return new ChartRectangle(Panel, AutoScale, VeltaLia.Gui.Globals.Clone(Pen), Time, Y, EndTime, EndY, AreaColor, AreaOpacity)
            {
                AttachedTo = AttachedTo,
                drawnByScript = drawnByScript,
                Locked = Locked,
                Tag = Tag
            };
        }

        #endregion
        #region IsOutlineVisible

        protected internal override bool IsOutlineVisible(ChartControl chartControl, int x, int y)
        {
            // Hit testing is left entirely to ChartShape.
            return base.IsOutlineVisible(chartControl, x, y);
        }

        #endregion

        #region GetResizeMoveCursor

        internal override Cursor GetResizeMoveCursor(ChartControl chartControl, int x, int y)
        {
            // UpdateMoveMode overwrites the shared move field, so it is saved here and restored in
            // finally; asking for a hover cursor then never changes the drag mode in effect.
            Move oldMove = move;

            try
            {
                UpdateMoveMode(chartControl, x, y);

                switch (move)
                {
                    // The start/start and end/end corners get one diagonal resize cursor, the two
                    // mixed corners get the other, and Move.All gets the four-way cursor.
                    case Move.StartBarStartValue:
                    case Move.EndBarEndValue:
                        return Cursors.SizeNWSE;
                    case Move.EndBarStartValue:
                    case Move.StartBarEndValue:			
	                    return Cursors.SizeNESW;			
	                default:
                        return Cursors.SizeAll;
                }	
            }
            finally
            {
                move = oldMove;
            }
        }

		#endregion

		#region Name

		internal override string Name
		{
			get { return "Rectangle"; }
		}

        #endregion

        #region Plot

        // draw rectangle
        protected internal override void Plot(ChartControl chartControl, Graphics graphics, bool outline)
        {
            base.Plot(chartControl, graphics, outline);

            if (outline) // only draw squares as outline
            {
                ChartPanel panel = chartControl.Panels[Panel];

                // Calculate the x,y coordinates depending on startBar,startAnchor,endBar and endAnchor
                int startX = chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(startBarDouble) : chartControl.GetXByTime(Time);
                int endX = chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(endBarDouble) : chartControl.GetXByTime(EndTime);
                // Taking the smaller coordinates makes (x, y) the top-left corner whichever anchor
                // is left or higher; e.g. startX 200 and endX 80 give x 80 and width 120.
                int x = Math.Min(startX, endX);

                int startY = panel.GetYByValue(Y, ScaleJustification);
                int endY = panel.GetYByValue(EndY, ScaleJustification);
                int y = Math.Min(startY, endY);

                int height = Math.Abs(startY - endY);
                int width = Math.Abs(startX - endX);

                // Each handle is a 6×6 square centred on a corner, hence the -3 offset on both
                // axes.
                graphics.FillRectangle(chartControl.axisBrush, x - 3, y - 3, 6, 6);
                graphics.FillRectangle(chartControl.axisBrush, x - 3, y + height - 3, 6, 6);
                graphics.FillRectangle(chartControl.axisBrush, x + width - 3, y - 3, 6, 6);
                graphics.FillRectangle(chartControl.axisBrush, x + width - 3, y + height - 3, 6, 6);
            }
        }

        #endregion

        #region StartBarsAgo

        [XmlIgnore]
        public int StartBarsAgo
        {
            // With CurrentBar 100 and StartBar 95 this returns 5.
            get { return CurrentBar - StartBar; }
            set
            {
                // Setting 5 while CurrentBar is 100 targets StartBar 95; if StartBar is already 95
                // nothing happens.
                if (StartBar == CurrentBar - value) return;

                // check if start bar will be drawn again by strategy
                if (drawnByScript != null)
                {
                    lock (chartControl.ChartObjects)
                    {
                        if (chartControl.ChartObjects.Contains(this))
                        {
                            // While the lock is held, the object is removed before StartBar
                            // changes and re-added afterwards. When drawnByScript is null or the
                            // object is not in the list, the setter changes nothing.
                            ChartControl toInvalidate = chartControl;
                            chartControl.ChartObjects.Remove(this);
                            StartBar = CurrentBar - value;
                            toInvalidate.ChartObjects.Add(this);
                        }
                    }
                }
            }
        }
        #endregion

		#region UpdateMoveMode

        internal override void UpdateMoveMode(ChartControl chartControl, int x, int y)
        {            
	        ChartPanel panel = chartControl.Panels[Panel];	
	
	        // corners of the square
            int startX = chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(startBarDouble) : chartControl.GetXByTime(Time);
            int startY = panel.GetYByValue(Y, ScaleJustification);
            int endX = chartControl.EquidistantBars ? chartControl.GetXByBarIdxDouble(endBarDouble) : chartControl.GetXByTime(EndTime);
            int endY = panel.GetYByValue(EndY, ScaleJustification);

            // p1 to p4 are the corners (start,start), (start,end), (end,start) and (end,end), each
            // written as (x anchor, y anchor).
            Point p1 = new Point(startX, startY);
            Point p2 = new Point(startX, endY);
            Point p3 = new Point(endX, startY);
            Point p4 = new Point(endX, endY);
            Point mPoint = new Point(x, y);

            // A corner matches when both edges meeting at it pass. For an edge longer than
            // 3×pointSensitivity, the mouse must be closer than pointSensitivity to the corner.
            // For a shorter edge, the mouse distance must be under a third of that edge's length,
            // so small rectangles keep room for the other corners.
            if ((((Distance(p1, p2) > 3.0 * pointSensitivity && Distance(mPoint, p1) < pointSensitivity))
                    || ((Distance(p1, p2) <= 3.0 * pointSensitivity && Distance(mPoint, p1) / Distance(p1, p2) < 1.0 / 3)))
                && ((((Distance(p1, p3) > 3.0 * pointSensitivity && Distance(mPoint, p1) < pointSensitivity))
                    || ((Distance(p1, p3) <= 3.0 * pointSensitivity && Distance(mPoint, p1) / Distance(p1, p3) < 1.0 / 3)))))
            {
                this.move = Move.StartBarStartValue;
                return;
            }
            // Corners are tested in the order p1, p2, p3, p4, and the first match returns; on a
            // tiny rectangle where the zones overlap, the earlier corner wins.
            if ((((Distance(p2, p1) > 3.0 * pointSensitivity && Distance(mPoint, p2) < pointSensitivity))
                    || ((Distance(p2, p1) <= 3.0 * pointSensitivity && Distance(mPoint, p2) / Distance(p2, p1) < 1.0 / 3)))
                && ((((Distance(p2, p4) > 3.0 * pointSensitivity && Distance(mPoint, p2) < pointSensitivity))
                    || ((Distance(p2, p4) <= 3.0 * pointSensitivity && Distance(mPoint, p2) / Distance(p2, p4) < 1.0 / 3)))))
            {
                this.move = Move.StartBarEndValue;
                return;
            }
            if ((((Distance(p3, p1) > 3.0 * pointSensitivity && Distance(mPoint, p3) < pointSensitivity))
                    || ((Distance(p3, p1) <= 3.0 * pointSensitivity && Distance(mPoint, p3) / Distance(p3, p1) < 1.0 / 3)))
                && ((((Distance(p3, p4) > 3.0 * pointSensitivity && Distance(mPoint, p3) < pointSensitivity))
                    || ((Distance(p3, p4) <= 3.0 * pointSensitivity && Distance(mPoint, p3) / Distance(p3, p4) < 1.0 / 3)))))
            {
                this.move = Move.EndBarStartValue;
                return;
            }
            if ((((Distance(p4, p2) > 3.0 * pointSensitivity && Distance(mPoint, p4) < pointSensitivity))
                    || ((Distance(p4, p2) <= 3.0 * pointSensitivity && Distance(mPoint, p4) / Distance(p4, p2) < 1.0 / 3)))
                && ((((Distance(p4, p3) > 3.0 * pointSensitivity && Distance(mPoint, p4) < pointSensitivity))
                    || ((Distance(p4, p3) <= 3.0 * pointSensitivity && Distance(mPoint, p4) / Distance(p4, p3) < 1.0 / 3)))))
            {
                this.move = Move.EndBarEndValue;
                return;
            }            
            // Any other point, inside the shape or on an edge away from the corners, moves the
            // whole rectangle.
            this.move = Move.All;            
        }

		#endregion
    }
}
