using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;
using Infragistics.Win;
using Infragistics.Win.UltraWinDataSource;
using Infragistics.Win.UltraWinGrid;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui;
using VeltaLia.Gui.Grid;

namespace VeltaLia.Server
{
	/// <summary>
	/// Records data for instruments
	/// </summary>
	public class Recorder : System.Windows.Forms.Form, IWorkspacePersistance
	{
        private InstrumentSelector  instrumentSelector;
        private Button              btnAdd;
        private Panel               panel1;
        private NTGrid2             grid;
        private System.ComponentModel.IContainer components;
		/// <summary>
		/// Submenu whose type items are rebuilt each time the context menu opens; filterAllMenu is
		/// the one item kept across rebuilds.
		/// </summary>
		private ToolStripMenuItem   filterMenu          = new ToolStripMenuItem("Filter By Instrument Type");
		private ToolStripMenuItem   filterAllMenu       = new ToolStripMenuItem("All");
        private Hashtable           instrument2MarketData   = new Hashtable();
        /// <summary>
        /// Same key as instrument2MarketData, holding the Level II MarketDepth stream, present only
        /// when a depth-capable connection was found.
        /// </summary>
        private Hashtable           instrument2MarketDepth  = new Hashtable();
        /// <summary>
        /// Key is instrument.ToString(); value is the displayed UltraGridRow. Its keys are the full
        /// set of recorded instruments, which Save() writes out and OnConnectionStatus
        /// resubscribes.
        /// </summary>
        private Hashtable           instrument2RowInfo      = new Hashtable();
        /// <summary>
        /// Total of recorded ticks at the last label update, used by OnTick to compute the
        /// per-second rate.
        /// </summary>
        private long                lastRecordedTicks   = 0;
        private ToolStripMenuItem   menuAddInstrumentList   = new ToolStripMenuItem("Add Instrument List");
		/// <summary>
		/// InstrumentType.Unknown means no filter, matching the "All" menu item.
		/// </summary>
		private InstrumentType      filterInstrumentType    = InstrumentType.Unknown;
        private Label txtLastSaved;
        private Label txtTicksPerSecond;
        private Label txtTotalTicks;
        /// <summary>
        /// Started in OnLoad with a 10000 ms interval and stopped in OnClosing.
        /// </summary>
        private Timer               timer = new Timer();
        private WorkspaceOptions    workspaceOptions;

        /// <summary>
        /// Builds the grid columns and context menu, listens for connection status changes and
        /// publishes the form through Gui.Globals.Recorder, which OnClosing sets back to null.
        /// </summary>
        public Recorder()
        {
            InitializeComponent();
			
			Icon = Gui.Globals.Icon;
            
			// These column names are the strings Add and OnTick use to set cell values, so a
			// rename has to be made in all three places.
			grid.DataTable.Band.Columns.Add("Instrument", typeof(string));
            grid.DataTable.Band.Columns.Add("Ticks", typeof(int));
            grid.DataTable.Band.Columns.Add("Time", typeof(DateTime));
            grid.WorkspaceOptions = new WorkspaceOptions("Grid-20F31045-5BAC-49b6-8487-494BE7A14202");

            // setup context menu
            grid.ContextMenuStrip.Items.Insert(0, menuAddInstrumentList);
            // Items are inserted at fixed indexes 0 to 7, so they appear ahead of any items the
            // grid's own context menu already holds.
            grid.ContextMenuStrip.Items.Insert(1, new ToolStripMenuItem("Remove", null, new EventHandler(OnRemove)));
            grid.ContextMenuStrip.Items.Insert(2, new ToolStripMenuItem("Export...", null, new EventHandler(OnExport)));
            grid.ContextMenuStrip.Items.Insert(3, new ToolStripMenuItem("Roll Instruments...", null, new EventHandler(OnRollInstruments)));
            grid.ContextMenuStrip.Items.Insert(4, new ToolStripSeparator());
            grid.ContextMenuStrip.Items.Insert(5, new ToolStripMenuItem("Save Instruments", null, new EventHandler(OnSave)));
            grid.ContextMenuStrip.Items.Insert(6, filterMenu);
            grid.ContextMenuStrip.Items.Insert(7, new ToolStripSeparator());
			
			// Initial contents only; OnContextMenuPopup clears and refills this dropdown before
			// each display.
			filterMenu.DropDown.Items.Add(filterAllMenu);
			
            grid.ContextMenuStrip.Opening += new CancelEventHandler(OnContextMenuPopup);			

            // Drives resubscription after a reconnect and dropping of streams from a disconnected
            // connection.
            Cbi.Globals.Connections.ConnectionStatus += new ConnectionStatusEventHandler(OnConnectionStatus);

            workspaceOptions = new WorkspaceOptions("OutputForm-D8E4ACA9-EBCA-4735-8E81-0E1773F78616", this);

            Gui.Globals.Recorder = this;
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
            // The timer is disposed whatever the value of disposing, before the designer
            // components.
            timer.Dispose();
			
            if( disposing && components != null )
				components.Dispose();
							
			base.Dispose( disposing );
		}	

		#region Windows Forms Designer generated code
		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.instrumentSelector = new VeltaLia.Gui.InstrumentSelector();
			this.btnAdd = new System.Windows.Forms.Button();
			this.panel1 = new System.Windows.Forms.Panel();
			this.txtLastSaved = new System.Windows.Forms.Label();
			this.txtTicksPerSecond = new System.Windows.Forms.Label();
			this.txtTotalTicks = new System.Windows.Forms.Label();
			this.grid = new VeltaLia.Gui.Grid.NTGrid2(this.components);
			this.panel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
			this.SuspendLayout();
			// 
			// instrumentSelector
			// 
			this.instrumentSelector.InstantInstrumentValidation = true;
			this.instrumentSelector.Instrument = null;
			this.instrumentSelector.Location = new System.Drawing.Point(0, 0);
			this.instrumentSelector.Name = "instrumentSelector";
			this.instrumentSelector.SelectInstrumentByList = true;
			this.instrumentSelector.Size = new System.Drawing.Size(230, 96);
			this.instrumentSelector.TabIndex = 0;
			this.instrumentSelector.TriggerOnLeave = true;
			// 
			// btnAdd
			// 
			this.btnAdd.Location = new System.Drawing.Point(288, 8);
			this.btnAdd.Name = "btnAdd";
			this.btnAdd.Size = new System.Drawing.Size(76, 23);
			this.btnAdd.TabIndex = 2;
			this.btnAdd.Text = "Add";
			this.btnAdd.Click += new System.EventHandler(this.OnAddClick);
			// 
			// panel1
			// 
			this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.panel1.Controls.Add(this.grid);
			this.panel1.Location = new System.Drawing.Point(0, 99);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(395, 352);
			this.panel1.TabIndex = 3;
			// 
			// txtLastSaved
			// 
			this.txtLastSaved.Location = new System.Drawing.Point(236, 34);
			this.txtLastSaved.Name = "txtLastSaved";
			this.txtLastSaved.Size = new System.Drawing.Size(145, 24);
			this.txtLastSaved.TabIndex = 5;
			this.txtLastSaved.Text = "not yet saved";
			this.txtLastSaved.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// txtTicksPerSecond
			// 
			this.txtTicksPerSecond.Location = new System.Drawing.Point(236, 54);
			this.txtTicksPerSecond.Name = "txtTicksPerSecond";
			this.txtTicksPerSecond.Size = new System.Drawing.Size(145, 24);
			this.txtTicksPerSecond.TabIndex = 6;
			this.txtTicksPerSecond.Text = "0 ticks/sec";
			this.txtTicksPerSecond.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// txtTotalTicks
			// 
			this.txtTotalTicks.Location = new System.Drawing.Point(236, 74);
			this.txtTotalTicks.Name = "txtTotalTicks";
			this.txtTotalTicks.Size = new System.Drawing.Size(145, 24);
			this.txtTotalTicks.TabIndex = 7;
			this.txtTotalTicks.Text = "0K ticks";
			this.txtTotalTicks.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// grid
			// 
			this.grid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.grid.FilterColumn = "";
			this.grid.Location = new System.Drawing.Point(0, 0);
			this.grid.LockGridColumns = false;
			this.grid.Name = "grid";
			this.grid.RowFilter = "";
			this.grid.Size = new System.Drawing.Size(391, 348);
			this.grid.TabIndex = 0;
			this.grid.Text = "ntGrid21";
			this.grid.WorkspaceOptions = null;
			this.grid.AfterInitializeLayout += new VeltaLia.Gui.Grid.NTGrid2.AfterInitializeLayoutEventHandler(this.OnAfterInitializeLayout);
			// 
			// Recorder
			// 
			this.AcceptButton = this.btnAdd;
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
			this.ClientSize = new System.Drawing.Size(393, 458);
			this.Controls.Add(this.txtTotalTicks);
			this.Controls.Add(this.txtTicksPerSecond);
			this.Controls.Add(this.txtLastSaved);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.btnAdd);
			this.Controls.Add(this.instrumentSelector);
			this.MinimumSize = new System.Drawing.Size(401, 494);
			this.Name = "Recorder";
			this.Text = "Recorder";
			this.Load += new System.EventHandler(this.OnLoad);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.OnClosing);
			this.panel1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
		
        /// <summary>
        /// Adds a grid row, maps the instrument's string key to the displayed row, fills the cells
        /// and then starts recording. Hashtable.Add throws on a key already present, so the UI
        /// paths check Contains before calling.
        /// </summary>
        private void Add(Instrument instrument)
        {
			UltraDataRow row = grid.DataTable.Rows.Add(true);
            // The row is fetched from grid.Rows by list index so the stored object is the
            // UltraGridRow that the filter hides and the removal paths Delete.
            instrument2RowInfo.Add(instrument.ToString(), grid.Rows.GetRowWithListIndex(row.Index));
            row.SetCellValue("Instrument", instrument.ToString());
            row.SetCellValue("Ticks", 0);
            row.SetCellValue("Time", DateTime.Now);

            Subscribe(instrument);
        }

        /// <summary>
        /// Setting the property applies the filter at once; assigning it to itself, as callers do
        /// after adding rows, reapplies it to the new rows.
        /// </summary>
        public InstrumentType FilterInstrumentType
        {
            get 
			{ 
                // The getter returns the filter last set. It is Unknown when "All" is selected.
				return filterInstrumentType;
			}
            set
            {
				filterInstrumentType = value;
				
				// Unknown clears the filter by showing every grid row.
				if (value == InstrumentType.Unknown)
				{
					for (int i = 0; i < grid.Rows.Count; i++)
						grid.Rows[i].Hidden = false;					
					return;
				}

				foreach (DictionaryEntry pair in instrument2RowInfo)
				{
					Instrument instrument = Instrument.GetObject((string) pair.Key);
					// Rows whose key no longer resolves to an Instrument are always left visible,
					// whatever the filter.
					if (instrument == null)
					{
                        ((UltraGridRow) pair.Value).Hidden = false;
						continue;
					}
					
                    // Rows are hidden by the master instrument's type, so a filter on Future hides
                    // every row whose master instrument type differs from Future.
                    if (instrument.MasterInstrument.InstrumentType != value)
                        ((UltraGridRow) pair.Value).Hidden = true;
                    else
                        ((UltraGridRow) pair.Value).Hidden = false;
				}	
            }
        }
        
        private void OnAddClick(object sender, EventArgs e)
        {
            // Rejects an empty selection and returns focus to the selector instead of adding.
            if (instrumentSelector.Instrument == null)
            {
                MessageBox.Show("You need to select an instrument", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                instrumentSelector.Focus();
                return;
            }

            // Duplicates are detected by the same string key used for all three hashtables.
            if (instrument2RowInfo.Contains(instrumentSelector.Instrument.ToString()))
            {
                MessageBox.Show("Instrument '" + instrumentSelector.Instrument + "' already added", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                instrumentSelector.Focus();
                return;
            }

            Add(instrumentSelector.Instrument);
			// Reapplies the current filter so the new row is hidden at once if its type does not
			// match.
			FilterInstrumentType = FilterInstrumentType;
        }

        /// <summary>
        /// Sets up the grid layout after it is built. Time shows with the long time pattern "T";
        /// row selection with Extended selection lets Remove and Export act on several rows, and
        /// AvoidDeselectOnRightClick keeps that selection when the right click opens the menu.
        /// </summary>
        private void OnAfterInitializeLayout(object sender, EventArgs e)
        {
			grid.FilterColumn = "Instrument";
            grid.DisplayLayout.Bands[0].Columns["Time"].Format = "T";
            grid.DisplayLayout.Override.CellAppearance.TextHAlign = HAlign.Center;
            grid.DisplayLayout.Override.CellClickAction = CellClickAction.RowSelect;
            grid.DisplayLayout.Override.SelectTypeRow = SelectType.Extended;
            grid.AvoidDeselectOnRightClick = true;
        }

        /// <summary>
        /// Saves the window layout, stops the timer, then turns off chart and replay recording and
        /// unhooks handlers for each recorded instrument. A failure for one instrument is logged
        /// and the loop continues with the others. The instrument list in the config file is not
        /// written here; only Save() does that.
        /// </summary>
        private void OnClosing(object sender, CancelEventArgs e)
        {
            // The arguments are not read; Save writes the layout into workspaceOptions.Document.
            Save(WorkspaceOptions.Document, WorkspaceOptions.Root); // save window layout
      
            timer.Stop();
            
            ArrayList removeList = new ArrayList();
            // Entries are copied to a separate list and the loop below walks that copy.
            foreach (DictionaryEntry pair in instrument2RowInfo)
                removeList.Add(pair);
            foreach (DictionaryEntry pair in removeList)
            {
                if (instrument2MarketData.Contains(pair.Key))
                {
                    try
                    {
                        ((MarketData) instrument2MarketData[pair.Key]).RecordingChartData  = false;
                        ((MarketData) instrument2MarketData[pair.Key]).RecordingReplayData = false;
                        ((MarketData) instrument2MarketData[pair.Key]).MarketDataItem -= new MarketDataItemEventHandler(OnMarketData);
                    }
                    catch (Exception exception)
                    {
						LogEventArgs.ProcessEventArgs(new LogEventArgs("Failed to stop L1 recorder for '" + pair.Key + "': " + exception.Message, LogLevel.Error));   
                    }
                }
                
                if (instrument2MarketDepth.Contains(pair.Key))
                {
                    try
                    {
                        ((MarketDepth) instrument2MarketDepth[pair.Key]).RecordingReplayData = false;
                        ((MarketDepth) instrument2MarketDepth[pair.Key]).MarketDepthItem -= new MarketDepthItemEventHandler(OnMarketDepth);
                    }
                    catch (Exception exception)
                    {                        
                        LogEventArgs.ProcessEventArgs(new LogEventArgs("Failed to stop L2 recorder for '" + pair.Key + "': " + exception.Message, LogLevel.Error));   
                    }
                }
            }
            // The maps are cleared only after every stream has been unhooked.
            instrument2MarketData.Clear();
            instrument2MarketDepth.Clear();
            instrument2RowInfo.Clear();
            
			Gui.Globals.Recorder = null;
        }

        /// <summary>
        /// Handles connection status changes. A move from Connecting to Connected resubscribes
        /// every recorded instrument; Subscribe skips instruments already in the maps, so only
        /// missing streams are added. On Disconnected, the streams belonging to that connection are
        /// dropped from both maps, while their grid rows stay.
        /// </summary>
        private void OnConnectionStatus(object sender, ConnectionStatusEventArgs e)
        {
            // Only this exact transition resubscribes: for example ConnectionLost to Connected
            // does not enter this branch.
            if (e.Status == ConnectionStatus.Connected && e.OldStatus == ConnectionStatus.Connecting)
            {
                lock (instrument2RowInfo) 
                {
                    lock (instrument2MarketData)
                    {
                        foreach (string instrument in instrument2RowInfo.Keys)
                            Subscribe(Instrument.GetObject(instrument));
                    }
                }
                return;
            }
            
            if (e.Status == ConnectionStatus.Disconnected)
            {
                ArrayList removeList = new ArrayList();
                
                lock (instrument2MarketData)
                {
                    foreach (MarketData marketData in instrument2MarketData.Values)
                    {
                        if (marketData.Connection == e.Connection)
                            removeList.Add(marketData.Instrument);
                    }
                }    
                
                // Removal happens after enumeration, because changing a Hashtable while
                // enumerating its Values throws InvalidOperationException.
                foreach (Instrument instrument in removeList)
                    instrument2MarketData.Remove(instrument.ToString());
                
                removeList = new ArrayList();
                
                lock (instrument2MarketDepth)
                {
                    foreach (MarketDepth marketDepth in instrument2MarketDepth.Values)
                    {
                        if (marketDepth.Connection == e.Connection)
                            removeList.Add(marketDepth.Instrument);
                    }
                }
                    
                foreach (Instrument instrument in removeList)
                    instrument2MarketDepth.Remove(instrument.ToString());
            }
        }

        /// <summary>
        /// Rebuilds the filter and instrument-list submenus each time the context menu opens, so
        /// they reflect the current filter and the current instrument lists.
        /// </summary>
        private void OnContextMenuPopup(object sender, CancelEventArgs e)
        {
            // Click handlers are detached from the old items first; without this, filterAllMenu,
            // which survives the rebuild, would collect one more handler on each opening.
            foreach (ToolStripMenuItem item in filterMenu.DropDown.Items)
            	item.Click -= new EventHandler(OnFilterMenuClick); 
			
			filterMenu.DropDown.Items.Clear();
			filterMenu.DropDown.Items.Add(filterAllMenu);
			
			// One item per InstrumentType except Unknown, which "All" stands for; the item text is
			// the enum name that OnFilterMenuClick parses back.
			foreach (InstrumentType value in Enum.GetValues(typeof(InstrumentType)))
			{
				if (value == InstrumentType.Unknown)
					continue;
				ToolStripMenuItem item = new ToolStripMenuItem(value.ToString());
				item.Click += new EventHandler(OnFilterMenuClick);
				item.Checked = (filterInstrumentType == value);
				filterMenu.DropDown.Items.Add(item);
			}  
			
			// filterAllMenu is checked when no type filter is set.
			filterAllMenu.Checked = FilterInstrumentType == InstrumentType.Unknown;
			// Paired with the removal above, so filterAllMenu keeps exactly one Click handler.
			filterAllMenu.Click += new EventHandler(OnFilterMenuClick);

            // fill menu strip with instrument lists
            ArrayList instrumentLists = new ArrayList();
            // The lists are sorted with InstrumentList.Comparer, and each item's text is the list
            // name that OnInstrumentListSelected looks up again.
            foreach (InstrumentList instrumentList in InstrumentList.GetObjects())
                instrumentLists.Add(instrumentList);

            instrumentLists.Sort(new InstrumentList.Comparer());
            menuAddInstrumentList.DropDown.Items.Clear();
            foreach (InstrumentList instrumentList in instrumentLists)
                menuAddInstrumentList.DropDown.Items.Add(new ToolStripMenuItem(instrumentList.Name, null, new System.EventHandler(OnInstrumentListSelected)));
        }

        /// <summary>
        /// Collects the selected rows' keys, sorts them with the default string comparison,
        /// resolves each to an Instrument and opens the export dialog with them in that order. Keys
        /// that no longer resolve are dropped; if none are left the user gets an error and no
        /// dialog.
        /// </summary>
        private void OnExport(object sender, EventArgs e)
        {
            ArrayList keys  = new ArrayList(); // unsorted instrument names
            ArrayList items = new ArrayList(); // sorted instruments

            foreach (DictionaryEntry pair in instrument2RowInfo)
                if (pair.Key is string && pair.Value is UltraGridRow && ((UltraGridRow)pair.Value).Selected)
                    keys.Add((string)pair.Key);

            keys.Sort();

            foreach (string instrumentName in keys)
            {
                Instrument instrument = Instrument.GetObject(instrumentName);
                if (instrument != null)
                    items.Add(instrument);
            }

            if (items.Count == 0)
            {
                MessageBox.Show("You must select an instrument to export.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            
            new ExportForm(items).ShowDialog();
        }
        
        private void OnFilterMenuClick(object sender, System.EventArgs e)
        {
			// "All" maps to Unknown; any other text must be an InstrumentType name, as built in
			// OnContextMenuPopup, or Enum.Parse throws.
			FilterInstrumentType = ((ToolStripMenuItem) sender).Text == "All" ? InstrumentType.Unknown : (InstrumentType) Enum.Parse(typeof(InstrumentType), ((ToolStripMenuItem) sender).Text);   
        }

        /// <summary>
        /// Adds every instrument of the chosen list that is not yet recorded, then reapplies the
        /// filter to the new rows.
        /// </summary>
        private void OnInstrumentListSelected(object sender, System.EventArgs e)
		{	
			ToolStripMenuItem item = (ToolStripMenuItem) sender;
            foreach (Instrument instrument in InstrumentList.GetObject(item.Text).Instruments)
            {
                if (!instrument2RowInfo.Contains(instrument.ToString()))
                    Add(instrument);
            }
			FilterInstrumentType = FilterInstrumentType;
		}

        /// <summary>
        /// Restores the recorded instruments from the config file, then the window bounds and state
        /// from the workspace document, re-sorts the grid and starts the refresh timer.
        /// </summary>
        private void OnLoad(object sender, EventArgs e)
        {
            // restore instruments
            try
            {
                XmlDocument document = Cbi.Globals.ConfigFile;
                // If any of the nested elements is missing the indexer yields null and the foreach
                // throws, which the empty outer catch absorbs, so the form starts with no
                // instruments.
                foreach (XmlNode node in document[Cbi.Globals.ProductName]["Recorder"]["Instruments"])
                {
                    Instrument instrument = null;
                    try
                    {
                        instrument = Instrument.GetObject(node.InnerText);
                        // Names that do not resolve are skipped silently rather than logged.
                        if (instrument == null) // instrument is not loaded
                            continue;

                        Add(instrument);
                    }
                    catch (Exception exception)
                    {
                        LogEventArgs.ProcessEventArgs(new LogEventArgs("Unable to start recorder for instrument'" + instrument.ToString() + "': " + exception.Message, LogLevel.Error));   
                    }
                }
            }
            catch {} 
			
			// Applies the stored filter, Unknown at first, to the rows just added.
			FilterInstrumentType = FilterInstrumentType;

            // restore window layout from workspace options
			try
			{	
				// Reads the "x;y" form written by Save(XmlDocument, XmlElement) with invariant
				// culture, so "120;80" gives Point(120, 80). Any missing node or bad part lands in
				// the empty catch and leaves the designer's defaults.
				string[] locationParts = workspaceOptions.Document[Cbi.Globals.ProductName]["Recorder"]["Location"].InnerText.Split(';');
				Location = new Point(Convert.ToInt32(locationParts[0], System.Globalization.CultureInfo.InvariantCulture), 
									Convert.ToInt32(locationParts[1], System.Globalization.CultureInfo.InvariantCulture));
				
				string[] sizeParts = workspaceOptions.Document[Cbi.Globals.ProductName]["Recorder"]["Size"].InnerText.Split(';');
				Size = new Size(Convert.ToInt32(sizeParts[0], System.Globalization.CultureInfo.InvariantCulture), 
								Convert.ToInt32(sizeParts[1], System.Globalization.CultureInfo.InvariantCulture));

				// WindowState is stored as the enum name, such as "Maximized", and parsed back
				// here.
				WindowState = (FormWindowState)Enum.Parse(typeof(FormWindowState), workspaceOptions.Document[Cbi.Globals.ProductName]["Recorder"]["WindowState"].InnerText);
			}
			catch {}

            // Re-sorts the rows that were added while loading.
            grid.DisplayLayout.Bands[0].SortedColumns.RefreshSort(false);
            
            timer.Tick += new EventHandler(OnTick);
            // The interval is 10000 ms; OnTick divides by Interval/1000, which is 10 seconds.
            timer.Interval = 10000;
            timer.Start();
        }
		
		private void OnMarketData(object sender, MarketDataEventArgs e) { }
		
		private void OnMarketDepth(object sender, MarketDepthEventArgs e) { }

        /// <summary>
        /// Removes every selected row and stops its recording. Selected entries are gathered first
        /// because the loop below removes keys from instrument2RowInfo, which cannot be done while
        /// enumerating it.
        /// </summary>
        private void OnRemove(object sender, EventArgs e)
        {
            // gather a list of items to remove
            ArrayList items = new ArrayList();
            foreach (DictionaryEntry pair in instrument2RowInfo)
                if (((UltraGridRow)pair.Value).Selected)
                    items.Add((DictionaryEntry)pair);

            if (items.Count == 0)
            {
                MessageBox.Show("You must select an instrument to remove.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // For each entry the grid row is deleted without a confirmation prompt, the key is
            // dropped, and recording is turned off on whichever streams exist.
            foreach (DictionaryEntry pair in items)
            {
                ((UltraGridRow)pair.Value).Delete(false);
                instrument2RowInfo.Remove(pair.Key);

                if (instrument2MarketData.Contains(pair.Key))
                {
                    try
                    {
                        ((MarketData) instrument2MarketData[pair.Key]).RecordingChartData  = false;
                        ((MarketData) instrument2MarketData[pair.Key]).RecordingReplayData = false;
                        ((MarketData) instrument2MarketData[pair.Key]).MarketDataItem -= new MarketDataItemEventHandler(OnMarketData);
                        // The map entry is removed inside the try, so if stopping throws, the
                        // entry stays and the error is logged.
                        instrument2MarketData.Remove(pair.Key);
                    }
                    catch (Exception exception)
                    {
						LogEventArgs.ProcessEventArgs(new LogEventArgs("Failed to stop L1 recorder for '" + pair.Key + "': " + exception.Message, LogLevel.Error));   
                    }
                }
                
                if (instrument2MarketDepth.Contains(pair.Key))
                {
                    try
                    {
                        ((MarketDepth) instrument2MarketDepth[pair.Key]).RecordingReplayData = false;
                        ((MarketDepth) instrument2MarketDepth[pair.Key]).MarketDepthItem -= new MarketDepthItemEventHandler(OnMarketDepth);
                        instrument2MarketDepth.Remove(pair.Key);
                    }
                    catch (Exception exception)
                    {                        
                        LogEventArgs.ProcessEventArgs(new LogEventArgs("Failed to stop L2 recorder for '" + pair.Key + "': " + exception.Message, LogLevel.Error));   
                    }
                }
            }
        }
		
		/// <summary>
		/// Keeps futures within a chosen window of expiry months. Futures whose expiry lies outside
		/// the window are removed and their recording stopped; for each futures master instrument,
		/// the contracts of each month from the first expiry onward are looked up, created in the
		/// database when allowed, and added.
		/// </summary>
		private void OnRollInstruments(object sender, EventArgs e)
		{
			RollInstruments ri = new RollInstruments();
			if (ri.ShowDialog() != DialogResult.OK)
				return;

            // create a list of master instruments in our grid
            Hashtable       masterInstruments = new Hashtable(); // key is MasterInstrument.Id
            // Rows to delete are collected first, because the deletion loop removes keys from
            // instrument2RowInfo.
            ArrayList       removeList = new ArrayList();
            foreach (DictionaryEntry pair in instrument2RowInfo)
            {
                Instrument instrument = Instrument.GetObject((string)pair.Key);
                // Keys that no longer resolve are neither removed nor used as templates.
                if (instrument == null)
                    continue;

                // gather a list of items to delete
                if (instrument.MasterInstrument.InstrumentType == InstrumentType.Future 
                    && (instrument.Expiry.Year * 12 + instrument.Expiry.Month < ri.dtpFirstExpiry.Value.Year * 12 + ri.dtpFirstExpiry.Value.Month || instrument.Expiry.Year * 12 + instrument.Expiry.Month >= ri.dtpFirstExpiry.Value.AddMonths((int)ri.nudMonthsRecorded.Value).Year * 12 + ri.dtpFirstExpiry.Value.AddMonths((int)ri.nudMonthsRecorded.Value).Month ))
                    removeList.Add((DictionaryEntry)pair);
                
                // gather a list of master instruments
                if (instrument.MasterInstrument.InstrumentType == InstrumentType.Future
                    && !masterInstruments.Contains(instrument.MasterInstrument.Id))
                {
                    // The first future seen for each master Id becomes the template whose
                    // exchange, strike price and right the new contracts copy.
                    masterInstruments.Add(instrument.MasterInstrument.Id, instrument);
                }
            }
            
            // The removal steps below are the same as in OnRemove.
            foreach (DictionaryEntry pair in removeList)
            {
                ((UltraGridRow)pair.Value).Delete(false);
                instrument2RowInfo.Remove(pair.Key);

                if (instrument2MarketData.Contains(pair.Key))
                {
                    try
                    {
                        ((MarketData) instrument2MarketData[pair.Key]).RecordingChartData  = false;
                        ((MarketData) instrument2MarketData[pair.Key]).RecordingReplayData = false;
                        ((MarketData) instrument2MarketData[pair.Key]).MarketDataItem -= new MarketDataItemEventHandler(OnMarketData);
                        instrument2MarketData.Remove(pair.Key);
                    }
                    catch (Exception exception)
                    {
						LogEventArgs.ProcessEventArgs(new LogEventArgs("Failed to stop L1 recorder for '" + pair.Key + "': " + exception.Message, LogLevel.Error));   
                    }
                }
                
                if (instrument2MarketDepth.Contains(pair.Key))
                {
                    try
                    {
                        ((MarketDepth) instrument2MarketDepth[pair.Key]).RecordingReplayData = false;
                        ((MarketDepth) instrument2MarketDepth[pair.Key]).MarketDepthItem -= new MarketDepthItemEventHandler(OnMarketDepth);
                        instrument2MarketDepth.Remove(pair.Key);
                    }
                    catch (Exception exception)
                    {                        
                        LogEventArgs.ProcessEventArgs(new LogEventArgs("Failed to stop L2 recorder for '" + pair.Key + "': " + exception.Message, LogLevel.Error));   
                    }
                }
            }
            
            // The Db.Globals.Engine lock and the serializable transaction wrap all inserts; the
            // transaction is disposed in the finally block, so an exception before Commit leaves
            // nothing committed.
            lock (Db.Globals.Engine) // create missing instruments
            {
                Wilson.ORMapper.Transaction transaction = Db.Globals.Engine.BeginTransaction(IsolationLevel.Serializable);
                try
                {
                    foreach (Instrument instrument in masterInstruments.Values)
                    {
                        // i runs from 0 to the months value inclusive, so a value of 3 looks up
                        // four consecutive expiry months starting at the first expiry.
                        for (int i = 0; i <= (int) ri.nudMonthsRecorded.Value; i++)
                        {
                            DateTime expiry = ri.dtpFirstExpiry.Value.AddMonths(i);
                            // Contracts are looked up with the expiry normalised to the first day
                            // of the month.
                            Instrument newInstrument = Instrument.GetObject(instrument.MasterInstrument.Name, instrument.MasterInstrument.InstrumentType, instrument.Exchange, new DateTime(expiry.Year, expiry.Month, 1), instrument.StrikePrice, instrument.Right);
                            if (newInstrument == null)
                            {
                                // create new instrument in the db, if an existing rollover contract month is not divisible by 3
                                bool generate = false;
                                // A missing contract is created only if some rollover contract
                                // month of the master is not a multiple of 3, that is, not 3, 6, 9
                                // or 12; if every rollover falls on those months, nothing is
                                // created.
                                foreach (RollOver rollOver in instrument.MasterInstrument.RollOverCollection)
                                {
                                    if (rollOver.ContractMonth.Month % 3 != 0)
                                    {
                                        generate = true;
                                        break;
                                    }
                                }

                                if (generate)
                                {
                                    newInstrument = new Instrument(instrument.MasterInstrument, instrument.Exchange, new DateTime(expiry.Year, expiry.Month, 1), instrument.StrikePrice, instrument.Right);
                                    // The instrument is tracked as inserted and persisted in the
                                    // open transaction, and becomes durable at Commit.
                                    Db.Globals.Engine.StartTracking(newInstrument, Wilson.ORMapper.InitialState.Inserted);
                                    transaction.PersistChanges(newInstrument);
                                }
                            }
                            
                            // Both existing and newly created contracts are added, unless they are
                            // already recorded.
                            if (newInstrument != null && !instrument2RowInfo.Contains(newInstrument.ToString()))
                                Add(newInstrument);
                        }
                    }
                
                    transaction.Commit();
                } finally {transaction.Dispose();}

				// After the transaction, the filter is reapplied to the new rows, the instrument
				// list is written to the config file and the grid is re-sorted.
				FilterInstrumentType = FilterInstrumentType;
                Save();
                
                grid.DisplayLayout.Bands[0].SortedColumns.RefreshSort(false);
            }
		}

        private void OnSave(object sender, EventArgs e)
        {
            Save();
        }
        
        private void OnTick(object sender, EventArgs e)
        {
            DateTime minDate = Cbi.Globals.MinDate;
            long recordedTicks = 0;

            lock (instrument2RowInfo)
            {
                foreach (MarketData marketData in instrument2MarketData.Values)
                {
                    // Each key in instrument2MarketData has a row, because Add creates the row
                    // before Subscribe adds the stream.
                    UltraGridRow    row = (UltraGridRow) instrument2RowInfo[marketData.Instrument.ToString()];
                    recordedTicks += marketData.RecordedTicks;
                    row.Cells["Ticks"].Value = marketData.RecordedTicks;
                    // Time is overwritten only once ticks exist, so until then the row keeps the
                    // time it was added.
                    if (marketData.RecordedTicks > 0)
                        row.Cells["Time"].Value = marketData.TimeLastTickRecorded;
                    
                    // minDate ends up as the latest RecordedBarsSaveTime across streams, shown as
                    // the last save time.
                    if (marketData.RecordedBarsSaveTime > minDate)
                        minDate = marketData.RecordedBarsSaveTime;
                }
            }
                
            if (minDate != Cbi.Globals.MinDate)
            {
                txtLastSaved.Text = "saved: " + minDate.ToString(Cbi.Globals.CurrentCulture.DateTimeFormat.LongTimePattern);
                // With 25000 ticks now and 20000 at the last update, (25000 - 20000) / (10000 /
                // 1000) shows 500 ticks/sec; integer division drops fractions.
                txtTicksPerSecond.Text = ((recordedTicks - lastRecordedTicks)/(timer.Interval/1000)).ToString("###,###,##0") + " ticks/sec";
                // The total is shown in units of 1024 ticks, so 51200 ticks displays as "50K
                // ticks".
                txtTotalTicks.Text = (recordedTicks/1024).ToString("###,###,##0") + "K ticks";
                // Updated only inside this branch, so the next rate covers everything since the
                // last label update.
                lastRecordedTicks = recordedTicks;
            }
        }

        /// <summary>
        /// Has no body; the window layout is read back in OnLoad instead.
        /// </summary>
        public void Restore(XmlDocument document, XmlElement element)
        {
        }
        
        /// <summary>
        /// Rewrites the recorded instrument list into the config document, creating the product,
        /// Recorder and Instruments elements if they are missing, then saves the config file to
        /// Config.xml in the user data directory.
        /// </summary>
        private void Save()
        {
            XmlDocument document = Cbi.Globals.ConfigFile;
            if (document[Cbi.Globals.ProductName] == null)
                document.AppendChild(document.CreateElement(Cbi.Globals.ProductName));
            if (document[Cbi.Globals.ProductName]["Recorder"] == null)
                document[Cbi.Globals.ProductName].AppendChild(document.CreateElement("Recorder"));
            if (document[Cbi.Globals.ProductName]["Recorder"]["Instruments"] == null)
                document[Cbi.Globals.ProductName]["Recorder"].AppendChild(document.CreateElement("Instruments"));
            // RemoveAll drops the old Instrument children so the list is rewritten whole; entries
            // come out in Hashtable order, which is not the grid order.
            document[Cbi.Globals.ProductName]["Recorder"]["Instruments"].RemoveAll();  

            XmlElement recorderNode;
            foreach (string instrument in instrument2RowInfo.Keys)
            {
                recorderNode = document.CreateElement("Instrument");
                recorderNode.InnerText = instrument;
                document[Cbi.Globals.ProductName]["Recorder"]["Instruments"].AppendChild(recorderNode);
            }

            // The save is made under a lock on Cbi.Globals.ConfigFile.
            lock (Cbi.Globals.ConfigFile)
                Cbi.Core.ConfigFile.Save(Cbi.Core.UserDataDir + "Config.xml");
        }

        /// <summary>
        /// Writes window bounds and state into workspaceOptions.Document; the parameters are not
        /// read, and any exception is swallowed.
        /// </summary>
        public void Save(XmlDocument document, XmlElement element)
        {
			try
			{                
                // ensure node hierarchy exists
                if (workspaceOptions.Document[Cbi.Globals.ProductName] == null)
                    workspaceOptions.Document.AppendChild(workspaceOptions.Document.CreateElement(Cbi.Globals.ProductName));
                if (workspaceOptions.Document[Cbi.Globals.ProductName]["Recorder"] == null)
                    workspaceOptions.Document[Cbi.Globals.ProductName].AppendChild(workspaceOptions.Document.CreateElement("Recorder"));
                if (workspaceOptions.Document[Cbi.Globals.ProductName]["Recorder"]["Location"] == null)
                    workspaceOptions.Document[Cbi.Globals.ProductName]["Recorder"].AppendChild(workspaceOptions.Document.CreateElement("Location"));
                if (workspaceOptions.Document[Cbi.Globals.ProductName]["Recorder"]["Size"] == null)
                    workspaceOptions.Document[Cbi.Globals.ProductName]["Recorder"].AppendChild(workspaceOptions.Document.CreateElement("Size"));
                if (workspaceOptions.Document[Cbi.Globals.ProductName]["Recorder"]["WindowState"] == null)
                    workspaceOptions.Document[Cbi.Globals.ProductName]["Recorder"].AppendChild(workspaceOptions.Document.CreateElement("WindowState"));

                // Bounds are stored only while the window is Normal, so a maximized window keeps
                // the last normal bounds and restores to them.
                if (WindowState == FormWindowState.Normal)
                {
	                workspaceOptions.Document[Cbi.Globals.ProductName]["Recorder"]["Location"].InnerText = 
	                        Location.X.ToString(CultureInfo.InvariantCulture) + ";" + 
	                        Location.Y.ToString(CultureInfo.InvariantCulture);

                    workspaceOptions.Document[Cbi.Globals.ProductName]["Recorder"]["Size"].InnerText = 
	                        Size.Width.ToString(CultureInfo.InvariantCulture) + ";" + 
	                        Size.Height.ToString(CultureInfo.InvariantCulture);
                }

                    // WindowState is written in every case, as the enum name OnLoad parses back.
                    workspaceOptions.Document[Cbi.Globals.ProductName]["Recorder"]["WindowState"].InnerText = 
	                        WindowState.ToString();
			}
			catch {}
        }

        private void Subscribe(Instrument instrument)
        {
            // is there an available connection that provides Level I data and instruments like this one?
            lock (Cbi.Globals.Connections) // mutex for instrument2MarketData
            {
                foreach (Connection connection in Cbi.Globals.Connections)
                {
                    if (connection.Status != ConnectionStatus.Connected && connection.Status != ConnectionStatus.ConnectionLost)
                        continue;
                    
                    if (Array.IndexOf(connection.Features, Feature.MarketData) < 0)
                        continue;

                    if (Array.IndexOf(connection.InstrumentTypes, instrument.MasterInstrument.InstrumentType) < 0)
                        continue;

                    // there will only be one data feed for a particular instrument. so if we already got it, no need to subscribe again
                    if (instrument2MarketData.Contains(instrument.ToString()))
                        continue;

                    try
                    {
                        // The map entry is added before the handler and flags, so if a later line
                        // throws, the entry stays and the failure is logged.
                        instrument2MarketData.Add(instrument.ToString(), connection.MarketDataStreams[instrument]);
                        connection.MarketDataStreams[instrument].MarketDataItem += new MarketDataItemEventHandler(OnMarketData);
                        connection.MarketDataStreams[instrument].RecordingChartData = true;
                        connection.MarketDataStreams[instrument].RecordingReplayData = true;
                    }
                    catch (Exception exception)
                    {
                        LogEventArgs.ProcessEventArgs(new LogEventArgs("Failed to start L1 recorder for '" + instrument + "': " + exception.Message, LogLevel.Error));   
                    }

                    // The loop stops at the first qualifying connection even if the try failed, so
                    // no second connection is tried.
                    break;  
                }

                foreach (Connection connection in Cbi.Globals.Connections)
                {
                    if (connection.Status != ConnectionStatus.Connected && connection.Status != ConnectionStatus.ConnectionLost)
                        continue;
                    
                    if (Array.IndexOf(connection.Features, Feature.MarketDepth) < 0)
                        continue;

                    if (Array.IndexOf(connection.InstrumentTypes, instrument.MasterInstrument.InstrumentType) < 0)
                        continue;

                    // there will only be one data feed for a particular instrument. so if we already got it, no need to subscribe again
                    if (instrument2MarketDepth.Contains(instrument.ToString()))
                        continue;

                    try
                    {
                        instrument2MarketDepth.Add(instrument.ToString(), connection.MarketDepthStreams[instrument]);
                        connection.MarketDepthStreams[instrument].MarketDepthItem += new MarketDepthItemEventHandler(OnMarketDepth);
                        // Depth streams turn on only replay recording; there is no chart-data flag
                        // for Level II here.
                        connection.MarketDepthStreams[instrument].RecordingReplayData = true;
                    }
                    catch (Exception exception)
                    {
                        LogEventArgs.ProcessEventArgs(new LogEventArgs("Failed to start L2 recorder for '" + instrument + "': " + exception.Message, LogLevel.Error));   
                    }

                    break;  
                }
            } // end mutex for instrument2MarketData
        }
        
        /// <summary>
        /// Holds the window's workspace options created in the constructor; OnClosing and OnLoad
        /// read its Document.
        /// </summary>
        public WorkspaceOptions WorkspaceOptions
        {
            get { return workspaceOptions; }
            set { workspaceOptions = value; }
        }
    }
}
