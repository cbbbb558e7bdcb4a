/*
 * Shows the live orders of one account and instrument in an Infragistics grid, with one row per
 * group of orders that share a name and a limit and stop price. Setting Account or Instrument
 * calls ResetDisplay, which clears the grid and feeds every non-terminated order through AddOrder;
 * each account order-status event also goes through AddOrder, which moves the order between groups
 * and redraws the affected rows with Display. Editing the Remaining cell resizes the group in
 * OnAfterCellUpdate, and the button columns shift prices or cancel. The context menu is rebuilt on
 * every popup, and menu2Order hands the chosen order to the click handlers that toggle or
 * configure auto chase, auto trail and auto breakeven strategies.
 */
namespace VeltaLia.Gui.BasicEntry
{
	#region Using declarations
	using System;
	using System.ComponentModel;
	using System.Collections;
	using System.Drawing;
	using System.Windows.Forms;
	using Infragistics.Win.UltraWinGrid;
	using Infragistics.Win.UltraWinDataSource;
	using VeltaLia.Cbi;
	using VeltaLia.Data;
	using VeltaLia.Indicator;
	using VeltaLia.Strategy;
	using VeltaLia.Gui;
	using VeltaLia.Gui.Chart;
	using VeltaLia.Gui.Grid;
	using VeltaLia.Gui.SuperDom;
	using Globals = VeltaLia.Gui.Globals;
	#endregion                  
	
	/// <summary>
	/// User control that owns the order grid and keeps orderGroupCollection and the grid rows in
	/// step; a group and its row are created and removed together by AddOrder and Display.
	/// </summary>
	public class BasicEntryWindowOrderGrid : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Designer container for the grid; Dispose releases it.
		/// </summary>
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Account whose OrderStatus event is subscribed; only the Account setter changes it, so
		/// that subscription follows the current value.
		/// </summary>
		private VeltaLia.Cbi.Account account = null;
		private VeltaLia.Gui.Grid.NTGrid2 grdOrderEntry;
		private VeltaLia.Cbi.Instrument instrument = null;
		/// <summary>
		/// Re-entrancy guard for OnCellButtonClick, so a second button click arriving while orders
		/// are being changed is ignored.
		/// </summary>
		private bool processing=false;
		
		/// <summary>
		/// A single dialog reused for every auto chase properties request; fields it is not given
		/// keep their values from the previous use.
		/// </summary>
		private VeltaLia.Gui.SuperDom.AutoChasePropertiesForm autoChaseProperties = new VeltaLia.Gui.SuperDom.AutoChasePropertiesForm();
		/// <summary>
		/// Set by OnBeforeCellDeactivate to the position of the cell being left.
		/// </summary>
		private int previousColIndex = -1;
		private int previousRowIndex = -1;
		
		/// <summary>
		/// Maps each per-order context menu item to its Order. OnContextMenuPopup fills it and the
		/// click handlers read it; it is cleared on every popup and by most of the handlers.
		/// </summary>
		private Hashtable menu2Order			= new Hashtable();
		/// <summary>
		/// The designer's standard menu items, captured once because OnContextMenuPopup clears the
		/// strip and must add them back each time.
		/// </summary>
		private ArrayList menus					= new ArrayList();
		/// <summary>
		/// One OrderGroup per displayed row; each group's RowInfo is its grid row, and
		/// GetOrderGroup and OnAfterCellUpdate search this list by row.
		/// </summary>
		private ArrayList orderGroupCollection	= new ArrayList();
		/// <summary>
		/// Shared dialog for both auto trail and auto breakeven properties; the handlers load a
		/// Bracket into it before showing it.
		/// </summary>
		private VeltaLia.Gui.SuperDom.StopStrategyForm stopStrategyForm = new VeltaLia.Gui.SuperDom.StopStrategyForm();
		
		public BasicEntryWindowOrderGrid()
		{
			InitializeComponent();
			
			// Inside the Visual Studio designer (devenv.exe) the columns, events and account
			// subscriptions are skipped, so only the layout is built.
			if (Application.ExecutablePath.ToLower().IndexOf("devenv.exe") > -1) return;
		
			// These column keys must match the keys used by Display, GetNewRowInfo,
			// OnAfterInitializeLayout and OnCellButtonClick.
			grdOrderEntry.DataTable.Band.Columns.Add("Name", typeof(string));
			grdOrderEntry.DataTable.Band.Columns.Add("Action", typeof(string));
			grdOrderEntry.DataTable.Band.Columns.Add("Type", typeof(string));
			grdOrderEntry.DataTable.Band.Columns.Add("Price", typeof(string));
			grdOrderEntry.DataTable.Band.Columns.Add("Remaining", typeof(string));
			grdOrderEntry.DataTable.Band.Columns.Add("Increase", typeof(string));
			grdOrderEntry.DataTable.Band.Columns.Add("Decrease", typeof(string));
			grdOrderEntry.DataTable.Band.Columns.Add("Cancel", typeof(string));
						
			// The AfterCellUpdate handler is what turns an edited Remaining value into order
			// changes; Display detaches it while it writes the other cells.
			grdOrderEntry.AfterCellUpdate								+= new Infragistics.Win.UltraWinGrid.CellEventHandler(OnAfterCellUpdate);
			grdOrderEntry.ContextMenuStrip.Opening						+= new System.ComponentModel.CancelEventHandler(OnContextMenuPopup);
			grdOrderEntry.BeforeCellDeactivate							+= new CancelEventHandler(OnBeforeCellDeactivate);
			
			grdOrderEntry.TrapEventExceptions							= true;
			
			// Snapshot of the designer items, taken before any popup clears the strip.
			foreach (ToolStripMenuItem menu in grdOrderEntry.ContextMenuStrip.Items)
				menus.Add(menu);
			
			// Account.Reset is a static event raised for any account, so Account_Reset checks the
			// sender's Id before reacting.
			VeltaLia.Cbi.Account.Reset += new EventHandler(Account_Reset);
			
			// Return leaves edit mode, which commits the Remaining edit and so raises
			// AfterCellUpdate.
			grdOrderEntry.KeyActionMappings.Add(new GridKeyActionMapping(Keys.Return, UltraGridAction.ExitEditMode, 0, UltraGridState.InEdit, 0, 0));
		}
		
		protected override void Dispose( bool disposing )
		{
			// The static Reset subscription would otherwise keep this control reachable after
			// disposal, so it is removed before the base dispose.
			VeltaLia.Cbi.Account.Reset -= new EventHandler(Account_Reset);
			if( disposing )
				if(components != null)
					components.Dispose();
			base.Dispose(disposing);
		}
		
		/// <summary>
		/// Designer layout. It sets AllowUpdate to False; OnAfterInitializeLayout turns it back on
		/// and makes Remaining editable.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BasicEntryWindowOrderGrid));
			Infragistics.Win.Appearance appearance1 	= new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance2 	= new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance3 	= new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance4 	= new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance5 	= new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance6 	= new Infragistics.Win.Appearance();
			this.grdOrderEntry 							= new VeltaLia.Gui.Grid.NTGrid2(this.components);
			((System.ComponentModel.ISupportInitialize) (this.grdOrderEntry)).BeginInit();
			this.SuspendLayout();
			appearance1.BackColor 						= System.Drawing.Color.DarkGray;
			this.grdOrderEntry.DisplayLayout.Appearance = appearance1;
			this.grdOrderEntry.DisplayLayout.AutoFitStyle = Infragistics.Win.UltraWinGrid.AutoFitStyle.ResizeAllColumns;
			this.grdOrderEntry.DisplayLayout.CaptionVisible = Infragistics.Win.DefaultableBoolean.False;
			this.grdOrderEntry.DisplayLayout.MaxColScrollRegions = 1;
			this.grdOrderEntry.DisplayLayout.MaxRowScrollRegions = 1;
			appearance2.BackColor 									= System.Drawing.Color.White;
			appearance2.ForeColor 									= System.Drawing.Color.Black;
			this.grdOrderEntry.DisplayLayout.Override.ActiveCellAppearance = appearance2;
			appearance3.BackColor 									= System.Drawing.Color.LightBlue;
			this.grdOrderEntry.DisplayLayout.Override.ActiveRowAppearance = appearance3;
			this.grdOrderEntry.DisplayLayout.Override.AllowAddNew = Infragistics.Win.UltraWinGrid.AllowAddNew.No;
			this.grdOrderEntry.DisplayLayout.Override.AllowColMoving = Infragistics.Win.UltraWinGrid.AllowColMoving.WithinBand;
			this.grdOrderEntry.DisplayLayout.Override.AllowDelete = Infragistics.Win.DefaultableBoolean.False;
			this.grdOrderEntry.DisplayLayout.Override.AllowRowSummaries = Infragistics.Win.UltraWinGrid.AllowRowSummaries.False;
			this.grdOrderEntry.DisplayLayout.Override.AllowUpdate = Infragistics.Win.DefaultableBoolean.False;
			appearance4.TextVAlignAsString 							= "Middle";
			this.grdOrderEntry.DisplayLayout.Override.CellAppearance = appearance4;
			this.grdOrderEntry.DisplayLayout.Override.CellClickAction = Infragistics.Win.UltraWinGrid.CellClickAction.CellSelect;
			this.grdOrderEntry.DisplayLayout.Override.ColumnAutoSizeMode = Infragistics.Win.UltraWinGrid.ColumnAutoSizeMode.None;
			appearance5.TextVAlignAsString 							= "Middle";
			this.grdOrderEntry.DisplayLayout.Override.EditCellAppearance = appearance5;
			appearance6.TextHAlignAsString 							= "Left";
			appearance6.TextVAlignAsString 							= "Middle";
			this.grdOrderEntry.DisplayLayout.Override.HeaderAppearance = appearance6;
			this.grdOrderEntry.DisplayLayout.Override.HeaderClickAction = Infragistics.Win.UltraWinGrid.HeaderClickAction.SortSingle;
			this.grdOrderEntry.DisplayLayout.Override.RowSelectors = Infragistics.Win.DefaultableBoolean.False;
			this.grdOrderEntry.DisplayLayout.Override.SelectTypeCell = Infragistics.Win.UltraWinGrid.SelectType.ExtendedAutoDrag;
			this.grdOrderEntry.DisplayLayout.Override.SelectTypeCol = Infragistics.Win.UltraWinGrid.SelectType.Single;
			this.grdOrderEntry.DisplayLayout.Override.SelectTypeRow = Infragistics.Win.UltraWinGrid.SelectType.Single;
			this.grdOrderEntry.DisplayLayout.ViewStyle 				= Infragistics.Win.UltraWinGrid.ViewStyle.SingleBand;
			this.grdOrderEntry.Dock 								= System.Windows.Forms.DockStyle.Fill;
			this.grdOrderEntry.FilterColumn 						= "Name";
			this.grdOrderEntry.Location 							= new System.Drawing.Point(0, 0);
			this.grdOrderEntry.Name 								= "grdOrderEntry";
			this.grdOrderEntry.RowFilter 							= "";
			this.grdOrderEntry.Size 								= new System.Drawing.Size(704, 208);
			this.grdOrderEntry.TabIndex 							= 0;
			this.grdOrderEntry.Text 								= "ntGrid21";
			this.grdOrderEntry.WorkspaceOptions 					= null;
			this.grdOrderEntry.AfterInitializeLayout += new VeltaLia.Gui.Grid.NTGrid2.AfterInitializeLayoutEventHandler(this.OnAfterInitializeLayout);
			this.Controls.Add(this.grdOrderEntry);
			this.Name = "BasicEntryWindowOrderGrid";
			this.Size = new System.Drawing.Size(704, 208);
			((System.ComponentModel.ISupportInitialize) (this.grdOrderEntry)).EndInit();
			this.ResumeLayout(false);

		}
		
		/// <summary>
		/// The setter moves the OrderStatus subscription from the old account to the new one and
		/// then rebuilds the rows. Setting the same account again first removes the handler and
		/// then adds it, so it is never attached twice.
		/// </summary>
		public Account Account 
		{
			get { return account; }
			set 
			{
				if (account != null) account.OrderStatus -= new OrderStatusEventHandler(AccountOrderStatus); //free up the previous Order Change notification
				account = value;
				if (account != null) account.OrderStatus += new OrderStatusEventHandler(AccountOrderStatus);
				ResetDisplay();
			}
		}
    
		/// <summary>
		/// Every status change of any order in the account goes to AddOrder, which drops orders for
		/// other instruments and moves this one to the group that now matches it.
		/// </summary>
		private void AccountOrderStatus(object sender, OrderStatusEventArgs e)
		{
			AddOrder(e.Order);
		}
	
		/// <summary>
		/// The sender is the account being reset; rows are rebuilt only when it has the same Id as
		/// this control's account, and nothing happens when no account is set.
		/// </summary>
		private void Account_Reset(object sender, System.EventArgs e)
		{
			if (this.Account != null)
				if (this.Account.Id == ((Account) sender).Id)
					ResetDisplay();
		}
		
		/// <summary>
		/// Decides whether an order belongs in this grid by looking at the host form two or three
		/// Parent levels up. When no exit strategy is chosen, or the selection mode differs, every
		/// order is shown. Otherwise only these orders are shown: orders already in a group, orders
		/// of a child strategy named "R" or "r" plus the host strategy's name, close orders, and
		/// orders owned by the host strategy. A host that is none of the three types returns false,
		/// so nothing is shown.
		/// </summary>
		private bool DisplayOrder(Order order)
		{
			// determine if atm needs to have it's blotter changed
			if (this.Parent.Parent is BasicEntry)
			{
				BasicEntry basicEntry = (BasicEntry)this.Parent.Parent;
				
				// The filter applies only when an exit strategy other than "<None>" is chosen and
				// the ATM strategy is chosen when the order is submitted.
				if (basicEntry.EntryParameters.cboExitStrategy.Text != "<None>" && basicEntry.AtmStrategySelectionMode == AtmStrategySelectionMode.SelectActiveAtmStrategyOnOrderSubmission)
				{
					// Orders already on screen always pass, so later status changes keep updating
					// or removing their rows.
					foreach (OrderGroup group in this.orderGroupCollection)
						if (group.OrderCollection.Contains(order))
							return true;
					
					// With the filter active and no strategy selected on the host, new orders are
					// hidden.
					if (basicEntry.strategy == null) return false;
		
					bool found = false;
					// Locks the child list while enumerating it, so other code that locks the same
					// collection cannot change it mid-loop.
					lock (basicEntry.strategy.Strategies)
					{
						foreach (StrategyBase strategy in basicEntry.strategy.Strategies)
						{
							// found is set again for each child with a matching name, and the
							// method returns as soon as one of them owns the order.
							if (strategy.Name == "R" + basicEntry.strategy.Name || strategy.Name == "r" + basicEntry.strategy.Name)
								found = strategy.Orders.Contains(order);
							
							if (found) return true;
						}
					}
					
					// Close orders pass even when the selected strategy does not own them; every
					// other order must be in the strategy's own Orders.
					if (!AtmStrategy.IsClose(order) && !basicEntry.strategy.Orders.Contains(order))
						return false;

					return true;
				}
				else
					return true;
			}
			else if (this.Parent.Parent is VeltaLia.Gui.FXEntry.FXEntry)
			{
				VeltaLia.Gui.FXEntry.FXEntry fxEntry = (VeltaLia.Gui.FXEntry.FXEntry)this.Parent.Parent;
				
				if (fxEntry.EntryParameters.cboExitStrategy.Text != "<None>" && fxEntry.AtmStrategySelectionMode == AtmStrategySelectionMode.SelectActiveAtmStrategyOnOrderSubmission)
				{
					foreach (OrderGroup group in this.orderGroupCollection)
						if (group.OrderCollection.Contains(order))
							return true;
					
					if (fxEntry.strategy == null) return false;
		
					bool found = false;
					lock (fxEntry.strategy.Strategies)
					{
						foreach (StrategyBase strategy in fxEntry.strategy.Strategies)
						{
							if (strategy.Name == "R" + fxEntry.strategy.Name || strategy.Name == "r" + fxEntry.strategy.Name)
								found = strategy.Orders.Contains(order);
							
							if (found) return true;
						}
					}
					
					if (!AtmStrategy.IsClose(order) && !fxEntry.strategy.Orders.Contains(order))
						return false;

					return true;
				}
				else
					return true;
			}
			else if (this.Parent.Parent.Parent is VeltaLia.Gui.FXPro.FXPro)
			{
				// FXPro is one level further up the parent chain than the other hosts, and its
				// EntryParameters may be null, which is checked before the combo box is read.
				VeltaLia.Gui.FXPro.FXPro fxPro = (VeltaLia.Gui.FXPro.FXPro)this.Parent.Parent.Parent;
				
				if (fxPro.EntryParameters!=null && fxPro.EntryParameters.cboExitStrategy.Text != "<None>" && fxPro.AtmStrategySelectionMode == AtmStrategySelectionMode.SelectActiveAtmStrategyOnOrderSubmission)
				{
					foreach (OrderGroup group in this.orderGroupCollection)
						if (group.OrderCollection.Contains(order))
							return true;
					
					if (fxPro.Strategy == null) return false;
		
					bool found = false;
					lock (fxPro.Strategy.Strategies)
					{
						foreach (StrategyBase strategy in fxPro.Strategy.Strategies)
						{
							if (strategy.Name == "R" + fxPro.Strategy.Name || strategy.Name == "r" + fxPro.Strategy.Name)
								found = strategy.Orders.Contains(order);
							
							if (found) return true;
						}
					}
					
					if (!AtmStrategy.IsClose(order) && !fxPro.Strategy.Orders.Contains(order))
						return false;

					return true;
				}
				else
					return true;
			}
      
			return false;
		}

		/// <summary>
		/// Shows, moves or removes one order. It first removes the order from its current group,
		/// remembering that group's row index. It then adds the order to the first group that
		/// matches, or to a new group whose row is inserted at that index (0 for an order not yet
		/// shown). Terminated orders are only removed. Finally it redraws the old group, which
		/// deletes its row if it is now empty, and the new group if that is a different one.
		/// </summary>
		public void AddOrder(Order order)
		{
			// Orders for other instruments are ignored, and so is everything while no instrument
			// is set.
			if (this.Instrument == null || !order.Instrument.IsEqual(this.Instrument)) return;
			// Initialized orders are shown only when SubmitIfTouched is set; Display then shows
			// them as Stop or StopLimit.
			if (order.OrderState == OrderState.Initialized && !order.SubmitIfTouched) return;
			if (!DisplayOrder(order)) return;
		
			try
			{
				grdOrderEntry.Enabled = false;	// to keep the user from interacting with grid while it is being modified
				OrderGroup prevOrderGroup = null;
				int rowIndex = 0;
				foreach (OrderGroup group in this.orderGroupCollection)
				{
					if (group.OrderCollection.Contains(order))
					{
						group.OrderCollection.Remove(order);
						prevOrderGroup = group;
						// Taking the old row index lets a regrouped order keep its place. For
						// example, when an order in the group on row 2 changes price, its new
						// group's row is inserted at 2 and the old group's row moves down to 3.
						rowIndex = group.RowInfo.Index;
						break;
					}
				}

				OrderGroup nextOrderGroup = null;
				foreach (OrderGroup group in this.orderGroupCollection)
				{
					// A terminated order matches no group, so it is removed from the display and
					// not added back.
					if (order.TerminatedState) continue;
					if (group.Match(order))
					{
						nextOrderGroup = group;
						nextOrderGroup.OrderCollection.Add(order);
						break;
					}
				}
				// No existing group matched, so the order starts a group of its own. The group is
				// added to the list before its row exists, and its RowInfo is set last.
				if (!order.TerminatedState && nextOrderGroup == null)
				{
					nextOrderGroup = new OrderGroup();
					this.orderGroupCollection.Add(nextOrderGroup);
					nextOrderGroup.OrderCollection.Add(order);
					nextOrderGroup.RowInfo = this.GetNewRowInfo(rowIndex);
				}

				if (prevOrderGroup != null)
				{
					// Display reads RowInfo.Index when it is called, so the old group's row is
					// found even after the insert above has shifted it.
					Display(prevOrderGroup);
					if (nextOrderGroup != null && !prevOrderGroup.Equals(nextOrderGroup))
						Display(nextOrderGroup);
				}
				else if (nextOrderGroup != null)
					Display(nextOrderGroup);
			}
			finally
			{
				grdOrderEntry.Enabled = true; // to keep the user from interacting with grid while it is being modified
			}
		}

		/// <summary>
		/// Moves both prices of an order by one tick, five ticks with Control held, or ten with
		/// Alt; only exactly those modifier states count, so Control+Alt gives one tick. A price of
		/// 0 stays 0, so a missing leg does not get a price. For example, with a tick size of 0.25,
		/// Control and Decrease, the step is -1.25 and a limit of 100 becomes 98.75 while a stop of
		/// 0 stays 0. Change then sends the new prices.
		/// </summary>
		private void ChangePrice(Order order, bool increase)
		{
			double tickSize = order.Instrument.MasterInstrument.TickSize;

			if (ModifierKeys == Keys.Control)
				tickSize *= 5;
			else if (ModifierKeys == Keys.Alt)
				tickSize *= 10;

			if (!increase)
				tickSize *= -1;

			double limitPrice		= (order.LimitPrice == 0) ? 0 : order.LimitPrice + tickSize;
			double stopPrice		= (order.StopPrice == 0) ? 0 : order.StopPrice + tickSize;

			order.LimitPrice		= limitPrice;
			order.StopPrice			= stopPrice;

			order.Change();
		}

		/// <summary>
		/// Drops the groups and the data rows together so that no group keeps a row that has been
		/// deleted; ResetDisplay calls it before rebuilding.
		/// </summary>
		private void Clear()
		{
			this.orderGroupCollection.Clear();
			grdOrderEntry.DataTable.Rows.Clear();
		}
    
		/// <summary>
		/// Writes one group into its row. An empty group has its row deleted and is removed from
		/// orderGroupCollection, which is how filled, cancelled or moved orders leave the grid.
		/// </summary>
		private void Display(OrderGroup orderGroup)
		{
			if (orderGroup.OrderCollection.Count == 0)
			{
				grdOrderEntry.Rows[orderGroup.RowInfo.Index].Delete(false);
				this.orderGroupCollection.Remove(orderGroup);
				return;
			}
			
			string orderType;
			// An Initialized SubmitIfTouched order is waiting to be triggered, so a Market one is
			// shown as Stop and a Limit one as StopLimit; the type comes from the first order and
			// the state from the last.
			if (orderGroup.OrderCollection[0].SubmitIfTouched && orderGroup.OrderState == OrderState.Initialized && orderGroup.OrderType == OrderType.Market)
				orderType = OrderType.Stop.ToString();
			else if (orderGroup.OrderCollection[0].SubmitIfTouched && orderGroup.OrderState == OrderState.Initialized && orderGroup.OrderType == OrderType.Limit)
				orderType = OrderType.StopLimit.ToString();
			else
				orderType = orderGroup.OrderType.ToString();
			
			// The handler is detached while Name, Action, Type and Price are written, so these
			// writes cannot be taken for a user edit.
			grdOrderEntry.AfterCellUpdate -= new Infragistics.Win.UltraWinGrid.CellEventHandler(OnAfterCellUpdate);
			grdOrderEntry.Rows[orderGroup.RowInfo.Index].Cells["Name"].Value = orderGroup.Name;
			grdOrderEntry.Rows[orderGroup.RowInfo.Index].Cells["Action"].Value = orderGroup.Action.ToString();
			grdOrderEntry.Rows[orderGroup.RowInfo.Index].Cells["Type"].Value = orderType;
			// Triggered orders and any order type other than Limit show the stop price; only Limit
			// orders without SubmitIfTouched show the limit price.
			grdOrderEntry.Rows[orderGroup.RowInfo.Index].Cells["Price"].Value = orderGroup.OrderCollection[0].Instrument.MasterInstrument.FormatPrice(orderGroup.OrderCollection[0].SubmitIfTouched || orderGroup.OrderType != OrderType.Limit ? orderGroup.StopPrice : orderGroup.LimitPrice);
			grdOrderEntry.AfterCellUpdate += new Infragistics.Win.UltraWinGrid.CellEventHandler(OnAfterCellUpdate);
			// Remaining is written after the handler is attached again. OnAfterCellUpdate formats
			// QuantityRemaining the same way, finds the two strings equal and does nothing.
			grdOrderEntry.Rows[orderGroup.RowInfo.Index].Cells["Remaining"].Value = Globals.FormatQuantity(orderGroup.QuantityRemaining, false);
      
			// Colors the Action cell by the group's state: Working is lime, pending states are
			// orange, Cancelled is light blue, Initialized is yellow, and every other state is
			// white.
			Color color = Color.White;
			switch (orderGroup.OrderState)
			{
				case OrderState.Working:
				{
					color = Color.Lime;
					break;
				}
				case OrderState.PendingSubmit:
				case OrderState.PendingCancel:
				case OrderState.PendingChange:
				{
					color = Color.Orange;
					break;
				}
				case OrderState.Cancelled:
				{
					color = Color.LightBlue;
					break;
				}
				case OrderState.Initialized:
				{
					color = Color.Yellow;
					break;
				}
			}
			grdOrderEntry.Rows[orderGroup.RowInfo.Index].Cells["Action"].Appearance.BackColor = color;
		}
    
		/// <summary>
		/// Inserts a data row at rowIndex and fills the button captions. It then finds the grid row
		/// for that data row and moves it to rowIndex, because the grid's display order can differ
		/// from the data table's, for example after a header-click sort.
		/// </summary>
		private UltraGridRow GetNewRowInfo(int rowIndex)
		{
			UltraDataRow dataRow = grdOrderEntry.DataTable.Rows.Insert(rowIndex, true);
			dataRow.SetCellValue("Increase", "+");
			dataRow.SetCellValue("Decrease", "-");
			dataRow.SetCellValue("Cancel", "X");
			
			UltraGridRow row = grdOrderEntry.Rows.GetRowWithListIndex(dataRow.Index);
			grdOrderEntry.Rows.Move(row, rowIndex);
			
			return row;
		}
    
		/// <summary>
		/// Finds a group by comparing its row reference; returns null when no group owns the row.
		/// </summary>
		private OrderGroup GetOrderGroup(UltraGridRow rowInfo)
		{
			foreach (OrderGroup orderGroup in this.orderGroupCollection)
				if (orderGroup.RowInfo == rowInfo) return orderGroup;
			return null;
		}
    
		public VeltaLia.Gui.Grid.NTGrid2 Grid
		{
			get { return this.grdOrderEntry; }
		}

		/// <summary>
		/// Setting the instrument always rebuilds the rows; with a null instrument, ResetDisplay
		/// leaves the grid empty.
		/// </summary>
		public Instrument Instrument
		{
			get { return instrument; }
			set 
			{ 
				instrument= value;
				ResetDisplay();
			}
		}
    
		/// <summary>
		/// Reacts when the user edits Remaining. It does nothing unless the row belongs to a group
		/// and the cell text differs from the formatted QuantityRemaining. Orders run by an ATM
		/// strategy are resized through that strategy. Plain Limit groups get an extra order for an
		/// increase, or cancels and decreases for a cut. Any other group has its own orders changed
		/// in place.
		/// </summary>
		private void OnAfterCellUpdate(object sender, CellEventArgs e)
		{
			UltraGridRow rowInfo = e.Cell.Row;
			OrderGroup orderGroup = null;
			foreach (OrderGroup groupInfo in this.orderGroupCollection)
			{
				if (groupInfo.RowInfo.Equals(rowInfo))
				{
					orderGroup = groupInfo;
					break;
				}
			}
			if (orderGroup == null) return;
			
			string qtyRemaining = Globals.FormatQuantity(orderGroup.QuantityRemaining,false);
			string gridQty	= (string)e.Cell.Value;
			if (qtyRemaining != gridQty)
			{
				AtmStrategy foundStrategy = null;
				// FindByOrder uses only the first order of the group, and the first AtmStrategy
				// found among its strategies handles the resize.
				StrategyCollection strategies = orderGroup.OrderCollection[0].Account.Strategies.FindByOrder(orderGroup.OrderCollection[0]);
				if (strategies != null)
				{
					foreach (StrategyBase myStrategy in strategies)
					{
						if (myStrategy is AtmStrategy)
						{
							foundStrategy = (AtmStrategy)myStrategy;
							break;
						}
					}
				}
				
				if (foundStrategy != null)
				{
					// The strategy receives the new total at the group's price, which is the limit
					// price for Limit groups and the stop price otherwise. After an exit resize
					// the rows are rebuilt.
					if (AtmStrategy.IsEntry(orderGroup.OrderCollection[0]))
						foundStrategy.SetOutstandingEntryQuantity(orderGroup.OrderType == OrderType.Limit ? orderGroup.LimitPrice : orderGroup.StopPrice, Globals.ToQuantity(gridQty));
					else
					{
						foundStrategy.SetOutstandingExitQuantity(orderGroup.OrderType == OrderType.Limit ? orderGroup.LimitPrice : orderGroup.StopPrice, Globals.ToQuantity(gridQty));
						ResetDisplay();
					}
				}
				else
				{
					if (orderGroup.OrderType == OrderType.Limit && !orderGroup.OrderCollection[0].SubmitIfTouched)
					{
						// An increase adds a separate manual order for the difference at the same
						// prices, instead of enlarging the existing ones. For example, a remaining
						// quantity of 3 edited to 5 submits a new order for 2.
						if (Globals.ToQuantity(gridQty) > Globals.ToQuantity(qtyRemaining))
						{
							Order order = orderGroup.OrderCollection[0];
							order.Account.CreateOrder(order.Instrument, order.OrderAction, order.OrderType, order.TimeInForce, Globals.ToQuantity(gridQty) - Globals.ToQuantity(qtyRemaining), orderGroup.LimitPrice, orderGroup.StopPrice, string.Empty, string.Empty, OrderEntry.Manual).Submit();
						}
						else
						{
							// A cut cancels the newest orders first, using Time, and decreases the
							// order that covers the rest; all changes are collected and sent
							// together in one Submit.
							using (OrderChangeCollection orderChanges = new OrderChangeCollection())
							{
								Account account = orderGroup.OrderCollection[0].Account;
								int qtyToCancel = orderGroup.QuantityRemaining - Globals.ToQuantity(gridQty);
								// The loop removes the orders it cancels from a clone, so the
								// group's own collection is left unchanged.
								OrderCollection orderCollection = (OrderCollection)orderGroup.OrderCollection.Clone();
								while (qtyToCancel != 0)
								{
									Order prevOrder = null;
									foreach (Order orderClone in orderCollection)
									{
										if (prevOrder == null) prevOrder = orderClone;
										else if (orderClone.Time > prevOrder.Time)
											prevOrder = orderClone;
									}
									
									// Worked example: orders A (quantity 3, older) and B (quantity
									// 2, newer), none filled, remaining 5 edited to 2, so
									// qtyToCancel is 3. B's unfilled 2 is at most 3, so B is
									// cancelled and qtyToCancel becomes 1. A's 3 is more than 1,
									// so A is decreased to 3 - 1 = 2 and the loop ends.
									if (prevOrder.Quantity - prevOrder.Filled <= qtyToCancel)
									{
										qtyToCancel -= (prevOrder.Quantity - prevOrder.Filled);
										orderChanges.Add(new OrderChange(OrderChange.ChangeType.Cancel, 0, "", prevOrder, 0, 0));
										orderCollection.Remove(prevOrder);
									}
									else
									{
										orderChanges.Add(new OrderChange(OrderChange.ChangeType.Decrease, 0, "", prevOrder, prevOrder.Quantity - qtyToCancel, 0));
										
										// if there is an oco link it needs to be decreased
										foreach (Order oaOrder in account.Orders)
											if (oaOrder.Oco.Length > 0 && oaOrder != prevOrder && oaOrder.Oco == prevOrder.Oco && !oaOrder.TerminatedState)
												orderChanges.Add(new OrderChange(OrderChange.ChangeType.Decrease, 0, "", oaOrder, oaOrder.Quantity - qtyToCancel, 0));
										
										qtyToCancel = 0;
									}
								}
								orderChanges.Submit();
							}
						}
					}
					else
					{
						// Positive values add to the orders and negative values cut them.
						// Increases go to the first order in the group. Decreases walk the group
						// and cancel an order when the cut covers its whole unfilled quantity.
						int deltaQty = Globals.ToQuantity(gridQty) - orderGroup.QuantityRemaining;
	
						foreach (Order order in orderGroup.OrderCollection)
						{
							if (deltaQty == 0)
								break;
	
							if (deltaQty > 0)
							{
								order.Quantity += deltaQty;
								order.Change();
								deltaQty -= deltaQty;
							}
							else
							{
								if (Math.Abs(deltaQty) >= order.Quantity - order.Filled)
								{
									order.Cancel();
									deltaQty += order.Quantity - order.Filled;
								}
								else
								{
									order.Quantity += deltaQty;
									order.Change();
									deltaQty -= deltaQty;
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Runs after the grid layout is set up. It makes Remaining editable with a single click,
		/// shows the three action columns as buttons that are always visible, and hooks
		/// ClickCellButton. The designer check matches the one in the constructor.
		/// </summary>
		private void OnAfterInitializeLayout(object sender, System.EventArgs e)
		{
			if (Application.ExecutablePath.ToLower().IndexOf("devenv.exe") > -1) return;
			
			grdOrderEntry.DisplayLayout.Override.AllowUpdate					= Infragistics.Win.DefaultableBoolean.True;
			// A null prompt character keeps the editor from showing placeholder characters in
			// Remaining while it is edited.
			grdOrderEntry.DisplayLayout.Bands[0].Columns["Remaining"].PromptChar = '\0';
			grdOrderEntry.DisplayLayout.Bands[0].Columns["Remaining"].CellClickAction = CellClickAction.Edit;
			grdOrderEntry.DisplayLayout.Bands[0].Columns["Increase"].Style = Infragistics.Win.UltraWinGrid.ColumnStyle.Button;
			grdOrderEntry.DisplayLayout.Bands[0].Columns["Decrease"].Style = Infragistics.Win.UltraWinGrid.ColumnStyle.Button;
			grdOrderEntry.DisplayLayout.Bands[0].Columns["Cancel"].Style = Infragistics.Win.UltraWinGrid.ColumnStyle.Button;
			grdOrderEntry.DisplayLayout.Bands[0].Columns["Increase"].ButtonDisplayStyle = Infragistics.Win.UltraWinGrid.ButtonDisplayStyle.Always;
			grdOrderEntry.DisplayLayout.Bands[0].Columns["Decrease"].ButtonDisplayStyle = Infragistics.Win.UltraWinGrid.ButtonDisplayStyle.Always;
			grdOrderEntry.DisplayLayout.Bands[0].Columns["Cancel"].ButtonDisplayStyle = Infragistics.Win.UltraWinGrid.ButtonDisplayStyle.Always;
			grdOrderEntry.ClickCellButton += new Infragistics.Win.UltraWinGrid.CellEventHandler(OnCellButtonClick);
			grdOrderEntry.DisplayLayout.Override.CellAppearance.TextHAlign = Infragistics.Win.HAlign.Center;
			grdOrderEntry.DisplayLayout.Override.EditCellAppearance.TextHAlign = Infragistics.Win.HAlign.Center;
		}

		/// <summary>
		/// Toggles auto breakeven for the order attached to the clicked item. For a pending entry
		/// (Initialized), it looks for the running SimulatedStop that owns the order, then for a
		/// running breakeven AutoTrail that holds that stop as a child. For any other order, it
		/// takes a running breakeven AutoTrail attached to the order directly. A checked item turns
		/// the feature off. An unchecked item turns it on only when the first step has a non-zero
		/// value; otherwise a warning is shown.
		/// </summary>
		private void OnAutoBreakevenClick(object sender, System.EventArgs e)
		{
			ToolStripMenuItem menuEntry = (ToolStripMenuItem)sender;
			Order order = (Order)menu2Order[menuEntry];
			AutoTrail autoTrail = null;

			if (order != null && order.OrderState == OrderState.Initialized) // entry pending -> only interested in imbedded in stop
			{
				// find the simulated stop - must have - entry pending

				// must find an auto trail which has the stop as a child somewhere
				SimulatedStop simulatedStop = null;
				StrategyCollection strategies = order.Account.Strategies.FindByOrder(order);
				foreach (StrategyBase strategy in strategies)
				{
					if (strategy is SimulatedStop && strategy.Running)
					{
						simulatedStop = (SimulatedStop)strategy;
						break;
					}
				}
				
				if (simulatedStop != null)
				{
					// go through all the strategies in the account - find the strategy which has simulated stop as child
					lock (order.Account.Strategies)
					{
						foreach (StrategyBase stgy in order.Account.Strategies)
						{
							if (stgy.Running && stgy is AutoTrail)
							{
								bool isChild = stgy.Strategies.Contains(simulatedStop);
		
								if (isChild && ((AutoTrail)stgy).AutoBreakEven)
								{
									autoTrail = (AutoTrail)stgy;
									break;
								}
							}
						}
					}
				}
			}
			else if (order != null) // only need to find the automation running which has the stop
			{
				StrategyCollection strategies = order.Account.Strategies.FindByOrder(order);
				foreach (StrategyBase strategy in strategies)
				{
					if (strategy is AutoTrail && ((AutoTrail)strategy).AutoBreakEven && strategy.Running)
					{
						autoTrail = (AutoTrail)strategy;
						break;
					}
				}
			}
		

			if (autoTrail != null)
			{
				if (menuEntry.Checked)
					autoTrail.Enabled = false;
				else
				{
					AutoTrailStep autoTrailStep = null;
					if (autoTrail.Steps.Count > 0)
						autoTrailStep = autoTrail.Steps[0];
					
					if (autoTrailStep == null || (autoTrailStep.Frequency == 0 && autoTrailStep.ProfitTrigger == 0 && autoTrailStep.StopLoss == 0))
						MessageBox.Show(this, "Missing auto breakeven parameters.", "Warning");
					else
						autoTrail.Enabled = true;
				}
			}

			// The mapping belongs to the menu that was just used, so it is emptied after the
			// click.
			menu2Order.Clear();
		}

		/// <summary>
		/// Shows the breakeven settings of the same AutoTrail that OnAutoBreakevenClick would find.
		/// Step 0's StopLoss goes in as the breakeven plus value and ProfitTrigger as the trigger,
		/// with zeros when there are no steps. If the dialog is accepted, the steps are replaced by
		/// a single step with frequency 0.
		/// </summary>
		private void OnAutoBreakevenPropertiesClick(object sender, System.EventArgs e)
		{
			ToolStripMenuItem menuEntry = (ToolStripMenuItem)sender;
			Order order = (Order)menu2Order[menuEntry];
			AutoTrail autoTrail = null;

			if (order != null && order.OrderState == OrderState.Initialized) // entry pending -> only interested in imbedded in stop
			{
				// find the simulated stop, must be there - entry pending
				
				// must find an auto trail which has the stop as a child somewhere
				SimulatedStop simulatedStop = null;
				StrategyCollection strategies = order.Account.Strategies.FindByOrder(order);
				foreach (StrategyBase strategy in strategies)
				{
					if (strategy is SimulatedStop && strategy.Running)
					{
						simulatedStop = (SimulatedStop)strategy;
						break;
					}
				}
				
				if (simulatedStop != null)
				{
					// go through all the strategies in the account - find the strategy which has simulated stop as child
					lock (order.Account.Strategies)
					{
						foreach (StrategyBase stgy in order.Account.Strategies)
						{
							if (stgy.Running && stgy is AutoTrail)
							{
								bool isChild = stgy.Strategies.Contains(simulatedStop);
		
								if (isChild && ((AutoTrail)stgy).AutoBreakEven)
								{
									autoTrail = (AutoTrail)stgy;
									break;
								}
							}
						}
					}
				}
			}
			else if (order != null) // only need to find the automation running which has the stop
			{
				StrategyCollection strategies = order.Account.Strategies.FindByOrder(order);
				foreach (StrategyBase strategy in strategies)
				{
					if (strategy is AutoTrail && ((AutoTrail)strategy).AutoBreakEven && strategy.Running)
					{
						autoTrail = (AutoTrail)strategy;
						break;
					}
				}
			}

			if (autoTrail != null)
			{
				// An empty step list is shown as all zeros, and the list is not changed unless the
				// dialog is accepted.
				AutoTrailStep step = autoTrail.Steps.Count > 0 ? autoTrail.Steps[0] : new AutoTrailStep(0, 0, 0);

				stopStrategyForm.PercentBased = autoTrail.CalculationMode == CalculationMode.Percent ? true : false;
				Bracket bracket = new Bracket();
				bracket.AutoBreakEvenPlus = step.StopLoss;
				bracket.AutoBreakEvenProfitTrigger = step.ProfitTrigger;
				stopStrategyForm.Bracket = bracket;
				stopStrategyForm.ShowDialog(this);

				if (!stopStrategyForm.Cancelled)
				{
					autoTrail.Steps.Clear();
					autoTrail.Steps.Add(new AutoTrailStep(stopStrategyForm.Bracket.AutoBreakEvenProfitTrigger, stopStrategyForm.Bracket.AutoBreakEvenPlus, 0));
				}
			}
		}

		/// <summary>
		/// Toggles the running AutoChase attached to the order; the new Enabled value is the
		/// opposite of the item's check mark set at popup time.
		/// </summary>
		private void OnAutoChaseClick(object sender, System.EventArgs e)
		{
			ToolStripMenuItem menuEntry = (ToolStripMenuItem)sender;
			Order order = (Order)menu2Order[menuEntry];

			AutoChase autoChase = null;
			if (order != null)
			{
				StrategyCollection strategies = order.Account.Strategies.FindByOrder(order);
				foreach (StrategyBase strategy in strategies)
					if (strategy is AutoChase && strategy.Running)
					{
						autoChase = (AutoChase)strategy;
						break;
					}
			}
			
			if (autoChase != null)
				autoChase.Enabled = (menuEntry.Checked ? false : true);
			menu2Order.Clear();
		}

		/// <summary>
		/// Loads the running AutoChase into the shared properties dialog and writes the chase limit
		/// and the chase-if-touched choice back on OK.
		/// </summary>
		private void OnAutoChasePropertiesClick(object sender, System.EventArgs e)
		{
			ToolStripMenuItem menuEntry = (ToolStripMenuItem)sender;
			Order order = (Order)menu2Order[menuEntry];

			AutoChase autoChase = null;
			if (order != null)
			{
				StrategyCollection strategies = order.Account.Strategies.FindByOrder(order);
				foreach (StrategyBase strategy in strategies)
					if (strategy is AutoChase && strategy.Running)
					{
						autoChase = (AutoChase)strategy;
						break;
					}
			}
							
			if (autoChase != null)
			{
				// The instrument is given to the dialog only in Price mode. A chase limit of 0 or
				// less leaves the dialog's previous value in place.
				if (autoChase.CalculationMode == CalculationMode.Price) 
					this.autoChaseProperties.Instrument = this.Instrument;

				this.autoChaseProperties.CalculationMode	= autoChase.CalculationMode;
				if (autoChase.ChaseLimit > 0) 
					this.autoChaseProperties.nudChaseLimit.Value = (decimal)autoChase.ChaseLimit;

				if (autoChase.ChaseIfTouched)
					this.autoChaseProperties.rdbChaseIfTouched.Checked = true;
				else
					this.autoChaseProperties.rdbChase.Checked = true;
					
				// For a target order, plain chase is disabled, which leaves chase-if-touched as
				// the only choice the user can pick.
				this.autoChaseProperties.rdbChase.Enabled = AtmStrategy.IsTarget(order) ? false : true;

				if (this.autoChaseProperties.ShowDialog() == DialogResult.OK)
				{
					autoChase.ChaseLimit = (double)this.autoChaseProperties.nudChaseLimit.Value;
					autoChase.ChaseIfTouched = this.autoChaseProperties.rdbChaseIfTouched.Checked ? true : false;
				}
			}
		}

		/// <summary>
		/// Same search and toggle as OnAutoBreakevenClick, but it picks the AutoTrail whose
		/// AutoBreakEven is false, so trailing and breakeven are handled by separate strategies.
		/// </summary>
		private void OnAutoTrailClick(object sender, System.EventArgs e)
		{
			ToolStripMenuItem menuEntry = (ToolStripMenuItem)sender;
			Order order = (Order)menu2Order[menuEntry];
			AutoTrail autoTrail = null;

			if (order != null && order.OrderState == OrderState.Initialized) // entry pending -> only interested in imbedded in stop
			{
				// find the simulated stop - must have - entry pending

				// must find an auto trail which has the stop as a child somewhere
				SimulatedStop simulatedStop = null;
				StrategyCollection strategies = order.Account.Strategies.FindByOrder(order);
				foreach (StrategyBase strategy in strategies)
				{
					if (strategy is SimulatedStop && strategy.Running)
					{
						simulatedStop = (SimulatedStop)strategy;
						break;
					}
				}
				
				if (simulatedStop != null)
				{
					// go through all the strategies in the account - find the strategy which has simulated stop as child
					lock (order.Account.Strategies)
					{
						foreach (StrategyBase stgy in order.Account.Strategies)
						{
							if (stgy.Running && stgy is AutoTrail)
							{
								bool isChild = stgy.Strategies.Contains(simulatedStop);
		
								if (isChild && !((AutoTrail)stgy).AutoBreakEven)
								{
									autoTrail = (AutoTrail)stgy;
									break;
								}
							}
						}
					}
				}

			}
			else if (order != null) // only need to find the automation running which has the stop
			{
				StrategyCollection strategies = order.Account.Strategies.FindByOrder(order);
				foreach (StrategyBase strategy in strategies)
				{
					if (strategy is AutoTrail && !((AutoTrail)strategy).AutoBreakEven && strategy.Running)
					{
						autoTrail = (AutoTrail)strategy;
						break;
					}
				}
			}
		

			if (autoTrail != null)
			{
				if (menuEntry.Checked)
					autoTrail.Enabled = false;
				else
				{
					AutoTrailStep autoTrailStep = null;
					if (autoTrail.Steps.Count > 0)
						autoTrailStep = autoTrail.Steps[0];
					
					if (autoTrailStep == null || (autoTrailStep.Frequency == 0 && autoTrailStep.ProfitTrigger == 0 && autoTrailStep.StopLoss == 0))
						MessageBox.Show(this, "Missing auto trail parameters.", "Warning");
					else
						autoTrail.Enabled = true;
				}
			}

			menu2Order.Clear();
		}

		/// <summary>
		/// Copies up to three steps from the trailing AutoTrail into a Bracket for the shared
		/// dialog. If the dialog is accepted, the steps are rebuilt from at most the first three
		/// bracket steps, and any further ones are dropped.
		/// </summary>
		private void OnAutoTrailPropertiesClick(object sender, System.EventArgs e)
		{
			ToolStripMenuItem menuEntry = (ToolStripMenuItem)sender;
			Order order = (Order)menu2Order[menuEntry];
			AutoTrail autoTrail = null;

			if (order != null && order.OrderState == OrderState.Initialized) // entry pending -> only interested in imbedded in stop
			{
				// find the simulated stop, must be there - entry pending
				
				// must find an auto trail which has the stop as a child somewhere
				SimulatedStop simulatedStop = null;
				StrategyCollection strategies = order.Account.Strategies.FindByOrder(order);
				foreach (StrategyBase strategy in strategies)
				{
					if (strategy is SimulatedStop && strategy.Running)
					{
						simulatedStop = (SimulatedStop)strategy;
						break;
					}
				}
				
				if (simulatedStop != null)
				{
					// go through all the strategies in the account - find the strategy which has simulated stop as child
					lock (order.Account.Strategies)
					{
						foreach (StrategyBase stgy in order.Account.Strategies)
						{
							if (stgy.Running && stgy is AutoTrail)
							{
								bool isChild = stgy.Strategies.Contains(simulatedStop);
		
								if (isChild && !((AutoTrail)stgy).AutoBreakEven)
								{
									autoTrail = (AutoTrail)stgy;
									break;
								}
							}
						}
					}
				}
			}
			else if (order != null) // only need to find the automation running which has the stop
			{
				StrategyCollection strategies = order.Account.Strategies.FindByOrder(order);
				foreach (StrategyBase strategy in strategies)
				{
					if (strategy is AutoTrail && !((AutoTrail)strategy).AutoBreakEven && strategy.Running)
					{
						autoTrail = (AutoTrail)strategy;
						break;
					}
				}
			}

			if (autoTrail != null)
			{
				this.stopStrategyForm.PercentBased = autoTrail.CalculationMode == CalculationMode.Percent ? true : false;
					
				Bracket bracket = new Bracket();
				if (autoTrail.Steps.Count > 0) 
					bracket.AutoTrailSteps.Add(new AutoTrailStep(autoTrail.Steps[0].ProfitTrigger, autoTrail.Steps[0].StopLoss, autoTrail.Steps[0].Frequency));
				if (autoTrail.Steps.Count > 1) 
					bracket.AutoTrailSteps.Add(new AutoTrailStep(autoTrail.Steps[1].ProfitTrigger, autoTrail.Steps[1].StopLoss, autoTrail.Steps[1].Frequency));
				if (autoTrail.Steps.Count > 2) 
					bracket.AutoTrailSteps.Add(new AutoTrailStep(autoTrail.Steps[2].ProfitTrigger, autoTrail.Steps[2].StopLoss, autoTrail.Steps[2].Frequency));
				this.stopStrategyForm.Bracket = bracket;
				this.stopStrategyForm.ShowDialog(this);

				if (!this.stopStrategyForm.Cancelled)
				{
					autoTrail.Steps.Clear();
					if (this.stopStrategyForm.Bracket.AutoTrailSteps.Count > 0)
						autoTrail.Steps.Add(new AutoTrailStep(this.stopStrategyForm.Bracket.AutoTrailSteps[0].ProfitTrigger, this.stopStrategyForm.Bracket.AutoTrailSteps[0].StopLoss, this.stopStrategyForm.Bracket.AutoTrailSteps[0].Frequency));
					if (this.stopStrategyForm.Bracket.AutoTrailSteps.Count > 1)
						autoTrail.Steps.Add(new AutoTrailStep(this.stopStrategyForm.Bracket.AutoTrailSteps[1].ProfitTrigger, this.stopStrategyForm.Bracket.AutoTrailSteps[1].StopLoss, this.stopStrategyForm.Bracket.AutoTrailSteps[1].Frequency));
					if (this.stopStrategyForm.Bracket.AutoTrailSteps.Count > 2)
						autoTrail.Steps.Add(new AutoTrailStep(this.stopStrategyForm.Bracket.AutoTrailSteps[2].ProfitTrigger, this.stopStrategyForm.Bracket.AutoTrailSteps[2].StopLoss, this.stopStrategyForm.Bracket.AutoTrailSteps[2].Frequency));
				}
			}
		}
    
		/// <summary>
		/// Records the column and row of the cell being left each time the active cell changes.
		/// </summary>
		private void OnBeforeCellDeactivate(object sender, CancelEventArgs e)
		{
			previousColIndex = grdOrderEntry.ActiveCell.Column.Index;
			previousRowIndex = grdOrderEntry.ActiveRow.Index;
		}
    
		/// <summary>
		/// Cancels the single order tied to this Cancel item, then empties the mapping.
		/// </summary>
		private void OnCancelClick(object sender, System.EventArgs e)
		{
			ToolStripMenuItem menuItem = (ToolStripMenuItem)sender;
			Order order = (Order)menu2Order[menuItem];
			if (order != null)
				order.Cancel();
			menu2Order.Clear();
		}

		/// <summary>
		/// Handles the Increase, Decrease and Cancel buttons for every order in the clicked row's
		/// group. The loops run over a clone because changing or cancelling an order can raise
		/// status events that AddOrder handles by moving orders out of this group. processing is
		/// reset both on the early return and in finally.
		/// </summary>
		private void OnCellButtonClick(object sender, Infragistics.Win.UltraWinGrid.CellEventArgs e)
		{
			if (this.processing) return;

			this.processing = true;

			OrderGroup orderGroup = this.GetOrderGroup(e.Cell.Row);
			if (orderGroup == null)
			{
				this.processing = false;
				return;
			}
			try
			{
				switch (e.Cell.Column.Key)
				{
					case "Increase":
					{
						foreach (Order order in (OrderCollection)orderGroup.OrderCollection.Clone())
						{
							ChangePrice(order, true);
						}
						break;
					}
					case "Decrease":
					{
						foreach (Order order in (OrderCollection)orderGroup.OrderCollection.Clone())
						{
							ChangePrice(order, false);
						}
						break;
					}
					case "Cancel":
					{
						foreach (Order order in (OrderCollection)orderGroup.OrderCollection.Clone())
						{
							order.Cancel();
						}
						break;
					}
				}
			}
			finally
			{
				this.processing = false;
			}
		}
    
		/// <summary>
		/// Rebuilds the menu every time it opens. With no active row, only the standard items are
		/// shown. Otherwise each order in the active group gets a submenu, newest first, with
		/// Cancel and, under the AdvancedStrategyManagement license, chase or trail items checked
		/// to match the enabled strategies. Every item of that submenu is recorded in menu2Order
		/// against its order, and then the standard items are added back at the end.
		/// </summary>
		private void OnContextMenuPopup(object sender, System.ComponentModel.CancelEventArgs e)
		{
			grdOrderEntry.ContextMenuStrip.Items.Clear();
			menu2Order.Clear();

			// handles the case where there are no orders
			if (grdOrderEntry.ActiveRow == null)
				foreach (ToolStripMenuItem menu in menus)
					grdOrderEntry.ContextMenuStrip.Items.Add(menu);
			else
			{
				OrderGroup orderGroup = this.GetOrderGroup(grdOrderEntry.ActiveRow);
	
				ToolStripMenuItem menuItemOrder = null;
				ToolStripMenuItem menuItemCancel = null;		
				ToolStripMenuItem menuItemAutoChase = null;
				ToolStripMenuItem menuItemAutoChaseProperties = null;
				ToolStripMenuItem menuItemAutoTrailBreakeven = null;
				ToolStripMenuItem menuItemAutoTrailBreakevenProperties = null;
				ToolStripMenuItem menuItemAutoTrail = null;
				ToolStripMenuItem menuItemAutoTrailProperties = null;

				// The loop runs backwards so the last order added to the group comes first in the
				// menu.
				for (int i = orderGroup.OrderCollection.Count - 1; i >= 0; i--)
				{
					Order order = orderGroup.OrderCollection[i];
					menuItemOrder = new ToolStripMenuItem();
					grdOrderEntry.ContextMenuStrip.Items.Add(menuItemOrder);
					// The label shows the action, the unfilled quantity, the limit price for Limit
					// orders or the stop price otherwise, and the order name.
					menuItemOrder.Text = order.OrderAction.ToString() + " " + Globals.FormatQuantity(order.Quantity - order.Filled, false) + " @ " + (order.OrderType == OrderType.Limit ? order.LimitPrice.ToString() : order.StopPrice.ToString()) + " " + order.LegacyName.ToString();
					menuItemCancel = new ToolStripMenuItem("Cancel");
					menuItemCancel.Click += new EventHandler(OnCancelClick);
					menuItemOrder.DropDown.Items.Add(menuItemCancel);

					menuItemOrder.DropDown.Items.Add(new ToolStripSeparator());

					// we only want to see the AM options in user menu
					if (Array.IndexOf(Cbi.License.LicensedFeatures, LicensedFeature.AdvancedStrategyManagement) >= 0)
					{
						// auto chase order
						if (order.OrderType == OrderType.Limit && order.LegacyName.Length > 0 && order.OrderState != OrderState.Initialized) 
						{
							menuItemAutoChase = new ToolStripMenuItem();
							menuItemAutoChase.Click += new EventHandler(OnAutoChaseClick);
							menuItemAutoChase.Text =  AtmStrategy.IsTarget(order) ? "Target Chase" : "Auto Chase";
							menuItemOrder.DropDown.Items.Add(menuItemAutoChase);
							menuItemAutoChaseProperties = new ToolStripMenuItem("Auto Chase Properties...");
							menuItemOrder.DropDown.Items.Add(menuItemAutoChaseProperties);
						}
						// auto stop
						else if ((order.OrderType == OrderType.Stop || order.OrderType == OrderType.StopLimit) && AtmStrategy.IsStop(order) || order.OrderType == OrderType.Market && order.OrderState == OrderState.Initialized)
						{
							menuItemAutoTrailBreakeven = new ToolStripMenuItem("Auto Breakeven");
							menuItemAutoTrailBreakeven.Click += new EventHandler(OnAutoBreakevenClick);
							menuItemAutoTrail = new ToolStripMenuItem("Auto Trail");
							menuItemAutoTrail.Click += new EventHandler(OnAutoTrailClick);

							menuItemAutoTrailBreakevenProperties = new ToolStripMenuItem("Auto Breakeven Properties...");
							menuItemAutoTrailProperties = new ToolStripMenuItem("Auto Trail Properties...");

							menuItemOrder.DropDown.Items.Add(menuItemAutoTrailBreakeven);
							menuItemOrder.DropDown.Items.Add(menuItemAutoTrail);
							menuItemOrder.DropDown.Items.Add(menuItemAutoTrailBreakevenProperties);
							menuItemOrder.DropDown.Items.Add(menuItemAutoTrailProperties);
						}	
				
						StrategyCollection strategies = order.Account.Strategies.FindByOrder(order);
						foreach (StrategyBase strategy in strategies)
							if (strategy.Running)
								if (strategy is AutoChase && menuItemAutoChase != null && ((AutoChase)strategy).Enabled)
									menuItemAutoChase.Checked = true;
								else if (strategy is AutoTrail && ((AutoTrail)strategy).Enabled && order.OrderState != OrderState.Initialized)
								{
									if (!menuItemAutoTrailBreakeven.Checked)
										menuItemAutoTrailBreakeven.Checked = ((AutoTrail)strategy).AutoBreakEven;
									if (!menuItemAutoTrail.Checked)
										menuItemAutoTrail.Checked = !((AutoTrail)strategy).AutoBreakEven;
								}
								else if (strategy is SimulatedStop)
								{
									lock(order.Account.Strategies)
									{
										foreach (StrategyBase parentStrategy in order.Account.Strategies)
											if (parentStrategy.Running && parentStrategy is AutoTrail && ((AutoTrail)parentStrategy).Enabled)
												if (parentStrategy.Strategies.Contains(strategy))
												{
													if (((AutoTrail)parentStrategy).AutoBreakEven)
														menuItemAutoTrailBreakeven.Checked = true;
													else
														menuItemAutoTrail.Checked = true;
												}
									}
								}
					}
	
					if (menuItemAutoChase != null) menu2Order.Add(menuItemAutoChase, order);
					if (menuItemAutoChaseProperties != null) menu2Order.Add(menuItemAutoChaseProperties, order);
					if (menuItemAutoTrailBreakeven != null) menu2Order.Add(menuItemAutoTrailBreakeven, order);
					if (menuItemAutoTrailBreakevenProperties != null) menu2Order.Add(menuItemAutoTrailBreakevenProperties, order);
					if (menuItemAutoTrail != null) menu2Order.Add(menuItemAutoTrail, order);
					if (menuItemAutoTrailProperties != null) menu2Order.Add(menuItemAutoTrailProperties, order);
					menu2Order.Add(menuItemCancel, order);
			
					// While a feature is on, its properties item is disabled; the click handler is
					// attached only while the feature is off.
					if (menuItemAutoChase != null && menuItemAutoChase.Checked) 
						menuItemAutoChaseProperties.Enabled = false;
					else if (menuItemAutoChase != null)
						menuItemAutoChaseProperties.Click += new EventHandler(OnAutoChasePropertiesClick);

					if (menuItemAutoTrailBreakeven != null && menuItemAutoTrailBreakeven.Checked) 
						menuItemAutoTrailBreakevenProperties.Enabled = false;
					else if (menuItemAutoTrailBreakeven != null)
						menuItemAutoTrailBreakevenProperties.Click += new EventHandler(OnAutoBreakevenPropertiesClick);

					if (menuItemAutoTrail != null && menuItemAutoTrail.Checked) 
						menuItemAutoTrailProperties.Enabled = false;
					else if (menuItemAutoTrail != null)
						menuItemAutoTrailProperties.Click += new EventHandler(OnAutoTrailPropertiesClick);

					// Only Cancel and the separator were added, so the trailing separator is
					// removed.
					if (menuItemOrder.DropDown.Items.Count == 2) menuItemOrder.DropDown.Items.Remove(menuItemOrder.DropDown.Items[1]);
					
					// Cleared so the next order's tests for null do not see this order's items.
					menuItemOrder					= null;
					menuItemCancel					= null;
					menuItemAutoChase				= null;
					menuItemAutoChaseProperties		= null;
					menuItemAutoTrailBreakeven		= null;
					menuItemAutoTrailBreakevenProperties = null;
					menuItemAutoTrail				= null;
					menuItemAutoTrailProperties		= null;
				}
		
				grdOrderEntry.ContextMenuStrip.Items.Add(new ToolStripSeparator());
			}
			
			foreach (ToolStripMenuItem menuItemStandard in menus)
				grdOrderEntry.ContextMenuStrip.Items.Add(menuItemStandard);
		}

		/// <summary>
		/// Rebuilds the grid from scratch under the lock on account.Orders. Terminated orders are
		/// skipped here, and AddOrder applies its instrument, state and host filters to the rest.
		/// </summary>
		public void ResetDisplay()
		{
			this.Clear();
			if (this.account != null && this.Instrument != null)
			{
				lock (account.Orders)
				{
					foreach (Order order in account.Orders)
					{
						if (order.TerminatedState) continue;
						this.AddOrder(order);
					}
				}
			}
		}
    
		/// <summary>
		/// The set of orders shown on one grid row. Action, Name and OrderType come from the first
		/// order, while OrderState comes from the last. LimitPrice, StopPrice and QuantityRemaining
		/// return 0 for an empty group; the other properties read an element by index.
		/// </summary>
		internal class OrderGroup
		{
			public UltraGridRow RowInfo;
			public OrderCollection OrderCollection = new OrderCollection();

			public OrderAction Action
			{
				get { return OrderCollection[0].OrderAction; }
			}
      
			public double LimitPrice
			{
				get
				{
					if (OrderCollection.Count == 0) return 0;
					return OrderCollection[0].LimitPrice;
				}
			}
      
			/// <summary>
			/// A group never matches when it is empty. Otherwise the name must be equal, and both
			/// prices must be equal after conversion with GetTicks, so tiny differences in the
			/// double values do not split orders into separate rows.
			/// </summary>
			public bool Match(Order order)
			{
				if (OrderCollection.Count == 0) return false;
				if (order.LegacyName			!= this.Name)			return false;
				if (order.Instrument.MasterInstrument.GetTicks(order.LimitPrice)	!= order.Instrument.MasterInstrument.GetTicks(LimitPrice))		return false;
				if (order.Instrument.MasterInstrument.GetTicks(order.StopPrice)	!= order.Instrument.MasterInstrument.GetTicks(StopPrice))			return false;
				if (order.OrderType					!= order.OrderType)		return false;
				
				return true;
			}
      
			public string Name
			{
				get { return OrderCollection[0].LegacyName; }
			}
      
			public OrderState OrderState
			{
				get { return OrderCollection[OrderCollection.Count - 1].OrderState; }
			}
      
			public OrderType OrderType
			{
				get { return OrderCollection[0].OrderType; }
			}
      
			/// <summary>
			/// Sums the unfilled quantity of every order; for example, 5 with 2 filled and 3 with
			/// none filled gives 3 + 3 = 6.
			/// </summary>
			public int QuantityRemaining
			{
				get
				{
					if (OrderCollection.Count == 0) return 0;
					int quantityRemaining = 0;
					foreach (Order order in OrderCollection)
						quantityRemaining += order.Quantity - order.Filled;
					return quantityRemaining;
				}
			}

			public double StopPrice
			{
				get
				{
					if (OrderCollection.Count == 0) return 0;
					return OrderCollection[0].StopPrice;
				}
			}
		}
	}
}
