/*
 * An up-triangle marker: it sets its draw type and marker type, and leaves hit testing and
 * painting to ChartMarker. BarsAgo converts between a count of bars back from CurrentBar and
 * StartBar. When the marker was drawn by a script and is in the chart's object list, the setter
 * removes it, moves StartBar and adds it back. That way the list sees the change.
 */
using System;
using System.Drawing;
using System.Xml.Serialization;

namespace VeltaLia.Gui.Chart
{
	public class ChartTriangleUp : ChartMarker, IDrawObject, IMarker, ITriangleUp
	{
		[XmlIgnore]
		public int BarsAgo
		{
			// For example, CurrentBar 100 and StartBar 95 give 5 bars ago.
			get { return CurrentBar - StartBar; }
			set
			{
				// Setting the value StartBar already has returns early, so no remove and add
				// happens.
				if (StartBar == CurrentBar - value) return;
				
				// WORKAROUND: Remove object so it gets refreshed in screen, otherwise dirty bounds will not be added correctly and object leaves a trail behind
				if (drawnByScript != null)
				{
					// StartBar changes only for a script-drawn marker that is in the list. For any
					// other marker, setting BarsAgo has no effect. The local copy of chartControl
					// is used to add the marker back, even if removing it changes the field.
					lock (chartControl.ChartObjects)
					if (chartControl.ChartObjects.Contains(this))
					{
						ChartControl tmpChartControl	= chartControl;
						chartControl.ChartObjects.Remove(this);									
						StartBar	= CurrentBar - value;
						tmpChartControl.ChartObjects.Add(this);
					}
				}
			}
		}
		
		public ChartTriangleUp()
		{
			this.drawTypeInt	= DrawType.TriangleUp;
			// The parameterless constructor defaults to green. The other constructors take the
			// colour as an argument.
			this.Color			= Color.FromKnownColor(KnownColor.Green);
			this.type			= ChartMarker.Type.TriangleUp;
		}

		public ChartTriangleUp(int panel, bool autoScale, Color color, int bar, double value)
			: base(panel, autoScale, color, bar, value)
		{
			this.drawTypeInt	= DrawType.TriangleUp;
			this.type			= ChartMarker.Type.TriangleUp;
		}
		
		public ChartTriangleUp(int panel, bool autoScale, Color color, DateTime time, double value)
			: base(panel, autoScale, color, time, value)
		{
			this.drawTypeInt	= DrawType.TriangleUp;
			this.type			= ChartMarker.Type.TriangleUp;
		}
		
		/// <summary>
		/// The clone is built with the time-based constructor, so it is anchored by Time and Y, not
		/// by bar index.
		/// </summary>
		public override object Clone()
		{ return new ChartTriangleUp(Panel, AutoScale, Color, Time, Y) { AttachedTo = AttachedTo, drawnByScript = drawnByScript, Locked = Locked, Tag = Tag }; }

		protected internal override bool IsOutlineVisible(ChartControl chartControl, int x, int y)
		{
			return base.IsOutlineVisible(chartControl, x, y);
		}

		internal override string Name
		{ get { return "Triangle Up"; } }
		
		protected internal override void Plot(ChartControl chartControl, Graphics graphics, bool outline)
		{
			base.Plot(chartControl, graphics, outline);
		}
	}
}
