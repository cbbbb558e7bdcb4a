/*
 * Shows strategy performance in a tab control with summary, chart, graphs, executions, trades,
 * periods, orders, journal and settings pages. Callers hand in data through Performance,
 * MasterStrategy, ChildStrategies, Orders and JournalEntries. Each setter clears the loaded flags
 * its data affects, and Display then fills only the selected tab. Display calls RunBackTest when a
 * tab needs strategy data; once it finishes, later tabs reuse its results until ChildStrategies is
 * set again. The Graphs page is drawn by PaintNow, which reads the filter combo boxes, fills a
 * per-graph value cache, scales it into a rectangle and keeps the plotted points so mouse moves
 * can show a tooltip. Printing and saving as an image call the same PaintNow.
 */
#region Using declarations
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using Infragistics.Win.UltraWinGrid;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui.Chart;
using VeltaLia.Gui.Grid;
using VeltaLia.Gui.SuperDom;
using VeltaLia.Gui.Design;
using VeltaLia.Indicator;
using VeltaLia.Strategy;
using License = VeltaLia.Cbi.License;
#endregion

namespace VeltaLia.Gui
{
    /// <summary>
    /// A user control that owns its grids, chart, pens, brushes and fonts. Dispose releases the
    /// drawing objects and, when ManageStrategies is true, the strategies it holds.
    /// </summary>
    [TypeConverter(typeof(PerformanceViewerControlConverter))]
	public class PerformanceViewerControl : System.Windows.Forms.UserControl, IPerformanceUnitProvider
	{
		#region Enums

		/// <summary>
		/// Graph kinds. The numeric values do not follow the order of the cboGraph items: the list
		/// is sorted, and GetSelectedGraphType maps the displayed text, not the index, to a value.
		/// </summary>
		private enum GraphType
		{
			CumulatedProfit		= 0,
			Distribution		= 1,
			DrawDown			= 2,
			DailyNetProfit		= 3,
			EntryEfficiency		= 4,
			ExitEfficiency		= 5,
			MAE					= 6, 
			MFE					= 7,
			MonthlyNetProfit	= 8,
			TotalEfficiency		= 9,
			TradesPL			= 10,
			WeeklyNetProfit		= 11,
		}

		/// <summary>
		/// Chooses whether the distribution graph buckets trades by entry time or exit time. It is
		/// read from the text of cboDistribCompareVal.
		/// </summary>
		private enum DistribCompareVal
		{	
			EntryTime = 0,
			ExitTime  = 1
		}

		/// <summary>
		/// Bucket width of the distribution graph's x-axis. GetXDescription prints the member name,
		/// so Hourly gives the axis caption "Distribution (Hourly)".
		/// </summary>
		private enum DistribXScale
		{
			Hourly     = 0,
			HalfHourly = 1,
			DayOfWeek  = 2
		}

		/// <summary>
		/// The enum values themselves are the items of cboLongShort, so SelectedItem is cast
		/// straight back to LongShort in GetSelectedTrades and PaintNow. WinningLosing below works
		/// the same way.
		/// </summary>
		private enum LongShort : int
		{
			All = 0,
			Long = 1,
			Short = 2
		}

		private enum WinningLosing : int
		{
			All = 0,
			Winning = 1,
			Losing = 2
		}
		#endregion			
			
		#region Variables
		/// <summary>
		/// Pixel width of one bar in the period and distribution bar graphs. PaintNow sets it on
		/// each paint, and GetNearestTrade reads it to measure from the middle of a bar.
		/// </summary>
		private int						barWidth;
		/// <summary>
		/// Points of the displayed graphic, used to find the hovered graphic-point.
		/// </summary>
		private System.Drawing.Point[]	points;
		/// <summary>
		/// Tooltip that will be displayed on hovering the graphic.
		/// </summary>
		private System.Windows.Forms.ToolTip			toolTip;
		/// <summary>
		/// Collection of Trades displayed or used in the Graphics.
		/// Is restricted to Long or short trades, Winning or Losing Trades.
		/// </summary>
		private VeltaLia.Strategy.TradeCollection	tradeColl;
		/// <summary>
		/// All x-values of the displayed graphic.
		/// </summary>
		private double[]								xValues;
		/// <summary>
		/// All y-values of the displayed graphic.
		/// </summary>
		private double[]								yValues;
		/// <summary>
		/// Maximum YValue present in the graphic.
		/// </summary>
		private double									yMaxVal;
		/// <summary>
		/// y-Axis where 0 lies in the graphic.
		/// </summary>
		private int										yZeroLine;
			
		internal System.Windows.Forms.TabPage tbpSummary;
		internal System.Windows.Forms.TabControl tbcPerformance;
		/// <summary>
		/// Default unit for summary, periods, trades and the non-fixed graphs. Display passes it to
		/// the trade grid, overriding the Points value set in the designer.
		/// </summary>
		private VeltaLia.Strategy.PerformanceUnit unit = VeltaLia.Strategy.PerformanceUnit.Percent;
		private System.DateTime startDate = DateTime.Now.Date;
		private System.DateTime endDate = DateTime.Now.Date;
		private	VeltaLia.Cbi.StrategyCollection childStrategies = new StrategyCollection();
		private StrategyBase masterStrategy;
		private VeltaLia.Cbi.ExecutionCollection executions = new ExecutionCollection();
		private VeltaLia.Cbi.OrderCollection orders = new OrderCollection();
		private System.Windows.Forms.TabPage tbpTrades;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.TabPage tbpGraphs;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.TabPage tbpPeriods;
		private System.Windows.Forms.Panel pnlPeriods;
		private System.Windows.Forms.ComboBox cboPeriods;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Panel pnlGraph;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.ComboBox cboGraph;
		private System.Windows.Forms.TabPage tbpExecutions;
		private System.Windows.Forms.TabPage tbpOrders;
		internal ExecutionGridDisplay grdExecutions;
		private System.Windows.Forms.Panel panel3;
		private System.Windows.Forms.Panel panel4;
		private OrderGridDisplay grdOrders;
		/// <summary>
		/// Starts as the performance of an empty execution collection, so the summary and the graph
		/// painter have an object to read before Performance is set or RunBackTest replaces it.
		/// </summary>
		private	VeltaLia.Strategy.SystemPerformance systemPerformance = SystemPerformance.Calculate(new ExecutionCollection(), true);
		private System.Windows.Forms.TabPage tbpJournal;
		private JournalGridDisplay grdJournal;
		/// <summary>
		/// Entries copied into grdJournal the first time the Journal tab is displayed after
		/// JournalEntries is set.
		/// </summary>
		private System.Collections.ArrayList journalEntries = new System.Collections.ArrayList();
		internal System.Windows.Forms.TabPage tbpChart;
		private System.Windows.Forms.Panel panel5;
		internal VeltaLia.Gui.Chart.ChartControl chartControl;
		/// <summary>
		/// axisPen draws the axis lines and ticks, axisInactivePen draws the top and right frame
		/// lines, and axisBrush draws all axis text.
		/// </summary>
		private System.Drawing.Pen axisPen = new System.Drawing.Pen(System.Drawing.Color.Black, 1);
		private System.Drawing.Pen axisInactivePen = new System.Drawing.Pen(System.Drawing.Color.LightGray, 1);
		private System.Drawing.SolidBrush axisBrush = new System.Drawing.SolidBrush(System.Drawing.Color.Black);
		private System.Drawing.Font axisFont = new Font("Arial", 8);
		private System.Drawing.StringFormat axisXStringFormat = new StringFormat();
		private System.Drawing.StringFormat axisYStringFormat = new StringFormat();
		/// <summary>
		/// Length in pixels of each tick mark. It also sets how far y labels sit from the axis and
		/// part of the height reserved under the x-axis.
		/// </summary>
		private int axisTicklen = 5;
		private System.Windows.Forms.TabPage tbpSettings;
		private System.Windows.Forms.Panel panel6;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox cboWinningLosing;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox cboLongShort;
		/// <summary>
		/// Line pen chosen by the Winning/Losing filter. The brushes of penWinning and penLosing
		/// also colour the bars, triangles and per-trade markers regardless of that filter.
		/// </summary>
		private System.Drawing.Pen penAll = new Pen(Color.Blue);
		private System.Drawing.Pen penWinning = new Pen(Color.DarkGreen);
		private System.Drawing.Pen penLosing = new Pen(Color.Crimson);
		/// <summary>
		/// Filled by RunBackTest with the drawing objects of every child strategy. The trade grid
		/// receives it, and LoadChart copies its objects into the chart each time it loads.
		/// </summary>
		private VeltaLia.Gui.Chart.ChartObjectCollection chartObjectCollection = new ChartObjectCollection();
		/// <summary>
		/// Clones of the indicators of the first child strategy only. LoadChart clones them once
		/// more for each chart it fills.
		/// </summary>
		private VeltaLia.Indicator.IndicatorCollection indicatorCollection = new IndicatorCollection();
		/// <summary>
		/// Holds an empty list; no shown code reads or fills it.
		/// </summary>
		private System.Collections.IList instruments = new System.Collections.ArrayList();
		private bool horizontalGridLines = true;
		private bool verticalGridLines = true;
		private System.Drawing.Pen horizontalGridLinesPen = new Pen(SystemColors.ControlLight);
		private System.Drawing.Pen verticalGridLinesPen = new Pen(SystemColors.ControlLight);
		private System.Windows.Forms.ComboBox cboDistribCompareVal;
		private System.Windows.Forms.Label lblTimeBase;
		private System.Windows.Forms.ComboBox cboDistribXScale;
		private System.Windows.Forms.Label lblXScale;
		private TradesGridDisplay tradesGridDisplay;
		private SummariesGridDisplay summariesGridDisplay;
		private SettingsGridDisplay settingsGridDisplay;
		private PeriodsGridDisplay periodsGridDisplay;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Set at the end of a completed RunBackTest so that later tabs reuse its results. Only the
		/// ChildStrategies setter resets it; MasterStrategy and Performance leave it as is.
		/// </summary>
		private bool backTestedStrategy = false;
		private int marginBottom = 30;
		private int marginLeft = 40;
		private int marginRight = 20;
		private int marginTop = 10;
		/// <summary>
		/// Page visibility flags backing the …Tab properties, which add or remove the page when the
		/// value changes.
		/// </summary>
		private bool periodsTab = true;
		private bool manageStrategies = true;
		/// <summary>
		/// Per-tab loaded flags. Display rebuilds a tab's content only while its flag is false. The
		/// data setters clear the flags of the tabs their data feeds.
		/// </summary>
		private bool loadedChart = false;
		private bool loadedExecutions = false;
		private bool loadedJournal = false;
		private bool loadedOrders = false;
		private bool loadedPeriods = false;
		private bool loadedSettings = false;
		private bool loadedSummary = false;
		private bool loadedTrades = false;
		/// <summary>
		/// Colour series taken from the last child strategy that RunBackTest processes. They go to
		/// the trade grid as an array and to the chart's saColorSeries.
		/// </summary>
		internal VeltaLia.Data.ColorSeries backColorAllSeries = null;
		internal VeltaLia.Data.ColorSeries backColorSeries = null;
		internal VeltaLia.Data.ColorSeries barColorSeries = null;
		internal VeltaLia.Data.ColorSeries candleOutlineColorSeries = null;		
		
		/// <summary>base unit to create graphs (margin for ViewerControl).</summary>
		private int marginCanvasBottom = 0;
		/// <summary>base unit to create graphs (margin for ViewerControl).</summary>
		private int marginCanvasLeft = 0;
		/// <summary>base unit to create graphs (margin for ViewerControl).</summary>
		private int marginCanvasRight = 0;
		/// <summary>base unit to create graphs (margin for ViewerControl).</summary>
		private int marginCanvasTop = 0;
		/// <summary>
		/// Only records the last value given to SettingsTab. The Settings page itself is created by
		/// InitializeComponent regardless, and the same holds for chartTab.
		/// </summary>
		private bool settingsTab;
		/// <summary>stores the latest adjusted tick size for this instrument.</summary>
		private double tickSize = 0.01;
		private bool tradesTab = true;
		private bool graphsTab = true;
		private bool chartTab;
		/// <summary>
		/// Copy of the filtered trades made by GetSelectedTradeCollection. Filter, graph and
		/// performance changes reset it to null so the next paint copies again. After a paint,
		/// tradeColl refers to this same collection.
		/// </summary>
		private VeltaLia.Strategy.TradeCollection selectedTrades = null;
		/// <summary>
		/// Document used by GraphPrint. Its PrintPage handler draws the graph with a title and
		/// footer.
		/// </summary>
		private System.Drawing.Printing.PrintDocument printGraphDocument = new PrintDocument();
		/// <summary>
		/// Guards LoadChart against being entered again while a load is in progress.
		/// </summary>
		private bool loadingChart = false;
		private bool executionsTab = true;
		private bool ordersTab = true;
		private bool journalTab = true;
		#endregion

		/// <summary>
		/// Start of the range used for chart bars and report titles. Setting it clears no loaded
		/// flag, so tabs already filled keep their content.
		/// </summary>
		[Browsable(false)]
		public DateTime StartDate
		{
			get { return startDate; }
			set { startDate = value; }
		}

		[Browsable(false)]
		public DateTime EndDate
		{
			get { return endDate; }
			set { endDate = value; }
		}
		
		/// <summary>
		/// Returns the latest adjusted tick size for this instrument.
		/// </summary>
		[Browsable(false)]
		public double TickSize
		{
			get { return tickSize; }
		}
		
		/// <summary>
		/// A change of unit clears only the periods, summary and trades flags, because the graph
		/// page reads the unit on every paint through GetYAxisUnitToDisplay. Assigning the same
		/// value does nothing.
		/// </summary>
		public PerformanceUnit PerformanceUnit
		{
			get { return unit; }
			set 
			{ 
				if (unit != value)
				{
					unit = value;
					loadedPeriods = false;
					loadedSummary = false;
					loadedTrades = false;
				}
			}
		}

		/// <summary>
		/// Each colour setter disposes the old pen before creating the new one, then repaints the
		/// graph panel at once with Refresh.
		/// </summary>
		[Category("Graphs"), Description("Color to paint all trades."), VeltaLia.Gui.Design.DisplayName("Color all trades")]
		public Color ColorAllTrades
		{
			get { return penAll.Color; }
			
			set
			{
				penAll.Dispose();
				penAll = new Pen(value);
				pnlGraph.Refresh();
			}
		}
	
		[Category("Graphs"), Description("Color to paint losing trades."), VeltaLia.Gui.Design.DisplayName("Color losing trades")]
		public Color ColorLosingTrades
		{
			get { return penLosing.Color; }
			
			set
			{
				penLosing.Dispose();
				penLosing = new Pen(value);
				pnlGraph.Refresh();
			}
		}
	
		[Category("Graphs"), Description("Color to paint winning trades."), VeltaLia.Gui.Design.DisplayName("Color winning trades")]
		public Color ColorWinningTrades
		{
			get { return penWinning.Color; }
			
			set
			{
				penWinning.Dispose();
				penWinning = new Pen(value);
				pnlGraph.Refresh();
			}
		}
		
		/// <summary>
		/// Toggling grid lines repaints the graph panel immediately.
		/// </summary>
		[Category("Graphs"), Description("Plot horizontal grid lines."), VeltaLia.Gui.Design.DisplayName("Horizontal grid")]
		public bool HorizontalGridLines
		{ 
			get { return horizontalGridLines; }
			
			set
			{ 
				horizontalGridLines = value;
				pnlGraph.Refresh();
			} 
		}
	
		[Category("Graphs"), Description("Plot vertical grid lines."), VeltaLia.Gui.Design.DisplayName("Vertical grid")]
		public bool VerticalGridLines
		{ 
			get { return verticalGridLines; }
			
			set
			{ 
				verticalGridLines = value;
				pnlGraph.Refresh();
			} 
		}

		/// <summary>
		/// Stores the given Pen object itself; PenEditor and PenConverter let a property grid edit
		/// it. The panel is repainted at once.
		/// </summary>
		[Category("Graphs"), Description("Pen for plotting horizontal grid lines."), VeltaLia.Gui.Design.DisplayName("Pen horizontal grid"), Editor(typeof(PenEditor), typeof(UITypeEditor)), TypeConverter(typeof(PenConverter))]
		public Pen HorizontalGridLinesPen
		{
			get { return horizontalGridLinesPen; }
			
			set
			{
				horizontalGridLinesPen = value;
				pnlGraph.Refresh();
			}
		}

		[Category("Graphs"), Description("Pen for vertical grid lines."), VeltaLia.Gui.Design.DisplayName("Pen vertical grid"), Editor(typeof(PenEditor), typeof(UITypeEditor)), TypeConverter(typeof(PenConverter))]
		public Pen VerticalGridLinesPen
		{
			get { return verticalGridLinesPen; }
			
			set
			{
				verticalGridLinesPen = value;
				pnlGraph.Refresh();
			}
		}

		/// <summary>
		/// Changes only the line colour. Axis text is drawn with axisBrush, which keeps its own
		/// colour.
		/// </summary>
		[Category("Graphs"), Description("Color to paint the axis and the labels."), VeltaLia.Gui.Design.DisplayName("Axis color")]
		public Color AxisColor
		{
			get { return axisPen.Color; }
			
			set
			{
				axisPen.Dispose();
				axisPen = new Pen(value);
				pnlGraph.Refresh();
			}
		}
		
		public PerformanceViewerControl() : base()
		{
			// The designer builds all child controls first; everything after this line configures
			// them.
			InitializeComponent();
			chartControl.IsRealtime = false;
			chartControl.LabelFormatDay = VeltaLia.Cbi.Globals.CurrentCulture.DateTimeFormat.ShortDatePattern;
			// When the host executable path matches the design-time host, setup stops here. In
			// that case the combo boxes, context menu, print document and tooltip are left
			// unconfigured.
			if (System.Windows.Forms.Application.ExecutablePath.ToLower().IndexOf("devenv.exe") > -1) return;
			// Hides the trade grid's "Chart..." context menu item unless charting is among the
			// licensed features.
			if (Array.IndexOf(License.LicensedFeatures, LicensedFeature.Charting) < 0)
				tradesGridDisplay.ContextMenuStrip.Items["Chart..."].Visible = false;
			// X-axis labels are centred on their tick; y-axis labels are right-aligned (Far) so
			// they end at the tick.
			axisXStringFormat.Alignment = StringAlignment.Center;
			axisYStringFormat.Alignment = StringAlignment.Far;
			// Right-clicking the graph offers printing and saving as an image, both of which reuse
			// PaintNow.
			pnlGraph.ContextMenu = new ContextMenu();
			pnlGraph.ContextMenu.MenuItems.Add(new MenuItem("&Print...", new EventHandler(GraphPrint)));
			pnlGraph.ContextMenu.MenuItems.Add(new MenuItem("&Save As Image...", new EventHandler(GraphSaveAs)));
			// The execution and order grids show the supplied history, not live data.
			// grdExecutions gets a back reference to this control.
			grdExecutions.LiveExecutions = false;
			grdExecutions.performanceViewerControl = this;
			grdOrders.LiveOrders = false;
			// The graph prints landscape; PrintPage is handled by printGraphDocument_PrintPage.
			printGraphDocument.DefaultPageSettings.Landscape = true;
			printGraphDocument.PrintPage +=new PrintPageEventHandler(printGraphDocument_PrintPage);
			// set whole: Mono's Margins getter throws where no printer is installed
			printGraphDocument.DefaultPageSettings.Margins = new Margins(40, 40, 25, 25);

			// These texts must match the strings tested in GetSelectedGraphType exactly, or
			// painting throws. Because cboGraph is sorted, code selects and reads graphs by text
			// only. Setting SelectedItem raises OnGraphSelectedIndexChanged.
			cboGraph.Items.Add("Cumulative Profit");
			cboGraph.Items.Add("Draw Down");
			cboGraph.Items.Add("Distribution");
			cboGraph.Items.Add("Entry Efficiency");
			cboGraph.Items.Add("Exit Efficiency");
			cboGraph.Items.Add("Total Efficiency");
			cboGraph.Items.Add("Trades Profit/Loss");
			cboGraph.Items.Add("Daily Net Profit");
			cboGraph.Items.Add("Weekly Net Profit");
			cboGraph.Items.Add("Monthly Net Profit");
			cboGraph.Items.Add("MAE");
			cboGraph.Items.Add("MFE");
			cboGraph.SelectedItem = "Cumulative Profit";
			
			// Fills the filter combos with the enum values and selects All for both, so
			// GetSelectedTrades starts with the full AllTrades.
			foreach (LongShort item in Enum.GetValues(typeof(LongShort)))
				cboLongShort.Items.Add(item);
			
			cboLongShort.SelectedItem = LongShort.All;
			
			foreach (WinningLosing item in Enum.GetValues(typeof(WinningLosing)))
				cboWinningLosing.Items.Add(item);

			cboWinningLosing.SelectedItem = WinningLosing.All;	
			
			// Selecting "Exit Time" raises OnDistributionOptionsChange, which sets ExitExecution
			// on the initial systemPerformance's trades. Both distribution combos stay hidden
			// until the Distribution graph is chosen.
			cboDistribCompareVal.Items.Add("Entry Time");
			cboDistribCompareVal.Items.Add("Exit Time");
			cboDistribCompareVal.SelectedItem = "Exit Time";
			cboDistribCompareVal.Visible = false;
			
			cboDistribXScale.Items.Add("Day of week");
			cboDistribXScale.Items.Add("Hour");
			cboDistribXScale.Items.Add("Half-hour");
			cboDistribXScale.SelectedItem = "Hour";
			cboDistribXScale.Visible = false;
			
			// User painting with painting in WM_PAINT only and double buffering.
			this.SetStyle(ControlStyles.UserPaint, true);
			this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			this.SetStyle(ControlStyles.DoubleBuffer, true);
			
			tbcPerformance.Location = new Point(tbcPerformance.Location.X, 40);
			tbcPerformance.Size = new Size(tbcPerformance.Size.Width, tbcPerformance.Size.Height+200);
			
			// Puts the chart into a display-only setup: no chart trader, no execution loading, no
			// bar reloading and a restricted menu. LoadChart applies the same settings again on
			// each load.
			chartControl.ApplyChartDefaults();
			chartControl.ChartTraderEnabled = false;
			chartControl.ChartTraderSupported = false;
			chartControl.LoadExecutions = false;
			chartControl.BarsReloadEnabled = false;
			chartControl.RestrictedMenu = true;
			chartControl.ShowScrollBar = true;
			
			chartControl.noBarSeriesOnChart = true;
			
			// The tooltip appears 100 ms after hovering and stays up to 5 s. OnGraphMouseMove
			// turns Active on or off depending on the distance to the nearest point.
			toolTip = new ToolTip();
			toolTip.AutoPopDelay = 5000;
			toolTip.InitialDelay = 100;
			toolTip.ReshowDelay  = 50;
			toolTip.ShowAlways = true;
			toolTip.Active = true;
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Pens, brushes, the font and string formats are released on every call, whether or
			// not disposing is true.
			axisBrush.Dispose();
			axisInactivePen.Dispose();
			axisPen.Dispose();
			horizontalGridLinesPen.Dispose();
			penAll.Dispose();
			penLosing.Dispose();
			penWinning.Dispose();
			verticalGridLinesPen.Dispose();
			
			axisFont.Dispose();
			axisXStringFormat.Dispose();
			axisYStringFormat.Dispose();
			
			// Strategies are disposed only when this control owns them. Each Dispose is wrapped so
			// an exception is logged and the remaining strategies are still disposed.
			if (ManageStrategies)
			{
				if (masterStrategy != null)
				{
					try {
						masterStrategy.Dispose();
					}
					catch (Exception ex)
					{
						LogEventArgs.ProcessEventArgs(new LogEventArgs("Error on calling 'Dispose' method for strategy '" + masterStrategy.GetType().Name + "': " + ex.Message, LogLevel.Error, LogCategory.Strategy));
					}
				}
				
				foreach(StrategyBase strategy in childStrategies)
				{
					try {
						strategy.Dispose();
					}
					catch (Exception ex)
					{
						LogEventArgs.ProcessEventArgs(new LogEventArgs("Error on calling 'Dispose' method for strategy '" + strategy.GetType().Name + "': " + ex.Message, LogLevel.Error, LogCategory.Strategy));
					}
				}
			}
			// References are dropped in every case, including strategies owned elsewhere, so this
			// control no longer holds them.
			childStrategies.Clear();
			masterStrategy = null;

			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			VeltaLia.Data.ColorSeries colorSeries1 = new VeltaLia.Data.ColorSeries();
			VeltaLia.Data.ColorSeries colorSeries2 = new VeltaLia.Data.ColorSeries();
			this.tbcPerformance = new System.Windows.Forms.TabControl();
			this.tbpSummary = new System.Windows.Forms.TabPage();
			this.panel2 = new System.Windows.Forms.Panel();
			this.summariesGridDisplay = new VeltaLia.Gui.SummariesGridDisplay();
			this.tbpChart = new System.Windows.Forms.TabPage();
			this.panel5 = new System.Windows.Forms.Panel();
			this.chartControl = new VeltaLia.Gui.Chart.ChartControl();
			this.tbpGraphs = new System.Windows.Forms.TabPage();
			this.cboDistribXScale = new System.Windows.Forms.ComboBox();
			this.cboWinningLosing = new System.Windows.Forms.ComboBox();
			this.lblTimeBase = new System.Windows.Forms.Label();
			this.lblXScale = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.cboDistribCompareVal = new System.Windows.Forms.ComboBox();
			this.cboLongShort = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.pnlGraph = new System.Windows.Forms.Panel();
			this.cboGraph = new System.Windows.Forms.ComboBox();
			this.label6 = new System.Windows.Forms.Label();
			this.tbpExecutions = new System.Windows.Forms.TabPage();
			this.panel3 = new System.Windows.Forms.Panel();
			this.grdExecutions = new VeltaLia.Gui.ExecutionGridDisplay();
			this.tbpTrades = new System.Windows.Forms.TabPage();
			this.panel1 = new System.Windows.Forms.Panel();
			this.tradesGridDisplay = new VeltaLia.Gui.TradesGridDisplay();
			this.tbpPeriods = new System.Windows.Forms.TabPage();
			this.cboPeriods = new System.Windows.Forms.ComboBox();
			this.label5 = new System.Windows.Forms.Label();
			this.pnlPeriods = new System.Windows.Forms.Panel();
			this.periodsGridDisplay = new VeltaLia.Gui.PeriodsGridDisplay();
			this.tbpOrders = new System.Windows.Forms.TabPage();
			this.panel4 = new System.Windows.Forms.Panel();
			this.grdOrders = new VeltaLia.Gui.OrderGridDisplay();
			this.tbpJournal = new System.Windows.Forms.TabPage();
			this.grdJournal = new VeltaLia.Gui.JournalGridDisplay();
			this.tbpSettings = new System.Windows.Forms.TabPage();
			this.panel6 = new System.Windows.Forms.Panel();
			this.settingsGridDisplay = new VeltaLia.Gui.SettingsGridDisplay();
			this.tbcPerformance.SuspendLayout();
			this.tbpSummary.SuspendLayout();
			this.panel2.SuspendLayout();
			this.tbpChart.SuspendLayout();
			this.panel5.SuspendLayout();
			this.tbpGraphs.SuspendLayout();
			this.tbpExecutions.SuspendLayout();
			this.panel3.SuspendLayout();
			this.tbpTrades.SuspendLayout();
			this.panel1.SuspendLayout();
			this.tbpPeriods.SuspendLayout();
			this.pnlPeriods.SuspendLayout();
			this.tbpOrders.SuspendLayout();
			this.panel4.SuspendLayout();
			this.tbpJournal.SuspendLayout();
			this.tbpSettings.SuspendLayout();
			this.panel6.SuspendLayout();
			this.SuspendLayout();
			// 
			// tbcPerformance
			// 
			this.tbcPerformance.Controls.Add(this.tbpSummary);
			this.tbcPerformance.Controls.Add(this.tbpChart);
			this.tbcPerformance.Controls.Add(this.tbpGraphs);
			this.tbcPerformance.Controls.Add(this.tbpExecutions);
			this.tbcPerformance.Controls.Add(this.tbpTrades);
			this.tbcPerformance.Controls.Add(this.tbpPeriods);
			this.tbcPerformance.Controls.Add(this.tbpOrders);
			this.tbcPerformance.Controls.Add(this.tbpJournal);
			this.tbcPerformance.Controls.Add(this.tbpSettings);
			this.tbcPerformance.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tbcPerformance.Location = new System.Drawing.Point(0, 0);
			this.tbcPerformance.Name = "tbcPerformance";
			this.tbcPerformance.SelectedIndex = 0;
			this.tbcPerformance.Size = new System.Drawing.Size(976, 472);
			this.tbcPerformance.TabIndex = 6;
			this.tbcPerformance.SelectedIndexChanged += new System.EventHandler(this.OnTabSelected);
			// 
			// tbpSummary
			// 
			this.tbpSummary.Controls.Add(this.panel2);
			this.tbpSummary.Location = new System.Drawing.Point(4, 25);
			this.tbpSummary.Name = "tbpSummary";
			this.tbpSummary.Size = new System.Drawing.Size(968, 443);
			this.tbpSummary.TabIndex = 0;
			this.tbpSummary.Text = "Summary";
			// 
			// panel2
			// 
			this.panel2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.panel2.Controls.Add(this.summariesGridDisplay);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel2.Location = new System.Drawing.Point(0, 0);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(968, 443);
			this.panel2.TabIndex = 2;
			// 
			// summariesGridDisplay
			// 
			this.summariesGridDisplay.Dock = System.Windows.Forms.DockStyle.Fill;
			this.summariesGridDisplay.Location = new System.Drawing.Point(0, 0);
			this.summariesGridDisplay.Name = "summariesGridDisplay";
			this.summariesGridDisplay.Size = new System.Drawing.Size(964, 439);
			this.summariesGridDisplay.TabIndex = 1;
			// 
			// tbpChart
			// 
			this.tbpChart.Controls.Add(this.panel5);
			this.tbpChart.Location = new System.Drawing.Point(4, 25);
			this.tbpChart.Name = "tbpChart";
			this.tbpChart.Size = new System.Drawing.Size(968, 443);
			this.tbpChart.TabIndex = 7;
			this.tbpChart.Text = "Chart";
			// 
			// panel5
			// 
			this.panel5.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.panel5.Controls.Add(this.chartControl);
			this.panel5.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel5.Location = new System.Drawing.Point(0, 0);
			this.panel5.Name = "panel5";
			this.panel5.Size = new System.Drawing.Size(968, 443);
			this.panel5.TabIndex = 0;
			// 
			// chartControl
			// 
			this.chartControl.ActionColor = System.Drawing.Color.AntiqueWhite;
			this.chartControl.AdvancedOptions = false;
			this.chartControl.AlwaysOnTop = false;
			this.chartControl.AtmStrategySelectionMode = VeltaLia.Gui.SuperDom.AtmStrategySelectionMode.SelectActiveAtmStrategyOnOrderSubmission;
			this.chartControl.AxisColor = System.Drawing.Color.Black;
			this.chartControl.BackColor = System.Drawing.Color.White;
			colorSeries1.Bars = null;
			this.chartControl.BarColorSeries = colorSeries1;
			this.chartControl.BarMarginLeft = 4;
			this.chartControl.BarMarginRight = 4;
			this.chartControl.BarSpace = 10;
			this.chartControl.BarSpaceIntern = 10;
			this.chartControl.BarsReloadEnabled = true;
			this.chartControl.BuyColor = System.Drawing.Color.Honeydew;
			colorSeries2.Bars = null;
			this.chartControl.CandleOutlineColorSeries = colorSeries2;
			this.chartControl.ChartCursor = VeltaLia.Gui.Chart.ChartCursor.Pointer;
			this.chartControl.ChartTraderEnabled = false;
			this.chartControl.ChartTraderSupported = true;
			this.chartControl.ChartTraderVisible = true;
			this.chartControl.ConfirmDirectEntry = false;
			this.chartControl.CrossHairBuyColor = System.Drawing.Color.Lime;
			this.chartControl.CrossHairLabelColor = System.Drawing.Color.LightGray;
			this.chartControl.CrossHairSellColor = System.Drawing.Color.Red;
			this.chartControl.DirectChartEntry = false;
			this.chartControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.chartControl.HighlightColor = System.Drawing.Color.PaleGoldenrod;
			this.chartControl.HorizontalGridLines = true;
			this.chartControl.LabelFormatDay = "MM/dd/yyyy";
			this.chartControl.LabelFormatMinute = "HH:mm";
			this.chartControl.LabelFormatMonth = "MM";
			this.chartControl.LabelFormatSecond = "HH:mm:ss";
			this.chartControl.LabelFormatTick = "HH:mm";
			this.chartControl.LabelFormatYear = "yyyy";
			this.chartControl.LastBarPainted = -1;
			this.chartControl.LoadExecutions = true;
			this.chartControl.Location = new System.Drawing.Point(0, 0);
			this.chartControl.MarginBottom = 3;
			this.chartControl.MarginLeft = 1;
			this.chartControl.MarginTop = 5;
			this.chartControl.Name = "chartControl";
			this.chartControl.OpenedRealtime = true;
			this.chartControl.OrderEntryMode = 0;
			this.chartControl.OrderPercent = 25;
			this.chartControl.ParameterType = VeltaLia.Strategy.CalculationMode.Ticks;
			this.chartControl.PerformanceUnit = VeltaLia.Strategy.PerformanceUnit.Points;
			this.chartControl.PriceMarkerInactive = System.Drawing.SystemColors.ControlDark;
			this.chartControl.ScaleQuantity = 0;
			this.chartControl.SellColor = System.Drawing.Color.LavenderBlush;
			this.chartControl.ShowRealizedProfitLoss = false;
			this.chartControl.ShowScrollBar = false;
			this.chartControl.SimulatedOrderVolumeTrigger = 0;
			this.chartControl.SimulationBackColor = System.Drawing.Color.SlateGray;
			this.chartControl.Size = new System.Drawing.Size(964, 439);
			this.chartControl.SnapModePrice = false;
			this.chartControl.SnapToOhlc = false;
			this.chartControl.StayInDrawMode = false;
			this.chartControl.StopLimitOffset = "Off";
			this.chartControl.StopMarketDefault = false;
			this.chartControl.TabIndex = 0;
			this.chartControl.ToolBarEnabled = true;
			this.chartControl.UseStopMarket = true;
			this.chartControl.VerticalGridLines = true;
			// 
			// tbpGraphs
			// 
			this.tbpGraphs.Controls.Add(this.cboDistribXScale);
			this.tbpGraphs.Controls.Add(this.cboWinningLosing);
			this.tbpGraphs.Controls.Add(this.lblTimeBase);
			this.tbpGraphs.Controls.Add(this.lblXScale);
			this.tbpGraphs.Controls.Add(this.label2);
			this.tbpGraphs.Controls.Add(this.cboDistribCompareVal);
			this.tbpGraphs.Controls.Add(this.cboLongShort);
			this.tbpGraphs.Controls.Add(this.label1);
			this.tbpGraphs.Controls.Add(this.pnlGraph);
			this.tbpGraphs.Controls.Add(this.cboGraph);
			this.tbpGraphs.Controls.Add(this.label6);
			this.tbpGraphs.Location = new System.Drawing.Point(4, 25);
			this.tbpGraphs.Name = "tbpGraphs";
			this.tbpGraphs.Size = new System.Drawing.Size(968, 443);
			this.tbpGraphs.TabIndex = 2;
			this.tbpGraphs.Text = "Graphs";
			// 
			// cboDistribXScale
			// 
			this.cboDistribXScale.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboDistribXScale.FormattingEnabled = true;
			this.cboDistribXScale.Location = new System.Drawing.Point(867, 10);
			this.cboDistribXScale.Name = "cboDistribXScale";
			this.cboDistribXScale.Size = new System.Drawing.Size(98, 24);
			this.cboDistribXScale.TabIndex = 89;
			this.cboDistribXScale.SelectedIndexChanged += new System.EventHandler(this.OnDistributionOptionsChange);
			// 
			// cboWinningLosing
			// 
			this.cboWinningLosing.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboWinningLosing.FormattingEnabled = true;
			this.cboWinningLosing.Location = new System.Drawing.Point(505, 10);
			this.cboWinningLosing.Name = "cboWinningLosing";
			this.cboWinningLosing.Size = new System.Drawing.Size(83, 24);
			this.cboWinningLosing.TabIndex = 85;
			this.cboWinningLosing.SelectedIndexChanged += new System.EventHandler(this.OnWinningLosingChanged);
			// 
			// lblTimeBase
			// 
			this.lblTimeBase.AutoSize = true;
			this.lblTimeBase.Location = new System.Drawing.Point(596, 14);
			this.lblTimeBase.Name = "lblTimeBase";
			this.lblTimeBase.Size = new System.Drawing.Size(78, 17);
			this.lblTimeBase.TabIndex = 86;
			this.lblTimeBase.Text = "Time base:";
			// 
			// lblXScale
			// 
			this.lblXScale.AutoSize = true;
			this.lblXScale.Location = new System.Drawing.Point(771, 14);
			this.lblXScale.Name = "lblXScale";
			this.lblXScale.Size = new System.Drawing.Size(90, 17);
			this.lblXScale.TabIndex = 88;
			this.lblXScale.Text = "X-Axis Scale:";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(390, 14);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(109, 17);
			this.label2.TabIndex = 84;
			this.label2.Text = "Winning/Losing:";
			// 
			// cboDistribCompareVal
			// 
			this.cboDistribCompareVal.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboDistribCompareVal.FormattingEnabled = true;
			this.cboDistribCompareVal.Location = new System.Drawing.Point(680, 10);
			this.cboDistribCompareVal.Name = "cboDistribCompareVal";
			this.cboDistribCompareVal.Size = new System.Drawing.Size(83, 24);
			this.cboDistribCompareVal.TabIndex = 87;
			this.cboDistribCompareVal.SelectedIndexChanged += new System.EventHandler(this.OnDistributionOptionsChange);
			// 
			// cboLongShort
			// 
			this.cboLongShort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboLongShort.FormattingEnabled = true;
			this.cboLongShort.Location = new System.Drawing.Point(301, 10);
			this.cboLongShort.Name = "cboLongShort";
			this.cboLongShort.Size = new System.Drawing.Size(83, 24);
			this.cboLongShort.TabIndex = 83;
			this.cboLongShort.SelectedIndexChanged += new System.EventHandler(this.OnLongShortChanged);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(213, 14);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(82, 17);
			this.label1.TabIndex = 82;
			this.label1.Text = "Long/Short:";
			// 
			// pnlGraph
			// 
			this.pnlGraph.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.pnlGraph.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.pnlGraph.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.pnlGraph.Location = new System.Drawing.Point(0, 40);
			this.pnlGraph.Name = "pnlGraph";
			this.pnlGraph.Size = new System.Drawing.Size(968, 400);
			this.pnlGraph.TabIndex = 81;
			this.pnlGraph.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlGraph_Paint);
			this.pnlGraph.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnGraphMouseMove);
			// 
			// cboGraph
			// 
			this.cboGraph.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboGraph.DropDownWidth = 150;
			this.cboGraph.ItemHeight = 16;
			this.cboGraph.Location = new System.Drawing.Point(64, 10);
			this.cboGraph.MaxDropDownItems = 16;
			this.cboGraph.Name = "cboGraph";
			this.cboGraph.Size = new System.Drawing.Size(141, 24);
			this.cboGraph.Sorted = true;
			this.cboGraph.TabIndex = 80;
			this.cboGraph.SelectedIndexChanged += new System.EventHandler(this.OnGraphSelectedIndexChanged);
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(3, 14);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(55, 20);
			this.label6.TabIndex = 10;
			this.label6.Text = "Graph:";
			// 
			// tbpExecutions
			// 
			this.tbpExecutions.Controls.Add(this.panel3);
			this.tbpExecutions.Location = new System.Drawing.Point(4, 25);
			this.tbpExecutions.Name = "tbpExecutions";
			this.tbpExecutions.Size = new System.Drawing.Size(968, 443);
			this.tbpExecutions.TabIndex = 4;
			this.tbpExecutions.Text = "Executions";
			// 
			// panel3
			// 
			this.panel3.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.panel3.Controls.Add(this.grdExecutions);
			this.panel3.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel3.Location = new System.Drawing.Point(0, 0);
			this.panel3.Name = "panel3";
			this.panel3.Size = new System.Drawing.Size(968, 446);
			this.panel3.TabIndex = 1;
			// 
			// grdExecutions
			// 
			this.grdExecutions.Dock = System.Windows.Forms.DockStyle.Fill;
			this.grdExecutions.LiveExecutions = true;
			this.grdExecutions.Location = new System.Drawing.Point(0, 0);
			this.grdExecutions.ManageExecutions = true;
			this.grdExecutions.Name = "grdExecutions";
			this.grdExecutions.RowFilter = "";
			this.grdExecutions.Size = new System.Drawing.Size(964, 442);
			this.grdExecutions.TabIndex = 0;
			// 
			// tbpTrades
			// 
			this.tbpTrades.Controls.Add(this.panel1);
			this.tbpTrades.Location = new System.Drawing.Point(4, 25);
			this.tbpTrades.Name = "tbpTrades";
			this.tbpTrades.Size = new System.Drawing.Size(968, 443);
			this.tbpTrades.TabIndex = 1;
			this.tbpTrades.Text = "Trades";
			// 
			// panel1
			// 
			this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.panel1.Controls.Add(this.tradesGridDisplay);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(968, 443);
			this.panel1.TabIndex = 0;
			// 
			// tradesGridDisplay
			// 
			this.tradesGridDisplay.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tradesGridDisplay.Location = new System.Drawing.Point(0, 0);
			this.tradesGridDisplay.Name = "tradesGridDisplay";
			this.tradesGridDisplay.PerformanceUnit = VeltaLia.Strategy.PerformanceUnit.Points;
			this.tradesGridDisplay.Size = new System.Drawing.Size(964, 439);
			this.tradesGridDisplay.TabIndex = 1;
			// 
			// tbpPeriods
			// 
			this.tbpPeriods.Controls.Add(this.cboPeriods);
			this.tbpPeriods.Controls.Add(this.label5);
			this.tbpPeriods.Controls.Add(this.pnlPeriods);
			this.tbpPeriods.Location = new System.Drawing.Point(4, 25);
			this.tbpPeriods.Name = "tbpPeriods";
			this.tbpPeriods.Size = new System.Drawing.Size(968, 443);
			this.tbpPeriods.TabIndex = 3;
			this.tbpPeriods.Text = "Periods";
			// 
			// cboPeriods
			// 
			this.cboPeriods.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboPeriods.DropDownWidth = 150;
			this.cboPeriods.Items.AddRange(new object[] {
            "Annual",
            "Daily",
            "Day of week",
            "Half-hour of day",
            "Hour of day",
            "Monthly",
            "Weekly"});
			this.cboPeriods.Location = new System.Drawing.Point(200, 8);
			this.cboPeriods.Name = "cboPeriods";
			this.cboPeriods.Size = new System.Drawing.Size(117, 24);
			this.cboPeriods.Sorted = true;
			this.cboPeriods.TabIndex = 1;
			this.cboPeriods.SelectedIndexChanged += new System.EventHandler(this.OnPeriodsSelectedIndexChanged);
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(128, 8);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(48, 24);
			this.label5.TabIndex = 10;
			this.label5.Text = "Period:";
			this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// pnlPeriods
			// 
			this.pnlPeriods.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.pnlPeriods.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.pnlPeriods.Controls.Add(this.periodsGridDisplay);
			this.pnlPeriods.Location = new System.Drawing.Point(0, 43);
			this.pnlPeriods.Name = "pnlPeriods";
			this.pnlPeriods.Size = new System.Drawing.Size(968, 400);
			this.pnlPeriods.TabIndex = 0;
			// 
			// periodsGridDisplay
			// 
			this.periodsGridDisplay.Dock = System.Windows.Forms.DockStyle.Fill;
			this.periodsGridDisplay.Location = new System.Drawing.Point(0, 0);
			this.periodsGridDisplay.Name = "periodsGridDisplay";
			this.periodsGridDisplay.Size = new System.Drawing.Size(964, 396);
			this.periodsGridDisplay.TabIndex = 3;
			// 
			// tbpOrders
			// 
			this.tbpOrders.Controls.Add(this.panel4);
			this.tbpOrders.Location = new System.Drawing.Point(4, 25);
			this.tbpOrders.Name = "tbpOrders";
			this.tbpOrders.Size = new System.Drawing.Size(968, 443);
			this.tbpOrders.TabIndex = 5;
			this.tbpOrders.Text = "Orders";
			// 
			// panel4
			// 
			this.panel4.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.panel4.Controls.Add(this.grdOrders);
			this.panel4.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel4.Location = new System.Drawing.Point(0, 0);
			this.panel4.Name = "panel4";
			this.panel4.Size = new System.Drawing.Size(968, 446);
			this.panel4.TabIndex = 1;
			// 
			// grdOrders
			// 
			this.grdOrders.CancelOrdersInternally = true;
			this.grdOrders.Dock = System.Windows.Forms.DockStyle.Fill;
			this.grdOrders.FilterAccount = "";
			this.grdOrders.LiveOrders = true;
			this.grdOrders.Location = new System.Drawing.Point(0, 0);
			this.grdOrders.Name = "grdOrders";
			this.grdOrders.RowFilter = "";
			this.grdOrders.Size = new System.Drawing.Size(964, 442);
			this.grdOrders.TabIndex = 0;
			// 
			// tbpJournal
			// 
			this.tbpJournal.Controls.Add(this.grdJournal);
			this.tbpJournal.Location = new System.Drawing.Point(4, 25);
			this.tbpJournal.Name = "tbpJournal";
			this.tbpJournal.Size = new System.Drawing.Size(968, 443);
			this.tbpJournal.TabIndex = 6;
			this.tbpJournal.Text = "Journal";
			// 
			// grdJournal
			// 
			this.grdJournal.Dock = System.Windows.Forms.DockStyle.Fill;
			this.grdJournal.Location = new System.Drawing.Point(0, 0);
			this.grdJournal.Name = "grdJournal";
			this.grdJournal.Size = new System.Drawing.Size(968, 443);
			this.grdJournal.TabIndex = 0;
			// 
			// tbpSettings
			// 
			this.tbpSettings.Controls.Add(this.panel6);
			this.tbpSettings.Location = new System.Drawing.Point(4, 25);
			this.tbpSettings.Name = "tbpSettings";
			this.tbpSettings.Size = new System.Drawing.Size(968, 443);
			this.tbpSettings.TabIndex = 8;
			this.tbpSettings.Text = "Settings";
			// 
			// panel6
			// 
			this.panel6.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.panel6.Controls.Add(this.settingsGridDisplay);
			this.panel6.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel6.Location = new System.Drawing.Point(0, 0);
			this.panel6.Name = "panel6";
			this.panel6.Size = new System.Drawing.Size(968, 443);
			this.panel6.TabIndex = 0;
			// 
			// settingsGridDisplay
			// 
			this.settingsGridDisplay.Dock = System.Windows.Forms.DockStyle.Fill;
			this.settingsGridDisplay.Location = new System.Drawing.Point(0, 0);
			this.settingsGridDisplay.Name = "settingsGridDisplay";
			this.settingsGridDisplay.Size = new System.Drawing.Size(964, 439);
			this.settingsGridDisplay.TabIndex = 2;
			// 
			// PerformanceViewerControl
			// 
			this.Controls.Add(this.tbcPerformance);
			this.Name = "PerformanceViewerControl";
			this.Size = new System.Drawing.Size(976, 472);
			this.Load += new System.EventHandler(this.PerformanceViewerControl_Load);
			this.tbcPerformance.ResumeLayout(false);
			this.tbpSummary.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.tbpChart.ResumeLayout(false);
			this.panel5.ResumeLayout(false);
			this.tbpGraphs.ResumeLayout(false);
			this.tbpGraphs.PerformLayout();
			this.tbpExecutions.ResumeLayout(false);
			this.panel3.ResumeLayout(false);
			this.tbpTrades.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.tbpPeriods.ResumeLayout(false);
			this.pnlPeriods.ResumeLayout(false);
			this.tbpOrders.ResumeLayout(false);
			this.panel4.ResumeLayout(false);
			this.tbpJournal.ResumeLayout(false);
			this.tbpSettings.ResumeLayout(false);
			this.panel6.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// property to get the chartobjectcollection.
		/// </summary>
		internal ChartObjectCollection CharObjectCollection
		{
			get { return chartObjectCollection; }
		}

		/// <summary>
		/// Showing the chart puts its page at index 1, after the first page. Hiding it selects page
		/// 0 so the tab control never keeps a removed page selected.
		/// </summary>
		internal bool ChartTab
		{
			get { return chartTab; }
			set 
			{ 
				chartTab = value;
				if (chartTab && ! tbcPerformance.TabPages.Contains(tbpChart))
					tbcPerformance.TabPages.Insert(1, tbpChart);
				else if (! chartTab && tbcPerformance.TabPages.Contains(tbpChart))
				{
					tbcPerformance.TabPages.Remove(tbpChart);
					tbcPerformance.SelectedTab = tbcPerformance.TabPages[0];
				}
			}
		}
		
		/// <summary>
		/// Before the new collection is stored as given, the old child strategies are disposed if
		/// this control owns them. Resetting backTestedStrategy makes the next data tab run
		/// RunBackTest again. Summary, settings and journal flags are left alone.
		/// </summary>
		internal VeltaLia.Cbi.StrategyCollection ChildStrategies
		{
			get { return childStrategies; }
			set 
			{
				if (ManageStrategies)
				{
					foreach(StrategyBase strategy in childStrategies)
					{
						try {
							strategy.Dispose();
						}
						catch (Exception ex)
						{
							LogEventArgs.ProcessEventArgs(new LogEventArgs("Error on calling 'Dispose' method for strategy '" + strategy.GetType().Name + "': " + ex.Message, LogLevel.Error, LogCategory.Strategy));
						}
					}
				}
				childStrategies = value; 
				
				backTestedStrategy = false;
				loadedChart = false;
				loadedExecutions = false;
				loadedOrders = false;
				loadedPeriods = false;
				loadedTrades = false;
			}
		}
		
		/// <summary>
		/// Empties the grids and the executions collection but leaves every loaded flag set.
		/// Display therefore refills a tab only after a setter clears its flag.
		/// </summary>
		internal void Clear()
		{
			executions.Clear();
			grdExecutions.Clear();
			grdJournal.Clear();
			grdOrders.Clear();
			periodsGridDisplay.Clear();
			settingsGridDisplay.Clear();
			summariesGridDisplay.Clear();
			tradesGridDisplay.Clear();
		}
		
		/// <summary>
		/// One branch per tab. Each branch returns after handling the selected page, and most do
		/// their work only while that page's loaded flag is false.
		/// </summary>
		internal void Display()
		{
			if (tbcPerformance.SelectedTab == tbpSummary)
			{
				if (! loadedSummary)
				{
					// Shows systemPerformance as it stands. This branch does not call RunBackTest,
					// so the summary reflects the last Performance or back test result.
					summariesGridDisplay.SummaryUpdate(systemPerformance, PerformanceUnit, StartDate, EndDate);
					loadedSummary = true;
				}
				return;
			}
			
			if (tbcPerformance.SelectedTab == tbpTrades)
			{
				if (! loadedTrades)
				{
					// The back test runs first, because it replaces systemPerformance. The trades
					// are then copied into a new collection that keeps the IncludeCommission
					// setting of AllTrades.
					RunBackTest();
					VeltaLia.Strategy.TradeCollection tradeCollection = new TradeCollection(systemPerformance.AllTrades.IncludeCommission, true);
					foreach(VeltaLia.Strategy.Trade trade in systemPerformance.AllTrades)
						tradeCollection.Add(trade);
					// Colour series handed to the trade grid in this fixed order: all-back, back,
					// bar, candle outline.
					VeltaLia.Data.ColorSeries[] colorSeries = new ColorSeries[4];
					colorSeries[0] = backColorAllSeries;
					colorSeries[1] = backColorSeries;
					colorSeries[2] = barColorSeries;
					colorSeries[3] = candleOutlineColorSeries;
					tradesGridDisplay.Clear();
					tradesGridDisplay.SetChartValues(childStrategies, masterStrategy, startDate, endDate, systemPerformance, indicatorCollection, chartObjectCollection, colorSeries);
					tradesGridDisplay.PerformanceUnit = unit;
					// The wait cursor is shown while the grid loads and the previous cursor is
					// restored afterwards. The same pattern is used for orders and executions.
					System.Windows.Forms.Cursor cursor = System.Windows.Forms.Cursor.Current;
					System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
					tradesGridDisplay.LoadTradeCollection(tradeCollection);
					loadedTrades = true;
					System.Windows.Forms.Cursor.Current = cursor;
				}
				return;
			}
			
			if (tbcPerformance.SelectedTab == tbpOrders)
			{
				if (! loadedOrders)
				{
					RunBackTest();
					System.Windows.Forms.Cursor cursor = System.Windows.Forms.Cursor.Current;
					System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
					grdOrders.Clear();
					// The grid's loading flag is raised only around LoadOrders, then ForceResize
					// adjusts the layout to the loaded rows.
					grdOrders.loading = true;
					grdOrders.LoadOrders(orders, true);
					grdOrders.loading = false;
					loadedOrders = true;
					System.Windows.Forms.Cursor.Current = cursor;
					grdOrders.ForceResize();
				}
				return;
			}
			
			if (tbcPerformance.SelectedTab == tbpExecutions)
			{
				if (! loadedExecutions)
				{
					RunBackTest();
					System.Windows.Forms.Cursor cursor = System.Windows.Forms.Cursor.Current;
					System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
					grdExecutions.Clear();
					// Loads the collection kept by Performance or refilled by RunBackTest.
					// PositionsEnabled is switched off only after the load.
					grdExecutions.LoadExecutions(executions, false);
					loadedExecutions = true;
					executions.PositionsEnabled = false;
					System.Windows.Forms.Cursor.Current = cursor;
				}
				return;
			}
			
			if (tbcPerformance.SelectedTab == tbpJournal)
			{
				if (! loadedJournal)
				{
					grdJournal.Clear();
					foreach (JournalEntry entry in journalEntries)
						grdJournal.AddEntry(entry);
					loadedJournal = true;
				}
				return;
			}
			
			if (tbcPerformance.SelectedTab == tbpPeriods)
			{
				if (! loadedPeriods)
				{
					RunBackTest();
					UpdatePeriods();
					loadedPeriods = true;
				}
				return;
			}
			
			if (tbcPerformance.SelectedTab == tbpGraphs)
			{
				// The graph page has no loaded flag. It repaints on every visit because PaintNow
				// reads the current filters and performance.
				RunBackTest();
				pnlGraph.Refresh();
				return;
			}
			
			if (tbcPerformance.SelectedTab == tbpChart)
			{
				// The chart loads only when child strategies exist. When this control owns the
				// strategies, all existing indicators are removed first so the fresh back test's
				// clones are not added on top.
				if (! loadedChart && childStrategies.Count > 0)
				{
					if (ManageStrategies)
					{
						while (chartControl.Indicators.Length > 0)
							chartControl.Remove(chartControl.Indicators[0]);
					}
					RunBackTest();
					// A disposed chart is skipped, but the flag is still set, so the chart is not
					// tried again until a setter clears it.
					if (! chartControl.disposed)
						LoadChart(chartControl, null);
					loadedChart = true;
				}
				return;
			}
			
			if (tbcPerformance.SelectedTab == tbpSettings)
			{
				if (! loadedSettings)
				{
					settingsGridDisplay.Clear();
					
					// The master strategy's property flags are set before
					// StrategyBaseConverter.GetProperties reads its properties. Optimize follows
					// any back test mode other than BackTest, and WalkForward follows WalkForward
					// only.
					if (masterStrategy != null)
					{
						masterStrategy.propertyBacktest = true;
						masterStrategy.propertyOnChart = false;
						masterStrategy.propertyOptimize = (masterStrategy.BackTestMode != BackTestMode.BackTest );
						masterStrategy.propertySelectAccount = false;
						masterStrategy.propertySelectedInstruments = 1;
						masterStrategy.propertyUp2CurrentDate = false;
						masterStrategy.propertyWalkForward = (masterStrategy.BackTestMode == BackTestMode.WalkForward); 
	
						// Category name maps to a SortedList of display name to
						// PropertyDescriptor, so headers and rows come out in alphabetical order.
						// Only the first CategoryAttribute of a property counts. Properties
						// without one are not shown. A repeated display name within a category
						// keeps the first property.
						SortedList categories = new SortedList();
						StrategyBaseConverter strategyBaseConverter = new StrategyBaseConverter();	
						foreach(PropertyDescriptor property in strategyBaseConverter.GetProperties(masterStrategy))
						{
							foreach(Attribute attribute in property.Attributes)
								if (attribute.GetType() == typeof(CategoryAttribute))
								{
									SortedList list = ((SortedList)categories[((CategoryAttribute)attribute).Category]);
									if (list == null)
									{
										list = new SortedList();
										categories.Add(((CategoryAttribute)attribute).Category, list);
									}
									if (! list.Contains(property.DisplayName))
										list.Add(property.DisplayName, property);
									break;
								}
						}
						
						// Each category header is followed by its settings, bound to the master
						// strategy.
						foreach(string categoryName in categories.Keys)
						{
							settingsGridDisplay.AddSettingHeader(categoryName);
							foreach(DictionaryEntry attributeEntry in ((SortedList)categories[categoryName]))
								settingsGridDisplay.AddSetting(attributeEntry, masterStrategy);
						}
					}
					loadedSettings = true;
				}
				return;
			}
		}

		/// <summary>
		/// The Executions page is inserted right after Graphs. If Graphs is not present, the setter
		/// returns without inserting, though the flag is already true. Callers must therefore set
		/// the tab flags in page order.
		/// </summary>
		internal bool ExecutionsTab
		{
			get { return executionsTab; }
			set 
			{ 
				executionsTab = value;
				if (executionsTab && ! tbcPerformance.TabPages.Contains(tbpExecutions))
				{
					int i = 0;
					for (; i < tbcPerformance.TabPages.Count; i++)
						if (tbcPerformance.TabPages[i] == tbpGraphs)
							break;
					if (i >= tbcPerformance.TabPages.Count)
						return;
					tbcPerformance.TabPages.Insert(i + 1, tbpExecutions);
				}
				else if (! executionsTab && tbcPerformance.TabPages.Contains(tbpExecutions))
				{
					tbcPerformance.TabPages.Remove(tbpExecutions);
					tbcPerformance.SelectedTab = tbcPerformance.TabPages[0];
				}
			}
		}
		
		/// <summary>
		/// Caps the tick size at 0.01 before asking for a format string. For example, 0.25 becomes
		/// 0.01 while 0.0001 is kept.
		/// </summary>
		private string GetFormatString(double tickSize)
		{
			return Globals.GetTickFormatString(Math.Min(tickSize, 0.01));
		}
		
		/// <summary>
		/// Printing goes through printGraphDocument, whose PrintPage handler draws the graph. Any
		/// exception thrown by Print is swallowed, so a failed print shows nothing.
		/// </summary>
		private void GraphPrint(object sender, System.EventArgs e)
		{
			PrintDialog dialog = new PrintDialog();
			dialog.AllowPrintToFile = true;
            dialog.Document = printGraphDocument;
			dialog.UseEXDialog		= true;
			if (dialog.ShowDialog() == DialogResult.OK)
			{
				try
				{					
					printGraphDocument.Print();
				}
				catch
				{
					// get rid of any exception that may occur on printing the file
				}
			}
		}
		
		private void GraphSaveAs(object sender, System.EventArgs e)
		{
			// Title made of the selected graph name and the short-date start and end of the range.
			// It also seeds the suggested file name.
			string text = "VeltaLia " + (string) cboGraph.SelectedItem + " Report, " + StartDate.Date.ToString(VeltaLia.Cbi.Globals.CurrentCulture.DateTimeFormat.ShortDatePattern) + " - " + EndDate.Date.ToString(VeltaLia.Cbi.Globals.CurrentCulture.DateTimeFormat.ShortDatePattern);

			Font titleFont = new Font("Arial", 12, System.Drawing.FontStyle.Bold);
			string footerText = "© " + System.DateTime.Now.Year + " " + VeltaLia.Cbi.Globals.CompanyName;
			
			// The bitmap is the panel's size plus two title-font heights at the top for the title
			// and two axis-font heights at the bottom for the footer.
			Bitmap bitmap = new Bitmap(pnlGraph.Width, pnlGraph.Height + (int) (axisFont.GetHeight() * 2) + (int) (titleFont.GetHeight() * 2));
			Graphics graphics = Graphics.FromImage(bitmap);
			// The graph is drawn below the title band, using the panel's height so its scale
			// matches the screen.
			PaintNow(graphics, new Rectangle(0, 2 * (int) titleFont.GetHeight(), bitmap.Width, pnlGraph.Height));
			
			graphics.DrawString(text, titleFont, axisBrush, (bitmap.Width - graphics.MeasureString(text, titleFont).Width) / 2, (int) (titleFont.GetHeight() / 2));
			graphics.DrawString(footerText, axisFont, axisBrush, 0, bitmap.Height - (int) axisFont.GetHeight() - 2);
			// Frames the whole image with axisPen after the title and footer are drawn.
			graphics.DrawRectangle(axisPen, 0, 0, bitmap.Width - 1, bitmap.Height - 1);
			titleFont.Dispose();
			
			SaveFileDialog dialog = new SaveFileDialog();
			dialog.FileName = Globals.ToFileName(text);
			dialog.Filter = "JPEG (*.jpg)|*.jpg|Windows Bitmap (*.bmp)|*.bmp|CompuServe GIF (*.gif)|*.gif|Portable Network Graphics (*.png)|*.png";
			dialog.Title = "Save As Image";
			
			try
			{
				if (dialog.ShowDialog() == DialogResult.OK)
				{
					if (dialog.FileName.Length > 0)
					{
						using (System.IO.FileStream stream = (System.IO.FileStream) dialog.OpenFile())
						{
							// FilterIndex is 1-based and follows the order of the Filter string:
							// JPEG, BMP, GIF, PNG.
							switch (dialog.FilterIndex)
							{
								case 1: bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Jpeg);	break;
								case 2: bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Bmp);	break;
								case 3: bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Gif);	break;
								case 4: bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);	break;
							}
						}
					}
				}	
			}
			catch (Exception exception)
			{
				System.Windows.Forms.MessageBox.Show("Error on saving image: " + exception.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
			}
			
			// Both are released after the dialog whether the user saved, cancelled or hit an
			// error, because the catch shows a message and does not rethrow.
			graphics.Dispose();
			bitmap.Dispose();
		}

		/// <summary>
		/// Inserted right after the Chart page. When Chart is absent the page is not added, though
		/// the flag stays true.
		/// </summary>
		internal bool GraphsTab
		{
			get { return graphsTab; }
			set 
			{ 
				graphsTab = value;
				if (graphsTab && ! tbcPerformance.TabPages.Contains(tbpGraphs))
				{
					int i = 0;
					for (; i < tbcPerformance.TabPages.Count; i++)
						if (tbcPerformance.TabPages[i] == tbpChart)
							break;
					if (i >= tbcPerformance.TabPages.Count)
						return;
					tbcPerformance.TabPages.Insert(i + 1, tbpGraphs);
				}
				else if (! graphsTab && tbcPerformance.TabPages.Contains(tbpGraphs))
				{
					tbcPerformance.TabPages.Remove(tbpGraphs);
					tbcPerformance.SelectedTab = tbcPerformance.TabPages[0];
				}
			}
		}
		
		/// <summary>
		/// The Journal page is appended at the end rather than placed relative to another page.
		/// </summary>
		internal bool JournalTab
		{
			get { return journalTab; }
			set
			{ 
				journalTab = value;
				if (journalTab && ! tbcPerformance.TabPages.Contains(tbpJournal))
					tbcPerformance.TabPages.Add(tbpJournal);
				else if (! journalTab && tbcPerformance.TabPages.Contains(tbpJournal))
				{
					tbcPerformance.TabPages.Remove(tbpJournal);
					tbcPerformance.SelectedTab = tbcPerformance.TabPages[0];
				}
			}
		}
		
		internal System.Collections.ArrayList JournalEntries
		{
			get { return journalEntries; }
			// Storing the list clears loadedJournal, so grdJournal is refilled on the next visit
			// to the Journal tab.
			set 
			{ 
				journalEntries = value;
				loadedJournal = false;
			}
		}
		
		/// <summary>
		/// Fills a chart with bars for the instrument, the back-tested trades, the collected
		/// drawing objects and indicator clones. With a null instrument, the first instrument of
		/// the first child strategy is used.
		/// </summary>
		internal void LoadChart(VeltaLia.Gui.Chart.ChartControl control, VeltaLia.Cbi.Instrument instrument)
		{
			// Re-entrant calls return at once; the flag is reset on both exit paths below.
			if (loadingChart)
				return;
			
			loadingChart = true;
			System.Windows.Forms.Cursor cursor = System.Windows.Forms.Cursor.Current;
			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
			// The chart is disabled and switched to display-only mode while it is refilled, then
			// enabled again at the end.
			control.Enabled							= false;
			control.ChartTraderEnabled				= false;
			control.ChartTraderSupported			= false;
			control.LoadExecutions					= false;
			control.RestrictedMenu					= true;
			control.ShowScrollBar					= true;
			control.ClearChartObjects();
			
			if (instrument == null)
				if (childStrategies.Count > 0)
					instrument = childStrategies[0].Instruments[0];
			// Without a master strategy the chart uses one-minute bars of last prices; otherwise
			// it uses the master's first bars period.
			Period period = masterStrategy == null ? new Period(PeriodType.Minute, 1, MarketDataType.Last) : masterStrategy.BarsPeriods[0];
			ArrayList barssToRemove = new ArrayList();
			Bars bars = null;
			// When an optimizer run varied the data series, the period value comes from the
			// optimized bars-period parameter.
			if (masterStrategy != null)
				if (masterStrategy.OptimizeDataSeries)
					if (masterStrategy.BackTestMode == BackTestMode.Optimizer)
						period.Value = (int)masterStrategy.BarsPeriodParameter.Value;
			if (control.BarsArray.Length > 0 && instrument != null && masterStrategy != null)
			{
				// A bars series is kept only if instrument, date range, session text and period
				// all match. Every other series is removed, and the first non-matching one is
				// remembered for ChangeBarsPeriodInstrument.
				foreach(Bars b in control.BarsArray)
					if (!(b.Instrument.Id == instrument.Id && b.From == startDate && b.To == endDate && 
						b.Session.Session2String() == masterStrategy.GetSession(masterStrategy.Instruments[0]).Session2String()
						&& b.Period.Equals(period) ) )
					{
						barssToRemove.Add(b);
						if (bars == null)
							bars = b;
					}
				// pendingBarsToLoad is held at 1 while the removals run and set back to 0
				// afterwards.
				control.pendingBarsToLoad = 1;
				foreach(Bars b in barssToRemove)
					control.Remove(b, true);
				control.pendingBarsToLoad = 0;
			}
			
			// New bars are requested only when the chart holds no bars series, either initially or
			// after the removals above.
			if (control.BarsArray.Length == 0 && instrument != null)
			{
				string sessionData = masterStrategy == null ? "" : masterStrategy.SessionData;
				Bars newBars = Bars.GetBars(instrument, 
										period,
										startDate, 
										endDate, 
										Bars.GetSession(instrument, sessionData), 
										Bars.SplitAdjust,
										Bars.DividendAdjust);
				// The bars are historical only and not subscribed to live market data.
				newBars.MarketDataSubscribed = false; 

				// With no bars in the range, the chart is re-enabled and the method leaves before
				// trades or indicators are added.
				if (newBars.Count == 0)
				{
					control.Enabled = true;
					System.Windows.Forms.Cursor.Current = cursor;
					loadingChart = false;
					return;
				}
				
				// The new series becomes the primary one in panel 0, with default display settings
				// applied.
				newBars.BarsData.IsPrimarySeries = true;
				newBars.BarsData.Panel = 0;
				BarsData.ApplyDefaultSettings(newBars.BarsData, false);
				
				if (bars != null)
					chartControl.ChangeBarsPeriodInstrument(bars, newBars.Period, newBars.Instrument);
				
				// If the bars type lists supported chart styles and the current style is not among
				// them, the first supported style is cloned in. The previous bar width is carried
				// over.
				if (newBars.BarsType.ChartStyleTypesSupported.Length > 0)
					if (Array.IndexOf(newBars.BarsType.ChartStyleTypesSupported, newBars.BarsData.ChartStyle.ChartStyleType) < 0 )
					{
						double barWidth = newBars.BarsData.ChartStyle.BarWidth;
						newBars.BarsData.ChartStyle = (VeltaLia.Gui.Chart.ChartStyle) VeltaLia.Gui.Chart.ChartStyle.GetInstance(newBars.BarsType.ChartStyleTypesSupported[0]).Clone();
						newBars.BarsData.ChartStyle.BarWidth = barWidth;
					}
				control.AddBarsInMainThread(newBars);
			}
			
			// Trades are added to the chart. The second argument is true when there is no master
			// strategy or it trades a single instrument.
			control.Add(systemPerformance.AllTrades, masterStrategy == null || masterStrategy.Instruments.Length == 1);
			
			// Adds each collected drawing object while holding the lock on the chart's object
			// list.
			foreach (ChartObject chartObject in chartObjectCollection)
			{
                lock (control.ChartObjects) control.ChartObjects.Add(chartObject);
			}
			
			control.ReindexBarsPanels();

			control.BarSpace = 10;
			
			// Resets the primary series' bar width to the default of its chart style type.
			if (control.BarsArray.Length > 0)
				control.BarsArray[0].BarsData.ChartStyle.BarWidth = VeltaLia.Gui.Chart.ChartStyle.GetInstance(control.BarsArray[0].BarsData.ChartStyle.ChartStyleType).BarWidth;
			
			// Indicators are added unless the master strategy forces the 256-bar look-back. Each
			// clone is bound to this chart and the primary series' period and instrument, then
			// added.
			if (masterStrategy == null || !(masterStrategy.ForceMaximumBarsLookBack256))
			{
				// for each indicator in the indicatorCollection: add a clone of it to the chart control.
				foreach (IndicatorBase indicator in indicatorCollection)
				{
					IndicatorBase myIndicator = (IndicatorBase) indicator.Clone();
					if (indicator != null)
					{
						myIndicator.ChartControl		= control;
						myIndicator.Input				= indicator.Input;
						myIndicator.SetBarsPeriodInstrument(control.BarsArray[0].Period, control.BarsArray[0].Instrument);
						myIndicator.SetUp();
						myIndicator.BarsArray			= control.BarsArray;
						myIndicator.chartBarsSeriesIdx	= 0;
						myIndicator.showProperties		= false;
						control.AddNow(myIndicator);
					}
				}
			}
			//update colorseries
			control.saColorSeries = new ColorSeries[4];
			control.saColorSeries[0] = backColorSeries;
			control.saColorSeries[1] = backColorAllSeries;
			control.saColorSeries[2] = barColorSeries;
			control.saColorSeries[3] = candleOutlineColorSeries;
			control.Enabled                         = true;
			
			System.Windows.Forms.Cursor.Current = cursor;
			
			loadingChart = false;
		}
		
		/// <summary>
		/// True means this control clones child strategies, back-tests the clones and disposes
		/// strategies it holds. False means the child strategies are read as already run and are
		/// never disposed here.
		/// </summary>
		internal bool ManageStrategies
		{
			get { return manageStrategies; }
			set { manageStrategies = value; }
		}

		/// <summary>
		/// Any old master is disposed if owned, and a clone of the given strategy is stored and set
		/// up. All loaded flags are cleared. backTestedStrategy is not reset, so the back test
		/// reruns only after ChildStrategies is also set.
		/// </summary>
		internal VeltaLia.Strategy.StrategyBase MasterStrategy
		{
			get { return masterStrategy; }
			set 
			{ 
				if (ManageStrategies)
					if (masterStrategy != null)
					{
						try {
							masterStrategy.Dispose();
						}
						catch (Exception ex)
						{
							LogEventArgs.ProcessEventArgs(new LogEventArgs("Error on calling 'Dispose' method for strategy '" + masterStrategy.GetType().Name + "': " + ex.Message, LogLevel.Error, LogCategory.Strategy));
						}
					}
				masterStrategy = (StrategyBase) value.Clone();
				if (masterStrategy == null)
					return;
				masterStrategy.SetUp();
				
				loadedChart = false;
				loadedExecutions = false;
				loadedOrders = false;
				loadedPeriods = false;
				loadedSettings = false;
				loadedSummary = false;
				loadedTrades = false;
			}
		}
		 
		
		private void OnGraphSelectedIndexChanged(object sender, System.EventArgs e)
		{
            GraphType type = GetSelectedGraphType();
			
			// The time-base and x-scale controls appear only for the Distribution graph. Clearing
			// selectedTrades forces a fresh copy of the filtered trades on the repaint.
			if (type == GraphType.Distribution)
			{
				lblTimeBase.Visible			= true;
				lblXScale.Visible			= true;
				cboDistribCompareVal.Visible= true;
				cboDistribXScale.Visible	= true;
			}
			else
			{
				lblTimeBase.Visible			= false;
				lblXScale.Visible			= false;
				cboDistribCompareVal.Visible= false;
				cboDistribXScale.Visible	= false;
			}
			
			selectedTrades = null;
			pnlGraph.Refresh();
		}
		
		private void OnPeriodsSelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Rebuilds the period rows at once for the newly chosen grouping.
			UpdatePeriods();
		}
		
		private void OnLongShortChanged(object sender, System.EventArgs e)
		{
			// Dropping the cached trade copy lets the next paint use the new long/short filter.
			selectedTrades = null;
			pnlGraph.Refresh();
		}
		
		private void OnTabSelected(object sender, System.EventArgs e)
		{
			// Every tab switch goes through Display, which uses the loaded flags to skip pages
			// that are already filled.
			Display();
		}
		
		private void OnWinningLosingChanged(object sender, System.EventArgs e)
		{
			selectedTrades = null;
			pnlGraph.Refresh();
		}

		internal VeltaLia.Cbi.OrderCollection Orders
		{
			get { return orders; }
			// Stores the collection as given and clears loadedOrders. RunBackTest later clears and
			// refills this same collection.
			set
			{ 
				orders = value; 
				loadedOrders = false;
			}
		}

		/// <summary>
		/// The Orders page is inserted right after Periods. If Periods is absent, nothing is
		/// inserted.
		/// </summary>
		internal bool OrdersTab
		{
			get { return ordersTab; }
			set
			{ 
				ordersTab = value; 
				if (ordersTab && ! tbcPerformance.TabPages.Contains(tbpOrders))
				{
					int i = 0;
					for (; i < tbcPerformance.TabPages.Count; i++)
						if (tbcPerformance.TabPages[i] == tbpPeriods)
							break;
					if (i >= tbcPerformance.TabPages.Count)
						return;
					tbcPerformance.TabPages.Insert(i + 1, tbpOrders);
				}
				else if (! ordersTab && tbcPerformance.TabPages.Contains(tbpOrders))
				{
					tbcPerformance.TabPages.Remove(tbpOrders);
					tbcPerformance.SelectedTab = tbcPerformance.TabPages[0];
				}
			}
		}
		
		internal VeltaLia.Strategy.SystemPerformance Performance
		{
			get { return systemPerformance; }
			// Stores the given performance and takes its smallest trade tick size. The loaded
			// flags are cleared, settings and journal excepted.
			set 
			{ 
				systemPerformance = value;

				tickSize = value.AllTrades.MinTickSize;
				
				loadedChart = false;
				loadedExecutions = false;
				loadedOrders = false;
				loadedPeriods = false;
				loadedSummary = false;
				loadedTrades = false;

				// The executions collection is emptied and refilled from the new performance, so
				// the Executions tab shows it without a back test.
				selectedTrades = null;
				executions.Clear();
				foreach(Execution execution in systemPerformance.Executions)
					executions.Add(execution);			

			}
		}

		/// <summary>
		/// The Periods page is inserted right after Trades, and only when Trades is present.
		/// </summary>
		internal bool PeriodsTab
		{
			get { return periodsTab; }
			set 
			{ 
				periodsTab = value; 
				if (periodsTab && ! tbcPerformance.TabPages.Contains(tbpPeriods))
				{
					int i = 0;
					for (; i < tbcPerformance.TabPages.Count; i++)
						if (tbcPerformance.TabPages[i] == tbpTrades)
							break;
					if (i >= tbcPerformance.TabPages.Count)
						return;
					tbcPerformance.TabPages.Insert(i + 1, tbpPeriods);
				}
				else if (! periodsTab && tbcPerformance.TabPages.Contains(tbpPeriods))
				{
					tbcPerformance.TabPages.Remove(tbpPeriods);
					tbcPerformance.SelectedTab = tbcPerformance.TabPages[0];
				}
			}
		}
		
		private void PerformanceViewerControl_Load(object sender, System.EventArgs e)
		{
			// The same design-time check as in the constructor skips loading inside the designer.
			if (System.Windows.Forms.Application.ExecutablePath.ToLower().IndexOf("devenv.exe") > -1)
				return;
			
			// Selecting "Monthly" raises OnPeriodsSelectedIndexChanged, which fills the periods
			// grid right away. Display then fills whichever tab is selected.
			cboPeriods.SelectedItem = "Monthly";
			
			Display();
			
			// The tab control's height grows by one pixel and shrinks back, raising two size
			// changes while leaving its final size unchanged.
			tbcPerformance.Size = new Size(tbcPerformance.Size.Width, tbcPerformance.Size.Height + 1);
			tbcPerformance.Size = new Size(tbcPerformance.Size.Width, tbcPerformance.Size.Height - 1);
		}
		
		private void pnlGraph_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			// Paints into the panel's full client rectangle; PaintNow clears it with the panel's
			// back colour.
			PaintNow(e.Graphics, new Rectangle(0, 0, pnlGraph.Width, pnlGraph.Height));
		}

		private void printGraphDocument_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e)
		{
			string text = "VeltaLia " + (string) cboGraph.SelectedItem + " Report, " + StartDate.Date.ToString(VeltaLia.Cbi.Globals.CurrentCulture.DateTimeFormat.ShortDatePattern) + " - " + EndDate.Date.ToString(VeltaLia.Cbi.Globals.CurrentCulture.DateTimeFormat.ShortDatePattern);
			
			Font titleFont = new Font("Arial", 12, System.Drawing.FontStyle.Bold);
			// The printable rectangle comes from OnPrinterBounds for this page.
			Rectangle bounds = new OnPrinterBounds(e).Bounds;
			
			// The graph gets the area below one title-font height, leaving 1.5 axis-font heights
			// at the bottom for the footer line.
			PaintNow(e.Graphics, new Rectangle(bounds.X, bounds.Y + (int) titleFont.GetHeight(), bounds.Width, bounds.Height - (int) titleFont.GetHeight() - (int) (axisFont.GetHeight() * 1.5)));
			
			// The title is centred horizontally at the top of the printable area.
			e.Graphics.DrawString(text, titleFont, this.axisBrush, bounds.X + (bounds.Width - e.Graphics.MeasureString(text, titleFont).Width) / 2, bounds.Y);
			e.Graphics.DrawString("© " + System.DateTime.Now.Year + " " + VeltaLia.Cbi.Globals.CompanyName,  axisFont, this.axisBrush, bounds.X, bounds.Y + bounds.Height - (int) this.axisFont.GetHeight() - 2);

			titleFont.Dispose();
		}
		
		/// <summary>
		/// Rebuilds the master strategy's trades, executions, orders, indicators and drawing
		/// objects from the child strategies. It runs at most once until backTestedStrategy is
		/// reset.
		/// </summary>
		private void RunBackTest()
		{
			// Needs at least one child strategy and a master. It also returns when the master
			// keeps results only or excludes trade history, leaving the current performance as is.
			if (childStrategies.Count == 0 || masterStrategy == null)
				return;
			if (masterStrategy.resultsOnly || masterStrategy.ExcludeTradeHistoryInBacktest)
				return;
			if (backTestedStrategy)
				return;
			
			System.Windows.Forms.Cursor cursor = System.Windows.Forms.Cursor.Current;
			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
			
			// Clears all results of any earlier run before the children are processed.
			backColorAllSeries = null;
			backColorSeries = null;
			barColorSeries = null;
			candleOutlineColorSeries = null;
			chartObjectCollection.Clear();
			executions.Clear();
			indicatorCollection.Clear();
			orders.Clear();
			
			for (int i = 0; i < childStrategies.Count; i++)
			{
				StrategyBase strategy = null;
				
				if (ManageStrategies)
				{
					// An owned child is cloned, switched to plain back test mode and pointed at
					// this chart. It keeps the original's first walk-forward date, is bound to its
					// first period and instrument, then run. Null clones are skipped.
					strategy = (StrategyBase) childStrategies[i].Clone();
					if (strategy == null) 
						continue;
					strategy.BackTestMode			= BackTestMode.BackTest;
                    strategy.chartControl           = this.chartControl;
					strategy.firstWalkForwardDate	= childStrategies[i].firstWalkForwardDate;
					strategy.SetBarsPeriodInstrument(strategy.BarsPeriods[0], strategy.Instruments[0]);
					strategy.RunBackTest();
				}
				else
					strategy = childStrategies[i];
				
				// If the master was cleared or the chart disposed meanwhile, the method returns
				// without marking the back test as done.
				if (masterStrategy == null || chartControl.disposed)
					return;

				// Only the first child's indicators are cloned into indicatorCollection. A
				// non-overlay indicator whose panel the user did not choose gets its panel
				// recalculated against the indicators collected so far.
				if (i == 0)
					foreach(IndicatorBase indicator in strategy.Indicators)
					{
						// Fetch the chosen panel before cloning, as cloning may change it
						bool isPanelSetFromUser = indicator.isPanelSetFromUser;

						IndicatorBase myIndicator = (IndicatorBase) indicator.Clone();
						if (myIndicator != null)
						{
							myIndicator.Input = indicator.Input;
							myIndicator.SetUp();
							if (!myIndicator.Overlay && !isPanelSetFromUser)
								strategy.RecalculateNonOverlayIndicatorPanel(myIndicator, indicatorCollection);
							indicatorCollection.Add(myIndicator);
						}
					}

				// A strategy without a z-order gets a new indicator-level one. Drawing objects
				// share it unless they ask for a separate z-order.
				if (strategy.ZOrder == 0)
					strategy.ZOrder = chartControl.GetNewZOrder((int)ChartControl.ZOrdersDefaults.Indicator);
				foreach (ChartObject chartObject in strategy.tag2ChartObject.Values)
				{
					//objects without a valid panel go to the main panel.
					if (chartObject.Panel < 0)
						chartObject.Panel = 0;
					// Objects with a negative panel are moved to panel 0 before their z-order is
					// set.
					chartObject.ZOrder = chartObject.SeparateZOrder ? chartControl.GetNewZOrder((int)ChartControl.ZOrdersDefaults.DrawObjects) : strategy.ZOrder;
					chartObjectCollection.Add(chartObject);
				}

				// These assignments run for every child, so the last child's colour series win.
				backColorAllSeries = strategy.BackColorAllSeries;
				backColorSeries = strategy.BackColorSeries;
				barColorSeries = strategy.BarColorSeries;
				candleOutlineColorSeries = strategy.CandleOutlineColorSeries;
				
				// The master's instrument and position arrays are resized to the child's
				// instrument count. Each position starts flat with quantity 0.
				masterStrategy.StrategyData.Instruments = new VeltaLia.Cbi.Instrument[strategy.Instruments.Length];
				masterStrategy.StrategyData.Positions = new VeltaLia.Cbi.Position[strategy.Instruments.Length];
				for(int counter = 0; counter < strategy.Instruments.Length; counter++)
				{
					masterStrategy.StrategyData.Positions[counter] = new VeltaLia.Cbi.Position(masterStrategy.Account, strategy.Instruments[counter], VeltaLia.Cbi.MarketPosition.Flat, 0, strategy.Instruments[counter].MasterInstrument.Currency, 0);
					masterStrategy.Instruments[counter] = strategy.Instruments[counter];
				}
				
				// Executions and orders are kept as singly linked lists on the strategy and are
				// walked through their _next fields.
				for(Execution execution = strategy.allExecutions; execution != null; execution = execution._nextExecution)
					executions.Add(execution);
				
				// Order tracing is switched off while pooled copies are added to the master, then
				// restored below.
				bool traceOrders = masterStrategy.TraceOrders;
				masterStrategy.TraceOrders = false;
				for (Order order = strategy.allOrders; order != null; order = order._nextOrder)
				{
					orders.Add(order);

					// Each source order gets a pooled order on the master with its action, fill,
					// prices, identity, quantity and time copied. It is then added to the master's
					// order list.
					Order orderToPooled = masterStrategy.PoolGetOrder(order.Account, order.Instrument);
					orderToPooled.OrderAction			= order.OrderAction;
					orderToPooled.AvgFillPrice			= order.AvgFillPrice;
					orderToPooled.Filled				= order.Filled;
					orderToPooled.OrderType				= order.OrderType;
					orderToPooled.SetLimitPrice			(order.LimitPrice);
					orderToPooled.Name					= order.Name;
					orderToPooled.Oco					= order.Oco;
					orderToPooled.OrderId				= order.OrderId;
					orderToPooled.Quantity				= order.Quantity;
					orderToPooled.SubmitIfTouched		= order.SubmitIfTouched;
					orderToPooled.SetStopPrice			(order.StopPrice);
					orderToPooled.Time					= order.Time;
					orderToPooled.TimeInForce			= order.TimeInForce;
					masterStrategy.AddAllOrders(orderToPooled);
				}
				// Maps each source execution to its pooled copy, so trades sharing an execution
				// also share one copy in the master's performance.
				Hashtable map = new Hashtable();

				foreach(VeltaLia.Strategy.Trade trade in strategy.Performance.AllTrades)
				{
					Execution entryExecution = (Execution) map[trade.EntryExecution];

					if (entryExecution == null)
					{
						entryExecution = masterStrategy.PoolGetExecution(trade.EntryExecution.Account, trade.EntryExecution.Instrument);
						map.Add(trade.EntryExecution, entryExecution);
					}
					
					// In walk-forward mode bar indexes are set to -1; otherwise the source bar
					// index is kept. The same rule applies to the exit execution.
					entryExecution.BarIndex			= masterStrategy.BackTestMode == BackTestMode.WalkForward ? -1 : trade.EntryExecution.BarIndex;
					entryExecution.BarsInProgress	= trade.EntryExecution.BarsInProgress;
					entryExecution.counterId		= trade.EntryExecution.counterId;
					entryExecution.Commission		= trade.EntryExecution.Commission;
					entryExecution.Entry			= trade.EntryExecution.Entry;
					entryExecution.Exit				= trade.EntryExecution.Exit;
					entryExecution.fromEntrySignal	= trade.EntryExecution.fromEntrySignal;
					entryExecution.MarketPosition	= trade.EntryExecution.MarketPosition;
					entryExecution.MaxPrice			= trade.EntryExecution.MaxPrice;
					entryExecution.MinPrice			= trade.EntryExecution.MinPrice;
					entryExecution.Multiplier		= trade.EntryExecution.Multiplier;
					entryExecution.Name				= trade.EntryExecution.Name;
					entryExecution.Price			= trade.EntryExecution.Price;
					entryExecution.OrderId			= trade.EntryExecution.OrderId;
					entryExecution.OrderTime		= trade.EntryExecution.OrderTime;
					entryExecution.Quantity			= trade.EntryExecution.Quantity;
					entryExecution.Rate				= trade.EntryExecution.Rate;
					entryExecution.Time				= trade.EntryExecution.Time;

					Execution exitExecution = (Execution) map[trade.ExitExecution];

					if (exitExecution == null)
					{
						exitExecution = masterStrategy.PoolGetExecution(trade.ExitExecution.Account, trade.ExitExecution.Instrument);
						map.Add(trade.ExitExecution, exitExecution);
					}
					
					exitExecution.BarIndex			= masterStrategy.BackTestMode == BackTestMode.WalkForward ? -1 : trade.ExitExecution.BarIndex;
					exitExecution.BarsInProgress	= trade.ExitExecution.BarsInProgress;
					exitExecution.counterId			= trade.ExitExecution.counterId;
					exitExecution.Commission		= trade.ExitExecution.Commission;
					exitExecution.Entry				= trade.ExitExecution.Entry;
					exitExecution.Exit				= trade.ExitExecution.Exit;
					exitExecution.fromEntrySignal	= trade.ExitExecution.fromEntrySignal;
					exitExecution.MarketPosition	= trade.ExitExecution.MarketPosition;
					exitExecution.MaxPrice			= trade.ExitExecution.MaxPrice;
					exitExecution.MinPrice			= trade.ExitExecution.MinPrice;
					exitExecution.Multiplier		= trade.ExitExecution.Multiplier;
					exitExecution.Name				= trade.ExitExecution.Name;
					exitExecution.Price				= trade.ExitExecution.Price;
					exitExecution.OrderId			= trade.ExitExecution.OrderId;
					exitExecution.OrderTime			= trade.ExitExecution.OrderTime;
					exitExecution.Quantity			= trade.ExitExecution.Quantity;
					exitExecution.Rate				= trade.ExitExecution.Rate;
					exitExecution.Time				= trade.ExitExecution.Time;
					
					// Each trade is rebuilt on the master's performance from the copied
					// executions, with the original quantity and commission setting.
					masterStrategy.Performance.Add(masterStrategy.Performance.PoolGetTrade(entryExecution, exitExecution, trade.Quantity, trade.IncludeCommission));
				}

				masterStrategy.TraceOrders = traceOrders;
				
				// An owned clone is disposed once its results are copied. An exception is logged
				// and the loop goes on.
				if (ManageStrategies)
					try {
						strategy.Dispose();
					}
					catch (Exception ex)
					{
						LogEventArgs.ProcessEventArgs(new LogEventArgs("Error on calling 'Dispose' method for strategy '" + strategy.GetType().Name + "': " + ex.Message, LogLevel.Error, LogCategory.Strategy));
					}
			}
			
			// The master's performance becomes the displayed performance. The cached trade copy is
			// dropped so graphs use it.
			systemPerformance = masterStrategy.Performance;
			selectedTrades = null;
			System.Windows.Forms.Cursor.Current = cursor;
			backTestedStrategy = true;
		}
		
		internal bool SettingsTab
		{
			get { return settingsTab; }
			set
			{ 
				settingsTab = value; 
				// The Settings page is appended at the end of the tab list.
				if (settingsTab && ! tbcPerformance.TabPages.Contains(tbpSettings))
					tbcPerformance.TabPages.Add(tbpSettings);
				else if (! settingsTab && tbcPerformance.TabPages.Contains(tbpSettings))
				{
					tbcPerformance.TabPages.Remove(tbpSettings);
					tbcPerformance.SelectedTab = tbcPerformance.TabPages[0];
				}
			}
		}

		internal bool TradesTab
		{
			get { return tradesTab; }
			set 
			{ 
				tradesTab = value; 
				// The Trades page is inserted right after Executions, and only when Executions is
				// present.
				if (tradesTab && ! tbcPerformance.TabPages.Contains(tbpTrades))
				{
					int i = 0;
					for (; i < tbcPerformance.TabPages.Count; i++)
						if (tbcPerformance.TabPages[i] == tbpExecutions)
							break;
					if (i >= tbcPerformance.TabPages.Count)
						return;
					tbcPerformance.TabPages.Insert(i + 1, tbpTrades);
				}
				else if (! tradesTab && tbcPerformance.TabPages.Contains(tbpTrades))
				{
					tbcPerformance.TabPages.Remove(tbpTrades);
					tbcPerformance.SelectedTab = tbcPerformance.TabPages[0];
				}
			}
		}

		private void UpdatePeriods()
		{
            // The print header uses the selected period name and the first and last trade dates of
            // all trades.
            periodsGridDisplay.SetPrintPageHeader((string)cboPeriods.SelectedItem, systemPerformance.AllTrades.TradesPerformance.MinDate, systemPerformance.AllTrades.TradesPerformance.MaxDate);

			periodsGridDisplay.Clear();
			// Rows come from the AllTrades grouping that matches the combo text. Text that matches
			// none leaves the grid empty. Each row also receives the total trade count.
			if ((string) cboPeriods.SelectedItem == "Daily")
				foreach(DictionaryEntry entry in systemPerformance.AllTrades.ByDay)
					periodsGridDisplay.AddPeriod(entry, PerformanceUnit, systemPerformance.AllTrades.Count);
			else if ((string) cboPeriods.SelectedItem == "Monthly")
				foreach(DictionaryEntry entry in systemPerformance.AllTrades.ByMonth)
					periodsGridDisplay.AddPeriod(entry, PerformanceUnit, systemPerformance.AllTrades.Count);
			else if ((string) cboPeriods.SelectedItem == "Weekly")
				foreach(DictionaryEntry entry in systemPerformance.AllTrades.ByWeek)
					periodsGridDisplay.AddPeriod(entry, PerformanceUnit, systemPerformance.AllTrades.Count);
			else if ((string) cboPeriods.SelectedItem == "Annual")
				foreach(DictionaryEntry entry in systemPerformance.AllTrades.ByYear)
					periodsGridDisplay.AddPeriod(entry, PerformanceUnit, systemPerformance.AllTrades.Count);
			else if ((string) cboPeriods.SelectedItem == "Day of week")
				foreach(DictionaryEntry entry in systemPerformance.AllTrades.ByDayOfWeek)
					periodsGridDisplay.AddPeriod(entry, PerformanceUnit, systemPerformance.AllTrades.Count);
			else if ((string) cboPeriods.SelectedItem == "Hour of day")
				foreach(DictionaryEntry entry in systemPerformance.AllTrades.ByHour)
					periodsGridDisplay.AddPeriod(entry, PerformanceUnit, systemPerformance.AllTrades.Count);
			else if ((string) cboPeriods.SelectedItem == "Half-hour of day")
				foreach(DictionaryEntry entry in systemPerformance.AllTrades.ByHalfHour)
					periodsGridDisplay.AddPeriod(entry, PerformanceUnit, systemPerformance.AllTrades.Count);
		}

		private void OnDistributionOptionsChange(object sender, System.EventArgs e)
		{
			// Sets ExitExecution on all trades of the current performance. Text other than the two
			// items, including no selection, throws.
			string selectedDistribCompareVal = (string) cboDistribCompareVal.SelectedItem;
			if (selectedDistribCompareVal == "Entry Time")
				systemPerformance.AllTrades.ExitExecution = false;
			else if (selectedDistribCompareVal == "Exit Time")
				systemPerformance.AllTrades.ExitExecution = true;
			else
				throw new Exception("Invalid execution comparison selection");
			selectedTrades = null;
			pnlGraph.Refresh();
		}
		
		private double CalculateXAxisStepSize(double xMinVal, double xMaxVal, int xWidth, int maxLabelSize)
		{
			// Fits as many labels as allow 1.5 label widths each. Example: width 600 and label 20
			// give 20 steps, so a range of 0 to 100 gives 5 before Globals.RoundUpTo125 adjusts
			// it. A zero step count is treated as 1.
			int stepNum							= (int)(xWidth / (1.5 * maxLabelSize));
			double stepSize						= ((double)xMaxVal - (double)xMinVal) / Math.Max(1.0, (double)stepNum);
			stepSize							= VeltaLia.Cbi.Globals.RoundUpTo125(stepSize);
			return stepSize;
		}
		
		private string FormatYLabelCurPerPoi(double value)
		{
			// Currency gets a "$" prefix. Percent values are fractions, multiplied by 100 before
			// formatting, so 0.125 is shown as FormatYValue(12.5) followed by "%". Points are
			// formatted bare.
			if (GetYAxisUnitToDisplay() == VeltaLia.Strategy.PerformanceUnit.Currency)
                return "$" + Chart.ChartControl.FormatYValue(value);
			else if (GetYAxisUnitToDisplay() == VeltaLia.Strategy.PerformanceUnit.Percent)
                return Chart.ChartControl.FormatYValue(value * 100) + "%";
			else if (GetYAxisUnitToDisplay() == VeltaLia.Strategy.PerformanceUnit.Points)
                return Chart.ChartControl.FormatYValue(value);
			else
				throw new System.ApplicationException("unknown PerformanceUnit !");
		}
		
		private DistribXScale GetDistribXScale()
		{
			// Maps the x-scale combo text to the enum; any other text, including no selection,
			// throws.
			string selectedDistribXScale = (string) cboDistribXScale.SelectedItem;
			if (selectedDistribXScale == "Hour")
				return DistribXScale.Hourly;
			else if (selectedDistribXScale == "Half-hour")
				return DistribXScale.HalfHourly;
			else if (selectedDistribXScale == "Day of week")
				return DistribXScale.DayOfWeek;
			throw new System.Exception("Invalid Distribution scale for x axis");
		}
		
		private DistribCompareVal GetDistribCompareVal()
		{
			// Maps the time-base combo text to the enum; any other text throws.
			string selectedDistribComparisVal = (string) cboDistribCompareVal.SelectedItem;
			if (selectedDistribComparisVal == "Entry Time")
				return DistribCompareVal.EntryTime;
			else if (selectedDistribComparisVal == "Exit Time")
				return DistribCompareVal.ExitTime;
			throw new System.Exception("Invalide Distribution comparison");
		}
		
		//calculate x values for the adjustment of the width of the graphic.
		private int GetDrawingCashSize()
		{
			// Returns how many x slots the selected graph needs on the filtered trades. PaintNow
			// sizes the value cache from this count and divides the axis width by it.
			GraphType selectedGraphType = GetSelectedGraphType();
			VeltaLia.Strategy.TradeCollection toPaint = GetSelectedTrades();
			switch(selectedGraphType)
			{
				// One slot per calendar day from the first to the last trade date. For example, 3
				// to 10 January gives 7 + 1 = 8.
				case GraphType.CumulatedProfit:
				case GraphType.DrawDown:
					return (int)((toPaint.TradesPerformance.MaxDate.Date - toPaint.TradesPerformance.MinDate.Date).TotalDays + 1);
				// Sets ExitExecution on the filtered collection to match the time base, then
				// returns the number of buckets in the chosen grouping.
				case GraphType.Distribution:
					if (GetDistribCompareVal() == DistribCompareVal.ExitTime)
					    toPaint.ExitExecution = true;
					else
					    toPaint.ExitExecution = false;
					if (GetDistribXScale() == DistribXScale.HalfHourly)
					{
						if (toPaint.ExitExecution) { return toPaint.ByHalfHour.Keys.Count; }
						else { return toPaint.ByHalfHourEntry.Keys.Count; }
					}
					else if (GetDistribXScale() == DistribXScale.Hourly)
					{
						if (toPaint.ExitExecution) { return toPaint.ByHour.Keys.Count; }
						else { return toPaint.ByHourEntry.Keys.Count; }
					}
					else if (GetDistribXScale() == DistribXScale.DayOfWeek)
					{
						if(toPaint.ExitExecution) { return toPaint.ByDayOfWeek.Keys.Count; }
						else { return toPaint.ByDayOfWeekEntry.Keys.Count; }
					}
					throw new System.Exception("Invalid Scale for Distribution X Axis");
				case GraphType.DailyNetProfit:
					return (int)((toPaint.TradesPerformance.MaxDate.Date - toPaint.TradesPerformance.MinDate.Date).TotalDays + 1);					
				case  GraphType.WeeklyNetProfit:
					// Finds the Monday of the week that holds the first trade, then counts 7-day
					// steps up to the last trade, rounded up, plus one. A last date 20 days after
					// that Monday gives ceil(20 / 7) + 1 = 4.
					Calendar cal					= VeltaLia.Cbi.Globals.CurrentCulture.Calendar;
					int week						= cal.GetWeekOfYear(toPaint.TradesPerformance.MinDate.Date, CalendarWeekRule.FirstDay, toPaint.TradesPerformance.MinDate.Date.DayOfWeek);
					DateTime firstDayOfYear			= toPaint.TradesPerformance.MinDate.Date;
					firstDayOfYear					= new DateTime(firstDayOfYear.Year, 1, 1);
					firstDayOfYear					= firstDayOfYear.AddDays(7 * (week - 1));
					DateTime firstDayOfWeek			= firstDayOfYear.AddDays(-(int)firstDayOfYear.DayOfWeek + 1);
					return (int)Math.Ceiling(toPaint.TradesPerformance.MaxDate.Date.Subtract(firstDayOfWeek.Date).TotalDays / 7) + 1;
				// Counts 30-day steps from the first of the first trade's month, rounded up. First
				// trade 15 January and last 10 March give 68 days and ceil(2.27) = 3.
				case GraphType.MonthlyNetProfit:
					DateTime firstDayCalc = toPaint.TradesPerformance.MinDate.Date;
					DateTime firstDay = new DateTime(firstDayCalc.Year, firstDayCalc.Month, 1);
					return (int)Math.Ceiling(toPaint.TradesPerformance.MaxDate.Date.Subtract(firstDay).TotalDays / 30);
				// Per-trade graphs get one slot per filtered trade.
				default:
					return (toPaint.Count);
			}
		}
		
		private VeltaLia.Strategy.Trade GetNearestTrade(int x, int y, out int nearestBarNr, out double distance)
		{
			// Before the first paint there are no points, so no trade is found.
			if ( points == null) { distance = 0; nearestBarNr = -1; return null; }
			GraphType selectedGraphType = GetSelectedGraphType();
			double tempDistance;
			// In per-trade graphs the nearest point is the one at the smallest straight-line
			// distance, and its trade is returned.
			if (selectedGraphType == GraphType.MAE || selectedGraphType == GraphType.MFE || selectedGraphType == GraphType.EntryEfficiency ||
				selectedGraphType == GraphType.ExitEfficiency || selectedGraphType == GraphType.TotalEfficiency || selectedGraphType == GraphType.TradesPL)
			{
				nearestBarNr = -1;
				tempDistance = double.MaxValue;
				for(int i = 0; i < points.Length; i++)
				{
					System.Drawing.Point point = points[i];
					// Pixel distance: a point 3 right and 4 below the mouse is 5 pixels away.
					double poiDist = Math.Sqrt(Math.Pow(Math.Abs(x - point.X), 2.0) + Math.Pow(Math.Abs(y - point.Y), 2.0));
					if (poiDist < tempDistance)
					{
						tempDistance = poiDist;
						nearestBarNr = i;
					}
				}
				distance = tempDistance;
				return tradeColl[nearestBarNr];
			}
			else if (selectedGraphType == GraphType.CumulatedProfit || selectedGraphType == GraphType.DrawDown)
			{
				// In line graphs only the horizontal distance picks the point. The vertical gap to
				// it is reported, and no trade is returned.
				nearestBarNr = -1;
				tempDistance = double.MaxValue;
				for(int i = 0; i < points.Length; i++)
				{
					System.Drawing.Point point = points[i];
					double poiDist = Math.Abs(x - point.X);
					if (poiDist < tempDistance)
					{
						tempDistance = poiDist;
						nearestBarNr = i;
					}
				}

				distance = Math.Abs(y - points[nearestBarNr].Y);
				return null;
			}
			else if (selectedGraphType == GraphType.DailyNetProfit || selectedGraphType == GraphType.WeeklyNetProfit ||
					selectedGraphType == GraphType.MonthlyNetProfit || selectedGraphType == GraphType.Distribution)
			{
				nearestBarNr = -1;
				tempDistance = double.MaxValue;
				for(int i = 0; i < points.Length; i++)
				{
					System.Drawing.Point point = points[i];
					double poiDist;
					// Bars are matched by the distance from the mouse to the bar's centre, found
					// by adding half the bar width to its left edge.
					poiDist = Math.Abs(x - point.X - barWidth/2);
					if (poiDist < tempDistance)
					{
						tempDistance = poiDist;
						nearestBarNr = i;
					}
				}
				if (y <= points[nearestBarNr].Y && points[nearestBarNr].Y <= yZeroLine)
					distance = points[nearestBarNr].Y - y;
				else if (yZeroLine <= points[nearestBarNr].Y && points[nearestBarNr].Y <= y)
					distance = y - points[nearestBarNr].Y;
				else if (points[nearestBarNr].Y <= yZeroLine && yZeroLine <= y)
					distance = y - yZeroLine;
				else if (y <= yZeroLine && yZeroLine <= points[nearestBarNr].Y)
					distance = yZeroLine - y;
				else
					distance = 0;
				return null;
			}
			throw new System.ApplicationException("unknown GraphType !");
		}
		
		private GraphType GetSelectedGraphType()
		{
			// Maps cboGraph's text to a graph type; any other text, including no selection,
			// throws.
			string selectedGraphTypeString = (string)cboGraph.SelectedItem;
			if (selectedGraphTypeString == "Cumulative Profit")
				return GraphType.CumulatedProfit;
			else if (selectedGraphTypeString == "Daily Net Profit")
				return GraphType.DailyNetProfit;
			else if (selectedGraphTypeString == "Distribution")
				return GraphType.Distribution;
			else if (selectedGraphTypeString == "Draw Down")
				return GraphType.DrawDown;
			else if (selectedGraphTypeString == "Entry Efficiency")
				return GraphType.EntryEfficiency;
			else if (selectedGraphTypeString == "Exit Efficiency")
				return GraphType.ExitEfficiency;
			else if (selectedGraphTypeString == "MAE")
				return GraphType.MAE;
			else if (selectedGraphTypeString == "MFE")
				return GraphType.MFE;
			else if (selectedGraphTypeString == "Monthly Net Profit")
				return GraphType.MonthlyNetProfit;
			else if (selectedGraphTypeString == "Total Efficiency")
				return GraphType.TotalEfficiency;
			else if (selectedGraphTypeString == "Trades Profit/Loss")
				return GraphType.TradesPL;
			else if (selectedGraphTypeString == "Weekly Net Profit")
				return GraphType.WeeklyNetProfit;
			throw new System.ApplicationException("GraphType unknown !");
		}
		
		/// <summary>
		/// returns the selected collection of trades based on the user-defined attributes winning/losing and long/short
		/// and prepares the drawing cache toPaint for the selected graph.
		/// </summary>
		private VeltaLia.Strategy.TradeCollection GetSelectedTradeCollection(out object[] toPaint, int xTicksCount)
		{
			VeltaLia.Strategy.TradeCollection tradesToReturn;
			tradesToReturn = GetSelectedTrades();
			// The line pen follows the Winning/Losing filter. It is stored in the cache only for
			// graphs that draw a line or area.
			System.Drawing.Pen pen = null;
			WinningLosing selectedWinningLosing = (WinningLosing)cboWinningLosing.SelectedItem;
			//drawing-color of the objects in the graphic.
			if (selectedWinningLosing == WinningLosing.Winning)
				pen = penWinning;
			else if (selectedWinningLosing == WinningLosing.Losing)
				pen = penLosing;
			else
				pen = penAll;
			
			// Cache layout: [0] the trades. [1] the plotted values, with xTicksCount + 1 slots for
			// date and distribution graphs and xTicksCount otherwise. [2] the pen, or per-trade
			// winning flags. [3] per-trade long flags. [4] the MAE/MFE vertical values.
			GraphType selectedGraphType = GetSelectedGraphType();
			if (selectedGraphType == GraphType.Distribution)
				toPaint = new object[]{ tradesToReturn, new double[xTicksCount+1], pen};
			else if (selectedGraphType == GraphType.CumulatedProfit || selectedGraphType == GraphType.DrawDown || selectedGraphType == GraphType.DailyNetProfit ||
					selectedGraphType == GraphType.WeeklyNetProfit ||	selectedGraphType == GraphType.MonthlyNetProfit)
				toPaint = new object[]{ tradesToReturn, new double[xTicksCount+1], pen};
			else if (selectedGraphType == GraphType.MAE || selectedGraphType == GraphType.MFE)
				toPaint = new object[]{ tradesToReturn, new double[xTicksCount], new bool[xTicksCount], new bool[xTicksCount], new double[xTicksCount]};
			else
				toPaint = new object[]{ tradesToReturn, new double[xTicksCount], new bool[xTicksCount], new bool[xTicksCount]};

			if (tradesToReturn == null)
				throw new System.ApplicationException("toPaint[0] has wrong type !");
			
			if (tradesToReturn.TradesPerformance == null)
				throw new System.ApplicationException("performace was not calculated !");

			// The filtered trades are copied once and reused until a change resets selectedTrades
			// to null.
			if (selectedTrades == null)
			{
				selectedTrades = new VeltaLia.Strategy.TradeCollection(tradesToReturn.IncludeCommission, true);
				foreach(VeltaLia.Strategy.Trade trade in tradesToReturn)
					selectedTrades.Add(trade);
			}

			return this.selectedTrades;
		}

		private Strategy.TradeCollection GetSelectedTrades()
		{
			// Picks one of nine collections from the two filters, for example Short with Losing
			// gives ShortTrades.LosingTrades.
			LongShort selectedLongShort = (LongShort)cboLongShort.SelectedItem;
			WinningLosing selectedWinningLosing = (WinningLosing)cboWinningLosing.SelectedItem;
			if (selectedLongShort == LongShort.All && selectedWinningLosing == WinningLosing.All)
				return systemPerformance.AllTrades;
			else if (selectedLongShort == LongShort.All && (selectedWinningLosing == WinningLosing.Winning))
				return systemPerformance.AllTrades.WinningTrades;
			else if (selectedLongShort == LongShort.All && (selectedWinningLosing == WinningLosing.Losing))
				return systemPerformance.AllTrades.LosingTrades;
			else if ((selectedLongShort == LongShort.Long) && (selectedWinningLosing == WinningLosing.All))
				return systemPerformance.LongTrades;
			else if ((selectedLongShort == LongShort.Long) && (selectedWinningLosing == WinningLosing.Winning))
				return systemPerformance.LongTrades.WinningTrades;
			else if ((selectedLongShort == LongShort.Long) && (selectedWinningLosing == WinningLosing.Losing))
				return systemPerformance.LongTrades.LosingTrades;
			else if ((selectedLongShort == LongShort.Short) && (selectedWinningLosing == WinningLosing.All))
				return systemPerformance.ShortTrades;
			else if ((selectedLongShort == LongShort.Short) && (selectedWinningLosing == WinningLosing.Winning))
				return systemPerformance.ShortTrades.WinningTrades;
			else if ((selectedLongShort == LongShort.Short) && (selectedWinningLosing == WinningLosing.Losing))
				return systemPerformance.ShortTrades.LosingTrades;
			
			return null;
		}
		
		private string GetXDescription()
		{
			GraphType selectedGraphType = GetSelectedGraphType();
			switch(selectedGraphType)
			{
				case GraphType.CumulatedProfit:
					return "Date";				
				case GraphType.DrawDown:
					return "Date";
				case GraphType.Distribution:
					return "Distribution (" + GetDistribXScale().ToString() + ")";
				case GraphType.DailyNetProfit:
					return "Date";
				case GraphType.WeeklyNetProfit:
					return "Week";
				case GraphType.MonthlyNetProfit:
					return "Month";
				case GraphType.EntryEfficiency:
					return "Trade Number";
				case GraphType.ExitEfficiency:
					return "Trade Number";
				case GraphType.MAE:
					return "Adverse Excursion ($)";
				case GraphType.MFE:
					return "Favorable Excursion ($)";
				case GraphType.TotalEfficiency:
					return "Trade Number";
				case GraphType.TradesPL:
					return "Trade Number";
				default:
					throw new System.ApplicationException("unknown GraphType");
			}	
		}
		
		private string GetYDescription()
		{
			GraphType selectedGraphType = GetSelectedGraphType();
			string unit_ = "";
			// The y caption's unit suffix follows GetYAxisUnitToDisplay, so the fixed-unit graphs
			// show the unit they really plot.
			if (GetYAxisUnitToDisplay() == VeltaLia.Strategy.PerformanceUnit.Currency)
				unit_ = " ($)";
			else if (GetYAxisUnitToDisplay() == VeltaLia.Strategy.PerformanceUnit.Percent)
				unit_ = " (%)";
			else
				unit_ = " (Points)";
			switch(selectedGraphType)
			{
				case GraphType.CumulatedProfit:
					return "Profit/Loss" + unit_;
				case GraphType.DrawDown:
					return "Draw Down" + unit_;
				case GraphType.Distribution:
					return "Cumulative Profit ($)";
				case GraphType.DailyNetProfit:
					return "Profit/Loss" + unit_;
				case GraphType.WeeklyNetProfit:
					return "Profit/Loss" + unit_;
				case GraphType.MonthlyNetProfit:
					return "Profit/Loss" + unit_;
				case GraphType.EntryEfficiency:
					return "Efficiency (%)";
				case GraphType.ExitEfficiency:
					return "Efficiency (%)"; 
				case GraphType.MAE:
					return "Profit/Loss" + unit_;
				case GraphType.MFE:
					return "Profit/Loss" + unit_;
				case GraphType.TotalEfficiency:
					return "Efficiency (%)";
				case GraphType.TradesPL:
					return "Profit/Loss" + unit_;
				default:
					throw new System.ApplicationException("unknown GraphType");
			}
		}

		/// <summary>
		/// Returns the unit of the y-axis: percentage for the efficiency graphics, currency for the period and
		/// distribution graphics and the selected unit for the others.
		/// </summary>
		private VeltaLia.Strategy.PerformanceUnit GetYAxisUnitToDisplay()
		{
			GraphType selectedGraphType = GetSelectedGraphType();
			if (selectedGraphType == GraphType.EntryEfficiency || selectedGraphType == GraphType.ExitEfficiency || selectedGraphType == GraphType.TotalEfficiency)
				return VeltaLia.Strategy.PerformanceUnit.Percent;
			else if (selectedGraphType == GraphType.DailyNetProfit || selectedGraphType == GraphType.WeeklyNetProfit ||
				selectedGraphType == GraphType.MonthlyNetProfit || selectedGraphType == GraphType.Distribution)
				return VeltaLia.Strategy.PerformanceUnit.Currency;
			else
				return unit;
		}
		
		private System.Drawing.Point[]  GetUpTriangle(int x, int y)
		{
			// A 6-pixel-wide triangle pointing up, with its tip 3 pixels above (x, y). The fourth
			// point repeats the first to close the outline.
			System.Drawing.Point[] upTriangle = new System.Drawing.Point[4];
			upTriangle[0].X = x	;
			upTriangle[0].Y = y - 3;
			upTriangle[1].X = x + 3;
			upTriangle[1].Y = y + 3;
			upTriangle[2].X = x - 3;
			upTriangle[2].Y = y + 3;
			upTriangle[3].X = x		;
			upTriangle[3].Y = y - 3;
			return upTriangle;
		}

		private System.Drawing.Point[]  GetDownTriangle(int x, int y)
		{
			// The mirror image of GetUpTriangle, with its tip 3 pixels below (x, y).
			System.Drawing.Point[] upTriangle = new System.Drawing.Point[4];
			upTriangle[0].X = x		;
			upTriangle[0].Y = y + 3;
			upTriangle[1].X = x - 3;
			upTriangle[1].Y = y - 3;
			upTriangle[2].X = x + 3;
			upTriangle[2].Y = y - 3;
			upTriangle[3].X = x		;
			upTriangle[3].Y = y + 3;
			return upTriangle;
		}

		private void OnGraphMouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
            // Nothing to report before the first paint or when the filtered trades are empty.
            if (tradeColl == null) return;

            int tradeCount = tradeColl.Count;
            if (tradeCount == 0) return;

            int nearestBarNr;
            double distance;
            // GetNearestTrade returns a trade only for per-trade graphs. For other graphs it
            // returns null, and the method leaves without changing the tooltip.
            VeltaLia.Strategy.Trade trade = GetNearestTrade(e.X, e.Y, out nearestBarNr, out distance);

            if (trade == null)
                return;

            GraphType selectedGraphType = GetSelectedGraphType();
            String text = "";
            switch (selectedGraphType)
            {
                case GraphType.CumulatedProfit:
                    text += "Profit: " + FormatYLabelCurPerPoi(yValues[nearestBarNr]);
                    // For graphs drawn by index, xValues holds a single element, the average
                    // computed in PaintNow.
                    text += "\nAverage: " + FormatYLabelCurPerPoi(xValues[0]);
                    break;
                case GraphType.Distribution:
                    text += "Profit: " + FormatYLabelCurPerPoi(yValues[nearestBarNr]);
                    break;
                case GraphType.DrawDown:
                    text += "Draw Down: " + FormatYLabelCurPerPoi(yValues[nearestBarNr]);
                    text += "\nAverage: " + FormatYLabelCurPerPoi(xValues[0]);
                    break;
                // For MAE and MFE the arrays are swapped: yValues holds the excursion on the
                // horizontal axis and xValues the absolute profit on the vertical axis.
                case GraphType.MAE:
                    text += "Trade Number: " + (trade.TradeNumber + 1).ToString();
                    text += "\nFrom: " + trade.EntryExecution.Time.ToString(VeltaLia.Cbi.Globals.CurrentCulture.DateTimeFormat.ShortDatePattern);
                    text += "\nTo: " + trade.ExitExecution.Time.ToString(VeltaLia.Cbi.Globals.CurrentCulture.DateTimeFormat.ShortDatePattern);
                    text += "\nMAE: $" + Chart.ChartControl.FormatYValue(yValues[nearestBarNr]);
                    text += (trade.profitPercent >= 0 ? "\nProfit: " : "\nLoss: ") + FormatYLabelCurPerPoi(xValues[nearestBarNr]);
                    break;
                case GraphType.MFE:
                    text += "Trade Number: " + (trade.TradeNumber + 1).ToString();
                    text += "\nFrom: " + trade.EntryExecution.Time.ToString(VeltaLia.Cbi.Globals.CurrentCulture.DateTimeFormat.ShortDatePattern);
                    text += "\nTo: " + trade.ExitExecution.Time.ToString(VeltaLia.Cbi.Globals.CurrentCulture.DateTimeFormat.ShortDatePattern);
                    text += "\nMFE: $" + Chart.ChartControl.FormatYValue(yValues[nearestBarNr]);
                    text += (trade.profitPercent >= 0 ? "\nProfit: " : "\nLoss: ") + FormatYLabelCurPerPoi(xValues[nearestBarNr]);
                    break;
                case GraphType.EntryEfficiency:
                    text += "Trade Number: " + (trade.TradeNumber + 1).ToString();
                    text += "\nFrom: " + trade.EntryExecution.Time.ToString(VeltaLia.Cbi.Globals.CurrentCulture.DateTimeFormat.ShortDatePattern);
                    text += "\nTo: " + trade.ExitExecution.Time.ToString(VeltaLia.Cbi.Globals.CurrentCulture.DateTimeFormat.ShortDatePattern);
                    text += "\nEfficiency: " + FormatYLabelCurPerPoi(yValues[nearestBarNr]);
                    text += "\nAverage: " + FormatYLabelCurPerPoi(xValues[0]);
                    break;
                case GraphType.ExitEfficiency:
                    text += "Trade Number: " + (trade.TradeNumber + 1).ToString();
                    text += "\nFrom: " + trade.EntryExecution.Time.ToString(VeltaLia.Cbi.Globals.CurrentCulture.DateTimeFormat.ShortDatePattern);
                    text += "\nTo: " + trade.ExitExecution.Time.ToString(VeltaLia.Cbi.Globals.CurrentCulture.DateTimeFormat.ShortDatePattern);
                    text += "\nEfficiency: " + FormatYLabelCurPerPoi(yValues[nearestBarNr]);
                    text += "\nAverage: " + FormatYLabelCurPerPoi(xValues[0]);
                    break;
                case GraphType.TotalEfficiency:
                    text += "Trade Number: " + (trade.TradeNumber + 1).ToString();
                    text += "\nFrom: " + trade.EntryExecution.Time.ToString(VeltaLia.Cbi.Globals.CurrentCulture.DateTimeFormat.ShortDatePattern);
                    text += "\nTo: " + trade.ExitExecution.Time.ToString(VeltaLia.Cbi.Globals.CurrentCulture.DateTimeFormat.ShortDatePattern);
                    text += "\nEfficiency: " + FormatYLabelCurPerPoi(yValues[nearestBarNr]);
                    text += "\nAverage: " + FormatYLabelCurPerPoi(xValues[0]);
                    break;
                case GraphType.TradesPL:
                    text += "Trade Number: " + (trade.TradeNumber + 1).ToString();
                    text += "\nFrom: " + trade.EntryExecution.Time.ToString(VeltaLia.Cbi.Globals.CurrentCulture.DateTimeFormat.ShortDatePattern);
                    text += "\nTo: " + trade.ExitExecution.Time.ToString(VeltaLia.Cbi.Globals.CurrentCulture.DateTimeFormat.ShortDatePattern);
                    text += (trade.profitPercent >= 0 ? "\nProfit: " : "\nLoss: ") + FormatYLabelCurPerPoi(yValues[nearestBarNr]);
                    text += "\nAverage: " + FormatYLabelCurPerPoi(xValues[0]);
                    break;
                case GraphType.DailyNetProfit:
                    text += "Profit: " + FormatYLabelCurPerPoi(yValues[nearestBarNr]);
                    break;
                case GraphType.MonthlyNetProfit:
                    text += "Profit: " + FormatYLabelCurPerPoi(yValues[nearestBarNr]);
                    break;
                case GraphType.WeeklyNetProfit:
                    text += "Profit: " + FormatYLabelCurPerPoi(yValues[nearestBarNr]);
                    break;
                default:
                    throw new System.ApplicationException("unknown PerformanceUnit !");
            }
            // The tooltip shows only within 10 pixels of the point. New text is set only while the
            // tooltip is inactive, so it keeps its first text until the pointer moves away.
            if (distance < 10)
            {
                if (!toolTip.Active)
                    toolTip.SetToolTip(this.pnlGraph, text);
                toolTip.Active = true;
            }
            else
            {
                toolTip.Active = false;
            }
		}
		
		private void PaintNow(System.Drawing.Graphics graphics, System.Drawing.Rectangle bounds)
		{
			// An empty selection is detected when the relevant collection's MinDate still equals
			// Globals.MinDate. Then nothing is drawn, not even the background.
			if (systemPerformance.AllTrades.TradesPerformance.MinDate == VeltaLia.Cbi.Globals.MinDate) return;
			if ( (LongShort)cboLongShort.SelectedItem == LongShort.Long && 
				systemPerformance.LongTrades.TradesPerformance.MinDate == VeltaLia.Cbi.Globals.MinDate) return;
			if ( (LongShort)cboLongShort.SelectedItem == LongShort.Short &&
				systemPerformance.ShortTrades.TradesPerformance.MinDate == VeltaLia.Cbi.Globals.MinDate) return;
			
			GraphType currentGraph = GetSelectedGraphType();
			// Throws on an unrecognised time-base selection before anything is drawn.
			GetDistribCompareVal();
			//xTicksCount for the adjustment of the width of the graphic.
			int xTicksCount = GetDrawingCashSize();
			//retrieve the TradesCollection to display based on the selected properties.
			object[] graphicCache;
            // tradeColl and selectedTrades refer to the same copy from here on, which is why the
            // loop below mixes them.
            tradeColl = GetSelectedTradeCollection(out graphicCache, xTicksCount);
			
			double xMaxVal = 0;
			double xMinVal = 0;
			yMaxVal = 0;
			double yMinVal = 0;

			// Per-trade and cumulative graphs walk the trades one by one; the period and
			// distribution graphs walk grouped totals in the else branch.
			if (currentGraph != GraphType.DailyNetProfit && currentGraph != GraphType.WeeklyNetProfit &&
				currentGraph != GraphType.MonthlyNetProfit && currentGraph != GraphType.Distribution)
			{
				//calculate the min and max values of the graphic
				//yValues are the height-coordinates which have to be visualized with the individual points.
				for (int i = 0; i < tradeColl.Count; i++)
				{
					double x = 0;
					double y = 0;
					// cumProfit and drawdown are indexed by the integer value of the displayed
					// unit.
					if (currentGraph == GraphType.CumulatedProfit)
						{ y = tradeColl[i].cumProfit[(int)GetYAxisUnitToDisplay()]; }
					else if (currentGraph == GraphType.DrawDown)
						{ y = tradeColl[i].drawdown[(int)GetYAxisUnitToDisplay()]; }
					else if (currentGraph == GraphType.EntryEfficiency)
					{
						// Entry efficiency is the share of the bar range left above a long entry,
						// or below a short entry. Long entry at 102 with max 110 and min 100 gives
						// (110 − 102) / 10 = 0.8. A zero range counts as 1.
						VeltaLia.Strategy.Trade tempTrade = selectedTrades[i];
						if (tempTrade.EntryExecution.MaxPrice == tempTrade.EntryExecution.MinPrice)
							y = (double)1;
						else if (tempTrade.EntryExecution.MarketPosition == MarketPosition.Long)
							y = (tempTrade.EntryExecution.MaxPrice - tempTrade.EntryExecution.Price) / (tempTrade.EntryExecution.MaxPrice - tempTrade.EntryExecution.MinPrice);
						else
							y = (tempTrade.EntryExecution.Price - tempTrade.EntryExecution.MinPrice) / (tempTrade.EntryExecution.MaxPrice - tempTrade.EntryExecution.MinPrice);
						//toPaint2: check if trade is winning.
						//toPaint3: check if entryposition was long or short. Long => arrow up, else arrow down.
						((bool[])graphicCache[2])[i] = tradeColl[i].profitPercent >= 0 ? true : false;
						((bool[])graphicCache[3])[i] = (tradeColl[i].EntryExecution.MarketPosition == MarketPosition.Long) ? true : false;
					}
					else if (currentGraph == GraphType.ExitEfficiency)
					{
						// Exit efficiency for a long trade: an exit at 108 with max 110 and min
						// 100 gives (108 − 100) / 10 = 0.8.
						VeltaLia.Strategy.Trade tempTrade = selectedTrades[i];
						if (tempTrade.EntryExecution.MaxPrice == tempTrade.EntryExecution.MinPrice)
							y = (double)1;
						else if (tempTrade.EntryExecution.MarketPosition == MarketPosition.Long)
							y = (tempTrade.ExitExecution.Price - tempTrade.EntryExecution.MinPrice) / (tempTrade.EntryExecution.MaxPrice - tempTrade.EntryExecution.MinPrice);
						else
							y = (tempTrade.EntryExecution.MaxPrice - tempTrade.ExitExecution.Price) / (tempTrade.EntryExecution.MaxPrice - tempTrade.EntryExecution.MinPrice);
						((bool[])graphicCache[2])[i] = tradeColl[i].profitPercent >= 0 ? true : false;
						((bool[])graphicCache[3])[i] = (tradeColl[i].EntryExecution.MarketPosition == MarketPosition.Long) ? true : false;
					}
					else if (currentGraph == GraphType.MAE)
					{
						// MAE pairs the first element of the trade's mae array as x with the
						// absolute profit in the displayed unit as y. MFE below does the same with
						// mfe.
						x = tradeColl[i].mae[0];
						if (GetYAxisUnitToDisplay() == VeltaLia.Strategy.PerformanceUnit.Currency)
							y = Math.Abs(tradeColl[i].profitCurrency);
						else if (GetYAxisUnitToDisplay() == VeltaLia.Strategy.PerformanceUnit.Percent)
							y = Math.Abs(tradeColl[i].profitPercent);
						else if(GetYAxisUnitToDisplay() == VeltaLia.Strategy.PerformanceUnit.Points)
							y = Math.Abs(tradeColl[i].profitPoints);
						((bool[])graphicCache[2])[i] = tradeColl[i].profitPercent >= 0 ? true : false;
						((bool[])graphicCache[3])[i] = (tradeColl[i].EntryExecution.MarketPosition == MarketPosition.Long) ? true : false;
					}
					else if (currentGraph == GraphType.MFE)
					{
						x = tradeColl[i].mfe[0];
						if (GetYAxisUnitToDisplay() == VeltaLia.Strategy.PerformanceUnit.Currency)
							y = Math.Abs(tradeColl[i].profitCurrency);
						else if (GetYAxisUnitToDisplay() == VeltaLia.Strategy.PerformanceUnit.Percent)
							y = Math.Abs(tradeColl[i].profitPercent);
						else if(GetYAxisUnitToDisplay() == VeltaLia.Strategy.PerformanceUnit.Points)
							y = Math.Abs(tradeColl[i].profitPoints);
						((bool[])graphicCache[2])[i] = tradeColl[i].profitPercent >= 0 ? true : false;
						((bool[])graphicCache[3])[i] = (tradeColl[i].EntryExecution.MarketPosition == MarketPosition.Long) ? true : false;
					}
					else if (currentGraph == GraphType.TotalEfficiency)
					{
						// Total efficiency for a long trade: entry 102 and exit 108 over a range
						// of 10 gives 0.6.
						VeltaLia.Strategy.Trade tempTrade = selectedTrades[i];
						if (tempTrade.EntryExecution.MaxPrice == tempTrade.EntryExecution.MinPrice)
							y = 1d;
						else if (tempTrade.EntryExecution.MarketPosition == MarketPosition.Long)
							y = (tempTrade.ExitExecution.Price - tempTrade.EntryExecution.Price) / (tempTrade.EntryExecution.MaxPrice - tempTrade.EntryExecution.MinPrice);
						else
							y = (tempTrade.EntryExecution.Price - tempTrade.ExitExecution.Price) / (tempTrade.EntryExecution.MaxPrice - tempTrade.EntryExecution.MinPrice);
						((bool[])graphicCache[2])[i] = tradeColl[i].profitPercent >= 0 ? true : false;
						((bool[])graphicCache[3])[i] = (tradeColl[i].EntryExecution.MarketPosition == MarketPosition.Long) ? true : false;
					}
					else if (currentGraph == GraphType.TradesPL)
					{
						// Currency and points profits are multiplied by quantity; the percent
						// profit is used as is.
						VeltaLia.Strategy.Trade tempTrade = selectedTrades[i];
						if (GetYAxisUnitToDisplay() == VeltaLia.Strategy.PerformanceUnit.Currency)
							y = tempTrade.profitCurrency*tempTrade.Quantity;
						else if (GetYAxisUnitToDisplay() == VeltaLia.Strategy.PerformanceUnit.Percent)
							y = tempTrade.profitPercent;
						else if (GetYAxisUnitToDisplay() == VeltaLia.Strategy.PerformanceUnit.Points)
							y = tempTrade.profitPoints*tempTrade.Quantity;
						else
							throw new System.ApplicationException("unknown PerformanceUnit !");
						((bool[])graphicCache[2])[i] = (tradeColl[i].profitPercent >= 0d) ? true : false;
						((bool[])graphicCache[3])[i] = (tradeColl[i].EntryExecution.MarketPosition == MarketPosition.Long) ? true : false;
					}
					else if (currentGraph == GraphType.Distribution)
					{
						x = tradeColl[i].mae[0];
						if (GetYAxisUnitToDisplay() == VeltaLia.Strategy.PerformanceUnit.Currency)
							y = Math.Abs(tradeColl[i].profitCurrency);
						else if (GetYAxisUnitToDisplay() == VeltaLia.Strategy.PerformanceUnit.Percent)
							y = Math.Abs(tradeColl[i].profitPercent);
						else if(GetYAxisUnitToDisplay() == VeltaLia.Strategy.PerformanceUnit.Points)
							y = Math.Abs(tradeColl[i].profitPoints);
						((bool[])graphicCache[2])[i] = tradeColl[i].profitPercent >= 0 ? true : false;
						((bool[])graphicCache[3])[i] = (tradeColl[i].EntryExecution.MarketPosition == MarketPosition.Long) ? true : false;
					}
					
					//set the range of the x values.
					xMinVal				= Math.Min(xMinVal, x);
					// The x range always includes 0, because both bounds start at 0.
					xMaxVal				= Math.Max(xMaxVal, x);

					//set values for Graphic
					if (currentGraph != GraphType.CumulatedProfit && currentGraph != GraphType.DrawDown)
					{
						// Cumulative and drawdown values widen the y range inside the day-filling
						// loop below instead.
						yMinVal				= Math.Min(yMinVal, y);
						yMaxVal				= Math.Max(yMaxVal, y);
					}
					
					//for cumulated profit and draw down every day between the first and the last trade gets a value:
					//the days up to the exit of the next trade get the value of this trade.
					if (currentGraph == GraphType.CumulatedProfit || currentGraph == GraphType.DrawDown)
					{
						// Each trade's value fills the day slots from its exit day up to the next
						// trade's exit day. Minimum date 1 Jan with exits on 1, 3 and 4 Jan gives
						// an array of 5: slots 1–2 take trade 0, slot 3 trade 1 and slot 4 trade
						// 2. Slot 0 stays 0.
						int relevantPoint;
						if (i!= selectedTrades.Count-1)
							relevantPoint = (int)(selectedTrades[i+1].ExitExecution.Time.Date - selectedTrades.TradesPerformance.MinDate.Date).TotalDays + 1;
						else
							relevantPoint = ((double[])graphicCache[1]).Length;
						int endPoint = relevantPoint;
						for(int j=(int)((selectedTrades[i].ExitExecution.Time.Date - selectedTrades.TradesPerformance.MinDate.Date).TotalDays + 1); j < endPoint; j++)
						{
							((double[])graphicCache[1])[j] = y;
							yMinVal = Math.Min(yMinVal, y);
							yMaxVal = Math.Max(yMaxVal, y);
						}
					}
					else if (currentGraph == GraphType.EntryEfficiency || currentGraph == GraphType.ExitEfficiency ||
						currentGraph == GraphType.TotalEfficiency || currentGraph == GraphType.TradesPL)
					{
						((double[])graphicCache[1])[i] = y;
					}
					else if (currentGraph == GraphType.MAE || currentGraph == GraphType.MFE || currentGraph == GraphType.Distribution)
					{
						((double[])graphicCache[1])[i] = x;
						((double[])graphicCache[4])[i] = y;
					}
					else
						throw new System.ApplicationException("unknown GraphType !");
				}
			}
			else
			{
				// Period and distribution graphs take one value per group. graphValTotalsCount is
				// the next cache slot to write.
				int	graphValTotalsCount = 0;
                IDictionary gvTotalsCol = null;
				switch(currentGraph)
				{
					case GraphType.DailyNetProfit:
						gvTotalsCol = GetSelectedTrades().ByDay;
						break;
					case GraphType.WeeklyNetProfit:
						gvTotalsCol = GetSelectedTrades().ByWeek;
						break;
					case GraphType.MonthlyNetProfit:
						gvTotalsCol = GetSelectedTrades().ByMonth;
						break;
					case GraphType.Distribution:
						if (GetDistribXScale() == DistribXScale.HalfHourly)
						{
							if (GetDistribCompareVal() == DistribCompareVal.ExitTime)
								gvTotalsCol = GetSelectedTrades().ByHalfHour;
							else
								gvTotalsCol = GetSelectedTrades().ByHalfHourEntry;
						}
						else if (GetDistribXScale() == DistribXScale.Hourly)
						{
							if (GetDistribCompareVal() == DistribCompareVal.ExitTime)
								gvTotalsCol = GetSelectedTrades().ByHour;
							else
								gvTotalsCol = GetSelectedTrades().ByHourEntry;
						}
						else if (GetDistribXScale() == DistribXScale.DayOfWeek)
						{
							if (GetDistribCompareVal() == DistribCompareVal.ExitTime)
								gvTotalsCol = GetSelectedTrades().ByDayOfWeek;
							else
								gvTotalsCol = GetSelectedTrades().ByDayOfWeekEntry;
						}
						break;
					default:
						throw new System.ApplicationException("unknown GraphType !");
				}
				
                // Begins at Globals.MaxDate so the first key seen becomes the reference date for
                // week and month positions.
                DateTime tradStartDate = VeltaLia.Cbi.Globals.MaxDate;
		
				foreach (DictionaryEntry t in gvTotalsCol)
				{
					//earliest date seen so far, for the period graphs
					if (currentGraph != GraphType.Distribution && (DateTime)t.Key < tradStartDate)
						tradStartDate = (DateTime)t.Key;

					VeltaLia.Strategy.TradeCollection trades = (VeltaLia.Strategy.TradeCollection)t.Value;
					
					// Distribution buckets are written to consecutive slots in dictionary order.
					if (currentGraph == GraphType.Distribution)
					{
						double profit = trades.TradesPerformance.GrossProfit + trades.TradesPerformance.GrossLoss;
						yMinVal = Math.Min(yMinVal, profit);
						yMaxVal = Math.Max(yMaxVal, profit);
						((double[])graphicCache[1])[graphValTotalsCount] = profit;
						++graphValTotalsCount;						
					}
					else
					{
						// Daily/Monthly/Weekly
						DateTime dt = (DateTime)t.Key;
						if (currentGraph == GraphType.DailyNetProfit)
						{			
							// Skips empty days. The slot advances until the first trade date plus
							// that many days reaches the key, so a key three days after the first
							// trade lands in slot 3.
							while (GetSelectedTrades().TradesPerformance.MinDate.AddDays(graphValTotalsCount) < dt)			
								graphValTotalsCount++;
						}
						else if (currentGraph == GraphType.WeeklyNetProfit)
						{
							// Counts 7-day steps from the reference date until the key is reached,
							// capped below xTicksCount. The slot moves only forward.
							int index = 0;
							for (; tradStartDate.AddDays(7 * index) < (DateTime)t.Key; index++)
							{
								if (index + 1 >= xTicksCount)
									break;
							}

							if (graphValTotalsCount < index && index < xTicksCount)
								graphValTotalsCount = index;
						}
						else if (currentGraph == GraphType.MonthlyNetProfit)
						{
							// The same as the weekly case, but in whole months from the reference
							// date.
							int index = 0;
							for (; tradStartDate.AddMonths(index) < (DateTime)t.Key; index++)
							{
								if (index + 1 >= xTicksCount)
                                    break;
							}
							
							if (graphValTotalsCount < index && index < xTicksCount)
								graphValTotalsCount = index;
						}
						
						// A period's value is the sum of its gross profit and gross loss.
						double profit = trades.TradesPerformance.GrossProfit + trades.TradesPerformance.GrossLoss;
						yMinVal = Math.Min(yMinVal, profit);
						yMaxVal = Math.Max(yMaxVal, profit);
						((double[])graphicCache[1])[graphValTotalsCount] = profit;
						++graphValTotalsCount;
					}
				}
			}
			
			// check if the values have both signs
			bool posNeg = false;
			// posNeg is true only when the y range spans both signs; only then is the dashed zero
			// line drawn.
			if ((yMaxVal >=0 && yMinVal >= 0) || (yMaxVal <=0 && yMinVal <= 0))
                posNeg = false;
            else
                posNeg = true;

			// Clears the whole graphics surface with the panel colour, so print and image output
			// also start from that colour.
			graphics.Clear(pnlGraph.BackColor);

			// height below the x-axis used by the ticks and labels
			int x_axistopleft = axisTicklen + (int) (axisFont.GetHeight() * 1.5);
			// axisHeight is the pixel height available for the y range. front_bottom is the pixel
			// row of yMinVal. Values map to front_bottom − (v − yMin) / (yMax − yMin) ×
			// axisHeight.
			int axisHeight = bounds.Height - x_axistopleft - marginBottom - marginTop - marginCanvasBottom - marginCanvasTop - (int) axisPen.Width - (int) axisInactivePen.Width;
			int front_bottom = (bounds.Y + bounds.Height) - x_axistopleft - marginBottom - (int) axisPen.Width - marginCanvasBottom;
			
			//calculate the Scale of the y-Axis based on the maximum and minimum appearing y-value.
			double yStepVal	= Chart.ChartPanel.GetYAxisStepSize(yMinVal, yMaxVal, bounds.Height - marginBottom - marginTop - x_axistopleft, axisFont, 0);

			// An unusable step size leaves the cleared surface without axes or data.
			if (Double.IsNaN(yStepVal) || Double.IsInfinity(yStepVal))
				return;

			//adjust the y-Axis.
			String adjustedYMaxString	= "";
			// Starting from yMinVal rounded to the step, adjustedYMax climbs by whole steps until
			// it passes yMaxVal. Its label and the minimum's label set the width reserved for y
			// labels.
			double adjustedYMax			= MasterInstrument.RoundPrice(yMinVal, yStepVal);
			
			String adjustedYMinString	= "";
			double adjustedYMin			= MasterInstrument.RoundPrice(yMinVal, yStepVal);
			
			while (adjustedYMax <= yMaxVal)
			    adjustedYMax			+= yStepVal;

			adjustedYMaxString			= FormatYLabelCurPerPoi(adjustedYMax + 0.0100);
			adjustedYMinString			= FormatYLabelCurPerPoi(adjustedYMin + 0.0100);
			
			//calculate the with of the longest y-Axis label.
			int y_axislabelwidth_	= (int) Math.Max(graphics.MeasureString(adjustedYMinString,	axisFont).Width, graphics.MeasureString(adjustedYMaxString,	axisFont).Width) + axisTicklen;
			// Height of one line of axis text, used to place the x caption.
			int x_axislabelheight_	= (int) axisFont.GetHeight();
			
			//width of one x-axis step.
			double x_axisWidth = (double)(bounds.Width - (marginRight) - (marginLeft) - y_axislabelwidth_ - (double) axisPen.Width - (double) axisInactivePen.Width - (double) marginCanvasLeft - (double) marginCanvasRight) / Math.Max(xTicksCount, 1);
			// Step widths above 5 pixels are floored to whole pixels; narrower steps keep their
			// fraction so all xTicksCount steps still fit the axis.
			if (x_axisWidth > 5)
				x_axisWidth = Math.Floor(x_axisWidth);
			
			//calculate the coordinates of the axis-lines.
			int axis_left = marginLeft + bounds.X + y_axislabelwidth_;
			int axis_right = bounds.X + bounds.Width - marginRight;
			int axis_top = marginTop + bounds.Y;
			int axis_bottom = bounds.Y + bounds.Height - marginBottom - x_axistopleft;
			
			// The right and top frame lines use the inactive pen; the left (y) and bottom (x) axes
			// use axisPen.
			graphics.DrawLine(axisInactivePen, axis_right, axis_bottom, axis_right, axis_top);
			graphics.DrawLine(axisInactivePen, axis_right, axis_top, axis_left, axis_top);
			graphics.DrawLine(axisPen, axis_left, axis_top, axis_left, axis_bottom);
			graphics.DrawLine(axisPen, axis_left, axis_bottom, axis_right, axis_bottom);
			
			//draw y-Axis based on the calculated stepsize min and max values of the y-axis.
			double y_roundSteps = 0;
			y_roundSteps = MasterInstrument.RoundPrice(yMinVal, yStepVal);
			// Ticks start at yMinVal rounded to the step. Steps below yMinVal are skipped.
			// Example: yMin −100, yMax 300, axisHeight 200 puts the 0 tick 50 pixels above
			// front_bottom.
			while (y_roundSteps <= yMaxVal)
			{
				if (y_roundSteps >= yMinVal)
				{
				    graphics.DrawLine
                    (
				        axisPen,
                        y_axislabelwidth_ + bounds.X + marginLeft - axisTicklen,
                        (int) (front_bottom - ((y_roundSteps - yMinVal) / Math.Max(0.000001, yMaxVal - yMinVal) * axisHeight)),
                        y_axislabelwidth_ + bounds.X + marginLeft,
                        (int) (front_bottom - ((y_roundSteps - yMinVal) / Math.Max(0.000001, yMaxVal - yMinVal) * axisHeight))
                    );

					// The label is right-aligned against the tick and centred vertically on it.
					string text = FormatYLabelCurPerPoi(y_roundSteps);

		            graphics.DrawString(text, axisFont, axisBrush, y_axislabelwidth_ + bounds.X + marginLeft - axisTicklen, (int) (front_bottom - ((y_roundSteps - yMinVal) / Math.Max(0.000001, yMaxVal - yMinVal) * axisHeight)) - (int) (axisFont.GetHeight() / 2f), axisYStringFormat);
					
					if (HorizontalGridLines)
					{
						graphics.DrawLine
						(
							HorizontalGridLinesPen,
							y_axislabelwidth_ + bounds.X + marginLeft + (int) axisPen.Width,
							(int) (front_bottom - ((y_roundSteps - yMinVal) / Math.Max(0.000001, yMaxVal - yMinVal) * axisHeight)),
							bounds.X + bounds.Width - marginRight - (int) axisInactivePen.Width,
							(int) (front_bottom - ((y_roundSteps - yMinVal) / Math.Max(0.000001, yMaxVal - yMinVal) * axisHeight))
						);
					}
				}
				y_roundSteps += yStepVal;
			}

			//calculate and draw the x/date-Axis.
			if (currentGraph == GraphType.CumulatedProfit || currentGraph == GraphType.DrawDown || currentGraph == GraphType.DailyNetProfit)
			{
				// Line graphs and daily bars get one position per calendar day, x_axisWidth apart,
				// starting one step right of the y-axis.
				int x_axislinebegin				= (bounds.X + marginLeft + y_axislabelwidth_ + (int) axisPen.Width);
				int x_axislineend				= (bounds.X + bounds.Width - marginRight - (int) axisInactivePen.Width);
				int x_wholeAxisWidth			= (x_axislineend - x_axislinebegin);
				int x_dashWidth					= (int)(x_wholeAxisWidth / (xTicksCount * 1.5));
				int drawingloopindex			= 1;
				
				//x coordinate of the last drawn label, used to prevent overlapping labels.
				int x_tmp						= bounds.X;

				// A date is labelled only when its position is at least 1.5 label widths right of
				// the last label and its label stays clear of the right margin.
				for (DateTime dt = (graphicCache[0] as VeltaLia.Strategy.TradeCollection).TradesPerformance.MinDate.Date; dt < ((VeltaLia.Strategy.TradeCollection)graphicCache[0]).TradesPerformance.MaxDate.Date; dt = dt.AddDays(1))
				{	
					int x_mark = (int)(y_axislabelwidth_ + (int) axisPen.Width + marginCanvasLeft + bounds.X + marginLeft + (drawingloopindex * x_axisWidth));
					String _day_mon_year_ = dt.ToString(VeltaLia.Cbi.Globals.CurrentCulture.DateTimeFormat.ShortDatePattern);
					
					//only draw the date if there's enough space available.
					if (x_tmp + (int)(1.5 * graphics.MeasureString(_day_mon_year_, axisFont).Width) < x_mark)
					{
						//check for overlapping:
						if (x_mark + (int)(0.75 * graphics.MeasureString(_day_mon_year_, axisFont).Width) < bounds.X + bounds.Width - marginRight - (int) axisPen.Width)
						{
                            //don't display the hash for period=1 day cause every day is displayed.
							if (currentGraph != GraphType.DailyNetProfit)
								graphics.DrawLine(axisPen, x_mark, bounds.Y + bounds.Height - marginBottom - x_axistopleft, x_mark, bounds.Y + bounds.Height - marginBottom - x_axistopleft + axisTicklen);
							if (VerticalGridLines)
								graphics.DrawLine(VerticalGridLinesPen, x_mark, marginTop + bounds.Y + (int) axisInactivePen.Width, x_mark, bounds.Y + bounds.Height - x_axistopleft - marginBottom - (int) axisPen.Width);
							
							//shifting left for the bars
							if (currentGraph == GraphType.DailyNetProfit)
								x_mark -= (int) (x_dashWidth * 0.75);
							
							// x_tmp records where the last label was drawn, which drives the
							// spacing test for the next date.
							graphics.DrawString(_day_mon_year_, axisFont, axisBrush, x_mark, bounds.Y + bounds.Height - marginBottom - x_axistopleft + axisTicklen, axisXStringFormat);
							x_tmp = x_mark;
						}
					}
					
					drawingloopindex++;
				}
			}
			else if (currentGraph == GraphType.WeeklyNetProfit)
			{
				int x_axislinebegin				= (bounds.X + marginLeft + y_axislabelwidth_ + (int) axisPen.Width);
				int x_axislineend				= (bounds.X + bounds.Width - marginRight - (int) axisInactivePen.Width);
				int x_wholeAxisWidth			= (x_axislineend - x_axislinebegin);
				int x_dashWidth					= (int)(x_wholeAxisWidth / (xTicksCount * 1.5));
				int drawingloopindex			= 1;
				
				//x coordinate of the last drawn label, used to prevent overlapping labels.
				int x_tmp						= bounds.X;

				// The same spacing rules with one position per 7 days and a "week/year" label from
				// Globals.GetCalendarWeek.
				for (DateTime dt = (graphicCache[0] as VeltaLia.Strategy.TradeCollection).TradesPerformance.MinDate.Date; dt < ((VeltaLia.Strategy.TradeCollection)graphicCache[0]).TradesPerformance.MaxDate.Date; dt = dt.AddDays(7))
				{	
					int x_mark = (int)(y_axislabelwidth_ + (int) axisPen.Width + marginCanvasLeft + bounds.X + marginLeft + (drawingloopindex * x_axisWidth));
					String _calendarWeek =  Globals.GetCalendarWeek(dt) + "/" + dt.Year;
					
					//only draw the week if there's enough space available.
					if (x_tmp + (int)(1.5 * graphics.MeasureString(_calendarWeek, axisFont).Width) < x_mark)
					{
						//check for overlapping:
						if (x_mark + (int)(0.75 * graphics.MeasureString(_calendarWeek, axisFont).Width) < bounds.X + bounds.Width - marginRight - (int) axisPen.Width)
						{
							if (VerticalGridLines)
								graphics.DrawLine(VerticalGridLinesPen, x_mark, marginTop + bounds.Y + (int) axisInactivePen.Width, x_mark, bounds.Y + bounds.Height - x_axistopleft - marginBottom - (int) axisPen.Width);
							
							//shifting left for the weeknumbers
							if (currentGraph == GraphType.WeeklyNetProfit)
								x_mark -= (int) (x_dashWidth * 0.75);
							
							graphics.DrawString(_calendarWeek, axisFont, axisBrush, x_mark, bounds.Y + bounds.Height - marginBottom - x_axistopleft + axisTicklen, axisXStringFormat);
							x_tmp = x_mark;
						}
					}
					
					drawingloopindex++;
				}
			}
			else if (currentGraph == GraphType.MonthlyNetProfit)
			{	
				//same as above but for every month instead of every week.
				int x_axislinebegin				= (bounds.X + marginLeft + y_axislabelwidth_ + (int) axisPen.Width);
				int x_axislineend				= (bounds.X + bounds.Width - marginRight - (int) axisInactivePen.Width);
				int x_wholeAxisWidth			= (x_axislineend - x_axislinebegin);
				int x_dashWidth					= (int)(x_wholeAxisWidth / (xTicksCount * 1.5));
				int drawingloopindex			= 1;
				int x_tmp						= bounds.X;
				// A fixed sample label sets the width used to space month labels.
				float monWidth					= graphics.MeasureString("88/8888", axisFont).Width;
				DateTime firstDate				= (graphicCache[0] as VeltaLia.Strategy.TradeCollection).TradesPerformance.MinDate.Date;
				DateTime lastDate				= (graphicCache[0] as VeltaLia.Strategy.TradeCollection).TradesPerformance.MaxDate.Date;
				
				// One position per month from the first trade's month through the last trade's
				// month, both inclusive.
				for (DateTime dt = new DateTime(firstDate.Year, firstDate.Month, 1); dt <= new DateTime(lastDate.Year, lastDate.Month, 1); dt = dt.AddMonths(1))
				{	
					int x_mark = (int)(y_axislabelwidth_ + (int) axisPen.Width + marginCanvasLeft + bounds.X + marginLeft + (drawingloopindex * x_axisWidth));
					
					// Month labels are shifted left by three quarters of a dash width. The label
					// is drawn only if it keeps 1.3 label widths from the previous one and stays
					// clear of the right edge.
					int x_monthlabeltoshow = x_mark - (int)(currentGraph == GraphType.MonthlyNetProfit ? (x_dashWidth * 0.75) : 0);
					
					if(x_tmp + (int)(1.3 * monWidth) < x_monthlabeltoshow && x_monthlabeltoshow + (int)(0.65 * monWidth) < bounds.X + bounds.Width - marginRight - (int) axisPen.Width)
					{
						if (VerticalGridLines)
							graphics.DrawLine(VerticalGridLinesPen, x_mark, marginTop + bounds.Y + (int) axisInactivePen.Width, x_mark, bounds.Y + bounds.Height - x_axistopleft - marginBottom - (int) axisPen.Width);
						String _mon_year = dt.Month.ToString() + "/" + dt.Year.ToString();
						graphics.DrawString(_mon_year, axisFont, axisBrush, x_monthlabeltoshow, bounds.Y + bounds.Height - marginBottom - x_axistopleft + axisTicklen, axisXStringFormat);
						x_tmp = x_monthlabeltoshow;
					}

					drawingloopindex++;
				}
			}
            // x axis values for the graphs by trade number
			else if (currentGraph == GraphType.EntryEfficiency || currentGraph == GraphType.ExitEfficiency ||
				currentGraph == GraphType.TotalEfficiency || currentGraph == GraphType.TradesPL)
			{
				int x_axislinebegin				= (bounds.X + marginLeft + y_axislabelwidth_ + (int) axisPen.Width);
				int x_axislineend				= (bounds.X + bounds.Width - marginRight - (int) axisInactivePen.Width);
				int x_wholeAxisWidth			= (x_axislineend - x_axislinebegin);

                // The widest trade number sets the label width. Labels are drawn every labelFreq
                // trades, never less than 1. With 200 trades on 800 pixels and 20-pixel labels,
                // the raw step is 200 / 26 ≈ 7.7 before rounding.
                int labelWidth = (int)graphics.MeasureString(System.Convert.ToString(xTicksCount), this.axisFont).Width;
                int labelFreq = Math.Max(1, (int)this.CalculateXAxisStepSize(0, xTicksCount, x_wholeAxisWidth, labelWidth));
                for (int i = 0; i < xTicksCount; i += labelFreq)
				{
					// Trade i sits at i / xTicksCount of the axis width and is labelled with i +
					// 1.
					int x_mark						= (int)(x_axislinebegin + ((double)i / Math.Max(0.000001, (double)xTicksCount) * x_wholeAxisWidth));
					String label					= System.Convert.ToString(i+1);
					
					graphics.DrawLine(axisPen, x_mark, bounds.Y + bounds.Height - marginBottom - x_axistopleft, x_mark, bounds.Y + bounds.Height - marginBottom - x_axistopleft + axisTicklen);

					if (VerticalGridLines)
						graphics.DrawLine(VerticalGridLinesPen, x_mark, marginTop + bounds.Y + (int) axisInactivePen.Width, x_mark, bounds.Y + bounds.Height - marginBottom - x_axistopleft - (int) axisPen.Width);

	                graphics.DrawString(label, axisFont, axisBrush, x_mark, bounds.Y + bounds.Height - marginBottom - x_axistopleft + axisTicklen, axisXStringFormat);
                }
			}
            // Draw x axis for MAE and MFE
			else if (currentGraph == GraphType.MAE || currentGraph == GraphType.MFE)
			{
				int x_axislinebegin				= (bounds.X + marginLeft + y_axislabelwidth_ + (int) axisPen.Width);
				int x_axislineend				= (bounds.X + bounds.Width - marginRight - (int) axisInactivePen.Width);
				int x_wholeAxisWidth			= (x_axislineend - x_axislinebegin);
				
				// The MAE/MFE x-axis shows currency excursions. Label width comes from the
				// formatted maximum, and ticks run from the truncated minimum in steps from
				// CalculateXAxisStepSize.
				int labelWidth					= (int)graphics.MeasureString("$" + Chart.ChartControl.FormatYValue(xMaxVal), axisFont).Width;
                double x_roundSteps = 0.0;

				double x_stepsize = this.CalculateXAxisStepSize(xMinVal, xMaxVal, x_wholeAxisWidth, labelWidth);
                for (x_roundSteps = (int)xMinVal; x_roundSteps <= xMaxVal; x_roundSteps += x_stepsize)
				{
					String label					= "$" + Chart.ChartControl.FormatYValue(x_roundSteps);
					int x_mark						= (int)(x_axislinebegin + (((double)(x_roundSteps) - (double)(xMinVal)) / Math.Max(0.000001, (double)xMaxVal - (double)xMinVal) * x_wholeAxisWidth));
					
					graphics.DrawLine(axisPen, x_mark, bounds.Y + bounds.Height - marginBottom - x_axistopleft, x_mark, bounds.Y + bounds.Height - marginBottom - x_axistopleft + axisTicklen);
					
					graphics.DrawString(label, axisFont, axisBrush, x_mark, bounds.Y + bounds.Height - marginBottom - x_axistopleft + axisTicklen, axisXStringFormat);

					if (VerticalGridLines)
						graphics.DrawLine(VerticalGridLinesPen, x_mark, marginTop + bounds.Y + (int) axisInactivePen.Width, x_mark, bounds.Y + bounds.Height - marginBottom - x_axistopleft - (int) axisPen.Width);
				}
			}
            // x axis values for the intraday distribution
			else if (currentGraph == GraphType.Distribution)
			{
				int x_axislinebegin				= (bounds.X + marginLeft + y_axislabelwidth_ + (int) axisPen.Width);
				int x_axislineend				= (bounds.X + bounds.Width - marginRight - (int) axisInactivePen.Width);
				int x_wholeAxisWidth			= (x_axislineend - x_axislinebegin);
				int x_dashWidth					= (int)(x_wholeAxisWidth / (xTicksCount * 1.5));
				int drawingloopindex			= 1;
				int x_tmp						= bounds.X;
				// Labels follow the same bucket grouping as the values drawn, so the two line up
				// in dictionary order.
				DistribXScale xScale			= GetDistribXScale();
				IDictionary distribTotals		= null;
				string labelSuffix;

				if (xScale == DistribXScale.HalfHourly)
				{
					if (GetDistribCompareVal() == DistribCompareVal.ExitTime)
						distribTotals = GetSelectedTrades().ByHalfHour;
					else
						distribTotals = GetSelectedTrades().ByHalfHourEntry;
					labelSuffix = ":30";
				}
				else if (xScale == DistribXScale.Hourly)
				{
					if (GetDistribCompareVal() == DistribCompareVal.ExitTime)
						distribTotals = GetSelectedTrades().ByHour;
					else
						distribTotals = GetSelectedTrades().ByHourEntry;
					labelSuffix = ":00";
				}
				else if (xScale == DistribXScale.DayOfWeek)
				{
					if (GetDistribCompareVal() == DistribCompareVal.ExitTime)
						distribTotals = GetSelectedTrades().ByDayOfWeek;
					else
						distribTotals = GetSelectedTrades().ByDayOfWeekEntry;
					labelSuffix = "";
				}
				else
					throw new System.Exception("Invalid XScale");

				foreach (DictionaryEntry entry in distribTotals)
				{
					string label;
					if (xScale == DistribXScale.HalfHourly)
					{
						// A half-hour key's last digit marks the half hour. Key 91 gives "9:30",
						// then "09:30" after padding; key 140 gives "14:00".
						string key = entry.Key.ToString();
						if (key.Length == 1)
							key = "0" + key;
						if (key.Length >= 2 && (double)entry.Key % 10d == 1d)
							label = key.Substring(0, key.Length - 1) + ":30";
						else
							label = key.Substring(0, key.Length - 1) + ":00";
					}
					else
						label = entry.Key.ToString() + labelSuffix;

					// Four-character hour labels such as "9:00" get a leading zero.
					if (label.Length == 4 && (xScale == DistribXScale.HalfHourly || xScale == DistribXScale.Hourly))
						label = "0" + label;

					int x_mark = y_axislabelwidth_ + (int) axisPen.Width + marginCanvasLeft + bounds.X + marginLeft + (int)(drawingloopindex * x_axisWidth);
					// A bucket is labelled only when it lies 1.5 sample label widths right of the
					// previous label.
					if (x_tmp + (int)(1.5 * graphics.MeasureString("88:88", axisFont).Width) < x_mark)
					{
						graphics.DrawLine(axisPen, x_mark, bounds.Y + bounds.Height - marginBottom - x_axistopleft, x_mark, bounds.Y + bounds.Height - marginBottom - x_axistopleft + axisTicklen);
						if (VerticalGridLines)
							graphics.DrawLine(VerticalGridLinesPen, x_mark, marginTop + bounds.Y + (int) axisInactivePen.Width, x_mark, bounds.Y + bounds.Height - x_axistopleft - marginBottom - (int) axisPen.Width);
						x_mark -= (int) (x_dashWidth * 0.75);
						graphics.DrawString(label, axisFont, axisBrush, x_mark, bounds.Y + bounds.Height - marginBottom - x_axistopleft + axisTicklen, axisXStringFormat);
						x_tmp = x_mark;
					}
					drawingloopindex++;
				}
			}
			else
				throw new ApplicationException("unknown GraphType !");
			

			//draw TradesLabel
			
			String tradesLabel = this.GetXDescription();
			int tradegraphicwidth = (int)graphics.MeasureString(tradesLabel, axisFont).Width;
			// The x caption is centred between the y-axis and the right margin, half a bottom
			// margin above the bottom edge.
			graphics.DrawString(tradesLabel, axisFont, axisBrush, (bounds.X + bounds.Width - marginRight + (marginLeft + bounds.X + y_axislabelwidth_))/2 - tradegraphicwidth/2, bounds.Y + bounds.Height - marginBottom/2 - x_axislabelheight_);
		
			//draw yLabel for Axis.

			string description = GetYDescription();
			int width_			= (int) graphics.MeasureString(description, axisFont).Width;
			int xDesc_			= marginLeft / 2;
			// yDesc_ centres the caption vertically along the y-axis. After the −90° rotation the
			// drawing coordinates are (−y, x), so the text is drawn at (−yDesc_, xDesc_) and the
			// rotation is then undone.
			int yDesc_			= ((bounds.Y + bounds.Height - marginBottom) - (marginTop + bounds.Y))/2 + width_/2;

			graphics.RotateTransform(-90);
			graphics.DrawString(description, axisFont, axisBrush, -yDesc_, xDesc_);
			graphics.RotateTransform(90);

			// Pixel row of the value 0, kept for the bars and for the hover distance.
			yZeroLine							= (int)(front_bottom - ((0 - yMinVal) / Math.Max(0.000001, yMaxVal - yMinVal) * axisHeight));

			// The zero line is drawn dashed, and the pen is set back to solid so later axis
			// drawing is unaffected.
			if (posNeg)
			{
				axisPen.DashStyle = DashStyle.Dash;
				graphics.DrawLine(axisPen,
					bounds.X + marginLeft + y_axislabelwidth_ + axisPen.Width,
					(float) yZeroLine,
					bounds.X + bounds.Width - marginRight - (int) axisInactivePen.Width,
					(float) yZeroLine);
				axisPen.DashStyle = DashStyle.Solid;
			}
            
			double averageTmp = 0;
			
			// For line and per-trade graphs, the average of every slot in the value cache is drawn
			// across the plot with penAll and remembered for the tooltips.
			if (currentGraph == GraphType.CumulatedProfit || currentGraph == GraphType.DrawDown || currentGraph == GraphType.EntryEfficiency ||
				currentGraph == GraphType.ExitEfficiency || currentGraph == GraphType.TotalEfficiency || currentGraph == GraphType.TradesPL)
			{
				//draw Average Line
				double[] yValuestmp = (double[])graphicCache[1];
				double averageTmp2	= 0;
				int drawingloopindex;
				for (drawingloopindex = 0; drawingloopindex < yValuestmp.Length; drawingloopindex++)
					averageTmp2 += yValuestmp[drawingloopindex];
				averageTmp2			= averageTmp2 / (double)(Math.Max(1, drawingloopindex));
				averageTmp			= averageTmp2;
				graphics.DrawLine(penAll,
					bounds.X + marginLeft + y_axislabelwidth_ + axisPen.Width,
					(float)(int)(front_bottom - (((double)averageTmp2 - yMinVal) / Math.Max(0.000001, yMaxVal - yMinVal) * axisHeight)),
					bounds.X + bounds.Width - marginRight - (int) axisInactivePen.Width,
					(float)(int)(front_bottom - (((double)averageTmp2 - yMinVal) / Math.Max(0.000001, yMaxVal - yMinVal) * axisHeight)));
			}
			
			//calculate the points of the graphic
			yValues = (double[]) graphicCache[1];
			// The points array matches the values. Drawdown gets two extra points to close its
			// polygon along the top of the plot.
			points = new System.Drawing.Point[yValues.Length + (currentGraph == GraphType.DrawDown ? 2 : 0)];

			//line and bar graphics
			if (currentGraph != GraphType.MAE && currentGraph != GraphType.MFE && currentGraph != GraphType.EntryEfficiency && currentGraph != GraphType.ExitEfficiency &&
				currentGraph != GraphType.TotalEfficiency && currentGraph != GraphType.TradesPL)
			{
				// Line and bar graphs place value i at i steps from the axis, and xValues keeps
				// only the average.
				this.xValues = new double[]{averageTmp};
			
				for (int i = 0; i < yValues.Length; i++)
				{
					points[i].X = (int)(y_axislabelwidth_ + axisPen.Width + marginCanvasLeft + bounds.X + marginLeft + 0 + (int)((double)i * x_axisWidth));
					points[i].Y = (int)(front_bottom - ((yValues[i] - yMinVal) / Math.Max(0.000001, yMaxVal - yMinVal) * axisHeight));
				}
			}
            // x values for MAE and MFE
			else if (currentGraph == GraphType.MAE || currentGraph == GraphType.MFE)
			{
                // For MAE and MFE, the horizontal position comes from the excursion in cache [1]
                // and the vertical position from the absolute profit in cache [4].
                xValues = (double[])graphicCache[4];
                int x_right = bounds.X + bounds.Width - marginRight - (int)axisInactivePen.Width;
                int x_left = bounds.X + marginLeft + y_axislabelwidth_ + (int)axisPen.Width;
                int x_width = x_right - x_left;
                
                for (int i = 0; i < yValues.Length; i++)
				{
                    points[i].X = (int)(x_left + ((yValues[i] - xMinVal) / Math.Max(0.000001, (double)xMaxVal - (double)xMinVal) * x_width));
					points[i].Y = (int)(front_bottom - ((xValues[i] - yMinVal) / Math.Max(0.000001, yMaxVal - yMinVal) * axisHeight));
				}
			}
			else
			{
				// Per-trade graphs start one pixel further right than line graphs.
				this.xValues = new double[]{averageTmp};

				for (int i = 0; i < yValues.Length; i++)
				{
					points[i].X = (int)(y_axislabelwidth_ + axisPen.Width + marginCanvasLeft + bounds.X + marginLeft + 1 + (int)((double)i * x_axisWidth));
					points[i].Y = (int)(front_bottom - ((yValues[i] - yMinVal) / Math.Max(0.000001, yMaxVal - yMinVal) * axisHeight));
				}
			}
			
			// Antialiasing is switched on only for lines and markers; the original mode is
			// restored at the end.
			SmoothingMode original = graphics.SmoothingMode;

			//Draw points in the axes-system:
			if (currentGraph == GraphType.CumulatedProfit)
			{
				graphics.SmoothingMode = SmoothingMode.AntiAlias;
				// The cumulative line needs at least two points, drawn with the filter's pen from
				// the cache.
				if (points.Length > 1)
                    graphics.DrawLines((System.Drawing.Pen) graphicCache[2], points);
			}
			//Bar diagram
			else if (currentGraph == GraphType.DailyNetProfit || currentGraph == GraphType.WeeklyNetProfit || currentGraph == GraphType.MonthlyNetProfit)
			{
				//calculate range in the x-axis for one drawn 'bar'
				int x_left		= bounds.X + marginLeft + y_axislabelwidth_ + (int) axisPen.Width;
				int x_right		= bounds.X + bounds.Width - marginRight - (int) axisInactivePen.Width;
				int x_range		= x_right - x_left;
				// Bar width is the plot width divided by 1.5 times the point count, rounded up.
				// 600 pixels and 40 points give 10. Each bar is shifted right by a quarter of its
				// width.
				barWidth		= (int)Math.Ceiling((double)x_range / ((double)points.Length * 1.5));
				
				for (int i = 0; i < yValues.Length; i++)
				{
					int x_		=  points[i].X;
					x_ = x_ + barWidth/4;
					int y_		=  points[i].Y;

					// Each bar spans from its value to the zero line. Bars at or below the zero
					// line use the losing brush, bars above it the winning brush.
					Rectangle e = new Rectangle(x_, Math.Min(y_, yZeroLine), barWidth , Math.Abs(y_ - yZeroLine));
				    Brush brush = (y_ >= yZeroLine) ? penLosing.Brush : penWinning.Brush;
					graphics.FillRectangle(brush, e);
				}
			}
			else if (currentGraph == GraphType.DrawDown)
			{
				// The two extra points run back along the top edge of the plot, so the polygon
				// shades the area between the drawdown line and the top.
				graphics.SmoothingMode = SmoothingMode.AntiAlias;
				//top right point
				points[yValues.Length].X = (int)(y_axislabelwidth_ + axisPen.Width + marginCanvasLeft + bounds.X + marginLeft 
					+ (int)((double)(yValues.Length - 1) * x_axisWidth));
                points[yValues.Length].Y = bounds.Y + marginTop + (int) axisInactivePen.Width + marginCanvasTop;
				
				//top left point
                points[yValues.Length + 1].X = (int)(y_axislabelwidth_ + axisPen.Width + marginCanvasLeft + bounds.X + marginLeft);
				points[yValues.Length + 1].Y = bounds.Y + marginTop + (int) axisInactivePen.Width + marginCanvasTop;

				// The area is filled with the filter pen's colour at alpha 80 of 255; the brush is
				// disposed right after.
				SolidBrush filling = new SolidBrush(Color.FromArgb(80, ((System.Drawing.Pen) graphicCache[2]).Color));
				graphics.FillPolygon(filling, points);
				filling.Dispose();
			}
			else if (currentGraph == GraphType.EntryEfficiency || currentGraph == GraphType.ExitEfficiency || currentGraph == GraphType.TotalEfficiency || currentGraph == GraphType.TradesPL || currentGraph == GraphType.MAE || currentGraph == GraphType.MFE)
			{
				graphics.SmoothingMode = SmoothingMode.AntiAlias;

				for (int i = 0; i < yValues.Length; i++)
				{
					int x_		=  points[i].X;
					int y_		=  points[i].Y;

					// Winning trades use the winning brush, others the losing brush. Long trades
					// are drawn as up triangles, short ones as down triangles.
					Brush brush = (((bool[])graphicCache[2])[i] ? penWinning.Brush : penLosing.Brush);

					System.Drawing.Point[] graphicsPoints = (((bool[])graphicCache[3])[i] ? GetUpTriangle(x_, y_) : GetDownTriangle(x_, y_));
					graphics.FillPolygon(brush, graphicsPoints);
				}
			}
			else if (currentGraph == GraphType.Distribution)
			{
				int x_left		= bounds.X + marginLeft + y_axislabelwidth_ + (int) axisPen.Width;
				int x_right		= bounds.X + bounds.Width - marginRight - (int) axisInactivePen.Width;
				int x_range		= x_right - x_left;
				// The same bar layout and colouring as the period bar graphs, applied to
				// distribution buckets.
				barWidth		= (int)Math.Ceiling((double)x_range / ((double)points.Length * 1.5));
				
				for (int i = 0; i < yValues.Length; i++)
				{
					int x_		=  points[i].X;
					x_ = x_ + barWidth/4;
					int y_		=  points[i].Y;

					Rectangle e = new Rectangle(x_, Math.Min(y_, yZeroLine), barWidth , Math.Abs(y_ - yZeroLine));
				    Brush brush = (y_ >= yZeroLine) ? penLosing.Brush : penWinning.Brush;
					graphics.FillRectangle(brush, e);
				}
			}
			else
				throw new System.ApplicationException("unknown GraphType !");
			
			graphics.SmoothingMode = original;
		}
	}
}
