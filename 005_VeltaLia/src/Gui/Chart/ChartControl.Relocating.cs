#region Using declarations
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;

using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui;
using VeltaLia.Gui.Design;
using VeltaLia.Indicator;
using VeltaLia.Strategy;
#endregion

//This namespace holds all major plot objects that can be plotted on a chart
namespace VeltaLia.Gui.Chart
{
	/// <summary>
	/// A user control that display charts 
	/// </summary>
	public partial class ChartControl : UserControl, ICloneable, IChartData, VeltaLia.Data.IHotKeyProcessor
	{
		/// <summary>
		/// Parses a bar period string such as " 5Mo " or "10r" into a type and a positive value. It
		/// returns false on fewer than two characters, on a non-numeric count, or on a count of
		/// zero or less.
		/// </summary>
		private bool ParsePeriod(string periodString, out PeriodType periodType, out int periodValue)
		{
			periodValue = 0;
			periodType = PeriodType.Minute;
			
			// Only spaces are trimmed, and the text is lower-cased, so " 5Mo " becomes "5mo" and
			// gives Month 5.
			periodString = periodString.TrimStart(' ').TrimEnd(' ').ToLower();
			if (periodString.Length < 2)
				return false;
			
			// "mo" ends in 'o', which no single-letter suffix below matches, so months must be
			// handled here. Without this branch, "5mo" would fall through and fail to parse.
			if (periodString.Substring(periodString.Length-2, 2) == "mo")
			{
				periodType = PeriodType.Month;
				try { periodValue = Convert.ToInt32(periodString.Substring(0, periodString.Length-2)); }
				catch { return false; }
				return periodValue > 0;
			}
			
			// If no suffix matches, substringLen stays 0 and the type stays Minute. The whole
			// string is then parsed as the count, so "15" gives 15 minutes.
			int substringLen = 0;
			// A two-letter suffix, so two characters are cut off before parsing: "4re" gives Renko
			// 4.
			if (periodString.EndsWith("re"))
			{
				periodType = PeriodType.Renko;
				substringLen = 2;
			}
			else if (periodString.EndsWith("d"))
			{
				periodType = PeriodType.Day;
				substringLen = 1;
			}
			else if (periodString.EndsWith("m"))
			{
				periodType = PeriodType.Minute;
				substringLen = 1;
			}
			else if (periodString.EndsWith("r"))
			{
				periodType = PeriodType.Range;
				substringLen = 1;
			}
			else if (periodString.EndsWith("s"))
			{
				periodType = PeriodType.Second;
				substringLen = 1;
			}
			else if (periodString.EndsWith("t"))
			{
				periodType = PeriodType.Tick;
				substringLen = 1;
			}
			else if (periodString.EndsWith("v"))
			{
				periodType = PeriodType.Volume;
				substringLen = 1;
			}
			else if (periodString.EndsWith("w"))
			{
				periodType = PeriodType.Week;
				substringLen = 1;
			}
			else if (periodString.EndsWith("y"))
			{
				periodType = PeriodType.Year;
				substringLen = 1;
			}
			
			// Leading or trailing junk, for example "5x", makes this throw and is reported as
			// false.
			try { periodValue = int.Parse(periodString.Substring(0, periodString.Length-substringLen)); }
			catch { return false; }
			
			if (periodValue > 0)
				return true;
			
			return false;
		}
		
		/// <summary>
		/// Performance unit in either currency based, percent based, or ticks 
		/// that will show as the primary method to display PnL
		/// </summary>
		[Category("\tGeneral")]
		[Gui.Design.DisplayName("PnL display unit")]
		[Description("Calculation method for displaying profit and loss.")]
		
		public PerformanceUnit PerformanceUnit
		{
			// Changing the unit recalculates profit and loss in the chart trader straight away, so
			// the display never shows the old unit.
			get { return chartData.PerformanceUnit; }
			set
			{
				chartData.PerformanceUnit = value;
				ctrChartTraderControl.CalculateProfitLoss();
			}
		}
		
		/// <summary>
		/// Scaling range type for this chart panel.
		/// </summary>
		[Category("\t\t\rLeft scale")]
		[Gui.Design.DisplayName("\r\rRange")]
		[Description("'Fixed' will allow you to manually define the scale's upper and lower boundary values otherwise it will automatically generate it for you.")]
		[RefreshProperties(RefreshProperties.All)]
		public YAxisRangeType YAxisRangeTypeLeft
		{
			// The scale properties act on the panel whose context menu was opened, so
			// contextMenuOnPanelIdx must be a valid index into panelData before the property grid
			// reads them.
			get { return ((PanelData)chartData.panelData[contextMenuOnPanelIdx]).YAxisRangeTypeLeft; }
			set { ((PanelData)chartData.panelData[contextMenuOnPanelIdx]).YAxisRangeTypeLeft = value; }
		}
		/// <summary>
		/// Scaling range type for this chart panel.
		/// </summary>
		[Category("\t\tOverlay scale")]
		[Gui.Design.DisplayName("\r\rRange")]
		[RefreshProperties(RefreshProperties.All)]
		[Description("'Fixed' will allow you to manually define the scale's upper and lower boundary values otherwise it will automatically generate it for you.")]
		public YAxisRangeType YAxisRangeTypeOverlay
		{
			get { return ((PanelData)chartData.panelData[contextMenuOnPanelIdx]).YAxisRangeTypeOver; }
			set { ((PanelData)chartData.panelData[contextMenuOnPanelIdx]).YAxisRangeTypeOver = value; }
		}

		/// <summary>
		/// Scaling range type for this chart panel.
		/// </summary>
		[Category("\t\t\rRight scale")]
		[Gui.Design.DisplayName("\r\rRange")]
		[RefreshProperties(RefreshProperties.All)]
		[Description("'Fixed' will allow you to manually define the scale's upper and lower boundary values otherwise it will automatically generate it for you.")]
		public YAxisRangeType YAxisRangeTypeRight
		{
			get { return ((PanelData)chartData.panelData[contextMenuOnPanelIdx]).YAxisRangeTypeRight; }
			set { ((PanelData)chartData.panelData[contextMenuOnPanelIdx]).YAxisRangeTypeRight = value; }
		}
		
		/// <summary>
		/// Scaling type for this chart panel.
		/// </summary>
		[Category("\t\t\rLeft scale")]
		[Gui.Design.DisplayName("Type")]
		[Description("Linear or logaritmic scaling type.")]
		public YAxisScalingType YAxisScalingTypeLeft
		{
			get { return ((PanelData)chartData.panelData[contextMenuOnPanelIdx]).YAxisScalingTypeLeft; }
			set
			{
				// Values at or below zero cannot be shown on a logarithmic scale, so a negative
				// fixed minimum is raised to 0 before switching. The clamp is set first, while the
				// scale is still linear.
				if (value == YAxisScalingType.Logarithmic)
					FixedPanelMinLeft = Math.Max(0, FixedPanelMinLeft);
				
				((PanelData)chartData.panelData[contextMenuOnPanelIdx]).YAxisScalingTypeLeft = value;
			}
		}
		/// <summary>
		/// Scaling type for this chart panel.
		/// </summary>
		[Category("\t\tOverlay scale")]
		[Gui.Design.DisplayName("Type")]
		[Description("Linear or logaritmic scaling type.")]
		public YAxisScalingType YAxisScalingTypeOverlay
		{
			get { return ((PanelData)chartData.panelData[contextMenuOnPanelIdx]).YAxisScalingTypeOver; }
			set
			{
				// Same rule as the left scale: a negative fixed minimum is lifted to 0 before
				// switching to logarithmic.
				if (value == YAxisScalingType.Logarithmic)
					FixedPanelMinOverlay = Math.Max(0, FixedPanelMinOverlay);
				
				((PanelData)chartData.panelData[contextMenuOnPanelIdx]).YAxisScalingTypeOver = value;
			}
		}
		/// <summary>
		/// Scaling type for this chart panel.
		/// </summary>
		[Category("\t\t\rRight scale")]
		[Gui.Design.DisplayName("Type")]
		[Description("Linear or logaritmic scaling type.")]
		public YAxisScalingType YAxisScalingTypeRight
		{
			get { return ((PanelData)chartData.panelData[contextMenuOnPanelIdx]).YAxisScalingTypeRight; }
			set { ((PanelData)chartData.panelData[contextMenuOnPanelIdx]).YAxisScalingTypeRight = value; }
		}
		
		/// <summary>
		/// Defines the color for inactive price markers
		/// </summary>
		[Description("Color for inactive price markers")]
		[Category("Axis")]
		[Gui.Design.DisplayName("Color for inactive price markers")]
		public Color PriceMarkerInactive
		{
			get { return chartData.PriceMarkerInactive; }
			set { chartData.PriceMarkerInactive = value; }
		}
		
		private void Print(object sender, EventArgs e)
		{
			PrintDialog dialog = new PrintDialog();
			dialog.AllowPrintToFile = true;
			dialog.Document = printDocument;
			dialog.UseEXDialog = true;

			if (dialog.ShowDialog() == DialogResult.OK)
			{
				try
				{
					printDocument.Print();
				}
				catch {}
			}
		}
		
		/// <summary>
		/// Pen to define profit target color
		/// </summary>
		[Editor(typeof(PenEditor), typeof(UITypeEditor))]
		[TypeConverter(typeof(PenConverter))]
		[Description("Pen for profit targets.")]
		[Category("\tColor / Display")]
		[Gui.Design.DisplayName("Profit target")]
		public Pen ProfitTargetPen
		{
			get { return chartData.ProfitTargetPen; }
			set
			{
				chartData.ProfitTargetPen				= value;
				
				Arrange();
			}
		}
		
		// bar to pixel ratio may change due to more panels being added/removed, adjust boundaries here
		private void ReadjustPanelHeightRatios(bool forceLastPanelLarger, ArrayList newBarsData)
		{
			// Panels that hold bars, or that receive new bars, weigh 3. The panel forced to be
			// large also weighs 3, and all other panels weigh 1. With three panels where only the
			// first has bars, baseScale is 3+1+1=5 and the ratios are 0.6, 0.2 and 0.2, which
			// always sum to 1.
			int baseScale = 0;
			for (int idx = 0; idx < chartData.panelData.Count; idx++)
			{
				// Panels may hold more entries than Panels while new panels are being added, so
				// indexes past Panels.Length count as small unless new bars target them.
				bool isLarge				= ((forceLastPanelLarger && idx == chartData.panelData.Count-1) || (idx < Panels.Length && Panels[idx].barsArray.Length > 0));
				if (newBarsData != null && !isLarge)
					foreach (BarsData newBarsData_ in newBarsData)
						if (newBarsData_.Panel == idx) { isLarge = true; break; }
				
				baseScale += isLarge ? 3 : 1;
			}
			for (int idx = 0; idx < chartData.panelData.Count; idx++)
			{
				// This test must match the first loop exactly, or the ratios will no longer sum to
				// 1.
				bool isLarge				= ((forceLastPanelLarger && idx == chartData.panelData.Count-1) || (idx < Panels.Length && Panels[idx].barsArray.Length > 0));
				if (newBarsData != null && !isLarge)
					foreach (BarsData newBarsData_ in newBarsData)
						if (newBarsData_.Panel == idx) { isLarge = true; break; }
				((PanelData)chartData.panelData[idx]).HeightRatio = (isLarge ? 3 : 1) * 1d / baseScale;
			}
		}
		
		// common chart object routines
		private void ReaddChartObjects(Bars newBars, bool isLastSeriesAdded)
        {
			// Global objects are dropped here and re-added below, so the same global drawing is
			// not listed twice after the last series is added.
			if (isLastSeriesAdded)
			{
				ArrayList al			= new ArrayList();
				lock (chartObjects)
				{
					foreach (ChartObject co in chartObjects) { al.Add(co); }
					chartObjects.Clear();
					foreach (ChartObject o in al)
						if (o.globalObject == null)
							chartObjects.Add(o);
				}
			}
			
			// the order below is important in the existing logic because we must update last seen first before attempting
			// to find the proper object to map the last seen hotkey object to
			UpdateChartObjectsLastSeen(newBars);
			// Global objects are restored from storage only once per instrument. After that, the
			// copy held in memory is reused.
			if (!globalChartObjects.ContainsKey(newBars.Instrument.FullName))
				RestoreGlobalChartObjects(newBars);
			AddGlobalChartObjects();
		}
		
		private void ReattachChartObjects(Bars newBars)
        {
			// reattach any user plotted stuff
			lock (chartObjects)
				foreach (ChartObject o in chartObjects)
				{
					// A drawing moves to the new bars only when the bars it was attached to are no
					// longer in BarsArray, so drawings on series that are still live keep their
					// owner.
					if (o.AttachedTo is Bars)
					{
						// Futures match on the master instrument name, so drawings follow a series
						// onto another contract month. Other instruments must match on the full
						// name.
						if (((o.AttachedTo as Bars).Instrument.MasterInstrument.InstrumentType != Cbi.InstrumentType.Future && 
							(o.AttachedTo as Bars).Instrument.FullName == newBars.Instrument.FullName) || 
							((o.AttachedTo as Bars).Instrument.MasterInstrument.InstrumentType == Cbi.InstrumentType.Future && 
							(o.AttachedTo as Bars).Instrument.MasterInstrument.Name == newBars.Instrument.MasterInstrument.Name))
						{
							bool attachedObsolete = true;
							foreach (Bars bars in BarsArray)
								if (bars == (o.AttachedTo as Bars))
								{ attachedObsolete = false; break; }

							if (attachedObsolete)
								o.AttachedTo = newBars;
						}
					}
					else if (o.AttachedTo == null && o.VisibleOnInstrument == newBars.Instrument.FullName)
						o.AttachedTo = newBars;
				}
		}
		
		/// <summary>
		/// Defines how frequent to update the display
		/// </summary>
		[Category("Window")]
		[Gui.Design.DisplayName("Display update interval (sec)")]
		[Description("Sets the frequency the chart display is updated (a low setting will update more frequently but will be CPU intensive)")]
		public double RefreshSeconds
		{
			get { return chartData.RefreshSeconds; }
			set
			{
				// Intervals of 0.2 seconds or less warn about CPU load unless the user has turned
				// the notice off. If the setting cannot be read, the notice is shown.
				if (value <= 0.2)
				{ 
					bool show = true;
					try { show = (bool)new Deserializer(VeltaLia.Gui.Globals.UIFile, new string[]{"Chart", "ChartRefreshNotification"}, typeof(bool)).Deserialize(); }
					catch { }
					
					if (show)
					{
						ChartRefreshNotification confirm = new ChartRefreshNotification();
						confirm.ShowDialog();
					}
				}
				
				chartData.RefreshSeconds = value;
			}
		}
		
		// relocate bars to the index of another panel. this is typically used to move
		// the positioning of a panel when handling a replace of an existing panel
		internal void RelocateBarsToPanel(Bars bars, int newPanelIdx)
		{
			// if bars already exists in our panels then get that old value
			int oldIdx			= -1;
			// Finds the single panel that currently holds the bars. If the bars are on no panel,
			// nothing is moved.
			for (int idx = 0; idx < Panels.Length; idx++)
			{
				bool found		= false;
				foreach (Bars bars_ in Panels[idx].barsArray)
					if (bars_ == bars)
					{ found = true; break; }

				if (found)
				{ oldIdx = idx; break; }
			}
			
			if (oldIdx == -1)
				return;
			
			// a bars can only be removed from one panel, so we don't have to search more than once in the 'from' panel
			ArrayList l				= new ArrayList();
			foreach (Bars bars_ in Panels[oldIdx].barsArray)
				if (bars_ != bars)
					l.Add(bars_);
			Bars[] newFromBarsArray	= new Bars[l.Count];
			l.CopyTo(newFromBarsArray);

			// add to the 'to' panel
			Bars[] newToBarsArray	= new Bars[Panels[newPanelIdx].barsArray.Length+1];
			Panels[newPanelIdx].barsArray.CopyTo(newToBarsArray, 0);
			newToBarsArray[newToBarsArray.Length-1] = bars;

			// update
			bars.BarsData.Panel		= newPanelIdx;
			Panels[oldIdx].barsArray		= newFromBarsArray;
			Panels[newPanelIdx].barsArray	= newToBarsArray;

			lock (ChartObjects)
				foreach (ChartObject co in ChartObjects)
				{
					// Series containers drawn for these bars follow them to the new panel.
					if (co is ChartSeriesContainer && (co as ChartSeriesContainer).barsArray == bars)
						co.Panel = newPanelIdx;
				}
			
			// if the drawer is on the price panel, update its visible panel
			lock (ChartObjects)
				foreach (ChartObject o in ChartObjects)
				{
					// Drawings made by indicators that draw on the price panel move only when the
					// indicator's primary series, BarsArray[0], is the one being moved.
					if (o.drawnByScript != null && 
						o.drawnByScript is VeltaLia.Indicator.IndicatorBase &&
						(o.drawnByScript as VeltaLia.Indicator.IndicatorBase).DrawOnPricePanel &&
						(o.drawnByScript as VeltaLia.Indicator.IndicatorBase).BarsArray != null &&
						(o.drawnByScript as VeltaLia.Indicator.IndicatorBase).BarsArray.Length > 0 &&
						(o.drawnByScript as VeltaLia.Indicator.IndicatorBase).BarsArray[0] == bars)
						o.Panel	= newPanelIdx;
				}
		}
			
		// when price panels are rearranged, executions need to be moved to the designated panel as well
		internal void RelocateExecutionsToPanels()
		{
			// Each execution takes the panel and scale side of the series it is bound to, and its
			// trade lines take the same scale side.
			lock (ChartObjects)
				foreach (ChartObject o in ChartObjects)
					if (o is ChartExecution && (o as ChartExecution).globalObjectBarSeries != null)
					{
						int panelIdx					= (o as ChartExecution).globalObjectBarSeries.Panel;
						ScaleJustification barScaleJust		= (o as ChartExecution).globalObjectBarSeries.ScaleJustification;
						
						if (o.Panel != panelIdx)
							o.Panel			= panelIdx;
						
						if (o.ScaleJustification != barScaleJust)
							o.ScaleJustification	= barScaleJust;

						foreach (ChartLine tradeLine in (o as ChartExecution).tradeLines)
						{
							if (tradeLine.ScaleJustification != barScaleJust)
								tradeLine.ScaleJustification	= barScaleJust;
						}
					}
		}
		
		// removes the designated instrument from our currently displayed bars
		internal void Remove(Bars barsToRemove, bool removeEmptyPanels)
		{
			// Cached zoom, bar widths and the minimum period were derived from the old set of
			// series, so they are cleared before the series is removed.
			barsMinPeriod				= null;
			
			saveBarWidthArray.Clear();
			zoomSaveList.Clear();
			
			// remove any parallel data of the removed bars
			lock (ChartObjects)
			{
				foreach (VeltaLia.Data.Bars bars in BarsArray)
					if (bars == barsToRemove)
					{
						ArrayList removeList	= new ArrayList();
						foreach (ChartObject chartObject in ChartObjects)
						{
							if (chartObject is ChartExecution && ((ChartExecution) chartObject).Execution.Instrument.IsEqual(barsToRemove.Instrument))
								removeList.Add(chartObject);
							else if (chartObject is ChartSeriesContainer && (chartObject as ChartSeriesContainer).barsArray == barsToRemove)
								removeList.Add(chartObject);
							
							// Other objects keep existing but lose their link to the removed
							// series.
							if (chartObject.globalObjectBarSeries == barsToRemove)
								chartObject.globalObjectBarSeries = null;
						}

						foreach (ChartObject co in removeList)
						{
							// An object is taken out of the drawing order and the object list
							// before it is disposed, so nothing paints a disposed object.
							sortedChartObjectsForDrawing.Remove(co);
							ChartObjects.Remove(co);
							co.Dispose();
						}
						
						// don't break out of the loop, remove all objects from all panels
					}
			}
			
			// remove array
			ArrayList keepBarsArray		= new ArrayList();
			foreach (Bars bars in BarsArray)
				if (bars != barsToRemove)
					keepBarsArray.Add(bars);
			BarsArray					= new Bars[keepBarsArray.Count];
			keepBarsArray.CopyTo(BarsArray);
			
			// remove array from chart panels
			if (removeEmptyPanels)
				foreach (ChartPanel panel in panels)
				{
					keepBarsArray			= new ArrayList();
					foreach (Bars bars in panel.barsArray)
						if (bars != barsToRemove)
							keepBarsArray.Add(bars);
					panel.barsArray			= new Bars[keepBarsArray.Count];
					keepBarsArray.CopyTo(panel.barsArray);
				}
			
			// instruments just changed
			barsArrayInstruments		= null;
			
			commonSession.Reset();
			CalculateBasketTimeSpan();

			ArrayList keepList			= new ArrayList();
			lock (chartObjects)
			{
				foreach (ChartObject chartObject in chartObjects)
					keepList.Add(chartObject);
				chartObjects.Clear();
				foreach (ChartObject chartObject in keepList)
					chartObjects.Add(chartObject);
			}

			// A single equidistant series is positioned by bar index. Otherwise the latest bar end
			// time across all series is used.
			if (BarsArray.Length == 1 && EquidistantBars)
				LastBarPainted			= BarsArray[0].Count - 1;
			else
			{
				// flatten painted bar offset
				DateTime maxTime		= Cbi.Globals.MinDate;
				foreach (VeltaLia.Data.Bars bars in BarsArray) 
					if (bars.Count > 0) 
						 maxTime		= new DateTime(Math.Max(maxTime.Ticks, bars.GetTimeEnd(bars.Count-1).Ticks));
				// MinDate means no series had bars, so the previous painted time is kept.
				if (maxTime != Cbi.Globals.MinDate)
					LastBarTimePainted	= maxTime;
			}
			
			// clear existing bar data info so we don't show stale data
			if (BarsArray.Length == 0)
			{
				lock (chartObjects)
					foreach (ChartObject cos in chartObjects)
						cos.ResetBar();
				candleOutlineColorSeries.Bars	= null;
				barColorSeries.Bars				= null;
				foreach (IndicatorBase indicator in Indicators)
				{
					if (indicator.BackColorSeries != null)
						indicator.BackColorSeries.Bars			= null;
					if (indicator.BackColorAllSeries != null)
						indicator.BackColorAllSeries.Bars		= null;
					if (indicator.BarColorSeries != null)
						indicator.BarColorSeries.Bars			= null;
					if (indicator.CandleOutlineColorSeries != null)
						indicator.CandleOutlineColorSeries.Bars	= null;
				}
				foreach (StrategyBase strategy in Strategies)
				{
					if (strategy.BackColorSeries != null)
						strategy.BackColorSeries.Bars			= null;
					if (strategy.BackColorAllSeries != null)
						strategy.BackColorAllSeries.Bars		= null;
					if (strategy.BarColorSeries != null)
						strategy.BarColorSeries.Bars			= null;
					if (strategy.CandleOutlineColorSeries != null)
						strategy.CandleOutlineColorSeries.Bars	= null;
				}
			}
			
			// Without strategies, executions are loaded from the account, or from no account if
			// the chart trader is off, for the removed instrument.
			if (Strategies.Length == 0)
				LoadExecutionsByAccount(ChartTraderEnabled ? ctrChartTraderControl.Account : null, barsToRemove.Instrument);
			
			// don't go further if we are in dispose
			if (!disposed && barsPanelsToKeep.Count == 0 && pendingBarsToLoad == 0 && BarsArray.Length > 0)
			{	
				// apply indicators / strategies afresh
				ApplyIndicatorsStrategies();
			}
			
			// clean up barsArray itself
			barsToRemove.Bar				-= new BarUpdateEventHandler(OnBar);
			barsToRemove.Dispose();

			ResetIndicatorPanelCache();
			ResetAllPanelsLogScaleCache();
			
			Font = Font;
			if (Enabled)
			{
				InitDataBox();
				Arrange();
			}
		}
	}
}
