#region Using declarations
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Design;
using System.Xml.Serialization;
using VeltaLia.Data;
using VeltaLia.Cbi;
using VeltaLia.Gui.Chart;
#endregion

// This namespace holds ChartStyles in this folder and is required. Do not change it. 
namespace VeltaLia.Gui.Chart
{
	/// <summary>
	/// Represents a Line On Close chart style that can be chosen within a chart.
	/// </summary>
	public class LineOnCloseStyle : ChartStyle
	{
		#region Standard Methods
		/// <summary>
		/// Clone allows us to save off user data that we can revert back to
		/// This is useful in delete scenarios. Once a chart is removed, the old data can be reverted to the chart.
		/// </summary>
		/// <returns>A cloned ChartStyle of the existing ChartStyle</returns>
		public override object Clone()
		{
			LineOnCloseStyle cloneCopy;		
			
			cloneCopy						= new LineOnCloseStyle();
			cloneCopy.BarWidth				= BarWidth;
			cloneCopy.Pen					= Globals.Clone(Pen);
			cloneCopy.DownColor				= DownColor;
			cloneCopy.UpColor				= UpColor;
			return cloneCopy;
		}
		
		/// <summary>
		/// Holds the chart style display name.
		/// </summary>
		/// <value>The chart style display name.</value>
		public override string DisplayName { get { return "Line on Close"; } }
		
		/// <summary>
		/// Use the Dispose() method to clean up any unmanaged resources held by this class. This explicit dispose call may be critical to
		/// release shared resources, such as brushes, pens, etc. Failure to call this method may hold onto application resources and limit available resources.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
		}
		
		/// <summary>
		/// GetBarPaintWidth determines how much space in the chart should be set aside for your chart style
		/// </summary>
		public override int GetBarPaintWidth(int barWidth) 
		{ 
			// account for pen width + barWidth
			return (int) (Pen.Width + 2 * (2 + barWidth)); 
		} 
		
		/// <summary>
		/// The GetPropertyDescriptorCollection allows developers to customize their chart style's customizable UI properties
		///  within the Chart Style windows dialog. Minimally, all developers must call 
		///  Collection.Remove on each NestedChildProperty defined
		/// </summary>
		/// <param name="propertyDescriptor">PropertyDescriptor for the object being asked</param>		
		/// <param name="chartStyle">ChartStyle being asked</param>
		/// <param name="attributes">Attribute array being asked</param>
		public override PropertyDescriptorCollection GetProperties(PropertyDescriptor propertyDescriptor, ChartStyle chartStyle, Attribute[] attributes)
		{
			PropertyDescriptorCollection returnObj = base.GetProperties(propertyDescriptor, chartStyle, attributes);
			
			// Painting reads only UpColor and BarWidthUI, so these other style settings are hidden
			// from the dialog.
			returnObj.Remove(returnObj.Find("DownColor", true));
			returnObj.Remove(returnObj.Find("Pen", true));
			returnObj.Remove(returnObj.Find("Pen2", true));

			VeltaLia.Gui.Design.DisplayNameAttribute.SetDisplayName(returnObj, "BarWidthUI", "\r\r\r\rLine width");
			VeltaLia.Gui.Design.DisplayNameAttribute.SetDisplayName(returnObj, "UpColor", "\r\r\rColor");
			
			return returnObj;
		}
		
		/// <summary>
		/// Indicates whether the ChartStyle has no data and therefore should not be visualized
		/// </summary>
		public override bool IsTransparent { get { return UpColor == Color.Transparent; } }

		/// <summary>
		/// Default constructor used to instantiate the object. Used to set the default colors and base ChartStyleType.
		/// The base ChartStyleTypeItem is used to indicate whether this object is a HLC, Line, Bar, or Candlestick Chart style type.
		/// </summary>
		public LineOnCloseStyle() : base(ChartStyleType.LineOnClose) 
		{
			// UpColor is the line color. Setting it to Transparent makes IsTransparent true.
			UpColor	= Color.Black;
		}
						
		/// <summary>
		/// PaintBars is used to control Rendering of the ChartObject.
		/// </summary>
		/// <param name="graphics">The graphics device.</param>
		/// <param name="bars">The Bars object</param>
		/// <param name="bounds">The bounding rectangle of the panel we're to be drawn into.</param>
		/// <param name="fromIdx">The 'from' index.</param>
		/// <param name="panelIdx">An index into the chart's various Panels [Tradespace, Axis, PlotTemplates, Mouse].</param>
		/// <param name="toIdx">The 'to' index.</param>
		/// <param name="min">The minimum value in the Y coordinates.</param>
		/// <param name="max">The maximum value in the Y coordinates.</param>
		/// <param name="chartControl">The Chart that's requesting the Rendering.</param> 
		public override void PaintBars(ChartControl chartControl, Graphics graphics, Bars bars, int panelIdx, int fromIdx, int toIdx, Rectangle bounds, double max, double min)
		{
			// A reversed range draws nothing; one visible bar (fromIdx == toIdx) still gets its point.
			if (fromIdx > toIdx)
				return;
				
			// The width comes from the series' chart style BarWidthUI, which the dialog shows as
			// "Line width", and not from Pen.
			Pen linePen	= new Pen(UpColor, (float) bars.BarsData.ChartStyle.BarWidthUI);			
			ArrayList points = new ArrayList();
			
			// it doesn't make sense to have from and to values = to each other, just a single instance, so extend it for one point
			if (fromIdx > 0)
				fromIdx--;
			// Each end grows by one bar only while a neighbor exists, so GetClose never reads
			// below 0 or past Count-1. For example, 10..20 on a 100-bar series becomes 9..21,
			// giving 13 points.
			if (toIdx < bars.Count-1)
				toIdx++;
			
			int barX, count;
			// The bounds are inclusive. Only a series of one bar gives a single point, which
			// DrawLines can't draw, so it is drawn as a dot of the line's width.
			for(count = fromIdx;count <= toIdx;count++) 
			{
				barX			= chartControl.GetXByBarIdx(bars, count);
				Point	point	= new Point(barX, chartControl.GetYByValue(bars, bars.GetClose(count)));
				
				points.Add(point);
			}
			
			if (points.Count == 0)
			    return;		    
		    
			// The Graphics may be shared with other painters, so the previous smoothing mode is
			// put back after the line is drawn.
			SmoothingMode prevMode = graphics.SmoothingMode;
			graphics.SmoothingMode = SmoothingMode.AntiAlias;									
			if (points.Count == 1)
			{
				Point	point	= (Point) points[0];
				using (SolidBrush brush = new SolidBrush(UpColor))
					graphics.FillEllipse(brush, point.X - linePen.Width / 2, point.Y - linePen.Width / 2, linePen.Width, linePen.Width);
			}
			else
				graphics.DrawLines(linePen, (Point[]) points.ToArray(typeof(Point)));		
			graphics.SmoothingMode = prevMode;
		}
		#endregion
		
		/// <summary>
		/// The field is never read; the assignment exists so that Register runs with one instance
		/// when this type is first initialized.
		/// </summary>
		private static bool registered = ChartStyle.Register(new LineOnCloseStyle());
	}
}
