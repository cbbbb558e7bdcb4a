/*
 * Shows instruments as grid rows and configurable ColumnBase objects as columns, and keeps their
 * values recalculated and repainted. Template columns in columnBaseCollection are cloned per cell
 * by CreateCell. A 16 ms timer calls DoUpdate, which posts DoUpdateNow to the UI thread when any
 * column has CalcEnabled, and the grid repaints only when CalcNext reports a change. A second
 * timer re-sorts the rows while Auto sort is checked. Settings, rows, columns and total-row
 * columns round-trip through SaveToXml and RestoreFromXml, and Clone uses Copy to duplicate
 * settings and columns into a fresh control. Row changes, updates and saving lock
 * ntGrid.Grid.Rows.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Collections;
using SourceGrid2;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui;
using VeltaLia.Gui.Design;
using VeltaLia.Gui.Forms;
using VeltaLia.Gui.Grid;

namespace VeltaLia.MarketAnalyzer
{
	/// <summary>
	/// Summary description for MarketAnalyzerControl.
	/// </summary>
	[TypeConverter ( typeof ( MarketAnalyzerControlConverter ) )]
	public class MarketAnalyzerControl : System.Windows.Forms.UserControl, ICloneable
	{
		/// <summary>
		/// Orders columns by their header Text using culture-sensitive String.Compare.
		/// </summary>
		private class CompareColumnBase : System.Collections.IComparer
		{
			#region IComparer Members

			public int Compare(object x, object y)
			{
				return String.Compare ( ( x as ColumnBase ).Text, ( y as ColumnBase ).Text );
			}
			#endregion
		}
		
		private System.Windows.Forms.Panel			panel1;
		private System.ComponentModel.Container		components		= null;
		private System.Windows.Forms.MenuItem		addInstrumentList;
		private System.Windows.Forms.MenuItem		alertsMenu;
		private System.Windows.Forms.MenuItem		alwaysOnTopMenu;
		private System.Windows.Forms.MenuItem		autoSortMenu;
		/// <summary>
		/// Seconds between automatic sorts; the setter raises any value below 7 to 7.
		/// </summary>
		private int									autoSortSeconds;
		private System.Windows.Forms.Timer			autoSortTimer;
		/// <summary>
		/// Number of bars to look back; the setter raises any value below 1 to 1.
		/// </summary>
		private int									barsBack;
		private System.Windows.Forms.MenuItem		basicEntryMenu;
		private ColumnBaseCollection				columnBaseCollection;
		private System.Windows.Forms.MenuItem		dynamicDomMenu;
		private bool								excludeWeekend;
		private System.Windows.Forms.MenuItem		fxProMenu;
		private System.Drawing.Color				gridLineColor;
		/// <summary>
		/// Once set to the column collection, later instruments do not queue another bar load.
		/// </summary>
		private ColumnBaseCollection				loadBars;
		private static bool							logged			= false;
		private NTGrid								ntGrid;
		/// <summary>
		/// Empty bars created when an instrument is added with no columns; LoadBars passes this
		/// list as the bars argument.
		/// </summary>
		private ArrayList							marketAnalyzerBars = new ArrayList();
		private MarketAnalyzerRowDictionary			rows			= new MarketAnalyzerRowDictionary();
		private System.Windows.Forms.MenuItem		rowFilterMenu;
		/// <summary>
		/// Used only inside EnableRowFilter to map each row's info cell identity to its instrument
		/// across the two sorts; it is cleared before and after use.
		/// </summary>
		private Hashtable							rowInfo2Instrument = new Hashtable();
		private DateTime							sessionBegin;
		private DateTime							sessionEnd;
		private System.Windows.Forms.MenuItem		staticDomMenu;
		/// <summary>
		/// Empty array that serves only as a lock object in LoadBars.
		/// </summary>
		private object[]							syncLoadBars = new object[ 0 ];
		private System.Windows.Forms.MenuItem		templatesMenu;
		/// <summary>
		/// Ticks every 16 ms on the UI thread and drives DoUpdate.
		/// </summary>
		private System.Windows.Forms.Timer			timer = null;
		private ColumnBaseDictionary				totalRowColumns;
		private System.Drawing.Color				totalRowBackColor;
		private bool								totalRowEnabled;
		internal Instrument							totalRowInstrument;
		
		public MarketAnalyzerControl()
		{
			#region
			// User painting with double buffering lets the grid repaint on every update tick
			// without flicker.
			SetStyle( ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.DoubleBuffer | ControlStyles.OptimizedDoubleBuffer, true);
			SetStyle( ControlStyles.Opaque, false );
			
			InitializeComponent();

			// Columns are bound and initialized, menus rebuilt and timers started in OnLoad, not
			// here.
			Load += new EventHandler ( OnLoad );
			
			columnBaseCollection = new ColumnBaseCollection ( this );
			#endregion
		}

		/// <summary>
		/// The timer is nulled after disposal, so a second Dispose call skips it.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if( disposing )
			{
				if( components != null )
				{
					components.Dispose();
					components = null;
				}

				if ( timer != null )
				{
					timer.Dispose ();
					timer = null;
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.timer = new System.Windows.Forms.Timer(this.components);
			this.panel1 = new System.Windows.Forms.Panel();
			this.autoSortTimer = new System.Windows.Forms.Timer(this.components);
			// 
			// timer
			// 
			this.timer.Tick += new System.EventHandler(OnTimerTick);
			this.timer.Interval = 16;
			this.ntGrid = new VeltaLia.Gui.Grid.NTGrid();
			this.basicEntryMenu = new System.Windows.Forms.MenuItem();
			this.fxProMenu = new System.Windows.Forms.MenuItem();
			this.staticDomMenu = new System.Windows.Forms.MenuItem();
			this.dynamicDomMenu = new System.Windows.Forms.MenuItem();
			this.alwaysOnTopMenu = new System.Windows.Forms.MenuItem();
			this.autoSortMenu = new System.Windows.Forms.MenuItem();
			this.rowFilterMenu = new System.Windows.Forms.MenuItem();
			this.alertsMenu = new System.Windows.Forms.MenuItem();
			this.addInstrumentList = new System.Windows.Forms.MenuItem();
			this.templatesMenu = new System.Windows.Forms.MenuItem();
			// 
			// panel1
			// 
			this.panel1.BackgroundImage = VeltaLia.Gui.Gui.Ninja;
			this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(911, 8);
			this.panel1.TabIndex = 1;
			// 
			// autoSortTimer
			// 
			this.autoSortTimer.Tick += new System.EventHandler(this.OnAutoSortTimer);
			// 
			// ntGrid
			// 
			this.ntGrid.AllowUnsort = false;
			this.ntGrid.BackColor = System.Drawing.SystemColors.Window;
			// 
			// 
			// 
			this.ntGrid.ControlGrid.AllowUnsort = false;
			this.ntGrid.ControlGrid.BackColor = System.Drawing.SystemColors.Window;
			this.ntGrid.ControlGrid.BackColorEven = System.Drawing.Color.Empty;
			this.ntGrid.ControlGrid.BackColorOdd = System.Drawing.Color.Empty;
			this.ntGrid.ControlGrid.ClipboardMode = ((SourceGrid2.ClipboardMode)((((SourceGrid2.ClipboardMode.Copy | SourceGrid2.ClipboardMode.Cut)
						| SourceGrid2.ClipboardMode.Paste)
						| SourceGrid2.ClipboardMode.Delete)));
			this.ntGrid.ControlGrid.ColumnHeaderSelections = null;
			this.ntGrid.ControlGrid.DefaultHeight = 21;
			this.ntGrid.ControlGrid.DefaultWidth = 45;
			this.ntGrid.ControlGrid.DragMode = true;
			this.ntGrid.ControlGrid.EnableSort = false;
			this.ntGrid.ControlGrid.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular);
			this.ntGrid.ControlGrid.ForeColor = System.Drawing.SystemColors.WindowText;
			this.ntGrid.ControlGrid.ForeColorHeader = System.Drawing.SystemColors.WindowText;
			this.ntGrid.ControlGrid.GridLineColor = System.Drawing.SystemColors.ActiveBorder;
			this.ntGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.ntGrid.ForeColor = System.Drawing.SystemColors.WindowText;
			// 
			// 
			// 
			this.ntGrid.HScrollBar.LargeChange = 10;
			this.ntGrid.HScrollBar.Location = new System.Drawing.Point(0, 0);
			this.ntGrid.HScrollBar.Size = new System.Drawing.Size(100, 17);
			this.ntGrid.HScrollBar.SmallChange = 1;
			this.ntGrid.HScrollBar.Visible = false;
			this.ntGrid.Location = new System.Drawing.Point(0, 8);
			this.ntGrid.Name = "ntGrid";
			this.ntGrid.NTMenu = null;
			// 
			// 
			// 
			this.ntGrid.VScrollBar.LargeChange = 10;
			this.ntGrid.VScrollBar.Location = new System.Drawing.Point(0, 0);
			this.ntGrid.VScrollBar.Size = new System.Drawing.Size(17, 100);
			this.ntGrid.VScrollBar.SmallChange = 1;
			this.ntGrid.VScrollBar.Visible = false;
			// 
			// basicEntryMenu
			// 
			this.basicEntryMenu.Index = 0;
			this.basicEntryMenu.Text = "Basic entry";
			// 
			// fxProMenu
			// 
			this.fxProMenu.Index = 1;
			this.fxProMenu.Text = "FxPro";
			// 
			// staticDomMenu
			// 
			this.staticDomMenu.Index = 2;
			this.staticDomMenu.Text = "Static Dom";
			// 
			// dynamicDomMenu
			// 
			this.dynamicDomMenu.Index = 3;
			this.dynamicDomMenu.Text = "Dynamic Dom";
			// 
			// alwaysOnTopMenu
			// 
			this.alwaysOnTopMenu.Index = 4;
			this.alwaysOnTopMenu.Text = "Always on top";
			// 
			// autoSortMenu
			// 
			this.autoSortMenu.Index = 6;
			this.autoSortMenu.Text = "Auto sort";
			// 
			// rowFilterMenu
			// 
			this.rowFilterMenu.Index = 7;
			this.rowFilterMenu.Text = "Row filter";
			// 
			// alertsMenu
			// 
			this.alertsMenu.Index = 8;
			this.alertsMenu.Text = "Alerts";
			// 
			// addInstrumentList
			// 
			this.addInstrumentList.Index = 10;
			this.addInstrumentList.Text = "Add instrument";
			// 
			// templatesMenu
			// 
			this.templatesMenu.Index = 12;
			this.templatesMenu.Text = "Templates...";
			// 
			// MarketAnalyzerControl
			// 
			this.Controls.Add(this.ntGrid);
			this.Controls.Add(this.panel1);
			this.Name = "MarketAnalyzerControl";

		}
		#endregion

		/// <summary>
		/// Instrument.Execute gets the clicked menu item and AddInstrumentNow as its callback; a
		/// false result means the add was refused.
		/// </summary>
		private void AddInstrument(object sender, EventArgs e)
		{
			#region
			if ( ! Instrument.Execute ( new NTMenuItem ( sender as MenuItem ), new ExecutionHandler ( AddInstrumentNow ) ) )
				MessageBox.Show ("You are not entitled to add an instrument.");
			#endregion
		}
		
		/// <summary>
		/// Adds a row for the instrument unless a grid row already holds the same instrument,
		/// compared with ==.
		/// </summary>
		internal void AddInstrumentNow(Instrument instrument)
		{
			#region
			bool					found = false;
			lock ( ntGrid.Grid.Rows )
			{
				foreach ( Row row in ntGrid.Grid.Rows )
				{
					MarketAnalyzerRow		marketAnalyzerRow = row as MarketAnalyzerRow;
					
					if ( marketAnalyzerRow.Instrument == instrument )
					{
						found = true;
						break;
					}
				}
				
				// The new row is sized to the current column count; the grid is then resized to
				// one more than its current row and column counts.
				if ( ! found )
				{
					MarketAnalyzerRow	marketAnalyzerRow = rows.AddRow ( instrument, ntGrid.Grid.ColumnsCount );
					
					// The first add queues LoadBars on the thread pool with the column collection.
					// Without columns it instead appends barsBack empty bars, for example 5 bars
					// when BarsBack is 5.
					if ( loadBars == null )
					{
						if ( columnBaseCollection.Count > 0 )
						{
							loadBars = columnBaseCollection;
							
							ThreadPool.QueueUserWorkItem ( new WaitCallback ( LoadBars ) );
						}
						else
						{
							for ( int lastBar = 0; lastBar < barsBack; lastBar++ )
								marketAnalyzerBars.Add ( new MarketAnalyzerBar () );
						}
					}
					
					ntGrid.ControlGrid.Redim( ntGrid.Grid.RowsCount + 1, ntGrid.Grid.ColumnsCount + 1 );
				}
			}
			
			// The duplicate message is shown after the lock is released, so the modal box does not
			// hold the rows lock.
			if ( found )
				MessageBox.Show ( instrument.InstrumentType.ToString () + ": " + instrument.FullName + " has already been added.");
			#endregion
		}
		
		private void AddInstrumentList(object sender, EventArgs e)
		{
			#region
			if ( ! Instrument.Execute ( new NTMenuItem ( sender as MenuItem ), new ExecutionHandler ( AddInstrumentNow ) ) )
				MessageBox.Show ("You are not entitled to add an instrument.");
			#endregion
		}
		
		/// <summary>
		/// Backed by the menu item's Checked state; it reads false and ignores writes while the
		/// menu item is null.
		/// </summary>
		public bool AlertsEnabled
		{
			get
			{
				#region
				return alertsMenu != null && alertsMenu.Checked;
				#endregion
			}
			set
			{
				#region
				if ( alertsMenu != null )
					alertsMenu.Checked = value;
				#endregion
			}
		}

		/// <summary>
		/// Pushes barsBack to each selected row, looked up by its text, then sorts by column 0 in
		/// the opposite of the grid's current direction and relays out.
		/// </summary>
		internal void Apply()	// from user control settings dlg
		{
			#region
			foreach ( TreeNode treeNode in ntGrid.Grid.RowSelections )
				rows.BarsBack ( treeNode.Text, barsBack );

			SortNow( 0, !ntGrid.Grid.SortAscending );
			
			ntGrid.PerformLayout();
			ntGrid.Refresh();
			#endregion
		}

		public bool AutoSortEnabled
		{
			get
			{
				#region
				return autoSortMenu != null && autoSortMenu.Checked;
				#endregion
			}
			set
			{
				#region
				if ( autoSortMenu != null )
				{
					autoSortMenu.Checked = value;
					
					// Checking or unchecking also starts or stops the sort timer.
					autoSortTimer.Enabled = autoSortMenu.Checked;
				}
				#endregion	
			}
		}
		
		[Description("# of seconds when auto sorting is triggered.")]
		[Category("General")]
		[VeltaLia.Gui.Design.DisplayName("Auto sort seconds")]
		public int AutoSortSeconds
		{
			get
			{
				#region
				return autoSortSeconds;
				#endregion
			}
			set
			{
				#region
				// Example: a value of 3 becomes 7, giving a 7000 ms interval; a value of 10 gives
				// 10000 ms.
				if ( ( autoSortSeconds = value ) < 7 )
					autoSortSeconds = 7;
				
				if ( autoSortTimer != null )
					autoSortTimer.Interval = autoSortSeconds * 1000;
				#endregion	
			}
		}
		
		[VeltaLia.Gui.Design.DisplayName("# of bars to look back")]
		[Category("General")]
		[Description("# of bars to look back.")]
		public int BarsBack
		{
			get
			{
				#region
				return barsBack;
				#endregion
			}
			set
			{
				#region
				// Zero or negative values become 1.
				if ( ( barsBack = value ) < 1 )
					barsBack = 1;
				#endregion
			}
		}
		
		public Object Clone()
		{
			#region
			MarketAnalyzerControl	control = new MarketAnalyzerControl ();
			
			Copy ( this, control );
			
			return control;
			#endregion
		}
		
		public ColumnBaseCollection ColumnBaseCollection
		{
			get
			{
				#region
				return columnBaseCollection;
				#endregion
			}
		}
		
		/// <summary>
		/// Replaces the target's columns with clones of the source's, then copies every setting
		/// across, including the total-row columns.
		/// </summary>
		internal static void Copy(MarketAnalyzerControl from, MarketAnalyzerControl to)
		{		
			#region
			to.ColumnBaseCollection.Clear();
			
			foreach ( ColumnBase columnBase in from.ColumnBaseCollection )
			{
				ColumnBase clone = columnBase.Clone () as ColumnBase;
				// The clone is pointed at the target control so its results go to the new owner
				// rather than the source.
				clone.Control = to;
				to.ColumnBaseCollection.Add ( clone );
			}
			
			to.AlertsEnabled = from.AlertsEnabled;
			to.AutoSortEnabled = from.AutoSortEnabled;
			to.AutoSortSeconds = from.AutoSortSeconds;
			to.BarsBack = from.BarsBack;
			to.BackColor = from.BackColor;
			to.ForeColor = from.ForeColor;
			to.GridLineColor = from.GridLineColor;
			to.RowFilterEnabled = from.RowFilterEnabled;
			to.SessionBegin = from.SessionBegin;
			to.SessionEnd = from.SessionEnd;
			from.totalRowColumns.CopyTo ( to.totalRowColumns );
			to.TotalRowBackColor = from.TotalRowBackColor;
			to.TotalRowEnabled = from.TotalRowEnabled;
			#endregion
		}
		
		/// <summary>
		/// Creates a cell's column lazily: an empty cell for a known instrument gets a template
		/// clone bound to this control and the instrument, with a white visual model. Otherwise
		/// whatever the cell already holds is returned, which may be null.
		/// </summary>
		private ColumnBase CreateCell(Instrument instrument, ColumnBase template, SourceGrid2.Cells.ICell cell)
		{
			#region
			if ( instrument != null )
			{
				if ( cell.Value == null )
				{
					ColumnBase columnBase = template.Clone () as ColumnBase;
						
					// The flag stays set while Control, the cell value and the instrument are
					// assigned, and is cleared before returning.
					columnBase.DoingInitialize = true;
					
					columnBase.Control = this;
					cell.Value = columnBase;
					columnBase.AddInstrument ( instrument );
					cell.VisualModel = new SourceGrid2.VisualModels.Common ();
					( cell.VisualModel as SourceGrid2.VisualModels.Common ).BackColor = Color.White;
					
					columnBase.DoingInitialize = false;
					
					return columnBase;
				}
			}
			
			return cell.Value as ColumnBase;
			#endregion
		}
		
		/// <summary>
		/// Runs on every timer tick; it posts at most one DoUpdateNow per tick, and only when at
		/// least one column has CalcEnabled.
		/// </summary>
		private void DoUpdate()
		{
			#region
			// The local reference is captured by the posted delegate, so DoUpdateNow works on the
			// collection seen here.
			ColumnBaseDictionary columns = columnBaseCollection;
			
			lock ( ntGrid.Grid.Rows )
			{
				if ( columns != null && ntGrid != null )
					foreach ( ColumnBase columnBase in columns )
						if ( columnBase.CalcEnabled )
						{
							BeginInvoke ( new MethodInvoker ( delegate { DoUpdateNow ( columns ); } ) );
							
							return;
						}
			}
			#endregion
		}
		
		private void DoUpdateNow(ColumnBaseDictionary columns)
		{
			#region
			// Skipped while the control is hidden or not double-buffered; the grid repaints only
			// when CalcNext returns true.
			if ( DoubleBuffered && Visible )
				lock ( ntGrid.Grid.Rows )
				{
					if ( columns != null && ntGrid != null && columns.CalcNext () )
						ntGrid.Refresh();
				}
			#endregion
		}
		
		private void EnableAlerts(object sender, System.EventArgs e)
		{
			#region
			alertsMenu.Checked = ! alertsMenu.Checked;
			#endregion
		}

		private void EnableAutoSort(object sender, System.EventArgs e)
		{
			#region
			autoSortMenu.Checked = ! autoSortMenu.Checked;
			
			autoSortTimer.Enabled = autoSortMenu.Checked;
			#endregion
		}
		
		/// <summary>
		/// Toggles the row filter. When the filter is on and a column is selected, each row is
		/// compared with the row visited just before it, starting from the selected column's price.
		/// The result is written into the last row and then into every row's info cell, with a sort
		/// before and after.
		/// </summary>
		private void EnableRowFilter(object sender, System.EventArgs e)
		{
			#region
			rowFilterMenu.Checked = ! rowFilterMenu.Checked;
			
			ColumnBase columnBase = ntGrid.Grid.SelectionColumn;
			
			if ( rowFilterMenu.Checked && columnBase != null )
			{
				double	lastPct = columnBase.LastPrice;
				double	pct = 0D;
				
				// The walk starts at RowsCount - 2 because the last row receives the comparison
				// results.
				for ( int rowIdx = ntGrid.Grid.RowsCount - 2; rowIdx >= 0; rowIdx-- )
				{
					MarketAnalyzerRow	row = ntGrid.Grid.Rows.RowAt ( rowIdx ) as MarketAnalyzerRow;
					
					foreach ( ColumnBase column in row.ColumnBaseDictionary )
						if ( column.Type == columnBase.Type && column.GlobalName == columnBase.GlobalName )
						{
							ColumnBasePrice	colBase = column as ColumnBasePrice;
							RowBase			rowBase = ntGrid.Grid.Rows [ ntGrid.Grid.Rows.Count - 1 ];
							
							// A previous price of zero is skipped, which avoids dividing by zero;
							// the next row then compares against this row's price.
							if ( lastPct != 0 )
							{
								// With a previous price of 100 and this row at 105: PercentChange
								// gives (105/100 - 1) * 100 = 5, Diff gives 5 and Ratio gives
								// 1.05.
								if ( ntGrid.Grid.DisplayMode == GridRowColumnModeEnum.PercentChange )
									rowBase [ colBase.Type, colBase.GlobalName ].Value = pct = ( ( colBase.LastPrice / lastPct ) - 1 ) * 100;
								
								if ( ntGrid.Grid.DisplayMode == GridRowColumnModeEnum.Diff )
									rowBase [ colBase.Type, colBase.GlobalName ].Value = pct = colBase.LastPrice - lastPct;
								
								if ( ntGrid.Grid.DisplayMode == GridRowColumnModeEnum.Ratio )
							    	rowBase [ colBase.Type, colBase.GlobalName ].Value = pct = ( colBase.LastPrice / lastPct );
							}
							
							lastPct = colBase.LastPrice;
							break;
						}
				}
				
				rowInfo2Instrument.Clear ();
				
				if ( ntGrid.Grid.DisplayMode == GridRowColumnModeEnum.PercentChange
						||
						ntGrid.Grid.DisplayMode == GridRowColumnModeEnum.Diff
						||
						ntGrid.Grid.DisplayMode == GridRowColumnModeEnum.Ratio )
				{
					SourceGrid2.SortHelper	sort;
					
					ntGrid.Grid.BeginSort();
					
					// The sort helper is configured and the info-cell map is built under the sort
					// objects' lock.
					lock ( ntGrid.Grid.SortObjects.SyncRoot )
					{
						sort = ntGrid.Grid.SortObjects [ 0 ] as SourceGrid2.SortHelper;
						
						sort.ColumnIndex = columnBase.RowColHashCode;
						sort.Ascending = ntGrid.ControlGrid.SortHelper.Ascending;
						
						foreach ( MarketAnalyzerRow row in rows.Values )
							rowInfo2Instrument [ RuntimeHelpers.GetHashCode ( row.Info ( columnBase ) ) ] = row.Instrument;
					}
					
					ntGrid.PerformLayout();

					// The first sort runs with true; the map built above then lets each sorted row
					// find its instrument by UniqueId.
					ntGrid.Grid.SortNow ( 7, true );
					
					// Every row's matching info cell receives pct, the value computed last in the
					// walk above.
					for ( int rowIdx = ntGrid.Grid.RowsCount - 1; rowIdx >= 0; rowIdx-- )
					{
						SourceGrid2.Row row = ntGrid.Grid.Rows.RowAt ( rowIdx );
						
						foreach ( ColumnBase column in columnBase.Control.Rows [ rowInfo2Instrument [ row.UniqueId ] as Instrument ].ColumnBaseDictionary )
							if ( column.Type == columnBase.Type && column.GlobalName == columnBase.GlobalName )
							{
								( row as MarketAnalyzerRow ).Info ( column ).Value = pct;
								break;
							}
					}
					
					// The map is emptied before the second sort, so its entries do not outlive
					// this pass.
					rowInfo2Instrument.Clear ();
					
					sort.ColumnIndex = columnBase.RowColHashCode;
					
					ntGrid.Grid.SortNow ( 7, false );
					
					ntGrid.Grid.EndSort();
				}
			}
			#endregion
		}

		[Category("General")]
		[VeltaLia.Gui.Design.DisplayName("Exclude weekend")]
		[Description("Exclude weekend.")]
		public bool ExcludeWeekend
		{
			#region
			get
			{
				#region
				return excludeWeekend;
				#endregion
			}
			set
			{
				#region
				excludeWeekend = value;
				#endregion	
			}
			#endregion
		}

		[Description("Set the font.")]
		[VeltaLia.Gui.Design.DisplayName("Font")]
		[Category("General")]
		public override Font Font
		{
			get
			{
				#region
				return this.ntGrid.Font;
				#endregion
			}
			set
			{
				#region
				this.ntGrid.Font = value;
				#endregion
			}
		}

		[VeltaLia.Gui.Design.DisplayName("Color for foreground")]
		[Category("General")]
		[Description("Color for foreground.")]
		public override Color ForeColor
		{
			get
			{
				#region
				return this.ntGrid.ControlGrid.ForeColor;
				#endregion
			}
			set
			{
				#region
				this.ntGrid.ControlGrid.ForeColor = value;
				this.ntGrid.ControlGrid.ForeColorHeader = value;
				#endregion
			}
		}

		[VeltaLia.Gui.Design.DisplayName("Color for background")]
		[Category("General")]
		[Description("Color for background.")]
		public override Color BackColor
		{
			get
			{
				#region
				return this.ntGrid.ControlGrid.BackColor;
				#endregion	
			}
			set
			{
				#region
				// The getter reads the grid's colour, but the setter also applies the value to the
				// base control and to each row model.
				base.BackColor = value;
				
				foreach ( SourceGrid2.RowModel rowModel in this.ntGrid.ControlGrid.Rows )
					rowModel.BackColor = value;
				
				this.ntGrid.ControlGrid.BackColor = value;
				#endregion
			}
		}

		[Category("General")]
		[VeltaLia.Gui.Design.DisplayName("Color for grid lines")]
		[Description("Color for grid lines.")]
		public Color GridLineColor
		{
			get
			{
				#region
				return gridLineColor;
				#endregion
			}
			set
			{
				#region
				gridLineColor = value;
				
				this.ntGrid.ControlGrid.GridLineColor = value;
				#endregion
			}
		}

		/// <summary>
		/// Sets the default column width from the widest header text. Example: a widest header
		/// measuring 62.3 gives 63.3, then Ceiling(64.3) = 65.
		/// </summary>
		internal void InitGrid ()
		{
			#region
			Graphics	g = ntGrid.CreateGraphics();
			const float	delta = 1f;
			float		maxWidth = 0;
			
			g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
			g.SmoothingMode = SmoothingMode.HighQuality;
			
			foreach ( ColumnBase columnBase in columnBaseCollection )
				maxWidth = Math.Max ( g.MeasureString ( columnBase.Text, ntGrid.Grid.HeaderStyle.Font ).Width + delta, maxWidth );
			
			g.Dispose ();
			
			// The delta of 1 is added once per measurement and once more here, as padding.
			ntGrid.ControlGrid.DefaultWidth = (int) Math.Ceiling ( maxWidth + delta );
			
			columnBaseCollection.UpdateGrid ();
			
			if ( totalRowEnabled )
				totalRowColumns.UpdateTotalRow ();
			
			// Row selections are cleared once the grid and total row have been rebuilt.
			ntGrid.Grid.RowSelections.Clear ();
			#endregion
		}
		
		/// <summary>
		/// Resolves the selected column's row through RowKey2 and returns null when nothing is
		/// selected; the setter ignores its value.
		/// </summary>
		[Browsable(false)]
		public Instrument Instrument
		{
			get
			{
				#region
				ColumnBase columnBase = ntGrid.Grid.SelectionColumn;
				
				return ( columnBase != null ? columnBase.Control.Rows [ columnBase.RowKey2 ].Instrument : null );
				#endregion
			}
			set
			{
				#region
				#endregion
			}
		}
		
		/// <summary>
		/// Runs on a thread-pool thread and posts the work to the UI thread. An object[] carries a
		/// column and its data; anything else is sent on with marketAnalyzerBars.
		/// </summary>
		private void LoadBars(object action)
		{
			#region
			if ( action is object[] )
			{
				lock ( syncLoadBars )
				{
					object[]	args = action as object[];
					
					BeginInvoke ( new MethodInvoker ( delegate { LoadBarsNow ( args [ 0 ], args [ 1 ] ); } ) );
				}
			}
			else
				BeginInvoke ( new MethodInvoker ( delegate { LoadBarsNow ( action, marketAnalyzerBars ); } ) );
			#endregion
		}
				
		/// <summary>
		/// Calculates only when the column has CalcEnabled; an argument that is neither an object[]
		/// nor a ColumnBase does nothing.
		/// </summary>
		private void LoadBarsNow(object columnBase, object bars)
		{
			#region
			if ( columnBase is object[] )
			{
				object[]	data = columnBase as object[];
				
				if ( ( (ColumnBase) data [ 0 ] ).CalcEnabled )
					( (ColumnBase) data [ 0 ] ).Calc ( data [ 1 ] );
			}
			else
			{
				if ( columnBase is ColumnBase && ( columnBase as ColumnBase ).CalcEnabled )
					( columnBase as ColumnBase ).Calc ( bars );
			}
			#endregion
		}
		
		private void ManageColumns(object sender, System.EventArgs e)
		{
			#region
			NewForm ( new ColumnManager ( this ), EventArgs.Empty );
			#endregion
		}
		
		private void ManageTemplates(object sender, System.EventArgs e)
		{
			#region
			NewForm ( new TemplateManager ( this ), EventArgs.Empty );
			#endregion
		}
		
		/// <summary>
		/// Shows the given form inside the host form's MDI parent, at the top-left corner in the
		/// normal window state.
		/// </summary>
		private void NewForm(object sender, System.EventArgs e)
		{
			#region
			Form	form = sender as Form;
			
			form.MdiParent = FindForm ().MdiParent;
			form.StartPosition = FormStartPosition.Manual;
			form.WindowState = FormWindowState.Normal;
			form.Location = new Point(0, 0);
			form.Show();
			#endregion
		}
		
		/// <summary>
		/// Clears the row dictionary when the account is reset; rows already in the grid are not
		/// touched here.
		/// </summary>
		private void OnAccountReset(object sender, System.EventArgs e)
		{
			#region
			rows.Clear();
			#endregion
		}
		
		/// <summary>
		/// Rebuilds the submenu on every open: one item per instrument list, then one item per
		/// instrument, tagged with that instrument. It hides itself when no lists exist.
		/// </summary>
		private void OnAddInstrumentListPopup(object sender, System.EventArgs e)
		{
			#region
			if ( ! addInstrumentList.Visible )
				return;
			
			lock ( addInstrumentList.MenuItems )
			{
				while ( addInstrumentList.MenuItems.Count > 0 )
					addInstrumentList.MenuItems.RemoveAt ( 0 );
				
				foreach ( InstrumentList instrumentList in VeltaLia.Globals.InstrumentLists.Values )
				{
					NTMenuItem	menuItem = new NTMenuItem( Cbi.License.ShortDescription(VeltaLia.Cbi.LicenseFeature.InstrumentList) + ": " + instrumentList.Name );
					
					// Items are marked separated only when no default format is set.
					if ( Globals.DefaultFormat == null )
						menuItem.Separated = true;
					
					menuItem.Click += new System.EventHandler ( AddInstrumentList );
					
					addInstrumentList.MenuItems.Add ( menuItem );
					
					foreach ( Instrument instrument in instrumentList.Instruments )
					{
						NTMenuItem menuItem2 = new NTMenuItem ( Cbi.License.ShortDescription ( instrument.InstrumentType ) + ": " + instrument.FullName, instrument.InstrumentType.ToString () + ": " + instrument.FullName, new EventHandler ( AddInstrument ) );
						menuItem2.Tag = instrument;
						menuItem2.ToolTipText = instrument.FullName;
						addInstrumentList.MenuItems.Add ( menuItem2 );
					}
				}
				
				// A submenu with no instrument lists is hidden until OnContextMenuPopup shows it
				// again.
				if ( VeltaLia.Globals.InstrumentLists.Values.Count == 0 )
					addInstrumentList.Visible = false;
			}
			#endregion
		}
		
		private void OnAlwaysOnTop(object sender, System.EventArgs e)
		{
			#region
			alwaysOnTopMenu.Checked = ! alwaysOnTopMenu.Checked;
			
			( Parent as VeltaLia.Gui.Tools.MarketAnalyzer ).TopMost = alwaysOnTopMenu.Checked;
			#endregion
		}
		
		private void OnAutoSortTimer(object sender, System.EventArgs e)
		{
			#region
			if ( autoSortMenu.Checked )
				Sort ();
			#endregion
		}
		
		private void OnBarsReload(object sender, BarsReloadEventArgs e)
		{
			#region
			#endregion
		}
		
		/// <summary>
		/// Add instrument is shown only when no rows are selected. The alerts, auto sort and row
		/// filter items are shown only when rows are selected.
		/// </summary>
		private void OnContextMenuPopup(object sender, System.EventArgs e)
		{
			#region
			lock ( VeltaLia.Globals.InstrumentLists.SyncRoot )
			{
				addInstrumentList.Visible = false;
				
				if ( ntGrid.ControlGrid.RowSelections.Count == 0 )
				{
					basicEntryMenu.Visible = true;
					fxProMenu.Visible = true;
					staticDomMenu.Visible = true;
					dynamicDomMenu.Visible = true;
					alertsMenu.Visible = false;
					autoSortMenu.Visible = false;
					rowFilterMenu.Visible = false;
					addInstrumentList.Visible = true;

					return;
				}
				
				basicEntryMenu.Visible = true;
				fxProMenu.Visible = true;
				staticDomMenu.Visible = true;
				dynamicDomMenu.Visible = true;
				alertsMenu.Visible = true;
				autoSortMenu.Visible = true;
				rowFilterMenu.Visible = true;
			}
			#endregion
		}
		
		/// <summary>
		/// Binds columns to this control, subscribes to global events, rebuilds the context menu
		/// and starts both timers.
		/// </summary>
		private void OnLoad(object sender, System.EventArgs e)
		{
			#region
			foreach ( ColumnBase columnBase in columnBaseCollection )
			{
				columnBase.Control = this;
				columnBase.Initialize ();
			}
			
			Account.AccountReset += new EventHandler ( OnAccountReset );
			ContextMenu = new ContextMenu ();
			ContextMenu.Popup += new System.EventHandler ( OnContextMenuPopup );
			ScriptManager.ScriptCompiled += new EventHandler ( OnReloadNinjaScript );
			
			ntGrid.ControlGrid.DefaultHeight = 21;
			ntGrid.ControlGrid.DragMode = true;
			
			alwaysOnTopMenu = new MenuItem ( "Always on top", new EventHandler ( OnAlwaysOnTop ) );
			
			basicEntryMenu = new MenuItem ( "Basic entry" );
			
			if ( Globals.DefaultFormat == null )
				basicEntryMenu.Visible = false;
			
			fxProMenu = new MenuItem ( "FxPro" );
			
			if ( Globals.DefaultFormat == null )
				fxProMenu.Visible = false;
			
			staticDomMenu = new MenuItem ( "Static Dom" );
			dynamicDomMenu = new MenuItem ( "Dynamic Dom" );
			
			// Checked states are read before the menu items are replaced, because the Enabled
			// properties read them. This keeps values set earlier, for example by RestoreFromXml.
			bool autoSortChecked = AutoSortEnabled, rowFilterChecked = RowFilterEnabled, alertsChecked = AlertsEnabled;
			autoSortMenu = new MenuItem ( "Auto sort", new EventHandler ( EnableAutoSort ) );
			autoSortMenu.Checked = autoSortChecked;
			rowFilterMenu = new MenuItem ( "Row filter", new EventHandler ( EnableRowFilter ) );
			rowFilterMenu.Checked = rowFilterChecked;
			alertsMenu = new MenuItem ( "Alerts", new EventHandler ( EnableAlerts ) );
			alertsMenu.Checked = alertsChecked;
			addInstrumentList = new MenuItem ( "Add instrument" );
			addInstrumentList.Popup += new EventHandler ( OnAddInstrumentListPopup );
			templatesMenu = new MenuItem ( "Templates...", new EventHandler ( ManageTemplates ) );
			
			ContextMenu.MenuItems.AddRange ( 
				new System.Windows.Forms.MenuItem[] {
					basicEntryMenu,
					fxProMenu,
					staticDomMenu,
					dynamicDomMenu,
					alwaysOnTopMenu,
					autoSortMenu,
					rowFilterMenu,
					alertsMenu,
					addInstrumentList,
					templatesMenu
				}
			);
			
			// Replaces the designer's timer and uses at least 7 seconds, for example 10000 ms for
			// 10 seconds.
			autoSortTimer = new System.Windows.Forms.Timer ( components );
			autoSortTimer.Interval = Math.Max ( autoSortSeconds, 7 ) * 1000;
			autoSortTimer.Tick += new System.EventHandler(OnAutoSortTimer);
			
			foreach ( MarketAnalyzerRow row in rows.Values )
				row.Load ();
			
			foreach (MarketAnalyzerBar statsBar in marketAnalyzerBars)
				statsBar.Load();

			// Both timers start regardless of settings; the sort timer does nothing unless Auto
			// sort is checked.
			timer.Start ();
			autoSortTimer.Start();
			#endregion
		}
		
		private void OnReloadNinjaScript(object sender, EventArgs e)
		{
			#region
			#endregion
		}
		
		private void OnSelectionChange(object sender, SourceGrid2.SelectionChangeEventArgs e)
		{
		}
		
		private void OnTimerTick(object sender, System.EventArgs e)
		{
			#region
			DoUpdate();
			#endregion
		}
		
		private void PropertiesDialog(object sender, System.EventArgs e)
		{
			#region
			NewForm ( new UserControlSettings ( this, columnBaseCollection ), EventArgs.Empty );
			#endregion
		}

		/// <summary>
		/// Each selected row is removed from both the grid and the row dictionary, keeping the two
		/// in step.
		/// </summary>
		private void RemoveInstrument(object sender, System.EventArgs e)
		{
			#region
			foreach ( TreeNode treeNode in ntGrid.Grid.RowSelections )
			{
				MarketAnalyzerRow	row = treeNode as MarketAnalyzerRow;
				
				ntGrid.Grid.Rows.Remove ( row );
				
				rows.Remove ( row );
			}
			#endregion
		}
		
		/// <summary>
		/// Restores settings first, then rows (unless loading a template), columns, total-row
		/// columns and user lookup data, and restarts the update timer if the control is visible.
		/// </summary>
		internal void RestoreFromXml(XmlDocument document, XmlElement element, bool asTemplate)
		{
			#region
			IFormatProvider	culture = VeltaLia.Globals.GeneralOptions.CultureInfo;
			
			// Each of these attributes must be present; a missing one throws before anything after
			// it is restored.
			AlertsEnabled = bool.Parse ( element.Attributes [ "AlertsEnabled" ].Value );
			AutoSortEnabled = bool.Parse ( element.Attributes [ "AutoSortEnabled" ].Value );
			AutoSortSeconds = int.Parse ( element.Attributes [ "AutoSortSeconds" ].Value, culture );
			BarsBack = int.Parse ( element.Attributes [ "BarsBack" ].Value, culture );
			BackColor = ColorXmlConverter.ColorFromString ( element.Attributes [ "BackColor" ].Value );
			ForeColor = ColorXmlConverter.ColorFromString ( element.Attributes [ "ForeColor" ].Value );
			RowFilterEnabled = bool.Parse ( element.Attributes [ "RowFilterEnabled" ].Value );
			
			// A session time that fails to parse is logged, and the previous session values are
			// kept.
			try
			{
				SessionBegin = DateTime.ParseExact ( element.Attributes [ "SessionBegin" ].Value, Globals.GeneralOptions.DateFormat + " HH:mm:ss", culture );
				SessionEnd = DateTime.ParseExact ( element.Attributes [ "SessionEnd" ].Value, Globals.GeneralOptions.DateFormat + " HH:mm:ss", culture );
			}
			catch ( Exception exception )
			{
				Cbi.Log.Process ( this, "", exception );
			}
			
			TotalRowBackColor = ColorXmlConverter.ColorFromString ( element.Attributes [ "TotalRowBackColor" ].Value );
			TotalRowEnabled = bool.Parse ( element.Attributes [ "TotalRowEnabled" ].Value );
			
			// Rows are rebuilt under the grid lock; a template load keeps the current rows.
			lock ( ntGrid.Grid.Rows )
				if ( ! asTemplate )
				{
					rows.Clear();
					
					foreach ( XmlElement rowNode in element.SelectSingleNode( "Rows" ).SelectNodes( "Row" ) )
					{
						rows.AddRow ( Instrument.GetInstrument ( rowNode.Attributes [ "Name" ].Value ), ntGrid.Grid.ColumnsCount ).RestoreFromXml ( document, rowNode, asTemplate );
					}
				}
			
			columnBaseCollection.Clear();

			if (element.SelectNodes("Columns") != null)
				foreach (XmlElement columnNode in element.SelectNodes("Columns"))
				{
					// An empty ColumnAssembly means the type lives in the executing assembly;
					// otherwise the named referenced assembly is searched.
					string	typeName = columnNode.GetAttribute("Type"), assemblyName = columnNode.GetAttribute("ColumnAssembly");
					Assembly	assembly = assemblyName.Length == 0 ? Assembly.GetExecutingAssembly() : VeltaLia.Code.Compiler.ReferencedAssemblyFind(assemblyName, 0);
					ColumnBase	column = (ColumnBase) assembly.CreateInstance ( typeName );
				
					// If the bare name fails, the type is retried inside ColumnBase's namespace,
					// for example Type "Foo" becomes that namespace plus ".Foo".
					if ( column == null )
						column = (ColumnBase) assembly.CreateInstance ( typeof ( ColumnBase ).Namespace + "." + typeName );
				
					columnBaseCollection.Add(column);
					column.Control = this;
					column.RestoreFromXml(document, columnNode, asTemplate);
				}
			
			totalRowColumns.Clear ();
			
			foreach ( XmlElement columnNode in element.SelectNodes( "TotalRow/Columns" ) )
			{
				string		typeName = columnNode.GetAttribute ( "Type" ), assemblyName = columnNode.GetAttribute ( "ColumnAssembly" );
				Assembly	assembly = ( assemblyName.Length == 0 ? Assembly.GetExecutingAssembly () : VeltaLia.Code.Compiler.ReferencedAssemblyFind ( assemblyName, 0 ) );
				ColumnBase	column = (ColumnBase) assembly.CreateInstance ( typeName );
				
				if ( column == null )
					column = (ColumnBase) assembly.CreateInstance ( typeof ( ColumnBase ).Namespace + "." + typeName );
				
				totalRowColumns.Add ( column );
				column.Control = this;
				column.RestoreFromXml ( document, columnNode, asTemplate );
			}
			
			// Each User/User element restores the writable lookup data tied to this control.
			foreach ( XmlElement subNode in element.SelectNodes( "User/User" ) )
				Lookup.GetWritable ( this ).RestoreFromXml ( document, subNode );
			
			// The timer restarts only when the control is visible and double-buffered, the same
			// condition DoUpdateNow checks.
			if ( DoubleBuffered && Visible )
				timer.Start ();
			#endregion
		}
		
		public bool RowFilterEnabled
		{
			#region
			get
			{
				#region
				return rowFilterMenu != null && rowFilterMenu.Checked;
				#endregion
			}
			set
			{
				#region
				if ( rowFilterMenu != null )
					rowFilterMenu.Checked = value;
				#endregion
			}
			#endregion
		}

		internal MarketAnalyzerRowDictionary Rows
		{
			#region
			get
			{
				#region
				return rows;
				#endregion
			}
			#endregion
		}
		
		/// <summary>
		/// Writes the same attributes and child elements that RestoreFromXml reads, using the same
		/// culture and date pattern.
		/// </summary>
		internal void SaveToXml(XmlDocument document, XmlElement element, bool asTemplate)
		{
			#region
			IFormatProvider		culture = VeltaLia.Globals.GeneralOptions.CultureInfo;
			XmlElement			childElement;

			element.SetAttribute ( "AlertsEnabled", AlertsEnabled.ToString () );
			element.SetAttribute ( "AutoSortEnabled", AutoSortEnabled.ToString () );
			element.SetAttribute ( "AutoSortSeconds", AutoSortSeconds.ToString ( culture ) );
			element.SetAttribute ( "BackColor", ColorXmlConverter.StringFromColor ( BackColor ) );
			element.SetAttribute ( "BarsBack", BarsBack.ToString ( culture ) );
			element.SetAttribute ( "ForeColor", ColorXmlConverter.StringFromColor ( ForeColor ) );
			element.SetAttribute ( "InstrumentLookupTemplate", ScriptManager.ActiveTemplateName );
			element.SetAttribute ( "RowFilterEnabled", RowFilterEnabled.ToString () );
			element.SetAttribute ( "SessionBegin", SessionBegin.ToString( Globals.GeneralOptions.DateFormat + " HH:mm:ss", culture));
			element.SetAttribute ( "SessionEnd", SessionEnd.ToString(Globals.GeneralOptions.DateFormat + " HH:mm:ss", culture));
			element.SetAttribute ( "TotalRowBackColor", ColorXmlConverter.StringFromColor ( TotalRowBackColor ) );
			element.SetAttribute ( "TotalRowEnabled", TotalRowEnabled.ToString () );
			
			try
			{
				// Both the grid rows and the dictionary are locked while rows are saved; a failure
				// is logged and saving continues with the columns.
				lock ( ntGrid.Grid.Rows )
				{
					if ( ! asTemplate )
						lock ( rows )
						{
							XmlElement	rowsNode = document.CreateElement ( "Rows" );
							
							element.AppendChild ( rowsNode );

							foreach ( MarketAnalyzerRow row in rows.Values )
							{
								XmlElement rowNode = document.CreateElement ( "Row" );
								
								rowsNode.AppendChild ( rowNode );
								
								row.SaveToXml ( document, rowNode, asTemplate );
							}
						}
				}
			}
			catch ( Exception exception )
			{
				Cbi.Log.Process ( this, "", exception );
			}
			
			// One Columns element per column, matching RestoreFromXml's SelectNodes("Columns").
			foreach ( ColumnBase columns in columnBaseCollection )
				columns.SaveToXml ( document, element.AppendChild ( document.CreateElement ( "Columns" ) ) as XmlElement, asTemplate );
			
			// Total-row columns go under TotalRow/Columns, the path RestoreFromXml reads.
			childElement = document.CreateElement ( "TotalRow" );
			element.AppendChild ( childElement );
			
			foreach ( ColumnBase columns in totalRowColumns )
				columns.SaveToXml ( document, childElement.AppendChild ( document.CreateElement ( "Columns" ) ) as XmlElement, asTemplate );
			
			childElement = document.CreateElement ( "User" );
			element.AppendChild ( childElement );
			
			// User/User is written only when lookup data exists for this control.
			if ( Lookup.Exists ( this ) )
				Lookup.Get ( this ).SaveToXml ( document, childElement.AppendChild ( document.CreateElement ( "User" ) ) as XmlElement );
			#endregion
		}
		
		[Editor(typeof(UITypeEditor), typeof(UITypeEditor))]
		[TypeConverter(typeof(ShortTimeConverter))]
		[Description("Sets the session start time based on your local PC clock.")]
		[VeltaLia.Gui.Design.DisplayName("Session begins (local time)")]
		[Category("General")]
		public DateTime SessionBegin
		{
			get
			{
				#region
				return sessionBegin;
				#endregion
			}
			set
			{
				#region
				sessionBegin = value;
				#endregion
			}
		}
		
		[Editor(typeof(UITypeEditor), typeof(UITypeEditor))]
		[TypeConverter(typeof(ShortTimeConverter))]
		[Description("Sets the session end time based on your local PC clock.")]
		[VeltaLia.Gui.Design.DisplayName("Session ends (local time)")]
		[Category("General")]
		public DateTime SessionEnd
		{
			get
			{
				#region
				return sessionEnd;
				#endregion
			}
			set
			{
				#region
				sessionEnd = value;
				#endregion
			}
		}
		
		private void Sort()
		{
			#region
			SortNow( ntGrid.Grid.SortColumnIndex, ntGrid.Grid.SortAscending);
			#endregion
		}

		/// <summary>
		/// The row dictionary is sorted before the grid, and both happen between BeginSort and
		/// EndSort.
		/// </summary>
		private void SortNow(int columnIdx, bool ascending)
		{
			#region
			ntGrid.Grid.BeginSort();
			
			rows.Sort ();
			
			ntGrid.Grid.SortNow( columnIdx, ascending);
			
			ntGrid.Grid.EndSort( );
			#endregion
		}
		
		[VeltaLia.Gui.Design.DisplayName("Back color")]
		[Description("Back color.")]
		[Category("'Total' row")]
		public Color TotalRowBackColor
		{
			get
			{
				#region
				return totalRowBackColor;
				#endregion
			}
			set
			{
				#region
				// The chained assignment stores the colour and applies it to the hover cell, the
				// selection colour and the first row selection's fixed style.
				ntGrid.Grid.HoverCell.BackColor = ntGrid.Grid.SelectionBackColor = ntGrid.ControlGrid.RowSelections [ 0 ].FixedStyle.BackColor = totalRowBackColor = value;
				#endregion
			}
		}
		
		[VeltaLia.Gui.Design.DisplayName("Enabled")]
		[Description("Show 'Total' row.")]
		[Category("'Total' row")]
		public bool TotalRowEnabled
		{
			get
			{
				#region
				return totalRowEnabled;
				#endregion
			}
			set
			{
				#region
				totalRowEnabled = value;
				
				ntGrid.PerformLayout();
				#endregion
			}
		}
	}
	
	/// <summary>
	/// Returning null gives the property grid no child properties to expand for this control.
	/// </summary>
	internal class MarketAnalyzerControlConverter : ExpandableObjectConverter
	{
		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object component, Attribute[] attrs)
		{
			return null;
		}
	}
}
