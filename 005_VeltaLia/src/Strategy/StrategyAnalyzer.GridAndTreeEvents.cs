/*
 * Event handlers for the strategy analyzer form's result grids, item tree, buttons, context menu
 * and closing. Three grid-layout handlers set display formats and hide columns on the first band
 * of the instruments, optimizer and walk-forward grids. The tree handlers read node2Object, which
 * maps tree nodes to the objects they show: strings starting with '.' are saved backtest results,
 * and Instrument values get a chart or an activated grid row. The button handlers configure the
 * shared newStrategy settings panel, delete strategy source files along with their stored results
 * and then rebuild the custom assembly, or open sub-dialogs. The closing handler asks before
 * closing visible sub forms, then resets the analysis state and unregisters the form's message
 * filter.
 */
namespace VeltaLia.Strategy
{
    #region Using declarations
	
	using System;
	using System.CodeDom.Compiler;
	using System.Collections;
	using System.Data;
	using System.IO;
	using System.Windows.Forms;
	using Infragistics.Win.UltraWinGrid;
	using Infragistics.Win.UltraWinTree;
	using VeltaLia.Cbi;
	using VeltaLia.Code;
	using VeltaLia.Data;
	using VeltaLia.Gui;
	
    #endregion

	public partial class StrategyAnalyzer : System.Windows.Forms.Form, VeltaLia.Gui.IWorkspacePersistance, System.Windows.Forms.IMessageFilter, VeltaLia.Data.IHotKeyProcessor, IPerformanceUnitProvider
	{
		#region Methods

		/// <summary>
		/// Runs after the instruments grid's layout is initialized and formats and hides columns of
		/// its first band, looked up by caption text, so these keys must match the column names of
		/// the bound data. "$#,##0.00" shows 1234.5 as $1,234.50, "p" shows a fraction as a
		/// percentage (0.25 as about 25 %), and "f2" keeps two decimals (1.234 as 1.23).
		/// </summary>
		private void OnAfterInitializeLayoutInstrument(object sender, EventArgs e)
		{
			grdInstruments.DisplayLayout.Bands[0].Columns["Total Net Profit"].Format							= "$#,##0.00";
			grdInstruments.DisplayLayout.Bands[0].Columns["Gross Profit"].Format								= "$#,##0.00";
			grdInstruments.DisplayLayout.Bands[0].Columns["Gross Loss"].Format									= "$#,##0.00";
			grdInstruments.DisplayLayout.Bands[0].Columns["Cumulative Profit"].Format							= "$#,##0.00";
			grdInstruments.DisplayLayout.Bands[0].Columns["Commission"].Format									= "$#,##0.00";
			grdInstruments.DisplayLayout.Bands[0].Columns["Largest Winning Trade"].Format						= "$#,##0.00";
			grdInstruments.DisplayLayout.Bands[0].Columns["Largest Losing Trade"].Format						= "$#,##0.00";
			grdInstruments.DisplayLayout.Bands[0].Columns["Percent Profitable"].Format							= "p";
			grdInstruments.DisplayLayout.Bands[0].Columns["Profit Factor"].Format								= "f2";
			grdInstruments.DisplayLayout.Bands[0].Columns["Sharpe Ratio"].Format								= "f2";
			grdInstruments.DisplayLayout.Bands[0].Columns["Max. Time to Recover"].Format						= "f2";
			grdInstruments.DisplayLayout.Bands[0].Columns["Ratio avg. Win / avg. Loss"].Format					= "p";

			// Hiding keeps these columns in the band; only their display is switched off, and
			// columns not named here keep their default visibility. Unlike the optimizer and
			// walk-forward grids, this grid also hides Parameters.
			grdInstruments.DisplayLayout.Bands[0].Columns["Parameters"].Hidden								= true;
			grdInstruments.DisplayLayout.Bands[0].Columns["Sharpe Ratio"].Hidden							= true;
			grdInstruments.DisplayLayout.Bands[0].Columns["Commission"].Hidden								= true;
			grdInstruments.DisplayLayout.Bands[0].Columns["# of Winning Trades"].Hidden						= true;
			grdInstruments.DisplayLayout.Bands[0].Columns["# of Losing Trades"].Hidden						= true;
			grdInstruments.DisplayLayout.Bands[0].Columns["Average Trade"].Hidden							= true;
			grdInstruments.DisplayLayout.Bands[0].Columns["Average Winning Trade"].Hidden 					= true;
			grdInstruments.DisplayLayout.Bands[0].Columns["Average Losing Trade"].Hidden 					= true;
			grdInstruments.DisplayLayout.Bands[0].Columns["Ratio avg. Win / avg. Loss"].Hidden				= true;
			grdInstruments.DisplayLayout.Bands[0].Columns["Max. conseq. Winners"].Hidden					= true;
			grdInstruments.DisplayLayout.Bands[0].Columns["Max. conseq. Losers"].Hidden						= true;
			grdInstruments.DisplayLayout.Bands[0].Columns["Largest Winning Trade"].Hidden					= true;
			grdInstruments.DisplayLayout.Bands[0].Columns["Largest Losing Trade"].Hidden					= true;
			grdInstruments.DisplayLayout.Bands[0].Columns["# of Trades per Day"].Hidden						= true;
			grdInstruments.DisplayLayout.Bands[0].Columns["Avg. Time in Market"].Hidden						= true;
			grdInstruments.DisplayLayout.Bands[0].Columns["Profit per Month"].Hidden						= true;
			grdInstruments.DisplayLayout.Bands[0].Columns["Max. Time to Recover"].Hidden					= true;
			grdInstruments.DisplayLayout.Bands[0].Columns["Average MAE"].Hidden								= true;
			grdInstruments.DisplayLayout.Bands[0].Columns["Average MFE"].Hidden								= true;
			grdInstruments.DisplayLayout.Bands[0].Columns["Average ETD"].Hidden								= true;
		}

		/// <summary>
		/// Same formats and hidden columns as the instruments grid, plus the From and To columns,
		/// which get the general "G" format (for date-time values: the date followed by the long
		/// time) and are then hidden as well.
		/// </summary>
		private void OnAfterInitializeLayoutOptimizer(object sender, EventArgs e)
		{
			grdOptimizer.DisplayLayout.Bands[0].Columns["Total Net Profit"].Format								= "$#,##0.00";
			grdOptimizer.DisplayLayout.Bands[0].Columns["Gross Profit"].Format									= "$#,##0.00";
			grdOptimizer.DisplayLayout.Bands[0].Columns["Gross Loss"].Format									= "$#,##0.00";
			grdOptimizer.DisplayLayout.Bands[0].Columns["Cumulative Profit"].Format								= "$#,##0.00";
			grdOptimizer.DisplayLayout.Bands[0].Columns["Commission"].Format									= "$#,##0.00";
			grdOptimizer.DisplayLayout.Bands[0].Columns["Largest Winning Trade"].Format							= "$#,##0.00";
			grdOptimizer.DisplayLayout.Bands[0].Columns["Largest Losing Trade"].Format							= "$#,##0.00";
			grdOptimizer.DisplayLayout.Bands[0].Columns["Percent Profitable"].Format							= "p";
			grdOptimizer.DisplayLayout.Bands[0].Columns["From"].Format											= "G";
			grdOptimizer.DisplayLayout.Bands[0].Columns["To"].Format											= "G";
			grdOptimizer.DisplayLayout.Bands[0].Columns["Profit Factor"].Format									= "f2";
			grdOptimizer.DisplayLayout.Bands[0].Columns["Sharpe Ratio"].Format									= "f2";
			grdOptimizer.DisplayLayout.Bands[0].Columns["Max. Time to Recover"].Format							= "f2";
			grdOptimizer.DisplayLayout.Bands[0].Columns["Ratio avg. Win / avg. Loss"].Format					= "p";

			grdOptimizer.DisplayLayout.Bands[0].Columns["From"].Hidden											= true;
			grdOptimizer.DisplayLayout.Bands[0].Columns["To"].Hidden											= true;
			grdOptimizer.DisplayLayout.Bands[0].Columns["Sharpe Ratio"].Hidden									= true;
			grdOptimizer.DisplayLayout.Bands[0].Columns["Commission"].Hidden									= true;
			grdOptimizer.DisplayLayout.Bands[0].Columns["# of Winning Trades"].Hidden							= true;
			grdOptimizer.DisplayLayout.Bands[0].Columns["# of Losing Trades"].Hidden							= true;
			grdOptimizer.DisplayLayout.Bands[0].Columns["Average Trade"].Hidden									= true;
			grdOptimizer.DisplayLayout.Bands[0].Columns["Average Winning Trade"].Hidden 						= true;
			grdOptimizer.DisplayLayout.Bands[0].Columns["Average Losing Trade"].Hidden 							= true;
			grdOptimizer.DisplayLayout.Bands[0].Columns["Ratio avg. Win / avg. Loss"].Hidden					= true;
			grdOptimizer.DisplayLayout.Bands[0].Columns["Max. conseq. Winners"].Hidden							= true;
			grdOptimizer.DisplayLayout.Bands[0].Columns["Max. conseq. Losers"].Hidden							= true;
			grdOptimizer.DisplayLayout.Bands[0].Columns["Largest Winning Trade"].Hidden							= true;
			grdOptimizer.DisplayLayout.Bands[0].Columns["Largest Losing Trade"].Hidden							= true;
			grdOptimizer.DisplayLayout.Bands[0].Columns["# of Trades per Day"].Hidden							= true;
			grdOptimizer.DisplayLayout.Bands[0].Columns["Avg. Time in Market"].Hidden							= true;
			grdOptimizer.DisplayLayout.Bands[0].Columns["Profit per Month"].Hidden								= true;
			grdOptimizer.DisplayLayout.Bands[0].Columns["Max. Time to Recover"].Hidden							= true;
			grdOptimizer.DisplayLayout.Bands[0].Columns["Average MAE"].Hidden									= true;
			grdOptimizer.DisplayLayout.Bands[0].Columns["Average MFE"].Hidden									= true;
			grdOptimizer.DisplayLayout.Bands[0].Columns["Average ETD"].Hidden									= true;
		}

		/// <summary>
		/// Same formats as the optimizer grid, but From and To are not in the hidden list, so this
		/// grid shows them, unlike the other two.
		/// </summary>
		private void OnAfterInitializeLayoutWalkForward(object sender, EventArgs e)
		{
			grdWalkForward.DisplayLayout.Bands[0].Columns["Total Net Profit"].Format							= "$#,##0.00";
			grdWalkForward.DisplayLayout.Bands[0].Columns["Gross Profit"].Format								= "$#,##0.00";
			grdWalkForward.DisplayLayout.Bands[0].Columns["Gross Loss"].Format									= "$#,##0.00";
			grdWalkForward.DisplayLayout.Bands[0].Columns["Cumulative Profit"].Format							= "$#,##0.00";
			grdWalkForward.DisplayLayout.Bands[0].Columns["Commission"].Format									= "$#,##0.00";
			grdWalkForward.DisplayLayout.Bands[0].Columns["Largest Winning Trade"].Format						= "$#,##0.00";
			grdWalkForward.DisplayLayout.Bands[0].Columns["Largest Losing Trade"].Format						= "$#,##0.00";
			grdWalkForward.DisplayLayout.Bands[0].Columns["Percent Profitable"].Format							= "p";
			grdWalkForward.DisplayLayout.Bands[0].Columns["From"].Format										= "G";
			grdWalkForward.DisplayLayout.Bands[0].Columns["To"].Format											= "G";
			grdWalkForward.DisplayLayout.Bands[0].Columns["Profit Factor"].Format								= "f2";
			grdWalkForward.DisplayLayout.Bands[0].Columns["Sharpe Ratio"].Format								= "f2";
			grdWalkForward.DisplayLayout.Bands[0].Columns["Max. Time to Recover"].Format						= "f2";
			grdWalkForward.DisplayLayout.Bands[0].Columns["Ratio avg. Win / avg. Loss"].Format					= "p";

			grdWalkForward.DisplayLayout.Bands[0].Columns["Sharpe Ratio"].Hidden								= true;
			grdWalkForward.DisplayLayout.Bands[0].Columns["Commission"].Hidden									= true;
			grdWalkForward.DisplayLayout.Bands[0].Columns["# of Winning Trades"].Hidden							= true;
			grdWalkForward.DisplayLayout.Bands[0].Columns["# of Losing Trades"].Hidden							= true;
			grdWalkForward.DisplayLayout.Bands[0].Columns["Average Trade"].Hidden								= true;
			grdWalkForward.DisplayLayout.Bands[0].Columns["Average Winning Trade"].Hidden 						= true;
			grdWalkForward.DisplayLayout.Bands[0].Columns["Average Losing Trade"].Hidden 						= true;
			grdWalkForward.DisplayLayout.Bands[0].Columns["Ratio avg. Win / avg. Loss"].Hidden					= true;
			grdWalkForward.DisplayLayout.Bands[0].Columns["Max. conseq. Winners"].Hidden						= true;
			grdWalkForward.DisplayLayout.Bands[0].Columns["Max. conseq. Losers"].Hidden							= true;
			grdWalkForward.DisplayLayout.Bands[0].Columns["Largest Winning Trade"].Hidden						= true;
			grdWalkForward.DisplayLayout.Bands[0].Columns["Largest Losing Trade"].Hidden						= true;
			grdWalkForward.DisplayLayout.Bands[0].Columns["# of Trades per Day"].Hidden							= true;
			grdWalkForward.DisplayLayout.Bands[0].Columns["Avg. Time in Market"].Hidden							= true;
			grdWalkForward.DisplayLayout.Bands[0].Columns["Profit per Month"].Hidden							= true;
			grdWalkForward.DisplayLayout.Bands[0].Columns["Max. Time to Recover"].Hidden						= true;
			grdWalkForward.DisplayLayout.Bands[0].Columns["Average MAE"].Hidden									= true;
			grdWalkForward.DisplayLayout.Bands[0].Columns["Average MFE"].Hidden									= true;
			grdWalkForward.DisplayLayout.Bands[0].Columns["Average ETD"].Hidden									= true;
		}

		/// <summary>
		/// Runs after a tree node is selected: it updates the button states and the settings panel,
		/// then either loads saved results or shows the selected instrument.
		/// </summary>
		private void OnAfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			// Edit needs a selected strategy or instrument; Delete needs a selected strategy or
			// backtest result, the same rules the context menu applies to its items 5 and 6.
			btnEdit.Enabled	= (SelectedStrategies.Count > 0 || SelectedInstruments.Count > 0);
			btnDelete.Enabled = (SelectedStrategies.Count > 0 || SelectedBackTestResults.Count > 0);

			// The count is forced to 0 when the selected node's text equals onTheFly, and
			// otherwise is the number of selected instruments; a null selection also takes the
			// count.
			newStrategy.propertySelectedInstruments = (trvItems.SelectedNode == null || trvItems.SelectedNode.Text != onTheFly ? SelectedInstruments.Count : 0);
			newStrategy.Strategy = newStrategy.Strategy;

			// A mapped string beginning with '.' marks a saved result, and the text after the dot
			// is the name to load, so ".Run1" loads "Run1". The Length check keeps an empty string
			// from being indexed.
			if (node2Object[e.Node] is string && ((string) node2Object[e.Node]).Length > 0 && ((string) node2Object[e.Node])[0] == '.'){
				SaveStrategyForm form = new SaveStrategyForm();
				form.LoadResults(((string) node2Object[e.Node]).Substring(1));
				// The loaded strategy is flagged as results-only before it is handed to
				// LoadResults.
				form.Strategy.resultsOnly = true;
				
				LoadResults(form.Strategy);
			}

			else if (performanceViewerControl.tbcPerformance.SelectedTab == performanceViewerControl.tbpChart && node2Object[e.Node] is Instrument){
				Instrument instrument = node2Object[e.Node] as Instrument;
				StrategyBase previousStrategy;

				bool found = false;

				// found becomes true when any sub-strategy's first instrument has the same Id;
				// with no current strategy it stays false. The loop does not stop at the first
				// match.
				if (strategy != null)
					foreach (StrategyBase s in strategy.Strategies){
						if (s.Instruments[0].Id == instrument.Id) found = true;
					}

				// For an instrument not in the current run, the current strategy is set aside
				// while Init and LoadChart run with it null, then put back, so the field is
				// unchanged when the handler returns.
				if (!found){
					previousStrategy = strategy;
					strategy = null;

					Init();
					LoadChart(instrument);
					
					captionInstrument = instrument.FullName;

					strategy = previousStrategy;
				}else{
					// With the browser hidden, the first sub-strategy is passed to the selection
					// handler; otherwise the matching grid row is activated, but only while the
					// instruments tab is selected.
					if (!BrowserVisible)
						OnInstrumentsSelectionChangedNow(strategy.Strategies[0]);
					else{
						if (tbcSummary.SelectedTab == tbpInstruments){
							
							// Every mapped row is deactivated first, so at most one row ends up
							// active after the search below.
							foreach (DictionaryEntry dictionaryEntry in row2Strategy)
								(dictionaryEntry.Key as UltraGridRow).Activated = false;

							// A row qualifies when its strategy's first instrument matches and its
							// Description equals the instruments grid's ToString() text; break
							// keeps only the first such row.
							foreach (DictionaryEntry dictionaryEntry in row2Strategy)
								if ((dictionaryEntry.Value as StrategyBase).Instruments[0].Id == instrument.Id && (dictionaryEntry.Key as UltraGridRow).Description == grdInstruments.ToString()){
									(dictionaryEntry.Key as UltraGridRow).Activated = true;
									break;
								}
						}
					}
				}
			}
		}

		/// <summary>
		/// Switches the shared settings panel to backtest mode and brings its pane into view.
		/// </summary>
		private void OnBackTestButton(object sender, EventArgs e)
		{
			// Nothing changes when CheckSubForms returns false.
			if (!CheckSubForms()) return;

			// Only the backtest and backtest-account options are on; chart, optimize, account
			// selection, up-to-current-date and walk-forward are all off.
			newStrategy.propertyBacktest							= true;
			newStrategy.propertyBacktestAccount						= true;
			newStrategy.propertyOnChart								= false;
			newStrategy.propertyOptimize							= false;
			newStrategy.propertySelectAccount						= false;
			newStrategy.propertySelectedInstruments					= (trvItems.SelectedNode == null || trvItems.SelectedNode.Text != onTheFly ? SelectedInstruments.Count : 0);
			newStrategy.propertyUp2CurrentDate						= false;
			newStrategy.propertyWalkForward							= false;

			btnOk.Text				= "Run Backtest";
			newStrategy.Strategy	= newStrategy.Strategy;
			ultraDockManager.ControlPanes[0].Text = "Backtest";

			// An unpinned pane is collapsed, so it is flown out to show the settings; a pinned
			// pane is already visible.
			if (!ultraDockManager.ControlPanes[0].Pinned)
				ultraDockManager.ControlPanes[0].Flyout();
		}

		/// <summary>
		/// Handles the form closing: it asks before closing visible sub forms, then tears down the
		/// analysis state.
		/// </summary>
		private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// accept is true when at least one sub form is visible; only then is the user asked.
			bool accept		= false;
			
			foreach (Form subform in subForms)
				if (subform.Visible)
					accept = true;

			// These resets run before the prompt, so pendingThreads and the backtest queue are
			// cleared even when the user cancels the close.
			pendingThreads = 0;
			instruments2Backtest.Clear();
			
			// The second button (No) is the default; answering No cancels the close and leaves the
			// sub forms open.
			if (accept && MessageBox.Show("Any open sub form to this Strategy Analyzer form will be closed as well. Do you want to proceed?", "Close Strategy Analyzer", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2) == DialogResult.No){
				e.Cancel = true;
				return;
			}

			foreach (Form subform in subForms)
				if (subform.Visible)
					subform.Close();

			// Clearing strategy before Init, then emptying the performance viewer, leaves no
			// analysis loaded.
			strategy = null;
			Init();
			performanceViewerControl.Clear();

			// A processing label in the report panel is taken to mean work is in progress, and it
			// is aborted through the global Progress only when that object is a Progress.
			if (pnlReport.Controls.Contains(lblProcessing) && VeltaLia.Gui.Globals.Progress is Progress)
				(VeltaLia.Gui.Globals.Progress as Progress).OnAbort(this, new EventArgs());

			// Unregisters this form as an application message filter (it implements
			// IMessageFilter), so it stops receiving messages after closing.
			Application.RemoveMessageFilter(this);
		}

		/// <summary>
		/// Sets each tree context-menu item's enabled state from the current selection and
		/// connection state. Items are addressed by position, so reordering the menu means changing
		/// these indices.
		/// </summary>
		private void OnContextMenuPopup(object sender, System.EventArgs e)
		{
			bool accept = false;

			// The global connection list is locked while it is enumerated; a Connected or
			// ConnectionLost connection counts as available.
			lock (VeltaLia.Cbi.Globals.Connections){
				foreach (Connection connection in VeltaLia.Cbi.Globals.Connections)
					if (connection.Status == ConnectionStatus.Connected || connection.Status == ConnectionStatus.ConnectionLost)
						accept = true;
			}
			
			// Items 0 to 2 need selected instruments or the on-the-fly node to be selected.
			if (SelectedInstruments.Count == 0 && (trvItems.SelectedNode == null || trvItems.SelectedNode != onTheFlyNode)){
				trvItems.ContextMenu.MenuItems[0].Enabled	= false;
				trvItems.ContextMenu.MenuItems[1].Enabled	= false;
				trvItems.ContextMenu.MenuItems[2].Enabled	= false;
			}else{
				trvItems.ContextMenu.MenuItems[0].Enabled	= true;
				trvItems.ContextMenu.MenuItems[1].Enabled	= true;
				trvItems.ContextMenu.MenuItems[2].Enabled	= true;
			}

			// Item 4 is enabled only on the "Strategies" node; item 8 needs both selected
			// instruments and an available connection.
			trvItems.ContextMenu.MenuItems[4].Enabled		= (trvItems.SelectedNode != null && trvItems.SelectedNode.Text == "Strategies");
			trvItems.ContextMenu.MenuItems[5].Enabled		= (SelectedStrategies.Count > 0 || SelectedInstruments.Count > 0);
			trvItems.ContextMenu.MenuItems[6].Enabled		= (SelectedStrategies.Count > 0 || SelectedBackTestResults.Count > 0);
			trvItems.ContextMenu.MenuItems[8].Enabled		= (SelectedInstruments.Count > 0 && accept);
		}

		/// <summary>
		/// Rebuilds the tree after the custom assembly compiles, so the strategy list reflects the
		/// new build.
		/// </summary>
		private void OnCustomAssemblyCompiled(object sender, System.EventArgs e)
		{
			InitTreeView();
		}
		
		/// <summary>
		/// Deletes the selected strategies, each with its saved results and followed by a rebuild
		/// of the custom assembly, then the selected backtest results. A No answer, a failed delete
		/// or a build error returns at once and skips everything after it.
		/// </summary>
		private void OnDelete(object sender, System.EventArgs e)
		{
			if (SelectedStrategies.Count > 0){
				foreach (string strategy in SelectedStrategies){
					FileInfo file	= new FileInfo(strategy);
					// The name drops every ".cs" and "@" anywhere in the file name, so
					// "@Sample.cs" yields "Sample".
					string strategyName = file.Name.Replace(".cs", string.Empty).Replace("@", string.Empty);
					
					// Deletion is allowed when a user copy exists or no "@" copy exists in the
					// install directory; a strategy found only as an install-dir "@" file counts
					// as a system strategy.
					if (File.Exists(VeltaLia.Cbi.Core.UserDataDir + @"\bin\Custom\Strategy\" + strategyName + ".cs")
						|| !File.Exists(VeltaLia.Cbi.Core.InstallDir + @"\bin\Custom\Strategy\@" + strategyName + ".cs")){
						if (MessageBox.Show("Are you sure you want to delete strategy '" + strategyName + "'?", "Delete Strategy", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) != DialogResult.Yes)
							return;

						ArrayList resultsStrategies = new ArrayList();
						
						lock (VeltaLia.Db.Globals.Engine){							
							// Looks up stored strategies of category 3 whose class name is this
							// strategy, with single quotes doubled so the name stays one SQL
							// literal. The names are collected under the engine lock and deleted
							// after it is released.
							foreach (DataRow dataRow in  VeltaLia.Db.Globals.Engine.GetDataSet("select name from nt_strategy where classname = 'VeltaLia.Strategy." + strategyName.Replace("'", "''") + "' and category = 3").Tables[0].Rows)
								resultsStrategies.Add(dataRow[0]);
						}
						
						foreach (string name in resultsStrategies)
							SaveStrategyForm.DeleteNow(name, true);
						
						try{
							// File.Delete does not throw when the file is absent, so a strategy
							// with no user copy still reaches the rebuild.
							File.Delete(VeltaLia.Cbi.Core.UserDataDir + @"\bin\Custom\Strategy\" + strategyName + ".cs");
						}catch (Exception e1){
							MessageBox.Show("Unable to delete strategy '" + strategyName + "': " + e1.Message, "Delete Strategy", MessageBoxButtons.OK, MessageBoxIcon.Error);
							return;
						}
						
						// Rebuilds the custom assembly without the deleted file; on errors only
						// the first one is opened in a new editor, and the handler stops.
						CompilerResults results = Compiler.Compile(false, false, null);
						
						if (results.Errors.Count > 0){
							MessageBox.Show("Error on building the custom assembly", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
							
							Editor editor	= new Editor();
							editor.CompilerResults = results;
							editor.Show();
							editor.SetError(new CodeError(results.Errors[0].ErrorText, results.Errors[0].FileName, results.Errors[0].Line, results.Errors[0].Column, false), true);
							return;
						}
					}else{
						MessageBox.Show("You can't delete this system strategy.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
						return;
					}
				}
			}
		
			// The second button (No) is the default. Each result name has its leading '.' marker
			// removed before deletion, and the tree is rebuilt afterwards.
			if (SelectedBackTestResults.Count > 0 && (MessageBox.Show("Are you sure you want to delete the selected backtest results?", "Delete Backtest Results", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)){
				foreach (string result in SelectedBackTestResults)
					SaveStrategyForm.DeleteNow(result.Substring(1), true);

				InitTreeView();
			}
		}

		/// <summary>
		/// Runs both handlers in turn, so a double click edits the selected item and also loads the
		/// selected results.
		/// </summary>
		private void OnDoubleClick(object sender, System.EventArgs e)
		{
			OnEdit(sender, e);
			OnLoadResults(sender, e);
		}
	
		/// <summary>
		/// Does nothing without selected instruments; otherwise it opens a modal download dialog
		/// for them.
		/// </summary>
		private void OnDownLoad(object sender, EventArgs e)
		{
			if (SelectedInstruments.Count == 0) return;
			
			new DownLoadForm{instruments = SelectedInstruments}.ShowDialog();
		}
		#endregion
	}
}
