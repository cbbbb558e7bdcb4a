/*
 * Handlers for the historical data form's spreadsheet export, text export, import, load-time setup
 * and grid editing. The spreadsheet export writes the edit grid to a temporary .xls file and opens
 * it. The text export reads data type and period from the selected export tree node's '|' key,
 * then requests bars from the repository with OnBar as the callback. Loading builds the import
 * format list, wires tree and checkbox events and maps time zone display names to zones, which
 * OnImport later reads. The edit handlers act on each grid row's Status and share
 * currentInstrument, currentPeriodType, barsEditCollection, listindex2BarsEditCreate and editNode.
 */
#region Using declarations
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using Infragistics.Shared;
using Infragistics.Win;
using Infragistics.Win.UltraWinTree;
using Infragistics.Win.UltraWinGrid;
using Infragistics.Win.UltraWinGrid.ExcelExport;
using VeltaLia.Data;
using VeltaLia.Cbi;
using VeltaLia.Gui;
using VeltaLia.Gui.Grid;
#endregion

// This namespace holds all market data related classes
namespace VeltaLia.Data
{
	/// <summary>
	/// This class provides a user interface for managing and/or adding importing historical data.
	/// </summary>
	public partial class HistoricalDataManager : Form, IWorkspacePersistance
	{
		// Genral Methods
		#region General Methods
		private void OnExcelExport(object sender, EventArgs e)
		{
			// The worksheet limit here is 65535 rows, and going over it only warns. The export
			// still runs and the exporter truncates the data. For example, a 70000-row grid
			// reports that 4465 rows will be cut.
			if (grdEdit.Rows.Count > 65535)
				MessageBox.Show(string.Format(@"Maximum rows for Excel worksheet exceeded. Data will be truncated by {0} rows.", grdEdit.Rows.Count - 65535), @"Maximum Row Export Exceeded", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

			// This path is built the same way as the one passed to Export below, so the file
			// opened afterwards is the one just written.
			String fileName = Path.GetTempPath() + "\\"+ VeltaLia.Gui.Globals.ToFileName(grdEdit.PrintPageHeader) + ".xls";

			// The sort indicator is set to ascending so the exported rows run oldest first, and it
			// is set back to descending at the end. Minute and tick grids sort on Time, and all
			// other periods sort on Date.
			if (currentPeriodType == PeriodType.Minute || currentPeriodType == PeriodType.Tick)
				grdEdit.DisplayLayout.Bands[0].Columns["Time"].SortIndicator = SortIndicator.Ascending;
			else
				grdEdit.DisplayLayout.Bands[0].Columns["Date"].SortIndicator = SortIndicator.Ascending;
            
			// TruncateData makes the exporter drop rows past the sheet limit instead of failing,
			// which matches the warning above.
			UltraGridExcelExporter excelExporter = new UltraGridExcelExporter();
			excelExporter.FileLimitBehaviour = FileLimitBehaviour.TruncateData;
			try
			{
				excelExporter.Export(grdEdit, Path.GetTempPath() + "\\"+ VeltaLia.Gui.Globals.ToFileName(grdEdit.PrintPageHeader) + ".xls");
			}
			catch (Exception err)
			{
				// An export error is reported, but the method still goes on to open the file and
				// restore the sort.
				MessageBox.Show("Error on exporting to Excel: " + err.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			
			// The "Open" verb on the .xls path hands the file to whatever application the shell
			// has registered for it.
			ProcessStartInfo ps = new ProcessStartInfo();
			ps.FileName = fileName;
			ps.Verb		= "Open";

			Process p	= new Process();
			p.StartInfo = ps;

			try
			{
				p.Start();
			}
			catch (Exception ex)
			{
				MessageBox.Show("Unable to start Excel or any other application to view a *.xls file: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			if (currentPeriodType == PeriodType.Minute || currentPeriodType == PeriodType.Tick)
				grdEdit.DisplayLayout.Bands[0].Columns["Time"].SortIndicator = SortIndicator.Descending;
			else
				grdEdit.DisplayLayout.Bands[0].Columns["Date"].SortIndicator = SortIndicator.Descending;
		}
        
		private void OnExportClick(object sender, EventArgs e)
		{
			// Root nodes are instruments, and only child nodes carry the data type and period in
			// their keys.
			if (exportTree.ActiveNode == null || exportTree.ActiveNode.Level == 0)
				return;

			// The root node's text is the instrument's full name, and it is resolved back to an
			// instrument here.
			Instrument derivedFrom = ExternalAdapter.GetInstrument(exportTree.ActiveNode.RootNode.Text);

			if (derivedFrom == null)
			{
				MessageBox.Show("Not a valid instrument", VeltaLia.Cbi.Globals.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			// Only the date parts are compared, so the times of day are ignored and equal dates
			// are accepted.
			if (startDateChooser.Value.Date > endDateChooser.Value.Date)
			{
				MessageBox.Show("'from' date must be smaller/equal 'to' date", VeltaLia.Cbi.Globals.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			try
			{
				// Key segment 1 is the market data type and segment 2 is the period type. A
				// malformed key makes Enum.Parse throw, and that is caught below.
				string[] temp = exportTree.ActiveNode.Key.Split('|');
				PeriodType periodType = (PeriodType) Enum.Parse(typeof(PeriodType), temp[2]);
				MarketDataType dataType = (MarketDataType) Enum.Parse(typeof(MarketDataType), temp[1]);

				SaveFileDialog saveFileDialog = new SaveFileDialog();
				// This is the suggested file name: for data type Last, it is the instrument's full
				// name followed by ".Last.txt".
				saveFileDialog.FileName = String.Format("{0}.{1}.txt", derivedFrom.FullName, dataType);
				saveFileDialog.Filter	= @"Text|*.txt";
				saveFileDialog.Title		= "Export Historical Data";

				if (saveFileDialog.ShowDialog() == DialogResult.OK)
				{
					if (saveFileDialog.FileName == "")
					{
						MessageBox.Show("You must select a file name", VeltaLia.Cbi.Globals.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
						Enabled = true;
						return;
					}

					// The chosen path is kept in a field for the bar callback. The tree, export
					// button and panel are disabled while the request is in flight.
					exportSaveFileName = saveFileDialog.FileName;
					exportTree.Enabled = false;
					btnExport.Enabled = false;
					panel8.Enabled = false;

					// Intraday periods move the end date forward one day, so the request covers
					// the whole last day. Picking day D as the end therefore asks for data up to
					// midnight starting day D+1. Daily bars use the end date as is.
					DateTime tmpTo = periodType == PeriodType.Day ? endDateChooser.Value.Date : endDateChooser.Value.Date.AddDays(1);
					// The progress form is set up before the request, and DoEvents lets it paint
					// before the bar load starts.
					VeltaLia.Gui.Globals.Progress.Initialize(0, false, null);
					VeltaLia.Gui.Globals.Progress.Message = "Retrieving export data...";
					Application.DoEvents();  // enables progress form update to be called during data load below
					// Bars are looked up in the local repository only, using the global split and
					// dividend adjustment settings. Each bar is delivered to OnBar.
					derivedFrom.RequestBars(null, new Period(periodType, 1, dataType), startDateChooser.Value.Date, tmpTo, Bars.SplitAdjust, Bars.DividendAdjust, false, LookupPolicy.Repository, new BarUpdateEventHandler(OnBar), null, null, VeltaLia.Cbi.Globals.MaxDate, VeltaLia.Cbi.Globals.MaxDate, null, VeltaLia.Cbi.Globals.MinDate, null, false, false);
				}
			}
			catch (Exception ex)
			{
				Enabled = true;
				MessageBox.Show(ex.Message, VeltaLia.Cbi.Globals.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
        
		private void OnExportTreeDoubleClick(object sender, EventArgs e)
		{
			// Date ranges are only read from nodes at level 2 or deeper whose keys have at least
			// five segments.
			if (exportTree.ActiveNode == null || exportTree.ActiveNode.Level < 2)
				return;

			string[] nodeKey = exportTree.ActiveNode.Key.Split('|');
			if (nodeKey.Length < 5)
				return;

			// Segments 3 and 4 hold the start and end times. The literal "00" in the format means
			// that each must be written with minute zero, and parsing uses the invariant culture.
			startDateChooser.Value = DateTime.ParseExact(nodeKey[3],"yyyyMMddHH00", CultureInfo.InvariantCulture);
			endDateChooser.Value  = DateTime.ParseExact(nodeKey[4],"yyyyMMddHH00", CultureInfo.InvariantCulture);
		}

		private void OnFormClosing(object sender, FormClosingEventArgs e)
		{
			// A visible processing label means a download is running. Only a close started by the
			// user is blocked, and other close reasons go ahead.
			if (lblProcessing.Visible && e.CloseReason == CloseReason.UserClosing)
			{
				MessageBox.Show("Download in Progress. To abort please do so in the Control Center.", "Download in progress...", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				e.Cancel = true;
				return;
			}

			// An enabled save button means there are pending edits. The dialog offers only Yes,
			// which saves, or No, which undoes them.
			if (grdEdit.Rows.Count > 0 && this.btnSaveEdits.Enabled)
			{
				DialogResult dr = MessageBox.Show("Save data changes?", "Save Data Changes", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
				if (dr == DialogResult.Yes)
					SaveEdits();
				else if (dr == DialogResult.No)
					UndoRecentChanges();
			}

			// The form's layout is written to the current workspace document before the global
			// reference is cleared.
			WorkspaceOptions.SaveSingletonForm(WorkspaceOptions.GetCurrentDocument(), this, true);

			// set single instance variable to null
			VeltaLia.Gui.Globals.HistoricalDataManager = null;
		}

		private void OnHelpRequested(object sender, HelpEventArgs e)
		{
			// Help opens at this form's keyword, and marking the event handled keeps it from
			// reaching parent controls.
			Help.ShowHelp(VeltaLia.Gui.Globals.DummyHelpForm, VeltaLia.Gui.Globals.HelpNameSpace, helpKeyWord);
			e.Handled = true;
		}
		#endregion

		// Load Methods
		#region Import & Generate Methods
		private void OnHistoricalDataManagerLoad(object sender, EventArgs e)
		{
			// load import service classes
			Type[] importTypes = VeltaLia.Cbi.Globals.Assemblies.GetTypes(typeof(ImportType));
			// This holds the TextImportType instance if there is one, so it can be preselected;
			// otherwise the first format in the list is selected.
			object defaultObject = null;

			foreach (Type type in importTypes)
			{
				ImportType importType = null;

				try
				{
					// Each ImportType subtype is created through its parameterless constructor. A
					// type that fails is logged and skipped, so the remaining formats still load.
					importType = type.Assembly.CreateInstance(type.FullName) as ImportType;
				}
				catch (Exception ex)
				{
					LogEventArgs.ProcessEventArgs(new LogEventArgs("Unable to create instance of class '" + type.FullName 
						+ "'. Most likely there is no default constructor defined, or the default constructor does not work correctly: " + ex.Message, LogLevel.Error));
					continue;
				}

				if (importType != null)
					this.cboFormat.Items.Add(importType);

				if (type.Name == "TextImportType")
					defaultObject = importType;
			}

			// select default object
			if (defaultObject != null)
				cboFormat.SelectedItem = defaultObject;
			else if (this.cboFormat.Items.Count > 0)
				cboFormat.SelectedIndex = 0;

            // Imports are offered for Last, Ask and Bid data only, with Last as the default.
            cboDataType.Items.Add(MarketDataType.Last);
		    cboDataType.Items.Add(MarketDataType.Ask);
			cboDataType.Items.Add(MarketDataType.Bid);

			cboDataType.SelectedItem = MarketDataType.Last;
			// Export stays disabled until an export tree node is activated.
			this.btnExport.Enabled = false;

			this.exportTree.DoubleClick += new EventHandler(OnExportTreeDoubleClick);
			this.exportTree.AfterActivate += new AfterNodeChangedEventHandler 	(OnAfterActivateExportTree);
			this.exportTree.BeforeExpand += new BeforeNodeChangedEventHandler(OnBeforeExportNodeExpand);
			this.exportTree.BeforeCollapse += new BeforeNodeChangedEventHandler(OnBeforeCollapse);
			exportTree.Override.SelectionType = Infragistics.Win.UltraWinTree.SelectType.Single; // only allow single node to be selected at a time

			// Both date ranges start as the seven days ending now.
			endDateChooser.Value		= DateTime.Now;
			startDateChooser.Value		= DateTime.Now.AddDays(-7);


			// Edit Tab
			dataSeriesTree.ContextMenu = new ContextMenu();
			dataSeriesTree.ContextMenu.MenuItems.Add(new MenuItem("Delete", new EventHandler(OnDeleteNode)));
			dataSeriesTree.ContextMenu.MenuItems.Add(new MenuItem("Remove All Edits", new EventHandler(OnRemoveTreeNodeChanges)));
			dataSeriesTree.ContextMenu.Popup 			+= new EventHandler(OnTreeContextMenuPopup);
			dataSeriesTree.AfterActivate 				+= new AfterNodeChangedEventHandler(OnAfterTreeNodeActivate);
			dataSeriesTree.BeforeExpand					+= new BeforeNodeChangedEventHandler(OnBeforeExpand);
			dataSeriesTree.BeforeCollapse 				+= new BeforeNodeChangedEventHandler(OnBeforeCollapse);
			dataSeriesTree.Override.SelectionType = Infragistics.Win.UltraWinTree.SelectType.Single; // only allow single node to be selected at a time
			// A grid with no workspace options gets a fixed key, so its layout is stored under the
			// same name every time.
			if (grdEdit.WorkspaceOptions == null)
				grdEdit.WorkspaceOptions = new WorkspaceOptions("Grid-699C1774-DA88-4960-89D4-DD2A0904A8E6");
			GridResetColumns();

			// Restore Window
			WorkspaceOptions.RestoreSingletonForm(WorkspaceOptions.GetCurrentDocument(), this, true);

			// Any change to the instrument list rebuilds the download tree.
			InstrumentList.Updated += new EventHandler(OnInstrumentListUpdated);

			// Download Tab
			downloadTree.AfterActivate += new AfterNodeChangedEventHandler 	(OnAfterActivateDownloadTree);
			downloadEndDate.Value		= DateTime.Now;
			downloadStartDate.Value		= DateTime.Now.AddDays(-7);
			this.cbxMinute.Checked		= true;
			this.cbxLast.Checked		= true;
			this.btnDownload.Enabled	= true;

			this.cbxAsk.CheckedChanged 		+= new EventHandler(OnDownloadOptionsCheckedChanged);
			this.cbxBid.CheckedChanged 		+= new EventHandler(OnDownloadOptionsCheckedChanged);
			this.cbxLast.CheckedChanged 	+= new EventHandler(OnDownloadOptionsCheckedChanged);
			this.cbxTick.CheckedChanged 	+= new EventHandler(OnDownloadOptionsCheckedChanged);
			this.cbxMinute.CheckedChanged 	+= new EventHandler(OnDownloadOptionsCheckedChanged);
			this.cbxDay.CheckedChanged		+= new EventHandler(OnDownloadOptionsCheckedChanged);

			this.reloadString				= lblReloadAll.Text;

            // populate dropdown
            foreach (DictionaryEntry de in VeltaLia.Db.Globals.TimeZoneInfos)
            {
                // Several zones can share a display name, and only the first one is added to the
                // dropdown and the map. The map is what OnImport uses to turn the selected name
                // back into a zone, and UTC is preselected when it appears.
                string timeZoneType = (de.Value as TimeZoneInfo).DisplayName;

                if (!timeZoneName2TimeZone.Contains(timeZoneType))
                {
                    this.cboTimeZone.Items.Add(timeZoneType);
                    this.timeZoneName2TimeZone.Add(timeZoneType, de.Value);
                }

                if ((de.Value as TimeZoneInfo).Id == TimeZoneInfo.Utc.Id)
                    this.cboTimeZone.SelectedItem = TimeZoneInfo.Utc.DisplayName;
            }
		}

		private void OnImport(object sender, EventArgs e)
		{
			// If no import format is selected, nothing happens.
			if (cboFormat.SelectedItem == null)
				return;

			Cursor oldCursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;

			ImportType importType = cboFormat.SelectedItem as ImportType;
			// The import tab is disabled and a wait cursor shown during the import. Both are
			// restored on the error path and on the success path.
			this.tbcImport.Enabled = false;

			try
			{
				// The time zone is found by the selected display name in the map filled at load.
				// The two checkboxes ask the importer to generate minute bars and day bars.
				importType.Import(true, (MarketDataType) cboDataType.SelectedItem, timeZoneName2TimeZone[cboTimeZone.SelectedItem] as TimeZoneInfo, cbxGenerateMinute.Checked, cbxGenerateDay.Checked);
			}
			catch (Exception ex)
			{
				MessageBox.Show("Error on importing data: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				tbcImport.Enabled = true;
				Cursor.Current = oldCursor;
				return;
			}

			// Each imported instrument is recorded in treeInstruments and merged into both trees.
			// An empty tree is left as it is.
			ArrayList instrumentList = importType.ImportedInstruments;
			for (int i = 0; i < instrumentList.Count; i++)
			{
				VeltaLia.Cbi.Instrument instrument = (VeltaLia.Cbi.Instrument) instrumentList[i];
				if (instrumentList[i] != null)
				{
					if (!treeInstruments.ContainsKey(instrument.FullName))
						treeInstruments.Add(instrument.FullName, instrument);

					if (dataSeriesTree.Nodes.Count != 0)
						if (dataSeriesTree.Nodes.IndexOf(instrument.FullName) < 0)
						{
							// A new root node checks on display whether it has children, and it
							// uses image 1 while its children use image 0.
							UltraTreeNode tmp = dataSeriesTree.Nodes.Add(instrument.FullName, instrument.FullName);
							tmp.Override.ShowExpansionIndicator = ShowExpansionIndicator.CheckOnDisplay;
							tmp.Override.NodeAppearance.Image = 1;
							tmp.Nodes.Override.NodeAppearance.Image = 0;	// attribute to all children
						}
						else
						{
							// For an instrument already in the tree, its old child nodes are
							// dropped and the expansion indicator is forced on so it still shows
							// as expandable.
							UltraTreeNode tmp = dataSeriesTree.Nodes[instrument.FullName];
							tmp.Nodes.Clear();
							tmp.Override.ShowExpansionIndicator = ShowExpansionIndicator.Always;
						}

					if (exportTree.Nodes.Count != 0)
						if (exportTree.Nodes.IndexOf(instrument.FullName) < 0)
						{
							UltraTreeNode tmp = exportTree.Nodes.Add(instrument.FullName, instrument.FullName);
							tmp.Override.ShowExpansionIndicator = ShowExpansionIndicator.CheckOnDisplay;
							tmp.Override.NodeAppearance.Image = 1;
							tmp.Nodes.Override.NodeAppearance.Image = 0;	// attribute to all children
						}
						else
						{
							UltraTreeNode tmp = exportTree.Nodes[instrument.FullName];
							tmp.Nodes.Clear();
							tmp.Override.ShowExpansionIndicator = ShowExpansionIndicator.Always;
						}
				}
			}
			if (instrumentList.Count > 0)
			{
				// The importer's list is cleared so the next import starts empty. Both trees are
				// collapsed and sorted ascending by name.
				importType.ImportedInstruments.Clear();
				dataSeriesTree.CollapseAll();
				exportTree.CollapseAll();
				dataSeriesTree.Nodes.Override.Sort = Infragistics.Win.UltraWinTree.SortType.Ascending;
				exportTree.Nodes.Override.Sort = Infragistics.Win.UltraWinTree.SortType.Ascending;
			}
            
			tbcImport.Enabled = true;
			Cursor.Current = oldCursor;
		}

		private void OnInstrumentListUpdated(object sender, EventArgs e)
		{
			LoadDownloadTree();
		}
		#endregion

		// Edit Grid Methods
		#region Edit Methods
		private void OnKeyDown(object sender, KeyEventArgs e)
		{
			// The Delete key acts on the active row's Status. A Changed row is refused, an Added
			// row is removed, an Excluded row has its exclusion undone, and any other row is
			// excluded.
			if (e.KeyCode == Keys.Delete)
			{
				// While a cell is being edited, Delete edits the cell's text rather than the row.
				if (grdEdit.ActiveCell != null && grdEdit.ActiveCell.IsInEditMode)	// row is not actually being deleted
					return;

				if (grdEdit.ActiveRow != null && !(grdEdit.ActiveRow.Cells["Status"].Value is System.DBNull)
				&& (string) grdEdit.ActiveRow.Cells["Status"].Value == "Changed")
				{
					MessageBox.Show("You cannot exclude a row that has been changed.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return;
				}
				
				if (grdEdit.ActiveRow != null && !(grdEdit.ActiveRow.Cells["Status"].Value is System.DBNull)
				&& (string) grdEdit.ActiveRow.Cells["Status"].Value == "Added")
				{
					// This keeps the cursor in place after the removal. If the last row of five
					// (index 4) is removed, row 3 becomes active; otherwise the same index now
					// points at the next row. A grid with a single row gives -1, and nothing is
					// activated.
					int tmpRow = grdEdit.ActiveRow.Index == grdEdit.Rows.Count - 1 ? grdEdit.Rows.Count - 2 : grdEdit.ActiveRow.Index;
					int tmpColumn = -1;
					if (grdEdit.ActiveCell != null)
						tmpColumn = grdEdit.ActiveCell.Column.Index;
					
					OnRemoveAddedRow(null, null);
					
					if (tmpRow >= 0)
						grdEdit.Rows[tmpRow].Activated = true;

					if (tmpRow >= 0 && tmpColumn >= 0)
						grdEdit.Rows[tmpRow].Cells[tmpColumn].Activated = true;
					return;
				}
				
				if (grdEdit.ActiveRow != null && !(grdEdit.ActiveRow.Cells["Status"].Value is System.DBNull)
				&& (string) grdEdit.ActiveRow.Cells["Status"].Value == "Excluded")
				{
					OnRemoveRowExclusion(null, null);
					return;
				}

				ExcludeDataRow(null, null);
				return;
			}

			// Ctrl+A selects every grid row, but only in edit-node mode. Masking with
			// Keys.Modifiers means Shift or Alt held as well does not match.
			if (editNode && e.KeyCode == Keys.A && (e.Modifiers & Keys.Modifiers) == Keys.Control)
				this.grdEdit.Selected.Rows.AddRange((UltraGridRow[]) this.grdEdit.Rows.All);
		}

		private void OnInstrumentTreeviewMouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Right)
				return;

			UltraTree treeView = sender as UltraTree;
			// On a right-click, the node under the pointer is selected and activated before the
			// context menu uses the active node.
			UltraTreeNode treeNode = treeView.GetNodeFromPoint(e.Location);
			if (treeNode != null)
			{
				treeNode.Selected = true;
				dataSeriesTree.ActiveNode = treeNode;
			}
		}

		private void OnReloadAll(object sender, EventArgs e)
		{
			barsReloader = new RequestBarsFromProvider(this);
			ArrayList barsList = new ArrayList();
			// When strategies are running on the affected data, the user can cancel before they
			// are restarted.
			if (barsReloader.AreStrategiesRunning(barsList))
			{
				DialogResult dr = MessageBox.Show("You have an active strategy(s) running on a chart on the Instrument selected for historical data reload. Reloading data will terminate and restart these active strategy(s). Do you wish to continue?", "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
				if (dr == System.Windows.Forms.DialogResult.No)
					return;
			}

			// The shared bar pool is locked while it is walked, and the client bars of every
			// pooled series are collected.
			lock (Bars.poolBars)
			{
				foreach (Bars pool in Bars.poolBars)
					foreach (Bars clientBar in pool.clientBars)
						barsList.Add(clientBar);
			}

			if (barsList.Count > 0)
			{
				// Each collected series becomes a request for the same instrument, period and
				// range, and all of them are reloaded from the provider together.
				ArrayList tmp = new ArrayList();
				foreach (Bars b in barsList)
					tmp.Add(new BarsRequested(b.Instrument, b.Period, b.From, b.To));
				
				RequestBarsFromProvider rbfp = new RequestBarsFromProvider(this);
				rbfp.DoReloadFromProvider(tmp);
			}
		}

		private void OnRemoveAddedRow(object sender, EventArgs e)
		{
			if (grdEdit.ActiveRow == null)
				return;

			// A null result together with Status "Added" means an addition that has not been saved
			// yet. Such additions are tracked only by grid list index in listindex2BarsEditCreate.
			BarsEdit barsToRemove = RetrieveBarsEdit(grdEdit.ActiveRow, currentPeriodType);

			if (barsToRemove == null && (string) grdEdit.ActiveRow.Cells["Status"].Value == "Added")
			{
				// Later indexes shift down by one. For example, with additions at list indexes 3
				// and 5, removing index 3 leaves the other entry pointing at 4.
				int activeIndex = grdEdit.ActiveRow.ListIndex;
				listindex2BarsEditCreate.Remove(activeIndex);

				// in the case where we had made two additions, then removed the first row listed in the grid *before* initiating possible
				// resorting via Save(), we need to update the indexed BarsEditCreate list to reflect any needed reductions in the
				// index value referenced to the grid row
				for (int i = 0; i < listindex2BarsEditCreate.Count; i++)
					if ((int) listindex2BarsEditCreate[i] > activeIndex)
						listindex2BarsEditCreate[i] = (int) listindex2BarsEditCreate[i] - 1;

				// if we have now removed all bars, disable save button
				if (listindex2BarsEditCreate.Count == 0 && barsEditCollection.Count == 0)
					btnSaveEdits.Enabled = isModified;

				// Delete(false) removes the row without the grid's confirmation prompt.
				grdEdit.ActiveRow.Delete(false);
				return;	// specific case where bars have been removed in open/close with new additions to be added at next save
			}

			// determine data series type on whose edit data is to be removed
			MarketDataType marketDataType = currentMarketDataType;
			// In edit-node mode the grid mixes data types, so the type comes from the row's Type
			// cell.
			if (editNode)
				marketDataType = (MarketDataType) Enum.Parse(typeof(MarketDataType), grdEdit.ActiveRow.Cells["Type"].Value.ToString());

			DialogResult dr = MessageBox.Show("Remove Addition?", "Remove Addition", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
			if (dr != System.Windows.Forms.DialogResult.Yes)
				return;

			// The original data is restored first, then the edit is dropped and the collection's
			// file is rewritten, and only then is the grid row deleted.
			RewriteOriginalData(currentInstrument, marketDataType, currentPeriodType, barsToRemove);
			barsEditCollection.Remove(barsToRemove);
			barsEditCollection.Write(BarsEditCollection.GetFileName(currentPeriodType, marketDataType, currentInstrument));
			grdEdit.ActiveRow.Delete(false);

			// With no saved edits and no pending additions left, the save button falls back to the
			// isModified flag.
			if (barsEditCollection.Count == 0 && listindex2BarsEditCreate.Count == 0)
				btnSaveEdits.Enabled = isModified;
		}

		// remove all edits only belonging to the given selection of previously modified rows
		private void OnRemoveAllEdits(object sender, EventArgs e)
		{
			if (dataSeriesTree.ActiveNode == null)
				return;

			this.currentNodeKey = dataSeriesTree.ActiveNode.Key.Split('|');
			// The key needs at least the instrument, data type and period segments.
			if (currentNodeKey.Length < 3)
				return;

			DialogResult dr = MessageBox.Show("Remove all selected edits?", "Remove Edits", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
			if (dr == System.Windows.Forms.DialogResult.No)
				return;

			System.Collections.ArrayList rowsToBeRemoved = new ArrayList();
			foreach (UltraGridRow row in this.grdEdit.Selected.Rows)
			{
				// The instrument and period come from the node key, while the data type is read
				// from each selected row.
				VeltaLia.Cbi.Instrument instrument = ExternalAdapter.GetInstrument(currentNodeKey[0]);
				PeriodType periodType = (PeriodType) Enum.Parse(typeof(PeriodType), currentNodeKey[2]);
				ArrayList barsToRemove = new ArrayList();
				MarketDataType marketDataType = (MarketDataType) Enum.Parse(typeof(MarketDataType), row.Cells["Type"].Value.ToString());

				BarsEditCollection barsCollection;
				try
				{
					// If this lookup or the matching below throws, the row is skipped and stays in
					// the grid.
					barsCollection = barsEditDictionary[instrument, marketDataType, periodType];

					foreach (BarsEdit barsEdit in barsCollection)
					{
						// Tick edits match on both time and price (stored as Open), so separate
						// ticks at the same time stay apart. Minute edits match on Time and day
						// edits on the Date column.
						if ((periodType == PeriodType.Tick && (DateTime) row.Cells["Time"].Value == barsEdit.Time && (double) row.Cells["Price"].Value == barsEdit.Open)
							|| (periodType == PeriodType.Minute && (DateTime) row.Cells["Time"].Value == barsEdit.Time)
							|| (periodType == PeriodType.Day && (DateTime) row.Cells["Date"].Value == barsEdit.Time))
							barsToRemove.Add(barsEdit);
					}
				}
				catch 
				{
					continue;
				}

				for (int i = 0; i < barsToRemove.Count; i++)
				{
					RewriteOriginalData(instrument, marketDataType, periodType, barsToRemove[i] as BarsEdit);
					barsCollection.Remove(barsToRemove[i] as BarsEdit);
					// The collection's file is rewritten after each removal, so it matches the
					// restored data.
					barsCollection.Write(BarsEditCollection.GetFileName(periodType, marketDataType, instrument));
				}
				barsToRemove.Clear();
				rowsToBeRemoved.Add(row);
				
				this.isModified = this.btnSaveEdits.Enabled = false;
			}

			foreach (UltraGridRow row in rowsToBeRemoved)
				row.Delete(false);
			
			// After the matched rows are deleted, the grid and the edits are reloaded from the
			// stored state.
			LoadEditGrid();
			LoadEdits();
		}
		#endregion
	}
}
