#region Using declarations
using System;
using System.IO.Compression;
using System.Collections;
using System.Xml.Serialization;
using System.Windows.Forms;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui;
using VeltaLia.Gui.Chart;
using Infragistics.Win;
using ICSharpCode.SharpZipLib.Zip;
using VeltaLia.Indicator;
#endregion

namespace VeltaLia.Gui.Chart
{
    public partial class ChartControl : UserControl, ICloneable, IChartData, IHotKeyProcessor
    {
		internal	void						RecalculateLastBarPainted()
		{
				if(IsAllBarSeriesEmpty()) return;
				if(stayRight)
				{
					GetBarsArrayBarsCount();
					// Count is compared with the value saved on the previous call, so
					// LastBarPainted only moves when the bar count actually changes. Under replay
					// a shrinking count also pulls the view back to the last bar.
					if(EquidistantBars && BarsArray[0].Count > 0 && BarsArray[0].Count != saveBarsCount)	
					{
						if(BarsArray[0].Count > LastBarPainted)
							LastBarPainted = BarsArray[0].Count - 1;
						else if(Globals.ReplayConnection != null && BarsArray[0].Count < saveBarsCount)
							LastBarPainted = BarsArray[0].Count - 1;
					}
					else if(!EquidistantBars && commonSession.BarsMaxTime != Globals.MinDate && commonSession.BarsMaxTime != saveBarsMaxTime)
					{
						if(commonSession.BarsMaxTime > LastBarTimePainted)
							LastBarTimePainted = commonSession.BarsMaxTime;
						else if(Globals.ReplayConnection != null && commonSession.BarsMaxTime < saveBarsMaxTime)
							LastBarTimePainted = commonSession.BarsMaxTime;
					}
				}
				// The saved count or max time is refreshed on every call, even when stayRight is
				// off, so turning stayRight on later compares against current data.
				if(EquidistantBars && BarsArray.Length > 0)
					 saveBarsCount = BarsArray[0].Count;
				else if(!EquidistantBars && commonSession.BarsMaxTime != Globals.MinDate)
					 saveBarsMaxTime = commonSession.BarsMaxTime;
				// needed for stay right, that if a new bar arrives whilst max availability loading still underway then the LastBarTimePainted doesn't get stuck at the saved value
				if(Globals.ReplayConnection != null) saveBarsMaxTime = commonSession.BarsMaxTime;
        }
				
		private		void						RecalculateTimePainted()
		{
				// NetTimePainted is only recomputed after it has been reset to zero, for example
				// by ReplaceBarsInMainThread. Otherwise the cached net span is reused and only the
				// gross TimePainted is rebuilt.
				if (NetTimePainted == TimeSpan.Zero) 
				{
					// calculate the horizon of the time painted by getting the latest first bar time on each bars series contributing to the painted bars
					DateTime barsMinTimeMin = Globals.MinDate;		// use MinDate as start of time 'axis' for maximum process
					int barsCountMax = 0;
					foreach(Bars bars in BarsArray)
					{
						// if there are at least 2 bars, and hence changeable timestamps
						if(bars.Count > 1)
						{
							barsCountMax = Math.Max(barsCountMax, bars.Count);
							// The first painted bar index is the bar at LastBarTimePainted minus
							// BarsPainted - 1, clamped at 0. For example, index 50 with
							// BarsPainted 20 gives index 31.
							DateTime firstTimeAvailable = bars.GetTimeEnd(Math.Max(0, bars.GetBarIdxByTime(this, LastBarTimePainted) - (BarsPainted - 1)));
							if(firstTimeAvailable > barsMinTimeMin)
								barsMinTimeMin = firstTimeAvailable;
						}
					}
					
					// With exactly two bars per series, only the first and last historical bars
					// are kept, so the min-to-max span is one bar's width and is multiplied by
					// BarsPainted - 1. For example, a 60 second span with BarsPainted 100 gives
					// 5940 seconds.
					if(barsCountMax == 2)	// BarsCount = 2 special case as only exactly first and last historical bars are retained
						// simple case of just the min and max bars being loaded, so duration of loaded timespan is net time
						NetTimePainted = new TimeSpan(0, 0, (int)((commonSession.BarsMaxTime - commonSession.BarsMinTime).TotalSeconds * (BarsPainted - 1)));
					else if(barsMinTimeMin != Globals.MinDate && LastBarTimePainted != Globals.MinDate && barsMinTimeMin < LastBarTimePainted)
						// finding net time timespan from the gross timespan between start of series data and LastBarTimePainted
						NetTimePainted = commonSession.GetNetTimeDiff(barsMinTimeMin, LastBarTimePainted.Subtract(barsMinTimeMin));
				}
					
				// The horizon of time painted is lastBarTimePainted minus gross time between that and NetTimePainted, thx to session template schedule that allows non net time to be factored into net time between timestamps
				DateTime firstTimeInFrame = LastBarTimePainted.Add(commonSession.GetGrossTimeDiff(LastBarTimePainted, -NetTimePainted));
				// search for session permitted time from that min time point to the actual first time painted, giving gross time difference
				TimePainted = LastBarTimePainted.Subtract(firstTimeInFrame);
		}
		
		internal	void						ReindexBarsPanels()
		{
				foreach(Bars bars in BarsArray)
					bars.barsData.Panel = GetPanelIdx(bars);			
		}
		
		private		void						ResetEditModeAlways()
		{
				selectedObject = null;
				selectedSeries = null;
				editMode = DrawType.Normal;
				ChartCursor	= chartCursorBeforeEdit;
				pnlChart.Cursor = currentCursor = cursorBeforeEdit;
		}
		
		private		void						ResetEditModeSwitchable()
		{
				selectedObject = null;
				selectedSeries = null;
				// With StayInDrawMode set, the drawing tool and cursor stay active and only the
				// selection is cleared.
				if(!StayInDrawMode)
				{
					editMode = DrawType.Normal;
					ChartCursor	= chartCursorBeforeEdit;
					pnlChart.Cursor = currentCursor = cursorBeforeEdit;
				}
		}
		
		internal	void						ResetEmptyScaleToAutomatic(int oldPanelIdx, ScaleJustification oldScaleJustification, ScaleJustification newScaleJustification)
		{
				if(oldPanelIdx >= Panels.Length) return;
				ChartPanel panel = Panels[oldPanelIdx];

				// A scale side is reset only when the series leaves it and no other series on the
				// panel still uses that side.
				if(oldScaleJustification == ScaleJustification.Left && newScaleJustification != ScaleJustification.Left && !panel.HasLeftYAxis)
				{
					panel.PanelData.FixedPanelMaxLeft = 0;
					panel.PanelData.FixedPanelMinLeft = 0;
					panel.PanelData.HorizontalGridLinesIntervalLeft = 0;
					panel.PanelData.YAxisRangeTypeLeft = YAxisRangeType.Automatic;
					panel.PanelData.YAxisScalingTypeLeft = YAxisScalingType.Linear;		// must reset down to linear to allow axis scale to hide
					// New temporary values drop any cached zoom or range for the emptied side.
					panel.yAxisTmpValues[(int)ScaleJustification.Left] = new YAxisTmpValues();
				}
				else if(oldScaleJustification == ScaleJustification.Right && newScaleJustification != ScaleJustification.Right && !panel.HasRightYAxis)
				{
					panel.PanelData.FixedPanelMaxRight = 0;
					panel.PanelData.FixedPanelMinRight = 0;
					panel.PanelData.HorizontalGridLinesIntervalRight = 0;
					panel.PanelData.YAxisRangeTypeRight = YAxisRangeType.Automatic;
					panel.PanelData.YAxisScalingTypeRight = YAxisScalingType.Linear;	// must reset down to linear to allow axis scale to hide
					panel.yAxisTmpValues[(int)ScaleJustification.Right] = new YAxisTmpValues();
				}
				else if(oldScaleJustification == ScaleJustification.Overlay && newScaleJustification != ScaleJustification.Overlay && !panel.HasOverlayScale)
				{
					panel.PanelData.FixedPanelMaxOver = 0;
					panel.PanelData.FixedPanelMinOver = 0;
					panel.PanelData.YAxisRangeTypeOver = YAxisRangeType.Automatic;
					panel.PanelData.YAxisScalingTypeOver = YAxisScalingType.Linear;	// must reset down to linear to allow axis scale to hide
					panel.yAxisTmpValues[(int)ScaleJustification.Overlay] = new YAxisTmpValues();
				}
		}
		
		internal	void						ResetIndicatorPanelCache()
		{
				foreach(IndicatorBase indicator in Indicators)
				{
					// -1 marks the cached panel index as unknown so it is looked up again.
					indicator.cacheInputBarsPanel		= -1;
					indicator.cacheInputIndicatorPanel	= -1;
				}
		}
		
		internal	void						ReplaceBarsInMainThread(object oldBarsObj, object newBarsObj, object newBarsDataObj)
		{
				if (disposed) return;
				Bars oldBars = (Bars)oldBarsObj;
				Bars newBars = (Bars)newBarsObj;
				ArrayList chartObjectsKeep = new ArrayList(); 

				// The control is disabled while bars are swapped, and the finally block re-enables
				// it even if the removal or the add throws.
				Enabled = false;
				try
				{
					if (oldBars != null)
					{
						// The old panel is kept during the swap so removing the old bars does not
						// drop the panel before the new bars are added. It is cleared again once
						// the add has finished.
						barsPanelsToKeep.Add(Panels[oldBars.Panel]);		// keep these at the end
						if (BarsArray.Length > 0)
						{
							// Drawings follow the new series only when the master instrument is
							// unchanged. Their prices would be meaningless on a different
							// instrument.
							foreach(ChartObject co in ChartObjects)
								if(co.AttachedTo == oldBars && newBars.Instrument.MasterInstrument == oldBars.Instrument.MasterInstrument)
									chartObjectsKeep.Add(co);
						}

                        UpdateChartObjectsLastSeen(oldBars);

						// The primary-series flag is copied before the old bars are removed, so
						// the new bars take over that role.
						newBars.barsData.IsPrimarySeries = oldBars.barsData.IsPrimarySeries;
						Bars tempBars = null;
						foreach (Bars bars in BarsArray)
						{
							// The old series is matched by barSeriesPosition rather than by
							// reference, which finds the entry currently held in BarsArray.
							if (bars.BarsData.barSeriesPosition == oldBars.BarsData.barSeriesPosition)
							{
								tempBars = bars;
								break;
							}
						}

						if (tempBars != null)
							Remove(tempBars, true);
					
						ChangeBarsPeriodInstrument(oldBars, newBars.Period, newBars.Instrument);
					}
					AddBarsInMainThread(newBars);
				}
				finally
				{
						Enabled = true;
				}
				// Drawings are reattached only after the new bars are added, so they point at a
				// series the chart holds.
				foreach(ChartObject co in chartObjectsKeep)
					co.AttachedTo = newBars;

				barsPanelsToKeep.Clear();
				// Zeroing NetTimePainted forces RecalculateTimePainted to rebuild the net span for
				// the new data.
				NetTimePainted = TimeSpan.Zero;
				// Empty panels are only pruned once every pending series has loaded, so panels
				// waiting for data are not removed.
				if(pendingBarsToLoad == 0)
				{
					int removedPanels = RemoveEmptyPanels();
					// Removing panels shifts panel indices, so each bars series must be given its
					// panel index again.
					if(removedPanels > 0)
						ReindexBarsPanels();
					Arrange();
				}
				// Not moved into above bracket because just because pendingBarsToLoad > 0 doesn't mean that we're not the instrument switched to, etc
				if(newBars.barsData.IsPrimarySeries && instrumentUISwitchedTo != null && newBars.Instrument.IsEqual(instrumentUISwitchedTo))
					NotifyInstrumentSelectedEventHandler(newBars.Instrument);
		}
		
		internal	void						ResetAllPanelsLogScaleCache()
		{
				foreach(ChartPanel panel in Panels)
				{
					// double.MinValue marks the log-scale cache as unset, so the next lookup
					// recomputes it.
					panel.cacheGetValByYLogMin		= double.MinValue;
					panel.cacheGetValByYLogMax		= double.MinValue;
				}
		}
		
		internal	void						ResetAllPanelsScalingToAutomatic()		
		{
				foreach(ChartPanel panel in Panels)
				{
					// The loop index maps 0 to Right, 1 to Left and 2 to Overlay, so each side is
					// checked once per panel.
					for(int i=0; i<3; i++)
					{
						ScaleJustification scaleJ;
						switch (i) {
							case 0: scaleJ = ScaleJustification.Right; break;
							case 1: scaleJ = ScaleJustification.Left; break;
							default: scaleJ = ScaleJustification.Overlay; break;
						}
						foreach(Bars bars in panel.barsArray)
							if(bars.ScaleJustification == scaleJ)
								if(scaleJ == ScaleJustification.Right && panel.PanelData.YAxisRangeTypeRight == YAxisRangeType.Fixed)
								{
									panel.PanelData.YAxisRangeTypeRight = YAxisRangeType.Automatic;
									// Resetting yZoom to 1 stops a leftover zoom from distorting
									// the new automatic range.
									panel.yAxisTmpValues[(int)scaleJ].yZoom = 1;
								}
								else if(scaleJ == ScaleJustification.Overlay && panel.PanelData.YAxisRangeTypeOver  == YAxisRangeType.Fixed)
								{
									panel.PanelData.YAxisRangeTypeOver = YAxisRangeType.Automatic;
									panel.yAxisTmpValues[(int)scaleJ].yZoom = 1;
								}
								else if(scaleJ == ScaleJustification.Left && panel.PanelData.YAxisRangeTypeLeft == YAxisRangeType.Fixed)
								{
									panel.PanelData.YAxisRangeTypeLeft = YAxisRangeType.Automatic;
									panel.yAxisTmpValues[(int)scaleJ].yZoom = 1;
								}
					}
				}
		}
		
		internal	void						ResetAllPanelsYBuffer()
		{
				foreach(ChartPanel panel in Panels)
				{
					for(int i=0; i<3; i++)
					{
						// Zeroing the saved values makes the next y-axis buffer check treat every
						// panel as changed.
						panel.yAxisTmpValues[i].saveBarsCountBuf		= 0;
						panel.yAxisTmpValues[i].saveBarsPainted		= 0;
						panel.yAxisTmpValues[i].saveTimePainted		= TimeSpan.Zero;
						panel.yAxisTmpValues[i].saveLastBarPainted		= 0;
						panel.yAxisTmpValues[i].saveLastBarTimePainted	= Globals.MinDate;
					}
				}
		}
    }
}
