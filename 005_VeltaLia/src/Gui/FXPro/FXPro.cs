/*
 * Runs a single-instrument currency trading window. It shows the bid and ask split into figure,
 * pip and sub-pip parts, along with the spread, a tick-direction arrow, the position, the average
 * entry and the PnL, next to an order grid and a level-II depth view. Orders come from buttons,
 * hot keys and prices picked in the depth view. The Account and Instrument setters are the hubs:
 * they swap event subscriptions and the market data stream, clear state tied to the old selection,
 * and call ResetDisplay to rebuild from the account. Quotes are polled in OnRealTimeDataUpdated,
 * not pushed per tick. Every order passes through the SubmitOrder overloads into
 * CreateOrderAndStrategy. Most order settings live in the EntryParameters control, which is kept
 * in step with this window's boxes in both directions.
 */
namespace VeltaLia.Gui.FXPro
{
    #region Using declarations
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Xml.Serialization;
    using System.Xml;
    using VeltaLia.Cbi;
    using VeltaLia.Data;
    using VeltaLia.Gui.Chart;
    using VeltaLia.Gui.Design;
    using VeltaLia.Gui.Level2;
    using VeltaLia.Gui.BasicEntry;
    using VeltaLia.Gui.SuperDom;
    using VeltaLia.Strategy;
    #endregion

    /// <summary>
    /// Standalone window for managing the selected FX instrument
    /// </summary>
    [TypeConverter(typeof(FXProConverter))]
    public class FXPro : System.Windows.Forms.Form, ICloneable, IWorkspacePersistance, VeltaLia.Gui.Chart.IInstrumentProvider, IHotKeyProcessor
    {
        #region Variables
        private System.ComponentModel.IContainer components;
        private VeltaLia.Gui.BasicEntry.BasicEntryWindowOrderGrid grdOrders;
        private VeltaLia.Gui.Level2.Level2Control level2Control;
		internal System.Windows.Forms.Button btnClose;
		internal System.Windows.Forms.Button btnSellMarket;
		internal System.Windows.Forms.Button btnBuyMarket;
		internal System.Windows.Forms.Button btnBuyBid;
		internal System.Windows.Forms.Button btnSellAsk;
		private System.Windows.Forms.Label lblLimitPrice;
		private System.Windows.Forms.Label lblStopPrice;
		private System.Windows.Forms.ComboBox cboOrderType;
        private PriceUpDown nudStopPrice;
		private System.Windows.Forms.Label lblOrderType;
        private PriceUpDown nudLimitPrice;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label lblAskVolume;
		private System.Windows.Forms.Label lblBidVolume;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label lblAskSubPip;
		private System.Windows.Forms.Label lblAskPrice;
		private System.Windows.Forms.Label lblAskPip;
		private System.Windows.Forms.Label lblBidSubPip;
		private System.Windows.Forms.Label lblBidPrice;
		private System.Windows.Forms.Label lblBidPip;
		private System.Windows.Forms.Label lblProfitLoss;
		private System.Windows.Forms.Label lblAverageEntry;
		private System.Windows.Forms.Label lblPosition;
		private System.Windows.Forms.Label label6;
        internal QuantityUpDown nudQuantity;
		private System.Windows.Forms.Label label5;
		internal System.Windows.Forms.ComboBox cboAccount;
		private System.Windows.Forms.Button btnSelectStrategy;
		private System.Windows.Forms.ComboBox cboStrategy;
		private System.Windows.Forms.Label label4;
		internal System.Windows.Forms.Label lblInstrument;
		internal System.Windows.Forms.ComboBox cboInstrument;
		private System.Windows.Forms.SplitContainer splOrdersLevels;
		private System.Windows.Forms.ContextMenuStrip contextMenuStrip;
		private System.Windows.Forms.ToolStripMenuItem mnuShowLevel2;
		private System.Windows.Forms.Panel pnlOrderEntry;
		private System.Windows.Forms.ToolStripMenuItem mnuAlwaysOnTop;
		private System.Windows.Forms.ToolStripMenuItem mnuCloseAtTime;
		private System.Windows.Forms.ToolStripMenuItem mnuOcoOrder;
		private System.Windows.Forms.ToolStripMenuItem mnuSimulatedOrder;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripMenuItem mnuCancelAllOrders;
        private System.Windows.Forms.ToolStripMenuItem mnuFlattenEverything;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		private System.Windows.Forms.ToolStripMenuItem mnuProperties;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.Label lblSimOrder;
        private System.Windows.Forms.Label lblOco;
        private System.Windows.Forms.Panel pnlBottom;
        private System.Windows.Forms.ToolStripSeparator sepAddRemoveTarget;
        private System.Windows.Forms.ToolStripMenuItem mnuAddTarget;
        private System.Windows.Forms.ToolStripMenuItem mnuRemoveTarget;
        private System.Windows.Forms.Button btnBreakeven;
        private Label lblSpread;
        private Label lblArrow;

        /// <summary>
        /// Checked by OnAccountChanged; while it is true, a selection change in the account box
        /// does not reach the Account setter.
        /// </summary>
        private bool              accountsLoading             = false;
		private bool              advancedOptions             = false;
        /// <summary>
        /// Raised while code fills or selects items in the instrument box, so OnInstrumentChanged
        /// does not call the Instrument setter again in the middle of that work.
        /// </summary>
        private bool              instrumentsLoading          = false;
        /// <summary>
        /// Static, so it is shared by all FX Pro windows: OnLoad writes the license log entry once
        /// per process, not once per window.
        /// </summary>
        private static bool       logged                      = false;
        /// <summary>
        /// Direction of the last ask change, set in OnRealTimeDataUpdated and read by OnArrowPaint
        /// to choose the green up arrow or the red down arrow.
        /// </summary>
        private bool              upTick                      = false;

		/// <summary>
		/// These defaults match the colors the designer gives the buttons; OnMouseLeave puts these
		/// fields back after the hover highlight.
		/// </summary>
		private Color             actionColor                 = Color.AntiqueWhite;
		private Color             buyColor                    = Color.Honeydew;
		private Color             highlightColor              = Color.PaleGoldenrod;
		private Color             sellColor                   = Color.LavenderBlush;
        private Color             simulationBackColor         = Color.SlateGray;
        /// <summary>
        /// In this default mode the position label, the PnL, Close, Reverse and the close-position
        /// hot key act on the selected ATM strategy when it holds a position, and changing strategy
        /// drops the tracked last order.
        /// </summary>
        private AtmStrategySelectionMode atmStrategySelectionMode     = AtmStrategySelectionMode.SelectActiveAtmStrategyOnOrderSubmission;

		private CalculationMode   parameterType               = CalculationMode.Ticks;
        private Currency          currency                    = Currency.UsDollar;
        /// <summary>
        /// Dialog that owns the EntryParameters control. The constructor points both at this
        /// window. Quantity, OCO, simulated orders, time in force, account group and exit strategy
        /// are all read from that control, not from fields here.
        /// </summary>
        private FXProEntryParameters fxProEntryParameters     = new FXProEntryParameters();
		private InstrumentList    defaultInstrumentList       = null;
		private int               scaleQuantity               = 0;
        private int               simulatedOrderVolumeTrigger = 0;
        private bool              showRealizedProfitLoss      = false;
		private bool              useStopMarket               = true;
        private LinkButton        linkButton;
		/// <summary>
		/// Stream of the current instrument taken from the first suitable connection. It is null
		/// when there is no instrument, no account or no such connection, which blanks the spread
		/// and makes the bid/ask buttons and price hot keys do nothing.
		/// </summary>
		private MarketData        marketData                  = null;
        /// <summary>
        /// Target of the cancel and price-modify hot keys. OnOrderStatus and ResetDisplay set it.
        /// It is cleared when the order terminates, when the account or instrument changes, or when
        /// the selected strategy changes in the default mode.
        /// </summary>
        private Order             lastSubmittedOrder          = null;
		/// <summary>
		/// Non-null while a reverse entry is outstanding; Reverse refuses to start another one
		/// until OnOrderStatus sees this order terminate.
		/// </summary>
		private Order             reverseOrder                = null;
        private PerformanceUnit   performanceUnit             = PerformanceUnit.Points;
		/// <summary>
		/// Account position of the current instrument as last given to UpdatePosition; null means
		/// flat.
		/// </summary>
		private Position          position                    = null;
        /// <summary>
        /// Values last drawn on screen. MinValue makes the first quote after an instrument change
        /// always differ, so it is always drawn.
        /// </summary>
        private double            oldAskPrice                 = double.MinValue;
		private long              oldAskVolume                = long.MinValue;
		private double            oldBidPrice                 = double.MinValue;
		private long              oldBidVolume                = long.MinValue;
		internal AtmStrategy      strategy                    = null;
		/// <summary>
		/// Earliest time the next quote redraw may run. With uiUpdateMilliSeconds at 250, the
		/// display refreshes at most four times a second however often data arrives.
		/// </summary>
		private DateTime          uiUpdateNext                = Globals.MinDate;
        private double            oldLastPrice                = double.MinValue;
        private int               uiUpdateMilliSeconds        = 250;
        /// <summary>
        /// Created in OnLoad with a name made unique by a new GUID, unless a value was set before
        /// the form loaded.
        /// </summary>
        private WorkspaceOptions  workspaceOptions            = null;

        /// <summary>
        /// Closed polygons in the arrow label's pixel space: a head 14 pixels wide over a shaft
        /// from x 18 to 22, tip at (20,0) for up and (20,20) for down. The first point is repeated
        /// to close the outline.
        /// </summary>
        private Point[]           arrowPointsUp   = { new Point(20, 0), new Point(27,7), new Point(22, 7), new Point(22, 20), new Point(18, 20), new Point(18, 7), new Point(13, 7), new Point(20, 0) };
        private Point[]           arrowPointsDown = { new Point(20, 20), new Point(13, 13), new Point(18, 13), new Point(18, 0), new Point(22, 0), new Point(22, 13), new Point(27, 13), new Point(20, 20) };
        #endregion

        /// <summary cref="FXPro..dtor">
        /// Clean up any resources being used
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Both are class-level events, so without these lines they would keep calling into
            // this form after it is disposed.
            Connection.RealTimeDataUpdated -= new EventHandler(OnRealTimeDataUpdated);
            StrategyBase.StatusChanged     -= new StatusChangedEventHandler(OnStrategyStatus);

            if (disposing && (this.components != null)) this.components.Dispose();
            base.Dispose(disposing);

            // Going through the setter detaches the account, position and order handlers from the
            // current account.
            Account = null;

            // Clearing the instrument also detaches the market data handler from its stream; this
            // step is skipped while the application is exiting.
            if (!VeltaLia.Gui.Globals.ApplicationExiting)
                Instrument = null;

        }

        /// <summary>
        /// This method is called by the Form Designer to set all point-and-click designer options.
        /// Modifying the contents of this method within the code editor may cause unpredictable behavior.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FXPro));
            this.components = new System.ComponentModel.Container();
            this.btnClose = new System.Windows.Forms.Button();
            this.btnSellMarket = new System.Windows.Forms.Button();
            this.btnBuyMarket = new System.Windows.Forms.Button();
            this.btnBuyBid = new System.Windows.Forms.Button();
            this.btnSellAsk = new System.Windows.Forms.Button();
            this.lblLimitPrice = new System.Windows.Forms.Label();
            this.lblStopPrice = new System.Windows.Forms.Label();
            this.cboOrderType = new System.Windows.Forms.ComboBox();
            this.lblOrderType = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label6 = new System.Windows.Forms.Label();
            this.lblAskVolume = new System.Windows.Forms.Label();
            this.lblBidVolume = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.lblAskSubPip = new System.Windows.Forms.Label();
            this.lblAskPrice = new System.Windows.Forms.Label();
            this.lblAskPip = new System.Windows.Forms.Label();
            this.lblBidSubPip = new System.Windows.Forms.Label();
            this.lblBidPrice = new System.Windows.Forms.Label();
            this.lblBidPip = new System.Windows.Forms.Label();
            this.lblProfitLoss = new System.Windows.Forms.Label();
            this.lblAverageEntry = new System.Windows.Forms.Label();
            this.lblPosition = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.cboAccount = new System.Windows.Forms.ComboBox();
            this.btnSelectStrategy = new System.Windows.Forms.Button();
            this.cboStrategy = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.lblInstrument = new System.Windows.Forms.Label();
            this.cboInstrument = new System.Windows.Forms.ComboBox();
            this.splOrdersLevels = new System.Windows.Forms.SplitContainer();
            this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mnuAlwaysOnTop = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuShowLevel2 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuCloseAtTime = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuOcoOrder = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuSimulatedOrder = new System.Windows.Forms.ToolStripMenuItem();
            this.sepAddRemoveTarget = new System.Windows.Forms.ToolStripSeparator();
            this.mnuAddTarget = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuRemoveTarget = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuCancelAllOrders = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuFlattenEverything = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuProperties = new System.Windows.Forms.ToolStripMenuItem();
            this.pnlOrderEntry = new System.Windows.Forms.Panel();
            this.lblArrow = new System.Windows.Forms.Label();
            this.lblSpread = new System.Windows.Forms.Label();
            this.pnlBottom = new System.Windows.Forms.Panel();
            this.btnBreakeven = new System.Windows.Forms.Button();
            this.lblSimOrder = new System.Windows.Forms.Label();
            this.lblOco = new System.Windows.Forms.Label();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.nudQuantity = new QuantityUpDown();
            this.nudLimitPrice = new PriceUpDown();
            this.nudStopPrice = new PriceUpDown();
            this.grdOrders = new VeltaLia.Gui.BasicEntry.BasicEntryWindowOrderGrid();
            this.level2Control = new VeltaLia.Gui.Level2.Level2Control();
            this.groupBox1.SuspendLayout();
            this.splOrdersLevels.Panel1.SuspendLayout();
            this.splOrdersLevels.Panel2.SuspendLayout();
            this.splOrdersLevels.SuspendLayout();
            this.contextMenuStrip.SuspendLayout();
            this.pnlOrderEntry.SuspendLayout();
            this.pnlBottom.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudQuantity)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudLimitPrice)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudStopPrice)).BeginInit();
            this.SuspendLayout();
            // 
            // btnClose
            // 
            this.btnClose.BackColor = System.Drawing.Color.AntiqueWhite;
            this.btnClose.Location = new System.Drawing.Point(340, 137);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(80, 40);
            this.btnClose.TabIndex = 23;
            this.btnClose.Text = "CLOSE";
            this.toolTip.SetToolTip(this.btnClose, "Closes a position (left click) " +
        "or strategy (middle click)");
            this.btnClose.UseVisualStyleBackColor = false;
            this.btnClose.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnCloseMouseDown);
            // 
            // btnSellMarket
            // 
            this.btnSellMarket.BackColor = System.Drawing.Color.LavenderBlush;
            this.btnSellMarket.Location = new System.Drawing.Point(225, 16);
            this.btnSellMarket.Name = "btnSellMarket";
            this.btnSellMarket.Size = new System.Drawing.Size(80, 40);
            this.btnSellMarket.TabIndex = 15;
            this.btnSellMarket.Text = "SELL";
            this.toolTip.SetToolTip(this.btnSellMarket, "Place a sell order");
            this.btnSellMarket.UseVisualStyleBackColor = false;
            this.btnSellMarket.Click += new System.EventHandler(this.OnSellClicked);
            // 
            // btnBuyMarket
            // 
            this.btnBuyMarket.BackColor = System.Drawing.Color.Honeydew;
            this.btnBuyMarket.Location = new System.Drawing.Point(104, 16);
            this.btnBuyMarket.Name = "btnBuyMarket";
            this.btnBuyMarket.Size = new System.Drawing.Size(80, 40);
            this.btnBuyMarket.TabIndex = 14;
            this.btnBuyMarket.Text = "BUY";
            this.toolTip.SetToolTip(this.btnBuyMarket, "Place a buy order");
            this.btnBuyMarket.UseVisualStyleBackColor = false;
            this.btnBuyMarket.Click += new System.EventHandler(this.OnBuyClicked);
            // 
            // btnBuyBid
            // 
            this.btnBuyBid.BackColor = System.Drawing.Color.Honeydew;
            this.btnBuyBid.Location = new System.Drawing.Point(13, 16);
            this.btnBuyBid.Name = "btnBuyBid";
            this.btnBuyBid.Size = new System.Drawing.Size(80, 40);
            this.btnBuyBid.TabIndex = 13;
            this.btnBuyBid.Text = "BID";
            this.toolTip.SetToolTip(this.btnBuyBid, "Place a buy limit order at the best bid");
            this.btnBuyBid.UseVisualStyleBackColor = false;
            this.btnBuyBid.Click += new System.EventHandler(this.OnBuyBidClicked);
            // 
            // btnSellAsk
            // 
            this.btnSellAsk.BackColor = System.Drawing.Color.LavenderBlush;
            this.btnSellAsk.Location = new System.Drawing.Point(316, 16);
            this.btnSellAsk.Name = "btnSellAsk";
            this.btnSellAsk.Size = new System.Drawing.Size(80, 40);
            this.btnSellAsk.TabIndex = 16;
            this.btnSellAsk.Text = "OFFER";
            this.toolTip.SetToolTip(this.btnSellAsk, "Place a sell limit order at best ask");
            this.btnSellAsk.UseVisualStyleBackColor = false;
            this.btnSellAsk.Click += new System.EventHandler(this.OnSellAskClicked);
            // 
            // lblLimitPrice
            // 
            this.lblLimitPrice.Location = new System.Drawing.Point(117, 69);
            this.lblLimitPrice.Name = "lblLimitPrice";
            this.lblLimitPrice.Size = new System.Drawing.Size(80, 24);
            this.lblLimitPrice.TabIndex = 15;
            this.lblLimitPrice.Text = "Limit Price:";
            this.lblLimitPrice.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblStopPrice
            // 
            this.lblStopPrice.Location = new System.Drawing.Point(217, 69);
            this.lblStopPrice.Name = "lblStopPrice";
            this.lblStopPrice.Size = new System.Drawing.Size(82, 24);
            this.lblStopPrice.TabIndex = 17;
            this.lblStopPrice.Text = "Stop Price:";
            this.lblStopPrice.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // cboOrderType
            // 
            this.cboOrderType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboOrderType.Items.AddRange(new object[] {
            "Limit",
            "Market",
            "Stop",
            "StopLimit"});
            this.cboOrderType.Location = new System.Drawing.Point(17, 93);
            this.cboOrderType.Name = "cboOrderType";
            this.cboOrderType.Size = new System.Drawing.Size(92, 24);
            this.cboOrderType.Sorted = true;
            this.cboOrderType.TabIndex = 17;
            this.cboOrderType.SelectedIndexChanged += new System.EventHandler(this.OnOrderTypeChanged);
            // 
            // lblOrderType
            // 
            this.lblOrderType.Location = new System.Drawing.Point(17, 69);
            this.lblOrderType.Name = "lblOrderType";
            this.lblOrderType.Size = new System.Drawing.Size(88, 24);
            this.lblOrderType.TabIndex = 19;
            this.lblOrderType.Text = "Order Type:";
            this.lblOrderType.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.btnBuyMarket);
            this.groupBox1.Controls.Add(this.lblLimitPrice);
            this.groupBox1.Controls.Add(this.label6);
            this.groupBox1.Controls.Add(this.btnSellMarket);
            this.groupBox1.Controls.Add(this.nudQuantity);
            this.groupBox1.Controls.Add(this.lblStopPrice);
            this.groupBox1.Controls.Add(this.nudLimitPrice);
            this.groupBox1.Controls.Add(this.cboOrderType);
            this.groupBox1.Controls.Add(this.lblOrderType);
            this.groupBox1.Controls.Add(this.nudStopPrice);
            this.groupBox1.Controls.Add(this.btnBuyBid);
            this.groupBox1.Controls.Add(this.btnSellAsk);
            this.groupBox1.Location = new System.Drawing.Point(24, 3);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(409, 123);
            this.groupBox1.TabIndex = 20;
            this.groupBox1.TabStop = false;
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(317, 69);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(48, 23);
            this.label6.TabIndex = 34;
            this.label6.Text = "Qty:";
            this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblAskVolume
            // 
            this.lblAskVolume.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblAskVolume.Location = new System.Drawing.Point(230, 112);
            this.lblAskVolume.Name = "lblAskVolume";
            this.lblAskVolume.Size = new System.Drawing.Size(88, 25);
            this.lblAskVolume.TabIndex = 29;
            this.lblAskVolume.Text = "0.1M";
            this.lblAskVolume.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblBidVolume
            // 
            this.lblBidVolume.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblBidVolume.Location = new System.Drawing.Point(41, 112);
            this.lblBidVolume.Name = "lblBidVolume";
            this.lblBidVolume.Size = new System.Drawing.Size(95, 25);
            this.lblBidVolume.TabIndex = 28;
            this.lblBidVolume.Text = "0.1M";
            this.lblBidVolume.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label7
            // 
            this.label7.Font = new System.Drawing.Font("Microsoft Sans Serif", 20F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label7.ForeColor = System.Drawing.Color.Blue;
            this.label7.Location = new System.Drawing.Point(229, 66);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(34, 39);
            this.label7.TabIndex = 27;
            this.label7.Text = "x";
            // 
            // lblAskSubPip
            // 
            this.lblAskSubPip.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblAskSubPip.ForeColor = System.Drawing.Color.Green;
            this.lblAskSubPip.Location = new System.Drawing.Point(389, 87);
            this.lblAskSubPip.Name = "lblAskSubPip";
            this.lblAskSubPip.Size = new System.Drawing.Size(27, 25);
            this.lblAskSubPip.TabIndex = 26;
            this.lblAskSubPip.Text = "\'0";
            // 
            // lblAskPrice
            // 
            this.lblAskPrice.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblAskPrice.Location = new System.Drawing.Point(244, 53);
            this.lblAskPrice.Name = "lblAskPrice";
            this.lblAskPrice.Size = new System.Drawing.Size(74, 25);
            this.lblAskPrice.TabIndex = 25;
            this.lblAskPrice.Text = "1.00";
            this.lblAskPrice.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblAskPip
            // 
            this.lblAskPip.Font = new System.Drawing.Font("Microsoft Sans Serif", 28F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblAskPip.ForeColor = System.Drawing.Color.Blue;
            this.lblAskPip.Location = new System.Drawing.Point(317, 53);
            this.lblAskPip.Name = "lblAskPip";
            this.lblAskPip.Size = new System.Drawing.Size(75, 54);
            this.lblAskPip.TabIndex = 24;
            this.lblAskPip.Text = "00";
            // 
            // lblBidSubPip
            // 
            this.lblBidSubPip.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblBidSubPip.ForeColor = System.Drawing.Color.Green;
            this.lblBidSubPip.Location = new System.Drawing.Point(205, 87);
            this.lblBidSubPip.Name = "lblBidSubPip";
            this.lblBidSubPip.Size = new System.Drawing.Size(27, 25);
            this.lblBidSubPip.TabIndex = 23;
            this.lblBidSubPip.Text = "\'0";
            // 
            // lblBidPrice
            // 
            this.lblBidPrice.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblBidPrice.Location = new System.Drawing.Point(60, 53);
            this.lblBidPrice.Name = "lblBidPrice";
            this.lblBidPrice.Size = new System.Drawing.Size(76, 25);
            this.lblBidPrice.TabIndex = 22;
            this.lblBidPrice.Text = "1.00";
            this.lblBidPrice.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblBidPip
            // 
            this.lblBidPip.Font = new System.Drawing.Font("Microsoft Sans Serif", 28F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblBidPip.ForeColor = System.Drawing.Color.Blue;
            this.lblBidPip.Location = new System.Drawing.Point(134, 53);
            this.lblBidPip.Name = "lblBidPip";
            this.lblBidPip.Size = new System.Drawing.Size(75, 54);
            this.lblBidPip.TabIndex = 21;
            this.lblBidPip.Text = "00";
            // 
            // lblProfitLoss
            // 
            this.lblProfitLoss.BackColor = System.Drawing.Color.Black;
            this.lblProfitLoss.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblProfitLoss.ForeColor = System.Drawing.Color.White;
            this.lblProfitLoss.Location = new System.Drawing.Point(153, 10);
            this.lblProfitLoss.Name = "lblProfitLoss";
            this.lblProfitLoss.Size = new System.Drawing.Size(152, 24);
            this.lblProfitLoss.TabIndex = 33;
            this.lblProfitLoss.Text = "PnL";
            this.lblProfitLoss.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.toolTip.SetToolTip(this.lblProfitLoss, "Displays open profit and loss");
            this.lblProfitLoss.Click += new System.EventHandler(this.OnPnlClicked);
            // 
            // lblAverageEntry
            // 
            this.lblAverageEntry.BackColor = System.Drawing.Color.AntiqueWhite;
            this.lblAverageEntry.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblAverageEntry.Location = new System.Drawing.Point(305, 10);
            this.lblAverageEntry.Name = "lblAverageEntry";
            this.lblAverageEntry.Size = new System.Drawing.Size(76, 24);
            this.lblAverageEntry.TabIndex = 31;
            this.lblAverageEntry.Text = "ENTRY";
            this.lblAverageEntry.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.toolTip.SetToolTip(this.lblAverageEntry, "Displays average entry price");
            // 
            // lblPosition
            // 
            this.lblPosition.BackColor = System.Drawing.Color.AntiqueWhite;
            this.lblPosition.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblPosition.Location = new System.Drawing.Point(76, 10);
            this.lblPosition.Name = "lblPosition";
            this.lblPosition.Size = new System.Drawing.Size(77, 24);
            this.lblPosition.TabIndex = 30;
            this.lblPosition.Text = "FLAT";
            this.lblPosition.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.toolTip.SetToolTip(this.lblPosition, "Displays current position");
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(42, 180);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(95, 23);
            this.label5.TabIndex = 40;
            this.label5.Text = "Account:";
            this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // cboAccount
            // 
            this.cboAccount.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboAccount.DropDownWidth = 120;
            this.cboAccount.Location = new System.Drawing.Point(42, 204);
            this.cboAccount.Name = "cboAccount";
            this.cboAccount.Size = new System.Drawing.Size(92, 24);
            this.cboAccount.TabIndex = 24;
            this.cboAccount.SelectedIndexChanged += new System.EventHandler(this.OnAccountChanged);
            // 
            // btnSelectStrategy
            // 
            this.btnSelectStrategy.Location = new System.Drawing.Point(347, 204);
            this.btnSelectStrategy.Name = "btnSelectStrategy";
            this.btnSelectStrategy.Size = new System.Drawing.Size(30, 24);
            this.btnSelectStrategy.TabIndex = 26;
            this.btnSelectStrategy.Text = "...";
            this.btnSelectStrategy.Click += new System.EventHandler(this.OnEntryParamtersClicked);
            // 
            // cboStrategy
            // 
            this.cboStrategy.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboStrategy.Location = new System.Drawing.Point(146, 204);
            this.cboStrategy.Name = "cboStrategy";
            this.cboStrategy.Size = new System.Drawing.Size(192, 24);
            this.cboStrategy.TabIndex = 25;
            this.cboStrategy.SelectedIndexChanged += new System.EventHandler(this.OnSelectedStrategyChanged);
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(146, 180);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(119, 23);
            this.label4.TabIndex = 39;
            this.label4.Text = "ATM Strategy:";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblInstrument
            // 
            this.lblInstrument.Location = new System.Drawing.Point(42, 129);
            this.lblInstrument.Name = "lblInstrument";
            this.lblInstrument.Size = new System.Drawing.Size(92, 24);
            this.lblInstrument.TabIndex = 48;
            this.lblInstrument.Text = "Instrument:";
            this.lblInstrument.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // cboInstrument
            // 
            this.cboInstrument.DropDownWidth = 120;
            this.cboInstrument.Location = new System.Drawing.Point(42, 153);
            this.cboInstrument.MaxDropDownItems = 15;
            this.cboInstrument.Name = "cboInstrument";
            this.cboInstrument.Size = new System.Drawing.Size(92, 24);
            this.cboInstrument.Sorted = true;
            this.cboInstrument.TabIndex = 21;
            this.cboInstrument.SelectedIndexChanged += new System.EventHandler(this.OnInstrumentChanged);
            // 
            // splOrdersLevels
            // 
            this.splOrdersLevels.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.splOrdersLevels.Dock = System.Windows.Forms.DockStyle.Top;
            this.splOrdersLevels.Location = new System.Drawing.Point(0, 0);
            this.splOrdersLevels.Name = "splOrdersLevels";
            this.splOrdersLevels.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splOrdersLevels.Panel1
            // 
            this.splOrdersLevels.Panel1.Controls.Add(this.grdOrders);
            // 
            // splOrdersLevels.Panel2
            // 
            this.splOrdersLevels.Panel2.Controls.Add(this.level2Control);
            this.splOrdersLevels.Size = new System.Drawing.Size(457, 360);
            this.splOrdersLevels.SplitterDistance = 160;
            this.splOrdersLevels.TabIndex = 49;
            // 
            // contextMenuStrip
            // 
            this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuAlwaysOnTop,
            this.mnuShowLevel2,
            this.toolStripSeparator3,
            this.mnuCloseAtTime,
            this.mnuOcoOrder,
            this.mnuSimulatedOrder,
            this.sepAddRemoveTarget,
            this.mnuAddTarget,
            this.mnuRemoveTarget,
            this.toolStripSeparator1,
            this.mnuCancelAllOrders,
            this.mnuFlattenEverything,
            this.toolStripSeparator2,
            this.mnuProperties});
            this.contextMenuStrip.Name = "contextMenuStrip";
            this.contextMenuStrip.Size = new System.Drawing.Size(197, 268);
            this.contextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.OnContextMenuOpening);
            // 
            // mnuAlwaysOnTop
            // 
            this.mnuAlwaysOnTop.Name = "mnuAlwaysOnTop";
            this.mnuAlwaysOnTop.Size = new System.Drawing.Size(196, 24);
            this.mnuAlwaysOnTop.Text = "Always On Top";
            this.mnuAlwaysOnTop.Click += new System.EventHandler(this.OnAlwaysOnTopClicked);
            // 
            // mnuShowLevel2
            // 
            this.mnuShowLevel2.Checked = true;
            this.mnuShowLevel2.CheckState = System.Windows.Forms.CheckState.Checked;
            this.mnuShowLevel2.Name = "mnuShowLevel2";
            this.mnuShowLevel2.Size = new System.Drawing.Size(196, 24);
            this.mnuShowLevel2.Text = "Show Level II";
            this.mnuShowLevel2.Click += new System.EventHandler(this.OnShowLevel2Clicked);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(193, 6);
            // 
            // mnuCloseAtTime
            // 
            this.mnuCloseAtTime.Name = "mnuCloseAtTime";
            this.mnuCloseAtTime.Size = new System.Drawing.Size(196, 24);
            this.mnuCloseAtTime.Text = "Close At Time";
            this.mnuCloseAtTime.Click += new System.EventHandler(this.OnCloseAtTimeClicked);
            // 
            // mnuOcoOrder
            // 
            this.mnuOcoOrder.Name = "mnuOcoOrder";
            this.mnuOcoOrder.Size = new System.Drawing.Size(196, 24);
            this.mnuOcoOrder.Text = "OCO Order";
            this.mnuOcoOrder.Click += new System.EventHandler(this.OnOCOOrderClicked);
            // 
            // mnuSimulatedOrder
            // 
            this.mnuSimulatedOrder.Name = "mnuSimulatedOrder";
            this.mnuSimulatedOrder.Size = new System.Drawing.Size(196, 24);
            this.mnuSimulatedOrder.Text = "Simulated Order";
            this.mnuSimulatedOrder.Click += new System.EventHandler(this.OnSimulatedOrderClicked);
            // 
            // sepAddRemoveTarget
            // 
            this.sepAddRemoveTarget.Name = "sepAddRemoveTarget";
            this.sepAddRemoveTarget.Size = new System.Drawing.Size(193, 6);
            // 
            // mnuAddTarget
            // 
            this.mnuAddTarget.Name = "mnuAddTarget";
            this.mnuAddTarget.Size = new System.Drawing.Size(196, 24);
            this.mnuAddTarget.Text = "Add Target";
            this.mnuAddTarget.Click += new System.EventHandler(this.OnAddTarget);
            // 
            // mnuRemoveTarget
            // 
            this.mnuRemoveTarget.Name = "mnuRemoveTarget";
            this.mnuRemoveTarget.Size = new System.Drawing.Size(196, 24);
            this.mnuRemoveTarget.Text = "Remove Target";
            this.mnuRemoveTarget.Click += new System.EventHandler(this.OnRemoveTarget);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(193, 6);
            // 
            // mnuCancelAllOrders
            // 
            this.mnuCancelAllOrders.Name = "mnuCancelAllOrders";
            this.mnuCancelAllOrders.Size = new System.Drawing.Size(196, 24);
            this.mnuCancelAllOrders.Text = "Cancel All Orders";
            this.mnuCancelAllOrders.Click += new System.EventHandler(this.OnCancelAllOrdersClicked);
            // 
            // mnuFlattenEverything
            // 
            this.mnuFlattenEverything.Name = "mnuFlattenEverything";
            this.mnuFlattenEverything.Size = new System.Drawing.Size(196, 24);
            this.mnuFlattenEverything.Text = "Flatten Everything";
            this.mnuFlattenEverything.Click += new System.EventHandler(this.OnFlattenEveryThingClicked);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(193, 6);
            // 
            // mnuProperties
            // 
            this.mnuProperties.Name = "mnuProperties";
            this.mnuProperties.Size = new System.Drawing.Size(196, 24);
            this.mnuProperties.Text = "Properties...";
            this.mnuProperties.Click += new System.EventHandler(this.OnPropertiesClicked);
            // 
            // pnlOrderEntry
            // 
            this.pnlOrderEntry.Controls.Add(this.lblArrow);
            this.pnlOrderEntry.Controls.Add(this.lblSpread);
            this.pnlOrderEntry.Controls.Add(this.pnlBottom);
            this.pnlOrderEntry.Controls.Add(this.lblSimOrder);
            this.pnlOrderEntry.Controls.Add(this.lblOco);
            this.pnlOrderEntry.Controls.Add(this.lblPosition);
            this.pnlOrderEntry.Controls.Add(this.lblBidPip);
            this.pnlOrderEntry.Controls.Add(this.lblBidSubPip);
            this.pnlOrderEntry.Controls.Add(this.lblBidPrice);
            this.pnlOrderEntry.Controls.Add(this.lblAskSubPip);
            this.pnlOrderEntry.Controls.Add(this.lblAskPip);
            this.pnlOrderEntry.Controls.Add(this.lblAskPrice);
            this.pnlOrderEntry.Controls.Add(this.label7);
            this.pnlOrderEntry.Controls.Add(this.lblProfitLoss);
            this.pnlOrderEntry.Controls.Add(this.lblBidVolume);
            this.pnlOrderEntry.Controls.Add(this.lblAverageEntry);
            this.pnlOrderEntry.Controls.Add(this.lblAskVolume);
            this.pnlOrderEntry.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlOrderEntry.Location = new System.Drawing.Point(0, 360);
            this.pnlOrderEntry.Name = "pnlOrderEntry";
            this.pnlOrderEntry.Size = new System.Drawing.Size(457, 394);
            this.pnlOrderEntry.TabIndex = 50;
            // 
            // lblArrow
            // 
            this.lblArrow.Font = new System.Drawing.Font("Microsoft Sans Serif", 20F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblArrow.ForeColor = System.Drawing.Color.Transparent;
            this.lblArrow.Location = new System.Drawing.Point(14, 55);
            this.lblArrow.Name = "lblArrow";
            this.lblArrow.Size = new System.Drawing.Size(34, 32);
            this.lblArrow.TabIndex = 129;
            this.lblArrow.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblArrow.Paint += new System.Windows.Forms.PaintEventHandler(this.OnArrowPaint);
            // 
            // lblSpread
            // 
            this.lblSpread.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblSpread.Location = new System.Drawing.Point(12, 10);
            this.lblSpread.Name = "lblSpread";
            this.lblSpread.Size = new System.Drawing.Size(58, 25);
            this.lblSpread.TabIndex = 58;
            this.lblSpread.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // pnlBottom
            // 
            this.pnlBottom.Controls.Add(this.btnBreakeven);
            this.pnlBottom.Controls.Add(this.groupBox1);
            this.pnlBottom.Controls.Add(this.label4);
            this.pnlBottom.Controls.Add(this.cboStrategy);
            this.pnlBottom.Controls.Add(this.btnSelectStrategy);
            this.pnlBottom.Controls.Add(this.btnClose);
            this.pnlBottom.Controls.Add(this.cboAccount);
            this.pnlBottom.Controls.Add(this.label5);
            this.pnlBottom.Controls.Add(this.lblInstrument);
            this.pnlBottom.Controls.Add(this.cboInstrument);
            this.pnlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlBottom.Location = new System.Drawing.Point(0, 150);
            this.pnlBottom.Name = "pnlBottom";
            this.pnlBottom.Size = new System.Drawing.Size(457, 244);
            this.pnlBottom.TabIndex = 57;
            // 
            // btnBreakeven
            // 
            this.btnBreakeven.BackColor = System.Drawing.Color.AntiqueWhite;
            this.btnBreakeven.Location = new System.Drawing.Point(249, 137);
            this.btnBreakeven.Name = "btnBreakeven";
            this.btnBreakeven.Size = new System.Drawing.Size(80, 40);
            this.btnBreakeven.TabIndex = 22;
            this.btnBreakeven.Text = "BE";
            this.btnBreakeven.UseVisualStyleBackColor = false;
            this.btnBreakeven.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnBreakEvenMouseDown);
            // 
            // lblSimOrder
            // 
            this.lblSimOrder.BackColor = System.Drawing.Color.Lime;
            this.lblSimOrder.Location = new System.Drawing.Point(409, 38);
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
            this.lblOco.Location = new System.Drawing.Point(409, 14);
            this.lblOco.Name = "lblOco";
            this.lblOco.Size = new System.Drawing.Size(24, 16);
            this.lblOco.TabIndex = 55;
            this.lblOco.Text = "oco";
            this.lblOco.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblOco.Visible = false;
            // 
            // nudQuantity
            // 
            this.nudQuantity.Location = new System.Drawing.Point(317, 93);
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
            this.nudQuantity.Size = new System.Drawing.Size(74, 22);
            this.nudQuantity.TabIndex = 20;
            this.nudQuantity.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudQuantity.ValueChanged += new System.EventHandler(this.OnQuantityChanged);
            // 
            // nudLimitPrice
            // 
            this.nudLimitPrice.Increment = new decimal(new int[] {
            1,
            0,
            0,
            589824});
            this.nudLimitPrice.Instrument = null;
            this.nudLimitPrice.Location = new System.Drawing.Point(117, 93);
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
            this.nudLimitPrice.Size = new System.Drawing.Size(92, 22);
            this.nudLimitPrice.TabIndex = 18;
            this.nudLimitPrice.Value = new decimal(new int[] {
            11111112,
            0,
            0,
            0});
            // 
            // nudStopPrice
            // 
            this.nudStopPrice.Instrument = null;
            this.nudStopPrice.Location = new System.Drawing.Point(217, 93);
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
            this.nudStopPrice.Size = new System.Drawing.Size(92, 22);
            this.nudStopPrice.TabIndex = 19;
            // 
            // grdOrders
            // 
            this.grdOrders.Account = null;
            this.grdOrders.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grdOrders.Instrument = null;
            this.grdOrders.Location = new System.Drawing.Point(0, 0);
            this.grdOrders.Name = "grdOrders";
            this.grdOrders.Size = new System.Drawing.Size(453, 156);
            this.grdOrders.TabIndex = 0;
            // 
            // level2Control
            // 
            this.level2Control.Color0 = System.Drawing.Color.Yellow;
            this.level2Control.Color1 = System.Drawing.Color.Orange;
            this.level2Control.Color2 = System.Drawing.Color.Red;
            this.level2Control.Color3 = System.Drawing.Color.LimeGreen;
            this.level2Control.Color4 = System.Drawing.Color.Blue;
            this.level2Control.Color5 = System.Drawing.Color.LemonChiffon;
            this.level2Control.Color6 = System.Drawing.Color.Bisque;
            this.level2Control.Color7 = System.Drawing.Color.LightSalmon;
            this.level2Control.Color8 = System.Drawing.Color.LightSeaGreen;
            this.level2Control.Color9 = System.Drawing.Color.LightSteelBlue;
            this.level2Control.ContextMenuVisible = false;
            this.level2Control.DetailLevels = 10;
            this.level2Control.Dock = System.Windows.Forms.DockStyle.Fill;
            this.level2Control.DoubleClickEnabled = false;
            this.level2Control.Instrument = null;
            this.level2Control.Location = new System.Drawing.Point(0, 0);
            this.level2Control.MMEnabled = false;
            this.level2Control.Name = "level2Control";
            this.level2Control.QuotesEnabled = false;
            this.level2Control.ShowDetails = true;
            this.level2Control.ShowQuotes = false;
            this.level2Control.ShowSummary = false;
            this.level2Control.Size = new System.Drawing.Size(453, 192);
            this.level2Control.SizeDividedBy100 = false;
            this.level2Control.SummaryEnabled = false;
            this.level2Control.SummaryGraph = VeltaLia.Gui.Level2.SummaryGraph.Size;
            this.level2Control.SummaryLevels = 10;
            this.level2Control.TabIndex = 2;
            this.level2Control.TimerRefresh = true;
            this.level2Control.TrackBackColor = System.Drawing.Color.Black;
            this.level2Control.TrackForeColor = System.Drawing.Color.White;
            // 
            // FXPro
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(457, 754);
            this.Controls.Add(this.pnlOrderEntry);
            this.Controls.Add(this.splOrdersLevels);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "FXPro";
            this.Text = "FX Pro";
            this.Load += new System.EventHandler(this.OnLoad);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnFormClosing);
            this.groupBox1.ResumeLayout(false);
            this.splOrdersLevels.Panel1.ResumeLayout(false);
            this.splOrdersLevels.Panel2.ResumeLayout(false);
            this.splOrdersLevels.ResumeLayout(false);
            this.contextMenuStrip.ResumeLayout(false);
            this.pnlOrderEntry.ResumeLayout(false);
            this.pnlBottom.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.nudQuantity)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudLimitPrice)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudStopPrice)).EndInit();
            this.ResumeLayout(false);

        }
		#region Designer (proermance)

        /// <summary cref="FXPro.ctor">
        /// Creates an FX Pro window
        /// </summary>
        public FXPro() : this(true)
        {
        }

        /// <summary cref="FXPro.ctor">
        /// Creates an FX Pro window
        /// </summary>
        internal FXPro(bool setDefault)
        {
			// Construction throws when the basic entry feature is not among the licensed features,
			// so no window is ever created without it.
			if (Array.IndexOf(Cbi.License.LicensedFeatures, LicensedFeature.BasicEntry) < 0)
				throw new Exception("FX Pro window is not licensed");

			InitializeComponent();

			SetStyle(ControlStyles.SupportsTransparentBackColor, true);

			// The detail scroll bar of the depth view is hidden, and the control is laid out again
			// to take up the freed space.
			level2Control.scrDetail.Visible = level2Control.scrollBarVisible = false;
			level2Control.Arrange();

			// When hosted by devenv.exe, construction stops after layout, so no entry parameters,
			// subscriptions or instrument lists are touched.
			if (Application.ExecutablePath.ToLower().IndexOf("devenv.exe") > -1)
				return;

			// Both the dialog and its EntryParameters control point back at this window before
			// Init runs on the control.
			fxProEntryParameters.fxPro = this;
			EntryParameters.fxPro = this;
			EntryParameters.Init();

			// The three handlers are first run by hand so the account, quantity and strategy boxes
			// copy EntryParameters; then they are subscribed to follow its later changes.
			AdvancedOptions = false;
			OnEntryParametersAccountsChanged(this, new EventArgs());
			OnEntryParametersQuantityChanged(this, new EventArgs());
			OnEntryParametersStrategiesChanged(this, new EventArgs());

            // Account reset, connection status and license handlers are removed again in
            // OnFormClosing, and the strategy status handler is removed in Dispose.
            EntryParameters.AccountsChanged              += new EventHandler(OnEntryParametersAccountsChanged);
            EntryParameters.QuantityChanged              += new EventHandler(OnEntryParametersQuantityChanged);
            EntryParameters.StrategiesChanged            += new EventHandler(OnEntryParametersStrategiesChanged);
            Account.Reset                                += new EventHandler(OnAccountReset);
            Globals.Connections.ConnectionStatus         += new ConnectionStatusEventHandler(OnConnectionStatus);
            Cbi.License.LicenseChanged                       += new EventHandler(OnLicenseChanged);
            level2Control.PriceSelected                  += new PriceSelectedEventHandler(OnLevel2ControlPriceSelected);
            StrategyBase.StatusChanged                   += new StatusChangedEventHandler(OnStrategyStatus);
			cboAccount.DisplayMember                      = "Name";

			linkButton                                    = new LinkButton(this);
			ContextMenuStrip                              = contextMenuStrip;

            // The instrument box lists only currencies from the instrument list named Default.
            // Without that list the box stays empty until the Instrument setter adds an instrument
            // itself.
            defaultInstrumentList                         = InstrumentList.GetObject("Default");
            if (defaultInstrumentList != null)
            {
                InstrumentList.Updated                   += new EventHandler(OnInstrumentListUpdated);
                OnInstrumentListUpdated(defaultInstrumentList, new EventArgs());
            }

			cboInstrument.DisplayMember                   = "FullName";

            // Buy, sell, breakeven and close buttons take HighlightColor while hovered;
            // OnMouseLeave restores each one's own color.
            btnBuyBid.MouseEnter                         += new EventHandler(OnMouseEnter);
            btnBuyMarket.MouseEnter                      += new EventHandler(OnMouseEnter);
            btnSellAsk.MouseEnter                        += new EventHandler(OnMouseEnter);
            btnSellMarket.MouseEnter                     += new EventHandler(OnMouseEnter);
            btnBuyBid.MouseLeave                         += new EventHandler(OnMouseLeave);
            btnBuyMarket.MouseLeave                      += new EventHandler(OnMouseLeave);
            btnSellAsk.MouseLeave                        += new EventHandler(OnMouseLeave);
            btnSellMarket.MouseLeave                     += new EventHandler(OnMouseLeave);
            btnBreakeven.MouseEnter                      += new EventHandler(OnMouseEnter);
            btnBreakeven.MouseLeave                      += new EventHandler(OnMouseLeave);
            btnClose.MouseEnter                          += new EventHandler(OnMouseEnter);
            btnClose.MouseLeave                          += new EventHandler(OnMouseLeave);
            this.HelpRequested                           += new HelpEventHandler(this.OnHelpRequested);

            // With setDefault true, the saved default settings are restored from the UI file, but
            // only when that file has an element named after this type.
            if (setDefault) 
            {
                System.Xml.XmlDocument bindingDocument = VeltaLia.Gui.Globals.UIFile;
                if (bindingDocument[Globals.ProductName][this.GetType().Name] != null)
                    Restore(bindingDocument, bindingDocument[Globals.ProductName][this.GetType().Name]);
            }
        }
		#endregion

		#region Properties
		/// <summary cref="FXPro.Account">
		/// Gets or sets the account that's managed by the FX Pro window
		/// </summary>
        public Account Account
        {
			get
            {
				return grdOrders.Account;
			}
			set
            {
				// Setting the same account again only refreshes the quantity box's instrument
				// provider, so handlers are never attached twice.
				if (Account == value)
                {
					if (Instrument != null && Account != null)
						nudQuantity.SetInstrumentProvider(Instrument, Account.Connection.Options);
					return;
				}

				// Handlers follow the account: they are removed from the old one here and added to
				// the new one at the end of the setter.
				if (Account != null)
                {
                    Account.AccountUpdate    -= new AccountUpdateEventHandler(OnAccountUpdate);
                    Account.PositionUpdate   -= new PositionUpdateEventHandler(OnPositionUpdate);
                    Account.OrderStatus      -= new OrderStatusEventHandler(OnOrderStatus);
                }

				// Orders of the old account are forgotten so the hot keys and Reverse cannot reach
				// them through this window.
				lastSubmittedOrder = null;
				reverseOrder       = null;

                // For the four providers checked here, the window hides level II, the quote sizes
                // and the StopLimit type, and is 25 pixels shorter. The old and new accounts are
                // compared, so the layout changes only when switching between a checked provider
                // and any other account.
                bool oldUsesLevel2  = Account != null && (
					Account.Connection.Options.Provider == Provider.Gain ||
                    Account.Connection.Options.Provider == Provider.Provider6 ||
                    Account.Connection.Options.Provider == Provider.Provider10 ||
                    Account.Connection.Options.Provider == Provider.Provider21);

				// EntryParameters and the order grid share the account. The getter reads it back
				// from the grid, so every later use of Account in this setter sees the new value.
				EntryParameters.Account = grdOrders.Account = value;

                bool newUsesLevel2  = Account != null && (
					Account.Connection.Options.Provider == Provider.Gain ||
                    Account.Connection.Options.Provider == Provider.Provider6 ||
                    Account.Connection.Options.Provider == Provider.Provider10 ||
                    Account.Connection.Options.Provider == Provider.Provider21);

				// Leaving a checked provider restores level II, the sizes, the 25 pixels and
				// StopLimit. Switching between two checked providers falls into neither branch and
				// changes nothing.
				if (oldUsesLevel2 && !newUsesLevel2)
                {
                    mnuShowLevel2.Visible           = true;
                    ShowLevel2                      = true;
                    lblBidVolume.Visible            = lblAskVolume.Visible = true;
                    this.Height                     = this.Height + 25;
					cboOrderType.Items.Add("StopLimit");
				}
                else if (!oldUsesLevel2)
                {
                    // Entering a checked provider from another or from none. If StopLimit is
                    // selected, the sorted box first falls back to index 0, which is Limit, before
                    // StopLimit is removed.
                    if (newUsesLevel2)
                    {
                        mnuShowLevel2.Visible     = false;
                        ShowLevel2                = false;
                        lblBidVolume.Visible      = lblAskVolume.Visible = false;
                        this.Height               = this.Height - 25;

                        if ((string)cboOrderType.SelectedItem == "StopLimit")
                            cboOrderType.SelectedIndex = 0;

                        cboOrderType.Items.Remove("StopLimit");
                    }
                }

				// Does nothing until an instrument is also set.
				ResetDisplay();

				if (Instrument != null && Account != null)
					nudQuantity.SetInstrumentProvider(Instrument, Account.Connection.Options);

                if (Account != null)
                {
                    // Simulation accounts paint the form in SimulationBackColor, others in the
                    // system control color. Setting the account to null leaves whatever color was
                    // last used.
                    BackColor                       = Account.Mode == Mode.Simulation ? 
                        SimulationBackColor : System.Drawing.SystemColors.Control;
                    Account.AccountUpdate          += new AccountUpdateEventHandler(OnAccountUpdate);
                    Account.PositionUpdate         += new PositionUpdateEventHandler(OnPositionUpdate);
                    Account.OrderStatus            += new OrderStatusEventHandler(OnOrderStatus);
                }
            }
        }

		/// <summary cref="FXPro.ActionColor">
		/// Gets or sets the action buttons color
		/// </summary>
		[VeltaLia.Gui.Design.DisplayName("Action buttons color")]
		[Description("Back color to paint all action buttons.")]
		[Category("Color")]
		public Color ActionColor
        {
			get
            {
				return actionColor;
			}
			set
            {
				actionColor = value;
                // Only the breakeven and close buttons use the action color; OnMouseLeave reads
                // the field again after each hover.
                btnBreakeven.BackColor = btnClose.BackColor = actionColor;
			}
		}

        /// <summary cref="FXPro.AdvancedOptions">
		/// Gets or sets the advanced options
		/// </summary>
		public bool AdvancedOptions
        {
			get
            {
				return advancedOptions;
			}
			set
            {
				advancedOptions = value;
				// Also passed to the entry parameters dialog, which keeps its own flag.
				fxProEntryParameters.Advanced = value;
			}
		}

		/// <summary cref="FXPro.AtmStrategySelectionMode">
		/// Gets or sets the AtmStrategySelectionMode
		/// </summary>
        [VeltaLia.Gui.Design.DisplayName("ATM Strategy selection mode")]
        [Description("Sets the FX Entry window to only display orders related to a " +
					 "selected ATM Strategy or, determines the behavior of the ATM Strategy control " +
					 "list upon order submission.")]
        [Category("General")]
        public AtmStrategySelectionMode AtmStrategySelectionMode
        {
			get
            {
				return atmStrategySelectionMode;
			}
			set
            {
				atmStrategySelectionMode = value;

				// The mode is copied to EntryParameters when that control exists. The display is
				// then rebuilt, because the position label and PnL depend on the mode.
				if (EntryParameters != null)
					EntryParameters.AtmStrategySelectionMode = value;

				ResetDisplay();
			}
		}
		
		/// <summary cref="FXPro.BuyColor">
		/// Gets or sets the FX Pro window buy buttons color
		/// </summary>
		[VeltaLia.Gui.Design.DisplayName("Buy buttons color")]
		[Description("Back color to paint all buy buttons.")]
		[Category("Color")]
		public Color BuyColor
        {
			get
            {
				return buyColor;
			}
			set
            {
				buyColor = value;
				btnBuyBid.BackColor = btnBuyMarket.BackColor = buyColor;
			}
		}

		/// <summary cref="FXPro.CaptionDisplay">
		/// Gets or sets what text the FX entry window entry caption displays
		/// </summary>
		[Description("Sets the text that will be displayed in the FX entry window entry caption bar.")]
		[VeltaLia.Gui.Design.DisplayName("Caption bar display")]
		[Category("General")]
		public CaptionDisplay CaptionDisplay
        {
			get
            {
				// Stored only in EntryParameters; this window keeps no copy, so EntryParameters
				// must exist to read or set it.
				return EntryParameters.CaptionDisplay;
			}
			set
            {
				EntryParameters.CaptionDisplay = value;
			}
		}

		/// <summary cref="FXPro.EntryParamters">
		/// Gets the entry parameters
		/// </summary>
        public EntryParameters EntryParameters
        {
			get
            {
				// The control lives in the dialog; there is no field for it in this window.
				return fxProEntryParameters.ctrEntryParameters;
			}
		}

		/// <summary cref="FXPro.HighlightColor">
		/// Gets or sets the FX Pro window highlight color
		/// </summary>
        [VeltaLia.Gui.Design.DisplayName("Highlight color")]
		[Description("Highlight color.")]
		[Category("Color")]
		public Color HighlightColor
        {
			get
            {
				return highlightColor;
			}
			set
            {
				// Read on each MouseEnter, so a change shows on the next hover.
				highlightColor = value;
			}
		}
		#region IHotKeyProcessor Members

		/// <summary cref="FXPro.HotKey">
		/// Processes given hotkeys
		/// </summary>
		public bool HotKey(Keys keys)
		{
			// Returns false for keys it does not handle, so the caller can pass them on. Every
			// matched key returns true, even when nothing could be done and only a log line or a
			// message box appears.
			if (!HotKeyManager.UseOrderEntryHotKeys)
				return false;

			// Keys are compared with the configured integer codes in this fixed order, and the
			// first match wins; custom orders are checked last.
			if (HotKeyManager.OrderEntryHotKeys.BreakevenAtmStrategy == (int)keys)
			{
				System.Diagnostics.Trace.WriteLine("Gui.FXPro.HotKey.BreakevenAtmStrategy");
				if (Strategy != null)
				{
					LogEventArgs.ProcessEventArgs(new LogEventArgs("Hot Key Breakeven ATM Strategy FX Pro", LogLevel.Information, LogCategory.Order));
					Strategy.Breakeven();
				}
				else
					LogEventArgs.ProcessEventArgs(new LogEventArgs("Hot Key Breakeven ATM Strategy FX Pro - ATM Strategy is not selected", LogLevel.Information, LogCategory.Order));

				return true;
			}
			else if (HotKeyManager.OrderEntryHotKeys.BreakevenPosition == (int)keys)
			{
				System.Diagnostics.Trace.WriteLine("Gui.FXPro.HotKey.BreakevenPosition");
				if (Position != null)
				{
					LogEventArgs.ProcessEventArgs(new LogEventArgs("Hot Key Breakeven Position FX Pro", LogLevel.Information, LogCategory.Order));
					Position.Breakeven();
				}
				else
					LogEventArgs.ProcessEventArgs(new LogEventArgs("Hot Key Breakeven Position FX Pro - Position does not exist", LogLevel.Information, LogCategory.Order));

				return true;
			}
			else if (HotKeyManager.OrderEntryHotKeys.BuyAsk == (int)keys)
			{
				System.Diagnostics.Trace.WriteLine("Gui.FXPro.HotKey.BuyAsk");
				// Buy at the ask as a limit order: the overload below takes the current ask as its
				// base and adds 0 ticks, so the limit is exactly the ask. With no ask quote
				// nothing is sent.
				SubmitOrder(OrderAction.Buy, 0, false, VeltaLia.Data.MarketDataType.Ask, 0, OrderType.Limit);
				return true;
			}
			else if (HotKeyManager.OrderEntryHotKeys.BuyBid == (int)keys)
			{
				System.Diagnostics.Trace.WriteLine("Gui.FXPro.HotKey.BuyBid");
				SubmitOrder(OrderAction.Buy, 0, false, VeltaLia.Data.MarketDataType.Bid, 0, OrderType.Limit);
				return true;
			}
			else if (HotKeyManager.OrderEntryHotKeys.BuyMarket == (int)keys)
			{
				System.Diagnostics.Trace.WriteLine("Gui.FXPro.HotKey.BuyMarket");
				// For market orders the price side is ignored; the overload submits straight away
				// with zero prices.
				SubmitOrder(OrderAction.Buy, 0, false, VeltaLia.Data.MarketDataType.Ask, 0, OrderType.Market);
				return true;
			}
			else if (HotKeyManager.OrderEntryHotKeys.CancelLastOrder == (int)keys)
			{
				System.Diagnostics.Trace.WriteLine("Gui.FXPro.HotKey.CancelLastOrder");
				if (lastSubmittedOrder != null)
				{
					LogEventArgs.ProcessEventArgs(new LogEventArgs("Hot Key Cancel Last Order FX Pro", LogLevel.Information, LogCategory.Order));
					lastSubmittedOrder.Cancel();
				}
				else
					LogEventArgs.ProcessEventArgs(new LogEventArgs("Hot Key Cancel Last Order FX Pro - There is no order to cancel", LogLevel.Information, LogCategory.Order));

				return true;
			}
			else if (HotKeyManager.OrderEntryHotKeys.CloseAtmStrategy == (int)keys)
			{
                System.Diagnostics.Trace.WriteLine("Gui.FXPro.HotKey.CloseAtmStrategy");
                if (strategy != null)
                {
                    LogEventArgs.ProcessEventArgs(new LogEventArgs("Hot Key Close ATM Strategy FX Pro", LogLevel.Information, LogCategory.Default));
                    strategy.CloseStrategy();
                }
                else
                    MessageBox.Show(this, "Please select a strategy to close.", "Warning");

                return true;
			}
			else if (HotKeyManager.OrderEntryHotKeys.ClosePosition == (int)keys)
            {
                System.Diagnostics.Trace.WriteLine("Gui.FXPro.HotKey.ClosePosition");
                // In the default mode a selected strategy is closed as a whole. Otherwise
                // ClosePosition closes the instrument position, or cancels the instrument's orders
                // when flat.
                if (AtmStrategySelectionMode == AtmStrategySelectionMode.SelectActiveAtmStrategyOnOrderSubmission && strategy != null)
                {
                    if (strategy != null)
                        strategy.CloseStrategy();
                }
                else
                {
                    LogEventArgs.ProcessEventArgs(new LogEventArgs("Hot Key Close Position FX Pro", LogLevel.Information, LogCategory.Default));
                    ClosePosition();
                }

                return true;
            }
			else if (HotKeyManager.OrderEntryHotKeys.DecreaseLastOrderPrice == (int)keys)
			{
				System.Diagnostics.Trace.WriteLine("Gui.FXPro.HotKey.DecreaseLastOrderPrice");
				if (lastSubmittedOrder != null)
				{
					LogEventArgs.ProcessEventArgs(new LogEventArgs("Hot Key Decrease Order Price FX Pro", LogLevel.Information, LogCategory.Order));
					// The number picks the modification in PriceLadder: 1 for the decrease key
					// here, 0 for increase and 2 for modify-to-fill, always using the current
					// stream.
					PriceLadder.ModifyOrderPrice(marketData, 1, lastSubmittedOrder);
				}
				else
					LogEventArgs.ProcessEventArgs(new LogEventArgs("Hot Key Decrease Order Price FX Pro - There is no order to modify", LogLevel.Information, LogCategory.Order));

				return true;
			}
			else if (HotKeyManager.OrderEntryHotKeys.IncreaseLastOrderPrice == (int)keys)
			{
				System.Diagnostics.Trace.WriteLine("Gui.FXPro.HotKey.IncreaseLastOrderPrice");
				if (lastSubmittedOrder != null)
				{
					LogEventArgs.ProcessEventArgs(new LogEventArgs("Hot Key Increase Order Price FX Pro", LogLevel.Information, LogCategory.Order));
					PriceLadder.ModifyOrderPrice(marketData, 0, lastSubmittedOrder);
				}
				else
					LogEventArgs.ProcessEventArgs(new LogEventArgs("Hot Key Increase Order Price FX Pro - There is no order to modify", LogLevel.Information, LogCategory.Order));

				return true;
			}
			else if (HotKeyManager.OrderEntryHotKeys.ModifyLastOrderToFill == (int)keys)
			{
				System.Diagnostics.Trace.WriteLine("Gui.FXPro.HotKey.ModifyLastOrderToFill");
				if (lastSubmittedOrder != null)
				{
					LogEventArgs.ProcessEventArgs(new LogEventArgs("Hot Key Modify Last Order To Fill FX Pro", LogLevel.Information, LogCategory.Order));
					PriceLadder.ModifyOrderPrice(marketData, 2, lastSubmittedOrder);
				}
				else
					LogEventArgs.ProcessEventArgs(new LogEventArgs("Hot Key Modify Last Order To Fill FX Pro - There is no order to modify", LogLevel.Information, LogCategory.Order));

				return true;
			}
			else if (HotKeyManager.OrderEntryHotKeys.Reverse == (int)keys)
			{
				System.Diagnostics.Trace.WriteLine("Gui.FXPro.HotKey.Reverse");
				LogEventArgs.ProcessEventArgs(new LogEventArgs("Hot Key Reverse FX Pro", LogLevel.Information, LogCategory.Default));
				Reverse();
				return true;
			}
			else if (HotKeyManager.OrderEntryHotKeys.SellAsk == (int)keys)
			{
				System.Diagnostics.Trace.WriteLine("Gui.FXPro.HotKey.SellAsk");
				SubmitOrder(OrderAction.Sell, 0, false, MarketDataType.Ask, 0, OrderType.Limit);
				return true;
			}
			else if (HotKeyManager.OrderEntryHotKeys.SellBid == (int)keys)
			{
				System.Diagnostics.Trace.WriteLine("Gui.FXPro.HotKey.SellBid");
				SubmitOrder(OrderAction.Sell, 0, false, MarketDataType.Bid, 0, OrderType.Limit);
				return true;
			}
			else if (HotKeyManager.OrderEntryHotKeys.SellMarket == (int)keys)
			{
				System.Diagnostics.Trace.WriteLine("Gui.FXPro.HotKey.SellMarket");
				SubmitOrder(OrderAction.Sell, 0, false, MarketDataType.Ask, 0, OrderType.Market);
				return true;
			}
			else
				foreach (CustomOrder customOrder in HotKeyManager.OrderEntryHotKeys.CustomOrders)
					if (customOrder.HotKey == (int)keys)
					{
						System.Diagnostics.Trace.WriteLine("Gui.FXPro.HotKey.CustomOrder: " + customOrder.ToString());
						SubmitOrder(customOrder.Action, customOrder.LimitOffset, customOrder.Plus, customOrder.Price, customOrder.Ticks, customOrder.OrderType);
						return true;
					}

			return false;
		}

		#endregion
		
		/// <summary cref="FXPro.Instrument">
		/// Gets or sets the instrument that's managed by the fx pro window
		/// </summary>
        public Instrument Instrument
        {
			get
            {
				return level2Control.Instrument;
			}
			set
            {
                // Only currency instruments are accepted; any other one is ignored and the current
                // instrument stays. Null is allowed and clears the window.
                if (value != null && value.MasterInstrument.InstrumentType != InstrumentType.Currency)
                    return;

                // The same instrument with a live stream only refreshes the quantity provider.
                // Without a stream it falls through, so setting it again can subscribe to a new
                // stream.
                if (Instrument != null && value != null && Instrument.IsEqual(value) && marketData != null)
                {
                    if (Instrument != null && Account != null)
                        nudQuantity.SetInstrumentProvider(Instrument, Account.Connection.Options);
                    return;
                }

                // The old stream is released first, so no quote of the old instrument reaches the
                // new display.
                if (marketData != null)
                {
                    marketData.MarketDataItem -= new MarketDataItemEventHandler(OnMarketData);
                    marketData                 = null;
                }

                // Old values go back to MinValue so the first quote of the new instrument is
                // always drawn, and the first ask counts as an uptick.
                oldAskPrice          = double.MinValue;
                oldAskVolume         = long.MinValue;
                oldBidPrice          = double.MinValue;
                oldBidVolume         = long.MinValue;
                oldLastPrice         = double.MinValue;

                lastSubmittedOrder   = null;
                reverseOrder         = null;

                // Prices, tracked orders and the strategy belong to the old instrument and are
                // cleared. The Strategy setter also drops lastSubmittedOrder in the default mode.
                nudLimitPrice.Value  = 0;
                nudStopPrice.Value   = 0;
                Strategy             = null;

                // The getter reads the instrument from level2Control, so from this line on
                // Instrument returns the new value.
                level2Control.Instrument = grdOrders.Instrument = value;

                if (EntryParameters != null)
                {
                    EntryParameters.Instrument = value;
                    // The handler is called directly, so EntryParameters updates as if its own
                    // instrument box had changed.
                    EntryParameters.cboInstrument_SelectedIndexChanged(this, EventArgs.Empty);
                }

                if (value != null)
                {
                    bool exists = false;
                    // The matching box item is selected, or value is added when missing, with
                    // instrumentsLoading raised. The earlier flag value is put back rather than
                    // false, so an outer load keeps its guard.
                    foreach (Instrument instrument in cboInstrument.Items)
                        if (instrument.IsEqual(value))
                        {
                            bool oldInstrumentsLoading        = instrumentsLoading;
                            instrumentsLoading                = true;
                            cboInstrument.SelectedItem        = instrument;
                            instrumentsLoading                = oldInstrumentsLoading;
                            exists                            = true;
                            break;
                        }

                    if (!exists)
                    {
                        bool oldInstrumentsLoading            = instrumentsLoading;
                        instrumentsLoading                    = true;
                        cboInstrument.Items.Add(value);
                        cboInstrument.SelectedItem            = value;
                        instrumentsLoading                    = oldInstrumentsLoading;
                    }
                }

                if (Instrument != null && Account != null)
                    nudQuantity.SetInstrumentProvider(Instrument, Account.Connection.Options);

                // The price boxes take the instrument too, including null.
                nudLimitPrice.Instrument                      = value;
                nudStopPrice.Instrument                       = value;

                // Under the connections lock, the stream comes from the first connection that
                // offers market data for currencies and whose price feed is connected or in
                // connection lost. If none matches, marketData stays null. Without an account, no
                // stream is opened and no redraw is done.
                if (value != null && Account != null)
                {
                    lock (Globals.Connections)
                        foreach (Connection connection in Globals.Connections)
                            if (Array.IndexOf(connection.Features, Feature.MarketData) >= 0 &&
                                Array.IndexOf(connection.InstrumentTypes, value.MasterInstrument.InstrumentType) >= 0 &&
                                (connection.PriceStatus == ConnectionStatus.Connected || connection.PriceStatus == ConnectionStatus.ConnectionLost))
                            {
                                marketData             = connection.MarketDataStreams[value];
                                marketData.MarketDataItem += new MarketDataItemEventHandler(OnMarketData);
                                break;
                            }

                    ResetDisplay();
                }
            }
        }

		/// <summary cref="FXPro.Level2Font">
		/// Gets or sets the font for level II display
		/// </summary>
		[TypeConverter(typeof(VeltaLia.Gui.Design.NTFontConverter))]
		[VeltaLia.Gui.Design.DisplayName("Level II font")]
		[Description("Font for level II display.")]
		[Category("General")]
        public Font Level2Font
        {
			get
            {
				return level2Control.Font;
			}
			set
            {
				level2Control.Font = value;
			}
		}

		/// <summary cref="FXPro.LinkButton">
		/// Gets the link button
		/// </summary>
        internal LinkButton LinkButton
        {
			get
            {
				return linkButton;
			}
		}

		/// <summary cref="FXPro.ParameterType">
		/// Gets or sets the input value type
		/// </summary>
		[VeltaLia.Gui.Design.DisplayName("Parameter type")]
		[Description("Sets the input value type to either percent, price or tick based.")]
		[Category("General")]
		public CalculationMode ParameterType
        {
			get
            {
				// EntryParameters wins when it exists; the field is only a fallback, and the
				// setter keeps both in step.
				if (EntryParameters != null) 
					return EntryParameters.ParameterType;

				return parameterType;
			}
			set
            {
				if (EntryParameters != null) 
					EntryParameters.ParameterType = value;

				parameterType = value;
			}
		}

        /// <summary cref="FXPro.PerformanceUnit">
		/// Gets or sets the performance unit
		/// </summary>
		[VeltaLia.Gui.Design.DisplayName("PnL display unit")]
		[Description("Calculation method for displaying profit and loss.")]
		[Category("General")]
		public PerformanceUnit PerformanceUnit
        {
			get
            {
				return performanceUnit;
			}
			set
            {
				performanceUnit = value;

                // The PnL is recalculated at once only when both an account and an instrument are
                // set.
                if (Account != null && Instrument != null)
                    CalculateProfitLoss();
            }
        }

		/// <summary cref="FXPro.Position">
		/// Gets the open position
		/// </summary>
        public Position Position
        {
			get
            {
				return position;
			}
		}

		/// <summary cref="FXPro.ScaleQuantity">
		/// Gets or sets the entry value used for scaling into and out of a strategy
		/// </summary>
		[VeltaLia.Gui.Design.DisplayName("Scale quantity")]
		[Description("Sets the value used for scaling into and out of a strategy.")]
		[Category("General")]
		public int ScaleQuantity
        {
			get
            {
				return scaleQuantity;
			}
			set
            {
				scaleQuantity = value;
			}
		}

		/// <summary cref="FXPro.SellColor">
		/// Gets or sets the FX Pro window sell buttons color
		/// </summary>
		[VeltaLia.Gui.Design.DisplayName("Sell buttons color")]
		[Description("Back color to paint all sell buttons.")]
		[Category("Color")]
		public Color SellColor
        {
			get
            {
				return sellColor;
			}
			set
            {
				sellColor = value;
				btnSellMarket.BackColor = btnSellAsk.BackColor = sellColor;
			}
		}

		/// <summary cref="FXPro.ShowLevel2">
		/// Gets or sets ShowLevel2 flag
		/// </summary>
        public bool ShowLevel2
        {
			get
            {
				return !splOrdersLevels.Panel2Collapsed;
			}
			set
            {
				// Returns when the panel is already in the wanted state, so the height changes
				// below never repeat.
				if (splOrdersLevels.Panel2Collapsed == !value)
					return;

				// Showing grows the form by the splitter's height and doubles the splitter; hiding
				// takes half off both. For example, a 360-pixel splitter goes to 180 when hidden
				// and back to 360 when shown, with the form moving by 180 each way.
				if (splOrdersLevels.Panel2Collapsed)
                {
					splOrdersLevels.Panel2Collapsed = false;
                    this.Height                    += splOrdersLevels.Height;
					splOrdersLevels.Height         += splOrdersLevels.Height;
				}
                else
                {
					splOrdersLevels.Panel2Collapsed = true;
                    this.Height                    -= splOrdersLevels.Height / 2;
					splOrdersLevels.Height         -= splOrdersLevels.Height / 2;
				}
			}
		}

		/// <summary cref="FXPro.ShowRealizedProfitLoss">
		/// Gets or sets the PnL display method when flat
		/// </summary>
		[VeltaLia.Gui.Design.DisplayName("Show realized PnL when flat")]
		[Description("Displays the selected account's realized PnL when flat.")]
		[Category("General")]
        public bool ShowRealizedProfitLoss
        {
			get
            {
				return showRealizedProfitLoss;
			}
			set
            {
				showRealizedProfitLoss = value;

				// Recalculated at once, so switching it while flat changes the label straight
				// away.
				if (Account != null)
					CalculateProfitLoss();
			}
		}

		/// <summary cref="FXPro.SimulationBackColor">
		/// Gets or sets the background color when the account is a simulation account
		/// </summary>
		[VeltaLia.Gui.Design.DisplayName("Simulation color")]
		[Description("Back color when the account is a simulation account.")]
		[Category("Color")]
        public Color SimulationBackColor
        {
			get
            {
                return simulationBackColor;
			}
			set
            {
                // The form is repainted only if it currently shows the old simulation color; the
                // field changes after the comparison, so it is the old color that is compared.
                if (BackColor == simulationBackColor)
                    BackColor = value;
                simulationBackColor = value;
			}
		}
		
		/// <summary cref="FXPro.SimulatedOrderVolumeTrigger">
		/// Gets or sets the volume trigger for simulated entry or exit (not stop loss) stop orders
		/// </summary>
		[VeltaLia.Gui.Design.DisplayName("Simulated order volume trigger")]
		[Description("Volume trigger for simulated entry or exit (not stop loss) stop orders.")]
		[Category("General")]
		public int SimulatedOrderVolumeTrigger
        {
			get
            {
				return simulatedOrderVolumeTrigger;
			}
			set
            {
				simulatedOrderVolumeTrigger = value;
			}
		}

		/// <summary cref="FXPro.Strategy">
		/// Gets or sets the defined strategy
		/// </summary>
        public AtmStrategy Strategy
        {
			get
            {
				return strategy;
			}
			set
            {
                // In the default mode, switching to a strategy with a different Id, or to or from
                // none, drops lastSubmittedOrder; setting the same strategy again keeps it.
                if (EntryParameters != null && EntryParameters.AtmStrategySelectionMode == AtmStrategySelectionMode.SelectActiveAtmStrategyOnOrderSubmission)
                    if (value == null || strategy == null || value.Id != strategy.Id)
                        lastSubmittedOrder = null;

                strategy        = value;
			}
        }
		
		/// <summary cref="FXPro.UseStopMarket">
		/// Gets or sets the UseStopMarket flag
		/// </summary>
		public bool UseStopMarket
        {
			get
            {
				return useStopMarket;
			}
			set
            {
				useStopMarket = value;
			}
		}
		#region IWorkspacePersistance Member

		/// <summary cref="FXPro.WorkspaceOptions">
		/// Gets or sets the workspace options 
		/// </summary>
		public WorkspaceOptions WorkspaceOptions
        {
			get
            {
				return workspaceOptions;
			}
			set
            {
				workspaceOptions = value;
			}
		}

		#endregion

        /// <summary>
        /// Writes one side's quote into its labels. DeConstructCurrencyPrice splits the price into
        /// the leading part, a two-digit pip and a sub-pip digit. The leading part gets two
        /// decimals for pip-based prices, and the size is formatted as a quantity.
        /// </summary>
        private void UpdateMarketDataDisplay(MarketDataType marketDataType, double price, long volume)
        {
            if (Instrument == null)
                return;
			
            double firstPips   = 0;
			double featurePips = 0;
			double subPips     = 0;
			bool   isPipBased  = false;

			Instrument.MasterInstrument.DeConstructCurrencyPrice(price, ref firstPips, ref featurePips, ref subPips, ref isPipBased);

			(marketDataType == MarketDataType.Ask ? lblAskPrice : lblBidPrice).Text = isPipBased ? 
				firstPips.ToString("0.00") : firstPips.ToString();
			(marketDataType == MarketDataType.Ask ? lblAskPip : lblBidPip).Text     = featurePips.ToString("00");
			(marketDataType == MarketDataType.Ask ? lblAskSubPip : lblBidSubPip).Text = "'" + subPips.ToString();
			(marketDataType == MarketDataType.Ask ? lblAskVolume : lblBidVolume).Text = VeltaLia.Gui.Globals.FormatQuantity(volume, true);
            // Sub-pip labels show only when MasterInstrument.SubPipSupport is not None; that value
            // is read from MasterInstrument, not from this instrument's master.
            lblAskSubPip.Visible     = lblBidSubPip.Visible = !(MasterInstrument.SubPipSupport == SubPipSupport.None);

            // The spread needs both quotes. The case is chosen by sub-pip mode and tick size, each
            // tick compared within a tenth of itself. For 4-decimal ticks with no sub-pips: ask
            // 1.2346, bid 1.2344 gives round(2.0) = "2". Combinations not listed leave the old
            // text.
            if (marketData != null && marketData.Ask != null && marketData.Bid != null)
            {
                if (MasterInstrument.SubPipSupport == SubPipSupport.None && Math.Abs(Instrument.MasterInstrument.TickSize - 0.0001) < 0.00001) // 4 dec
                    lblSpread.Text = ((int)Math.Round((marketData.Ask.Price - marketData.Bid.Price) * 10000)).ToString();
                else if (MasterInstrument.SubPipSupport == SubPipSupport.HalfPip && Math.Abs(Instrument.MasterInstrument.TickSize - 0.00005) < 0.000005) // 5 dec
                {
                    // Five-decimal half-pip or tenth-pip: a spread of 0.00017 times 100000 is 17,
                    // shown as pip and sub-pip "1 '7". The 3-decimal cases below do the same with
                    // 1000.
                    double displayTick = Math.Round((marketData.Ask.Price - marketData.Bid.Price) * 100000);
                    lblSpread.Text     = ((int)Math.Floor(displayTick / 10)).ToString() + " '" + displayTick % 10;
                }
                else if (MasterInstrument.SubPipSupport == SubPipSupport.TenthPip && Math.Abs(Instrument.MasterInstrument.TickSize - 0.00001) < 0.000001) // 5 dec TT
                {
                    double displayTick = Math.Round((marketData.Ask.Price - marketData.Bid.Price) * 100000);
                    lblSpread.Text     = ((int)Math.Floor(displayTick / 10)).ToString() + " '" + displayTick % 10;
                }
                else if (MasterInstrument.SubPipSupport == SubPipSupport.None && Math.Abs(Instrument.MasterInstrument.TickSize - 0.01) < 0.001) // 2 dec
                    lblSpread.Text = ((int)Math.Round((marketData.Ask.Price - marketData.Bid.Price) * 100)).ToString();
                else if (MasterInstrument.SubPipSupport == SubPipSupport.HalfPip && Math.Abs(Instrument.MasterInstrument.TickSize - 0.005) < 0.0005) // 3 dec
                {
                    double displayTick = Math.Round((marketData.Ask.Price - marketData.Bid.Price) * 1000);
                    lblSpread.Text     = ((int)Math.Floor(displayTick / 10)).ToString() + " '" + displayTick % 10;
                }
                else if (MasterInstrument.SubPipSupport == SubPipSupport.TenthPip && Math.Abs(Instrument.MasterInstrument.TickSize - 0.001) < 0.0001) // 3 dec TT
                {
                    double displayTick = Math.Round((marketData.Ask.Price - marketData.Bid.Price) * 1000);
                    lblSpread.Text     = ((int)Math.Floor(displayTick / 10)).ToString() + " '" + displayTick % 10;
                }
            }
            else
                lblSpread.Text = string.Empty;
        }

        private void UpdatePosition(Position position)
        {
			// In the default mode, with a selected strategy that is not flat, the label shows the
			// strategy's quantity, then " - " and the account position with L or S (or " - FLAT");
			// the entry is the strategy's average price.
			if (AtmStrategySelectionMode == AtmStrategySelectionMode.SelectActiveAtmStrategyOnOrderSubmission &&
				strategy != null && strategy.Position.Quantity != 0)
            {
				this.position = position;
				lblPosition.BackColor = strategy.Position.MarketPosition == MarketPosition.Long ? Color.Lime : Color.Red;
				lblPosition.ForeColor = strategy.Position.MarketPosition == MarketPosition.Long ? Color.Black : Color.White;
				string additional = this.position == null ? " - FLAT" : " - " +
					VeltaLia.Gui.Globals.FormatQuantity(this.position.Quantity, false) + (this.position.MarketPosition == MarketPosition.Long ? "L" : "S");
				lblPosition.Text = VeltaLia.Gui.Globals.FormatQuantity(strategy.Position.Quantity, false) + additional;
				lblAverageEntry.BackColor = Color.White;
				lblAverageEntry.Text = strategy.Position.Instrument.MasterInstrument.FormatPrice(strategy.Position.AvgPrice);
			}
			else if (position == null)
            {
				// Flat: labels go back to the designer's FLAT and ENTRY placeholders.
				this.position = null;
				lblPosition.BackColor = Color.AntiqueWhite;
				lblPosition.ForeColor = Color.Black;
				lblPosition.Text = "FLAT";
				lblAverageEntry.BackColor = Color.AntiqueWhite;
				lblAverageEntry.Text = "ENTRY";
			}
            else
            {
				// Otherwise the account position of the instrument is shown, colored lime for long
				// and red for short.
				this.position = position;
				lblPosition.BackColor = position.MarketPosition == MarketPosition.Long ? Color.Lime : Color.Red;
				lblPosition.ForeColor = position.MarketPosition == MarketPosition.Long ? Color.Black : Color.White;
				lblPosition.Text = VeltaLia.Gui.Globals.FormatQuantity(position.Quantity, false);
				lblAverageEntry.BackColor = Color.White;
				lblAverageEntry.Text = position.Instrument.MasterInstrument.FormatPrice(position.AvgPrice);
			}
        }

		private Order CreateOrderAndStrategy(Account account, Instrument instrument, OrderAction action,
            OrderType orderType, TimeInForce tif, int quantity, double limitPrice, double stopPrice, 
			string oco, string name)
		{
			// The order is wrapped in a running SimulatedStop when advanced strategy management is
			// licensed and either: a Stop or StopLimit has simulation on; or a StopLimit's limit
			// lies past its stop (buy stop 1.2000 with limit 1.1995 qualifies). It is also
			// wrapped, licensed or not, on a live account whose connection lacks ECbot stop
			// support for an ECbot instrument. The account and instrument in that last test come
			// from this window, not the parameters.
			if (Array.IndexOf(Cbi.License.LicensedFeatures, LicensedFeature.AdvancedStrategyManagement) >= 0 &&
				(orderType == OrderType.Stop && EntryParameters.SimulatedOrder
				||
				orderType == OrderType.StopLimit &&
			    (EntryParameters.SimulatedOrder
				 ||
				 action == OrderAction.Buy && limitPrice < stopPrice 
				 ||
				 action == OrderAction.Sell && limitPrice > stopPrice)
				)
				||
				(Account.Mode != Mode.Simulation &&
				!Account.Connection.ECbotSupportsStops &&
				Instrument.Exchange == Exchange.ECbot))
			{
				SimulatedStop simulatedStop = new SimulatedStop();
				// The inner order is a Market order with limit 0 for Stop, and a Limit order for
				// StopLimit; both keep stopPrice. The caller gets this inner order back, so later
				// Submit or strategy Add calls act on it.
				simulatedStop.Orders.Add(account.CreateOrder(instrument, action, orderType == OrderType.Stop ? OrderType.Market : OrderType.Limit, 
					tif, quantity, orderType == OrderType.Stop ? 0 : limitPrice, stopPrice, 0, 0, OrderState.Initialized, null, oco, null, null, false, name, null, true, OrderEntry.Manual));
				simulatedStop.Account       = account;
				simulatedStop.Instrument    = instrument;
				simulatedStop.TriggerPrice  = stopPrice;
                // The volume trigger is 0 in the ECbot case and SimulatedOrderVolumeTrigger
                // otherwise; TriggerPrice is the stop price.
                simulatedStop.VolumeTrigger = (Account.Mode != Mode.Simulation && !Account.Connection.ECbotSupportsStops && 
                    Instrument.Exchange == Exchange.ECbot ? 0 : SimulatedOrderVolumeTrigger);
                simulatedStop.Running       = true;

				return simulatedStop.Orders[0];
			}
			// Any other case becomes a plain order created on the given account.
			return account.CreateOrder(instrument, action, orderType,
                                       tif, quantity, limitPrice, stopPrice, oco, name, OrderEntry.Manual);
		}

        /// <summary>
        /// Shared by all buttons and hot keys. After the checks and an optional confirmation, the
        /// exit strategy box picks one of three routes: plain orders, a new ATM strategy, or an
        /// order added to the selected running strategy.
        /// </summary>
        private void SubmitOrder(OrderAction action, double limitPrice, double stopPrice, OrderType orderType)
        {
			if (Instrument == null)
            {
				MessageBox.Show(this, "Please select an instrument.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			// An account is needed whose connection is not Disconnected; otherwise, including when
			// no account is set, control falls to the message at the end.
			if (Account != null && Account.Connection.Status != ConnectionStatus.Disconnected)
            {
				// A zero limit price is refused for Limit and StopLimit; a zero stop price is not
				// checked.
				if (limitPrice == 0                                      && 
					(orderType == OrderType.Limit || 
					 orderType == OrderType.StopLimit))
                {
					MessageBox.Show(this, "You can't have a zero limit price", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
				}

                this.Focus();

				// The confirmation shows EntryParameters.OrderQuantity, the same quantity used for
				// the order, and anything but Yes cancels the submission.
				if (Order.ConfirmOrderPlacement)
                {
					ConfirmOrderSubmission confirmOrderSubmission = new ConfirmOrderSubmission();
					confirmOrderSubmission.SetOrderInfo(Instrument, EntryParameters.OrderQuantity, action, orderType, limitPrice, stopPrice);
                    if (confirmOrderSubmission.ShowDialog() != DialogResult.Yes) return;
                }

				// "<None>" sends plain orders. Stop types get a limit of 0 and Limit types a stop
				// of 0, so an unused price box never leaks into the order.
				if (EntryParameters.cboExitStrategy.Text == "<None>")
				{
					if (EntryParameters.AccountGroup == null)
                    {
						LogEventArgs.ProcessEventArgs(new LogEventArgs("Submitting order without strategy", LogLevel.Information, LogCategory.Order));
						Order order = CreateOrderAndStrategy(Account, Instrument, action, orderType, EntryParameters.TimeInForce,
                                                     EntryParameters.OrderQuantity, orderType == OrderType.Stop ? 0 : limitPrice,
													 orderType == OrderType.Limit ? 0 : stopPrice, EntryParameters.OcoId,
													 string.Empty);
						// Orders flagged SubmitIfTouched are not submitted here.
						if (!order.SubmitIfTouched)
							order.Submit();
					}
                    else
                    {
						// One order goes to each group account that maps to a live account.
						// Unconnected accounts are logged as warnings and skipped; the rest still
						// receive theirs.
						LogEventArgs.ProcessEventArgs(new LogEventArgs("Submitting orders without strategies to '" + EntryParameters.AccountGroup.Name + "' account group", LogLevel.Information, LogCategory.Order));
						foreach (Account accountGroupAccount in EntryParameters.AccountGroup.Accounts)
                        {
							Account liveAccount = EntryParameters.GetLiveAccountByAccountGroupAccount(accountGroupAccount);
							if (liveAccount == null)
                            {
								LogEventArgs.ProcessEventArgs(new LogEventArgs("Account " + accountGroupAccount.Name + " of account group " + EntryParameters.AccountGroup.Name + " is not connected, can't place order.", LogLevel.Warning, LogCategory.Order));
								continue;
							}

							Order order = CreateOrderAndStrategy(liveAccount, Instrument, action, orderType,
                                                                 EntryParameters.TimeInForce, 
                                                                 EntryParameters.OrderQuantity, 
                                                                 orderType == OrderType.Stop ? 0 : limitPrice, 
                                                                 orderType == OrderType.Limit ? 0 : stopPrice, 
                                                                 EntryParameters.OcoId, 
                                                                 string.Empty);
							if (!order.SubmitIfTouched)
								order.Submit();
						}
					}
				}
                else if (EntryParameters.UseExitStrategy == true)
				{
					// A new ATM strategy comes from EntryParameters.Strategy; when it yields none,
					// the method returns without a message.
					if (EntryParameters.AccountGroup == null)
                    {
                        // The new strategy becomes this window's selected strategy before its
                        // entry order exists, which also drops the tracked last order in the
                        // default mode.
                        Strategy                    = EntryParameters.Strategy;

                        if (Strategy == null)
                            return;

						LogEventArgs.ProcessEventArgs(new LogEventArgs("Submitting order with strategy id-'" + strategy.Id + "' (" + ParameterType.ToString() + ")", LogLevel.Information, LogCategory.Order));
                        strategy.UseStopMarket      = UseStopMarket;

                        // On a simulation account the shadow template is cleared and a warning
                        // logged, so no shadow strategy is started from it.
                        if (Strategy.ShadowTemplate.Length > 0 && Account.Mode == Mode.Simulation)
                        {
                            Strategy.ShadowTemplate = string.Empty;
                            LogEventArgs.ProcessEventArgs(new LogEventArgs("Can't initiate a shadow strategy from a simulation account", LogLevel.Warning, LogCategory.Strategy));
                        }

						Order order = CreateOrderAndStrategy(Account, Instrument, action, orderType, EntryParameters.TimeInForce,
                                                     EntryParameters.OrderQuantity, limitPrice, stopPrice,
                                                     EntryParameters.OcoId, "Entry");
						// The entry order, named "Entry", is not submitted here: it is added to
						// the strategy, and the strategy is started.
						order.LegacyName            = order.Name;
						strategy.Orders.Add(order);
						strategy.Running            = true;
					}
                    else
                    {
						// The prototype serves this window's own account; every other group
						// account gets a clone set to its live account. All of them share a fresh
						// group id in their UserData, which the add-to-strategy route uses to find
						// siblings.
						Account liveAccount         = null;
                        AtmStrategy prototype       = EntryParameters.Strategy;

                        if (prototype == null)
                            return;

						LogEventArgs.ProcessEventArgs(new LogEventArgs("Submitting orders with strategies to '" + EntryParameters.AccountGroup.Name + "' account group (" + ParameterType.ToString() + ")", LogLevel.Information, LogCategory.Order));
                        prototype.UseStopMarket     = UseStopMarket;
                        string strategyGroupId      = Guid.NewGuid().ToString("N");

						foreach (Account accountGroupAccount in EntryParameters.AccountGroup.Accounts)
                        {
                            AtmStrategy suitableStrategy = null;
							liveAccount = EntryParameters.GetLiveAccountByAccountGroupAccount(accountGroupAccount);
							if (liveAccount == null)
                            {
								LogEventArgs.ProcessEventArgs(new LogEventArgs("Account " + accountGroupAccount.Name + " of account group " + EntryParameters.AccountGroup.Name + " is not connected, can't place order.", LogLevel.Warning, LogCategory.Order));
								continue;
							}

                            if (liveAccount.Equals(Account))
                            {
                                Strategy                = prototype;
                                suitableStrategy        = prototype;

                            }
                            else
                            {
                                suitableStrategy        = (AtmStrategy)prototype.Clone();
                                suitableStrategy.Account= liveAccount;
                            }

                            // The shadow check looks at this window's account mode for every group
                            // account.
                            if (suitableStrategy.ShadowTemplate.Length > 0 && Account.Mode == Mode.Simulation)
                            {
                                suitableStrategy.ShadowTemplate = string.Empty;
                                LogEventArgs.ProcessEventArgs(new LogEventArgs("Can't initiate a shadow strategy from a simulation account", LogLevel.Warning, LogCategory.Strategy));
                            }

                            // The group id element is added only when the strategy's UserData has
                            // none yet.
                            if (suitableStrategy.UserData[Globals.ProductName]["AccountGroupStrategyGroupId"] == null)
                            {
                                suitableStrategy.UserData[Globals.ProductName].AppendChild(suitableStrategy.UserData.CreateElement("AccountGroupStrategyGroupId"));
                                suitableStrategy.UserData[Globals.ProductName]["AccountGroupStrategyGroupId"].InnerText = strategyGroupId;
                            }

							Order order = CreateOrderAndStrategy(liveAccount, Instrument, action, orderType, EntryParameters.TimeInForce,
                                                         EntryParameters.OrderQuantity, limitPrice, stopPrice,
                                                         EntryParameters.OcoId, "Entry");
							order.LegacyName = order.Name;
							suitableStrategy.Orders.Add(order);
                            suitableStrategy.Running = true;
						}
					}
				}
                else if (strategy != null)
				{
                    // Reached when an exit strategy is named but not used, and a strategy is
                    // selected; with no strategy selected nothing is sent. While the strategy is
                    // flat with working entries, an order on the opposite side is refused, e.g.
                    // entry Buy working then Sell logs an alert and returns.
                    if (strategy.Position.MarketPosition == MarketPosition.Flat && strategy.EntryOrders.Count > 0)
                    {
                        OrderAction currentEntryAction = strategy.EntryOrders[0].OrderAction;
                        if (((currentEntryAction == OrderAction.Buy || currentEntryAction == OrderAction.BuyToCover) && (action == OrderAction.Sell || action == OrderAction.SellShort)) ||
                            ((currentEntryAction == OrderAction.Sell || currentEntryAction == OrderAction.SellShort) && (action == OrderAction.Buy || action == OrderAction.BuyToCover)))
                        {
                            LogEventArgs.ProcessEventArgs(new LogEventArgs("You can't submit an exit order to a strategy until any of its entry orders has been filled.", LogLevel.Alert, LogCategory.Strategy));
                            return;
                        }
                    }

					if (EntryParameters.AccountGroup == null)
                    {
						// The order is added to the selected strategy, not submitted directly.
						LogEventArgs.ProcessEventArgs(new LogEventArgs("Submitting order to an active strategy id-'" + strategy.Id + "'", LogLevel.Information, LogCategory.Order));
						strategy.Orders.Add(CreateOrderAndStrategy(Account, Instrument, action, orderType, EntryParameters.TimeInForce,
                                                EntryParameters.OrderQuantity, limitPrice, stopPrice,
                                                EntryParameters.OcoId, string.Empty));
					}
                    else
                    {
						LogEventArgs.ProcessEventArgs(new LogEventArgs("Submitting orders to active strategies to '" + EntryParameters.AccountGroup.Name + "' account group", LogLevel.Information, LogCategory.Order));

                        // A strategy without a group id gets the order only on its own account,
                        // even though a group is selected.
                        if (strategy.UserData[Globals.ProductName]["AccountGroupStrategyGroupId"] == null)
                        {
                            strategy.Orders.Add(CreateOrderAndStrategy(strategy.Account, Instrument, action, orderType, EntryParameters.TimeInForce,
                                                    EntryParameters.OrderQuantity, limitPrice, stopPrice,
                                                    EntryParameters.OcoId, string.Empty));
							return;
						}

						foreach (Account accountGroupAccount in EntryParameters.AccountGroup.Accounts)
                        {
							Account liveAccount = EntryParameters.GetLiveAccountByAccountGroupAccount(accountGroupAccount);
							if (liveAccount == null)
                            {
								LogEventArgs.ProcessEventArgs(new LogEventArgs("Account " + accountGroupAccount.Name + " of account group " + EntryParameters.AccountGroup.Name + " is not connected, can't place order.", LogLevel.Warning, LogCategory.Order));
								continue;
							}

                            // A clone of each live account's strategy list is walked. Every
                            // running ATM strategy carrying the same group id gets its own order,
                            // so one click reaches all siblings.
                            StrategyCollection myStrategies = (StrategyCollection) liveAccount.Strategies.Clone();
                            foreach (StrategyBase suitableStrategy in myStrategies)
                                if (suitableStrategy is AtmStrategy 
                                    && suitableStrategy.Running 
                                    && suitableStrategy.UserData[Globals.ProductName]["AccountGroupStrategyGroupId"] != null
									&& suitableStrategy.UserData[Globals.ProductName]["AccountGroupStrategyGroupId"].InnerText == strategy.UserData[Globals.ProductName]["AccountGroupStrategyGroupId"].InnerText)
                                {
									Order order = CreateOrderAndStrategy(liveAccount, Instrument, action, orderType, EntryParameters.TimeInForce,
                                                                 EntryParameters.OrderQuantity, limitPrice, stopPrice,
                                                                 EntryParameters.OcoId, string.Empty);
									suitableStrategy.Orders.Add(order);
								}
						}
					}
				}
				// Every connected route ends here, so the "must be connected" message is shown
				// only for a missing or disconnected account.
				return;
			}
            MessageBox.Show(this, "You must be connected to submit an order", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

        /// <summary>
        /// Turns a price reference into prices for the other overload. The base is the current ask
        /// or bid and must be above 0. Without an account, instrument or usable quote, nothing is
        /// sent and no message is shown.
        /// </summary>
        private void SubmitOrder(OrderAction action, double limitOffset, bool plus, MarketDataType price, double priceOffset, OrderType orderType)
		{
            if (Instrument != null && Account != null)
			{
                if (orderType == OrderType.Market)
				{
					LogEventArgs.ProcessEventArgs(new LogEventArgs("Hot Key Order FX Pro", LogLevel.Information, LogCategory.Order));
					SubmitOrder(action, 0, 0, OrderType.Market);
					return;
				}

                double basePrice = 0;

                if (price == MarketDataType.Ask && marketData != null && marketData.Ask != null && marketData.Ask.Price > 0)
                    basePrice   = marketData.Ask.Price;
                else if (price == MarketDataType.Bid && marketData != null && marketData.Bid != null && marketData.Bid.Price > 0)
                    basePrice   = marketData.Bid.Price;

                if (basePrice > 0)
                {
					LogEventArgs.ProcessEventArgs(new LogEventArgs("Hot Key Order FX Pro", LogLevel.Information, LogCategory.Order));
					// Offset in price units, upward when plus is true and downward otherwise. For
					// example, tick 0.00001, 3 ticks and plus false give -0.00003.
					priceOffset = Instrument.MasterInstrument.TickSize * (priceOffset * (plus ? 1 : -1));

                    if (orderType == OrderType.Limit)
                    {
						SubmitOrder(action, basePrice + priceOffset, 0,    OrderType.Limit);
						return;
					}

                    if (orderType == OrderType.Stop)
                    {
						SubmitOrder(action, 0,    basePrice + priceOffset, OrderType.Stop);
						return;
					}
                    // Any other type is sent as StopLimit. The stop is base plus offset, and the
                    // limit lies limitOffset more ticks above the stop for Buy and below it
                    // otherwise. E.g. bid 1.10000, limitOffset 2, tick 0.00001, Buy: stop 1.10000,
                    // limit 1.10002.
                    SubmitOrder(action, basePrice + priceOffset + Instrument.MasterInstrument.TickSize * (limitOffset * (action == OrderAction.Buy ? 1 : -1)), basePrice + priceOffset, OrderType.StopLimit);
				}
			}
		}

        private void ClosePosition()
        {
			// Uses the account of EntryParameters. When flat, every order of the instrument on
			// that account is cancelled instead of closing a position.
			if (EntryParameters.Account == null) return;
			LogEventArgs.ProcessEventArgs(new LogEventArgs("FXPro close position", LogLevel.Information, LogCategory.Default));
			if (position != null)
				position.Close();
            else
				EntryParameters.Account.CancelAllOrders(Instrument);
        }

        private void CalculateProfitLoss()
        {
            if (Account == null)
                return;

			double pnl      = 0;
			// In the default mode the position of a selected strategy that is not flat is used;
			// otherwise the instrument's account position.
			Position _position = AtmStrategySelectionMode == AtmStrategySelectionMode.SelectActiveAtmStrategyOnOrderSubmission
													&& strategy != null && strategy.Position.Quantity != 0 ? strategy.Position : position;

			if (_position == null && ShowRealizedProfitLoss)
            {
                // Flat with realized PnL display: the account's realized PnL is shown in the
                // currency last reported by OnAccountUpdate, which is US dollars until a report
                // arrives.
                pnl                  = Account.GetAccountValue(AccountItem.RealizedProfitLoss, currency).Value;
                // Only values above zero are lime, so a zero PnL shows red.
                lblProfitLoss.ForeColor = pnl > 0 ? Color.Lime : Color.Red;
				lblProfitLoss.Text      = VeltaLia.Gui.Globals.FormatCurrency(pnl, currency);
                return;
			}

			// Open PnL uses the side a closing order would trade against: the bid for a long and
			// the ask for a short. When that quote is missing, the label keeps its old value.
			if (_position != null && marketData != null)
			{
				double mktPrice = 0;
				// The last price is used only for non-currency instruments with
				// Position.UseLastPrice4PL set; with no last trade the label is left unchanged.
				if (Instrument.MasterInstrument.InstrumentType != InstrumentType.Currency && Position.UseLastPrice4PL)
				{
					if (marketData.Last != null)
						mktPrice = marketData.Last.Price;
					else
						return;
				}
				else
				if (_position.MarketPosition == MarketPosition.Long && marketData.Bid != null)
					mktPrice = marketData.Bid.Price;
				else
				if (_position.MarketPosition == MarketPosition.Short && marketData.Ask != null)
					mktPrice = marketData.Ask.Price;
				else
					return;

                pnl = _position.GetProfitLoss(mktPrice, PerformanceUnit);
				lblProfitLoss.ForeColor = pnl > 0 ? Color.Lime : Color.Red;
				// Points are formatted as a price, percent with the "P" format in the current
				// culture, and currency in the instrument's currency.
				if (PerformanceUnit == PerformanceUnit.Points)
					lblProfitLoss.Text = Instrument.MasterInstrument.FormatPrice(pnl);
				else
					if (PerformanceUnit == PerformanceUnit.Percent)
						lblProfitLoss.Text = pnl.ToString("P", Globals.CurrentCulture);
					else
						lblProfitLoss.Text = VeltaLia.Gui.Globals.FormatCurrency(pnl, _position.Instrument.MasterInstrument.Currency);
			}
		}

		private void Reverse()
        {
			Position position = this.Position;
			// Refused without an account or instrument, or while an earlier reverse order is
			// outstanding.
			if (Account == null || Instrument == null || reverseOrder != null)
				return;

            OrderAction action = OrderAction.Buy;
			// The side is opposite to the account position, else opposite to the selected
			// strategy's position, where flat counts as not long and gives Buy. With neither a
			// position nor a strategy, nothing happens.
			if (position != null)
				action = position.MarketPosition == MarketPosition.Long ? OrderAction.Sell : OrderAction.Buy;
			else if (strategy != null)
				action = strategy.Position.MarketPosition == MarketPosition.Long ? OrderAction.Sell : OrderAction.Buy;
            else
                return;

			LogEventArgs.ProcessEventArgs(new LogEventArgs("Reversing...", LogLevel.Information, LogCategory.Position));

			if (strategy != null)
			{
				// A new strategy is rebuilt from the "_Original" settings stored in the current
				// strategy's UserData. It then gets fresh UserData holding its own "_Original"
				// copy, so it can be reversed again later.
				AtmStrategy reverseStrategy = new Deserializer(this.strategy.UserData, new string[] { "_Original" }, typeof(AtmStrategy).Assembly.GetType(strategy.GetType().FullName)).Deserialize() as AtmStrategy;
				reverseStrategy.UserData = new System.Xml.XmlDocument();
				reverseStrategy.UserData.AppendChild(reverseStrategy.UserData.CreateElement(Globals.ProductName));
				new Serializer(reverseStrategy.UserData, new string[] { "_Original" }, reverseStrategy).Serialize();
				reverseStrategy.UseStopMarket = strategy.UseStopMarket;
				reverseStrategy.TimeInForce   = strategy.TimeInForce;
				reverseStrategy.InitialEntryPrice = 0;
				// The reverse size is the sum of the new strategy's bracket quantities, not the
				// current position size; brackets of 1 and 2 give a market entry of 3.
				int quantity = 0;
				foreach (Bracket bracket in reverseStrategy.Brackets)
					quantity += bracket.Quantity;

				// In the default mode only the strategy is closed; otherwise the whole instrument
				// position is closed or its orders cancelled.
				if (AtmStrategySelectionMode != AtmStrategySelectionMode.SelectActiveAtmStrategyOnOrderSubmission)
					ClosePosition();
				else
					strategy.CloseStrategy();
				// A market entry named "Entry" is added and the strategy started; reverseOrder and
				// Strategy both point at the new strategy's entry.
				Order order = Account.CreateOrder(Instrument, action, OrderType.Market, reverseStrategy.TimeInForce, quantity,
                                                       0, 0, string.Empty, "Entry", OrderEntry.Manual);
				order.LegacyName = order.Name;
				reverseStrategy.Orders.Add(order);
				reverseOrder = order;
				Strategy = reverseStrategy;
				reverseStrategy.Running = true;
        }
        else
        {
				// Without a strategy, the position is closed and a market order of the same size
				// is sent the other way; a long of 5 gets a sell close plus a sell market order of
				// 5.
				int quantity = position.Quantity;
				ClosePosition();
				reverseOrder = Account.CreateOrder(Instrument, action, OrderType.Market, EntryParameters.TimeInForce,
                                           quantity, 0, 0, string.Empty, string.Empty, OrderEntry.Manual);
				reverseOrder.Submit();
			}
			new Sound(SoundType.Reversing).Play();
        }

		private void OnLoad(object sender, System.EventArgs e)
        {
            // Locking on the type object serializes access to the static logged flag across
            // windows.
            lock (this.GetType())
			    if (!logged)
                {
                    Cbi.License.Log(this.GetType().Name);
				    logged = true;
			    }

			// Every FX Pro window gives its order grid the same fixed options key.
			grdOrders.Grid.WorkspaceOptions = new WorkspaceOptions("Grid-4ACF50EC-FFB2-483C-96EB-C7007E6ADC78");
			if (workspaceOptions == null)
				workspaceOptions = new WorkspaceOptions(this.GetType().Name + "-" + Guid.NewGuid().ToString("N"), this);
			toolTip.Active = VeltaLia.Gui.Globals.ShowToolTips;

            // Same sub-pip visibility rule as in UpdateMarketDataDisplay, applied before any quote
            // arrives.
            lblAskSubPip.Visible = lblBidSubPip.Visible = !(MasterInstrument.SubPipSupport == SubPipSupport.None);

			// Market is the starting type; through OnOrderTypeChanged this disables both price
			// boxes.
			cboOrderType.SelectedItem = "Market";
            // Quote polling starts only once the form has loaded; Dispose detaches it.
            Connection.RealTimeDataUpdated += new EventHandler(OnRealTimeDataUpdated);
        }

        private void OnMarketData(object sender, MarketDataEventArgs e)
        {
        }

		private void OnMouseEnter(object sender, EventArgs e)
		{
			((Button) sender).BackColor = HighlightColor;
		}

		/// <summary>
		/// Sell buttons get SellColor and buy buttons BuyColor; any other hovered button
		/// (breakeven, close) gets ActionColor.
		/// </summary>
		private void OnMouseLeave(object sender, EventArgs e)
		{
			((Button) sender).BackColor =  
				 (Button) sender == btnSellAsk || 
				 (Button) sender == btnSellMarket ? SellColor :
                 (Button) sender == btnBuyBid || 
					 (Button) sender == btnBuyMarket ? BuyColor : ActionColor;
        }

        private void OnAccountUpdate(object sender, AccountUpdateEventArgs e)
        {
            // Only realized PnL updates are used; their currency is kept for the flat PnL display.
            if (e.ItemType == AccountItem.RealizedProfitLoss)
            {
                currency = e.Currency;
                CalculateProfitLoss();
            }
        }

		private void OnPositionUpdate(object sender, PositionUpdateEventArgs e)
        {
			// Updates of other instruments are ignored.
			if (Instrument != null && e.Position.Instrument.IsEqual(Instrument))
            {
				// On removal the labels reset to FLAT and the neutral PnL. With realized PnL
				// display on, the account is asked to update its PnL.
				if (e.Operation == Operation.Remove)
                {
					UpdatePosition((Position)null);
					lblProfitLoss.Text      = "PnL";
					lblProfitLoss.ForeColor = Color.White;
					lblProfitLoss.BackColor = Color.Black;
                    if (ShowRealizedProfitLoss)
                    {
                        Account.UpdateProfitLoss();
                   }
                }
                else
                {
                    // Otherwise the position is redrawn and the open PnL is computed from the
                    // current quotes.
                    UpdatePosition(e.Position);
					lblProfitLoss.BackColor = Color.Black;
					lblProfitLoss.ForeColor = Color.White;
					CalculateProfitLoss();
				}
			}
		}

		private void OnOrderStatus(object sender, OrderStatusEventArgs e)
		{
			// A terminated order clears whichever tracked order has the same Token, checking the
			// last submitted order before the reverse order.
			if (e.Order.TerminatedState)
            {
				if (lastSubmittedOrder != null && lastSubmittedOrder.Token == e.Order.Token)
                {
					lastSubmittedOrder = null;
				}
				else if (reverseOrder != null && reverseOrder.Token == e.Order.Token)
                {
					reverseOrder       = null;
				}
			}
            else if (e.Order.OrderState == OrderState.PendingSubmit &&
					VeltaLia.Gui.SuperDom.SuperDom.QualifiesAsLastSubmitted(e.Order) &&
					Account.Orders[Account.Orders.Count - 1].Token == e.Order.Token)
            {
				// An order becomes the last submitted one when it is pending submit, qualifies by
				// the SuperDom rule, and is the newest order on the account.
				lastSubmittedOrder = e.Order;
			}
		}

		private void OnRealTimeDataUpdated(object sender, EventArgs e)
        {
			// Does nothing while hidden or without a stream. Otherwise it returns until
			// uiUpdateNext, then pushes that time 250 ms ahead. A change skipped this way still
			// differs from the drawn values, so the next pass draws it.
			if (Visible && marketData != null)
            {
				if (DateTime.Now < uiUpdateNext) return;
				uiUpdateNext = DateTime.Now.AddMilliseconds(uiUpdateMilliSeconds);

				// A side is redrawn, and PnL recalculated, only when its price or size differs
				// from what was last drawn.
				if (marketData.Ask != null && (marketData.Ask.Price != oldAskPrice || marketData.Ask.Volume != oldAskVolume))
                {
					CalculateProfitLoss();
					UpdateMarketDataDisplay(MarketDataType.Ask, marketData.Ask.Price, marketData.Ask.Volume);

                    // upTick is true only when the ask rose, so a change in size alone turns the
                    // arrow down. The label repaints only when the direction flips.
                    bool oldUpTick = upTick;
                    upTick = marketData.Ask.Price > oldAskPrice;
                    if (oldUpTick != upTick)
	                    lblArrow.Refresh();

					oldAskPrice = marketData.Ask.Price;
					oldAskVolume = marketData.Ask.Volume;
				}

				if (marketData.Bid != null && (marketData.Bid.Price != oldBidPrice || marketData.Bid.Volume != oldBidVolume))
				{
					CalculateProfitLoss();
					UpdateMarketDataDisplay(MarketDataType.Bid, marketData.Bid.Price, marketData.Bid.Volume);
					oldBidPrice  = marketData.Bid.Price;
					oldBidVolume = marketData.Bid.Volume;
				}

				// A change in the last price refreshes PnL only on providers other than the four
				// checked; it draws nothing itself.
				if (marketData.Last != null && marketData.Last.Price != oldLastPrice 
					&& Account.Provider != Provider.Gain
					&& Account.Provider != Provider.Provider6
					&& Account.Provider != Provider.Provider10
					&& Account.Provider != Provider.Provider21)
                {
					CalculateProfitLoss();
					oldLastPrice = marketData.Last.Price;
				}
			}
        }

		private void OnSelectedStrategyChanged(object sender, System.EventArgs e)
		{
            // The choice is pushed to EntryParameters only when the two differ, then the display
            // is rebuilt.
            if (EntryParameters.cboExitStrategy.SelectedItem != cboStrategy.SelectedItem)
            {
				EntryParameters.cboExitStrategy.SelectedItem = cboStrategy.SelectedItem;
                ResetDisplay();
            }
		}

		private void OnInstrumentChanged(object sender, System.EventArgs e)
		{
			// Ignored while code is filling or selecting the box, and when nothing is selected.
			if (!instrumentsLoading && cboInstrument.SelectedIndex >= 0)
                Instrument = (Instrument)cboInstrument.SelectedItem;
		}

		private void OnInstrumentListUpdated(object sender, System.EventArgs e)
		{
            if (System.Windows.Forms.Application.ExecutablePath.ToLower().IndexOf("devenv.exe") > -1)
                return;
			
            if (!(sender is InstrumentList) && ((InstrumentList) sender).Name != "Default") return;

			// The box is rebuilt from the Default list, keeping currencies that are not CFDs, with
			// the guard raised. An instrument added earlier by the Instrument setter that is not
			// in the list is dropped.
			instrumentsLoading = true;
			Instrument instrument = (Instrument) cboInstrument.SelectedItem;
			cboInstrument.Items.Clear();

			foreach (Instrument defaultInstrument in defaultInstrumentList.Instruments)
                if (defaultInstrument.MasterInstrument.InstrumentType == InstrumentType.Currency &&
					!defaultInstrument.MasterInstrument.IsCfd)
					cboInstrument.Items.Add(defaultInstrument);

			// The previously selected object is selected again; with none, the selection is
			// cleared.
			if (instrument != null)
				cboInstrument.SelectedItem = instrument;
            else
				cboInstrument.SelectedIndex = -1;

			instrumentsLoading = false;
		}

		private void OnLevel2ControlPriceSelected(object sender, PriceSelectedEventArgs e)
        {
			// A price picked in the depth view fills both the limit and stop boxes; the order type
			// decides which one is sent.
			nudLimitPrice.Value = nudStopPrice.Value = (decimal)e.Price;
		}

		private void OnLicenseChanged(object sender, EventArgs e)
        {
			// The strategy box and its button are usable only with advanced strategy management
			// licensed.
			cboStrategy.Enabled   = Array.IndexOf(Cbi.License.LicensedFeatures, LicensedFeature.AdvancedStrategyManagement) >= 0;
			btnSelectStrategy.Enabled = Array.IndexOf(Cbi.License.LicensedFeatures, LicensedFeature.AdvancedStrategyManagement) >= 0;
		}

		private void OnFormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
            // Clearing account and instrument through their setters detaches their handlers and
            // the stream before the global handlers are removed.
            Account                                  = null;
            Instrument                               = null;
            Account.Reset                               -= new EventHandler(OnAccountReset);
            Globals.Connections.ConnectionStatus        -= new ConnectionStatusEventHandler(OnConnectionStatus);
            Cbi.License.LicenseChanged                      -= new EventHandler(OnLicenseChanged);
            InstrumentList.Updated                      -= new EventHandler(OnInstrumentListUpdated);
		}

		private void OnHelpRequested(object sender, System.Windows.Forms.HelpEventArgs e)
		{
			Help.ShowHelp(VeltaLia.Gui.Globals.DummyHelpForm, VeltaLia.Gui.Globals.HelpNameSpace, "FX_Pro.htm");
			e.Handled = true;
		}

		private void OnContextMenuOpening(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Check marks copy the current state each time the menu opens. Close-at-time, OCO and
			// simulated order are enabled only with advanced strategy management licensed.
			mnuAlwaysOnTop.Checked  = TopMost;
			mnuShowLevel2.Checked   = ShowLevel2;

			if (EntryParameters != null)
            {
				mnuOcoOrder.Checked       = EntryParameters.Oco;
				mnuSimulatedOrder.Checked = EntryParameters.SimulatedOrder;
                if (Array.IndexOf(Cbi.License.LicensedFeatures, LicensedFeature.AdvancedStrategyManagement) >= 0)
                {
                    mnuCloseAtTime.Enabled    = true;
					mnuOcoOrder.Enabled       = true;
					mnuSimulatedOrder.Enabled = true;
				}
                else
                {
                    mnuCloseAtTime.Enabled    = false;
					mnuOcoOrder.Enabled       = false;
					mnuSimulatedOrder.Enabled = false;
				}
			}

			// Add and remove target items and their separator show only when a strategy is
			// selected.
			mnuAddTarget.Visible = mnuRemoveTarget.Visible = sepAddRemoveTarget.Visible = (Strategy != null);
        }

		private void OnAccountReset(object sender, EventArgs e)
		{
			// Only resets of this window's account, matched by Id, clear the tracked order and
			// rebuild the display.
			if (Account != null && Account.Id == ((Account)sender).Id)
            {
				lastSubmittedOrder = null;
				ResetDisplay();
			}
		}

        private void OnConnectionStatus(object sender, ConnectionStatusEventArgs e)
        {
			// After a reconnect, the instrument the box still shows (a disconnect cleared it) is
			// re-assigned so a new stream can be picked up.
			if (e.Status == ConnectionStatus.Connected && e.OldStatus == ConnectionStatus.Connecting)
                Instrument                            = cboInstrument.SelectedItem as Instrument;
			else if (e.Status == ConnectionStatus.Disconnected)
            {
				// Accounts of the disconnected connection are removed from the box. The old
				// selection is kept if it survives, else the first remaining account is chosen;
				// with none left, Account becomes null.
				object selectedAccount = cboAccount.SelectedItem;
				System.Collections.ArrayList disconnectedAccounts = new System.Collections.ArrayList();
				foreach (object o in cboAccount.Items)
					if (o is Account && ((Account) o).Connection == e.Connection)
						disconnectedAccounts.Add(o);

				foreach (Account account in disconnectedAccounts)
					cboAccount.Items.Remove(account);

				if (cboAccount.Items.Count > 0)
                {
					if (selectedAccount != null && cboAccount.Items.Contains(selectedAccount))
						cboAccount.SelectedItem = selectedAccount;
					else
						cboAccount.SelectedIndex = 0;
				}
                else
                {
					cboAccount.SelectedItem = null;
                    Account = null;
				}

                // The instrument is cleared whichever connection dropped, which also releases the
                // stream.
                Instrument = null;
			}
        }

		private void OnShowLevel2Clicked(object sender, EventArgs e)
		{
			ShowLevel2 = !ShowLevel2;
		}

		private void OnAlwaysOnTopClicked(object sender, System.EventArgs e)
		{
			// The check mark still shows TopMost as it was when the menu opened, so the click
			// inverts it.
			TopMost = !mnuAlwaysOnTop.Checked;
		}

		private void OnAccountChanged(object sender, System.EventArgs e)
		{
			// Ignored while accounts are loading or nothing is selected; the choice is then pushed
			// to EntryParameters as well.
			if (!accountsLoading && cboAccount.SelectedIndex >= 0)
            {
				Account = (Account) cboAccount.SelectedItem;
				EntryParameters.cboAccount.SelectedItem = cboAccount.SelectedItem;
			}
		}
		
		private void OnEntryParametersAccountsChanged(object sender, System.EventArgs e)
		{
			// In global simulation mode only simulation accounts are listed and the box is
			// disabled. Selecting an item here runs OnAccountChanged, which sets Account.
			cboAccount.Items.Clear();
            
			foreach (object o in EntryParameters.cboAccount.Items)
				if (!VeltaLia.Gui.Globals.GlobalSimulationMode || (o is Account && (o as Account).Mode == Mode.Simulation))
               		cboAccount.Items.Add(o);

			cboAccount.SelectedItem = EntryParameters.cboAccount.SelectedItem;
			// When EntryParameters has no selection, or one not listed here, the first account is
			// taken.
			if (cboAccount.SelectedItem == null && cboAccount.Items.Count > 0)
				cboAccount.SelectedItem = cboAccount.Items[0];

			cboAccount.Enabled = !VeltaLia.Gui.Globals.GlobalSimulationMode;
		}

		private void OnEntryParametersQuantityChanged(object sender, System.EventArgs e)
		{
			// Values are compared before copying, so the two quantity boxes do not echo
			// ValueChanged back and forth.
			if (nudQuantity.Value != ((NumericUpDown)EntryParameters.nudOrderQuantity).Value)
				nudQuantity.Value = ((NumericUpDown)EntryParameters.nudOrderQuantity).Value;
		}

		private void OnEntryParametersStrategiesChanged(object sender, System.EventArgs e)
		{
            // Names are copied as strings; setting the selection runs OnSelectedStrategyChanged.
            cboStrategy.Items.Clear();
                
			foreach (string o in EntryParameters.cboExitStrategy.Items)
                cboStrategy.Items.Add(o);

			cboStrategy.SelectedItem = EntryParameters.cboExitStrategy.SelectedItem;
		}

		private void OnOrderTypeChanged(object sender, System.EventArgs e)
		{
			// Each type enables only the price boxes it uses; StopLimit enables both.
			if (cboOrderType.Text == "Limit")
            {
				lblLimitPrice.Enabled = true;
				nudLimitPrice.Enabled = true;
				lblStopPrice.Enabled  = false;
				nudStopPrice.Enabled  = false;
			}
            else
            if (cboOrderType.Text == "Market")
            {
				lblLimitPrice.Enabled = false;
				nudLimitPrice.Enabled = false;
				lblStopPrice.Enabled  = false;
				nudStopPrice.Enabled  = false;
			}
            else
            if (cboOrderType.Text == "Stop")
            {
				lblLimitPrice.Enabled = false;
				nudLimitPrice.Enabled = false;
                lblStopPrice.Enabled  = true;
				nudStopPrice.Enabled  = true;
			}
            else
            if (cboOrderType.Text == "StopLimit")
            {
                lblLimitPrice.Enabled = true;
				nudLimitPrice.Enabled = true;
				lblStopPrice.Enabled  = true;
				nudStopPrice.Enabled  = true;
			}
		}

		private void OnBuyClicked(object sender, System.EventArgs e)
		{
			// Focus leaves the button first. The chosen type decides which box values are sent,
			// and the unused price is passed as 0.
			lblOrderType.Focus();

			if (cboOrderType.Text == "Market")
				SubmitOrder(OrderAction.Buy, 0, 0, OrderType.Market);
			else if (cboOrderType.Text == "Limit")
				SubmitOrder(OrderAction.Buy, (double)nudLimitPrice.Value, 0, OrderType.Limit);
			else if (cboOrderType.Text == "Stop")
				SubmitOrder(OrderAction.Buy, 0, (double)nudStopPrice.Value, OrderType.Stop);
			else if (cboOrderType.Text == "StopLimit")
				SubmitOrder(OrderAction.Buy, (double)nudLimitPrice.Value, (double)nudStopPrice.Value, OrderType.StopLimit);
		}

		private void OnSellClicked(object sender, System.EventArgs e)
		{
			lblOrderType.Focus();

			if (cboOrderType.Text == "Market")
				SubmitOrder(OrderAction.Sell, 0, 0, OrderType.Market);
			else if (cboOrderType.Text == "Limit")
				SubmitOrder(OrderAction.Sell, (double)nudLimitPrice.Value, 0, OrderType.Limit);
			else if (cboOrderType.Text == "Stop")
				SubmitOrder(OrderAction.Sell, 0, (double)nudStopPrice.Value, OrderType.Stop);
			else if (cboOrderType.Text == "StopLimit")
				SubmitOrder(OrderAction.Sell, (double)nudLimitPrice.Value, (double)nudStopPrice.Value, OrderType.StopLimit);
		}

		private void OnBuyBidClicked(object sender, EventArgs e)
		{
			lblOrderType.Focus();
			// With no bid quote nothing is sent and no message is shown; the bid is used as the
			// limit price.
			if (marketData != null && marketData.Bid != null)
                SubmitOrder(OrderAction.Buy, marketData.Bid.Price, 0, OrderType.Limit);
		}

		private void OnSellAskClicked(object sender, EventArgs e)
		{
			lblOrderType.Focus();
			// Sell at the current ask as a limit; without an ask quote the click does nothing.
			if (marketData != null && marketData.Ask != null)
                SubmitOrder(OrderAction.Sell, marketData.Ask.Price, 0, OrderType.Limit);
		}

		private void OnSubmitMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			lblOrderType.Focus();
			if (e.Button != MouseButtons.Left)
				return;

			if (cboOrderType.Text == "Buy Limit")
				SubmitOrder(OrderAction.Buy, System.Convert.ToDouble(nudLimitPrice.Value), 0, OrderType.Limit);
			else if (cboOrderType.Text == "Buy Stop")
				SubmitOrder(OrderAction.Buy, 0, System.Convert.ToDouble(nudStopPrice.Value), OrderType.Stop);
			else if (cboOrderType.Text == "Sell Limit")
				SubmitOrder(OrderAction.Sell, System.Convert.ToDouble(nudLimitPrice.Value), 0, OrderType.Limit);
			else if (cboOrderType.Text == "Sell Stop")
				SubmitOrder(OrderAction.Sell, 0, System.Convert.ToDouble(nudStopPrice.Value), OrderType.Stop);
		}

		private void OnEntryParamtersClicked(object sender, EventArgs e)
		{
			// The dialog opens on this window's account and strategy. Its choices are copied back
			// only when its ok flag is true after it closes.
			EntryParameters.cboAccount.SelectedItem      = cboAccount.SelectedItem;
			EntryParameters.cboExitStrategy.SelectedItem = cboStrategy.SelectedItem;
			fxProEntryParameters.ok                      = false;
			fxProEntryParameters.TopMost                 = TopMost;
			fxProEntryParameters.ShowDialog();

			if (!fxProEntryParameters.ok)
				return;

			cboAccount.SelectedItem  = EntryParameters.cboAccount.SelectedItem;
			cboStrategy.SelectedItem = EntryParameters.cboExitStrategy.SelectedItem;
		}

		private void OnOCOOrderClicked(object sender, System.EventArgs e)
		{
			// Toggles OCO in EntryParameters and shows the "oco" marker while it is on.
			lblOco.Visible = EntryParameters.Oco = !EntryParameters.Oco;
		}

		private void OnSimulatedOrderClicked(object sender, System.EventArgs e)
		{
			// Toggles simulated orders and shows the "so" marker while they are on.
			lblSimOrder.Visible = EntryParameters.SimulatedOrder = !EntryParameters.SimulatedOrder;
		}

		private void OnQuantityChanged(object sender, System.EventArgs e)
		{
			// Compare first, for the same reason as the opposite handler.
			if (EntryParameters.nudOrderQuantity.Value != nudQuantity.Value)
				EntryParameters.nudOrderQuantity.Value = nudQuantity.Value;
		}

		private void OnPropertiesClicked(object sender, EventArgs e)
		{
			// TopMost is turned off while the properties dialog is open, then restored.
			bool oldTopMost       = TopMost;
			TopMost               = false;
			Properties properties = new Properties();
			properties.FXPro      = this;
			properties.ShowDialog();
			TopMost               = oldTopMost;
		}

        private void OnCancelAllOrdersClicked(object sender, EventArgs e)
        {
			// Cancels orders of every instrument (null) on every account of every connection, not
			// only this window's, under both locks.
			lock (Globals.Connections)
				foreach (Connection connection in Globals.Connections)
					lock (connection.Accounts)
						foreach (Account account in connection.Accounts)
							account.CancelAllOrders(null);
        }

        private void OnFlattenEveryThingClicked(object sender, EventArgs e)
        {
			VeltaLia.Gui.SuperDom.SuperDom.FlattenEverything();
        }

		private void OnCloseMouseDown(object sender, MouseEventArgs e)
		{
			lblOrderType.Focus();
			// Left click: outside the default mode, close the position; in it, close the selected
			// strategy, or the position when no strategy is selected. Middle click closes only a
			// strategy and warns when none is selected.
			if (e.Button == MouseButtons.Left && AtmStrategySelectionMode != AtmStrategySelectionMode.SelectActiveAtmStrategyOnOrderSubmission)
				ClosePosition();
			else if (e.Button == MouseButtons.Left && strategy != null)
				strategy.CloseStrategy();
			else if (e.Button == MouseButtons.Left && strategy == null)
				ClosePosition();
			else if (e.Button == MouseButtons.Middle && strategy != null)
				strategy.CloseStrategy();
			else if (e.Button == MouseButtons.Middle && strategy == null)
				MessageBox.Show(this, "Please select a strategy to close.", "Warning");
		}

		/// <summary>
		/// A stopped strategy is dropped so that buttons and hot keys no longer act on it; an ATM
		/// strategy started on this account and instrument (recovered at a Connect) is taken up.
		/// </summary>
		private void OnStrategyStatus(object sender, VeltaLia.Strategy.StatusChangedEventArgs e)
        {
			// Clearing through the setter also drops lastSubmittedOrder in the default mode.
			if (e.StatusChange == StatusChange.Stopped &&
				strategy != null &&
				strategy.Equals(e.Strategy)) {
				Strategy = null;
			}
			else if (e.StatusChange == StatusChange.Started && strategy == null && e.Strategy is AtmStrategy && e.Strategy.Account == Account && Instrument != null && Instrument.IsEqual(e.Strategy.Instrument))
				ResetDisplay();
		}

		public void Restore(XmlDocument document, XmlElement element)
		{
			// Elements are read in this order. A required element that is missing throws, and the
			// empty catch ends the restore there, keeping the values already applied.
			try
			{
				ActionColor                  = SerializableColor.FromString(element["ActionColor"].InnerText);
				AdvancedOptions              = System.Convert.ToBoolean(element["AdvancedOptions"].InnerText);
				TopMost                      = System.Convert.ToBoolean(element["AlwaysOnTop"].InnerText);
				AtmStrategySelectionMode     = (AtmStrategySelectionMode)Enum.Parse(typeof(AtmStrategySelectionMode), element["AtmStrategySelectionMode"].InnerText);
				BuyColor                     = SerializableColor.FromString(element["BuyColor"].InnerText);
				CaptionDisplay               = (CaptionDisplay)Enum.Parse(typeof(CaptionDisplay), element["CaptionDisplay"].InnerText);
				HighlightColor               = SerializableColor.FromString(element["HighlightColor"].InnerText);
				Level2Font                   = SerializableFont.FromString(element["Level2Font"].InnerText);
				linkButton.Color             = SerializableColor.FromString(element["LinkColor"].InnerText);
				EntryParameters.Oco          = System.Convert.ToBoolean(element["Oco"].InnerText);
				ParameterType                = (CalculationMode)Enum.Parse(typeof(CalculationMode), element["ParameterType"].InnerText);
				ScaleQuantity                = System.Convert.ToInt32(element["ScaleQuantity"].InnerText);
				SellColor                    = SerializableColor.FromString(element["SellColor"].InnerText);
				ShowRealizedProfitLoss       = System.Convert.ToBoolean(element["ShowRealizedProfitLoss"].InnerText);
				EntryParameters.SimulatedOrder = System.Convert.ToBoolean(element["SimulatedOrder"].InnerText);
				SimulatedOrderVolumeTrigger  = System.Convert.ToInt32(element["SimulatedOrderVolumeTrigger"].InnerText);
				splOrdersLevels.SplitterDistance = System.Convert.ToInt32(element["SplitterDistance"].InnerText);
				
				// Only these two optional elements are checked for presence before reading.
				if (element["SimulationBackColor"] != null)
					SimulationBackColor = SerializableColor.FromString(element["SimulationBackColor"].InnerText);

                if (element["PerformanceUnit"] != null)
                    PerformanceUnit = (PerformanceUnit)Enum.Parse(typeof(PerformanceUnit), element["PerformanceUnit"].InnerText);

                // An empty instrument text keeps the current instrument.
                if (element["Instrument"].InnerText.Length > 0)
				    Instrument                   = Instrument.GetObject(element["Instrument"].InnerText);

				// The saved strategy name is applied only when EntryParameters lists a string with
				// that exact text.
				if (element["Strategy"].InnerText.Length > 0)
                {
					foreach (object o in EntryParameters.cboExitStrategy.Items)
						if (o is string && o.ToString() == element["Strategy"].InnerText)
                        {
					EntryParameters.cboExitStrategy.Text  = element["Strategy"].InnerText;
							break;
						}
				}

				level2Control.RestoreFromXml(document, element["Level2Control"]);
				// Level II is hidden by collapsing the panel and halving the splitter, without
				// shrinking the form as the ShowLevel2 setter would.
				if (!Convert.ToBoolean(element["ShowLevel2"].InnerText))
                {
					splOrdersLevels.Panel2Collapsed = true;
					splOrdersLevels.Height = splOrdersLevels.Height - splOrdersLevels.Height / 2;
				}
			}
			catch {}
		}

		public void Save(XmlDocument document, XmlElement element)
		{
			// Missing child elements are created first, so every value below can be written by
			// name.
			if (element["ActionColor"] == null)
				element.AppendChild(document.CreateElement("ActionColor"));
			if (element["AdvancedOptions"] == null)
				element.AppendChild(document.CreateElement("AdvancedOptions"));
			if (element["AlwaysOnTop"] == null)
				element.AppendChild(document.CreateElement("AlwaysOnTop"));
			if (element["AtmStrategySelectionMode"] == null)
				element.AppendChild(document.CreateElement("AtmStrategySelectionMode"));
            if (element["BuyColor"] == null)
				element.AppendChild(document.CreateElement("BuyColor"));
			if (element["CaptionDisplay"] == null)
				element.AppendChild(document.CreateElement("CaptionDisplay"));
			if (element["HighlightColor"] == null)
				element.AppendChild(document.CreateElement("HighlightColor"));
			if (element["Instrument"] == null)
				element.AppendChild(document.CreateElement("Instrument"));
			if (element["Level2Control"] == null)
				element.AppendChild(document.CreateElement("Level2Control"));
			if (element["Level2Font"] == null)
				element.AppendChild(document.CreateElement("Level2Font"));
			if (element["LinkColor"] == null)
				element.AppendChild(document.CreateElement("LinkColor"));
			if (element["Oco"] == null)
				element.AppendChild(document.CreateElement("Oco"));
			if (element["ParameterType"] == null)
				element.AppendChild(document.CreateElement("ParameterType"));
			if (element["PerformanceUnit"] == null)
				element.AppendChild(document.CreateElement("PerformanceUnit"));
			if (element["ScaleQuantity"] == null)
				element.AppendChild(document.CreateElement("ScaleQuantity"));
			if (element["SellColor"] == null)
				element.AppendChild(document.CreateElement("SellColor"));
			if (element["ShowLevel2"] == null)
				element.AppendChild(document.CreateElement("ShowLevel2"));
			if (element["ShowRealizedProfitLoss"] == null)
				element.AppendChild(document.CreateElement("ShowRealizedProfitLoss"));
			if (element["SimulationBackColor"] == null)
				element.AppendChild(document.CreateElement("SimulationBackColor"));
			if (element["SimulatedOrder"] == null)
				element.AppendChild(document.CreateElement("SimulatedOrder"));
			if (element["SimulatedOrderVolumeTrigger"] == null)
				element.AppendChild(document.CreateElement("SimulatedOrderVolumeTrigger"));
			if (element["SplitterDistance"] == null)
				element.AppendChild(document.CreateElement("SplitterDistance"));
			if (element["Strategy"] == null)
				element.AppendChild(document.CreateElement("Strategy"));

			element["ActionColor"].InnerText                 = SerializableColor.ToString(ActionColor);
			element["AdvancedOptions"].InnerText             = AdvancedOptions.ToString();
			element["AlwaysOnTop"].InnerText                 = TopMost.ToString();
			element["AtmStrategySelectionMode"].InnerText    = AtmStrategySelectionMode.ToString();
			element["BuyColor"].InnerText                    = SerializableColor.ToString(BuyColor);
			element["CaptionDisplay"].InnerText              = CaptionDisplay.ToString();
			element["HighlightColor"].InnerText              = SerializableColor.ToString(HighlightColor);
			element["Instrument"].InnerText                  = Instrument == null ? string.Empty : Instrument.ToString();
			element["Level2Font"].InnerText                  = SerializableFont.ToString(Level2Font);
			element["LinkColor"].InnerText                   = SerializableColor.ToString(linkButton.Color);
			element["Oco"].InnerText                         = EntryParameters.Oco.ToString();
			element["ParameterType"].InnerText               = ParameterType.ToString();
			element["PerformanceUnit"].InnerText             = PerformanceUnit.ToString();
			element["ScaleQuantity"].InnerText               = ScaleQuantity.ToString();
			element["SellColor"].InnerText                   = SerializableColor.ToString(SellColor);
			element["ShowLevel2"].InnerText                  = ShowLevel2.ToString();
			element["ShowRealizedProfitLoss"].InnerText      = ShowRealizedProfitLoss.ToString();
			element["SimulationBackColor"].InnerText         = SerializableColor.ToString(SimulationBackColor);
			element["SimulatedOrder"].InnerText              = EntryParameters.SimulatedOrder.ToString();
			element["SimulatedOrderVolumeTrigger"].InnerText = SimulatedOrderVolumeTrigger.ToString();
			element["SplitterDistance"].InnerText            = splOrdersLevels.SplitterDistance.ToString();

			string exitStrategyText = string.Empty;
            if (EntryParameters.cboExitStrategy.SelectedItem != null && EntryParameters.cboExitStrategy.SelectedItem is string)
			    exitStrategyText = (string)EntryParameters.cboExitStrategy.SelectedItem;
			// The strategy name is saved when it is "<None>" or a non-empty name not starting with
			// '*'; anything else is saved as empty.
			element["Strategy"].InnerText = exitStrategyText == "<None>" || (exitStrategyText.Length > 0 && exitStrategyText[0] != '*') ? exitStrategyText : string.Empty;

			level2Control.SaveToXml(document, element["Level2Control"]);

			if (Account != null)
            {
				if (Account.Connection.Options.Provider == Provider.Gain ||
					Account.Connection.Options.Provider == Provider.Provider6 ||
					Account.Connection.Options.Provider == Provider.Provider10 ||
					Account.Connection.Options.Provider == Provider.Provider21)
				{
					// The workspace reads the size right after Save: it gets the 25 pixels the
					// Account setter takes off again on restore. The open window gets its height
					// back once that size is read.
					this.Height = this.Height + 25;
					// The height restore is queued only when a handle exists, and it skips a
					// disposed window.
					if (IsHandleCreated)
						BeginInvoke(new MethodInvoker(delegate { if (!IsDisposed) this.Height = this.Height - 25; }));
				}
			}
		}
		#endregion

        /// <summary cref="FXPro.Clone">
		/// Clones this object
		/// </summary>
		public object Clone()
        {
			// The public constructor also restores the default layout; account, instrument and
			// strategy are not copied.
			FXPro fxPro = new FXPro();
			Copy(this, fxPro);
			return fxPro;
        }

		/// <summary cref="FXPro.Copy">
		/// Copy the page's settings
		/// </summary>
		internal static void Copy(FXPro from, FXPro to)
        {
			// Setters run, so color changes reach the buttons and modes reach EntryParameters.
			to.ActionColor                 = from.ActionColor;
			to.AdvancedOptions             = from.AdvancedOptions;
			to.AtmStrategySelectionMode    = from.AtmStrategySelectionMode;
			to.BuyColor                    = from.BuyColor;
			to.CaptionDisplay              = from.CaptionDisplay;
			to.HighlightColor              = from.HighlightColor;
			to.Level2Font                  = from.Level2Font;
			to.ParameterType               = from.ParameterType;
			to.PerformanceUnit             = from.PerformanceUnit;
			to.ScaleQuantity               = from.ScaleQuantity;
			to.SellColor                   = from.SellColor;
			to.SimulationBackColor         = from.SimulationBackColor;
			to.SimulatedOrderVolumeTrigger = from.SimulatedOrderVolumeTrigger;
			to.ShowRealizedProfitLoss      = from.ShowRealizedProfitLoss;

			Level2Control.Copy(from.level2Control, to.level2Control);
		}

		private void OnAddTarget(object sender, EventArgs e)
		{
			if (Strategy != null)
				Strategy.AddTarget();
		}

		private void OnRemoveTarget(object sender, EventArgs e)
		{
			if (Strategy != null)
				Strategy.RemoveTarget();
		}

		private void OnBreakEvenMouseDown(object sender, MouseEventArgs e)
		{
            label5.Focus();
			// Left click breaks even the account position and does nothing when flat; middle click
			// breaks even the selected strategy.
			if (e.Button == MouseButtons.Left && Position != null)
				Position.Breakeven();
			else if (e.Button == MouseButtons.Middle && Strategy != null)
				Strategy.Breakeven();
			else if (e.Button == MouseButtons.Middle && Strategy == null)
				MessageBox.Show(this, "Please select an ATM Strategy.", "Warning");
		}

		private void OnPnlClicked(object sender, System.EventArgs e)
		{
            // Cycles Currency to Percent to Points and back; the setter recalculates the label at
            // once.
            if (PerformanceUnit == PerformanceUnit.Currency)
				PerformanceUnit = PerformanceUnit.Percent;
			else if (PerformanceUnit == PerformanceUnit.Percent)
				PerformanceUnit = PerformanceUnit.Points;
			else if (PerformanceUnit == PerformanceUnit.Points)
				PerformanceUnit = PerformanceUnit.Currency;
		}

        private void OnCloseAtTimeClicked(object sender, EventArgs e)
        {
            // Checking sets the position's close time to Position.DefaultTimeToClose, unless the
            // position is FlattenAll; unchecking sets DateTime.MinValue. Without a position only
            // the check mark changes.
            mnuCloseAtTime.Checked = !mnuCloseAtTime.Checked;

            if (mnuCloseAtTime.Checked && Position != null && !Position.FlattenAll)
                Position.TimeToClose = Position.DefaultTimeToClose;
            else if (!mnuCloseAtTime.Checked && Position != null)
                Position.TimeToClose = new DateTime(1, 1, 1, 0, 0, 0);
        }

		/// <summary>
		/// The window is rebuilt from the account's current state: the active ATM strategy of the
		/// instrument, the newest qualifying working order, the instrument position, and the profit and
		/// loss and quotes. Nothing is done until both an account and an instrument are set.
		/// </summary>
		public void ResetDisplay()
		{
			if (Account != null && Instrument != null)
			{
				// Starts from FLAT; a matching position found below overwrites it.
				UpdatePosition((Position)null);

				// With an exit strategy selected, an active ATM strategy of this instrument (one
				// recovered at a Connect) is re-adopted.
				if (Strategy == null && EntryParameters != null && EntryParameters.cboExitStrategy.Text != "<None>")
					lock (Account.Strategies)
						foreach (StrategyBase strategyBase in Account.Strategies)
                            if (strategyBase is AtmStrategy && strategyBase.Instrument.IsEqual(Instrument))
                            {
                                Strategy = (AtmStrategy)strategyBase;
                                break;
                            }

				// find last submitted order
				for (int i = Account.Orders.Count - 1; i >= 0; i--)
				{
					Order order = Account.Orders[i];
					if (!order.TerminatedState && order.Instrument.IsEqual(Instrument) && VeltaLia.Gui.SuperDom.SuperDom.QualifiesAsLastSubmitted(order))
					{
						lastSubmittedOrder = order;
						break;
					}
				}

				grdOrders.ResetDisplay();

				// The first position of this instrument is shown and its open PnL computed.
				foreach (Position position in Account.Positions)
                    if (position.Instrument.IsEqual(Instrument))
                    {
						UpdatePosition(position);
						CalculateProfitLoss();
						lblProfitLoss.BackColor = Color.Black;
						lblProfitLoss.ForeColor = Color.White;
						break;
					}

				// Flat: realized PnL when enabled, otherwise the "PnL" placeholder in a bold copy
				// of the form font.
				if (this.position == null)
					if (ShowRealizedProfitLoss)
						CalculateProfitLoss();
					else
                    {
						lblProfitLoss.Text      = "PnL";
						lblProfitLoss.Font      = new System.Drawing.Font(Font, FontStyle.Bold);
						lblProfitLoss.ForeColor = Color.White;
					}

                // Quotes are redrawn from the stream, so a rebuild does not wait for the next
                // change.
                if (marketData != null && marketData.Ask != null)
					UpdateMarketDataDisplay(MarketDataType.Ask, marketData.Ask.Price, marketData.Ask.Volume);

				if (marketData != null && marketData.Bid != null)
					UpdateMarketDataDisplay(MarketDataType.Bid, marketData.Bid.Price, marketData.Bid.Volume);
			}
		}

		/// <summary>
		/// A brush is created for each paint and disposed after the fill.
		/// </summary>
		private void OnArrowPaint(object sender, PaintEventArgs e)
		{
			Point[] points;
			SolidBrush brush;
            if (upTick)
            {
                points = arrowPointsUp;
                brush  = new SolidBrush(Color.Green);
            }
            else
            {
                points = arrowPointsDown;
                brush  = new SolidBrush(Color.Red);
            }
			Graphics g = e.Graphics;
            g.FillPolygon(brush, points);
            brush.Dispose();
		}
    }
}
