/*
 * Shows trading strategies in a two-level grid: one top row per strategy, with the live
 * StrategyBase object kept in the hidden ActualStrategy cell, and child MultiInstrument rows for
 * each extra instrument. Rows are never created or removed directly by menu actions;
 * LoadStrategiesByWorkspace, OnNewStrategy and RemoveStrategiesNow raise StrategyBase status
 * events, and OnStrategyStatus adds, refreshes or deletes rows for Loaded, Started,
 * StartedLiveTrading, Stopped and Unloaded. Account position updates refresh the position, price
 * and realized cells, while a MarketDataHelper per running series rewrites the unrealized cells on
 * each Last tick. The static strategy2OldWorkspaceProperty map and strategy2Position map carry a
 * strategy's previous workspace and row index across unload and reload. The constructor records
 * the instance statically so the static EnableStrategy can reach the grid.
 */
#region Using declarations
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Infragistics.Win;
using Infragistics.Win.UltraWinGrid;
using Infragistics.Win.UltraWinDataSource;
using Wilson.ORMapper;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui;
using VeltaLia.Db;
using VeltaLia.Gui.Chart;
using VeltaLia.Gui.Grid;
#endregion

namespace VeltaLia.Strategy 
{
	/// <summary>
	/// Grid listing the strategies of the open workspaces.
	/// </summary>
	public class StrategyGridDisplay : UserControl
	{
		/// <summary>
		/// Static accessor for the instance recorded by the constructor, used by EnableStrategy to
		/// find the row to swap. It stays null until a control is constructed outside the
		/// devenv.exe check, and each later construction replaces it.
		/// </summary>
		internal static StrategyGridDisplay StrategyGrid
		{
			get { return strategyGridDisplay; }
		}

        // Public

        public string FilterAccount { get { return grdStrategies.RowFilter; } set { grdStrategies.RowFilter = value.Length == 0 ? string.Empty : value; } }
		
		// Public internal

        internal static Gui.Chart.ChartControl GetChartControl(StrategyBase strategy)
        {
            // Scans every chart form's strategy list and returns the chart control of the first
            // strategy whose Id equals the argument's Id, so a different object that shares the Id
            // still matches.
            foreach(ChartForm chartForm in WorkspaceOptions.ChartForms)
                foreach(StrategyBase strat in chartForm.ChartControl.Strategies)
                    if(strat.Id == strategy.Id)
                        return chartForm.ChartControl;
            // Null means the strategy is on no chart; callers then take the grid-only path, e.g.
            // EnableStrategy clones it and RemoveStrategiesNow disposes it.
            return null;
        }

        internal StrategyBase[] GetStrategies()
        {
            // Collects the object in the hidden ActualStrategy cell of each top-level row, in the
            // grid's current order after sorting and row moves.
            ArrayList arrayList = new ArrayList();
            for (int i = 0; i < grdStrategies.Rows.Count; i++)
                arrayList.Add(grdStrategies.Rows[i].Cells["ActualStrategy"].Value);
            // Copying into a typed array gives callers a StrategyBase[]; an empty grid yields a
            // zero-length array, never null.
            StrategyBase[] tmp = new StrategyBase[arrayList.Count];
            arrayList.CopyTo(tmp);
            return tmp;
        }

        internal StrategyBase[] GetStrategies(string workspace)
        {
            // Same scan as the parameterless overload, kept to strategies whose
            // StrategyData.Workspace equals the argument exactly (case-sensitive string equality);
            // ClosedWorkspace and RenameWorkspace rely on it.
            ArrayList arrayList = new ArrayList();
            for(int i = 0; i < grdStrategies.Rows.Count; i++)
            {
                // The cast assumes every top-level row holds a strategy in its ActualStrategy
                // cell.
                StrategyBase strategy = (StrategyBase)grdStrategies.Rows[i].Cells["ActualStrategy"].Value;
                if(strategy.StrategyData.Workspace == workspace)
                    arrayList.Add(strategy);
            }
            StrategyBase[] tmp = new StrategyBase[arrayList.Count];
            arrayList.CopyTo(tmp);
            return tmp;
        }		

        internal bool IsStrategyExecution(string executionId)
        {
            // Returns true at the first row whose strategy's Executions contains this id; the `is`
            // test skips rows whose cell holds no strategy.
            foreach(UltraGridRow row in grdStrategies.Rows)
                if(row.Cells["ActualStrategy"].Value is StrategyBase && (row.Cells["ActualStrategy"].Value as StrategyBase).Executions.FindByExecId(executionId) != null)
                    return true;
            return false;
        }

        /// <summary>
        /// Reads the stored strategies of one workspace and announces each recoverable one with a
        /// Loaded status event, which OnStrategyStatus turns into a grid row; OnLoad calls it once
        /// per open workspace.
        /// </summary>
        internal void LoadStrategiesByWorkspace(string workspace)
        {
            SelectProcedure strategiesProcedure = new SelectProcedure(typeof(StrategyData),
				"select * from nt_strategy where terminal = @terminal and workspace = @workspace" +
                " and category = 0");
            // Only records with terminal false are read; records written with terminal true below
            // are left out of every later load.
            strategiesProcedure.AddParameter("@terminal", false);
            strategiesProcedure.AddParameter("@workspace", workspace);
            foreach(StrategyData strategyData in Db.Globals.Engine.GetObjectSet(strategiesProcedure))
            {
                // Records without a Strategy object, or whose strategy is not flagged
                // IsNinjaScript, are skipped without any message.
                if(strategyData.Strategy != null && strategyData.Strategy.IsNinjaScript)
                {
                    // A record is recoverable only while its first instrument still resolves to an
                    // object.
                    if(strategyData.Strategy.Instruments.Length > 0 && strategyData.Strategy.Instruments[0] != null)
                    {
                        // A record stored as running has its stored Running flag cleared and an
                        // update job queued with the strategy before it is announced.
                        if(strategyData.Strategy.Running)
                        {
                            strategyData.Running = false;
                            Db.Globals.NewJob(new StrategyUpdateJob(strategyData.Strategy), false);
                        }
                        // statusChanged is the delegate behind the StatusChanged event; the null
                        // check skips the call when nobody subscribes, in which case no row
                        // appears.
                        if(StrategyBase.statusChanged != null)
                            StrategyBase.statusChanged.Invoke(this, new StatusChangedEventArgs(strategyData.Strategy, StatusChange.Loaded));
                    }
                    else
                    {
                        // An unrecoverable record is logged as a warning and marked terminal true
                        // directly in the table, so the terminal-false query no longer returns it
                        // on the next load.
                        LogEventArgs.ProcessEventArgs(new LogEventArgs("Strategy '" + strategyData.ClassName + "' could not be recovered, since no valid instrument was assigned. Most likely assigned instruments were removed via instrument manager.", LogLevel.Warning, LogCategory.Strategy));
                        SelectProcedure saveTerminalProcedure = new SelectProcedure(typeof(StrategyData),
			    			"update nt_strategy set terminal = @terminal where id = @id");
				        saveTerminalProcedure.AddParameter("@terminal", true);
				        saveTerminalProcedure.AddParameter("@id", strategyData.Id);
				        // The shared Db engine is locked around the write, as with every direct
				        // command in this class, so commands from different threads do not
				        // interleave.
				        lock(Db.Globals.Engine) Db.Globals.Engine.ExecuteCommand(saveTerminalProcedure);
                    }
                }
            }
        }
		
		/// <summary>
		/// Closes every registered performance form of the given strategies, asking the user at
		/// most once. mbResult is -1 until the question is asked, then 1 for Yes or 0 for No.
		/// Returns false only on No; returns true when no forms were open or the user agreed. The
		/// disable, remove and checkbox paths call it first and stop when it returns false.
		/// </summary>
		internal bool ClosePerformanceForms(ICollection strategies)
		{
			int mbResult = -1;
			// AddPerformanceForm and PerformanceFormClosing take the same lock, so registrations
			// cannot change while forms are counted and closed.
			lock(performanceForm2StrategyId)
			{	
				foreach (StrategyBase strategy in strategies)
				{
					// The count runs only until a prompt has been shown. E.g. with three
					// strategies where only the second has forms, the first leaves mbResult at -1,
					// the second prompts, and the third reuses the answer.
					if (mbResult < 0)
					{
						int relatedPerformanceForms = 0;
						foreach (DictionaryEntry entry in performanceForm2StrategyId)
						{
							if ((string)entry.Value == strategy.Id)
								relatedPerformanceForms ++;
						}
						
						// The dialog's default button is the second one, No, so pressing Enter
						// keeps the windows open.
						if (relatedPerformanceForms > 0)
							mbResult = MessageBox.Show("By removing or disabling strategies, any open 'Strategy Performance' windows associated to this strategy will be closed. Do you wish to continue?", "Strategy", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2) == DialogResult.Yes ? 1 : 0;
					}
						
					// A No returns before any form is closed, because the prompt comes up at the
					// first strategy that has forms.
					if (mbResult == 0) // no
						return false;
						
					// Matching forms are copied into a list first, so the table is not being
					// enumerated while Close runs, which may remove entries through
					// PerformanceFormClosing.
					ArrayList arrayList = new ArrayList();
					foreach (DictionaryEntry entry in performanceForm2StrategyId)
					{
						if ((string)entry.Value == strategy.Id)
							arrayList.Add(entry.Key);
					}
						
					foreach (PerformanceForm performanceForm in arrayList)
						performanceForm.Close();
				}
			}
			// Reached when every strategy was processed, with or without a prompt.
			return true;
		}
		
		/// <summary>
		/// Maps the form to the strategy's Id, the value ClosePerformanceForms compares;
		/// Hashtable.Add throws if the same form is registered twice.
		/// </summary>
		internal void AddPerformanceForm(PerformanceForm form, StrategyBase strategy)
		{
			lock(performanceForm2StrategyId)
				performanceForm2StrategyId.Add(form, strategy.Id);
		}

        /// <summary>
        /// Unregisters a closing form; a form that was never registered or was already removed
        /// leaves the table unchanged.
        /// </summary>
        internal void PerformanceFormClosing(PerformanceForm form)
        {
            lock (performanceForm2StrategyId)
            {
                if (performanceForm2StrategyId.Contains(form))
                    performanceForm2StrategyId.Remove(form);
            }
        }   
		
		// Protected
   
        protected override void Dispose(bool disposing)
        {
            // Static event handlers are detached whether or not disposing is true, since static
            // events would otherwise keep this control alive and keep calling it.
            Account.BeforeReset     -= new EventHandler(OnBeforeAccountReset);
            StrategyBase.StatusChanged  -= new StatusChangedEventHandler(OnStrategyStatus);

            if (disposing)
            {
                // On explicit disposal every listed strategy is stopped by clearing Running; the
                // cast assumes each row holds a strategy.
                for (int i = 0; i < this.grdStrategies.Rows.Count; i++)			
                {
                    StrategyBase strategy = (StrategyBase)grdStrategies.Rows[i].Cells["ActualStrategy"].Value;
                    strategy.Running = false;
                }
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }
		
		// Private            
        private void Init()
        {
            // instantiate work space options if they are invalid
            if (grdStrategies.WorkspaceOptions == null)
                grdStrategies.WorkspaceOptions = new WorkspaceOptions("Grid-3674D97E-3CB3-45ca-B23F-714606FB8F66");
        }

        // Main
        public StrategyGridDisplay()
        {
			// InitializeComponent runs first so that grdStrategies exists before any column, band
			// or menu setup below.
			InitializeComponent();
			
			// When the executable path contains devenv.exe, construction ends here, leaving
			// columns, menus and event subscriptions unset and StrategyGrid unrecorded.
			if (Application.ExecutablePath.ToLower().IndexOf("devenv.exe") > -1) return;

            // Makes this instance the one StrategyGrid returns.
            strategyGridDisplay = this;
            
			// Top-band schema. Column keys are used as string literals in every Cells lookup in
			// this class, so renaming one means changing all of them; ActualStrategy carries the
			// live strategy object and is hidden in OnAfterInitializeLayout.
			grdStrategies.DataTable.Band.Columns.Add("Strategy",	    typeof(string));
            grdStrategies.DataTable.Band.Columns.Add("Instrument",	    typeof(string));
            grdStrategies.DataTable.Band.Columns.Add("Data Series",	    typeof(string));
            grdStrategies.DataTable.Band.Columns.Add("Parameters",		typeof(string));		
            grdStrategies.DataTable.Band.Columns.Add("Position",		typeof(string));
            grdStrategies.DataTable.Band.Columns.Add("Avg Price",		typeof(double));
            grdStrategies.DataTable.Band.Columns.Add("Unrealized",		typeof(double));
            grdStrategies.DataTable.Band.Columns.Add("Realized",		typeof(double));
            grdStrategies.DataTable.Band.Columns.Add("Account",		    typeof(string));
            grdStrategies.DataTable.Band.Columns.Add("Connection",	    typeof(string));
            grdStrategies.DataTable.Band.Columns.Add("Enabled",		    typeof(bool));
            grdStrategies.DataTable.Band.Columns.Add("ActualStrategy",  typeof(StrategyBase));

            // Child band for additional instruments; its column order must match the object[] that
            // AddStrategy adds as each child row: Instrument, Position, Avg Price, Unrealized,
            // Realized.
            grdStrategies.DataTable.Band.ChildBands.Add("MultiInstrument");
            grdStrategies.DataTable.Band.ChildBands["MultiInstrument"].Columns.Add("Instrument",     typeof(string));
            grdStrategies.DataTable.Band.ChildBands["MultiInstrument"].Columns.Add("Position",       typeof(string));
            grdStrategies.DataTable.Band.ChildBands["MultiInstrument"].Columns.Add("Avg Price",      typeof(double));
            grdStrategies.DataTable.Band.ChildBands["MultiInstrument"].Columns.Add("Unrealized",     typeof(double));
            grdStrategies.DataTable.Band.ChildBands["MultiInstrument"].Columns.Add("Realized",       typeof(double));
            
            // The timestamp is taken once at construction, so every printout of this control
            // carries the construction time rather than the print time.
            grdStrategies.PrintPageHeader = Cbi.Globals.ProductName + " Strategies " + DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss");
            
            // Connection changes drive both the per-account position subscriptions (through
            // OnAccount) and whether each row's Enabled checkbox can be edited.
            Cbi.Globals.Connections.ConnectionStatus    += new ConnectionStatusEventHandler(OnConnectionStatus);

            disableMenu.Click 					   += new EventHandler(OnDisableStrategy);
            editStrategyMenu.Click                 += new EventHandler(OnEditStrategy);
            enableMenu.Click 					   += new EventHandler(OnEnableStrategy);
            newStrategyMenu.Click 			       += new EventHandler(OnNewStrategy);
            removeMenu.Click 					   += new EventHandler(OnRemoveStrategy);
            // All three items share OnStrategyPerformance, which tells them apart by Text, so
            // these captions must stay in step with the strings compared there; && shows as one
            // ampersand in the menu.
            strategyPerformanceMenu.DropDownItems.Add(new ToolStripMenuItem("Real-time",                    null, new EventHandler(OnStrategyPerformance)));
            strategyPerformanceMenu.DropDownItems.Add(new ToolStripMenuItem("Historical && Real-time",      null, new EventHandler(OnStrategyPerformance)));
            strategyPerformanceMenu.DropDownItems.Add(new ToolStripMenuItem("Historical",                   null, new EventHandler(OnStrategyPerformance)));
            filterActiveStrategiesMenu.Click       += new EventHandler(OnFilterActiveStrategies);
            
			
			// Items go in at fixed indexes 0 to 11, ahead of any items the grid's context menu
			// already holds.
			grdStrategies.ContextMenuStrip.Items.Insert(0, newStrategyMenu);
            grdStrategies.ContextMenuStrip.Items.Insert(1, editStrategyMenu);
            grdStrategies.ContextMenuStrip.Items.Insert(2, new ToolStripSeparator());
            grdStrategies.ContextMenuStrip.Items.Insert(3, enableMenu);
            grdStrategies.ContextMenuStrip.Items.Insert(4, disableMenu);
            grdStrategies.ContextMenuStrip.Items.Insert(5, removeMenu);
            grdStrategies.ContextMenuStrip.Items.Insert(6, new ToolStripSeparator());
            grdStrategies.ContextMenuStrip.Items.Insert(7, strategyPerformanceMenu);
            grdStrategies.ContextMenuStrip.Items.Insert(8, new ToolStripSeparator());
            grdStrategies.ContextMenuStrip.Items.Insert(9, filterActiveStrategiesMenu);
            grdStrategies.ContextMenuStrip.Items.Insert(10, filterAccountMenu);
            grdStrategies.ContextMenuStrip.Items.Insert(11, new ToolStripSeparator());
			
            // Both static subscriptions here are removed again in Dispose.
            Account.BeforeReset     += new EventHandler(OnBeforeAccountReset);
            // CellChange is how a click on the Enabled checkbox reaches OnCellChange.
            grdStrategies.CellChange    += new CellEventHandler(OnCellChange);
            StrategyBase.StatusChanged  += new StatusChangedEventHandler(OnStrategyStatus);
        }
		
		// Private    
        private void AddStrategy(StrategyBase strategy)
        {
            // Adds one top row and fills it from the strategy's current state; OnStrategyStatus
            // calls it for Loaded and for Started strategies that are not yet listed.
            UltraDataRow row = grdStrategies.DataTable.Rows.Add(true);
            // An empty Name falls back to the runtime type name of the strategy.
            row.SetCellValue("Strategy",          strategy.Name.Length == 0 ? strategy.GetType().Name : strategy.Name);
            row.SetCellValue("Instrument",        strategy.Instruments[0].FullName);
            row.SetCellValue("Data Series",       strategy.RequiresBars ? strategy.BarsPeriod.ToString() : "-");
            row.SetCellValue("Parameters",        strategy.DisplayParameters.Length > 0 ? strategy.DisplayParameters : "none");
            // Position text is FormatQuantity's result followed by L for long or S for short, and
            // "-" when flat or while the strategy is still historical.
            row.SetCellValue("Position",          strategy.Historical ? "-" : (strategy.Positions[0].MarketPosition == MarketPosition.Long ? Gui.Globals.FormatQuantity(strategy.Positions[0].Quantity, false) + "L" : strategy.Positions[0].MarketPosition == MarketPosition.Short ? Gui.Globals.FormatQuantity(strategy.Positions[0].Quantity, false) + "S" : "-"));
            row.SetCellValue("Avg Price",         strategy.Historical ? 0 : strategy.Positions[0].AvgPrice);
            // Profit columns start at 0; MarketDataHelper fills Unrealized and OnPositionUpdate
            // fills Realized later.
            row.SetCellValue("Unrealized",        0);     
            row.SetCellValue("Realized",          0);   
            row.SetCellValue("Account",           strategy.Account.Name);
            // An account without a connection gets an empty Connection cell instead of a name.
            row.SetCellValue("Connection",        strategy.Account.Connection != null ? strategy.Account.Connection.Options.Name : string.Empty);
            row.SetCellValue("Enabled",           strategy.Running);
            row.SetCellValue("ActualStrategy",    strategy);
            
            // The current sort is reapplied before the row is looked up and moved below.
            grdStrategies.DisplayLayout.Bands[0].SortedColumns.RefreshSort(false);
            
			// The grid row is found through the data row's list index, needed for per-cell
			// activation and appearance.
			UltraGridRow gridRow = grdStrategies.Rows.GetRowWithListIndex(row.Index);
			// The checkbox is editable only when the strategy's account name resolves in the
			// global account list; otherwise it is disabled.
			gridRow.Cells["Enabled"].Activation = strategy.Account == null || Cbi.Globals.Accounts.FindByName(strategy.Account.Name) == null ? Activation.Disabled : Activation.AllowEdit;
            // Yellow means running and waiting until flat, light green means running, white means
            // stopped.
            gridRow.Cells["Strategy"].Appearance.BackColor = strategy.Running ? strategy.waitUntilFlat ? Color.Yellow : Color.LightGreen : Color.White;

            // A child row is added each time primarySeries[i] differs from the last value seen,
            // starting from 0 and from index 1. E.g. primarySeries {0,0,2,2,4} gives child rows
            // for Instruments[2] and Instruments[4].
            int lastSeriesIdx = 0;
            for (int i = 1; i < strategy.primarySeries.Length; i++)
            {
                if (strategy.primarySeries[i] != lastSeriesIdx)
                {
                    lastSeriesIdx = strategy.primarySeries[i];
                    // The child Position shows "-" until OnPositionUpdate; 0d keeps the Avg Price
                    // value a double, matching the column type.
                    row.GetChildRows("MultiInstrument").Add(new object[] { strategy.Instruments[lastSeriesIdx].FullName, "-", strategy.Historical ? 0d : strategy.Positions[lastSeriesIdx].AvgPrice, 0, 0 });
                }
            }            
			
            // A remembered index, stored under Name|BarsDisplayText when the strategy was
            // unloaded, puts the row back where it was, clamped to 0..Count-1, and the entry is
            // consumed. E.g. a stored 7 with 5 rows moves the row to index 4. Without one, the new
            // row goes to the top.
            if (strategy2Position.ContainsKey(strategy.Name + "|" + strategy.BarsDisplayText))
            {
                int newPosition = (int)strategy2Position[strategy.Name + "|" + strategy.BarsDisplayText];                
                if (newPosition > grdStrategies.Rows.Count - 1)
                    newPosition = grdStrategies.Rows.Count - 1;
                else if (newPosition < 0)
                    newPosition = 0;
                
                grdStrategies.Rows.Move(gridRow, newPosition);
                strategy2Position.Remove(strategy.Name + "|" + strategy.BarsDisplayText);
            }
            else
                grdStrategies.Rows.Move(gridRow, 0);
				
            // Filters are refreshed so the account and active-only filters also apply to the new
            // row.
            grdStrategies.DisplayLayout.RefreshFilters();
	    }
        
		/// <summary>
		/// Starts a strategy. A chart strategy is taken off its chart, enabled and put back.
		/// Otherwise a clone is built, bound to the account instance currently registered under the
		/// same name, set up for the original's first bars period and instrument, and swapped into
		/// the original's grid row before it is started.
		/// </summary>
		internal static void EnableStrategy(StrategyBase strategy)
		{
			// if the strategy is linked to a chart, REMOVE it, in order to handle status change events via OnStrategyStatus()
			ChartControl chartControl = GetChartControl(strategy);
			if(chartControl != null)
			{
				chartControl.Remove(strategy);
				strategy.Enabled = true;
				chartControl.Add(strategy);
			}
			else
			{
				// A null clone ends the call without touching the grid or disposing the original.
				StrategyBase implicitAddOnStrategy = (StrategyBase)strategy.Clone();
				if (implicitAddOnStrategy == null)
					return;
				
				implicitAddOnStrategy.Account = Cbi.Globals.Accounts.FindByName(implicitAddOnStrategy.Account.Name);
				// Trace.Assert reports an account without a connection through the trace system
				// and does not stop execution.
				Trace.Assert(implicitAddOnStrategy.Account.Connection != null, "account='" + implicitAddOnStrategy.Account + "'");
				implicitAddOnStrategy.SetBarsPeriodInstrument(strategy.BarsPeriods[0], strategy.Instruments[0]);
				implicitAddOnStrategy.SetUp();
				
				// The row is found by reference to the original object and only the first match is
				// changed, so later row lookups return the clone.
				for (int i = 0; i < StrategyGrid.grdStrategies.Rows.Count; i++)
				{
					if (StrategyGrid.grdStrategies.Rows[i].Cells["ActualStrategy"].Value == strategy)
					{
						StrategyGrid.grdStrategies.Rows[i].Cells["ActualStrategy"].Value = implicitAddOnStrategy;
						break;
					}
				}
				
				implicitAddOnStrategy.NewGeneration(strategy);
				implicitAddOnStrategy.StrategyData.Recover(implicitAddOnStrategy.Account, new StrategyCollection());
                try
                {
				    // Setting Running starts the clone. On failure the error is traced, a stop is
				    // attempted with its own exceptions ignored, and the stored Running flag is
				    // cleared so the record is not saved as running.
				    implicitAddOnStrategy.Running = true;
                }
                catch (Exception exc)
                {
                    Trace.WriteLine("Strategy.StrategyGridDisplay.EnableStrategy: ERROR: " + exc);
                    try { implicitAddOnStrategy.Running = false; }
                    catch { }
                    implicitAddOnStrategy.StrategyData.Running = false;
                }
			}
			
			// Errors from Dispose are logged, not thrown to the menu or cell handler that called
			// this method.
			try {
			    strategy.Dispose();
            }
            catch (Exception ex)
            {
                LogEventArgs.ProcessEventArgs(new LogEventArgs("Error on calling 'Dispose' method for strategy '" + strategy.GetType().Name + "': " + ex.Message, LogLevel.Error));
            }
        }

        /// <summary>
        /// Designer layout. OnAfterInitializeLayout overrides several of these settings at runtime,
        /// among them ViewStyle (SingleBand to MultiBand), CellClickAction (CellSelect to
        /// RowSelect), SelectTypeRow (Single to Extended) and band 0 AllowUpdate, and rebuilds
        /// ColumnRatios.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StrategyGridDisplay));
            Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance3 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance4 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance5 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance6 = new Infragistics.Win.Appearance();
            this.grdStrategies = new VeltaLia.Gui.Grid.NTGrid2(components);
            ((System.ComponentModel.ISupportInitialize)(this.grdStrategies)).BeginInit();
            this.SuspendLayout();
            this.grdStrategies.ColumnRatios = ((System.Collections.ArrayList)(resources.GetObject("grdStrategies.ColumnRatios")));
            appearance1.BackColor = System.Drawing.Color.DarkGray;
            this.grdStrategies.DisplayLayout.Appearance = appearance1;
            this.grdStrategies.DisplayLayout.AutoFitStyle = Infragistics.Win.UltraWinGrid.AutoFitStyle.ResizeAllColumns;
            this.grdStrategies.DisplayLayout.CaptionVisible = Infragistics.Win.DefaultableBoolean.False;
            this.grdStrategies.DisplayLayout.MaxColScrollRegions = 1;
            this.grdStrategies.DisplayLayout.MaxRowScrollRegions = 1;
            appearance2.BackColor = System.Drawing.Color.White;
            appearance2.ForeColor = System.Drawing.Color.Black;
            this.grdStrategies.DisplayLayout.Override.ActiveCellAppearance = appearance2;
            appearance3.BackColor = System.Drawing.Color.LightBlue;
            this.grdStrategies.DisplayLayout.Override.ActiveRowAppearance = appearance3;
            this.grdStrategies.DisplayLayout.Override.AllowColMoving = Infragistics.Win.UltraWinGrid.AllowColMoving.WithinBand;
            this.grdStrategies.DisplayLayout.Override.AllowDelete = Infragistics.Win.DefaultableBoolean.False;
            this.grdStrategies.DisplayLayout.Override.AllowRowSummaries = Infragistics.Win.UltraWinGrid.AllowRowSummaries.False;
            this.grdStrategies.DisplayLayout.Override.AllowUpdate = Infragistics.Win.DefaultableBoolean.False;
            appearance4.TextVAlignAsString = "Middle";
            this.grdStrategies.DisplayLayout.Override.CellAppearance = appearance4;
            this.grdStrategies.DisplayLayout.Override.CellClickAction = Infragistics.Win.UltraWinGrid.CellClickAction.CellSelect;
            this.grdStrategies.DisplayLayout.Override.ColumnAutoSizeMode = Infragistics.Win.UltraWinGrid.ColumnAutoSizeMode.None;
            appearance5.TextVAlignAsString = "Middle";
            this.grdStrategies.DisplayLayout.Override.EditCellAppearance = appearance5;
            appearance6.TextHAlignAsString = "Left";
            appearance6.TextVAlignAsString = "Middle";
            this.grdStrategies.DisplayLayout.Override.HeaderAppearance = appearance6;
            this.grdStrategies.DisplayLayout.Override.HeaderClickAction = Infragistics.Win.UltraWinGrid.HeaderClickAction.SortSingle;
            this.grdStrategies.DisplayLayout.Override.RowSelectors = Infragistics.Win.DefaultableBoolean.False;
            this.grdStrategies.DisplayLayout.Override.SelectTypeCell = Infragistics.Win.UltraWinGrid.SelectType.ExtendedAutoDrag;
            this.grdStrategies.DisplayLayout.Override.SelectTypeCol = Infragistics.Win.UltraWinGrid.SelectType.Single;
            this.grdStrategies.DisplayLayout.Override.SelectTypeRow = Infragistics.Win.UltraWinGrid.SelectType.Single;
            this.grdStrategies.DisplayLayout.ViewStyle = Infragistics.Win.UltraWinGrid.ViewStyle.SingleBand;
            this.grdStrategies.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grdStrategies.FilterColumn = "Account";
            this.grdStrategies.Location = new System.Drawing.Point(0, 0);
            this.grdStrategies.LockGridColumns = false;
            this.grdStrategies.Name = "grdStrategies";
            this.grdStrategies.RowFilter = "";
            this.grdStrategies.Size = new System.Drawing.Size(368, 184);
            this.grdStrategies.TabIndex = 1;
            this.grdStrategies.Text = "ntGrid21";
            this.grdStrategies.WorkspaceOptions = null;
            this.grdStrategies.AfterInitializeLayout += new VeltaLia.Gui.Grid.NTGrid2.AfterInitializeLayoutEventHandler(this.OnAfterInitializeLayout);
            this.grdStrategies.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
            this.Controls.Add(this.grdStrategies);
            this.Name = "StrategyGridDisplay";
            this.Size = new System.Drawing.Size(368, 184);
            this.Load += new System.EventHandler(this.OnLoad);
            ((System.ComponentModel.ISupportInitialize)(this.grdStrategies)).EndInit();
            this.ResumeLayout(false);
        }        

        /// <summary>
        /// Static flag so that License.Log("StrategyOnTab") runs once per process, however many
        /// strategies or instances enable strategies; it is read and set under a lock on the type.
        /// </summary>
        private static bool logged = false;		

        /// <summary>
        /// Each account announced by a connection that has just connected gets its position updates
        /// routed to OnPositionUpdate; OnConnectionStatus detaches them on disconnect.
        /// </summary>
        private void OnAccount(object sender, AccountEventArgs e)
        {
            e.Account.PositionUpdate += new PositionUpdateEventHandler(OnPositionUpdate);
        }

        private void OnAfterInitializeLayout(object sender, EventArgs e)
        {
            // Same devenv.exe check as in the constructor; the band 1 and column lookups below
            // need the runtime schema.
            if (Application.ExecutablePath.ToLower().IndexOf("devenv.exe") > -1) return;
            
			// change appearance
            grdStrategies.DisplayLayout.ViewStyle                               = ViewStyle.MultiBand;
            // The background takes the header's back color in place of the designer's dark gray.
            grdStrategies.DisplayLayout.Appearance.BackColor                    = grdStrategies.DisplayLayout.Bands[0].Header.Appearance.BackColor;
            grdStrategies.DisplayLayout.RowConnectorStyle                       = Infragistics.Win.UltraWinGrid.RowConnectorStyle.Dotted;
            grdStrategies.DisplayLayout.RowConnectorColor                       = Color.DarkGray;
            grdStrategies.DisplayLayout.InterBandSpacing                        = 5;

            grdStrategies.DisplayLayout.Override.ExpansionIndicator             = Infragistics.Win.UltraWinGrid.ShowExpansionIndicator.CheckOnExpand;
            // Shows Enabled as a checkbox, which is what the user clicks to enable or disable a
            // strategy.
            grdStrategies.DisplayLayout.Bands[0].Columns["Enabled"].Style       = Infragistics.Win.UltraWinGrid.ColumnStyle.CheckBox;
            
			// "c" formats profit as currency and "G" shows price in general numeric form.
			grdStrategies.DisplayLayout.Bands[0].Columns["Unrealized"].Format   = "c";
            grdStrategies.DisplayLayout.Bands[0].Columns["Realized"].Format     = "c";
			grdStrategies.DisplayLayout.Bands[0].Columns["Avg Price"].Format    = "G";			
            // Each column gets its own appearance object from
            // CreateOperatorConditionValueAppearance, with negative values red and zero or above
            // black.
            grdStrategies.DisplayLayout.Bands[0].Columns["Unrealized"].ValueBasedAppearance = CreateOperatorConditionValueAppearance();
			grdStrategies.DisplayLayout.Bands[0].Columns["Realized"].ValueBasedAppearance   = CreateOperatorConditionValueAppearance();
			
			// Row clicks select whole rows with extended multi-select for the menu actions, while
			// Enabled keeps an edit click action so a click toggles the checkbox and raises
			// CellChange.
			grdStrategies.DisplayLayout.Override.CellClickAction        = Infragistics.Win.UltraWinGrid.CellClickAction.RowSelect;
            grdStrategies.DisplayLayout.Override.SelectTypeRow          = Infragistics.Win.UltraWinGrid.SelectType.Extended;
			grdStrategies.DisplayLayout.Bands[0].Columns["Enabled"].CellClickAction = Infragistics.Win.UltraWinGrid.CellClickAction.EditAndSelectText;
			// Band 0 is opened for editing here after the designer turned updates off for the
			// whole layout.
			grdStrategies.DisplayLayout.Bands[0].Override.AllowUpdate          = Infragistics.Win.DefaultableBoolean.True;
			grdStrategies.DisplayLayout.Override.CellAppearance.TextHAlign      = Infragistics.Win.HAlign.Center;
            grdStrategies.DisplayLayout.Override.HeaderAppearance.TextHAlign    = Infragistics.Win.HAlign.Center;
			grdStrategies.DisplayLayout.Override.EditCellAppearance.TextHAlign  = Infragistics.Win.HAlign.Center;
            // MultiInstrument in band 0 is the column standing for the child band; it and Enabled
            // are kept out of the column chooser.
            grdStrategies.DisplayLayout.Bands[0].Columns["MultiInstrument"].ExcludeFromColumnChooser = ExcludeFromColumnChooser.True;
            grdStrategies.DisplayLayout.Bands[0].Columns["Enabled"].ExcludeFromColumnChooser = ExcludeFromColumnChooser.True;
            grdStrategies.DisplayLayout.Bands[1].Columns["Instrument"].ColSpan  = 4;
            grdStrategies.DisplayLayout.Bands[1].Columns["Unrealized"].Format   = "c";
            grdStrategies.DisplayLayout.Bands[1].Columns["Realized"].Format     = "c";
            grdStrategies.DisplayLayout.Bands[1].Columns["Avg Price"].Format    = "G";			
			grdStrategies.DisplayLayout.Bands[1].Columns["Unrealized"].ValueBasedAppearance = CreateOperatorConditionValueAppearance();
			grdStrategies.DisplayLayout.Bands[1].Columns["Realized"].ValueBasedAppearance   = CreateOperatorConditionValueAppearance();
			
            // Every child-band column is made visible and placed at its own schema index, undoing
            // any hidden or reordered state in the layout.
            for (int i =  0; i < grdStrategies.DisplayLayout.Bands[1].Columns.Count; i++)
			{
                grdStrategies.DisplayLayout.Bands[1].Columns[i].Hidden = false;
                grdStrategies.DisplayLayout.Bands[1].Columns[i].Header.VisiblePosition = grdStrategies.DisplayLayout.Bands[1].Columns[i].Index;
            }

            // prepare column widths
            grdStrategies.ColumnRatios.Clear();
            // ColumnRatios is rebuilt from scratch, dropping the list read from resources, with
            // one entry per top-band column in order: 0.5 for Enabled and 1.0 for all others.
            for (int i = 0; i < grdStrategies.DisplayLayout.Bands[0].Columns.Count; i++)
            {
                if (grdStrategies.DisplayLayout.Bands[0].Columns[i].Key == "Enabled")
                    grdStrategies.ColumnRatios.Add(0.5);
                else
				{
                    grdStrategies.ColumnRatios.Add(1.0);
				}
            }

            // ActualStrategy holds an object, not display text, so it is hidden after the ratio
            // loop and still gets a ratio entry there.
            grdStrategies.DisplayLayout.Bands[0].Columns["ActualStrategy"].ExcludeFromColumnChooser = ExcludeFromColumnChooser.True;
			grdStrategies.DisplayLayout.Bands[0].Columns["ActualStrategy"].Hidden = true;
            
			// Resizing runs last, after ratios and hidden columns are settled.
			grdStrategies.ForceResize();
        }
		
		/// <summary>
		/// Before an account is reset, every listed strategy whose account Id equals the sender's
		/// is stopped and removed.
		/// </summary>
		private void OnBeforeAccountReset(object sender, EventArgs e)
		{
			ArrayList strategiesToRemove = new ArrayList();
			for (int i = 0; i < grdStrategies.Rows.Count; i++)
			{
				StrategyBase strategy = (StrategyBase)grdStrategies.Rows[i].Cells["ActualStrategy"].Value;
				if (strategy.Account.Id == (sender as Account).Id)
				{
					strategy.Running = false;
					strategiesToRemove.Add(strategy);
				}
			}
			
			// Running is already false here, so only the performance-form prompt can appear in
			// RemoveStrategiesNow; a No there leaves the stopped strategies listed.
			RemoveStrategiesNow(strategiesToRemove);
		}
        
        /// <summary>
        /// The strategy's current Running state, not the new cell value, decides the direction: a
        /// running strategy is disabled and a stopped one is enabled.
        /// </summary>
        private void OnCellChange(object sender, CellEventArgs e)
        {
            if (e.Cell.Row == null) // this occurs on 'Add bands to column chooser'
                return;

            UltraGridRow row = e.Cell.Row;
            StrategyBase strategy = (StrategyBase)row.Cells["ActualStrategy"].Value;
            // Rows with no strategy in the hidden cell are ignored.
            if (strategy == null)
                return;

            // also in sim mode?
            if (SimOptions.Options.GlobalSimulationMode && strategy.Account.Mode != Mode.Simulation)
            {
                // In global simulation mode a strategy on a non-simulation account cannot be
                // toggled from here; the checkbox is reset to unchecked.
                row.Cells["Enabled"].Value = false;
                return;
            }

            if (strategy.Running)
            {
				// ClosePerformanceForms takes a collection, so the single strategy is wrapped in a
				// one-element array.
				StrategyBase[] arrayStrategies = new StrategyBase[1];
				arrayStrategies[0] = strategy;
				// When the user keeps the performance windows, the checkbox is set back to checked
				// and the strategy keeps running.
				if (!ClosePerformanceForms(arrayStrategies))
				{
					row.Cells["Enabled"].Value = true;
					return;
				}
		
                // A chart strategy is removed from its chart before the stop and added back
                // afterwards, the same sequence used by EnableStrategy and OnDisableStrategy.
                ChartControl chartControl = GetChartControl(strategy);
                if(chartControl != null)
                    chartControl.Remove(strategy);
					
				StrategyBase strat = strategy; 				
                strategy.Enabled = false;
                strat.Running = false;
					
				if(chartControl != null)
                    chartControl.Add(strategy);
            }
            else
            {
				// An Id in strategyIdsSetToRunning marks an enable still in progress;
				// OnStrategyStatus removes it on Started or Stopped, so a second toggle in between
				// is ignored.
				if (strategyIdsSetToRunning.Contains(strategy.Id))
					return;
				
				strategyIdsSetToRunning.Add(strategy.Id);
				
				// This warning appears on every checkbox enable, while OnEnableStrategy shows it
				// at most once per menu click.
				if (Order.ConfirmOrderPlacement)
					MessageBox.Show("Although you have order confirmation enabled, orders generated by a strategy will be submitted without confirmation.","Order Confirmation", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

				EnableStrategy(strategy);
				
				lock (typeof(StrategyGridDisplay))
				{
					if (!logged)
					{
                        Cbi.License.Log("StrategyOnTab");
						logged = true;
					}
				}
            }
            // Deactivating the row ends the checkbox edit so the value set by the status handlers
            // shows.
            row.Activated = false;
			
			// Refreshing filters lets the active-only filter drop or show the row after its state
			// changes.
			grdStrategies.DisplayLayout.RefreshFilters();
        }

        private void OnConnectionStatus(object sender, ConnectionStatusEventArgs e)
        {
            // Only the Connecting to Connected transition subscribes to account announcements;
            // Disconnected detaches that handler and every account's PositionUpdate handler under
            // a lock on the accounts collection.
            if (e.Status == ConnectionStatus.Connected && e.OldStatus == ConnectionStatus.Connecting)
                e.Connection.Accounts.Account += new AccountEventHandler(OnAccount);
            else if (e.Status == ConnectionStatus.Disconnected)
            {
                e.Connection.Accounts.Account -= new AccountEventHandler(OnAccount);
                lock (e.Connection.Accounts)
                {
                    foreach (Account account in e.Connection.Accounts)
                        account.PositionUpdate -= new PositionUpdateEventHandler(OnPositionUpdate);
                }
            }

            AccountCollection accounts = Cbi.Globals.Accounts;
            // The loop condition only tests Rows for null; the count check inside is what ends the
            // loop. Each row's checkbox becomes editable when its account name resolves and
            // disabled when it does not.
            for (int rowIdx = 0; grdStrategies.Rows != null; rowIdx++)
            {
                if (rowIdx >= grdStrategies.Rows.Count)
                    break;
				grdStrategies.Rows[rowIdx].Cells["Enabled"].Activation = accounts.FindByName(((StrategyBase)grdStrategies.Rows[rowIdx].Cells["ActualStrategy"].Value).Account.Name) != null ? Activation.AllowEdit : Activation.Disabled;
            }
        }		
		
		private void OnContextMenuPopup(object sender, EventArgs e)
		{
			// Handlers are detached from every current item, including the reused All item, before
			// the list is cleared, so All never carries more than one Click subscription.
			foreach (ToolStripMenuItem menuItem in filterAccountMenu.DropDownItems)
				menuItem.Click -= new EventHandler(OnMenuClick);
			filterAccountMenu.DropDownItems.Clear();
			
			ArrayList accountList = new ArrayList();
			// Accounts are read from the database on every opening and sorted by name, so the menu
			// lists stored accounts and not only those currently connected.
			foreach (Account account in Db.Globals.Engine.GetObjectSet(new Wilson.ORMapper.ObjectQuery(typeof(Account), string.Empty, string.Empty)))
				accountList.Add(account);
			accountList.Sort(new Account.CompareName());
			
			filterAccountMenu.DropDownItems.Add(filterAccountAllMenu);
			foreach (Account account in accountList)
			{
				ToolStripMenuItem filterMenu = new ToolStripMenuItem(account.Name);
				filterMenu.Click += new EventHandler(OnMenuClick);
				// The item whose name equals FilterAccount is checked; All is checked when the
				// filter is empty.
				filterMenu.Checked = FilterAccount == account.Name;
				
				filterAccountMenu.DropDownItems.Add(filterMenu);
			}
			
			filterAccountAllMenu.Checked = FilterAccount == "";
			filterAccountAllMenu.Click += new EventHandler(OnMenuClick);
			
			int count = 0;
			int enabledCount = 0;
			bool selectedOnSubRows = false;
			// Selected top rows are split into running (enabledCount) and stopped (count), and any
			// selected child row sets selectedOnSubRows. E.g. two running and one stopped strategy
			// selected enables both Enable and Disable.
			foreach (UltraGridRow row in grdStrategies.Selected.Rows)
			{
				if(row.Band == grdStrategies.DisplayLayout.Bands[1])
					selectedOnSubRows = true;
				else if((row.Cells["ActualStrategy"].Value as StrategyBase).Running)
					enabledCount++;
				else
					count++;
			}
			
			// Enable and Disable also need at least one account to be known.
			disableMenu.Enabled = Cbi.Globals.Accounts.Count > 0 && enabledCount > 0;
			enableMenu.Enabled = Cbi.Globals.Accounts.Count > 0 && count > 0;
			// Edit needs exactly one selected row, and it must not be a child row.
			editStrategyMenu.Enabled =  grdStrategies.Selected.Rows.Count == 1 && !selectedOnSubRows;
			strategyPerformanceMenu.Enabled = !selectedOnSubRows;
			removeMenu.Enabled = grdStrategies.Selected.Rows.Count > 0 && !selectedOnSubRows;
		}
		
		/// <summary>
		/// Stops every selected running top-level strategy after the performance-form check; child
		/// rows and strategies already stopped are ignored.
		/// </summary>
		private void OnDisableStrategy(object sender, EventArgs e)
        {
            if (grdStrategies.Selected.Rows.Count == 0)
			{
                MessageBox.Show("You need to select a strategy.", "Strategy", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
			
			ArrayList enabledStrategies = new ArrayList();
			foreach(UltraGridRow row in grdStrategies.Selected.Rows)
			{
				if(row.Band != grdStrategies.DisplayLayout.Bands[1] && ((StrategyBase)row.Cells["ActualStrategy"].Value).Running)
					enabledStrategies.Add((StrategyBase)row.Cells["ActualStrategy"].Value);
			}
			
			if (!ClosePerformanceForms(enabledStrategies))
				return;
				
			foreach(StrategyBase strategy in enabledStrategies)
			{
				// also in sim mode?
				if(SimOptions.Options.GlobalSimulationMode && strategy.Account.Mode != Mode.Simulation)
					continue;
				
				// A chart strategy is removed from its chart before the stop and put back
				// afterwards.
				ChartControl chartControl = GetChartControl(strategy);
				if(chartControl != null)
					chartControl.Remove(strategy);

				StrategyBase strat = strategy;
				strat.Enabled = false;
				strat.Running = false;
				
				if(chartControl != null)
					chartControl.Add(strategy);
			}
        }


        /// <summary>
        /// Edits only the first selected row, and only when it is a top-level strategy that is
        /// stopped.
        /// </summary>
        private void OnEditStrategy(object sender, EventArgs e)
        {
			if (grdStrategies.Selected.Rows.Count == 0)
			{
                MessageBox.Show("You need to select a strategy.", "Strategy", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
			}
			
			if (grdStrategies.Selected.Rows[0].Band == grdStrategies.DisplayLayout.Bands[1])
				return;
				
			StrategyBase strategy = (StrategyBase)grdStrategies.Selected.Rows[0].Cells["ActualStrategy"].Value;
			if (strategy == null)
				return;
				
			if (strategy.Running)
			{
				MessageBox.Show("Please disable your strategy before editing it.", "Strategy", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

            using NewStrategyForm form = new NewStrategyForm();
			// Unlike OnNewStrategy, the dialog fixes the strategy class and uses 1 for
			// propertySelectedInstruments.
			form.IsStrategySelectable = false;
            form.newStrategy.propertyBacktest = false;
            form.newStrategy.propertyBacktestAccount = false;
            form.newStrategy.propertyOnChart = false;
            form.newStrategy.propertyOptimize = false;
            form.newStrategy.propertySelectAccount = true;
			form.newStrategy.propertySelectedInstruments = 1;
            form.newStrategy.propertyUp2CurrentDate = true;
            form.newStrategy.propertyWalkForward = false;
            // The dialog works on a clone, so Cancel leaves the listed strategy untouched.
            form.newStrategy.Strategy = (StrategyBase)strategy.Clone();
            
            if (form.ShowDialog() != DialogResult.OK)
				return;
                
            // NewGeneration is called with the old object before the edited clone takes over its
            // row, as EnableStrategy does with its clone.
            form.Strategy.NewGeneration(strategy);
            // Every cell of the selected row, including ActualStrategy, is overwritten from the
            // edited clone, which is then persisted through a StrategyUpdateJob.
            UpdateStrategy(form.Strategy, grdStrategies.Selected.Rows[0].Index);
            
            Db.Globals.NewJob(new StrategyUpdateJob(form.Strategy), false);
        }
		
		/// <summary>
		/// Runs in two passes: the first collects eligible strategies and marks their Ids pending,
		/// and the second enables them one by one, showing the order-confirmation warning at most
		/// once.
		/// </summary>
		private void OnEnableStrategy(object sender, EventArgs e)
        {
            if (grdStrategies.Selected.Rows.Count == 0)
			{
                MessageBox.Show("You need to select a strategy.", "Strategy", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            bool orderConfirmationShown = false;
			ArrayList disabledStrategies = new ArrayList();
			
            foreach (UltraGridRow row in grdStrategies.Selected.Rows)
            {
				if(row.Band == grdStrategies.DisplayLayout.Bands[1])
					continue;
				
                StrategyBase strategy = (StrategyBase)row.Cells["ActualStrategy"].Value;
                // also in sim mode?
                if (strategy != null && SimOptions.Options.GlobalSimulationMode && strategy.Account.Mode != Mode.Simulation)
                    continue;

                // Reading the activation is wrapped so that any exception skips the row instead of
                // ending the whole enable.
                try
                {
					if(row.Cells["Enabled"].Activation != Activation.AllowEdit)
						continue;
                }
                catch { continue; }
                       
                // update if not already enabled 
				if(strategy.Running || strategyIdsSetToRunning.Contains(strategy.Id))
					continue;
				
				// Marking the Id pending here keeps OnCellChange and a repeated menu click from
				// enabling the same strategy again before its Started status arrives.
				strategyIdsSetToRunning.Add(strategy.Id);
				disabledStrategies.Add(strategy);
            }
			
			foreach (StrategyBase strategy in disabledStrategies)
			{
				if (Order.ConfirmOrderPlacement)
				{
					if (!orderConfirmationShown)
						MessageBox.Show("Although you have order confirmation enabled, orders generated by a strategy will be submitted without confirmation.","Order Confirmation", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					orderConfirmationShown = true;
				}
				
				EnableStrategy(strategy);
				
				lock (typeof(StrategyGridDisplay))
				{
					if (!logged)
					{
                        Cbi.License.Log("StrategyOnTab");
						logged = true;
					}
				}
			}
        }


        /// <summary>
        /// Runs when a workspace closes. Strategies whose current or remembered workspace matches
        /// get their remembered workspace restored and written back together with the terminal
        /// flag, and are dropped from the map. Then every listed strategy still in this workspace
        /// is unloaded.
        /// </summary>
        internal void ClosedWorkspace(string workspace)
        {
            ArrayList strategiesToRemove = new ArrayList();
			
			// The map is static and shared by all instances, so every read and write of it takes
			// this lock.
			lock(strategy2OldWorkspaceProperty)
			{
				foreach (DictionaryEntry entry in strategy2OldWorkspaceProperty)
				{
					// Entries match on either side: the strategy's current workspace or the stored
					// old one.
					if ((entry.Key as StrategyBase).StrategyData.Workspace == workspace || entry.Value as string == workspace)
						strategiesToRemove.Add(entry.Key);
				}
				
				foreach (StrategyBase strategy in strategiesToRemove)
				{
					// A strategy whose current workspace is "/" has its Terminal flag cleared
					// before the restore.
					if (strategy.StrategyData.Workspace == "/")
						strategy.StrategyData.Terminal = false;
					

					// For entries added while loading records without a workspace, the restored
					// value is the empty string stored in OnStrategyStatus.
					strategy.StrategyData.Workspace = (string)strategy2OldWorkspaceProperty[strategy];
					
					SelectProcedure saveTerminalProcedure = new SelectProcedure(typeof(StrategyData),
						"update nt_strategy set terminal = @terminal, workspace = @workspace where id = @id");
					
					saveTerminalProcedure.AddParameter("@terminal", strategy.StrategyData.Terminal);
					saveTerminalProcedure.AddParameter("@workspace", strategy.StrategyData.Workspace);
					saveTerminalProcedure.AddParameter("@id", strategy.StrategyData.Id);
					lock(Db.Globals.Engine) Db.Globals.Engine.ExecuteCommand(saveTerminalProcedure);
					
					// Entries are removed only after the keys were collected, so the table is not
					// changed while it is enumerated.
					strategy2OldWorkspaceProperty.Remove(strategy);
				}
			}
			
			// Unloaded handling in OnStrategyStatus deletes each row and writes the strategy's
			// workspace back into the map.
			foreach (StrategyBase strategy in GetStrategies(workspace))
			{
				if (StrategyBase.statusChanged != null)
					StrategyBase.statusChanged.Invoke(this, new StatusChangedEventArgs(strategy, StatusChange.Unloaded));
			}
        }

        /// <summary>
        /// Refreshes the cells of every real-time strategy affected by an account's position
        /// change; historical strategies are skipped.
        /// </summary>
        private void OnPositionUpdate(object sender, PositionUpdateEventArgs e)
        {
            for (int i = 0; i < grdStrategies.Rows.Count; i++)
            {
                StrategyBase strategy = (StrategyBase)grdStrategies.Rows[i].Cells["ActualStrategy"].Value;
                if (strategy.Historical)
                    continue;

                // Top-row cells change only when the first instrument equals the updated one; the
                // position text here uses Quantity.ToString, while AddStrategy and UpdateStrategy
                // use FormatQuantity.
                if (strategy.Instruments[0].IsEqual(e.Instrument))
                {
                    Position position = strategy.Positions[0];
                    grdStrategies.Rows[i].Cells["Position"].Value = position.MarketPosition == MarketPosition.Long ? strategy.Positions[0].Quantity.ToString() + "L" : strategy.Positions[0].MarketPosition == MarketPosition.Short ? strategy.Positions[0].Quantity.ToString() + "S" : "-";
                    grdStrategies.Rows[i].Cells["Avg Price"].Value = strategy.Positions[0].AvgPrice;
                    // A single-series strategy shows the cumulative currency profit of all its
                    // real-time trades; a multi-series one counts only trades whose entry
                    // instrument equals the first instrument.
                    if (strategy.primarySeries.Length == 1)
                        grdStrategies.Rows[i].Cells["Realized"].Value = strategy.Performance.RealtimeTrades.TradesPerformance.Currency.CumProfit;
                    else
					{
                        TradeCollection realtimeTrades = new TradeCollection(strategy.Performance.RealtimeTrades.IncludeCommission, true);      
                        foreach (Trade trade in strategy.Performance.RealtimeTrades)
						{
							if (trade.Entry.Instrument.IsEqual(strategy.Instruments[0]))
								realtimeTrades.Add(trade);
						}
						grdStrategies.Rows[i].Cells["Realized"].Value =  realtimeTrades.TradesPerformance.Currency.CumProfit;
					}
                    
                }

                // Child rows use the same change detection as AddStrategy, so
                // multiInstrumentCounter matches the child row index. E.g. primarySeries {0,0,2}:
                // j=1 brings no change, j=2 does, and child row 0 is compared with Instruments[2].
                int multiInstrumentCounter = 0;
                int lastSeriesIdx = 0;
                for (int j = 1; j < strategy.primarySeries.Length; j++)
                {
                    if (strategy.primarySeries[j] != lastSeriesIdx)
                    {
                        lastSeriesIdx = strategy.primarySeries[j];
                        
                        if (strategy.Instruments[j].IsEqual(e.Instrument))
                        {							
                            grdStrategies.Rows[i].ChildBands["MultiInstrument"].Rows[multiInstrumentCounter].Cells["Position"].Value = strategy.Positions[j].MarketPosition == MarketPosition.Long ? strategy.Positions[j].Quantity.ToString() + "L" : strategy.Positions[j].MarketPosition == MarketPosition.Short ? strategy.Positions[j].Quantity.ToString() + "S" : "-";
                            grdStrategies.Rows[i].ChildBands["MultiInstrument"].Rows[multiInstrumentCounter].Cells["Avg Price"].Value = strategy.Positions[j].AvgPrice;
							// Realized for a child row counts only real-time trades entered on
							// that row's instrument.
							TradeCollection realtimeTrades = new TradeCollection(strategy.Performance.RealtimeTrades.IncludeCommission, true);      
                            foreach (Trade trade in strategy.Performance.RealtimeTrades)
							{
								if (trade.Entry.Instrument.IsEqual(strategy.Instruments[j]))
									realtimeTrades.Add(trade);
							}
							grdStrategies.Rows[i].ChildBands["MultiInstrument"].Rows[multiInstrumentCounter].Cells["Realized"].Value = realtimeTrades.TradesPerformance.Currency.CumProfit;
                        }
                        multiInstrumentCounter++;
                    }
                }
            }
        }

		/// <summary>
		/// Collects the strategies of the selected top-level rows, ignoring child rows, and removes
		/// them; the Delete key also reaches this handler.
		/// </summary>
		private void OnRemoveStrategy(object sender, EventArgs e)
        {
			if (grdStrategies.Selected.Rows.Count == 0)
			{
                MessageBox.Show("You need to select a strategy.", "Strategy", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
			}
			
			ArrayList selectedStrategies = new ArrayList();
			foreach(UltraGridRow row in grdStrategies.Selected.Rows)
			{
				if(row.Band != grdStrategies.DisplayLayout.Bands[1])
					selectedStrategies.Add((StrategyBase)row.Cells["ActualStrategy"].Value);
			}
			
			RemoveStrategiesNow(selectedStrategies);
        }

        /// <summary>
        /// Removes the given strategies from the grid after the performance-form check. A running
        /// strategy causes a single prompt, asked at the first running one. A No stops at that
        /// point, so strategies earlier in the list that were not running are already removed.
        /// </summary>
        private void RemoveStrategiesNow(ICollection strategies)
        {
			if (!ClosePerformanceForms(strategies))
				return;
			
            int mbResult = -1;
			ArrayList strategiesToRemove = new ArrayList();
			foreach (StrategyBase strategy in strategies)
				strategiesToRemove.Add(strategy);
			
			foreach (StrategyBase strategy in strategiesToRemove)
            {
                if (strategy.Running)
                {
                    if (mbResult < 0)
                        mbResult = MessageBox.Show("You have selected a strategy(s) that is currently enabled. Are you sure you wish to disable and remove this strategy(s)?" , "Strategy", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2) == DialogResult.Yes ? 1 : 0;
                    if (mbResult == 0) // no
                        return;

                    // The remembered row position is cleared before the stop; the Unloaded status
                    // raised below records the row's index under this key again.
                    strategy2Position.Remove(strategy.Name + "|" + strategy.BarsDisplayText);
                    strategy.Running = false;
                }

                // The Unloaded event makes OnStrategyStatus delete the row and remember the
                // strategy's workspace.
                if (StrategyBase.statusChanged != null)
                    StrategyBase.statusChanged.Invoke(this, new StatusChangedEventArgs(strategy, StatusChange.Unloaded));
				
                // SetTerminal runs after the row is gone and before the strategy leaves its chart
                // or is disposed.
                strategy.SetTerminal();
				
                
				// A chart strategy is only taken off its chart; any other strategy is disposed,
				// with failures logged rather than thrown.
				ChartControl chartControl = GetChartControl(strategy);
				if(chartControl != null)
					chartControl.Remove(strategy);
                else
                {
                    try
                    {
                        strategy.Dispose();
                    }
                    catch (Exception ex)
                    {
                        LogEventArgs.ProcessEventArgs(new LogEventArgs("Error on calling 'Dispose' method for strategy '" + strategy.GetType().Name + "': " + ex.Message, LogLevel.Error, LogCategory.Strategy));
                    }

                }

            }
        }

        /// <summary>
        /// Moves every listed strategy of oldName to newName and persists each one. The engine lock
        /// is taken before the lock on the StrategyData, the same order for every strategy.
        /// </summary>
        internal void RenameWorkspace(string oldName, string newName)
        {
            foreach (StrategyBase strategy in GetStrategies(oldName))
			{
			    strategy.StrategyData.Workspace = newName;
                lock (Db.Globals.Engine)
                {
                    lock (strategy.StrategyData)
                    {
                        if (!VeltaLia.Db.Globals.Engine.IsTracked(strategy.StrategyData))
                        {
                            // When the StrategyData is not yet tracked, a count query by Id
                            // chooses its starting state: Unchanged if the row exists, Inserted if
                            // not. Doubling single quotes keeps an apostrophe in the Id inside the
                            // SQL literal.
                            int count = Convert.ToInt32(VeltaLia.Db.Globals.Engine.GetDataSet("select count(*) from nt_strategy where " +
                                "id = '" + strategy.StrategyData.Id.Replace("'", "''") + "'").Tables[0].Rows[0][0]);

                            VeltaLia.Db.Globals.Engine.StartTracking(strategy.StrategyData, count > 0 ? InitialState.Unchanged : InitialState.Inserted);
                        }
                    }
                    VeltaLia.Db.Globals.Engine.PersistChanges(strategy.StrategyData);
                }
            }
        }

        /// <summary>
        /// Removes every listed strategy through RemoveStrategiesNow, so the same prompts apply.
        /// The list is built first because removal deletes rows from the grid being read.
        /// </summary>
        internal void Reset()
        {
            ArrayList arrayList = new ArrayList();
            for (int i = 0; i < grdStrategies.Rows.Count; i++)
                arrayList.Add((StrategyBase)grdStrategies.Rows[i].Cells["ActualStrategy"].Value);
			RemoveStrategiesNow(arrayList);
        }

        /// <summary>
        /// After a workspace is saved, map entries whose current or remembered workspace matches
        /// are dropped, so a later ClosedWorkspace no longer restores an old workspace for them.
        /// </summary>
        internal void SavedWorkspace(string workspace)
        {
			ArrayList strategiesToRemove = new ArrayList();
			
			
			lock (strategy2OldWorkspaceProperty)
			{
				foreach(DictionaryEntry entry in strategy2OldWorkspaceProperty)
				{
					if((entry.Key as StrategyBase).StrategyData.Workspace == workspace || entry.Value as string == workspace)
						strategiesToRemove.Add(entry.Key);
				}
				foreach(StrategyBase strategy in strategiesToRemove)
					strategy2OldWorkspaceProperty.Remove(strategy);
			}
        }
        
        /// <summary>
        /// Maps a strategy object to the workspace it had before; Unloaded and legacy loads write
        /// it, ClosedWorkspace restores and removes entries, and SavedWorkspace removes them.
        /// </summary>
        private static Hashtable strategy2OldWorkspaceProperty = new Hashtable();

        /// <summary>
        /// Opens one performance form per selected top-level strategy; child rows are skipped.
        /// </summary>
        private void OnStrategyPerformance(object sender, EventArgs e)
        {
            if (grdStrategies.Selected.Rows.Count == 0)
			{
                MessageBox.Show("You need to select a strategy.", "Strategy", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
			
			foreach (UltraGridRow row in grdStrategies.Selected.Rows)
			{
				if(row.Band != grdStrategies.DisplayLayout.Bands[1])
				{
					StrategyBase strategy = (StrategyBase)row.Cells["ActualStrategy"].Value;
					// A null strategy shows an error and ends the loop, after forms for earlier
					// rows have already opened.
					if (strategy == null)
					{
						MessageBox.Show("You need to select a strategy.", "Strategy", MessageBoxButtons.OK, MessageBoxIcon.Error);
						return;
					}
					
					// The mode comes from the clicked item's Text: "Real-time" gives RealTime,
					// "Historical" gives Historical, and anything else, i.e. the "Historical &&
					// Real-time" item, keeps HistoricalAndRealTime.
					PerformanceForm.ShowMode mode = PerformanceForm.ShowMode.HistoricalAndRealTime;
					
					if ((sender as ToolStripMenuItem).Text == "Real-time")
						mode = PerformanceForm.ShowMode.RealTime;
						
					if ((sender as ToolStripMenuItem).Text == "Historical")
						mode = PerformanceForm.ShowMode.Historical;
						
					PerformanceForm.ShowNewForm(strategy, mode, true);
				}
			}
        }


        /// <summary>
        /// Central handler that keeps the grid in step with strategy status; strategies not flagged
        /// IsNinjaScript are ignored.
        /// </summary>
        private void OnStrategyStatus(object sender, StatusChangedEventArgs e)
		{
            if(!e.Strategy.IsNinjaScript)
                return;

        	StrategyBase strategy = null;
            UltraGridRow row = null;

            // The row is found by strategy Id, so a clone swapped in by EnableStrategy still
            // matches; the first matching row wins.
            for (int rowIdx = 0; rowIdx < grdStrategies.Rows.Count; rowIdx++)
            {
                if (((StrategyBase)grdStrategies.Rows[rowIdx].Cells["ActualStrategy"].Value).Id == e.Strategy.Id)
                {
                    strategy = (StrategyBase)grdStrategies.Rows[rowIdx].Cells["ActualStrategy"].Value;
                    row = grdStrategies.Rows[rowIdx];
                    break;
                }
            }

			if (e.StatusChange == StatusChange.Loaded)
            {
                // A strategy already listed is ignored, so repeated Loaded events for one Id add
                // no duplicate row.
                if(strategy != null)
					return;
				
				if (e.Strategy.StrategyData.Workspace.Length == 0) //backwards compatibility, assign opened workspace
				{
					// store current workspace file
					FileInfo fileInfo = new FileInfo(Gui.WorkspaceOptions.GetCurrentFilename());
					// The workspace name is the current workspace file name with ".xml" removed,
					// e.g. "Default.xml" becomes "Default".
					e.Strategy.StrategyData.Workspace = fileInfo.Name.Replace(".xml", string.Empty);
					
					// An empty old workspace is remembered so that ClosedWorkspace restores the
					// empty value when the workspace closes before being saved.
					lock (strategy2OldWorkspaceProperty)
						strategy2OldWorkspaceProperty[e.Strategy] = string.Empty;
				}
				
				// The strategy is persisted through an update job before its row is added.
				Db.Globals.NewJob(new StrategyUpdateJob(e.Strategy), false);

                AddStrategy(e.Strategy);

            }
			else if (e.StatusChange == StatusChange.Started)
            {
				// A listed strategy has its row rewritten from the started object; an unlisted one
				// is added unless it is already Terminated.
				if (strategy != null)
				{
					if (row == null)
						return;
					
					UpdateStrategy(e.Strategy, row.Index);
				}
				else
				{
					if (e.Strategy.LifeTime == LifeTimeStatus.Terminated) // dispose() was called very fast
						return;
						
					AddStrategy(strategy = e.Strategy);
					
					// The new row is looked up again by Id, because AddStrategy may have moved it
					// to a remembered index or to the top.
					for (int rowIdx = 0; rowIdx < grdStrategies.Rows.Count; rowIdx++)
					{
						if (((StrategyBase)grdStrategies.Rows[rowIdx].Cells["ActualStrategy"].Value).Id == strategy.Id)
						{
							row = grdStrategies.Rows[rowIdx];
							break;
						}
					}
				}

				grdStrategies.Rows[row.Index].Cells["Enabled"].Value = true;
				grdStrategies.Rows[row.Index].Cells["Strategy"].Appearance.BackColor =  e.Strategy.waitUntilFlat ? Color.Yellow : Color.LightGreen;
				grdStrategies.Rows[row.Index].Cells["Strategy"].SelectedAppearance.BackColor = e.Strategy.waitUntilFlat ? Color.Yellow : Color.LightGreen;
				// Unrealized restarts at 0 until the first tick reaches the market data helper.
				grdStrategies.Rows[row.Index].Cells["Unrealized"].Value = 0;
				
				
				// One MarketDataHelper covers the top row's Unrealized cell on series 0, then one
				// per child row with the same change detection as AddStrategy, each tied to series
				// index i. The list is kept under the strategy Id so Stopped can dispose it.
				ArrayList marketDataHelpers = new ArrayList();
				strategyId2MarketDataHelpers[strategy.Id] = marketDataHelpers;
				marketDataHelpers.Add(new MarketDataHelper(strategy, row.Cells["Unrealized"], 0));
				
				int multiInstrumentCounter = 0;
				int lastSeriesIdx = 0;
				for (int i = 1; i < strategy.primarySeries.Length; i++)
				{
					if (strategy.primarySeries[i] != lastSeriesIdx)
					{
						lastSeriesIdx = strategy.primarySeries[i];
						marketDataHelpers.Add(new MarketDataHelper(strategy, row.ChildBands["MultiInstrument"].Rows[multiInstrumentCounter].Cells["Unrealized"], i));
						multiInstrumentCounter++;
					}
				}				
				
				// The pending-enable mark set by OnCellChange or OnEnableStrategy is cleared now
				// that the strategy has started.
				strategyIdsSetToRunning.Remove(strategy.Id);
            }
			else if (e.StatusChange == StatusChange.StartedLiveTrading)
            {
				if (strategy == null || row == null)
					return;
				
				// Live trading switches the yellow waiting color to green and restarts Unrealized
				// at 0.
				grdStrategies.Rows[row.Index].Cells["Strategy"].Appearance.BackColor = System.Drawing.Color.LightGreen;
				grdStrategies.Rows[row.Index].Cells["Strategy"].SelectedAppearance.BackColor = System.Drawing.Color.LightGreen;
				grdStrategies.Rows[row.Index].Cells["Unrealized"].Value = 0;
            }
            else if (e.StatusChange == StatusChange.Stopped)
            {
				if (strategy == null)
					return;
				
				if (row == null)
					return;
				
				// Disposing the helpers detaches their market data handlers, so stopped strategies
				// stop receiving unrealized updates.
				if (strategyId2MarketDataHelpers.Contains(strategy.Id))
				{
					foreach (MarketDataHelper marketDataHelper in ((ArrayList)strategyId2MarketDataHelpers[strategy.Id]))
						marketDataHelper.Dispose();
						
					strategyId2MarketDataHelpers.Remove(strategy.Id);
				}
				
				// The row returns to its stopped look, and a pending-enable mark is cleared too,
				// so a start that ended in Stopped can be enabled again.
				grdStrategies.Rows[row.Index].Cells["Enabled"].Value = false;
				grdStrategies.Rows[row.Index].Cells["Strategy"].Appearance.ResetBackColor();
				grdStrategies.Rows[row.Index].Cells["Strategy"].SelectedAppearance.ResetBackColor();
				grdStrategies.Rows[row.Index].Cells["Unrealized"].Value = 0;
				
				if (strategyIdsSetToRunning.Contains(strategy.Id))
					strategyIdsSetToRunning.Remove(strategy.Id);
            }
            else if (e.StatusChange == StatusChange.Unloaded)
			{
                if (strategy == null)
					return;

                if (row == null)
					return;
				
				lock (strategy2OldWorkspaceProperty)
				{
					// The existing key whose Id matches is reused when there is one, so clones of
					// one strategy share a single entry holding the workspace it had when
					// unloaded.
					StrategyBase workspaceSetter = strategy;
					foreach (DictionaryEntry entry in strategy2OldWorkspaceProperty)
					{
						if ((entry.Key as StrategyBase).Id == strategy.Id)
						{
							workspaceSetter = entry.Key as StrategyBase;
							break;
						}
					}
					strategy2OldWorkspaceProperty[workspaceSetter] = strategy.StrategyData.Workspace;
				}
				strategy.Running = false;
                // The row's index is stored under Name|BarsDisplayText so AddStrategy can put the
                // strategy back at the same place; Delete(false) removes the row without a prompt.
                strategy2Position[strategy.Name + "|" + strategy.BarsDisplayText] = row.Index;
                grdStrategies.Rows[row.Index].Delete(false);
			}	
		}

        /// <summary>
        /// Rewrites every cell of an existing row from the strategy, including the hidden
        /// ActualStrategy reference, and refreshes the child rows in place. The child rows must
        /// already exist: the number of changes in primarySeries has to equal the number
        /// AddStrategy created.
        /// </summary>
        private void UpdateStrategy(StrategyBase strategy, int rowIndex)
        {
            UltraGridRow row = grdStrategies.Rows[rowIndex];
            row.Cells["Strategy"].Value          = strategy.Name.Length == 0 ? strategy.GetType().Name : strategy.Name;
            row.Cells["Instrument"].Value        = strategy.Instruments[0].FullName;
            row.Cells["Data Series"].Value       = strategy.RequiresBars ? strategy.BarsPeriod.ToString() : "-";
            row.Cells["Parameters"].Value        = strategy.DisplayParameters.Length > 0 ? strategy.DisplayParameters : "none";
            row.Cells["Position"].Value          = strategy.Historical ? "-" : (strategy.Positions[0].MarketPosition == MarketPosition.Long ? Gui.Globals.FormatQuantity(strategy.Positions[0].Quantity, false) + "L" : strategy.Positions[0].MarketPosition == MarketPosition.Short ? Gui.Globals.FormatQuantity(strategy.Positions[0].Quantity, false) + "S" : "-");
            row.Cells["Avg Price"].Value         = strategy.Historical ? 0d : strategy.Positions[0].AvgPrice;
            row.Cells["Unrealized"].Value        = 0;
            row.Cells["Realized"].Value          = 0;
            row.Cells["Account"].Value           = strategy.Account.Name;
            row.Cells["Connection"].Value        = strategy.Account.Connection != null ? strategy.Account.Connection.Options.Name : string.Empty;
            row.Cells["Enabled"].Value           = strategy.Running;
            row.Cells["ActualStrategy"].Value    = strategy;
            // Same editability rule as AddStrategy: editable only when the account name resolves
            // globally.
            row.Cells["Enabled"].Activation      = strategy.Account == null || Cbi.Globals.Accounts.FindByName(strategy.Account.Name) == null ? Activation.Disabled : Activation.AllowEdit;

            // Running rows get yellow or green as in AddStrategy; stopped rows fall back to the
            // default back color.
            if (strategy.Running)
                row.Cells["Strategy"].Appearance.BackColor = strategy.waitUntilFlat ? Color.Yellow : Color.LightGreen;
            else
                row.Cells["Strategy"].Appearance.ResetBackColor();

            int multiInstrumentCounter = 0;
            int lastSeriesIdx = 0;
            for (int i = 1; i < strategy.primarySeries.Length; i++)
            {
                if (strategy.primarySeries[i] != lastSeriesIdx)
                {
                    lastSeriesIdx = strategy.primarySeries[i];
                    UltraGridRow childRow = row.ChildBands["MultiInstrument"].Rows[multiInstrumentCounter];
                    childRow.Cells["Instrument"].Value  = strategy.Instruments[lastSeriesIdx].FullName;
                    // Child cells read Positions[i], the series index at which the primary series
                    // changed.
                    childRow.Cells["Position"].Value    = strategy.Historical ? "-" : (strategy.Positions[i].MarketPosition == MarketPosition.Long ? Gui.Globals.FormatQuantity(strategy.Positions[i].Quantity, false) + "L" : strategy.Positions[i].MarketPosition == MarketPosition.Short ? Gui.Globals.FormatQuantity(strategy.Positions[i].Quantity, false) + "S" : "-");
                    childRow.Cells["Avg Price"].Value   = strategy.Historical ? 0d : strategy.Positions[i].AvgPrice;
                    childRow.Cells["Realized"].Value    = 0;
                    childRow.Cells["Unrealized"].Value  = 0;
                    multiInstrumentCounter++;
                }
            }
        }


		#region Helper classes
		
			// custom filter with which a row consumer can determine if a row belongs to a filtered result set or not
		    private class StatusFilterCondition : FilterCondition
			{
				/// <summary>
				/// Serialization constructor, needed to rebuild the condition from serialized
				/// filter data.
				/// </summary>
				public StatusFilterCondition(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base (info, context)
				{ }
				
				/// <summary>
				/// Column, operator and compare value are passed through to the base condition.
				/// </summary>
				public StatusFilterCondition(UltraGridColumn column, FilterComparisionOperator comparisionOperator, object compareValue) : base(column, comparisionOperator, compareValue)
				{ }
				
			    public override bool MeetsCriteria(UltraGridRow row)
			    {
					// A row passes only when its Enabled cell holds the boolean true; a null or
					// non-bool value counts as not active.
					return row.Cells["Enabled"].Value is bool && (bool)row.Cells["Enabled"].Value;
			    }
			}
					
			// helper class that manages marketdata events and their respective datacells	
			private class MarketDataHelper : IDisposable
			{
				/// <summary>
				/// The cell rewritten with unrealized profit on each qualifying tick.
				/// </summary>
				public UltraGridCell cell;
				/// <summary>
				/// First connection found at construction that serves the instrument's market data;
				/// null means no subscription and no updates.
				/// </summary>
				private Connection connection;
				/// <summary>
				/// Index into Instruments and Positions; 0 for the top row, the child's series
				/// index otherwise.
				/// </summary>
				public int seriesIdx;
				public StrategyBase strategy;

				/// <summary>
				/// Detaches from the same market data stream it subscribed to; does nothing when no
				/// connection was found.
				/// </summary>
				public void Dispose()
				{
					if (connection != null)
						connection.MarketDataStreams[strategy.Instruments[seriesIdx]].MarketDataItem -= new MarketDataItemEventHandler(OnMarketDataItem);
				}
				
				/// <summary>
				/// Picks, under a lock on the connections collection, the first connection that has
				/// the market data feature, supports the instrument's type and whose price feed is
				/// Connected or ConnectionLost.
				/// </summary>
				public MarketDataHelper(StrategyBase strategy, UltraGridCell cell, int seriesIdx)
				{
					this.cell = cell;
					this.seriesIdx = seriesIdx;
					this.strategy = strategy;
					
					lock (Cbi.Globals.Connections)
					{
						foreach (Connection c in Cbi.Globals.Connections)
						{
							if (Array.IndexOf(c.Features, Feature.MarketData) >= 0 &&
								Array.IndexOf(c.InstrumentTypes, strategy.Instruments[seriesIdx].MasterInstrument.InstrumentType) >= 0)
							if (c.PriceStatus == ConnectionStatus.Connected || c.PriceStatus == ConnectionStatus.ConnectionLost)
							{
								connection = c;
								break;
							}
						}
					}
					
					if (connection != null)
						connection.MarketDataStreams[strategy.Instruments[seriesIdx]].MarketDataItem +=new MarketDataItemEventHandler(OnMarketDataItem);
				}
				
				/// <summary>
				/// Only Last ticks trigger a recalculation, and only while the strategy runs in
				/// real time with a connection.
				/// </summary>
				private void OnMarketDataItem(object sender, MarketDataEventArgs e)
				{					
	                if (e.MarketDataType == MarketDataType.Last && strategy.Running && !strategy.Historical && connection != null)
	                {
	                    double price = 0;

						if (strategy.Instruments[seriesIdx].MasterInstrument.InstrumentType == InstrumentType.Currency || !Cbi.Position.UseLastPrice4PL) // for FX, use Last on Bid/Ask change. In FX, Last is not necessarily recently traded Bid/Ask
						{
							// Longs are valued at the bid and shorts at the ask; when flat or when
							// the quote is missing, price stays 0 and falls back to Last below.
							if (strategy.Positions[seriesIdx].MarketPosition == MarketPosition.Long &&
								connection.MarketDataStreams[strategy.Instruments[seriesIdx]].Bid != null)
								price = connection.MarketDataStreams[strategy.Instruments[seriesIdx]].Bid.Price;
							else if (strategy.Positions[seriesIdx].MarketPosition == MarketPosition.Short &&
								connection.MarketDataStreams[strategy.Instruments[seriesIdx]].Ask != null)
								price = connection.MarketDataStreams[strategy.Instruments[seriesIdx]].Ask.Price;
						}
						
						if (price == 0 && connection.MarketDataStreams[strategy.Instruments[seriesIdx]].Last != null)
							price = connection.MarketDataStreams[strategy.Instruments[seriesIdx]].Last.Price;
						
						// With no usable price the cell keeps its previous value.
						if (price == 0)
							return;
								
	                    // E.g. a long FX position with bid 1.10 is valued at 1.10 even when Last
	                    // shows 1.20, and the currency profit at that price goes into the cell.
	                    cell.Value =  strategy.Positions[seriesIdx].GetProfitLoss(price, PerformanceUnit.Currency);
	                }
				}
			}

        #endregion
		
		private AccountCollection accountsToUpdate = new AccountCollection();
		
        // Internal        
		private static StrategyGridDisplay strategyGridDisplay;		
		
        // Private		
		private ToolStripMenuItem disableMenu =                 new ToolStripMenuItem("Disable");
        private ToolStripMenuItem newStrategyMenu =             new ToolStripMenuItem("New Strategy...");
        private ToolStripMenuItem editStrategyMenu =            new ToolStripMenuItem("Edit Strategy...");
		private ToolStripMenuItem enableMenu =                  new ToolStripMenuItem("Enable");
		private ToolStripMenuItem filterAccountMenu =           new ToolStripMenuItem("Filter By Account");
		private ToolStripMenuItem filterAccountAllMenu =        new ToolStripMenuItem("All");		
        private ToolStripMenuItem filterActiveStrategiesMenu =  new ToolStripMenuItem("Filter Only Active Strategies");
        private ToolStripMenuItem removeMenu =                  new ToolStripMenuItem("Remove");
        private ToolStripMenuItem strategyPerformanceMenu =     new ToolStripMenuItem("Strategy Performance");
		private Timer timer = new Timer();
		/// <summary>
		/// Toggle state of the active-only filter, flipped by OnFilterActiveStrategies.
		/// </summary>
		private bool filterActiveStrategies;
		/// <summary>
		/// Strategy Id to the list of MarketDataHelper objects created on Started and disposed on
		/// Stopped.
		/// </summary>
		private Hashtable strategyId2MarketDataHelpers = new Hashtable();
		/// <summary>
		/// Open performance form to strategy Id; every access locks the table itself.
		/// </summary>
		private Hashtable performanceForm2StrategyId = new Hashtable();
		/// <summary>
		/// "Name|BarsDisplayText" to row index, written on Unloaded and consumed in AddStrategy;
		/// two strategies with the same name and bars text share one key.
		/// </summary>
		private Hashtable strategy2Position = new Hashtable();
		/// <summary>
		/// Ids of strategies whose enable has been requested but whose Started or Stopped status
		/// has not arrived yet.
		/// </summary>
		private ArrayList strategyIdsSetToRunning = new ArrayList();
        
        // Private GUI
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// The grid itself; its top-level rows are the only list of strategies this control keeps.
        /// </summary>
        private VeltaLia.Gui.Grid.NTGrid2 grdStrategies;		
        /// <summary>
        /// Builds a fresh object on each call, so every profit column has its own: values below 0
        /// are drawn red, 0 and above black.
        /// </summary>
        private ConditionValueAppearance CreateOperatorConditionValueAppearance()
		{
			ConditionValueAppearance conditionValueAppearance = new ConditionValueAppearance();
			OperatorCondition opCondition1 = new OperatorCondition(ConditionOperator.LessThan, 0);
			Infragistics.Win.Appearance negativeValueAppearance = new Infragistics.Win.Appearance("Negative");
			negativeValueAppearance.ForeColor = Color.Red;
			OperatorCondition opCondition2 = new OperatorCondition(ConditionOperator.GreaterThanOrEqualTo, 0);
			Infragistics.Win.Appearance positiveValueAppearance = new Infragistics.Win.Appearance("Positive");
			positiveValueAppearance.ForeColor = Color.Black;
			conditionValueAppearance.Add(opCondition1, negativeValueAppearance);
			conditionValueAppearance.Add(opCondition2, positiveValueAppearance);
			return conditionValueAppearance;
		}
        
		private void OnMenuClick(object sender, EventArgs e)
		{
			ToolStripMenuItem menuItem = (ToolStripMenuItem)sender;
			
			// The item text becomes the filter; "All" clears it, so an account actually named
			// "All" cannot be chosen from this menu.
			FilterAccount = menuItem.Text == "All" ? "" : menuItem.Text;
		}
		
        /// <summary>
        /// Creates one strategy per instrument of the chosen instrument or list, each a clone of
        /// the dialog's strategy set up for that instrument and the first bars period, and
        /// announces it with Loaded; the new strategies start out stopped.
        /// </summary>
        private void OnNewStrategy(object sender, EventArgs e)
        {
            using NewStrategyForm form = new NewStrategyForm();
            form.newStrategy.propertyBacktest = false;
            form.newStrategy.propertyBacktestAccount = false;
            form.newStrategy.propertyOnChart = false;
            form.newStrategy.propertyOptimize = false;
            form.newStrategy.propertySelectAccount = true;
            form.newStrategy.propertySelectedInstruments = 0;
            form.newStrategy.propertyUp2CurrentDate = true;
            form.newStrategy.propertyWalkForward = false;

            if (form.ShowDialog() != DialogResult.OK)
                return;
                
            ArrayList arrayList = InstrumentList.GetInstruments(form.Strategy.InstrumentOrInstrumentList);
            // AddStrategy puts each new row at the top, so reversing the list first leaves the
            // rows in the list's original order.
            arrayList.Reverse();
            foreach (string symbolName in arrayList)
            {
                StrategyBase strategy = (StrategyBase)form.Strategy.Clone();
                // A null clone ends the loop, leaving instruments not yet handled without a
                // strategy.
                if (strategy == null)
                    return;

                strategy.SetBarsPeriodInstrument(form.Strategy.BarsPeriods[0], Instrument.GetObject(symbolName));
                strategy.SetUp();
				
                if (StrategyBase.statusChanged != null)
                    StrategyBase.statusChanged.Invoke(this, new StatusChangedEventArgs(strategy, StatusChange.Loaded));
            }
			
			grdStrategies.ForceResize();
        }
        
        private void OnKeyDown(object sender, KeyEventArgs e)
		{
			// Delete removes the selected strategies, with the same prompts as the Remove menu
			// item.
			if (e.KeyCode == Keys.Delete)
			{
				OnRemoveStrategy(sender, e);
				return;
			}
				
			// Ctrl+A selects every top-level row.
			if (e.KeyCode == Keys.A && (e.Modifiers & Keys.Modifiers) == Keys.Control)
				grdStrategies.Selected.Rows.AddRange((UltraGridRow[])grdStrategies.Rows.All);			
		}
        
		private void OnFilterActiveStrategies(object sender, EventArgs e)
		{
			filterActiveStrategies = !filterActiveStrategies;
			if (filterActiveStrategies)
			{
				// The condition reads only the Enabled cell, so with the filter on, only rows
				// whose checkbox is true stay visible.
				grdStrategies.DisplayLayout.Bands[0].ColumnFilters["Enabled"].FilterConditions.Add(new StatusFilterCondition(
				grdStrategies.DisplayLayout.Bands[0].Columns["Enabled"], FilterComparisionOperator.DoesNotEndWith, "Stop"));
				filterActiveStrategiesMenu.Checked = true;
			}
			else
			{
				// Clearing removes every condition on the Enabled filter and shows all rows again.
				grdStrategies.DisplayLayout.Bands[0].ColumnFilters["Enabled"].FilterConditions.Clear();
				filterActiveStrategiesMenu.Checked = false;
			}
			
			grdStrategies.DisplayLayout.RefreshFilters();
		}
		
        private void OnLoad(object sender, EventArgs e)
        {
            // Same devenv.exe check as in the constructor; no database access or workspace loading
            // happens there.
            if (Application.ExecutablePath.ToLower().IndexOf("devenv.exe") > -1)
                return;

            Cursor cursorBackup = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            
			// Init supplies grid workspace options when the grid has none yet.
			this.Init();

			// The menu is rebuilt each time it opens, through OnContextMenuPopup.
			grdStrategies.ContextMenuStrip.Opened += new EventHandler(OnContextMenuPopup);
            // Each open workspace contributes its stored strategies, which arrive as rows through
            // the Loaded events.
            foreach (string workspace in WorkspaceOptions.OpenWorkspaces)
                LoadStrategiesByWorkspace(workspace);

            Cursor.Current = cursorBackup;
			grdStrategies.ForceResize();
        }
    }
}
