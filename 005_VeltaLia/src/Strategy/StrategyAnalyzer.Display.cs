/*
 * Displays the strategy analyzer's results. Init disposes and clears the previous run's strategies
 * and resets the loaded flags. LoadResults then sorts a loaded strategy's children into
 * instrument, optimizer and walk-forward lists, and Display fills the summary grid of the selected
 * tab the first time that tab is shown. Each grid row is mapped to its strategy in row2Strategy,
 * and OnAfterGridRowActivate reads that map to copy the row's settings onto the master strategy
 * and show its performance. The file also rebuilds the navigation tree from instrument lists,
 * strategy source files and saved strategies, and loads chart bars for an instrument.
 */
#region Using declarations
using System;
using System.Windows.Forms;
using VeltaLia.Cbi;
using VeltaLia.Data;
using System.ComponentModel;
using System.Drawing;
using System.Collections;
using System.Data;
using System.Drawing.Design;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using Infragistics.Win;
using Infragistics.Win.UltraWinDataSource;
using Infragistics.Win.UltraWinDock;
using Infragistics.Win.UltraWinGrid;
using Infragistics.Win.UltraWinTree;
using VeltaLia.Db;
using VeltaLia.Gui;
using VeltaLia.Gui.Chart;
using VeltaLia.Gui.Grid;
using ICSharpCode.SharpZipLib.Zip;
using Infragistics.Shared;
#endregion

namespace VeltaLia.Strategy
{
	/// <summary>
	/// Strategy Analyzer form.
	/// </summary>
	public partial class StrategyAnalyzer : Form, IWorkspacePersistance, IMessageFilter, IHotKeyProcessor, IPerformanceUnitProvider
	{
		#region Init

		/// <summary>
		/// Builds a combined "total" strategy only when there are at least two instrument
		/// strategies. It clones the first one and points its first instrument and position at
		/// totalInstrument. It then merges the performance of every listed strategy in
		/// CompareStrategy order and appends the result to instrumentStrategies.
		/// </summary>
		private void AddTotalStrategy()
		{
			if (instrumentStrategies.Count <= 1) return;

			ArrayList sortedStrategies = new ArrayList();

			StrategyBase mergedStrategy = (StrategyBase) this.instrumentStrategies[0].Clone();
			if (mergedStrategy == null) return; // fatal, really shouldnt happen
			// Display and OnAfterGridRowActivate recognise the total row by this totalInstrument
			// reference.
			mergedStrategy.Instruments[0] = mergedStrategy.Positions[0].Instrument = totalInstrument;

			foreach (StrategyBase instrumentStrategy in instrumentStrategies)
				sortedStrategies.Add(instrumentStrategy);

			sortedStrategies.Sort(new CompareStrategy());

			foreach (StrategyBase instrumentStrategy in sortedStrategies)
				mergedStrategy.MergePerformance(instrumentStrategy);

			mergedStrategy.OptimizationType.Strategy = null;
			this.instrumentStrategies.Add(mergedStrategy);
		}

		/// <summary>
		/// Each Dispose is wrapped on its own, so a failing strategy is logged and the rest are
		/// still disposed. The master strategy itself is disposed only when it came from
		/// LoadResults (strategyFromResults); otherwise the reference is simply dropped.
		/// </summary>
		private void Init()
		{
			foreach(StrategyBase st2Del in instrumentStrategies)
			{
				try{st2Del.Dispose();}
				catch(Exception e){LogEventArgs.ProcessEventArgs(new LogEventArgs("Error on calling 'Dispose' method for strategy '" + st2Del.GetType().Name + "': " + e.Message, LogLevel.Error, LogCategory.Strategy));}
			}
			if(strategy != null)
			{
				foreach(StrategyBase st2Del in strategy.Strategies)
				{
					try{st2Del.Dispose();}	
					catch(Exception e){LogEventArgs.ProcessEventArgs(new LogEventArgs("Error on calling 'Dispose' method for strategy '" + st2Del.GetType().Name + "': " + e.Message, LogLevel.Error, LogCategory.Strategy));}
				}
				strategy.Strategies.Clear();

				if(strategyFromResults)
				{
					try{strategy.Dispose();}
					catch(Exception e){LogEventArgs.ProcessEventArgs(new LogEventArgs("Error on calling 'Dispose' method for strategy '" + strategy.GetType().Name + "': " + e.Message, LogLevel.Error, LogCategory.Strategy));}
				}

				strategy = null;
			}

			// Clearing the lists and resetting the loaded flags makes the next Display repopulate
			// every grid from scratch.
			instrumentStrategies.Clear();
			optimizerStrategies.Clear();
			row2Strategy.Clear();
			subForms.Clear();
			walkforwardStrategies.Clear();

			lastSelected			= null;
			loadedCharts			= false;
			loadedInstruments		= false;
			loadedOptimizerResults	= false;
			loadedWalkForwardResults= false;
			strategyFromResults		= false;
			selectedInstruments		= SelectedInstruments;
		}
		#endregion

		#region Strategy Grid

		/// <summary>
		/// Returns the instrument full name, back-test start and end, display parameters and mode
		/// joined by "|". A null argument means the master strategy. When no master strategy is
		/// loaded the result is an empty string, even if an argument is given.
		/// </summary>
		private string GetKey(StrategyBase strategyTmp)
		{
			StrategyBase cmpStrategy = strategyTmp;
			if(strategy == null)
				return string.Empty;
			
			if(strategyTmp == null)
				cmpStrategy = strategy;
						
			return cmpStrategy.Instruments[0].FullName + "|" + cmpStrategy.BackTestFrom + "|" + cmpStrategy.BackTestTo + "|" + cmpStrategy.DisplayParameters + "|" + cmpStrategy.BackTestMode;
		}

		/// <summary>
		/// Returns early for a null row, a row not in row2Strategy, or the row that is already
		/// shown (lastSelected), so re-activating a row does no work.
		/// </summary>
		private void OnAfterGridRowActivate(object sender, EventArgs e)
		{
			UltraGridRow activeRow = (sender as NTGrid2).ActiveRow;
			if(activeRow == null || !row2Strategy.Contains(activeRow) || lastSelected == activeRow)
				return;

			StrategyBase		rowStrategy		= (StrategyBase) row2Strategy[activeRow];
			StrategyCollection	childStrategies	= new StrategyCollection();
			childStrategies.Add(rowStrategy);

			// The master's bars-period value is overridden only for optimizer rows that optimize
			// the data series, and it is put back at the end of the method.
			int barsPeriodValue = strategy.BarsPeriod.Value;
			if(rowStrategy.OptimizeDataSeries && rowStrategy.BackTestMode == BackTestMode.Optimizer)
				strategy.BarsPeriod.Value = (int) rowStrategy.BarsPeriodParameter.Value;

			// Copies the row strategy's parameter values onto the master's parameters of the same
			// name. A property counts only if it is readable and writable, is not marked
			// non-browsable, and its first Category attribute passes
			// GridCategoryAttribute.IsParameterAttribute.
			foreach(PropertyInfo property in rowStrategy.GetType().GetProperties())
			{
				if(!property.CanRead || !property.CanWrite)
					continue;

				Attribute browsable = Attribute.GetCustomAttribute(property, typeof(BrowsableAttribute), false);
				if(browsable != null && !((BrowsableAttribute) browsable).Browsable)
					continue;

				Attribute[] categories = Attribute.GetCustomAttributes(property, typeof(CategoryAttribute), false);
				if(categories.Length == 0 || !GridCategoryAttribute.IsParameterAttribute(categories[0]))
					continue;

				foreach(Parameter parameter in strategy.Parameters)
				{
					if(parameter.Name != property.Name)
						continue;

					// The first successful assignment ends the search. A failed read is logged and
					// the search goes on with any later parameter of the same name.
					try
					{
						parameter.Value = property.GetValue(rowStrategy, null);
						break;
					}
					catch(Exception exp)
					{
						LogEventArgs.ProcessEventArgs(new LogEventArgs("Error on getting property '" + property.Name + "' for strategy '" + rowStrategy.Name + "/" + rowStrategy.Id + "': " + exp.Message, LogLevel.Error, LogCategory.Strategy));
					}
				}
			}

			strategy.BarsPeriodParameter.Value = rowStrategy.BarsPeriodParameter.Value;

			// For a disposed row strategy the viewer is put in manage mode. The detail tabs are
			// hidden for the total row, and also on the instruments tab when the master run is a
			// walk-forward.
			if(rowStrategy.Disposed)
			{
				performanceViewerControl.ChildStrategies	= childStrategies;
				performanceViewerControl.EndDate			= rowStrategy.BackTestTo;
				performanceViewerControl.MasterStrategy		= strategy;
				performanceViewerControl.Performance		= rowStrategy.Performance;
				// On the walk-forward tab the start is pushed past the optimization window:
				// BackTestFrom at day D with OptimizationPeriod 30 is shown from day D+30.
				performanceViewerControl.StartDate			= rowStrategy.BackTestFrom.AddDays(tbcSummary.SelectedTab == tbpWalkForward ? strategy.OptimizationPeriod : 0);

				bool showDetails = rowStrategy.Instruments[0] != totalInstrument
					&& (tbcSummary.SelectedTab != tbpInstruments || strategy == null || strategy.BackTestMode != BackTestMode.WalkForward);
				performanceViewerControl.ChartTab			= showDetails;
				performanceViewerControl.GraphsTab			= showDetails;
				performanceViewerControl.ExecutionsTab		= showDetails;
				performanceViewerControl.TradesTab			= showDetails;
				performanceViewerControl.PeriodsTab			= showDetails;
				performanceViewerControl.OrdersTab			= showDetails;
				performanceViewerControl.ManageStrategies	= true;
			}
			else
			{
				// The total row gets an empty child collection, so no single strategy is treated
				// as its child.
				performanceViewerControl.ChildStrategies	= rowStrategy.Instruments[0] == totalInstrument ? new StrategyCollection() : childStrategies;
				performanceViewerControl.EndDate			= rowStrategy.BackTestTo;
				performanceViewerControl.MasterStrategy		= strategy;
				performanceViewerControl.Performance		= rowStrategy.Performance;
				performanceViewerControl.StartDate			= rowStrategy.BackTestFrom.AddDays(tbcSummary.SelectedTab == tbpWalkForward ? strategy.OptimizationPeriod : 0);

				// The live row strategy is given the viewer's chart, and all indicators are
				// removed one at a time from index 0 until none remain. The bar panels are then
				// reindexed.
				rowStrategy.chartControl = performanceViewerControl.chartControl;
				while(rowStrategy.chartControl.Indicators.Length > 0)
					rowStrategy.chartControl.Remove(rowStrategy.chartControl.Indicators[0]);
				rowStrategy.chartControl.ReindexBarsPanels();

				bool showDetails = rowStrategy.Instruments[0] != totalInstrument;
				performanceViewerControl.ChartTab			= showDetails;
				performanceViewerControl.GraphsTab			= showDetails;
				performanceViewerControl.ExecutionsTab		= showDetails;
				performanceViewerControl.TradesTab			= showDetails;
				performanceViewerControl.PeriodsTab			= showDetails;
				performanceViewerControl.OrdersTab			= showDetails;
				performanceViewerControl.ManageStrategies	= false;
			}

			performanceViewerControl.Display();

			try
			{
				// The caption instrument changes only when the cell holds a string. Any failure
				// while reading the cell leaves captionInstrument as it was.
				object instrumentValue = activeRow.Cells["Instrument"].Value;
				if(instrumentValue.GetType() == typeof(string))
					captionInstrument = instrumentValue as string;
			}
			catch
			{
			}

			UpdateCaption();
			lastSelected = activeRow;

			if(strategy != null)
				strategy.BarsPeriod.Value = barsPeriodValue;
		}

		#endregion

		#region TreeView
		
		/// <summary>
		/// Joins the full names of all instruments with "/", for example A and B give "A/B". An
		/// instrument whose master name is empty replaces everything built so far with the total
		/// instrument's master name, and later instruments are appended after it.
		/// </summary>
		internal string GetInstrumentNames(StrategyBase strategy)
		{
			string instrumentNames = string.Empty;
			foreach(Instrument instrument in strategy.Instruments)
			{
				if(instrument.MasterInstrument.Name.Length > 0)
					instrumentNames += (instrumentNames.Length > 0 ? "/" : string.Empty) + instrument.FullName;
				else
					instrumentNames = totalInstrument.MasterInstrument.Name;
			}
			return instrumentNames;
		}
		
		/// <summary>
		/// Rebuilds the tree and keeps the previous selection and expansion by node text alone.
		/// Nodes with equal text in different branches therefore share expansion state, and the
		/// first node matching the old selected text is reselected. The order is the on-the-fly
		/// node, then the instrument lists by name, then the Strategies node.
		/// </summary>
		private void InitTreeView()
		{
			string navTree = string.Empty;
			TreeNode activeNode = null;
			if(trvItems.SelectedNode != null)
				navTree = trvItems.SelectedNode.Text;

			// Expanded node texts are stored with a "." prefix, and the check at the end uses the
			// same prefix.
			ArrayList expandedNodes = new ArrayList();
			foreach(TreeNode node in GetAllNodes1())
			{
				if(node.IsExpanded)
					expandedNodes.Add("." + node.Text);
			}

			node2Object.Clear();
			trvItems.Nodes.Clear();
				
			TreeNode onFlyNode = new TreeNode(onTheFly, 3, 3);
			onTheFlyNode = onFlyNode;
			trvItems.Nodes.Add(onFlyNode);
			if(onFlyNode.Text == navTree && activeNode == null)
				activeNode = onFlyNode;
			
			TreeNode defaultNode = null;
			SortedList sortListNodes = new SortedList();
			
			// sort list definitions
			ArrayList sortedDefLists = new ArrayList();
			// Lists are added to a SortedList keyed by name, so the final order is by name. A
			// duplicate list name, or a duplicate instrument ToString within one list, makes
			// SortedList.Add throw.
			foreach(InstrumentList defList in InstrumentList.GetObjects())
				sortedDefLists.Add(defList);
			sortedDefLists.Sort(new InstrumentList.Comparer());
			
			foreach(InstrumentList defList in sortedDefLists)
			{
				// sort instruments in sort list definitions
				SortedList sortInstruments = new SortedList();
				foreach(Instrument	instrument in defList.Instruments)
					sortInstruments.Add(instrument.ToString(),instrument);
				
				TreeNode defListNode = new TreeNode(defList.Name, 4, 4);
				foreach(Instrument	instrument in sortInstruments.Values)
				{
					TreeNode instrNode = new TreeNode(instrument.FullName, 3, 3);
					node2Object.Add(instrNode, instrument);
					defListNode.Nodes.Add(instrNode);
					if(instrNode.Text == navTree && activeNode == null)
						activeNode = instrNode;
				}
				
				// Remembered so that it can be expanded when nothing was expanded before the
				// rebuild.
				if(defList.Name == "Default")
					defaultNode = defListNode;

				node2Object.Add(defListNode, defList);
				sortListNodes.Add(defList.Name, defListNode);
				sortInstruments.Clear();

				if(defList.Name == navTree && activeNode == null)
					activeNode = defListNode;
			}
			sortedDefLists.Clear();

			// Selecting "Default" here is only a fallback, because a matched activeNode replaces
			// the selection at the end.
			foreach(TreeNode listNode in sortListNodes.Values)
			{
				trvItems.Nodes.Add(listNode);
				if(listNode.Text == "Default")
					trvItems.SelectedNode = listNode;
			}
			sortListNodes.Clear();

			TreeNode strategiesNode = new TreeNode ("Strategies", 8, 8);	
			Hashtable strategiesTable = new Hashtable();
			
			ArrayList	availableStrategies		= new ArrayList();
			
			SortedList sortStrategy = new SortedList();
			// Every file in the user's Custom\Strategy folder becomes a node. Names starting with
			// '@' go into availableStrategies and get image 13, "UserDefinedMethods" gets image
			// 15, and all others get image 8. Each node maps to the full file path in node2Object.
			foreach(string fileName in Directory.GetFiles(VeltaLia.Cbi.Core.UserDataDir + "bin" + "\\" + "Custom" + "\\" + "Strategy"))
			{
				string fileShortName = new FileInfo(fileName).Name;
				
				if(fileShortName[0] == '@')
				{
					// Replace removes every "@" and ".cs" in the name, not only a prefix or
					// extension.
					fileShortName = fileShortName.Replace("@",string.Empty).Replace(".cs",string.Empty);
					availableStrategies.Add(fileShortName);
				}
				else
				{
					fileShortName = fileShortName.Replace("@",string.Empty).Replace(".cs",string.Empty);
				}
				
				if(fileShortName == "Strategy") // don't show Strategy class in the TreeView
					continue;
				
				sortStrategy.Add(fileShortName,fileName);
			}
			foreach(string sName in sortStrategy.Keys)
			{
				TreeNode n = new TreeNode(
					sName, 
					availableStrategies.Contains(sName) ?13 : sName == "UserDefinedMethods" ? 15 :8,
					availableStrategies.Contains(sName) ? 13 : sName == "UserDefinedMethods" ? 15 :8);
				strategiesNode.Nodes.Add(n);
				node2Object.Add(n,sortStrategy[sName]);
				strategiesTable.Add(sName, n);
				if (n.Text == navTree && activeNode == null)
					activeNode = n;				
			}
			sortStrategy.Clear();
			
			trvItems.Nodes.Add(strategiesNode);
			
			// Saved strategies are read under a lock on the database engine. Each saved strategy
			// is attached under the file node whose name equals the last dot-separated part of its
			// class name. Rows with no such file node are skipped.
			lock (VeltaLia.Db.Globals.Engine)
			{
				foreach (DataRow row in VeltaLia.Db.Globals.Engine.GetDataSet("select name, classname from nt_strategy where name <> '-' and category = 3 order by name").Tables[0].Rows)
				{
					// quick fix to avoid problems when it contains full name with namespaces
					string strategyName = (string)row[1];
					string[] splitted = strategyName.Split('.');
					strategyName = splitted[splitted.Length - 1];
					if (strategiesTable.Contains(strategyName))
					{
						TreeNode parentNode = (TreeNode)strategiesTable[strategyName];
						TreeNode tn = new TreeNode((string)row[0], 14, 14);
						// Saved-strategy nodes map to the name prefixed with ".", which sets them
						// apart from the file-path values of strategy-file nodes.
						node2Object.Add(tn, "." + (string)row[0]);
						parentNode.Nodes.Add(tn);
					}
				}
			}
				
			// On a first build, when nothing was expanded, only the Default list is expanded.
			if (expandedNodes.Count == 0)
				defaultNode.Expand();
			else
			{
				foreach(TreeNode node in GetAllNodes1())
				{
					if(expandedNodes.Contains("." + node.Text))
						node.Expand();
				}
			}
			
			if (activeNode != null)
				trvItems.SelectedNode = activeNode;

		}
		#endregion

		/// <summary>
		/// Does nothing while the application is exiting or after the form is disposed. It puts the
		/// viewer, splitter and tab control back into the report panel if they were replaced.
		/// </summary>
		private void Display()
		{
			if(VeltaLia.Gui.Globals.ApplicationExiting || isDisposed)
				return;

			if(!pnlReport.Controls.Contains(performanceViewerControl))
			{
				pnlReport.Controls.Clear();
				pnlReport.Controls.Add(performanceViewerControl);
				pnlReport.Controls.Add(splHorizontal);
				pnlReport.Controls.Add(tbcSummary);
			}
	
			if(strategy == null)
			{
				BrowserVisible = false;
				return;
			}
			
			// Tab sets follow the master mode. BackTest shows neither the optimizer nor the
			// walk-forward tab, Optimizer shows only the optimizer tab, and WalkForward shows
			// both.
			if(strategy.BackTestMode == BackTestMode.BackTest && tbcSummary.TabPages.Contains(tbpOptimzer))
				tbcSummary.TabPages.Remove(tbpOptimzer);

			if(strategy.BackTestMode == BackTestMode.BackTest && tbcSummary.TabPages.Contains(tbpWalkForward))
				tbcSummary.TabPages.Remove(tbpWalkForward);

			if(strategy.BackTestMode == BackTestMode.Optimizer && !tbcSummary.TabPages.Contains(tbpOptimzer))
				tbcSummary.TabPages.Add(tbpOptimzer);

			if(strategy.BackTestMode == BackTestMode.Optimizer && tbcSummary.TabPages.Contains(tbpWalkForward))
				tbcSummary.TabPages.Remove(tbpWalkForward);

			if(strategy.BackTestMode == BackTestMode.WalkForward && !tbcSummary.TabPages.Contains(tbpOptimzer))
				tbcSummary.TabPages.Add(tbpOptimzer);

			if(strategy.BackTestMode == BackTestMode.WalkForward && !tbcSummary.TabPages.Contains(tbpWalkForward))
				tbcSummary.TabPages.Add(tbpWalkForward);

			// A plain back test with at most one instrument strategy hides the grid browser and
			// puts the instrument names in the window title instead.
			if(instrumentStrategies.Count <= 1 && strategy.BackTestMode == BackTestMode.BackTest)
			{
				BrowserVisible = false;
				Text = "Strategy Analyzer - " + GetInstrumentNames(strategy);
			}
			else
				BrowserVisible = true;

			// The instruments grid is filled once per load. The total strategy is pulled out, the
			// rest are sorted by CompareStrategy, and the total is appended last so it follows the
			// individual instruments.
			if(tbcSummary.SelectedTab == tbpInstruments && !loadedInstruments)
			{
				grdInstruments.DataTable.Rows.Clear();

				ArrayList	sortedStrategies = new ArrayList();
				StrategyBase totalStrategy = null;

				foreach(StrategyBase instrumentStrategy in instrumentStrategies)
					if (instrumentStrategy.Instruments[0] == totalInstrument) 
						totalStrategy = instrumentStrategy; 
					else 
						sortedStrategies.Add(instrumentStrategy); 
			
				sortedStrategies.Sort(new CompareStrategy());
				if (totalStrategy != null) sortedStrategies.Add(totalStrategy); 

				for(int i=0; i < sortedStrategies.Count; i++)
				{
					UltraDataRow	ultraDataRow	= grdInstruments.DataTable.Rows.Add(true);
					// tickSize is set from each strategy's trades just before Populate runs for
					// that row.
					tickSize	= (sortedStrategies[i] as StrategyBase).Performance.AllTrades.MinTickSize;
					Populate(grdInstruments, ultraDataRow.Index, sortedStrategies[i] as StrategyBase);
					grdInstruments.DisplayLayout.Bands[0].SortedColumns.RefreshSort(false);
				
					if((sortedStrategies[i] as StrategyBase).Instruments[0] == totalInstrument)
						grdInstruments.Rows.GetRowWithListIndex(ultraDataRow.Index).Appearance.BackColor = Color.WhiteSmoke;

					// The row is looked up by list index because the grid's sort can move rows
					// away from their data-table position.
					row2Strategy.Add(grdInstruments.Rows.GetRowWithListIndex(ultraDataRow.Index), sortedStrategies[i]);
				}
				
				grdInstruments.DisplayLayout.Bands[0].SortedColumns.RefreshSort(false);
				loadedInstruments = true;

				if(grdInstruments.Rows.Count > 0)
					grdInstruments.Rows[0].Activated = true;
			}
			
			// The optimizer and walk-forward grids keep the list order as loaded, with no extra
			// sorting.
			if(tbcSummary.SelectedTab == tbpOptimzer && !loadedOptimizerResults)
			{
				grdOptimizer.DataTable.Rows.Clear();
			
				for(int i=0; i < optimizerStrategies.Count; i++)
				{
					UltraDataRow	ultraDataRow	= grdOptimizer.DataTable.Rows.Add(true);
					Populate(grdOptimizer, ultraDataRow.Index, optimizerStrategies[i]);
					
					row2Strategy.Add(grdOptimizer.Rows.GetRowWithListIndex(ultraDataRow.Index), optimizerStrategies[i]);
				}
				
				loadedOptimizerResults = true;

				if(grdOptimizer.Rows.Count > 0)
					grdOptimizer.Rows[0].Activated = true;
			}
			
			if(tbcSummary.SelectedTab == tbpWalkForward && !loadedWalkForwardResults)
			{
				grdWalkForward.DataTable.Rows.Clear();
	
				for(int i=0; i < walkforwardStrategies.Count; i++)
				{
					UltraDataRow	ultraDataRow	= grdWalkForward.DataTable.Rows.Add(true);
					Populate(grdWalkForward, ultraDataRow.Index, walkforwardStrategies[i]);
					
					row2Strategy.Add(grdWalkForward.Rows.GetRowWithListIndex(ultraDataRow.Index), walkforwardStrategies[i]);
				}
			
				loadedWalkForwardResults = true;
			}
			
			return;
		}

		/// <summary>
		/// Clears earlier state, then makes the given strategy the master and sorts its children by
		/// mode. In BackTest mode all children go to the instruments list. In Optimizer mode all
		/// children go to the optimizer list, and back-test children also go to the instruments
		/// list. In WalkForward mode optimizer children go to the optimizer list, back-test
		/// children to the instruments list, and all others to the walk-forward list.
		/// </summary>
		private void LoadResults(StrategyBase strategy2Load)
		{
			Init();
			strategy			= strategy2Load;
			strategyFromResults	= true;

			foreach(StrategyBase childStrategy in strategy.Strategies)
			{
				if(strategy.BackTestMode == BackTestMode.BackTest)
					instrumentStrategies.Add(childStrategy);
				else if(strategy.BackTestMode == BackTestMode.Optimizer)
				{
					optimizerStrategies.Add(childStrategy);
					if(childStrategy.BackTestMode == BackTestMode.BackTest)
						instrumentStrategies.Add(childStrategy);
				}
				else if(strategy.BackTestMode == BackTestMode.WalkForward)
				{
					if(childStrategy.BackTestMode == BackTestMode.Optimizer)
						optimizerStrategies.Add(childStrategy);
					else if(childStrategy.BackTestMode == BackTestMode.BackTest)
						instrumentStrategies.Add(childStrategy);
					else
						walkforwardStrategies.Add(childStrategy);
				}
			}

			Display();
		}

		/// <summary>
		/// Runs only while the chart tab is selected. It keeps the current primary series' period,
		/// or uses 1-minute Last bars when the chart is empty. It loads from DaysBack days ago,
		/// taken from default minute settings, up to now.
		/// </summary>
		private void LoadChart(Instrument instrument)
		{
			if(performanceViewerControl.tbcPerformance.SelectedTab != performanceViewerControl.tbpChart)
				return;

			performanceViewerControl.chartControl.Enabled = false;
			performanceViewerControl.chartControl.ClearChartObjects();

			Period period = new Period(PeriodType.Minute, 1, MarketDataType.Last);
			if(performanceViewerControl.chartControl.BarsArray.Length > 0)
				period = performanceViewerControl.chartControl.BarsArray[0].Period;

			// pendingBarsToLoad is raised before the new bars are added to the chart.
			performanceViewerControl.chartControl.pendingBarsToLoad++;
			Bars oldBars = performanceViewerControl.chartControl.BarsArray.Length > 0 ? performanceViewerControl.chartControl.BarsArray[0] : null;
			performanceViewerControl.chartControl.Enabled = true;

			BarsData barsData = new BarsData();
			barsData.Period.Id = PeriodType.Minute;
			BarsData.ApplyDefaultSettings(barsData, true);

			Bars bars = Bars.GetBars(instrument, period, DateTime.Now.AddDays(-barsData.DaysBack), DateTime.Now, instrument.MasterInstrument.Session, Bars.SplitAdjust, Bars.DividendAdjust);
			BarsData.ApplyDefaultSettings(bars.BarsData, true);

			// The old series is switched to the new period and instrument before every existing
			// series is removed. The new bars are then added as the primary series in panel 0.
			if(oldBars != null)
				performanceViewerControl.chartControl.ChangeBarsPeriodInstrument(oldBars, bars.Period, bars.Instrument);

			bars.BarsData.IsPrimarySeries	= true;
			bars.BarsData.Panel				= 0;

			while(performanceViewerControl.chartControl.BarsArray.Length > 0)
				performanceViewerControl.chartControl.Remove(performanceViewerControl.chartControl.BarsArray[0], true);

			performanceViewerControl.chartControl.AddBarsInMainThread(bars);
			performanceViewerControl.chartControl.noBarSeriesOnChart = false;
		}

		/// <summary>
		/// Stores the date of the last painted bar for the caption, or an empty string when there
		/// are no bars or nothing has been painted yet. With equidistant bars the index is clamped
		/// to the last bar: LastBarPainted 120 on 100 bars uses bar 99.
		/// </summary>
		private void OnAfterChartPainted(object sender, PaintEventArgs e)
		{
			if(performanceViewerControl.chartControl.BarsArray.Length != 0 && performanceViewerControl.chartControl.BarsArray[0].Count != 0
				&& (!performanceViewerControl.chartControl.EquidistantBars || performanceViewerControl.chartControl.LastBarPainted >= 0)
				&& (performanceViewerControl.chartControl.EquidistantBars || performanceViewerControl.chartControl.LastBarTimePainted != VeltaLia.Cbi.Globals.MinDate))
			{
				DateTime lastDate = performanceViewerControl.chartControl.EquidistantBars
					? performanceViewerControl.chartControl.BarsArray[0].GetTime(Math.Min(performanceViewerControl.chartControl.LastBarPainted, performanceViewerControl.chartControl.BarsArray[0].Count - 1))
					: performanceViewerControl.chartControl.LastBarTimePainted;
				chartDate = lastDate.ToString(VeltaLia.Cbi.Globals.CurrentCulture.DateTimeFormat.ShortDatePattern);
			}
			else
				chartDate = string.Empty;

			UpdateCaption();
		}

		private void OnAfterHideFlyout(object sender, ControlPaneEventArgs e)
		{
			if(ultraDockManager.ControlPanes[0] == e.Pane)
				newStrategy.Strategy = newStrategy.Strategy;
		}
	
		/// <summary>
		/// Hotkey handler
		/// </summary>
		public bool HotKey(Keys keys)
		{
			// Returns false without forwarding the key while the chart is hidden.
			if(!performanceViewerControl.chartControl.Visible)
				return false;
			
			return performanceViewerControl.chartControl.HotKey(keys);
		}
		
		internal void ArrangeChartControl()
		{
			performanceViewerControl.chartControl.Arrange();
		}
		
		/// <summary>
		/// Returns true at once when no sub form is visible. Otherwise it asks, with No as the
		/// default, and returns false if the user declines. If the user agrees it closes every
		/// visible sub form and returns true.
		/// </summary>
		private bool CheckSubForms()
		{
			bool subFormsOpen = false;

			foreach(Form subForm in subForms)
			{
				if(subForm.Visible)
					subFormsOpen = true;
			}
			
			if(subFormsOpen)
			{
				if(MessageBox.Show("Any open sub form to this Strategy Analyzer form will be closed. Do you want to proceed?", "Strategy Analyzer", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.No)
					return false;
				
				foreach(Form subForm in subForms)
				{
					if(subForm.Visible)
						subForm.Close();
				}
			}

			return true;
		}

		/// <summary>
		/// Collects every tree node depth-first, with each parent before its children.
		/// </summary>
		private ArrayList GetAllNodes1()
		{
			ArrayList list	= new ArrayList();
		
			foreach(TreeNode node in trvItems.Nodes)
			{
				foreach(TreeNode node2 in GetAllNodes2(node))
					list.Add(node2);
			}
			return list;
		}
		
		private ArrayList GetAllNodes2(TreeNode node)
		{
			ArrayList				list	= new ArrayList();
			list.Add(node);
			
			foreach(TreeNode node2 in node.Nodes)
			{
				foreach(TreeNode node3 in GetAllNodes2(node2))
					list.Add(node3);
			}
			return list;
		}
		
		/// <summary>
		/// The setter does nothing when the value is unchanged. Showing the browser splits the
		/// report panel in half: a height of 600 gives a 300-pixel grid and split position. Hiding
		/// it collapses the grid to 0 and the splitter to 1 pixel, and disables the splitter.
		/// </summary>
		private bool BrowserVisible
		{
			get{ return browserVisible; }
			set
			{
				if(browserVisible == value)
					return;
				
				browserVisible = value;
				if(browserVisible)
				{
					grdInstruments.Height	= pnlReport.Height / 2;
					splHorizontal.Enabled	= true;
					splHorizontal.Height	= 7;
					splHorizontal.MinSize	= 25;
					splHorizontal.MinExtra	= 25;
					splHorizontal.SplitPosition = pnlReport.Height / 2;
				}
				else
				{
					grdInstruments.Height	= 0;
					splHorizontal.Enabled	= false;
					splHorizontal.Height	= 1;
					splHorizontal.MinSize	= 0;
					splHorizontal.MinExtra	= 0;
					splHorizontal.SplitPosition = 0;
				}
			}
		}
	}
}
