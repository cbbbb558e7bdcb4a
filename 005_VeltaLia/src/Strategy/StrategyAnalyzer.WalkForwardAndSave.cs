/*
 * Runs a walk-forward optimization, saves the docking layout to workspace XML, and reads the
 * current tree selection as result, instrument or strategy lists. RunWalkForward first counts runs
 * (date windows × instruments × optimizer iterations × bar-period steps) to size the progress bar.
 * It then walks the same windows: it optimizes one clone per instrument over the in-sample span,
 * and back-tests a clone of the first performance-ranked result over the span that follows.
 * Per-instrument final strategies merge those out-of-sample results and are added to
 * strategy.Strategies, optimizerStrategies, walkforwardStrategies and instrumentStrategies.
 * AddTotalStrategy and Display run only after that.
 */
#region Using declarations
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui;

using Infragistics.Win.UltraWinDock;

#endregion

namespace VeltaLia.Strategy
{
	/// <summary>
	/// The strategy analysis window
	/// </summary>
	public partial class StrategyAnalyzer : Form, IWorkspacePersistance, IMessageFilter, IHotKeyProcessor, IPerformanceUnitProvider
	{
		/// <summary>
		/// Run walk forward
		/// </summary>
		private void RunWalkForward() 
		{
			// The report panel shows only the processing label until Display rebuilds it at the
			// end.
			pnlReport.Controls.Clear();
			pnlReport.Controls.Add(lblProcessing);
			lblProcessing.Text = "Walk Forward Optimization in process...\r\nPlease see the Control Center Status Bar for progress update.";

			// All clones below come from this strategy, so it must be assigned before the loops.
			this.strategy						= newStrategy.Strategy;
			this.strategy.BackTestMode			= BackTestMode.WalkForward;
		
			try
			{
				strategy.OptimizationMethod.Initialize();
			} 
			catch (Exception ex)
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs("Error on calling 'Initialize' method for optimization method '" + strategy.OptimizationMethod.GetType().Name + "': " + ex.Message, LogLevel.Alert, LogCategory.Strategy));
				// Returning here leaves progress uninitialized and btnOk untouched.
				return;
			}

			bool hadException					= false;
			int runs							= 0;
			// This clone only supplies Iterations for the run count; each window below takes a
			// fresh clone.
			OptimizationMethod optimizationMethod	= (OptimizationMethod) strategy.OptimizationMethod.Clone();
			optimizationMethod.Parameters		= (ParameterCollection) strategy.Parameters.Clone();
			
			// Window starts step by TestPeriod, so in-sample spans overlap when TestPeriod <
			// OptimizationPeriod. Example: OptimizationPeriod 30, TestPeriod 10, BackTestTo 60
			// days after BackTestFrom: offsets 0, 10, 20 pass (30, 40, 50 < 60), offset 30 fails
			// (60 < 60), giving 3 windows.
			for (DateTime tmpDate = strategy.BackTestFrom; tmpDate.AddDays(strategy.OptimizationPeriod) < this.strategy.BackTestTo; tmpDate = tmpDate.AddDays(strategy.TestPeriod)) 
				runs++;

			runs			*= this.SelectedInstruments.Count;

			try
			{
				runs			*= optimizationMethod.Iterations;
			}
			catch (Exception ex)
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs("Error on calling 'Iterations' property for optimization method '" + strategy.OptimizationMethod.GetType().Name + "': " + ex.Message, LogLevel.Alert, LogCategory.Strategy));
				return;
			}


			if (strategy.OptimizeDataSeries)
				runs *= (1 + (int) Math.Round((strategy.BarsPeriodParameter.Max - Math.Min(strategy.BarsPeriodParameter.Max, strategy.BarsPeriodParameter.Min)) / strategy.BarsPeriodParameter.Increment, 0));

			Gui.Globals.Progress.Initialize(runs, true, this);
			Gui.Globals.Progress.Message			= "Running walk forward optimizer...";
			Application.DoEvents();

			try 
			{
				ArrayList finalStrategies		= new ArrayList();
				for (DateTime tmpDate = strategy.BackTestFrom; tmpDate.AddDays(strategy.OptimizationPeriod) < this.strategy.BackTestTo; tmpDate = tmpDate.AddDays(strategy.TestPeriod))
				{
					// A fresh optimizer per window keeps one window's strategies out of the next;
					// it is disposed at the window's end.
					optimizationMethod			= (OptimizationMethod) this.strategy.OptimizationMethod.Clone();
					optimizationMethod.Parameters = (ParameterCollection) strategy.Parameters.Clone();
					
					foreach (Instrument testInstrument in SelectedInstruments)
					{
						StrategyBase tmpStrategy = (StrategyBase) this.strategy.Clone();
						if (tmpStrategy == null) 
							continue;
						
						tmpStrategy.BackTestFrom			= tmpDate;
						// The in-sample span is OptimizationPeriod days inclusive, e.g. start Jan
						// 1 with 30 days ends Jan 30.
						tmpStrategy.BackTestTo				= tmpDate.AddDays(strategy.OptimizationPeriod -1);
						tmpStrategy.BackTestMode				= BackTestMode.Optimizer;
						tmpStrategy.SetBarsPeriodInstrument(tmpStrategy.BarsPeriods[0], testInstrument);

						optimizationMethod.Strategies.Add(tmpStrategy);
					}
					
					optimizationMethod.Run();

					// Only the first instrument's results are checked; if it has none, the whole
					// window is skipped.
					if (optimizationMethod.Strategies[0].strategiesByPerformance.Count == 0) 
						continue;

					// finalStrategies is matched by index, so optimizer strategies must keep the
					// same instrument order in every window.
					for (int i = 0; i < optimizationMethod.Strategies.Count; i++) 
					{
						StrategyBase tmpStrategy		= optimizationMethod.Strategies[i];
						StrategyBase finalStrategy	= null;
						if (i >= finalStrategies.Count) 
						{
							finalStrategy				= (StrategyBase) this.strategy.Clone();
							if (finalStrategy == null)
								return;
							finalStrategies.Add(finalStrategy);
						} 
						else
							finalStrategy				= (StrategyBase) finalStrategies[i];

						finalStrategy.BackTestMode	= BackTestMode.BackTest;
						// The chained assignment sets both the instrument and the position's
						// instrument.
						finalStrategy.Instruments[0] = finalStrategy.Positions[0].Instrument = tmpStrategy.Instruments[0];

						// Every optimizer run is kept; optimizerStrategies also decides the
						// closing message.
						foreach (StrategyBase optimizerRun in tmpStrategy.strategiesByPerformance)
						{
							optimizerStrategies.Add(optimizerRun);							
							finalStrategy.Strategies.Add(optimizerRun);
						}

						if (tmpStrategy.strategiesByPerformance.Count == 0) 
							continue;


						// The first ranked result is cloned before being disposed, and the clone
						// is what gets back-tested.
						StrategyBase tmpStrategyBase = (StrategyBase) (tmpStrategy.strategiesByPerformance[0] as StrategyBase).Clone();
						
						if (tmpStrategyBase == null) 
							continue;

						
						try
						{
							(tmpStrategy.strategiesByPerformance[0] as StrategyBase).Dispose();
						} 
						catch (Exception ex)
						{
							LogEventArgs.ProcessEventArgs(new LogEventArgs("Error on calling 'Dispose' method for strategy '" + (tmpStrategy.strategiesByPerformance[0] as StrategyBase).GetType().Name + "': " + ex.Message, LogLevel.Error, LogCategory.Strategy));
						}

						tmpStrategyBase.BackTestFrom		= tmpDate;
						// The end is tmpDate + OptimizationPeriod + TestPeriod - 1, capped at
						// BackTestTo: Jan 1, 30, 10 gives Feb 9. The start stays at tmpDate, and
						// firstWalkForwardDate (Jan 31) marks where out-of-sample begins.
						tmpStrategyBase.BackTestTo			= new DateTime(Math.Min(this.strategy.BackTestTo.Ticks, tmpDate.AddDays(this.strategy.OptimizationPeriod).AddDays(this.strategy.TestPeriod - 1).Ticks));
						tmpStrategyBase.BackTestMode			= BackTestMode.WalkForward;
						tmpStrategyBase.Instruments[0] = tmpStrategyBase.Positions[0].Instrument = tmpStrategy.Instruments[0];
						tmpStrategyBase.firstWalkForwardDate = tmpDate.AddDays(this.strategy.OptimizationPeriod);
						tmpStrategyBase.SetBarsPeriodInstrument(tmpStrategyBase.BarsPeriods[0], tmpStrategy.Instruments[0]);
						tmpStrategyBase.RunBackTest();
  
						// Once set, hadException stays true for the rest of the run.
						hadException									= hadException || tmpStrategyBase.hadException;
						walkforwardStrategies.Add(tmpStrategyBase);

						finalStrategy.Strategies.Add(tmpStrategyBase);
						// Merging gives each final strategy out-of-sample performance accumulated
						// over all windows.
						finalStrategy.MergePerformance(tmpStrategyBase);

						try
						{
							tmpStrategyBase.Dispose();
						}
						catch (Exception ex)
						{
							LogEventArgs.ProcessEventArgs(new LogEventArgs("Error on calling 'Dispose' method for strategy '" + tmpStrategyBase.GetType().Name + "': " + ex.Message, LogLevel.Error, LogCategory.Strategy));
						}
					}

					try
					{
						optimizationMethod.Dispose();
					}
					catch (Exception ex)
					{
						LogEventArgs.ProcessEventArgs(new LogEventArgs("Error on calling 'Dispose' method for optimization method '" + optimizationMethod.GetType().Name + "': " + ex.Message, LogLevel.Alert, LogCategory.Strategy));
						// Unlike strategy Dispose failures, which are only logged, a failed
						// optimizer Dispose ends the method.
						return;
					}
				}

				// The performance value is computed only after all windows have been merged in.
				foreach (StrategyBase finalStrategy in finalStrategies)
				{
					try 
					{
						finalStrategy.PerformanceValue	= finalStrategy.OptimizationType.GetPerformanceValue(finalStrategy.Performance);
					}
					catch (Exception ex)
					{
						LogEventArgs.ProcessEventArgs(new LogEventArgs("Failed to call 'GetPerformanceValue' method for optimization type class '" + finalStrategy.OptimizationType.GetType().Name + "': " + ex.Message, LogLevel.Error));
						// Breaking leaves this and later final strategies out of
						// strategy.Strategies and instrumentStrategies.
						break;
					}

					// Each final strategy is added before its per-window children.
					strategy.Strategies.Add(finalStrategy);

					foreach (StrategyBase tmpStrategy in finalStrategy.Strategies)
						strategy.Strategies.Add(tmpStrategy);

					instrumentStrategies.Add(finalStrategy);
					try
					{
						finalStrategy.Dispose();
					}
					catch (Exception ex)
					{
						LogEventArgs.ProcessEventArgs(new LogEventArgs("Error on calling 'Dispose' method for strategy '" + finalStrategy.GetType().Name + "': " + ex.Message, LogLevel.Error, LogCategory.Strategy));
					}
				}
			}
			catch (Exception ex2)
			{
				// Errors are logged only while the window is not disposed.
				if (!this.isDisposed)
					LogEventArgs.ProcessEventArgs(new LogEventArgs("Error on running walkforward: " + ex2.Message, LogLevel.Alert));
			}

			// These steps run after any loop exception, but not after the early returns above.
			AddTotalStrategy();
			Gui.Globals.Progress.Terminate();
			Display();
			GC.Collect();
			this.btnOk.Enabled = true;

			// With no optimizer runs and no exception, the strategy had nothing to optimize.
			if (!hadException && optimizerStrategies.Count == 0)
				MessageBox.Show("There are no walk forward results available, since the strategy has no parameters to optimize and walk forward.", "Optimization", MessageBoxButtons.OK);

			return;
		}

		/// <summary>
		/// Save the selected strategy analyzer window to the workspace
		/// </summary>
		public void Save(XmlDocument document, XmlElement element)
		{
			// Child elements are created only when missing, so repeated saves overwrite the same
			// nodes.
			if (element["BackTestMode"] == null)
				element.AppendChild(document.CreateElement("BackTestMode"));
			if (element["DockManager"] == null)
				element.AppendChild(document.CreateElement("DockManager"));

			using (MemoryStream mem = new MemoryStream())
			{
				// The dock layout is written to memory and its bytes decoded with Encoding.Unicode
				// into the element text.
				ultraDockManager.SaveAsXML(mem);
				mem.Seek(0, SeekOrigin.Begin);
				element["DockManager"].InnerText = System.Text.Encoding.Unicode.GetString(mem.ToArray());
			}
	
			// The first control pane's text is stored as BackTestMode.
			element["BackTestMode"].InnerText = ultraDockManager.ControlPanes[0].Text;
		}
		
		/// <summary>
		/// Returns a string array of the currently selected backtest results for processing
		/// </summary>
		private ArrayList SelectedBackTestResults
		{
			get
			{
				ArrayList list = new ArrayList();
				// node2Object maps tree nodes to their objects; string values starting with "."
				// count as backtest results.
				if (trvItems.SelectedNode != null && (node2Object[trvItems.SelectedNode] is string && ((string) node2Object[trvItems.SelectedNode]).Substring(0, 1) == @"."))
					list.Add(node2Object[trvItems.SelectedNode]);
				return list;
			}
		}

		/// <summary>
		/// Returns a list of instruments of the selected node
		/// </summary>
		private ArrayList SelectedInstruments
		{
			get
			{
				ArrayList instrumentNames = new ArrayList();
				ArrayList instruments = new ArrayList();

				// The on-the-fly node takes instruments from the strategy's
				// InstrumentOrInstrumentList.
				if (trvItems.SelectedNode != null && trvItems.SelectedNode.Text == onTheFly && strategy != null)
				{
					if (strategy.InstrumentOrInstrumentList.Length > 1 && strategy.InstrumentOrInstrumentList.Substring(0,1) == "<") 
					{
						// A value wrapped in angle brackets names an instrument list: the first
						// and last characters are stripped, so "<Futures>" becomes "Futures".
						InstrumentList list = InstrumentList.GetObject(strategy.InstrumentOrInstrumentList.Substring(1, strategy.InstrumentOrInstrumentList.Length - 2));
						if (list != null)
						foreach(Instrument instrument in list.Instruments)
						{
							instrumentNames.Add(instrument.ToString());
							instruments.Add(instrument);						
						}
					}
					else
	
					{
						Instrument instrument = null;
						// Otherwise the value is looked up upper-cased as a single instrument; an
						// unknown name yields none.
						try { instrument = Instrument.GetObject(strategy.InstrumentOrInstrumentList.ToUpper()); }
						catch (ArgumentException) {}	// a name GetObject refuses is unknown
						if (instrument != null) {
							instrumentNames.Add(instrument.ToString());
							instruments.Add(instrument);
						}
					}
				}

				// An instrument-list node adds its instruments not already present.
				if (trvItems.SelectedNode != null && node2Object[trvItems.SelectedNode] is InstrumentList)
					foreach (Instrument instrument in (node2Object[trvItems.SelectedNode] as InstrumentList).Instruments)
					{
						if (!instrumentNames.Contains(instrument.ToString()))
						{
							instrumentNames.Add(instrument);
							instruments.Add(instrument);
						}
					}

				// A single-instrument node adds that instrument unless it is already present by
				// name.
				if (trvItems.SelectedNode != null && node2Object[trvItems.SelectedNode] is Instrument && !instrumentNames.Contains((node2Object[trvItems.SelectedNode] as Instrument).ToString()))
				{
					instrumentNames.Add((node2Object[trvItems.SelectedNode] as Instrument).ToString());
					instruments.Add(node2Object[trvItems.SelectedNode]);
				}

				// Sorting fixes the order used by RunWalkForward's index matching of final
				// strategies.
				instruments.Sort(new CompareInstrument());

				return instruments;
			}
		}

	
		/// <summary>
		/// Returns a string array of the currently selected strategies for processing
		/// </summary>
		private ArrayList SelectedStrategies
		{
			get
			{
				ArrayList list = new ArrayList();
				// Only string nodes whose path contains the custom strategy folder under
				// Core.UserDataDir count as strategies.
				if (trvItems.SelectedNode != null && (node2Object[trvItems.SelectedNode] is string && ((string) node2Object[trvItems.SelectedNode]).IndexOf(Core.UserDataDir + "bin\\Custom\\Strategy") >= 0))
					list.Add(node2Object[trvItems.SelectedNode]);
				return list;
			}
		}
	}
}
