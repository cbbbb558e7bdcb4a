#region Using declarations
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Infragistics.Win.UltraWinGrid.ExcelExport;
using Infragistics.Win;
using Infragistics.Win.UltraWinGrid;
using Infragistics.Win.UltraWinTree;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui;
using Globals = VeltaLia.Cbi.Globals;
using VeltaLia.Gui.Grid;

#endregion

namespace VeltaLia.Data
{
	/// <summary>
	/// Interacts with locally saved historical data.  Users can see the actual data, edit it, exclude it and undo those edits.
	/// Users can also export data, import data and reload data.
	/// </summary>
	public partial class HistoricalDataManager : Form, VeltaLia.Gui.IWorkspacePersistance
	{
		/// <summary>
		/// Removes all changes that have been made to this data
		/// </summary>
		private void OnRemoveRowChanges(object sender, EventArgs e)
		{			
			if (grdEdit.ActiveRow == null)
				return;

			BarsEdit barsEditToRemove = RetrieveBarsEdit(grdEdit.ActiveRow, currentPeriodType);

			if (barsEditToRemove == null)
				return;
		
			// If true, we are removing all changes to the data for a selected Instrument/Periodtype/Bar Type from the data manager
			if (editNode)
			{
				DialogResult result = MessageBox.Show("Permanently remove changes?", "Remove Changes", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
				if (result != DialogResult.Yes)
					return;

				MarketDataType marketDataType = (MarketDataType) Enum.Parse(typeof(MarketDataType), grdEdit.ActiveRow.Cells["Type"].Value.ToString());

				if (currentPeriodType == PeriodType.Tick)
				{
					ArrayList toRemove = new ArrayList();
					ArrayList excludedRowsToRemove = new ArrayList();
		
					toRemove.Add(barsEditToRemove);
					excludedRowsToRemove.Add(grdEdit.ActiveRow);
					
					// Tick edits are matched by original time and original price, so several edits
					// can share one original tick. All of them are gathered here so that removing
					// one also removes its siblings, both on disk and in the grid.
					foreach (BarsEdit be in barsEditCollection) 
					{
						if (be.OriginalTime == barsEditToRemove.OriginalTime &&
							be.OriginalOpen == barsEditToRemove.OriginalOpen &&
							be != barsEditToRemove)
						{
							toRemove.Add(be);

							// now look for any outstanding rows that have not been accounted for
							foreach (UltraGridRow row in grdEdit.Rows)
							{
								if ((DateTime) row.Cells["Time"].Value == be.Time &&
									(double) row.Cells["Price"].Value == be.Open &&
									(!(row.Cells["Status"].Value is DBNull)) &&
									((string)row.Cells["Status"].Value == "Changed") &&
									!excludedRowsToRemove.Contains(row))
								{
									// A row is claimed once only; the excluded list keeps two
									// edits with the same current time and price from deleting the
									// same grid row twice.
									excludedRowsToRemove.Add(row);
									break;
								}										
							}
						}									
					}

					// The original data is rewritten for every edit first and the edits are
					// dropped afterwards, because the rewrite needs each edit's original values.
					for (int i = 0; i < toRemove.Count; i++)
						RewriteOriginalData(currentInstrument, marketDataType, currentPeriodType, (BarsEdit) toRemove[i]);

					for (int i = 0; i < toRemove.Count; i++)
						barsEditCollection.Remove((BarsEdit) toRemove[i]);
					
					for (int i = 0; i < excludedRowsToRemove.Count; i++)	
						((UltraGridRow) excludedRowsToRemove[i]).Delete(false);

					// In the edit node the change is written to disk at once, unlike the per-bar
					// path below, which waits for the save button.
					barsEditCollection.Write(BarsEditCollection.GetFileName(currentPeriodType, marketDataType, currentInstrument));
				}
				else
				{
					RewriteOriginalData(currentInstrument, marketDataType, currentPeriodType, barsEditToRemove);
					barsEditCollection.Remove(barsEditToRemove);
					barsEditCollection.Write(BarsEditCollection.GetFileName(currentPeriodType, marketDataType, currentInstrument));
					grdEdit.ActiveRow.Delete(false);
				}
			}
			else // Removing changes to a particular bar, this is called if we are working with a Bid, Ask, or Last node
			{
				// SAVES ONLY APPLY TO A SESSION BECAUSE THE DATA WILL REMAIN IN THE SESSION GRID
				// DATA IS NOT SAVED TO DISK HERE, BUT RATHER UPON OnSaveEditsClick!
				// Because of this, we need to reload the full edit collection from disk
				grdEdit.BeforeCellUpdate -= new BeforeCellUpdateEventHandler(OnBeforeCellUpdate);
				grdEdit.AfterCellUpdate -= new CellEventHandler(OnAfterCellUpdate);
				
				if (currentPeriodType == PeriodType.Tick)
				{
					UltraGridRow row = grdEdit.ActiveRow;
					for (int i = 0; i < row.Cells.Count; i++) 
					{
						row.Cells[i].Appearance.ResetBackColor();
						row.Cells[i].Appearance.ResetForeColor();
						row.Cells[i].ToolTipText = string.Empty;
					}
					row.Cells["Date"].Value		= barsEditToRemove.OriginalTime;
					row.Cells["Time"].Value		= barsEditToRemove.OriginalTime;
					row.Cells["Price"].Value	= barsEditToRemove.OriginalOpen;
					row.Cells["Volume"].Value	= barsEditToRemove.OriginalVolume;
					row.Cells["Status"].Value	= string.Empty;
				
					ArrayList toRemove = new ArrayList();
					toRemove.Add(barsEditToRemove);
					
					// need to get these before deleting
					foreach (BarsEdit be in barsEditCollection)
					{
						if (be.OriginalTime == barsEditToRemove.OriginalTime &&
							be.OriginalOpen == barsEditToRemove.OriginalOpen &&
							be != barsEditToRemove)
						{
							toRemove.Add(be);

							// now look for any outstanding rows that have not been accounted for
							foreach (UltraGridRow r in grdEdit.Rows)
							{
								if ((DateTime) r.Cells["Time"].Value == be.Time &&
									(double) r.Cells["Price"].Value == be.Open &&
									(!(r.Cells["Status"].Value is DBNull)) &&
									((string)r.Cells["Status"].Value == "Changed"))
								{
									// here is an extra set we have found, reset
									r.Cells["Date"].Value		= be.OriginalTime;
									r.Cells["Time"].Value		= be.OriginalTime;
									r.Cells["Price"].Value		= be.OriginalOpen;
									r.Cells["Volume"].Value		= be.OriginalVolume;
									r.Cells["Status"].Value		= string.Empty;
									
									// The loop bound is taken from the active row, while the cells
									// of the matched row are the ones reset; both rows come from
									// the same grid band.
									for (int i = 0; i < row.Cells.Count; i++) 
									{
										r.Cells[i].Appearance.ResetBackColor();
										r.Cells[i].Appearance.ResetForeColor();
										r.Cells[i].ToolTipText = string.Empty;
									}
									break;
								}										
							}
						}									
					}

					// remove
					for (int i = 0; i < toRemove.Count; i++)
						barsEditCollection.Remove((BarsEdit) toRemove[i]);
				}
				else
				{
					for (int i = 0; i < grdEdit.ActiveRow.Cells.Count; i++) 
					{
						grdEdit.ActiveRow.Cells[i].Appearance.ResetBackColor();
						grdEdit.ActiveRow.Cells[i].Appearance.ResetForeColor();
						grdEdit.ActiveRow.Cells[i].ToolTipText = string.Empty;
					}
					grdEdit.ActiveRow.Cells["Status"].Value		= string.Empty;
					grdEdit.ActiveRow.Cells["Date"].Value		= barsEditToRemove.OriginalTime;
					
					// Day bars carry no time column, so only the date is restored for them.
					if (currentPeriodType != PeriodType.Day)
						grdEdit.ActiveRow.Cells["Time"].Value		= barsEditToRemove.OriginalTime;

					if (currentPeriodType != PeriodType.Day)
					{
						// Minute bars restore the full open, high, low and close, while other
						// intraday types restore only the single price taken from the original
						// open.
						if (currentPeriodType == PeriodType.Minute)
						{
							grdEdit.ActiveRow.Cells["Open"].Value		= barsEditToRemove.OriginalOpen;
							grdEdit.ActiveRow.Cells["High"].Value		= barsEditToRemove.OriginalHigh;
							grdEdit.ActiveRow.Cells["Low"].Value			= barsEditToRemove.OriginalLow;
							grdEdit.ActiveRow.Cells["Close"].Value		= barsEditToRemove.OriginalClose;
						}
						else
							grdEdit.ActiveRow.Cells["Price"].Value		= barsEditToRemove.OriginalOpen;
					}
					else
					{
						grdEdit.ActiveRow.Cells["Open"].Value		= barsEditToRemove.OriginalOpen;
						grdEdit.ActiveRow.Cells["High"].Value		= barsEditToRemove.OriginalHigh;
						grdEdit.ActiveRow.Cells["Low"].Value			= barsEditToRemove.OriginalLow;
						grdEdit.ActiveRow.Cells["Close"].Value		= barsEditToRemove.OriginalClose;
					}
					grdEdit.ActiveRow.Cells["Volume"].Value		= barsEditToRemove.OriginalVolume;

					// remove
					barsEditCollection.Remove(barsEditToRemove);
				}

				grdEdit.AfterCellUpdate += new CellEventHandler(OnAfterCellUpdate);
				grdEdit.BeforeCellUpdate += new BeforeCellUpdateEventHandler(OnBeforeCellUpdate);
				// Edits made here stay in memory, so the save button is enabled to let them reach
				// disk.
				btnSaveEdits.Enabled = isModified = true;
			}
		}

		/// <summary>
		/// Removes any exclusions done in this data
		/// </summary>
		private void OnRemoveRowExclusion(object sender, EventArgs e)
		{
			if (grdEdit.ActiveRow == null)
				return;

			BarsEdit barsEditToRemove = RetrieveBarsEdit(grdEdit.ActiveRow, currentPeriodType);

			if (barsEditToRemove == null)
				return;

			// If true, we are removing all changes to the data for a selected Instrument/Periodtype/Bar Type from the data manager
			if (editNode)
			{
				DialogResult result = MessageBox.Show("Remove Exclusion?", "Remove Exclusion", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
				if (result != DialogResult.Yes)
					return;

				MarketDataType marketDataType = (MarketDataType) Enum.Parse(typeof(MarketDataType), grdEdit.ActiveRow.Cells["Type"].Value.ToString());

				RewriteOriginalData(currentInstrument, marketDataType, currentPeriodType, barsEditToRemove);
				barsEditCollection.Remove(barsEditToRemove);
				barsEditCollection.Write(BarsEditCollection.GetFileName(currentPeriodType, marketDataType, currentInstrument));

				if (currentPeriodType == PeriodType.Tick)
				{
					// RetrieveBarsEdit is called again until it returns null, so every tick edit
					// still matching the row's time and price is rewritten and dropped. The grid
					// is then reloaded rather than patched row by row.
					barsEditToRemove = RetrieveBarsEdit(grdEdit.ActiveRow, currentPeriodType);

					// NEW we need to remove barsEdit items with a time stamp and price in the excluded row
					while (barsEditToRemove != null)
					{
						RewriteOriginalData(currentInstrument, marketDataType, currentPeriodType, barsEditToRemove);
						barsEditCollection.Remove(barsEditToRemove);
						barsEditCollection.Write(BarsEditCollection.GetFileName(currentPeriodType, marketDataType, currentInstrument));
				
						barsEditToRemove = RetrieveBarsEdit(grdEdit.ActiveRow, currentPeriodType);
					}
					LoadEditGrid();
					return;
				}
				else
					grdEdit.ActiveRow.Delete(false);
			}
			else
			{
				grdEdit.AfterCellUpdate -= new CellEventHandler(OnAfterCellUpdate);
				grdEdit.BeforeCellUpdate -= new BeforeCellUpdateEventHandler(OnBeforeCellUpdate);
			
				if (currentPeriodType == PeriodType.Tick)
				{
					// we mark what rows have been reset so we dont reset others
					ArrayList rowsToReset = new ArrayList();
					rowsToReset.Add(grdEdit.ActiveRow);							// at the least, reset the impacted row

					// On the first pass the active row is already in the reset list, so the row
					// search is skipped and only the edit itself is removed.
					bool first = true;
					while (barsEditToRemove != null)
					{
						for (int i = 0; i < grdEdit.Rows.Count; i++)
						{
							if (first)
								break;
							// make sure this row hasnt been reset
							if (rowsToReset.Contains(grdEdit.Rows[i]))
								continue;
						
							if (barsEditToRemove.Time == (DateTime) grdEdit.Rows[i].Cells["Time"].Value &&
								barsEditToRemove.Open == (grdEdit.Rows[i].Cells["Price"].Value is DBNull ? double.MaxValue : (double) grdEdit.Rows[i].Cells["Price"].Value))
							{
								rowsToReset.Add(grdEdit.Rows[i]);
								break;
							}
						}
						first = false;

						barsEditCollection.Remove(barsEditToRemove);
						// Each pass removes the matched edit from the collection, so the next
						// lookup finds another edit or null and the loop ends.
						barsEditToRemove = RetrieveBarsEdit(grdEdit.ActiveRow, currentPeriodType);
					}
					
					for (int i = 0; i < rowsToReset.Count; i++)
					{
						((UltraGridRow) rowsToReset[i]).Cells["Status"].Value = string.Empty;
						((UltraGridRow) rowsToReset[i]).Appearance.ResetBackColor();
					}
				}
				else
				{
					grdEdit.ActiveRow.Cells["Status"].Value		= string.Empty;
					grdEdit.ActiveRow.Appearance.ResetBackColor();
					barsEditCollection.Remove(barsEditToRemove);
				}
				grdEdit.AfterCellUpdate += new CellEventHandler(OnAfterCellUpdate);
				grdEdit.BeforeCellUpdate += new BeforeCellUpdateEventHandler(OnBeforeCellUpdate);
				btnSaveEdits.Enabled = isModified = true;
			}

			// Once no edits and no pending creations remain, the save button follows isModified
			// instead of being left enabled.
			if (barsEditCollection.Count == 0 && listindex2BarsEditCreate.Count == 0)
				btnSaveEdits.Enabled = isModified;
		}

		/// <summary>
		/// Builds the data file of the selected tree node
		/// </summary>
		private void OnRemoveTreeNode(object sender, EventArgs e)
		{
			if (dataSeriesTree.ActiveNode == null)
				return;

			string[] nodeKey	= dataSeriesTree.ActiveNode.Key.ToString().Split('|');
			FileInfo tbf;

			tbf = new FileInfo(VeltaLia.Cbi.Core.DbDir + nodeKey[0] + "\\" + nodeKey[1] + ".ntd");
		}

		/// <summary>
		/// Removes all changes that have been made to this data
		/// </summary>
		private void OnRemoveTreeNodeChanges(object sender, EventArgs e)
		{	
			if (dataSeriesTree.ActiveNode == null)
				return;
			
			currentNodeKey	= dataSeriesTree.ActiveNode.Key.Split('|');
				
			// Only keys with at least three parts carry a period type at index 2; shorter keys
			// belong to higher tree levels and have nothing to remove.
			if (currentNodeKey.Length < 3)
				return;
			
			DialogResult result = MessageBox.Show("Remove all edits?", "Remove Edits", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
			if (result == DialogResult.No)
				return;

			Instrument instrument = ExternalAdapter.GetInstrument(currentNodeKey[0]);
			PeriodType periodType = (PeriodType) Enum.Parse(typeof(PeriodType), currentNodeKey[2]);
			ArrayList barsEditList		= new ArrayList();
			MarketDataType[] marketDataTypes = {MarketDataType.Ask, MarketDataType.Bid, MarketDataType.Last};
			
			// Ask, bid and last each have their own edit collection and file, so every type is
			// undone and written in turn.
			for (int j = 0; j < marketDataTypes.Length; j++)
			{
				MarketDataType marketDataType = marketDataTypes[j];
				BarsEditCollection besc = null;
				// A missing collection for a type throws from the dictionary lookup. The exception
				// is swallowed so the other types are still processed; besc then stays null but
				// the list is empty, so the loop below does not run.
				try 
				{
					besc = barsEditDictionary[instrument, marketDataType, periodType];				
				
					foreach (BarsEdit be in besc) 
						barsEditList.Add(be);
				} 
				catch {}

				// The edits are copied to a list first because removing them from besc while
				// enumerating it would break the enumeration.
				for (int i = 0; i < barsEditList.Count; i++)
				{
					DateTime time = ((BarsEdit) barsEditList[i]).Time;
					
					RewriteOriginalData(instrument, marketDataType, periodType, (BarsEdit) barsEditList[i]);
					besc.Remove((BarsEdit) barsEditList[i]);
				
					// The file is rewritten after every single removal, so an interruption leaves
					// disk consistent with the edits already undone.
					besc.Write(BarsEditCollection.GetFileName(periodType, marketDataType, instrument));
				}
				barsEditList.Clear();
			}
			
			// Every edit is written to disk here, so nothing is left pending and saving is turned
			// off.
			btnSaveEdits.Enabled = isModified = false;
			LoadEditGrid();	
			LoadEdits();
		}

		/// <summary>
		/// Saves edits to this data
		/// </summary>
		private void OnSaveEdits(object sender, EventArgs e)
		{
			SaveEdits();
		}

		/// <summary>
		/// Changes the inline help file
		/// </summary>
		private void OnTabControlSelectedIndexChanged(object sender, EventArgs e)
		{
			if (tabControl.SelectedTab == tbcDownload)
				helpKeyWord = "Download.htm";
			else if (tabControl.SelectedTab == tbcEdit)
				helpKeyWord = "Editing.htm";
			else if (tabControl.SelectedTab == tbcExport)
				helpKeyWord = "Exporting.htm";
			else if (tabControl.SelectedTab == tbcImport)
				helpKeyWord = "Importing.htm";
			else if (tabControl.SelectedTab == tbcReload)
				helpKeyWord = "Download.htm";

			Cursor oldCursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;
			
			// Editing Tab
			if (tabControl.SelectedIndex == 2)
			{
				btnSaveEdits.Visible = true;
				if (dataSeriesTree.Nodes.Count == 0)
					LoadInstruments();
			}
			else
				btnSaveEdits.Visible = false;
			
			// The export and download trees are filled lazily, only when their tab is first shown
			// while empty.
			if (tabControl.SelectedIndex == 1 && exportTree.Nodes.Count == 0)
				LoadExportTree();
			else if (tabControl.SelectedIndex == 3 && downloadTree.Nodes.Count == 0)
				LoadDownloadTree();

			// Reload Tab
			if (tabControl.SelectedIndex == 4)
			{
				bool enableReload = false;
				// A connection that is connected or has lost its connection, and offers daily,
				// minute or tick bars, is enough to allow a reload. The collection is locked while
				// it is read.
				lock (Globals.Connections)
					foreach (Connection connection in Globals.Connections)
						if ((connection.Status == ConnectionStatus.Connected ||
							connection.Status == ConnectionStatus.ConnectionLost) &&
							(Array.IndexOf(connection.Features, Feature.BarsDaily) >= 0
							|| Array.IndexOf(connection.Features, Feature.Bars1Minute) >= 0
							|| Array.IndexOf(connection.Features, Feature.BarsTick) >= 0))
						{
							enableReload = true;
							break;
						}
				// While a reload runs, the button is left as it is so it cannot be re-enabled
				// mid-reload.
				if (!reloadInProgress)
					btnReloadAll.Enabled = enableReload;
			}
			
			Cursor.Current = oldCursor;
		}

		/// <summary>
		/// Determines which parts of the context menu are visible on the tree
		/// </summary>
		private void OnTreeContextMenuPopup(object sender, EventArgs e)
		{
			if (dataSeriesTree.ActiveNode == null)
				return;

			dataSeriesTree.ContextMenu.MenuItems[0].Visible = false;
			dataSeriesTree.ContextMenu.MenuItems[1].Visible = false;

			// Nodes below level 1 whose key's second part is "Edit" get the remove-edits item;
			// other non-edit nodes get item 0.
			if (dataSeriesTree.ActiveNode.Level > 1 && dataSeriesTree.ActiveNode.Key.Split('|')[1] == "Edit")
				dataSeriesTree.ContextMenu.MenuItems[1].Visible = true;
			else if (!dataSeriesTree.ActiveNode.Key.Contains("Edit"))
				dataSeriesTree.ContextMenu.MenuItems[0].Visible = true;
		}

		#region IWorkspacePersistance Member

		/// <summary>
		/// Calls the saved dialog position element that has been read from the saved workspace file
		/// </summary>
		public void Restore(XmlDocument document, XmlElement element)
		{
			foreach(XmlNode node in element)
			{			
				if (node.Name == "Location")
				{
					// The location is stored as "x;y" in the first child node, for example
					// "120;80" places the window at x 120, y 80.
					string[] location = node.ChildNodes[0].InnerText.Split(';');
					SetDesktopLocation(int.Parse(location[0]), int.Parse(location[1]));
				}
			}
		}

		#endregion

		/// <summary>
		/// Returns the proper barsEdit row given the hidden columns datatable
		/// </summary>
		private BarsEdit RetrieveBarsEdit(UltraGridRow row, PeriodType periodType)
		{
			BarsEdit barsEdit = null;

			// avoid unnecessary compiles here as the edit collection at this point will always be the proper BarType
			if (editNode)
				barsEditCollection = barsEditDictionary[currentInstrument, (MarketDataType) Enum.Parse(typeof(MarketDataType), row.Cells["Type"].Value.ToString()), currentPeriodType];

			for (int i = 0; i < barsEditCollection.Count; i++)
			{
				BarsEdit be = barsEditCollection[i];

				// Minute bars match on time, day bars on date only, and ticks on both time and
				// price, because several ticks can share one timestamp.
				switch(periodType)
				{
					case PeriodType.Minute:
					{
						if (be.Time == (DateTime) row.Cells["Time"].Value)
							barsEdit = be;
						break;
					}
					case PeriodType.Day:
					{
						if (be.Time == (DateTime) row.Cells["Date"].Value)
							barsEdit = be;
						break;
						
					}
					case PeriodType.Tick:
					{
						if (be.Time == (DateTime) row.Cells["Time"].Value)
						{
							if (be.Open == (row.Cells["Price"].Value is DBNull ? double.MaxValue : (double) row.Cells["Price"].Value))
								barsEdit = be;
						}
						break;
					}
				}
				
				// The first match wins, so with duplicate keys the earliest edit in the collection
				// is returned.
				if (barsEdit != null)
					break;
			}
			
			return barsEdit;
		}
	}
}
