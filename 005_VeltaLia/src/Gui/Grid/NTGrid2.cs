/*
 * Extends the UltraGrid so that the visible band-0 columns always fill the control's width, using
 * a list of per-column width ratios. Layout initialization, control resizes, user column sizing,
 * restore and reset all run through OnGridResize. OnColumnResize and OnGridResize share
 * columnRatios and overrideStepSize, and OnGridResize unhooks OnColumnResize while it sets widths
 * so that its own changes do not feed back. The grid also adds a Grid context menu for printing,
 * Excel export, emailing a screenshot, CSV save, search and a column chooser. Save and Restore
 * persist column order, visibility, sort and ratios as XML, and newly added rows can pull the view
 * back to the top.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using Infragistics.Win;
using Infragistics.Win.UltraWinDataSource;
using Infragistics.Win.UltraWinGrid;
using Infragistics.Win.UltraWinGrid.ExcelExport;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui.Chart;

namespace VeltaLia.Gui.Grid
{
	public partial class NTGrid2 : UltraGrid, IWorkspacePersistance
	{
		/// <summary>
		/// Signature of the AfterInitializeLayout event, which OnInitializeLayout raises after the
		/// layout is loaded and the columns are reset, but before the widths are fitted.
		/// </summary>
		public delegate void AfterInitializeLayoutEventHandler(object sender, EventArgs e);
		/// <summary>
		/// Backing delegate for the AfterInitializeLayout event; OnInitializeLayout invokes it
		/// directly after a null check.
		/// </summary>
		internal AfterInitializeLayoutEventHandler afterInitializeLayoutEventHandler;
		/// <summary>
		/// When true, OnMouseDown returns at once on a right click, so the current selection and
		/// active cell stay as they are.
		/// </summary>
		private bool	avoidDeselectOnRightClick		= false;
		/// <summary>
		/// One boxed double per band-0 column, read by column index; a column's width is its ratio
		/// times a step size. While the list is empty, OnGridResize and OnColumnResize do no
		/// fitting.
		/// </summary>
		private ArrayList columnRatios					= new ArrayList();
		private IContainer components					= null;
		/// <summary>
		/// Cleared by OnMouseDown for a non-right press that does not land on the bare region
		/// intersection element; OnGridClick then skips deselection for that click and sets this
		/// back to true.
		/// </summary>
		private bool	deselection						= true;
		/// <summary>
		/// Key of the band-0 column that RowFilter applies its Contains condition to.
		/// </summary>
		private string filterColumn						= string.Empty;
		private bool	lockGridColumns					= false;
		/// <summary>
		/// Timer created anew for each OnMailTo call; OnMailToNow stops it and drops the reference
		/// on its first tick.
		/// </summary>
		private Timer	mailSendTimer					= null;
		/// <summary>
		/// Set by OnRowAdded and consumed by OnScrollTimerTick, so that a burst of added rows leads
		/// to a single scroll.
		/// </summary>
		private bool	moveScrollToTop					= false;
		/// <summary>
		/// Pixel width of one ratio unit, set by OnColumnResize after the user sizes a column. A
		/// value of -1 (or any value of 0 or less) makes OnGridResize derive the step from the
		/// available width. OnGridResize resets it to -1 after each pass, so it applies to one pass
		/// only.
		/// </summary>
		private int		overrideStepSize				= -1;
		private string	printPageHeader					= string.Empty;
		/// <summary>
		/// Prevents OnRowAdded from subscribing OnAfterRowActivate more than once before that
		/// handler runs and unhooks itself.
		/// </summary>
		private bool	rowActivationFlag				= false;
		private string	rowFilter						= string.Empty;
		private bool	scrollBarVisible				= false;
		/// <summary>
		/// Restarted on every added row, so its 10 ms tick fires only after rows stop arriving.
		/// </summary>
		private Timer	scrollTimer						= null;
		/// <summary>
		/// Created on the first Find and reused afterwards, so the search dialog keeps its state
		/// between uses.
		/// </summary>
		private NTGridSearch searchForm					= null;
		/// <summary>
		/// When true, OnDoubleClick and OnMouseUp swallow exceptions thrown by the base grid's
		/// handling.
		/// </summary>
		private bool trapEventExceptions				= false;
		/// <summary>
		/// Created in InitializeComponent, bound as DataSource in the constructor and exposed
		/// through the DataTable property.
		/// </summary>
		private UltraDataSource ultraDataSource			= null;
		/// <summary>
		/// The constructor sets this exporter to truncate rows beyond the worksheet limit instead
		/// of failing.
		/// </summary>
		private UltraGridExcelExporter ultraGridExcelExporter = new UltraGridExcelExporter();
		private WorkspaceOptions workspaceOptions		= null;

		/// <summary>
		/// The event accessors forward to the internal field, so the class can raise the event
		/// itself.
		/// </summary>
		public event AfterInitializeLayoutEventHandler AfterInitializeLayout
		{ 
			add 
			{ 
				this.afterInitializeLayoutEventHandler += value; 
			} 
			remove 
			{ 
				this.afterInitializeLayoutEventHandler -= value; 
			}
		}

		/// <summary>
		/// Get the available screen width for grid columns.
		/// </summary>
		public int AvailableWidth()
		{
			// Two pixels are reserved for the border. For example, a width of 500 with a 17 px
			// vertical scrollbar in MultiBand view gives 500-2-17-20 = 461. The result is clamped
			// at 0.
			int free = Width - 2;

			//check if vertical scrollbar is visible
			if(HasVertScrollBar())
				//scrollbar width is shown
				free = free - SystemInformation.VerticalScrollBarWidth;
			if(this.DisplayLayout.ViewStyle == ViewStyle.MultiBand)
				free = free - 20; // Set an extra 20 pixel boundary to accomodate excessive letter x\acute
			return free >= 0 ? free : 0;
		}

		public bool AvoidDeselectOnRightClick
		{
			get { return avoidDeselectOnRightClick; }
			set { avoidDeselectOnRightClick = value; }
		}

		/// <summary>
		/// The setter stores the caller's list reference itself, so later changes to that list
		/// affect the grid's fitting.
		/// </summary>
		public ArrayList ColumnRatios
		{
			get { return columnRatios; }
			set { columnRatios = value; }
		}

		/// <summary>
		/// Despite its name, this returns the UltraDataSource that the constructor binds as the
		/// grid's DataSource.
		/// </summary>
		public Infragistics.Win.UltraWinDataSource.UltraDataSource DataTable
		{
			get {return ultraDataSource;}
		}

		public string FilterColumn
		{
			get { return filterColumn; }
			set { filterColumn = value; }
		}

		//check if vertical scroll bar is visible in display
		private bool HasVertScrollBar()
		{
			// Treats the vertical scrollbar as visible only when a RowScrollbarUIElement exists in
			// the current UI element tree.
			if(DisplayLayout.UIElement.GetDescendant(typeof(RowScrollbarUIElement)) == null)
				return false;
			else
				return true;
		}

		public bool LockGridColumns
		{
			get { return lockGridColumns; }
			set { lockGridColumns = value; }
		}
		
		/// <summary>
		/// InitializeComponent has to run before DataSource is assigned, because it creates
		/// ultraDataSource; DataTable would return null otherwise.
		/// </summary>
		public NTGrid2(IContainer container)
		{
			container.Add(this);
			InitializeComponent();
			
			this.DataSource = this.DataTable;
			// Installs the ScrollBarCreation creation filter, which holds a reference back to this
			// grid, and the TransparencyDrawFilter defined below.
			this.CreationFilter = new ScrollBarCreation(this);
			this.DrawFilter = new TransparencyDrawFilter();
			ResetContextMenu();
			
			// AfterColPosChanged feeds user column changes into OnColumnResize; OnGridResize
			// removes and re-adds this same handler around its own width changes.
			this.AfterColPosChanged		+= new AfterColPosChangedEventHandler(this.OnColumnResize);
			this.AfterInitializeLayout	+= new AfterInitializeLayoutEventHandler(this.OnAfterInitializeLayout);
			this.Click					+= new EventHandler(this.OnGridClick);
			this.InitializeLayout		+= new InitializeLayoutEventHandler(this.OnInitializeLayout);
			this.KeyDown				+= new KeyEventHandler(this.OnKeyDown);
			this.MouseDown				+= new MouseEventHandler(this.OnMouseDown);
			this.Resize					+= new EventHandler(this.OnGridResize);
			// Hooked on the data source rather than the grid rows, so it fires for every row added
			// to the bound UltraDataSource.
			this.ultraDataSource.RowAdded	+= new RowAddedEventHandler(this.OnRowAdded);
	        
			this.scrollTimer = new Timer();
			// Try to get the grids to scroll quickly on new row added
			this.scrollTimer.Interval = 10;
			this.scrollTimer.Tick += new EventHandler(this.OnScrollTimerTick);	
			// Update print menu shortcut if hotkeys updated
			HotKeyManager.Updated += new EventHandler(this.OnHotKeysUpdated);
			
			// Truncate data beyond the worksheet row limit on excel export
			ultraGridExcelExporter.FileLimitBehaviour = FileLimitBehaviour.TruncateData;
		}
		
		/// <summary>
		/// Removing a newly constructed delegate works because delegate equality compares the
		/// target and the method. Save also unsubscribes this handler.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing)
				HotKeyManager.Updated -= new EventHandler(this.OnHotKeysUpdated);
			if(disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>
		/// Runs the same width fit as a real resize, with null sender and args.
		/// </summary>
		public void ForceResize()
		{
			OnGridResize(null, null);
		}

		private void InitializeComponent()
		{
			this.components = new Container();
			this.ultraDataSource = new UltraDataSource(this.components);
			((ISupportInitialize) this.ultraDataSource).BeginInit();
			((ISupportInitialize) this).BeginInit();
			this.SuspendLayout();
			((ISupportInitialize) this.ultraDataSource).EndInit();
			((ISupportInitialize) this).EndInit();
			this.ResumeLayout(false);
		}

		//wait for all columns to be initialized before enabling OnGridResize
		private void OnAfterInitializeLayout(object sender, EventArgs e)
		{
			// Seeds one 1.0 ratio per band-0 column, giving equal widths, only when no ratios
			// exist yet, so ratios loaded by Restore or set through ColumnRatios are kept.
			if(columnRatios.Count==0)
			{
				columnRatios.Clear();
				for(int i=0; i<DisplayLayout.Bands[0].Columns.Count; i++)
					columnRatios.Add(1.0);
			}
		}
		
		/// <summary>
		/// One-shot handler armed by OnRowAdded when no row was active. It deactivates the row the
		/// grid just activated, unhooks itself and clears the flag, so a later add can arm it
		/// again.
		/// </summary>
		private void OnAfterRowActivate(object sender, EventArgs e)
		{
			if(this.ActiveRow != null)
				this.ActiveRow.Activated = false;
			this.AfterRowActivate -= new EventHandler(OnAfterRowActivate);
			rowActivationFlag = false;
		}

		private void OnColumnChooserClick(object sender, EventArgs e)
		{
			// Opens a modal CustomColumnChooser bound to this grid and passes it the
			// LockGridColumns flag.
			CustomColumnChooser ccc = new CustomColumnChooser(this.LockGridColumns);
			ccc.Grid = this;
			ccc.ShowDialog();
		}
	
		/// <summary>
		/// Ignores swaps and moves. On Sized, it stores each column's width divided by the
		/// narrowest band-0 width, hidden columns included; widths 50, 100, 150 become ratios 1, 2,
		/// 3 with a step of 50. The first ForceResize uses that step, so the widths stay at what
		/// the user set, and then clears it. The second pass derives the step from the available
		/// width, so the same ratios stretch to fill the grid. Other position changes only trigger
		/// the two passes.
		/// </summary>
		private void OnColumnResize(object sender, AfterColPosChangedEventArgs e)
		{
			if(columnRatios.Count != 0)
			{
				if(e.PosChanged != PosChanged.Swapped && e.PosChanged != PosChanged.Moved)
				{
					if(e.PosChanged == PosChanged.Sized)
					{
						int free = AvailableWidth();
						int x = int.MaxValue;
						for(int i=0; i<DisplayLayout.Bands[0].Columns.Count; i++)
						{
							x = Math.Min(x, DisplayLayout.Bands[0].Columns[i].Width);
						}

						for(int i=0; i<DisplayLayout.Bands[0].Columns.Count; i++)
						{
							// Appends ratios for columns that do not yet have one, so columns
							// added after the list was built are covered.
							if(i >= columnRatios.Count)
								columnRatios.Add( (double)DisplayLayout.Bands[0].Columns[i].Width / (double)x);
							else
								columnRatios[i] = ( (double)DisplayLayout.Bands[0].Columns[i].Width / (double)x);
						}
						overrideStepSize = x;
					}
					ForceResize(); // resize twice
					ForceResize();
				}
			}
		}

		protected override void OnDoubleClick(EventArgs e)
		{
			// Only the base double-click processing is guarded; the flag is off by default.
			if(TrapEventExceptions)
			{
				try
				{
					base.OnDoubleClick(e);
				}
				catch{} // Do not allow the user to see this error on a double click
			}
			else
				base.OnDoubleClick(e);
		}

		private void OnExcelExport(object sender, EventArgs e)
		{
			// The export file goes to the temp folder under a name derived from PrintPageHeader.
			// After the export attempt, the file is opened through the shell's Open verb, and a
			// failure there shows its own message.
			string path = Path.GetTempPath() + @"\" + Globals.ToFileName(PrintPageHeader) + ".xls";
			// The warning names the overflow. With 70000 rows it reports 4465 rows, which the
			// exporter then drops because of FileLimitBehaviour.TruncateData.
			if (Rows.Count > 65535)
				MessageBox.Show("Maximum rows for Excel worksheet exceeded. Data will be truncated by " + (Rows.Count - 65535).ToString() + " rows.", "Maximum Row Export Exceeded", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			try
			{
				ultraGridExcelExporter.Export(this, Path.GetTempPath() + @"\" + Globals.ToFileName(PrintPageHeader) + ".xls");
			}
			catch (Exception ex)
			{
				MessageBox.Show("Error on exporting to Excel: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			
			try
			{
				System.Diagnostics.Process p = new System.Diagnostics.Process();
				p.StartInfo.FileName = path;
				p.StartInfo.Verb = "Open";
				p.Start();
			}
			catch(Exception ex)
			{
				MessageBox.Show("Unable to start Excel or any other application to view a *.xls file: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		
		private void OnFind(object sender, EventArgs e)
		{
			if (searchForm == null)
				searchForm = new NTGridSearch();
			// The same search form instance is shown each time and is given this grid.
			searchForm.ShowMe(this);
		}

		private void OnGridClick(object sender, EventArgs e)
		{
			// Casts the Click args to MouseEventArgs. A left click whose deepest element is the
			// bare row/column region intersection, meaning no row or cell lies under the pointer,
			// clears the active row, the active cell and all selections.
			if(deselection 
				&& ((MouseEventArgs) e).Button == MouseButtons.Left
				&& this.DisplayLayout.UIElement.ElementFromPoint(((MouseEventArgs) e).Location) is RowColRegionIntersectionUIElement)
			{
				if(this.ActiveRow != null)
					this.ActiveRow = null;
				
				if( this.ActiveCell != null)
					this.ActiveCell = null;
				
				this.Selected.Cells.Clear();
				this.Selected.Rows.Clear();
				this.Selected.Columns.Clear();
			}
			// Resets the flag after every click, so a suppression set in OnMouseDown lasts for a
			// single click only.
			deselection = true;
		}

		/// <summary>
		/// Core fitting pass. With an available width of 401 and visible ratios 1, 1, 2, the step
		/// is 401/4 = 100.25 and the widths truncate to 100, 100 and 200. The last visible column
		/// then takes the 1 px remainder and becomes 201. Hidden columns keep their width and add
		/// nothing to the ratio sum.
		/// </summary>
		internal void OnGridResize(object sender, EventArgs e)
		{
			int availableWidth = AvailableWidth();
			if(columnRatios.Count == 0) // Custom fit to columns on openning
				return;
			
			// Pads the list with 1.0 for any extra columns, so indexing by column number below
			// stays in range.
			if(columnRatios.Count != DisplayLayout.Bands[0].Columns.Count)
			{
				for(int i=columnRatios.Count; i<DisplayLayout.Bands[0].Columns.Count; i++)
					columnRatios.Add(1.0);
			}

			// A positive override from OnColumnResize replaces the computed step for this pass
			// only.
			double stepSize = (overrideStepSize > 0 ? overrideStepSize : 0);
			if(stepSize <= 0.0)
			{	
				for(int i=0; i<DisplayLayout.Bands[0].Columns.Count; i++)
				{
					if(!DisplayLayout.Bands[0].Columns[i].Hidden)
						stepSize = stepSize + (double)columnRatios[i];
				}
				stepSize = availableWidth / stepSize;
			}

			int lastCol					= -1;
			int sizeUsed				= 0;
			// Unhooked so that the width assignments below do not re-enter OnColumnResize and
			// overwrite the ratios.
			this.AfterColPosChanged	   -= new AfterColPosChangedEventHandler(this.OnColumnResize);
			for(int i=0; i<DisplayLayout.Bands[0].Columns.Count; i++)
			{
				if(!DisplayLayout.Bands[0].Columns[i].Hidden)
				{
					DisplayLayout.Bands[0].Columns[i].Width = (int) (stepSize * (double)columnRatios[i]);
					sizeUsed += DisplayLayout.Bands[0].Columns[i].Width;
					lastCol	= i;
				}
			}

			// Only rounding shortfall is corrected here; if the total already meets or exceeds the
			// available width, nothing is trimmed.
			if(sizeUsed < availableWidth && lastCol >= 0)
				DisplayLayout.Bands[0].Columns[lastCol].Width = availableWidth - (sizeUsed - DisplayLayout.Bands[0].Columns[lastCol].Width);
			
			overrideStepSize = -1;
			this.AfterColPosChanged += new AfterColPosChangedEventHandler(this.OnColumnResize);
		}
		
		private void OnHotKeysUpdated(object sender, EventArgs e)
		{
			// Shortcut keys are assigned by index into the Grid dropdown, so the first five items
			// must stay in the order ResetContextMenu adds them: Print, Export, Email, Save As,
			// Find.
			foreach(ToolStripItem cm in this.ContextMenuStrip.Items)
			{
				if(cm.Text == "Grid")
				{
					((cm as ToolStripMenuItem).DropDown.Items[0] as ToolStripMenuItem).ShortcutKeys	= (Keys) HotKeyManager.GridHotKeys.Print;
					((cm as ToolStripMenuItem).DropDown.Items[1] as ToolStripMenuItem).ShortcutKeys	= (Keys) HotKeyManager.GridHotKeys.ExportToExcel;
					((cm as ToolStripMenuItem).DropDown.Items[2] as ToolStripMenuItem).ShortcutKeys	= (Keys) HotKeyManager.GridHotKeys.EmailImage;
					((cm as ToolStripMenuItem).DropDown.Items[3] as ToolStripMenuItem).ShortcutKeys	= (Keys) HotKeyManager.GridHotKeys.SaveAs;
					((cm as ToolStripMenuItem).DropDown.Items[4] as ToolStripMenuItem).ShortcutKeys	= (Keys) HotKeyManager.GridHotKeys.Find;
				}
			}
		}
		
		private void OnInitializeLayout(object sender, InitializeLayoutEventArgs e)
		{
			// Skips all layout work when the host executable path contains devenv.exe.
			if(Application.ExecutablePath.ToLower().IndexOf("devenv.exe") > -1)
				return;
			
			// A fresh layout is loaded with all property categories, replacing any earlier display
			// settings. It gives a single band, single-header sort, single-column selection, no
			// row or cell selection, and no editing or deletion.
			UltraGridLayout ugl = new UltraGridLayout();
			ugl.Appearance.BackColor								= Color.DarkGray;
			ugl.AutoFitStyle        								= AutoFitStyle.None;
			ugl.CaptionVisible										= DefaultableBoolean.False;
			ugl.ColumnChooserEnabled    							= DefaultableBoolean.True;
			ugl.Override.ActiveCellAppearance.BackColor			= Color.White;
			ugl.Override.ActiveCellAppearance.ForeColor				= Color.Black;
			ugl.Override.ActiveRowAppearance.BackColor				= Color.LightBlue;
			ugl.Override.ActiveRowAppearance.ForeColor				= Color.Black;
			ugl.Override.AllowColMoving             				= AllowColMoving.WithinBand;
			ugl.Override.AllowColSizing             				= AllowColSizing.Free;
			ugl.Override.AllowDelete								= DefaultableBoolean.False;
			ugl.Override.AllowUpdate								= DefaultableBoolean.False;
			ugl.Override.AllowRowSummaries							= AllowRowSummaries.False;
			ugl.Override.CellAppearance.TextVAlign					= VAlign.Middle;
			ugl.Override.CellClickAction							= CellClickAction.CellSelect;
			ugl.Override.ColumnAutoSizeMode							= ColumnAutoSizeMode.VisibleRows;
			ugl.Override.ColumnSizingArea							= ColumnSizingArea.EntireColumn;
			ugl.Override.CellAppearance.TextHAlign					= HAlign.Center;
			ugl.Override.CellAppearance.TextVAlign					= VAlign.Middle;
			ugl.Override.EditCellAppearance.TextVAlign				= VAlign.Middle;
			ugl.Override.HeaderAppearance.TextHAlign				= HAlign.Center;
			ugl.Override.HeaderAppearance.TextVAlign				= VAlign.Middle;
			ugl.Override.HeaderClickAction							= HeaderClickAction.SortSingle;
			ugl.Override.RowSelectors								= DefaultableBoolean.False;
			ugl.ScrollBounds										= ScrollBounds.ScrollToLastItem;
			ugl.ScrollStyle         								= ScrollStyle.Immediate;
			ugl.Override.SelectTypeCell								= SelectType.None;
			ugl.Override.SelectTypeCol								= SelectType.Single;
			ugl.Override.SelectTypeRow								= SelectType.None;
			ugl.ViewStyle           								= ViewStyle.SingleBand;
			
			ugl.MaxColScrollRegions									= 1;
			ugl.MaxRowScrollRegions									= 1;

			// Setup the grid layout
			this.DisplayLayout.Load(ugl, PropertyCategories.All);
			
			// Set header order
			for(int i=0; i<DisplayLayout.Bands[0].Columns.Count; i++)
			{
				// Every column is unhidden and moved back to index order. The event is then
				// raised, which seeds the ratios if none exist, and the fit runs last; without
				// ratios, OnGridResize would return early.
				DisplayLayout.Bands[0].Columns[i].Hidden						= false;
				DisplayLayout.Bands[0].Columns[i].Header.VisiblePosition		= DisplayLayout.Bands[0].Columns[i].Index;
			}
			if(afterInitializeLayoutEventHandler != null)
				afterInitializeLayoutEventHandler(this, new EventArgs());
			OnGridResize(null, null);
		}

		private void OnKeyDown(object sender, KeyEventArgs e)
		{
			//ctrl-c
			if(e.KeyCode == Keys.C)
			{
				if(e.Control)
				{
					// Each copied row becomes its cell values joined with tabs, each followed by a
					// tab, and ends with a newline. Cells 1 and "A" give "1\tA\t\n". The active
					// row comes first, followed by the selected rows when row selection is
					// Extended.
					string clip = string.Empty;
					// if have an active row then copy its cells to clip
					if(this.ActiveRow != null)
					{
						UltraGridRow row	= ActiveRow;
						
						for(int i=0; i<row.Cells.Count; i++)
							clip += Convert.ToString(row.Cells[i].Value) + "\t";
						clip += "\n";
					}
					// if have rows selected
					if(this.DisplayLayout.Override.SelectTypeRow == SelectType.Extended && this.Selected.Rows.Count > 0)
					{
						for(int j=0; j<this.Selected.Rows.Count; j++)
						{
							UltraGridRow row	= Selected.Rows[j];
						
							for(int i=0; i<row.Cells.Count; i++)
								clip += Convert.ToString(row.Cells[i].Value) + "\t";
							clip += "\n";
						}								
					}
					// The clipboard is left untouched when nothing was collected.
					if(clip != string.Empty)
						Clipboard.SetText(clip);
				}
			}
			//ctrl-a
			else if(e.KeyCode == Keys.A && e.Control)
			{
				// Ctrl+A selects all rows only in Extended row selection mode; OnInitializeLayout
				// sets row selection to None.
				if(this.DisplayLayout.Override.SelectTypeRow == SelectType.Extended)
				{
					this.Selected.Rows.AddRange((UltraGridRow[]) this.Rows.All);
				}
			}
		}

		private void OnMailTo(object sender, EventArgs e)
		{
			// The one-second delay lets the context menu close before OnMailToNow copies the
			// screen area.
			this.mailSendTimer = new Timer();
			this.mailSendTimer.Interval = 1000;
			this.mailSendTimer.Tick += new EventHandler(this.OnMailToNow);
			this.mailSendTimer.Start();
		}
		
		private void OnMailToNow(object sender, EventArgs e)
		{
			this.mailSendTimer.Stop();
			mailSendTimer = null;
			
			// This text is appended below the user's message when the mail is sent.
			string copyright = "This " + this.PrintPageHeader.ToLower() + " was created by " + Cbi.Globals.ProductName + ". "
				+ Cbi.Globals.ProductName + " is a FREE application for advanced charting, market analytics, automated strategy development and trade simulation. Download it now at " + Cbi.Globals.WebSite;
			
			string filename = Cbi.Core.UserDataDir + "tmp\\" + Globals.ToFileName(this.PrintPageHeader) + ".jpg";
			using(FileStream fstream = new FileStream(filename, FileMode.Create))
			{
				// PointToScreen(Location) minus Location gives the screen position of the client
				// origin, so the capture covers the grid as shown on screen.
				Rectangle bounds = new Rectangle(this.PointToScreen(this.Location).X - this.Location.X, this.PointToScreen(this.Location).Y - this.Location.Y, this.Width, this.Height);
				// The bitmap is 15 px taller than the grid to leave room for the footer line drawn
				// at its bottom.
				using(Bitmap image = new Bitmap(bounds.Width, bounds.Height + 15, PixelFormat.Format32bppArgb))
				{
					using(Graphics graphics = Graphics.FromImage(image))
					{
						SolidBrush brush	= new SolidBrush(Color.Black);
						Pen pen				= new Pen(Color.Black);
						Font font			= new Font("Arial", 6f);
						graphics.Clear(Color.White);
						graphics.CopyFromScreen(bounds.Left, bounds.Top, 0, 0, bounds.Size);
						graphics.DrawRectangle(pen, new Rectangle(0, 0, bounds.Width, bounds.Height));
						graphics.DrawString("© " + DateTime.Now.Year + " " + Cbi.Globals.CompanyName, font, brush, new Point(0, image.Height - 15));
						brush.Dispose();
						pen.Dispose();
						font.Dispose();
					}
					image.Save(fstream, ImageFormat.Jpeg);
				}
			}
			
			// Mail To Dialog ========================================
			MailTo mailDialog	= new MailTo();
			mailDialog.Text		= "Mailing " + this.PrintPageHeader;
			mailDialog.TopMost	= true;
			mailDialog.txtMessage.Text = "Please find attached a " + this.PrintPageHeader + ".";
			mailDialog.txtSubject.Text = this.PrintPageHeader;
			// On cancel, the temporary JPEG is deleted and nothing is sent.
			if (mailDialog.ShowDialog() != DialogResult.OK)
			{
				if (File.Exists(filename))
					File.Delete(filename);
				return;
			}
			Cbi.License.Log("MailingGrid");
			try
			{
				Cbi.Globals.SendMailNow(true, mailDialog.txtFrom.Text, mailDialog.txtTo.Text, string.Empty,
					mailDialog.txtSubject.Text, mailDialog.txtMessage.Text + Environment.NewLine + Environment.NewLine + copyright, 
					new string[]{filename});
			}
			catch (Exception ex)
			{
				string message = string.Empty;
				// Walks down to the innermost exception, and that last message is the one shown.
				while(ex != null)
				{
					message = ex.Message + Environment.NewLine;
					ex = ex.InnerException;
				}
				MessageBox.Show("Failed to send mail" + Environment.NewLine + Environment.NewLine + message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			
			// The image is deleted after sending, whether the send succeeded or failed.
			if (File.Exists(filename))
				File.Delete(filename);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			if(TrapEventExceptions)
			{
				try
				{
					base.OnMouseUp(e);
				}
				catch{} // Do not allow the user to see this error
			}
			else
				base.OnMouseUp(e);
		}
		
		private void OnMouseDown(object sender, MouseEventArgs e)
		{
			// right mouse
			if(e.Button	== MouseButtons.Right)
			{
				//avoid deselecting when using the right mouse button
				if(AvoidDeselectOnRightClick)
					return;
				
				// For a right click on a data cell, cell selections are cleared. Row selection is
				// kept only when several rows are selected and the clicked row is one of them. The
				// cell is then activated and its row selected, so the context menu acts on what
				// was clicked.
				UIElement element = this.DisplayLayout.UIElement.ElementFromPoint(e.Location);
				if(element != null)
				{
					UltraGridRow	row		= element.GetContext(typeof(UltraGridRow)) as UltraGridRow;
					UltraGridCell	cell	= element.GetContext(typeof(UltraGridCell)) as UltraGridCell;
					
					if(row != null && row.IsDataRow && cell != null)
					{	
						Selected.Cells.Clear();
						
						if(Selected.Rows.Count <= 1 || !Selected.Rows.Contains(row))
							Selected.Rows.Clear();
						
						cell.Activate();
						row.Selected = true;
					}
				}
			}
			
			else
			{
				// non right mouse
				// IE-like selection handling -- deselect selections if clicked off grid
				if(this.DisplayLayout != null && !(this.DisplayLayout.UIElement.ElementFromPoint(e.Location) is RowColRegionIntersectionUIElement))
				{
					deselection = false;
				}
			}
		}
		
		private void OnRowAdded(object sender, RowAddedEventArgs e)
		{
			// Move the scroll to the very top to show the new row (only if we don't have new rows uninitalized/pending update)
			if(!this.IsUpdating && this.Rows.Count > 0 && this.ActiveRowScrollRegion.ScrollPosition == 0)
			{
				this.moveScrollToTop = true;
				// Stop then Start restarts the interval, so rapid adds lead to a single tick.
				this.scrollTimer.Stop();
				this.scrollTimer.Start();
			}
			
			// Arms OnAfterRowActivate once when no row is active, to undo the activation the grid
			// performs by itself.
			if(this.ActiveRow == null && !rowActivationFlag)
			{
				this.AfterRowActivate += new EventHandler(OnAfterRowActivate);
				rowActivationFlag = true;
			}
		}

		public void OnSaveAs(object sender, EventArgs e)
		{
			SaveFileDialog saveDialog	= new SaveFileDialog();
			saveDialog.FileName			= Globals.ToFileName(PrintPageHeader);
			saveDialog.Filter			= "CSV File|*.csv";
			saveDialog.Title			= "Save grid content";
			
			try
			{
				if(saveDialog.ShowDialog() == DialogResult.OK && saveDialog.FileName.Length > 0)
				{
					// When the culture's decimal separator is a comma, the delimiter becomes a
					// semicolon, so 1,5 is written as "1,5;". Every field, including the last in a
					// line, is followed by the delimiter, and values are written unquoted.
					string delimiter = ",";
					if(Cbi.Globals.CurrentCulture.NumberFormat.NumberDecimalSeparator == delimiter)
						delimiter = ";";
					
					using(StreamWriter sw = new StreamWriter(saveDialog.FileName))
					{
						// The header line uses the data source band's column keys, in the same
						// order that GetCellValue indexes the row values.
						for(int i=0; i<DataTable.Band.Columns.Count; ++i)
							sw.Write(DataTable.Band.Columns[i].Key.ToString() + delimiter);
						sw.Write("\r\n");
				
						for(int i=0; i<((UltraDataSource) this.DataSource).Rows.Count; ++i)
						{
							for(int j=0; j<((UltraDataSource) this.DataSource).Rows[i].Band.Columns.Count; ++j)
								sw.Write(((UltraDataSource) this.DataSource).Rows[i].GetCellValue(j) + delimiter);
							sw.Write("\r\n");
						}
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show("Error on saving grid content: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void OnScrollTimerTick(object sender, EventArgs e)
		{
			this.scrollTimer.Stop();
				
			// If we selected new rows to shift to top last 
			if(this.Rows != null && this.moveScrollToTop && this.Rows.Count > 0)
				this.ActiveRowScrollRegion.FirstRow = this.Rows[0];
			this.moveScrollToTop	= false;
		}

		private void OnPrint(object sender, EventArgs e)
		{
			PrintDialog printDialog	= new PrintDialog();
			UltraGridPrintDocument	printDoc	= new UltraGridPrintDocument();
			printDialog.AllowPrintToFile	= true;
			printDialog.UseEXDialog			= true;
			printDoc.Grid					= this;
			printDoc.DefaultPageSettings.Margins.Bottom	= 25;
			printDoc.DefaultPageSettings.Margins.Left	= 40;
			printDoc.DefaultPageSettings.Margins.Right	= 40;
			printDoc.DefaultPageSettings.Margins.Top	= 40;
			printDoc.DefaultPageSettings.Landscape			= true;
			printDoc.FitWidthToPages						= 1;
			printDoc.Header.TextCenter						= PrintPageHeader;
			printDoc.Header.Appearance.FontData.Bold		= DefaultableBoolean.True;
			printDoc.Header.Appearance.FontData.SizeInPoints= (float) 12;
			printDoc.Footer.TextLeft						= "© " + DateTime.Now.Year + " " + Cbi.Globals.CompanyName;
			printDoc.Footer.TextCenter						= @"-[Page #]-";
			if(printDialog.ShowDialog() == DialogResult.OK)
			{
			   printDoc.PrinterSettings = printDialog.PrinterSettings;
			   // The layout back color is switched to white only while printing and is restored in
			   // finally; an empty original color means it is never changed. Exceptions from Print
			   // are swallowed.
			   Color original = Color.Empty;
			   if (this != null && 
				   this.DisplayLayout != null &&
				   this.DisplayLayout.Appearance != null)
				   {
						original = this.DisplayLayout.Appearance.BackColor;
				   }
			   try {
				   if (original != Color.Empty)
				   {
						this.DisplayLayout.Appearance.BackColor = Color.White;
				   }
					printDoc.Print();
			   }
			   catch {}
			   finally {
				   if (original != Color.Empty)
				   {
						this.DisplayLayout.Appearance.BackColor = original;
				   }
			   }
			}	
		}

		[Browsable(false)]
		internal string PrintPageHeader
		{
			get 
			{
				// With no header set, a name is built from the product name and the current date
				// and time in the culture's short patterns. File names, titles and print headers
				// all use this value.
				if(printPageHeader.Length == 0)
					return Cbi.Globals.ProductName + " Grid " + DateTime.Now.ToString(Cbi.Globals.CurrentCulture.DateTimeFormat.ShortDatePattern + " " + Cbi.Globals.CurrentCulture.DateTimeFormat.ShortTimePattern);
				else
					return printPageHeader ;
			}
			set { printPageHeader = value; }
		}

		public void ResetGridPositions()
		{
			for(int i=0; i<DisplayLayout.Bands[0].Columns.Count; i++)
			{
				// Columns flagged ExcludeFromColumnChooser.True keep their hidden state; all
				// columns return to index order before the refit.
				if(DisplayLayout.Bands[0].Columns[i].ExcludeFromColumnChooser != ExcludeFromColumnChooser.True)
					DisplayLayout.Bands[0].Columns[i].Hidden					= false;
				DisplayLayout.Bands[0].Columns[i].Header.VisiblePosition	= DisplayLayout.Bands[0].Columns[i].Index;
			}
			OnGridResize(null, null);
		}

		/// <summary>
		/// Children are read by position, matching the order Save writes: 0 name, 1 position, 2
		/// hidden, 4 sort status, 5 sort direction, 6 ratio. Definitions for columns the grid lacks
		/// are skipped and add no ratio. Ratios are appended in document order, while OnGridResize
		/// reads them by column index.
		/// </summary>
		public void Restore(XmlDocument document, XmlElement element)
		{	
			columnRatios.Clear();
			foreach(XmlNode node in element)
			{
				if(DisplayLayout.Bands[0].Columns.Exists(node.ChildNodes[0].InnerText))
				{
					// An empty ratio, which Save writes when a column had no ratio, falls back to
					// 1.0.
					columnRatios.Add(node.ChildNodes[6].InnerText == "" ? 1.0 : double.Parse(node.ChildNodes[6].InnerText)); //add column ratios
					DisplayLayout.Bands[0].Columns[node.ChildNodes[0].InnerText].Header.VisiblePosition = int.Parse(node.ChildNodes[1].InnerText);
					DisplayLayout.Bands[0].Columns[node.ChildNodes[0].InnerText].Hidden  = bool.Parse(node.ChildNodes[2].InnerText);	
					if(bool.Parse(node.ChildNodes[4].InnerText))
						DisplayLayout.Bands[0].SortedColumns.Add(node.ChildNodes[0].InnerText, bool.Parse(node.ChildNodes[5].InnerText));
				}
			}
			
			OnGridResize(null, null);
		}

		public string RowFilter
		{
			get { return rowFilter; }
			set
			{
				rowFilter = value;
				// Existing conditions on the filter column are cleared only when any column
				// filters exist. A non-empty value adds a Contains condition, so FilterColumn must
				// then name a band-0 column.
				if(Rows.ColumnFilters.Count > 0)
					Rows.ColumnFilters[filterColumn].ClearFilterConditions();
				if(rowFilter != string.Empty)
					Rows.ColumnFilters[filterColumn].FilterConditions.Add(new FilterCondition(DisplayLayout.Bands[0].Columns[filterColumn], FilterComparisionOperator.Contains, rowFilter));
			}
		}

		public void Save(XmlDocument document, XmlElement element)
		{
			// Unsubscribes from hotkey updates before the null check, so this happens even when
			// nothing is saved.
			HotKeyManager.Updated -= new EventHandler(this.OnHotKeysUpdated);
			
			if(DisplayLayout == null)
				return;
				
			// Existing children and attributes of the element are removed, so each save fully
			// replaces the previous definitions.
			element.RemoveAll();
			for(int i=0;i<DisplayLayout.Bands[0].Columns.Count;i++)
			{
				// Seven child elements are created in a fixed order that Restore reads by
				// position. ReadOnly is never filled, and ColumnWidthRatio stays empty when the
				// column has no ratio.
				XmlElement ugc = document.CreateElement("ColumnDefinition");
				ugc.AppendChild(document.CreateElement("Name"));
				ugc.AppendChild(document.CreateElement("Position"));
				ugc.AppendChild(document.CreateElement("Hidden"));
				ugc.AppendChild(document.CreateElement("ReadOnly"));
				ugc.AppendChild(document.CreateElement("SortStatus"));
				ugc.AppendChild(document.CreateElement("SortAscending"));
				ugc.AppendChild(document.CreateElement("ColumnWidthRatio"));
				ugc["Name"].InnerText = DisplayLayout.Bands[0].Columns[i].Key;
				
				ugc["Position"].InnerText = DisplayLayout.Bands[0].Columns[i].Header.VisiblePosition.ToString();
				if(DisplayLayout.Bands[0].Columns[i].Hidden)
					ugc["Hidden"].InnerText = "True";
				else
					ugc["Hidden"].InnerText = "False";

				if(DisplayLayout.Bands[0].SortedColumns.Exists(DisplayLayout.Bands[0].Columns[i].Key))
				{
					ugc["SortStatus"].InnerText = "True";
					// The direction is taken from the first sorted column, whichever column is
					// being written.
					if(DisplayLayout.Bands[0].SortedColumns[0].SortIndicator == SortIndicator.Ascending)
						ugc["SortAscending"].InnerText = "False";
					else
						ugc["SortAscending"].InnerText = "True";
				}
				else
					ugc["SortStatus"].InnerText = "False";

				if(i<columnRatios.Count)
					ugc["ColumnWidthRatio"].InnerText = columnRatios[i].ToString();
				element.AppendChild(ugc);
			}
		}

		public void Search (string item, string searchColumn, bool matchCase)
		{
			// The search starts at the row after the active one, or at the first row. If that
			// fails, it wraps around to the first row, so a match above the active row is still
			// found.
			UltraGridRow row = this.ActiveRow;
			if (row == null)
				row = this.GetRow (ChildRow.First);
			else
				row = row.GetSibling (SiblingRow.Next);
			Regex pattern;
			// The item is used as a regular expression unescaped, so characters such as '.' or '('
			// keep their regex meaning. An invalid pattern makes the Regex constructor throw.
			if (matchCase)
				pattern = new Regex(item);
			else 
				pattern = new Regex (item, RegexOptions.IgnoreCase);

			if (SearchRows(row, pattern, searchColumn))
				return;

			// Check the first rows if not found. Do this since we need grid shows the found 
			// row at the top when User scrolled the grid manually.
			if (SearchRows(GetRow(ChildRow.First), pattern, searchColumn))
				return;

			// if we didn't find anything
			System.Windows.Forms.MessageBox.Show("Search for '" + item + "' Returned no Results.", "VeltaLia", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		// Activates the first matching cell from the given row on, returns false if there are no matches
		private bool SearchRows(UltraGridRow row, Regex pattern, string searchColumn)
		{
			while (row != null)
			{
				// "All Columns" is a sentinel that tests every band-0 column in collection order;
				// any other value is treated as a single column key. Null cell values never match.
				if (searchColumn == "All Columns")
				{
					foreach(UltraGridColumn col in this.DisplayLayout.Bands[0].Columns)
					{
						if (row.Cells[col.Key].Value != null && pattern.Match(row.Cells[col.Key].Value.ToString()).Success)
						{
							ActivateFoundCell(row, col.Key);
							return true;
						}
					}
				}
				else if (row.Cells[searchColumn].Value != null && pattern.Match(row.Cells[searchColumn].Value.ToString()).Success)
				{
					ActivateFoundCell(row, searchColumn);
					return true;
				}
				row = row.GetSibling(SiblingRow.Next);
			}
			return false;
		}

		private void ActivateFoundCell(UltraGridRow row, string columnKey)
		{
			// Clearing the selections first leaves only the found cell active and highlighted.
			this.Selected.Rows.Clear();
			this.Selected.Cells.Clear();
			this.ActiveRow = row;
			this.ActiveCell = row.Cells[columnKey];
		}

		internal bool TrapEventExceptions
		{
			get { return trapEventExceptions; }
			set { trapEventExceptions = value; }
		}

		public WorkspaceOptions WorkspaceOptions
		{
			get { return workspaceOptions; }
			set
			{
				// Sets the options' Component back to this grid, so the options object refers to
				// the grid it belongs to.
				workspaceOptions = value;
				if(workspaceOptions != null)
					workspaceOptions.Component = this;
			}
		}
		
		#region Menu
		internal void ResetContextMenu()
		{
			// Replaces any existing ContextMenuStrip with a new one, then applies the current
			// hotkeys to it.
			this.ContextMenuStrip				= new ContextMenuStrip();
			
			ToolStripMenuItem gridMenuItem	= new ToolStripMenuItem("Grid");		
			gridMenuItem.DropDown.Items.Add(new ToolStripMenuItem("Print...", null, new EventHandler(OnPrint)));
			gridMenuItem.DropDown.Items.Add(new ToolStripMenuItem("Export to Excel...", null, new EventHandler(OnExcelExport)));
			gridMenuItem.DropDown.Items.Add(new ToolStripMenuItem("Email Image...", null, new EventHandler(OnMailTo)));
			gridMenuItem.DropDown.Items.Add(new ToolStripMenuItem("Save As...", null, new EventHandler(OnSaveAs)));
			gridMenuItem.DropDown.Items.Add(new ToolStripMenuItem("Find...", null, new EventHandler(OnFind)));
			gridMenuItem.DropDown.Items.Add(new ToolStripSeparator());
			gridMenuItem.DropDown.Items.Add(new ToolStripMenuItem("Properties", null, new EventHandler(OnColumnChooserClick)));
			this.ContextMenuStrip.Items.Add(gridMenuItem);
			

			OnHotKeysUpdated(this, new EventArgs());
		}

		#endregion
		
		#region Darken
		private partial class ScrollBarCreation : IUIElementCreationFilter
		{
			/// <summary>
			/// Reference to the grid that owns this creation filter.
			/// </summary>
			private NTGrid2 grid;
			
			public ScrollBarCreation(NTGrid2 grid)
			{
				this.grid = grid;
			}

			public bool BeforeCreateChildElements(UIElement parent)
			{
				// Returning false lets the grid create its default child elements.
				return false;
			}
		}
		
		/// <summary>
		/// The transparency draw filter for an ultra grid element.
		/// </summary>
		public class TransparencyDrawFilter : IUIElementDrawFilter
		{
			/// <summary>
			/// GetPhasesToFilter
			/// </summary>
			public DrawPhase GetPhasesToFilter(ref UIElementDrawParams drawParams)
			{	
				// Text inside a cell is filtered at the foreground-alpha phase, and embeddable
				// editor elements at the back-color phase.
				if(drawParams.Element is TextUIElementBase && drawParams.Element.GetContext(typeof(UltraGridCell)) != null)
					return DrawPhase.BeforeDrawForegroundAlpha;
				
				if (drawParams.Element is EmbeddableUIElementBase && drawParams.Element.GetContext(typeof(UltraGridCell)) != null)
					return DrawPhase.BeforeDrawBackColor;
					
                return DrawPhase.None;
			}

			/// <summary>
			/// DrawElement
			/// </summary>
			public bool DrawElement (DrawPhase drawPhase, ref UIElementDrawParams drawParams)
			{
				// For the active cell, active row or active column header, the configured color is
				// redrawn at alpha 150 out of 255. Returning false lets normal drawing continue
				// with the changed appearance.
				UltraGridCell cell	= drawParams.Element.GetContext(typeof(UltraGridCell)) as UltraGridCell;
				if(cell == null)
					return false;
				
				switch(drawPhase)
				{
					case DrawPhase.BeforeDrawBackColor:
						if((cell.Activated || cell.Row.Activated || cell.Column.Header.Activated))
						{
							// Back color precedence is cell, then row cell appearance, then column
							// cell appearance, then row appearance unless it is white.
							if(cell.HasAppearance && !cell.Appearance.BackColor.IsEmpty)
								drawParams.AppearanceData.BackColor = Color.FromArgb(150, cell.Appearance.BackColor);
							else if(cell.Row.HasCellAppearance && !cell.Row.CellAppearance.BackColor.IsEmpty)
								drawParams.AppearanceData.BackColor = Color.FromArgb(150, cell.Row.CellAppearance.BackColor);
							else if(cell.Column.HasCellAppearance && !cell.Column.CellAppearance.BackColor.IsEmpty)
								drawParams.AppearanceData.BackColor = Color.FromArgb(150, cell.Column.CellAppearance.BackColor);
							else if(cell.Row.HasAppearance && !cell.Row.Appearance.BackColor.IsEmpty && cell.Row.Appearance.BackColor != Color.White)
								drawParams.AppearanceData.BackColor = Color.FromArgb(150, cell.Row.Appearance.BackColor);
						}
						break;
					case DrawPhase.BeforeDrawForegroundAlpha:
						if((cell.Activated || cell.Row.Activated || cell.Column.Header.Activated))
						{
							// Fore color precedence is the column's value-based appearance for
							// this value unless it resolves to black, then cell, then column cell
							// appearance, then row cell appearance.
							AppearanceData appData							= new AppearanceData();
							AppearancePropFlags appFlag						= AppearancePropFlags.ForeColor;
							if(cell.Column.ValueBasedAppearance != null)
								cell.Column.ValueBasedAppearance.ResolveAppearance(ref appData, ref appFlag, cell.Value, null);
							
							if(!appData.ForeColor.IsEmpty && appData.ForeColor != Color.Black)
								drawParams.AppearanceData.ForeColor = Color.FromArgb(150, appData.ForeColor);
							else if(cell.HasAppearance && !cell.Appearance.ForeColor.IsEmpty)
								drawParams.AppearanceData.ForeColor = Color.FromArgb(150, cell.Appearance.ForeColor);
							else if(cell.Column.HasCellAppearance && !cell.Column.CellAppearance.ForeColor.IsEmpty)
								drawParams.AppearanceData.ForeColor = Color.FromArgb(150, cell.Column.CellAppearance.ForeColor);
							else if(cell.Row.HasCellAppearance && !cell.Row.CellAppearance.ForeColor.IsEmpty)
								drawParams.AppearanceData.ForeColor = Color.FromArgb(150, cell.Row.CellAppearance.ForeColor);
						}
						break;
				}
				return false;
			}
		}
		#endregion
	}
}
