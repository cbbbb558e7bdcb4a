/*
 * Shows trade executions in a grid, either fed live from account events on each connection or
 * loaded and managed by hand through the context menu. When live, the connection status handler
 * subscribes to each connecting connection's account event. Each account event then subscribes to
 * that account's execution and removal events and loads the executions it already has. The
 * executionToRowInfo table maps each Execution to its grid row and is the shared lookup for
 * removal, charting and row refresh, so every add path registers its row there and every delete
 * drops the entry. The LiveExecutions and ManageExecutions setters shift the context menu items by
 * position, so they depend on the order the constructor builds.
 */
#region Using declarations
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Infragistics.Win;
using Infragistics.Win.UltraWinDataSource;
using Infragistics.Win.UltraWinDock;
using Infragistics.Win.UltraWinEditors;
using Infragistics.Win.UltraWinGrid;
using Infragistics.Win.UltraWinTree;
using VeltaLia.Cbi;
using VeltaLia.Gui.Chart;
using VeltaLia.Gui.SuperDom;
using VeltaLia.Gui.Tools;
using VeltaLia.Gui.Grid;
using VeltaLia.Data;
using VeltaLia.Strategy;
#endregion

namespace VeltaLia.Gui
{
	/// <summary>
	/// User control that wraps one NTGrid2 and keeps its rows in step with Execution objects
	/// through executionToRowInfo.
	/// </summary>
	public class ExecutionGridDisplay : UserControl
	{
		#region Variables
		private ToolStripMenuItem		addExecutionMenu = new ToolStripMenuItem("Add...");
		private ToolStripMenuItem		chartMenu = new ToolStripMenuItem("Chart...");
		/// <summary>
		/// Keys are Execution objects and values are the UltraGridRow showing each one. Finding the
		/// execution for a row means scanning every entry, as OnChart, OnAccountReset and
		/// RemoveExecutions do.
		/// </summary>
		private Hashtable				executionToRowInfo = new Hashtable();
		private ToolStripMenuItem	filterAccountMenu = new ToolStripMenuItem("Filter By Account");
		private ToolStripMenuItem		filterAccountAllMenu = new ToolStripMenuItem("All");
		/// <summary>
		/// When false, OnAccountExecution and OnAccountReset ignore their events, so the grid
		/// changes only through the menu or LoadExecutions.
		/// </summary>
		private bool					liveExecutions = true;
		/// <summary>
		/// Starts true to match the constructor, which always inserts the add and remove items.
		/// </summary>
		private bool					manageExecutions = true;
		internal PerformanceViewerControl	performanceViewerControl;
		/// <summary>
		/// Editor for the Price column. Its ConversionDataFilter formats each price with the row's
		/// own instrument.
		/// </summary>
		private UltraNumericEditor		priceEditor = new UltraNumericEditor();
		private ToolStripMenuItem		removeExecutionMenu = new ToolStripMenuItem("Remove...");
		private string					rowFilter = string.Empty;
		#endregion

		#region Designer variables
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private VeltaLia.Gui.Grid.NTGrid2 grdExecution;
		#endregion

		#region Constructor
		/// <summary>
		/// Constructor for the ExecutionGridDisplay class.
		/// </summary>
		public ExecutionGridDisplay()
		{
			// Must run first because the grid and its context menu are created there.
			InitializeComponent();

			// Inside the Visual Studio designer (process path containing devenv.exe) only the
			// designer layout is built, with no columns, menus or event subscriptions.
			if (System.Windows.Forms.Application.ExecutablePath.ToLower().Contains("devenv.exe") == true)
				return;

			// Cells are read and written elsewhere by these exact column names, so renaming a
			// column means changing every SetCellValue and Cells[...] use as well.
			grdExecution.DataTable.Band.Columns.Add("Instrument", typeof(string));
			grdExecution.DataTable.Band.Columns.Add("Action", typeof(string));
			grdExecution.DataTable.Band.Columns.Add("Qty", typeof(int));
			grdExecution.DataTable.Band.Columns.Add("Price", typeof(double));
			grdExecution.DataTable.Band.Columns.Add("Time", typeof(DateTime));
			grdExecution.DataTable.Band.Columns.Add("ID", typeof(string));
			grdExecution.DataTable.Band.Columns.Add("E/X", typeof(string));
			grdExecution.DataTable.Band.Columns.Add("Position", typeof(string));
			grdExecution.DataTable.Band.Columns.Add("Order ID", typeof(string));
			grdExecution.DataTable.Band.Columns.Add("Name", typeof(string));
			grdExecution.DataTable.Band.Columns.Add("Commission", typeof(double));
			grdExecution.DataTable.Band.Columns.Add("Rate", typeof(double));
			grdExecution.DataTable.Band.Columns.Add("Account", typeof(string));
			grdExecution.DataTable.Band.Columns.Add("Connection", typeof(string));
			
			this.grdExecution.DisplayLayout.Bands[0].Columns["Commission"].FormatInfo = VeltaLia.Cbi.Globals.CurrentCulture;

			// Accounts are discovered only through this handler, which in turn subscribes
			// OnAccounts when a connection finishes connecting.
			VeltaLia.Cbi.Globals.Connections.ConnectionStatus	+= new ConnectionStatusEventHandler(OnConnectionStatus);

			// we use the contextmenu from the component initialization
			grdExecution.ContextMenuStrip.Items.Insert(0, this.filterAccountMenu);
			// Resulting menu order: 0 filter, 1 separator, 2 add, 3 remove, 4 separator, 5 chart,
			// 6 separator, followed by the designer's own items. The property setters and the
			// licence check below rely on these positions.
			grdExecution.ContextMenuStrip.Items.Insert(1, new ToolStripSeparator());
			grdExecution.ContextMenuStrip.Items.Insert(2, this.addExecutionMenu);
			grdExecution.ContextMenuStrip.Items.Insert(3, this.removeExecutionMenu);              
			grdExecution.ContextMenuStrip.Items.Insert(4, new ToolStripSeparator());
			grdExecution.ContextMenuStrip.Items.Insert(5, this.chartMenu);
			grdExecution.ContextMenuStrip.Items.Insert(6, new ToolStripSeparator());

			this.filterAccountMenu.DropDown.Items.Add(this.filterAccountAllMenu);
			
			addExecutionMenu.Click				+= new EventHandler(AddExecution);
			chartMenu.Click						+= new EventHandler(OnChart);
			removeExecutionMenu.Click			+= new EventHandler(RemoveExecutions);
			Account.Reset						+= new EventHandler(OnAccountReset);
			grdExecution.ContextMenuStrip.Opening						+= new CancelEventHandler(OnContextMenuPopup);

			// Hides the chart item and its separator when charting is not licensed. Items 5 and 6
			// are those two only because of the insert order above.
			if (Array.IndexOf(VeltaLia.Cbi.License.LicensedFeatures, LicensedFeature.Charting)<0)
			{
				this.grdExecution.ContextMenuStrip.Items[5].Visible = false;
				this.grdExecution.ContextMenuStrip.Items[6].Visible = false;
			}
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets or sets whether executions are 'live' or manually added/removed.
		/// </summary>
		public bool LiveExecutions
		{
			get { return liveExecutions; }
			// Clears the grid and drops the first two menu items, taken to be the filter item and
			// its separator. When live, it puts them back and subscribes again.
			set
			{
				if (System.Windows.Forms.Application.ExecutablePath.ToLower().Contains("devenv.exe") == true)
					return;

				liveExecutions = value;

				Clear();

				if (grdExecution.ContextMenuStrip.Items.Count > 0)
					grdExecution.ContextMenuStrip.Items.RemoveAt(0);
				if (grdExecution.ContextMenuStrip.Items.Count > 0)
					grdExecution.ContextMenuStrip.Items.RemoveAt(0);

				// Unsubscribing before re-subscribing leaves exactly one ConnectionStatus handler
				// when live, because removing a delegate that was never attached has no effect.
				VeltaLia.Cbi.Globals.Connections.ConnectionStatus -= new ConnectionStatusEventHandler(OnConnectionStatus);

				if (liveExecutions)
				{
					grdExecution.ContextMenuStrip.Items.Insert(0, filterAccountMenu);
					grdExecution.ContextMenuStrip.Items.Insert(1, new ToolStripSeparator());
					VeltaLia.Cbi.Globals.Connections.ConnectionStatus += new ConnectionStatusEventHandler(OnConnectionStatus);
				}
			}
		}
		
		/// <summary>
		/// Adds the executions of a collection to the grid.
		/// </summary>
		internal void LoadExecutions(ExecutionCollection executions, bool newestOnTop)
		{
			// row index to execution
			SortedList infoToAdd = new SortedList();

			// pause layout recalculations
			grdExecution.BeginUpdate();
			// Callers such as OnAccounts hold the collection's lock while this loop reads it.
			for (int i = 0; i < executions.Count; i++)
			{
				InsertExecutionRow(executions[i], newestOnTop);
				// The key is the grid position each row ends up at. With newestOnTop and three
				// executions, every insert goes to position 0, so execution 0 ends at position 2
				// and is keyed 2 (3 - 1 - 0).
				infoToAdd.Add((newestOnTop) ? executions.Count - 1 - i : i, executions[i]);
			}
			// resume layout recalculations
			grdExecution.EndUpdate();

			// Commits the pending data rows so grdExecution.Rows holds the new rows before they
			// are mapped.
			grdExecution.UpdateData();

			// An execution that is already mapped keeps its existing row. Each other execution is
			// mapped to the grid row at the position it was keyed with.
			for (int i = 0; i < infoToAdd.Count; i++)
				if (!executionToRowInfo.Contains((Execution)infoToAdd[i]))
					executionToRowInfo.Add((Execution)infoToAdd[i], grdExecution.Rows[i]);
		}

		/// <summary>
		/// Gets or sets whether executions can be manually added or removed
		/// throught the context menu.
		/// </summary>
		public bool ManageExecutions
		{
			get { return manageExecutions; }
			set
			{
				if (System.Windows.Forms.Application.ExecutablePath.ToLower().Contains("devenv.exe") == true)
					return;

				manageExecutions = value;
				// Removes the separator first, then the remove item, then the add item. Going from
				// the highest index down keeps the index of addExecutionMenu valid for each
				// following removal.
				if (!manageExecutions && grdExecution.ContextMenuStrip.Items.Contains(addExecutionMenu))
				{
					grdExecution.ContextMenuStrip.Items.RemoveAt(grdExecution.ContextMenuStrip.Items.IndexOf(addExecutionMenu)+2);
					grdExecution.ContextMenuStrip.Items.RemoveAt(grdExecution.ContextMenuStrip.Items.IndexOf(addExecutionMenu)+1);
					grdExecution.ContextMenuStrip.Items.RemoveAt(grdExecution.ContextMenuStrip.Items.IndexOf(addExecutionMenu));
				}
				else if (manageExecutions && !grdExecution.ContextMenuStrip.Items.Contains(addExecutionMenu))
				{
					// When live, the group goes after the filter item and its separator (index 2);
					// otherwise it goes at the top.
					grdExecution.ContextMenuStrip.Items.Insert((this.LiveExecutions) ? 2 : 0, addExecutionMenu);
					grdExecution.ContextMenuStrip.Items.Insert(((this.LiveExecutions) ? 2 : 0)+1, removeExecutionMenu);
					grdExecution.ContextMenuStrip.Items.Insert(((this.LiveExecutions) ? 2 : 0)+2, new ToolStripSeparator());
				}
			}
		}

		/// <summary>
		/// A filter applied to the displayed rows.
		/// </summary>
		public string RowFilter
		{
			get { return grdExecution.RowFilter; }
			// The grid holds the filter itself. OnMenuClick sets it to an account name or to an
			// empty string for All, and OnContextMenuPopup compares it with account names to tick
			// the matching item.
			set { grdExecution.RowFilter = (value.Length == 0) ? string.Empty : value; }
		}
		
		#endregion

		#region Methods
		/// <summary>
		/// Manually add an execution to the grid.
		/// </summary>
		private void AddExecution(object sender, EventArgs e)
		{
			// On OK, the chosen account, instrument and time are passed to
			// Execution.DbUpdateExecutions together with every execution currently mapped in the
			// grid.
			AddExecution addExecution = new AddExecution();
			if (addExecution.ShowDialog() == DialogResult.OK)
			{
				ExecutionCollection executions = new ExecutionCollection();
				foreach (Execution execution in executionToRowInfo.Keys) executions.Add(execution);
				Execution.DbUpdateExecutions((Account)addExecution.cboAccount.SelectedItem, addExecution.instrumentSelector.Instrument, addExecution.dtpTime.Value, executions);
			}

			// Runs whatever the dialog result was. A row is added only when the dialog exposes an
			// Execution.
			if (addExecution.Execution != null)
				AddGridRow(addExecution.Execution);

			// Rewrites every mapped row from its Execution, so the cells show the objects' current
			// values after the update.
			foreach (Execution execution in executionToRowInfo.Keys)
				UpdateExecution(execution, ((UltraGridRow)executionToRowInfo[execution]).Index);
		}

		/// <summary>
		/// Inserts an execution row into the grid
		/// </summary>
		private UltraDataRow InsertExecutionRow(Execution execution, bool topmost)
		{
			// E/X text: Entry and Exit together give "Exit/Entry", Entry alone gives "Entry", and
			// anything else gives "Exit".
			string eX = "Exit";
			if (execution.Entry && execution.Exit)
				eX = "Exit/Entry";
			else if (execution.Entry)
				eX = "Entry";

			// Formats the size of the position without its sign; the side is added later as L or
			// S. For example, a position of -3 formats 3 and is shown as "3S".
			string formatQty = ((execution.Position > 0) ? Globals.FormatQuantity(execution.Position, false) : Globals.FormatQuantity(-execution.Position, false));
			// When the formatted quantity ends in 'M', a space is added so the L or S suffix
			// stands apart from it.
			if (formatQty.Length > 0 && formatQty[formatQty.Length-1] == 'M') formatQty+= " ";

			UltraDataRow row = (topmost) ? grdExecution.DataTable.Rows.Insert(0, true) : grdExecution.DataTable.Rows.Add(true);
			row.SetCellValue("Instrument", execution.Instrument.FullName);
			row.SetCellValue("Action", (execution.MarketPosition == MarketPosition.Long) ? "Buy" : "Sell");
			row.SetCellValue("Qty", execution.Quantity);
			row.SetCellValue("Price", execution.Price);
			row.SetCellValue("Time", execution.Time);
			row.SetCellValue("ID", execution.ExecutionId);
			row.SetCellValue("E/X", eX);
			// A position of zero is shown as "-".
			row.SetCellValue("Position", (execution.Position > 0) ? formatQty + "L" : (execution.Position < 0) ? formatQty + "S" : "-");
			row.SetCellValue("Order ID", execution.OrderId);
			row.SetCellValue("Name", execution.Name);
			row.SetCellValue("Commission", execution.Commission);
			row.SetCellValue("Rate", execution.Rate);
			row.SetCellValue("Account", execution.Account.Name);
			// An account with no Connection shows an empty Connection cell.
			row.SetCellValue("Connection", execution.Account.Connection == null ? "" : execution.Account.Connection.Options.Name);
			return row;
		}

		/// <summary>
		/// Add an execution to the grid.
		/// </summary>
		private void AddGridRow(ExecutionUpdateEventArgs e)
		{
			// Inserts at the top and then re-applies the current sort, so the new row moves to its
			// sorted place.
			UltraDataRow row = InsertExecutionRow(e.Execution, true);
			grdExecution.DisplayLayout.Bands[0].SortedColumns.RefreshSort(false);
			// The grid row is looked up by the data row's list index, so the mapping follows the
			// row wherever the sort placed it.
			executionToRowInfo.Add(e.Execution, grdExecution.Rows.GetRowWithListIndex(row.Index));
		}

		private void AddGridRow(Execution execution)
		{
			UltraDataRow row = InsertExecutionRow(execution, true);
			// Commits the data row so GetRowWithListIndex can find it. The Contains check avoids
			// the exception Hashtable.Add throws on a duplicate key.
			grdExecution.UpdateData();
			if (!executionToRowInfo.Contains(execution))
				executionToRowInfo.Add(execution, grdExecution.Rows.GetRowWithListIndex(row.Index));
		}

		/// <summary>
		/// Empties the grid and the map together so they never fall out of step.
		/// </summary>
		public void Clear()
		{
			grdExecution.DataTable.Rows.Clear();
			executionToRowInfo.Clear();
		}

		protected override void Dispose(bool disposing)
		{
			// The static Account.Reset handler is detached even inside the designer.
			Account.Reset -= new EventHandler(OnAccountReset);

			if (System.Windows.Forms.Application.ExecutablePath.ToLower().IndexOf("devenv.exe") <= -1 )
			{
				try
				{
					// Handlers are detached from every connection and its accounts; detaching a
					// handler that was never attached has no effect.
					lock (VeltaLia.Cbi.Globals.Connections)
						foreach (Connection connection in VeltaLia.Cbi.Globals.Connections)
						{
							// Account events are detached from every connection, whether or not a
							// handler was attached to it.
							connection.Accounts.Account -= new AccountEventHandler(OnAccounts);
							lock (connection.Accounts)
								foreach (Account account in connection.Accounts)
								{
									account.Execution -= new ExecutionUpdateEventHandler(OnAccountExecution);
									account.Executions.RemoveComplete -= new CollectionEventHandler(OnExecutionsRemoveComplete);
								}
						}
					// Any exception raised while detaching is swallowed by the catch below, so the
					// components and the base control are still disposed.
					VeltaLia.Cbi.Globals.Connections.ConnectionStatus -= new ConnectionStatusEventHandler(OnConnectionStatus);
				}
				catch {}
			}
			if (disposing && components != null)
				components.Dispose();

			base.Dispose(disposing);
		}
		#endregion

		#region Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExecutionGridDisplay));
			Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance3 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance4 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance5 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance6 = new Infragistics.Win.Appearance();
			this.grdExecution = new VeltaLia.Gui.Grid.NTGrid2(this.components);
			((System.ComponentModel.ISupportInitialize)(this.grdExecution)).BeginInit();
			this.SuspendLayout();
			// 
			// grdExecution
			// 
			appearance1.BackColor = System.Drawing.Color.DarkGray;
			this.grdExecution.DisplayLayout.Appearance = appearance1;
			this.grdExecution.DisplayLayout.AutoFitStyle = Infragistics.Win.UltraWinGrid.AutoFitStyle.ResizeAllColumns;
			this.grdExecution.DisplayLayout.CaptionVisible = Infragistics.Win.DefaultableBoolean.False;
			this.grdExecution.DisplayLayout.MaxColScrollRegions = 1;
			this.grdExecution.DisplayLayout.MaxRowScrollRegions = 1;
			appearance2.BackColor = System.Drawing.Color.White;
			appearance2.ForeColor = System.Drawing.Color.Black;
			this.grdExecution.DisplayLayout.Override.ActiveCellAppearance = appearance2;
			appearance3.BackColor = System.Drawing.Color.LightBlue;
			this.grdExecution.DisplayLayout.Override.ActiveRowAppearance = appearance3;
			this.grdExecution.DisplayLayout.Override.AllowAddNew = Infragistics.Win.UltraWinGrid.AllowAddNew.No;
			this.grdExecution.DisplayLayout.Override.AllowColMoving = Infragistics.Win.UltraWinGrid.AllowColMoving.WithinBand;
    		this.grdExecution.DisplayLayout.Override.AllowDelete = Infragistics.Win.DefaultableBoolean.False;
			this.grdExecution.DisplayLayout.Override.AllowRowSummaries = Infragistics.Win.UltraWinGrid.AllowRowSummaries.False;
			this.grdExecution.DisplayLayout.Override.AllowUpdate = Infragistics.Win.DefaultableBoolean.False;
			appearance4.TextVAlignAsString = "Middle";
			this.grdExecution.DisplayLayout.Override.CellAppearance = appearance4;
			this.grdExecution.DisplayLayout.Override.CellClickAction = Infragistics.Win.UltraWinGrid.CellClickAction.CellSelect;
			this.grdExecution.DisplayLayout.Override.ColumnAutoSizeMode = Infragistics.Win.UltraWinGrid.ColumnAutoSizeMode.None;
			appearance5.TextVAlignAsString = "Middle";
			this.grdExecution.DisplayLayout.Override.EditCellAppearance = appearance5;
			appearance6.TextHAlignAsString = "Left";
			appearance6.TextVAlignAsString = "Middle";
			this.grdExecution.DisplayLayout.Override.HeaderAppearance = appearance6;
			this.grdExecution.DisplayLayout.Override.HeaderClickAction = Infragistics.Win.UltraWinGrid.HeaderClickAction.SortSingle;
			this.grdExecution.DisplayLayout.Override.RowSelectors = Infragistics.Win.DefaultableBoolean.False;
			this.grdExecution.DisplayLayout.Override.SelectTypeCell = Infragistics.Win.UltraWinGrid.SelectType.ExtendedAutoDrag;
			this.grdExecution.DisplayLayout.Override.SelectTypeCol = Infragistics.Win.UltraWinGrid.SelectType.Single;
			this.grdExecution.DisplayLayout.Override.SelectTypeRow = Infragistics.Win.UltraWinGrid.SelectType.Single;
			this.grdExecution.DisplayLayout.ViewStyle = Infragistics.Win.UltraWinGrid.ViewStyle.SingleBand;
			this.grdExecution.Dock = System.Windows.Forms.DockStyle.Fill;
			this.grdExecution.FilterColumn = null;
			this.grdExecution.Location = new System.Drawing.Point(0, 0);
			this.grdExecution.Name = "grdExecution";
			this.grdExecution.RowFilter = "";
			this.grdExecution.Size = new System.Drawing.Size(576, 216);
			this.grdExecution.TabIndex = 1;
			this.grdExecution.Text = "ntGrid21";
			this.grdExecution.WorkspaceOptions = null;
			this.grdExecution.AfterInitializeLayout += new VeltaLia.Gui.Grid.NTGrid2.AfterInitializeLayoutEventHandler(this.OnAfterInitializeLayout);
			// 
			// ExecutionGridDisplay
			// 
			this.Controls.Add(this.grdExecution);
			this.Name = "ExecutionGridDisplay";
			this.Size = new System.Drawing.Size(576, 216);
			this.Load += new System.EventHandler(this.OnExecutionGridDisplayLoad);
			((System.ComponentModel.ISupportInitialize)(this.grdExecution)).EndInit();
			this.ResumeLayout(false);
		}

		private void Init()
		{
			// Assigns workspace options only once, the first time the control loads with none set.
			if (grdExecution.WorkspaceOptions == null)
				grdExecution.WorkspaceOptions = new WorkspaceOptions("Grid-E5243F0A-71AD-4158-A18E-7F0E4D7D7079");	
		}

		#endregion

		#region Event handlers

		private void OnAccounts(object sender, AccountEventArgs e)
		{
			// Subscribes to new executions and removals for this account, then loads the
			// executions it already has with the newest on top.
			e.Account.Execution += new ExecutionUpdateEventHandler(OnAccountExecution);
			e.Account.Executions.RemoveComplete += new CollectionEventHandler(OnExecutionsRemoveComplete);

			// The collection's lock is held while LoadExecutions reads it.
			lock (e.Account.Executions)
				LoadExecutions(e.Account.Executions, true);
		}

		private void OnAccountExecution(object sender, ExecutionUpdateEventArgs e)
		{
			if (liveExecutions == false)
				return;
			// Executions already mapped are skipped, which prevents duplicate rows and the
			// exception a duplicate Hashtable key would raise.
			if (!executionToRowInfo.Contains(e.Execution))
				AddGridRow(e);
		}

		private void OnAccountReset(object sender, EventArgs e)
		{
			if (liveExecutions == false)
				return;

			// The sender must be an Account. Rows are cleared only after its execution collection
			// is empty.
			Account account = (Account)sender;				
			if (account.Executions.Count > 0)
				return;

			// find out which rows need to be removed
			string accountName = account.Name;
			ArrayList removeRows = new ArrayList();
			
			// Matches rows on the Account cell text. Rows are only collected here because deleting
			// while looping by list index would shift the later indexes and Rows.Count.
			for( int i = 0; i < grdExecution.Rows.Count; i++ )
				if ((string)grdExecution.Rows.GetRowWithListIndex(i).Cells["Account"].Value == accountName)
					removeRows.Add(grdExecution.Rows.GetRowWithListIndex(i)); 

			// remove row reference
			for (int i = 0; i < removeRows.Count; i++)
			{
				UltraGridRow removeRow = (UltraGridRow)removeRows[i];
				Execution removeExec = null;
				// Finds the execution that owns the row by scanning the map, since the map is
				// keyed by execution and not by row.
				foreach (DictionaryEntry de in executionToRowInfo)
				{
					if ((UltraGridRow)de.Value == removeRow)
					{
						removeExec = (Execution)de.Key;
						break;
					}
				}

				if (removeExec != null)
					executionToRowInfo.Remove(removeExec);
			}

			// now remove the rows from the grid
			for (int i = 0; i < removeRows.Count; i++)
				((UltraGridRow)removeRows[i]).Delete(false);
		}

		private void OnAfterInitializeLayout(object sender, EventArgs e)
		{
			if (System.Windows.Forms.Application.ExecutablePath.ToLower().Contains("devenv.exe") == true)
				return;

			// Allows editing at the layout level, but the Time column is set to NoEdit below.
			grdExecution.DisplayLayout.Override.AllowUpdate = Infragistics.Win.DefaultableBoolean.True;
			grdExecution.DisplayLayout.Bands[0].Columns["Price"].EditorControl = this.priceEditor;
			grdExecution.DisplayLayout.Bands[0].Columns["Price"].Format = "f";
			// The filter turns the stored double into the instrument's own price text when the
			// value is displayed.
			priceEditor.DataFilter = new ConversionDataFilter();
			grdExecution.DisplayLayout.Bands[0].Columns["Time"].Format = "G";
			grdExecution.DisplayLayout.Bands[0].Columns["Time"].CellActivation = Activation.NoEdit;
			// Adds Return and Tab mappings to the grid's EnterEditModeAndDropdown action.
			grdExecution.KeyActionMappings.Add(new Infragistics.Win.UltraWinGrid.GridKeyActionMapping(Keys.Return, Infragistics.Win.UltraWinGrid.UltraGridAction.EnterEditModeAndDropdown, 0, Infragistics.Win.UltraWinGrid.UltraGridState.InEdit, 0, 0));
			grdExecution.KeyActionMappings.Add(new Infragistics.Win.UltraWinGrid.GridKeyActionMapping(Keys.Tab, Infragistics.Win.UltraWinGrid.UltraGridAction.EnterEditModeAndDropdown, 0, Infragistics.Win.UltraWinGrid.UltraGridState.InEdit, 0, 0));
			grdExecution.DisplayLayout.Bands[0].Columns["Commission"].Format = "$#,##0.00";
			// Sets FilterColumn to Account; the filter menu sets RowFilter to an account name.
			grdExecution.FilterColumn = "Account";

			// Centres cell and edit text horizontally, while the header alignment from the
			// designer layout stays left.
			this.grdExecution.DisplayLayout.Override.CellAppearance.TextHAlign = HAlign.Center;
			this.grdExecution.DisplayLayout.Override.EditCellAppearance.TextHAlign = HAlign.Center;
		}
		
		private void OnChart(object sender, EventArgs e)
		{
			if (grdExecution.ActiveRow == null)
			{
				MessageBox.Show("You need to select an execution in order to open a chart.", "Chart", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			Execution refExecution = null;
			// Finds the execution behind the active row by comparing row references. If no
			// execution is mapped to it, nothing is charted.
			foreach (DictionaryEntry de in executionToRowInfo)
				if (de.Value == grdExecution.ActiveRow)
				{
					refExecution = (Execution)de.Key;
					break;
				}

			if (refExecution == null)	return;

			// The minimum starts at MaxDate and the maximum at MinDate, so the first matching
			// execution sets both bounds.
			DateTime minDate = VeltaLia.Cbi.Globals.MaxDate;
			ExecutionCollection es = new ExecutionCollection();
			ArrayList ar = new ArrayList();
			DateTime maxDate = VeltaLia.Cbi.Globals.MinDate;
			foreach (Execution execution in executionToRowInfo.Keys)
				if (execution.Instrument.IsEqual(refExecution.Instrument))
				{
					ar.Add(execution);
					if (execution.Time.Date < minDate) minDate = execution.Time.Date;
					if (execution.Time.Date > maxDate) maxDate = execution.Time.Date;
				}

			// The matching executions are sorted by time, counter and id before they are added
			// with positions disabled.
			ar.Sort(new Execution.CompareTimeCounterId());

			es.PositionsEnabled = false;

			foreach (Execution execution in ar) es.Add(execution);

			ChartForm chartForm = new ChartForm();
			// With a performance viewer, the chart is loaded through it, the default template is
			// applied, and the saved execution markers are put back and moved to their panels.
			if (performanceViewerControl != null)
			{
				performanceViewerControl.LoadChart(chartForm.ChartControl, refExecution.Instrument);

				// keep the executions while the default template is applied
				ArrayList refChartObjects = new ArrayList();
				lock (chartForm.ChartControl.ChartObjects)
					foreach (VeltaLia.Gui.Chart.ChartObject co in chartForm.ChartControl.ChartObjects)
						if (co is ChartExecution)
							refChartObjects.Add(co);
				chartForm.ChartControl.ApplyChartTemplate("Default", false);
				foreach (VeltaLia.Gui.Chart.ChartObject o in refChartObjects)
					lock (chartForm.ChartControl.ChartObjects)
						chartForm.ChartControl.ChartObjects.Add(o);

				chartForm.ChartControl.RelocateExecutionsToPanels();
				chartForm.ChartControl.GoTo(refExecution.Time);
				chartForm.Show();	
				return;
			}
			
			Cursor cursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;
			// Without a performance viewer, one-minute Last bars are loaded for the instrument
			// over the dates the executions cover, and executions are not loaded automatically by
			// the chart.
			chartForm.ChartControl.LoadExecutions = false;
			chartForm.ChartControl.RestrictedMenu = true;
			chartForm.ChartControl.ShowScrollBar = true;
			BarsData bData = new BarsData();
			bData.Instrument = refExecution.Instrument.ToString();
			bData.Period = new Period(PeriodType.Minute, 1, MarketDataType.Last);
			bData.RangeType = RangeType.Days;
			bData.To = maxDate;
			bData.From = minDate;
			bData.Panel = 0;
			// Whole days between the first and last execution dates. For example, executions on
			// the 3rd and the 5th give 2.
			bData.DaysBack = (int)maxDate.Subtract(minDate).TotalDays;
			bData.IsPrimarySeries = true;
			// this acts as semaphore
			chartForm.ChartControl.pendingBarsToLoad++;
			WaitCallback w = new WaitCallback(chartForm.ChartControl.AddBarsInWorkerThreadBarsData);
			// Only the second slot carries the bars request; the first slot stays null.
			object[] parameters = new object[2];
			parameters[1] = bData;
			ThreadPool.QueueUserWorkItem( w, parameters );

			// Polls every 10 ms while pumping UI messages until the worker has produced bars. The
			// loop stops early if the application is exiting.
			while (chartForm.ChartControl.BarsArray.Length == 0)
			{
				if (Globals.ApplicationExiting) // application is exiting, break this loop
					break;
				Thread.Sleep(10);
				Application.DoEvents();
			}
      
			// The sorted executions are added only once bars exist, and the chart is then moved to
			// the selected execution's time.
			chartForm.ChartControl.Add(es);
			chartForm.ChartControl.GoTo(refExecution.Time);
			chartForm.Show();
			// prevent trading from the chart
			chartForm.ChartControl.ChartTraderEnabled = false;
			chartForm.ChartControl.ChartTraderSupported = false;
			// The wait cursor is restored only on this branch; the performance viewer branch
			// returns earlier.
			Cursor.Current = cursor;
		}

		private void OnConnectionStatus(object sender, ConnectionStatusEventArgs e)
		{
			// Subscribes only on the change from Connecting to Connected. A disconnect from any
			// earlier state unsubscribes and removes that connection's rows.
			if (e.Status == ConnectionStatus.Connected && e.OldStatus == ConnectionStatus.Connecting) //Only while establishing connections
			{
				e.Connection.Accounts.Account += new AccountEventHandler(OnAccounts);
			}
			else if (e.Status == ConnectionStatus.Disconnected) // handles connection loss happening with both initiation types		
			{
				e.Connection.Accounts.Account -= new AccountEventHandler(OnAccounts);
				ArrayList remove = new ArrayList();
				// Rows are deleted while the keys are enumerated, but the keys themselves are
				// removed afterwards, because a Hashtable cannot be changed during a foreach.
				foreach (Execution execution in executionToRowInfo.Keys)
					if (execution.Account.Connection == e.Connection)
					{
						grdExecution.Rows[((UltraGridRow)executionToRowInfo[execution]).Index].Delete(false);
						remove.Add(execution);
					}
				for (int i = 0; i < remove.Count; i++)
					executionToRowInfo.Remove((Execution)remove[i]);
			}
		}

		void OnContextMenuPopup(object sender, CancelEventArgs e)
		{
			foreach (ToolStripMenuItem menuItem in filterAccountMenu.DropDown.Items)
				menuItem.Click -= new EventHandler(this.OnMenuClick);

			this.filterAccountMenu.DropDown.Items.Clear();
			this.filterAccountMenu.DropDown.Items.Add(this.filterAccountAllMenu);

			ToolStripMenuItem temp;
			foreach (Connection connection in VeltaLia.Cbi.Globals.Connections)
				foreach (Account account in connection.Accounts)
				{
					temp = new ToolStripMenuItem(account.Name);
					temp.Click += new EventHandler(this.OnMenuClick);
					// Each item is ticked when the current filter equals its account name; All is
					// ticked when there is no filter.
					temp.Checked = (RowFilter == account.Name);
					filterAccountMenu.DropDown.Items.Add(temp);
				}		

			filterAccountAllMenu.Checked = (RowFilter == "");
			this.filterAccountAllMenu.Click += new EventHandler(OnMenuClick);

			// Add and remove are enabled only while at least one connection exists.
			addExecutionMenu.Enabled = VeltaLia.Cbi.Globals.Connections.Count > 0;
			removeExecutionMenu.Enabled = VeltaLia.Cbi.Globals.Connections.Count > 0;
		}

		private void OnExecutionGridDisplayLoad(object sender, System.EventArgs e)
		{
			if (System.Windows.Forms.Application.ExecutablePath.ToLower().Contains("devenv.exe") == true)
				return;

			Init();
		}

		private void OnExecutionsRemoveComplete(object sender, CollectionEventArgs e)
		{
			RemoveExecution((Execution)e.Value);
		}

		private void OnMenuClick(object sender, EventArgs e)
		{
			ToolStripItem it = (ToolStripItem)sender;
			// Choosing All clears the filter; any other item filters on its own text.
			this.RowFilter  = (it.Text == "All") ? "" : it.Text;
		}
		
		private void RemoveExecution(Execution execution)
		{
			if (executionToRowInfo.Contains(execution))
			{
				// A failed row delete is swallowed, and the map entry is removed either way.
				try
				{ grdExecution.Rows[((UltraGridRow)executionToRowInfo[execution]).Index].Delete(false); }
				catch {}

				executionToRowInfo.Remove(execution);
			}
		}

		/// <summary>
		/// Remove the selected execution(s).
		/// </summary>
		private void RemoveExecutions(object sender, EventArgs e)
		{
			// Needs an active row and a Yes answer before anything is removed.
			if (grdExecution.ActiveRow == null)
			{
				MessageBox.Show("You must select the executions to remove.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			if (MessageBox.Show("Do you want to remove the selected execution?", "Remove executions", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
				return;

			Execution refExecution = null;
			foreach (DictionaryEntry de in executionToRowInfo)
				if ((UltraGridRow)de.Value == grdExecution.ActiveRow)
				{
					refExecution = (Execution)de.Key;
					break;
				}

			if (refExecution != null)
			{
				bool foundConnectionMatch = false;
				lock (VeltaLia.Cbi.Globals.Connections)
					foreach (Connection connection in VeltaLia.Cbi.Globals.Connections)
						lock (connection.Accounts)
							foreach (Account account in connection.Accounts)
							{
								Execution refDbExecution = null;
								// An account matches on name, provider and mode. The stored
								// execution is then looked up by the displayed execution's Token.
								if (refExecution.Account.Name == account.Name && refExecution.Account.Provider == account.Provider && refExecution.Account.Mode == account.Mode)
								{
									Execution tempExecution = account.Executions.FindByToken(refExecution.Token);
									refDbExecution = tempExecution;
									if (tempExecution != null && refDbExecution != null)
									{
										// Removal is refused if any strategy on the account, or
										// any strategy known to the strategy grid, still holds the
										// execution id. These early returns also skip the log edit
										// and the row refresh.
										foreach (StrategyBase strategy in account.Strategies)
											if (strategy.Executions.FindByExecId(refDbExecution.ExecutionId) != null)
											{
												MessageBox.Show("Unable to remove execution. Execution still in use by a strategy in memory.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
												return;
											}

										// we will not allow deletion of executions which are currently in use by strategies
										if (StrategyGridDisplay.StrategyGrid != null && StrategyGridDisplay.StrategyGrid.IsStrategyExecution(refDbExecution.ExecutionId))
										{
											MessageBox.Show("Unable to remove execution. Execution still in use by a strategy in memory.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
											return;
										}

										executionToRowInfo.Remove(refExecution);
										grdExecution.Rows[grdExecution.ActiveRow.Index].Delete(false);
										// For a live account, the removal is sent through the
										// connection as a Remove update built from the stored
										// execution's fields.
										connection.ProcessEventArgs(new ExecutionUpdateEventArgs(connection, ErrorCode.NoError, string.Empty, Operation.Remove, 
											refDbExecution.ExecutionId, refDbExecution.Account, refDbExecution.Instrument, refDbExecution.Exchange, refDbExecution.Time, 
											refDbExecution.MarketPosition, refDbExecution.OrderId, refDbExecution.Quantity, refDbExecution.Price, false));

										foundConnectionMatch = true;
									}
								}
							}

				// When no live account matched, the row is removed and the execution is removed
				// through DbRemove, which is given every execution still mapped.
				if (!foundConnectionMatch) // nonlive acct
				{
					executionToRowInfo.Remove(refExecution);
					grdExecution.Rows[grdExecution.ActiveRow.Index].Delete(false);

					ExecutionCollection remainingExecutions = new ExecutionCollection();
					foreach (Execution execution in executionToRowInfo.Keys) 
						remainingExecutions.Add(execution);
					refExecution.DbRemove(remainingExecutions);
				}

				// remove the execution from the executions log
				lock (Connection.syncExecutionsLog)
				{
					// Rewrites Executions.txt in the user data log folder without the lines that
					// contain this execution id between tab characters. This is done under the
					// shared log lock.
					if (File.Exists(VeltaLia.Cbi.Core.UserDataDir + @"\log\Executions.txt"))
					{
						StringBuilder sb = new StringBuilder();
						string[] split = File.ReadAllLines(VeltaLia.Cbi.Core.UserDataDir + @"\log\Executions.txt");
						foreach (string line in split)
							if (line.IndexOf("\t" + refExecution.ExecutionId + "\t") < 0)
								sb.Append(line + "\r\n");
						File.WriteAllText(VeltaLia.Cbi.Core.UserDataDir + @"\log\Executions.txt", sb.ToString());
					}
				}
			}

			// Every remaining row is rewritten from its Execution, so the cells show the current
			// values after the removal.
			foreach (Execution execution in executionToRowInfo.Keys)
				UpdateExecution(execution, ((UltraGridRow)executionToRowInfo[execution]).Index);
		}

		/// <summary>
		/// Overwrites the cells of an existing row from an Execution, using the same E/X and
		/// position rules as InsertExecutionRow, so the two methods must stay in step.
		/// </summary>
		private void UpdateExecution(Execution execution, int rowIndex)
		{
			string eX = "Exit";
			if (execution.Entry && execution.Exit)
				eX = "Exit/Entry";
			else if (execution.Entry)
				eX = "Entry";

			string formatQty = ((execution.Position > 0) ? Globals.FormatQuantity(execution.Position, false) : Globals.FormatQuantity(-execution.Position, false));
			if (formatQty.Length > 0 && formatQty[formatQty.Length - 1] == 'M') formatQty += " ";

			this.grdExecution.Rows[rowIndex].Cells["Instrument"].Value = execution.Instrument.FullName;
			this.grdExecution.Rows[rowIndex].Cells["Action"].Value = (execution.MarketPosition == MarketPosition.Long) ? "Buy" : "Sell";
			this.grdExecution.Rows[rowIndex].Cells["Qty"].Value = execution.Quantity;
			this.grdExecution.Rows[rowIndex].Cells["Price"].Value = execution.Price;
			this.grdExecution.Rows[rowIndex].Cells["Time"].Value = execution.Time;
			this.grdExecution.Rows[rowIndex].Cells["ID"].Value = execution.ExecutionId;
			this.grdExecution.Rows[rowIndex].Cells["E/X"].Value = eX;
			this.grdExecution.Rows[rowIndex].Cells["Position"].Value = (execution.Position > 0) ? formatQty + "L" : (execution.Position < 0) ? formatQty + "S" : "-";
			this.grdExecution.Rows[rowIndex].Cells["Order ID"].Value = execution.OrderId;
			this.grdExecution.Rows[rowIndex].Cells["Name"].Value = execution.Name;
			this.grdExecution.Rows[rowIndex].Cells["Commission"].Value = execution.Commission;
			this.grdExecution.Rows[rowIndex].Cells["Rate"].Value = execution.Rate.ToString();
			this.grdExecution.Rows[rowIndex].Cells["Account"].Value = execution.Account.Name;
			this.grdExecution.Rows[rowIndex].Cells["Connection"].Value = execution.Account.Connection == null ? "" : execution.Account.Connection.Options.Name;
		}		
	
		/// <summary>
		/// Price editor filter. For display it formats the value with the instrument named in the
		/// same row; toward the editor it passes usable values through unchanged.
		/// </summary>
		private class ConversionDataFilter : IEditorDataFilter
		{
			public object Convert(EditorDataFilterConvertArgs conversionArgs)
			{
				switch (conversionArgs.Direction)
				{
					case Infragistics.Win.ConversionDirection.EditorToDisplay:
						// Null, DBNull and non-IConvertible values fall through to return null.
						// The context is expected to be a grid cell, so the row's Instrument text
						// can be read.
						if (conversionArgs.Value != null && !(conversionArgs.Value is DBNull) && (conversionArgs.Value is IConvertible))
						{
							conversionArgs.Handled = true;
							Instrument instrument = Instrument.GetObject((string)((UltraGridCell)conversionArgs.Context).Row.Cells["Instrument"].Value);
							// If the instrument lookup fails, the value is still marked handled
							// but null is returned.
							if (instrument != null)
								return instrument.MasterInstrument.FormatPrice((double)conversionArgs.Value, VeltaLia.Cbi.Globals.CurrentCulture);
						}	
						break;

					case Infragistics.Win.ConversionDirection.DisplayToEditor:
						// Usable values pass back to the editor unchanged, without setting
						// Handled.
						if (conversionArgs.Value != null && !(conversionArgs.Value is DBNull) && (conversionArgs.Value is IConvertible))
							return conversionArgs.Value;
						break;
				}
				return null;
			}
		}
		#endregion
	}
}
