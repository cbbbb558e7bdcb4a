/*
 * Shows trading orders in an Infragistics grid, one row per order, and lets the user change
 * quantity, limit and stop prices or cancel orders from the grid. Rows arrive through LoadOrders
 * when an account appears on a newly connected connection, and through AddOrderRow on every order
 * status event; AddOrderRow refreshes an existing row through RefreshGridByOrder instead of adding
 * a second one. The orderToRowInfo table maps each Order to its UltraGridRow and is the only link
 * between rows and orders, so every handler that starts from a row scans it to find the order.
 * Edits to the Qty, Limit and Stop cells come back through OnAfterCellUpdate, are checked against
 * the order state, and are then pushed to the order with Change(). The shared price editor and its
 * ConversionDataFilter switch between formatted prices and raw numbers around edit mode. Rows are
 * dropped when their connection disconnects or their account is reset empty, and LiveOrders
 * rebuilds the context menu and the button columns.
 */
using System;
using System.Windows.Forms;
using Infragistics.Win;
using Infragistics.Win.UltraWinGrid;
using Infragistics.Win.UltraWinEditors;
using Infragistics.Win.UltraWinDataSource;
using VeltaLia.Cbi;
using System.ComponentModel;
using System.Drawing;
using VeltaLia.Gui.Grid;
using System.Collections;
using Order = VeltaLia.Cbi.Order;
using ColumnStyle = Infragistics.Win.UltraWinGrid.ColumnStyle;
using VeltaLia.Strategy;

using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using VeltaLia.Cbi;

namespace VeltaLia.Gui
{
	public class OrderGridDisplay : System.Windows.Forms.UserControl
	{
		#region Variables
		private System.ComponentModel.IContainer components;
		private VeltaLia.Gui.Grid.NTGrid2 grdOrders;

		private OrderCancelEventHandler		orderCancelEventHandler;
		private OrderSelectedEventHandler	orderSelectedEventHandler;

		private bool						cancelOrdersInternally	= true;
		private bool						liveOrders				= true;
		/// <summary>
		/// Maps each Order to the UltraGridRow that shows it. There is no reverse table, so the
		/// row-to-order lookups in the edit handlers, the button handler and SelectedOrder scan
		/// every entry. Removing an entry does not delete its grid row.
		/// </summary>
		private System.Collections.Hashtable orderToRowInfo			= new System.Collections.Hashtable();
		/// <summary>
		/// While true, the Qty, Limit and Stop change handlers return at once, so cell writes are
		/// not sent to orders.
		/// </summary>
		internal bool						loading;

		/// <summary>
		/// These menu items are kept as fields so the LiveOrders setter can insert the same
		/// instances again after removing them from the context menu.
		/// </summary>
		private ToolStripMenuItem			cancelMenu				= new ToolStripMenuItem("Cancel Order");
		private ToolStripMenuItem			filterAccountAllMenu	= new ToolStripMenuItem("All");
		private ToolStripMenuItem			filterAccountMenu		= new ToolStripMenuItem("Filter By Account");
		private ToolStripMenuItem			filterActiveOrdersMenu	= new ToolStripMenuItem("Filter Only Active Orders");
		
		/// <summary>
		/// Column and row index of the cell that was active before the last deactivation, recorded
		/// by OnBeforeCellDeactivate. A value of -1 in both means there is no cell to restore after
		/// a grid button is clicked.
		/// </summary>
		private int							previousColIndex		= -1;
		private int							previousRowIndex		= -1;

		/// <summary>
		/// One editor instance serves both the Limit and Stop columns. The mask written into
		/// priceEditorSettings on entering edit mode therefore applies to whichever of them is
		/// being edited.
		/// </summary>
		private Infragistics.Win.EmbeddableEditorBase			priceEditor;
		private DefaultEditorOwnerSettings						priceEditorSettings;
		/// <summary>
		/// Shared with priceEditor. Its pauseConversion flag is set on entering edit mode and
		/// cleared after leaving edit mode or after a cell update.
		/// </summary>
		private ConversionDataFilter							priceEditorDataFilter = new ConversionDataFilter();

		#endregion

		public OrderGridDisplay()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			if (Application.ExecutablePath.ToLower().IndexOf("devenv.exe") > -1) return;	// skip during design phase

			#region Grid columns

			// Column order fixes the indices used elsewhere. Increase, Decrease and Cancel end up
			// at 20, 21 and 22, which Load, OnAfterInitializeLayout and LiveOrders hide or show by
			// number. OnAfterInitializeLayout adds one width ratio for each of these 23 columns.
			grdOrders.DataTable.Band.Columns.Add("Instrument", typeof(string));
			grdOrders.DataTable.Band.Columns.Add("Action", typeof(string));
			grdOrders.DataTable.Band.Columns.Add("Order Type", typeof(string));
			grdOrders.DataTable.Band.Columns.Add("Qty", typeof(int));
			grdOrders.DataTable.Band.Columns.Add("Limit", typeof(double));
			grdOrders.DataTable.Band.Columns.Add("Stop", typeof(double));
			grdOrders.DataTable.Band.Columns.Add("State", typeof(string));
			grdOrders.DataTable.Band.Columns.Add("Filled", typeof(int));
			grdOrders.DataTable.Band.Columns.Add("Avg Price", typeof(double));
			grdOrders.DataTable.Band.Columns.Add("Remaining", typeof(int));
			grdOrders.DataTable.Band.Columns.Add("Name", typeof(string));
			grdOrders.DataTable.Band.Columns.Add("OCO", typeof(string));
			grdOrders.DataTable.Band.Columns.Add("TIF", typeof(string));
			grdOrders.DataTable.Band.Columns.Add("GTD", typeof(string));
			grdOrders.DataTable.Band.Columns.Add("Account", typeof(string));
			grdOrders.DataTable.Band.Columns.Add("Connection", typeof(string));
			grdOrders.DataTable.Band.Columns.Add("ID", typeof(string));
			grdOrders.DataTable.Band.Columns.Add("Strategy ID", typeof(string));
			grdOrders.DataTable.Band.Columns.Add("Token", typeof(string));
			grdOrders.DataTable.Band.Columns.Add("Time", typeof(DateTime));
			grdOrders.DataTable.Band.Columns.Add("Increase", typeof(string));
			grdOrders.DataTable.Band.Columns.Add("Decrease", typeof(string));
			grdOrders.DataTable.Band.Columns.Add("Cancel", typeof(string));
			#endregion

			// VeltaLia attach events
			VeltaLia.Cbi.Globals.Connections.ConnectionStatus += new ConnectionStatusEventHandler(OnConnectionStatus);
			// Account.Reset is a static event, so it is detached again in Dispose; while attached,
			// the static event keeps this control reachable.
			Account.Reset += new EventHandler(OnAccountReset);

			// order filter accounts
			filterAccountMenu.DropDownItems.Add(filterAccountAllMenu);
			
			// order cancel
			cancelMenu.Click += new EventHandler(OnCancelMenuClick);
			
			// context menu
			grdOrders.ContextMenuStrip.Items.Insert(0, cancelMenu);
			// The six items inserted at positions 0 to 5 sit ahead of the grid's own menu items.
			// The LiveOrders setter relies on this by removing the first six items before
			// inserting them again.
			grdOrders.ContextMenuStrip.Items.Insert(1, new ToolStripMenuItem("Cancel All Orders", null, new EventHandler(OnCancelAllClick)));
			grdOrders.ContextMenuStrip.Items.Insert(2, new ToolStripSeparator());
			
			// order status filter
			grdOrders.ContextMenuStrip.Items.Insert(3, filterActiveOrdersMenu);
			
			// account filter
			grdOrders.ContextMenuStrip.Items.Insert(4, filterAccountMenu);
			grdOrders.ContextMenuStrip.Items.Insert(5, new ToolStripSeparator());
			filterAccountMenu.DropDownItems.Add(filterAccountAllMenu);
			filterActiveOrdersMenu.Click += new EventHandler(OnFilterActiveOrdersMenuClick);
			// The account submenu is rebuilt in OnContextMenuPopup each time the menu opens, so
			// accounts that appear later are listed.
			grdOrders.ContextMenuStrip.Opening += new CancelEventHandler(OnContextMenuPopup);

			// Return and Tab are mapped to moving to the next row when the grid is in the
			// AddNewRow state.
			grdOrders.KeyActionMappings.Add(new GridKeyActionMapping(Keys.Return, UltraGridAction.NextRow, 0, UltraGridState.AddNewRow, 0, 0));
			grdOrders.KeyActionMappings.Add(new GridKeyActionMapping(Keys.Tab, UltraGridAction.NextRow, 0, UltraGridState.AddNewRow, 0, 0));

			// The editor edits doubles through a mask. The mask text itself is set for each edit
			// in OnBeforeEnterEditMode, from the instrument's tick size.
			priceEditorSettings			= new DefaultEditorOwnerSettings();
			priceEditorSettings.DataType = typeof(double);
			priceEditor					= new Infragistics.Win.EditorWithMask( new DefaultEditorOwner(priceEditorSettings)); 
			priceEditor.DataFilter		= priceEditorDataFilter;
			grdOrders.DisplayLayout.Bands[0].Columns["Limit"].Editor = priceEditor;
			grdOrders.DisplayLayout.Bands[0].Columns["Stop"].Editor = priceEditor;
			
			// These two handlers bracket an edit. Entering edit mode pauses price formatting so
			// the raw number is edited, and leaving edit mode resumes it.
			priceEditor.AfterExitEditMode		+= new EventHandler(OnAfterLeaveEditMode);
			priceEditor.BeforeEnterEditMode		+= new CancelEventHandler(OnBeforeEnterEditMode);
			
			// Button clicks and cell edits are how the user acts on orders. Cell deactivation only
			// records which cell to restore after a button click.
			grdOrders.ClickCellButton += new CellEventHandler(OnCellButtonClick);
			grdOrders.AfterCellUpdate += new CellEventHandler(OnAfterCellUpdate);
			grdOrders.BeforeCellDeactivate += new CancelEventHandler(OnBeforeCellDeactivate);
		}

		#region Add order row
		/// <summary>
		/// Adds a row for an order at the top of the grid, or refreshes the existing row when the
		/// order is already mapped, so repeated status events for one order never create duplicate
		/// rows. Cell values and the State colour are computed the same way as in
		/// RefreshGridByOrder and LoadOrders.
		/// </summary>
		internal void AddOrderRow(Order order)
		{
			if(this.orderToRowInfo.Contains(order))
			{
				RefreshGridByOrder(order);
				return;
			}
			
			string orderState = order.OrderState.ToString();
			// A rejected order shows the native error of its latest history entry after the state,
			// as "Rejected: " followed by that text. With an empty history only the state name is
			// shown.
			if (order.OrderState == OrderState.Rejected && order.History.Count > 0)
				orderState += ": " + ((OrderStatusEventArgs) order.History[order.History.Count-1]).NativeError;
			
			string orderType = string.Empty;
			// An Initialized order with SubmitIfTouched is displayed by its touch behaviour: a
			// Market order as Stop and a Limit order as StopLimit. Once it leaves Initialized, its
			// own OrderType is shown.
			if (order.SubmitIfTouched && order.OrderState == OrderState.Initialized && order.OrderType == OrderType.Market)
				orderType = OrderType.Stop.ToString();
			else if (order.SubmitIfTouched && order.OrderState == OrderState.Initialized && order.OrderType == OrderType.Limit)
				orderType = OrderType.StopLimit.ToString();
			else
				orderType = order.OrderType.ToString();
			
			string strategyId = string.Empty;
			// Strategy ID shows the name of the first owning strategy that is an AtmStrategy or a
			// NinjaScript strategy. It stays empty when none qualifies or FindByOrder returns
			// null.
			StrategyCollection sc = order.Account.Strategies.FindByOrder(order);
			if (sc != null)
				foreach (StrategyBase s in sc)
					if (s is AtmStrategy || s.IsNinjaScript)
					{
						strategyId = s.Name;
						break;
					}
			
			Infragistics.Win.UltraWinDataSource.UltraDataRow row = grdOrders.DataTable.Rows.Add(true);
			row.SetCellValue("Instrument", order.Instrument.FullName);
			row.SetCellValue("Action", order.OrderAction.ToString());
			row.SetCellValue("Order Type", orderType);
			row.SetCellValue("Qty", order.Quantity);
			row.SetCellValue("Limit", order.LimitPrice);
			row.SetCellValue("Stop", order.StopPrice);
			row.SetCellValue("State", orderState);
			row.SetCellValue("Filled", order.Filled);
			row.SetCellValue("Avg Price", order.AvgFillPrice);
			row.SetCellValue("Remaining", order.Quantity - order.Filled);
			row.SetCellValue("Name", order.Name);
			row.SetCellValue("OCO", order.Oco);
			row.SetCellValue("TIF", order.TimeInForce.ToString());
			// GTD is left blank when the date equals Globals.MaxDate.
			row.SetCellValue("GTD", order.Gtd == VeltaLia.Cbi.Globals.MaxDate ? "" : order.Gtd.ToString());
			row.SetCellValue("Account", order.Account.Name);
			row.SetCellValue("Connection", order.Connection == null ? "" : order.Connection.Options.Name);
			row.SetCellValue("ID", order.OrderId);
			row.SetCellValue("Strategy ID", strategyId);
			row.SetCellValue("Token", order.Token);
			row.SetCellValue("Time", order.Time);
			row.SetCellValue("Increase", "+");
			row.SetCellValue("Decrease", "-");
			row.SetCellValue("Cancel", "X");

			// The data row and the grid row are separate objects. The grid row is found from the
			// data row's list index, and it is what orderToRowInfo stores and what carries the
			// State colour.
			UltraGridRow r = this.grdOrders.Rows.GetRowWithListIndex(row.Index);
			// State colours are Lime for Working or PartFilled, Orange for PendingSubmit or
			// PendingChange, LightBlue for Accepted, Red for PendingCancel and Yellow for an
			// Initialized touch order. Every other state keeps this white.
			r.Cells["State"].Appearance.BackColor	= Color.White;
			
			if (order.OrderState == OrderState.Working || order.OrderState == OrderState.PartFilled)
				 r.Cells["State"].Appearance.BackColor	= Color.Lime;
			else if (order.OrderState == OrderState.PendingSubmit || order.OrderState == OrderState.PendingChange)
				 r.Cells["State"].Appearance.BackColor	= Color.Orange;
			else if (order.OrderState == OrderState.Accepted)
				r.Cells["State"].Appearance.BackColor	= Color.LightBlue;
			else if (order.OrderState == OrderState.PendingCancel)
				r.Cells["State"].Appearance.BackColor	= Color.Red;
			else if (order.OrderState == OrderState.Initialized && order.SubmitIfTouched)
				r.Cells["State"].Appearance.BackColor	= Color.Yellow;

			orderToRowInfo.Add(order, r);
			// New rows are moved to the top. The sort and filter refresh that follows reapplies
			// any active header sort, and the account or active-orders filter, to the new row.
			this.grdOrders.Rows.Move(r, 0);
			this.grdOrders.DisplayLayout.Bands[0].SortedColumns.RefreshSort(false);
			this.grdOrders.DisplayLayout.RefreshFilters();

			this.grdOrders.Refresh();
		}
		#endregion

		#region	Properties

		/// <summary>
		/// Read only by the Cancel Order menu. The Cancel button column always calls Cancel() on
		/// the order directly.
		/// </summary>
		public bool CancelOrdersInternally
		{
			get { return cancelOrdersInternally; }
			set { cancelOrdersInternally = value; }
		}

		/// <summary>
		/// Moves the limit and stop prices by one tick, by five ticks while exactly Control is
		/// held, or by ten while exactly Alt is held, then submits the change. Example: with a tick
		/// of 0.25, Control held and increase false, the step is -1.25, so a limit of 100 becomes
		/// 98.75. A stop price of 0 stays 0, because a zero price is never moved.
		/// </summary>
		private void ChangePrice(Order order, bool increase)
		{
			double tick = order.Instrument.MasterInstrument.TickSize;
			if (Control.ModifierKeys == Keys.Control)
				tick = tick * 5;
			else if(Control.ModifierKeys == Keys.Alt)
				tick = tick*10;
			
			if (!increase)
				tick = tick * -1;
			
			order.LimitPrice		= order.LimitPrice == 0 ? 0 : order.LimitPrice + tick;
			order.StopPrice			= order.StopPrice == 0 ? 0 : order.StopPrice + tick;
			order.Change();
		}

		/// <summary>
		/// Empties the grid rows and the order map together so no entry points at a removed row,
		/// and forgets the cell to restore after button clicks.
		/// </summary>
		public void Clear()
		{
			this.grdOrders.DataTable.Rows.Clear();
			this.orderToRowInfo.Clear();
			previousColIndex = -1;
			previousRowIndex = -1;
		}

		/// <summary>
		/// Detaches this control from the static Account.Reset event, from OrderStatus on the
		/// accounts of connections that are currently connected, and from connection status
		/// changes. Any exception while walking the connections is swallowed, so disposal still
		/// reaches the component cleanup.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			Account.Reset -= new EventHandler(OnAccountReset);

			if (Application.ExecutablePath.ToLower().IndexOf("devenv.exe") <= -1)
				try
				{
					#region Detach event handlers
					lock (VeltaLia.Cbi.Globals.Connections)
						foreach (Connection c in VeltaLia.Cbi.Globals.Connections)
							if (c.Status == ConnectionStatus.Connected)
								lock (c.Accounts)
									foreach (Account account in c.Accounts)
									{
										account.OrderStatus -= new OrderStatusEventHandler(OnAccountOrderStatus);
									}

					VeltaLia.Cbi.Globals.Connections.ConnectionStatus -= new ConnectionStatusEventHandler(OnConnectionStatus);
					#endregion
				} catch {}

			// Clean up any resources being used.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		internal void ForceResize()
		{
			grdOrders.ForceResize();
		}

		/// <summary>
		/// Designer layout with a single band, no adding, deleting or row selectors, and
		/// single-column sorting by header click. AllowUpdate starts as False and is switched to
		/// True in OnAfterInitializeLayout. FilterColumn is set to "Account", and the filter menu
		/// writes account names into RowFilter.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OrderGridDisplay));
			Infragistics.Win.Appearance appearance1					= new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance2					= new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance3					= new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance4					= new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance5					= new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance6					= new Infragistics.Win.Appearance();
			
			
			this.grdOrders = new VeltaLia.Gui.Grid.NTGrid2(this.components);
			((System.ComponentModel.ISupportInitialize)(this.grdOrders)).BeginInit();
			this.SuspendLayout();
			// 
			// grdOrders
			// 
			appearance1.BackColor = System.Drawing.Color.DarkGray;
			this.grdOrders.DisplayLayout.Appearance = appearance1;
			this.grdOrders.DisplayLayout.AutoFitStyle = Infragistics.Win.UltraWinGrid.AutoFitStyle.ResizeAllColumns;
			this.grdOrders.DisplayLayout.CaptionVisible = Infragistics.Win.DefaultableBoolean.False;
			this.grdOrders.DisplayLayout.MaxColScrollRegions = 1;
			this.grdOrders.DisplayLayout.MaxRowScrollRegions = 1;
			appearance2.BackColor = System.Drawing.Color.White;
			appearance2.ForeColor = System.Drawing.Color.Black;
			this.grdOrders.DisplayLayout.Override.ActiveCellAppearance = appearance2;
			appearance3.BackColor = System.Drawing.Color.LightBlue;
			this.grdOrders.DisplayLayout.Override.ActiveRowAppearance = appearance3;
			this.grdOrders.DisplayLayout.Override.AllowAddNew = Infragistics.Win.UltraWinGrid.AllowAddNew.No;
			this.grdOrders.DisplayLayout.Override.AllowColMoving = Infragistics.Win.UltraWinGrid.AllowColMoving.WithinBand;
			this.grdOrders.DisplayLayout.Override.AllowDelete = Infragistics.Win.DefaultableBoolean.False;
			this.grdOrders.DisplayLayout.Override.AllowRowSummaries = Infragistics.Win.UltraWinGrid.AllowRowSummaries.False;
			this.grdOrders.DisplayLayout.Override.AllowUpdate = Infragistics.Win.DefaultableBoolean.False;
			appearance4.TextVAlignAsString = "Middle";
			this.grdOrders.DisplayLayout.Override.CellAppearance = appearance4;
			this.grdOrders.DisplayLayout.Override.CellClickAction = Infragistics.Win.UltraWinGrid.CellClickAction.EditAndSelectText;
			this.grdOrders.DisplayLayout.Override.ColumnAutoSizeMode = Infragistics.Win.UltraWinGrid.ColumnAutoSizeMode.None;
			appearance5.TextVAlignAsString = "Middle";
			this.grdOrders.DisplayLayout.Override.EditCellAppearance = appearance5;
			appearance6.TextHAlignAsString = "Left";
			appearance6.TextVAlignAsString = "Middle";
			this.grdOrders.DisplayLayout.Override.HeaderAppearance = appearance6;
			this.grdOrders.DisplayLayout.Override.HeaderClickAction = Infragistics.Win.UltraWinGrid.HeaderClickAction.SortSingle;
			this.grdOrders.DisplayLayout.Override.RowSelectors = Infragistics.Win.DefaultableBoolean.False;
			this.grdOrders.DisplayLayout.Override.SelectTypeCell = Infragistics.Win.UltraWinGrid.SelectType.SingleAutoDrag;
			this.grdOrders.DisplayLayout.Override.SelectTypeCol = Infragistics.Win.UltraWinGrid.SelectType.Single;
			this.grdOrders.DisplayLayout.Override.SelectTypeRow = Infragistics.Win.UltraWinGrid.SelectType.Single;
			this.grdOrders.DisplayLayout.ViewStyle = Infragistics.Win.UltraWinGrid.ViewStyle.SingleBand;
			this.grdOrders.Dock = System.Windows.Forms.DockStyle.Fill;
			this.grdOrders.FilterColumn = "Account";
			this.grdOrders.Location = new System.Drawing.Point(0, 0);
			this.grdOrders.Name = "grdOrders";
			this.grdOrders.RowFilter = "";
			this.grdOrders.Size = new System.Drawing.Size(808, 320);
			this.grdOrders.TabIndex = 1;
			this.grdOrders.Text = "ntGrid21";
			this.grdOrders.WorkspaceOptions = null;
			this.grdOrders.AfterInitializeLayout += new VeltaLia.Gui.Grid.NTGrid2.AfterInitializeLayoutEventHandler(this.OnAfterInitializeLayout);
			// 
			// OrderGridDisplay
			// 
			this.Controls.Add(this.grdOrders);
			this.Name = "OrderGridDisplay";
			this.Size = new System.Drawing.Size(808, 320);
			this.Load += new EventHandler(this.OrderGridDisplay_Load);
			((System.ComponentModel.ISupportInitialize)(this.grdOrders)).EndInit();
			this.ResumeLayout(false);

		}
		
		/// <summary>
		/// Reads and writes the same grid RowFilter as the RowFilter property. An empty value is
		/// stored as string.Empty, which OnContextMenuPopup reads as the All item being checked.
		/// </summary>
		public string FilterAccount
		{
			get { return grdOrders.RowFilter; }
			set { grdOrders.RowFilter = value.Length == 0 ? string.Empty : value; }
		}

		#endregion
		
		#region	Public methods
		/// <summary>
		/// Gives the grid a fixed WorkspaceOptions key only when none was assigned, so an existing
		/// one is never replaced.
		/// </summary>
		private void Init()
		{
			if (grdOrders.WorkspaceOptions == null)
				grdOrders.WorkspaceOptions = new WorkspaceOptions("Grid-CA67EC33-A5EC-4137-8ECE-4F99C64049E0");
		}
		#endregion

		#region	Grid events
		/// <summary>
		/// Applies an edited Limit cell to its order, found by scanning orderToRowInfo for the
		/// edited row. A non-double value restores the old price without a message. A closed order,
		/// an Initialized order, an order that is neither Limit nor StopLimit, or a price of 0 or
		/// less restores it after an error box. An unchanged value does nothing. Writing the cell
		/// back does not recurse, because OnAfterCellUpdate detaches itself before calling here.
		/// </summary>
		private void LimitPriceChanged(CellEventArgs e)
		{
			if (loading) return;
			
			UltraGridRow row = e.Cell.Row;
			
			lock (orderToRowInfo)
			{
				foreach(DictionaryEntry entry in orderToRowInfo)
				{
					if ((UltraGridRow) entry.Value == row)
					{
						Order order = (Order) entry.Key;
						if (!(e.Cell.Value is double))
						{
							e.Cell.Value = order.LimitPrice;
							break;
						}
						double value = (double) e.Cell.Value;
						double oldValue = order.LimitPrice;
						
						if (value != oldValue)
						{
							if (order.TerminatedState)
							{
								MessageBox.Show("You can't change the limit price on an order which already is closed.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
								e.Cell.Value = oldValue;
								break;
							}
							else if(order.OrderState == OrderState.Initialized)
							{
								MessageBox.Show("You can't change the limit price on an order which is not yet submitted.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
								e.Cell.Value = oldValue;
								break;
							}
							else if (order.OrderType != OrderType.Limit && order.OrderType != OrderType.StopLimit)
							{
								MessageBox.Show("You only can change the limit price on limit and stop limit orders.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
								e.Cell.Value = oldValue;
								break;
							}
							else if (value <= 0)
							{
								MessageBox.Show("You can't set a limit price smaller/equal 0.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
								e.Cell.Value = oldValue;
								break;
							}
							else
							{
								order.LimitPrice = value;
								order.Change();
								break;
							}
						}
					}
				}
			}
		}
	
		/// <summary>
		/// Same flow as LimitPriceChanged, applied to the Qty cell but without an order-type check.
		/// Any submitted, non-terminated order takes a positive whole quantity: for example, 3
		/// edited to 5 sets Quantity to 5 and calls Change(). A value of 0 or less, or a non-int
		/// value, restores the old quantity.
		/// </summary>
		private void QuantityChanged(CellEventArgs e)
		{
			if (loading) return;
			
			UltraGridRow row = e.Cell.Row;
			
			lock (orderToRowInfo)
			{
				foreach(DictionaryEntry entry in orderToRowInfo)
				{
					if (entry.Value == row)
					{
						Order order = (Order) entry.Key;
						if (!(e.Cell.Value is int))
						{
							e.Cell.Value = order.Quantity;
							break;
						}
						int value = (int) e.Cell.Value;
						int oldValue = order.Quantity;
						
						if (value != oldValue)
						{
							if (order.TerminatedState)
							{
								MessageBox.Show("You can't change the quantity on an order which already is closed.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
								e.Cell.Value = oldValue;
								break;
							}
							else if(order.OrderState == OrderState.Initialized)
							{
								MessageBox.Show("You can't change the quantity on an order which is not yet submitted.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
								e.Cell.Value = oldValue;
								break;
							}
							else if (value <= 0)
							{
								MessageBox.Show("You can't set an order quantity smaller/equal 0.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
								e.Cell.Value = oldValue;
								break;
							}
							else
							{
								order.Quantity = value;
								order.Change();
								break;
							}
						}
					}
				}
			}
		}

		
		/// <summary>
		/// Rewrites every display cell of an existing row from the order. AfterCellUpdate is
		/// detached while the cells are written, so these programmatic writes do not reach the edit
		/// handlers and send the displayed values back to the order with Change(). The method
		/// returns without touching the grid when the order has no row.
		/// </summary>
		private void RefreshGridByOrder(Order order)
		{
			grdOrders.AfterCellUpdate -= new CellEventHandler(OnAfterCellUpdate);
			
			string orderState = order.OrderState.ToString();
			if (order.OrderState == OrderState.Rejected && order.History.Count > 0)
				orderState += ": " + ((OrderStatusEventArgs) order.History[order.History.Count-1]).NativeError;
			
			string orderType = string.Empty;
			if (order.SubmitIfTouched && order.OrderState == OrderState.Initialized && order.OrderType == OrderType.Market)
				orderType = OrderType.Stop.ToString();
			else if (order.SubmitIfTouched && order.OrderState == OrderState.Initialized && order.OrderType == OrderType.Limit)
				orderType = OrderType.StopLimit.ToString();
			else
				orderType = order.OrderType.ToString();
			
			string strategyId = string.Empty;
			StrategyCollection sc = order.Account.Strategies.FindByOrder(order);
			if (sc != null)
				foreach (StrategyBase s in sc)
					if (s is AtmStrategy || s.IsNinjaScript)
					{
						strategyId = s.Name;
						break;
					}
			
			if(!this.orderToRowInfo.Contains(order))
				return;

			UltraGridRow row							= (UltraGridRow) this.orderToRowInfo[order];
			row.Cells["Instrument"].Value				= order.Instrument.FullName;
			row.Cells["Action"].Value					= order.OrderAction.ToString();
			row.Cells["Order Type"].Value				= orderType;
			// Cells in edit mode are skipped so a status update does not overwrite a number the
			// user is typing.
			if (!row.Cells["Qty"].IsInEditMode)
				row.Cells["Qty"].Value					= order.Quantity;
			if (!row.Cells["Limit"].IsInEditMode)
				row.Cells["Limit"].Value				= order.LimitPrice;
			if (!row.Cells["Stop"].IsInEditMode)
				row.Cells["Stop"].Value					= order.StopPrice;
			row.Cells["State"].Value					= orderState;
			row.Cells["Filled"].Value					= order.Filled;
			row.Cells["Avg Price"].Value				= order.AvgFillPrice;
			row.Cells["Remaining"].Value				= order.Quantity - order.Filled;
			row.Cells["Name"].Value						= order.Name;
			row.Cells["OCO"].Value						= order.Oco;
			row.Cells["TIF"].Value						= order.TimeInForce.ToString();
			row.Cells["GTD"].Value						= order.Gtd == VeltaLia.Cbi.Globals.MaxDate ? "" : order.Gtd.ToString();
			row.Cells["Account"].Value					= order.Account.Name;
			row.Cells["Connection"].Value				= order.Connection == null ? "" : order.Connection.Options.Name;
			row.Cells["ID"].Value						= order.OrderId;
			row.Cells["Strategy ID"].Value				= strategyId;
			row.Cells["Token"].Value					= order.Token;
			row.Cells["Time"].Value						= order.Time;
			row.Cells["State"].Appearance.BackColor		= Color.White;
			
			if (order.OrderState == OrderState.Working || order.OrderState == OrderState.PartFilled)
				 row.Cells["State"].Appearance.BackColor	= Color.Lime;
			else if (order.OrderState == OrderState.PendingSubmit || order.OrderState == OrderState.PendingChange)
				 row.Cells["State"].Appearance.BackColor	= Color.Orange;
			else if (order.OrderState == OrderState.Accepted)
				row.Cells["State"].Appearance.BackColor	= Color.LightBlue;
			else if (order.OrderState == OrderState.PendingCancel)
				row.Cells["State"].Appearance.BackColor	= Color.Red;
			else if (order.OrderState == OrderState.Initialized && order.SubmitIfTouched)
				row.Cells["State"].Appearance.BackColor	= Color.Yellow;

			grdOrders.DisplayLayout.Bands[0].SortedColumns.RefreshSort(false);
			grdOrders.DisplayLayout.RefreshFilters();
			grdOrders.AfterCellUpdate += new CellEventHandler(OnAfterCellUpdate);
		}
		
		/// <summary>
		/// Drops only the map entry. The grid row stays and is no longer linked to an order, so
		/// edits and button clicks on it find no order.
		/// </summary>
		private void RemoveOrder(Order order)
		{
			if(this.orderToRowInfo.Contains(order))
				this.orderToRowInfo.Remove(order);
		}
		
		/// <summary>
		/// Same flow as LimitPriceChanged, applied to the Stop cell. Only Stop and StopLimit orders
		/// accept a new stop price.
		/// </summary>
		private void StopPriceChanged(CellEventArgs e)
		{
			if (loading) return;
			
			UltraGridRow row = e.Cell.Row;

			lock (orderToRowInfo)
			{
				foreach(DictionaryEntry entry in orderToRowInfo)
				{
					if ((UltraGridRow) entry.Value == row)
					{
						Order order = (Order) entry.Key;
						if (!(e.Cell.Value is double))
						{
							e.Cell.Value = order.StopPrice;
							break;
						}
						double value = (double) e.Cell.Value;
						double oldValue = order.StopPrice;
						
						if (value != oldValue)
						{
							if (order.TerminatedState)
							{
								MessageBox.Show("You can't change the stop price on an order which already is closed.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
								e.Cell.Value = oldValue;
								break;
							}
							else if(order.OrderState == OrderState.Initialized)
							{
								MessageBox.Show("You can't change the stop price on an order which is not yet submitted.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
								e.Cell.Value = oldValue;
								break;
							}
							else if (order.OrderType != OrderType.Stop && order.OrderType != OrderType.StopLimit)
							{
								MessageBox.Show("You only can change the stop price on stop and stop limit orders.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
								e.Cell.Value = oldValue;
								break;
							}
							else if (value <= 0)
							{
								MessageBox.Show("You can't set a stop price smaller/equal 0.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
								e.Cell.Value = oldValue;
								break;
							}
							else
							{
								order.StopPrice = value;
								order.Change();
								break;
							}
						}
					}
				}
			}
		}

		
		#region Accessors

		public int RowCount { get { return grdOrders.Rows.Count; } }
		public string RowFilter
		{
			get { return grdOrders.RowFilter; }
			set { grdOrders.RowFilter = value.Length == 0 ? string.Empty : value; }
		}

		/// <summary>
		/// Finds the order of the active row by scanning orderToRowInfo. Returns null when no row
		/// is active or the active row is not mapped.
		/// </summary>
		public Order SelectedOrder
		{
			get 
			{
				if (grdOrders.ActiveRow == null) return null;
			
				foreach(DictionaryEntry entry in orderToRowInfo)
					if (entry.Value == grdOrders.ActiveRow)
						return (Order) entry.Key;

				return null;
			}
		}
		#endregion
		
		/// <summary>
		/// Adds one row per order inside a single grid update. Grid rows are looked up and mapped
		/// only after EndUpdate and the sort and filter refresh, using the list index and State
		/// colour saved for each order. The orders passed in must not already have rows, because
		/// Hashtable.Add throws when an order is already a key in orderToRowInfo.
		/// </summary>
		internal void LoadOrders(OrderCollection orders, bool sort)
		{
			ArrayList gridRowInfos = new ArrayList();
			
			// CompareOrderTime sorts by Time descending, so the newest order gets the first row.
			if (sort) orders.Sort(new CompareOrderTime());
			
			grdOrders.BeginUpdate();
			
			for(int i = 0; i < orders.Count; i++)
			{
				Order order = orders[i];
				
				string orderState = order.OrderState.ToString();
				if (order.OrderState == OrderState.Rejected && order.History.Count > 0)
					orderState += ": " + ((OrderStatusEventArgs) order.History[order.History.Count-1]).NativeError;
				
				string orderType = string.Empty;
				if (order.SubmitIfTouched && order.OrderState == OrderState.Initialized && order.OrderType == OrderType.Market)
					orderType = OrderType.Stop.ToString();
				else if (order.SubmitIfTouched && order.OrderState == OrderState.Initialized && order.OrderType == OrderType.Limit)
					orderType = OrderType.StopLimit.ToString();
				else
					orderType = order.OrderType.ToString();
				
				string strategyId = string.Empty;
				StrategyCollection sc = order.Account.Strategies.FindByOrder(order);
				if (sc != null)
					foreach (StrategyBase s in sc)
						if (s is AtmStrategy || s.IsNinjaScript)
						{
							strategyId = s.Name;
							break;
						}

				Infragistics.Win.UltraWinDataSource.UltraDataRow row = grdOrders.DataTable.Rows.Add(true);
				row.SetCellValue("Instrument", order.Instrument.FullName);
				row.SetCellValue("Action", order.OrderAction.ToString());
				row.SetCellValue("Order Type", orderType);
				row.SetCellValue("Qty", order.Quantity);
				row.SetCellValue("Limit", order.LimitPrice);
				row.SetCellValue("Stop", order.StopPrice);
				row.SetCellValue("State", orderState);
				row.SetCellValue("Filled", order.Filled);
				row.SetCellValue("Avg Price", order.AvgFillPrice);
				row.SetCellValue("Remaining", order.Quantity - order.Filled);
				row.SetCellValue("Name", order.Name);
				row.SetCellValue("OCO", order.Oco);
				row.SetCellValue("TIF", order.TimeInForce.ToString());
				row.SetCellValue("GTD", order.Gtd == VeltaLia.Cbi.Globals.MaxDate ? "" : order.Gtd.ToString());
				row.SetCellValue("Account", order.Account.Name);
				row.SetCellValue("Connection", order.Connection == null ? "" : order.Connection.Options.Name);
				row.SetCellValue("ID", order.OrderId);
				row.SetCellValue("Strategy ID", strategyId);
				row.SetCellValue("Token", order.Token);
				row.SetCellValue("Time", order.Time);
				row.SetCellValue("Increase", "+");
				row.SetCellValue("Decrease", "-");
				row.SetCellValue("Cancel", "X");
				
				Color rowColor = Color.White;

				if (order.OrderState == OrderState.Working || order.OrderState == OrderState.PartFilled)
					rowColor = Color.Lime;
				else if (order.OrderState == OrderState.PendingSubmit || order.OrderState == OrderState.PendingChange)
					rowColor = Color.Orange;
				else if (order.OrderState == OrderState.Accepted)
					rowColor = Color.LightBlue;
				else if (order.OrderState == OrderState.PendingCancel)
					 rowColor = Color.Red;
				else if (order.OrderState == OrderState.Initialized && order.SubmitIfTouched)
					rowColor = Color.Yellow;

				// Each entry is {list index, order, colour}. GetRowWithListIndex later resolves
				// the list index to its grid row, whatever order the rows are displayed in.
				gridRowInfos.Add(new object[] {row.Index, order, rowColor});
			}			
			grdOrders.EndUpdate();

			this.grdOrders.DisplayLayout.Bands[0].SortedColumns.RefreshSort(false);
			this.grdOrders.DisplayLayout.RefreshFilters();
			
			for (int idx = 0; idx < gridRowInfos.Count; idx++)
			{
				int row;
				Order	order;
				Color 	orderColor;

				row				= (int) ((object[]) gridRowInfos[idx])[0];
				order			= (Order) ((object[]) gridRowInfos[idx])[1];
				orderColor		= (Color) ((object[]) gridRowInfos[idx])[2];
				
				UltraGridRow r = this.grdOrders.Rows.GetRowWithListIndex(row);
				orderToRowInfo.Add(order, r);
				r.Cells["State"].Appearance.BackColor = orderColor;
			}
		}
		
		#endregion

		#region	Events
		/// <summary>
		/// Raised from the Cancel Order menu only when CancelOrdersInternally is false; otherwise
		/// the order is cancelled directly.
		/// </summary>
		[Description("Signaled when a order is cancelled.")]
		public event OrderCancelEventHandler	OrderCancel
		{
			add		{ orderCancelEventHandler		+= value;}
			remove	{ orderCancelEventHandler		-= value;}
		}

		/// <summary>
		/// When orders are not live, hides the Increase, Decrease and Cancel button columns
		/// (indices 20 to 22) and keeps them out of the column chooser.
		/// </summary>
		private void OrderGridDisplay_Load(object sender, System.EventArgs e)
		{
			if (Application.ExecutablePath.ToLower().IndexOf("devenv.exe") > -1) return;	// skip during design phase
			this.Init();
			if(!this.liveOrders)
			{
				grdOrders.DisplayLayout.Bands[0].Columns[20].Hidden = true;
				grdOrders.DisplayLayout.Bands[0].Columns[21].Hidden = true;
				grdOrders.DisplayLayout.Bands[0].Columns[22].Hidden = true;
				grdOrders.DisplayLayout.Bands[0].Columns[20].ExcludeFromColumnChooser = ExcludeFromColumnChooser.True;
				grdOrders.DisplayLayout.Bands[0].Columns[21].ExcludeFromColumnChooser = ExcludeFromColumnChooser.True;
				grdOrders.DisplayLayout.Bands[0].Columns[22].ExcludeFromColumnChooser = ExcludeFromColumnChooser.True;
			}
		}
		
		[Description("Signaled when a order is selected.")]
		public event OrderSelectedEventHandler	OrderSelected
		{
			add		{ orderSelectedEventHandler		+= value;}
			remove	{ orderSelectedEventHandler		-= value;}
		}
		#endregion

		#region	Properties
		/// <summary>
		/// Switching modes clears all rows, then removes up to six leading context menu items and
		/// the ConnectionStatus handler. Each removal is guarded, so a shorter menu is simply
		/// emptied. For live orders the setter inserts the items again, shows the button columns
		/// and reattaches the handler. Hiding those columns for non-live mode happens in Load and
		/// OnAfterInitializeLayout, not here.
		/// </summary>
		public bool LiveOrders
		{
			get { return this.liveOrders; }
			set
			{
				if (Application.ExecutablePath.ToLower().IndexOf("devenv.exe") > -1) return;	// skip during design phase
				this.liveOrders = value;
				Clear();

				if (grdOrders.ContextMenuStrip.Items.Count > 0)
					grdOrders.ContextMenuStrip.Items.RemoveAt(0);
				if (grdOrders.ContextMenuStrip.Items.Count > 0)
					grdOrders.ContextMenuStrip.Items.RemoveAt(0);
				if (grdOrders.ContextMenuStrip.Items.Count > 0)
					grdOrders.ContextMenuStrip.Items.RemoveAt(0);
				if (grdOrders.ContextMenuStrip.Items.Count > 0)
					grdOrders.ContextMenuStrip.Items.RemoveAt(0);
				if (grdOrders.ContextMenuStrip.Items.Count > 0)
					grdOrders.ContextMenuStrip.Items.RemoveAt(0);
				if (grdOrders.ContextMenuStrip.Items.Count > 0)
					grdOrders.ContextMenuStrip.Items.RemoveAt(0);
				
				
				VeltaLia.Cbi.Globals.Connections.ConnectionStatus -= new ConnectionStatusEventHandler(OnConnectionStatus);
								
				if(this.liveOrders)
				{
					this.grdOrders.ContextMenuStrip.Items.Insert(0, cancelMenu);
					this.grdOrders.ContextMenuStrip.Items.Insert(1, new ToolStripMenuItem("Cancel All Orders", null, new EventHandler(OnCancelAllClick)));
					this.grdOrders.ContextMenuStrip.Items.Insert(2, new ToolStripSeparator());
				
					// order status filter
					this.grdOrders.ContextMenuStrip.Items.Insert(3, filterActiveOrdersMenu);
				
					// account filter
					this.grdOrders.ContextMenuStrip.Items.Insert(4, filterAccountMenu);
					this.grdOrders.ContextMenuStrip.Items.Insert(5, new ToolStripSeparator());
					
					if(grdOrders.DisplayLayout.Bands[0].Columns[20].Hidden)
					{
						grdOrders.DisplayLayout.Bands[0].Columns[20].Hidden = false;
						grdOrders.DisplayLayout.Bands[0].Columns[20].ExcludeFromColumnChooser = ExcludeFromColumnChooser.False;
					} 
					if(grdOrders.DisplayLayout.Bands[0].Columns[21].Hidden)
					{
						grdOrders.DisplayLayout.Bands[0].Columns[21].Hidden = false;
						grdOrders.DisplayLayout.Bands[0].Columns[21].ExcludeFromColumnChooser = ExcludeFromColumnChooser.False;
					} 
					if(grdOrders.DisplayLayout.Bands[0].Columns[22].Hidden)
					{
						grdOrders.DisplayLayout.Bands[0].Columns[22].Hidden = false;
						grdOrders.DisplayLayout.Bands[0].Columns[22].ExcludeFromColumnChooser = ExcludeFromColumnChooser.False;
					} 
					
					// VeltaLia attach events
					VeltaLia.Cbi.Globals.Connections.ConnectionStatus += new ConnectionStatusEventHandler(OnConnectionStatus);
				}

			}
		}
		#endregion
		#region	Event Handlers
		#region	VeltaLia event handlers
		/// <summary>
		/// Runs for each account announced on a connection that has just connected. It subscribes
		/// to the account's order status events and loads its current orders without sorting.
		/// </summary>
		private void OnAccountsAccount(object sender, AccountEventArgs e)
		{
			e.Account.OrderStatus += new OrderStatusEventHandler(OnAccountOrderStatus);
			
			LoadOrders(e.Account.Orders, false);
		}

		/// <summary>
		/// Each order status change adds or refreshes the order's row. In non-live mode the event
		/// is ignored; this check matters because the LiveOrders setter does not detach these
		/// account handlers.
		/// </summary>
		private void OnAccountOrderStatus(object sender, OrderStatusEventArgs e)
		{
			if (!this.LiveOrders) return;
			
			AddOrderRow(e.Order);
		}

		/// <summary>
		/// Removes rows for an account only once that account reports no orders, matching orders by
		/// account name. Rows are deleted without a prompt, and map entries are removed in a second
		/// loop because a Hashtable cannot be modified while it is being enumerated.
		/// </summary>
		private void OnAccountReset(object sender, EventArgs e)
		{
			if (!this.LiveOrders) return;
			
			if (((Account) sender).Orders.Count > 0) return;
			
			ArrayList orders = new ArrayList();
			foreach(DictionaryEntry entry in orderToRowInfo)
			{
				Order order = (Order) entry.Key;
				if (order.Account != null && order.Account.Name == ((Account) sender).Name)
				{
					orders.Add(order);
					((UltraGridRow) orderToRowInfo[order]).Delete(false);
					previousColIndex						= -1;
					previousRowIndex						= -1;
				}
			}			
			for (int i = 0; i < orders.Count; i++)
				orderToRowInfo.Remove(orders[i]);  
		}
		
		/// <summary>
		/// Dispatches edits of Qty, Limit and Stop to their handlers. The handler is detached
		/// during dispatch so that writing an old value back into a rejected cell does not raise
		/// this event again. Clearing the pause afterwards makes the price cells show formatted
		/// prices again.
		/// </summary>
		private void OnAfterCellUpdate(object sender, Infragistics.Win.UltraWinGrid.CellEventArgs	e)
		{
			grdOrders.AfterCellUpdate -= new CellEventHandler(OnAfterCellUpdate);
			
			switch (e.Cell.Column.Key)
			{
				case "Qty":
					this.QuantityChanged(e);
					break;
				case "Limit":
					this.LimitPriceChanged(e);
					break;
				case "Stop":
					this.StopPriceChanged(e);
					break;
			}
			
			grdOrders.AfterCellUpdate += new CellEventHandler(OnAfterCellUpdate);
			priceEditorDataFilter.pauseConversion = false;
		}
		
		/// <summary>
		/// Runs once the grid layout exists. It enables updating, makes Qty, Limit and Stop enter
		/// edit mode on click, removes the mask prompt characters and turns the last three columns
		/// into buttons that are always drawn. It also shows Time in general date format as
		/// read-only and formats prices as fixed-point.
		/// </summary>
		private void OnAfterInitializeLayout(object sender, EventArgs e)
		{
			if (Application.ExecutablePath.ToLower().IndexOf("devenv.exe") > -1) return;	// skip during design phase
			grdOrders.DisplayLayout.Override.AllowUpdate = DefaultableBoolean.True;
			grdOrders.DisplayLayout.Bands[0].Columns["Qty"].CellClickAction = CellClickAction.Edit;
			grdOrders.DisplayLayout.Bands[0].Columns["Limit"].CellClickAction = CellClickAction.Edit;
			grdOrders.DisplayLayout.Bands[0].Columns["Stop"].CellClickAction = CellClickAction.Edit;
			
			grdOrders.DisplayLayout.Bands[0].Columns["Qty"].PromptChar = '\0';
			grdOrders.DisplayLayout.Bands[0].Columns["Limit"].PromptChar = '\0';
			grdOrders.DisplayLayout.Bands[0].Columns["Stop"].PromptChar = '\0';
			grdOrders.DisplayLayout.Bands[0].Columns["Increase"].Style = ColumnStyle.Button;
			grdOrders.DisplayLayout.Bands[0].Columns["Decrease"].Style = ColumnStyle.Button;
			grdOrders.DisplayLayout.Bands[0].Columns["Cancel"].Style = ColumnStyle.Button;
			grdOrders.DisplayLayout.Bands[0].Columns["Increase"].ButtonDisplayStyle = Infragistics.Win.UltraWinGrid.ButtonDisplayStyle.Always;
			grdOrders.DisplayLayout.Bands[0].Columns["Decrease"].ButtonDisplayStyle = Infragistics.Win.UltraWinGrid.ButtonDisplayStyle.Always;
			grdOrders.DisplayLayout.Bands[0].Columns["Cancel"].ButtonDisplayStyle = Infragistics.Win.UltraWinGrid.ButtonDisplayStyle.Always;
			grdOrders.DisplayLayout.Bands[0].Columns["Time"].Format = "G";
			grdOrders.DisplayLayout.Bands[0].Columns["Time"].CellActivation = Activation.NoEdit;
			grdOrders.DisplayLayout.Bands[0].Columns["Limit"].Format = "f";
			grdOrders.DisplayLayout.Bands[0].Columns["Stop"].Format = "f";
			
			// One equal ratio for each of the 23 columns; the count matches the columns added in
			// the constructor.
			grdOrders.ColumnRatios.Clear();
			grdOrders.ColumnRatios.Add(1d);
			grdOrders.ColumnRatios.Add(1d);
			grdOrders.ColumnRatios.Add(1d);
			grdOrders.ColumnRatios.Add(1d);
			grdOrders.ColumnRatios.Add(1d);
			grdOrders.ColumnRatios.Add(1d);
			grdOrders.ColumnRatios.Add(1d);
			grdOrders.ColumnRatios.Add(1d);
			grdOrders.ColumnRatios.Add(1d);
			grdOrders.ColumnRatios.Add(1d);
			grdOrders.ColumnRatios.Add(1d);
			grdOrders.ColumnRatios.Add(1d);
			grdOrders.ColumnRatios.Add(1d);
			grdOrders.ColumnRatios.Add(1d);
			grdOrders.ColumnRatios.Add(1d);
			grdOrders.ColumnRatios.Add(1d);
			grdOrders.ColumnRatios.Add(1d);
			grdOrders.ColumnRatios.Add(1d);
			grdOrders.ColumnRatios.Add(1d);
			grdOrders.ColumnRatios.Add(1d);
			grdOrders.ColumnRatios.Add(1d);
			grdOrders.ColumnRatios.Add(1d);
			grdOrders.ColumnRatios.Add(1d);
			
			grdOrders.DisplayLayout.Override.CellAppearance.TextHAlign = HAlign.Right;
			grdOrders.DisplayLayout.Override.EditCellAppearance.TextHAlign = HAlign.Right;
			
			if(!liveOrders)
			{
				grdOrders.DisplayLayout.Bands[0].Columns[20].Hidden = true;
				grdOrders.DisplayLayout.Bands[0].Columns[21].Hidden = true;
				grdOrders.DisplayLayout.Bands[0].Columns[22].Hidden = true;
				grdOrders.DisplayLayout.Bands[0].Columns[20].ExcludeFromColumnChooser = ExcludeFromColumnChooser.True;
				grdOrders.DisplayLayout.Bands[0].Columns[21].ExcludeFromColumnChooser = ExcludeFromColumnChooser.True;
				grdOrders.DisplayLayout.Bands[0].Columns[22].ExcludeFromColumnChooser = ExcludeFromColumnChooser.True;
			}
			
			
		}


		
		private void OnAfterLeaveEditMode(object sender, System.EventArgs e)
		{
			priceEditorDataFilter.pauseConversion = false;
		}
		
		/// <summary>
		/// Remembers the cell being left so that OnCellButtonClick can activate it again after a
		/// button click.
		/// </summary>
		private void OnBeforeCellDeactivate(object sender, CancelEventArgs e)
		{
			previousColIndex = grdOrders.ActiveCell.Column.Index;
			previousRowIndex = grdOrders.ActiveRow.Index;
		}

		/// <summary>
		/// Builds the edit mask from the row's instrument tick size: five n places followed by the
		/// tick format string with each 0 turned into n. For example, a tick format of "0.00" gives
		/// "nnnnnn.nn". Any failure, such as an unknown instrument, falls back to that same mask.
		/// Pausing conversion makes the active row's price cells show the raw double while editing.
		/// </summary>
		private void OnBeforeEnterEditMode(object sender, CancelEventArgs e)
		{
			try
			{
				Instrument instrument = Instrument.GetObject((string) grdOrders.ActiveCell.Row.Cells["Instrument"].Value);
				string tmpFormatString = "nnnnn" + Globals.GetTickFormatString(instrument.MasterInstrument.TickSize);
				priceEditorSettings.MaskInput = tmpFormatString.Replace('0','n');
			}
			catch {priceEditorSettings.MaskInput = "nnnnnn.nn";}
			priceEditorDataFilter.pauseConversion = true;
		}
		
		/// <summary>
		/// Cancels the orders of every account on every connection, regardless of the account or
		/// active-orders filter shown in the grid.
		/// </summary>
		private void OnCancelAllClick(object sender, EventArgs e)
		{
			foreach (Connection connection in VeltaLia.Cbi.Globals.Connections)
				foreach (VeltaLia.Cbi.Account account in connection.Accounts)
					account.CancelAllOrders(null);
		}
		
		/// <summary>
		/// Acts on the active row. With CancelOrdersInternally the order cancels itself; otherwise
		/// OrderCancel subscribers handle it, and with no subscribers nothing happens.
		/// </summary>
		private void OnCancelMenuClick(object sender, System.EventArgs e)
		{
			if (grdOrders.ActiveRow == null) return;

			if (this.CancelOrdersInternally)
				this.SelectedOrder.Cancel();
			else if (this.orderCancelEventHandler != null)
				this.orderCancelEventHandler(this, new OrderCancelEventArgs(this.SelectedOrder));
		}

		/// <summary>
		/// Handles the Increase, Decrease and Cancel buttons. Focus first goes back to the cell
		/// recorded by OnBeforeCellDeactivate, with that handler detached so the reactivation does
		/// not overwrite the record; with no record, the row and cell are deactivated instead. The
		/// row's order is then found and acted on, and its row is refreshed at once instead of
		/// waiting for a status event.
		/// </summary>
		private void OnCellButtonClick(object sender, Infragistics.Win.UltraWinGrid.CellEventArgs e)
		{
			if (e.Cell.Row == null) return;
				
			grdOrders.BeforeCellDeactivate -= new CancelEventHandler(OnBeforeCellDeactivate);
			if(previousRowIndex >= 0 && previousColIndex >= 0)
				grdOrders.Rows[previousRowIndex].Cells[previousColIndex].Activate();
			else
			{
				e.Cell.Row.Activated = false;
				e.Cell.Activated = false;
				previousRowIndex = -1;
				previousColIndex = -1;
			}
				
			grdOrders.BeforeCellDeactivate += new CancelEventHandler(OnBeforeCellDeactivate);
			
			Order order = null;
			foreach(DictionaryEntry entry in orderToRowInfo)
			{
				if ((UltraGridRow) entry.Value == e.Cell.Row)
				{
					order = (Order) entry.Key;
					break;
				}
			}
				
			if (order != null)
			{
				switch (e.Cell.Column.Key)
				{
					case "Increase":
						ChangePrice(order, true);
						break;
					case "Decrease":
						ChangePrice(order, false);
						break;
					case "Cancel":
						order.Cancel();
						break;
				}
				RefreshGridByOrder(order);
			}
		}
		
		/// <summary>
		/// A connection moving from Connecting to Connected starts listening for its accounts. A
		/// disconnect stops listening and deletes the rows of every order on that connection. Map
		/// entries are removed after the loop, since the Hashtable cannot change while its keys are
		/// enumerated.
		/// </summary>
		private void OnConnectionStatus(object sender, ConnectionStatusEventArgs e)
		{
			if (e.Status == ConnectionStatus.Connected && e.OldStatus == ConnectionStatus.Connecting)
			{
				e.Connection.Accounts.Account += new AccountEventHandler(OnAccountsAccount);
			}
			else if (e.Status == ConnectionStatus.Disconnected)
			{
				e.Connection.Accounts.Account -= new AccountEventHandler(OnAccountsAccount);
	
				
				ArrayList orders = new ArrayList();
				foreach(Order order in orderToRowInfo.Keys)
				{
					if (order.Account.Connection == e.Connection)
					{
						orders.Add(order);
						((UltraGridRow) orderToRowInfo[order]).Delete(false);
					}
				}			
				for (int i = 0; i < orders.Count; i++)
					orderToRowInfo.Remove(orders[i]);
				previousColIndex						= -1;
				previousRowIndex						= -1;
			}
		}
		
		/// <summary>
		/// Rebuilds the account submenu on each opening. It detaches the click handler from the old
		/// items, including All, clears them, then adds All plus one item for each account of every
		/// connection, checking the item that matches the current filter. The All item instance is
		/// reused, so its handler ends up attached exactly once after each opening.
		/// </summary>
		private void OnContextMenuPopup(object sender, CancelEventArgs e)
		{
			// clear filter accounts
			foreach (ToolStripMenuItem m in filterAccountMenu.DropDownItems)
				m.Click -= new EventHandler(OnFilterAccountMenuClick);
			filterAccountMenu.DropDownItems.Clear();
			filterAccountMenu.DropDownItems.Add(filterAccountAllMenu);

			// filter accounts
			ToolStripMenuItem menu;
			foreach (Connection connection in VeltaLia.Cbi.Globals.Connections)
				foreach (Account account in connection.Accounts)
				{
					menu = new ToolStripMenuItem(account.Name);
					menu.Click += new EventHandler(OnFilterAccountMenuClick);
					menu.Checked = this.FilterAccount == account.Name;
					filterAccountMenu.DropDownItems.Add(menu);
				}
	
			filterAccountAllMenu.Checked	= this.FilterAccount		== "";
			filterAccountAllMenu.Click += new EventHandler(OnFilterAccountMenuClick);
			
			filterActiveOrdersMenu.Checked = filterActiveOrders;
		}
		
		/// <summary>
		/// The All item maps to an empty filter, and any other item filters by its text, which is
		/// the account name. Both properties write the same grid RowFilter.
		/// </summary>
		private void OnFilterAccountMenuClick(object sender, EventArgs e)
		{
			ToolStripMenuItem menu = (ToolStripMenuItem) sender;
			this.FilterAccount		= menu.Text == "All" ? ""	: menu.Text;			
			this.RowFilter = menu.Text == "All" ? "" : menu.Text;
		}

		/// <summary>
		/// Toggled by the Filter Only Active Orders item and read back into that item's check mark
		/// whenever the menu opens.
		/// </summary>
		private bool filterActiveOrders = false;
		/// <summary>
		/// Turning the filter on adds a StatusFilterCondition to the State column; turning it off
		/// clears every State condition.
		/// </summary>
		private void OnFilterActiveOrdersMenuClick(object sender, EventArgs e)
		{
			filterActiveOrders = !filterActiveOrders;
			if (filterActiveOrders)
				grdOrders.DisplayLayout.Bands[0].ColumnFilters["State"].FilterConditions.Add(
					new StatusFilterCondition(
					grdOrders.DisplayLayout.Bands[0].Columns["State"],
						FilterComparisionOperator.Custom,
							"Filled") );
			else
				grdOrders.DisplayLayout.Bands[0].ColumnFilters["State"].FilterConditions.Clear();
		}

		

		#region	Delegates
		/// <summary>
		/// Compares y to x, which gives descending Time order when passed to Sort.
		/// </summary>
		private class CompareOrderTime : IComparer
		{
			public int Compare(Object x, Object y)
			{
				return ((Order) y).Time.CompareTo(((Order) x).Time);
			}
		}
		
		/// <summary>
		/// Custom filter that keeps a row only when its State text exactly matches one of seven
		/// active state names. Any other text, including a rejected state with an error suffix, is
		/// hidden.
		/// </summary>
		private class StatusFilterCondition : FilterCondition
		{
			/// <summary>
			/// Serialization constructor, passed straight to the base class.
			/// </summary>
			public StatusFilterCondition(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) :
				base(info, context) {}
			
			public StatusFilterCondition( UltraGridColumn column, FilterComparisionOperator comparisionOperator, object compareValue ) :
				base(column, comparisionOperator, compareValue) {}
			
			public override bool MeetsCriteria(UltraGridRow row)
			{
				string state = (string) row.Cells["State"].Value;
				
				return 
					state == OrderState.Initialized.ToString() ||
					state == OrderState.Accepted.ToString() ||
					state == OrderState.PartFilled.ToString() ||
					state == OrderState.PendingCancel.ToString() ||
					state == OrderState.PendingChange.ToString() ||
					state == OrderState.PendingSubmit.ToString() ||
					state == OrderState.Working.ToString();
			}

		}
	
		/// <summary>
		/// Converts between the double stored in the Limit and Stop cells and the text shown for
		/// them.
		/// </summary>
		private class ConversionDataFilter : Infragistics.Win.IEditorDataFilter
		{
			/// <summary>
			/// True while a price cell is being edited, which lets the active row show raw values
			/// instead of formatted prices.
			/// </summary>
			public bool pauseConversion = false;

			#region IEditorDataFilter Members

			public object Convert(Infragistics.Win.EditorDataFilterConvertArgs conversionArgs)
			{	
				switch (conversionArgs.Direction)
				{
					// For a non-null convertible value, the active row keeps its raw value during
					// an edit. Any other row marks the conversion handled and formats the value
					// with its instrument's FormatPrice in the current culture. When the
					// instrument is not found, null is returned with Handled set.
					case ConversionDirection.EditorToDisplay:
						if(conversionArgs.Value != null && !(conversionArgs.Value is DBNull)
							&& conversionArgs.Value is IConvertible)
						{
							Infragistics.Win.UltraWinGrid.UltraGridRow ultraRow = ((UltraGridCell)conversionArgs.Context).Row;
							if(ultraRow.IsActiveRow && pauseConversion) 
								return conversionArgs.Value;
							else
							{
								conversionArgs.Handled = true;
								Instrument instrument = Instrument.GetObject((string) ultraRow.Cells["Instrument"].Value);
								if (instrument != null)
									return(instrument.MasterInstrument.FormatPrice((double) conversionArgs.Value, VeltaLia.Cbi.Globals.CurrentCulture));
							}
						}
																     
						break;

					// Passes a non-null convertible value back to the editor unchanged. DBNull,
					// null and other values reach the final return null.
					case ConversionDirection.DisplayToEditor:
						if(conversionArgs.Value != null && !(conversionArgs.Value is DBNull)){
							if(conversionArgs.Value is IConvertible)
							{
								return conversionArgs.Value;
							}
						}
						break;
				}

				return null;
			}

			#endregion
		}		

		#endregion
		#endregion
		#endregion
	}
}
