#region Using declarations
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Design;
using System.Drawing.Imaging;
using System.Collections;
using VeltaLia.Data;
using VeltaLia.Indicator;
using VeltaLia.Strategy;
#endregion

// This namespace holds chart objects in the VeltaLia application
namespace VeltaLia.Gui.Chart
{
	public class ChartSeriesContainer : ChartObject
	{
		internal ArrayList			outlinePoints;
		internal Bars				barsArray;
		internal ColorSeries		colorSeries;
		internal IndicatorBase		indicator;
		internal StrategyBase		strategy;
	
		public ChartSeriesContainer() : base()
		{
		}
		
		public override void Dispose()
		{
			base.Dispose();
			
			barsArray		= null;
			indicator		= null;
			strategy		= null;
		}
	
		protected internal override bool IsOutlineVisible(ChartControl chartControl, int x, int y)
		{
			return false;
		}
		
		internal override string Name
		{
			get { return ""; }
		}
			
		protected internal override void Plot(ChartControl chartControl, Graphics graphics, bool outline)
		{
			// Markers are drawn only when the object is outlined (selected).
			if (!outline)
				return;
			if (strategy != null)
				return;
			
			// draw markers at the outline points of the bars
			if (barsArray != null)
			{
				// Bars series draw one 8x8 marker centred on each stored outline point; strategies
				// draw nothing.
				foreach (Point point in outlinePoints)
					graphics.FillRectangle(chartControl.axisBrush, point.X - 4, point.Y - 4, 8, 8);
			}
			else if (indicator != null && indicator.Values.Length > 0)
			{
				int panelIdx = chartControl.GetPanelIdx(indicator);
				// Clip to the indicator's own panel so markers near the edge don't spill into
				// neighbouring panels.
				graphics.SetClip(chartControl.Panels[panelIdx].bounds);
			
				for (int v = 0; v < indicator.Values.Length; v++)
				{
					// for true outline leave out invisible plots
					if ((v < indicator.Plots.Length) && (indicator.Plots[v].Pen.Color == Color.Transparent))
						continue;

					// Draw indicator outlines
					DataSeries values = indicator.Values[v];
					// Markers are spaced at least every third bar, widening as more bars are
					// painted, e.g. 300 painted bars give a step of 10.
					int pointStep = Math.Max(3, chartControl.BarsPainted / 30);
											
					Bars bars = indicator.BarsArray[0];
					
					int firstBar = indicator.FirstBarIndexPainted;
					int lastBar = indicator.LastBarIndexPainted;
					bool lastPointBad = false;

					// hline needs special care since it may have largely separated points.
					// find the last valid point and draw all markers at its height.
					int etchD = 0;
					// For HLine plots the scan runs backwards, so etchD holds the Y of the newest
					// valid value; if none is valid it stays 0 and markers sit at the panel top.
					if ((v < indicator.Plots.Length) && (indicator.Plots[v].PlotStyle == PlotStyle.HLine))
					{
						for (int i = lastBar; i >= firstBar; i--)
							if (values.IsValidPlot(i))
							{
								etchD = chartControl.Panels[panelIdx].GetYByValue(values.Get(i), this.indicator.ScaleJustification);
								break;
							}						
					}
					
					ChartStyle		chartStyle		= bars.barsData.ChartStyle;
					int				barPaintWidth	= chartStyle.GetBarPaintWidth(chartStyle.BarWidthUI);
					
					for (int i = firstBar; i <= lastBar; i++)
					{
						if (!values.IsValidPlot(i))
						{	
							// mark next drawn as lastbad
							lastPointBad = true;
							continue;
						}
						
						double dataPoint = values.Get(i);
						int x;
						
						if (chartControl.EquidistantBars)
							x = chartControl.GetXByBarIdxEquidistant(i) + 1;
						else
							x = chartControl.GetXByTime(bars.GetTime(i)) + 1;

						int y = chartControl.Panels[panelIdx].GetYByValue(dataPoint, this.indicator.ScaleJustification);
						
						// only draws points interval * progression spacing or first point after skipped ones
						if ((i % pointStep == 0) || lastPointBad)
						{
							// hline markers are drawn at the height of the last valid point
							if ((v < indicator.Plots.Length) && (indicator.Plots[v].PlotStyle == PlotStyle.HLine))
								graphics.FillRectangle(chartControl.axisBrush, x-4, etchD-4, 8, 8);
							else
								graphics.FillRectangle(chartControl.axisBrush, x-4, y-4, 8, 8);
						}
					
						// Reset after every valid point so only the first point after a gap is
						// forced.
						lastPointBad = false;
					}
				}
			}
		}			
		
		public override int ZOrder
		{
			get 
			{
				// Z order goes to the first attached source in the order indicator, bars,
				// strategy; with none attached the getter returns 0 and the setter does nothing.
				if (this.indicator != null)
					return this.indicator.ZOrder;
				else if (this.barsArray!= null)
					return this.barsArray.ZOrder;
				else if (this.strategy != null)
					return this.strategy.ZOrder;
				else 
					return 0;
			}
			set
			{
				if (this.indicator != null)
					this.indicator.ZOrder = value;
				else if (this.barsArray!= null)
					this.barsArray.ZOrder = value;
				else if (this.strategy != null)
					this.strategy.ZOrder = value;
			}
		}
	}
}
