/*
 * Builds the chart data box grid rows for one chart panel: a date row on the first panel, a panel
 * header, a block of bar and execution rows for each bar series, and a label row plus one row per
 * plot for each indicator. As rows are added, their data-table indices are collected in local
 * hashtables and lists, and some are published to shared state on Globals.ChartDataBox
 * (SpanningRows, series2FirstRow, indicatorPosition, execution filters). The collected indices
 * then drive a reordering pass. It groups each bar series with the indicators computed on it, by
 * scale justification, and moves those rows to sit after the header rows. All grid edits run
 * between BeginUpdate and EndUpdate.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Infragistics.Win;
using Infragistics.Win.UltraWinGrid;
using Infragistics.Win.UltraWinDock;
using Infragistics.Win.UltraWinDataSource;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Indicator;

namespace VeltaLia.Gui.Chart
{
	internal partial class ChartPanel
	{
		internal void InitDataBox()
		{
			// When the data box is hidden nothing is built, and no shared data box state is
			// touched.
			if (!Globals.ChartDataBox.Visible)
				return;

			// The execution filter condition is created once and kept on the data box, so later
			// calls reuse the same instance.
			if (Globals.ChartDataBox.lastExecutionCondition == null)
				Globals.ChartDataBox.lastExecutionCondition = new FilterCondition(Globals.ChartDataBox.Grid.DisplayLayout.Bands[0].Columns["Type"], FilterComparisionOperator.Contains, "Execution"); 

	
			// dataBoxRow ends as 0 when there are no indicators. Otherwise it ends as the grid row
			// count taken just before the last indicator's plot rows were added.
			dataBoxRow = 0;
			Globals.ChartDataBox.Grid.BeginUpdate();

			UltraDataRow row;
			// appended records whether a panel header row exists. The indicator loop adds a header
			// only when no bar series caused one here.
			bool appended = false;
		
			// Start at the current number of rows in the data table
			int curRow = Globals.ChartDataBox.Grid.DataTable.Rows.Count == 0 ? 0 : Globals.ChartDataBox.Grid.DataTable.Rows.Count;

			// series2RowHash maps each Bars to its row indices. ind2RowHash maps each indicator to
			// its label and plot row indices. indicatorRowsHash maps each Bars to the indicators
			// whose first bars series has the same DisplayText.
			Hashtable series2RowHash = new Hashtable();
			Hashtable ind2RowHash = new Hashtable();
			Hashtable indicatorRowsHash = new Hashtable();

			// Every indicator is added here. Those tied to a chart bar series are removed later,
			// so only indicators on other series remain for the top block.
			ArrayList processedIndicators = new ArrayList();

			// Write date row for first panel
			if (panel == 0)
			{
				row = Globals.ChartDataBox.Grid.DataTable.Rows.Add(true, new object[3] {string.Empty, "Date", string.Empty});
				// Rows are looked up by list index because grid order can differ from data-table
				// order once rows have been moved.
				Globals.ChartDataBox.Grid.Rows.GetRowWithListIndex(row.Index).Appearance.BackColor	= Color.Black;
				Globals.ChartDataBox.Grid.Rows.GetRowWithListIndex(row.Index).Appearance.ForeColor	= Color.White;
				// curRow counts the header rows. The reordering pass moves rows to positions
				// starting just after them.
				curRow		+= 1;
			}

			// Write Panel Header
			// If we are adding a new panel header, set flag to true
			if(barsArray.Length >= 1)
			{
				// The panel number is one-based in the text, so panel index 1 shows as "Panel 2".
				row = Globals.ChartDataBox.Grid.DataTable.Rows.Add(true, new object[3] {"Panel", "Panel " + (panel + 1).ToString(), "Panel " + (panel + 1).ToString()});
				Globals.ChartDataBox.SpanningRows.Add(row.Index);

				Globals.ChartDataBox.Grid.Rows.GetRowWithListIndex(row.Index).Cells["Item"].Appearance.TextHAlign	= HAlign.Center;
				Globals.ChartDataBox.Grid.Rows.GetRowWithListIndex(row.Index).Appearance.BackColor				= Color.SlateGray;
				Globals.ChartDataBox.Grid.Rows.GetRowWithListIndex(row.Index).Appearance.ForeColor				= Color.White;
				Globals.ChartDataBox.Grid.Rows.GetRowWithListIndex(row.Index).Appearance.FontData.Bold			= DefaultableBoolean.True;
				curRow		+= 1;

				appended	= true;
			}

			// Iterate through DataSeries, set data hooks, add to Hashtables, set up labels in the DataBox
			for (int i = 0; i < barsArray.Length; i++)
			{
				// barRowArray holds two data-table row counts: where this series' bar block starts
				// and where its execution block starts. temp holds every row index of the series,
				// 8 bar rows plus 12 execution rows.
				ArrayList barRowArray	= new ArrayList();
				ArrayList temp			= new ArrayList();

				// The row count before the Add is the index the label row will get. For example,
				// with 5 rows the label is row 5, Time to Volume are rows 6 to 11, and the second
				// entry is 12.
				barRowArray.Add(Globals.ChartDataBox.Grid.DataTable.Rows.Count);

				row = Globals.ChartDataBox.Grid.DataTable.Rows.Add(true, new object[3] {"Label", string.Empty, string.Empty});
				Globals.ChartDataBox.SpanningRows.Add(row.Index);
				Globals.ChartDataBox.Grid.Rows.GetRowWithListIndex(row.Index).Appearance.BackColor				= SystemColors.Control;
				Globals.ChartDataBox.Grid.Rows.GetRowWithListIndex(row.Index).Cells["Item"].Appearance.TextHAlign	= HAlign.Center;

				// CurIndex counts on from the label row, which relies on each Add appending at the
				// next index.
				int CurIndex = row.Index;

				temp.Add(CurIndex++); // CrossHairLabel

				Globals.ChartDataBox.Grid.DataTable.Rows.Add(true, new object[3] {string.Empty, "Time", string.Empty});
				Globals.ChartDataBox.Grid.DataTable.Rows.Add(true, new object[3] {string.Empty, "Price", string.Empty});
				Globals.ChartDataBox.Grid.DataTable.Rows.Add(true, new object[3] {string.Empty, "Open", string.Empty});
				Globals.ChartDataBox.Grid.DataTable.Rows.Add(true, new object[3] {string.Empty, "High", string.Empty});
				Globals.ChartDataBox.Grid.DataTable.Rows.Add(true, new object[3] {string.Empty, "Low", string.Empty});
				Globals.ChartDataBox.Grid.DataTable.Rows.Add(true, new object[3] {string.Empty, "Close", string.Empty});
				Globals.ChartDataBox.Grid.DataTable.Rows.Add(true, new object[3] {string.Empty, "Volume", string.Empty});
																						
				temp.Add(CurIndex++); // Time
				temp.Add(CurIndex++); // Price
				temp.Add(CurIndex++); // O
				temp.Add(CurIndex++); // H
				temp.Add(CurIndex++); // L
				temp.Add(CurIndex++); // C
				temp.Add(CurIndex++); // Volume

				barRowArray.Add(Globals.ChartDataBox.Grid.DataTable.Rows.Count);
						
				// Every execution row of an instrument starts with this prefix, so one filter
				// condition can hide the whole group.
				string seriesPrefix = "Execution|" + barsArray[i].Instrument.FullName;
				row = Globals.ChartDataBox.Grid.DataTable.Rows.Add(true, new object[3] {seriesPrefix + "|Label", "Execution", "Execution"});
				Globals.ChartDataBox.SpanningRows.Add(row.Index);
				Globals.ChartDataBox.Grid.Rows.GetRowWithListIndex(row.Index).Appearance.BackColor				= SystemColors.Control;
				Globals.ChartDataBox.Grid.Rows.GetRowWithListIndex(row.Index).Cells["Item"].Appearance.TextHAlign	= HAlign.Center;
				CurIndex = row.Index;

				temp.Add(CurIndex++); // Execution Row

				Globals.ChartDataBox.Grid.DataTable.Rows.Add(true, new object[3] {seriesPrefix, "Action", string.Empty});
				Globals.ChartDataBox.Grid.DataTable.Rows.Add(true, new object[3] {seriesPrefix, "Quantity", string.Empty});
				Globals.ChartDataBox.Grid.DataTable.Rows.Add(true, new object[3] {seriesPrefix, "Price", string.Empty});
				Globals.ChartDataBox.Grid.DataTable.Rows.Add(true, new object[3] {seriesPrefix, "Time", string.Empty});
				Globals.ChartDataBox.Grid.DataTable.Rows.Add(true, new object[3] {seriesPrefix, "ID", string.Empty});
				Globals.ChartDataBox.Grid.DataTable.Rows.Add(true, new object[3] {seriesPrefix, "Exit", string.Empty});
				Globals.ChartDataBox.Grid.DataTable.Rows.Add(true, new object[3] {seriesPrefix, "Order ID", string.Empty});
				Globals.ChartDataBox.Grid.DataTable.Rows.Add(true, new object[3] {seriesPrefix, "Name", string.Empty});
				Globals.ChartDataBox.Grid.DataTable.Rows.Add(true, new object[3] {seriesPrefix, "Commission", string.Empty});
				Globals.ChartDataBox.Grid.DataTable.Rows.Add(true, new object[3] {seriesPrefix, "Account", string.Empty});
				Globals.ChartDataBox.Grid.DataTable.Rows.Add(true, new object[3] {seriesPrefix, "Connection", string.Empty});
						
				temp.Add(CurIndex++); // Execution Action
				temp.Add(CurIndex++); // Execution Quantity
				temp.Add(CurIndex++); // Execution Price
				temp.Add(CurIndex++); // Execution Time
				temp.Add(CurIndex++); // Execution ID
				temp.Add(CurIndex++); // Execution Exit
				temp.Add(CurIndex++); // Execution Order ID
				temp.Add(CurIndex++); // Execution Name
				temp.Add(CurIndex++); // Execution Commission
				temp.Add(CurIndex++); // Execution Account
				temp.Add(CurIndex++); // Execution Connection

				// Add Execution Filter Condition
				if (!Globals.ChartDataBox.dataSeries2ExecutionFilter.ContainsKey(barsArray[i].Instrument.FullName))
				{
					// A DoesNotContain condition on the prefix hides this instrument's execution
					// label and detail rows. It is keyed by instrument full name, so two series on
					// one instrument share a single condition.
					FilterCondition fc = new FilterCondition(Globals.ChartDataBox.Grid.DisplayLayout.Bands[0].Columns["Type"], FilterComparisionOperator.DoesNotContain, seriesPrefix);
					Globals.ChartDataBox.dataSeries2ExecutionFilter.Add(barsArray[i].Instrument.FullName, fc);
					Globals.ChartDataBox.Grid.Rows.ColumnFilters["Type"].FilterConditions.Add(fc);
				}

				// The key is the series hash code. Hashtable.Add throws ArgumentException if a
				// series with the same hash code is already present.
				Globals.ChartDataBox.series2FirstRow.Add(barsArray[i].GetHashCode(), barRowArray);
				series2RowHash.Add(barsArray[i], temp);

				// All 20 rows of the series are hidden unless it is set to show in the data box
				// and its chart style is not transparent. invisibleDataSeries counts the hidden
				// series.
				if (!(barsArray[i].DisplayInDataBox && !barsArray[i].barsData.ChartStyle.IsTransparent))
				{
					for (int j = 0; j < temp.Count; j++)
						Globals.ChartDataBox.Grid.Rows.GetRowWithListIndex((int)temp[j]).Hidden = true;
					Globals.ChartDataBox.invisibleDataSeries += 1;
				}

				// Both values are set again for each series. With no bar series, setDataBoxLabels
				// keeps its previous value.
				barsArray[i].LastBarIdx = -1;
				setDataBoxLabels = true;
			}

			// data collects the label row index of each indicator on this panel and is stored per
			// panel in indicatorPosition.
			ArrayList data	= new ArrayList();
			foreach (IndicatorBase ind in indicators)
			{
				// This header uses the indicator's own Panel value rather than panel. It is
				// written at most once, before the first indicator.
				if (!appended)
				{
					row = Globals.ChartDataBox.Grid.DataTable.Rows.Add(true, new object[3] {"Panel", "Panel " + (ind.Panel + 1).ToString(), "Panel " + (ind.Panel + 1).ToString()});
					Globals.ChartDataBox.SpanningRows.Add(row.Index);
					Globals.ChartDataBox.Grid.Rows.GetRowWithListIndex(row.Index).Cells["Item"].Appearance.TextHAlign	= HAlign.Center;
					Globals.ChartDataBox.Grid.Rows.GetRowWithListIndex(row.Index).Appearance.BackColor				= Color.SlateGray;
					Globals.ChartDataBox.Grid.Rows.GetRowWithListIndex(row.Index).Appearance.ForeColor				= Color.White;
					Globals.ChartDataBox.Grid.Rows.GetRowWithListIndex(row.Index).Appearance.FontData.Bold			= DefaultableBoolean.True;	
					appended	= true;
					curRow++;
				}

				int	invisibleIndicatorLines	= 0;
				ArrayList indData			= new ArrayList();

				row = Globals.ChartDataBox.Grid.DataTable.Rows.Add(true, new object[3] {"Indicator|Label", string.Empty, string.Empty});
				Globals.ChartDataBox.SpanningRows.Add(row.Index);
				Globals.ChartDataBox.Grid.Rows.GetRowWithListIndex(row.Index).Cells["Item"].Appearance.TextHAlign	= HAlign.Center;
				Globals.ChartDataBox.Grid.Rows.GetRowWithListIndex(row.Index).Appearance.BackColor				= SystemColors.Control;

				// The label row goes into both lists: data for the shared per-panel record, and
				// indData for hiding and moving with the indicator.
				data.Add(row.Index);
				indData.Add(row.Index); // Indicator Label

				dataBoxRow = Globals.ChartDataBox.Grid.Rows.Count;
				for (int j = 0; j < ind.Values.Length; j++)
				{
					try
					{
						// An indicator with more values than plots falls back to
						// chartControl.defaultPlot. When the plot has no name, the indicator name
						// is used, with "(j)" added if there is more than one value. For example,
						// 3 values and j = 2 give "Name(2)".
						Plot plot		= (ind.Plots.Length > j) ? ind.Plots[j] : chartControl.defaultPlot;
						string plotName	= plot.Name.Length > 0 ? plot.Name : ind.Name + ( ind.Values.Length == 1 ? "" : "(" + j + ")");

						// A null first bars series gives an empty display text, which matches no
						// chart series, so the timestamp label is used.
						string barsDisplayText = ind.BarsArray[0] == null ? "" : ind.BarsArray[0].DisplayText;

						// OK to use the timestamps if it's on a different bar series than the Data
						bool showTimestamp = true;
						// The timestamp marker is left off when the indicator runs on a series
						// already shown on this chart, matched by DisplayText.
						foreach (Bars Bars in barsArray)
							if (barsDisplayText == Bars.DisplayText)
							{
								showTimestamp = false;
								break;
							}

						string label = showTimestamp ? "Indicator|Timestamp" : "Indicator";
				
						row = Globals.ChartDataBox.Grid.DataTable.Rows.Add(true, new object[3] {label, plotName, string.Empty});
						// The Item cell is colored with the plot pen color. Its text color comes
						// from chartControl.GetAxisBrush for that same color.
						Globals.ChartDataBox.Grid.Rows.GetRowWithListIndex(row.Index).Cells["Item"].Appearance.BackColor = plot.Pen.Color;
						Globals.ChartDataBox.Grid.Rows.GetRowWithListIndex(row.Index).Cells["Item"].Appearance.ForeColor = chartControl.GetAxisBrush(plot.Pen.Color).Color;
						indData.Add(row.Index);
						// Plots drawn with a transparent pen get a hidden row.
						if (plot.Pen.Color == Color.Transparent)
						{
							Globals.ChartDataBox.Grid.Rows.GetRowWithListIndex(row.Index).Hidden = true;
							invisibleIndicatorLines++;
						}
					}
					catch(Exception ex)
					{
						// A failure affects only the current plot. The loop goes on with the next
						// value, the indicator is flagged, and the error is logged.
						ind.hadException	= true;
						LogEventArgs.ProcessEventArgs(new LogEventArgs("Error on initializing chart data box for indicator '" + ind.GetType().Name + "'. Please check the 'Name' property: " + ex.Message, LogLevel.Error));
					}
				}

				// All tracked rows of a hidden indicator are hidden, label row included.
				if (!ind.DisplayInDataBox)
					for (int i = 0; i < indData.Count; i++)
						Globals.ChartDataBox.Grid.Rows.GetRowWithListIndex((int)indData[i]).Hidden = true;
				
				// Hashtable.Add throws if the same indicator instance appears twice in indicators.
				ind2RowHash.Add(ind, indData);
				processedIndicators.Add(ind);
			}

			// Keyed by panel, so a second call for the same panel with the same indicatorPosition
			// table throws on the duplicate key.
			Globals.ChartDataBox.indicatorPosition.Add(panel, data);

			// Remove DataSeries per Indicator Index from Indicator array list
			foreach (DictionaryEntry series in series2RowHash)
			{
				// Indicators whose first bars series matches this chart series by DisplayText are
				// gathered and taken out of processedIndicators. An indicator matching several
				// series goes to whichever the hashtable enumerates first.
				ArrayList dataPointsForIndicatorDisplay = new ArrayList();
				for (int i = 0; i < processedIndicators.Count; i++)
					if (((IndicatorBase)processedIndicators[i]).BarsArray[0] != null && ((Bars)series.Key).DisplayText == ((IndicatorBase)processedIndicators[i]).BarsArray[0].DisplayText)
						dataPointsForIndicatorDisplay.Add(((IndicatorBase)processedIndicators[i]));

				if (dataPointsForIndicatorDisplay.Count != 0)
				{
					for (int i = 0; i < dataPointsForIndicatorDisplay.Count; i++)
						processedIndicators.Remove((IndicatorBase)dataPointsForIndicatorDisplay[i]);
				}
				
				// Series with no matching indicators still get an empty entry, so every chart
				// series takes part in the reordering below.
				indicatorRowsHash.Add((Bars)series.Key, dataPointsForIndicatorDisplay);
			}

			// Organize grid rows for Main chart rows first, containing indicators
			ArrayList tempDataIndTop		= new ArrayList();
			// The rows form three blocks, moved in this order: tempDataIndTop, then
			// tempDataDataIndRight, then tempDataIndBottomRight. The Left, Right and Overlay lists
			// are scratch space used to order indicators within a block.
			ArrayList tempDataDataIndRight	= new ArrayList();
			ArrayList tempDataIndBottomRight= new ArrayList();
			ArrayList tempDataIndTopLeft	= new ArrayList();
			ArrayList tempDataIndTopRight	= new ArrayList();
			ArrayList tempDataIndOverlay	= new ArrayList();

			// Each pass reassigns indicatorRows, so no rows are shared between passes.
			ArrayList indicatorRows			= new ArrayList();

			// Move indicators
			for (int i = 0; i < processedIndicators.Count; i++)
			{
				// Indicators not tied to a chart series go into the top block, grouped Left, then
				// Right, then Overlay. Any other justification matches no case, so those rows stay
				// where they were added.
				IndicatorBase ind	= (IndicatorBase)processedIndicators[i];
				indicatorRows		= (ArrayList)ind2RowHash[ind];

				switch (ind.ScaleJustification)
				{
					case ScaleJustification.Right:
						for (int j = 0; j < indicatorRows.Count; j++)
							tempDataIndTopRight.Add(indicatorRows[j]);
						break;
					case ScaleJustification.Left:
						for (int j = 0; j < indicatorRows.Count; j++)
							tempDataIndTopLeft.Add(indicatorRows[j]);
						break;
					case ScaleJustification.Overlay:
						for (int j = 0; j < indicatorRows.Count; j++)
							tempDataIndOverlay.Add(indicatorRows[j]);
						break;
				}
			}

			// The fixed order here is Left, then Right, then Overlay.
			for (int i = 0; i < tempDataIndTopLeft.Count; i++)
				tempDataIndTop.Add(tempDataIndTopLeft[i]);

			for (int i = 0; i < tempDataIndTopRight.Count; i++)
				tempDataIndTop.Add(tempDataIndTopRight[i]);

			for (int i = 0; i < tempDataIndOverlay.Count; i++)
				tempDataIndTop.Add(tempDataIndOverlay[i]);
			
			// Each chart series goes, with its indicators, to a block chosen by the series'
			// justification: Right to the middle block, Left to the top block, Overlay to the
			// bottom block. A series with another justification, and its indicators, is not moved.
			foreach (DictionaryEntry chartBars in indicatorRowsHash)
			{
				Bars barsSet				= (Bars)chartBars.Key;
				ArrayList dataSeriesSet		= (ArrayList)chartBars.Value;
				ArrayList indicatorSet		= (ArrayList)series2RowHash[barsSet];

				switch (barsSet.ScaleJustification)
				{
					case ScaleJustification.Right:
						for (int i = 0; i < indicatorSet.Count; i++)
							tempDataDataIndRight.Add(indicatorSet[i]);

						// The scratch lists are cleared so rows already placed in the top block
						// are not added again.
						tempDataIndTopLeft		= new ArrayList();
						tempDataIndTopRight		= new ArrayList();
						tempDataIndOverlay		= new ArrayList();

						for (int i = 0; i < dataSeriesSet.Count; i++)
						{
							IndicatorBase ind	= (IndicatorBase)dataSeriesSet[i];
							indicatorRows		= (ArrayList)ind2RowHash[ind];
							
							switch (ind.ScaleJustification)
							{
								case ScaleJustification.Right:
									for (int j = 0; j < indicatorRows.Count; j++)	tempDataIndTopRight.Add(indicatorRows[j]);
									break;
								
								case ScaleJustification.Left:
									for (int j = 0; j < indicatorRows.Count; j++)	tempDataIndTopLeft.Add(indicatorRows[j]);
									break;

								case ScaleJustification.Overlay:
									for (int j = 0; j < indicatorRows.Count; j++)	tempDataIndOverlay.Add(indicatorRows[j]);
									break;
							}							
						}

						for (int i = 0; i < tempDataIndTopLeft.Count; i++)
							tempDataDataIndRight.Add(tempDataIndTopLeft[i]);

						for (int i = 0; i < tempDataIndTopRight.Count; i++)
							tempDataDataIndRight.Add(tempDataIndTopRight[i]);

						for (int i = 0; i < tempDataIndOverlay.Count; i++)
							tempDataDataIndRight.Add(tempDataIndOverlay[i]);

						break;
					
					case ScaleJustification.Left:
						for (int i = 0; i < indicatorSet.Count; i++)
							tempDataIndTop.Add(indicatorSet[i]);

						for (int i = 0; i < dataSeriesSet.Count; i++)
						{
							IndicatorBase ind	= (IndicatorBase)dataSeriesSet[i];
							indicatorRows		= (ArrayList)ind2RowHash[ind];

							// Here the scratch lists are reset for each indicator. The series'
							// indicators therefore keep their list order instead of being grouped
							// Left, Right, Overlay.
							tempDataIndTopLeft	= new ArrayList();
							tempDataIndTopRight	= new ArrayList();
							tempDataIndOverlay	= new ArrayList();

							switch (ind.ScaleJustification)
							{
								case ScaleJustification.Right:
									for (int j = 0; j < indicatorRows.Count; j++)	tempDataIndTopRight.Add(indicatorRows[j]);
									break;

								case ScaleJustification.Left:
									for (int j = 0; j < indicatorRows.Count; j++)	tempDataIndTopLeft.Add(indicatorRows[j]);
									break;

								case ScaleJustification.Overlay:
									for (int j = 0; j < indicatorRows.Count; j++)	tempDataIndOverlay.Add(indicatorRows[j]);
									break;
							}

							for (int j = 0; j < tempDataIndTopLeft.Count; j++)
								tempDataIndTop.Add(tempDataIndTopLeft[j]);

							for (int j = 0; j < tempDataIndTopRight.Count; j++)
								tempDataIndTop.Add(tempDataIndTopRight[j]);

							for (int j = 0; j < tempDataIndOverlay.Count; j++)
								tempDataIndTop.Add(tempDataIndOverlay[j]);
						}
						break;

					case ScaleJustification.Overlay:
						// Overlay series rows come first in the bottom block, followed by their
						// indicators grouped Left, Right, Overlay.
						for (int i = 0; i < indicatorSet.Count; i++)
							tempDataIndBottomRight.Add(indicatorSet[i]);

						tempDataIndTopLeft		= new ArrayList();
						tempDataIndTopRight		= new ArrayList();
						tempDataIndOverlay		= new ArrayList();

						for (int i = 0; i < dataSeriesSet.Count; i++)
						{
							IndicatorBase ind	= (IndicatorBase)dataSeriesSet[i];
							indicatorRows		= (ArrayList)ind2RowHash[ind];
							
							switch (ind.ScaleJustification)
							{
								case ScaleJustification.Right:
									for (int j = 0; j < indicatorRows.Count; j++)	tempDataIndTopRight.Add(indicatorRows[j]);
									break;

								case ScaleJustification.Left:
									for (int j = 0; j < indicatorRows.Count; j++)	tempDataIndTopLeft.Add(indicatorRows[j]);
									break;

								case ScaleJustification.Overlay:
									for (int j = 0; j < indicatorRows.Count; j++)	tempDataIndOverlay.Add(indicatorRows[j]);
									break;
							}
						}
						
						for (int i = 0; i < tempDataIndTopLeft.Count; i++)
							tempDataIndBottomRight.Add(tempDataIndTopLeft[i]);

						for (int i = 0; i < tempDataIndTopRight.Count; i++)
							tempDataIndBottomRight.Add(tempDataIndTopRight[i]);

						for (int i = 0; i < tempDataIndOverlay.Count; i++)
							tempDataIndBottomRight.Add(tempDataIndOverlay[i]);

						break;
				}
			}

			// Rows are moved block by block to consecutive positions from curRow. For example, on
			// an empty table with panel 0, the date row and header make curRow 2, so the first
			// moved row lands right after the header.
			for (int i = 0; i < tempDataIndTop.Count; i++)
				Globals.ChartDataBox.Grid.Rows.Move(Globals.ChartDataBox.Grid.Rows.GetRowWithListIndex((int)tempDataIndTop[i]), curRow++);

			for (int i = 0; i < tempDataDataIndRight.Count; i++)
				Globals.ChartDataBox.Grid.Rows.Move(Globals.ChartDataBox.Grid.Rows.GetRowWithListIndex((int)tempDataDataIndRight[i]), curRow++);

			for (int i = 0; i < tempDataIndBottomRight.Count; i++)
				Globals.ChartDataBox.Grid.Rows.Move(Globals.ChartDataBox.Grid.Rows.GetRowWithListIndex((int)tempDataIndBottomRight[i]), curRow++);

			// Painting resumes only after all moves. The height auto-size runs afterward so it
			// sees the final visible rows.
			Globals.ChartDataBox.Grid.EndUpdate();
			if (Globals.ChartDataBox.autoSize)
				Globals.ChartDataBox.HeightAutoSize();
		}
	}
}
