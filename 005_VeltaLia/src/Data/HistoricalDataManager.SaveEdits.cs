/*
 * Writes the edits made in the data grid back to the bar data files, restores a data file to its
 * state before one logged edit, checks cell edits against the open/high/low/close ordering, and
 * provides comparers for grid cells, tree nodes and restored tick rows. SaveEdits first records
 * added bars with CreateAddedBarsEdit and writes the edit log. It then rebuilds the data file from
 * the grid rows inside the DataServer.syncBarsBytesFiles lock and refreshes the "Edit Logs" branch
 * of the tree. RewriteOriginalData reads an existing file, applies the inverse of a single
 * BarsEdit and writes the file again under the same lock. UndoRecentChanges swaps
 * barsEditCollection back to the contents of the saved log file.
 */
#region Using declarations
using System;
using System.IO;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;
using System.Globalization;
using System.Xml.Serialization;
using System.Collections;
using System.Collections.Generic;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia; 
using VeltaLia.Gui;
using Globals = VeltaLia.Cbi.Globals;
using VeltaLia.Gui.Grid; 
using VeltaLia.Server;
using VeltaLia.Strategy;

using Infragistics.Win.UltraWinTree;
using Infragistics.Win.UltraWinGrid;
using Infragistics.Win;
using System.Xml;
#endregion

namespace VeltaLia.Data
{
	/// <summary>
	/// Enables the download / modification of historical data files
	/// </summary>
	public partial class HistoricalDataManager : System.Windows.Forms.Form, IWorkspacePersistance
	{
		/// <summary>
		/// Save the current state of the workspace prior to shutdown
		/// </summary>
		public void Save(XmlDocument document, XmlElement element)
		{
		}		

		public WorkspaceOptions WorkspaceOptions
		{
			get { return workspaceOptions; }
			set { workspaceOptions = value; }
		}

		/// <summary>
		/// Writes any changes made in the grid to live data files
		/// </summary>
		private void SaveEdits()
		{
			// If CreateAddedBarsEdit returns false, nothing is written: the edit log, the data
			// file, the save button and isModified all stay as they were.
			if (!this.CreateAddedBarsEdit())
				return;
			// The edit log is written before the data file. Its name comes from the current period
			// type, market data type and instrument, the same name UndoRecentChanges reads.
			barsEditCollection.Write(BarsEditCollection.GetFileName(currentPeriodType, currentMarketDataType, currentInstrument));
				
			// Globals.MinDate marks "not yet set". The first row visited sets minDate, and that
			// row is the last grid row, whether or not it is excluded. minDate then chooses both
			// the file to delete and the cache day to clear.
			DateTime minDate = Globals.MinDate;
			BarsBytes bars = new BarsBytes(new Period(currentPeriodType, 1, currentMarketDataType), currentInstrument, true);
			// Building the rows, deleting the old file and writing the new one all happen inside
			// this lock, so other code that takes the same lock never sees the file half rebuilt.
			lock (DataServer.syncBarsBytesFiles)
			{
				// Only Minute, Day and Tick add rows here. For any other period type no row is
				// added and minDate stays at Globals.MinDate.
				switch (currentPeriodType)
				{
					case PeriodType.Minute:
						// Rows are fed from the bottom of the grid to the top. A row whose Status
						// text is "Excluded" is left out of the file but can still set minDate.
						for (int i = grdEdit.Rows.Count - 1; i >= 0; i--)
						{
							if (grdEdit.Rows[i].Cells["Status"].Text != "Excluded")
								bars.ToBytes((double)grdEdit.Rows[i].Cells["Open"].Value, 
													(double)grdEdit.Rows[i].Cells["High"].Value, 
													(double)grdEdit.Rows[i].Cells["Low"].Value, 
													(double)grdEdit.Rows[i].Cells["Close"].Value, 
													(long)grdEdit.Rows[i].Cells["Volume"].Value, 
													(DateTime)grdEdit.Rows[i].Cells["Time"].Value);

							if (minDate == Globals.MinDate)
								minDate = (DateTime)grdEdit.Rows[i].Cells["Time"].Value;
						}
						break;

					// Day rows take their timestamp from the Date column, while Minute and Tick
					// rows use Time.
					case PeriodType.Day:
						for (int i = grdEdit.Rows.Count - 1; i >= 0; i--)
						{
							if (grdEdit.Rows[i].Cells["Status"].Text != "Excluded")
								bars.ToBytes((double)grdEdit.Rows[i].Cells["Open"].Value, 
													(double)grdEdit.Rows[i].Cells["High"].Value, 
													(double)grdEdit.Rows[i].Cells["Low"].Value, 
													(double)grdEdit.Rows[i].Cells["Close"].Value, 
													(long)grdEdit.Rows[i].Cells["Volume"].Value, 
													(DateTime)grdEdit.Rows[i].Cells["Date"].Value);

							if (minDate == Globals.MinDate)
								minDate = (DateTime)grdEdit.Rows[i].Cells["Date"].Value;
						}
						break;

					// A tick row has a single Price column, which is passed as open, high, low and
					// close alike.
					case PeriodType.Tick:
						for (int i = grdEdit.Rows.Count - 1; i >= 0; i--)
						{
							if (grdEdit.Rows[i].Cells["Status"].Text != "Excluded")
								bars.ToBytes((double)grdEdit.Rows[i].Cells["Price"].Value, 
													(double)grdEdit.Rows[i].Cells["Price"].Value, 
													(double)grdEdit.Rows[i].Cells["Price"].Value, 
													(double)grdEdit.Rows[i].Cells["Price"].Value, 
													(long)grdEdit.Rows[i].Cells["Volume"].Value, 
													(DateTime)grdEdit.Rows[i].Cells["Time"].Value);

							if (minDate == Globals.MinDate)
								minDate = (DateTime)grdEdit.Rows[i].Cells["Time"].Value;
						}
						break;
				}
					
				// The existing file for minDate is deleted so that Write creates it fresh from
				// only the collected rows.
				if (File.Exists(bars.GetFileName(minDate)))
					File.Delete(bars.GetFileName(minDate));

				// The cached bars for minDate's day are dropped so that later reads load the
				// rewritten file instead of stale data.
				Bars.ClearCache(currentInstrument, new Period(currentPeriodType, 1, currentMarketDataType), minDate.Date);
				bars.Write();
				bars.Close();
			}	

			// Reset the modified state
			btnSaveEdits.Enabled = false;
			isModified = false;

			// The tree's active node must not be null. Its root node is taken as the instrument
			// node that owns the edit log branch.
			UltraTreeNode instrumentNode = dataSeriesTree.ActiveNode.RootNode;
			instrumentNode.Nodes.Override.Sort = SortType.Descending;

			// Reset the edit node
			UltraTreeNode editLog;
			// The edit log node is keyed by the instrument key plus "|Edit". It is reused if it
			// already exists and created with the text "Edit Logs" otherwise.
			if (instrumentNode.Nodes.IndexOf(instrumentNode.Key + "|Edit") >= 0)
				editLog = instrumentNode.Nodes[instrumentNode.Key + "|Edit"];
			else
				editLog = instrumentNode.Nodes.Add(instrumentNode.Key + "|Edit", "Edit Logs");

			// Move the edit node to the bottom
			editLog.Reposition(instrumentNode.Nodes, instrumentNode.Nodes.Count - 1);

			UltraTreeNode periodNode;
			// Each period type has one child under the edit log, keyed by the log key plus "|"
			// plus the period type name. A new child is inserted at index 0.
			if (editLog.Nodes.IndexOf(editLog.Key + "|" + currentPeriodType) >= 0)
				periodNode = editLog.Nodes[editLog.Key + "|" + currentPeriodType];
			else
				periodNode = editLog.Nodes.Insert(0, editLog.Key + "|" + currentPeriodType, currentPeriodType.ToString());

			periodNode.Override.NodeAppearance.Image = 0;

			// Day and Tick nodes are repositioned here. Minute and other period nodes stay where
			// they were found or inserted.
			switch (currentPeriodType)
			{
				case PeriodType.Day:
					periodNode.Reposition(periodNode, NodePosition.Next);
					break;

				case PeriodType.Tick:
					periodNode.Reposition(periodNode, NodePosition.Previous);
					break;
			}
		}

		/// <summary>
		/// Discards unsaved changes by reloading the saved edit log
		/// </summary>
		private void UndoRecentChanges()
		{
			// The log file is loaded into a temporary collection before the live one is cleared.
			// If reading it throws, barsEditCollection is left unchanged. When there is no log
			// file, every unsaved edit is simply dropped.
			if (File.Exists(BarsEditCollection.GetFileName(currentPeriodType, currentMarketDataType, currentInstrument)))
			{
				BarsEditCollection barsEditCollectionTemp = new BarsEditCollection(BarsEditCollection.GetFileName(currentPeriodType, currentMarketDataType, currentInstrument));

				barsEditCollection.Clear();

				foreach (BarsEdit copyBarsEdit in barsEditCollectionTemp)
					barsEditCollection.Add(copyBarsEdit);
			}
			else
				barsEditCollection.Clear();
		}

		/// <summary>
		/// Revert the original bars data file back to original state.
		/// </summary>
		private static bool RewriteOriginalData(Instrument instrument, MarketDataType dataType, PeriodType periodType, BarsEdit originalData)
		{
			// Any failure is written to Trace and raised as an alert, and the method then returns
			// false. It returns true only after the file has been rewritten.
			try
			{
				string textDate = string.Empty;
			    // The stem of the file name depends on the period type. Minute files are per day
			    // (yyyyMMdd) and Day files are per year (yyyy). Tick files are named for the end
			    // of the hour, so a tick at 14:37 maps to the stem ending in "1500", and one at
			    // 23:10 rolls over to 0000 of the next day. Other period types leave the stem
			    // empty.
			    switch (periodType)
			    {
			        case PeriodType.Minute:
			            textDate = originalData.Time.ToString("yyyyMMdd");
			            break;
			        case PeriodType.Day:
			            textDate = originalData.Time.ToString("yyyy");
			            break;
			        case PeriodType.Tick:
			            textDate = originalData.Time.Date.AddHours(originalData.Time.Hour).AddHours(1.0).ToString("yyyyMMddHHmm");
			            break;
			    }

                // This Bars object is the target that FromBytes fills from the file. Its rows are
                // then read back and used to rebuild the file. The using block disposes it when
                // restoration ends.
                using (Bars bars = new Bars(instrument, new Period(periodType, 1, dataType), Globals.MinDate, Globals.MaxDate, false, false))
				{
					// The name is built from the data directory for the period and instrument, the
					// date stem and the market data type, with the ".ntd" extension.
					string fileName = String.Format(@"{0}\{1}.{2}.ntd", BarsBytes.GetDataDir(periodType, instrument), textDate, dataType);
					try
					{
						lock (DataServer.syncBarsBytesFiles)
						{
							// If the file does not exist, bars stays empty and only the restored
							// edit itself is written.
							if (File.Exists(fileName))
							{
								Bytes bytes = new Bytes(Globals.ReadAllBytes(fileName));
								new BarsBytes(new Period(periodType, 1, dataType), instrument, true).FromBytes(bytes, false, bars, Globals.MinDate, false);
							}
						}
					}
					catch (Exception e)
					{
						// A read failure returns false before any file is deleted or written.
						Trace.WriteLine("ERROR: Data.HistoricalDataManager.RewriteOriginalData: " + e);
						LogEventArgs.ProcessEventArgs(new LogEventArgs("Unable to read data file '" + fileName + "'", LogLevel.Alert));
						return false;
					}

					// Ticks can share a timestamp, so a tick is identified by its time together
					// with its price (the edit's Open field) instead of by a keyed list. A
					// matching row is replaced with the original values for an Update and dropped
					// for an Insert. Every other row is copied as it is.
					if (periodType == PeriodType.Tick)
					{
						// Data in original order of edits
						ArrayList originalBars = new ArrayList();
						for (int i = 0; i < bars.Count; i++)
						{
							if (originalData.Operation == Operation.Update && bars.GetTime(i) == originalData.Time && bars.GetClose(i) == originalData.Open)
							    originalBars.Add(new object[] { originalData.OriginalTime, new object[6] { originalData.OriginalClose, originalData.OriginalClose, originalData.OriginalClose, originalData.OriginalClose, originalData.OriginalVolume, originalData.OriginalTime } });
							else if (originalData.Operation != Operation.Insert || bars.GetTime(i) != originalData.Time || bars.GetClose(i) != originalData.Open)
							    originalBars.Add(new object[] { bars.GetTime(i), new object[6] { bars.GetClose(i), bars.GetClose(i), bars.GetClose(i), bars.GetClose(i), bars.GetVolume(i), bars.GetTime(i) } });
						}

						// A removed tick is not among the file's rows, so its original values are
						// appended here and the sort moves it to its place by time.
						if (originalData.Operation == Operation.Remove)
						    originalBars.Add(new object[] { originalData.OriginalTime, new object[6] { originalData.OriginalClose, originalData.OriginalClose, originalData.OriginalClose, originalData.OriginalClose, originalData.OriginalVolume, originalData.OriginalTime } });

						// Sort required to write secondary data files with the correct date
						originalBars.Sort(new RemovalSort());
						// The rows are written in sorted order. ArrayList.Sort is not stable, so
						// ticks that share a time may not keep their relative order.
						BarsBytes barsBytesCopy = new BarsBytes(new Period(periodType, 1, dataType), instrument, true);

					    lock (DataServer.syncBarsBytesFiles)
						{
							for (int i = 0; i < originalBars.Count; i++)
							    barsBytesCopy.ToBytes((double)((object[])((object[])originalBars[i])[1])[0], (double)((object[])((object[])originalBars[i])[1])[1], (double)((object[])((object[])originalBars[i])[1])[2], (double)((object[])((object[])originalBars[i])[1])[3], (long)((object[])((object[])originalBars[i])[1])[4], (DateTime)((object[])((object[])originalBars[i])[1])[5]);

							// The cache day and the file to replace are both chosen from the first
							// time written, that is, the earliest row after sorting.
							Bars.ClearCache(instrument, new Period(periodType, 1, dataType), barsBytesCopy.FirstTime.Date);
							if (File.Exists(barsBytesCopy.GetFileName(barsBytesCopy.FirstTime)))
								File.Delete(barsBytesCopy.GetFileName(barsBytesCopy.FirstTime));
	
							barsBytesCopy.Write();
							barsBytesCopy.Close();
						}
					}
					else
					{
						// For Minute and Day data, each timestamp holds one bar, so a SortedList
						// keyed by time both finds the edited bar and keeps the output in
						// ascending order.
						SortedList barsList = new SortedList();
						for (int i = 0; i < bars.Count; i++)
						    barsList.Add(bars.GetTime(i), new object[6] { bars.GetOpen(i), bars.GetHigh(i), bars.GetLow(i), bars.GetClose(i), bars.GetVolume(i), bars.GetTime(i) });

						BarsBytes barsBytesCopy = new BarsBytes(new Period(periodType, 1, dataType), instrument, true);
					    lock (DataServer.syncBarsBytesFiles)
					    {
					        switch (originalData.Operation)
					        {
					            case Operation.Insert:
					            {
					                // Undoing an Insert removes the bar at that time. If no bar
					                // has that time, Remove does nothing.
					                barsList.Remove(originalData.Time);
					                break;
					            }
					            case Operation.Update:
					            {
					                // Undoing an Update puts back the original OHLCV values. The
					                // indexer also adds the bar if it is missing.
					                barsList[originalData.Time] = new object[6] { originalData.OriginalOpen, originalData.OriginalHigh, originalData.OriginalLow, originalData.OriginalClose, originalData.OriginalVolume, originalData.Time };
					                break;
					            }
					            case Operation.Remove:
					            {
					                // Undoing a Remove adds the original bar back. If a bar
					                // already exists at that time, SortedList.Add throws, and the
					                // outer catch returns false.
					                barsList.Add(originalData.Time, new object[6] { originalData.OriginalOpen, originalData.OriginalHigh, originalData.OriginalLow, originalData.OriginalClose, originalData.OriginalVolume, originalData.Time });
					                break;
					            }
					        }

					        // Entries come out in ascending time order. Each value array holds
					        // open, high, low, close, volume and time in that order.
					        foreach (DictionaryEntry de in barsList)
					            barsBytesCopy.ToBytes((double)((object[])de.Value)[0], (double)((object[])de.Value)[1], (double)((object[])de.Value)[2], (double)((object[])de.Value)[3], (long)((object[])de.Value)[4], (DateTime)((object[])de.Value)[5]);

					        Bars.ClearCache(instrument, new Period(periodType, 1, dataType), barsBytesCopy.FirstTime.Date);
					        if (File.Exists(barsBytesCopy.GetFileName(barsBytesCopy.FirstTime)))
					            File.Delete(barsBytesCopy.GetFileName(barsBytesCopy.FirstTime));

					        barsBytesCopy.Write();
					        barsBytesCopy.Close();
					    }
					}
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine("ERROR: Data.HistoricalDataManager.RewriteOriginalData: " + e);
				LogEventArgs.ProcessEventArgs(new LogEventArgs("Error Restoring Original Data, Check TraceFile", LogLevel.Alert));
				return false;
			}
			return true;
		}

		/// <summary>
		/// Checks the proposed value against the other price cells of the same row, skipping cells
		/// that hold DBNull. Because the checks are chained with else-if, only the first broken
		/// rule is reported. For example, with Low 10 and High 12, a new Open of 9 fails the Low
		/// check. Each failure cancels edit mode, shows an error and sets e.Cancel, and the return
		/// value is e.Cancel. Open and Close are checked only against Low and High.
		/// </summary>
		private bool VerifyDataEdits(BeforeCellUpdateEventArgs e)
		{
			switch (e.Cell.Column.Key)
			{
				case "Open":
					if (!(e.Cell.Row.Cells["Low"].Value is DBNull) && (double)e.NewValue < (double)e.Cell.Row.Cells["Low"].Value)
					{
						this.grdEdit.PerformAction(UltraGridAction.CancelCellEditMode);
						MessageBox.Show("'Open' value can't be less than the 'Low' value.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
						e.Cancel = true;
					}
					else if (!(e.Cell.Row.Cells["High"].Value is DBNull) && (double)e.NewValue > (double)e.Cell.Row.Cells["High"].Value)
					{
						this.grdEdit.PerformAction(UltraGridAction.CancelCellEditMode);
						MessageBox.Show("'Open' value can't be greater than the 'High' value.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
						e.Cancel = true;
					}
					break;

				case "High":
					if (!(e.Cell.Row.Cells["Low"].Value is DBNull) && (double)e.NewValue < (double)e.Cell.Row.Cells["Low"].Value)
					{
						this.grdEdit.PerformAction(UltraGridAction.CancelCellEditMode);
						MessageBox.Show("'High' value can't be less than the 'Low' value.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
						e.Cancel = true;
					}
					else if (!(e.Cell.Row.Cells["Open"].Value is DBNull) && (double)e.NewValue < (double)e.Cell.Row.Cells["Open"].Value)
					{
						this.grdEdit.PerformAction(UltraGridAction.CancelCellEditMode);
						MessageBox.Show("'High' value can't be less than the 'Open' value.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
						e.Cancel = true;
					}
					else if (!(e.Cell.Row.Cells["Close"].Value is DBNull) && (double)e.NewValue < (double)e.Cell.Row.Cells["Close"].Value)
					{
						this.grdEdit.PerformAction(UltraGridAction.CancelCellEditMode);
						MessageBox.Show("'High' value can't be less than the 'Close' value.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
						e.Cancel = true;
					}
					break;

				case "Low":
					if (!(e.Cell.Row.Cells["High"].Value is DBNull) && (double)e.NewValue > (double)e.Cell.Row.Cells["High"].Value)
					{
						this.grdEdit.PerformAction(UltraGridAction.CancelCellEditMode);
						MessageBox.Show("'Low' value can't be greater than the 'High' value.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
						e.Cancel = true;
					}
					else if (!(e.Cell.Row.Cells["Open"].Value is DBNull) && (double)e.NewValue > (double)e.Cell.Row.Cells["Open"].Value)
					{
						this.grdEdit.PerformAction(UltraGridAction.CancelCellEditMode);
						MessageBox.Show("'Low' value can't be greater than the 'Open' value.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
						e.Cancel = true;
					}
					else if (!(e.Cell.Row.Cells["Close"].Value is DBNull) && (double)e.NewValue > (double)e.Cell.Row.Cells["Close"].Value)
					{
						this.grdEdit.PerformAction(UltraGridAction.CancelCellEditMode);
						MessageBox.Show("'Low' value can't be greater than the 'Close' value.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
						e.Cancel = true;
					}
					break;

				case "Close":
					if (!(e.Cell.Row.Cells["Low"].Value is DBNull) && (double)e.NewValue < (double)e.Cell.Row.Cells["Low"].Value)
					{
						this.grdEdit.PerformAction(UltraGridAction.CancelCellEditMode);
						MessageBox.Show("'Close' value can't be less than the 'Low' value.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
						e.Cancel = true;
					}
					else if (!(e.Cell.Row.Cells["High"].Value is DBNull) && (double)e.NewValue > (double)e.Cell.Row.Cells["High"].Value)
					{
						this.grdEdit.PerformAction(UltraGridAction.CancelCellEditMode);
						MessageBox.Show("'Close' value can't be greater than the 'High' value.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
						e.Cancel = true;
					}
					break;

				case "Volume":
					// A zero volume is rejected for every instrument type except Index. NewValue
					// must hold a long here, or the cast throws.
					if (currentInstrument.MasterInstrument.InstrumentType != InstrumentType.Index && (long)e.NewValue == 0)
					{
						this.grdEdit.PerformAction(UltraGridAction.CancelCellEditMode);
						MessageBox.Show("Volume can't be equal to 0.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
						e.Cancel = true;
					}
					break;
			}
			return e.Cancel;
		}

		/// <summary>
		/// Orders grid cells by the Type cell of their rows. "Last" comes first and "Ask" comes
		/// last. Two cells of the same type are ordered by their Date cell. Two different types
		/// other than these two compare as equal.
		/// </summary>
		private class EditGridSort : System.Collections.IComparer
		{
			public EditGridSort() 
			{
			}

			public int Compare(Object x, Object y)
			{
				UltraGridCell ugcX = (UltraGridCell)x;
				UltraGridCell ugcY = (UltraGridCell)y;
				string entryX = ugcX.Row.Cells["Type"].Value.ToString();
				string entryY = ugcY.Row.Cells["Type"].Value.ToString();
				if (entryX == entryY)
					return ((DateTime)ugcX.Row.Cells["Date"].Value).CompareTo((DateTime)ugcY.Row.Cells["Date"].Value);
				if (entryX == "Ask")
					return 1;
				if (entryY == "Ask")
					return -1;
				if (entryX == "Last")
					return -1;
				if (entryY == "Last")
					return 1;
				return 0;
			}
		}

		/// <summary>
		/// A plain holder describing one bars request. The constructor does not set Session, so it
		/// stays null until assigned.
		/// </summary>
		public class BarsRequested
		{
			public DateTime From;
			public Instrument Instrument;
			public Period Period;
			public Session Session;
			public DateTime To;

			public BarsRequested(Instrument instrument, Period period, DateTime from, DateTime to)
			{
				this.Instrument = instrument;
				this.Period = period;
				this.From = from;
				this.To = to;
			}
		}

		public partial class RequestBarsFromProvider
		{
			internal bool abort;
			private Form parentForm;

			/// <summary>
			/// Checks if any running chart strategy uses the instrument and base period of any requested bars
			/// </summary>
			public bool AreStrategiesRunning(ArrayList barsRequested)
			{
			    // Returns true as soon as a running strategy is found that has a chart control,
			    // has IsNinjaScript set, has the same instrument FullName as a request, and has
			    // the same period Id, with only Day, Minute and Tick matching. An empty list
			    // returns false.
			    foreach (BarsRequested _barsRequested in barsRequested)
			        foreach (Connection connection in Globals.Connections)
			            foreach (Account account in connection.Accounts)
			                foreach (StrategyBase stratBase in account.Strategies)
			                    if (stratBase.IsNinjaScript && (stratBase.chartControl != null) && stratBase.Running
			                        && stratBase.Instrument.FullName == _barsRequested.Instrument.FullName
			                        && ((stratBase.BarsPeriod.Id == PeriodType.Day
			                             && _barsRequested.Period.Id == PeriodType.Day) || (stratBase.BarsPeriod.Id == PeriodType.Minute
			                                                                                && _barsRequested.Period.Id == PeriodType.Minute) || (stratBase.BarsPeriod.Id == PeriodType.Tick
			                                                                                                                                      && _barsRequested.Period.Id == PeriodType.Tick)))
			                        return true;

			    return false;
			}
		}

		/// <summary>
		/// Orders instrument tree nodes by the instrument named in their key. That is key segment 1
		/// for the tree named "downloadTree" and segment 0 for any other tree.
		/// </summary>
		private class InstrumentNodeSorting : System.Collections.IComparer
		{
			private readonly string tree        = string.Empty;
            /// <summary>
            /// Caches instrument lookups by key for the lifetime of this comparer. A null result is
            /// cached as well, so a key that does not resolve is looked up only once.
            /// </summary>
            private readonly SortedList retrievedInstruments = new SortedList();

			public InstrumentNodeSorting(string treeName)
			{
				this.tree = treeName;
			}

			public int Compare(Object x, Object y)
			{
			    string nodeKeyX;
			    string nodeKeyY;

				if (tree == "downloadTree")
				{
					nodeKeyX = ((UltraTreeNode)x).Key.Split('|')[1];
					nodeKeyY = ((UltraTreeNode)y).Key.Split('|')[1];
				}
				else
				{
					nodeKeyX = ((UltraTreeNode)x).Key.Split('|')[0];
					nodeKeyY = ((UltraTreeNode)y).Key.Split('|')[0];
				}

			    Instrument nodeInstrumentX;
			    if (retrievedInstruments.Contains(nodeKeyX))
                    nodeInstrumentX = (Instrument) retrievedInstruments[nodeKeyX];
                else
			    {
			        nodeInstrumentX = ExternalAdapter.GetInstrument(nodeKeyX);
			        retrievedInstruments.Add(nodeKeyX, nodeInstrumentX);
			    }

                Instrument nodeInstrumentY;
                if (retrievedInstruments.Contains(nodeKeyY))
                    nodeInstrumentY = (Instrument)retrievedInstruments[nodeKeyY];
                else
                {
                    nodeInstrumentY = ExternalAdapter.GetInstrument(nodeKeyY);
                    retrievedInstruments.Add(nodeKeyY, nodeInstrumentY);
                }

				if (nodeInstrumentX != null && nodeInstrumentY != null)
				{
				    // Two futures with the same master name are ordered by expiry with the latest
				    // first, since Y is compared to X. Futures with different masters are ordered
				    // by master name.
				    if (nodeInstrumentX.MasterInstrument.InstrumentType == InstrumentType.Future
				        && nodeInstrumentY.MasterInstrument.InstrumentType == InstrumentType.Future)
				    {
				        if (nodeInstrumentX.MasterInstrument.Name != nodeInstrumentY.MasterInstrument.Name)
				            return nodeInstrumentX.MasterInstrument.Name.CompareTo(nodeInstrumentY.MasterInstrument.Name);
				        else 
				            return nodeInstrumentY.Expiry.CompareTo(nodeInstrumentX.Expiry);
				    }

				    // Instruments that are not both futures are ordered by their key text.
				    return nodeKeyX.CompareTo(nodeKeyY);
				}
				else
					return String.Compare(x.ToString(), y.ToString());
			}
		}

		/// <summary>
		/// Orders edit log nodes by the date in key segment 3. That segment is parsed as "yyyy"
		/// when the type is Day and as "MMyyyy" otherwise.
		/// </summary>
		private class EditNodeSorting : System.Collections.IComparer
		{
			private string type = string.Empty;
			
			public EditNodeSorting(string dataType)
			{
				this.type = dataType;
			}
			
			public int Compare(Object x, Object y)
            {
			    int nodeCompare;
                try
				{
					if (this.type == PeriodType.Day.ToString())
					{
					    string nodeKeyX = ((UltraTreeNode)x).Key.Split('|')[3];
						string nodeKeyY = ((UltraTreeNode)y).Key.Split('|')[3];

                        nodeCompare = DateTime.ParseExact(nodeKeyX, "yyyy", CultureInfo.InvariantCulture).CompareTo(DateTime.ParseExact(nodeKeyY, "yyyy", CultureInfo.InvariantCulture));
					}
					else
					{
						string nodeKeyX = ((UltraTreeNode)x).Key.Split('|')[3];
						string nodeKeyY = ((UltraTreeNode)y).Key.Split('|')[3];

                        nodeCompare = DateTime.ParseExact(nodeKeyX, "MMyyyy", CultureInfo.InvariantCulture).CompareTo(DateTime.ParseExact(nodeKeyY, "MMyyyy", CultureInfo.InvariantCulture));
					}
				}
				catch(Exception e)
				{
					// A key that has fewer than four segments or fails to parse is logged, and the
					// two nodes are treated as equal.
					Trace.WriteLine("ERROR: Data.HistoricalDataManager.EditNodeSorting: " + e);
					nodeCompare = 0;
				}
                return nodeCompare;
			}
		}

		/// <summary>
		/// Compares the restored tick rows built in RewriteOriginalData. Each row is an object
		/// array whose element 0 is its DateTime, and rows are ordered by that time ascending.
		/// </summary>
		private class RemovalSort : System.Collections.IComparer
		{
			public int Compare(Object x, Object y)
            {
			    DateTime date1 = (DateTime) ((object[]) x)[0];
                DateTime date2 = (DateTime) ((object[]) y)[0];
                
                return date1.CompareTo(date2);
			}
		}
	}
}
