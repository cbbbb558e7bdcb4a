/*
 * Finishes mouse gestures on the chart and handles wheel scrolling. OnMouseUp clears whichever
 * drag mode the press started: splitter drag, axis zoom or axis pan. Otherwise it completes the
 * left-button action, which is a zoom rectangle, a direct-entry limit order, the end of a pan, a
 * moved global object, or a series or indicator dropped onto a panel; the middle button submits
 * stop or stop-limit orders. OnMouseWheel either changes the selected object's z-order (with
 * Shift) or scrolls the visible range while keeping the crosshair at the same screen x. Both work
 * on the control's shared mouse and view fields and finish by calling Arrange to lay the chart out
 * again.
 */
namespace VeltaLia.Gui.Chart
{
    using VeltaLia.Cbi;
    using VeltaLia.Data;
    using VeltaLia.Indicator;
    using VeltaLia.Strategy;
    using System;
    using System.Collections;
    using System.Diagnostics;
    using System.Drawing;
    using System.Windows.Forms;

    public partial class ChartControl : UserControl, ICloneable, IChartData, VeltaLia.Data.IHotKeyProcessor
    {
        /// <summary>
        /// Drag flags are tested in a fixed order, so only the first one that is set gets handled.
        /// The general branch runs only when none of them is set and a press position was recorded.
        /// Mouse-down and zoom coordinates are reset to -1 and Arrange runs at the end, except on
        /// the early return for a negative mouseDownX, which skips both.
        /// </summary>
        private void OnMouseUp(object sender, MouseEventArgs e)
        {
            // The tracepoint checks throughout this method only write a trace line; they never
            // stop execution, so the code that follows still runs with the null value.
            if (ctrChartTraderControl == null)
                Trace.WriteLine("ERROR in ChartControl.OnMouseUp(): tracepoint01");
            if (ctrChartTraderControl != null && ctrChartTraderControl.chkDirectChartEntry == null)
                Trace.WriteLine("ERROR in ChartControl.OnMouseUp(): tracepoint02");
            if (pnlChart == null)
                Trace.WriteLine("ERROR in ChartControl.OnMouseUp(): tracepoint03");

            // On any release the mini data box is hidden, unless the chart trader is enabled and
            // its direct chart entry box is checked; in that case it stays as it was.
            if (this.miniDataBox != null)
            {
                if (!this.ChartTraderEnabled || !this.ctrChartTraderControl.chkDirectChartEntry.Checked)
                {
                    this.HideMiniDataBox();
                }
            }
            // Ending a splitter drag only clears the flag; the final Arrange at the bottom of the
            // method does the relayout.
            if (this.splitterDraging)
            {
                this.splitterDraging = false;
            }
            else if (this.xZoomDraging)
            {
                // After an x-axis zoom drag on a time-based chart with exactly one series, the
                // painted net time is cleared to zero; equidistant charts and charts with several
                // series keep their value.
                if (this.BarsArray == null)
                    Trace.WriteLine("ERROR in ChartControl.OnMouseUp(): tracepoint04");
                if (!this.EquidistantBars && (this.BarsArray.Length == 1))
                {
                    this.NetTimePainted = TimeSpan.Zero;
                }
                this.xZoomDraging = false;
            }
            else if (this.yZoomDragingRight)
            {
                // yAxisTmpValues[0] belongs to the right-axis drag and [1] to the left one. The
                // panel is looked up from mouseDownY, the press position, so it is the panel where
                // the drag began even if the mouse was released elsewhere. The temporary zoom
                // factor returns to the neutral 1.0.
                this.yZoomDragingRight = false;
                if (GetPanel(mouseDownY) == null)
                    Trace.WriteLine("ERROR in ChartControl.OnMouseUp(): tracepoint05");
                if (GetPanel(mouseDownY).yAxisTmpValues[0] == null)
                    Trace.WriteLine("ERROR in ChartControl.OnMouseUp(): tracepoint06");
                this.GetPanel(this.mouseDownY).yAxisTmpValues[0].yZoom = 1.0;
            }
            else if (this.yZoomDragingLeft)
            {
                // Same as the right-axis case, but it resets the left-axis entry at index 1.
                this.yZoomDragingLeft = false;
                if (GetPanel(mouseDownY) == null)
                    Trace.WriteLine("ERROR in ChartControl.OnMouseUp(): tracepoint07");
                if (GetPanel(mouseDownY).yAxisTmpValues[1] == null)
                    Trace.WriteLine("ERROR in ChartControl.OnMouseUp(): tracepoint08");
                this.GetPanel(this.mouseDownY).yAxisTmpValues[1].yZoom = 1.0;
            }
            else if (this.yAxisPanningLeft)
            {
                // Ending an axis pan sets the pan start back to double.MinValue, the value this
                // code assigns when no pan is in progress.
                this.yAxisPanningLeft = false;
                this.yAxisPanningStart = double.MinValue;
            }
            else if (this.yAxisPanningRight)
            {
                this.yAxisPanningRight = false;
                this.yAxisPanningStart = double.MinValue;
            }
            else
            {
                // A negative mouseDownX means no press position was stored, so nothing is
                // finished. The method returns before the coordinate reset and before Arrange.
                if (this.mouseDownX < 0)
                {
                    return;
                }
                if (e.Button == MouseButtons.Left)
                {
                    // The panel under the release point and the primary series are looked up once
                    // for all left-button cases. The panel can be null when the release lands
                    // outside every panel.
                    ChartPanel panel = this.GetPanel(e.Y);
                    Bars primarySeries = this.GetPrimarySeries();
                    // Zoom-rectangle mode: the chart zooms into the span between the press and
                    // release positions.
                    if (this.zoomModeCanvas)
                    {
                        int mouseBeginBar = this.GetBar(this.mouseDownX);
                        // Only the end x is clamped into [CanvasLeft, CanvasRight] before the bar
                        // lookup, so a drag past the canvas edge selects the edge bar. The time
                        // lookup two lines below uses the raw e.X, and the begin position is never
                        // clamped.
                        int mouseEndBar = this.GetBar(Math.Max(this.CanvasLeft, Math.Min(this.CanvasRight, e.X)));
                        DateTime mouseBeginTime = this.GetTimeByX(this.mouseDownX);
                        DateTime mouseEndTime = this.GetTimeByX(e.X);
                        if (commonSession == null)
                            Trace.WriteLine("ERROR in ChartControl.OnMouseUp(): tracepoint09");
                        // Because && binds tighter than ||, this reads as two alternatives.
                        // Equidistant: the two bars differ and the larger index is above 0.
                        // Time-based: the two times differ and the later one is past BarsMinTime.
                        // For example, a drag from bar 3 to bar 10 zooms, while a drag that starts
                        // and ends on bar 0 is ignored.
                        if (this.EquidistantBars && (mouseBeginBar != mouseEndBar) && (Math.Max(mouseBeginBar, mouseEndBar) > 0) || !this.EquidistantBars && (mouseBeginTime != mouseEndTime) && new DateTime(Math.Max(mouseBeginTime.Ticks, mouseEndTime.Ticks)) > commonSession.BarsMinTime)
                        {
                            if (chartData == null)
                                Trace.WriteLine("ERROR in ChartControl.OnMouseUp(): tracepoint10");
                            if (zoomSaveList == null)
                                Trace.WriteLine("ERROR in ChartControl.OnMouseUp(): tracepoint11");
                            if (this.btnZoomOut == null)
                                Trace.WriteLine("ERROR in ChartControl.OnMouseUp(): tracepoint12");
                            if (this.zoomOutMenuItem == null)
                                Trace.WriteLine("ERROR in ChartControl.OnMouseUp(): tracepoint13");
                            // A snapshot of the current view goes onto zoomSaveList: bar spacing,
                            // one bar width per series in BarsArray order, the last painted bar
                            // and the last painted time. After it is stored, the zoom-out button
                            // and menu item are enabled.
                            ZoomSaveSettings zoomSaveSettings = new ZoomSaveSettings();
                            zoomSaveSettings.space = this.chartData.barSpace;
                            foreach (VeltaLia.Data.Bars currentBars in this.BarsArray)
                            {
                                if (zoomSaveSettings.widthArray == null)
                                    Trace.WriteLine("ERROR in ChartControl.OnMouseUp(): tracepoint14");
                                if (currentBars.barsData == null)
                                    Trace.WriteLine("ERROR in ChartControl.OnMouseUp(): tracepoint15");
                                if (currentBars.barsData.ChartStyle == null)
                                    Trace.WriteLine("ERROR in ChartControl.OnMouseUp(): tracepoint16");
                                zoomSaveSettings.widthArray.Add(currentBars.barsData.ChartStyle.BarWidth);
                            }
                            zoomSaveSettings.lastBar = this.LastBarPainted;
                            // On an equidistant chart, a LastBarTimePainted outside the first
                            // series' end-time range is replaced by the end time of LastBarPainted
                            // before it is saved. This keeps the stored time inside the data.
                            if (this.EquidistantBars)
                            {
                                if (this.LastBarTimePainted < this.BarsArray[0].GetTimeEnd(0) || this.LastBarTimePainted > this.BarsArray[0].GetTimeEnd(this.BarsArray[0].Count - 1))
                                {
                                    this.LastBarTimePainted = this.BarsArray[0].GetTimeEnd(this.LastBarPainted);
                                }
                            }
                            zoomSaveSettings.lastTime = this.LastBarTimePainted;

                            this.zoomSaveList.Add(zoomSaveSettings);
                            // The drawing-order refresh flag is only set here; other code that
                            // reads it reacts to it.
                            this.doRefreshDrawingOrder = true;

                            this.btnZoomOut.Enabled = this.zoomOutMenuItem.Enabled = true;

                            // ratio is the current visible extent divided by the selected extent.
                            // For example, with FirstBarPainted at 100 and a selection from bar
                            // 180 to 200, LastBarPainted becomes 200 and ratio is (200 - 100) / 20
                            // = 5. The selection cannot be zero bars wide here, because the guard
                            // above requires different bars.
                            double ratio;
                            if (this.EquidistantBars)
                            {
                                this.LastBarPainted = Math.Max(mouseBeginBar, mouseEndBar);
                                ratio = ((double)(this.LastBarPainted - this.FirstBarPainted)) / ((double)Math.Abs(mouseEndBar - mouseBeginBar));
                            }
                            else
                            {
                                if (commonSession == null)
                                    Trace.WriteLine("ERROR in ChartControl.OnMouseUp(): tracepoint17");
                                // On a time chart the right edge moves to the later selected time.
                                // The selection width is measured as net session time. Its floor
                                // of one second keeps the division finite for very narrow drags.
                                // For example, 14400 s painted over an 1800 s selection gives
                                // ratio 8.
                                this.LastBarTimePainted = new DateTime(Math.Max(mouseBeginTime.Ticks, mouseEndTime.Ticks));
                                DateTime zoomStart = new DateTime(Math.Min(mouseEndTime.Ticks, mouseBeginTime.Ticks));
                                DateTime zoomEnd = new DateTime(Math.Max(mouseEndTime.Ticks, mouseBeginTime.Ticks));
                                double netSeconds = this.NetTimePainted.TotalSeconds;
                                double minSeconds = 1.0;
                                ratio = netSeconds / Math.Max(minSeconds, commonSession.GetNetTimeDiff(zoomStart, zoomEnd.Subtract(zoomStart)).TotalSeconds);
                            }
                            // The old net time is saved before ZoomInOutSmooth runs, because ratio
                            // is passed by ref and may be changed by that call. When the call
                            // returns true, the new net time is the saved time divided by the
                            // final ratio and truncated to whole seconds; for example, 14400 / 8
                            // gives 1800 s.
                            this.saveNetTimePainted = this.NetTimePainted;
                            if(this.ZoomInOutSmooth(this.saveBarSpace, this.saveBarWidthArray, ref ratio))
                            {
                                this.NetTimePainted = new TimeSpan(0, 0, (int)(this.saveNetTimePainted.TotalSeconds / ratio));
                            }
                            if (this.scrChart == null)
                                Trace.WriteLine("ERROR in ChartControl.OnMouseUp(): tracepoint18");
                            // The scrollbar page and step are rebuilt for the new zoom.
                            // Equidistant charts page by the number of bars painted and step by
                            // one bar. Time charts page by the painted seconds plus one and step
                            // by one bar's duration in seconds.
                            if (this.scrChart.Visible)
                            {
                                if (this.EquidistantBars)
                                {
                                    this.scrChart.LargeChange = this.BarsPainted;
                                    this.scrChart.SmallChange = 1;
                                }
                                else
                                {
                                    this.scrChart.LargeChange = ((int)this.NetTimePainted.TotalSeconds) + 1;
                                    this.scrChart.SmallChange = (int)this.BarTimePainted.TotalSeconds;
                                }
                            }
                        }
                        // Zoom mode lasts for one gesture. It ends and the cursor from before the
                        // zoom comes back whether or not the selection was large enough to zoom.
                        this.zoomModeCanvas = false;
                        this.pnlChart.Cursor = this.currentCursor = this.cursorBeforeZoom;
                    }
                    else if (((this.ChartTraderEnabled && this.DirectChartEntry) && ((this.Panels.Length > 0) && (panel == this.Panels[0]))) && ((primarySeries != null) && (primarySeries.MarketData != null) && (primarySeries.MarketData.Last != null)))
                    {
                        // Direct chart entry by left click runs only on the first panel, with the
                        // chart trader and direct entry on and a last price available. It places a
                        // limit order at the price under the cursor, with 0.0 passed in the
                        // stop-price position.
                        if (panel == null)
                            Trace.WriteLine("ERROR in ChartControl.OnMouseUp(): tracepoint19");
                        if (ctrChartTraderControl == null)
                            Trace.WriteLine("ERROR in ChartControl.OnMouseUp(): tracepoint20");
                        double valueByY = panel.GetValueByY(e.Y);
                        // In Dynamic mode a click above the last price sells and a click at or
                        // below it buys. The chosen side is also stored in orderAction. Buy and
                        // Sell modes always use their fixed side.
                        if (this.OrderEntryMode == OrderEntryModeType.Dynamic)
                        {
                            VeltaLia.Cbi.OrderAction action = (valueByY > primarySeries.MarketData.Last.Price) ? VeltaLia.Cbi.OrderAction.Sell : VeltaLia.Cbi.OrderAction.Buy;
                            this.orderAction = action;
                            this.ctrChartTraderControl.SubmitOrder(action, valueByY, 0.0, VeltaLia.Cbi.OrderType.Limit, true);
                        }
                        else if (this.OrderEntryMode == OrderEntryModeType.Buy)
                        {
                            this.ctrChartTraderControl.SubmitOrder(VeltaLia.Cbi.OrderAction.Buy, valueByY, 0.0, VeltaLia.Cbi.OrderType.Limit, true);
                        }
                        else if (this.OrderEntryMode == OrderEntryModeType.Sell)
                        {
                            this.ctrChartTraderControl.SubmitOrder(VeltaLia.Cbi.OrderAction.Sell, valueByY, 0.0, VeltaLia.Cbi.OrderType.Limit, true);
                        }
                    }
                    else if (this.canvasPanning)
                    {
                        // Ending a canvas pan restores the cursor that was active before the pan.
                        if (pnlChart == null)
                            Trace.WriteLine("ERROR in ChartControl.OnMouseUp(): tracepoint21");
                        this.pnlChart.Cursor = this.currentCursor;
                        this.canvasPanning = false;
                    }
                    else if (this.objectMoving)
                    {
                        // When the moved object has a global counterpart, its tag is first given
                        // the "@" prefix, with a new auto tag if it had none. Its global
                        // properties are then copied over, and the static changed event is raised
                        // with Moved. AttachedTo is passed to that event as the Instrument.
                        this.objectMoving = false;
                        if ((this.selectedObject != null) && (this.selectedObject.globalObject != null))
                        {
                            if (!this.selectedObject.Tag.StartsWith("@"))
                            {
                                this.selectedObject.Tag = "@" + this.GetNewAutoTag();
                            }
                            this.selectedObject.CopyGlobalPropertiesTo(this.selectedObject.globalObject);
                            ChartControl.globalChartObjectChangedEventHandler.Invoke(this, new GlobalChartObjectChangedEventArgs((Instrument)this.selectedObject.AttachedTo, this.selectedObject, ChangedAction.Moved));
                        }
                    }
                    else if (this.objectDragging)
                    {
                        // A drop is processed only over a panel and only while the cursor shows
                        // seriesDragCursor. In every other case, only the cursor restore and flag
                        // reset after this block run.
                        if ((panel != null) && (this.pnlChart.Cursor == this.seriesDragCursor))
                        {
                            // These flags record where the drop landed. Each new panel starts with
                            // the right scale. AddPanel appends the panel, so the new one is found
                            // at the last index of Panels.
                            bool newSeries = false;
                            bool newPanelBottom = false;
                            bool newPanelTop = false;
                            bool newPanelSplitter = false;
                            ScaleJustification insertedObjectScaleJustification;
                            if (this.highlightNewPanelBottom)
                            {
                                // AddPanel's first argument is true only when the dragged object
                                // is a series container holding bars.
                                this.AddPanel((this.selectedObject is ChartSeriesContainer) && ((this.selectedObject as ChartSeriesContainer).barsArray != null), null);
                                newPanelBottom = true;
                                insertedObjectScaleJustification = ScaleJustification.Right;
                            }
                            else if (this.highlightNewPanelTop)
                            {
                                this.AddPanel((this.selectedObject is ChartSeriesContainer) && ((this.selectedObject as ChartSeriesContainer).barsArray != null), null);
                                // Begin MoveToTop
                                ChartPanel topPanel = this.Panels[this.Panels.Length - 1];
                                // The new top panel is bubbled upward. The loop ends only because
                                // each MoveDownPanel call on the index above lowers topPanel.panel
                                // by one; for example, a panel added at index 3 triggers calls for
                                // 2, 1 and 0.
                                while (topPanel.panel > 0)
                                {
                                    this.MoveDownPanel(topPanel.panel - 1);
                                }
                                // End MoveToTop
                                newPanelTop = true;
                                insertedObjectScaleJustification = ScaleJustification.Right;
                            }
                            else if (this.highlightNewPanelSplitter)
                            {
                                // For a drop on a splitter, a panel is appended and moved up until
                                // its index equals highlightNewPanelSplitterIdx; for example, a
                                // panel added at 4 with target 2 triggers calls for 3 and 2.
                                this.AddPanel(false, null);
                                ChartPanel insertedPanel = this.Panels[this.Panels.Length - 1];
                                while (insertedPanel.panel > this.highlightNewPanelSplitterIdx)
                                {
                                    this.MoveDownPanel(insertedPanel.panel - 1);
                                }
                                newPanelSplitter = true;
                                insertedObjectScaleJustification = ScaleJustification.Right;
                            }
                            else
                            {
                                // A drop on an existing panel lets
                                // GetInsertedObjectScaleJustification choose the scale side from
                                // e.X. That call can also set newSeries or newPanelBottom through
                                // its ref arguments.
                                insertedObjectScaleJustification = this.GetInsertedObjectScaleJustification(panel, this.selectedObject, ref newSeries, ref newPanelBottom, true, e.X);
                            }
                            // The indicator drop target is computed this way: a bottom drop gives
                            // the last index, a top drop gives 0, a splitter drop gives the
                            // splitter index, and anything else gives the panel under the cursor.
                            // Staying on the same panel with a different side changes only the
                            // side. A different panel, or any top drop, moves the indicator
                            // together with its dependents.
                            if ((!newSeries && (this.selectedObject is ChartSeriesContainer)) && ((this.selectedObject as ChartSeriesContainer).indicator != null))
                            {
                                IndicatorBase indicator = (this.selectedObject as ChartSeriesContainer).indicator;
                                ScaleJustification scaleJustification = indicator.ScaleJustification;
                                int panelIdx = this.GetPanelIdx(indicator);
                                int nbrNewPanel = newPanelBottom ? (this.Panels.Length - 1) : (newPanelTop ? 0 : (newPanelSplitter ? this.highlightNewPanelSplitterIdx : panel.panel));
                                if ((panelIdx == nbrNewPanel) && (insertedObjectScaleJustification != indicator.ScaleJustification))
                                {
                                    indicator.ScaleJustification = insertedObjectScaleJustification;
                                }
                                else if (this.highlightNewPanelTop || (panelIdx != nbrNewPanel))
                                {
                                    // Dependents are other indicators with Panel below zero that
                                    // take an indicator as input and sit on the same panel. The
                                    // input is matched to the dragged indicator by ToString, not
                                    // by reference.
                                    ArrayList movedIndicators = new ArrayList();
                                    movedIndicators.Add(indicator);
                                    foreach (IndicatorBase otherIndicator in this.indicators)
                                    {
                                        if (!object.ReferenceEquals(otherIndicator, indicator))
                                        {
                                            if (otherIndicator.Input == null)
                                                Trace.WriteLine("ERROR in ChartControl.OnMouseUp(): tracepoint23");
                                            if (((otherIndicator.Panel < 0) && (otherIndicator.Input as DataSeriesHelper).DataSeries is IndicatorBase) && (((otherIndicator.Input as DataSeriesHelper).DataSeries as IndicatorBase).ToString() == indicator.ToString()) && (panelIdx == this.GetPanelIdx(otherIndicator)))
                                            {
                                                movedIndicators.Add(otherIndicator);
                                            }
                                        }
                                    }
                                    foreach (IndicatorBase movedIndicator in movedIndicators)
                                    {
                                        // Each moved indicator has its cached input-indicator
                                        // panel cleared to -1 and gets the new scale side.
                                        this.MoveIndicator(movedIndicator, this.GetPanelIdx(movedIndicator), nbrNewPanel);
                                        movedIndicator.cacheInputIndicatorPanel = -1;
                                        movedIndicator.ScaleJustification = insertedObjectScaleJustification;
                                    }
                                    // Only the dragged indicator gets an explicit Panel value; its
                                    // dependents are moved only through MoveIndicator.
                                    indicator.Panel = nbrNewPanel;
                                    indicator.ScaleJustification = insertedObjectScaleJustification;
                                    // The chart object list is locked while drawings are moved.
                                    // Drawings attached to any moved indicator follow it to the
                                    // new panel. The exception is a drawing the indicator made on
                                    // itself while its DrawOnPricePanel is set; that drawing stays
                                    // where it is.
                                    lock (this.chartObjects)
                                    {
                                        foreach (ChartObject chartObject in this.chartObjects)
                                        {
                                            if (chartObject.AttachedTo != null)
                                            {
                                                if ((chartObject.drawnByScript == chartObject.AttachedTo) && !(chartObject.drawnByScript is IndicatorBase))
                                                    Trace.WriteLine("ERROR in ChartControl.OnMouseUp(): tracepoint24");
                                                if (movedIndicators.Contains(chartObject.AttachedTo) && !(((chartObject.drawnByScript == chartObject.AttachedTo) && chartObject.drawnByScript is IndicatorBase) && (chartObject.drawnByScript as IndicatorBase).DrawOnPricePanel))
                                                {
                                                    chartObject.Panel = nbrNewPanel;
                                                }
                                            }
                                        }
                                    }
                                }
                                // ResetEmptyScaleToAutomatic receives the old panel, the old side
                                // and the new side. The y buffers and the data box are then
                                // rebuilt for the new layout.
                                this.ResetEmptyScaleToAutomatic(panelIdx, scaleJustification, insertedObjectScaleJustification);
                                this.ResetAllPanelsYBuffer();
                                this.InitDataBox();
                            }
                            else if (!newSeries && (this.selectedObject is ChartSeriesContainer) && ((this.selectedObject as ChartSeriesContainer).barsArray != null))
                            {
                                // A bars series is dropped. It uses the same target-panel rule as
                                // indicators, and its original panel and side are recorded before
                                // anything changes.
                                VeltaLia.Data.Bars barsArray = (this.selectedObject as ChartSeriesContainer).barsArray;
                                ScaleJustification scaleJustification = barsArray.ScaleJustification;
                                int barsPanel = barsArray.Panel;
                                int nbrNewPanel = newPanelBottom ? (this.Panels.Length - 1) : (newPanelTop ? 0 : (newPanelSplitter ? this.highlightNewPanelSplitterIdx : panel.panel));

                                if (barsArray == null)
                                    Trace.WriteLine("ERROR in ChartControl.OnMouseUp(): tracepoint25a");
                                if (barsArray.barsData == null)
                                    Trace.WriteLine("ERROR in ChartControl.OnMouseUp(): tracepoint25b");

                                // With the chart trader on, the primary series must keep the right
                                // scale. Any other side shows an error, and newSeries is set to
                                // true so that the relocation below is skipped. Executions, scales
                                // and y buffers are still refreshed afterwards.
                                if (this.ChartTraderEnabled && barsArray.barsData.IsPrimarySeries && insertedObjectScaleJustification != ScaleJustification.Right)
                                {
                                    System.Windows.Forms.MessageBox.Show(ChartControl.chartTraderScaleErrorTxt, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                                    newSeries = true;
                                }

                                if (!newSeries)
                                {
                                    // The series is relocated when the drop is on top, on another
                                    // panel, or on another scale side. RelocateBarsToPanel is
                                    // called only when the panel actually changes.
                                    if (this.highlightNewPanelTop || (barsPanel != nbrNewPanel) || (insertedObjectScaleJustification != barsArray.ScaleJustification))
                                    {
                                        if (barsPanel != nbrNewPanel)
                                        {
                                            this.RelocateBarsToPanel(barsArray, nbrNewPanel);
                                        }
                                        barsArray.ScaleJustification = insertedObjectScaleJustification;
                                        // Two kinds of indicator follow the bars. The first is an
                                        // indicator with Panel below zero whose input is this
                                        // exact Bars instance. The second is a strategy indicator
                                        // whose first BarsArray entry is this instance. Both must
                                        // be on the old panel, and each has its cached input-bars
                                        // panel cleared.
                                        ArrayList movedIndicators = new ArrayList();
                                        foreach (IndicatorBase otherIndicator in this.indicators)
                                        {
                                            if (otherIndicator.Input == null)
                                                Trace.WriteLine("ERROR in ChartControl.OnMouseUp(): tracepoint26");
                                            if (((otherIndicator.Panel < 0) && (otherIndicator.Input as DataSeriesHelper).DataSeries is VeltaLia.Data.Bars) && (object.ReferenceEquals((otherIndicator.Input as DataSeriesHelper).DataSeries as VeltaLia.Data.Bars, barsArray) && (barsPanel == this.GetPanelIdx(otherIndicator))))
                                            {
                                                movedIndicators.Add(otherIndicator);
                                            }
                                            else if ((otherIndicator.Strategy != null) && (otherIndicator.BarsArray.Length > 0) && ((otherIndicator.BarsArray[0] != null) && object.ReferenceEquals(otherIndicator.BarsArray[0], barsArray)) && (barsPanel == this.GetPanelIdx(otherIndicator)))
                                            {
                                                movedIndicators.Add(otherIndicator);
                                            }
                                        }
                                        foreach (IndicatorBase movedIndicator in movedIndicators)
                                        {
                                            this.MoveIndicator(movedIndicator, this.GetPanelIdx(movedIndicator), nbrNewPanel);
                                            movedIndicator.cacheInputBarsPanel = -1;
                                            movedIndicator.ScaleJustification = insertedObjectScaleJustification;
                                        }
                                        // Drawings attached to these bars or to a moved indicator
                                        // follow to the new panel and side. Any other drawing
                                        // follows only when it was drawn by a strategy whose first
                                        // BarsArray entry is these bars.
                                        lock (this.chartObjects)
                                        {
                                            foreach (ChartObject chartObject in this.chartObjects)
                                            {
                                                if (!ReferenceEquals(chartObject.AttachedTo, barsArray) && !movedIndicators.Contains(chartObject.AttachedTo))
                                                {
                                                    if (((chartObject.drawnByScript != null) && (chartObject.drawnByScript is StrategyBase)) && (((chartObject.drawnByScript as StrategyBase).BarsArray.Length > 0) && ReferenceEquals((chartObject.drawnByScript as StrategyBase).BarsArray[0], barsArray)))
                                                    {
                                                        chartObject.Panel = nbrNewPanel;
                                                        chartObject.ScaleJustification = insertedObjectScaleJustification;
                                                    }
                                                }
                                                else
                                                {
                                                    chartObject.Panel = nbrNewPanel;
                                                    chartObject.ScaleJustification = insertedObjectScaleJustification;
                                                }
                                            }
                                        }
                                        this.ReaddChartObjects(barsArray, true);
                                        this.InitDataBox();
                                    }
                                }
                                // Executions are relocated after any bars drop, including a
                                // rejected one.
                                this.RelocateExecutionsToPanels();
                                this.ResetEmptyScaleToAutomatic(barsPanel, scaleJustification, insertedObjectScaleJustification);
                                this.ResetAllPanelsYBuffer();
                            }
                            // Panels left empty by the drop are removed. Bars panel indices are
                            // rebuilt when a panel was removed or a new one was inserted. The
                            // indicator panel cache is reset after every processed drop.
                            int removedPanels = this.RemoveEmptyPanels();
                            if (((removedPanels > 0) || this.highlightNewPanelTop) || (this.highlightNewPanelSplitter || this.highlightNewPanelBottom))
                            {
                                this.ReindexBarsPanels();
                            }
                            this.ResetIndicatorPanelCache();
                        }
                        // Every series drag ends here with the cursor restored, whether or not the
                        // drop was processed.
                        this.pnlChart.Cursor = this.currentCursor;
                        this.objectDragging = false;
                    }
                    else if (this.showForbiddenCursor)
                    {
                        this.pnlChart.Cursor = this.currentCursor;
                        this.showForbiddenCursor = false;
                    }
                }
                else if (e.Button == MouseButtons.Middle)
                {
                    // The middle button uses the same direct-entry conditions as the left button
                    // but places stop orders. A stop-limit order is sent when the Ctrl state
                    // matches StopMarketDefault; otherwise a plain stop is sent. With the default
                    // off, a plain middle click gives a stop-limit and Ctrl+middle gives a stop.
                    ChartPanel panel = this.GetPanel(e.Y);
                    Bars primarySeries = this.GetPrimarySeries();
                    if ((this.ChartTraderEnabled && (primarySeries != null)) && ((this.DirectChartEntry && (this.Panels.Length > 0)) && ((panel == this.Panels[0]) && (primarySeries != null))) && ((primarySeries.MarketData != null) && (primarySeries.MarketData.Last != null)))
                    {
                        if (panel == null)
                            Trace.WriteLine("ERROR in ChartControl.OnMouseUp(): tracepoint27");
                        if (ctrChartTraderControl == null)
                            Trace.WriteLine("ERROR in ChartControl.OnMouseUp(): tracepoint28");
                        if (((Control.ModifierKeys & Keys.Control) == Keys.Control) && this.StopMarketDefault || ((Control.ModifierKeys & Keys.Control) != Keys.Control) && !this.StopMarketDefault)
                        {
                            if (primarySeries.Instrument == null)
                                Trace.WriteLine("ERROR in ChartControl.OnMouseUp(): tracepoint29");
                            if ((primarySeries.Instrument != null) && (primarySeries.Instrument.MasterInstrument == null))
                                Trace.WriteLine("ERROR in ChartControl.OnMouseUp(): tracepoint30");
                            // For a stop-limit order, the stop is the clicked price and the limit
                            // is offset from it by StopLimitOffset ticks. In Dynamic mode a click
                            // above the last price buys, the reverse of a left click. For example,
                            // a click at 100.00 with last 99.50, an offset of 2 and a tick size of
                            // 0.25 gives a buy with stop 100.00 and limit 100.50.
                            double valueByY = panel.GetValueByY(e.Y);
                            try
                            {
                                // Any exception in this block, whether from converting
                                // StopLimitOffset or from submitting the order, is caught. In that
                                // case the chart trader is asked to query the limit offset for the
                                // clicked price at the click point.
                                int offsetTicks = Convert.ToInt32(this.StopLimitOffset);
                                if (this.OrderEntryMode == OrderEntryModeType.Dynamic)
                                {
                                    VeltaLia.Cbi.OrderAction action = (valueByY > primarySeries.MarketData.Last.Price) ? VeltaLia.Cbi.OrderAction.Buy : VeltaLia.Cbi.OrderAction.Sell;
                                    this.orderAction = action;
                                    this.ctrChartTraderControl.SubmitOrder(action, valueByY + (((valueByY > primarySeries.MarketData.Last.Price) ? 1 : -1) * (offsetTicks * primarySeries.Instrument.MasterInstrument.TickSize)), valueByY, VeltaLia.Cbi.OrderType.StopLimit, true);
                                }
                                else if (this.OrderEntryMode == OrderEntryModeType.Buy)
                                {
                                    this.ctrChartTraderControl.SubmitOrder(VeltaLia.Cbi.OrderAction.Buy, valueByY + (offsetTicks * primarySeries.Instrument.MasterInstrument.TickSize), valueByY, VeltaLia.Cbi.OrderType.StopLimit, true);
                                }
                                else if (this.OrderEntryMode == OrderEntryModeType.Sell)
                                {
                                    this.ctrChartTraderControl.SubmitOrder(VeltaLia.Cbi.OrderAction.Sell, valueByY - (offsetTicks * primarySeries.Instrument.MasterInstrument.TickSize), valueByY, VeltaLia.Cbi.OrderType.StopLimit, true);
                                }
                            }
                            catch
                            {
                                if (chartTrader == null)
                                    Trace.WriteLine("ERROR in ChartControl.OnMouseUp(): tracepoint31");
                                chartTrader.QueryLimitOffset(valueByY, new System.Drawing.Point(e.X, e.Y));
                            }
                        }
                        else
                        {
                            // A plain stop order puts the clicked price in the stop position and
                            // 0.0 in the limit position. In Dynamic mode a click at exactly the
                            // last price sells.
                            double valueByY = panel.GetValueByY(e.Y);
                            if (this.OrderEntryMode == OrderEntryModeType.Dynamic)
                            {
                                VeltaLia.Cbi.OrderAction action = (valueByY > primarySeries.MarketData.Last.Price) ? VeltaLia.Cbi.OrderAction.Buy : VeltaLia.Cbi.OrderAction.Sell;
                                this.orderAction = action;
                                this.ctrChartTraderControl.SubmitOrder(action, 0.0, valueByY, VeltaLia.Cbi.OrderType.Stop, true);
                            }
                            else if (this.OrderEntryMode == OrderEntryModeType.Buy)
                            {
                                this.ctrChartTraderControl.SubmitOrder(VeltaLia.Cbi.OrderAction.Buy, 0.0, valueByY, VeltaLia.Cbi.OrderType.Stop, true);
                            }
                            else if (this.OrderEntryMode == OrderEntryModeType.Sell)
                            {
                                this.ctrChartTraderControl.SubmitOrder(VeltaLia.Cbi.OrderAction.Sell, 0.0, valueByY, VeltaLia.Cbi.OrderType.Stop, true);
                            }
                        }
                    }
                    else if (this.canvasPanning)
                    {
                        // The middle button can also end a canvas pan.
                        this.pnlChart.Cursor = this.currentCursor;
                        this.canvasPanning = false;
                    }
                    else if (this.objectDragging && (this.pnlChart.Cursor == this.seriesDragCursor))
                    {
                        // A series drag released with the middle button is only cancelled; no drop
                        // is processed.
                        this.pnlChart.Cursor = this.currentCursor;
                        this.objectDragging = false;
                    }
                }
            }
            // The press and zoom positions return to -1, which later releases treat as having no
            // press recorded.
            this.mouseDownX = -1;
            this.mouseDownY = -1;
            this.zoomX = -1;
            this.zoomY = -1;
            this.Arrange();
        }

        /// <summary>
        /// The wheel does nothing when no bars are loaded. It acts only when the chart trader is
        /// hidden or the mouse x lies between 0 and the chart trader panel's left edge.
        /// </summary>
        private void OnMouseWheel(object sender, MouseEventArgs e)
        {
            if (this.BarsArray.Length == 0)
            {
                return;
            }
            if (!this.ctrChartTraderControl.Visible || ((this.actualMouseX >= 0) && (this.actualMouseX < this.pnlChartTrader.Location.X)))
            {
                // The panel for Shift+wheel is taken from mouseY, while the z-order readout below
                // uses actualMouseY. With a selection, Shift held and a valid panel, wheel-up
                // sends the object backwards and wheel-down brings it forward.
                ChartPanel panel = this.GetPanel(this.mouseY);
                int panelIdx = (panel == null) ? -1 : panel.panel;
                if ((this.selectedObject != null) && ((Control.ModifierKeys & Keys.Shift) != Keys.None) && (panelIdx >= 0))
                {
                    if (e.Delta > 0)
                    {
                        this.DoSendBackwards(panelIdx);
                    }
                    else
                    {
                        this.DoBringForward(panelIdx);
                    }
                    // The readout is "Level n of m", where m is the number of distinct z-orders
                    // and n is m minus the position of the selected object's z-order in that list.
                    // For example, with 3 levels and the selected value at position 0, it shows
                    // "Level 3 of 3". If the value is absent, n becomes m + 1.
                    ArrayList sortedObjects = ((this.BarsArray.Length == 0) || (this.GetPanel(this.actualMouseY) == null)) ? new ArrayList() : this.GetSortedObjectsForSelecting(this.GetBarsArrayInstruments(), this.GetPanel(this.actualMouseY).panel);
                    ArrayList zOrderLevels = GetZOrderLevels(sortedObjects);
                    this.zOrderDisplayText = (zOrderLevels.Count == 0) ? string.Empty : string.Format("Level {0} of {1}", zOrderLevels.Count - zOrderLevels.IndexOf(this.selectedObject.ZOrder), zOrderLevels.Count);
                    // The readout width is measured once with the level count in both places and
                    // cached while it is nonzero. Later changes in the number of levels do not
                    // re-measure it.
                    if (this.zOrderInfoWidth == 0)
                    {
                        Graphics graphics = Graphics.FromImage(new Bitmap(1, 1));
                        this.zOrderInfoWidth = (int)graphics.MeasureString(string.Format("Level {0} of {0}", zOrderLevels.Count), this.Font).Width;
                    }
                    this.Arrange();
                }
                else
                {
                    // The crosshair's screen x is captured before scrolling. After Arrange,
                    // CurrentBar or CurrentTime is recomputed from that same x, so the crosshair
                    // stays still on screen and reports the data now under it.
                    int currentX;
                    int scrollBars;
                    if (this.EquidistantBars)
                    {
                        currentX = this.GetXByBarIdxEquidistant(this.CurrentBar);
                    }
                    else
                    {
                        currentX = this.GetXByTime(this.CurrentTime);
                    }
                    // The step is 3 bars per 120 wheel units, or 9 with Ctrl held, and uses
                    // integer division. One notch of 120 scrolls 3 bars, and a delta of 60 scrolls
                    // 1. scrollTime is that bar count times one bar's duration in seconds.
                    int step = (((Control.ModifierKeys & Keys.Control) == Keys.None) ? 1 : 3) * 3;
                    scrollBars = (step * Math.Abs(e.Delta)) / 120;
                    TimeSpan scrollTime = new TimeSpan(0, 0, scrollBars * (int)this.BarTimePainted.TotalSeconds);
                    if (e.Delta > 0)
                    {
                        if (this.EquidistantBars)
                        {
                            // Wheel-up moves forward. The equidistant cap is Count + BarsPainted -
                            // 2, so with 500 bars and 100 painted, LastBarPainted can reach 598,
                            // past the last bar index of 499.
                            this.LastBarPainted = Math.Min(this.LastBarPainted + scrollBars, (this.BarsArray[0].Count + this.BarsPainted) - 2);
                        }
                        else
                        {
                            // The time-based forward limit is BarsMaxTime plus the painted net
                            // time minus one bar, with that span floored at zero. Both the limit
                            // and the step are converted to clock time by GetGrossTimeDiff from
                            // their start times.
                            TimeSpan maxSpan = this.NetTimePainted.Subtract(this.BarTimePainted);
                            if (maxSpan < TimeSpan.Zero)
                            {
                                maxSpan = TimeSpan.Zero;
                            }
                            DateTime maxTime = this.commonSession.BarsMaxTime.Add(this.commonSession.GetGrossTimeDiff(this.commonSession.BarsMaxTime, maxSpan));
                            DateTime scrolledTime = this.LastBarTimePainted.Add(this.commonSession.GetGrossTimeDiff(this.LastBarTimePainted, scrollTime));
                            this.LastBarTimePainted = new DateTime(Math.Min(scrolledTime.Ticks, maxTime.Ticks));
                        }
                        this.doRefreshDrawingOrder = true;
                    }
                    else
                    {
                        if (this.EquidistantBars)
                        {
                            // The backward floor is min(Count, BarsPainted) - 1. With 500 bars and
                            // 100 painted, it keeps LastBarPainted at or above 99. With only 50
                            // bars, the floor is 49, the last bar.
                            this.LastBarPainted = Math.Max(this.LastBarPainted - scrollBars, Math.Min(this.BarsArray[0].Count, this.BarsPainted) - 1);
                        }
                        else
                        {
                            // The time-based backward limit is BarsMinTime plus the painted net
                            // time converted to gross time, so the left edge cannot go before the
                            // data start.
                            DateTime minTime = this.commonSession.BarsMinTime.Add(this.commonSession.GetGrossTimeDiff(this.commonSession.BarsMinTime, this.NetTimePainted));
                            DateTime scrolledTime = this.LastBarTimePainted.Add(this.commonSession.GetGrossTimeDiff(this.LastBarTimePainted, -scrollTime));
                            this.LastBarTimePainted = new DateTime(Math.Max(scrolledTime.Ticks, minTime.Ticks));
                        }
                        this.doRefreshDrawingOrder = true;
                    }
                    // Arrange must run before currentX is converted back, so that the lookup uses
                    // the scrolled range.
                    this.Arrange();
                    if (this.EquidistantBars)
                    {
                        this.CurrentBar = this.GetBar(currentX);
                    }
                    else
                    {
                        this.CurrentTime = this.GetTimeByX(currentX);
                    }
                    // After the data box update, the mini data box is refreshed only when no pan
                    // is running, direct entry is off, and the mouse is still over the panel it
                    // shows. Exceptions from that refresh are ignored.
                    this.UpdateDataBox();
                    if ((this.miniDataBox != null) && !this.canvasPanning)
                    {
                        if (!this.ChartTraderEnabled || !this.ctrChartTraderControl.chkDirectChartEntry.Checked)
                        {
                            if ((this.GetPanel(this.actualMouseY) != null) && object.ReferenceEquals(this.GetPanel(this.actualMouseY), this.miniDataBox.currentPanel) && (this.actualMouseX >= 0))
                            {
                                try
                                {
                                    this.miniDataBox.UpdateMiniDataBox(this, this.GetPanel(this.actualMouseY), this.actualMouseX);
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collects each ZOrder value that differs from the one before it, in input order. Only
        /// neighbours are compared, so the input must already be grouped by z-order; for example,
        /// 5,5,3,3,1 gives [5,3,1]. A leading ZOrder equal to int.MinValue is not counted, because
        /// it matches the start marker.
        /// </summary>
        private static ArrayList GetZOrderLevels(ArrayList sortedObjects)
        {
            ArrayList list = new ArrayList();
            int lastZOrder = int.MinValue;
            foreach (ChartObject chartObject in sortedObjects)
            {
                if (chartObject.ZOrder != lastZOrder)
                {
                    list.Add(chartObject.ZOrder);
                    lastZOrder = chartObject.ZOrder;
                }
            }
            return list;
        }
    }
}
