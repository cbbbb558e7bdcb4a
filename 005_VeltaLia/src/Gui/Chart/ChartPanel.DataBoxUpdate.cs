/*
 * Fills the chart data box grid with what lies under the mouse on this chart panel. For each bars
 * series it writes a header with instrument and period, a coarse and a fine date/time, the price
 * at the mouse Y and the bar's open, high, low, close and volume. It then shows the current
 * execution's details and each indicator's plot values and colors. Row positions come from index
 * maps kept on the data box (series2FirstRow, indicatorPosition), so the grid rows must already
 * exist. Labels are written only while setDataBoxLabels is set, and all writes run between
 * BeginUpdate and EndUpdate.
 */
#region Using declarations
using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml.Serialization;
using Infragistics.Win;
using Infragistics.Win.UltraWinGrid;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Indicator;
#endregion

namespace VeltaLia.Gui.Chart
{
	internal partial class ChartPanel
	{
		#region Chart events / drawing

		/// <summary>
		/// Takes no arguments and reads the cursor state from chartControl; it writes only cell
		/// values and appearance, never adds or removes grid rows.
		/// </summary>
		internal void UpdateDataBox()
		{
			// When the data box window is hidden nothing is computed or written.
			if (Globals.ChartDataBox.Visible)
			{
				// && binds tighter than ||, so this is (equidistant and CurrentBar < 0) or (not
				// equidistant and CurrentTime at MinDate); either way there is no bar under the
				// cursor.
				if (chartControl.EquidistantBars && chartControl.CurrentBar < 0 || !chartControl.EquidistantBars && chartControl.CurrentTime == Cbi.Globals.MinDate)
					return;
	            else
	            {
					// Suspends grid painting during the many cell writes; the matching EndUpdate
					// sits in finally, so the early return below still restores painting.
					Globals.ChartDataBox.Grid.BeginUpdate();
	                try
	                {
	                    // The series with the smallest period picks the date/time format for every
	                    // series and for indicator timestamps, so all rows show time at one
	                    // granularity.
	                    Bars minPeriodBars = chartControl.GetBarsMinPeriod();
	                    if (minPeriodBars == null)
	                        return;
	                    Period minPeriod = minPeriodBars.Period;

	                    // Running index into the grid's data table: each block resets it from a
	                    // stored start row and adds one per row written, so the increments must
	                    // match the rows the layout built.
	                    int row = 0;
	                    // Each series has its own try, so an error in one series is logged and the
	                    // next series is still filled.
	                    foreach (Bars bars in barsArray)
	                    {
	                        try
	                        {
	                            // The bar comes from the equidistant current bar or from the X
	                            // position, for every chart style.
	                            int barClose = chartControl.EquidistantBars ? chartControl.CurrentBar : chartControl.GetBarIdxByXNonEquidistant(bars, chartControl.actualMouseX);

	                            // series2FirstRow is keyed by the bars object's hash code and
	                            // holds an ArrayList: element 0 is this series' header row,
	                            // element 1 is read later as the start of the execution rows.
	                            if (bars.DisplayInDataBox && Globals.ChartDataBox.series2FirstRow.ContainsKey(bars.GetHashCode()))
	                            {

	                                row = (int) ((ArrayList) Globals.ChartDataBox.series2FirstRow[bars.GetHashCode()])[0];

	                                // Header text is the instrument full name, " / " and the
	                                // period text; it goes into both the Item and Value cells of
	                                // the header row.
	                                string instrumentFullName = bars.Instrument.FullName + " / " + bars.Period.ToString();
	                                if (setDataBoxLabels)
	                                {
	                                    Globals.ChartDataBox.Grid.DataTable.Rows[row].SetCellValue("Item", instrumentFullName, false);
	                                    Globals.ChartDataBox.Grid.DataTable.Rows[row].SetCellValue("Value", instrumentFullName, false);
	                                }

	                                // An index left of the first bar or past the last, as
	                                // GetBarIdxByXNonEquidistant can give, leaves only the header
	                                // written for this series.
	                                if (barClose >= 0 && barClose <= bars.Count - 1)
	                                {
	                                    row++; // use next row after instrument name

										// Defaults to the minimum period's own type; the check
										// below may replace it.
										PeriodType periodType = minPeriod.Id;

										// These chart styles build their bars from another period,
										// so their BasePeriodType picks the time format; for
										// example Renko built on minute data is formatted as
										// Minute.
										if (minPeriod.Id == PeriodType.HeikenAshi
											|| minPeriod.Id == PeriodType.Kagi 
											|| minPeriod.Id == PeriodType.PointAndFigure
											|| minPeriod.Id == PeriodType.Range
											|| minPeriod.Id == PeriodType.Renko
											|| minPeriod.Id == PeriodType.LineBreak)
											periodType = minPeriod.BasePeriodType;
										// Each case writes the coarse unit into row 0 of the
										// table, which all series share so the last series written
										// wins, and the finer unit into the row after the header.
										switch (periodType)
	                                    {
	                                        // Tick, Volume and Second bars show seconds in the
	                                        // current culture.
	                                        case PeriodType.Tick:
	                                        case PeriodType.Volume:
	                                        case PeriodType.Second:
	                                            if (setDataBoxLabels)
	                                            {
	                                                Globals.ChartDataBox.Grid.DataTable.Rows[0].SetCellValue("Item", "Date");
	                                                Globals.ChartDataBox.Grid.DataTable.Rows[row].SetCellValue("Item", "Time");
	                                            }
	                                            // When barClose equals LastBarIdx the bar was
	                                            // written on an earlier call, so only the row cursor
	                                            // moves; this test repeats in every case below.
	                                            if (barClose != bars.LastBarIdx)
	                                            {
	                                                // On equidistant charts the time comes from
	                                                // CurrentBar, the same bar as barClose.
	                                                DateTime time = chartControl.EquidistantBars ? bars.GetTimeEnd(chartControl.CurrentBar) : bars.GetTimeEnd(barClose);
	                                                Globals.ChartDataBox.Grid.DataTable.Rows[0].SetCellValue("Value", time.ToShortDateString());
	                                                Globals.ChartDataBox.Grid.DataTable.Rows[row++].SetCellValue("Value", time.ToString("HH:mm:ss", Cbi.Globals.CurrentCulture));
	                                            }
	                                            else
	                                                row++;
	                                            break;
	                                        // Range shares the default branch, which covers any
	                                        // period type not listed by name.
	                                        case PeriodType.Range:
	                                        default:
	                                            if (setDataBoxLabels)
	                                            {
	                                                Globals.ChartDataBox.Grid.DataTable.Rows[0].SetCellValue("Item", "Date");
	                                                Globals.ChartDataBox.Grid.DataTable.Rows[row].SetCellValue("Item", "Time");
	                                            }
	                                            if (barClose != bars.LastBarIdx)
	                                            {
	                                                DateTime time = chartControl.EquidistantBars ? bars.GetTimeEnd(chartControl.CurrentBar) : bars.GetTimeEnd(barClose);
	                                                Globals.ChartDataBox.Grid.DataTable.Rows[0].SetCellValue("Value", time.ToShortDateString());
	                                                Globals.ChartDataBox.Grid.DataTable.Rows[row++].SetCellValue("Value", time.ToString("HH:mm:ss", Cbi.Globals.CurrentCulture));
	                                            }
	                                            else
	                                                row++;
	                                            break;
	                                        // Minute bars drop the seconds when they are zero: a
	                                        // bar ending at 14:30:00 shows 14:30, one ending at
	                                        // 14:30:15 shows 14:30:15.
	                                        case PeriodType.Minute:
	                                            if (setDataBoxLabels)
	                                            {
	                                                Globals.ChartDataBox.Grid.DataTable.Rows[0].SetCellValue("Item", "Date");
	                                                Globals.ChartDataBox.Grid.DataTable.Rows[row].SetCellValue("Item", "Time");
	                                            }
	                                            if (barClose != bars.LastBarIdx)
	                                            {
	                                                DateTime time = chartControl.EquidistantBars ? bars.GetTimeEnd(chartControl.CurrentBar) : bars.GetTimeEnd(barClose);
	                                                Globals.ChartDataBox.Grid.DataTable.Rows[0].SetCellValue("Value", time.ToShortDateString());
	                                                Globals.ChartDataBox.Grid.DataTable.Rows[row++].SetCellValue("Value", time.ToString(time.Second == 0 ? "HH:mm" : "HH:mm:ss"));
	                                            }
	                                            else
	                                                row++;
	                                            break;
	                                        // Day bars show the calendar week number, a slash and
	                                        // the year in row 0, and the short date plus HH:mm in
	                                        // the series row.
	                                        case PeriodType.Day:
	                                            if (setDataBoxLabels)
	                                            {
	                                                Globals.ChartDataBox.Grid.DataTable.Rows[0].SetCellValue("Item", "Week");
	                                                Globals.ChartDataBox.Grid.DataTable.Rows[row].SetCellValue("Item", "Date");
	                                            }
	                                            if (barClose != bars.LastBarIdx)
	                                            {
	                                                DateTime time = chartControl.EquidistantBars ? bars.GetTimeEnd(chartControl.CurrentBar) : bars.GetTimeEnd(barClose);
	                                                Globals.ChartDataBox.Grid.DataTable.Rows[0].SetCellValue("Value", Globals.GetCalendarWeek(time) + "/" + time.Year.ToString());
	                                                Globals.ChartDataBox.Grid.DataTable.Rows[row++].SetCellValue("Value", time.ToString(Cbi.Globals.CurrentCulture.DateTimeFormat.ShortDatePattern) + " " + time.ToString("HH:mm"));
	                                            }
	                                            else
	                                                row++;
	                                            break;
	                                        // Week, Month and Year read GetTime rather than
	                                        // GetTimeEnd; week text comes from the bars type's
	                                        // ChartDataBoxDate with the month name in row 0.
	                                        case PeriodType.Week:
	                                            if (setDataBoxLabels)
	                                            {
	                                                Globals.ChartDataBox.Grid.DataTable.Rows[0].SetCellValue("Item", "Month");
	                                                Globals.ChartDataBox.Grid.DataTable.Rows[row].SetCellValue("Item", "Week");
	                                            }
	                                            if (barClose != bars.LastBarIdx)
	                                            {
	                                                DateTime time = chartControl.EquidistantBars ? bars.GetTime(chartControl.CurrentBar) : bars.GetTime(barClose);
	                                                Globals.ChartDataBox.Grid.DataTable.Rows[0].SetCellValue("Value", time.ToString("MMMM"));
	                                                Globals.ChartDataBox.Grid.DataTable.Rows[row++].SetCellValue("Value", bars.BarsType.ChartDataBoxDate(time));
	                                            }
	                                            else
	                                                row++;
	                                            break;
	                                        // Month bars show the year in row 0 and the month name
	                                        // in the series row.
	                                        case PeriodType.Month:
	                                            if (setDataBoxLabels)
	                                            {
	                                                Globals.ChartDataBox.Grid.DataTable.Rows[0].SetCellValue("Item", "Year");
	                                                Globals.ChartDataBox.Grid.DataTable.Rows[row].SetCellValue("Item", "Month");
	                                            }
	                                            if (barClose != bars.LastBarIdx)
	                                            {
	                                                DateTime time = chartControl.EquidistantBars ? bars.GetTime(chartControl.CurrentBar) : bars.GetTime(barClose);
	                                                Globals.ChartDataBox.Grid.DataTable.Rows[0].SetCellValue("Value", time.ToString("yyyy"));
	                                                Globals.ChartDataBox.Grid.DataTable.Rows[row++].SetCellValue("Value", time.ToString("MMMM"));
	                                            }
	                                            else
	                                                row++;
	                                            break;
	                                        // Year bars show the year in both rows.
	                                        case PeriodType.Year:
	                                            if (setDataBoxLabels)
	                                            {
	                                                Globals.ChartDataBox.Grid.DataTable.Rows[0].SetCellValue("Item", "Year");
	                                                Globals.ChartDataBox.Grid.DataTable.Rows[row].SetCellValue("Item", "Year");
	                                            }
	                                            if (barClose != bars.LastBarIdx)
	                                            {
	                                                DateTime time = chartControl.EquidistantBars ? bars.GetTime(chartControl.CurrentBar) : bars.GetTime(barClose);
	                                                Globals.ChartDataBox.Grid.DataTable.Rows[0].SetCellValue("Value", time.ToString("yyyy"));
	                                                Globals.ChartDataBox.Grid.DataTable.Rows[row++].SetCellValue("Value", time.ToString("yyyy"));
	                                            }
	                                            else
	                                                row++;
	                                            break;
	                                    }

	                                    // The price at the mouse Y only applies to the panel the
	                                    // mouse is over, so other panels show N/A; with no current
	                                    // panel set the price is computed.
	                                    if (Globals.ChartDataBox.currentPanel != null
	                                        && panel != Globals.ChartDataBox.currentPanel.panel)
	                                        Globals.ChartDataBox.Grid.DataTable.Rows[row++].SetCellValue("Value", "N/A");
	                                    else
	                                    {
	                                        // GetValueByY turns the mouse Y into a price on the
	                                        // series' scale side and FormatPrice renders it for
	                                        // the instrument; text reading "Infinity" is shown as
	                                        // N/A.
	                                        string close = bars.Instrument.MasterInstrument.FormatPrice(GetValueByY(chartControl.mouseY, bars.ScaleJustification));
	                                        Globals.ChartDataBox.Grid.DataTable.Rows[row++].SetCellValue("Value", close == "Infinity" ? "N/A" : close);
	                                    }

	                                    // Rows follow in fixed order: open, high, low, close,
	                                    // volume, all taken at barClose.
	                                    if (barClose != bars.LastBarIdx)
	                                    {
	                                        Globals.ChartDataBox.Grid.DataTable.Rows[row++].SetCellValue("Value", bars.instrument.MasterInstrument.FormatPrice(bars.GetOpen(barClose)));
	                                        Globals.ChartDataBox.Grid.DataTable.Rows[row++].SetCellValue("Value", bars.instrument.MasterInstrument.FormatPrice(bars.GetHigh(barClose)));
	                                        Globals.ChartDataBox.Grid.DataTable.Rows[row++].SetCellValue("Value", bars.instrument.MasterInstrument.FormatPrice(bars.GetLow(barClose)));
	                                        Globals.ChartDataBox.Grid.DataTable.Rows[row++].SetCellValue("Value", bars.instrument.MasterInstrument.FormatPrice(bars.GetClose(barClose)));
	                                        Globals.ChartDataBox.Grid.DataTable.Rows[row++].SetCellValue("Value", Globals.FormatQuantity(bars.GetVolume(barClose), false));

	                                        // Remembers the bar just shown so the next call with
	                                        // the cursor on the same bar skips the time and price
	                                        // writes.
	                                        bars.LastBarIdx = barClose;
	                                    }
	                                }
	                            }
	                        }
	                        catch (Exception e)
	                        {
	                            // Logs the row reached, grid row and column counts and the series
	                            // length, so the failing index can be matched to the layout.
	                            LogEventArgs.ProcessEventArgs(new LogEventArgs("PANIC Gui.ChartPanel.UpdateDataBox0: row=" + row + " " + Globals.ChartDataBox.Grid.Rows.Count + "/" + Globals.ChartDataBox.Grid.DisplayLayout.Bands[0].Columns.Count + "/" + bars.Count + " " + e.Message, LogLevel.Alert));
	                        }
	                    }
	                    // Cleared once the series pass ends, so the check in the execution block
	                    // below reads false and uses the stored execution start row.
	                    Globals.ChartDataBox.updateBars = false;

	                    // With a current execution its details are shown; without one, a
	                    // previously shown execution is cleared and the filters restored.
	                    if (chartControl.currentExecution != null && chartControl.currentExecution.Execution != null)
	                    {
	                        // Runs once per execution: it stores it, finds the first series with
	                        // the same instrument full name and lifts that instrument's condition
	                        // from the Type column filter.
	                        if (lastExecution == null)
	                        {
	                            lastExecution = chartControl.currentExecution.Execution;
	                            foreach (Bars gv in barsArray)
	                            {
	                                if (gv.Instrument.FullName == lastExecution.Instrument.FullName)
	                                {
	                                    lastExecutionBar = gv;
	                                    break;
	                                }
	                            }

	                            if (Globals.ChartDataBox.dataSeries2ExecutionFilter.ContainsKey(lastExecution.Instrument.FullName))
	                            {
	                                Globals.ChartDataBox.Grid.Rows.ColumnFilters["Type"].FilterConditions.Remove((FilterCondition)Globals.ChartDataBox.dataSeries2ExecutionFilter[lastExecution.Instrument.FullName]);
	                            }
	                        }

	                        // Steps past the last row written; replaced below by the stored start
	                        // row when a matching series was found.
	                        row++;

	                        // Defaults to Exit; an execution flagged as both entry and exit shows
	                        // Exit/Entry, entry only shows Entry.
	                        string execution = "Exit";
	                        if (lastExecution.Entry && lastExecution.Exit)
	                            execution = "Exit/Entry";
	                        else if (lastExecution.Entry)
	                            execution = "Entry";

	                        // With no series for the execution's instrument, no execution rows are
	                        // written.
	                        if (lastExecutionBar != null)
	                        {
	                            if (!Globals.ChartDataBox.updateBars && Globals.ChartDataBox.series2FirstRow.ContainsKey(lastExecutionBar.GetHashCode()))
	                                row = (int) ((ArrayList) Globals.ChartDataBox.series2FirstRow[lastExecutionBar.GetHashCode()])[1];

	                            try
	                            {
	                                // When the stored index lands on the Execution heading row,
	                                // the values start one row lower.
	                                if ((string) Globals.ChartDataBox.Grid.DataTable.Rows[row].GetCellValue("Item") == "Execution")
	                                    row++;

	                                // Eleven rows in fixed order: side (Long shows Buy, any other
	                                // position Sell), quantity, price, time, execution id,
	                                // entry/exit, order id, name, commission with two decimals,
	                                // account name and connection name.
	                                Globals.ChartDataBox.Grid.DataTable.Rows[row++].SetCellValue("Value", lastExecution.MarketPosition == MarketPosition.Long ? "Buy" : "Sell");
	                                Globals.ChartDataBox.Grid.DataTable.Rows[row++].SetCellValue("Value", lastExecution.Quantity.ToString());
	                                Globals.ChartDataBox.Grid.DataTable.Rows[row++].SetCellValue("Value", lastExecution.Instrument.MasterInstrument.FormatPrice(lastExecution.Price));
	                                Globals.ChartDataBox.Grid.DataTable.Rows[row++].SetCellValue("Value", lastExecution.Time.ToString(System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat.LongTimePattern));
	                                Globals.ChartDataBox.Grid.DataTable.Rows[row++].SetCellValue("Value", lastExecution.ExecutionId);
	                                Globals.ChartDataBox.Grid.DataTable.Rows[row++].SetCellValue("Value", execution);
	                                Globals.ChartDataBox.Grid.DataTable.Rows[row++].SetCellValue("Value", lastExecution.OrderId);
	                                Globals.ChartDataBox.Grid.DataTable.Rows[row++].SetCellValue("Value", lastExecution.Name);
	                                Globals.ChartDataBox.Grid.DataTable.Rows[row++].SetCellValue("Value", lastExecution.Commission.ToString("0.00", Cbi.Globals.CurrentCulture));
	                                // A missing account or connection leaves an empty cell instead
	                                // of failing.
	                                Globals.ChartDataBox.Grid.DataTable.Rows[row++].SetCellValue("Value", lastExecution.Account == null ? "" : lastExecution.Account.Name);
	                                Globals.ChartDataBox.Grid.DataTable.Rows[row++].SetCellValue("Value", lastExecution.Account == null || lastExecution.Account.Connection == null ? "" : lastExecution.Account.Connection.Options.Name);

	                                // Row contents changed, so the window height is recomputed
	                                // when auto size is on.
	                                if (Globals.ChartDataBox.autoSize)
	                                    Globals.ChartDataBox.HeightAutoSize();

	                            }
	                            catch (Exception e)
	                            {
	                                LogEventArgs.ProcessEventArgs(new LogEventArgs("PANIC Gui.ChartPanel.UpdateDataBox: row=" + row + " " + Globals.ChartDataBox.Grid.Rows.Count + "/" + Globals.ChartDataBox.Grid.DisplayLayout.Bands[0].Columns.Count + " " + e.Message, LogLevel.Alert));
	                            }
	                        }
	                    }
	                    else if (lastExecution != null)
	                    {
	                        // Removing and then adding each stored condition puts every
	                        // instrument's filter back once without duplicating any.
	                        foreach (DictionaryEntry myEntry in Globals.ChartDataBox.dataSeries2ExecutionFilter)
	                        {
	                            FilterCondition condition = (FilterCondition) myEntry.Value;
	                            Globals.ChartDataBox.Grid.Rows.ColumnFilters["Type"].FilterConditions.Remove(condition);
	                            Globals.ChartDataBox.Grid.Rows.ColumnFilters["Type"].FilterConditions.Add(condition);
	                        }
	                        // Clearing both fields sends the next execution through the first-time
	                        // path again.
	                        lastExecution = null;
	                        lastExecutionBar = null;

	                        if (Globals.ChartDataBox.autoSize)
	                            Globals.ChartDataBox.HeightAutoSize();
	                    }


	                    // indicatorPosition is indexed by panel and then by indicator index and
	                    // gives each indicator's header row; the count checks skip indicators with
	                    // no stored row.
	                    for (int i = 0; i < indicators.Length; i++)
	                    {
	                        IndicatorBase indicator = indicators[i];
	                        if (indicator.DisplayInDataBox
	                            && panel < Globals.ChartDataBox.indicatorPosition.Count
	                            && i < ((ArrayList) Globals.ChartDataBox.indicatorPosition[panel]).Count)
	                        {
	                            row = (int) ((ArrayList) Globals.ChartDataBox.indicatorPosition[panel])[i];
	                            try
	                            {
	                                // The indicator header goes into both cells, like the series
	                                // header above.
	                                if (setDataBoxLabels)
	                                {
	                                    string indicatorHeader = indicatorHeaders[i];
	                                    Globals.ChartDataBox.Grid.DataTable.Rows[row].SetCellValue("Item", indicatorHeader);
	                                    Globals.ChartDataBox.Grid.DataTable.Rows[row].SetCellValue("Value", indicatorHeader);
	                                }
	                                row++;
	                            }
	                            catch (Exception e)
	                            {
	                                // Setting hadException makes the value loop below skip this
	                                // indicator's values while still stepping its rows.
	                                indicator.hadException = true;
	                                LogEventArgs.ProcessEventArgs(new LogEventArgs("Error on plotting header info to chart data box for indicator '" + indicator.GetType().Name + "'. Please check the 'ToString' method: " + e.Message, LogLevel.Error));
	                            }

	                            // One row per Values series, in the order of indicator.Values.
	                            for (int k = 0; k < indicator.Values.Length; k++)
	                            {
	                                DataSeries series = indicator.Values[k];

	                                // Disabled or failed indicators, or charts with no bars, get
	                                // no value but still step past their row in the else branch.
	                                if (indicator.Enabled && !indicator.hadException && chartControl.BarsArray.Length > 0)
	                                {
	                                    try
	                                    {
	                                        // Bar index is found per indicator: CurrentBar on
	                                        // equidistant charts, otherwise from the time under
	                                        // the mouse against the indicator's first bars series.
	                                        int barClose = -1;
	                                        if (chartControl.EquidistantBars)
	                                            barClose = chartControl.CurrentBar;
	                                        else
	                                        {
	                                            if (indicator.BarsArray.Length > 0
	                                                && indicator.BarsArray[0].Count > 0)
	                                            {
	                                                Bars idxBars = indicator.BarsArray[0];
	                                                // GetBar gives a bar near the mouse time; the checks
	                                                // below move to a neighbour when the mouse is past
	                                                // the midpoint to it. With bars ending at 10:00,
	                                                // 10:05 and 10:10 and barIdx on 10:05, a mouse at
	                                                // 10:02 lies before 10:02:30 and picks the 10:00
	                                                // bar, 10:08 lies after 10:07:30 and picks the 10:10
	                                                // bar, and 10:04 stays.
	                                                int barIdx = idxBars.GetBar(chartControl.GetTimeByX(chartControl.actualMouseX));

	                                                DateTime t1 = idxBars.GetTimeEnd(barIdx);
	                                                // At the first or last bar the missing neighbour is
	                                                // replaced by t1, so its midpoint equals t1 and the
	                                                // index change is held at 0.
	                                                DateTime t0 = barIdx - 1 < 0 || barIdx - 1 > idxBars.Count - 1 ? t1 : idxBars.GetTimeEnd(barIdx - 1);
	                                                DateTime t2 = barIdx + 1 < 0 || barIdx + 1 > idxBars.Count - 1 ? t1 : idxBars.GetTimeEnd(barIdx + 1);

	                                                if (chartControl.GetTimeByX(chartControl.actualMouseX) < new DateTime((t0.Ticks + t1.Ticks) / 2))
	                                                    barClose = barIdx - (barIdx == 0 ? 0 : 1);
	                                                else if (chartControl.GetTimeByX(chartControl.actualMouseX) > new DateTime((t1.Ticks + t2.Ticks) / 2))
	                                                    barClose = barIdx + (barIdx == idxBars.Count - 1 ? 0 : 1);
	                                                else
	                                                    barClose = barIdx;
	                                            }
	                                            else
	                                                barClose = -1;
	                                        }

	                                        // With no bar found the loop goes on to the next
	                                        // series without writing.
	                                        if (barClose >= 0)
	                                        {
	                                            // The Item cell takes the plot pen's color, or the
	                                            // per-bar color from PlotColors when the plot is
	                                            // valid there and the color is not empty; text is
	                                            // black on bright colors (brightness 0.5 or more)
	                                            // and white otherwise.
	                                            if (indicator.PlotColors.Length > 0 && k < indicator.PlotColors.Length && indicator.Plots.Length > 0 && k < indicator.Plots.Length)
	                                            {
	                                                Plot p = indicator.Plots[k];
	                                                ColorSeries c = indicator.PlotColors[k];
	                                                Color clr = p.Pen.Color;
	                                                if (series.IsValidPlot(barClose) && c.Get(barClose) != Color.Empty)
	                                                    clr = c.Get(barClose);
	                                                Globals.ChartDataBox.Grid.Rows.GetRowWithListIndex(row).Cells["Item"].Appearance.BackColor = clr;
	                                                Globals.ChartDataBox.Grid.Rows.GetRowWithListIndex(row).Cells["Item"].Appearance.ForeColor = clr.GetBrightness() >= .5 ? Color.Black : Color.White;
	                                            }

	                                            // A valid plot value is formatted with the
	                                            // indicator's FormatPriceMarker; any other value
	                                            // shows N/A.
	                                            double val = series.Get(barClose);
	                                            bool isValidPlot = series.IsValidPlot(barClose);
	                                            if (isValidPlot)
	                                                Globals.ChartDataBox.Grid.DataTable.Rows[row].SetCellValue("Value", !indicator.Enabled || indicator.hadException ? "N/A" : indicator.FormatPriceMarker(val));
	                                            else if (indicator.CalculateOnBarClose || !isValidPlot)
	                                                Globals.ChartDataBox.Grid.DataTable.Rows[row].SetCellValue("Value", "N/A");

	                                            // Rows whose Type contains Timestamp also carry the
	                                            // bar time in the Item label, only when the chart
	                                            // holds more than one bars series.
	                                            if (((string) Globals.ChartDataBox.Grid.DataTable.Rows[row].GetCellValue("Type")).Contains("Timestamp") && chartControl.BarsArray.Length > 1)
	                                            {
	                                                DateTime time = indicator.BarsArray[0].GetTimeEnd(barClose);
	                                                // Falls back to the indicator's name when the plot
	                                                // has no name.
	                                                string plotName = indicator.Plots[k].Name.Length > 0 ? indicator.Plots[k].Name : series.Indicator.Name;

												// Same mapping of built chart styles to their base
												// period as in the series pass.
												PeriodType periodType = minPeriod.Id;

												if (minPeriod.Id == PeriodType.HeikenAshi
													|| minPeriod.Id == PeriodType.Kagi 
													|| minPeriod.Id == PeriodType.PointAndFigure
													|| minPeriod.Id == PeriodType.Range
													|| minPeriod.Id == PeriodType.Renko
													|| minPeriod.Id == PeriodType.LineBreak)
													periodType = minPeriod.BasePeriodType;
												switch (periodType)
	                                                {
	                                                    // Tick, Volume and Second use HH:mm:ss when seconds
	                                                    // are zero and the long time format otherwise.
	                                                    case PeriodType.Tick:
	                                                    case PeriodType.Volume:
	                                                    case PeriodType.Second:
	                                                        Globals.ChartDataBox.Grid.DataTable.Rows[row].SetCellValue("Item", plotName + " @ " + (time.Second == 0 ? time.ToString("HH:mm:ss") : time.ToLongTimeString()));
	                                                        break;
	                                                    case PeriodType.Range:
	                                                    default:
	                                                        Globals.ChartDataBox.Grid.DataTable.Rows[row].SetCellValue("Item", plotName + " @ " + time.ToLongTimeString());
	                                                        break;
	                                                    // Minute labels drop zero seconds, as in the series
	                                                    // time row.
	                                                    case PeriodType.Minute:
	                                                        Globals.ChartDataBox.Grid.DataTable.Rows[row].SetCellValue("Item", plotName + " @ " + (time.Second == 0 ? time.ToString("HH:mm") : time.ToLongTimeString()));
	                                                        break;
	                                                    // Day and Week labels use the bars type's
	                                                    // ChartDataBoxDate text.
	                                                    case PeriodType.Day:
	                                                        Globals.ChartDataBox.Grid.DataTable.Rows[row].SetCellValue("Item", plotName + " @ " + (indicator.BarsArray[0].BarsType.ChartDataBoxDate(time)));
	                                                        break;
	                                                    case PeriodType.Week:
	                                                        Globals.ChartDataBox.Grid.DataTable.Rows[row].SetCellValue("Item", plotName + " @ " + (indicator.BarsArray[0].BarsType.ChartDataBoxDate(time)));
	                                                        break;
	                                                    // Month labels show the month name and Year labels
	                                                    // the year.
	                                                    case PeriodType.Month:
	                                                        Globals.ChartDataBox.Grid.DataTable.Rows[row].SetCellValue("Item", plotName + " @ " + time.ToString("MMMM"));
	                                                        break;
	                                                    case PeriodType.Year:
	                                                        Globals.ChartDataBox.Grid.DataTable.Rows[row].SetCellValue("Item", plotName + " @ " + time.ToString("yyyy"));
	                                                        break;
	                                                }
	                                            }
	                                        }
	                                        else
	                                            continue;
	                                    }
	                                    catch (Exception e)
	                                    {
	                                        // Marks the indicator so its later series skip value
	                                        // reads, then logs which indicator failed.
	                                        indicator.hadException = true;
	                                        LogEventArgs.ProcessEventArgs(new LogEventArgs("Error on plotting values to chart data box for indicator '" + indicator.GetType().Name + "'. Please check the 'OnBarUpdate' method: " + e.Message, LogLevel.Error));
	                                    }
	                                    // Moves to this series' next row after a value was written
	                                    // or an error was caught.
	                                    row++;
	                                } // End if Enabled
	                                else
	                                    row++;
	                            } // End k for loop
							} // End if
	                    } // End For Loop
	                }
	                catch (Exception e)
	                {
	                    // Catches anything outside the per-series and per-indicator handlers and
	                    // logs the grid size.
	                    LogEventArgs.ProcessEventArgs(new LogEventArgs("PANIC Gui.ChartPanel.UpdateDataBox: " + Globals.ChartDataBox.Grid.Rows.Count + "/" + Globals.ChartDataBox.Grid.DisplayLayout.Bands[0].Columns.Count + " " + e.Message, LogLevel.Alert));
	                }
	                finally
	                {
						// Always resumes grid painting, including after the early return when no
						// minimum-period series exists.
						Globals.ChartDataBox.Grid.EndUpdate();
					}
	                // Labels are written once; a call that returns early keeps the flag set so the
	                // next full pass writes them.
	                setDataBoxLabels = false;
				}
			}
		}
		#endregion

	}
}
