   /*
    * Turns edits typed into the grdEdit grid into BarsEdit records and fills the dataSeriesTree
    * with data files on demand. OnBeforeCellUpdate checks the new value, then either creates a
    * BarsEdit in barsEditCollection for an unedited row or updates the one RetrieveBarsEdit finds.
    * For tick series, rows with the same time and price are linked: each gets its own copy of the
    * edit, and the change is logged in tickChangesAfterUpdate. OnBeforeExpand builds tree levels
    * from *.ntd files under Core.DbDir, keying each node as its parent's key plus "|" and one
    * segment. Both handlers suppress grid or tree events while they run.
    */
   #region Using declarations
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using VeltaLia.Cbi;
using VeltaLia.Gui;
using VeltaLia.Gui.Chart;
using VeltaLia.Gui.Grid;

using Infragistics.Win.UltraWinGrid;
using Infragistics.Win.UltraWinTree;
using Infragistics.Win.UltraWinDataSource;
#endregion

namespace VeltaLia.Data
{
	/// <summary>
	/// Popup form utilized for editing, importing, and exporting historical data.
	/// </summary>
	public partial class HistoricalDataManager : System.Windows.Forms.Form, IWorkspacePersistance
	{
		#region Event Handlers

		/// <summary>
		/// Handles BeforeCellUpdate event of the UltraGrid control and enables user input validation, inserts/edits new BarsEdit's, and highlights changed values.
		/// </summary>
		private void OnBeforeCellUpdate(object sender, BeforeCellUpdateEventArgs e)
		{
			// Assigning Date/Time cell values below would raise this event again, so the handler
			// is detached until the reattach that comes before each return.
			grdEdit.BeforeCellUpdate -= new BeforeCellUpdateEventHandler(OnBeforeCellUpdate);		// Temporarily deactivate event handler to prevent performing duplicate updates
			
			// An empty Status means no BarsEdit exists for this row yet, so one is built from the
			// row's current cells. Otherwise the existing edit is looked up and changed in place.
			if (e.Cell.Row.Cells["Status"].Text == string.Empty)		// New edit
			{
				// VerifyDataEdits returning true means the value was rejected, and nothing is
				// recorded for this change.
				if (VerifyDataEdits(e))			// User has not entered valid data, force to change value to blank
				{
					grdEdit.BeforeCellUpdate += new BeforeCellUpdateEventHandler(OnBeforeCellUpdate);		// Reactivate event handler before exiting

					return;
				}

				UltraGridRow updatedRow			= e.Cell.Row;
				BarsEdit barsEdit				= new BarsEdit();
				DateTime rowDate				= (DateTime) updatedRow.Cells["Date"].Value;
				// Day rows have no usable Time cell, so rowTime is only read from the grid for
				// intraday series.
				DateTime rowTime				= currentPeriodType == PeriodType.Day ? DateTime.MinValue : (DateTime) updatedRow.Cells["Time"].Value;
							
				barsEdit.Operation	 = Operation.Update;
				// For intraday rows the date part comes from the Date cell and the clock part from
				// the Time cell. A Date cell of day D and a Time cell of 14:30:05 give D at
				// 14:30:05.
				barsEdit.Time		 = currentPeriodType == PeriodType.Day ? (DateTime) updatedRow.Cells["Date"].Value : new DateTime(rowDate.Year, rowDate.Month, rowDate.Day, rowTime.Hour, rowTime.Minute, rowTime.Second);
				// OriginalTime keeps the whole Time cell value as it stands, while Time is rebuilt
				// from both cells.
				barsEdit.OriginalTime= currentPeriodType == PeriodType.Day ? (DateTime) updatedRow.Cells["Date"].Value : (DateTime) updatedRow.Cells["Time"].Value;

				// Tick rows have a single Price column, held in Open. If a different column was
				// edited, Open keeps the row's current price.
				if (currentPeriodType != PeriodType.Day && currentPeriodType != PeriodType.Minute)	// Only set open value for tick edits, for other edits set open along with related OHLC
				{
					// The new price is rounded to the instrument's tick size before it is stored.
					barsEdit.Open			= ((Infragistics.Shared.KeyedSubObjectBase)e.Cell.Column).Key == "Price" ? currentInstrument.MasterInstrument.Round2TickSize((double)e.NewValue) : (double) updatedRow.Cells["Price"].Value;
					barsEdit.OriginalOpen	= (double) updatedRow.Cells["Price"].Value;
				}
				else
				{
					// Only the edited field gets a new value. All four original prices are kept,
					// so the edit carries the full bar as it was before the change.
					switch (((Infragistics.Shared.KeyedSubObjectBase)e.Cell.Column).Key)
					{
						case "Open":	barsEdit.Open	= currentInstrument.MasterInstrument.Round2TickSize((double) e.NewValue);	break;
						case "High":	barsEdit.High	= currentInstrument.MasterInstrument.Round2TickSize((double) e.NewValue);	break;
						case "Low":		barsEdit.Low	= currentInstrument.MasterInstrument.Round2TickSize((double) e.NewValue);	break;
						case "Close":	barsEdit.Close	= currentInstrument.MasterInstrument.Round2TickSize((double) e.NewValue);	break;
					}
							
					barsEdit.OriginalOpen	= (double) updatedRow.Cells["Open"].Value;
					barsEdit.OriginalHigh	= (double) updatedRow.Cells["High"].Value;
					barsEdit.OriginalLow	= (double) updatedRow.Cells["Low"].Value;
					barsEdit.OriginalClose	= (double) updatedRow.Cells["Close"].Value;
				}
						
				// If a column other than Volume was edited, long.MinValue is stored here instead
				// of a volume.
				barsEdit.Volume			= ((Infragistics.Shared.KeyedSubObjectBase)e.Cell.Column).Key == "Volume" ? (long) e.NewValue : long.MinValue;
				barsEdit.OriginalVolume	= (long) updatedRow.Cells["Volume"].Value;
				
				// The edit is stored before linked tick rows are searched, so the copies below are
				// made from a complete record.
				barsEditCollection.Add(barsEdit);
				
				// Highlight other bars that need updating as well, if tick series also highlight corresponding open edits
				if (currentPeriodType == PeriodType.Tick)
				{
					// Looks for other tick rows whose Time equals the rebuilt edit time and whose
					// Price equals the original price, meaning the same tick shown on another row.
					foreach (UltraGridRow row in grdEdit.Rows)
					{
						if (row != updatedRow && (DateTime) row.Cells["Time"].Value == barsEdit.Time && (double) row.Cells["Price"].Value == barsEdit.OriginalOpen)
						{
							// Each linked row gets its own BarsEdit, rebuilt from the string form
							// of the first one. Only its OriginalVolume is then replaced with that
							// row's own volume.
							BarsEdit newBarsEdit = new BarsEdit(barsEdit.ToString());
							switch (((Infragistics.Shared.KeyedSubObjectBase)e.Cell.Column).Key)
							{
								// e.Cell.Value still holds the pre-edit value here, because the
								// grid has not yet committed NewValue.
								case "Time":	row.Cells["Time"].ToolTipText	= "Original Value: " + e.Cell.Value;	break;
								case "Price":	row.Cells["Price"].ToolTipText	= "Original Value: " + e.Cell.Value;	break;
							}
									
							newBarsEdit.OriginalVolume		= (long) row.Cells["Volume"].Value;
							row.Cells["Volume"].ToolTipText	= "Original Value: " + newBarsEdit.OriginalVolume;
							
							// Save value into collection
							tickChangesAfterUpdate.Add(new object[]{row.ListIndex, ((Infragistics.Shared.KeyedSubObjectBase)e.Cell.Column).Key, e.NewValue});
							
							// The copy sits in barsEditCollection next to the original. The lookup
							// for existing edits later finds it by matching OriginalTime and
							// OriginalOpen.
							barsEditCollection.Add(newBarsEdit);
						}
					}
				}

				// This tooltip keeps the value from before the first edit. Later edits go through
				// the else branch and leave it unchanged.
				e.Cell.ToolTipText	= "Original Value: " + e.Cell.Value;
				// Either branch that records a change marks the form as modified and enables
				// saving.
				btnSaveEdits.Enabled= isModified= true;
			}
			else	// Edit existing BarsEdit and status update to modified
			{
				// Check to see if operation is time comparison
				if ((((Infragistics.Shared.KeyedSubObjectBase)e.Cell.Column).Key == "Date" || ((Infragistics.Shared.KeyedSubObjectBase)e.Cell.Column).Key == "Time") && currentPeriodType != PeriodType.Tick)	// User updated Date or Time, check that the new value does not already exist
				{
					// Every row is checked, including the one being edited, against the same
					// column as the edited cell. A value that is already in the series cancels the
					// update.
					for (int i = 0; i < grdEdit.Rows.Count; i++)
					{
						if ((DateTime) e.NewValue == (DateTime) grdEdit.Rows[i].Cells[((Infragistics.Shared.KeyedSubObjectBase)e.Cell.Column).Key].Value)
						{
							MessageBox.Show("Date/Time already exists in this series.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

							// Leaving edit mode and setting Cancel makes the grid discard
							// NewValue, so the cell keeps its old value.
							grdEdit.PerformAction(UltraGridAction.ExitEditMode);
							e.Cancel = true;
							grdEdit.BeforeCellUpdate += new BeforeCellUpdateEventHandler(OnBeforeCellUpdate);		// Reactivate event handler before exiting

							return;
						}
					}
				}
				else if (currentPeriodType == PeriodType.Tick && (((Infragistics.Shared.KeyedSubObjectBase)e.Cell.Column).Key == "Date" || ((Infragistics.Shared.KeyedSubObjectBase)e.Cell.Column).Key == "Time"))	// Different check for ticks, verify the new value stays within the same hour
				{
					// A tick's new time must stay within the hour of its current value. For a
					// current time of 14:37:12, values from 14:00:00 to 14:59:59 pass and 15:00:00
					// is rejected.
					DateTime currentTime = (DateTime) e.Cell.Value;
					if ((DateTime) e.NewValue > new DateTime(currentTime.Year, currentTime.Month, currentTime.Day, currentTime.Hour, 59, 59) || (DateTime) e.NewValue < new DateTime(currentTime.Year, currentTime.Month, currentTime.Day, currentTime.Hour, 0, 0))
					{
						MessageBox.Show("Value outside of range.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

						grdEdit.PerformAction(UltraGridAction.ExitEditMode);
						e.Cancel = true;
						grdEdit.BeforeCellUpdate += new BeforeCellUpdateEventHandler(OnBeforeCellUpdate);		// Reactivate event handler before exiting

						return;
					}
				}

				// For existing edits, value checks run only after the date/time checks above have
				// passed.
				if (VerifyDataEdits(e))			// User has not entered valid data, force to change value to blank
				{
					grdEdit.BeforeCellUpdate += new BeforeCellUpdateEventHandler(OnBeforeCellUpdate);	// Reactivate event handler before exiting

					return;
				}

				// If no edit is found for the row, no BarsEdit changes, but the cell is still
				// highlighted below.
				BarsEdit barsEdit = RetrieveBarsEdit(e.Cell.Row, currentPeriodType);
				if (barsEdit != null)
				{
					// Need to update 2 bars if tick and the other is an edit that needs to be updated as well
					if (currentPeriodType == PeriodType.Tick)
					{
						foreach (UltraGridRow row in grdEdit.Rows)
						{
							// For existing edits, linked rows are matched against the edit's
							// current Open, not its original price. The edited row is taken to be
							// the grid's ActiveRow.
							if (row != grdEdit.ActiveRow && (DateTime) row.Cells["Time"].Value == barsEdit.Time && (double) row.Cells["Price"].Value == barsEdit.Open)
							{
								// Save modification into collection
								tickChangesAfterUpdate.Add(new object[]{row.ListIndex, ((Infragistics.Shared.KeyedSubObjectBase)e.Cell.Column).Key, e.NewValue});		
							}
						}
						
						// Collects the other edits that came from the same original tick, such as
						// copies made when the tick was first edited, so the same field change can
						// be applied to them.
						ArrayList alreadyUpdated = new ArrayList();
						foreach (BarsEdit loopBarsEdit in this.barsEditCollection)
						{
							if (loopBarsEdit.OriginalTime == barsEdit.OriginalTime && loopBarsEdit.OriginalOpen == barsEdit.OriginalOpen && loopBarsEdit != barsEdit)
							{
								if (!alreadyUpdated.Contains(loopBarsEdit))		// Possible to match twice - original match and new modification
									alreadyUpdated.Add(loopBarsEdit);
							}
						}
						
						switch (((Infragistics.Shared.KeyedSubObjectBase)e.Cell.Column).Key)
						{
							case "Date":
							case "Time":
								// For ticks, Date and Time are written as one DateTime, so both
								// cells always agree. Because the handler is detached, these
								// assignments do not re-enter it.
								e.Cell.Row.Cells["Date"].Value = e.Cell.Row.Cells["Time"].Value = (DateTime) e.NewValue;
								
								barsEdit.Time = (DateTime) e.NewValue;
								break;
							// Price and Open map to the same field, because tick rows store their
							// price as Open.
							case "Price":	case "Open":
								barsEdit.Open = (double) e.NewValue;
								break;
							case "High":
								barsEdit.High = (double) e.NewValue;
								break;
							case "Low":
								barsEdit.Low = (double) e.NewValue;
								break;
							case "Close":
								barsEdit.Close = (double) e.NewValue;
								break;
							case "Volume":
								barsEdit.Volume = (long) e.NewValue;
								break;
						}
						
						// Only the edited field is copied to the linked edits. Their other fields
						// and original values stay as they were.
						for (int i = 0; i < alreadyUpdated.Count; i++)
						{
							switch (((Infragistics.Shared.KeyedSubObjectBase)e.Cell.Column).Key)
							{
								case "Date":
								case "Time":
									((BarsEdit) alreadyUpdated[i]).Time = barsEdit.Time;
									break;
								case "Price":	case "Open":
									((BarsEdit) alreadyUpdated[i]).Open = barsEdit.Open;
									break;
								case "High":
									((BarsEdit) alreadyUpdated[i]).High = barsEdit.High;
									break;
								case "Low":
									((BarsEdit) alreadyUpdated[i]).Low = barsEdit.Low;
									break;
								case "Close":
									((BarsEdit) alreadyUpdated[i]).Close = barsEdit.Close;
									break;
								case "Volume":
									((BarsEdit) alreadyUpdated[i]).Volume = barsEdit.Volume;
									break;
							}
						}
					}
					else	// All other period types
					{
						// Day and minute bars have no linked rows, so only this row's edit
						// changes.
						switch (((Infragistics.Shared.KeyedSubObjectBase)e.Cell.Column).Key)
						{
							case "Date":
							case "Time":
								e.Cell.Row.Cells["Date"].Value = e.Cell.Row.Cells["Time"].Value = (DateTime) e.NewValue;
								
								barsEdit.Time = (DateTime) e.NewValue;
								break;
							case "Price":	case "Open":
								barsEdit.Open = (double) e.NewValue;
								break;
							case "High":
								barsEdit.High = (double) e.NewValue;
								break;
							case "Low":
								barsEdit.Low = (double) e.NewValue;
								break;
							case "Close":
								barsEdit.Close = (double) e.NewValue;
								break;
							case "Volume":
								barsEdit.Volume = (long) e.NewValue;
								break;
						}
					}
					
					// Reached only when an existing edit was found and changed.
					btnSaveEdits.Enabled = isModified = true;
				}
			}

			// Highlight modified field value unless the row was added
			if (e.Cell.Row.Cells["Status"].Text != "Added")
			{
				// The Status cell and the edited cell turn yellow so changed rows stand out. Rows
				// with status Added are left unhighlighted.
				e.Cell.Row.Cells["Status"].Appearance.BackColor	= Color.Yellow;
				e.Cell.Appearance.BackColor						= Color.Yellow;
			}

			// Reattached last, so the cell writes made above cannot trigger this handler.
			grdEdit.BeforeCellUpdate += new BeforeCellUpdateEventHandler(OnBeforeCellUpdate);		// Reactivate event handler before exiting
		}

		/// <summary>
		/// Handles the BeforeCollapse event of the UltraTree control and sets the ActiveNode to the TreeNode that triggered the event
		/// </summary>
		private void OnBeforeCollapse(object sender, CancelableNodeEventArgs e)
		{
			// The same handler serves both trees. The sender's Name decides which tree's
			// ActiveNode follows the collapsing node.
			if (((Infragistics.Win.UltraWinTree.UltraTree) sender).Name == "exportTree")	// Catch invoked from export tree
				exportTree.ActiveNode = e.TreeNode;
			else if (((Infragistics.Win.UltraWinTree.UltraTree) sender).Name == "dataSeriesTree")	// Catch invoked from edit tree
				dataSeriesTree.ActiveNode = e.TreeNode;
			// The collapsing node is selected whichever tree raised the event.
			e.TreeNode.Selected = true;
		}

		/// <summary>
		/// Loads the child nodes of a data series tree node on demand from the data directories.
		/// </summary>
		private void OnBeforeExpand(object sender, CancelableNodeEventArgs e)
		{
			// Disable all events to avoid Stack Overflow		
			dataSeriesTree.EventManager.AllEventsEnabled = false;
			
			// The finally block turns tree events back on, including after the early returns
			// inside this block.
			try
			{
				e.TreeNode.Selected = true;
				// The node becomes active before any loading, so it stays current even when its
				// children are already loaded.
				dataSeriesTree.ActiveNode = e.TreeNode;		// Assign once, before loading
				
				// Children are loaded only once. A node that already has children is left as it
				// is.
				if (e.TreeNode.Nodes.Count > 0)		// Catch previously loaded tree nodes
					return;
						
				// The cursor and scroll position are saved here so they can be restored after
				// loading.
				Cursor previousCursor		= Cursor.Current;
				Cursor.Current				= Cursors.WaitCursor;
				UltraTreeNode previousNode	= dataSeriesTree.TopNode;
				// Once loaded, the node stops showing an expansion indicator.
				e.TreeNode.Override.ShowExpansionIndicator = ShowExpansionIndicator.Never;
							
				// Node keys are segments joined by "|". At levels 1 and 2, sPath[1] is the segment
				// used to filter file names.
				string[] sPath	= e.TreeNode.Key.Split('|');
				if (e.TreeNode.Level == 0)
				{
					// Load up directory structure
					UltraTreeNode masterInstrumentNode = e.TreeNode.RootNode;				
					// Each period type has its own directory for the instrument, named after the
					// period in lower case. Directories that don't exist are skipped.
					foreach (string periodType in new string[]{"Day", "Minute", "Tick"})
					{
						// Each period type keeps its own directory per instrument, under the data
						// folder, the period lower-cased. Missing directories are skipped.
						DirectoryInfo instrumentDir = new DirectoryInfo(Core.DbDir + periodType.ToLower() + @"\" + masterInstrumentNode.Key);
						if (instrumentDir.Exists)
						{									
							FileInfo[] fiArray = instrumentDir.GetFiles("*.ntd");
							foreach (FileInfo fi in fiArray)
							{
								string[] file = fi.Name.Split('.');
								try
								{
									// File names must split into exactly three dot-separated
									// parts. Any other file is logged and skipped.
									if (file.Length != 3)
									{
										LogEventArgs.ProcessEventArgs(new LogEventArgs("Data.HistoricalDataManager.LoadInstruments: Corrupt data file encountered: " + fi.FullName, LogLevel.Error));
										continue;
									}
															
									// Files from all three period directories with the same middle
									// name part share one child node, keyed "instrument|part",
									// which is reused if it already exists.
									UltraTreeNode parentNode = masterInstrumentNode.Nodes.IndexOf(masterInstrumentNode.Key + "|" + file[1]) >= 0 ? masterInstrumentNode.Nodes[masterInstrumentNode.Key + "|" + file[1]] : masterInstrumentNode.Nodes.Add(masterInstrumentNode.Key + "|" + file[1], file[1]);
									parentNode.Override.NodeAppearance.Image	= 0;
									parentNode.Override.ShowExpansionIndicator	= ShowExpansionIndicator.Never;
									parentNode.Nodes.Override.NodeAppearance.Image = 0;
									parentNode.Nodes.Override.Sort	= SortType.Ascending;
								}
								catch (Exception ex)
								{
									LogEventArgs.ProcessEventArgs(new LogEventArgs("Data.HistoricalDataManager.LoadInstruments: Error creating File Structure node: " + ex.Message, LogLevel.Error));
									continue;
								}
							}
						}
					}
					// Sort/rearrange nodes
					masterInstrumentNode.Nodes.Override.Sort = SortType.None;
					// After building the child nodes, sorting is turned off for the root and for
					// this node's children.
					dataSeriesTree.Nodes.Override.Sort = SortType.None;
					// Load saved edits
					LoadEdits(masterInstrumentNode.Key);
				}
				else if (e.TreeNode.Level == 1)
				{
					UltraTreeNode masterInstrumentNode	= e.TreeNode.RootNode;
					UltraTreeNode instrumentPeriodNode	= e.TreeNode;
					
					foreach (string periodType in new string[]{"Day", "Minute", "Tick"})
					{
						DirectoryInfo instrumentDir = new DirectoryInfo(Core.DbDir + periodType.ToLower() + @"\" + masterInstrumentNode.Key);
						if (instrumentDir.Exists)
						{					
							// This filter matches any file whose name contains the segment as a
							// substring.
							FileInfo[] fiArray = instrumentDir.GetFiles("*" + sPath[1] + "*.ntd");
							foreach (FileInfo fi in fiArray)
							{
								string[] file = fi.Name.Split('.');
								try
								{
									if (file.Length != 3)
									{
										LogEventArgs.ProcessEventArgs(new LogEventArgs("Data.HistoricalDataManager.LoadInstruments: Corrupt data file encountered: " + fi.FullName, LogLevel.Error));
										continue;
									}
									
									// A period child is created the first time a directory has a
									// well-formed matching file. Each is inserted at position 0,
									// so the period added last ends up first.
									UltraTreeNode parentNode = instrumentPeriodNode.Nodes.IndexOf(instrumentPeriodNode.Key + "|" + periodType) >= 0 ? instrumentPeriodNode.Nodes[instrumentPeriodNode.Key + "|" + periodType] : instrumentPeriodNode.Nodes.Insert(0, instrumentPeriodNode.Key + "|" + periodType, periodType);
									parentNode.Override.NodeAppearance.Image = 0;
									parentNode.Nodes.Override.NodeAppearance.Image = 0;
									parentNode.Nodes.Override.Sort = SortType.Ascending;
									parentNode.Override.ShowExpansionIndicator = ShowExpansionIndicator.Never;
								}
								catch (Exception ex)
								{
									LogEventArgs.ProcessEventArgs(new LogEventArgs("Data.HistoricalDataManager.LoadInstruments: Error creating File Structure node: " + ex.Message, LogLevel.Error));
									continue;
								}
							}
						}
					}
					// Sort/rearrange nodes
					dataSeriesTree.Nodes.Override.Sort = SortType.None;
					// The root collection's sort is switched to None before it is set to
					// Descending.
					dataSeriesTree.Nodes.Override.Sort = SortType.Descending;
				}
				else if (e.TreeNode.Level == 2)
				{
					UltraTreeNode masterInstrumentNode			= e.TreeNode.RootNode;
					UltraTreeNode instrumentPeriodTypeNode		= e.TreeNode;
					// The period type is the third key segment, as created at level 1.
					string periodType							= instrumentPeriodTypeNode.Key.Split('|')[2];

					DirectoryInfo instrumentDir					= new DirectoryInfo(Core.DbDir + periodType.ToLower() + @"\" + masterInstrumentNode.Key);
					// With no directory, nothing is added. The finally block still turns tree
					// events back on.
					if (!instrumentDir.Exists)
						return;

					FileInfo[] fiArray = instrumentDir.GetFiles("*" + sPath[1] + "*.ntd");
					foreach (FileInfo fi in fiArray)
					{
						string[] file = fi.Name.Split('.');
						try
						{
							if (file.Length != 3)
							{
								LogEventArgs.ProcessEventArgs(new LogEventArgs("Data.HistoricalDataManager.LoadInstruments: Corrupt data file encountered: " + fi.FullName, LogLevel.Error));
								continue;
							}
							
							switch (periodType)
							{
								// Day files become direct children, keyed and labelled by the
								// first part of their name.
								case "Day":		instrumentPeriodTypeNode.Nodes.Insert(0, instrumentPeriodTypeNode.Key + "|" + file[0], file[0]);										
												instrumentPeriodTypeNode.Nodes.Override.SortComparer = new EditNodeSorting(periodType);
												break;
								case "Minute":
								case "Tick":	bool isMinute		= periodType == "Minute";
												// Minute files name a day as yyyyMMdd, and tick
												// files name an hour as yyyyMMddHH00.
												DateTime tDate		= isMinute ? DateTime.ParseExact(file[0], "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture) : DateTime.ParseExact(file[0], "yyyyMMddHH00", System.Globalization.CultureInfo.InvariantCulture);
												// Tick times are moved back one hour before
												// grouping. A tick file for hour 00 on the first day
												// of a month therefore lands in the previous month,
												// on its last day at 23:00.
												string monthPath	= instrumentPeriodTypeNode.Key + "|" + tDate.AddHours(isMinute ? 0 : -1).ToString("MMyyyy");
												UltraTreeNode monthNode;
												// Month nodes are reused when several files fall in
												// the same month, so each month appears once.
												if (instrumentPeriodTypeNode.Nodes.IndexOf(monthPath) >= 0)
													monthNode = instrumentPeriodTypeNode.Nodes[monthPath];
												else
													monthNode = instrumentPeriodTypeNode.Nodes.Insert(0, monthPath, tDate.AddHours(isMinute ? 0 : -1).ToString("MMMM yyyy"));
												
												instrumentPeriodTypeNode.Nodes.Override.SortComparer = new EditNodeSorting(periodType);
												monthNode.Override.NodeAppearance.Image						= 0;
												monthNode.Nodes.Override.NodeAppearance.Image				= 0;
												
												// Minute files go straight under their month,
												// labelled with the short date of the current
												// culture.
												if (periodType == "Minute")	// Add minute values directly below
													monthNode.Nodes.Insert(0, monthNode.Key + "|" + file[0], periodType == "Minute" ? tDate.ToString(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern) : tDate.ToString(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern + " " + System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern));
												else		// Add 24 hour directory for tick values
												{
													// Ticks get an extra level: a day node under the
													// month, keyed by the short date after the one-hour
													// shift.
													UltraTreeNode dayNode;
													if (monthNode.Nodes.IndexOf(monthNode.Key + "|" + tDate.AddHours(-1.0).ToString(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern)) >= 0)
														dayNode = monthNode.Nodes[monthNode.Key + "|" + tDate.AddHours(-1.0).ToString(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern)];
													else
														dayNode = monthNode.Nodes.Insert(0, monthNode.Key + "|" + tDate.AddHours(-1.0).ToString(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern), tDate.AddHours(-1.0).ToString(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern));

													// The hour node is labelled with the shifted time. A
													// file for hour 15 is shown as 14:00, in the current
													// culture's short time format.
													dayNode.Nodes.Insert(0, dayNode.Key + "|" + file[0], tDate.AddHours(-1.0).ToString(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern));
													dayNode.Override.NodeAppearance.Image				= 0;
													dayNode.Nodes.Override.NodeAppearance.Image			= 0;
												}
												break;
							}
						}
						catch (Exception ex)
						{
							// At this level an error stops processing the remaining files, while
							// at levels 0 and 1 the loop moves on to the next file.
							LogEventArgs.ProcessEventArgs(new LogEventArgs("Data.HistoricalDataManager.LoadInstruments: Error creating File Structure node: " + ex.Message, LogLevel.Error));
							return;
						}
					}
				}
				// Restores the scroll position and cursor saved before loading.
				dataSeriesTree.TopNode = previousNode;
				Cursor.Current = previousCursor;
			}
			finally
			{
				// Tree events come back on whichever path leaves the try block.
				dataSeriesTree.EventManager.AllEventsEnabled = true;
			}
		}
		#endregion
		
	}
}
