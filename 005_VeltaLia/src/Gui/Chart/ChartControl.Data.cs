/*
 * Removes indicators, strategies, bar series, panels, chart objects and executions from a chart,
 * keeping the panel list, indices and axis settings consistent afterwards. The higher-level
 * removers (bars, panels, strategies) end up calling Remove(indicator), which itself may drop
 * empty panels and renumber what remains. Chart objects are read and changed under a lock on
 * chartObjects, and each one removed is also taken out of sortedChartObjectsForDrawing. Most paths
 * finish by resetting the indicator panel cache, recomputing each panel's grid and session-break
 * flags, and calling InitDataBox/Arrange when the control is enabled.
 */
#region Using declarations
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml.Serialization;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui;
using VeltaLia.Gui.Chart;
using VeltaLia;
using VeltaLia.Indicator;
using VeltaLia.Strategy;
#endregion

namespace VeltaLia.Gui.Chart
{
	public partial class ChartControl
	{
		#region Methods

		/// <summary>
		/// Allows user to remove an indicator on the chart
		/// </summary>
		/// <param name="indicator"></param>
		public void Remove(Indicator.IndicatorBase indicator)
		{
			// An indicator not on this chart is ignored and nothing else changes.
			if (Array.IndexOf(Indicators, indicator) < 0)
				return;						

			int deletedIndicatorIdx = -1;

			ArrayList tmpIndicators = new ArrayList();			
			// The scale side is read before Dispose, because it later decides whether that side's
			// Y-axis settings on the panel should be reset.
			ScaleJustification scaleJustfication = indicator.ScaleJustification;
			
			// The chart's indicator array is rebuilt as a new array without this indicator rather
			// than edited in place.
			foreach (Indicator.IndicatorBase tmpIndicator in indicators)
				if (tmpIndicator != indicator)
					tmpIndicators.Add(tmpIndicator);
			
			indicators = new Indicator.IndicatorBase[tmpIndicators.Count];
			tmpIndicators.CopyTo(indicators);
			// A failing Dispose is only logged, so removal still completes.
			try
			{
				indicator.Dispose();
			}
			catch (Exception error)
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs("Error on calling 'Dispose' method for indicator '" + indicator.GetType().Name + "': " + error.Message, LogLevel.Error));
			}
			
			#region remove indicator related chart objects
            // Objects tied to the indicator are only collected here; they are removed near the
            // end, after panels have been renumbered.
            ArrayList indicatorChartObjects = new ArrayList();
            lock(chartObjects)
            {
		      foreach (ChartObject chartObject in chartObjects)
		      {
				if (chartObject is ChartSeriesContainer && ((chartObject as ChartSeriesContainer).indicator == indicator))
					indicatorChartObjects.Add(chartObject);
				//chartObject is a line, etc that was attached to this indicator
				if (chartObject.AttachedTo == indicator)
					indicatorChartObjects.Add(chartObject);
		      }
            }
			#endregion
			
			#region remove panel
			ArrayList tmpIndicatorArray = new ArrayList();
			// The scan stops at the first panel holding the indicator. The list is cleared per
			// panel, so on exit it holds only that panel's other indicators.
			for (int i = 0; i < Panels.Length; i++)
			{
				tmpIndicatorArray.Clear();
				
				foreach(Indicator.IndicatorBase indicatorCached in Panels[i].indicators)
					if (indicatorCached == indicator)
						deletedIndicatorIdx = i;
					else
						tmpIndicatorArray.Add(indicatorCached);

				if (deletedIndicatorIdx >= 0)
					break;
			}
			
			// If no panel holds the indicator, deletedIndicatorIdx stays -1 and the
			// panel-specific steps below are skipped.
			if (deletedIndicatorIdx >= 0)
			{
				Indicator.IndicatorBase[] indicatorArray = new Indicator.IndicatorBase[tmpIndicatorArray.Count];
				tmpIndicatorArray.CopyTo(indicatorArray);
				Panels[deletedIndicatorIdx].indicators = indicatorArray;
				Panels[deletedIndicatorIdx].UpdateHeaders();
			}

			//remove yscale values

			if (deletedIndicatorIdx >= 0 && (Panels[deletedIndicatorIdx].indicators.Length > 0 || Panels[deletedIndicatorIdx].barsArray.Length > 0))
			{
				bool remove = true;
				foreach (Bars bars in Panels[deletedIndicatorIdx].barsArray)
					if (bars.ScaleJustification == scaleJustfication)
					{
						remove = false;
						break;
					}

				if (remove)
				{
					foreach (Indicator.IndicatorBase tmpIndicator in Panels[deletedIndicatorIdx].indicators)
						if (tmpIndicator.ScaleJustification == scaleJustfication)
						{
							remove = false;
							break;
						}
				}

				if (remove)
				{
					if (scaleJustfication == ScaleJustification.Left)
					{
						Panels[deletedIndicatorIdx].PanelData.FixedPanelMaxLeft = 0;
						Panels[deletedIndicatorIdx].PanelData.FixedPanelMinLeft = 0;
						Panels[deletedIndicatorIdx].PanelData.HorizontalGridLinesIntervalLeft = 0;
						Panels[deletedIndicatorIdx].PanelData.YAxisRangeTypeLeft = YAxisRangeType.Automatic;
						Panels[deletedIndicatorIdx].PanelData.YAxisScalingTypeLeft = YAxisScalingType.Linear;

						// The temporary axis values use slot 1 for the left side, 0 for the right
						// side and 2 for overlay.
						Panels[deletedIndicatorIdx].yAxisTmpValues[1] = new YAxisTmpValues();
					}
					else if (scaleJustfication == ScaleJustification.Right)
					{
						Panels[deletedIndicatorIdx].PanelData.FixedPanelMaxRight = 0;
						Panels[deletedIndicatorIdx].PanelData.FixedPanelMinRight = 0;
						Panels[deletedIndicatorIdx].PanelData.HorizontalGridLinesIntervalRight = 0;
						Panels[deletedIndicatorIdx].PanelData.YAxisRangeTypeRight = YAxisRangeType.Automatic;
						Panels[deletedIndicatorIdx].PanelData.YAxisScalingTypeRight = YAxisScalingType.Linear;

						Panels[deletedIndicatorIdx].yAxisTmpValues[0] = new YAxisTmpValues();
					}
					else if (scaleJustfication == ScaleJustification.Overlay)
					{
						Panels[deletedIndicatorIdx].PanelData.FixedPanelMaxOver = 0;
						Panels[deletedIndicatorIdx].PanelData.FixedPanelMinOver = 0;
						Panels[deletedIndicatorIdx].PanelData.YAxisRangeTypeOver = YAxisRangeType.Automatic;
						Panels[deletedIndicatorIdx].PanelData.YAxisScalingTypeOver = YAxisScalingType.Linear;

						Panels[deletedIndicatorIdx].yAxisTmpValues[2] = new YAxisTmpValues();
					}
				}
			}
	
			// This list collects the panels to drop. It holds the emptied panel unless it is in
			// barsPanelsToKeep, plus every other empty, unkept panel except panel 0. A panel
			// listed twice does no harm, because the list is only used for Contains checks.
			ArrayList tmpPanelArray = new ArrayList();

			if (deletedIndicatorIdx >= 0
				&& Panels[deletedIndicatorIdx].indicators.Length == 0
				&& Panels[deletedIndicatorIdx].barsArray.Length == 0
				&& !barsPanelsToKeep.Contains(Panels[deletedIndicatorIdx]))
			{
				tmpPanelArray.Add(Panels[deletedIndicatorIdx]);
			}

			for (int i = Panels.Length - 1; i >= 0; i--)
			{
				if (Panels[i].barsArray.Length == 0
					&& Panels[i].indicators.Length == 0
					&& i != 0
					&& !barsPanelsToKeep.Contains(Panels[i]))
				{
					tmpPanelArray.Add(Panels[i]);
				}
			}

			// The list is reused here to hold the panels that are kept, in their original order.
			tmpIndicatorArray.Clear();
			foreach (ChartPanel panel in Panels)
				if (!tmpPanelArray.Contains(panel))
					tmpIndicatorArray.Add(panel);

			ChartPanel[] panelsToRetain = new ChartPanel[tmpIndicatorArray.Count];
			tmpIndicatorArray.CopyTo(panelsToRetain);
			panels = panelsToRetain;

			// Renumbering only runs when a panel was dropped. With panels 0, 1 and 2, dropping 1
			// makes the old panel 2 into panel 1, and its indicators with a non-negative Panel
			// become 1.
			if (tmpPanelArray.Count > 0)
			{
				for (int i = 0; i < Panels.Length; i++)
				{
					Panels[i].panel = i;
					foreach(Indicator.IndicatorBase panelIndicator in Panels[i].indicators)
					{
						if (panelIndicator.Panel >= 0)
						{
							panelIndicator.Panel = i;
						}
						else
						{
							// Indicators with a negative Panel have no fixed panel, so only their
							// cached input panels are cleared.
							panelIndicator.cacheInputBarsPanel = -1;
							panelIndicator.cacheInputIndicatorPanel = -1;
						}	
					}
				}
	
				lock(chartObjects)
				{
					foreach (ChartObject chartObject in chartObjects)
					{
						// Objects attached to an indicator follow it. If the object's script
						// indicator draws on the price panel, it moves to the panel of that
						// script's first bars series; otherwise it moves to the panel GetPanelIdx
						// now returns for the indicator.
						if ((chartObject.AttachedTo is Indicator.IndicatorBase))
						{
							if (chartObject.drawnByScript != null 
								&& chartObject.drawnByScript is Indicator.IndicatorBase
								&& (chartObject.drawnByScript as Indicator.IndicatorBase).DrawOnPricePanel 
								&& (chartObject.drawnByScript as Indicator.IndicatorBase).BarsArray != null 
								&& (chartObject.drawnByScript as Indicator.IndicatorBase).BarsArray.Length > 0)
							{
								chartObject.Panel = (chartObject.drawnByScript as Indicator.IndicatorBase).BarsArray[0].Panel;
							}
							else
							{
								chartObject.Panel = GetPanelIdx(chartObject.AttachedTo as Indicator.IndicatorBase);
							}
						}
					}
				}
				
				// The panel data entry is removed at the same index as the emptied panel.
				if (deletedIndicatorIdx >= 0)
					chartData.panelData.RemoveAt(deletedIndicatorIdx);
                
				ReadjustPanelHeightRatios(false, null);
				DoSizeChanged();
			}
			#endregion
			
			ResetIndicatorPanelCache();

			// The deferred removal runs now, taking each collected object out of both the drawing
			// order and chartObjects.
			if (indicatorChartObjects.Count > 0)
			{
				foreach (ChartObject indicatorChartObject in indicatorChartObjects)
				{
					sortedChartObjectsForDrawing.Remove(indicatorChartObject);
                    lock(chartObjects)
					{
						chartObjects.Remove(indicatorChartObject);
					}
				}
			}
			
			candleOutlineColorSeries.Reset();
			barColorSeries.Reset();
			
			//reset sessionbreaklines
			foreach (ChartPanel panel in Panels)
			{
				panel.sessionBreakLines = true;
				panel.horizontalGridLines = HorizontalGridLines;
				panel.verticalGridLines = VerticalGridLines;
			}
			
			foreach (Indicator.IndicatorBase indicatorTmp in indicators)
			{
				// The bound check skips indicators whose panel index lies past the current panel
				// count.
				if (GetPanelIdx(indicatorTmp) < Panels.Length && !indicatorTmp.SessionBreakLines)
					Panels[GetPanelIdx(indicatorTmp)].sessionBreakLines = false;
				if (GetPanelIdx(indicatorTmp) < Panels.Length && !indicatorTmp.HorizontalGridLines)
					Panels[GetPanelIdx(indicatorTmp)].horizontalGridLines = false;
				if (GetPanelIdx(indicatorTmp) < Panels.Length && !indicatorTmp.VerticalGridLines)
					Panels[GetPanelIdx(indicatorTmp)].verticalGridLines = false;
			}

			this.doRefreshDrawingOrder = true;	
			
			// Data box and layout are rebuilt only while the control is enabled.
			if (this.Enabled)
			{
				InitDataBox();
				Arrange();
			}
		}

		internal void RemovePanel(int panelIdx)
		{
			// A panel holding the primary series is never removed; the method returns before
			// changing anything.
			int removeBarsPanel;
			for (removeBarsPanel = 0; removeBarsPanel < Panels[panelIdx].barsArray.Length; removeBarsPanel++)
			{
				if (Panels[panelIdx].barsArray[removeBarsPanel].barsData.IsPrimarySeries)
				{
					//don't remove primary series
					return;	
				}
			}
			
			ArrayList tmp = new ArrayList();
			for (int i = 0; i < Panels[panelIdx].barsArray.Length; i++)
				tmp.Add(Panels[panelIdx].barsArray[i]);

			// Indicators whose first bars series lives on this panel go through Remove(indicator).
			// Remove can drop panels and renumber them, which is why later steps check panelIdx
			// against Panels.Length.
			ArrayList barIndicators = new ArrayList();
			foreach(Indicator.IndicatorBase indicatorTmp in Indicators)
			{
				if (tmp.Contains(indicatorTmp.BarsArray[0]))
				{
					barIndicators.Add(indicatorTmp);
				}
			}

			foreach (Indicator.IndicatorBase indicatorTmp in barIndicators)
				Remove(indicatorTmp);

			//remove bars
			foreach(Bars barsTmp in tmp)
				RemoveBarsAndDependendObjects(barsTmp, false);

			ArrayList tmpIndicatorArray = new ArrayList();
			ArrayList indicatorsToDisposeArray = new ArrayList();
			// Any indicators that GetPanelIdx still maps to this panel are split off, dropped from
			// the chart and disposed, with Dispose failures logged.
			foreach (Indicator.IndicatorBase indicatorTmp in indicators)
			{
				if (GetPanelIdx(indicatorTmp) == panelIdx)
					indicatorsToDisposeArray.Add(indicatorTmp);
				else
					tmpIndicatorArray.Add(indicatorTmp);
			}

			Indicator.IndicatorBase[] indicatorsToRetain = new Indicator.IndicatorBase[tmpIndicatorArray.Count];
			tmpIndicatorArray.CopyTo(indicatorsToRetain);
			indicators = indicatorsToRetain;
			
			foreach (Indicator.IndicatorBase indicatorToDispose in indicatorsToDisposeArray)
			{
				try
				{
					indicatorToDispose.Dispose();
				}
				catch (Exception error)
				{
					LogEventArgs.ProcessEventArgs(new LogEventArgs("Error on calling 'Dispose' method for indicator '" + indicatorToDispose.GetType().Name + "': " + error.Message, LogLevel.Error));
				}
			}
			
			if (panelIdx < Panels.Length)
				Panels[panelIdx].indicators = null;

			ArrayList tmpPanelArray = new ArrayList();

			if (panelIdx < Panels.Length)
				tmpPanelArray.Add(Panels[panelIdx]);

			// Other empty panels are dropped too, panel 0 included. The removed panel is skipped
			// because its indicators were just set to null, so reading Length on them would throw.
			for (int i = Panels.Length - 1; i >= 0; i--)
			{
				if (i != panelIdx 
					&& Panels[i].barsArray.Length == 0 
					&& Panels[i].indicators.Length == 0)
				{
					tmpPanelArray.Add(Panels[i]);
				}
			}

			tmpIndicatorArray.Clear();
			foreach (ChartPanel panel in Panels)
				if (!tmpPanelArray.Contains(panel))
					tmpIndicatorArray.Add(panel);
			
			ChartPanel[] panelsToRetain = new ChartPanel[tmpIndicatorArray.Count];
			tmpIndicatorArray.CopyTo(panelsToRetain);
			panels = panelsToRetain;

            ArrayList chartObjectsToAdjustPanel;
            lock(chartObjects)
            {
			chartObjectsToAdjustPanel = new ArrayList();
			
			// Series containers are left alone. Objects on the removed panel are deleted, and
			// objects on higher panels shift down by one: with panelIdx 1, an object on panel 3
			// moves to 2.
			foreach (ChartObject chartObject in chartObjects)
			{
				if (chartObject is ChartSeriesContainer)
					continue;
				if (chartObject.Panel == panelIdx)
					chartObjectsToAdjustPanel.Add(chartObject);	// remove panel from chart objects on the removed panel
				else if (chartObject.Panel > panelIdx)
					chartObject.Panel--;						// adjust panel idx for objects on upper panels
			}
			
			foreach (ChartObject chartObject in chartObjectsToAdjustPanel)
			{
				sortedChartObjectsForDrawing.Remove(chartObject);
                lock(chartObjects)
				{
					chartObjects.Remove(chartObject);
				}
			}
            }
				
			//adjust panel idx for all bars & indicators
			for (int i = 0; i < Panels.Length; i++)
			{
				Panels[i].panel = i;
				foreach(Bars barsTmp in Panels[i].barsArray)
					if (barsTmp.Panel != i)
						barsTmp.BarsData.Panel = i;
				foreach(Indicator.IndicatorBase indicatorTmp in Panels[i].indicators)
					if (indicatorTmp.Panel >= 0)
						indicatorTmp.Panel = i;
			}				
			
			// Cached input panels are cleared for indicators with a fixed panel or whose input is
			// another indicator.
			foreach (Indicator.IndicatorBase indi in Indicators)
			{
				if (indi.Panel >= 0 || (indi.Input as DataSeriesHelper).DataSeries is Indicator.IndicatorBase)
					indi.cacheInputIndicatorPanel = -1;
			}
			
			ResetIndicatorPanelCache();	
			
			// The selection and context-menu panel are reset, since the old panel indices may no
			// longer exist.
			selectedObject = null;
			contextMenuOnPanelIdx = 0;
			
			// The panel data entry is removed only if the index is still in range.
			if (panelIdx < chartData.panelData.Count)
				chartData.panelData.RemoveAt(panelIdx);
			
			ReadjustPanelHeightRatios(false, null);			
			DoSizeChanged();		

			candleOutlineColorSeries.Reset();
			barColorSeries.Reset();
			
			//reset sessionbreaklines
			foreach(ChartPanel panel in Panels)
			{
				panel.sessionBreakLines = true;
				panel.horizontalGridLines = HorizontalGridLines;
				panel.verticalGridLines = VerticalGridLines;
			}
			
			foreach (Indicator.IndicatorBase indicatorTmp in indicators)
			{
				if (GetPanelIdx(indicatorTmp) < Panels.Length && !indicatorTmp.SessionBreakLines)
					Panels[GetPanelIdx(indicatorTmp)].sessionBreakLines = false;
				if (GetPanelIdx(indicatorTmp) < Panels.Length && !indicatorTmp.HorizontalGridLines)
					Panels[GetPanelIdx(indicatorTmp)].horizontalGridLines = false;
				if (GetPanelIdx(indicatorTmp) < Panels.Length && !indicatorTmp.VerticalGridLines)
					Panels[GetPanelIdx(indicatorTmp)].verticalGridLines = false;
			}

			if (this.Enabled)
			{
				InitDataBox();
				Arrange();	
			}
		}

		internal void RemoveUnusedGlobalChartObjects()
		{
			// This collects the distinct instruments of this chart that have global chart objects.
			ArrayList instrumentsToRetain = new ArrayList();
			foreach (Bars bars in BarsArray)
				if (globalChartObjects.ContainsKey(bars.Instrument.FullName) && !instrumentsToRetain.Contains(bars.Instrument.FullName))
					instrumentsToRetain.Add(bars.Instrument.FullName);

			foreach (string instrumentFullName in instrumentsToRetain)
			{
				bool retain = false;
				// An instrument is kept if any other chart form in the current workspace shows it.
				// Otherwise its global objects are disposed and its entry removed. For example, if
				// this chart and a second chart both show an instrument, nothing is removed for
				// it.
				foreach (Component component in WorkspaceOptions.GetComponentsInCurrentWorkspace())
					if (component is ChartForm)
					{
						ChartControl tmp = (component as ChartForm).ChartControl;
						if (tmp != this)
						{
							foreach (Bars bars in tmp.BarsArray)
								if (bars.Instrument.FullName == instrumentFullName)
								{
									retain = true;
									break;
								}
							if (retain)
								break;
						}
					}

				if (!retain)
				{
					foreach (ChartObject globalChartObject in GetGlobalChartObjects(instrumentFullName))
						globalChartObject.Dispose();
					globalChartObjects.Remove(instrumentFullName);
				}
			}
		}
		
		/// <summary>
		/// Accepts strategy to remove
		/// </summary>
		/// <param name="strategyTemplate"></param>
		/// <returns></returns>
		public bool Remove(VeltaLia.Strategy.StrategyBase strategyTemplate)
		{
			VeltaLia.Strategy.StrategyBase strategy = null;
			// The strategy is matched by Id rather than by reference, so a different instance with
			// the same Id finds the loaded one. If none matches, false is returned and nothing
			// changes.
			foreach (VeltaLia.Strategy.StrategyBase tmpStrategy in Strategies)
			{
				if (tmpStrategy.Id == strategyTemplate.Id)
				{
					strategy = tmpStrategy;
					break;
				}
			}
			
			if (strategy == null)
				return false;

			ArrayList tmpArray = new ArrayList();
			foreach (VeltaLia.Strategy.StrategyBase tmpStrategy in Strategies)
				if (tmpStrategy != strategy)
					tmpArray.Add(tmpStrategy);

			VeltaLia.Strategy.StrategyBase[] tmpStrategies= new VeltaLia.Strategy.StrategyBase[tmpArray.Count];
			tmpArray.CopyTo(tmpStrategies);
			Strategies = tmpStrategies;

			ArrayList executionsToRemove = new ArrayList();
			// Executions are gathered from both the linked chain starting at allExecutions and the
			// Executions collection. Chart execution objects for any of them are then removed from
			// both lists and disposed.
			for (Execution execution = strategy.allExecutions; execution != null; execution = execution._nextExecution)
				executionsToRemove.Add(execution);
			foreach (Execution execution in strategy.Executions)
				executionsToRemove.Add(execution);

			ArrayList chartExecutionsToRemove = new ArrayList();
            lock(ChartObjects)
            {
			foreach (ChartObject chartObject in ChartObjects)
				if (chartObject is ChartExecution && executionsToRemove.Contains(((ChartExecution)chartObject).Execution))
					chartExecutionsToRemove.Add(chartObject);
            }
            
            lock(ChartObjects)
            {
			foreach (ChartObject chartExecution in chartExecutionsToRemove)
			{						
				sortedChartObjectsForDrawing.Remove(chartExecution);
				ChartObjects.Remove(chartExecution);
				chartExecution.Dispose();
			}
            }
			
			// The strategy is terminated before its indicators are removed from the chart.
			strategy.EnsureLifeTimeStatus(LifeTimeStatus.Terminated);

			foreach (Indicator.IndicatorBase indicator in strategy.Indicators)
				Remove(indicator);
			
			saveYAxisOffsetLeft = saveYAxisOffsetRight = 0;
			
			strategy.Running = false;
			
			foreach (ChartPanel panel in Panels)
				panel.UpdateHeaders();

			// Once no strategies remain, account executions are reloaded for each distinct
			// instrument on the chart. The chart trader's account is used when chart trading is
			// enabled, otherwise null.
			if (Strategies.Length == 0)
			{
				ArrayList instruments = new ArrayList();
				
				foreach (Bars bars in BarsArray)
				{
					if (!instruments.Contains(bars.Instrument))
						instruments.Add(bars.Instrument);
				}
				
				foreach (Instrument instr in instruments)
					LoadExecutionsByAccount(this.ChartTraderEnabled ? ctrChartTraderControl.Account : null, instr);					
			}
			
			if (this.Enabled)
				Arrange();
			
			strategyPerformanceMenuItem.Enabled = Strategies.Length > 0;
			
			// The chart trader is marked supported again only when the chart has no strategies
			// left.
			if (Strategies.Length == 0 )
				ChartTraderSupported = true;
			
			// The unloaded notification is raised before the strategy is disposed.
			if (VeltaLia.Strategy.StrategyBase.statusChanged != null)
				VeltaLia.Strategy.StrategyBase.statusChanged(this, new VeltaLia.Strategy.StatusChangedEventArgs(strategy, StatusChange.Unloaded));
	
			try
			{
				strategy.Dispose();
			}
			catch (Exception error)
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs("Error on calling 'Dispose' method for strategy '" + strategy.GetType().Name + "': " + error.Message, LogLevel.Error, LogCategory.Strategy));
			}			
			ResetIndicatorPanelCache();
			doRefreshDrawingOrder = true;
			return true;
		}
		
		private void RemoveAndHandleDependendObjects(Indicator.IndicatorBase indicator)
		{
			// If an indicator on the same panel has no fixed panel and takes as input an indicator
			// whose ToString equals this one's, the removed indicator's Panel is set to this panel
			// index before removal.
			int panelIdx = GetPanelIdx(indicator);
			foreach (Indicator.IndicatorBase indicatorTmp in Panels[panelIdx].indicators)
				if (indicatorTmp.Panel < 0)
					if ((indicatorTmp.Input as DataSeriesHelper).DataSeries is Indicator.IndicatorBase)
						if (((indicatorTmp.Input as DataSeriesHelper).DataSeries as Indicator.IndicatorBase).ToString() == indicator.ToString())
							indicator.Panel = panelIdx;
				
			this.Remove(indicator);
			saveYAxisOffsetLeft = saveYAxisOffsetRight = 0;

			ReindexBarsPanels();
			
			ResetIndicatorPanelCache();
			
			// After removal and reindexing, objects attached to bars are moved to their bars'
			// current panel. Global objects, Y buffers and execution placement are then refreshed.
			lock(chartObjects)
			{
				foreach (ChartObject chartObject in chartObjects)
					if (chartObject.AttachedTo is Bars)
						chartObject.Panel = (chartObject.AttachedTo as Bars).Panel;
			}
			AddGlobalChartObjects();
			ResetAllPanelsYBuffer();
			RelocateExecutionsToPanels();
		}

		internal void RemoveBarsAndDependendObjects(Bars barsToRemove, bool removeEmptyPanels)
		{
			#region remove indicators
			// This list collects chart objects attached to the bars; they are removed under the
			// lock.
			ArrayList indicatorsToRemove = new ArrayList();
			lock (chartObjects)
			{
			foreach (ChartObject chartObject in chartObjects)
				if (chartObject.AttachedTo == barsToRemove)
					indicatorsToRemove.Add(chartObject);
			
			foreach (ChartObject indicatorToRemove in indicatorsToRemove)
			{
				sortedChartObjectsForDrawing.Remove(indicatorToRemove);
				chartObjects.Remove(indicatorToRemove);
			}
			}
			indicatorsToRemove.Clear();
			
			ArrayList strategiesToRemove = new ArrayList();
			// Strategies are matched to the bars by display text, set terminal, and then removed.
			foreach (VeltaLia.Strategy.StrategyBase strategy in Strategies)
				if (strategy.BarsDisplayText == barsToRemove.DisplayText)
					strategiesToRemove.Add(strategy);

			foreach (VeltaLia.Strategy.StrategyBase tmpStrategy in strategiesToRemove)
			{
				tmpStrategy.SetTerminal();
				Remove(tmpStrategy);
			}
			#endregion
			
			ArrayList tmpIndicatorArray = new ArrayList();
			// Indicators whose first bars series is the removed one are removed, and the saved
			// Y-axis offsets are cleared if any were.
			foreach (Indicator.IndicatorBase indicatorTmp in Indicators)
				if (indicatorTmp.BarsArray[0] == barsToRemove)
					tmpIndicatorArray.Add(indicatorTmp);

			foreach (Indicator.IndicatorBase indicatorTmp in tmpIndicatorArray)
				Remove(indicatorTmp);
			
			if (tmpIndicatorArray.Count > 0)
				saveYAxisOffsetLeft = saveYAxisOffsetRight = 0;
			
			int barIdx = Array.IndexOf(BarsArray, barsToRemove);
			// Bar series indices above the removed one shift down. Removing series 1 makes an
			// indicator's index 2 into 1.
			if (barIdx != -1)
				foreach (Indicator.IndicatorBase indicatorTmp in Indicators)
					if (indicatorTmp.chartBarsSeriesIdx > barIdx)
						indicatorTmp.chartBarsSeriesIdx--;
			// The equidistant setting is captured first. If it changes after removal, the last
			// painted bar is found again on the first remaining series from the last painted time.
			bool barsPainted = EquidistantBars;
						
			DateTime lastTime = LastBarTimePainted;
			Remove(barsToRemove, removeEmptyPanels);
			if (BarsArray.Length > 0)
			{
				if (EquidistantBars != barsPainted)
					LastBarPainted = BarsArray[0].GetBar(lastTime);
			}
				
			// After sorting, each series gets its position in the array.
			SortBarsArray();			
			for (int i = 0; i < BarsArray.Length; i++)
				BarsArray[i].BarsData.barSeriesPosition = i;
			
			if (removeEmptyPanels)
				RemoveEmptyPanels();

			ResetAllPanelsYBuffer();

			ReindexBarsPanels();
			NetTimePainted = TimeSpan.Zero;
		}


		internal void RemoveDrawingObjectsAfterBar(int barIdx)
		{
			bool barDrawn = false;

			ArrayList chartObjectsToRemove = new ArrayList();
			lock(chartObjects)
			{
				foreach (ChartObject chartObject in chartObjects)
				{
					if (chartObject is ChartSeriesContainer)
						continue;
					// An object is removed if it was created after barIdx, or if it has no
					// creation bar (-1) and reaches past barIdx. With barIdx 100, an object
					// created on 101 goes, and so does one with -1 spanning to bar 105.
					if (chartObject.CreatedOnBar > barIdx || (chartObject.CreatedOnBar == -1 && chartObject.GetMaxBar() > barIdx))
						chartObjectsToRemove.Add(chartObject);
				}
			}
			
			foreach (ChartObject chartObject in chartObjectsToRemove)
			{
				sortedChartObjectsForDrawing.Remove(chartObject);
                lock(chartObjects)
				{
					chartObjects.Remove(chartObject);
				}

				if (!barDrawn) 
					barDrawn = true;
			}
			
			// Layout is rearranged only when at least one object was removed.
			if (barDrawn) Arrange();
		}

		internal void RemoveDrawingObjectsAfterTime(DateTime time)
		{
			bool isDataDrawn = false;

			ArrayList chartObjectsToRemove = new ArrayList();
			lock(chartObjects)
			{
				foreach(ChartObject chartObject in chartObjects)
				{
					if (chartObject is ChartSeriesContainer)
						continue;
					// Globals.MinDate is treated as "no creation time", in which case the object's
					// latest time decides whether it is removed.
					if(chartObject.CreatedOnTime > time
						|| (chartObject.CreatedOnTime == Globals.MinDate
							&& chartObject.GetMaxTime() > time))
					{
						chartObjectsToRemove.Add(chartObject);
					}
				}
			}

            lock(ChartObjects)
			{
				foreach(ChartObject chartObject in chartObjectsToRemove)
				{
					sortedChartObjectsForDrawing.Remove(chartObject);
					ChartObjects.Remove(chartObject);
					if(!isDataDrawn) isDataDrawn = true;
				}
			}

			if(isDataDrawn) Arrange();
		}
		
		internal int RemoveEmptyPanels()
		{
			ArrayList panelIdxsToRemove = new ArrayList();

			// Only the highest-indexed empty panel is passed to RemovePanel, which also drops the
			// other empty panels. The return value is the number found empty before any removal.
			for (int i = 0; i < Panels.Length; i++)
				if (Panels[i].indicators.Length == 0 && Panels[i].barsArray.Length == 0)
					panelIdxsToRemove.Add(i);
					
			int removedPanels = panelIdxsToRemove.Count;
					
			if (panelIdxsToRemove.Count > 0)
				RemovePanel((int)panelIdxsToRemove[panelIdxsToRemove.Count-1]);
   
			return removedPanels;
		}
		
		private void RemoveExecutionsByAccount(VeltaLia.Cbi.Account newAccount)
		{
			// remove current chart executions
            ArrayList chartExecutionsToRemove;
            lock(ChartObjects)
            {
                chartExecutionsToRemove = new ArrayList();
                foreach (ChartObject chartObject in ChartObjects)
                {
                    if (chartObject is ChartExecution)
                    {
                        // A null account removes every chart execution; otherwise only executions
                        // whose account Id matches are removed. Removed executions are disposed.
                        if (newAccount == null || ((ChartExecution)chartObject).Execution.Account.Id == newAccount.Id)
                            chartExecutionsToRemove.Add(chartObject);
                    }
                }
                
                foreach (ChartObject chartExecution in chartExecutionsToRemove)
                {
                    sortedChartObjectsForDrawing.Remove(chartExecution);
                    chartObjects.Remove(chartExecution);
                    chartExecution.Dispose();
                }
            }
		}

		private void RemoveIndicatorStrategyOrObject()
		{
			DialogResult result;

			// Objects drawn by a script that disallows removal cannot be deleted on their own.
			// After a Yes, the whole indicator or strategy is removed; either way the method
			// returns.
			if (selectedObject.drawnByScript is VeltaLia.Indicator.IndicatorBase && !(selectedObject.drawnByScript as VeltaLia.Indicator.IndicatorBase).AllowRemovalOfDrawObjects)
			{
				result = MessageBox.Show(createdByNSErrorMsg, "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
				if (result == DialogResult.Yes)
					RemoveAndHandleDependendObjects(selectedObject.drawnByScript as VeltaLia.Indicator.IndicatorBase);
				return;
			}
			else if (selectedObject.drawnByScript is VeltaLia.Strategy.StrategyBase && !(selectedObject.drawnByScript as VeltaLia.Strategy.StrategyBase).AllowRemovalOfDrawObjects)
			{
				result = MessageBox.Show(createdByNSErrorMsg, "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
				if (result == DialogResult.Yes)
					Remove(selectedObject.drawnByScript as VeltaLia.Strategy.StrategyBase);
				return;
			}

			// An object held globally for the instrument is detached from it first.
			if (IsChartObjectOnInstrument(selectedObject))
				DetachChartObjectFromInstrument(selectedObject);

			// When the drawing script allows removal, the script removes the object. Otherwise the
			// chart removes it directly, disposes it and clears the selection.
			if (selectedObject.drawnByScript is VeltaLia.Indicator.IndicatorBase
				&& (selectedObject.drawnByScript as VeltaLia.Indicator.IndicatorBase).AllowRemovalOfDrawObjects)
				(selectedObject.drawnByScript as VeltaLia.Indicator.IndicatorBase).RemoveDrawObject(selectedObject);
			else if (selectedObject.drawnByScript is VeltaLia.Strategy.StrategyBase
				&& (selectedObject.drawnByScript as VeltaLia.Strategy.StrategyBase).AllowRemovalOfDrawObjects)
				(selectedObject.drawnByScript as VeltaLia.Strategy.StrategyBase).RemoveDrawObject(selectedObject);
			else
			{
				sortedChartObjectsForDrawing.Remove(selectedObject);
                lock(chartObjects)
				{
					chartObjects.Remove(selectedObject);
				}
				selectedObject.Dispose();
				selectedObject = null;
			}
		}
		#endregion
	}
}
