/*
 * Maps between chart objects, panels, screen coordinates and times for the chart control. It finds
 * the panel under a y coordinate or holding a bar series or indicator, and chooses the scale for
 * an inserted or dragged object. It also picks the object under the mouse, hands out z orders and
 * automatic tags, and turns bar indices and times into x pixels. Several methods cache results in
 * control fields (the z order counters, maxAutoTag, maxPaintBarWidth, sessionsOnChart and the
 * sorted drawing and selecting lists) and rebuild them only when a sentinel value or a refresh
 * flag asks for it. GetXByTime depends on GetSessionsOnChart, which also sets the netTimeRatio it
 * divides by.
 */
#region Using declarations
using System;
using System.Collections;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Infragistics.Win.UltraWinGrid;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui.Chart;
using VeltaLia.Indicator;
#endregion

namespace VeltaLia.Gui.Chart
{
	#region ChartControl
	/// <summary>
	/// This control displays bars.
	/// </summary>
	public partial class ChartControl : UserControl, ICloneable, IChartData, VeltaLia.Data.IHotKeyProcessor
	{
		#region GetChartFromTimeIntervalSelected
		/// <summary>
		/// Works out the start date for loading bars of a period. When the chart already has bars
		/// and the replaced series has the same period id, that series' existing From is kept.
		/// Otherwise a temporary BarsData gets the default settings for the period, and its
		/// DaysBack is counted back from the end date.
		/// </summary>
		private DateTime GetChartFromTimeIntervalSelected(Bars barsToReplace, Period period, DateTime to)
		{
			if (BarsArray.Length > 0 && barsToReplace.Period.Id == period.Id)
				return barsToReplace.From;
			
			BarsData tmpChartBars = new BarsData();
			// if we are in replay mode get the latest bar based on data in replay
			DateTime latestBar = (VeltaLia.Cbi.Globals.ReplayConnection != null ? (VeltaLia.Cbi.Globals.ReplayConnection.Options as ReplayOptions).From.AddDays(-1) : to);
			// The temporary bars get a clone of the period rather than the caller's instance
			// before the defaults are applied.
			tmpChartBars.Period = (Period) period.Clone();
			BarsData.ApplyDefaultSettings(tmpChartBars, true);
			// Example: a replay start of the 10th makes the end the 9th, and a DaysBack of 5 then
			// gives the 4th.
			return latestBar.AddDays(-tmpChartBars.DaysBack);
		}
		#endregion

		#region GetDeserializedChartObject
		/// <summary>
		/// Rebuilds a chart object that was copied to the clipboard as XML. A root element named
		/// after the product must hold a ChartObjectType child with the type name, which picks the
		/// type handed to the Deserializer. The anchors are then read through GetAnchorsFromXml
		/// with pasteOffsetCounter, incrementOffset and newBaseBars.
		/// </summary>
		private ChartObject GetDeserializedChartObject(bool incrementOffset, Bars newBaseBars)
		{
			IDataObject iData = null;
			// If the clipboard cannot be reached, the user is told and null is returned, so
			// callers get null for both failure and no content.
			try
			{ 
				iData = Clipboard.GetDataObject(); 
			}
			catch
			{
				Trace.WriteLine("ERROR in ChartControl.GetDeserializedChartObject(): GetDataObject() threw  Exception.");
				MessageBox.Show(@"VeltaLia was unable to access the Windows Clip Board to complete this function.", @"Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return null;
			}
			
			// Only text clipboard content is parsed; anything else, or an empty clipboard (null
			// under Mono), gives null rather than an error.
			if (iData == null || !iData.GetDataPresent(DataFormats.Text)) 
				return null;
		    
			ChartObject destChartObject = null;
		    
			try
			{
				XmlDocument source = new XmlDocument();
				source.LoadXml((string) iData.GetData(DataFormats.Text));
				// A missing product root element gives an empty type string and so null. A root
				// without a ChartObjectType child throws and ends in the catch below.
				string chartObjectTypeString = source[VeltaLia.Cbi.Globals.ProductName] == null ? @"" : source[VeltaLia.Cbi.Globals.ProductName]["ChartObjectType"].InnerText;
				if (chartObjectTypeString != @"")
				{
					destChartObject = (ChartObject) new Deserializer(source, new string[] {chartObjectTypeString}, Type.GetType(chartObjectTypeString)) {Root = source[VeltaLia.Cbi.Globals.ProductName]}.Deserialize();
					// A panel index from the XML that is beyond this chart's panels falls back to
					// panel 0. The chosen panel's minimum for the object's scale justification is
					// handed to the anchor parsing.
					int destPanelIdx = destChartObject.Panel < panels.Length ? destChartObject.Panel : 0;
				
					destChartObject.GetAnchorsFromXml(source, pasteOffsetCounter, incrementOffset, 0.0, panels[destPanelIdx].GetMin(destChartObject.ScaleJustification), LastBarPainted, this, LastBarTimePainted, newBaseBars);
				
					return destChartObject;
				}
			}
			catch {}
            
			// Malformed XML, an unknown type name or any failure while deserializing or placing
			// anchors all end here as null, with no message.
			return null;
		}
		#endregion
		
		#region GetGlobalChartObjects
		/// <summary>
		/// Looks up the per-instrument collection of global drawing objects. An instrument with no
		/// entry gets a new empty collection that is not stored in globalChartObjects, so adding to
		/// it registers nothing there.
		/// </summary>
		internal static ChartObjectCollection GetGlobalChartObjects(string instrumentName)
		{
			ChartObjectCollection instrumentChartObjects = (ChartObjectCollection) globalChartObjects[instrumentName];
		    
			if (instrumentChartObjects == null)
				return new ChartObjectCollection();
			else
				return instrumentChartObjects;
		}
		#endregion
		#region GetInsertedObjectScaleJustification
		/// <summary>
		/// Chooses the right, left or overlay scale for an object that is added to or dropped onto
		/// a panel; cancelled and addInNewPanel report a user cancel or a newly created panel. The
		/// checks run in order: a drop over a Y axis area, an overlay indicator whose bars are in
		/// this panel, a drag within the object's own panel, a bar series with a matching
		/// instrument, the first scale the object fits, and finally a question to the user.
		/// </summary>
		internal ScaleJustification GetInsertedObjectScaleJustification(ChartPanel panel, ChartObject chartObject, ref bool cancelled, ref bool addInNewPanel, bool objectWasDragged, int x)
		{
			// a dragged object dropped on a Y axis area takes the scale of that axis
			if (objectWasDragged)
			{
				// Without a right axis, the last 5% of the span from 0 to the panel's right edge
				// counts as the axis area. Example: X 0 and Width 800 means x above 760. The left
				// test uses the 5% mark of that same span, so x below 40.
				if ((panel.HasRightYAxis && x > panel.X + panel.Width - yAxisOffsetRight) || (!panel.HasRightYAxis && x > 0.95 * (panel.X + panel.Width)))
					return ScaleJustification.Right;
				else if ((panel.HasLeftYAxis && x < panel.X + yAxisOffsetLeft) || (!panel.HasLeftYAxis && x < 0.05 * (panel.X + panel.Width)))
					return ScaleJustification.Left;
			}
			
            // check scale of all instruments again, only applies for indicators
            if (chartObject is ChartSeriesContainer && (chartObject as ChartSeriesContainer).indicator != null)
            {
				IndicatorBase indicator = (chartObject as ChartSeriesContainer).indicator;
				// Only overlay indicators computed directly on a Bars input follow that input's
				// scale, and only when that exact Bars instance belongs to this panel.
				if (indicator.Overlay && (indicator.Input as DataSeriesHelper).DataSeries is Bars)
				{
            	    Bars indicatorBars = (indicator.Input as DataSeriesHelper).DataSeries as Bars;
		
					// find the relative panel for the indicator
				    foreach (Bars bars in panel.barsArray)
				    {
						// found a related bars
					    if (bars == indicatorBars)
					    	return bars.ScaleJustification;
					}
				}
            }
		    
		    // default location for all chart objects
		    ScaleJustification newScaleJustification = chartObject is ChartSeriesContainer && (chartObject as ChartSeriesContainer).indicator != null ? (chartObject as ChartSeriesContainer).indicator.ScaleJustification : chartObject is ChartSeriesContainer && (chartObject as ChartSeriesContainer).barsArray != null ? (chartObject as ChartSeriesContainer).barsArray.ScaleJustification : ScaleJustification.Right;
			// get panel idx of the object to add
			int objectAddPanelIdx = chartObject is ChartSeriesContainer && (chartObject as ChartSeriesContainer).indicator != null ? GetPanelIdx((chartObject as ChartSeriesContainer).indicator) : chartObject is ChartSeriesContainer && (chartObject as ChartSeriesContainer).barsArray != null ? (chartObject as ChartSeriesContainer).barsArray.Panel : 0;
			
		    // if chart object was dragged over the panel parent of the chart object then nothing to do
		    if (objectWasDragged && objectAddPanelIdx == panel.panel)
                return newScaleJustification;
            
            // While the fit tests run, the added indicator is stored in the panel's
            // ignoreIndicatorOnScale. The finally block clears it on every exit, including the
            // early return inside the try and the dialog paths.
            if (!objectWasDragged && chartObject is ChartSeriesContainer && (chartObject as ChartSeriesContainer).indicator != null)
                panel.ignoreIndicatorOnScale = (chartObject as ChartSeriesContainer).indicator;
		    
            try
            {
			    // if we try to add an indicator for an instrument, we need to try to use the same yaxis as for the instrument

                if (objectWasDragged && chartObject is ChartSeriesContainer && (chartObject as ChartSeriesContainer).barsArray != null)
                {
			        // A dragged bar series takes the scale of the first bars in the target panel
			        // whose instrument has the same full name.
			        foreach(Bars bars in panel.barsArray)
			        {				
				        // found a related bars
                        if (bars.Instrument.FullName == (chartObject as ChartSeriesContainer).barsArray.Instrument.FullName)
					        return bars.ScaleJustification;
			        }
                }
			
				// A side is taken when the panel has no such axis yet or when
				// DraggedObjectFitsInScale accepts the object, tried right, then left, then
				// overlay.
				if (!panel.HasRightYAxis || DraggedObjectFitsInScale(chartObject, panel, ScaleJustification.Right))
					newScaleJustification = ScaleJustification.Right;
				else if (!panel.HasLeftYAxis || DraggedObjectFitsInScale(chartObject, panel, ScaleJustification.Left))
					newScaleJustification = ScaleJustification.Left;
				else if (!panel.HasOverlayScale || DraggedObjectFitsInScale(chartObject, panel, ScaleJustification.Overlay))
					newScaleJustification = ScaleJustification.Overlay;
				else
				{
					string msg = string.Empty;
			        
					if (chartObject is ChartSeriesContainer && (chartObject as ChartSeriesContainer).indicator != null)
			            msg = string.Format(@"We could not find a suitable scale for '{0}', indicator. Do you wish to put this indicator on the overlay scale (Yes) or on a new panel (No) ?", (chartObject as ChartSeriesContainer).indicator.ToString());
			        else
			            msg = @"We could not find a suitable scale for this object, do you wish to put this on the overlay scale (Yes) or on a new panel (No) ?";
					
			        // Yes puts the object on the overlay scale. Cancel sets cancelled and keeps
			        // the object's current scale. Any other answer adds a new panel and uses its
			        // right scale.
			        DialogResult answer = MessageBox.Show(msg, @"Scale Justification", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
					
					if (answer == DialogResult.Yes)
						newScaleJustification = ScaleJustification.Overlay;
					else if (answer == DialogResult.Cancel)
					{
						cancelled = true;
						newScaleJustification = chartObject is ChartSeriesContainer && (chartObject as ChartSeriesContainer).indicator != null ? (chartObject as ChartSeriesContainer).indicator.ScaleJustification : chartObject is ChartSeriesContainer && (chartObject as ChartSeriesContainer).barsArray != null ? (chartObject as ChartSeriesContainer).barsArray.ScaleJustification : ScaleJustification.Right;
					}
					else
					{
						// The first AddPanel argument is true only when the object is a container
						// for a bar series.
						AddPanel((chartObject is ChartSeriesContainer && (chartObject as ChartSeriesContainer).barsArray != null), null);
						addInNewPanel = true;
						newScaleJustification = ScaleJustification.Right;
					}
				}
			}
			finally
			{
				panel.ignoreIndicatorOnScale = null;
			}
			return newScaleJustification;
		}
		#endregion

	    #region GetLabelWidthFromType
		/// <summary>
		/// Returns a date label width in pixels. For non-intraday periods the label type picks one
		/// of the labelWidth fields, with several types sharing a width. Intraday periods use the
		/// date width for Date labels and the time width for all others. Every result gets 20
		/// added, so a non-intraday type missing from the switch gives 20.
		/// </summary>
		private int GetLabelWidthFromType(DateLabelType dateLabelType, Period period)
		{
			double labelWidth = 0;
			Graphics g = Graphics.FromImage(new Bitmap(1, 1));
			
		    if (!BarsType.GetInstance(period).IsIntraday)
		    {
		        switch (dateLabelType)
		        {
		            case DateLabelType.Empty : labelWidth = labelWidth0; break;
		            case DateLabelType.Year2 : labelWidth = labelWidth2; break;
		            case DateLabelType.Year4 : labelWidth = labelWidth4; break;
		            case DateLabelType.Year4_5 : labelWidth = labelWidth4; break;
		            case DateLabelType.Month3 : labelWidth = labelWidth3; break;
		            case DateLabelType.Month3_2 : labelWidth = labelWidth3; break;
		            case DateLabelType.Month3_3 : labelWidth = labelWidth3; break;
		            case DateLabelType.Month3_6 : labelWidth = labelWidth3; break;
		            case DateLabelType.Month1 : labelWidth = labelWidth1; break;
		            case DateLabelType.Month1_3 : labelWidth = labelWidth1; break;
		            case DateLabelType.Day2_7 : labelWidth = labelWidth2; break;
		            case DateLabelType.Day2 : labelWidth = labelWidth2; break;
		        }
		    }
		    else
		    {		             
		        if (dateLabelType == DateLabelType.Date)
		            labelWidth = labelWidthDay;
		        else
		            labelWidth = labelWidthTime;
		    }

			return (int) (labelWidth + 20);
		}
		#endregion

		#region GetNewZOrder
		/// <summary>
		/// Hands out the next z order within a band for each kind of object: bar series below
		/// 10000, indicators and strategies from 10001, global drawing objects from 20001 and
		/// instrument drawing objects from 30001. The counters are cached. A negative counter for
		/// the requested kind forces a scan of all chart objects, which resets every counter to the
		/// highest value found in its band before incrementing.
		/// </summary>
		internal int GetNewZOrder(int zOrderType)
		{
			// the highest z order for a bar series
			if (zOrderType == (int)ZOrdersDefaults.BarSeries && maxZOrderBars >= 0)
				return ++maxZOrderBars;
			// the highest z order for an indicator or strategy
			else if (zOrderType == (int)ZOrdersDefaults.Indicator && maxZOrderIndicatorsStrategies >= 0)
				return ++maxZOrderIndicatorsStrategies;
			// the highest z order for a global drawing object
			else if (zOrderType == (int)ZOrdersDefaults.GlobalDrawObjects && maxZOrderGlobalObjects >= 0)
				return ++maxZOrderGlobalObjects;
			// the highest z order for an instrument drawing object
			else if (zOrderType == (int)ZOrdersDefaults.DrawObjects && maxZOrderObjects >= 0)
				return ++maxZOrderObjects;
			
			// Each counter is set to the bottom of its band before the scan, so an empty chart
			// yields 2, 10002, 20002 or 30002.
			maxZOrderBars = 1;
			maxZOrderIndicatorsStrategies = 10001;
			maxZOrderGlobalObjects = 20001;
			maxZOrderObjects = 30001;
			
			lock(chartObjects)
		    {
				foreach (ChartObject chartObject in chartObjects)
				{
					int zOrder = -1;
			
					// A series container is ranked by the z order of its bars or indicator rather
					// than its own.
					if (chartObject is ChartSeriesContainer && (chartObject as ChartSeriesContainer).barsArray != null)
						zOrder = (chartObject as ChartSeriesContainer).barsArray.ZOrder;
					else if (chartObject is ChartSeriesContainer && (chartObject as ChartSeriesContainer).indicator != null)
						zOrder = (chartObject as ChartSeriesContainer).indicator.ZOrder;
					else
						zOrder = chartObject.ZOrder;
			
					// Values of exactly 10000 or 20000 fit no band and change nothing, as do
					// negative values. Only a value above the current instrument object counter
					// raises it in the last branch.
					if (zOrder >= 0 && zOrder < 10000 && zOrder > maxZOrderBars)
						maxZOrderBars = zOrder;
					else if (zOrder >= 10001 && zOrder < 20000 && zOrder > maxZOrderIndicatorsStrategies)
						maxZOrderIndicatorsStrategies = zOrder;
					else if (zOrder >= 20001 && zOrder < 30000 && zOrder > maxZOrderGlobalObjects)
						maxZOrderGlobalObjects = zOrder;
					else if (zOrder > maxZOrderObjects)
						maxZOrderObjects = zOrder;
				}
		    }
			
			// Any zOrderType other than the first three kinds gets an instrument drawing object z
			// order.
			if (zOrderType == (int)ZOrdersDefaults.BarSeries)
				return ++maxZOrderBars;
			if (zOrderType == (int)ZOrdersDefaults.Indicator)
				return ++maxZOrderIndicatorsStrategies;
			if (zOrderType == (int)ZOrdersDefaults.GlobalDrawObjects)
				return ++maxZOrderGlobalObjects;
			return ++maxZOrderObjects;
		}
		#endregion
		#region GetMarkerWidthFromIndicatorPrice
		/// <summary>
		/// Gives the width of an indicator's price marker as the measured width of the formatted
		/// price plus half the text height, using integer division. Example: a label 40 wide and 14
		/// high gives 40 - 2 + 7 + 2 = 47.
		/// </summary>
		private int GetMarkerWidthFromIndicatorPrice(Graphics graphics, IndicatorBase indicator, double price)
		{
            string label = indicator.FormatPriceMarker(price);
            
            Size sizeString = graphics.MeasureString(label, Font).ToSize();
            return sizeString.Width - 2 + sizeString.Height / 2 + 2;
		}
		#endregion	
		
		#region GetNewAutoTag
		/// <summary>
		/// Returns the next automatic tag as an uppercase hexadecimal string. On first use, while
		/// maxAutoTag is -1, it scans the drawing objects, reads each tag without a leading @ as a
		/// hex number and keeps the largest. After that the cached counter is only incremented.
		/// </summary>
		internal string GetNewAutoTag()
		{
			long longestTag = -1;
			
			// loop through all chart objects to determine which tag is the longest among the hex values, store that value
			if (maxAutoTag == -1)
			{
				lock(chartObjects)
			    {
			        foreach (ChartObject chartObject in chartObjects)
			        {
					    // Executions, series containers, untagged objects and objects not drawn by
					    // the user are left out of the scan.
					    if (chartObject is ChartExecution || chartObject is ChartSeriesContainer || chartObject.Tag == string.Empty || !chartObject.UserDrawn)
						    continue;
					
					    long anchorLong = 0;
                        string tag = chartObject.Tag.StartsWith("@") ? chartObject.Tag.Substring(1) : chartObject.Tag;
					    // A tag that is not valid hex, or is too large for a long, leaves
					    // anchorLong at 0 and so counts as 0.
					    try
					    {
						    anchorLong = long.Parse(tag, System.Globalization.NumberStyles.HexNumber);
					    }
					    catch {}
					    // found a new longest tag
					    if (anchorLong > longestTag)
						    longestTag = anchorLong;
			        }
			    }
			    // With no qualifying tags the counter stays at -1 and the first tag issued is 0.
			    // With tags 1F and @2A the next tag is 2B.
			    maxAutoTag = longestTag;
			}
			
			// calculate a new auto value based on maxAutoTag, increment that value as we now use that tag
			return string.Format("{0:X}", ++ maxAutoTag);
		}
		#endregion

		#region GetNewMoveTime
		/// <summary>
		/// Moves an anchor time by the time the mouse moved. The span between the mouse-down and
		/// current mouse times goes through commonSession.GetNetTimeDiff, the result goes through
		/// GetGrossTimeDiff starting from the original anchor, and that gross span is added to the
		/// anchor. A backward move measures from the earlier mouse time and negates the net span.
		/// </summary>
		private DateTime GetNewMoveTime(DateTime orgAnchorTime, DateTime mouseDownTime, DateTime actMouseTime)
		{
			if (actMouseTime == mouseDownTime)
				return orgAnchorTime;
			else if (actMouseTime > mouseDownTime)
				return orgAnchorTime.Add(commonSession.GetGrossTimeDiff(orgAnchorTime, (commonSession.GetNetTimeDiff(mouseDownTime, actMouseTime.Subtract(mouseDownTime)))));
			else // actMouseTime < mouseDownTime
				return orgAnchorTime.Add(commonSession.GetGrossTimeDiff(orgAnchorTime, -(commonSession.GetNetTimeDiff(actMouseTime, mouseDownTime.Subtract(actMouseTime)))));
		}
		#endregion
		#region GetBarPaintWidth
	    /// <summary>
	    /// Returns the paint width of one bar series from its chart style, or, for null, the
	    /// largest width over all loaded series. For null, a non-negative maxPaintBarWidth is
	    /// returned as it is, without a rescan. With no series and nothing cached the width is 1.
	    /// </summary>
	    internal int GetBarPaintWidth(Bars bars)
		{
			// bars == null is a special, this is the max width of all loaded bars
			if (bars == null && maxPaintBarWidth < 0 && BarsArray.Length == 0)
				return 1;
			
			if (bars == null && maxPaintBarWidth >= 0)
				return maxPaintBarWidth;
			
			if (bars == null && BarsArray.Length > 0)
			{
				int tmpMax = 0;
				for (int i = 0; i < BarsArray.Length; i++)
					tmpMax = Math.Max(tmpMax, BarsArray[i].barsData.ChartStyle.GetBarPaintWidth(BarsArray[i].barsData.ChartStyle.BarWidthUI)); 
				
				return maxPaintBarWidth = tmpMax;
			}
			
			// A non-null bars goes straight to its own chart style and neither reads nor writes
			// the cache.
			return bars.barsData.ChartStyle.GetBarPaintWidth(bars.barsData.ChartStyle.BarWidthUI);
		}
		#endregion
		#region GetObjectToAttachTo
		/// <summary>
		/// Chooses what a new object attaches to, in order: the instrument of the panel's first bar
		/// series when global is the default, the explicit snap target, the panel's first bar
		/// series, its first indicator, and otherwise null. With addGlobalAsDefault set but no bars
		/// in the panel, the later choices are tried.
		/// </summary>
		internal object GetObjectToAttachTo(bool addGlobalAsDefault, object objectToSnapTo, ChartPanel chartPanel)
		{
		    if (addGlobalAsDefault && chartPanel.barsArray.Length > 0)
				return chartPanel.barsArray[0].Instrument;
			else if (objectToSnapTo != null)
				return objectToSnapTo;
			else if (chartPanel.barsArray.Length > 0)
				return chartPanel.barsArray[0];
			else if (chartPanel.indicators.Length > 0)
				return chartPanel.indicators[0];
			else
				return null;
		}
		#endregion
		#region GetPanel
		/// <summary>
		/// Returns the first panel in array order whose bottom edge (Y + Height) is at or below y,
		/// so the result matches screen position only while Panels is ordered top to bottom. A
		/// negative y, or a y below the last panel, gives null.
		/// </summary>
		internal ChartPanel GetPanel(int y)
		{
			if (y < 0)
				return null;

		    int panelY = 0;
			for (int i = 0; i < Panels.Length; i++)
			{
				if (y <= Panels[i].Y + Panels[i].Height)
				    return Panels[i];
				else
					// all panels start at 0, offset start
					panelY += Panels[i].Y;
			}
			return null;
		}
		#endregion
		#region GetPanelIdx
		/// <summary>
		/// Returns the index of the panel whose barsArray holds this exact Bars instance. A bars
		/// found in no panel gives 0, the same as the first panel.
		/// </summary>
		internal int GetPanelIdx(Bars bars)
		{
			for (int i = 0; i < Panels.Length; i++)
			{
				ChartPanel panel = Panels[i];
				for (int k = 0; k < panel.barsArray.Length; k++)
				{
					Bars barSeries = panel.barsArray[k];
					if (barSeries == bars)
						return i;
				}				
			}
			return 0;
		}
		
		/// <summary>
		/// Resolves an indicator's panel. A non-negative Panel set on the indicator wins. Otherwise
		/// the panel follows the input: for Bars input, the panel of the indicator's first bar
		/// series; for indicator input, the panel of a chart indicator whose ToString matches. The
		/// answer is cached in cacheInputBarsPanel or cacheInputIndicatorPanel, where -1 means not
		/// yet resolved.
		/// </summary>
		internal int GetPanelIdx(IndicatorBase indicator)
		{
			if (indicator.Panel >= 0)
				return indicator.Panel;
			
			DataSeriesHelper helper = indicator.Input as DataSeriesHelper;
			
			if (helper.DataSeries is Bars)
			{
				if (indicator.cacheInputBarsPanel == -1)
				{
					if (indicator.BarsArray != null && indicator.BarsArray.Length > 0 && indicator.BarsArray[0] != null)
						indicator.cacheInputBarsPanel = indicator.BarsArray[0].Panel;
					else
						return 0;
				}
				return indicator.cacheInputBarsPanel;
			}
			else if (helper.DataSeries is IndicatorBase)
			{
				if (indicator.cacheInputIndicatorPanel == -1)
				{
					IndicatorBase inputIndicator = helper.DataSeries as IndicatorBase;
			    
					foreach (ChartPanel panel in Panels)
					{
						foreach (IndicatorBase inputChartIndicator in panel.indicators)
						{
							// Matching is by ToString text and the loops do not stop at a match,
							// so the last match across all panels decides. The recursive call
							// resolves that indicator's own panel the same way.
							if (inputChartIndicator.ToString() == inputIndicator.ToString())
								indicator.cacheInputIndicatorPanel = GetPanelIdx(inputChartIndicator);
						}
					}
					// in case an indicator does not have a panel yet
					if (indicator.cacheInputIndicatorPanel == -1)
					{
						if (indicator.BarsArray != null && indicator.BarsArray.Length > 0 && indicator.BarsArray[0] != null)
							indicator.cacheInputIndicatorPanel = indicator.BarsArray[0].Panel;
						else
							indicator.cacheInputIndicatorPanel = 0;
					}
				}
				return indicator.cacheInputIndicatorPanel;
			}
			// An input that is neither bars nor an indicator falls back to panel 0.
			return 0;
		}
		#endregion
		#region GetPrimarySeries
		/// <summary>
		/// Returns the first series flagged IsPrimarySeries, else the first series, else null on a
		/// chart without bars.
		/// </summary>
		internal Bars GetPrimarySeries()
		{
			for (int i = 0; i < BarsArray.Length; i++)
			{
				if (BarsArray[i].barsData.IsPrimarySeries)
					return BarsArray[i];
			}
			return BarsArray.Length > 0 ? BarsArray[0] : null;
		}
		#endregion

		#region GetRightMarginVirtBars
	    /// <summary>
	    /// Gives the number of bar slots the right margin covers in equidistant mode, as the bar
	    /// index at x = BarMarginRight minus the one at x = 0. It is 0 without bars.
	    /// </summary>
	    internal int GetRightMarginVirtBars()
		{
			return (BarsArray.Length == 0 || BarsArray[0].Count == 0) ? 0 : (GetBarIdxByXEquidistant(BarMarginRight) - GetBarIdxByXEquidistant(0));
		}
		#endregion
	    #region GetRightMarginVirtTime
	    /// <summary>
	    /// Gives the time span the right margin covers, as the time at the canvas middle plus
	    /// BarMarginRight minus the time at the middle. It is zero without bars.
	    /// </summary>
	    internal TimeSpan GetRightMarginVirtTime()
		{
			return (BarsArray.Length == 0 || BarsArray[0].Count == 0) ? new TimeSpan(0) : GetTimeByX((CanvasLeft + CanvasRight) / 2 + BarMarginRight).Subtract(GetTimeByX((CanvasLeft + CanvasRight) / 2));
		}
		#endregion

		#region GetSelectedChartObject
		/// <summary>
		/// Returns the chart object under the mouse. The selected object keeps priority while the
		/// pointer is on its outline. Otherwise the objects in the panel under the pointer are
		/// tested from the end of sortedChartObjectsForDrawing backward, in two passes that pass
		/// selectIndicator false, then true, to HitTestBars and HitTestIndicator.
		/// </summary>
		private ChartObject GetSelectedChartObject(MouseEventArgs e)
		{
			if (selectedObject != null && selectedObject.IsOutlineVisible(this, e.X, e.Y))
				return selectedObject;
		    
			if (BarsArray.Length == 0)
				return null;
	    
			// A pointer outside every panel, or a chart without bars, selects nothing.
			if (GetPanel(e.Y) == null)
				return null;
		    
			ChartPanel panel = GetPanel(e.Y);
			// first try to select the bar object, else select the indicator object
			for (int j = 0; j < 2; j++)
			{
				bool selectIndicator = (j == 0 ? false : true);
			    for (int i = sortedChartObjectsForDrawing.Count - 1; i >= 0; i--)
			    {
				    // Non-container objects must be selectable, on this panel and under the
				    // pointer. Their test ignores selectIndicator, so they are found in the first
				    // pass.
				    ChartObject chartObject = (ChartObject) sortedChartObjectsForDrawing[i];
		            
				    // give priority to a bars
				    if ((chartObject is ChartSeriesContainer && (chartObject as ChartSeriesContainer).barsArray != null && (chartObject as ChartSeriesContainer).barsArray.Panel == panel.panel && HitTestBars(e.X, e.Y, panel, (chartObject as ChartSeriesContainer).barsArray, selectIndicator))
						    // give priority to a indicator
						    || chartObject is ChartSeriesContainer && (chartObject as ChartSeriesContainer).indicator != null && GetPanelIdx((chartObject as ChartSeriesContainer).indicator) == panel.panel && HitTestIndicator(e.X, e.Y, panel, (chartObject as ChartSeriesContainer).indicator, selectIndicator)
						    // all other objects
						    || (chartObject.Selectable && chartObject.Panel == panel.panel && chartObject.IsOutlineVisible(this, e.X, e.Y)))
					    	return chartObject;
		        }
		    }
		    return null;
		}
		#endregion
		
		#region GetSessionsOnChart
		/// <summary>
		/// Builds the session list used by GetXByTime, where each XTime holds a session's begin,
		/// end and the x pixel at which it starts. The list is cached in sessionsOnChart and
		/// rebuilt only while that array is empty. Equidistant charts and charts without bars get
		/// an empty list.
		/// </summary>
		private XTime[] GetSessionsOnChart()
		{
			if (EquidistantBars || BarsArray.Length == 0)
				return new XTime[0];
			
			// we magically assume that at least one session is painted on the chart
			if (sessionsOnChart.Length == 0)
			{
				// Sessions are requested from the earliest bar time up to the last painted bar
				// time moved forward by TimePainted in gross session time.
				ArrayList timesOnChart = commonSession.GetSessionsOnChart(commonSession.BarsMinTime, LastBarTimePainted.Add(commonSession.GetGrossTimeDiff(LastBarTimePainted, TimePainted)));
				if (timesOnChart.Count == 0)
					return new XTime[0];
			
				DateTime minSessionTime = (timesOnChart.Count == 0 ? VeltaLia.Cbi.Globals.MinDate : ((XTime) timesOnChart[0]).beginTime);
				// calculate the y coordinate of the first bar of the session
				double canvasRight = CanvasRight - BarMarginRight - GetBarPaintWidth(null) / 2;
				double canvasLeft = CanvasLeft + GetBarPaintWidth(null) / 2;
				// netTimeRatio is the net painted seconds per pixel across the area between the
				// half-bar insets, and Math.Max keeps the divisor at least 1. Example: 3600 net
				// seconds over 720 pixels gives 5 seconds per pixel.
				netTimeRatio = NetTimePainted.TotalSeconds / Math.Max(1, canvasRight - canvasLeft);
				// The first session is placed left of canvasLeft by the net time from its start to
				// the first painted bar, in pixels. Example: 600 net seconds at 5 seconds per
				// pixel puts it 120 pixels left. A first session that starts after the first
				// painted bar gets no offset.
				int firstBarXOffset = (netTimeRatio != 0 && minSessionTime <= FirstBarTimePainted ? (int) (commonSession.GetNetTimeDiff(minSessionTime, FirstBarTimePainted.Subtract(minSessionTime)).TotalSeconds / netTimeRatio) : 0);
				double x = (-firstBarXOffset + canvasLeft);
				XTime[] times = new XTime[timesOnChart.Count];
				// calc
				for (int i = 0; i < timesOnChart.Count; i++)
				{
					times[i].beginTime = ((XTime) timesOnChart[i]).beginTime;
					times[i].endTime = ((XTime) timesOnChart[i]).endTime;
					times[i].x = (int) x;
					
				    // Each following session starts where the previous one's begin-to-end length
				    // ends, in pixels, so the gaps between sessions take no width.
				    double difference = ((XTime) timesOnChart[i]).endTime.Subtract(((XTime) timesOnChart[i]).beginTime).TotalSeconds;
					x += (netTimeRatio == 0 ? 0 : (difference / netTimeRatio));
				}
				// Once stored, a non-empty sessionsOnChart is returned unchanged on later calls,
				// together with the netTimeRatio computed here.
				sessionsOnChart = times;
			}
			
			return sessionsOnChart;
		}		
		#endregion
		#region GetSortedObjectsForDrawing
		/// <summary>
		/// Builds the list the chart draws from, sorted with Globals.ChartObjectComparer. It
		/// collects the bar series containers, then the containers of indicators with a
		/// non-negative z order, then the objects from the baskets chosen by
		/// GetChartObjectBasketsToLookIn. Regions, fixed text and hidden objects are skipped, and
		/// executions go to executions2Draw instead. The result is reused until
		/// doRefreshDrawingOrder is set again.
		/// </summary>
		private ArrayList GetSortedObjectsForDrawing()
		{
			if (!doRefreshDrawingOrder)
				return sortedChartObjectsForDrawing;
		    
			ArrayList tmpList4Drawing = new ArrayList();
			// GetSelectedChartObject also reads sortedChartObjectsForDrawing, so its contents are
			// what hit testing walks through.
			sortedChartObjectsForDrawing.Clear();
		    
			// First add series container barseries (we should here always search the correct container, but since we draw everything at once, we can just draw all)
			if (BarsArray.Length > 0)
			{
				lock(ChartObjects)
			    {
			        foreach(ChartObject chartObject in ChartObjects)
			        {
					    if (chartObject is ChartSeriesContainer && (chartObject as ChartSeriesContainer).barsArray != null)
						    tmpList4Drawing.Add(chartObject);
			        }
			    }
			}
		    
			// Add series containers for indicators, because they need to be always visible, and are not hidden by the zorder
			foreach (IndicatorBase indicator in indicators)
			{
                if (indicator.ZOrder >= 0)
                {
				    // first find a series container for this indicator
				    lock(ChartObjects)
			        {
						foreach(ChartObject chartObject in ChartObjects)
						{
						    if (chartObject is ChartSeriesContainer && (chartObject as ChartSeriesContainer).indicator == indicator)
							    tmpList4Drawing.Add(chartObject);
						}
			        }
                }
			}
		    
			if (EquidistantBars && BarsArray.Length > 0 && FirstBarPainted < BarsArray[0].Count)
				BarsArray[0].GetTimeEnd(FirstBarPainted);					
			if (EquidistantBars && BarsArray.Length > 0 && LastBarPainted >= 0 && LastBarPainted < BarsArray[0].Count)
			    BarsArray[0].GetTimeEnd(LastBarPainted).Add(GetRightMarginVirtTime());
		    
			// executions2Draw is refilled on each rebuild, so it holds only executions from the
			// baskets searched this time.
			executions2Draw.Clear();
		    
			// draw regions and text fixed last as they might hide important stuff beneath it
			// draw all the other chart object
			if (BarsArray.Length > 0 )
			{
				int[] chartObjectBasketIdx2Search = GetChartObjectBasketsToLookIn();
				lock(chartObjectBaskets)
			    {
			        foreach (int basketIdx in chartObjectBasketIdx2Search)
			        {
					    // Basket indices past the end of chartObjectBaskets are skipped.
					    if (basketIdx < chartObjectBaskets.Count)
					    {
						    // The Contains check keeps a container that was already collected
						    // above from being added twice when it also sits in a basket.
						    foreach (ChartObject chartObject in ((ArrayList) chartObjectBaskets[basketIdx]))
						    {
							    if (chartObject.GetType() != typeof(ChartRegion) && chartObject.GetType() != typeof(ChartTextFixed) && !IsHiddenChartObject(chartObject))
							    {
								    // executions are not drawn in standard way
								    if (chartObject is ChartExecution)
									    executions2Draw.Add(chartObject);
								    else if (!tmpList4Drawing.Contains(chartObject))
									    tmpList4Drawing.Add(chartObject);
							    }
						    }
					    }
			        }
			    }
			}
			doRefreshDrawingOrder = false;
		    
			// The final order comes from the comparer alone, not from the order in which objects
			// were collected above.
			tmpList4Drawing.Sort(new Globals.ChartObjectComparer());
			sortedChartObjectsForDrawing = tmpList4Drawing;
		    
			return sortedChartObjectsForDrawing;
		}
		#endregion
		#region GetSortedObjectsForSelecting
		/// <summary>
		/// Builds the sorted list of objects selectable on panelIdx. Global objects, series
		/// containers, objects whose VisibleOnInstrument is in instruments and strategy-drawn
		/// objects qualify. Containers must then have their bars or indicator on the panel, and
		/// other objects must be selectable and on the panel; strategy-drawn objects pass
		/// regardless of panel. The cache depends only on doRefreshSelectingOrder, so a call with
		/// other instruments or another panel gets the earlier list until that flag is set.
		/// </summary>
		internal ArrayList GetSortedObjectsForSelecting(ArrayList instruments, int panelIdx)
		{
			if (!doRefreshSelectingOrder)
				return sortedChartObjectsForSelecting;
			
			ArrayList tmpList4Selecting = new ArrayList();
			
			// get all objects on this panel where the VisibleOnInstrument is in the passed array and sort
			lock(chartObjects)
			{
				foreach (ChartObject chartObject in chartObjects)
				{
					bool isScript = chartObject.drawnByScript is VeltaLia.Strategy.StrategyBase;
					if (chartObject.globalObject != null || chartObject is ChartSeriesContainer || instruments.Contains(chartObject.VisibleOnInstrument) || isScript)
						if ((chartObject is ChartSeriesContainer && (chartObject as ChartSeriesContainer).barsArray != null && (chartObject as ChartSeriesContainer).barsArray.Panel == panelIdx) || (chartObject is ChartSeriesContainer && (chartObject as ChartSeriesContainer).indicator != null && GetPanelIdx((chartObject as ChartSeriesContainer).indicator) == panelIdx) || (isScript || (!(chartObject is ChartSeriesContainer) && chartObject.Selectable && chartObject.Panel == panelIdx)))
							tmpList4Selecting.Add(chartObject);
				}
			}
			doRefreshSelectingOrder = false;
			
			tmpList4Selecting.Sort(new Globals.ChartObjectComparer());
			sortedChartObjectsForSelecting = tmpList4Selecting;
			
			return tmpList4Selecting;
		}
		#endregion
		#region GetSpecialKeyPressed
		/// <summary>
		/// Returns $, ^ or + when the key produces that character with Shift held, else null; the
		/// Shift key itself gives null. On Windows the key goes through ToAscii with a keyboard
		/// state where only Shift is down (high bit 128), so the active layout decides.
		/// </summary>
		private string GetSpecialKeyPressed(Keys keyPressed)
		{
			if (keyPressed == Keys.ShiftKey)
				return null;
			// Off Windows there is no ToAscii: the keys of those symbols on a US keyboard.
			if (Environment.OSVersion.Platform != PlatformID.Win32NT)
				return keyPressed == Keys.D4 ? "$" : keyPressed == Keys.D6 ? "^" : keyPressed == Keys.Oemplus ? "+" : null;
		    
			byte[] keyboardState = new byte[256];
			keyboardState[(int) Keys.ShiftKey] = 128;
		    
			StringBuilder destString = new StringBuilder(2);
			// Only a result of 1, a single translated character, is examined; any other result
			// returns null.
			int result = ToAscii((uint) keyPressed, 0, keyboardState, destString, 0);
		    
			switch (result)
			{
				case 1:
					if (destString.ToString().Length > 0)
					{
						string value = Convert.ToString(destString.ToString()[0]);
						if (value == "$" || value == "^" || value == "+")
							return value;
					}
					break;
				default:
					break;
			}
			return null;
		}
		#endregion
		
		#region GetXByBarIdx
		/// <summary>
		/// Equidistant charts place a bar by its index slot. Otherwise the bar's end time is
		/// converted through GetXByTime.
		/// </summary>
		public int GetXByBarIdx(Bars bars, int idx)
		{
			return EquidistantBars	? GetXByBarIdxEquidistant(idx)
									: GetXByTime(bars.GetTimeEnd(idx));
		}	
		#endregion
		#region GetXByBarDouble
		/// <summary>
		/// Gives the x of a fractional bar position counted back from the last painted bar at the
		/// right edge, rounded to the nearest pixel. Example: CanvasRight 1000, BarMarginRight 20,
		/// paint width 6, BarSpace 8 and a position 2.5 bars before the last bar give 1000 - 20 - 3
		/// - 20 = 957.
		/// </summary>
		internal int GetXByBarIdxDouble(double barDouble)
		{
			return CanvasRight - BarMarginRight - GetBarPaintWidth(null) / 2 - (int) (0.5 + (LastBarPainted - barDouble) * BarSpace);
		}
		#endregion
	    #region GetXByBarIdxEquidistant
	    /// <summary>
	    /// The two BarsPainted terms cancel, leaving the right edge minus (LastBarPainted - idx) *
	    /// BarSpace, which is the same slot formula as GetXByBarIdxOffbars.
	    /// </summary>
	    internal int GetXByBarIdxEquidistant(int idx)
		{
			return CanvasRight - BarMarginRight - GetBarPaintWidth(null) / 2
				- (BarsPainted - 1) * BarSpace + (idx - LastBarPainted + BarsPainted - 1) * BarSpace;
		}
		#endregion
		#region GetXByBarIdxOffbars
		internal int GetXByBarIdxOffbars(int idx)
		{
			// Indices outside the painted range give x positions beyond the canvas edges. Example:
			// LastBarPainted + 1 lands one BarSpace right of the last bar.
			return CanvasRight - BarMarginRight - GetBarPaintWidth(null) / 2 - (LastBarPainted - idx) * BarSpace;
		}
		#endregion
		#region GetXByTime
		/// <summary>
		/// Maps a time to x on time-based charts. It finds the last session that begins at or
		/// before the time, then adds the seconds since that begin, divided by netTimeRatio, to the
		/// session's x. Example: session x 100, 50 minutes in and 5 seconds per pixel give 100 +
		/// 600 = 700.
		/// </summary>
		public int GetXByTime(DateTime time)
		{
			// equidistant needed special adoption
			if (EquidistantBars) 
				return GetXByTimeEquidistant(time, true);
		    
			// we magically assume that at least one session is painted on the chart
			XTime[] timesOnChart = GetSessionsOnChart();
		    
			// A zero ratio puts every time at the last bar's slot at the right edge.
			if (netTimeRatio == 0)
				return CanvasRight - BarMarginRight - GetBarPaintWidth(null) / 2;
		    
			int j = timesOnChart.Length - 1;
			for (; j >= 0; j --)
				if (time >= timesOnChart[j].beginTime)
					break;
		    
		    // A time before the first session snaps to that session's x. With no sessions at all,
		    // CanvasLeft is used.
		    if (timesOnChart.Length != 0 && j < 0)
				return timesOnChart[0].x;
		    
			if (j < 0)
				return CanvasLeft;
		    
			// Adding 0.5 before truncating rounds a non-negative pixel offset to the nearest whole
			// pixel.
			return timesOnChart[j].x + (int) (0.5 + time.Subtract(timesOnChart[j].beginTime).TotalSeconds / netTimeRatio);
		}	
		#endregion
	}
	#endregion
}
