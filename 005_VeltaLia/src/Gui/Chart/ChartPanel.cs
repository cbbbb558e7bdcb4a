/*
 * Computes the vertical value range of one axis side (right, left or overlay) of a chart pane. The
 * result is stored in the side's yAxisTmpValues entry and in the matching PanelData
 * FixedPanelMax/Min fields. The range is built in stages, in order: highs and lows of auto-scaled
 * bar series, indicator extremes, extents of auto-scaled drawing objects, percent or price
 * margins, y-zoom, chart trader price levels and position, tick padding near the last close, a
 * proportional margin, and finally any fixed user range. Snapshot fields on yAxisTmpValue carry
 * state between calls, so a result depends on earlier calls for the same side. The shared
 * chart-object collections are read under Monitor locks.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Threading;
using System.Diagnostics;
using VeltaLia.Indicator;
using VeltaLia.Cbi;
using VeltaLia.Data;

namespace VeltaLia.Gui.Chart
{
    /// <summary>
    /// The ChartPanel renders price, volume and other indicator data visually. Each pane within a chart represents a ChartPanel. A ChartPanel can render multiple sets of values using<br />
    /// multiple axis data (ie. one set of values is rendered using the left axis, while another set is rendered using the right axis).
    /// </summary>
    /// <remarks>Namespace: VeltaLia.Gui.Chart</remarks>
    internal partial class ChartPanel
    {
        /// <summary>
        /// Runs for one side at a time. The integer value of scaleJustification indexes
        /// yAxisTmpValues, so each side keeps its own range and snapshots. When another pane is
        /// maximized, nothing beyond the resets below is done.
        /// </summary>
        internal void CalculateMinMax(ScaleJustification scaleJustification)
        {
            // Start from sentinels: min at double.MaxValue and max at double.MinValue mean "no
            // value yet". Later checks compare against these exact values, so any source that
            // finds nothing leaves them as they are.
            yAxisTmpValues[(int)scaleJustification].min = double.MaxValue; 			// the min value of the current ChartPanel
            yAxisTmpValues[(int)scaleJustification].max = double.MinValue; 			// the max value of the current ChartPanel
            YAxisTmpValues yAxisTmpValue = yAxisTmpValues[(int)scaleJustification];

            // Both caches are reset on every call, including calls that return early because
            // another pane is maximized.
            cacheGetValByYLogMin = double.MinValue;
            cacheGetValByYLogMax = double.MinValue;

            // maxBar and minBar hold only the bar-series extremes. They stay separate from
            // yAxisTmpValues so the indicator stage can compare an indicator's newest value
            // against the bars alone.
            double maxBar = double.MinValue; 			// the max high of the current chart bars
            double minBar = double.MaxValue; 			// the min low  of the current chart bars
            // fallback is the first bar series' tick size, or 1 when the pane has no bar series.
            // Every later padding step is measured in it. With a tick size of 0.25 the steps below
            // are 0.25 and 0.125.
            double fallback = barsArray.Length == 0 ? 1 : barsArray[0].Instrument.MasterInstrument.TickSize;
            // True only when the side being computed uses logarithmic scaling. It selects the log
            // branches for chart objects and the minValueOnLogScale margin at the end.
            bool scaleJustLog = (scaleJustification == ScaleJustification.Right && PanelData.YAxisScalingTypeRight == YAxisScalingType.Logarithmic) ||
                                (scaleJustification == ScaleJustification.Left && PanelData.YAxisScalingTypeLeft == YAxisScalingType.Logarithmic) ||
                                (scaleJustification == ScaleJustification.Overlay && PanelData.YAxisScalingTypeOver == YAxisScalingType.Logarithmic);

            // check if other chart panel is maximized
            foreach (ChartPanel panel in chartControl.Panels)
                if (panel != this && panel.PanelData.Maximized)
                    return;

            // Reaching this point means no other pane is maximized. Otherwise the method has
            // already returned, with this side's min and max still at the sentinels set above.
            int indicatorsCount = 0;
            int barsCount = 0;
            // Counts only auto-scaled indicators and auto-scaled bar series on this side. The
            // counts decide whether a default source must be forced on.
            foreach (IndicatorBase indicator in indicators)
                if (indicator.ScaleJustification == scaleJustification && indicator.AutoScale)
                    indicatorsCount++;
            foreach (Bars tempBars in barsArray)
                if (tempBars.ScaleJustification == scaleJustification && tempBars.barsData.AutoScale)
                    barsCount++;

            // if nothing to calculate for time based bars request the info for default e serie
            if (indicatorsCount == 0 && barsCount == 0 && chartControl.pendingBarsToLoad == 0)
                foreach (Bars tempBars in barsArray)
                    if (tempBars.ScaleJustification == scaleJustification)
                    {
                        // When nothing on this side is auto-scaled and no bars are pending, the
                        // first bar series on this side is switched to AutoScale so the axis has
                        // at least one source. The change is stored on barsData and outlasts this
                        // call.
                        tempBars.barsData.AutoScale = true;
                        break;
                    }

            // calculate min/max for the bar values
            for (int j = 0; j < barsArray.Length; j++)
            {
                Bars curBars = barsArray[j];
                // Transparent chart styles, series that are not auto-scaled and series on other
                // sides add nothing to the bar extremes.
                if (!curBars.barsData.ChartStyle.IsTransparent && curBars.barsData.AutoScale && curBars.ScaleJustification == scaleJustification)
                {
                    // EntireDateRangeSeriesOnly scans the whole series, from index 0 to Count - 1.
                    // Every other range type scans only the cached painted window, from
                    // cacheFirstIdxPainted to cacheLastIdxPainted, so scrolling changes the
                    // result.
                    int firstIndex = GetAutoScaleDateRangeType(scaleJustification) == AutoScaleDateRangeType.EntireDateRangeSeriesOnly ? 0 : curBars.cacheFirstIdxPainted;
                    int lastIndex = GetAutoScaleDateRangeType(scaleJustification) == AutoScaleDateRangeType.EntireDateRangeSeriesOnly ? curBars.Count - 1 : curBars.cacheLastIdxPainted;

                    // An empty series under EntireDateRangeSeriesOnly gives lastIndex -1, and the
                    // loop body never runs.
                    for (int barIdx = firstIndex; barIdx <= lastIndex; barIdx++)
                    {
                        // Example: highs 10, 12, 11 and lows 9, 10, 8 over the window give maxBar
                        // 12 and minBar 8.
                        maxBar = Math.Max(maxBar, curBars.GetHigh(barIdx));
                        minBar = Math.Min(minBar, curBars.GetLow(barIdx));
                    }
                }
            }

            // The side's range is overwritten with the bar extremes alone. If no series qualified,
            // both ends stay at their sentinels.
            yAxisTmpValues[(int)scaleJustification].max = maxBar;
            yAxisTmpValues[(int)scaleJustification].min = minBar;

            // special handling for when the indicator max/min values are equal
            bool taintMin = false;
            // taintMin and taintMax record that the indicator stage has already padded the bottom
            // or top by half a tick from the bars. The tick padding near the last close then skips
            // that end, so it is not padded twice.
            bool taintMax = false;
            // Set when any included indicator has DisableScaleBuffer. When true, a zoom factor is
            // applied straight to the range, and the saved-zoom override near the end is skipped.
            bool taintPrice = false;

            int nrLines = 0;
            // calculate min/max for the indicators
            if (indicators.Length > 0)
            {
                // All four accumulators are passed by ref to each included indicator in turn, so
                // after the loop they hold the extremes across all of them. The "Last" pair covers
                // only the indicators' newest values.
                double indicatorsMin = double.MaxValue;
                double indicatorsMax = double.MinValue;
                double indicatorsLastMin = double.MaxValue;
                double indicatorsLastMax = double.MinValue;
                // cbOnClose and noBarOpen end up holding the negated CalculateOnBarClose of the
                // last included indicator whose newest value matched the overall min or max.
                bool cbOnClose = false;
                bool noBarOpen = false;
                // noDataInRange becomes true as soon as any auto-scaled bar series, indicator
                // without a prior exception, or auto-scaled chart object on this side and pane is
                // found. It stays false only when nothing would feed the range.
                bool noDataInRange = false;

                // check if there's any bars to be displayed
                foreach (Bars tBars in barsArray)
                    if (tBars.ScaleJustification == scaleJustification && tBars.BarsData.AutoScale)
                    {
                        noDataInRange = true;
                        break;
                    }

                // Indicators are checked only when no bar series has already set the flag.
                if (!noDataInRange)
                {
                    // check if there's any indicator to be displayed
                    foreach (IndicatorBase indicator in indicators)
                        if (!indicator.hadException && indicator.ScaleJustification == scaleJustification && indicator.AutoScale)
                        {
                            noDataInRange = true;
                            break;
                        }
                }

                // The collection is kept in a local so that Monitor.Exit in the finally releases
                // exactly the object Monitor.Enter locked.
                ChartObjectCollection tempChartObjects;
                Monitor.Enter(tempChartObjects = chartControl.ChartObjects);

                // check if there's any chart object to be displayed
                try
                {
                    // Only objects whose Panel equals panel, that sit on this side and that are
                    // auto-scaled, set the flag.
                    foreach (ChartObject chartObject in chartControl.ChartObjects)
                        if (chartObject.Panel == panel && chartObject.ScaleJustification == scaleJustification && chartObject.AutoScale)
                        {
                            noDataInRange = true;
                            break;
                        }
                }
                finally
                {
                    Monitor.Exit(tempChartObjects);
                }


                // if no items (ie. nothing to calculate with) and there's no bars to load, then request the data for the primary series
                if (!noDataInRange && chartControl.pendingBarsToLoad == 0)
                    foreach (IndicatorBase indicator in indicators)
                        if (indicator.ScaleJustification == scaleJustification)
                        {
                            // This is the indicator fallback, matching the one for bars. When
                            // nothing is auto-scaled here and no bars are loading, the first
                            // indicator on this side is switched to AutoScale, and the change
                            // persists on the indicator.
                            indicator.AutoScale = true;
                            break;
                        }

                // An indicator is included only if it is auto-scaled, enabled, on this side, free
                // of a previous exception and has a non-null first bar series. Once hadException
                // is set, the indicator stays out of this loop on every later call.
                foreach (IndicatorBase indicator in indicators)
                    if (indicator.AutoScale && indicator.Enabled && !indicator.hadException && indicator.ScaleJustification == scaleJustification
                        && indicator.BarsArray.Length != 0 && indicator.BarsArray[0] != null)
                    {
                        try
                        {
                            // The indicator is brought to the Initialized status before it is
                            // asked for values, and each query receives the running accumulators
                            // together with chartControl.
                            indicator.EnsureLifeTimeStatus(LifeTimeStatus.Initialized);
                            indicator.GetMinMaxValues(chartControl, ref indicatorsMin, ref indicatorsMax);
                            indicator.GetMinMaxOfLastValues(chartControl, ref indicatorsLastMin, ref indicatorsLastMax);
                        }
                        catch (Exception getMinMaxValEx)
                        {
                            // On any failure the indicator is flagged and all four accumulators go
                            // back to their sentinels, which also drops the values gathered from
                            // earlier indicators in this loop. The error is logged and the
                            // indicator is skipped.
                            indicator.hadException = true;
                            indicatorsMin = double.MaxValue;
                            indicatorsMax = double.MinValue;
                            indicatorsLastMin = double.MaxValue;
                            indicatorsLastMax = double.MinValue;
                            LogEventArgs.ProcessEventArgs(new LogEventArgs("Error on calculating indicator min/max value for indicator '"
                                + indicator.GetType().Name + "'. Please check the 'GetMinMaxValues' method: " + getMinMaxValEx.Message, LogLevel.Error));
                            continue;
                        }

                        try
                        {
                            // This block is a range check, not a computation. A cast from double
                            // to decimal throws OverflowException for NaN, infinity, or a
                            // magnitude beyond decimal's range (about 7.9e28), and the catch below
                            // then treats the indicator as failed. The results are not kept.
                            // Example: indicatorsMax 1e30 with indicatorsMin 0 makes the cast
                            // throw.
                            if (indicatorsMax != double.MinValue && indicatorsMin != double.MaxValue)
                            {
                                double freq1 = Globals.RoundUpTo125(indicatorsMax - indicatorsMin);
                                decimal freq2 = (decimal)(indicatorsMax - indicatorsMin);
                            }
                            else if (indicatorsMax != double.MinValue)
                            {
                                // When no minimum was reported but a maximum was, only the maximum
                                // is checked.
                                double freq1 = Globals.RoundUpTo125(indicatorsMax);
                                decimal freq2 = (decimal)indicatorsMax;
                            }
                        }
                        catch
                        {
                            // Same recovery as for a failed min/max query, with its own log
                            // message.
                            indicator.hadException = true;
                            indicatorsMin = double.MaxValue;
                            indicatorsMax = double.MinValue;
                            indicatorsLastMin = double.MaxValue;
                            indicatorsLastMax = double.MinValue;
                            LogEventArgs.ProcessEventArgs(new LogEventArgs("Error on setting indicator plot for indicator '"
                                + indicator.GetType().Name + "'. Value outside of valid range.", LogLevel.Error));
                            continue;
                        }


                        // Once any included indicator has DisableScaleBuffer, taintPrice stays
                        // true for the rest of the call.
                        if (!taintPrice && indicator.DisableScaleBuffer)
                            taintPrice = true;

                        // When the extremes of the newest values equal the overall extremes, the
                        // newest value sits at the edge of the range. These flags then record
                        // whether that indicator updates within the bar (CalculateOnBarClose
                        // false), and the half-tick padding below depends on that.
                        if (indicatorsLastMin == indicatorsMin)
                            cbOnClose = !indicator.CalculateOnBarClose;
                        if (indicatorsLastMax == indicatorsMax)
                            noBarOpen = !indicator.CalculateOnBarClose;

                        nrLines += indicator.Lines.Length;
                    }

                // Runs only while the chart shows the newest bar. With equidistant bars that means
                // LastBarPainted has reached the last index. On time-based charts it means
                // LastBarTimePainted has reached the end time of the last bar. With no bar series
                // the whole block is skipped.
                if (barsArray.Length > 0 && ((chartControl.EquidistantBars && chartControl.LastBarPainted >= barsArray[0].Count - 1)
                    || ((!chartControl.EquidistantBars && barsArray[0].Count > 0 && chartControl.LastBarTimePainted >= barsArray[0].GetTimeEnd(barsArray[0].Count - 1)))))
                {
                    // Padding is applied only when the first bar series has a live market data
                    // subscription.
                    if (barsArray[0].MarketDataSubscribed)
                    {
                        // When the bar count or the painted window has changed since the last
                        // snapshot, the current indicator extremes and the window markers are
                        // saved. saveBarsCountBuf itself is refreshed only by the tick-padding
                        // step near the end of the method.
                        if ((barsArray.Length > 0) && ((yAxisTmpValue.saveBarsCountBuf != barsArray[0].Count)
                            || ((chartControl.EquidistantBars && yAxisTmpValue.saveLastBarPainted != chartControl.LastBarPainted)
                            || (!chartControl.EquidistantBars && yAxisTmpValue.saveLastBarTimePainted != chartControl.LastBarTimePainted)
                            || (chartControl.EquidistantBars && yAxisTmpValue.saveBarsPainted != chartControl.BarsPainted)
                            || (!chartControl.EquidistantBars && yAxisTmpValue.saveTimePainted != chartControl.TimePainted))))
                        {
                            yAxisTmpValue.saveIndMin = indicatorsMin;
                            yAxisTmpValue.saveIndMax = indicatorsMax;

                            // Equidistant charts track the painted window by bar index and count,
                            // time-based charts by time. Only the markers for the active mode are
                            // refreshed.
                            if (chartControl.EquidistantBars)
                            {
                                yAxisTmpValue.saveLastBarPainted = chartControl.LastBarPainted;
                                yAxisTmpValue.saveBarsPainted = chartControl.BarsPainted;
                            }
                            else
                            {
                                yAxisTmpValue.saveLastBarTimePainted = chartControl.LastBarTimePainted;
                                yAxisTmpValue.saveTimePainted = chartControl.TimePainted;
                            }
                        }

                        // When an indicator's newest value is the overall minimum and lies at or
                        // below the lowest bar, the bottom is set half a tick below the bar
                        // minimum. yAxisTmpValues min still equals minBar here. Example: minBar
                        // 100.00 and tick 0.25 give 99.875 before Round2TickSize. Taking the lower
                        // of that and saveIndMin keeps the bottom from rising above the lowest
                        // value saved since the last snapshot.
                        if (indicatorsLastMin == indicatorsMin && indicatorsLastMin <= minBar)
                        {
                            if (cbOnClose)
                            {
                                indicatorsMin = barsArray[0].Instrument.MasterInstrument.Round2TickSize(yAxisTmpValues[(int)scaleJustification].min - fallback / 2);
                                if (indicatorsMin < yAxisTmpValue.saveIndMin)
                                    yAxisTmpValue.saveIndMin = indicatorsMin;
                                indicatorsMin = Math.Min(indicatorsMin, yAxisTmpValue.saveIndMin);
                                taintMin = true;
                            }
                        }
                        // Mirror of the minimum case for the top, gated by noBarOpen. Here the top
                        // becomes the larger of the bar maximum and the saved indicator maximum.
                        // Example: maxBar 105.00, tick 0.25, saveIndMax 104.50. The Round2TickSize
                        // result for 105.125 replaces the saved value if larger, and then becomes
                        // the top.
                        if (indicatorsLastMax == indicatorsMax && indicatorsLastMax >= maxBar)
                        {
                            if (noBarOpen)
                            {
                                indicatorsMax = barsArray[0].Instrument.MasterInstrument.Round2TickSize(yAxisTmpValues[(int)scaleJustification].max + fallback / 2);
                                if (indicatorsMax > yAxisTmpValue.saveIndMax)
                                    yAxisTmpValue.saveIndMax = indicatorsMax;
                                indicatorsMax = Math.Max(yAxisTmpValues[(int)scaleJustification].max, yAxisTmpValue.saveIndMax);
                                taintMax = true;
                            }
                        }
                    }
                }

                // Merges the indicator range into the bar range. Sentinel accumulators change
                // nothing here, because double.MaxValue and double.MinValue lose every Min and Max
                // comparison against a real value.
                yAxisTmpValues[(int)scaleJustification].max = Math.Max(yAxisTmpValues[(int)scaleJustification].max, indicatorsMax);
                yAxisTmpValues[(int)scaleJustification].min = Math.Min(yAxisTmpValues[(int)scaleJustification].min, indicatorsMin);
            }

            // Only the baskets whose indices are returned here are scanned for chart objects
            // below.
            int[] chartObjectBasketsToLookIn = chartControl.GetChartObjectBasketsToLookIn();

            // The axis span from GetMax and GetMin is taken once, before the object loop. The log
            // branches use it to turn an object's pixel height into a value distance.
            double MaxMinusMin = ChartControl.MaxMinusMin(GetMax(scaleJustification), GetMin(scaleJustification));

            // calculate min/max for the chart objects
            if (chartControl.BarsArray.Length > 0 &&
                GetAutoScaleDateRangeType(scaleJustification) != AutoScaleDateRangeType.EntireDateRangeSeriesOnly)
            {
                // Seeded with the range gathered so far, so the merge after the loop can only
                // widen the range, never narrow it.
                double chartObjectsMax = yAxisTmpValues[(int)scaleJustification].max;		//set chart object max to min of Y axis
                double chartObjectsMin = yAxisTmpValues[(int)scaleJustification].min;		//set chart object min to max of Y axis

                // Records objects already handled, because the Contains test allows the same
                // object to appear in more than one scanned basket while being counted only once.
                ArrayList foundChartObjects = new ArrayList();

                // The basket list stays locked for the whole scan. The finally releases it even
                // when a GetBounds or GetValueByY call throws.
                Monitor.Enter(chartControl.chartObjectBaskets);
                try
                {
                    // Basket indices beyond the end of chartObjectBaskets are ignored rather than
                    // causing an exception.
                    foreach (int i in chartObjectBasketsToLookIn)
                        if (i < chartControl.chartObjectBaskets.Count)
                            foreach (ChartObject chartObject in (ArrayList)chartControl.chartObjectBaskets[i])
                                if (scaleJustification == chartObject.ScaleJustification && chartObject.Panel == panel
                                    && foundChartObjects.Contains(chartObject) == false)
                                {
                                    // An execution is skipped when its bar series is set not to
                                    // plot executions, unless RestrictedMenu is on.
                                    if (chartObject is ChartExecution && !chartControl.RestrictedMenu &&
                                        ((ChartExecution)chartObject).globalObjectBarSeries.barsData.PlotExecutions == ChartExecutionStyle.DoNotPlot)
                                        continue;

                                    // Fibonacci time extensions and hidden objects never affect
                                    // the vertical range.
                                    if (chartObject is FibonacciTimeExtensions || chartControl.IsHiddenChartObject(chartObject))
                                        continue;

                                    // On a side with a fixed range, objects are not measured,
                                    // though a FibonacciCircle still has GetBounds called first.
                                    // These objects are not added to foundChartObjects.
                                    if ((chartObject.ScaleJustification == ScaleJustification.Right && PanelData.YAxisRangeTypeRight == YAxisRangeType.Fixed) ||
                                        (chartObject.ScaleJustification == ScaleJustification.Overlay && PanelData.YAxisRangeTypeOver == YAxisRangeType.Fixed) ||
                                        (chartObject.ScaleJustification == ScaleJustification.Left && PanelData.YAxisRangeTypeLeft == YAxisRangeType.Fixed))
                                    {
                                        if (chartObject.GetType() == typeof(FibonacciCircle))
                                            ((FibonacciCircle)chartObject).GetBounds(chartControl);
                                        continue;
                                    }

                                    // The object is marked as seen before any branch runs. An
                                    // object later skipped by a visibility test is therefore still
                                    // not revisited from another basket.
                                    foundChartObjects.Add(chartObject);

                                    // Executions are measured on the axis of the bar series
                                    // trading the same instrument, matched by full name. With no
                                    // match they default to Right but are then ignored, because
                                    // gotValue stays false.
                                    if (chartObject is ChartExecution)
                                    {
                                        bool gotValue = false;
                                        ScaleJustification barSeriesYAxis = ScaleJustification.Right;

                                        foreach (Bars tempBars in barsArray)
                                        {
                                            // the execution series may not have scale justifcation set in the chart ... look for it
                                            if (((ChartExecution)chartObject).Execution.Instrument.FullName == tempBars.Instrument.FullName)
                                            {
                                                gotValue = true;
                                                barSeriesYAxis = tempBars.ScaleJustification;
                                                break;
                                            }
                                        }

                                        // An execution counts only inside the painted window: by
                                        // StartBar for equidistant bars, by Time otherwise.
                                        if (gotValue &&
                                            ((chartControl.EquidistantBars && chartControl.FirstBarPainted <= chartObject.StartBar && chartObject.StartBar <= chartControl.LastBarPainted) ||
                                            (!chartControl.EquidistantBars && chartControl.FirstBarTimePainted <= chartObject.Time && chartObject.Time <= chartControl.LastBarTimePainted)))
                                        {
                                            Rectangle tempBounds = ((ChartExecution)chartObject).GetBounds(chartControl, this, barSeriesYAxis);

                                            // On a log scale, the execution's pixel height is
                                            // turned into a value span proportional to the current
                                            // axis span. Example: 12 px in a 400 px pane with a
                                            // span of 20 gives 0.6, so Y minus 0.6 to Y plus 0.6
                                            // is included. Math.Max(1, bounds.Height) avoids
                                            // dividing by zero for a collapsed pane.
                                            if (scaleJustLog)
                                            {
                                                double logLineDelta = (double)tempBounds.Height / Math.Max(1, bounds.Height) * MaxMinusMin;

                                                chartObjectsMax = Math.Max(chartObjectsMax, chartObject.Y + logLineDelta);
                                                chartObjectsMin = Math.Min(chartObjectsMin, chartObject.Y - logLineDelta);
                                            }
                                            else
                                            {
                                                // On a linear scale the bounds are padded by a
                                                // quarter of their height above and below, and the
                                                // padded edges are converted back to values. Y plus
                                                // 1.25 times the height is the bottom edge plus a
                                                // quarter. Screen y grows downward, so the upper
                                                // pixel yields the maximum. Example: Y 100 and
                                                // height 20 give probe pixels 95 and 125. The scale
                                                // is initialised on the object's own side but
                                                // converted on the matched series' side.
                                                InitializeScaleIfUninitialized(chartObject.ScaleJustification, chartObject.Y);
                                                chartObjectsMax = Math.Max(chartObjectsMax, GetValueByY(tempBounds.Y - (int)(.25 * (double)tempBounds.Height), barSeriesYAxis));
                                                chartObjectsMin = Math.Min(chartObjectsMin, GetValueByY(tempBounds.Y + (int)(1.25 * (double)tempBounds.Height), barSeriesYAxis));
                                            }
                                        }
                                    }
                                    else if (chartObject is AndrewsPitchfork && chartObject.AutoScale)
                                    {
                                        // This visibility test, repeated in the branches below,
                                        // widens the painted window to the right by the chart's
                                        // right margin, in virtual bars or virtual time. Objects
                                        // anchored in the empty right margin therefore still
                                        // count.
                                        AndrewsPitchfork andrewsPitchFork = (AndrewsPitchfork)chartObject;

                                        // skip objects that are not on the chart
                                        if (chartControl.EquidistantBars && !andrewsPitchFork.IsAnchorOnChart(chartControl.FirstBarPainted, chartControl.LastBarPainted + chartControl.GetRightMarginVirtBars()) ||
                                            (!chartControl.EquidistantBars && !andrewsPitchFork.IsAnchorOnChart(chartControl.FirstBarTimePainted, chartControl.LastBarTimePainted.Add(chartControl.GetRightMarginVirtTime()))))
                                            continue;
                                        // The pitchfork's range is the spread of its three
                                        // anchors, used unchanged on both linear and log scales.
                                        chartObjectsMax = Math.Max(chartObjectsMax, Math.Max(andrewsPitchFork.Y, Math.Max(andrewsPitchFork.MiddleY, andrewsPitchFork.EndY)));
                                        chartObjectsMin = Math.Min(chartObjectsMin, Math.Min(andrewsPitchFork.Y, Math.Min(andrewsPitchFork.MiddleY, andrewsPitchFork.EndY)));
                                    }
                                    else if (chartObject is FibonacciExtensions && chartObject.AutoScale)
                                    {
                                        if (chartControl.EquidistantBars && !((FibonacciExtensions)chartObject).IsAnchorOnChart(chartControl.FirstBarPainted, chartControl.LastBarPainted + chartControl.GetRightMarginVirtBars()) ||
                                            (!chartControl.EquidistantBars && !((FibonacciExtensions)chartObject).IsAnchorOnChart(chartControl.FirstBarTimePainted, chartControl.LastBarTimePainted.Add(chartControl.GetRightMarginVirtTime()))))
                                            continue;

                                        FibonacciExtensions fibExt = (FibonacciExtensions)chartObject;
                                        // The third level repeats the first leg from the end
                                        // point. Example: Y 100, MiddleY 110 and EndY 105 give
                                        // 115, so the range covers 100 to 115.
                                        double thirdLevelY = fibExt.EndY + (fibExt.MiddleY - fibExt.Y);
                                        chartObjectsMax = Math.Max(chartObjectsMax, Math.Max(fibExt.Y, Math.Max(fibExt.MiddleY, Math.Max(fibExt.EndY, thirdLevelY))));
                                        chartObjectsMin = Math.Min(chartObjectsMin, Math.Min(fibExt.Y, Math.Min(fibExt.MiddleY, Math.Min(fibExt.EndY, thirdLevelY))));
                                    }
                                    else if (chartObject is FibonacciCircle)
                                    {
                                        ((FibonacciCircle)chartObject).GetBounds(chartControl);
                                        // GetBounds runs for every circle before the AutoScale
                                        // test, and valueMax and valueMin are read only after it.
                                        // Only auto-scaled, not rescale-suppressed, exact
                                        // FibonacciCircle instances that pass the visibility test
                                        // contribute.
                                        if (chartObject.AutoScale && !chartControl.IsRescaleSuppressed(chartObject) && chartObject.GetType() == typeof(FibonacciCircle))
                                        {
                                            // skip objects that are not on the chart
                                            if (chartControl.EquidistantBars && !chartObject.IsAnchorOnChart(chartControl.FirstBarPainted, chartControl.LastBarPainted + chartControl.GetRightMarginVirtBars()) ||
                                                (!chartControl.EquidistantBars && !chartObject.IsAnchorOnChart(chartControl.FirstBarTimePainted, chartControl.LastBarTimePainted.Add(chartControl.GetRightMarginVirtTime()))))
                                                continue;

                                            FibonacciCircle fibonacciCircle = (FibonacciCircle)chartObject;
                                            chartObjectsMax = Math.Max(chartObjectsMax, fibonacciCircle.valueMax);
                                            chartObjectsMin = Math.Min(chartObjectsMin, fibonacciCircle.valueMin);
                                        }
                                    }
                                    else if (chartObject is FibonacciRetracements && chartObject.GetType() != typeof(FibonacciCircle) && chartObject.AutoScale)
                                    {
                                        if (chartControl.EquidistantBars && !chartObject.IsAnchorOnChart(chartControl.FirstBarPainted, chartControl.LastBarPainted + chartControl.GetRightMarginVirtBars()) ||
                                            (!chartControl.EquidistantBars && !chartObject.IsAnchorOnChart(chartControl.FirstBarTimePainted, chartControl.LastBarTimePainted.Add(chartControl.GetRightMarginVirtTime()))))
                                            continue;

                                        // Log scale uses only the two anchor values. Linear scale
                                        // uses the top and bottom edges of the retracement's pixel
                                        // bounds, converted on the object's own side.
                                        if (scaleJustLog)
                                        {
                                            FibonacciRetracements fibRetr = (FibonacciRetracements)chartObject;
                                            chartObjectsMax = Math.Max(chartObjectsMax, Math.Max(fibRetr.Y, fibRetr.EndY));
                                            chartObjectsMin = Math.Min(chartObjectsMin, Math.Min(fibRetr.Y, fibRetr.EndY));
                                        }
                                        else
                                        {
                                            Rectangle tempBounds = ((FibonacciRetracements)chartObject).GetBounds(chartControl);

                                            InitializeScaleIfUninitialized(chartObject.ScaleJustification, chartObject.Y);
                                            chartObjectsMax = Math.Max(chartObjectsMax, GetValueByY(tempBounds.Y, chartObject.ScaleJustification));
                                            chartObjectsMin = Math.Min(chartObjectsMin, GetValueByY(tempBounds.Y + tempBounds.Height, chartObject.ScaleJustification));
                                        }
                                    }
                                    else if (chartObject is ChartMarker && chartObject.AutoScale)
                                    {
                                        if (chartControl.EquidistantBars && !((ChartMarker)chartObject).IsAnchorOnChart(chartControl.FirstBarPainted, chartControl.LastBarPainted + chartControl.GetRightMarginVirtBars()) ||
                                            (!chartControl.EquidistantBars && !((ChartMarker)chartObject).IsAnchorOnChart(chartControl.FirstBarTimePainted, chartControl.LastBarTimePainted.Add(chartControl.GetRightMarginVirtTime()))))
                                            continue;

                                        // Log scale takes only the marker's anchor value. Linear
                                        // scale uses the same quarter-height padding as
                                        // executions.
                                        if (scaleJustLog)
                                        {
                                            chartObjectsMax = Math.Max(chartObjectsMax, chartObject.Y);
                                            chartObjectsMin = Math.Min(chartObjectsMin, chartObject.Y);
                                        }
                                        else
                                        {
                                            Rectangle tempBounds = ((ChartMarker)chartObject).GetBounds(chartControl);

                                            InitializeScaleIfUninitialized(chartObject.ScaleJustification, chartObject.Y);
                                            chartObjectsMax = Math.Max(chartObjectsMax, GetValueByY(tempBounds.Y - (int)(.25 * (double)tempBounds.Height), chartObject.ScaleJustification));
                                            chartObjectsMin = Math.Min(chartObjectsMin, GetValueByY(tempBounds.Y + (int)(1.25 * (double)tempBounds.Height), chartObject.ScaleJustification));
                                        }
                                    }
                                    else if (chartObject is ChartLine && chartObject.AutoScale)
                                    {
                                        if (chartControl.EquidistantBars && !((ChartLine)chartObject).IsAnchorOnChart(chartControl.FirstBarPainted, chartControl.LastBarPainted + chartControl.GetRightMarginVirtBars()) ||
                                            (!chartControl.EquidistantBars && !((ChartLine)chartObject).IsAnchorOnChart(chartControl.FirstBarTimePainted, chartControl.LastBarTimePainted.Add(chartControl.GetRightMarginVirtTime()))))
                                            continue;

                                        // Measured only for horizontal lines, or lines that are
                                        // neither vertical nor an extended line whose Time equals
                                        // its EndTime. On a log scale nothing is added, though the
                                        // scale is still initialised.
                                        if (chartObject.GetType() == typeof(ChartHorizontalLine) ||
                                            !(chartObject is ChartVerticalLine ||
                                            (chartObject is ChartExtendedLine && chartObject.Time == ((ChartLine)chartObject).EndTime)))
                                        {
                                            Rectangle tempBounds = ((ChartLine)chartObject).GetBounds(chartControl);

                                            InitializeScaleIfUninitialized(chartObject.ScaleJustification, chartObject.Y);
                                            if (!scaleJustLog)
                                            {
                                                chartObjectsMax = Math.Max(chartObjectsMax, GetValueByY(tempBounds.Y, chartObject.ScaleJustification));
                                                chartObjectsMin = Math.Min(chartObjectsMin, GetValueByY(tempBounds.Y + tempBounds.Height, chartObject.ScaleJustification));
                                            }
                                        }
                                    }
                                    else if (chartObject is ChartShape && chartObject.GetType() != typeof(ChartTriangle) && chartObject.AutoScale)
                                    {
                                        if (chartControl.EquidistantBars && !((ChartShape)chartObject).IsAnchorOnChart(chartControl.FirstBarPainted, chartControl.LastBarPainted + chartControl.GetRightMarginVirtBars()) ||
                                            (!chartControl.EquidistantBars && !((ChartShape)chartObject).IsAnchorOnChart(chartControl.FirstBarTimePainted, chartControl.LastBarTimePainted.Add(chartControl.GetRightMarginVirtTime()))))
                                            continue;

                                        // Log scale uses the shape's two anchor values. Linear
                                        // scale uses its pixel bounds. Exact ChartTriangle
                                        // instances never take this branch.
                                        if (scaleJustLog)
                                        {
                                            ChartShape shape = (ChartShape)chartObject;
                                            chartObjectsMax = Math.Max(chartObjectsMax, Math.Max(shape.Y, shape.EndY));
                                            chartObjectsMin = Math.Min(chartObjectsMin, Math.Min(shape.Y, shape.EndY));
                                        }
                                        else
                                        {
                                            Rectangle tempBounds = ((ChartShape)chartObject).GetBounds(chartControl);

                                            InitializeScaleIfUninitialized(chartObject.ScaleJustification, chartObject.Y);
                                            chartObjectsMax = Math.Max(chartObjectsMax, GetValueByY(tempBounds.Y, chartObject.ScaleJustification));
                                            chartObjectsMin = Math.Min(chartObjectsMin, GetValueByY(tempBounds.Y + tempBounds.Height, chartObject.ScaleJustification));
                                        }
                                    }
                                    else if (chartObject is ChartTriangle && chartObject.AutoScale)
                                    {
                                        if (chartControl.EquidistantBars && !((ChartTriangle)chartObject).IsAnchorOnChart(chartControl.FirstBarPainted, chartControl.LastBarPainted + chartControl.GetRightMarginVirtBars()) ||
                                            (!chartControl.EquidistantBars && !((ChartTriangle)chartObject).IsAnchorOnChart(chartControl.FirstBarTimePainted, chartControl.LastBarTimePainted.Add(chartControl.GetRightMarginVirtTime()))))
                                            continue;

                                        // Log scale spans the triangle's three points. Linear
                                        // scale uses its pixel bounds.
                                        if (scaleJustLog)
                                        {
                                            ChartTriangle triangle = (ChartTriangle)chartObject;
                                            chartObjectsMax = Math.Max(chartObjectsMax, Math.Max(Math.Max(triangle.StartY, triangle.MiddleY), triangle.EndY));
                                            chartObjectsMin = Math.Min(chartObjectsMin, Math.Min(Math.Min(triangle.StartY, triangle.MiddleY), triangle.EndY));
                                        }
                                        else
                                        {
                                            Rectangle tempBounds = ((ChartTriangle)chartObject).GetBounds(chartControl);

                                            InitializeScaleIfUninitialized(chartObject.ScaleJustification, chartObject.Y);
                                            chartObjectsMax = Math.Max(chartObjectsMax, GetValueByY(tempBounds.Y, chartObject.ScaleJustification));
                                            chartObjectsMin = Math.Min(chartObjectsMin, GetValueByY(tempBounds.Y + tempBounds.Height, chartObject.ScaleJustification));
                                        }
                                    }
                                    else if (chartObject is ChartTrendChannel && chartObject.AutoScale)
                                    {
                                        if (chartControl.EquidistantBars && !((ChartTrendChannel)chartObject).IsAnchorOnChart(chartControl.FirstBarPainted, chartControl.LastBarPainted + chartControl.GetRightMarginVirtBars()) ||
                                            (!chartControl.EquidistantBars && !((ChartTrendChannel)chartObject).IsAnchorOnChart(chartControl.FirstBarTimePainted, chartControl.LastBarTimePainted.Add(chartControl.GetRightMarginVirtTime()))))
                                            continue;

                                        if (scaleJustLog)
                                        {
                                            ChartTrendChannel tc = (ChartTrendChannel)chartObject;
                                            // Same projection as for Fibonacci extensions, taken
                                            // from Anchor1Y. Example: Anchor1Y 50, MiddleY 55 and
                                            // EndY 52 give 57, which is then compared with the
                                            // three anchors.
                                            double thirdLevelY = tc.EndY + (tc.MiddleY - tc.Anchor1Y);
                                            chartObjectsMax = Math.Max(chartObjectsMax, Math.Max(tc.Anchor1Y, Math.Max(tc.Anchor2Y, Math.Max(tc.Anchor3Y, thirdLevelY))));
                                            chartObjectsMin = Math.Min(chartObjectsMin, Math.Min(tc.Anchor1Y, Math.Min(tc.Anchor2Y, Math.Min(tc.Anchor3Y, thirdLevelY))));
                                        }
                                        else
                                        {
                                            Rectangle tempBounds = ((ChartTrendChannel)chartObject).GetBounds(chartControl);

                                            InitializeScaleIfUninitialized(chartObject.ScaleJustification, chartObject.Y);
                                            chartObjectsMax = Math.Max(chartObjectsMax, GetValueByY(tempBounds.Y, chartObject.ScaleJustification));
                                            chartObjectsMin = Math.Min(chartObjectsMin, GetValueByY(tempBounds.Y + tempBounds.Height, chartObject.ScaleJustification));
                                        }
                                    }
                                    else if (chartObject is ChartRuler && chartObject.AutoScale)
                                    {
                                        if (chartControl.EquidistantBars && !((ChartRuler)chartObject).IsAnchorOnChart(chartControl.FirstBarPainted, chartControl.LastBarPainted + chartControl.GetRightMarginVirtBars()) ||
                                            (!chartControl.EquidistantBars && !((ChartRuler)chartObject).IsAnchorOnChart(chartControl.FirstBarTimePainted, chartControl.LastBarTimePainted.Add(chartControl.GetRightMarginVirtTime()))))
                                            continue;

                                        // Log scale spans the ruler's three anchors. Linear scale
                                        // uses its pixel bounds.
                                        if (scaleJustLog)
                                        {
                                            ChartRuler rl = (ChartRuler)chartObject;
                                            chartObjectsMax = Math.Max(chartObjectsMax, Math.Max(Math.Max(rl.Anchor1Y, rl.Anchor2Y), rl.Anchor3Y));
                                            chartObjectsMin = Math.Min(chartObjectsMin, Math.Min(Math.Min(rl.Anchor1Y, rl.Anchor2Y), rl.Anchor3Y));
                                        }
                                        else
                                        {
                                            Rectangle tempBounds = ((ChartRuler)chartObject).GetBounds(chartControl);

                                            InitializeScaleIfUninitialized(chartObject.ScaleJustification, chartObject.Y);
                                            chartObjectsMax = Math.Max(chartObjectsMax, GetValueByY(tempBounds.Y, chartObject.ScaleJustification));
                                            chartObjectsMin = Math.Min(chartObjectsMin, GetValueByY(tempBounds.Y + tempBounds.Height, chartObject.ScaleJustification));
                                        }
                                    }
                                    else if (chartObject is ChartText && chartObject.AutoScale)
                                    {
                                        if (chartControl.EquidistantBars && !((ChartText)chartObject).IsAnchorOnChart(chartControl.FirstBarPainted, chartControl.LastBarPainted + chartControl.GetRightMarginVirtBars()) ||
                                            (!chartControl.EquidistantBars && !((ChartText)chartObject).IsAnchorOnChart(chartControl.FirstBarTimePainted, chartControl.LastBarTimePainted.Add(chartControl.GetRightMarginVirtTime()))))
                                            continue;

                                        // Text bounds are fractional. The int casts truncate them
                                        // toward zero before the usual edge conversion.
                                        RectangleF tempRect = ((ChartText)chartObject).GetBounds(chartControl);
                                        Rectangle tempBounds = new Rectangle((int)tempRect.X, (int)tempRect.Y, (int)tempRect.Width, (int)tempRect.Height);

                                        // On a log scale the top is the anchor value itself. The
                                        // bottom is the anchor minus the text height expressed as
                                        // a value span, using the same formula as executions.
                                        if (scaleJustLog)
                                        {
                                            double logLineDelta = (double)tempBounds.Height / Math.Max(1, bounds.Height) * MaxMinusMin;

                                            chartObjectsMax = Math.Max(chartObjectsMax, chartObject.Y);
                                            chartObjectsMin = Math.Min(chartObjectsMin, chartObject.Y - logLineDelta);
                                        }
                                        else
                                        {
                                            InitializeScaleIfUninitialized(chartObject.ScaleJustification, chartObject.Y);
                                            chartObjectsMax = Math.Max(chartObjectsMax, GetValueByY(tempBounds.Y, chartObject.ScaleJustification));
                                            chartObjectsMin = Math.Min(chartObjectsMin, GetValueByY(tempBounds.Y + tempBounds.Height, chartObject.ScaleJustification));
                                        }
                                    }
                                    else if (chartObject is RegressionChannel && chartObject.AutoScale)
                                    {
                                        if (chartControl.EquidistantBars && !((RegressionChannel)chartObject).IsAnchorOnChart(chartControl.FirstBarPainted, chartControl.LastBarPainted + chartControl.GetRightMarginVirtBars()) ||
                                            (!chartControl.EquidistantBars && !((RegressionChannel)chartObject).IsAnchorOnChart(chartControl.FirstBarTimePainted, chartControl.LastBarTimePainted.Add(chartControl.GetRightMarginVirtTime()))))
                                            continue;

                                        // A regression channel whose Y and EndY are both zero is
                                        // ignored. On a log scale nothing is added. This branch
                                        // converts bounds without calling
                                        // InitializeScaleIfUninitialized first.
                                        if (chartObject.Y != 0 || ((RegressionChannel)chartObject).EndY != 0)
                                        {
                                            Rectangle tempBounds = ((RegressionChannel)chartObject).GetBounds(chartControl);

                                            if (!scaleJustLog)
                                            {
                                                chartObjectsMax = Math.Max(chartObjectsMax, GetValueByY(tempBounds.Y, chartObject.ScaleJustification));
                                                chartObjectsMin = Math.Min(chartObjectsMin, GetValueByY(tempBounds.Y + tempBounds.Height, chartObject.ScaleJustification));
                                            }
                                        }
                                    }
                                }
                }
                finally
                {
                    // The basket lock is released here, after every basket has been scanned.
                    Monitor.Exit(chartControl.chartObjectBaskets);
                }

                // On a log side, object extents are clamped to rescaleMax and rescaleMin, each
                // only when it is not double.MinValue. Example: rescaleMax 150 and an object
                // maximum of 170 give 150. The merge below still keeps any larger bar or indicator
                // maximum.
                if (scaleJustLog && ((ScaleJustification.Right == scaleJustification && PanelData.YAxisScalingTypeRight == YAxisScalingType.Logarithmic) ||
                                     (ScaleJustification.Left == scaleJustification && PanelData.YAxisScalingTypeLeft == YAxisScalingType.Logarithmic) ||
                                     (ScaleJustification.Overlay == scaleJustification && PanelData.YAxisScalingTypeOver == YAxisScalingType.Logarithmic)))
                {
                    if (rescaleMax != double.MinValue && chartObjectsMax > rescaleMax)
                        chartObjectsMax = rescaleMax;

                    if (rescaleMin != double.MinValue && chartObjectsMin < rescaleMin)
                        chartObjectsMin = rescaleMin;
                }

                // Merges the object extents into the side's range.
                yAxisTmpValues[(int)scaleJustification].max = Math.Max(yAxisTmpValues[(int)scaleJustification].max, chartObjectsMax);
                yAxisTmpValues[(int)scaleJustification].min = Math.Min(yAxisTmpValues[(int)scaleJustification].min, chartObjectsMin);
            }

            // V1 marks an automatic range with a percent margin, V2 an automatic range with a
            // price margin. A side has one margin type, so at most one is set. Fixed sides get
            // neither.
            bool defaultAutoScaleMarginTypeIsNumV1 = false;
            bool defaultAutoScaleMarginTypeIsNumV2 = false;

            if (scaleJustification == ScaleJustification.Right && PanelData.YAxisRangeTypeRight == YAxisRangeType.Automatic && PanelData.AutoScaleMarginTypeRight == AutoScaleMarginType.Percent)
                defaultAutoScaleMarginTypeIsNumV1 = true;
            else if (scaleJustification == ScaleJustification.Left && PanelData.YAxisRangeTypeLeft == YAxisRangeType.Automatic && PanelData.AutoScaleMarginTypeLeft == AutoScaleMarginType.Percent)
                defaultAutoScaleMarginTypeIsNumV1 = true;
            else if (scaleJustification == ScaleJustification.Overlay && PanelData.YAxisRangeTypeOver == YAxisRangeType.Automatic && PanelData.AutoScaleMarginTypeOver == AutoScaleMarginType.Percent)
                defaultAutoScaleMarginTypeIsNumV1 = true;

            if (scaleJustification == ScaleJustification.Right && PanelData.YAxisRangeTypeRight == YAxisRangeType.Automatic && PanelData.AutoScaleMarginTypeRight == AutoScaleMarginType.Price)
                defaultAutoScaleMarginTypeIsNumV2 = true;
            else if (scaleJustification == ScaleJustification.Left && PanelData.YAxisRangeTypeLeft == YAxisRangeType.Automatic && PanelData.AutoScaleMarginTypeLeft == AutoScaleMarginType.Price)
                defaultAutoScaleMarginTypeIsNumV2 = true;
            else if (scaleJustification == ScaleJustification.Overlay && PanelData.YAxisRangeTypeOver == YAxisRangeType.Automatic && PanelData.AutoScaleMarginTypeOver == AutoScaleMarginType.Price)
                defaultAutoScaleMarginTypeIsNumV2 = true;

            // Margins are added only when both ends hold real values and not sentinels.
            if (yAxisTmpValues[(int)scaleJustification].min != double.MaxValue && yAxisTmpValues[(int)scaleJustification].max != double.MinValue)
            {
                if (defaultAutoScaleMarginTypeIsNumV1 || defaultAutoScaleMarginTypeIsNumV2)
                {
                    // Percent margin example: max 110, min 90, upper 10 and lower 5. If
                    // MaxMinusMin yields 20, the range becomes 112 to 89. Math.Max(0, …) turns
                    // negative settings into no margin.
                    double maxMinusMin = ChartControl.MaxMinusMin(yAxisTmpValues[(int)scaleJustification].max, yAxisTmpValues[(int)scaleJustification].min);
                    double upper = scaleJustification == ScaleJustification.Left ? PanelData.AutoScaleMarginUpperLeft : scaleJustification == ScaleJustification.Right ? PanelData.AutoScaleMarginUpperRight : PanelData.AutoScaleMarginUpperOver;
                    double lower = scaleJustification == ScaleJustification.Left ? PanelData.AutoScaleMarginLowerLeft : scaleJustification == ScaleJustification.Right ? PanelData.AutoScaleMarginLowerRight : PanelData.AutoScaleMarginLowerOver;
                    if (defaultAutoScaleMarginTypeIsNumV1)
                    {
                        yAxisTmpValues[(int)scaleJustification].max = yAxisTmpValues[(int)scaleJustification].max + Math.Max(0, maxMinusMin * upper / 100);
                        yAxisTmpValues[(int)scaleJustification].min = yAxisTmpValues[(int)scaleJustification].min - Math.Max(0, maxMinusMin * lower / 100);
                    }
                    else if (defaultAutoScaleMarginTypeIsNumV2)
                    {
                        // Price margins are absolute amounts. An upper setting of 0.5 raises the
                        // top by exactly 0.5; negative settings again add nothing.
                        yAxisTmpValues[(int)scaleJustification].max = yAxisTmpValues[(int)scaleJustification].max + Math.Max(0, upper);
                        yAxisTmpValues[(int)scaleJustification].min = yAxisTmpValues[(int)scaleJustification].min - Math.Max(0, lower);
                    }
                }
            }

            // Records the unzoomed span. Automatic right and left sides get 1.06 times the range,
            // so a range of 20 gives 21.2. Fixed right and left sides get their fixed span.
            // Overlay is not updated here.
            if (yAxisTmpValues[(int)scaleJustification].min != double.MaxValue && yAxisTmpValues[(int)scaleJustification].max != double.MinValue)
            {
                if (((ScaleJustification.Right == scaleJustification && PanelData.YAxisRangeTypeRight == YAxisRangeType.Automatic) ||
                     (ScaleJustification.Left == scaleJustification && PanelData.YAxisRangeTypeLeft == YAxisRangeType.Automatic)))
                {
                    yAxisTmpValue.maxMinusMinWithoutZoom =
                        ChartControl.MaxMinusMin(yAxisTmpValues[(int)scaleJustification].max, yAxisTmpValues[(int)scaleJustification].min) * 1.06;
                }
                else if (ScaleJustification.Right == scaleJustification && PanelData.YAxisRangeTypeRight == YAxisRangeType.Fixed)
                {
                    yAxisTmpValue.maxMinusMinWithoutZoom = ChartControl.MaxMinusMin(PanelData.FixedPanelMaxRight, PanelData.FixedPanelMinRight);
                }
                else if (ScaleJustification.Left == scaleJustification && PanelData.YAxisRangeTypeLeft == YAxisRangeType.Fixed)
                {
                    yAxisTmpValue.maxMinusMinWithoutZoom = ChartControl.MaxMinusMin(PanelData.FixedPanelMaxLeft, PanelData.FixedPanelMinLeft);
                }
            }

            // calculate attributes for the zoom effect
            double zoomChange = (yAxisTmpValue.startZoomMax - yAxisTmpValue.startZoomMin) * (Math.Max(.001, yAxisTmpValue.yZoom) - 1) / 2;
            // zoomChange is half the saved start span times (yZoom - 1), with yZoom floored at
            // .001. Example: start 100 to 120 and yZoom 1.5 give 5, so 95 to 125. yZoom 0.5 gives
            // -5, so 105 to 115. At yZoom 1 nothing is zoomed, and the saved zoom range follows
            // the computed one.
            if (yAxisTmpValue.yZoom != 1)
            {
                // A new zoom factor on a fixed right or left side rewrites the fixed range
                // directly. saveYZoom records the factor, so this runs once per change. Other
                // sides only record the factor here.
                if (yAxisTmpValue.yZoom != yAxisTmpValue.saveYZoom)
                {
                    if (ScaleJustification.Right == scaleJustification && PanelData.YAxisRangeTypeRight == YAxisRangeType.Fixed)
                    {
                        PanelData.FixedPanelMaxRight = yAxisTmpValue.startZoomMax + zoomChange;
                        PanelData.FixedPanelMinRight = yAxisTmpValue.startZoomMin - zoomChange;
                    }
                    else if (ScaleJustification.Left == scaleJustification && PanelData.YAxisRangeTypeLeft == YAxisRangeType.Fixed)
                    {
                        PanelData.FixedPanelMaxLeft = yAxisTmpValue.startZoomMax + zoomChange;
                        PanelData.FixedPanelMinLeft = yAxisTmpValue.startZoomMin - zoomChange;
                    }
                    yAxisTmpValue.saveYZoom = yAxisTmpValue.yZoom;
                }
                else if (taintPrice)
                {
                    // With taintPrice set, the zoomed range replaces the computed range at once.
                    yAxisTmpValues[(int)scaleJustification].max = yAxisTmpValue.startZoomMax + zoomChange;
                    yAxisTmpValues[(int)scaleJustification].min = yAxisTmpValue.startZoomMin - zoomChange;
                }
                else if (barsArray.Length > 0 && (yAxisTmpValue.yZoom != yAxisTmpValue.saveYZoom ||
                    yAxisTmpValue.saveBarsCountZoomBuf != barsArray[0].Count ||
                    (chartControl.EquidistantBars && yAxisTmpValue.saveBarsPaintedZoomBuf != chartControl.BarsPainted) ||
                    (!chartControl.EquidistantBars && yAxisTmpValue.saveTimePaintedZoomBuf != chartControl.TimePainted) ||
                    (chartControl.EquidistantBars && yAxisTmpValue.saveLastBarPaintedZoomBuf != chartControl.LastBarPainted) ||
                    (!chartControl.EquidistantBars && yAxisTmpValue.saveLastBarTimePaintedZoomBuf != chartControl.LastBarTimePainted) ||
                    (yAxisTmpValue.saveYZoomMin == double.MaxValue && yAxisTmpValue.saveYZoomMax == double.MinValue)))
                {
                    // Otherwise the zoomed range is kept in saveYZoomMax and saveYZoomMin for the
                    // override step further down. It is refreshed whenever the bar count or
                    // painted window changes, or when nothing has been saved yet, and the window
                    // markers are saved with it.
                    yAxisTmpValue.saveYZoomMax = yAxisTmpValue.startZoomMax + zoomChange;
                    yAxisTmpValue.saveYZoomMin = yAxisTmpValue.startZoomMin - zoomChange;
                    yAxisTmpValue.saveBarsPaintedZoomBuf = chartControl.BarsPainted;
                    yAxisTmpValue.saveTimePaintedZoomBuf = chartControl.TimePainted;
                    yAxisTmpValue.saveLastBarPaintedZoomBuf = chartControl.LastBarPainted;
                    yAxisTmpValue.saveLastBarTimePaintedZoomBuf = chartControl.LastBarTimePainted;
                    yAxisTmpValue.saveBarsCountZoomBuf = barsArray[0].Count;
                    yAxisTmpValue.saveYZoom = yAxisTmpValue.yZoom;
                }
            }
            else
            {
                // At zoom 1 the saved zoom range simply tracks the computed range.
                yAxisTmpValue.saveYZoomMin = yAxisTmpValues[(int)scaleJustification].min;
                yAxisTmpValue.saveYZoomMax = yAxisTmpValues[(int)scaleJustification].max;
            }

            // take into account the trading info
            Bars primarySeries = chartControl.GetPrimarySeries();

            // Chart trader adjustments apply only to the right side, with a non-NaN range, the
            // chart trader enabled, the primary series in this pane and OrderPositionAutoScale on.
            if (!double.IsNaN(yAxisTmpValues[(int)scaleJustification].min) && !double.IsNaN(yAxisTmpValues[(int)scaleJustification].max) &&
                chartControl.ChartTraderEnabled && primarySeries != null && primarySeries.Panel == panel && chartControl.OrderPositionAutoScale
                && scaleJustification == ScaleJustification.Right)
            {
                if (chartControl.BarsArray.Length > 0 && chartControl.chartTrader.priceLevels.Count > 0)
                {
                    // The last key of priceLevels is taken as the top price and the first key as
                    // the bottom price.
                    double topPrice = (double)chartControl.chartTrader.priceLevels.GetKey(chartControl.chartTrader.priceLevels.Count - 1);
                    double btmPrice = (double)chartControl.chartTrader.priceLevels.GetKey(0);

                    // Each price is moved half a text line outward in pixels and converted back
                    // with the current scale, so its label fits inside the range. The range only
                    // grows from this.
                    double topGetValueByY = GetValueByY(GetYByValue(topPrice, scaleJustification) - (chartControl.textHeight / 2), scaleJustification);
                    double btmGetValueByY = GetValueByY(GetYByValue(btmPrice, scaleJustification) + (chartControl.textHeight / 2), scaleJustification);

                    if (topGetValueByY > yAxisTmpValues[(int)scaleJustification].max)
                        yAxisTmpValues[(int)scaleJustification].max = topGetValueByY;

                    if (btmGetValueByY < yAxisTmpValues[(int)scaleJustification].min)
                        yAxisTmpValues[(int)scaleJustification].min = btmGetValueByY;
                }

                if (chartControl.BarsArray.Length > 0 && chartControl.chartTrader.position != null)
                {
                    // The position's average price is used for both ends, padded half a text line
                    // up for the top and half a line down for the bottom.
                    double entryPrice = chartControl.chartTrader.position.AvgPrice;
                    double exitPrice = chartControl.chartTrader.position.AvgPrice;

                    double topGetValueByY = GetValueByY(GetYByValue(entryPrice, scaleJustification) - (chartControl.textHeight / 2), scaleJustification);
                    double btmGetValueByY = GetValueByY(GetYByValue(exitPrice, scaleJustification) + (chartControl.textHeight / 2), scaleJustification);

                    if (topGetValueByY > yAxisTmpValues[(int)scaleJustification].max)
                        yAxisTmpValues[(int)scaleJustification].max = topGetValueByY;

                    if (btmGetValueByY < yAxisTmpValues[(int)scaleJustification].min)
                        yAxisTmpValues[(int)scaleJustification].min = btmGetValueByY;
                }
            }

            // An empty side, NaN or infinity collapses to 0, and the saved zoom end is reset too,
            // so no sentinel reaches the steps below.
            if (yAxisTmpValues[(int)scaleJustification].max == double.MinValue || double.IsNaN(yAxisTmpValues[(int)scaleJustification].max) || double.IsInfinity(yAxisTmpValues[(int)scaleJustification].max))
            {
                yAxisTmpValues[(int)scaleJustification].max = 0;
                yAxisTmpValue.saveYZoomMax = 0; // take care of all double.MinValue cases as well
            }

            if (yAxisTmpValues[(int)scaleJustification].min == double.MaxValue || double.IsNaN(yAxisTmpValues[(int)scaleJustification].min) || double.IsInfinity(yAxisTmpValues[(int)scaleJustification].min))
            {
                yAxisTmpValues[(int)scaleJustification].min = 0;
                yAxisTmpValue.saveYZoomMin = 0; // take care of all double.MaxValue cases as well
            }

            // A range that is too narrow is widened. With bars, too narrow means a span under half
            // a tick. Without bars, it means equal ends. Only the top moves, because Math.Max(min,
            // min - fallback) keeps min. Example: tick 0.25 with both ends 100 gives 100 to
            // 100.25. The unzoomed span is then recomputed.
            if ((barsArray.Length > 0 && (yAxisTmpValues[(int)scaleJustification].max - yAxisTmpValues[(int)scaleJustification].min < fallback / 2)) ||
                (barsArray.Length == 0 && yAxisTmpValues[(int)scaleJustification].min == yAxisTmpValues[(int)scaleJustification].max))
            {
                yAxisTmpValues[(int)scaleJustification].max += fallback;
                yAxisTmpValues[(int)scaleJustification].min = Math.Max(yAxisTmpValues[(int)scaleJustification].min, yAxisTmpValues[(int)scaleJustification].min - fallback);
                yAxisTmpValue.maxMinusMinWithoutZoom = ChartControl.MaxMinusMin(yAxisTmpValues[(int)scaleJustification].max, yAxisTmpValues[(int)scaleJustification].min);
            }

            // The same widening is applied to the stored fixed range of the right or left side,
            // again moving only its top and recomputing the unzoomed span.
            if ((barsArray.Length > 0 && scaleJustification == ScaleJustification.Right && (PanelData.FixedPanelMaxRight - PanelData.FixedPanelMinRight < fallback / 2)) ||
                (barsArray.Length == 0 && yAxisTmpValues[(int)scaleJustification].min == yAxisTmpValues[(int)scaleJustification].max))
            {
                PanelData.FixedPanelMaxRight += fallback;
                PanelData.FixedPanelMinRight = Math.Max(PanelData.FixedPanelMinRight, PanelData.FixedPanelMinRight - fallback);
                yAxisTmpValue.maxMinusMinWithoutZoom = ChartControl.MaxMinusMin(PanelData.FixedPanelMaxRight, PanelData.FixedPanelMinRight);
            }
            else if ((barsArray.Length > 0 && scaleJustification == ScaleJustification.Left && (PanelData.FixedPanelMaxLeft - PanelData.FixedPanelMinLeft < fallback / 2)) ||
                (barsArray.Length == 0 && yAxisTmpValues[(int)scaleJustification].min == yAxisTmpValues[(int)scaleJustification].max))
            {
                PanelData.FixedPanelMaxLeft += fallback;
                PanelData.FixedPanelMinLeft = Math.Max(PanelData.FixedPanelMinLeft, PanelData.FixedPanelMinLeft - fallback);
                yAxisTmpValue.maxMinusMinWithoutZoom = ChartControl.MaxMinusMin(PanelData.FixedPanelMaxLeft, PanelData.FixedPanelMinLeft);
            }

            // do not add tick if bars on screen are not the last one
            if (barsArray.Length > 0 && barsArray[0].Count > 0)
            {
                // Tick padding runs only while the newest bar is shown. Time-based charts compare
                // against commonSession.BarsMaxTime.
                if ((chartControl.EquidistantBars && chartControl.LastBarPainted >= barsArray[0].Count - 1)
                    || ((!chartControl.EquidistantBars && chartControl.LastBarTimePainted >= chartControl.commonSession.BarsMaxTime)))
                {
                    // A new bar since the last pass clears both tick flags.
                    if (yAxisTmpValue.saveBarsCountBuf != barsArray[0].Count)
                    {
                        yAxisTmpValue.addMinTick = false;
                        yAxisTmpValue.addMaxTick = false;
                    }

                    // Close of the last painted bar, with the index capped at the last bar.
                    // Time-based charts find that bar with GetBar.
                    double close = chartControl.EquidistantBars ? barsArray[0].GetClose(Math.Min(chartControl.LastBarPainted, barsArray[0].Count - 1)) : barsArray[0].GetClose(Math.Min(barsArray[0].GetBar(chartControl.LastBarTimePainted), barsArray[0].Count - 1));

                    // The close is compared with the range saved on the previous pass. Falling
                    // below the old bottom toggles addMinTick, and rising above the old top
                    // toggles addMaxTick, with the bottom test checked first. Example: old bottom
                    // 100 and close 99.75 with addMinTick false sets it to true, so one tick is
                    // taken off the bottom.
                    if (close >= yAxisTmpValues[(int)scaleJustification].min && close <= yAxisTmpValues[(int)scaleJustification].max)
                    {
                        if (close < yAxisTmpValue.saveBarsMin && !yAxisTmpValue.addMinTick)
                            yAxisTmpValue.addMinTick = true;
                        else if (close < yAxisTmpValue.saveBarsMin && yAxisTmpValue.addMinTick)
                            yAxisTmpValue.addMinTick = false;
                        else if (close > yAxisTmpValue.saveBarsMax && !yAxisTmpValue.addMaxTick)
                            yAxisTmpValue.addMaxTick = true;
                        else if (close > yAxisTmpValue.saveBarsMax && yAxisTmpValue.addMaxTick)
                            yAxisTmpValue.addMaxTick = false;
                    }

                    // The range is saved before tick padding, as the reference for the next pass.
                    yAxisTmpValue.saveBarsMin = yAxisTmpValues[(int)scaleJustification].min;
                    yAxisTmpValue.saveBarsMax = yAxisTmpValues[(int)scaleJustification].max;

                    // we don't need to add the minimum tick if taintMin is already true
                    if (yAxisTmpValue.addMinTick && !taintMin)
                        yAxisTmpValues[(int)scaleJustification].min -= fallback;

                    // we don't need to add the maximum tick if taintMax is already true
                    if (yAxisTmpValue.addMaxTick && !taintMax)
                        yAxisTmpValues[(int)scaleJustification].max += fallback;

                    // Saving the bar count ends the reset condition above and the indicator
                    // snapshot condition earlier, until another bar arrives.
                    yAxisTmpValue.saveBarsCountBuf = barsArray[0].Count;
                }
            }

            // don't adjust the tick if taintPrice is true
            // or if the zoom is 1 (ie. zoom changed and is back to 1)
            if (!taintPrice && barsArray.Length > 0 && barsArray[0].ScaleJustification == scaleJustification && yAxisTmpValue.yZoom != 1)
            {
                // The saved zoom range overrides everything computed above, including trader and
                // tick padding. This happens only when the first bar series is on this side, zoom
                // is not 1 and taintPrice is false.
                if (yAxisTmpValue.saveYZoomMax != yAxisTmpValues[(int)scaleJustification].max)
                    yAxisTmpValues[(int)scaleJustification].max = yAxisTmpValue.saveYZoomMax;

                if (yAxisTmpValue.saveYZoomMin != yAxisTmpValues[(int)scaleJustification].min)
                    yAxisTmpValues[(int)scaleJustification].min = yAxisTmpValue.saveYZoomMin;
            }

            // add some margin vertically
            double difference = ChartControl.MaxMinusMin(yAxisTmpValues[(int)scaleJustification].max, yAxisTmpValues[(int)scaleJustification].min);
            // The proportional margin uses minMaxMargin on linear scales and minValueOnLogScale on
            // log scales. Example: a span of 20 with minMaxMargin 0.05 adds 1 at each end.
            double margin = difference * minMaxMargin;

            if (scaleJustLog)
            {
                margin = (difference * minValueOnLogScale);
                yAxisTmpValues[(int)scaleJustification].max += margin;
                yAxisTmpValues[(int)scaleJustification].min -= margin;
            }
            else
            {
                //sequence matters
                yAxisTmpValues[(int)scaleJustification].max += margin;
                yAxisTmpValues[(int)scaleJustification].min -= margin;
            }

            // autocommute to fixed scaling range after initial auto-scaling
            if (ScaleJustification.Right == scaleJustification && PanelData.YAxisRangeTypeRight == YAxisRangeType.Automatic && yAxisTmpValue.yZoom != 1)
                PanelData.YAxisRangeTypeRight = YAxisRangeType.Fixed;
            else if (ScaleJustification.Left == scaleJustification && PanelData.YAxisRangeTypeLeft == YAxisRangeType.Automatic && yAxisTmpValue.yZoom != 1)
                PanelData.YAxisRangeTypeLeft = YAxisRangeType.Fixed;
            // take care of user setting small value for max and min (which results in y axis scaling causing multiple labels of same value)
            else if (ScaleJustification.Right == scaleJustification && PanelData.YAxisRangeTypeRight == YAxisRangeType.Fixed)
            {
                // In this else-if chain, a zoomed automatic right or left side is switched to
                // Fixed for later calls. This branch runs only when the right side was already
                // Fixed. The decimal casts throw for NaN, infinity or out-of-range values, and
                // that resets the value to 0 and returns the side to Automatic. The range is still
                // taken from the fixed fields afterwards.
                try
                {
                    double freq1 = Globals.RoundUpTo125(PanelData.FixedPanelMaxRight);
                    decimal freq2 = (decimal)PanelData.FixedPanelMaxRight;
                }
                catch
                {
                    Trace.WriteLine(string.Format("WARNING: CalculateMinMax: invalid value '{0}' for max on right scale.", PanelData.FixedPanelMaxRight));
                    PanelData.FixedPanelMaxRight = 0;
                    PanelData.YAxisRangeTypeRight = YAxisRangeType.Automatic;
                }

                try
                {
                    double freq1 = Globals.RoundUpTo125(PanelData.FixedPanelMinRight);
                    decimal freq2 = (decimal)PanelData.FixedPanelMinRight;
                }
                catch
                {
                    Trace.WriteLine(string.Format("WARNING: CalculateMinMax: invalid value {0} for min on right scale.", PanelData.FixedPanelMinRight));
                    PanelData.FixedPanelMinRight = 0;
                    PanelData.YAxisRangeTypeRight = YAxisRangeType.Automatic;
                }

                yAxisTmpValues[(int)scaleJustification].max = PanelData.FixedPanelMaxRight;
                yAxisTmpValues[(int)scaleJustification].min = PanelData.FixedPanelMinRight;
            }
            // take care of user setting small value for max and min (which results in y axis scaling causing multiple labels of same value)
            else if (ScaleJustification.Left == scaleJustification && PanelData.YAxisRangeTypeLeft == YAxisRangeType.Fixed)
            {
                // Same validation and takeover for a fixed left side.
                try
                {
                    double freq1 = Globals.RoundUpTo125(PanelData.FixedPanelMaxLeft);
                    decimal freq2 = (decimal)PanelData.FixedPanelMaxLeft;
                }
                catch
                {
                    Trace.WriteLine(string.Format("WARNING: CalculateMinMax: invalid value {0} for max on left scale.", PanelData.FixedPanelMaxLeft));
                    PanelData.FixedPanelMaxLeft = 0;
                    PanelData.YAxisRangeTypeLeft = YAxisRangeType.Automatic;
                }
                try
                {
                    double freq1 = Globals.RoundUpTo125(PanelData.FixedPanelMinLeft);
                    decimal freq2 = (decimal)PanelData.FixedPanelMinLeft;
                }
                catch
                {
                    Trace.WriteLine(string.Format("WARNING: CalculateMinMax: invalid value {0} for min on left scale.", PanelData.FixedPanelMinLeft));
                    PanelData.FixedPanelMinLeft = 0;
                    PanelData.YAxisRangeTypeLeft = YAxisRangeType.Automatic;
                }

                yAxisTmpValues[(int)scaleJustification].max = PanelData.FixedPanelMaxLeft;
                yAxisTmpValues[(int)scaleJustification].min = PanelData.FixedPanelMinLeft;
            }
            else if (ScaleJustification.Overlay == scaleJustification && PanelData.YAxisRangeTypeOver == YAxisRangeType.Fixed)
            {
                // Same validation and takeover for a fixed overlay side. Overlay is never switched
                // to Fixed by zoom above.
                try
                {
                    double freq1 = Globals.RoundUpTo125(PanelData.FixedPanelMaxOver);
                    decimal freq2 = (decimal)PanelData.FixedPanelMaxOver;
                }
                catch
                {
                    Trace.WriteLine(string.Format("WARNING: CalculateMinMax: invalid value {0} for max on overlay scale.", PanelData.FixedPanelMaxOver));
                    PanelData.FixedPanelMaxOver = 0;
                    PanelData.YAxisRangeTypeOver = YAxisRangeType.Automatic;
                }
                try
                {
                    double freq1 = Globals.RoundUpTo125(PanelData.FixedPanelMinOver);
                    decimal freq2 = (decimal)PanelData.FixedPanelMinOver;
                }
                catch
                {
                    Trace.WriteLine(string.Format("WARNING: CalculateMinMax: invalid value {0} for min on overlay scale.", PanelData.FixedPanelMinOver));
                    PanelData.FixedPanelMinOver = 0;
                    PanelData.YAxisRangeTypeOver = YAxisRangeType.Automatic;
                }

                yAxisTmpValues[(int)scaleJustification].max = PanelData.FixedPanelMaxOver;
                yAxisTmpValues[(int)scaleJustification].min = PanelData.FixedPanelMinOver;
            }

            // Whatever the range mode, the final range is written into the side's fixed fields.
            // They always hold the last range computed, so a side switched to Fixed starts from it
            // on the next call, and the narrow-range check reads it.
            switch (scaleJustification)
            {
                case ScaleJustification.Right:
                    PanelData.FixedPanelMaxRight = yAxisTmpValues[(int)ScaleJustification.Right].max;
                    PanelData.FixedPanelMinRight = yAxisTmpValues[(int)ScaleJustification.Right].min;
                    break;
                case ScaleJustification.Left:
                    PanelData.FixedPanelMaxLeft = yAxisTmpValues[(int)ScaleJustification.Left].max;
                    PanelData.FixedPanelMinLeft = yAxisTmpValues[(int)ScaleJustification.Left].min;
                    break;
                case ScaleJustification.Overlay:
                    PanelData.FixedPanelMaxOver = yAxisTmpValues[(int)ScaleJustification.Overlay].max;
                    PanelData.FixedPanelMinOver = yAxisTmpValues[(int)ScaleJustification.Overlay].min;
                    break;
            }
        }
    }
}
