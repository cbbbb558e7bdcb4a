/*
 * Event handlers for the strategy analyzer form: its toolbar buttons, context-menu items, tree and
 * grid selection, tab changes and the unit combo. Tree nodes resolve through node2Object to an
 * instrument list, an instrument, or a path string, and each handler branches on that type. The
 * optimizer and walk-forward buttons only prepare the settings pane and set its caption;
 * OnStrategiesPropertiesClick later reads that caption to choose RunBackTest, RunOptimizer or
 * RunWalkForward. Several handlers clear the loadedInstruments, loadedOptimizerResults,
 * loadedWalkForwardResults or loadedCharts flags before calling Display, so that the grids or
 * chart are rebuilt rather than reused.
 */
#region Using declarations
using System;
using System.ComponentModel;
using System.Collections;
using System.Data.OleDb;
using System.Drawing.Drawing2D;
using System.IO;
using System.IO.IsolatedStorage;
using System.Security.Policy;
using System.Security.Principal;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Infragistics.Win;
using Infragistics.Win.UltraWinDock;
using Infragistics.Win.UltraWinGrid;
using Infragistics.Win.UltraWinTree;
using VeltaLia.Cbi;
using VeltaLia.Code;
using VeltaLia.Data;
using VeltaLia.Gui;
using VeltaLia.Gui.Grid;
#endregion

namespace VeltaLia.Strategy
{
	public partial class StrategyAnalyzer : Form, IWorkspacePersistance, IMessageFilter, IHotKeyProcessor, IPerformanceUnitProvider
	{
		#region Methods
        /// <summary>
        /// Opens the editor that fits the selected tree node. The three type checks are
        /// independent, but a node maps to a single object, so at most one branch runs. A string
        /// node is handled only when its path contains the custom strategy folder under the user
        /// data directory.
        /// </summary>
        private void OnEdit(object sender, EventArgs e)
        {
            // The wait cursor is shown while windows open, and the saved cursor is restored on
            // every exit path, including the early return after the wizard opens.
            Cursor tmp = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;

            if (trvItems.SelectedNode != null && node2Object[trvItems.SelectedNode] is InstrumentList)
            {
                InstrumentManager instrumentManager = new InstrumentManager();
                instrumentManager.Show();
                // The list is assigned after Show, so the manager window already exists when the
                // selection is applied.
                instrumentManager.SelectedInstrumentList = (InstrumentList)node2Object[trvItems.SelectedNode];
            }

            if (trvItems.SelectedNode != null && node2Object[trvItems.SelectedNode] is Instrument)
            {
                InstrumentEditor instrumentEditor = new InstrumentEditor();
                instrumentEditor.EditMode = true;
                // The editor edits the instrument's master instrument rather than the node's
                // instrument object.
                instrumentEditor.MasterInstrument = ((Instrument)node2Object[trvItems.SelectedNode]).MasterInstrument;
                instrumentEditor.Show();
            }

            if (trvItems.SelectedNode != null && node2Object[trvItems.SelectedNode] is string
                && ((string)node2Object[trvItems.SelectedNode]).IndexOf(VeltaLia.Cbi.Core.UserDataDir + "bin\\Custom\\Strategy") >= 0)
            {
                try
                {
                    StreamReader reader = new StreamReader((string)node2Object[trvItems.SelectedNode]);
                    string code = reader.ReadToEnd();
                    reader.Close();

                    int wizardEnd = code.IndexOf("\r\n@*/\r\n");
                    int wizardStart = code.IndexOf("\r\n/*@\r\n");
                    if (wizardStart >= 0 && wizardEnd >= 0 && wizardStart < wizardEnd)
                    {
                        try
                        {
                            XmlDocument document = new XmlDocument();
                            // The substring starts just past the 7-character opening marker. Its
                            // length makes it end on the '\r' that begins the closing marker. For
                            // example, with wizardStart 10 and wizardEnd 50 it covers indices 17
                            // through 50, so only trailing whitespace is included.
                            document.LoadXml(code.Substring(wizardStart + 1 + 6, wizardEnd - wizardStart - 6));
                            StrategyWizard wizard = new StrategyWizard();
                            wizard.Document = document;
                            wizard.NewStrategy = false;
                            wizard.Show();
                            Cursor.Current = tmp;
                            return;
                        }
                        catch (Exception exp)
                        {
                            LogEventArgs.ProcessEventArgs(new LogEventArgs("The wizard settings could not be read for strategy '" + node2Object[trvItems.SelectedNode]
                                + "'. Strategy code is opened in the editor mode: " + exp.Message, LogLevel.Alert));
                            code = code.Substring(0, wizardStart) + code.Substring(wizardEnd + 5);
                        }
                    }

                    VeltaLia.Code.Editor editor = new VeltaLia.Code.Editor();
                    editor.Code = code;
                    // The document name is the file name with ".cs" removed.
                    editor.DocumentName = new FileInfo((string)node2Object[trvItems.SelectedNode]).Name.Replace(".cs", string.Empty);
                    editor.DocumentType = "Strategy";
                    // Modified is cleared after Code is set, so the freshly loaded text does not
                    // count as an unsaved change.
                    editor.Modified = false;
                    editor.Show();
                }
                catch (Exception exp)
                {
                    MessageBox.Show("Unable to open file '" + node2Object[trvItems.SelectedNode] + "' for reading: " + exp.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            Cursor.Current = tmp;
        }

        /// <summary>
        /// Opens the analyzer's help page. Marking the event handled stops the request from being
        /// passed on to parent controls.
        /// </summary>
        private void OnHelpRequested(object sender, HelpEventArgs e)
        {
            Help.ShowHelp(VeltaLia.Gui.Globals.DummyHelpForm, VeltaLia.Gui.Globals.HelpNameSpace, "Strategy_Analyzer.htm");
            e.Handled = true;
        }

        /// <summary>
        /// Rebuilds the tree whenever the instrument lists change, so the instrument nodes stay
        /// current.
        /// </summary>
        private void OnInstrumentListUpdated(object sender, EventArgs e)
        {
            InitTreeView();
        }

        /// <summary>
        /// Shows the performance of one child strategy, picked from a result grid, in the embedded
        /// performance viewer. The master strategy's BarsPeriod value is saved in bp first. In an
        /// optimizer run that optimizes the data series, it is temporarily set to the row's
        /// optimized period and then restored at the end.
        /// </summary>
        private void OnInstrumentsSelectionChangedNow(StrategyBase tmpStrategy)
        {
            if (strategy == null)
                return;

			StrategyCollection strats = new StrategyCollection();
			strats.Add(tmpStrategy);

			int bp = strategy.BarsPeriod.Value;
			if (tmpStrategy.OptimizeDataSeries && tmpStrategy.BackTestMode == BackTestMode.Optimizer)
				strategy.BarsPeriod.Value = (int)tmpStrategy.BarsPeriodParameter.Value;

			// A disposed strategy only holds stored results, so every detail tab is enabled and
			// strategy management is turned on.
			if (tmpStrategy.Disposed)
            {
                performanceViewerControl.ChildStrategies = strats;
                performanceViewerControl.EndDate = tmpStrategy.BackTestTo;
                performanceViewerControl.MasterStrategy = strategy;
                performanceViewerControl.Performance = tmpStrategy.Performance;
                // On the walk-forward tab the viewed range starts OptimizationPeriod days later.
                // For example, with an OptimizationPeriod of 30 the start is moved 30 days past
                // BackTestFrom, so only the out-of-sample part is shown.
                performanceViewerControl.StartDate = tmpStrategy.BackTestFrom.AddDays(tbcSummary.SelectedTab == tbpWalkForward ? strategy.OptimizationPeriod : 0);
                performanceViewerControl.ChartTab = true;
                performanceViewerControl.GraphsTab = true;
                performanceViewerControl.ExecutionsTab = true;
                performanceViewerControl.TradesTab = true;
                performanceViewerControl.PeriodsTab = true;
                performanceViewerControl.OrdersTab = true;
                performanceViewerControl.ManageStrategies = true;
            }
            else
            {
                // The total row aggregates all instruments, so it gets an empty child collection,
                // and the per-instrument tabs below are hidden.
                performanceViewerControl.ChildStrategies = (tmpStrategy.Instruments[0] == totalInstrument) ? new StrategyCollection() : strats;
                performanceViewerControl.EndDate = tmpStrategy.BackTestTo;
                performanceViewerControl.MasterStrategy = strategy;
                performanceViewerControl.Performance = tmpStrategy.Performance;
                performanceViewerControl.StartDate = tmpStrategy.BackTestFrom.AddDays(tbcSummary.SelectedTab == tbpWalkForward ? strategy.OptimizationPeriod : 0);
                // The live strategy draws on the viewer's chart, so indicators left from an
                // earlier selection are removed one at a time until none remain.
                tmpStrategy.chartControl = performanceViewerControl.chartControl;

                while (tmpStrategy.chartControl.Indicators.Length > 0)
                    tmpStrategy.chartControl.Remove(tmpStrategy.chartControl.Indicators[0]);

                performanceViewerControl.ChartTab = tmpStrategy.Instruments[0] != totalInstrument;
                performanceViewerControl.GraphsTab = tmpStrategy.Instruments[0] != totalInstrument;
                performanceViewerControl.ExecutionsTab = tmpStrategy.Instruments[0] != totalInstrument;
                performanceViewerControl.TradesTab = tmpStrategy.Instruments[0] != totalInstrument;
                performanceViewerControl.PeriodsTab = tmpStrategy.Instruments[0] != totalInstrument;
                performanceViewerControl.OrdersTab = tmpStrategy.Instruments[0] != totalInstrument;
                performanceViewerControl.ManageStrategies = false;
            }

            performanceViewerControl.Display();
            try
            {
                // Failures while building the instrument names are ignored, and the caption keeps
                // its previous value.
                captionInstrument = GetInstrumentNames(tmpStrategy);
            }
            catch
            {
            }

            UpdateCaption();

			if (strategy != null)
				strategy.BarsPeriod.Value = bp;
        }

        /// <summary>
        /// Marks Escape (key value 27) as handled, so the key goes no further.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyValue == 27)
                e.Handled = true;
        }

        /// <summary>
        /// Sets up the form on first load. It registers the form as a message filter, logs its use,
        /// gives each result grid its own fixed workspace key, and fills the tree and the unit
        /// combo.
        /// </summary>
        private void OnLoad(object sender, EventArgs e)
        {
            Application.AddMessageFilter(this);

            // The flag is tested and set under a lock on the class type, so the license log call
            // is made at most once while the flag stays set.
            lock (typeof(StrategyAnalyzer))
            {
                if (!logged)
                {
                    VeltaLia.Cbi.License.Log("StrategyAnalyzer");
                    logged = true;
                }
            }
			this.grdInstruments.WorkspaceOptions = new	VeltaLia.Gui.WorkspaceOptions("Grid-110F9D0F-FA5F-4d64-ABAB-ACD5847887DA");
			this.grdOptimizer.WorkspaceOptions	 = new	VeltaLia.Gui.WorkspaceOptions("Grid-C4165673-EA1F-4bb0-B28D-9AEBB152BDDA");
			this.grdWalkForward.WorkspaceOptions = new	VeltaLia.Gui.WorkspaceOptions("Grid-614DCF20-BBCE-44e7-979A-51021E2D9F9B");

            InitTreeView();

            foreach (PerformanceUnit unit in Enum.GetValues(typeof(PerformanceUnit)))
                cbxUnit.Items.Add(unit);
            // Percent is the starting unit, and PerformanceUnit reads from this combo.
            cbxUnit.SelectedItem = PerformanceUnit.Percent;
        }

        /// <summary>
        /// Tree nodes for saved results hold their name prefixed with '.'. That prefix is stripped,
        /// and the results open in a new analyzer window instead of this one.
        /// </summary>
        private void OnLoadResults(object sender, EventArgs e)
        {
            Cursor tmp = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;

            if (trvItems.SelectedNode != null && node2Object[trvItems.SelectedNode] is string && ((string)node2Object[trvItems.SelectedNode])[0] == '.')
            {
                StrategyAnalyzer newStratAnalyzer = new StrategyAnalyzer();
                SaveStrategyForm tmpStrat = new SaveStrategyForm();
                tmpStrat.LoadResults(((string)node2Object[trvItems.SelectedNode]).Substring(1));
                newStratAnalyzer.Show();
                // resultsOnly marks the loaded strategy as stored results rather than one that
                // runs.
                tmpStrat.Strategy.resultsOnly = true;
                newStratAnalyzer.LoadResults(tmpStrat.Strategy);
            }
            Cursor.Current = tmp;
        }

        /// <summary>
        /// Loads saved results into this window through the save/open dialog. The handler stops
        /// when CheckSubForms returns false, and nothing loads if the dialog is cancelled or
        /// returns no strategy.
        /// </summary>
        private void OnLoadResults1(object sender, EventArgs e)
        {
            if (!CheckSubForms())
                return;

            SaveStrategyForm tmpStrat = new SaveStrategyForm();
            tmpStrat.OpenStrategy = true;
            if (tmpStrat.ShowDialog() == DialogResult.OK)
            {
                if (tmpStrat.Strategy != null)
                {
                    tmpStrat.Strategy.resultsOnly = true;
                    LoadResults(tmpStrat.Strategy);
                }
            }
        }

        /// <summary>
        /// A right-click selects the node under the pointer, so context-menu actions such as edit,
        /// delete and load apply to that node.
        /// </summary>
        private void OnMouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
                trvItems.SelectedNode = trvItems.GetNodeAt(e.X, e.Y);
        }

        /// <summary>
        /// Starts the strategy wizard for a brand-new strategy.
        /// </summary>
        private void OnNew(object sender, EventArgs e)
        {
            new StrategyWizard().Show();
        }

        /// <summary>
        /// Prepares the settings pane for an optimization run but does not run it. The run starts
        /// from OnStrategiesPropertiesClick, which matches the "Optimize" caption set below.
        /// </summary>
        private void OnOptimizerButton(object sender, EventArgs e)
        {
            if (!CheckSubForms())
                return;

            newStrategy.propertyBacktest = true;
            newStrategy.propertyBacktestAccount = true;
            newStrategy.propertyOnChart = false;
            newStrategy.propertyOptimize = true;
            newStrategy.propertySelectAccount = false;
            // When the on-the-fly node is selected, the instrument count passed in is 0; otherwise
            // it is the number of selected instruments.
            newStrategy.propertySelectedInstruments = trvItems.SelectedNode != null && trvItems.SelectedNode.Text == this.onTheFly ? 0 : SelectedInstruments.Count;
            newStrategy.propertyUp2CurrentDate = false;
            newStrategy.propertyWalkForward = false;

            btnOk.Text = "Run Optimization";

            // Assigning the strategy back to itself passes it through the property setter again
            // after the flags above have changed.
            newStrategy.Strategy = newStrategy.Strategy;

            ultraDockManager.ControlPanes[0].Text = "Optimize";
            if (!ultraDockManager.ControlPanes[0].Pinned)
                ultraDockManager.ControlPanes[0].Flyout();
        }

        /// <summary>
        /// Brings the shared output window to the front and restores it if it was minimized.
        /// </summary>
        private void OnOutputWindow(object sender, EventArgs e)
        {
            VeltaLia.Gui.Globals.OutputWindow.Show();
            VeltaLia.Gui.Globals.OutputWindow.BringToFront();
            if (VeltaLia.Gui.Globals.OutputWindow.WindowState == FormWindowState.Minimized)
                VeltaLia.Gui.Globals.OutputWindow.WindowState = FormWindowState.Normal;
        }

        /// <summary>
        /// Saves the current results through the dialog, then rebuilds the tree so a newly saved
        /// result appears as a node.
        /// </summary>
        private void OnSaveResults(object sender, EventArgs e)
        {
            if (strategy == null)
            {
                MessageBox.Show("There are no results to save.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            SaveStrategyForm tmpStrat = new SaveStrategyForm();
            tmpStrat.OpenStrategy = false;
            tmpStrat.Strategy = strategy;
            tmpStrat.ShowDialog();
            InitTreeView();
        }

        /// <summary>
        /// Reacts to tab changes in the performance viewer. Returning to the summary of the
        /// Instruments tab forces the instrument grid to rebuild. Leaving the chart clears the
        /// chart date from the caption.
        /// </summary>
        private void OnSelectedTabChangedDetails(object sender, EventArgs e)
        {
            if (tbcSummary.SelectedTab == tbpInstruments && performanceViewerControl.tbcPerformance.SelectedTab == performanceViewerControl.tbpSummary)
            {
                loadedInstruments = false;
                Display();
            }            
            else if (performanceViewerControl.tbcPerformance.SelectedTab != performanceViewerControl.tbpChart)
            {
                this.chartDate = string.Empty;
                UpdateCaption();
            }
            else if (performanceViewerControl.tbcPerformance.SelectedTab == performanceViewerControl.tbpChart)
            {
				ArrayList instruments = new ArrayList();

				// The chart branch acts only when the selected tree node is a single instrument.
				if (trvItems.SelectedNode != null && node2Object[trvItems.SelectedNode] is Instrument)
					instruments.Add((Instrument)node2Object[trvItems.SelectedNode]);

				if (instruments.Count == 0) return;

                bool needs2Reload = false;

				if(strategy != null)
				{
					foreach( StrategyBase strategyIter in strategy.Strategies)
					{
						// needs2Reload becomes true when any child strategy of the current run
						// trades that instrument.
						if (strategyIter.Instruments[0].IsEqual((Instrument)instruments[0])) needs2Reload = true;
                    }
				}

                if (!needs2Reload)
                {
						// If the instrument is not part of the run, a plain chart is loaded.
						// strategy is set to null around Init and LoadChart and then put back, and
						// loadedCharts records that the chart no longer shows the run's results.
						StrategyBase tmp = strategy;
						strategy = null;
						Init();
						LoadChart((Instrument)SelectedInstruments[0]);
						loadedCharts = true;
						strategy = tmp;

                        return;
                    }

				// If the instrument is part of the run and a plain chart replaced the results
				// earlier, the results are reloaded once and the flag is cleared.
				if (loadedCharts)
				{
					loadedCharts = false;
					LoadResults(strategy);
				}
            }
        }

        /// <summary>
        /// For a walk-forward run, the per-instrument detail tabs are hidden while the Instruments
        /// tab is shown and enabled otherwise. After redisplaying, the active row of the grid
        /// behind the current tab is shown again in the viewer.
        /// </summary>
        private void OnSelectedIndexChangedSummary(object sender, EventArgs e)
        {
            performanceViewerControl.ChartTab = (tbcSummary.SelectedTab != tbpInstruments) || strategy == null || strategy.BackTestMode != BackTestMode.WalkForward;
            performanceViewerControl.GraphsTab = (tbcSummary.SelectedTab != tbpInstruments) || strategy == null || strategy.BackTestMode != BackTestMode.WalkForward;
            performanceViewerControl.ExecutionsTab = (tbcSummary.SelectedTab != tbpInstruments) || strategy == null || strategy.BackTestMode != BackTestMode.WalkForward;
            performanceViewerControl.TradesTab = (tbcSummary.SelectedTab != tbpInstruments) || strategy == null || strategy.BackTestMode != BackTestMode.WalkForward;
            performanceViewerControl.PeriodsTab = (tbcSummary.SelectedTab != tbpInstruments) || strategy == null || strategy.BackTestMode != BackTestMode.WalkForward;
            performanceViewerControl.OrdersTab = (tbcSummary.SelectedTab != tbpInstruments) || strategy == null || strategy.BackTestMode != BackTestMode.WalkForward;
            Display();

            if (tbcSummary.SelectedTab == tbpInstruments && grdInstruments.ActiveRow != null)
                OnInstrumentsSelectionChangedNow((StrategyBase)row2Strategy[grdInstruments.ActiveRow]);
            else if (tbcSummary.SelectedTab == this.tbpOptimzer && grdOptimizer.ActiveRow != null)
                OnInstrumentsSelectionChangedNow((StrategyBase)row2Strategy[grdOptimizer.ActiveRow]);
            else if (tbcSummary.SelectedTab == this.tbpWalkForward && grdWalkForward.ActiveRow != null)
                OnInstrumentsSelectionChangedNow((StrategyBase)row2Strategy[grdWalkForward.ActiveRow]);
        }

        /// <summary>
        /// Makes the pane's current settings the default for this strategy type. In the backtest
        /// pane the parameters are cleared before SetDefault. The result is stored in name2Strategy
        /// under the type name, replacing any earlier entry.
        /// </summary>
        private void OnSetDefault(object sender, EventArgs e)
        {
            if (newStrategy.Strategy == null)
                return;

            if (ultraDockManager.ControlPanes[0].Text == "Backtest")
                newStrategy.Strategy.Parameters = null;
            newStrategy.Strategy.SetDefault();
            newStrategy.name2Strategy[newStrategy.Strategy.GetType().Name] = newStrategy.Strategy;
        }

        /// <summary>
        /// Opens the strategy of the active row in a separate performance window. The grid is
        /// picked by the current summary tab, and nothing happens when no grid matches.
        /// </summary>
        private void OnShowPerformanceViewer(object sender, EventArgs e)
        {
            NTGrid2 grd = null;

            if (tbcSummary.SelectedTab == tbpInstruments)
                grd = grdInstruments;
            else if (tbcSummary.SelectedTab == tbpOptimzer)
                grd = grdOptimizer;
            else if (tbcSummary.SelectedTab == tbpWalkForward)
                grd = grdWalkForward;

            if (grd == null)
                return;

            StrategyCollection strats = new StrategyCollection();

            if (grd.ActiveRow != null && row2Strategy.Contains(grd.ActiveRow))
            {
                StrategyBase s = (StrategyBase)row2Strategy[grd.ActiveRow];
                strats.Add(s);
                object o = grd.ActiveRow.Cells["Instrument"].Value;
                // The Instrument cell becomes the caption only when it holds a string; otherwise
                // the caption is empty.
                string tmpInstrument = o.GetType() == typeof(string) ? o as string : "";

                PerformanceForm performanceForm = new PerformanceForm();
                performanceForm.captionInstrument = tmpInstrument;
                performanceForm.performanceViewerControl.ChildStrategies = strats;
                performanceForm.performanceViewerControl.EndDate = s.BackTestTo;
                performanceForm.performanceViewerControl.MasterStrategy = s;
                performanceForm.performanceViewerControl.Performance = s.Performance;
                performanceForm.performanceViewerControl.StartDate = s.BackTestFrom;
                // Each detail tab is shown only for a row that is not the total row, and, in a
                // walk-forward run, only when the Instruments tab is not the one selected.
                performanceForm.performanceViewerControl.ChartTab = (s.Instruments[0] != totalInstrument) && ((tbcSummary.SelectedTab != tbpInstruments) || strategy == null || strategy.BackTestMode != BackTestMode.WalkForward);
                performanceForm.performanceViewerControl.GraphsTab = (s.Instruments[0] != totalInstrument) && ((tbcSummary.SelectedTab != tbpInstruments) || strategy == null || strategy.BackTestMode != BackTestMode.WalkForward);
                performanceForm.performanceViewerControl.ExecutionsTab = (s.Instruments[0] != totalInstrument) && ((tbcSummary.SelectedTab != tbpInstruments) || strategy == null || strategy.BackTestMode != BackTestMode.WalkForward);
                performanceForm.performanceViewerControl.TradesTab = (s.Instruments[0] != totalInstrument) && ((tbcSummary.SelectedTab != tbpInstruments) || strategy == null || strategy.BackTestMode != BackTestMode.WalkForward);
                performanceForm.performanceViewerControl.PeriodsTab = (s.Instruments[0] != totalInstrument) && ((tbcSummary.SelectedTab != tbpInstruments) || strategy == null || strategy.BackTestMode != BackTestMode.WalkForward);
                performanceForm.performanceViewerControl.OrdersTab = (s.Instruments[0] != totalInstrument) && ((tbcSummary.SelectedTab != tbpInstruments) || strategy == null || strategy.BackTestMode != BackTestMode.WalkForward);

                // The window is kept in subForms along with the analyzer's other child windows.
                subForms.Add(performanceForm);
                performanceForm.Show();
            }
            else
                MessageBox.Show("You need to select a row in order to open a new performance viewer", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Checks the pane's settings and starts the run. The To date must not be before From. In
        /// optimize mode, each int or double parameter needs Min ≤ Max and an Increment above 0;
        /// for example, Min 10 with Max 5 is rejected. The first failed check shows one message and
        /// stops.
        /// </summary>
        private void OnStrategiesPropertiesClick(object sender, EventArgs e)
        {
            if (newStrategy.Strategy.BackTestTo < newStrategy.Strategy.BackTestFrom)
            {
                MessageBox.Show("'From' date needs to be smaller than 'To' date.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            if (newStrategy.propertyOptimize)
            {
                foreach (Parameter param in newStrategy.Strategy.Parameters)
                {
                    if ((param.ParameterType.Equals(typeof(int)) || param.ParameterType.Equals(typeof(double)))
                        && !(param.Min <= param.Max))
                    {
                        MessageBox.Show("Parameter '" + param.Name + "': 'Max' value needs to be greater/equal 'Min' value.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }

                    if ((param.ParameterType.Equals(typeof(int)) || param.ParameterType.Equals(typeof(double)))
                        && !(param.Increment > 0))
                    {
                        MessageBox.Show("Parameter '" + param.Name + "': 'Increment' needs to be greater than 0.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                }
            }

            Init();

            btnOk.Enabled = false;
            // After the pane is flown in, the run is picked by the pane caption set by the button
            // handlers. If the caption matches none of the three, nothing runs.
            ultraDockManager.FlyIn();

            if (ultraDockManager.ControlPanes[0].Text == "Backtest")
                RunBackTest();
            else if (ultraDockManager.ControlPanes[0].Text == "Optimize")
                RunOptimizer();
            else if (ultraDockManager.ControlPanes[0].Text == "Walk Forward Optimization")
                RunWalkForward();
        }

        /// <summary>
        /// Lets the Delete key in the tree do the same as the delete command.
        /// </summary>
        private void OnTreeViewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
                OnDelete(sender, new EventArgs());
        }

        /// <summary>
        /// Changing the unit clears all three loaded flags, so Display rebuilds the instrument,
        /// optimizer and walk-forward grids in the new unit.
        /// </summary>
        private void OnUnitSelectedIndexChanged(object sender, EventArgs e)
        {
            performanceViewerControl.PerformanceUnit = (PerformanceUnit)cbxUnit.SelectedItem;
            this.loadedInstruments = false;
            this.loadedOptimizerResults = false;
            this.loadedWalkForwardResults = false;
            this.Display();
        }  

        /// <summary>
        /// Same preparation as OnOptimizerButton, but with the walk-forward flag set and the "Walk
        /// Forward Optimization" caption, which OnStrategiesPropertiesClick maps to RunWalkForward.
        /// </summary>
        private void OnWalkForwardButton(object sender, EventArgs e)
        {
            if (!CheckSubForms())
                return;

            newStrategy.propertyBacktest = true;
            newStrategy.propertyBacktestAccount = true;
            newStrategy.propertyOnChart = false;
            newStrategy.propertyOptimize = true;
            newStrategy.propertySelectAccount = false;
            newStrategy.propertySelectedInstruments = trvItems.SelectedNode != null && trvItems.SelectedNode.Text == this.onTheFly ? 0 : SelectedInstruments.Count;
            newStrategy.propertyUp2CurrentDate = false;
            newStrategy.propertyWalkForward = true;

            btnOk.Text = "Run Walk Forward Optimization";

            newStrategy.Strategy = newStrategy.Strategy;

            ultraDockManager.ControlPanes[0].Text = "Walk Forward Optimization";
            if (!ultraDockManager.ControlPanes[0].Pinned)
                ultraDockManager.ControlPanes[0].Flyout();
        }

        #region IPerformanceUnitProvider implementation

        /// <summary>
        /// Unboxes the combo's selected unit. It depends on OnLoad having filled and selected the
        /// combo, since an empty selection cannot be cast to the enum.
        /// </summary>
        public PerformanceUnit PerformanceUnit
        {
            get { return (PerformanceUnit) cbxUnit.SelectedItem; }
        }
		#endregion

		#endregion
	}
}
