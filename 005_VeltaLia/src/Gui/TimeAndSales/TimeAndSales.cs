/*
 * Shows a scrolling time-and-sales tape for one instrument. A four-row quotes grid at the top
 * holds the instrument name, ask, bid and daily volume, and a custom-painted panel below lists the
 * latest trades, newest first. Market data for the chosen instrument fills a fixed-size ring
 * buffer of trade lines, and each line is tagged with brushes picked by comparing its price with
 * the last known daily high, daily low, ask and bid. A global real-time event, throttled by
 * UIUpdateSeconds, refreshes the grid cells and repaints the panel when trades were buffered.
 * Settings move between windows through Copy and persist through Save and Restore, which use the
 * same element names.
 */
#region Using declarations
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using Infragistics.Win;
using Infragistics.Win.UltraWinGrid;

using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui.Design;
using VeltaLia.Gui.Chart;
#endregion

namespace VeltaLia.Gui.TimeAndSales
{
    #region class TimeAndSales
    /// <summary>
    /// Each instance is one trade-tape window. The trade history lives only in the in-memory rows
    /// buffer. Only display settings, the column choices and the instrument name are carried over
    /// by Save, Restore and Copy.
    /// </summary>
    [TypeConverter(typeof(TimeAndSalesConverter))]
    public class TimeAndSales : Form, ICloneable, IWorkspacePersistance, IInstrumentProvider
    {
        #region ColSpan Class
        /// <summary>
        ///     Custom UIElement creation filter to support fixed column spanning in the quotes grid,
        ///     also deactivates rows so they don't show as selected
        ///
        ///     The following columns are spanned:
        ///     - Instrument Name   -> Column 0, Row 0
        ///     - Daily Volume      -> Column 1, Row 3
        ///
        /// </summary>
        private class ColSpan : IUIElementCreationFilter
        {
            /// <summary>
            ///     Called after UIElement creation. In this example does nothing.
            /// </summary>
            public void AfterCreateChildElements ( UIElement parent )
            {
            }

            /// <summary>
            ///     Filter called before UIElement creation
            /// </summary>
            public bool BeforeCreateChildElements ( UIElement parent )
            {
                //
                // If it's cell's element
                //
                if( parent is CellUIElement )
                {
                    // Only cell elements are reshaped; every other element passes through
                    // untouched. The cell's row and column indexes decide the layout. Row 0 holds
                    // the instrument name in all three cells (see InitQuotesGrid), so the cell
                    // that stays visible shows it.
                    var element = ( CellUIElement )parent;
                    var clickedCell = ( UltraGridCell )element.GetContext( typeof( UltraGridCell ) );

                    // Deactivating the row whenever its elements are created keeps the
                    // ActiveRowAppearance highlight from showing on the quote rows.
                    if( clickedCell.Row.Activated )
                        clickedCell.Row.Activated = false;

                    int sumOfWidths;
                    int newWidth;

                    // Places the instrument name across the top
                    if( clickedCell.Row.Index == 0 )
                    {
                        if( clickedCell.Column.Index == 0 )
                        {
                            // Column 0 of row 0 is moved to x = 0 and widened to the sum of all
                            // band column widths. For example, widths of 84, 84 and 84 give one
                            // 252-pixel cell holding the instrument name.
                            sumOfWidths = 0;
                            for( int i = 0; i < clickedCell.Row.Band.Columns.Count; i++ )
                                sumOfWidths += clickedCell.Row.Band.Columns[ i ].Width;

                            element.Rect = new Rectangle(
                                0,
                                element.Rect.Y,
                                sumOfWidths,
                                clickedCell.Height );
                        }
                        else
                        {
                            // The other row 0 cells get a zero-size rectangle, so nothing is drawn
                            // over the spanned name cell.
                            element.Rect = new Rectangle(
                                element.Rect.X,
                                element.Rect.Y,
                                0,
                                0 );
                        }
                    }
                    // Displays the daily volume
                    else if( clickedCell.Row.Index == 3 )
                    {
                        // Spans the price and volume columns
                        if( clickedCell.Column.Index == 1 )
                        {
                            // Row 3 keeps the daily volume in its Price cell, which
                            // OnRealTimeDataUpdated writes. That cell is widened by the width of
                            // the next cell and starts right after cell 0. For example, widths of
                            // 84, 84 and 84 give x = 84 and a width of 168. It is also made 2
                            // pixels shorter than the cell.
                            newWidth = clickedCell.Width + clickedCell.Row.Cells[ clickedCell.Column.Index + 1 ].Width;
                            element.Rect = new Rectangle(
                                clickedCell.Row.Cells[ 0 ].Width,
                                element.Rect.Y,
                                newWidth,
                                clickedCell.Height - 2 );
                        }
                        // Empties the remaining following columns
                        else if( clickedCell.Column.Index > 1 )
                        {
                            // Columns after the spanned one are collapsed. Column 0 keeps its
                            // normal rectangle and shows the Volume label.
                            element.Rect = new Rectangle(
                                element.Rect.X,
                                element.Rect.Y,
                                0,
                                0 );
                        }
                    }
                }
                // Returning false lets the grid go on creating the child elements itself, inside
                // the adjusted rectangles.
                return false;
            }
        }
        #endregion

        #region Row structure

        /// <summary>
        /// One slot of the trade ring buffer. The brushes are references to the form's shared color
        /// brushes. Changing a color property therefore recolors rows already stored the next time
        /// the panel paints. A slot whose Evt is null has never been filled.
        /// </summary>
        private struct Row
        {
            public SolidBrush BackBrush;
            public MarketDataEventArgs Evt;
            public SolidBrush ForeBrush;
        }

        #endregion

        #region Private Variables

        internal System.Windows.Forms.Panel pnlTandS;
        private ContextMenu contextMenu1;
        private IContainer components;
        private Panel pnlQuotes;
        /// <summary>
        /// The connection whose stream is subscribed. OnConnectionStatus compares against it to
        /// detect that connection's disconnect.
        /// </summary>
        private Connection connection;
        private InstrumentList defaultInstrumentList;
        private VeltaLia.Gui.Grid.NTGrid2 grdQuotes;

        /// <summary>
        /// True between ResizeBegin and ResizeEnd. While it is set, painting and the throttled
        /// refresh are skipped, and ResizeEnd forces one repaint afterwards.
        /// </summary>
        private bool inResize;
        private Instrument instrument;
        private LinkButton linkButton;
        /// <summary>
        /// Shared by all windows in the process, so the license log entry in OnLoad is written
        /// once. It is guarded by a lock on the type.
        /// </summary>
        private static bool logged;
        /// <summary>
        /// Stream for the current instrument on the chosen connection. It is null when there is no
        /// instrument or no suitable connection, and the refresh and status handlers check for
        /// that.
        /// </summary>
        private MarketData marketData;
        /// <summary>
        /// Height in pixels of one painted trade line, taken from the current font. It is zero
        /// until the constructor sets it, and the Rows setter skips resizing the form while it is
        /// zero.
        /// </summary>
        private int rectangleHeight;
        /// <summary>
        /// Set by OnMarketData when a trade is buffered and cleared at the end of OnPaint.
        /// OnRealTimeDataUpdated invalidates the panel only while it is set.
        /// </summary>
        private bool refreshRequired;
        /// <summary>
        /// Trades with a volume below this value are not added to the tape. At the default of 0,
        /// every trade is added.
        /// </summary>
        private int sizeFilter;
        private WorkspaceOptions workspaceOptions;
        #endregion

        #region Constructor

        public TimeAndSales()
            : this( true )
        {
        }
        #endregion

        #region Color variables

        private SolidBrush aboveAskBrushForeColor = new SolidBrush( Color.Gold );
        private SolidBrush aboveAskBrushBackColor = new SolidBrush( Color.White );
        /// <summary>
        /// Double.MinValue marks a reference price that has not arrived yet for the current
        /// instrument. OnMarketData skips any comparison whose reference still holds it, and the
        /// Instrument setter resets all four prices to it.
        /// </summary>
        private double askPrice = Double.MinValue;
        private SolidBrush atAskBrushForeColor = new SolidBrush( Color.ForestGreen );
        private SolidBrush atAskBrushBackColor = new SolidBrush( Color.White );
        private SolidBrush atBidBrushForeColor = new SolidBrush( Color.Blue );
        private SolidBrush atBidBrushBackColor = new SolidBrush( Color.White );
        private SolidBrush atDailyHighBrush = new SolidBrush( Color.LimeGreen );
        private SolidBrush atDailyLowBrush = new SolidBrush( Color.Red );
        private SolidBrush belowBidBrushForeColor = new SolidBrush( Color.DeepPink );
        private SolidBrush belowBidBrushBackColor = new SolidBrush( Color.White );
        private SolidBrush betweenBrushForeColor = new SolidBrush( Color.Black );
        private SolidBrush betweenBrushBackColor = new SolidBrush( Color.White );
        private double bidPrice = Double.MinValue;
        /// <summary>
        /// Black text is used on daily high and daily low lines, where the AtDailyHighColor and
        /// AtDailyLowColor brushes serve as backgrounds.
        /// </summary>
        private SolidBrush blackBrush = new SolidBrush( Color.Black );
        /// <summary>
        /// Block alert background and text brushes. The BlockAlertColor setter picks black or white
        /// text for the chosen background.
        /// </summary>
        private SolidBrush blockAlertBrush = new SolidBrush( Color.Black );
        private SolidBrush blockAlertForeBrush = new SolidBrush( Color.White );
        private double dailyHigh = Double.MinValue;
        private double dailyLow = Double.MinValue;

        #endregion

        #region Context menu MenuItems item declarations

        private MenuItem mnuAlwaysOnTop = new MenuItem( "Always On Top" );
        private MenuItem mnuCustom = new MenuItem( "Select..." );
        private MenuItem mnuColumns = new MenuItem( "Columns..." );
        private MenuItem mnuInstruments = new MenuItem( "Instruments...") ;
        private MenuItem mnuProperties = new MenuItem( "Properties..." );
        #endregion

        #region Other variables
        /// <summary>
        /// Trades whose volume is at or above this size get a BLOCK marker in OnPaint. A value of 0
        /// turns the marker off.
        /// </summary>
        private int blockAlert = 80;
		/// <summary>
		/// Maps each generated instrument MenuItem to its Instrument, so OnMenu can look up the
		/// choice from the sender.
		/// </summary>
		private Hashtable menu2Instrument = new Hashtable();
        /// <summary>
        /// Index of the newest slot in rows, where -1 means the buffer is empty. It advances by one
        /// per accepted trade and wraps to 0 after the last slot.
        /// </summary>
        private int pointer = -1;
        /// <summary>
        /// Fixed-size ring buffer of trade lines. Its length is the Rows property, at least 5, and
        /// any assignment through the Rows setter discards all buffered trades.
        /// </summary>
        private Row[] rows = new Row[ 25 ];
        /// <summary>
        /// Centered alignment, set in the constructor, makes each DrawString x coordinate the
        /// middle of its column.
        /// </summary>
        private StringFormat stringFormat = new StringFormat();
		#endregion

		#region Properties


		/// <summary>
		/// Minimum gap between UI refreshes in OnRealTimeDataUpdated. The default of 0.25 allows
		/// about four refreshes a second, and 0 lets every event through.
		/// </summary>
		private double uiUpdateSeconds = 0.25;
		/// <summary>
		/// Earliest time of the next refresh. Starting at the minimum date lets the first event
		/// after creation refresh immediately.
		/// </summary>
		private DateTime uiUpdateNext = VeltaLia.Cbi.Globals.MinDate;
        #endregion

        #region Variables for grid

        /// <summary>
        /// Last values written into the quote grid cells. A cell is rewritten only when its new
        /// value differs, and the MinValue start ensures the first real value is written.
        /// </summary>
        private double oldAskPrice = Double.MinValue;
		private long oldAskVolume = long.MinValue;
		private double oldBidPrice = Double.MinValue;
		private long oldBidVolume = long.MinValue;
		private long oldDailyVolume = long.MinValue;
        #endregion

        /// <summary>
        /// setDefault controls whether stored defaults from the UI file are applied after setup;
        /// the public constructor passes true. Order matters here: the grid columns must exist
        /// before InitQuotesGrid adds rows, and rectangleHeight must be set before Rows = Rows so
        /// the form height can be fitted.
        /// </summary>
        internal TimeAndSales( bool setDefault )
        {
            InitializeComponent();

            // User painting with double buffering keeps the often-invalidated trade panel from
            // flickering.
            SetStyle( ControlStyles.UserPaint, true );
            SetStyle( ControlStyles.AllPaintingInWmPaint, true );
            SetStyle( ControlStyles.DoubleBuffer, true );
            SetStyle( ControlStyles.SupportsTransparentBackColor, true );

            Icon = new Icon(
                System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream( "VeltaLia.Gui.Icons.TimeAndSales.ico" ) );
            Globals.SetAutoScale( this );
            // When the executable path contains devenv.exe, the form is being hosted by the IDE
            // designer. Setup stops here, so no market data, connection or instrument list events
            // are hooked at design time.
            if( System.Windows.Forms.Application.ExecutablePath.ToLower().IndexOf( "devenv.exe", 0 ) > -1 )
            {
                return;
            }

            // The three string columns match the object arrays that InitQuotesGrid adds: a label
            // or name, a price, and a volume.
            grdQuotes.DataTable.Band.Columns.Add( "Time", typeof( string ) );
            grdQuotes.DataTable.Band.Columns.Add( "Price", typeof( string ) );
            grdQuotes.DataTable.Band.Columns.Add( "Volume", typeof( string ) );

            InitQuotesGrid();

            // one time only setup
            rectangleHeight = Convert.ToInt32( Font.GetHeight() );

            contextMenu1.MenuItems.Add( mnuAlwaysOnTop );
            contextMenu1.MenuItems.Add( mnuInstruments );
            contextMenu1.MenuItems.Add( mnuColumns );
            contextMenu1.MenuItems.Add( mnuProperties );
            contextMenu1.Popup += OnContextMenuPopup;
            // The instruments submenu is built from the list named Default. If that list does not
            // exist, the submenu stays empty and no update handler is attached.
            defaultInstrumentList = InstrumentList.GetObject( "Default" );
            if( defaultInstrumentList != null )
            {
                InstrumentList.Updated += OnInstrumentListUpdated;
                // Called once directly so the submenu is filled now rather than at the first list
                // update.
                OnInstrumentListUpdated( defaultInstrumentList, new EventArgs() );
            }
            // These are static events shared by every window. Dispose removes the handlers, since
            // static events would otherwise keep this form reachable.
            Connection.RealTimeDataUpdated += OnRealTimeDataUpdated;
            VeltaLia.Cbi.Globals.Connections.ConnectionStatus += OnConnectionStatus;
            Closing += OnClosing;
            Load += OnLoad;
            mnuAlwaysOnTop.Click += OnAlwaysOnTop;
            mnuCustom.Click += OnCustom;
            mnuProperties.Click += OnProperties;
            linkButton = new LinkButton( this );
            // The four column items are addressed by index elsewhere: 0 Time, 1 Price, 2 Volume, 3
            // Block. OnPaint, Save, Restore and GridColumnsVisible all rely on this order.
            mnuColumns.MenuItems.Add( new MenuItem( "Time", OnColumnsClick ) );
            mnuColumns.MenuItems.Add( new MenuItem( "Price", OnColumnsClick ) );
            mnuColumns.MenuItems.Add( new MenuItem( "Volume", OnColumnsClick ) );
            mnuColumns.MenuItems.Add( new MenuItem( "Block", OnColumnsClick ) );
            mnuColumns.MenuItems[ 0 ].Checked = true;
            mnuColumns.MenuItems[ 1 ].Checked = true;
            mnuColumns.MenuItems[ 2 ].Checked = true;
            mnuColumns.MenuItems[ 3 ].Checked = true;

            HelpRequested += OnHelpRequested;

            // The creation filter produces the spanned name and daily volume cells and suppresses
            // row activation.
            grdQuotes.CreationFilter = new ColSpan();

            // Removes the grid's built-in context menu entries.
            grdQuotes.ContextMenuStrip.Items.Clear();

            // Re-assigning the rows re-initializes them and fits the form height to them.
            Rows = Rows;

            stringFormat.Alignment = StringAlignment.Center;

            // Defaults are looked up under the product name element of the shared UI file. If
            // there is no TimeAndSales element, the built-in defaults stay.
            if( setDefault )
            {
                XmlDocument uFile = Globals.UIFile;

                if( uFile[ VeltaLia.Cbi.Globals.ProductName ][ "TimeAndSales" ] != null )
                {
                    Restore( uFile, uFile[ VeltaLia.Cbi.Globals.ProductName ][ "TimeAndSales" ] );
                }
            }
        }

        /// <summary>
        ///     Disposes brush objects
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // The brushes and the string format are GDI+ resources owned by this form. They are
            // released whether or not disposing is true.
            aboveAskBrushForeColor.Dispose();
            aboveAskBrushBackColor.Dispose();
            atAskBrushForeColor.Dispose();
            atAskBrushBackColor.Dispose();
            atBidBrushForeColor.Dispose();
            atBidBrushBackColor.Dispose();
            atDailyHighBrush.Dispose();
            atDailyLowBrush.Dispose();
            belowBidBrushForeColor.Dispose();
            belowBidBrushBackColor.Dispose();
            betweenBrushForeColor.Dispose();
            betweenBrushBackColor.Dispose();
            blackBrush.Dispose();
            blockAlertBrush.Dispose();
            blockAlertForeBrush.Dispose();
            if( stringFormat != null )
                stringFormat.Dispose();

            if ( disposing && components != null )
            {
                components.Dispose();
            }
            base.Dispose( disposing );

            VeltaLia.Cbi.Globals.Connections.ConnectionStatus -= OnConnectionStatus;
            if ( defaultInstrumentList != null )
                InstrumentList.Updated -= OnInstrumentListUpdated;
            Connection.RealTimeDataUpdated -= OnRealTimeDataUpdated;

        }

        /// <summary>
        /// Designer-generated layout. The quotes panel docks at the top and holds the grid, which
        /// stays hidden until InitQuotesGrid runs. The trade panel fills the rest of the form and
        /// paints through OnPaint.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TimeAndSales));
            Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance8 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance7 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance6 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance5 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance13 = new Infragistics.Win.Appearance();
            this.pnlTandS = new System.Windows.Forms.Panel();
            this.contextMenu1 = new System.Windows.Forms.ContextMenu();
            this.pnlQuotes = new System.Windows.Forms.Panel();
            this.grdQuotes = new VeltaLia.Gui.Grid.NTGrid2(this.components);
            this.pnlQuotes.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grdQuotes)).BeginInit();
            this.SuspendLayout();
            // 
            // pnlTandS
            // 
            this.pnlTandS.BackColor = System.Drawing.Color.White;
            this.pnlTandS.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.pnlTandS.ContextMenu = this.contextMenu1;
            this.pnlTandS.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlTandS.Location = new System.Drawing.Point(0, 100);
            this.pnlTandS.Name = "pnlTandS";
            this.pnlTandS.Size = new System.Drawing.Size(256, 364);
            this.pnlTandS.TabIndex = 6;
            this.pnlTandS.Paint += new System.Windows.Forms.PaintEventHandler(this.OnPaint);
            // 
            // pnlQuotes
            // 
            this.pnlQuotes.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.pnlQuotes.Controls.Add(this.grdQuotes);
            this.pnlQuotes.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlQuotes.Location = new System.Drawing.Point(0, 0);
            this.pnlQuotes.Name = "pnlQuotes";
            this.pnlQuotes.Size = new System.Drawing.Size(256, 100);
            this.pnlQuotes.TabIndex = 5;
            // 
            // grdQuotes
            // 
            this.grdQuotes.ColumnRatios = ((System.Collections.ArrayList)(resources.GetObject("grdQuotes.ColumnRatios")));
            appearance1.BackColor = System.Drawing.Color.DarkGray;
            this.grdQuotes.DisplayLayout.Appearance = appearance1;
            this.grdQuotes.DisplayLayout.AutoFitStyle = Infragistics.Win.UltraWinGrid.AutoFitStyle.ResizeAllColumns;
            this.grdQuotes.DisplayLayout.CaptionVisible = Infragistics.Win.DefaultableBoolean.False;
            this.grdQuotes.DisplayLayout.MaxColScrollRegions = 1;
            this.grdQuotes.DisplayLayout.MaxRowScrollRegions = 1;
            appearance8.BackColor = System.Drawing.Color.White;
            appearance8.ForeColor = System.Drawing.Color.Black;
            this.grdQuotes.DisplayLayout.Override.ActiveCellAppearance = appearance8;
            appearance7.BackColor = System.Drawing.Color.LightBlue;
            appearance7.ForeColor = System.Drawing.Color.Black;
            this.grdQuotes.DisplayLayout.Override.ActiveRowAppearance = appearance7;
            this.grdQuotes.DisplayLayout.Override.AllowColMoving = Infragistics.Win.UltraWinGrid.AllowColMoving.WithinBand;
            this.grdQuotes.DisplayLayout.Override.AllowDelete = Infragistics.Win.DefaultableBoolean.False;
            this.grdQuotes.DisplayLayout.Override.AllowRowSummaries = Infragistics.Win.UltraWinGrid.AllowRowSummaries.False;
            this.grdQuotes.DisplayLayout.Override.AllowUpdate = Infragistics.Win.DefaultableBoolean.False;
            appearance6.TextVAlignAsString = "Middle";
            this.grdQuotes.DisplayLayout.Override.CellAppearance = appearance6;
            this.grdQuotes.DisplayLayout.Override.CellClickAction = Infragistics.Win.UltraWinGrid.CellClickAction.CellSelect;
            this.grdQuotes.DisplayLayout.Override.ColumnAutoSizeMode = Infragistics.Win.UltraWinGrid.ColumnAutoSizeMode.None;
            appearance5.TextVAlignAsString = "Middle";
            this.grdQuotes.DisplayLayout.Override.EditCellAppearance = appearance5;
            appearance13.TextHAlignAsString = "Left";
            appearance13.TextVAlignAsString = "Middle";
            this.grdQuotes.DisplayLayout.Override.HeaderAppearance = appearance13;
            this.grdQuotes.DisplayLayout.Override.HeaderClickAction = Infragistics.Win.UltraWinGrid.HeaderClickAction.SortSingle;
            this.grdQuotes.DisplayLayout.Override.RowSelectors = Infragistics.Win.DefaultableBoolean.False;
            this.grdQuotes.DisplayLayout.Override.SelectTypeCell = Infragistics.Win.UltraWinGrid.SelectType.ExtendedAutoDrag;
            this.grdQuotes.DisplayLayout.Override.SelectTypeCol = Infragistics.Win.UltraWinGrid.SelectType.Single;
            this.grdQuotes.DisplayLayout.Override.SelectTypeRow = Infragistics.Win.UltraWinGrid.SelectType.Single;
            this.grdQuotes.DisplayLayout.ScrollStyle = Infragistics.Win.UltraWinGrid.ScrollStyle.Immediate;
            this.grdQuotes.DisplayLayout.ViewStyle = Infragistics.Win.UltraWinGrid.ViewStyle.SingleBand;
            this.grdQuotes.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grdQuotes.FilterColumn = "Instrument";
            this.grdQuotes.Location = new System.Drawing.Point(0, 0);
            this.grdQuotes.LockGridColumns = false;
            this.grdQuotes.Name = "grdQuotes";
            this.grdQuotes.RowFilter = "";
            this.grdQuotes.Size = new System.Drawing.Size(252, 96);
            this.grdQuotes.TabIndex = 0;
            this.grdQuotes.Text = "ntGrid21";
            this.grdQuotes.Visible = false;
            this.grdQuotes.WorkspaceOptions = null;
            this.grdQuotes.AfterInitializeLayout += new VeltaLia.Gui.Grid.NTGrid2.AfterInitializeLayoutEventHandler(this.OnAfterInitializeLayout);
            // 
            // TimeAndSales
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
            this.ClientSize = new System.Drawing.Size(256, 464);
            this.Controls.Add(this.pnlTandS);
            this.Controls.Add(this.pnlQuotes);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "TimeAndSales";
            this.Text = "T & S";
            this.ResizeBegin += new System.EventHandler(this.OnResizeBegin);
            this.ResizeEnd += new System.EventHandler(this.OnResizeEnd);
            this.pnlQuotes.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.grdQuotes)).EndInit();
            this.ResumeLayout(false);

        }

        #region Browsable Properties

        /// <summary>
        /// Each color property reads and writes the Color of one long-lived brush instead of
        /// replacing the brush. Lines already in the buffer that reference that brush show the
        /// change on the next paint.
        /// </summary>
        [Category( "Color" )]
        [Description( "Fore color for trades above the ask price." )]
        [Design.DisplayName( "Above ask fore color" )]
        public Color AboveAskForeColor
        {
            get
            {
                return aboveAskBrushForeColor.Color;
            }
            set
            {
                aboveAskBrushForeColor.Color = value;
            }
        }

        [Category( "Color" )]
        [Description( "Back color for trades above the ask price." )]
        [Design.DisplayName( "Above ask back color" )]
        public Color AboveAskBackColor
        {
            get
            {
                return aboveAskBrushBackColor.Color;
            }
            set
            {
                aboveAskBrushBackColor.Color = value;
            }
        }

        [Category( "Color" )]
        [Description( "Fore color for trades above at the ask price." )]
        [Design.DisplayName( "At ask fore color" )]
        public Color AtAskForeColor
        {
            get
            {
                return atAskBrushForeColor.Color;
            }
            set
            {
                atAskBrushForeColor.Color = value;
            }
        }

        [Category( "Color" )]
        [Description( "Back color for trades above at the ask price." )]
        [Design.DisplayName( "At ask back color" )]
        public Color AtAskBackColor
        {
            get
            {
                return atAskBrushBackColor.Color;
            }
            set
            {
                atAskBrushBackColor.Color = value;
            }
        }

        [Category( "Color" )]
        [Description( "Fore color for trades above at the bid price." )]
        [Design.DisplayName( "At bid fore color" )]
        public Color AtBidForeColor
        {
            get
            {
                return atBidBrushForeColor.Color;
            }
            set
            {
                atBidBrushForeColor.Color = value;
            }
        }

        [Category( "Color" )]
        [Description( "Back color for trades above at the bid price." )]
        [Design.DisplayName( "At bid back color" )]
        public Color AtBidBackColor
        {
            get
            {
                return atBidBrushBackColor.Color;
            }
            set
            {
                atBidBrushBackColor.Color = value;
            }
        }

        [Category( "Color" )]
        [Description( "Row color for trades at the daily high price." )]
        [Design.DisplayName( "Daily high color" )]
        public Color AtDailyHighColor
        {
            get
            {
                return atDailyHighBrush.Color;
            }
            set
            {
                atDailyHighBrush.Color = value;
            }
        }

        [Category( "Color" )]
        [Description( "Row color for trades at the daily low price." )]
        [Design.DisplayName( "Daily low color" )]
        public Color AtDailyLowColor
        {
            get
            {
                return atDailyLowBrush.Color;
            }
            set
            {
                atDailyLowBrush.Color = value;
            }
        }

        [Category( "Color" )]
        [Description( "Color for background." )]
        [Design.DisplayName( "Color for background" )]
        public override Color BackColor
        {
            get
            {
                return pnlTandS.BackColor;
            }
            set
            {
                // Transparent is ignored and the previous color is kept. Other colors go to the
                // trade panel, which is also where the getter reads from.
                if ( value == Color.Transparent )
                    return;

                pnlTandS.BackColor = value;
            }
        }

        [Category( "Color" )]
        [Description( "Fore color for trades below the bid price." )]
        [Design.DisplayName( "Below bid fore color" )]
        public Color BelowBidForeColor
        {
            get
            {
                return belowBidBrushForeColor.Color;
            }
            set
            {
                belowBidBrushForeColor.Color = value;
            }
        }

        [Category( "Color" )]
        [Description( "Back color for trades below the bid price." )]
        [Design.DisplayName( "Below bid back color" )]
        public Color BelowBidBackColor
        {
            get
            {
                return belowBidBrushBackColor.Color;
            }
            set
            {
                belowBidBrushBackColor.Color = value;
            }
        }

        [Category( "Color" )]
        [Description( "Fore color for trades between the bid and ask price." )]
        [Design.DisplayName( "Between fore color" )]
        public Color BetweenForeColor
        {
            get
            {
                return betweenBrushForeColor.Color;
            }
            set
            {
                betweenBrushForeColor.Color = value;
            }
        }

        [Category( "Color" )]
        [Description( "Back color for trades between the bid and ask price." )]
        [Design.DisplayName( "Between back color" )]
        public Color BetweenBackColor
        {
            get
            {
                return betweenBrushBackColor.Color;
            }
            set
            {
                betweenBrushBackColor.Color = value;
            }
        }

        [Category( "General" )]
        [Description( "Minimum trade size required to issue a block alert." )]
        [Design.DisplayName( "Block alert trade size" )]
        public int BlockAlert
        {
            get
            {
                return blockAlert;
            }
            set
            {
                blockAlert = value;
            }
        }

        [Category( "Color" )]
        [Description( "Color for block alerts." )]
        [Design.DisplayName( "Block alert color" )]
        public Color BlockAlertColor
        {
            get
            {
                return blockAlertBrush.Color;
            }
            set
            {
                blockAlertBrush.Color = value;
                // Text color is chosen for contrast: black only when all three channels exceed
                // 200, white otherwise. For example, Color.Yellow (255, 255, 0) gives white text
                // because its blue channel is 0, while Color.White gives black.
                if ( value.R > 200 && value.G > 200 && value.B > 200 )
                {
                    blockAlertForeBrush.Color = Color.Black;
                }
                else
                {
                    blockAlertForeBrush.Color = Color.White;
                }
            }
        }

        public object Clone()
        {
            // Creates the window through the public constructor, which also applies stored
            // defaults, then overwrites its settings with this window's through Copy. The
            // instrument is not copied.
            TimeAndSales newTandS = new TimeAndSales();
            Copy( this, newTandS );

            return newTandS;
        }

        /// <summary>
        /// Copies display settings through the public properties, so their setters run. Font is set
        /// before Rows, so the Rows setter sizes the form with the new font's line height. A font
        /// that cannot be applied is logged and skipped, and the remaining settings are still
        /// copied.
        /// </summary>
        internal static void Copy( TimeAndSales from, TimeAndSales to )
        {
			to.AboveAskBackColor = from.AboveAskBackColor;
			to.AboveAskForeColor = from.AboveAskForeColor;
			to.AtAskBackColor = from.AtAskBackColor;
			to.AtAskForeColor = from.AtAskForeColor;
			to.AtBidBackColor = from.AtBidBackColor;
			to.AtBidForeColor = from.AtBidForeColor;
			to.AtDailyHighColor = from.AtDailyHighColor;
			to.AtDailyLowColor = from.AtDailyLowColor;
			to.BackColor = from.BackColor;
			to.BelowBidBackColor = from.BelowBidBackColor;
			to.BelowBidForeColor = from.BelowBidForeColor;
			to.BetweenBackColor = from.BetweenBackColor;
			to.BetweenForeColor = from.BetweenForeColor;
			to.BlockAlert = from.BlockAlert;
			to.BlockAlertColor = from.BlockAlertColor;
            try
            {
                to.Font = from.Font;
            }
            catch ( Exception ex )
            {
                LogEventArgs e = new LogEventArgs( "Unable to set font '" + from.Font + "': " + ex.Message, LogLevel.Error );
                LogEventArgs.ProcessEventArgs( e );
            }
            // Assigning Rows gives the target an empty buffer of the same length; no trades are
            // carried over.
            to.Rows = from.Rows;
            to.SizeFilter = from.SizeFilter;
            to.UIUpdateSeconds = from.UIUpdateSeconds;
		}

        [Category( "General" )]
        [Description( "Default font to draw all text items." )]
        [Design.DisplayName( "Font" )]
        [TypeConverter( typeof( Design.NTFontConverter ) )]
        public override Font Font
        {
            get
            {
                return base.Font;
            }
            set
            {
                // The fonts are compared by their serialized text, so the grid is rebuilt only on
                // a real change. The line height is recomputed on every assignment.
                string oldFont = SerializableFont.ToString(base.Font);
                base.Font = value;

                if(oldFont != SerializableFont.ToString(base.Font))
                    InitQuotesGrid();

                // re-calculate the row height
                rectangleHeight = Convert.ToInt32( Font.GetHeight() );
            }
        }

        /// <summary>
        /// Counts the checked items in the Columns submenu. OnPaint divides the panel width by this
        /// count, and OnColumnsClick keeps at least one item checked.
        /// </summary>
        private int GridColumnsVisible
        {
            get
            {
                int columnCount = 0;

                if( mnuColumns.MenuItems[ 0 ].Checked ) columnCount += 1;
                if( mnuColumns.MenuItems[ 1 ].Checked ) columnCount += 1;
                if( mnuColumns.MenuItems[ 2 ].Checked ) columnCount += 1;
                if( mnuColumns.MenuItems[ 3 ].Checked ) columnCount += 1;

                return columnCount;
            }
        }



        #region Quotes Panel

        private void InitQuotesGrid()
        {
            // Rebuilds the quote grid from scratch. It runs again whenever the instrument or the
            // font changes.
            grdQuotes.DataTable.Rows.Clear();

            grdQuotes.Visible = true;
            grdQuotes.PrintPageHeader = VeltaLia.Cbi.Globals.ProductName + " Time & Sales";

            // init rows
            string strInstrument = Instrument == null ? String.Empty : Instrument.FullName;
            // Row 0 puts the full instrument name in all three cells, or empty text when no
            // instrument is set, and ColSpan stretches cell 0 across the grid. Rows 1 to 3 are the
            // Ask, Bid and Volume lines, whose other cells OnRealTimeDataUpdated fills in.
            grdQuotes.DataTable.Rows.Add( true, new object[] { strInstrument, strInstrument, strInstrument } );
            grdQuotes.DataTable.Rows.Add( true, new object[] { "Ask", String.Empty, String.Empty } );
            grdQuotes.DataTable.Rows.Add( true, new object[] { "Bid", String.Empty, String.Empty } );
            grdQuotes.DataTable.Rows.Add( true, new object[] { "Volume", String.Empty, String.Empty } );

            grdQuotes.UpdateData();

            // change appearance
            grdQuotes.DisplayLayout.Bands[ 0 ].Columns[ 0 ].CellAppearance.BackColor = Color.WhiteSmoke;

            grdQuotes.DisplayLayout.Appearance.BorderColor = Color.Silver;

            // The panel is sized to four rows of row 1's height plus 4 pixels. For example, four
            // rows of 20 pixels give 84.
            pnlQuotes.Height = grdQuotes.DataTable.Rows.Count * grdQuotes.Rows[ 1 ].Height
                             + 2 * 2;
        }

        public Instrument Instrument
        {
            get
            {
                return instrument;
            }
            set
            {
                // All quote references are cleared first, so the old bid, ask, high and low cannot
                // color the new instrument's trades.
                askPrice = Double.MinValue;
                bidPrice = Double.MinValue;
                dailyHigh = Double.MinValue;
                dailyLow = Double.MinValue;

                // The old stream's handler is removed and the connection forgotten before anything
                // else. Assigning null stops here, which is how OnClosing detaches from market
                // data.
                if ( marketData != null )
                    marketData.MarketDataItem -= OnMarketData;
                marketData = null;
                instrument = value;
                connection = null;

                if ( value == null )
                    return;

                // Rows = Rows empties the trade buffer, so the tape starts blank for the new
                // instrument.
                Rows = Rows;
                InitQuotesGrid();
                pnlTandS.Invalidate( false );
                // Picks the first connection, in collection order, that offers market data,
                // supports this instrument's type, and has a price status of Connected or
                // ConnectionLost. The shared collection is locked while it is enumerated.
                lock ( VeltaLia.Cbi.Globals.Connections )
                {
                    foreach ( Connection connection in VeltaLia.Cbi.Globals.Connections )
                    {
                        if ( Array.IndexOf( connection.Features, Feature.MarketData ) >= 0 &&
                            Array.IndexOf( connection.InstrumentTypes, this.instrument.MasterInstrument.InstrumentType ) >= 0 &&
                            ( connection.PriceStatus == ConnectionStatus.Connected || connection.PriceStatus == ConnectionStatus.ConnectionLost ) )
                        {
                            this.connection = connection;
                            break;
                        }
                    }
                }
                // With no suitable connection, marketData stays null. OnConnectionStatus assigns
                // Instrument again once a connection finishes connecting.
                if ( connection != null )
                {
                    marketData = connection.MarketDataStreams[ value ];
                    marketData.MarketDataItem += OnMarketData;
                }
            }
        }

        #endregion

        #endregion

        #region Event routines

        private void OnAfterInitializeLayout( object sender, EventArgs e )
        {
            // Headers are hidden because the first cell of each row serves as its label. Cell text
            // is centered for both display and edit.
            grdQuotes.DisplayLayout.Bands[ 0 ].ColHeadersVisible = false;

            grdQuotes.DisplayLayout.Override.CellAppearance.TextHAlign = Infragistics.Win.HAlign.Center;

            grdQuotes.DisplayLayout.Override.EditCellAppearance.TextHAlign = Infragistics.Win.HAlign.Center;
        }

        private void OnAlwaysOnTop( object sender, EventArgs e )
        {
            // OnContextMenuPopup syncs the check mark with TopMost before the menu shows, so
            // negating it toggles the window state.
            TopMost = !mnuAlwaysOnTop.Checked;
        }

        private void OnClosing( object sender, System.ComponentModel.CancelEventArgs e )
        {
            // Assigning null unsubscribes from the market data stream when the window closes.
            Instrument = null;
        }

        private void OnColumnsClick( object sender, EventArgs e )
        {
            MenuItem menuItem = (MenuItem)sender;

            //
            // Keep at least one column visible: the last checked column can't be unchecked
            //
            if ( GridColumnsVisible == 1 && menuItem.Checked )
                return;

            // Otherwise the item flips, and OnPaint reads the new state on its next paint.
            menuItem.Checked = !menuItem.Checked;
        }

        private void OnConnectionStatus( object sender, ConnectionStatusEventArgs e )
        {
            // First case: there is no stream yet and some connection has just finished connecting.
            // Re-assigning the same instrument reruns the connection search in the Instrument
            // setter.
            if ( marketData == null && e.Status == ConnectionStatus.Connected && e.OldStatus == ConnectionStatus.Connecting )
            {
                Instrument = Instrument;
                return;
            }
            // Second case: the connection feeding this window has fully disconnected, so the
            // stream is dropped. A later change from Connecting to Connected subscribes again
            // through the first case.
            if ( marketData != null && e.Connection.Equals( connection ) && e.Status == ConnectionStatus.Disconnected )
            {
                marketData.MarketDataItem -= OnMarketData;
                marketData = null;
                connection = null;
            }
        }

        private void OnContextMenuPopup( object sender, System.EventArgs e )
        {
            mnuAlwaysOnTop.Checked = TopMost;
        }

        private void OnCustom( object sender, EventArgs e )
        {
            // The selector dialog is modal. A null result means nothing was chosen, and the
            // current instrument stays.
            InstrumentSelector instrumentSelector = new InstrumentSelector();
            instrumentSelector.instrumentSelector.InstantInstrumentValidation = false;
            instrumentSelector.ShowDialog( this );
            if ( instrumentSelector.Instrument != null )
            {
                Instrument = instrumentSelector.Instrument;
                // Increments the global link generation and stamps it on linkButton. The
                // instrument is then passed, with that generation, to
                // linkButton.OnInstrumentSelected.
                linkButton.Generation = VeltaLia.Cbi.Globals.linkGenerationGlobal = ++VeltaLia.Cbi.Globals.linkGenerationGlobal;
                linkButton.OnInstrumentSelected( new InstrumentNotifyEventArgs( Instrument, VeltaLia.Cbi.Globals.linkGenerationGlobal ) );
            }
        }

        private void OnHelpRequested( object sender, HelpEventArgs e )
        {
            Help.ShowHelp( Globals.DummyHelpForm, Globals.HelpNameSpace, "Time__Sales.htm" );
            e.Handled = true;
        }

        /// <summary>
        /// Rebuilds the Instruments submenu from the Default list each time a list changes. Items
        /// are sorted with Instrument.Comparer, currency instruments are left out, and a separator
        /// plus the Select... item end the menu.
        /// </summary>
        private void OnInstrumentListUpdated( object sender, System.EventArgs e )
        {
            if ( !( sender is InstrumentList ) && ( ( InstrumentList )sender ).Name != "Default" )
                return;

            mnuInstruments.MenuItems.Clear();
            // The lookup table is cleared together with the menu, so it holds only the items being
            // built now.
            menu2Instrument.Clear();

            ArrayList instruments = new ArrayList();
            foreach ( Instrument i in defaultInstrumentList.Instruments )
                instruments.Add( i );
            instruments.Sort( new Instrument.Comparer() );

            foreach ( Instrument instr in instruments )
            {
                if ( instr.MasterInstrument.InstrumentType == InstrumentType.Currency )
                    continue;
                MenuItem mnu = new MenuItem( instr.FullName );
                mnu.Click += OnMenu;
                mnuInstruments.MenuItems.Add( mnu );
                menu2Instrument.Add( mnu, instr );
            }
            mnuInstruments.MenuItems.Add( "-" );
            mnuInstruments.MenuItems.Add( mnuCustom );
        }

        private void OnLoad( object sender, EventArgs e )
        {
            // The lock and the static flag make the license log call happen once per process, even
            // when several windows load.
            lock ( typeof( TimeAndSales ) )
            {
			    if( !logged )
			    {
                    VeltaLia.Cbi.License.Log( "TimeAndSales" );
				    logged = true;
			    }
            }

            // A window with no WorkspaceOptions yet gets options with a unique name built from a
            // new GUID.
            if ( workspaceOptions == null )
                workspaceOptions = new WorkspaceOptions( "TimeAndSales-" + Guid.NewGuid().ToString( "N" ), this );

            // Re-assigning the rows re-initializes them and fits the form height to them.
            Rows = Rows;
        }

        /// <summary>
        /// Receives every market data item of the subscribed stream. Ask, bid, daily high and daily
        /// low items only update the reference prices used for coloring; only Last items become
        /// tape lines.
        /// </summary>
        private void OnMarketData( object sender, MarketDataEventArgs e )
        {
            // track the current ask, bid and daily high/low
            if ( e.MarketDataType == MarketDataType.Ask )
                askPrice = e.Price;
            else if ( e.MarketDataType == MarketDataType.Bid )
                bidPrice = e.Price;
            else if ( e.MarketDataType == MarketDataType.DailyHigh )
                dailyHigh = e.Price;
            else if ( e.MarketDataType == MarketDataType.DailyLow )
                dailyLow = e.Price;

            // A trade is buffered only when its volume reaches SizeFilter, the UI is not globally
            // disabled, and the window is visible. Trades that arrive while the window is hidden
            // are dropped, not queued.
            if ( e.MarketDataType == MarketDataType.Last && e.Volume >= sizeFilter &&
                !Globals.UIDisabled && this.Visible )
            {
                // Ring buffer advance: with 25 slots, pointer runs -1, 0, 1 ... 24 and then wraps
                // to 0, overwriting the oldest trade.
                pointer = pointer == rows.Length - 1 ? 0 : pointer + 1;
                rows[ pointer ].Evt = e;
                // Colors are chosen by first match: daily high, daily low, at ask, above ask, at
                // bid, below bid, otherwise between. Example with bid 100.00, ask 100.25, high
                // 101.00 and low 99.00: 100.25 is at ask, 100.50 above ask, 100.00 at bid, 99.75
                // below bid, and 101.00 daily high. Any reference still at Double.MinValue is
                // skipped, and prices are compared with exact equality.
                if ( dailyHigh != Double.MinValue && e.Price >= dailyHigh )
                {
                    rows[ pointer ].BackBrush = atDailyHighBrush;
                    rows[ pointer ].ForeBrush = blackBrush;
                }
                else if ( dailyLow != Double.MinValue && e.Price <= dailyLow )
                {
                    rows[ pointer ].BackBrush = atDailyLowBrush;
                    rows[ pointer ].ForeBrush = blackBrush;
                }
                else if ( askPrice != Double.MinValue && e.Price == askPrice )
                {
                    rows[ pointer ].BackBrush = atAskBrushBackColor;
                    rows[ pointer ].ForeBrush = atAskBrushForeColor;
                }
                else if ( askPrice != Double.MinValue && e.Price > askPrice )
                {
                    rows[ pointer ].BackBrush = aboveAskBrushBackColor;
                    rows[ pointer ].ForeBrush = aboveAskBrushForeColor;
                }
                else if ( bidPrice != Double.MinValue && e.Price == bidPrice )
                {
                    rows[ pointer ].BackBrush = atBidBrushBackColor;
                    rows[ pointer ].ForeBrush = atBidBrushForeColor;
                }
                else if ( bidPrice != Double.MinValue && e.Price < bidPrice )
                {
                    rows[ pointer ].BackBrush = belowBidBrushBackColor;
                    rows[ pointer ].ForeBrush = belowBidBrushForeColor;
                }
                else
                {
                    rows[ pointer ].BackBrush = betweenBrushBackColor;
                    rows[ pointer ].ForeBrush = betweenBrushForeColor;
                }

                // Painting is deferred; this flag lets the throttled OnRealTimeDataUpdated
                // invalidate the panel.
                refreshRequired = true;
            }
        }

        private void OnMenu(object sender, EventArgs e)
        {
            // The clicked item is looked up in menu2Instrument, then the same link notification as
            // in OnCustom is sent.
            Instrument = (Instrument)menu2Instrument[sender];
            linkButton.Generation = VeltaLia.Cbi.Globals.linkGenerationGlobal = ++VeltaLia.Cbi.Globals.linkGenerationGlobal;
            linkButton.OnInstrumentSelected( new InstrumentNotifyEventArgs( Instrument, VeltaLia.Cbi.Globals.linkGenerationGlobal ) );
        }

        private void OnPaint(object sender, PaintEventArgs e)
        {
            // Nothing is drawn during a resize; OnResizeEnd invalidates the panel once it
            // finishes.
            if (inResize || rows.Length == 0)
                return;

            // Extra pixels added to the measured price width.
            int priceOffset = 10;                    // this is the tweeking offset, unavoidable
            int columnTime = 0;
			int columnPrice = 0;
			int columnVolume = 0;
			int columnBlock = 0;

            // measure each column
            SizeF sizeColumnTime = e.Graphics.MeasureString( "00:00:00 AM", Font );
            // The time, volume and block widths come from measuring sample strings in the current
            // font. Volume adds 10% plus 10 pixels, and block adds 10%.
            columnTime = ( int )Math.Floor( sizeColumnTime.Width );
			SizeF sizeColumnVolume = e.Graphics.MeasureString( "1000", Font );
			columnVolume = ( int )Math.Floor( sizeColumnVolume.Width * 1.1 ) + 10;
            SizeF sizeColumnBlock = e.Graphics.MeasureString( "BLOCK", Font );
			columnBlock = ( int )( Math.Floor( sizeColumnBlock.Width ) * 1.1 );

            // equal distribution of columns
			int columnHorizontalWidth = ( int )Math.Floor( ( double )pnlTandS.Width / GridColumnsVisible );

			// Each visible column gets at least an equal share of the panel width. For example, a
			// 256-pixel panel with 4 visible columns gives 64, so a measured time width of 80
			// stays 80 while a volume width of 45 grows to 64. Drawing starts 4 pixels down.
			int y = 2 * 2;
            // Walks the buffer from newest to oldest, one line per slot; a negative i wraps by
            // adding the length. With 25 slots and pointer 3, the indexes are 3, 2, 1, 0, 24, 23
            // ... 4. With pointer -1, the loop visits slots 24 down to 0, all empty.
            for ( int i = pointer; i > pointer - rows.Length; i-- )
            {
                Row row = rows[ i >= 0 ? i : i + rows.Length ];
                if ( row.Evt != null )
                {
                    int x = 0;
                    // The price column width is measured from the formatted integer part of the
                    // price plus one tick, plus the 10-pixel offset. It is recomputed for every
                    // line.
                    columnPrice = ( int )e.Graphics.MeasureString( instrument.MasterInstrument.FormatPrice(Math.Floor( row.Evt.Price ) + instrument.MasterInstrument.TickSize), Font ).Width + priceOffset;

					if( columnTime < columnHorizontalWidth ) columnTime = columnHorizontalWidth;
					if( columnPrice < columnHorizontalWidth ) columnPrice = columnHorizontalWidth;
					if( columnVolume < columnHorizontalWidth ) columnVolume = columnHorizontalWidth;
					if( columnBlock < columnHorizontalWidth ) columnBlock = columnHorizontalWidth;

					//
					// Used to define column output and visiblity
					//

					// Time of price fill
					if( mnuColumns.MenuItems[ 0 ].Checked )
					{
						// Each cell fills its background first, then draws its text centered at x
						// plus half the column width. x advances only for checked columns, so
						// hidden columns leave no gap.
						e.Graphics.FillRectangle( row.BackBrush, x, y, columnTime, rectangleHeight );
						e.Graphics.DrawString( row.Evt.Time.ToLongTimeString(), Font, row.ForeBrush, x + columnTime / 2, y, stringFormat );
						x += columnTime;
					}

					// Price
					if( mnuColumns.MenuItems[ 1 ].Checked )
					{
						e.Graphics.FillRectangle( row.BackBrush, x, y, columnPrice, rectangleHeight );
						e.Graphics.DrawString( Instrument.MasterInstrument.FormatPrice( row.Evt.Price ), Font, row.ForeBrush, x + columnPrice / 2, y, stringFormat );
						x += columnPrice;
					}
					
					// Volume
					if( mnuColumns.MenuItems[ 2 ].Checked )
					{
						e.Graphics.FillRectangle( row.BackBrush, x, y, columnVolume, rectangleHeight );
						e.Graphics.DrawString( row.Evt.Volume.ToString( VeltaLia.Cbi.Globals.CurrentCulture ), Font, row.ForeBrush, x + columnVolume / 2, y, stringFormat );
						x += columnVolume;
					}

					// Block
					if( blockAlert != 0 && row.Evt.Volume >= blockAlert )
					{
						if( mnuColumns.MenuItems[ 3 ].Checked )
						{
							e.Graphics.FillRectangle( blockAlertBrush, x, y, columnBlock, rectangleHeight );
							e.Graphics.DrawString( "BLOCK", Font, blockAlertForeBrush, x + columnBlock / 2, y, stringFormat );
						}
					}
					// Pad the block column if the trade is not a block
					else
						if( mnuColumns.MenuItems[ 3 ].Checked )
							e.Graphics.FillRectangle( row.BackBrush, x, y, columnBlock, rectangleHeight );
                }
                // y advances even for empty slots, so unfilled slots show as blank lines.
                y += rectangleHeight;
            }
            // The flag is cleared here, so a repaint triggered by anything else also counts as
            // having shown the buffered trades.
            refreshRequired = false;
        }

        private void OnProperties( object sender, EventArgs e )
        {
            // TopMost is turned off while the modal Properties dialog is open and set back to its
            // previous value after it closes.
            bool afterTop = TopMost;
            TopMost = false;

            new Properties { TimeAndSales = this }.ShowDialog();

            TopMost = afterTop;
        }

        private void OnRealTimeDataUpdated( object sender, EventArgs e )
        {
            // Runs on every global real-time update; hidden or resizing windows do nothing. The
            // throttle lets at most one refresh through per UIUpdateSeconds: with 0.25, events at
            // 0.00 s and 0.30 s pass, while one at 0.10 s is skipped.
            if ( !this.Visible || inResize ) return;

            if ( DateTime.Now.Ticks < uiUpdateNext.Ticks ) return;
            uiUpdateNext = DateTime.Now.AddSeconds( uiUpdateSeconds );

            // Grid rows 1, 2 and 3 are the Ask, Bid and Volume rows built by InitQuotesGrid. The
            // count check skips the grid until it has been filled.
            if ( marketData != null && grdQuotes.Rows.Count >  1 )
            {
                if ( marketData.Ask != null )
                {
                    if ( oldAskPrice != marketData.Ask.Price )
                    {
                        grdQuotes.Rows[ 1 ].Cells[ "Price" ].Value = Instrument.MasterInstrument.FormatPrice( marketData.Ask.Price );
                        oldAskPrice = marketData.Ask.Price;
                    }
                    if ( oldAskVolume != marketData.Ask.Volume )
                    {
                        grdQuotes.Rows[ 1 ].Cells[ "Volume" ].Value = marketData.Ask.Volume.ToString();
                        oldAskVolume = marketData.Ask.Volume;
                    }
                }
                if ( marketData.Bid != null )
                {
                    if ( oldBidPrice != marketData.Bid.Price )
                    {
                        grdQuotes.Rows[ 2 ].Cells[ "Price" ].Value = Instrument.MasterInstrument.FormatPrice( marketData.Bid.Price );
                        oldBidPrice = marketData.Bid.Price;
                    }
                    if ( oldBidVolume != marketData.Bid.Volume )
                    {
                        grdQuotes.Rows[ 2 ].Cells[ "Volume" ].Value = marketData.Bid.Volume.ToString();
                        oldBidVolume = marketData.Bid.Volume;
                    }
                }
                if ( marketData.DailyVolume != null )
                {
                    if ( oldDailyVolume != marketData.DailyVolume.Volume )
                    {
                        // Daily volume goes into the Price cell of row 3, which ColSpan widens
                        // across the price and volume columns.
                        grdQuotes.Rows[ 3 ].Cells[ "Price" ].Value = marketData.DailyVolume.Volume.ToString();
                        oldDailyVolume = marketData.DailyVolume.Volume;
                    }
                }
            }
            // The trade panel is repainted only when OnMarketData has buffered a trade since the
            // last paint.
            if ( refreshRequired )
                pnlTandS.Invalidate( false );
        }

        private void OnResizeBegin( object sender, System.EventArgs e )
        {
            inResize = true;
        }

        private void OnResizeEnd( object sender, System.EventArgs e )
        {
            inResize = false;
            pnlTandS.Invalidate( false );
        }
        #endregion


        /// <summary>
        /// Applies settings from an element written by Save. Most child elements are required; a
        /// missing one or an unparsable value throws, the empty catch swallows it, and every
        /// setting after that point keeps its current value. The four column flags and
        /// UIUpdateSeconds are optional and keep their values when absent.
        /// </summary>
        public void Restore( XmlDocument document, XmlElement element )
        {
            try
            {
                AboveAskBackColor = SerializableColor.FromString( element[ "AboveAskBackColor" ].InnerText );
                AboveAskForeColor = SerializableColor.FromString( element[ "AboveAskForeColor" ].InnerText );
                AtAskBackColor = SerializableColor.FromString( element[ "AtAskBackColor" ].InnerText );
                AtAskForeColor = SerializableColor.FromString( element[ "AtAskForeColor" ].InnerText );
                AtBidBackColor = SerializableColor.FromString( element[ "AtBidBackColor" ].InnerText );
                AtBidForeColor = SerializableColor.FromString( element[ "AtBidForeColor" ].InnerText );
                AtDailyHighColor = SerializableColor.FromString( element[ "AtDailyHighColor" ].InnerText );
                AtDailyLowColor = SerializableColor.FromString( element[ "AtDailyLowColor" ].InnerText );
                BackColor = SerializableColor.FromString( element[ "BackColor" ].InnerText );
                BelowBidBackColor = SerializableColor.FromString( element[ "BelowBidBackColor" ].InnerText );
                BelowBidForeColor = SerializableColor.FromString( element[ "BelowBidForeColor" ].InnerText );
                BetweenBackColor = SerializableColor.FromString( element[ "BetweenBackColor" ].InnerText );
                BetweenForeColor = SerializableColor.FromString( element[ "BetweenForeColor" ].InnerText );
                BlockAlert = Convert.ToInt32( element[ "BlockAlert" ].InnerText );
                BlockAlertColor = SerializableColor.FromString( element[ "BlockAlertColor" ].InnerText );
                // Font is restored before Rows, so the form is resized with the restored font's
                // line height.
                Font = SerializableFont.FromString( element[ "Font" ].InnerText );
                linkButton.Color = SerializableColor.FromString( element[ "LinkColor" ].InnerText );
                Rows = Convert.ToInt32( element[ "Rows" ].InnerText );
                SizeFilter = Convert.ToInt32( element[ "SizeFilter" ].InnerText );
                TopMost = Convert.ToBoolean( element[ "AlwaysOnTop" ].InnerText );
                if( element[ "ColumnBlock" ] != null )
                    mnuColumns.MenuItems[ 3 ].Checked = bool.Parse( element[ "ColumnBlock" ].InnerText );
                if( element[ "ColumnPrice" ] != null )
                    mnuColumns.MenuItems[ 1 ].Checked = bool.Parse( element[ "ColumnPrice" ].InnerText );
                if( element[ "ColumnTime" ] != null )
                    mnuColumns.MenuItems[ 0 ].Checked = bool.Parse( element[ "ColumnTime" ].InnerText );
                if( element[ "ColumnVolume" ] != null )
                    mnuColumns.MenuItems[ 2 ].Checked = bool.Parse( element[ "ColumnVolume" ].InnerText );
                // Empty Instrument text means no instrument was saved. Otherwise the instrument is
                // looked up by its saved name and subscribed through the Instrument setter.
                if( element[ "Instrument" ].InnerText.Length > 0 )
                    Instrument = Instrument.GetObject( element[ "Instrument" ].InnerText );
                // Parsed with the invariant culture, matching how Save writes it.
                if( element[ "UIUpdateSeconds" ] != null )
                    UIUpdateSeconds = Convert.ToDouble( element[ "UIUpdateSeconds" ].InnerText, System.Globalization.CultureInfo.InvariantCulture );
            }
            catch
            {
            }
        }

        [Category( "General" )]
        [Description( "Number of rows displayed" )]
        [Design.DisplayName( "Rows" )]
        public int Rows
        {
            get
            {
                return rows.Length;
            }
            set
            {
                // Every assignment, even of the current value, allocates a fresh empty buffer and
                // resets pointer, which is why other code uses Rows = Rows to clear the tape.
                // Values below 5 are raised to 5.
                rows = new Row[ Math.Max( value, 5 ) ];   // min 5 rows
                pointer = -1;
                // Once the line height is known, the form height changes so the trade panel fits
                // the assigned number of lines plus 9 pixels. For example, 20 lines of 15 pixels
                // give a panel target of 309, so a 364-pixel panel shrinks the form by 55.
                if( rectangleHeight != 0 )
                    Height = Height + ( value * rectangleHeight + 9 ) - pnlTandS.Height;
            }
        }

        /// <summary>
        /// Writes every setting as a child element, creating any missing element first so existing
        /// elements are updated in place. Colors and font use their serializer strings, the
        /// instrument uses its ToString text (or empty when none), and UIUpdateSeconds uses the
        /// invariant culture. Restore reads these same names back.
        /// </summary>
        public void Save( XmlDocument document, XmlElement element )
        {
            // Check to see if each element exists
            if ( element[ "AboveAskBackColor" ] == null ) element.AppendChild( document.CreateElement( "AboveAskBackColor" ) );
            if ( element[ "AboveAskForeColor" ] == null ) element.AppendChild( document.CreateElement( "AboveAskForeColor" ) );
            if ( element[ "AlwaysOnTop" ] == null ) element.AppendChild( document.CreateElement( "AlwaysOnTop" ) );
            if ( element[ "AtAskBackColor" ] == null ) element.AppendChild( document.CreateElement( "AtAskBackColor" ) );
            if ( element[ "AtAskForeColor" ] == null ) element.AppendChild( document.CreateElement( "AtAskForeColor" ) );
            if ( element[ "AtBidBackColor" ] == null ) element.AppendChild( document.CreateElement( "AtBidBackColor" ) );
            if ( element[ "AtBidForeColor" ] == null ) element.AppendChild( document.CreateElement( "AtBidForeColor" ) );
            if ( element[ "AtDailyHighColor" ] == null ) element.AppendChild( document.CreateElement( "AtDailyHighColor" ) );
            if ( element[ "AtDailyLowColor" ] == null ) element.AppendChild( document.CreateElement( "AtDailyLowColor" ) );
            if ( element[ "BackColor" ] == null ) element.AppendChild( document.CreateElement( "BackColor" ) );
            if ( element[ "BelowBidBackColor" ] == null ) element.AppendChild( document.CreateElement( "BelowBidBackColor" ) );
            if ( element[ "BelowBidForeColor" ] == null ) element.AppendChild( document.CreateElement( "BelowBidForeColor" ) );
            if ( element[ "BetweenBackColor" ] == null ) element.AppendChild( document.CreateElement( "BetweenBackColor" ) );
            if ( element[ "BetweenForeColor" ] == null ) element.AppendChild( document.CreateElement( "BetweenForeColor" ) );
            if ( element[ "BlockAlert" ] == null ) element.AppendChild( document.CreateElement( "BlockAlert" ) );
            if ( element[ "BlockAlertColor" ] == null ) element.AppendChild( document.CreateElement( "BlockAlertColor" ) );
            if( element[ "ColumnBlock" ] == null )
                element.AppendChild( document.CreateElement( "ColumnBlock" ) );
            if ( element[ "ColumnPrice" ] == null ) element.AppendChild( document.CreateElement( "ColumnPrice" ) );
            if ( element[ "ColumnTime" ] == null ) element.AppendChild( document.CreateElement( "ColumnTime" ) );
            if ( element[ "ColumnVolume" ] == null ) element.AppendChild( document.CreateElement( "ColumnVolume" ) );
            if ( element[ "Font" ] == null ) element.AppendChild( document.CreateElement( "Font" ) );
            if ( element[ "Instrument" ] == null ) element.AppendChild( document.CreateElement( "Instrument" ) );
            if ( element[ "LinkColor" ] == null ) element.AppendChild( document.CreateElement( "LinkColor" ) );
            if ( element[ "Rows" ] == null ) element.AppendChild( document.CreateElement( "Rows" ) );
            if ( element[ "SizeFilter" ] == null ) element.AppendChild( document.CreateElement( "SizeFilter" ) );
            if ( element[ "UIUpdateSeconds" ] == null ) element.AppendChild( document.CreateElement( "UIUpdateSeconds" ) );

            element[ "AboveAskBackColor" ].InnerText = SerializableColor.ToString( AboveAskBackColor );
            element[ "AboveAskForeColor" ].InnerText = SerializableColor.ToString( AboveAskForeColor );
            element[ "AlwaysOnTop" ].InnerText = TopMost.ToString();
            element[ "AtAskBackColor" ].InnerText = SerializableColor.ToString( AtAskBackColor );
            element[ "AtAskForeColor" ].InnerText = SerializableColor.ToString( AtAskForeColor );
            element[ "AtBidBackColor" ].InnerText = SerializableColor.ToString( AtBidBackColor );
            element[ "AtBidForeColor" ].InnerText = SerializableColor.ToString( AtBidForeColor );
            element[ "AtDailyHighColor" ].InnerText = SerializableColor.ToString( AtDailyHighColor );
            element[ "AtDailyLowColor" ].InnerText = SerializableColor.ToString( AtDailyLowColor );
            element[ "BackColor" ].InnerText = SerializableColor.ToString( BackColor );
            element[ "BelowBidBackColor" ].InnerText = SerializableColor.ToString( BelowBidBackColor );
            element[ "BelowBidForeColor" ].InnerText = SerializableColor.ToString( BelowBidForeColor );
            element[ "BetweenBackColor" ].InnerText = SerializableColor.ToString( BetweenBackColor );
            element[ "BetweenForeColor" ].InnerText = SerializableColor.ToString( BetweenForeColor );
            element[ "BlockAlert" ].InnerText = BlockAlert.ToString();
            element[ "BlockAlertColor" ].InnerText = SerializableColor.ToString( BlockAlertColor );
            element[ "ColumnBlock" ].InnerText = mnuColumns.MenuItems[ 3 ].Checked.ToString();
            element[ "ColumnPrice" ].InnerText = mnuColumns.MenuItems[ 1 ].Checked.ToString();
            element[ "ColumnTime" ].InnerText = mnuColumns.MenuItems[ 0 ].Checked.ToString();
            element[ "ColumnVolume" ].InnerText = mnuColumns.MenuItems[ 2 ].Checked.ToString();
            element[ "Font" ].InnerText = SerializableFont.ToString( Font );
            element[ "Instrument" ].InnerText = Instrument == null ? "" : Instrument.ToString();
            element[ "LinkColor" ].InnerText = SerializableColor.ToString( linkButton.Color );
            element[ "Rows" ].InnerText = Rows.ToString();
            element[ "SizeFilter" ].InnerText = SizeFilter.ToString();
            element[ "UIUpdateSeconds" ].InnerText = UIUpdateSeconds.ToString( System.Globalization.CultureInfo.InvariantCulture );
        }

        [Category( "General" )]
        [Description( "Trades less than the size filter value are filtered out" )]
        [Design.DisplayName( "Size filter" )]
        public int SizeFilter
        {
            get
            {
                return sizeFilter;
            }
            set
            {
                sizeFilter = value;
            }
        }

        [Category( "General" )]
        [Description( "Set to a value of zero (0) for update by tick – CPU intensive" )]
        [Design.DisplayName( "Display update interval (sec)" )]
        public double UIUpdateSeconds
        {
            get
            {
                return this.uiUpdateSeconds;
            }
            set
            {
                // Negative values are stored as 0, which turns off the refresh throttle.
                this.uiUpdateSeconds = Math.Max(0, value);
            }
        }


        /// <summary>
        /// OnLoad creates a uniquely named instance when this is still null at load time.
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
    }
    #endregion
}
