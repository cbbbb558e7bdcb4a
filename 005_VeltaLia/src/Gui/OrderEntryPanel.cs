/*
 * Implements a WinForms order-entry strip: the trader picks an instrument, an account or account
 * group, an order type, quantity, prices, time in force and an OCO value, sees live bid/ask/last
 * and daily open/high/low quotes, and submits through the Buy/Sell buttons or the public hot-key
 * SubmitOrder overload. Connection, account-group and simulation-mode events fill the account
 * combo, and a combo selection sets the Account property, which rebuilds the TIF list and follows
 * that account's order status. The Instrument setter subscribes to a market data stream, and the
 * throttled OnRealTimeDataUpdated handler reads it to refresh the quote labels. The
 * lastSubmittedOrder field is shared by CancelOrder and ModifyOrderPrice, and instrument changes,
 * account changes, termination and account reset clear it.
 */
namespace VeltaLia.Gui
{
    #region Using Directives

    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    using VeltaLia.Cbi;
    using VeltaLia.Data;
    using VeltaLia.Gui.SuperDom;

    #endregion

    /// <summary>
    /// Laid out at 984x104: panel2 holds the quote grid on the left, and panel3 holds the entry
    /// controls, which OrderPanel_Resize stretches to the right edge.
    /// </summary>
    public class OrderEntryPanel : UserControl
    {
        #region Variables

        private IContainer			components;
        private ComboBox			cboAccount;
        private Label				lblAccount;
        private ComboBox			cboOrderType;
        private Label				lblOrderType;
        private QuantityUpDown		nudQty;
        private Label				lblQty;
        private PriceUpDown			nudStopPrice;
        private Label				lblLimitPrice;
        private PriceUpDown			nudLimitPrice;
        private Label				lblStopPrice;
        private ComboBox			cboTif;
        private Label				lblTif;
        private TextBox				txtOca;
        private Label				lblOca;
        private Label				lblBid;
        private Label				lblAsk;
        private Label				lblLast;
        private Label				lblBidPrice;
        private Label				lblBidVolume;
        private Label				lblAskVolume;
        private Label				lblAskPrice;
        private Label				lblLastVolume;
        private Label				lblLastPrice;
        private Panel				panel2;
        private Panel				panel3;
        private Label				lblOpen;
        private Label				lblHigh;
        private Label				lblLow;
        private Label				lblOpenPrice;
        private Label				lblHighPrice;
        private Label				lblLowPrice;
        private Button				btnBuy;
        private Button				btnSell;
        private ToolTip				toolTip1;
        private InstrumentSelector	instrumentSelector;
        private DateTimePicker		dtpGtd;

        private Exchange exchange = Exchange.Default;
        /// <summary>
        /// Backing field for the Account property; only that property assigns it, so the
        /// OrderStatus subscription always belongs to the account stored here.
        /// </summary>
        private Account account;
        /// <summary>
        /// Non-null while the combo selection is an AccountGroup; the private SubmitOrder then
        /// sends one order per live member account instead of using Account alone.
        /// </summary>
        private AccountGroup accountGroup;
        private Color simulationBackColor = Color.SlateGray;
        /// <summary>
        /// Set while account combo items are being added, inserted or removed, so
        /// OnAccountSelectedIndexChanged ignores the selection changes those edits raise.
        /// </summary>
        private bool accountsLoading;
        /// <summary>
        /// Quote labels refresh at most once per this many milliseconds; uiUpdateNext holds the
        /// earliest time of the next refresh.
        /// </summary>
        private int uiUpdateMilliSeconds = 250;
        private DateTime uiUpdateNext = VeltaLia.Cbi.Globals.MinDate;
        /// <summary>
        /// Order that CancelOrder and ModifyOrderPrice act on; account_OrderStatus sets it at
        /// PendingSubmit and clears it on termination.
        /// </summary>
        private Order lastSubmittedOrder;
        private MarketData marketData;
        /// <summary>
        /// Tells the Instrument setter whether marketData currently has OnMarketData attached.
        /// </summary>
        private bool marketDataSubscribed;
        /// <summary>
        /// double.MinValue sentinels: any real first price differs from them, so it is always
        /// shown, and compares higher, so its label turns Honeydew.
        /// </summary>
        private double oldAskPrice = double.MinValue;
        private double oldBidPrice = double.MinValue;
        private double oldLastPrice = double.MinValue;
        private double oldHighPrice = double.MinValue;
        private double oldLowPrice = double.MinValue;
        private double oldOpenPrice = double.MinValue;
        #endregion

        #region SuperDom

        public OrderEntryPanel()
        {
            InitializeComponent();

            // Inside the Visual Studio designer (devenv.exe) only the layout is built; none of the
            // runtime events are wired.
            if (Application.ExecutablePath.ToLower().IndexOf("devenv.exe") > -1)
                return;

            Cbi.Globals.Connections.ConnectionStatus += new ConnectionStatusEventHandler(Connection_Status_Handler);

            Account.Reset += new EventHandler(Account_Reset);

            instrumentSelector.InstrumentSelected += new InstrumentNotifyEventHandler(OnInstrumentSelected);

            cboAccount.DisplayMember = "Name";

            // Every OrderType except Unknown is offered; the combo is Sorted, so they appear
            // alphabetically, not in enum order.
            foreach (OrderType orderType in Enum.GetValues(typeof(OrderType)))
            {
                if (orderType != OrderType.Unknown)
                    cboOrderType.Items.Add(orderType);
            }

            // Selecting index 0 raises SelectedIndexChanged, which runs SelectOrderType and sets
            // the enabled state of the price fields.
            if (cboOrderType.Items.Count > 0)
                cboOrderType.SelectedIndex = 0;

            dtpGtd.MinDate = DateTime.Now;
            dtpGtd.Format = DateTimePickerFormat.Custom;
            // The GTD picker shows the current culture's short date pattern followed by its short
            // time pattern.
            dtpGtd.CustomFormat = Cbi.Globals.CurrentCulture.DateTimeFormat.ShortDatePattern +" "+ Cbi.Globals.CurrentCulture.DateTimeFormat.ShortTimePattern;

            VeltaLia.Gui.Globals.GlobalSimulationModeChanged += new GlobalSimulationModeChangedEventHandler(Globals_GlobalSimulationModeChanged);

            // AccountGroup.Changed is a static event, so this control hears every group add,
            // update or remove.
            VeltaLia.Cbi.AccountGroup.Changed += new VeltaLia.Cbi.ChangedEventHandler(AccountGroup_Changed);
        }

		/// <summary>
		/// Detaches every event hooked in the constructor, OnLoad, the Account property and the
		/// Instrument setter. Unhooking with a freshly built delegate works because delegate
		/// equality compares target and method. Any exception from the detaching inside the try is
		/// swallowed, so the components are still disposed.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			Connection.RealTimeDataUpdated -= new EventHandler(OnRealTimeDataUpdated);

			try
			{
                VeltaLia.Gui.Globals.GlobalSimulationModeChanged -= new GlobalSimulationModeChangedEventHandler(Globals_GlobalSimulationModeChanged);
                VeltaLia.Cbi.Account.Reset -= new EventHandler(Account_Reset);
                VeltaLia.Cbi.Globals.Connections.ConnectionStatus -= new ConnectionStatusEventHandler(Connection_Status_Handler);
                VeltaLia.Cbi.AccountGroup.Changed -= new VeltaLia.Cbi.ChangedEventHandler(AccountGroup_Changed);
                if (account != null)
                    account.OrderStatus -= new OrderStatusEventHandler(account_OrderStatus);
                if (marketData != null)
                    marketData.MarketDataItem -= new MarketDataItemEventHandler(OnMarketData);
			}
			catch { }

			if (disposing && components != null) 
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

        /// <summary>
        /// Designer layout: quote labels sit on a 56-pixel column grid in panel2, and entry
        /// controls sit in panel3. The three combos are Sorted, so Items[0] elsewhere means the
        /// first item in sorted order. dtpGtd starts hidden until GTD is chosen. nudQty starts at 1
        /// with a minimum of 1.
        /// </summary>
        private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.cboAccount = new System.Windows.Forms.ComboBox();
			this.lblAccount = new System.Windows.Forms.Label();
			this.cboOrderType = new System.Windows.Forms.ComboBox();
			this.lblOrderType = new System.Windows.Forms.Label();
			this.lblQty = new System.Windows.Forms.Label();
			this.lblLimitPrice = new System.Windows.Forms.Label();
			this.lblStopPrice = new System.Windows.Forms.Label();
			this.cboTif = new System.Windows.Forms.ComboBox();
			this.lblTif = new System.Windows.Forms.Label();
			this.txtOca = new System.Windows.Forms.TextBox();
			this.lblOca = new System.Windows.Forms.Label();
			this.lblBid = new System.Windows.Forms.Label();
			this.lblBidPrice = new System.Windows.Forms.Label();
			this.lblBidVolume = new System.Windows.Forms.Label();
			this.lblAskVolume = new System.Windows.Forms.Label();
			this.lblAskPrice = new System.Windows.Forms.Label();
			this.lblAsk = new System.Windows.Forms.Label();
			this.lblLastVolume = new System.Windows.Forms.Label();
			this.lblLastPrice = new System.Windows.Forms.Label();
			this.lblLast = new System.Windows.Forms.Label();
			this.dtpGtd = new System.Windows.Forms.DateTimePicker();
			this.panel2 = new System.Windows.Forms.Panel();
			this.lblOpenPrice = new System.Windows.Forms.Label();
			this.lblHighPrice = new System.Windows.Forms.Label();
			this.lblLowPrice = new System.Windows.Forms.Label();
			this.lblOpen = new System.Windows.Forms.Label();
			this.lblHigh = new System.Windows.Forms.Label();
			this.lblLow = new System.Windows.Forms.Label();
			this.panel3 = new System.Windows.Forms.Panel();
			this.btnSell = new System.Windows.Forms.Button();
			this.btnBuy = new System.Windows.Forms.Button();
			this.instrumentSelector = new VeltaLia.Gui.InstrumentSelector();
			this.nudQty = new VeltaLia.Gui.QuantityUpDown();
			this.nudStopPrice = new VeltaLia.Gui.PriceUpDown();
			this.nudLimitPrice = new VeltaLia.Gui.PriceUpDown();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.panel2.SuspendLayout();
			this.panel3.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudQty)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudStopPrice)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudLimitPrice)).BeginInit();
			this.SuspendLayout();
			// 
			// cboAccount
			// 
			this.cboAccount.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboAccount.Location = new System.Drawing.Point(724, 22);
			this.cboAccount.Name = "cboAccount";
			this.cboAccount.Size = new System.Drawing.Size(80, 24);
			this.cboAccount.Sorted = true;
			this.cboAccount.TabIndex = 9;
			this.cboAccount.SelectedIndexChanged += new System.EventHandler(this.OnAccountSelectedIndexChanged);
			// 
			// lblAccount
			// 
			this.lblAccount.Location = new System.Drawing.Point(724, -2);
			this.lblAccount.Name = "lblAccount";
			this.lblAccount.Size = new System.Drawing.Size(72, 24);
			this.lblAccount.TabIndex = 14;
			this.lblAccount.Text = "Account:";
			this.lblAccount.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.toolTip1.SetToolTip(this.lblAccount, "Sets the account");
			// 
			// cboOrderType
			// 
			this.cboOrderType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboOrderType.Location = new System.Drawing.Point(232, 22);
			this.cboOrderType.Name = "cboOrderType";
			this.cboOrderType.Size = new System.Drawing.Size(88, 24);
			this.cboOrderType.Sorted = true;
			this.cboOrderType.TabIndex = 2;
			this.cboOrderType.SelectedIndexChanged += new System.EventHandler(this.cboOrderType_SelectedIndexChanged);
			// 
			// lblOrderType
			// 
			this.lblOrderType.Location = new System.Drawing.Point(232, -2);
			this.lblOrderType.Name = "lblOrderType";
			this.lblOrderType.Size = new System.Drawing.Size(88, 24);
			this.lblOrderType.TabIndex = 11;
			this.lblOrderType.Text = "Order Type:";
			this.lblOrderType.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.toolTip1.SetToolTip(this.lblOrderType, "Sets the order type");
			// 
			// lblQty
			// 
			this.lblQty.Location = new System.Drawing.Point(328, -2);
			this.lblQty.Name = "lblQty";
			this.lblQty.Size = new System.Drawing.Size(48, 24);
			this.lblQty.TabIndex = 1;
			this.lblQty.Text = "Qty:";
			this.lblQty.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.toolTip1.SetToolTip(this.lblQty, "Sets the order quantity");
			// 
			// lblLimitPrice
			// 
			this.lblLimitPrice.Location = new System.Drawing.Point(404, -2);
			this.lblLimitPrice.Name = "lblLimitPrice";
			this.lblLimitPrice.Size = new System.Drawing.Size(80, 24);
			this.lblLimitPrice.TabIndex = 3;
			this.lblLimitPrice.Text = "Limit Price:";
			this.lblLimitPrice.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.toolTip1.SetToolTip(this.lblLimitPrice, "Sets the limit price");
			// 
			// lblStopPrice
			// 
			this.lblStopPrice.Location = new System.Drawing.Point(492, -2);
			this.lblStopPrice.Name = "lblStopPrice";
			this.lblStopPrice.Size = new System.Drawing.Size(82, 24);
			this.lblStopPrice.TabIndex = 5;
			this.lblStopPrice.Text = "Stop Price:";
			this.lblStopPrice.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.toolTip1.SetToolTip(this.lblStopPrice, "Sets the stop price");
			// 
			// cboTif
			// 
			this.cboTif.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboTif.Location = new System.Drawing.Point(580, 22);
			this.cboTif.Name = "cboTif";
			this.cboTif.Size = new System.Drawing.Size(72, 24);
			this.cboTif.Sorted = true;
			this.cboTif.TabIndex = 6;
			this.cboTif.SelectedIndexChanged += new System.EventHandler(this.cboTif_SelectedIndexChanged);
			// 
			// lblTif
			// 
			this.lblTif.Location = new System.Drawing.Point(580, -2);
			this.lblTif.Name = "lblTif";
			this.lblTif.Size = new System.Drawing.Size(40, 24);
			this.lblTif.TabIndex = 9;
			this.lblTif.Text = "TIF:";
			this.lblTif.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.toolTip1.SetToolTip(this.lblTif, "Sets the time in force");
			// 
			// txtOca
			// 
			this.txtOca.Location = new System.Drawing.Point(660, 23);
			this.txtOca.Name = "txtOca";
			this.txtOca.Size = new System.Drawing.Size(56, 22);
			this.txtOca.TabIndex = 8;
			// 
			// lblOca
			// 
			this.lblOca.Location = new System.Drawing.Point(660, -2);
			this.lblOca.Name = "lblOca";
			this.lblOca.Size = new System.Drawing.Size(48, 24);
			this.lblOca.TabIndex = 12;
			this.lblOca.Text = "OCO:";
			this.lblOca.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.toolTip1.SetToolTip(this.lblOca, "Sets the OCO value");
			// 
			// lblBid
			// 
			this.lblBid.BackColor = System.Drawing.Color.Silver;
			this.lblBid.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblBid.Location = new System.Drawing.Point(0, 0);
			this.lblBid.Name = "lblBid";
			this.lblBid.Size = new System.Drawing.Size(60, 24);
			this.lblBid.TabIndex = 25;
			this.lblBid.Text = "Bid";
			this.lblBid.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lblBidPrice
			// 
			this.lblBidPrice.BackColor = System.Drawing.Color.White;
			this.lblBidPrice.Location = new System.Drawing.Point(0, 24);
			this.lblBidPrice.Name = "lblBidPrice";
			this.lblBidPrice.Size = new System.Drawing.Size(56, 16);
			this.lblBidPrice.TabIndex = 26;
			this.lblBidPrice.Text = "n/a";
			this.lblBidPrice.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lblBidVolume
			// 
			this.lblBidVolume.BackColor = System.Drawing.Color.White;
			this.lblBidVolume.Location = new System.Drawing.Point(0, 40);
			this.lblBidVolume.Name = "lblBidVolume";
			this.lblBidVolume.Size = new System.Drawing.Size(56, 16);
			this.lblBidVolume.TabIndex = 27;
			this.lblBidVolume.Text = "n/a";
			this.lblBidVolume.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lblAskVolume
			// 
			this.lblAskVolume.BackColor = System.Drawing.Color.White;
			this.lblAskVolume.Location = new System.Drawing.Point(56, 40);
			this.lblAskVolume.Name = "lblAskVolume";
			this.lblAskVolume.Size = new System.Drawing.Size(56, 16);
			this.lblAskVolume.TabIndex = 30;
			this.lblAskVolume.Text = "n/a";
			this.lblAskVolume.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lblAskPrice
			// 
			this.lblAskPrice.BackColor = System.Drawing.Color.White;
			this.lblAskPrice.Location = new System.Drawing.Point(56, 24);
			this.lblAskPrice.Name = "lblAskPrice";
			this.lblAskPrice.Size = new System.Drawing.Size(56, 16);
			this.lblAskPrice.TabIndex = 29;
			this.lblAskPrice.Text = "n/a";
			this.lblAskPrice.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lblAsk
			// 
			this.lblAsk.BackColor = System.Drawing.Color.Silver;
			this.lblAsk.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblAsk.Location = new System.Drawing.Point(48, 0);
			this.lblAsk.Name = "lblAsk";
			this.lblAsk.Size = new System.Drawing.Size(60, 24);
			this.lblAsk.TabIndex = 28;
			this.lblAsk.Text = "Ask";
			this.lblAsk.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lblLastVolume
			// 
			this.lblLastVolume.BackColor = System.Drawing.Color.White;
			this.lblLastVolume.Location = new System.Drawing.Point(112, 40);
			this.lblLastVolume.Name = "lblLastVolume";
			this.lblLastVolume.Size = new System.Drawing.Size(56, 16);
			this.lblLastVolume.TabIndex = 33;
			this.lblLastVolume.Text = "n/a";
			this.lblLastVolume.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lblLastPrice
			// 
			this.lblLastPrice.BackColor = System.Drawing.Color.White;
			this.lblLastPrice.Location = new System.Drawing.Point(112, 24);
			this.lblLastPrice.Name = "lblLastPrice";
			this.lblLastPrice.Size = new System.Drawing.Size(56, 16);
			this.lblLastPrice.TabIndex = 32;
			this.lblLastPrice.Text = "n/a";
			this.lblLastPrice.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lblLast
			// 
			this.lblLast.BackColor = System.Drawing.Color.Silver;
			this.lblLast.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblLast.Location = new System.Drawing.Point(104, 0);
			this.lblLast.Name = "lblLast";
			this.lblLast.Size = new System.Drawing.Size(60, 24);
			this.lblLast.TabIndex = 31;
			this.lblLast.Text = "Last";
			this.lblLast.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// dtpGtd
			// 
			this.dtpGtd.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.dtpGtd.Location = new System.Drawing.Point(580, 46);
			this.dtpGtd.MinDate = new System.DateTime(2005, 2, 5, 0, 0, 0, 0);
			this.dtpGtd.Name = "dtpGtd";
			this.dtpGtd.Size = new System.Drawing.Size(136, 22);
			this.dtpGtd.TabIndex = 7;
			this.dtpGtd.Visible = false;
			// 
			// panel2
			// 
			this.panel2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.panel2.Controls.Add(this.lblOpenPrice);
			this.panel2.Controls.Add(this.lblHighPrice);
			this.panel2.Controls.Add(this.lblLowPrice);
			this.panel2.Controls.Add(this.lblOpen);
			this.panel2.Controls.Add(this.lblHigh);
			this.panel2.Controls.Add(this.lblLow);
			this.panel2.Controls.Add(this.lblBidPrice);
			this.panel2.Controls.Add(this.lblBid);
			this.panel2.Controls.Add(this.lblBidVolume);
			this.panel2.Controls.Add(this.lblAskVolume);
			this.panel2.Controls.Add(this.lblAskPrice);
			this.panel2.Controls.Add(this.lblAsk);
			this.panel2.Controls.Add(this.lblLastPrice);
			this.panel2.Controls.Add(this.lblLast);
			this.panel2.Controls.Add(this.lblLastVolume);
			this.panel2.Location = new System.Drawing.Point(0, 0);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(168, 104);
			this.panel2.TabIndex = 37;
			// 
			// lblOpenPrice
			// 
			this.lblOpenPrice.BackColor = System.Drawing.Color.White;
			this.lblOpenPrice.Location = new System.Drawing.Point(0, 80);
			this.lblOpenPrice.Name = "lblOpenPrice";
			this.lblOpenPrice.Size = new System.Drawing.Size(56, 20);
			this.lblOpenPrice.TabIndex = 37;
			this.lblOpenPrice.Text = "n/a";
			this.lblOpenPrice.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lblHighPrice
			// 
			this.lblHighPrice.BackColor = System.Drawing.Color.White;
			this.lblHighPrice.Location = new System.Drawing.Point(56, 80);
			this.lblHighPrice.Name = "lblHighPrice";
			this.lblHighPrice.Size = new System.Drawing.Size(56, 20);
			this.lblHighPrice.TabIndex = 38;
			this.lblHighPrice.Text = "n/a";
			this.lblHighPrice.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lblLowPrice
			// 
			this.lblLowPrice.BackColor = System.Drawing.Color.White;
			this.lblLowPrice.Location = new System.Drawing.Point(112, 80);
			this.lblLowPrice.Name = "lblLowPrice";
			this.lblLowPrice.Size = new System.Drawing.Size(56, 20);
			this.lblLowPrice.TabIndex = 39;
			this.lblLowPrice.Text = "n/a";
			this.lblLowPrice.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lblOpen
			// 
			this.lblOpen.BackColor = System.Drawing.Color.Silver;
			this.lblOpen.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblOpen.Location = new System.Drawing.Point(0, 56);
			this.lblOpen.Name = "lblOpen";
			this.lblOpen.Size = new System.Drawing.Size(60, 24);
			this.lblOpen.TabIndex = 34;
			this.lblOpen.Text = "Open";
			this.lblOpen.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lblHigh
			// 
			this.lblHigh.BackColor = System.Drawing.Color.Silver;
			this.lblHigh.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblHigh.Location = new System.Drawing.Point(48, 56);
			this.lblHigh.Name = "lblHigh";
			this.lblHigh.Size = new System.Drawing.Size(60, 24);
			this.lblHigh.TabIndex = 35;
			this.lblHigh.Text = "High";
			this.lblHigh.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lblLow
			// 
			this.lblLow.BackColor = System.Drawing.Color.Silver;
			this.lblLow.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblLow.Location = new System.Drawing.Point(104, 56);
			this.lblLow.Name = "lblLow";
			this.lblLow.Size = new System.Drawing.Size(60, 24);
			this.lblLow.TabIndex = 36;
			this.lblLow.Text = "Low";
			this.lblLow.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// panel3
			// 
			this.panel3.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.panel3.Controls.Add(this.btnSell);
			this.panel3.Controls.Add(this.btnBuy);
			this.panel3.Controls.Add(this.instrumentSelector);
			this.panel3.Controls.Add(this.nudQty);
			this.panel3.Controls.Add(this.lblQty);
			this.panel3.Controls.Add(this.lblLimitPrice);
			this.panel3.Controls.Add(this.lblStopPrice);
			this.panel3.Controls.Add(this.cboAccount);
			this.panel3.Controls.Add(this.lblAccount);
			this.panel3.Controls.Add(this.cboTif);
			this.panel3.Controls.Add(this.cboOrderType);
			this.panel3.Controls.Add(this.nudStopPrice);
			this.panel3.Controls.Add(this.lblTif);
			this.panel3.Controls.Add(this.txtOca);
			this.panel3.Controls.Add(this.dtpGtd);
			this.panel3.Controls.Add(this.lblOca);
			this.panel3.Controls.Add(this.lblOrderType);
			this.panel3.Controls.Add(this.nudLimitPrice);
			this.panel3.Location = new System.Drawing.Point(168, 0);
			this.panel3.Name = "panel3";
			this.panel3.Size = new System.Drawing.Size(816, 104);
			this.panel3.TabIndex = 39;
			this.panel3.Paint += new System.Windows.Forms.PaintEventHandler(this.panel3_Paint);
			// 
			// btnSell
			// 
			this.btnSell.BackColor = System.Drawing.Color.LavenderBlush;
			this.btnSell.Location = new System.Drawing.Point(442, 65);
			this.btnSell.Name = "btnSell";
			this.btnSell.Size = new System.Drawing.Size(88, 27);
			this.btnSell.TabIndex = 40;
			this.btnSell.TabStop = false;
			this.btnSell.Text = "&Sell";
			this.toolTip1.SetToolTip(this.btnSell, "Submits sell orders");
			this.btnSell.UseVisualStyleBackColor = false;
			this.btnSell.Click += new System.EventHandler(this.btnSell_Click);
			// 
			// btnBuy
			// 
			this.btnBuy.BackColor = System.Drawing.Color.Honeydew;
			this.btnBuy.Location = new System.Drawing.Point(270, 65);
			this.btnBuy.Name = "btnBuy";
			this.btnBuy.Size = new System.Drawing.Size(88, 27);
			this.btnBuy.TabIndex = 39;
			this.btnBuy.TabStop = false;
			this.btnBuy.Text = "&Buy";
			this.toolTip1.SetToolTip(this.btnBuy, "Submits buy orders");
			this.btnBuy.UseVisualStyleBackColor = false;
			this.btnBuy.Click += new System.EventHandler(this.btnBuy_Click);
			// 
			// instrumentSelector
			// 
			this.instrumentSelector.InstantInstrumentValidation = true;
			this.instrumentSelector.Instrument = null;
			this.instrumentSelector.Location = new System.Drawing.Point(8, 0);
			this.instrumentSelector.Name = "instrumentSelector";
			this.instrumentSelector.SelectInstrumentByList = true;
			this.instrumentSelector.Size = new System.Drawing.Size(216, 96);
			this.instrumentSelector.TabIndex = 38;
			// 
			// nudQty
			// 
			this.nudQty.Location = new System.Drawing.Point(328, 23);
			this.nudQty.Maximum = new decimal(new int[] {
            100000000,
            0,
            0,
            0});
			this.nudQty.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.nudQty.MinValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
			this.nudQty.Name = "nudQty";
			this.nudQty.Size = new System.Drawing.Size(70, 22);
			this.nudQty.TabIndex = 3;
			this.nudQty.ThousandsSeparator = true;
			this.nudQty.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			// 
			// nudStopPrice
			// 
			this.nudStopPrice.Instrument = null;
			this.nudStopPrice.Location = new System.Drawing.Point(492, 23);
			this.nudStopPrice.Maximum = new decimal(new int[] {
            1316134911,
            2328,
            0,
            0});
			this.nudStopPrice.Minimum = new decimal(new int[] {
            1316134911,
            2328,
            0,
            -2147483648});
			this.nudStopPrice.Name = "nudStopPrice";
			this.nudStopPrice.Size = new System.Drawing.Size(80, 22);
			this.nudStopPrice.TabIndex = 5;
			// 
			// nudLimitPrice
			// 
			this.nudLimitPrice.Instrument = null;
			this.nudLimitPrice.Location = new System.Drawing.Point(404, 23);
			this.nudLimitPrice.Maximum = new decimal(new int[] {
            1316134911,
            2328,
            0,
            0});
			this.nudLimitPrice.Minimum = new decimal(new int[] {
            1316134911,
            2328,
            0,
            -2147483648});
			this.nudLimitPrice.Name = "nudLimitPrice";
			this.nudLimitPrice.Size = new System.Drawing.Size(80, 22);
			this.nudLimitPrice.TabIndex = 4;
			// 
			// OrderEntryPanel
			// 
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Controls.Add(this.panel3);
			this.Controls.Add(this.panel2);
			this.Name = "OrderEntryPanel";
			this.Size = new System.Drawing.Size(984, 104);
			this.Load += new System.EventHandler(this.OnLoad);
			this.Resize += new System.EventHandler(this.OrderPanel_Resize);
			this.panel2.ResumeLayout(false);
			this.panel3.ResumeLayout(false);
			this.panel3.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudQty)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudStopPrice)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudLimitPrice)).EndInit();
			this.ResumeLayout(false);

		}
        #endregion

        #region Properties
        /// <summary>
        /// Setting this swaps the OrderStatus subscription, forgets lastSubmittedOrder and rebuilds
        /// the TIF choices for the new account's mode or connection. Setting null clears the TIF
        /// list and leaves the background colour unchanged.
        /// </summary>
        private Account Account
        {
            get { return account; }
            set
            {
                if (account != null)
                    account.OrderStatus -= new OrderStatusEventHandler(account_OrderStatus);
                account = value;
                lastSubmittedOrder = null;

                // Remembers the current TIF (the selection, or the first item if none) so it can
                // be restored after the list is rebuilt.
                TimeInForce tif = TimeInForce.Day;

                if (cboTif.Items.Count > 0)
                    tif = (TimeInForce)(cboTif.SelectedItem == null ? cboTif.Items[0] : cboTif.SelectedItem);

                cboTif.Items.Clear();

                if (account != null)
                {
                    account.OrderStatus += new OrderStatusEventHandler(account_OrderStatus);

                    // Simulation accounts get Day, Gtc and Gtd, and anything other than Gtc or Gtd
                    // becomes Gtc; for example, a previous Day selection comes back as Gtc.
                    if (account.Mode == Mode.Simulation)
                    {
                        cboTif.Items.Add(TimeInForce.Day);
                        cboTif.Items.Add(TimeInForce.Gtc);
                        cboTif.Items.Add(TimeInForce.Gtd);

                        switch (tif)
                        {
                            case TimeInForce.Gtc:
                            case TimeInForce.Gtd: break;
                            default: tif = TimeInForce.Gtc; break;
                        }

					}
					else
					{
                        // Live accounts offer exactly the time-in-force values their connection
                        // reports.
                        foreach (TimeInForce timeInForce in account.Connection.TimeInForces)
                            cboTif.Items.Add(timeInForce);
					}

					// Restores the remembered TIF when the new list has it, otherwise picks the
					// first item. Either way, cboTif_SelectedIndexChanged runs and shows or hides
					// the GTD picker.
					if (cboTif.Items.Count > 0)
					{
						if (cboTif.Items.Contains(tif))
							cboTif.SelectedItem = tif;
						else
							cboTif.SelectedItem = cboTif.Items[0];
					}

					if (account.Mode == Mode.Simulation)
                        BackColor = SimulationBackColor;
                    else
                        BackColor = SystemColors.Control;
                }
            }
        }
        #endregion

        #region Accessors

        public Exchange Exchange
        {
            get { return exchange; }
            set { exchange = value; }
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// Only the current Account's events arrive here, because the Account setter moves the
        /// subscription.
        /// </summary>
        private void account_OrderStatus(object sender, OrderStatusEventArgs e)
        {
            // A terminated order stops being the cancel/modify target only if its Token matches
            // the tracked one.
            if (e.Order.TerminatedState)
            {
                if ((lastSubmittedOrder != null) && lastSubmittedOrder.Token == e.Order.Token)
                    lastSubmittedOrder = null;
            }
            else if (e.Order.OrderState == OrderState.PendingSubmit)
            {
                // A pending order is tracked only if SuperDom accepts it and it is the newest
                // entry in the account's Orders list, so older orders reporting PendingSubmit
                // don't replace it.
                if (SuperDom.SuperDom.QualifiesAsLastSubmitted(e.Order) && Account.Orders[Account.Orders.Count-1].Token == e.Order.Token)
                    lastSubmittedOrder = e.Order;
            }
        }

        /// <summary>
        /// Account.Reset is static and fires for any account; the tracked order is dropped only
        /// when its account Id matches the sender's.
        /// </summary>
        private void Account_Reset(object sender, EventArgs e)
		{
			if (lastSubmittedOrder == null) return;
			if (lastSubmittedOrder.Account.Id != ((Account)sender).Id) return;
			lastSubmittedOrder = null;
		}

		/// <summary>
		/// Handles group adds, updates and removes by name. Any item with the same name is removed
		/// first, then the group is appended again unless the operation is Remove. For example, an
		/// updated group "Swing" replaces its old entry rather than appearing twice.
		/// </summary>
		private void AccountGroup_Changed(object sender, ChangedEventArgs e)
		{
            AccountGroup removedValue = null;

            foreach (object item in cboAccount.Items)
            {
                if (item is AccountGroup)
                {
                    AccountGroup aG = (AccountGroup)item;
                    if (aG.Name == ((AccountGroup)e.Value).Name)
                    {
                        removedValue = aG;
                        break;
                    }
                }
            }

            accountsLoading = true;

            if (removedValue != null)
                cboAccount.Items.Remove(removedValue);

            AccountGroup addedValue = (AccountGroup)e.Value;

            // Groups are appended only if their name is longer than two characters and does not
            // start with "C2" in any letter case; Accounts_Account applies the same filter.
            if (e.Operation != Operation.Remove && addedValue.Name.Length > 2 && addedValue.Name.Substring(0, 2).ToUpper() != "C2")
            {
                cboAccount.Items.Insert(cboAccount.Items.Count, addedValue);
            }

            accountsLoading = false;

            // Selects the first item only when the combo shows nothing, so an existing choice
            // survives group changes.
            if (cboAccount.Items.Count > 0 && cboAccount.Text.Length == 0)
                cboAccount.SelectedItem = cboAccount.Items[0];
        }

        /// <summary>
        /// Adds each account a connection reports. The first item added also triggers a one-time
        /// load of all stored AccountGroups from the database, done under a lock on the engine.
        /// </summary>
        private void Accounts_Account(object sender, AccountEventArgs e)
		{
			accountsLoading = true;
			object o = cboAccount.SelectedItem;

			cboAccount.Items.Add(e.Account);

			if (cboAccount.Items.Count == 1)
			{
                lock (Db.Globals.Engine)
                {
                    foreach (AccountGroup accountGroup in Db.Globals.Engine.GetObjectSet(typeof(AccountGroup), string.Empty))
                    {
                        if (!cboAccount.Items.Contains(accountGroup) && accountGroup.Name.Length > 2 && accountGroup.Name.Substring(0, 2).ToUpper() != "C2")
                        {
                            cboAccount.Items.Insert(cboAccount.Items.Count, accountGroup);
                        }
                    }
                }
			}
			// The flag is cleared before the selection below, so that selection reaches
			// OnAccountSelectedIndexChanged and sets Account.
			accountsLoading = false;
			

			// A disabled combo means global simulation mode is on (see
			// Globals_GlobalSimulationModeChanged); then only a simulation account is
			// auto-selected, and only when nothing was selected before.
			if (cboAccount.Enabled)
				cboAccount.SelectedItem = (o == null ? cboAccount.Items[0] : o);
			else
			{
				if (e.Account.Mode == Mode.Simulation && o == null)
					cboAccount.SelectedItem = e.Account;
			}
		}

		private void btnBuy_Click(object sender, EventArgs e)
		{
			lblOrderType.Focus();

			// Both price fields are always passed; SelectOrderType zeroes the ones the order type
			// doesn't use, so a Market order goes out with 0/0.
			SubmitOrder(OrderAction.Buy, (double)nudLimitPrice.Value, (double)nudStopPrice.Value, (OrderType)cboOrderType.SelectedItem);
		}

		private void btnSell_Click(object sender, EventArgs e)
		{
			lblOrderType.Focus();

            SubmitOrder(OrderAction.Sell, (double)nudLimitPrice.Value, (double)nudStopPrice.Value, (OrderType)cboOrderType.SelectedItem);
		}

		/// <summary>
		/// Does nothing when no order is tracked, for example right after an instrument or account
		/// change.
		/// </summary>
		public void CancelOrder()
		{
			if (lastSubmittedOrder != null)
				lastSubmittedOrder.Cancel();
		}

		private void cboOrderType_SelectedIndexChanged(object sender, EventArgs e)
		{
			SelectOrderType((OrderType)cboOrderType.SelectedItem);
		}

		private void cboTif_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Choosing GTD shows the picker and moves its minimum to now, which keeps the expiry
			// from being set in the past.
			if ((TimeInForce)cboTif.SelectedItem == TimeInForce.Gtd)
			{
				dtpGtd.Visible = true;
				dtpGtd.MinDate = DateTime.Now;
			}
			else
				dtpGtd.Visible = false;
		}

		private void Connection_Status_Handler(object sender, ConnectionStatusEventArgs e)
        {
			// Only a Connecting-to-Connected transition subscribes to the connection's accounts.
			// Reassigning Instrument to itself reruns the stream search, so quotes start once a
			// price connection is up.
			if (e.Status == ConnectionStatus.Connected && e.OldStatus == ConnectionStatus.Connecting)
			{
				e.Connection.Accounts.Account += new AccountEventHandler(Accounts_Account);

				Instrument = Instrument;
			}
			else if (e.Status == ConnectionStatus.Disconnected)
			{
				e.Connection.Accounts.Account -= new AccountEventHandler(Accounts_Account);

				object o = cboAccount.SelectedItem;
                bool connected = false;

                ArrayList removeAccounts = new ArrayList();
                ArrayList removeAccountGroups = new ArrayList();

                // Account groups are removed only when no other connection is still in any state
                // other than Disconnected.
                foreach (Connection c in Cbi.Globals.Connections)
                    if (c != e.Connection && c.Status != ConnectionStatus.Disconnected)
                        connected = true;

				// Items to drop are collected first and removed afterwards, so the Items
				// collection is never changed while it is being enumerated.
				foreach (object o2 in cboAccount.Items)
				{
                    if (o2 is Account && ((Account)o2).Connection == e.Connection)
                        removeAccounts.Add(o2);

                    if (!connected && o2 is AccountGroup)
                        removeAccountGroups.Add(o2);
				}

                foreach (Account removeAccount in removeAccounts)
                {
                    // If the selected simulation account goes away, the simulation background
                    // colour is reset.
                    if (removeAccount.Mode == Mode.Simulation && (cboAccount.SelectedItem is Account && removeAccount == (Account)cboAccount.SelectedItem))
                        BackColor = SystemColors.Control;

                    cboAccount.Items.Remove(removeAccount);
                }

                foreach(AccountGroup removeAccount in removeAccountGroups)
                {
                    cboAccount.Items.Remove(removeAccount);
                }

                marketDataSubscribed = false;

				// Setting null and then the same instrument forces a fresh search for a market
				// data connection, because the disconnected one may have been the source.
				Instrument i = Instrument;
				Instrument = null;
				Instrument = i;

                // Keeps the previous selection if it survived the removal, otherwise falls back to
                // the first item; an empty combo clears Account.
                if (cboAccount.Items.Count > 0)
                {
                    if (o != null && cboAccount.Items.Contains(o))
                        cboAccount.SelectedItem = o;
                    else
                        cboAccount.SelectedIndex = 0;
                }
                else
                {
                    Account = null;
                    cboAccount.SelectedItem = null;
                }
			}
		}

        /// <summary>
        /// The getter reports btnBuy's style; the setter visits only this control's direct
        /// children.
        /// </summary>
        public FlatStyle FlatStyle
        {
            get { return btnBuy.FlatStyle; }
            set
            {
                foreach (Control c in Controls)
                    if (c is ButtonBase)
                        ((ButtonBase)c).FlatStyle = value;
            }
        }

        /// <summary>
        /// Pushes the font to each direct child; nested controls get it through their panel unless
        /// they set their own.
        /// </summary>
        public override Font Font
        {
            get { return base.Font; }
            set
            {
                base.Font = value;
                foreach (Control c in Controls)
                    c.Font = value;
            }
        }

        public override Color ForeColor
        {
            get { return base.ForeColor; }
            set
            {
                base.ForeColor = value;
                foreach (Control c in Controls)
                    c.ForeColor = value;
            }
        }

		/// <summary>
		/// Looks for a simulation account named "Sim101" and selects it if it exists. Then the
		/// account combo is disabled while the global mode is enabled, and enabled again when it is
		/// turned off.
		/// </summary>
		private void Globals_GlobalSimulationModeChanged(object sender, GlobalSimulationModeChangedEventArgs e)
		{
			foreach (object o in cboAccount.Items)
				if (o is Account)
				{
					Account a = (Account)o;
					if (a.Mode == Mode.Simulation && a.Name == "Sim101")
					{
						cboAccount.SelectedItem = a;
						break;
					}
				}

            lblAccount.Enabled = cboAccount.Enabled = !e.Enabled;
        }

        /// <summary>
        /// Changing the instrument drops the old stream and quote text, forgets lastSubmittedOrder,
        /// subscribes to a new stream if a suitable connection exists, and zeroes both price
        /// fields.
        /// </summary>
        public Instrument Instrument
        {
            get { return instrumentSelector.Instrument; }
            set
            {
                if (instrumentSelector.Instrument != null)
                {
                    if (marketData != null)
                        marketData.MarketDataItem -= new MarketDataItemEventHandler(OnMarketData);

					marketDataSubscribed = false;
					// Only the ask, bid and last sentinels are reset here; the daily open, high
					// and low sentinels keep their last values.
					oldAskPrice = double.MinValue;
					oldBidPrice = double.MinValue;
					oldLastPrice = double.MinValue;
                    lblAskPrice.Text = "n/a";
                    lblAskVolume.Text = "n/a";
                    lblBidPrice.Text = "n/a";
                    lblBidVolume.Text = "n/a";
                    lblLastPrice.Text = "n/a";
                    lblLastVolume.Text = "n/a";
                    lblOpenPrice.Text = "n/a";
                    lblHighPrice.Text = "n/a";
                    lblLowPrice.Text = "n/a";
                }

                lastSubmittedOrder = null;

                instrumentSelector.Instrument = value;

                if (instrumentSelector.Instrument != null && !marketDataSubscribed)
                {
					nudLimitPrice.Instrument = value;
					nudStopPrice.Instrument = value;

                    Connection c = null;

					// Takes the first connection, in the shared list's order and under its lock,
					// that offers market data, supports the instrument's type, and has a price
					// feed that is Connected or ConnectionLost. If none qualifies, marketData
					// keeps its previous reference while marketDataSubscribed stays false.
					lock (Cbi.Globals.Connections)
					{
						foreach (Connection connection in Cbi.Globals.Connections)
						{
							if (Array.IndexOf(connection.Features, Feature.MarketData) >= 0 &&
								Array.IndexOf(connection.InstrumentTypes, instrumentSelector.Instrument.MasterInstrument.InstrumentType) >= 0 &&
								(connection.PriceStatus == ConnectionStatus.Connected || connection.PriceStatus == ConnectionStatus.ConnectionLost))
							{
								c = connection;
								break;
							}
						}
					}

					if (c != null)
					{
						marketData = c.MarketDataStreams[instrumentSelector.Instrument];

						marketData.MarketDataItem += new MarketDataItemEventHandler(OnMarketData);
						marketDataSubscribed = true;
					}
				}

                // Zero prices let OnRealTimeDataUpdated refill the active price fields with the
                // new instrument's last price.
                nudLimitPrice.Value = nudLimitPrice.Value = new decimal(0);
                nudStopPrice.Value = nudStopPrice.Value = new decimal(0);
            }
        }

        /// <summary>
        /// Does nothing without a tracked order; otherwise PriceLadder performs the change using
        /// the current stream and the given modifyType.
        /// </summary>
        public void ModifyOrderPrice(int modifyType)
        {
            if (lastSubmittedOrder != null)
                PriceLadder.ModifyOrderPrice(marketData, modifyType, lastSubmittedOrder);
        }

        private void OnAccountSelectedIndexChanged(object sender, EventArgs e)
        {
            // Index -1 and changes made while accountsLoading is set are ignored.
            if (cboAccount.SelectedIndex == -1 || accountsLoading)
                return;

            if (cboAccount.SelectedItem is Account)
            {
                accountGroup = null;

                // Reselecting the current account returns early, which keeps lastSubmittedOrder
                // and the TIF choice.
                if (Account != null && Account.Equals(cboAccount.SelectedItem))
                    return;
                Account = (Account)cboAccount.SelectedItem;
            }
            else
            {
                Account pickedAccount = null;
                accountGroup = (AccountGroup)cboAccount.SelectedItem;

                // A group resolves to the first member whose live account exists and is not in
                // simulation mode; that live account becomes Account.
                foreach (Account account in accountGroup.Accounts)
                {
                    pickedAccount = EntryParameters.GetLiveAccountByAccountGroupAccount(account);
                    if (pickedAccount != null && pickedAccount.Mode != Mode.Simulation)
                    {
                        Account = pickedAccount;
                        break;
                    }
                }

                // pickedAccount holds the last lookup result. If it is null or differs from
                // Account, the combo is moved back to Account, which re-enters this handler
                // through the account branch and clears accountGroup.
                if (pickedAccount == null || (Account != null && pickedAccount.Id != Account.Id))
                    cboAccount.SelectedItem = Account;
            }


            if (Account != null && Instrument != null)
            {
                // The quantity control is set from the instrument together with the account
                // connection's options, and only when both are known.
                nudQty.SetInstrumentProvider(Instrument, Account.Connection.Options);
            }
        }

		private void OnInstrumentSelected(object sender, InstrumentNotifyEventArgs e)
        {
            Instrument = e.Instrument;
            if (Account != null && Instrument != null)
            {
                nudQty.SetInstrumentProvider(Instrument, Account.Connection.Options);
            }
        }

        /// <summary>
        /// Prefers the first non-simulation account already listed. The OCO box stays usable only
        /// with the AdvancedStrategyManagement licence. RealTimeDataUpdated is static, so Dispose
        /// removes this handler.
        /// </summary>
        private void OnLoad(object sender, EventArgs e)
        {
			foreach (object o in cboAccount.Items)
				if (o is Account && ((Account)o).Mode != Mode.Simulation)
				{
					cboAccount.SelectedItem = o;
					break;
				}

            if (Array.IndexOf(Cbi.License.LicensedFeatures, LicensedFeature.AdvancedStrategyManagement) < 0)
                txtOca.Enabled = false;

            Connection.RealTimeDataUpdated += new EventHandler(OnRealTimeDataUpdated);
        }

		/// <summary>
		/// Attached only so the stream has a subscriber; the labels are refreshed from marketData
		/// in OnRealTimeDataUpdated.
		/// </summary>
		private void OnMarketData(object sender, MarketDataEventArgs e)
		{
		}

        /// <summary>
        /// Runs on every real-time update but is skipped while hidden, while the UI is globally
        /// disabled, or with no stream. It refreshes at most once per uiUpdateMilliSeconds: an
        /// update at 10:00:00.000 sets the next allowed time to 10:00:00.250, and updates before
        /// then return early.
        /// </summary>
        private void OnRealTimeDataUpdated(object sender, EventArgs e)
        {
            if (!Visible || VeltaLia.Gui.Globals.UIDisabled || marketData == null)
                return;
            if (DateTime.Now < uiUpdateNext)
                return;
            uiUpdateNext = DateTime.Now.AddMilliseconds(uiUpdateMilliSeconds);

            if (marketData.Ask == null)
                lblAskPrice.Text = lblAskVolume.Text = "n/a";
            else
            {
                if (marketData.Ask.Price != oldAskPrice)
                {
                    // The price cell turns Honeydew when the price rose against the last shown
                    // value and LavenderBlush when it fell; text and colour change only when the
                    // price changes, while volume is written on every pass.
                    lblAskPrice.BackColor = marketData.Ask.Price > oldAskPrice ? Color.Honeydew : Color.LavenderBlush;

                    lblAskPrice.Text = marketData.Instrument.MasterInstrument.FormatPrice(marketData.Ask.Price, Cbi.Globals.CurrentCulture);
                    oldAskPrice = marketData.Ask.Price;
                }

                lblAskVolume.Text = Globals.FormatQuantity(marketData.Ask.Volume, true);
            }

            if (marketData.Bid == null)
                lblBidPrice.Text = lblBidVolume.Text = "n/a";
            else
            {
                if (marketData.Bid.Price != oldBidPrice)
                {
                    lblBidPrice.BackColor = marketData.Bid.Price > oldBidPrice ? Color.Honeydew : Color.LavenderBlush;

                    lblBidPrice.Text = marketData.Instrument.MasterInstrument.FormatPrice(marketData.Bid.Price, Cbi.Globals.CurrentCulture);
                    oldBidPrice = marketData.Bid.Price;
                }

                lblBidVolume.Text = Globals.FormatQuantity(marketData.Bid.Volume, true);
            }

            if (marketData.Last == null)
                lblLastPrice.Text = lblLastVolume.Text = "n/a";
            else
            {
                if (marketData.Last.Price != oldLastPrice)
                {
                    lblLastPrice.BackColor = marketData.Last.Price > oldLastPrice ? Color.Honeydew : Color.LavenderBlush;

                    lblLastPrice.Text = marketData.Instrument.MasterInstrument.FormatPrice(marketData.Last.Price, Cbi.Globals.CurrentCulture);
                    oldLastPrice = marketData.Last.Price;
                }

                lblLastVolume.Text = Globals.FormatQuantity(marketData.Last.Volume, true);
                // The last price fills any active price field still at zero for the selected order
                // type; a value the trader typed is never overwritten.
                switch ((OrderType)cboOrderType.SelectedItem)
                {
                    case OrderType.Limit:
                        if (nudLimitPrice.Value == 0)
                            nudLimitPrice.Value = nudLimitPrice.Value = (decimal)marketData.Last.Price;
                        break;
                    case OrderType.Stop:
                        if (nudStopPrice.Value == 0)
                            nudStopPrice.Value = nudStopPrice.Value = (decimal)marketData.Last.Price;
                        break;
                    case OrderType.StopLimit:
                        if (nudLimitPrice.Value == 0)
                            nudLimitPrice.Value = nudLimitPrice.Value = (decimal)marketData.Last.Price;
                        if (nudStopPrice.Value == 0)
                            nudStopPrice.Value = nudStopPrice.Value = (decimal)marketData.Last.Price;
                        break;
                }
            }

            // The daily high, low and open only update their text; unlike bid, ask and last, they
            // get no colour.
            if (marketData.DailyHigh == null)
                lblHighPrice.Text = "n/a";
            else if (marketData.DailyHigh.Price != oldHighPrice)
            {
                lblHighPrice.Text = marketData.Instrument.MasterInstrument.FormatPrice(marketData.DailyHigh.Price, Cbi.Globals.CurrentCulture);
                oldHighPrice = marketData.DailyHigh.Price;
            }

            if (marketData.DailyLow == null)
                lblLowPrice.Text = "n/a";
            else if (marketData.DailyLow.Price != oldLowPrice)
            {
                lblLowPrice.Text = marketData.Instrument.MasterInstrument.FormatPrice(marketData.DailyLow.Price, Cbi.Globals.CurrentCulture);
                oldLowPrice = marketData.DailyLow.Price;
            }

            if (marketData.Opening == null)
                lblOpenPrice.Text = "n/a";
            else if (marketData.Opening.Price != oldOpenPrice)
            {
                lblOpenPrice.Text = marketData.Instrument.MasterInstrument.FormatPrice(marketData.Opening.Price, Cbi.Globals.CurrentCulture);
                oldOpenPrice = marketData.Opening.Price;
            }
        }

        private void OrderPanel_Resize(object sender, EventArgs e)
        {
            // panel3 starts at x=168, so on a 984-wide control it is 816 wide.
            panel3.Width = Width - panel3.Location.X;
        }

		private void panel3_Paint(object sender, PaintEventArgs e)
		{
			// Tooltips are switched on or off from the global setting on every repaint of panel3,
			// so a settings change takes effect on the next paint.
			toolTip1.Active = Globals.ShowToolTips;
		}

        /// <summary>
        /// Enables only the price fields the order type uses and zeroes the others. Limit and Stop
        /// prefill their field from the last price of the stream on the selected account's
        /// connection, which can be a different connection from the one behind marketData. With no
        /// instrument, account or last price, the field keeps its value.
        /// </summary>
        private void SelectOrderType(OrderType orderType)
        {
            switch (orderType)
            {
                case OrderType.Market:
                {
                    lblLimitPrice.Enabled = false;
                    lblStopPrice.Enabled = false;
                    nudLimitPrice.Enabled = false;
                    nudStopPrice.Enabled = false;
                    
					nudLimitPrice.Value = nudLimitPrice.Value = 0;
					nudLimitPrice.Value = nudLimitPrice.Value = 0;
                    nudStopPrice.Value = nudStopPrice.Value = 0;
                    nudStopPrice.Value = nudStopPrice.Value = 0;

                    break;
                }
                case OrderType.Limit:
                {
                    lblLimitPrice.Enabled = true;
                    lblStopPrice.Enabled = false;
                    nudLimitPrice.Enabled = true;
                    if (Instrument != null && Account != null && Account.Connection.MarketDataStreams[Instrument].Last != null)
						nudLimitPrice.Value = nudLimitPrice.Value = (decimal)Account.Connection.MarketDataStreams[Instrument].Last.Price;

                    nudStopPrice.Enabled = false;
                    nudStopPrice.Value = nudStopPrice.Value = 0;
                    nudStopPrice.Value = nudStopPrice.Value = 0;

                    break;
                }
                case OrderType.Stop:
                {
                    lblLimitPrice.Enabled = false;
                    lblStopPrice.Enabled = true;
                    nudLimitPrice.Enabled = false;
                    nudLimitPrice.Value = nudLimitPrice.Value = 0;
                    nudLimitPrice.Value = nudLimitPrice.Value = 0;
                    nudStopPrice.Enabled = true;
                    if (Instrument != null && Account != null && Account.Connection.MarketDataStreams[Instrument].Last != null)
                        nudStopPrice.Value = nudStopPrice.Value = (decimal)Account.Connection.MarketDataStreams[Instrument].Last.Price;

                    break;
                }
                case OrderType.StopLimit:
                {
                    lblLimitPrice.Enabled = true;
                    lblStopPrice.Enabled = true;
                    nudLimitPrice.Enabled = true;
                    if (Instrument != null && Account != null && Account.Connection.MarketDataStreams[Instrument].Last != null)
						nudLimitPrice.Value = nudLimitPrice.Value = (decimal)Account.Connection.MarketDataStreams[Instrument].Last.Price;

                    nudStopPrice.Enabled = true;
                    if (Instrument != null && Account != null && Account.Connection.MarketDataStreams[Instrument].Last != null)
                        nudStopPrice.Value = nudStopPrice.Value = (decimal)Account.Connection.MarketDataStreams[Instrument].Last.Price;

                    break;
                }
            }
        }

        /// <summary>
        /// If the control is currently painted in the simulation colour, it is repainted with the
        /// new colour right away.
        /// </summary>
        public Color SimulationBackColor
        {
            get { return simulationBackColor; }
            set
            {
                if (BackColor == SimulationBackColor)
                    BackColor = value;
                simulationBackColor = value;
            }
        }

        /// <summary>
        /// Hot-key entry point; it returns silently without an instrument or account. Market orders
        /// go straight through. Other types need a positive Ask or Bid, as chosen by price, and
        /// only Ask or Bid is used. priceOffset counts ticks and plus sets its sign. Example: ask
        /// 100.00, tick 0.25, priceOffset 2, plus true gives 100.50.
        /// </summary>
        public void SubmitOrder(OrderAction action, double limitOffset, bool plus, MarketDataType price, double priceOffset, OrderType orderType)
        {
            if (Instrument == null || Account == null)
                return;

            if (orderType == OrderType.Market)
            {
                LogEventArgs.ProcessEventArgs(new LogEventArgs("Hot Key Order Control Center", LogLevel.Information, LogCategory.Order));
                SubmitOrder(action, 0, 0, OrderType.Market);
                return;
            }

            double p = 0;

            if (price == MarketDataType.Ask && marketData != null && marketData.Ask != null && marketData.Ask.Price > 0)
                p = marketData.Ask.Price;
            else if (price == MarketDataType.Bid && marketData != null && marketData.Bid != null && marketData.Bid.Price > 0)
                p = marketData.Bid.Price;

            if (p > 0)
            {
                LogEventArgs.ProcessEventArgs(new LogEventArgs("Hot Key Order Control Center", LogLevel.Information, LogCategory.Order));
                priceOffset = Instrument.MasterInstrument.TickSize * (priceOffset * (plus ? 1 : -1));

                if (orderType == OrderType.Limit)
                    SubmitOrder(action, p + priceOffset, 0, OrderType.Limit);
                else if (orderType == OrderType.Stop)
                    SubmitOrder(action, 0, p + priceOffset, OrderType.Stop);
                else
                    SubmitOrder(action, p + priceOffset + (Instrument.MasterInstrument.TickSize * (limitOffset*(action == OrderAction.Buy ? 1 : -1))), p + priceOffset, OrderType.StopLimit);
            }
        }

        /// <summary>
        /// Checks the instrument, then the account, then the licence, stopping at the first failure
        /// with a message box. It then asks for confirmation when enabled and submits either to
        /// Account or to each live account of accountGroup.
        /// </summary>
        private void SubmitOrder(OrderAction action, double limitPrice, double stopPrice, OrderType orderType)
        {
            if (Instrument == null)
            {
                MessageBox.Show("Invalid instrument", "Order Entry", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            if (Account == null)
            {
                MessageBox.Show("Select a valid account.", "Order Entry", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

			// A SimulationOnly licence may place orders only on simulation accounts.
			if (Cbi.License.LicenseType == LicenseType.SimulationOnly && Account.Mode != Mode.Simulation)
			{
				MessageBox.Show("You can't place orders on a live account using your "+ Cbi.Globals.ProductName+ " simulation license. Please visit "+ Cbi.Globals.WebSite +" if you wish to subscribe to "+ Cbi.Globals.ProductName+ ".", "Insufficient license", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			Focus();

			if (Order.ConfirmOrderPlacement)
			{
				ConfirmOrderSubmission cos = new ConfirmOrderSubmission();
				cos.SetOrderInfo(Instrument, (int)nudQty.Value, action, orderType, limitPrice, stopPrice);
			
				// Any answer except Yes cancels the submission.
				if (cos.ShowDialog() != DialogResult.Yes)
					return;
			}

			if (accountGroup == null)
			{
                LogEventArgs.ProcessEventArgs(new LogEventArgs("Submitting order without strategy...", LogLevel.Information, LogCategory.Order));

                // Quantity is the up-down value cast to int, at least 1 because of the control's
                // minimum. The TIF comes from cboTif, so a TIF must be selected.
                Order order = Account.CreateOrder(Instrument, action, orderType, (TimeInForce)cboTif.SelectedItem, (int)nudQty.Value, limitPrice, stopPrice, txtOca.Text, string.Empty, OrderEntry.Manual);
				
				if (order.TimeInForce == TimeInForce.Gtd)
					order.Gtd = new DateTime(dtpGtd.Value.Year, dtpGtd.Value.Month, dtpGtd.Value.Day, dtpGtd.Value.Hour, dtpGtd.Value.Minute, 0);

				order.Submit();
                // The OCO text is cleared after submitting, so the next order does not join the
                // same group by accident.
                txtOca.Text = "";
            }
			else
			{
                LogEventArgs.ProcessEventArgs(new LogEventArgs("Submitting orders without strategy across account group...", LogLevel.Information, LogCategory.Order));

                Account pickedAccount = null;
				foreach (Account a in accountGroup.Accounts)
				{
					// Each group member is mapped to its live account; members without one are
					// logged and skipped, and the rest are still submitted.
					pickedAccount = EntryParameters.GetLiveAccountByAccountGroupAccount(a);

					if (pickedAccount == null)
					{
                        LogEventArgs.ProcessEventArgs(new LogEventArgs("Account " + a.Name + " of account group " + accountGroup.Name + " is not connected, can't place order.", LogLevel.Warning, LogCategory.Order));
                        continue;
					}

					// Every order in the group gets the same quantity, prices, TIF and OCO text.
					Order order = pickedAccount.CreateOrder(Instrument, action, orderType, (TimeInForce)cboTif.SelectedItem, (int)nudQty.Value, limitPrice, stopPrice, txtOca.Text, string.Empty, OrderEntry.Manual);				

					if (order.TimeInForce == TimeInForce.Gtd)
						order.Gtd = new DateTime(dtpGtd.Value.Year, dtpGtd.Value.Month, dtpGtd.Value.Day, dtpGtd.Value.Hour, dtpGtd.Value.Minute, 0);

					order.Submit();	
				}
				
				txtOca.Text = "";
			}
        }
        #endregion
    }
}
