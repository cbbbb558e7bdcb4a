/*
 * Fills the form's trees and edit grid from the database folders on disk. LoadInstruments and
 * LoadExportTree scan the day, minute and tick folders under Core.DbDir and add a top-level node
 * for each instrument folder whose instrument resolves and which holds .ntd files in at least one
 * of those folders; resolved instruments are cached in treeInstruments. The LoadEdits overloads
 * read .nte edit files into barsEditDictionary, keyed by instrument, market data type and period.
 * They hang "Edit Logs" and period nodes under instrument nodes that LoadInstruments must already
 * have created, and record each file in nodeKey2FileInfo. LoadEditGrid then shows the edits for
 * the active period node, and the activation handlers enable the export and download buttons.
 */
#region Using declarations
using System;
using System.IO;
using System.Collections;
using System.Drawing;
using System.Data;
using System.Windows;
using System.Windows.Forms;
using Infragistics.Win;
using Infragistics.Win.UltraWinTree;
using Infragistics.Win.UltraWinGrid;
using Infragistics.Win.UltraWinDock;
using Infragistics.Shared;
using VeltaLia.Cbi;
using VeltaLia.Gui;
using Globals = VeltaLia.Cbi.Globals;
using VeltaLia.Gui.Grid; 
#endregion

namespace VeltaLia.Data
{
	public partial class HistoricalDataManager : System.Windows.Forms.Form, IWorkspacePersistance
	{
		/// <summary>
		/// Top-level nodes are keyed by instrument folder name; LoadEdits adds an "instrument|Edit"
		/// child and "instrument|Edit|Period" grandchildren beneath them.
		/// </summary>
		private Infragistics.Win.UltraWinTree.UltraTree dataSeriesTree;
		/// <summary>
		/// Grid that LoadEditGrid clears and refills with one row per edit record of the active
		/// node.
		/// </summary>
		private NTGrid2 grdEdit;
		private Infragistics.Win.UltraWinTree.UltraTree exportTree;
		private Button btnExport;
		private Button btnDownload;
		private Infragistics.Win.UltraWinTree.UltraTree downloadTree;
		/// <summary>
		/// The Last/Bid/Ask and Day/Minute/Tick boxes gate btnDownload in
		/// OnAfterActivateDownloadTree.
		/// </summary>
		private CheckBox cbxLast;
		private CheckBox cbxBid;
		private CheckBox cbxAsk;
		private CheckBox cbxDay;
		private CheckBox cbxMinute;
		private CheckBox cbxTick;
		private Button btnReloadAll;
		private Label lblReloadAll;
		/// <summary>
		/// Shown while a reload runs; OnAbortReload hides it again.
		/// </summary>
		private Button btnAbortReload;
		
		/// <summary>
		/// Loads the edit grid with the edited values (prices and volumes) of the active node
		/// </summary>
		private void LoadEditGrid()
		{
			// Get information about the link node
			currentNodeKey = dataSeriesTree.ActiveNode.Key.Split('|');
			// Node keys have the form "instrument|Edit|Period", so part 0 names the instrument and
			// part 2 the period; for example "ABC|Edit|Tick" gives PeriodType.Tick.
			currentPeriodType = (PeriodType)Enum.Parse(typeof(PeriodType), currentNodeKey[2]);
			currentInstrument = ExternalAdapter.GetInstrument(currentNodeKey[0]);

			// Temporarily deactivate the before cell update and after cell update handler
			grdEdit.BeforeCellUpdate -= new BeforeCellUpdateEventHandler(OnBeforeCellUpdate);
			// The edit handlers stay detached while rows are written and are reattached just
			// before EndUpdate.
			grdEdit.AfterCellUpdate -= new CellEventHandler(OnAfterCellUpdate);
			
			// The grid is rebuilt from scratch on each activation, so rows from a previously
			// selected node never mix in.
			grdEdit.DataTable.Rows.Clear();
			
			// Reset the columns
			GridResetColumns();

			// Clicking selects whole rows, and Extended allows several rows to be selected at
			// once.
			grdEdit.DisplayLayout.Override.CellClickAction = CellClickAction.RowSelect;
			grdEdit.DisplayLayout.Override.SelectTypeRow = Infragistics.Win.UltraWinGrid.SelectType.Extended;
			// "T" is the long time pattern, which includes seconds and so suits ticks; other
			// periods use the short "t" pattern.
			grdEdit.DisplayLayout.Bands[0].Columns["Time"].Format = (currentPeriodType == PeriodType.Tick) ? "T" : "t";
			// Date, Type, Volume and Status are shown for every period. ExcludeFromColumnChooser
			// keeps the shown columns out of the column chooser.
			grdEdit.DisplayLayout.Bands[0].Columns["Date"].Hidden = false;
			grdEdit.DisplayLayout.Bands[0].Columns["Date"].ExcludeFromColumnChooser = ExcludeFromColumnChooser.True;
			grdEdit.DisplayLayout.Bands[0].Columns["Type"].Hidden = false;
			grdEdit.DisplayLayout.Bands[0].Columns["Type"].ExcludeFromColumnChooser = ExcludeFromColumnChooser.True;
			// Only intraday periods need a Time column; day bars are identified by date alone.
			if (currentPeriodType == PeriodType.Minute || currentPeriodType == PeriodType.Tick)
			{
				grdEdit.DisplayLayout.Bands[0].Columns["Time"].Hidden = false;
				grdEdit.DisplayLayout.Bands[0].Columns["Time"].ExcludeFromColumnChooser = ExcludeFromColumnChooser.True;
			}
			// A tick has a single price, so Price replaces the Open/High/Low/Close columns used by
			// bars.
			if (currentPeriodType == PeriodType.Tick)
			{
				grdEdit.DisplayLayout.Bands[0].Columns["Price"].Hidden = false;
				grdEdit.DisplayLayout.Bands[0].Columns["Price"].ExcludeFromColumnChooser = ExcludeFromColumnChooser.True;
			}
			else
			{
				grdEdit.DisplayLayout.Bands[0].Columns["Open"].Hidden = false;
				grdEdit.DisplayLayout.Bands[0].Columns["Open"].ExcludeFromColumnChooser = ExcludeFromColumnChooser.True;
				grdEdit.DisplayLayout.Bands[0].Columns["High"].Hidden = false;
				grdEdit.DisplayLayout.Bands[0].Columns["High"].ExcludeFromColumnChooser = ExcludeFromColumnChooser.True;
				grdEdit.DisplayLayout.Bands[0].Columns["Low"].Hidden = false;
				grdEdit.DisplayLayout.Bands[0].Columns["Low"].ExcludeFromColumnChooser = ExcludeFromColumnChooser.True;
				grdEdit.DisplayLayout.Bands[0].Columns["Close"].Hidden = false;
				grdEdit.DisplayLayout.Bands[0].Columns["Close"].ExcludeFromColumnChooser = ExcludeFromColumnChooser.True;
			}
			grdEdit.DisplayLayout.Bands[0].Columns["Volume"].Hidden = false;
			grdEdit.DisplayLayout.Bands[0].Columns["Volume"].ExcludeFromColumnChooser = ExcludeFromColumnChooser.True;
			grdEdit.DisplayLayout.Bands[0].Columns["Status"].Hidden = false;
			grdEdit.DisplayLayout.Bands[0].Columns["Status"].ExcludeFromColumnChooser = ExcludeFromColumnChooser.True;

			Infragistics.Win.UltraWinGrid.UltraGridRow row;

			// Rows are added grouped by market type in Ask, Bid, Last order; the Date sort applied
			// further down reorders them.
			foreach ( MarketDataType marketData in new MarketDataType[] { MarketDataType.Ask, MarketDataType.Bid, MarketDataType.Last } )
			{
				try
				{
					// The lookup uses the instrument and period parsed from the node key. It is
					// inside the try, so a failure for one market type is logged and the other
					// types still load.
					BarsEditCollection barsEditCollection = barsEditDictionary[currentInstrument, marketData, currentPeriodType]; 
					foreach (BarsEdit barsEdit in barsEditCollection)
					{
						Infragistics.Win.UltraWinDataSource.UltraDataRow editRow = grdEdit.DataTable.Rows.Add(true);
						editRow.SetCellValue("Date", barsEdit.Time);
						editRow.SetCellValue("Type", marketData.ToString());
						// The data row and the displayed grid row are separate objects; the grid
						// row matching the new data row's list index is fetched so that tooltips
						// and colours can be set on it.
						row = grdEdit.Rows.GetRowWithListIndex(editRow.Index);
						// A moved timestamp is highlighted on both Date and Time, with the
						// original value in the tooltip; an update that leaves the time unchanged
						// is not highlighted here.
						if (barsEdit.Operation == Operation.Update && barsEdit.Time != barsEdit.OriginalTime)
						{
							row.Cells["Date"].ToolTipText = "Original Value: " + barsEdit.OriginalTime.ToShortDateString();
							row.Cells["Time"].ToolTipText = "Original Value: " + barsEdit.OriginalTime.ToLongTimeString();
							row.Cells["Date"].Appearance.BackColor = Color.Yellow;
							row.Cells["Time"].Appearance.BackColor = Color.Yellow;
						}
						if (currentPeriodType == PeriodType.Minute || currentPeriodType == PeriodType.Tick)
							editRow.SetCellValue("Time", barsEdit.Time);
						if (currentPeriodType == PeriodType.Tick)
						{
							// An unedited field holds the sentinel and falls back to its original
							// value without highlighting. For example, an Update with Open at
							// double.MinValue and High at 101 shows OriginalOpen plainly and 101
							// in yellow, with OriginalHigh as the tooltip.
							if (barsEdit.Open != double.MinValue) // Double.MinValue being the null value for this field
							{
								editRow.SetCellValue("Price", barsEdit.Open);
								// For ticks the price is highlighted only when it really differs
								// from OriginalOpen.
								if (barsEdit.Operation == Operation.Update && barsEdit.Open != barsEdit.OriginalOpen)
								{
									row.Cells["Price"].ToolTipText = "Original Value: " + barsEdit.OriginalOpen;
									row.Cells["Price"].Appearance.BackColor = Color.Yellow;
								}
							}
							else
								editRow.SetCellValue("Price", barsEdit.OriginalOpen);
						}
						else
						{
							if (barsEdit.Open != double.MinValue) // Double.MinValue being the null value for this field
							{
								editRow.SetCellValue("Open", barsEdit.Open);
								// Unlike the tick price, bar fields are highlighted for every
								// Update whose field is not the sentinel, even if the new value
								// equals the original.
								if (barsEdit.Operation == Operation.Update)
								{
									row.Cells["Open"].ToolTipText = "Original Value: " + barsEdit.OriginalOpen;
									row.Cells["Open"].Appearance.BackColor = Color.Yellow;
								}
							}
							else
								editRow.SetCellValue("Open", barsEdit.OriginalOpen);

							if (barsEdit.High != double.MinValue)
							{
								editRow.SetCellValue("High", barsEdit.High);
								if (barsEdit.Operation == Operation.Update)
								{
									row.Cells["High"].ToolTipText = "Original Value: " + barsEdit.OriginalHigh;
									row.Cells["High"].Appearance.BackColor = Color.Yellow;
								}
							}
							else
								editRow.SetCellValue("High", barsEdit.OriginalHigh);
			
							if (barsEdit.Low != double.MinValue)
							{
								editRow.SetCellValue("Low", barsEdit.Low);
								if (barsEdit.Operation == Operation.Update)
								{
									row.Cells["Low"].ToolTipText = "Original Value: " + barsEdit.OriginalLow;
									row.Cells["Low"].Appearance.BackColor = Color.Yellow;
								}
							}
							else
								editRow.SetCellValue("Low", barsEdit.OriginalLow);

							if (barsEdit.Close != double.MinValue) // Double.MinValue being the null value for this field
							{
								editRow.SetCellValue("Close", barsEdit.Close);
								if (barsEdit.Operation == Operation.Update)
								{
									row.Cells["Close"].ToolTipText = "Original Value: " + barsEdit.OriginalClose;
									row.Cells["Close"].Appearance.BackColor = Color.Yellow;
								}
							}
							else
								editRow.SetCellValue("Close", barsEdit.OriginalClose);
						}
						// Volume uses long.MinValue as its sentinel and follows the same
						// fall-back-to-original rule as the prices.
						if (barsEdit.Volume != long.MinValue) // long.MinValue being the null value for this field
						{
							editRow.SetCellValue("Volume", barsEdit.Volume);
							if (barsEdit.Operation == Operation.Update)
							{
								row.Cells["Volume"].ToolTipText = "Original Value: " + barsEdit.OriginalVolume;
								row.Cells["Volume"].Appearance.BackColor = Color.Yellow;
							}
						}
						else
							editRow.SetCellValue("Volume", barsEdit.OriginalVolume);
				
						// Inserted rows turn light green and removed rows turn red as a whole,
						// while an update marks only its Status cell; any other operation leaves
						// Status empty.
						switch (barsEdit.Operation)
						{
							case Operation.Insert:
							{
								editRow.SetCellValue("Status", "Added");
								row.Appearance.BackColor = Color.LightGreen;
								break;
							}
							case Operation.Update:
							{
								editRow.SetCellValue("Status", "Changed");
								row.Cells["Status"].Appearance.BackColor = Color.Yellow;
								break;
							}
							case Operation.Remove:
							{
								editRow.SetCellValue("Status", "Excluded");
								row.Appearance.BackColor = Color.Red;
								break;
							}
						}

					}
				}
				catch (Exception ex) { VeltaLia.Cbi.LogEventArgs.ProcessEventArgs(new LogEventArgs("Data.HistoricalDataManager.LoadEdits: Error creating File Structure node: " + ex.Message, LogLevel.Error)); }
			}
			
			// Set the text of the active node to show how many records are in the edit grid
			dataSeriesTree.ActiveNode.Text = dataSeriesTree.ActiveNode.Key.Split('|')[2] + " (" + grdEdit.Rows.Count.ToString("#,##0", Globals.CurrentCulture) + ((grdEdit.Rows.Count == 1) ? " item)" : " items)");

			// The ascending sort is refreshed with the custom EditGridSort comparer, and the
			// indicator is then set to Descending.
			grdEdit.DisplayLayout.Bands[0].Columns["Date"].SortIndicator = SortIndicator.Ascending;
			grdEdit.DisplayLayout.Bands[0].Columns["Date"].SortComparer = new EditGridSort();
			grdEdit.DisplayLayout.Bands[0].SortedColumns.RefreshSort(false);
			grdEdit.DisplayLayout.Bands[0].Columns["Date"].SortIndicator = SortIndicator.Descending;

			
			// Reactivate the before cell update and after cell update handler
			grdEdit.BeforeCellUpdate += new BeforeCellUpdateEventHandler(OnBeforeCellUpdate);
			// Reattachment comes after every row is filled and sorted, so later cell edits by the
			// user reach the handlers again.
			grdEdit.AfterCellUpdate += new CellEventHandler(OnAfterCellUpdate);
			grdEdit.EndUpdate();
			
			grdEdit.ForceResize();
		}
		
		
		/// <summary>
		/// Load the edit files for all instruments.
		/// </summary>
		private void LoadEdits()
		{
			// Each period folder (day, minute, tick) holds one subfolder per instrument, and each
			// subfolder holds .nte edit files named after a market data type.
			foreach (string periodType in new string[] {"Day", "Minute", "Tick"})
			{
				foreach (DirectoryInfo dir in new DirectoryInfo(VeltaLia.Cbi.Core.DbDir + periodType.ToLower()).GetDirectories())
				{
					foreach (FileInfo file in dir.GetFiles("*.nte"))
					{
						// Files of instruments without a node in dataSeriesTree are skipped, so
						// LoadInstruments has to run before this method.
						if (dataSeriesTree.Nodes.IndexOf(dir.Name) < 0) continue;
						
						Infragistics.Win.UltraWinTree.UltraTreeNode instrumentNode = dataSeriesTree.Nodes[dir.Name];
						instrumentNode.Nodes.Override.Sort = SortType.Descending;
															
						// A valid name has exactly one dot, as in "Last.nte"; a name such as
						// "Last.old.nte" splits into three parts and is logged as corrupt. The
						// continue inside the try moves on to the next file.
						string[] keyParts = file.Name.Split('.');
						try
						{
							if (keyParts.Length != 2)
							{
								LogEventArgs.ProcessEventArgs(new LogEventArgs("Data.HistoricalDataManager.LoadEdits: Corrupt data file encountered: " + file.FullName, LogLevel.Error));
								continue;
							}
							
							PeriodType key_periodType = (PeriodType) Enum.Parse(typeof(PeriodType), periodType);
							// instrumentNode is a top-level node, so RootNode is the node itself,
							// whose text LoadInstruments set to the folder name.
							Instrument key_instrument	= ExternalAdapter.GetInstrument(instrumentNode.RootNode.Text);
							MarketDataType key_marketType = (MarketDataType) Enum.Parse(typeof(MarketDataType), keyParts[0]);
							BarsEditCollection barsCollection = new BarsEditCollection(file.FullName);
							// An existing collection for the same key is kept, so a repeated load
							// does not add the same key again.
							if (barsEditDictionary[key_instrument, key_marketType, key_periodType] == null)
								barsEditDictionary.Add(key_instrument, key_marketType, key_periodType, barsCollection);
							
							Infragistics.Win.UltraWinTree.UltraTreeNode periodMarketTreeNode = null;
							if (instrumentNode.Nodes.IndexOf(instrumentNode.Key + "|Edit") < 0)
								periodMarketTreeNode = instrumentNode.Nodes.Add(instrumentNode.Key + "|Edit", "Edit Logs");
							else
								periodMarketTreeNode = instrumentNode.Nodes[instrumentNode.Key + "|Edit"];
							// The "Edit Logs" node is moved to the last position among the
							// instrument's children each time a file is processed.
							periodMarketTreeNode.Reposition(instrumentNode.Nodes, instrumentNode.Nodes.Count - 1);
							
							
							Infragistics.Win.UltraWinTree.UltraTreeNode periodTypeTreeNode = null;
							if (periodMarketTreeNode.Nodes.IndexOf(periodMarketTreeNode.Key + "|" + periodType) >= 0)
								periodTypeTreeNode = periodMarketTreeNode.Nodes[periodMarketTreeNode.Key + "|" + periodType];
							else
								periodTypeTreeNode = periodMarketTreeNode.Nodes.Insert(0, periodMarketTreeNode.Key + "|" + periodType, periodType);
							periodTypeTreeNode.Override.NodeAppearance.Image = 0;
							periodTypeTreeNode.Nodes.Override.Sort = SortType.Ascending;

							// nodeKey2FileInfo maps a period node key to the list of edit files
							// behind it. An existing list is extended in place, and a new list is
							// stored under the key.
							ArrayList editFileInfoArrayList = new ArrayList();
							if (nodeKey2FileInfo.Contains(periodTypeTreeNode.Key))
								editFileInfoArrayList = (ArrayList) nodeKey2FileInfo[periodTypeTreeNode.Key];
							editFileInfoArrayList.Add(file);
							if (nodeKey2FileInfo.Contains(periodTypeTreeNode.Key))
								nodeKey2FileInfo[periodTypeTreeNode.Key] = editFileInfoArrayList;
							else
								nodeKey2FileInfo.Add(periodTypeTreeNode.Key, editFileInfoArrayList);
						}
						catch (Exception ex) { VeltaLia.Cbi.LogEventArgs.ProcessEventArgs(new LogEventArgs("Data.HistoricalDataManager.LoadEdits: Error creating File Structure node: " + ex.Message, LogLevel.Error)); }
					}
				}
			}
		}
		
		
		/// <summary>
		/// Load the edit files for the given instrument.
		/// </summary>
		private void LoadEdits(string instrumentName)
		{
		 	foreach (string periodType in new string[] {"Day", "Minute", "Tick"})
			{
				// The lower-cased period name ("day", "minute", "tick") names the folder, and the
				// instrument name is appended as a subdirectory.
				DirectoryInfo dir = new DirectoryInfo(VeltaLia.Cbi.Core.DbDir + periodType.ToLower() + "\\" + instrumentName);
				if (dir.Exists)
				{
					foreach (FileInfo file in dir.GetFiles("*.nte"))
					{
						if (dataSeriesTree.Nodes.IndexOf(instrumentName) < 0) continue;
						
						Infragistics.Win.UltraWinTree.UltraTreeNode instrumentNode = dataSeriesTree.Nodes[instrumentName];
						instrumentNode.Nodes.Override.Sort = SortType.Descending;
															
						string[] keyParts = file.Name.Split('.');
						try
						{
							if (keyParts.Length != 2)
							{
								LogEventArgs.ProcessEventArgs(new LogEventArgs("Data.HistoricalDataManager.LoadEdits: Corrupt data file encountered: " + file.FullName, LogLevel.Error));
								continue;
							}
							
							PeriodType key_periodType = (PeriodType) Enum.Parse(typeof(PeriodType), periodType);
							Instrument key_instrument	= ExternalAdapter.GetInstrument(instrumentNode.RootNode.Text);
							MarketDataType key_marketType = (MarketDataType) Enum.Parse(typeof(MarketDataType), keyParts[0]);
							BarsEditCollection barsCollection = new BarsEditCollection(file.FullName);
							// Unlike the all-instrument overload, this one adds the collection
							// without first checking for an existing entry; a failing Add is
							// caught and logged below.
							barsEditDictionary.Add(key_instrument, key_marketType, key_periodType, barsCollection);
							
							Infragistics.Win.UltraWinTree.UltraTreeNode periodMarketTreeNode = null;
							if (instrumentNode.Nodes.IndexOf(instrumentNode.Key + "|Edit") < 0)
								periodMarketTreeNode = instrumentNode.Nodes.Add(instrumentNode.Key + "|Edit", "Edit Logs");
							else
								periodMarketTreeNode = instrumentNode.Nodes[instrumentNode.Key + "|Edit"];
							periodMarketTreeNode.Reposition(instrumentNode.Nodes, instrumentNode.Nodes.Count - 1);
							
							
							Infragistics.Win.UltraWinTree.UltraTreeNode periodTypeTreeNode = null;
							if (periodMarketTreeNode.Nodes.IndexOf(periodMarketTreeNode.Key + "|" + periodType) >= 0)
								periodTypeTreeNode = periodMarketTreeNode.Nodes[periodMarketTreeNode.Key + "|" + periodType];
							else
								periodTypeTreeNode = periodMarketTreeNode.Nodes.Insert(0, periodMarketTreeNode.Key + "|" + periodType, periodType);
							periodTypeTreeNode.Override.NodeAppearance.Image = 0;
							periodTypeTreeNode.Nodes.Override.Sort = SortType.Ascending;

							ArrayList editFileInfoArrayList = new ArrayList();
							if (nodeKey2FileInfo.Contains(periodTypeTreeNode.Key))
								editFileInfoArrayList = (ArrayList) nodeKey2FileInfo[periodTypeTreeNode.Key];
							editFileInfoArrayList.Add(file);
							if (nodeKey2FileInfo.Contains(periodTypeTreeNode.Key))
								nodeKey2FileInfo[periodTypeTreeNode.Key] = editFileInfoArrayList;
							else
								nodeKey2FileInfo.Add(periodTypeTreeNode.Key, editFileInfoArrayList);
						}
						catch (Exception ex) { VeltaLia.Cbi.LogEventArgs.ProcessEventArgs(new LogEventArgs("Data.HistoricalDataManager.LoadEdits: Error creating File Structure node: " + ex.Message, LogLevel.Error)); }
					}
				}
			}
		}
		
		
		/// <summary>
		/// Loads the export tree with instruments that have binary files
		/// </summary>
		private void LoadExportTree()
		{
			// The wait cursor is restored once every folder has been scanned.
			Cursor previousCursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;
			
			// The comparer is removed during the bulk load, and the InstrumentNodeSorting comparer
			// is attached only after all nodes exist.
			exportTree.Nodes.Override.SortComparer = null;
			foreach (string periodType in new string[] {"Day", "Minute", "Tick"})
			{
				foreach (DirectoryInfo dir in new DirectoryInfo(VeltaLia.Cbi.Core.DbDir + periodType.ToLower()).GetDirectories())
				{
					Instrument instrument;
					
					// Instruments are resolved once per folder name and cached. A null result is
					// cached as well, so an unknown name is skipped later without another
					// GetInstrument call.
					if (!treeInstruments.Contains(dir.Name))
					{
						instrument = ExternalAdapter.GetInstrument(dir.Name);
						treeInstruments.Add(dir.Name, instrument);
					}
					else
						instrument = (Instrument) treeInstruments[dir.Name];
						
					if (instrument == null) continue;
					
					bool bFound = false;
					// An instrument qualifies if at least one of its day, minute or tick folders
					// holds .ntd files; the search stops at the first one found.
					foreach (string dataPeriod in new string[] {"Day", "Minute", "Tick"})
					{
						DirectoryInfo marketDir = new DirectoryInfo(VeltaLia.Cbi.Core.DbDir + dataPeriod.ToLower() + "\\" + dir.Name);
						if (marketDir.Exists && marketDir.GetFiles("*.ntd").Length > 0)
						{
							bFound = true;
							break;
						}
					}
						
					if (!bFound) continue;
						
					// The same instrument folder can appear under several periods, so an existing
					// node is reused instead of being added again.
					Infragistics.Win.UltraWinTree.UltraTreeNode instrumentTreeNode = 
						(exportTree.Nodes.IndexOf(dir.Name) >= 0) ? 
						exportTree.Nodes[dir.Name] : 
						exportTree.Nodes.Add(dir.Name, dir.Name);
					
					// CheckOnExpand shows the expansion indicator until the node is first
					// expanded, then reflects whether it has children.
					instrumentTreeNode.Override.ShowExpansionIndicator = ShowExpansionIndicator.CheckOnExpand;
					instrumentTreeNode.Override.NodeAppearance.Image = 1;
							
					instrumentTreeNode.Nodes.Override.NodeAppearance.Image = 0;
				}
			}
			
			Cursor.Current = previousCursor;
			
			exportTree.Nodes.Override.SortComparer = new InstrumentNodeSorting(exportTree.Name);
			exportTree.Nodes.Override.Sort = SortType.None;
		}
		
		
		/// <summary>
		/// Loads the instrument tree with instruments that have binary files
		/// </summary>
		private void LoadInstruments()
		{
			Cursor previousCursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;
			
			dataSeriesTree.Nodes.Override.SortComparer = null;
			foreach (string periodType in new string[] {"Day", "Minute", "Tick"})
			{
				foreach (DirectoryInfo dir in new DirectoryInfo(VeltaLia.Cbi.Core.DbDir + periodType.ToLower()).GetDirectories())
				{
					// Instruments already in the tree are skipped before any lookup, which also
					// lets this method run again without creating duplicate nodes.
					if (dataSeriesTree.Nodes.IndexOf(dir.Name) >= 0) continue;
					
					Instrument instrument;
					
					if (!treeInstruments.Contains(dir.Name))
					{
						instrument = ExternalAdapter.GetInstrument(dir.Name);
						treeInstruments.Add(dir.Name, instrument);
					}
					else
						instrument = (Instrument) treeInstruments[dir.Name];
						
					if (instrument == null) continue;
					
					bool bFound = false;
					foreach (string dataPeriod in new string[] {"Day", "Minute", "Tick"})
					{
						// Builds the same path as LoadExportTree: DbDir, then the lower-cased
						// period, then the instrument folder name.
						DirectoryInfo marketDir = new DirectoryInfo(string.Format("{0}{1}\\{2}", VeltaLia.Cbi.Core.DbDir, dataPeriod.ToLower(), dir.Name));
						if (marketDir.Exists && marketDir.GetFiles("*.ntd").Length > 0)
						{
							bFound = true;
							break;
						}
					}
						
					if (!bFound) continue;
						
					// No existence check is needed here because present nodes were already skipped
					// above.
					Infragistics.Win.UltraWinTree.UltraTreeNode instrumentTreeNode = dataSeriesTree.Nodes.Add (dir.Name, dir.Name);
					instrumentTreeNode.Override.ShowExpansionIndicator = ShowExpansionIndicator.CheckOnExpand;
					instrumentTreeNode.Override.NodeAppearance.Image = 1;
							
					instrumentTreeNode.Nodes.Override.NodeAppearance.Image = 0;
				}
			}
			
			Cursor.Current = previousCursor;
			
			dataSeriesTree.Nodes.Override.SortComparer = new InstrumentNodeSorting(dataSeriesTree.Name);
			// Sort is set to None once the comparer is in place.
			dataSeriesTree.Nodes.Override.Sort = SortType.None;
		}
		
		
		/// <summary>
		/// Triggered when the Abort button is pressed.
		/// </summary>
		private void OnAbortReload(object sender, EventArgs e)
		{
			if (reloadInProgress)
			{
				// The reloader is only sent a stop request through its abort flag, and the label
				// returns to reloadString at once.
				barsReloader.abort = true;
				reloadInProgress = false;
				lblReloadAll.Text = reloadString;
			}			
			// The buttons are reset even when no reload was running, so the form always returns to
			// its idle state.
			btnReloadAll.Enabled	 = true;
			btnAbortReload.Visible = false;
		}


		/// <summary>
		/// Triggered when a tree node is activated
		/// </summary>
		private void OnAfterActivateDownloadTree(object sender, Infragistics.Win.UltraWinTree.NodeEventArgs e)
		{
			// Download is enabled only when at least one market type box, at least one period box
			// and an active node are all present; for example, Bid plus Minute with a node
			// selected enables it, but with no period box checked it stays off.
			if (
					(	!cbxAsk.Checked && 
						!cbxBid.Checked && 
						!cbxLast.Checked) ||
					(	!cbxTick.Checked && 
						!cbxMinute.Checked && 
						!cbxDay.Checked) ||
					 downloadTree.ActiveNode == null)
			{ 
				btnDownload.Enabled = false;
				return;
			}
			btnDownload.Enabled = true;
		}
		
		
		/// <summary>
		/// Triggered when a tree node is activated
		/// </summary>
		private void OnAfterActivateExportTree(object sender, Infragistics.Win.UltraWinTree.NodeEventArgs e)
		{
			// Export needs an active node at least two levels deep whose key has at least five
			// '|'-separated parts; anything shallower disables the button.
			if (exportTree.ActiveNode != null && exportTree.ActiveNode.Level >= 2 && exportTree.ActiveNode.Key.Split('|').Length >= 5)
				btnExport.Enabled = true;
			else
				btnExport.Enabled = false;
		}	
		
		
	}
	
}
