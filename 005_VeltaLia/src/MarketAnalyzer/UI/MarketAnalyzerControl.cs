#region Using declarations
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Infragistics.Win;
using Infragistics.Win.UltraWinDataSource;
using Infragistics.Win.UltraWinGrid;
using Infragistics.Win.UltraWinGrid.ExcelExport;
using System.Xml;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui;
using VeltaLia.Gui.Grid;
using VeltaLia.Indicator;

using ListEditorControl = VeltaLia.Gui.Design.ListEditorControl;
#endregion

// WARNING 
// The class declaration or these UI-element-related members may be altered by the UI designer. 
// Any changes will be lost when the designer is reloaded.

namespace VeltaLia.MarketAnalyzer.UI
{
	using Instrument = VeltaLia.Cbi.Instrument;

	/// <summary>
	/// A user control that owns the grid and all per-row column objects, and acts as the grid's
	/// draw filter for bar graphs and for active-row tinting. It keeps its settings in menu check
	/// states and fields, and reads and writes them through SaveToXml and RestoreFromXml.
	/// </summary>
	[TypeConverter(typeof(VeltaLia.MarketAnalyzer.UI.MarketAnalyzerControlConverter))]
	public class MarketAnalyzerControl : System.Windows.Forms.UserControl, System.ICloneable, Infragistics.Win.IUIElementDrawFilter
	{
		#region Private declarations

		/// <summary>
		/// Bordered panel that fills the control and hosts the grid.
		/// </summary>
		private System.Windows.Forms.Panel panel1;
		/// <summary>
		/// The grid. Its data-row list index is the key shared by rows, emptyRowList,
		/// labelListIndices and visibleIndexGrouping. The list index is separate from the display
		/// index, which changes on sorting and moving.
		/// </summary>
		private Gui.Grid.NTGrid2 grid;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Number of worker threads currently draining loadBars. CreateCell starts a new worker
		/// only while this is below the number of enabled processors, and each worker decrements it
		/// under the loadBars lock when it exits.
		/// </summary>
		private int activeBarsLoadThreads;
		private System.Windows.Forms.ToolStripMenuItem addBlankRowMenuItem;
		private System.Windows.Forms.ToolStripMenuItem addLabelRowMenuItem;
		/// <summary>
		/// One-shot switch shared by AddInstrumentNow and EmptyRowMaintenance. While it is false,
		/// the next EmptyRowMaintenance call adds no trailing empty row and only sets it back to
		/// true.
		/// </summary>
		private bool addEmptyRow = true;
		/// <summary>
		/// Submenu whose items are rebuilt from the current instrument lists every time its
		/// drop-down opens.
		/// </summary>
		private System.Windows.Forms.ToolStripMenuItem addInstrumentList = new System.Windows.Forms.ToolStripMenuItem("Add Instrument List");
		private System.Windows.Forms.ToolStripMenuItem alertsMenu;
		private System.Windows.Forms.ToolStripMenuItem alwaysOnTopMenu;
		private System.Windows.Forms.ToolStripMenuItem autoSortMenu;
		/// <summary>
		/// Seconds between automatic re-sorts. The AutoSortSeconds setter clamps it to at least 1
		/// and turns it into a timer interval in milliseconds.
		/// </summary>
		private int autoSortSeconds = 30;
		/// <summary>
		/// Stays null until OnLoad creates it, so the auto-sort code checks it for null before
		/// starting or stopping it.
		/// </summary>
		private System.Windows.Forms.Timer autoSortTimer;
		/// <summary>
		/// Default number of bars loaded for a column that is not an IndicatorColumn. Zero means
		/// only the last trading day is loaded.
		/// </summary>
		private int barsBack = 50;
		/// <summary>
		/// Grid columns that are drawn as horizontal bars instead of text. CreateCell fills it,
		/// Apply clears it, and both the draw filter and ConversionDataFilter look columns up in
		/// it.
		/// </summary>
		private System.Collections.ArrayList barGraphStyleColumns = new ArrayList();
		private System.Windows.Forms.ToolStripMenuItem basicEntryMenu;
		/// <summary>
		/// Column templates in display order. Each row gets a clone of every template, and
		/// DrawElement finds a cell's template by the grid column index, so the two orders are kept
		/// in step by OnAfterColPosChanged.
		/// </summary>
		private ColumnBaseCollection columnBaseCollection = new ColumnBaseCollection();
		private System.Windows.Forms.ToolStripMenuItem columnsMenuItem;
		/// <summary>
		/// List indices of blank spacer rows, not counting the trailing emptyRow. When a data row
		/// is deleted, every entry above its list index is decremented, because the later list
		/// indices shift down by one.
		/// </summary>
		private ArrayList emptyRowList = new ArrayList();
		/// <summary>
		/// Display filter attached to the first column's editor in OnAfterInitializeLayout. It
		/// formats numeric values through the owning ColumnBase.
		/// </summary>
		private MarketAnalyzerControl.ConversionDataFilter conversionEditor;
		private System.Windows.Forms.ToolStripMenuItem dynamicDomMenu;
		/// <summary>
		/// Trailing row where a new instrument name can be typed. EmptyRowMaintenance creates it,
		/// and AddInstrumentNow fills it when no spacer is reused.
		/// </summary>
		private UltraGridRow emptyRow;
		/// <summary>
		/// Set only while Escape makes the grid leave edit mode, so that OnBeforeExitEditMode skips
		/// the instrument lookup and the typed text is dropped.
		/// </summary>
		private bool escapePress = false;
		private System.Windows.Forms.ToolStripMenuItem fxProMenu;
		private System.Drawing.Color gridLineColor = Color.Silver;
		private System.Drawing.Color highLightBackColor = Color.Yellow;
		private System.Drawing.Color highLightForeColor = Color.Black;
		/// <summary>
		/// Number of DoUpdateNow passes an instrument cell stays highlighted after a change. Zero
		/// turns highlighting off.
		/// </summary>
		private int highLightSeconds = 1;
		/// <summary>
		/// Minimum gap between highlight repaints in OnRealTimeDataUpdated. This pass is separate
		/// from the one-second value refresh.
		/// </summary>
		private int highLightUpdateMilliSeconds = 250;
		/// <summary>
		/// Earliest time of the next highlight repaint. It starts at the minimum date, so the first
		/// tick repaints at once.
		/// </summary>
		private DateTime highLightUpdateNext = Cbi.Globals.MinDate;
		/// <summary>
		/// Instrument-column objects whose highlight countdown is still positive. DoUpdateNow adds
		/// them, and OnRealTimeDataUpdated paints and clears them, always under this list's lock.
		/// </summary>
		private ArrayList instrumentColumns2HighLight = new ArrayList();
		/// <summary>
		/// Key of the grid column that holds instrument names and label text. InitGrid reassigns it
		/// from the template whose type full name matches the instrument column class.
		/// </summary>
		private string instrumentColumnName = "Instrument";
		private HAlign labelAlignment = HAlign.Left;
		private System.Drawing.Color labelBackColor = Color.White;
		private System.Drawing.Color labelForeColor = Color.Black;
		/// <summary>
		/// List indices of label rows. InsertLabelRow adds to it, and RemoveRow, DeleteEmptyRow and
		/// the edit handler decrement entries above a deleted list index.
		/// </summary>
		private ArrayList labelListIndices = new ArrayList();
		private System.Windows.Forms.ToolStripMenuItem reloadAllHistoricalData;
		private System.Windows.Forms.ToolStripMenuItem reloadNinjaScript;
		/// <summary>
		/// False while Apply or RestoreFromXml rebuilds the grid. In that state AddInstrumentNow
		/// appends fresh data rows in order instead of reusing spacer or empty rows.
		/// </summary>
		private bool loaded;
		/// <summary>
		/// Queue of column objects waiting for bars. The UI thread and the worker threads share it
		/// and always take its lock first.
		/// </summary>
		private ArrayList loadBars = new ArrayList();
		/// <summary>
		/// Bar-needing columns kept alive during Apply. Each one is keyed by the column and maps to
		/// "instrument full name|period", which lets LoadBarsInMainThread dispose the old column
		/// when bars for the same pair arrive. While it has entries, Apply returns at once.
		/// </summary>
		private Hashtable maintainOnApply = new Hashtable();
		/// <summary>
		/// Shared by all instances, so the license log call in OnLoad happens once per process.
		/// </summary>
		private static bool logged;
		/// <summary>
		/// Grid layout saved before column changes and dialogs. Apply reloads it after InitGrid
		/// recreates the columns, so widths and positions survive a rebuild.
		/// </summary>
		private System.IO.MemoryStream restoreLayoutStream = new MemoryStream();
		/// <summary>
		/// Per-instrument column dictionaries, also indexed by list index. It must get one entry
		/// per grid data row: rows.Add() is called for every blank, label and empty row as well.
		/// </summary>
		private MarketAnalyzerRowDictionary rows = new MarketAnalyzerRowDictionary();
		private ToolStripMenuItem rowFilterMenu;
		/// <summary>
		/// Session template text. Session.UseInstrumentSettings, or an empty string, makes
		/// GetSession use each instrument's own session.
		/// </summary>
		private string sessionData = Session.UseInstrumentSettings;
		private ToolStripMenuItem staticDomMenu;
		/// <summary>
		/// True while an error box raised during edit validation is open, so that OnKeyDown ignores
		/// keys in that period.
		/// </summary>
		private bool stopKeyEvent = false;
		/// <summary>
		/// When true, DoUpdateNow re-runs the cell-condition checks on every numeric column without
		/// writing the column value into the cell.
		/// </summary>
		private bool propertyReset;
		private ToolStripMenuItem templatesMenu;
		/// <summary>
		/// Column dictionary of the total row. DoUpdate uses it to process this row after all the
		/// others.
		/// </summary>
		private ColumnBaseDictionary totalRowColumns;
		private bool totalRowEnabled;
		private System.Drawing.Color totalRowBackColor = Color.WhiteSmoke;
		/// <summary>
		/// The fixed grid row that shows the column sums. It is null when the total row is off.
		/// </summary>
		private UltraGridRow totalRow;
		/// <summary>
		/// Placeholder instrument that identifies the total row in rows. It is never loaded, since
		/// CreateCell queues no bars for it and DoUpdateNow fills its numeric cells with sums.
		/// </summary>
		internal Instrument totalRowInstrument = new Instrument();
		/// <summary>
		/// Minimum gap between full value refreshes driven by real-time ticks.
		/// </summary>
		private int uiUpdateMilliSeconds = 1000;
		/// <summary>
		/// Earliest time of the next value refresh.
		/// </summary>
		private DateTime uiUpdateNext = Cbi.Globals.MinDate;
		/// <summary>
		/// Maps each row's list index to the number of label rows at or above it in display order.
		/// ResetLabelGroups rebuilds it, and LabelSort reads it to keep rows under their label.
		/// </summary>
		private Hashtable visibleIndexGrouping = new Hashtable();
		#endregion

		/// <summary>
		/// Builds the menus and hooks up the grid. InitializeComponent has to run first because it
		/// creates the grid that every later step uses.
		/// </summary>
		public MarketAnalyzerControl()
		{
			// Creates the panel, the grid and the grid's designer event handlers.
			InitializeComponent();

			//This makes UserControl's BackColor property transparent
			this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);

			// Marks the placeholder instrument with an unknown type and the name "Total", which is
			// what the total row shows.
			totalRowInstrument.MasterInstrument.InstrumentType = InstrumentType.Unknown;
			totalRowInstrument.MasterInstrument.Name = "Total";

			// popup menu items
			alertsMenu = new ToolStripMenuItem("Alerts", null, new EventHandler(EnableAlerts));
			// Menu items are created in code so that their check states can hold AlertsEnabled,
			// AutoSortEnabled and RowFilterEnabled.
			alwaysOnTopMenu = new ToolStripMenuItem("Always On Top", null, new EventHandler(OnAlwaysOnTop));
			autoSortMenu = new ToolStripMenuItem("Auto Sort", null, new EventHandler(EnableAutoSort));
			rowFilterMenu = new ToolStripMenuItem("Row Filter" , null , new EventHandler(EnableRowFilter));

			// Alerts start enabled. RestoreFromXml and Copy can change this later.
			alertsMenu.Checked = true;

			// One filter instance serves every numeric cell; it reaches this control's rows and
			// bar-graph columns through the reference passed here.
			conversionEditor = new MarketAnalyzerControl.ConversionDataFilter(this);

			// While a cell is being edited, Tab moves on to the next cell. This lets typed
			// instrument names be committed with Tab as well as Enter.
			grid.KeyActionMappings.Add(new GridKeyActionMapping(Keys.Tab, UltraGridAction.NextCellByTab, 0, UltraGridState.InEdit, 0, 0));
			// This control is the draw filter. GetPhasesToFilter and DrawElement draw the bar
			// graphs and keep cell colors on active rows.
			grid.DrawFilter					= this;
			// The creation filter widens the instrument cell of label rows across the whole grid
			// and collapses their other cells.
			grid.CreationFilter				= new ColSpan(this);
			// Rebuilds the grid's own context menu and then hides two entries of its first
			// submenu.
			grid.ResetContextMenu();
			(grid.ContextMenuStrip.Items[0] as ToolStripMenuItem).DropDown.Items[6].Visible = false;
			(grid.ContextMenuStrip.Items[0] as ToolStripMenuItem).DropDown.Items[5].Visible = false;
			
			// All three template items share ManageTemplates, which branches on the clicked item's
			// text.
			templatesMenu = new ToolStripMenuItem("Templates");
			templatesMenu.DropDown.Items.Add("Load...", null, new EventHandler(ManageTemplates));
			templatesMenu.DropDown.Items.Add("Save As...", null, new EventHandler(ManageTemplates));
			templatesMenu.DropDown.Items.Add("Save As Default", null, new EventHandler(ManageTemplates));

			// Each "Send To" item shares NewForm, which branches on the item text. Renaming an
			// item here breaks its case there.
			ToolStripMenuItem sendTo = new ToolStripMenuItem("Send To");
			basicEntryMenu = new ToolStripMenuItem("Basic Entry...", null, new EventHandler(NewForm));
			sendTo.DropDown.Items.Add(basicEntryMenu);
			sendTo.DropDown.Items.Add(dynamicDomMenu = new ToolStripMenuItem("Dynamic SuperDOM...", null, new EventHandler(NewForm)));
			sendTo.DropDown.Items.Add(new ToolStripMenuItem("Chart...", null, new EventHandler(NewForm)));
			sendTo.DropDown.Items.Add(fxProMenu = new ToolStripMenuItem("FX Pro...", null, new EventHandler(NewForm)));
			sendTo.DropDown.Items.Add(new ToolStripMenuItem("Level II...", null, new EventHandler(NewForm)));
			// The static SuperDOM entry is added only when that feature is licensed, so
			// staticDomMenu stays null otherwise. OnAfterRowActivate checks the same license
			// before using it.
			if (Array.IndexOf(Cbi.License.LicensedFeatures, LicensedFeature.SuperDom) >= 0)
				sendTo.DropDown.Items.Add(staticDomMenu = new ToolStripMenuItem("Static SuperDOM...", null, new EventHandler(NewForm)));
			sendTo.DropDown.Items.Add(new ToolStripMenuItem("Time And Sales...", null, new EventHandler(NewForm)));

			// Placeholder item so the submenu has an entry before it first opens.
			// OnAddInstrumentListPopup replaces it with the real list names.
			addInstrumentList.DropDown.Items.Add(new ToolStripMenuItem());
			addInstrumentList.DropDown.Opened += new EventHandler(OnAddInstrumentListPopup);

			// Custom items go in at fixed positions ahead of the grid's own items.
			// OnContextMenuOpening shows and hides positions 3 to 6 (blank row, label row, remove
			// row and the separator) by index, so the order here must stay.
			grid.ContextMenuStrip.Items.Insert(0, new ToolStripMenuItem("Add Instrument...", null, new EventHandler(AddInstrument)));
			grid.ContextMenuStrip.Items.Insert(1, addInstrumentList);
			grid.ContextMenuStrip.Items.Insert(2, new ToolStripSeparator());
			grid.ContextMenuStrip.Items.Insert(3, addBlankRowMenuItem = new ToolStripMenuItem("Add Blank Row", null, new EventHandler(AddBlankRow)));
			grid.ContextMenuStrip.Items.Insert(4, addLabelRowMenuItem = new ToolStripMenuItem("Add Label Row", null, new EventHandler(AddLabelRow)));
			grid.ContextMenuStrip.Items.Insert(5, new ToolStripMenuItem("Remove Row", null, new EventHandler(RemoveRow)));
			grid.ContextMenuStrip.Items.Insert(6, new ToolStripSeparator());
			grid.ContextMenuStrip.Items.Insert(7, columnsMenuItem = new ToolStripMenuItem("Columns...", null, new EventHandler(ManageColumns)));
			grid.ContextMenuStrip.Items.Insert(8, new ToolStripSeparator());
			grid.ContextMenuStrip.Items.Insert(9, alertsMenu);
			grid.ContextMenuStrip.Items.Insert(10, autoSortMenu);
			grid.ContextMenuStrip.Items.Insert(11, rowFilterMenu);
			grid.ContextMenuStrip.Items.Insert(12, new ToolStripSeparator());
			grid.ContextMenuStrip.Items.Insert(13, sendTo);
			grid.ContextMenuStrip.Items.Insert(14, new ToolStripSeparator());
			grid.ContextMenuStrip.Items.Insert(15, alwaysOnTopMenu);
			grid.ContextMenuStrip.Items.Insert(16, reloadAllHistoricalData = new ToolStripMenuItem("Reload All Historical Data", null, new EventHandler(OnReloadAllHistoricalData)));
			grid.ContextMenuStrip.Items.Insert(17, reloadNinjaScript = new ToolStripMenuItem("Reload NinjaScript", null, new EventHandler(OnReloadNinjaScript)));
			// Inserting at the current count appends after the grid's own items, so templates and
			// properties stay at the bottom.
			grid.ContextMenuStrip.Items.Insert(grid.ContextMenuStrip.Items.Count, new ToolStripSeparator());
			grid.ContextMenuStrip.Items.Insert(grid.ContextMenuStrip.Items.Count, templatesMenu);
			grid.ContextMenuStrip.Items.Insert(grid.ContextMenuStrip.Items.Count, new ToolStripMenuItem("Properties...", null, new EventHandler(PropertiesDialog)));
			// Closing re-enables the reload item that Opening may have disabled.
			grid.ContextMenuStrip.Closing += new ToolStripDropDownClosingEventHandler(OnContextMenuClosing);
			grid.ContextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(OnContextMenuOpening);

			// Detaching before attaching means the handler is registered only once.
			grid.AfterRowActivate			-= new EventHandler(OnAfterRowActivate);
			grid.AfterRowActivate			+= new EventHandler(OnAfterRowActivate);
			grid.AfterColPosChanged			+= new AfterColPosChangedEventHandler(OnAfterColPosChanged);
			grid.BeforeColPosChanged		+= new BeforeColPosChangedEventHandler(OnBeforeColPosChanged);
			grid.DoubleClickCell			+= new DoubleClickCellEventHandler(OnDoubleClick);
			grid.KeyDown					+= new KeyEventHandler(OnKeyDown);
			grid.KeyPress					+= new KeyPressEventHandler(OnKeyPress);
			
			// Shortcut keys follow the hot-key settings. The direct call applies the current ones
			// immediately instead of waiting for the first change.
			HotKeyManager.Updated			+= new EventHandler(OnHotKeysUpdated);
			OnHotKeysUpdated(grid, new EventArgs());
		}

		/// <summary>
		/// Detaches from the type-level events subscribed in the constructor and in OnLoad, stops
		/// the sort timer, and disposes every per-row column before the designer components.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// These events are raised through type names, so the handlers must be removed here or
			// the events keep referencing this control.
			Connection.RealTimeDataUpdated -= new EventHandler(OnRealTimeDataUpdated);
			HotKeyManager.Updated -= new EventHandler(OnHotKeysUpdated);
			
			// The timer exists only after OnLoad, so it may still be null here.
			if (autoSortTimer != null)
				autoSortTimer.Stop();
			autoSortTimer = null;
			
			Account.Reset -= new EventHandler(OnAccountReset);
			Bars.BarsReload -= new BarsReloadEventHandler(OnBarsReload);
			
			// Each column is stopped and then disposed inside its own try, so one failing Dispose
			// is logged and does not stop the others.
			foreach (ColumnBaseDictionary columnBaseDictionary in rows.Values)
				foreach (ColumnBase columnBase in columnBaseDictionary.Values)
				{
					columnBase.Running = false;
					try { columnBase.Dispose(); }
					catch (Exception e) { LogEventArgs.ProcessEventArgs(new LogEventArgs("Failed to call 'Dispose' method for market analyzer column '" + columnBase.Name + "': " + e.Message, LogLevel.Error)); }
				}

			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
 		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MarketAnalyzerControl));
            Infragistics.Win.Appearance appearance = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance3 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance4 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance5 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance6 = new Infragistics.Win.Appearance();
            this.panel1 = new System.Windows.Forms.Panel();
            this.grid = new VeltaLia.Gui.Grid.NTGrid2(this.components);
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.panel1.Controls.Add(this.grid);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(640, 408);
            this.panel1.TabIndex = 0;
            // 
            // grid
            // 
            this.grid.ColumnRatios = ((System.Collections.ArrayList)(resources.GetObject("grid.ColumnRatios")));
            appearance.BackColor = System.Drawing.Color.DarkGray;
            this.grid.DisplayLayout.Appearance = appearance;
            this.grid.DisplayLayout.AutoFitStyle = Infragistics.Win.UltraWinGrid.AutoFitStyle.ResizeAllColumns;
            this.grid.DisplayLayout.CaptionVisible = Infragistics.Win.DefaultableBoolean.False;
            this.grid.DisplayLayout.MaxColScrollRegions = 1;
            this.grid.DisplayLayout.MaxRowScrollRegions = 1;
            appearance2.BackColor = System.Drawing.Color.White;
            appearance2.ForeColor = System.Drawing.Color.Black;
            this.grid.DisplayLayout.Override.ActiveCellAppearance = appearance2;
            appearance3.BackColor = System.Drawing.Color.LightBlue;
            appearance3.ForeColor = System.Drawing.Color.Black;
            this.grid.DisplayLayout.Override.ActiveRowAppearance = appearance3;
            this.grid.DisplayLayout.Override.AllowColMoving = Infragistics.Win.UltraWinGrid.AllowColMoving.WithinBand;
            this.grid.DisplayLayout.Override.AllowDelete = Infragistics.Win.DefaultableBoolean.False;
            this.grid.DisplayLayout.Override.AllowRowSummaries = Infragistics.Win.UltraWinGrid.AllowRowSummaries.False;
            this.grid.DisplayLayout.Override.AllowUpdate = Infragistics.Win.DefaultableBoolean.False;
            appearance4.TextVAlignAsString = "Middle";
            this.grid.DisplayLayout.Override.CellAppearance = appearance4;
            this.grid.DisplayLayout.Override.CellClickAction = Infragistics.Win.UltraWinGrid.CellClickAction.CellSelect;
            this.grid.DisplayLayout.Override.ColumnAutoSizeMode = Infragistics.Win.UltraWinGrid.ColumnAutoSizeMode.None;
            appearance5.TextVAlignAsString = "Middle";
            this.grid.DisplayLayout.Override.EditCellAppearance = appearance5;
            appearance6.TextHAlignAsString = "Left";
            appearance6.TextVAlignAsString = "Middle";
            this.grid.DisplayLayout.Override.HeaderAppearance = appearance6;
            this.grid.DisplayLayout.Override.HeaderClickAction = Infragistics.Win.UltraWinGrid.HeaderClickAction.SortSingle;
            this.grid.DisplayLayout.Override.RowSelectors = Infragistics.Win.DefaultableBoolean.False;
            this.grid.DisplayLayout.Override.SelectTypeCell = Infragistics.Win.UltraWinGrid.SelectType.ExtendedAutoDrag;
            this.grid.DisplayLayout.Override.SelectTypeCol = Infragistics.Win.UltraWinGrid.SelectType.Single;
            this.grid.DisplayLayout.Override.SelectTypeRow = Infragistics.Win.UltraWinGrid.SelectType.Single;
            this.grid.DisplayLayout.ScrollStyle = Infragistics.Win.UltraWinGrid.ScrollStyle.Immediate;
            this.grid.DisplayLayout.ViewStyle = Infragistics.Win.UltraWinGrid.ViewStyle.SingleBand;
            this.grid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grid.FilterColumn = "test";
            this.grid.Location = new System.Drawing.Point(0, 0);
            this.grid.LockGridColumns = false;
            this.grid.Name = "grid";
            this.grid.RowFilter = "";
            this.grid.Size = new System.Drawing.Size(636, 404);
            this.grid.SyncWithCurrencyManager = false;
            this.grid.TabIndex = 0;
            this.grid.Text = "ntGrid21";
            this.grid.WorkspaceOptions = null;
            this.grid.SelectionDrag += new System.ComponentModel.CancelEventHandler(this.OnSelectionDrag);
            this.grid.DragOver += new System.Windows.Forms.DragEventHandler(this.OnDragOver);
            this.grid.AfterInitializeLayout += new VeltaLia.Gui.Grid.NTGrid2.AfterInitializeLayoutEventHandler(this.OnAfterInitializeLayout);
            this.grid.DragDrop += new System.Windows.Forms.DragEventHandler(this.OnDragDrop);
            // 
            // MarketAnalyzerControl
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.panel1);
            this.ForeColor = System.Drawing.Color.Black;
            this.Name = "MarketAnalyzerControl";
            this.Size = new System.Drawing.Size(640, 408);
            this.Load += new System.EventHandler(this.OnLoad);
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Puts a blank spacer at the active row's display position, which pushes the active row
		/// down by one.
		/// </summary>
		private void AddBlankRow(object sender, EventArgs e)
		{
			// Without an active row there is no insertion point, so nothing happens.
			if (grid.ActiveRow == null)
				return;

			// Index is the display position, which InsertBlankRow uses as the move target.
			int insertionIndex	= grid.ActiveRow.Index;

			// The spacer is appended as a data row, recorded in emptyRowList and then moved into
			// place.
			InsertBlankRow(true, insertionIndex);

			// When the active row is the total row or the first visible row, the new spacer lands
			// above the visible area, so the view scrolls up one line to show it.
			if( grid.ActiveRow == totalRow || grid.ActiveRow == grid.ActiveRowScrollRegion.FirstRow )
				grid.ActiveRowScrollRegion.Scroll(RowScrollAction.LineUp);
		}

		/// <summary>
		/// Asks for an instrument in a dialog and adds it unless it is already in the grid.
		/// </summary>
		private void AddInstrument(object sender, EventArgs e)
		{
			InstrumentSelector instrumentSelector = new InstrumentSelector();
			// The dialog copies the owning window's always-on-top state so that it does not open
			// behind it.
			if (Parent is MarketAnalyzer)
				instrumentSelector.TopMost = ((MarketAnalyzer) Parent).TopMost;

			if (instrumentSelector.ShowDialog(this) == DialogResult.OK && instrumentSelector.Instrument != null)
			{
				// Each instrument may appear once, because rows is keyed by instrument.
				if (rows.Contains(instrumentSelector.Instrument))
				{
					MessageBox.Show("Instrument already is added to the Market Analyzer", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
				}

				// AddInstrumentNow picks the row, clones the columns and queues bar loading.
				AddInstrumentNow(instrumentSelector.Instrument);
				// Refreshes at once so the new row shows its instrument name without waiting for
				// the next real-time tick.
				DoUpdate();
			}
		}

		/// <summary>
		/// Chooses a grid row for the instrument, clones every column template into it and
		/// registers the result in rows. Row choice: the total row always gets a new fixed row;
		/// during a rebuild (not loaded) a fresh row is appended; once loaded, the first spacer is
		/// reused when addEmptyRow is set and spacers exist; otherwise the trailing emptyRow is
		/// used.
		/// </summary>
		internal void AddInstrumentNow(Instrument instrument)
		{
			UltraGridRow newRow;

			// The placeholder instrument means the total row. It is fixed, and it turns off the
			// next empty-row addition.
			if (instrument == totalRowInstrument)
			{
				// Passing true to Rows.Add here, and false in Apply, gives the new data row
				// different initial cell values.
				UltraDataRow dataRow = grid.DataTable.Rows.Add(true);
				newRow = grid.Rows.GetRowWithListIndex(dataRow.Index);
				newRow.Fixed = true;
				// False makes the EmptyRowMaintenance call at the end skip adding a trailing row,
				// because the total row does not use emptyRow.
				addEmptyRow = false;
			}
			else if (!loaded)
			{
				// During Apply and restore, rows are appended in call order, which reproduces the
				// saved instrument order.
				UltraDataRow dataRow = grid.DataTable.Rows.Add(true);
				newRow = grid.Rows.GetRowWithListIndex(dataRow.Index);
			}
			else if (emptyRowList.Count > 0 && addEmptyRow)
			{
				// The first spacer is reused, so it leaves emptyRowList. The trailing emptyRow is
				// still unused, which is why addEmptyRow is cleared and no second trailing row is
				// added afterwards.
				newRow = grid.Rows.GetRowWithListIndex((int) emptyRowList[0]);
                emptyRowList.RemoveAt(0);
				addEmptyRow = false;
			}
            else
                newRow = emptyRow;
            
			// The row can be null when emptyRow has not been created yet. In that case the grid is
			// rebuilt through Apply and this instrument is not added.
			if (newRow == null)
            {
				Apply();
				return;
			}

			// The total row gets its own background color; every other row uses the control's.
			newRow.Appearance.BackColor	= instrument == totalRowInstrument ? TotalRowBackColor : BackColor;
			newRow.Appearance.BorderColor	= GridLineColor;
			newRow.Appearance.ForeColor		= ForeColor;

			// The dictionary is tied to its grid row, which DoUpdateNow hides for the row filter
			// and ConversionDataFilter checks against the cell's list index.
			ColumnBaseDictionary columns = new ColumnBaseDictionary();
			columns.row				= newRow;
			// The index only advances when a clone succeeds. A failed template is removed from the
			// collection and the same index is tried again. Example: templates A, B, C where B
			// fails; B is dropped, C moves to index 1 and is processed next.
			for (int columnIndex = 0; columnIndex < ColumnBaseCollection.Count; )
			{
				ColumnBase column	= CreateCell(instrument, ColumnBaseCollection[columnIndex], newRow.Cells[this.columnBaseCollection[columnIndex].Name]);
				
				// A null clone means the column type can no longer be created. It is logged and
				// dropped for good from ColumnBaseCollection.
				if (column == null)
				{
					LogEventArgs.ProcessEventArgs(new LogEventArgs("Market Analyzer column '" + ColumnBaseCollection[columnIndex].GetType().Name + "' no longer exists. Likely it was removed or renamed. Column will be removed from the Market Analyzer.", LogLevel.Alert));
					this.ColumnBaseCollection.RemoveAt(columnIndex);
					continue;
				}

				columns.Add(column);
				columnIndex++;
			}

			// The total row's dictionary and grid row are remembered so that DoUpdate can process
			// that row last and other code can recognize it.
			if (instrument == totalRowInstrument)
			{
				totalRowColumns	= columns;
				totalRow			= newRow;
			}

			// DoUpdate walks rows under the same lock from the tick handler, so the map is never
			// changed while it is being enumerated.
			lock (rows)
			{
				// An existing entry for the same instrument is replaced rather than duplicated.
				// Its columns are not disposed here.
				if (rows.Contains(instrument))
					rows.Remove(instrument);

				// The entry is stored under both the instrument and the grid list index, which the
				// list-index lookups elsewhere depend on.
				rows.Add(instrument, columns, newRow.ListIndex);
			}

			// Outside a rebuild, a new trailing empty row is added unless addEmptyRow was cleared
			// above.
			if (loaded)
				EmptyRowMaintenance();
		}

		/// <summary>
		/// Adds every instrument of the chosen list that is not already shown, in sorted order, and
		/// keeps label rows at their display positions.
		/// </summary>
		private void AddInstrumentList(object sender, EventArgs e)
		{
			// The menu item's text is the list name, as set in OnAddInstrumentListPopup. An
			// unknown name does nothing.
			InstrumentList instrumentList = InstrumentList.GetObject((sender as ToolStripMenuItem).Text);
			if (instrumentList == null)
				return;

			// The list's instruments are copied and sorted with the instrument comparer, so they
			// are added in that order.
			ArrayList sortedInstruments = new ArrayList();
			foreach (Instrument instrument in instrumentList.Instruments)
				sortedInstruments.Add(instrument);
			sortedInstruments.Sort(new Instrument.Comparer());

			// The first sort column and its direction are saved and sorting is cleared, so new
			// rows are not re-sorted while they are added one by one.
			UltraGridColumn sortIndicatorColumn = null;
			bool descending = false;
			if (grid.DisplayLayout.Bands[0].SortedColumns.Count > 0)
			{
				sortIndicatorColumn = grid.DisplayLayout.Bands[0].SortedColumns[0];
				descending = grid.DisplayLayout.Bands[0].SortedColumns[0].SortIndicator == SortIndicator.Descending;
				grid.DisplayLayout.Bands[0].SortedColumns.Clear();
			}

			// Label rows are tracked by list index; their current display indices are saved so
			// they can be moved back after the insertions.
			ArrayList labelRowIndices = new ArrayList();
			for (int i = 0; i < this.labelListIndices.Count; i++)
				labelRowIndices.Add(grid.Rows.GetRowWithListIndex((int) this.labelListIndices[i]).Index);

			// BeginUpdate and EndUpdate batch the additions into one repaint.
			grid.BeginUpdate();

			foreach (Instrument instrument in sortedInstruments)
			{
				// Instruments already in the grid are skipped quietly; here a duplicate is not an
				// error.
				if (rows.Contains(instrument))
					continue;
				
				AddInstrumentNow(instrument);
			}

			grid.EndUpdate();

			// Commits pending data-source changes before rows are moved.
			grid.UpdateData();

			// Each label is moved back to the display index saved for it before the additions.
			for (int i = 0; i < labelRowIndices.Count; i++)
			{
				UltraGridRow row = grid.Rows.GetRowWithListIndex((int) this.labelListIndices[i]);
				grid.Rows.Move(row, (int) labelRowIndices[i]);
			}

			// Group numbers depend on display order, which the moves just changed.
			ResetLabelGroups();

			// The saved sort column is added back, which re-sorts the grid with the new rows.
			if (sortIndicatorColumn != null)
				grid.DisplayLayout.Bands[0].SortedColumns.Add(sortIndicatorColumn, descending);

			DoUpdate();
		}

		/// <summary>
		/// Puts a label row at the active row's position and starts editing its text straight away.
		/// </summary>
		private void AddLabelRow(object sender, EventArgs e)
		{
			if (grid.ActiveRow == null)
				return;

			int insertionIndex	= grid.ActiveRow.Index;

			// An empty name becomes the default label text in InsertLabelRow.
			UltraGridRow newRow = InsertLabelRow(insertionIndex, String.Empty);

			// The new row and its instrument cell are activated before entering edit mode, so the
			// edit opens on the label text.
			newRow.Activated		= true;
			newRow.Cells[this.instrumentColumnName].Activated = true;
			grid.PerformAction(UltraGridAction.EnterEditMode);
		}

		/// <summary>
		/// The state is held in the menu check mark. Before the menu exists the getter returns
		/// false and the setter does nothing.
		/// </summary>
		public bool AlertsEnabled
		{
			get
			{ 
				if (alertsMenu == null)
					return false;
				return alertsMenu.Checked;
			}
			set { if (alertsMenu != null) alertsMenu.Checked = value; }
		}
		
		/// <summary>
		/// Rebuilds the grid from the current templates and keeps the instrument order, labels,
		/// blank spacers and sort column. Order of steps: record the display order, stop and
		/// dispose or park the old columns, recreate the columns, reload the saved layout, add
		/// instruments back, put labels and blanks back at their positions, add the total and empty
		/// rows, restore sorting, and dispose parked columns that no longer match anything.
		/// </summary>
		internal void Apply()
		{
			// maintainOnApply having entries also serves as an in-progress marker, so a second
			// Apply is skipped while parked columns exist.
			if (maintainOnApply.Count > 0)
			{
				// another thread is already applying updates
				return;
			}

			// Bar-graph columns are found again by CreateCell while the rows are rebuilt.
			lock (barGraphStyleColumns)
				barGraphStyleColumns.Clear();

			// Shows a progress window owned by the parent form, if there is one.
			Gui.Globals.Progress.Initialize(0, true, Parent is Form ? Parent as Form : null);

			// hold on to prior state
			bool sortIndicatorDesc = false;
			// Sorting is saved and cleared so the recorded positions below are not changed by a
			// re-sort while rows are added back.
			UltraGridColumn sortIndicatorColumn = null;
			SortedList info = new SortedList();
			ArrayList instruments = new ArrayList();
			
			// Only the first sort column is saved and restored.
			if (grid.DisplayLayout.Bands[0].SortedColumns.Count > 0)
			{
				sortIndicatorColumn = grid.DisplayLayout.Bands[0].SortedColumns[0];
				sortIndicatorDesc = grid.DisplayLayout.Bands[0].SortedColumns[0].SortIndicator == SortIndicator.Descending;
				grid.DisplayLayout.Bands[0].SortedColumns.Clear();
			}
			
			// The rows are walked in display order. Instruments are collected in that order, and
			// labels and blanks go into info, keyed by position.
			for (int i = 0; i < grid.Rows.Count; i++)
			{
				// For label rows the value is {true, label text}. With a total row present the
				// position is reduced by one, since the total row is counted in this order but is
				// added back separately afterwards. Example: a label at display index 3 with a
				// total row is stored at 2.
				if (this.labelListIndices.Contains(grid.Rows[i].ListIndex))
					info.Add(totalRow == null ? i : i - 1, new object[]{true, grid.Rows[i].Cells[this.instrumentColumnName].Value.ToString()});
				else if (this.rows.ListIndex2Instrument[grid.Rows[i].ListIndex] != null)
				{
					// The total row's placeholder instrument is left out here; it is added again
					// at the end when TotalRowEnabled is set.
					Instrument instrument = (Instrument) this.rows.ListIndex2Instrument[grid.Rows[i].ListIndex];
					if (instrument == null || instrument == totalRowInstrument)
						continue;
					instruments.Add(instrument);
				}
				else if (emptyRowList.Contains(grid.Rows[i].ListIndex) || grid.Rows[i].Cells[this.instrumentColumnName].Value is DBNull)
				{
					// The trailing emptyRow is not recorded because EmptyRowMaintenance creates a
					// new one. Other rows without an instrument store {false, whether the row was
					// a listed spacer}.
					if (grid.Rows[i] != emptyRow)
						info.Add(totalRow == null ? i : i - 1, new object[]{false, this.emptyRowList.Contains(grid.Rows[i].ListIndex)});
				}
			}

			// Every old column is stopped. Bar-needing columns whose period some template still
			// uses are parked instead of disposed.
			foreach (ColumnBaseDictionary resources in rows.Values)
				foreach (ColumnBase column in resources.Values)
				{
					column.Running				= false;
					bool dispose = true;

					// The key is "instrument full name|period", for example "ES 03-24|1 Min", the
					// same shape that LoadBarsInMainThread builds from arriving bars.
					if (column.RequiresBars)
					{			
						foreach (ColumnBase c in this.columnBaseCollection)
							if (c.RequiresBars && c.Period.Equals(column.Period) && !c.Disposed)
							{
								// The table is also read and changed by worker threads and by
								// LoadBarsInMainThread, so every write goes through its lock.
								lock (this.maintainOnApply)
									this.maintainOnApply.Add(column, column.Instrument.FullName + "|" + column.Period.ToString());
								dispose = false;
								break;
							}
					}

					// Columns that are not parked are disposed now; Dispose failures are logged,
					// not thrown.
					if (dispose)
					{
						try { column.Dispose(); }
						catch (Exception e) { LogEventArgs.ProcessEventArgs(new LogEventArgs("Failed to call 'Dispose' method for market analyzer column '" + column.Name + "': " + e.Message, LogLevel.Error)); }
					}
				}

			// Clearing loaded makes AddInstrumentNow append fresh rows in the recorded order. It
			// also stops InitGrid from creating an empty row too early.
			this.loaded	= false;
			// Clears rows, the label and spacer lists and the grid, then recreates the columns
			// from the templates.
			InitGrid();
			// The layout saved before the column or properties dialog is reloaded here, so column
			// widths and positions survive the rebuild.
			lock(this.restoreLayoutStream)
			{
				this.restoreLayoutStream.Position = 0;
				if (this.restoreLayoutStream.Length > 0)
					grid.DisplayLayout.Load(this.restoreLayoutStream, PropertyCategories.All);
			}
			
			// Instruments are added back in display order, one new row each, and their bar loading
			// is queued.
			for (int i = 0; i < instruments.Count; i++)
				if ((Instrument) instruments[i] != null && (Instrument) instruments[i] != totalRowInstrument)
					AddInstrumentNow((Instrument) instruments[i]);
					
			// info is a SortedList, so labels and blanks are placed in ascending position order,
			// and each insertion at its recorded index rebuilds the old layout from the top down.
			foreach (DictionaryEntry entry in info)
			{	
				// Label entries go back through InsertLabelRow with their saved text.
				if ((bool)((object[])entry.Value)[0])
					this.InsertLabelRow((int) entry.Key, (string) ((object[])entry.Value)[1]);
				else
				{
					// Blank rows are added as data rows with a placeholder entry in rows, so list
					// indices stay aligned.
					UltraDataRow row = grid.DataTable.Rows.Add(false);
					UltraGridRow newRow = grid.Rows.GetRowWithListIndex(row.Index);
					this.rows.Add();

					newRow.Appearance.BorderColor	= GridLineColor;
					newRow.Appearance.BackColor	= BackColor;
					newRow.Appearance.ForeColor	= ForeColor;

					// Commits pending data-source changes before the new row is moved.
					grid.UpdateData();
					try
					{
						// A failed move is ignored. A row that was a listed spacer is recorded in
						// emptyRowList again by its new list index.
						grid.Rows.Move(newRow, (int) entry.Key);
						if ((bool) ((object[])entry.Value)[1])
							emptyRowList.Add(row.Index);
					}
					catch{}
				}
			}

			// The total row is added after the other rows; AddInstrumentNow pins it as fixed.
			if (TotalRowEnabled)
				AddInstrumentNow(totalRowInstrument);

			// From here on, new instruments reuse spacer or empty rows instead of always
			// appending.
			loaded = true;

			// A missing emptyRow, or one whose row was removed (negative list index), forces a new
			// trailing row even if addEmptyRow was cleared.
			if (emptyRow == null || emptyRow.ListIndex < 0)
				addEmptyRow = true;
			EmptyRowMaintenance();

			// Group numbers are rebuilt from the restored display order.
			ResetLabelGroups();

			// restore sorting
			if (sortIndicatorColumn != null && grid.DisplayLayout.Bands[0].Columns.Exists(sortIndicatorColumn.Key))
			{
				// The saved sort column is added back only if a column with its key still exists
				// after the rebuild.
				grid.DisplayLayout.Bands[0].SortedColumns.Add(sortIndicatorColumn.Key, sortIndicatorDesc);
				grid.DisplayLayout.Bands[0].SortedColumns.Add(grid.DisplayLayout.Bands[0].SortedColumns[0], grid.DisplayLayout.Bands[0].SortedColumns[0].SortIndicator == SortIndicator.Descending);
			}

			// Re-sorts with the current sort columns.
			grid.DisplayLayout.Bands[0].SortedColumns.RefreshSort(false);
			
			// Every column is shown again except the hidden DefaultSortColumn.
			for (int i = 0; i < grid.DisplayLayout.Bands[0].Columns.Count; i++)
				if (grid.DisplayLayout.Bands[0].Columns[i].Key != "DefaultSortColumn")
					grid.DisplayLayout.Bands[0].Columns[i].Hidden = false;
			
			// Each template's colors become the column-wide cell colors.
			foreach (ColumnBase column in this.ColumnBaseCollection)
			{
				grid.DisplayLayout.Bands[0].Columns[column.Name].CellAppearance.BackColor = column.BackColor;
				grid.DisplayLayout.Bands[0].Columns[column.Name].CellAppearance.ForeColor = column.ForeColor;
			}
			
			// check what to cleanup
			ArrayList removeFromMaintenance = new ArrayList();
			// A parked column is still needed if some current column has the same name and the
			// same instrument and period key. Those stay parked until their bars arrive; the rest
			// are disposed here.
			foreach (DictionaryEntry entry1 in maintainOnApply)
			{
				bool stillInUse = false;
				foreach (ColumnBaseDictionary resources in rows.Values)
					foreach (ColumnBase column in resources.Values)
						if (column.Name == (entry1.Key as ColumnBase).Name && column.Instrument.FullName + "|" + column.Period.ToString() == entry1.Value as string)
						{
							stillInUse = true;
							break;
						}

				if (!stillInUse)
					removeFromMaintenance.Add(entry1.Key);
			}
			// Parked columns with no match are taken out of the table and disposed, with failures
			// logged.
			foreach (ColumnBase column in removeFromMaintenance)
			{
				maintainOnApply.Remove(column);
				try { column.Dispose(); }
				catch (Exception e) { LogEventArgs.ProcessEventArgs(new LogEventArgs("Failed to call 'Dispose' method for market analyzer column '" + column.Name + "': " + e.Message, LogLevel.Error)); }
			}

			// Fills the rebuilt rows with current values and names.
			DoUpdate();

			// Reapplies editing, comparers, column ratios and the display filter to the new
			// columns.
			OnAfterInitializeLayout(null, null);

			Gui.Globals.Progress.Terminate();
		}

		/// <summary>
		/// The state is held in the menu check mark. The timer still ticks when this is off, but
		/// OnAutoSortTimer then skips the sort.
		/// </summary>
		public bool AutoSortEnabled 
		{ 
            get 
            {
                if (autoSortMenu == null)
                    return false;
                return autoSortMenu.Checked; 
            }
            set
            {
                if (autoSortMenu != null)
                    autoSortMenu.Checked = value; 
            } 
		}

		[Description("# of seconds when auto sorting is triggered.")]
		[Gui.Design.DisplayName("Auto sort seconds"), Category("General")]
		public int AutoSortSeconds
		{
			get { return autoSortSeconds; }
			// Stops the timer, clamps the value to at least one second and restarts the timer with
			// the new interval. Before OnLoad the timer is null, so only the value is stored.
			// Example: 0 becomes 1, which gives a 1000 ms interval.
			set
			{
				if (autoSortTimer != null)
					autoSortTimer.Stop();

				autoSortSeconds	= Math.Max(1, value);
				// Inside the Visual Studio designer process the value is stored but the timer is
				// not started.
				if (Application.ExecutablePath.ToLower().IndexOf("devenv.exe") >= 0)
					return;

				if (autoSortSeconds > 0 && autoSortTimer != null)
				{
					autoSortTimer.Interval	= autoSortSeconds * 1000;
					autoSortTimer.Start();
				}
			}
		}
		
		/// <summary>
		/// Ignores Transparent and Empty, passes the color to the grid, and picks black or white
		/// active-row text to contrast with it.
		/// </summary>
		[Description("Color for background.")]
		[Gui.Design.DisplayName("Color for background"), Category("General")]
		public override System.Drawing.Color BackColor
		{
			get { return base.BackColor; }
			set
			{
				// Transparent and Empty are ignored, so the previous color stays.
				if (value == Color.Transparent || value == Color.Empty)
					return;

				base.BackColor = value;
				if (grid != null)
					grid.DisplayLayout.Appearance.BackColor = value;

				// Brightness is the HSL lightness from 0 to 1. Example: navy (0,0,128) gives about
				// 0.25, so active cells and rows get white text.
				if (BackColor.GetBrightness() >= .5)
				{
					grid.DisplayLayout.Override.ActiveCellAppearance.ForeColor = Color.Black;
					grid.DisplayLayout.Override.ActiveRowAppearance.ForeColor = Color.Black;
				}
				else
				{
					grid.DisplayLayout.Override.ActiveCellAppearance.ForeColor = Color.White;
					grid.DisplayLayout.Override.ActiveRowAppearance.ForeColor = Color.White;
				}

				// Cells being edited are always black on white, whatever the background.
				grid.DisplayLayout.Override.EditCellAppearance.BackColor = Color.White;
				grid.DisplayLayout.Override.EditCellAppearance.ForeColor = Color.Black;

				Refresh();
			}
		}
		
		[Description("# of bars to look back."), Category("General"), Gui.Design.DisplayName("# of bars to look back")]
		public int BarsBack
		{
			get { return barsBack; }
			// Negative values are stored as 0, which means only the last trading day is loaded.
			set { barsBack = Math.Max(0, value); }
		}

		/// <summary>
		/// The clone gets this control's settings through Copy, but none of its columns or rows.
		/// </summary>
		public object Clone()
		{
			MarketAnalyzerControl marketAnalyzer	= new MarketAnalyzerControl();
			Copy(this, marketAnalyzer);
			return marketAnalyzer;
		}

		public ColumnBaseCollection ColumnBaseCollection
		{	
			get 
			{ 
				return this.columnBaseCollection; 
			}
		}

		/// <summary>
		/// Copies display and behavior settings from one control to another through the property
		/// setters, so their clamping and color checks apply. Columns and rows are not copied.
		/// </summary>
		internal static void Copy(MarketAnalyzerControl from, MarketAnalyzerControl to)
		{
			to.AutoSortEnabled		= from.AutoSortEnabled;
			to.AutoSortSeconds		= from.AutoSortSeconds;
			to.BackColor			= from.BackColor;
			to.BarsBack				= from.BarsBack;
			// A font that cannot be applied is logged, and copying goes on with the remaining
			// settings.
			try { to.Font                   = from.Font; }
            catch (Exception e) { LogEventArgs.ProcessEventArgs(new LogEventArgs("Unable to set font '" + from.Font + "': " + e.Message, LogLevel.Error)); }
			to.ForeColor			= from.ForeColor;
			to.GridLineColor		= from.GridLineColor;
			to.HighLightBackColor	= from.HighLightBackColor;
			to.HighLightForeColor	= from.HighLightForeColor;
			to.HighLightSeconds		= from.HighLightSeconds;
			// The alignment field is copied directly; the LabelAlignmentSelect setter is not used.
			to.labelAlignment		= from.labelAlignment;
			to.LabelBackColor		= from.LabelBackColor;
			to.LabelForeColor		= from.LabelForeColor;
			to.RowFilterEnabled		= from.RowFilterEnabled;
			to.SessionData			= from.SessionData;
			to.TotalRowBackColor	= from.TotalRowBackColor;
			to.TotalRowEnabled		= from.TotalRowEnabled;
		}

		/// <summary>
		/// Clones a template into a per-row column tied to the given cell and instrument, applies
		/// bar-graph or custom colors, and queues bar loading when the column needs bars. Returns
		/// null when the clone fails.
		/// </summary>
		private ColumnBase CreateCell(Instrument instrument, ColumnBase template, UltraGridCell cell)
		{
			// A null clone means the template's type can no longer be created. Callers log it and
			// drop the template.
			ColumnBase column	= (ColumnBase) template.Clone();
			if (column == null)
				return null;

			// The column gets this control, its cell, the cell's data type and the instrument
			// before SetUp runs.
			column.BoardControl	= this;
			column.Cell			= cell;
			column.DataType		= cell.Column.DataType;
			column.Instrument	= instrument;
			column.SetUp();
			// Columns that need bars start stopped. LoadBarsInMainThread sets indicator columns
			// running once their bars have arrived.
			column.Running		= !column.RequiresBars;

			// A bar-graph column is registered only for numeric cells. On the total row it is
			// registered only when the template has ShowInTotalRow set.
			if (column.DataType == typeof(double) && column.ColumnType == ColumnType.BarGraph)
			{
				if (instrument != totalRowInstrument || (instrument == totalRowInstrument && template.ShowInTotalRow))
				{
					column.Cell.Appearance.BackColor	= this.BackColor;
					column.Cell.Appearance.ForeColor	= this.ForeColor;
					column.Cell.Appearance.BorderColor	= GridLineColor;
					// Registers the grid column, not the cell, so one entry covers every row of
					// that column.
					if (!barGraphStyleColumns.Contains(grid.DisplayLayout.Bands[0].Columns[column.Cell.Column.Index]))
						barGraphStyleColumns.Add(grid.DisplayLayout.Bands[0].Columns[column.Cell.Column.Index]);
				}
			}
			else if (column.BackColor != (instrument == totalRowInstrument ? TotalRowBackColor : BackColor) || column.ForeColor != ForeColor)
			{
				// Colors are only applied when they differ from the row defaults. On the total row
				// the background is always the total-row color.
				column.Cell.Appearance.BackColor	= instrument == totalRowInstrument ? TotalRowBackColor : column.BackColor;
				column.Cell.Appearance.ForeColor	= column.ForeColor;
			}

			// The total row's placeholder instrument never loads bars; its values are sums.
			if (column.RequiresBars  && column.Instrument != totalRowInstrument)
			{
				// double.MinValue marks the value as still loading. DoUpdateNow leaves it out of
				// the total-row sums.
				column.Value = double.MinValue;

				// Queuing and the thread count share the loadBars lock with the workers, so a
				// worker that is exiting cannot miss a newly queued item.
				lock (loadBars)
				{
					loadBars.Add(column);
					// At most one worker per enabled processor. When the limit is reached, the
					// item waits for a running worker to pick it up.
					if (this.activeBarsLoadThreads < Cbi.Globals.ProcessorsEnabled)
					{
						activeBarsLoadThreads++;
						ThreadPool.QueueUserWorkItem(new WaitCallback(LoadBarsInWorkerThread));
					}
				}
			}
			
			return column;
		}
		
		/// <summary>
		/// Removes a blank spacer by list index and shifts the stored indices above it down by one.
		/// When the target is the trailing emptyRow, that row moves into the first spacer's place
		/// and the spacer is deleted, so an empty entry row always remains.
		/// </summary>
		private void DeleteEmptyRow(int listIndex)
		{
			// Compared by row object because emptyRow is not in emptyRowList.
			if (grid.Rows.GetRowWithListIndex(listIndex) == emptyRow)
			{
				// With no spacers left, the trailing row is kept and nothing is deleted.
				if (emptyRowList.Count == 0)
					return;

				// From here on the method deletes the first spacer rather than the trailing row.
				listIndex = (int) emptyRowList[0];
				
				// emptyRow takes the spacer's display position before the spacer is deleted, so
				// the visible layout looks as if the spacer moved to the end.
				grid.Rows.Move(emptyRow, grid.Rows.GetRowWithListIndex(listIndex).Index);
				
				emptyRowList.RemoveAt(0);
			}
			else
			{
				// A list index that is not a spacer is left alone.
				if (!emptyRowList.Contains(listIndex))
					return;

				emptyRowList.Remove(listIndex);
			}

            // Deleting a data row shifts every later list index down by one. Example: spacers {4,
            // 7} and labels {9}; deleting 4 leaves spacers {6} and labels {8}.
            for (int i = 0; i < emptyRowList.Count; i++)
                if ((int) emptyRowList[i] > listIndex)
                {
                    int value = (int) emptyRowList[i];
                    emptyRowList[i] = value - 1;
                }
			
			for (int i = 0; i < labelListIndices.Count; i++)
                if ((int) labelListIndices[i] > listIndex)
                {
                    int value = (int) labelListIndices[i];
                    labelListIndices[i] = value - 1;
                }
			
			rows.RemoveLabel(listIndex);

			// Deletes without a confirmation prompt.
			grid.Rows.GetRowWithListIndex(listIndex).Delete(false);

			// Group numbers are rebuilt because a row left the display order.
			ResetLabelGroups();
		}
		
		private void DoUpdate()
		{
			// Skipped while the UI is disabled or the control is hidden. The control's load or the
			// next real-time tick catches up.
			if (Gui.Globals.UIDisabled || !Visible)
				return;

			// All cell writes are batched into one grid repaint.
			grid.BeginUpdate();
			// Holding the rows lock stops the map from changing while it is walked.
			lock (rows)
			{
				// Ordinary rows are updated first so that the total row, done afterwards, sums
				// values from this same pass.
				foreach (ColumnBaseDictionary columns in rows.Values)
					if (columns != totalRowColumns)
						DoUpdateNow(columns);

				foreach (ColumnBaseDictionary columns in rows.Values)
					if (columns == totalRowColumns)
						DoUpdateNow(columns);
			}
			grid.EndUpdate();
		}

		/// <summary>
		/// Moves one row's column results into its cells, sums the total row, updates the change
		/// highlight and decides whether the row filter hides the row. Expects exactly one
		/// instrument column per non-empty row, which carries the highlight countdown.
		/// </summary>
		private void DoUpdateNow(ColumnBaseDictionary columns)
		{
			// An empty dictionary belongs to a spacer, label or empty row, so there is nothing to
			// update.
			if (columns.Count == 0)
				return;

			// Set by the first numeric column whose filter condition holds; that column then
			// decides whether the row is hidden.
			bool applyFilter = false;
			ColumnBase instrumentColumn = null;
			bool updateHighlight = false;
			foreach (ColumnBase column in columns.Values)
			{
				// Numeric columns are handled first in each pass; text columns follow in the else
				// branch.
				if (column.DataType == typeof(double))
				{
					// A column that raised an exception shows its raw value, has its pending flags
					// cleared and skips highlighting and filtering.
					if (column.hadException)
					{
						column.Cell.Value = column.Value;
						column.TextSet = false;
						column.ValueSet = false;
						continue;
					}

					// On the total row each summed column is recomputed from scratch over every
					// non-fixed row.
					if (column.Instrument == totalRowInstrument && column.ShowInTotalRow)
					{
						column.Value = 0;

						// Walks data rows by list index and skips fixed rows, which leaves out the
						// total row itself.
						for (int i = 0; i < grid.DataTable.Rows.Count; i++)
							if (grid.Rows.GetRowWithListIndex(i).Fixed == false)
							{
								object tmp = grid.Rows.GetRowWithListIndex(i).Cells[column.Cell.Column.Key].Value;
								if (!(tmp is DBNull))
								{
									// Blank cells and values at the double limits are skipped,
									// which leaves out rows still loading. Example: cells 10,
									// double.MinValue, blank and 5 sum to 15.
									if ((double) tmp < double.MaxValue && (double) tmp > double.MinValue)
										column.Value += (double) tmp;
								}
							}

						// The row is pinned again on every pass.
						grid.Rows[column.Cell.Row.Index].Fixed = true;
					}

					// A change in value starts a new highlight countdown. NaN never counts as a
					// change.
					if (this.HighLightSeconds > 0 && !double.IsNaN(column.Value))
					{
						if (column.Value != column.OldValue)
							updateHighlight	= true;
					}
					// The value is remembered so the next pass can compare with it.
					column.OldValue = column.Value;

					// The cell is written only when the column reported a new value and the cell
					// still exists. A property reset reruns the cell conditions even without a new
					// value.
					if ((column.ValueSet && !column.Cell.Disposed) || propertyReset)
					{
						// During a property reset the cell value is not overwritten; only the
						// conditions are evaluated again.
						if (!propertyReset)
							column.Cell.Value = column.Value;
						column.CellConditionText = string.Empty;

                        column.TextSet = false;
						column.ValueSet = false;

						// Conditions run after the condition text is cleared, so a condition can
						// set new text that ConversionDataFilter then shows.
						column.CheckCellConditions();
					}

					// Filter checks stop after the first column that returns true.
					if (applyFilter == false && RowFilterEnabled && !column.Cell.Disposed)
						applyFilter = column.CheckFilterConditions();
				}
				else
				{
					// Text columns start a highlight when their text changes.
					if (this.HighLightSeconds > 0 && column.Text != column.OldText)
						updateHighlight = true;
					column.OldText = column.Text;

					// The instrument column is remembered because the highlight is drawn on its
					// cell.
					if (column.Name == instrumentColumnName)
						instrumentColumn = column;

					if (column.TextSet || column.hadException)
					{
						if (!column.Cell.Disposed)
						{
							// A column that raised an exception shows "#check log#" instead of its
							// text.
							column.Cell.Value = column.hadException ? "#check log#" : column.Text;
							column.TextSet = false;
						}
					}
				}
			}
			
			// highlight row change
			Trace.Assert(instrumentColumn != null);
			// A change resets the countdown to the full HighLightSeconds.
			if (updateHighlight && this.HighLightSeconds > 0)
				instrumentColumn.HighLightSecondsRemaining = this.HighLightSeconds;

			int currentTimeout;
			// The post-decrement reads the old count. A positive count queues the cell for
			// highlight painting. Passes run roughly once per uiUpdateMilliSeconds, so the count
			// works like seconds. Example: HighLightSeconds 1; the change pass reads 1 and queues
			// the cell, and the next pass reads 0 and restores normal colors.
			if ((currentTimeout = instrumentColumn.HighLightSecondsRemaining--) > 0)
				lock (instrumentColumns2HighLight)
					instrumentColumns2HighLight.Add(instrumentColumn);

            // Normal colors are set when the countdown has run out or when a new change starts
            // one. For queued cells, OnRealTimeDataUpdated then paints the highlight on top.
            if (!instrumentColumn.Cell.Disposed)
			    if (currentTimeout <= 0 || updateHighlight)
			    {
				    instrumentColumn.Cell.Appearance.BackColor	= instrumentColumn.Cell.Row == totalRow ? TotalRowBackColor : BackColor;
				    instrumentColumn.Cell.Appearance.ForeColor	= ForeColor;
			    }

			// Filtered rows are hidden, and shown again once no filter condition holds.
			columns.row.Hidden		= applyFilter;
		}

		/// <summary>
		/// Paints bar graphs after the background of bar-graph cells, and keeps each cell's own
		/// colors when its row, cell or column header is active. Returns true only after a bar
		/// graph has been drawn.
		/// </summary>
		public bool DrawElement(Infragistics.Win.DrawPhase drawPhase, ref Infragistics.Win.UIElementDrawParams drawParams)
		{
			// Bar graphs are drawn after the background, which keeps the border and active tint
			// underneath.
			if (drawParams.DrawPhase == DrawPhase.AfterDrawBackColor)
			{
				// The drawn element may be nested inside the cell, so the cell element is found
				// through its ancestors.
				CellUIElement el = drawParams.Element.GetAncestor(typeof(CellUIElement)) as CellUIElement;
				UltraGridCell cell = el.Cell;
				// Draws only for numeric cells of registered bar-graph columns. The template is
				// looked up by grid column index, which relies on ColumnBaseCollection keeping the
				// grid's column order.
				if (cell != null && cell.Value is double && cell.Column.Index < this.columnBaseCollection.Count && this.barGraphStyleColumns.Contains(cell.Column))
				{
					// The brush color is set in each case below and the brush is disposed after
					// drawing.
					SolidBrush graphBrush	= new SolidBrush(Color.Empty);
					double barValue			= cell.Value is double ? (double) cell.Value : 0;
					ColumnBase columnBase	= this.columnBaseCollection[cell.Column.Index];
					// Share of the range from reference to growth maximum, clamped to 0..1.
					// Example: reference 0, maximum 100, value 25 gives 0.25; a value above 100
					// gives 1 and a value below 0 gives 0.
					double ratio = ((double) Math.Max(columnBase.BarGraphReferenceValue, Math.Min(columnBase.BarGraphGrowthMaxValue, barValue)) - columnBase.BarGraphReferenceValue) / (columnBase.BarGraphGrowthMaxValue - columnBase.BarGraphReferenceValue);
					switch (columnBase.BarGraphGrowthType)
					{
						// Center mode grows from the middle of the cell: to the right for values
						// at or above the reference, and to the left in AltBarColor for values
						// below it.
						case BarGraphGrowthType.Center:
							if (barValue < columnBase.BarGraphReferenceValue)
							{
								// Below the reference the ratio uses the mirrored range. Example:
								// reference 0, maximum 100, value -50 clamps within -100..0 and
								// gives |-50/100| = 0.5, half of the left half.
								ratio = Math.Abs(((double) Math.Min(columnBase.BarGraphReferenceValue, Math.Max(columnBase.BarGraphReferenceValue - (columnBase.BarGraphGrowthMaxValue - columnBase.BarGraphReferenceValue), barValue)) - columnBase.BarGraphReferenceValue) / (columnBase.BarGraphGrowthMaxValue - columnBase.BarGraphReferenceValue));
								graphBrush.Color		= columnBase.AltBarColor; 
								// The bar ends at the horizontal center and reaches left by ratio
								// times half the width. Its height is half the cell, starting a
								// quarter down.
								Rectangle graphRectFlipped = new Rectangle(drawParams.Element.RectInsideBorders.X + drawParams.Element.RectInsideBorders.Width / 2 - (int) (ratio * drawParams.Element.RectInsideBorders.Width / 2), drawParams.Element.RectInsideBorders.Y + drawParams.Element.RectInsideBorders.Height / 4, (int) (ratio * drawParams.Element.RectInsideBorders.Width / 2), drawParams.Element.RectInsideBorders.Height / 2);
								drawParams.Graphics.FillRectangle(graphBrush, graphRectFlipped);					
							}
							else
							{
								graphBrush.Color		= columnBase.BarColor; 
								// The bar starts at the horizontal center and reaches right by
								// ratio times half the width.
								Rectangle graphRect		= new Rectangle(drawParams.Element.RectInsideBorders.X + drawParams.Element.RectInsideBorders.Width / 2, drawParams.Element.RectInsideBorders.Y + drawParams.Element.RectInsideBorders.Height / 4, (int) (ratio * drawParams.Element.RectInsideBorders.Width / 2), drawParams.Element.RectInsideBorders.Height / 2);
								drawParams.Graphics.FillRectangle(graphBrush, graphRect);
							}
							break;
						// Right-to-left bars are anchored at the right edge and reach left by
						// ratio times the full width.
						case BarGraphGrowthType.RightToLeft:
							graphBrush.Color = columnBase.BarColor; 
							// X is the right edge minus the bar width. Example: width 200 and
							// ratio 0.25 give a 50-pixel bar starting 150 pixels in.
							Rectangle graphRectFlipped2 = new Rectangle(drawParams.Element.RectInsideBorders.X + drawParams.Element.RectInsideBorders.Width - (int) (ratio * drawParams.Element.RectInsideBorders.Width), drawParams.Element.RectInsideBorders.Y + drawParams.Element.RectInsideBorders.Height / 4, (int) (ratio * drawParams.Element.RectInsideBorders.Width), drawParams.Element.RectInsideBorders.Height / 2);
							drawParams.Graphics.FillRectangle(graphBrush, graphRectFlipped2);					
							break;
						// Left-to-right, and any unknown growth type, anchors the bar at the left
						// edge.
						case BarGraphGrowthType.LeftToRight:
						default:
							graphBrush.Color = columnBase.BarColor; 
							Rectangle graphRect2 = new Rectangle(drawParams.Element.RectInsideBorders.X, drawParams.Element.RectInsideBorders.Y + drawParams.Element.RectInsideBorders.Height / 4, (int) (ratio * drawParams.Element.RectInsideBorders.Width), drawParams.Element.RectInsideBorders.Height / 2);
							drawParams.Graphics.FillRectangle(graphBrush, graphRect2);
							break;
					}					
					graphBrush.Dispose();	

					return true;
				}		
				else 
					return false;
				
			}
			else if (drawPhase == DrawPhase.BeforeDrawForeground)
			{	
				// For active cells, rows or headers, the cell's own fore color wins: first the
				// cell's appearance, then the row's cell appearance, then the column's cell
				// appearance.
				UltraGridCell cell = drawParams.Element.GetContext(typeof(UltraGridCell)) as UltraGridCell;
				if (cell.Activated ||  cell.Row.Activated || cell.Column.Header.Activated)
				{
					if (cell.HasAppearance && !cell.Appearance.ForeColor.IsEmpty)
						drawParams.AppearanceData.ForeColor = cell.Appearance.ForeColor;
					else if (cell.Row.HasCellAppearance && !cell.Row.CellAppearance.ForeColor.IsEmpty)
						drawParams.AppearanceData.ForeColor = cell.Row.CellAppearance.ForeColor;
					else if (cell.Column.HasCellAppearance && !cell.Column.CellAppearance.ForeColor.IsEmpty)
						drawParams.AppearanceData.ForeColor = cell.Column.CellAppearance.ForeColor;
				}
			}
			else if (drawPhase == DrawPhase.BeforeDrawBackColor)
			{
				// Background pass for non-bar cells. On active rows, cells, or headers it keeps a
				// 150-alpha blend of the cell's own background.
				UltraGridCell cell = drawParams.Element.GetContext(typeof(UltraGridCell)) as UltraGridCell;
				if (cell.Activated || cell.Row.Activated || cell.Column.Header.Activated)
				{
					if (cell.HasAppearance && !cell.Appearance.BackColor.IsEmpty)
					{
						drawParams.AppearanceData.BackColor = Color.FromArgb(150, cell.Appearance.BackColor);
					}
					else if (cell.Row.HasCellAppearance && !cell.Row.CellAppearance.BackColor.IsEmpty)
					{
						drawParams.AppearanceData.BackColor = Color.FromArgb(150, cell.Row.CellAppearance.BackColor);
					}
					else if (cell.Column.HasCellAppearance && !cell.Column.CellAppearance.BackColor.IsEmpty)
					{
						drawParams.AppearanceData.BackColor = Color.FromArgb(150, cell.Column.CellAppearance.BackColor);
					}
                    else if (cell.Row.HasAppearance)
                    {
                        // The row appearance is used last, and only when it is neither empty nor
                        // white, so ordinary white rows keep the default active tint.
                        if (!cell.Row.Appearance.BackColor.IsEmpty && cell.Row.Appearance.BackColor != Color.White)
							drawParams.AppearanceData.BackColor = Color.FromArgb(150, cell.Row.Appearance.BackColor);
                    }
                }
			}
			
			// False leaves the grid's default drawing in place for every case not handled above.
			return false;
		}

		
		/// <summary>
		/// Adds the trailing empty entry row, unless addEmptyRow was cleared, in which case it only
		/// sets the flag back to true. In a grid with no rows, or only the total row, it first adds
		/// nine blank spacers so new grids open with room to type.
		/// </summary>
		private void EmptyRowMaintenance()
		{
			// A cleared flag means the caller already reused or reserved a row; one call is
			// skipped.
			if (!addEmptyRow)
			{
				addEmptyRow = true;
				return;
			}

			// && binds tighter than ||, so this reads as: the total row is on and is the only row,
			// or the total row is off and there are no rows.
			if (TotalRowEnabled && grid.Rows.Count == 1 || !TotalRowEnabled && grid.Rows.Count == 0)
			{
				UltraDataRow dataRow;
				// Nine spacers are listed in emptyRowList; together with the trailing row that
				// makes ten rows.
				for (int i = 0; i < 9; i++)
				{
					dataRow	= grid.DataTable.Rows.Add(true);
					emptyRowList.Add(dataRow.Index);
					grid.Rows.GetRowWithListIndex(dataRow.Index).Appearance.BorderColor	= GridLineColor;
					grid.Rows.GetRowWithListIndex(dataRow.Index).Appearance.BackColor	= BackColor;
					grid.Rows.GetRowWithListIndex(dataRow.Index).Appearance.ForeColor	= ForeColor;
					// Every data row gets a placeholder in rows to keep list indices aligned.
					rows.Add();
				}
				dataRow		= grid.DataTable.Rows.Add(true);
				emptyRow	= grid.Rows.GetRowWithListIndex(dataRow.Index);
				rows.Add();
			}
			else
			{
				// In a grid that already has rows, only the trailing row is added.
				UltraDataRow dataRow;
				dataRow			= grid.DataTable.Rows.Add(true);
				emptyRow	= grid.Rows.GetRowWithListIndex(dataRow.Index);
				rows.Add();
			}

			// The trailing row always takes the current grid-line, background and fore colors.
			emptyRow.Appearance.BorderColor		= GridLineColor;
			emptyRow.Appearance.BackColor		= BackColor;
			emptyRow.Appearance.ForeColor		= ForeColor;
		}

		/// <summary>
		/// Flips the alerts check mark through the property.
		/// </summary>
		private void EnableAlerts(object sender, EventArgs e)
		{
			AlertsEnabled = !alertsMenu.Checked;
		}

		/// <summary>
		/// Flips auto sorting and starts or stops the timer to match. The timer must already exist,
		/// which it does only after OnLoad.
		/// </summary>
		private void EnableAutoSort(object sender, EventArgs e)
		{
			AutoSortEnabled = !autoSortMenu.Checked;

			if (AutoSortEnabled)
				autoSortTimer.Start();
			else
				autoSortTimer.Stop();
		}
		
		/// <summary>
		/// Flips the row filter through the property; DoUpdateNow applies it on its next pass.
		/// </summary>
		private void EnableRowFilter(object sender, EventArgs e)
		{
			RowFilterEnabled = !rowFilterMenu.Checked;
		}

		/// <summary>
		/// Only passes the value to the base control; InitGrid copies it to the grid.
		/// </summary>
		[Description("Set the font."), Category("General"), Gui.Design.DisplayName("Font")]
		public override Font Font
		{
			get { return base.Font; }
            set
            {
                base.Font = value;
            }
		}

		/// <summary>
		/// Ignores Transparent and Empty; other colors apply to the control and to new or restyled
		/// rows.
		/// </summary>
		[Description("Color for foreground."), Category("General"), Gui.Design.DisplayName("Color for foreground")]
		public override System.Drawing.Color ForeColor
		{
			get { return base.ForeColor; }
			set
			{
				if (value == Color.Transparent || value == Color.Empty)
					return;

				base.ForeColor = value;

				// Edit cells stay black on white regardless of the chosen fore color.
				grid.DisplayLayout.Override.EditCellAppearance.BackColor = Color.White;
				grid.DisplayLayout.Override.EditCellAppearance.ForeColor = Color.Black;

				Refresh();
			}
		}

		/// <summary>
		/// Tells the grid which draw phase to route to DrawElement for each element. The bar-graph
		/// check comes first, so bar-graph cells get only the after-background pass.
		/// </summary>
		public DrawPhase GetPhasesToFilter(ref UIElementDrawParams drawParams)
		{
			// Elements inside a bar-graph column get the after-background phase, where the bar is
			// drawn.
			if (drawParams.Element is EmbeddableUIElementBase && drawParams.Element.GetContext(typeof(UltraGridCell)) != null)
			{
				UltraGridCell cell = drawParams.Element.GetContext(typeof(UltraGridCell)) as UltraGridCell;
				if (barGraphStyleColumns.Contains(cell.Column))
					return DrawPhase.AfterDrawBackColor;
			}

			// Text elements inside any cell get the before-foreground phase, where active rows
			// keep their own text color.
			if (drawParams.Element is TextUIElementBase && drawParams.Element.GetContext(typeof(UltraGridCell)) != null)
				return DrawPhase.BeforeDrawForeground;
			// Other embeddable cell elements get the before-background phase, where active rows
			// keep a blend of their own background.
			if (drawParams.Element is EmbeddableUIElementBase && drawParams.Element.GetContext(typeof(UltraGridCell)) != null)
				return DrawPhase.BeforeDrawBackColor;
			return DrawPhase.None;
		}

		/// <summary>
		/// Returns the session template for loading an instrument's bars. It is called from worker
		/// threads, which is why it locks.
		/// </summary>
		internal Session GetSession(Instrument instrument)
		{
			// Locks on the control; the same lock serializes concurrent calls from workers.
			lock (this)
			{
				// A set template other than "use instrument settings" applies to every instrument.
				if (SessionData.Length > 0 && SessionData != Session.UseInstrumentSettings)
				{
					Session session = Session.String2Session(SessionData);
					// An unknown template name is logged, and the instrument's own session is used
					// instead.
					if (session == null)
					{
						LogEventArgs.ProcessEventArgs(new LogEventArgs("Your market analyzer references a session template that no longer exists. " + Cbi.Globals.ProductName + " will use the session template defined for this instrument.", LogLevel.Error));
						return instrument.MasterInstrument.Session;
					}

					return session;
				}
				return instrument.MasterInstrument.Session;				
			}
		}
        
        /// <summary>
        /// Ignores Transparent and Empty. In the designer process the value is stored without a
        /// refresh.
        /// </summary>
        [Gui.Design.DisplayName("Color for grid lines"), Category("General")]
		[Description("Color for grid lines.")]
		public System.Drawing.Color GridLineColor
		{
			get { return gridLineColor; }
			set
			{
				if (value == Color.Transparent || value == Color.Empty)
					return;

				gridLineColor = value;

				if (Application.ExecutablePath.ToLower().IndexOf("devenv.exe") >= 0)
					return;

				Refresh();
			}
		}

		/// <summary>
		/// Background painted on instrument cells while they are queued for highlighting.
		/// </summary>
		[Gui.Design.DisplayName("Color for background"), Category("Row change highlight")]
		[Description("Color for background.")]
		public System.Drawing.Color HighLightBackColor
		{
			get { return highLightBackColor; }
			set { highLightBackColor = value; }
		}
		
		/// <summary>
		/// Text color painted on instrument cells while they are queued for highlighting.
		/// </summary>
		[Gui.Design.DisplayName("Color for foreground"), Category("Row change highlight")]
		[Description("Color for foreground.")]
		public System.Drawing.Color HighLightForeColor
		{
			get { return highLightForeColor; }
			set { highLightForeColor = value; }
		}
		
		/// <summary>
		/// The countdown length used by DoUpdateNow. Zero disables highlighting, because both
		/// highlight checks test for a value above zero.
		/// </summary>
		[Description("The duration in seconds the instrument cell will remain highlighted. Set to a value of zero to disable highlighting."), Category("Row change highlight"), Gui.Design.DisplayName("Duration in seconds")]
        public int HighLightSeconds
        {
            get { return highLightSeconds; }
            set { highLightSeconds = value; }
        }
        
		/// <summary>
		/// Empties rows, the label and spacer lists, the grouping and the grid, then creates one
		/// grid column per template plus a hidden DefaultSortColumn that starts as the sort column.
		/// </summary>
		internal void InitGrid()
		{
			// Clearing rows happens under its lock because DoUpdate may be walking it.
			lock (rows)
				rows.Clear();
			totalRowColumns	= null;
			totalRow			= null;
			labelListIndices.Clear();
			// Columns and data rows are dropped together, so every list index starts again from
			// zero.
			grid.DataTable.Band.Columns.Clear();
			grid.DataTable.Rows.Clear();
			emptyRowList.Clear();
			visibleIndexGrouping.Clear();

			// Outside a rebuild, a trailing entry row is added at once.
			if (loaded == true)
				EmptyRowMaintenance();

			// The grid takes the control's font for the new layout.
			grid.Font = Font;
			
			// Grid columns are created in template order, so a grid column index matches its
			// template index.
			foreach (ColumnBase column in ColumnBaseCollection)
            {
				grid.DataTable.Band.Columns.Add(column.Name, column.DataType);
				// The instrument column is identified by its class name, and its name becomes the
				// key for instrument and label text.
				if (column.GetType().FullName == "VeltaLia.MarketAnalyzer.Instrument")
					this.instrumentColumnName = column.Name;
            }

			// The move handler is detached while the hidden column is added and sorted, so
			// OnAfterColPosChanged does not react to these changes.
			grid.AfterColPosChanged -= new AfterColPosChangedEventHandler(OnAfterColPosChanged);

			// DefaultSortColumn holds "LabelN" on label rows and stays blank on other rows;
			// ColSpan uses it to recognize label rows.
			grid.DataTable.Band.Columns.Add("DefaultSortColumn", typeof(string));
			grid.DisplayLayout.Bands[0].Columns["DefaultSortColumn"].Hidden				= true;
			grid.DisplayLayout.Bands[0].Columns["DefaultSortColumn"].ExcludeFromColumnChooser	= ExcludeFromColumnChooser.True;
			// Sorting on this hidden column first gives the grid a defined starting order.
			grid.DisplayLayout.Bands[0].SortedColumns.Add("DefaultSortColumn", false);

			grid.AfterColPosChanged += new AfterColPosChangedEventHandler(OnAfterColPosChanged);

			// Repaints and then reapplies comparers, ratios and editing to the new columns.
			grid.Invalidate();
			OnAfterInitializeLayout(null, null);
		}

		/// <summary>
		/// Appends a blank data row, records it as a spacer and, when asked, moves it to a display
		/// position.
		/// </summary>
		private void InsertBlankRow(bool insertion, int insertionIndex)
		{
			// The spacer's list index is recorded before anything else can shift it.
			UltraDataRow dataRow		= grid.DataTable.Rows.Add(true);
			emptyRowList.Add(dataRow.Index);
			// The new data row's list index must equal the number of entries in rows; otherwise
			// the grid and rows are out of step and an exception is thrown before rows is changed.
			if (dataRow.Index != rows.ListIndex2Instrument.Count)
				throw new Exception("listIndices do not match");
			rows.Add();

			UltraGridRow newRow			= grid.Rows.GetRowWithListIndex(dataRow.Index);
			// Without insertion the row stays at the end, which is how RestoreFromXml rebuilds
			// blanks in saved order.
			if (insertion)
				grid.Rows.Move(newRow, insertionIndex);
			// Text in the row is centered.
			newRow.CellAppearance.TextHAlign	= Infragistics.Win.HAlign.Center;
			newRow.Appearance.BorderColor	= GridLineColor;
			newRow.Appearance.BackColor	= BackColor;
			newRow.Appearance.ForeColor	= ForeColor;

			// Group numbers are rebuilt for the changed display order.
			ResetLabelGroups();
		}
		
		/// <summary>
		/// Appends a label data row, marks it in DefaultSortColumn, gives it text, moves it to the
		/// given display index and returns the grid row.
		/// </summary>
		private UltraGridRow InsertLabelRow(int index, string name)
		{
			UltraDataRow dataRow		= grid.DataTable.Rows.Add(true);
			// Same alignment check as InsertBlankRow: the row's list index must equal the number
			// of entries in rows.
			if (dataRow.Index != rows.ListIndex2Instrument.Count)
				throw new Exception("listIndices do not match");
			rows.Add();
			
			// The marker counts the labels already present, so the third label gets "Label2". A
			// non-blank value here is what makes ColSpan span the row.
			dataRow.SetCellValue("DefaultSortColumn", "Label" + this.labelListIndices.Count.ToString());
			// An empty name becomes "Label".
			dataRow.SetCellValue(instrumentColumnName, (name == string.Empty ? "Label" : name));
			UltraGridRow newRow			= grid.Rows.GetRowWithListIndex(dataRow.Index);
			// Moving the row sets its display position; the list index stays the same.
			grid.Rows.Move(newRow, index);

			newRow.Appearance.BorderColor			= GridLineColor;

			// Only the instrument cell is colored, because ColSpan stretches it over the whole
			// row.
			newRow.Cells[instrumentColumnName].Appearance.ForeColor	= this.LabelForeColor;
			newRow.Cells[instrumentColumnName].Appearance.BackColor	= this.LabelBackColor;
			newRow.CellAppearance.TextHAlign			= this.labelAlignment;

			// The list index is recorded once, even if this is called twice for the same row.
			if (!this.labelListIndices.Contains(dataRow.Index))
				this.labelListIndices.Add(dataRow.Index);
			
			ResetLabelGroups();

			return newRow;
		}

		/// <summary>
		/// Gets or sets the instrument of the active row. Hidden from the property grid.
		/// </summary>
		[Browsable(false)]
		public Instrument Instrument
		{
			get
			{
				// The trailing empty row has no instrument. Label and spacer rows map to null in
				// ListIndex2Instrument.
				if (grid.ActiveRow != null && grid.ActiveRow != emptyRow)
					return (Instrument) rows.ListIndex2Instrument[grid.ActiveRow.ListIndex];
				return null;
			}
			set 
			{ 
				// The setter looks for the first list index whose instrument has the same full
				// name and activates that row. An unknown instrument changes nothing.
				int index;
				for (index = 0; index < rows.ListIndex2Instrument.Count; index++)
					if (rows.ListIndex2Instrument[index] != null)
						if (((Instrument)rows.ListIndex2Instrument[index]).FullName == value.FullName) break;
				// The loop ran to the end without finding a match.
				if (index == rows.ListIndex2Instrument.Count) 
					return;
				// The list index is turned into the grid row, which triggers OnAfterRowActivate.
				grid.Rows.GetRowWithListIndex(index).Activated = true;
			}
		}

		/// <summary>
		/// The getter casts HAlign straight to LabelHAlign, so it gives the matching member only
		/// while the enum numbers are the same (Left 1, Center 2, Right 3).
		/// </summary>
		[Description("Label alignment."), Category("Label Row"), Gui.Design.DisplayName("Alignment")]
		public LabelHAlign LabelAlignmentSelect
		{
			get { return (LabelHAlign) this.labelAlignment; }
			set
			{
				// Any value outside the three members falls back to left alignment.
				switch (value)
				{
					case LabelHAlign.Left:
					default:    this.labelAlignment	= Infragistics.Win.HAlign.Left; break;
					case LabelHAlign.Center: this.labelAlignment	= Infragistics.Win.HAlign.Center; break;
					case LabelHAlign.Right:  this.labelAlignment	= Infragistics.Win.HAlign.Right; break;
				}
			}
		}
		
		/// <summary>
		/// Ignores Transparent and Empty. Takes effect on labels inserted afterwards.
		/// </summary>
		[Description("Color for label background." ), Category("Label Row"), Gui.Design.DisplayName("Color for background")]
		public System.Drawing.Color LabelBackColor
		{
			get { return labelBackColor; }
			set
			{
				if (value == Color.Transparent || value == Color.Empty)
					return;

				labelBackColor	= value;
			}
		}
		
		/// <summary>
		/// Ignores Transparent and Empty. Takes effect on labels inserted afterwards.
		/// </summary>
		[Description("Color for label foreground."), Category("Label Row"), Gui.Design.DisplayName("Color for foreground")]
		public System.Drawing.Color LabelForeColor
		{
			get { return labelForeColor; }
			set
			{
				if (value == Color.Transparent || value == Color.Empty)
					return;

				labelForeColor	= value;
			}
		}

		/// <summary>
		/// Runs on the UI thread for each finished load. It disposes the parked column that the new
		/// bars replace, then feeds all loaded bars to the column as one insert.
		/// </summary>
		private void LoadBarsInMainThread(object columnBase, object bars)
		{
			// A column disposed while its bars were loading, for example by RemoveRow or a
			// rebuild, is ignored; the bars its indicator was put on are disposed with it.
			if ((columnBase as ColumnBase).Disposed)
			{
				(bars as Data.Bars).Dispose();
				// Nothing else runs for a column that was disposed while loading.
				return;
			}

			// dispose any old column(s) that have not disposed after apply()
			ColumnBase columnToDispose = null;
			// Only the first parked column with the same "instrument full name|period" key is
			// taken out and disposed.
			lock(this.maintainOnApply)
			{
				foreach (DictionaryEntry entry in maintainOnApply)
					if ((string) entry.Value == (bars as Data.Bars).Instrument.FullName + "|" + (bars as Data.Bars).Period.ToString()) 
					{
						columnToDispose = entry.Key as ColumnBase;
						maintainOnApply.Remove(entry.Key);
						break;
					}
			}

			// The replaced column is disposed outside the table lock; a failing Dispose is logged.
			if (columnToDispose != null)
			{
				try { columnToDispose.Dispose(); }
				catch (Exception e) { LogEventArgs.ProcessEventArgs(new LogEventArgs("Failed to call 'Dispose' method for market analyzer column '" + columnToDispose.Name + "': " + e.Message, LogLevel.Error)); }
			}

			// An indicator column is set running before processing, and is processed only when at
			// least one bar was loaded.
			if (columnBase is IndicatorColumn)
			{
				(columnBase as IndicatorColumn).Running = true;
				// The range covers every loaded bar, from 0 to Count - 1.
				if ((bars as Data.Bars).Count > 0)
					(columnBase as IndicatorColumn).Process(this, new BarUpdateEventArgs(ErrorCode.NoError, string.Empty, Operation.Insert, bars as Data.Bars, 0, (bars as Data.Bars).Count - 1));
			}
			else if (columnBase is ColumnBase && (columnBase as ColumnBase).RequiresBars)
				(columnBase as ColumnBase).Process(this, new BarUpdateEventArgs(ErrorCode.NoError, string.Empty, Operation.Insert, bars as Data.Bars, 0, (bars as Data.Bars).Count - 1));
		}

		
		/// <summary>
		/// Worker loop: takes a load request from the queue, loads the bars, wires the column's
		/// bar-update handler and hands the result to the UI thread. It stops when the queue is
		/// empty; a user abort, application exit or removal of the control stops it early, clears
		/// the queue and disposes the parked columns.
		/// </summary>
		private void LoadBarsInWorkerThread(object state)
		{
			// Parent becoming null means the control left its window, and the loop ends.
			while (!Gui.Globals.Progress.Aborted && !Gui.Globals.ApplicationExiting && Parent != null)
			{
				// get top usable load bars request
				ColumnBase columnBase = null;
				// The queue is read under its lock, shared with CreateCell, RemoveRow and other
				// workers.
				lock(loadBars)
				{
					// An empty queue ends the worker. The count is decremented under the same lock
					// that CreateCell uses when deciding whether to start a worker.
					if (loadBars.Count == 0)
					{
						activeBarsLoadThreads--;
						return;
					}
					// The first queued item is the starting choice; the scan below may pick
					// another one.
					columnBase = loadBars[0] as ColumnBase;

					// look for largest
					BarsType barsType = BarsType.GetInstance(columnBase.Period);
					// Look-back is measured in days from the period and bar count, using the
					// indicator's own count for indicator columns.
					int largestInitialLookback = barsType.GetInitialLookBackDays(columnBase.Period, columnBase is IndicatorColumn ? (columnBase as IndicatorColumn).BarsBack : this.BarsBack);
					foreach (ColumnBase tmp in loadBars)
					{
						BarsType tmpBarsType = BarsType.GetInstance(tmp.Period);
						int tmpInitialLookback = tmpBarsType.GetInitialLookBackDays(tmp.Period, tmp is IndicatorColumn ? (tmp as IndicatorColumn).BarsBack : this.BarsBack);
						// Among requests built from the same base bars type as the first one, the
						// one with the most look-back days wins. Example: the first needs 5 days
						// and another needs 30, so the 30-day request is loaded now.
						if (tmpBarsType.BuiltFrom == barsType.BuiltFrom && tmpInitialLookback > largestInitialLookback)
						{
							columnBase					= tmp;
							largestInitialLookback	= tmpInitialLookback;
						}
					}

					// The chosen request leaves the queue before the lock is released, so no other
					// worker loads it too.
					loadBars.Remove(columnBase);
				}

				// load bars
				int barsBack = columnBase is IndicatorColumn ? (columnBase as IndicatorColumn).BarsBack : this.BarsBack;
				// A progress window is shown only when bars are loaded by count.
				if (barsBack > 0)
				{
					// The window is owned by the parent form when the parent is a form.
					Gui.Globals.Progress.Initialize(0, true, Parent is Form ? Parent as Form : null);
					Gui.Globals.Progress.Message = "Loading data... " + columnBase.Instrument.FullName;
					// re-check if aborted after UI update
					if (Gui.Globals.Progress.Aborted)
					{
						Gui.Globals.Progress.Terminate();
						break;
					}
				}

				// In replay, the last trading day is the day before the replay start; otherwise it
				// is today.
				Data.Bars input = null;
                DateTime now = DateTime.Now;
                DateTime lastTradingDay = now.Date;
				if (Cbi.Globals.ReplayConnection != null)
				{
					DateTime to = ((ReplayOptions) Cbi.Globals.ReplayConnection.Options).From;
					lastTradingDay = to.AddDays(-1);
				}
				// With a count, the given number of bars is loaded back from the last trading day.
				if (barsBack > 0)
				{
					input	= Data.Bars.GetBarsAgo(columnBase.Instrument, columnBase.Period, barsBack, lastTradingDay, GetSession(columnBase.Instrument), Bars.SplitAdjust, Bars.DividendAdjust, false);
                    // A start after the end is clamped to the end.
                    if (input.From > input.To) input.From = input.To;
				}
				else
					input	= new Data.Bars(columnBase.Instrument, columnBase.Period, lastTradingDay, lastTradingDay, GetSession(columnBase.Instrument), Bars.SplitAdjust, Bars.DividendAdjust, false);

				// Scans the column's own methods for an OnBarUpdate that takes no parameters. It
				// is wired only when ColumnBase does not declare it and no handler has been wired
				// yet.
				foreach (MethodInfo m in columnBase.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				{
					ParameterInfo[] pInfo = m.GetParameters();
					// Skipped: names not starting with "On", methods with more than one parameter,
					// methods declared on ColumnBase itself, and every method once a handler
					// exists.
					if (m.Name.Substring(0, 2) != "On" || pInfo.Length > 1 || m.DeclaringType == typeof(ColumnBase) || columnBase.barUpdateEventHandler != null)
						continue;
					else
					{
						switch(m.Name)
						{
							// The handler is stored on the column when subscribed, so each column
							// subscribes to its bars once.
							case "OnBarUpdate":		if (pInfo.Length == 0) input.Bar +=	columnBase.barUpdateEventHandler = new BarUpdateEventHandler(columnBase.Process); break;
						}	
					}
				}

				// Closes the progress window opened above for a load by count.
				if (barsBack > 0)
					Gui.Globals.Progress.Terminate();

				// The indicator and the lead indicator are bound to the loaded period and
				// instrument before the input is set.
				if (columnBase is IndicatorColumn)
					(columnBase as IndicatorColumn).Indicator.SetBarsPeriodInstrument(input.Period, input.Instrument);

				columnBase.LeadIndicator.SetBarsPeriodInstrument(input.Period, input.Instrument);
				columnBase.Input					= input;
				// Processing is handed to the UI thread asynchronously; the worker goes straight
				// on to the next request.
				Cbi.Globals.SynchronizeInvoke.AsyncInvoke(new Connection.WorkerArgs2(LoadBarsInMainThread), new object[]{columnBase, input});
			}

			// loading was interrupted: drop pending requests and dispose columns kept on apply
			lock (loadBars)
			{
				// Pending requests are dropped, since the loop stopped without finishing them.
				loadBars.Clear();
				Hashtable tmpDisposeAfterApply = null;
				lock (maintainOnApply)
				{
					// The parked table is copied and emptied under its lock, and the copy is
					// disposed. Dispose failures are logged.
					tmpDisposeAfterApply = (Hashtable) maintainOnApply.Clone();
					maintainOnApply.Clear();
				}
				foreach (DictionaryEntry entry in tmpDisposeAfterApply)
				{
					try { (entry.Key as ColumnBase).Dispose(); }
					catch (Exception e1) { LogEventArgs.ProcessEventArgs(new LogEventArgs("Failed to call 'Dispose' method for market analyzer column '" + (entry.Key as ColumnBase).Name + "': " + e1.Message, LogLevel.Error)); }
				}
				// The count is decremented under the queue lock, as on the normal exit path.
				activeBarsLoadThreads--;
			}
		}

		/// <summary>
		/// Opens the column editor for this control after disposing any parked columns and saving
		/// the grid layout.
		/// </summary>
		private void ManageColumns(object sender, EventArgs e)
		{
			// auto-dispose indicator columns after apply call
			Hashtable tmpDisposeAfterApply = null;
			// Disposing parked columns and emptying the table means a later Apply, which returns
			// at once while the table has entries, can run.
			lock (maintainOnApply)
			{
				tmpDisposeAfterApply = (Hashtable) maintainOnApply.Clone();
				maintainOnApply.Clear();
			}
			foreach (DictionaryEntry entry in tmpDisposeAfterApply)
			{
				try { (entry.Key as ColumnBase).Dispose(); }
				catch (Exception e1) { LogEventArgs.ProcessEventArgs(new LogEventArgs("Failed to call 'Dispose' method for market analyzer column '" + (entry.Key as ColumnBase).Name + "': " + e1.Message, LogLevel.Error)); }
			}

			// The saved layout is what Apply reloads after rebuilding the columns.
			lock(restoreLayoutStream)
				grid.DisplayLayout.Save(restoreLayoutStream);
			
			// The list editor finds this control through a static field, so it is set for the
			// length of the dialog and cleared afterwards.
			ListEditorControl.currentBoardControl = this;
			
			Columns columns = new Columns();
			columns.BoardControl = this;
			columns.ShowDialog(this);
			columns.Dispose();

			ListEditorControl.currentBoardControl = null;
		}

		/// <summary>
		/// Branches on the clicked menu text: the two dialog commands open a TemplateForm, and
		/// "Save As Default" writes this control's settings as a template file.
		/// </summary>
		private void ManageTemplates(object sender, EventArgs e)
		{
			string command	= (sender as ToolStripMenuItem).Text;
			// The load dialog's name box only allows picking an existing template.
			if (command == "Load...")
			{				
				TemplateForm templateForm = new TemplateForm();
				templateForm.BoardControl = this;
				templateForm.cboName.DropDownStyle = ComboBoxStyle.DropDownList;
				templateForm.Text = "Load Template";
				templateForm.ShowDialog(this);
			}
			else if (command == "Save As...")
			{
				TemplateForm templateForm = new TemplateForm();
				templateForm.BoardControl = this;
				templateForm.Text = "Save as Template";
				templateForm.ShowDialog(this);
			}
			else if (command == "Save As Default")
			{
                // The file root is named after the product, with a Version child holding the
                // version of the assembly that defines Connection.
                XmlDocument document	= new XmlDocument();
				document.AppendChild(document.CreateElement(Cbi.Globals.ProductName));
				document[Cbi.Globals.ProductName].AppendChild(document.CreateElement("Version"));
				document[Cbi.Globals.ProductName]["Version"].InnerText = typeof(VeltaLia.Cbi.Connection).Assembly.GetName().Version.ToString();
				// Saving as a template writes settings and columns but not instruments or labels.
				SaveToXml(document, document[Cbi.Globals.ProductName], true);
				// Written to Default.xml in the user's MarketAnalyzer template folder, replacing
				// any earlier file.
				document.Save(Cbi.Core.UserDataDir + "templates\\MarketAnalyzer\\Default.xml");		
			}
		}
		
		/// <summary>
		/// Opens the window named by the clicked "Send To" item for the active row's instrument.
		/// </summary>
		private void NewForm(object sender, EventArgs e)
		{
			// Every target needs an active row, so a message is shown and nothing opens without
			// one.
			if (grid.ActiveRow == null)
			{
				MessageBox.Show("You need to select a row on the Market Analyzer.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			
			// The case labels must match the menu texts set in the constructor.
			switch ((sender as ToolStripMenuItem).Text)
			{
				case "Basic Entry...":
				{
					Gui.BasicEntry.BasicEntry basicEntry	= new VeltaLia.Gui.BasicEntry.BasicEntry();
					basicEntry.Show();
					basicEntry.Instrument					= (Instrument) rows.ListIndex2Instrument[grid.ActiveRow.ListIndex];
					break;
				}
				// A chart needs an instrument; label, spacer and empty rows have none and get a
				// warning.
				case "Chart...":
					if ((Instrument)rows.ListIndex2Instrument[grid.ActiveRow.ListIndex] == null)
					{
						MessageBox.Show("Must select a valid Instrument before opening a chart.", "Open Chart", MessageBoxButtons.OK, MessageBoxIcon.Warning);
						return;
					}

					Gui.Chart.BarsData	newBarsData		= new VeltaLia.Gui.Chart.BarsData();
					Gui.Chart.ChartForm	newChartForm	= new VeltaLia.Gui.Chart.ChartForm();
					newChartForm.ChartControl.ApplyChartTemplate("Default", false);
					// The chart uses one-minute Last bars, applies the default settings, and ends
					// on the last trading day.
					newBarsData.Period.Id				= PeriodType.Minute;
					newChartForm.Show();

                    DateTime now = DateTime.Now;
                    DateTime lastTradingDay = now.Date;
					// In replay the chart ends on the day before the replay start, as bar loading
					// does.
					if (Cbi.Globals.ReplayConnection != null)
					{
					    DateTime to = ((ReplayOptions) Cbi.Globals.ReplayConnection.Options).From;
					    lastTradingDay = to.AddDays(-1);
					}

					Gui.Chart.BarsData.ApplyDefaultSettings(newBarsData, true);
					newBarsData.Instrument		= ((Instrument)rows.ListIndex2Instrument[grid.ActiveRow.ListIndex]).ToString();
					newBarsData.Period			= new VeltaLia.Data.Period(PeriodType.Minute, 1,MarketDataType.Last);
					newBarsData.RangeType		= Gui.Chart.RangeType.Days;
					newBarsData.To				= lastTradingDay;
					// The start is the end date minus the default number of days back.
					newBarsData.From			= lastTradingDay.AddDays(-newBarsData.DaysBack);
					newBarsData.Panel			= 0;
					newBarsData.IsPrimarySeries	= true;
					// The pending count is raised before the load is queued, so the chart already
					// counts the load when the worker starts.
					newChartForm.ChartControl.pendingBarsToLoad += 1;
					ThreadPool.QueueUserWorkItem(new WaitCallback(newChartForm.ChartControl.AddBarsInWorkerThreadBarsData), new object[]{null, newBarsData});
					break;
				case "Dynamic SuperDOM...":
					Gui.SuperDom.SuperDom superDom	= new VeltaLia.Gui.SuperDom.SuperDom();
					superDom.Dynamic					= true;
					superDom.Instrument				= (Instrument) rows.ListIndex2Instrument[grid.ActiveRow.ListIndex];
					superDom.Show();
					break;
				case "FX Pro...":
					VeltaLia.Gui.FXPro.FXPro fxPro = new VeltaLia.Gui.FXPro.FXPro();
					fxPro.Show();
					fxPro.Instrument = (Instrument) rows.ListIndex2Instrument[grid.ActiveRow.ListIndex];
					break;
				case "Level II...":
					VeltaLia.Gui.Level2.Level2 level2 = new VeltaLia.Gui.Level2.Level2();
					level2.Show();
					level2.Instrument = (Instrument) rows.ListIndex2Instrument[grid.ActiveRow.ListIndex];
					break;
				// The static DOM item exists only when that feature is licensed.
				case "Static SuperDOM...":
					superDom	= new Gui.SuperDom.SuperDom();
					superDom.Instrument	= (Instrument) rows.ListIndex2Instrument[grid.ActiveRow.ListIndex];
					superDom.Show();
					break;
				case "Time And Sales...":
					VeltaLia.Gui.TimeAndSales.TimeAndSales tape	= new VeltaLia.Gui.TimeAndSales.TimeAndSales();
					tape.Instrument										= (Instrument) rows.ListIndex2Instrument[grid.ActiveRow.ListIndex];
					tape.Show();
					break;
			}
		}

		/// <summary>
		/// An account reset rebuilds the grid.
		/// </summary>
		private void OnAccountReset(object sender, EventArgs e)
		{
			Apply();
		}

		/// <summary>
		/// Rebuilds the instrument-list submenu in sorted order each time it opens, so new or
		/// renamed lists show up.
		/// </summary>
		private void OnAddInstrumentListPopup(object sender, EventArgs e)
		{
			ArrayList instrumentLists = new ArrayList();
			foreach (InstrumentList instrumentList in InstrumentList.GetObjects())
				instrumentLists.Add(instrumentList);
			instrumentLists.Sort(new InstrumentList.Comparer());

			addInstrumentList.DropDown.Items.Clear();
			foreach (InstrumentList instrumentList in instrumentLists)
				addInstrumentList.DropDown.Items.Add(new ToolStripMenuItem(instrumentList.Name, null, new EventHandler(AddInstrumentList)));
		}

		/// <summary>
		/// Mirrors a column the user moved in the grid into ColumnBaseCollection, so template
		/// indices match grid column indices again, then saves the layout.
		/// </summary>
		private void OnAfterColPosChanged(object sender, AfterColPosChangedEventArgs e)
		{
			// Only moves are mirrored; other position changes are ignored.
			if (e.PosChanged != PosChanged.Moved)
				return;

			// The moved column's new visible position becomes its index in the collection.
			int count = this.columnBaseCollection.Count;
			string columnKey = (e.ColumnHeaders[0]).Column.Key;
			int index = e.ColumnHeaders[0].VisiblePosition;
			ArrayList order = new ArrayList();
			ColumnBase removedColumnBase = null;
			int i;
			// Separates the moved template from the others. If it already sits at the target
			// index, nothing changes.
			for (i = 0; i < count; i++)
			{
				if (columnBaseCollection[i].Name == columnKey)
				{
					if (i == index)
						return;
					removedColumnBase = columnBaseCollection[i];
				}
				else 
					order.Add(columnBaseCollection[i]);
			}

			// A key with no template, such as the hidden sort column, is ignored.
			if (removedColumnBase == null)
				return;

			lock (columnBaseCollection)
			{
				// Rebuilt in place: the moved template goes at the target index and the others
				// keep their order. Example: [A, B, C, D] with C moved to 0 gives [C, A, B, D].
				columnBaseCollection.Clear();
				int counter = 0;
				for (i = 0; i < count; i++)
				{
					if (i == index)
						columnBaseCollection.Add(removedColumnBase);
					else
					{
						// When the others run out before the end, the moved template goes last.
						if (counter == order.Count)
						{
							columnBaseCollection.Add(removedColumnBase);
							continue;
						}
						columnBaseCollection.Add((ColumnBase) order[counter++]);
					}
				}
			}

			// Saved so the next Apply keeps the new order.
			lock(restoreLayoutStream)
				grid.DisplayLayout.Save(restoreLayoutStream);

		}

		/// <summary>
		/// Prepares freshly built columns: turns on editing, hides the sort column, sets LabelSort
		/// on every column, resets the width ratios to equal shares, and attaches the display
		/// filter.
		/// </summary>
		private void OnAfterInitializeLayout(object sender, System.EventArgs e)
		{
			// Nothing is prepared while the grid has no columns.
			if (grid.DisplayLayout.Bands[0].Columns.Count == 0)
				return;
			grid.DisplayLayout.Override.AllowUpdate	= Infragistics.Win.DefaultableBoolean.True;

			grid.DisplayLayout.Bands[0].Columns[instrumentColumnName].CellClickAction = CellClickAction.CellSelect;
			grid.AllowDrop = true;
			// Every column, the hidden one included, gets a ratio of 1, so visible columns share
			// the width equally until saved ratios are restored.
			grid.ColumnRatios.Clear();
			for (int index = 0; index < grid.DisplayLayout.Bands[0].Columns.Count; index++)
			{
				if (grid.DisplayLayout.Bands[0].Columns[index].Key == "DefaultSortColumn")
					grid.DisplayLayout.Bands[0].Columns[index].Hidden		= true;
				// Every column sorts through LabelSort, which keeps rows grouped under their
				// labels.
				grid.DisplayLayout.Bands[0].Columns[index].SortComparer = new LabelSort(this);
				grid.ColumnRatios.Add((double) 1);
			}

			grid.DisplayLayout.Appearance.BackColor					= this.BackColor;

			grid.DisplayLayout.Override.CellAppearance.TextHAlign			= Infragistics.Win.HAlign.Center;
			
			// The display filter is attached to the editor of the first column.
			grid.DisplayLayout.Bands[0].Columns[0].Editor.DataFilter = this.conversionEditor;

            this.grid.ForceResize();
		}

		/// <summary>
		/// Shows only the send targets that fit the active instrument's type, and broadcasts the
		/// selection to linked windows.
		/// </summary>
		private void OnAfterRowActivate(object sender, EventArgs e)
		{
			// Label, spacer and empty rows change nothing.
			if (Instrument == null)
				return;

			// Currency instruments show FX Pro instead of Basic Entry.
			fxProMenu.Visible				= Instrument.MasterInstrument.InstrumentType == VeltaLia.Cbi.InstrumentType.Currency;
			basicEntryMenu.Visible			= !(Instrument.MasterInstrument.InstrumentType == VeltaLia.Cbi.InstrumentType.Currency);

            // With the DOM feature licensed, stocks show the static DOM and everything else shows
            // the dynamic DOM.
            if (Array.IndexOf(Cbi.License.LicensedFeatures, LicensedFeature.SuperDom) >= 0)
			{
                if (Instrument.MasterInstrument.InstrumentType == InstrumentType.Stock)
				{
					staticDomMenu.Visible		= true;
					dynamicDomMenu.Visible		= false;
                }
				else
				{
					staticDomMenu.Visible		= false;
					dynamicDomMenu.Visible		= true;
                }
            }
            // The total row's placeholder is never broadcast. Each broadcast raises the shared
            // generation number.
            if (Parent is MarketAnalyzer && Instrument != totalRowInstrument)
			{
				((MarketAnalyzer)Parent).linkButton.Generation = ++Cbi.Globals.linkGenerationGlobal;
				((MarketAnalyzer)Parent).linkButton.OnInstrumentSelected(new VeltaLia.Cbi.InstrumentNotifyEventArgs(Instrument, Cbi.Globals.linkGenerationGlobal));
			}
		}

		/// <summary>
		/// Toggles the parent form's always-on-top state; nothing happens when the parent is not a
		/// form.
		/// </summary>
		private void OnAlwaysOnTop(object sender, EventArgs e)
		{
			if (Parent is Form)
				(Parent as Form).TopMost = !(Parent as Form).TopMost;
		}

		/// <summary>
		/// Re-sorts with the current sort columns when auto sorting is on and the grid is ready.
		/// </summary>
		private void OnAutoSortTimer(object sender, EventArgs e)
		{
			if (AutoSortEnabled && grid != null && grid.DisplayLayout != null)
				grid.DisplayLayout.Bands[0].SortedColumns.RefreshSort(false);
		}

		/// <summary>
		/// When bars are reloaded for an instrument in the grid, replaces its bar-needing columns
		/// with fresh clones, which queues new loads, and disposes the old ones.
		/// </summary>
		private void OnBarsReload(object sender, BarsReloadEventArgs e)
		{
			// dispose and reload columns required this instrument
			lock (rows)
			{
				// Instruments that are not in the grid are ignored.
				ColumnBaseDictionary columnBaseDictionary = rows[e.Instrument];
				if (columnBaseDictionary == null)
					return;

				// sort for load order
				ArrayList temp = new ArrayList();
				// Bar-needing columns are collected and sorted with the column comparer, which
				// sets the order in which their loads are queued.
				foreach (ColumnBase column in columnBaseDictionary.Values)
					if (column.RequiresBars)
						temp.Add(column);
				temp.Sort(new ColumnBase.Comparer());
	
				foreach (ColumnBase column in temp)
				{
					// The live column is its own template, so the clone keeps its current settings
					// and cell.
					ColumnBase newColumn	= CreateCell(column.Instrument, column, column.Cell);
					// A column whose type can no longer be created is logged and removed from this
					// row only.
					if (newColumn == null)
					{
						LogEventArgs.ProcessEventArgs(new LogEventArgs("Market Analyzer column '" + column.GetType().Name + "' no longer exists. Likely it was removed or renamed. Column will be removed from the Market Analyzer.", LogLevel.Alert));
						columnBaseDictionary.Remove(column.Name);
					}
					else
					{
						// Both lookups, by name and by grid column index, must point to the new
						// column, because ConversionDataFilter uses the index.
						columnBaseDictionary[column.Name]					= newColumn;
						columnBaseDictionary.columnIndex2ColumnBase[column.Cell.Column.Index]	= newColumn;
					}
					// The old column is disposed in every case; failures are logged.
					try { column.Dispose(); }
					catch (Exception e1) { LogEventArgs.ProcessEventArgs(new LogEventArgs("Failed to call 'Dispose' method for market analyzer column '" + column.Name + "': " + e1.Message, LogLevel.Error)); }
				}
			}
		}

		/// <summary>
		/// Handles a column being hidden in the grid. The instrument column cannot be hidden; any
		/// other column's template is removed from the collection and the layout is saved.
		/// </summary>
		private void OnBeforeColPosChanged(object sender, BeforeColPosChangedEventArgs e)
		{
			// Only changes to the hidden state are handled here.
			if (e.PosChanged != PosChanged.HiddenStateChanged)
				return;

			string columnKey = (e.ColumnHeaders[0]).Column.Key;
			// The instrument column holds names and label text, so hiding it is cancelled.
			if (columnKey == instrumentColumnName)
			{
				e.Cancel = true;
				return;
			}

			// Finds the template with the hidden column's key. With no match the collection stays
			// as it is.
			ColumnBase columnBaseToRemove = null;
			int index;
			for (index = 0; index < columnBaseCollection.Count; index++)
			{
				if (columnBaseCollection[index].Name == columnKey)
				{
					columnBaseToRemove = columnBaseCollection[index];
					break;
				}
			}
			// The index is below the count only if a matching template was found.
			if (index < columnBaseCollection.Count)
			{
				lock (columnBaseCollection)
					columnBaseCollection.Remove(columnBaseToRemove);
			}

			// The saved layout is what the next Apply reloads.
			lock(restoreLayoutStream)
				grid.DisplayLayout.Save(restoreLayoutStream);
		}

		/// <summary>
		/// Checks text typed into a cell before edit mode ends. An unknown or duplicate instrument
		/// is rejected; a valid one replaces the row's instrument or fills a blank row. Label rows,
		/// the total row and Escape are passed through.
		/// </summary>
		private void OnBeforeExitEditMode(object sender, BeforeExitEditModeEventArgs e)
		{
			// Only acts when an active cell with a row exists.
			if (grid.ActiveCell != null && grid.ActiveCell.Row != null)
			{
				// The total row, and an Escape press, just leave edit mode.
				if (grid.ActiveRow != totalRow && !escapePress)
				{
					// Label text is free-form and is not checked.
					if (labelListIndices.Contains(grid.ActiveRow.ListIndex))
						return;

					// Empty text leaves the row as it is.
					if (grid.ActiveCell.Text == string.Empty)
					{
						if (rows.ListIndex2Instrument[grid.ActiveRow.ListIndex] != null)
							grid.PerformAction(UltraGridAction.ExitEditMode);
						return;
					}

					// Text equal to the row's current name is not a change.
					if (grid.ActiveCell.Text == grid.ActiveRow.Cells[instrumentColumnName].Value.ToString())
						return;

					// Whitespace-only text leaves edit mode without changes.
					if (grid.ActiveCell.Text.Trim().Length == 0)
					{
						grid.PerformAction(UltraGridAction.ExitEditMode);
						return;
					}

					// Names are matched in upper case. A null result means no such instrument.
					Instrument instrument = Data.ExternalAdapter.GetInstrument(grid.ActiveCell.Text.ToUpper());
					// stopKeyEvent is set while the error box is open, so OnKeyDown does not act
					// on that Enter. Cancel keeps the exit from completing.
					if (instrument == null)
					{
						stopKeyEvent = true;
						grid.PerformAction(UltraGridAction.ExitEditMode);
						MessageBox.Show("Invalid instrument name.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
						e.Cancel = true;
						stopKeyEvent = false;
						return;
					}

					// An instrument can appear once; a duplicate gets the same error handling.
					if (rows.Contains(instrument))
					{
						stopKeyEvent = true;
						grid.PerformAction(UltraGridAction.ExitEditMode);
						MessageBox.Show("Instrument already is added to the Market Analyzer", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
						e.Cancel = true;
						stopKeyEvent = false;
						return;
					}
					else
					{
						// user has typed in an instrument name

						if (rows.ListIndex2Instrument[grid.ActiveRow.ListIndex] != null)
						{
							// replacing an existing instrument
							Instrument old = (Instrument) rows.ListIndex2Instrument[grid.ActiveRow.ListIndex];

							// The old instrument's columns are stopped and disposed, and its entry
							// is removed, under the map's lock.
							lock(rows.ListIndex2Instrument)
							{
								ColumnBaseDictionary columns = rows[(Instrument) rows.ListIndex2Instrument[grid.ActiveRow.ListIndex]];
								foreach (ColumnBase column in columns.Values)
								{
									column.Running				= false;
									try { column.Dispose(); }
									catch (Exception e1) { LogEventArgs.ProcessEventArgs(new LogEventArgs("Failed to call 'Dispose' method for market analyzer column '" + column.Name + "': " + e1.Message, LogLevel.Error)); }
								}
								// Removing the entry shifts later list indices, so the label and
								// spacer lists are adjusted below.
								rows.Remove(old);
							}

							// adjust indices after removal
							for (int i = 0; i < this.labelListIndices.Count; i++)
								if ((int) labelListIndices[i] > grid.ActiveRow.ListIndex)
								    labelListIndices[i] = (int) labelListIndices[i] - 1;
							// Spacer list indices above the removed row move down by one, as the
							// label indices just did.
							for (int i = 0; i < this.emptyRowList.Count; i++)
								if ((int) emptyRowList[i] > grid.ActiveRow.ListIndex)
								    emptyRowList[i] = (int) emptyRowList[i] - 1;
								
							// The display position is saved before the row is deleted, so the
							// replacement can be moved there.
							int tmpInt = grid.ActiveRow.Index;
							// Deletes without a prompt.
							grid.Rows[grid.ActiveRow.Index].Delete(false);

							// use new logic to insert new instrument
							UltraGridRow tmpEmptyRow = emptyRow;

							// A new data row is appended and treated as emptyRow for a moment, so
							// AddInstrumentNow fills it.
							UltraDataRow dataRow;
							dataRow = grid.DataTable.Rows.Add(true);
							emptyRow		= grid.Rows.GetRowWithListIndex(dataRow.Index);
							// Cleared so AddInstrumentNow fills this row and no extra trailing row
							// is added.
							addEmptyRow		= false;
							AddInstrumentNow(instrument);
							// The filled row takes the old row's display position. Example:
							// replacing the instrument at display index 3 puts the new one back at
							// 3.
							grid.Rows.Move(emptyRow, tmpInt);
							// The real trailing row is restored.
							emptyRow		= tmpEmptyRow;
							// The new row is taken out of the spacer list if it is there.
							if (this.emptyRowList.Count > 0 && emptyRowList.Contains(dataRow.Index))
								this.emptyRowList.Remove(dataRow.Index);
							grid.UpdateData();

							ResetLabelGroups();
							return;
						}
						
						// Typing into a row without an instrument: the real emptyRow is saved so
						// it can be put back.
						UltraGridRow tmpRow = emptyRow;
							
						// A spacer row is filled by treating it as emptyRow for the call and then
						// restoring the real one.
						if (grid.ActiveCell.Row != emptyRow)
						{
							// in this case we are adding a new entry to the first row
							this.emptyRow = grid.ActiveCell.Row;
							// No new trailing row is added, because the real emptyRow is still
							// unused.
							this.addEmptyRow = false;
							AddInstrumentNow(instrument);
							this.emptyRow = tmpRow;
							if (emptyRowList.Count > 0 && emptyRowList.Contains(grid.ActiveCell.Row.ListIndex))
								emptyRowList.Remove(grid.ActiveCell.Row.ListIndex);
						}
						else if (emptyRowList.Count > 0)
						{
							// when there are 2+ empty rows
							bool emptyRowState = (grid.ActiveCell.Row == emptyRow);
							// Clearing the flag makes AddInstrumentNow fill emptyRow instead of
							// the first spacer.
							addEmptyRow = false;
							AddInstrumentNow(instrument);
							// Typing into the trailing row uses it up, so a new trailing row is
							// added.
							if (emptyRowState)
							{
								addEmptyRow = true;
								EmptyRowMaintenance();
							}
							else
							{
								this.emptyRow = grid.Rows.GetRowWithListIndex((int) emptyRowList[0]);
								emptyRowList.RemoveAt(0);
							}
						}
						else
						{
							// With no spacers, AddInstrumentNow fills emptyRow and then adds a new
							// trailing row.
							addEmptyRow = true;
							AddInstrumentNow(instrument);
						}

						// The display order changed, so groups are rebuilt and the grid repaints.
						ResetLabelGroups();
						grid.Invalidate();
						return;
					}
				}
				else
					grid.PerformAction(UltraGridAction.ExitEditMode);
			}
		}

		/// <summary>
		/// Re-enables the reload item so its shortcut key works while the menu is closed.
		/// </summary>
		private void OnContextMenuClosing(object sender, ToolStripDropDownClosingEventArgs e)
		{
			reloadAllHistoricalData.Enabled	= true;
		}
		
		/// <summary>
		/// Prepares the context menu: commits any open edit, syncs the always-on-top check, hides
		/// row-editing items on the total row, and enables reload only when a connection can supply
		/// bars and nothing is loading.
		/// </summary>
		private void OnContextMenuOpening(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// A pending edit is committed first, so the menu acts on the stored value.
			if (grid.ActiveCell != null && grid.ActiveCell.IsInEditMode)
			{
				grid.PerformAction(UltraGridAction.ExitEditMode);
				grid.PerformAction(UltraGridAction.NextCellByTab);
			}
			if (Parent is Form)
				alwaysOnTopMenu.Checked	= (Parent as Form).TopMost;

			// Positions 3 to 6 are Add Blank Row, Add Label Row, Remove Row and the separator
			// after them, as inserted in the constructor.
			if (grid.ActiveRow != null && grid.ActiveRow == totalRow)
			{				
				grid.ContextMenuStrip.Items[3].Visible = false;
				grid.ContextMenuStrip.Items[4].Visible = false;
				grid.ContextMenuStrip.Items[5].Visible = false;
				grid.ContextMenuStrip.Items[6].Visible = false;
			}
			else
			{
				grid.ContextMenuStrip.Items[3].Visible = true;
				grid.ContextMenuStrip.Items[4].Visible = true;
				grid.ContextMenuStrip.Items[5].Visible = true;
				grid.ContextMenuStrip.Items[6].Visible = true;
			}

			// Disabled unless the connection check below enables it.
			reloadAllHistoricalData.Enabled	= false;
			// && binds tighter than ||: a connected or reconnecting connection with daily or
			// minute bars, or any connection that lists tick bars. Reload is only allowed while
			// the load queue is empty.
			lock (Cbi.Globals.Connections)
				foreach (Connection connection in Cbi.Globals.Connections)
					if ((connection.Status == ConnectionStatus.Connected || connection.Status == ConnectionStatus.ConnectionLost) && (Array.IndexOf(connection.Features, Feature.BarsDaily) >= 0 || Array.IndexOf(connection.Features, Feature.Bars1Minute) >= 0) || Array.IndexOf(connection.Features, Feature.BarsTick) >= 0)
						reloadAllHistoricalData.Enabled	= this.loadBars.Count == 0;
		}
		
		/// <summary>
		/// Moves the dragged active row to the row under the drop point, then scrolls up until the
		/// moved row is visible.
		/// </summary>
		private void OnDragDrop(object sender, DragEventArgs e)
		{
			Point point					= grid.PointToClient(new Point(e.X, e.Y));
			UIElement element				= grid.DisplayLayout.UIElement.ElementFromPoint(point);
			UltraGridRow updateRow			= element.GetContext(typeof(UltraGridRow), true) as UltraGridRow;
			if (updateRow != null) 
			{
				// The target row's display index is where the active row goes.
				int updateIndex = updateRow.Index;
				grid.Rows.Move(grid.ActiveRow, updateIndex);
				// Scrolls one line at a time while the first visible row is below the target, and
				// stops near the top.
				while (grid.ActiveRowScrollRegion.FirstRow.Index > updateIndex)
				{
					grid.ActiveRowScrollRegion.Scroll(RowScrollAction.LineUp);
					if (grid.ActiveRowScrollRegion.ScrollPosition <= 1)
						break;
				}
			}
			ResetLabelGroups();
		}
						
		/// <summary>
		/// Double-clicking the instrument cell starts editing, except on the total row.
		/// </summary>
		private void OnDoubleClick(object sender, Infragistics.Win.UltraWinGrid.DoubleClickCellEventArgs e)
		{
			if ((e.Cell.Column.Key) == instrumentColumnName && !e.Cell.IsInEditMode && e.Cell.Row != totalRow)
				grid.PerformAction(UltraGridAction.EnterEditMode);
		}

		/// <summary>
		/// Always allows a move, and scrolls when the pointer is within 20 pixels of the grid's top
		/// or bottom edge.
		/// </summary>
		private void OnDragOver(object sender, DragEventArgs e)
		{
			e.Effect = DragDropEffects.Move;

			Point point = grid.PointToClient(new Point(e.X, e.Y));
			if (point.Y < 20)
				grid.ActiveRowScrollRegion.Scroll(RowScrollAction.LineUp);
			else if (point.Y > grid.Height - 20)
				grid.ActiveRowScrollRegion.Scroll(RowScrollAction.LineDown);
		}

		/// <summary>
		/// Copies the current hot keys onto the menu shortcuts.
		/// </summary>
		private void OnHotKeysUpdated(object sender, EventArgs e)
		{
			addBlankRowMenuItem.ShortcutKeys	= (Keys) HotKeyManager.MarketAnalyzerHotKeys.AddBlankRow;
			addLabelRowMenuItem.ShortcutKeys	= (Keys) HotKeyManager.MarketAnalyzerHotKeys.AddLabelRow;
			alertsMenu.ShortcutKeys				= (Keys) HotKeyManager.MarketAnalyzerHotKeys.Alerts;
			autoSortMenu.ShortcutKeys			= (Keys) HotKeyManager.MarketAnalyzerHotKeys.AutoSort;
			columnsMenuItem.ShortcutKeys		= (Keys) HotKeyManager.MarketAnalyzerHotKeys.Columns;
			reloadAllHistoricalData.ShortcutKeys= (Keys) HotKeyManager.MarketAnalyzerHotKeys.ReloadAllHistoricalData;
			reloadNinjaScript.ShortcutKeys		= (Keys) HotKeyManager.MarketAnalyzerHotKeys.ReloadNinjaScript;
			rowFilterMenu.ShortcutKeys			= (Keys) HotKeyManager.MarketAnalyzerHotKeys.RowFilter;
		}

		/// <summary>
		/// Enter commits the edit and moves down (Shift+Enter moves up), and re-enters editing when
		/// the target is a spacer or the empty row. Delete removes the active row, and Escape
		/// cancels the edit.
		/// </summary>
		private void OnKeyDown(object sender, KeyEventArgs e)
		{
			if (this.stopKeyEvent)
				return;
						
			// With an active cell in edit mode, Enter first tabs away to commit. If the cell is
			// still editing, the commit was refused and the key does nothing more.
			if (e.KeyCode == Keys.Return)
			{
				if (grid.ActiveCell == null)
					return;
				
				UltraGridCell cell = grid.ActiveCell;
				bool inEditMode = cell.IsInEditMode;
				// The edit state from before the tab is kept, so editing can continue on the next
				// row.
				if (inEditMode) 
				{
					// Tabbing leaves the cell, which runs OnBeforeExitEditMode. The original cell
					// is activated again so the vertical move starts from it.
					grid.PerformAction(UltraGridAction.NextCellByTab);
					if (cell.IsInEditMode)
						return;
					cell.Activated = true;
				}

				// Editing resumes on the row above only when that row is a spacer or the empty
				// row, so names can be typed row after row.
				if (e.Shift == true)
				{
					grid.PerformAction(UltraGridAction.AboveCell);
					if (cell.Row.Index != 0 && (emptyRowList.Contains(grid.Rows[cell.Row.Index - 1].ListIndex) || grid.Rows[cell.Row.Index - 1] == this.emptyRow))
						if (inEditMode)
							grid.PerformAction(UltraGridAction.EnterEditMode);
				}
				else
				{
					// Same on the row below when it is a spacer or the empty row.
					grid.PerformAction(UltraGridAction.BelowCell);
					if (cell.Row.Index != grid.Rows.Count - 1 && (emptyRowList.Contains(grid.Rows[cell.Row.Index + 1].ListIndex) || grid.Rows[cell.Row.Index + 1] == this.emptyRow))
						if (inEditMode)
							grid.PerformAction(UltraGridAction.EnterEditMode);
				}
			}
			else if (e.KeyCode == Keys.Delete)
			{
				// Delete does nothing while a cell is being edited, so it still deletes text
				// there.
				if (grid.ActiveRow != null)
				{
					if (grid.ActiveCell != null && grid.ActiveCell.IsInEditMode)
						return;

					// After removal the row now at the same display index is activated, so
					// repeated Deletes remove rows one after another.
					int selectIndex = grid.ActiveRow.Index;
					RemoveRow(null, null);

					if (selectIndex < grid.Rows.Count)
						this.grid.Rows[selectIndex].Activated = true;
				}
			}
			else if (e.KeyCode == Keys.Escape)
			{
				// The flag is set around the exit so OnBeforeExitEditMode drops the typed text.
				escapePress = true;
				grid.PerformAction(UltraGridAction.ExitEditMode);
				escapePress = false;
			}
		}

		/// <summary>
		/// Turns lower-case letters typed into an instrument cell into capitals by cancelling the
		/// key and sending the capital. Label rows keep what is typed.
		/// </summary>
		private void OnKeyPress(object sender, KeyPressEventArgs e)
		{
			if (grid.ActiveCell != null)
				if (grid.ActiveCell.Column.Key == instrumentColumnName && 
						!labelListIndices.Contains(grid.ActiveCell.Row.ListIndex) &&
						e.KeyChar >= 'a' && e.KeyChar <= 'z')
				{
					e.Handled				= true;				
					// In ASCII, lower-case letters sit 32 above capitals, so 'a' (97) becomes 'A'
					// (65).
					SendKeys.Send(((char) (e.KeyChar - 32)).ToString());
				}
		}

		/// <summary>
		/// Finishes set-up once the control is shown: logs the license once per process, subscribes
		/// to real-time, account and bars events, starts the sort timer, attaches the edit check,
		/// and creates the trailing row.
		/// </summary>
		private void OnLoad(object sender, EventArgs e)
		{
			// Locking on the type makes instances loading at the same time log only once.
			lock (typeof(MarketAnalyzerControl))
				if (!logged)
				{
					Cbi.License.Log("MarketAnalyzer");
					logged	= true;
				}

			// Real-time ticks drive DoUpdate and the highlight repaint.
			Connection.RealTimeDataUpdated	+= new EventHandler(OnRealTimeDataUpdated);

			autoSortTimer					= new System.Windows.Forms.Timer();
			autoSortTimer.Tick				+= new EventHandler(OnAutoSortTimer);
			// Reassigning the value through the setter starts the timer now that it exists.
			AutoSortSeconds					= AutoSortSeconds;

			Account.Reset					+= new EventHandler(OnAccountReset);
			Bars.BarsReload					+= new BarsReloadEventHandler(OnBarsReload);

			grid.DisplayLayout.Override.AllowUpdate	= Infragistics.Win.DefaultableBoolean.True;
			// Edit checking is attached only here, after the grid has been filled.
			grid.BeforeExitEditMode			+= new BeforeExitEditModeEventHandler(OnBeforeExitEditMode);
			// loaded is set before the trailing row is created, and after rows restored earlier
			// were appended in order.
			loaded							= true;
			addEmptyRow						= true;
			EmptyRowMaintenance();
			// rows restored while hidden get their texts (the instrument names) as added rows do
			DoUpdate();
		}

		/// <summary>
		/// On each real-time tick, while visible, repaints queued highlights at most every 250 ms
		/// and refreshes values at most every second.
		/// </summary>
		private void OnRealTimeDataUpdated(object sender, EventArgs e)
		{
			if (!Visible)
				return;
			
			// One timestamp serves both throttles.
			DateTime now		= DateTime.Now;
			if (now >= highLightUpdateNext)
			{
				// The next highlight time is set before painting.
				highLightUpdateNext	= now.AddMilliseconds(highLightUpdateMilliSeconds);

				lock (this.instrumentColumns2HighLight)
				{
					// Queued instrument cells get the highlight colors and the queue is emptied;
					// DoUpdateNow queues them again while their countdown lasts.
					if (this.instrumentColumns2HighLight.Count > 0)
					{
						foreach (ColumnBase column in instrumentColumns2HighLight)
						{
							if (!column.Cell.Disposed)
							{
								column.Cell.Appearance.BackColor	= HighLightBackColor;
								column.Cell.Appearance.ForeColor	= HighLightForeColor;
							}
						}

						instrumentColumns2HighLight.Clear();
					}
				}
			}
			
			// Full refreshes are throttled to uiUpdateMilliSeconds, which also paces the highlight
			// countdown.
			if (now >= uiUpdateNext)
			{
				uiUpdateNext		= DateTime.Now.AddMilliseconds(uiUpdateMilliSeconds);
				DoUpdate();
			}
		}

		/// <summary>
		/// Asks the data provider to reload the bars of every loaded bar-needing column, using the
		/// same connection check as the menu.
		/// </summary>
		private void OnReloadAllHistoricalData(object sender, EventArgs e)
		{
			// The flag is set from the connection check, and it is only true when the load queue
			// is empty.
			bool anyBarsDataConnection	= false;
			lock (Cbi.Globals.Connections)
				foreach (Connection connection in Cbi.Globals.Connections)
                    if ((connection.Status == ConnectionStatus.Connected || connection.Status == ConnectionStatus.ConnectionLost) && (Array.IndexOf(connection.Features, Feature.BarsDaily) >= 0 || Array.IndexOf(connection.Features, Feature.Bars1Minute) >= 0) || Array.IndexOf(connection.Features, Feature.BarsTick) >= 0)
						anyBarsDataConnection	= this.loadBars.Count == 0;
			if (!anyBarsDataConnection)
				return;

			// Only columns that need bars and already have bars are reloaded.
			ArrayList arrayList		= new ArrayList();
			ArrayList columnBases	= new ArrayList();
			foreach (ColumnBaseDictionary columnBaseDictionary in rows.Values)
				foreach (ColumnBase column in columnBaseDictionary.Values)
					if (column.RequiresBars && column.Bars != null)
					{
						arrayList.Add(column.Bars);
						columnBases.Add(column);
					}

			Bars[] barsArray			= new Bars[arrayList.Count];
			arrayList.CopyTo(barsArray);

			// Each request covers the instrument, period and date range of existing bars.
			ArrayList barsRequesteds	= new ArrayList();
			foreach (Bars bars in barsArray)
				barsRequesteds.Add(new HistoricalDataManager.BarsRequested(bars.Instrument, bars.Period, bars.From, bars.To));
			if (barsRequesteds.Count > 0)
			{
				// Requests are sent only when at least one was collected.
				HistoricalDataManager.RequestBarsFromProvider reloadFromProvider		= new HistoricalDataManager.RequestBarsFromProvider(null);
				reloadFromProvider.DoReloadFromProvider(barsRequesteds);
			}
		}

		/// <summary>
		/// Rebuilds the grid so column types are created again.
		/// </summary>
		private void OnReloadNinjaScript(object sender, EventArgs e)
		{
			Apply();
		}

		/// <summary>
		/// Selects the active row and starts a move drag that OnDragOver and OnDragDrop handle.
		/// </summary>
		private void OnSelectionDrag(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (grid.ActiveRow == null)
				return;
			grid.ActiveRow.Selected	= true;
			grid.DoDragDrop(grid.Selected.Rows, DragDropEffects.Move);
		}

		/// <summary>
		/// Saves the layout and opens the properties dialog for this control.
		/// </summary>
		private void PropertiesDialog(object sender, EventArgs e)
		{
			Properties properties	= new Properties();
			// The saved layout lets Apply keep column widths and positions.
			lock(restoreLayoutStream)
				grid.DisplayLayout.Save(restoreLayoutStream);

			properties.BoardControl	= this;
			properties.ShowDialog(this);
		}

		/// <summary>
		/// Deletes the active row. Labels lose their marker; instrument rows stop, dequeue and
		/// dispose their columns first. Spacers and the trailing row go through DeleteEmptyRow. The
		/// total row cannot be removed.
		/// </summary>
		private void RemoveRow(object sender, EventArgs e)
		{
			if (grid.ActiveRow == null)
			{
				MessageBox.Show("You must select a row to remove.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			// The total row is kept, since only the TotalRowEnabled setting controls it.
			if (grid.ActiveRow == totalRow)
				return;

			// A pending edit is committed first by tabbing away.
			if (grid.ActiveCell != null && grid.ActiveCell.IsInEditMode)
				grid.PerformAction(UltraGridAction.NextCellByTab);
				
			// Label and instrument rows are handled here; spacers and the trailing row fall
			// through to DeleteEmptyRow.
			if (grid.ActiveRow != emptyRow && !emptyRowList.Contains(grid.ActiveRow.ListIndex))
			{
				// Walks a one-item list holding the active row; continue skips the total row.
				foreach (UltraGridRow row in new ArrayList() {grid.ActiveRow})
				{
					// A label row is removed from the label list and from rows.
					if (labelListIndices.Contains(row.ListIndex))
					{
						labelListIndices.Remove(row.ListIndex);
						rows.RemoveLabel(row.ListIndex);
					}
					else lock (rows.ListIndex2Instrument) lock(rows) if (rows.ListIndex2Instrument[row.ListIndex] != null && rows.Contains((Instrument) rows.ListIndex2Instrument[row.ListIndex]))
					{
						// The total row's placeholder is never removed from rows.
						if ((Instrument) rows.ListIndex2Instrument[row.ListIndex] == totalRowInstrument)
							continue;

						// Each column is stopped, taken off the load queue if still waiting, and
						// disposed, with failures logged.
						ColumnBaseDictionary columns = rows[(Instrument) rows.ListIndex2Instrument[row.ListIndex]];
						foreach (ColumnBase column in columns.Values)
						{
							column.Running	= false;
							// The queue lock keeps a worker from taking this column while it is
							// being removed.
							lock (loadBars)
								if (loadBars.Contains(column))
									loadBars.Remove(column);

							try { column.Dispose(); }
							catch (Exception e1) { LogEventArgs.ProcessEventArgs(new LogEventArgs("Failed to call 'Dispose' method for market analyzer column '" + column.Name + "': " + e1.Message, LogLevel.Error)); }
						}

						// Removing the instrument frees it to be added again later.
						rows.Remove((Instrument) rows.ListIndex2Instrument[row.ListIndex]);
					}

					// adjust indices after removal
                    for (int i = 0; i < labelListIndices.Count; i++)
                        if ((int) labelListIndices[i] > row.ListIndex)
                        {
                            int value = (int) labelListIndices[i];
                            labelListIndices[i] = value - 1;
                        }

                    // Spacer indices above the deleted row shift down too, since later list
                    // indices move by one.
                    for (int i = 0; i < emptyRowList.Count; i++)
                        if ((int) emptyRowList[i] > row.ListIndex)
                        {
                            int value = (int) emptyRowList[i];
                            emptyRowList[i] = value - 1;
                        }

					// Deletes without a prompt.
					grid.Rows[row.Index].Delete(false);
				}

				// Groups are rebuilt for the new display order.
				ResetLabelGroups();
				return;
			}
				
			// Spacers and the trailing row go through DeleteEmptyRow, which keeps an empty entry
			// row.
			DeleteEmptyRow(grid.ActiveRow.ListIndex);
		}

		/// <summary>
		/// Numbers rows by label group in display order. Each label starts a new group, rows before
		/// the first label are group 0, and LabelSort compares these numbers.
		/// </summary>
		private void ResetLabelGroups()
		{
			// Example: rows [A, Label, B, C, Label, D] get groups 0, 1, 1, 1, 2, 2.
			int tmpVisibleIndex	= 0;
			visibleIndexGrouping	= new Hashtable();
			for (int i = 0; i < grid.Rows.Count; i++)
				if (labelListIndices.Contains(grid.Rows[i].ListIndex))
					this.visibleIndexGrouping[grid.Rows[i].ListIndex] = ++tmpVisibleIndex;
				else
					this.visibleIndexGrouping[grid.Rows[i].ListIndex] = tmpVisibleIndex;
		}
		
		/// <summary>
		/// Loads settings, columns, instruments and labels from XML. As a template it keeps the
		/// instruments currently shown and rebuilds only the columns; otherwise it rebuilds rows
		/// from the saved instruments and labels.
		/// </summary>
		internal void RestoreFromXml(XmlDocument document, XmlElement element, bool asTemplate)
		{
			// These older settings must be present; a missing element throws.
			AlertsEnabled						= Convert.ToBoolean(element["AlertsEnabled"].InnerText);
			AutoSortEnabled						= Convert.ToBoolean(element["AutoSortEnabled"].InnerText);
			AutoSortSeconds						= Convert.ToInt32(element["AutoSortSeconds"].InnerText);
			BackColor							= Gui.Design.SerializableColor.FromString(element["BackColor"].InnerText);
			BarsBack							= Convert.ToInt32(element["BarsBack"].InnerText);
			Font								= Gui.Design.SerializableFont.FromString(element["Font"].InnerText);
			ForeColor							= Gui.Design.SerializableColor.FromString(element["ForeColor"].InnerText);
			GridLineColor						= Gui.Design.SerializableColor.FromString(element["GridLineColor"].InnerText);
			RowFilterEnabled					= Convert.ToBoolean(element["RowFilterEnabled"].InnerText);
			TotalRowBackColor					= Gui.Design.SerializableColor.FromString(element["TotalRowBackColor"].InnerText);
			TotalRowEnabled						= Convert.ToBoolean(element["TotalRowEnabled"].InnerText);
			// Newer settings are optional, and a missing or bad value keeps the current one.
			try { HighLightBackColor			= Gui.Design.SerializableColor.FromString(element["HighLightBackColor"].InnerText); } catch {}
			try { HighLightForeColor			= Gui.Design.SerializableColor.FromString(element["HighLightForeColor"].InnerText); } catch {}
			try { HighLightSeconds				= Convert.ToInt32(element["HighLightSeconds"].InnerText); } catch {}
			// Unknown alignment text falls back to left alignment.
			try
			{
				switch (element["LabelAlignment"].InnerText)
				{
                    case "Center": labelAlignment = Infragistics.Win.HAlign.Center; break;
					case "Left": labelAlignment = Infragistics.Win.HAlign.Left; break;
					case "Right": labelAlignment = Infragistics.Win.HAlign.Right; break;
					default: labelAlignment = Infragistics.Win.HAlign.Left; break;
				}
			}
			catch {}
			try { LabelBackColor				= Gui.Design.SerializableColor.FromString(element["LabelBackColor"].InnerText); } catch {}
			try { LabelForeColor				= Gui.Design.SerializableColor.FromString(element["LabelForeColor"].InnerText); } catch {}
			try { SessionData					= element["SessionData"].InnerText; } catch {}

			// Always-on-top applies only when the parent is a form.
			if (this.Parent is Form)
				(Parent as Form).TopMost		= Convert.ToBoolean(element["AlwaysOnTop"].InnerText);

			// Templates and grid columns are cleared before the saved columns are deserialized.
			this.ColumnBaseCollection.Clear();
			grid.DataTable.Band.Columns.Clear();
            // Each column is restored through its saved class name. A failure is logged with that
            // name, and loading goes on with the other columns.
            foreach (XmlNode column in element["Columns"])
			{
				try
				{
					// The class is found among the loaded assemblies, and properties are read from
					// the column's "Column" child.
					Deserializer columnDeserializer			= new Deserializer(document, new string[]{"Columns", column.Name, "Column"}, Cbi.Globals.Assemblies.GetType(column["ClassName"].InnerText));
					columnDeserializer.Root					= element;
					ColumnBase columnBase					= (ColumnBase) columnDeserializer.Deserialize();

					// Indicator columns also restore their indicator, its input, the column name
					// and the data series name.
					if (columnBase is IndicatorColumn)
					{
						Deserializer indicatorDeserializer					= new Deserializer(document, new string[]{"Columns", column.Name, "Indicator"}, Cbi.Globals.Assemblies.GetType(column["IndicatorClassName"].InnerText));
						indicatorDeserializer.Root							= element;
						IndicatorBase indicatorBase							= (IndicatorBase) indicatorDeserializer.Deserialize();
						if (column["IndicatorInput"] != null)
							indicatorBase.RestoreInputFromXml(column["IndicatorInput"]);
						(columnBase as IndicatorColumn).Indicator			= indicatorBase;
						(columnBase as IndicatorColumn).Name				= column["IndicatorColumnName"].InnerText;
						(columnBase as IndicatorColumn).DataSeriesName	= (columnBase as IndicatorColumn).DataSeriesName;
					}

					// The template gets a placeholder instrument; real instruments are set per row
					// by CreateCell.
					columnBase.BoardControl				= this;
					columnBase.Instrument				= new Instrument();

					// The grid column is created here so its saved width can be set. The width is
					// first read as a double, then, below, as an int; each attempt is guarded.
					try
					{
						if (grid != null)
						{
							grid.DataTable.Band.Columns.Add(columnBase.Name, columnBase.DataType);
							grid.DisplayLayout.Bands[0].Columns[columnBase.Name].Width	= (int) Convert.ToDouble(column["Width"].InnerText, System.Globalization.CultureInfo.InvariantCulture);
						}
					}
					catch{}
					try{ grid.DisplayLayout.Bands[0].Columns[columnBase.Name].Width				= Convert.ToInt32(column["Width"].InnerText, System.Globalization.CultureInfo.InvariantCulture);}
					catch{}
					
					// A template is added only if deserializing succeeded.
					this.ColumnBaseCollection.Add(columnBase);
				}
				catch
				{
					LogEventArgs.ProcessEventArgs(new LogEventArgs("Failed to restore Market Analyzer column '" + column["ClassName"].InnerText + "'. Most likely (a) the implementation changed or (b) one or more properties have been renamed or removed or (c) the custom assembly which implements this indicator no longer is there.", LogLevel.Error));
				}
			}
			
			Instrument	tmp	= null;
			ArrayList tempArray	= new ArrayList();
			// As a template, the instruments currently shown are saved in display order before
			// InitGrid clears them, leaving out the total row.
			if (asTemplate && grid != null)
			{
				for (int i = 0; i < grid.Rows.Count; i++)
				{
					Instrument resource	= ((Instrument) rows.ListIndex2Instrument[grid.Rows[i].ListIndex]);
					if (resource != null)
						if ((tmp = resource) != null && tmp != totalRowInstrument)
							tempArray.Add(tmp);
				}
			}
			// Rebuilds the grid from the restored templates. loaded stays as it was, so outside
			// OnLoad new rows reuse spacers or the empty row as usual.
			InitGrid();
			grid.BeginUpdate();

			// The total row is added first, before any instrument.
			if (TotalRowEnabled)
				AddInstrumentNow(totalRowInstrument);

			if (!asTemplate)
			{
				XmlNode tmpNode;
                foreach (XmlNode row in element["Instruments"])
				{
					// Rows are read from a "Column" child, or else from a child named after the
					// instrument column.
					tmpNode		= row["Column"];
					if (tmpNode == null)
						tmpNode	= row[this.instrumentColumnName];
					// "BLANK" restores a spacer at the end; unknown instruments are skipped.
					if (tmpNode.InnerText == "BLANK")
						InsertBlankRow(false, 0);
					else if ((tmp = Cbi.Instrument.GetObject(tmpNode.InnerText)) != null)
						AddInstrumentNow(tmp);
				}

                // Labels go back at their saved display positions, in file order.
                foreach (XmlNode row in element["Labels"])
				{
					int position			= int.Parse(row["Position"].InnerText);
					string name				= row["Name"].InnerText;

					InsertLabelRow(position, name);
				}
			}
			else for (int i = 0; i < tempArray.Count; i++)
				AddInstrumentNow((Instrument) tempArray[i]);

			// Comparers are reset on every column because the columns were recreated.
			for (int i = 0; i < grid.DisplayLayout.Bands[0].Columns.Count; i++)
				grid.DisplayLayout.Bands[0].Columns[i].SortComparer = new LabelSort(this);
			grid.EndUpdate();
			OnAfterInitializeLayout(null, null);

			// Saved width ratios are '|'-separated invariant-culture numbers, for example
			// "1|1.5|1", and replace the equal ratios.
			if (element["ColumnRatios"] != null)
			{
				grid.ColumnRatios.Clear();
				string[] widths	= element["ColumnRatios"].InnerText.Split('|');
				foreach (string widthString in widths)
				    grid.ColumnRatios.Add(Convert.ToDouble(widthString, System.Globalization.CultureInfo.InvariantCulture));
				grid.ForceResize();
			}
		}

		/// <summary>
		/// The state is held in the menu check mark. Before the menu exists, the getter returns
		/// false and the setter does nothing.
		/// </summary>
		public bool RowFilterEnabled
		{
			get { 
				if (rowFilterMenu == null)
					return false;

				return rowFilterMenu.Checked; 
			}
			set { if (rowFilterMenu != null) rowFilterMenu.Checked = value; }  
		}

		/// <summary>
		/// Gives the columns and helper classes access to the row map.
		/// </summary>
		internal MarketAnalyzerRowDictionary Rows
		{
			get { return rows; }
		}

		/// <summary>
		/// Writes settings, and unless saving as a template, instruments and labels, plus every
		/// column with its class, width and serialized properties. Setting elements are created
		/// only when missing and then overwritten; instrument, label and column elements are
		/// replaced.
		/// </summary>
		internal void SaveToXml(XmlDocument document, XmlElement element, bool asTemplate)
		{
			// Ratios are joined with '|' in invariant culture, for example "1|1.5|1", which
			// RestoreFromXml splits the same way.
			string widths = string.Empty;
			foreach (double val in grid.ColumnRatios)
				widths = widths + (widths.Length > 0 ? "|" : string.Empty) + val.ToString(System.Globalization.CultureInfo.InvariantCulture);
			// Missing setting elements are created so the writes below can address them by name.
			if (element["AlertsEnabled"] == null)						element.AppendChild(document.CreateElement("AlertsEnabled"));
			if (element["AlwaysOnTop"] == null)							element.AppendChild(document.CreateElement("AlwaysOnTop"));
			if (element["AutoSortEnabled"] == null)						element.AppendChild(document.CreateElement("AutoSortEnabled"));
			if (element["AutoSortSeconds"] == null)						element.AppendChild(document.CreateElement("AutoSortSeconds"));
			if (element["BackColor"] == null)							element.AppendChild(document.CreateElement("BackColor"));
			if (element["BarsBack"] == null)							element.AppendChild(document.CreateElement("BarsBack"));
			if (element["ColumnRatios"] == null)						element.AppendChild(document.CreateElement("ColumnRatios"));
			if (element["Font"] == null)								element.AppendChild(document.CreateElement("Font"));
			if (element["ForeColor"] == null)							element.AppendChild(document.CreateElement("ForeColor"));
			if (element["GridLineColor"] == null)						element.AppendChild(document.CreateElement("GridLineColor"));
			if (element["LabelAlignment"] == null)						element.AppendChild(document.CreateElement("LabelAlignment"));
			if (element["LabelBackColor"] == null)						element.AppendChild(document.CreateElement("LabelBackColor"));
			if (element["LabelForeColor"] == null)						element.AppendChild(document.CreateElement("LabelForeColor"));
			if (element["HighLightBackColor"] == null)					element.AppendChild(document.CreateElement("HighLightBackColor"));
			if (element["HighLightForeColor"] == null)					element.AppendChild(document.CreateElement("HighLightForeColor"));
			if (element["HighLightSeconds"] == null)						element.AppendChild(document.CreateElement("HighLightSeconds"));
			if (element["RowFilterEnabled"] == null)						element.AppendChild(document.CreateElement("RowFilterEnabled"));
			if (element["SessionData"] == null)							element.AppendChild(document.CreateElement("SessionData"));
			if (element["TotalRowBackColor"] == null)					element.AppendChild(document.CreateElement("TotalRowBackColor"));
			if (element["TotalRowEnabled"] == null)						element.AppendChild(document.CreateElement("TotalRowEnabled"));
			element["AlertsEnabled"].InnerText					= (AlertsEnabled).ToString();
			// Always-on-top is saved as false when the parent is not a form.
			element["AlwaysOnTop"].InnerText					= (Parent is Form ? (Parent as Form).TopMost : false).ToString();
			element["AutoSortEnabled"].InnerText				= (AutoSortEnabled).ToString();
			element["AutoSortSeconds"].InnerText				= (AutoSortSeconds).ToString();
			element["BackColor"].InnerText						= Gui.Design.SerializableColor.ToString((BackColor));
			element["BarsBack"].InnerText						= (BarsBack).ToString();
			element["ColumnRatios"].InnerText					= widths;
			element["Font"].InnerText							= Gui.Design.SerializableFont.ToString((Font));
			element["ForeColor"].InnerText						= Gui.Design.SerializableColor.ToString((ForeColor));
			element["GridLineColor"].InnerText					= Gui.Design.SerializableColor.ToString((GridLineColor));
			element["HighLightBackColor"].InnerText				= Gui.Design.SerializableColor.ToString((HighLightBackColor));
			element["HighLightForeColor"].InnerText				= Gui.Design.SerializableColor.ToString((HighLightForeColor));
			element["HighLightSeconds"].InnerText					= (HighLightSeconds).ToString();
			element["LabelAlignment"].InnerText					= this.labelAlignment.ToString();
			element["LabelBackColor"].InnerText					= Gui.Design.SerializableColor.ToString((LabelBackColor));
			element["LabelForeColor"].InnerText					= Gui.Design.SerializableColor.ToString((LabelForeColor));
			element["RowFilterEnabled"].InnerText				= (RowFilterEnabled).ToString();
			element["SessionData"].InnerText						= (SessionData).ToString();
			element["TotalRowBackColor"].InnerText				= Gui.Design.SerializableColor.ToString((TotalRowBackColor));
			element["TotalRowEnabled"].InnerText					= (TotalRowEnabled).ToString();
			
			// Instruments and labels are replaced wholesale each save, so earlier content does not
			// pile up.
			if (!asTemplate)
			{
                if (element["Instruments"] != null)
					element.RemoveChild(element["Instruments"]);
				element.AppendChild(document.CreateElement("Instruments"));
                if (element["Labels"] != null)
					element.RemoveChild(element["Labels"]);
				element.AppendChild(document.CreateElement("Labels"));

				ArrayList instruments		= new ArrayList();
				SortedList labels			= new SortedList();
				
				// Rows are walked in display order. Labels record their display index and text;
				// instrument rows record the instrument.
				for (int i = 0; i < grid.Rows.Count; i++)
				{
					Instrument instrument	= null;
					// A SortedList keyed by display index writes labels in ascending position.
					if (this.labelListIndices.Contains(grid.Rows[i].ListIndex))
						labels.Add(i, grid.Rows[i].Cells[this.instrumentColumnName].Value.ToString());
					else if ((instrument = (Instrument) rows.ListIndex2Instrument[grid.Rows[i].ListIndex]) != null)
					{
						// The total row's placeholder is not saved; TotalRowEnabled restores it.
						if (instrument != totalRowInstrument)
							instruments.Add(instrument);
					}
					else if (i != grid.Rows.Count - 1)
						instruments.Add(grid.Rows[i].Cells[instrumentColumnName].Value.ToString());
				}

				// Each entry becomes a Row with a Column child; an empty cell text is written as
				// "BLANK", which RestoreFromXml turns back into a spacer.
				for (int i = 0; i < instruments.Count; i++)
				{
					XmlElement rowElement	= document.CreateElement("Row");
					rowElement.AppendChild(document.CreateElement("Column"));
					
					if (instruments[i].ToString() == string.Empty)
						rowElement["Column"].InnerText = "BLANK";
					else
						rowElement["Column"].InnerText = ((Instrument) instruments[i]).ToString();
					
					element["Instruments"].AppendChild(rowElement);
				}

				// Labels are written with their display position and text, which RestoreFromXml
				// passes to InsertLabelRow.
				foreach (DictionaryEntry entry in labels)
				{
					XmlElement tmpElement	= document.CreateElement("Label");
					tmpElement.AppendChild(document.CreateElement("Position"));
					tmpElement.AppendChild(document.CreateElement("Name"));

					tmpElement["Position"].InnerText = entry.Key.ToString();
					tmpElement["Name"].InnerText = entry.Value.ToString();

					element["Labels"].AppendChild(tmpElement);
				}
			}

			// Columns are replaced wholesale and written as Column0, Column1 and so on, in
			// collection order.
			if (element["Columns"] != null)
				element.RemoveChild(element["Columns"]);
			element.AppendChild(document.CreateElement("Columns"));

			for (int i = 0; i < this.ColumnBaseCollection.Count; i++)
			{
				ColumnBase column	= this.ColumnBaseCollection[i];
                // Each column records its class full name, which RestoreFromXml uses to find the
                // type again.
                element["Columns"].AppendChild(document.CreateElement("Column" + i));
                element["Columns"]["Column" + i].AppendChild(document.CreateElement("ClassName"));
                element["Columns"]["Column" + i]["ClassName"].InnerText	= column.GetType().FullName;
                element["Columns"]["Column" + i].AppendChild(document.CreateElement("Width"));
				// The width is written in invariant culture, and only if a grid column with the
				// template's name exists.
				if (grid != null)
					foreach (UltraGridColumn gridColumn in grid.DisplayLayout.Bands[0].Columns)
						if (gridColumn.Key == column.Name)
                            element["Columns"]["Column" + i]["Width"].InnerText	= grid.DisplayLayout.Bands[0].Columns[column.Name].Width.ToString(System.Globalization.CultureInfo.InvariantCulture);
				// The column's own properties are serialized under its "Column" child.
				Serializer columnSerializer				= new Serializer(document, new string[]{"Columns", "Column" + i, "Column"}, column);
				columnSerializer.Root					= element;
				columnSerializer.Serialize();

				// Indicator columns also record the indicator class, its input, the column name,
				// the data series name, and the serialized indicator.
				if (column is IndicatorColumn)
				{
                    element["Columns"]["Column" + i].AppendChild(document.CreateElement("IndicatorClassName"));
                    element["Columns"]["Column" + i]["IndicatorClassName"].InnerText		= ((IndicatorColumn) column).Indicator.GetType().FullName;
                    element["Columns"]["Column" + i].AppendChild(document.CreateElement("IndicatorInput"));
                    element["Columns"]["Column" + i]["IndicatorInput"].AppendChild(((IndicatorColumn) column).Indicator.SaveInputToXml(document));
                    element["Columns"]["Column" + i].AppendChild(document.CreateElement("IndicatorColumnName"));
                    element["Columns"]["Column" + i]["IndicatorColumnName"].InnerText		= ((IndicatorColumn) column).Name;
                    element["Columns"]["Column" + i].AppendChild(document.CreateElement("IndicatorDataSeriesName"));
                    element["Columns"]["Column" + i]["IndicatorDataSeriesName"].InnerText	= ((IndicatorColumn) column).DataSeriesName;
                    element["Columns"]["Column" + i].AppendChild(document.CreateElement("Indicator"));
					Serializer indicatorSerializer			= new Serializer(document, new string[]{"Columns", "Column" + i, "Indicator"}, ((IndicatorColumn) column).Indicator);
					indicatorSerializer.Root				= element;
					indicatorSerializer.Serialize();
				}
			}

		}

		
		/// <summary>
		/// Session template name; GetSession reads it every time bars are loaded.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
		[Description("Sets the session time."), Category("General"), TypeConverter(typeof(Data.SessionDataConverter)), Gui.Design.DisplayName("Session template")]
		public string SessionData
		{
			get { return sessionData; }
			set { sessionData = value; }
		}
		
		/// <summary>
		/// Background of the total row, used for its row and for cells with custom colors.
		/// </summary>
		[Description("Back color."), Category("Total row"), Gui.Design.DisplayName("Color for background")]
        public System.Drawing.Color TotalRowBackColor
		{
			get { return totalRowBackColor; }
			set { totalRowBackColor = value; }
		}

		/// <summary>
		/// Only stored here; Apply and RestoreFromXml read it to decide whether to add the total
		/// row.
		/// </summary>
		[Description("Show Total row."), Category("Total row"), Gui.Design.DisplayName("Enabled")]
		public bool TotalRowEnabled
		{
			get { return totalRowEnabled; }
			set { totalRowEnabled = value; }
		}
		
		/// <summary>
		/// Creation filter that turns label rows into a single full-width cell: the instrument cell
		/// is stretched across the grid and every other cell is collapsed.
		/// </summary>
		private class ColSpan : Infragistics.Win.IUIElementCreationFilter
		{
			private MarketAnalyzerControl marketAnalyzerControl;
			private bool scrollbarVisible;
		
			public ColSpan(MarketAnalyzerControl marketAnalyzerControl)
			{
				this.marketAnalyzerControl	= marketAnalyzerControl;
			}
		
			public void AfterCreateChildElements(UIElement parent)
			{
			}

			/// <summary>
			/// Returns true for collapsed cells, so their child elements are not created. Returns
			/// false otherwise, so the grid builds the cell normally.
			/// </summary>
			public bool BeforeCreateChildElements(UIElement parent)
			{
				if (parent is CellUIElement)
				{
					CellUIElement cellElement		= (CellUIElement) parent;
					UltraGridCell cell				= ((UltraGridCell) cellElement.GetContext(typeof(UltraGridCell)));

					// A row counts as a label when its hidden DefaultSortColumn cell is not blank.
					if (cell.Row.Cells.Exists("DefaultSortColumn") && !(cell.Row.Cells["DefaultSortColumn"].Value is DBNull))
					{
						// The instrument cell starts at x 0 and spans the grid's width. The grid
						// is reached five parent levels up from the cell element.
						if (cell.Column.Key == marketAnalyzerControl.instrumentColumnName)
						    cellElement.Rect = new Rectangle(0, cellElement.Rect.Y, ((UltraGrid)((UltraGridUIElement) cellElement.Parent.Parent.Parent.Parent.Parent).GetContext(typeof(UltraGrid))).Width, cell.Height);
						else
						{
							// The other cells get zero size so nothing of them is drawn.
							cellElement.Rect		= new Rectangle(cellElement.Rect.X, cellElement.Rect.Y, 0, 0);
							return true;
						}
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Editor filter that turns numeric cell values into display text through the row's column
		/// object.
		/// </summary>
		private class ConversionDataFilter : IEditorDataFilter
		{
			private MarketAnalyzerControl marketAnalyzerControl;
			
			public ConversionDataFilter(MarketAnalyzerControl marketAnalyzerControl)
			{
				this.marketAnalyzerControl = marketAnalyzerControl;
			}

			/// <summary>
			/// Only editor-to-display conversions of non-null, non-string convertible values are
			/// handled; all other values pass through unchanged.
			/// </summary>
			public object Convert(EditorDataFilterConvertArgs conversionArgs)
			{
				ConversionDirection dir = conversionArgs.Direction;
				// Handled is set first; each exit below either keeps it or sets it back to false.
				if (dir == ConversionDirection.EditorToDisplay && conversionArgs.Value != null && !(conversionArgs.Value is DBNull) && !(conversionArgs.Value is string) && conversionArgs.Value is IConvertible)
				{
					try
					{
						conversionArgs.Handled = true;

						UltraGridCell cell = (UltraGridCell) conversionArgs.Context;
						// Bar-graph cells show no text, since the bar is drawn instead.
						if (marketAnalyzerControl.barGraphStyleColumns.Contains(cell.Column))
							return null;					

						// The column object is found by the cell's list index and grid column
						// index.
						ColumnBaseDictionary columnBaseDictionary	= (ColumnBaseDictionary) marketAnalyzerControl.rows.ListIndex2ColumnBaseDictionary[cell.Row.ListIndex];
						ColumnBase columnBase						= (ColumnBase) columnBaseDictionary.columnIndex2ColumnBase[cell.Column.Index];

						// A dictionary bound to a different row means the map is stale, so the raw
						// value is passed through unhandled.
						if (columnBaseDictionary.row.ListIndex != cell.Row.ListIndex)
						{
							conversionArgs.Handled = false;
							return conversionArgs.Value;
						}

						// A column that raised an exception shows "#check log#", and condition
						// text overrides the number.
						if (columnBase.hadException)
							return "#check log#";
						else if (columnBase.CellConditionText.Length > 0)
							return columnBase.CellConditionText;

						// Otherwise the column formats the number itself.
						return columnBase.Format((double) conversionArgs.Value);
					}
					catch
					{
						// Any failure in the lookup or formatting passes the raw value through.
						conversionArgs.Handled = false;
					}
				}
				

				return conversionArgs.Value;
			}

		}

		/// <summary>
		/// Sort comparer that keeps rows inside their label groups and places each label before its
		/// own rows. Without labels it compares values directly.
		/// </summary>
		public class LabelSort : System.Collections.IComparer
		{
			private MarketAnalyzerControl marketAnalyzerControl;
			
			public LabelSort(MarketAnalyzerControl marketAnalyzerControl)
			{
				this.marketAnalyzerControl = marketAnalyzerControl;
			}

			/// <summary>
			/// x and y are grid cells. Strings compare with strings and doubles with doubles; other
			/// pairs count as equal.
			/// </summary>
			public int Compare(object x,object y)
			{
				UltraGridCell cell1 = (UltraGridCell) x;
				UltraGridCell cell2 = (UltraGridCell) y;

                // With no labels, blank cells return 1 when the column sorts ascending and -1
                // otherwise.
                if (marketAnalyzerControl.labelListIndices.Count == 0)
				{
					if (cell1.Value is string && cell2.Value is string)
                        return ((string) cell1.Value).CompareTo(cell2.Value);
					else if (cell1.Value is double && cell2.Value is double)
                        return ((double) cell1.Value).CompareTo(cell2.Value);
					else if (cell1.Value is DBNull && cell2.Value is DBNull)
						return 0;
					else if (!(cell1.Value is DBNull) && !(cell2.Value is DBNull))
						return 0;
					else if (cell1.Value is DBNull)
						return cell1.Column.SortIndicator == SortIndicator.Ascending ? 1 : -1;
					else
						return cell2.Column.SortIndicator == SortIndicator.Ascending ? -1 : 1;
				}

				// Group numbers come from visibleIndexGrouping, and the label flags from
				// labelListIndices.
				int value;
				
				try
                {
                    // A row missing from the grouping makes the cast fail, and the catch below
                    // returns 0.
                    int index1 = (int) marketAnalyzerControl.visibleIndexGrouping[cell1.Row.ListIndex];
                    int index2 = (int) marketAnalyzerControl.visibleIndexGrouping[cell2.Row.ListIndex];

                    // is this a label row
                    bool isLabelRow1    = marketAnalyzerControl.labelListIndices.Contains(cell1.Row.ListIndex);
                    bool isLabelRow2    = marketAnalyzerControl.labelListIndices.Contains(cell2.Row.ListIndex);

                    // Two labels compare by group number; when neither cell's column sorts
                    // ascending the result is negated.
                    if (isLabelRow1 && isLabelRow2)
                        value   = (cell1.Column.SortIndicator == SortIndicator.Ascending || cell2.Column.SortIndicator == SortIndicator.Ascending) ? index1.CompareTo(index2) : -index1.CompareTo(index2);
                    else if (!isLabelRow1 && !isLabelRow2)
                    {
                        // Rows in the same group compare by value, as in the no-label case. Rows
                        // in different groups compare by group number, with the same negation.
                        if (index1 == index2)
                        {
						    if (cell1.Value is string && cell2.Value is string)
                                value = ((string) cell1.Value).CompareTo(cell2.Value);
                            else if (cell1.Value is double && cell2.Value is double)
                                value = ((double) cell1.Value).CompareTo(cell2.Value);
						    else if (cell1.Value is DBNull && cell2.Value is DBNull)
							    value = 0;
						    else if (!(cell1.Value is DBNull) && !(cell2.Value is DBNull))
							    value = 0;
						    else if (cell1.Value is DBNull)
							    value = cell1.Column.SortIndicator == SortIndicator.Ascending ? 1 : -1;
						    else
							    value = cell2.Column.SortIndicator == SortIndicator.Ascending ? -1 : 1;
                        }
                        else
                            value   = (cell1.Column.SortIndicator == SortIndicator.Ascending || cell2.Column.SortIndicator == SortIndicator.Ascending) ? index1.CompareTo(index2) : -index1.CompareTo(index2);
                    }
                    else    // one is a label and the other an ordinary row
                    {
                        // A label against a row of its own group returns -1 for the label when
                        // ascending and 1 otherwise; the result mirrors when the label is the
                        // second cell.
                        if (index1 == index2)
                            value   = isLabelRow1 ? (cell1.Column.SortIndicator == SortIndicator.Ascending ? -1 : 1) : (cell2.Column.SortIndicator == SortIndicator.Ascending ? 1 : -1);
                        else
                            value   = (cell1.Column.SortIndicator == SortIndicator.Ascending || cell2.Column.SortIndicator == SortIndicator.Ascending) ? index1.CompareTo(index2) : -index1.CompareTo(index2);
                    }
                }
                catch
				{
                    // Lookup failures count as equal.
                    return 0;
                }

                return value;
			}
        }															  
        
		/// <summary>
		/// Label alignment choices shown in the property grid; LabelAlignmentSelect casts to and
		/// from HAlign by number.
		/// </summary>
		public enum LabelHAlign { Center = 2, Left = 1, Right = 3 };

	}

}
