/*
 * Paints the chart and handles the chart's other UI events. OnPaint blocks re-entry, then repeats
 * a layout pass until the number of painted bars settles. It rebuilds the x-axis labels only when
 * the visible range, bar spacing or canvas width changed, draws the chart, and clears the cached
 * cursor, zoom and order overlay images so they are rebuilt. It then syncs the scrollbar and the
 * chart-style menu with the result. The remaining handlers paste chart objects from the clipboard,
 * print a bitmap of the chart, throttle real-time repaints, scroll, submit orders at the mouse
 * price and refresh the data box, while the properties forward to chartData.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Windows.Forms;
using System.Xml.Serialization;
using Infragistics.Win.UltraWinGrid.ExcelExport;
using Infragistics.Win.UltraWinEditors;
using Infragistics.Win;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui;
using VeltaLia.Gui.Chart;
using VeltaLia.Gui.Grid;
using VeltaLia.Indicator;

// This file holds various Chart related events

namespace VeltaLia.Gui.Chart
{
	public partial class ChartControl : UserControl, ICloneable, IChartData, IHotKeyProcessor
	{

		#region Methods

		/// <summary>
		/// Full paint pipeline; the order matters because bar indexes, margins, sessions and labels
		/// each depend on values set by the step before.
		/// </summary>
		private void OnPaint(object sender, PaintEventArgs e)
		{
			// The isInOnPaint flag plus the lock keeps a nested paint from running the pipeline
			// twice, and the finally block always clears the flag, even when painting is skipped
			// or throws.
			if (isInOnPaint)
				return;

			try
			{
			isInOnPaint = true;
			lock (inOnPaintLock)
			{
				// A chart that expects bar series but has none loaded yet shows the loading
				// message instead of an empty canvas.
				if (BarsArray.Length == 0 && !noBarSeriesOnChart)
					displayLoadingMessage = true;

				// While a splitter is dragged or the control is disabled, nothing is painted at
				// all.
				if (!inSplitterMove && Enabled)
				{
					if (IsAllBarSeriesEmpty())
					{
						LastBarPainted = -1;
						LastBarTimePainted = VeltaLia.Cbi.Globals.MinDate;
					}

					if (BarsArray.Length > 0)
						maxPaintBarWidth = -1;
	
					// An updatingIndicators value of -1 re-enables every indicator once, and
					// setting it to 1 stops this from repeating on later paints.
					if (updatingIndicators == -1)
					{
						foreach (IndicatorBase indicator in Indicators)
							indicator.Enabled = true;

						updatingIndicators = 1;
					}

					// The size of the clickable letter box is measured only once, as the larger
					// side of "F" minus one; for example, a 9x14 measurement gives 13.
					if (fBoxSize == 0)
					{
						Size fBoxSizeTmp = e.Graphics.MeasureString("F", Font).ToSize();
						fBoxSize = Math.Max(fBoxSizeTmp.Height, fBoxSizeTmp.Width) - 1;
					}

					InitBarsPainted();
					
					// we only need to do this for the parsing of paint time
					if (BarsArray.Length > 0)
					{
						// Index of the first visible bar; for example, LastBarPainted 99 with
						// BarsPainted 50 gives 50.
						int firstBarIdxPaintedTmp = LastBarPainted - BarsPainted + 1;
	
						// Seconds are shown in intraday time labels only when the visible span is
						// at most timePaintTicksInSec and the smallest series is not built from
						// minute data.
						if (GetBarsMinPeriod().BarsType.BuiltFrom != PeriodType.Minute)
						{
							if (EquidistantBars && BarsArray[0].Count > 0 &&
							    LastBarPainted >= 0 && LastBarPainted < BarsArray[0].Count && 
								firstBarIdxPaintedTmp >= 0 && firstBarIdxPaintedTmp < BarsArray[0].Count &&
								BarsArray[0].GetTimeEnd(LastBarPainted).Subtract(BarsArray[0].GetTimeEnd(Math.Max(0, firstBarIdxPaintedTmp))) > timePaintTicksInSec)
								displayIntradayTimeWithSec = false;
							else if (!EquidistantBars && LastBarTimePainted.Subtract(FirstBarTimePainted) > timePaintTicksInSec)
									displayIntradayTimeWithSec = false;
								else
									displayIntradayTimeWithSec = true;
						}
						else
							displayIntradayTimeWithSec = false;
					}

					// Computing margins can change the canvas width and so the number of bars that
					// fit, so layout is repeated until BarsPainted stops changing.
					int paintLoops = 0;
					if (BarsArray.Length > 0)
					{
						do
						{
							if (EquidistantBars)
								NetTimePainted = TimeSpan.Zero;
							else if (BarsArray.Length > 0)
								RecalculateTimePainted();

							// The bar count before this pass, kept so the loop can tell whether
							// the layout has settled.
							int saveBarsPainted = BarsPainted;

							// here we "overfeed" the bar segments in order to speed up the coming GetBarIndexesPainted() calls!
							foreach (Bars bar in BarsArray)
							{
								int firstBarIdxPaintedTmp = 0;
								int lastBarIdxPaintedTmp = 0;
								// Caches the visible index range on each series so the later
								// GetBarIndexesPainted calls can reuse it.
								GetBarIndexesPainted(bar, out firstBarIdxPaintedTmp, out lastBarIdxPaintedTmp);
								bar.cacheFirstIdxPainted = firstBarIdxPaintedTmp;
								bar.cacheLastIdxPainted = lastBarIdxPaintedTmp;
							}
							// same for the indicators
							foreach (IndicatorBase indicator in Indicators)
							{
								int firstBarIndexPaintedTmp = 0;
								int lastBarIndexPaintedTmp = 0;
								// Indicators get the same visible-range caching as the bar series.
								GetBarIndexesPaintedIndicator(indicator, out firstBarIndexPaintedTmp, out lastBarIndexPaintedTmp);
								indicator.FirstBarIndexPainted = firstBarIndexPaintedTmp;
								indicator.LastBarIndexPainted = lastBarIndexPaintedTmp;
							}
							
							// Needs the cached index ranges above to find the visible min/max
							// values and the margins.
							CalculateMinMaxAndMargins(e.Graphics);

							// The loop ends when the count is unchanged or after the third pass,
							// since paintLoops++ >= 2 allows at most three passes.
							InitBarsPainted();

							// just in case, we give this up when it does not work
							if (BarsPainted == saveBarsPainted || paintLoops++ >= 2)
								break;

							// A changed bar count makes the net painted time stale, so it is reset
							// before the next pass.
							if (BarsPainted != saveBarsPainted)
								NetTimePainted = TimeSpan.Zero;
						}
						while (true);
					}

					// clear sessions for x axis
					sessionsOnChart = new XTime[0];
					
					// fix for NT-10918: CalculateMinMaxAndMargins() can change TimePainted, NetTimePainted and BarTimePainted; which impacts the
					// sessions on chart for FT and CT! Re-calc the sessions after them..
					if (FirstBarTimePainted != VeltaLia.Cbi.Globals.MinDate && LastBarTimePainted != VeltaLia.Cbi.Globals.MinDate)
						GetSessionsOnChart();
						
					// Session breaks are computed after the sessions, which are only gathered when
					// both the first and last painted times are set.
					CalculateSessionBreaks();

					// calc labels to paint for x axis
					try
					{
						// X-axis labels are recomputed only when something that moves them differs
						// from the snapshot saved after the last recomputation.
						if (BarsArray.Length > 0)
						{
							if (saveEquidistantBars != EquidistantBars ||
							    saveBarSpaceInternXAxis != BarSpaceIntern ||
							    saveCanvasPixel != CanvasRight - CanvasLeft ||
								(EquidistantBars &&
								 (saveFirstBarPainted != FirstBarPainted ||
								  saveLastBarPaintedXAxis != LastBarPainted))
								||
								(!EquidistantBars &&
								 (saveFirstBarTimePainted != FirstBarTimePainted ||
								  saveLastBarTimePainted != LastBarTimePainted)))
							{
								Bars barsTmp = GetBarsMinPeriod();
						
								// Intraday labels try successively coarser intervals, and the
								// first call that returns true wins; when none fits, the 120
								// interval is forced with true.
								if (barsTmp.BarsType.IsIntraday)
								{
									if (!CalculateXAxisLabelsIntraday(1, false) &&
									    !CalculateXAxisLabelsIntraday(5, false) &&
									    !CalculateXAxisLabelsIntraday(10, false) &&
									    !CalculateXAxisLabelsIntraday(15, false) &&
									    !CalculateXAxisLabelsIntraday(30, false) &&
									    !CalculateXAxisLabelsIntraday(60, false) &&
									    !CalculateXAxisLabelsIntraday(120, false))
										CalculateXAxisLabelsIntraday(120, true);
									
									// when time is not drawn we possibly have a issue with date overlapping date
									// check in such cases if there are not to much GridlineOnly labeled bars between two date labels
									// then we assume they overlap each other and destroy the gridlineOnly line
									const int labelUsedPixelLenForTime = 20;
									// A GridlineOnly label closer than 20 pixels to a Date label
									// is dropped; for example, a Date at x=100 removes a
									// GridlineOnly at x=110, because 100 + 20 > 110.
									for (int idx = 0; idx < tmpXLabels; idx++)
									{
										if (tmpXDateLabelType[idx] == DateLabelType.Date)
										{
											if (idx > 0 && tmpXDateLabelType[idx - 1] == DateLabelType.GridlineOnly &&
												tmpXLabelBarPos[idx - 1] + labelUsedPixelLenForTime > tmpXLabelBarPos[idx])
												tmpXDateLabelType[idx - 1] = DateLabelType.None;
											if (idx + 1 < tmpXLabels && tmpXDateLabelType[idx + 1] == DateLabelType.GridlineOnly &&
												tmpXLabelBarPos[idx] + labelUsedPixelLenForTime > tmpXLabelBarPos[idx + 1])
												tmpXDateLabelType[idx + 1] = DateLabelType.None;
										}
									}
								}
								else
								{
									// Non-intraday series try label formats from finest to
									// coarsest for their period, with a last call that is not
									// checked as the fallback.
									if (barsTmp.Period.Id == PeriodType.Year)
									{
										if (!CalculateXAxisLabelsDaily(DateLabelType.Year4, DateLabelType.Empty, DateLabelType.Empty) &&
										    !CalculateXAxisLabelsDaily(DateLabelType.Year2, DateLabelType.Empty, DateLabelType.Empty))
											CalculateXAxisLabelsDaily(DateLabelType.Year4_5, DateLabelType.Empty, DateLabelType.Empty);
									}
									else if (barsTmp.Period.Id == PeriodType.Month)
									{
										if (!CalculateXAxisLabelsDaily(DateLabelType.Year2, DateLabelType.Month3_2, DateLabelType.Empty) &&
										    !CalculateXAxisLabelsDaily(DateLabelType.Year2, DateLabelType.Month3_6, DateLabelType.Empty) &&
										    !CalculateXAxisLabelsDaily(DateLabelType.Year2, DateLabelType.Empty, DateLabelType.Empty))
											CalculateXAxisLabelsDaily(DateLabelType.Year4_5, DateLabelType.Empty, DateLabelType.Empty);
									}
									else if (barsTmp.Period.Id == PeriodType.Week)
									{
										if (!CalculateXAxisLabelsDaily(DateLabelType.Year4, DateLabelType.Month3, DateLabelType.Empty) &&
										    !CalculateXAxisLabelsDaily(DateLabelType.Year2, DateLabelType.Month1, DateLabelType.Empty) &&
										    !CalculateXAxisLabelsDaily(DateLabelType.Year2, DateLabelType.Month3_3, DateLabelType.Empty) &&
										    !CalculateXAxisLabelsDaily(DateLabelType.Year2, DateLabelType.Month1_3, DateLabelType.Empty))
											CalculateXAxisLabelsDaily(DateLabelType.Year4, DateLabelType.Empty, DateLabelType.Empty);
									}
									else
									{
										if (!CalculateXAxisLabelsDaily(DateLabelType.Year2, DateLabelType.Month3, DateLabelType.Day2) &&
										    !CalculateXAxisLabelsDaily(DateLabelType.Year2, DateLabelType.Month1, DateLabelType.Day2) &&
										    !CalculateXAxisLabelsDaily(DateLabelType.Year2, DateLabelType.Month1, DateLabelType.Day2_7) &&
										    !CalculateXAxisLabelsDaily(DateLabelType.Year2, DateLabelType.Month3, DateLabelType.Empty) &&
										    !CalculateXAxisLabelsDaily(DateLabelType.Year2, DateLabelType.Month1, DateLabelType.Empty) &&
										    !CalculateXAxisLabelsDaily(DateLabelType.Year2, DateLabelType.Month3_3, DateLabelType.Empty))
											CalculateXAxisLabelsDaily(DateLabelType.Year2, DateLabelType.Empty, DateLabelType.Empty);
									}
								}

								// The live label arrays are overwritten only when the count or the
								// first or last entries differ, so an unchanged label set is not
								// copied again.
								if (tmpXLabels > 0)
								{
									if (tmpXLabels != xLabels ||
									    xLabelBarIdx[0] != tmpXLabelBarIdx[0] ||
									    xLabelBarIdx[xLabels - 1] != tmpXLabelBarIdx[tmpXLabels - 1] ||
									    xLabelBarPos[0] != tmpXLabelBarPos[0] ||
									    xLabelBarPos[xLabels - 1] != tmpXLabelBarPos[tmpXLabels - 1] ||
									    xLabelTime[0] != tmpXLabelTime[0] ||
									    xLabelTime[xLabels - 1] != tmpXLabelTime[xLabels - 1])
									{
										xLabels = tmpXLabels;
										for (int idx = 0; idx < xLabels; idx++)
										{
											xLabelBarIdx[idx] = tmpXLabelBarIdx[idx];
											xLabelBarPos[idx] = tmpXLabelBarPos[idx];
										    xDateLabelType[idx] = tmpXDateLabelType[idx];
										    xLabelTime[idx] = tmpXLabelTime[idx]; 
										}
									}
								}

								// An empty result also clears the live labels.
								if (tmpXLabels == 0 && tmpXLabels != xLabels)
									xLabels = 0;
								
								// stayRight records whether the view ends at the newest data, and
								// OnScroll uses it to keep the chart pinned to the right edge.
								if (EquidistantBars)
									stayRight = LastBarPainted >= BarsArray[0].Count - 1 ;
								else
								{
									// use actual X mapping for the data in the chart (FT or CT)
									DateTime dataMaxTime = commonSession.BarsMaxTime;
									stayRight = dataMaxTime <= VeltaLia.Cbi.Globals.MinDate || LastBarTimePainted >= dataMaxTime;
								}

								// Snapshot compared at the top of this block on the next paint.
								saveEquidistantBars = EquidistantBars;
								saveBarSpaceInternXAxis = BarSpaceIntern;
								saveFirstBarPainted = FirstBarPainted;
								saveLastBarPaintedXAxis = LastBarPainted;
								saveFirstBarTimePainted = FirstBarTimePainted;
								saveLastBarTimePainted = LastBarTimePainted;
								saveCanvasPixel = CanvasRight - CanvasLeft;
							}
						}

						// Indicators with a negative ZOrder are collected and sorted fresh on
						// every paint.
						sortedIndicatorsZNegative.Clear();
						if (indicators.Length > 0)
						{
							foreach (IndicatorBase indicator in indicators)
							{
								if (indicator.ZOrder < 0)
									sortedIndicatorsZNegative.Add(indicator);
							}
							sortedIndicatorsZNegative.Sort(new Globals.ChartIndicatorComparer());
						}

						// After a resize or scroll, the sorted color-series caches are cleared so
						// they can be rebuilt.
						if (doRefreshDrawingOrder)
						{
							foreach (ChartPanel chartPanel in Panels)
								chartPanel.sortedBackColorSeries.Clear();

							foreach (Bars bars in BarsArray)
								bars.sortedBarColorSeries.Clear();
						}

						// Time-based x mapping needs each series' x-position cache to match the
						// current time range before drawing.
						if (!EquidistantBars)
						{
							foreach (Bars bars in BarsArray)
								bars.RecalculateXPosCache(this);
						}
						
						ResetAllPanelsLogScaleCache();
						
						// The sorted drawing order is stored on the control and also fills the
						// indicator chart-object cache before DoPaint draws.
						this.sortedChartObjectsForDrawing = GetSortedObjectsForDrawing();

						FillIndicatorChartObjectsCache(this.sortedChartObjectsForDrawing);
						DoPaint(e.Graphics);
						
						if (displayLoadingMessage)
							DisplayLoadingMessage(e.Graphics);

						// The Indicators and Strategies buttons are disabled while loading and
						// restored to their earlier states once loading ends, acting only when the
						// flag changes.
						if (displayLoadingMessage && !oldDisplayLoadingMessage)
						{
							oldIndicatorsEnabled		= btnIndicators.Enabled;
							oldStrategiesEnabled		= btnStrategies.Enabled;
							btnIndicators.Enabled		= false;
							btnStrategies.Enabled		= false;
							oldDisplayLoadingMessage	= displayLoadingMessage;
						}
						else if (!displayLoadingMessage && oldDisplayLoadingMessage)
						{
							btnIndicators.Enabled		= oldIndicatorsEnabled;
							btnStrategies.Enabled		= oldStrategiesEnabled;
							oldDisplayLoadingMessage	= displayLoadingMessage;
						}
						

						// refresh chart's bitmaps, because VeltaLia's cursor and chartTrader cursor
						// should not be visible in the exported bitmaps
						crossImageX = null;
						// Cursor and zoom overlay images are dropped so CrossHairSet and
						// ZoomFrameSet below rebuild them over the new frame.
						crossImageXLabel = null;
						chartTraderActionLabel = null;
						
						for (int idxPanel = 0; idxPanel < Panels.Length; idxPanel++)
						{
							Panels[idxPanel].crossImageY = null;
							Panels[idxPanel].crossImageYLabelRight = null;
						}
						
						zoomImageLeft = null;
						zoomImageLower = null;
						zoomImageRight = null;
						zoomImageUpper = null;
						// The order image is disposed before its reference is cleared, and
						// MovedOrderSet then redraws it.
						if (chartTrader.orderImage != null)
							chartTrader.orderImage.Dispose();
						chartTrader.orderImage = null;

						chartTrader.MovedOrderSet(e.Graphics);
						CrossHairSet(e.Graphics, true);
						ZoomFrameSet(e.Graphics);

						if (BarsArray.Length > 0)
						{
							if (scrChart.Visible)
							{
								// In bar units; for example, LastBarPainted 199, BarsPainted 50
								// and 200 bars give LargeChange 50, Maximum 199 and Value 150.
								if (EquidistantBars && LastBarPainted >= 0 && BarsPainted > 0)
								{
									scrChart.LargeChange = BarsPainted;
									scrChart.SmallChange = 1;
									scrChart.Maximum = Math.Max(scrChart.Minimum, Math.Max(LastBarPainted, BarsArray[0].Count - 1));
									scrChart.Value = Math.Max(scrChart.Minimum, LastBarPainted - BarsPainted + 1);
								}
								else if (!EquidistantBars && LastBarTimePainted > VeltaLia.Cbi.Globals.MinDate && TimePainted > TimeSpan.Zero)
								{
									// In time mode, scrollbar units are seconds of net session
									// time counted from the first data time.
									scrChart.LargeChange = (int) NetTimePainted.TotalSeconds + 1;
									scrChart.SmallChange = (int) BarTimePainted.TotalSeconds;
									DateTime dataMinTime = commonSession.BarsMinTime;
									DateTime dataMaxTime = commonSession.BarsMaxTime;
									// The scroll position is the last painted time moved back by
									// the net painted span in gross time, clamped to the data
									// range and converted to net seconds from the start.
									DateTime scrValueMaxDate = LastBarTimePainted.Add(commonSession.GetGrossTimeDiff(LastBarTimePainted, -NetTimePainted));
									DateTime scrValueDate = new DateTime(Math.Max(dataMinTime.Ticks, Math.Min(scrValueMaxDate.Ticks, dataMaxTime.Ticks)));
									TimeSpan scrValueTimeSpan = commonSession.GetNetTimeDiff(dataMinTime, scrValueDate.Subtract(dataMinTime));
									scrChart.Maximum = (int) commonSession.GetNetTimeDiff(dataMinTime, dataMaxTime.Subtract(dataMinTime)).TotalSeconds;
									scrChart.Value = Math.Max(scrChart.Minimum, Math.Min(scrChart.Maximum, (int) scrValueTimeSpan.TotalSeconds));
								}
							}
						}
	
						// A selected series container with bars takes priority over the primary
						// series for the style menu.
						Bars primarySeries = (selectedObject is ChartSeriesContainer && (selectedObject as ChartSeriesContainer).barsArray != null) ? (selectedObject as ChartSeriesContainer).barsArray : GetPrimarySeries();

						// update right editbox
						if (primarySeries != null)
						{
							PeriodType periodType = primarySeries.BarsData.Period.Id;
							
							// Each chart style menu entry is enabled only when the series' bars
							// type lists that style as supported.
							mnuCandleStick.Enabled		= Array.IndexOf(primarySeries.BarsType.ChartStyleTypesSupported, ChartStyleType.CandleStick) >= 0;
							mnuBox.Enabled				= Array.IndexOf(primarySeries.BarsType.ChartStyleTypesSupported, ChartStyleType.Box) >= 0;
							mnuOhlc.Enabled				= Array.IndexOf(primarySeries.BarsType.ChartStyleTypesSupported, ChartStyleType.OHLC) >= 0;
							mnuLineOnClose.Enabled	    = Array.IndexOf(primarySeries.BarsType.ChartStyleTypesSupported, ChartStyleType.LineOnClose) >= 0;
							mnuHiLoBars.Enabled		    = Array.IndexOf(primarySeries.BarsType.ChartStyleTypesSupported, ChartStyleType.HiLoBars) >= 0;
							
							// The button icon is reloaded only when the style changed; with no
							// supported style, or an unlisted one, the candlestick image is used.
							if (primarySeries.BarsData.ChartStyle.ChartStyleType != saveChartStyleType)
							{
								ComponentResourceManager resources = new ComponentResourceManager(typeof(ChartControl));
								if (!mnuCandleStick.Enabled && !mnuBox.Enabled && !mnuOhlc.Enabled && !mnuLineOnClose.Enabled && !mnuHiLoBars.Enabled)
									btnChartStyle.Image = (Image) resources.GetObject("mnuCandleStick.Image");
								else
									switch (primarySeries.BarsData.ChartStyle.ChartStyleType)
									{
										default:
										case ChartStyleType.CandleStick:	btnChartStyle.Image = (Image) resources.GetObject("mnuCandleStick.Image"); break;
										case ChartStyleType.Box:			btnChartStyle.Image = (Image) resources.GetObject("mnuBox.Image"); break;
										case ChartStyleType.OHLC:			btnChartStyle.Image = (Image) resources.GetObject("mnuOhlc.Image"); break;
										case ChartStyleType.LineOnClose:	btnChartStyle.Image = (Image) resources.GetObject("mnuLineOnClose.Image"); break;
										case ChartStyleType.HiLoBars:		btnChartStyle.Image = (Image) resources.GetObject("mnuHiLoBars.Image"); break;	
									}
								
								saveChartStyleType = primarySeries.BarsData.ChartStyle.ChartStyleType;
							}
						}
	
						if (afterPaint != null)
							afterPaint(sender, e);
						
						SetFocus();
					}
					catch (Exception ex)
					{
						// Errors in layout or drawing are written to the trace and do not
						// propagate out of the paint.
						Trace.WriteLine("Chart.ChartControl.OnPaint: " + ex.Message);
					}
				}
			}
			}
			finally
			{
				isInOnPaint = false;
			}
		}

		private void OnPanelProperties(object sender, EventArgs e)
		{
			ShowPanelProperties();
		}

		/// <summary>
		/// Pastes a clipboard chart object; when it has base bars on this chart, it is disposed and
		/// deserialized again against those bars, then given a new tag and z-order and added under
		/// the ChartObjects lock.
		/// </summary>
		private void OnPaste(object sender, EventArgs e)
		{
			// retrieve pasted object from the clipboard
			ChartObject chartObject = GetDeserializedChartObject(false, null);

			// abort if not a chart object
			if (chartObject == null)
				return;

			// evaluate base bar values of the pasted chart object
			// this will set instrument and/or period of the chart object
			string instrumentName = AttachPastedObjectTo(chartObject);

			Bars barsArray = chartObject.GetBaseBars(this);

			// if the chart object was pasted to different instrument/period then we need to re-insert the pasted chart object
			if (barsArray != null)
			{
				chartObject.Dispose();
				chartObject = GetDeserializedChartObject(true, barsArray);

				// update the base bar values of the pasted chart.object
				instrumentName = AttachPastedObjectTo(chartObject);
			}

			// abort if failed to prepare the object
			if (chartObject == null)
				return;

			// Pasted objects are always made persistent.
			if (!chartObject.Persist)
				chartObject.Persist = true;

			chartObject.Tag = GetNewAutoTag();
			chartObject.ZOrder = GetNewZOrder((int)ZOrdersDefaults.DrawObjects);

			// Display chart object
			lock (ChartObjects)
				ChartObjects.Add(chartObject);

			// Regular objects which are tied to an instrument
			if (instrumentName != string.Empty)
				AttachChartObjectToInstrument(instrumentName, chartObject);

			// Edit mode is reset and the chart arranged again so the new object shows.
			ResetEditModeAlways();

			Arrange();
		}

		/// <summary>
		/// The three points map the bitmap's upper-left, upper-right and lower-left corners onto
		/// the printer bounds, scaling the chart to fill them; the bitmap is disposed after
		/// drawing.
		/// </summary>
		private void OnPrintPage(System.Object sender, PrintPageEventArgs e)
		{
			Bitmap bitmap = GetBitmap();
			Rectangle r = new OnPrinterBounds(e).Bounds;
			Point[] points = new Point[3]
			{
				new Point(r.X, r.Y),
				new Point(r.X + r.Width, r.Y),
				new Point(r.X, r.Y + r.Height)
			};
			e.Graphics.DrawImage(bitmap, points);
			bitmap.Dispose();
		}

		/// <summary>
		/// Repaints at most once every RefreshSeconds; the next allowed time moves forward even
		/// when no repaint was pending.
		/// </summary>
		private void OnRealTimeDataUpdate(object sender, EventArgs e)
		{
			if (!Visible)
				return;

			if (DateTime.Now < uiUpdateNext)
				return;

			uiUpdateNext = DateTime.Now.AddSeconds(RefreshSeconds);

			// Only - if need to repaint
			if (this.needsRepaint)
			{
				Arrange();
				this.needsRepaint = false;
			}
		}

		private void OnScroll(object sender, ScrollEventArgs e)
		{
			if (BarsArray.Length > 0 &&
				(EquidistantBars && LastBarPainted >= 0 || !EquidistantBars && LastBarTimePainted > VeltaLia.Cbi.Globals.MinDate))
			{
				// The x of the current bar or time is saved so the same screen position can be
				// mapped back after Arrange changes the scale.
				int x = EquidistantBars ? GetXByBarIdxEquidistant(CurrentBar) : GetXByTime(CurrentTime); // save x so we can restore to the exact same position, this is important for the scale calcs

				// Ignore when scrollbar was changed because of next data bar / tick
				if (e.NewValue < e.OldValue || (EquidistantBars && LastBarPainted <= BarsArray[0].Count - 1 || !EquidistantBars && LastBarTimePainted <= commonSession.BarsMaxTime))
				{
					doRefreshDrawingOrder = true;

					if (EquidistantBars)
					{
						// When scrolling left or not pinned to the right, the last bar is NewValue
						// + LargeChange - 1 (100 + 50 - 1 = 149); otherwise the view jumps to the
						// newest bar.
						LastBarPainted = e.NewValue < e.OldValue || !stayRight ? e.NewValue + scrChart.LargeChange - 1 : BarsArray[0].Count - 1;
					}
					else if (e.NewValue != e.OldValue)
					{
						DateTime dataMaxTime = commonSession.BarsMaxTime;
						DateTime dataMinTime = commonSession.BarsMinTime;
						// Net seconds from the scrollbar are turned into a date through the
						// session's gross time and clamped to the data range.
						DateTime dataMaxTimeUsed = dataMinTime.Add(commonSession.GetGrossTimeDiff(dataMinTime, new TimeSpan(0, 0, e.NewValue + scrChart.LargeChange - 1)));
						dataMaxTimeUsed = new DateTime(Math.Max(dataMinTime.Ticks, Math.Min(dataMaxTime.Ticks, dataMaxTimeUsed.Ticks)));
						LastBarTimePainted = e.NewValue < e.OldValue || !stayRight ? dataMaxTimeUsed : dataMaxTime;
					}
				}

				Arrange();

				if (EquidistantBars)
					CurrentBar = GetBar(x);
				else
					CurrentTime = GetTimeByX(x);
				
				UpdateDataBox();
			}
		}

		private void OnSizeChanged(object sender, EventArgs e)
		{
			// A resize also triggers a rebuild of the sorted color-series caches on the next
			// paint.
			DoSizeChanged();
			doRefreshDrawingOrder = true;
		}

		/// <summary>
		/// If the user types a period into the text combo box then press enter.
		/// </summary>
		private void OnSecondKeyDown(object sender, KeyEventArgs e)
		{
			// Return closes the period drop-down and applies the typed interval.
			if (e.KeyCode == Keys.Return)
			{
				btnPeriod.HideDropDown();
				OnIntervalSelect(sender, e);
			}
		}

		// order submit menu
		private void OnSubmitOrder(object sender, EventArgs e)
		{
			// Submits an order at the price under the mouse; this needs panels, a primary series
			// with a last market price and Chart Trader enabled.
			Bars primarySeries = GetPrimarySeries();

			if (Panels.Length > 0 && primarySeries != null && primarySeries.MarketData != null && primarySeries.MarketData.Last != null && ChartTraderEnabled)
			{
			ChartPanel panel = Panels[primarySeries.Panel];
			OrderType orderType = OrderType.Limit;
			
			// "Stop Limit" is tested before "Stop" because the text "Stop" also matches stop-limit
			// entries.
			if (((System.Windows.Forms.ToolStripMenuItem) sender).Text.IndexOf("Stop Limit") >= 0)
				orderType = OrderType.StopLimit;
			else if (((System.Windows.Forms.ToolStripMenuItem) sender).Text.IndexOf("Stop") >= 0)
				orderType = OrderType.Stop;

			orderAction = ((System.Windows.Forms.ToolStripMenuItem) sender).Text.IndexOf("Sell") >= 0 ? OrderAction.Sell : OrderAction.Buy;

			double stopLimitOffsetTick	= 0;
			bool stopLimitOffsetIsValid = true;
			// Price is read from the mouse Y on the primary series' panel and rounded to the tick
			// size.
			double price				= primarySeries.Instrument.MasterInstrument.Round2TickSize(panel.GetValueByY(mouseY));

			try
			{
				// An unparsable offset leads the stop-limit case to ask for the limit offset
				// instead of submitting.
				stopLimitOffsetTick		= Convert.ToInt32(StopLimitOffset);
			}
			catch
			{
				stopLimitOffsetIsValid		= false;
			}

			// For a stop limit, the limit is the stop price moved by offset ticks, up for buys and
			// down for sells; for example, a buy at 100 with offset 2 and tick 0.25 gives 100.5.
			if (orderType == OrderType.Limit)
				ctrChartTraderControl.SubmitOrder(orderAction, price, 0, orderType, false);
			else if (orderType == OrderType.Stop)
				ctrChartTraderControl.SubmitOrder(orderAction, 0, price, orderType, false);
			else if (orderType == OrderType.StopLimit && !stopLimitOffsetIsValid)
				chartTrader.QueryLimitOffset(price, new Point(mouseX, panel.GetYByValue(price, ScaleJustification.Right)));
			else if (orderType == OrderType.StopLimit)
				ctrChartTraderControl.SubmitOrder(orderAction, price + (orderAction == OrderAction.Buy || orderAction == OrderAction.BuyToCover ? 1 : -1) * stopLimitOffsetTick * chartTrader.Instrument.MasterInstrument.TickSize, price, orderType, false);

			// The cursor is moved to the order's price line, adding the toolbar height when it is
			// shown.
			Cursor.Position = this.Parent.PointToScreen(new Point(mouseX, panel.GetYByValue(price, ScaleJustification.Right) + (tsrTool.Visible ? tsrTool.Height : 0)));
			}
		}

		/// <summary>
		/// Runs only when an update is pending; the data box is rebuilt when any panel has no row
		/// or the row count differs, otherwise each panel updates its rows for the panel under the
		/// mouse.
		/// </summary>
		private void OnUpdateDataBoxTimer(object sender, EventArgs e)
		{
			if (!dataBoxNeedsUpdate)
				return;

			dataBoxNeedsUpdate = false;

			int expectedRows = 0;
			bool rowMissing = false;
			foreach (ChartPanel chartPanel in Panels)
			{
				expectedRows += chartPanel.ExpectedDataBoxRows;
				if (chartPanel.dataBoxRow < 0)
					rowMissing = true;
			}

			// rebuild the data box when its layout does not match the panels anymore
			if (rowMissing || expectedRows != VeltaLia.Gui.Globals.ChartDataBox.Grid.Rows.Count)
			{
				InitDataBox();
				return;
			}

			VeltaLia.Gui.Globals.ChartDataBox.currentPanel = GetPanel(actualMouseY);
			VeltaLia.Gui.Globals.ChartDataBox.updateBars = true;
			foreach (ChartPanel chartPanel in Panels)
				chartPanel.UpdateDataBox();
		}
		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets if the chart is opened for real-time
		/// </summary>
		public bool OpenedRealtime
		{
			get { return chartData.OpenedRealtime; }
			set { chartData.OpenedRealtime = value; }
		}

		/// <summary>
		/// return value of entry submit
		/// </summary>
		public int OrderEntryMode
		{
			get { return chartData.OrderEntryMode; }
			set
			{
				chartData.OrderEntryMode = value;

				// The radio buttons are set from the stored entry mode value.
				ctrChartTraderControl.rdbDynamic.Checked = value == (int) VeltaLia.Cbi.OrderAction.Buy;
				ctrChartTraderControl.rdbAlwaysBuy.Checked = value == 1;
				ctrChartTraderControl.rdbAlwaysSell.Checked = value == (int) VeltaLia.Cbi.OrderAction.Sell;
			}
		}

		/// <summary>
		/// Sets the percentage of the chart canvas to use when displaying an order.
		/// </summary>
		[Description("Sets the percentage of the chart canvas to use when displaying an order.")]
		[VeltaLia.Gui.Design.DisplayName("Order display bar length (% of chart)")]
		[Category("\tColor / Display")]
		public int OrderPercent
		{
			get { return chartData.OrderPercent; }
			// Clamped to 0..100 (150 becomes 100), followed by a re-layout.
			set { chartData.OrderPercent = Math.Min(100, Math.Max(0, value)); Arrange(); }
		}

		/// <summary>
		/// Sets whether or not the order and position plots are included in the automatic calculation of the vertical scale of the panel.
		/// </summary>
		[Category("\tGeneral")]
		[Description("Sets whether or not the order and position plots are included in the automatic calculation of the vertical scale of the panel.")]
		[VeltaLia.Gui.Design.DisplayName("Auto scale")]
		public bool OrderPositionAutoScale
		{
			get { return chartData.OrderPositionAutoScale; }
			set { chartData.OrderPositionAutoScale = value; }
		}

		/// <summary>
		/// Draws a closed square of side fBoxSize, with the fifth point repeating the first, and
		/// centers the text inside it in a font one point smaller.
		/// </summary>
		internal void PaintClickableBox(Graphics graphics, int x, int y, string text)
		{
			Point[] points = new Point[5];
			points[0].X = points[4].X = x;
			points[0].Y = points[4].Y = y;
			points[1].X = x + fBoxSize;
			points[1].Y = y;
			points[2].X = x + fBoxSize;
			points[2].Y = y + fBoxSize;
			points[3].X = x;
			points[3].Y = y + fBoxSize;

			graphics.DrawPolygon(axisPen, points);
			using (Font letterFont = new Font(Font.FontFamily, Font.Size - 1F))
				graphics.DrawString(text, letterFont, axisBrush, x + fBoxSize / 2 + 1, y + (int) Math.Floor(fBoxSize / 12.0), stringFormatAxisX);
		}

		internal ChartPanel[] Panels { get { return panels; } }

        /// <summary>
        /// Gets the width of the UserControl to paint.
        /// </summary>
		internal int PanelWidth { get { return pnlChart.Width; } }

        /// <summary>
        /// Gets the height of the UserControl to paint.
        /// </summary>
		internal int PanelHeight { get { return pnlChart.Height; } }

		/// <summary>
		/// Sets the input value type to either percent, price or tick based.
		/// </summary>
		[VeltaLia.Gui.Design.DisplayName("Parameter type")]
		[Category("\tGeneral")]
		[Description("Sets the input value type to either percent, price or tick based.")]
		public VeltaLia.Strategy.CalculationMode ParameterType
		{
			get { return chartData.ParameterType; }
			// The value is written both to chartData and to the Chart Trader entry parameters.
			set { ctrChartTraderControl.EntryParameters.ParameterType = chartData.ParameterType = value; }
		}
		#endregion
	}
}
