/*
 * Builds a strategy analysis window that pairs a tree of items with three result grids for
 * backtest, optimizer and walk-forward runs, plus an embedded performance viewer showing details
 * for the active row. The constructor first lets the designer code create every control, then
 * configures the backtest property pane, gives each grid a fixed column schema and shared
 * context-menu and activation handlers, and subscribes to two static global events. Dispose
 * mirrors that setup by marking the form disposed and removing those global subscriptions before
 * releasing designer components. Field initializers run before the constructor body, so the
 * collections and the combined-results instrument already exist when it starts.
 */
#region Using declarations
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml.Serialization;
using Infragistics.Win;
using Infragistics.Win.UltraWinGrid;
using Infragistics.Win.UltraWinDock;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui;
using VeltaLia.Gui.Chart;
using VeltaLia.Gui.Grid;
using VeltaLia.Strategy;
using Cbi = VeltaLia.Cbi;
#endregion

namespace VeltaLia.Strategy
{
	public partial class StrategyAnalyzer : Form, IWorkspacePersistance, IMessageFilter, IHotKeyProcessor, IPerformanceUnitProvider
	{
		/// <summary>
		/// Container for designer-created components; Dispose releases it only when disposing is
		/// true and it is not null.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private ImageList imageList;
		private TreeView trvItems;
		private Splitter splVertical;
		private Panel pnlReport;
		private TabControl tbcSummary;
		private TabPage tbpInstruments;
		private Splitter splHorizontal;
		private PerformanceViewerControl performanceViewerControl;
		private Panel panel1;
		private TabPage tbpOptimzer;
		private TabPage tbpWalkForward;
		private Panel panel2;
		private Panel panel3;
		private ToolStrip toolStrip;
		private ToolStripButton btnFileOpen;
		private ToolStripButton btnFileSave;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStripButton btnRunBackTest;
		private ToolStripButton btnRunOptimizer;
		private ToolStripButton btnWalkForward;
		private ToolStripSeparator toolStripSeparator2;
		private ToolStripButton btnNew;
		private ToolStripButton btnEdit;
		private ToolStripButton btnDelete;
		private ToolStripSeparator toolStripSeparator3;
		private ToolStripComboBox cbxUnit;
		private ToolStripButton btnOutput;

		/// <summary>
		/// Starts true; the constructor sets the BrowserVisible property to false after the grids
		/// are built.
		/// </summary>
		private bool browserVisible = true;
		private string captionInstrument = string.Empty;
		private string chartDate = string.Empty;

		private Panel pnlStrategyProperties;
		private UltraDockManager ultraDockManager;
		private AutoHideControl _StrategyAnalyzerAutoHideControl;
		private WindowDockingArea windowDockingArea1;
		private DockableWindow dockableWindow1;
		private UnpinnedTabArea _StrategyAnalyzerUnpinnedTabAreaTop;
		private UnpinnedTabArea _StrategyAnalyzerUnpinnedTabAreaBottom;
		private UnpinnedTabArea _StrategyAnalyzerUnpinnedTabAreaLeft;
		private UnpinnedTabArea _StrategyAnalyzerUnpinnedTabAreaRight;
		/// <summary>
		/// Set as the very first step of Dispose, so the flag already reads true while teardown is
		/// still running.
		/// </summary>
		private bool isDisposed = false;
		private NewStrategy newStrategy;
		private UltraGridRow lastSelected = null;

		private bool loadedCharts = false;
		private bool loadedInstruments = false;
		private bool loadedOptimizerResults = false;
		private bool loadedWalkForwardResults = false;
		/// <summary>
		/// Static, so a single value is shared by every StrategyAnalyzer instance in the process
		/// rather than kept per window.
		/// </summary>
		private static bool logged = false;

		private ArrayList instruments2Backtest = new ArrayList();
		private StrategyCollection instrumentStrategies = new StrategyCollection();
		private Hashtable node2Object = new Hashtable();
		private TreeNode onTheFlyNode;
		/// <summary>
		/// Text stored in a field rather than repeated inline, so any comparison against it uses
		/// this one literal.
		/// </summary>
		private string onTheFly = "<On the fly>";
		private StrategyCollection optimizerStrategies = new StrategyCollection();
		private int pendingThreads = 0;
		private Hashtable row2Strategy = new Hashtable();
		private ArrayList selectedInstruments = new ArrayList();
		private ArrayList subForms = new ArrayList();
		/// <summary>
		/// Default price increment of 0.01 until something else assigns it.
		/// </summary>
		private double tickSize = 0.01;
		/// <summary>
		/// Each form builds its own instrument named "COMBINED RESULTS", with unknown instrument
		/// type and right, the default exchange and Cbi.Globals.MaxDate as its date argument.
		/// </summary>
		private Instrument totalInstrument = new Instrument(new MasterInstrument("COMBINED RESULTS", InstrumentType.Unknown), Exchange.Default, Cbi.Globals.MaxDate, 0, Cbi.Right.Unknown);

		private StrategyCollection walkforwardStrategies = new StrategyCollection();
		private StrategyBase strategy;
		private bool strategyFromResults = false;
		private Button btnOk;
		private NTGrid2 grdInstruments;
		private NTGrid2 grdOptimizer;
		private NTGrid2 grdWalkForward;
		private ContextMenuStrip mnuContext;
		private ToolStripMenuItem setDefaultToolStripMenuItem;
		private Label lblProcessing;
		private WorkspaceOptions workspaceOptions;

		#region Code defining the Form

		// ******************************************************************
		/// <summary>
		///   Creates an instance of StrategyAnalyzer
		/// </summary>
		// ******************************************************************
		public StrategyAnalyzer()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            // When the form is hosted inside the Visual Studio designer process, construction
            // stops right after InitializeComponent. ToLower makes the match case-insensitive. In
            // that case the grids get no columns, no event handlers are attached and
            // workspaceOptions stays null.
            if (System.Windows.Forms.Application.ExecutablePath.ToLower().IndexOf("devenv.exe") > -1)
            {
                return;
            }

		    // Runs only outside the designer, so the design surface is never rescaled.
		    Gui.Globals.SetAutoScale(this);

			this.btnOk.Text = "Run Backtest";

			// Configures the property pane for backtesting. The backtest flags are on, the
			// optimize, walk-forward, on-chart and account-selection flags are off, and no
			// instruments are preselected.
			newStrategy.propertyBacktest						= true;
			newStrategy.propertyBacktestAccount					= true;
			newStrategy.propertyOnChart							= false;
			newStrategy.propertyOptimize						= false;
			newStrategy.propertySelectAccount					= false;
			newStrategy.propertySelectedInstruments				= 0;
			newStrategy.propertyUp2CurrentDate					= false;
			newStrategy.propertyWalkForward						= false;
			// Indexes the first docked pane directly, so the designer must have created at least
			// one pane or this line throws.
			this.ultraDockManager.ControlPanes[0].Text			= "Backtest";
			this.ultraDockManager.DefaultPaneSettings.AllowFloating = DefaultableBoolean.False;

			// Only the chart and detail tabs are wired. The executions grid is set to not manage
			// executions and the journal tab is turned off, which keeps the viewer read-only here.
			this.performanceViewerControl.tbcPerformance.SelectedIndexChanged	+= new EventHandler(OnSelectedTabChangedDetails);
			this.performanceViewerControl.chartControl.AfterPaint				+= new PaintEventHandler(OnAfterChartPainted);
			this.performanceViewerControl.ChartTab								= true;
			this.performanceViewerControl.grdExecutions.ManageExecutions		= false;
			this.performanceViewerControl.JournalTab							= false;

			// The "N" format gives 32 hex digits without hyphens, so every analyzer instance gets
			// its own workspace id even when several are open.
			workspaceOptions = new WorkspaceOptions("StrategyAnalyzer-" + Guid.NewGuid().ToString("N"), this);

			// Every entry except the separators and Download carries a Ctrl shortcut. Note that
			// New uses Ctrl+S, not Ctrl+N.
			trvItems.ContextMenu = new ContextMenu();
			trvItems.ContextMenu.MenuItems.Add(new MenuItem("Backtest...",			new EventHandler(OnBackTestButton),		Shortcut.CtrlB));
			trvItems.ContextMenu.MenuItems.Add(new MenuItem("Optimize...",			new EventHandler(OnOptimizerButton),	Shortcut.CtrlO));
			trvItems.ContextMenu.MenuItems.Add(new MenuItem("Walk Forward...",		new EventHandler(OnWalkForwardButton),	Shortcut.CtrlW));
			trvItems.ContextMenu.MenuItems.Add(new MenuItem("-"));
			trvItems.ContextMenu.MenuItems.Add(new MenuItem("New...",				new EventHandler(OnNew),				Shortcut.CtrlS));
			trvItems.ContextMenu.MenuItems.Add(new MenuItem("Edit...",				new EventHandler(OnEdit),				Shortcut.CtrlE));
			trvItems.ContextMenu.MenuItems.Add(new MenuItem("Delete...",			new EventHandler(OnDelete),				Shortcut.CtrlD));
			trvItems.ContextMenu.MenuItems.Add(new MenuItem("-"));
			trvItems.ContextMenu.MenuItems.Add(new MenuItem("Download...",			new EventHandler(OnDownLoad)));
			// This relies on the order in which items were just added. After Download is added
			// there are 9 items, so Count - 1 = 8 is Download and Count - 2 = 7 is the separator
			// above it. Both are hidden for non-admin licenses, so adding an item after Download
			// would hide the wrong entries.
			if(!Cbi.License.IsAdmin)
			{
				trvItems.ContextMenu.MenuItems[trvItems.ContextMenu.MenuItems.Count - 1].Visible = false;
				trvItems.ContextMenu.MenuItems[trvItems.ContextMenu.MenuItems.Count - 2].Visible = false;
			}
			// Attached after all items exist, so the popup handler sees the complete menu,
			// including the hidden admin entries.
			trvItems.ContextMenu.Popup += new EventHandler(OnContextMenuPopup);

			#region Making the Backtest grid

			// The column order and types form the DataTable schema, so values written into rows
			// must match. Trade counts are int, "Avg. Time in Market" is a string and most other
			// columns are double. This grid has no From/To columns, so "Total Net Profit" sits at
			// index 3 here but at index 5 in the other two grids. Code that addresses columns by
			// position must account for that difference.
			grdInstruments.DataTable.Band.Columns.Add("Instrument", typeof(string));
			grdInstruments.DataTable.Band.Columns.Add("Performance", typeof(double));
			grdInstruments.DataTable.Band.Columns.Add("Parameters", typeof(string));
			grdInstruments.DataTable.Band.Columns.Add("Total Net Profit", typeof(double));
			grdInstruments.DataTable.Band.Columns.Add("Gross Profit", typeof(double));
			grdInstruments.DataTable.Band.Columns.Add("Gross Loss", typeof(double));
			grdInstruments.DataTable.Band.Columns.Add("Profit Factor", typeof(double));
			grdInstruments.DataTable.Band.Columns.Add("Cumulative Profit", typeof(double));
			grdInstruments.DataTable.Band.Columns.Add("Max. Drawdown", typeof(double));
			grdInstruments.DataTable.Band.Columns.Add("Sharpe Ratio", typeof(double));
			grdInstruments.DataTable.Band.Columns.Add("Commission", typeof(double));
			grdInstruments.DataTable.Band.Columns.Add("Total # of Trades", typeof(int));
			grdInstruments.DataTable.Band.Columns.Add("Percent Profitable", typeof(double));
			grdInstruments.DataTable.Band.Columns.Add("# of Winning Trades", typeof(int));
			grdInstruments.DataTable.Band.Columns.Add("# of Losing Trades", typeof(int));
			grdInstruments.DataTable.Band.Columns.Add("Average Trade", typeof(double));
			grdInstruments.DataTable.Band.Columns.Add("Average Winning Trade", typeof(double));
			grdInstruments.DataTable.Band.Columns.Add("Average Losing Trade", typeof(double));
			grdInstruments.DataTable.Band.Columns.Add("Ratio avg. Win / avg. Loss", typeof(double));
			grdInstruments.DataTable.Band.Columns.Add("Max. conseq. Winners", typeof(int));
			grdInstruments.DataTable.Band.Columns.Add("Max. conseq. Losers", typeof(int));
			grdInstruments.DataTable.Band.Columns.Add("Largest Winning Trade", typeof(double));
			grdInstruments.DataTable.Band.Columns.Add("Largest Losing Trade", typeof(double));
			grdInstruments.DataTable.Band.Columns.Add("# of Trades per Day", typeof(int));
			grdInstruments.DataTable.Band.Columns.Add("Avg. Time in Market", typeof(string));
			grdInstruments.DataTable.Band.Columns.Add("Profit per Month", typeof(double));
			grdInstruments.DataTable.Band.Columns.Add("Max. Time to Recover", typeof(double));
			grdInstruments.DataTable.Band.Columns.Add("Average MAE", typeof(double));
			grdInstruments.DataTable.Band.Columns.Add("Average MFE", typeof(double));
			grdInstruments.DataTable.Band.Columns.Add("Average ETD", typeof(double));


			// Inserting at positions 0 and 1 puts the viewer entry and a separator ahead of
			// whatever the grid's menu already holds.
			grdInstruments.ContextMenuStrip.Items.Insert(0, new ToolStripMenuItem("Performance Viewer...", null, OnShowPerformanceViewer));
			grdInstruments.ContextMenuStrip.Items.Insert(1, new ToolStripSeparator());
			// All three grids share this handler and OnShowPerformanceViewer, so both must work
			// out which grid raised the event from the sender rather than assuming one.
			grdInstruments.AfterRowActivate += new EventHandler(OnAfterGridRowActivate);

			#endregion

			#region Make the optimizer grid

			// Same schema as the backtest grid plus From and To dates after Parameters, so each
			// row can record the date range it covers.
			grdOptimizer.DataTable.Band.Columns.Add("Instrument", typeof(string));
			grdOptimizer.DataTable.Band.Columns.Add("Performance", typeof(double));
			grdOptimizer.DataTable.Band.Columns.Add("Parameters", typeof(string));
			grdOptimizer.DataTable.Band.Columns.Add("From", typeof(DateTime));
			grdOptimizer.DataTable.Band.Columns.Add("To", typeof(DateTime));
			grdOptimizer.DataTable.Band.Columns.Add("Total Net Profit", typeof(double));
			grdOptimizer.DataTable.Band.Columns.Add("Gross Profit", typeof(double));
			grdOptimizer.DataTable.Band.Columns.Add("Gross Loss", typeof(double));
			grdOptimizer.DataTable.Band.Columns.Add("Profit Factor", typeof(double));
			grdOptimizer.DataTable.Band.Columns.Add("Cumulative Profit", typeof(double));
			grdOptimizer.DataTable.Band.Columns.Add("Max. Drawdown", typeof(double));
			grdOptimizer.DataTable.Band.Columns.Add("Sharpe Ratio", typeof(double));
			grdOptimizer.DataTable.Band.Columns.Add("Commission", typeof(double));
			grdOptimizer.DataTable.Band.Columns.Add("Total # of Trades", typeof(int));
			grdOptimizer.DataTable.Band.Columns.Add("Percent Profitable", typeof(double));
			grdOptimizer.DataTable.Band.Columns.Add("# of Winning Trades", typeof(int));
			grdOptimizer.DataTable.Band.Columns.Add("# of Losing Trades", typeof(int));
			grdOptimizer.DataTable.Band.Columns.Add("Average Trade", typeof(double));
			grdOptimizer.DataTable.Band.Columns.Add("Average Winning Trade", typeof(double));
			grdOptimizer.DataTable.Band.Columns.Add("Average Losing Trade", typeof(double));
			grdOptimizer.DataTable.Band.Columns.Add("Ratio avg. Win / avg. Loss", typeof(double));
			grdOptimizer.DataTable.Band.Columns.Add("Max. conseq. Winners", typeof(int));
			grdOptimizer.DataTable.Band.Columns.Add("Max. conseq. Losers", typeof(int));
			grdOptimizer.DataTable.Band.Columns.Add("Largest Winning Trade", typeof(double));
			grdOptimizer.DataTable.Band.Columns.Add("Largest Losing Trade", typeof(double));
			grdOptimizer.DataTable.Band.Columns.Add("# of Trades per Day", typeof(int));
			grdOptimizer.DataTable.Band.Columns.Add("Avg. Time in Market", typeof(string));
			grdOptimizer.DataTable.Band.Columns.Add("Profit per Month", typeof(double));
			grdOptimizer.DataTable.Band.Columns.Add("Max. Time to Recover", typeof(double));
			grdOptimizer.DataTable.Band.Columns.Add("Average MAE", typeof(double));
			grdOptimizer.DataTable.Band.Columns.Add("Average MFE", typeof(double));
			grdOptimizer.DataTable.Band.Columns.Add("Average ETD", typeof(double));

			// Same menu insertion as the backtest grid, so all three grids present the viewer
			// entry at the top.
			grdOptimizer.ContextMenuStrip.Items.Insert(0, new ToolStripMenuItem("Performance Viewer...", null, OnShowPerformanceViewer));
			grdOptimizer.ContextMenuStrip.Items.Insert(1, new ToolStripSeparator());

			// Shares the activation handler with the other grids.
			grdOptimizer.AfterRowActivate += new EventHandler(OnAfterGridRowActivate);

			#endregion

			#region Make the walk forward grid

			// Identical schema to the optimizer grid, including the From and To columns.
			grdWalkForward.DataTable.Band.Columns.Add("Instrument", typeof(string));
			grdWalkForward.DataTable.Band.Columns.Add("Performance", typeof(double));
			grdWalkForward.DataTable.Band.Columns.Add("Parameters", typeof(string));
			grdWalkForward.DataTable.Band.Columns.Add("From", typeof(DateTime));
			grdWalkForward.DataTable.Band.Columns.Add("To", typeof(DateTime));
			grdWalkForward.DataTable.Band.Columns.Add("Total Net Profit", typeof(double));
			grdWalkForward.DataTable.Band.Columns.Add("Gross Profit", typeof(double));
			grdWalkForward.DataTable.Band.Columns.Add("Gross Loss", typeof(double));
			grdWalkForward.DataTable.Band.Columns.Add("Profit Factor", typeof(double));
			grdWalkForward.DataTable.Band.Columns.Add("Cumulative Profit", typeof(double));
			grdWalkForward.DataTable.Band.Columns.Add("Max. Drawdown", typeof(double));
			grdWalkForward.DataTable.Band.Columns.Add("Sharpe Ratio", typeof(double));
			grdWalkForward.DataTable.Band.Columns.Add("Commission", typeof(double));
			grdWalkForward.DataTable.Band.Columns.Add("Total # of Trades", typeof(int));
			grdWalkForward.DataTable.Band.Columns.Add("Percent Profitable", typeof(double));
			grdWalkForward.DataTable.Band.Columns.Add("# of Winning Trades", typeof(int));
			grdWalkForward.DataTable.Band.Columns.Add("# of Losing Trades", typeof(int));
			grdWalkForward.DataTable.Band.Columns.Add("Average Trade", typeof(double));
			grdWalkForward.DataTable.Band.Columns.Add("Average Winning Trade", typeof(double));
			grdWalkForward.DataTable.Band.Columns.Add("Average Losing Trade", typeof(double));
			grdWalkForward.DataTable.Band.Columns.Add("Ratio avg. Win / avg. Loss", typeof(double));
			grdWalkForward.DataTable.Band.Columns.Add("Max. conseq. Winners", typeof(int));
			grdWalkForward.DataTable.Band.Columns.Add("Max. conseq. Losers", typeof(int));
			grdWalkForward.DataTable.Band.Columns.Add("Largest Winning Trade", typeof(double));
			grdWalkForward.DataTable.Band.Columns.Add("Largest Losing Trade", typeof(double));
			grdWalkForward.DataTable.Band.Columns.Add("# of Trades per Day", typeof(int));
			grdWalkForward.DataTable.Band.Columns.Add("Avg. Time in Market", typeof(string));
			grdWalkForward.DataTable.Band.Columns.Add("Profit per Month", typeof(double));
			grdWalkForward.DataTable.Band.Columns.Add("Max. Time to Recover", typeof(double));
			grdWalkForward.DataTable.Band.Columns.Add("Average MAE", typeof(double));
			grdWalkForward.DataTable.Band.Columns.Add("Average MFE", typeof(double));
			grdWalkForward.DataTable.Band.Columns.Add("Average ETD", typeof(double));

			// Same two-item insertion at the top of this grid's menu.
			grdWalkForward.ContextMenuStrip.Items.Insert(0, new ToolStripMenuItem("Performance Viewer...", null, OnShowPerformanceViewer));
			grdWalkForward.ContextMenuStrip.Items.Insert(1, new ToolStripSeparator());
			// The third grid to use the shared activation handler.
			grdWalkForward.AfterRowActivate += new EventHandler(OnAfterGridRowActivate);

			#endregion

			// Uses the property rather than the browserVisible field, so the setter's logic runs
			// once the grids and menus are in place.
			this.BrowserVisible = false;

			// These are static events, and they keep a reference to this form until Dispose
			// removes the handlers. Without that removal, a closed analyzer would stay in memory
			// and keep receiving compile and instrument-list notifications.
			Gui.Globals.CustomAssemblyCompiled	+= new CustomAssemblyCompiledEventHandler(OnCustomAssemblyCompiled);
			InstrumentList.Updated			+= new EventHandler(OnInstrumentListUpdated);
			// HelpRequested is the form's own event, so it dies with the form and Dispose does not
			// detach it.
			this.HelpRequested				+= new HelpEventHandler(OnHelpRequested);
		}

		// ******************************************************************
		/// <summary>
		///   Clean up resources being used.
		/// </summary>
		/// <param name="disposing">
		/// if <i>true</i>, disposes managed and unmanaged resources. Otherwise, it disposes unmanaged 
		/// resources only
		/// </param>
		// ******************************************************************
		protected override void Dispose(bool disposing)
		{
			// Set before unsubscribing and before base disposal, so any code that checks the flag
			// during teardown already sees the form as disposed.
			this.isDisposed = true;

			// Removal works with freshly created delegates because delegate equality compares
			// target and method, not instance identity. The two removals must match the two static
			// subscriptions made in the constructor.
			Gui.Globals.CustomAssemblyCompiled	-= new CustomAssemblyCompiledEventHandler(OnCustomAssemblyCompiled);
			InstrumentList.Updated			-= new EventHandler(OnInstrumentListUpdated);

			// components is null when the designer created no container-owned components, hence
			// the check.
			if (disposing && components != null)
				components.Dispose();
			// Called last, after the subscriptions are gone, so no global callback can arrive
			// while the controls are being torn down.
			base.Dispose(disposing);
		}
		#endregion
	}
}
