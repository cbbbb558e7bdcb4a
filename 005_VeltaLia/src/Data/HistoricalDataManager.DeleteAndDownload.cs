/*
 * Lets the user delete stored historical bar files and request fresh downloads, then rebuilds the
 * instrument trees from the database folders. Deletion works from the active node of
 * dataSeriesTree. The node's level and its '|'-separated key pick which .ntd files to remove under
 * the day, minute and tick directories. The matching bar cache entries are cleared, and the tree
 * and export nodes are pruned. A download builds one request per period type, market data type and
 * instrument, hands them to a RequestBarsFromProvider, and disables the tabs. When the form is
 * enabled again, OnEnabledChanged rescans the folders, restores the tabs and ends the progress
 * display that the download started.
 */
#region Using declarations
using System;
using System.IO;
using System.Collections;
using System.Globalization;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using VeltaLia.Cbi;
using VeltaLia.Gui.Grid;
using VeltaLia.Data;
using VeltaLia.Gui;
using Infragistics.Win.UltraWinGrid;
using Infragistics.Win.UltraWinEditors;
using Infragistics.Win.UltraWinTree;
using System.Data;
#endregion

namespace VeltaLia.Data
{
	public partial class HistoricalDataManager : System.Windows.Forms.Form, IWorkspacePersistance
	{
		/// <summary>
		/// Deletes the data behind the active tree node. Level 0 is the whole instrument. Level 1
		/// is one market data type. Level 2 is one period type. Deeper levels are a year, month,
		/// day or single file, depending on the period. The key's fields are read by position: [0]
		/// instrument, [1] market data type, [2] period type, then date parts. Every path has the
		/// form DbDir + lowercase period + "\" + instrument folder. Files are named
		/// date.dataType.ntd.
		/// </summary>
		private void OnDeleteNode(object sender, System.EventArgs e)
		{
			if (dataSeriesTree.ActiveNode == null) return;

			// Deletion is refused while chart data is being stored and any connection is not
			// Disconnected. The connection list is locked so it cannot change during the scan.
			if (VeltaLia.Cbi.ConnectOptions.StoreChartData == true)
			{
				lock (VeltaLia.Cbi.Globals.Connections)
				{
					foreach (Connection connection in VeltaLia.Cbi.Globals.Connections)
					{
						if (connection.Status != ConnectionStatus.Disconnected)
						{
							MessageBox.Show("Historical data cannot be deleted while saving real-time chart data as historical. Please either disable saving data or disconnect from your data provider and then try again.",
								"Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
							return;
						}
					}
				}
			}

			// Answering No ends here. Nothing has been changed yet, so the tree is still enabled.
			if (MessageBox.Show("Are you sure you want to delete this data?", "Delete Data Series", 
					MessageBoxButtons.YesNo, MessageBoxIcon.Question)== DialogResult.No)
				return;
	
			// The parent is captured before the active node is removed, so later code can reselect
			// or expand siblings. It stays null only for root nodes, and the level 0 branch never
			// reads it.
			UltraTreeNode parentNode = null;
			if (dataSeriesTree.ActiveNode.Level != 0)
				parentNode = dataSeriesTree.ActiveNode.Parent;
			// handle unsaved changes
			if (grdEdit.Rows.Count > 0 && btnSaveEdits.Enabled == true)
			{
				// Cancel abandons the whole delete even though it was already confirmed. No
				// reverts the grid edits and Yes saves them. Both happen before the grid rows are
				// cleared below.
				DialogResult result = MessageBox.Show("Data changes have not been saved. Do you want to Save?", "Save Data Changes", 
					MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
				if (result == DialogResult.Cancel)
					return;
				else if (result == DialogResult.No)
					UndoRecentChanges();
				else if (result == DialogResult.Yes)
					SaveEdits();
			}
			// get rid of all loaded bars for this instrument
			grdEdit.DataTable.Rows.Clear();
			
			// start by disabling the control, so we can't activate on the tree, while it is synchronizing
			dataSeriesTree.Enabled = false;
			// From here until the tree is re-enabled there is no early return, so each path
			// through the branches reaches the re-enable at the end.
			if (dataSeriesTree.ActiveNode.Level == 0)
			{
				// The root key names the instrument folder in each of the day, minute and tick
				// directories.
				string sInstrumentName = dataSeriesTree.ActiveNode.RootNode.Key;
				Instrument inst = ExternalAdapter.GetInstrument(sInstrumentName);
				
				// Files are removed while holding the lock object that DataServer exposes for bar
				// files, so this work is serialized with any other code that locks it.
				lock (VeltaLia.Server.DataServer.syncBarsBytesFiles)
				{
					string[] sDirs = {"Day", "Minute", "Tick"};
					foreach (String sDirectory in sDirs)
					{
						DirectoryInfo diTable= new DirectoryInfo(VeltaLia.Cbi.Core.DbDir + sDirectory.ToLower() + "\\" +
							dataSeriesTree.ActiveNode.RootNode.Key);
						if (diTable.Exists)
						{
							// Every .ntd file in the instrument's folder is removed, for all three
							// period directories and all market data types.
							FileInfo[] files = diTable.GetFiles("*.ntd");
							foreach (FileInfo file in files)
								file.Delete();
						}	
					}
				}
				
				// kill the bar htables however
				Bars.ClearCache(inst);
				
				dataSeriesTree.ActiveNode.RootNode.Remove();

				// The export tree is keyed by the same instrument name as the root node, so its
				// node is dropped entirely.
				if (exportTree.Nodes.IndexOf(sInstrumentName) >= 0)
					exportTree.Nodes[sInstrumentName].Remove();
			}
			else if (dataSeriesTree.ActiveNode.Level == 1)
			{	// market data type level
				// A level 1 key holds the instrument in [0] and the market data type in [1]. The
				// file pattern "*" + type + "*.ntd" matches that type's files in all three period
				// directories.
				string[] sDates = ((string)dataSeriesTree.ActiveNode.Key).Split('|');				
				Instrument inst = ExternalAdapter.GetInstrument(sDates[0]);
				
				// Unlike the root case, the cache is cleared here before the files are deleted.
				Bars.ClearCache(inst);
				
				lock (VeltaLia.Server.DataServer.syncBarsBytesFiles)
				{
					string[] sDirs = {"Day", "Minute", "Tick"};
					foreach (String sDirectory in sDirs)
					{
						DirectoryInfo diTable= new DirectoryInfo(VeltaLia.Cbi.Core.DbDir + sDirectory.ToLower() + "\\" +
							dataSeriesTree.ActiveNode.RootNode.Key);
						if (diTable.Exists)
						{
							FileInfo[] files = diTable.GetFiles("*" + sDates[1] + "*.ntd");
							foreach (FileInfo file in files)
								file.Delete();
						}	
					}
				}
				
				dataSeriesTree.ActiveNode.Remove();
				// The export node's children are cleared and collapsed, but its expansion
				// indicator is forced to Always so the node still shows an expander.
				if (exportTree.Nodes.IndexOf(inst.FullName) >= 0)
				{
					UltraTreeNode exportNode = exportTree.Nodes[inst.FullName];
					exportNode.Override.ShowExpansionIndicator = ShowExpansionIndicator.Always;
					exportNode.CollapseAll();
					exportNode.Nodes.Clear();
				}

				// A level 1 node always has a parent, so parentNode is non-null here. The parent
				// is expanded only if it still has other children.
				if (parentNode.Nodes.Count > 0)
					parentNode.Expanded = true;
			}
			else if (dataSeriesTree.ActiveNode.Level == 2)
			{	// period type lvel
				// At level 2, [2] names the period type. Its lowercase form is the single
				// directory searched, so only that period's files for the data type are removed.
				string[] sDates = ((string)dataSeriesTree.ActiveNode.Key).Split('|');
				
				lock (VeltaLia.Server.DataServer.syncBarsBytesFiles)
				{
					DirectoryInfo diDir = new DirectoryInfo(VeltaLia.Cbi.Core.DbDir + 
						sDates[2].ToLower() + "\\" + dataSeriesTree.ActiveNode.RootNode.Key);
					if (diDir.Exists)
					{
						FileInfo[] files = diDir.GetFiles("*" + sDates[1] + "*.ntd");
						foreach (FileInfo file in files)
							file.Delete();
					}
				}
				
				Instrument inst = ExternalAdapter.GetInstrument(sDates[0]);
				// Enum.Parse throws if the key field is not a member name, so the key parts must
				// match the PeriodType and MarketDataType names exactly.
				PeriodType period = (PeriodType) Enum.Parse(typeof(PeriodType), sDates[2]);
				MarketDataType marketData = (MarketDataType) Enum.Parse(typeof(MarketDataType), sDates[1]);
				Bars.ClearCache(inst, new Period(period, 1, marketData), DateTime.MinValue);
				
				dataSeriesTree.ActiveNode.Remove();
				if (exportTree.Nodes.IndexOf(inst.FullName) >= 0)
				{
					UltraTreeNode exportNode = exportTree.Nodes[inst.FullName];
					exportNode.Override.ShowExpansionIndicator = ShowExpansionIndicator.Always;
					exportNode.CollapseAll();
					exportNode.Nodes.Clear();
				}

				if (parentNode.Nodes.Count > 0)
					parentNode.Expanded = true;
			}
			else 
			{
				// Deeper keys add date parts after the period: [3] is the year for Day or a month
				// for Minute and Tick, [4] is the day, and [5] is the hour file for Tick.
				string[] sDate = dataSeriesTree.ActiveNode.Key.ToString().Split('|');
				
				// A node is a single file when its level equals the number of date parts its
				// period uses. That means Day at level 3, Minute at level 4 and Tick at level 5.
				if (sDate[2] == "Day"
					|| (sDate[2] == "Minute" && dataSeriesTree.ActiveNode.Level == 4)
					|| (sDate[2] == "Tick" && dataSeriesTree.ActiveNode.Level == 5))
				{	// single file level
					string bdc;
					
					if (sDate[2] == "Day")
						bdc = sDate[3];
					else if (sDate[2] == "Minute")
						bdc = sDate[4];
					else
						bdc = sDate[5]; // SECOND LEVEL
					
					// For a Minute file with data type Last, this resolves to DbDir + "minute\" +
					// instrument + "\" + bdc + ".Last.ntd". If the file is missing, nothing is
					// removed and the node stays.
					FileInfo bdf = new FileInfo(VeltaLia.Cbi.Core.DbDir + sDate[2].ToLower() + "\\" + sDate[0] + "\\" +
						 bdc + "." + sDate[1] + ".ntd");
					lock (VeltaLia.Server.DataServer.syncBarsBytesFiles)
					{
						if (bdf.Exists)
						{
							// The index is read before the node is removed, so the neighbouring
							// file can be selected afterwards.
							int selectedIndex = dataSeriesTree.ActiveNode.Index;
							Instrument inst = ExternalAdapter.GetInstrument(sDate[0]);
							PeriodType period = (PeriodType) Enum.Parse(typeof(PeriodType), sDate[2]);
							MarketDataType marketData = (MarketDataType) Enum.Parse(typeof(MarketDataType), sDate[1]);
							Period p = new Period(period, 1, marketData);
							// preload once and for all
							new BarsBytes(p, inst, true);

							string dateFormatString;
							// The format follows the file naming per period. Day files carry only
							// a year, Minute files a whole day, and Tick files an hour with the
							// minutes fixed at "00". ParseExact throws if bdc does not fit.
							dateFormatString = period == PeriodType.Day ? "yyyy" : 
								period == PeriodType.Minute ? "yyyyMMdd" : 
								"yyyyMMddHH00";
							
							DateTime dtBar = DateTime.ParseExact(bdc, dateFormatString, CultureInfo.InvariantCulture);
							Bars.ClearCache(inst, new Period(period, 1, marketData), dtBar);
							
							bdf.Delete();
							dataSeriesTree.ActiveNode.Remove();

							if (exportTree.Nodes.IndexOf(inst.FullName) >= 0)
							{
								UltraTreeNode exportNode = exportTree.Nodes[inst.FullName];
								exportNode.Override.ShowExpansionIndicator = ShowExpansionIndicator.Always;
								exportNode.CollapseAll();
								exportNode.Nodes.Clear();
							}

							// force a clear before doing this since the records may not actually exist
							grdEdit.DataTable.Rows.Clear();
							if (parentNode.Nodes.Count >= 1)
							{
								// Example: the last of three siblings had index 2. After removal
								// Count is 2, so index 1 is chosen. Otherwise the node that moved
								// into the removed slot takes its place.
								dataSeriesTree.ActiveNode = parentNode.Nodes[(selectedIndex == parentNode.Nodes.Count? selectedIndex - 1: selectedIndex)];
								// Setting ActiveNode in code does not reload the grid here, so the
								// activation handler is called directly with the new node.
								this.OnAfterTreeNodeActivate(null, new NodeEventArgs(dataSeriesTree.ActiveNode));
							}
						}
					}
				}
				else if (dataSeriesTree.ActiveNode.Level == 3)
				{	// MONTH Level
					// Day nodes at level 3 were handled above as single files, so this month
					// branch only acts for Minute and Tick.
					if (sDate[2] == "Minute" || sDate[2] == "Tick")
					{	// TICK or MINUTE Level
						DirectoryInfo diTable = new DirectoryInfo(VeltaLia.Cbi.Core.DbDir + 
							sDate[2].ToLower() + "\\" + sDate[0]);
						// The month key is "MMyyyy". The range is half-open, from the first day of
						// that month up to the first day of the next.
						DateTime dtMonthFrom = DateTime.ParseExact(sDate[3], "MMyyyy", CultureInfo.InvariantCulture);
						DateTime dtMonthTo = dtMonthFrom.AddMonths(1);

						lock (VeltaLia.Server.DataServer.syncBarsBytesFiles)
						{
							if (diTable.Exists)
							{
								FileInfo[] files = diTable.GetFiles("*" + sDate[1] + "*.ntd");
								Instrument inst = ExternalAdapter.GetInstrument(sDate[0]);
								PeriodType period = (PeriodType) Enum.Parse(typeof(PeriodType), sDate[2]);
								MarketDataType marketData = (MarketDataType) Enum.Parse(typeof(MarketDataType), sDate[1]);
								Period p = new Period(period, 1, marketData);
								// preload once and for all
								new BarsBytes(p, inst, true);
								foreach (FileInfo file in files)
								{
									// Only names of the form date.dataType.ntd are considered. Any
									// name that does not split into exactly three parts is
									// skipped.
									string[] sFileName = file.Name.Split('.');
									if (sFileName.Length != 3) 
										continue;

									DateTime dtBar;
									if (sDate[2] == "Minute") 
										dtBar = DateTime.ParseExact(sFileName[0], "yyyyMMdd", CultureInfo.InvariantCulture);
									else
										dtBar = DateTime.ParseExact(sFileName[0], "yyyyMMddHH00", CultureInfo.InvariantCulture); // time component must be there!
									
									// Each file is compared by the date parsed from its name. Its
									// cache entry is cleared with that same date, so the cache and
									// the disk stay aligned file by file.
									if (dtBar >= dtMonthFrom && dtBar < dtMonthTo)
									{
										file.Delete();
										Bars.ClearCache(inst, new Period(period, 1, marketData), dtBar);
									}
								}
							}	
						}
						
						dataSeriesTree.ActiveNode.Remove();
						// This branch looks up the export node by the key's instrument field
						// rather than by Instrument.FullName.
						if (exportTree.Nodes.IndexOf(sDate[0]) >= 0)
						{
							UltraTreeNode exportNode = exportTree.Nodes[sDate[0]];
							exportNode.Override.ShowExpansionIndicator = ShowExpansionIndicator.Always;
							exportNode.CollapseAll();
							exportNode.Nodes.Clear();
						}

						if (parentNode.Nodes.Count > 0)
							parentNode.Expanded = true;
					}
				}
				else if (dataSeriesTree.ActiveNode.Level == 4 && sDate[2] == "Tick")
				{	// Tick DAY Level
					DirectoryInfo diTable = new DirectoryInfo(VeltaLia.Cbi.Core.DbDir + 
						sDate[2].ToLower() + "\\" + sDate[0]);
					// The day field is parsed with DateTime.Parse, which follows the current
					// culture, unlike the exact formats used for file names.
					DateTime dtDayFrom = DateTime.Parse(sDate[4]);
					DateTime dtDayTo = dtDayFrom.AddDays(1);

					MarketDataType marketData = (MarketDataType) Enum.Parse(typeof(MarketDataType), sDate[1]);
					Instrument inst = ExternalAdapter.GetInstrument(sDate[0]);
					PeriodType period = (PeriodType) Enum.Parse(typeof(PeriodType), sDate[2]);
					Period p = new Period(period, 1, marketData);
					// preload once and for all
					new BarsBytes(p, inst, true);

					lock (VeltaLia.Server.DataServer.syncBarsBytesFiles)
					{
						if (diTable.Exists)
						{
							FileInfo[] files = diTable.GetFiles("*" + sDate[1] + "*.ntd");
							foreach (FileInfo file in files)
							{
								string[] sFileName = file.Name.Split('.');
								if (sFileName.Length != 3) 
									continue;

								DateTime dtFile;
								if (sDate[2] == "Minute") 
									dtFile = DateTime.ParseExact(sFileName[0], "yyyyMMdd", CultureInfo.InvariantCulture);
								else
									dtFile = DateTime.ParseExact(sFileName[0], "yyyyMMddHH00", CultureInfo.InvariantCulture); // time component must be there!

								if (dtFile >= dtDayFrom && dtFile < dtDayTo)
								{
									file.Delete();
									Bars.ClearCache(inst, new Period(period, 1, marketData), dtFile);
								}
							}
						}	
					}
					
					dataSeriesTree.ActiveNode.Remove();
					if (exportTree.Nodes.IndexOf(inst.FullName) >= 0)
					{
						UltraTreeNode exportNode = exportTree.Nodes[inst.FullName];
						exportNode.Override.ShowExpansionIndicator = ShowExpansionIndicator.Always;
						exportNode.CollapseAll();
						exportNode.Nodes.Clear();
					}

					if (parentNode.Nodes.Count > 0)
						parentNode.Expanded = true;
				}
			}
			// The tree was disabled before the branches so it could not be activated while nodes
			// were being removed.
			dataSeriesTree.Enabled = true;
		}
		
		/// <summary>
		/// Enters edit mode in two cases. The first is a Date or Time cell of an "Added" row that
		/// is not already editing. The second is any other data column of a row not marked
		/// "Excluded", and this case does not check IsInEditMode. The Status column is never edited
		/// this way.
		/// </summary>
		private void OnDoubleClick(object sender, DoubleClickCellEventArgs e)
		{
			if ((!e.Cell.IsInEditMode && ((e.Cell.Column.Key == "Date" || e.Cell.Column.Key == "Time") &&
				e.Cell.Row.Cells["Status"].Text == "Added") ||
				(e.Cell.Column.Key != "Status" && e.Cell.Column.Key != "Date" &&
				e.Cell.Column.Key != "Time" && e.Cell.Row.Cells["Status"].Text != "Excluded")))
			{
				grdEdit.PerformAction(UltraGridAction.EnterEditMode);
			}
		}
		
		/// <summary>
		/// Validates the download choices, then builds one BarsRequested for each period type, data
		/// type and instrument over the chosen whole-day range. It resets both trees for those
		/// instruments and passes the list to a new RequestBarsFromProvider.
		/// </summary>
		private void OnDownloadClick(object sender, System.EventArgs e)
		{
			if (downloadTree.ActiveNode == null) return;
			if (downloadTree.SelectedNodes.Count == 0)
			{
				MessageBox.Show("Need to select instrument(s).", "Download",
					MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}

			ArrayList instruments = new ArrayList();

			// Only the active node decides the instruments. A root node expands to every
			// instrument in its InstrumentList, and any other node supplies one instrument from
			// the second field of its key. SelectedNodes is only checked for being non-empty.
			if (downloadTree.ActiveNode.Level == 0)	// Root node i.e InstrumentType
				foreach (Instrument instrument in InstrumentList.GetObject(downloadTree.ActiveNode.RootNode.Key).Instruments)
					instruments.Add(instrument);				
			else
				instruments.Add(ExternalAdapter.GetInstrument(((string)downloadTree.ActiveNode.Key).Split('|')[1]));

			if (instruments.Count == 0)
			{
				MessageBox.Show("You need to select an instrument", "Error", 
					MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			int i;
			// Each instrument must pass the check before any UI or tree state is changed. The
			// first failure aborts the whole download.
			for (i = 0; i < instruments.Count; i++)
				if (IsInstrumentSupported((Instrument)instruments[i]) == false)
				{
					MessageBox.Show("Historical data for one or more of the selected instruments may not be downloaded. Please ensure to first establish a connection that supports the instrument(s).", "Error",
						MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					return;
				}
					
			// Only dates are compared, so an equal start and end date is accepted as a one-day
			// range.
			if(downloadStartDate.Value.Date > downloadEndDate.Value.Date)
				{
				 MessageBox.Show("'End date' must be greater than 'Start date'.", "Error", 
				 MessageBoxButtons.OK, MessageBoxIcon.Error);
				 return;
				}

			ArrayList periodTypes = new ArrayList();
			if (cbxTick.Checked == true)   
				periodTypes.Add(PeriodType.Tick); 
			if (cbxMinute.Checked == true)   
				periodTypes.Add(PeriodType.Minute);
			if (cbxDay.Checked == true)   
				periodTypes.Add(PeriodType.Day);

			ArrayList marketDataTypes = new ArrayList();
			if (cbxAsk.Checked == true)   
				marketDataTypes.Add(MarketDataType.Ask);
			if (cbxBid.Checked == true)   
				marketDataTypes.Add(MarketDataType.Bid);
			if (cbxLast.Checked == true)   
				marketDataTypes.Add(MarketDataType.Last);

			if (periodTypes.Count == 0)
			{
				MessageBox.Show("Please check one or more interval types !", "Error",
					MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			if (marketDataTypes.Count == 0)
			{
				MessageBox.Show("Please check one or more data types !", "Error",
					MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			// The processing label and the disabled reload tab show the busy state. If the
			// strategy prompt is declined, both are undone.
			lblProcessing.Visible = true;					// Show processing label
			lblProcessing.BringToFront();
			tbcReload.Enabled = false;						// Disable reload end date

			barsReloader = new RequestBarsFromProvider(this);
			
			// build map of bars to reqeust
			ArrayList barsToReq = new ArrayList();
			// The nesting gives periods × data types × instruments requests. For example, Tick and
			// Day with Bid, Ask and Last for four instruments gives 2 × 3 × 4 = 24.
			for (int i2 = 0; i2 < periodTypes.Count; i2++)
			{
				switch ((PeriodType)periodTypes[i2])
				{
					case PeriodType.Tick:
						for (int j2 = 0; j2 < marketDataTypes.Count; j2++)
							for (int k = 0; k < instruments.Count; k++)
								barsToReq.Add(new BarsRequested((Instrument)instruments[k], new Period(PeriodType.Tick, 1, (MarketDataType)marketDataTypes[j2]), downloadStartDate.Value.Date, downloadEndDate.Value.Date));
						break;
					case PeriodType.Minute:
						for (int j3 = 0; j3 < marketDataTypes.Count; j3++)
							for (int k = 0; k < instruments.Count; k++)
								barsToReq.Add(new BarsRequested((Instrument)instruments[k], new Period(PeriodType.Minute, 1, (MarketDataType)marketDataTypes[j3]), downloadStartDate.Value.Date, downloadEndDate.Value.Date));
						break;
					case PeriodType.Day:
						for (int j4 = 0; j4 < marketDataTypes.Count; j4++)
							for (int k = 0; k < instruments.Count; k++)
								barsToReq.Add(new BarsRequested((Instrument)instruments[k], new Period(PeriodType.Day, 1, (MarketDataType)marketDataTypes[j4]), downloadStartDate.Value.Date, downloadEndDate.Value.Date));
						break;
				}
			}
			
			// If running strategies use any requested series, the user must agree to restart them
			// before anything in the trees is cleared.
			if(barsReloader.AreStrategiesRunning(barsToReq))
			{
				DialogResult diagResult;
				
				diagResult = MessageBox.Show("You have an active strategy(s) running on a chart on the Instrument selected for historical data reload. " + 
											"Reloading data will terminate and restart these active strategy(s). Do you wish to continue?", 
											"Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
				
				if(diagResult == DialogResult.No)
				{
					lblProcessing.SendToBack();				// Hide processing label
					lblProcessing.Visible = false;
					tbcReload.Enabled = true;
					return;
				}
			}
			
			tbcDownload.Enabled = false;					// Disable download screen

			// Initialize Progress limit
			VeltaLia.Gui.Globals.Progress.Initialize(0, true, this);
								
			// The tree nodes of each requested instrument are emptied and collapsed but keep an
			// expander, so stale date nodes are not shown after the reload.
			for (int tmp = 0; tmp < instruments.Count; tmp++)
			{
				string sFullName = ((VeltaLia.Cbi.Instrument)instruments[tmp]).FullName;
				if (dataSeriesTree.Nodes.IndexOf(sFullName) >= 0)
				{
					UltraTreeNode instrumentNode = dataSeriesTree.Nodes[sFullName];
					instrumentNode.Override.ShowExpansionIndicator = ShowExpansionIndicator.Always;
					instrumentNode.Nodes.Clear();	// Delete child nodes
					instrumentNode.CollapseAll();
				}

				if (exportTree.Nodes.IndexOf(sFullName) >= 0)
				{
					UltraTreeNode exportNode = exportTree.Nodes[sFullName];
					exportNode.Override.ShowExpansionIndicator = ShowExpansionIndicator.Always;
					exportNode.Nodes.Clear();
					exportNode.CollapseAll();
				}
			}

			// The grid is cleared because its rows may belong to series that are about to be
			// replaced.
			grdEdit.DataTable.Rows.Clear();
			barsReloader.DoReloadFromProvider(barsToReq);
		}

		/// <summary>
		/// The download button is enabled only when at least one data type and one interval are
		/// checked and a download node is active.
		/// </summary>
		private void OnDownloadOptionsCheckedChanged(object sender, System.EventArgs e)
		{
			if ((!cbxAsk.Checked && !cbxBid.Checked && !cbxLast.Checked) || 
				(!cbxTick.Checked && !cbxMinute.Checked && !cbxDay.Checked) ||
				downloadTree.ActiveNode == null)
				btnDownload.Enabled = false;
			else
				btnDownload.Enabled = true;
			return;
		}

		/// <summary>
		/// Rebuilds the instrument nodes and restores the download and reload controls each time
		/// the form becomes enabled, then ends the progress display.
		/// </summary>
		private void OnEnabledChanged(object sender, System.EventArgs e)
		{
			// move on to populate the management forms
			if (this.Enabled == true)
			{
				lblProcessing.SendToBack();						// Hide processing label
				lblProcessing.Visible = false;
				Cursor wc = Cursor.Current;
				Cursor.Current = Cursors.WaitCursor;

				// nuke the sort comparer for a moment, since it'll do weird stuff if we add things and its already attached
				dataSeriesTree.Nodes.Override.SortComparer = null;
				exportTree.Nodes.Override.SortComparer = null;
				
				// Iterate through directories
				// Get the instruments
				string[] sDirs = {"Day", "Minute", "Tick"};
				// Each of the day, minute and tick directories is scanned for instrument folders.
				// A folder already present as a node is skipped, so repeated calls only add new
				// instruments.
				foreach (String sDirectory in sDirs)
				{
					DirectoryInfo diTable= new DirectoryInfo(VeltaLia.Cbi.Core.DbDir + sDirectory.ToLower());
					DirectoryInfo[] diInstruments = diTable.GetDirectories();
					
					foreach(DirectoryInfo diInstrument in diInstruments)
					{
						if (dataSeriesTree.Nodes.IndexOf(diInstrument.Name) < 0)
						{
							// treeInstruments caches the lookup by folder name, including a null
							// result. A folder whose instrument cannot be resolved is then not
							// looked up again and gets no node.
							Instrument inst = treeInstruments.Contains(diInstrument.Name) ? (Instrument)treeInstruments[diInstrument.Name] : ExternalAdapter.GetInstrument(diInstrument.Name);
							if (!treeInstruments.Contains(diInstrument.Name)) treeInstruments.Add(diInstrument.Name, inst);
								
							if (inst != null)
							{
								bool hasTreeFiles = false;
								string[] arrSubDirs = {"Day", "Minute", "Tick"};	
								foreach( string sSubDir in arrSubDirs)
								{
									DirectoryInfo diSubDir = new DirectoryInfo(VeltaLia.Cbi.Core.DbDir + 
										sSubDir.ToLower() + "\\" +	diInstrument.Name);
									// A node is added only if at least one .ntd file exists for
									// the instrument in any of the three period folders. Empty
									// folders are ignored.
									if (diSubDir.Exists && diSubDir.GetFiles("*.ntd").Length > 0)
									{
										hasTreeFiles = true; break;
					}
				}
							
								if (hasTreeFiles == true)
								{
									// now add Instrument into both treeviews, load up the levels on demand
									UltraTreeNode tn = dataSeriesTree.Nodes.Add(diInstrument.Name, diInstrument.Name);
									// CheckOnExpand leaves the child levels unbuilt until the node
									// is expanded.
									tn.Override.ShowExpansionIndicator = ShowExpansionIndicator.CheckOnExpand;
									tn.Override.NodeAppearance.Image = 1;
									tn.Nodes.Override.NodeAppearance.Image = 0;
	
									UltraTreeNode etn;
									// The export tree may already hold this instrument, because
									// OnDownloadClick empties its nodes without removing them, so
									// the existing node is reused.
									if (exportTree.Nodes.IndexOf(diInstrument.Name) >= 0)
										etn = exportTree.Nodes[diInstrument.Name];
									else
										etn = exportTree.Nodes.Add(diInstrument.Name, diInstrument.Name);
	
									etn.Override.ShowExpansionIndicator = ShowExpansionIndicator.CheckOnExpand;
									etn.Override.NodeAppearance.Image = 1;
									etn.Nodes.Override.NodeAppearance.Image = 0;
								}
							}
						}
					}
				}

				// restore sort comparer and sort
				dataSeriesTree.Nodes.Override.SortComparer = new InstrumentNodeSorting(this.dataSeriesTree.Name);
				dataSeriesTree.Nodes.Override.Sort = SortType.Ascending;

				exportTree.Nodes.Override.SortComparer = new InstrumentNodeSorting(this.exportTree.Name);
				exportTree.Nodes.Override.Sort = SortType.Ascending;

				Cursor.Current = wc;
				tbcDownload.Enabled = true;
				tbcReload.Enabled = true;

				// The reload labels and buttons are restored only once, and the flag is cleared so
				// a later enable does not repeat this.
				if(reloadInProgress)
				{
					lblReloadAll.Text = reloadString;
					btnReloadAll.Enabled = true;
					btnAbortReload.Visible = false;
					btnAbortReload.Enabled = false;

					reloadInProgress = false;
				}
				
				// Terminate Progress
				VeltaLia.Gui.Globals.Progress.Terminate();
			}
		}
	}
}
