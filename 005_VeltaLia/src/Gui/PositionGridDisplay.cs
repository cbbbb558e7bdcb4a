/*
 * Shows open positions from every connected account in a grid, with one row per
 * instrument-and-account pair and a live profit/loss column. When a connection finishes
 * connecting, its account event is hooked; each reported account then gets a position-update
 * handler, and its existing positions are loaded. Updates pass through AddGridRow or
 * RemovePosition, which keep the instrumentAccount2Info table and the grid rows in step under a
 * lock on that table. A global real-time data event refreshes PnL at most once per interval.
 * Context menu items close the selected position, flatten everything or filter rows by account,
 * and Dispose detaches the handlers.
 */
#region Using declarations
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui.Grid;
using VeltaLia.Gui.SuperDom;

using Infragistics.Win;
using Infragistics.Win.UltraWinDataSource;
using Infragistics.Win.UltraWinGrid;
using Appearance = Infragistics.Win.Appearance;

using VeltaLia.Strategy;
#endregion

namespace VeltaLia.Gui
{
	public class PositionGridDisplay : System.Windows.Forms.UserControl
	{
		#region FlattenPositionEventArgs class
		/// <summary>
		/// Carries the position to flatten to FlattenPosition subscribers; both calls in this
		/// control pass a null account.
		/// </summary>
		public class FlattenPositionEventArgs : EventArgs
		{
			private Account		account;
			private Position	position;
			public VeltaLia.Cbi.Account Account
			{
				get { return account; }
			}
			public VeltaLia.Cbi.Position Position
			{
				get { return position; }
			}
			internal FlattenPositionEventArgs(Position position, Account account)
			{
				this.account	= account;
				this.position	= position;
			}
		}
		#endregion

		#region PositionInfo class
		/// <summary>
		/// Links a position to the price stream chosen for it and to its grid row; LastPrice starts
		/// at double.MinValue so the first real price always differs from it and forces a PnL
		/// write.
		/// </summary>
		private class PositionInfo
		{
			public double			LastPrice;
			public MarketData		MarketData;
			public Position			Position;
			public UltraGridRow		Row;

			public PositionInfo(Position position, MarketData marketData, UltraGridRow row)
			{
				LastPrice = double.MinValue;
				MarketData = marketData;
				Position = position;
				Row = row;
			}
		}
		#endregion

		#region FlattenPositionEventHandler
		public delegate void FlattenPositionEventHandler(object sender, FlattenPositionEventArgs e);
		#endregion
		
		private System.ComponentModel.IContainer	components;
		private bool								disposed = false;
		/// <summary>
		/// Raised instead of acting directly only when FlattenPositionInternally is false.
		/// </summary>
		public event FlattenPositionEventHandler	FlattenPosition
		{
			add { flattenPositionEventHandler += value; }
			remove { flattenPositionEventHandler -= value; }
		}
		private FlattenPositionEventHandler flattenPositionEventHandler;
		private VeltaLia.Gui.Grid.NTGrid2 grdPosition;
		/// <summary>
		/// The grid filters on the Account column set in the constructor, so the value is an
		/// account name; an empty string shows every row.
		/// </summary>
		public string RowFilter
		{
			get { return grdPosition.RowFilter; }
			set { grdPosition.RowFilter = value.Length == 0 ? string.Empty : value; }
		}
		private ToolStripMenuItem	closePositionMenu = new ToolStripMenuItem("Close Position");
		private ToolStripMenuItem	filterAccountAllMenu = new ToolStripMenuItem("All");
		private ToolStripMenuItem	filterAccountMenu = new ToolStripMenuItem("Filter By Account");
		private ToolStripMenuItem	flattenEverythingMenu = new ToolStripMenuItem("Flatten Everything");
		private bool				flattenPositionInternally = true;
		/// <summary>
		/// Keyed by instrument Id + "|" + account id, holding PositionInfo values; shared by
		/// position, connection and real-time handlers, which all lock on this table.
		/// </summary>
		private Hashtable			instrumentAccount2Info = new Hashtable();
		private Hashtable			marketData2LastPrice = new Hashtable();
		/// <summary>
		/// Streams whose MarketDataItem event this control has subscribed to, kept so each is
		/// subscribed only once and can be detached later.
		/// </summary>
		private ArrayList			marketDataStreams = new ArrayList();
		/// <summary>
		/// Minimum gap between PnL refreshes; uiUpdateNext holds the earliest time the next refresh
		/// may run.
		/// </summary>
		private int					uiUpdateMilliSeconds = 1000;
		private DateTime			uiUpdateNext = Cbi.Globals.MinDate;
		
		public PositionGridDisplay()
		{
			InitializeComponent();

			// Inside the Visual Studio process (devenv.exe) the grid is left without columns or
			// live subscriptions, so the designer shows the bare control.
			if (System.Windows.Forms.Application.ExecutablePath.ToLower().IndexOf("devenv.exe") > -1) return;

			// PnL gets no value on insert; UpdateProfitLoss fills it once a price is available.
			grdPosition.DataTable.Band.Columns.Add("Instrument",	typeof(string));
			grdPosition.DataTable.Band.Columns.Add("Side",			typeof(string));		
			grdPosition.DataTable.Band.Columns.Add("Qty",			typeof(double));
			grdPosition.DataTable.Band.Columns.Add("Avg Price",		typeof(double));
			grdPosition.DataTable.Band.Columns.Add("PnL",			typeof(double));
			grdPosition.DataTable.Band.Columns.Add("Account",		typeof(string));
			grdPosition.DataTable.Band.Columns.Add("Connection",	typeof(string));

			grdPosition.FilterColumn = "Account";

			// Connection status is the entry point for discovering accounts; OnConnectionsStatus
			// hooks each connection's account event from there.
			Globals.Connections.ConnectionStatus += new ConnectionStatusEventHandler(OnConnectionsStatus);

			flattenEverythingMenu.Click += new EventHandler(OnFlattenEverythingMenuClick);
			closePositionMenu.Click		+= new EventHandler(OnClosePositionMenuClick);
			
			// Inserting at indexes 0 to 4 places these items above any entries the grid's menu
			// already has.
			grdPosition.ContextMenuStrip.Items.Insert(0, closePositionMenu);
			grdPosition.ContextMenuStrip.Items.Insert(1, flattenEverythingMenu);
			grdPosition.ContextMenuStrip.Items.Insert(2, new ToolStripSeparator());
			grdPosition.ContextMenuStrip.Items.Insert(3, filterAccountMenu);
			grdPosition.ContextMenuStrip.Items.Insert(4, new ToolStripSeparator());

			grdPosition.AfterRowActivate += new EventHandler(OnAfterRowActivate);
		}

		/// <summary>
		/// The stream comes from the first connection whose price feed is Connected or
		/// ConnectionLost, that offers market data and that supports the instrument's type;
		/// otherwise the position account's own connection is used.
		/// </summary>
		private void AddGridRow(Position position)
		{
			MarketData marketData = null;
			lock (Cbi.Globals.Connections)
				foreach (Connection connection in Cbi.Globals.Connections)
					if ((connection.PriceStatus == ConnectionStatus.Connected || connection.PriceStatus == ConnectionStatus.ConnectionLost) &&
						Array.IndexOf(connection.Features, Cbi.Feature.MarketData) >= 0 &&
						Array.IndexOf(connection.InstrumentTypes, position.Instrument.MasterInstrument.InstrumentType) >= 0)
						{	marketData = connection.MarketDataStreams[position.Instrument];	break;	}

			if (marketData == null)
				marketData = position.Account.Connection.MarketDataStreams[position.Instrument];

			if (!marketDataStreams.Contains(marketData))
			{
				marketDataStreams.Add(marketData);
				marketData.MarketDataItem += new MarketDataItemEventHandler(PositionGridDisplayMarketData);
			}

			// add or update position quantitiy to grid
			lock (instrumentAccount2Info)
			{
				// An existing entry means the position is already shown, so its row is rewritten
				// in place and no new row is added.
				PositionInfo positionInfo = (PositionInfo)instrumentAccount2Info[position.Instrument.Id + "|" + position.Account.id];
				if (positionInfo != null)
				{
					int index = ((PositionInfo)instrumentAccount2Info[position.Instrument.Id + "|" + position.Account.id]).Row.Index;
					grdPosition.Rows[index].Cells["Instrument"].Value = position.Instrument.FullName;
					grdPosition.Rows[index].Cells["Side"].Value = position.MarketPosition.ToString();
					grdPosition.Rows[index].Cells["Qty"].Value = position.Quantity;
					grdPosition.Rows[index].Cells["Avg Price"].Value = position.AvgPrice;
					grdPosition.Rows[index].Cells["Account"].Value = position.Account.Name;
					grdPosition.Rows[index].Cells["Connection"].Value = position.Account.Connection.Options.Name;
	
					// Resetting the stored price makes UpdateProfitLoss rewrite PnL even when the
					// price is unchanged, since quantity or average price may have moved.
					positionInfo.LastPrice = double.MinValue;
					UpdateProfitLoss(positionInfo);
					return;
				}

				// New rows go in at the top of the data table and are then re-sorted.
				UltraDataRow grdRow	= grdPosition.DataTable.Rows.Insert(0, true);
				grdRow.SetCellValue("Instrument",	position.Instrument.FullName);
				grdRow.SetCellValue("Side",			position.MarketPosition.ToString());
				grdRow.SetCellValue("Qty",			position.Quantity);
				grdRow.SetCellValue("Avg Price",	position.AvgPrice);
				grdRow.SetCellValue("Account",		position.Account.Name);
				grdRow.SetCellValue("Connection",	position.Account.Connection.Options.Name);

				grdPosition.DisplayLayout.Bands[0].SortedColumns.RefreshSort(false);
			
				// The grid row is found by its data list index, not its display position, so the
				// re-sort does not change which row is stored.
				instrumentAccount2Info.Add(position.Instrument.Id + "|" + position.Account.id, positionInfo = new PositionInfo(position, marketData, grdPosition.Rows.GetRowWithListIndex(grdRow.Index)));
				UpdateProfitLoss(positionInfo);
			}
		}

		/// <summary>
		/// Builds value colouring used by the Qty, Avg Price and PnL columns: below zero is red,
		/// zero or more is black; a PnL of -12.5 shows red and 0 shows black.
		/// </summary>
		private ConditionValueAppearance CreateOperatorConditionValueAppearance()
		{
			ConditionValueAppearance valAppearance = new ConditionValueAppearance();

			// Condition 1 
			OperatorCondition operCondition1 = new OperatorCondition(ConditionOperator.LessThan, 0);
			Appearance tempAppearance = new Appearance("Negative");
			tempAppearance.ForeColor = Color.Red;
			valAppearance.Add(operCondition1, tempAppearance);

			// Condition 2
			OperatorCondition operCondition2 = new OperatorCondition(ConditionOperator.GreaterThanOrEqualTo, 0);
			tempAppearance = new Appearance("Positive");
			tempAppearance.ForeColor = Color.Black;

			valAppearance.Add(operCondition2, tempAppearance);

			return valAppearance;
		}

		/// <summary>
		/// disposed is set first so a real-time tick arriving during teardown returns early; any
		/// error while unhooking is swallowed so that component and base disposal still run.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			disposed = true;
			Connection.RealTimeDataUpdated -= new EventHandler(OnRealTimeDataUpdated);

			if (System.Windows.Forms.Application.ExecutablePath.ToLower().IndexOf("devenv.exe") <= -1)
			{
				try
				{
					lock (Globals.Connections)
					{
						foreach (Connection connection in Globals.Connections)
						{
							connection.Accounts.Account -= new AccountEventHandler(OnAccountsAccount);
							lock (connection.Accounts)
								foreach (Account account in connection.Accounts)
									account.PositionUpdate -= new PositionUpdateEventHandler(OnPositionsUpdate);
						}
					}
					Globals.Connections.ConnectionStatus -= new ConnectionStatusEventHandler(OnConnectionsStatus);
					foreach (MarketData marketData in marketDataStreams)
						marketData.MarketDataItem -= new MarketDataItemEventHandler(PositionGridDisplayMarketData);
				}
				catch {}
			}

			if( disposing && components != null )
				components.Dispose();

			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PositionGridDisplay));
			Infragistics.Win.Appearance appearance15 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance21 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance12 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance3 = new Infragistics.Win.Appearance();
			this.grdPosition = new VeltaLia.Gui.Grid.NTGrid2(this.components);
			((System.ComponentModel.ISupportInitialize)(this.grdPosition)).BeginInit();
			this.SuspendLayout();
			// 
			// grdPosition
			// 
			appearance15.BackColor = System.Drawing.Color.DarkGray;
			this.grdPosition.DisplayLayout.Appearance = appearance15;
			this.grdPosition.DisplayLayout.AutoFitStyle = Infragistics.Win.UltraWinGrid.AutoFitStyle.ResizeAllColumns;
			this.grdPosition.DisplayLayout.CaptionVisible = Infragistics.Win.DefaultableBoolean.False;
			this.grdPosition.DisplayLayout.MaxColScrollRegions = 1;
			this.grdPosition.DisplayLayout.MaxRowScrollRegions = 1;
			appearance21.BackColor = System.Drawing.Color.White;
			appearance21.ForeColor = System.Drawing.Color.Black;
			this.grdPosition.DisplayLayout.Override.ActiveCellAppearance = appearance21;
			appearance12.BackColor = System.Drawing.Color.LightBlue;
			this.grdPosition.DisplayLayout.Override.ActiveRowAppearance = appearance12;
			this.grdPosition.DisplayLayout.Override.AllowAddNew = Infragistics.Win.UltraWinGrid.AllowAddNew.No;
			this.grdPosition.DisplayLayout.Override.AllowColMoving = Infragistics.Win.UltraWinGrid.AllowColMoving.WithinBand;
			this.grdPosition.DisplayLayout.Override.AllowDelete = Infragistics.Win.DefaultableBoolean.False;
			this.grdPosition.DisplayLayout.Override.AllowRowSummaries = Infragistics.Win.UltraWinGrid.AllowRowSummaries.False;
			this.grdPosition.DisplayLayout.Override.AllowUpdate = Infragistics.Win.DefaultableBoolean.False;
			this.grdPosition.DisplayLayout.Override.CellClickAction = Infragistics.Win.UltraWinGrid.CellClickAction.CellSelect;
			this.grdPosition.DisplayLayout.Override.ColumnAutoSizeMode = Infragistics.Win.UltraWinGrid.ColumnAutoSizeMode.None;
			appearance3.TextHAlignAsString = "Left";
			this.grdPosition.DisplayLayout.Override.HeaderAppearance = appearance3;
			this.grdPosition.DisplayLayout.Override.HeaderClickAction = Infragistics.Win.UltraWinGrid.HeaderClickAction.SortSingle;
			this.grdPosition.DisplayLayout.Override.RowSelectors = Infragistics.Win.DefaultableBoolean.False;
			this.grdPosition.DisplayLayout.Override.SelectTypeCell = Infragistics.Win.UltraWinGrid.SelectType.ExtendedAutoDrag;
			this.grdPosition.DisplayLayout.Override.SelectTypeCol = Infragistics.Win.UltraWinGrid.SelectType.Single;
			this.grdPosition.DisplayLayout.Override.SelectTypeRow = Infragistics.Win.UltraWinGrid.SelectType.Single;
			this.grdPosition.DisplayLayout.ViewStyle = Infragistics.Win.UltraWinGrid.ViewStyle.SingleBand;
			this.grdPosition.Dock = System.Windows.Forms.DockStyle.Fill;
			this.grdPosition.Location = new System.Drawing.Point(0, 0);
			this.grdPosition.Name = "grdPosition";
			this.grdPosition.Size = new System.Drawing.Size(368, 184);
			this.grdPosition.TabIndex = 1;
			this.grdPosition.Text = "ntGrid21";
			this.grdPosition.WorkspaceOptions = null;
			this.grdPosition.AfterInitializeLayout += new VeltaLia.Gui.Grid.NTGrid2.AfterInitializeLayoutEventHandler(this.OnAfterInitializeLayout);
			// 
			// PositionGridDisplay
			// 
			this.Controls.Add(this.grdPosition);
			this.Name = "PositionGridDisplay";
			this.Size = new System.Drawing.Size(368, 184);
			this.Load += new System.EventHandler(this.OnLoad);
			((System.ComponentModel.ISupportInitialize)(this.grdPosition)).EndInit();
			this.ResumeLayout(false);

		}

		public bool FlattenPositionInternally
		{
			get { return flattenPositionInternally; }
			set { flattenPositionInternally = value; }
		}

		/// <summary>
		/// The positions are copied into a separate list first, and the rows are then added from
		/// that snapshot.
		/// </summary>
		private void LoadPositions(Account account)
		{
			ArrayList positions = new ArrayList();
			foreach (Position position in account.Positions)
				positions.Add(position);

			if (positions.Count == 0) return;
			foreach (Position position in positions) AddGridRow(position);
		}
		
		/// <summary>
		/// Fires for each account a connection reports; position updates are hooked before loading,
		/// so an update arriving after the load is still seen.
		/// </summary>
		private void OnAccountsAccount(object sender, AccountEventArgs e)
		{
			e.Account.PositionUpdate += new PositionUpdateEventHandler(OnPositionsUpdate);
			LoadPositions(e.Account);
		}

		/// <summary>
		/// Avg Price uses general number format and PnL currency format.
		/// </summary>
		private void OnAfterInitializeLayout(object sender, EventArgs e)
		{
			if (System.Windows.Forms.Application.ExecutablePath.ToLower().IndexOf("devenv.exe") > -1) return;

			grdPosition.DisplayLayout.Bands[0].Columns["Avg Price"].Format = "G";
			grdPosition.DisplayLayout.Bands[0].Columns["PnL"].Format = "c";
			grdPosition.DisplayLayout.Bands[0].Columns["Qty"].ValueBasedAppearance = CreateOperatorConditionValueAppearance();
			grdPosition.DisplayLayout.Bands[0].Columns["Avg Price"].ValueBasedAppearance = CreateOperatorConditionValueAppearance();
			grdPosition.DisplayLayout.Bands[0].Columns["PnL"].ValueBasedAppearance = CreateOperatorConditionValueAppearance();

			grdPosition.DisplayLayout.Override.CellAppearance.TextHAlign = HAlign.Center;
			grdPosition.DisplayLayout.Override.EditCellAppearance.TextHAlign = HAlign.Center;
		}

		/// <summary>
		/// Clears the first row activation that happens while the grid is visible, then unhooks
		/// itself, so later user selections stay active for SelectedPosition.
		/// </summary>
		private void OnAfterRowActivate(object sender, EventArgs e)
		{
			if (grdPosition.Visible)
			{
				grdPosition.ActiveRow = null;
		        grdPosition.AfterRowActivate -= new EventHandler(OnAfterRowActivate);
			}
		}
		
		private void OnClosePositionMenuClick(object sender, EventArgs e)
		{	
			// Acts only with a selected row, and in global simulation mode only on simulation
			// accounts.
			if (SelectedPosition != null && (!SimOptions.Options.GlobalSimulationMode || SelectedPosition.Account.Mode == Mode.Simulation))
            {
                if (FlattenPositionInternally)
                    SelectedPosition.Close();
                else
                {
            	    if (flattenPositionEventHandler != null)
					    flattenPositionEventHandler(this, new VeltaLia.Gui.PositionGridDisplay.FlattenPositionEventArgs(SelectedPosition, null));
                }
			}
		}

		/// <summary>
		/// Connecting to Connected hooks the account event; Disconnected removes every row whose
		/// position belongs to that connection and releases streams no longer needed.
		/// </summary>
		private void OnConnectionsStatus(object sender, ConnectionStatusEventArgs e)
		{
			if (e.Status == ConnectionStatus.Connected && e.OldStatus == ConnectionStatus.Connecting)
			{
				e.Connection.Accounts.Account += new AccountEventHandler(OnAccountsAccount);
				return;
			}

			if (e.Status == Cbi.ConnectionStatus.Disconnected)
			{
				e.Connection.Accounts.Account -= new AccountEventHandler(OnAccountsAccount);

				ArrayList positions = new ArrayList();
				ArrayList instruments = new ArrayList();
				lock (instrumentAccount2Info)
				{
					foreach (PositionInfo positionInfo in instrumentAccount2Info.Values)
					{
						if (ReferenceEquals(positionInfo.Position.Account.Connection, e.Connection))
						{
							positions.Add(positionInfo.Position);
							this.grdPosition.Rows[((PositionInfo)instrumentAccount2Info[positionInfo.Position.Instrument.Id + "|" + positionInfo.Position.Account.id]).Row.Index].Delete(false);
							if (!instruments.Contains(positionInfo.Position.Instrument.Id))
								instruments.Add(positionInfo.Position.Instrument.Id);
						}
					}

					// Entries are removed after the enumeration ends, since a Hashtable cannot
					// change while its Values are being enumerated.
					foreach (Position position in positions)
						instrumentAccount2Info.Remove(position.Instrument.Id + "|" + position.Account.Id);

					// A stream is released only for an instrument that no remaining entry still
					// uses.
					foreach (string instrument in instruments)
					{
						// see if any position is left for this instrument
						bool newPosition = true;
						foreach (PositionInfo positionInfo in instrumentAccount2Info.Values)
							if (positionInfo.Position.Instrument.Id == instrument)
							{	newPosition = false; break; }
		
						if (newPosition)
							foreach (Position position in positions)
								if (position.Instrument.Id == instrument)
								{
									position.Account.Connection.MarketDataStreams[position.Instrument].MarketDataItem -= new MarketDataItemEventHandler(PositionGridDisplayMarketData);

									int index;
									for (index = 0; index < marketDataStreams.Count; index++)
										if ((marketDataStreams[index] as MarketData).Instrument.Id == position.Instrument.Id) break;
									if (index < marketDataStreams.Count)
										marketDataStreams.RemoveAt(index);
									// One position is enough to locate the stream for an
									// instrument.
									break;
								}
					}
				}
 			}
		}

		/// <summary>
		/// Rebuilds the account filter submenu each time the menu opens, with one item per account
		/// on every connection and a check on the item matching the current filter.
		/// </summary>
		private void OnContextMenuPopup(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Handlers come off every previous item, including All, which is re-added and
			// re-hooked below, so each click fires once.
			foreach (ToolStripMenuItem menuItem in filterAccountMenu.DropDown.Items)
				menuItem.Click -= new EventHandler(OnMenuClick);

			filterAccountMenu.DropDown.Items.Clear();
			filterAccountMenu.DropDown.Items.Add(filterAccountAllMenu);

			foreach (Connection connection in Globals.Connections)
				foreach (Account account in connection.Accounts)
				{
					ToolStripMenuItem accountMenu = new ToolStripMenuItem(account.Name);
					accountMenu.Click += new EventHandler(OnMenuClick);
					accountMenu.Checked = RowFilter == account.Name;
					filterAccountMenu.DropDown.Items.Add(accountMenu);
				}

			 filterAccountAllMenu.Checked = RowFilter == "";
			 filterAccountAllMenu.Click += new EventHandler(OnMenuClick);
		}
		
		/// <summary>
		/// The internal path flattens through SuperDom; otherwise subscribers get the selected
		/// position, which may be null.
		/// </summary>
		private void OnFlattenEverythingMenuClick(object sender, EventArgs e)
		{
            if (FlattenPositionInternally)
                SuperDom.SuperDom.FlattenEverything();
            else
            {
                if (flattenPositionEventHandler != null)
    			    flattenPositionEventHandler(this, new VeltaLia.Gui.PositionGridDisplay.FlattenPositionEventArgs(SelectedPosition, null));
            }
		}
		
		private void OnLoad(object sender, EventArgs e)
		{
			if (System.Windows.Forms.Application.ExecutablePath.ToLower().IndexOf("devenv.exe") > -1) return;

			// RealTimeDataUpdated is a static event, so Dispose must remove this handler for the
			// control to stop receiving ticks.
			Cbi.Connection.RealTimeDataUpdated += new EventHandler(OnRealTimeDataUpdated);
			grdPosition.ContextMenuStrip.Opening += new CancelEventHandler(OnContextMenuPopup);
			// Gives the grid a fixed workspace key under which its layout settings are stored.
			grdPosition.WorkspaceOptions = new WorkspaceOptions("Grid-DA16D66D-2122-448c-901A-B0F4BAF2B7E1");
		}

		private void OnMenuClick(object sender, EventArgs e)
		{
			ToolStripMenuItem menuItem = (ToolStripMenuItem)sender;

			// The All item clears the filter; any other item's text is an account name and becomes
			// the filter.
			if (menuItem.Text == "All")	RowFilter = string.Empty;
			else RowFilter = menuItem.Text;
		}

		/// <summary>
		/// A Remove operation drops the row; every other operation adds the row or refreshes it.
		/// </summary>
		private void OnPositionsUpdate(object sender, PositionUpdateEventArgs e)
		{
			// if no quantity available,  remove the row
			if (e.Operation == Operation.Remove)
			{
				RemovePosition(e.Position);
				return;
			}

			// add or update position quantitiy to grid
			AddGridRow(e.Position);
		}

		/// <summary>
		/// Throttles PnL refreshes: a tick at time t sets the next allowed refresh to t + 1000 ms,
		/// and ticks before then are ignored.
		/// </summary>
		private void OnRealTimeDataUpdated(object sender, EventArgs e)
		{
			if (System.DateTime.Now < uiUpdateNext)	return;
			if (disposed)	return;

			uiUpdateNext	= System.DateTime.Now.AddMilliseconds(uiUpdateMilliSeconds);

			lock (instrumentAccount2Info)
				foreach (DictionaryEntry item in instrumentAccount2Info)
					UpdateProfitLoss(item.Value as PositionInfo);
		}

		/// <summary>
		/// Does nothing; prices are read straight from each stream in UpdateProfitLoss.
		/// </summary>
		private void PositionGridDisplayMarketData(object sender, MarketDataEventArgs e) {}

		/// <summary>
		/// Deletes the row and its entry, then releases the price stream if no other entry uses the
		/// same instrument.
		/// </summary>
		private void RemovePosition(Position position)
		{
			lock (instrumentAccount2Info)
			{
				if (instrumentAccount2Info.Contains(position.Instrument.Id + "|" + position.Account.Id))
				{
					grdPosition.Rows[((PositionInfo)instrumentAccount2Info[position.Instrument.Id + "|" + position.Account.Id]).Row.Index].Delete(false);
					instrumentAccount2Info.Remove(position.Instrument.Id + "|" + position.Account.Id);
		
					// see if any position is left for this instrument
					bool newPosition = true;
					foreach (PositionInfo positionInfo in instrumentAccount2Info.Values)
					{
						if (positionInfo.Position.Instrument.Id == position.Instrument.Id)
						{	newPosition = false;	break;	}
					}
		
					if (newPosition)
					{
						position.Account.Connection.MarketDataStreams[position.Instrument].MarketDataItem -= new MarketDataItemEventHandler(PositionGridDisplayMarketData);
		
						int index;
						for (index = 0; index < marketDataStreams.Count; index++)
							if ((marketDataStreams[index] as MarketData).Instrument.ToString() == position.Instrument.ToString()) break;
						if (index < marketDataStreams.Count)
							marketDataStreams.RemoveAt(index);
					}
				}
			}
		}

		/// <summary>
		/// Finds the entry whose stored row is the grid's active row by a linear search; null when
		/// no row is active or it matches no entry.
		/// </summary>
		public Position SelectedPosition
		{
			get
			{
				lock (instrumentAccount2Info)
					foreach (DictionaryEntry de in instrumentAccount2Info)
						if (ReferenceEquals((de.Value as PositionInfo).Row, grdPosition.ActiveRow))
							return (de.Value as PositionInfo).Position;
				return null;
			}
		}
		
		/// <summary>
		/// Non-currency instruments use the last price when Position.UseLastPrice4PL is set;
		/// otherwise long positions use the bid, short positions the ask, and a flat position gets
		/// no price.
		/// </summary>
		private void UpdateProfitLoss(PositionInfo positionInfo)
		{
			MarketDataEventArgs e = null;
			
			if (positionInfo.Position.Instrument.MasterInstrument.InstrumentType != InstrumentType.Currency && Position.UseLastPrice4PL)
				e = positionInfo.MarketData.Last;
			else if (positionInfo.Position.MarketPosition == MarketPosition.Long)
				e = positionInfo.MarketData.Bid;
			else if (positionInfo.Position.MarketPosition == MarketPosition.Short)
				e = positionInfo.MarketData.Ask;

	        // PnL is rewritten only when the price moves: a long at bid 101.25 with LastPrice at
	        // MinValue writes PnL and stores 101.25, and a later tick at the same bid is skipped.
	        if (e != null && Math.Abs(e.Price - positionInfo.LastPrice) > double.Epsilon)
			{			
				positionInfo.LastPrice = e.Price;
				positionInfo.Row.Cells["PnL"].Value = positionInfo.Position.GetProfitLoss(e.Price, PerformanceUnit.Currency);
			}
		}
	}
}
