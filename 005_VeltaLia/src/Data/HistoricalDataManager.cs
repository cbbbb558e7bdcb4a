using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Infragistics.Win.UltraWinDataSource;
using Infragistics.Win.UltraWinGrid;
using VeltaLia.Cbi;

namespace VeltaLia.Data
{
	public partial class HistoricalDataManager : System.Windows.Forms.Form, VeltaLia.Gui.IWorkspacePersistance
	{
		private BarsEditCollection		barsEditCollection			= new BarsEditCollection();
		private BarsEditDictionary		barsEditDictionary			= new BarsEditDictionary();
		private DateTime				currentDataFileStamp		= DateTime.MinValue;
		private MarketDataType			currentMarketDataType		= MarketDataType.Unknown;
		private string[]				currentNodeKey				= new string[] { string.Empty };
		private PeriodType				currentPeriodType			= PeriodType.Custom0;
		private string					exportSaveFileName			= string.Empty;
		private string					helpKeyWord					= "Historical_Data_Manager.htm";
		private string					lastImportDirectory			= string.Empty;
		private ArrayList				listindex2BarsEditCreate	= new ArrayList();
		private SortedList				nodeKey2FileInfo			= new SortedList();
		private string					reloadString				= string.Empty;
		private SortedList				treeInstruments				= new SortedList();
		private ArrayList				tickChangesAfterUpdate		= new ArrayList();
		private Hashtable				timeZoneName2TimeZone		= new Hashtable();

		public HistoricalDataManager()
		{
			InitializeComponent();

			// skip the runtime setup when hosted by the designer
			if (Application.ExecutablePath.ToLower().IndexOf("devenv.exe") > -1)
				return;

			VeltaLia.Gui.Globals.SetAutoScale(this);
			btnSaveEdits.Enabled = isModified = false;
			// The workspace key has a new GUID added, which makes it unique for each window
			// instance.
			workspaceOptions = new VeltaLia.Gui.WorkspaceOptions("HistoricalDataManager-" + Guid.NewGuid().ToString("N"), this);

			grdEdit.DataTable.Band.Columns.Add("Date",		typeof(DateTime));
			grdEdit.DataTable.Band.Columns.Add("Time",		typeof(DateTime));
			grdEdit.DataTable.Band.Columns.Add("Type",		typeof(string));
			grdEdit.DataTable.Band.Columns.Add("Price",		typeof(double));
			grdEdit.DataTable.Band.Columns.Add("Open",		typeof(double));
			grdEdit.DataTable.Band.Columns.Add("High",		typeof(double));
			grdEdit.DataTable.Band.Columns.Add("Low",		typeof(double));
			grdEdit.DataTable.Band.Columns.Add("Close",		typeof(double));
			grdEdit.DataTable.Band.Columns.Add("Volume",	typeof(long));
			grdEdit.DataTable.Band.Columns.Add("Status",	typeof(string));
			GridResetColumns();

			// tab and return move to the next cell while editing
			grdEdit.KeyActionMappings.Add(new GridKeyActionMapping(Keys.Tab, UltraGridAction.NextCellByTab, 0, UltraGridState.InEdit, 0, 0));
			grdEdit.KeyActionMappings.Add(new GridKeyActionMapping(Keys.Return, UltraGridAction.NextCellByTab, 0, UltraGridState.InEdit, 0, 0));

			EnabledChanged								+= new EventHandler(OnEnabledChanged);
			grdEdit.AfterCellUpdate						+= new CellEventHandler(OnAfterCellUpdate);
			grdEdit.BeforeCellUpdate					+= new BeforeCellUpdateEventHandler(OnBeforeCellUpdate);
			grdEdit.ContextMenuStrip.Opening			+= new System.ComponentModel.CancelEventHandler(OnContextMenuPopup);
			grdEdit.DoubleClickCell						+= new DoubleClickCellEventHandler(OnDoubleClick);
			grdEdit.KeyDown								+= new KeyEventHandler(OnKeyDown);
			dataSeriesTree.KeyDown						+= new KeyEventHandler(OndataSeriesTreeKeyDown);
			dataSeriesTree.MouseDown					+= new MouseEventHandler(OnInstrumentTreeviewMouseDown);

			grdEdit.ContextMenuStrip.Items.Insert(0, new ToolStripMenuItem("Add Row Above", null, new EventHandler(AddDataRow)));
			grdEdit.ContextMenuStrip.Items.Insert(1, new ToolStripMenuItem("Add Row Below", null, new EventHandler(AddDataRow)));
			grdEdit.ContextMenuStrip.Items.Insert(2, new ToolStripMenuItem("Exclude", null, new EventHandler(ExcludeDataRow)));
			grdEdit.ContextMenuStrip.Items.Insert(3, new ToolStripMenuItem("Remove Addition", null, new EventHandler(OnRemoveAddedRow)));
			grdEdit.ContextMenuStrip.Items.Insert(4, new ToolStripMenuItem("Remove Exclusion", null, new EventHandler(OnRemoveRowExclusion)));
			grdEdit.ContextMenuStrip.Items.Insert(5, new ToolStripMenuItem("Remove Changes", null, new EventHandler(OnRemoveRowChanges)));
			grdEdit.ContextMenuStrip.Items.Insert(6, new ToolStripMenuItem("Remove All Edits", null, new EventHandler(OnRemoveAllEdits)));
			grdEdit.ContextMenuStrip.Items.Insert(7, new ToolStripSeparator());

			// replace the default export entry
			((ToolStripMenuItem) grdEdit.ContextMenuStrip.Items[8]).DropDown.Items.RemoveAt(1);
			((ToolStripMenuItem) grdEdit.ContextMenuStrip.Items[8]).DropDown.Items.Insert(1, new ToolStripMenuItem("Export to Excel...", null, new EventHandler(OnExcelExport)));

			dataSeriesTree.HideSelection	= false;
			exportTree.HideSelection		= false;
			downloadTree.HideSelection		= false;

			dataSeriesTree.ScrollBounds		= Infragistics.Win.UltraWinTree.ScrollBounds.ScrollToLastItem;
			exportTree.ScrollBounds			= Infragistics.Win.UltraWinTree.ScrollBounds.ScrollToLastItem;
			downloadTree.ScrollBounds		= Infragistics.Win.UltraWinTree.ScrollBounds.ScrollToLastItem;

			VeltaLia.Gui.Globals.HistoricalDataManager = this;
			HelpRequested += new HelpEventHandler(OnHelpRequested);
		}

		private void GridResetColumns()
		{
			foreach (UltraGridColumn column in grdEdit.DisplayLayout.Bands[0].Columns)
			{
				column.Hidden						= true;
				column.ExcludeFromColumnChooser		= ExcludeFromColumnChooser.True;
			}
			grdEdit.DisplayLayout.Override.CellClickAction	= CellClickAction.EditAndSelectText;
			grdEdit.DisplayLayout.Override.SelectTypeRow	= SelectType.None;
		}

		/// <summary>
		/// An instrument is supported when any connection in the Connected or ConnectionLost state
		/// lists its master instrument type. The shared connection collection is locked while it is
		/// enumerated.
		/// </summary>
		private bool IsInstrumentSupported(Instrument instrument)
		{
			lock (VeltaLia.Cbi.Globals.Connections)
			{
				foreach (Connection connection in VeltaLia.Cbi.Globals.Connections)
				{
					if ((connection.Status == ConnectionStatus.Connected || connection.Status == ConnectionStatus.ConnectionLost)
							&& Array.IndexOf<InstrumentType>(connection.InstrumentTypes, instrument.MasterInstrument.InstrumentType) >= 0)
						return true;
				}
			}
			return false;
		}

		#region Load / Save Trees

		private void LoadDownloadTree()
		{
			downloadTree.Nodes.Clear();
			// add all instrument list nodes
			foreach( InstrumentList il in InstrumentList.GetObjects() )
			{
				// Child node keys are the list name, then '|', then the instrument's string form,
				// which keeps them unique across lists.
				Infragistics.Win.UltraWinTree.UltraTreeNode tn = downloadTree.Nodes.Add(il.Name, il.Name);
				foreach( Instrument ins in il.Instruments )
					tn.Nodes.Add(tn.Key+"|"+ins, ins.FullName);

				// setup the instrument list node sorting
				tn.Nodes.Override.SortComparer = new InstrumentNodeSorting(downloadTree.Name);
				tn.Nodes.Override.Sort = Infragistics.Win.UltraWinTree.SortType.Ascending;
				// Setup the images for the trees and nodes
				// even for some nodes w/o images to keep the + and boxes on the treenodes in line
				tn.Override.NodeAppearance.Image = 1;
				tn.Nodes.Override.NodeAppearance.Image = 0;
			}
			downloadTree.Nodes.Override.Sort = Infragistics.Win.UltraWinTree.SortType.Ascending;
			// Setup the images for the trees and nodes
			// even for some nodes w/o images to keep the + and boxes on the treenodes in line
			downloadTree.Nodes.Override.NodeAppearance.Image = 1;
			downloadTree.RefreshSort();

			// expanded default by default
			if (downloadTree.Nodes.IndexOf("Default") >= 0)
			{
				Infragistics.Win.UltraWinTree.UltraTreeNode t = (Infragistics.Win.UltraWinTree.UltraTreeNode) downloadTree.Nodes["Default"];
				t.Expanded=true;
			}
		}
		#endregion

		private void AddDataRow(object sender, System.EventArgs e)
		{
			if (grdEdit.ActiveRow == null)
				return;
			// The menu item text picks the search direction. "Add Row Above" (item 0) steps
			// forward in time, +1, because the grid is sorted newest first; "Add Row Below" steps
			// back, -1, and inserts one index lower in the grid.
			double add = (((System.Windows.Forms.ToolStripMenuItem) sender).Text == grdEdit.ContextMenuStrip.Items[0].Text) ? 1 : -1;
			int index = (add < 0) ? grdEdit.ActiveRow.Index + 1 : grdEdit.ActiveRow.Index;
			// The key of the active tree node is split on '|' and read by position below: [3]
			// holds the year for Day, [4] yyyyMMdd for Minute and [5] yyyyMMddHH00 for Tick. A key
			// with fewer parts throws.
			string[] instrumentSplit	= ((string) dataSeriesTree.ActiveNode.Key).Split('|');
					

			bool foundFreeSpot = false;
			DateTime testDT  = (currentPeriodType == PeriodType.Day) ? (DateTime) grdEdit.ActiveRow.Cells["Date"].Value : (DateTime) grdEdit.ActiveRow.Cells["Time"].Value;
			DateTime startDT = DateTime.MaxValue , endDT = DateTime.MaxValue;

			// Second-period series allow duplicate times, so there is no free-time search; the row
			// reuses the active row's time and only the insert index is clamped into
			// 0..Rows.Count-1.
			if (currentPeriodType == PeriodType.Second)
			{
				foundFreeSpot = true;
				// make sure that the inserted value is within the current row count: 0 - grid.rows.count -1
				if (index < 0) 
					index = 0;
				else if (index > grdEdit.Rows.Count - 1) // oops grid.rows.count is by 1 too big
					index = grdEdit.Rows.Count - 1;
			}
			else
			{
				switch (currentPeriodType)
				{
					case PeriodType.Minute:
						// have to put formatprovider invariantculture because the veltalia installer sets this culture and the parse ignores the custom format !!!!
						startDT = DateTime.ParseExact((string) instrumentSplit[4], "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
						// For Minute the range is one calendar day, e.g. 20080115 gives 00:00 to
						// 23:59 on that day. Day ranges over one year and Tick over one hour.
						endDT = startDT.AddDays(1).AddMinutes(-1);
						break;
					case PeriodType.Day: // for day we just need the year
						startDT = DateTime.ParseExact((string) instrumentSplit[3], "yyyy", System.Globalization.CultureInfo.InvariantCulture);
						endDT = startDT.AddYears(1).AddDays(-1);
						break;
					case PeriodType.Tick:
						startDT = DateTime.ParseExact((string) instrumentSplit[5], "yyyyMMddHH00", System.Globalization.CultureInfo.InvariantCulture).AddHours(-1);	// the stamp is the end of the ticks' hour
						endDT	= startDT.AddHours(1).AddMinutes(-1);
						break;
				}
	
	
				// Maps each grid time to the first row index that holds it. Contains guards the
				// Add, because SortedList throws on a duplicate key.
				SortedList dtIndex = new SortedList();
				string columnKey = (currentPeriodType == PeriodType.Day) ? "Date" : "Time";
				for (int i = 0; i < grdEdit.Rows.Count; i++)
					if (!dtIndex.Contains(grdEdit.Rows[i].Cells[columnKey].Value))
						dtIndex.Add(grdEdit.Rows[i].Cells[columnKey].Value, i);
	
				int rowShift = index;
				// The search stops at the node's range boundaries, which are exclusive. A row
				// sitting exactly on startDT or endDT therefore never yields a free spot, and
				// neither does stepping onto one.
				while (testDT < endDT && testDT > startDT)
				{
					// all free space check loop
					if (dtIndex.ContainsKey(testDT))
					{
						switch (currentPeriodType)
						{
							case PeriodType.Minute:	testDT = testDT.AddMinutes(add); break;
							case PeriodType.Day:	testDT = testDT.AddDays(add); break;
							case PeriodType.Tick:	testDT = testDT.AddSeconds(add); break;
						}
						// rowShift is updated but not read later in this method.
						rowShift -= (int) add;
	
						continue;	// try next row to find free space
					}
					foundFreeSpot = true;	// space is free, add row!
					break; // break this endless loop for free space
				}
			}
			
			

			if (foundFreeSpot)
			{
				// add row to grid first
				UltraDataRow addDataRow = grdEdit.DataTable.Rows.Add(false);
				addDataRow.SetCellValue("Date", testDT);
				if (currentPeriodType == PeriodType.Minute || currentPeriodType == PeriodType.Second || currentPeriodType == PeriodType.Tick)
					addDataRow.SetCellValue("Time", testDT);
				addDataRow.SetCellValue("Status", "Added");
				
				
				UltraGridRow addRow = grdEdit.Rows.GetRowWithListIndex(addDataRow.Index);
				addRow.Appearance.BackColor = Color.LightGreen;
				grdEdit.Rows.Move(addRow, index);
				listindex2BarsEditCreate.Add(addDataRow.Index);
				btnSaveEdits.Enabled = isModified = true;
				// ecplitily to any sortings, we had to add the row by prepending first, then we test for free space
				// now its time to start ordering by moving up the sort for now...
				if (currentPeriodType == PeriodType.Minute)
					grdEdit.DisplayLayout.Bands[0].Columns["Time"].SortIndicator = Infragistics.Win.UltraWinGrid.SortIndicator.Ascending;	// find the correct position
				else if (currentPeriodType != PeriodType.Second)
					grdEdit.DisplayLayout.Bands[0].Columns["Date"].SortIndicator = Infragistics.Win.UltraWinGrid.SortIndicator.Ascending;	// find the correct position
				addRow.Activated = true;
				addRow.RefreshSortPosition();
				if (currentPeriodType == PeriodType.Minute || currentPeriodType == PeriodType.Second)
					grdEdit.DisplayLayout.Bands[0].Columns["Time"].SortIndicator = Infragistics.Win.UltraWinGrid.SortIndicator.Descending;	// back to normal setup
				else
					grdEdit.DisplayLayout.Bands[0].Columns["Date"].SortIndicator = Infragistics.Win.UltraWinGrid.SortIndicator.Descending;	// back to normal setup
				grdEdit.ActiveRowScrollRegion.ScrollRowIntoView(addRow);
			}
			else	// we didn't find any free space for a new row
				MessageBox.Show("No free data positions available for selected range.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			
			
			

		}
		
		
		/// <summary>
		/// Create BarsEdit classes from all ADDED rows in grid (listindex2BarsEditCreate)
		/// Actually used to create "Added ROW" classes
		/// This is because we first have to calculate the free positions where we can add
		/// new rows to grid... but then we don't know their ID from the database
		/// So we'll also check for ID's when we save the barsedit so we can add them to
		/// the database afterwards.
		/// </summary>
		/// <returns>Success of creation of data</returns>
		private bool CreateAddedBarsEdit()
		{
			// check for updated data
			if (listindex2BarsEditCreate.Count == 0)	// a simple test before creating heavy mem use :)
				return true;
			// The loop walks a copy because entries are removed from the live list as each row
			// succeeds. A failure in the middle leaves the remaining indexes in the live list, so
			// the next save retries them.
			ArrayList listIndexBackup = (ArrayList) listindex2BarsEditCreate.Clone();
			
			for (int i = 0; i < listIndexBackup.Count; i++)
			{
				int index = (int) listIndexBackup[i];
				UltraGridRow row = grdEdit.Rows.GetRowWithListIndex(index);
			
				// create a new barsedit entry for every added row
				BarsEdit be = new BarsEdit();

				// Empty cells hold DBNull, so the unboxing casts throw. The catch turns any
				// missing value into a message, activates the row that failed and returns false.
				try
				{
					// build the datetime
					DateTime d = (DateTime) row.Cells["Date"].Value;
					DateTime t = (currentPeriodType == PeriodType.Day) ? DateTime.MinValue : (DateTime) row.Cells["Time"].Value;
					be.Operation	= Operation.Insert;
					be.Time			= new DateTime(d.Year, d.Month, d.Day, t.Hour, t.Minute, t.Second);
					if (currentPeriodType == PeriodType.Day || currentPeriodType == PeriodType.Minute)
					{
						be.Open		=	(double) row.Cells["Open"].Value;
						be.High		=	(double) row.Cells["High"].Value;
						be.Low		=	(double) row.Cells["Low"].Value;
						be.Close	=	(double) row.Cells["Close"].Value;

					}
					else
						be.Open		=	(double) row.Cells["Price"].Value;

					be.Volume	=	(long) row.Cells["Volume"].Value;
				}
				catch
				{
					row.Activated = true;
					MessageBox.Show("All data must be filled in for Added Rows", VeltaLia.Cbi.Globals.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
					return false;
				}

				// remove listindex2BarsEditCreate entry(Added row)
				listindex2BarsEditCreate.RemoveAt(0);

				// add new barsEdit to HistoricalEdits
				barsEditCollection.Add(be);

			}
			
			return true;
		}


		/// <summary>
		/// Exlude from Data 
		/// (Hide for Day), (Delete for minute), (Hide Aggregate for Second)
		/// </summary>
		private void ExcludeDataRow(object sender, System.EventArgs e)
		{
			// Only rows not already excluded are handled, so a second exclude on the same row
			// never adds a second Remove edit to barsEditCollection.
			if (grdEdit.ActiveRow != null && grdEdit.ActiveRow.Cells["Status"].Text != "Excluded")
			{
				// The update handlers are detached while the Status cell and back colour are
				// written, so these programmatic changes are not treated as user edits; they are
				// attached again at the end of the method.
				grdEdit.AfterCellUpdate -= new Infragistics.Win.UltraWinGrid.CellEventHandler(OnAfterCellUpdate);
				grdEdit.BeforeCellUpdate -= new Infragistics.Win.UltraWinGrid.BeforeCellUpdateEventHandler(OnBeforeCellUpdate);

				UltraGridRow row = grdEdit.ActiveRow;
				row.Appearance.BackColor = Color.Red;
				row.Cells["Status"].Value = "Excluded";
				// also store it to hide or remove it from data
				BarsEdit newBarsEdit = new BarsEdit();
				DateTime d = (DateTime) row.Cells["Date"].Value;
				DateTime t = (currentPeriodType == PeriodType.Day) ? DateTime.MinValue : (DateTime) row.Cells["Time"].Value;
				
				newBarsEdit.Operation	=	Operation.Remove;
				newBarsEdit.Time		=	(currentPeriodType == PeriodType.Day) ?  (DateTime) row.Cells["Date"].Value : (DateTime) row.Cells["Time"].Value;
				newBarsEdit.OriginalTime=	newBarsEdit.Time;
				if (currentPeriodType == PeriodType.Day || currentPeriodType == PeriodType.Minute)
				{
					newBarsEdit.OriginalOpen	=	(double) row.Cells["Open"].Value;
					newBarsEdit.OriginalHigh	=	(double) row.Cells["High"].Value;
					newBarsEdit.OriginalLow		=	(double) row.Cells["Low"].Value;
					newBarsEdit.OriginalClose	=	(double) row.Cells["Close"].Value;

				}
				else
				{
					newBarsEdit.OriginalOpen	= (double) row.Cells["Price"].Value;
					newBarsEdit.Open			= (double) row.Cells["Price"].Value;
				}
				newBarsEdit.OriginalVolume	=	(long) row.Cells["Volume"].Value;
				barsEditCollection.Add(newBarsEdit);
				// also exclude all other coresponding rows in time/price/volume => there can be duplicates in this data series (muhaha...hahaha...haaaa) :)
				if (currentPeriodType == PeriodType.Second)
				{
					foreach (UltraGridRow ugr in grdEdit.Rows)
					{
						if (ugr == grdEdit.ActiveRow)	// skip the row we're actually deleting
							continue;
						if (!(ugr.Cells["Status"].Value is System.DBNull) && (string) ugr.Cells["Status"].Value == "Added")	// skip the row if its an added row because we had not yet defined a free space for it
							continue;
						if ((DateTime) ugr.Cells["Time"].Value == newBarsEdit.Time && (double) ugr.Cells["Price"].Value == newBarsEdit.Open)
						{
							// we found another identic entry an will exclude it as well
							BarsEdit identicBarsEdit = new BarsEdit(newBarsEdit.ToString());
							// The copy is built from newBarsEdit.ToString(), which carries no
							// volume, so each duplicate row's own volume is set afterwards.
							identicBarsEdit.OriginalVolume = (long) ugr.Cells["Volume"].Value; // need this only to correctly display it since the string does not have the volume in it
							
							ugr.Appearance.BackColor = Color.Red;
							ugr.Cells["Status"].Value = "Excluded";
							
							barsEditCollection.Add(identicBarsEdit);						
						}
					}
				}
				
				grdEdit.AfterCellUpdate += new Infragistics.Win.UltraWinGrid.CellEventHandler(OnAfterCellUpdate);
				grdEdit.BeforeCellUpdate += new Infragistics.Win.UltraWinGrid.BeforeCellUpdateEventHandler(OnBeforeCellUpdate);

				btnSaveEdits.Enabled = isModified = true;
			}
		}
	}
}
