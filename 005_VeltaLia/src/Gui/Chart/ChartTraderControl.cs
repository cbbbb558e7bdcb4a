#region Using declarations
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Xml;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui;
using VeltaLia.Gui.SuperDom;
using VeltaLia.Strategy;
#endregion

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	/// Represents the ChartControl Chart Trader user control </summary>
	internal partial class ChartTraderControl : UserControl
	{
		#region Variables
		/// <summary>
		/// Holds the ChartControl and the EntryParameters this control reads and writes; the
		/// ChartControl and EntryParameters properties below only read or write fields of this
		/// object.
		/// </summary>
		internal ChartEntryParameters chartEntryParameters = new ChartEntryParameters();
		/// <summary>
		/// Account chosen explicitly for this control; while it is null the Account getter falls
		/// back to EntryParameters.Account.
		/// </summary>
		private Account account;
		/// <summary>
		/// Currency used to format realized profit/loss; each RealizedProfitLoss account update
		/// replaces it.
		/// </summary>
		private Currency currency = Currency.UsDollar;
		/// <summary>
		/// Last price or realized profit/loss that CalculateProfitLoss drew; an equal new value
		/// returns early without redrawing, and setting it to double.MinValue forces the next
		/// calculation to redraw.
		/// </summary>
		private double lastPriceOrPnL = double.MinValue;
		/// <summary>
		/// Static, so it is shared by every instance: the license log line in OnLoad is written
		/// only by the first control loaded in the process.
		/// </summary>
		private static bool logged;
		/// <summary>
		/// Order the cancel and price-modify hot keys act on; set by OnAccountOrderStatus or by the
		/// scan in ResetDisplay, and cleared when it terminates or when the account, instrument or
		/// strategy changes.
		/// </summary>
		private Order lastSubmittedOrder;
		private MarketData marketData;
		/// <summary>
		/// Cursor in use before direct chart entry switched the chart to a crosshair, restored when
		/// direct entry is turned off.
		/// </summary>
		private ChartCursor oldChartCursor = ChartCursor.Pointer;
		/// <summary>
		/// Account position in the chart's instrument shown in the labels; null means flat.
		/// </summary>
		internal Position position;
		/// <summary>
		/// Market order sent by the last Reverse; while it is not null Reverse does nothing, so a
		/// second click cannot double the reversal, and OnAccountOrderStatus clears it once the
		/// order terminates.
		/// </summary>
		private Order reverseOrder;
		private AtmStrategy strategy;
		/// <summary>
		/// Earliest time OnRealTimeDataUpdate may redraw again; starting at the minimum date lets
		/// the first update through.
		/// </summary>
		private DateTime uiUpdateNext = Cbi.Globals.MinDate;
		/// <summary>
		/// Context menu items; kept as fields so OnContextMenuPopup can check, enable or hide them
		/// each time the menu opens.
		/// </summary>
		private MenuItem mnuAddTarget;
		private MenuItem mnuCancelAllOrders;
		private MenuItem mnuCloseAtTime;
		private MenuItem mnuFlattenEverything;
		private MenuItem mnuOcoEntry;
		private MenuItem mnuProperties;
		private MenuItem mnuRemoveTarget;
        private MenuItem mnuSimulatedOrder;
		private MenuItem sepAddRemoveTarget;

		/// <summary>
		/// Last quote values written to the labels; the MinValue sentinels never equal a real
		/// quote, so the first one after start or ResetDisplay is always drawn.
		/// </summary>
		private double oldAskPrice = double.MinValue;
		private long oldAskVolume = long.MinValue;
		private double oldBidPrice = double.MinValue;
		private long oldBidVolume = long.MinValue;

		#endregion

		#region Constructor, Dispose

		public ChartTraderControl()
		{
			// Designer layout must exist first: the steps below fill cboAccount, cboStrategy and
			// nudQuantity.
			InitializeComponent();

			SetStyle(ControlStyles.SupportsTransparentBackColor, true);

			// EntryParameters gets a back-reference to this control before Init so its setup can
			// reach it.
			EntryParameters.chartTraderControl = this;
			EntryParameters.Init();
			cboAccount.DisplayMember = "Name";

			// The three sync handlers run once directly so the boxes hold the current lists before
			// subscribing; after that only the change events refill them.
			OnEntryParametersAccountsChanged(this, new EventArgs());
			OnEntryParametersQuantityChanged(this, new EventArgs());
			OnEntryParametersStrategiesChanged(this, new EventArgs());

			EntryParameters.AccountsChanged += new EventHandler(OnEntryParametersAccountsChanged);
			EntryParameters.QuantityChanged += new EventHandler(OnEntryParametersQuantityChanged);
			EntryParameters.StrategiesChanged += new EventHandler(OnEntryParametersStrategiesChanged);

			#region ContextMenu

			mnuAddTarget = new MenuItem("Add Target", new EventHandler(OnAddTarget));

			mnuCancelAllOrders = new MenuItem("Cancel All Orders", new EventHandler(OnCancelAllOrders));

			mnuCloseAtTime = new MenuItem("Close At Time", new EventHandler(OnCloseAtTime));

			mnuFlattenEverything = new MenuItem("Flatten Everything", new EventHandler(OnFlattenEverything));

			// Ctrl+Z toggles the OCO flag and Ctrl+A the simulated-order flag while the menu
			// belongs to this control.
			mnuOcoEntry = new MenuItem("OCO Order", new EventHandler(OnOcoOrder), Shortcut.CtrlZ);

			mnuProperties = new MenuItem("Chart Trader Properties...", new EventHandler(OnProperties));

			mnuRemoveTarget = new MenuItem("Remove Target", new EventHandler(OnRemoveTarget));

			mnuSimulatedOrder = new MenuItem("Simulated Order", new EventHandler(OnSimulatedOrder), Shortcut.CtrlA);

			// Items are added in display order; the first separator is kept in sepAddRemoveTarget
			// so the popup can hide it together with the target items.
			ContextMenu = new ContextMenu();

			ContextMenu.MenuItems.Add(mnuCloseAtTime);
			ContextMenu.MenuItems.Add(mnuOcoEntry);
			ContextMenu.MenuItems.Add(mnuSimulatedOrder);
			ContextMenu.MenuItems.Add(sepAddRemoveTarget = new MenuItem("-"));
			ContextMenu.MenuItems.Add(mnuAddTarget);
			ContextMenu.MenuItems.Add(mnuRemoveTarget);
			ContextMenu.MenuItems.Add(new MenuItem("-"));
			ContextMenu.MenuItems.Add(mnuCancelAllOrders);
			ContextMenu.MenuItems.Add(mnuFlattenEverything);
			ContextMenu.MenuItems.Add(new MenuItem("-"));
			ContextMenu.MenuItems.Add(mnuProperties);
			ContextMenu.Popup += new EventHandler(OnContextMenuPopup);

			#endregion

			// These are static events, so the handlers keep this control reachable until Dispose
			// removes them.
			Account.Reset += new EventHandler(OnAccountReset);
			Cbi.License.LicenseChanged += new EventHandler(OnLicenseChanged);
			StrategyBase.StatusChanged += new StatusChangedEventHandler(OnStrategyStatus);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Unsubscribes every static event, including RealTimeDataUpdated which OnLoad
			// subscribed.
			Account.Reset -= new EventHandler(OnAccountReset);
			Connection.RealTimeDataUpdated -= new EventHandler(OnRealTimeDataUpdate);
			Cbi.License.LicenseChanged -= new EventHandler(OnLicenseChanged);
			StrategyBase.StatusChanged -= new StatusChangedEventHandler(OnStrategyStatus);
			// Each teardown step sits in its own try/catch so a failure in one does not stop the
			// others or base.Dispose.
			try
			{
				if (marketData != null)
					marketData.MarketDataItem -= new MarketDataItemEventHandler(OnMarketData);
			}
			catch {}
			try
			{
				// Going through the Account setter removes this control's handlers from the
				// account and resets the display.
				Account = null;
			}
			catch {}
			try
			{
				// Going through the Strategy setter also drops lastSubmittedOrder when the
				// selection mode asks for it.
				Strategy = null;
			}
			catch {}
			base.Dispose(disposing);
		}

		#endregion

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChartTraderControl));
			this.btnBuyMarket = new System.Windows.Forms.Button();
			this.btnSellMarket = new System.Windows.Forms.Button();
			this.btnBuyAsk = new System.Windows.Forms.Button();
			this.btnSellAsk = new System.Windows.Forms.Button();
			this.btnBuyBid = new System.Windows.Forms.Button();
			this.btnSellBid = new System.Windows.Forms.Button();
			this.btnClose = new System.Windows.Forms.Button();
			this.btnReverse = new System.Windows.Forms.Button();
			this.chkDirectChartEntry = new System.Windows.Forms.CheckBox();
			this.lblPosition = new System.Windows.Forms.Label();
			this.grpOrderEntryMode = new System.Windows.Forms.GroupBox();
			this.rdbAlwaysSell = new System.Windows.Forms.RadioButton();
			this.rdbAlwaysBuy = new System.Windows.Forms.RadioButton();
			this.rdbDynamic = new System.Windows.Forms.RadioButton();
			this.lblAverageEntry = new System.Windows.Forms.Label();
			this.lblProfitLoss = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.cboStrategy = new System.Windows.Forms.ComboBox();
			this.btnSelectStrategy = new System.Windows.Forms.Button();
			this.cboAccount = new System.Windows.Forms.ComboBox();
			this.label5 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.btnChartTraderVisible = new System.Windows.Forms.Button();
			this.lblAskPrice = new System.Windows.Forms.Label();
			this.lblBidPrice = new System.Windows.Forms.Label();
			this.lblAskVolume = new System.Windows.Forms.Label();
			this.lblBidVolume = new System.Windows.Forms.Label();
			this.nudQuantity = new VeltaLia.Gui.QuantityUpDown();
			this.lblSimOrder = new System.Windows.Forms.Label();
			this.lblOco = new System.Windows.Forms.Label();
			this.grpOrderEntryMode.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudQuantity)).BeginInit();
			this.SuspendLayout();
			// 
			// btnBuyMarket
			// 
			this.btnBuyMarket.BackColor = System.Drawing.Color.Honeydew;
			this.btnBuyMarket.Location = new System.Drawing.Point(8, 32);
			this.btnBuyMarket.Name = "btnBuyMarket";
			this.btnBuyMarket.Size = new System.Drawing.Size(72, 40);
			this.btnBuyMarket.TabIndex = 1;
			this.btnBuyMarket.Text = "BUY MARKET";
			this.btnBuyMarket.UseVisualStyleBackColor = false;
			this.btnBuyMarket.MouseLeave += new System.EventHandler(this.OnLeaveBuy);
			this.btnBuyMarket.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnBuyMarket_MouseDown);
			this.btnBuyMarket.MouseEnter += new System.EventHandler(this.OnEnterOrder);
			// 
			// btnSellMarket
			// 
			this.btnSellMarket.BackColor = System.Drawing.Color.LavenderBlush;
			this.btnSellMarket.Location = new System.Drawing.Point(88, 32);
			this.btnSellMarket.Name = "btnSellMarket";
			this.btnSellMarket.Size = new System.Drawing.Size(72, 40);
			this.btnSellMarket.TabIndex = 2;
			this.btnSellMarket.Text = "SELL MARKET";
			this.btnSellMarket.UseVisualStyleBackColor = false;
			this.btnSellMarket.MouseLeave += new System.EventHandler(this.OnLeaveSell);
			this.btnSellMarket.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnSellMarket_MouseDown);
			this.btnSellMarket.MouseEnter += new System.EventHandler(this.OnEnterOrder);
			// 
			// btnBuyAsk
			// 
			this.btnBuyAsk.BackColor = System.Drawing.Color.Honeydew;
			this.btnBuyAsk.Location = new System.Drawing.Point(8, 80);
			this.btnBuyAsk.Name = "btnBuyAsk";
			this.btnBuyAsk.Size = new System.Drawing.Size(72, 40);
			this.btnBuyAsk.TabIndex = 3;
			this.btnBuyAsk.Text = "BUY ASK";
			this.btnBuyAsk.UseVisualStyleBackColor = false;
			this.btnBuyAsk.MouseLeave += new System.EventHandler(this.OnLeaveBuy);
			this.btnBuyAsk.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnBuyAsk_MouseDown);
			this.btnBuyAsk.MouseEnter += new System.EventHandler(this.OnEnterOrder);
			// 
			// btnSellAsk
			// 
			this.btnSellAsk.BackColor = System.Drawing.Color.LavenderBlush;
			this.btnSellAsk.Location = new System.Drawing.Point(88, 80);
			this.btnSellAsk.Name = "btnSellAsk";
			this.btnSellAsk.Size = new System.Drawing.Size(72, 40);
			this.btnSellAsk.TabIndex = 4;
			this.btnSellAsk.Text = "SELL ASK";
			this.btnSellAsk.UseVisualStyleBackColor = false;
			this.btnSellAsk.MouseLeave += new System.EventHandler(this.OnLeaveSell);
			this.btnSellAsk.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnSellAsk_MouseDown);
			this.btnSellAsk.MouseEnter += new System.EventHandler(this.OnEnterOrder);
			// 
			// btnBuyBid
			// 
			this.btnBuyBid.BackColor = System.Drawing.Color.Honeydew;
			this.btnBuyBid.Location = new System.Drawing.Point(8, 128);
			this.btnBuyBid.Name = "btnBuyBid";
			this.btnBuyBid.Size = new System.Drawing.Size(72, 40);
			this.btnBuyBid.TabIndex = 5;
			this.btnBuyBid.Text = "BUY BID";
			this.btnBuyBid.UseVisualStyleBackColor = false;
			this.btnBuyBid.MouseLeave += new System.EventHandler(this.OnLeaveBuy);
			this.btnBuyBid.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnBuyBid_MouseDown);
			this.btnBuyBid.MouseEnter += new System.EventHandler(this.OnEnterOrder);
			// 
			// btnSellBid
			// 
			this.btnSellBid.BackColor = System.Drawing.Color.LavenderBlush;
			this.btnSellBid.Location = new System.Drawing.Point(88, 128);
			this.btnSellBid.Name = "btnSellBid";
			this.btnSellBid.Size = new System.Drawing.Size(72, 40);
			this.btnSellBid.TabIndex = 6;
			this.btnSellBid.Text = "SELL BID";
			this.btnSellBid.UseVisualStyleBackColor = false;
			this.btnSellBid.MouseLeave += new System.EventHandler(this.OnLeaveSell);
			this.btnSellBid.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnSellBid_MouseDown);
			this.btnSellBid.MouseEnter += new System.EventHandler(this.OnEnterOrder);
			// 
			// btnClose
			// 
			this.btnClose.BackColor = System.Drawing.Color.AntiqueWhite;
			this.btnClose.Location = new System.Drawing.Point(88, 176);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(72, 40);
			this.btnClose.TabIndex = 8;
			this.btnClose.Text = "CLOSE";
			this.btnClose.UseVisualStyleBackColor = false;
			this.btnClose.MouseLeave += new System.EventHandler(this.OnMouseLeave);
			this.btnClose.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnCloseMouseDown);
			this.btnClose.MouseEnter += new System.EventHandler(this.OnEnterOrder);
			// 
			// btnReverse
			// 
			this.btnReverse.BackColor = System.Drawing.Color.AntiqueWhite;
			this.btnReverse.Location = new System.Drawing.Point(8, 176);
			this.btnReverse.Name = "btnReverse";
			this.btnReverse.Size = new System.Drawing.Size(72, 40);
			this.btnReverse.TabIndex = 7;
			this.btnReverse.Text = "REV";
			this.btnReverse.UseVisualStyleBackColor = false;
			this.btnReverse.MouseLeave += new System.EventHandler(this.OnMouseLeave);
			this.btnReverse.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnReverse_MouseDown);
			this.btnReverse.MouseEnter += new System.EventHandler(this.OnEnterOrder);
			// 
			// chkDirectChartEntry
			// 
			this.chkDirectChartEntry.Location = new System.Drawing.Point(8, 227);
			this.chkDirectChartEntry.Name = "chkDirectChartEntry";
			this.chkDirectChartEntry.Size = new System.Drawing.Size(152, 24);
			this.chkDirectChartEntry.TabIndex = 13;
			this.chkDirectChartEntry.Text = "Direct chart entry";
			this.chkDirectChartEntry.Visible = false;
			this.chkDirectChartEntry.CheckedChanged += new System.EventHandler(this.OnDirectChartEntryChanged);
			// 
			// lblPosition
			// 
			this.lblPosition.BackColor = System.Drawing.Color.AntiqueWhite;
			this.lblPosition.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lblPosition.Location = new System.Drawing.Point(8, 227);
			this.lblPosition.Name = "lblPosition";
			this.lblPosition.Size = new System.Drawing.Size(77, 24);
			this.lblPosition.TabIndex = 10;
			this.lblPosition.Text = "FLAT";
			this.lblPosition.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// grpOrderEntryMode
			// 
			this.grpOrderEntryMode.Controls.Add(this.rdbAlwaysSell);
			this.grpOrderEntryMode.Controls.Add(this.rdbAlwaysBuy);
			this.grpOrderEntryMode.Controls.Add(this.rdbDynamic);
			this.grpOrderEntryMode.Enabled = false;
			this.grpOrderEntryMode.Location = new System.Drawing.Point(130, 479);
			this.grpOrderEntryMode.Name = "grpOrderEntryMode";
			this.grpOrderEntryMode.Size = new System.Drawing.Size(152, 96);
			this.grpOrderEntryMode.TabIndex = 11;
			this.grpOrderEntryMode.TabStop = false;
			this.grpOrderEntryMode.Text = "Order Entry Mode";
			this.grpOrderEntryMode.Visible = false;
			// 
			// rdbAlwaysSell
			// 
			this.rdbAlwaysSell.Location = new System.Drawing.Point(24, 68);
			this.rdbAlwaysSell.Name = "rdbAlwaysSell";
			this.rdbAlwaysSell.Size = new System.Drawing.Size(96, 24);
			this.rdbAlwaysSell.TabIndex = 2;
			this.rdbAlwaysSell.Text = "Always sell";
			this.rdbAlwaysSell.CheckedChanged += new System.EventHandler(this.OnOrderEntryModeChanged);
			// 
			// rdbAlwaysBuy
			// 
			this.rdbAlwaysBuy.Location = new System.Drawing.Point(24, 44);
			this.rdbAlwaysBuy.Name = "rdbAlwaysBuy";
			this.rdbAlwaysBuy.Size = new System.Drawing.Size(104, 24);
			this.rdbAlwaysBuy.TabIndex = 1;
			this.rdbAlwaysBuy.Text = "Always buy";
			this.rdbAlwaysBuy.CheckedChanged += new System.EventHandler(this.OnOrderEntryModeChanged);
			// 
			// rdbDynamic
			// 
			this.rdbDynamic.Checked = true;
			this.rdbDynamic.Location = new System.Drawing.Point(24, 20);
			this.rdbDynamic.Name = "rdbDynamic";
			this.rdbDynamic.Size = new System.Drawing.Size(104, 24);
			this.rdbDynamic.TabIndex = 0;
			this.rdbDynamic.TabStop = true;
			this.rdbDynamic.Text = "Dynamic";
			this.rdbDynamic.CheckedChanged += new System.EventHandler(this.OnOrderEntryModeChanged);
			// 
			// lblAverageEntry
			// 
			this.lblAverageEntry.BackColor = System.Drawing.Color.AntiqueWhite;
			this.lblAverageEntry.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lblAverageEntry.Location = new System.Drawing.Point(84, 227);
			this.lblAverageEntry.Name = "lblAverageEntry";
			this.lblAverageEntry.Size = new System.Drawing.Size(76, 24);
			this.lblAverageEntry.TabIndex = 12;
			this.lblAverageEntry.Text = "ENTRY";
			this.lblAverageEntry.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lblProfitLoss
			// 
			this.lblProfitLoss.BackColor = System.Drawing.Color.Black;
			this.lblProfitLoss.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lblProfitLoss.ForeColor = System.Drawing.Color.White;
			this.lblProfitLoss.Location = new System.Drawing.Point(8, 251);
			this.lblProfitLoss.Name = "lblProfitLoss";
			this.lblProfitLoss.Size = new System.Drawing.Size(152, 24);
			this.lblProfitLoss.TabIndex = 13;
			this.lblProfitLoss.Text = "PnL";
			this.lblProfitLoss.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.lblProfitLoss.Click += new System.EventHandler(this.OnProfitLossClick);
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(8, 335);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(150, 23);
			this.label4.TabIndex = 14;
			this.label4.Text = "    ATM Strategy";
			this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cboStrategy
			// 
			this.cboStrategy.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboStrategy.DropDownWidth = 200;
			this.cboStrategy.Location = new System.Drawing.Point(8, 359);
			this.cboStrategy.Name = "cboStrategy";
			this.cboStrategy.Size = new System.Drawing.Size(152, 24);
			this.cboStrategy.TabIndex = 12;
			this.cboStrategy.SelectionChangeCommitted += new System.EventHandler(this.OnSelectedStrategyChanged);
			// 
			// btnSelectStrategy
			// 
			this.btnSelectStrategy.Location = new System.Drawing.Point(130, 337);
			this.btnSelectStrategy.Name = "btnSelectStrategy";
			this.btnSelectStrategy.Size = new System.Drawing.Size(30, 20);
			this.btnSelectStrategy.TabIndex = 13;
			this.btnSelectStrategy.Text = "...";
			this.btnSelectStrategy.Click += new System.EventHandler(this.OnEntryParametersClick);
			// 
			// cboAccount
			// 
			this.cboAccount.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboAccount.DropDownWidth = 120;
			this.cboAccount.Location = new System.Drawing.Point(8, 305);
			this.cboAccount.Name = "cboAccount";
			this.cboAccount.Size = new System.Drawing.Size(90, 24);
			this.cboAccount.TabIndex = 10;
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(8, 281);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(88, 23);
			this.label5.TabIndex = 18;
			this.label5.Text = "Account";
			this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(104, 281);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(48, 23);
			this.label6.TabIndex = 0;
			this.label6.Text = "Qty";
			this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// btnChartTraderVisible
			// 
			this.btnChartTraderVisible.Image = ((System.Drawing.Image)(resources.GetObject("btnChartTraderVisible.Image")));
			this.btnChartTraderVisible.Location = new System.Drawing.Point(140, 0);
			this.btnChartTraderVisible.Name = "btnChartTraderVisible";
			this.btnChartTraderVisible.Size = new System.Drawing.Size(24, 24);
			this.btnChartTraderVisible.TabIndex = 19;
			this.btnChartTraderVisible.UseVisualStyleBackColor = true;
			this.btnChartTraderVisible.Click += new System.EventHandler(this.OnChartTraderVisibleClick);
			// 
			// lblAskPrice
			// 
			this.lblAskPrice.AutoSize = true;
			this.lblAskPrice.Location = new System.Drawing.Point(27, 392);
			this.lblAskPrice.Name = "lblAskPrice";
			this.lblAskPrice.Size = new System.Drawing.Size(77, 17);
			this.lblAskPrice.TabIndex = 20;
			this.lblAskPrice.Text = "A: 1421.25";
			// 
			// lblBidPrice
			// 
			this.lblBidPrice.AutoSize = true;
			this.lblBidPrice.Location = new System.Drawing.Point(27, 414);
			this.lblBidPrice.Name = "lblBidPrice";
			this.lblBidPrice.Size = new System.Drawing.Size(77, 17);
			this.lblBidPrice.TabIndex = 21;
			this.lblBidPrice.Text = "B: 1421.25";
			// 
			// lblAskVolume
			// 
			this.lblAskVolume.AutoSize = true;
			this.lblAskVolume.Location = new System.Drawing.Point(107, 392);
			this.lblAskVolume.Name = "lblAskVolume";
			this.lblAskVolume.Size = new System.Drawing.Size(40, 17);
			this.lblAskVolume.TabIndex = 22;
			this.lblAskVolume.Text = "1000";
			// 
			// lblBidVolume
			// 
			this.lblBidVolume.AutoSize = true;
			this.lblBidVolume.Location = new System.Drawing.Point(107, 414);
			this.lblBidVolume.Name = "lblBidVolume";
			this.lblBidVolume.Size = new System.Drawing.Size(40, 17);
			this.lblBidVolume.TabIndex = 23;
			this.lblBidVolume.Text = "1000";
			// 
			// nudQuantity
			// 
			this.nudQuantity.Location = new System.Drawing.Point(104, 305);
			this.nudQuantity.Maximum = new decimal(new int[] {
            1000000000,
            0,
            0,
            0});
			this.nudQuantity.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.nudQuantity.MinValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
			this.nudQuantity.Name = "nudQuantity";
			this.nudQuantity.Size = new System.Drawing.Size(56, 22);
			this.nudQuantity.TabIndex = 11;
			this.nudQuantity.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.nudQuantity.ValueChanged += new System.EventHandler(this.OnQuantityChanged);
			// 
			// lblSimOrder
			// 
			this.lblSimOrder.BackColor = System.Drawing.Color.Lime;
			this.lblSimOrder.Location = new System.Drawing.Point(61, 438);
			this.lblSimOrder.Name = "lblSimOrder";
			this.lblSimOrder.Size = new System.Drawing.Size(24, 16);
			this.lblSimOrder.TabIndex = 56;
			this.lblSimOrder.Text = "so";
			this.lblSimOrder.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.lblSimOrder.Visible = false;
			// 
			// lblOco
			// 
			this.lblOco.BackColor = System.Drawing.Color.Lime;
			this.lblOco.Location = new System.Drawing.Point(27, 438);
			this.lblOco.Name = "lblOco";
			this.lblOco.Size = new System.Drawing.Size(24, 16);
			this.lblOco.TabIndex = 55;
			this.lblOco.Text = "oco";
			this.lblOco.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.lblOco.Visible = false;
			// 
			// ChartTraderControl
			// 
			this.Controls.Add(this.lblSimOrder);
			this.Controls.Add(this.lblOco);
			this.Controls.Add(this.lblBidVolume);
			this.Controls.Add(this.lblAskVolume);
			this.Controls.Add(this.lblBidPrice);
			this.Controls.Add(this.lblAskPrice);
			this.Controls.Add(this.btnChartTraderVisible);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.nudQuantity);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.cboAccount);
			this.Controls.Add(this.btnSelectStrategy);
			this.Controls.Add(this.cboStrategy);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.lblProfitLoss);
			this.Controls.Add(this.lblAverageEntry);
			this.Controls.Add(this.grpOrderEntryMode);
			this.Controls.Add(this.lblPosition);
			this.Controls.Add(this.chkDirectChartEntry);
			this.Controls.Add(this.btnReverse);
			this.Controls.Add(this.btnClose);
			this.Controls.Add(this.btnSellBid);
			this.Controls.Add(this.btnBuyBid);
			this.Controls.Add(this.btnSellAsk);
			this.Controls.Add(this.btnBuyAsk);
			this.Controls.Add(this.btnSellMarket);
			this.Controls.Add(this.btnBuyMarket);
			this.Name = "ChartTraderControl";
			this.Size = new System.Drawing.Size(302, 575);
			this.Load += new System.EventHandler(this.OnLoad);
			this.grpOrderEntryMode.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.nudQuantity)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		#region Properties

		/// <summary>
		/// Hidden from the property grid; reading it never returns null while EntryParameters has
		/// an account, because of the fallback.
		/// </summary>
		[Browsable(false)]
		public Account Account
		{
			get { return account != null ? account : EntryParameters.Account; }
			set
			{
				// The old account's handlers are removed before the swap so its updates no longer
				// reach this control.
				if (account != null)
				{
					account.AccountUpdate -= new AccountUpdateEventHandler(OnAccountUpdate);
					account.PositionUpdate -= new PositionUpdateEventHandler(OnPositionUpdate);
          account.OrderStatus -= new OrderStatusEventHandler(OnAccountOrderStatus);
				}
          
				// Both remembered orders belong to the old account, so they are dropped before
				// ResetDisplay looks up the new account's orders.
				lastSubmittedOrder = null;
				reverseOrder = null;
				account = value;
				// ResetDisplay runs after the field is set, so it already sees the new account
				// through the getter.
				ResetDisplay();
        
				if (account != null)
				{
					account.AccountUpdate += new AccountUpdateEventHandler(OnAccountUpdate);
					account.PositionUpdate += new PositionUpdateEventHandler(OnPositionUpdate);
					account.OrderStatus += new OrderStatusEventHandler(OnAccountOrderStatus);
				}

				// The quantity box is told the instrument and the account's connection options
				// whenever both are known.
				if (Instrument != null && Account != null)
					nudQuantity.SetInstrumentProvider(Instrument, Account.Connection.Options);

				// For currency instruments on the listed providers the ask/bid rows collapse: BUY
				// BID moves into the BUY ASK slot and BUY ASK and SELL BID are hidden, leaving a
				// buy at the bid and a sell at the ask; for every other case a collapsed layout is
				// restored.
				if (Instrument != null && Instrument.MasterInstrument.InstrumentType == InstrumentType.Currency && value != null)
				{
					if (value.Connection.Options.Provider == Provider.Gain || value.Connection.Options.Provider == Provider.Provider6 || value.Connection.Options.Provider == Provider.Provider10 || value.Connection.Options.Provider == Provider.Provider21)
					{
						btnBuyBid.Location = btnBuyAsk.Location;
						btnBuyAsk.Visible = false;
						btnSellBid.Visible = false;
					}
					else if (!this.btnSellBid.Visible)
					{
						// Restore puts BUY BID back at the BUY MARKET column and the SELL BID row,
						// the designer position, only when the layout is currently collapsed.
						btnBuyBid.Location = new Point(btnBuyMarket.Location.X, btnSellBid.Location.Y);
						btnBuyAsk.Visible = true;
						btnSellBid.Visible = true;
					}
				}
				else if (!this.btnSellBid.Visible)
				{
					btnBuyBid.Location = new Point(btnBuyMarket.Location.X, btnSellBid.Location.Y);
					btnBuyAsk.Visible = true;
					btnSellBid.Visible = true;
				}
			}
		}

        internal void CalculateProfitLoss()
		{
			// Without a chart there are no bars or display settings to use, so nothing is drawn.
			if (this.ChartControl == null)
				return;
				
			Bars bars = this.ChartControl.GetPrimarySeries();
			
			if (this.Account != null && EntryParameters.Account != null && this.Instrument != null && bars != null)
			{
				double pl = 0;
				// In the select-on-submission mode a strategy holding a non-zero quantity is
				// valued; otherwise the account position, which may be null.
				Position pos = this.ChartControl.AtmStrategySelectionMode == AtmStrategySelectionMode.SelectActiveAtmStrategyOnOrderSubmission && this.Strategy != null && strategy.Position.Quantity != 0 ? 
					strategy.Position : position;
				// With no position and realized profit/loss enabled, the account's realized figure
				// is shown in the currency remembered from the last account update.
				if (null == pos && this.ChartControl.ShowRealizedProfitLoss)
				{
					pl = EntryParameters.Account.GetAccountValue(AccountItem.RealizedProfitLoss, currency).Value;
					// An equal value returns early so the label is not redrawn on every tick.
					if (Math.Abs(pl - lastPriceOrPnL) > double.Epsilon)
						lastPriceOrPnL = pl;
					else if (Math.Abs(pl - lastPriceOrPnL) <= double.Epsilon)
						return;

					// Only a positive result is green; zero and losses are shown red.
					lblProfitLoss.ForeColor = pl > 0 ? Color.Lime : Color.Red;
					lblProfitLoss.Text = Gui.Globals.FormatCurrency(pl, currency);
				}
				else if (pos != null && bars.MarketData != null)
				{
					double price = 0;
					
					// Non-currency instruments use the last trade when Position.UseLastPrice4PL is
					// set; otherwise a long is valued at the bid and a short at the ask, and a
					// missing quote or a flat position leaves the label as it is.
					if (this.Instrument.MasterInstrument.InstrumentType != InstrumentType.Currency && Position.UseLastPrice4PL)
					{
						if (bars.MarketData.Last != null)
							price = bars.MarketData.Last.Price;
						else
							return;
					}
					else if (pos.MarketPosition == MarketPosition.Long && bars.MarketData.Bid != null)
						price = bars.MarketData.Bid.Price;
					else if (pos.MarketPosition == MarketPosition.Short && bars.MarketData.Ask != null)
						price = bars.MarketData.Ask.Price;
					else
						return;
				  
					// Example: if the bid stays at 1421.25 across two refreshes, the second
					// returns here without recalculating.
					if (Math.Abs(price - lastPriceOrPnL) > double.Epsilon)
						lastPriceOrPnL = price;
					else if (Math.Abs(price - lastPriceOrPnL) <= double.Epsilon)
						return;
						
					// The result is in the chart's performance unit, which also picks the
					// formatting below.
					pl = pos.GetProfitLoss(price, this.ChartControl.PerformanceUnit);

					lblProfitLoss.ForeColor = pl > 0 ? Color.Lime : Color.Red;
					// Points use the instrument's price format, Percent uses the "P" format of the
					// current culture, and Currency uses the instrument's own currency rather than
					// the remembered account currency.
					if (this.ChartControl.PerformanceUnit == PerformanceUnit.Points)
					  lblProfitLoss.Text = Instrument.MasterInstrument.FormatPrice(pl);
					else if (this.ChartControl.PerformanceUnit == PerformanceUnit.Percent)
						lblProfitLoss.Text = pl.ToString("P", Cbi.Globals.CurrentCulture);
					else
						lblProfitLoss.Text = Gui.Globals.FormatCurrency(pl, pos.Instrument.MasterInstrument.Currency);
				}
			}
		}

		internal ChartControl ChartControl                          
		{
			get { return chartEntryParameters.chartControl; }
			set { chartEntryParameters.chartControl = value; }
		}

		/// <summary>
		/// Closes the account position when there is one; with no position it cancels that
		/// account's orders in this instrument instead.
		/// </summary>
		private void ClosePosition()
		{
			if (EntryParameters.Account == null)
				return;

      LogEventArgs.ProcessEventArgs(new LogEventArgs("Chart trader close position", LogLevel.Information, LogCategory.Default));

			if (position != null)
          position.Close();
      else
          EntryParameters.Account.CancelAllOrders(Instrument);
		}

		internal static void Copy(ChartTraderControl from, ChartTraderControl to)
		{
		}

		/// <summary>
		/// Returns an order for the caller to submit or attach to a strategy, holding a stop
		/// locally inside a SimulatedStop when the conditions below apply.
		/// </summary>
		private Order CreateOrderAndStrategy(Account account, Instrument instrument, OrderAction action, OrderType orderType,
			TimeInForce tif, int quantity, double limitPrice, double stopPrice, string oco, string name)
		{
			// && binds tighter than ||: the licensed part applies to a Stop with simulated orders
			// on, or a StopLimit with simulated orders on or with its limit on the triggering side
			// of the stop; the second part, needing no license, covers stop types on ECbot for
			// live accounts whose connection lacks ECbot stops. Example: buy StopLimit, stop
			// 100.00, limit 99.75 takes the simulated path even with simulated orders off.
			if (Array.IndexOf(Cbi.License.LicensedFeatures, LicensedFeature.AdvancedStrategyManagement) >= 0 &&
				((orderType == OrderType.Stop && EntryParameters.SimulatedOrder) ||
				(orderType == OrderType.StopLimit && (EntryParameters.SimulatedOrder || (action == OrderAction.Buy && limitPrice < stopPrice) ||
				(action == OrderAction.Sell && limitPrice > stopPrice)))) || 
				(EntryParameters.Account.Mode != Mode.Simulation && EntryParameters.Account.Connection.ECbotSupportsStops == false &&
				Instrument.Exchange == Exchange.ECbot && (orderType == OrderType.Stop || orderType == OrderType.StopLimit)))
			{
				// The held order is a Market order for a Stop and a Limit order keeping the limit
				// price for a StopLimit; the stop price becomes the trigger.
				SimulatedStop simStop = new SimulatedStop();
				simStop.Orders.Add(account.CreateOrder(
					instrument,
					action,
					orderType == OrderType.Stop ? OrderType.Market : OrderType.Limit,
					tif,
					quantity,
					orderType == OrderType.Stop ? 0 : limitPrice,
					stopPrice,
					0, 0.0, OrderState.Initialized, null, oco, null, null, false, name, null, true, OrderEntry.Manual));
						
				simStop.Account = account;
				simStop.Instrument = instrument;
				simStop.TriggerPrice = stopPrice;
				// The volume trigger is 0 for ECbot instruments on a live connection without ECbot
				// stops; every other case uses the chart's SimulatedOrderVolumeTrigger.
				simStop.VolumeTrigger = (EntryParameters.Account.Mode != Mode.Simulation && !EntryParameters.Account.Connection.ECbotSupportsStops) ?
					(Instrument.Exchange == Exchange.ECbot ? 0 : this.ChartControl.SimulatedOrderVolumeTrigger) : this.ChartControl.SimulatedOrderVolumeTrigger;

				// Running is set only after account, instrument and trigger are filled in, and the
				// held order is returned for the caller.
				simStop.Running = true;
				return simStop.Orders[0];
			}
			else
     			return account.CreateOrder(instrument, action, orderType, tif, quantity, limitPrice, stopPrice, oco, name, OrderEntry.Manual);
		}

		internal EntryParameters EntryParameters
		{
			get { return chartEntryParameters.ctrEntryParameters; }
		}
		
		/// <summary>
		/// Returns true when the key matched an order-entry hot key, even if the action then did
		/// nothing, and false otherwise so the caller can use the key; fixed keys are checked
		/// first, then custom orders, and the first match wins.
		/// </summary>
		internal bool HotKey(Keys keys)
		{
			if (!HotKeyManager.UseOrderEntryHotKeys)
				return false;
				
			if (HotKeyManager.OrderEntryHotKeys.BreakevenAtmStrategy == (int)keys)
			{
				Trace.WriteLine("Gui.ChartTrader.HotKey.BreakevenAtmStrategy");
			
				// The Strategy getter returns the strategy field, so the check and the call use
				// the same object.
				if (this.Strategy != null)
				{
          LogEventArgs.ProcessEventArgs(new LogEventArgs("Hot Key Breakeven ATM Strategy Chart Trader", LogLevel.Information, LogCategory.Order));
					strategy.Breakeven();
				}
        else
        {
          LogEventArgs.ProcessEventArgs(new LogEventArgs("Hot Key Breakeven ATM Strategy Chart Trader - ATM Strategy is not selected", LogLevel.Information, LogCategory.Order));
        }

				return true;
			}
			else if (HotKeyManager.OrderEntryHotKeys.BreakevenPosition == (int)keys)
			{
				Trace.WriteLine("Gui.ChartTrader.HotKey.BreakevenPosition");
				
        if (position != null)
        {
          LogEventArgs.ProcessEventArgs(new LogEventArgs("Hot Key Breakeven Position Chart Trader", LogLevel.Information, LogCategory.Order));
					position.Breakeven();
				}
        else
        {
          LogEventArgs.ProcessEventArgs(new LogEventArgs("Hot Key Breakeven Position Chart Trader - Position does not exist", LogLevel.Information, LogCategory.Order));
        }

				return true;
			}
			else if (HotKeyManager.OrderEntryHotKeys.BuyAsk == (int)keys)
			{
				Trace.WriteLine("Gui.ChartTrader.HotKey.BuyAsk");
				// Bid and ask hot keys go through the offset overload with zero offsets, so the
				// limit price is the current quote of the market data stream.
				SubmitOrder (OrderAction.Buy, 0, false, MarketDataType.Ask, 0, OrderType.Limit);
				return true;
			}
			else if (HotKeyManager.OrderEntryHotKeys.BuyBid == (int)keys)
			{
				Trace.WriteLine("Gui.ChartTrader.HotKey.BuyBid");
				SubmitOrder (OrderAction.Buy, 0, false, MarketDataType.Bid, 0, OrderType.Limit);
				return true;
			}
			else if (HotKeyManager.OrderEntryHotKeys.BuyMarket == (int)keys)
			{
				Trace.WriteLine("Gui.ChartTrader.HotKey.BuyMarket");
				// For Market orders the offset overload ignores the price side and goes straight
				// to a market submission.
				SubmitOrder (OrderAction.Buy, 0, false, MarketDataType.Ask, 0, OrderType.Market);
				return true;
			}
			else if (HotKeyManager.OrderEntryHotKeys.CancelLastOrder == (int)keys)
			{
				Trace.WriteLine("Gui.ChartTrader.HotKey.CancelLastOrder");
        LogEventArgs.ProcessEventArgs(new LogEventArgs("Hot Key Cancel Last Order Chart Trader", LogLevel.Information, LogCategory.Order));

				// Nothing is cancelled when no order is remembered, but the key is still consumed.
				if (lastSubmittedOrder != null)
					lastSubmittedOrder.Cancel();

				return true;
			}
			else if (HotKeyManager.OrderEntryHotKeys.CloseAtmStrategy == (int)keys)
			{
				Trace.WriteLine("Gui.ChartTrader.HotKey.CloseAtmStrategy");
				
				if (strategy != null)
				{
          LogEventArgs.ProcessEventArgs(new LogEventArgs("Hot Key Close ATM Strategy Chart Trader", LogLevel.Information, LogCategory.Default));
					strategy.CloseStrategy();
				}
				else
					MessageBox.Show(this, "Please select a strategy to close.", "Warning");

				return true;
			}
			else if (HotKeyManager.OrderEntryHotKeys.ClosePosition == (int)keys)
			{
				Trace.WriteLine("Gui.ChartTrader.HotKey.ClosePosition");

				// In the select-on-submission mode with a strategy set the strategy is closed
				// instead of the account position.
				if (this.ChartControl.AtmStrategySelectionMode == AtmStrategySelectionMode.SelectActiveAtmStrategyOnOrderSubmission && strategy != null)
				{
					if (strategy != null)
            strategy.CloseStrategy();
				}
				else
				{
          LogEventArgs.ProcessEventArgs(new LogEventArgs("Hot Key Close Position Chart Trader", LogLevel.Information, LogCategory.Default));
					ClosePosition();
				}

				return true;
			}
			else if (HotKeyManager.OrderEntryHotKeys.DecreaseLastOrderPrice == (int)keys)
			{
				Trace.WriteLine("Gui.ChartTrader.HotKey.DecreaseLastOrderPrice");
        LogEventArgs.ProcessEventArgs(new LogEventArgs("Hot Key Decrease Order Price Chart Trader", LogLevel.Information, LogCategory.Order));

				// The three price-modify keys make the same ladder call and differ only in the
				// mode argument passed.
				if (lastSubmittedOrder != null)
					VeltaLia.Gui.SuperDom.PriceLadder.ModifyOrderPrice(marketData, 1, lastSubmittedOrder);

				return true;
			}
			else if (HotKeyManager.OrderEntryHotKeys.IncreaseLastOrderPrice == (int)keys)
			{
				Trace.WriteLine("Gui.ChartTrader.HotKey.IncreaseLastOrderPrice");
        LogEventArgs.ProcessEventArgs(new LogEventArgs("Hot Key Increase Order Price Chart Trader", LogLevel.Information, LogCategory.Order));

				if (lastSubmittedOrder != null)
					VeltaLia.Gui.SuperDom.PriceLadder.ModifyOrderPrice(marketData, 0, lastSubmittedOrder);

				return true;
			}
			else if (HotKeyManager.OrderEntryHotKeys.ModifyLastOrderToFill == (int)keys)
			{
				Trace.WriteLine("Gui.ChartTrader.HotKey.ModifyLastOrderToFill");
        LogEventArgs.ProcessEventArgs(new LogEventArgs("Hot Key Modify Last Order To Fill Chart Trader", LogLevel.Information, LogCategory.Order));

				if (lastSubmittedOrder != null)
					VeltaLia.Gui.SuperDom.PriceLadder.ModifyOrderPrice(marketData, 2, lastSubmittedOrder);

				return true;
			}
			else if (HotKeyManager.OrderEntryHotKeys.Reverse == (int)keys)
			{
				Trace.WriteLine("Gui.ChartTrader.HotKey.Reverse");
        LogEventArgs.ProcessEventArgs(new LogEventArgs("Hot Key Reverse Chart Trader", LogLevel.Information, LogCategory.Default));

				Reverse();
				return true;
			}
			else if (HotKeyManager.OrderEntryHotKeys.SellAsk == (int)keys)
			{
				Trace.WriteLine("Gui.ChartTrader.HotKey.SellAsk");
				SubmitOrder (OrderAction.Sell, 0, false, MarketDataType.Ask, 0, OrderType.Limit);
				return true;
			}
			else if (HotKeyManager.OrderEntryHotKeys.SellBid == (int)keys)
			{
				Trace.WriteLine("Gui.ChartTrader.HotKey.SellBid");
				SubmitOrder (OrderAction.Sell, 0, false, MarketDataType.Bid, 0, OrderType.Limit);
				return true;
			}
			else if (HotKeyManager.OrderEntryHotKeys.SellMarket == (int)keys)
			{
				Trace.WriteLine("Gui.ChartTrader.HotKey.SellMarket");
				SubmitOrder (OrderAction.Sell, 0, false, MarketDataType.Ask, 0, OrderType.Market);
				return true;
			}
			else
			{
				// Custom orders carry their own action, limit offset, offset direction, price
				// side, tick offset and order type, passed unchanged to the offset overload.
				foreach (VeltaLia.Data.CustomOrder co in VeltaLia.Data.HotKeyManager.OrderEntryHotKeys.CustomOrders)
					if (co.HotKey == (int)keys)
					{
						Trace.WriteLine("Gui.ChartTrader.HotKey.CustomOrder: " + co.ToString());
						SubmitOrder (co.Action, co.LimitOffset, co.Plus, co.Price, co.Ticks, co.OrderType);
						return true;
					}
				
				return false;
			}
		}
		
		public Instrument Instrument
		{
			get { return EntryParameters.Instrument; }
			set
			{
				// The default quantity (100 for stocks, 1 otherwise) is applied only when no
				// instrument was set before, so later instrument changes keep the user's quantity.
				if (EntryParameters.Instrument == null)
					if (value != null)
						nudQuantity.Value = value.MasterInstrument.InstrumentType == InstrumentType.Stock ? 100 : 1;

				// The instrument is stored in EntryParameters and everything tied to the previous
				// one is dropped: strategy, remembered orders and the profit/loss cache.
				EntryParameters.Instrument = value;
				this.Strategy = null;
				lastPriceOrPnL = double.MinValue;
				lastSubmittedOrder = null;
				reverseOrder = null;

				// The old stream's handler is removed before the stream is replaced.
				if (marketData != null)
				{
					marketData.MarketDataItem -= new MarketDataItemEventHandler(OnMarketData);
					marketData = null;
				}

				// The getter reads back the stored value, so a null instrument stops here after
				// the cleanup.
				if (Instrument == null)
					return;

				// Same button layout rule as in the Account setter, applied here because the
				// instrument type changed.
				if (Instrument.MasterInstrument.InstrumentType == InstrumentType.Currency && this.Account != null)
				{
					if (this.Account.Connection.Options.Provider == Provider.Gain || this.Account.Connection.Options.Provider == Provider.Provider6 || this.Account.Connection.Options.Provider == Provider.Provider10 || this.Account.Connection.Options.Provider == Provider.Provider21)
					{
						btnBuyBid.Location = btnBuyAsk.Location;
						btnBuyAsk.Visible = false;
						btnSellBid.Visible = false;
					}
					else if (!this.btnSellBid.Visible)
					{
						btnBuyBid.Location = new Point(btnBuyMarket.Location.X, btnSellBid.Location.Y);
						btnBuyAsk.Visible = true;
						btnSellBid.Visible = true;
					}
				}
				else if (!this.btnSellBid.Visible)
				{
					btnBuyBid.Location = new Point(btnBuyMarket.Location.X, btnSellBid.Location.Y);
					btnBuyAsk.Visible = true;
					btnSellBid.Visible = true;
				}
        
        // Quote labels are blanked so figures from the previous instrument do not remain.
        lblAskPrice.Text = String.Empty;
        lblAskVolume.Text = String.Empty;
        lblBidPrice.Text = String.Empty;
        lblBidVolume.Text = String.Empty;
        
				// Takes the first connection, in list order, that offers market data for this
				// instrument type and whose price feed is connected or has lost its connection;
				// the list is locked while it is searched.
				Connection connection = null;
				lock (Cbi.Globals.Connections)
					foreach (Connection c in Cbi.Globals.Connections)
						if (Array.IndexOf(c.Features, Feature.MarketData) >= 0 && Array.IndexOf(c.InstrumentTypes, value.MasterInstrument.InstrumentType) >= 0
							&& (c.PriceStatus == ConnectionStatus.Connected || c.PriceStatus == ConnectionStatus.ConnectionLost))
						{
							connection = c;
							break;
						}
					
				// With no such connection marketData stays null, and OnRealTimeDataUpdate and the
				// hot-key prices then do nothing.
				if (connection != null)
				{
					marketData = connection.MarketDataStreams[value];
					marketData.MarketDataItem += new MarketDataItemEventHandler(OnMarketData);
				}
				
				if (Instrument != null && Account != null)
					nudQuantity.SetInstrumentProvider(Instrument, Account.Connection.Options);
			}
		}

        private void OnAccountOrderStatus(object sender, OrderStatusEventArgs e)
		{
			// A terminated order clears whichever remembered reference holds the same token.
			if (e.Order.TerminatedState)
			{
				if (lastSubmittedOrder != null && lastSubmittedOrder.Token == e.Order.Token)
				{
					lastSubmittedOrder = null;
					return;
				}
				else if (reverseOrder != null && reverseOrder.Token == e.Order.Token)
				{
					reverseOrder = null;
					return;
				}
			}
			else if (e.OrderState == OrderState.PendingSubmit && SuperDom.SuperDom.QualifiesAsLastSubmitted(e.Order))
					if (this.Account.Orders[this.Account.Orders.Count - 1].Token == e.Order.Token)
						 lastSubmittedOrder = e.Order;
		}

		private void OnAccountReset(object sender, EventArgs e)
		{
			// Account events are matched by name, so only a reset of this control's account clears
			// its display.
			if (this.Account != null && ((Account)sender).Name == this.Account.Name)
			{
        lastSubmittedOrder = null;
				ResetDisplay();
			}
		}

		private void OnAccountUpdate(object sender, AccountUpdateEventArgs e)
		{
			// Only realized profit/loss updates matter; the currency is stored first so
			// CalculateProfitLoss formats in it.
			if (e.ItemType == AccountItem.RealizedProfitLoss)
			{
				currency = e.Currency;
				CalculateProfitLoss();
			}
		}

		private void OnAddTarget(object sender, EventArgs e)
		{
			if (this.Strategy != null)
				this.Strategy.AddTarget();
		}

		private void OnBuyAsk_MouseDown(object sender, MouseEventArgs e)
		{
			// Focus moves to the position label so the button keeps no focus; the chart trader's
			// cursor and selection are reset before the order.
			lblPosition.Focus();
			this.ChartControl.chartTrader.ResetCursor();
			this.ChartControl.chartTrader.ResetSelected();
			Bars bars = this.ChartControl.GetPrimarySeries();

			// Only a left click sends the order, and only when the chart's primary series has a
			// current ask, which becomes the limit price.
			if (e.Button == MouseButtons.Left && bars != null && bars.MarketData != null && bars.MarketData.Ask != null)
				SubmitOrder(OrderAction.Buy, bars.MarketData.Ask.Price, 0, OrderType.Limit, false);
		}

		private void OnBuyBid_MouseDown(object sender, MouseEventArgs e)
		{
			lblPosition.Focus();
			this.ChartControl.chartTrader.ResetCursor();
			this.ChartControl.chartTrader.ResetSelected();
			Bars bars = this.ChartControl.GetPrimarySeries();

			if (e.Button == MouseButtons.Left && bars != null && bars.MarketData != null && bars.MarketData.Bid != null)
				SubmitOrder(OrderAction.Buy, bars.MarketData.Bid.Price, 0, OrderType.Limit, false);
		}

		private void OnBuyMarket_MouseDown(object sender, MouseEventArgs e)
		{
			lblPosition.Focus();
			this.ChartControl.chartTrader.ResetCursor();
			this.ChartControl.chartTrader.ResetSelected();

			// Market orders need no quote here; SubmitOrder still refuses when the bars or their
			// market data are missing.
			if (e.Button == MouseButtons.Left)
				SubmitOrder(OrderAction.Buy, 0, 0, OrderType.Market, false);
		}

		private void OnCancelAllOrders(object sender, EventArgs e)
		{
			// Cancels orders on every account of every connection, not only this control's; the
			// connection list and each account list are locked while walked.
			lock (Cbi.Globals.Connections)
				foreach (Connection connection in Cbi.Globals.Connections)
					lock (connection.Accounts)
						foreach (Account a in connection.Accounts)
							a.CancelAllOrders(null);
		}

		private void OnChartTraderVisibleClick(object sender, EventArgs e)
		{
			this.ChartControl.ChartTraderVisible = !this.ChartControl.ChartTraderVisible;
		}

		private void OnCloseAtTime(object sender, EventArgs e)
		{
			// Checking sets the position's close time to the default unless Position.FlattenAll is
			// set; unchecking sets it to DateTime.MinValue.
			mnuCloseAtTime.Checked = !mnuCloseAtTime.Checked;
			if (mnuCloseAtTime.Checked && position != null && !Position.FlattenAll)
				position.TimeToClose = Position.DefaultTimeToClose;

			else if (!mnuCloseAtTime.Checked && position != null)
				position.TimeToClose = new DateTime(1, 1, 1, 0, 0, 0);
		}

		private void OnCloseMouseDown(object sender, MouseEventArgs e)
		{
			lblPosition.Focus();

			// Left click outside the select-on-submission mode closes the position; in that mode
			// it closes the strategy when one is set and the position otherwise. Middle click only
			// closes a strategy or warns; other buttons do nothing.
			if (e.Button == MouseButtons.Left && this.ChartControl.AtmStrategySelectionMode != AtmStrategySelectionMode.SelectActiveAtmStrategyOnOrderSubmission)
				ClosePosition();
			else if (e.Button == MouseButtons.Left && this.Strategy != null)
				strategy.CloseStrategy();
			else if (e.Button == MouseButtons.Left && this.Strategy == null)
				ClosePosition();
			else if (e.Button == MouseButtons.Middle && this.Strategy != null)
				strategy.CloseStrategy();
			else if (e.Button == MouseButtons.Middle && this.Strategy == null)
				MessageBox.Show(this, "Please select a strategy to close.", "Warning");
		}

		private void OnContextMenuPopup(object sender, EventArgs e)
		{
			this.ChartControl.chartTrader.ResetCursor();
			this.ChartControl.chartTrader.ResetSelected();

			// The check marks mirror EntryParameters each time the menu opens.
			mnuOcoEntry.Checked = EntryParameters.Oco;
            mnuSimulatedOrder.Checked = EntryParameters.SimulatedOrder;

			// Close-at-time, OCO and simulated-order items are usable only with the advanced
			// strategy management license.
			if (Array.IndexOf(Cbi.License.LicensedFeatures, LicensedFeature.AdvancedStrategyManagement) >= 0 )
			{
				mnuCloseAtTime.Enabled = mnuOcoEntry.Enabled = true;
				mnuSimulatedOrder.Enabled = true;
			}
			else
			{
				mnuCloseAtTime.Enabled = mnuOcoEntry.Enabled = false;
				mnuSimulatedOrder.Enabled = false;
			}

			// The target items and their separator show only while a strategy is set.
			mnuAddTarget.Visible = mnuRemoveTarget.Visible = sepAddRemoveTarget.Visible =
				this.Strategy != null;
		}

		private void OnDirectChartEntryChanged(object sender, EventArgs e)
		{
			this.ChartControl.DirectChartEntry = this.chkDirectChartEntry.Checked;
			// The chart's pointer menu item is disabled while direct entry is on.
			this.ChartControl.mnuPointer.Enabled = !this.chkDirectChartEntry.Checked;

			if (this.chkDirectChartEntry.Checked)
			{
				// The current cursor is read before switching to the crosshair so it can be
				// restored later.
				ChartCursor cc = this.ChartControl.ChartCursor;
				this.ChartControl.ChartCursor = ChartCursor.CrossHair;
				this.oldChartCursor = cc;
			}
			else
				this.ChartControl.ChartCursor = this.oldChartCursor;
		}

		private void OnEnterOrder(object sender, EventArgs e)
		{
			((Button)sender).BackColor = this.ChartControl.HighlightColor;
		}

		private void OnEntryParametersClick(object sender, EventArgs e)
		{
			this.ChartControl.chartTrader.ResetCursor();
			this.ChartControl.chartTrader.ResetSelected();

			// The dialog's boxes start from this control's selections.
			this.EntryParameters.cboAccount.SelectedItem = this.cboAccount.SelectedItem;
			this.EntryParameters.cboExitStrategy.SelectedItem = this.cboStrategy.SelectedItem;
			// The ok flag is reset before showing, so closing the dialog any other way leaves this
			// control's boxes unchanged.
			chartEntryParameters.ok = false;
			chartEntryParameters.TopMost = this.ChartControl.AlwaysOnTop;
			chartEntryParameters.ShowDialog();

			if (!chartEntryParameters.ok)
				return;

			this.cboAccount.SelectedItem = this.EntryParameters.cboAccount.SelectedItem;
			this.cboStrategy.SelectedItem = this.EntryParameters.cboExitStrategy.SelectedItem;
		}

		///////////////////////////////////////////////
		#region EntryParameters Synchronization
		private void OnEntryParametersAccountsChanged(object sender, EventArgs e)
		{
			// The box is rebuilt from EntryParameters' list; in global simulation mode only
			// simulation accounts pass, and non-Account items always pass.
			this.cboAccount.Items.Clear();

			foreach (object o in this.EntryParameters.cboAccount.Items)
				if (!Gui.Globals.GlobalSimulationMode ||
						!(o is Account) || (o as Account).Mode == Mode.Simulation)
					this.cboAccount.Items.Add(o);

			this.cboAccount.SelectedItem = this.EntryParameters.cboAccount.SelectedItem;

			// If EntryParameters' selection was filtered out or missing, the first Account item is
			// selected.
			if (this.cboAccount.SelectedItem == null)
				foreach (object o in this.cboAccount.Items)
					if (o is Account)
					{
						this.cboAccount.SelectedItem = o;
						break;
					}

			// A reconnected account takes the place of its earlier object in Cbi.Globals.Accounts:
			// the chart trader follows the live one. One made before the accounts came follows
			// none yet: it takes the account selected in its box.
			Account live = account != null ? account : this.cboAccount.SelectedItem as Account;
			if (live != null && Cbi.Globals.Accounts.FindByName(live.Name) != account)
				Account = Cbi.Globals.Accounts.FindByName(live.Name);
        
      // The box is locked in global simulation mode.
      this.cboAccount.Enabled = !Gui.Globals.GlobalSimulationMode;
		}

		private void OnEntryParametersQuantityChanged(object sender, EventArgs e)
		{
			// The inequality check stops a loop: setting nudQuantity raises OnQuantityChanged,
			// which writes back only when the values differ.
			if (nudQuantity.Value != EntryParameters.nudOrderQuantity.Value)
				nudQuantity.Value = EntryParameters.nudOrderQuantity.Value;
		}

		private void OnEntryParametersStrategiesChanged(object sender, EventArgs e)
		{
			string cur = (string)this.cboStrategy.SelectedItem;
			this.cboStrategy.Items.Clear();

			// The strategy names are copied in order and EntryParameters' selection is mirrored.
			foreach (string s in this.EntryParameters.cboExitStrategy.Items)
				this.cboStrategy.Items.Add(s);

			this.cboStrategy.SelectedItem = this.EntryParameters.cboExitStrategy.SelectedItem;
		}
		#endregion
		///////////////////////////////////////////////

		private void OnFlattenEverything(object sender, EventArgs e)
		{
			SuperDom.SuperDom.FlattenEverything();
		}

		private void OnLeaveBuy(object sender, EventArgs e)
		{
			((Button)sender).BackColor = this.ChartControl.BuyColor;
		}

		private void OnLeaveSell(object sender, EventArgs e)
		{
			((Button)sender).BackColor = this.ChartControl.SellColor;
		}

		private void OnLicenseChanged(object sender, EventArgs e)
		{
			// Losing the advanced strategy management license disables the strategy box.
			if (Array.IndexOf(Cbi.License.LicensedFeatures, LicensedFeature.AdvancedStrategyManagement) < 0)
				cboStrategy.Enabled = false;
		}

        private void OnLoad(object sender, EventArgs e)
		{
			// The type lock guards the static flag, so exactly one control logs even if several
			// load together.
			lock (typeof(ChartTraderControl))
				if (!logged)
				{
					Cbi.License.Log("ChartTrader");
					logged = true;
				}
    
			// Subscribed on load and removed in Dispose.
			Connection.RealTimeDataUpdated += new EventHandler(OnRealTimeDataUpdate);
		}

		private void OnMarketData(object sender, MarketDataEventArgs e)
		{
		}

		private void OnMouseLeave(object sender, System.EventArgs e)
		{
			((Button)sender).BackColor = this.ChartControl.ActionColor;
		}

		private void OnOcoOrder(object sender, EventArgs e)
		{
			// The flag and its badge change together; the label shows the flag's new value.
			lblOco.Visible = EntryParameters.Oco = !EntryParameters.Oco;
		}

		private void OnOrderEntryModeChanged(object sender, EventArgs e)
		{
			// CheckedChanged fires for the button losing the check too; that call is ignored so
			// the mode is set once per change.
			if (!((RadioButton)sender).Checked)
				return;

			if (sender == rdbDynamic)
				this.ChartControl.OrderEntryMode = ChartControl.OrderEntryModeType.Dynamic;
			else if (sender == rdbAlwaysBuy)
				this.ChartControl.OrderEntryMode = ChartControl.OrderEntryModeType.Buy;
			else if (sender == rdbAlwaysSell)
				this.ChartControl.OrderEntryMode = ChartControl.OrderEntryModeType.Sell;
		}

		private void OnPositionUpdate(object sender, PositionUpdateEventArgs e)
		{
			// Only updates for this instrument count, from the control's account or from any
			// account when Account is null.
			if (Instrument != null && e.Position.Instrument.IsEqual(Instrument) && !(Account != null && Account.Id != e.Account.Id))
				if (e.Operation == Operation.Remove)
				{
					// A removed position shows flat, and realized profit/loss is refreshed when
					// the chart shows it.
					UpdatePosition(null, false);
					lblProfitLoss.Text = "PnL";
					lblProfitLoss.ForeColor = Color.White;
					lblProfitLoss.BackColor = Color.Black;

					if (this.ChartControl.ShowRealizedProfitLoss)
						Account.UpdateProfitLoss();
				}
				else
				{
					// A new or changed position is shown and valued at once.
					UpdatePosition(e.Position, false);
					lblProfitLoss.BackColor = Color.Black;
					lblProfitLoss.ForeColor = Color.White;
					CalculateProfitLoss();
				}
			}

		private void OnProfitLossClick(object sender, EventArgs e)
		{
			// Clicking cycles Currency, Percent, Points, then back to Currency.
			if (this.ChartControl.PerformanceUnit == PerformanceUnit.Currency)
				this.ChartControl.PerformanceUnit = PerformanceUnit.Percent;
			else if (this.ChartControl.PerformanceUnit == PerformanceUnit.Percent)
				this.ChartControl.PerformanceUnit = PerformanceUnit.Points;
			else if (this.ChartControl.PerformanceUnit == PerformanceUnit.Points)
				this.ChartControl.PerformanceUnit = PerformanceUnit.Currency;
    
		  // Clearing the cache makes the next refresh that passes the throttle redraw in the new
		  // unit even if the price is unchanged.
		  lastPriceOrPnL = double.MinValue;
      OnRealTimeDataUpdate(this, new EventArgs());
      this.ChartControl.Arrange();
		}

		private void OnProperties(object sender, EventArgs e)
		{
			this.ChartControl.chartTrader.ResetCursor();
			this.ChartControl.chartTrader.ResetSelected();
      
			// The static flag is set before the dialog is built.
			ChartProperties.chartTraderPropertiesLoaded = true;
			ChartProperties chartProperties = new ChartProperties();
			chartProperties.ChartControl = this.ChartControl;

			chartProperties.Text = "Chart Trader Properties";
      chartProperties.TopMost = this.ChartControl.AlwaysOnTop;
      chartProperties.ShowDialog();
			// Arrange runs after the modal dialog closes, so changed properties take effect.
			this.ChartControl.Arrange();
		}

		///////////////////////////////////////////////
		#region Own Methods
		private void OnQuantityChanged(object sender, EventArgs e)
		{
			// Changes are pushed to EntryParameters only when different, the counterpart of
			// OnEntryParametersQuantityChanged.
			this.ChartControl.chartTrader.ResetCursor();
			this.ChartControl.chartTrader.ResetSelected();
			if (EntryParameters.nudOrderQuantity.Value != nudQuantity.Value)
				EntryParameters.nudOrderQuantity.Value = nudQuantity.Value;
		}

		private void OnRealTimeDataUpdate(object sender, EventArgs e)
		{
			// The event is global, so the hidden state and a missing stream are filtered here.
			if (!this.Visible || marketData == null)
				return;

			// Throttle: with RefreshSeconds 1, an update at t=0.2s draws and sets the next allowed
			// time to 1.2s, so an update at 0.7s returns here.
			DateTime now = DateTime.Now;
			if (now < uiUpdateNext)
				return;
			uiUpdateNext = now.AddSeconds(this.ChartControl.RefreshSeconds);
			
			// Each label is rewritten only when its value differs from the last one drawn.
			if (marketData.Ask != null)
			{
				if (marketData.Ask.Price != oldAskPrice)
				{
					lblAskPrice.Text = "A: " + this.Instrument.MasterInstrument.FormatPrice(marketData.Ask.Price);
					oldAskPrice = marketData.Ask.Price;
				}
				
				if (marketData.Ask.Volume != oldAskVolume)
				{
					lblAskVolume.Text = Gui.Globals.FormatQuantity(marketData.Ask.Volume,true);
					oldAskVolume = marketData.Ask.Volume;
				}
			}
			
			if (marketData.Bid != null)
			{
				if (marketData.Bid.Price != oldBidPrice)
				{
					lblBidPrice.Text = "B: " + this.Instrument.MasterInstrument.FormatPrice(marketData.Bid.Price);
					oldBidPrice = marketData.Bid.Price;
				}
				
				if (marketData.Bid.Volume != oldBidVolume)
				{
					lblBidVolume.Text = Gui.Globals.FormatQuantity(marketData.Bid.Volume,true);
					oldBidVolume = marketData.Bid.Volume;
				}
			}
			
				// Profit/loss is recomputed on every refresh that passes the throttle, even when
				// no quote label changed.
				CalculateProfitLoss();
		}

		private void OnRemoveTarget(object sender, EventArgs e)
		{
			if (this.Strategy != null)
				this.Strategy.RemoveTarget();
		}

		private void OnReverse_MouseDown(object sender, MouseEventArgs e)
		{
			lblPosition.Focus();

			this.ChartControl.chartTrader.ResetCursor();
			this.ChartControl.chartTrader.ResetSelected();
			// The chart trader's cursor and selection are reset for any button, but only a left
			// click reverses.
			if (e.Button != MouseButtons.Left)
				return;

			Reverse();
		}

		private void OnSelectedStrategyChanged(object sender, EventArgs e)
		{
			this.ChartControl.chartTrader.ResetCursor();
			this.ChartControl.chartTrader.ResetSelected();
			// SelectionChangeCommitted fires only for user picks; a changed choice is written to
			// EntryParameters and the chart trader display is reset.
			if (this.EntryParameters.cboExitStrategy.SelectedItem != this.cboStrategy.SelectedItem)
			{
				this.EntryParameters.cboExitStrategy.SelectedItem = this.cboStrategy.SelectedItem;
				this.ChartControl.chartTrader.ResetDisplay();
			}
		}

		private void OnSellAsk_MouseDown(object sender, MouseEventArgs e)
		{
			lblPosition.Focus();
			this.ChartControl.chartTrader.ResetCursor();
			this.ChartControl.chartTrader.ResetSelected();
			Bars bars = this.ChartControl.GetPrimarySeries();

			if (e.Button == MouseButtons.Left && bars != null && bars.MarketData != null && bars.MarketData.Ask != null)
				SubmitOrder(OrderAction.Sell, bars.MarketData.Ask.Price, 0, OrderType.Limit, false);
		}

		private void OnSellBid_MouseDown(object sender, MouseEventArgs e)
		{
			lblPosition.Focus();
			this.ChartControl.chartTrader.ResetCursor();
			this.ChartControl.chartTrader.ResetSelected();
			Bars bars = this.ChartControl.GetPrimarySeries();

			if (e.Button == MouseButtons.Left && bars != null && bars.MarketData != null && bars.MarketData.Bid != null)
				SubmitOrder(OrderAction.Sell, bars.MarketData.Bid.Price, 0, OrderType.Limit, false);
		}

		private void OnSellMarket_MouseDown(object sender, MouseEventArgs e)
		{
			lblPosition.Focus();
			this.ChartControl.chartTrader.ResetCursor();
			this.ChartControl.chartTrader.ResetSelected();

			if (e.Button == MouseButtons.Left)
				SubmitOrder(OrderAction.Sell, 0, 0, OrderType.Market, false);
		}

        private void OnSimulatedOrder(object sender, EventArgs e)
		{
			// The flag and its badge change together, as for OCO.
			lblSimOrder.Visible = EntryParameters.SimulatedOrder = !EntryParameters.SimulatedOrder;
		}

		private void OnStrategyStatus(object sender, StatusChangedEventArgs e)
		{
			// A stopped strategy is dropped so it is no longer shown or sent orders; an ATM strategy
			// started on this account and instrument (recovered at a Connect after the account
			// came) is taken up by a reset.
			if (e.StatusChange == StatusChange.Stopped && this.Strategy != null && this.Strategy.Equals(e.Strategy))
				this.Strategy = null;
			else if (e.StatusChange == StatusChange.Started && Strategy == null && e.Strategy is AtmStrategy && e.Strategy.Account == Account && Instrument != null && Instrument.IsEqual(e.Strategy.Instrument))
				this.ChartControl.chartTrader.ResetDisplay();
		}

		public void ResetDisplay()
		{
			// The sentinels make the next refresh redraw all four quote labels.
			oldAskPrice = double.MinValue;
			oldAskVolume = long.MinValue;
			oldBidPrice = double.MinValue;
			oldBidVolume = long.MinValue;

			// A strategy whose account connection is disconnected is dropped.
			if (Strategy != null && Strategy.Account != null && Strategy.Account.Connection.Status == ConnectionStatus.Disconnected)
				Strategy = null;

			lblProfitLoss.BackColor = Color.Black;
			lblProfitLoss.ForeColor = Color.White;
			lblProfitLoss.Text = "PnL";
			lastPriceOrPnL = double.MinValue;
			// Everything is first cleared; the steps below restore what the account still holds.
			this.UpdatePosition(null, true);

			// Without an account in EntryParameters and an instrument the display stays cleared.
			if (EntryParameters.Account != null && Instrument != null)
			{
				// With an exit strategy selected, an active ATM strategy of this instrument (one
				// recovered at a Connect) is re-adopted after a reset.
				if (Strategy == null && cboStrategy.Text != "<None>")
					lock (Account.Strategies)
						foreach (StrategyBase strat in Account.Strategies)
							if (strat is AtmStrategy && strat.Instrument.IsEqual(Instrument))
							{
								Strategy = strat as AtmStrategy;
								break;
							}

				int i;
				Order order;
				// The account's orders are scanned newest to oldest, and the first live,
				// same-instrument, qualifying order becomes lastSubmittedOrder.
				for (i = EntryParameters.Account.Orders.Count - 1; i >= 0; i--)
				{
					order = EntryParameters.Account.Orders[i];
					if (!order.TerminatedState && order.Instrument.IsEqual(Instrument) && SuperDom.SuperDom.QualifiesAsLastSubmitted(order))
					{
						lastSubmittedOrder = order;
						break;
					}
				}

				// Only the first position found in the instrument is shown.
				foreach (Position pos in EntryParameters.Account.Positions)
					if (pos.Instrument.IsEqual(Instrument))
					{
						UpdatePosition(pos, false);
						CalculateProfitLoss();
						lblProfitLoss.BackColor = Color.Black;
						lblProfitLoss.ForeColor = Color.White;
						break;
					}
				
				// With no position the label shows realized profit/loss when the chart asks for
				// it, otherwise a bold plain "PnL".
				if (position == null)
					if (this.ChartControl.ShowRealizedProfitLoss)
						CalculateProfitLoss();
					else
					{
						lblProfitLoss.Text = "PnL";
						lblProfitLoss.Font = new Font(Font, FontStyle.Bold);
						lblProfitLoss.ForeColor = Color.White;
					}
				
				// A simulation account gets the chart's simulation background; live accounts and a
				// missing chart get the system control colour.
				this.BackColor = this.ChartControl != null && Account != null ? (Account.Mode == Mode.Simulation ? 
					this.ChartControl.SimulationBackColor : SystemColors.Control) : SystemColors.Control;
				if (this.ChartControl != null)
					this.ChartControl.Arrange();
			}
		}

		private void Reverse()
		{
			// Only one reversal may be pending; reverseOrder blocks further ones until it
			// terminates.
			if (EntryParameters.Account != null && Instrument != null && reverseOrder == null)
			{
				OrderAction rev = OrderAction.Buy;
				
				// The new side is the opposite of the held one: a long becomes a sell, anything
				// else a buy; with no position and no strategy nothing happens.
				if (position != null)
					rev = position.MarketPosition == MarketPosition.Long ? OrderAction.Sell : OrderAction.Buy;
				else if (Strategy != null)
					rev = strategy.Position.MarketPosition == MarketPosition.Long ? OrderAction.Sell : OrderAction.Buy;
				else
					return;

                LogEventArgs.ProcessEventArgs(new LogEventArgs("Reversing...", LogLevel.Information, LogCategory.Position));

				if (Strategy != null)
				{
					// The new strategy is rebuilt from the current strategy's user data and given
					// fresh user data that stores it, keeping the old strategy's stop-market and
					// time-in-force settings with no initial entry price.
					AtmStrategy revStrat = (AtmStrategy)new Cbi.Deserializer(strategy.UserData, new string[] { "_Original" },
						typeof(AtmStrategy).Assembly.GetType(strategy.GetType().FullName)).Deserialize();
					revStrat.UserData = new XmlDocument();
					revStrat.UserData.AppendChild(revStrat.UserData.CreateElement(Cbi.Globals.ProductName));
					new Cbi.Serializer(revStrat.UserData, new string[] { "_Original" }, revStrat).Serialize();
					revStrat.UseStopMarket = strategy.UseStopMarket;
					revStrat.TimeInForce = strategy.TimeInForce;
					revStrat.InitialEntryPrice = 0;
					
					// Entry quantity is the sum of all bracket quantities. Example: brackets of 2
					// and 1 give a market entry of 3.
					int qty = 0;
					foreach(Bracket b in revStrat.Brackets)
						qty += b.Quantity;

					// The current holding is closed first, the position outside the
					// select-on-submission mode and the strategy within it, before the opposite
					// entry is created.
					if (this.ChartControl.AtmStrategySelectionMode != AtmStrategySelectionMode.SelectActiveAtmStrategyOnOrderSubmission)
						ClosePosition();
					else
						strategy.CloseStrategy();

					// The market entry is attached to the new strategy and remembered as
					// reverseOrder, and the new strategy becomes this control's strategy before it
					// is set running.
					Order o = Account.CreateOrder(Instrument, rev, OrderType.Market, revStrat.TimeInForce, qty, 0, 0, string.Empty, "Entry", OrderEntry.Manual);
					o.LegacyName = o.Name;
					revStrat.Orders.Add(o);
					reverseOrder = o;
					Strategy = revStrat;
					revStrat.Running = true;
				}
				else
				{
					// Without a strategy the quantity is read before ClosePosition, and a market
					// order for that many in the opposite direction is submitted at once.
					int qty = position.Quantity;
					ClosePosition();
					(this.reverseOrder = Account.CreateOrder(Instrument, rev, OrderType.Market, EntryParameters.TimeInForce, qty, 0, 0, string.Empty, string.Empty, OrderEntry.Manual)).Submit();
				}

				// A sound plays only when a reversal was actually started.
				new Sound(SoundType.Reversing).Play();
			}
		}
		#endregion
		///////////////////////////////////////////////

		public AtmStrategy Strategy
		{
			get { return strategy; }
			set
			{
				// In the select-on-submission mode, switching to a different strategy by Id, or to
				// or from null, forgets lastSubmittedOrder; re-assigning the same strategy keeps
				// it.
				if (EntryParameters != null && EntryParameters.AtmStrategySelectionMode == AtmStrategySelectionMode.SelectActiveAtmStrategyOnOrderSubmission)
					if (value == null || strategy == null || value.Id != strategy.Id)
						lastSubmittedOrder = null;

				strategy = value;
			}
		}

		/// <summary>
		/// Prices hot-key orders from this control's market data stream, not the chart bars:
		/// offsets are in ticks, priceOffset signed by plus and limitOffset by the order side.
		/// </summary>
		private void SubmitOrder(OrderAction action, double limitOffset, bool plus, MarketDataType price, double priceOffset,
			OrderType orderType)
		{
			if (Instrument != null && Account != null)
			{
				if (orderType == OrderType.Market)
				{
          LogEventArgs.ProcessEventArgs(new LogEventArgs("Hot Key Order Chart Trader", LogLevel.Information, LogCategory.Order));
					SubmitOrder(action, 0, 0, OrderType.Market, false);
					return;
				}
					
				double calcPrice = 0;
				// Only a positive quote on the requested side is used; with none, non-market
				// orders are silently skipped.
				if (price == MarketDataType.Ask && marketData != null && marketData.Ask != null && marketData.Ask.Price > 0)
					calcPrice = marketData.Ask.Price;
				else if (price == MarketDataType.Bid && marketData != null && marketData.Bid != null && marketData.Bid.Price > 0)
					calcPrice = marketData.Bid.Price;

				if (calcPrice > 0)
				{
          LogEventArgs.ProcessEventArgs(new LogEventArgs("Hot Key Order Chart Trader", LogLevel.Information, LogCategory.Order));
					priceOffset = Instrument.MasterInstrument.TickSize * (priceOffset * (plus ? 1 : -1));

					// Example: tick 0.25, bid 1421.00, priceOffset 2 with plus, limitOffset 1, buy
					// StopLimit: stop 1421.50 and limit 1421.75; a sell would get limit 1421.25.
					if (orderType == OrderType.Limit)
						SubmitOrder(action, calcPrice + priceOffset, 0, OrderType.Limit, false);
					else if (orderType == OrderType.Stop)
						SubmitOrder(action, 0, calcPrice + priceOffset, OrderType.Stop, false);
					else
						SubmitOrder(action, calcPrice + priceOffset
							+ Instrument.MasterInstrument.TickSize * (limitOffset * (action == OrderAction.Buy ? 1 : -1)), calcPrice + priceOffset
								, OrderType.StopLimit, false);
				}
			}
		}
		
		/// <summary>
		/// Validates, optionally confirms, then takes one of three routes: plain orders when the
		/// strategy box reads "&lt;None&gt;", a new ATM strategy when EntryParameters uses an exit
		/// strategy, or an order added to the active strategy.
		/// </summary>
		internal void SubmitOrder(OrderAction action, double limitPrice, double stopPrice, OrderType orderType, bool	directEntry)
		{
			// We check if data is available (bars exist containing latest market data) before we allow an order
			Bars chartTraderChartBars = this.ChartControl.GetPrimarySeries();
			if (chartTraderChartBars == null)
				return;

			// Bars without market data mean no live feed for the session, so the user is told why
			// nothing was sent.
			if (chartTraderChartBars.MarketData == null)
			{
				MessageBox.Show(this, "You must be connected and within the active hours of the chart’s session template to submit an order", "Error",
					MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			// A zero limit is refused only for Limit and StopLimit; market buttons pass zero
			// prices freely.
			if (limitPrice == 0)
				if (orderType == OrderType.Limit || orderType == OrderType.StopLimit)
				{
					MessageBox.Show(this, "You can't have a zero limit price", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
				}
			
			if (Account == null)
				return;

			// The dialog shows nudQuantity, while the orders below use
			// EntryParameters.OrderQuantity.
			if (Order.ConfirmOrderPlacement || (directEntry && this.ChartControl.ConfirmDirectEntry))
			{
				ConfirmOrderSubmission confirmOrderSubmission = new ConfirmOrderSubmission();
				confirmOrderSubmission.SetOrderInfo(Instrument, (int)nudQuantity.Value, action, orderType, limitPrice, stopPrice);
				confirmOrderSubmission.TopMost = this.ChartControl.AlwaysOnTop;

				if (confirmOrderSubmission.ShowDialog() != DialogResult.Yes)
					return;
			}

            LogEventArgs.ProcessEventArgs(new LogEventArgs("Submitting order by chart trader direct entry", LogLevel.Information, LogCategory.Order));

			if (cboStrategy.Text == "<None>")
			{
				if (EntryParameters.AccountGroup == null)
				{
                    LogEventArgs.ProcessEventArgs(new LogEventArgs("Submitting order without strategy", LogLevel.Information, LogCategory.Order));

					// Prices not used by the type are zeroed: a Stop drops the limit price and a
					// Limit drops the stop price.
					Order o = CreateOrderAndStrategy(EntryParameters.Account, Instrument, action, orderType,
						EntryParameters.TimeInForce, EntryParameters.OrderQuantity, orderType == OrderType.Stop ? 0 : limitPrice,
						orderType == OrderType.Limit ? 0 : stopPrice, EntryParameters.OcoId, string.Empty);

					// Orders whose SubmitIfTouched is set are not submitted here.
					if (!o.SubmitIfTouched)
						o.Submit();
				}
				else
				{
          LogEventArgs.ProcessEventArgs(new LogEventArgs("Submitting orders without strategies to '" + EntryParameters.AccountGroup.Name + "' account group",
						LogLevel.Information, LogCategory.Order));

					// Each group member is mapped to its live account; unconnected members are
					// skipped with a warning and the rest still get orders.
					foreach (Account a in EntryParameters.AccountGroup.Accounts)
					{
						Account liveAccount = EntryParameters.GetLiveAccountByAccountGroupAccount(a);
						
						if (liveAccount == null)
            {
              LogEventArgs.ProcessEventArgs(new LogEventArgs("Account " + a.Name + " of account group " + EntryParameters.AccountGroup.Name + " is not connected, can't place order.",
                LogLevel.Warning, LogCategory.Order));                
							continue;
						}
						
						Order o = CreateOrderAndStrategy(liveAccount, Instrument,
							action, orderType, EntryParameters.TimeInForce, EntryParameters.OrderQuantity, orderType == OrderType.Stop ? 0 : limitPrice,
							orderType == OrderType.Limit ? 0 : stopPrice, EntryParameters.OcoId, string.Empty);

						if (!o.SubmitIfTouched)
							o.Submit();
					}
				}
			}
			else if (EntryParameters.UseExitStrategy)
			{
				if (EntryParameters.AccountGroup == null)
				{
					// With no strategy template available the entry dialog opens and this order is
					// not sent.
					Strategy = EntryParameters.Strategy;

					if (Strategy == null)
					{
						chartEntryParameters.TopMost = this.ChartControl.AlwaysOnTop;
						chartEntryParameters.ShowDialog();
						return;
					}

          LogEventArgs.ProcessEventArgs(new LogEventArgs("Submitting order with strategy id-'" + strategy.Id + "' (" + EntryParameters.ParameterType + ")", LogLevel.Information, LogCategory.Order));
					strategy.UseStopMarket = this.ChartControl.UseStopMarket;

					// Shadow templates are cleared when the account is in simulation mode, with a
					// warning.
					if (strategy.ShadowTemplate.Length > 0 && EntryParameters.Account.Mode == Mode.Simulation)
					{
						strategy.ShadowTemplate = string.Empty;
            LogEventArgs.ProcessEventArgs(new LogEventArgs("Can't initiate a shadow strategy from a simulation account", LogLevel.Warning, LogCategory.Strategy));
					}

					// The entry order is named "Entry" and added to the strategy before Running is
					// set.
					Order primary = CreateOrderAndStrategy(EntryParameters.Account, this.Instrument, action,
						orderType, EntryParameters.TimeInForce, this.EntryParameters.OrderQuantity, limitPrice, stopPrice, this.EntryParameters.OcoId, "Entry");
					primary.LegacyName = primary.Name;
					strategy.Orders.Add(primary);
					strategy.Running = true;
				}
				else
				{
					Account a = null;
					AtmStrategy s = EntryParameters.Strategy;

					if (s == null)
					{
						chartEntryParameters.TopMost = this.ChartControl.AlwaysOnTop;
						chartEntryParameters.ShowDialog();
						return;
					}

          LogEventArgs.ProcessEventArgs(new LogEventArgs("Submitting orders with strategies to '" + EntryParameters.AccountGroup.Name +
						"' account group (" + EntryParameters.ParameterType + ")", LogLevel.Information, LogCategory.Order));

					s.UseStopMarket = this.ChartControl.UseStopMarket;

					// One group id is made per submission and stamped into each strategy's user
					// data when it has none, so later orders can reach every strategy of the
					// group.
					string strategyGroupId = System.Guid.NewGuid().ToString("N");

					foreach (Account acc in EntryParameters.AccountGroup.Accounts)
					{
						AtmStrategy strat = null;
						a = EntryParameters.GetLiveAccountByAccountGroupAccount(acc);

						if (a == null)
            {
              LogEventArgs.ProcessEventArgs(new LogEventArgs("Account " + acc.Name + " of account group " + EntryParameters.AccountGroup.Name + " is not connected, can't place order.",
                LogLevel.Warning, LogCategory.Order));      
							continue;
						}

						// The member matching EntryParameters' account uses the template itself
						// and becomes this control's strategy; other members get clones moved to
						// their account.
						if (a.Equals(EntryParameters.Account))
						{
							this.Strategy = s;
							strat = s;
						}
						else
						{
							strat = (AtmStrategy)s.Clone();
							strat.Account = a;
						}

						if (strat.ShadowTemplate.Length > 0 && EntryParameters.Account.Mode == Mode.Simulation)
						{
							strat.ShadowTemplate = string.Empty;
              LogEventArgs.ProcessEventArgs(new LogEventArgs("Can't initiate a shadow strategy from a simulation account", LogLevel.Warning, LogCategory.Strategy));
						}

						if (strat.UserData[Cbi.Globals.ProductName]["AccountGroupStrategyGroupId"] == null)
						{
							strat.UserData[Cbi.Globals.ProductName].AppendChild(strat.UserData.CreateElement("AccountGroupStrategyGroupId"));
							strat.UserData[Cbi.Globals.ProductName]["AccountGroupStrategyGroupId"].InnerText = strategyGroupId;
						}

						Order o = CreateOrderAndStrategy(a, this.Instrument, action, orderType, EntryParameters.TimeInForce, this.EntryParameters.OrderQuantity, limitPrice,
							stopPrice, this.EntryParameters.OcoId, "Entry");
						o.LegacyName = o.Name;
						strat.Orders.Add(o);
						strat.Running = true;
					}
				}
			}
			else if (this.Strategy != null)
			{
				// While the strategy is flat with entries pending, orders on the other side are
				// refused. Example: a pending Buy entry plus a Sell click is rejected with an
				// alert; another Buy is allowed.
				if (strategy.Position.MarketPosition == MarketPosition.Flat && strategy.EntryOrders.Count > 0)
				{
					OrderAction stratOrderAction = strategy.EntryOrders[0].OrderAction;

					if ((stratOrderAction == OrderAction.Buy || stratOrderAction == OrderAction.BuyToCover) && (action == OrderAction.Sell || action == OrderAction.SellShort) ||
						(stratOrderAction == OrderAction.Sell || stratOrderAction == OrderAction.SellShort) && (action == OrderAction.Buy || action == OrderAction.BuyToCover))
					{
            LogEventArgs.ProcessEventArgs(new LogEventArgs("You can't submit an exit order to a strategy until any of its entry orders has been filled.",
							LogLevel.Alert, LogCategory.Strategy));
						return;
					}
				}

				if (EntryParameters.AccountGroup == null)
				{
          LogEventArgs.ProcessEventArgs(new LogEventArgs("Submitting order to an active strategy id-'" + strategy.Id + "'", LogLevel.Information, LogCategory.Order));

					// The order is only added to the strategy's order list; it is not submitted
					// here.
					Order o = CreateOrderAndStrategy(EntryParameters.Account, Instrument, action, orderType, EntryParameters.TimeInForce, EntryParameters.OrderQuantity, limitPrice, stopPrice, EntryParameters.OcoId, string.Empty);
					strategy.Orders.Add(o);
				}
				else
				{
                    LogEventArgs.ProcessEventArgs(new LogEventArgs("Submitting orders to active strategies to '" +
						EntryParameters.AccountGroup.Name + "' account group", LogLevel.Information, LogCategory.Order));

					// Without a group id only this strategy gets the order, on its own account.
					if (strategy.UserData[Cbi.Globals.ProductName]["AccountGroupStrategyGroupId"] == null)
					{
						Order o = CreateOrderAndStrategy(strategy.Account, Instrument, action, orderType, EntryParameters.TimeInForce, EntryParameters.OrderQuantity, limitPrice, stopPrice, EntryParameters.OcoId, string.Empty);
						strategy.Orders.Add(o);
					}
					else
					{
						foreach (Account a in EntryParameters.AccountGroup.Accounts)
						{
							Account liveAccount = EntryParameters.GetLiveAccountByAccountGroupAccount(a);
							
							if (liveAccount == null)
              {
                LogEventArgs.ProcessEventArgs(new LogEventArgs("Account " + a.Name + " of account group " + EntryParameters.AccountGroup.Name + " is not connected, can't place order.",
                  LogLevel.Warning, LogCategory.Order));      
								continue;
							}

							// Every running ATM strategy with the same group id on each connected
							// member gets its own order; the strategy list is iterated on a clone.
							foreach (StrategyBase sb in (StrategyCollection)liveAccount.Strategies.Clone())
								if (sb is AtmStrategy && sb.Running && sb.UserData[Cbi.Globals.ProductName]["AccountGroupStrategyGroupId"] != null &&
										sb.UserData[Cbi.Globals.ProductName]["AccountGroupStrategyGroupId"].InnerText ==
										strategy.UserData[Cbi.Globals.ProductName]["AccountGroupStrategyGroupId"].InnerText)
								{
									Order o = CreateOrderAndStrategy(liveAccount, Instrument, action, orderType, EntryParameters.TimeInForce, EntryParameters.OrderQuantity, limitPrice, stopPrice, EntryParameters.OcoId, string.Empty);
									sb.Orders.Add(o);
								}
						}
					}
				}
			}
		}

		private void UpdatePosition(Position newPosition, bool clearAll)
		{
			// In the select-on-submission mode with a strategy holding a position, the labels show
			// the strategy's quantity and average price, followed by " - " and the account
			// quantity with L or S, or " - FLAT"; the colour follows the strategy's side.
			if (!clearAll && this.ChartControl.AtmStrategySelectionMode == AtmStrategySelectionMode.SelectActiveAtmStrategyOnOrderSubmission && this.Strategy != null && strategy.Position.Quantity != 0)
			{
				position = newPosition;
				lblPosition.BackColor = strategy.Position.MarketPosition == MarketPosition.Long ? Color.Lime : Color.Red;
				lblPosition.ForeColor = strategy.Position.MarketPosition == MarketPosition.Long ? Color.Black : Color.White;
				string str = position == null ? " - FLAT" : " - " + Gui.Globals.FormatQuantity(position.Quantity, false) + (position.MarketPosition == MarketPosition.Long ? "L" : "S");
				lblPosition.Text = Gui.Globals.FormatQuantity(strategy.Position.Quantity,false) + str;
				lblAverageEntry.BackColor = Color.White;
				lblAverageEntry.Text = strategy.Position.Instrument.MasterInstrument.FormatPrice(strategy.Position.AvgPrice);
			}
			else if (!clearAll && newPosition != null)
			{
				// Otherwise a given position is shown directly: green for long, red for short.
				position = newPosition;
				lblPosition.BackColor = position.MarketPosition == MarketPosition.Long ? Color.Lime : Color.Red;
				lblPosition.ForeColor = position.MarketPosition == MarketPosition.Long ? Color.Black : Color.White;
				lblPosition.Text = Gui.Globals.FormatQuantity(position.Quantity,false);
				lblAverageEntry.BackColor = Color.White;
				lblAverageEntry.Text = newPosition.Instrument.MasterInstrument.FormatPrice(newPosition.AvgPrice);
			}
			else
			{
				// clearAll, or a null position outside the strategy case, shows flat and forgets
				// the position.
				position = null;
				lblPosition.BackColor = Color.AntiqueWhite;
				lblPosition.ForeColor = Color.Black;
				lblPosition.Text = "FLAT";
				lblAverageEntry.BackColor = Color.AntiqueWhite;
				lblAverageEntry.Text = "ENTRY";
			}
		}
	}
}
#endregion
