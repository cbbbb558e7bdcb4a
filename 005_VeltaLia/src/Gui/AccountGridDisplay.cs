/*
 * Shows one grid row per trading account with its balance figures, kept current from connection
 * and account events. The constructor builds the columns and listens for global connection status
 * changes. When a connection starts connecting, its account events are subscribed, and each new
 * account gets a row recorded in accountToRow. Each later account update looks up that row and
 * writes one figure into the matching column. When a connection disconnects, its accounts' rows
 * are deleted and their map entries removed.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Infragistics.Win;
using Infragistics.Win.UltraWinDataSource;
using Infragistics.Win.UltraWinGrid;
using VeltaLia.Cbi;

namespace VeltaLia.Gui
{
	public class AccountGridDisplay : UserControl
	{
		#region Variables
		private VeltaLia.Gui.Grid.NTGrid2				grdAccount;
		private System.ComponentModel.IContainer			components = null;
		/// <summary>
		/// Maps each Account object to the UltraGridRow that shows it. Membership here is how
		/// OnAccounts and OnAccountUpdate decide whether an account already has a row.
		/// </summary>
		private Hashtable									accountToRow = new Hashtable();
		#endregion

		#region Constructor
		public AccountGridDisplay()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();	
		
			// Inside the Visual Studio designer process, stop after InitializeComponent so no
			// columns are added and no global connection events are subscribed.
			if (Application.ExecutablePath.ToLower().IndexOf("devenv.exe") > -1)
				return;

			// create the column definitions for the table
			this.grdAccount.DataTable.Band.Columns.Add("Account",					typeof(string));
			this.grdAccount.DataTable.Band.Columns.Add("Connection",				typeof(string));
			this.grdAccount.DataTable.Band.Columns.Add("Buying Power",				typeof(double));
			this.grdAccount.DataTable.Band.Columns.Add("Cash Value",				typeof(double));				
			this.grdAccount.DataTable.Band.Columns.Add("Excess Equity",				typeof(double));				
			this.grdAccount.DataTable.Band.Columns.Add("Initial Margin",			typeof(double));				
			this.grdAccount.DataTable.Band.Columns.Add("Initial Margin Overnight",	typeof(double));				
			this.grdAccount.DataTable.Band.Columns.Add("Maintenance Margin",		typeof(double));				
			this.grdAccount.DataTable.Band.Columns.Add("Maintenance Margin Overnight",typeof(double));				
			this.grdAccount.DataTable.Band.Columns.Add("Net Liquidation",			typeof(double));
			this.grdAccount.DataTable.Band.Columns.Add("Net Liquidation By Currency",typeof(double));
			this.grdAccount.DataTable.Band.Columns.Add("Realized PnL",				typeof(double));
			this.grdAccount.DataTable.Band.Columns.Add("Total Cash Balance",		typeof(double));
		
			// subscribe to connection status changes so we can update our connection list
			Globals.Connections.ConnectionStatus += new ConnectionStatusEventHandler(OnConnectionsStatus);
			// OnAfterRowActivate removes this subscription itself once the grid is visible.
			this.grdAccount.AfterRowActivate		+= new EventHandler(OnAfterRowActivate);
		}

		protected override void Dispose(bool disposing)
		{
			// The empty catch keeps any exception from the global connection object from stopping
			// disposal of components and the base control.
			try 
			{ 
				// unsubscribe from our event handler.  we don't know when we're going to get disposed.
				Globals.Connections.ConnectionStatus -= new ConnectionStatusEventHandler(OnConnectionsStatus);
			} 
			catch {}
			
			if (disposing && components != null) 
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Miscellaneous
		private void InitializeComponent() 
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AccountGridDisplay));
			Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance3 = new Infragistics.Win.Appearance();
			this.grdAccount = new VeltaLia.Gui.Grid.NTGrid2(this.components);
			((System.ComponentModel.ISupportInitialize)(this.grdAccount)).BeginInit();
			this.SuspendLayout();
			// ntGrid21
			this.grdAccount.DisplayLayout.AutoFitStyle = Infragistics.Win.UltraWinGrid.AutoFitStyle.ExtendLastColumn;
			this.grdAccount.DisplayLayout.CaptionVisible = Infragistics.Win.DefaultableBoolean.False;
			this.grdAccount.DisplayLayout.MaxColScrollRegions = 1;
			this.grdAccount.DisplayLayout.MaxRowScrollRegions = 1;
			appearance1.BackColor = System.Drawing.Color.White;
			appearance1.ForeColor = System.Drawing.Color.Black;
			this.grdAccount.DisplayLayout.Override.ActiveCellAppearance = appearance1;
			appearance2.BackColor = System.Drawing.Color.LightBlue;
			this.grdAccount.DisplayLayout.Override.ActiveRowAppearance = appearance2;
			this.grdAccount.DisplayLayout.Override.AllowAddNew = Infragistics.Win.UltraWinGrid.AllowAddNew.No;
			this.grdAccount.DisplayLayout.Override.AllowColMoving = Infragistics.Win.UltraWinGrid.AllowColMoving.WithinBand;
			this.grdAccount.DisplayLayout.Override.AllowDelete = Infragistics.Win.DefaultableBoolean.False;
			this.grdAccount.DisplayLayout.Override.AllowRowSummaries = Infragistics.Win.UltraWinGrid.AllowRowSummaries.False;
			this.grdAccount.DisplayLayout.Override.AllowUpdate = Infragistics.Win.DefaultableBoolean.False;
			appearance3.TextHAlignAsString = "Left";
			this.grdAccount.DisplayLayout.Override.HeaderAppearance = appearance3;
			this.grdAccount.DisplayLayout.Override.HeaderClickAction = Infragistics.Win.UltraWinGrid.HeaderClickAction.SortMulti;
			this.grdAccount.DisplayLayout.Override.RowSelectors = Infragistics.Win.DefaultableBoolean.False;
			this.grdAccount.DisplayLayout.Override.SelectTypeCell = Infragistics.Win.UltraWinGrid.SelectType.ExtendedAutoDrag;
			this.grdAccount.DisplayLayout.Override.SelectTypeCol = Infragistics.Win.UltraWinGrid.SelectType.Single;
			this.grdAccount.DisplayLayout.Override.SelectTypeRow = Infragistics.Win.UltraWinGrid.SelectType.Single;
			this.grdAccount.DisplayLayout.ViewStyle = Infragistics.Win.UltraWinGrid.ViewStyle.SingleBand;
			this.grdAccount.Dock = System.Windows.Forms.DockStyle.Fill;
			this.grdAccount.Location = new System.Drawing.Point(0, 0);
			this.grdAccount.Name = "grdAccount";
			this.grdAccount.PrintPageHeader = Globals.ProductName + " Account Balances " + DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss");
			this.grdAccount.Size = new System.Drawing.Size(552, 224);
			this.grdAccount.TabIndex = 1;
			this.grdAccount.Text = "ntGrid21";
			this.grdAccount.WorkspaceOptions = null;
			this.grdAccount.AfterInitializeLayout	+= new VeltaLia.Gui.Grid.NTGrid2.AfterInitializeLayoutEventHandler(this.OnAfterInitializeLayout);
			// AccountGridDisplay
			this.Controls.Add(this.grdAccount);
			this.Name = "AccountGridDisplay";
			this.Size = new System.Drawing.Size(552, 224);
			this.Load += new System.EventHandler(this.OnGridDisplayLoad);
			((System.ComponentModel.ISupportInitialize)(this.grdAccount)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		#region Event Handlers
		private void AddRow(AccountEventArgs e)
		{
			// The new data row goes in at position 0 and is then moved by the sort refresh below.
			// Only name and connection are set here; the numeric cells stay empty until the first
			// update arrives.
			UltraDataRow row = grdAccount.DataTable.Rows.Insert(0, true);
			row.SetCellValue("Account", e.Account.Name);
			row.SetCellValue("Connection", e.Account.Connection.Name);
			
			// refresh grid sorting, so we see the added row in proper sort order
			grdAccount.DisplayLayout.Bands[0].SortedColumns.RefreshSort(false);
			
			// The stored value is the grid row object, not a number, so its Index is read again on
			// each update.
			if (!accountToRow.Contains(e.Account) )
				accountToRow.Add(e.Account, grdAccount.Rows.GetRowWithListIndex(row.Index));
	
			e.Account.AccountUpdate += new AccountUpdateEventHandler(OnAccountUpdate);
		}

		/// <summary>
		/// Returns a new instance on each call, and each numeric column gets its own.
		/// </summary>
		private ConditionValueAppearance CreateOperatorConditionValueAppearance()
		{
			// Create a conditional value-based appearance that sets the 
			// negative values to show in red color and positive values in black.
	
			ConditionValueAppearance conditionalAppearance = new ConditionValueAppearance();
			
			// Strictly below zero shows red. For example, -0.01 is red, while 0 and 12.5 fall to
			// the black condition below.
			OperatorCondition conditionNeg1 = new OperatorCondition (ConditionOperator.LessThan, 0);
			Infragistics.Win.Appearance negativeAppearance = new Infragistics.Win.Appearance("Negative");
			negativeAppearance.ForeColor = Color.Red;
			
			OperatorCondition conditionPos1 = new OperatorCondition(ConditionOperator.GreaterThanOrEqualTo, 0);
			Infragistics.Win.Appearance positiveAppearance = new Infragistics.Win.Appearance("Positive");
			positiveAppearance.ForeColor = Color.Black;

			conditionalAppearance.Add(conditionNeg1, negativeAppearance);
			conditionalAppearance.Add(conditionPos1, positiveAppearance);

			return conditionalAppearance;
		}

		private void OnAccounts(object sender, AccountEventArgs e)
		{
			// The early return means repeated Account events for the same account add no second
			// row.
			lock (accountToRow)
				if (accountToRow.Contains(e.Account)) 
					return;
			
			AddRow(e);
			e.Account.AccountUpdate += new AccountUpdateEventHandler(OnAccountUpdate);
		}

		private void OnAccountUpdate(object sender, AccountUpdateEventArgs e)
		{
			// Updates for accounts with no entry, such as ones removed after a disconnect, are
			// ignored. The row position is taken from the stored row at call time.
			if (accountToRow.Contains(e.Account) )
				UpdateAccount(e.ItemType, e.Account, e.Currency, ((UltraGridRow) accountToRow[e.Account]).Index);
		}

		/// <summary>
		/// called whenever the grid is finished changing it's layout (columns widths, etc)
		/// </summary>
		private void OnAfterInitializeLayout(object sender, EventArgs e)
		{
			if (Application.ExecutablePath.ToLower().IndexOf("devenv.exe") > -1)
				return;

			// Clearing first keeps repeated layout passes from appending more entries. There are
			// 13 ratios, one per column, in the order the columns were added.
			grdAccount.ColumnRatios.Clear();
			grdAccount.ColumnRatios.Add(2.0);		//Account											
			grdAccount.ColumnRatios.Add(2.0);		//Connection		
			grdAccount.ColumnRatios.Add(2.0);		//Buying Power
			grdAccount.ColumnRatios.Add(2.0);		//Cash Value
			grdAccount.ColumnRatios.Add(2.0);		//Excess Equity
			grdAccount.ColumnRatios.Add(2.0);		//Initial Margin
			grdAccount.ColumnRatios.Add(2.0);		//Initial Margin Overnight
			grdAccount.ColumnRatios.Add(2.0);		//Maintenance Margin
			grdAccount.ColumnRatios.Add(3.0);		//Maintenance Margin Overnight
			grdAccount.ColumnRatios.Add(2.0);		//Net Liquidation
			grdAccount.ColumnRatios.Add(2.0);		//Net Liquidation By Currency
			grdAccount.ColumnRatios.Add(1.0);		//Realized PnL
			grdAccount.ColumnRatios.Add(2.0);		//Total Cash Balance

			// Every double column except Total Cash Balance gets red/black coloring by sign.
			this.grdAccount.DisplayLayout.Bands[0].Columns["Buying Power"].ValueBasedAppearance		= CreateOperatorConditionValueAppearance();
			this.grdAccount.DisplayLayout.Bands[0].Columns["Cash Value"].ValueBasedAppearance		= CreateOperatorConditionValueAppearance();
			this.grdAccount.DisplayLayout.Bands[0].Columns["Excess Equity"].ValueBasedAppearance	= CreateOperatorConditionValueAppearance();
			this.grdAccount.DisplayLayout.Bands[0].Columns["Initial Margin"].ValueBasedAppearance	= CreateOperatorConditionValueAppearance();
			this.grdAccount.DisplayLayout.Bands[0].Columns["Initial Margin Overnight"].ValueBasedAppearance	= CreateOperatorConditionValueAppearance();
			this.grdAccount.DisplayLayout.Bands[0].Columns["Maintenance Margin"].ValueBasedAppearance		= CreateOperatorConditionValueAppearance();
			this.grdAccount.DisplayLayout.Bands[0].Columns["Maintenance Margin Overnight"].ValueBasedAppearance	= CreateOperatorConditionValueAppearance();
			this.grdAccount.DisplayLayout.Bands[0].Columns["Net Liquidation"].ValueBasedAppearance	= CreateOperatorConditionValueAppearance();
			this.grdAccount.DisplayLayout.Bands[0].Columns["Net Liquidation By Currency"].ValueBasedAppearance	= CreateOperatorConditionValueAppearance();
			this.grdAccount.DisplayLayout.Bands[0].Columns["Realized PnL"].ValueBasedAppearance		= CreateOperatorConditionValueAppearance();
			
			// Standard fixed-point format, so 1234.5 displays as 1234.50 under a culture with two
			// default decimals. Total Cash Balance keeps its default format.
			this.grdAccount.DisplayLayout.Bands[0].Columns["Buying Power"].Format		= "f";
			this.grdAccount.DisplayLayout.Bands[0].Columns["Cash Value"].Format			= "f";
			this.grdAccount.DisplayLayout.Bands[0].Columns["Excess Equity"].Format		= "f";
			this.grdAccount.DisplayLayout.Bands[0].Columns["Initial Margin"].Format		= "f";
			this.grdAccount.DisplayLayout.Bands[0].Columns["Initial Margin Overnight"].Format			= "f";
			this.grdAccount.DisplayLayout.Bands[0].Columns["Maintenance Margin"].Format	= "f";
			this.grdAccount.DisplayLayout.Bands[0].Columns["Maintenance Margin Overnight"].Format		= "f";
			this.grdAccount.DisplayLayout.Bands[0].Columns["Net Liquidation"].Format	= "f";
			this.grdAccount.DisplayLayout.Bands[0].Columns["Net Liquidation By Currency"].Format	= "f";
			this.grdAccount.DisplayLayout.Bands[0].Columns["Realized PnL"].Format		= "f";
			
			this.grdAccount.DisplayLayout.Override.CellAppearance.TextHAlign 			= Infragistics.Win.HAlign.Center;
			this.grdAccount.DisplayLayout.Override.EditCellAppearance.TextHAlign		= Infragistics.Win.HAlign.Center;
			
		}
		
		/// <summary>
		/// Called when the row becomes active (after row activation)
		/// </summary>
		private void OnAfterRowActivate(object sender, EventArgs e)
		{
			// Activations while the grid is hidden are left alone. At the first one after it
			// becomes visible, the active row is cleared so no row starts highlighted. The handler
			// then unsubscribes, so later activations by the user are not cleared.
			if (grdAccount.Visible == true)
			{
				// clear out the row selection once the grid is visible
				grdAccount.ActiveRow = null;
				grdAccount.AfterRowActivate -= new EventHandler(OnAfterRowActivate);
			}
		}
		
		private void OnConnectionsStatus(object sender, ConnectionStatusEventArgs e)
		{	
			// subscribe to connection account events
			if (e.Status == ConnectionStatus.Connecting && e.OldStatus != ConnectionStatus.ConnectionLost)
				e.Connection.Accounts.Account += new AccountEventHandler(OnAccounts);
			
			// a disconnected connection no longer serves its accounts: drop them
			else if (e.Status == ConnectionStatus.Disconnected)
			{				
				e.Connection.Accounts.Account -= new AccountEventHandler(OnAccounts);	
				// remove any accounts added from this connection
				ArrayList accountsToRemove = new ArrayList();
				
				// Rows are deleted during enumeration, but keys are only collected here.
				// Delete(false) removes the row without a confirmation prompt.
				foreach (Account account in accountToRow.Keys)
				{
					if (account.Connection == e.Connection)
					{
						grdAccount.Rows[ ((UltraGridRow) accountToRow[account]).Index ].Delete(false);
						accountsToRemove.Add(account);
					}
				}

				// needed to use offline lookup, cannot remove from hashtable while enumerating
				for (int i = 0; i < accountsToRemove.Count; i++)
				{
					// Removal happens after the loop because a Hashtable cannot change while its
					// keys are being enumerated.
					if (accountToRow.Contains(accountsToRemove[i]))
						accountToRow.Remove(accountsToRemove[i]);
				}
			}
		}

		private void OnGridDisplayLoad(object sender, EventArgs e)
		{
			if (Application.ExecutablePath.ToLower().IndexOf("devenv.exe") > -1)
				return;

			// The workspace key is set at load, after the designer check, instead of in
			// InitializeComponent, where it is null.
			grdAccount.WorkspaceOptions = new WorkspaceOptions("Grid-AE8C628F-0323-480c-92EF-B24AF2721CAF");
		}
		#endregion

		#region Methods
		private void UpdateAccount(AccountItem itemType, Account account, Currency currency, int rowIndex)
		{
			// Reads the account's current figure for this item and currency. Despite the variable
			// name, this is the value written into the grid.
			double oldValue 	= account.GetAccountValue(itemType, currency).Value;
		
			// Each case writes into the column named for that item. For example,
			// RealizedProfitLoss fills "Realized PnL". Item types not listed leave the row
			// unchanged.
			switch (itemType)
			{
				case AccountItem.BuyingPower :					grdAccount.Rows[rowIndex].Cells["Buying Power"].Value = oldValue;
																break;
				case AccountItem.CashValue :					grdAccount.Rows[rowIndex].Cells["Cash Value"].Value = oldValue;
																break;
				case AccountItem.ExcessEquity :					grdAccount.Rows[rowIndex].Cells["Excess Equity"].Value = oldValue;
																break;
				case AccountItem.InitialMargin :				grdAccount.Rows[rowIndex].Cells["Initial Margin"].Value = oldValue;
																break;
				case AccountItem.InitialMarginOvernight :		grdAccount.Rows[rowIndex].Cells["Initial Margin Overnight"].Value = oldValue;
																break;
				case AccountItem.MaintenanceMargin :			grdAccount.Rows[rowIndex].Cells["Maintenance Margin"].Value = oldValue;
																break;
				case AccountItem.MaintenanceMarginOvernight :	grdAccount.Rows[rowIndex].Cells["Maintenance Margin Overnight"].Value = oldValue;
																break;
				case AccountItem.NetLiquidation :				grdAccount.Rows[rowIndex].Cells["Net Liquidation"].Value = oldValue;
																break;
				case AccountItem.NetLiquidationByCurrency :		grdAccount.Rows[rowIndex].Cells["Net Liquidation By Currency"].Value = oldValue;
																break;
				case AccountItem.RealizedProfitLoss :			grdAccount.Rows[rowIndex].Cells["Realized PnL"].Value = oldValue;
																break;
				case AccountItem.TotalCashBalance :				grdAccount.Rows[rowIndex].Cells["Total Cash Balance"].Value = oldValue;
																break;
			}
		}
		#endregion
	}
}
