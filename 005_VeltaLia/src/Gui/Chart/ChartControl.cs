/*
 * Sets up a chart control in two stages: field initializers give each piece of drawing, mouse,
 * zoom, paint-timing and object-ordering state its starting value, and then the constructor body
 * runs. The body creates the chart trader, builds the designer components and returns early when
 * hosted by the designer, so nothing after that check exists at design time. At run time it builds
 * the whole right-click menu tree, sets up printing and the chart style, subscribes to data box,
 * instrument list, account, license, cross hair and chart object events, and leaves zoom-out
 * disabled until a zoom has been saved.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Reflection;
using System.Windows.Forms;
using Infragistics.Win;
using Infragistics.Win.UltraWinDock;
using Infragistics.Win.UltraWinTree;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui;
using VeltaLia.Indicator;
using VeltaLia.Strategy;
using StringFormat = System.Drawing.StringFormat;

namespace VeltaLia.Gui.Chart
{
	public partial class ChartControl : UserControl, ICloneable, IChartData, VeltaLia.Data.IHotKeyProcessor
	{
		private bool		activated = true;
		/// <summary>
		/// Mouse, mouse-down, cross hair and zoom coordinates all start at -1, and the cross hair
		/// time fields start at Globals.MinDate, so an unset position or time is kept apart from a
		/// real one.
		/// </summary>
		internal int		actualMouseX = -1;
		internal int		actualMouseY = -1;
		internal bool		allowPanelHeighRecalculate = true;
		internal SolidBrush	axisBrush = new SolidBrush(Color.Black);
		internal SolidBrush	axisBrushBlack = new SolidBrush(Color.Black);
		internal SolidBrush	axisBrushWhite = new SolidBrush(Color.White);
		internal Pen		axisPen = new Pen(Color.Black);
		internal int		axisWidth = 1;
		internal SolidBrush	backBrush = new SolidBrush(SystemColors.Control);
		internal Hashtable	uniqueBackgroundObjectTags = new Hashtable();

		private ArrayList			barsToReloadZOrder = new ArrayList();
		/// <summary>
		/// Bars, indicators, strategies and panels start as empty arrays rather than null, so a
		/// loop over any of them before data is loaded makes zero passes instead of throwing.
		/// </summary>
		private Bars[]				barsArray = new Bars[0];
		private ColorSeries			barColorSeries = new ColorSeries();
		private int					barMarginLeft = 4;
		private Period				barsPeriod = new Period(PeriodType.Minute, 1, MarketDataType.Last);
		private bool				barsReloadEnabled = true;
		private ColorSeries			candleOutlineColorSeries = new ColorSeries();
		/// <summary>
		/// The cursor is read from an embedded manifest resource while the field initializers run,
		/// which is before the constructor body, so the resource has to be present in the executing
		/// assembly or construction fails.
		/// </summary>
		private Cursor				canvasPanningCursor = new Cursor(Assembly.GetExecutingAssembly().GetManifestResourceStream("VeltaLia.Gui.Icons.Order.cur"));
		private ChartCursor			chartCursorBeforeEdit = ChartCursor.Pointer;
		internal ChartData			chartData = new ChartData();
		private ChartObjectCollection	chartObjects = new ChartObjectCollection();
		internal ArrayList			chartObjectBaskets = new ArrayList();
		internal Hashtable			chartObjectsDrawn = new Hashtable();
		/// <summary>
		/// Chart objects are counted in groups of 128 per basket, and the gross time per basket
		/// starts at zero.
		/// </summary>
		internal int				chartObjectsPerBasket = 128;
		internal TimeSpan			chartGrossTimePerBasket = TimeSpan.Zero;
		internal string				chartTemplateToApplyDelayed = "";
		private int					chartTraderActionX = -1;
		private int					chartTraderActionY = -1;
		private Size				chartTraderLabelSize = new Size();
		private string				chartTraderText = "Chart trader";
		private string				createdByNSErrorMsg = "This object was drawn by an indicator or strategy. Removing this object will also remove the indicator/strategy that created this object. Do you wish to continue?";
		internal SolidBrush			crossHairLabelBrush = new SolidBrush(Color.LightGray);
		internal Pen				crossHairPenBlack = new Pen(Color.Black);
		internal Pen				crossHairPenWhite = new Pen(Color.White);
		private DateTime			crossHairTime = VeltaLia.Cbi.Globals.MinDate;
		/// <summary>
		/// The cross hair values start at double.MinValue, a value no price takes.
		/// </summary>
		internal double				crossHairValueRight = double.MinValue;
		internal double				crossHairValueLeft = double.MinValue;
		private int					crossHairX = -1;
		private int					crossHairXLabelX = -1;
		private int					crossHairXLabelY = -1;
		private int					currentBar = -1;
		private DateTime			currentTime = VeltaLia.Cbi.Globals.MinDate;
		internal Plot				defaultPlot = new Plot();        
		private bool				doRefreshDrawingOrder = true;
		private bool				doRefreshSelectingOrder = true;
		private Cursor				seriesDragCursor = new Cursor(Assembly.GetExecutingAssembly().GetManifestResourceStream("VeltaLia.Gui.Icons.DocumentChart.ico"));
		private DrawType			editMode = DrawType.Normal;
		internal ArrayList			executions2Draw = new ArrayList();
		internal StringFormat		executionStringFormat = new StringFormat();
		internal StringFormat		headerStringFormat = new StringFormat();
		private SortedList			instrumentList = new SortedList();
		private IndicatorBase[]		indicators = new IndicatorBase[0];
		internal object[]			inOnPaintLock = new object[0];
		private object				inUpdateIndicatorsLock = new object[0];
		private bool				isMouseOnChart = true;
		internal ArrayList			barsPanelsToKeep = new ArrayList();
		private int					lastBarPainted = -1;
		private DateTime			lastBarTimePainted = VeltaLia.Cbi.Globals.MinDate;
		internal PeriodType			lastPeriodType = PeriodType.Minute;
		private bool				loadExecutions = true;
		private long				maxAutoTag = -1;
		private int					marginBottom = 5;
		private int					marginLeft = 1;
		private int					marginRight = 5;
		private int					marginTop = 7;
		internal int				maximizedPanelIdx = -1;
		internal int				maxPaintBarWidth = -1;
		internal int				maxZOrderBars = -1;
		internal int				maxZOrderIndicatorsStrategies = -1;
		internal int				maxZOrderGlobalObjects = -1;
		internal int				maxZOrderObjects = -1;
		internal int				mouseDownX = -1;
		internal int				mouseDownY = -1;
		internal int				mouseX = -1;
		internal int				mouseY = -1;
		private TimeSpan			netTimePainted = TimeSpan.Zero;
		internal int				newPanelMargin = 10;
		private double				orgStartBarDouble = -1;
		private DateTime			orgStartTime = VeltaLia.Cbi.Globals.MinDate;
		private ChartPanel[]		panels = new ChartPanel[0];
		/// <summary>
		/// The counter sits in a one-element array, so whoever holds the array reference shares the
		/// same count and sees each update.
		/// </summary>
		private int[]				pasteOffsetCounter = new int[1]{0};
		private Hashtable			performanceDropDown2Strategy = new Hashtable();
		private Hashtable			performanceMenuItem2Strategy = new Hashtable();
		private PrintDocument		printDocument = new PrintDocument();
		private	DateTime			sampleDate = new DateTime(2005, 12, 31, 23, 59, 59);
		private ArrayList			saveBarWidthArray = new ArrayList();
		private DateTime			saveBarsMaxTime = VeltaLia.Cbi.Globals.MinDate;
		/// <summary>
		/// Starts as -1 cast to the enum, not as a named style such as CandleStick.
		/// </summary>
		private ChartStyleType		saveChartStyleType = (ChartStyleType)(-1);
		private int					saveFirstBarPainted = -1;
		private DateTime			saveFirstBarTimePainted = VeltaLia.Cbi.Globals.MinDate;
		private DateTime			saveLastBarTimePainted = VeltaLia.Cbi.Globals.MinDate;
		private DateTime			saveLastBarTimePaintedPanning = VeltaLia.Cbi.Globals.MinDate;
		private TimeSpan			saveNetTimePainted = TimeSpan.Zero;
		/// <summary>
		/// A SortedList keeps its entries ordered by key no matter what order they are added in.
		/// </summary>
		internal	SortedList		sessionBreak = new SortedList();
		private XTime[]				sessionsOnChart = new XTime[0];
		internal ArrayList			sortedIndicatorsZNegative = new ArrayList();
		internal ArrayList			sortedChartObjectsForDrawing = new ArrayList();
		internal ArrayList			sortedChartObjectsForSelecting = new ArrayList();
		internal int				splitterHeight = 10;
		private bool				stayRight = true;
		private StrategyBase[]		strategies = new StrategyBase[0];
		private string				strategyDisabledText = "Strategies - Disabled if Chart Trader is enabled";
		private string				strategyDisabledTextDirect = "Strategies are not available. Please upgrade at vendor.example";
		internal StringFormat		stringFormatAxisX = new StringFormat();
		internal StringFormat		stringFormatAxisYRight = new StringFormat();
		internal StringFormat		stringFormatAxisYLeft = new StringFormat();
		internal Hashtable			tag2ChartObject = new Hashtable();
		internal int				tickLength = 5;
		private TimeSpan			timePainted = TimeSpan.Zero;
		/// <summary>
		/// Three minutes, built as 0 hours, 3 minutes, 0 seconds.
		/// </summary>
		private TimeSpan			timePaintTicksInSec = new TimeSpan(0,3,0);
		/// <summary>
		/// These four arrays are parallel: entry i of each describes the same label, and each holds
		/// exactly 1000 entries, so at most 1000 labels fit.
		/// </summary>
		internal DateLabelType[]	tmpXDateLabelType = new DateLabelType[1000];
		internal int[]				tmpXLabelBarIdx = new int[1000];
		internal int[]				tmpXLabelBarPos = new int[1000];
		internal DateTime[]			tmpXLabelTime = new DateTime[1000];
		/// <summary>
		/// Starts at -999999, far below the -1 start of the maxZOrder fields.
		/// </summary>
		private int					tmpZOrder = -999999;
		internal DateTime			uiUpdateNext = VeltaLia.Cbi.Globals.MinDate;
		private int					updatingIndicators = -1;
		/// <summary>
		/// A second set of four parallel 1000-entry label arrays with the same shape and indexing
		/// as the tmp set above.
		/// </summary>
		internal DateLabelType[]	xDateLabelType = new DateLabelType[1000];
		internal int[]				xLabelBarIdx = new int[1000];
		internal int[]				xLabelBarPos = new int[1000];
		internal DateTime[]			xLabelTime = new DateTime[1000];
		internal double				xTicks = 1.5;
		/// <summary>
		/// Starts at double.MinValue, so no y-axis panning start is set yet.
		/// </summary>
		internal double				yAxisPanningStart = double.MinValue;
		private int					zoomX	= -1;
		private int					zoomY	= -1;
		internal Pen				zoomFramePenBlack = new Pen(Color.Black);
		internal Pen				zoomFramePenWhite = new Pen(Color.White);
		/// <summary>
		/// Zoom states are kept in this list; construction replaces it with a fresh empty one, and
		/// Zoom Out stays disabled while it is empty.
		/// </summary>
		private ArrayList			zoomSaveList = new ArrayList();
		internal string				zOrderDisplayText = "";

		/// <summary>
		/// The order inside this constructor matters: fields are already set, the trader and
		/// designer components come next, and every later step uses menu fields or designer
		/// controls made before it.
		/// </summary>
		public ChartControl()
		{
			// The trader is created before InitializeComponent and is handed this control while
			// the designer-made child controls do not exist yet.
			chartTrader = new VeltaLia.Gui.Chart.ChartTrader(this);
			// InitializeComponent creates the designer controls, such as ctrChartTraderControl and
			// btnZoomOut, that later steps use, so those steps must come after it.
			InitializeComponent();


	// This style lets BackColor take a color with alpha below 255; without it, setting a
	// transparent back color on the control is rejected.
	SetStyle(ControlStyles.SupportsTransparentBackColor, true);
			
			// skip the runtime setup when hosted by the designer
			if (Application.ExecutablePath.ToLower().IndexOf("devenv.exe") > -1)
				return;
			
			// Everything from here on runs only outside the designer, so at design time the menu
			// fields below stay unset and no handlers are attached.
			this.MouseWheel		+= new MouseEventHandler(OnMouseWheel);
            // The control registers itself with the shared chart data box and follows that box's
            // visibility, which the Show Data Box check mark set below mirrors.
            Globals.ChartDataBox.Register(this);
			Globals.ChartDataBox.VisibleChanged += new EventHandler(OnChartDataBoxVisibleChanged);

			// Near puts text at the start of its layout box, Far at the end and Center in the
			// middle; left and right y-axis labels get opposite alignments.
			stringFormatAxisX.Alignment         = StringAlignment.Center;
			stringFormatAxisYRight.Alignment    = StringAlignment.Near;
			stringFormatAxisYLeft.Alignment     = StringAlignment.Far;
			executionStringFormat.Alignment     = StringAlignment.Center;
			headerStringFormat.Alignment        = StringAlignment.Near;

			// Most menu entries share OnMenuItem, which gets the clicked item as sender.
			strategiesMenuItem				= new ToolStripMenuItem("Strategies...", null, new EventHandler(OnMenuItem));
			strategyPerformanceMenuItem		= new ToolStripMenuItem("Strategy Performance");

			chartMarker = new ToolStripMenuItem("Chart Marker");
			// Each marker entry takes its caption from the Name of a newly created object of that
			// kind, so the menu text always matches that object's own Name.
			chartMarker.DropDownItems.Add(arrowUpContextItem     = new ToolStripMenuItem(new ChartArrowUp().Name, null, new EventHandler(OnMenuItem)));
			chartMarker.DropDownItems.Add(arrowDownContextItem   = new ToolStripMenuItem(new ChartArrowDown().Name, null, new EventHandler(OnMenuItem)));
			chartMarker.DropDownItems.Add(diamondContextItem     = new ToolStripMenuItem(new ChartDiamond().Name, null, new EventHandler(OnMenuItem)));
			chartMarker.DropDownItems.Add(dotContextItem		 = new ToolStripMenuItem(new ChartDot().Name, null, new EventHandler(OnMenuItem)));
			chartMarker.DropDownItems.Add(squareContextItem		 = new ToolStripMenuItem(new ChartSquare().Name, null, new EventHandler(OnMenuItem)));
			chartMarker.DropDownItems.Add(triangleUpContextItem  = new ToolStripMenuItem(new ChartTriangleUp().Name, null, new EventHandler(OnMenuItem)));
			chartMarker.DropDownItems.Add(triangleDownContextItem= new ToolStripMenuItem(new ChartTriangleDown().Name, null, new EventHandler(OnMenuItem)));

			dataWindowMenuItem		= new ToolStripMenuItem("Show Data Box", null, new EventHandler(OnMenuItem));
			// The check mark starts from the data box's visibility at the moment of construction.
			dataWindowMenuItem.Checked = VeltaLia.Gui.Globals.ChartDataBox.Visible;

			chartTemplateMenuItem		= new ToolStripMenuItem("Templates");
			chartTemplateMenuItem.DropDownItems.Add("Load...", null, new EventHandler(OnMenuItem));
			// Save As is kept in a field, unlike Load and Save As Default, which are added by
			// caption alone.
			chartTemplateMenuItem.DropDownItems.Add(saveAsChartTemplateContextItem = new ToolStripMenuItem("Save As...", null, new EventHandler(OnMenuItem)));
			chartTemplateMenuItem.DropDownItems.Add(new ToolStripMenuItem("Save As Default", null, new EventHandler(OnMenuItem)));

			imageContextItem = new ToolStripMenuItem("Image");
			imageContextItem.DropDownItems.Add(printContextItem		= new ToolStripMenuItem("Print...", null, new EventHandler(OnMenuItem)));
			imageContextItem.DropDownItems.Add(emailImageContextItem= new ToolStripMenuItem("Email...", null, new EventHandler(OnMenuItem)));
			imageContextItem.DropDownItems.Add(saveAsImageContextItem= new ToolStripMenuItem("Save As...", null, new EventHandler(OnMenuItem)));

			snapModeMenuItem		= new ToolStripMenuItem("Snap Mode");
			// The four snap modes are separate entries under one submenu, each kept in its own
			// field.
			snapModeMenuItem.DropDownItems.Add(snapModeDisabledMenuItem		= new ToolStripMenuItem("Disabled", null, new EventHandler(OnMenuItem)));
			snapModeMenuItem.DropDownItems.Add(snapModeBarMenuItem			= new ToolStripMenuItem("Bar", null, new EventHandler(OnMenuItem)));
			snapModeMenuItem.DropDownItems.Add(snapModePriceMenuItem		= new ToolStripMenuItem("Price", null, new EventHandler(OnMenuItem)));
			snapModeMenuItem.DropDownItems.Add(snapModeBarPriceMenuItem		= new ToolStripMenuItem("Bar And Price", null, new EventHandler(OnMenuItem)));

			// Drawing tool captions come from each tool's Name, the same way the marker captions
			// do, and the chart marker submenu built above is nested in here.
			toolsMenu               = new ToolStripMenuItem("Drawing Tools");
			toolsMenu.DropDownItems.Add(snapModeMenuItem);
			toolsMenu.DropDownItems.Add(stayInDrawMode				= new ToolStripMenuItem("Stay In Draw Mode", null, new EventHandler(OnMenuItem)));
			toolsMenu.DropDownItems.Add(rulerContextItem			= new ToolStripMenuItem(new ChartRuler().Name, null, new EventHandler(OnMenuItem)));
			toolsMenu.DropDownItems.Add(new ToolStripSeparator());
			toolsMenu.DropDownItems.Add(chartLineMenuItem			= new ToolStripMenuItem(new ChartLine().Name, null, new EventHandler(OnMenuItem)));
			toolsMenu.DropDownItems.Add(rayContextItem              = new ToolStripMenuItem(new ChartRay().Name, null, new EventHandler(OnMenuItem)));
			toolsMenu.DropDownItems.Add(extendedLineContextItem     = new ToolStripMenuItem(new ChartExtendedLine().Name, null, new EventHandler(OnMenuItem)));
			toolsMenu.DropDownItems.Add(arrowLineContextItem		= new ToolStripMenuItem(new ChartArrowLine().Name, null, new EventHandler(OnMenuItem)));			
			toolsMenu.DropDownItems.Add(horizontalLineContextItem	= new ToolStripMenuItem(new ChartHorizontalLine().Name, null, new EventHandler(OnMenuItem)));
			toolsMenu.DropDownItems.Add(verticalLineContextItem     = new ToolStripMenuItem(new ChartVerticalLine().Name, null, new EventHandler(OnMenuItem)));
			toolsMenu.DropDownItems.Add(new ToolStripSeparator());
			toolsMenu.DropDownItems.Add(fibonacciRetracementsContextItem = new ToolStripMenuItem(new FibonacciRetracements().Name, null, new EventHandler(OnMenuItem)));
			toolsMenu.DropDownItems.Add(fibonacciExtensionsContextItem   = new ToolStripMenuItem(new FibonacciExtensions().Name, null, new EventHandler(OnMenuItem)));
			toolsMenu.DropDownItems.Add(fibonacciTimeExtensionContextItem= new ToolStripMenuItem(new FibonacciTimeExtensions().Name, null, new EventHandler(OnMenuItem)));
			toolsMenu.DropDownItems.Add(fibonacciCircleContextItem		 = new ToolStripMenuItem(new FibonacciCircle().Name, null, new EventHandler(OnMenuItem)));
			toolsMenu.DropDownItems.Add(new ToolStripSeparator());
			toolsMenu.DropDownItems.Add(andrewsPitchforkContextItem		= new ToolStripMenuItem(new AndrewsPitchfork().Name, null, new EventHandler(OnMenuItem)));
			toolsMenu.DropDownItems.Add(gannFanContextItem				= new ToolStripMenuItem(new GannFan().Name, null, new EventHandler(OnMenuItem)));
			toolsMenu.DropDownItems.Add(regressionChannelContextItem	= new ToolStripMenuItem(new RegressionChannel().Name, null, new EventHandler(OnMenuItem)));
			toolsMenu.DropDownItems.Add(trendChannelContextItem			= new ToolStripMenuItem(new ChartTrendChannel().Name, null, new EventHandler(OnMenuItem)));
            toolsMenu.DropDownItems.Add(new ToolStripSeparator());
			toolsMenu.DropDownItems.Add(ellipseContextItem				= new ToolStripMenuItem(new ChartEllipse().Name, null, new EventHandler(OnMenuItem)));			
			toolsMenu.DropDownItems.Add(rectangleContextItem			= new ToolStripMenuItem(new ChartRectangle().Name, null, new EventHandler(OnMenuItem)));
			toolsMenu.DropDownItems.Add(triangleContextItem				= new ToolStripMenuItem(new ChartTriangle().Name, null, new EventHandler(OnMenuItem)));
			toolsMenu.DropDownItems.Add(arcContextItem				    = new ToolStripMenuItem(new ChartArc().Name, null, new EventHandler(OnMenuItem)));
			toolsMenu.DropDownItems.Add(textContextItem					= new ToolStripMenuItem(new ChartText().Name, null, new EventHandler(OnMenuItem)));
			toolsMenu.DropDownItems.Add(chartMarker);
			toolsMenu.DropDownItems.Add(new ToolStripSeparator());

			// The ampersand makes R the access key and is not shown in the caption.
			toolsMenu.DropDownItems.Add(removeDrawingObjectsContextItem	= new ToolStripMenuItem("&Remove Drawing Objects...", null, new EventHandler(OnMenuItem)));
			
			instrumentsMenuItem		= new ToolStripMenuItem("Instruments");
			// The handler is attached first and then called once by hand with the Default list, so
			// the instruments menu is filled at construction rather than only on the next Updated
			// event.
			InstrumentList.Updated += new EventHandler(InstrumentListUpdated);
			InstrumentListUpdated(InstrumentList.GetObject("Default"), new EventArgs());

			intervalsMenuItem		= new ToolStripMenuItem("Intervals");
			// Every interval entry shares OnIntervalSelect, which gets the clicked entry as
			// sender.
			intervalsMenuItem.DropDownItems.Add(new ToolStripMenuItem("1 Min", null, new EventHandler(OnIntervalSelect)));
			intervalsMenuItem.DropDownItems.Add(new ToolStripMenuItem("2 Min", null, new EventHandler(OnIntervalSelect)));
			intervalsMenuItem.DropDownItems.Add(new ToolStripMenuItem("3 Min", null, new EventHandler(OnIntervalSelect)));
			intervalsMenuItem.DropDownItems.Add(new ToolStripMenuItem("5 Min", null, new EventHandler(OnIntervalSelect)));
			intervalsMenuItem.DropDownItems.Add(new ToolStripMenuItem("10 Min", null, new EventHandler(OnIntervalSelect)));
			intervalsMenuItem.DropDownItems.Add(new ToolStripMenuItem("15 Min", null, new EventHandler(OnIntervalSelect)));
			intervalsMenuItem.DropDownItems.Add(new ToolStripMenuItem("30 Min", null, new EventHandler(OnIntervalSelect)));
			intervalsMenuItem.DropDownItems.Add(new ToolStripMenuItem("60 Min", null, new EventHandler(OnIntervalSelect)));
			intervalsMenuItem.DropDownItems.Add(new ToolStripSeparator());
			intervalsMenuItem.DropDownItems.Add(new ToolStripMenuItem("Daily", null, new EventHandler(OnIntervalSelect)));
			intervalsMenuItem.DropDownItems.Add(new ToolStripMenuItem("Weekly", null, new EventHandler(OnIntervalSelect)));
			intervalsMenuItem.DropDownItems.Add(new ToolStripMenuItem("Monthly", null, new EventHandler(OnIntervalSelect)));
			intervalsMenuItem.DropDownItems.Add(new ToolStripMenuItem("Yearly", null, new EventHandler(OnIntervalSelect)));

			ContextMenuStrip		= null; // drop the designtime one
			ContextMenuStrip		= new ContextMenuStrip();
			// With the check margin on and the image margin off, entries can show check marks and
			// no icon column is drawn.
			ContextMenuStrip.ShowCheckMargin = true;
			ContextMenuStrip.ShowImageMargin = false;

			// The first seven entries act on a panel; this Properties entry uses
			// OnPanelProperties, while the chart-wide Properties entry near the end uses
			// OnMenuItem.
			ContextMenuStrip.Items.Add(panelUpMenuItem				= new ToolStripMenuItem("Move Up", null, new EventHandler(OnMenuItem)));
			ContextMenuStrip.Items.Add(panelDownMenuItem			= new ToolStripMenuItem("Move Down", null, new EventHandler(OnMenuItem)));
			ContextMenuStrip.Items.Add(panelMaxMenuItem				= new ToolStripMenuItem("Maximize", null, new EventHandler(OnMenuItem)));
			ContextMenuStrip.Items.Add(panelRestoreMenuItem			= new ToolStripMenuItem("Restore", null, new EventHandler(OnMenuItem)));
			ContextMenuStrip.Items.Add(panelArrangeAll				= new ToolStripMenuItem("Arrange All", null, new EventHandler(OnMenuItem)));
			ContextMenuStrip.Items.Add(panelRemoveMenuItem			= new ToolStripMenuItem("Remove", null, new EventHandler(OnMenuItem)));
			ContextMenuStrip.Items.Add(panelPropertiesMenuItem		= new ToolStripMenuItem("Properties...", null, new EventHandler(OnPanelProperties)));
			ContextMenuStrip.Items.Add(instrumentsMenuItem);
			ContextMenuStrip.Items.Add(intervalsMenuItem);
			ContextMenuStrip.Items.Add(new ToolStripSeparator());
			ContextMenuStrip.Items.Add(dataSeriesContextItem		= new ToolStripMenuItem("Data Series...", null, new EventHandler(OnDataSeries)));
			ContextMenuStrip.Items.Add(indicatorsMenuItem			= new ToolStripMenuItem("Indicators...", null, new EventHandler(OnMenuItem)));
			ContextMenuStrip.Items.Add(strategiesMenuItem);
			ContextMenuStrip.Items.Add(strategyPerformanceMenuItem);

			ContextMenuStrip.Items.Add(new ToolStripSeparator());

			// The three order entries share OnSubmitOrder, and the separator after them is kept in
			// a field so it can be reached by name later.
			ContextMenuStrip.Items.Add(limitOrderMenuItem			= new ToolStripMenuItem("Limit Order", null, new EventHandler(OnSubmitOrder)));
			ContextMenuStrip.Items.Add(stopMarketMenuItem			= new ToolStripMenuItem("Stop Market Order", null, new EventHandler(OnSubmitOrder)));
			ContextMenuStrip.Items.Add(stopLimitMenuItem			= new ToolStripMenuItem("Stop Limit Order", null, new EventHandler(OnSubmitOrder)));
            ContextMenuStrip.Items.Add(orderSperatorMenuItem		= new ToolStripSeparator());
			ContextMenuStrip.Items.Add(toolsMenu);

			// Because the strip is assigned as the control's ContextMenuStrip, Ctrl+C and Ctrl+V
			// reach these entries through the control's command key handling even while the menu
			// is closed.
			ContextMenuStrip.Items.Add(copyObjectMenuItem			= new ToolStripMenuItem("Copy", null, new EventHandler(OnCopy), Keys.Control | Keys.C));
			ContextMenuStrip.Items.Add(pasteObjectMenuItem			= new ToolStripMenuItem("Paste", null, new EventHandler(OnPaste), Keys.Control | Keys.V));

			ContextMenuStrip.Items.Add(removeSeperatorMenu1			= new ToolStripSeparator());
			ContextMenuStrip.Items.Add(lockedMenuItem				= new ToolStripMenuItem("Lock", null, new EventHandler(OnMenuItem)));
			ContextMenuStrip.Items.Add(lockedSeperatorMenu			= new ToolStripSeparator());
			ContextMenuStrip.Items.Add(zoomInMenuItem				= new ToolStripMenuItem("Zoom In", null, new EventHandler(OnMenuItem)));
			ContextMenuStrip.Items.Add(zoomOutMenuItem				= new ToolStripMenuItem("Zoom Out", null, new EventHandler(OnMenuItem)));
			ContextMenuStrip.Items.Add(new ToolStripSeparator());
			ContextMenuStrip.Items.Add(alwaysOnTop					= new ToolStripMenuItem("Always On Top", null, new EventHandler(OnMenuItem)));
			// The next three lines reach the Cursor entry as the last item in the strip, so
			// nothing may be added between it and them, or the Pointer and Cross Hair entries
			// would land in the wrong item.
			ContextMenuStrip.Items.Add(cursorMenuItem				= new ToolStripMenuItem("Cursor"));
				((ToolStripMenuItem)ContextMenuStrip.Items[ContextMenuStrip.Items.Count-1]).DropDownItems.Add(new ToolStripMenuItem("Pointer", null, new EventHandler(OnMenuItem)));
				((ToolStripMenuItem)ContextMenuStrip.Items[ContextMenuStrip.Items.Count-1]).DropDownItems.Add(new ToolStripMenuItem("Cross Hair", null, new EventHandler(OnMenuItem)));
				((ToolStripMenuItem)ContextMenuStrip.Items[ContextMenuStrip.Items.Count-1]).DropDownItems.Add(new ToolStripMenuItem("Global Cross Hair", null, new EventHandler(OnMenuItem)));

			ContextMenuStrip.Items.Add(dataWindowMenuItem);
			ContextMenuStrip.Items.Add(new ToolStripSeparator());
			// Both reload entries are kept in fields and share OnMenuItem.
			ContextMenuStrip.Items.Add(reloadHistoricalData			= new ToolStripMenuItem("Reload All Historical Data", null, new EventHandler(OnMenuItem)));
			ContextMenuStrip.Items.Add(reloadNinjaScript			= new ToolStripMenuItem("Reload NinjaScript", null, new EventHandler(OnMenuItem)));

			ContextMenuStrip.Items.Add(imageContextItem);
			ContextMenuStrip.Items.Add(new ToolStripSeparator());
			ContextMenuStrip.Items.Add(chartTemplateMenuItem);
			ContextMenuStrip.Items.Add(propertiesContextItem		= new ToolStripMenuItem("Properties...", null, new EventHandler(OnMenuItem)));

			// Opening uses a CancelEventHandler, so OnContextMenuPopup can cancel the menu before
			// it is shown.
			ContextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(OnContextMenuPopup);

			// Printing defaults to landscape. The margins set below are in hundredths of an inch:
			// 40 gives 0.4 inch on the left, right and top, and 25 gives 0.25 inch at the bottom.
			printDocument.DefaultPageSettings.Landscape					= true;
			printDocument.PrintPage										+= new PrintPageEventHandler(OnPrintPage);
			// set whole: Mono's Margins getter throws where no printer is installed
			printDocument.DefaultPageSettings.Margins					= new Margins(40, 40, 40, 25);
			
			// The delegate to Arrange is built once and has the shape Control.Invoke and
			// BeginInvoke accept.
			arrangeInvoker				= new MethodInvoker(Arrange);

			// The chart works on a clone of the candlestick instance from GetInstance, not on that
			// instance itself.
			chartStyle					= (ChartStyle)ChartStyle.GetInstance(ChartStyleType.CandleStick).Clone();

			// The trader control gets its owning chart before its account handler is attached and
			// before its account is set.
			ctrChartTraderControl.ChartControl = this;
			cursorBeforeEdit			= this.Cursor;
            ctrChartTraderControl.cboAccount.SelectionChangeCommitted +=new EventHandler(OnAccountChanged);
			// Setting Account to its own value runs the setter again now that ChartControl and the
			// account handler are in place.
			ctrChartTraderControl.Account = ctrChartTraderControl.Account;
			// The three completion events of the chart object collection are handled here, so
			// clear, insert and remove are all seen after they finish.
			chartObjects.ClearComplete	+= new CollectionEventHandler(OnChartObjectsClearComplete);
			chartObjects.InsertComplete	+= new CollectionEventHandler(OnChartObjectsInsertComplete);
			chartObjects.RemoveComplete	+= new CollectionEventHandler(OnChartObjectsRemoveComplete);
			// These subscriptions attach this control to account, license, cross hair and global
			// chart object events declared outside this file.
			Account.Reset				+= new EventHandler(OnAccountReset);
			License.LicenseChanged		+= new EventHandler(OnLicenseChanged);
			Globals.CrossHairChanged	+= new CrossHairChangedEventHandler(OnCrossHairChanged);
			GlobalChartObjectChanged	+= new GlobalChartObjectChangedEventHandler(OnGlobalChartObjectChanged);
	
			// This is a Windows Forms timer, so Tick runs on the UI thread; it is given a 10 ms
			// interval but is not started here.
			miniDataBoxTimer			= new Timer();
			miniDataBoxTimer.Interval	= 10;
			miniDataBoxTimer.Tick		+= new EventHandler(OnMiniDataBoxTimerTick);

			// IsRealtime is set through its property, after the menus and event handlers above
			// exist.
			IsRealtime					= true;

			// The seven panel entries share the same Tag string, which marks them as a group apart
			// from the rest of the menu.
			panelUpMenuItem.Tag			= "panelMenu";
			panelDownMenuItem.Tag		= "panelMenu";
			panelMaxMenuItem.Tag		= "panelMenu";
			panelRestoreMenuItem.Tag	= "panelMenu";
			panelArrangeAll.Tag			= "panelMenu";
			panelRemoveMenuItem.Tag		= "panelMenu";
			panelPropertiesMenuItem.Tag	= "panelMenu";

			// The table is created only when it is null, so a table that is already there is kept
			// with its contents.
			if (globalChartObjects == null)
				globalChartObjects		= new Hashtable();

			// The common session receives this control after menus, style, trader and handlers are
			// all set.
			commonSession				= new CommonSession(this);

			// A fresh empty zoom list means there is no earlier zoom to return to, so Zoom Out is
			// disabled on both the button and the menu.
			zoomSaveList				= new ArrayList();
			btnZoomOut.Enabled			= false;
			zoomOutMenuItem.Enabled		= false;
		}
	}
}
