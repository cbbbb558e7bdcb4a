/*
 * Translates pointer movement over the chart into whichever action the drag-state flags select:
 * splitter resizing, horizontal zoom, canvas panning, moving or reshaping the selected drawing
 * object, placing an object's next anchor while drawing, dragging a series toward a new-panel
 * zone, y-axis panning or zoom, or, with no drag, choosing the cursor and the execution under the
 * pointer. Most drags are recomputed from mouse-down snapshots (mouseDownX/Y, org* anchors, saved
 * painted ranges), not from the previous move. Objects are edited by removing them from
 * ChartObjects and re-adding them under a lock. Paths that do not return early end by refreshing
 * highlights and the crosshair overlay.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Windows.Forms;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui;
using VeltaLia.Gui.Chart;
using VeltaLia.Indicator;

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	/// Hosts a VeltaLia chart instance.
	/// </summary>
	public partial class ChartControl : System.Windows.Forms.UserControl, ICloneable, IChartData, IHotKeyProcessor
	{
		#region OnMouseMove(object sender, MouseEventArgs e)
		/// <summary>
		/// Mouse event listener.
		/// </summary>
		private void
		OnMouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// When activated is false the handler only tracks the pointer and redraws the
			// crosshair, then returns. None of the drag, selection or cursor logic below runs, and
			// the highlight and data-box updates at the end are skipped.
			if (!activated)
			{
				// actualMouseX/Y keep the raw event position, while mouseX/mouseY hold the same
				// point clamped into the plotting area: X into [CanvasLeft, CanvasRight] and Y
				// into [CanvasTop, PanelHeight - XAxisOffset - MarginBottom]. For example, with
				// CanvasLeft 5 and CanvasRight 600, an event at X 650 gives mouseX 600 while
				// actualMouseX stays 650.
				actualMouseX = e.X;
				actualMouseY = e.Y;
				mouseX = Math.Max(CanvasLeft, Math.Min(CanvasRight, e.X));
				mouseY = Math.Max(CanvasTop, Math.Min(e.Y, PanelHeight - XAxisOffset - MarginBottom));
				// The Graphics is created from the chart panel's window handle and disposed by the
				// using block. The reset call comes before the set call, the same order the
				// crosshair uses at the end of the method.
				using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromHwnd(pnlChart.Handle))
				{
					CrossHairReset(graphics);
					CrossHairSet(graphics, true);
				}
				return;
			}

			// While ChartProperties.chartPropertiesLoaded is set, the handler returns before
			// touching any state, so even the stored pointer positions keep their previous values.
			if (ChartProperties.chartPropertiesLoaded)
				return;

			// Same position bookkeeping as the inactive path above. The zoom and panning branches
			// below pair actualMouseX with the mouse-down position, and the drop-zone test uses
			// the clamped mouseY.
			actualMouseX = e.X;
			actualMouseY = e.Y;
			mouseX = Math.Max(CanvasLeft, Math.Min(CanvasRight, e.X));
			mouseY = Math.Max(CanvasTop, Math.Min(e.Y, PanelHeight - XAxisOffset - MarginBottom));

			// These three flags are set only by the objectDragging branch. Every other branch
			// leaves them false, and the comparison near the end then clears any highlight left
			// over from an earlier move.
			bool highlightTop = false;
			bool highlightBottom = false;
			bool highlightSplitter = false;

			// Splitter drag. splitterPanel is assigned in the hover branch further down from
			// Panels[i], where i is at least 1, and the code treats panels[splitterPanel.panel -
			// 1] as the panel directly above it. A positive delta grows the lower panel upward at
			// the expense of the upper one.
			if (splitterPanel != null && splitterDraging)
			{
				// minHeight is the smallest height either panel may be left with. For example,
				// CanvasTop 10 and MarginBottom 5 give 40. If the upper panel is 100 high and the
				// pointer asks for a delta of 80, the cap Math.Min(100 - 40, 80) reduces it to 60.
				int minHeight = 25 + CanvasTop + MarginBottom;
				// delta is the distance from the splitter's centre to the pointer. With
				// splitterPanel.Y 300, splitterHeight 6 and e.Y 280 it is 300 - (280 + 3) = 17, so
				// the lower panel becomes 17 taller and its top moves up by 17. Integer division
				// halves splitterHeight, so an odd height rounds down.
				int delta = splitterPanel.Y - (e.Y + splitterHeight / 2);
				// Each direction is capped by the panel that shrinks. Upward moves are limited by
				// the upper panel's spare height and downward moves by the lower panel's spare
				// height, with the sign restored for the negative case.
				if (delta > 0)
					delta = Math.Min(this.panels[splitterPanel.panel - 1].Height - minHeight, delta);
				else
					delta = -Math.Min(splitterPanel.Height - minHeight, Math.Abs(delta));
				// The lower panel's height, the lower panel's Y and the upper panel's height all
				// change by the same delta, so their combined height and the lower panel's bottom
				// edge stay put. The HeightRatio assignments that follow store both new heights as
				// fractions of PanelHeight. The upper panel's share includes half a splitter
				// height when splitterPanel.panel is 0 and a full one otherwise.
				splitterPanel.Height += delta;
				splitterPanel.Y -= delta;
				this.panels[splitterPanel.panel - 1].Height -= delta;
				((PanelData) this.chartData.panelData[splitterPanel.panel]).HeightRatio = (double) (this.panels[splitterPanel.panel].Height + this.splitterHeight) / (double) this.PanelHeight;
				((PanelData) this.chartData.panelData[splitterPanel.panel - 1]).HeightRatio = (double) (this.panels[splitterPanel.panel - 1].Height + (splitterPanel.panel == 0 ? 0.5 : 1.0) * (double) this.splitterHeight) / (double) this.PanelHeight;
				// Arrange runs once, after both heights and both ratios are written.
				Arrange();
			}
			else if (xZoomDraging)
			{
				// Horizontal zoom takes its panel from mouseDownY, not from the current pointer,
				// so the drag keeps working after the pointer leaves the panel where it started.
				// If no panel lies at that Y, nothing happens.
				ChartPanel panel = GetPanel(mouseDownY);
				if (panel != null)
				{
					// newX is the current pointer clamped to the canvas, so the zoom stops
					// changing once the pointer passes either edge.
					int newX = Math.Max(CanvasLeft, Math.Min(CanvasRight, actualMouseX));
					double canvasWidth = (double) (CanvasRight - CanvasLeft);
					double zoomFactor;

					// Dragging right zooms with (w - 4*dx)/w, floored at 0.001, and dragging left
					// with (w + 3*dx)/w. With a canvas width of 500, a 50 px drag right gives 0.6
					// and a 50 px drag left gives 1.3. A right drag of 125 px or more hits the
					// 0.001 floor. When newX equals mouseDownX, the second formula applies and
					// gives exactly 1.0.
					if (newX > mouseDownX)
						zoomFactor = Math.Max(0.001, (canvasWidth - 4.0 * (double) (newX - mouseDownX)) / canvasWidth);
					else
						zoomFactor = (canvasWidth + 3.0 * (double) (mouseDownX - newX)) / canvasWidth;

					// A factor of 1.0 or more is only attempted when the chart is time based or,
					// for equidistant bars, when FirstBarPainted is below the last index of the
					// first series. A factor below 1.0 is always attempted.
					bool hasBarsBefore = EquidistantBars && barsArray.Length > 0 && FirstBarPainted < barsArray[0].Count - 1;
					bool isTimeBased = !EquidistantBars;

					// ZoomInOutSmooth starts from the bar space and bar-width array saved at
					// mouse-down and may change zoomFactor through ref. The update proceeds only
					// if it returns true and the resulting factor is not exactly 1.0.
					// NetTimePainted then becomes the saved span divided by the factor, truncated
					// to whole seconds: 3600 s gives 2769 s with factor 1.3 and 6000 s with factor
					// 0.6.
					if (zoomFactor > 0.0 && (zoomFactor < 1.0 || hasBarsBefore || isTimeBased) && ZoomInOutSmooth(saveBarSpace, saveBarWidthArray, ref zoomFactor) && zoomFactor != 1.0)
					{
						NetTimePainted = new TimeSpan(0, 0, (int) (saveNetTimePainted.TotalSeconds / zoomFactor));
						// doRefreshDrawingOrder is raised before Arrange, the same pairing the
						// panning code uses.
						doRefreshDrawingOrder = true;
						Arrange();
					}
				}
			}
			else
			{
				// Only reached when no splitter or horizontal-zoom drag is active. y-axis zoom
				// drags are handled in the else at the bottom, y-axis panning in the else just
				// above it, and everything else here.
				if (!yZoomDragingRight && !yZoomDragingLeft)
				{
					if (!yAxisPanningRight && !yAxisPanningLeft)
					{
						// Canvas panning only starts after the pointer has moved at least 2 px in
						// X or Y from mouse-down, so small jitter during a click does not scroll
						// the chart. The panning cursor is assigned only when it differs from the
						// current one.
						if (canvasPanning && (Math.Abs(e.X - mouseDownX) >= 2 || Math.Abs(e.Y - mouseDownY) >= 2))
						{
							if (canvasPanningCursor != pnlChart.Cursor)
							{
								pnlChart.Cursor = canvasPanningCursor;
							}

							if (EquidistantBars)
							{
								// For equidistant bars, the shift is the difference in bar index
								// between the clamped pointer and mouse-down. LastBarPainted is
								// set from saveLastBarPainted, not from its current value. With
								// saveLastBarPainted 200 and a shift of 15 the result is 185,
								// however many move events the drag produced.
								int barShift = GetBarIdxByXEquidistant(Math.Max(CanvasLeft, Math.Min(CanvasRight, actualMouseX))) - GetBarIdxByXEquidistant(mouseDownX);
								if (barShift != 0)
								{
									// The new last bar must lie in [0, BarsArray[0].Count - 1 +
									// BarsPainted), so the view can end up to BarsPainted - 1
									// slots past the newest index. A rejected shift still runs
									// Arrange and sets doRefreshDrawingOrder, as long as the shift
									// is non-zero.
									if (saveLastBarPainted - barShift >= 0 && saveLastBarPainted - barShift < (BarsArray[0].Count - 1 + BarsPainted))
									{
										LastBarPainted = saveLastBarPainted - barShift;
										doRefreshDrawingOrder = true;
									}

									Arrange();
									// The flag is raised again after Arrange, so it stays set
									// after this move whether or not the shift was accepted.
									this.doRefreshDrawingOrder = true;
								}
							}
							else
							{
								// Time-based panning needs at least one series and a BarsMaxTime
								// later than Cbi.Globals.MinDate; otherwise the move is ignored.
								if (!EquidistantBars && BarsArray.Length > 0 && commonSession.BarsMaxTime > Cbi.Globals.MinDate)
								{
									TimeSpan netTime = NetTimePainted;
									// timeShift is the visible net time scaled by the fraction of
									// the visible width dragged, where the visible width is
									// (BarsPainted - 1) * BarSpace. With NetTimePainted 10000 s,
									// BarsPainted 101 and BarSpace 5, the width is 500 px.
									// Dragging 50 px left (mouseDownX - actualMouseX = 50) then
									// gives 1000 s and moves the view later. The seconds are
									// truncated to an int.
									TimeSpan timeShift = new TimeSpan(0, 0, (int) (netTime.TotalSeconds * ((double) mouseDownX - (double) actualMouseX) / ((double) (BarsPainted - 1) * (double) BarSpace)));
									// commonSession.GetGrossTimeDiff converts the net shift
									// relative to the last time painted when panning began, and
									// the result is added to that saved time, so the outcome does
									// not drift across move events.
									DateTime newLastTime = saveLastBarTimePaintedPanning.Add(commonSession.GetGrossTimeDiff(saveLastBarTimePaintedPanning, timeShift));
									DateTime minTime = commonSession.BarsMinTime;
									// minLastTime is BarsMinTime advanced by the gross equivalent
									// of the visible net time. This keeps the view from ending
									// earlier than one full screen after the first bar.
									DateTime minLastTime = minTime.Add(commonSession.GetGrossTimeDiff(minTime, NetTimePainted));
									netTime = NetTimePainted;
									// The upper limit allows scrolling past BarsMaxTime only by
									// the visible net time minus BarTimePainted, floored at zero
									// and converted to gross time. A newLastTime outside
									// [minLastTime, maxLastTime] leaves the view unchanged for
									// this move, with no Arrange.
									TimeSpan netTimeNoSession = netTime.Subtract(BarTimePainted);
									if (netTimeNoSession < TimeSpan.Zero)
										netTimeNoSession = TimeSpan.Zero;
									DateTime maxTime = commonSession.BarsMaxTime;
									DateTime maxLastTime = maxTime.Add(commonSession.GetGrossTimeDiff(commonSession.BarsMaxTime, netTimeNoSession));

									if (newLastTime >= minLastTime && newLastTime <= maxLastTime)
									{
										// Only the last painted time is set. The visible span
										// NetTimePainted is unchanged, so this is a pure scroll.
										LastBarTimePainted = newLastTime;
										Arrange();
										doRefreshDrawingOrder = true;
									}
								}
							}
						}
						else if (selectedObject != null && objectMoving && (Math.Abs(e.X - mouseDownX) >= 2 || Math.Abs(e.Y - mouseDownY) >= 2))
						{
							// Moving or reshaping the selected object, again only after a 2 px
							// movement. If the pointer is not over the panel holding the object,
							// the handler returns, which also skips the final crosshair and
							// highlight refresh.
							ChartPanel panel = GetPanel(e.Y);
							if (panel == null || panel.panel != selectedObject.Panel)
								return;

							// bars is the first series on the object's scale. It is only used for
							// tick rounding further down, and every rounding step is skipped when
							// it is null.
							Bars bars = panel.GetFirstBarsOnScale(selectedObject.ScaleJustification);

							// isFixedScale is true when the axis side the object is attached to
							// has a Fixed range. The panel-bounds rejections below apply only to
							// objects with AutoScale set on a scale that is not fixed.
							bool isFixedScale = (selectedObject.ScaleJustification == ScaleJustification.Right && panel.PanelData.YAxisRangeTypeRight == YAxisRangeType.Fixed)
								|| (selectedObject.ScaleJustification == ScaleJustification.Overlay && panel.PanelData.YAxisRangeTypeOver == YAxisRangeType.Fixed)
								|| (selectedObject.ScaleJustification == ScaleJustification.Left && panel.PanelData.YAxisRangeTypeLeft == YAxisRangeType.Fixed);

							// Without base bars the move is dropped here. Later code calls
							// GetBaseBars(this).GetTime(0) without a null check of its own.
							if (selectedObject.GetBaseBars(this) == null)
							{
								return;
							}

							// Special case for Andrews Pitchfork
							if (selectedObject is AndrewsPitchfork)
							{
								// Every multi-anchor branch builds candidate anchors from the
								// mouse-down snapshot. Y is the pixel of the original value plus
								// the vertical drag. Time comes from GetNewMoveTime using the
								// times under the down X and the current X. A bar position is the
								// original plus the change in fractional bar under the pointer:
								// orgStartBarDouble 40.0, 50.5 under mouseDownX and 53.5 under e.X
								// give 43.0. Time-based charts leave bar values at -1, and
								// equidistant charts leave times at Cbi.Globals.MinDate.
								AndrewsPitchfork pitchfork = (AndrewsPitchfork) selectedObject;

								// Compute potential positions for anchors, start with basic container movement
								int newStartY = e.Y - mouseDownY + panel.GetYByValue(orgStartY, selectedObject.ScaleJustification);
								int newMiddleY = e.Y - mouseDownY + panel.GetYByValue(pitchfork.OrgMiddleY, selectedObject.ScaleJustification);
								int newEndY = e.Y - mouseDownY + panel.GetYByValue(pitchfork.OrgEndY, selectedObject.ScaleJustification);

								double newStartValue = 0;
								double newMiddleValue = 0;
								double newEndValue = 0;

								// GetTimeByX(mouseDownX) is evaluated again on every move against
								// the current layout rather than read from a stored time.
								DateTime newStartTime = EquidistantBars ? Cbi.Globals.MinDate : GetNewMoveTime(orgStartTime, GetTimeByX(mouseDownX), GetTimeByX(e.X));
								DateTime newMiddleTime = EquidistantBars ? Cbi.Globals.MinDate : GetNewMoveTime(pitchfork.orgMiddleTime, GetTimeByX(mouseDownX), GetTimeByX(e.X));
								DateTime newEndTime = EquidistantBars ? Cbi.Globals.MinDate : GetNewMoveTime(pitchfork.orgEndTime, GetTimeByX(mouseDownX), GetTimeByX(e.X));

								double newStartBarDouble = !EquidistantBars ? -1 : orgStartBarDouble + GetBarDoubleByX(e.X) - GetBarDoubleByX(mouseDownX);
								double newMiddleBarDouble = !EquidistantBars ? -1 : pitchfork.orgMiddleBarDouble + GetBarDoubleByX(e.X) - GetBarDoubleByX(mouseDownX);
								double newEndBarDouble = !EquidistantBars ? -1 : pitchfork.orgEndBarDouble + GetBarDoubleByX(e.X) - GetBarDoubleByX(mouseDownX);

								// These flags mark an anchor whose original X, shifted by the
								// horizontal drag, falls left of the X of the base series' first
								// time. They are only consulted when bars are not equidistant.
								bool isAnchorStartOutside = GetXByTime(orgStartTime) + (e.X - mouseDownX) < GetXByTime(selectedObject.GetBaseBars(this).GetTime(0));
								bool isAnchorMiddleOutside = GetXByTime(pitchfork.orgMiddleTime) + (e.X - mouseDownX) < GetXByTime(selectedObject.GetBaseBars(this).GetTime(0));
								bool isAnchorEndOutside = GetXByTime(pitchfork.orgEndTime) + (e.X - mouseDownX) < GetXByTime(selectedObject.GetBaseBars(this).GetTime(0));

								bool anchorOutside;
								// anchorOutside only counts anchors the current move mode changes:
								// Move.All counts all three, and each single-anchor mode counts
								// its own. Equidistant charts test for a negative bar position,
								// and time-based charts use the flags above. When it is true, the
								// pitchfork keeps its old anchors for this move, but Arrange still
								// runs.
								if (EquidistantBars)
								{
									anchorOutside = newStartBarDouble < 0
											&& (pitchfork.move == AndrewsPitchfork.Move.All || pitchfork.move == AndrewsPitchfork.Move.StartAnchor)
										|| newMiddleBarDouble < 0
											&& (pitchfork.move == AndrewsPitchfork.Move.All || pitchfork.move == AndrewsPitchfork.Move.MiddleAnchor)
										|| newEndBarDouble < 0
											&& (pitchfork.move == AndrewsPitchfork.Move.All || pitchfork.move == AndrewsPitchfork.Move.EndAnchor);
								}
								else
								{
									anchorOutside = (pitchfork.move == AndrewsPitchfork.Move.All || pitchfork.move == AndrewsPitchfork.Move.StartAnchor)
											&& isAnchorStartOutside
										|| (pitchfork.move == AndrewsPitchfork.Move.All || pitchfork.move == AndrewsPitchfork.Move.MiddleAnchor)
											&& isAnchorMiddleOutside
										|| (pitchfork.move == AndrewsPitchfork.Move.All || pitchfork.move == AndrewsPitchfork.Move.EndAnchor)
											&& isAnchorEndOutside;
								}

								// GetTimeBarValueSnapMode is called once per anchor with the
								// pointer's X and that anchor's candidate Y. It can rewrite the
								// anchor's time and bar through ref and produces the value through
								// out. The boolean argument is true only for Move.All.
								GetTimeBarValueSnapMode(panel, e.X, newStartY, ref newStartTime, ref newStartBarDouble, out newStartValue, pitchfork.move == AndrewsPitchfork.Move.All, selectedObject.ScaleJustification, false);
								GetTimeBarValueSnapMode(panel, e.X, newMiddleY, ref newMiddleTime, ref newMiddleBarDouble, out newMiddleValue, pitchfork.move == AndrewsPitchfork.Move.All, selectedObject.ScaleJustification, false);
								GetTimeBarValueSnapMode(panel, e.X, newEndY, ref newEndTime, ref newEndBarDouble, out newEndValue, pitchfork.move == AndrewsPitchfork.Move.All, selectedObject.ScaleJustification, false);

								if (bars != null)
								{
									// For Move.All, only the start value is rounded to the tick
									// size. Middle and end keep their original distances from it,
									// so the shape moves rigidly. With original values 100.0,
									// 102.5 and 98.0 and a new start rounded to 101.25, the middle
									// becomes 103.75 and the end 99.25.
									if (pitchfork.move == AndrewsPitchfork.Move.All)
									{
										// Calculate distance between anchors
										double newdy1 = pitchfork.OrgMiddleY - orgStartY;
										// The org* fields used here are the same ones passed to
										// GetYByValue above, so these differences are offsets in
										// value units, not pixels.
										double newdy2 = pitchfork.OrgEndY - orgStartY;

										// Round to a tick
										newStartValue = bars.Instrument.MasterInstrument.Round2TickDecimals(newStartValue);

										// Calculate middle and end values from distances
										newMiddleValue = newStartValue + newdy1;
										newEndValue    = newStartValue + newdy2;
									}
									else
									{
										// Moving a single anchor rounds each value on its own.
										// Values for anchors that are not being moved are rounded
										// too, but they are never written.
										newStartValue  = bars.Instrument.MasterInstrument.Round2TickDecimals(newStartValue);
										newMiddleValue = bars.Instrument.MasterInstrument.Round2TickDecimals(newMiddleValue);
										newEndValue    = bars.Instrument.MasterInstrument.Round2TickDecimals(newEndValue);
									}
								}

								// The pitchfork is edited only if ChartObjects still contains it.
								// It is removed before its fields change and added back
								// afterwards, all inside the lock on the collection. Each anchor
								// is also checked with IsAnchorOnChart, so an anchor that would
								// leave the chart keeps its old coordinates while the others move.
								lock (ChartObjects)
								{
									// Only plot object if, after the modification, none of the anchor points are outside the chart
									if (ChartObjects.Contains(pitchfork) && !anchorOutside)
									{
										ChartObjects.Remove(pitchfork);

										// Potentially update start coordinates
										if (pitchfork.move == AndrewsPitchfork.Move.All || pitchfork.move == AndrewsPitchfork.Move.StartAnchor)
										{
											if (IsAnchorOnChart(newStartTime, newStartBarDouble, true))
											{
												// Only one coordinate system is written: the bar
												// position for equidistant charts, the time
												// otherwise. The value is written alongside
												// whichever one that is.
												if (EquidistantBars)
													pitchfork.startBarDouble = newStartBarDouble;
												else
													pitchfork.Time = newStartTime;

												pitchfork.Y = newStartValue;
											}
										}

										// Potentially update middle coordinates
										if (pitchfork.move == AndrewsPitchfork.Move.All || pitchfork.move == AndrewsPitchfork.Move.MiddleAnchor)
										{
											if (IsAnchorOnChart(newMiddleTime, newMiddleBarDouble, true))
											{
												if (EquidistantBars)
													pitchfork.middleBarDouble = newMiddleBarDouble;
												else
													pitchfork.MiddleTime = newMiddleTime;

												pitchfork.MiddleY = newMiddleValue;
											}
										}

										// Potentially update end coordinates
										if (pitchfork.move == AndrewsPitchfork.Move.All || pitchfork.move == AndrewsPitchfork.Move.EndAnchor)
										{
											if (IsAnchorOnChart(newEndTime, newEndBarDouble, true))
											{
												if (EquidistantBars)
													pitchfork.endBarDouble = newEndBarDouble;
												else
													pitchfork.EndTime = newEndTime;

												pitchfork.EndY = newEndValue;
											}
										}

										ChartObjects.Add(pitchfork);
									}
								}

								// Arrange runs whether or not any anchor was accepted.
								Arrange();
							}

							// Special case for line path segments
							else if (selectedObject is ChartLine)
							{
								// ChartLine and its subclasses. changed gates the Arrange at the
								// end of this branch, so a rejected move does no layout work here.
								// The two subclass tests come first, and any other ChartLine takes
								// the generic two-anchor path.
								DateTime newTime = Cbi.Globals.MinDate;
								double newBarDouble = -1.0;
								ChartLine cl = (ChartLine) selectedObject;
								bool changed = false;

								double newValue = 0;
								if (selectedObject is ChartHorizontalLine)
								{
									// Check if object outside panel but ignore test for fixed scales
									int newStartY = e.Y - mouseDownY + panel.GetYByValue(orgStartY, selectedObject.ScaleJustification);
									// A horizontal line moves only vertically. It is rejected when
									// its new pixel Y leaves the panel, unless it does not
									// autoscale or its scale is fixed.
									if ((newStartY < panel.Y || newStartY >= panel.Y + panel.Height) && cl.AutoScale && !isFixedScale)
										return;

									// The move is also dropped while the pointer is left of the
									// base series' first bar.
									if (selectedObject.GetBaseBars(this) != null && selectedObject.GetBaseBars(this).Count > 0 && e.X < GetXByBarIdx(selectedObject.GetBaseBars(this), 0))
										return;

									// The horizontal line's time and bar outputs are not used;
									// only the snapped value matters.
									GetTimeBarValueSnapMode(panel, e.X, newStartY, ref newTime, ref newBarDouble, out newValue, false, selectedObject.ScaleJustification, false);

									// The new value must lie within the panel range, inclusive at
									// both ends, and differ from cl.EndY by at least
									// double.Epsilon. Only Y is written, without holding the
									// ChartObjects lock. A rejected value returns, skipping the
									// final refresh.
									if (newValue >= panel.GetMin(selectedObject.ScaleJustification) && newValue <= panel.GetMax(selectedObject.ScaleJustification) && Math.Abs(cl.EndY - newValue) >= double.Epsilon)
									{
										cl.Y = newValue;
										changed = true;
									}
									else
									{
										return;
									}
								}
								else if (selectedObject is ChartVerticalLine)
								{
									// A vertical line moves only in time. The pointer's own Y is
									// passed to the snap call, and the snapped value is not used.
									if (selectedObject.GetBaseBars(this) != null && selectedObject.GetBaseBars(this).Count > 0 && e.X < GetXByBarIdx(selectedObject.GetBaseBars(this), 0))
										return;

									GetTimeBarValueSnapMode(panel, e.X, e.Y, ref newTime, ref newBarDouble, out newValue, false, selectedObject.ScaleJustification, false);

									// If the snapped time or bar is off the chart the line stays
									// where it is. Otherwise only its time or bar is written; its
									// value is unchanged.
									if (!IsAnchorOnChart(newTime, newBarDouble, true))
										return;

									lock (ChartObjects)
									{
										if (ChartObjects.Contains(cl))
										{
											ChartObjects.Remove(cl);

											if (EquidistantBars)
												cl.startBarDouble = newBarDouble;
											else
												cl.Time = newTime;

											ChartObjects.Add(cl);
											changed = true;
										}
									}
								}
								else
								{
									// Generic two-anchor line: both ends take the same vertical
									// drag. An end that the move mode changes is rejected when its
									// pixel Y leaves the panel, unless the line does not autoscale
									// or the scale is fixed.
									int newStartY = e.Y - mouseDownY + panel.GetYByValue(orgStartY, selectedObject.ScaleJustification);
									int newEndY = e.Y - mouseDownY + panel.GetYByValue(cl.orgEndValue, selectedObject.ScaleJustification);

									// Check if object outside panel but ignore test for fixed scales
									if ((cl.move == ChartLine.Move.Both || cl.move == ChartLine.Move.Start) && (newStartY < panel.Y || newStartY >= panel.Y + panel.Height) && cl.AutoScale && !isFixedScale)
										return;

									if ((cl.move == ChartLine.Move.Both || cl.move == ChartLine.Move.End) && (newEndY < panel.Y || newEndY >= panel.Y + panel.Height) && cl.AutoScale && !isFixedScale)
										return;

									double newStartValue = 0;
									double newEndValue = 0;
									// The end candidate uses cl.orgEndTime and cl.orgEndBarDouble.
									// The start uses the control's orgStartTime and
									// orgStartBarDouble, the start snapshot shared by every object
									// type.
									DateTime newEndTime = EquidistantBars ? Cbi.Globals.MinDate : GetNewMoveTime(cl.orgEndTime, GetTimeByX(mouseDownX), GetTimeByX(e.X));
									DateTime newStartTime = EquidistantBars ? Cbi.Globals.MinDate : GetNewMoveTime(orgStartTime, GetTimeByX(mouseDownX), GetTimeByX(e.X));
									double newStartBarDouble = !EquidistantBars ? -1 : orgStartBarDouble + GetBarDoubleByX(e.X) - GetBarDoubleByX(mouseDownX);
									double newEndBarDouble = !EquidistantBars ? -1 : cl.orgEndBarDouble + GetBarDoubleByX(e.X) - GetBarDoubleByX(mouseDownX);

									bool isAnchorStartOutside = GetXByTime(orgStartTime) + (e.X - mouseDownX) < GetXByTime(selectedObject.GetBaseBars(this).GetTime(0));
									bool isAnchorEndOutside = GetXByTime(cl.orgEndTime) + (e.X - mouseDownX) < GetXByTime(selectedObject.GetBaseBars(this).GetTime(0));

									bool anchorOutside;
									if (EquidistantBars)
									{
										anchorOutside = newStartBarDouble < 0
												&& (cl.move == ChartLine.Move.Both || cl.move == ChartLine.Move.Start)
											|| newEndBarDouble < 0
												&& (cl.move == ChartLine.Move.Both || cl.move == ChartLine.Move.End);
									}
									else
									{
										anchorOutside = (cl.move == ChartLine.Move.Both || cl.move == ChartLine.Move.Start)
												&& isAnchorStartOutside
											|| (cl.move == ChartLine.Move.Both || cl.move == ChartLine.Move.End)
												&& isAnchorEndOutside;
									}

									// The end is snapped before the start. The rejections that
									// follow need all conditions together: the anchor is off the
									// chart in time or bar, its value is outside the panel range,
									// it is being moved, and the line autoscales on a non-fixed
									// scale.
									GetTimeBarValueSnapMode(panel, e.X, newEndY, ref newEndTime, ref newEndBarDouble, out newEndValue, cl.move == ChartLine.Move.Both, selectedObject.ScaleJustification, false);
									GetTimeBarValueSnapMode(panel, e.X, newStartY, ref newStartTime, ref newStartBarDouble, out newStartValue, cl.move == ChartLine.Move.Both, selectedObject.ScaleJustification, false);

									if (!IsAnchorOnChart(newEndTime, newEndBarDouble, true)
											&& (newEndValue < panel.GetMin(selectedObject.ScaleJustification) || newEndValue > panel.GetMax(selectedObject.ScaleJustification))
											&& (cl.move == ChartLine.Move.Both || cl.move == ChartLine.Move.End) && cl.AutoScale && !isFixedScale)
										return;

									if (!IsAnchorOnChart(newStartTime, newStartBarDouble, true)
											&& (newStartValue < panel.GetMin(selectedObject.ScaleJustification) || newStartValue > panel.GetMax(selectedObject.ScaleJustification))
											&& (cl.move == ChartLine.Move.Both || cl.move == ChartLine.Move.Start) && cl.AutoScale && !isFixedScale)
										return;

									// Update end coordinates
									if (cl.move == ChartLine.Move.Both || cl.move == ChartLine.Move.End)
									{
										// End and start are written in two separate lock blocks,
										// each with its own remove and add, so Move.Both performs
										// two remove-add cycles. anchorOutside blocks both.
										lock (ChartObjects)
										{
											if (ChartObjects.Contains(cl) && !anchorOutside)
											{
												ChartObjects.Remove(cl);

												if (EquidistantBars)
													cl.endBarDouble = newEndBarDouble;
												else
													cl.EndTime = newEndTime;

												// EndY is written together with the end's time or
												// bar.
												cl.EndY = newEndValue;
												ChartObjects.Add(cl);
												changed = true;
											}
										}
									}

									// Also update start coordinates
									if (cl.move == ChartLine.Move.Both || cl.move == ChartLine.Move.Start)
									{
										lock (ChartObjects)
										{
											if (ChartObjects.Contains(cl) && !anchorOutside)
											{
												ChartObjects.Remove(cl);

												if (EquidistantBars)
													cl.startBarDouble = newStartBarDouble;
												else
													cl.Time = newStartTime;

												cl.Y = newStartValue;
												ChartObjects.Add(cl);
												changed = true;
											}
										}
									}
								}

								// Arrange only runs if at least one of the writes above happened.
								if (changed)
									Arrange();
							}

							else if (selectedObject is ChartMarker)
							{
								// A marker has one anchor. The rejection parses as off-chart OR
								// (value outside [min, max) AND AutoScale AND not fixed). An
								// off-chart anchor therefore always rejects the move, while an
								// out-of-range value does so only for autoscaled markers.
								ChartMarker cm = (ChartMarker) selectedObject;
								int newStartY = e.Y - mouseDownY + panel.GetYByValue(orgStartY, cm.ScaleJustification);
								double newStartValue = 0;
								DateTime newStartTime = Cbi.Globals.MinDate;
								double newStartBarDouble = -1.0;

								GetTimeBarValueSnapMode(panel, e.X, newStartY, ref newStartTime, ref newStartBarDouble, out newStartValue, false, selectedObject.ScaleJustification, false);

								if (!IsAnchorOnChart(newStartTime, newStartBarDouble, true)
										|| (newStartValue < panel.GetMin(selectedObject.ScaleJustification) || newStartValue >= panel.GetMax(selectedObject.ScaleJustification)) && cm.AutoScale && !isFixedScale)
									return;

								lock (ChartObjects)
								{
									if (ChartObjects.Contains(cm))
									{
										ChartObjects.Remove(cm);

										if (EquidistantBars)
											cm.startBarDouble = newStartBarDouble;
										else
											cm.Time = newStartTime;

										cm.Y = newStartValue;

										ChartObjects.Add(cm);
									}
								}

								Arrange();
							}

							else if (selectedObject is ChartEllipse)
							{
								// Ellipses use ChartShape move modes that split the anchors.
								// StartBar and EndBar move an anchor in time, StartValue and
								// EndValue move it in value, and Move.All moves everything.
								ChartShape chartShape = (ChartShape) selectedObject;

								// Time candidates for both ellipse anchors, shifted by
								// GetNewMoveTime from their snapshots.
								DateTime newStartTime = EquidistantBars ? Cbi.Globals.MinDate : GetNewMoveTime(orgStartTime, GetTimeByX(mouseDownX), GetTimeByX(e.X));
								DateTime newEndTime = EquidistantBars ? Cbi.Globals.MinDate : GetNewMoveTime(chartShape.orgEndTime, GetTimeByX(mouseDownX), GetTimeByX(e.X));

								int newStartY = e.Y - mouseDownY + panel.GetYByValue(orgStartY, chartShape.ScaleJustification);
								int newEndY = e.Y - mouseDownY + panel.GetYByValue(chartShape.orgEndY, chartShape.ScaleJustification);

								double newStartValue = 0;
								double newEndValue = 0;

								double newStartBarDouble = !EquidistantBars ? -1 : orgStartBarDouble + GetBarDoubleByX(e.X) - GetBarDoubleByX(mouseDownX);
								double newEndBarDouble = !EquidistantBars ? -1 : chartShape.orgEndBarDouble + GetBarDoubleByX(e.X) - GetBarDoubleByX(mouseDownX);

								bool isStartAnchorOutside = GetXByTime(orgStartTime) + (e.X - mouseDownX) < GetXByTime(selectedObject.GetBaseBars(this).GetTime(0));
								bool isEndAnchorOutside = GetXByTime(chartShape.orgEndTime) + (e.X - mouseDownX) < GetXByTime(selectedObject.GetBaseBars(this).GetTime(0));

								bool anchorOutside;
								if (EquidistantBars)
								{
									anchorOutside = newStartBarDouble < 0
											&& (chartShape.move == ChartShape.Move.All || chartShape.move == ChartShape.Move.StartBar)
										|| newEndBarDouble < 0
											&& (chartShape.move == ChartShape.Move.All || chartShape.move == ChartShape.Move.EndBar);
								}
								else
								{
									anchorOutside = (chartShape.move == ChartShape.Move.All || chartShape.move == ChartShape.Move.StartBar) && isStartAnchorOutside
										|| (chartShape.move == ChartShape.Move.All || chartShape.move == ChartShape.Move.EndBar) && isEndAnchorOutside;
								}

								GetTimeBarValueSnapMode(panel, e.X, newStartY, ref newStartTime, ref newStartBarDouble, out newStartValue, chartShape.move == ChartShape.Move.All, selectedObject.ScaleJustification, false);
								GetTimeBarValueSnapMode(panel, e.X, newEndY, ref newEndTime, ref newEndBarDouble, out newEndValue, chartShape.move == ChartShape.Move.All, selectedObject.ScaleJustification, false);

								// Both values are checked against [min, max). Both snapped anchors
								// must also be on the chart, including anchors the move mode
								// leaves untouched.
								if (newStartValue < panel.GetMin(chartShape.ScaleJustification) || newStartValue >= panel.GetMax(chartShape.ScaleJustification))
								{
									if (chartShape.AutoScale && !isFixedScale)
										return;
								}

								if (newEndValue < panel.GetMin(chartShape.ScaleJustification) || newEndValue >= panel.GetMax(chartShape.ScaleJustification))
								{
									if (chartShape.AutoScale && !isFixedScale)
										return;
								}

								if (!IsAnchorOnChart(newEndTime, newEndBarDouble, true))
									return;

								if (!IsAnchorOnChart(newStartTime, newStartBarDouble, true))
									return;

								// The time or bar writes for the end, and below for the start, are
								// guarded by anchorOutside. The value writes follow their own move
								// modes.
								if (chartShape.move == ChartShape.Move.All || chartShape.move == ChartShape.Move.EndBar)
								{
									lock (ChartObjects)
									{
										if (ChartObjects.Contains(chartShape) && !anchorOutside)
										{
											ChartObjects.Remove(chartShape);

											if (EquidistantBars)
												chartShape.endBarDouble = newEndBarDouble;
											else
												chartShape.EndTime = newEndTime;

											ChartObjects.Add(chartShape);
										}
									}
								}

								// EndY is assigned outside the lock and whether or not
								// anchorOutside is set. Y below is written only when anchorOutside
								// is false.
								if (chartShape.move == ChartShape.Move.All || chartShape.move == ChartShape.Move.EndValue)
									chartShape.EndY = newEndValue;

								if (chartShape.move == ChartShape.Move.All || chartShape.move == ChartShape.Move.StartBar)
								{
									lock (ChartObjects)
									{
										if (ChartObjects.Contains(chartShape) && !anchorOutside)
										{
											ChartObjects.Remove(chartShape);

											if (EquidistantBars)
												chartShape.startBarDouble = newStartBarDouble;
											else
												chartShape.Time = newStartTime;

											ChartObjects.Add(chartShape);
										}
									}
								}

								if (!anchorOutside)
								{
									if (chartShape.move == ChartShape.Move.All || chartShape.move == ChartShape.Move.StartValue)
										chartShape.Y = newStartValue;
								}

								Arrange();
							}

							else if (selectedObject is ChartRectangle)
							{
								// A rectangle has four corners, each snapped separately: start
								// time with start Y (newStartValue), start time with end Y
								// (newCornerValue1), end time with start Y (newEndValue), and end
								// time with end Y (newCornerValue2). The duplicated time and bar
								// variables are separate because each snap call can rewrite its
								// own pair through ref.
								ChartRectangle chartRectangle = (ChartRectangle) selectedObject;

								int newStartY = e.Y - mouseDownY + panel.GetYByValue(orgStartY, chartRectangle.ScaleJustification);
								int newEndY = e.Y - mouseDownY + panel.GetYByValue(chartRectangle.orgEndY, chartRectangle.ScaleJustification);

								double newStartValue = 0;
								double newEndValue = 0;
								double newCornerValue1 = 0;
								double newCornerValue2 = 0;

								DateTime newStartTime = EquidistantBars ? Cbi.Globals.MinDate : GetNewMoveTime(orgStartTime, GetTimeByX(mouseDownX), GetTimeByX(e.X));
								DateTime newStartTime2 = EquidistantBars ? Cbi.Globals.MinDate : GetNewMoveTime(orgStartTime, GetTimeByX(mouseDownX), GetTimeByX(e.X));
								DateTime newEndTime = EquidistantBars ? Cbi.Globals.MinDate : GetNewMoveTime(chartRectangle.orgEndTime, GetTimeByX(mouseDownX), GetTimeByX(e.X));
								DateTime newEndTime2 = EquidistantBars ? Cbi.Globals.MinDate : GetNewMoveTime(chartRectangle.orgEndTime, GetTimeByX(mouseDownX), GetTimeByX(e.X));

								double newStartBarDouble = !EquidistantBars ? -1 : orgStartBarDouble + GetBarDoubleByX(e.X) - GetBarDoubleByX(mouseDownX);
								double newStartBarDouble2 = !EquidistantBars ? -1 : orgStartBarDouble + GetBarDoubleByX(e.X) - GetBarDoubleByX(mouseDownX);
								double newEndBarDouble = !EquidistantBars ? -1 : chartRectangle.orgEndBarDouble + GetBarDoubleByX(e.X) - GetBarDoubleByX(mouseDownX);
								double newEndBarDouble2 = !EquidistantBars ? -1 : chartRectangle.orgEndBarDouble + GetBarDoubleByX(e.X) - GetBarDoubleByX(mouseDownX);

								// These use only the original start and end times, so all four
								// corners share two outside tests.
								bool isStartAnchorOutside = GetXByTime(orgStartTime) + (e.X - mouseDownX) < GetXByTime(selectedObject.GetBaseBars(this).GetTime(0));
								bool isEndAnchorOutside = GetXByTime(chartRectangle.orgEndTime) + (e.X - mouseDownX) < GetXByTime(selectedObject.GetBaseBars(this).GetTime(0));

								bool anchorOutside;
								if (EquidistantBars)
								{
									anchorOutside = newStartBarDouble < 0
											&& (chartRectangle.move == ChartShape.Move.All || chartRectangle.move == ChartShape.Move.StartBarStartValue || chartRectangle.move == ChartShape.Move.StartBarEndValue)
										|| newEndBarDouble < 0
											&& (chartRectangle.move == ChartShape.Move.All || chartRectangle.move == ChartShape.Move.EndBarStartValue || chartRectangle.move == ChartShape.Move.EndBarEndValue);
								}
								else
								{
									anchorOutside = (chartRectangle.move == ChartShape.Move.All || chartRectangle.move == ChartShape.Move.StartBarStartValue || chartRectangle.move == ChartShape.Move.StartBarEndValue) && isStartAnchorOutside
										|| (chartRectangle.move == ChartShape.Move.All || chartRectangle.move == ChartShape.Move.EndBarStartValue || chartRectangle.move == ChartShape.Move.EndBarEndValue) && isEndAnchorOutside;
								}

								// There are two calls per time anchor: the first of each pair uses
								// the start Y and the second the end Y.
								GetTimeBarValueSnapMode(panel, e.X, newStartY, ref newStartTime, ref newStartBarDouble, out newStartValue, chartRectangle.move == ChartShape.Move.All, selectedObject.ScaleJustification, false);
								GetTimeBarValueSnapMode(panel, e.X, newEndY, ref newStartTime2, ref newStartBarDouble2, out newCornerValue1, chartRectangle.move == ChartShape.Move.All, selectedObject.ScaleJustification, false);

								GetTimeBarValueSnapMode(panel, e.X, newStartY, ref newEndTime, ref newEndBarDouble, out newEndValue, chartRectangle.move == ChartShape.Move.All, selectedObject.ScaleJustification, false);
								GetTimeBarValueSnapMode(panel, e.X, newEndY, ref newEndTime2, ref newEndBarDouble2, out newCornerValue2, chartRectangle.move == ChartShape.Move.All, selectedObject.ScaleJustification, false);

								// Every corner must be on the chart in time or bar. Each value
								// must also be in [min, max), unless the rectangle does not
								// autoscale or its scale is fixed. The first failure returns.
								if (!IsAnchorOnChart(newStartTime, newStartBarDouble, true))
									return;

								if (newStartValue < panel.GetMin(chartRectangle.ScaleJustification) || newStartValue >= panel.GetMax(chartRectangle.ScaleJustification))
								{
									if (chartRectangle.AutoScale && !isFixedScale)
										return;
								}

								if (!IsAnchorOnChart(newStartTime2, newStartBarDouble2, true))
									return;

								if (newCornerValue1 < panel.GetMin(chartRectangle.ScaleJustification) || newCornerValue1 >= panel.GetMax(chartRectangle.ScaleJustification))
								{
									if (chartRectangle.AutoScale && !isFixedScale)
										return;
								}

								if (!IsAnchorOnChart(newEndTime, newEndBarDouble, true))
									return;

								if (newEndValue < panel.GetMin(chartRectangle.ScaleJustification) || newEndValue >= panel.GetMax(chartRectangle.ScaleJustification))
								{
									if (chartRectangle.AutoScale && !isFixedScale)
										return;
								}

								if (!IsAnchorOnChart(newEndTime2, newEndBarDouble2, true))
									return;
								if (newCornerValue2 < panel.GetMin(chartRectangle.ScaleJustification) || newCornerValue2 >= panel.GetMax(chartRectangle.ScaleJustification))
								{
									if (chartRectangle.AutoScale && !isFixedScale)
										return;
								}

								// Each corner mode writes one time-or-bar field and one value.
								// StartBarStartValue writes the start and Y, StartBarEndValue the
								// start and EndY, EndBarStartValue the end and Y, and
								// EndBarEndValue the end and EndY. Move.All runs all four blocks
								// in order, so the last writes of the start bar, Y and EndY win.
								if (chartRectangle.move == ChartShape.Move.All || chartRectangle.move == ChartShape.Move.StartBarStartValue)
								{
									lock (ChartObjects)
									{
										if (ChartObjects.Contains(chartRectangle) && !anchorOutside)
										{
											ChartObjects.Remove(chartRectangle);

											if (EquidistantBars)
												chartRectangle.startBarDouble = newStartBarDouble;
											else
												chartRectangle.Time = newStartTime;

											chartRectangle.Y = newStartValue;

											ChartObjects.Add(chartRectangle);
										}
									}
								}

								if (chartRectangle.move == ChartShape.Move.All || chartRectangle.move == ChartShape.Move.StartBarEndValue)
								{
									lock (ChartObjects)
									{
										if (ChartObjects.Contains(chartRectangle) && !anchorOutside)
										{
											ChartObjects.Remove(chartRectangle);

											if (EquidistantBars)
												chartRectangle.startBarDouble = newStartBarDouble2;
											else
												chartRectangle.Time = newStartTime2;

											chartRectangle.EndY = newCornerValue1;

											ChartObjects.Add(chartRectangle);
										}
									}
								}

								if (chartRectangle.move == ChartShape.Move.All || chartRectangle.move == ChartShape.Move.EndBarStartValue)
								{
									lock (ChartObjects)
									{
										if (ChartObjects.Contains(chartRectangle) && !anchorOutside)
										{
											ChartObjects.Remove(chartRectangle);

											if (EquidistantBars)
												chartRectangle.endBarDouble = newEndBarDouble;
											else
												chartRectangle.EndTime = newEndTime;

											chartRectangle.Y = newEndValue;

											ChartObjects.Add(chartRectangle);
										}
									}
								}

								if (chartRectangle.move == ChartShape.Move.All || chartRectangle.move == ChartShape.Move.EndBarEndValue)
								{
									lock (ChartObjects)
									{
										if (ChartObjects.Contains(chartRectangle) && !anchorOutside)
										{
											ChartObjects.Remove(chartRectangle);

											if (EquidistantBars)
												chartRectangle.endBarDouble = newEndBarDouble2;
											else
												chartRectangle.EndTime = newEndTime2;

											chartRectangle.EndY = newCornerValue2;

											ChartObjects.Add(chartRectangle);
										}
									}
								}

								// Arrange runs even when no corner block was entered.
								Arrange();
							}

							else if (selectedObject is ChartTrendChannel)
							{
								// Compute potential positions for anchors, start with basic container movement
								ChartTrendChannel chartTrendChannel = (ChartTrendChannel) selectedObject;

								// Trend channel: three anchors moved from their snapshots just as
								// for the pitchfork, with Start, Middle and End move modes.
								int newStartY = e.Y - mouseDownY + panel.GetYByValue(orgStartY, selectedObject.ScaleJustification);
								int newMiddleY = e.Y - mouseDownY + panel.GetYByValue(chartTrendChannel.orgMiddleY, selectedObject.ScaleJustification);
								int newEndY = e.Y - mouseDownY + panel.GetYByValue(chartTrendChannel.orgEndY, selectedObject.ScaleJustification);

								double newStartValue = 0;
								double newMiddleValue = 0;
								double newEndValue = 0;

								DateTime newStartTime = EquidistantBars ? Cbi.Globals.MinDate : GetNewMoveTime(orgStartTime, GetTimeByX(mouseDownX), GetTimeByX(e.X));
								DateTime newMiddleTime = EquidistantBars ? Cbi.Globals.MinDate : GetNewMoveTime(chartTrendChannel.orgMiddleTime, GetTimeByX(mouseDownX), GetTimeByX(e.X));
								DateTime newEndTime = EquidistantBars ? Cbi.Globals.MinDate : GetNewMoveTime(chartTrendChannel.orgEndTime, GetTimeByX(mouseDownX), GetTimeByX(e.X));

								double newStartBarDouble = !EquidistantBars ? -1 : orgStartBarDouble + GetBarDoubleByX(e.X) - GetBarDoubleByX(mouseDownX);
								double newMiddleBarDouble = !EquidistantBars ? -1 : chartTrendChannel.orgMiddleBarDouble + GetBarDoubleByX(e.X) - GetBarDoubleByX(mouseDownX);
								double newEndBarDouble = !EquidistantBars ? -1 : chartTrendChannel.orgEndBarDouble + GetBarDoubleByX(e.X) - GetBarDoubleByX(mouseDownX);

								int newStartX = GetXByTime(orgStartTime) + (e.X - mouseDownX);
								int newMiddleX = GetXByTime(chartTrendChannel.orgMiddleTime) + (e.X - mouseDownX);
								int newEndX = GetXByTime(chartTrendChannel.orgEndTime) + (e.X - mouseDownX);

								bool isStartAnchorOutside = newStartX < GetXByTime(selectedObject.GetBaseBars(this).GetTime(0));
								bool isMiddleAnchorOutside = newMiddleX < GetXByTime(selectedObject.GetBaseBars(this).GetTime(0));
								bool isEndAnchorOutside = newEndX < GetXByTime(selectedObject.GetBaseBars(this).GetTime(0));

								bool anchorOutside;
								if (EquidistantBars)
								{
									anchorOutside = newStartBarDouble < 0
											&& (chartTrendChannel.move == ChartTrendChannel.Move.All || chartTrendChannel.move == ChartTrendChannel.Move.Start)
										|| newMiddleBarDouble < 0
											&& (chartTrendChannel.move == ChartTrendChannel.Move.All || chartTrendChannel.move == ChartTrendChannel.Move.Middle)
										|| newEndBarDouble < 0
											&& (chartTrendChannel.move == ChartTrendChannel.Move.All || chartTrendChannel.move == ChartTrendChannel.Move.End);
								}
								else
								{
									anchorOutside = (chartTrendChannel.move == ChartTrendChannel.Move.All || chartTrendChannel.move == ChartTrendChannel.Move.Start)
											&& isStartAnchorOutside
										|| (chartTrendChannel.move == ChartTrendChannel.Move.All || chartTrendChannel.move == ChartTrendChannel.Move.Middle)
											&& isMiddleAnchorOutside
										|| (chartTrendChannel.move == ChartTrendChannel.Move.All || chartTrendChannel.move == ChartTrendChannel.Move.End)
											&& isEndAnchorOutside;
								}

								GetTimeBarValueSnapMode(panel, e.X, newStartY, ref newStartTime, ref newStartBarDouble, out newStartValue, chartTrendChannel.move == ChartTrendChannel.Move.All, selectedObject.ScaleJustification, false);
								GetTimeBarValueSnapMode(panel, e.X, newMiddleY, ref newMiddleTime, ref newMiddleBarDouble, out newMiddleValue, chartTrendChannel.move == ChartTrendChannel.Move.All, selectedObject.ScaleJustification, false);
								GetTimeBarValueSnapMode(panel, e.X, newEndY, ref newEndTime, ref newEndBarDouble, out newEndValue, chartTrendChannel.move == ChartTrendChannel.Move.All, selectedObject.ScaleJustification, false);

								// modifiedStartY is the value of the fourth, implied point: the
								// end plus the start-to-middle offset. With start 100, middle 104
								// and end 110 it is 114. For an autoscaled channel on a non-fixed
								// scale, it must also be inside the panel range.
								double modifiedStartY = newEndValue + (newMiddleValue - newStartValue);

								if (newStartValue < panel.GetMin(chartTrendChannel.ScaleJustification) || newStartValue >= panel.GetMax(chartTrendChannel.ScaleJustification))
								{
									if (chartTrendChannel.AutoScale && !isFixedScale)
										return;
								}

								if (newMiddleValue < panel.GetMin(chartTrendChannel.ScaleJustification) || newMiddleValue >= panel.GetMax(chartTrendChannel.ScaleJustification))
								{
									if (chartTrendChannel.AutoScale && !isFixedScale)
										return;
								}

								if (newEndValue < panel.GetMin(chartTrendChannel.ScaleJustification) || newEndValue >= panel.GetMax(chartTrendChannel.ScaleJustification))
								{
									if (chartTrendChannel.AutoScale && !isFixedScale)
										return;
								}

								if (modifiedStartY < panel.GetMin(chartTrendChannel.ScaleJustification) || modifiedStartY >= panel.GetMax(chartTrendChannel.ScaleJustification))
								{
									if (chartTrendChannel.AutoScale && !isFixedScale)
										return;
								}

								lock (ChartObjects)
								{
									// Only plot object if, after the modification, none of the anchor points are outside the chart
									if (ChartObjects.Contains(chartTrendChannel) && !anchorOutside)
									{
										// The channel's anchors are written under the same
										// remove-modify-add pattern, each guarded by
										// IsAnchorOnChart. Unlike the pitchfork, values are not
										// tick-rounded.
										ChartObjects.Remove(chartTrendChannel);

										// Potentially update start coordinates
										if (chartTrendChannel.move == ChartTrendChannel.Move.All || chartTrendChannel.move == ChartTrendChannel.Move.Start)
										{
											if (IsAnchorOnChart(newStartTime, newStartBarDouble, true))
											{
												if (EquidistantBars)
													chartTrendChannel.startBarDouble = newStartBarDouble;
												else
													chartTrendChannel.Time = newStartTime;

												chartTrendChannel.Y = newStartValue;
											}
										}

										// Potentially update middle coordinates
										if (chartTrendChannel.move == ChartTrendChannel.Move.All || chartTrendChannel.move == ChartTrendChannel.Move.Middle)
											if (IsAnchorOnChart(newMiddleTime, newMiddleBarDouble, true))
											{
												if (EquidistantBars)
													chartTrendChannel.middleBarDouble = newMiddleBarDouble;
												else
													chartTrendChannel.MiddleTime = newMiddleTime;

												chartTrendChannel.MiddleY = newMiddleValue;
											}

										// Potentially update end coordinates
										if (chartTrendChannel.move == ChartTrendChannel.Move.All || chartTrendChannel.move == ChartTrendChannel.Move.End)
											if (IsAnchorOnChart(newEndTime, newEndBarDouble, true))
											{
												if (EquidistantBars)
													chartTrendChannel.endBarDouble = newEndBarDouble;
												else
													chartTrendChannel.EndTime = newEndTime;

												chartTrendChannel.EndY = newEndValue;
											}

										ChartObjects.Add(chartTrendChannel);
									}
								}

								Arrange();
							}

							else if (selectedObject is ChartTriangle)
							{
								// Compute potential positions for anchors, start with basic container movement
								ChartTriangle chartTriangle = (ChartTriangle) selectedObject;

								// Triangle: same three-anchor scheme with Start, Middle and End
								// anchor modes. There is no panel-range check and no tick
								// rounding, only the anchorOutside and per-anchor IsAnchorOnChart
								// guards.
								int newStartY = e.Y - mouseDownY + panel.GetYByValue(orgStartY, selectedObject.ScaleJustification);
								int newMiddleY = e.Y - mouseDownY + panel.GetYByValue(chartTriangle.orgMiddleY, selectedObject.ScaleJustification);
								int newEndY = e.Y - mouseDownY + panel.GetYByValue(chartTriangle.orgEndY, selectedObject.ScaleJustification);

								double newStartValue = 0;
								double newMiddleValue = 0;
								double newEndValue = 0;

								DateTime newStartTime = EquidistantBars ? Cbi.Globals.MinDate : GetNewMoveTime(orgStartTime, GetTimeByX(mouseDownX), GetTimeByX(e.X));
								DateTime newMiddleTime = EquidistantBars ? Cbi.Globals.MinDate : GetNewMoveTime(chartTriangle.orgMiddleTime, GetTimeByX(mouseDownX), GetTimeByX(e.X));
								DateTime newEndTime = EquidistantBars ? Cbi.Globals.MinDate : GetNewMoveTime(chartTriangle.orgEndTime, GetTimeByX(mouseDownX), GetTimeByX(e.X));

								double newStartBarDouble = !EquidistantBars ? -1 : orgStartBarDouble + GetBarDoubleByX(e.X) - GetBarDoubleByX(mouseDownX);
								double newMiddleBarDouble = !EquidistantBars ? -1 : chartTriangle.orgMiddleBarDouble + GetBarDoubleByX(e.X) - GetBarDoubleByX(mouseDownX);
								double newEndBarDouble = !EquidistantBars ? -1 : chartTriangle.orgEndBarDouble + GetBarDoubleByX(e.X) - GetBarDoubleByX(mouseDownX);

								bool isStartAnchorOutside = GetXByTime(orgStartTime) + (e.X - mouseDownX) < GetXByTime(selectedObject.GetBaseBars(this).GetTime(0));
								bool isMiddleAnchorOutside = GetXByTime(chartTriangle.orgMiddleTime) + (e.X - mouseDownX) < GetXByTime(selectedObject.GetBaseBars(this).GetTime(0));
								bool isEndAnchorOutside = GetXByTime(chartTriangle.orgEndTime) + (e.X - mouseDownX) < GetXByTime(selectedObject.GetBaseBars(this).GetTime(0));

								bool anchorOutside;
								if (EquidistantBars)
								{
									anchorOutside = newStartBarDouble < 0
											&& (chartTriangle.move == ChartTriangle.Move.All || chartTriangle.move == ChartTriangle.Move.StartAnchor)
										|| newMiddleBarDouble < 0
											&& (chartTriangle.move == ChartTriangle.Move.All || chartTriangle.move == ChartTriangle.Move.MiddleAnchor)
										|| newEndBarDouble < 0
											&& (chartTriangle.move == ChartTriangle.Move.All || chartTriangle.move == ChartTriangle.Move.EndAnchor);
								}
								else
								{
									anchorOutside = (chartTriangle.move == ChartTriangle.Move.All || chartTriangle.move == ChartTriangle.Move.StartAnchor)
											&& isStartAnchorOutside
										|| (chartTriangle.move == ChartTriangle.Move.All || chartTriangle.move == ChartTriangle.Move.MiddleAnchor)
											&& isMiddleAnchorOutside
										|| (chartTriangle.move == ChartTriangle.Move.All || chartTriangle.move == ChartTriangle.Move.EndAnchor)
											&& isEndAnchorOutside;
								}

								GetTimeBarValueSnapMode(panel, e.X, newStartY, ref newStartTime, ref newStartBarDouble, out newStartValue, chartTriangle.move == ChartTriangle.Move.All, selectedObject.ScaleJustification, false);
								GetTimeBarValueSnapMode(panel, e.X, newMiddleY, ref newMiddleTime, ref newMiddleBarDouble, out newMiddleValue, chartTriangle.move == ChartTriangle.Move.All, selectedObject.ScaleJustification, false);
								GetTimeBarValueSnapMode(panel, e.X, newEndY, ref newEndTime, ref newEndBarDouble, out newEndValue, chartTriangle.move == ChartTriangle.Move.All, selectedObject.ScaleJustification, false);

								// Only update the object's anchors if none of them is going to be outside the chart
								lock (ChartObjects)
								{
									if (ChartObjects.Contains(chartTriangle) && !anchorOutside)
									{
										ChartObjects.Remove(chartTriangle);

										// Potentially update start coordinates
										if (chartTriangle.move == ChartTriangle.Move.All || chartTriangle.move == ChartTriangle.Move.StartAnchor)
										{
											if (IsAnchorOnChart(newStartTime, newStartBarDouble, true))
											{
												if (EquidistantBars)
													chartTriangle.startBarDouble = newStartBarDouble;
												else
													chartTriangle.Time = newStartTime;

												chartTriangle.Y = newStartValue;
											}
										}

										// Potentially update middle coordinates
										if (chartTriangle.move == ChartTriangle.Move.All || chartTriangle.move == ChartTriangle.Move.MiddleAnchor)
											if (IsAnchorOnChart(newMiddleTime, newMiddleBarDouble, true))
											{
												if (EquidistantBars)
													chartTriangle.middleBarDouble = newMiddleBarDouble;
												else
													chartTriangle.MiddleTime = newMiddleTime;

												chartTriangle.MiddleY = newMiddleValue;
											}

										// Potentially update end coordinates
										if (chartTriangle.move == ChartTriangle.Move.All || chartTriangle.move == ChartTriangle.Move.EndAnchor)
											if (IsAnchorOnChart(newEndTime, newEndBarDouble, true))
											{
												if (EquidistantBars)
													chartTriangle.endBarDouble = newEndBarDouble;
												else
													chartTriangle.EndTime = newEndTime;

												chartTriangle.EndY = newEndValue;
											}

										ChartObjects.Add(chartTriangle);
									}
								}

								Arrange();
							}

							else if (selectedObject is ChartRuler)
							{
								// Compute potential positions for anchors, start with basic container movement
								ChartRuler chartRuler = (ChartRuler) selectedObject;

								// Ruler: same three-anchor scheme. On time-based charts its middle
								// is stored in Anchor3Time and its end in Anchor2Time.
								int newStartY = e.Y - mouseDownY + panel.GetYByValue(orgStartY, selectedObject.ScaleJustification);
								int newMiddleY = e.Y - mouseDownY + panel.GetYByValue(chartRuler.orgMiddleY, selectedObject.ScaleJustification);
								int newEndY = e.Y - mouseDownY + panel.GetYByValue(chartRuler.orgEndY, selectedObject.ScaleJustification);

								double newStartValue = 0;
								double newMiddleValue = 0;
								double newEndValue = 0;

								DateTime newStartTime = EquidistantBars ? Cbi.Globals.MinDate : GetNewMoveTime(orgStartTime, GetTimeByX(mouseDownX), GetTimeByX(e.X));
								DateTime newMiddleTime = EquidistantBars ? Cbi.Globals.MinDate : GetNewMoveTime(chartRuler.orgMiddleTime, GetTimeByX(mouseDownX), GetTimeByX(e.X));
								DateTime newEndTime = EquidistantBars ? Cbi.Globals.MinDate : GetNewMoveTime(chartRuler.orgEndTime, GetTimeByX(mouseDownX), GetTimeByX(e.X));

								double newStartBarDouble = !EquidistantBars ? -1 : orgStartBarDouble + GetBarDoubleByX(e.X) - GetBarDoubleByX(mouseDownX);
								double newMiddleBarDouble = !EquidistantBars ? -1 : chartRuler.orgMiddleBarDouble + GetBarDoubleByX(e.X) - GetBarDoubleByX(mouseDownX);
								double newEndBarDouble = !EquidistantBars ? -1 : chartRuler.orgEndBarDouble + GetBarDoubleByX(e.X) - GetBarDoubleByX(mouseDownX);

								bool isStartAnchorOutside = GetXByTime(orgStartTime) + (e.X - mouseDownX) < GetXByTime(selectedObject.GetBaseBars(this).GetTime(0));
								bool isMiddleAnchorOutside = GetXByTime(chartRuler.orgMiddleTime) + (e.X - mouseDownX) < GetXByTime(selectedObject.GetBaseBars(this).GetTime(0));
								bool isEndAnchorOutside = GetXByTime(chartRuler.orgEndTime) + (e.X - mouseDownX) < GetXByTime(selectedObject.GetBaseBars(this).GetTime(0));

								bool anchorOutside;
								if (EquidistantBars)
								{
									anchorOutside = newStartBarDouble < 0 && (chartRuler.move == ChartRuler.Move.All || chartRuler.move == ChartRuler.Move.Start)
										|| newMiddleBarDouble < 0 && (chartRuler.move == ChartRuler.Move.All || chartRuler.move == ChartRuler.Move.Middle)
										|| newEndBarDouble < 0 && (chartRuler.move == ChartRuler.Move.All || chartRuler.move == ChartRuler.Move.End);
								}
								else
								{
									anchorOutside = (chartRuler.move == ChartRuler.Move.All || chartRuler.move == ChartRuler.Move.Start)
											&& isStartAnchorOutside
										|| (chartRuler.move == ChartRuler.Move.All || chartRuler.move == ChartRuler.Move.Middle)
											&& isMiddleAnchorOutside
										|| (chartRuler.move == ChartRuler.Move.All || chartRuler.move == ChartRuler.Move.End)
											&& isEndAnchorOutside;
								}

								GetTimeBarValueSnapMode(panel, e.X, newStartY, ref newStartTime, ref newStartBarDouble, out newStartValue, chartRuler.move == ChartRuler.Move.All, selectedObject.ScaleJustification, false);
								GetTimeBarValueSnapMode(panel, e.X, newMiddleY, ref newMiddleTime, ref newMiddleBarDouble, out newMiddleValue, chartRuler.move == ChartRuler.Move.All, selectedObject.ScaleJustification, false);
								GetTimeBarValueSnapMode(panel, e.X, newEndY, ref newEndTime, ref newEndBarDouble, out newEndValue, chartRuler.move == ChartRuler.Move.All, selectedObject.ScaleJustification, false);

								lock (ChartObjects)
								{
									// Only plot object if, after the modification, none of the anchor points are outside the chart
									if (ChartObjects.Contains(chartRuler) && !anchorOutside)
									{
										// Start and middle are accepted through IsAnchorOnBars,
										// the end through IsAnchorOnChart with true, so the end
										// passes a different test from the other two anchors.
										ChartObjects.Remove(chartRuler);

										// Potentially update start coordinates
										if (chartRuler.move == ChartRuler.Move.All || chartRuler.move == ChartRuler.Move.Start)
											if (IsAnchorOnBars(newStartTime, newStartBarDouble))
											{
												if (EquidistantBars)
													chartRuler.startBarDouble = newStartBarDouble;
												else
													chartRuler.Time = newStartTime;

												chartRuler.Y = newStartValue;
											}

										// Potentially update middle coordinates
										if (chartRuler.move == ChartRuler.Move.All || chartRuler.move == ChartRuler.Move.Middle)
											if (IsAnchorOnBars(newMiddleTime, newMiddleBarDouble))
											{
												if (EquidistantBars)
													chartRuler.middleBarDouble = newMiddleBarDouble;
												else
													chartRuler.Anchor3Time = newMiddleTime;

												chartRuler.MiddleY = newMiddleValue;
											}

										// Potentially update end coordinates
										if (chartRuler.move == ChartRuler.Move.All || chartRuler.move == ChartRuler.Move.End)
											if (IsAnchorOnChart(newEndTime, newEndBarDouble, true))
											{
												if (EquidistantBars)
													chartRuler.endBarDouble = newEndBarDouble;
												else
													chartRuler.Anchor2Time = newEndTime;

												chartRuler.EndY = newEndValue;
											}

										ChartObjects.Add(chartRuler);
									}
								}

								Arrange();
							}

							else if (selectedObject is GannFan)
							{
								// A Gann fan is moved by one anchor. It is accepted when that
								// anchor is on the chart and either its value is in [min, max), or
								// the fan does not autoscale, or the scale is fixed. Otherwise the
								// handler returns.
								GannFan fan = (GannFan)selectedObject;

								DateTime newTime = EquidistantBars ? Cbi.Globals.MinDate : GetNewMoveTime(orgStartTime, GetTimeByX(mouseDownX), GetTimeByX(e.X));
								int newY = e.Y - mouseDownY + panel.GetYByValue(orgStartY, selectedObject.ScaleJustification);

								double newValue = 0;
								double newBarDouble = -1;
								// newBarDouble enters the snap call as -1, and newTime as the
								// moved time or Cbi.Globals.MinDate.
								GetTimeBarValueSnapMode(panel, e.X, newY, ref newTime, ref newBarDouble, out newValue, false, selectedObject.ScaleJustification, false);

								if (IsAnchorOnChart(newTime, newBarDouble, true)
										&& (newValue >= panel.GetMin(selectedObject.ScaleJustification) && newValue < panel.GetMax(selectedObject.ScaleJustification)
											|| !fan.AutoScale || isFixedScale))
								{
									lock (ChartObjects)
									{
										if (ChartObjects.Contains(fan))
										{
											ChartObjects.Remove(fan);

											if (EquidistantBars)
												fan.startBarDouble = newBarDouble;
											else
												fan.Time = newTime;

											fan.Y = newValue;

											ChartObjects.Add(fan);
										}
									}

									Arrange();
								}
								else
									return;
							}

							else if (selectedObject is FibonacciExtensions)
							{
								// Compute potential positions for anchors, start with basic container movement
								FibonacciExtensions fibonacciExtensions = (FibonacciExtensions) selectedObject;

								// Fibonacci extensions follow the pitchfork scheme: three anchors,
								// with Move.Grid governing the end anchor.
								int newStartY = e.Y - mouseDownY + panel.GetYByValue(orgStartY, selectedObject.ScaleJustification);
								int newMiddleY = e.Y - mouseDownY + panel.GetYByValue(fibonacciExtensions.orgMiddleY, selectedObject.ScaleJustification);
								int newEndY = e.Y - mouseDownY + panel.GetYByValue(fibonacciExtensions.orgEndY, selectedObject.ScaleJustification);

								double newStartValue = 0;
								double newMiddleValue = 0;
								double newEndValue = 0;

								DateTime newStartTime = EquidistantBars ? Cbi.Globals.MinDate : GetNewMoveTime(orgStartTime, GetTimeByX(mouseDownX), GetTimeByX(e.X));
								DateTime newMiddleTime = EquidistantBars ? Cbi.Globals.MinDate : GetNewMoveTime(fibonacciExtensions.orgMiddleTime, GetTimeByX(mouseDownX), GetTimeByX(e.X));
								DateTime newEndTime = EquidistantBars ? Cbi.Globals.MinDate : GetNewMoveTime(fibonacciExtensions.orgEndTime, GetTimeByX(mouseDownX), GetTimeByX(e.X));

								double newStartBarDouble = !EquidistantBars ? -1 : orgStartBarDouble + GetBarDoubleByX(e.X) - GetBarDoubleByX(mouseDownX);
								double newMiddleBarDouble = !EquidistantBars ? -1 : fibonacciExtensions.orgMiddleBarDouble + GetBarDoubleByX(e.X) - GetBarDoubleByX(mouseDownX);
								double newEndBarDouble = !EquidistantBars ? -1 : fibonacciExtensions.orgEndBarDouble + GetBarDoubleByX(e.X) - GetBarDoubleByX(mouseDownX);

								bool isAnchorStartOutside = GetXByTime(orgStartTime) + (e.X - mouseDownX) < GetXByTime(selectedObject.GetBaseBars(this).GetTime(0));
								bool isAnchorMiddleOutside = GetXByTime(fibonacciExtensions.orgMiddleTime) + (e.X - mouseDownX) < GetXByTime(selectedObject.GetBaseBars(this).GetTime(0));
								bool isAnchorEndOutside = GetXByTime(fibonacciExtensions.orgEndTime) + (e.X - mouseDownX) < GetXByTime(selectedObject.GetBaseBars(this).GetTime(0));

								bool anchorOutside;
								if (EquidistantBars)
								{
									anchorOutside = newStartBarDouble < 0
											&& (fibonacciExtensions.move == FibonacciExtensions.Move.All || fibonacciExtensions.move == FibonacciExtensions.Move.StartAnchor)
										|| newMiddleBarDouble < 0
											&& (fibonacciExtensions.move == FibonacciExtensions.Move.All || fibonacciExtensions.move == FibonacciExtensions.Move.MiddleAnchor)
										|| newEndBarDouble < 0
											&& (fibonacciExtensions.move == FibonacciExtensions.Move.All || fibonacciExtensions.move == FibonacciExtensions.Move.Grid);
								}
								else
								{
									anchorOutside = (fibonacciExtensions.move == FibonacciExtensions.Move.All || fibonacciExtensions.move == FibonacciExtensions.Move.StartAnchor)
											&& isAnchorStartOutside
										|| (fibonacciExtensions.move == FibonacciExtensions.Move.All || fibonacciExtensions.move == FibonacciExtensions.Move.MiddleAnchor)
											&& isAnchorMiddleOutside
										|| (fibonacciExtensions.move == FibonacciExtensions.Move.All || fibonacciExtensions.move == FibonacciExtensions.Move.Grid)
											&& isAnchorEndOutside;
								}

								GetTimeBarValueSnapMode(panel, e.X, newStartY, ref newStartTime, ref newStartBarDouble, out newStartValue, fibonacciExtensions.move == FibonacciExtensions.Move.All, selectedObject.ScaleJustification, false);
								GetTimeBarValueSnapMode(panel, e.X, newMiddleY, ref newMiddleTime, ref newMiddleBarDouble, out newMiddleValue, fibonacciExtensions.move == FibonacciExtensions.Move.All, selectedObject.ScaleJustification, false);
								GetTimeBarValueSnapMode(panel, e.X, newEndY, ref newEndTime, ref newEndBarDouble, out newEndValue, fibonacciExtensions.move == FibonacciExtensions.Move.All, selectedObject.ScaleJustification, false);

								if (bars != null)
								{
									// For Move.All the start is rounded to the tick size and the
									// other two values keep their original offsets from it.
									// Otherwise each value is rounded separately.
									if (fibonacciExtensions.move == FibonacciExtensions.Move.All)
									{
										// Calculate distance between anchors
										double newdy1 = fibonacciExtensions.orgMiddleY - orgStartY;
										double newdy2 = fibonacciExtensions.orgEndY - orgStartY;

										// Round to a tick
										newStartValue = bars.Instrument.MasterInstrument.Round2TickDecimals(newStartValue);

										// Calculate middle and end values from distances
										newMiddleValue = newStartValue + newdy1;
										newEndValue    = newStartValue + newdy2;
									}
									else
									{
										newMiddleValue = bars.Instrument.MasterInstrument.Round2TickDecimals(newMiddleValue);
										newEndValue    = bars.Instrument.MasterInstrument.Round2TickDecimals(newEndValue);
										newStartValue  = bars.Instrument.MasterInstrument.Round2TickDecimals(newStartValue);
									}
								}

								lock (ChartObjects)
								{
									// Only plot object if, after the modification, none of the anchor points are outside the chart
									if (ChartObjects.Contains(fibonacciExtensions) && !anchorOutside)
									{
										ChartObjects.Remove(fibonacciExtensions);

										// Potentially update start coordinates
										if (fibonacciExtensions.move == FibonacciExtensions.Move.All || fibonacciExtensions.move == FibonacciExtensions.Move.StartAnchor)
										{
											if (IsAnchorOnChart(newStartTime, newStartBarDouble, true))
											{
												if (EquidistantBars)
													fibonacciExtensions.startBarDouble = newStartBarDouble;
												else
													fibonacciExtensions.Time = newStartTime;

												fibonacciExtensions.Y = newStartValue;
											}
										}

										// Potentially update middle coordinates
										if (fibonacciExtensions.move == FibonacciExtensions.Move.All || fibonacciExtensions.move == FibonacciExtensions.Move.MiddleAnchor)
										{
											if (IsAnchorOnChart(newMiddleTime, newMiddleBarDouble, true))
											{
												if (EquidistantBars)
													fibonacciExtensions.middleBarDouble = newMiddleBarDouble;
												else
													fibonacciExtensions.MiddleTime = newMiddleTime;

												fibonacciExtensions.MiddleY = newMiddleValue;
											}
										}

										// Potentially update end coordinates
										if (fibonacciExtensions.move == FibonacciExtensions.Move.All || fibonacciExtensions.move == FibonacciExtensions.Move.Grid)
										{
											if (IsAnchorOnChart(newEndTime, newEndBarDouble, true))
											{
												if (EquidistantBars)
													fibonacciExtensions.endBarDouble = newEndBarDouble;
												else
													fibonacciExtensions.EndTime = newEndTime;

												fibonacciExtensions.EndY = newEndValue;
											}
										}

										ChartObjects.Add(fibonacciExtensions);
									}
								}

								Arrange();
							}

							else if (selectedObject is FibonacciRetracements)
							{
								// Compute potential positions for anchors, start with basic container movement
								FibonacciRetracements chartFib = (FibonacciRetracements) selectedObject;

								// Get some values
								int newStartY = e.Y - mouseDownY + panel.GetYByValue(orgStartY, selectedObject.ScaleJustification);
								// Fibonacci retracements and their subclasses have two anchors,
								// with Start, End and Both modes.
								int newEndY	  = e.Y - mouseDownY + panel.GetYByValue(chartFib.orgEndY, selectedObject.ScaleJustification);
								double newStartValue = 0;
								double newEndValue   = 0;

								DateTime newStartTime = EquidistantBars ? Cbi.Globals.MinDate : GetNewMoveTime(orgStartTime, GetTimeByX(mouseDownX), GetTimeByX(e.X));
								DateTime newEndTime	  = EquidistantBars ? Cbi.Globals.MinDate : GetNewMoveTime(chartFib.orgEndTime, GetTimeByX(mouseDownX), GetTimeByX(e.X));

								double newStartBarDouble = !EquidistantBars ? -1 : orgStartBarDouble + GetBarDoubleByX(e.X) - GetBarDoubleByX(mouseDownX);
								double newEndBarDouble	 = !EquidistantBars ? -1 : chartFib.orgEndBarDouble + GetBarDoubleByX(e.X) - GetBarDoubleByX(mouseDownX);

								bool isAnchorStartOutside = GetXByTime(orgStartTime) + (e.X - mouseDownX) < GetXByTime(selectedObject.GetBaseBars(this).GetTime(0));
								bool isAnchorEndOutside = GetXByTime(chartFib.orgEndTime) + (e.X - mouseDownX) < GetXByTime(selectedObject.GetBaseBars(this).GetTime(0));

								bool anchorOutside;
								if (EquidistantBars)
								{
									anchorOutside = newStartBarDouble < 0
											&& (chartFib.move == FibonacciRetracements.Move.Both || chartFib.move == FibonacciRetracements.Move.Start)
										|| newEndBarDouble < 0
											&& (chartFib.move == FibonacciRetracements.Move.Both || chartFib.move == FibonacciRetracements.Move.End);
								}
								else
								{
									anchorOutside = (chartFib.move == FibonacciRetracements.Move.Both || chartFib.move == FibonacciRetracements.Move.Start) && isAnchorStartOutside
										|| (chartFib.move == FibonacciRetracements.Move.Both || chartFib.move == FibonacciRetracements.Move.End) && isAnchorEndOutside;
								}

								GetTimeBarValueSnapMode(panel, e.X, newStartY, ref newStartTime, ref newStartBarDouble, out newStartValue, chartFib.move == FibonacciRetracements.Move.Both, selectedObject.ScaleJustification, false);
								GetTimeBarValueSnapMode(panel, e.X, newEndY, ref newEndTime, ref newEndBarDouble, out newEndValue, chartFib.move == FibonacciRetracements.Move.Both, selectedObject.ScaleJustification, false);

								// Round the values
								if (bars != null)
								{
									// With Move.Both only the start is tick-rounded, and the end
									// keeps its original distance. Original values 50.0 and 55.0
									// with a new rounded start of 51.5 give an end of 56.5.
									if (chartFib.move == FibonacciRetracements.Move.Both)
									{
										newStartValue = bars.Instrument.MasterInstrument.Round2TickDecimals(newStartValue);

										// Values match, maintain visual distance
										newEndValue   = newStartValue + (chartFib.orgEndY - orgStartY);
									}
									else
									{
										newStartValue = bars.Instrument.MasterInstrument.Round2TickDecimals(newStartValue);
										newEndValue   = bars.Instrument.MasterInstrument.Round2TickDecimals(newEndValue);
									}
								}

								// doShow defaults to true, so only the circle check below can
								// suppress the update.
								bool doShow = true;

								// Circle needs special check
								if (chartFib is FibonacciCircle)
								{
									// FibonacciCircle gets an extra check through
									// IsResizedObjectOutOfChart, which combines original and new
									// anchors by mode. Move.End pairs the original start with the
									// new end, Move.Start pairs the new start with the original
									// end, and Move.Both uses both new anchors. An out-of-chart
									// result for an autoscaled circle on a non-fixed scale keeps
									// the old anchors.
									FibonacciCircle circle = chartFib as FibonacciCircle;
									if (chartFib.move == FibonacciRetracements.Move.End
												&& circle.AutoScale
												&& !isFixedScale
												&& circle.IsResizedObjectOutOfChart(panel, orgStartTime, orgStartY, newEndTime, newEndValue))
									{
										doShow = false;
									}
									else if (chartFib.move == FibonacciRetracements.Move.Start
												&& circle.AutoScale
												&& !isFixedScale
												&& circle.IsResizedObjectOutOfChart(panel, newStartTime, newStartValue, chartFib.orgEndTime, chartFib.orgEndY))
									{
										doShow = false;
									}
									else if (chartFib.move == FibonacciRetracements.Move.Both
												&& circle.AutoScale
												&& !isFixedScale
												&& circle.IsResizedObjectOutOfChart(panel, newStartTime, newStartValue, newEndTime, newEndValue))
									{
										doShow = false;
									}
								}

								lock (ChartObjects)
								{
									// Only plot object if, after the modification, none of the anchor points are outside the chart
									if (ChartObjects.Contains(chartFib))
									{
										// If doShow is false or an anchor is outside, the object
										// stays where it was; Arrange still runs below.
										if (doShow && !anchorOutside)
										{
											ChartObjects.Remove(chartFib);

											// Potentially update end coordinates
											if (chartFib.move == FibonacciRetracements.Move.Both || chartFib.move == FibonacciRetracements.Move.End)
											{
												if (IsAnchorOnChart(newEndTime, newEndBarDouble, true))
												{
													if (EquidistantBars)
														chartFib.endBarDouble = newEndBarDouble;
													else
														chartFib.EndTime = newEndTime;

													chartFib.EndY = newEndValue;
												}
											}

											// Also update start coordinates
											if (chartFib.move == FibonacciRetracements.Move.Both || chartFib.move == FibonacciRetracements.Move.Start)
											{
												if (IsAnchorOnChart(newStartTime, newStartBarDouble, true))
												{
													if (EquidistantBars)
														chartFib.startBarDouble = newStartBarDouble;
													else
														chartFib.Time = newStartTime;

													chartFib.Y = newStartValue;
												}
											}

											ChartObjects.Add(chartFib);
										}
									}
								}

								// Arrange runs whether or not the update was applied.
								Arrange();
							}

							else if (selectedObject is RegressionChannel)
							{
								// Compute potential positions for anchors, start with basic container movement
								RegressionChannel regressionChannel = (RegressionChannel) selectedObject;

								// Regression channels need a non-empty base series, because the
								// time of its last bar is read below.
								Bars regressionChannelBars = regressionChannel.GetBaseBars(this);
								if (regressionChannelBars == null || regressionChannelBars.Count == 0)
									return;

								int newStartY = e.Y - mouseDownY + panel.GetYByValue(orgStartY, selectedObject.ScaleJustification);
								int newEndY = e.Y - mouseDownY + panel.GetYByValue(regressionChannel.orgEndValue, selectedObject.ScaleJustification);

								double newStartValue = 0;
								double newEndValue = 0;

								DateTime newStartTime = EquidistantBars ? Cbi.Globals.MinDate : GetNewMoveTime(orgStartTime, GetTimeByX(mouseDownX), GetTimeByX(e.X));
								DateTime newEndTime = EquidistantBars ? Cbi.Globals.MinDate : GetNewMoveTime(regressionChannel.orgEndTime, GetTimeByX(mouseDownX), GetTimeByX(e.X));

								double newStartBarDouble = !EquidistantBars ? -1 : orgStartBarDouble + GetBarDoubleByX(e.X) - GetBarDoubleByX(mouseDownX);
								double newEndBarDouble = !EquidistantBars ? -1 : regressionChannel.orgEndBarDouble + GetBarDoubleByX(e.X) - GetBarDoubleByX(mouseDownX);

								bool isAnchorStartOutside = GetXByTime(orgStartTime) + (e.X - mouseDownX) < GetXByTime(selectedObject.GetBaseBars(this).GetTime(0));
								bool isAnchorEndOutside = GetXByTime(regressionChannel.orgEndTime) + (e.X - mouseDownX) < GetXByTime(selectedObject.GetBaseBars(this).GetTime(0));

								bool anchorOutside;
								if (EquidistantBars)
								{
									anchorOutside = newStartBarDouble < 0
											&& (regressionChannel.move == RegressionChannel.Move.Both || regressionChannel.move == RegressionChannel.Move.Start)
										|| newEndBarDouble < 0
											&& (regressionChannel.move == RegressionChannel.Move.Both || regressionChannel.move == RegressionChannel.Move.End);
								}
								else
								{
									anchorOutside = (regressionChannel.move == RegressionChannel.Move.Both || regressionChannel.move == RegressionChannel.Move.Start)
											&& isAnchorStartOutside
										|| (regressionChannel.move == RegressionChannel.Move.Both || regressionChannel.move == RegressionChannel.Move.End)
											&& isAnchorEndOutside;
								}

								GetTimeBarValueSnapMode(panel, e.X, newStartY, ref newStartTime, ref newStartBarDouble, out newStartValue, regressionChannel.move == RegressionChannel.Move.Both, selectedObject.ScaleJustification, false);
								GetTimeBarValueSnapMode(panel, e.X, newEndY, ref newEndTime, ref newEndBarDouble, out newEndValue, regressionChannel.move == RegressionChannel.Move.Both, selectedObject.ScaleJustification, false);

								// On time-based charts, a moved anchor whose new time is later
								// than the last bar's time blocks the update. On equidistant
								// charts, a bar position at or past Count blocks it; that test
								// covers both anchors regardless of move mode.
								bool isModifiedTimeFirstBar = newStartTime > regressionChannelBars.GetTime(regressionChannelBars.Count-1);
								bool isModifiedTimeLastBar = newEndTime > regressionChannelBars.GetTime(regressionChannelBars.Count-1);
								bool barBoundsOutsideReal = EquidistantBars
										? (newStartBarDouble >= regressionChannelBars.Count || newEndBarDouble >= regressionChannelBars.Count)
										: (((regressionChannel.move == RegressionChannel.Move.Both || regressionChannel.move == RegressionChannel.Move.Start) && isModifiedTimeFirstBar)
												|| ((regressionChannel.move == RegressionChannel.Move.Both || regressionChannel.move == RegressionChannel.Move.End) && isModifiedTimeLastBar));
								// Tick rounding is applied only for equidistant bars.
								if (EquidistantBars)
								{
									if (bars != null)
									{
										newStartValue = bars.Instrument.MasterInstrument.Round2TickDecimals(newStartValue);
										newEndValue   = bars.Instrument.MasterInstrument.Round2TickDecimals(newEndValue);
									}
								}

								// Both blocking conditions are checked before the object is taken
								// out of the collection.
								lock (ChartObjects)
								{
									// Only plot object if, after the modification, none of the anchor points are outside the chart
									if (ChartObjects.Contains(regressionChannel) && !anchorOutside && !barBoundsOutsideReal)
									{
										ChartObjects.Remove(regressionChannel);

										if (regressionChannel.move == RegressionChannel.Move.Both || regressionChannel.move == RegressionChannel.Move.End)
										{
											// Inside the lock, each moved anchor is written only
											// if its value lies within the panel range, inclusive,
											// and IsAnchorOnBars accepts its time or bar.
											if (panel.GetMin(regressionChannel.ScaleJustification) <= newEndValue && newEndValue <= panel.GetMax(regressionChannel.ScaleJustification) && IsAnchorOnBars(newEndTime, newEndBarDouble))
											{
												if (EquidistantBars)
													regressionChannel.endBarDouble = newEndBarDouble;
												else
													regressionChannel.EndTime = newEndTime;

												regressionChannel.EndY = newEndValue;
											}
										}

										if (regressionChannel.move == RegressionChannel.Move.Both || regressionChannel.move == RegressionChannel.Move.Start)
										{
											if (panel.GetMin(regressionChannel.ScaleJustification) <= newStartValue && newStartValue <= panel.GetMax(regressionChannel.ScaleJustification) && IsAnchorOnBars(newStartTime, newStartBarDouble))
											{
												if (EquidistantBars)
													regressionChannel.startBarDouble = newStartBarDouble;
												else
													regressionChannel.Time = newStartTime;

												regressionChannel.Y = newStartValue;
											}
										}

										ChartObjects.Add(regressionChannel);
									}
								}

								Arrange();
							}

							else
							{
								// Any other object type is moved by a single start anchor. The
								// candidate pixel Y must stay inside the panel, with no AutoScale
								// exemption, and the value and anchor must be in range. Only
								// ChartText is actually updated; for other types changed stays
								// false and Arrange is skipped.
								bool changed = false;
								int newStartY = e.Y - mouseDownY + panel.GetYByValue(orgStartY, selectedObject.ScaleJustification);
								DateTime newStartTime = EquidistantBars ? Cbi.Globals.MinDate : GetNewMoveTime(orgStartTime, GetTimeByX(mouseDownX), GetTimeByX(e.X));
								double newStartValue = 0;
								double newStartBarDouble = !EquidistantBars ? -1 : orgStartBarDouble + GetBarDoubleByX(e.X) - GetBarDoubleByX(mouseDownX);

								GetTimeBarValueSnapMode(panel, e.X, newStartY, ref newStartTime, ref newStartBarDouble, out newStartValue, false, selectedObject.ScaleJustification, false);

								if (newStartY < panel.Y || newStartY >= panel.Y + panel.Height)
									return;

								// The value range here is inclusive at both ends, unlike the [min,
								// max) checks used for shapes.
								if (newStartValue >= panel.GetMin(selectedObject.ScaleJustification) && newStartValue <= panel.GetMax(selectedObject.ScaleJustification)
										&& IsAnchorOnChart(newStartTime, newStartBarDouble, true))
								{
									if (selectedObject is ChartText)
									{
										// Time and value are written only when they differ from
										// the current ones. Each difference sets changed, so
										// Arrange runs once.
										if (selectedObject.Time != newStartTime)
										{
											lock (ChartObjects)
											{
												if (ChartObjects.Contains(selectedObject))
												{
													ChartObjects.Remove(selectedObject);

													if (EquidistantBars)
														selectedObject.startBarDouble = newStartBarDouble;
													else
														selectedObject.Time = newStartTime;

													ChartObjects.Add(selectedObject);
												}
											}
											changed = true;
										}

										// Y is assigned outside the ChartObjects lock.
										if (selectedObject.Y != newStartValue)
										{
											selectedObject.Y = newStartValue;
											changed = true;
										}
									}

									if (changed)
										Arrange();
								}
								else
									return;
							}
						}
						else if (selectedObject != null
								&& (	editMode == DrawType.ArrowLine
									|| editMode == DrawType.ExtendedLine
									|| editMode == DrawType.HorizontalLine
									|| editMode == DrawType.Line
									|| editMode == DrawType.Ray
									|| editMode == DrawType.VerticalLine))
						{
							// mouse selectedObject being moved while mouse held down
							ChartPanel panel = GetPanel(e.Y);
							// Drawing branch for line types: while the object is being placed, its
							// end anchor follows the pointer. The pointer must be over the
							// object's panel and within its vertical extent, and the snapped value
							// within the panel range, inclusive. IsAnchorOnChart is called with
							// false, not the true used when moving objects. Any failure returns.
							if (panel == null || panel.panel != selectedObject.Panel)
								return;

							if (e.Y >= panel.Y && e.Y < panel.Y + panel.Height)
							{
								DateTime newTime = GetTimeByX(e.X);
								double newValue = 0;
								double newBarDouble = -1;
								GetTimeBarValueSnapMode(panel, e.X, e.Y, ref newTime, ref newBarDouble, out newValue, false, selectedObject.ScaleJustification, false);

								if (newValue >= panel.GetMin(selectedObject.ScaleJustification) && newValue <= panel.GetMax(selectedObject.ScaleJustification) && IsAnchorOnChart(newTime, newBarDouble, false))
								{
									lock (ChartObjects)
									{
										if (ChartObjects.Contains(selectedObject))
										{
											ChartObjects.Remove(selectedObject);

											// The selected object is cast to ChartLine for every
											// line edit mode listed in the condition above.
											if (EquidistantBars)
												((ChartLine) selectedObject).endBarDouble = newBarDouble;
											else
												((ChartLine) selectedObject).EndTime = newTime;

											((ChartLine) selectedObject).EndY = newValue;

											ChartObjects.Add(selectedObject);
										}
									}

									Arrange();
								}
								else
									return;
							}
							else
								return;
						}
						else if (selectedObject != null && editMode == DrawType.Arc)
						{
							// mouse selectedObject being moved while mouse held down
							ChartPanel panel = GetPanel(e.Y);
							// Arc drawing follows the same placement rules as the line types and
							// writes the arc's end anchor.
							if (panel == null || panel.panel != selectedObject.Panel)
								return;

							if (e.Y >= panel.Y && e.Y < panel.Y + panel.Height)
							{
								DateTime newTime = GetTimeByX(e.X);
								double newValue = 0;
								double newBarDouble = -1.0;
								GetTimeBarValueSnapMode(panel, e.X, e.Y, ref newTime, ref newBarDouble, out newValue, false, selectedObject.ScaleJustification, false);
								if (newValue >= panel.GetMin(selectedObject.ScaleJustification) && newValue <= panel.GetMax(selectedObject.ScaleJustification) && IsAnchorOnChart(newTime, newBarDouble, false))
								{
									lock (ChartObjects)
									{
										if (ChartObjects.Contains(selectedObject))
										{
											ChartObjects.Remove(selectedObject);

											if (EquidistantBars)
												((ChartArc) selectedObject).endBarDouble = newBarDouble;
											else
												((ChartArc) selectedObject).EndTime = newTime;

											((ChartArc) selectedObject).EndY = newValue;

											ChartObjects.Add(selectedObject);
										}
									}
									Arrange();
								}
								else
									return;
							}
							else
								return;
						}
						else if (selectedObject != null && (editMode == DrawType.Ellipse || editMode == DrawType.Rectangle))
						{
							// mouse selectedObject being moved while mouse held down
							ChartPanel panel = GetPanel(e.Y);
							// Ellipse and rectangle drawing: the end corner follows the pointer
							// under the same checks.
							if (panel == null || panel.panel != selectedObject.Panel)
								return;

							if (e.Y >= panel.Y && e.Y < panel.Y + panel.Height)
							{
								DateTime newTime = GetTimeByX(e.X);
								double newValue = 0;
								double newBarDouble = -1;
								GetTimeBarValueSnapMode(panel, e.X, e.Y, ref newTime, ref newBarDouble, out newValue, false, selectedObject.ScaleJustification, false);

								if (newValue >= panel.GetMin(selectedObject.ScaleJustification) && newValue <= panel.GetMax(selectedObject.ScaleJustification) && IsAnchorOnChart(newTime, newBarDouble, false))
								{
									lock (ChartObjects)
									{
										if (ChartObjects.Contains(selectedObject))
										{
											ChartObjects.Remove(selectedObject);

											if (EquidistantBars)
												((ChartShape) selectedObject).endBarDouble = newBarDouble;
											else
												((ChartShape) selectedObject).EndTime = newTime;

											((ChartShape) selectedObject).EndY = newValue;

											ChartObjects.Add(selectedObject);
										}
									}

									Arrange();
								}
								else
									return;
							}
							else
								return;
						}
						else if (selectedObject != null && editMode == DrawType.AndrewsPitchfork)
						{
							// mouse selectedObject being moved while mouse held down
							ChartPanel panel = GetPanel(e.Y);
							if (panel == null || panel.panel != selectedObject.Panel)
								return;

							if (e.Y >= panel.Y && e.Y < panel.Y + panel.Height)
							{
								DateTime newTime = GetTimeByX(e.X);
								double newValue = 0;
								double newBarDouble = -1.0;
								GetTimeBarValueSnapMode(panel, e.X, e.Y, ref newTime, ref newBarDouble, out newValue, false, selectedObject.ScaleJustification, false);
								// While a pitchfork is drawn, the value is tick-rounded before the
								// range check.
								Bars bars = panel.GetFirstBarsOnScale(selectedObject.ScaleJustification);
								if (bars != null)
									newValue = bars.Instrument.MasterInstrument.Round2TickDecimals(newValue);
								if (newValue >= panel.GetMin(selectedObject.ScaleJustification) && newValue <= panel.GetMax(selectedObject.ScaleJustification) && IsAnchorOnChart(newTime, newBarDouble, false))
								{
									lock (ChartObjects)
									{
										if (ChartObjects.Contains(selectedObject))
										{
											ChartObjects.Remove(selectedObject);

											// MiddleAnchorDefined decides which anchor is placed:
											// the pointer fills the middle anchor until it is set,
											// then the end anchor.
											if (((AndrewsPitchfork) selectedObject).MiddleAnchorDefined)
											{
												if (EquidistantBars)
													((AndrewsPitchfork) selectedObject).endBarDouble = newBarDouble;
												else
													((AndrewsPitchfork) selectedObject).EndTime = newTime;

												((AndrewsPitchfork) selectedObject).EndY = newValue;
											}
											else
											{
												if (EquidistantBars)
													((AndrewsPitchfork) selectedObject).middleBarDouble = newBarDouble;
												else
													((AndrewsPitchfork) selectedObject).MiddleTime = newTime;

												((AndrewsPitchfork) selectedObject).MiddleY = newValue;
											}

											ChartObjects.Add(selectedObject);
										}
									}
									Arrange();
								}
								else
									return;
							}
							else
								return;
						}
						else if (selectedObject != null && editMode == DrawType.FibonacciRetracements)
						{
							// mouse selectedObject being moved while mouse held down
							ChartPanel panel = GetPanel(e.Y);
							if (panel == null || panel.panel != selectedObject.Panel)
								return;

							if (e.Y >= panel.Y && e.Y < panel.Y + panel.Height)
							{
								DateTime newTime = GetTimeByX(e.X);
								double newValue = 0;
								double newBarDouble = -1.0;
								GetTimeBarValueSnapMode(panel, e.X, e.Y, ref newTime, ref newBarDouble, out newValue, false, selectedObject.ScaleJustification, false);
								// Fibonacci retracement drawing rounds to the tick size, then
								// places the end anchor.
								Bars bars = panel.GetFirstBarsOnScale(selectedObject.ScaleJustification);
								if (bars != null)
									newValue = bars.Instrument.MasterInstrument.Round2TickDecimals(newValue);
								if (newValue >= panel.GetMin(selectedObject.ScaleJustification) && newValue <= panel.GetMax(selectedObject.ScaleJustification) && IsAnchorOnChart(newTime, newBarDouble, false))
								{
									lock (ChartObjects)
									{
										if (ChartObjects.Contains(selectedObject))
										{
											ChartObjects.Remove(selectedObject);

											if (EquidistantBars)
												((FibonacciRetracements) selectedObject).endBarDouble = newBarDouble;
											else
												((FibonacciRetracements) selectedObject).EndTime = newTime;

											((FibonacciRetracements) selectedObject).EndY = newValue;

											ChartObjects.Add(selectedObject);
										}
									}
									Arrange();
								}
								else
									return;
							}
							else
								return;
						}
						else if (selectedObject != null && editMode == DrawType.FibonacciCircle)
						{
							// mouse selectedObject being moved while mouse held down
							ChartPanel panel = GetPanel(e.Y);
							if (panel == null || panel.panel != selectedObject.Panel)
								return;

							if (e.Y >= panel.Y && e.Y < panel.Y + panel.Height)
							{
								DateTime newTime = GetTimeByX(e.X);
								double newValue = 0;
								double newBarDouble = -1.0;
								GetTimeBarValueSnapMode(panel, e.X, e.Y, ref newTime, ref newBarDouble, out newValue, false, selectedObject.ScaleJustification, false);
								Bars bars = panel.GetFirstBarsOnScale(selectedObject.ScaleJustification);
								if (bars != null)
									newValue = bars.Instrument.MasterInstrument.Round2TickDecimals(newValue);
								// FibonacciCircle drawing makes no range or on-chart check. Once
								// the pointer is inside the panel, the rounded value and snapped
								// time or bar are written directly.
								lock (ChartObjects)
								{
									if (ChartObjects.Contains(selectedObject))
									{
										ChartObjects.Remove(selectedObject);

										if (EquidistantBars)
											((FibonacciCircle) selectedObject).endBarDouble = newBarDouble;
										else
											((FibonacciCircle) selectedObject).EndTime = newTime;

										((FibonacciCircle) selectedObject).EndY = newValue;

										ChartObjects.Add(selectedObject);
									}
								}
								Arrange();
							}
							else
								return;
						}
						else if (selectedObject != null && editMode == DrawType.FibonacciExtensions)
						{
							// mouse selectedObject being moved while mouse held down
							ChartPanel panel = GetPanel(e.Y);
							if (panel == null || panel.panel != selectedObject.Panel)
								return;

							if (e.Y >= panel.Y && e.Y < panel.Y + panel.Height)
							{
								DateTime newTime = GetTimeByX(e.X);
								double newValue = 0;
								double newBarDouble = -1.0;
								GetTimeBarValueSnapMode(panel, e.X, e.Y, ref newTime, ref newBarDouble, out newValue, false, selectedObject.ScaleJustification, false);
								Bars bars = panel.GetFirstBarsOnScale(selectedObject.ScaleJustification);
								if (bars != null)
									newValue = bars.Instrument.MasterInstrument.Round2TickDecimals(newValue);
								if (newValue >= panel.GetMin(selectedObject.ScaleJustification) && newValue <= panel.GetMax(selectedObject.ScaleJustification) && IsAnchorOnChart(newTime, newBarDouble, false))
								{
									lock (ChartObjects)
									{
										if (ChartObjects.Contains(selectedObject))
										{
											ChartObjects.Remove(selectedObject);

											if (((FibonacciExtensions) selectedObject).MiddleDefined)
											{
												if (EquidistantBars)
													((FibonacciExtensions) selectedObject).endBarDouble = newBarDouble;
												else
													((FibonacciExtensions) selectedObject).EndTime = newTime;

												((FibonacciExtensions) selectedObject).EndY = newValue;
											}
											else
											{
												if (EquidistantBars)
													((FibonacciExtensions) selectedObject).middleBarDouble = newBarDouble;
												else
													((FibonacciExtensions) selectedObject).MiddleTime = newTime;

												((FibonacciExtensions) selectedObject).MiddleY = newValue;
											}

											ChartObjects.Add(selectedObject);
										}
									}
									Arrange();
								}
								else
									return;
							}
							else
								return;
						}
						// mouse selectedObject being moved while mouse held down
						else if (selectedObject != null && editMode == DrawType.FibonacciTimeExtensions)
						{
							ChartPanel panel = GetPanel(e.Y);
							if (panel == null || panel.panel != selectedObject.Panel)
								return;

							if (e.Y >= panel.Y && e.Y < panel.Y + panel.Height)
							{
								// Fibonacci time extensions skip GetTimeBarValueSnapMode. They use
								// the raw fractional bar, time and value under the pointer, then
								// tick-round the value.
								double newXBarDouble = GetBarDoubleByX(e.X);
								DateTime newTime = GetTimeByX(e.X);
								double newValue = panel.GetValueByY(e.Y, selectedObject.ScaleJustification);
								Bars bars = panel.GetFirstBarsOnScale(selectedObject.ScaleJustification);
								if (bars != null)
									newValue = bars.Instrument.MasterInstrument.Round2TickDecimals(newValue);
								// The on-chart test receives the raw bar position from
								// GetBarDoubleByX rather than a snapped one.
								if (newValue >= panel.GetMin(selectedObject.ScaleJustification) && newValue <= panel.GetMax(selectedObject.ScaleJustification) && IsAnchorOnChart(newTime, newXBarDouble, false))
								{
									lock (ChartObjects)
									{
										if (ChartObjects.Contains(selectedObject))
										{
											ChartObjects.Remove(selectedObject);

											if (EquidistantBars)
												((FibonacciTimeExtensions) selectedObject).endBarDouble = newXBarDouble;
											else
												((FibonacciTimeExtensions) selectedObject).EndTime = newTime;

											((FibonacciTimeExtensions) selectedObject).EndY = newValue;

											ChartObjects.Add(selectedObject);
										}
									}
									Arrange();
								}
								else
									return;
							}
							else
								return;
						}
						else if (selectedObject != null && editMode == DrawType.RegressionChannel)
						{
							// mouse selectedObject being moved while mouse held down
							ChartPanel panel = GetPanel(e.Y);
							if (panel == null || panel.panel != selectedObject.Panel)
								return;

							if (e.Y >= panel.Y && e.Y < panel.Y + panel.Height)
							{
								DateTime newTime = GetTimeByX(e.X);
								double newValue = 0;
								double newBarDouble = -1.0;
								GetTimeBarValueSnapMode(panel, e.X, e.Y, ref newTime, ref newBarDouble, out newValue, false, selectedObject.ScaleJustification, false);
								// Regression channel drawing rounds with the object's base series
								// instead of the first series on the scale. It replaces
								// IsAnchorOnChart with explicit bounds: equidistant bar positions
								// must lie in [0, BarsArray[0].Count - 1], and times within the
								// end times of the base series' first and last bars. A null base
								// series skips the time bound.
								Bars baseBars = selectedObject.GetBaseBars(this);
								if (baseBars != null)
									newValue = baseBars.Instrument.MasterInstrument.Round2TickDecimals(newValue);
								if (newValue >= panel.GetMin(selectedObject.ScaleJustification) && newValue <= panel.GetMax(selectedObject.ScaleJustification)
										&& (!EquidistantBars || !(newBarDouble < 0 || newBarDouble > BarsArray[0].Count - 1))
										&& (EquidistantBars || baseBars == null || !(newTime < baseBars.GetTimeEnd(0) || newTime > baseBars.GetTimeEnd(baseBars.Count - 1))))
								{
									lock (ChartObjects)
									{
										if (ChartObjects.Contains(selectedObject))
										{
											ChartObjects.Remove(selectedObject);

											if (EquidistantBars)
												((RegressionChannel) selectedObject).endBarDouble = newBarDouble;
											else
												((RegressionChannel) selectedObject).EndTime = newTime;

											((RegressionChannel) selectedObject).EndY = newValue;

											ChartObjects.Add(selectedObject);
										}
									}
									Arrange();
								}
								else
									return;
							}
							else
								return;
						}
						else if (selectedObject != null && editMode == DrawType.TrendChannel)
						{
							// mouse selectedObject being moved while mouse held down
							ChartPanel panel = GetPanel(e.Y);
							if (panel == null || panel.panel != selectedObject.Panel)
								return;

							if (e.Y >= panel.Y && e.Y < panel.Y + panel.Height)
							{
								DateTime newTime = GetTimeByX(e.X);
								double newValue = 0;
								double newBarDouble = -1.0;
								GetTimeBarValueSnapMode(panel, e.X, e.Y, ref newTime, ref newBarDouble, out newValue, false, selectedObject.ScaleJustification, false);
								if (newValue >= panel.GetMin(selectedObject.ScaleJustification) && newValue <= panel.GetMax(selectedObject.ScaleJustification) && IsAnchorOnChart(newTime, newBarDouble, false))
								{
									lock (ChartObjects)
									{
										if (ChartObjects.Contains(selectedObject))
										{
											ChartObjects.Remove(selectedObject);

											// Trend channel drawing fills the middle anchor until
											// MiddleDefined is set, then the end.
											if (((ChartTrendChannel) selectedObject).MiddleDefined)
											{
												if (EquidistantBars)
													((ChartTrendChannel) selectedObject).endBarDouble = newBarDouble;
												else
													((ChartTrendChannel) selectedObject).EndTime = newTime;

												((ChartTrendChannel) selectedObject).EndY = newValue;
											}
											else
											{
												if (EquidistantBars)
													((ChartTrendChannel) selectedObject).middleBarDouble = newBarDouble;
												else
													((ChartTrendChannel) selectedObject).MiddleTime = newTime;

												((ChartTrendChannel) selectedObject).MiddleY = newValue;
											}

											ChartObjects.Add(selectedObject);
										}
									}
									Arrange();
								}
								else
									return;
							}
							else
								return;
						}
						else if (selectedObject != null && editMode == DrawType.Triangle)
						{
							// mouse selectedObject being moved while mouse held down
							ChartPanel panel = GetPanel(e.Y);
							if (panel == null || panel.panel != selectedObject.Panel)
								return;

							if (e.Y >= panel.Y && e.Y < panel.Y + panel.Height)
							{
								DateTime newTime = GetTimeByX(e.X);
								double newValue = 0;
								double newBarDouble = -1.0;
								GetTimeBarValueSnapMode(panel, e.X, e.Y, ref newTime, ref newBarDouble, out newValue, false, selectedObject.ScaleJustification, false);
								if (newValue >= panel.GetMin(selectedObject.ScaleJustification) && newValue <= panel.GetMax(selectedObject.ScaleJustification) && IsAnchorOnChart(newTime, newBarDouble, false))
								{
									lock (ChartObjects)
									{
										if (ChartObjects.Contains(selectedObject))
										{
											ChartObjects.Remove(selectedObject);

											// Triangle drawing uses the same middle-then-end
											// order.
											if (((ChartTriangle) selectedObject).MiddleDefined)
											{
												if (EquidistantBars)
													((ChartTriangle) selectedObject).endBarDouble = newBarDouble;
												else
													((ChartTriangle) selectedObject).EndTime = newTime;

												((ChartTriangle) selectedObject).EndY = newValue;
											}
											else
											{
												if (EquidistantBars)
													((ChartTriangle) selectedObject).middleBarDouble = newBarDouble;
												else
													((ChartTriangle) selectedObject).MiddleTime = newTime;

												((ChartTriangle) selectedObject).MiddleY = newValue;
											}

											ChartObjects.Add(selectedObject);
										}
									}
									Arrange();
								}
								else
									return;
							}
							else
								return;
						}
						else if (selectedObject != null && editMode == DrawType.Ruler && selectedObject is ChartRuler)
						{
							// mouse selectedObject being moved while mouse held down
							ChartPanel panel = GetPanel(e.Y);
							if (panel == null || panel.panel != selectedObject.Panel)
								return;

							if (e.Y >= panel.Y && e.Y < panel.Y + panel.Height)
							{
								DateTime newTime = GetTimeByX(e.X);
								double newValue = 0;
								double newBarDouble = -1.0;
								GetTimeBarValueSnapMode(panel, e.X, e.Y, ref newTime, ref newBarDouble, out newValue, false, selectedObject.ScaleJustification, false);
								// Ruler drawing: before the middle is defined the anchor must pass
								// IsAnchorOnBars, and afterwards IsAnchorOnChart with false. On
								// time-based charts the middle goes to Anchor3Time and the end to
								// Anchor2Time.
								if (newValue >= panel.GetMin(selectedObject.ScaleJustification) && newValue <= panel.GetMax(selectedObject.ScaleJustification) && (((ChartRuler)selectedObject).MiddleDefined || IsAnchorOnBars(newTime, newBarDouble)) && (!((ChartRuler)selectedObject).MiddleDefined || IsAnchorOnChart(newTime, newBarDouble, false)))
								{
									lock (ChartObjects)
									{
										if (ChartObjects.Contains(selectedObject))
										{
											ChartObjects.Remove(selectedObject);

											if (((ChartRuler) selectedObject).MiddleDefined)
											{
												if (EquidistantBars)
													((ChartRuler) selectedObject).endBarDouble = newBarDouble;
												else
													((ChartRuler) selectedObject).Anchor2Time = newTime;

												((ChartRuler) selectedObject).EndY = newValue;
											}
											else
											{
												if (EquidistantBars)
													((ChartRuler) selectedObject).middleBarDouble = newBarDouble;
												else
													((ChartRuler) selectedObject).Anchor3Time = newTime;

												((ChartRuler) selectedObject).MiddleY = newValue;
											}

											ChartObjects.Add(selectedObject);
										}
									}
									Arrange();
								}
								else
									return;
							}
							else
								return;
						}
						else if (objectDragging)
						{
							// Series dragging switches to the drag cursor only after a 4 px
							// movement from mouse-down, and runs Arrange at that moment.
							if (pnlChart.Cursor != seriesDragCursor)
							{
								if (Math.Abs(actualMouseX - mouseDownX) >= 4 || Math.Abs(actualMouseY - mouseDownY) >= 4)
								{
									pnlChart.Cursor = seriesDragCursor;
									Arrange();
								}
							}

							// Determine whether the mouse is over an area where a new panel can be created
							highlightNewPanelSplitterIdx = -1;

							// Next the drop zone under the clamped pointer is found: within
							// newPanelMargin of the top, near the bottom edge, or around a
							// splitter. highlightNewPanelSplitterIdx is reset first, so it stays
							// -1 unless a splitter zone matches.
							if (mouseY < newPanelMargin)
							{
								highlightTop = true;
							}
							else
							{
								// The bottom zone begins newPanelMargin above PanelHeight -
								// XAxisOffset - MarginBottom - axisWidth + 1.
								if (mouseY > PanelHeight - XAxisOffset - MarginBottom - axisWidth + 1 - newPanelMargin)
								{
									highlightBottom = true;
								}
								else
								{
									for (int index = 1; index < Panels.Length; ++index)
									{
										// Each splitter zone is centred on the panel's Y less half
										// the splitter height and half the pen width, and spans
										// newPanelMargin / 2 on each side, exclusive. With Y 300,
										// splitterHeight 6, a pen width of 2 and a margin of 10,
										// the centre is 296 and the zone runs from 291 to 301
										// exclusive. The first matching splitter wins.
										int splitterY = Panels[index].Y - splitterHeight / 2 - (int) SplitterPen.Width / 2;
										if (mouseY > splitterY - newPanelMargin / 2 && mouseY < splitterY + newPanelMargin / 2)
										{
											highlightSplitter = true;
											highlightNewPanelSplitterIdx = index;
											break;
										}
									}
								}
							}
						}
						else if (showForbiddenCursor)
						{
							// While showForbiddenCursor is set, a cursor is loaded from an
							// embedded resource on every move.
							pnlChart.Cursor = new System.Windows.Forms.Cursor(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("VeltaLia.Gui.Icons.Forbidden.ico"));
						}
						else if (selectedObject != null && selectedObject.Locked)
						{
							// Keep the regular cursor for locked objects
							if (pnlChart.Cursor != currentCursor)
							{
								// A locked selected object does not get a resize or move cursor
								// here; the regular cursor is restored instead.
								pnlChart.Cursor = currentCursor;
							}
						}
						else
						{
							// Look for panel boundaries to change cursor
							ChartPanel panelSelector = null;
							// With no drag in progress, the pointer counts as over a splitter when
							// it lies in the splitterHeight band just above Panels[i].Y, with i
							// starting at 1. That sets the HSplit cursor and splitterPanel, which
							// the splitter-drag branch at the top of the method uses.
							for (int i = 1; i < Panels.Length; i++)
							{
								if (Panels[i].Y - splitterHeight <= e.Y && e.Y < Panels[i].Y)
								{
									panelSelector = Panels[i];
									break;
								}
							}

							if (panelSelector != null && pnlChart.Cursor != System.Windows.Forms.Cursors.HSplit)
							{
								pnlChart.Cursor = System.Windows.Forms.Cursors.HSplit;
								splitterPanel = panelSelector;
							}
							else if (panelSelector == null && pnlChart.Cursor == System.Windows.Forms.Cursors.HSplit)
							{
								// Leaving the band restores currentCursor and clears
								// splitterPanel. Because these steps are chained with else-if, the
								// selected object's cursor is not evaluated on a move that changes
								// the splitter cursor.
								pnlChart.Cursor = currentCursor;
								splitterPanel = null;
							}
							// resize object if over anchor
							else if (selectedObject != null)
							{
								// The resize or move cursor comes from the selected object only
								// while its outline is hit and the pointer is inside the canvas
								// rectangle, with both bounds inclusive. Elsewhere currentCursor
								// is restored.
								if (selectedObject.IsOutlineVisible(this, e.X, e.Y) && CanvasLeft <= e.X && e.X <= CanvasRight && CanvasTop <= e.Y && e.Y <= CanvasBottom)
									pnlChart.Cursor = selectedObject.GetResizeMoveCursor(this, e.X, e.Y);
								else
									pnlChart.Cursor = currentCursor;
							}

							// The bar or time under the pointer is refreshed here for the
							// execution hit test, and again near the end for the data boxes.
							if (EquidistantBars)
							{
								CurrentBar = GetBar(e.X);
							}
							else
							{
								CurrentTime = GetTimeByX(e.X);
							}

							// Execution hit testing runs only when chartTrader.OnMouseMove returns
							// false and the pointer's bar or time lies inside the painted range.
							// currentExecution is cleared first, so it stays null when nothing is
							// hit.
							if (!chartTrader.OnMouseMove(e.X, e.Y)
								&& (EquidistantBars && CurrentBar >= 0 && CurrentBar >= FirstBarPainted && CurrentBar <= LastBarPainted
									|| !EquidistantBars && CurrentTime >= FirstBarTimePainted && CurrentTime <= LastBarTimePainted))
							{
								currentExecution = null;

								// Only the baskets returned by GetChartObjectBasketsToLookIn are
								// searched, under a lock on chartObjectBaskets.
								int[] baskets = GetChartObjectBasketsToLookIn();

								// trade selectedObject hit test
								lock (chartObjectBaskets)
								{
									foreach (int bkt in baskets)
									{
										// Basket indexes past the end of chartObjectBaskets are
										// skipped. break leaves only the inner loop, so a hit in a
										// later basket replaces one found earlier.
										if (bkt >= chartObjectBaskets.Count)
											continue;

										foreach (ChartObject co in (ArrayList)chartObjectBaskets[bkt])
										{
											// An execution qualifies when RestrictedMenu is set or
											// its series plots executions, and its outline is
											// under the pointer.
											if (co is ChartExecution && (RestrictedMenu || (co as ChartExecution).globalObjectBarSeries.barsData.PlotExecutions != ChartExecutionStyle.DoNotPlot) && co.IsOutlineVisible(this, e.X, e.Y))
											{
												currentExecution = (ChartExecution) co;
												break;
											}
										}
									}
								}
							}
						}
					}
					else
					{
						// y-axis panning uses the panel at mouseDownY and does nothing while the
						// pointer is level with mouse-down. delta converts the vertical drag into
						// value units: with min 100, max 200, height 400 and a 40 px drag down it
						// is -10.
						ChartPanel panel = GetPanel(mouseDownY);
						if (panel != null && e.Y != mouseDownY)
						{
							ScaleJustification scaleJustification = (yAxisPanningRight ? ScaleJustification.Right : ScaleJustification.Left);

							double min = panel.GetMin(scaleJustification);
							double max = panel.GetMax(scaleJustification);
							double delta = -(max - min) * (e.Y - mouseDownY) / (double)panel.Height;

							// The axis switches to a Fixed range, shifted from yAxisPanningStart
							// while keeping its width. In the example, a start of 100 gives min
							// 110 and max 210.
							if (yAxisPanningRight)
							{
								panel.PanelData.YAxisRangeTypeRight = YAxisRangeType.Fixed;
								panel.PanelData.FixedPanelMaxRight = yAxisPanningStart - delta + (max - min);
								panel.PanelData.FixedPanelMinRight = yAxisPanningStart - delta;
							}
							else if (yAxisPanningLeft)
							{
								panel.PanelData.YAxisRangeTypeLeft = YAxisRangeType.Fixed;
								panel.PanelData.FixedPanelMaxLeft = yAxisPanningStart - delta + (max - min);
								panel.PanelData.FixedPanelMinLeft = yAxisPanningStart - delta;
							}
							Arrange();
						}
					}
				}
				else
				{
					// y-axis zoom: the axis side comes from whichever zoom flag is set. Nothing
					// changes until the pointer has moved 4 px from mouse-down.
					ChartPanel panel = GetPanel(mouseDownY);
					ScaleJustification scaleJustification = (yZoomDragingRight ? ScaleJustification.Right : ScaleJustification.Left);
					if (panel != null)
					{
						if (Math.Abs(e.Y - mouseDownY) >= 4)
						{
							// Linearity is read from the right axis's scaling type for either
							// side. The zoom is yZoomStart plus twice the drag as a fraction of
							// panel height, floored at 0.001. For example, yZoomStart 1.0 and a
							// 100 px drag down on a 400 px panel give 1.5.
							if (panel.PanelData.YAxisScalingTypeRight == YAxisScalingType.Linear)
							{
								panel.yAxisTmpValues[(int) scaleJustification].yZoom = Math.Max(0.001, yZoomStart + 2.0 * ((double) (e.Y - mouseDownY) / (double) panel.Height));
							}
							else
							{
								// On a non-linear scale, a zoom increase is undone and the
								// previous value kept when the panel minimum is already at or
								// below 1e-05.
								double prevZoom = panel.yAxisTmpValues[(int) scaleJustification].yZoom;
								panel.yAxisTmpValues[(int) scaleJustification].yZoom = Math.Max(0.001, yZoomStart + 2.0 * ((double) (e.Y - mouseDownY) / (double) panel.Height));

								// log scale hit zero
								if (panel.yAxisTmpValues[(int) scaleJustification].yZoom > prevZoom && panel.GetMin(scaleJustification) <= 1e-05)
									panel.yAxisTmpValues[(int) scaleJustification].yZoom = prevZoom;
							}

							Arrange();
						}
					}
				}
			}

			// isInYAxisArea is true when the pointer is at or beyond either canvas edge and above
			// CanvasBottom. It is computed from the raw coordinates on every path that reaches
			// this point.
			isInYAxisArea = (e.X <= CanvasLeft || e.X >= CanvasRight) && e.Y < CanvasBottom;

			// The z-order text is cleared, and its width reset to 0, as soon as a move happens
			// without Shift held.
			if (zOrderDisplayText != "" && (System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Shift) == 0)
			{
				zOrderInfoWidth = 0;
				zOrderDisplayText = "";
				Arrange();
			}

			// Arrange runs only when one of the three highlight flags changes, so a steady
			// drop-zone highlight triggers no layout on each move.
			if (highlightNewPanelTop != highlightTop || highlightNewPanelBottom != highlightBottom || highlightNewPanelSplitter != highlightSplitter)
			{
				highlightNewPanelTop = highlightTop;
				highlightNewPanelBottom = highlightBottom;
				highlightNewPanelSplitter = highlightSplitter;
				Arrange();
			}

			// Data-box updates are skipped during splitter and zoom drags. While panning, only the
			// current bar or time is refreshed; the data box and mini data box are left alone.
			if (!splitterDraging && !xZoomDraging && !yZoomDragingRight && !yZoomDragingLeft)
			{
				if (EquidistantBars)
					CurrentBar = GetBar(e.X);
				else
					CurrentTime = GetTimeByX(e.X);

				if (!canvasPanning)
					UpdateDataBox();

				if (miniDataBox != null && !canvasPanning)
				{
					// The mini data box follows the pointer only when Chart Trader is disabled or
					// direct chart entry is unchecked, and only while the pointer is over the
					// panel the box currently shows.
					if (!ChartTraderEnabled || !ctrChartTraderControl.chkDirectChartEntry.Checked)
					{
						if (GetPanel(actualMouseY) != null && GetPanel(actualMouseY) == miniDataBox.currentPanel)
							miniDataBox.UpdateMiniDataBox(this, GetPanel(actualMouseY), actualMouseX);
					}
				}
			}

			// The overlay is redrawn on a fresh Graphics from the panel handle. The zoom frame and
			// crosshair are reset, moved orders are drawn, and then the crosshair and zoom frame
			// are set again.
			using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromHwnd(pnlChart.Handle))
			{
				ZoomFrameReset(graphics);
				CrossHairReset(graphics);
				chartTrader.MovedOrderSet(graphics);
				CrossHairSet(graphics, true);
				ZoomFrameSet(graphics);
			}
		}
		#endregion
	}
}
